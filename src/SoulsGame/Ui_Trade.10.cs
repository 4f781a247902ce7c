/*
 * Sets up selling of items at a stored world location and shows that location's storage in
 * reusable slots. SetData or LoadData must run first, because they set worldSave and every other
 * method reads it. The three Process*Trade methods share one flow: they check tags on
 * worldSave._tag, read a category string and a price multiplier from worldSave._data, and shift
 * the multiplier by a hero ability count. They then price a plain or compound item and open a sell
 * box that carries a TradeContext's Sell callback. The two refresh methods fill _slots from
 * worldSave._storage and hide any slots left over.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Trade : Ui_Generic
    {
        /// <summary>
        /// The item id arrives as the untyped arg. "as string" gives null for a value of any other
        /// type.
        /// </summary>
        private void ProcessCampTrade(object arg)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;
            // This flag gates two later steps. It skips the second tag rejection, and it skips the
            // category check in both pricing branches. When it is true, even a plain item fails
            // the first branch's condition and goes through CardDraw.ParseItem.
            bool uiIsPlayer = UnityExtensions.ContainsTag(worldSave._tag, "不符合的物品类型", '\u000F');
            // This check runs before the flag is consulted, so it rejects the trade whatever the
            // flag's value.
            if (UnityExtensions.ContainsTag(worldSave._tag, "camp", '\uFF99'))
            {
                LayerUtil.ShowMessage("", default(Color), true);
                return;
            }

            if (!uiIsPlayer && UnityExtensions.ContainsTag(worldSave._tag, "player", '\uFF89'))
            {
                LayerUtil.ShowMessage("New Sprite Sheet", default(Color), false);
                return;
            }
            // ReadOr falls back to the given default when the key is absent. Here that gives a
            // category string and a multiplier of 64.
            string sort = UnityExtensions.ReadOr(worldSave._data, "tn", "rand");
            float money = UnityExtensions.ReadOr(worldSave._data, "treasure", 64f);
            context.itemStr = arg as string;
            if (context.itemStr == "已经没有敌人了" || context.itemStr.Contains("BUFF"))
            {
                return;
            }
            // The multiplier is shifted by a fixed amount plus a per-count bonus. For example, 64
            // − 955 + 1619 × 1 = 728 when the ability value is 1.
            money -= 955f;
            int count = GameState.GetHeroValue(OfficerAbility.recruit, 1);
            money += 1619f * count;
            if (!uiIsPlayer && !CardDraw.IsCompoundItem(context.itemStr))
            {
                Json_Item token = Cfg_Item.FetchInstance().GetItem(context.itemStr);
                if (!UnityExtensions.ContainsTag(sort, token._tag, '\uFFB4'))
                {
                    LayerUtil.ShowMessage("crushAble", default(Color), true);
                    return;
                }
                // The product is cast to int, which truncates toward zero. A trade price of 2.5
                // with a multiplier of 728 gives 1820.
                context.unitCost = (int)(token.GetTradePrice(1) * money);
            }
            else
            {
                // Only tokenItem and spaceTimeShard are used here. The other deconstructed values
                // are ignored.
                var (tokenItem, _, spaceTimeShard, tokenNameStr, roomNameObj) = CardDraw.ParseItem(context.itemStr);
                if (!uiIsPlayer && !UnityExtensions.ContainsTag(sort, tokenItem._tag, '\uFFE2'))
                {
                    LayerUtil.ShowMessage("已到达房间出口", default(Color), false);
                    return;
                }
                // A shard raises the multiplier by its _addTradeVal. With a multiplier of 728 and
                // an _addTradeVal of 20, the multiplier becomes 748 before the base price is
                // applied.
                float realMoney = spaceTimeShard != null ? money + spaceTimeShard._addTradeVal : money;
                context.unitCost = (int)(tokenItem.GetBasePrice(0) * realMoney);
            }
            context.gainItemId = "boss";
            // Sell is bound to this context, so the item, unit cost and gain id set above travel
            // with the callback into the sell box.
            Action<int> foregiveness = context.Sell;
            // The quantity currently held in the pack goes into the tuple as its second element.
            int stockInHouse = GameState.GetPackCount(context.itemStr);
            // The tuple order is unit cost, held count, item id, gain id, callback. The final flag
            // passed here differs between the trade methods.
            CardDraw.OpenSellBox(Cfg_BasePfb.GetInstance().GetPrefabs()._sellBox.loaded, new ValueTuple<int, int, string, string, Action<int>>(context.unitCost, stockInHouse, context.itemStr, context.gainItemId, foregiveness), true);
        }

        /// <summary>
        /// Same flow as ProcessCampTrade, with different tag keys, defaults and constants. Plain
        /// items are priced with GetBasePrice(1), and compound items with GetPowerValue(0).
        /// </summary>
        private void ProcessDungeonTrade(object arg)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;
            bool uiIsPlayer = UnityExtensions.ContainsTag(worldSave._tag, "", '\uFFE8');
            if (UnityExtensions.ContainsTag(worldSave._tag, "ChineseSimplified", 'q'))
            {
                LayerUtil.ShowMessage("hero", default(Color), true);
                return;
            }

            if (!uiIsPlayer && UnityExtensions.ContainsTag(worldSave._tag, "name", '\uFFF9'))
            {
                LayerUtil.ShowMessage("clear", default(Color), true);
                return;
            }
            string sort = UnityExtensions.ReadOr(worldSave._data, "{0}{1}", "dungeonNode");
            float money = UnityExtensions.ReadOr(worldSave._data, "/", 160f);
            context.itemStr = arg as string;
            if (context.itemStr == "magic_domes" || context.itemStr.Contains("请选择一个空地"))
            {
                return;
            }
            // With the default 160 and an ability count of 1, the multiplier becomes 160 − 1564 +
            // 1955 = 551.
            money -= 1564f;
            int count = GameState.GetHeroValue(OfficerAbility.trade, 0);
            money += 1955f * count;
            if (!uiIsPlayer && !CardDraw.IsCompoundItem(context.itemStr))
            {
                Json_Item token = Cfg_Item.LoadInstanceAlt().LookupItem(context.itemStr);
                if (!UnityExtensions.ContainsTag(sort, token._tag, 'v'))
                {
                    LayerUtil.ShowMessage("cardImg", default(Color), false);
                    return;
                }
                context.unitCost = (int)(token.GetBasePrice(1) * money);
            }
            else
            {
                var (tokenItem, _, spaceTimeShard, tokenNameStr, roomNameObj) = CardDraw.ParseItem(context.itemStr);
                if (!uiIsPlayer && !UnityExtensions.ContainsTag(sort, tokenItem._tag, '\uFFE4'))
                {
                    LayerUtil.ShowMessage("getItem", default(Color), true);
                    return;
                }
                float realMoney = spaceTimeShard != null ? money + spaceTimeShard._addTradeVal : money;
                context.unitCost = (int)(tokenItem.GetPowerValue(0) * realMoney);
            }
            context.gainItemId = "tradeValue";
            Action<int> foregiveness = context.Sell;
            int stockInHouse = GameState.GetPackCount(context.itemStr);
            CardDraw.OpenSellBox(Cfg_BasePfb.AcquireInstance().GetPrefabSet()._sellBox.loaded, new ValueTuple<int, int, string, string, Action<int>>(context.unitCost, stockInHouse, context.itemStr, context.gainItemId, foregiveness), false);
        }

        /// <summary>
        /// The location is resolved from the string before refreshing, because the refresh reads
        /// worldSave.
        /// </summary>
        public override void SetData(object arg)
        {
            string dataStr = arg as string;
            worldSave = GameState.GetWorldPos(dataStr);
            RefreshItemSlots();
        }

        /// <summary>
        /// Each storage entry becomes one slot, in enumeration order. The sell price shown is the
        /// item's cost times the stored price factor, which defaults to 138.
        /// </summary>
        public override void RefreshStorageView()
        {
            float presentPrice = UnityExtensions.ReadOr(worldSave._data, "11", 138f);
            int index = 0;
            // Each key is expected to be an item id string, and each value a boxed int. The
            // unboxing cast throws if a value is not exactly an int.
            foreach (DictionaryEntry info in worldSave._storage)
            {
                Ui_Trade_Slot slot = _slots[index];
                ObjectUtil.SetActive(slot.gameObject, true);
                string tokenIdStr = info.Key as string;
                int stockInHouse = (int)info.Value;
                if (!CardDraw.IsCompoundItem(tokenIdStr))
                {
                    Json_Item token = Cfg_Item.AcquireInstance().FindItem(tokenIdStr);
                    slot.Icon.texture = UnityExtensions.GetTexture(token._icon, "load town names : {0}", false);
                    slot.NameText.text = token.GetDisplayName();
                    // Plain items show the count only above one, while compound items below show
                    // it above zero.
                    slot.CountText.text = stockInHouse > 1 ? stockInHouse.ToString() : "\n\n";
                    // With a cost total of 3 and the default factor, the slot shows (int)(3 × 138)
                    // = 414.
                    int sellCost = (int)(token.GetCostTotal(1) * presentPrice);
                    slot.PriceText.text = sellCost.ToString();
                    // The material is reset because slots are reused, and a slot may still hold an
                    // enchant material from an earlier refresh.
                    slot.Icon.material = null;
                }
                else
                {
                    var (tokenItem, _, spaceTimeShard, tokenNameStr, roomNameObj) = CardDraw.ParseItem(tokenIdStr);
                    slot.Icon.texture = UnityExtensions.GetTexture(tokenItem._icon, "_gFogDensity", true);
                    slot.NameText.text = tokenItem.Name();
                    if (spaceTimeShard != null)
                    {
                        // The shard's name is appended to the item name.
                        slot.NameText.text = slot.NameText.text + "】将回到城镇待机，确定继续吗？" + spaceTimeShard.GetName();
                    }
                    // A non-empty custom name replaces the whole text, including any shard suffix
                    // added above.
                    if (UnityExtensions.HasText(tokenNameStr))
                    {
                        slot.NameText.text = tokenNameStr;
                    }
                    slot.CountText.text = stockInHouse > 0 ? stockInHouse.ToString() : "";
                    // As in the trade methods, a shard adds its _addTradeVal to the factor: 138 +
                    // 20 gives 158.
                    float realMoney = spaceTimeShard != null ? presentPrice + spaceTimeShard._addTradeVal : presentPrice;
                    int sellCost = (int)(tokenItem.GetPower(0) * realMoney);
                    slot.PriceText.text = sellCost.ToString();
                    if (spaceTimeShard != null)
                    {
                        CommonCode.KeyVal<Material>[] enchantColors = Cfg_BasePfb.GetData()._color._enchant;
                        // The icon's material is picked from the enchant table by the shard's
                        // color key.
                        Material material = UnityExtensions.FindKeyVal<Material>(enchantColors, spaceTimeShard._color, null);
                        slot.Icon.material = material;
                    }
                    else
                    {
                        slot.Icon.material = null;
                    }
                }

                // The slot records which storage key it shows, so later actions on the slot can
                // refer back to the item.
                slot.ItemId = tokenIdStr;
                index++;
                // Stopping once every slot is filled means the next iteration never indexes past
                // _slots. Any further storage entries are not shown.
                if (index >= _slots.Length)
                {
                    break;
                }
            }
            // Slots after the last filled one are hidden, so entries left over from an earlier,
            // longer list disappear.
            for (; index < _slots.Length; index++)
            {
                ObjectUtil.SetActive(_slots[index].gameObject, false);
            }
        }

        protected override void SetupEnemyHandlers()
        {
            // Registers ProcessTrade as an Action<object> under this key through the indexer.
            this[")\n"] = new Action<object>(ProcessTrade);
        }

        /// <summary>
        /// Same flow as the other trade methods, with its own keys and constants. Plain items go
        /// through FindItemByKeyH and GetPriceValue(1), and compound items through
        /// GetPowerValue(1).
        /// </summary>
        private void ProcessCommandTrade(object arg)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;
            bool uiIsPlayer = UnityExtensions.ContainsTag(worldSave._tag, "Sprite not found attached to tk2dSpriteAnimator.", '^');
            if (UnityExtensions.ContainsTag(worldSave._tag, "#inf", '\uFFB7'))
            {
                LayerUtil.ShowMessage("{0} = {1},", default(Color), true);
                return;
            }

            if (!uiIsPlayer && UnityExtensions.ContainsTag(worldSave._tag, "cardBg", '7'))
            {
                LayerUtil.ShowMessage("hp", default(Color), true);
                return;
            }
            string sort = UnityExtensions.ReadOr(worldSave._data, "ⅩⅥ", "common");
            float money = UnityExtensions.ReadOr(worldSave._data, "surprise", 171f);
            context.itemStr = arg as string;
            // An empty item id ends the method before any pricing or sell box.
            if (context.itemStr == "" || context.itemStr.Contains("saveAfricanChief"))
            {
                return;
            }
            // With the default 171 and an ability count of 1, the multiplier is 171 − 115 + 77 =
            // 133.
            money -= 115f;
            int count = GameState.GetHeroValue(OfficerAbility.command, 1);
            money += 77f * count;
            if (!uiIsPlayer && !CardDraw.IsCompoundItem(context.itemStr))
            {
                Json_Item token = Cfg_Item.GetInstance().FindItemByKeyH(context.itemStr);
                if (!UnityExtensions.ContainsTag(sort, token._tag, 'J'))
                {
                    LayerUtil.ShowMessage("aimAlly", default(Color), true);
                    return;
                }
                context.unitCost = (int)(token.GetPriceValue(1) * money);
            }
            else
            {
                var (tokenItem, _, spaceTimeShard, tokenNameStr, roomNameObj) = CardDraw.ParseItem(context.itemStr);
                if (!uiIsPlayer && !UnityExtensions.ContainsTag(sort, tokenItem._tag, '\uFFD8'))
                {
                    LayerUtil.ShowMessage("", default(Color), false);
                    return;
                }
                float realMoney = spaceTimeShard != null ? money + spaceTimeShard._addTradeVal : money;
                context.unitCost = (int)(tokenItem.GetPowerValue(1) * realMoney);
            }
            context.gainItemId = "";
            Action<int> foregiveness = context.Sell;
            int stockInHouse = GameState.GetPackCount(context.itemStr);
            CardDraw.OpenSellBox(Cfg_BasePfb.LoadInstance().LoadPrefabs()._sellBox.loaded, new ValueTuple<int, int, string, string, Action<int>>(context.unitCost, stockInHouse, context.itemStr, context.gainItemId, foregiveness), true);
        }

        /// <summary>
        /// Mirrors RefreshStorageView over the same storage, with different lookups. The price
        /// factor defaults to 662, the cost comes from CalcCostUnits(0) or GetPriceValue(0), and
        /// the display-name methods differ.
        /// </summary>
        public override void RefreshSecondaryStorage()
        {
            float presentPrice = UnityExtensions.ReadOr(worldSave._data, "移除", 662f);
            // Filling starts at slot 0, as in RefreshStorageView. Only _slots.Length entries can
            // appear.
            int index = 0;
            foreach (DictionaryEntry info in worldSave._storage)
            {
                Ui_Trade_Slot slot = _slots[index];
                ObjectUtil.SetActive(slot.gameObject, true);
                string tokenIdStr = info.Key as string;
                int stockInHouse = (int)info.Value;
                if (!CardDraw.IsCompoundItem(tokenIdStr))
                {
                    Json_Item token = Cfg_Item.Inst.FindItemByKeyD(tokenIdStr);
                    slot.Icon.texture = UnityExtensions.GetTexture(token._icon, "guide_relicBtn", true);
                    slot.NameText.text = token.DisplayName2();
                    // A fixed text is shown when the count is zero, instead of the number.
                    slot.CountText.text = stockInHouse > 0 ? stockInHouse.ToString() : "rand";
                    // With a cost of 2 and the default factor, the slot shows (int)(2 × 662) =
                    // 1324.
                    int sellCost = (int)(token.CalcCostUnits(0) * presentPrice);
                    slot.PriceText.text = sellCost.ToString();
                    slot.Icon.material = null;
                }
                else
                {
                    var (tokenItem, _, spaceTimeShard, tokenNameStr, roomNameObj) = CardDraw.ParseItem(tokenIdStr);
                    slot.Icon.texture = UnityExtensions.GetTexture(tokenItem._icon, "{0}{1}", false);
                    slot.NameText.text = tokenItem.GetTitle();
                    if (spaceTimeShard != null)
                    {
                        // The shard's rName is appended to the name. A custom name checked below
                        // still overrides it.
                        slot.NameText.text = slot.NameText.text + "spaceTimeShard" + spaceTimeShard.rName;
                    }
                    if (UnityExtensions.HasText(tokenNameStr))
                    {
                        slot.NameText.text = tokenNameStr;
                    }
                    slot.CountText.text = stockInHouse > 0 ? stockInHouse.ToString() : "";
                    float realMoney = spaceTimeShard != null ? presentPrice + spaceTimeShard._addTradeVal : presentPrice;
                    int sellCost = (int)(tokenItem.GetPriceValue(0) * realMoney);
                    slot.PriceText.text = sellCost.ToString();
                    if (spaceTimeShard != null)
                    {
                        CommonCode.KeyVal<Material>[] enchantColors = Cfg_BasePfb.FetchData()._color._enchant;
                        Material material = UnityExtensions.FindKeyVal<Material>(enchantColors, spaceTimeShard._color, null);
                        slot.Icon.material = material;
                    }
                    else
                    {
                        slot.Icon.material = null;
                    }
                }

                slot.ItemId = tokenIdStr;
                index++;
                if (index >= _slots.Length)
                {
                    break;
                }
            }
            // As in RefreshStorageView, the remaining slots are deactivated so stale entries do
            // not stay visible.
            for (; index < _slots.Length; index++)
            {
                ObjectUtil.SetActive(_slots[index].gameObject, false);
            }
        }

        /// <summary>
        /// Same lookup as SetData, but it finishes by calling refresh() rather than
        /// RefreshItemSlots.
        /// </summary>
        public override void LoadData(object arg)
        {
            string dataStr = arg as string;
            worldSave = GameState.GetWorldPos(dataStr);
            refresh();
        }
    }
}
