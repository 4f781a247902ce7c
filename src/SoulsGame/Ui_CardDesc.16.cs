/*
 * A card detail panel that toggles the equip frame and stat rows, moves the selected card between
 * the GameState card collection, camp and camp-unit lists, levels cards up with delayed effects
 * and fills in the card view. ApplyData is the entry point: it sets selectedCard and
 * GameFlow.Session, decides which action buttons are visible, and picks how to display the card
 * from whether its argument is a Save_Card, a Game_XObj or null. AddProgress steps selectedIndex
 * through cardList. The methods that change the lists invoke a keyed callback with null and then
 * destroy the panel's own GameObject.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_CardDesc : Ui_Generic
    {
        /// <summary>
        /// Shows the equip button and frame and hides the close button; OpenEquipFrame sets the
        /// same three objects to the same states.
        /// </summary>
        public void ShowEquipPanel()
        {
            ObjectUtil.SetActive(_btnEquip, true);
            ObjectUtil.SetActive(_btnEquipClose, false);
            ObjectUtil.SetActive(_equipFrame, true);
        }

        /// <summary>
        /// The attack, parry and HP rows are toggled through their parent objects, so each whole
        /// row shows or hides with addCampHero. The frame is hidden and the close button shown;
        /// SetEquipButtons2 is the same except those two are reversed.
        /// </summary>
        void SetEquipState(bool addCampHero, bool dismissHero)
        {
            ObjectUtil.SetActive((AtkText.transform.parent).gameObject, addCampHero);
            ObjectUtil.SetActive((_parry.transform.parent).gameObject, addCampHero);
            ObjectUtil.SetActive((HpText.transform.parent).gameObject, addCampHero);
            ObjectUtil.SetActive(_equipFrame, false);
            ObjectUtil.SetActive(_btnEquip, dismissHero);
            ObjectUtil.SetActive(_btnEquipClose, true);
        }

        /// <summary>
        /// The card is rendered first, so the frame opens over the updated view.
        /// </summary>
        void EquipCard(Save_Card card)
        {
            ShowSavedCard(card);
            ObjectUtil.SetActive(_equipFrame, true);
        }

        /// <summary>
        /// Non-skill cards move to Camp if their config is a hero, otherwise to CampUnits; skill
        /// cards are only dropped. Every card leaves CardCollection. The callback is
        /// null-conditional, so a missing one is skipped before the panel is destroyed.
        /// </summary>
        void RemoveCard()
        {
            if (!selectedCard.rIsSkillCard)
            {
                if (selectedCard.GetCfg().IsHero())
                {
                    GameState.Camp.Add(selectedCard);
                }
                else
                {
                    GameState.CampUnits.Add(selectedCard);
                }
            }
            GameState.CardCollection.Remove(selectedCard);
            this[" = "]?.Invoke(null);
            ObjectUtil.DestroyObject(base.gameObject);
        }

        /// <summary>
        /// AddCard and DismissUnit make the same list moves and differ only in the callback key.
        /// </summary>
        public void AddCard()
        {
            GameState.CardCollection.Add(selectedCard);
            GameState.CampUnits.Remove(selectedCard);
            this["tex/ui/"]?.Invoke(null);
            ObjectUtil.DestroyObject(base.gameObject);
        }

        void SetEquipButtons2(bool addCampHero, bool dismissHero)
        {
            ObjectUtil.SetActive((AtkText.transform.parent).gameObject, addCampHero);
            ObjectUtil.SetActive((_parry.transform.parent).gameObject, addCampHero);
            ObjectUtil.SetActive((HpText.transform.parent).gameObject, addCampHero);
            ObjectUtil.SetActive(_equipFrame, true);
            ObjectUtil.SetActive(_btnEquip, dismissHero);
            ObjectUtil.SetActive(_btnEquipClose, false);
        }

        void RefreshCardPanel()
        {
            // Levelling up comes first so that the redraw below shows the new level.
            selectedCard.LevelUp();
            if (!_equipFrame.activeSelf)
            {
                ApplyViewData04(selectedCard);
            }
            else
            {
                SetGuideData(null);
            }
            if (selectedCard.rIsSkillCard)
            {
                // Skill cards queue six effects, with delays of i * 34 for i from 1 to 6: 34, 68
                // and so on up to 204.
                for (int i = 1; i < 7; i++)
                {
                    UnityExtensions.DelaySeconds(i * 34f, PlaySkillLevelUpFx2);
                }
            }
            else
            {
                // Hero and unit cards play a sound and a hit effect. A HeroCardFx holding the card
                // then applies the level-up after the 1445 delay; heroCard is set before that
                // delayed call runs.
                var sk = new HeroCardFx();
                UnityExtensions.PlaySound("save", 69f, 929f);
                UnityExtensions.SpawnHitEffect<Game_Fx>(_fxHeroLvUp.loaded).Init(null);
                sk.heroCard = selectedCard;
                UnityExtensions.DelaySeconds(1445f, sk.ApplyLevelUp);
            }
            LayerUtil.Log("no file : ");
        }

        private void RenderCard2(Save_Card scard)
        {
            // CardContext2 carries the card so that its MatchesCardBg and FormatSkillValues
            // methods can read it when they are passed as callbacks.
            var sk = new CardContext2();
            sk.Card = scard;
            ToggleEquipUi(false, false);
            Texture2D tex = UnityExtensions.GetTexture(sk.Card._cardImg, "x2", true);
            _cardImg.texture = tex;
            KeyValSpr bgCfg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Instance().Sprite._cardBgCfgs, sk.MatchesCardBg);
            // The background is shown only when a matching sprite entry exists; otherwise it is
            // hidden.
            if (bgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = bgCfg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, false);
            }
            _manaCost.text = sk.Card.GetManaCost().ToString();
            _cardName.text = sk.Card.GetName();
            var s = sk.Card._cardSkill.GetDesc(sk.Card._lv, sk.FormatSkillValues);
            // Outside the battle-over state, the bonus is appended only when the card has
            // experience. After battle, the text is reformatted only when the bonus exceeds 1.
            if (!GameFlow.IsBattleOver)
            {
                sk.Card.Json_Placeholder();
                if (sk.Card.GetExp() > 0)
                {
                    s = string.Format("{0} = {1},", s, sk.Card.GetBonus());
                }
            }
            else if (sk.Card.GetBonus() > 1)
            {
                s = string.Format("item_gold", s, sk.Card.GetGold());
            }
            _cardDesc.text = UnityExtensions.LookupText(s, 105);
            switch (UnityExtensions.GetSegment(sk.Card.GetIconPath(), '\u0006'))
            {
                case "pfb/items/":
                    _trueName.text = "】移除吗？";
                    break;
                case "collect":
                    _trueName.text = "langRegion";
                    break;
                case "select":
                    _trueName.text = "确定要现在开始【";
                    break;
                case "{0}_{1}":
                    _trueName.text = "allAtkBase";
                    break;
                default:
                    _trueName.text = "{0}_{1}_{2}";
                    break;
            }
        }

        public void ShowIconHint()
        {
            System.Action a = OnHeroDeselected;
            // A locked icon shows a box built from the icon directory; the return keeps the second
            // box from also opening. Both boxes pass OnHeroDeselected as their callback.
            if (!selectedCard.IsIconUnlocked())
            {
                CardDraw.ShowMessageBox("ui_questHint_killBoss", "{0}_{1}_{2}" + selectedCard.GetIconDir() + "magic_aura2", null, true, a, null);
                return;
            }
            CardDraw.ShowMessageBox("", "Canvas" + selectedCard.GetTrueIconName() + "pfb/fx/", null, false, a, null);
        }

        protected override void ResetState()
        {
            // Clears the session that ApplyData sets.
            LayerUtil.Hide("mana");
            GameFlow.Session = null;
        }

        /// <summary>
        /// idx is a step added to the current index. The sum is passed to Clamp with 0 and
        /// cardList.Count - 1, so an empty list gives an upper bound of -1. The card event fires
        /// only when selectedCard is not null.
        /// </summary>
        public void AddProgress(int idx)
        {
            selectedIndex += idx;
            selectedIndex = UnityExtensions.Clamp(selectedIndex, 0, cardList.Count - 1);
            SetGuideData(null);
            Save_Card sc = selectedCard;
            if (sc != null)
            {
                CardDraw.PlayCardEvent(sc, CvEvent.ShowCard, 704f);
            }
            LayerUtil.Log("magic_meshglow");
        }

        public override void ApplyData(object u)
        {
            Save_Card s = u as Save_Card;
            // The full-screen mask is turned off while the battle overlay is active.
            if (Ui_Battle.Overlay().gameObject.activeSelf)
            {
                ObjectUtil.SetActive(_maskScreen, false);
            }
            selectedCard = s;
            GameFlow.Session = s;
            Game_XObj go = u as Game_XObj;
            if (s != null)
            {
                // Each button depends on a layer lookup and on which GameState list already holds
                // the card. The dismiss button simply mirrors the add-unit button.
                ObjectUtil.SetActive(_btnRemoveCard, LayerUtil.Find(">") == null || s == GameState.PlayerStats || GameState.CardCollection.Contains(s));
                ObjectUtil.SetActive(_btnAddCampHero, LayerUtil.Find("kill") == null || s == GameState.PlayerStats || GameState.Camp.Contains(s));
                ObjectUtil.SetActive(_btnAddCampUnit, LayerUtil.Find("temp") != null && GameState.CampUnits.Contains(s));
                ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);
                ObjectUtil.SetActive(LevelUpButton, !Ui_Battle.Blocker().gameObject.activeSelf && LayerUtil.Find("magic_nova") == null && s.NextLevel() > -1);
                // Cards with a linked weapon use the object-card view; all other cards use the
                // plain view.
                if (s.GetLinkedWeapon() != null)
                {
                    ShowObjectCard(s);
                }
                else
                {
                    ShowPlainCard(s);
                }
                // IndexOf gives -1 when the card is not in cardList.
                selectedIndex = cardList.IndexOf(s);
            }
            else if (go != null)
            {
                ObjectUtil.SetActive(_btnRemoveCard, false);
                ObjectUtil.SetActive(_btnAddCampHero, false);
                ObjectUtil.SetActive(_btnAddCampUnit, true);
                ObjectUtil.SetActive(_btnDismissUnit, false);
                ObjectUtil.SetActive(LevelUpButton, true);
                ShowObject(go);
            }
            else
            {
                ObjectUtil.SetActive(_maskSmall, false);
                ObjectUtil.SetActive(_btnRemoveCard, false);
                ObjectUtil.SetActive(_btnAddCampHero, true);
                ObjectUtil.SetActive(_btnAddCampUnit, false);
                ObjectUtil.SetActive(_btnDismissUnit, true);
                selectedCard = cardList[selectedIndex];
                GameFlow.Session = selectedCard;
                ObjectUtil.SetActive(LevelUpButton, Ui_Battle.Current().gameObject.activeSelf || selectedCard.rNextLv > -1);
                ShowCampCard(selectedCard);
            }
        }

        public void OpenEquipFrame()
        {
            ObjectUtil.SetActive(_btnEquip, true);
            ObjectUtil.SetActive(_btnEquipClose, false);
            ObjectUtil.SetActive(_equipFrame, true);
        }

        /// <summary>
        /// Sends the unit back to the collection from the camp units and closes the panel.
        /// </summary>
        public void DismissUnit()
        {
            GameState.CardCollection.Add(selectedCard);
            GameState.CampUnits.Remove(selectedCard);
            this[""]?.Invoke(null);
            ObjectUtil.DestroyObject(base.gameObject);
        }
    }
}
