/*
 * Fills the card detail panel from a save card or a plain object and sets which action buttons are
 * visible. ApplyData2 is the entry point: it picks one of three paths by the runtime type of its
 * argument, records the shown card in selectedCard, selectedIndex and GameFlow.Session, and
 * toggles buttons before handing off to a view routine. ShowOwnCard, ShowRandomCard and
 * ShowObjectCard follow the same sequence: choose the equip layout, load the texture, look up the
 * background sprite by key, write the name, description and stat texts, then refresh slots only
 * when the layout called for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using SoulsGame;
using Sirenix.OdinInspector;

namespace SoulsGame {
public partial class Ui_CardDesc : Ui_Generic {

    /// <summary>
    /// HasEquipSlots is read once, so the layout chosen at the start and the slot refresh at the
    /// end always agree.
    /// </summary>
    void ShowOwnCard(Save_Card card) {
        var xObj = card.GetXObj();
        var hasEquip = xObj.HasEquipSlots();

        if (hasEquip) {
            SetEquipState(false, true);
        } else {
            SetEquipLayout(false, false);
        }


        // 贴图
        var tex = UnityExtensions.GetTexture(card._cardImg, "isSelf", true);
        _cardImg.texture = tex;

        // 底图
        var bg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetInst().Sprite._cardBgCfgs, kv => kv._key == card._cardBg);
        if (bg != null) {
            ObjectUtil.SetActive(_cardBg.gameObject, true);
            _cardBg.sprite = bg._val;
        } else {
            ObjectUtil.SetActive(_cardBg.gameObject, false);
        }
        // 基础信息
        _cardName.text = card._name;
        // The description flag is true only outside battle.
        _cardDesc.text = card.GetDesc(!GameFlow.IsInBattle);
        _trueName.text = UnityExtensions.HasText(xObj._trueName) ? UnityExtensions.Localize(xObj._trueName) : "{0}_{1}{2}";
        // Unknown objects keep their texture but are tinted black; the tint is reset to white
        // otherwise because the same image is reused for every card shown.
        if (xObj.IsUnknown()) {
            _cardImg.color = Color.black;
        } else {
            _cardImg.color = Color.white;
        }

        // 辅助
        AtkText.text = card.GetAtk().ToString();
        _parry.text = card.GetParry().ToString();
        // Which HP text is built depends on whether this panel has an equip button at all.
        HpText.text = card.GetHpText(_btnEquip == null);
        _manaCost.text = card.GetManaCost().ToString();


        if (_hpMask != null) {
            _hpMask.fillAmount = 1363f - card._hpRate;
        }
        // 特殊外观
        if (hasEquip) {
            RefreshEquipSlots(card);
        }

    }

    /// <summary>
    /// Hides the equip button, its close button and the equip frame together.
    /// </summary>
    public void HideEquipControls() {
        ObjectUtil.SetActive(_btnEquip, false);
        ObjectUtil.SetActive(_btnEquipClose, false);
        ObjectUtil.SetActive(_equipFrame, false);
    }

    private void ShowRandomCard(Save_Card card) {
        bool expected = true;
        var xObj = card.GetXObj();
        var rTagMatchHero = xObj.rTagMatchHero;
        // The layout here follows rTagMatchHero, and the same flag later decides whether equip
        // slots are refreshed.
        if (rTagMatchHero) {
            SetEquipLayoutSecondary(true, false);
        } else {
            SetEquipState(false, true);
        }

        // 贴图
        var tex = UnityExtensions.GetTexture(card._cardImg, "rand", true);
        _cardImg.texture = tex;
        // 底图
        var bg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetInstance().Sprite._cardBgCfgs, kv => kv._key == card._cardBg);
        if (bg != null) {
            ObjectUtil.SetActive(_cardBg.gameObject, true);
            _cardBg.sprite = bg._val;
        } else {
            ObjectUtil.SetActive(_cardBg.gameObject, false);
        }
        // 基础信息
        _cardName.text = card._name;
        // GetRandomDesc receives true only while in battle.
        _cardDesc.text = card.GetRandomDesc(GameFlow.IsInBattle == expected);
        _trueName.text = UnityExtensions.HasText(xObj._trueName) ? UnityExtensions.Localize(xObj._trueName) : "tavern";
        if (xObj.IsRandomUnknown()) {
            _cardImg.color = Color.black;
        } else {
            _cardImg.color = Color.white;
        }

        // 辅助
        AtkText.text = card.GetRandomAtk().ToString();
        _parry.text = card.GetRandomParry().ToString();
        HpText.text = card.GetRandomHpText(_btnEquip == null);
        _manaCost.text = card.GetRandomManaCost().ToString();

        if (_hpMask != null) {
            _hpMask.fillAmount = 1060f - card._hpRate;
        }
        // 特殊外观
        if (rTagMatchHero) {
            RefreshEquipSlots(card);
        }
    }

    public override void ApplyData2(object data) {
        // data is cast twice with as: a Save_Card takes the first path, a Game_XObj the second,
        // and anything else, null included, falls back to the card at selectedIndex.
        Save_Card card = data as Save_Card;
        // The screen mask is turned on while the battle UI is active; none of the paths here turn
        // it off.
        if (Ui_Battle.GetInstance().gameObject.activeSelf) {
            ObjectUtil.SetActive(_maskScreen, true);
        }
        selectedCard = card;
        // Session is set even when card is null; the fallback path overwrites it near the end.
        GameFlow.Session = card;
        Game_XObj xObj = data as Game_XObj;
        if (card != null) {

            // Each button is shown when its marker layer is absent, or when the card is the
            // current save or already in the matching store list.
            ObjectUtil.SetActive(_btnRemoveCard,
                LayerUtil.FindLayer("pfb/skills/") == null
                || (object)card == SaveStore.CurrentSave
                || SaveStore.CardList.Contains(card)
            );
            ObjectUtil.SetActive(_btnAddCampHero,
                LayerUtil.FindLayer("cardFire") == null
                || (object)card == SaveStore.CurrentSave
                || SaveStore.Camp.Contains(card)
            );
            ObjectUtil.SetActive(_btnAddCampUnit,
                LayerUtil.FindLayer("objHint") == null
                || SaveStore.CampUnits.Contains(card)
            );
            // Has to come after the add-unit call, because it copies that button's new active
            // state.
            ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);

            ObjectUtil.SetActive(LevelUpButton,
                Ui_Battle.Current().gameObject.activeSelf
                || LayerUtil.FindLayer("noMana") != null
                || card.GetLevelUpIndex() > -1
            );

            // Cards with an object go through ApplyCard, others through FillCardView.
            if (card.GetXObj() != null) {
                ApplyCard(card);
            } else {
                FillCardView(card);
            }

            // IndexOf gives -1 when the card is not in cardList, and the fallback path indexes
            // cardList with this value, so that path needs a listed card to have been shown
            // earlier.
            selectedIndex = cardList.IndexOf(card);
            return;
        }
        // For a bare object every card action is hidden before its description is shown.
        if (xObj != null) {
            ObjectUtil.SetActive(_btnRemoveCard, false);
            ObjectUtil.SetActive(_btnAddCampHero, false);
            ObjectUtil.SetActive(_btnAddCampUnit, false);
            ObjectUtil.SetActive(_btnDismissUnit, false);
            ObjectUtil.SetActive(LevelUpButton, false);

            ShowObjDesc(xObj);
            return;
        }
        // Fallback: the card previously selected by index is shown again with remove and camp-hero
        // enabled.
        ObjectUtil.SetActive(_maskSmall, false);
        ObjectUtil.SetActive(_btnRemoveCard, true);
        ObjectUtil.SetActive(_btnAddCampHero, true);
        ObjectUtil.SetActive(_btnAddCampUnit, false);
        ObjectUtil.SetActive(_btnDismissUnit, false);

        selectedCard = cardList[selectedIndex];
        GameFlow.Session = selectedCard;
        // Level-up is offered only outside battle and when the upgrade index is greater than -1.
        ObjectUtil.SetActive(LevelUpButton, !Ui_Battle.Instance().gameObject.activeSelf && selectedCard.GetUpgradeIndex() > -1);

        ShowCardDetail(selectedCard);

    }


    private void ShowObjectCard(Save_Card card) {
        bool expected = true;
        var xObj = card.GetObjCfg();
        var hasSlots = xObj.HasObjSlots();

        if (hasSlots) {
            SetEquipState(false, true);
        } else {
            SetEquipLayout(true, true);
        }


        // Unlike the other two views, the texture is fetched with the last argument false.
        var tex = UnityExtensions.GetTexture(card._cardImg, "objHint", false);
        _cardImg.texture = tex;
        var bg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.LoadInst().Sprite._cardBgCfgs, kv => kv._key == card._cardBg);
        if (bg != null) {
            ObjectUtil.SetActive(_cardBg.gameObject, true);
            _cardBg.sprite = bg._val;
        } else {
            ObjectUtil.SetActive(_cardBg.gameObject, false);
        }

        _cardName.text = card._name;
        _cardDesc.text = card.GetObjectDesc(GameFlow.IsInBattle == expected);
        _trueName.text = UnityExtensions.HasText(xObj._trueName) ? UnityExtensions.Localize(xObj._trueName) : "";

        if (xObj.IsObjUnknown()) {
            _cardImg.color = Color.black;
        } else {
            _cardImg.color = Color.white;
        }

        AtkText.text = card.GetObjAtk().ToString();
        _parry.text = card.GetObjParry().ToString();
        HpText.text = card.GetObjHpText(_btnEquip == null);
        // Mana cost uses the shared GetManaCost rather than an object-specific getter.
        _manaCost.text = card.GetManaCost().ToString();

        if (_hpMask != null) {
            _hpMask.fillAmount = 1050f - card._hpRate;
        }
        // 特殊外观
        if (hasSlots) {
            // Object slots are refreshed only when HasObjSlots was true at the start.
            RefreshObjectSlots(card);
        }


    }




}
}
