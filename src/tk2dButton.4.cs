/*
 * Adds and removes handlers on the button's Pressed, Released, Released2 and Hovered delegate
 * fields with plain += and -=, builds the iterator objects for the press-scale and finger-touch
 * routines, and recomputes the cached sprite ids. Each sprite id is looked up by name only when
 * the name is non-empty and is -1 otherwise.
 */
using UnityEngine;
using System.Collections;

public partial class tk2dButton : MonoBehaviour
{
	/// <summary>
	/// Unsubscribes from Pressed.
	/// </summary>
	public void RemoveClick(ClickHandler handler)
	{
		Pressed -= handler;
	}

	/// <summary>
	/// Subscribes to Released, as AddEntered does.
	/// </summary>
	public void AddPressed(ClickHandler handler)
	{
		Released += handler;
	}

	/// <summary>
	/// Subscribes to Pressed, as AddClicked does.
	/// </summary>
	public void AddReleased(ClickHandler handler)
	{
		Pressed += handler;
	}

	private void EnableInput()
	{
		inputLocked = false;
	}

	/// <summary>
	///  Updates sprite ids.
	/// </summary>	
	public void UpdateSpriteIds2()
	{
		downSpriteId2 = (upSpriteName.Length > 0)?sprite.GetSpriteIdByName( upSpriteName ):-1;
		// An empty name gives -1 without a lookup.
		downSpriteId = (downSpriteName.Length > 0)?sprite.GetSpriteIdByName( downSpriteName ):-1;		
		hoverSpriteId = (hoverSpriteName.Length > 0)?sprite.GetSpriteIdByName( hoverSpriteName ):-1;
	}

	/// <summary>
	/// Returns an iterator that carries the default, start and end scales; the caller drives it,
	/// for example through StartCoroutine.
	/// </summary>
	private IEnumerator AnimateScale(Vector3 defaultScale, float startScale, float endScale)
	{
		return new PressScaleIterator(1) { Owner = this, defaultScale = defaultScale, startScale = startScale, endScale = endScale };
	}

	/// <summary>
	/// Unsubscribes from Pressed, like RemoveClick.
	/// </summary>
	public void RemoveReleased(ClickHandler handler)
	{
		Pressed -= handler;
	}

	public void AddEntered(ClickHandler handler)
	{
		Released += handler;
	}

	/// <summary>
	/// Subscribes to Hovered, the list RemoveHovered removes handlers from.
	/// </summary>
	public void AddExited(ClickHandler handler)
	{
		Hovered += handler;
	}


	/// <summary>
	/// Unsubscribes from Released2.
	/// </summary>
	public void RemoveEntered(ClickHandler handler)
	{
		Released2 -= handler;
	}

	/// <summary>
	/// Returns an iterator that carries the finger id; the caller drives it.
	/// </summary>
	private IEnumerator FingerTouchRoutine(int fingerId)
	{
		return new TouchRoutine(1) { Owner = this, fingerId = fingerId };
	}

	public void AddClicked(ClickHandler handler)
	{
		Pressed += handler;
	}

	public void RemoveHovered(ClickHandler handler)
	{
		Hovered -= handler;
	}

	/// <summary>
	///  Updates sprite ids.
	/// </summary>	
	public void UpdateSpriteIdsChecked()
	{
		downSpriteId2 = (upSpriteName.Length > 0)?sprite.GetSpriteIdByName( upSpriteName ):-1;
		downSpriteId = (downSpriteName.Length > 0)?sprite.GetSpriteIdByName( downSpriteName ):-1;		
		hoverSpriteId = (hoverSpriteName.Length > 0)?sprite.GetSpriteIdByName( hoverSpriteName ):-1;
	}

	private void PlayClip2(AudioClip clip)
	{
		// Does nothing when there is no AudioSource or no clip.
		if (GetComponent<AudioSource>() && clip)
		{
			GetComponent<AudioSource>().PlayOneShot(clip);
		}
	}
}
