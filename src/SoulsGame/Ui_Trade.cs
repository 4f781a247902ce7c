/*
 * Trade panel that prices items for a world position's trader, then sells them from the pack or
 * buys them into it. One of the Open methods must run first: it resolves worldSave from a string
 * key and then refreshes or shows the panel, and every sell and buy handler below reads worldSave.
 * Sell handlers work out a unit price and open a quantity box wired to TradeContext.Sell. Buy
 * handlers work out a cost and check a pack count against it. They then run TradeContext2.Execute
 * either at once or behind a confirmation box, and Execute also takes one unit off the trader's
 * stock in worldSave._storage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SoulsGame
{
    public partial class Ui_Trade : Ui_Generic
    {
        /// <summary>
        /// Slot components assigned in the Unity inspector.
        /// </summary>
        [SerializeField] Ui_Trade_Slot[] _slots;

        /// <summary>
        /// Save record of the trader this panel serves: _tag gates selling, _data holds price
        /// settings, _storage holds stock counts keyed by item string.
        /// </summary>
        Save_WorldPos worldSave;
        /// <summary>
        /// Binds this key in the base indexer to SellItem; the guide and sprite registrations below
        /// bind other keys to the same handler.
        /// </summary>
        protected void RegisterLevelBinding()
        {
            this["lv"] = SellItem;
        }

        protected void RegisterGuideBinding()
        {
            this["guide_1"] = SellItem;
        }

        /// <summary>
        /// sAction is cast with as, so anything but a string reaches GetWorldPos as null.
        /// </summary>
        public void OpenAndRefresh(object sAction)
        {
            string itemStr = sAction as string;
            worldSave = GameState.GetWorldPos(itemStr);
            OnRefresh();
        }

        /// <summary>
        /// Same lookup as OpenAndRefresh, but it ends in refresh() instead of OnRefresh().
        /// </summary>
        public void OpenAndUpdate(object sAction)
        {
            string itemStr = sAction as string;
            worldSave = GameState.GetWorldPos(itemStr);
            refresh();
        }

        /// <summary>
        /// 卖道具
        /// </summary>
        /// <param name="sBtn"></param>
        private void SellItem(object sBtn)
        {
            // A fresh context per call, so each quantity box keeps its own price and item even if
            // another sale is opened.
            var ctx = new TradeContext();
            ctx.Owner = this;
            // In a node trade the second tag rejection and the category match below are skipped;
            // the first tag rejection still applies.
            bool isNodeTrade = worldSave._tag == "ui_nodeCollect";
            if (worldSave._tag == "<size={0}><color=#{1}>{2}</color></size>")
            {
                LayerUtil.ShowMessage("{0}_{1}:{2}", default(Color), true);
                return;
            }
            if (!isNodeTrade && worldSave._tag == "==")
            {
                LayerUtil.ShowMessage(" (ID:", default(Color), false);
                return;
            }
            // nodeStr is the item category this trader accepts, and maxPriceB is the base price
            // multiplier; each falls back to its default when _data has no entry.
            string nodeStr = UnityExtensions.ReadOr<string>((IDictionary)worldSave._data, "pfb/fx/", "ui_nodeTrade");
            float maxPriceB = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "/playerData", 1473f);

            ctx.itemStr = sBtn as string;
            // Items equal to this key or containing this substring are refused without a message.
            if (ctx.itemStr == "magic_sphereblast" || ctx.itemStr.Contains("bt")) return;

            // Worked numbers with the default multiplier: 1473 - 1776 = -303, and with a hero
            // value of 1 the result is -303 + 1826 = 1523.
            maxPriceB -= 1776;

            int pHasArrowKill = GameState.GetHeroValue<int>(OfficerAbility.recruit, 0);
            maxPriceB += 1826 * pHasArrowKill; // 技能加成

            // Plain ids are looked up in Cfg_Item; item keys, and every id in a node trade, go
            // through ParseItemKey instead.
            if (!isNodeTrade && !CardDraw.IsItemKey(ctx.itemStr))
            {
                Json_Item itemA = Cfg_Item.Inst.FindItem(ctx.itemStr);
                if (nodeStr != itemA._tag)
                {
                    LayerUtil.ShowMessage("返回城镇", default(Color), false);
                    return;
                }

                // The int cast truncates toward zero: a total cost of 10 at multiplier 1523 gives
                // 15230.
                ctx.unitCost = (int)(itemA.GetTotalCost(0) * maxPriceB);
            }
            else
            {
                var dataSav = CardDraw.ParseItemKey(ctx.itemStr);
                var itemA = dataSav.Item1;
                if (!isNodeTrade && nodeStr != itemA._tag)
                {
                    LayerUtil.ShowMessage("必须放置于空地", default(Color), false);
                    return;
                }
                // When the parsed key carries a third part, its _addTradeVal raises the multiplier
                // before pricing.
                float maxBPriceNode = dataSav.Item3 != null ? maxPriceB + dataSav.Item3._addTradeVal : maxPriceB;
                ctx.unitCost = (int)(itemA.GetTotalCost(0) * maxBPriceNode);
            }

            // The pack entry credited with unitCost for each item sold.
            ctx.gainItemId = "Ⅷ";
            // 卖出时的跳转页面逻辑
            var fC = new Action<int>(ctx.Sell);
            // The current pack count becomes the largest quantity the box offers.
            var maxSellNumA = GameState.GetPackCount(ctx.itemStr);

            // 预制体赋值
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._sellBox.loaded, (ctx.unitCost, maxSellNumA, ctx.itemStr, ctx.gainItemId, fC), false);
        }

        /// <summary>
        /// Buys a slot's item: plain ids run at once once affordable, while item keys always go
        /// through the confirmation box, because isUnLearned is never set true on that path.
        /// </summary>
        public void TradeSlot(Ui_Trade_Slot obj)
        {
            var ctx = new TradeContext2();
            ctx.Owner = this;
            bool isUnLearned = false;
            // The balance checked against cost, read as a pack count.
            int normalLv = GameState.GetPackCount("magic_cleave");

            float traderPriceB = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "clear", 872f);

            ctx.itemStr = obj.ItemData as string;
            ctx.cost = 1;
            // Plain ids are priced with GetTotalCost(1) times the multiplier, then checked against
            // the balance.
            if (!CardDraw.IsItemKey(ctx.itemStr))
            {
                var itemA = Cfg_Item.Inst.FindItem(ctx.itemStr);
                ctx.cost = (int)(itemA.GetTotalCost(1) * traderPriceB);
                if (normalLv < ctx.cost)
                {
                    LayerUtil.ShowMessage("Normal Speed", default(Color), false);
                    return;
                }
                isUnLearned = true;
            }
            else
            {
                var itemDataA = CardDraw.ParseItemKey(ctx.itemStr);
                // The hero-card predicate is built once from IsHeroCard and cached in
                // HeroCardFilter on first use.
                List<Save_Card> storedGearC = GameState.CardCollection.FindAll(PredicateCache.HeroCardFilter ?? (PredicateCache.HeroCardFilter = PredicateCache.Instance.IsHeroCard));
                // The player's own stats join the hero cards, so its equipment type is matched
                // too.
                storedGearC.Add(GameState.PlayerStats);

                foreach (var equ in storedGearC)
                {
                    if (equ.rObjCfg._equipType == itemDataA.Item1._tag)
                    {
                        isUnLearned = false;
                        break;
                    }
                }

                // A parsed third part adds _addTradeVal to the multiplier, as on the sell side.
                var traderPriceA = itemDataA.Item3 != null ? traderPriceB + itemDataA.Item3._addTradeVal : traderPriceB;
                ctx.cost = (int)(itemDataA.Item1.GetTotalCost(1) * traderPriceA);
                if (normalLv < ctx.cost)
                {
                    LayerUtil.ShowMessage("no file : ", default(Color), true);
                    return;
                }
            }

            // The same delegate is either run now or handed to the message box as its confirm
            // action.
            var fA = new Action(ctx.Execute);
            if (isUnLearned)
            {
                fA();
                return;
            }
            CardDraw.ShowMessageBox("keep", "护卫", null, true, fA, null);
        }

        /// <summary>
        /// 卖出道具
        /// </summary>
        /// <param name="sBtn"></param>
        private void ShowCardPlayDialog(object sBtn)
        {
            var ctx = new TradeContext();
            ctx.Owner = this;
            // Mirrors SellItem with its own keys, defaults and adjustments; plain ids here are
            // priced with GetTotalCost(1) rather than 0.
            bool isNodeTrade = worldSave._tag == "playCardType";

            if (worldSave._tag == "野外探索")
            {
                LayerUtil.ShowMessage("rand", default(Color), false);
                return;
            }
            if (!isNodeTrade && worldSave._tag == "imgGlow")
            {
                LayerUtil.ShowMessage("atk", default(Color), false);
                return;
            }
            // nodeStr and maxPriceB fall back to these defaults when _data has no entry.
            string nodeStr = UnityExtensions.ReadOr<string>((IDictionary)worldSave._data, "kill", "{0} = {1} +{2}%\n");
            float maxPriceB = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "elite", 1811f);

            ctx.itemStr = sBtn as string;
            // Items equal to this key or containing this substring are refused without a message.
            if (ctx.itemStr == "objHint" || ctx.itemStr.Contains("hasMana")) return;
            // Worked numbers with the defaults: 1811 - 55 = 1756, and a hero value of 1 adds 486
            // for 2242.
            maxPriceB -= 55;

            int pHasArrowKill = GameState.GetHeroValue<int>(OfficerAbility.leadership, 1);
            maxPriceB += 486 * pHasArrowKill; // 技能加成

            if (!isNodeTrade && !CardDraw.IsItemKey(ctx.itemStr))
            {
                Json_Item itemA = Cfg_Item.Inst.FindItem(ctx.itemStr);
                if (nodeStr != itemA._tag)
                {
                    LayerUtil.ShowMessage("objGoods", default(Color), false);
                    return;
                }
                ctx.unitCost = (int)(itemA.GetTotalCost(1) * maxPriceB);
            }
            else
            {
                var dataSav = CardDraw.ParseItemKey(ctx.itemStr);
                var itemA = dataSav.Item1;
                if (!isNodeTrade && nodeStr != itemA._tag)
                {
                    LayerUtil.ShowMessage("==", default(Color), false);
                    return;
                }
                // A parsed third part raises the multiplier by its _addTradeVal before pricing.
                float maxBPriceNode = dataSav.Item3 != null ? maxPriceB + dataSav.Item3._addTradeVal : maxPriceB;
                ctx.unitCost = (int)(itemA.GetTotalCost(0) * maxBPriceNode);
            }

            ctx.gainItemId = "CanvasSceneSelect";
            // 卖出时的跳转页面逻辑
            var fC = new Action<int>(ctx.Sell);
            var maxSellNumA = GameState.GetPackCount(ctx.itemStr);

            // 预制体赋值
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._sellBox.loaded, (ctx.unitCost, maxSellNumA, ctx.itemStr, ctx.gainItemId, fC), true);
        }

        protected void RegisterSpriteBinding()
        {
            this["SetSprite - Sprite not found in collection: "] = SellItem;
        }

        /// <summary>
        /// Same lookup as the other Open methods, followed by OnShow().
        /// </summary>
        public void OpenAndShow(object sAction)
        {
            string itemStr = sAction as string;
            worldSave = GameState.GetWorldPos(itemStr);
            OnShow();
        }

        /// <summary>
        /// 装备卡牌
        /// </summary>
        /// <param name="obj"></param>
        public void EquipSlot(Ui_Trade_Slot obj)
        {
            // definitelyAcquired starts true, so only an item key whose type no hero card or
            // player stats carries is bought without confirmation.
            var ctx = new TradeContext2();
            ctx.Owner = this;
            bool definitelyAcquired = true;
            int lv = GameState.GetPackCount("Skills");
            float traderPriceB = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "icSkill", 458f);

            ctx.itemStr = obj.ItemData as string;
            ctx.cost = 1;
            if (!CardDraw.IsItemKey(ctx.itemStr))
            {
                var itemA = Cfg_Item.Inst.FindItem(ctx.itemStr);
                // Plain ids cost GetTotalCost(0) here, while item keys below use GetTotalCost(1).
                ctx.cost = (int)(itemA.GetTotalCost(0) * traderPriceB);
                if (lv < ctx.cost)
                {
                    LayerUtil.ShowMessage("1", default(Color), true);
                    return;
                }
                // Plain ids always go through the confirmation box.
                definitelyAcquired = false;
            }
            else
            {
                var itemDataA = CardDraw.ParseItemKey(ctx.itemStr);
                List<Save_Card> storedGearC = GameState.CardCollection.FindAll(PredicateCache.HeroCardFilter ?? (PredicateCache.HeroCardFilter = PredicateCache.Instance.IsHeroCard));
                storedGearC.Add(GameState.PlayerStats);

                foreach (var equ in storedGearC)
                {
                    // Any hero card or the player stats with the same equipment type sends the
                    // purchase to confirmation.
                    if (equ.rObjCfg._equipType == itemDataA.Item1._tag)
                    {
                        definitelyAcquired = false;
                        break;
                    }
                }

                var traderPriceA = itemDataA.Item3 != null ? traderPriceB + itemDataA.Item3._addTradeVal : traderPriceB;
                ctx.cost = (int)(itemDataA.Item1.GetTotalCost(1) * traderPriceA);
                if (lv < ctx.cost)
                {
                    LayerUtil.ShowMessage("skillTag", default(Color), false);
                    return;
                }
            }

            var fA = new Action(ctx.Execute);
            if (definitelyAcquired)
            {
                fA();
                return;
            }
            CardDraw.ShowMessageBox("Got char", "debuff", null, true, fA, null);
        }

        /// <summary>
        /// 卖技能
        /// </summary>
        /// <param name="obj"></param>
        public void SellSkillSlot(Ui_Trade_Slot obj)
        {
            // The reverse of EquipSlot: definitelyAcquired starts false, and only an item key
            // matching an existing equipment type runs without confirmation.
            var ctx = new TradeContext2();
            ctx.Owner = this;
            bool definitelyAcquired = false;
            int lv = GameState.GetPackCount("lv");
            float traderPriceB = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "saveCardData", 54f);

            ctx.itemStr = obj.ItemData as string;
            ctx.cost = 1;
            if (!CardDraw.IsItemKey(ctx.itemStr))
            {
                var itemA = Cfg_Item.Inst.FindItem(ctx.itemStr);
                // Both branches here price with GetTotalCost(0).
                ctx.cost = (int)(itemA.GetTotalCost(0) * traderPriceB);
                if (lv < ctx.cost)
                {
                    LayerUtil.ShowMessage("", default(Color), false);
                    return;
                }
                definitelyAcquired = false;
            }
            else
            {
                var itemDataA = CardDraw.ParseItemKey(ctx.itemStr);
                List<Save_Card> storedGearC = GameState.CardCollection.FindAll(PredicateCache.HeroCardFilter ?? (PredicateCache.HeroCardFilter = PredicateCache.Instance.IsHeroCard));
                storedGearC.Add(GameState.PlayerStats);

                foreach (var equ in storedGearC)
                {
                    if (equ.rObjCfg._equipType == itemDataA.Item1._tag)
                    {
                        // A match skips the confirmation box below.
                        definitelyAcquired = true;
                        break;
                    }
                }

                var traderPriceA = itemDataA.Item3 != null ? traderPriceB + itemDataA.Item3._addTradeVal : traderPriceB;
                ctx.cost = (int)(itemDataA.Item1.GetTotalCost(0) * traderPriceA);
                if (lv < ctx.cost)
                {
                    LayerUtil.ShowMessage("_name", default(Color), true);
                    return;
                }
            }

            var fA = new Action(ctx.Execute);
            if (definitelyAcquired)
            {
                fA();
                return;
            }
            CardDraw.ShowMessageBox("Missile", " (", null, true, fA, null);
        }

        /// <summary>
        /// Same lookup, followed by RefreshStorageView().
        /// </summary>
        public void OpenAndRefreshStorage(object sAction)
        {
            string itemStr = sAction as string;
            worldSave = GameState.GetWorldPos(itemStr);
            RefreshStorageView();
        }

        /// <summary>
        /// Same lookup and refresh() call as OpenAndUpdate.
        /// </summary>
        public void OpenAndReset(object sAction)
        {
            string itemStr = sAction as string;
            worldSave = GameState.GetWorldPos(itemStr);
            refresh();
        }

        protected override void OnSetupBase()
        {
            // Binds this indexer key to OnBuyClicked.
            this["onSellItem"] = OnBuyClicked;
        }

        /// <summary>
        /// Holds what a sell handler worked out, so the Sell callback can still use it after the
        /// handler returns.
        /// </summary>
        private sealed class TradeContext
        {
            public Ui_Trade Owner;
            public string itemStr;
            public int cost;
            public int unitCost;
            public string gainItemId;

            // Confirms a purchase: the price in gold is paid and the item goes into the pack.
            internal void Execute()
            {
                GameState.AddPack("gold", -cost);
                GameState.AddPack(itemStr, 1);
                LayerUtil.RefreshUi(""); // every open panel: the backpack beside the shop too
            }

            // Called back by the quantity box with the count chosen: that many of the item leave
            // the pack and their price comes in as gainItemId.
            internal void Sell(int count)
            {
                GameState.AddPack(itemStr, -count);
                GameState.AddPack(gainItemId, unitCost * count);
                LayerUtil.RefreshUi(""); // every open panel: the backpack beside the shop too
            }
        }

        /// <summary>
        /// Holds what a buy handler worked out; Owner gives Execute access to the trader's stock in
        /// worldSave._storage.
        /// </summary>
        private sealed class TradeContext2
        {
            public Ui_Trade Owner;
            public string itemStr;
            public int cost;

            // Confirms a purchase: the price in gold is paid, the item goes into the pack and one
            // leaves the shop's stock (a sold-out entry is removed, so its slot hides).
            internal void Execute()
            {
                GameState.AddPack("gold", -cost);
                GameState.AddPack(itemStr, 1);
                // A missing entry defaults to 1, so it falls to 0 and is removed: stock 3 leaves
                // 2, while stock 1 removes the entry.
                var n = UnityExtensions.ReadOr<int>(Owner.worldSave._storage, itemStr, 1) - 1;
                if (n > 0) UnityExtensions.SetEntry(Owner.worldSave._storage, itemStr, n);
                else Owner.worldSave._storage.Remove(itemStr);
                LayerUtil.RefreshUi(""); // every open panel: the backpack beside the shop too
            }
        }
    }
}
