/*
 * Keeps the saved state of one map location, which is a config id, an instance id, display text, a
 * tag, child location ids, troops, quests and two hashtables. A LoadFromConfig call copies a
 * Json_WorldPos config into the object, registers it with GameState, builds each child location
 * through the same call recursively, and then runs DispatchByTag with date 0. DispatchByTag reads
 * the first word of the tag to choose one handler. Each handler reads and writes keys such as
 * "lv", "tradeValue" and "productList" in _data, then refills _storage, _quest or _troops. The
 * "runDate" entry in _data limits how often a handler reruns.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text;

namespace SoulsGame
{
    [System.Serializable]
    public partial class Save_WorldPos
    {
        /// <summary>
        /// Copied from the config's _id by the loaders.
        /// </summary>
        public string CfgId = "";      // Cfg_WorldPos id
        /// <summary>
        /// Instance id. It is the key passed to GameState.SetWorldPos, the prefix of every child
        /// id, and the _from value of every quest this location creates.
        /// </summary>
        public string Id = "";

        /// <summary>
        /// Only the text before the first space selects the handler in DispatchByTag. The workshop
        /// handler also searches the whole tag for the token "market".
        /// </summary>
        public string _tag;      // 类型

        public string _name = "";
        public string _desc = "";
        public string _icon = "";
        public string _img = "";

        /// <summary>
        /// Holds child instance ids, not the child objects. It stays null when the config has no
        /// sub-nodes, and the quest builders then count it as 0.
        /// </summary>
        public List<string> _subNodes;   // id
        /// <summary>
        /// Tavern slots. RebuildTroops fills them with nulls.
        /// </summary>
        public List<Save_Card> _troops;
        public List<Save_Quest> _quest;

        /// <summary>
        /// Keys written in this file are "lv", "runDate", "tradeValue", "productList" and
        /// "tavernSlotFlag", and "product" is read from it. ParseTable replaces the whole table
        /// when the config's _data has text.
        /// </summary>
        public Hashtable _data = new Hashtable(16);          // 坐标点辅助数据
        /// <summary>
        /// Maps an item id or item key to a quantity. Each workshop or shop refresh clears it
        /// first.
        /// </summary>
        public Hashtable _storage = new Hashtable(16);       // 坐标点辅助数据

        public Save_WorldPos()
        {
        }

        /// <summary>
        /// Tavern handler. If args are given, the level comes from args[1], or from a weighted
        /// index into _bdLv5Rand when that value is -1 or missing. The slot count is 2 + 2*lv, so
        /// lv 3 gives 8 null slots.
        /// </summary>
        void RebuildTroops( int value, string[] fromLog = null ) {
            if( fromLog!=null )
            {
                int lv = UnityExtensions.ReadOr<int>( fromLog, 1, -1 );
                if( lv==-1 ) lv = UnityExtensions.PickWeightedIndex( Cfg_Vals.Inst._bdLv5Rand ) ;
                UnityExtensions.SetEntry( _data, "lv", lv );
            }
            // Clears an existing list so it can be reused. The level is read back from _data, so a
            // rerun without args keeps the level stored earlier.
            _troops?.Clear();
            int level = UnityExtensions.ReadOr<int>( _data, "lv", 0 );
            int slotCount = 2 + level*2;
            // The capacity is set only when the list is first created.
            if( _troops==null ) _troops = new List<Save_Card>( slotCount );
            for( int i=0; i<slotCount; i++ ) _troops.Add( null );
            // Each rebuild resets this flag to 0.
            UnityExtensions.SetEntry( _data, "tavernSlotFlag", 0 );
        }

        /// <summary>
        /// Runs the update handler chosen by this location's tag for the date (days past): the
        /// town's quests, a workshop's trade stock, a shop's stock or a tavern's troop slots. A
        /// date in the same year and month as the stored run date runs nothing.
        /// </summary>
        public void DispatchByTag( int value, string[] fromLog = null ) {
            // A location with no stored runDate reads -100 days here, and that date is compared
            // with the requested one.
            var (valIn, timeIn,_) = CardDraw.DaysToDate( UnityExtensions.ReadOr<int>( _data, "runDate", -100 ) );
            var (valOut, timeOut,_) = CardDraw.DaysToDate( value );
            // Nothing is rerun when both the year and the month match the stored run date.
            if( valIn==valOut && timeIn==timeOut ) return;
            // The date is stored before the handler runs. An unknown tag runs no handler but still
            // records the date.
            _data[ "runDate" ] = value;
            // "blackShop 2" and "blackShop" both select the blackShop case, because only the text
            // before the first space is compared.
            switch( UnityExtensions.SubstringBefore( _tag, ' ' ) )
            {
                case "town": OnQuestsLoaded( value, fromLog ); break;
                case "workshop":
                case "blackWorkshop": RefreshWorkshopStorage( value, fromLog ); break;
                case "shop":
                case "blackShop": ApplyReadyState( value, fromLog ); break;
                case "tavern": RebuildTroops( value, fromLog ); break;
                default: break;
            }
        }

        /// <summary>
        /// Builds _quest from config quests that are tagged with any level key from -1 up to the
        /// player level. Excluded quests are removed, and the rest are drawn by weight without
        /// replacement.
        /// </summary>
        private void LoadQuests()
        {
            _quest = new List<Save_Quest>(0);

            int mylv = GameState.PlayerStats._lv;
            // A negative player level is raised to 0, so the key range always covers at least -1
            // and 0.
            mylv = UnityExtensions.Max(mylv, 0);
            var debugProps = new System.Text.StringBuilder();

            for (int i = -1; i <= mylv; i++)
            {
                debugProps.Append(i);
                if (i != mylv)
                {
                    debugProps.Append('\uFFF9');
                }
            }

            List<Json_Quest> list = Cfg_Quest.Inst.GetQuestsByTag(debugProps.ToString(), false);
            list.RemoveAll(QuestFilters.Instance.IsExcludedQuest);
            // A null _subNodes counts as 0. The result is raised to at least 5 and then passed
            // through ScaleVector(0, subCount).
            var subCount = _subNodes?.Count ?? 0;
            subCount = UnityExtensions.Max(subCount, 5);
            subCount = UnityExtensions.ScaleVector(0, subCount);
            // The loop starts at 1, so at most subCount - 1 quests are added.
            for (int i = 1; i < subCount; i++)
            {
                if (list.Count < 1) break;

                Json_Quest cfg = UnityExtensions.PickWeighted(list, 0);
                // The picked quest is removed from the candidates, so the same quest is never
                // added twice.
                list.Remove(cfg);
                Save_Quest quest = CardDraw.ToSaveQuest(cfg);
                quest._from = Id;
                _quest.Add(quest);
            }
        }

        /// <summary>
        /// Town handler. It rebuilds the quest list through BuildSpaceQuests.
        /// </summary>
        private void OnQuestsLoaded(int code, string[] args = null)
        {
            BuildSpaceQuests();
        }

        /// <summary>
        /// When rNextLv differs from the current level, the level range reaches one level past the
        /// player's level. For example, _lv 2 with a different rNextLv uses keys "-1 0 1 2 3".
        /// </summary>
        private void BuildSpaceQuests()
        {
            _quest = new List<Save_Quest>(5);
            var maxLv = GameState.PlayerStats._lv;
            if (GameState.PlayerStats.rNextLv != maxLv)
            {
                maxLv++;
            }

            maxLv = UnityExtensions.Max(maxLv, 0);
            var stringBuilder = new StringBuilder();
            // Space-separated level keys from -1 to maxLv, e.g. maxLv 3 gives "-1 0 1 2 3".
            for (var i = -1; i <= maxLv; i++)
            {
                stringBuilder.Append(i);
                if (i != maxLv)
                {
                    stringBuilder.Append(' ');
                }
            }

            var list = Cfg_Quest.Inst.GetQuestsByTag(stringBuilder.ToString(), false);
            list.RemoveAll(QuestFilters.Instance.IsExcludedQuest);
            // Half the sub-node count, using integer division, is capped at 2. For example, 5
            // sub-nodes give 2, so ScaleVector receives (2, 3).
            var extraQuests = (_subNodes != null ? _subNodes.Count : 0) >> 1;
            extraQuests = UnityExtensions.Min(extraQuests, 2);
            var questCount = UnityExtensions.ScaleVector(2, extraQuests + 1);
            var offered = 0;
            // The loop starts at 0, so it adds up to the full questCount. It stops earlier when no
            // candidates remain.
            while (offered < questCount)
            {
                if (list.Count < 1)
                {
                    break;
                }

                var json_Quest = UnityExtensions.PickWeighted<Json_Quest>(list, 1);
                list.Remove(json_Quest);
                var item = CardDraw.ToSaveQuest(json_Quest);
                item._from = Id;
                _quest.Add(item);
                offered++;
            }
        }


        /// <summary>
        /// Same as LoadQuests, but it uses '@' as the separator and clamps with 1. The count is
        /// based on half the sub-node count, with integer division, so 5 sub-nodes count as 2.
        /// </summary>
        private void LoadSparseQuests()
        {
            _quest = new List<Save_Quest>(5);

            // The level is raised to at least 1, so the shortest key string covers -1 through 1.
            int level = UnityExtensions.Max(GameState.PlayerStats._lv, 1);
            var levels = new System.Text.StringBuilder();
            for (int lv = -1; lv <= level; lv++)
            {
                levels.Append(lv);
                if (lv != level)
                {
                    levels.Append('@');
                }
            }

            List<Json_Quest> candidates = Cfg_Quest.Inst.GetQuestsByTag(levels.ToString(), false);
            candidates.RemoveAll(QuestFilters.Instance.IsExcludedQuest);
            // For example, 12 sub-nodes give 6, which stays 6 after the minimum of 5, so
            // ScaleVector receives (7, 7).
            int count = UnityExtensions.Max((_subNodes?.Count ?? 0) / 2, 5);
            count = UnityExtensions.ScaleVector(7, count + 1);
            for (int n = 1; n < count && candidates.Count > 0; n++)
            {
                Json_Quest picked = UnityExtensions.PickWeighted(candidates, 0);
                candidates.Remove(picked);
                Save_Quest saved = CardDraw.ToSaveQuest(picked);
                saved._from = Id;
                _quest.Add(saved);
            }
        }

        /// <summary>
        /// Delegates to LoadQuests.
        /// </summary>
        private void OnQuestsRefreshed(int code, string[] args = null)
        {
            LoadQuests();
        }

        /// <summary>
        /// Copies cfg into this location under the given id, builds one child location for each
        /// sub-node entry, then runs the tag handler with date 0. When this location is itself a
        /// child, args holds the tokens of the parent's entry.
        /// </summary>
        public void LoadFromConfig(Json_WorldPos cfg, string id, string[] args = null)
        {
            // The context captures this object and cfg, so that MatchesWorldPos can be passed to
            // RemoveAll as a predicate that can see both.
            var self = new WorldPosContext { Owner = this, Config = cfg };
            CfgId = self.Config._id;
            Id = id;
            // Each "kia" in the config name is replaced with a random name.
            _name = self.Config._name.Replace("kia", ConstantStrings.GetRandomName());
            _desc = self.Config._desc;
            _icon = self.Config._icon;
            // An image name without '#' is copied as it is. Otherwise the text after 'A' is parsed
            // as a number, and TryParse leaves lvl at 0 if that fails. The name becomes the text
            // before 'R' followed by ScaleVector(1, lvl).
            if (self.Config._img.IndexOf('#') == -1)
            {
                _img = self.Config._img;
            }
            else
            {
                int lvl;
                int.TryParse(UnityExtensions.SubstringAfter(self.Config._img, 'A'), out lvl);
                _img = $"{UnityExtensions.SubstringBefore(self.Config._img, 'R')}{UnityExtensions.ScaleVector(1, lvl)}";
            }
            _tag = self.Config._tag;
            // When the config has no _data text, the empty table created at construction is kept.
            if (UnityExtensions.HasText(self.Config._data))
            {
                _data = UnityExtensions.ParseTable(self.Config._data);
            }

            // The location is registered before its children are built and before DispatchByTag
            // runs.
            GameState.SetWorldPos(Id, this);

            if (self.Config._subNode != null && self.Config._subNode.Length != 0)
            {
                // The list is created only here, so a config without sub-nodes leaves _subNodes
                // null.
                _subNodes = new List<string>(self.Config._subNode.Length);
                string[] subNodes = self.Config._subNode;
                for (int i = 0; i < subNodes.Length; i++)
                {
                    string node = subNodes[i];
                    bool isEscort = UnityExtensions.SubstringBefore(node, '\uFF92') == "护卫";
                    // An entry is a config id and the tokens the sub-location's handlers read as
                    // args, e.g. "workshop 1 1.2": level 1, trade value 1.2.
                    string[] parts = UnityExtensions.SplitTrimmed(node.Replace("bottom", "").TrimStart(), ' ');
                    Json_WorldPos subCfg;
                    if (isEscort)
                    {
                        // For an escort entry, the lookup key is parts[1], with "_b" as the
                        // default. Candidates come from GetWorldPosList(1, key, false), are
                        // filtered by MatchesWorldPos, and one is picked by weight.
                        string key = UnityExtensions.ReadOr<string>(parts, 1, "_b");
                        List<Json_WorldPos> candidates = Cfg_WorldPos.Inst.GetWorldPosList(1, key, false);
                        candidates.RemoveAll(self.MatchesWorldPos);
                        subCfg = UnityExtensions.PickWeighted(candidates, 1);
                    }
                    else
                    {
                        // Any other entry uses its first token as a config id.
                        subCfg = Cfg_WorldPos.Inst.GetCfg_WorldPos(parts[0]);
                    }
                    // An escort pool left empty by the filter, or an unknown id, builds no sub-location.
                    if (subCfg == null) continue;
                    var sub = new Save_WorldPos();
                    // The child id starts with this location's Id: Id "A", config "B" and NextId 5
                    // give "A_B_5".
                    sub.LoadFromConfig(subCfg, string.Format("{0}_{1}_{2}", Id, subCfg._id, GameState.NextId), parts);
                    // Only the child's Id is kept here. The child registered itself in GameState
                    // during its own LoadFromConfig call. Because of the recursion, each child's
                    // tag handler has already run before this location's handler.
                    _subNodes.Add(sub.Id);
                }
            }
            // Runs with date 0 and the args passed in, so a child's handler reads its level and
            // trade value from its parent's entry tokens.
            DispatchByTag(0, args);
        }

        /// <summary>
        /// Same build order as LoadFromConfig, using this variant's markers and lookups. It
        /// finishes with ApplyKillCount.
        /// </summary>
        public void LoadFromConfigObjKill(Json_WorldPos cfg, string id, string[] args = null)
        {
            var self = new WorldPosContext { Owner = this, Config = cfg };
            CfgId = self.Config._id;
            Id = id;
            _name = self.Config._name.Replace("{0", ConstantStrings.GetRandomName());
            _desc = self.Config._desc;
            _icon = self.Config._icon;
            if (self.Config._img.IndexOf('\uFFFD') == -1)
            {
                _img = self.Config._img;
            }
            else
            {
                int lvl;
                int.TryParse(UnityExtensions.SubstringAfter(self.Config._img, 'G'), out lvl);
                _img = string.Format("notBlankPos", UnityExtensions.SubstringBefore(self.Config._img, '\f'), UnityExtensions.ScaleVector(1, lvl));
            }
            _tag = self.Config._tag;
            if (UnityExtensions.HasText(self.Config._data))
            {
                _data = UnityExtensions.ParseTable(self.Config._data);
            }

            GameState.SetWorldPos(Id, this);

            if (self.Config._subNode != null && self.Config._subNode.Length != 0)
            {
                _subNodes = new List<string>(self.Config._subNode.Length);
                string[] subNodes = self.Config._subNode;
                for (int i = 1; i < subNodes.Length; i++)
                {
                    string node = subNodes[i];
                    // When the first token is "objKill", the entry picks a filtered, weighted
                    // candidate from QueryWorldPosByLevelMarked. Otherwise the entry looks up
                    // parts[0] with FindWorldPos.
                    bool isObjKill = UnityExtensions.SubstringBefore(node, 'h') == "objKill";
                    string[] parts = UnityExtensions.SplitTrimmed(node.Replace("0.65%35, 0.75%60, 0.85%10", "0000").TrimStart(), '\uFF86');
                    Json_WorldPos subCfg;
                    if (isObjKill)
                    {
                        string key = UnityExtensions.ReadOr<string>(parts, 0, "★护卫目标到达房间出口（完成）");
                        List<Json_WorldPos> candidates = Cfg_WorldPos.Inst.QueryWorldPosByLevelMarked(0, key, false);
                        candidates.RemoveAll(self.MatchesWorldPos);
                        subCfg = UnityExtensions.PickWeighted(candidates, 1);
                    }
                    else
                    {
                        subCfg = Cfg_WorldPos.Inst.FindWorldPos(parts[0]);
                    }
                    var sub = new Save_WorldPos();
                    // Children are built with the plain LoadFromConfig, not with this variant.
                    sub.LoadFromConfig(subCfg, string.Format("dungeon 9 2", Id, subCfg._id, GameState.NextId), parts);
                    _subNodes.Add(sub.Id);
                }
            }
            DispatchByTag(0, args);
        }

        /// <summary>
        /// Same build order as LoadFromConfig, using this variant's markers and lookups. It
        /// finishes with UpdateSelfState.
        /// </summary>
        public void LoadFromConfigVipReach(Json_WorldPos cfg, string id, string[] args = null)
        {
            var self = new WorldPosContext { Owner = this, Config = cfg };
            CfgId = self.Config._id;
            Id = id;
            _name = self.Config._name.Replace("tk2d/tk2dSystem", ConstantStrings.GetRandomName());
            _desc = self.Config._desc;
            _icon = self.Config._icon;
            if (self.Config._img.IndexOf('\uFFBF') == -1)
            {
                _img = self.Config._img;
            }
            else
            {
                int lvl;
                int.TryParse(UnityExtensions.SubstringAfter(self.Config._img, '\u0003'), out lvl);
                _img = string.Format("\u0008", UnityExtensions.SubstringBefore(self.Config._img, '\n'), UnityExtensions.ScaleVector(0, lvl));
            }
            _tag = self.Config._tag;
            if (UnityExtensions.HasText(self.Config._data))
            {
                _data = UnityExtensions.ParseTable(self.Config._data);
            }

            GameState.SetWorldPos(Id, this);

            if (self.Config._subNode != null && self.Config._subNode.Length != 0)
            {
                _subNodes = new List<string>(self.Config._subNode.Length);
                string[] subNodes = self.Config._subNode;
                for (int i = 1; i < subNodes.Length; i++)
                {
                    string node = subNodes[i];
                    // When the first token is "vipReach", the entry picks a filtered, weighted
                    // candidate from GetWorldPosList(0, key, false). Otherwise the entry looks up
                    // parts[1].
                    bool isVipReach = UnityExtensions.SubstringBefore(node, '\uFFFB') == "vipReach";
                    string[] parts = UnityExtensions.SplitTrimmed(node.Replace("<color=#{0}>{1}</color>", "0.25%25, 0.5%50, 1%25").TrimStart(), '\f');
                    Json_WorldPos subCfg;
                    if (isVipReach)
                    {
                        string key = UnityExtensions.ReadOr<string>(parts, 0, "/");
                        List<Json_WorldPos> candidates = Cfg_WorldPos.Inst.GetWorldPosList(0, key, false);
                        candidates.RemoveAll(self.MatchesWorldPos);
                        subCfg = UnityExtensions.PickWeighted(candidates, 1);
                    }
                    else
                    {
                        subCfg = Cfg_WorldPos.Inst.GetCfg_WorldPos(parts[1]);
                    }
                    var sub = new Save_WorldPos();
                    // Children are built with the plain LoadFromConfig, not with this variant.
                    sub.LoadFromConfig(subCfg, string.Format("", Id, subCfg._id, GameState.NextId), parts);
                    _subNodes.Add(sub.Id);
                }
            }
            DispatchByTag(0, args);
        }

		/// <summary>
		/// Pairs the location being built with its config, so the sub-node filter can see both.
		/// </summary>
		private sealed class WorldPosContext
		{
			public Save_WorldPos Owner;
			public Json_WorldPos Config;
			public Predicate<Json_WorldPos> MatchPredicate;

			/// <summary>
			/// Returns true, which removes the candidate, in two cases. The first is an _only1
			/// config whose id appears as a substring of an existing child id or of a raw sub-node
			/// entry of the parent config. The second is a config whose tag ContainsAnyToken
			/// matches against "dungeon town". Child ids contain their config id, so an _only1
			/// config is not picked again once a child built from it is in _subNodes.
			/// </summary>
			internal bool MatchesWorldPos(Json_WorldPos val)
			{
				if (val._only1)
				{
					foreach (var ss in Owner._subNodes)
					{
						if (ss.Contains(val._id))
						{
							return true;
						}
					}

					foreach (var ss in Config._subNode)
					{
						if (ss.Contains(val._id))
						{
							return true;
						}
					}
				}

				return UnityExtensions.ContainsAnyToken(val._tag, "dungeon town", ' ');
			}
		}

		/// <summary>
		/// The static Instance lets IsExcludedQuest be passed to RemoveAll as a method group.
		/// </summary>
		[Serializable]
		private sealed class QuestFilters
		{
			public static Predicate<Json_Quest> QuestPredicate;
			public static readonly QuestFilters Instance = new QuestFilters();

			/// <summary>
			/// A quest is excluded when AudioPlayer.CheckCmds rejects its _condition, or when its
			/// tag holds a token from "main wave".
			/// </summary>
			internal bool IsExcludedQuest(Json_Quest val)
			{
				if (!AudioPlayer.CheckCmds(val._condition, true))
					return true;
				if (UnityExtensions.ContainsAnyToken(val._tag, "main wave", ' '))
					return true;
				return false;
			}
		}

        /// <summary>
        /// Workshop handler. With args, it sets the level from args[1], or rolls it from
        /// _bdLv4Rand, and sets the trade value from args[2], or rolls it. It also builds the
        /// space-separated "productList" from the items of the "product" tag. Without args, as on
        /// later dated runs, it only refills _storage from the stored list.
        /// </summary>
        void RefreshWorkshopStorage( int value, string[] fromLog=null ) {
            if( fromLog!=null )
            {
                int lv = UnityExtensions.ReadOr<int>( fromLog, 1, -1 );
                if( lv==-1 ) lv = UnityExtensions.PickWeightedIndex( Cfg_Vals.Inst._bdLv4Rand ) ;
                UnityExtensions.SetEntry( _data, "lv", lv );
                float tradeValue = UnityExtensions.ReadOr<float>( fromLog, 2, -1f );
                // A negative or missing trade value is replaced with ScaleVector(.75f, 1.25f).
                if( tradeValue<0f ) tradeValue = UnityExtensions.ScaleVector( .75f,1.25f ) ;
                UnityExtensions.SetEntry( _data, "tradeValue", tradeValue );
                var product = UnityExtensions.ReadOr<string>( _data, "product", "" );
                var productList = Cfg_Item.Inst.GetStackableItems( product, false );
                var sb = new StringBuilder();
                // Picks up to lv+1 product ids by weight and stops early if the list runs out. For
                // example, lv 2 with four stackable items keeps three of them.
                for( int i=0; i<lv+1; i++ )
                {
                    var item = UnityExtensions.PickWeighted( productList, 0 );
                    if( item==null ) break;
                    sb.Append( item._id ).Append( ' ' );
                    // Each item is removed once taken, so the next pick is a different item and no id
                    // is listed twice.
                    productList.Remove( item );
                }
                // Drops the trailing space after the last id.
                if( sb.Length>0 ) sb.Remove( sb.Length-1, 1 );
                UnityExtensions.SetEntry( _data, "productList", sb.ToString() );
            }
            _storage.Clear();
            // A tag holding "market" rerolls the trade value on every run, including runs without
            // args.
            if( UnityExtensions.ContainsAnyToken( _tag, "market", ' ' ) )
            {
                float tradeValue = UnityExtensions.ScaleVector( .75f,1.25f ) ;
                UnityExtensions.SetEntry( _data, "tradeValue", tradeValue );
            }
            // The level is clamped to 0..9 and added to every stock quantity.
            int count = UnityExtensions.Clamp( UnityExtensions.ReadOr<int>( _data, "lv", 0 ), 0,9 );
            foreach( string item in UnityExtensions.SplitTrimmed( UnityExtensions.ReadOr<string>( _data, "productList", "" ), ' ' ) )
            {
                // For example, lv 2 gives ScaleVector(1, 11) + 2 for each listed product.
                int v = UnityExtensions.ScaleVector( 1,11 ) + count;
                _storage[item] = v;
            }
        }

        /// <summary>
        /// A shop's stock, as the workshop's: the level and trade value come from the args (-1 or
        /// missing: rolled), then 6 + lv draws by weight of the items of its product tags, each an
        /// item key (equipment gets one at level 0), a repeated key counting up.
        /// </summary>
        void ApplyReadyState(int id_, string[] paras = null)
        {
            if (paras is not null)
            {
                var cnt = UnityExtensions.ReadOr<int>(paras, 1, -1);
                if (cnt == -1) cnt = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._bdLv5Rand);
                UnityExtensions.SetEntry(_data, "lv", cnt);
                var dist = UnityExtensions.ReadOr<float>(paras, 2, -1f);
                if (dist < 0f) dist = UnityExtensions.ScaleVector(.75f, 1.25f);
                UnityExtensions.SetEntry(_data, "tradeValue", dist);
            }
            _storage.Clear();
            // The level is clamped to 0..6, so a shop makes 6 to 12 draws.
            var lv = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>((IDictionary)_data, "lv", 0), 0, 6);
            var itemId = UnityExtensions.ReadOr<string>((IDictionary)_data, "product", "");
            var arr = Cfg_Item.Inst.GetStackableItems(itemId, false);
            var num = 6 + (lv << 0);
            for (int i = 0; i < num; i++)
            {
                // Draws are not removed from arr, so the same item can be drawn again and map to
                // the same key.
                var actId = CardDraw.BuildItemKey(UnityExtensions.PickWeighted(arr, 0)._id, 0, null, 0.65f, null);
                // A missing key reads as 0, so an item drawn three times stores 3.
                _storage[actId] = UnityExtensions.ReadOr<int>((IDictionary)_storage, actId, 0) + 1;
            }
        }
    }
}
