/*
 * Picks which font-data asset to render with and prepares its material. Each resolver method
 * (Instance, Supplies, Shop, Melee and the rest) either uses this asset or, when UseLocalization
 * is set, loads another one by a name found through the LookupKeys/LanguageValues pair. It keeps
 * that result in CachedFont, so CachedFont and InstanceMaterial are the state these methods share.
 * The EnsureCharDict and SetCharDict methods convert between the serialized parallel key/value
 * lists and the runtime CharDictionary. ResetPlatformData clears the cached state, so the next
 * resolver call runs the lookup again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class tk2dFontData
{
	/// <summary>
	/// Not serialized, so it is null after the asset loads; the resolver methods treat a null value
	/// on CachedFont as a reason to resolve again.
	/// </summary>
	[NonSerialized]
	public Material InstanceMaterial;

	[HideInInspector]
	public float ScaleX = 1f;

	[HideInInspector]
	public float ScaleY = 1f;

	/// <summary>
	/// Matches the current platform against LookupKeys and uses the LanguageValues entry at the
	/// same index. For example, with keys {"x","y"} and platform "y", the name is
	/// LanguageValues[1]. When no key matches, the literal default assigned below is passed to
	/// GetResourceObject unchanged.
	/// </summary>
	public tk2dFontData Instance()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string currentPlatform = tk2dSystem.GetPlatformA();
				string text = "\n\n";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == currentPlatform)
					{
						text = LanguageValues[i];
						break;
					}
				}
				// This can only be reached when a key matched but its value was empty, because the
				// default string is not empty; the fallback then takes index 0.
				if (text.Length == 0)
				{
					text = LanguageValues[0];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text);
			}
			else
			{
				// Without localization this asset is its own platform font.
				CachedFont = this;
			}
			CachedFont.ResolveItemMaterial();
		}
		return CachedFont;
	}

	/// <summary>
	/// Builds the lookup once and only on demand. It relies on charDictKeys and charDictValues
	/// being the same length and aligned by index; a shorter value list throws. A repeated key does
	/// not throw, because the indexer assignment lets the later entry overwrite the earlier one.
	/// </summary>
	public void EnsureCharDictA()
	{
		if (UseCharDictionary && CharDictionary == null)
		{
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			for (int i = 0; i < charDictKeys.Count; i++)
			{
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}

	public void EnsureCharDictB()
	{
		if (UseCharDictionary && CharDictionary == null)
		{
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			for (int i = 0; i < charDictKeys.Count; i++)
			{
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}

	public void EnsureCharDictC()
	{
		if (UseCharDictionary && CharDictionary == null)
		{
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			for (int i = 0; i < charDictKeys.Count; i++)
			{
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}

	/// <summary>
	/// Same lookup as Instance, except that the empty-value fallback reads LanguageValues[1], which
	/// needs at least two entries.
	/// </summary>
	public tk2dFontData Supplies()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string currentPlatform = tk2dSystem.GetPlatformB();
				string text = "携带补给";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == currentPlatform)
					{
						text = LanguageValues[i];
						break;
					}
				}
				if (text.Length == 0)
				{
					text = LanguageValues[1];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text);
			}
			else
			{
				CachedFont = this;
			}
			CachedFont.ResolveInstanceMaterial();
		}
		return CachedFont;
	}

	public tk2dFontData Formatted()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string currentPlatform = tk2dSystem.GetPlatformC();
				string text = "{0}{1}";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == currentPlatform)
					{
						text = LanguageValues[i];
						break;
					}
				}
				if (text.Length == 0)
				{
					text = LanguageValues[0];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text);
			}
			else
			{
				CachedFont = this;
			}
			CachedFont.ResolveMaterialC();
		}
		return CachedFont;
	}

	/// <summary>
	/// Flattens the dictionary into parallel lists in its enumeration order. An existing
	/// CharDictionary is left untouched, so it keeps its old contents until it is set back to null
	/// and rebuilt.
	/// </summary>
	public void SetCharDictA(Dictionary<int, tk2dFontChar> dict)
	{
		charDictKeys = new List<int>(dict.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; i++)
		{
			charDictValues.Add(dict[charDictKeys[i]]);
		}
	}

	public tk2dFontData Shop()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string currentPlatform = tk2dSystem.GetPlatformD();
				string text = "shop";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == currentPlatform)
					{
						text = LanguageValues[i];
						break;
					}
				}
				if (text.Length == 0)
				{
					text = LanguageValues[0];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text);
			}
			else
			{
				CachedFont = this;
			}
			CachedFont.ResolveMaterialD();
		}
		return CachedFont;
	}

	/// <summary>
	/// Destroys the material only in the case where InitMaterialInstance made a private copy with
	/// Instantiate. With a sprite collection the material belongs to the collection's array.
	/// Outside runtime mode it is BaseMaterial itself, so destroying it there would destroy the
	/// shared asset.
	/// </summary>
	private void DestroyMaterialInstanceA()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(InstanceMaterial);
		}
	}

	public tk2dFontData Dungeon()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string currentPlatform = tk2dSystem.GetPlatformE();
				string text = "dungeon";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == currentPlatform)
					{
						text = LanguageValues[i];
						break;
					}
				}
				if (text.Length == 0)
				{
					text = LanguageValues[1];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text);
			}
			else
			{
				CachedFont = this;
			}
			CachedFont.ResolveMaterialD();
		}
		return CachedFont;
	}

	public tk2dFontData Melee()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				// Reads the CurrentPlatform property, where the other resolvers call a GetPlatform
				// method.
				string currentPlatform = tk2dSystem.CurrentPlatform;
				string text = "melee";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == currentPlatform)
					{
						text = LanguageValues[i];
						break;
					}
				}
				if (text.Length == 0)
				{
					text = LanguageValues[1];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text);
			}
			else
			{
				CachedFont = this;
			}
			CachedFont.ResolveMaterialE();
		}
		return CachedFont;
	}

	/// <summary>
	/// Same lazy, build-once conversion as EnsureCharDictA.
	/// </summary>
	public void EnsureCharDictD()
	{
		if (UseCharDictionary && CharDictionary == null)
		{
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			for (int i = 0; i < charDictKeys.Count; i++)
			{
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}

	/// <summary>
	/// Chooses one of three material sources: a collection-supplied material, a private copy, or
	/// the base material shared directly.
	/// </summary>
	private void InitMaterialInstanceA()
	{
		if (IsRuntimeMode)
		{
			if ((bool)SpriteCollection)
			{
				tk2dSpriteCollectionData tk2dSpriteCollectionData = SpriteCollection.GetInstanceA();
				// Finds BaseMaterial's index in BuildMaterials and takes the entry at that same
				// index from DestroyMaterials, so the two arrays must line up. If nothing matches,
				// InstanceMaterial keeps its previous value, which may be null.
				for (int i = 0; i < tk2dSpriteCollectionData.BuildMaterials.Length; i++)
				{
					if (tk2dSpriteCollectionData.BuildMaterials[i] == BaseMaterial)
					{
						InstanceMaterial = tk2dSpriteCollectionData.DestroyMaterials[i];
						break;
					}
				}
				if (InstanceMaterial == null && !IsRuntimeMode)
				{
					Debug.LogError("chest0");
				}
			}
			else
			{
				// The copy lets per-font changes leave BaseMaterial alone; DontSave keeps it out
				// of saved scenes and assets.
				InstanceMaterial = UnityEngine.Object.Instantiate(BaseMaterial);
				InstanceMaterial.hideFlags = HideFlags.DontSave;
			}
		}
		else
		{
			// Outside runtime mode no copy is made, and edits to InstanceMaterial change
			// BaseMaterial.
			InstanceMaterial = BaseMaterial;
		}
	}

	public void EnsureCharDictF()
	{
		if (UseCharDictionary && CharDictionary == null)
		{
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			for (int i = 0; i < charDictKeys.Count; i++)
			{
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}

	/// <summary>
	/// Same flattening as SetCharDictA.
	/// </summary>
	public void SetCharDict(Dictionary<int, tk2dFontChar> dict)
	{
		charDictKeys = new List<int>(dict.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; i++)
		{
			charDictValues.Add(dict[charDictKeys[i]]);
		}
	}

	public void EnsureCharDictE()
	{
		if (UseCharDictionary && CharDictionary == null)
		{
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			for (int i = 0; i < charDictKeys.Count; i++)
			{
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}

	private void DestroyMaterialInstanceB()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(InstanceMaterial);
		}
	}

	public void EnsureCharDictG()
	{
		if (UseCharDictionary && CharDictionary == null)
		{
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			for (int i = 0; i < charDictKeys.Count; i++)
			{
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}

	/// <summary>
	/// Uses the same lookup as Supplies, including the fallback to index 1.
	/// </summary>
	public tk2dFontData MessageBox()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string currentPlatform = tk2dSystem.GetPlatformF();
				string text = "msgBox";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == currentPlatform)
					{
						text = LanguageValues[i];
						break;
					}
				}
				if (text.Length == 0)
				{
					text = LanguageValues[1];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text);
			}
			else
			{
				CachedFont = this;
			}
			CachedFont.ResolveMaterialF();
		}
		return CachedFont;
	}

	private void DestroyMaterialInstanceC()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(InstanceMaterial);
		}
	}

	/// <summary>
	/// Drops the references without destroying the material. A non-localized CachedFont points at
	/// this asset, so clearing InstanceMaterial alone is enough to make its next resolver call run
	/// again.
	/// </summary>
	public void ResetPlatformDataA()
	{
		if (UseLocalization && (bool)CachedFont)
		{
			CachedFont = null;
		}
		InstanceMaterial = null;
	}

	private void DestroyMaterialInstanceE()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(InstanceMaterial);
		}
	}

	private void DestroyMaterialInstanceF()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(InstanceMaterial);
		}
	}

	public void SetCharDictB(Dictionary<int, tk2dFontChar> dict)
	{
		charDictKeys = new List<int>(dict.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; i++)
		{
			charDictValues.Add(dict[charDictKeys[i]]);
		}
	}

	/// <summary>
	/// Same lookup as Supplies, with the result passed to ResolveMaterialG.
	/// </summary>
	public tk2dFontData Gold()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string currentPlatform = tk2dSystem.GetPlatformG();
				string text = "gold";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == currentPlatform)
					{
						text = LanguageValues[i];
						break;
					}
				}
				if (text.Length == 0)
				{
					text = LanguageValues[1];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text);
			}
			else
			{
				CachedFont = this;
			}
			CachedFont.ResolveMaterialG();
		}
		return CachedFont;
	}

	private void DestroyMaterialInstanceD()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(InstanceMaterial);
		}
	}

	/// <summary>
	/// Same reset as ResetPlatformDataA.
	/// </summary>
	public void ResetPlatformDataB()
	{
		if (UseLocalization && (bool)CachedFont)
		{
			CachedFont = null;
		}
		InstanceMaterial = null;
	}

	/// <summary>
	/// Same three-way choice as InitMaterialInstanceA, except that it reads the collection through
	/// GetInstanceB.
	/// </summary>
	private void InitMaterialInstanceB()
	{
		if (IsRuntimeMode)
		{
			if ((bool)SpriteCollection)
			{
				tk2dSpriteCollectionData tk2dSpriteCollectionData = SpriteCollection.GetInstanceB();
				for (int i = 0; i < tk2dSpriteCollectionData.BuildMaterials.Length; i++)
				{
					if (tk2dSpriteCollectionData.BuildMaterials[i] == BaseMaterial)
					{
						InstanceMaterial = tk2dSpriteCollectionData.DestroyMaterials[i];
						break;
					}
				}
				if (InstanceMaterial == null && !IsRuntimeMode)
				{
					Debug.LogError("isGlbVal game:main < 3");
				}
			}
			else
			{
				InstanceMaterial = UnityEngine.Object.Instantiate(BaseMaterial);
				// DontSave already contains both DontSaveInBuild and DontSaveInEditor, so these
				// flags equal the ones set in InitMaterialInstanceA.
				InstanceMaterial.hideFlags = HideFlags.DontSave | HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor;
			}
		}
		else
		{
			InstanceMaterial = BaseMaterial;
		}
	}
}
