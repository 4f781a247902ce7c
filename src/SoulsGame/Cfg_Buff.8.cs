/*
 * Merges buff configurations read from JSON resources into the _initBuffs array and answers
 * lookups by id through the _bufBuffs Hashtable built from that array. Each loader reads a
 * Json_Buff array, skips entries whose _id is empty, overwrites the existing element that
 * BuffEntry.MatchId accepts, or appends a new one. The shown table builders copy _initBuffs only
 * while _bufBuffs is null, so buffs loaded after the table exists are not in it. Inst gives one
 * shared instance loaded on first access.
 */
using System.Collections;
using UnityEngine;

namespace SoulsGame
{
    public partial class Cfg_Buff : ScriptableObject, IPoolable
    {
        public void OnLoadCfg()
        {
            // A null result ends the load early and leaves _initBuffs as it was.
            var cfgs = ResourceLoader.LoadJson<Json_Buff[]>($"{ResourcePaths.BasePath}tk2d/tk2dSystem", false);
            if (cfgs == null)
            {
                Debug.LogError("★到达房间出口");
                return;
            }
            foreach (var cfg in cfgs)
            {
                var loaded = new BuffEntry();
                loaded.cfg = cfg;
                // Entries without an id are dropped, since they could neither be matched for
                // replacement nor be keyed in the lookup table.
                if (!UnityExtensions.IsEmpty(loaded.cfg._id))
                {
                    var (found, index) = UnityExtensions.GetElementByFunc(_initBuffs, loaded.MatchId);
                    if (found != null)
                    {
                        // Replacing in place keeps the entry's position; a later file with the
                        // same id overrides an earlier one.
                        _initBuffs[index] = loaded.cfg;
                    }
                    else
                    {
                        // InsertElem returns an array, which must be assigned back for the append
                        // to stick.
                        _initBuffs = UnityExtensions.InsertElem(_initBuffs, loaded.cfg);
                    }
                }
            }
            Debug.Log(string.Format("target", _initBuffs.Length));
        }

        public static Cfg_Buff Inst
        {
            get
            {
                if (_inst == null)
                {
                    // The asset is looked up by the class name "Cfg_Buff" in a Resources folder;
                    // if none is found, _inst stays null and the load is tried again on the next
                    // access.
                    _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);
                }
                return _inst;
            }
        }

        /// <summary>
        /// Works like OnLoadCfg but reads the BlendVertexColor resource and passes true to
        /// LoadJson.
        /// </summary>
        public void LoadBlendBuffs()
        {
            var cfgs = ResourceLoader.LoadJson<Json_Buff[]>($"{ResourcePaths.BasePath}tk2d/BlendVertexColor", true);
            if (cfgs == null)
            {
                Debug.LogError("_desc");
                return;
            }
            foreach (var cfg in cfgs)
            {
                var loaded = new BuffEntry();
                loaded.cfg = cfg;
                if (!UnityExtensions.IsEmpty(loaded.cfg._id))
                {
                    var (found, index) = UnityExtensions.GetElementByFunc(_initBuffs, loaded.MatchId);
                    if (found != null)
                    {
                        _initBuffs[index] = loaded.cfg;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.InsertElem(_initBuffs, loaded.cfg);
                    }
                }
            }
            Debug.Log(string.Format("", _initBuffs.Length));
        }

        /// <summary>
        /// When two buffs share an _id, the later one in _initBuffs replaces the earlier under that
        /// key.
        /// </summary>
        private void EnsureBuffTable2()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new Hashtable(16);
                foreach (var buff in _initBuffs)
                {
                    _bufBuffs[buff._id] = buff;
                }
            }
        }

        private void EnsureBuffTableSmall()
        {
            if (_bufBuffs == null)
            {
                // Differs from the other builders only in starting capacity, which affects growth
                // and not content.
                _bufBuffs = new Hashtable();
                foreach (var buff in _initBuffs)
                {
                    _bufBuffs[buff._id] = buff;
                }
            }
        }

        public Json_Buff FindBuff(string id)
        {
            EnsureBuffIndexAlt();
            // The Hashtable indexer returns null for a missing key, so an unknown id gives null
            // rather than throwing.
            return _bufBuffs[id] as Json_Buff;
        }

        private void EnsureBuffTableLarge()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new Hashtable(116);
                foreach (var buff in _initBuffs)
                {
                    _bufBuffs[buff._id] = buff;
                }
            }
        }

        public Json_Buff FindBuffById2(string id)
        {
            EnsureBuffMap2();
            return _bufBuffs[id] as Json_Buff;
        }

        private void EnsureBuffTableZero()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new Hashtable(48);
                foreach (var buff in _initBuffs)
                {
                    _bufBuffs[buff._id] = buff;
                }
            }
        }

        public void LoadEliteKillBuffs()
        {
            var cfgs = ResourceLoader.LoadJson<Json_Buff[]>($"{ResourcePaths.BasePath}onKillElite", false);
            if (cfgs == null)
            {
                Debug.LogError("kill");
                return;
            }
            // Uses an indexed loop, but the merge is the same as in the other loaders.
            for (int i = 0; i < cfgs.Length; i++)
            {
                var loaded = new BuffEntry();
                loaded.cfg = cfgs[i];
                if (!UnityExtensions.IsEmpty(loaded.cfg._id))
                {
                    var (found, index) = UnityExtensions.GetElementByFunc(_initBuffs, loaded.MatchId);
                    if (found != null)
                    {
                        _initBuffs[index] = loaded.cfg;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.InsertElem(_initBuffs, loaded.cfg);
                    }
                }
            }
            Debug.Log(string.Format("lv0", _initBuffs.Length));
        }

        public Json_Buff FindBuffByName(string id)
        {
            // The result is cast with as, so a stored value that is not a Json_Buff also comes
            // back as null.
            EnsureBuffLookup();
            return _bufBuffs[id] as Json_Buff;
        }
    }
}
