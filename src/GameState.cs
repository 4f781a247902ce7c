/*
 * Keeps one CustomSaveData record in memory and exposes its fields as static properties, while the
 * key/subKey methods go straight to the SaveLoad singleton's separate key-value store. LoadGame or
 * ResetGame must run before any property is used, because saveData stays null until one of them
 * assigns it. SaveGame writes the in-memory record back through the same singleton. Counters are
 * kept twice: a lifetime value, and a copy under the key plus "_quest" that can be cleared on its
 * own.
 */
using CommonCode;
using SoulsGame;
using System.Collections.Generic;

public static class GameState
{
    private static CustomSaveData saveData;

    private static SaveLoad Instance => MonoSingleton<SaveLoad>.Instance;
    public static bool IsLoaded { get; private set; }
    public static void SaveGame()
    {
        Instance.save(saveData);
        UnityExtensions.Log("game saved");
    }
    /// <summary>
    /// IsLoaded turns true before the load is tried. When loadCustom returns null, a fresh
    /// CustomSaveData takes its place, so saveData is never left null here.
    /// </summary>
    public static void LoadGame()
    {
        IsLoaded = true;
        saveData = Instance.loadCustom<CustomSaveData>();
        if (saveData != null)
        {
            return;
        }

        saveData = new CustomSaveData();
    }
    /// <summary>
    /// Replaces the record in memory and deletes the "game" entry and the guide steps from the
    /// store. The version is stamped after the new record exists, because GameVersion writes into
    /// it. Nothing is saved until SaveGame is called.
    /// </summary>
    public static void ResetGame()
    {
        saveData = new CustomSaveData();
        Instance.delData("game");
        ClearGuide();
        GameVersion = UnityEngine.Application.version;
    }
    public static bool IsNewGame
    {
        get => saveData._newGame;
        set => saveData._newGame = value;
    }

    public static string GameVersion
    {
        get => saveData._ver;
        set => saveData._ver = value;
    }

    /// <summary>
    /// Reading this returns the stored value and then increments it, so two reads give 0 and then 1
    /// when the count starts at 0. Every read uses up one id.
    /// </summary>
    public static ulong NextId => saveData._idCount++;

    public static Save_Card PlayerStats
    {
        get => saveData._player;
        set => saveData._player = value;
    }
    public static List<Save_Card> CardCollection => saveData._deck;
    public static List<Save_Card> Graveyard => saveData._grave;
    public static List<Save_Card> Camp => saveData._camp;
    public static List<Save_Card> CampUnits => saveData._campUnit;

    public static T GetData<T>(
      string key,
      T defaultValue)
    {
        return Instance.getData<T>(key, defaultValue);
    }

    public static void SetData(
      string key,
      object value)
    {
        Instance.setData(key, value);
    }

    public static T GetData<T>(
      string key,
      string subKey,
      T defaultValue)
    {
        return Instance.getData<T>(key, subKey, defaultValue);
    }

    public static void SetData(
      string key,
      string subKey,
      object value)
    {
        Instance.setData(key, subKey, value);
    }

    public static Save_Dungeon CurrentDungeonData
    {
        get => saveData._curDungeon;
        set => saveData._curDungeon = value;
    }

    public static int DaysPast
    {
        get => saveData._glbDayPast;
        set => saveData._glbDayPast = value;
    }
    /// <summary>
    /// The date is computed from the day count on each read rather than stored.
    /// </summary>
    public static (int year, int month, int day) CurrentDate => CardDraw.DaysToDate(saveData._glbDayPast);

    /// <summary>
    /// Returns -1 for an event that was never marked. For example, an event marked on day 10 read
    /// on day 15 gives 5.
    /// </summary>
    public static int DaysSinceEvent(
      string eventKey)
    {
        if (saveData._evtTimeStamp.TryGetValue(eventKey, out var stamp))
        {
            return DaysPast - stamp;
        }

        return -1;
    }

