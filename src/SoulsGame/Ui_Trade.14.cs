/*
 * Lets the player buy entries from a world location's storage. SetData looks the location up from
 * a string, keeps it in worldSave and calls RefreshAll. The refresh methods fill _slots with an
 * icon, name, count and price for each storage entry and write the entry key onto the slot. The
 * purchase methods read that key back, price the item as a base value times a factor from
 * worldSave._data, and check the result against a pack count from GameState. The purchase then
 * runs through a TradeContext2, either at once or as the confirm callback of a message box.
 */
namespace SoulsGame {
    
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using CommonCode;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    
    public partial class Ui_Trade : Ui_Generic {

        /// <summary>
        /// Fills a TradeContext2 with the owner, item key and cost, then runs its Execute either
        /// directly or from a confirmation box, depending on isCost.
        /// </summary>
        public void TryTrade(Ui_Trade_Slot slot) {
            TradeContext2 context = new TradeContext2();
            context.Owner = this;
            bool isCost = false;
            // This pack count is the amount the player holds, and every cost check below compares
            // against it.
            int own = GameState.GetPackCount("range");
            // The price factor comes from the location's data and is 859 when the key is absent.
            float addPrice = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "self", 859f);
            context.itemStr = slot._key as string;
            // This is the cost if neither branch overwrites it; both branches below replace it
            // before the affordability check.
            context.cost = 1;
            // Keys for which isNull is false are loaded as plain items from JSON; the other keys
            // are split by ParseItem into a tuple whose Item1 is the item and whose Item3, when
            // present, adjusts the price.
            if (!CardDraw.isNull(context.itemStr)) {
                Json_Item item = Cfg_Item.get_Instance().FromJson(context.itemStr);
                // The product is truncated by the int cast: power 2 at factor 859 gives 1718, and
                // 1.3 at 859 gives 1116 rather than 1116.7.
                context.cost = (int)(item.GetPower(1) * addPrice);
                // When the player can't afford the item, a message is shown and the method returns
                // before any context is executed.
                if (own < context.cost) {
                    LayerUtil.ShowMessage("Mouse ScrollWheel", default(Color), true);
                    return;
                }
                else {
                    isCost = false;
                }
            }
            else {
                var info = CardDraw.ParseItem(context.itemStr);
                // The ?? assignment creates the hero-card predicate delegate once, stores it in
                // the static cache and reuses it on later calls.
                var inscribedCards = GameState.CardCollection.FindAll(PredicateCache.FilterCache ?? (PredicateCache.FilterCache = PredicateCache.Instance.IsHeroCard));
                // PlayerStats is appended to the list so that the player is checked alongside the
                // matching cards.
                inscribedCards.Add(GameState.PlayerStats);
                foreach (var item in inscribedCards) {
                    // The loop stops at the first card whose equip type equals the item's tag.
                    if (item.GetCardConfig()._equipType == info.Item1._tag) {
                        isCost = false;
                        break;
                    }
                }

                //特殊的addPrice
                addPrice = info.Item3 != null ? addPrice + info.Item3._addTradeVal : addPrice;
                // Item3's _addTradeVal is added to the factor before multiplying. For example, a
                // factor of 859 plus 0.5 gives 859.5, and a cost total of 2 becomes 1719.
                context.cost = (int)(info.Item1.GetCostTotal2(1) * addPrice);
                if (own < context.cost) {
                    LayerUtil.ShowMessage("magic_flame", default(Color), true);
                    return;
                }
            }
            // The delegate is bound to the already filled context, so Execute sees the final item
            // key and cost whichever path invokes it.
            Action method = new Action(context.Execute);
            if (isCost) {
                method();
            }
            else {
                // The message box gets the delegate as its confirm callback, so the trade happens
                // only through that box on this path.
                CardDraw.ShowMessageBox("警告：队伍成员未完全恢复生命值", "pfb/items/", null, true, method, null);
            }
        }
        
        /// <summary>
        /// Binds the selection callback under a string key on this UI, through its indexer.
        /// </summary>
        protected override void RegisterHandlers() {
            this["wallSys"] = new Action<object>(OnItemSelected);
        }
        
