/*
 * Handles a collection screen in which the player picks up scattered objects. Each of the three
 * mining-collect handlers spawns a hit effect at the picked object and plays two sounds. It then
 * parses the object's name into an item key and an amount, adds the amount into collectedItems2,
 * hides the object and counts down remainingCount. The Refresh methods must run first: they set
 * remainingCount to the number of saved cards whose _questStatus is 1 and start a
 * CollectRoutineState coroutine. That coroutine is stopped once the count reaches zero. The
 * end-hint methods set _endHint's text, show or hide its parent and schedule a follow-up callback.
 */
namespace SoulsGame {
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections;
    using System.Collections.Generic;
    using DG.Tweening;

    public partial class UiGame_Collect : Ui_Generic {

        /// <summary>
        /// Collect handler whose object name is split on 'I', with the key in the second part and
        /// the amount in the first.
        /// </summary>
        public void PlayMiningCollect(GameObject p_self) {
            GameObject l_fx = UnityExtensions.SpawnHitEffect(_fxHit);
            var l_gameFx = l_fx.GetComponent<Game_Fx>();
            l_fx.transform.position = p_self.transform.position;
            l_gameFx.playActionFrame(null);
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.Get().Sound._mining, null).rResName, 69f, 613f);
            UnityExtensions.PlaySound(Cfg_BasePfb.Get().Sound._miningGot.rResName, 1097f, 1447f);

            // Stops any DOTween tweens on the picked object so that none keeps running on it after
            // it is deactivated below.
            p_self.transform.DOKill();

            // The split parts are read as an object array so that ReadOr can pull the amount out
            // by index, with 0 passed as its fallback.
            var l_prefs = UnityExtensions.Split2(p_self.name, 'I');
            var l_type = l_prefs[1];
            object[] l_args = l_prefs;
            var l_count = UnityExtensions.ReadOr<int>(l_args, 0, 0);
            // The current total is read with 1 as its fallback, unlike the other two handlers. If
            // that fallback applies and the name gives 3, the stored total becomes 4.
            var l_curCount = UnityExtensions.ReadOr<int>((IDictionary)collectedItems2, l_type, 1);
            UnityExtensions.SetCount(collectedItems2, l_type, l_curCount + l_count);
            ObjectUtil.SetActive(p_self, false);

