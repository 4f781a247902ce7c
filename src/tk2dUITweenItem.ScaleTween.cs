/*
 * Shrinks the transform toward hiddenScale when the item is pressed, then returns it to the scale
 * recorded in Awake on up or release, animating over ScreenSize with a coroutine. OnEnable
 * subscribes the handlers and OnDisable removes them. Both tween methods share targetScale,
 * currentScale and isTweening, so a press or release during a tween redirects the running
 * coroutine instead of starting a second one.
 */
using System.Collections;
using UnityEngine;


public partial class tk2dUITweenItem : tk2dUIBaseItemControl
{
	public Vector3 hiddenScale = new Vector3(0.9f, 0.9f, 0.9f);
	/// <summary>
	/// Used as the tween duration. Zero or below makes every change instant.
	/// </summary>
	public float ScreenSize = 0.1f;
	public bool isInteractive = true;
	private Vector3 targetScale = Vector3.one;
	private Vector3 currentScale = Vector3.one;
	
	public bool GetUseOnRelease() { return useOnReleaseInsteadOfOnUp; }
	
	void OnEnable()
	{
		if (Item != null)
		{
			Item.OnDown += TweenToHiddenScale;
			if (isInteractive)
			{
				if (useOnReleaseInsteadOfOnUp)
				{
					Item.OnRelease += TweenToRestingScale;
				}
				else
				{
					Item.OnUp += TweenToRestingScale;
				}
			}
		}

		isTweening = false;
		tweenElapsed = 0;
		// Clears tween state left over from before the disable and restores the resting scale.
		transform.localScale = cachedScale;
	}

	Vector3 cachedScale;

    [SerializeField]
    private bool useOnReleaseInsteadOfOnUp;

	bool isTweening;

	float tweenElapsed;

	void TweenToHiddenScale()
	{
		if (ScreenSize <= 0f)
		{
			transform.localScale = hiddenScale;
			return;
		}
		// The press tween always starts from the resting scale, not from a partly shrunk one.
		transform.localScale = cachedScale;
		targetScale = hiddenScale;
		currentScale = transform.localScale;
		// The running loop rereads targetScale every frame but keeps its tweenElapsed, so it
		// finishes within the remaining time.
		if (!isTweening)
		{
			StartCoroutine(ScaleTweenRoutine());
			isTweening = true;
		}
	}

	private void TweenToRestingScale()
	{
		if (this.ScreenSize <= 0f)
		{
			base.transform.localScale = this.cachedScale;
			return;
		}
		this.targetScale = this.cachedScale;
		this.currentScale = base.transform.localScale;
		if (!this.isTweening)
		{
			base.StartCoroutine(this.ScaleTweenRoutine());
			this.isTweening = true;
		}
	}

	private void Awake()
	{
		// Awake runs before OnEnable, so cachedScale is set before OnEnable applies it.
		this.cachedScale = base.transform.localScale;
	}

    private void OnDisable()
    {
        if (Item != null)
        {
            Item.OnDown -= new System.Action(TweenToHiddenScale);
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                {
                    Item.OnRelease -= new System.Action(TweenToRestingScale);
                    return;
                }
                Item.OnUp -= new System.Action(TweenToRestingScale);
            }
        }
    }

    IEnumerator ScaleTweenRoutine()
    {
        tweenElapsed = 0f;
        while (tweenElapsed < ScreenSize) 
        {
            // ScreenSize acts as the duration. With ScreenSize 0.2 and tweenElapsed 0.1, the scale
            // is halfway.
            transform.localScale = Vector3.Lerp(currentScale, targetScale, tweenElapsed / ScreenSize);
            yield return null;
            tweenElapsed = tweenElapsed + FrameTimer.DeltaTime;
        }
        transform.localScale = targetScale;
        isTweening = false;
		// Non-interactive items have no up or release handler, so the routine starts the tween
		// back to the resting scale itself.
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
				base.StartCoroutine( ScaleTweenRoutine() );
                isTweening = true;
			}
		}
    }
}
