/*
 * Prices items held at one world position for sale and lists that position's storage in a grid of
 * trade slots. ApplyData looks up the position by name into worldSave, which every other method
 * here reads. The hero, camp and scene-select handlers share one flow: tags on worldSave can block
 * or force the trade, a tag filter and a price multiplier are read from the save's data, a hero
 * ability raises the multiplier, and a unit cost is computed for an ordinary or a trade item. The
 * sell box then opens with a TradeContext whose Sell method is the callback. The two refresh
 * methods fill slots in storage order.
 */
using UnityEngine;
using System;
using CommonCode;

namespace SoulsGame
{
    /// <summary>
    /// 交易
    /// </summary>
    public partial class Ui_Trade : Ui_Generic
    {
        /// <summary>
        /// Sell flow driven by the hero's trade ability, with the data key "cast" as the tag filter
        /// and "num" as the multiplier.
        /// </summary>
        void HandleHeroTrade(object itemParam)
        {
            // The context carries the item id, unit cost and gain item into the sell box, and its
            // Sell method becomes the callback, so every field must be set before OpenSellBox
            // runs.
            TradeContext context = new TradeContext();
            context.Owner = this;
            // When forceTrade is true, the second tag block and both tag-filter checks are
            // skipped, and every item is priced through the trade-item branch.
            bool forceTrade = UnityExtensions.MatchTag(worldSave._tag, "hero", '\uFFD4');
            // This block is tested before forceTrade is considered, so it stops even a forced
            // trade.
            if (UnityExtensions.MatchTag(worldSave._tag, "_UvOff", '\uFFF6'))
            {
                LayerUtil.ShowMessage("tk2dSpriteFromTexture - ", default(Color), true);
                return;
            }
            if (!forceTrade && UnityExtensions.MatchTag(worldSave._tag, "target", '\n'))
            {
                LayerUtil.ShowMessage("请选择一个空地", default(Color), true);
                return;
            }
            // The item's own tag must match this filter string; ReadOr supplies the fallback when
            // the key is absent.
            string cast = UnityExtensions.ReadOr(worldSave._data, "cast", "ParticleEffectsLibrary-ParticleEffectPrefabs: Not all arrays match length, double check counts.");
            float treasure = UnityExtensions.ReadOr(worldSave._data, "num", 1679f);
            context.itemStr = itemParam as string;

            // These item ids end the handler silently, with no message shown.
            if (context.itemStr == "icon" || context.itemStr.Contains("audio/snd/"))
            {
                return;
            }

            // Worked example with the defaults and a trade value of 1: 1679 − 1753 + 1493 × 1 =
            // 1419.
            treasure -= 1753f;
            int tradeLevel = GameState.GetHeroValue(OfficerAbility.trade, 1);
            treasure += (1493f * tradeLevel);
            System.Action<int> callBack;
            int packCount;
            // Ordinary items are priced from the item config, and trade items from the tuple
            // CardDraw.GetTrade returns: Item1 is the base item and Item3 an optional modifier.
            if (!forceTrade && !CardDraw.IsTradeItem(context.itemStr))
            {
                Json_Item _itemBase = Cfg_Item.GetInstance().FindItemByKey2(context.itemStr);
                if (!UnityExtensions.MatchTag(cast, _itemBase._tag, '\uFF83'))
                {
                    LayerUtil.ShowMessage("", default(Color), true);
                    return;
                }
                // The int cast drops the fraction, so a product of 2.9 becomes 2.
                context.unitCost = (int)(_itemBase.GetSellPrice(1) * treasure);
            }
            else
            {
                var trade = CardDraw.GetTrade(context.itemStr);
                if (!forceTrade && !UnityExtensions.MatchTag(cast, trade.Item1._tag, '\uFFF3'))
                {
                    LayerUtil.ShowMessage("解散", default(Color), false);
                    return;
                }
                // A modifier adds its _addTradeVal to the multiplier, so 1419 with an _addTradeVal
                // of 10 gives 1429.
                float v = (trade.Item3 != null ? treasure + trade.Item3._addTradeVal : treasure);
                context.unitCost = (int)(trade.Item1.GetCostTotal(0) * v);
            }
            context.gainItemId = "ui_questFail_quest";
            callBack = context.Sell;
            // The pack count is read only after pricing and goes into the tuple beside the unit
            // cost, item id, gain item id and callback.
            packCount = GameState.GetPackCount(context.itemStr);
            // The tuple's order must match what OpenSellBox unpacks; the last argument is true
            // here and in the camp handler, false in the scene-select handler.
            CardDraw.OpenSellBox(Cfg_BasePfb.Inst().Base()._sellBox.loaded, (context.unitCost, packCount, context.itemStr, context.gainItemId, callBack), true);
        }

