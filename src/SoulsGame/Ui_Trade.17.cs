/*
 * Binds the trade panel to a world-position save, fills its slot buttons from that save's storage,
 * and handles buying and selling priced by a trade multiplier read from the save's data. Each Bind
 * method looks up worldSave from a string key and then calls one refresh. The click handlers and
 * sell handlers all read worldSave, so they depend on a bind having set it. Purchases compare a
 * computed cost with a pack count and then run the context's Execute, either at once or as the
 * confirm callback of a message box. Sales adjust the multiplier by a hero value, check item tags,
 * and open a sell box with a Sell callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
namespace SoulsGame
{
    public partial class Ui_Trade : Ui_Generic
    {
        /// <summary>
        /// Replaces worldSave with the save found for the given key and redraws the shop view, so
        /// later price reads use this save's data.
        /// </summary>
        public override void BindItem(object obj)
        {
            string str = obj as string;
            worldSave = GameState.GetWorldPos(str);
            RefreshShopView();
        }

        /// <summary>
        /// Prices the slot's item and buys it if the pack count covers the cost. Items without a
        /// true name use ComputeCraftCost(0) times the multiplier. True-name items use
        /// GetTotalTradeCost(1) times the multiplier raised by the true name's bonus.
        /// </summary>
        public void buttonClick(Ui_Trade_Slot button)
        {
            TradeContext2 context = new TradeContext2();
            context.Owner = this;
            bool conditionSatisfied = true;
            // The pack count read here is what the cost is checked against; nothing is deducted in
            // this method.
            int playerGold = GameState.GetPackCount("pfb/items/");
            float tradeValue = UnityExtensions.ReadOr<float>(worldSave._data, "{0}_{1}{2}", 587f);
            context.itemStr = button.itemStr as string;
            context.cost = 0;
            if (!CardDraw.HasTrueName(context.itemStr))
            {
                Json_Item jsonItem = Cfg_Item.LoadInstanceAgain().FindItemByKeyA(context.itemStr);
                // The int cast truncates toward zero, so a craft cost of 10 at multiplier 1.29
                // gives 12, not 12.9.
                context.cost = (int)(jsonItem.ComputeCraftCost(0) * tradeValue);
                if (playerGold < context.cost)
                {
                    LayerUtil.ShowMessage("pfb/items/", default(Color), true);
                    return;
                }
                conditionSatisfied = true;
            }
            else
            {
                // Of the five parts SplitTrueName returns, only the item config and the true-name
                // entry are used; the entry may be null, which is checked below.
                var (jsonCost, _, trueNameJson, _, _) = CardDraw.SplitTrueName(context.itemStr);
                // Hero cards plus the player's own stats are scanned for an equip type containing
                // the item's tag, stopping at the first match.
                List<Save_Card> cardList = GameState.CardCollection.FindAll(PredicateCache.Instance.IsHeroCard);
                cardList.Add(GameState.PlayerStats);
                foreach (Save_Card e in cardList)
                {
                    if (UnityExtensions.ContainsText(e.rObjCfg._equipType, jsonCost._tag, 'C'))
                    {
                        conditionSatisfied = true;
                        break;
                    }
                }
                // A true name adds its _addTradeVal to the multiplier before pricing, e.g. 1.2
                // plus 0.3 prices at 1.5.
                float value = trueNameJson != null ? tradeValue + trueNameJson._addTradeVal : tradeValue;
                context.cost = (int)(jsonCost.GetTotalTradeCost(1) * value);
                if (playerGold < context.cost)
                {
                    LayerUtil.ShowMessage("<name>", default(Color), false);
                    return;
                }
            }

            // Execute is held as a delegate so the same action can either run now or be passed to
            // the message box as its confirm callback.
            Action executeRemainingLogic = context.Execute;
            if (conditionSatisfied)
            {
                executeRemainingLogic();
                return;
            }
            CardDraw.ShowMessageBox("guide_deck", "getItem", null, true, executeRemainingLogic, null);
        }

        protected override void OnExitPanel()
        {
            // Registers HandleBuyRequest under the "tn" key through the panel's indexer.
            this["tn"] = new Action<object>(HandleBuyRequest);
        }

        /// <summary>
        /// Fills slots in the storage's enumeration order, one slot per entry, and stops when every
        /// slot is used, so extra entries are not shown. Slots left over are hidden afterwards,
        /// e.g. 3 entries and 5 slots show slots 0 to 2 and hide 3 and 4.
        /// </summary>
        public override void Refresh3()
        {
            float num = UnityExtensions.ReadOr<float>(worldSave._data, "amb_snowNight", 1752f);
            int index = 0;
            foreach (DictionaryEntry e in worldSave._storage)
            {
                Ui_Trade_Slot button = _slots[index];
                ObjectUtil.SetActive(button.gameObject, true);
                string itemStr = e.Key as string;
                // Unboxing with (int) throws InvalidCastException if the stored value is not a
                // boxed int.
                int itemCount = (int)e.Value;
                if (!CardDraw.HasTrueName(itemStr))
                {
                    Json_Item jsonItem = Cfg_Item.GetInstance().LookupItem(itemStr);
                    button.Icon.texture = UnityExtensions.GetTexture(jsonItem._icon, "Got item", true);
                    button.NameText.text = jsonItem.NameLabel();
                    // Plain items show a count above 0, while true-name items below only show one
                    // above 1, so a single true-name item shows a blank count.
                    button.CountText.text = itemCount > 0 ? itemCount.ToString() : "";
                    int price = (int)(jsonItem.GetBasePrice(1) * num);
                    button.PriceText.text = price.ToString();
                    // Slots are reused across refreshes, so the material is cleared to drop an
                    // enchant material left by an earlier true-name item.
                    button.Icon.material = null;
                }
                else
                {
                    var (jsonItem, _, trueNameJson, trueNameFront, _) = CardDraw.SplitTrueName(itemStr);
                    button.Icon.texture = UnityExtensions.GetTexture(jsonItem._icon, "Click on the ground to spawn selected particles", false);

                    button.NameText.text = jsonItem.GetName();
                    //如果是真名
                    if (trueNameJson != null)
                    {
                        // Appends the true name to the base name after a separator.
                        button.NameText.text = button.NameText.text + "Ⅲ" + trueNameJson.GetName();
                    }
                    if (UnityExtensions.HasText(trueNameFront))
                    {
                        // A non-empty front name replaces the whole label, including any appended
                        // true name.
                        button.NameText.text = trueNameFront;
                    }
                    button.CountText.text = itemCount > 1 ? itemCount.ToString() : "";
                    float value = trueNameJson != null ? num + trueNameJson._addTradeVal : num;

                    int price = (int)(jsonItem.GetTradePrice(0) * value);
                    button.PriceText.text = price.ToString();

                    if (trueNameJson != null)
                    {
                        Material material;
                        // The enchant material is matched by the true name's color, with null as
                        // the fallback.
                        KeyVal<Material>[] keyVals = Cfg_BasePfb.GetInstance()._color._enchant;
                        material = UnityExtensions.FindKeyVal(keyVals, trueNameJson._color, null);
                        button.Icon.material = material;
                    }
                    else
                    {
                        button.Icon.material = null;
                    }
                }
                // The key is stored on the slot so the click handlers can price the same item
                // later.
                button.itemStr = itemStr;
                index++;
                if (index >= _slots.Length)
                {
                    break;
                }
            }
            // Hides every slot past the last filled one, including all slots when storage is
            // empty.
            while (index < _slots.Length)
            {
                Ui_Trade_Slot button = _slots[index];
                ObjectUtil.SetActive(button.gameObject, false);
                index++;
            }
        }

        /// <summary>
        /// Replaces worldSave from the key and refreshes every view.
        /// </summary>
        public override void BindAllItems(object obj)
        {
            string str = obj as string;
            worldSave = GameState.GetWorldPos(str);
            RefreshAll();
        }

        /// <summary>
        /// Opens a sell box for an item after checks done in order: two tag checks on the save that
        /// stop with a message, then a silent return for an excluded item key. The multiplier is
        /// lowered by 468 and raised by 244 per level, e.g. the fallback 1370 at level 1 gives 1370
        /// − 468 + 244 = 1146.
        /// </summary>
        private void ProcessQuestItem(object obj)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;
            bool isQuest = UnityExtensions.ContainsText(worldSave._tag, "_quest", '\uFFE5');
            if (UnityExtensions.ContainsText(worldSave._tag, ">", '8'))
            {
                LayerUtil.ShowMessage("被嘲讽", default(Color), false);
                return;
            }
            if (!isQuest && UnityExtensions.ContainsText(worldSave._tag, "no camp id: ", '8'))
            {
                LayerUtil.ShowMessage("ui_questHint_getItem", default(Color), true);
                return;
            }
            string tag = UnityExtensions.ReadOr<string>(worldSave._data, "_desc", "addItem");
            float tradeValue = UnityExtensions.ReadOr<float>(worldSave._data, "{0}_{1}", 1370f);
            context.itemStr = obj as string;
            if (context.itemStr == "" || context.itemStr.Contains("dungeon"))
            {
                return;
            }
            tradeValue -= 468f;
            int level = GameState.GetHeroValue<int>(OfficerAbility.action, 1);
            tradeValue += 244f * level;
            // When isQuest is set, the else branch runs even for items without a true name, so
            // SplitTrueName handles them and the tag check is skipped.
            if (!isQuest && !CardDraw.HasTrueName(context.itemStr))
            {
                Json_Item jsonItem = Cfg_Item.ResolveInstanceB().FindItemById(context.itemStr);
                // The item's tag must appear in the tag read from the save, or the sale is refused
                // with a message.
                if (!UnityExtensions.ContainsText(tag, jsonItem._tag, '\uFF89'))
                {
                    LayerUtil.ShowMessage(" (", default(Color), false);
                    return;
                }
                context.unitCost = (int)(jsonItem.GetTotalCost(1) * tradeValue);
            }
            else
            {
                var (jsonItem, _, trueNameJson, _, _) = CardDraw.SplitTrueName(context.itemStr);
                if (!isQuest && !UnityExtensions.ContainsText(tag, jsonItem._tag, 'k'))
                {
                    LayerUtil.ShowMessage("path", default(Color), false);
                    return;
                }
                // A true-name bonus is added to the adjusted multiplier, not to the raw value read
                // from the save.
                float value = trueNameJson != null ? tradeValue + trueNameJson._addTradeVal : tradeValue;
                context.unitCost = (int)(jsonItem.GetPower(1) * value);
            }
            context.gainItemId = "<color=#{0}>{1}</color>";
            Action<int> sell = context.Sell;
            // The sell box receives a tuple of unit cost, owned count, item key, gain key and the
            // Sell callback.
            int count = GameState.GetPackCount(context.itemStr);
            CardDraw.OpenPanel(Cfg_BasePfb.LoadInstance().GetPrefabs()._sellBox.loaded,
                (context.unitCost, count, context.itemStr, context.gainItemId, sell), false);
        }

        public override void BindSellItem(object obj)
        {
            string str = obj as string;
            worldSave = GameState.GetWorldPos(str);
            RefreshSellView();
        }

        public override void BindPlayerItem(object obj)
        {
            string str = obj as string;
            worldSave = GameState.GetWorldPos(str);
            RefreshStorageView();
        }

        public override void BindShopItem(object obj)
        {
            string str = obj as string;
            worldSave = GameState.GetWorldPos(str);
            RefreshShopView();
        }

        /// <summary>
        /// Follows the same order of checks and pricing as the quest sale, with different keys. The
        /// multiplier is lowered by 1033 and raised by 216 per leadership level, e.g. 1418 at level
        /// 1 gives 601.
        /// </summary>
        private void ProcessMagicItem(object obj)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;
            bool b = UnityExtensions.ContainsText(worldSave._tag, "magic_meshglow", 'Q');
            if (UnityExtensions.ContainsText(worldSave._tag, "any", '\n'))
            {
                LayerUtil.ShowMessage("blocked", default(Color), false);
                return;
            }
            if (!b && UnityExtensions.ContainsText(worldSave._tag, "collect", '\u001F'))
            {
                LayerUtil.ShowMessage("_Frame", default(Color), false);
                return;
            }
            string tag = UnityExtensions.ReadOr<string>(worldSave._data, "tk2d/tk2dSystem", "guide_3");
            float tradeValue = UnityExtensions.ReadOr<float>(worldSave._data, "tex/cards/", 1418f);
            context.itemStr = obj as string;
            if (context.itemStr == "提示" || context.itemStr.Contains("kill"))
            {
                return;
            }
            tradeValue -= 1033f;
            int level = GameState.GetHeroValue<int>(OfficerAbility.leadership, 1);
            tradeValue += 216f * level;
            // As above, a set b flag sends every item through SplitTrueName and skips the tag
            // check.
            if (!b && !CardDraw.HasTrueName(context.itemStr))
            {
                Json_Item jsonItem = Cfg_Item.ResolveInstance().FindItem(context.itemStr);
                if (!UnityExtensions.ContainsText(tag, jsonItem._tag, '\u0011'))
                {
                    LayerUtil.ShowMessage("elite", default(Color), true);
                    return;
                }
                context.unitCost = (int)(jsonItem.GetPower(1) * tradeValue);
            }
            else
            {
                var (jsonItem, _, trueNameJson, _, _) = CardDraw.SplitTrueName(context.itemStr);
                if (!b && !UnityExtensions.ContainsText(tag, jsonItem._tag, '\uFFDA'))
                {
                    LayerUtil.ShowMessage("classMelee", default(Color), true);
                    return;
                }
                float value = trueNameJson != null ? tradeValue + trueNameJson._addTradeVal : tradeValue;
                context.unitCost = (int)(jsonItem.GetSalePrice(0) * value);
            }
            context.gainItemId = "_quest";
            Action<int> sell = context.Sell;
            int count = GameState.GetPackCount(context.itemStr);
            CardDraw.OpenPanel(Cfg_BasePfb.LoadInstanceAgain().GetPrefabsAgain()._sellBox.loaded,
                (context.unitCost, count, context.itemStr, context.gainItemId, sell), true);
        }

        /// <summary>
        /// Registers TryTradeItem under the "bag" key through the panel's indexer.
        /// </summary>
        protected override void RegisterBagAction()
        {
            this["bag"] = new Action<object>(TryTradeItem);
        }

        /// <summary>
        /// Buys like buttonClick but starts with conditionSatisfied false. Plain items that pass
        /// the gold check set it true and execute at once. The true-name branch only ever sets it
        /// to false, so a true-name purchase that passes the gold check always goes through the
        /// message box, with Execute as its confirm callback.
        /// </summary>
        public void buttonClickConfirm(Ui_Trade_Slot button)
        {
            TradeContext2 context = new TradeContext2();
            context.Owner = this;
            bool conditionSatisfied = false;
            int playerGold = GameState.GetPackCount("Got item");
            float tradeValue = UnityExtensions.ReadOr<float>(worldSave._data, "_gFogDensity", 1796f);
            context.itemStr = button.itemStr as string;
            // This starting cost is overwritten in both branches before any check uses it.
            context.cost = 1;
            if (!CardDraw.HasTrueName(context.itemStr))
            {
                Json_Item jsonItem = Cfg_Item.LoadInstance().FindItemByKeyG(context.itemStr);
                context.cost = (int)(jsonItem.GetBuyPrice(0) * tradeValue);
                if (playerGold < context.cost)
                {
                    LayerUtil.ShowMessage("tex/fx/", default(Color), false);
                    return;
                }
                conditionSatisfied = true;
            }
            else
            {
                var (jsonItem, _, trueNameJson, _, _) = CardDraw.SplitTrueName(context.itemStr);
                // Scans hero cards and the player's stats for an equip type containing the item's
                // tag, stopping at the first match.
                List<Save_Card> cardList = GameState.CardCollection.FindAll(PredicateCache.Instance.IsHeroCard);
                cardList.Add(GameState.PlayerStats);
                foreach (Save_Card e in cardList)
                {
                    if (UnityExtensions.ContainsText(e.GetConfig()._equipType, jsonItem._tag, '\uFFB9'))
                    {
                        conditionSatisfied = false;
                        break;
                    }
                }
                // Adds the true name's _addTradeVal to the multiplier when present, then truncates
                // cost times multiplier to an int.
                float value = trueNameJson != null ? tradeValue + trueNameJson._addTradeVal : tradeValue;
                context.cost = (int)(jsonItem.GetSalePrice(0) * value);
                if (playerGold < context.cost)
                {
                    LayerUtil.ShowMessage("Library not set", default(Color), false);
                    return;
                }
            }

            Action executeRemainingLogic = context.Execute;
            if (conditionSatisfied)
            {
                executeRemainingLogic();
                return;
            }
            CardDraw.ShowMessageBox("player", "tradeValue", null, false, executeRemainingLogic, null);
        }
    }
}
