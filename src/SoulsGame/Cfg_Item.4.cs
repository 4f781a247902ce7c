/*
 * Looks up and filters item config entries held in a Hashtable, _bufItems, keyed by each item's
 * _id and filled from the _initItems array, and merges JSON item tables into that array. Each
 * lookup or filter method first calls a setup method so the table exists before it is read. The
 * static instance getters lazily load one shared Cfg_Item asset from Resources into _inst, and the
 * static compare methods use such an instance to order two ids by _sortOrder. ReShuffle rewrites
 * _initItems from a main JSON table and then an elite table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	public partial class Cfg_Item : ScriptableObject, IPoolable
	{
		/// <summary>
		/// Returns every item when tagSubstr has no text. Otherwise IncludeAll picks IsBitmapTagAnd
		/// over IsBitmapTagMinus as the match test, each given the item's _tag, the query and a
		/// character argument. The result follows Hashtable enumeration order, so callers must not
		/// rely on any ordering.
		/// </summary>
		public List<Json_Item> GetRarityItems(string tagSubstr, bool IncludeAll = false)
		{
			EnsureItemBuffer167();
			// The capacity only presizes the list and does not limit how many items are returned.
			var items = new List<Json_Item>(85);
			foreach (DictionaryEntry d in _bufItems)
			{
				var cfg = d.Value as Json_Item;
				if (UnityExtensions.HasText(tagSubstr))
				{
					if (IncludeAll)
					{
                        if (!UnityExtensions.IsBitmapTagAnd(cfg._tag, tagSubstr, '\uFF81'))
                            continue;
					}
                    else
					{
					    if (!UnityExtensions.IsBitmapTagMinus(cfg._tag, tagSubstr, '\u0007'))
						    continue;
					}
				}
				items.Add(cfg);
			}
			return items;
		}

		/// <summary>
		/// Returns null when no item has this id, since the Hashtable indexer gives null for a
		/// missing key; a null id makes the indexer throw.
		/// </summary>
		public Json_Item GetItemById(string id)
		{
			EnsureItemBuffer();
			return _bufItems[id] as Json_Item;
		}

		public void InitializeItems()
		{
			// Only the source array is emptied. A _bufItems table that is already built keeps its
			// entries, because EnsureItemBuffer rebuilds only while _bufItems is null.
			_initItems = new Json_Item[0];
		}

		public static Cfg_Item Inst2()
		{
			// If the asset is not found, Resources.Load returns null and the load is tried again
			// on the next call.
			if (_inst == null)
				_inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item));
			return _inst;
		}

		/// <summary>
		/// Filters the same way as GetRarityItems, differing only in the setup call, the list
		/// capacity and the characters passed to the tag tests.
		/// </summary>
		public List<Json_Item> GetRarityItems2(string tagSubstr, bool IncludeAll = false)
		{
			EnsureItemBufferB();
			var items = new List<Json_Item>(90);
			foreach (DictionaryEntry d in _bufItems)
			{
				var cfg = d.Value as Json_Item;
				if (UnityExtensions.HasText(tagSubstr))
				{
					if (IncludeAll)
					{
                        if (!UnityExtensions.IsBitmapTagAnd(cfg._tag, tagSubstr, '\uFF94'))
                            continue;
					}
                    else
					{
					    if (!UnityExtensions.IsBitmapTagMinus(cfg._tag, tagSubstr, '\uFFE2'))
						    continue;
					}
				}
				items.Add(cfg);
			}
			return items;
		}

		public List<Json_Item> GetRarityItems3(string tagSubstr, bool IncludeAll = false)
		{
			EnsureBuffer();
			var items = new List<Json_Item>();
			foreach (DictionaryEntry d in _bufItems)
			{
				var cfg = d.Value as Json_Item;
				if (UnityExtensions.HasText(tagSubstr))
				{
					if (IncludeAll)
					{
                        if (!UnityExtensions.IsBitmapTagAnd(cfg._tag, tagSubstr, '\uFFB6'))
                            continue;
					}
                    else
					{
					    if (!UnityExtensions.IsBitmapTagMinus(cfg._tag, tagSubstr, '\uFF86'))
						    continue;
					}
				}
				items.Add(cfg);
			}
			return items;
		}

		public List<Json_Item> GetItemsByTagD(string tagSubstr, bool IncludeAll = false)
		{
			EnsureItemBufferC();
			var items = new List<Json_Item>();
			foreach (DictionaryEntry d in _bufItems)
			{
				var cfg = d.Value as Json_Item;
				if (UnityExtensions.HasText(tagSubstr))
				{
					if (IncludeAll)
					{
                        if (!UnityExtensions.IsBitmapTagAnd(cfg._tag, tagSubstr, 'O'))
                            continue;
					}
                    else
					{
					    if (!UnityExtensions.IsBitmapTagMinus(cfg._tag, tagSubstr, '.'))
						    continue;
					}
				}
				items.Add(cfg);
			}
			return items;
		}

		public static Cfg_Item Inst3()
		{
			if (_inst == null)
				_inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item));
			return _inst;
		}

		void EnsureItemBuffer()
		{
			// The table is built once, so later changes to _initItems are not seen until _bufItems
			// is set back to null.
			if (_bufItems == null)
			{
				_bufItems = new Hashtable(41);
				foreach (var item in _initItems)
				{
					// Assigning by key means a later item with the same _id replaces an earlier
					// one, so the last entry in _initItems wins.
					_bufItems[item._id] = item;
				}
			}
		}

		public static int CompareItem(string id, string other)
		{
			// An id that SortKeyRules recognises as a key is converted with ToKey and looked up by
			// key; any other id is looked up directly.
			var item = SortKeyRules.IsKey(id) ? ResolveInstance().FindItemByKey(SortKeyRules.ToKey(id)) : Cfg_Item.Inst.GetItemCached(id);
			var itemOther = SortKeyRules.IsKey(other) ? LoadSharedInstance().FindItemByKeyA(SortKeyRules.ToKey(other)) : GetSharedInstance().FindItemByKey2(other);
			// A negative result puts id before other: sort orders 3 and 7 give 3 - 7 = -4.
			return item._sortOrder - itemOther._sortOrder;
		}

		public List<Json_Item> GetRarityItems5(string tagSubstr, bool IncludeAll = false)
		{
			EnsureItemBufferD();
			var items = new List<Json_Item>(64);
			foreach (DictionaryEntry d in _bufItems)
			{
				var cfg = d.Value as Json_Item;
				if (UnityExtensions.HasText(tagSubstr))
				{
					if (IncludeAll)
					{
                        if (!UnityExtensions.IsBitmapTagAnd(cfg._tag, tagSubstr, '\uFFAB'))
                            continue;
					}
                    else
					{
					    if (!UnityExtensions.IsBitmapTagMinus(cfg._tag, tagSubstr, '9'))
						    continue;
					}
				}
				items.Add(cfg);
			}
			return items;
		}

		public static Cfg_Item ResolveInstanceD()
		{
			if (_inst == null)
				_inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item));
			return _inst;
		}

		/// <summary>
		/// Same ordering rule as CompareItem, with each id resolved through different instance
		/// getters and lookup methods.
		/// </summary>
		public static int CompareItem2(string id, string other)
		{
			var item = SortKeyRules.IsKey(id) ? ReadInstance().FindItemByKeyB(SortKeyRules.ToKey(id)) : LoadInstance().GetItemByIdB(id);
			var itemOther = SortKeyRules.IsKey(other) ? ResolveInstanceB().FindItemByKeyC(SortKeyRules.ToKey(other)) : FetchInstance().FindItemByKey2(other);
			return item._sortOrder - itemOther._sortOrder;
		}

		public static int CompareItem3(string id, string other)
		{
			var item = SortKeyRules.IsKey(id) ? ResolveInstanceB().FindItemByKeyD(SortKeyRules.ToKey(id)) : LoadInstanceAlt().GetItemByIdC(id);
			var itemOther = SortKeyRules.IsKey(other) ? GetInstance().FindItemByKeyE(SortKeyRules.ToKey(other)) : GetSharedInstance().GetItemByIdD(other);
			return item._sortOrder - itemOther._sortOrder;
		}

		public Json_Item FindItemByKeyA(string id)
		{
			EnsureItemBuffer167();
			return _bufItems[id] as Json_Item;
		}

		public static Cfg_Item ResolveInstanceB()
		{
			if (_inst == null)
				_inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item));
			return _inst;
		}

		public static int CompareItem4(string id, string other)
		{
			var item = SortKeyRules.IsKey(id) ? get_Instance().FindItemByKeyF(SortKeyRules.ToKey(id)) : LoadInstanceAgain().GetItemById2(id);
			var itemOther = SortKeyRules.IsKey(other) ? ObtainInstance().FindItemByRef(SortKeyRules.ToKey(other)) : AcquireInstance().LookupItem(other);
			return item._sortOrder - itemOther._sortOrder;
		}

		public List<Json_Item> GetRarityItems6(string tagSubstr, bool IncludeAll = false)
		{
			EnsureItemBufferFromSecond();
			var items = new List<Json_Item>();
			foreach (DictionaryEntry d in _bufItems)
			{
				var cfg = d.Value as Json_Item;
				if (UnityExtensions.HasText(tagSubstr))
				{
					if (IncludeAll)
					{
                        if (!UnityExtensions.IsBitmapTagAnd(cfg._tag, tagSubstr, '5'))
                            continue;
					}
                    else
					{
					    if (!UnityExtensions.IsBitmapTagMinus(cfg._tag, tagSubstr, '\uFF83'))
						    continue;
					}
				}
				items.Add(cfg);
			}
			return items;
		}

		/// <summary>
		/// Same lookup as GetItemById but prepared through BuildItemIndexFromArray; an unknown id
		/// gives null.
		/// </summary>
		public Json_Item LookupItem(string id)
		{
			BuildItemIndexFromArray();
			return _bufItems[id] as Json_Item;
		}

		public List<Json_Item> GetItemsByTagG(string tagSubstr, bool IncludeAll = false)
		{
			EnsureItemBufferFromSecond();
			var items = new List<Json_Item>();
			foreach (DictionaryEntry d in _bufItems)
			{
				var cfg = d.Value as Json_Item;
				if (UnityExtensions.HasText(tagSubstr))
				{
					if (IncludeAll)
					{
                        if (!UnityExtensions.IsBitmapTagAnd(cfg._tag, tagSubstr, '\uFF9A'))
                            continue;
					}
                    else
					{
					    if (!UnityExtensions.IsBitmapTagMinus(cfg._tag, tagSubstr, '\uFFB8'))
						    continue;
					}
				}
				items.Add(cfg);
			}
			return items;
		}

		public void ResetInitItems()
		{
			_initItems = new Json_Item[0];
		}

		public static Cfg_Item Inst4()
		{
			if (_inst == null)
				_inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item));
			return _inst;
		}

		/// <summary>
		/// Only _initItems is changed here, and _bufItems is left as it was.
		/// </summary>
		public void ReShuffle()
		{
			var cfgs = ResourceLoader.JsonToObj<Json_Item[]>($"{ResourcePaths.BasePath}", true);
			if (cfgs == null)
			{
				Debug.LogError($"读取Item表失败,检查json是否生成,先点击刷新表,如果失败则未打包,请手动操作");
				// Returning here leaves _initItems unchanged and skips the elite table.
				return;
			}
			foreach (var cfg in cfgs)
			{
				// Entries with an empty _id are skipped and never reach _initItems.
				if (!UnityExtensions.IsEmpty(cfg._id))
				{
					// Item1 holds the last entry with a matching _id, or null, and Item2 holds its
					// index. This lets a re-read table update entries in place instead of adding
					// copies.
					var tpl1 = UnityExtensions.LastIndexOf(_initItems, es => es._id == cfg._id);
					if (tpl1.Item1 != null)
					{
						_initItems[tpl1.Item2] = cfg;
					}
					else
					{
						_initItems = UnityExtensions.Add(_initItems, cfg);
					}
				}
			}
			Debug.Log($"先将主item表打包 item数量: {_initItems.Length}");
			// cnt is the number of entries read from the main table, not the number that were
			// added.
			int cnt = cfgs.Length;
			// The elite table is read from the same base path with the suffix appended. It is
			// merged after the main table, so an elite entry replaces a main entry with the same
			// _id.
			cfgs = ResourceLoader.JsonToObj<Json_Item[]>($"{ResourcePaths.BasePath}" + "elite", true);
			if (cfgs == null)
			{
				Debug.LogError($"读取Item表 elite{cfgs}失败,检查json是否生成,先点击刷新表,如果失败则未打包,请手动操作");
				// The main table's merge has already been applied when this return is taken.
				return;
			}
			foreach (var cfg in cfgs)
			{
				if (!UnityExtensions.IsEmpty(cfg._id))
				{
					var tpl1 = UnityExtensions.LastIndexOf(_initItems, et => et._id == cfg._id);
					if (tpl1.Item1 != null)
					{
						_initItems[tpl1.Item2] = cfg;
					}
					else
					{
						_initItems = UnityExtensions.Add(_initItems, cfg);
					}
				}
			}
			// Example: starting from an empty array, a main table of 10 distinct ids and an elite
			// table that adds 3 new ids give 13 - 10 = 3.
			Debug.Log($"再打包额外的item表（战斗中用到的） parry数量: {_initItems.Length - cnt}");
		}
	}
}
