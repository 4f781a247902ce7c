/*
 * Builds the list of buff definitions for a Cfg_Buff asset loaded from Resources, and looks buffs
 * up by id. Each Build method clears the shared _tempBuffList, fills it through the Add helpers
 * and copies it into _initBuffs, so the last Build call decides the contents. MergeLoadedBuffs
 * then lays entries read from a resource file over the list, replacing an entry when a match is
 * found and appending otherwise. Lookups read a Hashtable keyed by _id, and several static
 * accessors lazily load and share one _inst.
 */
using System.Collections;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame {
    public partial class Cfg_Buff : ScriptableObject, IPoolable {

        /// <summary>
        /// The Add helpers append to the shared _tempBuffList, so this clear keeps entries from an
        /// earlier Build call out of _initBuffs.
        /// </summary>
        public void BuildBaseBuffs() {
            _tempBuffList.Clear();

            AddSampleBuffs(BuffStat.Hp.ToString(), 1);
            AddSampleBuffs(BuffStat.Atk.ToString(), 1);



            AddErrorEntries(BuffStat.atkMin.ToString(), 0);
            AddSampleBuffs(BuffStat.atkMin.ToString(), 1);

            AddCoreBuffs(BuffStat.Atk.ToString(), 0, false);

            AddSkillBuffs(BuffStat.randAtk.ToString(), 1);
            AddSkillBuffs(BuffStat.AtkMagic.ToString(), 0);


            AddCrushBuffs("-125", 0);
            AddMiscBuffs2("-70", 1, false);
            AddStatBuffs("88", 1, false);
            AddMiscBuffs3("110", 0);
            AddMiscBuffs3("-67", 0, false);
            AddEnemyBuffs("-84", 1, false);
            AddMiscBuffs3("-105", 1);
            AddCastBuffs("-71", 1);
            AddBuffVariants2("-128", 0, false);
            AddObjectBuffs("107", 1, false);
            AddEnemyBuffs("101", 0);
            AddCoreBuffs(BuffStat.reflect.ToString(), 1, false);
            AddStatBuffs2("106", 0, false);
            AddMiscBuffs3("-34", 0, false);
            AddExtraBuffs("46", 1, false);
            AddErrorEntries("-41", 0, false);
            AddCastBuffs("52", 0, false);
            AddControlBuffs(BuffStat.freeze.ToString(), 0, false);
            AddBuffVariants2("-62", 1, false);
            AddDefaultBuffs("-71", 0, false);

            // ToArray takes a snapshot, so later changes to _tempBuffList do not reach _initBuffs.
            _initBuffs = _tempBuffList.ToArray();
        }


        /// <summary>
        /// Appends four Json_Buff entries for one id, each with its own suffix. For id "Hp" the ids
        /// are "Hpdungeon", "Hpui_nodeCollect", "Hpcommon" and "HponDragEnd". Each _desc is that
        /// entry's _id plus another suffix, and all four use the same lvOverlap flag, which
        /// defaults to true.
        /// </summary>
        void AddBuffGroup(string id, object value, bool lvOverlap = true) {
            var buff = new Json_Buff();
            buff._id = id + "dungeon";
            buff._desc = buff._id + "_s";
            // id and value are passed to string.Format as arguments 0 and 1.
            buff._objMod = string.Format("tn", id, value);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

            buff = new Json_Buff();
            buff._id = id + "ui_nodeCollect";
            buff._desc = buff._id + "\\n";
            buff._objMod = string.Format("volcano", id, value);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

            buff = new Json_Buff();
            buff._id = id + "common";
            buff._desc = buff._id + "wild";
            buff._objMod = string.Format("true", id, value);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

            buff = new Json_Buff();
            buff._id = id + "onDragEnd";
            buff._desc = buff._id + "ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.";
            buff._objMod = string.Format("★击杀所有敌人（完成）", id, value);
            buff._lvOverlap = lvOverlap;
            _tempBuffList.Add(buff);

        }






        /// <summary>
        /// Follows the same clear, fill and snapshot steps as BuildBaseBuffs. Calling one after the
        /// other replaces _initBuffs entirely rather than combining the two lists.
        /// </summary>
        public void BuildSkillBuffs() {
            _tempBuffList.Clear();

            AddStatBuffs2(BuffStat.Hp.ToString(), 0);
            AddSelectBuffs(BuffStat.manaCost.ToString(), 0, false);
            AddDefaultBuffs(BuffStat.Atk.ToString(), 0);

            AddObjectBuffs(BuffStat.manaCost.ToString(), 1);
            AddDefaultBuffs(BuffStat.manaCost.ToString(), 1);
            AddSpawnBuffEntries(BuffStat.atkMin.ToString(), 1, false);

            AddMiscBuffs3(BuffStat.Hp.ToString(), 0);


            AddUvOffsetBuffs("-65", 1);
            AddObjectBuffs("108", 1, false);
            AddSpawnBuffEntries("-67", 1, false);
            AddSampleBuffs("80", 0, false);
            AddFlyBuffs("-108", 1, false);
            AddHitBuffs("116", 1, false);
            AddAuraBuffs("81", 0, false);
            AddFlyBuffs(BuffStat.flyCol.ToString(), 1, true);
            AddFlyBuffs("-107", 0, true);
            AddSpawnBuffEntries("-91", 0, false);
            AddFlyBuffs("122", 1, false);

            AddPowerBuffs(BuffStat.hitPower.ToString(), 0, false);
            AddErrorEntries("101", 0, true);

            AddModBuffs("-122", 0, true);

            AddQuestBuffs("-20", 0, false);

            AddMiscBuffs2("60", 1, false);

            AddMiscBuffs3(BuffStat.castAngle.ToString(), 1);

            AddSkillBuffs("-68", 0, true);

            AddEffectBuffEntries("83", 1, false);

            AddMiscBuffs("-92", 1, false);


            _initBuffs = _tempBuffList.ToArray();
        }







        /// <summary>
        /// Lazily loads the Resources asset named after the class. The accessors below share the
        /// same _inst field, so whichever runs first does the load and the rest return that
        /// instance. If the load returns null, _inst stays null and the next call tries again.
        /// </summary>
        public static Cfg_Buff GetCfgInstance() {
            if (_inst == null) {
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            }
            return _inst;
        }


        public static Cfg_Buff GetSharedInstance() {
            if (_inst == null) {
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            }
            return _inst;
        }




        public static Cfg_Buff GetBuffConfig() {
            if (_inst == null) {
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            }
            return _inst;
        }

        /// <summary>
        /// Runs only while _bufBuffs is null, so entries added to _initBuffs after the first build
        /// are not in the table until the field is reset.
        /// </summary>
        void BuildBuffTable() {
            if (_bufBuffs == null) {

                _bufBuffs = new System.Collections.Hashtable();

                for (int i = 0; i < _initBuffs.Length; i++) {
                    var buff = _initBuffs[i];
                    // Assigning through the indexer, rather than calling Add, means a repeated _id
                    // does not throw; the later entry in _initBuffs replaces the earlier one.
                    _bufBuffs[buff._id] = buff;
                }


            }
        }


        public static Cfg_Buff GetLoadedInstance2() {
            if (_inst == null) {
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            }
            return _inst;
        }

        public Json_Buff GetBuff2(string id) {
            EnsureBuffTable2();
            // The Hashtable indexer returns null for an unknown id, and as returns null for a
            // value that is not a Json_Buff, so callers must handle null. A null id throws
            // ArgumentNullException.
            return _bufBuffs[id] as Json_Buff;
        }

        public Json_Buff FindBuff6(string id) {
            EnsureBuffCache();
            return _bufBuffs[id] as Json_Buff;
        }


        public void MergeLoadedBuffs() {
            var buffscore = ResourceLoader.Load<Json_Buff[]>(ResourcePaths.BasePath + "ⅩⅥ", false);
            // If the load returns null, the method logs and returns, leaving _initBuffs unchanged.
            if (buffscore == null) {
                Debug.LogError("miss");
                return;
            }


            foreach (var f in buffscore) {
                var ff = new BuffEntry();
                ff.Config2 = f;


                // Entries whose _id IsEmpty reports as empty are skipped; they neither replace nor
                // append.
                if (
                    !UnityExtensions.IsEmpty(ff.Config2._id)

                    ) {
                    var ppp = UnityExtensions.FindWithIndex(_initBuffs, ff.MatchId);
                    // A non-null Item1 means a match was found, and Item2 is its index, so the
                    // loaded entry replaces it in place.
                    if (ppp.Item1 != null) {

                        _initBuffs[ppp.Item2] = ff.Config2;
                    }
                    else {

                        // Append's result is assigned back to _initBuffs, so later iterations
                        // search the enlarged array.
                        _initBuffs = UnityExtensions.Append(_initBuffs, ff.Config2);
                    }
                }
            }

            Debug.Log(string.Format("lv", _initBuffs.Length));
        }

        public Json_Buff LookupBuff(string id) {
            EnsureLookupBuilt();
            return _bufBuffs[id] as Json_Buff;
        }

    }





}
