/*
 * Starts a new game from the OK button: it rejects an empty name or one equal to LastCharName,
 * resets the game state, builds the named player from the selected card, applies the configured
 * hero values and starting card group, sets the opening quest, and enters the opening room with
 * that quest's monsters and drops.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using DG.Tweening;
using JsonFx.Json;

namespace SoulsGame {
    public partial class Ui_NewGame : Ui_Generic {
        #region BtnEvent
        /// <summary>
        /// 点击OK开始游戏
        /// </summary>
        public void ui_btnOk() {
            // 判断是否输入用户名
            if (_charName.text.Length < 1 || _charName.text == LastCharName) {
                LayerUtil.ShowMessage("请输入主角名字", default(Color), true);
                // The check runs before ResetGame, so a rejected name leaves the current game
                // state untouched.
                return;
            }

            // 保存游戏名字
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;
            // The hero's data (leadership …) start at their configured values.
            int[] heroData = Cfg_Vals.Inst._heroDataInit;
            // Array index i is cast to OfficerAbility, so the config array's order must follow the
            // enum's order.
            for (int i = 0; i < heroData.Length; i++) GameState.SetHeroValue((OfficerAbility)i, heroData[i]);

            // 初始卡牌
            string key = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] arrCards;
            // On a missing key TryGetValue sets arrCards to null, so no starting cards are added.
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(key, out arrCards);
            if (arrCards != null) {
                foreach (string cardId in arrCards) {
                    Save_Card card = CardDraw.CreateCard(cardId, 0);
                    GameState.CardCollection.Add(card);
                }
            }

            // 升级之力的星环卡牌
            string[] arrLvHeroCards;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(key, out arrLvHeroCards);

            // 任务
            Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);

            // The room is entered last, after player, cards and quest are all set.
            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "kill", true, new Action(_closeOnBack));
        }
        #endregion
    }
}
