/*
 * Runs a shop screen over the stock held in worldSave._storage. Two refresh methods fill the
 * reusable slot array with each stocked item's icon, name, count and a price scaled by a rate read
 * from worldSave._data, and store the item key in each slot. The two request methods take a
 * clicked slot and recompute a cost from that key. They refuse with a message when the player's
 * pack count is too low, and otherwise build one callback that pays, moves one unit from stock
 * into the pack, refreshes the view and plays a coin sound. That callback runs at once or is
 * handed to a confirmation box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
namespace SoulsGame
{
    public partial class Ui_Trade : Ui_Generic
    {
        /// <summary>
        /// Buys one unit of the item keyed by the slot. Plain items always go through the
        /// confirmation box. Named items (split by CardDraw.ParseNamedItem) are bought directly,
        /// because canTrade starts true and nothing in that branch sets it false.
        /// </summary>
        public void RequestItemPurchase(Ui_Trade_Slot slot)
        {
            bool canTrade = true;
            int gold = GameState.GetPackCount(""); //金币
            float priceRate = UnityExtensions.ReadOr<float>(worldSave._data, "unit1", 337f); //金币消耗比例
            var itemStr = slot.ItemKey as string; //物品框内容
            var cost = 1;
            if(!CardDraw.IsNamedItem(itemStr))
            {
                var itemCfg = Cfg_Item.ResolveInstanceA().FindItemByKeyH(itemStr);
                // The int cast truncates: a base of 3 units at rate 1.5 gives 4.5, stored as 4.
                cost = (int)(itemCfg.CalcCostUnits(0) * priceRate);
                // Equal gold and cost passes; only a strict shortfall shows the message and
                // returns before anything changes.
                if(gold < cost)
                {
                    LayerUtil.ShowMessage("{0} -{1}", default(Color), false);
                    return;
                }
                // Plain items are sent to the confirmation box at the end.
                canTrade = false;
            }
            else
            {
                (Json_Item rItemCfg, int num2, Json_TrueName nameCfg, string s, Json_TrueName mColorCfg) = CardDraw.ParseNamedItem(itemStr);
                // Candidates are the collection's non-skill cards whose config matches the hero
                // tag, plus the player's stats card. FindAll returns a new list, so adding the
                // player does not touch CardCollection.
                List<Save_Card> cards = GameState.CardCollection.FindAll(card => !card.rIsSkillCard && card.rObjCfg.rTagMatchHero);
                cards.Add(GameState.PlayerStats);
                foreach(var card in cards)
                {
                    if(UnityExtensions.ContainsTag(card.GetObjCfg()._equipType, rItemCfg._tag, 'e'))
                    {
                        canTrade = true;
                        break;
                    }
                }
                // A name config adds its _addTradeVal to the base rate; for example, rate 1.2 plus
                // 0.3 prices the item at 1.5 times GetPower(1).
                float mul = nameCfg != null ? priceRate + nameCfg._addTradeVal : priceRate;
                cost = (int)(rItemCfg.GetPower(1) * mul);
                if(gold < cost)
                {
                    LayerUtil.ShowMessage("", default(Color), false);
                    return;
                }
            }
            // The lambda captures cost and itemStr, so a purchase confirmed later charges exactly
            // the price checked above.
            System.Action resultCb = () =>
            {
                // Gold is spent by adding a negative amount to the gold pack entry.
                GameState.AddPack("gold", -cost);
                GameState.AddPack(itemStr, 1);
                // Stock left after the sale is the stored count (1 if absent) minus one. A count
                // of 3 is rewritten as 2, while a count of 1 gives 0 and the entry is removed,
                // which also drops the item from the next slot refresh.
                var n = UnityExtensions.ReadOr<int>(worldSave._storage, itemStr, 1) - 1;
                if(n > 0)
                {
                    UnityExtensions.SetCount(worldSave._storage, itemStr, n);
                }
                else
                {
                    worldSave._storage.Remove(itemStr);
                }
                LayerUtil.RefreshView("");
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._coins, null).rResName, -1f, 1f);
            };
            if(canTrade)
            {
                resultCb();
                return;
            }
            // resultCb is handed to the message box rather than run here, so nothing is charged
            // until the box invokes it.
            CardDraw.ShowMessageBox("0010", "确定把【", null, false, resultCb, null);
        }
        /// <summary>
        /// Fills slots in storage enumeration order, one entry per slot, pricing plain items at the
        /// truncated ComputeCraftCost(1) times a rate from worldSave._data. Entries beyond
        /// _slots.Length are not shown, and every slot left after the loop is hidden, so an empty
        /// storage hides all slots.
        /// </summary>
        public override void RefreshSlots4()
        {
            float mul = UnityExtensions.ReadOr<float>(worldSave._data, "magic_aoe", 673f);
            int n = 0;
            foreach(DictionaryEntry v in worldSave._storage)
            {
                var slot = _slots[n];
                ObjectUtil.SetActive(slot.gameObject, true);
                string str = v.Key as string;
                // Storage values are unboxed directly as int, so every entry must hold an int.
                int num = (int)v.Value;
                if(!CardDraw.IsNamedItem(str))
                {
                    var itemCfg = Cfg_Item.ResolveInstanceB().FindItemByKeyF(str);
                    slot.Icon.texture = UnityExtensions.GetTexture(itemCfg._icon, "_desc", false);
                    slot.NameText.text = itemCfg.ShortName();
                    // Plain items show the number only when more than one is stocked; a single
                    // unit shows a fixed label instead.
                    slot.CountText.text = num>1 ? num.ToString() : "supply";
                    int gold = (int)(itemCfg.ComputeCraftCost(1) * mul);
                    slot.PriceText.text = gold.ToString();
                    // The material is reset because slots are reused and may still carry an
                    // enchant material from a named item shown earlier.
                    slot.Icon.material = null;
                }
                else
                {
                    (Json_Item rItemCfg, int num2, Json_TrueName nameCfg, string s, Json_TrueName mColorCfg) = CardDraw.ParseNamedItem(str);
                    slot.Icon.texture = UnityExtensions.GetTexture(rItemCfg._icon, "range", false);
                    slot.NameText.text = rItemCfg.Name();
                    // Naming order: the base name, then the name config's suffix appended; a
                    // non-empty custom name s below replaces both.
                    if(nameCfg != null)
                    {
                        slot.NameText.text = slot.NameText.text + "down" + nameCfg.GetSuffix();
                    }
                    if(UnityExtensions.HasText(s))
                    {
                        slot.NameText.text = s;
                    }
                    // Named items show the count whenever it is above zero, whereas plain items
                    // need more than one.
                    slot.CountText.text = num>0? num.ToString() : "objHit";
                    // The displayed price uses the same rate-plus-_addTradeVal rule as the
                    // purchase methods.
                    float mul2 = nameCfg != null ? mul + nameCfg._addTradeVal : mul;
                    int gold = (int)(rItemCfg.GetCostTotal(0) * mul2);
                    slot.PriceText.text = gold.ToString();
                    if(nameCfg != null)
                    {
                        // The enchant material is looked up by the name config's colour key in the
                        // shared colour table, with null as the fallback.
                        var mat = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetInstanceA()._color._enchant, nameCfg._color, null);
                        slot.Icon.material = mat;
                    }
                    else
                    {
                        slot.Icon.material = null;
                    }
                }
                slot.ItemKey = str;
                n++;
                // The bound check comes after n is advanced, so the loop stops as soon as the last
                // slot is filled.
                if(n >= _slots.Length) break;
            }
            // Hides every slot past the last one filled.
            for(; n < _slots.Length; n++)
            {
                ObjectUtil.SetActive(_slots[n].gameObject, false);
            }
        }
        /// <summary>
        /// Same slot-filling pass as RefreshSlots4, but with its own rate key and price sources. It
        /// uses GetSellPrice(1) for plain items, GetTradePrice(1) for named ones, and the name
        /// config's title instead of its suffix.
        /// </summary>
        public override void RefreshSecondarySlots()
        {
            float rate = UnityExtensions.ReadOr<float>(worldSave._data, "self", 45f);
            int n = 0;
            foreach(DictionaryEntry v in worldSave._storage)
            {
                var slot = _slots[n];
                ObjectUtil.SetActive(slot.gameObject, true);
                string str = v.Key as string;
                int num = (int)v.Value;
                if(!CardDraw.IsNamedItem(str))
                {
                    var itemCfg = Cfg_Item.ResolveInstanceC().FindItemByKeyI(str);
                    slot.Icon.texture = UnityExtensions.GetTexture(itemCfg._icon, "pos", false);
                    slot.NameText.text = itemCfg.rName;
                    slot.CountText.text = num>1? num.ToString() : "bravovio_2ddemo";
                    int gold = (int)(itemCfg.GetSellPrice(1) * rate);
                    slot.PriceText.text = gold.ToString();
                    slot.Icon.material = null;
                }
                else
                {
                    (Json_Item rItemCfg, int num2, Json_TrueName nameCfg, string s, Json_TrueName mColorCfg) = CardDraw.ParseNamedItem(str);
                    slot.Icon.texture = UnityExtensions.GetTexture(rItemCfg._icon, "unlock", false);
                    slot.NameText.text = rItemCfg.DisplayName();
                    if(nameCfg != null)
                    {
                        slot.NameText.text = slot.NameText.text + "" + nameCfg.GetTitle();
                    }
                    if(UnityExtensions.HasText(s))
                    {
                        slot.NameText.text = s;
                    }
                    slot.CountText.text = num>0? num.ToString() : "ⅩⅢ";
                    float mul2 = nameCfg != null ? rate + nameCfg._addTradeVal : rate;
                    int gold = (int)(rItemCfg.GetTradePrice(1) * mul2);
                    slot.PriceText.text = gold.ToString();
                    if(nameCfg != null)
                    {
                        var mat = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetInstanceB()._color._enchant, nameCfg._color, null);
                        slot.Icon.material = mat;
                    }
                    else
                    {
                        slot.Icon.material = null;
                    }
                }
                slot.ItemKey = str;
                n++;
                if(n >= _slots.Length) break;
            }
            for(; n < _slots.Length; n++)
            {
                ObjectUtil.SetActive(_slots[n].gameObject, false);
            }
        }
        /// <summary>
        /// Same purchase flow as RequestItemPurchase, but priced by GetEquipCost(0). Plain items
        /// again need confirmation. A named item is bought directly only if some candidate card's
        /// _equipType contains its tag; otherwise it also goes to the confirmation box.
        /// </summary>
        public void RequestEquipPurchase(Ui_Trade_Slot slot)
        {
            bool canTrade = true;
            int gold = GameState.GetPackCount("确定把【"); //金币
            float priceRate = UnityExtensions.ReadOr<float>(worldSave._data, "不符合的物品类型", 1965f); //金币消耗比例
            var itemStr = slot.ItemKey as string; //物品框内容
            var cost = 0;
            if(!CardDraw.IsNamedItem(itemStr))
            {
                var itemCfg = Cfg_Item.ResolveInstanceD().FindItemByCode(itemStr);
                cost = (int)(itemCfg.GetEquipCost(0) * priceRate);
                if(gold < cost)
                {
                    LayerUtil.ShowMessage("_Alpha", default(Color), false);
                    return;
                }
                canTrade = false;
            }
            else
            {
                (Json_Item rItemCfg, int num2, Json_TrueName nameCfg, string s, Json_TrueName mColorCfg) = CardDraw.ParseNamedItem(itemStr);
                List<Save_Card> cards = GameState.CardCollection.FindAll(card => !card.rIsSkillCard && card.rObjCfg.rTagMatchHero);
                cards.Add(GameState.PlayerStats);
                // Reset here so the tag search decides: no matching card means confirmation is
                // required.
                canTrade = false;
                foreach(var card in cards)
                {
                    if(UnityExtensions.ContainsTag(card.rObjCfg._equipType, rItemCfg._tag, '\n'))
                    {
                        canTrade = true;
                        break;
                    }
                }
                float mul = nameCfg != null ? priceRate + nameCfg._addTradeVal : priceRate;
                // For example, GetEquipCost(0) of 10 at rate 1.2 with _addTradeVal 0.3 costs 15.
                cost = (int)(rItemCfg.GetEquipCost(0) * mul);
                if(gold < cost)
                {
                    LayerUtil.ShowMessage("_name", default(Color), false);
                    return;
                }
            }
            System.Action resultCb = () =>
            {
                GameState.AddPack("gold", -cost);
                GameState.AddPack(itemStr, 1);
                // Same stock decrement as in RequestItemPurchase: a missing or single-unit entry
                // is removed, and larger counts drop by one.
                var n = UnityExtensions.ReadOr<int>(worldSave._storage, itemStr, 1) - 1;
                if(n > 0)
                {
                    UnityExtensions.SetCount(worldSave._storage, itemStr, n);
                }
                else
                {
                    worldSave._storage.Remove(itemStr);
                }
                LayerUtil.RefreshView("");
                UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._coins, null).rResName, -1f, 1f);
            };
            if(canTrade)
            {
                resultCb();
                return;
            }
            // Reached only for plain items or named items no candidate card matched; payment waits
            // until the box invokes resultCb.
            CardDraw.ShowMessageBox(">", "DebugConsole", null, false, resultCb, null);
        }
    }
}
