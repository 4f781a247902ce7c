/*
 * Builds a one-sprite tk2d sprite collection at runtime from a single texture and shows it through
 * a sprite component on this GameObject. Each Initialize or Load method first runs a teardown,
 * copies the size, texture and anchor into fields, creates a hidden host GameObject for the
 * collection, and builds the collection with one rect that covers the whole texture. The Refresh,
 * Rebuild and Reset methods pass those stored CollectionSize, SourceTexture and Anchor fields to a
 * builder, so they rely on an earlier build having set them. spriteCollection is the shared state:
 * the HasSpriteCollection properties test it, and DestroyCollection releases it together with its
 * first material.
 */
using UnityEngine;

public partial class tk2dSpriteFromTexture : MonoBehaviour
{
	/// <summary>
	/// Looks up the sprite lazily: an existing tk2dBaseSprite is reused, and a tk2dSprite is added
	/// only when none is found. While cachedSprite stays non-null, later calls return it without
	/// another GetComponent lookup.
	/// </summary>
	private tk2dBaseSprite EnsureSprite()
	{
		if (this.cachedSprite == null)
		{
			this.cachedSprite = base.GetComponent<tk2dBaseSprite>();
			if (this.cachedSprite == null)
			{
				Debug.Log("roomBorder");
				this.cachedSprite = base.gameObject.AddComponent<tk2dSprite>();
			}
		}
		return this.cachedSprite;
	}

	private void DestroyCollection()
	{
		if (this.spriteCollection != null)
		{
			// Indexing spriteDefinitions[0] requires the collection to hold at least one
			// definition, which every build method here creates. The material is a separate Unity
			// object, so destroying the host GameObject would not remove it.
			if (this.spriteCollection.spriteDefinitions[0].material != null)
			{
				Object.DestroyImmediate(this.spriteCollection.spriteDefinitions[0].material);
			}
			Object.DestroyImmediate(this.spriteCollection.gameObject);
			// Clearing the field makes both HasSpriteCollection properties report false and turns
			// a second call into a no-op.
			this.spriteCollection = null;
		}
	}

	public void ResetSprite3()
	{
		this.ReleaseSpriteAlt();
	}

