/*
 * A pointer click spawns a hit effect at the pointer's world position and plays a mining sound.
 * The end-of-collection methods show a hint, then call NotifyCollected or FinishRound after an
 * unscaled delay. The flush and finish methods report collectedItems2 to onCollected before
 * closing.
 */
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

            // The spawned object must carry a Game_Fx component; Play is called on it with no
            // argument.
            Game_Fx _fx = _fxObj.GetComponent<Game_Fx>();
            // Assigning to a Vector2 drops z, so the effect always sits at z = 0.
            Vector2 _pos = UnityEngine.Camera.main.ScreenToWorldPoint(_d.position);
            _fxObj.transform.position = _pos;
            _fx.Play(null);

            // The clip reference comes from the base prefab config through LoadOrDefault, and its
            // resource name is what gets played.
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
            // The hint parent is activated before the delay starts, so the hint stays visible
            // until NotifyCollected runs.
            UnityExtensions.DelaySecondsUnscaled(237f, new System.Action(NotifyCollected));
        }

        private void FinishRound()
        {
            // This threshold is more than one item, so a single collected item is closed without
            // notifying, unlike the two flush methods.
            if (collectedItems2.Count > 1)
            {
                onCollected?.Invoke(collectedItems2);
            }
            CloseRound();
        }

        private void FlushCollectionAgain()
        {
            // The steps are the same as FlushCollection: notify only on a non-empty list, then
            // close the collect view.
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
            // This uses a longer delay than ShowEndHint2 and ends in FinishRound, with its
            // more-than-one rule, instead of NotifyCollected.
            UnityExtensions.DelaySecondsUnscaled(1258f, new System.Action(FinishRound));
        }

    }
}
