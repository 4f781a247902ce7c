/*
 * Resolves which font asset to use, prepares its material and converts its character table between
 * serialized lists and a runtime dictionary. Shared state ties the members together: each font
 * getter reuses CachedFont unless it is null or its InstanceMaterial is null, and the reset
 * methods clear both so the next getter call resolves again. Material resolvers set
 * InstanceMaterial in one of three ways: the collection's matching material, an owned clone, or
 * BaseMaterial directly. Only the clone case is destroyed again. The list writers fill
 * charDictKeys and charDictValues as aligned pairs, and the map builders turn those pairs into
 * CharDictionary once.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class tk2dFontData : MonoBehaviour
{
	/// <summary>
	/// Drops the cached font only under localization, because otherwise CachedFont is this object.
	/// Nulling InstanceMaterial forces the next font getter to resolve and prepare the material
	/// again.
	/// </summary>
	public void Init()
	{
		// Unity's implicit bool check is false for both null and destroyed objects.
		if (UseLocalization && CachedFont)
		{
			CachedFont = null;
		}
		InstanceMaterial = null;
	}

	private void ResolveInstanceMaterial()
	{
		if (IsRuntimeMode)
		{
			if (SpriteCollection)
			{
				// BuildMaterials and DestroyMaterials are read as parallel arrays: the index where
				// the base material matches picks the material to use. If nothing matches,
				// InstanceMaterial keeps its previous value.
				tk2dSpriteCollectionData component = SpriteCollection.Instance;
				for (int i = 0; i < component.BuildMaterials.Length; i++)
				{
					if (component.BuildMaterials[i] == BaseMaterial)
					{
						InstanceMaterial = component.DestroyMaterials[i];
						break;
					}
				}
				if (InstanceMaterial == null && !IsRuntimeMode)
				{
					Debug.LogError("vipReach");
				}
			}
			else
			{
				// Without a collection, the font gets its own copy, which the destroy methods
				// below remove later.
				InstanceMaterial = Object.Instantiate(BaseMaterial);
				InstanceMaterial.hideFlags = (HideFlags)(-107);
			}
		}
		else
		{
			// Outside runtime mode, the shared base material is used as is, so nothing is copied
			// and nothing is destroyed.
			InstanceMaterial = BaseMaterial;
		}
	}

	/// <summary>
	/// Builds the map only once, while CharDictionary is still null. The two lists must be the same
	/// length because entries are paired by index. For keys [65, 66] and values [a, b], the result
	/// is {65: a, 66: b}. A repeated key keeps its last value, since the indexer overwrites.
	/// </summary>
	public void BuildCharMap()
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
	/// Replaces both lists with new ones. Keys follow the dictionary's enumeration order, and each
	/// value is fetched by its key, so index i of each list stays paired.
	/// </summary>
	public void FlushDictionary(Dictionary<int, tk2dFontChar> dict)
	{
		charDictKeys = new List<int>(dict.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; i++)
		{
			charDictValues.Add(dict[charDictKeys[i]]);
		}
	}

	/// <summary>
	/// Destroys only the cloned material: the runtime case with no collection. Materials taken from
	/// a collection are left alone.
	/// </summary>
	private void DestroyInstanceMaterial2()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			Object.DestroyImmediate(InstanceMaterial);
		}
	}

	public tk2dFontData GoldFont()
	{
		// A cleared InstanceMaterial also triggers a reload, so resetting the material is enough
		// to force a new lookup.
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string text = tk2dSystem.GetPlatformName();
				string text2 = "gold";
				// Searches LookupKeys for the platform name and takes LanguageValues at the same
				// index. If there is no match, the literal default name is used.
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == text)
					{
						text2 = LanguageValues[i];
						break;
					}
				}
				// An empty entry falls back to the first value. With keys ["p1", "p2"], values
				// ["x", ""] and platform "p2", the name becomes "x".
				if (text2.Length == 0)
				{
					text2 = LanguageValues[0];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text2);
			}
			else
			{
				CachedFont = this;
			}
			// The material is prepared on the resolved font, which may be a different object from
			// this one.
			CachedFont.InitializeMaterial();
		}
		return CachedFont;
	}

	private void DestroyInstanceMaterial()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			Object.DestroyImmediate(InstanceMaterial);
		}
	}

	/// <summary>
	/// Follows the same lookup as GoldFont, but uses the active platform, falls back to
	/// LanguageValues[1] and prepares the material with PrepareMaterial.
	/// </summary>
	public tk2dFontData MonRangeFont()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string text = tk2dSystem.GetActivePlatform();
				string text2 = "mon_range";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == text)
					{
						text2 = LanguageValues[i];
						break;
					}
				}
				if (text2.Length == 0)
				{
					text2 = LanguageValues[1];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text2);
			}
			else
			{
				CachedFont = this;
			}
			CachedFont.PrepareMaterial();
		}
		return CachedFont;
	}

	/// <summary>
	/// Performs the same reset as Init.
	/// </summary>
	public void ClearInstance()
	{
		if (UseLocalization && CachedFont)
		{
			CachedFont = null;
		}
		InstanceMaterial = null;
	}

	/// <summary>
	/// Writes the same paired key and value lists as FlushDictionary.
	/// </summary>
	public void StoreCharLists(Dictionary<int, tk2dFontChar> dict)
	{
		charDictKeys = new List<int>(dict.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; i++)
		{
			charDictValues.Add(dict[charDictKeys[i]]);
		}
	}

	/// <summary>
	/// Follows the same cached lookup, falling back to LanguageValues[0], then calls
	/// UpdateMaterialFromCollection on the result.
	/// </summary>
	public tk2dFontData DungeonFont()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string text = tk2dSystem.GetActivePlatform();
				string text2 = "前往地城";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == text)
					{
						text2 = LanguageValues[i];
						break;
					}
				}
				if (text2.Length == 0)
				{
					text2 = LanguageValues[0];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text2);
			}
			else
			{
				CachedFont = this;
			}
			CachedFont.UpdateMaterialFromCollection();
		}
		return CachedFont;
	}

	/// <summary>
	/// Matches the collection material by index like ResolveInstanceMaterial, but obtains the
	/// collection through GetInstance().
	/// </summary>
	private void ResolveSpriteMaterial()
	{
		if (IsRuntimeMode)
		{
			if (SpriteCollection)
			{
				tk2dSpriteCollectionData component = SpriteCollection.GetInstance();
				for (int i = 0; i < component.BuildMaterials.Length; i++)
				{
					if (component.BuildMaterials[i] == BaseMaterial)
					{
						InstanceMaterial = component.DestroyMaterials[i];
						break;
					}
				}
				if (InstanceMaterial == null && !IsRuntimeMode)
				{
					Debug.LogError("cast");
				}
			}
			else
			{
				InstanceMaterial = Object.Instantiate(BaseMaterial);
				// HideInHierarchy keeps the cloned material out of the hierarchy view.
				InstanceMaterial.hideFlags = HideFlags.HideInHierarchy;
			}
		}
		else
		{
			InstanceMaterial = BaseMaterial;
		}
	}

	/// <summary>
	/// Destroys the owned clone under the same condition as DestroyInstanceMaterial2.
	/// </summary>
	private void ReleaseMissingMaterial()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			Object.DestroyImmediate(InstanceMaterial);
		}
	}

	private void DestroyUnlinkedMaterial()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			Object.DestroyImmediate(InstanceMaterial);
		}
	}

	/// <summary>
	/// Also rewrites the serialized pairs from a dictionary, with keys in enumeration order.
	/// </summary>
	public void SetDictionary(Dictionary<int, tk2dFontChar> dict)
	{
		charDictKeys = new List<int>(dict.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; i++)
		{
			charDictValues.Add(dict[charDictKeys[i]]);
		}
	}

	/// <summary>
	/// Builds the map only while CharDictionary is null, pairing the two lists by index.
	/// </summary>
	public void RebuildCharMap()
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
	/// Resolves the collection through its Instance property, then picks the material by matching
	/// index.
	/// </summary>
	private void ResolveMaterialFallback()
	{
		if (IsRuntimeMode)
		{
			if (SpriteCollection)
			{
				tk2dSpriteCollectionData component = SpriteCollection.Instance;
				for (int i = 0; i < component.BuildMaterials.Length; i++)
				{
					if (component.BuildMaterials[i] == BaseMaterial)
					{
						InstanceMaterial = component.DestroyMaterials[i];
						break;
					}
				}
				if (InstanceMaterial == null && !IsRuntimeMode)
				{
					Debug.LogError("x{0}");
				}
			}
			else
			{
				InstanceMaterial = Object.Instantiate(BaseMaterial);
				InstanceMaterial.hideFlags = HideFlags.HideInHierarchy;
			}
		}
		else
		{
			InstanceMaterial = BaseMaterial;
		}
	}

	/// <summary>
	/// Unity calls this when the object is destroyed, so a cloned material is freed together with
	/// its font.
	/// </summary>
	private void OnDestroy()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			Object.DestroyImmediate(InstanceMaterial);
		}
	}

	/// <summary>
	/// Uses ResolveInstance() to reach the collection before the index match.
	/// </summary>
	private void ResolveCureMaterial()
	{
		if (IsRuntimeMode)
		{
			if (SpriteCollection)
			{
				tk2dSpriteCollectionData component = SpriteCollection.ResolveInstance();
				for (int i = 0; i < component.BuildMaterials.Length; i++)
				{
					if (component.BuildMaterials[i] == BaseMaterial)
					{
						InstanceMaterial = component.DestroyMaterials[i];
						break;
					}
				}
				if (InstanceMaterial == null && !IsRuntimeMode)
				{
					Debug.LogError("Got cure");
				}
			}
			else
			{
				InstanceMaterial = Object.Instantiate(BaseMaterial);
				InstanceMaterial.hideFlags = (HideFlags)111;
			}
		}
		else
		{
			InstanceMaterial = BaseMaterial;
		}
	}

	/// <summary>
	/// Same one-time build as BuildCharMap: nothing happens once CharDictionary exists or
	/// UseCharDictionary is off.
	/// </summary>
	public void RefreshCharMap()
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
	/// Reaches the collection through ResolveInstance(); its no-collection branch instantiates its
	/// own clone.
	/// </summary>
	private void ResolveCastMaterial()
	{
		if (IsRuntimeMode)
		{
			if (SpriteCollection)
			{
				tk2dSpriteCollectionData component = SpriteCollection.ResolveInstance();
				for (int i = 0; i < component.BuildMaterials.Length; i++)
				{
					if (component.BuildMaterials[i] == BaseMaterial)
					{
						InstanceMaterial = component.DestroyMaterials[i];
						break;
					}
				}
				if (InstanceMaterial == null && !IsRuntimeMode)
				{
					Debug.LogError("cast");
				}
			}
			else
			{
				InstanceMaterial = Object.Instantiate(BaseMaterial);
				InstanceMaterial.hideFlags = (HideFlags)123;
			}
		}
		else
		{
			InstanceMaterial = BaseMaterial;
		}
	}

	/// <summary>
	/// Clears the cache so the next getter call performs a full lookup again.
	/// </summary>
	public void ResetInstanceReferences()
	{
		if (UseLocalization && CachedFont)
		{
			CachedFont = null;
		}
		InstanceMaterial = null;
	}

	/// <summary>
	/// Uses GetCurrentPlatform for the lookup and SetupMaterial for preparation, with the fallback
	/// at index 0.
	/// </summary>
	public tk2dFontData SupplyFont()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string text = tk2dSystem.GetCurrentPlatform();
				string text2 = "supply";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == text)
					{
						text2 = LanguageValues[i];
						break;
					}
				}
				if (text2.Length == 0)
				{
					text2 = LanguageValues[0];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text2);
			}
			else
			{
				CachedFont = this;
			}
			CachedFont.SetupMaterial();
		}
		return CachedFont;
	}

	/// <summary>
	/// Rebuilds the aligned key and value lists from the dictionary.
	/// </summary>
	public void SetCharLists(Dictionary<int, tk2dFontChar> dict)
	{
		charDictKeys = new List<int>(dict.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; i++)
		{
			charDictValues.Add(dict[charDictKeys[i]]);
		}
	}

	/// <summary>
	/// The clone is destroyed only in runtime mode and only when no collection supplied the
	/// material.
	/// </summary>
	private void DestroyOrphanMaterial()
	{
		if (IsRuntimeMode && SpriteCollection == null)
		{
			Object.DestroyImmediate(InstanceMaterial);
		}
	}

	public tk2dFontData NewlineFont()
	{
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string text = tk2dSystem.GetActivePlatform();
				// The literal is a backslash followed by n (two characters), not a newline.
				string text2 = "\\n";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == text)
					{
						text2 = LanguageValues[i];
						break;
					}
				}
				if (text2.Length == 0)
				{
					text2 = LanguageValues[0];
				}
				CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text2);
			}
			else
			{
				CachedFont = this;
			}
			// LoadMaterial runs on whichever font was resolved, before that font is returned and
			// cached.
			CachedFont.LoadMaterial();
		}
		return CachedFont;
	}
}
