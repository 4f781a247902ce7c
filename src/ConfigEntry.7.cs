/*
 * Loads configuration text either from a Unity resource or from a file on disk, splits the asset
 * or file name into a key, an argument string and a level, and hands these with the text to a
 * row-adding method. FindActiveEntry then searches the shared entriesByKey dictionary of lists for
 * the first entry under a key whose level test passes against GameState and whose Args pass
 * AudioPlayer.IsEnabled. ClearEntries and ResetEntries both empty that dictionary.
 */
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;
public partial class ConfigEntry
{
	/// <summary>
	/// The resource is tried first and the disk path only if no resource loads; if neither exists,
	/// the path is logged and no row is added.
	/// </summary>
	public static void LoadConfig(string path)
	{
		string fileName;
		TextAsset asset = UnityExtensions.LoadResource<TextAsset>(path, "!=", true);
		string text = null;
		if (asset != null)
		{
			text = asset.text;
			fileName = asset.name;
		}
		else
		{
			if (!File.Exists(path))
			{
				Debug.Log(">" + path);
				return;
			}
			text = new StreamReader(path).ReadToEnd();
			fileName = new FileInfo(path).Name;
		}
		// Part 0 of the split name becomes the key, part 1 the args and part 2 the level; ReadOr
		// is given "caster" and -1 as defaults for those positions.
		string[] parts = UnityExtensions.Split2(fileName, 'v');
		string key = parts[0];
		string args = UnityExtensions.ReadOr<string>(parts, 1, "caster");
		// String arrays convert to object[] through array covariance, which lets the int overload
		// of ReadOr read the same parts.
		object[] values = parts;
		int level = UnityExtensions.ReadOr<int>(values, 2, -1);
		AddRow(key, args, level, text);
	}

	public static void ClearEntries()
	{
		entriesByKey.Clear();
	}

	/// <summary>
	/// A null asset is ignored; unlike LoadConfig there is no disk fallback, and the level is read
	/// from index 6 rather than 2.
	/// </summary>
	public static void RegisterAsset(TextAsset asset)
	{
		string text = null;
		if (asset == null)
		{
			return;
		}
		text = asset.text;
		string[] parts = UnityExtensions.Split2(asset.name, '\uFFD0');
		string key = parts[0];
		string args = UnityExtensions.ReadOr<string>(parts, 1, "clear");
		object[] values = parts;
		int level = UnityExtensions.ReadOr<int>(values, 6, -1);
		AddAssetRow(key, args, level, text);
	}

	/// <summary>
	/// Entries are tested in list order and the first match wins; null comes back when the key is
	/// absent or nothing matches.
	/// </summary>
	public static ConfigEntry FindActiveEntry(string ConfigKey)
	{
		List<ConfigEntry> entries;
		entriesByKey.TryGetValue(ConfigKey, out entries);
		if (entries == null)
		{
			return null;
		}
		foreach (ConfigEntry entry in entries)
		{
			bool matches;
			// A level below 1, including the default -1, matches only when IsAt returns -1;
			// otherwise IsAt must reach the level, so a level of 3 matches a result of 4 but not
			// 2.
			if (entry.Level < 1)
			{
				matches = GameState.IsAt(entry.Key) == -1;
			}
			else
			{
				matches = GameState.IsAt(entry.Key) >= entry.Level;
			}
			if (matches && AudioPlayer.IsEnabled(entry.Args, true))
			{
				return entry;
			}
		}
		return null;
	}

	/// <summary>
	/// Same flow as LoadConfig, but with different LoadResource arguments, a different separator,
	/// the level at index 7, and AddItemRow as the target.
	/// </summary>
	public static void LoadItemConfig(string path)
	{
		string fileName;
		TextAsset asset = UnityExtensions.LoadResource<TextAsset>(path, "bigBoss", false);
		string text = null;
		if (asset != null)
		{
			text = asset.text;
			fileName = asset.name;
		}
		else
		{
			if (!File.Exists(path))
			{
				Debug.Log("bt" + path);
				return;
			}
			text = new StreamReader(path).ReadToEnd();
			fileName = new FileInfo(path).Name;
		}
		string[] parts = UnityExtensions.Split2(fileName, '\uFFF5');
		string key = parts[0];
		string args = UnityExtensions.ReadOr<string>(parts, 1, "pfb/items/");
		object[] values = parts;
		int level = UnityExtensions.ReadOr<int>(values, 7, -1);
		AddItemRow(key, args, level, text);
	}

	/// <summary>
	/// Identical to ClearEntries and drops the entries for every key.
	/// </summary>
	public static void ResetEntries()
	{
		entriesByKey.Clear();
	}
}
