/*
 * Drives a tap-to-collect screen. Fire callbacks spawn a hit effect and play a mining sound at the
 * tapped spot. Item-button callbacks also add a per-type amount into collectedItems2, hide the
 * button and lower remainingCount. The Action_ entry points seed remainingCount from the saved
 * non-skill cards and start a coroutine. The hint helpers set the end text, toggle its panel and,
 * after a delay, chain to a finishing step that hands collectedItems2 to onCollected before
 * closing, resetting or stopping actions. The override hooks only toggle the ready hint, end-hint
 * panel and item slots.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class UiGame_Collect : Ui_Generic
    {
        /// <summary>
        /// Handles a tap on an item button: effect and two sounds at the button's position, then
        /// the tally update and countdown.
        /// </summary>
        public void innerCB_openFire_user(GameObject tpFireBtn)
        {
            var mGo_fxHit = GameUtil.SpawnHitEffect(_fxHit);
            var mScript_attackFx = mGo_fxHit.GetComponent<Game_Fx>();
            mGo_fxHit.transform.position = tpFireBtn.transform.position;
            mScript_attackFx.Init(null);
            GameUtil.PlaySound(GameUtil.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.get().Sound._mining, null).rResName, 1300f, 12f);
            GameUtil.PlaySound(Cfg_BasePfb.get().Sound._miningGot.rResName, 816f, 1593f);

            // Passing true completes any running tween on the button's transform before it is
            // hidden, so it does not stop partway.
            tpFireBtn.transform.DOKill(true);

            // The button's GameObject name carries the item type key and an optional amount,
            // separated by this character.
            var mTpList = GameUtil.Split2(tpFireBtn.name, '\uFFED');
            var mType = mTpList[0];
            // A missing amount part defaults to 1 here.
            var mAdd = GameUtil.ReadOr<int>(mTpList, 1, 1);
            // Existing count defaults to 0, so a new key starts fresh; e.g. stored 2 plus amount 3
            // writes 5.
            var mInt = GameUtil.ReadOr<int>((IDictionary)collectedItems2, mType, 0);
            GameUtil.SetCount(collectedItems2, mType, mInt + mAdd);

            ObjectUtil.SetActive(tpFireBtn, false);


            remainingCount -= 1;


            _collectCountHint.text = string.Format("tex/items/", remainingCount);

            GameUtil.SetActive(_collectCountHint.transform.parent, true);

            // The round ends once the count falls to 1 or below, e.g. when it goes from 2 to 1.
            if (remainingCount <= 1)
            {
                // Halts the running collect coroutine so it cannot act after the end hint is
                // shown.
                StopAllCoroutines();
                ShowEndHint(GameUtil.Localize("icon"));
            }
        }

        /// <summary>
        /// Reports the tally only when at least one type was collected, then closes the screen
        /// either way.
        /// </summary>
        private void innerFunc_collectEnd()
        {
            if (collectedItems2.Count > 0)
            {

                onCollected?.Invoke(collectedItems2);
            }
            Close();
        }

        protected override void _initHintBeforeStart()
        {
            ObjectUtil.SetActive(_readyHint.gameObject, true);
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);

            foreach (var item in _itemSlots)
            {
                ObjectUtil.SetActive(item.gameObject, true);
            }
        }

        private void innerFunc_endCollect()
        {
            // This path reports only when more than one distinct type key has been collected.
            if (collectedItems2.Count > 1)
            {
                onCollected?.Invoke(collectedItems2);
            }
            innerFunc_killAllAction();
        }

        /// <summary>
        /// Handles a tap anywhere on the play area; it gives feedback only and changes no counts.
        /// </summary>
        public void innerCB_openFire_all(BaseEventData eventData)
        {
            var mPointerData = eventData as PointerEventData;
            var mGo_fxHit = GameUtil.SpawnHitEffect(_fxHit);
            var mScript_attackFx = mGo_fxHit.GetComponent<Game_Fx>();
            // Converts the pointer's screen position to world space through the main camera; the
            // Vector2 cast drops z.
            var mTpHitPoint = (Vector2)Camera.main.ScreenToWorldPoint(mPointerData.position);
            mGo_fxHit.transform.position = mTpHitPoint;
            mScript_attackFx.Init(null);
            GameUtil.PlaySound(GameUtil.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.get().Sound._mining, null).rResName, 775f, 1380f);
        }

        private void innerFunc_collectCeil()
        {
            if (collectedItems2.Count > 0)
            {
                onCollected?.Invoke(collectedItems2);
            }
            innerFunc_killAllAction();
        }

        /// <summary>
        /// Starts a fresh round: one pending collect per saved card that matches the non-skill
        /// predicate, then runs the idle routine with tpData.
        /// </summary>
        public override void Action_restartCollect(object tpData)
        {
            var mDataList = SaveStore.CardList.FindAll(PredicateCache.Instance.IsNonSkillCard);
            remainingCount = mDataList.Count + 0;
            _collectCountHint.text = string.Format("[", remainingCount);
            GameUtil.SetActive(_collectCountHint.transform.parent, true);
            StartCoroutine(CreateIdleRoutine(tpData));
        }

        /// <summary>
        /// Shows the end text with its panel hidden, then after the unscaled delay runs the
        /// end-hint completion step.
        /// </summary>
        private void innerFunc_showHint_endCollect(string sText)
        {
            _endHint.text = sText;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);
            GameUtil.DelaySecondsUnscaled(1926f, () =>
            {
                innerFunc_onEndHintDone();
            });
        }

        /// <summary>
        /// Returns a hand-built enumerator in state 0 instead of a yield-based body; the owner
        /// reference lets it call back into this screen.
        /// </summary>
        private IEnumerator Coroutine_start(object tpData)
        {
            return new CollectRoutineState(0) { owner = this, tpData = tpData };
        }

        protected override void _hintStartCollect()
        {
        }

        protected override void _init()
        {
            ObjectUtil.SetActive(_readyHint.gameObject, false);
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            foreach (var item in _itemSlots)
            {
                ObjectUtil.SetActive(item.gameObject, false);
            }
        }

        protected override void _initMore()
        {
            ObjectUtil.SetActive(_readyHint.gameObject, true);
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            // Starts at index 1, so slot 0 keeps whatever active state it already had.
            for (int i = 1; i < _itemSlots.Length; i++)
            {
                ObjectUtil.SetActive(_itemSlots[i].gameObject, true);
            }
        }

        /// <summary>
        /// Same flow as the user variant, with different sound values and separator.
        /// </summary>
        public void innerCB_openFire_common(GameObject tpFireBtn)
        {
            var mGo_fxHit = GameUtil.SpawnHitEffect(_fxHit);
            var mScript_attackFx = mGo_fxHit.GetComponent<Game_Fx>();
            mGo_fxHit.transform.position = tpFireBtn.transform.position;
            mScript_attackFx.Init(null);
            GameUtil.PlaySound(GameUtil.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.get().Sound._mining, null).rResName, 1566f, 421f);
            GameUtil.PlaySound(Cfg_BasePfb.get().Sound._miningGot.rResName, 166f, 709f);

            // Passing false stops the tween where it is instead of completing it.
            tpFireBtn.transform.DOKill(false);

            var mTpList = GameUtil.Split2(tpFireBtn.name, '\uFFD8');
            var mType = mTpList[0];
            // Here a missing amount defaults to 0, so such a button records its type without
            // raising the count.
            var mAdd = GameUtil.ReadOr<int>(mTpList, 1, 0);
            var mInt = GameUtil.ReadOr<int>((IDictionary)collectedItems2, mType, 0);
            GameUtil.SetCount(collectedItems2, mType, mInt + mAdd);

            ObjectUtil.SetActive(tpFireBtn, false);


            remainingCount -= 1;


            _collectCountHint.text = string.Format(") error - Unable to determine anchor upgrading from legacy mode. Please fix this manually.", remainingCount);

            // Unlike the user variant, this hides the counter's parent after updating it.
            GameUtil.SetActive(_collectCountHint.transform.parent, false);

            // Uses the long end hint rather than the normal one when the round finishes.
            if (remainingCount <= 1)
            {
                StopAllCoroutines();
                ShowLongEndHint(GameUtil.Localize(" common"));
            }
        }

        protected override void _update()
        {
            ObjectUtil.SetActive(_readyHint.gameObject, false);
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            for (int i = 1; i < _itemSlots.Length; i++)
            {
                ObjectUtil.SetActive(_itemSlots[i].gameObject, true);
            }
        }

        /// <summary>
        /// After its delay this chains to the threshold check rather than closing.
        /// </summary>
        private void innerFunc_showHint_endStory(string sText)
        {
            _endHint.text = sText;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);
            GameUtil.DelaySecondsUnscaled(495f, () =>
            {
                CheckCollectThreshold();
            });
        }

        protected override void _hintStartExplord()
        {
            ObjectUtil.SetActive(_readyHint.gameObject, true);
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);
            for (int i = 1; i < _itemSlots.Length; i++)
            {
                ObjectUtil.SetActive(_itemSlots[i].gameObject, false);
            }
        }

        protected override void _dataInit()
        {
        }

        /// <summary>
        /// Resumes a round with one more pending collect than matching cards; e.g. 4 cards gives
        /// remainingCount 5.
        /// </summary>
        public override void Action_recoveryCollect(object tpData)
        {
            var mDataList = SaveStore.CardList.FindAll(PredicateCache.Instance.IsNonSkillCard);
            remainingCount = mDataList.Count + 1;
            _collectCountHint.text = string.Format("saveAfricanChief", remainingCount);
            GameUtil.SetActive(_collectCountHint.transform.parent, true);
            StartCoroutine(Coroutine_recovery(tpData));
        }

        public void innerCB_openFire_explord(BaseEventData eventData)
        {
            var mPointerData = eventData as PointerEventData;
            var mGo_fxHit = GameUtil.SpawnHitEffect(_fxHit);
            var mScript_attackFx = mGo_fxHit.GetComponent<Game_Fx>();
            var mTpHitPoint = (Vector2)Camera.main.ScreenToWorldPoint(mPointerData.position);
            mGo_fxHit.transform.position = mTpHitPoint;
            mScript_attackFx.Init(null);
            GameUtil.PlaySound(GameUtil.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.get().Sound._mining, null).rResName, 800f, 1797f);
        }

        /// <summary>
        /// This is the only hint helper that shows the panel; after its delay it finishes via the
        /// close path.
        /// </summary>
        private void innerFunc_showHint_startStory(string sText)
        {
            _endHint.text = sText;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            GameUtil.DelaySecondsUnscaled(1781f, () =>
            {
                innerFunc_collectEnd();
            });
        }

        protected override void _hintEndStory()
        {
        }

        private void innerFunc_showHint_upType(string sText)
        {
            _endHint.text = sText;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);
            GameUtil.DelaySecondsUnscaled(267f, () =>
            {
                innerFunc_collectEnd();
            });
        }

        /// <summary>
        /// Reports a non-empty tally, then resets the collect state instead of closing.
        /// </summary>
        private void innerFunc_collectUpType()
        {
            if (collectedItems2.Count > 0)
            {
                onCollected?.Invoke(collectedItems2);
            }
            innerFunc_resetCollect();
        }

        /// <summary>
        /// Before a recovered round starts, every slot including index 0 is shown and the ready
        /// hint hidden.
        /// </summary>
        protected override void _recoveryBeforeStart()
        {
            ObjectUtil.SetActive(_readyHint.gameObject, false);
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            foreach (var item in _itemSlots)
            {
                ObjectUtil.SetActive(item.gameObject, true);
            }
        }

        protected override void _initBeforeStart()
        {
            ObjectUtil.SetActive(_readyHint.gameObject, true);
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            for (int i = 1; i < _itemSlots.Length; i++)
            {
                ObjectUtil.SetActive(_itemSlots[i].gameObject, true);
            }
        }

        /// <summary>
        /// Same enumerator type as Coroutine_start but begins in state 1.
        /// </summary>
        private IEnumerator Coroutine_countDown(object tpData)
        {
            return new CollectRoutineState(1) { owner = this, tpData = tpData };
        }
    }
}