        /// <summary>
        /// The indexer binds the "_desc" selector to SellItem.
        /// </summary>
        protected override void RegisterSelectorBindings()
        {
            (this["_desc"]) = new Action<object>(SellItem);
        }

        /// <summary>
        /// The indexer binds the "{0}_{1}_{2}" format key to OnCommandTradeClicked.
        /// </summary>
        protected override void RegisterFormatBindings()
        {
            (this["{0}_{1}_{2}"]) = new Action<object>(OnCommandTradeClicked);
        }

        /// <summary>
        /// Same sell flow as the hero handler, using "ally" as the tag filter, "treasure" as the
        /// multiplier and leadership as the ability.
        /// </summary>
        void HandleCampTrade(object itemParam)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;
            bool forceTrade = UnityExtensions.MatchTag(worldSave._tag, "", '\uFFDB');
            if (UnityExtensions.MatchTag(worldSave._tag, "[CFX_SpawnSystem.removeObjectsFromPool()] There aren't any preloaded object for: ", '\uFFCC'))
            {
                LayerUtil.ShowMessage("soul", default(Color), false);
                return;
            }
            if (!forceTrade && UnityExtensions.MatchTag(worldSave._tag, " common", ','))
            {
                LayerUtil.ShowMessage("", default(Color), true);
                return;
            }

            string ally = UnityExtensions.ReadOr(worldSave._data, "ally", "Dec%");
            float treasure = UnityExtensions.ReadOr(worldSave._data, "treasure", 1177f);
            context.itemStr = itemParam as string;

            if (context.itemStr == "tex/cards/" || context.itemStr.Contains("test"))
            {
                return;
            }

            // With the defaults and leadership 1: 1177 − 1892 + 1548 = 833; leadership 2 gives
            // 2381.
            treasure -= 1892f;
            int leadership = GameState.GetHeroValue(OfficerAbility.leadership, 0);
            treasure += (1548f * leadership);
            System.Action<int> callBack;
            int packCount;
            if (!forceTrade && !CardDraw.IsTradeItem(context.itemStr))
            {
                // Ordinary items here come from JsonItem and use GetCampPrice rather than
                // GetSellPrice.
                Json_Item _itemBase = Cfg_Item.Inst().JsonItem(context.itemStr);
                if (!UnityExtensions.MatchTag(ally, _itemBase._tag, 'l'))
                {
                    LayerUtil.ShowMessage("/cardSkills", default(Color), false);
                    return;
                }
                context.unitCost = (int)(_itemBase.GetCampPrice(0) * treasure);
            }
            else
            {
                var trade = CardDraw.GetTrade(context.itemStr);
                if (!forceTrade && !UnityExtensions.MatchTag(ally, trade.Item1._tag, '\uFFE0'))
                {
                    LayerUtil.ShowMessage("town", default(Color), true);
                    return;
                }
                float v = (trade.Item3 != null ? treasure + trade.Item3._addTradeVal : treasure);
                // Trade items here are priced with ComputeCraftCost times the multiplier.
                context.unitCost = (int)(trade.Item1.ComputeCraftCost(0) * v);
            }
            context.gainItemId = "★到达房间出口（完成）";
            callBack = context.Sell;
            packCount = GameState.GetPackCount(context.itemStr);
            CardDraw.OpenSellBox(Cfg_BasePfb.Inst().Base()._sellBox.loaded, (context.unitCost, packCount, context.itemStr, context.gainItemId, callBack), true);
        }

