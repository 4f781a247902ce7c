/*
 * Drives a scale tween on the object when the attached Item is pressed, released or lifted. Attach
 * methods subscribe handlers to Item's down event and, only when isInteractive is set, to either
 * its release or its up event, chosen by useOnReleaseInsteadOfOnUp. Detach methods unsubscribe
 * using the same choice. Each tween method either snaps the scale to cachedScale or hiddenScale
 * when ScreenSize is at or below its threshold, or fills targetScale and currentScale and starts a
 * ScaleTweenCoroutine. These methods share cachedScale, targetScale, currentScale, isTweening and
 * TweenOffset, so the rest scale must be captured before any attach method runs.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Tweens a GameObject when interacted with
/// </summary>
public partial class tk2dUITweenItem : tk2dUIBaseItemControl
{
	/// <summary>
	/// The down listener needs only a non-null Item, while the up or release listener also needs
	/// isInteractive. The last three steps run even when Item is null. Because localScale is reset
	/// to cachedScale, a CaptureRestScale method must already have run, or the object jumps to an
	/// uncaptured value.
	/// </summary>
	private void AttachHandlersA() {
		if (Item) {
			Item.AddDownListener(ApplyScaleAt1082);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.AddReleaseListener(AnimateScaleStage8);
				} else {
					Item.AddUpListener(AnimateMaxTween);
				}
			}
		}
		isTweening = true;
		TweenOffset = 1060f;
		transform.localScale = cachedScale;
	}

	/// <summary>
	/// The early return means the up listener is only removed in up mode. Keep the flag unchanged
	/// between attach and detach, or the wrong event list is unsubscribed.
	/// </summary>
	private void OnPressUp() {
		if (Item) {
			Item.RemoveDownListener(HandleDownA);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.RemoveReleaseListener(AnimateScaleStage8);
					return;
				}
				Item.RemoveUpListener(HandleUpA);
			}
		}
	}

	/// <summary>
	/// Records the current scale as the rest scale. Attach methods and the upward tweens return to
	/// it, so call this before attaching.
	/// </summary>
	private void CaptureRestScale() {
		cachedScale = transform.localScale;
	}

	/// <summary>
	/// With a threshold of 692, a ScreenSize of 692 snaps straight back to cachedScale. A value of
	/// 700 sets up a tween from the present scale to cachedScale instead.
	/// </summary>
	private void AnimateScaleStage1() {
		if (ScreenSize <= 692f) {
			transform.localScale = cachedScale;
			return;
		}
		targetScale = cachedScale;
		currentScale = transform.localScale;
		// The flag guard stops a second coroutine from starting while isTweening is true. After
		// most attach methods it is already true, so this call only updates the target until the
		// flag is cleared.
		if (!isTweening) {
			StartCoroutine(RunForwardTween());
			isTweening = true;
		}
	}

	/// <summary>
	/// This runs the reverse direction toward hiddenScale, and its threshold is 1072. Above the
	/// threshold the scale first jumps to cachedScale, so the tween always starts from the rest
	/// scale and not from a partly shrunk one.
	/// </summary>
	private void TweenDownA() {
		if (ScreenSize <= 1072f) {
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening) {
			StartCoroutine(ScaleRoutineD());
			isTweening = true;
		}
	}

	/// <summary>
	/// These getters and setters all read or write the same useOnReleaseInsteadOfOnUp field.
	/// </summary>
	public bool GetUseOnReleaseA() {
		return useOnReleaseInsteadOfOnUp;
	}

	private void DetachHandlersA() {
		if (Item) {
			Item.DetachDownListener(HandleDownB);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.OnReleaseEvent -= ApplyScaleDown;
					return;
				}
				Item.DetachUpListener(HandleUpB);
			}
		}
	}

	/// <summary>
	/// Returns the tween as an enumerator that Unity steps through StartCoroutine. It is built with
	/// argument 0, and this component is its Owner.
	/// </summary>
	private IEnumerator ScaleRoutineA() {
		return new ScaleTweenCoroutine(0) { Owner = this };
	}

	private void AnimateScaleStage5() {
		if (ScreenSize <= 1783f) {
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening) {
			StartCoroutine(ScheduleReverseTween());
			isTweening = true;
		}
	}

	private void OnPressRelease() {
		if (Item) {
			Item.AddDownListener(HandleDownD);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.AttachReleaseListener(TweenUpC);
				} else {
					Item.AttachUpListener(ContinueTweenAboveThreshold);
				}
			}
		}
		isTweening = true;
		TweenOffset = 179f;
		transform.localScale = cachedScale;
	}

	private void AnimateScaleStage3() {
		if (ScreenSize <= 344f) {
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening) {
			StartCoroutine(ScaleOutRoutine2());
			isTweening = true;
		}
	}

	private IEnumerator ScaleRoutineB() {
		return new ScaleTweenCoroutine(0) { Owner = this };
	}

	/// <summary>
	/// Changing the flag after attaching also changes which event the detach methods unsubscribe
	/// from.
	/// </summary>
	public void SetUseOnRelease4(bool value) {
		useOnReleaseInsteadOfOnUp = value;
	}

	private void TweenDownB() {
		if (ScreenSize <= 1512f) {
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening) {
			StartCoroutine(ScaleRoutineE());
			isTweening = true;
		}
	}

	public bool GetUseOnReleaseB() {
		return useOnReleaseInsteadOfOnUp;
	}

	public bool GetUseOnReleaseC() {
		return useOnReleaseInsteadOfOnUp;
	}

	private void DetachReleaseHandlers() {
		if (Item) {
			Item.UnregisterDownListener(HandleDownC);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.OnReleaseEvent -= HandleReleaseA;
					return;
				}
				Item.RemoveUpListener(ApplyScaleDown);
			}
		}
	}

	/// <summary>
	/// This builder passes argument 1, where ScaleRoutineA, B, C and Stage3 pass 0.
	/// </summary>
	private IEnumerator ScaleRoutineStage6() {
		return new ScaleTweenCoroutine(1) { Owner = this };
	}

	private void AttachHandlersB() {
		if (Item) {
			Item.RegisterDownListener(TweenToReleaseScale);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.RegisterReleaseListener(HandleUpA);
				} else {
					Item.AttachUpListener(TweenUpC);
				}
			}
		}
		isTweening = true;
		TweenOffset = 1595f;
		transform.localScale = cachedScale;
	}

	private void CaptureRestScaleA() {
		cachedScale = transform.localScale;
	}

	private void OnPressUpScaled() {
		if (Item) {
			Item.AddDownListener(HandleDownE);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.AttachReleaseListener(TweenStep292);
				} else {
					Item.RegisterUpListener(ApplyScaleAt313);
				}
			}
		}
		// Unlike the other attach methods, this one leaves isTweening false. The first tween
		// method called afterwards can therefore start its coroutine at once.
		isTweening = false;
		TweenOffset = 1773f;
		transform.localScale = cachedScale;
	}

	/// <summary>
	/// Removes handlers directly from OnReleaseEvent and OnUpEvent with -=, with the same mode
	/// choice as the other detach methods.
	/// </summary>
	private void OnReleaseDetach() {
		if (Item) {
			Item.UnsubscribeDown(HandleDownD);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.OnReleaseEvent -= StartTweenFromZero;
					return;
				}
				Item.OnUpEvent -= HandleUpB;
			}
		}
	}

	private void CaptureRestScale3() {
		cachedScale = transform.localScale;
	}

	private IEnumerator ScaleRoutineStage5() {
		return new ScaleTweenCoroutine(1) { Owner = this };
	}

	private IEnumerator ScaleRoutineStage3() {
		return new ScaleTweenCoroutine(0) { Owner = this };
	}

	private IEnumerator ScaleRoutineC() {
		return new ScaleTweenCoroutine(0) { Owner = this };
	}

	private void CaptureRestScaleB() {
		cachedScale = transform.localScale;
	}

	private void DetachHandlersB() {
		if (Item) {
			Item.ClearDownListener(TweenStep930);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.RemoveReleaseListener(AnimateScaleStage8);
					return;
				}
				Item.ClearUpListener(TweenStep292);
			}
		}
	}

	/// <summary>
	/// This upward tween has the highest threshold, 1991. A ScreenSize of 1991 or less always snaps
	/// to cachedScale.
	/// </summary>
	private void TweenUpA() {
		if (ScreenSize <= 1991f) {
			transform.localScale = cachedScale;
			return;
		}
		targetScale = cachedScale;
		currentScale = transform.localScale;
		if (!isTweening) {
			StartCoroutine(ScaleRoutineA());
			isTweening = true;
		}
	}

	private void CaptureRestScaleC() {
		cachedScale = transform.localScale;
	}

	private void TweenUpB() {
		if (ScreenSize <= 998f) {
			transform.localScale = cachedScale;
			return;
		}
		targetScale = cachedScale;
		currentScale = transform.localScale;
		if (!isTweening) {
			StartCoroutine(TweenRoutineStepZero());
			isTweening = true;
		}
	}

	private void CaptureRestScaleD() {
		cachedScale = transform.localScale;
	}

	private void DetachHandlersC() {
		if (Item) {
			Item.DropDownListener(TweenToHoverScale);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.OnReleaseEvent -= HandleReleaseA;
					return;
				}
				Item.ClearUpListener(HandleReleaseA);
			}
		}
	}

	public bool GetUseOnReleaseD() {
		return useOnReleaseInsteadOfOnUp;
	}

	/// <summary>
	/// AttachHandlersA registers this method as the release listener, and OnPressUp and
	/// DetachHandlersB remove it. Its threshold is 1791.
	/// </summary>
	private void AnimateScaleStage8() {
		if (ScreenSize <= 1791f) {
			transform.localScale = cachedScale;
			return;
		}
		targetScale = cachedScale;
		currentScale = transform.localScale;
		if (!isTweening) {
			StartCoroutine(ScaleRoutineStage3());
			isTweening = true;
		}
	}

	private void TweenUpC() {
		if (ScreenSize <= 1317f) {
			transform.localScale = cachedScale;
			return;
		}
		targetScale = cachedScale;
		currentScale = transform.localScale;
		if (!isTweening) {
			StartCoroutine(ScaleRoutineF());
			isTweening = true;
		}
	}

	public void SetUseOnRelease(bool value) {
		useOnReleaseInsteadOfOnUp = value;
	}

	private void CaptureRestScaleE() {
		cachedScale = transform.localScale;
	}

	public bool GetUseOnReleaseE() {
		return useOnReleaseInsteadOfOnUp;
	}

	public void SetUseOnReleaseMode2(bool value) {
		useOnReleaseInsteadOfOnUp = value;
	}

	public bool GetUseOnReleaseF() {
		return useOnReleaseInsteadOfOnUp;
	}

	private void CaptureRestScaleF() {
		cachedScale = transform.localScale;
	}

	/// <summary>
	/// This attach method follows the AttachHandlersA pattern but sets its own TweenOffset value.
	/// </summary>
	private void AttachHandlersC() {
		if (Item) {
			Item.RegisterDownListener(TweenStep907);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.SubscribeRelease(ApplyScaleAt313);
				} else {
					Item.SubscribeUp(TweenUpC);
				}
			}
		}
		isTweening = true;
		TweenOffset = 1927f;
		transform.localScale = cachedScale;
	}

	/// <summary>
	/// With a threshold of 381, a ScreenSize of 381 snaps to hiddenScale, while 382 resets to
	/// cachedScale and tweens down.
	/// </summary>
	private void TweenDownC() {
		if (ScreenSize <= 381f) {
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening) {
			StartCoroutine(ScaleRoutineG());
			isTweening = true;
		}
	}
}
