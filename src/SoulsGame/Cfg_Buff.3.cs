/*
 * Builds and keeps the buff table of the Cfg_Buff asset. InitStatBuffs fills _tempBuffList through
 * per-stat helpers and copies it into the _initBuffs array. Four loaders then merge JSON-loaded
 * Json_Buff arrays into that array, replacing entries whose id matches and appending the rest.
 * Lookups read the _bufBuffs Hashtable keyed by _id, which the index builders here fill from
 * _initBuffs only while it is null, so entries merged after it exists are not added to it. Several
 * static accessors lazily load the one shared instance into _inst from Resources.
 */
using System.Collections;
using UnityEngine;

namespace SoulsGame
{
    public partial class Cfg_Buff : ScriptableObject, IPoolable
    {
        /// <summary>
        /// Rebuilds the default buff list from scratch. Each helper appends its own Json_Buff
        /// entries to _tempBuffList, and the finished list then becomes _initBuffs.
        /// </summary>
        public void InitStatBuffs()
        {
            // Clearing first keeps a second call from stacking entries on top of those from the
            // previous call.
            _tempBuffList.Clear();

            // Each call passes a ModType member name (enum ToString gives the member's name, e.g.
            // "Hp"), a value the helpers take as moduleName, and the flag they store in
            // _lvOverlap.
            AddEffectBuffEntries(ModType.manaCost.ToString(), 0, true);
            AddMiscBuffs2(ModType.AtkMagic.ToString(), 1, false);
            AddSpawnBuffEntries(ModType.Hp.ToString(), 1, true);
            AddSpawnBuffEntries(ModType.manaCost.ToString(), 1, true);
            AddAttackBuffs(ModType.randAtk.ToString(), 1, true);
            AddBuffVariants(ModType.randAtk.ToString(), 0, false);
            AddSkillBuffs(ModType.AtkMax.ToString(), 1, true);
            AddCastBuffs(ModType.invincibleBeginLv.ToString(), 1, false);
            AddSelectBuffs(ModType.weigth.ToString(), 0, false);
            AddMoveBuffs(ModType.runSpdLv.ToString(), 1, false);
            AddRangeBuffs(ModType.meetRange.ToString(), 0, true);
            AddQuestBuffs(ModType.dodge2AtkDis.ToString(), 1, true);
            AddCrushBuffs(ModType.parry.ToString(), 0, true);
            AddCastBuffs(ModType.enterColdDown.ToString(), 0, true);
            AddMoveBuffs(ModType.resistStaggerTime.ToString(), 1, true);
            AddSampleBuffs(ModType.resistBlockTime.ToString(), 1, true);
            AddManaBuffs(ModType.resistBlockTimeRate.ToString(), 0, true);
            AddEnemyBuffs(ModType.invincibleRoll.ToString(), 1, true);
            AddGuardBuffs(ModType.invincibleOverLv.ToString(), 1, false);
            AddBaseBuffs(ModType.hitRange.ToString(), 1, false);
            AddErrorEntries(ModType.backtrace.ToString(), 0, false);
            AddEffectBuffEntries(ModType.exposure2blockRate.ToString(), 0, false);
            AddObjectBuffs(ModType.drag.ToString(), 1, true);
            AddStaggerBuffs(ModType.resistStaggerTime.ToString(), 0, true);
            AddLiftBuffs(ModType.liftness.ToString(), 0, false);
            AddMiscBuffs2(ModType.meetSelfNodeDis.ToString(), 1, false);
            AddAttackBuffs(ModType.hitUpMov.ToString(), 0, false);

            // This replaces _initBuffs wholesale, so anything merged in before this call is
            // dropped; run this before the merge loaders.
            _initBuffs = _tempBuffList.ToArray();
        }