    public static void MarkEvent(
      string eventKey)
    {
        saveData._evtTimeStamp[eventKey] = DaysPast;
    }

    public static List<string> PackKeys() => new List<string>(saveData._pack.Keys);

    /// <summary>
    /// The relics in the pack (plain item ids whose config is a relic), in a new list.
    /// </summary>
    public static List<string> GetAllRelics()
    {
        List<string> relics = PackKeys();
        // A key is dropped if CardDraw.IsItemKey accepts it, or if its config is not a Json_Item
        // with rIsRelic set. A key with no config fails the type pattern and is dropped too.
        relics.RemoveAll(key => CardDraw.IsItemKey(key) || !(Cfg_Item.Inst.FindItem(key) is Json_Item { rIsRelic: true }));
        return relics;
    }

    public static int GetPackCount(
      string key)
    {
        // A missing key leaves count at its default, so the result is 0.
        saveData._pack.TryGetValue(key, out int count);
        return count;
    }

    /// <summary>
    /// Negative amounts subtract. Any total below 1 removes the entry, so the pack never holds zero
    /// or negative counts. For example, 2 plus -3 gives -1, and the key is removed.
    /// </summary>
    public static void AddPack(
      string key,
      int amount)
    {
        saveData._pack.TryGetValue(key, out var count);
        count += amount;
        if (count < 1)
        {
            saveData._pack.Remove(key);
        }
        else
        {
            saveData._pack[key] = count;
        }
    }

    /// <summary>
    /// An extension on OfficerAbility that uses the enum's integer value as the index into
    /// _heroData.
    /// </summary>
    public static T GetHeroValue<T>(
      this OfficerAbility index,
      T defaultValue)
    {
        return UnityExtensions.ReadOr<T>(saveData._heroData, (int)index, defaultValue);
    }

    public static void SetHeroValue(
      this OfficerAbility index,
      object value)
    {
        saveData._heroData[(int)index] = value;
    }

    public static List<Save_WorldPos> TownPositions()
    {
        List<Save_WorldPos> save_WorldPosList = new List<Save_WorldPos>(16);
        foreach (KeyValuePair<string, Save_WorldPos> keyValuePair in saveData._world)
        {
            // This is a substring test, so any tag that contains "town" matches. The 16 above is
            // only the starting capacity, not a limit.
            if (keyValuePair.Value._tag.Contains("town"))
            {
                save_WorldPosList.Add(keyValuePair.Value);
            }
        }

        return save_WorldPosList;
    }
    public static Save_WorldPos GetWorldPos(
      string eventKey)
    {
        saveData._world.TryGetValue(eventKey, out Save_WorldPos worldPos);
        return worldPos;
    }

    /// <summary>
    /// Passing null deletes the entry instead of storing null.
    /// </summary>
    public static void SetWorldPos(
      string eventKey,
      Save_WorldPos value)
    {
        if (value == null)
        {
            saveData._world.Remove(eventKey);
        }
        else
        {
            saveData._world[eventKey] = value;
        }
    }

    public static string StayWorldPos
    {
        get => saveData._stayWorldPos;
        set => saveData._stayWorldPos = value;
    }

    public static int AfricanChief
    {
        get => saveData._africanChief;
        set => saveData._africanChief = value;
    }

    public static int SuperAfricanChief
    {
        get => saveData._superAfricanChief;
        set => saveData._superAfricanChief = value;
    }

    public static int NextWaveDay
    {
        get => saveData._nextWaveDay;
        set => saveData._nextWaveDay = value;
    }
    public static Save_Quest CurrentQuest
    {
        get => saveData._curQuest;
        set => saveData._curQuest = value;
    }
    public static Save_Quest ClearedQuest
    {
        get => saveData._clearQuest;
        set => saveData._clearQuest = value;
    }
    public static int SkillExp
    {
        get => saveData._skillExp;
        set => saveData._skillExp = value;
    }