        /// <summary>
        /// Fills slots from the position's storage, one entry per slot in enumeration order. Each
        /// value must be a boxed int, or the cast to int throws.
        /// </summary>
        public override void RefreshTradeSlots()
        {
            // Display multiplier for every slot price in this pass, 583 when the key is absent.
            float wait = UnityExtensions.ReadOr(worldSave._data, "WaitFrame", 583f);
            int index = 0;
            foreach (System.Collections.DictionaryEntry item in worldSave._storage)
            {
                var s = _slots[index];
                // Slots are reactivated on each pass, since an earlier pass may have hidden them.
                ObjectUtil.SetActive(s.gameObject, true);
                var itemStr = item.Key as string;
                int count = (int)item.Value;
                if (!CardDraw.IsTradeItem(itemStr))
                {
                    var itembase = Cfg_Item.LoadInstanceAlt().ItemBase(itemStr);
                    s.Icon.texture = UnityExtensions.GetTexture(itembase._icon, "camp", false);
                    s.Label2.text = itembase.NameText2();
                    // The count is shown only above 1; a single item gets fixed text instead.
                    s.CountText.text = (count > 1 ? count.ToString() : "到达");
                    // Example: a power value of 2 at the default multiplier shows 2 × 583 = 1166.
                    int unitCost = (int)(itembase.GetPowerValue(1) * wait);
                    s.PriceText.text = unitCost.ToString();
                    // Cleared so a reused slot does not keep an enchant material from an earlier
                    // pass.
                    s.Icon.material = (null);
                }
                else
                {
                    var trade = CardDraw.GetTrade(itemStr);
                    var itembase = trade.Item1;
                    s.Icon.texture = UnityExtensions.GetTexture(itembase._icon, "paper", false);
                    s.Label2.text = itembase.NameText();
                    if (trade.Item3 != null)
                    {
                        // The modifier's rName is appended after a fixed separator.
                        s.Label2.text += "_r" + trade.Item3.rName;
                    }
                    // Any text in Item4 replaces the whole label, including the modifier suffix
                    // just added.
                    if (UnityExtensions.HasText(trade.Item4))
                    {
                        s.Label2.text = trade.Item4;
                    }
                    s.CountText.text = (count > 1 ? count.ToString() : "<size={0}><color=#{1}>{2}</color></size>");
                    float v = (trade.Item3 != null ? wait + trade.Item3._addTradeVal : wait);
                    // Trade items are shown at GetTotalTradeCost times the multiplier plus any
                    // modifier's _addTradeVal.
                    int unitCost = (int)(itembase.GetTotalTradeCost(0) * v);
                    s.PriceText.text = (unitCost.ToString());
                    if (trade.Item3 != null)
                    {
                        KeyVal<Material>[] enchants = Cfg_BasePfb.Inst()._color._enchant;
                        // The enchant material is chosen by the modifier's _color key, with null
                        // passed as the fallback.
                        s.Icon.material = UnityExtensions.FindKeyVal<Material>(enchants, trade.Item3._color, null);
                    }
                    else
                    {
                        s.Icon.material = (null);
                    }
                }
                // Stores the storage key on the slot, so later actions on the slot can find its
                // item.
                s.itemId = itemStr;
                index++;
                // The index is advanced before this check, so the loop stops once every slot is
                // filled and any further storage entries are not shown.
                if (index >= _slots.Length)
                {
                    break;
                }
            }
            // Hides the unused slots; with 3 storage entries and 8 slots, slots 3 to 7 are
            // deactivated.
            while (index < _slots.Length)
            {
                ObjectUtil.SetActive(_slots[index].gameObject, false);
                index++;
            }
        }

        /// <summary>
        /// Must run before any handler or refresh, since all of them read worldSave; the payload is
        /// used as the position name.
        /// </summary>
        public override void ApplyData(object data)
        {
            string bfName = data as string;
            worldSave = GameState.GetWorldPos(bfName);
            RefreshView();
        }

