/*
 * Keeps a static registry that maps a hero name, then a trigger type, to a list of (tip text,
 * function name) pairs. Rows come from a space-separated text resource or disk file and are added
 * in file order. A "clear" row removes every entry for one hero, so rows after it for that hero
 * start fresh. Lookups return null when either key is absent, and per-trigger counts can be
 * logged.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class EffectFunctionTestModule{

    public const string onHpLow= nameof(onHpLow);
    public const string onKillElite= nameof(onKillElite);
    public const string onKillBoss= nameof(onKillBoss);
    /// <summary>
    /// Returns null when either the hero or the trigger is not registered, so callers must check.
    /// Otherwise it hands back the stored list itself, so editing it changes the registry.
    /// </summary>
    public static List<(string, string)> GetHeroLuaFunctionInformationList(string heroName,string smallTriggerType)
    {
        if (!_HERO_TO_EVENT_TO_LUA_INFORMATION.TryGetValue(heroName,out var eventToLuaList))
        {
            return default;
        }

        if (!eventToLuaList.TryGetValue(smallTriggerType,out var luaFunctionList))
        {
            return default;
        }

        return luaFunctionList;
    }

    /// <summary>
    /// Creates the inner dictionary and list on first use. Repeated pairs are appended again, not
    /// merged.
    /// </summary>
    public static void AddHeroLuaFunctionInformation(string heroName,string smallTriggerType,string tipText,string funName)
    {
        if (!_HERO_TO_EVENT_TO_LUA_INFORMATION.TryGetValue(heroName,out var eventToLuaList))
        {
            eventToLuaList = new Dictionary<string, List<(string, string)>>(8);
            _HERO_TO_EVENT_TO_LUA_INFORMATION[heroName] = eventToLuaList;
        }
        if (!eventToLuaList.TryGetValue(smallTriggerType,out var luaFunctionList))
        {
            luaFunctionList = new List<(string, string)>(8);
            eventToLuaList[smallTriggerType] = luaFunctionList;
        }
        luaFunctionList.Add((tipText,funName));
    }

    public static void RemoveHeroLuaFunctionInformation(string heroName)
    {
        _HERO_TO_EVENT_TO_LUA_INFORMATION.Remove(heroName);
    }

    /// <summary>
    /// Tries the loaded resource first and falls back to a path on disk. If neither exists, it logs
    /// the name and returns.
    /// </summary>
    public static void LoadHeroLuaTestEffectFromCSV(string heroLuaCsvName)
    {
        var textAsset = UnityExtensions.LoadResource<TextAsset>(heroLuaCsvName, "", false);
        string text = null;
        if (textAsset!= null)
        {
            text = textAsset.text;
        }
        else
        {
            if (!File.Exists(heroLuaCsvName))
            {
                Debug.Log("no file : " + heroLuaCsvName);
                return;
            }
            
            text = new StreamReader(heroLuaCsvName).ReadToEnd();
        }

            // Splitting on both \r and \n leaves empty strings between CRLF pairs, and the blank
            // check below skips them.
            var splits = text.Split('\r', '\n');

        foreach (var line in splits)
        {
            if (UnityExtensions.IsEmpty(line.Trim()))
            {
                continue;
            }
            // Fields after the first are read through ReadOr with "" as fallback. For example,
            // "Ann onHpLow heal Heal1" stores ("heal","Heal1") under Ann and onHpLow.
            var lineSplit = line.Split(' ');
            if (lineSplit[0] == "clear")
            {
                RemoveHeroLuaFunctionInformation(UnityExtensions.ReadOr<string>(lineSplit, 1, ""));
            }
            else
            {
                var heroName = lineSplit[0];
                var smallTriggerType = UnityExtensions.ReadOr<string>(lineSplit, 1, "");
                var tipText = UnityExtensions.ReadOr<string>(lineSplit, 2, "");
                var funName = UnityExtensions.ReadOr<string>(lineSplit, 3, "");
                AddHeroLuaFunctionInformation(heroName,smallTriggerType,tipText,funName);
            }
        }
    }

    public static void PrintLoadedLuaFunction()
    {
        var stringbuilder = new StringBuilder();

        foreach (var kv in _HERO_TO_EVENT_TO_LUA_INFORMATION)
        {
            stringbuilder.Append($"hero {kv.Key}:\n");
            foreach (var kv2 in kv.Value)
            {
                stringbuilder.Append($"{kv2.Key} x {kv2.Value.Count}\n");
            }
        }

        UnityExtensions.Log(stringbuilder.ToString(),Color.yellow,"");
    }

    /// <summary>
    /// Keyed by hero name, then trigger type, and shared by every method here.
    /// </summary>
    static Dictionary<string,Dictionary<string,List<(string,string)>>> _HERO_TO_EVENT_TO_LUA_INFORMATION = new Dictionary<string, Dictionary<string, List<(string, string)>>>(64);
 
}