	private void RefreshCollection()
	{
		this.CreateAimEnemySprite(this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	/// <summary>
	/// Gives the same result as HasSpriteCollection.
	/// </summary>
	public bool HasSpriteCollection5
	{
		get
		{
			return this.spriteCollection != null;
		}
	}

	private void ClearRenderer2()
	{
		this.DestroyBgFrame();
		Renderer renderer = base.GetComponent<Renderer>();
		// The Renderer is optional; without one, only the teardown runs.
		if (renderer != null)
		{
			renderer.material = null;
		}
	}

	private void RefreshPreset()
	{
		this.CreatePresetSprite(this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	public void Apply()
	{
		this.ClearSprite();
	}

	public bool HasSpriteCollection
	{
		get
		{
			return this.spriteCollection != null;
		}
	}

	private void RefreshIcon()
	{
		this.CreateIconSprite(this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	public void InitializeSprite(tk2dSpriteCollectionSize collectionSize, Texture texture, tk2dBaseSprite.Anchor anchor)
	{
		this.DestroySpriteObject();
		// The teardown runs even when texture is null, so a null texture leaves no new collection
		// and keeps the stored size, texture and anchor unchanged.
		if (texture != null)
		{
			this.CollectionSize.CopyFrom(collectionSize);
			this.SourceTexture = texture;
			this.Anchor = anchor;
			GameObject gameObject = new GameObject("{0} {1} {2}" + texture.name);
			// The host's local transform is set to identity so that it adds no offset, rotation or
			// scale of its own.
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			gameObject.hideFlags = (HideFlags)(-112);
			Vector2 scale = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);
			// One sprite covering the full texture: a 64x32 texture gives a size of (64, 32) and a
			// rect of (0, 0, 64, 32), with the anchor offset as its only offset entry.
			this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(gameObject, texture, collectionSize, new Vector2((float)texture.width, (float)texture.height), new string[]
			{
				""
			}, new Rect[]
			{
				new Rect(0f, 0f, (float)texture.width, (float)texture.height)
			}, null, new Vector2[]
			{
				scale
			}, new bool[0]);
			string name = "mana" + texture.name;
			// The platform name and the material name share one string built from the texture
			// name.
			this.spriteCollection.defaultPlatformName = name;
			this.spriteCollection.spriteDefinitions[0].material.name = name;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = (HideFlags)(-125);
			// Index 0 is the only sprite definition the collection contains.
			this.GetOrAddSpriteOther().SetSprite(this.spriteCollection, 0);
		}
	}

	private void RefreshDefault()
	{
		this.ShowCollect(this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	private void RefreshStored()
	{
		this.ShowDropRare(this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	/// <summary>
	/// Follows the same steps as InitializeSprite, except that it copies the size with
	/// CopyValuesFrom and passes a one-element bool array holding false instead of an empty one.
	/// </summary>
	public void InitializeEliteIcon(tk2dSpriteCollectionSize collectionSize, Texture texture, tk2dBaseSprite.Anchor anchor)
	{
		this.DestroyEliteObject();
		if (texture != null)
		{
			this.CollectionSize.CopyValuesFrom(collectionSize);
			this.SourceTexture = texture;
			this.Anchor = anchor;
			GameObject gameObject = new GameObject("elite" + texture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			gameObject.hideFlags = HideFlags.HideInHierarchy;
			Vector2 scale = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);
			this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(gameObject, texture, collectionSize, new Vector2((float)texture.width, (float)texture.height), new string[]
			{
				"icon"
			}, new Rect[]
			{
				new Rect(0f, 0f, (float)texture.width, (float)texture.height)
			}, null, new Vector2[]
			{
				scale
			}, new bool[1]);
			string name = "Use the keyboard buttons A/<- and D/-> to change projectiles!" + texture.name;
			this.spriteCollection.defaultPlatformName = name;
			this.spriteCollection.spriteDefinitions[0].material.name = name;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = (HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable);
			// The collection is attached through EnsureTargetSprite rather than the component used
			// by InitializeSprite.
			this.EnsureTargetSprite().SetSprite(this.spriteCollection, 0);
		}
	}

	public void ResetDropRare()
	{
		// The stored fields outlive the teardown, so the rebuild uses the same size, texture and
		// anchor as the last build.
		this.DestroyDropObject();
		this.ShowDropRare(this.CollectionSize, this.SourceTexture, this.Anchor);
	}


	private void RebuildSprite()
	{
		// Because the stored fields are passed back in, CopyValuesFrom copies CollectionSize onto
		// itself and SourceTexture and Anchor are reassigned their current values.
		this.InitializeEliteIcon(this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	private void ClearRenderer3()
	{
		this.DestroyTownObject();
		Renderer renderer = base.GetComponent<Renderer>();
		if (renderer != null)
		{
			renderer.material = null;
		}
	}

	public void LoadTownNames(tk2dSpriteCollectionSize collectionSize, Texture texture, tk2dBaseSprite.Anchor anchor)
	{
		// Uses the same ClearSprite teardown that Apply runs.
		this.ClearSprite();
		if (texture != null)
		{
			// Unlike InitializeSprite, the size is copied here with AssignFrom.
			this.CollectionSize.AssignFrom(collectionSize);
			this.SourceTexture = texture;
			this.Anchor = anchor;
			GameObject gameObject = new GameObject("load town names : {0}" + texture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			gameObject.hideFlags = (HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontUnloadUnusedAsset);
			Vector2 scale = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);
			this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(gameObject, texture, collectionSize, new Vector2((float)texture.width, (float)texture.height), new string[]
			{
				"crushAble"
			}, new Rect[]
			{
				new Rect(0f, 0f, (float)texture.width, (float)texture.height)
			}, null, new Vector2[]
			{
				scale
			}, new bool[0]);
			string name = "<" + texture.name;
			this.spriteCollection.defaultPlatformName = name;
			this.spriteCollection.spriteDefinitions[0].material.name = name;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = (HideFlags)(-30);
			this.GetTownSprite().SetSprite(this.spriteCollection, 0);
		}
	}

	/// <summary>
	/// Follows the same steps as InitializeEliteIcon, but uses AssignFrom for the size,
	/// DestroyBorderObject as its teardown and EnsureSpriteSilent to attach the result.
	/// </summary>
	public void InitializeEliteBorder(tk2dSpriteCollectionSize collectionSize, Texture texture, tk2dBaseSprite.Anchor anchor)
	{
		this.DestroyBorderObject();
		if (texture != null)
		{
			this.CollectionSize.AssignFrom(collectionSize);
			this.SourceTexture = texture;
			this.Anchor = anchor;
			GameObject gameObject = new GameObject("elite" + texture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			gameObject.hideFlags = (HideFlags)(-100);
			Vector2 scale = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);
			this.spriteCollection = SpriteCollectionBuilder.CreateFromTexture(gameObject, texture, collectionSize, new Vector2((float)texture.width, (float)texture.height), new string[]
			{
				"Discarding unnecessary tk2dUIManager instance."
			}, new Rect[]
			{
				new Rect(0f, 0f, (float)texture.width, (float)texture.height)
			}, null, new Vector2[]
			{
				scale
			}, new bool[1]);
			string name = "需等待当前行动结束" + texture.name;
			this.spriteCollection.defaultPlatformName = name;
			this.spriteCollection.spriteDefinitions[0].material.name = name;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = (HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable);
			this.EnsureSpriteSilent().SetSprite(this.spriteCollection, 0);
		}
	}

	/// <summary>
	/// Clears the material the same way as ClearRenderer2 and ClearRenderer3, after a different
	/// teardown call.
	/// </summary>
	private void ClearRenderer4()
	{
		this.DestroySpriteObjects2();
		Renderer renderer = base.GetComponent<Renderer>();
		if (renderer != null)
		{
			renderer.material = null;
		}
	}
}
