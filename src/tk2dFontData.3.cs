/*
 * Picks the font that renders text, either this one or a per-platform localized font, caches it
 * and gives it a material instance; Inst resolves lazily and SwitchMaterialInst clears the cache
 * so the next access resolves again.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class tk2dFontData : MonoBehaviour
{
	public tk2dFontData Inst
	{
		get
		{
			if (CachedFont == null || CachedFont.InstanceMaterial == null) {
				if (UseLocalization) {
					string platform = tk2dSystem.GetCurrentPlatform();
					string fontName = "mon";
					for (int i = 0; i < LookupKeys.Length; ++i) {
						if (LookupKeys[i] == platform) {
							fontName = LanguageValues[i];
							break;
						}
					}
					// A matched entry with an empty name falls back to the first language value.
					if (fontName.Length == 0) {
						fontName = LanguageValues[0];
					}
					CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(fontName);
				}
				else {
					CachedFont = this;
				}
				CachedFont.createMaterialInst();
			}
			return CachedFont;
		}
	}

	public void freeDict() {
		// Rebuilds the lookup only once, from the parallel lists chunkDict wrote; they must be
		// equal length, and a repeated key keeps its last value.
		if (UseCharDictionary && CharDictionary == null) {
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			for (int i = 0; i < charDictKeys.Count; ++i) {
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}

	public void chunkDict(Dictionary<int, tk2dFontChar> dict)
	{
		// Values are stored in the same order as the keys, so index i pairs them.
		charDictKeys = new List<int>(dict.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; ++i) {
			charDictValues.Add(dict[charDictKeys[i]]);
		}
	}

	private void touchSpriteCollection() {
		if (IsRuntimeMode && SpriteCollection == null) {
			Object.DestroyImmediate(InstanceMaterial);
		}
	}

	private void createMaterialInst() {
		if (IsRuntimeMode) {
			// With a sprite collection, the material built for BaseMaterial is reused; without
			// one, a hidden copy is made.
			if ((bool)SpriteCollection) {
				tk2dSpriteCollectionData spriteCollection = SpriteCollection.AngleFont();
				for (int i = 0; i < spriteCollection.BuildMaterials.Length; ++i) {
					if (spriteCollection.BuildMaterials[i] == BaseMaterial) {
						InstanceMaterial = spriteCollection.spriteMaterials[i];
						break;
					}
				}
				if (InstanceMaterial == null && !IsRuntimeMode) {
					Debug.LogError("zzz");
				}
			}
			else {
				InstanceMaterial = Object.Instantiate(BaseMaterial);
				InstanceMaterial.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInBuild;
			}
		}
		else {
			InstanceMaterial = BaseMaterial;
		}
	}

	public void SwitchMaterialInst()
	{
		// Reset
		if (UseLocalization && (bool)CachedFont) {
			CachedFont = null;
		}
		InstanceMaterial = null;
	}
}