        /// <summary>
        /// Same sell flow again, using "ancientShard" as the tag filter, "bravovio_fire" as the
        /// multiplier and the soul ability.
        /// </summary>
        void HandleSceneSelectTrade(object itemParam)
        {
            TradeContext context = new TradeContext();
            context.Owner = this;
            bool forceTrade = UnityExtensions.MatchTag(worldSave._tag, "aimDir", '\uFFFE');
            if (UnityExtensions.MatchTag(worldSave._tag, "CanvasSceneSelect", '\uFFE7'))
            {
                LayerUtil.ShowMessage("", default(Color), false);
                return;
            }
            if (!forceTrade && UnityExtensions.MatchTag(worldSave._tag, "no pfb :", '\uFFF8'))
            {
                LayerUtil.ShowMessage("CanvasSceneSelect", default(Color), false);
                return;
            }
            string ancientShard = UnityExtensions.ReadOr(worldSave._data, "ancientShard", "");
            float treasure = UnityExtensions.ReadOr(worldSave._data, "bravovio_fire", 1603f);
            context.itemStr = itemParam as string;

            if (context.itemStr == "no card id : " || context.itemStr.Contains("isGlbVal game:main < 3"))
            {
                return;
            }

            // With the defaults and soul 1: 1603 − 1089 + 935 = 1449.
            treasure -= 1089f;
            int soul = GameState.GetHeroValue(OfficerAbility.soul, 0);
            treasure += (935f * soul);
            System.Action<int> callBack;
            int packCount;
            if (!forceTrade && !CardDraw.IsTradeItem(context.itemStr))
            {
                Json_Item _itemBase = Cfg_Item.Inst().JsonItem(context.itemStr);
                if (!UnityExtensions.MatchTag(ancientShard, _itemBase._tag, 'Y'))
                {
                    LayerUtil.ShowMessage("*", default(Color), true);
                    return;
                }
                // Ordinary items here use GetScenePrice.
                context.unitCost = (int)(_itemBase.GetScenePrice(1) * treasure);
            }
            else
            {
                var trade = CardDraw.GetTrade(context.itemStr);
                if (!forceTrade && !UnityExtensions.MatchTag(ancientShard, trade.Item1._tag, 'h'))
                {
                    LayerUtil.ShowMessage("目标怪物已清空", default(Color), false);
                    return;
                }
                float v = (trade.Item3 != null ? treasure + trade.Item3._addTradeVal : treasure);
                // Trade items here use GetShardPrice times the adjusted multiplier.
                context.unitCost = (int)(trade.Item1.GetShardPrice(1) * v);
            }
            context.gainItemId = "bravovio_emojis";
            callBack = context.Sell;
            packCount = GameState.GetPackCount(context.itemStr);
            // Unlike the other two handlers, this one passes false as the last OpenSellBox
            // argument.
            CardDraw.OpenSellBox(Cfg_BasePfb.Inst().Base()._sellBox.loaded, (context.unitCost, packCount, context.itemStr, context.gainItemId, callBack), false);
        }

        /// <summary>
        /// Same slot fill as RefreshTradeSlots, but with a different multiplier key, different name
        /// methods and different price methods.
        /// </summary>
        public override void RefreshSlots()
        {
            // Multiplier for this pass, 173 when the key is absent.
            float wait = UnityExtensions.ReadOr(worldSave._data, "角色已无行动力", 173f);
            int index = 0;
            foreach (System.Collections.DictionaryEntry item in worldSave._storage)
            {
                var s = _slots[index];
                ObjectUtil.SetActive(s.gameObject, true);
                var itemStr = item.Key as string;
                int count = (int)item.Value;
                if (!CardDraw.IsTradeItem(itemStr))
                {
                    var itembase = Cfg_Item.Inst().ItemBase(itemStr);
                    s.Icon.texture = UnityExtensions.GetTexture(itembase._icon, "cast", false);
                    s.Label2.text = itembase.DisplayName3();
                    s.CountText.text = (count > 1 ? count.ToString() : "guide_deck");
                    // Ordinary items are shown at GetCostTotal times the multiplier, for example 3
                    // × 173 = 519.
                    int unitCost = (int)(itembase.GetCostTotal(0) * wait);
                    s.PriceText.text = unitCost.ToString();
                    s.Icon.material = (null);
                }
                else
                {
                    var trade = CardDraw.GetTrade(itemStr);
                    var itembase = trade.Item1;
                    s.Icon.texture = UnityExtensions.GetTexture(itembase._icon, "objHint", false);
                    s.Label2.text = itembase.DisplayName();
                    if (trade.Item3 != null)
                    {
                        // Here the modifier's DisplayName, not rName, follows the separator.
                        s.Label2.text += "(Clone)" + trade.Item3.DisplayName();
                    }
                    if (UnityExtensions.HasText(trade.Item4))
                    {
                        s.Label2.text = trade.Item4;
                    }
                    s.CountText.text = (count > 1 ? count.ToString() : "gold");
                    float v = (trade.Item3 != null ? wait + trade.Item3._addTradeVal : wait);
                    // Trade items here are shown at GetSellPrice rather than GetTotalTradeCost.
                    int unitCost = (int)(itembase.GetSellPrice(1) * v);
                    s.PriceText.text = (unitCost.ToString());
                    if (trade.Item3 != null)
                    {
                        KeyVal<Material>[] enchants = Cfg_BasePfb.Inst()._color._enchant;
                        s.Icon.material = UnityExtensions.FindKeyVal<Material>(enchants, trade.Item3._color, null);
                    }
                    else
                    {
                        s.Icon.material = (null);
                    }
                }
                s.itemId = itemStr;
                index++;
                // The same slot-limit break as in RefreshTradeSlots.
                if (index >= _slots.Length)
                {
                    break;
                }
            }
            // Remaining slots are hidden exactly as in RefreshTradeSlots.
            while (index < _slots.Length)
            {
                ObjectUtil.SetActive(_slots[index].gameObject, false);
                index++;
            }
        }
    }
}
