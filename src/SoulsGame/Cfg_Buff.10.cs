/*
 * Holds the buff configuration table: Json_Buff entries in _initBuffs, a lazily built Hashtable in
 * _bufBuffs that maps each _id to its entry, and one shared instance loaded from Resources.
 * Entries come either from RebuildFromStats, which runs the generator methods into _tempBuffList
 * and copies the result, or from the reload methods. Those read a JSON array and merge it into
 * _initBuffs by id, replacing matches and appending new ids. Each lookup method builds its map on
 * first use, so generation and merging need to run before the first lookup.
 */
using System.Collections;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame
{
	public partial class Cfg_Buff : ScriptableObject, IPoolable
	{

		/// <summary>
		/// Built once, while _bufBuffs is null. The reload and rebuild methods here leave it as it
		/// is, so lookups see _initBuffs as it stood at first use. The Hashtable indexer throws on
		/// a null _id, and for a repeated id the later entry wins.
		/// </summary>
		private void EnsureBuffMap()
			{
				if(_bufBuffs == null)
				{
					_bufBuffs = new Hashtable();
					// _initBuffs and each of its entries must be non-null when the map is first
					// built, or this loop throws.
					for(int i = 0; i < _initBuffs.Length; ++i)
					{
						Json_Buff buff = _initBuffs[i];
						// The key is the _id at build time, so changing an entry's _id afterwards
						// does not move it in the map.
						_bufBuffs[buff._id] = buff;
					}
				}
			}

		/// <summary>
		/// Merges a JSON array into _initBuffs by _id: a matching entry is replaced whole, not
		/// field by field, and an unknown id is appended. A null load logs an error and leaves
		/// _initBuffs unchanged.
		/// </summary>
		public void ReloadDescriptions()
		{
			Json_Buff[] healths = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath +"desc", false);
			if(healths == null)
			{
				Debug.LogError("heal");
				return;
			}

			for(int i = 0; i < healths.Length; ++i)
			{
				Json_Buff temp = healths[i];
				if(!UnityExtensions.IsEmpty(temp._id))
				{
					// A non-null Item1 counts as a match, and Item2 is then used as its index. If
					// the file repeats an id, the first copy is merged and the second then
					// replaces it, so the last copy wins.
					var found = UnityExtensions.FindWithIndex(_initBuffs, t => t._id == temp._id);
					if(found.Item1 != null)
					{
						_initBuffs[found.Item2] = temp;
					}
					else
					{
						// Push's return value becomes _initBuffs, so later ids from the same file
						// are matched against the grown array.
						_initBuffs = UnityExtensions.Push(_initBuffs, temp);
					}
				}
			}
			Debug.Log(string.Format("", _initBuffs.Length));
		}

		public void ReloadMismatchedTypes()
		{
			// Same merge as ReloadDescriptions, from another file and with true as LoadJson's
			// second argument.
			Json_Buff[] cfgBox = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath + "不符合的物品类型", true);
			if(cfgBox == null)
			{
				Debug.LogError("");
				return;
			}

			for(int i = 0; i < cfgBox.Length; ++i)
			{
				Json_Buff change = cfgBox[i];
				// Entries whose _id UnityExtensions.IsEmpty accepts are skipped, neither replacing
				// nor appending.
				if(!UnityExtensions.IsEmpty(change._id))
				{
					var found = UnityExtensions.FindWithIndex(_initBuffs, t => t._id == change._id);
					if(found.Item1 != null)
					{
						_initBuffs[found.Item2] = change;
					}
					else
					{
						_initBuffs = UnityExtensions.Push(_initBuffs, change);
					}
				}
			}
			Debug.Log(string.Format("_desc", _initBuffs.Length));
		}
		
		/// <summary>
		/// Same one-time build as EnsureBuffMap.
		/// </summary>
		private void EnsureBuffMap2()
        {
            if (_bufBuffs == null)
            {
                _bufBuffs = new Hashtable();
                for (int i = 0; i < _initBuffs.Length; ++i)
                {
                    Json_Buff buff = _initBuffs[i];
                    _bufBuffs[buff._id] = buff;
                }
            }
        }

        /// <summary>
        /// Shares _inst with Inst, so every accessor returns the same cached asset.
        /// </summary>
        public static Cfg_Buff LoadInstance3()
        {
            if (_inst == null)
            {
                // typeof(Cfg_Buff).Name is "Cfg_Buff" without the namespace, so the asset must
                // carry that name under a Resources folder. If none is found, Resources.Load
                // returns null, _inst stays null, and the next call tries again.
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);
            }
            return _inst;
        }

        public static Cfg_Buff FetchInstance2()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff).Name);
            }
            return _inst;
        }

        /// <summary>
        /// The as-cast yields null for an unknown id, and a null id throws.
        /// </summary>
        public Json_Buff GetBuff3(string id)
        {
            EnsureBuffMap2();
            return _bufBuffs[id] as Json_Buff;
        }

        /// <summary>
        /// A third copy of the same lazy load into _inst.
        /// </summary>
        public static Cfg_Buff ResolveInstance()
        {
            if (_inst == null)
            {
                _inst = Resources.Load<Cfg_Buff>(typeof(Cfg_Buff)
                    .Name);
            }

            return _inst;
        }

        /// <summary>
        /// Appends four entries to _tempBuffList, each id being the stat name plus a suffix. Each
        /// _desc is that id plus a further suffix, and all four get the same _lvOverlap. With
        /// ("Shield", 0), the second entry's _objMod is "Shield/0".
        /// </summary>
        void AddBuffEntries(string name, object desc, bool needOverlap = true)
        {
            Json_Buff newCfg = new Json_Buff();
            newCfg._id = name + "_name";
            newCfg._desc = newCfg._id + "[";
            newCfg._objMod = string.Format("tex/cards/", name, desc);
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);

            newCfg = new Json_Buff();
            newCfg._id = name + "[";
            newCfg._desc = newCfg._id + "#FFFFDBFF";
            newCfg._objMod = $"{name}/{desc}";
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);

            newCfg = new Json_Buff();
            newCfg._id = name + "<size={0}><color=#{1}>{2}</color></size>";
            newCfg._desc = newCfg._id + "rand";
            newCfg._objMod = string.Format("Need to rebuild font.", name, desc);
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);


            newCfg = new Json_Buff();
            newCfg._id = name + "kill";
            newCfg._desc = newCfg._id + "_h";
            newCfg._objMod = string.Format("ready", name, desc);
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);
        }

        /// <summary>
        /// A copy of the lazy map build that only adds a starting capacity.
        /// </summary>
        private void EnsureBuffMap3()
        {
            if (_bufBuffs == null)
            {
                // 124 is only the starting capacity; the table grows past it.
                _bufBuffs = new Hashtable(124);
                for (int i = 0; i < _initBuffs.Length; ++i)
                {
                    Json_Buff buff = _initBuffs[i];
                    _bufBuffs[buff._id] = buff;
                }
            }
        }

        /// <summary>
        /// The as-cast yields null when the id is absent.
        /// </summary>
        public Json_Buff FindBuff(string id)
        {
            EnsureLookupBuilt();
            return _bufBuffs[id] as Json_Buff;
        }

        /// <summary>
        /// Rebuilds the whole list from code. Generator order sets the entry order in _initBuffs,
        /// and entries merged in by the reload methods are discarded.
        /// </summary>
        public void RebuildFromStats()
        {
            // 初始化
            _tempBuffList.Clear();

            // ModType.ToString() gives the enum member name, so ModType.Hp becomes the id prefix
            // "Hp".
            AddHpBuffs(ModType.Hp.ToString(), 1, false);
            // Several prefixes in this list reach more than one generator: Hp twice, and AtkMagic
            // and ManaCost in consecutive pairs. Ids stay distinct only if those generators use
            // different suffixes; a repeated id is kept twice in _initBuffs, and the later entry
            // wins when the map is built.
            AddSampleBuffs(ModType.AtkMagic.ToString(), 0, false);
            AddBaseBuffs(ModType.AtkMagic.ToString(), 0, true);
            AddEffectBuffEntries(ModType.ManaCost.ToString(), 0, false);
            AddObjectBuffs(ModType.ManaCost.ToString(), 0, false);
            AddHealthBuffs(ModType.Hp.ToString(), 1, false);
            AddRandomBuffs(ModType.RandAtkMagic.ToString(), 1, true);
            AddSkillBuffs(ModType.SkillDamage.ToString(), 0, true);
            AddEffectBuffEntries(ModType.AimError.ToString(), 0, false);
            AddMiscBuffs2(ModType.ExtraAction.ToString(), 0, true);
            AddStatBuffs(ModType.DefBonus.ToString(), 0, true);
            AddCrushBuffs(ModType.Crush.ToString(), 0, true);
            AddMiscBuffs2(ModType.AtkDecay.ToString(), 1, false);
            // AddBuffEntries is one of the generators shown: the 0 lands in its second entry's
            // _objMod, and false goes into all four _lvOverlap flags.
            AddBuffEntries(ModType.Shield.ToString(), 0, false);
            AddRandomBuffs(ModType.Thorns.ToString(), 1, false);
            AddActionBuffs(ModType.ActionCount.ToString(), 0, false);
            AddMiscBuffs(ModType.Dodge.ToString(), 0, true);
            AddQuestBuffs(ModType.QuestReward.ToString(), 1, false);
            AddResistBuffs(ModType.ResistCrush.ToString(), 1, true);
            AddUvOffsetBuffs(ModType.Reflect.ToString(), 1, false);
            AddCardBuffs(ModType.CardDraw.ToString(), 1, false);
            AddMiscBuffs3(ModType.Regen.ToString(), 1, true);
            AddUvOffsetBuffs(ModType.Armor.ToString(), 1, false);
            AddManaBuffs(ModType.DrainHp.ToString(), 1, true);
            AddMiscBuffs(ModType.Poison.ToString(), 1, true);
            AddEliteBuffs(ModType.Elite.ToString(), 1, false);
            // ModType.None still yields the prefix "None", so its entries are added like any
            // other.
            AddBuffVariants(ModType.None.ToString(), 1, true);

            // Replaces _initBuffs with a new array taken from the list. Later changes to
            // _tempBuffList don't reach it.
            _initBuffs = _tempBuffList.ToArray();
        }

        /// <summary>
        /// Adds four entries per call, built like AddBuffEntries but with their own suffixes; two
        /// calls with the same name give the same four ids.
        /// </summary>
        private void AddLevelBuffs(string name, object desc, bool needOverlap = true)
        {
            Json_Buff newCfg = new Json_Buff();
            newCfg._id = name + "/cards";
            newCfg._desc = newCfg._id + "Need to rebuild sprite collection.";
            newCfg._objMod = string.Format("objKill", name, desc);
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);

            newCfg = new Json_Buff();
            newCfg._id = name + "_gSkyFogDensity";
            newCfg._desc = newCfg._id + "bt";
            newCfg._objMod = string.Format("wall abyss", name, desc);
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);

            newCfg = new Json_Buff();
            newCfg._id = name + "lv1";
            newCfg._desc = newCfg._id + "audio/bgm/";
            newCfg._objMod = string.Format("lv", name, desc);
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);

            newCfg = new Json_Buff();
            newCfg._id = name + "_quest";
            newCfg._desc = newCfg._id + "/quest";
            // With ("Hp", 1) this gives "kill/cards/Hp/1".
            newCfg._objMod = $"kill/cards/{name}/{desc}";
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);
        }

        /// <summary>
        /// Follows the same four-entry pattern. Dodge and Poison both pass through here in
        /// RebuildFromStats, and their different prefixes keep the ids apart.
        /// </summary>
        private void AddMiscBuffs(string name, object desc, bool needOverlap = true)
        {
            Json_Buff temp = new Json_Buff();
            temp._id = name + "不符合的物品类型";
            temp._desc = temp._id + "bravovio_powerups2";
            temp._objMod = string.Format("]", name, desc);
            temp._lvOverlap = needOverlap;
            _tempBuffList.Add(temp);

            temp = new Json_Buff();
            temp._id = name + "boss";
            temp._desc = temp._id + "trueName update : {0}";
            temp._objMod = string.Format("再次行动", name, desc);
            temp._lvOverlap = needOverlap;
            _tempBuffList.Add(temp);

            temp = new Json_Buff();
            temp._id = name + "rand";
            temp._desc = temp._id + "";
            temp._objMod = string.Format("wall", name, desc);
            temp._lvOverlap = needOverlap;
            _tempBuffList.Add(temp);

            temp = new Json_Buff();
            temp._id = name + "showTip";
            temp._desc = temp._id + "handCardsCount";
            temp._objMod = string.Format(" is not ", name, desc);
            temp._lvOverlap = needOverlap;
            _tempBuffList.Add(temp);
        }

        /// <summary>
        /// The first entry formats name and desc into _objMod the same way as the last.
        /// </summary>
        void AddAlertBuffs(string name, object desc, bool needOverlap = true)
        {
            Json_Buff newCfg = new Json_Buff();
            newCfg._id = name + "aiAlert";
            newCfg._desc = newCfg._id + "select";
            newCfg._objMod = string.Format("{0}_{1}", name, desc);
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);

            newCfg = new Json_Buff();
            newCfg._id = name + "";
            newCfg._desc = newCfg._id + "wall";
            newCfg._objMod = string.Format("goblin", name, desc);
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);

            newCfg = new Json_Buff();
            newCfg._id = name + "";
            newCfg._desc = newCfg._id + "1001";
            newCfg._objMod = string.Format("abyss", name, desc);
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);

            newCfg = new Json_Buff();
            newCfg._id = name + "/";
            newCfg._desc = newCfg._id + "range";
            // With ("Hp", 1) this gives "Hp_1".
            newCfg._objMod = string.Format("{0}_{1}", name, desc);
            newCfg._lvOverlap = needOverlap;
            _tempBuffList.Add(newCfg);
        }

        public void ReloadRelics()
        {
            Json_Buff[] relics = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath + "\r", false);
            // A null result logs an error and returns before anything in _initBuffs changes.
            if(relics == null)
            {
                Debug.LogError("relic");
                return;
            }

            // Every entry from the file takes part, starting at index 0, and the merge rules match
            // ReloadBuffs.
            for(int i = 0; i < relics.Length; ++i)
            {
                Json_Buff temp = relics[i];
                if(!UnityExtensions.IsEmpty(temp._id))
                {
                    // Each iteration declares its own temp, so the lambda compares against this
                    // iteration's id.
                    var found = UnityExtensions.FindWithIndex(_initBuffs, t => t._id == temp._id);
                    if(found.Item1 != null)
                    {
                        _initBuffs[found.Item2] = temp;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Push(_initBuffs, temp);
                    }
                }
            }
            Debug.Log(string.Format("player", _initBuffs.Length));
        }

        /// <summary>
        /// Same merge as the other reload methods; when it runs after RebuildFromStats, its entries
        /// last only until the next rebuild.
        /// </summary>
        public void ReloadCardTypes()
        {
            // The true passed here differs from the false used by ReloadBuffs and ReloadRelics.
            Json_Buff[] cfgBox = ResourceLoader.LoadJson<Json_Buff[]>(ResourcePaths.BasePath + "abyss", true);
            if(cfgBox == null)
            {
                Debug.LogError("playCardType");
                return;
            }

            for(int i = 0; i < cfgBox.Length; ++i)
            {
                Json_Buff change = cfgBox[i];
                if(!UnityExtensions.IsEmpty(change._id))
                {
                    var found = UnityExtensions.FindWithIndex(_initBuffs, t => t._id == change._id);
                    if(found.Item1 != null)
                    {
                        _initBuffs[found.Item2] = change;
                    }
                    else
                    {
                        _initBuffs = UnityExtensions.Push(_initBuffs, change);
                    }
                }
            }
            Debug.Log(string.Format("_name", _initBuffs.Length));
        }
    }
}
