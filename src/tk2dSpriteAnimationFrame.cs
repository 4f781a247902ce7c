using System;
using UnityEngine;

/// <summary>
/// A single frame of a sprite animation clip.
/// </summary>
[Serializable]
public class tk2dSpriteAnimationFrame
{
	/// <summary>
	/// Reference to the sprite collection data, containing the sprite/definition data
	/// </summary>
	public tk2dSpriteCollectionData spriteCollection;

	/// <summary>
	/// Sprite Id in spriteCollection
	/// </summary>
	public int spriteId = 0;

	/// <summary>
	/// Whether an event is triggered on this frame or not
	/// </summary>
	public bool triggerEvent = false;
	
	/// <summary>
	/// String data - which is sent back when animation event is triggered
	/// </summary>
	public string eventInfo = "";
	
	/// <summary>
	/// Int data - which is sent back when animation event is triggered
	/// </summary>
	public int eventInt = 0;
	
	/// <summary>
	/// Float data - which is sent back when animation event is triggered
	/// </summary>
	public float eventFloat = 0.0f;
	
	public tk2dSpriteAnimationFrame()
	{
	}
	
	// Copies only the sprite collection and sprite id, not the event data
	public void CopyFromBaseWithoutSpriteCollection(tk2dSpriteAnimationFrame source)
	{
		CopyFromBase(source, false);
	}

	/// <summary>
	/// Always copies the sprite collection reference and sprite id; the flag only decides whether
	/// the event fields are copied as well.
	/// </summary>
	public void CopyFromBase(tk2dSpriteAnimationFrame source, bool copySpriteCollection)
	{
		this.spriteCollection = source.spriteCollection;
		this.spriteId = source.spriteId;

		if (copySpriteCollection)
		{
			CopyDataFrom(source);
		}
	}

	/// <summary>
	/// Copies just the four event fields, leaving sprite collection and sprite id untouched.
	/// </summary>
	public void CopyDataFrom(tk2dSpriteAnimationFrame source)
	{
		this.triggerEvent = source.triggerEvent;
		this.eventInfo = source.eventInfo;
		this.eventInt = source.eventInt;
		this.eventFloat = source.eventFloat;
	}

	/// <summary>
	/// Sets each event field back to its initializer value, so a cleared frame's event state
	/// matches a newly constructed frame.
	/// </summary>
	public void ClearEventData()
	{
		this.triggerEvent = false;
		this.eventInt = 0;
		this.eventFloat = 0.0f;
		this.eventInfo = "";
	}
	
}
