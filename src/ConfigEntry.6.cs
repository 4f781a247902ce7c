/*
 * Keeps a shared registry of ConfigEntry lists keyed by string and fills it from text data. Bulk
 * loaders take every TextAsset under a Resources folder and pass each one to a per-asset parser.
 * Single loaders first search for a TextAsset by name, fall back to reading a file from disk, then
 * split the asset or file name into a type name, a node name and a level before handing the text
 * to a handler. LoadFoodLv builds entries, and GetLanguageMgr returns the first entry for a key
 * whose level rule against GameState and whose Args check both pass. Every Clear method empties
 * the whole registry, not one category.
 */
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public partial class ConfigEntry
{
    /// <summary>
    /// GetLanguageMgr passes this to GameState.IsAt. LoadFoodLv sets it from its event argument,
    /// not from the registry key.
    /// </summary>
    public string Key;
    /// <summary>
    /// At 1 or more, the entry qualifies once GameState.IsAt(Key) reaches this value. Below 1, it
    /// qualifies only while IsAt returns -1.
    /// </summary>
    public int Level;
    /// <summary>
    /// Copied from the first row of the loaded data with an as-string cast. GetLanguageMgr checks
    /// it with AudioPlayer.IsEnabled.
    /// </summary>
    public string[] Args;
    /// <summary>
    /// Holds the second row of the loaded data as the same array reference.
    /// </summary>
    public object[] Extras;

    #region post

    public static void LoadAllTexts(string resourceRelativePath)
    {
        // An empty or missing folder gives an empty array, so nothing is parsed but the log call
        // still runs.
        TextAsset[] texts = Resources.LoadAll<TextAsset>(resourceRelativePath);
        TextAsset[] temp = texts;
        for (int i = 0; i < temp.Length; i++)
        {
            PostGuideAsset(temp[i]);
        }

        UnityExtensions.DebugLog(string.Format("金币不够", texts.Length), default(Color), "guide");
    }

    public static void ClearGuide()
    {
        // Drops every key in the shared registry, exactly like the other Clear methods.
        entriesByKey.Clear();
    }

    public static void ReloadGuide(string eventName)
    {
        // Does no loading itself and only passes the event name to GameState.MarkEvent.
        GameState.MarkEvent(eventName);
    }

    public static void PostGuideTexts(TextAsset text)
    {
        // A null asset is skipped without any log message.
        if (text == null)
        {
            return;
        }

        string content = text.text;
        // The asset name, not its text, carries the routing data: one part becomes the type name,
        // another becomes the node name with a default, and another becomes the level with -1 as
        // its default.
        string[] splited = UnityExtensions.Split2(text.name, '!');
        string typeName = splited[1];
        string nodeName = UnityExtensions.ReadOr<string>(splited, 0, "mon_boss");
        int lv = UnityExtensions.ReadOr<int>(splited, 6, -1);
        AddLanguage(typeName, nodeName, lv, content);
    }

    public static void LoadTavernSlots(string resourceRelativePath)
    {
        TextAsset[] texts = Resources.LoadAll<TextAsset>(resourceRelativePath);
        TextAsset[] temp = texts;
        for (int i = 0; i < temp.Length; i++)
        {
            ParseAlphaAsset(temp[i]);
        }

        // Unlike the other bulk loaders, this message formats both the asset count and the folder
        // path.
        UnityExtensions.DebugLog(string.Format("{0} x {1}\n", texts.Length, resourceRelativePath), default(Color), "tavernSlotFlag");
    }

    public static void ClearFoodLv()
    {
        entriesByKey.Clear();
    }


    public static void LoadRoleLanguages(string resourceRelativePath)
    {
        TextAsset[] texts = Resources.LoadAll<TextAsset>(resourceRelativePath);
        foreach (TextAsset text in texts)
        {
            ParseGetItemAsset(text);
        }

        UnityExtensions.DebugLog(string.Format("pfb/gridMisc/", texts.Length), default(Color), "playCardType");
    }

    public static void ClearRoleLanguages()
    {
        entriesByKey.Clear();
    }

    #endregion


    #region pre

    public static void LoadMonsterTable(string name)
    {
        // The resource search comes first. The name is treated as a file path only when the search
        // returns null.
        TextAsset txt = UnityExtensions.Search<TextAsset>(name, "_", false);
        string content = null;
        if (txt != null)
        {
            content = txt.text;
            // The query is replaced with the asset's own name so the split below works on that
            // name.
            name = txt.name;
        }
        else
        {
            if (!File.Exists(name))
            {
                // A missing file is only logged, and no entry handler is called.
                Debug.Log("ally" + name);
                return;
            }

            content = new StreamReader(name).ReadToEnd();
            name = new FileInfo(name).Name;
        }

        string[] splited = UnityExtensions.Split2(name, 'U');
        string typeName = splited[0];
        string nodeName = UnityExtensions.ReadOr<string>(splited, 0, "{0}_{1}");
        // -1 is the fallback level. In GetLanguageMgr, any level below 1 means the entry applies
        // only while GameState.IsAt returns -1.
        int lv = UnityExtensions.ReadOr<int>(splited, 1, -1);
        AddMonsterEntry(typeName, nodeName, lv, content);
    }

    public static void ApplyMonsterTable(string eventName)
    {
        GameState.MarkEvent(eventName);
    }

    public static void ClearRoleInfos()
    {
        entriesByKey.Clear();
    }

    public static void LoadEliteTable(string name)
    {
        TextAsset txt = UnityExtensions.Search<TextAsset>(name, "desc", false);
        string content = null;
        if (txt != null)
        {
            content = txt.text;
            name = txt.name;
        }
        else
        {
            if (!File.Exists(name))
            {
                Debug.Log("ui_nodeEvent" + name);
                return;
            }

            content = new StreamReader(name).ReadToEnd();
            name = new FileInfo(name).Name;
        }

        string[] splited = UnityExtensions.Split2(name, 'S');
        string typeName = splited[0];
        string nodeName = UnityExtensions.ReadOr<string>(splited, 0, "elite");
        int lv = UnityExtensions.ReadOr<int>(splited, 8, -1);
        LoadEliteInfoLanguage(typeName, nodeName, lv, content);
    }

    public static void LoadTeamTable(string name)
    {
        TextAsset txt = UnityExtensions.Search<TextAsset>(name, "", false);
        string content = null;
        if (txt != null)
        {
            content = txt.text;
            name = txt.name;
        }
        else
        {
            if (!File.Exists(name))
            {
                Debug.Log("team1Count" + name);
                return;
            }

            content = new StreamReader(name).ReadToEnd();
            name = new FileInfo(name).Name;
        }

        string[] splited = UnityExtensions.Split2(name, '\uFFF9');
        string typeName = splited[0];
        string nodeName = UnityExtensions.ReadOr<string>(splited, 0, "tn");
        int lv = UnityExtensions.ReadOr<int>(splited, 8, -1);
        AddLanguage(typeName, nodeName, lv, content);
    }

    public static void ClearTeamTable()
    {
        entriesByKey.Clear();
    }

    public static void LoadFoodLv(string ClickNodeEvent, string ConfigKey, int lv, string content)
    {
        // Content is concatenated into the load path, so it names the asset rather than carrying
        // the data. The result must have at least two rows: Args come from the first and Extras
        // from the second.
        object[][] items = ResourceLoader.LoadAssetBundle<object[][]>("0.25%25, 0.5%50, 1%25" + content + "amb_snowNight",
            false);
        List<ConfigEntry> sls = null;
        // Reuses the list for this key, or creates one with room for 106 entries. Repeated calls
        // with the same key therefore append to one list in call order.
        entriesByKey.TryGetValue(ConfigKey, out sls);
        if (sls == null)
        {
            sls = new List<ConfigEntry>(106);
            entriesByKey[ConfigKey] = sls;
        }

        ConfigEntry mgr = new ConfigEntry();
        // The registry slot comes from ConfigKey and Key comes from ClickNodeEvent, so the two can
        // differ.
        mgr.Key = ClickNodeEvent;
        mgr.Level = lv;
        mgr.Args = new string[items[0].Length];
        // Each cell is cast with as, so a cell that is not a string becomes null instead of
        // throwing.
        for (int i = 0; i < items[0].Length; i++)
        {
            mgr.Args[i] = items[0][i] as string;
        }

        mgr.Extras = items[1];
        sls.Add(mgr);
    }

    /// <summary>
    /// Shared by every method here. Entries are only ever added, and any Clear call removes all
    /// keys at once.
    /// </summary>
    private static Dictionary<string, List<ConfigEntry>> entriesByKey =
        new Dictionary<string, List<ConfigEntry>>();

    public static void SearchForgotBag(string name)
    {
        TextAsset txt = UnityExtensions.Search<TextAsset>(name, "bag", false);
        string content = null;
        if (txt != null)
        {
            content = txt.text;
            name = txt.name;
        }
        else
        {
            if (!File.Exists(name))
            {
                Debug.Log("getItem" + name);
                return;
            }

            content = new StreamReader(name).ReadToEnd();
            name = new FileInfo(name).Name;
        }

        string[] splited = UnityExtensions.Split2(name, '\uFFBF');
        string typeName = splited[0];
        string nodeName = UnityExtensions.ReadOr<string>(splited, 0, "Got item");
        int lv = UnityExtensions.ReadOr<int>(splited, 1, -1);
        LoadEliteInfoLanguage(typeName, nodeName, lv, content);
    }

    /// <summary>
    /// Returns the first entry, in insertion order, that passes both the level rule and
    /// AudioPlayer.IsEnabled. Returns null when the key is unknown or no entry qualifies.
    /// </summary>
    public static ConfigEntry GetLanguageMgr(string ConfigKey)
    {
        List<ConfigEntry> sls = null;
        entriesByKey.TryGetValue(ConfigKey, out sls);
        if (sls == null)
        {
            return null;
        }

        foreach (ConfigEntry sl in sls)
        {
            // Example: Level 0 passes only when IsAt gives -1. Level 3 is skipped when IsAt gives
            // 2, and goes on to the Args check when IsAt gives 3 or more.
            if (sl.Level < 1)
            {
                if (GameState.IsAt(sl.Key) != -1)
                {
                    continue;
                }
            }
            else if (GameState.IsAt(sl.Key) < sl.Level)
            {
                continue;
            }

            // Args are checked only after the level rule passes, so an entry that fails its level
            // never reaches IsEnabled.
            if (AudioPlayer.IsEnabled(sl.Args, true))
            {
                return sl;
            }
        }

        return null;
    }
    
    # endregion
    
    
    public static void LoadSaveFile(string name)
    {
        TextAsset txt = UnityExtensions.Search<TextAsset>(name, "no saveFile : ", false);
        string content = null;
        if (txt != null)
        {
            content = txt.text;
            name = txt.name;
        }
        else
        {
            if (!File.Exists(name))
            {
                Debug.Log("tex/cards/" + name);
                return;
            }

            content = new StreamReader(name).ReadToEnd();
            name = new FileInfo(name).Name;
        }

        string[] splited = UnityExtensions.Split2(name, '\uFFD1');
        // The type name comes from the second part here, while the monster, elite, team and bag
        // loaders take the first.
        string typeName = splited[1];
        string nodeName = UnityExtensions.ReadOr<string>(splited, 1, "hasCost");
        int lv = UnityExtensions.ReadOr<int>(splited, 6, -1);
        LoadEliteInfoLanguage(typeName, nodeName, lv, content);
    }

    public static void LoadCardDescriptions(string resourceRelativePath)
    {
        TextAsset[] texts = Resources.LoadAll<TextAsset>(resourceRelativePath);
        foreach (TextAsset text in texts)
        {
            // Each asset goes to LoadCardFile in the order Resources.LoadAll returned them.
            LoadCardFile(text);
        }

        UnityExtensions.DebugLog(string.Format("_desc", texts.Length), default(Color), "");
    }

    public static void OnLoadHead(string eventName)
    {
        // Like ReloadGuide and ApplyMonsterTable, this only forwards the event name to
        // GameState.MarkEvent.
        GameState.MarkEvent(eventName);
    }

    public static void ApplyWallAbyss(TextAsset text)
    {
        string content = null;
        if (text == null)
        {
            return;
        }

        content = text.text;
        string[] splited = UnityExtensions.Split2(text.name, '\uFFC6');
        string typeName = splited[0];
        string nodeName = UnityExtensions.ReadOr<string>(splited, 1, "wall abyss");
        // Here the level is read from the first part and the node name from the second.
        int lv = UnityExtensions.ReadOr<int>(splited, 0, -1);
        LoadWallInfo(typeName, nodeName, lv, content);
    }

    public static void LoadLevelTable(string name)
    {
        TextAsset txt = UnityExtensions.Search<TextAsset>(name, "all", false);
        string content = null;
        if (txt != null)
        {
            content = txt.text;
            name = txt.name;
        }
        else
        {
            if (!File.Exists(name))
            {
                Debug.Log("lv" + name);
                return;
            }

            content = new StreamReader(name).ReadToEnd();
            name = new FileInfo(name).Name;
        }

        string[] splited = UnityExtensions.Split2(name, 'W');
        string typeName = splited[1];
        string nodeName = UnityExtensions.ReadOr<string>(splited, 0, "cast");
        int lv = UnityExtensions.ReadOr<int>(splited, 5, -1);
        AddEntry(typeName, nodeName, lv, content);
    }

    public static void LoadWeaponTable(string name)
    {
        // This search passes true as its last argument, while every other single loader here
        // passes false.
        TextAsset txt = UnityExtensions.Search<TextAsset>(name, "该角色无法装备", true);
        string content = null;
        if (txt != null)
        {
            content = txt.text;
            name = txt.name;
        }
        else
        {
            if (!File.Exists(name))
            {
                Debug.Log(" of " + name);
                return;
            }

            content = new StreamReader(name).ReadToEnd();
            name = new FileInfo(name).Name;
        }

        string[] splited = UnityExtensions.Split2(name, 'g');
        string typeName = splited[1];
        string nodeName = UnityExtensions.ReadOr<string>(splited, 1, "{0} {1} {2}");
        int lv = UnityExtensions.ReadOr<int>(splited, 7, -1);
        // Unlike the other single loaders, this one sends the parsed parts to AddRow instead of a
        // language, monster, entry or elite handler.
        AddRow(typeName, nodeName, lv, content);
    }

    public static void LoadAllyTable(string resourceRelativePath)
    {
        TextAsset[] texts = Resources.LoadAll<TextAsset>(resourceRelativePath);
        TextAsset[] temp = texts;
        for (int i = 0; i < temp.Length; i++)
        {
            // Each asset found under the folder is handed to RegisterAsset one at a time.
            RegisterAsset(temp[i]);
        }

        UnityExtensions.DebugLog(string.Format("isAlly", texts.Length), default(Color), "/");
    }
}