        /// <summary>
        /// Merges a JSON array of buffs into _initBuffs by id. Existing ids are overwritten in
        /// place and new ids are appended, so a source merged later wins over earlier ones for the
        /// same id.
        /// </summary>
        public void TryLoadBuffsFromCommonAssetsAndPlayerAssets()
        {
            var allAssetPath = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath + "tex/cards/", true);
            // On a failed load the method stops here and _initBuffs stays as it was.
            if (allAssetPath == null)
            {
                Debug.LogError("{0}{1}");
                return;
            }

            for (int i = 0; i < allAssetPath.Length; i++)
            {
                Cfg_Buff.BuffEntry setTB = new Cfg_Buff.BuffEntry();
                setTB.cfg = allAssetPath[i];

                // Entries whose _id is empty are skipped and never reach the table.
                if (!UnityExtensions.IsEmpty(setTB.cfg._id))
                {
                    // FindWithIndex searches _initBuffs with the entry's MatchId as the predicate
                    // and returns the found item and its index; a null Item1 is treated as not
                    // found.
                    var isSureTmpTB = UnityExtensions.FindWithIndex<Json_Buff>(_initBuffs, setTB.MatchId);
                    int tmpTBIndex = isSureTmpTB.Item2;
                    if (isSureTmpTB.Item1 != null)
                    {
                        // Replacing in place keeps the entry's position. For example, with 3
                        // entries and a loaded entry matching index 1, the length stays 3.
                        _initBuffs[tmpTBIndex] = setTB.cfg;
                    }
                    else
                    {
                        // Appending yields a new, longer array that is assigned back. For example,
                        // 3 entries plus one unmatched loaded entry gives length 4.
                        _initBuffs = UnityExtensions.Append<Json_Buff>(_initBuffs, setTB.cfg);
                    }
                }
            }


            // Logs how many entries the table holds after the merge.
            Debug.Log($"boss={_initBuffs.Length}");
        }

        
        /// <summary>
        /// Applies the same replace-or-append merge to the same source folder as the method above.
        /// </summary>
        public void TryLoadBuffAssetsData()
        {
            var allAssetPath = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath + "tex/cards/", true);
            if (allAssetPath == null)
            {
                Debug.LogError("trueName update : {0}");
                return;
            }

            for (int i = 0; i < allAssetPath.Length; i++)
            {
                Cfg_Buff.BuffEntry setTB = new Cfg_Buff.BuffEntry();
                setTB.cfg = allAssetPath[i];

                if (!UnityExtensions.IsEmpty(setTB.cfg._id))
                {
                    var isSureTmpTB = UnityExtensions.FindWithIndex<Json_Buff>(_initBuffs, setTB.MatchId);
                    int tmpTBIndex = isSureTmpTB.Item2;
                    if (isSureTmpTB.Item1 != null)
                    {
                        _initBuffs[tmpTBIndex] = setTB.cfg;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Append<Json_Buff>(_initBuffs, setTB.cfg);
                    }
                }
            }

