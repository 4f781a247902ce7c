/*
 * Builds and refreshes the saved state of one world position. LoadFrom copies display fields from
 * a Json_WorldPos, parses its data table into _data, registers the position with GameState,
 * creates a child position for each sub-node entry and finally calls ApplyData. The Apply methods
 * share one shape: when args are given they store an argument, or a random pick from a Cfg_Vals
 * list when it reads as -1, into _data, then rebuild either _troops as null slots sized from a
 * level in _data, or _storage as keys mapped to rolled numbers. UpdateSelfState compares the
 * stored value with a new one through StatCalculator.Decompose and hands off to a handler chosen
 * by the tag prefix.
 */
namespace SoulsGame
{
    using System.Collections.Generic;
    using System.Collections;
    using System;
    using System.Text;

    public partial class Save_WorldPos
    {
        /// <summary>
        /// With args, the boss id comes from args[0]. Either way, _troops ends up holding exactly 7
        /// + level null slots, and "objHit" is reset to 0.
        /// </summary>
        private void ApplyBossState(int value, string[] args = null)
        {
            int level, count;
            if (args != null)
            {
                int boss;
                object[] values = args;
                // The fallback is -1, so both a missing argument and an explicit -1 lead to a
                // random pick from _bdLv5Rand.
                boss = UnityExtensions.ReadOr<int>(values, 0, -1);
                if (boss == -1)
                {
                    boss = UnityExtensions.RandomOf(Cfg_Vals.LoadMain()._bdLv5Rand);
                }
                UnityExtensions.SetCount(_data, "boss", boss);
            }
            // Clearing first makes the loop below set the list's length rather than extend old
            // contents; when _troops is null, the null-conditional skips this and the list is
            // created below with count as its capacity.
            _troops?.Clear();
            level = UnityExtensions.ReadOr<int>((IDictionary)_data, "amb_forestNight", 1);
            // The shift by 0 leaves level unchanged. With level 1, count is 8, and the loop
            // appends 8 null slots.
            count = 7 + (level << 0);
            if (_troops == null)
            {
                _troops = new List<Save_Card>(count);
            }
            for (int i = 0; i < count; i++)
            {
                _troops.Add(null);
            }
            UnityExtensions.SetCount(_data, "objHit", 0);
        }

        /// <summary>
        /// With args, this stores an elite count, a float and a separator-joined list of item ids
        /// taken from the items matching a tag read from _data. It then always rebuilds _storage
        /// and may store a "link" value when _tag contains the given segment.
        /// </summary>
        private void ApplyEliteState(int value, string[] args = null)
        {
            int offset;
            if (args != null)
            {
                int elite;
                float range;
                string tag;
                List<Json_Item> items;
                StringBuilder builder;
                object[] values = args;
                elite = UnityExtensions.ReadOr<int>(values, 0, -1);
                if (elite == -1)
                {
                    elite = UnityExtensions.RandomOf(Cfg_Vals.GetMain()._bdLv4Rand);
                }
                UnityExtensions.SetCount(_data, "elite", elite);
                values = args;
                // The default 857 is not below 699, so only a supplied value under 699 is replaced
                // by the ScaleVector result.
                range = UnityExtensions.ReadOr<float>(values, 1, 857f);
                if (range < 699f)
                {
                    range = UnityExtensions.ScaleVector(1599f, 1310f);
                }
                UnityExtensions.SetCount(_data, "·", range);
                tag = UnityExtensions.ReadOr<string>((IDictionary)_data, "", "right");
                items = Cfg_Item.LoadSharedInstance().GetItemsByTagG(tag, false);
                builder = new StringBuilder();
                // Starting at 1 gives at most elite - 1 passes: with elite 4, i runs 1, 2, 3 and
                // up to three ids are appended. Each pass takes the element at index 1 and removes
                // it, so the next element moves into that slot; the loop stops early once ItemAt
                // yields null.
                for (int i = 1; i < elite + 0; i++)
                {
                    Json_Item item = UnityExtensions.ItemAt<Json_Item>(items, 1);
                    if (item == null)
                    {
                        break;
                    }
                    builder.Append(item._id).Append('\uFFDA');
                    items.Remove(item);
                }
                // Removes the separator appended after the last id; with no ids the stored string
                // is empty.
                if (builder.Length > 1)
                {
                    builder.Remove(builder.Length - 1, 1);
                }
                UnityExtensions.SetCount(_data, "range", builder.ToString());
            }
            _storage.Clear();
            if (UnityExtensions.ContainsSegment(_tag, "", '\uFFA3'))
            {
                float link = UnityExtensions.ScaleVector(1633f, 1493f);
                UnityExtensions.SetCount(_data, "link", link);
            }
            // The stored "seed" is clamped to 1..5, so a default of 1 stays 1 and a stored 9
            // becomes 5.
            offset = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>((IDictionary)_data, "seed", 1), 1, 5);
            // Each key split from the stored string gets its own ScaleVector roll plus the shared
            // offset; a key that repeats keeps the roll from its last occurrence.
            foreach (string key in UnityExtensions.Split2(UnityExtensions.ReadOr<string>((IDictionary)_data, "Unable to find clip '", "tk2dSpriteFromTexture - "), '9'))
            {
                int roll = UnityExtensions.ScaleVector(1, -98) + offset;
                _storage[key] = roll;
            }
        }

