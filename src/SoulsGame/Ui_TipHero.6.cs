/*
 * Shows tip popups, each a texture plus text split into a message array, in a fixed set of slots,
 * and queues tips that cannot be shown yet. The Queue methods either append a tip to pendingTips
 * or, when a free slot exists, start a coroutine on that slot at once. The ShowNext methods later
 * move the front queued tip into a free slot. A slot counts as free only while its content texture
 * is null, so the slot setup overrides clear textures and also register this component as the
 * static battle or idle instance that the accessors return.
 */
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_TipHero : Ui_Generic
    {
        /// <summary>
        /// All five accessors return the same value: battleInstance while GameFlow.IsInBattle is
        /// true and idleInstance otherwise. Both fields are assigned by the slot setup overrides
        /// further down.
        /// </summary>
        public static Ui_TipHero CurrentTip => GameFlow.IsInBattle ? battleInstance : idleInstance;
        public static Ui_TipHero PrimaryTip2 => GameFlow.IsInBattle ? battleInstance : idleInstance;
        public static Ui_TipHero ActiveTip2 => GameFlow.IsInBattle ? battleInstance : idleInstance;
        public static Ui_TipHero SecondaryTip => GameFlow.IsInBattle ? battleInstance : idleInstance;
        public static Ui_TipHero ActiveTip => GameFlow.IsInBattle ? battleInstance : idleInstance;

        //
        // API
        //

        public void ClearPendingTips3()
        {
            // Clearing only drops tips that are still waiting, and coroutines already running in
            // slots are not stopped.
            pendingTips.Clear();
        }

        /// <summary>
        /// This has the same effect as ClearPendingTips3, as do the other clear methods that
        /// follow.
        /// </summary>
        public void ResetPendingTips()
        {
            pendingTips.Clear();
        }

        public void ClearQueuedTips()
        {
            pendingTips.Clear();
        }

        public void DiscardPendingTips()
        {
            pendingTips.Clear();
        }

        public void FlushPendingTips()
        {
            pendingTips.Clear();
        }

        public void EmptyPendingTips()
        {
            pendingTips.Clear();
        }

        public void QueueDungeonTip(Texture2D tex, string tipText)
        {
            // When CanPlaySfx returns true for this key and value, the tip is always appended to
            // the back of the queue, even if a slot is free. Otherwise it is shown at once if a
            // slot allows it.
            if (UnityExtensions.CanPlaySfx("dungeon", 808f))
            {
                // Split2 turns tipText into the string array that the routine consumes, and each
                // branch passes its own separator character.
                pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, 'r')));
            }
            else
            {
                // FindKeyVal looks for a slot whose content texture is null, meaning no tip
                // occupies it. A null result means every slot is busy, so the tip waits in the
                // queue.
                var slot = UnityExtensions.FindKeyVal(_slots, a => a.content.texture == null);
                if (slot == null)
                    pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFEF')));
                else
                    StartCoroutine(BuildTipRoutine3(slot, tex, UnityExtensions.Split2(tipText, 's')));
            }
        }
        
        public void TipDungeonNode(Texture2D tex, string tipText)
        {
            // This follows the same defer, queue or show pattern as QueueDungeonTip, with its own
            // key, value, separators and routine.
            if (UnityExtensions.CanPlaySfx("dungeonNode", 1266f))
            {
                pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFE9')));
            }
            else
            {
                var slot = UnityExtensions.FindKeyVal(_slots, a => a.content.texture == null);
                if (slot == null)
                    pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\u000B')));
                else
                    StartCoroutine(MakeTipRoutineB(slot, tex, UnityExtensions.Split2(tipText, '\uFF8B')));
            }
        }
        
        public void QueueDescriptionTip(Texture2D tex, string tipText)
        {
            // This uses the same pattern, and a free slot is handed to DescTask.
            if (UnityExtensions.CanPlaySfx("desc", 1223f))
            {
                pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFAE')));
            }
            else
            {
                var slot = UnityExtensions.FindKeyVal(_slots, a => a.content.texture == null);
                if (slot == null)
                    pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFA5')));
                else
                    StartCoroutine(DescTask(slot, tex, UnityExtensions.Split2(tipText, '\uFFED')));
            }
        }
        
        public void QueueClassMageTip(Texture2D tex, string tipText)
        {
            // This uses the same pattern, and a free slot is handed to ClassTask.
            if (UnityExtensions.CanPlaySfx("classMage", 363f))
            {
                pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '3')));
            }
            else
            {
                var slot = UnityExtensions.FindKeyVal(_slots, a => a.content.texture == null);
                if (slot == null)
                    pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFCB')));
                else
                    StartCoroutine(ClassTask(slot, tex, UnityExtensions.Split2(tipText, 'X')));
            }
        }

        public void QueueMagicCleaveTip(Texture2D tex, string tipText)
        {
            // This uses the same pattern, with the slot typed explicitly and handed to
            // ShowTipRoutine2.
            if (UnityExtensions.CanPlaySfx("magic_cleave", 1279f))
            {
                pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, 'o')));
            }
            else
            {
                Ui_TipHero_Slot slot = UnityExtensions.FindKeyVal(_slots, a => a.content.texture == null);
                if (slot == null)
                    pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, 'L')));
                else
                    StartCoroutine(ShowTipRoutine2(slot, tex, UnityExtensions.Split2(tipText, 'y')));
            }
        }
            
        public void QueueBlankTip(Texture2D tex, string tipText)
        {
            // This uses the same pattern, and a free slot is handed to ShowTipRoutineHold.
            if (UnityExtensions.CanPlaySfx("", 1499f))
            {
                pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFC5')));
            }
            else
            {
                var slot = UnityExtensions.FindKeyVal(_slots, a => a.content.texture == null);
                if (slot == null)
                    pendingTips.AddLast((tex, UnityExtensions.Split2(tipText, '\uFFDE')));
                else
                    StartCoroutine(ShowTipRoutineHold(slot, tex, UnityExtensions.Split2(tipText, 'P')));
            }
        }

        //
        // Queue
        //

        private void ShowNextTip5()
        {
            // An empty queue leaves nothing to show.
            if (pendingTips.Count < 1)
                return;
            // If no slot is free, the tip stays at the front of the queue for a later call.
            var slot = UnityExtensions.FindKeyVal(_slots, a => a.content.texture == null);
            if (slot == null)
                return;
            var tip = pendingTips.First.Value;
            // The tip is removed only after a free slot is found, so it is not lost while all
            // slots are busy.
            pendingTips.RemoveFirst();
            // Item1 is the texture and Item2 is the split message array stored by the Queue
            // methods.
            StartCoroutine(CreateHideTipRoutineSecond(slot, tip.Item1, tip.Item2));
        }

        private void ShowNextTipAlt2()
        {
            if (pendingTips.Count < 1)
                return;
            var slot = UnityExtensions.FindKeyVal(_slots, a => a.content.texture == null);
            if (slot == null)
                return;
            var tip = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            // This is identical to ShowNextTip5 except for the routine started.
            StartCoroutine(MakeTipRoutineC(slot, tip.Item1, tip.Item2));
        }

        private void ShowNextTipPriority()
        {
            if (pendingTips.Count < 1)
                return;
            var slot = UnityExtensions.FindKeyVal(_slots, a => a.content.texture == null);
            if (slot == null)
                return;
            var tip = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            // This is identical to ShowNextTip5 except for the routine started.
            StartCoroutine(ShowTipRoutineSlide(slot, tip.Item1, tip.Item2));
        }

        private void ShowNextTipQueued()
        {
            if (pendingTips.Count < 1)
                return;
            var slot = UnityExtensions.FindKeyVal(_slots, a => a.content.texture == null);
            if (slot == null)
                return;
            var tip = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            // This is identical to ShowNextTip5 except for the routine started.
            StartCoroutine(CreateAlertRoutine(slot, tip.Item1, tip.Item2));
        }

        //
        // Task
        //

        private System.Collections.IEnumerator DescTask(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            // No steps run here. DescTask returns a TipRoutine object carrying this owner, the
            // slot, the texture and the messages, and StartCoroutine then advances it frame by
            // frame.
            return new TipRoutine(0) { Owner = this, slot = slot, tex = tex, msgList = msgList };
        }
        
        //
        // Generic Behaviour
        //
        
        protected override void OnHideSlots()
        {
            // Registering here is what makes the static accessors return this component for its
            // mode, battle or idle.
            if (_useInBattle)
                battleInstance = this;
            else
                idleInstance = this;
            
            var slots = _slots;
            // The loop starts at index 1, so slot 0 keeps its texture, offset and active state.
            for (int i = 1; i < slots.Length; i++)
            {
                var slot = slots[i];
                // A null texture marks the slot free for the FindKeyVal lookups above.
                slot.content.texture = null;
                // HiddenOffset records the current anchored position taken from SlotRect60.
                slot.HiddenOffset = slot.SlotRect60().anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, false);
            }
        }

        protected override void OnShowSlots()
        {
            if (_useInBattle)
                battleInstance = this;
            else
                idleInstance = this;
            
            var slots = _slots;
            // This works like OnHideSlots, also skipping slot 0, but activates the slots and reads
            // the offset from SlotRect59.
            for (int i = 1; i < slots.Length; i++)
            {
                var slot = slots[i];
                slot.content.texture = null;
                slot.HiddenOffset = slot.SlotRect59().anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, true);
            }
        }

        protected override void OnRestoreSlots()
        {
            if (_useInBattle)
                battleInstance = this;
            else
                idleInstance = this;
            
            var slots = _slots;
            // Unlike the hide and show overrides, this loop covers every slot, including index 0.
            for (int i = 0; i < slots.Length; i++)
            {
                var slot = slots[i];
                slot.content.texture = null;
                slot.HiddenOffset = slot.RestoreRect().anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, true);
            }
        }

        protected override void OnRestoreSlotsForEach()
        {
            if (_useInBattle)
                battleInstance = this;
            else
                idleInstance = this;
            
            // This does the same as OnRestoreSlots, reading the offset from RestoreRectAlt, with
            // foreach visiting every slot.
            foreach (var slot in _slots)
            {
                slot.content.texture = null;
                slot.HiddenOffset = slot.RestoreRectAlt().anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, true);
            }
        }
        
        protected override void OnPrepare()
        {
            var slots = _slots;
            for (int i = 0; i < slots.Length; i++)
            {
                // DOKill(true) completes each tween before killing it, so every slot rect ends at
                // its tween's final values.
                slots[i].SlotRect60().DOKill(true);
            }
        }
        
        protected override void KillSlotTweensSoft()
        {
            var slots = _slots;
            for (int i = 1; i < slots.Length; i++)
            {
                // DOKill(false) stops the tweens where they are without completing them, and slot
                // 0 is skipped.
                slots[i].SlotRect56().DOKill(false);
            }
        }
        
        protected override void KillSlotTweensAlt()
        {
            var slots = _slots;
            for (int i = 1; i < slots.Length; i++)
            {
                // This is the same soft kill applied to TweenRect, again from index 1.
                slots[i].TweenRect().DOKill(false);
            }
        }

        protected override void KillSlotTweensFinal()
        {
            var slots = _slots;
            for (int i = 1; i < slots.Length; i++)
            {
                // This is the same soft kill applied to SlotRect18, again leaving slot 0
                // untouched.
                slots[i].SlotRect18().DOKill(false);
            }
        }
    }
}
