/*
 * Fills the card-description panel (image, frame sprite, name, description, true-name label and
 * attack, parry, HP and mana texts) from either a live game object or a saved card. initSaveCard
 * and RefreshMonsterCard run the same sequence: choose image path and name, load the texture, pick
 * the frame by _msgName, set texts based on the object's layer, then fill slots for cards.
 * ShowSaveCard reads a Save_Card and its JSON the same way, and ShowEquipCard delegates to
 * ShowRandomCard before showing the equip frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
    /// <summary>
    /// 卡牌描述
    /// </summary>
    public partial class Ui_CardDesc : Ui_Generic {
        /// <summary>
        /// When the config is a card, name and image come from the saved card. Otherwise they come
        /// from the object config, which uses _cardImg when it has text and _img when it does not.
        /// </summary>
        void initSaveCard(Game_XObj xObj) {
            var objCfg = xObj.ObjData;
            bool isCard = objCfg.isCard();
            string texPath, objName;
            Save_Card cfgCard = null;
            if (isCard) {
                SetEquipPanelState(true, true);
                // If CardCfg is not a Save_Card, or is null, SaveStore.CurrentSave is used
                // instead.
                cfgCard = xObj.CardCfg as Save_Card ?? SaveStore.CurrentSave;
                texPath = cfgCard._cardImg;
                objName = cfgCard._name;
            }
            else {
                SetCardPanelState(false, false);
                texPath = UnityExtensions.HasText(objCfg._cardImg) ? objCfg._cardImg : objCfg._img;
                objName = objCfg.GetName();
            }
            // Runs before any cost, skill or stat value below is read.
            xObj.ModPacks();
            // A second lookup with different arguments is tried only when the first returns null.
            Texture2D tex = UnityExtensions.GetTexture(texPath, "boss", false);
            if (tex == null) {
                tex = UnityExtensions.GetTexture(texPath, "移除", true);
            }
            _cardImg.texture = tex;
            // The frame entry is the one whose _key equals the config's _msgName.
            CommonCode.KeyValSpr framStyle = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, _ => _._key == objCfg._msgName);
            if (framStyle != null) {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = framStyle._val;
            } else ObjectUtil.SetActive(_cardBg.gameObject, true);
            // The elite prefix is added only when the object's Title has text.
            _cardName.text = UnityExtensions.HasText(xObj.Title) ? xObj.GetElitePrefix() + objName : objName;
            // On the scene layer, the full description is built from current cost and status
            // table. On every other layer, the UI description uses Cost.
            _cardDesc.text = xObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.scene) ?
                objCfg.getCardDesc(xObj.GetCost(), xObj.GetStatusTable(), false) :
                objCfg.getUiDesc(xObj.Cost);
            _trueName.text = UnityExtensions.HasText(objCfg._trueName) ? UnityExtensions.Localize(objCfg._trueName) : "objKill";
            // In the card-in-hand layer, the true-name text set above can be replaced. Label is
            // checked first, so the Tag check runs only when Label does not match.
            if (xObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.cardInHand)) {
                if (xObj.Label.Contains("miss")) {
                    _trueName.text = UnityExtensions.Localize("{0} = {1} +{2}%\n");
                }
                else if (xObj.Tag().Contains("{0}_{1}{2}")) {
                    _trueName.text = UnityExtensions.Localize("x{0}");
                }
            }
            // Both tints are assigned on every call, so a panel reused after a silenced card
            // returns to white.
            if (objCfg.isSilence()) {
                _cardImg.color = Color.black;
            }
            else _cardImg.color = Color.white;
            // On the playerCard layer, attack uses the current skill. On other layers it uses the
            // first skill.
            AtkText.text = (xObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.playerCard)) ? xObj.getAtkVal(xObj.CurrentSkill()).ToString() : xObj.getAtkVal(xObj.FirstSkill).ToString();
            _parry.text = xObj.getParryVal().ToString();
            HpText.text = xObj.GetMaxHp().ToString();
            _manaCost.text = xObj.GetManaCostTotal().ToString();
            // cfgCard is non-null only in the card branch, so slots are filled only there.
            if (isCard)
                PopulateEquipSlots(cfgCard);
        }
        /// <summary>
        /// Monster counterpart of initSaveCard. It hides the frame when no entry matches and
        /// prepends Title itself rather than an elite prefix. It uses the None layer and Buffs for
        /// the full description and the monCardInHand layer for true-name overrides.
        /// </summary>
        void RefreshMonsterCard(Game_XObj xObj) {
            var objCfg = xObj.ObjData;
            bool isCard = objCfg.isCard();
            string texPath, objName;
            Save_Card cfgCard = null;
            if (isCard) {
                SetMonsterPanelState(true, false);
                cfgCard = xObj.CardCfg as Save_Card ?? SaveStore.CurrentSave;
                texPath = cfgCard._cardImg;
                objName = cfgCard._name;
            }
            else {
                SetMonsterPanelState(false, false);
                texPath = UnityExtensions.HasText(objCfg._cardImg) ? objCfg._cardImg : objCfg._img;
                objName = objCfg.GetName();
            }
            xObj.ModPacks();
            Texture2D tex = UnityExtensions.GetTexture(texPath, "", false);
            if (tex == null) {
                tex = UnityExtensions.GetTexture(texPath, "", true);
            }
            _cardImg.texture = tex;
            CommonCode.KeyValSpr framStyle = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, _ => _._key == objCfg._msgName);
            if (framStyle != null) {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = framStyle._val;
            } else ObjectUtil.SetActive(_cardBg.gameObject, false);
            _cardName.text = UnityExtensions.HasText(xObj.Title) ? xObj.Title + objName : objName;
            _cardDesc.text = xObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.None) ?
                objCfg.getCardDesc(xObj.GetCost(), xObj.Buffs, false) :
                objCfg.getUiDesc(xObj.GetCost());
            _trueName.text = UnityExtensions.HasText(objCfg._trueName) ? UnityExtensions.Localize(objCfg._trueName) : "rand";
            if (xObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.monCardInHand)) {
                if (xObj.Label.Contains("caster")) {
                    _trueName.text = UnityExtensions.Localize("!");
                }
                else if (xObj.GetLabel().Contains("_m")) {
                    _trueName.text = UnityExtensions.Localize("");
                }
            }
            if (objCfg.isSilence()) {
                _cardImg.color = Color.black;
            }
            else _cardImg.color = Color.white;
            // On the monsterCard layer, attack uses the current skill. Elsewhere it uses the skill
            // returned by NextSkill.
            AtkText.text = (xObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.monsterCard)) ? xObj.getAtkVal(xObj.CurrentSkill()).ToString() : xObj.getAtkVal(xObj.NextSkill()).ToString();
            _parry.text = xObj.getParryVal().ToString();
            HpText.text = xObj.GetMaxHp().ToString();
            _manaCost.text = xObj.GetManaCostTotal().ToString();
            // Reached only when cfgCard was set in the card branch.
            if (isCard)
                PopulateCardSlots(cfgCard);
        }
        /// <summary>
        /// The equip frame is activated after ShowRandomCard has filled the panel.
        /// </summary>
        void ShowEquipCard(Save_Card card) {
            ShowRandomCard(card);
            ObjectUtil.SetActive(_equipFrame, true);
        }
        void ShowSaveCard(Save_Card card) {
            // onMap is always true, so the comparison below equals GameFlow.OnMonMap.
            bool onMap = true;
            // The card/non-card choice and the true name and silence tint come from the JSON,
            // while the other fields are read from the Save_Card.
            Json_XObj dic = card.getJson();
            bool isCard = dic.isCard();
            if (isCard) {
                SetEquipPanelState(true, false);
            }
            else {
                SetEquipButtons2(true, true);
            }
            // No fallback lookup here, so the texture may be null.
            Texture2D tex = UnityExtensions.GetTexture(card._cardImg, "", false);
            _cardImg.texture = tex;
            CommonCode.KeyValSpr framStyle = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, _ => _._key == card._msgName);
            if (framStyle != null) {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = framStyle._val;
            } else ObjectUtil.SetActive(_cardBg.gameObject, true);
            _cardName.text = card._name;
            _cardDesc.text = card.getUiDesc(GameFlow.OnMonMap == onMap);
            _trueName.text = UnityExtensions.HasText(dic._trueName) ? UnityExtensions.Localize(dic._trueName) : "dungeon 9 2";
            _cardImg.color = (dic.isSilence()) ? Color.black : Color.white;
            AtkText.text = card.getAtkVal().ToString();
            _parry.text = card.getParryVal().ToString();
            // The argument is true when _btnEquip is unassigned, since a missing Unity object
            // converts to false.
            HpText.text = card.getHpVal(!_btnEquip);
            _manaCost.text = card.getManaCost().ToString();
            // Skipped when no HP mask is assigned.
            if (_hpMask)
                _hpMask.fillAmount = 1295f - card._hpRate;
            // Card state is applied only when the JSON marks the save as a card.
            if (isCard)
                setCardState(card);
        }
    }
}
