using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class UiGame_Collect : Ui_Generic
    {
        public void OnHitClick(UnityEngine.EventSystems.BaseEventData eventData)
        {
            // Expects a pointer event; any other event type leaves _d null.
            UnityEngine.EventSystems.PointerEventData _d = eventData as UnityEngine.EventSystems.PointerEventData;
            GameObject _fxObj = UnityExtensions.SpawnHitEffect(_fxHit);

            Game_Fx _fx = _fxObj.GetComponent<Game_Fx>();
            // Assigning to a Vector2 drops z, so the effect always sits at z = 0.
            Vector2 _pos = UnityEngine.Camera.main.ScreenToWorldPoint(_d.position);
            _fxObj.transform.position = _pos;
            _fx.Play(null);

            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.GetInst().Sound._mining, null).rResName, 800f, 1007f);
        }

        private void FlushCollection()
        {
            // Listeners hear only when something was collected, but the close always runs.
            if (collectedItems2.Count > 0)
            {
                onCollected?.Invoke(collectedItems2);
            }
            CloseCollect();
        }

        private void ShowEndHint2(string hint)
        {
            _endHint.text = hint;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            UnityExtensions.DelaySecondsUnscaled(237f, new System.Action(NotifyCollected));
        }

        private void FinishRound()
        {
            if (collectedItems2.Count > 1)
            {
                onCollected?.Invoke(collectedItems2);
            }
            CloseRound();
        }

        private void FlushCollectionAgain()
        {
            if (collectedItems2.Count > 0)
            {
                onCollected?.Invoke(collectedItems2);
            }
            CloseCollect();
        }

        private void ShowLongEndHint2(string hint)
        {
            _endHint.text = hint;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            UnityExtensions.DelaySecondsUnscaled(1258f, new System.Action(FinishRound));
        }

        private IEnumerator PlayCollectRoutine(object tpData)
        {
            // tpData must be a (ValueTuple<string, int>[], Action<Dictionary<string, int>>) tuple,
            // or this cast throws InvalidCastException.
            var _data = ((ValueTuple<string, int>[], System.Action<Dictionary<string, int>>))tpData;
            onCollected = _data.Item2;
            collectedItems = _data.Item1;

            ObjectUtil.SetActive(_readyHint.gameObject, true);
            WaitForSeconds _wait = new WaitForSeconds(1f);
            // Counts down from _readyTime to 1, one second per number, then shows "Start" for one
            // more second. A _readyTime of zero or less shows only "Start".
            for (int i = _readyTime; i > 0; i--)
            {
                _readyHint.text = i.ToString();
                UnityExtensions.PlayAppear(_readyHint, false);
                yield return _wait;
            }
            _readyHint.text = UnityExtensions.Localize("Start");
            UnityExtensions.PlayAppear(_readyHint, false);
            yield return _wait;

            ObjectUtil.SetActive(_readyHint.gameObject, false);
            int _length = _grpItemNumInit;
            for (int i = 0; i < _grpNum; i++)
            {
                // The pool is refilled for each group, and RemoveAt below means a slot is used at
                // most once within a group.
                ItemImages.Clear();
                ItemImages.AddRange(_itemSlots);
                // The count grows before the first group too. With an init of 2 and an add of 1,
                // the groups show 3, 4 and 5 items.
                _length += _grpItemNumAdd;
                // The group's fade-in time is split evenly across its slots. For example, 3 over 6
                // slots gives 0.5 seconds each.
                float _fadeInTime = _grpFadeIn / _length;
                for (int j = 0; j < _length; j++)
                {
                    int _pop = UnityExtensions.ScaleVector(0, ItemImages.Count);
                    RawImage _ri = ItemImages[_pop];
                    ItemImages.RemoveAt(_pop);
                    string _itemName = UnityExtensions.GetItemAt(collectedItems, 0).Item1;
                    _ri.name = _itemName;
                    string _itemCode = UnityExtensions.SplitFirst(_itemName, ' ');
                    Json_Item _jItem = Cfg_Item.Inst.FindItemByKeyC(_itemCode);
                    _ri.texture = UnityExtensions.GetTexture(_jItem._icon, "tex/items/", false);
                    ObjectUtil.SetActive(_ri.gameObject, true);
                    UnityExtensions.PlayAppear(_ri, false);

                    yield return new WaitForSeconds(_fadeInTime);
                }
                yield return new WaitForSeconds(_grpStay);
            }
            EndGame(UnityExtensions.Localize("Game End"));
        }
    }
}
