/*
 * Holds world-position rows in the serialized array _initWorldPosList and serves them through a
 * Hashtable keyed by each row's _id. The Hashtable is built lazily, and only while it is null. The
 * static accessors load the asset from Resources under the class name and cache it in the shared
 * _inst. The two Merge methods load JSON arrays of rows and fold them into the array. Each loaded
 * row replaces the row picked by its IdMatcher, or is appended when none is picked. The level
 * filters scan the table and return the rows that pass.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    public partial class Cfg_WorldPos : ScriptableObject, IPoolable
    {
        /// <summary>
        /// Keeps every row whose _gameLv is at most maxLevel. When tagFilter has text, the row must
        /// also pass a tag test: TagMatches when includeAll is true, otherwise TagContains.
        /// </summary>
        public List<Json_WorldPos> GetPositionsByLevel(int maxLevel, string tagFilter,
            bool includeAll = false) {
            EnsureTable();
            // 88 is only the starting capacity, so more rows can still be added.
            var result = new List<Json_WorldPos>(88);
            // Hashtable enumeration order is not defined, so the result need not follow the order
            // of _initWorldPosList.
            foreach(DictionaryEntry kvp in _bufWorldPosTable) {
                var row = kvp.Value as Json_WorldPos;
                // For example, with maxLevel 5 and an empty filter, a row at level 3 is kept and a
                // row at level 6 is skipped.
                if (row._gameLv <= maxLevel &&
                    (!GameUtil.HasText(tagFilter) ||
                     (includeAll
                        ? GameUtil.TagMatches(row._tag, tagFilter, '8')
                        : GameUtil.TagContains(row._tag, tagFilter, '\uFFE3'))))
                    result.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Adds rows in array order, so a later row with a duplicate _id overwrites an earlier one.
        /// Assigning a null _id as a Hashtable key throws ArgumentNullException.
        /// </summary>
        private void EnsureTableBuilt(){
            if (this._bufWorldPosTable == null) {
                this._bufWorldPosTable = new Hashtable();
                foreach (var row in this._initWorldPosList) {
                    this._bufWorldPosTable[row._id] = row;
                }
            }
        }

        /// <summary>
        /// If Resources.Load finds no asset, _inst stays null and the load is tried again on the
        /// next call.
        /// </summary>
        public static Cfg_WorldPos Instance2() {
            if (_inst == null) {
                _inst = Resources.Load<Cfg_WorldPos>(nameof(Cfg_WorldPos));
            }
            return _inst;
        }

        /// <summary>
        /// Only the array is replaced. A table built before this call keeps its rows until
        /// _bufWorldPosTable is set back to null.
        /// </summary>
        public void ClearPositions() {
            _initWorldPosList = new Json_WorldPos[0];
        }

        public static Cfg_WorldPos CurrentInstance() {
            if (_inst == null) {
                _inst = Resources.Load<Cfg_WorldPos>(nameof(Cfg_WorldPos));
            }
            return _inst;
        }

        public Json_WorldPos FindById(string id) {
            EnsureTableById();

            // The Hashtable indexer returns null for an unknown key, so a missing id gives null
            // rather than an exception.
            return (Json_WorldPos)_bufWorldPosTable[id];
        }

        public Json_WorldPos FindByKey(string id) {
            EnsureTableForList();

            return (Json_WorldPos)_bufWorldPosTable[id];
        }

        public Json_WorldPos LookupById(string id) {
            EnsureTableByKey();

            return (Json_WorldPos)_bufWorldPosTable[id];
        }

        /// <summary>
        /// Uses the same filter rule as GetPositionsByLevel, but passes different separator
        /// characters to the tag helpers.
        /// </summary>
        public List<Json_WorldPos> FilterPositionsByLevel(int maxLevel, string tagFilter,
            bool includeAll = false) {
            BuildIndexFromList();
            var result = new List<Json_WorldPos>(77);
            foreach(DictionaryEntry kvp in _bufWorldPosTable) {
                var row = kvp.Value as Json_WorldPos;
                if (row._gameLv <= maxLevel &&
                    (!GameUtil.HasText(tagFilter) ||
                     (includeAll
                        ? GameUtil.TagMatches(row._tag, tagFilter, '\u001E')
                        : GameUtil.TagContains(row._tag, tagFilter, '('))))
                    result.Add(row);
            }
            return result;
        }

        public static Cfg_WorldPos DefaultInstance() {
            if (_inst == null) {
                _inst = Resources.Load<Cfg_WorldPos>(nameof(Cfg_WorldPos));
            }
            return _inst;
        }

        private void EnsureTableForAll() {
            if (this._bufWorldPosTable == null) {
                this._bufWorldPosTable = new Hashtable();
                for (int i = 0; i < this._initWorldPosList.Length; i++) {
                    var row = this._initWorldPosList[i];
                    this._bufWorldPosTable[row._id] = row;
                }
            }
        }

        /// <summary>
        /// Logs an error and leaves the array unchanged if the JSON can't be loaded. Rows are
        /// merged one at a time in file order, so a later loaded row can replace one appended
        /// earlier in the same call.
        /// </summary>
        public void MergeCardTexturePositions() {
            Json_WorldPos[] initItems = ResourceLoader.LoadJson<Json_WorldPos[]>(ResourcePaths.BasePath + "tex/cards/", true);
            if (initItems == null) {
                Debug.LogError("casterNotFrozen");
                return;
            }
            for (int i = 0; i < initItems.Length; i++) { 
                var wrapper = new IdMatcher
                {
                    cfg = initItems[i]
                };

                // Rows whose _id fails the GameUtil.StringHelper check are skipped.
                if (!GameUtil.StringHelper(wrapper.cfg._id)) {  
                    var (foundItem, index) = GameUtil.FindWithIndex<Json_WorldPos>(this._initWorldPosList,
                        new Func<Json_WorldPos, bool>(wrapper.MatchesId));
                    // A found row is overwritten in place at its index. Otherwise AppendItem
                    // returns a new array that must be assigned back.
                    if (foundItem != null) {   
                        this._initWorldPosList[index] = wrapper.cfg;
                    } else {   
                        _initWorldPosList = GameUtil.AppendItem<Json_WorldPos>(_initWorldPosList, wrapper.cfg);
                    }
                }
            }
        }


        /// <summary>
        /// Runs the same merge as MergeCardTexturePositions, reading from the MagicFireProjectile
        /// path instead.
        /// </summary>
        public void MergeMagicFireProjectiles() {
            Json_WorldPos[] initItems = ResourceLoader.LoadJson<Json_WorldPos[]>(ResourcePaths.BasePath + "MagicFireProjectile", true);
            if (initItems == null) {
                Debug.LogError("audio/snd/");
                return;
            }
            for (int i = 0; i < initItems.Length; i++) { 
                var wrapper = new IdMatcher
                {
                    cfg = initItems[i]
                };

                if (!GameUtil.StringHelper(wrapper.cfg._id)) {  
                    var (foundItem, index) = GameUtil.FindWithIndex<Json_WorldPos>(this._initWorldPosList,
                        new Func<Json_WorldPos, bool>(wrapper.MatchesId));
                    if (foundItem != null) {   
                        this._initWorldPosList[index] = wrapper.cfg;
                    } else {   
                        _initWorldPosList = GameUtil.AppendItem<Json_WorldPos>(_initWorldPosList, wrapper.cfg);
                    }
                }
            }
        }

        private void EnsureTableFromSource() {
            if (this._bufWorldPosTable == null) {
                this._bufWorldPosTable = new Hashtable();
                foreach (var row in this._initWorldPosList) {
                    this._bufWorldPosTable[row._id] = row;
                }
            }
        }

        private void EnsureTableForList() {
            if (this._bufWorldPosTable == null) {
                this._bufWorldPosTable = new Hashtable();
                for (int i = 0; i < this._initWorldPosList.Length; i++) {
                    var row = this._initWorldPosList[i];
                    this._bufWorldPosTable[row._id] = row;
                }
            }
        }

        private void EnsureTableLoop() {
            if (this._bufWorldPosTable == null) {
                this._bufWorldPosTable = new Hashtable();
                for (int i = 0; i < this._initWorldPosList.Length; i++) {
                    var row = this._initWorldPosList[i];
                    this._bufWorldPosTable[row._id] = row;
                }
            }
        }
    }
}
