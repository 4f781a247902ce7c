/*
 * A UI component that moves its transform's scale between a cached scale and a hidden scale,
 * either at once or through a started coroutine. The choice depends on how ScreenSize compares
 * with a fixed threshold in each step method. The setup and teardown methods register or
 * unregister handlers on Item when it is not null. isInteractive decides whether a second
 * registration happens, and useOnReleaseInsteadOfOnUp decides which one. All of these methods
 * share cachedScale, hiddenScale, targetScale, currentScale and isTweening, so cachedScale must be
 * captured before any method resets the transform to it.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("2D Toolkit/UI/tk2dUITweenItem")]
public partial class tk2dUITweenItem : tk2dUIBaseItemControl
{

	
	
	
	/// <summary>
	/// At or below the threshold the scale snaps to cachedScale. Above it, the method records the
	/// present scale as currentScale and cachedScale as targetScale. Unlike the hidden-scale steps,
	/// it does not reset localScale first, so a tween starts from wherever the scale is now. For
	/// example, ScreenSize 300 exceeds 292 and takes the tween path.
	/// </summary>
	void TweenStep292()
	{
		if (ScreenSize <= 292f)
		{
			transform.localScale = cachedScale;
			return;
		}
		targetScale = cachedScale;
		currentScale = transform.localScale;
		if (!isTweening)
		{
			StartCoroutine(TweenRoutineA());
			isTweening = false;
		}
	}
	
	/// <summary>
	/// Returns the flag that setup methods read when they choose between their two interactive
	/// registrations.
	/// </summary>
	public bool UseOnReleaseGetter1()
	{
		return useOnReleaseInsteadOfOnUp;
	}
	
	/// <summary>
	/// Builds the coroutine object directly rather than with yield, passing 1 and setting Owner to
	/// this instance.
	/// </summary>
	IEnumerator TweenRoutineStepOne()
	{
		return new ScaleTweenCoroutine(1) { Owner = this };
	}
	
	/// <summary>
	/// The flag and isInteractive are read at call time, so changing them later does not alter what
	/// was already registered. Leaving isTweening true means every step method skips starting a
	/// coroutine until the flag is cleared.
	/// </summary>
	void BeginTween465()
	{
		if (Item != null)
		{
			Item.HookA(UpdateHiddenTween);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.HookB(ItemCallbackA);
				} else {
					Item.HookC(ContinueTweenAboveThreshold);
				}
			}
		}
		isTweening = true;
		TweenOffset = 465f;
		transform.localScale = cachedScale;
	}
	
	/// <summary>
	/// Captures the present scale. Steps and setup methods that reset to cachedScale rely on this
	/// having been called earlier.
	/// </summary>
	void CacheScale()
	{
		cachedScale = transform.localScale;
	}
	
	public bool UseOnReleaseGetter2()
	{
		return useOnReleaseInsteadOfOnUp;
	}
	
	public void SetUseOnReleaseA(bool setting)
	{
		useOnReleaseInsteadOfOnUp = setting;
	}
	
	/// <summary>
	/// Steps that tween toward hiddenScale first snap to cachedScale, so the tween always runs from
	/// cachedScale to hiddenScale. For example, with ScreenSize 900 (not above 930), the scale
	/// jumps straight to hiddenScale and no coroutine starts.
	/// </summary>
	void TweenStep930()
	{
		if (ScreenSize <= 930f)
		{
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening)
		{
			StartCoroutine(ScheduleReverseTween());
			isTweening = true;
		}
	}
	
	IEnumerator TweenRoutineStepZero()
	{
		return new ScaleTweenCoroutine(0) { Owner = this };
	}
	
	void TweenStep832()
	{
		if (ScreenSize <= 832f)
		{
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening)
		{
			StartCoroutine(TweenRoutineB());
			isTweening = true;
		}
	}
	
	public void SetUseOnReleaseB(bool setting)
	{
		useOnReleaseInsteadOfOnUp = setting;
	}
	
	void TweenStep923()
	{
		if (ScreenSize <= 923f)
		{
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening)
		{
			StartCoroutine(TweenRoutineA());
			isTweening = false;
		}
	}
	
	void BeginTween1097()
	{
		if (Item != null)
		{
			Item.HookA(TweenToPressedScale);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.EventA += ItemCallbackB;
				} else {
					Item.HookD(ItemCallbackC);
				}
			}
		}
		isTweening = true;
		TweenOffset = 1097f;
		transform.localScale = cachedScale;
	}
	
	IEnumerator TweenRoutineStepOneB()
	{
		return new ScaleTweenCoroutine(1) { Owner = this };
	}
	
	void TweenStep907()
	{
		if (ScreenSize <= 907f)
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
	
	/// <summary>
	/// Matches the setup methods but clears isTweening, so a following step method can start its
	/// coroutine.
	/// </summary>
	void EndTween1450()
	{
		if (Item != null)
		{
			Item.HookE(ItemCallbackD);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.HookB(AnimateScaleStage1);
				} else {
					Item.HookD(ApplyScaleDown);
				}
			}
		}
		isTweening = false;
		TweenOffset = 1450f;
		transform.localScale = cachedScale;
	}
	
	void TweenStep1336()
	{
		if (ScreenSize <= 1336f)
		{
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening)
		{
			StartCoroutine(TweenRoutineStepOne());
			isTweening = true;
		}
	}
	
	/// <summary>
	/// Changes no scale or flags. The early return ensures only one of the two interactive
	/// registrations runs.
	/// </summary>
	void HandleRelease()
	{
		if (Item != null)
		{
			Item.HookF(TweenStep832);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.HookG(ItemCallbackE);
					return;
				}
				Item.HookH(ItemCallbackF);
			}
		}
	}
	
	void TweenStep56()
	{
		if (ScreenSize <= 56f)
		{
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening)
		{
			StartCoroutine(TweenRoutineC());
			isTweening = false;
		}
	}
	
	void UnsubscribeOnPress()
	{
		if (Item != null)
		{
			Item.EventB -= TweenStep0;
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.EventA -= ApplyScaleAt1899;
					return;
				}
				Item.HookI(TweenStep292);
			}
		}
	}
	
	/// <summary>
	/// With a threshold of 15, almost any positive ScreenSize takes the tween path toward
	/// cachedScale.
	/// </summary>
	void TweenStep15()
	{
		if (ScreenSize <= 15f)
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
	
	public void SetUseOnReleaseC(bool setting)
	{
		useOnReleaseInsteadOfOnUp = setting;
	}
	
	void SubscribeOnPress()
	{
		if (Item != null)
		{
			Item.HookJ(ItemCallbackG);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.HookG(ItemCallbackF);
					return;
				}
				Item.HookK(ApplyScaleAt493);
			}
		}
	}
	
	void UnsubscribeOnRelease()
	{
		if (Item != null)
		{
			Item.HookL(ItemCallbackH);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.HookG(TweenStep15);
					return;
				}
				Item.EventC -= ItemCallbackB;
			}
		}
	}
	
	void UnsubscribeOnRelease3()
	{
		if (Item != null)
		{
			Item.HookM(TweenStep907);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.EventA -= ItemCallbackI;
					return;
				}
				Item.HookI(ItemCallbackB);
			}
		}
	}
		
	/// <summary>
	/// Every setter writes the same field. The new value only affects registration or
	/// unregistration methods called afterwards.
	/// </summary>
	public void InternalSetUseOnReleaseInsteadOfOnUp(bool setting)
	{
		useOnReleaseInsteadOfOnUp = setting;
	}
	
	void CacheScaleB()
	{
		cachedScale = transform.localScale;
	}
	
	public bool UseOnReleaseGetter3()
	{
		return useOnReleaseInsteadOfOnUp;
	}
	
	/// <summary>
	/// ScreenSize must exceed 1422 before a tween back to cachedScale is considered. At 1422 or
	/// below, the scale snaps.
	/// </summary>
	void TweenStep1422()
	{
		if (ScreenSize <= 1422f)
		{
			transform.localScale = cachedScale;
			return;
		}
		targetScale = cachedScale;
		currentScale = transform.localScale;
		if (!isTweening)
		{
			StartCoroutine(TweenRoutineD());
			isTweening = false;
		}
	}
	
	public bool UseOnReleaseGetter4()
	{
		return useOnReleaseInsteadOfOnUp;
	}
	
	public void SetUseOnReleaseD(bool setting)
	{
		useOnReleaseInsteadOfOnUp = setting;
	}
	
	void CacheScaleC()
	{
		cachedScale = transform.localScale;
	}
	
	void CacheScaleD()
	{
		cachedScale = transform.localScale;
	}
	
	IEnumerator TweenRoutineStepZeroB()
	{
		return new ScaleTweenCoroutine(0) { Owner = this };
	}
	
	public bool UseOnReleaseGetter5()
	{
		return useOnReleaseInsteadOfOnUp;
	}
	
	public void SetUseOnReleaseE(bool setting)
	{
		useOnReleaseInsteadOfOnUp = setting;
	}
	
	/// <summary>
	/// Mirrors a setup pattern in reverse. With the flag set, it removes ApplyScaleDown from EventA
	/// and returns before the HookN call.
	/// </summary>
	void UnsubscribeOnRelease2()
	{
		if (Item != null)
		{
			Item.EventB -= TweenStep0;
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.EventA -= ApplyScaleDown;
					return;
				}
				Item.HookN(AnimateMaxTween);
			}
		}
	}
	
	
	/// <summary>
	/// The same callback is passed in both branches; only the registration method differs with the
	/// flag.
	/// </summary>
	void BeginTween1247()
	{
		if (Item != null)
		{
			Item.HookA(TweenToDownScale);
			if (isInteractive) {
				if (useOnReleaseInsteadOfOnUp) {
					Item.HookO(ItemCallbackB);
				} else {
					Item.HookP(ItemCallbackB);
				}
			}
		}
		isTweening = true;
		TweenOffset = 1247f;
		transform.localScale = cachedScale;
	}
	
	/// <summary>
	/// This has the highest threshold here, so only ScreenSize above 1634 tweens toward hiddenScale
	/// instead of snapping.
	/// </summary>
	void TweenStep1634()
	{
		if (ScreenSize <= 1634f)
		{
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening)
		{
			StartCoroutine(RunReverseTween());
			isTweening = false;
		}
	}
}
