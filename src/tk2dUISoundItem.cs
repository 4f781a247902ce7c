/*
 * Plays a chosen clip when this object's item is pressed, released, clicked or hovered over, by
 * attaching a handler for each assigned clip while enabled and detaching it when disabled.
 */
using UnityEngine;

/// <summary>
/// A sound item for a button. Handles down, up, click and hover over sounds.
/// </summary>

[AddComponentMenu("2D Toolkit/UI/tk2dUISoundItem")]
public class tk2dUISoundItem : tk2dUIBaseItemControl 
{
	/// <summary>
	/// Clips are checked only when the component is enabled, so a clip assigned later takes effect
	/// at the next enable.
	/// </summary>
	public AudioClip DownSound = null;
	public AudioClip UpSound = null;
	public AudioClip ClickSound = null;
	public AudioClip HoverSound = null;
	
	void OnEnable()
	{	
		if (Item)
		{
			if (DownSound != null)
			{
				Item.OnDown += PlayPress;
			}
			if (UpSound != null)
			{
				Item.OnUp += PlayRelease;
			}
			if (ClickSound != null)
			{
				Item.OnClick += PlayClick;
			}
			if (HoverSound != null)
			{
				Item.OnHoverOver += PlayOver;
			}
		}	
	}
	
	/// <summary>
	/// Repeats OnEnable's clip checks so each removal pairs with a handler it added.
	/// </summary>
	void OnDisable()
	{
		if (Item)
		{
			if (DownSound != null)
			{
				Item.OnDown -= PlayPress;
			}
			if (UpSound != null)
			{
				Item.OnUp -= PlayRelease;
			}
			if (ClickSound != null)
			{
				Item.OnClick -= PlayClick;
			}
			if (HoverSound != null)
			{
				Item.OnHoverOver -= PlayOver;
			}
		}
	}
	
	void PlayPress() { PlaySound (DownSound); }
	void PlayRelease() { PlaySound (UpSound); }
	void PlayClick() { PlaySound (ClickSound); }
	void PlayOver() { PlaySound (HoverSound); }
	
	/// <summary>
	/// Each handler passes its clip to the shared tk2dUIAudioManager instance.
	/// </summary>
	void PlaySound(AudioClip clip)
	{
		tk2dUIAudioManager.Instance.Play(clip);	
	}
}
