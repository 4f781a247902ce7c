/*
 * Holds a table of true-name records as a Unity asset, loaded from Resources under the class name
 * and shared through Inst. Records start in the serialized array, and the editor buttons either
 * merge records from data files into it by _id or empty it. Lookups go through a hashtable keyed
 * by _id that is built from the array on first use. Merges or resets made after that first lookup
 * therefore do not show up in PeekTrueName or GetStackableItems.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;

namespace SoulsGame
{
	[CreateAssetMenu(menuName ="Cfg/Cfg_TrueName" )]
    public class Cfg_TrueName : ScriptableObject, IPoolable
    {
        static Cfg_TrueName _inst;
        public static Cfg_TrueName Inst{
            get{
                // Unity's overloaded null check also treats a destroyed asset as null, so the
                // asset is loaded again in that case; Resources.Load returns null when no asset of
                // that name exists.
                if(_inst == null)
                    _inst = Resources.Load<Cfg_TrueName>(typeof(Cfg_TrueName).Name);
                return _inst;
            }
        }
        public static Cfg_TrueName GetPrimaryInstance()
        {
            return Inst;
        }
        /// <summary>
        /// Returns the same shared instance as GetPrimaryInstance.
        /// </summary>
        public static Cfg_TrueName GetBackupInstance()
        {
            return Inst;
        }
        [SerializeField]
        Json_TrueName[] _initTrueNames;
        Hashtable _bufTrueNames;
        [Button]
        public void ReloadFromFile()
        {
            // Each record from the file replaces the array entry with the same _id or is appended,
            // and records with an empty _id are skipped. For example, an array with ids a and b
            // merged with a file holding b and c gives a, the file's b, and c.
            var records = ResourceLoader.LoadFromFile<Json_TrueName[]>(ResourcePaths.BasePath + "/trueNames", false);
            if(records == null){ Debug.LogError("cfg file error"); return; }
            foreach(var it in records)
            {
                var cfg = it;
                if( UnityExtensions.IsEmpty(cfg._id) )
                    continue;
                var found = _initTrueNames.FindWithIndex(val=>val._id == cfg._id);
                if( null != found.Item1 )
                    _initTrueNames[found.Item2] = cfg;
                else
                    _initTrueNames= _initTrueNames.Append(cfg);
            }
            Debug.Log(string.Format("trueName update : {0}", _initTrueNames.Length));
        }
        public void LoadIconNames()
        {
            // Merges the icon file into the same array under the same _id rules as ReloadFromFile.
            var records = ResourceLoader.LoadFromFile<Json_TrueName[]>(ResourcePaths.BasePath + "/icon", true);
            if(records == null){ Debug.LogError(" "); return; }
            foreach(var it in records)
            {
                var cfg = it;
                if( UnityExtensions.IsEmpty(cfg._id) )
                    continue;
                var found = _initTrueNames.FindWithIndex(val=>val._id == cfg._id);
                if( null != found.Item1 )
                    _initTrueNames[found.Item2] = cfg;
                else
                    _initTrueNames= _initTrueNames.Append(cfg);
            }
            Debug.Log(string.Format("objKill", _initTrueNames.Length));
        }
        void InitBufTrueNames()
        {
            // The cache is built once; when two records share an _id, the later one in the array
            // wins.
            if( null == _bufTrueNames )
            {
                _bufTrueNames = new Hashtable();
                foreach( var cfg in _initTrueNames )
                {
                    _bufTrueNames[cfg._id] = cfg;
                }
            }
        }
        public Json_TrueName PeekTrueName(string id)
        {
            InitBufTrueNames();
            // An unknown id gives null, because the hashtable returns null for a missing key and
            // the as-cast keeps it null.
            return _bufTrueNames[id] as Json_TrueName;
        }
        /// <summary>
        /// Names whose _tag holds any of the space-separated tags, or all of them with includeAll;
        /// an empty tag gives every name.
        /// </summary>
        public List<Json_TrueName> GetStackableItems(string tag, bool includeAll = false)
        {
            InitBufTrueNames();
            var list = new List<Json_TrueName>(16);
            // The result follows hashtable enumeration order, not the order of the array.
            foreach (DictionaryEntry entry in _bufTrueNames)
            {
                var cfg = entry.Value as Json_TrueName;
                if (UnityExtensions.HasText(tag))
                {
                    if (!includeAll)
                    {
                        if (!UnityExtensions.ContainsAnyToken(cfg._tag, tag, ' '))
                            continue;
                    }
                    else if (!UnityExtensions.ContainsAllTokens(cfg._tag, tag, ' '))
                    {
                        continue;
                    }
                }
                list.Add(cfg);
            }
            return list;
        }
        [Button]
        public void ResetTable()
        {
            // Only the serialized array is emptied; a cache that was already built keeps the old
            // records.
            _initTrueNames = new Json_TrueName[0];
        }
    }
}
