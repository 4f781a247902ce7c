/*
 * Drives a scale tween on this UI item's transform in response to callbacks hooked onto Item. The
 * press-style methods register handlers on Item, with the choice depending on isInteractive and
 * useOnReleaseInsteadOfOnUp, then set isTweening and TweenOffset and snap the transform back to
 * cachedScale. The ApplyScale methods compare ScreenSize with a fixed threshold. At or below it
 * they set the scale at once; above it they set currentScale and targetScale and start a
 * ScaleTweenCoroutine unless isTweening is already set. cachedScale is the shared rest scale, so
 * one of the Capture methods must run before any method that restores from it.
 */
using System.Collections;
using UnityEngine;

public partial class tk2dUITweenItem : tk2dUIBaseItemControl
{
    void OnPressDown()
    {
        if (Item != null)
        {
            // Subscribe to the press event and release event of this button's game object
            Item.ijiiijjiiijjjiijijjjijijiiijjjijiiijiiijjjjjiij(TweenToLargeScale);
            // Further handlers are hooked only when isInteractive is true, and the release flag
            // decides which Item member receives them.
            if (isInteractive == true)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.ijiiijiiijijiiijjjjiijiijiiiiiijjjjjiiijjijijii(ApplyScaleAt1047);
                }
                else
                {
                    Item.iijijjiiijjjjijijijjijiiijijjjijjjjiiiiiijjijji += TweenStep15;
                }
            }
        }

        // With isTweening left true, a later ApplyScale call only updates targetScale and
        // currentScale and starts no coroutine until the flag is cleared.
        isTweening = true;
        TweenOffset = 1075f;
        // Snapping to cachedScale throws away any partly tweened scale left on the transform.
        transform.localScale = cachedScale;
    }

    /// <summary>
    /// Returns a ScaleTweenCoroutine built with 1 and bound to this component through Owner, so it
    /// can read and write this item's tween fields.
    /// </summary>
    IEnumerator ScaleTweenRoutine()
    {
        return new ScaleTweenCoroutine(1) { Owner = this };
    }

    void CaptureScale()
    {
        // Snapshots the current scale as the rest scale that the press and apply methods restore
        // or tween back to. Calling it mid-tween would store an in-between scale.
        cachedScale = transform.localScale;
    }

    void ApplyScaleAt755()
    {
        // Example: with ScreenSize 700 the scale jumps straight to hiddenScale. With 800, which is
        // above 755, it tweens instead.
        if (ScreenSize <= 755f)
        {
            transform.localScale = hiddenScale;
            return;
        }
        // Resetting to cachedScale before reading currentScale makes the hide tween always start
        // from the rest scale, not from wherever the transform happened to be.
        transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = transform.localScale;
        // The guard keeps a single coroutine running. Repeated calls only retarget it, and a tween
        // can start again only after isTweening is cleared.
        if (!isTweening)
        {
            StartCoroutine(iiiiiiijjijiijjijijjijiijijjjijiiijijjijiiijjji());
            isTweening = true;
        }
    }

    void OnPressDownC()
    {
        if (Item != null)
        {
            Item.ijiiijjiiijjjiijijjjijijiiijjjijiiijiiijjjjjiij(TweenToHoverScale);
            if (isInteractive == true)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.iijijjijjjiijijiijiiiijjijijiiiijjiijjjijiijiij(ApplyScaleAt493);
                }
                else
                {
                    Item.jjjjjjjjjjjjjijjjijjjjjijjjijijjjiijiiijijjjjii(iiijjjjjiijjjjjjiijjjijijiijjijjiijjijjijijiiii);
                }
            }
        }

        // Unlike OnPressDown, this clears isTweening, so the next ApplyScale call above its
        // threshold will start a coroutine.
        isTweening = false;
        TweenOffset = 1820f;
        transform.localScale = cachedScale;
    }

    /// <summary>
    /// This and the other Get, Query, Read and Use accessors all return the same flag. The Set
    /// methods all write it.
    /// </summary>
    public bool GetUseOnRelease()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    void CaptureLocalScale()
    {
        cachedScale = transform.localScale;
    }

    public bool IsUsingRelease()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    void ApplyScaleDown()
    {
        // Example: ScreenSize 530 snaps to cachedScale, while 531 tweens from the present
        // transform scale back to cachedScale.
        if (ScreenSize <= 530f)
        {
            transform.localScale = cachedScale;
            return;
        }
        targetScale = cachedScale;
        currentScale = transform.localScale;
        if (!isTweening)
        {
            StartCoroutine(ScaleTweenRoutine());
            isTweening = true;
        }
    }

    public bool QueryReleaseMode()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    void DetachPressHandlers()
    {
        // Which handler is removed depends on the flags at the moment of the call. isInteractive
        // and useOnReleaseInsteadOfOnUp should therefore keep the values they had when the
        // handlers were attached, or the other branch runs.
        if (Item != null)
        {
            // Unsubscribe from this button's game object press event
            Item.jijjiijjiiijiijiiiijjjjiijiijiiiiijiijiiijjjiii -= StartTween;
            if (isInteractive == true)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.ijjjijjijiiijiiiiijjijijiiijiiijiijjjjjijiijjii(ApplyScaleDown);
                }
                else
                {
                    Item.ijijjjiijiijjjjiiijjjiijijijjjijjijjijjjiiijijj(iijiiijjijjjjiijjijjiiijjiiijijiijiijiijiiiiijj);
                }
            }
        }
    }

    void DetachReleaseHandlers()
    {
        if (Item != null)
        {
            // Unlike the press-side detach, the first handler here is passed to an Item method
            // rather than removed with -=.
            Item.iijjijjijiiiijijijijjijijiiijijijjjijijiiiiijij(ijjjjijijjiiijjjjjiijiijijjiijiijjjijiiiiijjiij);
            if (isInteractive == true)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.ijjjijjijiiijiiiiijjijijiiijiiijiijjjjjijiijjii(ReleaseScaleTweenFar);
                }
                else
                {
                    Item.iiiiiijiiijijjijiiijijijijjijjjiiijijjjijiiiijj(iiijjjjjiijjjjjjiijjjijijiijjijjiijjijjijijiiii);
                }
            }
        }
    }

    public bool UseReleaseEvent()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    IEnumerator ScaleUpRoutine()
    {
        // This builds the same coroutine object as ScaleTweenRoutine, with 1 and Owner set to
        // this.
        return new ScaleTweenCoroutine(1) { Owner = this };
    }

    void ApplyScaleAt493()
    {
        // Threshold 493: at or below it the item rests at cachedScale at once. Above it the item
        // tweens there from its present scale.
        if (ScreenSize <= 493f)
        {
            transform.localScale = cachedScale;
            return;
        }
        targetScale = cachedScale;
        currentScale = transform.localScale;
        if (!isTweening)
        {
            StartCoroutine(ScaleUpRoutine());
            isTweening = true;
        }
    }

    void CaptureScaleB()
    {
        cachedScale = base.transform.localScale;
    }

    public void SetReleaseMode2(bool value)
    {
        // Changing this flag only affects handlers attached afterwards. It does not move handlers
        // that are already hooked.
        useOnReleaseInsteadOfOnUp = value;
    }

    void ApplyScaleAt58()
    {
        // The lowest threshold here, so this hide path tweens for any ScreenSize above 58.
        if (ScreenSize <= 58f)
        {
            transform.localScale = hiddenScale;
            return;
        }
        transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = transform.localScale;
        if (!isTweening)
        {
            StartCoroutine(ijiiiijjijiiijjiiiijijiiiiiijjjijiijjijjijijjij());
            isTweening = true;
        }
    }

    void OnPressReleaseB()
    {
        if (Item != null)
        {
            Item.ijiiijjiiijjjiijijjjijijiiijjjijiiijiiijjjjjiij(TweenToHoverScale);
            if (isInteractive == true)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.jjjjijjjiiiijijjijiiijijiiiiijijjjijjjjijijiiii(AnimateScaleStage8);
                }
                else
                {
                    Item.ijjijijiiiiiijiiijjiijiiiiijjjjiiijjiijjiijjjij(ApplyScaleAt1047);
                }
            }
        }

        // Clears isTweening like OnPressDownC, but hooks a different set of handlers and sets a
        // different TweenOffset.
        isTweening = false;
        TweenOffset = 221f;
        transform.localScale = cachedScale;
    }

    void ApplyScaleAt1047()
    {
        // Threshold 1047. ScreenSize 1047 still snaps, because the comparison is
        // less-than-or-equal.
        if (ScreenSize <= 1047f)
        {
            transform.localScale = cachedScale;
            return;
        }
        targetScale = cachedScale;
        currentScale = transform.localScale;
        if (!isTweening)
        {
            StartCoroutine(ScaleTweenRoutine2());
            isTweening = true;
        }
    }

    void OnPressDownB()
    {
        if (Item != null)
        {
            Item.jjjijjiijjijijijijiijiiiijiijjjijjjjiijjjjiijji(AnimateScaleStage3);
            if (isInteractive == true)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.ijjijjjiiijijjjjjiiiijijiiiiiiiiiijjiiijijjjijj(TweenStep15);
                }
                else
                {
                    Item.iiiiijjjjjjjjjijijiiijjjijjjiijiijijijjijiiijji(AnimateScaleStage1);
                }
            }
        }
        // Sets isTweening, so ApplyScale calls that follow will not start a new coroutine.
        isTweening = true;
        TweenOffset = 532f;
        transform.localScale = cachedScale;
    }

    IEnumerator ScaleOutRoutine()
    {
        // Built with 0 rather than 1. The rest of the setup matches the other routine factories.
        return new ScaleTweenCoroutine(0) { Owner = this };
    }

    public bool ReleaseFlagValue()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    void OnPressDownD()
    {
        if (Item != null)
        {
            Item.jjjijjiijjijijijijiijiiiijiijjjijjjjiijjjjiijji(AnimateScaleStage3);
            if (isInteractive == true)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.iijijjijjjiijijiijiiiijjijijiiiijjiijjjijiijiij(ApplyScaleAt493);
                }
                else
                {
                    Item.jjjjjjjjjjjjjijjjijjjjjijjjijijjjiijiiijijjjjii(ijjjjjjiijiiijiijjjjiiijjiijjjjiijjiiiijjijijii);
                }
            }
        }

        // Matches OnPressDownC apart from the first handler and the TweenOffset value.
        isTweening = false;
        TweenOffset = 603f;
        transform.localScale = cachedScale;
    }

    public void SetReleaseMode(bool value)
    {
        useOnReleaseInsteadOfOnUp = value;
    }

    IEnumerator ScaleOutRoutine2()
    {
        return new ScaleTweenCoroutine(0) { Owner = this };
    }

    IEnumerator ScaleInRoutineC()
    {
        return new ScaleTweenCoroutine(1) { Owner = this };
    }

    IEnumerator ScaleOutRoutineB()
    {
        return new ScaleTweenCoroutine(0) { Owner = this };
    }

    public bool ReadReleaseFlag()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    void ApplyScaleAt1082()
    {
        // Threshold 1082: the transform jumps to hiddenScale or tweens there from cachedScale.
        if (ScreenSize <= 1082f)
        {
            transform.localScale = hiddenScale;
            return;
        }
        transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = transform.localScale;
        if (!isTweening)
        {
            StartCoroutine(ScaleInRoutine());
            isTweening = true;
        }
    }

    void ApplyScaleAt596()
    {
        // Same hide pattern with threshold 596. The coroutine comes from QueueReverseTween.
        if (ScreenSize <= 596f)
        {
            transform.localScale = hiddenScale;
            return;
        }
        transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = transform.localScale;
        if (!isTweening)
        {
            StartCoroutine(QueueReverseTween());
            isTweening = true;
        }
    }

    void ApplyScaleAt1899()
    {
        // Same restore pattern with threshold 1899, the highest here. Only ScreenSize above 1899
        // tweens.
        if (ScreenSize <= 1899f)
        {
            transform.localScale = cachedScale;
            return;
        }
        targetScale = cachedScale;
        currentScale = transform.localScale;
        if (!isTweening)
        {
            StartCoroutine(ScaleInRoutineD());
            isTweening = true;
        }
    }

    public void SetReleaseMode3(bool value)
    {
        useOnReleaseInsteadOfOnUp = value;
    }

    void ApplyScaleAt1309()
    {
        // Same hide pattern with threshold 1309, started through TweenRoutineStepZero.
        if (ScreenSize <= 1309f)
        {
            transform.localScale = hiddenScale;
            return;
        }
        transform.localScale = cachedScale;
        targetScale = hiddenScale;
        currentScale = transform.localScale;
        if (!isTweening)
        {
            StartCoroutine(TweenRoutineStepZero());
            isTweening = true;
        }
    }

    IEnumerator ScaleInRoutineB()
    {
        return new ScaleTweenCoroutine(1) { Owner = this };
    }

    public void SetReleaseState(bool value)
    {
        useOnReleaseInsteadOfOnUp = value;
    }

    void OnPressReleaseC()
    {
        // Detaches only, and leaves isTweening, TweenOffset and the transform untouched.
        if (Item != null)
        {
            Item.jijjiijjiiijiijiiiijjjjiijiijiiiiijiijiiijjjiii -= UpdateHiddenTween;
            if (isInteractive == true)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.ijjjijjijiiijiiiiijjijijiiijiiijiijjjjjijiijjii(AnimateScaleStage8);
                }
                else
                {
                    Item.iiiiiijiiijijjijiiijijijijjijjjiiijijjjijiiiijj(StartTweenFromZero);
                }
            }
        }
    }

    void ApplyScaleAt313()
    {
        // Same restore pattern with threshold 313, started through BeginForwardTween.
        if (ScreenSize <= 313f)
        {
            transform.localScale = cachedScale;
            return;
        }
        targetScale = cachedScale;
        currentScale = transform.localScale;
        if (!isTweening)
        {
            StartCoroutine(BeginForwardTween());
            isTweening = true;
        }
    }

    void DetachHoverHandlers()
    {
        if (Item != null)
        {
            // Mirrors the attach calls, so it should run with the same flag values that were used
            // when attaching.
            Item.iijjjjijiijjjjjiiijjijijjjijijijjiiiijjjjiijjjj(ApplyScaleAt755);
            if (isInteractive == true)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.jijjjiiiijjjjjjijiijjijjjijjijiiiijjijiiiijijjj -= ijjiiijjiiiijjijiiiijjjiijjjjiijijiiijjjijijjii;
                }
                else
                {
                    Item.ijjijijjjjiiijjijijjiijjiiiijjjiiijjijjjijjiiij(ijijjiiiiijjiijijijijiijiijiiiiijiijijijiiiijii);
                }
            }
        }
    }

    void OnPressHoldB()
    {
        if (Item != null)
        {
            Item.ijiiijjiiijjjiijijjjijijiiijjjijiiijiiijjjjjiij(iiiiijiijijiijijijjjiiijjiijijiiijjjijijiijijij);
            if (isInteractive == true)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.jjjjijjjiiiijijjijiiijijiiiiijijjjijjjjijijiiii(iiijjjjjiijjjjjjiijjjijijiijjijjiijjijjijijiiii);
                }
                else
                {
                    Item.iijijjiiijjjjijijijjijiiijijjjijjjjiiiiiijjijji += AnimateMaxTween;
                }
            }
        }
        // Sets isTweening, blocking new coroutines, and resets the transform to the rest scale.
        isTweening = true;
        TweenOffset = 977f;
        transform.localScale = cachedScale;
    }

    IEnumerator ScaleInRoutineD()
    {
        // Builds the coroutine object with 1 and Owner set to this, like ScaleInRoutineB and
        // ScaleInRoutineC.
        return new ScaleTweenCoroutine(1) { Owner = this };
    }
}