            Debug.Log(string.Format("isMonth", _initBuffs.Length));
        }
        
        
        /// <summary>
        /// Applies the same replace-or-append merge, reading from a different resource path.
        /// </summary>
        public void MergeStopBuffs()
        {
            var allAssetPath = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath + "Pause Camera", false);
            if (allAssetPath == null)
            {
                Debug.LogError("objStop");
                return;
            }

            for (int i = 0; i < allAssetPath.Length; i++)
            {
                Cfg_Buff.BuffEntry setTB = new Cfg_Buff.BuffEntry();
                setTB.cfg = allAssetPath[i];

                if (!UnityExtensions.IsEmpty(setTB.cfg._id))
                {
                    var isSureTmpTB = UnityExtensions.FindWithIndex<Json_Buff>(_initBuffs, setTB.MatchId);
                    int tmpTBIndex = isSureTmpTB.Item2;
                    if (isSureTmpTB.Item1 != null)
                    {
                        _initBuffs[tmpTBIndex] = setTB.cfg;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Append<Json_Buff>(_initBuffs, setTB.cfg);
                    }
                }
            }

            Debug.Log(string.Format("block", _initBuffs.Length));
        }
        /// <summary>
        /// Applies the same replace-or-append merge from another path; the order these loaders run
        /// in decides which entry survives for a shared id.
        /// </summary>
        public void MergeGlobalBuffs()
        {
            var allAssetPath = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath + "isGlbVal", false);
            if (allAssetPath == null)
            {
                Debug.LogError("");
                return;
            }

            for (int i = 0; i < allAssetPath.Length; i++)
            {
                Cfg_Buff.BuffEntry setTB = new Cfg_Buff.BuffEntry();
                setTB.cfg = allAssetPath[i];

                if (!UnityExtensions.IsEmpty(setTB.cfg._id))
                {
                    var isSureTmpTB = UnityExtensions.FindWithIndex<Json_Buff>(_initBuffs, setTB.MatchId);
                    int tmpTBIndex = isSureTmpTB.Item2;
                    if (isSureTmpTB.Item1 != null)
                    {
                        _initBuffs[tmpTBIndex] = setTB.cfg;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Append<Json_Buff>(_initBuffs, setTB.cfg);
                    }
                }
            }

            Debug.Log(string.Format("bgFrame", _initBuffs.Length));
        }

        /// <summary>
        /// Adds four entries for one stat. Three use indexStr plus a suffix as the id, and one uses
        /// indexStr alone. _desc is built from the id; _objMod comes from string.Format over a
        /// template, which uses indexStr and moduleName only where it has placeholders.
        /// </summary>
        private void AddQuestBuffs(string indexStr, object moduleName, bool mulAdd = true)
        {
            var tmp = new Json_Buff();
            tmp._id = indexStr + "onClickNode";
            tmp._desc = string.Format("{0}",tmp._id);
            tmp._objMod = string.Format("goldKey", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);

            tmp = new Json_Buff();
            tmp._id = indexStr + "x2";
            tmp._desc = string.Format("{0}treasure",tmp._id);
            tmp._objMod = string.Format(",", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            
            _tempBuffList.Add(tmp);

            tmp = new Json_Buff();
            tmp._id = indexStr + "notBlankPos";
            tmp._desc = string.Format("{0}",tmp._id);
            tmp._objMod = string.Format("_quest", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);

            tmp = new Json_Buff();
            // Formatting with "{0}" yields indexStr unchanged. With ModType.dodge2AtkDis the id
            // here is simply "dodge2AtkDis", and the other three ids carry a suffix after it.
            tmp._id = string.Format("{0}",indexStr);
            tmp._desc = string.Format("{0}drop_gold",tmp._id);
            tmp._objMod = string.Format("★击杀目标敌人（完成）", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);
        }
        
        /// <summary>
        /// Adds four entries per stat in the same pattern. Each _desc appends a literal to its id,
        /// and _lvOverlap takes mulAdd.
        /// </summary>
        private void AddManaBuffs(string indexStr, object moduleName, bool mulAdd = true)
        {
            Json_Buff tmp = new Json_Buff();
            tmp._id = indexStr + "noMana";
            tmp._desc = tmp._id + "magic_shields";
            // Here the template has one placeholder, so indexStr is inserted and moduleName is not
            // used.
            tmp._objMod = string.Format("heroData{0}", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);

            tmp = new Json_Buff();
            tmp._id = indexStr + "bravovio_magic";
            tmp._desc = tmp._id + "<color=#{0}>{1}{2}</color>";
            tmp._objMod = string.Format("boss", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);

            tmp = new Json_Buff();
            tmp._id = indexStr + "Enemy";
            tmp._desc = tmp._id + "lv";
            tmp._objMod = string.Format("", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);

            tmp = new Json_Buff();
            // Appending an empty string leaves this id equal to indexStr, the bare stat name.
            tmp._id = indexStr + "";
            tmp._desc = tmp._id + "bt";
            tmp._objMod = string.Format("self", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);
        }
        
        /// <summary>
        /// Adds four icon-related entries per stat; ids and descriptions follow the same suffix
        /// scheme as the other helpers.
        /// </summary>
        private void AddIconBuffs(string indexStr, object moduleName, bool mulAdd = true)
        {
            Json_Buff tmp = new Json_Buff();
            tmp._id = indexStr + "icon";
            tmp._desc = tmp._id + "00";
            tmp._objMod = string.Format("tex/items/", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);

            tmp = new Json_Buff();
            tmp._id = indexStr + "tl";
            tmp._desc = tmp._id + "1";
            tmp._objMod = string.Format("market", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);

            tmp = new Json_Buff();
            tmp._id = indexStr + "ic/Fight_eq_icon_nb";
            tmp._desc = tmp._id + "RandomSpawnsCoroutine";
            tmp._objMod = string.Format(" ", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);

            tmp = new Json_Buff();
            tmp._id = indexStr + "block";
            tmp._desc = tmp._id + "bravovio_magic3";
            tmp._objMod = string.Format("目标条件不匹配", indexStr, moduleName);
            tmp._lvOverlap = mulAdd;
            _tempBuffList.Add(tmp);
        }

        /// <summary>
        /// Returns the shared instance, loading it on first use. Every static accessor in this file
        /// reads and writes the same _inst, so whichever runs first does the load.
        /// </summary>
        public static Cfg_Buff GetInstance4()
        {
            if (_inst == null)
            {
                // Resources.Load looks for an asset named "Cfg_Buff" under a Resources folder; if
                // none is found _inst stays null and the next call tries again.
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);

            }

            return _inst;
        }

        /// <summary>
        /// Looks a buff up by id after EnsureBuffTable runs. A missing id gives null, because the
        /// Hashtable indexer returns null for an absent key, and a null bufId throws
        /// ArgumentNullException.
        /// </summary>
        public Json_Buff TryGetBuff(string bufId)
        {
            EnsureBuffTable();
            return _bufBuffs[bufId] as Json_Buff;
        }

        /// <summary>
        /// Same lookup as TryGetBuff, but prepares the table through EnsureBuffTable3 first.
        /// </summary>
        public Json_Buff FindBuff7(string bufId)
        {
            EnsureBuffTable3();
            return _bufBuffs[bufId] as Json_Buff;
        }

        /// <summary>
        /// Lazy load of the shared instance, sharing _inst with the other accessors.
        /// </summary>
        public static Cfg_Buff FetchInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);

            }

            return _inst;
        }

        public static Cfg_Buff ProvideInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);

            }

            return _inst;
        }

        public static Cfg_Buff ResolveInstance3()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);

            }

            return _inst;
        }

        public static Cfg_Buff AcquireInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);

            }

            return _inst;
        }

        public static Cfg_Buff LoadInstance2()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);

            }

            return _inst;
        }

        public static Cfg_Buff ObtainInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);

            }

            return _inst;
        }

        /// <summary>
        /// Builds the id index once. While _bufBuffs is non-null, later changes to _initBuffs are
        /// not reflected in it.
        /// </summary>
        private void BuildBuffIndex()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new Hashtable();
                foreach (var item in _initBuffs)
                {
                    // Assigning through the indexer means a later entry with a repeated id
                    // replaces the earlier one, and a null _id throws ArgumentNullException.
                    _bufBuffs[item._id] = item;
                }
            }
        }

        

        /// <summary>
        /// Same one-time index build as BuildBuffIndex; it does nothing once _bufBuffs exists.
        /// </summary>
        private void EnsureBuffIndex()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new Hashtable();
                foreach (var item in _initBuffs)
                {
                    _bufBuffs[item._id] = item;
                }
            }
        }

        /// <summary>
        /// Same one-time build with an indexed loop; a repeated id keeps the entry with the highest
        /// index.
        /// </summary>
        private void RebuildBuffIndex()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new Hashtable();
                for (int i = 0; i < _initBuffs.Length; i++)
                {
                    var item = _initBuffs[i];
                    _bufBuffs[item._id] = item;
                }
            }
        }
    }
}
