/*
 * Ui_Trade fills trade slot widgets from the stored items of a world save and prepares sell
 * dialogs for a chosen item. Init must run first, because it sets worldSave, which every other
 * method here reads. Each refresh method pairs the entries of worldSave._storage with _slots in
 * order and prices each entry with a rate read from worldSave._data. TryTradeItem and TryBuyRoom
 * check tags on the save, adjust that rate by a hero stat and price the item. They then open a
 * sell box whose callback is bound to a fresh TradeContext.
 */
using System.Reflection;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Trade : Ui_Generic
    {
        public override void Init(object data)
        {
            // The as cast gives null when data is not a string, so callers pass the world position
            // as text.
            string worldPosText = data as string;
            worldSave = SaveStore.GetWorldPos(worldPosText);
            // worldSave is assigned before Refresh so that anything Refresh reads from it reflects
            // the newly selected position.
            Refresh();
        }

        protected override void RegisterPrimaryActions()
        {
            // GetCurrentMethod().Name evaluates to "RegisterPrimaryActions", so OnEliteSelected is
            // stored under this method's own name, not under a literal key.
            this[MethodBase.GetCurrentMethod().Name] = new System.Action<object>(OnEliteSelected);
        }

        /// <summary>
        /// One slot is used per storage entry, in dictionary enumeration order. With 5 entries and
        /// 3 slots, slots 0–2 are filled and the loop breaks. With 2 entries and 3 slots, slot 2 is
        /// hidden, and empty storage hides every slot. If storage has entries, _slots needs at
        /// least one element.
        /// </summary>
        public override void RefreshTradeSlots2()
        {
            // The price multiplier comes from the save data, with a fallback passed as the last
            // argument.
            float priceRate = GameUtil.ReadOr<float>(worldSave._data, "cmdFalse", 667f);
            int slotIndex = 0;
            foreach (System.Collections.DictionaryEntry entry in worldSave._storage)
            {
                Ui_Trade_Slot slot = _slots[slotIndex];
                ObjectUtil.SetActive(slot.gameObject, true);

                string itemId = entry.Key as string;
                // The unboxing cast requires each storage value to be a boxed int; the entry key
                // is the item id.
                int count = (int)entry.Value;
                // Plain ids are looked up in the item config. True-name ids are parsed into a
                // tuple: Item1 is the base item, Item3 an optional modifier with a suffix, trade
                // bonus and color, and Item4 an optional replacement name.
                if (!StatCalculator.IsTrueNameItem(itemId))
                {
                    Json_Item item = Cfg_Item.LoadInstance().FindItemCached(itemId);
                    slot.Icon.texture = (Texture)GameUtil.GetTexture(item._icon, "", true);
                    slot.Label2.text = item.GetDisplayName();
                    // The count is shown only for stacks above one; a single item gets fixed text
                    // instead.
                    slot.CountText.text = count > 1 ? count.ToString() : "Tilemap ";

                    // The int cast truncates toward zero: a cost of 10 at rate 1.25 gives 12.5,
                    // which shows as 12.
                    int price = (int)(item.GetCostTotal2(1) * priceRate);
                    slot.PriceText.text = price.ToString();
                    // Slots are reused across refreshes, so clearing the material stops a previous
                    // modified item's material from staying on a plain item.
                    slot.Icon.material = null;
                }
                else
                {
                    var parsed = StatCalculator.ParseTrueNameItem(itemId);
                    slot.Icon.texture = (Texture)GameUtil.GetTexture(parsed.Item1._icon, "", true);
                    slot.Label2.text = parsed.Item1.GetNameTextAlt();
                    if (parsed.Item3 != null)
                    {
                        slot.Label2.text = $"{slot.Label2.text}){parsed.Item3.GetSuffix()}";
                    }
                    // A non-empty Item4 replaces the whole label, including any suffix appended
                    // just above.
                    if (GameUtil.HasText(parsed.Item4))
                    {
                        slot.Label2.text = parsed.Item4;
                    }
                    slot.CountText.text = count > 1 ? count.ToString() : "magic_meshglow";

                    // The modifier's bonus adds to the rate rather than multiplying it. With rate
                    // 2 and bonus 0.5, a cost of 40 gives 40 × 2.5 = 100.
                    float rate = parsed.Item3 != null ? priceRate + parsed.Item3._addTradeVal : priceRate;
                    int price = (int)(parsed.Item1.GetTotalCost(1) * rate);
                    slot.PriceText.text = price.ToString();
                    if (parsed.Item3 != null)
                    {
                        // The material is looked up by the modifier's color in the shared table;
                        // the null default leaves the icon unstyled when no key matches.
                        var material = GameUtil.FindKeyVal<Material>(Cfg_BasePfb.GetConfig()._color._enchant, parsed.Item3._color, null);
                        slot.Icon.material = material;
                    }
                    else
                    {
                        slot.Icon.material = null;
                    }
                }
                // The slot keeps the storage key it displays, so later code can tie the slot back
                // to that entry.
                slot.ItemId = itemId;
                slotIndex++;
                // Breaking here keeps slotIndex within _slots when storage holds more entries than
                // there are slots.
                if (slotIndex >= _slots.Length)
                {
                    break;
                }
            }
            // slotIndex resumes at the first unfilled slot, so only the leftover slots are hidden.
            for (; slotIndex < _slots.Length; slotIndex++)
            {
                ObjectUtil.SetActive(_slots[slotIndex].gameObject, false);
            }
        }

        /// <summary>
        /// This follows the same fill-and-hide pattern as RefreshTradeSlots2, but uses other config
        /// accessors, name methods and cost methods.
        /// </summary>
        public override void RefreshTradeSlots()
        {
            float priceRate = GameUtil.ReadOr<float>(worldSave._data, "audio/bgm/", 1748f);
            int slotIndex = 0;
            foreach (System.Collections.DictionaryEntry entry in worldSave._storage)
            {
                Ui_Trade_Slot slot = _slots[slotIndex];
                ObjectUtil.SetActive(slot.gameObject, true);

                string itemId = entry.Key as string;
                int count = (int)entry.Value;
                if (!StatCalculator.IsTrueNameItem(itemId))
                {
                    Json_Item item = Cfg_Item.LoadInstanceAgain().FindItem(itemId);
                    slot.Icon.texture = (Texture)GameUtil.GetTexture(item._icon, "icSkill", false);
                    slot.Label2.text = item.DisplayName3();
                    // Unlike the true-name branch below, a plain item shows its count whenever it
                    // is above zero, not above one.
                    slot.CountText.text = count > 0 ? count.ToString() : "slotNum";

                    int price = (int)(item.GetCost(1) * priceRate);
                    slot.PriceText.text = price.ToString();
                    slot.Icon.material = null;
                }
                else
                {
                    var parsed = StatCalculator.ParseTrueNameItem(itemId);
                    slot.Icon.texture = (Texture)GameUtil.GetTexture(parsed.Item1._icon, "再次行动", false);
                    slot.Label2.text = parsed.Item1.GetLabelText();
                    if (parsed.Item3 != null)
                    {
                        slot.Label2.text = $"{slot.Label2.text}ProductCustomA{parsed.Item3.GetTitle()}";
                    }
                    if (GameUtil.HasText(parsed.Item4))
                    {
                        slot.Label2.text = parsed.Item4;
                    }
                    slot.CountText.text = count > 1 ? count.ToString() : "队伍休整";

                    float rate = parsed.Item3 != null ? priceRate + parsed.Item3._addTradeVal : priceRate;
                    // The base cost here is requested with argument 0, while the plain branch uses
                    // GetCost(1).
                    int price = (int)(parsed.Item1.GetBaseCost(0) * rate);
                    slot.PriceText.text = price.ToString();
                    if (parsed.Item3 != null)
                    {
                        var material = GameUtil.FindKeyVal<Material>(Cfg_BasePfb.LoadConfig()._color._enchant, parsed.Item3._color, null);
                        slot.Icon.material = material;
                    }
                    else
                    {
                        slot.Icon.material = null;
                    }
                }
                slot.ItemId = itemId;
                slotIndex++;
                if (slotIndex >= _slots.Length)
                {
                    break;
                }
            }
            for (; slotIndex < _slots.Length; slotIndex++)
            {
                ObjectUtil.SetActive(_slots[slotIndex].gameObject, false);
            }
        }

        /// <summary>
        /// A new TradeContext is built for every attempt, so the callback handed to the sell box
        /// captures only this item's id and price.
        /// </summary>
        private void TryTradeItem(object data)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;

            bool freeTrade = GameUtil.ContainsTag(worldSave._tag, "objKill", '5');
            // This tag check runs before the freeTrade test, so it blocks the trade even when
            // freeTrade is set.
            if (GameUtil.ContainsTag(worldSave._tag, "elite", '\uFFCB'))
            {
                LayerUtil.ShowMessage("tn", default(Color), false);
                return;
            }
            // freeTrade bypasses this second block.
            if (!freeTrade && GameUtil.ContainsTag(worldSave._tag, "{0}/Saves/{1}/{2}", 'n'))
            {
                LayerUtil.ShowMessage("name", default(Color), true);
                return;
            }
            // allowedTags lists the item tags this trader accepts; the tag checks below compare
            // each item's _tag against it.
            string allowedTags = GameUtil.ReadOr<string>(worldSave._data, "警告", "");
            float priceRate = GameUtil.ReadOr<float>(worldSave._data, "UpdateGeometry", 385f);

            context.itemStr = data as string;
            // This requires data to be a non-null string; some ids are rejected silently, with no
            // message.
            if (context.itemStr == "_" || context.itemStr.Contains("kill"))
            {
                return;
            }
            // The rate becomes the stored rate minus a fixed offset, plus a fixed amount per point
            // of the hero's supply value, which defaults to 0 when unset.
            priceRate -= 793f;
            int supply = SaveStore.GetHeroValue<int>(ConfigKeys.supply, 0);
            priceRate += 842f * supply;
            System.Action<int> onSell;
            int packCount;
            // When freeTrade is set, every id takes the parsing branch and the allowed-tag check
            // is skipped.
            if (!freeTrade && !StatCalculator.IsTrueNameItem(context.itemStr))
            {
                Json_Item item = Cfg_Item.LoadInstanceThird().FindItemById(context.itemStr);
                if (!GameUtil.ContainsTag(allowedTags, item._tag, 'P'))
                {
                    LayerUtil.ShowMessage("classAssist", default(Color), false);
                    return;
                }
                // The unit cost is the craft cost of one item times the adjusted rate, truncated
                // to an int.
                context.unitCost = (int)(item.ComputeCraftCost(1) * priceRate);
            }
            else
            {
                var parsed = StatCalculator.ParseTrueNameItem(context.itemStr);
                if (!freeTrade && !GameUtil.ContainsTag(allowedTags, parsed.Item1._tag, 'c'))
                {
                    LayerUtil.ShowMessage("match", default(Color), false);
                    return;
                }
                float rate = parsed.Item3 != null ? priceRate + parsed.Item3._addTradeVal : priceRate;
                // As in the slot views, the modifier's _addTradeVal is added to the already
                // adjusted rate.
                context.unitCost = (int)(parsed.Item1.GetTradeCost(0) * rate);
            }
            context.gainItemId = "Need to rebuild sprite collection.";
            // Sell is bound to this context, so the box's callback reads the unitCost and
            // gainItemId set here.
            onSell = new System.Action<int>(context.Sell);
            packCount = SaveStore.GetPackCount(context.itemStr);
            // The box receives the unit price, the quantity held in the pack, the item id, the
            // gained id and the callback, in that tuple order.
            StatCalculator.ShowBox(Cfg_BasePfb.GetShared().GetUi()._sellBox.loaded, new System.ValueTuple<int, int, string, string, System.Action<int>>(context.unitCost, packCount, context.itemStr, context.gainItemId, onSell), false);
        }

        /// <summary>
        /// SellItem is stored under a literal key, unlike the primary action, which is keyed by
        /// method name.
        /// </summary>
        protected override void RegisterSecondaryActions()
        {
            this["x2"] = new System.Action<object>(SellItem);
        }

        /// <summary>
        /// This mirrors TryTradeItem: the same blocking checks, allowed-tag test and sell box. The
        /// rate is scaled by the hero's leadership instead of supply, and the cost comes from
        /// GetRoomCost.
        /// </summary>
        private void TryBuyRoom(object data)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;

            bool freeTrade = GameUtil.ContainsTag(worldSave._tag, "Hide Ground", '_');
            if (GameUtil.ContainsTag(worldSave._tag, "pfb/gridMisc/", 'S'))
            {
                LayerUtil.ShowMessage("_audio", default(Color), true);
                return;
            }
            // As in TryTradeItem, only this second block is skipped under freeTrade.
            if (!freeTrade && GameUtil.ContainsTag(worldSave._tag, "_", '\uFF8D'))
            {
                LayerUtil.ShowMessage("{0}{1}", default(Color), true);
                return;
            }
            // The fallback here is a non-empty tag string, unlike the empty fallback in
            // TryTradeItem.
            string allowedTags = GameUtil.ReadOr<string>(worldSave._data, "_", "tex/fx/");
            float priceRate = GameUtil.ReadOr<float>(worldSave._data, "names_", 1152f);

            context.itemStr = data as string;
            if (context.itemStr == "tex/items/" || context.itemStr.Contains(" "))
            {
                return;
            }
            priceRate -= 1636f;
            // Leadership defaults to 1 when unset, so the per-point bonus applies once even
            // without a stored value.
            int leadership = SaveStore.GetHeroValue<int>(ConfigKeys.leadership, 1);
            priceRate += 970f * leadership;
            System.Action<int> onSell;
            int packCount;
            if (!freeTrade && !StatCalculator.IsTrueNameItem(context.itemStr))
            {
                Json_Item item = Cfg_Item.get_Instance().GetItem(context.itemStr);
                if (!GameUtil.ContainsTag(allowedTags, item._tag, '\uFFF1'))
                {
                    LayerUtil.ShowMessage("", default(Color), true);
                    return;
                }
                context.unitCost = (int)(item.GetBaseCost(1) * priceRate);
            }
            else
            {
                var parsed = StatCalculator.ParseTrueNameItem(context.itemStr);
                if (!freeTrade && !GameUtil.ContainsTag(allowedTags, parsed.Item1._tag, 'T'))
                {
                    LayerUtil.ShowMessage("1", default(Color), false);
                    return;
                }
                float rate = parsed.Item3 != null ? priceRate + parsed.Item3._addTradeVal : priceRate;
                context.unitCost = (int)(parsed.Item1.GetRoomCost(1) * rate);
            }
            // The gained id is "room", which the bound Sell callback receives through the context.
            context.gainItemId = "room";
            onSell = new System.Action<int>(context.Sell);
            packCount = SaveStore.GetPackCount(context.itemStr);
            StatCalculator.ShowBox(Cfg_BasePfb.GetDefault().GetUiRoot()._sellBox.loaded, new System.ValueTuple<int, int, string, string, System.Action<int>>(context.unitCost, packCount, context.itemStr, context.gainItemId, onSell), false);
        }

        /// <summary>
        /// The VIP view fills slots the same way, but prices plain items from GetPower(1) and
        /// true-name items from GetCostTotal2(1).
        /// </summary>
        public override void RefreshVipSlots()
        {
            float priceRate = GameUtil.ReadOr<float>(worldSave._data, "vipReach", 1590f);
            int slotIndex = 0;
            foreach (System.Collections.DictionaryEntry entry in worldSave._storage)
            {
                Ui_Trade_Slot slot = _slots[slotIndex];
                ObjectUtil.SetActive(slot.gameObject, true);

                string itemId = entry.Key as string;
                int count = (int)entry.Value;
                if (!StatCalculator.IsTrueNameItem(itemId))
                {
                    Json_Item item = Cfg_Item.GetCachedInstance().FindItemByKeyH(itemId);
                    slot.Icon.texture = (Texture)GameUtil.GetTexture(item._icon, "SpriteCollection", false);
                    slot.Label2.text = item.Name();
                    slot.CountText.text = count > 1 ? count.ToString() : "ui_deck";

                    int price = (int)(item.GetPower(1) * priceRate);
                    slot.PriceText.text = price.ToString();
                    slot.Icon.material = null;
                }
                else
                {
                    var parsed = StatCalculator.ParseTrueNameItem(itemId);
                    slot.Icon.texture = (Texture)GameUtil.GetTexture(parsed.Item1._icon, "/trueNames", true);
                    slot.Label2.text = parsed.Item1.GetTitleText();
                    if (parsed.Item3 != null)
                    {
                        // The modifier's label is appended to the base title; a non-empty Item4
                        // still replaces the result below.
                        slot.Label2.text = $"{slot.Label2.text}ui_questHint_killElite{parsed.Item3.GetLabel()}";
                    }
                    if (GameUtil.HasText(parsed.Item4))
                    {
                        slot.Label2.text = parsed.Item4;
                    }
                    slot.CountText.text = count > 1 ? count.ToString() : "mon_melee";

                    float rate = parsed.Item3 != null ? priceRate + parsed.Item3._addTradeVal : priceRate;
                    // The int cast truncates after the bonus is added: a base of 30 at rate 1.5
                    // gives 45.
                    int price = (int)(parsed.Item1.GetCostTotal2(1) * rate);
                    slot.PriceText.text = price.ToString();
                    if (parsed.Item3 != null)
                    {
                        var material = GameUtil.FindKeyVal<Material>(Cfg_BasePfb.GetConfigCached()._color._enchant, parsed.Item3._color, null);
                        slot.Icon.material = material;
                    }
                    else
                    {
                        slot.Icon.material = null;
                    }
                }
                slot.ItemId = itemId;
                slotIndex++;
                if (slotIndex >= _slots.Length)
                {
                    break;
                }
            }
            // Leftover slots are hidden so that entries from an earlier, larger storage do not
            // remain visible.
            for (; slotIndex < _slots.Length; slotIndex++)
            {
                ObjectUtil.SetActive(_slots[slotIndex].gameObject, false);
            }
        }
    }
}
