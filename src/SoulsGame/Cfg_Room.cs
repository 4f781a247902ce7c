/*
 * A ScriptableObject, loaded from Resources by its own type name, holds room and room-grid
 * configuration arrays set in the inspector. Rooms are looked up, saved and removed by scanning
 * the room array and comparing `_id`. Grids are read through a Hashtable that is built from the
 * grid array once, the first time it is needed. Inspector buttons merge grids from a file into the
 * grid array by id, empty that array, or edit and log the rooms.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SoulsGame
{
    [CreateAssetMenu(menuName = "Cfg/Cfg_Room")]
    public class Cfg_Room : ScriptableObject, IPoolable
    {
        /// <summary>
        /// Cached asset shared by `Inst` and `Instance`; both load it the first time it is null.
        /// </summary>
        static Cfg_Room _inst;

        [SerializeField]
        tk2dSpriteCollection _atlasGrids;
        [SerializeField, ListDrawerSettings(NumberOfItemsPerPage = 5)]
        Json_RoomGrid[] _initGrids;
        /// <summary>
        /// Grid id to grid lookup, filled only while null, so later changes to `_initGrids` do not
        /// show up in it.
        /// </summary>
        Hashtable _bufGrids;
        [SerializeField]
        Json_Room[] _initRooms;

        /// <summary>
        /// Loads the asset through Resources on every call instead of using `_inst`, and returns
        /// room ids in array order for an Odin dropdown.
        /// </summary>
        public static ValueDropdownList<string> GetAssetsStatic()
        {
            Cfg_Room _instance = Resources.Load<Cfg_Room>(typeof(Cfg_Room).Name);
            var ls = new ValueDropdownList<string>();
            for (var i = 0; i < _instance._initRooms.Length; i++)
            {
                ls.Add(_instance._initRooms[i]._id);
            }
            return ls;
        }

        public Json_Room GetRoom(string _id)
        {
            var matcher = new RoomIdMatcher();
            matcher.id = _id;
            return UnityExtensions.FindFirst(_initRooms, matcher.MatchesRoomId);
        }

        /// <summary>
        /// Removes every room with this id, including duplicates, then rebuilds the array from what
        /// remains.
        /// </summary>
        public void RemoveDataById(string _id)
        {
            var matcher = new RoomIdRemover();
            matcher.id = _id;
            var rooms = new List<Json_Room>(this._initRooms);
            rooms.RemoveAll(matcher.MatchesRoomIdForRemoval);
            this._initRooms = rooms.ToArray();
        }

        /// <summary>
        /// When an entry with the same `_id` exists, the first one found is overwritten in place;
        /// otherwise the config is appended.
        /// </summary>
        public void SaveData(Json_Room _cfg)
        {
            var matcher = new RoomMatcher();
            matcher.cfg = _cfg;
            var found = UnityExtensions.FindWithIndex(_initRooms, matcher.MatchesRoom);
            if (found.Item1 != null)
            {
                _initRooms[found.Item2] = matcher.cfg;
                return;
            }
            _initRooms = UnityExtensions.Append(_initRooms, matcher.cfg);
        }

        /// <summary>
        /// Builds the cache only when it is null and never empties it. With duplicate ids the later
        /// grid wins: grids "a"(1) and "a"(2) leave "a" mapped to the second.
        /// </summary>
        private void ClearBufGrids()
        {
            if (_bufGrids == null)
            {
                _bufGrids = new Hashtable(_initGrids.Length);
                foreach (var item in _initGrids)
                {
                    _bufGrids[item._id] = item;
                }
            }
        }

        public static Cfg_Room Inst => _inst == null ? _inst = Resources.Load<Cfg_Room>(typeof(Cfg_Room).Name) : _inst;

        public static Cfg_Room Instance => _inst == null ? _inst = Resources.Load<Cfg_Room>(typeof(Cfg_Room).Name) : _inst;

        /// <summary>
        /// Each id is checked against the whole query with a space separator; `IncludeAll` picks
        /// ContainsAllTokens instead of ContainsAnyToken, and only rooms that pass are returned.
        /// </summary>
        public List<Json_Room> FilterRoomSaveTest(string str_, bool IncludeAll = false)
        {
            var list = new List<Json_Room>(16);
            foreach (var item in _initRooms)
            {
                if (!IncludeAll)
                {
                    if (!UnityExtensions.ContainsAnyToken(item._id, str_, ' '))
                        continue;
                }
                else
                {
                    if (!UnityExtensions.ContainsAllTokens(item._id, str_, ' '))
                        continue;
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// A missing id gives null from the Hashtable indexer; a null id throws
        /// ArgumentNullException.
        /// </summary>
        public Json_RoomGrid GetRoomGrid(string _id)
        {
            ClearBufGrids();
            return _bufGrids[_id] as Json_RoomGrid;
        }

        /// <summary>
        /// Logs one line per room in the form "id name WxH".
        /// </summary>
        [Button]
        private void TestStr()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var room in _initRooms)
            {
                sb.Append(string.Format("{0} {1} {2}x{3}\n",
                    room._id, room._name, room._sizeW, room._sizeH));
            }
            UnityExtensions.Log(sb.ToString(), default(Color), "");
        }

        /// <summary>
        /// Overwrites the weather of every room whose id passes the token check against "path
        /// snow".
        /// </summary>
        [Button]
        private void SetSnowWeather()
        {
            foreach (var room in _initRooms)
            {
                if (UnityExtensions.ContainsAllTokens(room._id, "path snow", ' '))
                    room._weather = ", weather_snow amb_snow";
            }
        }

        [Button]
        private void CheckInitGrids()
        {
            UnityExtensions.Log("checkInitGrids end", default(Color), "");
        }

        /// <summary>
        /// A null load logs an error and changes nothing. Grids with an empty id are skipped; the
        /// others replace the first grid with the same id or are appended. `_bufGrids` is left as
        /// it is.
        /// </summary>
        [Button]
        public void ReloadFromFile()
        {
            Json_RoomGrid[] arr = ResourceLoader.LoadFromFile<Json_RoomGrid[]>(ResourcePaths.BasePath + "/grids", false);
            if (arr == null)
            {
                Debug.LogError("cfg file error");
                return;
            }
            foreach (var grid in arr)
            {
                var matcher = new RoomGridMatcher();
                matcher.cfg = grid;
                if (!UnityExtensions.IsEmpty(matcher.cfg._id))
                {
                    var found = UnityExtensions.FindWithIndex(_initGrids, matcher.MatchesGrid);
                    if (found.Item1 != null)
                    {
                        _initGrids[found.Item2] = matcher.cfg;
                    }
                    else
                    {
                        _initGrids = UnityExtensions.Append(_initGrids, matcher.cfg);
                    }
                }
            }
        }

        /// <summary>
        /// Empties only the grid array, so an already built `_bufGrids` still answers lookups.
        /// </summary>
        [Button]
        public void ResetTable()
        {
            _initGrids = new Json_RoomGrid[0];
        }

        /// <summary>
        /// Each nested class holds the value to compare against, so its method can serve as a
        /// one-argument predicate.
        /// </summary>
        private sealed class RoomGridMatcher
        {
            public Json_RoomGrid cfg;

            internal bool MatchesGrid(Json_RoomGrid val)
            {
                return val._id == cfg._id;
            }
        }

        private sealed class RoomIdMatcher
        {
            public string id;

            internal bool MatchesRoomId(Json_Room val)
            {
                return val._id == id;
            }
        }

        private sealed class RoomMatcher
        {
            public Json_Room cfg;

            internal bool MatchesRoom(Json_Room val)
            {
                return val._id == cfg._id;
            }
        }

        private sealed class RoomIdRemover
        {
            public string id;

            internal bool MatchesRoomIdForRemoval(Json_Room val)
            {
                return val._id == id;
            }
        }
    }
}
