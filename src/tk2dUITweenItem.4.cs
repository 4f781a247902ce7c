/*
 * Wires an item's input events to scale tweens and moves this transform's localScale between
 * cachedScale and hiddenScale. The Enter, Bind and Reset methods register handlers on base.Item
 * when it is present. If isInteractive is set, they also register a release-based or up-based
 * follow-up handler, picked by useOnReleaseInsteadOfOnUp. The Enter methods and ResetTweenState
 * then reset isTweening, TweenOffset and localScale. The tween handlers compare ScreenSize to a
 * fixed threshold and either snap the scale or set targetScale and currentScale and start a
 * ScaleTweenCoroutine whose Owner is this component.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class tk2dUITweenItem : tk2dUIBaseItemControl
{
	/// <summary>
	/// The down callback is registered whenever Item is present, and the follow-up only when
	/// interactive. With the release flag set, release runs ReleaseScaleTweenFar, otherwise up runs
	/// AnimateMaxTween. The state reset below runs even without an Item.
	/// </summary>
	private void ResetTweenState()
	{
		if (base.Item)
		{
			base.Item.RegisterDownCallback(new Action(this.AnimateLargeTween));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.RegisterReleaseCallback(new Action(this.ReleaseScaleTweenFar));
				}
				else
				{
					base.Item.RegisterUpCallback(new Action(this.AnimateMaxTween));
				}
			}
		}
		this.isTweening = false;
		// Each setup method writes its own TweenOffset constant, so the last setup method called
		// decides the value.
		this.TweenOffset = 421f;
		// Restores whatever cachedScale last captured, so CaptureInitialScale or StoreCurrentScale
		// must have run for this to be meaningful.
		base.transform.localScale = this.cachedScale;
	}

	/// <summary>
	/// At ScreenSize 265 or less the scale snaps straight back to cachedScale. At 266 it records
	/// the present scale as the start and cachedScale as the goal, then starts a coroutine only if
	/// isTweening is false.
	/// </summary>
	private void ContinueTweenAboveThreshold()
	{
		if (this.ScreenSize <= 265f)
		{
			base.transform.localScale = this.cachedScale;
			return;
		}
		this.targetScale = this.cachedScale;
		this.currentScale = base.transform.localScale;
		if (!this.isTweening)
		{
			// targetScale and currentScale are assigned before StartCoroutine, so they already
			// hold the new values when the routine first runs.
			base.StartCoroutine(this.RunContinueTween());
			this.isTweening = false;
		}
	}

	public void SetUseOnRelease2(bool use)
	{
		this.useOnReleaseInsteadOfOnUp = use;
	}

	/// <summary>
	/// Builds a ScaleTweenCoroutine with argument 1. RunScaleTween, RunContinueTween and
	/// BeginForwardTween do the same, while the Reverse, Idle and Reset variants pass 0.
	/// </summary>
	private IEnumerator RunForwardTween()
	{
		return new ScaleTweenCoroutine(1) { Owner = this };
	}

	private void EnterActiveTween()
	{
		if (base.Item)
		{
			base.Item.RegisterActiveCallback(new Action(this.HandleActivePress));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.RegisterActiveRelease(new Action(this.StartTweenFromZero));
				}
				else
				{
					base.Item.SetUseOnReleaseFlag(new Action(this.ApplyScaleAt1899));
				}
			}
		}
		this.isTweening = false;
		this.TweenOffset = 765f;
		base.transform.localScale = this.cachedScale;
	}

	/// <summary>
	/// Snapshot of the present localScale. Later calls overwrite it, and StoreCurrentScale does the
	/// same thing.
	/// </summary>
	private void CaptureInitialScale()
	{
		this.cachedScale = base.transform.localScale;
	}

	private IEnumerator RunReverseTween()
	{
		return new ScaleTweenCoroutine(0) { Owner = this };
	}

	public void SetReleaseFlag(bool use)
	{
		this.useOnReleaseInsteadOfOnUp = use;
	}

	/// <summary>
	/// Unlike the Enter methods, this leaves isTweening, TweenOffset and localScale untouched. The
	/// early return only skips the up registration.
	/// </summary>
	private void BindPressHandlers()
	{
		if (base.Item)
		{
			base.Item.RegisterPressCallback(new Action(this.HandlePressStart));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.RegisterPressRelease(new Action(this.StartTweenFromZero));
					return;
				}
				base.Item.RegisterPressUp(new Action(this.HandlePressEnd));
			}
		}
	}

	private IEnumerator RunScaleTween()
	{
		return new ScaleTweenCoroutine(1) { Owner = this };
	}

	private void EnterFadeTween()
	{
		if (base.Item)
		{
			base.Item.RegisterFadeCallback(new Action(this.UpdateHiddenTween));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.RegisterFadeRelease(new Action(this.ContinueTweenAboveThreshold));
				}
				else
				{
					base.Item.RegisterFadeUp(new Action(this.AnimateScaleStage1));
				}
			}
		}
		this.isTweening = false;
		this.TweenOffset = 343f;
		base.transform.localScale = this.cachedScale;
	}

	/// <summary>
	/// Subscribes to OnHighlight directly rather than through a Register method. It sets isTweening
	/// to true, so any handler guarded by !isTweening starts no coroutine until the flag is
	/// cleared.
	/// </summary>
	private void EnterHighlightTween()
	{
		if (base.Item)
		{
			base.Item.OnHighlight += new Action(this.TweenStep0);
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.RegisterFadeRelease(new Action(this.TweenStep15));
				}
				else
				{
					base.Item.SetUseOnReleaseFlag(new Action(this.ReleaseScaleTweenFar));
				}
			}
		}
		this.isTweening = true;
		this.TweenOffset = 1219f;
		base.transform.localScale = this.cachedScale;
	}

	private IEnumerator RunContinueTween()
	{
		return new ScaleTweenCoroutine(1) { Owner = this };
	}

	/// <summary>
	/// Removal with a fresh Action works because delegates compare equal by target and method. A
	/// handler that was never added is simply not removed.
	/// </summary>
	private void UnbindPressHandlers()
	{
		if (base.Item)
		{
			base.Item.UnregisterDownCallback(new Action(this.HandlePressStart));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.OnReleaseEvent -= new Action(this.HandleReleaseEnd);
					return;
				}
				base.Item.OnPressUp -= new Action(this.ApplyScaleAt313);
			}
		}
	}

	/// <summary>
	/// At ScreenSize 247 or less the scale jumps to hiddenScale. Above that it first resets to
	/// cachedScale, so currentScale always equals cachedScale when the tween toward hiddenScale
	/// starts.
	/// </summary>
	private void UpdateHiddenTween()
	{
		if (this.ScreenSize <= 247f)
		{
			base.transform.localScale = this.hiddenScale;
			return;
		}
		base.transform.localScale = this.cachedScale;
		this.targetScale = this.hiddenScale;
		this.currentScale = base.transform.localScale;
		if (!this.isTweening)
		{
			base.StartCoroutine(this.RunForwardTween());
			this.isTweening = false;
		}
	}

	/// <summary>
	/// IsUseOnRelease, GetUseOnRelease, ReadUseOnRelease and TestUseOnRelease all return the same
	/// field.
	/// </summary>
	public bool IsUseOnRelease()
	{
		return this.useOnReleaseInsteadOfOnUp;
	}

	public bool GetUseOnRelease()
	{
		return this.useOnReleaseInsteadOfOnUp;
	}

	/// <summary>
	/// Leaves isTweening true, like EnterHighlightTween, unlike the other Enter methods.
	/// </summary>
	private void EnterHoverTween()
	{
		if (base.Item)
		{
			base.Item.RegisterHoverCallback(new Action(this.HandleHoverStart));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.RegisterHoverRelease(new Action(this.ApplyScaleAt493));
				}
				else
				{
					base.Item.SetUseOnReleaseFlag(new Action(this.ApplyScaleAt1899));
				}
			}
		}
		this.isTweening = true;
		this.TweenOffset = 391f;
		base.transform.localScale = this.cachedScale;
	}

	private void EnterPressTween()
	{
		if (base.Item)
		{
			base.Item.RegisterFadeCallback(new Action(this.HandlePressTween));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.RegisterHoverRelease(new Action(this.HandleSmallStep));
				}
				else
				{
					base.Item.RegisterUpCallback(new Action(this.ApplyScaleDown));
				}
			}
		}
		this.isTweening = false;
		this.TweenOffset = 556f;
		base.transform.localScale = this.cachedScale;
	}

	private IEnumerator QueueReverseTween()
	{
		return new ScaleTweenCoroutine(0) { Owner = this };
	}

	private void StoreCurrentScale()
	{
		this.cachedScale = base.transform.localScale;
	}

	private IEnumerator ScheduleReverseTween()
	{
		return new ScaleTweenCoroutine(0) { Owner = this };
	}

	/// <summary>
	/// Same shape as UpdateHiddenTween but with threshold 1803. For example, ScreenSize 1803 snaps
	/// to hiddenScale and 1804 tweens from cachedScale.
	/// </summary>
	private void AnimateLargeTween()
	{
		if (this.ScreenSize <= 1803f)
		{
			base.transform.localScale = this.hiddenScale;
			return;
		}
		base.transform.localScale = this.cachedScale;
		this.targetScale = this.hiddenScale;
		this.currentScale = base.transform.localScale;
		if (!this.isTweening)
		{
			base.StartCoroutine(this.RunScaleTween());
			this.isTweening = false;
		}
	}

	public bool ReadUseOnRelease()
	{
		return this.useOnReleaseInsteadOfOnUp;
	}

	public void SetUseOnRelease(bool use)
	{
		this.useOnReleaseInsteadOfOnUp = use;
	}


	public bool TestUseOnRelease()
	{
		return this.useOnReleaseInsteadOfOnUp;
	}

	private IEnumerator RunIdleTween()
	{
		return new ScaleTweenCoroutine(0) { Owner = this };
	}

	private IEnumerator BeginForwardTween()
	{
		return new ScaleTweenCoroutine(1) { Owner = this };
	}

	private void UnbindFadeHandlers()
	{
		if (base.Item)
		{
			base.Item.UnregisterDownCallback(new Action(this.TweenToHoverScale));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.OnReleaseEvent -= new Action(this.HandleFadeStep);
					return;
				}
				base.Item.OnPressUp -= new Action(this.HandleSmallStep);
			}
		}
	}

	private void EnterDimTween()
	{
		if (base.Item)
		{
			base.Item.RegisterFadeCallback(new Action(this.HandleDimStart));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.RegisterFadeRelease(new Action(this.HandleDimStep));
				}
				else
				{
					base.Item.RegisterFadeUp(new Action(this.ApplyScaleAt1899));
				}
			}
		}
		this.isTweening = false;
		this.TweenOffset = 33f;
		base.transform.localScale = this.cachedScale;
	}

	private void BindHoldHandlers()
	{
		if (base.Item)
		{
			base.Item.RegisterHoldCallback(new Action(this.HandleHoldTween));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.RegisterPressRelease(new Action(this.HandlePressEnd));
					return;
				}
				base.Item.RegisterPressUp(new Action(this.ReleaseScaleTweenFar));
			}
		}
	}

	/// <summary>
	/// Threshold 967, and the tween runs through ScaleRoutineStage6 instead of a
	/// ScaleTweenCoroutine factory in this file.
	/// </summary>
	private void AnimateLimitTween()
	{
		if (this.ScreenSize <= 967f)
		{
			base.transform.localScale = this.hiddenScale;
			return;
		}
		base.transform.localScale = this.cachedScale;
		this.targetScale = this.hiddenScale;
		this.currentScale = base.transform.localScale;
		if (!this.isTweening)
		{
			base.StartCoroutine(this.ScaleRoutineStage6());
			this.isTweening = false;
		}
	}

	private void UnbindHoldHandlers()
	{
		if (base.Item)
		{
			base.Item.UnregisterDownCallback(new Action(this.TweenStep0));
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.OnReleaseEvent -= new Action(this.AnimateScaleStage1);
					return;
				}
				base.Item.UnregisterUpCallback(new Action(this.HandleSmallStep));
			}
		}
	}

	/// <summary>
	/// SetReleaseMode, SetUseOnRelease, SetUseOnRelease2 and SetReleaseFlag all write the same
	/// flag. A change only affects handlers registered afterwards, because already registered
	/// callbacks stay as they are.
	/// </summary>
	public void SetReleaseMode(bool use)
	{
		this.useOnReleaseInsteadOfOnUp = use;
	}

	private IEnumerator RunResetTween()
	{
		return new ScaleTweenCoroutine(0) { Owner = this };
	}

	/// <summary>
	/// Unlike the hidden-scale handlers, this does not reset the scale first, so the tween starts
	/// from wherever localScale currently is. The threshold is 1898.
	/// </summary>
	private void AnimateMaxTween()
	{
		if (this.ScreenSize <= 1898f)
		{
			base.transform.localScale = this.cachedScale;
			return;
		}
		this.targetScale = this.cachedScale;
		this.currentScale = base.transform.localScale;
		if (!this.isTweening)
		{
			base.StartCoroutine(this.RunMaxTween());
			this.isTweening = false;
		}
	}


	/// <summary>
	/// Unsubscribes from OnHighlight and from the release or up callback, chosen by the flag's
	/// current value.
	/// </summary>
	private void UnbindReleaseHandlers()
	{
		if (base.Item)
		{
			base.Item.OnHighlight -= new Action(this.HandleReleaseStart);
			if (this.isInteractive)
			{
				if (this.useOnReleaseInsteadOfOnUp)
				{
					base.Item.OnReleaseEvent -= new Action(this.TweenStep292);
					return;
				}
				base.Item.UnregisterReleaseCallback(new Action(this.HandleReleaseEnd));
			}
		}
	}

	/// <summary>
	/// Threshold 906. It sets isTweening to true after starting, so a second call starts no
	/// coroutine while the flag stays set.
	/// </summary>
	private void AnimateSmallTween()
	{
		if (this.ScreenSize <= 906f)
		{
			base.transform.localScale = this.cachedScale;
			return;
		}
		this.targetScale = this.cachedScale;
		this.currentScale = base.transform.localScale;
		if (!this.isTweening)
		{
			base.StartCoroutine(this.ScaleInRoutineB());
			this.isTweening = true;
		}
	}
}
