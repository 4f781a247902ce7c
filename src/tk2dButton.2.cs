/*
 * Lets handlers subscribe to and unsubscribe from the button's Pressed, Released and Released2
 * delegate fields without a lock, and refreshes the cached sprite ids for the up, down and hover
 * names. Each add or remove reads the field, builds a new list and writes it back only if no other
 * thread changed the field in between, retrying otherwise. The sprite-id methods call
 * sprite.GetSpriteIdByName for each name that passes its length check and store -1 for the rest,
 * so the cached ids match the names only after one of them has run.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

public partial class tk2dButton : MonoBehaviour
{
	[SpecialName]
	public void add_Clicked(ClickHandler handler)
	{
		// Subscribe without a lock. Combine onto a snapshot and store it only if the field still
		// holds that snapshot; otherwise retry with the value another thread stored, so no
		// concurrent add is lost.
		ClickHandler current = Pressed;
		ClickHandler original;
		do
		{
			original = current;
			// Combining onto a null list returns the handler alone, so the first subscriber needs
			// no special case.
			ClickHandler combined = (ClickHandler)Delegate.Combine(original, handler);
			// CompareExchange returns the value it found; when that equals original, the swap took
			// place and the loop ends.
			current = Interlocked.CompareExchange(ref Pressed, combined, original);
		}
		while ((object)current != original);
	}

	/// <summary>
	/// Subscribes to the Pressed field, the same list add_Clicked uses, with the same retry loop.
	/// </summary>
	[SpecialName]
	public void add_ClickedSecond(ClickHandler handler)
	{
		ClickHandler current = Pressed;
		ClickHandler original;
		do
		{
			original = current;
			ClickHandler combined = (ClickHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref Pressed, combined, original);
		}
		while ((object)current != original);
	}

	/// <summary>
	/// A name that fails the length check skips the lookup and stores -1.
	/// </summary>
	public void CacheSpriteIds()
	{
		downSpriteId2 = ((upSpriteName.Length > 0) ? sprite.GetSpriteIdByName(upSpriteName) : (-1));
		downSpriteId = ((downSpriteName.Length > 1) ? sprite.GetSpriteIdByName(downSpriteName) : (-1));
		hoverSpriteId = ((hoverSpriteName.Length > 1) ? sprite.GetSpriteIdByName(hoverSpriteName) : (-1));
	}

	/// <summary>
	/// Subscribes to the Released field with the same retry loop.
	/// </summary>
	[SpecialName]
	public void add_Pressed(ClickHandler handler)
	{
		ClickHandler current = Released;
		ClickHandler original;
		do
		{
			original = current;
			ClickHandler combined = (ClickHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref Released, combined, original);
		}
		while ((object)current != original);
	}

	private void PlaySound(AudioClip clip)
	{
		// Does nothing when there is no AudioSource or no clip. PlayOneShot lets overlapping
		// sounds play together.
		if ((bool)GetComponent<AudioSource>() && (bool)clip)
		{
			GetComponent<AudioSource>().PlayOneShot(clip);
		}
	}

	[SpecialName]
	public void remove_Clicked(ClickHandler handler)
	{
		// Same compare-and-swap loop as adding. Removing a handler that is not subscribed leaves
		// the list unchanged.
		ClickHandler current = Pressed;
		ClickHandler original;
		do
		{
			original = current;
			// Removing the last handler makes Delegate.Remove return null, which empties the
			// field.
			ClickHandler combined = (ClickHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref Pressed, combined, original);
		}
		while ((object)current != original);
	}

	/// <summary>
	/// Unsubscribes from Released2 with the same retry loop.
	/// </summary>
	[SpecialName]
	public void remove_Pressed2(ClickHandler handler)
	{
		ClickHandler current = Released2;
		ClickHandler original;
		do
		{
			original = current;
			ClickHandler combined = (ClickHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref Released2, combined, original);
		}
		while ((object)current != original);
	}

	/// <summary>
	/// Unsubscribes from Released.
	/// </summary>
	[SpecialName]
	public void remove_PressedSecond(ClickHandler handler)
	{
		ClickHandler current = Released;
		ClickHandler original;
		do
		{
			original = current;
			ClickHandler combined = (ClickHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref Released, combined, original);
		}
		while ((object)current != original);
	}

	/// <summary>
	/// Unsubscribes from Pressed, like remove_Clicked.
	/// </summary>
	[SpecialName]
	public void remove_ClickedSecond(ClickHandler handler)
	{
		ClickHandler current = Pressed;
		ClickHandler original;
		do
		{
			original = current;
			ClickHandler combined = (ClickHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref Pressed, combined, original);
		}
		while ((object)current != original);
	}

	/// <summary>
	/// Subscribes to Released, the same list add_Pressed uses.
	/// </summary>
	[SpecialName]
	public void add_PressedSecond(ClickHandler handler)
	{
		ClickHandler current = Released;
		ClickHandler original;
		do
		{
			original = current;
			ClickHandler combined = (ClickHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref Released, combined, original);
		}
		while ((object)current != original);
	}

	/// <summary>
	/// Unsubscribes from Released, like remove_PressedSecond.
	/// </summary>
	[SpecialName]
	public void remove_PressedThird(ClickHandler handler)
	{
		ClickHandler current = Released;
		ClickHandler original;
		do
		{
			original = current;
			ClickHandler combined = (ClickHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref Released, combined, original);
		}
		while ((object)current != original);
	}

	/// <summary>
	/// Unsubscribes from Pressed, like remove_Clicked.
	/// </summary>
	[SpecialName]
	public void remove_ClickedThird(ClickHandler handler)
	{
		ClickHandler current = Pressed;
		ClickHandler original;
		do
		{
			original = current;
			ClickHandler combined = (ClickHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref Pressed, combined, original);
		}
		while ((object)current != original);
	}

	/// <summary>
	/// Unsubscribes from Pressed, like remove_Clicked.
	/// </summary>
	[SpecialName]
	public void remove_ClickedFourth(ClickHandler handler)
	{
		ClickHandler current = Pressed;
		ClickHandler original;
		do
		{
			original = current;
			ClickHandler combined = (ClickHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref Pressed, combined, original);
		}
		while ((object)current != original);
	}


	/// <summary>
	/// Same lookups and length checks as CacheSpriteIds.
	/// </summary>
	public void RefreshSpriteIds3()
	{
		downSpriteId2 = ((upSpriteName.Length > 0) ? sprite.GetSpriteIdByName(upSpriteName) : (-1));
		downSpriteId = ((downSpriteName.Length > 1) ? sprite.GetSpriteIdByName(downSpriteName) : (-1));
		hoverSpriteId = ((hoverSpriteName.Length > 1) ? sprite.GetSpriteIdByName(hoverSpriteName) : (-1));
	}

	/// <summary>
	/// Like CacheSpriteIds, except that any non-empty hover name is looked up.
	/// </summary>
	public void ReloadSpriteIds()
	{
		downSpriteId2 = ((upSpriteName.Length > 0) ? sprite.GetSpriteIdByName(upSpriteName) : (-1));
		downSpriteId = ((downSpriteName.Length > 1) ? sprite.GetSpriteIdByName(downSpriteName) : (-1));
		hoverSpriteId = ((hoverSpriteName.Length > 0) ? sprite.GetSpriteIdByName(hoverSpriteName) : (-1));
	}
}
