/*
 * Fills the trade window's slot list from the world save and prepares buy and sell popups for a
 * chosen item. The three Refresh methods share one pattern: walk worldSave._storage, write icon,
 * name, count and a price into consecutive entries of _slots, then hide every slot left over. Each
 * price is a catalog cost times a float multiplier read from worldSave._data, plus the enchant's
 * _addTradeVal for enchanted equipment. BuyItem and SellItem check tags on worldSave, work out a
 * unit cost the same way, and open the _sellBox popup with a TradeContext whose Sell method is the
 * callback.
 */
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using Tk2dWrap;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Trade : Ui_Generic
    {
        /// <summary>
        /// Fills slots from index 1 upward, so slot 0 is never written or hidden by this method.
        /// </summary>
        public override void RefreshBuyList()
        {
            // Base price multiplier for every row in this pass; enchanted equipment adds its own
            // _addTradeVal on top of it.
            float num = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "{0} x{1}", 1112f);
            int num2 = 1;
            // Each storage entry maps an item id string to a count; entries beyond the last slot
            // are dropped by the break below.
            foreach (DictionaryEntry dictionaryEntry in worldSave._storage)
            {
                Ui_Trade_Slot ui_Trade_Slot = this._slots[num2];
                ObjectUtil.SetActive(ui_Trade_Slot.gameObject, true);
                string text = dictionaryEntry.Key as string;
                // Unboxing cast, so every value in _storage must be a boxed int or this line
                // throws.
                int num3 = (int)dictionaryEntry.Value;
                // Plain items are looked up in the item catalog; equipment ids are split by
                // ParseEquipment into base item, enchant (Item3) and an optional custom name
                // (Item4).
                if (!CardDraw.IsEquipment(text))
                {
                    Json_Item json_Item = Cfg_Item.GetInstance().FindItem(text);
                    ui_Trade_Slot.Icon.texture = (Texture)UnityExtensions.GetTexture(json_Item._icon, "_desc", false);
                    ui_Trade_Slot.Label2.text = json_Item.DisplayName2();
                    // Counts of zero or less show a fixed string instead of a number.
                    ui_Trade_Slot.CountText.text = ((num3 <= 0) ? "icon" : num3.ToString());
                    // The cast truncates toward zero: a price of 150 with multiplier 1.25 gives
                    // 187.5 and shows 187.
                    int num4 = (int)((float)json_Item.GetPrice(1) * num);
                    ui_Trade_Slot.PriceText.text = num4.ToString();
                    // Cleared so a slot reused from an earlier enchanted row does not keep its
                    // tinted material.
                    ui_Trade_Slot.Icon.material = null;
                }
                else
                {
                    var tuple = CardDraw.ParseEquipment(text);
                    ui_Trade_Slot.Icon.texture = (Texture)UnityExtensions.GetTexture(tuple.Item1._icon, "Layer 0", true);
                    ui_Trade_Slot.Label2.text = tuple.Item1.NameLabel();
                    if (tuple.Item3 != null)
                    {
                        // The enchant's name is appended to the base name, separated by a fixed
                        // string.
                        ui_Trade_Slot.Label2.text = ui_Trade_Slot.Label2.text + "floatSword" + tuple.Item3.GetName();
                    }
                    if (UnityExtensions.HasText(tuple.Item4))
                    {
                        // A non-empty custom name replaces the whole label, including any enchant
                        // name added just above.
                        ui_Trade_Slot.Label2.text = tuple.Item4;
                    }
                    ui_Trade_Slot.CountText.text = ((num3 <= 0) ? "_desc" : num3.ToString());
                    // Example: multiplier 1.5 and _addTradeVal 0.25 give 1.75, so a cost total of
                    // 200 prices at 350.
                    float num5 = (tuple.Item3 == null) ? num : (num + tuple.Item3._addTradeVal);
                    int num6 = (int)((float)tuple.Item1.GetCostTotal(0) * num5);
                    ui_Trade_Slot.PriceText.text = num6.ToString();
                    if (tuple.Item3 != null)
                    {
                        // Tints the icon with the material keyed by the enchant's colour in the
                        // enchant table, falling back to null when the key is absent.
                        Material material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetInstance()._color._enchant, tuple.Item3._color, null);
                        ui_Trade_Slot.Icon.material = material;
                    }
                    else
                    {
                        ui_Trade_Slot.Icon.material = null;
                    }
                }
                // Stored so a click on the slot can report which item it shows.
                ui_Trade_Slot.ItemId = text;
                num2++;
                // Stops once every slot is filled, so slot indexes never exceed the array.
                if (num2 >= this._slots.Length)
                {
                    break;
                }
            }
            // Hides the slots after the last one written; with an empty storage every slot from
            // index 1 on is hidden.
            while (num2 < this._slots.Length)
            {
                ObjectUtil.SetActive(this._slots[num2].gameObject, false);
                num2++;
            }
        }

        /// <summary>
        /// Same layout as RefreshBuyList, but prices come from GetBaseCost and counts of one or
        /// less show a string instead of a number.
        /// </summary>
        public override void RefreshSellList()
        {
            // Sell-side multiplier, read separately from the buy one so the two lists can price
            // the same item differently.
            float num = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "tk2d/BlendVertexColor", 732f);
            int num2 = 1;
            foreach (DictionaryEntry dictionaryEntry in worldSave._storage)
            {
                Ui_Trade_Slot ui_Trade_Slot = this._slots[num2];
                ObjectUtil.SetActive(ui_Trade_Slot.gameObject, true);
                string text = dictionaryEntry.Key as string;
                int num3 = (int)dictionaryEntry.Value;
                if (!CardDraw.IsEquipment(text))
                {
                    Json_Item json_Item = Cfg_Item.ReadInstance().FindItemByKeyF(text);
                    ui_Trade_Slot.Icon.texture = (Texture)UnityExtensions.GetTexture(json_Item._icon, "", false);
                    ui_Trade_Slot.Label2.text = json_Item.DisplayName();
                    ui_Trade_Slot.CountText.text = ((num3 <= 1) ? "" : num3.ToString());
                    // Uses the base cost rather than the cost total used on the buy side.
                    int num4 = (int)((float)json_Item.GetBaseCost(0) * num);
                    ui_Trade_Slot.PriceText.text = num4.ToString();
                    ui_Trade_Slot.Icon.material = null;
                }
                else
                {
                    var tuple = CardDraw.ParseEquipment(text);
                    ui_Trade_Slot.Icon.texture = (Texture)UnityExtensions.GetTexture(tuple.Item1._icon, "_b", true);
                    ui_Trade_Slot.Label2.text = tuple.Item1.NameText();
                    if (tuple.Item3 != null)
                    {
                        ui_Trade_Slot.Label2.text = ui_Trade_Slot.Label2.text + "clear" + tuple.Item3.GetTitle();
                    }
                    if (UnityExtensions.HasText(tuple.Item4))
                    {
                        ui_Trade_Slot.Label2.text = tuple.Item4;
                    }
                    ui_Trade_Slot.CountText.text = ((num3 <= 1) ? "tn" : num3.ToString());
                    // Enchant bonus is added to the multiplier, not to the cost, so it scales with
                    // the item's base cost.
                    float num5 = (tuple.Item3 == null) ? num : (num + tuple.Item3._addTradeVal);
                    int num6 = (int)((float)tuple.Item1.GetBaseCost(0) * num5);
                    ui_Trade_Slot.PriceText.text = num6.ToString();
                    if (tuple.Item3 != null)
                    {
                        Material material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.LoadInstance()._color._enchant, tuple.Item3._color, null);
                        ui_Trade_Slot.Icon.material = material;
                    }
                    else
                    {
                        ui_Trade_Slot.Icon.material = null;
                    }
                }
                ui_Trade_Slot.ItemId = text;
                num2++;
                if (num2 >= this._slots.Length)
                {
                    break;
                }
            }
            while (num2 < this._slots.Length)
            {
                ObjectUtil.SetActive(this._slots[num2].gameObject, false);
                num2++;
            }
        }

        /// <summary>
        /// Routes the handler key to OnItemTradeClicked, which receives the clicked slot's argument
        /// as an object.
        /// </summary>
        protected override void RegisterHandlers2()
        {
            this[""] = new Action<object>(this.OnItemTradeClicked);
        }

        /// <summary>
        /// Unlike the buy and sell lists, this one starts at slot 0.
        /// </summary>
        public override void RefreshQuestList()
        {
            // Multiplier for the quest list, read from its own key in worldSave._data.
            float num = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "quest update : {0}", 111f);
            int num2 = 0;
            foreach (DictionaryEntry dictionaryEntry in worldSave._storage)
            {
                Ui_Trade_Slot ui_Trade_Slot = this._slots[num2];
                ObjectUtil.SetActive(ui_Trade_Slot.gameObject, true);
                string text = dictionaryEntry.Key as string;
                int num3 = (int)dictionaryEntry.Value;
                if (!CardDraw.IsEquipment(text))
                {
                    Json_Item json_Item = Cfg_Item.AcquireInstance().GetItem(text);
                    ui_Trade_Slot.Icon.texture = (Texture)UnityExtensions.GetTexture(json_Item._icon, "objStay", true);
                    ui_Trade_Slot.Label2.text = json_Item.NameText2();
                    // Plain items hide counts of one or less, while equipment below hides only
                    // counts of zero or less.
                    ui_Trade_Slot.CountText.text = ((num3 <= 1) ? ")" : num3.ToString());
                    int num4 = (int)((float)json_Item.GetCostTotal2(0) * num);
                    ui_Trade_Slot.PriceText.text = num4.ToString();
                    ui_Trade_Slot.Icon.material = null;
                }
                else
                {
                    var tuple = CardDraw.ParseEquipment(text);
                    ui_Trade_Slot.Icon.texture = (Texture)UnityExtensions.GetTexture(tuple.Item1._icon, "", true);
                    ui_Trade_Slot.Label2.text = tuple.Item1.NameLabel2();
                    if (tuple.Item3 != null)
                    {
                        ui_Trade_Slot.Label2.text = ui_Trade_Slot.Label2.text + "tn" + tuple.Item3.GetLabel();
                    }
                    if (UnityExtensions.HasText(tuple.Item4))
                    {
                        ui_Trade_Slot.Label2.text = tuple.Item4;
                    }
                    // Unlike the plain-item branch above, a count of exactly one is shown as a
                    // number here.
                    ui_Trade_Slot.CountText.text = ((num3 <= 0) ? "gold" : num3.ToString());
                    float num5 = (tuple.Item3 == null) ? num : (num + tuple.Item3._addTradeVal);
                    int num6 = (int)((float)tuple.Item1.GetTotalCost(0) * num5);
                    ui_Trade_Slot.PriceText.text = num6.ToString();
                    if (tuple.Item3 != null)
                    {
                        Material material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.ReadInstance()._color._enchant, tuple.Item3._color, null);
                        ui_Trade_Slot.Icon.material = material;
                    }
                    else
                    {
                        ui_Trade_Slot.Icon.material = null;
                    }
                }
                ui_Trade_Slot.ItemId = text;
                num2++;
                if (num2 >= this._slots.Length)
                {
                    break;
                }
            }
            while (num2 < this._slots.Length)
            {
                ObjectUtil.SetActive(this._slots[num2].gameObject, false);
                num2++;
            }
        }

        /// <summary>
        /// Reads trade flags and allowed tags from worldSave, works out a unit cost, then opens the
        /// trade popup; any failed check shows a message and returns without opening it.
        /// </summary>
        private void BuyItem(object gg)
        {
            // The context carries item id, unit cost and owner; the callback delegate keeps it
            // alive until the popup answers.
            TradeContext context = new TradeContext();
            context.Owner = this;
            // When this flag is set, the tag check against the allowed list is skipped and all
            // items take the equipment branch.
            bool b = UnityExtensions.HasTag(worldSave._tag, "新游戏", '\uffae');
            // A blocking tag ends the purchase before any item lookup, whatever the flag above.
            if (UnityExtensions.HasTag(worldSave._tag, "keep", '\uff94'))
            {
                LayerUtil.ShowMessage("#inf", default(Color), true);
                return;
            }
            if (!b && UnityExtensions.HasTag(worldSave._tag, "", '\u0034'))
            {
                LayerUtil.ShowMessage("", default(Color), true);
                return;
            }
            // Tag list that an item's _tag must match for the trade to go ahead.
            string text = UnityExtensions.ReadOr<string>((IDictionary)worldSave._data, "ui_questHint_getItem", "ui_nodeEnd");
            float num = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "", 93f);
            context.itemStr = (gg as string);
            // Certain ids are rejected silently, without a message.
            if (context.itemStr == ">" || context.itemStr.Contains("elite"))
            {
                return;
            }
            // Shifts the multiplier and adds a step per point of the hero's supply value: a stored
            // 2000 with supply 1 becomes 2000 - 1779 + 1079 = 1300.
            num -= 1779f;
            int num2 = GameState.GetHeroValue<int>(OfficerAbility.supply, 0);
            num += 1079f * (float)num2;
            // With the flag set, even non-equipment ids are passed to ParseEquipment.
            if (!b && !CardDraw.IsEquipment(context.itemStr))
            {
                Json_Item json_Item = Cfg_Item.LoadInstance().LookupItem(context.itemStr);
                if (!UnityExtensions.HasTag(text, json_Item._tag, '\uffcd'))
                {
                    LayerUtil.ShowMessage("showUi", default(Color), true);
                    return;
                }
                context.unitCost = (int)((float)json_Item.GetCostTotal(1) * num);
            }
            else
            {
                var tuple = CardDraw.ParseEquipment(context.itemStr);
                // Equipment is checked against the base item's tag, not the enchant's.
                if (!b && !UnityExtensions.HasTag(text, tuple.Item1._tag, '\uffbb'))
                {
                    LayerUtil.ShowMessage("Need to rebuild font.", default(Color), false);
                    return;
                }
                // Enchant bonus adds to the adjusted multiplier, as in the list prices.
                float num3 = (tuple.Item3 != null) ? (num + tuple.Item3._addTradeVal) : num;
                context.unitCost = (int)((float)tuple.Item1.GetUnitCost(0) * num3);
            }
            context.gainItemId = "isGlbVal game:main > 2";
            Action<int> callback = new Action<int>(context.Sell);
            // Current pack count of this item, passed to the popup alongside the unit cost.
            int num4 = GameState.GetPackCount(context.itemStr);
            // The popup receives cost, owned count, item id, gained item id and the callback as
            // one tuple.
            CardDraw.ShowPopup(Cfg_BasePfb.FetchInstance().GetPrefabs()._sellBox.loaded, new ValueTuple<int, int, string, string, Action<int>>(context.unitCost, num4, context.itemStr, context.gainItemId, callback), false);
        }

        /// <summary>
        /// Mirrors BuyItem with its own flags, tag list, multiplier key and the soul hero value.
        /// </summary>
        private void SellItem(object gg)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;
            bool b = UnityExtensions.HasTag(worldSave._tag, "#", '\u0052');
            if (UnityExtensions.HasTag(worldSave._tag, "right", '\ufffb'))
            {
                LayerUtil.ShowMessage("productList", default(Color), true);
                return;
            }
            if (!b && UnityExtensions.HasTag(worldSave._tag, "", '\uff9b'))
            {
                LayerUtil.ShowMessage("ui_hintClick", default(Color), false);
                return;
            }
            string text = UnityExtensions.ReadOr<string>((IDictionary)worldSave._data, "Slow Motion", "");
            float num = UnityExtensions.ReadOr<float>((IDictionary)worldSave._data, "", 1182f);
            context.itemStr = (gg as string);
            if (context.itemStr == "" || context.itemStr.Contains("{0}_{1}:{2}"))
            {
                return;
            }
            // Example: a stored 2000 with soul 1 becomes 2000 - 1702 + 1562 = 1860 before any
            // enchant bonus.
            num -= 1702f;
            int num2 = GameState.GetHeroValue<int>(OfficerAbility.soul, 0);
            num += 1562f * (float)num2;
            if (!b && !CardDraw.IsEquipment(context.itemStr))
            {
                Json_Item json_Item = Cfg_Item.FetchInstance().EnsureItemBufferOnce(context.itemStr);
                if (!UnityExtensions.HasTag(text, json_Item._tag, 'u'))
                {
                    LayerUtil.ShowMessage("supply", default(Color), false);
                    return;
                }
                // Plain items are priced with GetSellCost times the adjusted multiplier, truncated
                // to an int.
                context.unitCost = (int)((float)json_Item.GetSellCost(0) * num);
            }
            else
            {
                var tuple = CardDraw.ParseEquipment(context.itemStr);
                if (!b && !UnityExtensions.HasTag(text, tuple.Item1._tag, 'S'))
                {
                    LayerUtil.ShowMessage(" ", default(Color), false);
                    return;
                }
                float num3 = (tuple.Item3 != null) ? (num + tuple.Item3._addTradeVal) : num;
                // Equipment uses the base item's cost total, scaled by the multiplier plus the
                // enchant's _addTradeVal.
                context.unitCost = (int)((float)tuple.Item1.GetCostTotal(1) * num3);
            }
            context.gainItemId = "_b";
            Action<int> callback = new Action<int>(context.Sell);
            int num4 = GameState.GetPackCount(context.itemStr);
            // Opens the same _sellBox popup as BuyItem, with context.Sell as the callback.
            CardDraw.ShowPopup(Cfg_BasePfb.AcquireInstance().GetPrefabSet()._sellBox.loaded, new ValueTuple<int, int, string, string, Action<int>>(context.unitCost, num4, context.itemStr, context.gainItemId, callback), false);
        }
    }
}
