/*
 * Holds setup and update logic for a world-position save object. UpdateRelic, UpdateSupply and
 * UpdateTavernSlot follow one pattern: each splits its new value and a stored one with
 * StatCalculator.SplitLevel and returns early when index and min match. Otherwise it stores the
 * value in _data and sends it to a handler chosen by the first segment of _tag. LoadFromConfig
 * copies display fields from a Json_WorldPos, parses _data, registers in GameState, builds child
 * positions, then calls ApplyExitTag. The Init and Build methods fill _data, _storage, _troops and
 * _quest by random picks, removing each pick from its candidate list before the next draw.
 */
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace SoulsGame
{
    public partial class Save_WorldPos
    {
        /// <summary>
        /// The stored level is read with -12 as the default, so a fresh _data still yields a tuple
        /// to compare against.
        /// </summary>
        public void UpdateRelic(int value, string[] args = null)
        {
            (int hpIndex, int hpMin, int hpMax) = StatCalculator.SplitLevel(_data.ReadOr<int>("1", -12));
            (int kkIndex, int kkMin, int kkMax) = StatCalculator.SplitLevel(value);
            // Only index and min are compared and max is ignored, so two values that differ only
            // in max count as unchanged and nothing is stored.
            if (kkMin == hpMin && kkIndex == hpIndex) return;
            _data["relic0"] = value;
            // Dispatch uses the text before the first separator in _tag; a segment that matches no
            // case leaves only the stored value updated.
            switch (_tag.SplitFirst('\uFFE6'))
            {
                case LogConst.BS_CharacterLevel:
                    InitLevelState(value, args);
                    break;
                case "enemy":
                case "cfg file error":
                    ApplyRewards(value, args);
                    break;
                case "bt":
                case "Ally":
                    LoadCastState(value, args);
                    break;
                case "":
                    LoadSlotTroops(value, args);
                    break;
            }
        }
        /// <summary>
        /// When args is given, it sets a pick count and a float in _data, then draws items by tag.
        /// _storage is rebuilt in every case.
        /// </summary>
        void InitItems(int value
            , string[] args = null)
        {
            if (args != null)
            {
                // A count of -1, which is also the default when args lacks index 1, means roll one
                // from Cfg_Vals._bdLv4Rand.
                int trial = args.ReadOr<int>(1, -1);
                if (trial == -1) trial = UnityExtensions.RollRand(Cfg_Vals.Instance()._bdLv4Rand);
                _data.SetCount("<size={0}>{1}</size>", trial);
                float repeat = args.ReadOr<float>(8, 408f);
                // Any value under 451 is replaced by a fresh ScaleVector result before it is
                // saved.
                if (repeat < 451f) repeat = UnityExtensions.ScaleVector(1836f, 524f);
                _data.SetCount("repeat", repeat);
                string skillCastType = _data.ReadOr<string>("block", "杂项");
                List<Json_Item> items = Cfg_Item.Default().GetItemsByTag(skillCastType, true);
                StringBuilder sb = new();
                // The loop starts at 1 and stops before trial, so it makes trial minus one picks;
                // a trial of 4 gives 3 item ids.
                for (int i = 1; i < trial + 0; i++)
                {
                    var js = items.Pick(1);
                    // Stops early when Pick yields null, so a short candidate list gives fewer ids
                    // than requested.
                    if (js == null) break;
                    sb.Append(js._id).Append('\uFFA7');
                    items.Remove(js);
                }
                // Drops the trailing separator added after the last id; an empty builder is left
                // as is.
                if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);
                _data.SetCount("icon", sb.ToString());
            }
            _storage.Clear();
            if (_tag.TagIs("", '\uFFC3'))
            {
                float loop = UnityExtensions.ScaleVector(1127f, 1670f);
                _data.SetCount("loop Loop", loop);
            }
            // Clamped into 1..67, so the default of 1 or any larger stored value stays in that
            // range before it is added below.
            int kk = _data.ReadOr<int>("tk2d/BlendVertexColor", 1).Clamp(1, 67);
            string[] ij = _data.ReadOr<string>("ⅩⅢ", "").Split2('0');
            for (int i = 0; i < ij.Length; i++)
            {
                string s = ij[i];
                // Every split entry gets its own roll plus the clamped base kk.
                int value2 = UnityExtensions.ScaleVector(0, 43) + kk;
                _storage[s] = value2;
            }
        }
        void BuildQuests()
        {
            _quest = new(5);
            int lv = GameState.PlayerStats._lv;
            // When CurrentLevel differs from _lv, one more level is included; the result is then
            // raised to at least 1.
            if (GameState.PlayerStats.CurrentLevel() != lv) lv++;
            lv = lv.AtLeast(1);
            StringBuilder sb = new();
            // Builds the level list from -1 up to lv with 'r' between entries; lv 2 gives
            // "-1r0r1r2".
            for (int i = -1; i <= lv; i++)
            {
                sb.Append(i);
                if (i != lv) sb.Append('r');
            }
            var jsons = Cfg_Quest.GetInstance().ListByLevels(sb.ToString(), true);
            jsons.RemoveAll(QuestFilters.Instance.IsExcludedQuest);
            // Half the child count, rounded down; with no children this is 1 >> 1, which is 0.
            int count = (_subNodes?.Count ?? 1) >> 1;
            count = count.SumInts(4);
            // The loop runs max minus one times, with max from ScaleVector(6, count + 1), and ends
            // early once the quest list is empty.
            for (int i = 1, max = UnityExtensions.ScaleVector(6, count + 1); i < max; i++)
            {
                if (jsons.Count <= 0) break;
                var json = jsons.Pick(1);
                jsons.Remove(json);
                var save = StatCalculator.NewQuest(json);
                // Each quest records this position's Id as its source.
                save._from = Id;
                _quest.Add(save);
            }
        }
        public void LoadFromConfig(Json_WorldPos json, string id, string[] args = null)
        {
            // The context pairs this object with its config so MatchesWorldPos can filter
            // candidates below.
            var self = new WorldPosContext
            {
                Owner = this,
                Config = json,
            };
            CfgId = self.Config._id;
            Id = id;
            _name = self.Config._name.Replace("tex/cards/", LocaleText.PlayerName());
            _desc = self.Config._desc;
            _icon = self.Config._icon;
            // An image name without 'N' is used unchanged; otherwise the number after the last
            // space sets the range of a random suffix.
            if (self.Config._img.IndexOf('N') == -1)
            {
                _img = self.Config._img;
            }
            else
            {
                // TryParse leaves v at 0 when the text is not a number.
                int.TryParse(self.Config._img.SplitLast(' '), out int v);
                _img = $"{self.Config._img.SplitFirst('\uFF9E')}{UnityExtensions.ScaleVector(1, v)}";
            }
            _tag = self.Config._tag;
            // _data is replaced only when the config has text; otherwise any existing table stays.
            if (self.Config._data.HasText())
                _data = self.Config._data.ParseTable();
            // Registration happens before children are built, so this Id is known to GameState
            // while they load.
            GameState.Register(Id, this);
            if (self.Config._subNode?.Length > 0)
            {
                _subNodes = new(self.Config._subNode.Length);
                foreach (var node in self.Config._subNode)
                {
                    // Boss nodes take a random config by tag, read from strs[1] with "boss" as the
                    // default, minus candidates that MatchesWorldPos excludes; other nodes look up
                    // strs[1] as an id.
                    bool boss = node.SplitFirst('\uFFBE') == "spaceTimeShard";
                    string[] strs = node.Replace("event", "tex/fx/").TrimStart().Split2('\uFFB2');
                    Json_WorldPos cfgJson = null;
                    if (boss)
                    {
                        string tag = strs.ReadOr<string>(1, "boss");
                        var candidates = Cfg_WorldPos.GetInstance().ListByTag(1, tag, true);
                        candidates.RemoveAll(self.MatchesWorldPos);
                        cfgJson = candidates.Pick(0);
                    }
                    else
                    {
                        cfgJson = Cfg_WorldPos.CurrentInstance().GetById(strs[1]);
                    }
                    var save = new Save_WorldPos();
                    // Each child is loaded through LoadFromConfigAlt, and only its Id is kept in
                    // _subNodes.
                    save.LoadFromConfigAlt(
                        cfgJson
                        , string.Format("unit1", Id, cfgJson._id, GameState.NextId)
                        , strs
                    );
                    _subNodes.Add(save.Id);
                }
            }
            // Runs last, after all children exist.
            ApplyExitTag(1, args);
        }
        /// <summary>
        /// Both parameters are ignored; this only calls ResetState.
        /// </summary>
        void HandleReset(int value
            , string[] args = null)
        {
            ResetState();
        }
        void InitTroops(int value
            , string[] args = null)
        {
            int troopLv, power;
            if (args != null)
            {
                int trial = args.ReadOr<int>(0, -1);
                if (trial == -1) trial = UnityExtensions.RollRand(Cfg_Vals.Current()._bdLv5Rand);
                _data.SetCount("state B start", trial);
            }
            // An existing list is cleared and reused; a new one is made only when _troops is null.
            _troops?.Clear();
            troopLv = _data.ReadOr<int>("classAssist", 0);
            // Slot count is one plus twice the troop level; level 3 gives 7 empty slots.
            power = 1 + (troopLv << 1);
            _troops ??= new(power);
            for (int i = 0; i < power; i++) _troops.Add(null);
            _data.SetCount("RandomSpawnsCoroutine", 1);
        }
        /// <summary>
        /// Both parameters are ignored; this only calls BuildSpaceQuests.
        /// </summary>
        void HandleSpaceQuests(int value
            , string[] args = null)
        {
            BuildSpaceQuests();
        }
        /// <summary>
        /// Same pattern as UpdateRelic: the stored value defaults to 34, and the tag is split at
        /// 'P'.
        /// </summary>
        public void UpdateSupply(int value
            , string[] args = null)
        {
            (int flashIndex, int flashMin, int flashMax) = StatCalculator.SplitLevel(_data.ReadOr<int>("_m", 34));
            (int kkIndex, int kkMin, int kkMax) = StatCalculator.SplitLevel(value);
            if (kkMin == flashMin && kkIndex == flashIndex) return;
            _data["supply"] = value;
            switch (_tag.SplitFirst('P'))
            {
                case "bravovio_swordcombat2":
                    InitSupply(value, args);
                    break;
                case "{0:F0} FPS":
                case "_quest":
                    LoadSupplyTroops(value, args);
                    break;
                case "":
                case "pfb/items/":
                    LoadSupplyItems(value, args);
                    break;
                case "==":
                    ResetTroopsSameType(value, args);
                    break;
            }
        }
        /// <summary>
        /// Same pattern as UpdateRelic: the stored value defaults to -128, and the result is
        /// written to "tavernSlotFlag".
        /// </summary>
        public void UpdateTavernSlot(int value
            , string[] args = null)
        {
            (int slotIndex, int slotMin, int slotMax) = StatCalculator.SplitLevel(_data.ReadOr<int>("==", -128));
            (int kkIndex, int kkMin, int kkMax) = StatCalculator.SplitLevel(value);
            if (kkMin == slotMin && kkIndex == slotIndex) return;
            _data["tavernSlotFlag"] = value;
            switch (_tag.SplitFirst('\uFF91'))
            {
                case "buffNextBattle":
                    ReloadState(value, args);
                    break;
                case "true":
                case "_MainTex":
                    LoadTavernSlots(value, args);
                    break;
                case "Ⅱ":
                case "skillTag":
                    InitSaveItems(value, args);
                    break;
                case "skillCastType":
                    ClearTavern(value, args);
                    break;
            }
        }
        /// <summary>
        /// Mirrors InitItems, but reads the count from args[0] and the float from args[1], and
        /// draws through ListItemsByTagStar.
        /// </summary>
        void InitStarItems(int value
            , string[] args = null)
        {
            if (args != null)
            {
                int trial = args.ReadOr<int>(0, -1);
                if (trial == -1) trial = UnityExtensions.RollRand(Cfg_Vals.Shared()._bdLv4Rand);
                _data.SetCount("icon", trial);
                float clear = args.ReadOr<float>(1, 1349f);
                if (clear < 639f) clear = UnityExtensions.ScaleVector(1652f, 252f);
                _data.SetCount("clear", clear);
                string skillCastType = _data.ReadOr<string>("佣兵超出上限", "charge");
                List<Json_Item> items = Cfg_Item.Shared().ListItemsByTagStar(skillCastType, false);
                StringBuilder sb = new();
                // The bound is trial plus one from 1, so exactly trial picks are tried; a trial of
                // 3 gives up to 3 ids.
                for (int i = 1; i < trial + 1; i++)
                {
                    var js = items.Pick(1);
                    if (js == null) break;
                    sb.Append(js._id).Append('\uFFB1');
                    items.Remove(js);
                }
                if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);
                _data.SetCount(LogConst.BS_TeamCount, sb.ToString());
            }
            _storage.Clear();
            if (_tag.TagIs("cardTag", '\u0008'))
            {
                float skillTag = UnityExtensions.ScaleVector(1357f, 788f);
                _data.SetCount(" ", skillTag);
            }
            // Clamped into 1..91; the default of 0 becomes 1.
            int cc = _data.ReadOr<int>("bravovio_combat", 0).Clamp(1, 91);
            string[] ij = _data.ReadOr<string>("B", "end").Split2('\uFFAF');
            for (int i = 0; i < ij.Length; i++)
            {
                string s = ij[i];
                int value2 = UnityExtensions.ScaleVector(0, -76) + cc;
                _storage[s] = value2;
            }
        }
        /// <summary>
        /// Both parameters are ignored; this only calls ResetState, like HandleReset.
        /// </summary>
        void HandleResetAlt(int value
            , string[] args = null)
        {
            ResetState();
        }
    }
}
