/*
 * Holds item configuration entries in _initItems and answers lookups from _bufItems. Each getter
 * first builds that table with its own initializer, then indexes it by id. The two merge methods
 * load Json_Item arrays from resource paths and fold them into _initItems in two passes, replacing
 * entries whose _id already exists and appending the rest. FilterItems walks the buffered table
 * and keeps items whose _tag matches a key. The static comparers resolve two keys to items and
 * order them by _sortOrder, and the shared instance is loaded lazily from Resources.
 */
#region using
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
#endregion
namespace SoulsGame
{ 
	public partial class Cfg_Item : ScriptableObject, IPoolable
	{
		/// <summary>
		/// Builds the id buffer before indexing; the as cast yields null when the stored value is
		/// not a Json_Item.
		/// </summary>
		public Json_Item GetItem(string data_id)
		{
			initBufById();
			return _bufItems[data_id] as Json_Item;
		}
		/// <summary>
		/// Both passes use the same upsert: an entry whose _id is already present overwrites it in
		/// place, so the second pass wins on duplicates, and entries with an empty _id are skipped.
		/// If the second load returns null, changes from the first pass stay in _initItems.
		/// </summary>
		public void MergeHitCardItems()
		{
			var jsons = ResourceLoader.GetDelegateJsons<Json_Item[]>(ResourcePaths.BasePath + "", false);
			if (jsons == null)
			{
				Debug.LogError("hitCard");
				return;
			}
			foreach (var j in jsons)
			{
				var cfg = j;
				if (!UnityExtensions.IsEmpty(j._id))
				{
					(var found, var index) = UnityExtensions.FindWithIndex(_initItems, q => q._id == cfg._id);
					if (found != null)
						_initItems[index] = cfg;
					else
						_initItems = UnityExtensions.Append(_initItems, cfg);
				}
			}

			Debug.Log(string.Format("atk", _initItems.Length));

			var baseCount = jsons.Length;
			var extraJsons = ResourceLoader.GetDelegateJsons<Json_Item[]>(ResourcePaths.BasePath + "", true);
			if (extraJsons == null)
			{
				Debug.LogError("wave");
				return;
			}
			Json_Item[] cfgs = extraJsons;
			foreach (var item in cfgs)
			{
				var cfg = item;
				if (!UnityExtensions.IsEmpty(item._id))
				{
					(var found, var index) = UnityExtensions.FindWithIndex(_initItems, q => q._id == cfg._id);
					if (found != null)
						_initItems[index] = cfg;
					else
						_initItems = UnityExtensions.Append(_initItems, cfg);
				}
			}
			// Subtracts the first batch size from the final total; for example, 4 first-pass
			// entries and a final array of 6 log 2.
			Debug.Log(string.Format("_name", _initItems.Length - baseCount));
		}
		/// <summary>
		/// The first call loads the asset named after the class and caches it in _inst, and later
		/// calls return that object. If the load returns null, _inst stays null and the next call
		/// tries again.
		/// </summary>
		public static Cfg_Item LoadInstance()
		{
			if (_inst == null)
			{
				_inst = Resources.Load<Cfg_Item>(typeof(Cfg_Item).Name);
			}
			return _inst;
		}
		/// <summary>
		/// Applies the same two-pass upsert as MergeHitCardItems, starting with the skills folder.
		/// </summary>
		public void MergeSkillItems()
		{
			var jsons = ResourceLoader.GetDelegateJsons<Json_Item[]>(ResourcePaths.BasePath + "pfb/skills/", true);
			if (jsons == null)
			{
				Debug.LogError("{0}_{1}{2}");
				return;
			}
			foreach (var j in jsons)
			{
				var cfg = j;
				if (!UnityExtensions.IsEmpty(j._id))
				{
					(var found, var index) = UnityExtensions.FindWithIndex(_initItems, q => q._id == cfg._id);
					if (found != null)
						_initItems[index] = cfg;
					else
						_initItems = UnityExtensions.Append(_initItems, cfg);
				}
			}

			Debug.Log(string.Format("melee", _initItems.Length));

			var baseCount = jsons.Length;
			var extraJsons = ResourceLoader.GetDelegateJsons<Json_Item[]>(ResourcePaths.BasePath + "tk2d/BlendVertexColor", false);
			if (extraJsons == null)
			{
				Debug.LogError("collect");
				return;
			}
			Json_Item[] cfgs = extraJsons;
			for (int i = 0; i < cfgs.Length; i++)
			{
				var item = cfgs[i];
				var cfg = item;
				if (!UnityExtensions.IsEmpty(item._id))
				{
					(var found, var index) = UnityExtensions.FindWithIndex(_initItems, q => q._id == cfg._id);
					if (found != null)
						_initItems[index] = cfg;
					else
						_initItems = UnityExtensions.Append(_initItems, cfg);
				}
			}
			Debug.Log(string.Format("enemy", _initItems.Length - baseCount));
		}
		public void ClearItems()
		{
			// Keeps _initItems non-null, so a later merge starts from zero entries.
			_initItems = new Json_Item[] {};
		}
		public List<Json_Item> FilterItems(string key, bool ignoreTag = false)
		{
			initBufByTag();
			List<Json_Item> result = new List<Json_Item>(67);
			foreach (DictionaryEntry j in _bufItems)
			{
				var item = j.Value as Json_Item;
				if (UnityExtensions.HasText(key))
				{
					if(!ignoreTag)
					{
						if (!UnityExtensions.ContainsTag(item._tag, key, '\u0018'))
						{
							continue;
						}
					}
					else
					{
						if (!UnityExtensions.StartsWithTag(item._tag, key, '1'))
						{
							continue;
						}
					}
				}
				result.Add(item);
			}
			return result;
		}
		/// <summary>
		/// Returns the difference of the two _sortOrder values, so lower values sort first; for
		/// example, 3 and 7 give -4. Rule keys pass through ToItemKey before lookup.
		/// </summary>
		public static int CompareSortOrder2(string a, string b)
		{
			Json_Item first = SortKeyRules.IsRuleKey(a) ? FetchInstance().FindItem(SortKeyRules.ToItemKey(a)) : ResolveInstance().FindItemById(a);
			Json_Item second = SortKeyRules.IsRuleKey(b) ? get_Instance().EnsureItemBufferOnce(SortKeyRules.ToItemKey(b)) : GetFallbackInstance().FindItem(b);
			return first._sortOrder - second._sortOrder;
		}
		/// <summary>
		/// Same lookup as GetItem, but the buffer is built from the item array first.
		/// </summary>
		public Json_Item GetItemFromIndex(string data_id)
		{
			BuildItemIndexFromArray();
			return _bufItems[data_id] as Json_Item;
		}
		/// <summary>
		/// Uses the same ordering as CompareSortOrder2 with different instance accessors and
		/// lookups.
		/// </summary>
		public static int CompareSortOrderViaInst(string a, string b)
		{
			Json_Item first = SortKeyRules.IsRuleKey(a) ? Inst.FindItemByKey(SortKeyRules.ToItemKey(a)) : GetFallbackInstance().FindItemByKeyI(a);
			Json_Item second = SortKeyRules.IsRuleKey(b) ? GetCodeInstance().FindItemByCode(SortKeyRules.ToItemKey(b)) : GetKeyInstance().FindItemByKeyI(b);
			return first._sortOrder - second._sortOrder;
		}
		public static int CompareSortOrderViaLoad(string a, string b)
		{
			Json_Item first = SortKeyRules.IsRuleKey(a) ? LoadInstance().FindItemByRule(SortKeyRules.ToItemKey(a)) : GetFallbackInstance().FindItemByName(a);
			Json_Item second = SortKeyRules.IsRuleKey(b) ? GetRuleInstance().FindItem(SortKeyRules.ToItemKey(b)) : GetLookupInstance().FindItemByKeyI(b);
			return first._sortOrder - second._sortOrder;
		}
		/// <summary>
		/// Shares _inst with LoadInstance, so both return the same cached asset.
		/// </summary>
		public static Cfg_Item LoadInstanceAlt()
		{
			if (_inst == null)
			{
				_inst = Resources.Load<Cfg_Item>(typeof(Cfg_Item).Name);
			}
			return _inst;
		}
		public Json_Item GetItemCached(string data_id)
		{
			initBufCached();
			return _bufItems[data_id] as Json_Item;
		}
	}
}
