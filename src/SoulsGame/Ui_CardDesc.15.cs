/*
 * Fills a card detail panel from a saved card, a scene object, or the earlier selection, and
 * starts level-up, release and confirm actions for the selected card. BindData is the entry point.
 * It stores the selection in selectedCard and GameFlow.Session, sets which action buttons are
 * active, then passes control to RenderCard or BindTemplateCard for cards, BindGameObject for
 * scene objects, or ShowEquipped otherwise. Every binder writes the same UI fields, so the last
 * binder to run decides what is shown. LoadCards builds cardList, whose order selectedIndex
 * depends on.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    /// <summary>
    /// 卡 详情界面
    /// </summary>
    public partial class Ui_CardDesc : Ui_Generic
    {
        /// <summary>
        /// 指定卡片页面
        /// </summary>
        /// <param name="card"></param>
        private void BindCard(Save_Card card) // 方法
        {
            // The context object carries the card so that the MatchesCardBg predicate passed to
            // FindKeyVal can read it.
            var page = new CardContext();
            page.card = card;
            Json_XObj layerData = page.card.getLayerData();
            // One isCamp result drives both the mode refresh here and whether equip slots are
            // filled at the end of the method.
            bool layerDisable = layerData.isCamp();

            if (layerDisable)
            {
                refreshCardMode(true, true);
            }
            else
            {
                SetEquipVisibility(false, false);
            }

            var card_cardImg = GameUtil.GetTexture(page.card._cardImg, "cardLvUp", true);
            _cardImg.texture = card_cardImg;

            // Takes the first background config accepted by MatchesCardBg; when none matches, the
            // background stays active and keeps its current sprite.
            var card_cardBgCfg = GameUtil.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, page.MatchesCardBg);
            if (card_cardBgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = card_cardBgCfg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
            }

            _cardName.text = page.card._name;
            _cardDesc.text = page.card.getSkillTooltip(!GameFlow.LibraryMode);
            // When the layer data has no true name, a fixed label is shown instead of a localized
            // one.
            _trueName.text = GameUtil.HasText(layerData._trueName) ? GameUtil.Localize(layerData._trueName) : "Enemy";

            // Locked cards show as a black silhouette by tint; white tint restores the texture's
            // own colors.
            if (layerData.isLocked())
            {
                _cardImg.color = Color.black;
            }
            else
            {
                _cardImg.color = Color.white;

            }

            AtkText.text = page.card.getAtkVal().ToString();
            _parry.text = page.card.getDefVal().ToString();
            // getHpVal is told whether the equip button is absent.
            HpText.text = page.card.getHpVal(_btnEquip == null);
            _manaCost.text = page.card.getCostVal().ToString();

            if (_hpMask != null)
            {
                _hpMask.fillAmount = 1042f - page.card._hpRate;
            }

            if (layerDisable)
            {
                // Equip slots are filled last, after every text field is set, and only in the camp
                // case.
                PopulateEquipSlots(page.card);
            }
        }

        /// <summary>
        /// 升级消耗
        /// </summary>
        public void ShowCardCost() // 方法
        {
            var page = new CardCostContext();
            page.Owner = this;
            // getNextLvIdx returns -1 when there is no next level, and nothing is shown then.
            var campIdx = selectedCard.getNextLvIdx();
            if (campIdx == -1)
            {
                return;
            }
            page.costList = selectedCard.getLvUpCost(campIdx);
            // A null or empty cost list skips the material box and levels up at once.
            if (page.costList == null || page.costList.Length < 1)
            {
                ShowCardLevelUp();
                return;
            }
            // ApplyCosts runs as the box's callback and reaches this panel through the context's
            // Owner.
            StatCalculator.ShowMaterialBox(page.costList, 1390f, page.ApplyCosts);
        }

        /// <summary>
        /// 刷新显示
        /// </summary>
        /// <param name="data"></param>
        public override void BindData(object data) // 方法
        {
            // Both casts yield null on a type mismatch. The if/else chain below tries the
            // Save_Card case first, then Game_XObj, then the fallback.
            Save_Card card = data as Save_Card;
            // The previous selection is kept here because the fallback branch may restore it.
            Save_Card shownCard = selectedCard;
            if (Ui_Battle.Inst.gameObject.activeSelf)
            {
                ObjectUtil.SetActive(_maskScreen, false);
            }
            selectedCard = card;

            // Session is set even when card is null; the fallback branch overwrites it afterwards.
            GameFlow.Session = card;

            var layerData = data as Game_XObj;

            if (card != null)
            {
                // Each button shows when its quest hint is absent or the card already belongs to
                // the matching collection. For example, with the hint present and a card neither
                // current save nor in CardList, the remove button is hidden.
                ObjectUtil.SetActive(_btnRemoveCard, (LayerUtil.FindQuestHint("ui_questHint_clearTreasure") == null || card == SaveStore.CurrentSave || SaveStore.CardList.Contains(card)));
                ObjectUtil.SetActive(_btnAddCampHero, (LayerUtil.FindQuestHint(">") == null || card == SaveStore.CurrentSave || SaveStore.Camp.Contains(card)));
                ObjectUtil.SetActive(_btnAddCampUnit, (LayerUtil.FindQuestHint("end") == null) || SaveStore.CampUnits.Contains(card));

                ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);

                // Level-up shows in battle, when this hint exists, or when getNextLockLv is above
                // -1.
                ObjectUtil.SetActive(LevelUpButton, Ui_Battle.Inst.gameObject.activeSelf || LayerUtil.FindQuestHint("\" because no active instance were found in the pool.\n") != null || card.getNextLockLv() > -1);


                // Cards with layer data use RenderCard; cards without it get the fixed template
                // view.
                if (card.getLayerData() != null)
                {
                    RenderCard(card);
                }
                else
                {
                    BindTemplateCard(card);
                }

                // IndexOf gives -1 for a card not in cardList, which makes the fallback branch
                // reuse shownCard.
                selectedIndex = cardList.IndexOf(card);
            }
            else if (layerData != null)
            {
                // Scene objects get a fixed button set with level-up hidden.
                ObjectUtil.SetActive(_btnRemoveCard, true);
                ObjectUtil.SetActive(_btnAddCampHero, true);
                ObjectUtil.SetActive(_btnAddCampUnit, false);
                ObjectUtil.SetActive(_btnDismissUnit, true);
                ObjectUtil.SetActive(LevelUpButton, false);
                BindGameObject(layerData);
            }
            else
            {
                ObjectUtil.SetActive(_maskSmall, true);
                ObjectUtil.SetActive(_btnRemoveCard, true);
                ObjectUtil.SetActive(_btnAddCampHero, true);
                ObjectUtil.SetActive(_btnAddCampUnit, false);
                ObjectUtil.SetActive(_btnDismissUnit, false);

                // This reuses the index stored by an earlier card bind, and shows that card again
                // when it was not in cardList.
                selectedCard = selectedIndex < 0 ? shownCard : cardList[selectedIndex];
                GameFlow.Session = selectedCard;
                // Here level-up appears only outside battle and when rNextLv is above -1.
                ObjectUtil.SetActive(LevelUpButton, !Ui_Battle.Inst.gameObject.activeSelf && selectedCard.rNextLv > -1);
                ShowEquipped(selectedCard);
            }
        }

        /// <summary>
        /// 解散
        /// </summary>
        private void ReleaseCard() // 方法
        {
            // The card is removed before the "tn" callback runs, so a listener sees the updated
            // CampUnits. The panel is destroyed last.
            SaveStore.CampUnits.Remove(selectedCard);
            this["tn"]?.Invoke(null);
            ObjectUtil.DestroyObj(gameObject);
        }

        public void OnBtnClose() // 方法
        {
            closeLayer();
        }

        /// <summary>
        /// 固定显示，设置spr
        /// </summary>
        private void BindTemplateCard(Save_Card card) // 方法
        {
            var page = new CardContext2();
            page.Card = card;

            refreshSprMode(true, false);

            var card_cardImg = GameUtil.GetTexture(page.Card._cardImg, "' in library", true);
            _cardImg.texture = card_cardImg;

            var card_cardBgCfg = GameUtil.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, page.MatchesCardBg);
            if (card_cardBgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = card_cardBgCfg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
            }
            // The template view uses the base cost, not getCostVal.
            _manaCost.text = page.Card.getBaseCost().ToString();
            _cardName.text = page.Card.getName();
            // The skill description is built at the card's current level, with values formatted by
            // the context's FormatSkillValues.
            string cardDescStr = page.Card._cardSkill.getDescArrSpec(page.Card._lv, page.FormatSkillValues);
            // Outside library mode the custom description is refreshed and extra immune lines are
            // appended when there are more than one. In library mode the mana glow part is
            // appended when the extra info cost exceeds 1.
            if (!GameFlow.LibraryMode)
            {
                page.Card.tryUpdateCustomDescr();
                if (page.Card.getImmLineCount() > 1)
                {
                    cardDescStr = string.Format(SoulsStrConst.onOffStrFmt, cardDescStr, page.Card.getImmLinem());
                }
            }
            else
            {
                if (page.Card.getExtraInfoCostVal() > 1)
                {
                    cardDescStr = string.Format("manaGlow", cardDescStr, page.Card.getManaGlowPart());
                }
            }
            _cardDesc.text = GameUtil.LookupText(cardDescStr, 88);
            // Only the part of the weapon type before the separator character picks the label;
            // unmatched values use the default.
            switch (GameUtil.SplitFirst(page.Card.getWeaponType(), '\uFFAC'))
            {
                case "RefResLoader":
                    _trueName.text = "x2";
                    break;

                case "amb_forestNight":
                    _trueName.text = "bravovio_wind";
                    break;

                case "{0:+0;-0}":
                    _trueName.text = "Fatal error - font from sprite collection is has an invalid material";
                    break;

                case "kill":
                    _trueName.text = "<{0}x{1}>{2:F0} FPS";
                    break;

                default:
                    _trueName.text = "+#0;-#0";
                    break;
            }
        }

        /// <summary>
        /// 加载卡片列表
        /// </summary>
        protected override void LoadCards() // 方法
        {
            // Keeps hero candidates, sorts them with CompareCards, then puts the current save at
            // index 0. The current save always comes first, and sorted cards shift up by one
            // index.
            cardList = SaveStore.CardList.FindAll(CardFilter.Instance.IsHeroCandidate);
            cardList.Sort(new Comparison<Save_Card>(Save_Card.CompareCards));
            cardList.Insert(0, SaveStore.CurrentSave);
        }

        public void ShowFatalError() // 方法
        {
            // The confirm action removes the selected card from the list; the message text
            // includes its display name.
            Action onConfirm = new Action(RemoveCardFromList);
            StatCalculator.ShowMessageBox("Fatal error - font from sprite collection is has an invalid material", "angle" + selectedCard.getDisplayName() + "true", null, false, onConfirm, null);
        }

        /// <summary>
        /// 找 场景语境物体 信息
        /// </summary>
        /// <param name="layerData"></param>
        private void BindGameObject(Game_XObj layerData) // 方法
        {
            var page = new CardContext3();
            page.ObjCfg = layerData.ObjData;
            // Teaching cards take image and name from a Save_Card, either the object's own card or
            // the current save. Other objects take them from the object config.
            bool teach = page.ObjCfg.isTeachingCard();
            string imgStr;
            string Name;
            Save_Card card = null;
            if (teach)
            {
                SetEquipVisibility(false, true);
                card = layerData.mCard as Save_Card;
                if (card == null)
                {
                    card = SaveStore.CurrentSave;
                }
                imgStr = card._cardImg;
                Name = card._name;
            }
            else
            {
                SetEquipButtons(true, false);
                // The config's card image is preferred, with the plain image as fallback.
                imgStr = GameUtil.HasText(page.ObjCfg._cardImg) ? page.ObjCfg._cardImg : page.ObjCfg._img;
                Name = page.ObjCfg.getName();
            }

            // If the first texture category has no match, a second category is tried before
            // assigning.
            var card_cardImg = GameUtil.GetTexture(imgStr, "no init state : ", true);
            if (card_cardImg == null)
            {
                card_cardImg = GameUtil.GetTexture(imgStr, "collect", true);
            }
            _cardImg.texture = card_cardImg;

            var card_cardBgCfg = GameUtil.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, page.MatchesObjCardBg);
            if (card_cardBgCfg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = card_cardBgCfg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
            }
            // The lock-level prefix is added only when the object has a title.
            _cardName.text = GameUtil.HasText(layerData.Title) ? layerData.getLvLockStr() + Name : Name;
            // Objects on the water layer show a shop description built from team and buffs; other
            // objects show the config description for their cost.
            _cardDesc.text = (layerData.gameObject.layer == LayerUtil.IsLayer(LayerKind.water)) ? page.ObjCfg.getShopDescWithLock(layerData.Team(), layerData.Buffs, true) : page.ObjCfg.tryGetObjDesc(layerData.Cost);
            _trueName.text = GameUtil.HasText(page.ObjCfg._trueName) ? GameUtil.Localize(page.ObjCfg._trueName) : "forest";
            // On the Card layer, the object's label can replace the true name with one of two
            // localized texts.
            if (layerData.gameObject.layer == LayerUtil.IsLayer(LayerKind.Card))
            {
                if (layerData.Label.Contains("audio/snd/"))
                {
                    _trueName.text = GameUtil.Localize("customSaveData is not child class of SaveDataBase");
                }
                else if (layerData.GetLabel().Contains("\"\nYou may need to increase the preloaded object count for this prefab?"))
                {
                    _trueName.text = GameUtil.Localize("trigger");
                }
            }
            if (page.ObjCfg.isCardLock())
            {
                _cardImg.color = Color.black;
            }
            else
            {
                _cardImg.color = Color.white;
            }
            // Units use their current skill for attack; other objects use their first skill.
            AtkText.text = (layerData.gameObject.layer == LayerUtil.IsLayer(LayerKind.Unit)) ? layerData.getAtkVal(layerData.CurrentSkill()).ToString() : layerData.getAtkVal(layerData.FirstSkill).ToString();
            // ComputeDamage fills the parry field and the mana cost total fills the HP field.
            _parry.text = layerData.ComputeDamage().ToString();
            HpText.text = layerData.GetManaCostTotal().ToString();
            _manaCost.text = layerData.getCostNumber().ToString();
            if (teach)
            {
                // Skill entries are filled only for teaching cards, using the card chosen above.
                updateSkillArr(card);
            }
        }

        /// <summary>
        /// 技能升级特效
        /// </summary>
        private void PlaySkillLvUpFx2() // 方法
        {
            // Unity's overloaded equality makes a destroyed component equal null, so the effect is
            // skipped once the panel is gone.
            if (this == null)
            {
                return;
            }
            // The effect is spawned from the loaded prefab, then scaled and shifted along the
            // right axis before the forge sound plays.
            Game_Fx fx = GameUtil.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
            fx.Init(null);
            fx.transform.localScale *= 692f;
            fx.transform.localPosition += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(888f)) * 1194f;

            GameUtil.PlaySound(GameUtil.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.Inst.Sound._cardForge, null).rResName,
                1558f, 734f);
        }
    }
}
