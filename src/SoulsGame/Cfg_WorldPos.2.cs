/*
 * Keeps an array of world-position config entries merged from JSON resources and answers lookups
 * by id and filtered queries by level and tag. Each load method reads an array from a resource
 * path and merges it into `_initWorldPosList` by `_id`: a matching entry is replaced in place, a
 * new one is appended, so a later load overrides an earlier one for the same id.
 * `BuildTableFromZero` turns the array into a Hashtable keyed by id, only while
 * `_bufWorldPosTable` is null. `Get` and `GetList` read that table after their ensure calls.
 */
namespace SoulsGame
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    public partial class Cfg_WorldPos : ScriptableObject, IPoolable
    {
        public void Clear()
        {
            // Empties the array so that later loads start from nothing; the lookup table is not
            // touched here.
            _initWorldPosList = new Json_WorldPos[0];
        }
        public void LoadCheckIfAlive()
        {
            Json_WorldPos[] array = ResourceLoader.LoadJson<Json_WorldPos[]>(ResourcePaths.BasePath + "CheckIfAlive", false);
            // When the resource fails to load, the error is logged and the list stays as it was.
            if (array == null)
            {
                UnityEngine.Debug.LogError((object)"野外探索");
                return;
            }
            Json_WorldPos[] arr = array;
            Json_WorldPos[] array2 = arr;
            for (int index = 0; index < array2.Length; index++)
            {
                // A fresh matcher for each entry, so the predicate given to `FindWithIndex`
                // compares against this entry's id only.
                var c = new IdMatcher();
                c.cfg = array2[index];
                // Entries with an empty id are skipped and never reach the list.
                if (!UnityExtensions.IsEmpty(c.cfg._id))
                {
                    (Json_WorldPos found, var idx) = UnityExtensions.FindWithIndex(_initWorldPosList, new Func<Json_WorldPos, bool>(c.MatchesId));
                    if (found != null)
                    {
                        // Replacing at the found index keeps the entry's position. Example: the
                        // list holds x and y, and the load brings a new y and z; the result is x,
                        // the new y, z.
                        _initWorldPosList[idx] = c.cfg;
                    }
                    else
                    {
                        // The result of `Append` is assigned back to the field, so the array grows
                        // by one for each new id.
                        _initWorldPosList = UnityExtensions.Append(_initWorldPosList, c.cfg);
                    }
                }
            }
        }
        public void ClearFromTable()
        {
            // Uses the same replace-or-append merge as the other loaders.
            Json_WorldPos[] array = ResourceLoader.LoadJson<Json_WorldPos[]>(ResourcePaths.BasePath + "", true);
            if (array == null)
            {
                UnityEngine.Debug.LogError((object)"clear");
                return;
            }
            Json_WorldPos[] arr = array;
            Json_WorldPos[] array2 = arr;
            for (int index = 0; index < array2.Length; index++)
            {
                var c = new IdMatcher();
                c.cfg = array2[index];
                if (!UnityExtensions.IsEmpty(c.cfg._id))
                {
                    (Json_WorldPos found, var idx) = UnityExtensions.FindWithIndex(_initWorldPosList, new Func<Json_WorldPos, bool>(c.MatchesId));
                    if (found != null)
                    {
                        _initWorldPosList[idx] = c.cfg;
                    }
                    else
                    {
                        _initWorldPosList = UnityExtensions.Append(_initWorldPosList, c.cfg);
                    }
                }
            }
        }
        public void LoadEffectCards()
        {
            // Uses the same merge; ids already in the list are overwritten by these entries.
            Json_WorldPos[] array = ResourceLoader.LoadJson<Json_WorldPos[]>(ResourcePaths.BasePath + "bravovio_cards", true);
            if (array == null)
            {
                UnityEngine.Debug.LogError((object)"bravovio_flares");
                return;
            }
            Json_WorldPos[] arr = array;
            Json_WorldPos[] array2 = arr;
            for (int index = 0; index < array2.Length; index++)
            {
                var c = new IdMatcher();
                c.cfg = array2[index];
                if (!UnityExtensions.IsEmpty(c.cfg._id))
                {
                    (Json_WorldPos found, var idx) = UnityExtensions.FindWithIndex(_initWorldPosList, new Func<Json_WorldPos, bool>(c.MatchesId));
                    if (found != null)
                    {
                        _initWorldPosList[idx] = c.cfg;
                    }
                    else
                    {
                        _initWorldPosList = UnityExtensions.Append(_initWorldPosList, c.cfg);
                    }
                }
            }
        }
        public void LoadActionPointShortage()
        {
            // Uses the same merge as the loaders above.
            Json_WorldPos[] array = ResourceLoader.LoadJson<Json_WorldPos[]>(ResourcePaths.BasePath + "行动力不足", false);
            if (array == null)
            {
                UnityEngine.Debug.LogError((object)"");
                return;
            }
            Json_WorldPos[] arr = array;
            Json_WorldPos[] array2 = arr;
            for (int index = 0; index < array2.Length; index++)
            {
                var c = new IdMatcher();
                c.cfg = array2[index];
                if (!UnityExtensions.IsEmpty(c.cfg._id))
                {
                    (Json_WorldPos found, var idx) = UnityExtensions.FindWithIndex(_initWorldPosList, new Func<Json_WorldPos, bool>(c.MatchesId));
                    if (found != null)
                    {
                        _initWorldPosList[idx] = c.cfg;
                    }
                    else
                    {
                        _initWorldPosList = UnityExtensions.Append(_initWorldPosList, c.cfg);
                    }
                }
            }
        }
        private void BuildTableFromZero()
        {
            // Once the table exists this does nothing, so it reflects the list as it was at the
            // first build.
            if (_bufWorldPosTable == null)
            {
                _bufWorldPosTable = new Hashtable(_initWorldPosList.Length);
                Json_WorldPos[] array = _initWorldPosList;
                for (int i = 0, len = array.Length; i < len; i++)
                {
                    Json_WorldPos c = array[i];
                    // Duplicate ids keep the last entry, and a null `_id` makes the Hashtable
                    // indexer throw.
                    _bufWorldPosTable[c._id] = c;
                }
            }
        }
        public Json_WorldPos Get(string id)
        {
            EnsureTableFromSource();
            // An unknown id gives null, because the Hashtable indexer returns null for a missing
            // key.
            return _bufWorldPosTable[id] as Json_WorldPos;
        }
        public System.Collections.Generic.List<Json_WorldPos> GetList(int gameLv, string tag, bool IncludeAll = false)
        {
            EnsureBufferTableWide();
            System.Collections.Generic.List<Json_WorldPos> list = new System.Collections.Generic.List<Json_WorldPos>(68);
            var it = _bufWorldPosTable.GetEnumerator();
            for (; it.MoveNext();)
            {
                var val = it.Entry.Value as Json_WorldPos;
                // Only entries at or below the requested level pass; with `gameLv` 3, a level-3
                // entry is kept and a level-4 entry is dropped.
                var check = val._gameLv <= gameLv;
                if (check)
                {
                    // With an empty tag, every entry that passes the level check is returned.
                    var tagLock = UnityExtensions.HasText(tag);
                    if (tagLock)
                    {
                        // `IncludeAll` switches to `ContainsAllTags` with its own separator;
                        // otherwise `ContainsTag` splits on '#'. Entries that fail are skipped by
                        // `continue`.
                        if (IncludeAll)
                        {
                            if (!UnityExtensions.ContainsAllTags(val._tag, tag, unchecked((char)(-21)))) continue;
                        }
                        else
                        {
                            if (!UnityExtensions.ContainsTag(val._tag, tag, '#')) continue;
                        }
                    }
                    list.Add(val);
                }
            }
            // The order follows Hashtable enumeration, not the order of `_initWorldPosList`.
            return list;
        }
    }
}
