/*
 * Holds the game's object definitions as a ScriptableObject asset, served through a lazily loaded
 * static instance. The serialized _initObjs array is the source data; on the first lookup it is
 * copied into a Hashtable keyed by _id, which Select and GetObjCfg then read. ReloadFromFile is
 * run from an inspector button. It merges entries parsed from the "objs" and "cards" files into
 * _initObjs and fills missing text keys with id-based defaults. ResetTable empties the array.
 */
using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    [CreateAssetMenu(menuName = "Cfg/Cfg_XObj")]
    public class ObjectConfig : ScriptableObject, IPoolable
    {
        /// <summary>
        /// Cached by Inst after the first successful load.
        /// </summary>
        private static ObjectConfig _inst;
        [SerializeField, ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 5)]
        private Json_XObj[] _initObjs;
        /// <summary>
        /// Built from _initObjs only when still null, by InitBufObjs.
        /// </summary>
        private System.Collections.Hashtable _bufObjs;

        /// <summary>
        /// Returns every cached entry whose tag matches; when tags has no text, filtering is
        /// skipped and all entries are returned. Order follows Hashtable enumeration, which is not
        /// guaranteed.
        /// </summary>
        public List<Json_XObj> Select(string tags, bool includeAll = false)
        {
            InitBufObjs();
            List<Json_XObj> cfgs = new List<Json_XObj>(16);
            foreach (System.Collections.DictionaryEntry item in _bufObjs)
            {
                var val = item.Value as Json_XObj;
                if (tags.HasText())
                {
                    // With includeAll false, an entry is kept if ContainsAnyToken accepts its tag
                    // against the space-separated tags; with true, ContainsAllTokens must accept
                    // it.
                    if (!includeAll)
                    {
                        if (!val._tag.ContainsAnyToken(tags, ' '))
                            continue;
                    }
                    else
                    {
                        if (!val._tag.ContainsAllTokens(tags, ' '))
                            continue;
                    }
                }
                cfgs.Add(val);
            }
            return cfgs;
        }

        public Json_XObj GetObjCfg(string id) //取得某个key的数据
        {
            InitBufObjs();
            // An unknown id yields null, since the Hashtable indexer returns null for absent keys.
            return _bufObjs[id] as Json_XObj;
        }

        public static ObjectConfig Inst
        {
            get
            {
                // A failed load leaves _inst null, so the next access tries Resources.Load again.
                if (_inst == null)
                {
                    _inst = Resources.Load<ObjectConfig>(nameof(ObjectConfig));
                }
                return _inst;
            }
        }

        private void InitBufObjs()
        {
            if (_bufObjs is null)
            {
                _bufObjs = new System.Collections.Hashtable(128);
                foreach (var item in _initObjs)
                {
                    // Entries sharing an _id overwrite each other, so the last one in the array
                    // wins.
                    _bufObjs[item._id] = item;
                }
            }
        }

        [Button]
        public void ReloadFromFile()
        {
            var types = ResourceLoader.LoadFromFile<Json_XObj[]>(ResourcePaths.BasePath + "/objs", false);
            if (types == null) Debug.LogError("cfg file error");
            foreach (var item in types)
            {
                var cfgItem = new ObjectMatchContextA { cfg = item };
                // Entries without an id are skipped entirely.
                if (cfgItem.cfg._id.IsEmpty())
                    continue;
                // Object entries get a leading "mon" tag: tag "boss fire" becomes "mon boss fire",
                // and an empty tag becomes "mon". Card entries are not tagged this way.
                cfgItem.cfg._tag = cfgItem.cfg._tag.HasText() ? "mon " + cfgItem.cfg._tag : "mon";
                if (cfgItem.cfg._name.IsEmpty())
                {
                    cfgItem.cfg._name = cfgItem.cfg._id + "_name";
                }
                if (cfgItem.cfg._desc.IsEmpty())
                {
                    cfgItem.cfg._desc = cfgItem.cfg._id + "_desc";
                }
                if (cfgItem.cfg._skills is not null)
                {
                    foreach (var skillItem in cfgItem.cfg._skills)
                    {
                        if (skillItem.name.IsEmpty())
                        {
                            // Default skill keys combine object and skill ids, so object "m01"
                            // with skill id 3 gives "m01_3_name".
                            skillItem.name = cfgItem.cfg._id + "_" + skillItem.id + "_name";
                        }
                        if (skillItem.desc.IsEmpty())
                        {
                            skillItem.desc = cfgItem.cfg._id + "_" + skillItem.id + "_desc";
                        }
                    }
                }

                // An existing entry with the same id is replaced in place and keeps its position;
                // otherwise the entry is appended.
                var (cfgV, index) = _initObjs.FindWithIndex(cfgItem.MatchesId);
                if (cfgV != null)
                {
                    _initObjs[index] = cfgItem.cfg;
                }
                else
                {
                    _initObjs = _initObjs.Append(cfgItem.cfg);
                }
            }
            Debug.Log($"objs update : {_initObjs.Length}");
            var cards = ResourceLoader.LoadFromFile<Json_XObj[]>(ResourcePaths.BasePath + "/cards", false);
            if (cards == null) Debug.LogError("cfg file error");
            // Cards are merged into the same array as objects, so an object and a card sharing an
            // id replace each other.
            var old = _initObjs.Length;
            foreach (var item in cards)
            {
                var cfgItem = new ObjectMatchContextB { cfg = item };
                if (cfgItem.cfg._id.IsEmpty())
                    continue;
                if (cfgItem.cfg._name.IsEmpty())
                {
                    cfgItem.cfg._name = cfgItem.cfg._id + "_name";
                }
                if (cfgItem.cfg._desc.IsEmpty())
                {
                    cfgItem.cfg._desc = cfgItem.cfg._id + "_desc";
                }
                if (cfgItem.cfg._skills is not null)
                {
                    foreach (var skillItem in cfgItem.cfg._skills)
                    {
                        if (skillItem.name.IsEmpty())
                        {
                            skillItem.name = cfgItem.cfg._id + "_" + skillItem.id + "_name";
                        }
                        if (skillItem.desc.IsEmpty())
                        {
                            skillItem.desc = cfgItem.cfg._id + "_" + skillItem.id + "_desc";
                        }
                    }
                }
                // Only card entries receive these camp-skill text defaults.
                if (cfgItem.cfg._campSkillDesc.IsEmpty())
                {
                    cfgItem.cfg._campSkillDesc = cfgItem.cfg._id + "_campSkillDesc";
                }
                if (cfgItem.cfg._campSkillFail.IsEmpty())
                {
                    cfgItem.cfg._campSkillFail = cfgItem.cfg._id + "_campSkillFail";
                }
                var (cfgV, index) = _initObjs.FindWithIndex(cfgItem.MatchesId);
                if (cfgV != null)
                {
                    _initObjs[index] = cfgItem.cfg;
                }
                else
                {
                    _initObjs = _initObjs.Append(cfgItem.cfg);
                }
            }
            // Counts only appended cards; cards that replaced an existing id are not included.
            Debug.Log($"objCards update : {_initObjs.Length - old}");
        }

        [Button]
        public void ResetTable()
        {
            // Cleared through an inspector button; the lookup cache is not touched here.
            _initObjs = new Json_XObj[0];
        }

        /// <summary>
        /// Carries the entry being merged so MatchesId can serve as the predicate for
        /// FindWithIndex.
        /// </summary>
        private sealed class ObjectMatchContextA
        {
            public Json_XObj cfg;

            internal bool MatchesId(Json_XObj val)
            {
                return val._id == cfg._id;
            }
        }

        /// <summary>
        /// Forwards to Select with the same arguments.
        /// </summary>
        public List<Json_XObj> ijijijijjiiiiiijijjjiijjijiiijiijijjijjjjjijjji(string tags, bool includeAll = false)
        {
            return Select(tags, includeAll);
        }

        /// <summary>
        /// Forwards to GetObjCfg.
        /// </summary>
        public Json_XObj ijjijjijiijjjjijiiijjjjjjiiiiiiiiiiijiiiijijiji(string id)
        {
            return GetObjCfg(id);
        }

        /// <summary>
        /// Same role as ObjectMatchContextA, used while merging card entries.
        /// </summary>
        private sealed class ObjectMatchContextB
        {
            public Json_XObj cfg;

            internal bool MatchesId(Json_XObj val)
            {
                return val._id == cfg._id;
            }
        }
    }
}
