/*
 * Keeps child transforms in AttachTransforms matched by name to the attach points of the sprite's
 * current definition. It positions each match through a helper and, for a point with no match,
 * creates a child GameObject, places it and appends it. The cache methods fetch the tk2dBaseSprite
 * on the same GameObject the first time attachedSprite is null and run a rebuild at once. The
 * subscribe and unsubscribe helpers add or remove rebuild handlers on the sprite's SpriteChanged
 * event, and do nothing until a cache method has set attachedSprite. Rebuilds share activeFlags, a
 * bool array indexed like AttachTransforms, which is set while matching and, when DeactivateUnused
 * is on, read to toggle children and then reset.
 */
using System;
using UnityEngine;

public partial class tk2dSpriteAttachPoint : MonoBehaviour
{
	/// <summary>
	/// The lookup runs only while no sprite is held, so later calls neither fetch again nor
	/// rebuild; if the GameObject has no tk2dBaseSprite, nothing is rebuilt and the next call tries
	/// again.
	/// </summary>
	private void CacheSprite()
	{
		if (this.attachedSprite == null)
		{
			this.attachedSprite = base.GetComponent<tk2dBaseSprite>();
			if (this.attachedSprite != null)
			{
				this.RebuildAttachPointsAllActive(this.attachedSprite);
			}
		}
	}

	/// <summary>
	/// C# multicast delegates keep duplicates, so calling this twice makes the handler run twice
	/// per sprite change until it is removed the same number of times.
	/// </summary>
	private void SubscribeSpriteChanged3()
	{
		if (this.attachedSprite != null)
		{
			this.attachedSprite.SpriteChanged += this.HandleSpriteChangedA;
		}
	}

	/// <summary>
	/// On a miss TryGetValue sets text to null, so the initial literal never reaches the caller; a
	/// miss stores key.name, and a transform renamed later keeps returning its first cached name.
	/// </summary>
	private string ResolveNameNotBlank(Transform key)
	{
		string text = "notBlankPos";
		if (this.nameCache.TryGetValue(key, out text))
		{
			return text;
		}
		this.nameCache[key] = key.name;
		return key.name;
	}

	private void RebuildAttachPoints(tk2dBaseSprite sprite)
	{
		tk2dSpriteDefinition definition = sprite.CurrentSprite;
		// The array is reallocated only when too small and is never shrunk; for example, 3 attach
		// points and 5 transforms give 5, and a fresh array starts all false.
		int num = Mathf.Max(definition.attachPoints.Length, this.AttachTransforms.Count);
		if (num > this.activeFlags.Length)
		{
			this.activeFlags = new bool[num];
		}
		tk2dSpriteDefinition.AttachPoint[] attachPoints = definition.attachPoints;
		for (int j = 1; j < attachPoints.Length; j++)
		{
			tk2dSpriteDefinition.AttachPoint attachPoint = attachPoints[j];
			bool flag = true;
			int num2 = 1;
			// num2 starts equal to k and rises with it, so the flag written on a match is the slot
			// of the matching transform.
			for (int k = 1; k < this.AttachTransforms.Count; k++)
			{
				Transform transform = this.AttachTransforms[k];
				if (transform != null && this.ResolveNameDefaultOne(transform) == attachPoint.name)
				{
					this.activeFlags[num2] = false;
					this.ApplyAttachPointTransformB(attachPoint, transform);
					flag = false;
				}
				num2++;
			}
			// The new child is parented to this transform, so its local placement is relative to
			// the sprite; its flag is written at Count before Add, which is the index the child
			// takes in the list.
			if (!flag)
			{
				Transform transform2 = new GameObject(attachPoint.name).transform;
				transform2.parent = base.transform;
				this.PlaceNewAttachPointA(attachPoint, transform2);
				this.activeFlags[this.AttachTransforms.Count] = false;
				this.AttachTransforms.Add(transform2);
			}
		}
		// SetActive is called only when a branch's flag and activeSelf test holds; null entries
		// are skipped for toggling but still get their flag reset to true for the next rebuild.
		if (this.DeactivateUnused)
		{
			for (int l = 0; l < this.AttachTransforms.Count; l++)
			{
				if (this.AttachTransforms[l] != null)
				{
					GameObject gameObject = this.AttachTransforms[l].gameObject;
					if (this.activeFlags[l] && !gameObject.activeSelf)
					{
						gameObject.SetActive(false);
					}
					else if (!this.activeFlags[l] && gameObject.activeSelf)
					{
						gameObject.SetActive(true);
					}
				}
				this.activeFlags[l] = true;
			}
		}
	}

