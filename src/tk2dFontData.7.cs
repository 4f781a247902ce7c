/*
 * Resolves which font data to use and rebuilds a character dictionary from two parallel serialized
 * lists. With localization on, the font comes from a resource matched to the current platform
 * string; otherwise it is this object. The result is cached until ResetPlatformData clears it.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class tk2dFontData : MonoBehaviour
{
	public void BuildCharDictionary()
	{
		if (UseCharDictionary && CharDictionary == null)
		{
			CharDictionary = new Dictionary<int, tk2dFontChar>(charDictKeys.Count);
			for (int i = 0; i < charDictKeys.Count; i++)
			{
				// Keys and values are paired by index, so both lists need equal length; a
				// duplicate key keeps the later value.
				CharDictionary[charDictKeys[i]] = charDictValues[i];
			}
		}
	}

	public void SetDictionary(Dictionary<int, tk2dFontChar> dictionary)
	{
		charDictKeys = new List<int>(dictionary.Keys);
		charDictValues = new List<tk2dFontChar>();
		for (int i = 0; i < charDictKeys.Count; i++)
		{
			charDictValues.Add(dictionary[charDictKeys[i]]);
		}
	}

	public void ResetPlatformData()
	{
		if (UseLocalization && (bool)CachedFont)
		{
			CachedFont = null;
		}
		InstanceMaterial = null;
	}

	[SpecialName]
	public tk2dFontData Instance()
	{
		// Also re-resolves after ResetPlatformData cleared the instance material.
		if (CachedFont == null || CachedFont.InstanceMaterial == null)
		{
			if (UseLocalization)
			{
				string characterSet = tk2dSystem.GetCurrentPlatform();
				string text = "";
				for (int i = 0; i < LookupKeys.Length; i++)
				{
					if (LookupKeys[i] == characterSet)
					{
						text = LanguageValues[i];
						break;
					}
				}
				// With no match, the first entry is used, so LanguageValues must not be empty.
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
			CachedFont.ApplyRandMaterial();
		}
		return CachedFont;
	}
}
