/*
 * Title-screen button handlers and debug helpers for a partial UI class. Several handlers wrap a
 * transition method in a callback, then either run it at once or hand it to a message box,
 * depending on GameState.IsNewGame or on whether Application.version differs from the stored
 * GameState.GameVersion. The transitions call Ui_Loading.colorInOut with black, a main callback,
 * an optional second callback, a flag and two numbers. Test handlers read Main.CurrentTestData or
 * Main.CurrentTestEvt to add items to the pack, build a starting deck and enter a room, or parse
 * JSON into a ConfigEntry shown through the story UI.
 */
using JsonFx.Json;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

namespace SoulsGame
{
    /// <summary>
    /// ui界面
    /// </summary>
    public partial class Ui_Title : Ui_Generic
    {
        /// <summary>
        /// after btn click
        /// </summary>
        public void ui_btnClickFunc()
        {
            // The callback is built once so both branches lead to the same transition; when the
            // game is not new it goes to the message box as that box's callback instead of running
            // here.
            System.Action cb = new System.Action(PlayLoadingTransition);
            if (!GameState.IsNewGame)
            {
                CardDraw.ShowMessageBox("_m", "end", null, false, cb, null);
            }
            else
            {
                cb();
            }

        }

        private void CloseAndDestroy()
        {
            // GameFlow is closed before the title object is destroyed, the same order used by
            // ClearAndDestroy.
            GameFlow.Close();
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void ui_btnClickFunc2()
        {
            System.Action cb = new System.Action(ContinueGame);
            // A saved version that differs from the running build goes through a message box, with
            // true as the fourth argument; matching versions continue directly.
            if (Application.version != GameState.GameVersion)
            {
                CardDraw.ShowMessageBox("无法行动", "", null, true, cb, null);
            }
            else
            {
                cb();
            }

        }

        public void ConfirmAbandonOutpost()
        {
            // TitleHandlers.Instance is read when this line runs, so its QuitGame is bound at
            // click time.
            CardDraw.ShowMessageBox("确定永久放弃这个据点吗？", "isAlly", null, true, new System.Action(TitleHandlers.Instance.QuitGame), null);
        }

        private void DestroyWindow()
        {
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        public void RefreshCardsDisplay()
        {
            // The JSON source string is a fixed prefix, the test event text and a suffix joined
            // together. Row 1 is used, so the parsed result needs at least two rows or indexing
            // throws.
            object[][] objCards = ResourceLoader.FromJson<object[][]>("objCards update : {0}" + Main.CurrentTestEvt.text + "zzz", false);
            ConfigEntry data = new ConfigEntry();
            data.Key = "soul";
            data.Extras = objCards[1];
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._story.loaded, (data, (System.Action)null), false);
        }

        private void PlayLoadingTransition()
        {
            // Only a main callback is given; the second one is null.
            Ui_Loading.colorInOut(Color.black, new Action(ReturnToTitle), null, true, 1467f, 777f);
        }

        public void ShowStoryDesc()
        {
            object[][] objCards = ResourceLoader.FromJson<object[][]>("tex/ui/" + Main.CurrentTestEvt.text + "zzz", true);
            ConfigEntry data = new ConfigEntry();
            data.Key = "_desc";
            data.Extras = objCards[0];
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._story.loaded, (data, (System.Action)null), false);
        }

        private void ClearAndDestroy()
        {
            GameFlow.Close();
            ObjectUtil.SafeDestroy(gameObject);
        }

        [Button]
        public void ui_btnTestItem()
        {
            foreach (string item in Main.CurrentTestData._testItem)
            {
                // Each entry has the form id#count, so "abc#3" splits into ["abc", "3"]. The count
                // comes from ReadOr at index 1, with 1 passed as the fallback.
                string[] parts = item.Split(new char[] { '#' });
                string itemId = CardDraw.BuildItemKey(parts[0], 0, null, 0.65f, null);
                GameState.AddPack(itemId, UnityExtensions.ReadOr<int>(parts, 1, 1));
            }
            foreach (string relic in Main.CurrentTestData._testRelic)
            {
                // Relic names are added as they are, one each, without going through BuildItemKey.
                GameState.AddPack(relic, 1);
            }
            foreach (string enchant in Main.CurrentTestData._testItemEnchant)
            {
                string[] parts = enchant.Split(new char[] { '#' });
                // Enchant entries need a part after '#', since parts[1] is passed to BuildItemKey;
                // an entry without '#' throws here.
                GameState.AddPack(CardDraw.BuildItemKey(parts[0], 0, parts[1], 0.65f, null), 1);
            }
        }

