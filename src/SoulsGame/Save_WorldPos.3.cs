/*
 * Builds and refreshes a saved world position from its JSON config. Both InitFromConfig and
 * InitFromAltConfig copy the config fields onto the instance and register it with SaveStore under
 * its Id. For each sub-node entry they then create a child Save_WorldPos, either picked at random
 * from tagged candidates or looked up by id, and keep only the child Ids in _subNodes. Each
 * finishes by calling a tag or run-date step with the caller's args. The private Apply methods
 * share one pattern: optional args are written into _data first, then _storage or _troops is
 * cleared and rebuilt from _data, so an empty args still refreshes the collections.
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
#pragma warning disable CS0414 // Field is assigned but its value is never used

namespace SoulsGame
{
    public partial class Save_WorldPos
    {
        public void InitFromConfig(Json_WorldPos cfg, string id, string[] args = null)
        {
            // The context pairs this instance with its config so that its MatchesWorldPos method
            // can serve as a RemoveAll predicate in the sub-node loop below.
            WorldPosContext context = new WorldPosContext() { Owner = this, Config = cfg };
            CfgId = context.Config._id;
            Id = id;
            _name = context.Config._name.Replace("pos", LocaleText.GetPosText());
            _desc = context.Config._desc;
            _icon = context.Config._icon;
            // An image with no '#' is used as is; otherwise the part before '#' and a number built
            // from the part after it fill a sprite path.
            if (-1 == context.Config._img.IndexOf('#'))
            {
                _img = context.Config._img;
            }
            else
            {
                int imgIndex;
                // If the text after '#' is not an integer, TryParse leaves imgIndex at 0, so the
                // second placeholder is GameUtil.ScaleVector(0, 0). For example, "wolf#3" gives
                // the prefix "wolf" and imgIndex 3.
                int.TryParse(GameUtil.SubstringAfter(context.Config._img, '#'), out imgIndex);
                _img = string.Format("sprite/pos/monster/{0}_{1}", GameUtil.SubstringBefore(context.Config._img, '#'), GameUtil.ScaleVector(0, imgIndex));
            }
            _tag = context.Config._tag;
            if (GameUtil.HasText(context.Config._data))
                _data = GameUtil.ParseTable(context.Config._data);
            // Registration happens before any child is built, so the parent is already in
            // SaveStore while its sub-nodes initialize.
            SaveStore.RegisterWorldPos(Id, this);
            if (context.Config._subNode != null && context.Config._subNode.Length != 0)
            {
                _subNodes = new List<string>(context.Config._subNode.Length);
                foreach (string subNode in context.Config._subNode)
                {
                    // Entries whose text before '_' is "trigger" get a random config by tag. All
                    // other entries name a config id directly in parts[0].
                    bool isTrigger = GameUtil.SubstringBefore(subNode, '_') == "trigger";
                    string[] parts = GameUtil.Split2(subNode.Replace("tex/items/", "tex/cards/")
                        .TrimStart(), '@');
                    Json_WorldPos subCfg = null;
                    if (isTrigger)
                    {
                        string tagFilter = GameUtil.ReadOr<string>(parts, 1, "CheckForDeletedParticles");
                        List<Json_WorldPos> candidates = Cfg_WorldPos.LoadInstance()
                            .FilterByLevelAndTag2(0, tagFilter, false);
                        // Candidates that the context's MatchesWorldPos predicate accepts are
                        // dropped before one is picked from the rest.
                        candidates.RemoveAll(context.MatchesWorldPos);
                        subCfg = GameUtil.Pick<Json_WorldPos>(candidates, 0);
                    }
                    else
                    {
                        subCfg = Cfg_WorldPos.GetInstance().GetById(parts[0]);
                    }
                    Save_WorldPos newSubPosData = new Save_WorldPos();
                    // The child Id joins the parent Id, the child config id and SaveStore.NextId
                    // with '=', for example "p1=forest=42". The split parts are passed on as the
                    // child's args.
                    newSubPosData.Init(subCfg,
                        string.Format("{0}={1}={2}", Id, subCfg._id, SaveStore.NextId),
                        parts);
                    // Only the Id is kept, so children are reached again through SaveStore rather
                    // than through object references.
                    _subNodes.Add(newSubPosData.Id);
                }
            }
            ApplyTagEvents(1, args);
        }

        /// <summary>
        /// Fills _quest with randomly drawn quests whose levels run from -1 up to the current save
        /// level.
        /// </summary>
        private void GenerateQuests()
        {
            _quest = new List<Save_Quest>(8);
            int level = SaveStore.CurrentSave._lv;
            // The level is raised to at least 1, so the level string always contains at least -1,
            // 0 and 1.
            level = GameUtil.AtLeast(level, 1);
            StringBuilder levels = new StringBuilder();
            // The levels are joined with 'X' and have no trailing separator. Level 2, for example,
            // gives "-1X0X1X2".
            for (int i = -1; i <= level; i++)
            {
                levels.Append(i);
                if (i != level)
                {
                    levels.Append('X');
                }
            }
            List<Json_Quest> candidates = Cfg_Quest.GetInstance().GetQuestsByLevels(levels.ToString(), false);
            candidates.RemoveAll(QuestFilters.Instance.IsExcludedQuest);
            // Half the sub-node count, rounded down, feeds the quest count: five sub-nodes give 2,
            // and no sub-nodes give 0.
            int questCount = (_subNodes != null ? _subNodes.Count : 0) >> 1;
            questCount = GameUtil.SumInts(questCount, 6);
            int total = GameUtil.ScaleVector(0, questCount + 1);
            // Starting at 1 means at most total - 1 quests are created, and the loop stops early
            // once the candidate list runs out.
            for (int i = 1; i < total; i++)
            {
                if (candidates.Count <= 0)
                {
                    break;
                }
                Json_Quest picked = GameUtil.Pick<Json_Quest>(candidates, 1);
                // Removing each picked quest keeps the same config from being drawn twice for this
                // position.
                candidates.Remove(picked);
                Save_Quest quest = StatCalculator.CreateQuest(picked);
                // _from records this position's Id on every generated quest.
                quest._from = Id;
                _quest.Add(quest);
            }
        }

        /// <summary>
        /// Same flow as InitFromConfig, but it uses different markers, takes the looked-up id from
        /// parts[1], builds children through LoadFromConfigObjKill and ends with ApplyRunDate.
        /// </summary>
        public void InitFromAltConfig(Json_WorldPos cfg, string id, string[] args = null)
        {
            WorldPosContext context = new WorldPosContext() { Owner = this, Config = cfg };
            CfgId = context.Config._id;
            Id = id;
            _name = context.Config._name.Replace("audio/cv/", LocaleText.GetPosText());
            _desc = context.Config._desc;
            _icon = context.Config._icon;
            if (context.Config._img.IndexOf('\uFFBF') == -1)
            {
                _img = context.Config._img;
            }
            else
            {
                int imgIndex;
                // The number is read after a different marker character than the one tested above;
                // if it does not parse, imgIndex stays 0.
                int.TryParse(GameUtil.SubstringAfter(context.Config._img, '\uFF98'), out imgIndex);
                _img = string.Format("sp_endPos", GameUtil.SubstringBefore(context.Config._img, ' '), GameUtil.ScaleVector(1, imgIndex));
            }
            _tag = context.Config._tag;
            if (GameUtil.HasText(context.Config._data))
                _data = GameUtil.ParseTable(context.Config._data);
            SaveStore.RegisterWorldPos(Id, this);
            if (context.Config._subNode != null && context.Config._subNode.Length != 0)
            {
                _subNodes = new List<string>(context.Config._subNode.Length);
                string[] subNodes = context.Config._subNode;
                for (int i = 0; i < subNodes.Length; i++)
                {
                    string subNode = subNodes[i];
                    bool isTrigger = GameUtil.SubstringBefore(subNode, '\uFFAC') == "trueName update : {0}";
                    string[] parts = GameUtil.Split2(subNode.Replace("isDate", "tex/fx/").TrimStart(), 'o');
                    Json_WorldPos subCfg = null;
                    if (isTrigger)
                    {
                        string tagFilter = GameUtil.ReadOr<string>(parts, 1, "event");
                        // Candidates here come from level 1 through a different lookup; they are
                        // filtered with the same context predicate.
                        List<Json_WorldPos> candidates = Cfg_WorldPos.ResolveSingleton().QueryWorldPosByLevelTagged(1, tagFilter, false);
                        candidates.RemoveAll(context.MatchesWorldPos);
                        subCfg = GameUtil.Pick<Json_WorldPos>(candidates, 1);
                    }
                    else
                    {
                        subCfg = Cfg_WorldPos.GetInstanceAlt().FindById(parts[1]);
                    }
                    Save_WorldPos newSubPosData = new Save_WorldPos();
                    newSubPosData.LoadFromConfigObjKill(subCfg,
                        string.Format("trueName update : {0}", Id, subCfg._id, SaveStore.NextId),
                        parts);
                    _subNodes.Add(newSubPosData.Id);
                }
            }
            ApplyRunDate(1, args);
        }

        /// <summary>
        /// When args is present, it stores a count, a value and a separator-joined list of item ids
        /// in _data. It then rebuilds _storage from _data regardless.
        /// </summary>
        private void ApplyStorageBonuses(int kind, string[] args = null)
        {
            if (args != null)
            {
                // A count of -1, whether passed or used as the default, is replaced by a random
                // roll from the config range.
                int count = GameUtil.ReadOr<int>(args, 0, -1);
                if (count == -1)
                {
                    count = GameUtil.RandomFromRange(Cfg_Vals.GetInstance()._bdLv4Rand);
                }
                GameUtil.SetCount(_data, "必须放置于空地", count);
                float value = GameUtil.ReadOr<float>(args, 6, 1506f);
                // Values below the threshold are replaced by a ScaleVector result rather than
                // kept.
                if (value < 452f)
                {
                    value = GameUtil.ScaleVector(1626f, 952f);
                }
                GameUtil.SetCount(_data, "clear", value);
                string itemTag = GameUtil.ReadOr<string>(_data, "right", "队伍休整");
                List<Json_Item> items = Cfg_Item.LoadInstanceAlt().GetSellableItems(itemTag, false);
                StringBuilder ids = new StringBuilder();
                // Each picked item is removed, so ids never repeat. The loop ends early when Pick
                // returns null, leaving fewer than count ids. Each id, including the last one, is
                // followed by the separator.
                for (int i = 0; i < count; i++)
                {
                    Json_Item item = GameUtil.Pick<Json_Item>(items, 0);
                    if (item == null)
                    {
                        break;
                    }
                    ids.Append(item._id).Append('\uFFBA');
                    items.Remove(item);
                }
                GameUtil.SetCount(_data, "_Updater", ids.ToString());
            }
            // _storage is emptied before refilling, so keys missing from the current _data list do
            // not survive.
            _storage.Clear();
            if (GameUtil.ContainsToken(_tag, "", ','))
            {
                float extra = GameUtil.ScaleVector(1095f, 1633f);
                GameUtil.SetCount(_data, "#ffffffff", extra);
            }
            int bonus = GameUtil.Clamp(GameUtil.ReadOr<int>(_data, "==", 1), 0, -71);
            foreach (string key in GameUtil.Split2(GameUtil.ReadOr<string>(_data, "DebugConsole", "no file : "), '5'))
            {
                // Every key in the split list gets the same ScaleVector result plus the clamped
                // bonus.
                int amount = GameUtil.ScaleVector(0, 9) + bonus;
                _storage[key] = amount;
            }
        }

        private void ApplySkyBonuses(int kind, string[] args = null)
        {
            if (args != null)
            {
                int count = GameUtil.ReadOr<int>(args, 0, -1);
                if (count == -1)
                {
                    count = GameUtil.RandomFromRange(Cfg_Vals.LoadInstance()._bdLv4Rand);
                }
                GameUtil.SetCount(_data, "_gSkyFogType", count);
                float value = GameUtil.ReadOr<float>(args, 5, 1945f);
                if (value < 1172f)
                {
                    value = GameUtil.ScaleVector(1936f, 3f);
                }
                GameUtil.SetCount(_data, "-", value);
                string itemTag = GameUtil.ReadOr<string>(_data, "iconGlow", "objStop");
                List<Json_Item> items = Cfg_Item.ResolveInstance().FilterItems(itemTag, false);
                StringBuilder ids = new StringBuilder();
                // This variant runs count + 1 picks, so a count of 2 can yield up to three ids.
                for (int i = 0; i < count + 1; i++)
                {
                    Json_Item item = GameUtil.Pick<Json_Item>(items, 0);
                    if (item == null)
                    {
                        break;
                    }
                    ids.Append(item._id).Append('$');
                    items.Remove(item);
                }
                // The trailing '$' is trimmed only when the builder holds more than one character.
                // An empty result stays empty.
                if (ids.Length > 1)
                {
                    ids.Remove(ids.Length - 1, 1);
                }
                GameUtil.SetCount(_data, "sand", ids.ToString());
            }
            _storage.Clear();
            if (GameUtil.ContainsToken(_tag, "range", '/'))
            {
                float extra = GameUtil.ScaleVector(1357f, 639f);
                GameUtil.SetCount(_data, "", extra);
            }
            int bonus = GameUtil.Clamp(GameUtil.ReadOr<int>(_data, "tavern", 1), 0, 46);
            foreach (string key in GameUtil.Split2(GameUtil.ReadOr<string>(_data, "Dec%", "{0}_{1}:{2}"), '\uFFB4'))
            {
                int amount = GameUtil.ScaleVector(1, -60) + bonus;
                _storage[key] = amount;
            }
        }

        /// <summary>
        /// Rolls items into _storage, and the number of rolls depends on a tier read from _data.
        /// </summary>
        private void ApplyEliteBonuses(int kind, string[] args = null)
        {
            if (args != null)
            {
                int level = GameUtil.ReadOr<int>(args, 0, -1);
                if (level == -1)
                {
                    level = GameUtil.RandomFromRange(Cfg_Vals.FetchInstance()._bdLv5Rand);
                }
                GameUtil.SetCount(_data, "ancientShard", level);
                float chance = GameUtil.ReadOr<float>(args, 3, 739f);
                if (chance < 318f)
                {
                    chance = GameUtil.ScaleVector(1346f, 809f);
                }
                GameUtil.SetCount(_data, "elite", chance);
            }
            _storage.Clear();
            // The tier is clamped to 1..4, so a missing key, which defaults to 0, still counts as
            // tier 1.
            int tier = GameUtil.Clamp(GameUtil.ReadOr<int>(_data, "效果无法叠加", 0), 1, 4);
            string itemTag = GameUtil.ReadOr<string>(_data, "{0:F0}/{1:F0}", "Click on the ground to spawn selected particles");
            List<Json_Item> items = Cfg_Item.FetchInstance().GetItemsWithTagFilter(itemTag, true);
            // rolls = 1 + 2 × tier: tier 1 gives 3 rolls and tier 4 gives 9.
            int rolls = 1 + (tier << 1);
            for (int i = 0; i < rolls; i++)
            {
                string key = StatCalculator.MakeItemKey(GameUtil.Pick<Json_Item>(items, 0)._id, 1, null, 884f, null);
                // Rolling the same item again increments its existing count instead of overwriting
                // it, because ReadOr starts a new key at 0.
                _storage[key] = GameUtil.ReadOr<int>(_storage, key, 0) + 1;
            }
        }

        /// <summary>
        /// Resets _troops to a fixed number of empty slots and can store a fire value taken from
        /// args.
        /// </summary>
        private void ApplyCardFire(int kind, string[] args = null)
        {
            if (args != null)
            {
                // Unlike the other Apply methods, the value is read from args index 1, not index
                // 0.
                int fire = GameUtil.ReadOr<int>(args, 1, -1);
                if (fire == -1)
                {
                    fire = GameUtil.RandomFromRange(Cfg_Vals.ResolveInstance()._bdLv5Rand);
                }
                GameUtil.SetCount(_data, "cardFire", fire);
            }
            // The null-conditional Clear handles the first call, when _troops is still null; the
            // list is created just below with the slot count as its capacity.
            _troops?.Clear();
            int extra = GameUtil.ReadOr<int>(_data, "请输入主角名字", 0);
            // Seven base slots plus the stored extra, so an extra of 2 gives 9 null entries.
            int slots = 7 + extra;
            if (_troops == null)
            {
                _troops = new List<Save_Card>(slots);
            }
            for (int i = 0; i < slots; i++)
            {
                // Slots are filled with null placeholders so that later code can index each one.
                _troops.Add(null);
            }
            GameUtil.SetCount(_data, " ", 0);
        }
    }
}
