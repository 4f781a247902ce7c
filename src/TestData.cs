/*
 * Plain serializable holder of four public string arrays that Unity saves with its containing
 * object.
 */
using UnityEngine;

using System;

using Sirenix.OdinInspector;
using UnityEngine.Rendering;


[System.Serializable]
public class TestData
{
    public string[] _testDeck;
    public string[] _testItem;
    public string[] _testRelic;
    public string[] _testItemEnchant;
}
