/*
 * Holds one game's saved state in public serializable fields with starting values: a new-game
 * flag, the player card and card piles, dungeon and quest progress, day counters, keyed event and
 * pack counts, world positions and the last generated or dead units.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using SoulsGame;

/// <summary>
/// The save root that GameState reads and SaveLoad writes: a fresh instance is a new game.
/// </summary>
[Serializable]
public class CustomSaveData : SaveDataBase
{
    public bool _newGame = true;
    public string _ver = "";
    public ulong _idCount;

    public Save_Card _player;
    /// <summary>
    /// A fresh instance starts each card pile as an empty list rather than null.
    /// </summary>
    public List<Save_Card> _deck = new List<Save_Card>();
    public List<Save_Card> _grave = new List<Save_Card>();
    public List<Save_Card> _camp = new List<Save_Card>();
    public List<Save_Card> _campUnit = new List<Save_Card>();

    public Save_Dungeon _curDungeon;
    public Save_Quest _curQuest;
    public Save_Quest _clearQuest;

    public int _glbDayPast;
    /// <summary>
    /// Both dictionaries start empty, so a new game finds no keys in them.
    /// </summary>
    public Dictionary<string, int> _evtTimeStamp = new Dictionary<string, int>();
    public Dictionary<string, int> _pack = new Dictionary<string, int>();
    /// <summary>
    /// One value per OfficerAbility, indexed by its number.
    /// </summary>
    public object[] _heroData = new object[Enum.GetValues(typeof(OfficerAbility)).Length];

    public Dictionary<string, Save_WorldPos> _world = new Dictionary<string, Save_WorldPos>();
    public string _stayWorldPos = "";
    public List<string> _relicSlots = new List<string>();

    public int _africanChief;
    public int _superAfricanChief;
    public int _nextWaveDay;
    public int _skillExp;

    /// <summary>
    /// These names start as empty strings rather than null on a fresh instance.
    /// </summary>
    public string _lastGenMon = "";
    public string _lastGenElite = "";
    public string _lastGenBoss = "";
    public string _lastDeadUnit = "";
}
