/*
 * Loads world-position config entries from a Unity asset and answers id lookups and level/tag
 * queries over them. The serialized array _initWorldPosList is the source; the first lookup or
 * query copies it into the _id-keyed _bufWorldPosTable, which all later reads use. Several loaders
 * merge entries from files into the array by _id. The reset methods replace the array with an
 * empty one. The static accessors share one cached instance, loaded through Resources by the class
 * name.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
    [CreateAssetMenu(menuName = "Cfg/Cfg_WorldPos")]
    public partial class Cfg_WorldPos : ScriptableObject, IPoolable
    {
        /// <summary>
        /// Shared by Instance, DefaultInstance2 and Inst, so whichever runs first loads the asset
        /// for all three.
        /// </summary>
        private static Cfg_WorldPos _inst;

        [SerializeField] 
        [ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 5)]
        private Json_WorldPos[] _initWorldPosList = null;

        /// <summary>
        /// Filled only while null, so it keeps the entries the array held on first use; later
        /// merges or resets change the array, not this table.
        /// </summary>
        private Hashtable _bufWorldPosTable;
        
        private void InitTable()
        {
            if(_bufWorldPosTable == null)
            {
                // Sized to the array length; when two entries share an _id, the later one
                // overwrites the earlier one in the table.
                _bufWorldPosTable = new Hashtable(_initWorldPosList.Length);
                foreach (Json_WorldPos val in _initWorldPosList)
                {
                    _bufWorldPosTable[val._id] = val;
                }
            }
        }

        public  Json_WorldPos GetCfg_WorldPos(string  key)
        {
            InitTable();
            // A missing key gives null, because the Hashtable indexer returns null and the as-cast
            // keeps it.
            return _bufWorldPosTable[key] as Json_WorldPos;
        }

        public void ResetWorldPosList()
        {
            _initWorldPosList = new Json_WorldPos[]
            {
            };
        }
        
         private void CheckTable()
        {
            if(_bufWorldPosTable == null)
            {
                _bufWorldPosTable = new Hashtable(_initWorldPosList.Length);
                foreach (Json_WorldPos val in _initWorldPosList)
                {
                    _bufWorldPosTable[val._id] = val;
                }
            }
        }
        
        public void LoadButtonWorldPos()
        {
            Json_WorldPos[] newInit = ResourceLoader.LoadFromFile<Json_WorldPos[]>(ResourcePaths.BasePath + "Button", true);
            if(newInit == null)
            {
                Debug.LogError("test");
                return;
            }
            foreach (var newCfg in newInit)
            {
                
                // Entries with an empty _id are dropped rather than merged.
                if (!newCfg._id.IsEmpty())
                {
                    // FindWithIndex returns the first entry with the same _id and its position. A
                    // match is replaced at that position; otherwise the result of Append is
                    // assigned back to the array.
                    var (cfg, index) = this._initWorldPosList.FindWithIndex(val => val._id == newCfg._id);
                    //有这个一样的id 只替换，否则增加
                    if (cfg != null)
                    {
                        _initWorldPosList[index] = newCfg;
                    }
                    else
                    {
                        _initWorldPosList = _initWorldPosList.Append(newCfg);
                    }
                }
                
            }
        }

        public static Cfg_WorldPos Instance
        {
            get
            {
                if (_inst == null)
                {
                    // Resources.Load returns null if no asset has this name, so _inst stays null
                    // and the next call tries the load again.
                    _inst = Resources.Load<Cfg_WorldPos>(nameof(Cfg_WorldPos));
                }

                return _inst;
            }
            
        }
        
        /// <summary>
        /// Filters by level and tag. Only entries with _gameLv at or below gameLv pass, so with
        /// gameLv 3, entries at levels 1 and 3 are kept and an entry at 5 is skipped. Results
        /// follow Hashtable enumeration, not the array's order.
        /// </summary>
        public List<Json_WorldPos> GetWorldPosList(int gameLv, string tag, bool isExcludeTag = false)
        {
            InitTable();
            var list = new List<Json_WorldPos>();
            foreach (DictionaryEntry entry in _bufWorldPosTable)
            {
                var cfg = entry.Value as Json_WorldPos;
                if (cfg._gameLv <= gameLv)
                {
                    // With no tag text, every entry that passes the level check is returned.
                    if (tag.HasText())
                    {
                        // In the default mode an entry needs at least one token of tag in its
                        // _tag. With isExcludeTag set, the next branch keeps an entry only when
                        // its _tag contains all the tokens.
                        if (!isExcludeTag && !cfg._tag.ContainsAnyToken(tag, '\uFFBE'))
                        {
                            continue;
                        }
                        else if (isExcludeTag && !cfg._tag.ContainsAllTokens(tag, '\u0004'))
                        {
                            continue;
                        }
                    }
                    
                    list.Add(cfg);
                }
            }
            return list;
        }
        
        public static Cfg_WorldPos DefaultInstance2
        {
            get
            {
                if (_inst == null)
                {
                    _inst = Resources.Load<Cfg_WorldPos>(nameof(Cfg_WorldPos));
                }

                return _inst;
            }
        }
         public Json_WorldPos LookupWorldPos(string  key)
        {
            InitTable();
            return _bufWorldPosTable[key] as Json_WorldPos;
        }
           public Json_WorldPos FindWorldPos(string  key)
        {
            InitTable();
            return _bufWorldPosTable[key] as Json_WorldPos;
        }
           /// <summary>
           /// Same level and tag filter as GetWorldPosList, but it passes different separator
           /// characters to the token checks.
           /// </summary>
           public List<Json_WorldPos> QueryWorldPosByLevelMarked(int gameLv, string tag, bool isExcludeTag = false)
        {
            InitTable();
            var list = new List<Json_WorldPos>();
            foreach (DictionaryEntry entry in _bufWorldPosTable)
            {
                var cfg = entry.Value as Json_WorldPos;
                if (cfg._gameLv <= gameLv)
                {
                    if (tag.HasText())
                    {
                        if (!isExcludeTag && !cfg._tag.ContainsAnyToken(tag, '\uFFF7'))
                        {
                            continue;
                        }
                        else if (isExcludeTag && !cfg._tag.ContainsAllTokens(tag, '>'))
                        {
                            continue;
                        }
                    }
                    
                    list.Add(cfg);
                }
            }
            return list;
        }
           /// <summary>
           /// Same filter again, with its own pair of separator characters for the two token
           /// checks.
           /// </summary>
           public List<Json_WorldPos> QueryWorldPosByLevelTagged(int gameLv, string tag, bool isExcludeTag = false)
        {
            InitTable();
            var list = new List<Json_WorldPos>();
            foreach (DictionaryEntry entry in _bufWorldPosTable)
            {
                var cfg = entry.Value as Json_WorldPos;
                if (cfg._gameLv <= gameLv)
                {
                    if (tag.HasText())
                    {
                        if (!isExcludeTag && !cfg._tag.ContainsAnyToken(tag, 'B'))
                        {
                            continue;
                        }
                        else if (isExcludeTag && !cfg._tag.ContainsAllTokens(tag, '\uFFAE'))
                        {
                            continue;
                        }
                    }
                    
                    list.Add(cfg);
                }
            }
            return list;
        }
        
        /// <summary>
        /// Merges entries from the "showUi" file by _id in the same way as LoadButtonWorldPos, but
        /// passes false as the second loader argument.
        /// </summary>
        public void LoadShowUiWorldPos()
        {
            Json_WorldPos[] newInit = ResourceLoader.LoadFromFile<Json_WorldPos[]>(ResourcePaths.BasePath + "showUi", false);
            if(newInit == null)
            {
                Debug.LogError("cfg file error");
                return;
            }
            foreach (var newCfg in newInit)
            {
                
                if (!newCfg._id.IsEmpty())
                {
                    var (cfg, index) = this._initWorldPosList.FindWithIndex(val => val._id == newCfg._id);
                    //有这个一样的id 只替换，否则增加
                    if (cfg != null)
                    {
                        _initWorldPosList[index] = newCfg;
                    }
                    else
                    {
                        _initWorldPosList = _initWorldPosList.Append(newCfg);
                    }
                }
                
            }
        }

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

		[Button]
		public void ReloadFromFile ()
		{
			// The path here joins BasePath with "/worldPos", including the slash. The other
			// loaders join BasePath directly with "Button" or "showUi".
			var loaded = ResourceLoader.LoadFromFile<Json_WorldPos[]> (ResourcePaths.BasePath + "/worldPos", false);
			if (loaded == null) {
				UnityEngine.Debug.LogError ("cfg file error");
				return;
			}
			for (var i = 0; i < loaded.Length; ++i) {
				// A new matcher is made for each loaded entry, so the predicate passed to
				// FindWithIndex compares against that entry's _id.
				var matcher = new IdMatcher ();
				matcher.cfg = loaded [i];
				if (!UnityExtensions.IsEmpty (matcher.cfg._id)) {
					var found = UnityExtensions.FindWithIndex (_initWorldPosList, matcher.MatchesId);
					var existing = found.Item1;
					var index = found.Item2;
					// Same rule as the other loaders: a matching _id is replaced in place, and
					// anything else is appended.
					if (existing != null)
						_initWorldPosList [index] = matcher.cfg;
					else
						_initWorldPosList = UnityExtensions.Append (_initWorldPosList, matcher.cfg);
				}
			}
		}

		/// <summary>
		/// Holds one loaded entry so that MatchesId can serve as the predicate comparing by _id.
		/// </summary>
		class IdMatcher
		{
			public Json_WorldPos cfg;

			public bool MatchesId (Json_WorldPos other)
			{
				return other._id == cfg._id;
			}
		}

        [Button]
        public void ResetTable() {
            // Empties only the serialized array; _bufWorldPosTable keeps any entries already
            // built.
            _initWorldPosList = new Json_WorldPos[0];
        }
    }
}
