/*
 * Queues hero tips and shows each one in a free UI slot by starting a coroutine for it. Instance
 * picks the battle or idle panel based on GameFlow.IsInBattle. Initialize and ResetSlots register
 * this panel as the instance for its mode, then clear slots from index 1 onward and record each
 * slot's resting position. ShowNextTip3 and ShowNextTipAlternate move the oldest pending tip into
 * a slot whose head texture is null, and Clear empties the queue.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    /// <summary> 角色TIP </summary>
    public partial class Ui_TipHero : Ui_Generic
    {
        /// <summary>
        /// Returns whichever panel last registered itself for the current mode in Initialize or
        /// ResetSlots.
        /// </summary>
        public static Ui_TipHero Instance => GameFlow.IsInBattle ? battleInstance : idleInstance;

        void ShowNextTip3()
        {
            //有等待显示的
            if (pendingTips.Count < 1)
            {
                return;
            }
            //找到一个空闲的
            var slot = UnityExtensions.FindKeyVal(_slots, val => val.img_head.texture == null);
            if (slot == null)
            {
                return;
            }
            //开启协程
            var pair = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            StartCoroutine(MakeTipRoutineC(slot, pair.Item1, pair.Item2));
        }

        void ShowNextTipAlternate()
        {
            //有等待显示的
            if (pendingTips.Count < 1)
            {
                return;
            }
            //找到一个空闲的
            var freeSlot = UnityExtensions.FindKeyVal(_slots, val => val.img_head.texture == null);
            if (freeSlot == null)
            {
                return;
            }
            //开启协程
            var next = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            StartCoroutine(CreateShowTipRoutineAlt(freeSlot, next.Item1, next.Item2));
        }


        protected override void Initialize()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }
            // The loop starts at 1, so _slots[0] is never reset here.
            for (int i = 1; i < _slots.Length; i++)
            {
                var item = _slots[i];
                item.img_head.texture = null;
                // The anchored position is recorded before the slot is deactivated and kept as its
                // HiddenOffset.
                item.HiddenOffset = item.SlotRect41().anchoredPosition3D;
                ObjectUtil.SetActive(item.gameObject, false);
            }
        }

        protected override void ResetSlots()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }
            for (int i = 1; i < _slots.Length; i++)
            {
                var item = _slots[i];
                item.img_head.texture = null;
                item.HiddenOffset = item.SlotRect49().anchoredPosition3D;
                ObjectUtil.SetActive(item.gameObject, false);
            }
        }

        public void Clear()
        {
            // Only waiting tips are dropped, and coroutines already running in slots carry on.
            pendingTips.Clear();
        }
    }
}
