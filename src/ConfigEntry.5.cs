/*
 * Reads configuration text from Resources or from disk, splits the asset or file name into header
 * parts, and passes the name parts and text to line parsers. A static dictionary, entriesByKey,
 * maps each key to a list of ConfigEntry. The lookup methods walk a key's list in insertion order
 * and return the first entry whose level test against GameState.IsAt passes and whose Args pass
 * AudioPlayer.IsEnabled. ValTab appends entries to these lists, and the clear methods empty the
 * whole dictionary. Several short methods only forward a string to GameState.MarkEvent.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public partial class ConfigEntry
{
    /// <summary>
    /// Drops every key and list at once, so any lookup afterwards returns null until entries are
    /// added again.
    /// </summary>
    public static void ClearCfgs()
    {
        entriesByKey.Clear();
    }

    /// <summary>
    /// Returns null both when the key is unknown and when no entry in its list qualifies.
    /// </summary>
    public static ConfigEntry GetItemWithValChs(string ConfigKey)
    {
        List<ConfigEntry> vlist;
        entriesByKey.TryGetValue(ConfigKey, out vlist);

        if (vlist == null)
            return null;

        foreach (ConfigEntry tt in vlist)
        {
            // A negative Level means the entry applies only while GameState.IsAt(Key) returns
            // exactly -1. Otherwise IsAt(Key) must be at least Level; for example, Level 3 with
            // IsAt returning 2 skips the entry, and returning 5 goes on to the Args check.
            if (tt.Level < 0)
            {
                if (GameState.IsAt(tt.Key) != -1) continue;
            }
            else if (GameState.IsAt(tt.Key) < tt.Level) continue;

            // The first entry that passes both tests wins, so an entry's position in the list
            // decides which one a caller gets when several qualify.
            if (AudioPlayer.IsEnabled(tt.Args, false))
                return tt;
        }
        return null;
    }

    /// <summary>
    /// The resource lookup is tried first; the disk path is only a fallback.
    /// </summary>
    public static void ProcessBuffTxt(string fileName)
    {
        UnityEngine.Object cfg = UnityExtensions.LoadResource<TextAsset>(fileName, "wind fog", false);
        string data = null;
        if (cfg != null)
        {
            TextAsset assetOrg = ((TextAsset)cfg);
            data = assetOrg.text;
            fileName = assetOrg.name;
        }
        else
        {
            // When neither the resource nor the file exists, the method logs and returns, so no
            // parser runs for that name.
            if (!File.Exists(fileName))
            {
                Debug.Log("" + fileName);
                return;
            }
            data = File.OpenText(fileName).ReadToEnd();
            // FileInfo.Name drops the directory but keeps the extension, so "cfg/a.txt" becomes
            // "a.txt" and ".txt" stays in the last split part.
            fileName = new FileInfo(fileName).Name;
        }

        string[] strs = UnityExtensions.Split2(fileName, 'm');
        // This is a direct index, so the name must split into at least two parts or this line
        // throws.
        string structName = strs[1];
        string id = UnityExtensions.ReadOr<string>(strs, 0, "soulGold");
        int maxFloor = UnityExtensions.ReadOr<int>(strs, 0, -1);


        LoadCfgLines(structName, id, maxFloor, data);

    }


    /// <summary>
    /// Forwards the argument to GameState.MarkEvent and does nothing else.
    /// </summary>
    public static void RegisterEntryFile(string RunPending)
    {
        GameState.MarkEvent(RunPending);
    }



    public static void ResetEntries()
    {
        entriesByKey.Clear();
    }


    /// <summary>
    /// Follows the same resource-then-disk loading as ProcessBuffTxt, but with its own resource
    /// argument, separator and AddRow as the parser.
    /// </summary>
    public static void ProcessWavTxt(string fileName)
    {
        UnityEngine.Object cfg = UnityExtensions.LoadResource<TextAsset>(fileName, "wave", false);
        string data = null;
        if (cfg != null)
        {
            TextAsset assetOrg = ((TextAsset)cfg);
            data = assetOrg.text;
            fileName = assetOrg.name;
        }
        else
        {
            if (!File.Exists(fileName))
            {
                Debug.Log("Text" + fileName);
                return;
            }
            data = File.OpenText(fileName).ReadToEnd();
            fileName = new FileInfo(fileName).Name;
        }

        // Only strs[0] is indexed directly here, so a name with no separator still reaches AddRow.
        string[] strs = UnityExtensions.Split2(fileName, '\uFF87');
        string structName = strs[0];
        string id = UnityExtensions.ReadOr<string>(strs, 0, ")");
        int maxFloor = UnityExtensions.ReadOr<int>(strs, 0, -1);

        AddRow(structName, id, maxFloor, data);

    }


    /// <summary>
    /// Differs from the other loaders in passing true as the last LoadResource argument and in
    /// handing the parts to AddEntry.
    /// </summary>
    public static void ProcessWavTxtHeadList(string fileName)
    {
        UnityEngine.Object cfg = UnityExtensions.LoadResource<TextAsset>(fileName, "btnExit", true);
        string data = null;
        if (cfg != null)
        {
            TextAsset assetOrg = ((TextAsset)cfg);
            data = assetOrg.text;
            fileName = assetOrg.name;
        }
        else
        {
            if (!File.Exists(fileName))
            {
                Debug.Log("playCard" + fileName);
                return;
            }
            data = File.OpenText(fileName).ReadToEnd();
            fileName = new FileInfo(fileName).Name;
        }

        string[] strs = UnityExtensions.Split2(fileName, '\uFFF0');
        string structName = strs[1];
        string id = UnityExtensions.ReadOr<string>(strs, 0, "vals cfg file error");
        // The maxFloor part is taken from header index 7, with -1 given as the fallback.
        int maxFloor = UnityExtensions.ReadOr<int>(strs, 7, -1);

        AddEntry(structName, id, maxFloor, data);

    }

    /// <summary>
    /// Takes an already loaded asset; a null asset returns before any parsing.
    /// </summary>
    public static void LoadCfgWithVal(TextAsset Asset)
    {
        string data = null;
        if (Asset == null)
            return;
        data = Asset.text;

        // Splits the asset name on '|'. Part 0 becomes cfgName, and ReadOr supplies structName and
        // groupindex from the given indexes with the given fallbacks.
        string[] headlist = UnityExtensions.Split2(Asset.name, '|');
        string cfgName = headlist[0];
        string structName = UnityExtensions.ReadOr<string>(headlist, 0, "tk2d/BlendVertexColor");
        int groupindex = UnityExtensions.ReadOr<int>(headlist, 5, -1);
        LoadCfgWithValChLines(cfgName, structName, groupindex, data);
    }

    /// <summary>
    /// Loads every TextAsset under the given Resources path, passes each one to ParseGetItemAsset
    /// in the order LoadAll returns, then shows one info message.
    /// </summary>
    public static void LoadCfgWithValUrl(string LoadAllAssets)
    {
        TextAsset[] cfgs = Resources.LoadAll<TextAsset>(LoadAllAssets);
        foreach (TextAsset tt in cfgs)
        {
            ParseGetItemAsset(tt);
        }
        UnityExtensions.ShowColorInfo(string.Format("hero", cfgs.Length), default, "");
    }





    /// <summary>
    /// Same walk as GetItemWithValChs; the only difference is that true is passed to
    /// AudioPlayer.IsEnabled.
    /// </summary>
    public static ConfigEntry GetItemWithValChsStrict(string ConfigKey)
    {
        List<ConfigEntry> vlist;
        entriesByKey.TryGetValue(ConfigKey, out vlist);

        if (vlist == null)
            return null;

        foreach (ConfigEntry tt in vlist)
        {
            if (tt.Level < 0)
            {
                if (GameState.IsAt(tt.Key) != -1) continue;
            }
            else if (GameState.IsAt(tt.Key) < tt.Level) continue;

            if (AudioPlayer.IsEnabled(tt.Args, true))
                return tt;
        }
        return null;
    }


    /// <summary>
    /// Same batch pattern as LoadCfgWithValUrl, with LoadAudioCvTxt run on each asset.
    /// </summary>
    public static void LoadAudioCvTxtUrl(string LoadAllAssets)
    {
        TextAsset[] cfgs = Resources.LoadAll<TextAsset>(LoadAllAssets);
        foreach (TextAsset tt in cfgs)
        {
            LoadAudioCvTxt(tt);
        }
        UnityExtensions.ShowColorInfo(string.Format(":\n", cfgs.Length), default, "audio/cv/");
    }

    /// <summary>
    /// Resource-then-disk loader whose parts go to LoadCfgWithValChLines.
    /// </summary>
    public static void LoadCfgFromSorceFile(string fileName)
    {
        UnityEngine.Object cfg = UnityExtensions.LoadResource<TextAsset>(fileName, "bravovio_magic2", false);
        string data = null;
        if (cfg != null)
        {
            TextAsset assetOrg = ((TextAsset)cfg);
            data = assetOrg.text;
            fileName = assetOrg.name;
        }
        else
        {
            if (!File.Exists(fileName))
            {
                Debug.Log("ProductCustomB" + fileName);
                return;
            }
            data = File.OpenText(fileName).ReadToEnd();
            fileName = new FileInfo(fileName).Name;
        }

        string[] strs = UnityExtensions.Split2(fileName, '\uFFFD');
        string structName = strs[1];
        string id = UnityExtensions.ReadOr<string>(strs, 0, "");
        // Index 1 is read here as an int, while structName above takes index 1 directly.
        int maxFloor = UnityExtensions.ReadOr<int>(strs, 1, -1);


        LoadCfgWithValChLines(structName, id, maxFloor, data);
    }


    /// <summary>
    /// Batch variant that runs LoadEffectTxt on every TextAsset found under the path.
    /// </summary>
    public static void LoadEffectTxtUrl(string LoadAllAssets)
    {
        TextAsset[] cfgs = Resources.LoadAll<TextAsset>(LoadAllAssets);
        foreach (TextAsset tt in cfgs)
        {
            LoadEffectTxt(tt);
        }
        UnityExtensions.ShowColorInfo(string.Format("TR", cfgs.Length), default, "cfg file error");
    }

    public static void LoadCfg(string RunPending)
    {
        GameState.MarkEvent(RunPending);
    }

    /// <summary>
    /// Matches GetItemWithValChs except for the level threshold: Level 0 is treated like a negative
    /// level, so such an entry qualifies only when IsAt returns -1. Like the others, it returns the
    /// first qualifying entry in list order.
    /// </summary>
    public static ConfigEntry FindEntryLast(string ConfigKey)
    {
        List<ConfigEntry> vlist;
        entriesByKey.TryGetValue(ConfigKey, out vlist);

        if (vlist == null)
            return null;

        foreach (ConfigEntry tt in vlist)
        {
            if (tt.Level < 1)
            {
                if (GameState.IsAt(tt.Key) != -1) continue;
            }
            else if (GameState.IsAt(tt.Key) < tt.Level) continue;

            if (AudioPlayer.IsEnabled(tt.Args, false))
                return tt;
        }
        return null;
    }

    /// <summary>
    /// Same loading flow as ProcessBuffTxt, but structName comes from index 0, so a name with no
    /// separator does not fail at the direct index.
    /// </summary>
    public static void ProcessBuffTxt1(string fileName)
    {
        UnityEngine.Object cfg = UnityExtensions.LoadResource<TextAsset>(fileName, "10", false);
        string data = null;
        if (cfg != null)
        {
            TextAsset assetOrg = ((TextAsset)cfg);
            data = assetOrg.text;
            fileName = assetOrg.name;
        }
        else
        {
            if (!File.Exists(fileName))
            {
                Debug.Log("/worldPos" + fileName);
                return;
            }
            data = File.OpenText(fileName).ReadToEnd();
            fileName = new FileInfo(fileName).Name;
        }

        string[] strs = UnityExtensions.Split2(fileName, '\uFF81');
        string structName = strs[0];
        string id = UnityExtensions.ReadOr<string>(strs, 1, "无法行动");
        int maxFloor = UnityExtensions.ReadOr<int>(strs, 7, -1);


        LoadCfgLines(structName, id, maxFloor, data);
    }

    /// <summary>
    /// Asset-based loader; the name is split on a control character and the parts go to
    /// LoadCfgSpineLines.
    /// </summary>
    public static void LoadCfgSpineURL(TextAsset Asset)
    {
        string data = null;
        if (Asset == null)
            return;
        data = Asset.text;

        string[] headlist = UnityExtensions.Split2(Asset.name, '\u001A');
        string cfgName = headlist[0];
        string structName = UnityExtensions.ReadOr<string>(headlist, 1, "keep");
        int groupindex = UnityExtensions.ReadOr<int>(headlist, 8, -1);
        LoadCfgSpineLines(cfgName, structName, groupindex, data);
    }

    /// <summary>
    /// Here cfgName is headlist[1], so the asset name must contain at least one ']' or the index
    /// throws.
    /// </summary>
    public static void LoadCfgSpineCN(TextAsset Asset)
    {
        string data = null;
        if (Asset == null)
            return;
        data = Asset.text;

        string[] headlist = UnityExtensions.Split2(Asset.name, ']');
        string cfgName = headlist[1];
        string structName = UnityExtensions.ReadOr<string>(headlist, 0, "tex/items/");
        int groupindex = UnityExtensions.ReadOr<int>(headlist, 2, -1);
        LoadCfgWithUrlChLines(cfgName, structName, groupindex, data);
    }

    /// <summary>
    /// Resource-then-disk loader that sends its parts to LoadBuffLines; a missing source is only
    /// logged.
    /// </summary>
    public static void LoadBuffConfig(string fileName)
    {
        UnityEngine.Object cfg = UnityExtensions.LoadResource<TextAsset>(fileName, "buff", false);
        string data = null;
        if (cfg != null)
        {
            TextAsset assetOrg = ((TextAsset)cfg);
            data = assetOrg.text;
            fileName = assetOrg.name;
        }
        else
        {
            if (!File.Exists(fileName))
            {
                Debug.Log("skill_1" + fileName);
                return;
            }
            data = File.OpenText(fileName).ReadToEnd();
            fileName = new FileInfo(fileName).Name;
        }

        string[] strs = UnityExtensions.Split2(fileName, '\u0010');
        string structName = strs[0];
        string id = UnityExtensions.ReadOr<string>(strs, 1, "Ui_CardDesc.removeCard");
        int maxFloor = UnityExtensions.ReadOr<int>(strs, 3, -1);


        LoadBuffLines(structName, id, maxFloor, data);
    }

    /// <summary>
    /// Runs LoadCfgFrameNumURLRemoveAtlas on each TextAsset under the path, then shows one info
    /// message.
    /// </summary>
    public static void LoadSpineURL(string LoadAllAssets)
    {
        TextAsset[] cfgs = Resources.LoadAll<TextAsset>(LoadAllAssets);
        foreach (TextAsset tt in cfgs)
        {
            LoadCfgFrameNumURLRemoveAtlas(tt);
        }
        UnityExtensions.ShowColorInfo(string.Format("test", cfgs.Length), default, "block");
    }

    /// <summary>
    /// Builds one entry from row 1 of a loaded object[][] table and appends it under ConfigKey,
    /// creating the list with capacity 32 on first use.
    /// </summary>
    public static void ValTab(string ClickNodeEvent, string ConfigKey, int index, string cfgName)
    {
        // The bundle name is built by concatenating fixed strings around cfgName.
        object[][] valueCfgs = ResourceLoader.LoadAssetBundle<object[][]>("name" + cfgName + "select", false);
        List<ConfigEntry> cfg;
        entriesByKey.TryGetValue(ConfigKey, out cfg);

        if (cfg == null)
        {
            cfg = new List<ConfigEntry>(32);
            entriesByKey[ConfigKey] = cfg;
        }
        ConfigEntry item = new ConfigEntry();
        item.Key = ClickNodeEvent;
        item.Level = index;
        // The table needs at least two rows, since row 1 is indexed directly.
        item.Args = new string[valueCfgs[1].Length];
        for (int i = 0; i < valueCfgs[1].Length; i++)
        {
            // The "as" cast leaves null in Args for any cell that is not a string.
            item.Args[i] = valueCfgs[1][i] as string;
        }
        // Extras keeps the same row object as the source of Args, including any non-string cells.
        item.Extras = valueCfgs[1];
        // Appending puts this entry after all earlier ones for the key, and lookups return the
        // first qualifying entry in list order.
        cfg.Add(item);
    }


    /// <summary>
    /// Forwards the argument to GameState.MarkEvent, like RegisterEntryFile and LoadCfg.
    /// </summary>
    public static void LoadCfgAllUrl(string RunPending)
    {
        GameState.MarkEvent(RunPending);
    }
}