        public void ui_btnClickFuncTrade()
        {
            CardDraw.ShowMessageBox("未查找到有关资源：<color=#eb5e9c>{0}{1}</color>", "tex/cards/", null, false, new System.Action(TitleHandlers.Instance.QuitGame), null);
        }

        public void ui_btnBackpack()
        {
            System.Action cb = new System.Action(FadeInLoading);
            if (!GameState.IsNewGame)
            {
                CardDraw.ShowMessageBox("pfb/fx/", "行动中断", null, false, cb, null);
            }
            else
            {
                cb();
            }

        }

        public void CheckVersionForDay()
        {
            System.Action cb = new System.Action(PlayLoadingFade);
            if (Application.version != GameState.GameVersion)
            {
                CardDraw.ShowMessageBox("load", "isDay", null, false, cb, null);
            }
            else
                cb();

        }

        private void PlayFadeTransition()
        {
            // LoadNewGameState runs as the main callback and ShowTownGuide as the second.
            Ui_Loading.colorInOut(Color.black, new Action(LoadNewGameState),
                new Action(TitleHandlers.Instance.ShowTownGuide), true, 788f, 1530f);
        }

        private void EnterNewGame()
        {
            // The flow is started before the new-game UI is created and the title object removed.
            GameFlow.Begin();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._newGame.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void TestSelfAction()
        {
            System.Action cb = new System.Action(ui_btnTest);
            if (!GameState.IsNewGame)
            {
                CardDraw.ShowMessageBox("test", "self", null, false, cb, null);
            }
            else
            {
                cb();
            }
        }

        public void SetupEffectDeck()
        {
            // State is reset before the player card and collection are rebuilt.
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("pfb/fx/", 1);
            GameState.PlayerStats._name = "";
            string grpKey = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] InitCardsGrp;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(grpKey, out InitCardsGrp);
            string[] heroCardsTag;
            Json_Quest location1;
            if (InitCardsGrp != null)
            {
                // The loop starts at index 1, so element 0 of the group is skipped; a group of
                // four adds elements 1 to 3. The test deck is only added when the group key was
                // found.
                for (int i = 1; i < InitCardsGrp.Length; i++)
                {
                    Save_Card card = CardDraw.CreateCard(InitCardsGrp[i], 1);
                    GameState.CardCollection.Add(card);
                }
                foreach (string item in Main.CurrentTestData._testDeck)
                {
                    Save_Card card = CardDraw.CreateCard(item, 1);
                    GameState.CardCollection.Add(card);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(grpKey, out heroCardsTag);
            // The quest's monster and drop lists feed EnterRoom, which gets DeactivateTitleRoot as
            // its callback.
            location1 = Cfg_Quest.Inst.GetQuestByIdAlt("testPlayer");
            GameFlow.EnterRoom("{0}{1}", location1.GetMonList(), location1.GetDropList(), "_desc", false, new System.Action(DeactivateTitleRoot));
        }

        private void PlayStartFade()
        {
            // This differs from the other fades in resuming through ContinueGame and passing false
            // as the flag.
            Ui_Loading.colorInOut(Color.black, new Action(ContinueGame),
                new Action(TitleHandlers.Instance.ShowTownGuide), false, 1370f, 1593f);
        }

        public void ShowCardImage()
        {
            // Row 0 of the parsed data becomes the entry's extras, as in ShowStoryDesc.
            object[][] objCards = ResourceLoader.FromJson<object[][]>("hp" + Main.CurrentTestEvt.text + "cardImg", true);
            ConfigEntry data = new ConfigEntry();
            data.Key = "";
            data.Extras = objCards[0];
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._story.loaded, (data, (System.Action)null), false);
        }

        private void PlayLoadingFade()
        {
            // Same callbacks as PlayFadeTransition, with different numeric arguments.
            Ui_Loading.colorInOut(Color.black, new Action(LoadNewGameState),
                new Action(TitleHandlers.Instance.ShowTownGuide), true, 380f, 619f);
        }
    }
}
