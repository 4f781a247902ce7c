/*
 * Builds the trade panel's sell flow and its slot lists. The three click handlers share one path:
 * create a TradeContext, reject the click on tag checks against worldSave._tag, read a type filter
 * and a float multiplier from worldSave._data, shift the multiplier by the hero's ability level,
 * price the item as a plain config item or as a parsed instance item, then open the sell box with
 * that price and context.Sell as the callback. The two refresh methods walk worldSave._storage
 * into _slots in enumeration order, fill icon, name, count and price, and hide every slot left
 * over.
 */
using CommonCode;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Trade : Ui_Generic
    {
        /// <summary>
        /// The clicked item string arrives as data; nothing is sold here, the price and item are
        /// only handed to the sell box, whose callback is context.Sell.
        /// </summary>
        private void OnItemTradeClicked(object data)
        {
            var context = new TradeContext();
            context.Owner = this;
            // Computed first because a true result skips both the second tag rejection and the
            // type-filter checks in either pricing branch.
            bool isEquip = UnityExtensions.HasTag(worldSave._tag, "audio/cv/", 'V');
            // This rejection ignores isEquip, so it takes effect whichever way the flag is set.
            if (UnityExtensions.HasTag(worldSave._tag, "_", '\u000E'))
            {
                LayerUtil.ShowMessage("启动数据不符合类型", default(Color), true);
                return;
            }

            if (!isEquip && UnityExtensions.HasTag(worldSave._tag, "tk2d/tk2dSystem", 'Y'))
            {
                LayerUtil.ShowMessage("不符合的物品类型", default(Color), false);
                return;
            }

            string type = UnityExtensions.ReadOr<string>(worldSave._data, "audio/snd/", "default");
            float itemCost = UnityExtensions.ReadOr<float>(worldSave._data, "pfb/dragIcon", 885f);
            context.itemStr = data as string;
            // These item strings leave silently, with no message, unlike the tag rejections above.
            if (context.itemStr == "zzz" || context.itemStr.Contains("_g"))
            {
                return;
            }

            // Worked example with the default 885 and ability level 2: 885 - 1043 = -158, then
            // -158 + 1238 * 2 = 2318, which multiplies the base price below.
            itemCost -= 1043f;
            int level = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, 0);
            itemCost += 1238f * level;
            // Plain items priced through Cfg_Item take this branch; instance items, and all items
            // when isEquip is true, are parsed into a tuple instead.
            if (!isEquip && !CardDraw.IsInstanceItem(context.itemStr))
            {
                Json_Item salePrice = Cfg_Item.GetInstance().FindItem(context.itemStr);
                // The item's _tag must pass HasTag against the type string read from
                // worldSave._data, or a message is shown and no panel opens.
                if (!UnityExtensions.HasTag(type, salePrice._tag, '\uFFED'))
                {
                    LayerUtil.ShowMessage("enemy", default(Color), false);
                    return;
                }

                // The cast to int truncates toward zero, so a sell price of 3 at multiplier 2318.5
                // becomes 6955.
                context.unitCost = (int)(salePrice.GetSellPrice(1) * itemCost);
            }
            else
            {
                var tuple = CardDraw.ParseItem(context.itemStr);
                if (!isEquip && !UnityExtensions.HasTag(type, tuple.Item1._tag, '\uFFCB'))
                {
                    LayerUtil.ShowMessage("ui_questHint_clearMine", default(Color), false);
                    return;
                }
                // An Item3 part adds its _addTradeVal to the multiplier, for example 2318 + 50 =
                // 2368; without Item3 the multiplier is used unchanged.
                float more = tuple.Item3 != null ? itemCost + tuple.Item3._addTradeVal : itemCost;

                context.unitCost = (int)(tuple.Item1.GetCostTotal2(1) * more);
            }

            context.gainItemId = "objHint";
            // The context, already holding itemStr, unitCost and gainItemId, supplies the
            // callback, so it must be fully filled before this point.
            Action<int> callback = context.Sell;
            // The pack count is read when the panel opens and passed along with the price, item
            // and gain id.
            int haveNum = GameState.GetPackCount(context.itemStr);
            CardDraw.OpenPanel(Cfg_BasePfb.Instance.SelectUi()._sellBox.loaded, (context.unitCost, haveNum, context.itemStr, context.gainItemId, callback), true);
        }

        /// <summary>
        /// Follows the same sequence as OnItemTradeClicked with its own tag keys and filter; the
        /// level comes from OfficerAbility.command with a fallback of 1 instead of 0.
        /// </summary>
        private void OnCommandTradeClicked(object data)
        {
            var context = new TradeContext();
            context.Owner = this;
            bool effectLib = UnityExtensions.HasTag(worldSave._tag, "name", '*');
            if (UnityExtensions.HasTag(worldSave._tag, "objStop", '\uFFB7'))
            {
                LayerUtil.ShowMessage("objHint", default(Color), false);
                return;
            }

            if (!effectLib && UnityExtensions.HasTag(worldSave._tag, "Splash", '\uFFE1'))
            {
                LayerUtil.ShowMessage("pfb/gridMisc/", default(Color), true);
                return;
            }

            var kolos = UnityExtensions.ReadOr<string>(worldSave._data, "classChaos", "{0}{1}");
            float armor = UnityExtensions.ReadOr<float>(worldSave._data, "bag", 1519f);
            context.itemStr = data as string;
            if (context.itemStr == "/cfg" || context.itemStr.Contains("L"))
            {
                return;
            }

            // Worked example with the default 1519 and command level 1: 1519 - 951 = 568, then 568
            // + 1817 = 2385.
            armor -= 951f;
            var kolos2 = GameState.GetHeroValue<int>(OfficerAbility.command, 1);
            armor += 1817f * kolos2;
            if (!effectLib && !CardDraw.IsInstanceItem(context.itemStr))
            {
                Json_Item item = Cfg_Item.GetCurrent().GetItem(context.itemStr);
                if (!UnityExtensions.HasTag(kolos, item._tag, '\uFF9C'))
                {
                    LayerUtil.ShowMessage("{0}{1}", default(Color), true);
                    return;
                }

                context.unitCost = (int)(item.GetTradePrice(1) * armor);
            }
            else
            {
                var tuple = CardDraw.ParseItem(context.itemStr);

                if (!effectLib && !UnityExtensions.HasTag(kolos, tuple.Item1._tag, '\uFFC3'))
                {
                    LayerUtil.ShowMessage("option {0}", default(Color), true);
                    return;
                }
                float more = tuple.Item3 != null ? armor + tuple.Item3._addTradeVal : armor;

                // The instance branch uses GetTotalTradeCost(0) while the plain branch uses
                // GetTradePrice(1), so the two kinds of item are priced by different methods.
                context.unitCost = (int)(tuple.Item1.GetTotalTradeCost(0) * more);
            }

            context.gainItemId = "parry";
            Action<int> callback = context.Sell;
            int haveNum = GameState.GetPackCount(context.itemStr);
            CardDraw.OpenPanel(Cfg_BasePfb.Shared().SellUi()._sellBox.loaded, (context.unitCost, haveNum, context.itemStr, context.gainItemId, callback), false);
        }

        /// <summary>
        /// Registers SellItem under the string key in the panel's indexer, so lookups by that key
        /// run it with an object argument.
        /// </summary>
        protected override void BindAssistAction()
        {
            this["辅助"] = new Action<object>(SellItem);
        }

        /// <summary>
        /// Filling starts at slot index 1, so slot 0 is neither filled nor hidden by this method;
        /// the price multiplier is read once for all entries.
        /// </summary>
        public override void RefreshItemSlots()
        {
            var mul = UnityExtensions.ReadOr<float>(worldSave._data, "_desc", 433f);
            var num = 1;
            foreach (DictionaryEntry entry in worldSave._storage)
            {
                var cell = _slots[num];
                ObjectUtil.SetActive(cell.gameObject, true);
                var key = entry.Key as string;
                // The unboxing cast requires each storage value to be an int.
                var val = (int)entry.Value;
                if (!CardDraw.IsInstanceItem(key))
                {
                    var cost = Cfg_Item.GetDefault().LookupItem(key);
                    cell.Icon.texture = UnityExtensions.GetTexture(cost._icon, "objStay", true);
                    cell.Label2.text = cost.GetDisplayName();
                    // Plain items show their count when above 0; otherwise the fixed text is
                    // shown.
                    cell.CountText.text = val > 0 ? val.ToString() : "Click on the ground to spawn selected particles";
                    // Price is the craft cost at quantity 1 times the multiplier, truncated to
                    // int.
                    int goldCost = (int)(cost.ComputeCraftCost(1) * mul);
                    cell.PriceText.text = goldCost.ToString();
                    cell.Icon.material = null;
                }
                else
                {
                    var tuple = CardDraw.ParseItem(key);
                    cell.Icon.texture = UnityExtensions.GetTexture(tuple.Item1._icon, "10", false);
                    cell.Label2.text = tuple.Item1.GetFullName();
                    // The name is built in steps: base name, then Item3's display name appended,
                    // and Item4 replaces the whole label when it has text.
                    if (tuple.Item3 != null)
                    {
                        cell.Label2.text = cell.Label2.text + "rand" + tuple.Item3.GetDisplayName();
                    }

                    if (UnityExtensions.HasText(tuple.Item4))
                    {
                        cell.Label2.text = tuple.Item4;
                    }

                    // Instance items show their count only when it is above 1, unlike the
                    // plain-item branch above.
                    cell.CountText.text = val > 1 ? val.ToString() : "tex/items/";
                    float num2 = tuple.Item3 != null ? mul + tuple.Item3._addTradeVal : mul;
                    int goldCost = (int)(tuple.Item1.GetBaseCost(1) * num2);
                    cell.PriceText.text = goldCost.ToString();
                    if (tuple.Item3 != null)
                    {
                        // Item3's _color selects an enchant material; FindKeyVal is given null as
                        // its fallback, and items without Item3 get a null material.
                        KeyVal<Material>[] enchant = Cfg_BasePfb.Shared()._color._enchant;
                        var material = UnityExtensions.FindKeyVal<Material>(enchant, tuple.Item3._color, null);
                        cell.Icon.material = material;
                    }
                    else
                    {
                        cell.Icon.material = null;
                    }
                }

                // The storage key is stored on the cell so later clicks can identify which entry
                // the slot shows.
                cell.instanceId = key;

                // Increment and bound check together stop the loop once every slot is used, so
                // extra storage entries are not shown.
                if (++num >= _slots.Length)
                {
                    break;
                }
            }

            // Starts from the first unfilled index, so only slots after the last written one are
            // deactivated.
            for (; num < _slots.Length; num++)
            {
                ObjectUtil.SetActive(_slots[num].gameObject, false);
            }
        }

        /// <summary>
        /// Same validate, price and open-panel sequence as the other trade handlers, with the
        /// multiplier driven by OfficerAbility.action.
        /// </summary>
        private void OnKiaClicked(object data)
        {
            var context = new TradeContext();
            context.Owner = this;
            bool milkString = UnityExtensions.HasTag(worldSave._tag, "kia", '\uFFC7');
            if (UnityExtensions.HasTag(worldSave._tag, "keep", '^'))
            {
                LayerUtil.ShowMessage("audio/bgm/", default(Color), true);
                return;
            }

            if (!milkString && UnityExtensions.HasTag(worldSave._tag, "blocked", '\uFFBC'))
            {
                LayerUtil.ShowMessage("<color=#{0}>{1}{2}</color>", default(Color), false);
                return;
            }

            var kolos = UnityExtensions.ReadOr<string>(worldSave._data, "atk", "blankPos");
            float armor = UnityExtensions.ReadOr<float>(worldSave._data, "getItem", 802f);
            context.itemStr = data as string;
            if (context.itemStr == "tn" || context.itemStr.Contains("shop"))
            {
                return;
            }

            // Worked example with the default 802 and action level 1: 802 - 160 = 642, then 642 +
            // 710 = 1352.
            armor -= 160f;
            int level = GameState.GetHeroValue<int>(OfficerAbility.action, 0);
            armor += 710f * level;
            if (!milkString && !CardDraw.IsInstanceItem(context.itemStr))
            {
                Json_Item item = Cfg_Item.GetInstance().GetItemById(context.itemStr);
                if (!UnityExtensions.HasTag(kolos, item._tag, '\uFF88'))
                {
                    LayerUtil.ShowMessage("unit_vipElf", default(Color), true);
                    return;
                }

                context.unitCost = (int)(item.GetUnitCost(0) * armor);
            }
            else
            {
                var tuple = CardDraw.ParseItem(context.itemStr);
                if (!milkString && !UnityExtensions.HasTag(kolos, tuple.Item1._tag, '/'))
                {
                    LayerUtil.ShowMessage("{0}|{1}", default(Color), true);
                    return;
                }
                float more = tuple.Item3 != null ? armor + tuple.Item3._addTradeVal : armor;

                context.unitCost = (int)(tuple.Item1.GetTradePrice(1) * more);
            }

            context.gainItemId = "{0}_{1}";
            Action<int> callback = context.Sell;
            int haveNum = GameState.GetPackCount(context.itemStr);
            CardDraw.OpenPanel(Cfg_BasePfb.Inst.TradeUi()._sellBox.loaded, (context.unitCost, haveNum, context.itemStr, context.gainItemId, callback), false);
        }

        /// <summary>
        /// Fills from slot 0 and prices plain items with GetTotalCost(0) and instance items with
        /// GetUnitCost(1), each multiplied by the value read once here.
        /// </summary>
        public override void RefreshStorageSlots()
        {
            var itemCost = UnityExtensions.ReadOr<float>(worldSave._data, "Splash", 314f);
            var num = 0;
            foreach (DictionaryEntry entry in worldSave._storage)
            {
                var cell = _slots[num];
                ObjectUtil.SetActive(cell.gameObject, true);
                var key = entry.Key as string;
                var val = (int)entry.Value;
                if (!CardDraw.IsInstanceItem(key))
                {
                    var cost = Cfg_Item.GetShared().GetItemById(key);
                    cell.Icon.texture = UnityExtensions.GetTexture(cost._icon, "tex/items/", true);
                    cell.Label2.text = cost.GetLocalizedName();
                    // As in RefreshItemSlots, plain items show a count above 0 and instance items
                    // a count above 1.
                    cell.CountText.text = val > 0 ? val.ToString() : "gold";
                    int goldCost = (int)(cost.GetTotalCost(0) * itemCost);
                    cell.PriceText.text = goldCost.ToString();
                    cell.Icon.material = null;
                }
                else
                {
                    var tuple = CardDraw.ParseItem(key);
                    cell.Icon.texture = UnityExtensions.GetTexture(tuple.Item1._icon, "true", true);
                    // This version builds names from rName instead of the display-name methods,
                    // with the same append-then-override order.
                    cell.Label2.text = tuple.Item1.rName;
                    if (tuple.Item3 != null)
                    {
                        cell.Label2.text = cell.Label2.text + "rand" + tuple.Item3.rName;
                    }

                    if (UnityExtensions.HasText(tuple.Item4))
                    {
                        cell.Label2.text = tuple.Item4;
                    }

                    cell.CountText.text = val > 1 ? val.ToString() : "ParticleSysDisplayCanvas";
                    float num2 = tuple.Item3 != null ? itemCost + tuple.Item3._addTradeVal : itemCost;
                    int goldCost = (int)(tuple.Item1.GetUnitCost(1) * num2);
                    cell.PriceText.text = goldCost.ToString();
                    if (tuple.Item3 != null)
                    {
                        KeyVal<Material>[] enchant = Cfg_BasePfb.LoadSharedInstance()._color._enchant;
                        var material = UnityExtensions.FindKeyVal<Material>(enchant, tuple.Item3._color, null);
                        cell.Icon.material = material;
                    }
                    else
                    {
                        cell.Icon.material = null;
                    }
                }

                cell.instanceId = key;

                // Same stop rule as the other refresh: once all slots are filled, remaining
                // entries are skipped.
                if (++num >= _slots.Length)
                {
                    break;
                }
            }

            for (; num < _slots.Length; num++)
            {
                ObjectUtil.SetActive(_slots[num].gameObject, false);
            }
        }

        /// <summary>
        /// Binds ProcessCampTrade to its indexer key.
        /// </summary>
        protected override void BindCardFireAction()
        {
            this["cardFire"] = new Action<object>(ProcessCampTrade);
        }

        /// <summary>
        /// Binds ProcessDungeonTrade to its indexer key.
        /// </summary>
        protected override void BindItemDescAction()
        {
            this["ui_itemDesc"] = new Action<object>(ProcessDungeonTrade);
        }
    }
}
