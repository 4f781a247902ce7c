/*
 * Shows hero tips in a fixed set of slots, each with a texture and up to four pairs of front and
 * back text lines, by sliding a slot to its place, holding it there and then sliding it one slot
 * height further. A slot counts as free while its rawImage texture is null; ShowTipRoutine sets
 * the texture at the start and clears it at the end, so the texture doubles as the slot's busy
 * flag. The Enqueue methods start a routine on a free slot, or append the tip to pendingTips when
 * throttled or when every slot is busy, and the ShowNext methods later take tips from the front of
 * that queue. The Show and Reset overrides register this object as the battle or idle instance,
 * which ResolveTipInstance then picks by GameFlow.IsInBattle, and record each slot's HiddenOffset,
 * which the routine uses as its base position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace SoulsGame
{
using UnityEngine;
using UnityEngine.UI;

public partial class Ui_TipHero : Ui_Generic
{
    IEnumerator ShowTipRoutine(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
    {
        // Waiting one frame means the slot's animator values, texture and text are all written on
        // the frame after StartCoroutine.
        yield return null;
        // The offset grows with the time since the slot last appeared, at three times real time,
        // capped at showTime: 0.1 s gives 0.3 * showTime, and 1/3 s or more gives the full
        // showTime.
        slot.anim_title.SetFloat(Ui_TipHero_Slot.offset, Mathf.Clamp01((Time.unscaledTime - slot.lastAppearT) * 3) * Ui_TipHero_Slot.showTime + 0);
        // A non-null texture marks the slot busy, so the FindKeyVal lookups skip it until the
        // routine ends.
        slot.rawImage.texture = tex;
        slot.anim_title.SetFloat(Ui_TipHero_Slot.interval, Ui_TipHero_Slot.showTime);

        // Each case writes its pair and then falls to the lower pairs, so every part is written.
        // Counts other than 2, 3 or 4 write only the first pair.
        switch (msgList.Length)
        {
            case 4:
                slot.messageFront3.SetText(msgList[3]);
                slot.messageBack3.SetText(msgList[3]);
                goto case 3;
            case 3:
                slot.messageFront2.SetText(msgList[2]);
                slot.messageBack2.SetText(msgList[2]);
                goto case 2;
            case 2:
                slot.messageFront1.SetText(msgList[1]);
                slot.messageBack1.SetText(msgList[1]);
                goto default;
            default:
                slot.messageFront0.SetText(msgList[0]);
                slot.messageBack0.SetText(msgList[0]);
                break;
        }

        // tarPos is declared outside the loop so that the exit phase can build on the last target
        // of the hold phase.
        Vector3 tarPos;
        while (true)
        {
            // The target is rebuilt every frame from HiddenOffset plus slot_height times
            // appearIndex, so a change to appearIndex while the tip is shown moves the slot; with
            // appearIndex 2 and slot_height 100, the target is 200 above HiddenOffset.
            tarPos = slot.HiddenOffset;
            tarPos.y += Ui_TipHero_Slot.slot_height * slot.appearIndex;
            // MoveTowards moves at most appearSpeed times the unscaled frame time and lands
            // exactly on the target, which lets the equality test below succeed.
            slot.SlotRoot.anchoredPosition3D = Vector3.MoveTowards(slot.SlotRoot.anchoredPosition3D, tarPos, Time.unscaledDeltaTime * Ui_TipHero_Slot.appearSpeed);

            if (slot.SlotRoot.anchoredPosition3D == tarPos)
            {
                // lastAppearT is reset on every frame the slot is still moving, so the showTime
                // hold counts from the moment it reaches its latest target.
                if (Time.unscaledTime > slot.lastAppearT + Ui_TipHero_Slot.showTime)
                    break;
            }
            else
                slot.lastAppearT = Time.unscaledTime;

            yield return null;
        }

        // For the exit, the target is one slot height beyond the hold position, and the slot moves
        // until it reaches it exactly.
        tarPos.y += Ui_TipHero_Slot.slot_height;
        while (slot.SlotRoot.anchoredPosition3D != tarPos)
        {
            slot.SlotRoot.anchoredPosition3D = Vector3.MoveTowards(slot.SlotRoot.anchoredPosition3D, tarPos, Time.unscaledDeltaTime * Ui_TipHero_Slot.appearSpeed);

            yield return null;
        }

        // Clearing the texture frees the slot for the next EnqueueTip or ShowNext call.
        slot.rawImage.texture = null;
    }

    /// <summary>
    /// Each of these wrappers returns a new ShowTipRoutine iterator, so all of them,
    /// CreateHideTipRoutine included, run the same slide in, hold and slide out sequence.
    /// </summary>
    IEnumerator CreateShowTipRoutineAlt(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
    {
        return ShowTipRoutine(slot, tex, msgList);
    }

    IEnumerator CreateShowTipRoutineSecond(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
    {
        return ShowTipRoutine(slot, tex, msgList);
    }

    IEnumerator CreateShowTipRoutineThird(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
    {
        return ShowTipRoutine(slot, tex, msgList);
    }

    IEnumerator CreateShowTipRoutineFourth(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
    {
        return ShowTipRoutine(slot, tex, msgList);
    }

    IEnumerator CreateHideTipRoutine(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
    {
        return ShowTipRoutine(slot, tex, msgList);
    }

    IEnumerator CreateHideTipRoutineSecond(Ui_TipHero_Slot slot, Texture2D tex, string[] msgList)
    {
        return ShowTipRoutine(slot, tex, msgList);
    }

    public void EnqueueTip(Texture2D tex, string msg)
    {
        // While IsThrottled reports true for this key and value, the tip is queued instead of
        // shown, even if a slot is free.
        if (UnityExtensions.IsThrottled("lv2", 1638f))
        {
            pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\u0007')));
            return;
        }

        // FindKeyVal returns the first slot whose texture is null; a null result means every slot
        // is busy.
        Ui_TipHero_Slot targetSlot = UnityExtensions.FindKeyVal<Ui_TipHero_Slot>(_slots, t => t.rawImage.texture == null);
        // A queued tip waits until one of the ShowNext methods takes it from the front of
        // pendingTips.
        if (targetSlot == null)
            pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFE7')));
        else
            StartCoroutine(BuildTipRoutine2(targetSlot, tex, UnityExtensions.Split2(msg, '\uFFEA')));
    }

    public void EnqueueSlowTip(Texture2D tex, string msg)
    {
        // Same pattern as EnqueueTip, with its own throttle key and value, and BuildTipRoutine3 as
        // the routine.
        if (UnityExtensions.IsThrottled("00", 1195f))
        {
            pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\u0003')));
            return;
        }

        Ui_TipHero_Slot targetSlot = UnityExtensions.FindKeyVal<Ui_TipHero_Slot>(_slots, t => t.rawImage.texture == null);
        if (targetSlot == null)
            pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFF4')));
        else
            StartCoroutine(BuildTipRoutine3(targetSlot, tex, UnityExtensions.Split2(msg, '\uFFCD')));
    }

    public void EnqueueMeleeTip(Texture2D tex, string msg)
    {
        // Same pattern again, with the "melee" throttle key.
        if (UnityExtensions.IsThrottled("melee", 160f))
        {
            pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\u0003')));
            return;
        }

        Ui_TipHero_Slot targetSlot = UnityExtensions.FindKeyVal<Ui_TipHero_Slot>(_slots, t => t.rawImage.texture == null);
        if (targetSlot == null)
            pendingTips.AddLast((tex, UnityExtensions.Split2(msg, '\uFFF2')));
        else
            StartCoroutine(BuildTipRoutine3(targetSlot, tex, UnityExtensions.Split2(msg, '\uFFFB')));
    }


    protected override void ShowSlotsFromSecond()
    {
        // The last slot setup to run in each mode decides which object ResolveTipInstance returns
        // for that mode.
        if (_useInBattle)
            battleInstance = this;
        else
            idleInstance = this;

        // The loop starts at 1, so the first slot keeps its texture, HiddenOffset and active
        // state.
        for (int i = 1; i < _slots.Length; i++)
        {
            Ui_TipHero_Slot slot = _slots[i];
            slot.rawImage.texture = null;
            // HiddenOffset is the rect's position at setup time and is the base that
            // ShowTipRoutine adds slot heights to.
            slot.HiddenOffset = slot.SlotRect40().anchoredPosition3D;
            ObjectUtil.SetActive(slot.gameObject, true);
        }
    }

    protected override void ShowAllSlots()
    {
        if (_useInBattle)
            battleInstance = this;
        else
            idleInstance = this;

        // Unlike the from-second variants, this loop also prepares the first slot.
        foreach (Ui_TipHero_Slot slot in _slots)
        {
            slot.rawImage.texture = null;
            slot.HiddenOffset = slot.SlotRect62().anchoredPosition3D;
            ObjectUtil.SetActive(slot.gameObject, true);
        }
    }

    protected override void ShowSlotsAlt()
    {
        if (_useInBattle)
            battleInstance = this;
        else
            idleInstance = this;

        foreach (Ui_TipHero_Slot slot in _slots)
        {
            slot.rawImage.texture = null;
            slot.HiddenOffset = slot.SlotRect48().anchoredPosition3D;
            ObjectUtil.SetActive(slot.gameObject, true);
        }
    }

    protected override void ResetSlotsFromSecond()
    {
        if (_useInBattle)
            battleInstance = this;
        else
            idleInstance = this;

        // This variant also starts at 1, but it deactivates the slots instead of showing them.
        for (int i = 1; i < _slots.Length; i++)
        {
            Ui_TipHero_Slot slot = _slots[i];
            slot.rawImage.texture = null;
            slot.HiddenOffset = slot.SlotRect08().anchoredPosition3D;
            ObjectUtil.SetActive(slot.gameObject, false);
        }
    }

    protected override void ShowSlotsFromSecondAlt()
    {
        if (_useInBattle)
            battleInstance = this;
        else
            idleInstance = this;

        for (int i = 1; i < _slots.Length; i++)
        {
            Ui_TipHero_Slot slot = _slots[i];
            slot.rawImage.texture = null;
            slot.HiddenOffset = slot.SlotRect56().anchoredPosition3D;
            ObjectUtil.SetActive(slot.gameObject, true);
        }
    }

    protected override void ShowSlotsLoop()
    {
        if (_useInBattle)
            battleInstance = this;
        else
            idleInstance = this;

        for (int i = 1; i < _slots.Length; i++)
        {
            Ui_TipHero_Slot slot = _slots[i];
            slot.rawImage.texture = null;
            slot.HiddenOffset = slot.SlotRect53().anchoredPosition3D;
            ObjectUtil.SetActive(slot.gameObject, true);
        }
    }

    protected override void StopSlotTweens()
    {
        for (int i = 0; i < _slots.Length; i++)
        {
            // DOKill(false) stops the tweens where they are, without jumping them to their end
            // values.
            _slots[i].TitleTarget().DOKill(false);
        }
    }

    protected override void KillSlotTweens4()
    {
        for (int i = 0; i < _slots.Length; i++)
        {
            // DOKill(true) completes the tweens, setting their end values, before stopping them.
            _slots[i].TweenTarget().DOKill(true);
        }
    }

    /// <summary>
    /// Each of these clear methods empties the same pendingTips queue; the slots already showing a
    /// tip keep running.
    /// </summary>
    public void ClearTipQueue() { pendingTips.Clear(); }

    public void ClearPendingTips() { pendingTips.Clear(); }

    public void ClearTipBacklog() { pendingTips.Clear(); }

    public void ClearTipList() { pendingTips.Clear(); }

    public void ClearTipWaitList() { pendingTips.Clear(); }

    public void ClearTipEntries() { pendingTips.Clear(); }

    private void ShowNextTip4()
    {
        // If the queue is empty or no slot is free, the tip stays queued for a later call.
        if (pendingTips.Count < 1)
            return;

        Ui_TipHero_Slot targetSlot = UnityExtensions.FindKeyVal<Ui_TipHero_Slot>(_slots, t => t.rawImage.texture == null);
        if (targetSlot == null)
            return;

        (Texture2D, string[]) toShow = pendingTips.First.Value;
        // A tip is removed only after a slot has been found, so tips leave the queue in the order
        // they were added.
        pendingTips.RemoveFirst();
        StartCoroutine(ShowQueuedTipRoutine(targetSlot, toShow.Item1, toShow.Item2));
    }

    private void ShowNextHiddenTip()
    {
        if (pendingTips.Count < 1)
            return;

        Ui_TipHero_Slot targetSlot = UnityExtensions.FindKeyVal<Ui_TipHero_Slot>(_slots, t => t.rawImage.texture == null);
        if (targetSlot == null)
            return;

        (Texture2D, string[]) toShow = pendingTips.First.Value;
        pendingTips.RemoveFirst();
        StartCoroutine(CreateHideTipRoutine(targetSlot, toShow.Item1, toShow.Item2));
    }

    private void ShowNextTipChecked()
    {
        if (pendingTips.Count < 1)
            return;

        Ui_TipHero_Slot targetSlot = UnityExtensions.FindKeyVal<Ui_TipHero_Slot>(_slots, t => t.rawImage.texture == null);
        if (targetSlot == null)
            return;

        (Texture2D, string[]) toShow = pendingTips.First.Value;
        pendingTips.RemoveFirst();
        StartCoroutine(ShowRandomSpawnRoutine(targetSlot, toShow.Item1, toShow.Item2));
    }

    public static Ui_TipHero ResolveTipInstance()
    {
        // The four resolve methods return the same result, the instance registered for the current
        // battle or idle mode.
        return GameFlow.IsInBattle ? battleInstance : idleInstance;
    }

    public static Ui_TipHero ResolveTipInstanceAlt()
    {
        return GameFlow.IsInBattle ? battleInstance : idleInstance;
    }

    public static Ui_TipHero ResolveTipInstanceFallback()
    {
        return GameFlow.IsInBattle ? battleInstance : idleInstance;
    }

    public static Ui_TipHero ResolveTipInstanceCurrent()
    {
        return GameFlow.IsInBattle ? battleInstance : idleInstance;
    }




}
}
