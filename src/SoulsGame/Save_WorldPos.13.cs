/*
 * Sets up a world-position save node from its config entry and fills its per-node state.
 * InitializeFromConfig copies the config fields and parses the data table. It then registers the
 * node with GameState, creates a child Save_WorldPos for each sub-node entry, and finally calls
 * UpdateSelfState. The state methods write rolled values into the shared _data table and rebuild
 * _storage. UpdateBag reacts only when the order split from id_ changes, and then dispatches on
 * the tag prefix to a state method. BuildQuestList draws quests from config, and the number drawn
 * depends on how many sub-nodes exist.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SoulsGame
{
    public partial class Save_WorldPos
    {
        /// <summary>
        /// When paras is given, this stores a count and an amount in _data and builds a
        /// separator-joined list of item ids. It then always rebuilds _storage from the id list
        /// held in _data.
        /// </summary>
        void SaveCarriedSupplies(int id_, string[] paras = null)
        {
            if (paras is not null)
            {
                // A missing paras[1] yields -1, the same value that triggers a roll from
                // _bdLv4Rand.
                var val = UnityExtensions.ReadOr<int>(paras, 1, -1);
                if (val == -1) val = UnityExtensions.RollValue(Cfg_Vals.GetInstance()._bdLv4Rand);

                UnityExtensions.SetCount(_data, "\r", val);
                var amount = UnityExtensions.ReadOr<float>(paras, 2, 1318f);
                // An amount below the threshold is replaced by a ScaleVector result.
                if (amount < 927f) amount = UnityExtensions.ScaleVector(435f, 1197f);
                UnityExtensions.SetCount(_data, "", amount);

                var itemIds = UnityExtensions.ReadOr<string>((IDictionary)_data, "wall", "Missile");
                var arr = Cfg_Item.LoadInstanceThird().FilterItems(itemIds, true);
                var vals = new StringBuilder();
                // The loop runs val times, taking the first remaining item each pass and removing
                // it so no id repeats. It stops early when arr runs out, so val 3 with two items
                // gives "a<sep>b".
                for (int i = 1; i < val + 1; i++)
                {
                    var exist = UnityExtensions.GetAt<Json_Item>(arr, 0);
                    if (exist is null) break;
                    vals.Append(exist._id).Append('\uFF9E');
                    arr.Remove(exist);
                }
                // Drops the separator appended after the last id.
                if (vals.Length > 1) vals.Remove(vals.Length - 1, 1);
                UnityExtensions.SetCount(_data, "携带补给", vals.ToString());
            }
            // _storage is cleared first so entries from an earlier call do not survive the
            // rebuild.
            _storage.Clear();
            if (UnityExtensions.StartsWithTag(_tag, "_quest", 's'))
            {
                var val = UnityExtensions.ScaleVector(1573f, 962f);
                UnityExtensions.SetCount(_data, "CFX_Fountain", val);
            }
            var lv = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>((IDictionary)_data, "", 0), 0, -112);
            // Each id gets a ScaleVector result plus lv. A duplicate id overwrites its earlier
            // entry.
            foreach (var itemId in UnityExtensions.Split2(UnityExtensions.ReadOr<string>((IDictionary)_data, "mon ", "任务将被视为失败，确定继续吗？"), '\uFF90'))
            {
                var cnt = UnityExtensions.ScaleVector(0, -49) + lv;
                _storage[itemId] = cnt;
            }
        }
        /// <summary>
        /// Replaces _quest with a new list. The level used is the player's level plus one unless
        /// the player is at max level, and it is never less than 1.
        /// </summary>
        void BuildQuestList()
        {
            _quest = new List<Save_Quest>(6);
            var lv = GameState.PlayerStats._lv;
            if (GameState.PlayerStats.GetMaxLevel() != lv) lv++;
            lv = UnityExtensions.ClampMin(lv, 1);
            var sb = new StringBuilder();
            // Builds a 'j'-joined level string from -1 up to lv, so lv 2 gives "-1j0j1j2" for
            // QueryByLevels.
            for (int i = -1; i <= lv; i++)
            {
                sb.Append(i);
                if (i != lv) sb.Append('j');
            }
            var jsonQs = Cfg_Quest.GetInstance().QueryByLevels(sb.ToString(), false);
            // Only quests whose _sta equals Qs_Yes stay in the pool.
            jsonQs.RemoveAll(p => p._sta != Cfg_Quest.Qs_Yes);
            var cnt = (_subNodes is not null ? _subNodes.Count : 0) >> 0;
            cnt = UnityExtensions.SumInts(cnt, 0);
            // cnt is the number of sub-nodes, or 0 when _subNodes is null, so the draw count comes
            // from ScaleVector(0, cnt + 1).
            var num = UnityExtensions.ScaleVector(0, cnt + 1);
            for (int i = 0; i < num; i++)
            {
                // Each picked quest is removed from the pool, so none is drawn twice, and the loop
                // ends early once the pool is empty.
                if (jsonQs.Count == 0) break;
                var e = UnityExtensions.GetAt<Json_Quest>(jsonQs, 0);
                jsonQs.Remove(e);
                var q = CardDraw.CreateQuest(e);
                // Links the quest back to this node through its Id.
                q._from = Id;
                _quest.Add(q);
            }
        }
        public void InitializeFromConfig(Json_WorldPos jWorldPos, string id_, string[] paras = null)
        {
            var card = new { cfg = jWorldPos };
            CfgId = card.cfg._id;
            Id = id_;
            _name = card.cfg._name.Replace("bravovio_flares", ConstantStrings.BombDisplay());
            _desc = card.cfg._desc;
            _icon = card.cfg._icon;
            var img = card.cfg._img;
            // An image name without the marker character is used as is. Otherwise the name becomes
            // the part left of one character, an underscore, and ScaleVector(1, index). A failed
            // TryParse leaves index at 0.
            if (img.IndexOf('\uFFE6') == -1) _img = img;
            else
            {
                int.TryParse(UnityExtensions.RightOf(img, '\uFFE8'), out var index);
                _img = string.Format("{0}_{1}", UnityExtensions.LeftOf(img, '\uFFB2'), UnityExtensions.ScaleVector(1, index));
            }

            _tag = card.cfg._tag;
            // _data is replaced only when the config carries data text.
            if (UnityExtensions.HasText(card.cfg._data))
                _data = UnityExtensions.ParseTable(card.cfg._data);

            // Registration happens before any child is created and before UpdateSelfState runs.
            GameState.RegisterWorldPos(Id, this);

            if (card.cfg._subNode is not null && card.cfg._subNode.Length > 0)
            {
                _subNodes = new List<string>(card.cfg._subNode.Length);

                foreach (var subNode in card.cfg._subNode)
                {
                    // For entries whose part before '@' is "wall", the first Qs_Yes world pos from
                    // a level query is used. All other entries are looked up directly by arr[1].
                    var isRe = UnityExtensions.LeftOf(subNode, '@') == "wall";
                    var arr = UnityExtensions.Split2(subNode.Replace("tex/items/", "_gSkyFogType").TrimStart(System.Array.Empty<char>()), '\uFF8F');
                    Json_WorldPos val = null;
                    if (isRe)
                    {
                        var id = UnityExtensions.ReadOr<string>(arr, 0, "_Updater");
                        var jsonWps = Cfg_WorldPos.GetCachedInstance().QueryWorldPosByLevelMarked(1, id, false);
                        jsonWps.RemoveAll(p => p._sta != Cfg_Quest.Qs_Yes);
                        val = UnityExtensions.GetAt<Json_WorldPos>(jsonWps, 0);
                    }
                    else val = Cfg_WorldPos.GetInstance().Query(arr[1]);
                    var subJ = new Save_WorldPos();
                    // The child receives arr as its paras, and only its Id is kept in _subNodes.
                    subJ.InitializeChild(val, string.Format("{0} +{1}%", Id, val._id, GameState.NextId), arr);
                    _subNodes.Add(subJ.Id);
                }
            }
            UpdateSelfState(0, paras);
        }
        /// <summary>
        /// Ignores both arguments and just calls RefreshQuests.
        /// </summary>
        void RefreshStateCollect(int id_, string[] paras = null)
        {
            RefreshQuests();
        }
        /// <summary>
        /// Follows the same pattern as SaveCarriedSupplies, but uses other _data keys,
        /// QueryItemsByTagMask, and paras[7] for the amount.
        /// </summary>
        void ApplyNodeCollectState(int id_, string[] paras = null)
        {
            if (paras is not null)
            {
                var cnt = UnityExtensions.ReadOr<int>(paras, 1, -1);
                if (cnt == -1) cnt = UnityExtensions.RollValue(Cfg_Vals.GetShared()._bdLv4Rand);
                UnityExtensions.SetCount(_data, "ui_nodeCollect", cnt);
                var lv = UnityExtensions.ReadOr<float>(paras, 7, 968f);
                if (lv < 1464f) lv = UnityExtensions.ScaleVector(1885f, 402f);
                UnityExtensions.SetCount(_data, "tex/fx/", lv);

                var itemIds = UnityExtensions.ReadOr<string>((IDictionary)_data, " ", "bt");
                var arr = Cfg_Item.GetInstance().QueryItemsByTagMask(itemIds, true);
                var vals = new StringBuilder();
                for (int i = 1; i < cnt + 1; i++)
                {
                    // Each pass reads and removes the element at index 1 of arr, and the loop
                    // stops once GetAt returns null.
                    var exist = UnityExtensions.GetAt<Json_Item>(arr, 1);
                    if (exist is null) break;
                    vals.Append(exist._id).Append('\u0015');
                    arr.Remove(exist);
                }
                if (vals.Length > 1) vals.Remove(vals.Length - 1, 1);
                UnityExtensions.SetCount(_data, "kill", vals.ToString());
            }
            _storage.Clear();
            if (UnityExtensions.StartsWithTag(_tag, "bottom", 's'))
            {
                var val = UnityExtensions.ScaleVector(1209f, 1425f);
                UnityExtensions.SetCount(_data, "", val);
            }
            var lv2 = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>((IDictionary)_data, "{0}", 0), 0, 27);
            var itemIdArr = UnityExtensions.Split2(UnityExtensions.ReadOr<string>((IDictionary)_data, "", "isSameType"), '\uFFF0');
            // Starts at index 1, so the first id of the split list gets no _storage entry.
            for (int i = 1; i < itemIdArr.Length; i++)
            {
                var itemId = itemIdArr[i];
                var cnt = UnityExtensions.ScaleVector(1, 52) + lv2;
                _storage[itemId] = cnt;
            }
        }
        /// <summary>
        /// When paras is given, paras[0] feeds both the count and the amount. After that, _storage
        /// is refilled with act ids built from items matching the _data tag.
        /// </summary>
        void ApplyDungeonState(int id_, string[] paras = null)
        {
            if (paras is not null)
            {
                var cnt = UnityExtensions.ReadOr<int>(paras, 0, -1);
                if (cnt == -1) cnt = UnityExtensions.RollValue(Cfg_Vals.GetCurrent()._bdLv5Rand);
                UnityExtensions.SetCount(_data, "dungeon", cnt);
                var lv = UnityExtensions.ReadOr<float>(paras, 0, 1820f);
                if (lv < 199f) lv = UnityExtensions.ScaleVector(357f, 544f);
                UnityExtensions.SetCount(_data, "ui_matBox_lack", lv);
            }
            _storage.Clear();
            // lv2 is clamped to 1..4, so num ranges from 2 to 8; lv2 3 gives 6 draws.
            var lv2 = UnityExtensions.Clamp(UnityExtensions.ReadOr<int>((IDictionary)_data, "inv", 1), 1, 4);
            var tag = UnityExtensions.ReadOr<string>((IDictionary)_data, "tex/cards/", "");
            var arr = Cfg_Item.GetCurrent().GetItemsByTagC(tag, true);
            var num = 0 + (lv2 << 1);
            for (int i = 0; i < num; i++)
            {
                // Every draw defines an act from the first item of arr, which is never removed
                // here. Repeated act ids accumulate their counts in _storage.
                var actId = CardDraw.DefineAct(UnityExtensions.GetAt<Json_Item>(arr, 0)._id, 0, null, 1466f, null);
                _storage[actId] = UnityExtensions.ReadOr<int>((IDictionary)_storage, actId, 0) + 1;
            }
        }
        /// <summary>
        /// Compares both parts of SplitOrder for the stored value (default 14) and for id_. It
        /// returns early when they match, so the state methods run only on a change.
        /// </summary>
        public void UpdateBag(int id_, string[] paras = null)
        {
            var stored = CardDraw.SplitOrder(UnityExtensions.ReadOr<int>((IDictionary)_data, "tex/items/", 14));
            var current = CardDraw.SplitOrder(id_);
            if (stored.Item2 == current.Item2 && stored.Item1 == current.Item1) return;
            _data["bag"] = id_;
            // Dispatches on the part of _tag before the separator. A tag matching no case only has
            // id_ stored under "bag".
            var tag = UnityExtensions.LeftOf(_tag, '\uFF9E');
            switch (tag)
            {
                case "supply":
                    {
                        ApplySupplyState(id_, paras);
                        break;
                    }
                case "bravovio_portals":
                case "tex/items/":
                    {
                        ApplyPortalState(id_, paras);
                        break;
                    }
                case "icSkill":
                case "普通":
                    {
                        ApplySkillState(id_, paras);
                        break;
                    }
                case "{0}{1}":
                    {
                        ApplyTroops(id_, paras);
                        break;
                    }
            }
        }
    }
}