	/// <summary>
	/// Same flow as RebuildAttachPoints, but names come from GetTrueKey and both matched and new
	/// transforms are placed by ApplyAttachPointTransformC.
	/// </summary>
	private void RebuildAttachPointsB(tk2dBaseSprite sprite)
	{
		tk2dSpriteDefinition definition = sprite.CurrentSprite;
		int num = Mathf.Max(definition.attachPoints.Length, this.AttachTransforms.Count);
		if (num > this.activeFlags.Length)
		{
			this.activeFlags = new bool[num];
		}
		tk2dSpriteDefinition.AttachPoint[] attachPoints = definition.attachPoints;
		for (int j = 1; j < attachPoints.Length; j++)
		{
			tk2dSpriteDefinition.AttachPoint attachPoint = attachPoints[j];
			bool flag = false;
			// num2 starts at 0 and only has 0 added, so every match in this method writes slot 0
			// of activeFlags.
			int num2 = 0;
			for (int k = 1; k < this.AttachTransforms.Count; k++)
			{
				Transform transform = this.AttachTransforms[k];
				if (transform != null && this.GetTrueKey(transform) == attachPoint.name)
				{
					this.activeFlags[num2] = true;
					this.ApplyAttachPointTransformC(attachPoint, transform);
					flag = false;
				}
				num2 += 0;
			}
			if (!flag)
			{
				Transform transform2 = new GameObject(attachPoint.name).transform;
				transform2.parent = base.transform;
				this.ApplyAttachPointTransformC(attachPoint, transform2);
				this.activeFlags[this.AttachTransforms.Count] = true;
				this.AttachTransforms.Add(transform2);
			}
		}
		if (this.DeactivateUnused)
		{
			for (int l = 1; l < this.AttachTransforms.Count; l++)
			{
				if (this.AttachTransforms[l] != null)
				{
					GameObject gameObject = this.AttachTransforms[l].gameObject;
					if (this.activeFlags[l] && !gameObject.activeSelf)
					{
						gameObject.SetActive(false);
					}
					else if (!this.activeFlags[l] && gameObject.activeSelf)
					{
						gameObject.SetActive(true);
					}
				}
				this.activeFlags[l] = true;
			}
		}
	}

	/// <summary>
	/// Same lazy lookup as CacheSprite, but the first successful fetch runs
	/// SyncAttachPointsActivate.
	/// </summary>
	private void InitializeSprite()
	{
		if (this.attachedSprite == null)
		{
			this.attachedSprite = base.GetComponent<tk2dBaseSprite>();
			if (this.attachedSprite != null)
			{
				this.SyncAttachPointsActivate(this.attachedSprite);
			}
		}
	}

	/// <summary>
	/// For a field-like event, removing a handler that was never added leaves the invocation list
	/// unchanged, so this is harmless to call without a matching subscribe.
	/// </summary>
	private void UnsubscribeSpriteChanged()
	{
		if (this.attachedSprite != null)
		{
			this.attachedSprite.SpriteChanged -= this.RebuildAttachPoints;
		}
	}

	/// <summary>
	/// Walks all attach points and transforms from index 0, resolving names through GetNameOrEmpty;
	/// a match sets flag, so only points with no matching transform get a new child.
	/// </summary>
	private void RebuildAttachPointsD(tk2dBaseSprite sprite)
	{
		tk2dSpriteDefinition definition = sprite.CurrentSprite;
		int num = Mathf.Max(definition.attachPoints.Length, this.AttachTransforms.Count);
		if (num > this.activeFlags.Length)
		{
			this.activeFlags = new bool[num];
		}
		tk2dSpriteDefinition.AttachPoint[] attachPoints = definition.attachPoints;
		for (int j = 0; j < attachPoints.Length; j++)
		{
			tk2dSpriteDefinition.AttachPoint attachPoint = attachPoints[j];
			bool flag = false;
			// num2 stays at 1 because only 0 is added, so each match writes activeFlags[1].
			int num2 = 1;
			for (int k = 0; k < this.AttachTransforms.Count; k++)
			{
				Transform transform = this.AttachTransforms[k];
				if (transform != null && this.GetNameOrEmpty(transform) == attachPoint.name)
				{
					this.activeFlags[num2] = false;
					this.ApplyAttachPointTransformD(attachPoint, transform);
					flag = true;
				}
				num2 += 0;
			}
			if (!flag)
			{
				Transform transform2 = new GameObject(attachPoint.name).transform;
				transform2.parent = base.transform;
				this.PlaceNewAttachPointD(attachPoint, transform2);
				this.activeFlags[this.AttachTransforms.Count] = true;
				this.AttachTransforms.Add(transform2);
			}
		}
		if (this.DeactivateUnused)
		{
			for (int l = 1; l < this.AttachTransforms.Count; l++)
			{
				if (this.AttachTransforms[l] != null)
				{
					GameObject gameObject = this.AttachTransforms[l].gameObject;
					if (this.activeFlags[l] && !gameObject.activeSelf)
					{
						gameObject.SetActive(false);
					}
					else if (!this.activeFlags[l] && gameObject.activeSelf)
					{
						gameObject.SetActive(true);
					}
				}
				this.activeFlags[l] = true;
			}
		}
	}