    /// <summary>
    /// For example, counter "kill" with subKey "wolf" at 3 goes to 4. When trackQuest is true, the
    /// "kill_quest" copy is raised by the same amount, starting from its own stored value.
    /// </summary>
    public static void AddCounter(
      string counterKey,
      string subKey,
      int amount = 1,
      bool trackQuest = true)
    {
        int data = Instance.getData<int>(counterKey, subKey, 0);
        Instance.setData(counterKey, subKey, data + amount);
        if (!trackQuest)
        {
            return;
        }

        data = Instance.getData<int>(counterKey + "_quest", subKey, 0);
        Instance.setData(counterKey + "_quest", subKey, data + amount);
    }

    /// <summary>
    /// Only the "_quest" copies are deleted, so lifetime counts survive.
    /// </summary>
    public static void ClearQuestCounters(
      params string[] counterKeys)
    {
        foreach (string key in counterKeys)
        {
            Instance.delData(key + "_quest");
        }
    }

    /// <summary>
    /// Returns null when no quest counters exist for this key.
    /// </summary>
    public static Dictionary<string, object> GetQuestCounter(
      string counterKey)
    {
        return Instance.getData<Dictionary<string, object>>(counterKey + "_quest", null);
    }

    public static int GetQuestCounter(
      string counterKey,
      string subKey)
    {
        return Instance.getData<int>(counterKey + "_quest", subKey, 0);
    }
    public static List<string> RelicSlots => saveData._relicSlots;

    public static string LastGenMon
    {
        get => saveData._lastGenMon;
        set => saveData._lastGenMon = value;
    }

    public static string LastGenElite
    {
        get => saveData._lastGenElite;
        set => saveData._lastGenElite = value;
    }

    public static string LastGenBoss
    {
        get => saveData._lastGenBoss;
        set => saveData._lastGenBoss = value;
    }

    public static string LastDeadUnit
    {
        get => saveData._lastDeadUnit;
        set => saveData._lastDeadUnit = value;
    }

    /// <summary>
    /// Guide steps all live under the single "guide" key, with one sub-key per guide, so this wipes
    /// every guide at once.
    /// </summary>
    public static void ClearGuide()
    {
        Instance.delData("guide");
    }

    public static int GetGuideStep(
      string key)
    {
        // A guide that was never set reads as step 0.
        return Instance.getData<int>("guide", key, 0);
    }

    public static void SetGuideStep(
      string key,
      int value)
    {
        Instance.setData("guide", key, value);
    }

    /// <summary>
    /// The timestamp is written only when the stored value is empty, so the first call fixes it and
    /// later calls keep it.
    /// </summary>
    public static void InitTimestamp(
      string timestampKey)
    {
        string data = System.DateTime.Now.Ticks.ToString();
        if (!UnityExtensions.IsEmpty(Instance.getData<string>(timestampKey, "")))
        {
            return;
        }

        Instance.setData(timestampKey, data);
    }

    /// <summary>
    /// Both values are tick counts. A missing or unparsable stored value counts as 0 ticks, so any
    /// nowTicks beyond 1200 minutes (20 hours) reports expired.
    /// </summary>
    public static bool IsExpired(
      string timestampKey,
      long nowTicks)
    {
        System.TimeSpan timeSpan1 = System.TimeSpan.FromTicks(nowTicks);

        System.TimeSpan timeSpan2 = System.TimeSpan.FromTicks(long.TryParse(Instance.getData<string>(timestampKey, ""), out long storedTicks) ? storedTicks : 0);

        return (timeSpan1 - timeSpan2).TotalMinutes > 1200.0;
    }

    /// <summary>
    /// Reads and writes CurrentQuest, so it shares the same save field.
    /// </summary>
    public static Save_Quest jiiijiijjjjiijiijijiiijjjjjiiijiijjijjijjjiiiij
    {
        get => CurrentQuest;
        set => CurrentQuest = value;
    }

    /// <summary>
    /// Returns DaysPast.
    /// </summary>
    public static int jiijjiiiijjijjiiiiiijjijjjijjiiijjijjiijijijiij => DaysPast;
}
