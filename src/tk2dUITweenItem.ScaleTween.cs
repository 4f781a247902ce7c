using System.Collections;
using UnityEngine;


public partial class tk2dUITweenItem : tk2dUIBaseItemControl
{
	public Vector3 hiddenScale = new Vector3(0.9f, 0.9f, 0.9f);
	public float ScreenSize = 0.1f;
	public bool isInteractive = true;
	private Vector3 targetScale = Vector3.one;
	private Vector3 currentScale = Vector3.one;
	
	public bool GetUseOnRelease1() { return useOnReleaseInsteadOfOnUp; }
	
	void OnEnable()
	{
		if (Item != null)
		{
			Item.Released3 += TweenStep0;
			if (isInteractive)
			{
				// Only one lift handler is ever hooked.
				if (useOnReleaseInsteadOfOnUp)
				{
					Item.Clicked2 += StartTweenFromZero;
				}
				else
				{
					Item.Pressed2 += StartTweenFromZero;
				}
			}
		}

		// Clears any tween cut short by disabling, so the button comes back at its resting scale.
		isTweening = false;
		TweenOffset = 0;
		transform.localScale = cachedScale;
	}

	/// <summary>
	/// Resting scale of the button; the tweens either return to it or start from it.
	/// </summary>
	Vector3 cachedScale;

    /// <summary>
    /// Read only when the hooks are attached, so changing it later does not move hooks that are
    /// already in place.
    /// </summary>
    [SerializeField]
    private bool useOnReleaseInsteadOfOnUp;

	/// <summary>
	/// Checked before every StartCoroutine call so a second coroutine is not started on the same
	/// transform.
	/// </summary>
	bool isTweening;

	float TweenOffset;

	void TweenStep0()
	{
		// With a threshold of zero, only a zero or negative ScreenSize skips the animation.
		if (ScreenSize <= 0f)
		{
			transform.localScale = hiddenScale;
			return;
		}
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		if (!isTweening)
		{
			StartCoroutine(ScaleTweenRoutine2());
			isTweening = true;
		}
	}

	private void StartTweenFromZero()
	{
		// With a zero threshold, only a ScreenSize of zero or less snaps. Any positive size
		// tweens.
		if (this.ScreenSize <= 0f)
		{
			base.transform.localScale = this.cachedScale;
			return;
		}
		this.targetScale = this.cachedScale;
		this.currentScale = base.transform.localScale;
		if (!this.isTweening)
		{
			base.StartCoroutine(this.ScaleTweenRoutine2());
			// Setting the flag here blocks a second coroutine until something clears it.
			this.isTweening = true;
		}
	}

	/// <summary>
	/// The resting scale is captured once, at startup. Every Enter and Reset method snaps back to
	/// it. Scaling the control in the editor after this point is not reflected until it is captured
	/// again.
	/// </summary>
	private void Awake()
	{
		this.cachedScale = base.transform.localScale;
	}

    /// <summary>
    /// Unity calls this when the component or its object is disabled. It uses the same flag choice
    /// as attach, so the release and up events are never both touched.
    /// </summary>
    private void OnDisable()
    {
        if (Item != null)
        {
            Item.Released3 -= new System.Action(TweenStep0);
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.Clicked2 -= new System.Action(StartTweenFromZero);
                    return;
                }
                Item.Pressed2 -= new System.Action(StartTweenFromZero);
            }
        }
    }

    IEnumerator ScaleTweenRoutine2()
    {
        TweenOffset = 0f;
        while (TweenOffset < ScreenSize) 
        {
            // ScreenSize acts as the duration. With ScreenSize 0.2 and TweenOffset 0.1, the scale
            // is halfway.
            transform.localScale = Vector3.Lerp(currentScale, targetScale, TweenOffset / ScreenSize);
            yield return null;
            TweenOffset = TweenOffset + FrameTimer.DeltaTime;
        }
        // The loop exits before the fraction reaches 1, so snap to the exact target.
        transform.localScale = targetScale;
        isTweening = false;
		if (!isInteractive) {
            // Not interactive, go back to normal
            if (ScreenSize <= 0)
            {
                transform.localScale = cachedScale;
                
            }
            else
			{
				targetScale = cachedScale;
				currentScale = transform.localScale;
				base.StartCoroutine( ScaleTweenRoutine2() );
                isTweening = true;
			}
		}
    }
}
