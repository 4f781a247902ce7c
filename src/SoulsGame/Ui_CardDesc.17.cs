/*
 * Fills a card detail panel and handles its level-up spending. ShowSettings picks a display path
 * from the parameter's runtime type: a Save_Card, a Game_XObj, or neither, in which case it
 * re-shows the card stored at selectedIndex in cardList. Along the way it records selectedCard,
 * selectedIndex and GameFlow.Session. ShowLevelUpCost depends on selectedCard having been set this
 * way first. ShowCardInfo draws the image, background, cost, name and a skill description whose
 * '$' placeholders are computed from card stats or command words.
 */
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    /// <summary>卡牌详细信息</summary>
    public partial class Ui_CardDesc : Ui_Generic
    {
        //＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞←右
        #region[function]
        //＞＞num:1

        void ShowCardInfo(Save_Card card)
        {
            // set card
            Save_Card CardVar = card;
            SetEquipPanelState(true, true);
            // img & bg
            Texture ImgVar = GameUtil.GetTexture(CardVar._cardImg, "paper", true);
            _cardImg.texture = ImgVar;
            // The background is the sprite config entry whose _key equals the card's _cardBg. With
            // no match the background object is hidden, so a sprite from a previously shown card
            // cannot stay visible.
            CommonCode.KeyValSpr cfgBg = GameUtil.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetInst().Sprite._cardBgCfgs, (x) => x._key == CardVar._cardBg);


            if (cfgBg != null)
            {
                ObjectUtil.SetActive(_cardBg.gameObject, true);
                _cardBg.sprite = cfgBg._val;
            }
            else
            {
                ObjectUtil.SetActive(_cardBg.gameObject, false);
            }
            // info
            _manaCost.text = CardVar.rCostAtk().ToString();
            _cardName.text = CardVar.rTrueName();
            // skill
            string rawDesc = CardVar._cardSkill.rDescStrs(CardVar._lv, (rawVals, cmdList) =>
            {
                object[] rawObjs = new object[rawVals.Length];
                for (int i = 0; i < rawVals.Length; i++)
                {
                    if (rawVals[i][0] != '$')
                    {
                        rawObjs[i] = rawVals[i];
                        continue;
                    }
                    string[] factors = rawVals[i].Substring(1).Split('+');
                    float value = 0;
                    foreach (string f in factors)
                    {
                        // The first character picks the factor kind: '@' reads a word from a
                        // command line, '&' evaluates a named variable. Anything else is parsed as
                        // a SkillStats name and evaluated with a multiplier of 1.
                        switch (f[0])
                        {
                            case '@':
                                int varIdx;
                                // For "@0_2", the text before '_' gives varIdx 0 and the text
                                // after gives factorIdx 2. A failed TryParse leaves the index at
                                // 0.
                                int.TryParse(GameUtil.BeginValInSplit(f.Substring(1), '_'), out varIdx);
                                int factorIdx;
                                int.TryParse(GameUtil.EndValInSplit(f.Substring(1), '_'), out factorIdx);
                                float rawVal;
                                // The first line of command varIdx is split on spaces and word
                                // factorIdx is read, with "1" as the fallback argument to ReadOr.
                                // An unparsable word adds 0.
                                float.TryParse(GameUtil.ReadOr<string>(cmdList[varIdx][0].Split(' '), factorIdx, "1"), out rawVal);
                                value += rawVal;
                                break;
                            case '&':
                                value += StatCalculator.CalcVarValue(CardVar, f.Substring(1));
                                break;
                            default:
                                value += StatCalculator.CalcStat(CardVar, GameUtil.ParseEnum<SkillStats>(f, ""), 1f);
                                break;
                        }
                    }
                    // Worked case: "$@0_1+@1_0" with command 0 reading "a 5" and command 1 reading
                    // "3". The factors give 5 + 3, so the float 8 is stored.
                    rawObjs[i] = value;
                }
                return rawObjs;
            });
            // Outside battle, the cost is refreshed first and only appended when the cost count
            // exceeds 1. In battle, the cast value is appended when the cast count is positive.
            // The format "#0.00000000" turns 1.5 into "1.50000000".
            if (!GameFlow.IsInBattle)
            {
                CardVar.RefreshCost();
                if (CardVar.rCostCount() > 1)
                {
                    rawDesc = string.Format("{0} cost : {1:#0.00000000}", rawDesc, CardVar.rCostValue());
                }
            }
            else if (CardVar.rCastCount() > 0)
            {
                rawDesc = string.Format("{0} cast : {1:#0.00000000}", rawDesc, CardVar.rCastValue());
            }
            _cardDesc.text = GameUtil.LookupText(rawDesc, 112);
            switch (GameUtil.BeginValInSplit(CardVar.rCardTypeExceptImg(), '\uFFF2'))
            {
                case "all":
                    _trueName.text = "/playerData";
                    break;
                case "game":
                    _trueName.text = "isItemNum";
                    break;
                case "提示":
                    _trueName.text = "ui_backpack";
                    break;
                case ">":
                    _trueName.text = "productList";
                    break;
                default:
                    _trueName.text = "pfb/gridMisc/";
                    break;
            }
        }


        //＞＞num:2

        void SetEquipVisibility(bool show1, bool show3)
        {
            // show1 toggles all three stat rows together. The equip frame is always hidden here
            // and the close button always shown.
            ObjectUtil.SetActive(AtkText.transform.parent.gameObject, show1);
            ObjectUtil.SetActive(_parry.transform.parent.gameObject, show1);
            ObjectUtil.SetActive(HpText.transform.parent.gameObject, show1);
            ObjectUtil.SetActive(_equipFrame, false);
            ObjectUtil.SetActive(_btnEquip, show3);
            ObjectUtil.SetActive(_btnEquipClose, true);
        }


        //＞＞num:3

        public override void ShowSettings(object param)
        {
            // Both casts run on the same param. A Save_Card wins first, then a Game_XObj, else the
            // stored index path.
            var card = param as Save_Card;
            if (Ui_Battle.Current().gameObject.activeSelf)
            {
                ObjectUtil.SetActive(_maskScreen, false);
            }
            // 记录展示的卡
            selectedCard = card;
            // Session receives the same value as selectedCard, which is null when param is not a
            // card.
            GameFlow.Session = card;
            var showObj = param as Game_XObj;

            if (card != null)
            {
                // card
                ObjectUtil.SetActive(_btnRemoveCard, LayerUtil.Find("bt") != null && card != SaveStore.CurrentSave && SaveStore.CardList.Contains(card));
                ObjectUtil.SetActive(_btnAddCampHero, LayerUtil.Find("普通的") == null || card == SaveStore.CurrentSave || SaveStore.Camp.Contains(card));
                ObjectUtil.SetActive(_btnAddCampUnit, LayerUtil.Find("队伍中没有人适合这个装备，确定购买吗？") != null && SaveStore.CampUnits.Contains(card));
                ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);
                ObjectUtil.SetActive(LevelUpButton, Ui_Battle.GetPanel().gameObject.activeSelf || LayerUtil.Find("") != null || card.rCardLvUpMatLeft() > -1);
                // obj
                if (card.GetObjCfg() != null)
                {
                    ShowRandomCard(card);
                }
                else
                {
                    ShowSkillCard(card);
                }
                // IndexOf records the card's position in cardList. The null-parameter branch later
                // reads cardList at this index to show the card again.
                selectedIndex = cardList.IndexOf(card);
            }
            else if (showObj != null)
            {
                ObjectUtil.SetActive(_btnRemoveCard, true);
                ObjectUtil.SetActive(_btnAddCampHero, true);
                ObjectUtil.SetActive(_btnAddCampUnit, false);
                ObjectUtil.SetActive(_btnDismissUnit, false);
                ObjectUtil.SetActive(LevelUpButton, false);
                ShowObject(showObj);
            }
            else
            {
                // With no parameter, every action button is shown. The card at selectedIndex
                // becomes both selectedCard and the session before ShowEquipped draws it.
                ObjectUtil.SetActive(_maskSmall, true);
                ObjectUtil.SetActive(_btnRemoveCard, true);
                ObjectUtil.SetActive(_btnAddCampHero, true);
                ObjectUtil.SetActive(_btnAddCampUnit, true);
                ObjectUtil.SetActive(_btnDismissUnit, true);
                selectedCard = cardList[selectedIndex];
                GameFlow.Session = selectedCard;
                ObjectUtil.SetActive(LevelUpButton, Ui_Battle.GetInstance().gameObject.activeSelf ||
                    selectedCard.rCardLvUpCostLeft() > -1);
                ShowEquipped(selectedCard);
            }
        }


        //＞＞num:6

        public void ShowLevelUpCost()
        {
            // An index of -1 means no level-up step applies, so nothing is shown.
            int costIdx = selectedCard.rLvUpCostIdx();
            if (costIdx == -1)
            {
                return;
            }
            // 卡牌等级升级材料花费
            KeyValI[] costList = selectedCard.CalcCosts(costIdx);
            // A null or empty cost list skips the material box and opens the skill panel directly.
            if (costList == null || costList.Length == 0)
            {
                ShowSkillPanel();
                return;
            }
            StatCalculator.ShowMaterialBox(costList, 1062f, () =>
            {
                // After the material box callback fires, each cost item is deducted. Keys with an
                // object config remove _val matching non-skill cards one at a time. For key 7 with
                // _val 2, two cards with id 7 leave CardList. Other keys lower the pack count by
                // _val.
                foreach (var item in costList)
                {
                    if (ObjectConfig.Inst.GetFront_Internal(item._key) != null)
                    {
                        for (int i = 0; i < item._val; i++)
                        {
                            var source = SaveStore.CardList.Find(val => !val.rIsSkillCard &&
                                val.rObjCfg._id == item._key);
                            SaveStore.CardList.Remove(source);
                        }
                    }
                    else
                    {
                        SaveStore.AddPack(item._key, -item._val);
                    }
                }
                // The card list is redrawn so the removed materials disappear.
                ShowCards();
            });
        }


        //＞＞num:7+10

        public void ShowEquipButtons()
        {
            // The equip button, close button and frame are all shown.
            ObjectUtil.SetActive(_btnEquip, true);
            ObjectUtil.SetActive(_btnEquipClose, true);
            ObjectUtil.SetActive(_equipFrame, true);
        }


        //＞＞num:10

        public void ShowUnequipButtons()
        {
            // Same as ShowEquipButtons except the equip button is hidden; the close button and
            // frame stay visible.
            ObjectUtil.SetActive(_btnEquip, false);
            ObjectUtil.SetActive(_btnEquipClose, true);
            ObjectUtil.SetActive(_equipFrame, true);
        }
        #endregion[function]
        //＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞＞←左
    } //class

} //namespace
