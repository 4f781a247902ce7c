/*
 * Builds a one-sprite tk2d sprite collection at runtime from a single texture and shows it on this
 * object's sprite component, alongside the matching teardown, lookup and rebuild helpers. Each
 * Create method stores the size, texture and anchor in CollectionSize, SourceTexture and Anchor.
 * It then makes a fresh host GameObject and passes a full-texture rect and an anchor offset to
 * SpriteCollectionBuilder, names the collection and its material after the texture, and binds
 * sprite 0. The spriteCollection field holds the live collection: the release methods free its
 * material and host object and clear the field, and the Has methods report whether it is set. The
 * parameterless Rebuild, Apply and Refresh methods pass the three stored values to a builder, so
 * they reuse whatever was last stored.
 */
using UnityEngine;


public partial class tk2dSpriteFromTexture : MonoBehaviour {

	/// <summary>
	/// Assigns a new collection to spriteCollection. With a null texture only the DestroyCollection
	/// call runs, and CollectionSize, SourceTexture and Anchor keep their previous values.
	/// </summary>
	public void CreateCardSprite(tk2dSpriteCollectionSize spriteCollectionSize, Texture texture, tk2dBaseSprite.Anchor anchor) {
		DestroyCollection();
		if (texture != null) {
			this.CollectionSize.jiiijjjjijiiiijijjjjjijiijijjijjjiijiiiiiijijij(spriteCollectionSize);
			this.SourceTexture = texture;
			this.Anchor = anchor;

			GameObject go = new GameObject("佣兵超出上限" + texture.name);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			// Inverting a mask sets every flag except the listed ones. Here HideInHierarchy (1),
			// HideInInspector (2) and DontUnloadUnusedAsset (32) are cleared, while
			// DontSaveInEditor, NotEditable and DontSaveInBuild stay set.
			go.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontUnloadUnusedAsset);

			// The offset comes from the chosen anchor and the texture's pixel size, and becomes
			// the single entry of the anchor array below.
			Vector2 anchorOffset = SpriteGeometryBuilder.ijiijijijiiijijjiijjjjiiijjjiiiiijjijjjjjjijiii(anchor, texture.width, texture.height);
			// The one rect starts at (0,0) and spans the whole texture, so a 256x128 texture gives
			// one 256x128 region. The name, rect and anchor arrays each hold one entry, lining up
			// with index 0 used below.
			this.spriteCollection = SpriteCollectionBuilder.jjjjjijjjjjijijijiiijjjiijijiijjjjjiijjijjiiijj(go, texture,
				spriteCollectionSize,
				new Vector2(texture.width, texture.height),
				new string[] { "Ui_CardDesc.removeCard" },
				new Rect[] { new Rect(0, 0, texture.width, texture.height) },
				null,
				new Vector2[] { anchorOffset },
				new bool[0]
			);
			string collectionName = "collect" + texture.name;
			spriteCollection.defaultPlatformName = collectionName;
			// Indexing definition 0 requires the builder to return at least one definition that
			// has a material.
			spriteCollection.spriteDefinitions[0].material.name = collectionName;
			// Unlike the other variants, this mask is assigned directly rather than inverted, so
			// only these three flags are on.
			spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.DontUnloadUnusedAsset | HideFlags.NotEditable | HideFlags.DontSaveInEditor;
			// Binds index 0, the position of the single name and rect given to the builder.
			jjiiiiijjjijiiiijijjjjijiiijijjiiiijiijjijiijjj().SetSprite(spriteCollection, 0);
		}
	}

	/// <summary>
	/// The cached reference is reused. Otherwise any existing tk2dBaseSprite is taken, and only if
	/// none exists is a tk2dSprite added and a line logged. Because Unity equality treats a
	/// destroyed component as null, a removed sprite is looked up again on the next call.
	/// </summary>
	tk2dBaseSprite GetOrAddPointerSprite() {
		if (cachedSprite == null) {
			cachedSprite = GetComponent<tk2dBaseSprite>();
			if (cachedSprite == null) {
				Debug.Log("Mouse Y");
				cachedSprite = gameObject.AddComponent<tk2dSprite>();
			}
		}
		return cachedSprite;
	}

	/// <summary>
	/// Same build as CreateCardSprite but with a different preparatory call, different name
	/// prefixes and flag masks, and EnsureSprite3 for binding.
	/// </summary>
	public void CreateTextureCardSprite(tk2dSpriteCollectionSize spriteCollectionSize, Texture texture, tk2dBaseSprite.Anchor anchor) {
		jijjjijiijiijijiiiiiiiiiiijjijijijiiijijiiiiiii();
		if (texture != null) {
			this.CollectionSize.ijjiiiiiiiijjijijijjiiijjjijjijjiiijjiijiiiiiji(spriteCollectionSize);
			this.SourceTexture = texture;
			this.Anchor = anchor;

			GameObject go = new GameObject("tex/cards/" + texture.name);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			go.hideFlags = ~(HideFlags.DontUnloadUnusedAsset | HideFlags.DontSaveInEditor | (HideFlags)64);

			Vector2 anchorOffset = SpriteGeometryBuilder.ijiijijijiiijijjiijjjjiiijjjiiiiijjijjjjjjijiii(anchor, texture.width, texture.height);
			this.spriteCollection = SpriteCollectionBuilder.jjjjjijjjjjijijijiiijjjiijijiijjjjjiijjijjiiijj(go, texture,
				spriteCollectionSize,
				new Vector2(texture.width, texture.height),
				new string[] { "Ui_CardDesc.removeCard" },
				new Rect[] { new Rect(0, 0, texture.width, texture.height) },
				null,
				new Vector2[] { anchorOffset },
				new bool[0]
			);
			string collectionName = "(Clone)" + texture.name;
			spriteCollection.defaultPlatformName = collectionName;
			spriteCollection.spriteDefinitions[0].material.name = collectionName;
			// Inverted mask: every flag except DontSaveInBuild, NotEditable, DontSaveInEditor and
			// the cast value is set, so HideInHierarchy, HideInInspector and DontUnloadUnusedAsset
			// end up on.
			spriteCollection.spriteDefinitions[0].material.hideFlags = ~(HideFlags.DontSaveInBuild | HideFlags.NotEditable | HideFlags.DontSaveInEditor | (HideFlags)64);
			EnsureSprite3().SetSprite(spriteCollection, 0);
		}
	}

	/// <summary>
	/// Calling this twice is harmless, because the second call finds the field null and does
	/// nothing.
	/// </summary>
	void DestroyCollectionMaterial() {
		if (spriteCollection != null) {
			// Destroying the collection's GameObject does not destroy a material it references.
			// The material is therefore freed separately and first, while it can still be reached
			// through the collection.
			if (spriteCollection.spriteDefinitions[0].material != null) {
				DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}
			DestroyImmediate(spriteCollection.gameObject);
			// Clearing the field makes the Has methods return false.
			spriteCollection = null;
		}
	}

	/// <summary>
	/// Replays BuildSprite with the stored fields, exactly as RebuildSprite does.
	/// </summary>
	void RebuildCardSprite() {
		BuildSprite(CollectionSize, SourceTexture, Anchor);
	}

	public void RefreshCardSprite() {
		jjijjijjijijijjjijjiiijjiijjiiiiiijjjjijiiijijj();
		ShowBaseSprite(CollectionSize, SourceTexture, Anchor);
	}

	/// <summary>
	/// False before any successful build and after a release method clears the field.
	/// </summary>
	public bool HasCardCollection() {
		return spriteCollection != null;
	}

	void RebuildEliteIcon() {
		InitializeEliteIcon(CollectionSize, SourceTexture, Anchor);
	}

	public void ClearCardState() {
		DestroyHitPreview();
	}

	public bool HasCollection() {
		return spriteCollection != null;
	}

	tk2dBaseSprite GetOrAddSprite() {
		if (cachedSprite == null) {
			cachedSprite = GetComponent<tk2dBaseSprite>();
			if (cachedSprite == null) {
				Debug.Log("{0} evt loaded");
				cachedSprite = gameObject.AddComponent<tk2dSprite>();
			}
		}
		return cachedSprite;
	}

	/// <summary>
	/// Objects without a Renderer are skipped. Otherwise the renderer is left with no material.
	/// </summary>
	void ClearRendererMaterial() {
		jjijjijjijijijjjijjiiijjiijjiiiiiijjjjijiiijijj();
		Renderer renderer = GetComponent<Renderer>();
		if (renderer != null) {
			renderer.material = null;
		}
	}

	public void ReloadCardSprite() {
		DestroySpriteObjects2();
		CreateX2(CollectionSize, SourceTexture, Anchor);
	}

	/// <summary>
	/// Same teardown order as DestroyCollectionMaterial: material, then host GameObject, then the
	/// field.
	/// </summary>
	void ReleaseTexCardSprite() {
		if (spriteCollection != null) {
			if (spriteCollection.spriteDefinitions[0].material != null) {
				DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}
			DestroyImmediate(spriteCollection.gameObject);
			spriteCollection = null;
		}
	}

	/// <summary>
	/// Like the card variants, this one binds the sprite at index 0.
	/// </summary>
	public void CreateSupplySprite(tk2dSpriteCollectionSize spriteCollectionSize, Texture texture, tk2dBaseSprite.Anchor anchor) {
		// Runs DestroySpriteObjects2 first, then builds like the card variants but with its own
		// sprite name and masks.
		DestroySpriteObjects2();
		if (texture != null) {
			this.CollectionSize.iijiijjiiijiiiiiijijijjijijjijjjiiijiiiijjjjiij(spriteCollectionSize);
			this.SourceTexture = texture;
			this.Anchor = anchor;

			GameObject go = new GameObject("tk2dCamera '" + texture.name);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			// Only NotEditable and DontSaveInEditor are cleared on the host object, and every
			// other flag is set.
			go.hideFlags = ~(HideFlags.NotEditable | HideFlags.DontSaveInEditor);

			Vector2 anchorOffset = SpriteGeometryBuilder.ijiijijijiiijijjiijjjjiiijjjiiiiijjijjjjjjijiii(anchor, texture.width, texture.height);
			// Here the last array holds one element, false by default, instead of being empty.
			this.spriteCollection = SpriteCollectionBuilder.jjjjjijjjjjijijijiiijjjiijijiijjjjjiijjijjiiijj(go, texture,
				spriteCollectionSize,
				new Vector2(texture.width, texture.height),
				new string[] { "supply" },
				new Rect[] { new Rect(0, 0, texture.width, texture.height) },
				null,
				new Vector2[] { anchorOffset },
				new bool[1]
			);
			string collectionName = "{0}|{1}" + texture.name;
			spriteCollection.defaultPlatformName = collectionName;
			spriteCollection.spriteDefinitions[0].material.name = collectionName;
			spriteCollection.spriteDefinitions[0].material.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | (HideFlags)64);
			EnsureSpriteNamed().SetSprite(spriteCollection, 0);
		}
	}

	void ReleaseCameraSprite() {
		if (spriteCollection != null) {
			if (spriteCollection.spriteDefinitions[0].material != null) {
				DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}
			DestroyImmediate(spriteCollection.gameObject);
			spriteCollection = null;
		}
	}

	public void RefreshCameraSprite() {
		ClearPrimaryMaterial();
	}

	void ApplyDefaultSprite() {
		CreateHitSprite(CollectionSize, SourceTexture, Anchor);
	}

	/// <summary>
	/// Shares cachedSprite with the other GetOrAdd methods, so the first one to run decides which
	/// component all of them return. Only the log text differs.
	/// </summary>
	tk2dBaseSprite GetOrAddWallSprite() {
		if (cachedSprite == null) {
			cachedSprite = GetComponent<tk2dBaseSprite>();
			if (cachedSprite == null) {
				Debug.Log("wall");
				cachedSprite = gameObject.AddComponent<tk2dSprite>();
			}
		}
		return cachedSprite;
	}

	tk2dBaseSprite GetOrAddNodeSprite() {
		if (cachedSprite == null) {
			cachedSprite = GetComponent<tk2dBaseSprite>();
			if (cachedSprite == null) {
				Debug.Log("node");
				cachedSprite = gameObject.AddComponent<tk2dSprite>();
			}
		}
		return cachedSprite;
	}

	void ApplyNodeSprite() {
		BuildStateSprite(CollectionSize, SourceTexture, Anchor);
	}

	/// <summary>
	/// Same check as HasCollection, HasSpriteBinding and HasCollectionData.
	/// </summary>
	public bool HasSpriteCollectionRef() {
		return spriteCollection != null;
	}

	void ReleaseNodeSprite() {
		if (spriteCollection != null) {
			if (spriteCollection.spriteDefinitions[0].material != null) {
				DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}
			DestroyImmediate(spriteCollection.gameObject);
			spriteCollection = null;
		}
	}

	public bool HasSpriteBinding() {
		return spriteCollection != null;
	}

	/// <summary>
	/// Runs ResetSpriteObjects, then ShowDropRare with the values currently stored in the three
	/// fields.
	/// </summary>
	public void ResetLeftSprite() {
		ResetSpriteObjects();
		ShowDropRare(CollectionSize, SourceTexture, Anchor);
	}

	tk2dBaseSprite GetOrAddLeftSprite() {
		if (cachedSprite == null) {
			cachedSprite = GetComponent<tk2dBaseSprite>();
			if (cachedSprite == null) {
				Debug.Log("left");
				cachedSprite = gameObject.AddComponent<tk2dSprite>();
			}
		}
		return cachedSprite;
	}

	void RebuildSprite() {
		BuildSprite(CollectionSize, SourceTexture, Anchor);
	}

	public void RefreshLeftSprite() {
		DestroyBgFrame();
		CreateAimEnemySprite(CollectionSize, SourceTexture, Anchor);
	}

	void RebuildAltSprite() {
		ijijjiiiiiiiijjjijijjijjiijijjjijiijjjijjijijjj(CollectionSize, SourceTexture, Anchor);
	}

	public bool HasCollectionData() {
		return spriteCollection != null;
	}

	/// <summary>
	/// Re-runs CreateCardSprite with the stored fields. CollectionSize is passed back in as the
	/// size argument that CreateCardSprite then applies to CollectionSize itself.
	/// </summary>
	void ApplyTopSprite() {
		CreateCardSprite(CollectionSize, SourceTexture, Anchor);
	}
}
