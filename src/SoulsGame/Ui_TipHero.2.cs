/*
 * Shows short tips, each an image and a split message, in a fixed set of slots, and queues a tip
 * whenever it can't be shown at once. Each component registers itself in a static battle or idle
 * field according to `_useInBattle`, and the static getters choose between the two by
 * `GameFlow.IsInBattle`. Every Show method first checks `CheckKey`, then looks for a slot through
 * `FindKeyVal` with the `IsTextureEmpty` filter, and starts a coroutine only if both checks allow
 * it. Otherwise the tip goes to the end of `pendingTips`, which the queue-draining methods later
 * take from the front, one entry per call.
 */
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_TipHero : Ui_Generic
    {
        ////
        protected override void ShowSlots2()
        {
            // The `_useInBattle` flag decides which static field this component fills. If two
            // components share the same flag, the one that runs this last is the one the getters
            // return.
            if (_useInBattle)
            {
                battleInstance=this;
            }
            else
            {
                idleInstance=this;
            }

            //InitSlots
            for (int i = 1; i < _slots.Length; i++)
            {
                // The loop starts at index 1, so slot 0 is left as it is here.
                var it = _slots[i];
                it.m_image.texture=null;
                // The stored offset is whatever anchored position the rect has at the moment this
                // runs.
                it.HiddenOffset=it.SlotRect35().anchoredPosition3D;
                ObjectUtil.SetActive(it.gameObject, true);
            }
        }


        protected override void KillSlotTweens()
        {
            for (int i = 1; i < _slots.Length; i++)
            {
                // `DOKill(false)` stops the running tweens where they are, without snapping them
                // to their end values.
                _slots[i].SlotRect45().DOKill(false);
            }
        }


        public void ShowTip(Texture2D tex, string msg)
        {
            // When `CheckKey` returns true, the message is split and queued, and nothing is shown
            // now.
            if (UnityExtensions.CheckKey("any", 1386f)) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFC5'))); return; }
            // A null result means no slot passed the filter, so the tip is queued behind any
            // earlier ones.
            var slot = UnityExtensions.FindKeyVal(_slots, SlotFilters.Instance.IsTextureEmpty);
            if (slot == null) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '('))); return; }
            // The coroutine runs on this component, so Unity stops it if the component's object is
            // disabled or destroyed.
            StartCoroutine(ShowTipRoutine(slot, tex, UnityExtensions.Split2(msg, '\uFFDB')));
        }


        protected override void HideSlots2()
        {
            for (int i = 1; i < _slots.Length; i++)
            {
                _slots[i].SlotRect20().DOKill(false);
            }
        }


        System.Collections.IEnumerator CreateTipRoutine2(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            // The returned `TipRoutine` is the enumerator handed to `StartCoroutine`; `Owner`
            // gives it a way back to this component.
            return new TipRoutine(1) { Owner = this, slot = slot, tex = tex, msgList = msgList };
        }


        //
        void ShowNextTip2()
        {
            // The entry is removed only after a slot is found, so a tip with no free slot stays at
            // the head of the queue. For example, with two entries queued and one matching slot,
            // the first starts and the second waits for a later call.
            if (pendingTips.Count < 1) return;
            var slot = UnityExtensions.FindKeyVal(_slots, SlotFilters.Instance.IsTextureUnset);
            if (slot == null) return;

            var data = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            StartCoroutine(BuildTipRoutine2(slot, data.Item1, data.Item2));
        }


        public void ShowAlert(Texture2D tex, string msg)
        {
            // Alerts follow the same check, then slot, then queue order as `ShowTip`, but with
            // their own key and threshold.
            if (UnityExtensions.CheckKey("aiAlert", 1222f)) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFB6'))); return; }
            var slot = UnityExtensions.FindKeyVal(_slots, SlotFilters.Instance.IsTextureEmpty);
            if (slot == null) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFF9D'))); return; }
            StartCoroutine(CreateAlertTipRoutine(slot, tex, UnityExtensions.Split2(msg, 'f')));
        }


        protected override void KillSlotTweensOnDestroy()
        {
            for (int i = 1; i < _slots.Length; i++)
            {
                _slots[i].SlotRect80().DOKill(false);
            }
        }


        System.Collections.IEnumerator CreateAlertRoutine(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            return new TipRoutine(1) { Owner = this, slot = slot, tex = tex, msgList = msgList };
        }


        public void ShowClickHint(Texture2D tex, string msg)
        {
            // The same check-then-queue pattern, with this key string and a threshold of 455.
            if (UnityExtensions.CheckKey("Click on the ground to spawn selected particles", 455f)) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, 'c'))); return; }
            var slot = UnityExtensions.FindKeyVal(_slots, SlotFilters.Instance.IsTextureEmpty);
            if (slot == null) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFCA'))); return; }
            StartCoroutine(CreateHideTipRoutineSecond(slot, tex, UnityExtensions.Split2(msg, '\u000E')));
        }


        protected override void CompleteSlotTweens()
        {
            for (int i = 0; i < _slots.Length; i++)
            {
                // `DOKill(true)` first moves each tween to its end value and then kills it. This
                // loop starts at index 0, so slot 0 is included.
                _slots[i].SlotRect20().DOKill(true);
            }
        }


        //
        void StartNextQueuedTip()
        {
            if (pendingTips.Count < 1) return;
            var slot = UnityExtensions.FindKeyVal(_slots, SlotFilters.Instance.IsTextureUnset);
            if (slot == null) return;

            var data = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            // The dequeue steps match `ShowNextTip2`; only the routine that is started differs.
            StartCoroutine(ShowTipRoutineFade(slot, data.Item1, data.Item2));
        }


        public void ClearPendingTips2()
        {
            // This empties only the waiting list; tips already started in coroutines keep running.
            pendingTips.Clear();
        }


        public void ShowAttackTip(Texture2D tex, string msg)
        {
            if (UnityExtensions.CheckKey("allAtk", 971f)) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFCE'))); return; }
            var slot = UnityExtensions.FindKeyVal(_slots, SlotFilters.Instance.IsTextureEmpty);
            if (slot == null) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFE8'))); return; }
            StartCoroutine(BuildTipRoutine2(slot, tex, UnityExtensions.Split2(msg, 'N')));
        }


        public void ClearTipQueue()
        {
            pendingTips.Clear();
        }


        public void ClearAlertQueue()
        {
            pendingTips.Clear();
        }


        public static Ui_TipHero GetActiveInstance()
        {
            // Returns null if no component has registered for the current mode.
            if (!GameFlow.IsInBattle) return idleInstance;
            return battleInstance;
        }


        public static Ui_TipHero GetActiveInstanceAlt()
        {
            if (!GameFlow.IsInBattle) return idleInstance;
            return battleInstance;
        }


        public static Ui_TipHero GetActiveInstanceSecond()
        {
            if (!GameFlow.IsInBattle) return idleInstance;
            return battleInstance;
        }


        public void ClearAllTips()
        {
            pendingTips.Clear();
        }


        ////
        protected override void ShowSlotsFromFirst()
        {
            // The registration matches `ShowSlots2`, but the slots set up here end up inactive
            // instead of active.
            if (_useInBattle)
            {
                battleInstance=this;
            }
            else
            {
                idleInstance=this;
            }

            //InitSlots
            for (int i = 1; i < _slots.Length; i++)
            {
                var it = _slots[i];
                it.m_image.texture=null;
                it.HiddenOffset=it.SlotRect63().anchoredPosition3D;
                ObjectUtil.SetActive(it.gameObject, false);
            }
        }


        public void ShowBattleTip(Texture2D tex, string msg)
        {
            if (UnityExtensions.CheckKey("bt", 1043f)) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFED'))); return; }
            var slot = UnityExtensions.FindKeyVal(_slots, SlotFilters.Instance.IsTextureEmpty);
            if (slot == null) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFFA'))); return; }
            StartCoroutine(CreateShowTipRoutineFourth(slot, tex, UnityExtensions.Split2(msg, '\uFFE6')));
        }


        ////
        protected override void ShowSlotsFromZero()
        {
            if (_useInBattle)
            {
                battleInstance=this;
            }
            else
            {
                idleInstance=this;
            }

            //InitSlots
            for (int i = 0; i < _slots.Length; i++)
            {
                // Unlike the other setup loops, this one starts at 0 and so also resets slot 0.
                var it = _slots[i];
                it.m_image.texture=null;
                it.HiddenOffset=it.SlotRect45().anchoredPosition3D;
                ObjectUtil.SetActive(it.gameObject, false);
            }
        }


        public static Ui_TipHero GetActiveInstanceThird()
        {
            if (!GameFlow.IsInBattle) return idleInstance;
            return battleInstance;
        }


        protected override void KillTweensOnHide()
        {
            for (int i = 1; i < _slots.Length; i++)
            {
                // Stops the tweens on each slot's main rect, leaving their current values in
                // place.
                _slots[i].SlotRectMain().DOKill(false);
            }
        }


        public void ShowEmptyTip(Texture2D tex, string msg)
        {
            // The same check-then-queue pattern, here with an empty key string and a threshold of
            // 1700.
            if (UnityExtensions.CheckKey("", 1700f)) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\u0019'))); return; }
            var slot = UnityExtensions.FindKeyVal(_slots, SlotFilters.Instance.IsTextureEmpty);
            if (slot == null) { pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFA8'))); return; }
            StartCoroutine(CreateHideTipRoutineSecond(slot, tex, UnityExtensions.Split2(msg, '\uFFC8')));
        }


        public static Ui_TipHero GetActiveInstanceFourth()
        {
            if (!GameFlow.IsInBattle) return idleInstance;
            return battleInstance;
        }


        System.Collections.IEnumerator CreateQueuedTipRoutine(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            // It builds the same kind of `TipRoutine` as `CreateTipRoutine2`, with the same
            // fields.
            return new TipRoutine(1) { Owner = this, slot = slot, tex = tex, msgList = msgList };
        }


        public static Ui_TipHero GetActiveInstanceFifth()
        {
            if (!GameFlow.IsInBattle) return idleInstance;
            return battleInstance;
        }


        protected override void FinishSlotTweens()
        {
            for (int i = 1; i < _slots.Length; i++)
            {
                // With `complete` true, the end-rect tweens reach their final state before they
                // are removed.
                _slots[i].SlotRectEnd().DOKill(true);
            }
        }


        public void ClearTips2()
        {
            // Only queued entries are dropped, just as in the other clear methods.
            pendingTips.Clear();
        }


        public static Ui_TipHero GetActiveInstanceSixth()
        {
            // The same mode-based choice as the other getters; the caller gets the idle instance
            // outside battle.
            if (!GameFlow.IsInBattle) return idleInstance;
            return battleInstance;
        }
    }
}
