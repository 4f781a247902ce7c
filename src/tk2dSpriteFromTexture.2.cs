using UnityEngine;

public partial class tk2dSpriteFromTexture : MonoBehaviour
{

    /// <summary>
    /// Reconstructs a sprite
    /// </summary>
    /// <param name='size'>
    /// Size of the sprite
    /// </param>
    /// <param name='texture'>
    /// Texture to create a sprite from
    /// </param>
    /// <param name='anchor'>
    /// Anchor for the new object that is created. Use Middle Center anchor for the transform position to be positioned at the middle of the sprite.
    /// </param>
    public void CreateSprite(tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor)
    {
        // The clear call runs before the null check, so an existing sprite is cleared even when
        // texture is null and nothing new is built.
        ClearPrimaryMaterial();
        if (texture != null)
        {
            // The size, texture and anchor are stored so the rebuild helpers can recreate the
            // sprite later from the same values without the caller passing them again.
            this.CollectionSize.CopyFrom(size);
            this.SourceTexture = texture;
            this.Anchor = anchor;
            var newGO = new GameObject("_UvOff" + texture.name);
            // newGO has no parent at this point, so these local values are also its world
            // position, rotation and scale.
            newGO.transform.localPosition = Vector3.zero;
            newGO.transform.localRotation = Quaternion.identity;
            newGO.transform.localScale = Vector3.one;
            newGO.hideFlags = (HideFlags)64 | HideFlags.DontUnloadUnusedAsset | HideFlags.NotEditable | HideFlags.DontSaveInEditor | HideFlags.HideInInspector;

            // The offset is taken from the full texture width and height, matching the single
            // region below that spans the whole texture.
            var anchorOffset = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);

			// The name, rect, anchor and flag arrays are parallel, one entry per sprite. Each
			// holds a single entry here, so the collection holds one sprite whose region is the
			// size of the texture.
			spriteCollection = SpriteCollectionBuilder.CreateFromTexture(newGO, texture, size, 
			                       new Vector2(texture.width, texture.height),
			                       new string[]{
															"btnExit"
															},
															new Rect[] {
															new Rect( 0, 0, texture.width, texture.height) },
															null, new Vector2[] {
                        anchorOffset
                    }, new bool[] { false });

            // The same key names both the collection's default platform and its material. It ends
            // with the texture name, so different textures give different keys.
            string buildKey = "heroData{0}" + texture.name;

			spriteCollection.defaultPlatformName = buildKey;
            spriteCollection.spriteDefinitions[0].material.name = buildKey;
            spriteCollection.spriteDefinitions[0].material.hideFlags = ~(HideFlags.DontUnloadUnusedAsset | HideFlags.DontSaveInEditor);

            // The collection is attached only after it and its material have been named and
            // flagged.
            Sprite.SetSprite(spriteCollection, 0);
        }
    }

    /// <summary>
    /// Reconstructs a sprite
    /// </summary>
    /// <param name='size'>
    /// Size of the sprite
    /// </param>
    /// <param name='texture'>
    /// Texture to create a sprite from
    /// </param>
    /// <param name='anchor'>
    /// Anchor for the new object that is created. Use Middle Center anchor for the transform position to be positioned at the middle of the sprite.
    /// </param>
    public void CreateIconSprite(tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor)
    {
        ReleaseCameraSprite();
        if (texture != null)
        {
            this.CollectionSize.AssignFrom(size);
            this.SourceTexture = texture;
            this.Anchor = anchor;
            var newGO = new GameObject("icon" + texture.name);
            newGO.transform.localPosition = Vector3.zero;
            newGO.transform.localRotation = Quaternion.identity;
            newGO.transform.localScale = Vector3.one;
            newGO.hideFlags = ~((HideFlags)64 | HideFlags.DontUnloadUnusedAsset | HideFlags.DontSaveInEditor | HideFlags.HideInInspector);

            var anchorOffset = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);

			spriteCollection = SpriteCollectionBuilder.CreateFromTexture(newGO, texture, size, 
			                       new Vector2(texture.width, texture.height),
			                       new string[] { 
															"tex/ui/ic/" },
															new Rect[] {
															new Rect( 0, 0, texture.width, texture.height) },
															null, new Vector2[] {
                        anchorOffset
                    }, new bool[] { false });

            string buildKey = "objHint" + texture.name;

			spriteCollection.defaultPlatformName = buildKey;
            spriteCollection.spriteDefinitions[0].material.name = buildKey;
            spriteCollection.spriteDefinitions[0].material.hideFlags = (HideFlags)64 | HideFlags.DontSaveInBuild | HideFlags.NotEditable | HideFlags.DontSaveInEditor | HideFlags.HideInHierarchy;

            GetOrAddWallSprite().SetSprite(spriteCollection, 0);
        }
    }

    /// <summary>
    /// The material is destroyed before the collection's game object. DestroyImmediate removes both
    /// at once rather than at the end of the frame. Nulling the field makes a second call do
    /// nothing and makes the Has helpers return false.
    /// </summary>
    private void DestroySpriteObject()
    {
        if (spriteCollection != null) {
            if (spriteCollection.spriteDefinitions[0].material != null) {
				UnityEngine.Object.DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}
			UnityEngine.Object.DestroyImmediate(spriteCollection.gameObject);
			spriteCollection = null;
        }
    }

    private void RebuildSprite3()
    {
        BuildSprite(CollectionSize, SourceTexture, Anchor);
    }

    /// <summary>
    /// This is true only between a successful build and the next destroy. A null texture never sets
    /// the field.
    /// </summary>
    public bool HasSprite()
    {
        return spriteCollection != null;
    }

    /// <summary>
    /// This clears first and then rebuilds from the stored size, texture and anchor. If no texture
    /// was ever stored, the rebuild call receives null.
    /// </summary>
    public void RefreshSprite()
    {
        ClearDropSprite();
        ShowDropRare(CollectionSize, SourceTexture, Anchor);
    }

    private void RebuildBoss()
    {
        CreateBoss(CollectionSize, SourceTexture, Anchor);
    }

    /// <summary>
    /// The renderer's material is set to null after the reset. An object with no Renderer is
    /// skipped without error.
    /// </summary>
    private void ClearRendererMaterial()
    {
        ResetSpriteObjects();
        Renderer spriteRenderer = GetComponent<Renderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.material = null;
        }
    }

    public void ReleaseInstance()
    {
        DestroyInstance();
    }

    private void ClearBgFrameMaterial()
    {
        DestroyBgFrame();
        Renderer spriteRenderer = GetComponent<Renderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.material = null;
        }
    }

    /// <summary>
    /// This disposes the current collection before building a new one from the stored values, so
    /// the old collection is not left alongside the new one.
    /// </summary>
    public void ApplySprite()
    {
        DestroySpriteCollection();
        CreateCfgErrorSprite(CollectionSize, SourceTexture, Anchor);
    }

    /// <summary>
    /// Retrieves the sprite component, or adds one if it does not already exist
    /// </summary>
    private tk2dBaseSprite GetOrAddSprite3()
    {
        // The result is cached in a field shared with the other GetOrAdd helpers, so whichever
        // runs first decides the component they all return. An existing tk2dBaseSprite of any
        // subtype is reused. A tk2dSprite is added only when none is present.
        if (cachedSprite == null)
        {
            cachedSprite = GetComponent<tk2dBaseSprite>();
            if (cachedSprite == null)
            {
                Debug.Log("onSummonEnd");
                cachedSprite = gameObject.AddComponent<tk2dSprite>();
            }
        }
        return cachedSprite;
    }

    /// <summary>
    /// Reconstructs a sprite
    /// </summary>
    /// <param name='size'>
    /// Size of the sprite
    /// </param>
    /// <param name='texture'>
    /// Texture to create a sprite from
    /// </param>
    /// <param name='anchor'>
    /// Anchor for the new object that is created. Use Middle Center anchor for the transform position to be positioned at the middle of the sprite.
    /// </param>
    public void CreateAimEnemySprite(tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor)
    {
        ClearAimEnemySprite();
        if (texture != null)
        {
            this.CollectionSize.ApplyFrom(size);
            this.SourceTexture = texture;
            this.Anchor = anchor;
            var newGO = new GameObject("aimEnemy" + texture.name);
            newGO.transform.localPosition = Vector3.zero;
            newGO.transform.localRotation = Quaternion.identity;
            newGO.transform.localScale = Vector3.one;
            newGO.hideFlags = ~((HideFlags)64 | HideFlags.NotEditable | HideFlags.DontSaveInEditor | HideFlags.HideInInspector | HideFlags.HideInHierarchy);

            var anchorOffset = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);

			spriteCollection = SpriteCollectionBuilder.CreateFromTexture(newGO, texture, size, 
			                       new Vector2(texture.width, texture.height),
			                       new string[] {
															"keep"
															},
															new Rect[] {
															new Rect( 1596, 915, texture.width, texture.height) },
															null, new Vector2[] {
                        anchorOffset
                    }, new bool[] { false });

            string buildKey = "rand" + texture.name;

			spriteCollection.defaultPlatformName = buildKey;
            spriteCollection.spriteDefinitions[0].material.name = buildKey;
            spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.DontSaveInEditor | HideFlags.HideInHierarchy;

            GetOrAddAimSprite().SetSprite(spriteCollection, 0);
        }
    }

    /// <summary>
    /// This releases the same data as DestroySpriteObject: the material first, then the game
    /// object, then the field reference.
    /// </summary>
    private void DestroySpriteCollection()
    {
        if (spriteCollection != null) {
            if (spriteCollection.spriteDefinitions[0].material != null) {
				UnityEngine.Object.DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}
			UnityEngine.Object.DestroyImmediate(spriteCollection.gameObject);
			spriteCollection = null;
        }
    }

    public void DisposeSprites()
    {
        DisposeSpriteObjects();
    }

    public void ClearMaterial()
    {
        ClearPrimaryMaterial();
    }

    public void ResetSprite2()
    {
        ReleaseTexCardSprite();
    }

    public bool HasSpriteCollection()
    {
        return spriteCollection != null;
    }

    /// <summary>
    /// Retrieves the sprite component, or adds one if it does not already exist
    /// </summary>
    private tk2dBaseSprite GetOrAddTextSprite()
    {
        // GetComponent runs only while the cache is empty. Once a sprite is found or added, later
        // calls return it without looking it up again.
        if (cachedSprite == null)
        {
            cachedSprite = GetComponent<tk2dBaseSprite>();
            if (cachedSprite == null)
            {
                Debug.Log("T");
                cachedSprite = gameObject.AddComponent<tk2dSprite>();
            }
        }
        return cachedSprite;
    }

    public void RefreshAll()
    {
        DestroyInstance();
    }

    /// <summary>
    /// Retrieves the sprite component, or adds one if it does not already exist
    /// </summary>
    private tk2dBaseSprite GetOrAddRandSprite()
    {
        if (cachedSprite == null)
        {
            cachedSprite = GetComponent<tk2dBaseSprite>();
            if (cachedSprite == null)
            {
                Debug.Log("rand");
                cachedSprite = gameObject.AddComponent<tk2dSprite>();
            }
        }
        return cachedSprite;
    }

    public bool HasSourceTexture()
    {
        return spriteCollection != null;
    }

    public bool HasCollectionData()
    {
        return spriteCollection != null;
    }

    /// <summary>
    /// Reconstructs a sprite
    /// </summary>
    /// <param name='size'>
    /// Size of the sprite
    /// </param>
    /// <param name='texture'>
    /// Texture to create a sprite from
    /// </param>
    /// <param name='anchor'>
    /// Anchor for the new object that is created. Use Middle Center anchor for the transform position to be positioned at the middle of the sprite.
    /// </param>
    public void CreateCfgErrorSprite(tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor)
    {
        // Existing sprite objects are disposed before the texture check, so a null texture clears
        // without rebuilding.
        DisposeSpriteObjects();
        if (texture != null)
        {
            // The stored values are replaced only when a texture is given. After a null call, the
            // earlier values remain for the rebuild helpers.
            this.CollectionSize.SetFrom(size);
            this.SourceTexture = texture;
            this.Anchor = anchor;
            var newGO = new GameObject("cfg file error" + texture.name);
            newGO.transform.localPosition = Vector3.zero;
            newGO.transform.localRotation = Quaternion.identity;
            newGO.transform.localScale = Vector3.one;
            newGO.hideFlags = ~(HideFlags.DontUnloadUnusedAsset | HideFlags.DontSaveInBuild);

            var anchorOffset = SpriteGeometryBuilder.GetAnchorOffset(anchor, texture.width, texture.height);

			spriteCollection = SpriteCollectionBuilder.CreateFromTexture(newGO, texture, size, 
			                       new Vector2(texture.width, texture.height),
			                       new string[] {
															":\n" },
															new Rect[] {
															new Rect( 293, 335, texture.width, texture.height) },
															null, new Vector2[] {
                        anchorOffset
                    }, new bool[] { false });

            string buildKey = "bravovio_sparkles" + texture.name;

			spriteCollection.defaultPlatformName = buildKey;
            spriteCollection.spriteDefinitions[0].material.name = buildKey;
            spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.HideInHierarchy;

            EnsureTargetSprite().SetSprite(spriteCollection, 0);
        }
    }

    public void ReloadSpriteAlt()
    {
        DestroySpriteObjects();
    }

    public void UpdateSprite()
    {
        ResetSpriteObjects();
        ShowCollect(CollectionSize, SourceTexture, Anchor);
    }
}
