/*
 * Builds and serves the buff table held in _initBuffs. The builder methods clear _tempBuffList,
 * append generated Json_Buff entries for a series of ModType names, and then copy the list into
 * _initBuffs. The two loaders deserialize Json_Buff arrays from resources and merge them in by
 * _id. Lookups read _bufBuffs, a Hashtable keyed by _id. The Ensure methods shown build it from
 * _initBuffs only while it is null, so a table changed after the first lookup is not re-indexed by
 * them. Four static accessors share _inst and load the asset named after the class on demand.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Cfg_Buff : ScriptableObject, IPoolable
    {
        /// <summary>
        /// Merges the deserialized entries into _initBuffs. An entry whose _id matches an existing
        /// entry takes that entry's position; any other entry is appended. For example, a table [a,
        /// b] merged with a file [b', c] gives [a, b', c]. If the resource yields null, it logs an
        /// error and leaves the table untouched. _bufBuffs is not touched here.
        /// </summary>
        public void MergeExtraBuffs()
        {
            Json_Buff[] cfgs = ResourceLoader.Deserialize<Json_Buff[]>($"{ResourcePaths.BasePath}移除", false);

            if (cfgs == null)
            {
                Debug.LogError("elite");
                return;
            }

            foreach (var cfg in cfgs)
            {
                // Entries without an _id could not be matched or indexed, so they are dropped.
                if (UnityExtensions.IsEmpty(cfg._id))
                    continue;

                // Item1 is the matching entry and Item2 is its index. A null Item1 means no entry
                // has this _id.
                var react = _initBuffs.FindWithItemIndex(c =>
                        cfg._id.Equals(c._id));

                if (react.Item1 != null)
                {
                    _initBuffs[react.Item2] = cfg;
                }
                else
                {
                    // Add returns an array that is stored back. Later file entries are searched
                    // against this grown array, so a repeated _id in the same file replaces the
                    // copy appended earlier.
                    _initBuffs = _initBuffs.Add(cfg);
                }
            }
            Debug.Log(string.Format("path", _initBuffs.Length));
        }

        /// <summary>
        /// If Resources.Load finds no asset, _inst stays null and the next call to this accessor,
        /// or to the three others that share _inst, tries the load again.
        /// </summary>
        public static Cfg_Buff GetDefaultInstance()
        {
            if (_inst == null)
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            return _inst;
        }

        /// <summary>
        /// Rebuilds the table from scratch. The order of the calls is the order of the entries in
        /// _initBuffs. Each call passes the name that ModType.ToString gives for a value, a number
        /// as the object result, and a flag that becomes _lvOverlap, as AddBuffSet shows. Some
        /// names are passed to more than one helper, for example the value 88 and ModType.Hp. When
        /// the index is built, the later entry with a repeated _id replaces the earlier one in
        /// _bufBuffs.
        /// </summary>
        public void ResetBuffTable()
        {
            _tempBuffList.Clear();

            AddErrorEntries(ModType.manaCost.ToString(), 1, true);
            AddHealthBuffs(ModType.Hp.ToString(), 0, false);
            AddStatBuffs(ModType.Hp.ToString(), 0, true);
            AddAttackBuffs(ModType.atkMin.ToString(), 1, true);
            AddStatBuffs2(ModType.AtkMax.ToString(), 0, false);
            AddBuffVariants(ModType.randAtkM.ToString(), 1, false);
            AddManaBuffs(ModType.randAtk.ToString(), 0, false);
            AddMiscBuffs(((ModType)(88)).ToString(), 0, false);
            AddCardBuffs(((ModType)(-127)).ToString(), 0, true);
            AddResistBuffs(((ModType)(-62)).ToString(), 1, false);
            AddMiscBuffs2(((ModType)(-26)).ToString(), 0, true);
            AddStatBuffs2(((ModType)(-51)).ToString(), 1, false);
            AddDefenseBuffs(((ModType)(104)).ToString(), 0, false);
            AddSpeedBuffs(((ModType)(-11)).ToString(), 0, false);
            AddBaseBuffs(((ModType)(-94)).ToString(), 1, false);
            AddBaseBuffs(((ModType)(-40)).ToString(), 1, false);
            AddBuffSet(((ModType)(99)).ToString(), 0, true);
            AddRangeBuffs(((ModType)(-30)).ToString(), 0, true);
            AddStatBuffs(((ModType)(-30)).ToString(), 0, false);
            AddSpeedBuffs(((ModType)(-90)).ToString(), 0, true);
            AddPowerBuffs(ModType.randAtkM.ToString(), 1, true);
            AddPierceBuffs(ModType.armorPierce.ToString(), 0, false);
            AddUvOffsetBuffs(((ModType)(-17)).ToString(), 1, true);
            AddCrushBuffs(((ModType)(88)).ToString(), 1, false);
            AddMiscBuffs3(((ModType)(-115)).ToString(), 0, true);
            AddSpeedBuffs(((ModType)(64)).ToString(), 1, false);
            AddAttackBuffs(((ModType)(-94)).ToString(), 1, false);

            // ToArray copies the list, so clearing _tempBuffList in a later rebuild does not
            // change this array.
            _initBuffs = _tempBuffList.ToArray();
        }

        /// <summary>
        /// Same build pattern as ResetBuffTable, with a different sequence of helpers and names.
        /// Whichever builder runs last decides the contents of _initBuffs.
        /// </summary>
        public void ResetBuffTableAlt()
        {
            _tempBuffList.Clear();

            AddCastBuffs(ModType.Hp.ToString(), 1, true);
            AddRandomBuffs(ModType.randAtk.ToString(), 0, false);
            AddMoveBuffs(ModType.speed.ToString(), 0, false);
            AddSpawnBuffEntries(ModType.manaCost.ToString(), 1, true);
            AddRandomBuffs(ModType.atkMin.ToString(), 0, false);
            AddCardBuffs(ModType.randAtkM.ToString(), 0, false);
            AddCritBuffs(ModType.randAtk.ToString(), 0, true);
            AddCastBuffs(ModType.parry.ToString(), 0, false);
            AddResistBuffs(((ModType)(-68)).ToString(), 1, false);
            AddStatBuffs2(((ModType)(-13)).ToString(), 1, false);
            AddSpawnBuffEntries(((ModType)(-126)).ToString(), 0, false);
            AddMoveBuffs(((ModType)(-84)).ToString(), 0, true);
            AddMiscBuffs2(((ModType)(-11)).ToString(), 0, true);
            AddEffectBuffEntries(ModType.armor.ToString(), 0, true);
            AddCritBuffs(ModType.randAtkM.ToString(), 1, false);
            AddShieldBuffs(((ModType)(-111)).ToString(), 1, false);
            AddRegenBuffs(((ModType)(-116)).ToString(), 1, false);
            AddMiscBuffs2(((ModType)(-93)).ToString(), 1, false);
            AddCastBuffs(((ModType)(124)).ToString(), 0, true);
            AddCastBuffs(((ModType)(55)).ToString(), 0, false);
            AddStatBuffs(((ModType)(125)).ToString(), 1, false);
            AddBuffVariants2(((ModType)(121)).ToString(), 0, false);
            AddSampleBuffs(((ModType)(72)).ToString(), 1, false);
            AddStatBuffs(((ModType)(-3)).ToString(), 0, true);
            AddBaseBuffs(((ModType)(-120)).ToString(), 0, true);
            AddSelectBuffs(((ModType)(92)).ToString(), 0, true);
            AddHealthBuffs(((ModType)(-121)).ToString(), 0, false);

            _initBuffs = _tempBuffList.ToArray();
        }

        /// <summary>
        /// Shares _inst and the load-once behaviour with the other accessors, so all of them return
        /// the same object.
        /// </summary>
        public static Cfg_Buff GetCachedInstance()
        {
            if (_inst == null)
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            return _inst;
        }

        /// <summary>
        /// Builds the index only when none exists. The indexer assignment overwrites on a repeated
        /// _id instead of throwing, so the last entry with that id wins. A null _id would throw
        /// from Hashtable, which the builders and loaders avoid.
        /// </summary>
        void EnsureBuffIndex2()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new System.Collections.Hashtable(64);
                foreach (Json_Buff b in _initBuffs)
                {
                    _bufBuffs[b._id] = b;
                }
            }
        }

        /// <summary>
        /// Identical to EnsureBuffIndex2 except for the initial capacity, which is only a sizing
        /// hint. Whichever of the two runs first creates _bufBuffs, and the other then does
        /// nothing.
        /// </summary>
        void EnsureBuffIndexAlt()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new System.Collections.Hashtable(67);
                foreach (Json_Buff b in _initBuffs)
                {
                    _bufBuffs[b._id] = b;
                }
            }
        }

        /// <summary>
        /// Another full rebuild. It clears the scratch list, appends the generated entries in call
        /// order, and replaces _initBuffs with the result.
        /// </summary>
        public void BuildBaseStatBuffs()
        {
            _tempBuffList.Clear();

            AddPierceBuffs(ModType.manaCost.ToString(), 0, false);
            AddRangeBuffs(ModType.atkMin.ToString(), 0, false);
            AddPowerBuffs(ModType.Atk.ToString(), 0, true);
            AddCritBuffs(ModType.manaCost.ToString(), 1, true);
            AddMiscBuffs(ModType.atkMin.ToString(), 1, true);
            AddSpeedBuffs(ModType.Hp.ToString(), 1, false);
            AddPierceBuffs(ModType.Atk.ToString(), 0, true);
            AddCastBuffs(ModType.AtkMax.ToString(), 0, false);
            AddSkillBuffs(((ModType)61).ToString(), 0, false);
            AddQuestBuffs(((ModType)81).ToString(), 1, false);
            AddShieldBuffs(((ModType)65).ToString(), 0, false);
            AddRegenBuffs(((ModType)(-5)).ToString(), 0, false);
            AddSkillBuffs(((ModType)(-76)).ToString(), 0, false);
            AddSpeedBuffs(ModType.castAngle.ToString(), 1, false);
            AddBaseBuffs(((ModType)79).ToString(), 1, false);
            AddBuffVariants(ModType.buffResist.ToString(), 1, false);
            AddEnemyBuffs(((ModType)(-47)).ToString(), 0, false);
            AddSpeedBuffs(((ModType)(-127)).ToString(), 0, false);
            AddBuffSet(((ModType)(-123)).ToString(), 1, true);
            AddEffectBuffEntries(((ModType)118).ToString(), 0, true);
            AddSkillBuffs(((ModType)(-124)).ToString(), 1, false);
            AddMiscBuffs2(ModType.pierce.ToString(), 0, false);
            AddCrushBuffs(((ModType)(-25)).ToString(), 0, true);
            AddBuffVariants(((ModType)(-74)).ToString(), 1, false);
            AddStatBuffs2(((ModType)(-94)).ToString(), 1, true);
            AddSkillBuffs(((ModType)(-20)).ToString(), 1, false);
            AddUvOffsetBuffs(((ModType)(-87)).ToString(), 0, true);

            _initBuffs = _tempBuffList.ToArray();
        }

        /// <summary>
        /// Uses the same replace-or-append merge as MergeExtraBuffs, but reads another resource.
        /// When both loaders run, the one that runs later decides the entry for any shared _id.
        /// </summary>
        public void LoadFixedSkillBuffs()
        {
            var cfgs = ResourceLoader.Deserialize<Json_Buff[]>($"{ResourcePaths.BasePath}fixedSkillData", false);
            if (cfgs == null)
            {
                Debug.LogError("{0}/Saves/{1}/{2}");
                return;
            }

            foreach (var cfg in cfgs)
            {
                if (UnityExtensions.IsEmpty(cfg._id))
                    continue;

                var react = _initBuffs.FindWithItemIndex(c =>
                        cfg._id.Equals(c._id));

                if (react.Item1 != null)
                {
                    _initBuffs[react.Item2] = cfg;
                }
                else
                {
                    _initBuffs = _initBuffs.Add(cfg);
                }
            }
            // The table length is the only argument passed to the format.
            Debug.Log(string.Format("<size={0}><color=#{1}>{2}</color></size>", _initBuffs.Length));
        }

        /// <summary>
        /// Each lookup first prepares _bufBuffs and then reads it by id. The Hashtable indexer
        /// returns null for an unknown key, and the as cast also yields null for a value that is
        /// not a Json_Buff. A null cfgId makes the Hashtable indexer throw.
        /// </summary>
        public Json_Buff GetBuffById(string cfgId)
        {
            BuildBufferTable();
            return _bufBuffs[cfgId] as Json_Buff;
        }

        /// <summary>
        /// Same lookup, but EnsureBuffMap2 prepares the table.
        /// </summary>
        public Json_Buff FindBuffById(string cfgId)
        {
            EnsureBuffMap2();
            return _bufBuffs[cfgId] as Json_Buff;
        }

        /// <summary>
        /// Same lookup, prepared by EnsureBuffIndex2, which builds _bufBuffs only when it is still
        /// null.
        /// </summary>
        public Json_Buff LookupBuffById(string cfgId)
        {
            EnsureBuffIndex2();
            return _bufBuffs[cfgId] as Json_Buff;
        }

        /// <summary>
        /// GetBuff and QueryBuffById both prepare the table through BuildLookup and then read it
        /// the same way.
        /// </summary>
        public Json_Buff GetBuff(string cfgId)
        {
            BuildLookup();
            return _bufBuffs[cfgId] as Json_Buff;
        }

        public Json_Buff QueryBuffById(string cfgId)
        {
            BuildLookup();
            return _bufBuffs[cfgId] as Json_Buff;
        }

        public static Cfg_Buff GetLoadedInstance()
        {
            if (_inst == null)
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            return _inst;
        }

        /// <summary>
        /// Appends four entries to _tempBuffList. The first takes cfgId as its _id and each of the
        /// others adds a fixed suffix, so cfgId "Hp" gives "Hp" and, among others, "Hpicon" and
        /// "Hpboss". Each _desc is its _id plus a fixed text, each _objMod is formatted with cfgId
        /// and result, and every _lvOverlap is isAdd.
        /// </summary>
        void AddBuffSet(string cfgId, object result, bool isAdd = true)
        {
            // A new Json_Buff is created for each of the four entries, so each list slot holds a
            // separate object.
            Json_Buff cfg = new Json_Buff();
            // Concatenating with an empty string turns a null cfgId into an empty id instead of a
            // null one.
            cfg._id = cfgId + "";
            cfg._desc = cfg._id + "magic_flame";
            cfg._objMod = string.Format("+", cfgId, result);
            cfg._lvOverlap = isAdd;
            _tempBuffList.Add(cfg);

            cfg = new Json_Buff();
            cfg._id = $"{cfgId}请选择合适的目标";
            cfg._desc = cfg._id + "any";
            cfg._objMod = string.Format("SetSprite - Sprite not found in collection: ", cfgId, result);
            cfg._lvOverlap = isAdd;
            _tempBuffList.Add(cfg);

            cfg = new Json_Buff();
            cfg._id = $"{cfgId}icon";
            cfg._desc = cfg._id + "audio/snd/";
            cfg._objMod = string.Format("boss", cfgId, result);
            cfg._lvOverlap = isAdd;
            _tempBuffList.Add(cfg);

            cfg = new Json_Buff();
            cfg._id = $"{cfgId}boss";
            cfg._desc = cfg._id + "ui_dungeonCamp_defOption";
            cfg._objMod = string.Format("langRegion", cfgId, result);
            cfg._lvOverlap = isAdd;
            _tempBuffList.Add(cfg);
        }

        /// <summary>
        /// Same shared lazy load as the other three accessors.
        /// </summary>
        public static Cfg_Buff GetSharedInstance()
        {
            if (_inst == null)
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            return _inst;
        }
    }
}
