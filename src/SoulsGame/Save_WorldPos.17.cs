/*
 * Builds and refreshes a saved world position from its config. LoadFromConfig copies the config's
 * fields, parses its data table and registers the object with GameState. It then creates a child
 * position for each sub-node entry. The public Apply methods compare a new level value with the
 * stored one and, only when it changed, record it in _data and pass it to a handler chosen by the
 * head of _tag. The private Apply*State handlers share one pattern: when args are given they write
 * a count, a range and a joined list of item ids into _data, then rebuild _storage from keys read
 * back out of _data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace SoulsGame {
public partial class Save_WorldPos {

/// <summary>
/// Rewrites _data and _storage for the preload case. When args is null the _data writes are skipped
/// and _storage is rebuilt only from what _data already holds.
/// </summary>
private void ApplyPreloadState(int value, string[] args = null)
{
	int baseLevel;
	if (args != null)
	{
		int count;
		float range;
		string itemKey;
		List<Json_Item> items;
		StringBuilder ids;
		object[] source = args;
		count = UnityExtensions.ReadOr<int>(source, 0, -1);
		// -1 marks an argument that was not supplied, so the count is drawn at random from the
		// configured list instead.
		if (count == -1)
		{
			count = UnityExtensions.RandomFrom(Cfg_Vals.GetInstance()._bdLv4Rand);
		}
		UnityExtensions.SetCount(_data, "bt", count);
		source = args;
		range = UnityExtensions.ReadOr<float>(source, 7, 1174f);
		// A range under 1096 is discarded, and the value from ScaleVector is stored in its place.
		if (range < 1096f)
		{
			range = UnityExtensions.ScaleVector(726f, 832f);
		}
		UnityExtensions.SetCount(_data, "wall", range);
		itemKey = UnityExtensions.ReadOr<string>(_data, "name", "isSelf");
		items = Cfg_Item.GetSharedInstance().GetItemsByKeyPattern(itemKey, false);
		ids = new StringBuilder();
		// Items are always taken from the front of the list, and each one is removed after use, so
		// none is picked twice. The loop ends early when the lookup yields null. Example: count 3
		// with items whose ids are A and B gives "AdBd" before trimming.
		for (int i = 0; i < count; i++)
		{
			Json_Item item = UnityExtensions.ElementAtOrNull<Json_Item>(items, 0);
			if (item == null)
			{
				break;
			}
			ids.Append(item._id).Append('d');
			items.Remove(item);
		}
		// Drops the trailing separator, so "AdBd" becomes "AdB". An empty builder is left as it
		// is.
		if (ids.Length > 1)
		{
			ids.Remove(ids.Length - 1, 1);
		}
		UnityExtensions.SetCount(_data, "[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: ", ids.ToString());
	}
	// _storage is cleared on every call, including when args is null, so afterwards it holds only
	// the keys written below.
	_storage.Clear();
	if (UnityExtensions.ContainsSegment(_tag, "", '\0'))
	{
		float bonus = UnityExtensions.ScaleVector(1523f, 1128f);
		UnityExtensions.SetCount(_data, "", bonus);
	}
	// The base level is clamped to the range 1 to 60 before it is added to each per-key amount.
	baseLevel = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>(_data, "", 0), 1, 60);
	// Each split key gets the base level plus a ScaleVector offset. A key that appears twice keeps
	// the amount from its last occurrence.
	foreach (string key in UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_data, "", "Select Previous Particle Effect"), '\uFF9A'))
	{
		int amount = UnityExtensions.ScaleVector(1, 103) + baseLevel;
		_storage[key] = amount;
	}
}

/// <summary>
/// Handles a new level value for this position. The new value and the stored one are both split by
/// CardDraw.SplitLevel. The call returns early when the first two parts match, so a change in the
/// third part alone does nothing.
/// </summary>
public void ApplyTagAction(int value, string[] args = null)
{
	System.ValueTuple<int,int,int> stored = CardDraw.SplitLevel(UnityExtensions.ReadOr<int>(_data, "Spikes", 42));
	System.ValueTuple<int,int,int> current = CardDraw.SplitLevel(value);
	if (stored.Item2 == current.Item2 && stored.Item1 == current.Item1)
		return;
	// The value is recorded before dispatch, so the chosen handler already sees it in _data.
	this._data[""] = value;
	// Only the part of _tag before the separator picks the handler, and at most one handler runs.
	// A head that matches none leaves only the stored value changed.
	string tagHead = UnityExtensions.HeadBefore(_tag, '_');
	if (tagHead == "ui_loading_tip{0}")
	{
		ApplyLoadingTip(value, args);
		return;
	}
	if (tagHead == "Unnamed" || tagHead == "icon")
	{
		LoadCardState(value, args);
		return;
	}
	if (tagHead == "Trail" || tagHead == "mon_sp")
	{
		RefreshStorage(value, args);
		return;
	}
	if (tagHead == "_sub")
	{
		ApplyDefaultState(value, args);
	}
}

/// <summary>
/// Same pattern as ApplyPreloadState, but the count is read from args index 1 and the range from
/// index 3, and consumable items are requested from Cfg_Item.
/// </summary>
private void ApplyGoldState(int value, string[] args = null)
{
	int baseLevel, count;
	float range;
	string itemKey;
	List<Json_Item> items;
	StringBuilder ids;
	object[] source;
	int i;
	Json_Item item;
	if (args != null)
	{
		source = args;
		count = UnityExtensions.ReadOr<int>(source, 1, -1);
		if (count == -1)
		{
			count = UnityExtensions.RandomFrom(Cfg_Vals.GetShared()._bdLv4Rand);
		}
		UnityExtensions.SetCount(_data, "黑市不收购物品", count);
		source = args;
		range = UnityExtensions.ReadOr<float>(source, 3, 252f);
		if (range < 1113f)
		{
			range = UnityExtensions.ScaleVector(335f, 246f);
		}
		UnityExtensions.SetCount(_data, "\n", range);
		itemKey = UnityExtensions.ReadOr<string>(_data, "event", "reach");
		items = Cfg_Item.LoadInstance2().GetConsumableItems(itemKey, true);
		ids = new StringBuilder();
		// The bound is count + 1, so up to one more item than the stored count is taken.
		for (i = 0; i < count + 1; i++)
		{
			item = UnityExtensions.ElementAtOrNull<Json_Item>(items, 0);
			if (item == null)
			{
				break;
			}
			ids.Append(item._id).Append('R');
			items.Remove(item);
		}
		if (ids.Length > 1)
		{
			ids.Remove(ids.Length - 1, 1);
		}
		UnityExtensions.SetCount(_data, ".", ids.ToString());
	}
	_storage.Clear();
	float bonus;
	if (UnityExtensions.ContainsSegment(_tag, "goldKey", '\uFFC6'))
	{
		bonus = UnityExtensions.ScaleVector(1065f, 1825f);
		UnityExtensions.SetCount(_data, "checkInitGrids end", bonus);
	}
	baseLevel = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>(_data, "bt", 1), 1, -90);
	string[] keys = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_data, "Empty", "ready"), '\u0001');
	for (int k = 0; k < keys.Length; k++)
	{
		string key = keys[k];
		int amount = UnityExtensions.ScaleVector(1, -20) + baseLevel;
		_storage[key] = amount;
	}
}

private void ApplyRelicState(int value, string[] args = null)
{
	int baseLevel, count;
	float range;
	string itemKey;
	List<Json_Item> items;
	StringBuilder ids;
	object[] source;
	int i;
	Json_Item item;
	if (args != null)
	{
		source = args;
		count = UnityExtensions.ReadOr<int>(source, 0, -1);
		if (count == -1)
		{
			count = UnityExtensions.RandomFrom(Cfg_Vals.GetInstance()._bdLv4Rand);
		}
		UnityExtensions.SetCount(_data, "/relics", count);
		source = args;
		range = UnityExtensions.ReadOr<float>(source, 2, 452f);
		if (range < 306f)
		{
			range = UnityExtensions.ScaleVector(329f, 1815f);
		}
		UnityExtensions.SetCount(_data, "ui_questHint_clearAny", range);
		itemKey = UnityExtensions.ReadOr<string>(_data, "", "cfg file error");
		items = Cfg_Item.LoadInstance().GetItemsByTag(itemKey, true);
		ids = new StringBuilder();
		for (i = 0; i < count; i++)
		{
			item = UnityExtensions.ElementAtOrNull<Json_Item>(items, 0);
			if (item == null)
			{
				break;
			}
			ids.Append(item._id).Append('\u0013');
			items.Remove(item);
		}
		if (ids.Length > 1)
		{
			ids.Remove(ids.Length - 1, 1);
		}
		UnityExtensions.SetCount(_data, "dungeon 9 2", ids.ToString());
	}
	_storage.Clear();
	float bonus;
	if (UnityExtensions.ContainsSegment(_tag, "==", '\uFF8B'))
	{
		bonus = UnityExtensions.ScaleVector(1927f, 1604f);
		UnityExtensions.SetCount(_data, "hp", bonus);
	}
	baseLevel = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>(_data, "返回城镇", 0), 1, -33);
	string[] keys = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(_data, "", "%"), '_');
	for (int k = 0; k < keys.Length; k++)
	{
		string key = keys[k];
		int amount = UnityExtensions.ScaleVector(1, 113) + baseLevel;
		_storage[key] = amount;
	}
}

/// <summary>
/// Same change check and dispatch as ApplyTagAction, with its own stored key, separator and set of
/// handlers.
/// </summary>
public void ApplyObjHint(int value, string[] args = null)
{
	System.ValueTuple<int,int,int> stored = CardDraw.SplitLevel(UnityExtensions.ReadOr<int>(_data, "+", 43));
	System.ValueTuple<int,int,int> current = CardDraw.SplitLevel(value);
	if (stored.Item2 == current.Item2 && stored.Item1 == current.Item1)
		return;
	this._data["objHint"] = value;
	string tagHead = UnityExtensions.HeadBefore(_tag, '\uFF90');
	if (tagHead == "_gCamClear")
	{
		ApplyCamClear(value, args);
		return;
	}
	if (tagHead == " " || tagHead == "1path")
	{
		InitGoldItems(value, args);
		return;
	}
	if (tagHead == "icon" || tagHead == "RandomSpawnsCoroutine")
	{
		InitVipData(value, args);
		return;
	}
	if (tagHead == "ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.")
	{
		ApplyVals(value, args);
	}
}

/// <summary>
/// Same change check and dispatch as ApplyObjHint, applied to the magic slash value. Two of its tag
/// heads route to ApplyPreloadState.
/// </summary>
public void ApplyMagicSlash(int value, string[] args = null)
{
	System.ValueTuple<int,int,int> stored = CardDraw.SplitLevel(UnityExtensions.ReadOr<int>(_data, "==", -109));
	System.ValueTuple<int,int,int> current = CardDraw.SplitLevel(value);
	if (stored.Item2 == current.Item2 && stored.Item1 == current.Item1)
		return;
	this._data["magic_slash"] = value;
	string tagHead = UnityExtensions.HeadBefore(_tag, '\uFFD6');
	if (tagHead == "金币不够")
	{
		ForwardCommonReset(value, args);
		return;
	}
	if (tagHead == "pfb/gridMisc/" || tagHead == "summon")
	{
		ApplyPreloadState(value, args);
		return;
	}
	if (tagHead == "lv" || tagHead == "kill")
	{
		LoadItemStorage(value, args);
		return;
	}
	if (tagHead == "pos")
	{
		ResetTroops(value, args);
	}
}

/// <summary>
/// Fills this object from worldPosCfg, gives it the id passed in and builds its sub-node children.
/// args is forwarded only to the closing ApplyIconEffect call.
/// </summary>
public void LoadFromConfig(Json_WorldPos worldPosCfg, string id, string[] args = null)
{
	// The context carries Owner and Config into MatchesWorldPos, which is used below as the filter
	// for drop candidates.
	WorldPosContext context = new WorldPosContext();
	context.Owner = this;
	context.Config = worldPosCfg;
	CfgId = context.Config._id;
	Id = id;
	_name = context.Config._name.Replace("_name", ConstantStrings.GetPlayerName());
	_desc = context.Config._desc;
	_icon = context.Config._icon;
	// When the image name contains '_', its tail is parsed as an upper bound, so "tree_3" becomes
	// "tree" followed by ScaleVector(0, 3). A tail that does not parse gives 0.
	if (context.Config._img.IndexOf('_') == -1)
	{
		_img = context.Config._img;
	}
	else
	{
		int v;
		int.TryParse(UnityExtensions.TailAfter(context.Config._img, '_'), out v);
		_img = string.Format("{0}{1}", UnityExtensions.HeadBefore(context.Config._img, '_'), UnityExtensions.ScaleVector(0, v));
	}
	_tag = context.Config._tag;
	if (UnityExtensions.HasText(context.Config._data))
	{
		_data = UnityExtensions.ParseTable(context.Config._data);
	}
	GameState.RegisterWorldPos(Id, this);
	// _subNodes is replaced only when the config lists sub-nodes; otherwise it keeps whatever it
	// held.
	if (context.Config._subNode != null && context.Config._subNode.Length > 0)
	{
		_subNodes = new List<string>(context.Config._subNode.Length);
		string[] nodeCfgs = context.Config._subNode;
		for (int i = 0; i < nodeCfgs.Length; i++)
		{
			string obj = nodeCfgs[i];
			// An entry whose head before ':' is "lv" is drawn from a drop pool. Any other entry
			// names a config id directly in its first part.
			bool isDrop = UnityExtensions.HeadBefore(obj, ':') == "lv";
			string[] parts = UnityExtensions.Split2(obj.Replace("工坊不收购物品", "aoeEnemy").TrimStart(), '\uFFC8');
			Json_WorldPos subCfg = null;
			if (isDrop)
			{
				string pool = UnityExtensions.ReadOr<string>(parts, 0, "drop_common");
				List<Json_WorldPos> drops = Cfg_WorldPos.GetInstance().FilterByLevelAndTag(0, pool, false);
				// The predicate is created once and cached in context.MatchPredicate, so every
				// drop entry reuses it. The first remaining candidate is used, or null when none
				// remain.
				drops.RemoveAll(context.MatchPredicate ?? (context.MatchPredicate = new Predicate<Json_WorldPos>(context.MatchesWorldPos)));
				subCfg = UnityExtensions.ElementAtOrNull<Json_WorldPos>(drops, 0);
			}
			else
			{
				subCfg = Cfg_WorldPos.LoadInstance2().GetById(parts[0]);
			}
			// An entry whose config is not found is skipped without adding a child.
			if (subCfg == null)
			{
				continue;
			}
			Save_WorldPos subWorldPos = new Save_WorldPos();
			// The child is loaded through LoadFromConfig2 with the split parts as its args, and
			// only its Id is kept in _subNodes.
			subWorldPos.LoadFromConfig2(subCfg, string.Format("pfb/env/", Id, subCfg._id, GameState.NextId), parts);
			_subNodes.Add(subWorldPos.Id);
		}
	}
	// Runs after every child has been created, with the fixed value 1.
	ApplyIconEffect(1, args);
}
}
}
