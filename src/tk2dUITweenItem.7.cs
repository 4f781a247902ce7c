/*
 * Hooks this control's handlers onto its UI item's input events and starts a scale tween, either
 * snapping straight to hiddenScale or animating from cachedScale through a coroutine guarded by
 * isTweening.
 */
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
			
            // Release handling is attached only when interactive; useOnReleaseInsteadOfOnUp
            // chooses between OnUpUpdate and the release delegate.
            if (isInteractive)
            {
                if (useOnReleaseInsteadOfOnUp)
                    Item.OnUpUpdate += StartTweenFromZero;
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
            transform.localScale = cachedScale;
            targetScale = hiddenScale;
            currentScale = transform.localScale;
			// isTweening stops a second coroutine from starting while one is already running.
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
	
}
