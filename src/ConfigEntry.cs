/*
 * Loads every TextAsset under a Resources path into the shared entriesByKey lists, taking the key
 * and two settings from each asset name, then picks the first entry for a key whose event-day
 * condition and Args check pass.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ConfigEntry
{
    /// <summary>
    /// 点击节点
    /// </summary>
	public const string onClickNode = "onClickNode";
	public const string onBattle = "onBattle";
    /// <summary>
    ///进入城镇
    /// </summary>
	public const string onEnterTown = "onEnterTown";
	public const string onEnterBd = "onEnterBd";

	public string Key;

	public int Level;

	public string[] Args;

	public object[] Extras;

	public static ConfigEntry FindEntry2(string bindNode)
	{
		List<ConfigEntry> script;
		entriesByKey.TryGetValue(bindNode, out script);
		if (script == null)
		{
			return null;
		}
		foreach (ConfigEntry m in script)
		{
			// A negative Level requires DaysSinceEvent to return -1 for Key; otherwise at least
			// Level days are needed, so Level 3 with 2 days skips the entry.
			if (m.Level < 0)
			{
				if (GameState.DaysSinceEvent(m.Key) != -1)
				{
					continue;
				}
			}
			else if (GameState.DaysSinceEvent(m.Key) < m.Level)
			{
				continue;
			}
			if (AudioPlayer.CheckCmds(m.Args, false))
			{
				return m;
			}
		}
		return null;
	}

	public static void MarkEvent(string path)
	{
		GameState.MarkEvent(path);
	}

	public static void ApplyAsset(TextAsset txt)
	{
		if (txt == null)
			return;
		string content = txt.text;
		// Name "node#x#2" gives key "node", "x" and 2; missing parts fall back to "all" and -1.
		string[] re = UnityExtensions.SplitTrimmed(txt.name, '#');
		string bindNode = re[0];
		string jsonstr = UnityExtensions.ReadOr<string>(re, 1, "all");
		int typeScript = UnityExtensions.ReadOr<int>(re, 2, -1);
		AddEntry(bindNode, jsonstr, typeScript, content);
	}

	public static void ClearAllEntries()
	{
		entriesByKey.Clear();
	}

	public static void LoadAllResources(string path)
	{
		TextAsset[] txts = Resources.LoadAll<TextAsset>(path);
		// Nothing is cleared here; ClearAllEntries empties the shared map.
		foreach (TextAsset ts in txts)
		{
			ApplyAsset(ts);
		}
		UnityExtensions.Log(string.Format("vip", txts.Length), default(Color), "lv");
	}
}
