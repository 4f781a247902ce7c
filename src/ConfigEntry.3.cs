/*
 * Gathers text entries into the shared static dictionary entriesByKey, which maps a group name to
 * a list of ConfigEntry objects. Each loader reads text from a Unity asset or from a file on disk
 * and splits the source name on a separator character into a key, a group and a level. It then
 * passes these with the text to a row-adding method. The Preload methods load every TextAsset in a
 * Resources folder and hand each one to an apply method. FindFirst then picks the first entry in a
 * group that passes a progress check and an AudioPlayer check. Every Clear method shown empties
 * the whole dictionary, not just one kind of entry.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public partial class ConfigEntry
{
    /// <summary>
    /// Returns true with text and name filled from the asset or the file, or false with both left
    /// null when neither exists. Callers rely on that false to stop before splitting a null name.
    /// </summary>
    private static bool ReadSource(string path, string assetTag, bool assetFlag, string missingMessage, out string text, out string name)
    {
        text = null;
        name = null;
        // The asset lookup comes first, so a file on disk at the same path is read only when no
        // asset is returned.
        TextAsset asset = UnityExtensions.LoadAsset<TextAsset>(path, assetTag, assetFlag);
        if (asset != null)
        {
            text = asset.text;
            name = asset.name;
            return true;
        }
        if (!File.Exists(path))
        {
            // missingMessage is prefixed to the path; callers that pass an empty message log the
            // bare path.
            Debug.Log(missingMessage + path);
            return false;
        }
        StreamReader streamReader = new StreamReader(path);
        text = streamReader.ReadToEnd();
        // The name comes from FileInfo.Name, so it keeps the file extension, while the asset
        // branch uses the TextAsset name.
        name = new FileInfo(path).Name;
        streamReader.Close();
        return true;
    }

    /// <summary>
    /// Returns null when the group has no list or no entry passes both checks. Lists are scanned in
    /// insertion order, so an entry added earlier wins over a later one.
    /// </summary>
    private static ConfigEntry FindFirst(string group, bool inclusive)
    {
        List<ConfigEntry> entries;
        entriesByKey.TryGetValue(group, out entries);
        if (entries == null)
        {
            return null;
        }
        foreach (ConfigEntry entry in entries)
        {
            int progress = GameState.GetProgress(entry.Key);
            // A Level below 1 means the entry applies only while progress for its Key is exactly
            // -1. Otherwise progress must reach Level. For example, Level 3 with progress 2 is
            // skipped and with progress 3 goes on to the next check. Level 0 with progress 5 is
            // skipped.
            if (entry.Level < 1 ? progress != -1 : progress < entry.Level)
            {
                continue;
            }
            // The inclusive flag is passed straight through, which is the only difference between
            // FindEntry and FindEntryInclusive.
            if (AudioPlayer.IsEnabled(entry.Args, inclusive))
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Key is element 0 and group is element 1, with "guide" as the fallback. The level comes from
    /// element 5, with -1 as the fallback, and -1 makes FindFirst demand a progress of -1.
    /// </summary>
    public static void LoadGuideFile(string path)
    {
        string text;
        string name;
        if (!ReadSource(path, "", false, "目标条件不匹配", out text, out name))
        {
            return;
        }
        string[] parts = UnityExtensions.Split2(name, '\uFF85');
        string key = parts[0];
        string group = UnityExtensions.ReadOr<string>(parts, 1, "guide");
        // The string array is reused as object[] through array covariance so it can be read with
        // ReadOr<int>.
        object[] values = parts;
        int level = UnityExtensions.ReadOr<int>(values, 5, -1);
        AddGuideRow(key, group, level, text);
    }

    /// <summary>
    /// Clears entries of every group, not only guide rows.
    /// </summary>
    public static void ClearGuideCache()
    {
        entriesByKey.Clear();
    }

    /// <summary>
    /// Each asset is applied in the order Resources.LoadAll returns them, then the asset count is
    /// logged.
    /// </summary>
    public static void PreloadResourceAssets(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        foreach (TextAsset asset in assets)
        {
            ApplyResourceAsset(asset);
        }
        UnityExtensions.LogColor(string.Format("objKill", assets.Length), default(Color), "Mouse ScrollWheel");
    }

    public static void LoadMainlineFile(string path)
    {
        string text;
        string name;
        // Unlike the guide loader, this passes true as the asset flag and an empty missing-file
        // message.
        if (!ReadSource(path, "主线·", true, "", out text, out name))
        {
            return;
        }
        string[] parts = UnityExtensions.Split2(name, '\uFFC6');
        string key = parts[0];
        string group = UnityExtensions.ReadOr<string>(parts, 1, " repeat");
        object[] values = parts;
        int level = UnityExtensions.ReadOr<int>(values, 2, -1);
        AddRow(key, group, level, text);
    }

    public static void ClearMainlineCache()
    {
        entriesByKey.Clear();
    }

    public static void ParseGetItemAsset(TextAsset asset)
    {
        if (asset == null)
        {
            return;
        }
        string text = asset.text;
        // Group and level are both read from element 1, so the same part of the name serves as
        // both.
        string[] parts = UnityExtensions.Split2(asset.name, 'd');
        string key = parts[0];
        string group = UnityExtensions.ReadOr<string>(parts, 1, "getItem");
        object[] values = parts;
        int level = UnityExtensions.ReadOr<int>(values, 1, -1);
        AddItemRow(key, group, level, text);
    }

    public static void ClearGetItemCache()
    {
        entriesByKey.Clear();
    }

    public static void ParseAlphaAsset(TextAsset asset)
    {
        if (asset == null)
        {
            return;
        }
        string text = asset.text;
        string[] parts = UnityExtensions.Split2(asset.name, '\uFFFB');
        string key = parts[0];
        // Group is read from element 0, the same element used as the key, so the fallback only
        // matters if that read fails.
        string group = UnityExtensions.ReadOr<string>(parts, 0, "_Alpha");
        object[] values = parts;
        int level = UnityExtensions.ReadOr<int>(values, 2, -1);
        AddItemRow(key, group, level, text);
    }

    public static void PreloadLanguageAssets(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        for (int i = 0; i < assets.Length; i++)
        {
            ApplyLanguageAsset(assets[i]);
        }
        UnityExtensions.LogColor(string.Format("langRegion", assets.Length), default(Color), "_audio");
    }

    public static void ClearLanguageCache()
    {
        entriesByKey.Clear();
    }

    public static void ClearSpriteCache()
    {
        entriesByKey.Clear();
    }

    public static void PreloadDecorationAssets(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        for (int i = 0; i < assets.Length; i++)
        {
            ApplyAsset(assets[i]);
        }
        UnityExtensions.LogColor(string.Format("Dec", assets.Length), default(Color), "contains");
    }

    /// <summary>
    /// Builds one entry from the first row of a loaded object table rather than from text, and
    /// appends it to the group's list.
    /// </summary>
    public static void AddTableRow(string key, string group, int level, string suffix)
    {
        object[][] table = ResourceLoader.LoadAsset<object[][]>("langRegion" + suffix + "tr", false);
        List<ConfigEntry> entries;
        entriesByKey.TryGetValue(group, out entries);
        if (entries == null)
        {
            // A missing group gets a new list, pre-sized to 96, that is stored before the entry is
            // added.
            entries = new List<ConfigEntry>(96);
            entriesByKey[group] = entries;
        }
        ConfigEntry entry = new ConfigEntry();
        entry.Key = key;
        entry.Level = level;
        entry.Args = new string[table[0].Length];
        // The loop starts at 1, so Args[0] stays null. Cells that are not strings also become null
        // through the as cast.
        for (int i = 1; i < table[0].Length; i++)
        {
            entry.Args[i] = table[0][i] as string;
        }
        // Extras holds the table's first row array itself, alongside the string copies in Args.
        entry.Extras = table[0];
        entries.Add(entry);
    }

    public static void PreloadBowIcons(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        for (int i = 0; i < assets.Length; i++)
        {
            LoadPlayerData(assets[i]);
        }
        UnityExtensions.LogColor(string.Format("ic/Bow_eq_icon_nb", assets.Length), default(Color), "reach");
    }

    public static void LoadHintFrame(string path)
    {
        string text;
        string name;
        if (!ReadSource(path, "", false, "hintFrame", out text, out name))
        {
            return;
        }
        // The group falls back to an empty string here, and the level is read from element 1, the
        // same element as the group.
        string[] parts = UnityExtensions.Split2(name, 'S');
        string key = parts[0];
        string group = UnityExtensions.ReadOr<string>(parts, 1, "");
        object[] values = parts;
        int level = UnityExtensions.ReadOr<int>(values, 1, -1);
        AddGuideRow(key, group, level, text);
    }

    /// <summary>
    /// Non-inclusive lookup. Returns null when nothing in the group qualifies.
    /// </summary>
    public static ConfigEntry FindEntry(string group)
    {
        return FindFirst(group, false);
    }

    public static void PreloadMaterialAssets(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        for (int i = 0; i < assets.Length; i++)
        {
            ApplyMaterialAsset(assets[i]);
        }
        UnityExtensions.LogColor(string.Format("", assets.Length), default(Color), "_m");
    }

    public static void ClearMaterialCache()
    {
        entriesByKey.Clear();
    }

    public static void ClearHintCache()
    {
        entriesByKey.Clear();
    }

    public static void ClearObjectCache()
    {
        entriesByKey.Clear();
    }

    public static void LoadObjectHintFile(string path)
    {
        string text;
        string name;
        if (!ReadSource(path, "Ⅶ", false, "objHint", out text, out name))
        {
            return;
        }
        string[] parts = UnityExtensions.Split2(name, '\uFFBA');
        // Key and group are swapped compared with most loaders: key is element 1 and group is
        // element 0. Reading parts[1] directly requires Split2 to return at least two elements.
        string key = parts[1];
        string group = UnityExtensions.ReadOr<string>(parts, 0, "audio/snd/");
        object[] values = parts;
        int level = UnityExtensions.ReadOr<int>(values, 6, -1);
        AddHintRow(key, group, level, text);
    }

    public static ConfigEntry FindEntryInclusive(string group)
    {
        return FindFirst(group, true);
    }

    public static void LoadRandomFile(string path)
    {
        string text;
        string name;
        // Like the mainline loader, this passes true as the asset flag. The row is added through
        // AddRandomRow.
        if (!ReadSource(path, "any", true, "【", out text, out name))
        {
            return;
        }
        string[] parts = UnityExtensions.Split2(name, '\uFF96');
        string key = parts[0];
        string group = UnityExtensions.ReadOr<string>(parts, 1, "rand");
        object[] values = parts;
        int level = UnityExtensions.ReadOr<int>(values, 4, -1);
        AddRandomRow(key, group, level, text);
    }

    public static void LoadAllFile(string path)
    {
        string text;
        string name;
        if (!ReadSource(path, "", false, "no file : ", out text, out name))
        {
            return;
        }
        // Splits on '#', with "all" as the fallback group and element 2 as the level.
        string[] parts = UnityExtensions.Split2(name, '#');
        string key = parts[0];
        string group = UnityExtensions.ReadOr<string>(parts, 1, "all");
        object[] values = parts;
        int level = UnityExtensions.ReadOr<int>(values, 2, -1);
        AddEntry(key, group, level, text);
    }

    public static void LoadNormalSpeedFile(string path)
    {
        string text;
        string name;
        if (!ReadSource(path, "Normal Speed", false, "", out text, out name))
        {
            return;
        }
        string[] parts = UnityExtensions.Split2(name, '\uFF91');
        // As in the object-hint loader, key is element 1 and group is element 0, so the name must
        // yield at least two parts.
        string key = parts[1];
        string group = UnityExtensions.ReadOr<string>(parts, 0, "\r");
        object[] values = parts;
        int level = UnityExtensions.ReadOr<int>(values, 4, -1);
        AddCardRow(key, group, level, text);
    }

    /// <summary>
    /// Empties the whole shared dictionary, including entries added by the other loaders.
    /// </summary>
    public static void ClearNormalSpeedCache()
    {
        entriesByKey.Clear();
    }
}
