/*
 * Holds game tuning values as public serializable fields with built-in defaults, which loaded data
 * can overwrite, and has no methods or logic of its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame{
[Serializable]
public class Json_Vals {
    public string[] _randCharImg;

//^ NEW GAME AVAIL
    public string _newGameRoom = "newGame";
    public string _newGameQuest = "newGame";
    
//^ STORY ROOM
    public Dictionary<string, string[]> _initCardsGrp = new Dictionary<string, string[]>();

    // rareLV hero Tag
    public Dictionary<string, string[]> _lvHeroCardsTag =  new Dictionary<string, string[]>();
    
    /// <summary>
    /// The four entries total 100, as do the five in _bdLv5Rand.
    /// </summary>
    public int[] _bdLv4Rand = new int[]{50,30,15,5};
    public int[] _bdLv5Rand = new int[] {35,30,20,10,5};
    
    /// <summary>
    /// Entries total 1000, as do those of _treasureChestNum, _chestRandTimes and _wildMonLv.
    /// </summary>
    public int[] _dropSoulRand = new int[] {650, 320, 25, 5}; // 0-3 
    public int[] _treasureChestNum = new int[] {650, 250, 90, 10};

    public int[] _chestRandTimes = new int[] {400, 300, 250, 40, 10};
    public int[] _wildMonLv = new int[] {650, 300, 35, 10, 5};
    /// <summary>
    /// Entries total 10000, ten times the scale of the arrays above.
    /// </summary>
    public int[] _cardRareLv5 = new int[] {7500, 2000, 400, 75, 25};
    
    //HERO DATA
    public int _defUnlockTimes = 3;
    public int _healCostInTown = 80;
    
    /// <summary>
    /// Nine caps: the first two are 100 and the remaining seven are 10.
    /// </summary>
    public int[] _heroDataMax = new int[]{100, 100, 10, 10, 10, 10, 10, 10, 10};
    // The new hero's starting value of each hero data (by OfficerAbility); unset ones read as -1.
    public int[] _heroDataInit = new int[0];
    
    public Dictionary<string, string[]> _heroDataCost = new Dictionary<string, string[]>();
    public int _recruitCost= 400;
    
    //SOULS
    public int[] _bossSoulLvUpRate = {65,25,5};
    /// <summary>
    /// Each entry is lower than the matching entry in _bossSoulLvUpRate.
    /// </summary>
    public int[] _eliteSoulLvUpRate = {35,10,2};
    
//^ GAME CONFIG
    
    public int _loadingTipCount = 10;
    public float _enchantEquipRate = 0.1f;
    
    public float _baseSoulDrop_x = 3f;
    public float _eliteRelicChance = 0.1f;
    public float _rareRelicRare = 0.2f;

}
}