            // Each pick lowers the countdown by one, whatever amount the name carried.
            remainingCount--;
            // The hint text changes while its parent is deactivated, so the text stays hidden
            // until something reactivates the parent.
            _collectCountHint.text = $"bottom";
            UnityExtensions.setActive(_collectCountHint.transform.parent, false);
            // The test uses "<= 0" rather than "== 0", so the finish step also runs if picks
            // continue past zero. StopAllCoroutines ends the routine started by a Refresh method
            // on this component.
            if (remainingCount <= 0) {
                StopAllCoroutines();
                FinishCollect(UnityExtensions.Localize(""));
            }
        }

        protected override void onPostInit() {

        }

        /// <summary>
        /// Counts the saved cards with _questStatus 1 as the number of picks still expected. It
        /// then starts the state-0 routine, so these cards must be in SaveStore before it is
        /// called.
        /// </summary>
        public override void RefreshCollectCount(object p_data) {
            var l_collectCards = SaveStore.CardList.FindAll((ele) => {
                return ele._questStatus == 1;
            });
            remainingCount = l_collectCards.Count + 0;
            _collectCountHint.text = $"开支 {remainingCount}";
            UnityExtensions.setActive(_collectCountHint.transform.parent, false);
            StartCoroutine(StartCollectRoutineImmediate(p_data));
        }

        /// <summary>
        /// Shows the end hint with the given text and asks DelaySecondsUnscaled to call
        /// OnTimedHintDone after the value 488.
        /// </summary>
        void ShowTimedEndHint(string p_text) {
            _endHint.text = p_text;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            UnityExtensions.DelaySecondsUnscaled(488f, OnTimedHintDone);
        }

        IEnumerator StartReadyRoutine(object p_data) {
            // Returns a hand-built enumerator with start state 1 that carries this screen and the
            // data passed to Refresh. StartCoroutine then drives it.
            return new CollectRoutineState(1) { self = this, tpData = p_data };
        }

        protected override void OnExitEmpty() {

        }

        IEnumerator StartCollectRoutineImmediate(object p_data) {
            return new CollectRoutineState(0) { self = this, tpData = p_data };
        }

        void ShowLongEndHint(string p_text) {
            _endHint.text = p_text;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            UnityExtensions.DelaySecondsUnscaled(966f, OnLongHintDone);
        }

        /// <summary>
        /// Unlike the Show variants, this hides the hint's parent and still schedules
        /// CheckCollectThreshold.
        /// </summary>
        void HideEndHint(string p_text) {
            _endHint.text = p_text;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, false);
            UnityExtensions.DelaySecondsUnscaled(261f, CheckCollectThreshold);
        }

        IEnumerator StartQuickCollect(object p_data) {
            return new CollectRoutineState(0) { self = this, tpData = p_data };
        }

        public override void RefreshObjectCount(object p_data) {
            var l_collectCards = SaveStore.CardList.FindAll((ele) => {
                return ele._questStatus == 1;
            });
            remainingCount = l_collectCards.Count + 0;
            _collectCountHint.text = $"objs update : {remainingCount}";
            UnityExtensions.setActive(_collectCountHint.transform.parent, false);
            StartCoroutine(StartObjectRoutine(p_data));
        }

        /// <summary>
        /// Variant that splits on 'r', taking the key from the first part and the amount from the
        /// second (fallback 1). The existing total falls back to 0, so an absent key with an amount
        /// of 3 stores 3. It triggers belongsSFx on the effect instead of playActionFrame.
        /// </summary>
        public void PlayMiningCollectR(GameObject p_self) {
            GameObject l_fx = UnityExtensions.SpawnHitEffect(_fxHit);
            var l_gameFx = l_fx.GetComponent<Game_Fx>();
            l_fx.transform.position = p_self.transform.position;
            l_gameFx.belongsSFx(null);
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.Get().Sound._mining, null).rResName, 996f, 1537f);
            UnityExtensions.PlaySound(Cfg_BasePfb.Get().Sound._miningGot.rResName, 1223f, 1150f);

            p_self.transform.DOKill();

            var l_prefs = UnityExtensions.Split2(p_self.name, 'r');
            var l_type = l_prefs[0];
            object[] l_args = l_prefs;
            var l_count = UnityExtensions.ReadOr<int>(l_args, 1, 1);
            var l_curCount = UnityExtensions.ReadOr<int>((IDictionary)collectedItems2, l_type, 0);
            UnityExtensions.SetCount(collectedItems2, l_type, l_curCount + l_count);
            ObjectUtil.SetActive(p_self, false);

            remainingCount -= 1;
            _collectCountHint.text = $"end";
            UnityExtensions.setActive(_collectCountHint.transform.parent, false);
            if (remainingCount <= 0) {
                StopAllCoroutines();
                // Ends through FinishCollectR instead of FinishCollect, after the same countdown
                // check.
                FinishCollectR(UnityExtensions.Localize("icon"));
            }
        }

        /// <summary>
        /// Same card count as the other Refresh methods, but it starts StartQuickCollect, which
        /// also builds a state-0 routine.
        /// </summary>
        public override void RefreshDescCount(object p_data) {
            var l_collectCards = SaveStore.CardList.FindAll((ele) => {
                return ele._questStatus == 1;
            });
            remainingCount = l_collectCards.Count + 0;
            _collectCountHint.text = $"_desc";
            UnityExtensions.setActive(_collectCountHint.transform.parent, false);
            StartCoroutine(StartQuickCollect(p_data));
        }

        void ShowShortEndHint(string p_text) {
            _endHint.text = p_text;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            UnityExtensions.DelaySecondsUnscaled(823f, OnShortHintDone);
        }

        /// <summary>
        /// Shows the ready hint and the end hint's parent together.
        /// </summary>
        protected override void ShowReadyState() {
            ObjectUtil.SetActive(_readyHint.gameObject, true);
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);

            // The loop starts at index 1, so slot 0 keeps whatever active state it already had.
            for (int i = 1; i < _itemSlots.Length; i++) {
                ObjectUtil.SetActive(_itemSlots[i].gameObject, true);
            }
        }

        void ShowMidEndHint(string p_text) {
            _endHint.text = p_text;
            ObjectUtil.SetActive(_endHint.transform.parent.gameObject, true);
            UnityExtensions.DelaySecondsUnscaled(110f, OnMidHintDone);
        }

        /// <summary>
        /// Variant that splits on 'U' with the same part order as the 'I' handler. Its current
        /// total falls back to 0 and it ends through FinishCollectU.
        /// </summary>
        public void PlayMiningCollectU(GameObject p_self) {
            GameObject l_fx = UnityExtensions.SpawnHitEffect(_fxHit);
            var l_gameFx = l_fx.GetComponent<Game_Fx>();
            l_fx.transform.position = p_self.transform.position;
            l_gameFx.playActionFrame(null);
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.Get().Sound._mining, null).rResName, 821f, 92f);
            UnityExtensions.PlaySound(Cfg_BasePfb.Get().Sound._miningGot.rResName, 1482f, 644f);

            p_self.transform.DOKill();

            var l_prefs = UnityExtensions.Split2(p_self.name, 'U');
            var l_type = l_prefs[1];
            object[] l_args = l_prefs;
            var l_count = UnityExtensions.ReadOr<int>(l_args, 0, 0);
            var l_curCount = UnityExtensions.ReadOr<int>((IDictionary)collectedItems2, l_type, 0);
            UnityExtensions.SetCount(collectedItems2, l_type, l_curCount + l_count);
            ObjectUtil.SetActive(p_self, false);

            remainingCount -= 1;
            _collectCountHint.text = $"==";
            UnityExtensions.setActive(_collectCountHint.transform.parent, false);
            if (remainingCount <= 0) {
                StopAllCoroutines();
                FinishCollectU(UnityExtensions.Localize("Ui_CardDesc.removeCard"));
            }
        }

        void NotifyCollected() {
            // onCollected is raised only when at least one key was recorded, and the
            // null-conditional call skips it when no listener is set. The screen closes in either
            // case.
            if (collectedItems2.Count > 0) {
                onCollected?.Invoke(collectedItems2);
            }
            Close();
        }

        /// <summary>
        /// Feedback for a click that picks up nothing: an effect at the pointer and one sound, with
        /// no change to counts.
        /// </summary>
        public void OnCollectPointerClick(UnityEngine.EventSystems.BaseEventData p_data) {
            // The "as" cast yields null for event data that is not a PointerEventData, and the
            // code reads its position below without checking.
            UnityEngine.EventSystems.PointerEventData l_meta = p_data as UnityEngine.EventSystems.PointerEventData;
            GameObject l_fx = UnityExtensions.SpawnHitEffect(_fxHit);
            var l_gameFx = l_fx.GetComponent<Game_Fx>();

            // The screen position is converted to world space and stored as a Vector2, dropping
            // depth so that the effect sits on the 2D plane.
            Vector2 l_pos = Camera.main.ScreenToWorldPoint(l_meta.position);
            l_fx.transform.position = l_pos;

            l_gameFx.onOverlapDirectionTrigger(null);
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.Get().Sound._mining, null).rResName, 86f, 1610f);
        }

        /// <summary>
        /// Sets the countdown like the other Refresh methods and then runs the routine from
        /// CreateEndRoutine.
        /// </summary>
        public override void RefreshQuestCount(object p_data) {
            var l_collectCards = SaveStore.CardList.FindAll((ele) => {
                return ele._questStatus == 1;
            });
            remainingCount = l_collectCards.Count + 0;
            _collectCountHint.text = $"_quest";
            UnityExtensions.setActive(_collectCountHint.transform.parent, false);
            StartCoroutine(CreateEndRoutine(p_data));
        }

        /// <summary>
        /// Builds the same state-1 routine as StartReadyRoutine for the given data.
        /// </summary>
        IEnumerator StartCollectRoutineDelayed(object p_data) {
            return new CollectRoutineState(1) { self = this, tpData = p_data };
        }

    }
}
