/*
 * Keeps one ScriptableObject's item table, held both as the `_initItems` array and as the
 * `_bufItems` hashtable keyed by `_id`. Each query first makes sure the hashtable exists, then
 * either looks one id up or walks every entry and keeps those whose `_tag` matches a requested
 * tag. The static comparers resolve two ids to items through lazily loaded shared instances and
 * order them by `_sortOrder`. `RefreshTradeItems` merges two JSON arrays into `_initItems` by id,
 * replacing matches in place and appending new ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Cfg_Item : ScriptableObject, IPoolable
    {
        /// <summary>
        /// Returns every buffered item when `tag` has no text; otherwise it keeps only items whose
        /// `_tag` holds `tag`. The match uses `ContainsTag` with a marker character, or
        /// `ContainsTagMarked` when `hasDust` is set. Each returned list is new, so callers may
        /// change it without touching the buffer.
        /// </summary>
        public List<Json_Item> GetSellableItems(string tag, bool hasDust = false)
        {
            EnsureItemBufferA();

            // Sized to the full buffer, which is the upper bound when no filter applies.
            var result = new List<Json_Item>(_bufItems.Count);
            // A Hashtable gives no defined enumeration order, so callers that need a stable order
            // must sort the result themselves.
            foreach (DictionaryEntry entry in _bufItems)
            {
                // The `as` cast gives null for any value that is not a `Json_Item`, and a null
                // item would fail at the `_tag` read below.
                var item = entry.Value as Json_Item;
                if (UnityExtensions.HasText(tag))
                {
                    if (!hasDust)
                    {
                        if (!UnityExtensions.ContainsTag(item._tag, tag, '\uFFB2'))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!UnityExtensions.ContainsTagMarked(item._tag, tag, 's'))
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
        /// A Hashtable indexer returns null for a missing key rather than throwing, so an unknown
        /// id yields null here. A null id throws instead.
        /// </summary>
        public Json_Item GetItem(string id)
        {
            BuildItemLookup();
            return _bufItems[id] as Json_Item;
        }

        /// <summary>
        /// Each side looks its id up by one of two routes, chosen by `SortKeyRules.HasSuffix`. A
        /// suffixed key is stripped first and then looked up.
        /// </summary>
        public static int CompareBySortOrder3(string first, string second)
        {
            var cfgB = SortKeyRules.HasSuffix(first)
                ? GetInstanceA().FindItemByKeyF(SortKeyRules.StripSuffix(first))
                : FetchInstance().FindItemByRef(first);
            var cfgA = SortKeyRules.HasSuffix(second)
                ? ResolveInstanceD().FindItem(SortKeyRules.StripSuffix(second))
                : GetInstanceB().GetItem(second);
            // Subtraction gives the sign a sort needs. With sort orders 3 and 7 it returns -4, so
            // the first id comes first in an ascending sort. If either lookup gave null, this read
            // throws a NullReferenceException.
            return cfgB._sortOrder - cfgA._sortOrder;
        }

        /// <summary>
        /// Same filter as `GetSellableItems`, but it uses different marker characters and ensures
        /// the buffer through another method.
        /// </summary>
        public List<Json_Item> GetTaggedItems(string tag, bool hasDust = false)
        {
            EnsureItemBufferB();

            var result = new List<Json_Item>(_bufItems.Count);
            foreach (DictionaryEntry entry in _bufItems)
            {
                var item = entry.Value as Json_Item;
                if (UnityExtensions.HasText(tag))
                {
                    if (!hasDust)
                    {
                        if (!UnityExtensions.ContainsTag(item._tag, tag, '\uFFAD'))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!UnityExtensions.ContainsTagMarked(item._tag, tag, '\uFFEF'))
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
        /// Same tag filtering as the other list queries, with its own marker characters.
        /// </summary>
        public List<Json_Item> GetDroppableItems(string tag, bool hasDust = false)
        {
            EnsureItemBufferC();

            var result = new List<Json_Item>(_bufItems.Count);
            foreach (DictionaryEntry entry in _bufItems)
            {
                var item = entry.Value as Json_Item;
                if (UnityExtensions.HasText(tag))
                {
                    if (!hasDust)
                    {
                        if (!UnityExtensions.ContainsTag(item._tag, tag, '\uFFE4'))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!UnityExtensions.ContainsTagMarked(item._tag, tag, '\u0019'))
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
        /// Same pattern as `CompareBySortOrder3`: suffixed keys are stripped before lookup, and the
        /// result is the first item's `_sortOrder` minus the second's.
        /// </summary>
        public static int CompareBySortOrderA(string first, string second)
        {
            var cfgB = SortKeyRules.HasSuffix(first)
                ? GetInstanceC().FindItemByKeyF(SortKeyRules.StripSuffix(first))
                : GetInstanceD().FindItemByKeyG(first);
            var cfgA = SortKeyRules.HasSuffix(second)
                ? GetInstanceE().FindItemByKeyC(SortKeyRules.StripSuffix(second))
                : GetInstanceF().FindItemByKeyE(second);
            return cfgB._sortOrder - cfgA._sortOrder;
        }

        /// <summary>
        /// Returns null when `id` is not a key in the buffer.
        /// </summary>
        public Json_Item FindItemByCode(string id)
        {
            EnsureItemBuffer35();
            return _bufItems[id] as Json_Item;
        }

        /// <summary>
        /// Builds the buffer only while it is null, so later changes to `_initItems` do not show up
        /// in an existing buffer. With repeated ids, the later array entry overwrites the earlier
        /// one under the same key.
        /// </summary>
        private void EnsureItemBuffer2()
        {
            if (_bufItems == null)
            {
                _bufItems = new Hashtable(_initItems.Length);
                foreach (var item in _initItems)
                {
                    _bufItems[item._id] = item;
                }
            }
        }

        /// <summary>
        /// Same lazy build as `EnsureItemBuffer2`, done with an index loop. An empty `_initItems`
        /// gives an empty hashtable, and every lookup then returns null.
        /// </summary>
        private void EnsureItemBufferFromSecond()
        {
            if (_bufItems == null)
            {
                _bufItems = new Hashtable(_initItems.Length);
                for (var i = 0; i < _initItems.Length; i++)
                {
                    var item = _initItems[i];
                    _bufItems[item._id] = item;
                }
            }
        }

        public Json_Item FindItemByKeyB(string id)
        {
            EnsureItemBuffer167();
            return _bufItems[id] as Json_Item;
        }

        public Json_Item FindItemByKey2(string id)
        {
            EnsureItemBufferF();
            return _bufItems[id] as Json_Item;
        }

        /// <summary>
        /// Filters equippable candidates the same way as the other list queries, with its own
        /// marker pair.
        /// </summary>
        public List<Json_Item> GetEquippableItems(string tag, bool hasDust = false)
        {
            EnsureItemBufferD();

            var result = new List<Json_Item>(_bufItems.Count);
            foreach (DictionaryEntry entry in _bufItems)
            {
                var item = entry.Value as Json_Item;
                if (UnityExtensions.HasText(tag))
                {
                    if (!hasDust)
                    {
                        if (!UnityExtensions.ContainsTag(item._tag, tag, '\uFFC4'))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!UnityExtensions.ContainsTagMarked(item._tag, tag, 'u'))
                        {
                            continue;
                        }
                    }
                }

                result.Add(item);
            }

            return result;
        }

        public Json_Item FindItemByKeyD(string id)
        {
            EnsureItemBufferD();
            return _bufItems[id] as Json_Item;
        }

        public Json_Item FindItemByKeyE(string id)
        {
            EnsureItemBufferG();
            return _bufItems[id] as Json_Item;
        }

        /// <summary>
        /// Resolves each side through a different shared instance depending on the suffix. The
        /// difference of the two `_sortOrder` values is the comparison result.
        /// </summary>
        public static int CompareBySortOrderB(string first, string second)
        {
            var cfgB = SortKeyRules.HasSuffix(first)
                ? Inst.FindItemByKeyF(SortKeyRules.StripSuffix(first))
                : GetInstanceG().FindItemByKeyA(first);
            var cfgA = SortKeyRules.HasSuffix(second)
                ? GetSharedInstance().GetItem(SortKeyRules.StripSuffix(second))
                : FetchInstance().FindItemByKeyI(second);
            return cfgB._sortOrder - cfgA._sortOrder;
        }

        /// <summary>
        /// Same tag filtering, with its own marker pair.
        /// </summary>
        public List<Json_Item> GetConsumableItems(string tag, bool hasDust = false)
        {
            EnsureItemBufferE();

            var result = new List<Json_Item>(_bufItems.Count);
            foreach (DictionaryEntry entry in _bufItems)
            {
                var item = entry.Value as Json_Item;
                if (UnityExtensions.HasText(tag))
                {
                    if (!hasDust)
                    {
                        if (!UnityExtensions.ContainsTag(item._tag, tag, '\uFF86'))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!UnityExtensions.ContainsTagMarked(item._tag, tag, '0'))
                        {
                            continue;
                        }
                    }
                }

                result.Add(item);
            }

            return result;
        }

        public Json_Item EnsureItemBufferOnce(string id)
        {
            EnsureItemBufferG();
            return _bufItems[id] as Json_Item;
        }

        public Json_Item FindItemByRef(string id)
        {
            EnsureItemBufferA();
            return _bufItems[id] as Json_Item;
        }

        /// <summary>
        /// Loads the asset named "Cfg_Item" from a Resources folder on first use and caches it in
        /// the static `_inst`. If the load finds nothing, `_inst` stays null, so the next call
        /// tries again.
        /// </summary>
        public static Cfg_Item GetInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item));
            }
            return _inst;
        }

        /// <summary>
        /// Sets an empty array rather than null, so loops over `_initItems` and `_initItems.Length`
        /// keep working.
        /// </summary>
        public void ResetInitItems3()
        {
            _initItems = new Json_Item[0];
        }

        /// <summary>
        /// Mixes four different lookup routes, two per side, chosen by whether each key carries the
        /// suffix.
        /// </summary>
        public static int CompareBySortOrderC(string first, string second)
        {
            var cfgB = SortKeyRules.HasSuffix(first)
                ? FetchInstance().FindItemByRef(SortKeyRules.StripSuffix(first))
                : GetInstanceH().FindItemByKeyH(first);
            var cfgA = SortKeyRules.HasSuffix(second)
                ? GetInstanceI().FindItemByKeyJ(SortKeyRules.StripSuffix(second))
                : GetInstance().FindItemByKeyD(second);
            return cfgB._sortOrder - cfgA._sortOrder;
        }

        /// <summary>
        /// Shares the `_inst` cache with `GetInstance`, so both return the same object once either
        /// has loaded it.
        /// </summary>
        public static Cfg_Item GetSharedInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Item>(nameof(Cfg_Item));
            }
            return _inst;
        }

        /// <summary>
        /// Merges two JSON arrays into `_initItems`: "rand" first, then "self". Any id present in
        /// both ends up with the "self" entry. `_bufItems` is not rebuilt here, so a buffer built
        /// before this call keeps its old entries.
        /// </summary>
        public void RefreshTradeItems()
        {
            var arr = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "rand", true);
            // A failed first load returns before anything changes.
            if (arr == null)
            {
                Debug.LogError($"isDaysPast");
                return;
            }

            foreach (var cur in arr)
            {
                // Entries with an empty id are skipped, so they can neither replace nor be added.
                if (!UnityExtensions.IsEmpty(cur._id))
                {
                    // A null `sameNameItem` means no entry with this id exists yet, and the entry
                    // is then appended.
                    var (sameNameItem, idxbuf) = UnityExtensions.FindWithIndex(_initItems, a => a._id == cur._id);
                    if (sameNameItem != null)
                    {
                        _initItems[idxbuf] = cur;
                    }
                    else
                    {
                        _initItems = UnityExtensions.Append(_initItems, cur);
                    }
                }
            }
            Debug.Log($"mon {_initItems.Length}");

            // Holds the number of entries read from the first file, taken before `arr` is
            // overwritten by the second load.
            int beginCount = arr.Length;
            arr = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "self", true);
            // A failed second load returns with the "rand" merge already applied to `_initItems`.
            if (arr == null)
            {
                Debug.LogError($"trade");
                return;
            }

            for (var i = 0; i < arr.Length; i++)
            {
                var cur = arr[i];
                if (!UnityExtensions.IsEmpty(cur._id))
                {
                    var (sameNameItem, idxbuf) = UnityExtensions.FindWithIndex(_initItems, a => a._id == cur._id);
                    if (sameNameItem != null)
                    {
                        _initItems[idxbuf] = cur;
                    }
                    else
                    {
                        _initItems = UnityExtensions.Append(_initItems, cur);
                    }
                }
            }
            // Logs the final array length minus `beginCount`. For example, a final length of 13
            // with four entries read from "rand" logs 9.
            Debug.Log($"ui_navi{_initItems.Length - beginCount}");
        }
    }
}
