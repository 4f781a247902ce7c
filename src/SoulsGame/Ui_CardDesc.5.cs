/*
 * Drives a card detail panel. It fills the view for unit, hero and skill cards, shows or hides
 * action buttons based on the card and on which layers are open, and moves the selection through a
 * sorted card list. It also moves the chosen card between the collection, the camp and the camp
 * units, and plays level-up effects. SetData and SetCard store the incoming card in selectedCard
 * and GameFlow.Session, pick the buttons and then hand off to a display method. Confirmation
 * dialogs go through CardDraw.ShowMessageBox with a callback that performs the action. The removal
 * methods edit GameState lists, invoke a callback fetched through the indexer if one is present,
 * and then release the panel's game object.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using JsonFx.Json;
using CommonCode;

namespace SoulsGame
{
    public partial class Ui_CardDesc : Ui_Generic
    {

        /// <summary>
        /// Loads a component config and clears GameFlow.Session, undoing the session value that
        /// SetData and SetCard assign.
        /// </summary>
        protected override void KillTweens()
        {
            LayerUtil.LoadComponentCfg("ui_itemDesc");
            GameFlow.Session = null;
        }

        private void attLvUpFx()
        {
            // Returns early when the component compares equal to null, so no effect or sound is
            // spawned for a panel that is already gone.
            if (null == this)
            {
                return;
            }
            // Spawns the skill level-up effect from its loaded asset, initialises it, then scales
            // it and shifts it to the right of its spawn position.
            Game_Fx fxComp = UnityExtensions.SpawnHitEffect<Game_Fx>(this._fxSkillLvUp.loaded);
            fxComp.Init(null);
            fxComp.transform.localScale *= 667f;
            fxComp.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(355f)) * 1327f;
            // The sound comes from the card-forge entry of the sound config; LoadOrDefault is
            // given null as its fallback.
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetSoundCfg().Sound._cardForge, null).rResName, 811f, 791f);
        }

        /// <summary>
        /// Fills the panel for a non-skill card. The hero flag read from the card's object config
        /// chooses between the hero and unit layouts and later decides whether equipment slots are
        /// filled.
        /// </summary>
        private void ShowUnitCard(Save_Card cardEl)
        {
            bool expected = true;
            // The context object carries the card so that its MatchesCardBg method can be passed
            // to FindKeyVal as a Func delegate.
            Ui_CardDesc.CardContext context = new Ui_CardDesc.CardContext();
            context.card = cardEl;
            Json_XObj card_xObj = context.card.rGetObjCfg();
            bool rTagMatchHero = card_xObj.rTagMatchHero;
            if (rTagMatchHero)
            {
                this.setHeroDesc(false, true);
            }
            else
            {
                this.setUnitDesc(false, true);
            }
            Texture2D texture = UnityExtensions.GetTexture(context.card._cardImg, "wave", true);
            this._cardImg.texture = texture;
            KeyValSpr bg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetSpriteCfg().Sprite._cardBgCfgs, new Func<KeyValSpr, bool>(context.MatchesCardBg));
            // When no background entry is returned, the background object is hidden so that a
            // sprite from a previously shown card does not stay visible.
            if (null != bg)
            {
                ObjectUtil.SetActive(this._cardBg.gameObject, true);
                this._cardBg.sprite = bg._val;
            }
            else
            {
                ObjectUtil.SetActive(this._cardBg.gameObject, false);
            }
            this._cardName.text = context.card._name;
            // Because expected is always true, this passes exactly GameFlow.IsInBattle to rVal.
            this._cardDesc.text = context.card.rVal(GameFlow.IsInBattle == expected);
            // An empty true name falls back to a fixed string instead of localizing an empty key.
            this._trueName.text = (UnityExtensions.HasText(card_xObj._trueName) ? UnityExtensions.Localize(card_xObj._trueName) : "roomBorder");
            // Both branches set the tint explicitly, because the panel is reused and would
            // otherwise keep the previous card's color.
            if (card_xObj.rIsBlack())
            {
                this._cardImg.color = Color.black;
            }
            else
            {
                this._cardImg.color = Color.white;
            }
            this.AtkText.text = context.card.GetAtk().ToString();
            this._parry.text = context.card.GetParry().ToString();
            // rHpStr receives whether the equip button reference is null.
            this.HpText.text = context.card.rHpStr((null == _btnEquip));
            this._manaCost.text = context.card.GetManaCost().ToString();
            // The HP mask is optional; when present, its fill is the constant minus the card's
            // _hpRate.
            if (null != this._hpMask)
            {
                this._hpMask.fillAmount = 803f - context.card._hpRate;
            }
            if (rTagMatchHero)
            {
                this.PopulateEquipSlots(context.card);
            }
        }

        /// <summary>
        /// Fills the panel for a skill card. The description starts from the skill name formatted
        /// through the context's FormatSkillValues, gains an extra part that depends on whether a
        /// battle is running, and is then looked up as text.
        /// </summary>
        private void ShowSkillCard2(Save_Card cardEl)
        {
            Ui_CardDesc.CardContext2 context = new Ui_CardDesc.CardContext2();
            context.Card = cardEl;
            this.setSkillDesc(true, true);
            Texture2D texture = UnityExtensions.GetTexture(context.Card._cardImg, "tex/items/", false);
            this._cardImg.texture = texture;
            KeyValSpr keyValSpr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetBgCfg().Sprite._cardBgCfgs, new Func<KeyValSpr, bool>(context.MatchesCardBg));
            if (null != keyValSpr)
            {
                ObjectUtil.SetActive(this._cardBg.gameObject, true);
                this._cardBg.sprite = keyValSpr._val;
            }
            else
            {
                ObjectUtil.SetActive(this._cardBg.gameObject, false);
            }
            this._manaCost.text = context.Card.rColorMana().ToString();
            this._cardName.text = context.Card.rColorNameWhite();
            string desc = context.Card._cardSkill.rSkillName(context.Card._lv, new Func<string[], string[][], object[]>(context.FormatSkillValues));
            if (!GameFlow.IsInBattle)
            {
                // The presence data is recalculated before rRemoveValBaseOnIncome is read, so the
                // value tested and the value formatted both reflect the current state.
                context.Card.reCalPres();
                if (context.Card.rRemoveValBaseOnIncome() > 0)
                {
                    desc = string.Format("btnRemove", desc, context.Card.rRemoveValBaseOnIncome());
                }
            }
            else
            {
                // Only a level difference of 2 or more adds the worth value; a difference of 0 or
                // 1 leaves the description unchanged.
                if (context.Card.rLvDiff() > 1)
                {
                    desc = string.Format("】移除吗？", desc, context.Card.rLvWorthy());
                }
            }
            this._cardDesc.text = UnityExtensions.LookupText(desc, -5);
            // The tag is taken from rPic using '\b' as the separator. Every case sets the
            // true-name text and returns, and tags not listed fall through to the default.
            switch (UnityExtensions.GetTag(context.Card.rPic(), '\b'))
            {
                case "rand":
                    this._trueName.text = "";
                    return;
                case "":
                    this._trueName.text = "crushAble";
                    return;
                case "_quest":
                    this._trueName.text = "pfb/gridMisc/";
                    return;
                case "Got card":
                    this._trueName.text = "";
                    return;
                default:
                    this._trueName.text = "dungeon";
                    return;
            }
        }

        /// <summary>
        /// Follows the same steps as attLvUpFx, but it returns the effect to idle instead of
        /// initialising it and reads the sound from the fx sound config.
        /// </summary>
        private void onHeroAttLvUp()
        {
            if (null == this)
            {
                return;
            }
            Game_Fx fxComp = UnityExtensions.SpawnHitEffect<Game_Fx>(this._fxSkillLvUp.loaded);
            fxComp.goBackToIdle(null);
            fxComp.transform.localScale *= 1646f;
            fxComp.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1603f)) * 392f;
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetFxSoundCfg().Sound._cardForge, null).rResName, 721f, 962f);
        }

        /// <summary>
        /// Asks for confirmation before SendToSupply runs. Non-skill cards show their category,
        /// skill cards show their colored name, and the fourth ShowMessageBox argument differs
        /// between the two cases.
        /// </summary>
        public void ShowTooltip()
        {
            Action fun = new Action(this.SendToSupply);
            if (!this.selectedCard.rIsSkillCard)
            {
                CardDraw.ShowMessageBox("tex/skills/", "" + this.selectedCard.rCat() + "roomBorder", null, true, fun, null);
                return;
            }
            CardDraw.ShowMessageBox("product", string.Concat(new string[]
    {
        ",",
        this.selectedCard.rColorNameWhite(),
        ""
    }), null, false, fun, null);
        }

        /// <summary>
        /// Thin entry point that forwards to ApplyUpgrade, for example from a button binding.
        /// </summary>
        public void ConfirmUpgrade()
        {
            this.ApplyUpgrade();
        }

        /// <summary>
        /// Opens a dialog whose confirm callback is OnHeroDeselected. Locked cards show the upgrade
        /// cost and unlocked cards show the level-up cost.
        /// </summary>
        public void moreUtil()
        {
            Action fun = new Action(this.OnHeroDeselected);
            if (!this.selectedCard.rIsUnlocked())
            {
                CardDraw.ShowMessageBox("{0}{1}", "野外充满不确定的危险，确定要离开城镇进行探索吗？" + this.selectedCard.rUpgradeCostStr() + "惊醒", null, false, fun, null);
                return;
            }
            CardDraw.ShowMessageBox("tex/items/", "{0}{1}{2}{3}" + this.selectedCard.rLvUpCostStr() + "★", null, true, fun, null);
        }

        /// <summary>
        /// Levels up the selected card first, so the refresh that follows shows the new level. If
        /// the equip frame is hidden, the card is re-initialised; otherwise the guide data is
        /// cleared.
        /// </summary>
        private void ShowEquipPanel2()
        {
            this.selectedCard.rLvUp();
            if (!this._equipFrame.activeSelf)
            {
                this.init(this.selectedCard);
            }
            else
            {
                this.SetGuideData(null);
            }
            if (this.selectedCard.rIsSkillCard)
            {
                // Runs for i equal to 1 and 2, scheduling two PlaySkillLvUpFx calls at delays of
                // 1314 and 2628, which is why that method guards against a destroyed panel.
                for (int i = 1; i < 3; i++)
                {
                    UnityExtensions.DelaySeconds(i * 1314f, new Action(this.PlaySkillLvUpFx));
                }
            }
            else
            {
                // The HeroCardFx instance holds the card as it is now, so the delayed ApplyLevelUp
                // acts on this card even if the selection changes before the delay ends.
                Ui_CardDesc.HeroCardFx heroFx = new Ui_CardDesc.HeroCardFx();
                UnityExtensions.PlaySound("_", 129f, 1478f);
                UnityExtensions.SpawnHitEffect<Game_Fx>(this._fxHeroLvUp.loaded).Play(null);
                heroFx.heroCard = this.selectedCard;
                UnityExtensions.DelaySeconds(1879f, new Action(heroFx.ApplyLevelUp));
            }
            LayerUtil.SendEvent("{0} -{1}%");
        }

        /// <summary>
        /// Handles three kinds of input. A Save_Card drives the buttons and display from the card
        /// itself, a Game_XObj shows an object view, and anything else, including null, falls back
        /// to cardList[selectedIndex], which OnRefresh must already have filled.
        /// </summary>
        public override void SetData(object userData)
        {
            Save_Card card_Save = userData as Save_Card;
            // When the battle panel is active, the full-screen mask stays hidden.
            if (Ui_Battle.GetInstance().gameObject.activeSelf)
            {
                ObjectUtil.SetActive(this._maskScreen, false);
            }
            this.selectedCard = card_Save;
            GameFlow.Session = card_Save;
            Game_XObj game_XObj = userData as Game_XObj;
            if (null != card_Save)
            {
                // The remove button shows when the named layer is absent, when the card is the
                // player's own card by reference, or when the card is in the collection.
                ObjectUtil.SetActive(this._btnRemoveCard, (LayerUtil.FindLayer("kill") == null || (object)card_Save == (object)GameState.PlayerStats || GameState.CardCollection.Contains(card_Save)));
                ObjectUtil.SetActive(this._btnAddCampHero, (LayerUtil.FindLayer("goldKey") != null && (object)card_Save != (object)GameState.PlayerStats && GameState.Camp.Contains(card_Save)));
                ObjectUtil.SetActive(this._btnAddCampUnit, (LayerUtil.FindLayer("靠") != null && GameState.CampUnits.Contains(card_Save)));
                // Mirrors the add-camp-unit button, so it must run after that button's state is
                // set.
                ObjectUtil.SetActive(this._btnDismissUnit, this._btnAddCampUnit.activeSelf);
                // A remaining level-up count of 0 still passes the greater-than -1 test and shows
                // the button.
                ObjectUtil.SetActive(this.LevelUpButton, Ui_Battle.clientInst.gameObject.activeSelf || (LayerUtil.FindLayer("any") != null) || (card_Save.rLeftLvUpCount() > -1));
                if (card_Save.rToRelateRndBoss() != null)
                {
                    this.ShowObjectCard(card_Save);
                }
                else
                {
                    this.ShowCard(card_Save);
                }
                // IndexOf yields -1 when the card is not in cardList.
                this.selectedIndex = this.cardList.IndexOf(card_Save);
                return;
            }
            if (null != game_XObj)
            {
                ObjectUtil.SetActive(this._btnRemoveCard, true);
                ObjectUtil.SetActive(this._btnAddCampHero, false);
                ObjectUtil.SetActive(this._btnAddCampUnit, true);
                ObjectUtil.SetActive(this._btnDismissUnit, true);
                ObjectUtil.SetActive(this.LevelUpButton, true);
                this.RefreshHeroCard(game_XObj);
                return;
            }
            ObjectUtil.SetActive(this._maskSmall, true);
            ObjectUtil.SetActive(this._btnRemoveCard, false);
            ObjectUtil.SetActive(this._btnAddCampHero, true);
            ObjectUtil.SetActive(this._btnAddCampUnit, true);
            ObjectUtil.SetActive(this._btnDismissUnit, false);
            this.selectedCard = this.cardList[this.selectedIndex];
            GameFlow.Session = this.selectedCard;
            ObjectUtil.SetActive(this.LevelUpButton, Ui_Battle.GetClient().gameObject.activeSelf || this.selectedCard.rLeftLvUpCount() > -1);
            this.ShowCardSkin(this.selectedCard);
        }
        /// <summary>
        /// Moves the selection by val and bounds it to cardList's indices; with an empty list, the
        /// upper bound passed is -1.
        /// </summary>
        public void MoveIndex(int val)
        {
            selectedIndex += val;
            // The range passed starts at 0, so index 0 is inside it.
            selectedIndex = UnityExtensions.resetNumInRang(selectedIndex, 0, cardList.Count - 1);
            this.ShowCardSkin(null);
            Save_Card card = this.selectedCard;
            // Stats are recalculated only when a card is currently selected.
            if (card != null)
            {
                CardDraw.RecalcStats(card, CvEvent.Refresh, 1506f);
            }
            LayerUtil.SendEvent("any");
        }

        /// <summary>
        /// Asks for confirmation before DismissSelectedCard runs. Unlocked cards are shown by name
        /// and locked cards by description.
        /// </summary>
        public void OnCardClicked()
        {
            Action a = DismissSelectedCard;
            if (!selectedCard.IsLocked())
            {
                CardDraw.ShowMessageBox("kill", "spaceTimeShard" + selectedCard.GetName() + "bravovio_magic3", null, false, a, null);
                return;
            }
            CardDraw.ShowMessageBox("_", "onDragEnd" + selectedCard.GetDescription() + ">", null, false, a, null);
        }

        /// <summary>
        /// Same stepping as MoveIndex, with val replaced by step. It then plays the level-up
        /// animation on the selected card, if one exists, and shows a toast instead of sending an
        /// event.
        /// </summary>
        public void ShiftSelection(int step)
        {
            selectedIndex += step;
            selectedIndex = UnityExtensions.Clamp(selectedIndex, 0, cardList.Count - 1);
            ShowBlockState(null);
            var card = selectedCard;
            if (card != null)
            {
                CardDraw.PlayCardAnimation(card, ActorAnimation.levelUp, 1342f);
            }
            LayerUtil.ShowToast("★护卫目标到达房间出口（完成）");
        }

        /// <summary>
        /// Removes the card from the camp units, invokes the callback stored under the given key if
        /// there is one, then releases the panel.
        /// </summary>
        private void RemoveCardFromList()
        {
            GameState.CampUnits.Remove(selectedCard);
            this["tex/items/"]?.Invoke(null);
            ObjectUtil.Release(base.gameObject);
        }

        /// <summary>
        /// 放回列表
        /// </summary>
        public void ReturnToCollection()
        {
            // The card is added to the collection before it is removed from the camp units, so it
            // is never absent from both lists.
            GameState.CardCollection.Add(selectedCard);
            GameState.CampUnits.Remove(selectedCard);
            this[" / "]?.Invoke(null);
            ObjectUtil.Release(base.gameObject);
        }

        public void OnDeckReload()
        {
            ReloadDeck();
        }

        /// <summary>
        /// Same steps as RemoveCardFromList, but the callback is looked up under a different key.
        /// </summary>
        private void RemoveFromCamp()
        {
            GameState.CampUnits.Remove(selectedCard);
            this["_"]?.Invoke(null);
            ObjectUtil.Release(base.gameObject);
        }

        /// <summary>
        /// Shows or hides the parent objects of the attack, parry and HP texts. It always hides the
        /// equip frame and always shows the close button.
        /// </summary>
        private void SetEquipPanelState(bool showStats, bool showEquipButton)
        {
            ObjectUtil.SetActive(AtkText.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(_parry.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(HpText.transform.parent.gameObject, showStats);
            ObjectUtil.SetActive(_equipFrame, false);
            ObjectUtil.SetActive(_btnEquip, showEquipButton);//是否显示
            ObjectUtil.SetActive(_btnEquipClose, true);
        }

        /// <summary>
        /// Opens the equip panel for the selected card when the frame is hidden; otherwise it calls
        /// ApplyChestData with null.
        /// </summary>
        public override void ToggleEquip()
        {
            if (!_equipFrame.activeSelf)
            {
                OpenEquipPanel(selectedCard);
                return;
            }
            ApplyChestData(null);
        }

        public void OnEquipPressed()
        {
            CloseEquipPanel();
        }

        /// <summary>
        /// Rebuilds the list used for selection. For example, if the filtered and sorted cards are
        /// [A, B, C], the player's card is inserted at index 1, giving [A, Player, B, C].
        /// </summary>
        protected override void OnRefresh()
        {
            cardList = GameState.CardCollection.FindAll(IsHeroCandidate);
            cardList.Sort(Save_Card.Compare);
            cardList.Insert(1, GameState.PlayerStats);
        }

        /// <summary>
        /// Follows the same three-way input handling as SetData, with different button rules. A
        /// Game_XObj hides every action button, and the fallback shows the remove and dismiss
        /// buttons.
        /// </summary>
        public override void SetCard(object obj)
        {
            var data = obj as Save_Card;
            if (Ui_Battle.GetCurrent().gameObject.activeSelf)
            {
                ObjectUtil.SetActive(_maskScreen, false);
            }
            selectedCard = data;
            GameFlow.Session = data;
            var svrGc = obj as Game_XObj;
            if (data != null)
            {
                ObjectUtil.SetActive(_btnRemoveCard, LayerUtil.FindUi("你需要等待某些技能卡结束") == null || data == GameState.PlayerStats || GameState.CardCollection.Contains(data));
                ObjectUtil.SetActive(_btnAddCampHero, LayerUtil.FindUi("hintFrame") != null && data != GameState.PlayerStats && GameState.Camp.Contains(data));
                ObjectUtil.SetActive(_btnAddCampUnit, LayerUtil.FindUi("wave") != null && GameState.CampUnits.Contains(data));
                ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);
                // The level-up button appears only outside battle, only while the named UI is
                // absent, and only when GetNextLevel is above -1.
                ObjectUtil.SetActive(LevelUpButton, !Ui_Battle.GetActive().gameObject.activeSelf && LayerUtil.FindUi("isGlbVal game:main < 3") == null && data.GetNextLevel() > -1);
                // Cards with an object config are drawn as cards; all others get the plain card
                // view.
                if (data.GetObjCfg() != null)
                {
                    DrawCard(data);
                }
                else
                {
                    FillCardView(data);
                }
                selectedIndex = cardList.IndexOf(data);
                return;
            }
            if (svrGc != null)
            {
                ObjectUtil.SetActive(_btnRemoveCard, false);
                ObjectUtil.SetActive(_btnAddCampHero, false);
                ObjectUtil.SetActive(_btnAddCampUnit, false);
                ObjectUtil.SetActive(_btnDismissUnit, false);
                ObjectUtil.SetActive(LevelUpButton, false);
                ShowObjInfo(svrGc);
                return;
            }
            ObjectUtil.SetActive(_maskSmall, true);
            ObjectUtil.SetActive(_btnRemoveCard, true);
            ObjectUtil.SetActive(_btnAddCampHero, false);
            ObjectUtil.SetActive(_btnAddCampUnit, false);
            ObjectUtil.SetActive(_btnDismissUnit, true);
            selectedCard = cardList[selectedIndex];
            GameFlow.Session = selectedCard;
            ObjectUtil.SetActive(LevelUpButton, Ui_Battle.GetInstance().gameObject.activeSelf || selectedCard.GetNextLevel() > -1);
            ShowCardInfo(selectedCard);
        }

        /// <summary>
        /// Plays the enter animation, then moves the card from the camp into the collection before
        /// invoking the keyed callback and releasing the panel.
        /// </summary>
        public void OnTargetSelected()
        {
            CardDraw.PlayCardAnimation(selectedCard, ActorAnimation.enter, 282f);
            GameState.CardCollection.Add(selectedCard);
            GameState.Camp.Remove(selectedCard);
            this["target"]?.Invoke(null);
            ObjectUtil.Release(base.gameObject);
        }

        public void OnDeckRefresh()
        {
            Close();
        }

        /// <summary>
        /// Same effect steps as attLvUpFx, but it plays the effect and reads the sound from
        /// Cfg_BasePfb.Get().
        /// </summary>
        private void PlaySkillLevelUpEffect()
        {
            if (this == null)
            {
                return;
            }
            Game_Fx fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fx.Play(null);
            fx.transform.localScale *= 391f;
            fx.transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(325f)) * 283f;
            UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Get().Sound._cardForge, null).rResName, 825f, 359f);
        }

        /// <summary>
        /// Shows the equip and close buttons and hides the equip frame.
        /// </summary>
        public void ShowEquipButtons()
        {
            ObjectUtil.SetActive(_btnEquip, true);
            ObjectUtil.SetActive(_btnEquipClose, true);
            ObjectUtil.SetActive(_equipFrame, false);
        }
    }
}
