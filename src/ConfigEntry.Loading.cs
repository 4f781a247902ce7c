/*
 * Builds a static table of ConfigEntry objects from text assets or disk files and picks one entry
 * per group on request. Each loader splits the asset or file name into a key, a group and a level,
 * then passes these with the text to AddEntry. AddEntry parses the text into an argument row and
 * an extras row and appends the entry to the group's list in entriesByKey. The FindEntry variants
 * scan that list in load order and return the first entry whose level check against
 * GameState.DaysSinceEvent passes and whose Args pass AudioPlayer.CheckCmds. Clear and Reset empty
 * the table, so lookups return null until something is loaded again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public partial class ConfigEntry
{
    public static void LoadEntryAsset(TextAsset asset)
    {
        string text = null;
        // A null asset adds nothing and does not throw; parts[0] below assumes the split yields at
        // least one element.
        if (asset == null)
        {
            return;
        }
        text = asset.text;
        string[] parts = UnityExtensions.SplitTrimmed(asset.name, 'E');
        string key = parts[0];
        string group = UnityExtensions.ReadOr<string>(parts, 1, "Rotate Camera");
        // The level is read from the third part, after the key and group. The -1 fallback makes the entry
        // apply only while progress for its key is -1.
        int level = UnityExtensions.ReadOr<int>(parts, 2, -1);
        // Entries are filed by group, not by key, so assets that differ only in key end up in the
        // same list.
        AddEntry(key, group, level, text);
    }

    /// <summary>
    /// Level uses a threshold of 1 here, where the other Find methods use 0. An entry with Level 0
    /// therefore needs DaysSinceEvent == -1 here, but DaysSinceEvent &gt;= 0 in the others. With
    /// Level 3 and DaysSinceEvent 2, the entry is skipped; with DaysSinceEvent 3, it is kept.
    /// </summary>
    public static ConfigEntry FindEntry(string group)
    {
        List<ConfigEntry> entries;
        entriesByKey.TryGetValue(group, out entries);
        // An unknown group returns null, not an empty result.
        if (entries == null)
        {
            return null;
        }
        foreach (ConfigEntry entry in entries)
        {
            if (entry.Level < 1)
            {
                if (GameState.DaysSinceEvent(entry.Key) != -1) continue;
            }
            else if (GameState.DaysSinceEvent(entry.Key) < entry.Level)
            {
                continue;
            }

            // The level check runs first, so CheckCmds is only called for entries that pass it.
            // The first entry that passes both wins, so earlier loads take priority.
            if (AudioPlayer.CheckCmds(entry.Args, false))
            {
                return entry;
            }
        }
        return null;
    }

    public static void LoadDirectory(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        foreach (TextAsset asset in assets)
        {
            // Each asset found under the folder is handed to ApplyAsset, and the count is logged
            // afterwards.
            ApplyAsset(asset);
        }
        UnityExtensions.Log(string.Format("self", assets.Length), default(Color), "lv");
    }

    /// <summary>
    /// Same scan as FindEntryLoose, except that CheckCmds receives true instead of false.
    /// </summary>
    public static ConfigEntry FindEntryStrict(string group)
    {
        List<ConfigEntry> entries;
        entriesByKey.TryGetValue(group, out entries);
        if (entries == null)
        {
            return null;
        }
        foreach (ConfigEntry entry in entries)
        {
            // A negative level means the entry applies only while DaysSinceEvent for its key is
            // -1. Otherwise the day count must have reached the level.
            if (entry.Level < 0)
            {
                if (GameState.DaysSinceEvent(entry.Key) != -1) continue;
            }
            else if (GameState.DaysSinceEvent(entry.Key) < entry.Level)
            {
                continue;
            }

            if (AudioPlayer.CheckCmds(entry.Args, true))
            {
                return entry;
            }
        }
        return null;
    }

    public static void LoadCardDirectory(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        foreach (TextAsset asset in assets)
        {
            ApplyAsset(asset);
        }
        UnityExtensions.Log(string.Format("\n\n", assets.Length), default(Color), "0001");
    }

    /// <summary>
    /// Only forwards the key to GameState.MarkEvent; the table is not touched.
    /// </summary>
    public static void MarkEventKey(string key)
    {
        GameState.MarkEvent(key);
    }

    public static void LoadEventDirectory(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        foreach (TextAsset asset in assets)
        {
            ApplyAsset(asset);
        }
        UnityExtensions.Log(string.Format("{0} evt loaded", assets.Length), default(Color), "");
    }

    public static void LoadEventFile(string path)
    {
        string name;
        // The resource lookup comes first. The plain file path is only tried when no TextAsset is
        // returned.
        TextAsset asset = UnityExtensions.LoadResource<TextAsset>(path, "x2", true);
        string text = null;
        if (asset != null)
        {
            text = asset.text;
            name = asset.name;
        }
        else
        {
            // When neither source exists, the path is logged and nothing is added.
            if (!File.Exists(path))
            {
                Debug.Log("/quest" + path);
                return;
            }
            text = File.ReadAllText(path);
            // FileInfo.Name keeps the file extension, unlike a TextAsset name, so the extension
            // stays attached to the last part produced by the split.
            name = new FileInfo(path).Name;
        }

        string[] nameArray = UnityExtensions.SplitTrimmed(name, 'f');
        string id = nameArray[0];

        string param = UnityExtensions.ReadOr<string>(nameArray, 1, "_r");
        // The third part is read as the level, with -1 as the fallback.
        int floatTime = UnityExtensions.ReadOr<int>(nameArray, 2, -1);

        AddEntry(id, param, floatTime, text);
    }

    public static void Clear()
    {
        // After this, every Find method returns null until entries are loaded again.
        entriesByKey.Clear();
    }

    public static void LoadAlphaDirectory(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        foreach (TextAsset asset in assets)
        {
            ApplyAsset(asset);
        }
        UnityExtensions.Log(string.Format("none", assets.Length), default(Color), "{0}{1}");
    }

    /// <summary>
    /// The text is wrapped in brackets and parsed as an array of arrays. It must hold at least two
    /// comma-separated arrays, for example ["a","b"],[1,2], so that rows[0] and rows[1] exist.
    /// Entries with the same key are not merged, so a repeated load adds a second entry behind the
    /// first.
    /// </summary>
    public static void AddEntry(string key, string group, int level, string json)
    {
        object[][] rows = ResourceLoader.FromJson<object[][]>("[" + json + "]", false);
        List<ConfigEntry> entries;
        entriesByKey.TryGetValue(group, out entries);
        if (entries == null)
        {
            // A new group's list is created once and stored, so later entries for that group
            // append to the same list.
            entries = new List<ConfigEntry>(64);
            entriesByKey[group] = entries;
        }
        ConfigEntry entry = new ConfigEntry();
        entry.Key = key;
        entry.Level = level;
        entry.Args = new string[rows[0].Length];
        for (int i = 0; i < rows[0].Length; i++)
        {
            // Elements of the first row that are not strings become null through the as cast.
            entry.Args[i] = rows[0][i] as string;
        }
        // The second row is stored as parsed and is not converted.
        entry.Extras = rows[1];
        entries.Add(entry);
    }

    public static void LoadDirectoryDiffs(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        foreach (TextAsset asset in assets)
        {
            ApplyAsset(asset);
        }
        UnityExtensions.Log(string.Format("0.25%25, 0.5%50, 1%25", assets.Length), default(Color), "");
    }

    /// <summary>
    /// Like MarkEventKey, this only passes the key to GameState.MarkEvent and reads nothing.
    /// </summary>
    public static void ReadJsonFile(string key)
    {
        GameState.MarkEvent(key);
    }

    /// <summary>
    /// Same filter as FindEntryStrict, but CheckCmds receives false.
    /// </summary>
    public static ConfigEntry FindEntryLoose(string group)
    {
        List<ConfigEntry> entries;
        entriesByKey.TryGetValue(group, out entries);
        if (entries == null)
        {
            return null;
        }
        foreach (ConfigEntry entry in entries)
        {
            if (entry.Level < 0)
            {
                if (GameState.DaysSinceEvent(entry.Key) != -1) continue;
            }
            else if (GameState.DaysSinceEvent(entry.Key) < entry.Level)
            {
                continue;
            }

            if (AudioPlayer.CheckCmds(entry.Args, false))
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Only marks the event key through GameState.MarkEvent.
    /// </summary>
    public static void ReadTextFile(string key)
    {
        GameState.MarkEvent(key);
    }

    /// <summary>
    /// Same body as FindEntryLoose: Level below 0 needs DaysSinceEvent == -1, and CheckCmds
    /// receives false.
    /// </summary>
    public static ConfigEntry FindEntryFallback(string group)
    {
        List<ConfigEntry> entries;
        entriesByKey.TryGetValue(group, out entries);
        if (entries == null)
        {
            return null;
        }
        foreach (ConfigEntry entry in entries)
        {
            if (entry.Level < 0)
            {
                if (GameState.DaysSinceEvent(entry.Key) != -1) continue;
            }
            else if (GameState.DaysSinceEvent(entry.Key) < entry.Level)
            {
                continue;
            }

            if (AudioPlayer.CheckCmds(entry.Args, false))
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Same asset-then-file lookup as LoadEventFile.
    /// </summary>
    public static void LoadReachFile(string path)
    {
        string name;
        TextAsset asset = UnityExtensions.LoadResource<TextAsset>(path, "vipReach", true);
        string text = null;
        if (asset != null)
        {
            text = asset.text;
            name = asset.name;
        }
        else
        {
            if (!File.Exists(path))
            {
                Debug.Log("vals" + path);
                return;
            }
            text = File.ReadAllText(path);
            name = new FileInfo(path).Name;
        }

        string[] nameArray = UnityExtensions.SplitTrimmed(name, '\uFFB8');
        string id = nameArray[0];

        string param = UnityExtensions.ReadOr<string>(nameArray, 1, "elite");
        // The level is taken from the fifth part. Parts 2 and 3 are split off but not read.
        int level = UnityExtensions.ReadOr<int>(nameArray, 4, -1);

        AddEntry(id, param, level, text);
    }

    public static void LoadWallDirectory(string folder)
    {
        TextAsset[] assets = Resources.LoadAll<TextAsset>(folder);
        // An index loop with the same effect as the foreach loops in the other directory loaders.
        for (int i = 0; i < assets.Length; i++)
        {
            ApplyAsset(assets[i]);
        }
        UnityExtensions.Log(string.Format("isSelf", assets.Length), default(Color), "vipReach");
    }

    public static void LoadMissFile(string path)
    {
        string name;
        TextAsset asset = UnityExtensions.LoadResource<TextAsset>(path, "miss", true);
        string text = null;
        if (asset != null)
        {
            text = asset.text;
            name = asset.name;
        }
        else
        {
            if (!File.Exists(path))
            {
                Debug.Log("ic/Effect_eq_icon_nb" + path);
                return;
            }
            text = File.ReadAllText(path);
            name = new FileInfo(path).Name;
        }

        string[] nameArray = UnityExtensions.SplitTrimmed(name, '\uFFE7');
        string id = nameArray[0];

        string param = UnityExtensions.ReadOr<string>(nameArray, 1, "");
        // The level is taken from the eighth part, so a name needs eight parts before any level
        // other than -1 is read.
        int level = UnityExtensions.ReadOr<int>(nameArray, 7, -1);

        AddEntry(id, param, level, text);
    }

    public static void LoadCardRowFile(string path)
    {
        string name;
        TextAsset asset = UnityExtensions.LoadResource<TextAsset>(path, "repeat add {0} whit {1}", true);
        string text = null;
        if (asset != null)
        {
            text = asset.text;
            name = asset.name;
        }
        else
        {
            if (!File.Exists(path))
            {
                Debug.Log("_overlay" + path);
                return;
            }
            text = File.ReadAllText(path);
            name = new FileInfo(path).Name;
        }

        string[] nameArray = UnityExtensions.SplitTrimmed(name, '\uFFF3');
        string id = nameArray[0];

        string param = UnityExtensions.ReadOr<string>(nameArray, 1, "");
        // Same layout as LoadEventFile: id, group, then level in the third part. Only the
        // separator and the fallback group differ.
        int level = UnityExtensions.ReadOr<int>(nameArray, 2, -1);

        AddEntry(id, param, level, text);
    }

    /// <summary>
    /// Same filter as FindEntryLoose, with CheckCmds receiving false.
    /// </summary>
    public static ConfigEntry FindEntryDefault(string group)
    {
        List<ConfigEntry> entries;
        entriesByKey.TryGetValue(group, out entries);
        if (entries == null)
        {
            return null;
        }
        foreach (ConfigEntry entry in entries)
        {
            if (entry.Level < 0)
            {
                if (GameState.DaysSinceEvent(entry.Key) != -1) continue;
            }
            else if (GameState.DaysSinceEvent(entry.Key) < entry.Level)
            {
                continue;
            }

            if (AudioPlayer.CheckCmds(entry.Args, false))
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Same asset-then-file lookup as LoadEventFile.
    /// </summary>
    public static void LoadCommonFile(string path)
    {
        string name;
        TextAsset asset = UnityExtensions.LoadResource<TextAsset>(path, " common", true);
        string text = null;
        if (asset != null)
        {
            text = asset.text;
            name = asset.name;
        }
        else
        {
            if (!File.Exists(path))
            {
                Debug.Log("sameType" + path);
                return;
            }
            text = File.ReadAllText(path);
            name = new FileInfo(path).Name;
        }

        string[] nameArray = UnityExtensions.SplitTrimmed(name, '\uFFAC');
        string id = nameArray[0];

        string param = UnityExtensions.ReadOr<string>(nameArray, 1, "");
        // The level is taken from the fourth part. The third part is not read.
        int level = UnityExtensions.ReadOr<int>(nameArray, 3, -1);

        AddEntry(id, param, level, text);
    }

    public static void Reset()
    {
        // Same effect as Clear: every group list is dropped.
        entriesByKey.Clear();
    }

    /// <summary>
    /// Maps each group to its entries in load order. This order decides which entry the Find
    /// methods return first.
    /// </summary>
    private static Dictionary<string, List<ConfigEntry>> entriesByKey = new Dictionary<string, List<ConfigEntry>>();
}
