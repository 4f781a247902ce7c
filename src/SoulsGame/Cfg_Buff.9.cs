/*
 * Builds and keeps the buff configuration stored in the Cfg_Buff asset. The configuration is an
 * array of Json_Buff entries in _initBuffs, plus a Hashtable in _bufBuffs that maps each entry's
 * _id to the entry. The two Rebuild methods clear the shared _tempBuffList, call a run of Add
 * helpers that append generated entries for one stat name each, and then replace _initBuffs with
 * the list. The three Load methods read a Json_Buff array from a resource path and merge it into
 * _initBuffs by _id. Lookups first make sure the table exists, then index it by id.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SoulsGame
{
    public partial class Cfg_Buff : ScriptableObject, IPoolable
    {
        /// <summary>
        /// Merges the loaded entries into _initBuffs. An entry whose _id already exists replaces
        /// the old one in the same slot, and a new _id is appended at the end. For example, with
        /// _initBuffs holding ids A and B and a file holding B' and C, the result is A, B', C.
        /// </summary>
        public void LoadTownBuffs()
        {
            var partCfgs = ResourceLoader.LoadAsset<Json_Buff[]>(ResourcePaths.BasePath + "pfb/fx/", false);
            // When nothing loads, an error is logged and _initBuffs stays exactly as it was.
            if (partCfgs == null) { Debug.LogError("start_town"); return; }

            var initBuffs2 = partCfgs;
            for (int i = 0; i < initBuffs2.Length; i++)
            {
                var cfg = initBuffs2[i];
                // Entries with an empty _id are skipped, so they never enter _initBuffs or the id
                // table.
                if (!UnityExtensions.IsEmpty(cfg._id))
                {
                    // Item1 is the matching entry, or null when there is none, and Item2 is its
                    // index. The search runs over the current array, so a repeated id later in the
                    // same file replaces the entry that an earlier line of the file just added.
                    var findCfgIndex = UnityExtensions.FindWithIndex(_initBuffs, (Json_Buff p) => p._id == cfg._id);
                    var findCfg = findCfgIndex.Item1;
                    var index = findCfgIndex.Item2;
                    if (null != findCfg)
                    {
                        _initBuffs[index] = cfg;
                    }
                    else
                    {
                        // The result of Add is assigned back to _initBuffs because Add returns the
                        // array to use from now on.
                        _initBuffs = UnityExtensions.Add(_initBuffs, cfg);
                    }
                }
            }

            Debug.Log(string.Format("d", _initBuffs.Length));
        }

        /// <summary>
        /// Appends four entries for one stat name. Each entry's _id is the stat name plus a fixed
        /// suffix, its _desc is that id plus another suffix, and its _objMod is a format string
        /// filled with the stat name and the value. For example, banditCloak "Def" and
        /// componentBroken 0 give the first entry the _objMod "Def 被替换为 0".
        /// </summary>
        private void AddBaseBuffs(string banditCloak, object componentBroken, bool isImportant = true)
        {
            // A new instance is made for each entry because the list stores references. Reusing
            // one object would leave four list slots pointing at the same last-written entry.
            var json = new Json_Buff();
            json._id = banditCloak + "taunt";
            json._desc = json._id + "bt";
            json._objMod = string.Format("{0} 被替换为 {1}", banditCloak, componentBroken);
            // isImportant is copied unchanged into _lvOverlap on all four entries.
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);

            json = new Json_Buff();
            json._id = banditCloak + "◈";
            json._desc = json._id + "tex/items/";
            json._objMod = string.Format("tn", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);

            json = new Json_Buff();
            json._id = banditCloak + "#FFFFDBFF";
            json._desc = json._id + "";
            json._objMod = string.Format("\"\nYou may need to increase the preloaded object count for this prefab?", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);

            json = new Json_Buff();
            json._id = banditCloak + "guide";
            json._desc = json._id + "icon";
            json._objMod = string.Format("ProductCustomB", banditCloak, componentBroken);

            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);
        }

        private void EnsureBuffTable()
        {
            // The table is built only while it is null. After that, changes to _initBuffs do not
            // reach it through this method, and _initBuffs must already be set before the first
            // build.
            if (null == _bufBuffs)
            {
                _bufBuffs = new Hashtable(78);
                foreach (var initBuff in _initBuffs)
                    _bufBuffs[initBuff._id] = initBuff;
            }
        }

        public Json_Buff GetBuff(string id)
        {
            EnsureBuffIndexHashed();
            // Gives null for an id that is not in the table, because the Hashtable indexer returns
            // null for a missing key. A null id throws, as Hashtable does not accept null keys.
            return _bufBuffs[id] as Json_Buff;
        }

        /// <summary>
        /// Uses the same merge-by-_id rules as LoadTownBuffs, but reads from a different resource
        /// path.
        /// </summary>
        public void LoadSpawnBuffs()
        {
            var partCfgs = ResourceLoader.LoadAsset<Json_Buff[]>(ResourcePaths.BasePath + " of ", false);
            if (partCfgs == null) { Debug.LogError("Stop Random Spawns"); return; }

            var initBuffs2 = partCfgs;
            for (int i = 0; i < initBuffs2.Length; i++)
            {
                var cfg = initBuffs2[i];
                if (!UnityExtensions.IsEmpty(cfg._id))
                {
                    var findCfgIndex = UnityExtensions.FindWithIndex(_initBuffs, (Json_Buff p) => p._id == cfg._id);
                    var findCfg = findCfgIndex.Item1;
                    var index = findCfgIndex.Item2;
                    if (null != findCfg)
                    {
                        _initBuffs[index] = cfg;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Add(_initBuffs, cfg);
                    }
                }
            }

            Debug.Log(string.Format("trade", _initBuffs.Length));
        }

        /// <summary>
        /// Appends four generated entries for one stat name, following the same pattern as
        /// AddBaseBuffs with different id suffixes and format strings.
        /// </summary>
        private void AddEnemyBuffs(string banditCloak, object componentBroken, bool isImportant = true)
        {
            var json = new Json_Buff();
            json._id = banditCloak + "any";
            json._desc = json._id + "no saveFile : ";
            json._objMod = string.Format("runDate", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);

            json = new Json_Buff();
            json._id = banditCloak + "aimEnemy";
            json._desc = json._id + "dungeon";
            json._objMod = string.Format("\n", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);

            json = new Json_Buff();
            json._id = banditCloak + "XObjLit";
            json._desc = json._id + "langRegion";
            json._objMod = string.Format("state A start", banditCloak, componentBroken);

            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);

            json = new Json_Buff();
            json._id = banditCloak + "Ⅵ";
            json._desc = json._id + "";
            json._objMod = string.Format("vip", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);
        }

        /// <summary>
        /// Appends four generated entries for one stat name, with the same layout and the same use
        /// of isImportant as the other Add helpers.
        /// </summary>
        private void AddBoss2(string banditCloak, object componentBroken, bool isImportant = true)
        {
            var json = new Json_Buff();
            json._id = banditCloak + "classMelee";
            json._desc = json._id + "cardBg";
            json._objMod = string.Format("zzz", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);
            json = new Json_Buff();
            json._id = banditCloak + "Skim";
            json._desc = json._id + "Fire rate:";
            json._objMod = string.Format("·", banditCloak, componentBroken);

            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);

            json = new Json_Buff();
            json._id = banditCloak + "caster";
            json._desc = json._id + "unit1";
            json._objMod = string.Format("目标通路被障碍所阻挡", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);


            json = new Json_Buff();
            json._id = banditCloak + "警告";
            json._desc = json._id + "soulPurple";
            json._objMod = string.Format("Button", banditCloak, componentBroken);

            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);
        }

        public static Cfg_Buff Inst
        {
            get
            {
                // The asset is loaded from Resources under the type's name on first access and
                // cached in _inst. If no asset loads, _inst stays null, so the load is tried again
                // on every later access.
                if (_inst == null)
                    _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);
                return _inst;
            }
        }

        /// <summary>
        /// Works like EnsureBuffTable, but sizes the Hashtable to the current number of entries. It
        /// also fills the table only while _bufBuffs is null.
        /// </summary>
        private void RebuildBuffTable()
        {
            if (null == _bufBuffs)
            {
                _bufBuffs = new Hashtable(_initBuffs.Length);
                foreach (var initBuff in _initBuffs)
                    _bufBuffs[initBuff._id] = initBuff;
            }
        }

        /// <summary>
        /// Appends four generated entries for one stat name, built the same way as in the other Add
        /// helpers.
        /// </summary>
        private void AddSelectBuffs(string banditCloak, object componentBroken, bool isImportant = true)
        {
            var json = new Json_Buff();
            json._id = banditCloak + "";
            json._desc = json._id + "clear";
            json._objMod = string.Format("isPlayer", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);

            json = new Json_Buff();
            json._id = banditCloak + "objHint";
            json._desc = json._id + "";
            json._objMod = string.Format("left", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);

            json = new Json_Buff();
            json._id = banditCloak + "select";
            json._desc = json._id + "ui_questHint_killElite";
            json._objMod = string.Format("ParticleEffectsLibrary-ParticleEffectPrefabs: Not all arrays match length, double check counts.", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);

            json = new Json_Buff();
            json._id = banditCloak + "trade";
            json._desc = json._id + "keep";
            json._objMod = string.Format("objHitEnd", banditCloak, componentBroken);
            json._lvOverlap = isImportant;
            _tempBuffList.Add(json);
        }

        /// <summary>
        /// Uses the same merge-by-_id rules as the other Load methods, here for the extra buff
        /// resource.
        /// </summary>
        public void LoadExtraBuffs()
        {
            var partCfgs = ResourceLoader.LoadAsset<Json_Buff[]>(ResourcePaths.BasePath + "num", false);
            if (partCfgs == null) { Debug.LogError("msg"); return; }

            var initBuffs2 = partCfgs;
            for (int i = 0; i < initBuffs2.Length; i++)
            {
                var cfg = initBuffs2[i];
                if (!UnityExtensions.IsEmpty(cfg._id))
                {
                    var findCfgIndex = UnityExtensions.FindWithIndex(_initBuffs, (Json_Buff p) => p._id == cfg._id);
                    var findCfg = findCfgIndex.Item1;
                    var index = findCfgIndex.Item2;
                    if (null != findCfg)
                    {
                        _initBuffs[index] = cfg;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Add(_initBuffs, cfg);
                    }
                }
            }

            Debug.Log(string.Format("==", _initBuffs.Length));
        }

        /// <summary>
        /// Replaces _initBuffs entirely with generated entries, so anything merged earlier by the
        /// Load methods is dropped. _bufBuffs is not touched here.
        /// </summary>
        public void RebuildStatBuffs()
        {
            // _tempBuffList is shared by every Add helper. Without this Clear, entries from an
            // earlier rebuild would carry over into the new array.
            _tempBuffList.Clear();

            AddObjectBuffs(ModType.Hp.ToString(), 1, true);
            // A stat name can be passed to more than one helper, as atkMin is here and on the next
            // line. Every call appends its own entries in call order. If two calls produce the
            // same _id, both stay in _initBuffs, and the table builders keep the later one.
            AddSelectBuffs(ModType.atkMin.ToString(), 1, isImportant: false);
            AddAttackBuffs(ModType.atkMin.ToString(), 1, true);
            AddCardBuffs(ModType.AtkMagic.ToString(), 0, isImportant: false);
            AddAttackBuffs(ModType.AtkMagic.ToString(), 1, isImportant: false);
            AddStatBuffs2(ModType.manaCost.ToString(), 1, isImportant: true);
            AddSpeedBuffs(ModType.speed.ToString(), 0, isImportant: false);
            AddDefenseBuffs(ModType.Def.ToString(), 0, isImportant: true);
            AddMiscBuffs(ModType.CritRate.ToString(), 1, isImportant: true);
            AddStatBuffs(ModType.randAtk.ToString(), 0, isImportant: false);
            AddCritBuffs(ModType.CritDmg.ToString(), 1, isImportant: true);
            AddMiscBuffs3(ModType.MoveSpeed.ToString(), 0, isImportant: false);
            AddQuestBuffs(ModType.ResistFire.ToString(), 1, isImportant: false);
            AddResistBuffs(ModType.ResistIce.ToString(), 1, isImportant: false);
            AddElementBuffs(ModType.ResistPoison.ToString(), 1, isImportant: true);
            AddRegenBuffs(ModType.HpRegen.ToString(), 0, isImportant: false);
            AddStaminaBuffs(ModType.ManaRegen.ToString(), 0, isImportant: false);
            AddGuardBuffs(ModType.Stamina.ToString(), 1, isImportant: false);
            AddAttackBuffs(ModType.speed.ToString(), 0, isImportant: false);
            AddBaseBuffs(ModType.atkDecay.ToString(), 1, isImportant: false);
            AddSelectBuffs(ModType.Def.ToString(), 0, isImportant: true);
            AddSpeedBuffs(ModType.manaCost.ToString(), 0, isImportant: false);
            AddCrushBuffs(ModType.resistCrush.ToString(), 1, isImportant: false);
            AddBlockBuffs(ModType.Block.ToString(), 1, isImportant: false);
            AddManaBuffs(ModType.parry.ToString(), 0, isImportant: false);
            AddBoss2(ModType.Dodge.ToString(), 1, isImportant: true);
            AddCritBuffs(ModType.LifeSteal.ToString(), 0, isImportant: false);
            // ToArray copies the list into a new array, so clearing _tempBuffList later does not
            // change _initBuffs.
            _initBuffs = _tempBuffList.ToArray();
        }

        /// <summary>
        /// Follows the same lookup pattern as GetBuff, but uses its own ensure step before indexing
        /// _bufBuffs by id.
        /// </summary>
        public Json_Buff FindBuff3(string id)
        {
            EnsureBuffIndex2();
            return _bufBuffs[id] as Json_Buff;
        }

        /// <summary>
        /// Also returns null when the id is missing or the stored value is not a Json_Buff, because
        /// it uses the as cast.
        /// </summary>
        public Json_Buff TryFindBuff(string id)
        {
            EnsureBuffTableIndexed();
            return _bufBuffs[id] as Json_Buff;
        }


        /// <summary>
        /// Follows the same clear, append, then copy sequence as RebuildStatBuffs, with a different
        /// set of helpers and stat names.
        /// </summary>
        public void RebuildCastBuffs()
        {
            _tempBuffList.Clear();
            AddCostBuffs(ModType.manaCost.ToString(), 1, isImportant: true);
            AddCritBuffs(ModType.manaCost.ToString(), 0, isImportant: true);
            AddQuestBuffs(ModType.AtkMagic.ToString(), 1, isImportant: false);
            AddQuestBuffs(ModType.Hp.ToString(), 0, isImportant: true);
            AddRandomBuffs(ModType.randAtk.ToString(), 0, isImportant: false);
            AddMagicBuffs(ModType.AtkMagic.ToString(), 1, isImportant: false);
            AddMiscBuffs3(ModType.Hp.ToString(), 0, isImportant: true);
            // CritDmg reaches AddObjectBuffs here and again further down with a different
            // isImportant. Both calls append their entries, so both sets end up in _initBuffs.
            AddObjectBuffs(ModType.CritDmg.ToString(), 0, isImportant: true);
            AddRangeBuffs(ModType.AtkRange.ToString(), 1, isImportant: true);
            AddStaminaBuffs(ModType.AtkSpeed.ToString(), 1, isImportant: false);
            AddMiscBuffs(ModType.CastSpeed.ToString(), 0, isImportant: true);
            AddSpawnBuffEntries(ModType.Cooldown.ToString(), 0, isImportant: true);
            AddCardBuffs(ModType.Armor.ToString(), 0, isImportant: false);
            AddElementBuffs(ModType.Poise.ToString(), 1, isImportant: true);
            AddDefenseBuffs(ModType.Knockback.ToString(), 1, isImportant: true);
            AddSampleBuffs(ModType.castAngle.ToString(), 1, isImportant: false);
            AddObjectBuffs(ModType.CritDmg.ToString(), 0, isImportant: false);
            AddMagicBuffs(ModType.Thorns.ToString(), 0, isImportant: true);
            AddManaBuffs(ModType.reflect.ToString(), 1, isImportant: false);
            AddMiscBuffs2(ModType.GoldGain.ToString(), 0, isImportant: true);
            AddRangeBuffs(ModType.ExpGain.ToString(), 0, isImportant: false);
            AddMagicBuffs(ModType.DropRate.ToString(), 0, isImportant: false);
            AddSpawnBuffEntries(ModType.Block.ToString(), 0, isImportant: true);
            AddAttackBuffs(ModType.Stagger.ToString(), 0, isImportant: true);
            AddBaseBuffs(ModType.buffLv.ToString(), 0, isImportant: true);
            AddRangeBuffs(ModType.SoulGain.ToString(), 0, isImportant: false);
            AddRegenBuffs(ModType.Luck.ToString(), 0, isImportant: true);
            // The finished list replaces any stat entries or loaded entries that _initBuffs held
            // before this rebuild.
            _initBuffs = _tempBuffList.ToArray();
        }
    }
}
