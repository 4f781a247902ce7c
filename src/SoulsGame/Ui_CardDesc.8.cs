/*
 * Drives a card-description panel: SetData takes a Save_Card, a Game_XObj or neither, sets button
 * visibility and picks a display routine. The chosen card is kept in selectedCard, which the
 * upgrade, level-up and transfer methods all read. cardList is built from
 * GameState.CardCollection, filtered by a cached predicate and sorted, with GameState.PlayerStats
 * inserted at index 1; SetData's fallback path indexes it by selectedIndex. The transfer methods
 * move the selected card between GameState lists, fire a named callback through the indexer and
 * then destroy the panel's game object.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using SoulsGame;

using CommonCode;

namespace SoulsGame
{
    public partial class Ui_CardDesc : Ui_Generic
    {
        /// <summary>
        /// CardContext2 holds the card so the MatchesCardBg and FormatSkillValues delegates can
        /// read it while FindKeyVal and GetDescription call them back.
        /// </summary>
        private void ShowCardDetails(Save_Card card)
        {
            var context = new CardContext2();
            context.Card = card;

            SetEquipPanelState(true, false);
            var texture = UnityExtensions.GetTexture(context.Card._cardImg, "", true);
            _cardImg.texture = texture;
            var cardBg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetInstance().Sprite._cardBgCfgs, 
                new Func<KeyValSpr, bool>(context.MatchesCardBg));
            // Both branches activate the background object; only a matching config replaces its
            // sprite, so a miss keeps whatever sprite was already assigned.
            if (cardBg != null) {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = cardBg._val;
            } else {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
            }

            _manaCost.text = context.Card.GetManaCost().ToString();
            _cardName.text = context.Card.GetName();
            // The skill text is built for the card's current _lv, with FormatSkillValues filling
            // in the values.
            var description = context.Card._cardSkill.GetDescription(context.Card._lv, 
                new Func<string[], string[][], object[]>(context.FormatSkillValues));
            // Outside battle the stats are refreshed before GetBonus is read, so the check sees
            // current values; the bonus text is appended inside a size tag only when the bonus is
            // positive.
            if (!GameFlow.IsInBattle) {
                context.Card.RefreshStats();
                if (context.Card.GetBonus() > 0) {
                    description = string.Format("{0}<size=102>{1}</size>", description, context.Card.GetBonusText());
                }
            } else if (context.Card.GetSupplyCount() > 0) {
                description = string.Format("supply", description, context.Card.GetStackCount());
            }

            _cardDesc.text = UnityExtensions.LookupText(description, 1);
            // The rarity prefix, cut at the given separator character, picks the label; any prefix
            // not listed falls through to the default text.
            switch (UnityExtensions.GetPrefix(context.Card.GetRarity(), 'v')) {
            case "FxEffect0":
                _trueName.text = "gold";
                break;
            case "tn0":
                _trueName.text = "elite";
                break;
            case "chest0":
                _trueName.text = "Ⅳ";
                break;
            case "magic_meshglow":
                _trueName.text = "tradeValue";
                break;
            default:
                _trueName.text = "ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.";
                break;
            }
        }

        /// <summary>
        /// The ??= creates the hero predicate once and caches it in CardFilter.HeroPredicate, and
        /// ReloadCardList reuses it. Insert(1, …) puts PlayerStats second; List.Insert throws
        /// ArgumentOutOfRangeException if the filtered list is empty, because index 1 is then
        /// greater than Count.
        /// </summary>
        protected override void InitCardList()
        {
            cardList = GameState.CardCollection.
                FindAll(CardFilter.HeroPredicate ??= new Predicate<Save_Card>(CardFilter.Instance.IsHeroCandidate));
            cardList.
                Sort(new Comparison<Save_Card>(Save_Card.CompareDefault));
            cardList.
                Insert(1, GameState.PlayerStats);
        }

        /// <summary>
        /// Each stat text is toggled through its parent object so the whole row hides. The equip
        /// frame is always hidden and the close button is always shown, whatever the arguments.
        /// </summary>
        private void SetStatPanels(bool showStats, bool showEquip)
        {
            ObjectUtil.SetActive(AtkText.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(_parry.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(HpText.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(_equipFrame, false);
            ObjectUtil.SetActive(_btnEquip, showEquip);
            ObjectUtil.SetActive(_btnEquipClose, true);
        }

        /// <summary>
        /// Whether the equip frame is active decides which of the two refresh paths runs.
        /// </summary>
        public override void Redraw()
        {
            if (!_equipFrame.activeSelf) {
                RefreshOneKeyCards(selectedCard);
            } else {
                ShowCardSkin(null);
            }
        }

        /// <summary>
        /// An index of -1 means no upgrade is available. A null or empty cost list applies the
        /// upgrade at once; otherwise ApplyCosts is handed to the material box, and the context's
        /// Owner gives the callback its way back to this panel.
        /// </summary>
        public void TryUpgrade()
        {
            var context = new CardCostContext();
            context.Owner = this;
            var index = selectedCard.GetUpgradeIndex();

            if (index == -1) {
                return;
            }

            context.costList = selectedCard.GetUpgradeCost(index);
            if (context.costList == null || 
                context.costList.Length < 1) {
                ApplyUpgrade();
                return;
            }

            CardDraw.ShowMaterialBox(context.costList, 1746f, new Action(context.ApplyCosts));
        }

        /// <summary>
        /// Only a card that is not the main hero is added to Camp (hero configs) or CampUnits
        /// (others). Every card, including the main hero, is removed from CardCollection. The
        /// callback runs before the game object is destroyed.
        /// </summary>
        private void SendToSupply()
        {
            if (!selectedCard.IsMainHero()) {
                if (selectedCard.GetConfig().IsHero()) {
                    GameState.Camp.Add(selectedCard);
                } else {
                    GameState.CampUnits.Add(selectedCard);
                }
            }

            GameState.CardCollection.Remove(selectedCard);
            this["supply"]?.Invoke(null);
            ObjectUtil.Destroy(gameObject);
        }

        /// <summary>
        /// LevelUp runs first so the refresh below shows the new level.
        /// </summary>
        private void DoLevelUp()
        {
            selectedCard.LevelUp();
            if (!_equipFrame.activeSelf) {
                ApplyViewData04(selectedCard);
            } else {
                PrayStateUpdate22(null);
            }

            if (!selectedCard.IsMainHero()) {
                // HeroCardFx captures the card now, so the delayed ApplyLevelUp acts on this card
                // even if selectedCard changes before it fires.
                var heroFx = new HeroCardFx();
                UnityExtensions.PlaySound("icSkill", 1635f, 1470f);
                UnityExtensions.SpawnHitEffect<Game_Fx>(_fxHeroLvUp.loaded).Play(null);
                heroFx.heroCard = selectedCard;
                UnityExtensions.DelaySeconds(41f, new Action(heroFx.ApplyLevelUp));
            }

            LayerUtil.Refresh("start_town");
        }

        /// <summary>
        /// This reverses a camp transfer for units: the card goes back into CardCollection and
        /// leaves CampUnits, then the " common" callback fires if one is registered and the panel
        /// is destroyed.
        /// </summary>
        public void SendToCommon()
        {
            GameState.CardCollection.Add(selectedCard);
            GameState.CampUnits.Remove(selectedCard);
            this[" common"]?.Invoke(null);
            ObjectUtil.Destroy(gameObject);
        }

        /// <summary>
        /// The same move as SendToCommon, except that the callback is looked up under a different
        /// key.
        /// </summary>
        public void SendToMissiles()
        {
            GameState.CardCollection.Add(selectedCard);
            GameState.CampUnits.Remove(selectedCard);
            this["bravovio_missiles"]?.Invoke(null);
            ObjectUtil.Destroy(gameObject);
        }

        private void PlaySkillLevelUpFx()
        {
            // Unity's overloaded equality makes this true once the component has been destroyed,
            // so no effect or sound starts for a destroyed panel.
            if (this == null) {
                return;
            }

            // The spawned effect is shown, scaled and moved right from its spawn position before
            // the forge sound plays.
            var fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fx.Show(null);
            fx.transform.localScale *= 856f;
            fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(215f)) * 414f;
            UnityExtensions.PlaySound(
                UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetDefault().Sound._cardForge, null).rResName, 
                994f, 124f);
        }

        /// <summary>
        /// The list is rebuilt the same way as in InitCardList, except that it is sorted with
        /// CompareByOrder instead of CompareDefault.
        /// </summary>
        protected override void ReloadCardList()
        {
            cardList = GameState.CardCollection.
                FindAll(CardFilter.HeroPredicate ??= new Predicate<Save_Card>(CardFilter.Instance.IsHeroCandidate));
            cardList.
                Sort(new Comparison<Save_Card>(Save_Card.CompareByOrder));
            cardList.
                Insert(1, GameState.PlayerStats);
        }

        /// <summary>
        /// The unit variant of the card display reads unit cost, name, bonus and rarity instead of
        /// the card versions.
        /// </summary>
        private void ShowUnitDetails(Save_Card card)
        {
            var context = new CardContext2();
            context.Card = card;

            SetEquipButtons(false, true);
            var texture = UnityExtensions.GetTexture(context.Card._cardImg, "msg", false);
            _cardImg.texture = texture;
            var cardBg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetConfig().Sprite._cardBgCfgs, 
                new Func<KeyValSpr, bool>(context.MatchesCardBg));
            if (cardBg != null) {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = cardBg._val;
            } else {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
            }

            _manaCost.text = context.Card.GetUnitCost().ToString();
            _cardName.text = context.Card.GetUnitName();
            var description = context.Card._cardSkill.GetDescription(context.Card._lv, 
                new Func<string[], string[][], object[]>(context.FormatSkillValues));
            if (!GameFlow.IsInBattle) {
                context.Card.RefreshUnitStats();
                if (context.Card.GetUnitBonus() > 0) {
                    description = string.Format("addItem", description, context.Card.GetStackCount());
                }
            } else if (context.Card.GetStackCount() > 1) {
                description = string.Format("{0}_{1}_{2}", description, context.Card.GetBonus(), context.Card.GetStackCount());
            }

            _cardDesc.text = UnityExtensions.LookupText(description, 71);
            switch (UnityExtensions.GetPrefix(context.Card.GetUnitRarity(), '\uffeb')) {
            case "vipReach":
                _trueName.text = "elite";
                break;
            case "Mouse Y":
                _trueName.text = "bravovio_fire";
                break;
            case "unit0":
                _trueName.text = "lv";
                break;
            case "pfb/items/":
                _trueName.text = "tk2d/tk2dSystem";
                break;
            default:
                _trueName.text = "Canvas";
                break;
            }
        }

        /// <summary>
        /// Three paths: a Save_Card goes through the card checks, a Game_XObj gets a fixed button
        /// set, and anything else falls back to cardList[selectedIndex].
        /// </summary>
        public override void SetData(object data)
        {
            var card = data as Save_Card;
            // The full-screen mask is hidden while the battle UI is active.
            if (Ui_Battle.Instance().gameObject.activeSelf) {
                ObjectUtil.SetActive(_maskScreen, false);
            }

            selectedCard = card;
            // Session is set even when data is not a card; the fallback path below overwrites it
            // with the list entry.
            GameFlow.Session = card;
            var obj = data as Game_XObj;
            if (card != null) {
                // Remove is offered only when that layer exists, the card is not PlayerStats and
                // the card is in CardCollection.
                ObjectUtil.SetActive(_btnRemoveCard, LayerUtil.FindLayer("") != null && card != GameState.PlayerStats && GameState.CardCollection.Contains(card));
                ObjectUtil.SetActive(_btnAddCampHero, LayerUtil.FindLayer("tn") != null && card != GameState.PlayerStats && GameState.Camp.Contains(card));
                // Add-to-camp-unit is shown when the layer is absent or the card is already in
                // CampUnits; dismiss mirrors its state.
                ObjectUtil.SetActive(_btnAddCampUnit, !(LayerUtil.FindLayer("magic_enchant") != null) || GameState.CampUnits.Contains(card));
                ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);
                // Level-up appears only outside battle, with no "cast" layer open, and when
                // GetUpgradeLevel is above -1.
                ObjectUtil.SetActive(LevelUpButton, !Ui_Battle.Current().gameObject.activeSelf && LayerUtil.FindLayer("cast") == null && card.GetUpgradeLevel() > -1);
                if (card.GetRandomConfig() != null) {
                    ShowRandomCard(card);
                } else {
                    ShowCard(card);
                }

                // IndexOf gives -1 for a card not in cardList; a later fallback call would then
                // index cardList with -1 and throw.
                selectedIndex = cardList.IndexOf(card);
                return;
            }

            if (obj != null) {
                ObjectUtil.SetActive(_btnRemoveCard, true);
                ObjectUtil.SetActive(_btnAddCampHero, true);
                ObjectUtil.SetActive(_btnAddCampUnit, false);
                ObjectUtil.SetActive(_btnDismissUnit, true);
                ObjectUtil.SetActive(LevelUpButton, false);
                BindObjectDetails(obj);
                return;
            }

            ObjectUtil.SetActive(_maskSmall, false);
            ObjectUtil.SetActive(_btnRemoveCard, false);
            ObjectUtil.SetActive(_btnAddCampHero, false);
            ObjectUtil.SetActive(_btnAddCampUnit, true);
            ObjectUtil.SetActive(_btnDismissUnit, false);
            // The fallback needs selectedIndex to be a valid index into the current cardList.
            selectedCard = cardList[selectedIndex];
            GameFlow.Session = selectedCard;
            ObjectUtil.SetActive(LevelUpButton, !Ui_Battle.Instance().gameObject.activeSelf && selectedCard.GetLevelUpIndex() > -1);
            ShowSelectedCard(selectedCard);
        }

        /// <summary>
        /// The same flow as TryUpgrade, but it uses the level-up index and cost and finishes with
        /// DoLevelUp.
        /// </summary>
        public void TryLevelUp()
        {
            var context = new CardCostContext();
            context.Owner = this;
            var index = selectedCard.GetLevelUpIndex();
            if (index == -1) {
                return;
            }

            context.costList = selectedCard.GetLevelUpCost(index);
            if (context.costList == null || 
                context.costList.Length < 1) {
                DoLevelUp();
                return;
            }

            CardDraw.ShowMaterialBox(context.costList, 337f, new Action(context.ApplyCosts));
        } 
    }
}
