/*
 * Builds and maintains the buff table held by the Cfg_Buff asset. ResetCfgByJsClient and
 * BuildAltInitBuffs clear the shared _tempBuffList, append batches of Json_Buff entries through
 * builder helpers such as Add_Buff, Add_Buff2 and AddErrorEntries, and then copy the list into
 * _initBuffs. ResetCfg, ResetCfg2 and MergeStateBuffs load a Json_Buff array from a resource path
 * and merge it into _initBuffs by _id, replacing matches in place and appending the rest. The map
 * builders turn _initBuffs into the _bufBuffs hashtable keyed by _id, but only while _bufBuffs is
 * null, so merges made after that are not seen through the map. The static accessors lazily load
 * one asset into the shared _inst field.
 */
using System.Collections;
using UnityEngine;
namespace SoulsGame
{
    /// <summary>
    ///  buff 配置
    /// Tip: 生成 cfg buff 时，在Assets/Resources/Cfg目录下创建Cfg_Buff持久化文件，然后复制其中buff的json生成脚本
    /// </summary>
    public partial class Cfg_Buff : ScriptableObject, IPoolable
    {
        /// <summary>
        /// The order of the calls below fixes the order of entries in _initBuffs. The list is
        /// cleared first so a repeated call does not keep entries from an earlier build. Add_Buff
        /// runs twice with ModType.Atk (tplId 0, then 1). Its ids do not depend on tplId, so the
        /// array holds both sets, while a hashtable built from it keeps only the second.
        /// </summary>
        public void ResetCfgByJsClient()
        {
            _tempBuffList.Clear();

            AddQuestBuffs(ModType.Hp.ToString(), 0, true);
            AddRandomBuffs(ModType.randAtk.ToString(), 1, true);
            Add_Buff(ModType.Atk.ToString(), 0);
            AddSkillBuffs(ModType.speed.ToString(), 1, true);

            AddManaBuffs(ModType.AtkMax.ToString(), 0, false);
            Add_Buff(ModType.Atk.ToString(), 1);

            AddMiscBuffs2(ModType.Hp.ToString(), 0, false);
            AddStatBuffs2("-71", 1, false);

            AddDefenseBuffs("-72", 0, true);
            AddCardBuffs("54", 0, true);
            AddObjectBuffs("84", 0, true);
            AddStatBuffs2("-82", 0, true);

            AddMiscBuffs2(ModType.randAtk.ToString(), 0, false);
            AddBaseBuffs("90", 1, false);
            AddMiscBuffs2("59", 1, false);
            AddMoveBuffs("-76", 1, true);
            AddSelectBuffs("-30", 1, true);

            AddAuraBuffs("114", 0, false);
            AddRandomBuffs("-96", 0, false);
            AddShieldBuffs("-12", 0, false);
            AddSpawnBuffEntries("-110", 1, true);
            AddDefenseBuffs("72", 0, false);
            AddAuraBuffs("85", 1, false);
            AddMiscBuffs("63", 1, false);
            AddTrapBuffs("41", 0, true);
            AddRandomBuffs("-56", 0, false);
            AddDefenseBuffs("-79", 0, true);

            // ToArray copies the list, so later clears of _tempBuffList leave _initBuffs as it is.
            _initBuffs = _tempBuffList.ToArray();
        }

        /// <summary>
        /// Appends four entries for one name. Each _id is name plus a fixed suffix, and each _desc
        /// is that _id plus another suffix, so tplId reaches only _objMod through string.Format.
        /// The first two entries both get name + "" as _id, so in an id map the second one replaces
        /// the first.
        /// </summary>
        void Add_Buff(string name, object tplId, bool bOverLap = true)
        {
            Json_Buff bf = new Json_Buff();
            bf._id = name + "";
            bf._desc = bf._id + "pfb/env/";
            bf._objMod = string.Format("objHint", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);

            bf = new Json_Buff();
            bf._id = name + "";
            bf._desc = bf._id + "skipOnce";
            bf._objMod = string.Format("bravovio_powerups", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);

            bf = new Json_Buff();
            bf._id = name + "tn"; 
            bf._desc = bf._id + "0_{0}{1}";
            bf._objMod = ""; 
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);

            bf = new Json_Buff();
            bf._id = name + "{0:F0}/{1:F0}";
            bf._desc = bf._id + "sand";
            bf._objMod = string.Format("_r", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);
        }

