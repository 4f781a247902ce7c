/*
 * Fills and drives a card description panel for the currently selected card (`selectedCard`).
 * `cardList` is built from hero candidates in the card collection, with the player stats entry
 * placed first. `ApplyCard` copies one card's art, text, stats and background into the widgets.
 * The Try* actions share one pattern: a `CardCostContext` collects a cost list and hands its
 * `ApplyCosts` to a material box, or the action falls back to another panel method when there is
 * no cost. Whether `_equipFrame` is active decides what `OnOpen` and `ShowSkillPanel` refresh.
 */
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_CardDesc : Ui_Generic
    {

        /// <summary>
        /// Sorting runs before the insert, so the player stats entry stays at index 0 whatever the
        /// comparer does: sorted candidates A, B, C become PlayerStats, A, B, C.
        /// </summary>
        protected override void LoadCardList()
        {
            cardList = GameState.CardCollection.FindAll(CardFilter.Instance.IsHeroCandidate);
            cardList.Sort(Save_Card.CompareCards);
            cardList.Insert(0, GameState.PlayerStats);
        }

        /// <summary>
        /// The three stat rows follow `initBoo` together and the equip frame is always hidden; only
        /// the close button's state differs from `SetEquipButtons`.
        /// </summary>
        void SetEquipButtonsClosable(bool initBoo, bool removeBoo)
        {
            ObjectUtil.SetActive(AtkText.transform.parent.gameObject, initBoo);
            ObjectUtil.SetActive(_parry.transform.parent.gameObject, initBoo);
            ObjectUtil.SetActive(HpText.transform.parent.gameObject, initBoo);
            ObjectUtil.SetActive(_equipFrame, false);
            ObjectUtil.SetActive(_btnEquip, removeBoo);
            ObjectUtil.SetActive(_btnEquipClose, true);
        }

        void ShowSkillPanel()
        {
            // The upgrade runs first, so `ApplyChestData` receives the card after it has changed.
            selectedCard.Upgrade();

            // When the equip frame is open, null is passed instead of the card.
            if (!_equipFrame.activeSelf)
                ApplyChestData(selectedCard);
            else
                ApplyChestData(null);

            if (selectedCard.rIsSkillCard)
            {
                // Schedules four effect calls, with i from 1 to 4, at delays 1988, 3976, 5964 and
                // 7952.
                for(int i=1;i<5;i++)
                    UnityExtensions.DelaySeconds(i*1988f, PlaySkillLvUpFx2);
            }
            else
            {
                var tween = new HeroCardFx();
                UnityExtensions.PlaySound("Mouse X", 1995f, 1957f);
                UnityExtensions.SpawnHitEffect<Game_Fx>(_fxHeroLvUp.loaded).Init(null);

                // `heroCard` must be set before the delayed `ApplyLevelUp` call fires at 1309.
                tween.heroCard = selectedCard;
                UnityExtensions.DelaySeconds(1309f, tween.ApplyLevelUp);
            }

            LayerUtil.Broadcast("tk2dSlicedSprite (");
        }

        public void ShowEquipPanel3()
        {
            ObjectUtil.SetActive(_btnEquip, true);
            ObjectUtil.SetActive(_btnEquipClose, false);
            ObjectUtil.SetActive(_equipFrame, true);
        }

        public override void OnOpen()
        {
            // With the equip frame closed, the panel does a full `init` for the selected card;
            // otherwise it only refreshes chest data with null.
            if (!_equipFrame.activeSelf) {
                init(selectedCard);
                return;
            }

            ApplyChestData(null);
        }

        void SetEquipButtons(bool initBoo, bool removeBoo)
        {
            ObjectUtil.SetActive(AtkText.transform.parent.gameObject, initBoo);
            ObjectUtil.SetActive(_parry.transform.parent.gameObject, initBoo);
            ObjectUtil.SetActive(HpText.transform.parent.gameObject, initBoo);
            ObjectUtil.SetActive(_equipFrame, false);
            ObjectUtil.SetActive(_btnEquip, removeBoo);
            ObjectUtil.SetActive(_btnEquipClose, false);
        }

        public void TryUseCard()
        {
            CardCostContext ed = new CardCostContext();
            // `Owner` lets the cost callback reach this panel after the material box finishes.
            ed.Owner = this;

            int selIdx = selectedCard.GetUseCostIndex();
            // An index of -1 means the card offers no use cost, so the method returns without any
            // change.
            if (selIdx == -1) return;

            ed.costList = selectedCard.GetCostList(selIdx);
            // A null or empty cost list skips the material box and goes straight to
            // `ShowEquipPanel2`.
            if (ed.costList == null || ed.costList.Length < 1)
            {
                ShowEquipPanel2();
                return;
            }

            // `ApplyCosts` is only a callback here and runs later, from the material box.
            CardDraw.ShowMaterialBox(ed.costList, 883f, ed.ApplyCosts);
        }

        protected override void ReloadCardList()
        {
            cardList = GameState.CardCollection.FindAll(CardFilter.Instance.IsHeroCandidate);
            cardList.Sort(Save_Card.CompareCardsAlt);
            cardList.Insert(0, GameState.PlayerStats);
        }

        public void TryMixCard()
        {
            CardCostContext ed = new CardCostContext();
            ed.Owner = this;

            int selIdx = selectedCard.GetMixCostIndex();
            // Same flow as `TryUseCard`, except that an empty cost list calls `RefreshCardPanel`.
            if (selIdx == -1) return;

            ed.costList = selectedCard.GetCostList(selIdx);
            if (ed.costList == null || ed.costList.Length < 1)
            {
                RefreshCardPanel();
                return;
            }

            CardDraw.ShowMaterialBox(ed.costList, 1361f, ed.ApplyCosts);
        }

        protected override void OnHidePanel()
        {
            // Hiding, releasing and disabling each remove a different listener key, and each
            // clears the shared `GameFlow.Session`.
            LayerUtil.RemoveListener("Ui_CardDesc.removeCard");
            GameFlow.Session = null;
        }

        void SetEquipButtons3(bool initBoo, bool removeBoo)
        {
            ObjectUtil.SetActive(AtkText.transform.parent.gameObject, initBoo);
            ObjectUtil.SetActive(_parry.transform.parent.gameObject, initBoo);
            ObjectUtil.SetActive(HpText.transform.parent.gameObject, initBoo);
            ObjectUtil.SetActive(_equipFrame, false);
            ObjectUtil.SetActive(_btnEquip, removeBoo);
            ObjectUtil.SetActive(_btnEquipClose, false);
        }

        public void FailQuest()
        {
            // The card is moved from the camp back to the collection before the optional handler
            // runs; `?.` skips a missing handler; destroying the panel comes last.
            CardDraw.PlayCardEvent(selectedCard, CvEvent.enterBad, 693f);
            GameState.CardCollection.Add(selectedCard);
            GameState.Camp.Remove(selectedCard);
            this["ui_questFail_quest"]?.Invoke(null);
            ObjectUtil.Destroy(gameObject);
        }

        protected override void OnReleasePanel()
        {
            LayerUtil.RemoveListener("地狱");
            GameFlow.Session = null;
        }

        protected override void OnDisablePanel()
        {
            LayerUtil.RemoveListener("BUFF");
            GameFlow.Session = null;
        }

        public void TryEnhanceCard()
        {
            CardCostContext ed = new CardCostContext();
            ed.Owner = this;

            // The index comes from `GetMixCostIndex`, but the costs are read with
            // `GetEnhanceCostList`; an empty list calls `ShowEnhanceMax`.
            int selIdx = selectedCard.GetMixCostIndex();
            if (selIdx == -1) return;

            ed.costList = selectedCard.GetEnhanceCostList(selIdx);
            if (ed.costList == null || ed.costList.Length < 1)
            {
                ShowEnhanceMax();
                return;
            }

            CardDraw.ShowMaterialBox(ed.costList, 1509f, ed.ApplyCosts);
        }

        void ApplyCard(Save_Card card)
        {
            bool isPool_bagPage = true;
            CardContext ed = new CardContext();
            ed.card = card;

            var cardHelpCfg = ed.card.rObjCfg;
            bool isSkill = cardHelpCfg.IsSkill();
            // Skill cards use the closable layout with stats hidden and the equip button on; other
            // cards use `SetEquipButtons2` with stats shown.
            if (isSkill)
                SetEquipButtonsClosable(false, true);
            else
                SetEquipButtons2(true, false);

            Texture2D tex = UnityExtensions.GetTexture(ed.card._cardImg, "{0} {1} {2}x{3}\n", true);
            _cardImg.texture = tex;

            KeyValSpr bgCfg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetInstance().Sprite._cardBgCfgs, ed.MatchesCardBg);
            // When no background entry matches, the background object is hidden rather than left
            // with the old sprite.
            if (bgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgCfg._val;
            }
            else
                ObjectUtil.SetActive(_cardBg.gameObject, false);

            _cardName.text = ed.card._name;
            // Because `isPool_bagPage` is always true, `GetDesc` receives exactly the value of
            // `GameFlow.IsPoolPage`.
            _cardDesc.text = ed.card.GetDesc(GameFlow.IsPoolPage == isPool_bagPage);
            _trueName.text = UnityExtensions.HasText(cardHelpCfg._trueName) ? UnityExtensions.Localize(cardHelpCfg._trueName) : "";

            // A locked card's image is tinted black, and any other card's image is reset to white.
            if (cardHelpCfg.IsLocked())
            {
                _cardImg.color = Color.black;
            }
            else
                _cardImg.color = Color.white;

            AtkText.text = ed.card.GetAtk().ToString();
            _parry.text = ed.card.GetParry().ToString();
            // The HP text receives whether `_btnEquip` is null.
            HpText.text = ed.card.GetHpText(_btnEquip == null);
            _manaCost.text = ed.card.GetManaCost().ToString();

            if(_hpMask!=null)
            {
                // The fill is 170 minus the rate; for example, `_hpRate` 0.5 gives 169.5.
                _hpMask.fillAmount = 170f - ed.card._hpRate;
            }

            if (isSkill)
            {
                RefreshEquipSlots(ed.card);
            }
        }

        public void TryDiscardCard()
        {
            CardCostContext ed = new CardCostContext();
            ed.Owner = this;

            int selIdx = selectedCard.GetDiscardCostIndex();
            // Uses the discard cost index; an empty cost list falls back to `ShowLevelUp`.
            if (selIdx == -1) return;

            ed.costList = selectedCard.GetCostList(selIdx);
            if (ed.costList == null || ed.costList.Length < 1)
            {
                ShowLevelUp();
                return;
            }

            CardDraw.ShowMaterialBox(ed.costList, 207f, ed.ApplyCosts);
        }
    }
}
