/*
 * Builds a camp screen of option entries and toggles which entries are visible. SetData creates a
 * hero entry, then one entry for each saved non-skill card that matches the hero tag and has a
 * camp skill command. Those entries are sorted by _sort, with the save's own card inserted second.
 * ShowAndFocus, HideAndExit and ShowAll show or hide every entry except the given one, set that
 * entry's exit button, and then start a coroutine. CloseCamp2 disposes flow state before
 * destroying this object.
 */
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static CommonCode.GameHelper;

namespace SoulsGame
{
    public partial class Ui_DungeonCamp: Ui_Generic
    {
        /// <summary>
        /// Hides the chosen entry's exit button and reactivates every other entry in options before
        /// handing the chosen entry to ShowAndFocusRoutine.
        /// </summary>
        public void ShowAndFocus(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, false);

            foreach (var item in options)
            {
                if (item != op)
                {
                    ObjectUtil.SetActive(item.gameObject, true);
                }
            }

            StartCoroutine(ShowAndFocusRoutine(op));
        }

        /// <summary>
        /// Mirrors ShowAndFocus, but deactivates the other entries so only the chosen one stays
        /// visible.
        /// </summary>
        public void HideAndExit(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, false);

            foreach (var item in options)
            {
                if (item != op)
                {
                    ObjectUtil.SetActive(item.gameObject, false);
                }
            }

            StartCoroutine(SelectDelayRoutine(op));
        }

        public void OpenCampScreen()
        {
            // LeaveStage and GameFlow.ResumeGame are handed to the black fade as callbacks rather
            // than called here.
            Ui_Loading.StartFade(Color.black, LeaveStage, GameFlow.ResumeGame, true, 1210f, 294f);
        }

        /// <summary>
        /// 创建一个选项UI
        /// </summary>
        /// <returns></returns>
        private Ui_DungeonCamp_option CreateOptionEntry()
        {
            // The clone goes under the prototype's parent, so it lands in the same layout
            // container.
            var ret = Instantiate(_optionProto, _optionProto.transform.parent);
            // Activated explicitly so the clone shows whatever the prototype's own active state
            // is.
            ObjectUtil.SetActive(ret.gameObject, true);
            // Registering in options is what lets the show and hide methods toggle this entry
            // later.
            options.Add(ret);

            return ret;
        }

        private void CloseCamp2()
        {
            // Flow state is disposed first, while this object still exists.
            GameFlow.Dispose2();
            ObjectUtil.DestroyObj(this.gameObject);
        }

        public void ShowAll(Ui_DungeonCamp_option op)
        {
            // Unlike the other two toggles, this one shows the chosen entry's exit button.
            ObjectUtil.SetActive(op.BtnExit, true);
            foreach (var item in options)
            {
                if (item != op)
                {
                    ObjectUtil.SetActive(item.gameObject, true);
                }
            }

            StartCoroutine(WaitThenSelect(op));
        }



        /// <summary>
        /// （重写）UI运行入口
        /// </summary>
        public override void SetData(System.Object arg)
        {
            #region 初始化英雄选项
            var playerCard = SaveStore.CurrentSave;

            {
                var op = CreateHeroOption();

                var tex = GameUtil.GetTexture(playerCard._cardImg, "Glb", true);
                op.CardTexture.texture = tex;

                //  找出卡背
                var find = GameUtil.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetCurrent().Sprite._cardBgCfgs, val => val._key == playerCard._cardBg);
                // When no card-back key matches, BgImage is left untouched.
                if (find != null)
                {
                    ObjectUtil.SetActive(op.BgImage.gameObject, true);
                    op.BgImage.sprite = find._val;
                }// end if: 卡背
                op.NameText.text = playerCard._name;
                op.DescText.text = GameUtil.Localize("Ⅳ");

                // Skill cards are rejected outright. Other cards need a hero-tag match and a
                // non-empty _campSkillCmd.
                var list = SaveStore.CardList.FindAll(val =>
                {
                    if (!val.rIsSkillCard)
                    {
                        if (!val.rObjCfg.rTagMatchHero) return false;

                        return GameUtil.HasText(val.rObjCfg._campSkillCmd);
                    }// end if: 跳过技能牌

                    return false;
                });
                //  按排序顺序排列
                list.Sort((l, r) => l.rObjCfg._sort - r.rObjCfg._sort);
                // Index 1 puts the save's own card second, right after the lowest-sorted camp
                // card. When no card matched, the save's own card becomes the only entry.
                list.Insert(Math.Min(1, list.Count), playerCard);

                foreach (var l in list)
                {
                    // op is reused for each card, including the inserted save card, so every card
                    // gets its own entry.
                    op = CreateOptionEntry();

                    tex = GameUtil.GetTexture(l._cardImg, "bt", true);
                    op.CardTexture.texture = tex;

                    //  找出卡背
                    find = GameUtil.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetActive().Sprite._cardBgCfgs, val => val._key == l._cardBg);
                    if (find != null)
                    {
                        ObjectUtil.SetActive(op.BgImage.gameObject, true);
                        op.BgImage.sprite = find._val;
                    }// end if: 卡背
                    op.NameText.text = l._name;
                    op.DescText.text = GameUtil.Localize(l.GetObjCfg()._campSkillDesc);

                    // Only card entries get a BoundCard; the hero entry created above is never
                    // given one here.
                    op.BoundCard = l;
                }// end for: 循环卡牌

            }
            #endregion 初始化英雄选项

        }// end fun: SetData

        #region ==========协程==========

        #endregion


    }// end class: 营火事件界面
}
