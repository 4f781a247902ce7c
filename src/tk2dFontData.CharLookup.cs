/*
 * Stores a font's glyph, kerning and material settings and works out which font asset and material
 * to render with. The resolver methods (ResolveFontData, inst and their variants) cache a font in
 * CachedFont and then call InitMaterial on it. That font is either this object or, when
 * localization is on, a resource chosen by matching the current platform against LookupKeys. The
 * cache is refreshed whenever the cached font or its InstanceMaterial is missing, so the clear
 * methods make the next resolve redo the lookup and material setup. Character data is kept as two
 * parallel serialized lists and rebuilt into CharDictionary on demand.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("2D Toolkit/Backend/tk2dFontData")]
public partial class tk2dFontData : MonoBehaviour {
	[HideInInspector]
	public int SpriteIndex;

	public float LineHeight;

	public tk2dFontChar[] Chars;

	/// <summary>
	/// charDictKeys and charDictValues are parallel: index i of each forms one pair. They are
	/// written by SetCharsFromZero and SetCharsNoStep and read by the rebuild methods.
	/// </summary>
	[SerializeField] List<int> charDictKeys;
	[SerializeField] List<tk2dFontChar> charDictValues;

	public const int CURRENT_VERSION = 2;

	public string[] LookupKeys;
	public string[] LanguageValues;
	
	tk2dFontData CachedFont;
	
	public bool UseLocalization;
	public bool ShowKerning;
	public bool IsRuntimeMode;
	public bool EnableKerningTable;
	public bool ApplyLinearFilter;

	public tk2dSpriteCollectionData SpriteCollection;
	
	public Dictionary<int, tk2dFontChar> CharDictionary;

	public bool UseCharDictionary = false;

	public tk2dFontKerning[] kerning;

	public float Scale;

	public Material BaseMaterial;

	/// <summary>
	/// Not serialized, so it is null after load until a resolve calls InitMaterial.
	/// </summary>
	[System.NonSerialized]
	public Material InstanceMaterial;

	public Texture2D Texture;

	public bool PixelPerfect;

	public Vector2 DefaultOffset;

	public int FormatVersion = 1;
	
	/// <summary>
	/// Keys are copied first and values are then looked up in that same order, which keeps both
	/// lists aligned. An empty dictionary yields two empty lists.
	/// </summary>
	public void SetCharsFromZero(Dictionary<int, tk2dFontChar> dict) {
		charDictKeys = new List<int>(dict.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; ++i) {
			charDictValues.Add(dict[charDictKeys[i]]);
		}
	}
	
	/// <summary>
	/// Only destroys the material InitMaterial instantiates itself, in runtime mode with no sprite
	/// collection; materials taken from a sprite collection are left alone.
	/// </summary>
	void DestroyOrphanedMaterial() {
		if (IsRuntimeMode && SpriteCollection == null) {
			UnityEngine.Object.DestroyImmediate(InstanceMaterial);
		}
	}
	
	void InitMaterial() {
		if (IsRuntimeMode) {
			if (SpriteCollection) {
				tk2dSpriteCollectionData collection = SpriteCollection.inst;
				// BuildMaterials and DestroyMaterials are read as parallel arrays: the index where
				// BaseMaterial appears in the first selects the material from the second. If
				// nothing matches, InstanceMaterial keeps its previous value.
				for (int i = 0; i < collection.BuildMaterials.Length; ++i) {
					if (collection.BuildMaterials[i] == BaseMaterial) {
						InstanceMaterial = collection.DestroyMaterials[i];
						break;
					}
				}
				if (!InstanceMaterial && !IsRuntimeMode) {
					Debug.LogError("Fatal error - font from sprite collection is has an invalid material");
					return;
				}
			}
			else {
				// With no collection to take a material from, a private copy of BaseMaterial is
				// made. DontSave keeps that copy out of saved scenes and assets.
				InstanceMaterial = UnityEngine.Object.Instantiate(BaseMaterial);
				InstanceMaterial.hideFlags = HideFlags.DontSave;
				return;
			}
		}
		else {
			InstanceMaterial = BaseMaterial;
		}
	}
	
	public tk2dFontData ResolveFontData() {
		// Re-resolves when nothing is cached or when the cached font's material has been cleared,
		// so a cleared InstanceMaterial alone is enough to trigger a fresh lookup.
		if (!CachedFont || !CachedFont.InstanceMaterial) {
			if (UseLocalization) {
				string platform = tk2dSystem.CurrentPlatform;
				string alt = "";
				// Example: LookupKeys {"a","b"} with LanguageValues {"x","y"} and platform "b"
				// gives "y". Platform "c" matches nothing and falls back to "x". LanguageValues
				// needs an entry for each key and at least one entry overall.
				for (int i = 0; i < LookupKeys.Length; ++i) {
					if (LookupKeys[i] == platform) {
						alt = LanguageValues[i];
						break;
					}
				}
				// alt starts empty, so this fallback runs when no key matches or the matched
				// entry is empty.
				if (alt.Length == 0) {
					alt = LanguageValues[0];
				}
				// Whatever GetResourceObject returns has InitMaterial called on it next.
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(alt);
			}
			else {
				CachedFont = this;
			}
			CachedFont.InitMaterial();
		}
		return CachedFont;
	}
	
	public void ClearFontDataCache() {
		// Without localization CachedFont is this object, so clearing InstanceMaterial is enough:
		// the next resolve sees a null material and runs InitMaterial again.
		if (UseLocalization && CachedFont) {
			CachedFont = null;
		}
		InstanceMaterial = null;
	}
	
	public void ClearFontDataInstance() {
		if (UseLocalization && CachedFont) {
			CachedFont = null;
		}
		InstanceMaterial = null;
	}
	
	// Helper function
	public tk2dFontData inst {
		get {
			// Follows the same resolve and cache steps as ResolveFontData.
			if (!CachedFont || !CachedFont.InstanceMaterial) {
				if (UseLocalization) {
					string platform = tk2dSystem.CurrentPlatform;
					string alt = "";
					for (int i = 0; i < LookupKeys.Length; ++i) {
						if (LookupKeys[i] == platform) {
							alt = LanguageValues[i];
							break;
						}
					}
					if (alt.Length == 0) {
						alt = LanguageValues[0];
					}
					CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(alt);
				}
				else {
					CachedFont = this;
				}
				CachedFont.InitMaterial();
			}
			return CachedFont;
		}
	}
	
	public void RebuildCharDictionaryFromZero() {
		// Builds only once, and a non-null CharDictionary is kept as it is. Relies on both lists
		// having the same count; if a key repeats, its last value wins.
		if (UseCharDictionary && CharDictionary == null) {
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			for (int i = 0; i < charDictKeys.Count; ++i) {
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}
	
	public void RebuildCharDictionaryAlt() {
		if (UseCharDictionary && CharDictionary == null) {
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			// Starts at 0, so every stored pair is included.
			for (int i = 0; i < charDictKeys.Count; ++i) {
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}
	
	void DestroyMaterialWhenNoCollection() {
		if (IsRuntimeMode && SpriteCollection == null) {
			UnityEngine.Object.DestroyImmediate(InstanceMaterial);
		}
	}
	
	void DestroyMaterialOnDisable() {
		if (IsRuntimeMode && SpriteCollection == null) {
			UnityEngine.Object.DestroyImmediate(InstanceMaterial);
		}
	}
	
	void DestroyMaterialOnRefresh() {
		if (IsRuntimeMode && SpriteCollection == null) {
			UnityEngine.Object.DestroyImmediate(InstanceMaterial);
		}
	}
	
	/// <summary>
	/// Follows the same steps as ResolveFontData.
	/// </summary>
	public tk2dFontData ResolveFontDataDesc() {
		if (!CachedFont || !CachedFont.InstanceMaterial) {
			if (UseLocalization) {
				string platform = tk2dSystem.CurrentPlatform;
				string alt = "";
				// Starts at 0, so every key can be matched.
				for (int i = 0; i < LookupKeys.Length; ++i) {
					if (LookupKeys[i] == platform) {
						alt = LanguageValues[i];
						break;
					}
				}
				if (alt.Length == 0) {
					alt = LanguageValues[0];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(alt);
			}
			else {
				CachedFont = this;
			}
			CachedFont.InitMaterial();
		}
		return CachedFont;
	}
	
	/// <summary>
	/// Flattens the dictionary the same way as SetCharsFromZero.
	/// </summary>
	public void SetCharsNoStep(Dictionary<int, tk2dFontChar> dict) {
		charDictKeys = new List<int>(dict.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; ++i) {
			charDictValues.Add(dict[charDictKeys[i]]);
		}
	}
	
	/// <summary>
	/// Clears the same state as ClearFontDataCache.
	/// </summary>
	public void ClearMaterialCache2() {
		if (UseLocalization && CachedFont) {
			CachedFont = null;
		}
		InstanceMaterial = null;
	}
	
	void ResolveMaterialAlt() {
		if (IsRuntimeMode) {
			if (SpriteCollection) {
				tk2dSpriteCollectionData collection = SpriteCollection.inst;
				for (int i = 0; i < collection.BuildMaterials.Length; ++i) {
					if (collection.BuildMaterials[i] == BaseMaterial) {
						InstanceMaterial = collection.DestroyMaterials[i];
						break;
					}
				}
				if (!InstanceMaterial && !IsRuntimeMode) {
					Debug.LogError("<=");
					return;
				}
			}
			else {
				InstanceMaterial = UnityEngine.Object.Instantiate(BaseMaterial);
				// Unlike InitMaterial, this copy is flagged DontUnloadUnusedAsset, so unloading
				// unused assets does not remove it.
				InstanceMaterial.hideFlags = HideFlags.DontUnloadUnusedAsset;
				return;
			}
		}
		else {
			InstanceMaterial = BaseMaterial;
		}
	}
	
	public void ClearFontReference() {
		if (UseLocalization && CachedFont) {
			CachedFont = null;
		}
		InstanceMaterial = null;
	}
	
	public void ClearFontInstanceCache() {
		if (UseLocalization && CachedFont) {
			CachedFont = null;
		}
		InstanceMaterial = null;
	}
	
	public void ResetMaterialReference() {
		if (UseLocalization && CachedFont) {
			CachedFont = null;
		}
		InstanceMaterial = null;
	}
	
	public void ResetFontCacheEntry() {
		if (UseLocalization && CachedFont) {
			CachedFont = null;
		}
		InstanceMaterial = null;
	}
	
	/// <summary>
	/// Follows the same steps as ResolveFontData.
	/// </summary>
	public tk2dFontData ResolveFontDataUpdate() {
		if (!CachedFont || !CachedFont.InstanceMaterial) {
			if (UseLocalization) {
				string platform = tk2dSystem.CurrentPlatform;
				string alt = "";
				for (int i = 0; i < LookupKeys.Length; ++i) {
					if (LookupKeys[i] == platform) {
						alt = LanguageValues[i];
						break;
					}
				}
				if (alt.Length == 0) {
					alt = LanguageValues[0];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(alt);
			}
			else {
				CachedFont = this;
			}
			CachedFont.InitMaterial();
		}
		return CachedFont;
	}
}
