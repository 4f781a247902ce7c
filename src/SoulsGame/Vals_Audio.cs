/*
 * Looks up audio strings by key: Inst loads the single asset from Resources on first access, and
 * the indexer fills a static table from the serialized entries on first lookup.
 */
using System.Runtime.CompilerServices;
using System.Collections;

using UnityEngine;
namespace SoulsGame
{
    [CreateAssetMenu(menuName = "Data/Vals_Audio")]
    public class Vals_Audio : ScriptableObject
    {
        static Vals_Audio _buf;
        public static Vals_Audio Inst
        {
            get { if (_buf == null) _buf = Resources.Load<Vals_Audio>(nameof(Vals_Audio)); return _buf; }
        }
        [SerializeField]
        Vals_Audio_Cfg[] _cfgs;
        static Hashtable _cfgBuf;
        public string this[string key]
        {
            get
            {
                if (_cfgBuf == null)
                {
                    _cfgBuf = new Hashtable();
                    foreach (var c in _cfgs)
                    {
                        // Duplicate keys overwrite earlier ones, so the last entry wins.
                        _cfgBuf[c._key] = c._audio;
                    }
                }
                // A missing key yields null rather than throwing.
                return _cfgBuf[key] as string;
            }
        }
    }
}
