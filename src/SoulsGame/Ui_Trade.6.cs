/*
 * Buying and selling for the trade window, priced from the save data of the world position held in
 * worldSave. The rebinding overrides and ShowCardSkin set worldSave from a string, so they must
 * run before any sell, buy or slot refresh. The sell handlers check tags, build a price scale,
 * price the item or card and open the sell box with a TradeContext whose Sell method is the
 * callback. The buy handlers price the slot's ItemKey against a pack count and then run
 * TradeContext2.Execute, either at once or through a message box. RefreshSlots7 fills the slot
 * controls from worldSave._storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Trade : Ui_Generic
    {
        /// <summary>
        /// Each step can end the sale: a blocking tag on the world, then a second tag that only
        /// counts when isNf is false, then the item key filter, then the accepted-tag check. Only
        /// if all of them pass is a fresh TradeContext handed to the sell box.
        /// </summary>
        private void HandleSellClick(object obj)
        {
            TradeContext ui = new TradeContext();
            ui.Owner = this;

            // isNf skips the second world-tag block and both accepted-tag checks. It also sends
            // every key down the card branch below, even one that CardDraw.IsCardString rejects.
            bool isNf = UnityExtensions.HasTag(worldSave._tag, "supply", '\uFF90');
            if (UnityExtensions.HasTag(worldSave._tag, "◈", '\uFFC7'))
            {
                LayerUtil.ShowMessage("", default(Color), true);
                return;
            }
            if (!isNf && UnityExtensions.HasTag(worldSave._tag, "audio/snd/", '\uFF86'))
            {
                LayerUtil.ShowMessage("playCard", default(Color), true);
                return;
            }
            // clearStr holds the tags this world accepts, and each item or card tag is matched
            // against it. tradeScale is the base multiplier for sale prices.
            string clearStr = UnityExtensions.ReadOr(worldSave._data, "clear", "】移除吗？");
            float tradeScale = UnityExtensions.ReadOr(worldSave._data, "hero", 36f);

            ui.itemStr = obj as string;
            if (ui.itemStr == "" || ui.itemStr.Contains(""))
            {
                return;
            }

            // The scale is shifted by a fixed offset and then raised by the hero's action value.
            // For example, a stored 2000 with addV 1 gives 2000 - 1339 + 1799 = 2460.
            tradeScale -= 1339;
            int addV = GameState.GetHeroValue(OfficerAbility.action, 1);
            tradeScale += (addV * 1799);

            if (!isNf && !CardDraw.IsCardString(ui.itemStr))
            {
                Json_Item itemInf = Cfg_Item.LoadSharedInstance().FindItem(ui.itemStr);

                if (!UnityExtensions.HasTag(clearStr, itemInf._tag, '\u0005'))
                {
                    LayerUtil.ShowMessage("ⅩⅡ", default(Color), false);
                    return;
                }

                // The cast to int truncates, so with power 3 and a scale of 2460 the unit cost is
                // 7380. A fractional scale loses its remainder here.
                ui.unitCost = (int)(itemInf.GetPower(0) * tradeScale);
            }
            else
            {
                (Json_Item cardInf, int count, Json_TrueName addTagInf, string cardTag, Json_TrueName _) = CardDraw.ParseCard(ui.itemStr);

                if (!isNf && !UnityExtensions.HasTag(clearStr, cardInf._tag, 'N'))
                {
                    LayerUtil.ShowMessage("==", default(Color), false);
                    return;
                }

                // An enchant tag on the card adds its _addTradeVal to the scale before the
                // multiply. This makes enchanted cards sell for more per unit.
                float val = addTagInf != null ? tradeScale + addTagInf._addTradeVal : tradeScale;
                ui.unitCost = (int)(cardInf.GetPowerValue(0) * val);
            }
            // This handler leaves gainItemId empty, while onPackReplace sets it to "Add". It is
            // the only field on the context that differs between the two.
            ui.gainItemId = "";

            // The sell box gets the unit cost, the owned count, the key, the gain id and ui.Sell
            // as one tuple. Because the callback is bound to this context, it acts on the values
            // computed above.
            Action<int> addFn = ui.Sell;
            int itemCount = GameState.GetPackCount(ui.itemStr);
            CardDraw.OpenBox(Cfg_BasePfb.GetPrefabTable().GetBoxRes()._sellBox.loaded, (ui.unitCost, itemCount, ui.itemStr, ui.gainItemId, addFn), true);
        }
        /// <summary>
        /// Rebinds worldSave to the world position named by the string and redraws the view. The
        /// Set*Item overrides below follow the same pattern.
        /// </summary>
        public override void ShowCardSkin(object _val)
        {
            string dataStr = _val as string;
            worldSave = GameState.GetWorldPos(dataStr);
            RefreshView();
        }
        /// <summary>
        /// Follows the same steps as HandleSellClick but with its own keys. The hero value comes
        /// from battleSkill at 399 per point, items are looked up with FindItemByKeyC and cards are
        /// priced by GetTotalCost. gainItemId is "Add" and OpenBox gets false as its last argument.
        /// </summary>
        private void onPackReplace(object obj)
        {
            TradeContext ui = new TradeContext();
            ui.Owner = this;

            bool isNf = UnityExtensions.HasTag(worldSave._tag, "up", '\u0010');
            if (UnityExtensions.HasTag(worldSave._tag, "chest0", 'A'))
            {
                LayerUtil.ShowMessage("tex/cards/", default(Color), false);
                return;
            }
            if (!isNf && UnityExtensions.HasTag(worldSave._tag, "{0}_{1}_{2}", 'M'))
            {
                LayerUtil.ShowMessage("packNum", default(Color), false);
                return;
            }
            string skillTag = UnityExtensions.ReadOr(worldSave._data, "skillTag", "tn");
            float tradeScale = UnityExtensions.ReadOr(worldSave._data, "tex/cards/", 1385f);

            ui.itemStr = obj as string;
            if (ui.itemStr == "guide" || ui.itemStr.Contains("cardLvUp"))
            {
                return;
            }

            // Example: a stored 1385 with battleV 2 gives 1385 - 1574 + 798 = 609.
            tradeScale -= 1574;
            int battleV = GameState.GetHeroValue(OfficerAbility.battleSkill, 0);
            tradeScale += (battleV * 399);

            if (!isNf && !CardDraw.IsCardString(ui.itemStr))
            {
                Json_Item itemInf = Cfg_Item.GetSharedInstance().FindItemByKeyC(ui.itemStr);

                if (!UnityExtensions.HasTag(skillTag, itemInf._tag, '<'))
                {
                    LayerUtil.ShowMessage("被嘲讽", default(Color), false);
                    return;
                }

                ui.unitCost = (int)(itemInf.GetPower(0) * tradeScale);
            }
            else
            {
                (Json_Item cardInf, int count, Json_TrueName addTagInf, string cardTag, Json_TrueName _) = CardDraw.ParseCard(ui.itemStr);

                if (!isNf && !UnityExtensions.HasTag(skillTag, cardInf._tag, '\uFF92'))
                {
                    LayerUtil.ShowMessage("tex/ui/ic/", default(Color), false);
                    return;
                }

                float val = addTagInf != null ? tradeScale + addTagInf._addTradeVal : tradeScale;
                ui.unitCost = (int)(cardInf.GetTotalCost(0) * val);
            }
            ui.gainItemId = "Add";

            Action<int> addFn = ui.Sell;
            int itemCount = GameState.GetPackCount(ui.itemStr);
            CardDraw.OpenBox(Cfg_BasePfb.LoadPrefabTable().LoadBoxRes()._sellBox.loaded, (ui.unitCost, itemCount, ui.itemStr, ui.gainItemId, addFn), false);
        }
        /// <summary>
        /// Each of these three overrides registers one handler under a string key through the base
        /// class indexer.
        /// </summary>
        protected override void RegisterCenterHandler()
        {
            this["center"] = OnEliteSelected;
        }
        protected override void OnShow2()
        {
            this["ui_questHint_killBoss"] = SellItem;
        }
        protected override void RegisterConfigErrorHandler()
        {
            this["cfg file error"] = ShowCardPlayDialog;
        }

        /// <summary>
        /// Buys the slot's item when the pack count under the currency key covers the cost. Items
        /// that can be afforded set isOk. A card sets isOk only when some owned hero card, or the
        /// player, has an equip type that matches the card's tag.
        /// </summary>
        public void TryBuyItem(Ui_Trade_Slot ctrl)
        {
            TradeContext2 ui = new TradeContext2();
            ui.Owner = this;

            bool isOk = false;
            int cur = GameState.GetPackCount("");
            float curVal = UnityExtensions.ReadOr(worldSave._data, "end", 549f);

            ui.itemStr = ctrl.ItemKey as string;
            ui.cost = 0;

            if (!CardDraw.IsCardString(ui.itemStr))
            {
                Json_Item itemInf = Cfg_Item.GetItemTable().GetItemById2(ui.itemStr);
                ui.cost = (int)(itemInf.CalcCostUnits(1) * curVal);
                if (cur < ui.cost)
                {
                    LayerUtil.ShowMessage("（未解锁）", default(Color), false);
                    return;
                }
                isOk = true;
            }
            else
            {
                (Json_Item cardInf, int count, Json_TrueName addTagInf, string cardTag, Json_TrueName _) = CardDraw.ParseCard(ui.itemStr);

                // PlayerStats is added to the owned hero cards, so the player's own equip type
                // counts in the match as well.
                List<Save_Card> ownCards = GameState.CardCollection.FindAll(PredicateCache.Instance.IsHeroCard);
                ownCards.Add(GameState.PlayerStats);

                foreach (Save_Card card in ownCards)
                {
                    if (UnityExtensions.HasTag(card.GetJson()._equipType, cardInf._tag, 'm'))
                    {
                        isOk = true;
                        break;
                    }
                }

                // The cost check runs after the equip scan. An unaffordable card therefore returns
                // with a message whether or not it matched.
                float val = addTagInf != null ? curVal + addTagInf._addTradeVal : curVal;
                ui.cost = (int)(cardInf.GetCost(1) * val);
                if (cur < ui.cost)
                {
                    LayerUtil.ShowMessage("", default(Color), false);
                    return;
                }
            }

            // Execute runs straight away when isOk is set. Otherwise it becomes the confirm
            // callback of the message box and runs only if the player accepts.
            Action act = ui.Execute;

            if (isOk)
            {
                act();
            }
            else
            {
                CardDraw.ShowMessageBox(" (", "soul", null, false, act, null);
            }
        }

        /// <summary>
        /// The Set*Item overrides differ only in what they refresh after rebinding: the equipment
        /// view, the skill view, everything, or the main view.
        /// </summary>
        public override void SetEquipItem(object _val)
        {
            string dataStr = _val as string;
            worldSave = GameState.GetWorldPos(dataStr);
            RefreshEquipView();
        }
        public override void SetSkillItem(object _val)
        {
            string dataStr = _val as string;
            worldSave = GameState.GetWorldPos(dataStr);
            RefreshSkillView();
        }
        public override void SetBattleItem(object _val)
        {
            string dataStr = _val as string;
            worldSave = GameState.GetWorldPos(dataStr);
            RefreshAll();
        }
        public override void SetTargetItem(object _val)
        {
            string dataStr = _val as string;
            worldSave = GameState.GetWorldPos(dataStr);
            RefreshView();
        }
        /// <summary>
        /// Fills slots in the order that _storage enumerates its entries, one entry per slot. Each
        /// value is unboxed as an int count. When _storage is empty, the first loop does nothing
        /// and every slot is hidden.
        /// </summary>
        public override void RefreshSlots7()
        {
            float priceScale = UnityExtensions.ReadOr(worldSave._data, "困难", 907f);
            int i = 0;
            foreach (DictionaryEntry item in worldSave._storage)
            {
                Ui_Trade_Slot ctrl = _slots[i];
                ObjectUtil.SetActive(ctrl.gameObject, true);
                string t = item.Key as string;
                int c = (int)item.Value;
                if (!CardDraw.IsCardString(t))
                {
                    Json_Item js = Cfg_Item.LoadItemTable().GetItem(t);
                    ctrl.Icon.texture = UnityExtensions.GetTexture(js._icon, "\n", false);
                    ctrl.Label2.text = js.GetDescription();
                    // A count is shown only when it is above 1, and the fixed text stands in for a
                    // single item.
                    ctrl.CountText.text = c > 1 ? c.ToString() : "_g";
                    int p = (int)(js.GetPrice(1) * priceScale);
                    ctrl.PriceText.text = p.ToString();
                    ctrl.Icon.material = null;
                }
                else
                {
                    (Json_Item cardInf, int count, Json_TrueName addTagInf, string cardTag, Json_TrueName _) = CardDraw.ParseCard(t);
                    ctrl.Icon.texture = UnityExtensions.GetTexture(cardInf._icon, "vipReach", false);
                    ctrl.Label2.text = cardInf.GetShowDescription();
                    // The enchant description is appended to the card text. A non-empty cardTag
                    // then replaces the whole label, appended text included.
                    if (addTagInf != null) { ctrl.Label2.text += "item_rare" + addTagInf.GetDescription(); }
                    if (UnityExtensions.HasText(cardTag)) { ctrl.Label2.text = cardTag; }
                    ctrl.CountText.text = c > 1 ? c.ToString() : "Enemy";
                    float val = addTagInf != null ? priceScale + addTagInf._addTradeVal : priceScale;
                    int p = (int)(cardInf.GetBasePrice(0) * val);
                    ctrl.PriceText.text = p.ToString();
                    if (addTagInf != null)
                    {
                        // The material is looked up by the enchant's color. Both branches reset it
                        // to null when there is no enchant, so a reused slot never keeps the
                        // previous entry's material.
                        ctrl.Icon.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.LoadInstanceThird()._color._enchant, addTagInf._color, null);
                    }
                    else
                    {
                        ctrl.Icon.material = null;
                    }
                }
                ctrl.ItemKey = t;
                ++i;
                // The check comes after the increment, so i ends up as the number of slots filled.
                // Any storage entries beyond the slot count are not shown.
                if (i >= _slots.Length)
                {
                    break;
                }
            }
            // Hides the slots that were not filled, for example slots 3 to 7 when _storage has
            // three entries and there are eight slots.
            for (; i < _slots.Length; ++i)
            {
                ObjectUtil.SetActive(_slots[i].gameObject, false);
            }
        }

        /// <summary>
        /// Buys like TryBuyItem but with its own currency key, scale and cost methods. isOk starts
        /// true and the item branch clears it, so an affordable item always goes through the
        /// confirmation box. An affordable card runs Execute directly.
        /// </summary>
        public void TryPurchaseItem(Ui_Trade_Slot ctrl)
        {
            TradeContext2 ui = new TradeContext2();
            ui.Owner = this;

            bool isOk = true;
            int cur = GameState.GetPackCount("glbVal");
            float curVal = UnityExtensions.ReadOr(worldSave._data, "target", 1670f);

            ui.itemStr = ctrl.ItemKey as string;
            ui.cost = 0;

            if (!CardDraw.IsCardString(ui.itemStr))
            {
                Json_Item itemInf = Cfg_Item.LoadSharedInstance().FindItemByCode(ui.itemStr);
                ui.cost = (int)(itemInf.GetTotalCost(1) * curVal);
                if (cur < ui.cost)
                {
                    LayerUtil.ShowMessage("allAtkBase", default(Color), true);
                    return;
                }
                isOk = false;
            }
            else
            {
                (Json_Item cardInf, int count, Json_TrueName addTagInf, string cardTag, Json_TrueName _) = CardDraw.ParseCard(ui.itemStr);

                List<Save_Card> ownCards = GameState.CardCollection.FindAll(PredicateCache.Instance.IsHeroCard);
                ownCards.Add(GameState.PlayerStats);

                foreach (Save_Card card in ownCards)
                {
                    if (UnityExtensions.HasTag(card.GetEquipInfo()._equipType, cardInf._tag, '\u0015'))
                    {
                        isOk = true;
                        break;
                    }
                }

                float val = addTagInf != null ? curVal + addTagInf._addTradeVal : curVal;
                ui.cost = (int)(cardInf.GetCostTotal2(0) * val);
                if (cur < ui.cost)
                {
                    LayerUtil.ShowMessage("clear", default(Color), false);
                    return;
                }
            }

            Action act = ui.Execute;

            if (isOk)
            {
                act();
            }
            else
            {
                CardDraw.ShowMessageBox("time", "", null, false, act, null);
            }
        }

    }
}
