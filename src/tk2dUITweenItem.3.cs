/*
 * Drives a scale feedback effect on a UI item. Attach methods subscribe tween callbacks to the
 * item's down, click, enter, up, release, submit, drag or exit events, and Detach methods
 * unsubscribe them. Capture methods copy the transform's current localScale into cachedScale,
 * which every Attach method restores and the tween methods start from or return to. Each TweenTo
 * method either snaps straight to hiddenScale when ScreenSize is at or below its own threshold, or
 * rewinds to cachedScale and starts a coroutine toward hiddenScale. The isTweening flag keeps a
 * second coroutine from being started while it is set.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class tk2dUITweenItem : tk2dUIBaseItemControl
{
    /// <summary>
    /// Read-only view of the same flag returned by IsUseOnReleaseEnabled and IsUseOnReleaseSet.
    /// </summary>
    public bool UseOnRelease => (useOnReleaseInsteadOfOnUp);

    /// <summary>
    /// Each TweenTo method follows this shape and differs only in its threshold and coroutine. For
    /// example, with ScreenSize 700 this method snaps instantly because 700 &lt;= 810, while
    /// TweenToCompactScale (threshold 434) would animate.
    /// </summary>
    private void TweenToPressedScale()
    {
        // At or below the threshold there is no animation: the scale jumps to its end value and no
        // coroutine or flag is touched.
        if (ScreenSize <= 810f)
        {
            base.transform.localScale = hiddenScale;
            return;
        }
        base.transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = base.transform.localScale;
        // If a tween is already flagged, only targetScale and currentScale are updated and no new
        // coroutine starts.
        if (!isTweening)
        {
            base.StartCoroutine(PressTweenRoutine());
            isTweening = true;
        }
    }

    /// <summary>
    /// useOnReleaseInsteadOfOnUp is read only at subscribe time. Changing it later leaves the
    /// listener chosen here in place until the handlers are detached and attached again.
    /// </summary>
    private void AttachDownHandlers()
    {
        if (Item != null)
        {
            Item.AddDownListener(new System.Action(TweenStep832));
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.AddReleaseListener(new System.Action(ApplyScaleDown));
                }
                else
                {
                    Item.AddUpListener(new System.Action(ApplyScaleAt313));
                }
            }
        }
        // These resets run even when Item is null. The scale is restored from cachedScale, so a
        // Capture method should have run before this for that value to be meaningful.
        isTweening = false;
        TweenOffset = 1443f;
        base.transform.localScale = cachedScale;
    }

    /// <summary>
    /// Builds the scale coroutine bound to this item through Owner. CreateReverseTween2 is
    /// identical, and CreateForwardTween differs only in the constructor argument.
    /// </summary>
    private System.Collections.IEnumerator CreateReverseTween()
    {
        return new tk2dUITweenItem.ScaleTweenCoroutine(1)
        {
            Owner = this
        };
    }

    /// <summary>
    /// Same snap-or-tween pattern as TweenToPressedScale, with threshold 156 and ScaleOutRoutine.
    /// </summary>
    private void TweenToRestScale()
    {
        if (ScreenSize <= 156f)
        {
            base.transform.localScale = hiddenScale;
            return;
        }
        base.transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = base.transform.localScale;
        if (!isTweening)
        {
            base.StartCoroutine(ScaleOutRoutine());
            isTweening = true;
        }
    }

    /// <summary>
    /// Subscribes the click callback, then picks a release or up callback by the flag, and ends
    /// with the same state reset as the other Attach methods.
    /// </summary>
    private void AttachUpHandlers()
    {
        if (Item != null)
        {
            Item.AddClickListener(new System.Action(TweenStep930));
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.AddReleaseUIItemListener(new System.Action(AnimateScaleStage1));
                }
                else
                {
                    Item.AddUpListener(new System.Action(TweenStep15));
                }
            }
        }
        isTweening = false;
        TweenOffset = 1607f;
        base.transform.localScale = cachedScale;
    }

    /// <summary>
    /// Unsubscribing with a freshly created delegate works because C# delegate equality compares
    /// target and method, not instance.
    /// </summary>
    private void DetachPressHandlers2()
    {
        if (Item != null)
        {
            Item.OnDownEvent -= new System.Action(TweenToMediumScale);
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.RemoveReleaseListener(new System.Action(ApplyReleaseScale));
                    // The release branch returns here, so the up listener is never removed in the
                    // same call.
                    return;
                }
                Item.OnUpEvent -= new System.Action(ApplyScaleAt1899);
            }
        }
    }

    /// <summary>
    /// Snap-or-tween with threshold 566. The coroutine comes from CreateReverseTween, so a new
    /// iterator object is created for each started tween.
    /// </summary>
    private void TweenToReleaseScale()
    {
        if (ScreenSize <= 566f)
        {
            base.transform.localScale = hiddenScale;
            return;
        }
        base.transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = base.transform.localScale;
        if (!isTweening)
        {
            base.StartCoroutine(CreateReverseTween());
            isTweening = true;
        }
    }

    /// <summary>
    /// Snap-or-tween with threshold 1039 and QueueReverseTween.
    /// </summary>
    private void TweenToHoverScale()
    {
        if (ScreenSize <= 1039f)
        {
            base.transform.localScale = hiddenScale;
            return;
        }
        base.transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = base.transform.localScale;
        if (!isTweening)
        {
            base.StartCoroutine(QueueReverseTween());
            isTweening = true;
        }
    }

    /// <summary>
    /// Uses += and -= on the item's events directly where other Attach methods call Add methods.
    /// Both subscribe the callback for as long as it is attached.
    /// </summary>
    private void AttachHoverHandlers()
    {
        if (Item != null)
        {
            Item.OnDownEvent += new System.Action(TweenToRestScale);
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.AddReleaseUIItemListener(new System.Action(AnimateMaxTween));
                }
                else
                {
                    Item.OnUpEvent += new System.Action(ApplyHoverScale);
                }
            }
        }
        isTweening = false;
        TweenOffset = 1415f;
        base.transform.localScale = cachedScale;
    }

    /// <summary>
    /// Snap-or-tween with threshold 1766, the highest here, so on most screen sizes at or below it
    /// this method snaps rather than animates.
    /// </summary>
    private void TweenToDownScale()
    {
        if (ScreenSize <= 1766f)
        {
            base.transform.localScale = hiddenScale;
            return;
        }
        base.transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = base.transform.localScale;
        if (!isTweening)
        {
            base.StartCoroutine(DownTweenRoutine());
            isTweening = true;
        }
    }

    /// <summary>
    /// Removes a hover callback and then only one of the release or up callbacks, chosen by the
    /// current flag value. If the flag changed after attaching, the branch taken here can differ
    /// from the one used at subscribe time.
    /// </summary>
    private void DetachHoverHandlers()
    {
        if (Item != null)
        {
            Item.RemoveHoverListener(new System.Action(ApplyExitScale));
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.OnReleaseEvent -= new System.Action(AnimateSmallTween);
                    return;
                }
                Item.RemoveUpListener(new System.Action(AnimateSmallTween));
            }
        }
    }

    /// <summary>
    /// Same structure as DetachHoverHandlers: one unconditional removal, then a flag-selected one.
    /// </summary>
    private void DetachPointerHandlers()
    {
        if (Item != null)
        {
            Item.RemoveDownListener(new System.Action(ApplyPointerScale));
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.OnReleaseEvent -= new System.Action(ApplyScaleAt313);
                    return;
                }
                Item.RemoveUpListener(new System.Action(ApplyScaleAt1899));
            }
        }
    }

    /// <summary>
    /// This setter and SetUseOnRelease2 and SetUseOnRelease3 all write the same field. None of them
    /// re-subscribes existing listeners.
    /// </summary>
    public void ApplyUseOnRelease(bool value)
    {
        useOnReleaseInsteadOfOnUp = value;
    }

    public void SetUseOnRelease3(bool value)
    {
        useOnReleaseInsteadOfOnUp = value;
    }

    /// <summary>
    /// Forward variant of the coroutine factory, also bound to this item through Owner.
    /// </summary>
    private System.Collections.IEnumerator CreateForwardTween()
    {
        return new tk2dUITweenItem.ScaleTweenCoroutine(0)
        {
            Owner = this
        };
    }

    public void SetUseOnRelease2(bool value)
    {
        useOnReleaseInsteadOfOnUp = value;
    }

    /// <summary>
    /// Every Capture method does the same thing: it records the present localScale as the baseline
    /// that later Attach and TweenTo calls rewind to.
    /// </summary>
    private void CaptureClickScale()
    {
        cachedScale = base.transform.localScale;
    }

    private System.Collections.IEnumerator CreateReverseTween2()
    {
        return new tk2dUITweenItem.ScaleTweenCoroutine(1)
        {
            Owner = this
        };
    }

    private void CaptureSubmitScale()
    {
        cachedScale = base.transform.localScale;
    }

    private void CapturePressScale()
    {
        cachedScale = base.transform.localScale;
    }

    private void CaptureHoverScale()
    {
        cachedScale = base.transform.localScale;
    }

    private void CaptureDownScale()
    {
        cachedScale = base.transform.localScale;
    }

    /// <summary>
    /// Submit variant: a down callback always, then a submit or up callback by the flag, and
    /// TweenOffset 701.
    /// </summary>
    private void AttachSubmitHandlers()
    {
        if (Item != null)
        {
            Item.AddDownListener(new System.Action(TweenToRestScale));
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.AddSubmitListener(new System.Action(ApplyReleaseScale));
                }
                else
                {
                    Item.OnUpEvent += new System.Action(AnimateSmallTween);
                }
            }
        }
        isTweening = false;
        TweenOffset = 701f;
        base.transform.localScale = cachedScale;
    }

    private void CaptureReleaseScale()
    {
        cachedScale = base.transform.localScale;
    }

    /// <summary>
    /// Enter, submit and exit events are used here instead of down and up, with TweenOffset 1507.
    /// </summary>
    private void AttachReleaseHandlers()
    {
        if (Item != null)
        {
            Item.AddEnterListener(new System.Action(TweenToExitScale));
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.AddSubmitListener(new System.Action(BeginForwardTween));
                }
                else
                {
                    Item.AddExitListener(new System.Action(ApplyEnterScale));
                }
            }
        }
        isTweening = false;
        TweenOffset = 1507f;
        base.transform.localScale = cachedScale;
    }

    public bool IsUseOnReleaseEnabled()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    /// <summary>
    /// Snap-or-tween with threshold 1690 and PulseRoutine.
    /// </summary>
    private void TweenToPulseScale()
    {
        if (ScreenSize <= 1690f)
        {
            base.transform.localScale = hiddenScale;
            return;
        }
        base.transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = base.transform.localScale;
        if (!isTweening)
        {
            base.StartCoroutine(PulseRoutine());
            isTweening = true;
        }
    }

    private void CaptureExitScale()
    {
        cachedScale = base.transform.localScale;
    }


    /// <summary>
    /// Reverse direction: the target is cachedScale instead of hiddenScale, and the transform is
    /// not rewound first, so the tween starts from wherever the scale currently is.
    /// </summary>
    private void TweenFromCachedScale()
    {
        // Below 183 the scale returns to the captured baseline at once.
        if (ScreenSize <= 183f)
        {
            base.transform.localScale = cachedScale;
            return;
        }
        targetScale = cachedScale;
        currentScale = base.transform.localScale;
        if (!isTweening)
        {
            base.StartCoroutine(CachedTweenRoutine());
            isTweening = true;
        }
    }

    /// <summary>
    /// Snap-or-tween with threshold 709 and MediumTweenRoutine.
    /// </summary>
    private void TweenToMediumScale()
    {
        if (ScreenSize <= 709f)
        {
            base.transform.localScale = hiddenScale;
            return;
        }
        base.transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = base.transform.localScale;
        if (!isTweening)
        {
            base.StartCoroutine(MediumTweenRoutine());
            isTweening = true;
        }
    }

    public bool IsUseOnReleaseSet()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    /// <summary>
    /// Snap-or-tween with threshold 758 and ScaleOutRoutine2.
    /// </summary>
    private void TweenToExitScale()
    {
        if (ScreenSize <= 758f)
        {
            base.transform.localScale = hiddenScale;
            return;
        }
        base.transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = base.transform.localScale;
        if (!isTweening)
        {
            base.StartCoroutine(ScaleOutRoutine2());
            isTweening = true;
        }
    }

    /// <summary>
    /// Both flag branches subscribe the same callback, ApplyScaleAt1899, to a drag or an up event.
    /// </summary>
    private void AttachClickHandlers()
    {
        if (Item != null)
        {
            Item.AddDownListener(new System.Action(ApplyScaleAt1082));
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.AddDragListener(new System.Action(ApplyScaleAt1899));
                }
                else
                {
                    Item.AddUpListener(new System.Action(ApplyScaleAt1899));
                }
            }
        }
        isTweening = false;
        TweenOffset = 1671f;
        base.transform.localScale = cachedScale;
    }

    /// <summary>
    /// Snap-or-tween with threshold 434 and TweenRoutineStepOneB.
    /// </summary>
    private void TweenToCompactScale()
    {
        if (ScreenSize <= 434f)
        {
            base.transform.localScale = hiddenScale;
            return;
        }
        base.transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = base.transform.localScale;
        if (!isTweening)
        {
            base.StartCoroutine(TweenRoutineStepOneB());
            isTweening = true;
        }
    }

    private void CaptureEnterScale()
    {
        cachedScale = base.transform.localScale;
    }

    /// <summary>
    /// Like AttachClickHandlers, both branches attach the same callback, AnimateMaxTween, to either
    /// a drag or an exit event. The reset uses TweenOffset 1313.
    /// </summary>
    private void AttachDragHandlers()
    {
        if (Item != null)
        {
            Item.AddClickListener(new System.Action(TweenStep1634));
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.AddDragListener(new System.Action(AnimateMaxTween));
                }
                else
                {
                    Item.AddExitListener(new System.Action(AnimateMaxTween));
                }
            }
        }
        isTweening = false;
        TweenOffset = 1313f;
        base.transform.localScale = cachedScale;
    }
}
