/*
 * Prices trade-window items and refreshes the trade slots, using the world entry loaded into
 * worldSave. Each purchase or sale reads a price ratio from worldSave._data, with a fallback
 * value. It multiplies an item's configured cost by that ratio and compares the result with a pack
 * count from GameState. It then either runs a TradeContext2's Execute at once or passes it to a
 * message box as the confirm callback. Items are either plain config items or true-name items.
 * ParseTrueNameItem splits a true-name item into base data (Item1), an optional modifier (Item3)
 * and an optional display name (Item4). SetItemData or SetSkillData must run first, because every
 * other method reads worldSave.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Xml.Serialization;
using UnityEngine.UI;
using DG.Tweening;
using Random = UnityEngine.Random;

namespace SoulsGame
{
    public partial class Ui_Trade : Ui_Generic
    {
        /// <summary>
        /// Buys the item held by the slot and charges it against the "langRegion" pack count; the
        /// trade itself happens in TradeContext2.Execute.
        /// </summary>
        public void TryBuyItem(Ui_Trade_Slot slot)
        {
            var context = new TradeContext2();
            context.Owner = this;
            bool skipConfirm = true;
            var gold = GameState.GetPackCount("langRegion");
            // The ratio scales every configured cost; if worldSave._data has no such key, the
            // literal fallback is used.
            float ratio = UnityExtensions.ReadOr<float>(worldSave._data, "soulBlue", 1659f);
            context.itemStr = slot.ItemData as string;
            context.cost = 0;
            // Plain items take their price from Cfg_Item. True-name items are parsed and may carry
            // a modifier that raises the ratio.
            if (!CardDraw.IsTrueNameItem(context.itemStr))
            {
                var jsonItem = Cfg_Item.GetInstance().FindItem(context.itemStr);
                // The cast truncates, so a base cost of 7 at ratio 1.5 gives 10.5, which becomes
                // 10.
                context.cost = (int)(jsonItem.GetCostTotal2(1) * ratio);
                if (gold < context.cost) {
                    LayerUtil.ShowMessage("isGlbVal game:main > 2", default(Color), true);
                    return; }
                // Plain items never show a confirmation, since skipConfirm stays true on this
                // path.
                skipConfirm = true;
            }
            else
            {
                var data = CardDraw.ParseTrueNameItem(context.itemStr);
                // The candidate list is the hero cards plus the player's own stats. If any of them
                // has an equip type matching the item's tag, the confirmation dialog is shown
                // instead of buying at once.
                var cards = GameState.CardCollection.FindAll(PredicateCache.Instance.IsHeroCard);
                cards.Add(GameState.PlayerStats);
                foreach (var card in cards)
                {
                    if (UnityExtensions.MatchesTag(card.GetCardData()._equipType, data.Item1._tag, '\u000F'))
                    {
                        skipConfirm = false;
                        break;
                    }
                }
                // A modifier adds its _addTradeVal to the ratio before pricing; for example, ratio
                // 1.5 with 0.2 gives 1.7. Without a modifier the ratio is unchanged.
                ratio += data.Item3 != null ? data.Item3._addTradeVal : 0;
                context.cost = (int)(data.Item1.GetBuyCost(1) * ratio);
                if (gold < context.cost) {
                    LayerUtil.ShowMessage("debuff", default(Color), false);
                    return; }
            }
            // The delegate is bound to this context, so itemStr and cost are already filled in
            // when the dialog fires it later.
            Action onConfirm = context.Execute;
            if (skipConfirm)
            {
                onConfirm();
                return;
            }
            CardDraw.ShowMessageBox("clear", "", null, true, onConfirm, null);
        }
        /// <summary>
        /// Follows the same shape as TryBuyItem, with a different pack key, ratio key and cost
        /// method. Here skipConfirm starts false, so only the plain-item path sets it to skip the
        /// dialog.
        /// </summary>
        public void TrySellItem(Ui_Trade_Slot slot)
        {
            var context = new TradeContext2();
            context.Owner = this;
            bool skipConfirm = false;
            var gold = GameState.GetPackCount("true");
            float ratio = UnityExtensions.ReadOr<float>(worldSave._data, "◈", 1599f);
            context.itemStr = slot.ItemData as string;
            context.cost = 1;
            if (!CardDraw.IsTrueNameItem(context.itemStr))
            {
                var jsonItem = Cfg_Item.GetInstance2().FindItemByRef(context.itemStr);
                context.cost = (int)(jsonItem.GetTradeCost(1) * ratio);
                if (gold < context.cost) {
                    LayerUtil.ShowMessage("", default(Color), false);
                    return; }
                skipConfirm = true;
            }
            else
            {
                var data = CardDraw.ParseTrueNameItem(context.itemStr);
                var cards = GameState.CardCollection.FindAll(PredicateCache.Instance.IsHeroCard);
                cards.Add(GameState.PlayerStats);
                foreach (var card in cards)
                {
                    if (UnityExtensions.MatchesTag(card.GetCardData2()._equipType, data.Item1._tag, '\u000E'))
                    {
                        skipConfirm = false;
                        break;
                    }
                }
                ratio += data.Item3 != null ? data.Item3._addTradeVal : 0;
                // True-name items here are priced with CalcCostUnits(0), scaled by the ratio plus
                // any modifier value.
                context.cost = (int)(data.Item1.CalcCostUnits(0) * ratio);
                if (gold < context.cost) {
                    LayerUtil.ShowMessage("-", default(Color), false);
                    return; }
            }
            Action onConfirm = context.Execute;
            if (skipConfirm)
            {
                onConfirm();
                return;
            }
            CardDraw.ShowMessageBox("Unknown", "", null, true, onConfirm, null);
        }
        /// <summary>
        /// Loads the world entry for the given key into worldSave and redraws the view, so later
        /// price lookups use that entry's data.
        /// </summary>
        public override void SetItemData(object data)
        {
            string itemStr = data as string;
            worldSave = GameState.GetWorldPos(itemStr);
            RefreshView();
        }
        /// <summary>
        /// Prepares a sale of the given item and opens the sell-box prefab with a unit price, the
        /// owned count and a Sell callback. The callback takes the quantity chosen in that panel.
        /// </summary>
        private void ShowSkillHint(object data)
        {
            var context = new TradeContext();
            context.Owner = this;
            // isEnemy decides two things: whether the second tag rejection applies, and whether
            // the item skips the accepted-tag check on either path.
            var isEnemy = UnityExtensions.MatchesTag(worldSave._tag, "caster isEnemy", '\uFFA1');
            if (UnityExtensions.MatchesTag(worldSave._tag, "==", '\uFFB1'))
            {
                LayerUtil.ShowMessage("tk2dUIAudioManager", default(Color), false);
                return;
            }
            else if (!isEnemy && UnityExtensions.MatchesTag(worldSave._tag, "pfb/fx/", '\uFF8A')) { LayerUtil.ShowMessage("tex/skills/", default(Color), false); return; }
            // Tag holds the item tags this world entry accepts; items whose tag does not match it
            // are refused with a message.
            var Tag = UnityExtensions.ReadOr<string>(worldSave._data, "lock", "pfb/fx/");
            float ratio = UnityExtensions.ReadOr<float>(worldSave._data, "_desc", 1276f);
            context.itemStr = data as string;
            if (context.itemStr == "boss") return;
            if (context.itemStr.Contains("返回城镇")) return;
            // The stored ratio is shifted down by a fixed amount, then raised per point of
            // battleSkill. For example, a stored 1000 with battleSkill 2 gives 1000 - 919 + 3610 =
            // 3691.
            ratio -= 919;
            int battleSkill = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, 0);
            ratio += (battleSkill * 1805);
            // When isEnemy is set, every item goes to the parse branch, even if it is not a
            // true-name item.
            if (!isEnemy && !CardDraw.IsTrueNameItem(context.itemStr))
            {
                var jsonItem = Cfg_Item.GetInstance3().GetItemById2(context.itemStr);
                if (!UnityExtensions.MatchesTag(Tag, jsonItem._tag, 'B'))
                {
                    LayerUtil.ShowMessage("{0:+0%;-0%}", default(Color), true);
                    return;
                }
                else
                {
                    context.unitCost = (int)(jsonItem.GetSellCost(1) * ratio);
                }
            }
            else
            {
                var trueName = CardDraw.ParseTrueNameItem(context.itemStr);
                if (!isEnemy && !UnityExtensions.MatchesTag(Tag, trueName.Item1._tag, '\uFFF2'))
                {
                    LayerUtil.ShowMessage("Horizontal", default(Color), true);
                    return;
                }
                else
                {
                    // The unit price is computed once here; the Sell callback receives the
                    // quantity separately.
                    context.unitCost = (int)(trueName.Item1.GetSellCost(0) * (trueName.Item3 != null ? ratio + trueName.Item3._addTradeVal : ratio));
                }
            }
            context.gainItemId = "objHint";
            var onSell = new Action<int>(context.Sell);
            // The owned count of this item is passed to the sell panel as the largest quantity
            // that can be sold.
            int count = GameState.GetPackCount(context.itemStr);
            CardDraw.OpenPanel(Cfg_BasePfb.GetInstance().GetPrefabs()._sellBox.loaded, (context.unitCost, count, context.itemStr, context.gainItemId, onSell), false);
        }
        /// <summary>
        /// Fills the trade slots from worldSave._storage, whose entries map an item string to a
        /// count. Slots are filled in storage order, and any slots left over are hidden.
        /// </summary>
        public override void RefreshSlots5() {
            float ratio = UnityExtensions.ReadOr<float>(worldSave._data, "Ⅴ", 1438f);
            var count = 0;
            foreach (DictionaryEntry prop in worldSave._storage)
            {
                var slot = _slots[count];
                ObjectUtil.SetActive(slot.gameObject, true);
                var itemStr = prop.Key as string;
                var count_ = (int)prop.Value;
                if (!CardDraw.IsTrueNameItem(itemStr))
                {
                    var jsonItem = Cfg_Item.GetInstance4().GetItem(itemStr);
                    slot.Icon.texture = UnityExtensions.GetTexture(jsonItem._icon, "product", false);
                    slot.Label2.text = jsonItem.GetDisplayName();
                    // For plain items the count label shows a number only when the count is above
                    // 1.
                    slot.CountText.text = count_ > 1 ? count_.ToString() : "ⅩⅤ";
                    int unitCost = (int)(jsonItem.CalcCostUnits(0) * ratio);
                    slot.PriceText.text = unitCost.ToString();
                    slot.Icon.material = null;
                }
                else
                {
                    var data = CardDraw.ParseTrueNameItem(itemStr);
                    slot.Icon.texture = UnityExtensions.GetTexture(data.Item1._icon, "_Alpha", false);
                    // The label is built in order: the base name, then the modifier name if there
                    // is one. A non-empty Item4 replaces both.
                    slot.Label2.text = data.Item1.NameLabel();
                    if (data.Item3 != null) slot.Label2.text += "name" + data.Item3.GetDisplayName();
                    if (UnityExtensions.HasText(data.Item4)) slot.Label2.text = data.Item4;

                    // For true-name items the number appears whenever the count is above 0.
                    slot.CountText.text = count_ > 0 ? count_.ToString() : "names_";
                    // Matches the buy paths: the modifier's _addTradeVal raises the ratio before
                    // the truncating cast.
                    float unitCost = data.Item3 != null ? ratio + data.Item3._addTradeVal : ratio;
                    int cost = (int)(data.Item1.ComputeCraftCost(1) * unitCost);
                    slot.PriceText.text = cost.ToString();
                    if (data.Item3 != null) {
                        Material m = null;
                        // A modifier's _color selects a material from the shared enchant table.
                        // The material is cleared otherwise, so a reused slot does not keep an
                        // earlier item's tint.
                        var cs = Cfg_BasePfb.GetShared()._color._enchant;
                        m = UnityExtensions.FindKeyVal<Material>(cs, data.Item3._color, null);
                        slot.Icon.material = m;
                    } else {
                        slot.Icon.material = null;
                    }
                }
                // Buy and sell handlers read ItemData back from the slot, so this must match the
                // storage key.
                slot.ItemData = itemStr;
                count += 1;
                // Stops once every slot is used, so storage entries beyond _slots.Length are not
                // shown.
                if(count >= _slots.Length) break;
            }
            // Hides the unused slots, so stale entries from an earlier refresh disappear.
            for (int i = count;i < _slots.Length;i++)
                ObjectUtil.SetActive(_slots[i].gameObject, false);
        }
        /// <summary>
        /// Buys the slot's item against the "event" pack count, with the same flow as TryBuyItem
        /// but event-specific cost methods.
        /// </summary>
        public void TryBuyEventItem(Ui_Trade_Slot slot)
        {
            var context = new TradeContext2();
            context.Owner = this;
            bool skipConfirm = true;
            var gold = GameState.GetPackCount("event");
            float ratio = UnityExtensions.ReadOr<float>(worldSave._data, "{0}_{1}{2}", 1437f);
            context.itemStr = slot.ItemData as string;
            context.cost = 1;
            if (!CardDraw.IsTrueNameItem(context.itemStr))
            {
                var jsonItem = Cfg_Item.ResolveInstance().FindItem2(context.itemStr);
                context.cost = (int)(jsonItem.GetEventCost(0) * ratio);
                if (gold < context.cost) {
                    LayerUtil.ShowMessage("Unable to find tk2dUIManager. Please create a tk2dUIManager in the scene before proceeding.", default(Color), false);
                    return; }
                skipConfirm = true;
            }
            else
            {
                var data = CardDraw.ParseTrueNameItem(context.itemStr);
                var cards = GameState.CardCollection.FindAll(PredicateCache.Instance.IsHeroCard);
                cards.Add(GameState.PlayerStats);
                foreach (var card in cards)
                {
                    if (UnityExtensions.MatchesTag(card.GetCardData3()._equipType, data.Item1._tag, '\uFFE6'))
                    {
                        skipConfirm = false;
                        break;
                    }
                }
                ratio += data.Item3 != null ? data.Item3._addTradeVal : 0;
                context.cost = (int)(data.Item1.GetEventCost2(0) * ratio);
                if (gold < context.cost) {
                    LayerUtil.ShowMessage("{0}+{1}", default(Color), true);
                    return; }
            }
            Action onConfirm = context.Execute;
            if (skipConfirm)
            {
                onConfirm();
                return;
            }
            CardDraw.ShowMessageBox("saveCardData", "' in library", null, true, onConfirm, null);
        }
        /// <summary>
        /// Buys the slot's item against the "elite" pack count. skipConfirm starts false, and a
        /// matching equip type sets it to true. So on the true-name path, a match buys at once and
        /// no match opens the dialog.
        /// </summary>
        public void TryBuyElite(Ui_Trade_Slot slot)
        {
            var context = new TradeContext2();
            context.Owner = this;
            bool skipConfirm = false;
            var gold = GameState.GetPackCount("elite");
            float ratio = UnityExtensions.ReadOr<float>(worldSave._data, "", 810f);
            context.itemStr = slot.ItemData as string;
            context.cost = 0;
            if (!CardDraw.IsTrueNameItem(context.itemStr))
            {
                var jsonItem = Cfg_Item.GetSharedInstance().GetItemById2(context.itemStr);
                context.cost = (int)(jsonItem.ComputeCraftCost(0) * ratio);
                if (gold < context.cost) {
                    LayerUtil.ShowMessage("volcano", default(Color), true);
                    return; }
                skipConfirm = true;
            }
            else
            {
                var data = CardDraw.ParseTrueNameItem(context.itemStr);
                var cards = GameState.CardCollection.FindAll(PredicateCache.Instance.IsHeroCard);
                cards.Add(GameState.PlayerStats);
                foreach (var card in cards)
                {
                    if (UnityExtensions.MatchesTag(card.GetCardData3()._equipType, data.Item1._tag, '_'))
                    {
                        skipConfirm = true;
                        break;
                    }
                }
                ratio += data.Item3 != null ? data.Item3._addTradeVal : 0;
                // True-name elite items are priced from GetPower(0), times the ratio adjusted by
                // any modifier.
                context.cost = (int)(data.Item1.GetPower(0) * ratio);
                if (gold < context.cost) {
                    LayerUtil.ShowMessage("", default(Color), true);
                    return; }
            }
            Action onConfirm = context.Execute;
            if (skipConfirm)
            {
                onConfirm();
                return;
            }
            CardDraw.ShowMessageBox("boss", "bgFrame", null, true, onConfirm, null);
        }
        /// <summary>
        /// Loads the world entry like SetItemData, but then calls RefreshAll instead of
        /// RefreshView.
        /// </summary>
        public override void SetSkillData(object data)
        {
            string itemStr = data as string;
            worldSave = GameState.GetWorldPos(itemStr);
            RefreshAll();
        }
    }
}
