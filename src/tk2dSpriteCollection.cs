/*
 * Holds the settings for a 2D Toolkit sprite collection as a Unity component: source textures,
 * sprite sheets, fonts, atlas size and compression, platforms, materials and a link to a
 * tk2dSpriteCollectionData. Upgrade migrates serialized fields from older data layouts, running
 * one step for each version the stored value is behind, and then stamps the current version. The
 * nested AttachPointTestSprite pairs a collection, sprite id and attach point name, and the enums
 * name the texture compression, normal generation and texture source choices.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("2D Toolkit/Backend/tk2dSpriteCollection")]
public class tk2dSpriteCollection : MonoBehaviour 
{
	/// <summary>
	/// Upgrade compares the serialized version against this value; anything equal returns at once,
	/// and anything else ends up set to it.
	/// </summary>
	public const int CURRENT_VERSION = 4;

	[SerializeField] tk2dSpriteCollectionDefinition[] textures;
	[SerializeField] Texture2D[] textureRefs = null;
	
	public tk2dSpriteSheetSource[] spriteSheets;
	public tk2dSpriteCollectionFont[] fonts;
	
	public tk2dSpriteCollectionDefault defaults;
	
	public bool autoRefresh;
	
	public tk2dSpriteCollection managedSpriteCollection = null;

	public bool isPlatformOverride;
	public TextureSource textureSource;
	public bool forceTextureSize;
	public TextureCompression textureCompression;
	public int atlasWidth;
	public int atlasHeight;
	public bool forceSquareAtlas;
	public float atlasWastage;
	public bool removeDuplicates;
	public bool allowRotation;
	public tk2dSpriteCollectionDefinition[] textureParams;
	public tk2dSpriteCollectionData spriteCollection;
	public bool enableMipmaps;
	public Material[] altMaterials;
	public Material[] atlasMaterials;
	public Texture2D[] atlasTextures;

	[SerializeField]
	private bool useTk2dCamera = false;
	[SerializeField]
	private bool pixelPerfectPointSampled = false;

	public bool premultipliedAlpha = false;
	public bool userDefinedTextureSettings;
	public tk2dSpriteDefinition.PhysicsEngine physicsEngine;
	public bool disableTrimming;
	public bool disableRotation;
	public NormalGeneration normalGenerationMode;
	public int version;
	
	public bool hasPlatformData {
		get {
			// A single platform entry counts as no platform data, so this needs at least two
			// entries.
			return Platforms.Count > 1;
		}
	}

	public Texture2D[] TextureRefs {
		get {
			return textureRefs;
		}
		set {
			textureRefs = value;
		}
	}

	public void Upgrade() 
	{
		// Later blocks test with less-than, so the steps stack: data at version 0 runs all three
		// migrations in order.
		if (version == CURRENT_VERSION)
		{
			return;
		}

		Debug.Log("SpriteCollection '" + name + "' - Upgraded from version " + version.ToString());

		if (version == 0) 
		{
			// See what filterMode would have been set to by our old filterMode/preserveDetail settings
			if (pixelPerfectPointSampled) {
				// This FilterMode is chosen from the old point-sampling flag: true gives Point,
				// false gives Bilinear.
				ProcessedPlatforms = FilterMode.Point;
			}
			else {
				ProcessedPlatforms = FilterMode.Bilinear;
			}
			
			premultipliedAlpha = true;
		}

		// Textures are copied by index only when both arrays exist and have the same length. For
		// example, with 3 refs and 3 params, params 0 to 2 receive refs 0 to 2 and the refs array
		// is cleared. On a length mismatch, textureRefs is kept as it is.
		if (version < 3 &&
		    textureRefs != null &&
		    textureParams != null &&
		    textureRefs.Length == textureParams.Length)
		{
			for (int i = 0; i < textureRefs.Length; ++i) {
				textureParams[i].texture = textureRefs[i];
			}
			textureRefs = null;
		}

		if (version < 4)  
		{
			// The three legacy serialized fields are passed into Size, so they must still hold
			// their old values when this runs.
			Size.CopyFromLegacy(useTk2dCamera, targetOrthoSize, targetHeight);
		}

		// This is set last, so a second call returns early and no migration runs twice.
		version = CURRENT_VERSION;
	}

	public List<tk2dSpriteCollectionPlatform> Platforms = new List<tk2dSpriteCollectionPlatform>();
	
	public int MaxWidth = 2048;
	public int textureWidth = 2048;
	public int MaxAtlasSize = 2048;
	public bool allowMultipleAtlases = true;
	public TextAsset[] LinkedAssets = new TextAsset[0];

	[SerializeField] int targetHeight = 640;
	[SerializeField] float targetOrthoSize = 10.0f;
	
	public tk2dSpriteCollectionSize Size = tk2dSpriteCollectionSize.Default();
	public float invOrthoSize = 1.0f;
	public float ScaleY = 1.0f;
	
	public List<AttachPointTestSprite> AttachPointTests = new List<AttachPointTestSprite>();
	
	public FilterMode ProcessedPlatforms = FilterMode.Bilinear;
	public TextureWrapMode TextureWrap = TextureWrapMode.Clamp;
	public int Padding = 1;
	public float AtlasMargin = 0.1f;
	
	public bool PremultiplyAlpha = true;
	public float cameraResolutionScaleFactor = 1.0f;
	public string guid = "";
	
	public List<tk2dLinkedSpriteCollection> linkedComponentSpriteCollections = new List<tk2dLinkedSpriteCollection>();

	#region AttachPointTestSprite
	[System.Serializable]
	public class AttachPointTestSprite
	{
		public tk2dSpriteCollectionData spriteCollection;
		public string attachPointName = "";
		public int spriteId = -1;
		
		public void CopyFrom(AttachPointTestSprite src) {
			attachPointName = src.attachPointName;
			spriteCollection = src.spriteCollection;
			spriteId = src.spriteId;
		}
		
		/// <summary>
		/// This returns equality of all three fields, not an ordering.
		/// </summary>
		public bool CompareTo(AttachPointTestSprite src) {
			return src.attachPointName == attachPointName && src.spriteCollection == spriteCollection && src.spriteId == spriteId;
		}
	}
	#endregion
	
	#region Platform Agnostic Data
	public enum TextureCompression {
		Uncompressed = 0,
		Reduced16Bit = 1,
		Compressed = 2,
		Dithered16Bit_Alpha = 3,
		Dithered16Bit_NoAlpha = 4,
	}
	
	public enum NormalGeneration {
		None = 0,
		NormalsOnly = 1,
		NormalsAndTangents = 2,
	}
	
	public enum TextureSource {
		UnityTexture = 0,
		Png = 1,
	}
	#endregion
} // class tk2dSpriteCollection
