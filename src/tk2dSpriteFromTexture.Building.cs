/*
 * Builds a one-sprite collection at runtime from a single texture and points this object's sprite
 * at it. Create first tears down any earlier collection, stores the given settings, then builds an
 * unsaved collection object whose one sprite covers the whole texture with an anchor offset, and
 * calls SetSprite on index 0. DestroyHitPreview owns cleanup of that collection and its first
 * material; it runs before every rebuild and when this component is destroyed.
 */
using UnityEngine;

public partial class tk2dSpriteFromTexture : MonoBehaviour {
    public Texture SourceTexture;

    private tk2dSpriteCollectionData spriteCollection;

    private tk2dBaseSprite cachedSprite;

    public tk2dSpriteCollectionSize CollectionSize = new tk2dSpriteCollectionSize();

    /// <summary>
    /// Anchor for the new object that is created. Use Middle Center anchor for the transform position to be positioned at the middle of the sprite.
    /// </summary>
    public tk2dBaseSprite.Anchor Anchor = tk2dBaseSprite.Anchor.MiddleCenter;

    public void ForceBuild() {
        DestroyHitPreview();
        Create(CollectionSize, SourceTexture, Anchor);
    }


	private void OnDestroy()
	{
		this.DestroyHitPreview();
		Renderer renderer = base.GetComponent<Renderer>();
		if (renderer != null)
		{
			// Clears the renderer's link to the material that DestroyHitPreview may have just
			// destroyed.
			renderer.material = null;
		}
	}


	/// <summary>
	/// Looks the component up once and adds a tk2dSprite if none exists, so Create always has a
	/// sprite to set.
	/// </summary>
	private tk2dBaseSprite Sprite {
		get {
			if(cachedSprite == null)
			{
				cachedSprite = GetComponent<tk2dBaseSprite>();
				if(cachedSprite == null)
				{
					Debug.Log("tk2dSpriteFromTexture - Missing sprite object. Creating.");
					cachedSprite = gameObject.AddComponent<tk2dSprite>();
				}
			}
			return cachedSprite;
		}
	}
	
	void DestroyHitPreview() {
		if (spriteCollection != null) {
			// Only the first definition's material is destroyed, because Create builds a
			// collection with a single sprite.
			if (spriteCollection.spriteDefinitions[0].material != null) {
				DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}

			DestroyImmediate(spriteCollection.gameObject);
			spriteCollection = null;
		}
	}
	
	// Public functions:
	public void Create(tk2dSpriteCollectionSize size, Texture tex, tk2dBaseSprite.Anchor anchor) {
		DestroyHitPreview();
		
		if (tex != null) {
			CollectionSize.CopyFrom(size);
			SourceTexture = tex;
			this.Anchor = anchor;
			
			GameObject go = new GameObject("tk2dSpriteFromTexture - " + tex.name);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			
			// DontSave keeps the generated collection object out of saved scenes.
			go.hideFlags = HideFlags.DontSave;

			Vector2 anchorOffset = SpriteGeometryBuilder.GetAnchorOffset(anchor, tex.width, tex.height);
			
			spriteCollection = SpriteCollectionBuilder.CreateFromTexture(go, tex, CollectionSize, new Vector2(tex.width, tex.height),
				new string[] { "unnamed" },
				new Rect[] { new Rect(0, 0, tex.width, tex.height) },
				null,
				new Vector2[] { anchorOffset }, new bool[]{false}
			);

			// Try to ensure this is unique
			string matid = "SpriteFromTexture " + tex.name;
			spriteCollection.defaultPlatformName = matid;
			spriteCollection.spriteDefinitions[0].material.name = matid;
			spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.DontSave | HideFlags.HideInInspector;

			// Index 0 is the only sprite, spanning the rect from 0,0 to the texture's width and
			// height.
			Sprite.SetSprite(spriteCollection, 0);
		}
	}
	
	void ResetRenderer() {
		DestroyHitPreview();
		
		Renderer renderer = GetComponent<Renderer>();
		if (renderer != null)
			renderer.material = null;
	}
}