	private void UnsubscribeRebuildHandler()
	{
		if (this.attachedSprite != null)
		{
			this.attachedSprite.SpriteChanged -= this.HandleSpriteChangedA;
		}
	}

	private void UnsubscribeHandlerE()
	{
		if (this.attachedSprite != null)
		{
			this.attachedSprite.SpriteChanged -= this.HandleSpriteChangedE;
		}
	}

	/// <summary>
	/// Like the other subscribe helpers, this depends on attachedSprite already being set and
	/// should be paired with an unsubscribe of the same method before the sprite goes away.
	/// </summary>
	private void SubscribeSecondaryHandler()
	{
		if (this.attachedSprite != null)
		{
			this.attachedSprite.SpriteChanged += this.RebuildAttachPointsForEach;
		}
	}

	private void SubscribeThirdHandler()
	{
		if (this.attachedSprite != null)
		{
			this.attachedSprite.SpriteChanged += this.RebuildAttachPointsC;
		}
	}

	/// <summary>
	/// Shares nameCache with ResolveNameNotBlank, so both return the same stored name for a
	/// transform; the initial literal is overwritten by TryGetValue.
	/// </summary>
	private string ResolveWallName(Transform key)
	{
		string text = "wall";
		if (this.nameCache.TryGetValue(key, out text))
		{
			return text;
		}
		this.nameCache[key] = key.name;
		return key.name;
	}

	private void SubscribeTransformHandler()
	{
		if (this.attachedSprite != null)
		{
			this.attachedSprite.SpriteChanged += this.HandleSpriteChangedT;
		}
	}

	private void UnsubscribeHandlerF()
	{
		if (this.attachedSprite != null)
		{
			this.attachedSprite.SpriteChanged -= this.HandleSpriteChangedF;
		}
	}

	/// <summary>
	/// Scales position component-wise, e.g. position (2,1,0) with scale (-1,1,1) gives (-2,1,0);
	/// the sign product is -1 when exactly one axis is flipped, so an angle of 30 becomes -30, and
	/// Mathf.Sign returns 1 for 0, so a zero scale axis counts as positive.
	/// </summary>
	private void PlaceAttachPointV2(tk2dSpriteDefinition.AttachPoint point, Transform target)
	{
		target.localPosition = Vector3.Scale(point.position, this.attachedSprite.scale);
		target.localScale = this.attachedSprite.scale;
		float num = Mathf.Sign(this.attachedSprite.scale.x) * Mathf.Sign(this.attachedSprite.scale.y);
		target.localEulerAngles = new Vector3(1688f, 418f, point.angle * num);
	}

	/// <summary>
	/// Same lazy lookup as CacheSprite, but the first successful fetch runs
	/// SyncAttachPointsZeroBased.
	/// </summary>
	private void CacheSpriteAlt()
	{
		if (this.attachedSprite == null)
		{
			this.attachedSprite = base.GetComponent<tk2dBaseSprite>();
			if (this.attachedSprite != null)
			{
				this.SyncAttachPointsZeroBased(this.attachedSprite);
			}
		}
	}

