/*
 * Keeps a font asset's character table and render material ready for drawing. The SaveCharDict
 * methods flatten character entries into the parallel lists charDictKeys and charDictValues. The
 * EnsureCharDict methods rebuild CharDictionary from those lists on demand. The font accessors
 * pick the font to draw with, which is either this one or one loaded by a name looked up for the
 * platform, cache it in CachedFont and have it resolve its InstanceMaterial. The clear methods
 * null that material so the next accessor call resolves again, and the destroy methods free a
 * material this font copied for itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class tk2dFontData : MonoBehaviour
{
	/// <summary>
	/// Replaces both lists, never appending to them. Entries match by index, so charDictValues[i]
	/// holds the entry for charDictKeys[i]. An empty source gives two empty lists.
	/// </summary>
	public void SaveCharDict(Dictionary<int, tk2dFontChar> source)
	{
		this.charDictKeys = new List<int>(source.Keys);
		this.charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < this.charDictKeys.Count; i++)
		{
			this.charDictValues.Add(source[this.charDictKeys[i]]);
		}
	}

	/// <summary>
	/// Sets InstanceMaterial from one of three sources. In runtime mode with a sprite collection,
	/// it searches the resolved collection for BaseMaterial in BuildMaterials and takes the
	/// DestroyMaterials entry at the same index. If nothing matches, InstanceMaterial keeps
	/// whatever it held before. In runtime mode without a collection, it makes a private copy of
	/// BaseMaterial. Otherwise it uses BaseMaterial itself.
	/// </summary>
	private void ResolveGoldMaterial()
	{
		if (this.IsRuntimeMode)
		{
			if (this.SpriteCollection)
			{
				tk2dSpriteCollectionData tk2dSpriteCollectionData = this.SpriteCollection.ResolveInstance();
				// BuildMaterials and DestroyMaterials are read as parallel arrays, so a match at
				// index 2 selects DestroyMaterials[2]. The break keeps the first match if
				// BaseMaterial appears more than once.
				for (int i = 0; i < tk2dSpriteCollectionData.BuildMaterials.Length; i++)
				{
					if (tk2dSpriteCollectionData.BuildMaterials[i] == this.BaseMaterial)
					{
						this.InstanceMaterial = tk2dSpriteCollectionData.DestroyMaterials[i];
						break;
					}
				}
				if (this.InstanceMaterial == null && !this.IsRuntimeMode)
				{
					Debug.LogError("gold");
				}
			}
			else
			{
				// This copy belongs to this font alone. It is the only case that the destroy
				// methods free, since they use the same runtime-and-no-collection test.
				this.InstanceMaterial = UnityEngine.Object.Instantiate<Material>(this.BaseMaterial);
				this.InstanceMaterial.hideFlags = (HideFlags)(-100);
			}
		}
		else
		{
			// Outside runtime mode InstanceMaterial is the same object as BaseMaterial, so any
			// change made through it changes the shared asset.
			this.InstanceMaterial = this.BaseMaterial;
		}
	}

	/// <summary>
	/// Builds CharDictionary only once. Nothing happens when the dictionary already exists or
	/// UseCharDictionary is false. A repeated key overwrites the earlier value instead of throwing,
	/// so the later list entry wins. charDictValues must be at least as long as charDictKeys.
	/// </summary>
	public void EnsureCharDict()
	{
		if (this.UseCharDictionary && this.CharDictionary == null)
		{
			this.CharDictionary = new Dictionary<int, tk2dFontChar>(this.charDictKeys.Count);
			for (int i = 0; i < this.charDictKeys.Count; i++)
			{
				this.CharDictionary[this.charDictKeys[i]] = this.charDictValues[i];
			}
		}
	}

	/// <summary>
	/// Performs the same flattening into index-matched lists as SaveCharDict.
	/// </summary>
	public void SaveCharDictFromOne(Dictionary<int, tk2dFontChar> source)
	{
		this.charDictKeys = new List<int>(source.Keys);
		this.charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < this.charDictKeys.Count; i++)
		{
			this.charDictValues.Add(source[this.charDictKeys[i]]);
		}
	}

	/// <summary>
	/// Follows the same three-way choice as ResolveGoldMaterial, except that the collection
	/// instance comes from ResolveGlyphInstance.
	/// </summary>
	private void ResolvePlotMaterial()
	{
		if (this.IsRuntimeMode)
		{
			if (this.SpriteCollection)
			{
				tk2dSpriteCollectionData tk2dSpriteCollectionData = this.SpriteCollection.ResolveGlyphInstance();
				for (int i = 0; i < tk2dSpriteCollectionData.BuildMaterials.Length; i++)
				{
					if (tk2dSpriteCollectionData.BuildMaterials[i] == this.BaseMaterial)
					{
						this.InstanceMaterial = tk2dSpriteCollectionData.DestroyMaterials[i];
						break;
					}
				}
				if (this.InstanceMaterial == null && !this.IsRuntimeMode)
				{
					Debug.LogError("请选择一个空地");
				}
			}
			else
			{
				this.InstanceMaterial = UnityEngine.Object.Instantiate<Material>(this.BaseMaterial);
				// The complement sets every HideFlags bit except the three named ones on the copy.
				this.InstanceMaterial.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor);
			}
		}
		else
		{
			this.InstanceMaterial = this.BaseMaterial;
		}
	}

	/// <summary>
	/// Drops CachedFont only under localization, because the non-localized accessor path simply
	/// sets it back to this font. The bare CachedFont test uses Unity's bool conversion, which is
	/// false for null or destroyed objects. Nulling InstanceMaterial matters because the accessors
	/// re-resolve whenever the cached font's material is null.
	/// </summary>
	public void ClearCachedFont()
	{
		if (this.UseLocalization && this.CachedFont)
		{
			this.CachedFont = null;
		}
		this.InstanceMaterial = null;
	}

	/// <summary>
	/// Rebuilds CharDictionary from the saved lists exactly as EnsureCharDict does.
	/// </summary>
	public void EnsureCharDictSkipFirst()
	{
		if (this.UseCharDictionary && this.CharDictionary == null)
		{
			this.CharDictionary = new Dictionary<int, tk2dFontChar>(this.charDictKeys.Count);
			for (int i = 0; i < this.charDictKeys.Count; i++)
			{
				this.CharDictionary[this.charDictKeys[i]] = this.charDictValues[i];
			}
		}
	}

	/// <summary>
	/// Uses ResolveInstance, as ResolveGoldMaterial does. VipFont calls this on its chosen font.
	/// </summary>
	private void ResolveFormattedMaterial()
	{
		if (this.IsRuntimeMode)
		{
			if (this.SpriteCollection)
			{
				tk2dSpriteCollectionData tk2dSpriteCollectionData = this.SpriteCollection.ResolveInstance();
				for (int i = 0; i < tk2dSpriteCollectionData.BuildMaterials.Length; i++)
				{
					if (tk2dSpriteCollectionData.BuildMaterials[i] == this.BaseMaterial)
					{
						this.InstanceMaterial = tk2dSpriteCollectionData.DestroyMaterials[i];
						break;
					}
				}
				if (this.InstanceMaterial == null && !this.IsRuntimeMode)
				{
					Debug.LogError("{0}_{1}_{2}");
				}
			}
			else
			{
				this.InstanceMaterial = UnityEngine.Object.Instantiate<Material>(this.BaseMaterial);
				this.InstanceMaterial.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.DontUnloadUnusedAsset);
			}
		}
		else
		{
			this.InstanceMaterial = this.BaseMaterial;
		}
	}

	public void SaveCharDictCopy(Dictionary<int, tk2dFontChar> source)
	{
		this.charDictKeys = new List<int>(source.Keys);
		this.charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < this.charDictKeys.Count; i++)
		{
			this.charDictValues.Add(source[this.charDictKeys[i]]);
		}
	}

	/// <summary>
	/// Destroys InstanceMaterial only when it is the private copy made without a collection,
	/// leaving collection materials and BaseMaterial alone. The field is not reassigned, but
	/// Unity's null comparison treats a destroyed material as null.
	/// </summary>
	private void DestroyOrphanMaterial()
	{
		if (this.IsRuntimeMode && this.SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(this.InstanceMaterial);
		}
	}

	public void SaveCharDictSkipFirst(Dictionary<int, tk2dFontChar> source)
	{
		this.charDictKeys = new List<int>(source.Keys);
		this.charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < this.charDictKeys.Count; i++)
		{
			this.charDictValues.Add(source[this.charDictKeys[i]]);
		}
	}

	/// <summary>
	/// Takes the same path as ResolveGoldMaterial, including the ResolveInstance lookup.
	/// </summary>
	private void ResolveEnemyMaterial()
	{
		if (this.IsRuntimeMode)
		{
			if (this.SpriteCollection)
			{
				tk2dSpriteCollectionData tk2dSpriteCollectionData = this.SpriteCollection.ResolveInstance();
				for (int i = 0; i < tk2dSpriteCollectionData.BuildMaterials.Length; i++)
				{
					if (tk2dSpriteCollectionData.BuildMaterials[i] == this.BaseMaterial)
					{
						this.InstanceMaterial = tk2dSpriteCollectionData.DestroyMaterials[i];
						break;
					}
				}
				if (this.InstanceMaterial == null && !this.IsRuntimeMode)
				{
					Debug.LogError("Enemy");
				}
			}
			else
			{
				this.InstanceMaterial = UnityEngine.Object.Instantiate<Material>(this.BaseMaterial);
				this.InstanceMaterial.hideFlags = (HideFlags)111;
			}
		}
		else
		{
			this.InstanceMaterial = this.BaseMaterial;
		}
	}

	/// <summary>
	/// Returns the font to draw with. It resolves again only when nothing is cached or the cached
	/// font has lost its material. Under localization, the name from tk2dSystem.GetPlatformName is
	/// matched against LookupKeys, and the LanguageValues entry at the same index names the font to
	/// load. Without localization, this font is used.
	/// </summary>
	public tk2dFontData PlatformFont()
	{
		if (this.CachedFont == null || this.CachedFont.InstanceMaterial == null)
		{
			if (this.UseLocalization)
			{
				string text = tk2dSystem.GetPlatformName();
				// This default applies when no key matches. Because it is non-empty, it does not
				// trigger the fallback below.
				string text2 = "-";
				for (int i = 0; i < this.LookupKeys.Length; i++)
				{
					if (this.LookupKeys[i] == text)
					{
						text2 = this.LanguageValues[i];
						break;
					}
				}
				// Only an empty matched value falls back to the first entry. For example, with
				// LookupKeys {"a","b"} and LanguageValues {"x",""}, platform "b" picks "", which
				// then becomes "x". LanguageValues needs at least one entry for this step.
				if (text2.Length == 0)
				{
					text2 = this.LanguageValues[0];
				}
				this.CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text2);
			}
			else
			{
				this.CachedFont = this;
			}
			// Runs material resolution on the chosen font, not on this one, so the chosen font's
			// InstanceMaterial is what the cache test checks next time.
			this.CachedFont.ResolveItemMaterial();
		}
		return this.CachedFont;
	}

	/// <summary>
	/// Has the same guard and effect as DestroyOrphanMaterial.
	/// </summary>
	private void DestroyUnusedMaterial()
	{
		if (this.IsRuntimeMode && this.SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(this.InstanceMaterial);
		}
	}

	/// <summary>
	/// Rebuilds CharDictionary exactly as EnsureCharDict does.
	/// </summary>
	public void EnsureCharDictTail()
	{
		if (this.UseCharDictionary && this.CharDictionary == null)
		{
			this.CharDictionary = new Dictionary<int, tk2dFontChar>(this.charDictKeys.Count);
			for (int i = 0; i < this.charDictKeys.Count; i++)
			{
				this.CharDictionary[this.charDictKeys[i]] = this.charDictValues[i];
			}
		}
	}

	/// <summary>
	/// Has the same effect as ClearCachedFont.
	/// </summary>
	public void ResetCachedFont()
	{
		if (this.UseLocalization && this.CachedFont)
		{
			this.CachedFont = null;
		}
		this.InstanceMaterial = null;
	}

	/// <summary>
	/// Takes the collection instance from ResolveItemInstance. PlatformFont calls this on its
	/// chosen font.
	/// </summary>
	private void ResolveItemMaterial()
	{
		if (this.IsRuntimeMode)
		{
			if (this.SpriteCollection)
			{
				tk2dSpriteCollectionData tk2dSpriteCollectionData = this.SpriteCollection.ResolveItemInstance();
				for (int i = 0; i < tk2dSpriteCollectionData.BuildMaterials.Length; i++)
				{
					if (tk2dSpriteCollectionData.BuildMaterials[i] == this.BaseMaterial)
					{
						this.InstanceMaterial = tk2dSpriteCollectionData.DestroyMaterials[i];
						break;
					}
				}
				if (this.InstanceMaterial == null && !this.IsRuntimeMode)
				{
					Debug.LogError("pfb/items/");
				}
			}
			else
			{
				this.InstanceMaterial = UnityEngine.Object.Instantiate<Material>(this.BaseMaterial);
				this.InstanceMaterial.hideFlags = ~(HideFlags.HideInInspector | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset);
			}
		}
		else
		{
			this.InstanceMaterial = this.BaseMaterial;
		}
	}

	/// <summary>
	/// Selects the font as PlatformFont does, but takes the key from GetCurrentPlatform and calls
	/// ResolveCastMaterial on the chosen font.
	/// </summary>
	public tk2dFontData SecondaryFont()
	{
		if (this.CachedFont == null || this.CachedFont.InstanceMaterial == null)
		{
			if (this.UseLocalization)
			{
				string text = tk2dSystem.GetCurrentPlatform();
				string text2 = "]";
				for (int i = 0; i < this.LookupKeys.Length; i++)
				{
					if (this.LookupKeys[i] == text)
					{
						text2 = this.LanguageValues[i];
						break;
					}
				}
				if (text2.Length == 0)
				{
					text2 = this.LanguageValues[0];
				}
				this.CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text2);
			}
			else
			{
				this.CachedFont = this;
			}
			this.CachedFont.ResolveCastMaterial();
		}
		return this.CachedFont;
	}

	/// <summary>
	/// Selects the font as PlatformFont does, but takes the key from GetPlatformKey and calls
	/// RefreshSourceMaterialFormatted on the chosen font.
	/// </summary>
	public tk2dFontData SelfFont()
	{
		if (this.CachedFont == null || this.CachedFont.InstanceMaterial == null)
		{
			if (this.UseLocalization)
			{
				string text = tk2dSystem.GetPlatformKey();
				string text2 = "isSelf";
				for (int i = 0; i < this.LookupKeys.Length; i++)
				{
					if (this.LookupKeys[i] == text)
					{
						text2 = this.LanguageValues[i];
						break;
					}
				}
				if (text2.Length == 0)
				{
					text2 = this.LanguageValues[0];
				}
				this.CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text2);
			}
			else
			{
				this.CachedFont = this;
			}
			this.CachedFont.RefreshSourceMaterialFormatted();
		}
		return this.CachedFont;
	}

	/// <summary>
	/// Performs the same flattening into index-matched lists as SaveCharDict.
	/// </summary>
	public void SaveCharDictTail(Dictionary<int, tk2dFontChar> source)
	{
		this.charDictKeys = new List<int>(source.Keys);
		this.charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < this.charDictKeys.Count; i++)
		{
			this.charDictValues.Add(source[this.charDictKeys[i]]);
		}
	}

	/// <summary>
	/// Has the same effect as ClearCachedFont.
	/// </summary>
	public void ReleaseCachedFont()
	{
		if (this.UseLocalization && this.CachedFont)
		{
			this.CachedFont = null;
		}
		this.InstanceMaterial = null;
	}

	/// <summary>
	/// Selects the font as PlatformFont does, using the GetPlatformKey lookup, and then calls
	/// ResolveFormattedMaterial on the chosen font.
	/// </summary>
	public tk2dFontData VipFont()
	{
		if (this.CachedFont == null || this.CachedFont.InstanceMaterial == null)
		{
			if (this.UseLocalization)
			{
				string text = tk2dSystem.GetPlatformKey();
				string text2 = "vipReach";
				for (int i = 0; i < this.LookupKeys.Length; i++)
				{
					if (this.LookupKeys[i] == text)
					{
						text2 = this.LanguageValues[i];
						break;
					}
				}
				if (text2.Length == 0)
				{
					text2 = this.LanguageValues[0];
				}
				this.CachedFont = tk2dSystem.GetResourceObject<tk2dFontData>(text2);
			}
			else
			{
				this.CachedFont = this;
			}
			this.CachedFont.ResolveFormattedMaterial();
		}
		return this.CachedFont;
	}

	/// <summary>
	/// Destroys only the private copy, under the same guard as DestroyOrphanMaterial.
	/// </summary>
	private void DestroyLeftoverMaterial()
	{
		if (this.IsRuntimeMode && this.SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(this.InstanceMaterial);
		}
	}

	/// <summary>
	/// Takes the collection instance from ResolveAngleInstance and otherwise follows
	/// ResolveGoldMaterial.
	/// </summary>
	private void ResolveBossMaterial()
	{
		if (this.IsRuntimeMode)
		{
			if (this.SpriteCollection)
			{
				tk2dSpriteCollectionData tk2dSpriteCollectionData = this.SpriteCollection.ResolveAngleInstance();
				for (int i = 0; i < tk2dSpriteCollectionData.BuildMaterials.Length; i++)
				{
					if (tk2dSpriteCollectionData.BuildMaterials[i] == this.BaseMaterial)
					{
						this.InstanceMaterial = tk2dSpriteCollectionData.DestroyMaterials[i];
						break;
					}
				}
				if (this.InstanceMaterial == null && !this.IsRuntimeMode)
				{
					Debug.LogError("boss");
				}
			}
			else
			{
				this.InstanceMaterial = UnityEngine.Object.Instantiate<Material>(this.BaseMaterial);
				this.InstanceMaterial.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor);
			}
		}
		else
		{
			this.InstanceMaterial = this.BaseMaterial;
		}
	}

	/// <summary>
	/// Has the same effect as ClearCachedFont.
	/// </summary>
	public void DropCachedFont()
	{
		if (this.UseLocalization && this.CachedFont)
		{
			this.CachedFont = null;
		}
		this.InstanceMaterial = null;
	}

	/// <summary>
	/// Has the same guard and effect as DestroyOrphanMaterial.
	/// </summary>
	private void DestroyStaleMaterial()
	{
		if (this.IsRuntimeMode && this.SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(this.InstanceMaterial);
		}
	}

	/// <summary>
	/// Has the same guard and effect as DestroyOrphanMaterial.
	/// </summary>
	private void DestroyOrphanMaterial2()
	{
		if (this.IsRuntimeMode && this.SpriteCollection == null)
		{
			UnityEngine.Object.DestroyImmediate(this.InstanceMaterial);
		}
	}
}
