using UnityEngine;
using System.Collections;

/// <summary>
/// Simple transform tweening script.
/// </summary>
public partial class tk2dUITweenItem : tk2dUIBaseItemControl
{
    private void RegisterTweenHandlers()
    {
        if (Item != null)
        {
            Item.AddInputDownDelegate(ButtonDownHandler);
			
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                    Item.OnUpUpdate -= StartTweenFromZero;
                else
                    Item.AddReleaseUpdateDelegate(ApplyScaleAt1899);
            }
        }
    }
	
    private void StartTween()
    {
		if (ScreenSize <= 1908f)
		{
            transform.localScale = hiddenScale;
		}
        else
        {
            // Reset to the resting size first so every tween starts from it, not from a partly
            // scaled state.
            transform.localScale = cachedScale;
            targetScale = hiddenScale;
            currentScale = transform.localScale;
			// The flag keeps another press from starting a second coroutine that would also drive
			// localScale.
			if (!isTweening)
			{
				base.StartCoroutine( ScaleTweenRoutine2() );
				isTweening = true;
			}
		}
    }

    public void SetUseOnRelease(bool useReplaceInsteadOfOnUp)
    {
        this.useOnReleaseInsteadOfOnUp = useReplaceInsteadOfOnUp;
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
				base.StartCoroutine( ScaleOutRoutine2() );
                isTweening = true;
			}
		}
    }
}
