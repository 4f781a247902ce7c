/*
 * Builds and serves the buff table held by a Cfg_Buff asset. Each builder method clears the shared
 * _tempBuffList, fills it through Add helpers that each take an enum-derived key, a value and an
 * overlap flag, and then copies the list into _initBuffs. The two Load methods merge entries read
 * from resource files into _initBuffs, either replacing a matched entry in place or appending a
 * new one. Lookups read a Hashtable _bufBuffs keyed by _id, and the Ensure methods in this file
 * fill it from _initBuffs only while it is still null. A build or merge is therefore seen only if
 * it runs before the first index build.
 */
using pbc;
using Snapshot;
using SoulsGame.Op.FightOp;
using System;
using System.Collections;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SoulsGame
{
    public partial class Cfg_Buff : ScriptableObject, IPoolable
    {
        /********************************************宝箱 start*****************************************/
        public void InitTreasure()
        {
            // Clearing first keeps entries from an earlier build out of this one, because every
            // builder and Add helper shares _tempBuffList.
            _tempBuffList.Clear();
            // Helpers append in call order, so the position of each call decides where its entries
            // sit in _initBuffs.
            AddSkillBuffs(ModType.Hp.ToString(), 1, false);
            AddUvOffsetBuffs(ModType.manaCost.ToString(), 0, true);
            AddBuffGroupA(ModType.Hp.ToString(), 1, true);
            AddCardBuffs(ModType.randAtk.ToString(), 0, false);
            AddBuffGroupB(ModType.Atk.ToString(), 0, true);
            AddErrorEntries(ModType.AtkMax.ToString(), 1, false);
            AddCardBuffs(ModType.manaCost.ToString(), 1, false);
            AddMiscBuffs3(((ModType)(-48)).ToString(), 1, false);
            AddMiscBuffs3(((ModType)75).ToString(), 0, true);
            AddBaseBuffs(((ModType)(-73)).ToString(), 1, false);
            AddBuffGroupC(((ModType)(-40)).ToString(), 1, false);
            AddBuffVariants(((ModType)(-64)).ToString(), 0, false);
            AddManaBuffs(((ModType)98).ToString(), 0, true);
            AddCardBuffs(((ModType)(-62)).ToString(), 1, false);
            AddStatBuffs(((ModType)(-64)).ToString(), 1, true);
            AddObjectBuffs(((ModType)96).ToString(), 0, false);
            AddSelectBuffs(((ModType)(-88)).ToString(), 0, true);
            AddBuffGroupD(((ModType)(-12)).ToString(), 1, false);
            AddMiscBuffs3(ModType.AtkMax.ToString(), 1, false);
            AddSelectBuffs(ModType.flySpread.ToString(), 0, true);
            AddBuffVariants2(((ModType)(-23)).ToString(), 1, false);
            AddCrushBuffs(ModType.atkMin.ToString(), 0, false);
            AddSkillBuffs(((ModType)125).ToString(), 0, false);
            AddBuffGroupE(((ModType)(-103)).ToString(), 0, false);
            AddBuffGroupF(ModType.buffPierce.ToString(), 1, true);
            AddBuffGroupG(((ModType)98).ToString(), 0, true);
            AddManaBuffs(((ModType)103).ToString(), 1, false);
            // ToArray replaces _initBuffs whole. Anything merged earlier by LoadBattleBuffs or
            // LoadDungeonBuffs is dropped, and an index already built from the old array is not
            // refreshed.
            _initBuffs = _tempBuffList.ToArray();
        }
        /// <summary>
        /// Rebuilds _initBuffs from its own helper sequence. Calling it after another builder
        /// replaces that builder's result.
        /// </summary>
        public void BuildBuffSetD()
        {
            _tempBuffList.Clear();
            AddStatBuffs(ModType.Hp.ToString(), 0, false);
            AddCardBuffs(ModType.atkMin.ToString(), 1, true);
            // Uses the same helper and key as the first call of this method and differs only in
            // the value passed, 1 rather than 0.
            AddStatBuffs(ModType.Hp.ToString(), 1, false);
            AddBuffVariants(ModType.Atk.ToString(), 0, false);
            AddManaBuffs(ModType.randAtk.ToString(), 0, false);
            AddBuffGroupG(ModType.atkMin.ToString(), 1, true);
            AddBuffGroupH(ModType.speed.ToString(), 1, false);
            AddMiscBuffs(((ModType)44).ToString(), 0, true);
            AddErrorEntries(((ModType)(-127)).ToString(), 1, true);
            AddBuffGroupB(((ModType)118).ToString(), 0, true);
            AddBuffVariants(((ModType)81).ToString(), 0, true);
            AddBuffGroupC(((ModType)103).ToString(), 0, true);
            AddBuffGroupA(((ModType)(-74)).ToString(), 1, false);
            AddBuffGroupH(((ModType)82).ToString(), 0, false);
            AddStatBuffs(ModType.AtkMax.ToString(), 1, true);
            AddSelectBuffs(((ModType)(-84)).ToString(), 0, false);
            AddBuffGroupE(((ModType)49).ToString(), 0, true);
            AddUvOffsetBuffs(((ModType)(-100)).ToString(), 0, false);
            AddManaBuffs(((ModType)(-49)).ToString(), 0, false);
            AddBuffGroupC(((ModType)(-62)).ToString(), 1, true);
            AddBuffGroupI(((ModType)112).ToString(), 0, true);
            AddSkillBuffs(((ModType)(-51)).ToString(), 1, false);
            AddBuffGroupE(((ModType)(-78)).ToString(), 1, true);
            AddMiscBuffs(((ModType)(-85)).ToString(), 1, true);
            AddBuffVariants(((ModType)51).ToString(), 0, true);
            AddBuffGroupG(((ModType)126).ToString(), 0, true);
            AddStatBuffs(((ModType)(-62)).ToString(), 1, true);
            _initBuffs = _tempBuffList.ToArray();
        }
        /// <summary>
        /// Rebuilds _initBuffs from a third helper sequence, with the same clear-then-copy steps as
        /// the other builders.
        /// </summary>
        public void InitTreasure3()
        {
            _tempBuffList.Clear();
            AddStatBuffs2(ModType.manaCost.ToString(), 0, true);
            AddBuffGroupJ(ModType.randAtkM.ToString(), 1, true);
            AddSkillBuffs(ModType.AtkMax.ToString(), 1, true);
            AddMiscBuffs3(ModType.manaCost.ToString(), 0, false);
            AddCastBuffs(ModType.manaCost.ToString(), 1, true);
            AddObjectBuffs(ModType.randAtkM.ToString(), 1, true);
            // Repeats the earlier AddMiscBuffs3 call on manaCost with the same value and differs
            // only in the isPer flag.
            AddMiscBuffs3(ModType.manaCost.ToString(), 0, true);
            AddBuffGroupC(((ModType)(-116)).ToString(), 0, true);
            AddStatBuffs2(((ModType)(-53)).ToString(), 1, true);
            AddSelectBuffs(((ModType)106).ToString(), 0, false);
            AddBuffGroupB(((ModType)120).ToString(), 1, true);
            AddBuffGroupA(((ModType)(-50)).ToString(), 0, true);
            AddMiscBuffs2(((ModType)43).ToString(), 1, true);
            AddBuffGroupG(((ModType)119).ToString(), 1, false);
            AddBuffGroupE(ModType.flyCol.ToString(), 1, true);
            AddCastBuffs(((ModType)(-88)).ToString(), 0, false);
            AddBuffGroupC(((ModType)112).ToString(), 1, true);
            AddSpawnBuffEntries(((ModType)(-16)).ToString(), 0, true);
            AddBuffGroupK(((ModType)66).ToString(), 0, true);
            AddBuffGroupL(((ModType)114).ToString(), 0, true);
            AddBuffVariants(((ModType)(-52)).ToString(), 0, true);
            AddErrorEntries(((ModType)(-26)).ToString(), 0, false);
            AddBaseBuffs(((ModType)65).ToString(), 1, false);
            AddCardBuffs(((ModType)(-44)).ToString(), 0, true);
            AddStatBuffs2(((ModType)98).ToString(), 0, true);
            AddBuffGroupK(((ModType)(-25)).ToString(), 0, false);
            AddBuffGroupB(((ModType)(-91)).ToString(), 0, true);
            _initBuffs = _tempBuffList.ToArray();
        }
        /// <summary>
        /// Appends four entries for one key to _tempBuffList. Each id is the key plus a fixed
        /// suffix, and each _desc is that id plus a fixed text. Each _objMod is the result of
        /// string.Format on a fixed text with key and value as arguments, and every entry takes
        /// isPer as _lvOverlap. Two calls with the same key produce repeated ids.
        /// </summary>
        private void AddBuffVariants2(string key, object value, bool isPer = true)
        {
            Json_Buff buff = new Json_Buff();
            buff._id = key + "_Alpha";
            buff._desc = buff._id + "clear";
            buff._objMod = string.Format("create", key, value);
            buff._lvOverlap = isPer;
            _tempBuffList.Add(buff);
            // A new Json_Buff is needed for each entry. Reusing one object would add the same
            // reference four times, and every entry would carry the last field values.
            buff = new Json_Buff();
            buff._id = key + "_quest";
            buff._desc = buff._id + "game saved";
            buff._objMod = string.Format("aimSelf", key, value);
            buff._lvOverlap = isPer;
            _tempBuffList.Add(buff);
            buff = new Json_Buff();
            buff._id = key + "放弃任务";
            buff._desc = buff._id + "defect";
            buff._objMod = string.Format("tex/cards/", key, value);
            buff._lvOverlap = isPer;
            _tempBuffList.Add(buff);
            buff = new Json_Buff();
            buff._id = key + "/quest";
            buff._desc = buff._id + "cardUse";
            buff._objMod = string.Format(
                "·",
                key,
                value);
            buff._lvOverlap = isPer;
            _tempBuffList.Add(buff);

        }
        /********************************************宝箱 end*******************************************/

        private void EnsureBuffIndex3()
        {
            // The index is built only once, so later changes to _initBuffs never reach it.
            // _initBuffs must be set first, because iterating a null array throws.
            if (_bufBuffs == null)
            {
                // 167 is only a starting capacity. Hashtable grows past it as entries are added.
                _bufBuffs = new Hashtable(167);
                foreach (var buff in _initBuffs)
                {
                    // Indexer assignment overwrites, so when two entries share an _id the later
                    // one in _initBuffs wins. A null _id throws.
                    _bufBuffs[buff._id] = buff;
                }
            }
        }
        
        /// <summary>
        /// Lazily loads the asset into the static _inst and returns the cached object after that.
        /// </summary>
        public static Cfg_Buff inst
        {
            get
            {
                if (_inst == null)
                {
                    // Resources.Load looks for an asset named Cfg_Buff under a Resources folder.
                    // If none is found it returns null, _inst stays null, and the next access
                    // tries again.
                    _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
                }
                return _inst;
            }
        }

        /// <summary>
        /// Uses the same lazy load as inst and shares _inst, so whichever runs first loads the
        /// asset and both return the same object afterward.
        /// </summary>
        public static Cfg_Buff InstanceOrLoad()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            }
            return _inst;
        }
        
        /// <summary>
        /// A missing id gives null, because the Hashtable indexer returns null for an absent key
        /// and as returns null on a type mismatch. A null id throws.
        /// </summary>
        public Json_Buff findBuff(string id)
        {
            EnsureBuffTable();
            return _bufBuffs[id] as Json_Buff;
        }

        /// <summary>
        /// Performs the same lookup as findBuff, but builds the index through EnsureBuffIndexSized.
        /// </summary>
        public Json_Buff GetBuffChecked(string id)
        {
            EnsureBuffIndexSized();
            return _bufBuffs[id] as Json_Buff;
        }

        private void EnsureBuffIndexSized()
        {
            if (_bufBuffs == null)
            {
                // Uses the same build-once logic as the other Ensure methods with a different
                // starting capacity. The resulting table is the same, since capacity only sets the
                // initial size.
                _bufBuffs = new Hashtable(113);
                foreach (var buff in _initBuffs)
                {
                    _bufBuffs[buff._id] = buff;
                }
            }
        }

        /// <summary>
        /// Follows the same four-entry pattern as AddBuffVariants2 with its own suffixes and format
        /// texts. Its entries reach _initBuffs only when a builder copies _tempBuffList.
        /// </summary>
        private void _createBag(string key, object value, bool isPer = true)
        {
            Json_Buff buff = new Json_Buff();
            buff._id = key + "\n";
            buff._desc = buff._id + "ui_matBox_lack";
            buff._objMod = string.Format("", key, value);
            buff._lvOverlap = isPer;
            _tempBuffList.Add(buff);
            buff = new Json_Buff();
            buff._id = key + "普通";
            buff._desc = buff._id + "技能卡总数超出战技等级，将额外+1行动力消耗";
            buff._objMod = string.Format("supply", key, value);
            buff._lvOverlap = isPer;
            _tempBuffList.Add(buff);
            buff = new Json_Buff();
            buff._id = key + " of ";
            buff._desc = buff._id + "Dec";
            buff._objMod = string.Format("btnRemove", key, value);
            buff._lvOverlap = isPer;
            _tempBuffList.Add(buff);
            buff = new Json_Buff();
            buff._id = key + "1";
            buff._desc = buff._id + "audio/cv/";
            buff._objMod = string.Format("[", key, value);
            buff._lvOverlap = isPer;
            _tempBuffList.Add(buff);

        }

        private void EnsureBuffIndexHashed()
        {
            if (_bufBuffs == null)
            {
                // Only the starting capacity differs here. Whichever Ensure method runs first
                // builds the shared _bufBuffs, and the others then do nothing.
                _bufBuffs = new Hashtable(37);
                foreach (var buff in _initBuffs)
                {
                    _bufBuffs[buff._id] = buff;
                }
            }
        }

        private void EnsureBuffIndexB()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new Hashtable(41);
                foreach (var buff in _initBuffs)
                {
                    _bufBuffs[buff._id] = buff;
                }
            }
        }

        /// <summary>
        /// Merges buff definitions loaded from the bt resource path into _initBuffs.
        /// </summary>
        public void LoadBattleBuffs()
        {
            Json_Buff[] buffs = ResourceLoader.LoadList<Json_Buff[]>(ResourcePaths.BasePath + "bt", false);
            // If the load fails, an error is logged and _initBuffs is left unchanged.
            if (buffs == null)
            {
                Debug.LogError("加载关卡宝箱错误！！！");
                return;
            }
            foreach (var buff in buffs)
            {
                // Wrapping the entry in BuffEntry lets its MatchId serve as the predicate passed
                // to FindIndexByEP.
                BuffEntry temp = new BuffEntry();
                temp.cfg = buff;
                // Entries whose id UnityExtensions.IsEmpty reports as empty are skipped entirely.
                if (!UnityExtensions.IsEmpty(temp.cfg._id))
                {
                    (Json_Buff found, int index) = UnityExtensions.FindIndexByEP<Json_Buff>(_initBuffs, new Func<Json_Buff, bool>(temp.MatchId));
                    // When MatchId accepts an existing element, that slot is overwritten and the
                    // length stays the same. For example, with 10 entries and a match at index 4,
                    // only element 4 changes.
                    if (found != null)
                    {
                        _initBuffs[index] = temp.cfg;
                        continue;
                    }
                    // Append returns an array that is stored back into _initBuffs, so one
                    // unmatched entry takes the length from 10 to 11. The new entry reaches
                    // lookups only if _bufBuffs has not been built yet.
                    _initBuffs = UnityExtensions.Append<Json_Buff>(_initBuffs, temp.cfg);
                }
            }
            // Logs once after the merge and passes the resulting array length.
            Debug.Log(string.Format("携带补给", _initBuffs.Length));
        }

        /// <summary>
        /// Runs the same merge as LoadBattleBuffs, reading from the dungeon path with the second
        /// LoadList argument set to true.
        /// </summary>
        public void LoadDungeonBuffs()
        {
            Json_Buff[] buffs = ResourceLoader.LoadList<Json_Buff[]>(ResourcePaths.BasePath + "dungeon", true);
            if (buffs == null)
            {
                Debug.LogError("==");
                return;
            }
            foreach (var buff in buffs)
            {
                BuffEntry temp = new BuffEntry();
                temp.cfg = buff;
                if (!UnityExtensions.IsEmpty(temp.cfg._id))
                {
                    (Json_Buff found, int index) = UnityExtensions.FindIndexByEP<Json_Buff>(_initBuffs, new Func<Json_Buff, bool>(temp.MatchId));
                    if(found != null)
                    {
                        _initBuffs[index] = temp.cfg;
                        continue;
                    }
                    _initBuffs = UnityExtensions.Append<Json_Buff>(_initBuffs, temp.cfg);
                }
            }
            // Logs once after the loop and passes the merged array length.
            Debug.Log(string.Format("treasure", _initBuffs.Length));
        }

        /// <summary>
        /// Looks up the id after EnsureTreasureIndex runs. A missing id yields null and a null id
        /// throws.
        /// </summary>
        public Json_Buff findBag(string id)
        {
            EnsureTreasureIndex();
            return _bufBuffs[id] as Json_Buff;
        }

    }
}
