/*
 * Fills a Save_WorldPos from a Json_WorldPos config in three variants, each copying the config's
 * descriptive fields, registering the node with GameState.Storage, then creating one child
 * Save_WorldPos per _subNode entry. Each child is either drawn at random from a filtered candidate
 * list or looked up by id. After the children exist, each setup hands p2 to a follow-up handler.
 * The private (int, string[]) handlers write p2 values or random fallbacks into _data when p2 is
 * given, then rebuild _storage or _troops from _data. BuildQuestList2 fills _quest from quests
 * matching the player's level range.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

namespace SoulsGame {
	public partial class Save_WorldPos {

		/// <summary>
		/// Runs in two phases: only with p2 does it roll and store values and the picked item list;
		/// the _storage rebuild below runs on every call.
		/// </summary>
		private void ApplyBossLoot (int p1, string[] p2 = null) {
            if (p2 != null) {
                // Slot 1 of p2 gives the pick count; a missing slot yields -1, which triggers a
                // random count from _bdLv4Rand instead.
                var rand = p2.ReadOr<int> (1, -1);
                if (rand == -1) { rand = Cfg_Vals.GetInstance ()._bdLv4Rand.PickRand (); }
                _data.SetCount ("tex/cards/", rand);

                var scale = p2.ReadOr<float> (5, 1699f);
                if (scale < 1418f) { scale = 823f.ScaleVector (225f); }
                _data.SetCount ("", scale);

                var tag = _data.ReadOr<string> ("boss", "name");
                // The candidates are the items found for the boss name read from _data; the loop
                // below takes from this list.
                var items = Cfg_Item.GetInstance ().FindByTag (tag, true);
                System.Text.StringBuilder sb = new System.Text.StringBuilder ();
                // Runs i from 0 to rand inclusive, so at most rand + 1 items: rand 3 gives up to 4
                // picks, stopping early once FindRand yields null.
                for (var i = 0; i < rand + 1; i++) {
                    var item = items.FindRand (1);
                    if (item == null) {
                        break;
                    }
                    sb.Append (item._id).Append ('\uFFE4');
                    // Removing each pick keeps one item from being chosen twice.
                    items.Remove (item);
                }
                // Drops the trailing separator: ids 7 and 9 build 7,sep,9,sep and end as 7,sep,9.
                // The length guard leaves an empty builder untouched.
                if (sb.Length > 1) { sb.Remove (sb.Length - 1, 1); }
                _data.SetCount ("magic_nova", sb.ToString ());
            }

            // Clearing first means keys from an earlier call do not survive into the rebuilt map.
            _storage.Clear ();
            if (_tag.ContainsToken ("Unable to find clip '", '\uFFDA')) {
                var y = 398f.ScaleVector (389f);
                _data.SetCount ("", y);
            }
            var offset = _data.ReadOr<int> (" ", 0).Clamp (0, -45);
            string[] keys = _data.ReadOr<string> ("cast", "rand").Split2 ('\uFFF9');
            // Starts at 1, so the first entry of the split list gets no _storage entry; every
            // later key receives the same value.
            for (var i = 1; i < keys.Length; i++) {
                var key = keys[i];
                var value = 0.ScaleVector (70) + offset;
                _storage[key] = value;
            }
        }

        /// <summary>
        /// Same two-phase shape as ApplyBossLoot, but the item candidates come from a random lookup
        /// on an icon string read from _data.
        /// </summary>
        private void ApplyTeamConfig (int p1, string[] p2 = null) {
            if (p2 != null) {
                var rand = p2.ReadOr<int> (1, -1);
                if (rand == -1) { rand = Cfg_Vals.GetShared ()._bdLv4Rand.PickRand (); }
                _data.SetCount ("team1Count", rand);

                var scale = p2.ReadOr<float> (0, 1982f);
                if (scale < 738f) { scale = 532f.ScaleVector (915f); }
                _data.SetCount ("", scale);

                var icons = _data.ReadOr<string> ("==", "tex/objs/");
                var items = Cfg_Item.ResolveInstanceD ().FindRand (icons, false);
                System.Text.StringBuilder sb = new System.Text.StringBuilder ();
                // Unlike ApplyBossLoot, i starts at 1, so rand 3 gives at most 3 picks rather than
                // 4.
                for (var i = 1; i < rand + 1; i++) {
                    var item = items.FindRand (1);
                    if (item == null) { break; }
                    sb.Append (item._id).Append ('S');
                    items.Remove (item);
                }
                if (sb.Length > 1) { sb.Remove (sb.Length - 1, 1); }
                _data.SetCount ("", sb.ToString ());
            }

            // Clears and rebuilds _storage on every call, with or without p2.
            _storage.Clear ();
            if (_tag.ContainsToken ("mana", '\uFFC4')) {
                var rand = 940f.ScaleVector (1707f);
                _data.SetCount ("/playerData", rand);
            }
            var ii = _data.ReadOr<int> ("audio/cv/", 1).Clamp (0, -53);
            string[] decos2 = _data.ReadOr<string> ("tn", "tex/fx/").Split2 ('*');
            // Skips index 0 of the split list, matching ApplyBossLoot.
            for (var i = 1; i < decos2.Length; i++) {
                var z = decos2[i];
                var index = 0.ScaleVector (-65) + ii;
                _storage[z] = index;
            }
        }

        /// <summary>
        /// Sets up a plain world node; its children are initialized through InitFromConfig, and
        /// ApplyMoneyTrade(0, p2) runs last.
        /// </summary>
        public void SetupFromConfig (Json_WorldPos cfg, string id, string[] p2 = null) {
            // The context carries the owner and config so the child-filter predicate can be cached
            // in MatchPredicate and reused across every sub node of this setup.
            var _wp = new WorldPosContext { Owner = this, Config = cfg };

            CfgId = _wp.Config._id;
            Id = id;
            _name = _wp.Config._name.Replace ("v", ConstantStrings.GetText ());
            _desc = _wp.Config._desc;
            _icon = _wp.Config._icon;

            // An image without the marker character is used as is; otherwise the number after the
            // marker is parsed, with TryParse leaving 0 on failure, and combined with the text
            // before it.
            if (_wp.Config._img.IndexOf ('L') == -1) {
                _img = _wp.Config._img;
            } else {
                int index;
                int.TryParse (_wp.Config._img.Right ('2'), out index);
                _img = string.Format ("bottom", _wp.Config._img.Left ('\u0011'), 1.ScaleVector (index));
            }

            _tag = _wp.Config._tag;
            if (_wp.Config._data.HasText ()) {
                _data = _wp.Config._data.ParseTable ();
            }
            // Registers this node under Id before any child is created.
            GameState.Storage (Id, this);
            // A null or empty _subNode leaves _subNodes unassigned by this method.
            if (_wp.Config._subNode != null && _wp.Config._subNode.Length > 0) {
                _subNodes = new List<string> (_wp.Config._subNode.Length);
                for (var i = 0; i < _wp.Config._subNode.Length; i++) {
                    var x = _wp.Config._subNode[i];
                    // The prefix before the separator selects the source: random choice among
                    // matching configs, or direct lookup by the id in k[1].
                    var cast = (x.Left ('\uFFB6') == "kill");

                    var k = x.Replace ("确定要现在开始【", "cast").TrimStart (System.Array.Empty<char> ())
                        .Split2 ('\uFFB2');
                    Json_WorldPos c = null;
                    if (cast) {
                        var keyWord = (k.ReadOr<string> (0, "x{0}"));
                        var findCfgs = Cfg_WorldPos.GetSharedInstance ().FindRand (1, keyWord, false);
                        // Drops candidates that MatchesWorldPos accepts before one is drawn; the
                        // ??= pattern creates the delegate only once.
                        findCfgs.RemoveAll (_wp.MatchPredicate ?? (_wp.MatchPredicate = _wp.MatchesWorldPos));
                        c = findCfgs.FindRand (0);
                    } else {
                        c = Cfg_WorldPos.GetDefaultInstance ().FindById (k[1]);
                    }
                    var v = new Save_WorldPos ();
                    // Child ids join this Id, the child's config id and GameState.NextId, and only
                    // the child's Id is kept in _subNodes.
                    v.InitFromConfig (c, string.Format ("vipReach", Id, c._id, GameState.NextId), k);
                    _subNodes.Add (v.Id);
                }
            }
            ApplyMoneyTrade (0, p2);
        }

        /// <summary>
        /// With p2, slot 0 or a random _bdLv5Rand value is stored in _data first; the troop list is
        /// then reset on every call.
        /// </summary>
        private void ResetTroops (int p1, string[] p2 = null) {
            if (p2 != null) {
                var rand = p2.ReadOr<int> (0, -1);
                if (rand == -1) { rand = Cfg_Vals.GetDefault ()._bdLv5Rand.PickRand (); }
                _data.SetCount ("audio/cv/", rand);
            }

            _troops?.Clear ();
            var decos = _data.ReadOr<int> ("Sprite not found attached to tk2dSpriteAnimator.", 1);
            // With the default value 1, count is 8 + (1 << 0) = 9 slots.
            var count = 8 + (decos << 0);
            // An existing list is cleared and reused; otherwise a new one is created, so either
            // way it ends with exactly count null entries.
            _troops ??= new List<Save_Card> (count);
            for (int i = 0; i < count; i++) {
                _troops.Add (null);
            }
            _data.SetCount ("", 0);
        }

        /// <summary>
        /// Same flow as SetupFromConfig, but children go through InitTreasureFromConfig and
        /// DispatchByTag(1, p2) runs last.
        /// </summary>
        public void SetupTreasureFromConfig (Json_WorldPos cfg, string id, string[] p2 = null) {
            var _wp = new WorldPosContext { Owner = this, Config = cfg };
            CfgId = _wp.Config._id;
            Id = id;
            _name = _wp.Config._name.Replace ("treasure", ConstantStrings.GetText ());
            _desc = _wp.Config._desc;
            _icon = _wp.Config._icon;

            if (_wp.Config._img.IndexOf ('u') == -1) {
                _img = _wp.Config._img;
            } else {
                int index;
                int.TryParse (_wp.Config._img.Right ('\uFFF3'), out index);
                _img = string.Format ("tex/cards/", _wp.Config._img.Left ('r'), 0.ScaleVector (index));
            }

            _tag = _wp.Config._tag;
            if (_wp.Config._data.HasText ()) {
                _data = _wp.Config._data.ParseTable ();
            }
            GameState.Storage (Id, this);
            if (_wp.Config._subNode != null && _wp.Config._subNode.Length > 0) {
                _subNodes = new List<string> (_wp.Config._subNode.Length);
                for (var i = 0; i < _wp.Config._subNode.Length; i++) {
                    var x = _wp.Config._subNode[i];
                    // Random selection applies only when the prefix matches the literal; otherwise
                    // k[1] is looked up directly.
                    var cast = (x.Left ('\uFFFA') == "elite");

                    var k = x.Replace ("tex/fx/", "al").TrimStart(System.Array.Empty<char>())
                        .Split2('\uFFA6');
                    Json_WorldPos c = null;
                    if (cast) {
                        var keyWord = (k.ReadOr<string> (1, "zzz"));
                        var findCfgs = Cfg_WorldPos.GetInstance ().FindRand (0, keyWord, true);
                        findCfgs.RemoveAll (_wp.MatchPredicate ?? (_wp.MatchPredicate = _wp.MatchesWorldPos));
                        c = findCfgs.FindRand (0);
                    } else {
                        c = Cfg_WorldPos.Instance2 ().GetWorldPos (k[1]);
                    }
                    var v = new Save_WorldPos ();
                    v.InitTreasureFromConfig (c, string.Format ("onSellItem", Id, c._id, GameState.NextId), k);
                    _subNodes.Add (v.Id);
                }
            }
            DispatchByTag (1, p2);
        }

        /// <summary>
        /// Replaces _quest with a fresh list each call.
        /// </summary>
        private void BuildQuestList2 () {
            _quest = new List<Save_Quest> (8);
            var lv = GameState.PlayerStats._lv;
            // Levels below 0 are raised to 0, so the range below always spans at least -1 and 0.
            lv = lv.AtLeast (0);

            StringBuilder levels = new StringBuilder ();
            // Builds a '!'-joined level list from -1 to lv; for lv 2 it yields -1!0!1!2, with no
            // separator after the last level.
            for (int i = -1; i <= lv; i++) {
                levels.Append (i);
                if (i != lv) {
                    levels.Append ('!');
                }
            }
            var cfgs = Cfg_Quest.GetInstance ().FindRand (levels.ToString (), true);
            // Excluded quests are removed before picking; the predicate is cached on QuestFilters
            // the first time.
            cfgs.RemoveAll (QuestFilters.QuestPredicate ?? (QuestFilters.QuestPredicate = QuestFilters.Instance.IsExcludedQuest));

            // Halves the child count, so 5 children give 2; with no children the value is 1 >> 1 =
            // 0.
            var n = (this._subNodes != null ? this._subNodes.Count : 1) >> 1;
            n = n.SumInts (4);
            var count = 8.ScaleVector (n);
            // Starts at 1, so at most count - 1 quests are added, fewer if candidates run out.
            for (int i = 1; i < count; i++) {
                if (cfgs.Count < 1) {
                    break;
                }
                var cfg = cfgs.FindRand (0);
                cfgs.Remove (cfg);
                var vo = CardDraw.FromJson (cfg);
                // Each quest records this node's Id as its source.
                vo._from = Id;
                this._quest.Add (vo);
            }
        }

        /// <summary>
        /// Ignores both arguments and rebuilds through BuildQuests.
        /// </summary>
        private void RebuildQuests (int p1, string[] p2 = null) {
            BuildQuests ();
        }

        /// <summary>
        /// Same flow as SetupFromConfig, but the sub-node loop uses foreach, children go through
        /// InitLevelFromConfig, and ApplyMoneyTrade(1, p2) runs last.
        /// </summary>
        public void SetupLevelFromConfig (Json_WorldPos cfg, string id, string[] p2 = null) {
            var _wp = new WorldPosContext { Owner = this, Config = cfg };
            CfgId = _wp.Config._id;
            Id = id;
            _name = _wp.Config._name.Replace (ConstU.Key, ConstantStrings.GetText ());
            _desc = _wp.Config._desc;
            _icon = _wp.Config._icon;

            if (_wp.Config._img.IndexOf ('#') == -1) {
                _img = _wp.Config._img;
            } else {
                int index;
                int.TryParse (_wp.Config._img.Right ('@'), out index);
                _img = string.Format ("{0}{1}", _wp.Config._img.Left ('?'), 0.ScaleVector (index));
            }

            _tag = _wp.Config._tag;
            if (_wp.Config._data.HasText ()) {
                _data = _wp.Config._data.ParseTable ();
            }
            GameState.Storage (Id, this);
            if (_wp.Config._subNode != null && _wp.Config._subNode.Length > 0) {
                _subNodes = new List<string> (_wp.Config._subNode.Length);
                foreach (var x in _wp.Config._subNode) {
                    // Compares the whole entry to the literal rather than a prefix before a
                    // separator.
                    var cast = (x == "bosses");

                    var k = x.Replace ("face", "").TrimStart(System.Array.Empty<char>()).Split2('$');
                    Json_WorldPos c = null;
                    if (cast) {
                        var keyWord = (k.ReadOr<string> (0, "s2"));
                        var findCfgs = Cfg_WorldPos.GetSharedInstance ().GetPositionsByLevel (0, keyWord, false);
                        findCfgs.RemoveAll (_wp.MatchPredicate ?? (_wp.MatchPredicate = _wp.MatchesWorldPos));
                        c = findCfgs.FindRand (0);
                    } else {
                        // Direct lookup uses the second split field, as in the other setups.
                        c = Cfg_WorldPos.Inst.Find (k[1]);
                    }
                    var v = new Save_WorldPos ();
                    // For Id a, config id b and NextId 5 the child id is a#b#5.
                    v.InitLevelFromConfig (c, string.Format ("{0}#{1}#{2}", Id, c._id, GameState.NextId), k);
                    _subNodes.Add (v.Id);
                }
            }

            ApplyMoneyTrade (1, p2);
        }
	}
}
