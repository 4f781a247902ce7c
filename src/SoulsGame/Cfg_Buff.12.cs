/*
 * Holds the buff table as a Unity ScriptableObject asset, and builds, merges and indexes it.
 * Builder methods clear a shared scratch list and call helpers. Each helper appends a group of
 * Json_Buff entries made from an enum name, a value and an overlap flag. The builder then copies
 * the list into _initBuffs. Loader methods read a Json_Buff array from a path under
 * ResourcePaths.BasePath and merge it into _initBuffs by _id. Lookups read a Hashtable keyed by
 * _id, which BuildBuffIndex2 fills only while it is null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Cfg_Buff : ScriptableObject, IPoolable
    {

        /// <summary>
        /// Rebuilds _initBuffs from scratch. Each call passes a ModType name as the id base, 0 or 1
        /// as the value and an overlap flag. Some ModType values are cast from plain integers and
        /// are used as they stand.
        /// </summary>
        public void BuildMonsterBuffs()
        {
            // Clearing first keeps entries from an earlier build out of this table, since every
            // helper only appends to the shared list.
            _tempBuffList.Clear();

            AddBuffEntries(ModType.Hp.ToString(), 0, false);
            AddBuffEntries2(ModType.AtkMax.ToString(), 0, true);
            AddSpawnBuffEntries(ModType.Atk.ToString(), 1, false);
            AddBuffEntries3(ModType.randAtk.ToString(), 1, false);
            AddBuffEntries4(ModType.speed.ToString(), 0, true);
            AddSelectBuffs(ModType.atkMin.ToString(), 0, true);
            AddBuffEntries3(ModType.speed.ToString(), 0, true);

            AddBuffEntries5(((ModType)96).ToString(), 0, true);
            AddObjectBuffs(((ModType)45).ToString(), 1, true);

            AddMiscBuffs2(ModType.atkTimes.ToString(), 1, true);
            AddBuffVariants(((ModType)(-64)).ToString(), 1, false);
            AddUvOffsetBuffs(((ModType)126).ToString(), 0, false);
            AddBuffEntries6(((ModType)120).ToString(), 1, false);
            AddStatBuffs2(((ModType)(-26)).ToString(), 1, true);
            AddBuffEntries7(((ModType)(-117)).ToString(), 1, false);
            AddBuffEntries8(((ModType)79).ToString(), 1, true);
            AddSpawnBuffEntries(((ModType)(-61)).ToString(), 0, true);
            AddBuffEntries5(((ModType)(-1)).ToString(), 1, true);
            AddQuestBuffs(((ModType)103).ToString(), 1, true);
            AddErrorEntries(((ModType)(-45)).ToString(), 0, false);
            AddBuffEntries5(((ModType)(-69)).ToString(), 1, false);
            AddBuffEntries8(((ModType)(-54)).ToString(), 0, true);
            AddSampleBuffs(((ModType)87).ToString(), 0, true);
            AddObjectBuffs(ModType.randAtkM.ToString(), 1, false);
            AddMiscBuffs2(((ModType)87).ToString(), 1, true);
            AddBuffEntries9(((ModType)96).ToString(), 1, true);
            AddErrorEntries(((ModType)115).ToString(), 1, false);

            // The whole array is replaced, so anything a loader merged into _initBuffs before this
            // call is lost. Run this builder before the loaders.
            _initBuffs = _tempBuffList.ToArray();
        }

        /// <summary>
        /// Appends four entries for one id. Each entry's _id is the id plus a suffix, its _desc is
        /// that _id plus a second suffix, and its _objMod is string.Format applied to id and val.
        /// Every entry gets the lvOverlap flag as given.
        /// </summary>
        void AddSkillBuffs(string id, object val, bool lvOverlap = true)
        {
            var buff = new Json_Buff();
            buff._id = id + "tex/skills/";
            buff._desc = buff._id + "城镇·";
            buff._objMod = string.Format("bl", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

            buff = new Json_Buff();
            buff._id = id + "vipReach";
            buff._desc = buff._id + "UILI";
            buff._objMod = string.Format(")\n", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

            buff = new Json_Buff();
            buff._id = id + "*";
            buff._desc = buff._id + "tex/items/";
            // Worked example: with id "Hp" and val 1, this entry gets _id "Hp*" and _objMod
            // "Hp_1".
            buff._objMod = string.Format("{0}_{1}", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

            buff = new Json_Buff();
            buff._id = id + "openLock";
            buff._desc = buff._id + "showTip";
            buff._objMod = string.Format("_desc", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);
        }

        /// <summary>
        /// Lazily loads the asset on first access and caches it in _inst. It is shared with
        /// GetInstance and GetDefaultInstance2, which run the same logic.
        /// </summary>
        public static Cfg_Buff instance
        {
            get
            {
                if (_inst == null)
                {
                    // The asset is found by the class name in a Resources folder. If no such asset
                    // exists, Resources.Load returns null, _inst stays null and the next access
                    // tries again.
                    _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);
                }
                return _inst;
            }
        }
        /// <summary>
        /// Same lazy load as the instance property, using the same cached _inst.
        /// </summary>
        public static Cfg_Buff GetInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);
            }
            return _inst;
        }
        /// <summary>
        /// Same lazy load again. All three accessors hand back the one shared object.
        /// </summary>
        public static Cfg_Buff GetDefaultInstance2()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);
            }
            return _inst;
        }
        /// <summary>
        /// Maps each buff's _id to the buff in _bufBuffs. It does nothing once _bufBuffs exists, so
        /// entries added to _initBuffs later are not indexed by it. A null _initBuffs would throw
        /// here.
        /// </summary>
        void BuildBuffIndex2()
        {
            if (_bufBuffs == null)
            {
                // The Hashtable capacity is sized to the array length so filling it does not need
                // to grow the table.
                _bufBuffs = new Hashtable(_initBuffs.Length);
                Json_Buff item;
                for (int i = 0; i < _initBuffs.Length; i++)
                {
                    item = _initBuffs[i];
                    // Indexer assignment overwrites rather than throws, so with duplicate ids the
                    // later array entry wins.
                    _bufBuffs[item._id] = item;
                }
            }
        }
        /// <summary>
        /// Returns null when the id is not a key, because the Hashtable indexer gives null for a
        /// missing key and the as cast gives null for other types.
        /// </summary>
        public Json_Buff GetBuffById2(string id)
        {
            BuildLookup();
            return _bufBuffs[id] as Json_Buff;
        }
        
        /// <summary>
        /// Merges a JSON array of buffs into _initBuffs by _id. Matching ids are replaced in place,
        /// keeping their position, and new ids are appended at the end.
        /// </summary>
        public void LoadEffectBuffs()
        {
            var text = ResourcePaths.BasePath + "EffectLoop";

            var offerBuffs = ResourceLoader.LoadJson<Json_Buff[]>(text, false);
            // A failed load logs an error and leaves _initBuffs unchanged.
            if (offerBuffs == null)
            {
                Debug.LogError("magic_nova");
                return;
            }
            Json_Buff cfg;
            for (int i = 0; i < offerBuffs.Length; i++)
            {
                cfg = offerBuffs[i];
                // Entries whose _id UnityExtensions.IsEmpty rejects are skipped, so they are never
                // stored or matched.
                if (!UnityExtensions.IsEmpty(cfg._id))
                {
                    // The lambda matches on _id. A returned null buff is taken to mean no match
                    // and selects the append branch.
                    var (sameBuff, remIndex) = UnityExtensions.FindWithIndex(_initBuffs, val => val._id == cfg._id);
                    if (sameBuff != null)
                    {
                        _initBuffs[remIndex] = cfg;
                    }
                    else
                    {
                        // The result is reassigned because the merge works on the array held in
                        // _initBuffs. Once appended, a later entry with the same id in the same
                        // file replaces it.
                        _initBuffs = UnityExtensions.Append(_initBuffs, cfg);
                    }
                }
            }
            // Logs the table size after merging.
            Debug.Log(string.Format("bravovio_maindemo", _initBuffs.Length));
          
        }
        /// <summary>
        /// Same lookup pattern as GetBuffById2, but with its own index-preparation call.
        /// </summary>
        public Json_Buff GetBuffByName(string id)
        {
            EnsureBuffIndex();
            return _bufBuffs[id] as Json_Buff;
        }
        /// <summary>
        /// Same lookup pattern again, with a null result for an unknown id.
        /// </summary>
        public Json_Buff FindBuffById(string id)
        {
            EnsureBuffIndexSized();
            return _bufBuffs[id] as Json_Buff;
        }
        /// <summary>
        /// A second full builder. It clears the scratch list, appends groups through the helpers,
        /// and replaces _initBuffs. Calling it discards the table from BuildMonsterBuffs and
        /// anything merged into it.
        /// </summary>
        public void LoadExtraBuffs2()
        {
            _tempBuffList.Clear();
            AddBuffEntries2(ModType.Hp.ToString(), 1, true);

            AddUvOffsetBuffs(ModType.randAtkM.ToString(), 0, false);
            AddCardBuffs(ModType.randAtk.ToString(), 1, true);
            AddBaseBuffs(ModType.AtkMax.ToString(), 0, false);
            AddSampleBuffs(ModType.speed.ToString(), 1, true);
            AddBuffEntries9(ModType.randAtk.ToString(), 0, false);
            AddBuffEntries(ModType.manaCost.ToString(), 0, true);

            AddMiscBuffs(((ModType)46).ToString(), 0, true);
            AddBuffEntries(((ModType)(-1)).ToString(), 1, false);
            AddEnemyBuffs(((ModType)(-116)).ToString(), 0, true);
            AddSelectBuffs(((ModType)106).ToString(), 1, false);
            AddUvOffsetBuffs(((ModType)101).ToString(), 0, true);
            AddBuffEntries5(ModType.thornsM.ToString(), 0, false);
            AddSelectBuffs(((ModType)(-35)).ToString(), 1, false);
            AddSampleBuffs(((ModType)78).ToString(), 1, false);
            AddBuffEntries7(((ModType)(-23)).ToString(), 1, false);
            AddMiscBuffs3(((ModType)(-77)).ToString(), 1, false);
            AddBuffEntries(((ModType)65).ToString(), 0, false);
            AddSpawnBuffEntries(((ModType)48).ToString(), 0, true);
            AddBuffEntries7(((ModType)40).ToString(), 0, false);
            AddMiscBuffs(((ModType)116).ToString(), 1, false);
            AddMiscBuffs(((ModType)(-118)).ToString(), 0, false);
            AddBuffEntries8(((ModType)(-73)).ToString(), 0, false);
            AddErrorEntries(((ModType)(-63)).ToString(), 0, false);
            AddBuffEntries10(((ModType)(-78)).ToString(), 1, false);
            AddBaseBuffs(((ModType)54).ToString(), 1, false);
            AddSkillBuffs(((ModType)(-1)).ToString(), 0, true);

            // As in BuildMonsterBuffs, the snapshot replaces the whole table, so run the loaders
            // after this step.
            _initBuffs = _tempBuffList.ToArray();
        }
        
        /// <summary>
        /// Same merge-by-_id logic as LoadEffectBuffs, for a different path. It passes true as
        /// LoadJson's second argument.
        /// </summary>
        public void LoadGoldBuffs()
        {
            var text = ResourcePaths.BasePath + "gold"; 

            var offerBuffs = ResourceLoader.LoadJson<Json_Buff[]>(text, true);
            if (offerBuffs == null)
            {
                Debug.LogError("野外探索");
                return;
            }
            Json_Buff cfg;
            for (int i = 0; i < offerBuffs.Length; i++)
            {
                cfg = offerBuffs[i];
                if (!UnityExtensions.IsEmpty(cfg._id))
                {
                    var (sameBuff, remIndex) = UnityExtensions.FindWithIndex(_initBuffs, val => val._id == cfg._id);
                    if (sameBuff != null)
                    {
                        _initBuffs[remIndex] = cfg;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Append(_initBuffs, cfg);
                    }
                }
            }
            Debug.Log(string.Format("00", _initBuffs.Length));
         
        }
        /// <summary>
        /// Appends four entries for one id. The id, val and lvOverlap are combined with fixed
        /// suffixes and format strings, as in AddSkillBuffs.
        /// </summary>
        private void AddMiscBuffs3(string id, object val, bool lvOverlap = true)
        {
            var buff = new Json_Buff();
            buff._id = id + "num";
            buff._desc = buff._id + "No camera";
            buff._objMod = string.Format("", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

            buff = new Json_Buff();
            buff._id = id + "_gSkyFogDensity";
            buff._desc = buff._id + "gold";
            buff._objMod = string.Format("cardTag", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

            buff = new Json_Buff();
            buff._id = id + "gold";
            buff._desc = buff._id + "pfb/items/";
            buff._objMod = string.Format("bt", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);


            buff = new Json_Buff();
            buff._id = id + "self";
            buff._desc = buff._id + "";
            buff._objMod = string.Format("elite", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);
        }
        /// <summary>
        /// Same merge-by-_id logic as the other loaders, with its own path, flag and error text.
        /// </summary>
        public void LoadWaveBuffs()
        {
            var text = ResourcePaths.BasePath + " (";

            var offerBuffs = ResourceLoader.LoadJson<Json_Buff[]>(text, true);
            if (offerBuffs == null)
            {
                Debug.LogError("wave");
                return;
            }
            Json_Buff cfg;
            for (int i = 0; i < offerBuffs.Length; i++)
            {
                cfg = offerBuffs[i];
                if (!UnityExtensions.IsEmpty(cfg._id))
                {
                    var (sameBuff, remIndex) = UnityExtensions.FindWithIndex(_initBuffs, val => val._id == cfg._id);
                    if (sameBuff != null)
                    {
                        _initBuffs[remIndex] = cfg;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Append(_initBuffs, cfg);
                    }
                }
            }
            Debug.Log(string.Format("\n", _initBuffs.Length));
          
        }
        /// <summary>
        /// Appends four entries for one id with its own suffix and format strings. The val and
        /// lvOverlap values pass through unchanged.
        /// </summary>
        private void AddCardBuffs(string id, object val, bool lvOverlap = true)
        {
            var buff = new Json_Buff();
            buff._id = id + "repeat";
            buff._desc = buff._id + "repeat";
            buff._objMod = string.Format("dungeon", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

            buff = new Json_Buff();
            buff._id = id + "tex/cards/";
            buff._desc = buff._id + "dungeon";
            buff._objMod = string.Format("handCardsCount", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

            buff = new Json_Buff();
            buff._id = id + "野外探索";
            buff._desc = buff._id + "isAlly";
            buff._objMod = string.Format("金币不够", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);



            buff = new Json_Buff();
            buff._id = id + "wall";
            buff._desc = buff._id + "Skim";
            buff._objMod = string.Format("_campSkillFail", id, val);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);
        }
        /// <summary>
        /// Same merge-by-_id logic as the other loaders. It passes false as LoadJson's second
        /// argument, like LoadEffectBuffs.
        /// </summary>
        public void LoadExtraBuffs()
        {
            var text = ResourcePaths.BasePath + ",";

            var offerBuffs = ResourceLoader.LoadJson<Json_Buff[]>(text, false);
            if (offerBuffs == null)
            {
                Debug.LogError(" (ID:");
                return;
            }
            Json_Buff cfg;
            for (int i = 0; i < offerBuffs.Length; i++)
            {
                cfg = offerBuffs[i];
                if (!UnityExtensions.IsEmpty(cfg._id))
                {
                    var (sameBuff, remIndex) = UnityExtensions.FindWithIndex(_initBuffs, val => val._id == cfg._id);
                    if (sameBuff != null)
                    {
                        _initBuffs[remIndex] = cfg;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Append(_initBuffs, cfg);
                    }
                }
            }
            // Logs the table size once this merge is finished.
            Debug.Log(string.Format("dungeon 9 2", _initBuffs.Length));
            
        }
    }
}