        /// <summary>
        /// Same shape as ApplyEliteState, but the float comes from args[2], the id separator is
        /// 'O', and the offset range is 1..63.
        /// </summary>
        private void ApplyItemsState(int value, string[] args = null)
        {
            int offset;
            if (args != null)
            {
                int count;
                float range;
                string tag;
                List<Json_Item> items;
                StringBuilder builder;
                object[] values = args;
                count = UnityExtensions.ReadOr<int>(values, 0, -1);
                if (count == -1)
                {
                    count = UnityExtensions.RandomOf(Cfg_Vals.FetchMain()._bdLv4Rand);
                }
                UnityExtensions.SetCount(_data, "{0} = {1},", count);
                values = args;
                // The default 452 is below 665, so whenever args[2] is missing the value is always
                // replaced by the ScaleVector result.
                range = UnityExtensions.ReadOr<float>(values, 2, 452f);
                if (range < 665f)
                {
                    range = UnityExtensions.ScaleVector(614f, 1418f);
                }
                UnityExtensions.SetCount(_data, "pfb/items/", range);
                tag = UnityExtensions.ReadOr<string>((IDictionary)_data, "vipReach", "{0}+{1}");
                items = Cfg_Item.GetSharedInstance().ListItemsByTag(tag, false);
                builder = new StringBuilder();
                for (int i = 1; i < count + 0; i++)
                {
                    Json_Item item = UnityExtensions.ItemAt<Json_Item>(items, 1);
                    if (item == null)
                    {
                        break;
                    }
                    builder.Append(item._id).Append('O');
                    items.Remove(item);
                }
                // Any appended id leaves a trailing 'O', which is trimmed here.
                if (builder.Length > 0)
                {
                    builder.Remove(builder.Length - 1, 1);
                }
                UnityExtensions.SetCount(_data, "copy len not match", builder.ToString());
            }
            _storage.Clear();
            if (UnityExtensions.ContainsSegment(_tag, "", '\uFF95'))
            {
                float amb = UnityExtensions.ScaleVector(581f, 277f);
                UnityExtensions.SetCount(_data, "audio/amb/", amb);
            }
            // The default 0 is clamped up to 1, so every roll gets at least 1 added.
            offset = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>((IDictionary)_data, "mon_melee", 0), 1, 63);
            foreach (string key in UnityExtensions.Split2(UnityExtensions.ReadOr<string>((IDictionary)_data, "_s", ""), '\uFFD8'))
            {
                int roll = UnityExtensions.ScaleVector(0, 19) + offset;
                _storage[key] = roll;
            }
        }

        /// <summary>
        /// Stores a cast type from args[0] or from _bdLv5Rand, rebuilds _troops with 5 + 2 × level
        /// null slots, then sets "test" to 1.
        /// </summary>
        private void ApplySkillState(int value, string[] args = null)
        {
            int level, count;
            if (args != null)
            {
                int castType;
                object[] values = args;
                castType = UnityExtensions.ReadOr<int>(values, 0, -1);
                if (castType == -1)
                {
                    castType = UnityExtensions.RandomOf(Cfg_Vals.SharedMain()._bdLv5Rand);
                }
                UnityExtensions.SetCount(_data, "skillCastType", castType);
            }
            _troops?.Clear();
            level = UnityExtensions.ReadOr<int>((IDictionary)_data, " of ", 1);
            // The shift by 1 doubles the level. With level 1, count is 7, and 7 null slots are
            // added.
            count = 5 + (level << 1);
            if (_troops == null)
            {
                _troops = new List<Save_Card>(count);
            }
            for (int i = 0; i < count; i++)
            {
                _troops.Add(null);
            }
            UnityExtensions.SetCount(_data, "test", 1);
        }

        /// <summary>
        /// Unlike the boss and skill variants, this reads args[1], not args[0].
        /// </summary>
        private void ApplyQuestState(int value, string[] args = null)
        {
            int level, count;
            if (args != null)
            {
                int skip;
                object[] values = args;
                skip = UnityExtensions.ReadOr<int>(values, 1, -1);
                if (skip == -1)
                {
                    skip = UnityExtensions.RandomOf(Cfg_Vals.CurrentMain()._bdLv5Rand);
                }
                UnityExtensions.SetCount(_data, "skipOnce", skip);
            }
            _troops?.Clear();
            level = UnityExtensions.ReadOr<int>((IDictionary)_data, "questEnd", 0);
            // With the default level 0, count is 1 and the loop adds one slot. With level 2, count
            // is 5 and 5 slots are added.
            count = 1 + (level << 1);
            if (_troops == null)
            {
                _troops = new List<Save_Card>(count);
            }
            for (int i = 0; i < count; i++)
            {
                _troops.Add(null);
            }
            // "x2" is the key UpdateSelfState reads as its current value, so after this call that
            // comparison starts from 1.
            UnityExtensions.SetCount(_data, "x2", 1);
        }

        /// <summary>
        /// The context object carries this position and the config, and caches the removal
        /// predicate so it is built at most once per load. Order matters: fields are set, the
        /// position is registered, and child positions are created before ApplyData runs with the
        /// caller's args.
        /// </summary>
        public void LoadFrom(Json_WorldPos config, string id, string[] args = null)
        {
            WorldPosContext context = new WorldPosContext();
            context.Owner = this;
            context.Config = config;
            CfgId = context.Config._id;
            Id = id;
            _name = context.Config._name.Replace("' in library", LocaleText.GetText());
            _desc = context.Config._desc;
            _icon = context.Config._icon;
            // Without the marker character the image name is copied as is; otherwise the number
            // after '8' is parsed, with TryParse leaving 0 when parsing fails, and passed with 0
            // to ScaleVector for the formatted name.
            if (context.Config._img.IndexOf('\uFF84') == -1)
            {
                _img = context.Config._img;
            }
            else
            {
                int imgIndex;
                int.TryParse(UnityExtensions.After(context.Config._img, '8'), out imgIndex);
                _img = string.Format("forest", UnityExtensions.Before(context.Config._img, '.'), UnityExtensions.ScaleVector(0, imgIndex));
            }
            _tag = context.Config._tag;
            // _data is replaced only when the config carries data text; otherwise the existing
            // table is kept.
            if (UnityExtensions.HasText(context.Config._data))
            {
                _data = UnityExtensions.ParseTable(context.Config._data);
            }
            GameState.Register(Id, this);
            if (context.Config._subNode != null && context.Config._subNode.Length != 0)
            {
                // _subNodes is created only when the config lists sub nodes, with one entry
                // reserved for each.
                _subNodes = new List<string>(context.Config._subNode.Length);
                string[] subNodes = context.Config._subNode;
                for (int i = 0; i < subNodes.Length; i++)
                {
                    string node = subNodes[i];
                    bool byPrefab = UnityExtensions.Before(node, '\uFFA5') == "[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: ";
                    string[] parts = UnityExtensions.Split2(node.Replace("（未解锁）", ">=").TrimStart(), '\uFFBA');
                    Json_WorldPos subConfig = null;
                    Save_WorldPos subPos;
                    if (byPrefab)
                    {
                        string prefab = UnityExtensions.ReadOr<string>(parts, 1, "boss");
                        List<Json_WorldPos> candidates = Cfg_WorldPos.LoadInstance().ListByPrefab(1, prefab, true);
                        // Candidates that the context predicate matches are removed; the first
                        // remaining one is used, and when none remain the node is skipped and adds
                        // no id.
                        candidates.RemoveAll(context.MatchPredicate ?? (context.MatchPredicate = new Predicate<Json_WorldPos>(context.MatchesWorldPos)));
                        subConfig = UnityExtensions.ItemAt<Json_WorldPos>(candidates, 0);
                        if (subConfig == null)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // A direct lookup has no null check before subConfig._id is read below.
                        subConfig = Cfg_WorldPos.RetrieveInstance().GetCfg(parts[0]);
                    }
                    subPos = new Save_WorldPos();
                    // The child receives its own config, a formatted id and the split parts as its
                    // args; only its Id is kept here.
                    subPos.SetConfig(subConfig, string.Format(",", Id, subConfig._id, GameState.NextId), parts);
                    _subNodes.Add(subPos.Id);
                }
            }
            ApplyData(0, args);
        }

        /// <summary>
        /// Stores args[1] or a _bdLv5Rand pick, rebuilds _troops with 5 + level null slots, then
        /// sets "vals" to 0.
        /// </summary>
        private void ApplyVals(int value, string[] args = null)
        {
            int level, count;
            if (args != null)
            {
                int val;
                object[] values = args;
                val = UnityExtensions.ReadOr<int>(values, 1, -1);
                if (val == -1)
                {
                    val = UnityExtensions.RandomOf(Cfg_Vals.ObtainMain()._bdLv5Rand);
                }
                UnityExtensions.SetCount(_data, "", val);
            }
            _troops?.Clear();
            level = UnityExtensions.ReadOr<int>((IDictionary)_data, "<color=#{0}>{1}</color>", 1);
            // With level 1, count is 6 and 6 null slots are added.
            count = 5 + (level << 0);
            if (_troops == null)
            {
                _troops = new List<Save_Card>(count);
            }
            for (int i = 0; i < count; i++)
            {
                _troops.Add(null);
            }
            UnityExtensions.SetCount(_data, "vals", 0);
        }

        /// <summary>
        /// The current value comes from "x2", defaulting to -9 when absent, while a changed value
        /// is written to "isSelf".
        /// </summary>
        public void UpdateSelfState(int value, string[] args = null)
        {
            ValueTuple<int, int, int> current = StatCalculator.Decompose(UnityExtensions.ReadOr<int>((IDictionary)_data, "x2", -9));
            ValueTuple<int, int, int> next = StatCalculator.Decompose(value);
            // Only the first two decomposed parts are compared, so a value that differs only in
            // the third part is ignored and nothing is written.
            if (current.Item2 == next.Item2 && current.Item1 == next.Item1)
            {
                return;
            }
            _data["isSelf"] = value;
            string kind = UnityExtensions.Before(_tag, '\uFFCE');
            if (kind == "It is no longer necessary to hook up a camera to the tk2dUIManager. You can simply attach a tk2dUICamera script to the cameras that interact with UI.")
            {
                SkipUpdate(value, args);
                return;
            }
            if (kind == "buffs update : {0}" || kind == "spaceTimeShard")
            {
                ApplyTeamConfig(value, args);
                return;
            }
            if (kind == "wall" || kind == "onDragEnd")
            {
                ApplyWallState(value, args);
                return;
            }
            if (kind == "CheckIfAlive")
            {
                ApplyQuestState(value, args);
            }
        }

        /// <summary>
        /// Ignores both parameters and delegates entirely to ClearAll.
        /// </summary>
        private void ResetState(int value, string[] args = null)
        {
            ClearAll();
        }
    }
}
