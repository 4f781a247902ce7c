/*
 * Holds the buff configuration as a lazily loaded singleton asset, answers buff lookups by id, and
 * merges buff definitions into the _initBuffs array. The three loaders read a JSON array of
 * Json_Buff from a resource path under ResourcePaths.BasePath. Each entry whose id is not empty
 * either replaces the existing entry with the same id in place or is appended. AddSampleBuffs
 * builds four Json_Buff records from one prefix and value and queues them in _tempBuffList.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    public partial class Cfg_Buff : ScriptableObject, IPoolable
    {
        public static Cfg_Buff inst
        {
            get
            {
                // Unity's bool test on an Object is false both for null and for a destroyed asset,
                // so either case triggers a reload. If no asset named Cfg_Buff exists in a
                // Resources folder, the load is retried on every access.
                if (!_inst)
                    _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
                return _inst;
            }
        }

        public Json_Buff GetBuffById(string id)
        {
            // The Ensure call runs before _bufBuffs is read; the as cast yields null when the
            // stored value is not a Json_Buff.
            EnsureBuffTableZero();
            return _bufBuffs[id] as Json_Buff;
        }

        public void LoadRelicBuffs()
        {
            Json_Buff[] buffObjs = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath + "{0}_{1}{2}", true);
            // A failed load logs an error and returns, leaving _initBuffs unchanged.
            if (buffObjs == null)
            {
                Debug.LogError("relic");
                return;
            }
            foreach (Json_Buff buffObj_ in buffObjs)
            {
                BuffEntry _updateBuff = new BuffEntry();
                _updateBuff.cfg = buffObj_;
                // Entries with an empty id are skipped, since they could not be matched by id
                // later.
                if (!UnityExtensions.IsEmpty(_updateBuff.cfg._id))
                {
                    (Json_Buff old, int index) = UnityExtensions.FindFirst(_initBuffs, new Func<Json_Buff, bool>(_updateBuff.MatchId));
                    // FindFirst returns the first match and its index, with a null element when
                    // nothing matches. Example: _initBuffs holds ids A and B and the file holds B
                    // and C, so B is overwritten at index 1, C is appended, and the length becomes
                    // 3.
                    if (old != null)
                        _initBuffs[index] = _updateBuff.cfg;
                    else
                        _initBuffs = UnityExtensions.Append(_initBuffs, _updateBuff.cfg);
                }
            }
            // Logs the merged count after all entries are processed.
            Debug.Log(string.Format("", _initBuffs.Length));
        }

        public void LoadObjHintBuffs()
        {
            Json_Buff[] buffObjs = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath + "objHint", true);
            if (buffObjs == null)
            {
                Debug.LogError("common_slide");
                return;
            }
            for (int i = 0; i < buffObjs.Length; i++)
            {
                BuffEntry _updateBuff = new BuffEntry();
                _updateBuff.cfg = buffObjs[i];
                if (!UnityExtensions.IsEmpty(_updateBuff.cfg._id))
                {
                    (Json_Buff old, int index) = UnityExtensions.FindFirst(_initBuffs, new Func<Json_Buff, bool>(_updateBuff.MatchId));
                    if (old != null)
                        _initBuffs[index] = _updateBuff.cfg;
                    else
                        _initBuffs = UnityExtensions.Append(_initBuffs, _updateBuff.cfg);
                }
            }
            // The count is formatted with no decimals, so 12 entries log as "12 %".
            Debug.Log(string.Format("{0:F0} %", _initBuffs.Length));
        }

        public void LoadCardBuffs()
        {
            Json_Buff[] buffObjs = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath + "tex/cards/", true);
            if (buffObjs == null)
            {
                Debug.LogError("tex/cards/");
                return;
            }
            for (int i = 0; i < buffObjs.Length; i++)
            {
                BuffEntry _updateBuff = new BuffEntry();
                _updateBuff.cfg = buffObjs[i];
                // The same merge rule as the other loaders, so later loads override earlier
                // entries that share an id.
                if (!UnityExtensions.IsEmpty(_updateBuff.cfg._id))
                {
                    (Json_Buff old, int index) = UnityExtensions.FindFirst(_initBuffs, new Func<Json_Buff, bool>(_updateBuff.MatchId));
                    if (old != null)
                        _initBuffs[index] = _updateBuff.cfg;
                    else
                        _initBuffs = UnityExtensions.Append(_initBuffs, _updateBuff.cfg);
                }
            }
            Debug.Log(string.Format("", _initBuffs.Length));
        }

        public Json_Buff FindBuff8(string buffId)
        {
            // Same lookup as GetBuffById, but preceded by a different Ensure call on _bufBuffs.
            EnsureBuffIndexHashed();
            return _bufBuffs[buffId] as Json_Buff;
        }

        public Json_Buff LookupBuff(string buffId)
        {
            EnsureBuffTableIndexed();
            return _bufBuffs[buffId] as Json_Buff;
        }

        /// <summary>
        /// Each of the four records gets an id of the prefix plus a suffix and a description of
        /// that id plus text. Every record shares the same lvOverlap flag, which defaults to true.
        /// </summary>
        void AddSampleBuffs(string objMod_str, object buffV, bool lvOverlap = true)
        {
            Json_Buff obj = new Json_Buff();
            obj._id = objMod_str + "magic_walls";
            obj._desc = obj._id + "buff";
            obj._objMod = string.Format("Ui_CardDesc.removeCard", objMod_str, buffV);
            obj._lvOverlap = lvOverlap;
            _tempBuffList.Add(obj);

            // A fresh instance is needed for each record; reusing obj would add one shared object
            // to the list four times.
            obj = new Json_Buff();
            obj._id = objMod_str + "isAlly";
            obj._desc = obj._id + "tex/ui/";
            obj._objMod = string.Format("wall", objMod_str, buffV);
            obj._lvOverlap = lvOverlap;
            _tempBuffList.Add(obj);

            obj = new Json_Buff();
            obj._id = objMod_str + "/quest";
            obj._desc = obj._id + "1001";
            obj._objMod = string.Format("guard", objMod_str, buffV);
            obj._lvOverlap = lvOverlap;
            _tempBuffList.Add(obj);

            obj = new Json_Buff();
            obj._id = objMod_str + "time";
            obj._desc = obj._id + "存档版本与当前不一致，可能需要新开游戏，确定继续读取吗？";
            // Here the prefix fills {0} and buffV fills {1}.
            obj._objMod = string.Format("Unable to find sprite named {0} in sprite collection {1}", objMod_str, buffV);
            obj._lvOverlap = lvOverlap;
            _tempBuffList.Add(obj);
        }
    }
}