        /// <summary>
        /// Loads the Cfg_Buff asset from a Resources folder by its class name and caches it in
        /// _inst. The other three accessors share that field, so whichever runs first does the
        /// load. If Resources.Load finds nothing it returns null, the cache stays empty, and the
        /// next call tries again.
        /// </summary>
        public static Cfg_Buff Instance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            }

            return _inst;
        }

        /// <summary>
        /// Same lazy load as Instance on the same _inst field. All four accessors return the same
        /// object.
        /// </summary>
        public static Cfg_Buff SharedInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            }

            return _inst;
        }

        public static Cfg_Buff CurrentInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            }

            return _inst;
        }

        public static Cfg_Buff SharedInstanceAlt()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(nameof(Cfg_Buff));
            }

            return _inst;
        }

        /// <summary>
        /// Builds the id map only when _bufBuffs is null. Once built it is not refreshed here, so
        /// entries merged into _initBuffs later stay invisible until _bufBuffs is null again.
        /// Hashtable assignment overwrites, so when ids repeat the later array entry wins. 128 is
        /// an initial capacity, not a limit.
        /// </summary>
        void InitBuffMapFromArray()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new Hashtable(128);
                foreach (Json_Buff buff in _initBuffs)
                {
                    _bufBuffs[buff._id] = buff;
                }
            }
        }

        /// <summary>
        /// Appends four entries in the same shape as Add_Buff, but with distinct suffixes, numbered
        /// 0 to 3 in the comments. For one name the four ids therefore do not collide.
        /// </summary>
        void Add_Buff2(string name, object tplId, bool bOverLap = true)
        {
            Json_Buff bf = new Json_Buff();
            bf._id = name + "openLock"; // 0
            bf._desc = bf._id + "{0}{1}";
            bf._objMod = string.Format("drop_rare", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);


            bf = new Json_Buff();
            bf._id = name + "item update : {0}"; // 1
            bf._desc = bf._id + "supply";
            bf._objMod = string.Format("?", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);


            bf = new Json_Buff();
            bf._id = name + "】移除吗？";  // 2
            bf._desc = bf._id + "unit1";
            bf._objMod = string.Format("★护卫目标到达房间出口", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);


            bf = new Json_Buff();
            bf._id = name + "caster";// 3
            bf._desc = bf._id + "10";
            bf._objMod = string.Format("audio/bgm/", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);
        }

        /// <summary>
        /// An alternate full rebuild of _initBuffs from another set of builders. Like
        /// ResetCfgByJsClient, it clears _tempBuffList first and replaces _initBuffs wholesale,
        /// which drops any entries merged in earlier.
        /// </summary>
        public void BuildAltInitBuffs()
        {
            _tempBuffList.Clear();


            AddHeroBuffs(ModType.Hp.ToString(), 0, false);
            AddObjectBuffs(ModType.speed.ToString(), 1, false);
            AddStatBuffs2(ModType.atkMin.ToString(), 0, false);

            AddCardBuffs(ModType.Atk.ToString(), 1, true);
            // These three Add_Buff2 calls use different names, so they add twelve entries, and no
            // two of them share an id, because the id depends on the name.
            Add_Buff2(ModType.randAtkM.ToString(), 1, false);
            Add_Buff2(ModType.atkMin.ToString(), 1);
            Add_Buff2(ModType.Atk.ToString(), 1);

            AddRoomBuffs("-51", 0, false);
            AddEnemyBuffs(ModType.resistCrushM.ToString(), 0, true);
            AddItemBuffs("-1", 0, true);
            AddCastBuffs("-48", 1, false);
            AddEffectBuffEntries("-102", 0, false);
            AddCardBuffs("60", 0, false);
            AddDropBuffs("-108", 0, false);
            AddQuestBuffs(ModType.flyCol.ToString(), 1, false);
            AddSampleBuffs("111", 1, false);
            AddErrorEntries("-92", 0, false);
            AddAuraBuffs("113", 1, false);
            AddErrorEntries("51", 0, false);
            AddHeroBuffs("76", 1, false);
            AddSampleBuffs("68", 0, false);
            AddMiscBuffs2("-4", 0, true);
            AddObjectBuffs("-11", 1, false);
            AddMiscBuffs3("91", 0, true);
            AddDropBuffs("-51", 0, true);
            AddLockBuffs(ModType.atkMin.ToString(), 1, false);
            AddEnemyBuffs("-108", 1, false);
            _initBuffs = _tempBuffList.ToArray();
        }
        /// <summary>
        /// Same one-time build as InitBuffMapFromArray.
        /// </summary>
        void EnsureLookupBuilt()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new Hashtable(128);
                foreach (Json_Buff buff in _initBuffs)
                {
                    _bufBuffs[buff._id] = buff;
                }
            }
        }
        void InitBuffMapFromArray2()
        {
            if (_bufBuffs == null)
            {
                // Same build with an initial capacity of 127. Capacity affects only growth, not
                // which entries are kept.
                _bufBuffs = new Hashtable(127);
                foreach (Json_Buff buff in _initBuffs)
                {
                    _bufBuffs[buff._id] = buff;
                }
            }
        }
        /// <summary>
        /// The Hashtable indexer yields null for a missing key, and the as cast keeps it null, so
        /// an unknown id returns null. A null id makes the indexer throw ArgumentNullException.
        /// </summary>
        public Json_Buff FindBuff2(string id)
        {
            EnsureBuffIndex2();
            return _bufBuffs[id] as Json_Buff;
        }
        /// <summary>
        /// Merges entries loaded from ResourcePaths.BasePath into _initBuffs by _id. An entry whose
        /// id is already present replaces it at the same index, and a new id is appended. For
        /// example, current ids [A, B] with loaded ids [B, C] give [A, loaded B, C]. A null load
        /// logs an error and leaves _initBuffs unchanged. _bufBuffs is not rebuilt here.
        /// </summary>
        public void ResetCfg()
        {
            var buffs = ResourceLoader.LoadAsset<Json_Buff[]>(ResourcePaths.BasePath + "", false);
            if (buffs == null)
            {
                Debug.LogError("_name");
                return;
            }

            foreach (Json_Buff b in buffs)
            {
                Json_Buff srvb = b;

                // Entries whose _id IsEmpty rejects are skipped, so they neither overwrite nor get
                // appended.
                if (!UnityExtensions.IsEmpty(srvb._id))
                {
                    // Find returns the matching entry and its index as a pair. The index is used
                    // only when an entry was found.
                    var bufData = UnityExtensions.Find(_initBuffs, it => it._id == srvb._id);
                    Json_Buff local = bufData.Item1;
                    int ind = bufData.Item2;
                    if (local != null)
                    {
                        _initBuffs[ind] = srvb;
                    }
                    else
                    {
                        // The result of Add is assigned back to _initBuffs, so later iterations of
                        // the loop search the grown array.
                        _initBuffs = UnityExtensions.Add(_initBuffs, srvb);
                    }

                }
            }


            // Logs the entry count after the merge.
            Debug.Log(string.Format("gold", _initBuffs.Length));
        }
        /// <summary>
        /// Same merge as ResetCfg, with a different path suffix.
        /// </summary>
        public void ResetCfg2()
        {
            var buffs = ResourceLoader.LoadAsset<Json_Buff[]>(ResourcePaths.BasePath + "Ui_CardDesc.removeCard", false);
            if (buffs == null)
            {
                Debug.LogError("roomBorder");
                return;
            }

            foreach (Json_Buff b in buffs)
            {
                Json_Buff srvb = b;

                if (!UnityExtensions.IsEmpty(srvb._id))
                {
                    var bufData = UnityExtensions.Find(_initBuffs, it => it._id == srvb._id);
                    Json_Buff local = bufData.Item1;
                    int ind = bufData.Item2;
                    if (local != null)
                    {
                        _initBuffs[ind] = srvb;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Add(_initBuffs, srvb);
                    }

                }
            }


            Debug.Log(string.Format("playCardType", _initBuffs.Length));
        }
        /// <summary>
        /// Same merge again. It differs from ResetCfg only in its path suffix and in passing true
        /// as LoadAsset's second argument.
        /// </summary>
        public void MergeStateBuffs()
        {
            var buffs = ResourceLoader.LoadAsset<Json_Buff[]>(ResourcePaths.BasePath + "state B start", true);
            if (buffs == null)
            {
                Debug.LogError("magic_cleave");
                return;
            }

            foreach (Json_Buff b in buffs)
            {
                Json_Buff srvb = b;

                if (!UnityExtensions.IsEmpty(srvb._id))
                {
                    var bufData = UnityExtensions.Find(_initBuffs, it => it._id == srvb._id);
                    Json_Buff local = bufData.Item1;
                    int ind = bufData.Item2;
                    if (local != null)
                    {
                        _initBuffs[ind] = srvb;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Add(_initBuffs, srvb);
                    }

                }
            }
            Debug.Log(string.Format("pfb/gridMisc/", _initBuffs.Length));
        }

        /// <summary>
        /// Same four-entry pattern as Add_Buff2, with its own suffixes. tplId again feeds only
        /// string.Format for _objMod.
        /// </summary>
        void AddErrorEntries(string name, object tplId, bool bOverLap = true)
        {
            Json_Buff bf = new Json_Buff();
            bf._id = name + "no room id: "; // 0
            bf._desc = bf._id + "name";
            bf._objMod = string.Format("selfAiAwake", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);


            bf = new Json_Buff();
            bf._id = name + "hero"; // 1
            bf._desc = bf._id + "json无法解析 ";
            bf._objMod = string.Format("guideEnd", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);


            bf = new Json_Buff();
            bf._id = name + "该角色无法装备"; // 2
            bf._desc = bf._id + "trade";
            bf._objMod = string.Format(" ", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);


            bf = new Json_Buff();
            bf._id = name + "bravovio_emojis2";// 3
            bf._desc = bf._id + "Unknown";
            bf._objMod = string.Format("no buff id: ", name, tplId);
            bf._lvOverlap = bOverLap;
            _tempBuffList.Add(bf);

        }
    }

}
