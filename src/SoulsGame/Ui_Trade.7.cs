/*
 * Runs a trade screen for one world location, stored in worldSave. Three entry methods look a
 * location up by id, store it and redraw. Each slot-refresh method walks worldSave._storage, fills
 * one Ui_Trade_Slot per stored item with icon, name, count and a price scaled by a rate read from
 * worldSave._data, then hides the leftover slots. Clicking a node opens a sell box that calls back
 * into TradeContext.Sell. TryBuySlot checks the held amount against a computed cost and runs
 * TradeContext2.Execute either at once or after a confirmation box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame {
    public partial class Ui_Trade : Ui_Generic {

        // on click
        private void HandleNodeClick(object node_) {
            // Builds a sell offer for the clicked item string and opens the sell box. The
            // TradeContext carries the owner, item, unit price and gain item into the Sell
            // callback, so every field must be set before OpenBox runs. Any early check that fails
            // ends the click with at most a message.
            TradeContext context = new TradeContext();
            context.Owner = this;
            // When isNeedish is true, the second blocking check is skipped, along with the
            // plain-item path and the tag-membership test on compound items.
            bool isNeedish = UnityExtensions.HasTag(worldSave._tag, "node", '\uFFFD');
            if (UnityExtensions.HasTag(worldSave._tag, "", 'e')) {
                LayerUtil.ShowMessage("dropCard", default(Color), true);
                return;
            }
            // This block applies only when isNeedish is false.
            if (!isNeedish && UnityExtensions.HasTag(worldSave._tag, "ui_nodeCollect", '\uFFBD')) {
                LayerUtil.ShowMessage("", default(Color), false);
                return;
            }
            // trade box
            string mainboss = UnityExtensions.ReadOr<string>(worldSave._data, "guide_1", "kill");
            // The rate starts from the stored value, or 526 when absent. After the -125 offset and
            // the per-level bonus, skill level 2 gives 526 - 125 + 896 * 2 = 2193.
            float A = UnityExtensions.ReadOr<float>(worldSave._data, "boss", 526f);
            // A node that is not a string gives null here.
            context.itemStr = node_ as string;
            // These item strings return before any price is computed or any box is opened.
            if (context.itemStr == "Fx" || context.itemStr.Contains("all")) {
                return;
            }
            A -= 125f;
            // The hero skill level defaults to 1, so the bonus is at least 896 unless the stored
            // level is lower.
            int skillLevel = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, 1);
            A += 896f * skillLevel;
            // Plain (non-compound) items take their price from the craft cost. Compound strings,
            // or any item when isNeedish holds, are parsed instead.
            if (!isNeedish && !CardDraw.IsCompound(context.itemStr)) {
                Json_Item json = Cfg_Item.AcquireInstance().FindItem(context.itemStr);
                if (!UnityExtensions.HasTag(mainboss, json._tag, '\uFFF7')) {
                    LayerUtil.ShowMessage("vipReach", default(Color), false);
                    return;
                }
                // The int cast truncates toward zero: a craft cost of 3 at rate 2193.5 gives 6580.
                context.unitCost = (int)(json.ComputeCraftCost(1) * A);
            } else {
                // parse string
                (Json_Item json, _, Json_TrueName truename, _, _) = CardDraw.ParseItem(context.itemStr);
                if (!isNeedish && !UnityExtensions.HasTag(mainboss, json._tag, '\uFF89')) {
                    LayerUtil.ShowMessage("", default(Color), true);
                    return;
                }
                // A true name adds its _addTradeVal to the rate rather than scaling it: rate 2193
                // with a bonus of 50 becomes 2243.
                float soulA = truename != null ? A + truename._addTradeVal : A;
                context.unitCost = (int)(json.GetCostTotal(0) * soulA);
            }
            context.gainItemId = "soulPurple";
            // Sell is bound to this context instance, so the box reports back into the offer built
            // above.
            Action<int> onSell = new Action<int>(context.Sell);
            // The count of the item currently held is passed to the box together with the unit
            // price.
            int count = GameState.GetPackCount(context.itemStr);
            CardDraw.OpenBox(Cfg_BasePfb.Main().GetConfig()._sellBox.loaded, new ValueTuple<int, int, string, string, Action<int>>(
                context.unitCost, count, context.itemStr, context.gainItemId, onSell
            ), true);
        }
        protected override void RegisterEvents() {
            // Routes the "relic" key to OnEliteSelected through the base indexer.
            this["relic"] = new Action<object>(OnEliteSelected);
        }
        /// <summary>
        /// Prices the item in the slot, rejects the purchase when the held amount is below the
        /// cost, and otherwise runs the purchase. A confirmation box is shown first when the item's
        /// tag matches an equip type of a hero card or the player stats.
        /// </summary>
        public void TryBuySlot(Ui_Trade_Slot node) {
            TradeContext2 context = new TradeContext2();
            context.Owner = this;
            bool isSafe = true;
            // The held count of the "buff" pack item is the amount compared against the cost.
            int _bID = GameState.GetPackCount("buff");
            // The rate defaults to 16 when the key is absent.
            float A = UnityExtensions.ReadOr<float>(worldSave._data, "volcano", 16f);
            context.itemStr = node.ItemKey as string;
            context.cost = 0;
            if (!CardDraw.IsCompound(context.itemStr)) {
                Json_Item json = Cfg_Item.GetInstance().GetItem(context.itemStr);
                context.cost = (int)(json.GetCostTotal(1) * A);
                // The comparison is strictly less-than, so holding exactly the cost passes.
                if (_bID < context.cost) {
                    LayerUtil.ShowMessage("audio/bgm/", default(Color), true);
                    return;
                }
                isSafe = true;
            } else {
                (Json_Item json, _, Json_TrueName truename, _, _) = CardDraw.ParseItem(context.itemStr);
                // FindAll returns a new list, so adding PlayerStats does not change
                // CardCollection. The predicate is created once and kept in the static cache
                // field.
                List<Save_Card> equips = GameState.CardCollection.FindAll(PredicateCache.FilterCache ?? (PredicateCache.FilterCache = new Predicate<Save_Card>(PredicateCache.Instance.IsHeroCard)));
                equips.Add(GameState.PlayerStats);
                // The first matching equip type ends the scan and switches to the confirmation
                // path.
                foreach (Save_Card e in equips) {
                    if (UnityExtensions.HasTag(e.GetItemJson()._equipType, json._tag, 'w')) {
                        isSafe = false;
                        break;
                    }
                }
                float soulA = truename != null ? A + truename._addTradeVal : A;
                // Compound items use GetBuyCost with the true-name-adjusted rate, truncated to
                // int.
                context.cost = (int)(json.GetBuyCost(1) * soulA);
                if (_bID < context.cost) {
                    LayerUtil.ShowMessage("tex/ui/ic/", default(Color), true);
                    return;
                }
            }
            // One delegate serves both the immediate path and the confirmed path.
            Action cilck = new Action(context.Execute);
            if (isSafe) {
                cilck();
                return;
            }
            // In this path, Execute runs only as the box's callback.
            CardDraw.ShowMessageBox("wall", "bravovio_decals", null, true, cilck, null);
        }
        // set node
        public override void ApplyState(object msg_) {
            // Loads the location named by the message, then redraws everything.
            string item = msg_ as string;
            worldSave = GameState.GetWorldPos(item);
            RefreshAll();
        }
        /// <summary>
        /// Filling starts at slot 1, so this method neither fills nor hides slot 0.
        /// </summary>
        public override void RefreshNodeSlots() {
            float time = UnityExtensions.ReadOr<float>(worldSave._data, "_gSinTime", 710f);
            int index = 1;
            // Slot order follows the storage's enumeration order. Entries left over once the slots
            // run out are not shown.
            foreach (DictionaryEntry entry in worldSave._storage) {
                Ui_Trade_Slot node = _slots[index];
                ObjectUtil.SetActive(node.gameObject, true);
                string item = entry.Key as string;
                // Unboxing requires each stored value to be an int.
                int count = (int)entry.Value;
                if (!CardDraw.IsCompound(item)) {
                    Json_Item itemData = Cfg_Item.ResolveInstance().LookupItem(item);
                    node.Icon.texture = UnityExtensions.GetTexture(itemData._icon, "audio/snd/", false);
                    node.Label2.text = itemData.Name();
                    // A count of zero shows a fixed string instead of a number.
                    node.CountText.text = count > 0 ? count.ToString() : "ui_nodeCollect";
                    int value = (int)(itemData.GetSellValue(0) * time);
                    node.PriceText.text = value.ToString();
                    node.Icon.material = null;
                } else {
                    (Json_Item itemv, _, Json_TrueName trueName, string desc, _) = CardDraw.ParseItem(item);
                    node.Icon.texture = UnityExtensions.GetTexture(itemv._icon, "tn", true);
                    node.Label2.text = itemv.NameText();
                    if (trueName != null) {
                        // The label becomes the name plus fixed text plus the true name's suffix.
                        node.Label2.text = node.Label2.text + "开始新游戏将会清除已有进度，确定继续吗？" + trueName.Suffix();
                    }
                    // A non-empty description replaces the whole label, suffix included.
                    if (UnityExtensions.HasText(desc)) {
                        node.Label2.text = desc;
                    }
                    // For compound items, a count of 1 or less shows an empty string.
                    node.CountText.text = count > 1 ? count.ToString() : "";
                    float soulA = trueName != null ? time + trueName._addTradeVal : time;
                    int cost = (int)(itemv.GetTradeValue(1) * soulA);
                    node.PriceText.text = cost.ToString();
                    if (trueName != null) {
                        CommonCode.KeyVal<Material>[] enchants = Cfg_BasePfb.Current()._color._enchant;
                        // With no entry for the true name's color, the material falls back to
                        // null.
                        Material mat = UnityExtensions.FindKeyVal<Material>(enchants, trueName._color, null);
                        node.Icon.material = mat;
                    } else {
                        node.Icon.material = null;
                    }
                }
                node.ItemKey = item;
                index++;
                // The break comes after the increment, so index equals the slot count and the hide
                // loop below does nothing.
                if (index >= _slots.Length) {
                    break;
                }
            }
            // Hides every slot past the last filled one.
            for (; index < _slots.Length; index++) ObjectUtil.SetActive(_slots[index].gameObject, false);
        }
        /// <summary>
        /// Same shape as RefreshNodeSlots, also starting at slot 1. It differs in the rate key, its
        /// default of 1172, and the value and cost methods used.
        /// </summary>
        public override void RefreshRelicSlots() {
            float time = UnityExtensions.ReadOr<float>(worldSave._data, "relics update : {0}", 1172f);
            int index = 1;
            foreach (DictionaryEntry entry in worldSave._storage) {
                Ui_Trade_Slot node = _slots[index];
                ObjectUtil.SetActive(node.gameObject, true);
                string item = entry.Key as string;
                int count = (int)entry.Value;
                if (!CardDraw.IsCompound(item)) {
                    Json_Item itemData = Cfg_Item.LoadInstance2().FindItemByKey2(item);
                          node.Icon.texture  = UnityExtensions.GetTexture(itemData._icon, "1", true);
                          node.Label2.text   = itemData.DisplayName();
                          node.CountText.text = count > 0 ? count.ToString() : "clear";
                    int   value              = (int)(itemData.GetPowerValue(0) * time);
                          node.PriceText.text = value.ToString();
                          node.Icon.material = null;
                } else {
                    (Json_Item itemv, _, Json_TrueName trueName, string desc, _) = CardDraw.ParseItem(item);
                          node.Icon.texture  = UnityExtensions.GetTexture(itemv._icon, "_b", false);
                          node.Label2.text   = itemv.Name2();
                    if (trueName != null) {
                        node.Label2.text   = node.Label2.text + "Add" + trueName.SuffixText();
                    }
                    if (UnityExtensions.HasText(desc)) {
                        node.Label2.text = desc;
                    }
                          // Here a zero count shows a fixed string for compound items too.
                          node.CountText.text = count > 0 ? count.ToString() : "tex/cards/";
                    float soulA              = trueName != null ? time + trueName._addTradeVal : time;
                    int   cost               = (int)(itemv.GetTotalCost(1) * soulA);
                          node.PriceText.text = cost.ToString();
                    if (trueName != null) {
                        CommonCode.KeyVal<Material>[] enchants = Cfg_BasePfb.Shared()._color._enchant;
                        var mat            = UnityExtensions.FindKeyVal<Material>(enchants, trueName._color, null);
                             node.Icon.material = mat;
                    } else {
                        node.Icon.material = null;
                    }
                }
                node.ItemKey = item;
                index++;
                if (index >= _slots.Length) {
                    break;
                }
            }
            for (; index < _slots.Length; index++) ObjectUtil.SetActive(_slots[index].gameObject, false);
        }
        protected override void RegisterActions() {
            // Routes this key to PurchaseSkill through the base indexer.
            this["ⅩⅣ"] = new Action<object>(PurchaseSkill);
        }
        /// <summary>
        /// Starts at slot 0, unlike the other two refresh methods, so every slot is either filled
        /// or hidden.
        /// </summary>
        public override void RefreshDropSlots() {
            float time = UnityExtensions.ReadOr<float>(worldSave._data, "", 1176f);
            int index = 0;
            foreach (DictionaryEntry entry in worldSave._storage) {
                Ui_Trade_Slot node = _slots[index];
                ObjectUtil.SetActive(node.gameObject, true);
                string item = entry.Key as string;
                int count = (int)entry.Value;
                if (!CardDraw.IsCompound(item)) {
                    Json_Item itemData = Cfg_Item.FetchInstance().GetItem(item);
                           node.Icon.texture  = UnityExtensions.GetTexture(itemData._icon, "pfb/env/", false);
                           node.Label2.text   = itemData.ShortName();
                           // For plain items here, a count of 1 or less shows a fixed string.
                           node.CountText.text = count > 1 ? count.ToString() : "Got item";
                    int    value               = (int)(itemData.GetSellValue(0) * time);
                           node.PriceText.text = value.ToString();
                    node.Icon.material = null;
                } else {
                    (Json_Item itemv, _, Json_TrueName trueName, string desc, _) = CardDraw.ParseItem(item);
                          node.Icon.texture  = UnityExtensions.GetTexture(itemv._icon, "unlock", true);
                          node.Label2.text   = itemv.NameAlt();
                    if (trueName != null) {
                        node.Label2.text   = node.Label2.text + "error room id : " + trueName.TagText();
                    }
                    if (UnityExtensions.HasText(desc)) {
                        node.Label2.text = desc;
                    }
                          node.CountText.text = count > 1 ? count.ToString() : "野外探索";
                    float soulA              = trueName != null ? time + trueName._addTradeVal : time;
                    int   cost               = (int)(itemv.GetTotalTradeCost(0) * soulA);
                          node.PriceText.text = cost.ToString();
                    if (trueName != null) {
                        CommonCode.KeyVal<Material>[] enchants = Cfg_BasePfb.Active()._color._enchant;
                        var mat            = UnityExtensions.FindKeyVal<Material>(enchants, trueName._color, null);
                             node.Icon.material = mat;
                    } else {
                        node.Icon.material = null;
                    }
                }
                node.ItemKey = item;
                index++;
                if (index >= _slots.Length) {
                    break;
                }
            }
            for (; index < _slots.Length; index++) ObjectUtil.SetActive(_slots[index].gameObject, false);
        }
        public override void SetGuideData(object msg_) {
            // Loads the location named by the message, then redraws only the guide.
            string item = msg_ as string;
            worldSave = GameState.GetWorldPos(item);
            RefreshGuide();
        }
        public override void ApplyBuffState(object msg_) {
            // Loads the location named by the message, then runs OnRefresh.
            string item = msg_ as string;
            worldSave = GameState.GetWorldPos(item);
            OnRefresh();
        }
    }
}