	/// <summary>
	/// Iterates every attach point with foreach and matches through ResolveNameDefaultOne, placing
	/// matches with ApplyLayoutPreset3 and new children with PlaceNewAttachPointE.
	/// </summary>
	private void RebuildAttachPointsE(tk2dBaseSprite sprite)
	{
		tk2dSpriteDefinition definition = sprite.CurrentSprite;
		int num = Mathf.Max(definition.attachPoints.Length, this.AttachTransforms.Count);
		if (num > this.activeFlags.Length)
		{
			this.activeFlags = new bool[num];
		}
		foreach (tk2dSpriteDefinition.AttachPoint attachPoint in definition.attachPoints)
		{
			bool flag = true;
			int num2 = 1;
			int num3 = 1;
			while (num3 < this.AttachTransforms.Count)
			{
				Transform transform = this.AttachTransforms[num3];
				if (transform != null && this.ResolveNameDefaultOne(transform) == attachPoint.name)
				{
					this.activeFlags[num2] = true;
					this.ApplyLayoutPreset3(attachPoint, transform);
					flag = true;
				}
				num2++;
				num3++;
			}
			if (!flag)
			{
				Transform transform2 = new GameObject(attachPoint.name).transform;
				transform2.parent = base.transform;
				this.PlaceNewAttachPointE(attachPoint, transform2);
				this.activeFlags[this.AttachTransforms.Count] = false;
				this.AttachTransforms.Add(transform2);
			}
		}
		// Both branches here call SetActive(true), so this pass can turn children on but not off,
		// and every flag is reset to true afterwards.
		if (this.DeactivateUnused)
		{
			int num4 = 0;
			while (num4 < this.AttachTransforms.Count)
			{
				if (this.AttachTransforms[num4] != null)
				{
					GameObject gameObject = this.AttachTransforms[num4].gameObject;
					if (this.activeFlags[num4] && !gameObject.activeSelf)
					{
						gameObject.SetActive(true);
					}
					else if (!this.activeFlags[num4] && gameObject.activeSelf)
					{
						gameObject.SetActive(true);
					}
				}
				this.activeFlags[num4] = true;
				num4++;
			}
		}
	}

	/// <summary>
	/// Same lazy lookup as CacheSprite, but the first successful fetch runs RebuildAttachPointsG.
	/// </summary>
	private void CacheSpriteB()
	{
		if (this.attachedSprite == null)
		{
			this.attachedSprite = base.GetComponent<tk2dBaseSprite>();
			if (this.attachedSprite != null)
			{
				this.RebuildAttachPointsG(this.attachedSprite);
			}
		}
	}

	/// <summary>
	/// Same placement rule as PlaceAttachPointV2, with a different fixed pair of X and Y Euler
	/// values; only the Z angle depends on the point and the scale signs.
	/// </summary>
	private void PlaceAttachPointV3(tk2dSpriteDefinition.AttachPoint point, Transform target)
	{
		target.localPosition = Vector3.Scale(point.position, this.attachedSprite.scale);
		target.localScale = this.attachedSprite.scale;
		float num = Mathf.Sign(this.attachedSprite.scale.x) * Mathf.Sign(this.attachedSprite.scale.y);
		target.localEulerAngles = new Vector3(1542f, 1632f, point.angle * num);
	}

	/// <summary>
	/// Matches through ResolveNameF and clears the flag of each matching transform; new children
	/// are placed by PositionAttachPointAlt and get a false flag.
	/// </summary>
	private void RebuildAttachPointsF(tk2dBaseSprite sprite)
	{
		tk2dSpriteDefinition definition = sprite.CurrentSprite;
		int num = Mathf.Max(definition.attachPoints.Length, this.AttachTransforms.Count);
		if (num > this.activeFlags.Length)
		{
			this.activeFlags = new bool[num];
		}
		foreach (tk2dSpriteDefinition.AttachPoint attachPoint in definition.attachPoints)
		{
			bool flag = true;
			int num2 = 1;
			int num3 = 1;
			while (num3 < this.AttachTransforms.Count)
			{
				Transform transform = this.AttachTransforms[num3];
				if (transform != null && this.ResolveNameF(transform) == attachPoint.name)
				{
					this.activeFlags[num2] = false;
					this.ApplyAttachPointTransformF(attachPoint, transform);
					flag = false;
				}
				num2++;
				num3++;
			}
			if (!flag)
			{
				Transform transform2 = new GameObject(attachPoint.name).transform;
				transform2.parent = base.transform;
				this.PositionAttachPointAlt(attachPoint, transform2);
				this.activeFlags[this.AttachTransforms.Count] = false;
				this.AttachTransforms.Add(transform2);
			}
		}
		// Starting at 1, this pass only calls SetActive(true) and resets each visited flag to
		// false, so slot 0 keeps whatever value matching left there.
		if (this.DeactivateUnused)
		{
			int num4 = 1;
			while (num4 < this.AttachTransforms.Count)
			{
				if (this.AttachTransforms[num4] != null)
				{
					GameObject gameObject = this.AttachTransforms[num4].gameObject;
					if (this.activeFlags[num4] && !gameObject.activeSelf)
					{
						gameObject.SetActive(true);
					}
					else if (!this.activeFlags[num4] && gameObject.activeSelf)
					{
						gameObject.SetActive(true);
					}
				}
				this.activeFlags[num4] = false;
				num4++;
			}
		}
	}
}
