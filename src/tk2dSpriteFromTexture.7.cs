/*
 * Builds a one-sprite collection at runtime from a texture and shows it through a tk2d sprite
 * component on this same GameObject. Each Show method first calls a teardown method. It then
 * copies the atlas size, texture and anchor into the CollectionSize, SourceTexture and Anchor
 * fields, creates a hidden holder GameObject, and passes one name, one region and one anchor
 * offset to SpriteCollectionBuilder.CreateFromTexture. The result is kept in spriteCollection, and
 * the material of its first definition is renamed and given hide flags. The Reshow, Queue, Rebuild
 * and Refresh methods call a build again with the stored fields, so they depend on a Show call
 * having set those fields first.
 */
using System;
using UnityEngine;

public partial class tk2dSpriteFromTexture : MonoBehaviour
{
	/// <summary>
	/// Resolves the sprite lazily. It reuses the cached reference, otherwise looks up any
	/// tk2dBaseSprite on this GameObject, and adds a tk2dSprite (logging a message) only when none
	/// exists. Unity's overloaded == treats a destroyed component as null, so a destroyed cached
	/// sprite is looked up again instead of being returned.
	/// </summary>
	private tk2dBaseSprite EnsureSprite4()
	{
		if (this.cachedSprite == null)
		{
			this.cachedSprite = base.GetComponent<tk2dBaseSprite>();
			if (this.cachedSprite == null)
			{
				Debug.Log("del");
				this.cachedSprite = base.gameObject.AddComponent<tk2dSprite>();
			}
		}
		return this.cachedSprite;
	}

	public void ClearCollection()
	{
		this.DestroyCollection();
	}

