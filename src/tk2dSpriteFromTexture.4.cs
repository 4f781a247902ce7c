using UnityEngine;

public partial class tk2dSpriteFromTexture : MonoBehaviour {

	#region texture creation methods

	/// <summary>
	/// Rebuilds from the stored CollectionSize, SourceTexture and Anchor, so it repeats the last
	/// build that had a texture.
	/// </summary>
	public void RecreateEliteClearSprite () {
		DestroySpriteObject();
		ShowEliteClearSprite (this.CollectionSize, this.SourceTexture, this.Anchor);
	}
	
	/// <summary>
	/// Generates a new Game Object with a sprite in it from a given texture
	/// </summary>
	/// <param name="size">
	/// The <see cref="tk2dSpriteCollectionSize"/>
	/// </param>
	/// <param name="texture">
	/// The <see cref="Texture"/>
	/// </param>
	/// <param name="anchor">
	/// The <see cref="tk2dBaseSprite.Anchor"/>
	/// </param>
	public void BuildManaSprite (tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor) {
		// Clearing runs before the null check, so a null texture still removes the old sprite
		// data. The stored size, texture and anchor are left as they were because they are only
		// overwritten inside the branch.
		ClearManaSprite();
		
		if (texture != null) {
			// The settings are stored only when a texture is given. The rebuild methods read them
			// back from these fields.
			this.CollectionSize.CopyFrom(size);
			this.SourceTexture = texture;
			this.Anchor = anchor;

			// Create a new gameobject which we'll add the sprite to.
			GameObject gameObject = new GameObject("mana" + texture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			// HideInInspector and NotEditable keep the generated object out of the inspector and
			// stop it being edited. DontUnloadUnusedAsset keeps it through an unused-asset unload.
			gameObject.hideFlags = HideFlags.HideInInspector | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset | (HideFlags)64;

			// Create a texture to pixelspace mapping
			Vector2 scaleToPixels = SpriteGeometryBuilder.CalculateScaleRatio(this.Anchor, texture.width, texture.height);

			// Create asprite collection from the texture
			this.spriteCollection = SpriteCollectionBuilder.createSpriteCollectionFromTexture(
				gameObject, texture, size,
				new Vector2(texture.width, texture.height), new string[] {
					"tavern"
				}, 
				new Rect[] {
					new Rect(
						902f, 985f,
						texture.width,
						texture.height
					)
				},
				null, new Vector2[] { scaleToPixels }, new bool[0]);

			// Create a new sprite object with the sprite that we've just created.
			string colName = "bt" + texture.name;
			// The platform name and the material name share colName, so both carry the texture
			// name behind a fixed prefix. For example, a texture named "rock" gives "btrock".
			this.spriteCollection.defaultPlatformName = colName;
			this.spriteCollection.spriteDefinitions[0].material.name = colName;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.HideInHierarchy | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset | (HideFlags)64;

			// Initialise the batchedsprite
			GetOrAddSpriteElite().SetSprite(this.spriteCollection, 0);
		}
	}
	/// <summary>
	/// Generates a new Game Object with a sprite in it from a given texture
	/// </summary>
	/// <param name="size">
	/// The <see cref="tk2dSpriteCollectionSize"/>
	/// </param>
	/// <param name="texture">
	/// The <see cref="Texture"/>
	/// </param>
	/// <param name="anchor">
	/// The <see cref="tk2dBaseSprite.Anchor"/>
	/// </param>
	public void BuildGlbSprite (tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor) {
		ResetStateSprite();
		
		if (texture != null) {
			this.CollectionSize.CopyFromSize(size);
			this.SourceTexture = texture;
			this.Anchor = anchor;
			
			// Create a new gameobject which we'll add the sprite to.
			GameObject gameObject = new GameObject("Glb" + texture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			gameObject.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInEditor;
			
			// Create a texture to pixelspace mapping
			Vector2 scaleToPixels = SpriteGeometryBuilder.CalculateScaleRatio(this.Anchor, texture.width, texture.height);
			
			// Create asprite collection from the texture
			this.spriteCollection = SpriteCollectionBuilder.createSpriteCollectionFromTexture(
				gameObject, texture, size,
				new Vector2(texture.width, texture.height), new string[1] {
					"team0Count"
				}, 
				new Rect[] {
					new Rect(
						1676f, 1761f,
					    texture.width,
					    texture.height
					)
				},
				null, new Vector2[] { scaleToPixels }, new bool[0]);
			
			// Create a new sprite object with the sprite that we've just created.
			string colName = "icon" + texture.name;
			this.spriteCollection.defaultPlatformName = colName;
			this.spriteCollection.spriteDefinitions[0].material.name = colName;
			// The complement sets every HideFlags bit except the three named. The material is
			// therefore kept out of saves and hidden in the inspector, but stays listed in the
			// hierarchy and editable.
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = ~(HideFlags.DontUnloadUnusedAsset | HideFlags.NotEditable | HideFlags.HideInHierarchy);

			// Initialise the batchedsprite
			GetOrAddTextSprite().SetSprite(this.spriteCollection, 0);
		}
	}
	/// <summary>
	/// Clears the sprite object.
	/// </summary>
	private void DestroySpriteObjects() {
		if (this.spriteCollection != null) {
			// The material is destroyed before the collection's GameObject. The null check covers
			// a material that is already gone.
			if (this.spriteCollection.spriteDefinitions[0].material != null ) DestroyImmediate (this.spriteCollection.spriteDefinitions[0].material);
			// DestroyImmediate removes the object at once, so a build straight after this call
			// does not meet the old object.
			DestroyImmediate (this.spriteCollection.gameObject);
			// Clearing the field makes the HasSpriteCollection3 and HasCollectionSprite checks
			// return false.
			this.spriteCollection = null;
		}
	}
	/// <summary>
	/// Creates a new Game Object with a sprite in it from a given texture
	/// </summary>
	/// <param name="size">
	/// The <see cref="tk2dSpriteCollectionSize"/>
	/// </param>
	/// <param name="texture">
	/// The <see cref="Texture"/>
	/// </param>
	/// <param name="anchor">
	/// The <see cref="tk2dBaseSprite.Anchor"/>
	/// </param>
	public void BuildStateSprite (tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor) {
		DestroySpriteObjects();
		
		if (texture != null) {
			this.CollectionSize.AssignFrom(size);
			this.SourceTexture = texture;
			this.Anchor = anchor;
			
			// Create a new gameobject which we'll add the sprite to.
			GameObject gameObject = new GameObject("==" + texture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			// With HideFlags.None this object is listed, editable and saved with the scene.
			gameObject.hideFlags = HideFlags.None;
			
			// Create a texture to pixelspace mapping
			Vector2 scaleToPixels = SpriteGeometryBuilder.CalculateScaleRatio(this.Anchor, texture.width, texture.height);
			
			// Create asprite collection from the texture
			this.spriteCollection = SpriteCollectionBuilder.createSpriteCollectionFromTexture(
				gameObject, texture, size,
				new Vector2(texture.width, texture.height), new string[1] {
					"game saved"
				}, 
				new Rect[1] {
					new Rect(
						1587f, 126f,
					    texture.width,
					    texture.height
					)
				},
				null, new Vector2[] { scaleToPixels }, new bool[0]);
			
			// Create a new sprite object with the sprite that we've just created.
			string colName = "state A start" + texture.name;
			this.spriteCollection.defaultPlatformName = colName;
			this.spriteCollection.spriteDefinitions[0].material.name = colName;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = ~(HideFlags.DontUnloadUnusedAsset | HideFlags.DontSaveInBuild | HideFlags.NotEditable);

			// Initialise the batchedsprite
			GetOrAddWallSprite().SetSprite(this.spriteCollection, 0);
		}
	}

	/// <summary>
	/// True from a build with a texture until the generated data is destroyed.
	/// </summary>
	public bool HasSpriteCollection3 () {
		return this.spriteCollection != null;
	}

	/// <summary>
	/// Same test as HasSpriteCollection3.
	/// </summary>
	public bool HasCollectionSprite () {
		return this.spriteCollection != null;
	}

	public void BuildHpSprite (tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor) {
		ClearHpSprite();
		
		if (texture != null) {
			this.CollectionSize.CopyValuesFrom(size);
			this.SourceTexture = texture;
			this.Anchor = anchor;
			
			// Create a new gameobject which we'll add the sprite to.
			GameObject gameObject = new GameObject("hp" + texture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			// HideInHierarchy keeps the object out of the hierarchy window. It is still shown in
			// the inspector when selected.
			gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontUnloadUnusedAsset | (HideFlags)64;
			
			// Create a texture to pixelspace mapping
			Vector2 scaleToPixels = SpriteGeometryBuilder.CalculateScaleRatio(this.Anchor, texture.width, texture.height);
			// Create asprite collection from the texture
			this.spriteCollection = SpriteCollectionBuilder.createSpriteCollectionFromTexture(
				gameObject, texture, size,
				new Vector2(texture.width, texture.height), new string[1] {
					"guide"
				}, 
				new Rect[] {
					new Rect(
						 1812, 816,
					    texture.width,
					    texture.height
					)
				},
				null, new Vector2[] { scaleToPixels }, new bool[0]);
			
			// Create a new sprite object with the sprite that we've just created.
			string colName = "tr" + texture.name;
			this.spriteCollection.defaultPlatformName = colName;
			this.spriteCollection.spriteDefinitions[0].material.name = colName;
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInBuild | HideFlags.DontUnloadUnusedAsset;


			// Initialise the batchedsprite
			GetOrAddRandSprite().SetSprite(this.spriteCollection, 0);
		}
	}

	public void BuildEliteSprite (tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor) {
		ClearEliteSprite();
		
		if (texture != null) {
			this.CollectionSize.SetFrom(size);
			this.SourceTexture = texture;
			this.Anchor = anchor;
			
			// Create a new gameobject which we'll add the sprite to.
			GameObject gameObject = new GameObject("elite" + texture.name);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;
			// The complement sets every other flag bit, so the object is hidden in the hierarchy
			// and inspector. It also stays out of builds, but it can be unloaded and edited.
			gameObject.hideFlags = ~(HideFlags.DontUnloadUnusedAsset | HideFlags.NotEditable | HideFlags.DontSaveInEditor | (HideFlags)64);
			
			// Create a texture to pixelspace mapping
			Vector2 scaleToPixels = SpriteGeometryBuilder.CalculateScaleRatio(this.Anchor, texture.width, texture.height);
			
			// Create asprite collection from the texture
			this.spriteCollection = SpriteCollectionBuilder.createSpriteCollectionFromTexture(
				gameObject, texture, size,
				new Vector2(texture.width, texture.height), new string[1]{
					"=="
				}, 
				new Rect[1] {
					new Rect(
						 1012, 648,
					    texture.width,
					    texture.height
					)
				},
				null, new Vector2[] { scaleToPixels }, new bool[1]);
			
			// Create a new sprite object with the sprite that we've just created.
			string colName = "_Alpha" + texture.name;
			this.spriteCollection.defaultPlatformName = colName;
			this.spriteCollection.spriteDefinitions[0].material.name = colName;
			// HideAndDontSave hides the material from the hierarchy, keeps it out of saves and
			// builds, and protects it from unloading. HideInInspector adds inspector hiding on top
			// of that.
			this.spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
			
			// Initialise the BatchedSprite
			GetOrAddSpriteCollect().SetSprite(this.spriteCollection, 0);
		}
	}
	
	public void onTextureUnset () {
		ReleaseTexCardSprite ();
	}

	public void ClearMaterial () {
		ClearPrimaryMaterial ();
	}

	public void RebuildGlbSprite () {
		DestroyHitPreview ();
	}
	#endregion
	
	#region Initialise Methods

	/// <summary>
	/// No clear happens here because BuildEliteSprite clears its own data first.
	/// </summary>
	private void RebuildEliteSprite () {
		BuildEliteSprite (this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	/// <summary>
	/// Releases first, then creates again from the stored settings.
	/// </summary>
	public void RebuildTargetSprite () {
		ReleaseTexCardSprite ();
		CreateCfgErrorSprite (this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	private void RebuildHpSprite () {
		CreateTextureCardSprite (this.CollectionSize, this.SourceTexture, this.Anchor);
	}

	/// <summary>
	/// Gets or creates the BaseSprite
	/// </summary>
	/// <returns>
	/// A <see cref="tk2dBaseSprite"/>
	/// </returns>
	tk2dBaseSprite EnsureSprite2 () {
		// The sprite is looked up once and cached in the field. An existing tk2dBaseSprite of any
		// subclass is reused, so a second sprite component is never stacked on the object.
		if (this.cachedSprite == null) {
			this.cachedSprite = this.GetComponent<tk2dBaseSprite>();
			if (this.cachedSprite == null) {
				// Logged only when no sprite component existed and a tk2dSprite is added.
				Debug.Log ("Skim");
				this.cachedSprite = this.gameObject.AddComponent<tk2dSprite>() as tk2dSprite;
			}
		}
		
		return this.cachedSprite;
	}
	tk2dBaseSprite EnsureTargetSprite () {
		if (this.cachedSprite == null) {
			this.cachedSprite = this.GetComponent<tk2dBaseSprite>();
			if (this.cachedSprite == null) {
				Debug.Log ("target");
				this.cachedSprite = this.gameObject.AddComponent<tk2dSprite>() as tk2dSprite;
			}
		}
		
		return this.cachedSprite;
	}

	tk2dBaseSprite EnsureSelfSprite () {
		if (this.cachedSprite == null) {
			this.cachedSprite = this.GetComponent<tk2dBaseSprite>();
			if (this.cachedSprite == null) {
				Debug.Log ("disSelf");
				this.cachedSprite = this.gameObject.AddComponent<tk2dSprite>() as tk2dSprite;
			}
		}
		
		return this.cachedSprite;
	}
	#endregion
}
