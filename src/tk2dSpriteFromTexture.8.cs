/*
 * Builds a one-sprite tk2d sprite collection at runtime from a single texture and shows it on this
 * object's sprite component. Each public Show method first tears down the previous generated
 * content. Then, for a non-null texture, it copies the size settings, stores the texture and
 * anchor, and creates a hidden GameObject. It builds the collection with an anchor-derived attach
 * point, names the collection and its first material, and assigns sprite 0. The spriteCollection
 * field is shared state: HasSprite reads it, and the teardown helpers destroy its first material
 * and its game object, then null it. The sprite lookup helpers share cachedSprite, so the first
 * one called decides which component the others return.
 */
using UnityEngine;

public partial class tk2dSpriteFromTexture : MonoBehaviour {

	/// <summary>
	/// With a null texture this only tears down, so CollectionSize, SourceTexture and Anchor keep
	/// their earlier values for the wrappers that rebuild from them.
	/// </summary>
	public void ShowBaseSprite(tk2dSpriteCollectionSize thisSize, Texture _texture, tk2dBaseSprite.Anchor _anchor){
		DestroyInstance();
		
		if (_texture != null) {
			// Init required objects
			CollectionSize.CopyFrom(thisSize);
			SourceTexture = _texture;
			Anchor = _anchor;
			var spriteGo = new GameObject("\n\n" + SourceTexture.name);
			spriteGo.transform.localPosition = Vector3.zero;
			spriteGo.transform.localRotation = Quaternion.identity;
			spriteGo.transform.localScale = Vector3.one;
			// The bitwise complement sets every HideFlags bit except the ones listed.
			spriteGo.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.DontUnloadUnusedAsset | (HideFlags)64);

			// The offset is worked out from the full texture width and height and becomes the
			// collection's only attach point.
			Vector2 pos = SpriteGeometryBuilder.GetAnchorOffset(_anchor, _texture.width, _texture.height);			
			// Each array holds one element, so the collection has exactly one definition, and
			// index 0 is used below. The bool array here is empty, while ShowEliteClearSprite and
			// showAncient pass one false element.
			spriteCollection = SpriteCollectionBuilder.CreateSimpleSpriteCollection(
				                spriteGo,//object thisGO
				                _texture, //Texture texture
				                CollectionSize, //tk2dSpriteCollectionSize thisSize
				                new Vector2(_texture.width, _texture.height), //Vector2 origin
				                new string[] { "manaGlow" }, //string[] names
				                new Rect[] { new Rect (1013, 42, _texture.width, _texture.height) }, //Rect[] regions
				                null, //nothing
				                new Vector2[] { pos }, //Vector2[] mosPoints
                                new bool[] {}
                               );
			string objName = "cast" + _texture.name;
			// The platform name and the first material both get the prefix joined to the texture
			// name; for a texture named "hp" this gives "casthp".
			spriteCollection.defaultPlatformName = objName;
			spriteCollection.spriteDefinitions[0].material.name = objName;
			spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.DontSaveInEditor;
			// Index 0 is the single definition created above.
			EnsureTargetSprite().SetSprite(spriteCollection, 0);
		}
	}

	/// <summary>
	/// Rebuilds from the stored CollectionSize, SourceTexture and Anchor, so it reuses whatever an
	/// earlier Show call recorded.
	/// </summary>
	void ShowDefaultSprite() {
		CreateCamp(CollectionSize, SourceTexture, Anchor);
	}
	
	/// <summary>
	/// The material on an existing Renderer is set to null after ClearPrimaryMaterial runs; with no
	/// Renderer, only that call takes effect.
	/// </summary>
	void HideRenderer() {
		ClearPrimaryMaterial();
		Renderer rendererInst = GetComponent<Renderer>();
		if(rendererInst != null){
			rendererInst.material = null;
		}
	}

	/// <summary>
	/// The first definition's material is destroyed before the collection's game object, because
	/// the material is a separate object. Nulling the field makes a second call do nothing and
	/// turns HasSprite false. This assumes at least one definition, which the Show methods always
	/// create.
	/// </summary>
	void DestroySpriteObjects2(){
		if (spriteCollection != null)
		{
			// Destroy material if instantiated
			if (spriteCollection.spriteDefinitions[0].material != null)
			{
				DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}
			DestroyImmediate(spriteCollection.gameObject);
			spriteCollection = null;
		}
	}

	/// <summary>
	/// Public entry point that runs the same teardown as ShowBaseSprite's first step.
	/// </summary>
	public void Clear(){
		DestroyInstance();
	}

	/// <summary>
	/// Destroys the generated collection first, then clears the Renderer's material if one exists.
	/// </summary>
	void ResetRenderer4(){
		ResetSpriteObjects();
		Renderer rendererInst = GetComponent<Renderer>();
		if(rendererInst != null){
			rendererInst.material = null;
		}
	}

	/// <summary>
	/// Lazy lookup: it returns the cached component, else an existing tk2dBaseSprite, and only adds
	/// a new tk2dSprite (logging once) when neither exists.
	/// </summary>
	tk2dBaseSprite EnsureSprite3() {
		if (cachedSprite == null) {
			cachedSprite = GetComponent<tk2dBaseSprite>();
			if (cachedSprite == null) {
				Debug.Log ("_name");
				cachedSprite = gameObject.AddComponent<tk2dSprite>();
			}
		}
		return cachedSprite;
	}

	/// <summary>
	/// Same teardown as DestroySpriteObjects2: first material, then the game object, then the field
	/// is cleared.
	/// </summary>
	void ReleaseSpriteObjects(){
		if (spriteCollection != null)
		{
			// Destroy material if instantiated
			if (spriteCollection.spriteDefinitions[0].material != null)
			{
				DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}
			DestroyImmediate(spriteCollection.gameObject);
			spriteCollection = null;
		}
	}

	/// <summary>
	/// Same build sequence as ShowBaseSprite, but it tears down through DestroySpriteObjects2 and
	/// uses its own object name, region and hide flags.
	/// </summary>
	public void ShowTipSprite(tk2dSpriteCollectionSize thisSize, Texture _texture, tk2dBaseSprite.Anchor _anchor){
		DestroySpriteObjects2();
		
		if (_texture != null) {
			// Init required objects
			CollectionSize.CopyFrom(thisSize);
			SourceTexture = _texture;
			Anchor = _anchor;
			var spriteGo = new GameObject("showTip" + _texture.name);
			spriteGo.transform.localPosition = Vector3.zero;
			spriteGo.transform.localRotation = Quaternion.identity;
			spriteGo.transform.localScale = Vector3.one;
			// Complemented like ShowBaseSprite's flags, so every bit outside this set is on.
			spriteGo.hideFlags = ~(HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild | (HideFlags)64);
			
			Vector2 pos = SpriteGeometryBuilder.GetAnchorOffset(_anchor, _texture.width, _texture.height);
			
			spriteCollection = SpriteCollectionBuilder.CreateSimpleSpriteCollection(
				spriteGo,//object thisGO
				_texture, //Texture texture
				CollectionSize, //tk2dSpriteCollectionSize thisSize
				new Vector2(_texture.width, _texture.height), //Vector2 origin
				new string[] { "野外充满不确定的危险，确定要离开城镇进行探索吗？" }, //string[] names
				new Rect[] { new Rect (231, 1224, _texture.width, _texture.height) }, //Rect[] regions
				null, //nothing
				new Vector2[] { pos }, //Vector2[] mosPoints
				new bool[] {}
				);
			string objName = "Ally" + _texture.name;
			spriteCollection.defaultPlatformName = objName;
			spriteCollection.spriteDefinitions[0].material.name = objName;
			// Unlike the game object's flags, the material's flags are set directly, not
			// complemented.
			spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.HideInInspector | HideFlags.DontUnloadUnusedAsset | (HideFlags)64;
			
			EnsureTargetSprite().SetSprite(spriteCollection, 0);
		}
	}

	/// <summary>
	/// True from a successful Show call until a teardown helper nulls the field.
	/// </summary>
	public bool HasSprite(){
		return spriteCollection != null;
	}

	/// <summary>
	/// Tears down through ReleaseEliteObjects and assigns through EnsureSprite; otherwise it
	/// follows the same build sequence.
	/// </summary>
	public void ShowEliteClearSprite(tk2dSpriteCollectionSize thisSize, Texture _texture, tk2dBaseSprite.Anchor _anchor){
		ReleaseEliteObjects();
		
		if (_texture != null) {
			// Init required objects
			CollectionSize.CopyFrom(thisSize);
			SourceTexture = _texture;
			Anchor = _anchor;
			var spriteGo = new GameObject("ui_questHint_clearElite" + _texture.name);
			spriteGo.transform.localPosition = Vector3.zero;
			spriteGo.transform.localRotation = Quaternion.identity;
			spriteGo.transform.localScale = Vector3.one;
			// These flags are assigned as listed, with no complement.
			spriteGo.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset;
			
			Vector2 pos = SpriteGeometryBuilder.GetAnchorOffset(_anchor, _texture.width, _texture.height);
			
			spriteCollection = SpriteCollectionBuilder.CreateSimpleSpriteCollection(
				spriteGo,//object thisGO
				_texture, 			//Texture texture
				CollectionSize, //tk2dSpriteCollectionSize thisSize
				new Vector2(_texture.width, _texture.height), //Vector2 origin
				new string[] { "rotBeam" }, //string[] names
				new Rect[] { new Rect (355, 309, _texture.width, _texture.height) }, //Rect[] regions
				null, //nothing
				new Vector2[] { pos }, //Vector2[] mosPoints
				new bool[1]
				);
			string objName = "elite" + _texture.name;
			spriteCollection.defaultPlatformName = objName;
			spriteCollection.spriteDefinitions[0].material.name = objName;
			spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.NotEditable;
			
			EnsureSprite().SetSprite(spriteCollection, 0);
		}
	}

	/// <summary>
	/// Same lazy lookup as EnsureSprite3, differing only in the logged text.
	/// </summary>
	tk2dBaseSprite EnsureSpriteAlt() {
		if (cachedSprite == null) {
			cachedSprite = GetComponent<tk2dBaseSprite>();
			if (cachedSprite == null) {
				Debug.Log ("Glb");
				cachedSprite = gameObject.AddComponent<tk2dSprite>();
			}
		}
		return cachedSprite;
	}

	/// <summary>
	/// Plain pass-through to RefreshSprite.
	/// </summary>
	public void RefreshSprite2()
	{
		RefreshSprite();
	}

	/// <summary>
	/// Identical teardown to DisposeSpriteObjects; the null check makes repeated calls harmless.
	/// </summary>
	void ResetSpriteObjects(){
		if (spriteCollection != null)
		{
			// Destroy material if instantiated
			if (spriteCollection.spriteDefinitions[0].material != null)
			{
				DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}
			DestroyImmediate(spriteCollection.gameObject);
			spriteCollection = null;
		}
	}

	/// <summary>
	/// Destroys the first material, then the collection object, and clears the field.
	/// </summary>
	void DisposeSpriteObjects(){
		if (spriteCollection != null)
		{
			// Destroy material if instantiated
			if (spriteCollection.spriteDefinitions[0].material != null)
			{
				DestroyImmediate(spriteCollection.spriteDefinitions[0].material);
			}
			DestroyImmediate(spriteCollection.gameObject);
			spriteCollection = null;
		}
	}

	/// <summary>
	/// Rebuilds through BuildHpSprite with the stored size, texture and anchor.
	/// </summary>
	void ShowHpSprite() {
		BuildHpSprite(CollectionSize, SourceTexture, Anchor);
	}

	/// <summary>
	/// Shares its teardown with ShowEliteClearSprite. The game object and the material get the same
	/// name, because both use the same prefix.
	/// </summary>
	public void showAncient(tk2dSpriteCollectionSize thisSize, Texture _texture, tk2dBaseSprite.Anchor _anchor){
		ReleaseEliteObjects();

		if (_texture != null) {
			// Init required objects
			CollectionSize.CopyFrom(thisSize);
			SourceTexture = _texture;
			Anchor = _anchor;
			var spriteGo = new GameObject("tk2d/tk2dSystem" + _texture.name);
			spriteGo.transform.localPosition = Vector3.zero;
			spriteGo.transform.localRotation = Quaternion.identity;
			spriteGo.transform.localScale = Vector3.one;
			spriteGo.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset);
			
			Vector2 pos = SpriteGeometryBuilder.GetAnchorOffset(_anchor, _texture.width, _texture.height);
			
			spriteCollection = SpriteCollectionBuilder.CreateSimpleSpriteCollection(
				spriteGo,//object thisGO
				_texture, //Texture texture
				CollectionSize, //tk2dSpriteCollectionSize thisSize
				new Vector2(_texture.width, _texture.height), //Vector2 origin
				new string[] { "ancientShard" }, //string[] names
				new Rect[] { new Rect (203, 1535, _texture.width, _texture.height) }, //Rect[] regions
				null, //nothing
				new Vector2[] { pos }, //Vector2[] mosPoints
				new bool[1]
				);
			string objName = "tk2d/tk2dSystem" + _texture.name;
			spriteCollection.defaultPlatformName = objName;
			spriteCollection.spriteDefinitions[0].material.name = objName;
			spriteCollection.spriteDefinitions[0].material.hideFlags = HideFlags.HideInHierarchy | HideFlags.NotEditable | (HideFlags)64;
			
			GetOrAddSprite2().SetSprite(spriteCollection, 0);
		}
	}

	/// <summary>
	/// Another lazy lookup over the shared cachedSprite field; only the log text differs.
	/// </summary>
	tk2dBaseSprite EnsureSpriteThird()
	{
		if (cachedSprite == null) 
		{
			cachedSprite = GetComponent<tk2dBaseSprite>();
			
			if (cachedSprite == null) 
			{
				Debug.Log ("_gSkyFogType");
				cachedSprite = gameObject.AddComponent<tk2dSprite>();
			}
		}
		return cachedSprite;
	}
	
	/// <summary>
	/// Same steps as ResetRenderer4: destroy the collection, then clear any Renderer material.
	/// </summary>
	void ClearRenderer() {
		ResetSpriteObjects();
		Renderer rendererInst1 = GetComponent<Renderer>();
		if(rendererInst1 != null){
			rendererInst1.material = null;
		}
	}

	/// <summary>
	/// Same find-or-add logic as the other Ensure helpers, writing to the same cache.
	/// </summary>
	tk2dBaseSprite EnsureSpriteFourth()
	{
		if (cachedSprite == null) 
		{
			cachedSprite = GetComponent<tk2dBaseSprite>();
			
			if (cachedSprite == null) 
			{
				Debug.Log ("Enemy");
				cachedSprite = gameObject.AddComponent<tk2dSprite>();
			}
		}
		return cachedSprite;
	}

	/// <summary>
	/// Passes the stored settings to ShowSecondarySprite.
	/// </summary>
	void ShowGenericSprite() {
		ShowSecondarySprite(CollectionSize, SourceTexture, Anchor);
	}
}
