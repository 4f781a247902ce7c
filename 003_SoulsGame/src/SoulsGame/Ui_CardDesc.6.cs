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

    void ShowOwnCard(Save_Card card) {
        var xObj = card.GetXObj();
        var hasEquip = xObj.HasEquipSlots();

        // The layout is set before content is filled. Slots are refreshed last, and only when the
        // object has equip slots.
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
        _cardDesc.text = card.GetDesc(!GameContext.IsInBattle);
        _trueName.text = UnityExtensions.HasText(xObj._trueName) ? UnityExtensions.Localize(xObj._trueName) : "{0}_{1}{2}";
        if (xObj.IsUnknown()) {
            // RawImage color multiplies the texture, so black draws unknown objects as a
            // silhouette.
            _cardImg.color = Color.black;
        } else {
            _cardImg.color = Color.white;
        }

        // 辅助
        AtkText.text = card.GetAtk().ToString();
        _parry.text = card.GetParry().ToString();
        // The HP text variant depends on whether this panel has an equip button.
        HpText.text = card.GetHpText(_btnEquip == null);
        _manaCost.text = card.GetManaCost().ToString();


        // _hpMask is optional; the fill is skipped when it is not assigned.
        if (_hpMask != null) {
            _hpMask.fillAmount = 1363f - card._hpRate;
        }
        // 特殊外观
        if (hasEquip) {
            RefreshEquipSlots(card);
        }

    }

    public void HideEquipControls() {
        ObjectUtil.SetActive(_btnEquip, false);
        ObjectUtil.SetActive(_btnEquipClose, false);
        ObjectUtil.SetActive(_equipFrame, false);
    }

    private void ShowRandomCard(Save_Card card) {
        bool expected = true;
        var xObj = card.GetXObj();
        var rTagMatchHero = xObj.rTagMatchHero;
        // The equip layout and the later slot refresh both depend on rTagMatchHero.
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
            ObjectUtil.SetActive(_cardBg.gameObject, false);
            _cardBg.sprite = bg._val;
        } else {
            ObjectUtil.SetActive(_cardBg.gameObject, false);
        }
        // 基础信息
        _cardName.text = card._name;
        _cardDesc.text = card.GetRandomDesc(GameContext.IsInBattle == expected);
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

    /// <summary>
    /// Skill cards show mana cost, name, description and a category label; the equip layout is
    /// always hidden.
    /// </summary>
    private void ShowSkillCard(Save_Card card) {
        SetEquipLayoutSecondary(false, false);
        // 贴图
        var tex = UnityExtensions.GetTexture(card._cardImg, "tex/skills/", false);
        _cardImg.texture = tex;
        // 底图
        var bg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, kv => kv._key == card._cardBg);
        if (bg != null) {
            ObjectUtil.SetActive(_cardBg.gameObject, true);
            _cardBg.sprite = bg._val;
        } else {
            ObjectUtil.SetActive(_cardBg.gameObject, false);
        }



        _manaCost.text = card.GetManaCost().ToString();
        _cardName.text = card.rName;
        // values is indexed by rExpireRound - 1, so rExpireRound must be at least 1 and within the
        // values length. parts needs at least two entries.
        var desc = card._cardSkill.FormatDesc(card._lv,
            (parts, values) => new string[] {
                card.rExpireRound.ToString(),
                parts[1].FormatArr(values[card.rExpireRound - 1].Select(v => v.ToString()).ToArray())
            });
        // Outside battle the count reads as uses per battle, in battle as uses left. It is added
        // only when the count is positive.
        if (!GameContext.IsInBattle) {
            card.Json_Placeholder();
            if (card.rUsageLeft > 0) {
                var count = $"\n\n每场战斗使用次数：{card.rUsageLeft}";
                desc = $"{desc}{count}";
            }
        } else if (card.rUsageLeft > 0) {
            var count = $"\n\n剩余使用次数：{card.rUsageLeft}";
            desc = $"{desc}{count}";
        }
        _cardDesc.text = UnityExtensions.LookupText(desc, 28);
        // Only the first space-separated token of rTag picks the label. Unknown or empty tokens
        // fall through to the default.
        var rTagStr = UnityExtensions.FirstToken(card.rTag, ' ');
        switch (rTagStr) {
            case "atk":
                _trueName.text = "攻击";
                break;
            case "def":
                _trueName.text = "防御";
                break;
            case "buff":
                _trueName.text = "BUFF";
                break;
            case "ast":
                _trueName.text = "辅助";
                break;
            default:
                _trueName.text = "杂项";
                break;
        }
    }
    /// <summary>
    /// Three paths: a Save_Card, a Game_XObj, or anything else, which re-shows the remembered card.
    /// The "as" casts give null on a type mismatch, so selectedCard and Session are null on the
    /// Game_XObj path.
    /// </summary>
    public override void ApplyData2(object data) {
        Save_Card card = data as Save_Card;
        // The screen mask is only switched on here, and only while the battle UI is active.
        if (Ui_Battle.GetInstance().gameObject.activeSelf) {
            ObjectUtil.SetActive(_maskScreen, true);
        }
        selectedCard = card;
        GameContext.Session = card;
        Game_XObj xObj = data as Game_XObj;
        if (card != null) {

            // Shown when the layer is missing or the card is the current save or already listed.
            // Because of short-circuiting, the Contains lookups run only when the layer exists.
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
            // Reads the add-unit button's state, so it must run after that button is set. The two
            // buttons always share visibility.
            ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);

            // Shown in battle, when the "noMana" layer is open, or when the card has a level-up
            // index of 0 or more.
            ObjectUtil.SetActive(LevelUpButton,
                Ui_Battle.Current().gameObject.activeSelf
                || LayerUtil.FindLayer("noMana") != null
                || card.GetLevelUpIndex() > -1
            );

            if (card.GetXObj() != null) {
                ApplyCard(card);
            } else {
                FillCardView(card);
            }

            // Remembered so a later call without card data can re-show this card.
            selectedIndex = cardList.IndexOf(card);
            return;
        }
        if (xObj != null) {
            ObjectUtil.SetActive(_btnRemoveCard, false);
            ObjectUtil.SetActive(_btnAddCampHero, false);
            ObjectUtil.SetActive(_btnAddCampUnit, false);
            ObjectUtil.SetActive(_btnDismissUnit, false);
            ObjectUtil.SetActive(LevelUpButton, false);

            ShowObjDesc(xObj);
            return;
        }
        ObjectUtil.SetActive(_maskSmall, false);
        ObjectUtil.SetActive(_btnRemoveCard, true);
        ObjectUtil.SetActive(_btnAddCampHero, true);
        ObjectUtil.SetActive(_btnAddCampUnit, false);
        ObjectUtil.SetActive(_btnDismissUnit, false);

        // This path re-shows cardList[selectedIndex], so selectedIndex must be a valid index. It
        // is last set by the card path through IndexOf, which gives -1 when the card is not in
        // cardList.
        selectedCard = cardList[selectedIndex];
        GameContext.Session = selectedCard;
        ObjectUtil.SetActive(LevelUpButton, !Ui_Battle.Instance().gameObject.activeSelf && selectedCard.GetUpgradeIndex() > -1);

        ShowCardDetail(selectedCard);

    }


    /// <summary>
    /// A null or empty _equips hides every slot. Sorting with Cfg_Item.CompareEquip fixes the slot
    /// order, whatever order the dictionary gives.
    /// </summary>
    private void FillEquipSlots(Save_Card card) {
        if (card._equips == null || card._equips.Count < 1) {
            for (int i = 0; i < _slots.Length; i++) {
                ObjectUtil.SetActive(_slots[i], false);
            }
        } else {
            var keys = new List<string>(card._equips.Values);
            keys.Sort(Cfg_Item.CompareEquip);
            for (int i = 0; i < _slots.Length; i++) {
                string key = UnityExtensions.ReadOr<string>(keys, i, null);
                GameObject go = _slots[i];
                UiComp_ItemSlot slot = go.GetComponent<UiComp_ItemSlot>();
                // A null key marks a slot with no item. Its ItemData and icon material are cleared
                // too, so a reused slot keeps nothing from the previously shown card.
                if (key == null) {
                    ObjectUtil.SetActive(go, false);
                    slot.ItemData = null;
                    UnityExtensions.FindRawImage(go, "icon").material = null;
                }
                else {
                    ObjectUtil.SetActive(go, true);
                    var info = StatCalculator.ParseEquip(key);
                    // Prefix and suffix mods are built only when that part exists; otherwise null
                    // is passed to BuildDesc.
                    Json_XObjMod[] prefixMods = info.Item3 != null ? info.Item3.GetObjMods2(info.Item2, false) : null;
                    Json_XObjMod[] suffixMods = info.Item5 != null ? info.Item5.GetObjMods2(info.Item2, false) : null;

                    UnityExtensions.FindRawImage(go, "icon").texture = UnityExtensions.GetTexture(info.Item1._icon, "tex/items/", false);
                    UnityExtensions.FindText(go, "msg").text = info.Item1.BuildDesc(info.Item2, prefixMods, suffixMods, true, info.Item3 != null ? info.Item3.rName : "", info.Item4);
                    // A slot keeps the owning card together with its equip key.
                    slot.ItemData = new System.ValueTuple<Save_Card, string>(card, key);
                    // 后缀
                    if (info.Item3 != null) {
                        var enchants = Cfg_BasePfb.Inst._color._enchant;
                        Material mat = UnityExtensions.FindKeyVal<Material>(enchants, info.Item3._color, null);
                        UnityExtensions.FindRawImage(go, "icon").material = mat;
                    }
                    else {
                        UnityExtensions.FindRawImage(go, "icon").material = null;
                    }
                }
            }
        }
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


        var tex = UnityExtensions.GetTexture(card._cardImg, "objHint", false);
        _cardImg.texture = tex;
        var bg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.LoadInst().Sprite._cardBgCfgs, kv => kv._key == card._cardBg);
        if (bg != null) {
            ObjectUtil.SetActive(_cardBg.gameObject, false);
            _cardBg.sprite = bg._val;
        } else {
            ObjectUtil.SetActive(_cardBg.gameObject, false);
        }

        _cardName.text = card._name;
        _cardDesc.text = card.GetObjectDesc(GameContext.IsInBattle == expected);
        _trueName.text = UnityExtensions.HasText(xObj._trueName) ? UnityExtensions.Localize(xObj._trueName) : "";

        if (xObj.IsObjUnknown()) {
            _cardImg.color = Color.black;
        } else {
            _cardImg.color = Color.white;
        }

        AtkText.text = card.GetObjAtk().ToString();
        _parry.text = card.GetObjParry().ToString();
        HpText.text = card.GetObjHpText(_btnEquip == null);
        _manaCost.text = card.GetManaCost().ToString();

        if (_hpMask != null) {
            _hpMask.fillAmount = 1050f - card._hpRate;
        }
        // 特殊外观
        if (hasSlots) {
            RefreshObjectSlots(card);
        }


    }
    // 该方法为强化升级
    public void ui_onBtnLvUp() {
        // -1 means there is no next level. Upgrades with no cost level up at once. Otherwise costs
        // are applied only in the confirm callback of the material box.
        int nextLv = selectedCard.rNextLv;
        if (nextLv == -1) return;

        var costList = selectedCard.ParsedCost(nextLv);
        if (costList == null || costList.Length < 1) {
            LevelUpDirect();
            return;
        }


        // 弹窗
        StatCalculator.ShowMaterialBox(costList, 1f, () => ApplyCosts(costList));
    }




}
}
