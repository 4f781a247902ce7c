/*
 * Holds one buff table row loaded from JSON and turns its modifier text into arrays scaled by
 * level. Every getter follows the same path: it returns null when _objMod is empty, parses _objMod
 * once into _rtObjMod, and adjusts the level. It then returns the cached result for that level, or
 * clones the parsed array and multiplies each _opVal by the level. The getters differ only in the
 * floor passed to UnityExtensions.Max, the second argument given to ModApplier.toXObjMods, and
 * whether scaling starts at element 0 or 1.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;


namespace SoulsGame
{
    //Buff表
    [System.Serializable]
    public class Json_Buff
    {
        public string _id = "";
        public string _name = "";
        public string _desc = "";
        public string _tag = "";
        public string _onMsg = ""; //触发检查通知
        /// <summary>
        /// The JSON key "_fx" is read into Effect, so data files use "_fx" while code uses Effect.
        /// </summary>
        [JsonFx.Json.JsonName("_fx")]
        public string Effect;
        public string _objMod; //效果[XObjMod:-2@2*1000]

        //可否覆盖
        public bool _lvOverlap;
        public bool _timeOverlap;

        /// <summary>
        /// Parsed form of _objMod, built by whichever getter runs first using that getter's second
        /// toXObjMods argument. Later getters reuse it even when they would pass a different
        /// argument.
        /// </summary>
        [System.NonSerialized] Json_XObjMod[] _rtObjMod = null;
        /// <summary>
        /// Last scaled result and the level it was built for, shared by every getter. The cache is
        /// keyed only on level, so a getter can return an array that another getter scaled from a
        /// different start index. Because _lastPickLv starts at -1, the first request for a
        /// non-negative level builds a fresh array.
        /// </summary>
        [System.NonSerialized] Json_XObjMod[] _lastObjMod = null;
        [System.NonSerialized] int _lastPickLv = -1;

        /// <summary>
        /// Scales every element: a parsed _opVal of 5 at level 3 comes back as 15. When _objMod is
        /// empty it returns null and leaves the cache untouched.
        /// </summary>
        public Json_XObjMod[] GetCachedModifiers(int level = -1)
        {
            if (UnityExtensions.IsEmpty(_objMod)) return null;
            if (_rtObjMod == null)
            {
                _rtObjMod = ModApplier.toXObjMods(_objMod, 1);
            }

            level = UnityExtensions.Max(level, 0);
            if (level == _lastPickLv)
            {
                return _lastObjMod;
            }

            _lastPickLv = level;
            // Cloning leaves the stored _rtObjMod array in place. Scaling always reads the base
            // value from _rtObjMod, never from the previous result, so values do not compound
            // across levels.
            _lastObjMod = _rtObjMod.Clone() as Json_XObjMod[];
            for (int i = 0; i < _lastObjMod.Length; i++)
            {
                _lastObjMod[i]._opVal = _rtObjMod[i]._opVal * level;
            }

            return _lastObjMod;
        }

        /// <summary>
        /// Scaling starts at index 1, so element 0 keeps its parsed _opVal: parsed values 4 and 5
        /// at level 2 give 4 and 10.
        /// </summary>
        public Json_XObjMod[] GetCachedModifiersFromSecond(int level = -1)
        {
            if (UnityExtensions.IsEmpty(_objMod)) return null;
            if (_rtObjMod == null)
            {
                _rtObjMod = ModApplier.toXObjMods(_objMod, 1);
            }

            level = UnityExtensions.Max(level, 0);
            if (level == _lastPickLv)
            {
                return _lastObjMod;
            }

            _lastPickLv = level;
            _lastObjMod = _rtObjMod.Clone() as Json_XObjMod[];
            for (int i = 1; i < _lastObjMod.Length; i++)
            {
                _lastObjMod[i]._opVal = _rtObjMod[i]._opVal * level;
            }

            return _lastObjMod;
        }

        public Json_XObjMod[] GetLeveledModifiers(int level = -1)
        {
            if (UnityExtensions.IsEmpty(_objMod)) return null;
            if (_rtObjMod == null)
            {
                _rtObjMod = ModApplier.toXObjMods(_objMod, 1);
            }

            // Uses a floor of 1 in UnityExtensions.Max, where the other getters use 0.
            level = UnityExtensions.Max(level, 1);
            if (level == _lastPickLv)
            {
                return _lastObjMod;
            }

            _lastPickLv = level;
            _lastObjMod = _rtObjMod.Clone() as Json_XObjMod[];
            for (int i = 0; i < _lastObjMod.Length; i++)
            {
                _lastObjMod[i]._opVal = _rtObjMod[i]._opVal * level;
            }

            return _lastObjMod;
        }

        public Json_XObjMod[] GetLeveledModifiersFromZero(int level = -1)
        {
            if (UnityExtensions.IsEmpty(_objMod)) return null;
            if (_rtObjMod == null)
            {
                // Parses with 0 rather than 1 as the second argument, but only if no other getter
                // has filled _rtObjMod first.
                _rtObjMod = ModApplier.toXObjMods(_objMod, 0);
            }

            level = UnityExtensions.Max(level, 0);
            if (level == _lastPickLv)
            {
                return _lastObjMod;
            }

            _lastPickLv = level;
            _lastObjMod = _rtObjMod.Clone() as Json_XObjMod[];
            for (int i = 0; i < _lastObjMod.Length; i++)
            {
                _lastObjMod[i]._opVal = _rtObjMod[i]._opVal * level;
            }

            return _lastObjMod;
        }

        /// <summary>
        /// Runs the same steps as GetCachedModifiersFromSecond, leaving element 0 unscaled.
        /// </summary>
        public Json_XObjMod[] GetPooledModifiers(int level = -1)
        {
            if (UnityExtensions.IsEmpty(_objMod)) return null;
            if (_rtObjMod == null)
            {
                _rtObjMod = ModApplier.toXObjMods(_objMod, 1);
            }

            level = UnityExtensions.Max(level, 0);
            if (level == _lastPickLv)
            {
                return _lastObjMod;
            }

            _lastPickLv = level;
            _lastObjMod = _rtObjMod.Clone() as Json_XObjMod[];
            for (int i = 1; i < _lastObjMod.Length; i++)
            {
                _lastObjMod[i]._opVal = _rtObjMod[i]._opVal * level;
            }

            return _lastObjMod;
        }

        /// <summary>
        /// Runs the same steps as GetLeveledModifiersFromZero, including the 0 parse argument and
        /// the 0 floor.
        /// </summary>
        public Json_XObjMod[] GetPooledModifiersFromZero(int level = -1)
        {
            if (UnityExtensions.IsEmpty(_objMod)) return null;
            if (_rtObjMod == null)
            {
                _rtObjMod = ModApplier.toXObjMods(_objMod, 0);
            }

            level = UnityExtensions.Max(level, 0);
            if (level == _lastPickLv)
            {
                return _lastObjMod;
            }

            _lastPickLv = level;
            _lastObjMod = _rtObjMod.Clone() as Json_XObjMod[];
            for (int i = 0; i < _lastObjMod.Length; i++)
            {
                _lastObjMod[i]._opVal = _rtObjMod[i]._opVal * level;
            }

            return _lastObjMod;
        }

        /// <summary>
        /// Runs the same steps as GetCachedModifiersFromSecond, leaving element 0 unscaled.
        /// </summary>
        public Json_XObjMod[] GetTimedModifiersFromSecond(int level = -1)
        {
            if (UnityExtensions.IsEmpty(_objMod)) return null;
            if (_rtObjMod == null)
            {
                _rtObjMod = ModApplier.toXObjMods(_objMod, 1);
            }

            level = UnityExtensions.Max(level, 0);
            if (level == _lastPickLv)
            {
                return _lastObjMod;
            }

            _lastPickLv = level;
            _lastObjMod = _rtObjMod.Clone() as Json_XObjMod[];
            for (int i = 1; i < _lastObjMod.Length; i++)
            {
                _lastObjMod[i]._opVal = _rtObjMod[i]._opVal * level;
            }

            return _lastObjMod;
        }

        /// <summary>
        /// Despite the missing FromSecond suffix, scaling here also starts at element 1, matching
        /// GetTimedModifiersFromSecond.
        /// </summary>
        public Json_XObjMod[] GetTimedModifiers(int level = -1)
        {
            if (UnityExtensions.IsEmpty(_objMod)) return null;
            if (_rtObjMod == null)
            {
                _rtObjMod = ModApplier.toXObjMods(_objMod, 1);
            }

            level = UnityExtensions.Max(level, 0);
            if (level == _lastPickLv)
            {
                return _lastObjMod;
            }

            _lastPickLv = level;
            _lastObjMod = _rtObjMod.Clone() as Json_XObjMod[];
            for (int i = 1; i < _lastObjMod.Length; i++)
            {
                _lastObjMod[i]._opVal = _rtObjMod[i]._opVal * level;
            }

            return _lastObjMod;
        }
    }
}
