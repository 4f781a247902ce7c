/*
 * Part of the card detail panel, which shows the selected card's art, background, cost, name,
 * description and category label, with one display path for cards with stats and others for skill
 * and magic cards. Each display path wraps the card in a small context object whose methods act as
 * the background-match predicate and, on the skill and magic paths, as the formatter for
 * description values. RefreshEquipSlots fills the equipment slots from the card's equip values in
 * Cfg_Item sort order. Action buttons open confirmation or material dialogs whose confirm
 * callbacks remove the card or apply upgrade costs, and selectedCard and selectedIndex are shared
 * by these handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;
using Sirenix.OdinInspector;


// 卡牌描述
namespace SoulsGame
{
    public partial class Ui_CardDesc : Ui_Generic
    {
        protected override void OnLoad()
        {
            // Clearing GameFlow.Session on load drops any session that was set before this panel
            // opened.
            LayerUtil.Preload("tex/ui/");
            GameFlow.Session = null;
        }

        private void PlaySkillLevelUpFx2()
        {
            // Unity's overloaded equality treats a destroyed object as null, so this stops the
            // effect and sound when the panel has already been destroyed before the call runs.
            if (this == null)
            {
                return;
            }

            Game_Fx fxSkillLvUp = GameUtil.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fxSkillLvUp.Play(null);
            // Multiplies the prefab's existing scale instead of setting it, so the effect keeps
            // its authored proportions.
            fxSkillLvUp.transform.localScale *= 740f;
            // Adds to the current local position, so the offset is relative to where the effect
            // spawned.
            fxSkillLvUp.transform.localPosition += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(270f)) * 521f;
            // Looks up the forge sound clip from the base config, with null as the fallback, and
            // plays it by its resource name.
            GameUtil.PlaySound(GameUtil.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.LoadInstance().Sound._cardForge, null).rResName, 710f, 1345f);
        }

        private void RefreshEquipSlots(Save_Card card)
        {
            // With no equips every slot is hidden and the method returns early, so no slot data or
            // material is touched.
            if (card._equips == null || card._equips.Count < 1)
            {
                GameObject[] slots = _slots;
                for (int i = 0; i < slots.Length; i++)
                {
                    ObjectUtil.SetActive(slots[i], false);
                }

                return;
            }

            // Copies the dictionary values into a list so they can be sorted, because slot order
            // follows the sort and not the dictionary order.
            List<string> equips = new List<string>(card._equips.Values);
            equips.Sort(Cfg_Item.CompareSortOrderByKey);
            for (int i = 0; i < _slots.Length; i++)
            {
                // ReadOr returns null past the end of the list, so with 2 equips and 4 slots,
                // slots 2 and 3 become empty slots. Equips beyond the slot count are not shown.
                string equipId = GameUtil.ReadOr<string>(equips, i, null);
                GameObject slot = _slots[i];
                UiComp_ItemSlot itemSlot = slot.GetComponent<UiComp_ItemSlot>();
                if (equipId == null)
                {
                    // An empty slot stays visible but has its item data and material cleared, so
                    // no data or tint is left from an earlier card.
                    ObjectUtil.SetActive(slot, true);
                    itemSlot.ItemData = null;
                    GameUtil.FindRawImage(slot, "").material = null;
                }
                else
                {
                    ObjectUtil.SetActive(slot, true);
                    var equipInfo = StatCalculator.ParseEquip(equipId);
                    // Item3 and Item5 may be null, and then no prefix or suffix mods are passed to
                    // the description.
                    var prefixMods = equipInfo.Item3 != null ? equipInfo.Item3.GetPrefixMods(equipInfo.Item2, false) : null;
                    var suffixMods = equipInfo.Item5 != null ? equipInfo.Item5.GetSuffixMods(equipInfo.Item2, true) : null;
                    GameUtil.FindRawImage(slot, "").texture = GameUtil.GetTexture(equipInfo.Item1._icon, "no cmdType : ", false);
                    // Without Item3 a fixed default format string is used for the description.
                    GameUtil.FindText(slot, "CanvasSceneSelect").text = equipInfo.Item1.BuildDescription(equipInfo.Item2, prefixMods, suffixMods, false, equipInfo.Item3 != null ? equipInfo.Item3.GetDescFormat() : "{0}\n\n每场战斗使用次数：{1}", equipInfo.Item4);
                    // Stores the owning card together with the equip id, so the slot can point
                    // back to both.
                    itemSlot.ItemData = new ValueTuple<Save_Card, string>(card, equipId);
                    // The slot's tint material comes from the enchant colour table keyed by
                    // Item3's colour. With no Item3 the material is cleared.
                    if (equipInfo.Item3 != null)
                    {
                        Cfg_BasePfb cfg = Cfg_BasePfb.LoadInstanceThird();
                        Material material = GameUtil.FindKeyVal<Material>(cfg._color._enchant, equipInfo.Item3._color, null);
                        GameUtil.FindRawImage(slot, "soul").material = material;
                    }
                    else
                    {
                        GameUtil.FindRawImage(slot, "{0}x").material = null;
                    }
                }
            }
        }

        // 装备卡片
        public void EquipCard()
        {
            DoEquipCard();
        }

        private void SetEquipVisible(bool showStats, bool showEquipButton)
        {
            // Toggles the parents of the stat texts, so each label and its value show or hide
            // together.
            ObjectUtil.SetActive(AtkText.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(_parry.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(HpText.transform.parent.gameObject, showStats);
            // The equip frame and its close button are hidden whatever the arguments are.
            ObjectUtil.SetActive(_equipFrame, false);
            ObjectUtil.SetActive(_btnEquip, showEquipButton);
            ObjectUtil.SetActive(_btnEquipClose, false);
        }

        private void RemoveCard2()
        {
            // A card that is not bound goes back to Camp or CampUnits depending on its config
            // before it leaves CardList. A bound card is only removed.
            if (!selectedCard.IsBound())
            {
                if (selectedCard.GetConfig().IsCampCard())
                {
                    SaveStore.Camp.Add(selectedCard);
                }
                else
                {
                    SaveStore.CampUnits.Add(selectedCard);
                }
            }

            SaveStore.CardList.Remove(selectedCard);
            // The lists are updated before this callback runs, so its handler sees the card
            // already moved. The null-conditional call skips it when nothing is registered under
            // that key.
            this["melee"]?.Invoke(null);
            // The panel destroys itself last, after the callback has run.
            ObjectUtil.DestroyObject(gameObject);
        }

        private void ShowSkillCard(Save_Card card)
        {
            CardContext2 context = new CardContext2();
            context.Card = card;
            SetSkillLayout(false, false);
            Texture2D texture = GameUtil.GetTexture(context.Card._cardImg, "", false);
            _cardImg.texture = texture;
            // MatchesCardBg on the context is the predicate used to pick this card's background
            // entry. When nothing matches, the background image is hidden.
            KeyValSpr bgCfg = GameUtil.FindKeyVal<KeyValSpr>(Cfg_BasePfb.LoadInstanceSecond().Sprite._cardBgCfgs, new Func<KeyValSpr, bool>(context.MatchesCardBg));
            if (bgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgCfg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, false);
            }

            _manaCost.text = context.Card.GetManaCost().ToString();
            _cardName.text = context.Card.GetDisplayName();
            string desc = context.Card._cardSkill.FormatDescription(context.Card._lv, new Func<string[], string[][], object[]>(context.FormatSkillValues));
            // Outside battle, usage is refreshed first and the max uses are added to the
            // description only while uses are left. In battle, the uses left are added only when
            // max uses is above 1.
            if (!GameFlow.IsInBattle)
            {
                context.Card.RefreshUsage();
                if (context.Card.GetUsesLeft() > 0)
                {
                    desc = string.Format("/", desc, context.Card.GetMaxUses());
                }
            }
            else if (context.Card.GetMaxUses() > 1)
            {
                desc = string.Format("elite", desc, context.Card.GetUsesLeft());
            }

            _cardDesc.text = GameUtil.LookupText(desc, -89);
            // The label is picked from the prefix of the skill type, and each case returns, so
            // nothing runs after the switch.
            switch (GameUtil.GetPrefix(context.Card.GetSkillType(), 'O'))
            {
                case "ancientShard":
                    _trueName.text = "_name";
                    return;
                case "dropCard":
                    _trueName.text = "";
                    return;
                case "wave":
                    _trueName.text = "treasure";
                    return;
                case "lv":
                    _trueName.text = "unlock";
                    return;
                default:
                    _trueName.text = "Library not set";
                    return;
            }
        }

        public void ShowTradeDialog()
        {
            // Confirming the dialog calls RemoveCardFromList. The message includes the card's
            // trade price.
            Action yes = new Action(RemoveCardFromList);
            StatCalculator.ShowMessageBox("0.25%25, 0.5%50, 1%25", "超出边界" + selectedCard.GetTradePrice() + "ui_trade", null, false, yes, null);
        }

        public void ShowKillDialog()
        {
            Action yes = new Action(RemoveCard);
            // Unbound cards get a message with the kill reward. Bound cards get a message with
            // their name and the flag set to true. Both confirm into RemoveCard.
            if (!selectedCard.IsBound())
            {
                StatCalculator.ShowMessageBox("kill", "\n" + selectedCard.GetKillReward() + "Mouse X", null, false, yes, null);
                return;
            }

            StatCalculator.ShowMessageBox("tex/cards/", "被嘲讽" + selectedCard.GetDisplayName() + "item_gold", null, true, yes, null);
        }

        public void OnRemoveClicked()
        {
            ConfirmRemove();
        }

        public void ChangeSelection(int delta)
        {
            selectedIndex += delta;
            // Keeps selectedIndex within 0..cardList.Count - 1. With 5 cards, index 4 plus a delta
            // of 1 stays 4.
            selectedIndex = GameUtil.Clamp(selectedIndex, 0, cardList.Count - 1);
            // Guide data is cleared on every selection change, even when the index did not move.
            SetGuideData(null);
            Save_Card card = selectedCard;
            // selectedCard can be null, and then the select event is skipped but the refresh still
            // runs.
            if (card != null)
            {
                StatCalculator.PlayCardEvent(card, CvEvent.Select, 135f);
            }
            LayerUtil.Refresh("name");
        }

        public void ShowEquipFrame()
        {
            // Shows the frame with the equip button and hides the close button, the reverse of
            // what SetEquipVisible does with the frame.
            ObjectUtil.SetActive(_btnEquip, true);
            ObjectUtil.SetActive(_btnEquipClose, false);
            ObjectUtil.SetActive(_equipFrame, true);
        }

        public void ShowSpawnDialog()
        {
            // Both messages confirm into RemoveCard2, so confirming either one returns an unbound
            // card to camp.
            Action yes = new Action(RemoveCard2);
            if (!selectedCard.rIsSkillCard)
            {
                StatCalculator.ShowMessageBox("Start Random Spawns", "relic" + selectedCard.GetSpawnCount() + "1100", null, false, yes, null);
                return;
            }

            StatCalculator.ShowMessageBox("item_relic", "selfNotFrozen" + selectedCard.GetSpawnCount() + "警告", null, false, yes, null);
        }

        private void ShowMagicCard(Save_Card card)
        {
            CardContext2 context = new CardContext2();
            context.Card = card;
            // The flow matches ShowSkillCard, but cost, name, description and type come from the
            // spell members.
            SetEquipButtons2(true, false);
            Texture2D texture = GameUtil.GetTexture(context.Card._cardImg, "magic_walls", false);
            _cardImg.texture = texture;
            KeyValSpr bgCfg = GameUtil.FindKeyVal<KeyValSpr>(Cfg_BasePfb.LoadInstanceFourth().Sprite._cardBgCfgs, new Func<KeyValSpr, bool>(context.MatchesCardBg));
            if (bgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgCfg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, false);
            }

            _manaCost.text = context.Card.GetCost().ToString();
            _cardName.text = context.Card.GetSpellName();
            string desc = context.Card._cardSkill.FormatSpellDescription(context.Card._lv, new Func<string[], string[][], object[]>(context.FormatSkillValues));
            if (!GameFlow.IsInBattle)
            {
                // Json_Placeholder is called before rUsageLeft is read, in the place where the
                // skill path calls RefreshUsage.
                context.Card.Json_Placeholder();
                if (context.Card.rUsageLeft > 0)
                {
                    desc = string.Format("true", desc, context.Card.GetMaxUsage());
                }
            }
            else if (context.Card.GetMaxUses() > 0)
            {
                desc = string.Format("(Clone)", desc, context.Card.GetBattleUses());
            }

            _cardDesc.text = GameUtil.LookupText(desc, -75);
            switch (GameUtil.GetPrefix(context.Card.GetSpellType(), 'Y'))
            {
                case "-":
                    _trueName.text = "#current.FactoryFriendliness#";
                    return;
                case "item update : {0}":
                    _trueName.text = "{0}_{1}{2}";
                    return;
                case "icon":
                    _trueName.text = "gold";
                    return;
                case "":
                    _trueName.text = "enemies_hit_once";
                    return;
                default:
                    _trueName.text = "kill";
                    return;
            }
        }

        public void OnEquipClicked()
        {
            // The context holds the owner and the cost list, so ApplyCosts can use them later when
            // the material dialog is confirmed.
            CardCostContext context = new CardCostContext();
            context.Owner = this;
            int upgradeIndex = selectedCard.GetUpgradeIndex();
            // An upgrade index of -1 ends the click silently, with no hint or dialog.
            if (upgradeIndex == -1)
            {
                return;
            }
            context.costList = selectedCard.GetUpgradeCosts(upgradeIndex);
            // A null cost list shows the no-cost hint instead of the material dialog.
            if (context.costList == null || context.costList.Length < 0)
            {
                ShowNoCostHint();
                return;
            }

            StatCalculator.ShowMaterialBox(context.costList, 1926f, new Action(context.ApplyCosts));
        }

        private void ShowCardInfo(Save_Card card)
        {
            bool inBattleDesc = true;
            CardContext context = new CardContext();
            context.card = card;
            Json_XObj fightCard = context.card.GetFightObj();
            // Cards whose fight object has equips get the unit layout and their equip slots filled
            // at the end. Other cards get the plain layout.
            bool hasEquips = fightCard.HasEquips();
            if (hasEquips)
            {
                SetUnitLayout(true, false);
            }
            else
            {
                SetPlainLayout(false, false);
            }
            Texture2D texture = GameUtil.GetTexture(context.card._cardImg, "v", true);
            _cardImg.texture = texture;
            KeyValSpr bgCfg = GameUtil.FindKeyVal<KeyValSpr>(Cfg_BasePfb.LoadInstanceFifth().Sprite._cardBgCfgs, new Func<KeyValSpr, bool>(context.MatchesCardBg));
            if (bgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgCfg._val;
            }
            else
            {
                // The background is made visible in both branches, but the sprite is only replaced
                // when an entry matches.
                ObjectUtil.SetActive(_cardBg.gameObject, true);
            }

            _cardName.text = context.card._name;
            // The description is told whether a battle is running.
            _cardDesc.text = context.card.GetDescription(GameFlow.IsInBattle == inBattleDesc);
            _trueName.text = GameUtil.HasText(fightCard._trueName) ? GameUtil.Localize(fightCard._trueName) : "";
            // Shadow fight objects tint the art black, and all others reset it to white so a tint
            // from an earlier card does not stay.
            if (fightCard.IsShadow())
            {
                _cardImg.color = Color.black;
            }
            else
            {
                _cardImg.color = Color.white;
            }

            AtkText.text = context.card.GetAttack().ToString();
            _parry.text = context.card.GetParry().ToString();
            // The argument is true only when no equip button is assigned.
            HpText.text = context.card.GetHpText(_btnEquip == null);
            _manaCost.text = context.card.GetCost().ToString();
            // The HP mask is optional, and its fill is only set when one is assigned.
            if (_hpMask != null)
            {
                _hpMask.fillAmount = 253f - context.card._hpRate;
            }

            if (hasEquips)
            {
                PopulateEquipSlots(context.card);
            }
        }

        public void OnForgeClicked()
        {
            // The flow matches OnEquipClicked, but the material dialog gets 0 as its value and a
            // missing cost list shows the forge hint.
            CardCostContext context = new CardCostContext();
            context.Owner = this;
            int upgradeIndex = selectedCard.GetUpgradeIndex();
            if (upgradeIndex == -1)
            {
                return;
            }
            context.costList = selectedCard.GetUpgradeCosts(upgradeIndex);
            if (context.costList == null || context.costList.Length < 0)
            {
                ShowNoForgeHint();
                return;
            }

            StatCalculator.ShowMaterialBox(context.costList, 0f, new Action(context.ApplyCosts));
        }
    }
}
