/*
 * Drives a card detail panel for one selected card: it renders the card face, raises its level,
 * and moves it between the save store's card list and its camp collections. Paging changes
 * selectedIndex within cardList, and the other methods act on selectedCard. Level changes refresh
 * whichever view the equip frame's visibility picks, then play sounds and effects, some of them
 * delayed. The move methods edit SaveStore collections, invoke a keyed callback on the panel when
 * one exists, and close the panel's GameObject. Upgrade and downgrade costs go through a material
 * box whose callback is a context object holding this panel as Owner.
 */
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_CardDesc : Ui_Generic
    {
        /// <summary>
        /// Steps the selection by num and clamps it to the list, so index 4 with num 3 in a 6-card
        /// list becomes 7 and is clamped to 5.
        /// </summary>
        public void ui_cardLv(int num)
        {
            selectedIndex += num;
            selectedIndex = Mathf.Clamp(selectedIndex, 0, cardList.Count - 1);
            RefreshCollectProgress(null);
            
            // Read after the index moves, so the level-change trigger fires for the newly shown
            // card; a null card skips it.
            Save_Card tempCard = selectedCard;
            if (tempCard != null)
            {
                StatCalculator.Trigger(tempCard, CvEvent.lvChange, 391f);
            }
            LayerUtil.Refresh("");
        }

        private void equipCard(Save_Card c)
        {
            setEquipLvGo(c);
            ObjectUtil.SetActive(_equipFrame, false);
        }

        public void ShowEquipFrame()
        {
            ObjectUtil.SetActive(_btnEquip, true);
            ObjectUtil.SetActive(_btnEquipClose, false);
            ObjectUtil.SetActive(_equipFrame, true);
        }

        /// <summary>
        /// Fixed cards are only removed from CardList, while other cards also go back to Camp if
        /// their config is a hero and to CampUnits otherwise.
        /// </summary>
        private void OnHeroDeselected()
        {
            if (!selectedCard.IsFixed())
            {
                if (selectedCard.GetConfig().IsHero())
                {
                    SaveStore.Camp.Add(selectedCard);
                }
                else
                {
                    SaveStore.CampUnits.Add(selectedCard);
                }
            }
            SaveStore.CardList.Remove(selectedCard);
            // The indexer entry may be null, and the null-conditional then skips the callback
            // before the panel closes.
            this["hero "]?.Invoke(null);
            ObjectUtil.Close(gameObject);
        }

        private void BindEquipCard(Save_Card card)
        {
            BindCard(card);
            ObjectUtil.SetActive(_equipFrame, false);
        }

        private void UnequipCardAfterMove(Save_Card card)
        {
            RenderCard(card);
            ObjectUtil.SetActive(_equipFrame, false);
        }

        /// <summary>
        /// The level is applied first, so the refreshed view and the effect read the new level; the
        /// equip frame's visibility picks which view is refreshed.
        /// </summary>
        private void ShowCardLevelUp()
        {
            selectedCard.LevelUp();
            if (!_equipFrame.activeSelf)
            {
                SetGuideData(selectedCard);
            }
            else
            {
                ApplyViewData04(null);
            }
            // Skill cards skip the hero sound, the effect and the delayed level-up.
            if (!selectedCard.rIsSkillCard)
            {
                HeroCardFx fx = new HeroCardFx();
                GameUtil.PlaySound("{0} {1} {2}", 1556f, 158f);
                GameUtil.SpawnHitEffect<Game_Fx>(_fxHeroLvUp.loaded).Show(null);
                // The card is stored on the effect object, so the delayed ApplyLevelUp still
                // targets this card even if the selection changes before it fires.
                fx.heroCard = selectedCard;
                GameUtil.DelaySeconds(1424f, fx.ApplyLevelUp);
            }
            LayerUtil.Refresh("heroData{0}_tip");
        }

        private void PlaySkillLevelUpFx4()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // nothing is spawned once the panel is gone.
            if (this == null)
            {
                return;
            }
            Game_Fx fx = GameUtil.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fx.Play(null);
            // Scale and position are changed relative to the spawned effect's own values, not set
            // absolutely.
            fx.transform.localScale *= 1551f;
            fx.transform.localPosition += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(896f)) * 1543f;
            
            GameUtil.PlaySound(GameUtil.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.instance.Sound._cardForge, null).rResName, 359f, 1222f);
        }

        /// <summary>
        /// Renders a card face from a context object whose MatchesCardBg picks the background entry
        /// and whose FormatSkillValues formats the skill text; if no background entry matches, the
        /// background is hidden.
        /// </summary>
        private void FillCardView(Save_Card card)
        {
            CardContext2 context = new CardContext2();
            context.Card = card;
            SetEquipLayout(true, true);
            Texture2D texture = GameUtil.GetTexture(context.Card._cardImg, "Sprite not found attached to tk2dSpriteAnimator.", false);
            _cardImg.texture = texture;
            KeyValSpr bgCfg = GameUtil.FindKeyVal<KeyValSpr>(Cfg_BasePfb.instance.Sprite._cardBgCfgs, context.MatchesCardBg);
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
            // The description comes from the skill at the card's current level. Outside battle the
            // stats are refreshed and the bonus text is appended only when the bonus is positive.
            // In battle it is appended only when the extra count is positive.
            string desc = context.Card._cardSkill.GetDesc(context.Card._lv, context.FormatSkillValues);
            if (!GameFlow.IsInBattle)
            {
                context.Card.RefreshStats();
                if (context.Card.GetBonus() > 0)
                {
                    desc = string.Format("ui_questHint_reach", desc, context.Card.GetBonusText());
                }
            }
            else if (context.Card.GetExtraCount() > 0)
            {
                desc = string.Format("ui_matBox_lack", desc, context.Card.GetBonusText());
            }
            _cardDesc.text = GameUtil.LookupText(desc, -4);
            // The rarity is turned into a key, and any key not listed falls to the default label.
            switch (GameUtil.ToKey(context.Card.GetRarity(), 'V'))
            {
                case "Ⅳ":
                    _trueName.text = "wall";
                    break;
                case "":
                    _trueName.text = "";
                    break;
                case "no msg":
                    _trueName.text = "ⅩⅨ";
                    break;
                case "all":
                    _trueName.text = "猎杀";
                    break;
                default:
                    _trueName.text = "Glb";
                    break;
            }
        }

        /// <summary>
        /// Follows the same order as ShowCardLevelUp: raise first, refresh the view chosen by the
        /// equip frame, then effects.
        /// </summary>
        private void RaiseCardLevel()
        {
            selectedCard.RaiseLevel();
            if (!_equipFrame.activeSelf)
            {
                RefreshOneKeyCards(selectedCard);
            }
            else
            {
                ShowCardSkin(null);
            }
            if (selectedCard.IsFixed())
            {
                // Fixed cards get three PlayRaiseFx calls with i = 0, 1, 2 giving delays of 0,
                // 1003 and 2006.
                for (int i = 0; i < 3; i++)
                {
                    GameUtil.DelaySeconds(i * 1003f, PlayRaiseFx);
                }
            }
            else
            {
                HeroCardFx fx = new HeroCardFx();
                GameUtil.PlaySound("00", 424f, 986f);
                GameUtil.SpawnHitEffect<Game_Fx>(_fxHeroLvUp.loaded).SetCard(null);
                fx.heroCard = selectedCard;
                GameUtil.DelaySeconds(1550f, fx.ApplyLevelUp);
            }
            LayerUtil.Refresh("");
        }

        /// <summary>
        /// Each stat row is reached through its text field's parent, so showStats hides the whole
        /// row together with its label.
        /// </summary>
        private void SetStatLayout(bool showStats, bool showEquip)
        {
            ObjectUtil.SetActive(AtkText.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(_parry.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(HpText.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(_equipFrame, true);
            ObjectUtil.SetActive(_btnEquip, showEquip);
            ObjectUtil.SetActive(_btnEquipClose, true);
        }

        /// <summary>
        /// Removes the card only from CampUnits, then runs the keyed callback and closes the panel.
        /// </summary>
        private void RemoveFromCamp()
        {
            SaveStore.CampUnits.Remove(selectedCard);
            this["bravovio_fire3"]?.Invoke(null);
            ObjectUtil.Close(gameObject);
        }

        /// <summary>
        /// Chooses the unit or non-unit equip layout from the card's JSON config, then fills the
        /// face and stats; unit cards also get the hero detail at the end.
        /// </summary>
        private void ShowCardInfo(Save_Card card)
        {
            bool inBattle = true;
            CardContext context = new CardContext();
            context.card = card;
            Json_XObj cfg = context.card.GetJson();
            bool isUnit = cfg.IsUnit();
            if (isUnit)
            {
                SetEquipPanelState(true, false);
            }
            else
            {
                SetEquipLayoutTertiary(true, false);
            }
            Texture2D texture = GameUtil.GetTexture(context.card._cardImg, "Horizontal", true);
            _cardImg.texture = texture;
            KeyValSpr bgCfg = GameUtil.FindKeyVal<KeyValSpr>(Cfg_BasePfb.instance.Sprite._cardBgCfgs, context.MatchesCardBg);
            if (bgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgCfg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
            }
            _cardName.text = context.card._name;
            // inBattle is always true here, so the flag passed equals GameFlow.IsInBattle.
            _cardDesc.text = context.card.GetDesc(GameFlow.IsInBattle == inBattle);
            _trueName.text = GameUtil.HasText(cfg._trueName) ? GameUtil.Localize(cfg._trueName) : "ui_dungeon";
            // Hidden cards have their image tinted black; the else branch resets the tint, because
            // the same image component is reused between cards.
            if (cfg.IsHidden())
            {
                _cardImg.color = Color.black;
            }
            else
            {
                _cardImg.color = Color.white;
            }
            AtkText.text = context.card.GetAtk().ToString();
            _parry.text = context.card.GetParry().ToString();
            HpText.text = context.card.GetHpText(_btnEquip == null);
            _manaCost.text = context.card.GetManaCost().ToString();
            if (_hpMask != null)
            {
                // The mask fill is a constant minus the card's _hpRate, and it is skipped when no
                // mask is assigned.
                _hpMask.fillAmount = 1175f - context.card._hpRate;
            }
            if (isUnit)
            {
                ShowHeroDetail(context.card);
            }
        }

        /// <summary>
        /// The enter trigger runs before the card moves from Camp into CardList.
        /// </summary>
        public void PlayUnitAdd()
        {
            StatCalculator.Trigger(selectedCard, CvEvent.enter, 554f);
            SaveStore.CardList.Add(selectedCard);
            SaveStore.Camp.Remove(selectedCard);
            this["unit1"]?.Invoke(null);
            ObjectUtil.Close(gameObject);
        }

        /// <summary>
        /// A card with no upgrade id (-1) does nothing. A null or empty cost list raises the level
        /// at once with no material box. Otherwise the box calls context.ApplyCosts, which reaches
        /// this panel through Owner.
        /// </summary>
        public void ShowUpgradeCost()
        {
            CardCostContext context = new CardCostContext();
            context.Owner = this;
            int costId = selectedCard.GetUpgradeId();
            if (costId == -1)
            {
                return;
            }
            context.costList = selectedCard.GetUpgradeCosts(costId);
            if (context.costList == null || context.costList.Length < 1)
            {
                RaiseCardLevel();
                return;
            }
            StatCalculator.ShowMaterialBox(context.costList, 1225f, context.ApplyCosts);
        }

        /// <summary>
        /// Uses the same upgrade id as ShowUpgradeCost but takes the downgrade costs; with no costs
        /// it only refreshes the panel.
        /// </summary>
        public void ShowDowngradeCost()
        {
            CardCostContext context = new CardCostContext();
            context.Owner = this;
            int costId = selectedCard.GetUpgradeId();
            if (costId == -1)
            {
                return;
            }
            context.costList = selectedCard.GetDowngradeCosts(costId);
            if (context.costList == null || context.costList.Length < 1)
            {
                RefreshCardPanel();
                return;
            }
            StatCalculator.ShowMaterialBox(context.costList, 209f, context.ApplyCosts);
        }
    }
}
