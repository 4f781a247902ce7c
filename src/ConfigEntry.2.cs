/*
 * Keeps a static table that maps a config key to an ordered list of ConfigEntry rows, filled by
 * loaders and read by lookups. Each loader takes a text asset or file, splits its name on a
 * separator into a key, a label and an optional level, and hands the text to a row builder.
 * Builders such as AddRow load an object[][] table, copy its first row into Args and its second
 * into Extras, and append the new entry under the key. GetRow and the Find methods walk one key's
 * list in insertion order and return the first row that passes both a level test against GameState
 * and an AudioPlayer.IsEnabled check. The clear methods empty the whole table, so lookups return
 * null until loading runs again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public partial class ConfigEntry
{
    /// <summary>
    /// Passed to GameState.IsAt by the lookups; it comes from the builder's first argument, not
    /// from the table key the row is filed under.
    /// </summary>
    public string Key;

    /// <summary>
    /// Threshold for the lookups' level test; the loaders default it to -1 when the name has no
    /// level part, so such a row is chosen only while GameState.IsAt(Key) returns -1.
    /// </summary>
    public int Level;

    /// <summary>
    /// First row of the loaded table; any element that is not a string becomes null through the as
    /// cast.
    /// </summary>
    public string[] Args;

    /// <summary>
    /// Second row of the loaded table, stored as the same array reference.
    /// </summary>
    public object[] Extras;


    /// <summary>
    /// Rows with Level below 1 pass only when IsAt returns -1; others need IsAt at least Level.
    /// Example: a Level 0 row with IsAt returning 3 is skipped here but accepted by FindRow, whose
    /// cut-off is 0.
    /// </summary>
    public static ConfigEntry GetRow(string ConfigKey)
    {
        List<ConfigEntry> entries = null;
        entriesByKey.TryGetValue(ConfigKey, out entries);
        if (entries == null)
        {
            return null;
        }

        foreach (ConfigEntry entry in entries)
        {
            if (entry.Level < 1)
            {
                if (GameState.IsAt(entry.Key) != -1)
                {
                    continue;
                }
            }
            else if (GameState.IsAt(entry.Key) < entry.Level)
            {
                continue;
            }

            // The first row that passes wins, so a row loaded earlier under the same key shadows
            // later ones.
            if (AudioPlayer.IsEnabled(entry.Args, true))
            {
                return entry;
            }
        }

        return null;
    }

    public static void LoadTradeTable(TextAsset Asset)
    {
        string content = null;
        if (Asset == null)
        {
            return;
        }
        content = Asset.text;

        // Part 1 becomes the label and part 8 the level.
        string[] strArray = UnityExtensions.Split2(Asset.name, '\uFFA8');
        // The key part is read directly. The optional parts fall back to the ReadOr defaults.
        string key = strArray[0];

        string name = UnityExtensions.ReadOr<string>(strArray, 1, "tradeValue");

        int level = UnityExtensions.ReadOr<int>(strArray, 8, -1);
        AddTradeRow(key, name, level, content);
    }

    public static void AddRow(string ClickNodeEvent, string ConfigKey, int level, string content)
    {
        // The table name is built from content between a fixed prefix and suffix; both table[0]
        // and table[1] are read below, so the table needs at least two rows.
        object[][] table = ResourceLoader.LoadAssetBundle<object[][]>(System.String.Concat("cast", content, "开始新游戏将会清除已有进度，确定继续吗？"), true);

        List<ConfigEntry> entries;
        // The list is created on first use, so several rows for one key build up in load order.
        entriesByKey.TryGetValue(ConfigKey, out entries);
        if (entries == null)
        {
            entries = new List<ConfigEntry>();
            entriesByKey[ConfigKey] = entries;
        }

        ConfigEntry entry = new ConfigEntry();
        entry.Key = ClickNodeEvent;
        entry.Level = level;

        entry.Args = new string[table[0].Length];
        int i = 0;
        for (; i < table[0].Length; i++)
        {
            entry.Args[i] = table[0][i] as string;
        }

        entry.Extras = table[1];
        entries.Add(entry);
    }

    /// <summary>
    /// TriggerEvent, RaiseEvent, LoadBackupFile, SignalEvent and LogRow all pass their argument to
    /// GameState.MarkEvent unchanged.
    /// </summary>
    public static void TriggerEvent(string RunPending)
    {
        GameState.MarkEvent(RunPending);
    }

    public static void RaiseEvent(string RunPending)
    {
        GameState.MarkEvent(RunPending);
    }

    public static void LoadBackupFile(string RunPending)
    {
        GameState.MarkEvent(RunPending);
    }

    /// <summary>
    /// Same walk as GetRow but with a cut-off of 0: a Level 0 row passes whenever IsAt returns 0 or
    /// more, and only negative levels need IsAt to be -1.
    /// </summary>
    public static ConfigEntry FindEnabledRow(string ConfigKey)
    {
        List<ConfigEntry> entries = null;
        entriesByKey.TryGetValue(ConfigKey, out entries);
        if (entries == null)
        {
            return null;
        }

        foreach (ConfigEntry entry in entries)
        {
            if (entry.Level < 0)
            {
                if (GameState.IsAt(entry.Key) != -1)
                {
                    continue;
                }
            }
            else if (GameState.IsAt(entry.Key) < entry.Level)
            {
                continue;
            }

            if (AudioPlayer.IsEnabled(entry.Args, true))
            {
                return entry;
            }
        }

        return null;
    }

    /// <summary>
    /// Tries a resource load first and falls back to reading path from disk; in the file branch the
    /// name comes from FileInfo.Name, which keeps the file extension.
    /// </summary>
    public static void LoadGuideFile(string path)
    {
        string name;
        TextAsset asset = UnityExtensions.LoadResource<TextAsset>(path, "guide_3", false);
        string content = null;
        if (asset != null)
        {
            content = asset.text;
            name = asset.name;
        }
        else
        {
            // A missing file is logged and no row is added.
            if (!File.Exists(path))
            {
                Debug.Log("def" + path);
                return;
            }
            content = new StreamReader(path).ReadToEnd();
            name = new FileInfo(path).Name;
        }

        // Part 0 is the key, part 1 the label and part 2 the level.
        string[] parts = UnityExtensions.Split2(name, '\0');
        string key = parts[0];
        string label = UnityExtensions.ReadOr<string>(parts, 1, "magic_flame");
        int level = UnityExtensions.ReadOr<int>(parts, 2, -1);
        AddDataRow(key, label, level, content);
    }

    public static void LoadCardFile(TextAsset Asset)
    {
        string content = null;
        if (Asset == null)
        {
            return;
        }
        content = Asset.text;

        string[] strArray = UnityExtensions.Split2(Asset.name, '\uFFFD');
        // The key is read from part 1 and the label from part 0, the reverse of LoadTradeTable;
        // the level is part 2.
        string key = strArray[1];

        string name = UnityExtensions.ReadOr<string>(strArray, 0, "rand");

        int level = UnityExtensions.ReadOr<int>(strArray, 2, -1);
        AddQuestRow(key, name, level, content);
    }

    /// <summary>
    /// ClearEntries, ClearAll, ResetEntries and ClearCache all empty the same shared table.
    /// </summary>
    public static void ClearEntries()
    {
        entriesByKey.Clear();
    }

    public static void AddSelectRow(string ClickNodeEvent, string ConfigKey, int level, string content)
    {
        // Builds rows the same way as AddRow, but with a different name prefix and suffix and
        // false as the load's second argument.
        object[][] table = ResourceLoader.LoadAssetBundle<object[][]>(System.String.Concat("select", content, " (Inactive)"), false);

        List<ConfigEntry> entries;
        entriesByKey.TryGetValue(ConfigKey, out entries);
        if (entries == null)
        {
            entries = new List<ConfigEntry>();
            entriesByKey[ConfigKey] = entries;
        }

        ConfigEntry entry = new ConfigEntry();
        entry.Key = ClickNodeEvent;
        entry.Level = level;

        entry.Args = new string[table[0].Length];
        int i = 0;
        for (; i < table[0].Length; i++)
        {
            entry.Args[i] = table[0][i] as string;
        }

        entry.Extras = table[1];
        entries.Add(entry);
    }

    public static void ClearAll()
    {
        entriesByKey.Clear();
    }

    public static void ResetEntries()
    {
        entriesByKey.Clear();
    }

    public static void LoadQuestFile(string path)
    {
        string name;
        TextAsset asset = UnityExtensions.LoadResource<TextAsset>(path, "questEnd", false);
        string content = null;
        if (asset != null)
        {
            content = asset.text;
            name = asset.name;
        }
        else
        {
            if (!File.Exists(path))
            {
                Debug.Log(string.Concat("", path));
                return;
            }
            content = new StreamReader(path).ReadToEnd();
            name = new FileInfo(path).Name;
        }

        // The key is part 1, the label part 0 and the level part 7.
        string[] parts = UnityExtensions.Split2(name, '\uFF8F');
        string key = parts[1];
        string label = UnityExtensions.ReadOr<string>(parts, 0, "再次行动");
        int level = UnityExtensions.ReadOr<int>(parts, 7, -1);
        AddQuestRow(key, label, level, content);
    }

    public static void SignalEvent(string RunPending)
    {
        GameState.MarkEvent(RunPending);
    }

    public static void ClearCache()
    {
        entriesByKey.Clear();
    }

    public static void LoadAllTextAssets(string LoadAllAssets)
    {
        // Loads every TextAsset under the given resource folder and passes each one to
        // RegisterAsset in array order.
        TextAsset[] array = Resources.LoadAll<TextAsset>(LoadAllAssets);
        for (int i = 0; i < array.Length; i++)
        {
            RegisterAsset(array[i]);
        }
        UnityExtensions.LogColored(string.Format("relic", array.Length), new Color(), "isCard");
    }

    public static void LogRow(string RunPending)
    {
        GameState.MarkEvent(RunPending);
    }

    /// <summary>
    /// Uses GetRow's cut-off of 1 but passes false to IsEnabled.
    /// </summary>
    public static ConfigEntry FindPositiveRow(string ConfigKey)
    {
        List<ConfigEntry> entries = null;
        entriesByKey.TryGetValue(ConfigKey, out entries);
        if (entries == null)
        {
            return null;
        }

        foreach (ConfigEntry entry in entries)
        {
            if (entry.Level < 1)
            {
                if (GameState.IsAt(entry.Key) != -1)
                {
                    continue;
                }
            }
            else if (GameState.IsAt(entry.Key) < entry.Level)
            {
                continue;
            }

            if (AudioPlayer.IsEnabled(entry.Args, false))
            {
                return entry;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses a cut-off of 0, like FindEnabledRow, but passes false to IsEnabled.
    /// </summary>
    public static ConfigEntry FindRow(string ConfigKey)
    {
        List<ConfigEntry> entries = null;
        entriesByKey.TryGetValue(ConfigKey, out entries);
        if (entries == null)
        {
            return null;
        }

        foreach (ConfigEntry entry in entries)
        {
            if (entry.Level < 0)
            {
                if (GameState.IsAt(entry.Key) != -1)
                {
                    continue;
                }
            }
            else if (GameState.IsAt(entry.Key) < entry.Level)
            {
                continue;
            }

            if (AudioPlayer.IsEnabled(entry.Args, false))
            {
                return entry;
            }
        }

        return null;
    }

    /// <summary>
    /// Same level test and IsEnabled argument as FindEnabledRow, so for the same table state both
    /// return the same row.
    /// </summary>
    public static ConfigEntry FindUnconditionalRow(string ConfigKey)
    {
        List<ConfigEntry> entries = null;
        entriesByKey.TryGetValue(ConfigKey, out entries);
        if (entries == null)
        {
            return null;
        }

        foreach (ConfigEntry entry in entries)
        {
            if (entry.Level < 0)
            {
                if (GameState.IsAt(entry.Key) != -1)
                {
                    continue;
                }
            }
            else if (GameState.IsAt(entry.Key) < entry.Level)
            {
                continue;
            }

            if (AudioPlayer.IsEnabled(entry.Args, true))
            {
                return entry;
            }
        }

        return null;
    }

    public static void LoadPlayerData(TextAsset Asset)
    {
        string content = null;
        if (Asset == null)
        {
            return;
        }
        content = Asset.text;

        // The name is split on a letter character; the key is part 1, the label part 0 and the
        // level part 3.
        string[] strArray = UnityExtensions.Split2(Asset.name, 'F');
        string key = strArray[1];

        string name = UnityExtensions.ReadOr<string>(strArray, 0, "/playerData");

        int level = UnityExtensions.ReadOr<int>(strArray, 3, -1);
        AddDataRow(key, name, level, content);
    }

    public static void AddCardRow(string ClickNodeEvent, string ConfigKey, int level, string content)
    {
        // Same build steps as AddRow, with the table name taken from the card texture path prefix.
        object[][] table = ResourceLoader.LoadAssetBundle<object[][]>(System.String.Concat("tex/cards/", content, ")"), true);

        List<ConfigEntry> entries;
        entriesByKey.TryGetValue(ConfigKey, out entries);
        if (entries == null)
        {
            entries = new List<ConfigEntry>();
            entriesByKey[ConfigKey] = entries;
        }

        ConfigEntry entry = new ConfigEntry();
        entry.Key = ClickNodeEvent;
        entry.Level = level;

        entry.Args = new string[table[0].Length];
        int i = 0;
        for (; i < table[0].Length; i++)
        {
            entry.Args[i] = table[0][i] as string;
        }

        entry.Extras = table[1];
        entries.Add(entry);
    }

    /// <summary>
    /// Loads every TextAsset under the folder and passes each one to ApplyWallAbyss, then logs.
    /// </summary>
    public static void LoadItemTextures(string LoadAllAssets)
    {
        TextAsset[] array = Resources.LoadAll<TextAsset>(LoadAllAssets);
        for (int i = 0; i < array.Length; i++)
        {
            ApplyWallAbyss(array[i]);
        }
        UnityExtensions.LogColored(string.Format("Got item", array.Length), new Color(), "tex/items/");
    }
}
