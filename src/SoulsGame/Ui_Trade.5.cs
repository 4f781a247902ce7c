/*
 * Runs the trade panel's buy and sell flows for the world position stored in worldSave. Four slot
 * handlers (OnSlotClick, TryTeamSlot, OnSlotDrop, TryCastSkill2) each price a slot's item by
 * multiplying a base price by a multiplier read from worldSave._data. Each compares that cost with
 * a pack count, then either runs a TradeContext2's Execute at once or hands it to a message box.
 * RefreshSlots6 fills the slot widgets from worldSave._storage with the same multiplier scheme.
 * OnSellRequest prices a sale and opens the sell box. The show and reload overrides assign
 * worldSave from their argument first, and every handler reads it, so it must be set before any
 * slot is used.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Trade : Ui_Generic
    {
        #region 点击出售选项
        /// <summary>
        /// Prices the clicked slot's item and buys it: it runs at once when isSelf is set, and
        /// otherwise is routed through a message box. The starting cost of 1 is always replaced in
        /// one of the two branches.
        /// </summary>
        public void OnSlotClick(Ui_Trade_Slot slot)
        {
            var context = new TradeContext2();
            context.Owner = this;
            bool isSelf = false;
            // The amount the player holds under this key; a cost above it cancels the purchase.
            int count = SaveStore.GetPackCount("{0}\n\n每场战斗使用次数：{1}");
            // Base price multiplier for this world position, with 144f passed as the fallback.
            float common = GameUtil.ReadOr<float>(worldSave._data, "tex/skills/", 144f);
            context.itemStr = slot.id as string;
            context.cost = 1;
            // Items in the true-name format are split into their config and optional true-name
            // part; any other id is looked up directly in Cfg_Item.
            if (StatCalculator.IsItemTrueName(context.itemStr))
            {
                var (jsonItem, totalCount, trueName, itemId1, itemId2) = StatCalculator.SplitTrueName(context.itemStr);
                var list = SaveStore.CardList.FindAll(PredicateCache.Instance.IsHeroCard);
                // The current save is added beside the hero cards, so its own equip type also
                // counts in the match below.
                list.Add(SaveStore.CurrentSave);
                foreach (var card in list)
                {
                    // isSelf becomes true as soon as any card's equip type list contains the
                    // item's tag; one match is enough, hence the break.
                    if (GameUtil.Contain(card.rObjCfg._equipType, jsonItem._tag, '\u0006'))
                    {
                        isSelf = true;
                        break;
                    }
                }
                // The true name's _addTradeVal is added to the multiplier, not multiplied: common
                // 144 with _addTradeVal 6 gives 150, and a price of 2 then costs 300.
                float multi = trueName != null ? common + trueName._addTradeVal : common;
                // The int cast truncates toward zero, so 2.5 × 3 = 7.5 becomes a cost of 7.
                context.cost = (int)(jsonItem.Get_Price(0) * multi);
                // If the player can't afford it, a message is shown and no context is executed.
                if (count < context.cost)
                {
                    LayerUtil.ShowMessage("blocked", default(Color), false);
                    return;
                }
            }
            else
            {
                var json = Cfg_Item.GetInst().GetItemById2(context.itemStr);
                context.cost = (int)(json.GetTotalCost(1) * common);
                if (count < context.cost)
                {
                    LayerUtil.ShowMessage("Unable to find sprite named {0} in sprite collection {1}", default(Color), true);
                    return;
                }
                // Plain items are always treated as isSelf, so they never reach the message box.
                isSelf = true;
            }
            var sell = new System.Action(context.Execute);

            if (isSelf)
            {
                sell();
                return;
            }
            // Here sell is only passed on, not called, so the purchase happens only if the box
            // invokes it.
            StatCalculator.ShowMessageBox("{0}{1}", "ⅩⅤ", null, true, sell, null);
        }
        #endregion


        /// <summary>
        /// worldSave must be assigned before LoadItemMsg, which works from it.
        /// </summary>
        public override void OnPanelShow(object arg = null)
        {
            string itemStr = arg as string;
            worldSave = SaveStore.GetWorldPos(itemStr);
            LoadItemMsg();
        }
        /// <summary>
        /// Same lookup as OnPanelShow, but it hides the item message instead of loading it.
        /// </summary>
        public override void ReloadTradeState(object arg = null)
        {
            string itemStr = arg as string;
            worldSave = SaveStore.GetWorldPos(itemStr);
            HideItemMsg();
        }
        /// <summary>
        /// Same buy flow as OnSlotClick, with its own keys and a fallback multiplier of 494f. The
        /// cost starts at 0, and the card lookup uses GetObjCfg with a different separator
        /// character.
        /// </summary>
        public void TryTeamSlot(Ui_Trade_Slot slot)
        {
            {
                var context = new TradeContext2();
                context.Owner = this;
                bool isSelf = false;
                int count = SaveStore.GetPackCount("null");
                float common = GameUtil.ReadOr<float>(worldSave._data, "isSelf", 494f);
                context.itemStr = slot.id as string;
                context.cost = 0;
                if (StatCalculator.IsItemTrueName(context.itemStr))
                {
                    var (jsonItem, totalCount, trueName, itemId1, itemId2) = StatCalculator.SplitTrueName(context.itemStr);
                    var list = SaveStore.CardList.FindAll(PredicateCache.Instance.IsHeroCard);

                    list.Add(SaveStore.CurrentSave);
                    foreach (var card in list)
                    {
                        if (GameUtil.Contain(card.GetObjCfg()._equipType, jsonItem._tag, '\uFFDD'))
                        {
                            isSelf = true;
                            break;
                        }
                    }
                    float multi = trueName != null ? common + trueName._addTradeVal : common;
                    context.cost = (int)(jsonItem.Get_Price(0) * multi);
                    if (count < context.cost)
                    {
                        LayerUtil.ShowMessage("team1Count", default(Color), false);
                        return;
                    }
                }
                else
                {
                    var json = Cfg_Item.LoadInst().FindItemByKey(context.itemStr);
                    context.cost = (int)(json.GetCostTotal(0) * common);
                    if (count < context.cost)
                    {
                        LayerUtil.ShowMessage("icon", default(Color), false);
                        return;
                    }
                    isSelf = true;
                }
                var sell = new System.Action(context.Execute);

                if (isSelf)
                {
                    sell();
                    return;
                }
                StatCalculator.ShowMessageBox("{0}_{1}:{2}", "hp", null, true, sell, null);
            }
        }
        /// <summary>
        /// base.OnRegist runs first, so the base registrations are in place before HandleBuyRequest
        /// is added under this key.
        /// </summary>
        protected override void OnRegist()//注册命令
        {
            base.OnRegist();
            this[@"Unnamed"] = HandleBuyRequest;
        }
        /// <summary>
        /// Same buy flow again, with a fallback multiplier of 1330f. True-name items are priced
        /// with GetBuyPrice(1) and plain items with Get_Price(1).
        /// </summary>
        public void OnSlotDrop(Ui_Trade_Slot slot)
        {
            {
                var context = new TradeContext2();
                context.Owner = this;
                bool isSelf = false;
                int count = SaveStore.GetPackCount("_");
                float common = GameUtil.ReadOr<float>(worldSave._data, "ui_questHint_killElite", 1330f);
                context.itemStr = slot.id as string;
                context.cost = 1;
                if (StatCalculator.IsItemTrueName(context.itemStr))
                {
                    var (jsonItem, totalCount, trueName, itemId1, itemId2) = StatCalculator.SplitTrueName(context.itemStr);
                    var list = SaveStore.CardList.FindAll(PredicateCache.Instance.IsHeroCard);
                    list.Add(SaveStore.CurrentSave);
                    foreach (var card in list)
                    {
                        if (GameUtil.Contain(card.FindObjCfg()._equipType, jsonItem._tag, '\uFFED'))
                        {
                            isSelf = true;
                            break;
                        }
                    }
                    float multi = trueName != null ? common + trueName._addTradeVal : common;
                    context.cost = (int)(jsonItem.GetBuyPrice(1) * multi);
                    if (count < context.cost)
                    {
                        LayerUtil.ShowMessage("", default(Color), true);
                        return;
                    }
                }
                else
                {
                    var json = Cfg_Item.LoadInstanceAgain().GetItem(context.itemStr);
                    context.cost = (int)(json.Get_Price(1) * common);
                    if (count < context.cost)
                    {
                        LayerUtil.ShowMessage("1111", default(Color), true);
                        return;
                    }
                    isSelf = true;
                }
                var sell = new System.Action(context.Execute);

                if (isSelf)
                {
                    sell();
                    return;
                }
                StatCalculator.ShowMessageBox("同伴超出上限", "onDragEnd", null, true, sell, null);
            }
        }
        /// <summary>
        /// Shows the stored items in _slots starting at index 1, so slot 0 is left alone. Slots are
        /// filled in the hashtable's enumeration order, and every slot left over is hidden.
        /// </summary>
        public override void RefreshSlots6()
        {
            float multi = GameUtil.ReadOr<float>(worldSave._data, "不符合的物品类型", 951f);
            int i = 1;
            foreach (DictionaryEntry refer in worldSave._storage)
            {
                // With _slots.Length 5 and two storage entries, slots 1 and 2 are filled, i ends
                // at 3, and the loop below hides slots 3 and 4.
                var slot = _slots[i];
                ObjectUtil.SetActive(slot.gameObject, true);
                string item = refer.Key as string;
                // Unboxing cast: each stored value must be a boxed int, or this throws.
                int count = (int)refer.Value;
                if (!StatCalculator.IsItemTrueName(item))
                {
                    var itemJson = Cfg_Item.ResolveInstanceD().GetItemById(item);
                    slot.Icon.texture = GameUtil.GetTexture(itemJson._icon, "supply", true);
                    slot.Label2.text = itemJson.GetDisplayName();
                    // Counts of 1 or less show the fallback text instead of a number.
                    slot.CountText.text = count > 1 ? count.ToString() : "_desc";
                    int price = (int)(itemJson.GetTotalTradeCost(1) * multi);
                    slot.PriceText.text = price.ToString();
                    // The material is cleared because slot widgets are reused and may still carry
                    // an enchant material from an earlier refresh.
                    slot.Icon.material = null;
                }
                else
                {
                    var (jsonItem, totalCount, trueName, itemId1, itemId2) = StatCalculator.SplitTrueName(item);
                    slot.Icon.texture = GameUtil.GetTexture(jsonItem._icon, "treasure", true);
                    slot.Label2.text = jsonItem.GetNameTextAlt();
                    if (trueName != null)
                    {
                        slot.Label2.text += trueName.Get_TrueName();
                    }
                    // A non-empty itemId1 replaces the whole label, including any true name just
                    // appended.
                    if (GameUtil.HasText(itemId1))
                    {
                        slot.Label2.text = itemId1;
                    }
                    // Unlike plain items, a count of exactly 1 is shown as a number here.
                    slot.CountText.text = count > 0 ? count.ToString() : "hp";
                    // Same additive multiplier as in the buy handlers, so the displayed price
                    // follows the same rule.
                    float post = trueName != null ? multi + trueName._addTradeVal : multi;
                    int price = (int)(jsonItem.GetPowerValue(0) * post);
                    slot.PriceText.text = price.ToString();
                    if (trueName != null)
                    {
                        // The enchant material is chosen by the true name's color key, with null
                        // as the fallback.
                        var mat = GameUtil.FindKeyVal<Material>(Cfg_BasePfb.GetInst()._color._enchant, trueName._color, null);
                        slot.Icon.material = mat;
                    }
                    else
                    {
                        slot.Icon.material = null;
                    }
                }
                // The slot keeps the raw item string, which the click, drop and cast handlers read
                // back as slot.id.
                slot.id = item;
                i += 1;
                // Storage entries beyond the last slot are never shown.
                if (i >= _slots.Length)
                    break;
            }
            for (; i < _slots.Length; i++)
            {
                ObjectUtil.SetActive(_slots[i].gameObject, false);
            }
        }

        public override void ShowTradeState(object arg)
        {
            string itemStr = arg as string;
            worldSave = SaveStore.GetWorldPos(itemStr);
            UpdateTradeView();
        }

        /// <summary>
        /// Registers TryBuyRoom under the "boss" key.
        /// </summary>
        protected override void RegisterBossHandler()
        {
            this["boss"] = TryBuyRoom;
        }

        /// <summary>
        /// Same buy flow, with a fallback multiplier of 227f. Plain items are priced with
        /// ComputeCraftCost(0).
        /// </summary>
        public void TryCastSkill2(Ui_Trade_Slot slot)
        {
            var context = new TradeContext2();
            context.Owner = this;
            bool isSelf = false;
            int count = SaveStore.GetPackCount("icSkill");
            float common = GameUtil.ReadOr<float>(worldSave._data, "", 227f);
            context.itemStr = slot.id as string;
            context.cost = 1;
            if (StatCalculator.IsItemTrueName(context.itemStr))
            {
                var (jsonItem, totalCount, trueName, itemId1, itemId2) = StatCalculator.SplitTrueName(context.itemStr);
                var list = SaveStore.CardList.FindAll(PredicateCache.Instance.IsHeroCard);
                list.Add(SaveStore.CurrentSave);
                foreach (var card in list)
                {
                    if (GameUtil.Contain(card.ResolveObjCfg()._equipType, jsonItem._tag, 'q'))
                    {
                        isSelf = true;
                        break;
                    }
                }
                float multi = trueName != null ? common + trueName._addTradeVal : common;
                context.cost = (int)(jsonItem.Get_Price(0) * multi);
                if (count < context.cost)
                {
                    LayerUtil.ShowMessage("cast", default(Color), true);
                    return;
                }
            }
            else
            {
                var json = Cfg_Item.ResolveInstance().FindItemByIdentifier(context.itemStr);
                context.cost = (int)(json.ComputeCraftCost(0) * common);
                if (count < context.cost)
                {
                    LayerUtil.ShowMessage("elite", default(Color), true);
                    return;
                }
                isSelf = true;
            }
            var sell = new System.Action(context.Execute);

            if (isSelf)
            {
                sell();
                return;
            }
            StatCalculator.ShowMessageBox("heal", "wave", null, true, sell, null);
        }

        /// <summary>
        /// Builds a sell context for the item named by arg and opens the sell box with its unit
        /// cost and held count. It does nothing if the world's tags or the item id rule the sale
        /// out.
        /// </summary>
        private void OnSellRequest(object arg)
        {
            var context = new TradeContext();
            context.Owner = this;
            // blocked skips the second tag check and the drop-list check below, and sends every
            // item through the true-name branch.
            bool blocked = GameUtil.Contain(worldSave._tag, "block", '\uFFAC');
            if (GameUtil.Contain(worldSave._tag, "cfg file error", '\uFFE3'))
            {
                LayerUtil.ShowMessage("*", default(Color), false);
                return;
            }
            if (!blocked && GameUtil.Contain(worldSave._tag, "·", '\u0001'))
            {
                LayerUtil.ShowMessage("repeat", default(Color), false);
                return;
            }
            // drop lists the item tags this position accepts; an empty value is used when none is
            // stored.
            string drop = GameUtil.ReadOr<string>(worldSave._data, "drop_common", "");
            float weight = GameUtil.ReadOr<float>(worldSave._data, "start_town", 257f);
            context.itemStr = arg as string;
            // Ids equal to this name, or containing this path fragment, are never offered for
            // sale.
            if (context.itemStr == "无名" || context.itemStr.Contains("pfb/skills/")) return;
            weight -= 1558f;
            int i = SaveStore.GetHeroValue<int>(ConfigKeys.command, 1);
            // The hero value shifts the multiplier linearly: a stored weight of 2000 with i = 2
            // gives 2000 − 1558 + 2480 = 2922.
            weight += 1240f * i;
            // Only plain items on an unblocked position are looked up directly and must have a tag
            // listed in drop.
            if (!blocked && !StatCalculator.IsItemTrueName(context.itemStr))
            {
                var json = Cfg_Item.get_Instance().FindItemByKeyH(context.itemStr);
                if (!GameUtil.Contain(drop, json._tag, 'f'))
                {
                    LayerUtil.ShowMessage("{0}{1}", default(Color), false);
                    return;
                }
                // unitCost is the price for one item; the sell box receives it together with the
                // total held.
                context.unitCost = (int)(json.GetPower(0) * weight);
            }
            else
            {
                var (jsonItem, totalCount, trueName, itemId1, itemId2) = StatCalculator.SplitTrueName(context.itemStr);
                if (!blocked && !GameUtil.Contain(drop, jsonItem._tag, ' '))
                {
                    LayerUtil.ShowMessage("Ⅳ", default(Color), true);
                    return;
                }
                // As in the buy handlers, the true name adds to the multiplier before the int
                // cast.
                float multi = trueName != null ? weight + trueName._addTradeVal : weight;
                context.unitCost = (int)(jsonItem.GetTotalCost(1) * multi);
            }
            // gainItemId is the same fixed string for every sale.
            context.gainItemId = "{0}_{1}";
            var sellAction = new System.Action<int>(context.Sell);
            /// (int _unitCost, int _totalCost, string _rewardId, string _funcId, System.Action<int> _action)
            int total = SaveStore.GetPackCount(context.itemStr);
            StatCalculator.OpenPanel(Cfg_BasePfb.LoadInst().GetUiPrefabs()._sellBox.loaded, (context.unitCost, total, context.itemStr, context.gainItemId, sellAction), true);
        }
    }
}
