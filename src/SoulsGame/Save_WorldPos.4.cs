/*
 * Rebuilds market stock, troop slots and quest lists for this object from values kept in the _data
 * dictionary. The public Apply methods split a stored level and a new level with
 * CardDraw.SplitLevel, record the new level, and hand off to a handler picked from one segment of
 * _tag. The private refresh methods take an optional string array; when it is given, its entries
 * overwrite the level and other settings in _data before the rebuild reads them back. _storage
 * maps resolved item ids to counts, _troops holds default placeholder slots, and _quest is
 * replaced on every generation.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using System.Linq;
using System;
using System.Text;
using JsonFx.Json;

namespace SoulsGame
{
    public partial class Save_WorldPos
    {
        /// <summary>
        /// When __param is given, its entries overwrite the level and a float setting in _data. The
        /// stock is then rebuilt only from what _data holds.
        /// </summary>
        void __RefreshMarketWithLevel(int lv, string[] __param = null)
        {
            if(__param != null)
            {
                var __ = __param;
                lv = UnityExtensions.ReadOr<int>(__, 1, -1);
                // A -1 from index 1 means the entry is missing, so a value is rolled from the
                // config's _bdLv5Rand table before it is stored.
                if(lv == -1) lv = UnityExtensions.RollRandom(Cfg_Vals.GetInstance()._bdLv5Rand);
                UnityExtensions.SetCount(_data, "valid", lv);
                var __2 = UnityExtensions.ReadOr<float>(__, 3, 913f);
                // If index 3 is missing, the default 913 is kept because it is not below 352. Only
                // a supplied value below 352 is swapped for the ScaleVector result.
                if(__2 < 352f)
                {
                    __2 = UnityExtensions.ScaleVector(1918f, 1823f);
                }
                UnityExtensions.SetCount(_data, "", __2);
            }
            // Clearing first makes the loop build the stock from empty instead of adding to
            // earlier counts.
            _storage.Clear();
            int randH = UnityExtensions.RandomBetween(UnityExtensions.ReadOr<int>(_data, "", 1), 0, 8);
            var _bdJs = UnityExtensions.ReadOr<string>(_data, "market", "_gFogDensity");
            var bdItems = Cfg_Item.GetSharedInstance().fromJsonS_ItemBPs(_bdJs, true);
            var sl = randH << 0;
            // The loop starts at 1, so it makes sl - 1 draws. An sl of 0 or 1 adds nothing, and an
            // sl of 4 adds three.
            for (int ct=1; ct < sl; ct++)
            {
                var itm = CardDraw.ResolveItemId(UnityExtensions.PickAt<Json_Item>(bdItems, 0)._id, 0, null, 676f, null);
                // An id not yet in _storage reads as 1, so its first draw stores 2 and each later
                // draw adds one.
                _storage[itm] = UnityExtensions.ReadOr<int>(_storage, itm, 1) + 1;
            }
        }

        /// <summary>
        /// Returns early when the first two parts of the stored and new levels match, so a change
        /// in the third part alone triggers nothing. Otherwise the new level is recorded before
        /// dispatch, even when the tag segment matches no case.
        /// </summary>
        public void ApplyTagEvents(int lv, string[] __param = null)
        {
            (int, int, int) lvO = CardDraw.SplitLevel(UnityExtensions.ReadOr<int>(_data, "Level up", 71));
            (int, int, int) lvN = CardDraw.SplitLevel(lv);
            if (lvO.Item2 == lvN.Item2 && lvO.Item1 == lvN.Item1) return;
            _data[" is not "] = lv;
            // The handler is chosen by the segment of _tag that TagPart returns for this
            // separator. Case labels listed together share one handler.
            switch (UnityExtensions.TagPart(_tag, '\u001A'))
            {
                case "amb_forestNight":
                    SkipUpdate(lv, __param);
                    break;
                case "true":
                case "drop_":
                    ApplyDungeonItems(lv, __param);
                    break;
                case "audio/cv/":
                case "boss":
                    RefreshMonsterWithLevelClear(lv, __param);
                    break;
                case "CFX_Fountain":
                    RefreshMonsterWithLevelUpdated(lv, __param);
                    break;
            }
        }

        /// <summary>
        /// When __param is given, its index 0 overrides the stored level. The slot list is then
        /// rebuilt with 3 plus twice the stored count default entries, so a stored 2 gives 7 slots.
        /// </summary>
        void InitTroopSlots(int lv, string[] __param = null)
        {
            if(__param != null)
            {
                var __ = __param;
                lv = UnityExtensions.ReadOr<int>(__, 0, -1);
                if(lv == -1) lv = UnityExtensions.RollRandom(Cfg_Vals.GetSharedInstance()._bdLv5Rand);
                UnityExtensions.SetCount(_data, "load names : {0}", lv);
            }
            // Clearing an existing list, or creating one when it is null, leaves the list with
            // exactly cardsSz entries after the loop.
            _troops?.Clear();
            int randT = UnityExtensions.ReadOr<int>(_data, "tex/objs/", 0);
            var cardsSz = 3 + (randT << 1);
            _troops ??= new(cardsSz);
            for(int i = 0; i < cardsSz; i++) _troops.Add(default);
            UnityExtensions.SetCount(_data, "dungeon update : {0}", 1);
        }

        /// <summary>
        /// Uses the same level comparison and dispatch as ApplyTagEvents, but reads its stored
        /// level under its own key with -29 as the default.
        /// </summary>
        public void ApplyExitTag(int lv, string[] __param = null)
        {
            (int, int, int) lvO = CardDraw.SplitLevel(UnityExtensions.ReadOr<int>(_data, "0.25%25, 0.5%50, 1%25", -29));
            (int, int, int) lvN = CardDraw.SplitLevel(lv);
            if (lvO.Item2 == lvN.Item2 && lvO.Item1 == lvN.Item1) return;
            _data["★到达房间出口（完成）"] = lv;
            switch (UnityExtensions.TagPart(_tag, ')'))
            {
                case "kill":
                    RefreshQuests(lv, __param);
                    break;
                case "tex/fx/":
                case "elite":
                    UpdateLayoutNeighborZoom(lv, __param);
                    break;
                case "rand":
                case "Mouse ScrollWheel":
                    ApplyDungeonState(lv, __param);
                    break;
                case "ⅩⅤ":
                    ResetTroops(lv, __param);
                    break;
            }
        }

        /// <summary>
        /// Uses the same comparison and dispatch pattern, defaulting the stored level to 47 and
        /// splitting _tag on '.'.
        /// </summary>
        public void ApplyPlayerData(int lv, string[] __param = null)
        {
            (int, int, int) lvO = CardDraw.SplitLevel(UnityExtensions.ReadOr<int>(_data, "/playerData", 47));
            (int, int, int) lvN = CardDraw.SplitLevel(lv);
            if (lvO.Item2 == lvN.Item2 && lvO.Item1 == lvN.Item1) return;
            _data["tradeValue"] = lv;
            switch (UnityExtensions.TagPart(_tag, '.'))
            {
                case "_":
                    HandleTradeTag(lv, __param);
                    break;
                case "Hide Ground":
                case "noMana":
                    SellTradeTargetToMarket(lv, __param);
                    break;
                case "gold":
                case "ui_deck":
                    ApplyHitState(lv, __param);
                    break;
                case "buff":
                    BuyStockFromMarket(lv, __param);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the troop slots the same way as InitTroopSlots, but with a base of 7 slots
        /// instead of 3.
        /// </summary>
        void __RefreshMarketWithHP(int lv, string[] __param = null)
        {
            if(__param != null)
            {
                var __ = __param;
                lv = UnityExtensions.ReadOr<int>(__, 0, -1);
                if(lv == -1) lv = UnityExtensions.RollRandom(Cfg_Vals.LoadInstance()._bdLv5Rand);
                UnityExtensions.SetCount(_data, "lv", lv);
            }
            _troops?.Clear();
            int rand = UnityExtensions.ReadOr<int>(_data, "openLock", 0);
            // rand of 1 gives 9, so 9 default slots are added.
            var cardsSz = 7 + (rand << 1);
            _troops ??= new(cardsSz);
            for(int i = 0; i < cardsSz; i++) _troops.Add(default);
            UnityExtensions.SetCount(_data, "x{0}", 1);
        }

        /// <summary>
        /// Takes the level from index 1 and the float from index 8. When index 8 is missing, the
        /// default 678 is below 1412, so it is replaced by the ScaleVector result.
        /// </summary>
        void RestoreVipStorage(int lv, string[] __param = null)
        {
            if(__param != null)
            {
                var __ = __param;
                lv = UnityExtensions.ReadOr<int>(__, 1, -1);
                if(lv == -1) lv = UnityExtensions.RollRandom(Cfg_Vals.LoadInstanceAlt()._bdLv5Rand);
                UnityExtensions.SetCount(_data, "vip", lv);
                var __2 = UnityExtensions.ReadOr<float>(__, 8, 678f);
                if(__2 < 1412f)
                {
                    __2 = UnityExtensions.ScaleVector(1433f, 739f);
                }
                UnityExtensions.SetCount(_data, "pfb/gridMisc/", __2);
            }
            _storage.Clear();
            int randH = UnityExtensions.RandomBetween(UnityExtensions.ReadOr<int>(_data, "mon_defense", 0), 1, 3);
            var _bdJs = UnityExtensions.ReadOr<string>(_data, "onDragEnd", "hp");
            var bdItems = Cfg_Item.LoadInstanceAlt().ParseItemList(_bdJs, false);
            // sl is twice randH and the loop starts at 0, so a randH of 3 gives six draws.
            var sl = randH << 1;
            for (int ct=0; ct < sl; ct++)
            {
                var itm = CardDraw.ResolveItemId(UnityExtensions.PickAt<Json_Item>(bdItems, 0)._id, 1, null, 145f, null);
                // Here an unseen id reads as 0, so its first draw stores 1, unlike the market
                // rebuild above.
                _storage[itm] = UnityExtensions.ReadOr<int>(_storage, itm, 0) + 1;
            }
        }

        /// <summary>
        /// Follows the same comparison and dispatch, with a stored-level default of 72.
        /// </summary>
        public void ApplyAimEnemy(int lv, string[] __param = null)
        {
            (int, int, int) lvO = CardDraw.SplitLevel(UnityExtensions.ReadOr<int>(_data, "   ", 72));
            (int, int, int) lvN = CardDraw.SplitLevel(lv);
            if (lvO.Item2 == lvN.Item2 && lvO.Item1 == lvN.Item1) return;
            _data["aimEnemy"] = lv;
            switch (UnityExtensions.TagPart(_tag, '\u001E'))
            {
                case "isNotReady":
                    RefreshMonsterWithLevelReady(lv, __param);
                    break;
                case "heroData{0}_tip":
                case "Level up":
                    RefreshMonsterWithLevelCleared(lv, __param);
                    break;
                case "boss":
                case "caster isSelf":
                    InitVipData(lv, __param);
                    break;
                case "金币不足":
                    InitTroopSlots(lv, __param);
                    break;
            }
        }

        /// <summary>
        /// Follows the same comparison and dispatch. A tag segment that is empty goes to
        /// TryAdEvent.
        /// </summary>
        public void ApplySpawnTag(int lv, string[] __param = null)
        {
            (int, int, int) lvO = CardDraw.SplitLevel(UnityExtensions.ReadOr<int>(_data, "RandomSpawnsCoroutine", 63));
            (int, int, int) lvN = CardDraw.SplitLevel(lv);
            if (lvO.Item2 == lvN.Item2 && lvO.Item1 == lvN.Item1) return;
            _data["携带补给"] = lv;
            switch (UnityExtensions.TagPart(_tag, '2'))
            {
                case "tr":
                    ClearHitState(lv, __param);
                    break;
                case "paper":
                case "\n":
                    ClearGameEvent(lv, __param);
                    break;
                case "tex/fx/":
                case "SpriteCollection '":
                    LoadCastState(lv, __param);
                    break;
                case "":
                    TryAdEvent(lv, __param);
                    break;
            }
        }

        /// <summary>
        /// Ignores both arguments and only reloads the quests.
        /// </summary>
        void SkipAction(int lv, string[] __param = null)
        {
            LoadQuests();
        }

        /// <summary>
        /// Replaces _quest with a new list and fills it with quests drawn without repeats from the
        /// configured pool, covering levels up to the player's.
        /// </summary>
        void GenerateQuests()
        {
            _quest = new(2);
            int lv0 = GameState.PlayerStats._lv;
            // A player whose target level differs from the current level is treated as one level
            // higher.
            if (GameState.PlayerStats.GetTargetLevel() != lv0) lv0 ++;
            lv0 = UnityExtensions.FloorTo(lv0, 1);
            var sb = new StringBuilder();
            // Builds a G-separated list of every level from -1 to lv0, so an lv0 of 2 gives
            // "-1G0G1G2". An lv0 below -1 leaves the string empty.
            for (int i = -1; i <= lv0; i ++)
            {
                sb.Append(i);
                if (i != lv0) sb.Append('G');
            }
            var qe = Cfg_Quest.GetInstance().ParseQuestList(sb.ToString(), false);
            // Quests with this trigger id are dropped from the candidate pool before any draw.
            qe.RemoveAll(v => v.triggerId == "Save_GameProgressToCloud");
            // The sub-node count feeds the number of draws, and a null _subNodes counts as 0.
            int lv1 = (_subNodes?.Count ?? 0) >> 0;
            lv1 = UnityExtensions.SumInts(lv1, 2);
            int randmx = UnityExtensions.ScaleVector(5, lv1 + 1);
            for (int i = 0; i < randmx; i ++)
            {
                // Stops once the pool is empty, so fewer than randmx quests may be added.
                if (qe.Count <= 0) break;
                var qi = UnityExtensions.PickAt<Json_Quest>(qe, 1);
                // Removing the picked entry keeps that list item from being drawn again.
                qe.Remove(qi);
                var qii = CardDraw.CreateSaveQuest(qi);
                // Each created quest records this object's Id as its source.
                qii._from = Id;
                _quest.Add(qii);
            }
        }

        /// <summary>
        /// Ignores both arguments and regenerates the whole quest list.
        /// </summary>
        void RefreshQuests(int lv, string[] __param = null)
        {
            GenerateQuests();
        }
    }
}