	public void ShowSplash(tk2dSpriteCollectionSize atlas_size, Texture texture_, tk2dBaseSprite.Anchor anchor_)
	{
		// Runs before the null check, so the teardown happens even when texture_ is null and
		// nothing new is built.
		this.DestroySpriteObject();
		if (texture_ != null)
		{
			this.CollectionSize.CopyFrom(atlas_size);
			this.SourceTexture = texture_;
			this.Anchor = anchor_;
			GameObject gameObject = new GameObject("Splash" + this.SourceTexture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			gameObject.hideFlags = (HideFlags)123;
			// The offset is computed from the full texture width and height, matching the region
			// size below.
			Vector2 anchor_offset = SpriteGeometryBuilder.GetAnchorOffset(this.Anchor, this.SourceTexture.width, this.SourceTexture.height);
			string[] names = new string[1];
			names[0] = "";
			// The region's width and height equal the whole texture; its x and y are fixed values
			// passed through unchanged.
			Rect[] regions = new Rect[]
			{
				new Rect(943f, 316f, (float)this.SourceTexture.width, (float)this.SourceTexture.height)
			};
			Vector2[] anchors = new Vector2[1];
			anchors[0] = anchor_offset;
			// The names, regions and anchors arrays each hold one entry, so the code below treats
			// the built sprite as index 0 in spriteDefinitions and in SetSprite.
			this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(gameObject, this.SourceTexture, atlas_size, new Vector2((float)this.SourceTexture.width, (float)this.SourceTexture.height), names, regions, null, anchors, new bool[0]);
			string text = "<" + this.SourceTexture.name;
			// The same string is used both as the collection's defaultPlatformName and as the
			// material name.
			this.spriteCollection.defaultPlatformName = text;
			this.spriteCollection.spriteDefinitions[0].material.name = text;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = unchecked((HideFlags)(-104));
			this.EnsureSpriteSilent().SetSprite(this.spriteCollection, 0);
		}
	}

	private void ReshowCollect()
	{
		// Rebuilds from the stored fields. If SourceTexture is null, ShowCollect only releases the
		// current collection and builds nothing.
		this.ShowCollect(this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	public void ShowDropRare(tk2dSpriteCollectionSize atlas_size, Texture texture_, tk2dBaseSprite.Anchor anchor_)
	{
		// As in the other Show methods, teardown runs before the null check on texture_.
		this.DestroyHitPreview();
		if (texture_ != null)
		{
			this.CollectionSize.CopyValues(atlas_size);
			this.SourceTexture = texture_;
			this.Anchor = anchor_;
			GameObject gameObject = new GameObject("drop_rare" + this.SourceTexture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			gameObject.hideFlags = (HideFlags)114;
			Vector2 anchor_offset = SpriteGeometryBuilder.GetAnchorOffset(this.Anchor, this.SourceTexture.width, this.SourceTexture.height);
			string[] names = new string[1];
			names[0] = "getItem";
			Rect[] regions = new Rect[1];
			regions[0] = new Rect(1221f, 289f, (float)this.SourceTexture.width, (float)this.SourceTexture.height);
			// Unlike ShowSplash, this call passes a flag array with one entry, which defaults to
			// false.
			this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(gameObject, this.SourceTexture, atlas_size, new Vector2((float)this.SourceTexture.width, (float)this.SourceTexture.height), names, regions, null, new Vector2[]
			{
				anchor_offset
			}, new bool[1]);
			string text = "failed" + this.SourceTexture.name;
			this.spriteCollection.defaultPlatformName = text;
			this.spriteCollection.spriteDefinitions[0].material.name = text;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = unchecked((HideFlags)(-60));
			this.EnsureSprite3().SetSprite(this.spriteCollection, 0);
		}
	}

	private void QueueDropRare()
	{
		this.ShowEliteClearSprite(this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	/// <summary>
	/// Uses the same lookup order as EnsureSprite4: cached field, then an existing component, then
	/// a newly added tk2dSprite.
	/// </summary>
	private tk2dBaseSprite EnsureSpriteSilent()
	{
		if (this.cachedSprite == null)
		{
			this.cachedSprite = base.GetComponent<tk2dBaseSprite>();
			if (this.cachedSprite == null)
			{
				Debug.Log("");
				this.cachedSprite = base.gameObject.AddComponent<tk2dSprite>();
			}
		}
		return this.cachedSprite;
	}

	private void ReleaseSprite()
	{
		// Destroys the first definition's material before the collection's GameObject. It then
		// nulls the field, so HasSprite2 returns false afterward and a second call does nothing.
		// DestroyImmediate removes the objects at once rather than at the end of the frame, so a
		// Show call in the same frame starts without them.
		if (this.spriteCollection != null)
		{
			// Skipped when the material is already gone, so destroying it is not attempted twice.
			if (this.spriteCollection.spriteDefinitions[0].material != null)
			{
				UnityEngine.Object.DestroyImmediate(this.spriteCollection.spriteDefinitions[0].material);
			}
			UnityEngine.Object.DestroyImmediate(this.spriteCollection.gameObject);
			this.spriteCollection = null;
		}
	}

	private void ClearRenderer()
	{
		this.ResetSpriteObjects();
		// After the sprite objects are reset, the renderer's material is cleared. If this
		// GameObject has no Renderer, that step is skipped.
		Renderer component = base.GetComponent<Renderer>();
		if (component != null)
		{
			component.material = null;
		}
	}

	private tk2dBaseSprite EnsureSpriteNamed()
	{
		if (this.cachedSprite == null)
		{
			this.cachedSprite = base.GetComponent<tk2dBaseSprite>();
			if (this.cachedSprite == null)
			{
				Debug.Log("townNames_");
				this.cachedSprite = base.gameObject.AddComponent<tk2dSprite>();
			}
		}
		return this.cachedSprite;
	}

	public void RefreshSplash()
	{
		// Tears down first, then rebuilds from the stored size, texture and anchor.
		this.DestroyBaseSprite();
		this.ShowBaseSprite(this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	private void ReleaseSpriteAlt()
	{
		// Same steps as ReleaseSprite: destroy the material, then the collection's GameObject,
		// then clear the field.
		if (this.spriteCollection != null)
		{
			if (this.spriteCollection.spriteDefinitions[0].material != null)
			{
				UnityEngine.Object.DestroyImmediate(this.spriteCollection.spriteDefinitions[0].material);
			}
			UnityEngine.Object.DestroyImmediate(this.spriteCollection.gameObject);
			this.spriteCollection = null;
		}
	}

	public void ShowAimSelf(tk2dSpriteCollectionSize atlas_size, Texture texture_, tk2dBaseSprite.Anchor anchor_)
	{
		this.ReleaseAimSprite();
		if (texture_ != null)
		{
			this.CollectionSize.CopySize(atlas_size);
			this.SourceTexture = texture_;
			this.Anchor = anchor_;
			GameObject gameObject = new GameObject("{0}_{1}:{2}" + this.SourceTexture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			gameObject.hideFlags = (HideFlags)102;
			Vector2 anchor_offset = SpriteGeometryBuilder.GetAnchorOffset(this.Anchor, this.SourceTexture.width, this.SourceTexture.height);
			string[] names = new string[]
			{
				"aimSelf"
			};
			Rect[] regions = new Rect[1];
			// As in the other builds, only the region's position is fixed; its size follows the
			// texture.
			regions[0] = new Rect(240f, 1340f, (float)this.SourceTexture.width, (float)this.SourceTexture.height);
			Vector2[] anchors = new Vector2[1];
			anchors[0] = anchor_offset;
			this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(gameObject, this.SourceTexture, atlas_size, new Vector2((float)this.SourceTexture.width, (float)this.SourceTexture.height), names, regions, null, anchors, new bool[0]);
			string text = "getItem" + this.SourceTexture.name;
			this.spriteCollection.defaultPlatformName = text;
			this.spriteCollection.spriteDefinitions[0].material.name = text;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = (HideFlags)92;
			// Binds sprite 0 of the new collection to the cached or newly added sprite component.
			this.EnsureSprite4().SetSprite(this.spriteCollection, 0);
		}
	}

	private void ClearFormattedRenderer()
	{
		this.ReleaseCameraSprite();
		Renderer component = base.GetComponent<Renderer>();
		if (component != null)
		{
			component.material = null;
		}
	}

	public void ResetAll()
	{
		this.DestroySpriteObjects();
	}

	/// <summary>
	/// True while a collection built here is held. ReleaseSprite and ReleaseSpriteAlt set the field
	/// back to null, and a destroyed collection also compares equal to null under Unity's rules.
	/// </summary>
	public bool HasSprite2()
	{
		return this.spriteCollection != null;
	}

	public void ShowCollect(tk2dSpriteCollectionSize atlas_size, Texture texture_, tk2dBaseSprite.Anchor anchor_)
	{
		// Releases the previous collection and its material before spriteCollection is
		// overwritten, so the old objects are not left behind without a reference.
		this.ReleaseSprite();
		if (texture_ != null)
		{
			this.CollectionSize.CopyFromSize(atlas_size);
			this.SourceTexture = texture_;
			this.Anchor = anchor_;
			GameObject gameObject = new GameObject("collect" + this.SourceTexture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			gameObject.hideFlags = (HideFlags)76;
			Vector2 anchor_offset = SpriteGeometryBuilder.GetAnchorOffset(this.Anchor, this.SourceTexture.width, this.SourceTexture.height);
			string[] names = new string[1];
			names[0] = "";
			Rect[] regions = new Rect[1];
			regions[0] = new Rect(408f, 1251f, (float)this.SourceTexture.width, (float)this.SourceTexture.height);
			Vector2[] anchors = new Vector2[1];
			anchors[0] = anchor_offset;
			this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(gameObject, this.SourceTexture, atlas_size, new Vector2((float)this.SourceTexture.width, (float)this.SourceTexture.height), names, regions, null, anchors, new bool[0]);
			string text = "elite" + this.SourceTexture.name;
			this.spriteCollection.defaultPlatformName = text;
			this.spriteCollection.spriteDefinitions[0].material.name = text;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = unchecked((HideFlags)(-18));
			// The sprite is set only after the material has been renamed and flagged.
			this.GetOrAddSpriteCollect().SetSprite(this.spriteCollection, 0);
		}
	}

	private void RebuildTextureCard()
	{
		this.CreateTextureCardSprite(this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	public void RefreshCollect()
	{
		// Releases first, then builds from the stored CollectionSize, SourceTexture and Anchor.
		this.ReleaseAimSprite();
		this.BuildHpSprite(this.CollectionSize, this.SourceTexture, this.Anchor);
	}
}
