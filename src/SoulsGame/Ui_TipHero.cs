/*
 * Shows short hero tips, each a texture plus a message split into parts, in a fixed set of UI
 * slots, and queues tips that cannot be shown yet. A Msg-style entry point either queues the tip
 * in pendingTips or starts ShowTipRoutine on the first free slot. It queues the tip when
 * UnityExtensions.IsThrottled reports true or when no slot has a null texture. The
 * ShowNextTip-style methods later take the oldest queued tip once a slot is free, so queued tips
 * come out in arrival order. Each component registers itself as the battle or idle instance
 * according to _useInBattle, and the static accessors pick one of the two by GameFlow.IsInBattle.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SoulsGame;
using UnityEngine;


namespace SoulsGame
{
    public partial class Ui_TipHero : Ui_Generic
    {
        /// <summary>
        /// Waiting tips in first-in, first-out order: entries are appended with AddLast and taken
        /// from First. Each entry holds the texture and the message already split by SplitTrimmed.
        /// </summary>
        LinkedList<(Texture2D tex, string[] msgList)> pendingTips = new LinkedList<(Texture2D tex, string[] msgList)>();
        /// <summary>
        /// Each Clear and Reset method here only empties the waiting queue. Tips already running in
        /// slots are not stopped, and their slots stay occupied.
        /// </summary>
        public void ClearAll() { pendingTips.Clear(); }
        public void ClearQueue() { pendingTips.Clear(); }
        public void ResetQueue() { pendingTips.Clear(); }
        public void ClearPending() { pendingTips.Clear(); }
        public void ClearTipsAll() { pendingTips.Clear(); }
        public void ClearTips() { pendingTips.Clear(); }
        /// <summary>
        /// Instance registered by a component whose _useInBattle is false. The last such component
        /// to run OnSetupBase or one of the slot methods replaces any earlier one.
        /// </summary>
        private static Ui_TipHero idleInstance;

        [SerializeField]
        private bool _useInBattle;
        /// <summary>
        /// Fixed pool of display slots. A slot counts as free while its SlotImage.texture is null,
        /// and every show and queue path in this class uses that test.
        /// </summary>
        [SerializeField] private Ui_TipHero_Slot[] _slots;
        [SerializeField] private Vector3 _posStartOffset;

        [SerializeField] private float _stayTime;
        [SerializeField] private float _tweenTime;


        /// <summary>
        /// The throttle check comes first, so a throttled tip is queued even when a slot is free.
        /// It is shown only when a later ShowNextTip-style call finds a free slot. If the tip is
        /// not throttled but all slots are busy, it is queued as well. Otherwise the first free
        /// slot in _slots order receives it.
        /// </summary>
        public void Msg(Texture2D texCom, string msg)
        {
            if (UnityExtensions.IsThrottled("", 148))
            {
                pendingTips.AddLast((texCom, UnityExtensions.SplitTrimmed(msg, '\x008')));
                return;
            }
            var slot = UnityExtensions.FindFirst(_slots, (s) => s.SlotImage.texture == null);
            if (slot == null)
            {
                pendingTips.AddLast((texCom, UnityExtensions.SplitTrimmed(msg, '\x00E')));
                return;

            }
            StartCoroutine(ShowTipRoutine(slot, texCom, UnityExtensions.SplitTrimmed(msg, '\t')));
        }
        /// <summary>
        /// Same decision order as Msg, with its own throttle key and number and its own separator
        /// characters.
        /// </summary>
        public void MsgFive(Texture2D texCom, string msg)
        {
            if (UnityExtensions.IsThrottled("_name", 1995))
            {
                pendingTips.AddLast((texCom, UnityExtensions.SplitTrimmed(msg, 'U')));
                return;
            }
            var slot = UnityExtensions.FindFirst(_slots, (s) => s.SlotImage.texture == null);
            if (slot == null)
            {
                pendingTips.AddLast((texCom, UnityExtensions.SplitTrimmed(msg, unchecked((char)-44))));
                return;

            }
            StartCoroutine(ShowTipRoutine(slot, texCom, UnityExtensions.SplitTrimmed(msg, '\x00E')));
        }
        /// <summary>
        /// Same decision order as Msg, with its own throttle key and number and its own separator
        /// characters.
        /// </summary>
        public void QueueTipAny(Texture2D texCom, string msg)
        {
            if (UnityExtensions.IsThrottled("any", 1757))
            {
                pendingTips.AddLast((texCom, UnityExtensions.SplitTrimmed(msg, unchecked((char)-94))));
                return;
            }
            var slot = UnityExtensions.FindFirst(_slots, (s) => s.SlotImage.texture == null);
            if (slot == null)
            {
                pendingTips.AddLast((texCom, UnityExtensions.SplitTrimmed(msg, unchecked((char)-45))));
                return;

            }
            StartCoroutine(ShowTipRoutine(slot, texCom, UnityExtensions.SplitTrimmed(msg, '(')));
        }


        /// <summary>
        /// Same decision order as Msg, with its own throttle key and number and its own separator
        /// characters.
        /// </summary>
        public void MsgHundred(Texture2D texCom, string msg)
        {
            if (UnityExtensions.IsThrottled("", 458))
            {
                pendingTips.AddLast((texCom, UnityExtensions.SplitTrimmed(msg, unchecked((char)-34))));
                return;
            }
            var slot = UnityExtensions.FindFirst(_slots, (s) => s.SlotImage.texture == null);
            if (slot == null)
            {
                pendingTips.AddLast((texCom, UnityExtensions.SplitTrimmed(msg, 't')));
                return;

            }
            StartCoroutine(ShowTipRoutine(slot, texCom, UnityExtensions.SplitTrimmed(msg, 'b')));
        }

        /// <summary>
        /// Does nothing when the queue is empty or every slot is busy. The head is removed only
        /// after a free slot is found, so a tip is never dropped for lack of a slot. Each call
        /// shows at most one tip, so draining several queued tips needs repeated calls.
        /// </summary>
        private void ShowNextTip()
        {
            if (pendingTips.Count < 1)
                return;
            var slot = UnityExtensions.FindFirst(_slots, (s) => s.SlotImage.texture == null);
            if (slot == null)
            {
                return;
            }
            // The head is read before RemoveFirst. The value is a tuple, a value type, so this
            // local keeps its texture and parts after the node is removed.
            var target = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            StartCoroutine(ShowTipRoutine(slot, target.tex, target.msgList));
        }
        /// <summary>
        /// Same body as ShowNextTip.
        /// </summary>
        private void ShowNextTipB()
        {
            if (pendingTips.Count < 1)
                return;
            var slot = UnityExtensions.FindFirst(_slots, (s) => s.SlotImage.texture == null);
            if (slot == null)
            {
                return;
            }
            var target = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            StartCoroutine(ShowTipRoutine(slot, target.tex, target.msgList));
        }
        private void ShowNextTipC()
        {
            if (pendingTips.Count < 1)
                return;
            var slot = UnityExtensions.FindFirst(_slots, (s) => s.SlotImage.texture == null);
            if (slot == null)
            {
                return;
            }
            var target = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            StartCoroutine(ShowTipRoutine(slot, target.tex, target.msgList));
        }
        /// <summary>
        /// Same body as ShowNextTip.
        /// </summary>
        private void TryShowNextTip()
        {
            if (pendingTips.Count < 1)
                return;
            var slot = UnityExtensions.FindFirst(_slots, (s) => s.SlotImage.texture == null);
            if (slot == null)
            {
                return;
            }
            var target = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            StartCoroutine(ShowTipRoutine(slot, target.tex, target.msgList));
        }
        /// <summary>
        /// Same steps as ShowNextTip, with the head kept in tmp.
        /// </summary>
        private void ShowNextTipD()
        {
            if (pendingTips.Count < 1)
            {
                return;
            }

            var slot = UnityExtensions.FindFirst(_slots, (s) => s.SlotImage.texture == null);
            if (slot == null)
            {
                return;
            }
            var tmp = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            StartCoroutine(ShowTipRoutine(slot, tmp.tex, tmp.msgList));
        }

        private void TryShowNextTipLate()
        {
            if (pendingTips.Count < 1)
                return;
            var slot = UnityExtensions.FindFirst(_slots, (s) => s.SlotImage.texture == null);
            if (slot == null)
            {
                return;
            }
            var target = pendingTips.First.Value;
            pendingTips.RemoveFirst();
            StartCoroutine(ShowTipRoutine(slot, target.tex, target.msgList));
        }

        /// <summary>
        /// Instance registered by a component whose _useInBattle is true.
        /// </summary>
        private static Ui_TipHero battleInstance;
        /// <summary>
        /// Returns the battle instance while GameFlow.IsInBattle is true and the idle instance
        /// otherwise. The result is null if no component of that kind has registered yet.
        /// ActiveTip, QueueTipCentered, PrimaryTip and CurrentInstance make the same choice.
        /// </summary>
        public static Ui_TipHero CurrentTip2()
        {
            if (GameFlow.IsInBattle)
                return battleInstance;
            else
                return idleInstance;
        }
        public static Ui_TipHero ActiveTip()
        {
            if (GameFlow.IsInBattle)
                return battleInstance;
            else
                return idleInstance;
        }
        public static Ui_TipHero QueueTipCentered()
        {
            if (GameFlow.IsInBattle)
                return battleInstance;
            else
                return idleInstance;
        }
        public static Ui_TipHero PrimaryTip()
        {
            if (GameFlow.IsInBattle)
                return battleInstance;
            else
                return idleInstance;
        }
        /// <summary>
        /// Registers this component as the battle or idle instance. It then frees every slot by
        /// nulling its texture, records the root's current anchored position as HiddenOffset, and
        /// activates the slot. Calling it while a tween has moved a root would store the moved
        /// position as HiddenOffset.
        /// </summary>
        protected void ShowSlots()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }
            foreach (var slot in _slots)
            {
                slot.SlotImage.texture = null;
                slot.HiddenOffset = slot.SlotRoot.anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, true);

            }
        }
        /// <summary>
        /// Same steps as ShowSlots, but every slot is left inactive. ResetSlots and ResetSlots2 do
        /// exactly the same.
        /// </summary>
        protected void HideSlots()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }

            foreach (var slot in _slots)
            {
                slot.SlotImage.texture = null;
                slot.HiddenOffset = slot.SlotRoot.anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, false);

            }
        }
        protected void ResetSlots()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }

            foreach (var slot in _slots)
            {
                slot.SlotImage.texture = null;
                slot.HiddenOffset = slot.SlotRoot.anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, false);

            }
        }
        protected void ResetSlots2()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }

            foreach (var slot in _slots)
            {
                slot.SlotImage.texture = null;
                slot.HiddenOffset = slot.SlotRoot.anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, false);

            }
        }
        /// <summary>
        /// Same steps as ShowSlots, leaving every slot active.
        /// </summary>
        protected void RestoreSlots()
        {
            if (_useInBattle)
            {
                battleInstance = this;
            }
            else
            {
                idleInstance = this;
            }



            foreach (var slot in _slots)
            {
                slot.SlotImage.texture = null;
                slot.HiddenOffset = slot.SlotRoot.anchoredPosition3D;
                ObjectUtil.SetActive(slot.gameObject, true);

            }

        }
        /// <summary>
        /// Each of these wrappers returns CreateTipRoutine's enumerator unchanged. Its body does
        /// not run until the enumerator is passed to StartCoroutine or iterated.
        /// </summary>
        private IEnumerator MakeTipRoutineA(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            return CreateTipRoutine(slot, tex, msgList);
        }

        private IEnumerator MakeTipRoutineB(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            return CreateTipRoutine(slot, tex, msgList);
        }

        private IEnumerator BuildTipRoutine2(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            return CreateTipRoutine(slot, tex, msgList);
        }

        private IEnumerator MakeTipRoutineC(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
        {
            return CreateTipRoutine(slot, tex, msgList);
        }


        /// <summary>
        /// Kills the DOTween tweens on each slot root where they stand, so a root can stay at a
        /// mid-tween position. Slot textures are left as they are, so busy slots stay busy.
        /// </summary>
        protected void FlushQueue()
        {
            foreach (var slot in _slots)
            {
                slot.SlotRoot.DOKill();
            }
        }

        /// <summary>
        /// DOKill(true) completes each tween before killing it, so every slot root jumps to its
        /// tween's end values.
        /// </summary>
        protected void KillTweensComplete()
        {
            foreach (var slot in _slots)
            {
                slot.SlotRoot.DOKill(true);
            }
        }

    /// <summary>
    /// Property form of the same battle-or-idle choice as CurrentTip2.
    /// </summary>
    public static Ui_TipHero CurrentInstance { get { return GameFlow.IsInBattle ? battleInstance : idleInstance; } }

    /// <summary>
    /// Setup hook from Ui_Generic. It registers this instance and resets every slot to free and
    /// inactive, taking HiddenOffset from the root's position at this moment. A second component
    /// with the same _useInBattle value replaces the first as the static instance.
    /// </summary>
    protected override void OnSetupBase()
    {
        if (_useInBattle)
            battleInstance = this;
        else
            idleInstance = this;

        foreach (Ui_TipHero_Slot slot in _slots)
        {
            slot.SlotImage.texture = null;
            slot.HiddenOffset = slot.SlotRoot.anchoredPosition3D;
            ObjectUtil.SetActive(slot.gameObject, false);
        }
    }
    }
}
