/*
 * Holds world-position config rows as a Unity ScriptableObject singleton. The static accessors
 * lazily load one shared asset through Resources and cache it in _inst. Each merge method reads
 * one JSON array from under ResourcePaths.BasePath and folds it into _initWorldPosList, replacing
 * rows whose id matches and appending the rest. Lookups and the level filter read
 * _bufWorldPosTable, a Hashtable keyed by _id. The two index builders shown here fill that table
 * only while it is null, so rows merged or cleared after it exists stay invisible to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    public partial class Cfg_WorldPos : ScriptableObject, IPoolable
    {
        /// <summary>
        /// Loads the asset named after the class from a Resources folder and caches it in _inst,
        /// which every static accessor shares. If no such asset exists, Resources.Load returns
        /// null, so each later call tries the load again.
        /// </summary>
        public static Cfg_WorldPos Inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = Resources.Load<Cfg_WorldPos>(typeof(Cfg_WorldPos).Name);
                }
                return _inst;
            }
        }

        /// <summary>
        /// Same lazy load-and-cache as Inst, over the same _inst field.
        /// </summary>
        public static Cfg_WorldPos LoadInstance2()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_WorldPos>(typeof(Cfg_WorldPos).Name);
            }
            return _inst;
        }

        /// <summary>
        /// A Hashtable lookup of an absent id yields null, and the as cast also yields null for a
        /// value that is not a Json_WorldPos, so callers must check the result. A null id makes the
        /// Hashtable indexer throw ArgumentNullException.
        /// </summary>
        public Json_WorldPos GetById(string str_id)
        {
            EnsureTableSmall();
            return _bufWorldPosTable[str_id] as Json_WorldPos;
        }

        /// <summary>
        /// Get item from table , from id , after allInit
        /// </summary>
        public Json_WorldPos FindById2(string str_id)
        {
            // Same lookup as GetById, but the table is prepared by InitTable_id first.
            InitTable_id();
            return _bufWorldPosTable[str_id] as Json_WorldPos;
        }

        /// <summary>
        /// Merges by id. A row whose id already exists overwrites that entry in place and keeps its
        /// position; any other row is appended. For example, list [A(1), B(2)] merged with file
        /// [B'(2), C(3)] becomes [A, B', C].
        /// </summary>
        public void MergeBaseRows()
        {
            Json_WorldPos[] allArray = ResourceLoader.LoadListFromJson<Json_WorldPos[]>(ResourcePaths.BasePath+ "", true);
            // A failed load logs an error and leaves the list as it was.
            if (allArray == null)
            {
                Debug.LogError("down");
                return;
            }
            for (int i = 0; i < allArray.Length; i++)
            {
                // IdMatcher carries the incoming row so that its MatchesId can serve as the search
                // predicate.
                IdMatcher item = new IdMatcher();
                item.cfg = allArray[i];
                // Rows with an empty id are skipped and never reach the list.
                if (!UnityExtensions.IsEmpty(item.cfg._id))
                {
                    // Item1 is the matched row or null, and Item2 is its index in the list.
                    var temp = UnityExtensions.FirstOrDefault<Json_WorldPos>(_initWorldPosList, item.MatchesId);
                    if (temp.Item1 != null)
                    {
                        _initWorldPosList[temp.Item2] = item.cfg;
                    }
                    else
                    {
                        // Append returns a new array, so the field must be reassigned.
                        _initWorldPosList = UnityExtensions.Append<Json_WorldPos>(_initWorldPosList, item.cfg);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same merge rule as MergeBaseRows with a different file. For a shared id the
        /// later merge wins, so the call order decides which row survives.
        /// </summary>
        public void MergeExtraRows()
        {
            Json_WorldPos[] allArray = ResourceLoader.LoadListFromJson<Json_WorldPos[]>(ResourcePaths.BasePath + "致命", true);
            if (allArray == null)
            {
                Debug.LogError("' in library");
                return;
            }
            foreach (var a in allArray)
            {
                IdMatcher item = new IdMatcher();
                item.cfg = a;
                if (!UnityExtensions.IsEmpty(item.cfg._id))
                {
                    var temp = UnityExtensions.FirstOrDefault<Json_WorldPos>(_initWorldPosList, item.MatchesId);
                    if (temp.Item1 != null)
                    {
                        _initWorldPosList[temp.Item2] = item.cfg;
                    }
                    else
                    {
                        _initWorldPosList = UnityExtensions.Append<Json_WorldPos>(_initWorldPosList, item.cfg);
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as GetById, prepared by InitTable_ID.
        /// </summary>
        public Json_WorldPos LoadById(string str_id)
        {
            InitTable_ID();
            return _bufWorldPosTable[str_id] as Json_WorldPos;
        }

        /// <summary>
        /// Same replace-or-append merge as above for another file.
        /// </summary>
        public void MergeMissingRows()
        {
            Json_WorldPos[] allArray = ResourceLoader.LoadListFromJson<Json_WorldPos[]>(ResourcePaths.BasePath + "==", true);
            if (allArray == null)
            {
                Debug.LogError("miss");
                return;
            }
            for (int i = 0; i < allArray.Length; i++)
            {
                IdMatcher item = new IdMatcher();
                item.cfg = allArray[i];
                if (!UnityExtensions.IsEmpty(item.cfg._id))
                {
                    var temp = UnityExtensions.FirstOrDefault<Json_WorldPos>(_initWorldPosList, item.MatchesId);
                    if (temp.Item1 != null)
                    {
                        _initWorldPosList[temp.Item2] = item.cfg;
                    }
                    else
                    {
                        _initWorldPosList = UnityExtensions.Append<Json_WorldPos>(_initWorldPosList, item.cfg);
                    }
                }
            }
        }

        /// <summary>
        /// Same replace-or-append merge for the bl file.
        /// </summary>
        public void loadAllData_bl()
        {
            Json_WorldPos[] allArray = ResourceLoader.LoadListFromJson<Json_WorldPos[]>(ResourcePaths.BasePath + "bl", true);
            if (allArray == null)
            {
                Debug.LogError("");
                return;
            }
            foreach (var a in allArray)
            {
                IdMatcher item = new IdMatcher();
                item.cfg = a;
                if (!UnityExtensions.IsEmpty(item.cfg._id))
                {
                    var temp = UnityExtensions.FirstOrDefault<Json_WorldPos>(_initWorldPosList, item.MatchesId);
                    if (temp.Item1 != null)
                    {
                        _initWorldPosList[temp.Item2] = item.cfg;
                    }
                    else
                    {
                        _initWorldPosList = UnityExtensions.Append<Json_WorldPos>(_initWorldPosList, item.cfg);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the row list only. _bufWorldPosTable is left untouched, so lookups through an
        /// index that is already built still return the old rows.
        /// </summary>
        public void ClearRows()
        {
            _initWorldPosList = new Json_WorldPos[0];
        }

        /// <summary>
        /// Same effect as ClearRows: the list is emptied and the index is kept.
        /// </summary>
        public void ResetRows()
        {
            _initWorldPosList = new Json_WorldPos[0];
        }

        /// <summary>
        /// Builds the id index once; when the table already exists it returns without change. For a
        /// duplicate id the row listed last wins, since each assignment overwrites the key.
        /// </summary>
        void BuildIndexFromList()
        {
            if (_bufWorldPosTable == null)
            {
                // 196 is only the starting capacity; the Hashtable grows as rows are added.
                _bufWorldPosTable = new Hashtable(196);
                foreach (var item in _initWorldPosList)
                {
                    _bufWorldPosTable[item._id] = item;
                }
            }
        }

        /// <summary>
        /// Empties the list only, like ClearRows.
        /// </summary>
        public void clearData()
        {
            _initWorldPosList = new Json_WorldPos[0];
        }

        /// <summary>
        /// Despite its name, this replaces the list with an empty array and appends nothing.
        /// </summary>
        public void append()
        {
            _initWorldPosList = new Json_WorldPos[0];
        }

        /// <summary>
        /// Same replace-or-append merge for the treasure file.
        /// </summary>
        public void loadAllData_treasure()
        {
            Json_WorldPos[] allArray = ResourceLoader.LoadListFromJson<Json_WorldPos[]>(ResourcePaths.BasePath + "treasure", true);
            if (allArray == null)
            {
                Debug.LogError("cast");
                return;
            }
            for (int i = 0; i < allArray.Length; i++)
            {
                IdMatcher item = new IdMatcher();
                item.cfg = allArray[i];
                if (!UnityExtensions.IsEmpty(item.cfg._id))
                {
                    var temp = UnityExtensions.FirstOrDefault<Json_WorldPos>(_initWorldPosList, item.MatchesId);
                    if (temp.Item1 != null)
                    {
                        _initWorldPosList[temp.Item2] = item.cfg;
                    }
                    else
                    {
                        _initWorldPosList = UnityExtensions.Append<Json_WorldPos>(_initWorldPosList, item.cfg);
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as GetById, prepared by InitTable_id_.
        /// </summary>
        public Json_WorldPos GetItem_id_(string str_id)
        {
            InitTable_id_();
            return _bufWorldPosTable[str_id] as Json_WorldPos;
        }

        /// <summary>
        /// Same lookup as GetById, prepared by InitTable__ID.
        /// </summary>
        public Json_WorldPos ResolveById(string str_id)
        {
            InitTable__ID();
            return _bufWorldPosTable[str_id] as Json_WorldPos;
        }

        /// <summary>
        /// Same as BuildIndexFromList apart from the starting capacity.
        /// </summary>
        void RebuildIndex()
        {
            if (_bufWorldPosTable == null)
            {
                _bufWorldPosTable = new Hashtable(198);
                foreach (var item in _initWorldPosList)
                {
                    _bufWorldPosTable[item._id] = item;
                }
            }
        }

        /// <summary>
        /// Same lazy load-and-cache over _inst as Inst.
        /// </summary>
        public static Cfg_WorldPos EnsureInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_WorldPos>(typeof(Cfg_WorldPos).Name);
            }
            return _inst;
        }

        public static Cfg_WorldPos ResolveInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_WorldPos>(typeof(Cfg_WorldPos).Name);
            }
            return _inst;
        }

        public static Cfg_WorldPos FetchInstance2()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_WorldPos>(typeof(Cfg_WorldPos).Name);
            }
            return _inst;
        }

        /// <summary>
        /// Collects rows from the index prepared by InitTable_lv whose _gameLv is at or below lv.
        /// For example, lv 3 keeps rows at levels 1 and 3 and drops a row at level 4. The result
        /// follows Hashtable enumeration order, which is unspecified and not the list order.
        /// </summary>
        public List<Json_WorldPos> FilterByLevelTagLinks(int lv, string tags, bool includeAll = false)
        {
            InitTable_lv();
            // 18 is only the starting capacity of the result list.
            List<Json_WorldPos> list = new List<Json_WorldPos>(18);
            foreach (DictionaryEntry dictionaryEntry in this._bufWorldPosTable)
            {
                Json_WorldPos item = dictionaryEntry.Value as Json_WorldPos;
                if (item._gameLv <= lv)
                {
                    // With empty tags, the level test alone decides. Otherwise, includeAll false
                    // keeps a row only when ContainsAny accepts its _tag, and includeAll true
                    // keeps it only when ContainsAll does; each call is also given its own
                    // character argument.
                    if (UnityExtensions.HasText(tags))
                    {
                        if (!includeAll)
                        {
                            if (!UnityExtensions.ContainsAny(item._tag, tags, 'x'))
                            {
                                continue;
                            }
                        }
                        else if (!UnityExtensions.ContainsAll(item._tag, tags, 'R'))
                        {
                            continue;
                        }
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Also just empties the row list and leaves the index as it is.
        /// </summary>
        public void AllocateRows()
        {
            _initWorldPosList = new Json_WorldPos[0];
        }

        /// <summary>
        /// Same replace-or-append merge for the ui_trade file.
        /// </summary>
        public void MergeTradeRows()
        {
            Json_WorldPos[] allArray = ResourceLoader.LoadListFromJson<Json_WorldPos[]>(ResourcePaths.BasePath + "ui_trade", true);
            if (allArray == null)
            {
                Debug.LogError("pfb/fx/");
                return;
            }
            for (int i = 0; i < allArray.Length; i++)
            {
                IdMatcher item = new IdMatcher();
                item.cfg = allArray[i];
                if (!UnityExtensions.IsEmpty(item.cfg._id))
                {
                    var temp = UnityExtensions.FirstOrDefault<Json_WorldPos>(_initWorldPosList, item.MatchesId);
                    if (temp.Item1 != null)
                    {
                        _initWorldPosList[temp.Item2] = item.cfg;
                    }
                    else
                    {
                        _initWorldPosList = UnityExtensions.Append<Json_WorldPos>(_initWorldPosList, item.cfg);
                    }
                }
            }
        }

        /// <summary>
        /// Same lazy load-and-cache over _inst as Inst.
        /// </summary>
        public static Cfg_WorldPos RetrieveInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_WorldPos>(typeof(Cfg_WorldPos).Name);
            }
            return _inst;
        }
    }
}
