/*
 * Keeps an array of item records and lazily indexes them by id in a hashtable, which backs the
 * lookup, tag-filter and sort-comparison methods. An editor step merges two resource sets into the
 * array in turn, replacing records whose id already exists and adding the others. The singleton
 * accessor loads the asset by its type name on first use.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SoulsGame {
    public partial class Cfg_Item: ScriptableObject, IPoolable {
        
        public Json_Item FindItem2(string _id) {
            EnsureItemBuffer();
            return (_bufItems[_id] as Json_Item);
        }

        public Json_Item FindItemByKey(string _id) {
            EnsureItemIndex();
            return (_bufItems[_id] as Json_Item);
        }

        /// <summary>
        /// The index is built only while _bufItems is null, so it holds _initItems as they were at
        /// first use; for duplicate ids the later entry wins.
        /// </summary>
        private void EnsureItemIndex() {
            if(_bufItems == null) {
                _bufItems = new Hashtable(_initItems.Length);
                foreach (var item in _initItems) {
                    _bufItems[item._id] = item;
                }
            }
        }

        /// <summary>
        /// Keys for which IsRefKey is true are first turned into item ids; the result is the plain
        /// difference of sort orders, so orders 3 and 7 give -4 and A sorts first.
        /// </summary>
        public static int CompareSortOrderByKey(string _idA, string _idB) {
            Json_Item itemA = StatCalculator.IsRefKey(_idA) ? GetSortInstance().GetItemById(StatCalculator.ToItemId(_idA)) : GetSortInstance().LookupItem(_idA);
            Json_Item itemB = StatCalculator.IsRefKey(_idB) ? ResolveInstance().FindItem(StatCalculator.ToItemId(_idB)) : LoadInstance2().GetItem(_idB);
            return itemA._sortOrder - itemB._sortOrder;
        }


        /// <summary>
        /// 移除集合中的所有数据
        /// </summary>
        public void ResetItemTable() {
            _initItems = new Json_Item[] { };
        }

        

		#region Editor
		public List<Json_Item> GetUsableByTag(string _type, bool IncludeAll = false) {
			EnsureItemTable();
			List<Json_Item> items = new List<Json_Item>(0xa);

			foreach (DictionaryEntry it in _bufItems) {
				var item = it.Value as Json_Item;
				// An empty _type keeps every item; otherwise IncludeAll picks between matching any
				// given tag and matching all of them.
				if (!UnityExtensions.HasText(_type) || (!IncludeAll && UnityExtensions.ContainsTag(item._tag, _type, '\u0015')) || (IncludeAll && UnityExtensions.ContainsAllTags(item._tag, _type, '\uFFAA'))) {
					items.Add(item);
				}
			}

			return items;
		}
		public void RemoveNodeItems() {
			Json_Item[] items = ResourceLoader._GetObjectsFromRes<Json_Item[]>(ResourcePaths.BasePath + "node", false);
			if (items == null) {
				Debug.LogError("移除");
				return;
			}
			int i;
			foreach (Json_Item tmp in items) {
				ValueTuple<Json_Item, int> item;
				// Records with an empty id are skipped.
				if (!UnityExtensions.IsEmpty(tmp._id)) {
					FirstSlotMatcher local_1 = new FirstSlotMatcher();
					local_1.cfg = tmp;
					item = UnityExtensions.Find<Json_Item>(_initItems, local_1.MatchesItemId);
					// A record with an existing id overwrites that slot in place, so ids stay
					// unique; otherwise it is added to the array.
					if (item.Item1 != null) {
						_initItems[item.Item2] = local_1.cfg;
						continue;
					}
					_initItems = UnityExtensions.ExpandToUse<Json_Item>(_initItems, local_1.cfg);
				}
			}
			Debug.Log(string.Format("runDate", _initItems.Length));
			i = items.Length;
			// The second set is merged the same way, after the first, so it overrides ids shared
			// with it.
			items = ResourceLoader._GetObjectsFromRes<Json_Item[]>(ResourcePaths.BasePath + "crushAble", false);
			if (items == null) {
				Debug.LogError("error json:\n");
				return;
			}
			foreach (Json_Item tmp2 in items) {
				ValueTuple<Json_Item, int> item2;
				if (!UnityExtensions.IsEmpty(tmp2._id)) {
					ExtraRecord local_2 = new ExtraRecord();
					local_2.cfg = tmp2;
					item2 = UnityExtensions.Find<Json_Item>(_initItems, local_2.MatchesNodeItemId);
					if (item2.Item1 != null) {
						_initItems[item2.Item2] = local_2.cfg;
						continue;
					}
					_initItems = UnityExtensions.ExpandToUse<Json_Item>(_initItems, local_2.cfg);
				}
			}
			Debug.Log(string.Format("No camera", (_initItems.Length - i)));
		}

		#endregion

		#region Singleton
		public static Cfg_Item Ins {
			get {
				// A failed load leaves _inst null, so the next access tries again.
				if(_inst == null) {
					_inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item));
				}
				return _inst;
			}
		}
		
		#endregion
        
	}
}
