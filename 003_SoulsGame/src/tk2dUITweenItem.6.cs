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
			Item.OnDown += TweenStep0;
			if (isInteractive)
			{
				// Only one lift handler is ever hooked.
				if (useOnReleaseInsteadOfOnUp)
				{
					Item.OnRelease += StartTweenFromZero;
				}
				else
				{
					Item.OnUp += StartTweenFromZero;
				}
			}
		}

		// Clears any tween cut short by disabling, so the button comes back at its resting scale.
		isTweening = false;
		TweenOffset = 0;
		transform.localScale = cachedScale;
	}
}
