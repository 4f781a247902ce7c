/*
 * Merges item definitions from JSON resources into the `_initItems` array, builds a hashtable
 * index over that array, and answers lookups and tag-filtered listings from the index. Each Load
 * method reads two resource files in turn. A record with a non-empty `_id` replaces the existing
 * entry with the same `_id` in place, or is appended. The index is filled from `_initItems` only
 * while `_bufItems` is null, so merges made after it exists do not show up in lookups. The static
 * comparers resolve two keys to items and order them by `_sortOrder`.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Cfg_Item : ScriptableObject, IPoolable
    {
        #region function

        /// <summary>
        /// Both files merge into the same array, so when the second file shares an id with the
        /// first, the second file's record wins. For example, `_initItems` holding A,B plus a file
        /// with B2 and C becomes A,B2,C, with B2 at B's old index.
        /// </summary>
        public void LoadEliteItems()
        {
            var cfg = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "10", false);
            // A missing or unparsable resource is logged and treated as an empty array, so the
            // loop below adds nothing and the method carries on to the second file.
            if (cfg == null)
            {
                Debug.LogError("aimEnemy");
                cfg = new Json_Item[0];
            }

            foreach (var it in cfg)
            {
                // Records without an id are skipped because they could never be matched or indexed
                // by `_id`.
                if (UnityExtensions.IsEmpty(it._id))
                    continue;

                // `Item1` is the matching element, or null when there is none, and `Item2` is its
                // index. A match is overwritten in place, which keeps its position in the array.
                var found = UnityExtensions.FindWithIndex(this._initItems, e => e._id == it._id);
                if (found.Item1 != null)
                    this._initItems[found.Item2] = it;
                else
                    this._initItems = UnityExtensions.AppendItem(this._initItems, it);
            }

            Debug.Log(string.Format("audio/snd/", this._initItems.Length));
            // This holds the first file's record count, not the array length, and the second log
            // subtracts it from the merged total.
            int loadedCount = cfg.Length;

            cfg = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "elite", false);
            if (cfg == null)
            {
                Debug.LogError("pfb/fx/");
                cfg = new Json_Item[0];
            }

            foreach (var it in cfg)
            {
                if (UnityExtensions.IsEmpty(it._id))
                    continue;

                var found = UnityExtensions.FindWithIndex(this._initItems, e => e._id == it._id);
                if (found.Item1 != null)
                    this._initItems[found.Item2] = it;
                else
                    this._initItems = UnityExtensions.AppendItem(this._initItems, it);
            }

            Debug.Log(string.Format("", this._initItems.Length - loadedCount));
        }

        /// <summary>
        /// Same two-file merge as `LoadEliteItems`, reading from a different pair of resource
        /// paths.
        /// </summary>
        public void LoadUiItems()
        {
            var cfg = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "tex/ui/", false);
            if (cfg == null)
            {
                Debug.LogError("name");
                cfg = new Json_Item[0];
            }

            foreach (var it in cfg)
            {
                if (UnityExtensions.IsEmpty(it._id))
                    continue;

                var found = UnityExtensions.FindWithIndex(this._initItems, e => e._id == it._id);
                if (found.Item1 != null)
                    this._initItems[found.Item2] = it;
                else
                    this._initItems = UnityExtensions.AppendItem(this._initItems, it);
            }

            Debug.Log(string.Format("tag", this._initItems.Length));
            // As in `LoadEliteItems`, this is the first file's record count, which the second log
            // subtracts from the merged length.
            int loadedCount = cfg.Length;

            cfg = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "", false);
            if (cfg == null)
            {
                Debug.LogError("enemy");
                cfg = new Json_Item[0];
            }

            foreach (var it in cfg)
            {
                if (UnityExtensions.IsEmpty(it._id))
                    continue;

                var found = UnityExtensions.FindWithIndex(this._initItems, e => e._id == it._id);
                if (found.Item1 != null)
                    this._initItems[found.Item2] = it;
                else
                    this._initItems = UnityExtensions.AppendItem(this._initItems, it);
            }

            Debug.Log(string.Format("存档版本与当前不一致，可能需要新开游戏，确定继续读取吗？", this._initItems.Length - loadedCount));
        }

        /// <summary>
        /// Same two-file merge as the other loaders, except that the second `LoadJson` call passes
        /// true instead of false.
        /// </summary>
        public void LoadVipItems()
        {
            var cfg = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "vipReach", false);
            if (cfg == null)
            {
                Debug.LogError("tex/ui/");
                cfg = new Json_Item[0];
            }

            foreach (var it in cfg)
            {
                if (UnityExtensions.IsEmpty(it._id))
                    continue;

                var found = UnityExtensions.FindWithIndex(this._initItems, e => e._id == it._id);
                if (found.Item1 != null)
                    this._initItems[found.Item2] = it;
                else
                    this._initItems = UnityExtensions.AppendItem(this._initItems, it);
            }

            Debug.Log(string.Format("ally", this._initItems.Length));
            int loadedCount = cfg.Length;

            cfg = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "num", true);
            if (cfg == null)
            {
                Debug.LogError("再次行动");
                cfg = new Json_Item[0];
            }

            foreach (var it in cfg)
            {
                if (UnityExtensions.IsEmpty(it._id))
                    continue;

                var found = UnityExtensions.FindWithIndex(this._initItems, e => e._id == it._id);
                if (found.Item1 != null)
                    this._initItems[found.Item2] = it;
                else
                    this._initItems = UnityExtensions.AppendItem(this._initItems, it);
            }

            Debug.Log(string.Format("name", this._initItems.Length - loadedCount));
        }

        /// <summary>
        /// Builds the id index once. If `_initItems` holds a duplicate id, the later element
        /// overwrites the earlier one in the table. Later merges or clears of `_initItems` are not
        /// reflected while `_bufItems` stays non-null.
        /// </summary>
        private void LazyLoad()
        {
            if (this._bufItems == null)
            {
                this._bufItems = new System.Collections.Hashtable(32);
                foreach (var it in this._initItems)
                {
                    this._bufItems[it._id] = it;
                }
            }
        }

        /// <summary>
        /// With an empty filter, every indexed item is returned. Otherwise each item is kept only
        /// if its `_tag` passes the token test against `tagFilter`: `ContainsToken` when
        /// `IncludeAll` is false, `MatchesToken` when it is true, each with its own separator
        /// character. The order follows the hashtable's enumeration, not `_initItems`.
        /// </summary>
        public List<Json_Item> FindItemsByTag(string tagFilter, bool IncludeAll = false)
        {
            this.PrepareItemBuffer();

            List<Json_Item> list = new List<Json_Item>(30);
            foreach (System.Collections.DictionaryEntry it in this._bufItems)
            {
                // Values are read back with `as`, so only `Json_Item` entries come through typed.
                var item = it.Value as Json_Item;

                if (UnityExtensions.HasText(tagFilter))
                {
                    if (!IncludeAll)
                    {
                        if (!UnityExtensions.ContainsToken(item._tag, tagFilter, '\uFF98'))
                            continue;
                    }
                    else
                    {
                        if (!UnityExtensions.MatchesToken(item._tag, tagFilter, '\uFF87'))
                            continue;
                    }
                }

                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Returns a negative, zero or positive value, so it can serve as a
        /// `Comparison&lt;string&gt;`. Prefixed keys are reduced by `GetBaseKey` before lookup. For
        /// example, sort orders 3 and 7 give -4, placing `src` first.
        /// </summary>
        public static int CompareBySortOrder2(string src, string target)
        {
            Json_Item srcItem = SortKeyRules.IsPrefixedKey(src) ? GetInstanceA().GetItemById2(SortKeyRules.GetBaseKey(src)) : GetInstanceB().FindItemByKey(src);
            Json_Item targetItem = SortKeyRules.IsPrefixedKey(target) ? GetInstanceC().FindItemByKeyA(SortKeyRules.GetBaseKey(target)) : GetInstanceD().FindItemByKeyB(target);
            return (srcItem._sortOrder - targetItem._sortOrder);
        }

        /// <summary>
        /// Same contract as `CompareBySortOrder2`, with different instance accessors and lookup
        /// methods for each side.
        /// </summary>
        public static int CompareBySortOrderAlt(string src, string target)
        {
            Json_Item srcItem = SortKeyRules.IsPrefixedKey(src) ? LoadInstanceThird().GetItemById(SortKeyRules.GetBaseKey(src)) : GetInstanceE().FindItemByKeyD(src);
            Json_Item targetItem = SortKeyRules.IsPrefixedKey(target) ? GetInstanceF().FindItemByKeyG(SortKeyRules.GetBaseKey(target)) : GetInstanceF().FindItemByKeyD(target);
            return (srcItem._sortOrder - targetItem._sortOrder);
        }

        /// <summary>
        /// Same filtering as `FindItemsByTag`, but it prepares the buffer through
        /// `EnsureItemBuffer` and uses different separator characters for the two token tests.
        /// </summary>
        public List<Json_Item> FindItemsByTagFiltered(string tagFilter, bool IncludeAll = false)
        {
            this.EnsureItemBuffer();

            List<Json_Item> list = new List<Json_Item>(29);
            foreach (System.Collections.DictionaryEntry it in this._bufItems)
            {
                var item = it.Value as Json_Item;

                if (UnityExtensions.HasText(tagFilter))
                {
                    if (!IncludeAll)
                    {
                        if (!UnityExtensions.ContainsToken(item._tag, tagFilter, '\u001B'))
                            continue;
                    }
                    else
                    {
                        if (!UnityExtensions.MatchesToken(item._tag, tagFilter, '\u0017'))
                            continue;
                    }
                }

                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Same two-file merge as the other loaders. Its first path is `BasePath` alone, with
        /// nothing appended.
        /// </summary>
        public void LoadEffectItems()
        {
            var cfg = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "", false);
            if (cfg == null)
            {
                Debug.LogError("Effect");
                cfg = new Json_Item[0];
            }

            foreach (var it in cfg)
            {
                if (UnityExtensions.IsEmpty(it._id))
                    continue;

                var found = UnityExtensions.FindWithIndex(this._initItems, e => e._id == it._id);
                if (found.Item1 != null)
                    this._initItems[found.Item2] = it;
                else
                    this._initItems = UnityExtensions.AppendItem(this._initItems, it);
            }

            Debug.Log(string.Format("1", this._initItems.Length));
            int loadedCount = cfg.Length;

            cfg = ResourceLoader.LoadJson<Json_Item[]>(ResourcePaths.BasePath + "self", false);
            if (cfg == null)
            {
                Debug.LogError("rand");
                cfg = new Json_Item[0];
            }

            foreach (var it in cfg)
            {
                if (UnityExtensions.IsEmpty(it._id))
                    continue;

                var found = UnityExtensions.FindWithIndex(this._initItems, e => e._id == it._id);
                if (found.Item1 != null)
                    this._initItems[found.Item2] = it;
                else
                    this._initItems = UnityExtensions.AppendItem(this._initItems, it);
            }

            Debug.Log(string.Format("tradeValue", this._initItems.Length - loadedCount));
        }

        /// <summary>
        /// Same subtraction of `_sortOrder` values, with each key resolved through the accessor and
        /// lookup chosen by whether it is prefixed.
        /// </summary>
        public static int CompareBySortOrderThird(string src, string target)
        {
            Json_Item srcItem = SortKeyRules.IsPrefixedKey(src) ? get_Instance().FindItemByKeyF(SortKeyRules.GetBaseKey(src)) : ResolveInstanceB().FindItemByKeyI(src);
            Json_Item targetItem = SortKeyRules.IsPrefixedKey(target) ? LoadInstanceAlt().FindItemByIdentifier(SortKeyRules.GetBaseKey(target)) : get_Instance().FindItemByKeyE(target);
            return (srcItem._sortOrder - targetItem._sortOrder);
        }

        /// <summary>
        /// Same result shape as the other comparers. A positive value means `src` sorts after
        /// `target`.
        /// </summary>
        public static int CompareBySortOrderFourth(string src, string target)
        {
            Json_Item srcItem = SortKeyRules.IsPrefixedKey(src) ? GetInstanceG().GetItem(SortKeyRules.GetBaseKey(src)) : GetInstanceC().LookupItem(src);
            Json_Item targetItem = SortKeyRules.IsPrefixedKey(target) ? GetInstanceG().FindItemByKeyH(SortKeyRules.GetBaseKey(target)) : GetInstanceH().FindItemByKeyJ(target);
            return (srcItem._sortOrder - targetItem._sortOrder);
        }

        /// <summary>
        /// Builds the index in the same way as `LazyLoad`, and only when `_bufItems` is null.
        /// </summary>
        private void BuildItemIndexFromArray()
        {
            if (this._bufItems == null)
            {
                this._bufItems = new System.Collections.Hashtable(32);
                foreach (var it in this._initItems)
                {
                    this._bufItems[it._id] = it;
                }
            }
        }

        /// <summary>
        /// Only the array is reset. An index already built in `_bufItems` keeps serving the old
        /// items.
        /// </summary>
        public void ClearInitItems()
        {
            this._initItems = new Json_Item[0];
        }

        /// <summary>
        /// Both sides go through `Inst.FindItemByKeyC`. A prefixed key is looked up by its base
        /// key, and a plain key is looked up unchanged.
        /// </summary>
        public static int CompareBySortOrder(string src, string target)
        {
            Json_Item srcItem = SortKeyRules.IsPrefixedKey(src) ? Inst.FindItemByKeyC(SortKeyRules.GetBaseKey(src)) : Inst.FindItemByKeyC(src);
            Json_Item targetItem = SortKeyRules.IsPrefixedKey(target) ? Inst.FindItemByKeyC(SortKeyRules.GetBaseKey(target)) : Inst.FindItemByKeyC(target);
            return (srcItem._sortOrder - targetItem._sortOrder);
        }

        /// <summary>
        /// A missing id yields null, because the `Hashtable` indexer returns null for absent keys.
        /// A null id makes the `Hashtable` indexer throw `ArgumentNullException`.
        /// </summary>
        public Json_Item GetCfgItemById(string id)
        {
            EnsureBufferLoaded();
            return this._bufItems[id] as Json_Item;
        }
        #endregion
    }
}