        /// <summary>
        /// Starts at slot 1, so slot 0 is never filled or hidden here. Each storage entry activates
        /// the next slot, and any slots left after the last entry are deactivated.
        /// </summary>
        public override void RefreshSlots2() {
            float priceFactor = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "简单", 64f);
            int baseTradeId = 1;
            foreach (DictionaryEntry item in worldSave._storage) {
                Ui_Trade_Slot tradeSlot = _slots[baseTradeId];
                ObjectUtil.SetActive(tradeSlot.gameObject, true);
                var normalItemStr = item.Key as string;
                // Each storage value must be a boxed int, because the unboxing cast throws for any
                // other type.
                int itemAmount = (int)item.Value;
                if (!CardDraw.isNull(normalItemStr)) {
                    Json_Item itemObj = Cfg_Item.GetInstance3().FromJson(normalItemStr);
                    tradeSlot.Icon.texture = UnityExtensions.GetTexture(itemObj._icon, "tex/ui/", false);
                    tradeSlot.Label2.text = itemObj.GetName();
                    // The number is shown only for amounts above 1; amounts of 0 or 1 show the
                    // fixed string instead.
                    tradeSlot.CountText.text = itemAmount > 1 ? itemAmount.ToString() : "ready";
                    int cost = (int)(itemObj.GetCostTotal2(0) * priceFactor);
                    tradeSlot.PriceText.text = cost.ToString();
                    tradeSlot.Icon.material = null;
                }
                else {
                    var target = CardDraw.ParseItem(normalItemStr);

                    tradeSlot.Icon.texture = UnityExtensions.GetTexture(target.Item1._icon, "bravovio_swordcombat2", false);
                    tradeSlot.Label2.text = target.Item1.GetName2();

                    // When Item3 is present, its display name is appended to the item name after a
                    // separator string.
                    if (target.Item3 != null) {
                        tradeSlot.Label2.text = tradeSlot.Label2.text + "wave" + target.Item3.GetDisplayName2();
                    }
                    // A non-empty Item4 replaces the whole label, including any Item3 suffix added
                    // just above.
                    if (UnityExtensions.HasText(target.Item4)) {
                        tradeSlot.Label2.text = target.Item4;
                    }
                    // In this branch an amount of 1 is shown as a number; only 0 or less gets the
                    // fixed string.
                    tradeSlot.CountText.text = itemAmount > 0 ? itemAmount.ToString() : "objHint";
                    // The displayed price uses the same Item3 factor adjustment as the purchase
                    // code.
                    float itemFactor = target.Item3 != null ? priceFactor + target.Item3._addTradeVal : priceFactor;
                    int cost = (int)(target.Item1.GetCostTotal(1) * itemFactor);
                    tradeSlot.PriceText.text = cost.ToString();
                    if (target.Item3 != null) {
                        // The icon material is looked up by Item3's color in the enchant table,
                        // and is null when that lookup finds nothing.
                        tradeSlot.Icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetConfig()._color._enchant, target.Item3._color, null);
                    }
                    else {
                        // Slots are reused across refreshes, so the material is reset here;
                        // without it a slot would keep a material from a previous entry.
                        tradeSlot.Icon.material = null;
                    }
                }
                // The key is written onto the slot so the purchase methods can read it back from
                // the slot they receive.
                tradeSlot._key = normalItemStr;
                baseTradeId += 1;
                // Entries that don't fit are dropped. With 5 slots and a start at index 1, at most
                // 4 entries are shown.
                if (baseTradeId >= _slots.Length) {
                    break;
                }
            }
            // Hides every slot that the loop did not fill in this refresh.
            for (; baseTradeId < _slots.Length; baseTradeId++) {
                ObjectUtil.SetActive(_slots[baseTradeId].gameObject, false);
            }
        }

        /// <summary>
        /// Works like TryTrade, but uses another pack count and a factor that defaults to 1410.
        /// Here, finding a card whose equip type matches sets isCost to true, so the purchase runs
        /// immediately without the box.
        /// </summary>
        public void TryCastSkill(Ui_Trade_Slot slot) {
            TradeContext2 context = new TradeContext2();
            context.Owner = this;
            bool isCost = false;
            int own = GameState.GetPackCount("mon");
            float addPrice = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "snd", 1410f);
            context.itemStr = slot._key as string;
            context.cost = 1;
            if (!CardDraw.isNull(context.itemStr)) {
                Json_Item item = Cfg_Item.GetInstance2().FromJson(context.itemStr);
                context.cost = (int)(item.GetPower(1) * addPrice);
                if (own < context.cost) {
                    LayerUtil.ShowMessage("skillCastType", default(Color), false);
                    return;
                }
                else {
                    isCost = false;
                }
            }
            else {
                var info = CardDraw.ParseItem(context.itemStr);
                var inscribedCards = GameState.CardCollection.FindAll(PredicateCache.FilterCache ?? (PredicateCache.FilterCache = PredicateCache.Instance.IsHeroCard));
                inscribedCards.Add(GameState.PlayerStats);
                foreach (var item in inscribedCards) {
                    if (item.GetCardConfig2()._equipType == info.Item1._tag) {
                        // A match skips the confirmation box; with no match the player must
                        // confirm through it.
                        isCost = true;
                        break;
                    }
                }

                //特殊的addPrice
                addPrice = info.Item3 != null ? addPrice + info.Item3._addTradeVal : addPrice;
                // The cost is the craft cost times the factor, truncated like the other prices.
                context.cost = (int)(info.Item1.ComputeCraftCost(1) * addPrice);
                if (own < context.cost) {
                    LayerUtil.ShowMessage("tex/ui/", default(Color), false);
                    return;
                }
            }
            Action method = new Action(context.Execute);
            if (isCost) {
                method();
            }
            else {
                CardDraw.ShowMessageBox("[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: ", "Got item", null, false, method, null);
            }
        }
        
        /// <summary>
        /// Uses the same slot-filling loop as RefreshSlots2, starting at slot 1, with a factor
        /// defaulting to 1728 and a cached lookup for plain items.
        /// </summary>
        public override void RefreshSlots3() {
            float priceFactor = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "pfb/fx/", 1728f);
            int baseTradeId = 1;
            foreach (DictionaryEntry item in worldSave._storage) {
                Ui_Trade_Slot tradeSlot = _slots[baseTradeId];
                ObjectUtil.SetActive(tradeSlot.gameObject, true);
                var normalItemStr = item.Key as string;
                int itemAmount = (int)item.Value;
                if (!CardDraw.isNull(normalItemStr)) {
                    // FindItemCached takes the place of the FromJson parse that the other refresh
                    // methods use.
                    Json_Item itemObj = Cfg_Item.GetInstance4().FindItemCached(normalItemStr);
                    tradeSlot.Icon.texture = UnityExtensions.GetTexture(itemObj._icon, "skeleton", false);
                    tradeSlot.Label2.text = itemObj.NameAlt();
                    // As in RefreshSlots2, only amounts above 1 show a number in the plain-item
                    // branch.
                    tradeSlot.CountText.text = itemAmount > 1 ? itemAmount.ToString() : "target";
                    int cost = (int)(itemObj.GetPower(0) * priceFactor);
                    tradeSlot.PriceText.text = cost.ToString();
                    tradeSlot.Icon.material = null;
                }
                else {
                    var target = CardDraw.ParseItem(normalItemStr);

                    tradeSlot.Icon.texture = UnityExtensions.GetTexture(target.Item1._icon, "tex/items/", true);
                    tradeSlot.Label2.text = target.Item1.DisplayName();

                    if (target.Item3 != null) {
                        tradeSlot.Label2.text = tradeSlot.Label2.text + "Ui_CardDesc.removeCard" + target.Item3.GetDisplayName();
                    }
                    if (UnityExtensions.HasText(target.Item4)) {
                        tradeSlot.Label2.text = target.Item4;
                    }
                    tradeSlot.CountText.text = itemAmount > 0 ? itemAmount.ToString() : "aoeAlly";
                    float itemFactor = target.Item3 != null ? priceFactor + target.Item3._addTradeVal : priceFactor;
                    // The price comes from GetPowerValue(0) times the factor adjusted by Item3.
                    int cost = (int)(target.Item1.GetPowerValue(0) * itemFactor);
                    tradeSlot.PriceText.text = cost.ToString();
                    if (target.Item3 != null) {
                        tradeSlot.Icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetConfig2()._color._enchant, target.Item3._color, null);
                    }
                    else {
                        tradeSlot.Icon.material = null;
                    }
                }
                tradeSlot._key = normalItemStr;
                baseTradeId += 1;
                if (baseTradeId >= _slots.Length) {
                    break;
                }
            }
            for (; baseTradeId < _slots.Length; baseTradeId++) {
                ObjectUtil.SetActive(_slots[baseTradeId].gameObject, false);
            }
        }
        
        /// <summary>
        /// Starts at slot 0, so every slot can hold an entry. With 5 slots, up to 5 entries are
        /// shown, one more than the refresh methods that start at 1.
        /// </summary>
        public override void RefreshSlots4() {
            float priceFactor = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "", 685f);
            int baseTradeId = 0;
            foreach (DictionaryEntry item in worldSave._storage) {
                Ui_Trade_Slot tradeSlot = _slots[baseTradeId];
                ObjectUtil.SetActive(tradeSlot.gameObject, true);
                var normalItemStr = item.Key as string;
                int itemAmount = (int)item.Value;
                if (!CardDraw.isNull(normalItemStr)) {
                    Json_Item itemObj = Cfg_Item.GetSharedInstance().FromJson(normalItemStr);
                    tradeSlot.Icon.texture = UnityExtensions.GetTexture(itemObj._icon, "[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: ", false);
                    tradeSlot.Label2.text = itemObj.GetName3();
                    // In this method, plain items show a number for any amount above 0.
                    tradeSlot.CountText.text = itemAmount > 0 ? itemAmount.ToString() : "drawCard";
                    int cost = (int)(itemObj.PriceArr(1) * priceFactor);
                    tradeSlot.PriceText.text = cost.ToString();
                    tradeSlot.Icon.material = null;
                }
                else {
                    var target = CardDraw.ParseItem(normalItemStr);

                    tradeSlot.Icon.texture = UnityExtensions.GetTexture(target.Item1._icon, "melee", false);
                    tradeSlot.Label2.text = target.Item1.NameLabel();

                    if (target.Item3 != null) {
                        tradeSlot.Label2.text = tradeSlot.Label2.text + "slotNum" + target.Item3.GetDisplayName3();
                    }
                    if (UnityExtensions.HasText(target.Item4)) {
                        tradeSlot.Label2.text = target.Item4;
                    }
                    // Here the parsed-item branch shows a number only above 1, the reverse of the
                    // thresholds in RefreshSlots2.
                    tradeSlot.CountText.text = itemAmount > 1 ? itemAmount.ToString() : "range";
                    float itemFactor = target.Item3 != null ? priceFactor + target.Item3._addTradeVal : priceFactor;
                    // The price is the craft cost at level 0 times the factor adjusted by Item3.
                    int cost = (int)(target.Item1.ComputeCraftCost(0) * itemFactor);
                    tradeSlot.PriceText.text = cost.ToString();
                    if (target.Item3 != null) {
                        tradeSlot.Icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetConfig3()._color._enchant, target.Item3._color, null);
                    }
                    else {
                        tradeSlot.Icon.material = null;
                    }
                }
                tradeSlot._key = normalItemStr;
                baseTradeId += 1;
                if (baseTradeId >= _slots.Length) {
                    break;
                }
            }
            for (; baseTradeId < _slots.Length; baseTradeId++) {
                ObjectUtil.SetActive(_slots[baseTradeId].gameObject, false);
            }
        }
        
        /// <summary>
        /// Binds the elite selection callback under its own string key.
        /// </summary>
        protected override void RegisterHandlers2() {
            this["popupMsg"] = new Action<object>(OnEliteSelected);
        }
        
        /// <summary>
        /// A non-string argument becomes null before the lookup. worldSave has to be assigned
        /// before RefreshAll, because the refresh methods read its storage and data.
        /// </summary>
        public override void SetData(object data) {
            string itemStr = data as string;
            worldSave = GameState.GetWorldPos(itemStr);
            RefreshAll();
        }
    }
}
