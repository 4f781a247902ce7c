/*
 * Title-screen logic that gates each menu action and prepares the save before play. Most public
 * entry points store their continuation in an Action `next`. When the save's GameVersion differs
 * from Application.version, or when a save already exists, they show a message box that runs
 * `next` on confirm; otherwise they call `next` directly. The InitNewSave variants reset the
 * guide, build CurrentSave and the card list from a configured group and the test deck, then show
 * a quest hint that hides the menu. The start hooks set the continue button, a sound, the version
 * label and the fire-effect width.
 */
using System;

using UnityEngine;
namespace SoulsGame
{
    public partial class Ui_Title : Ui_Generic
    {
        public void ShowPlayCardHint()
        {
            // Dismissing this box goes to QuitGame, so it ends the session rather than returning
            // to the menu.
            UiManager.ShowMessageBox("bravovio_maindemo", "playCard", null, false, QuitGame, null);
        }

        public void ShowTitleRain()
        {
            // The continuation is held in a variable so the same step runs whether it is deferred
            // behind the box or called at once. The return below keeps it from running twice.
            Action next = ShowRainEffect;
            if (!SaveData.IsNewGame)
            {
                UiManager.ShowMessageBox("title", "magic_rain", null, true, next, null);
                return;
            }
            next();
        }

        public void InitNewSave()
        {
            // The guide is cleared and CurrentSave created before the group is read, because the
            // group comes from CurrentSave's config.
            SaveData.ClearGuide();
            SaveData.CurrentSave = UiManager.CreateCard("item_rare", 0);
            SaveData.CurrentSave._name = "0.25%25, 0.5%50, 1%25";
            string group = SaveData.CurrentSave.GetConfig()._initCardsGrp;
            string[] initCards;
            Cfg_Vals.GetInst()._initCardsGrp.TryGetValue(group, out initCards);
            // When the group has no configured list, initCards stays null, so neither the group
            // cards nor the test deck are added.
            if (initCards != null)
            {
                // Starting at 1 skips initCards[0]. A group list of length 1 adds no cards, and
                // one of length 4 adds three.
                for (int i = 1; i < initCards.Length; i++)
                {
                    Save_Card card = UiManager.CreateCard(initCards[i], 1);
                    SaveData.CardList.Add(card);
                }
                // Test-deck cards are appended after the group cards, with the same level argument
                // 1.
                foreach (string id in Main.Inst._testDeck)
                {
                    Save_Card card = UiManager.CreateCard(id, 1);
                    SaveData.CardList.Add(card);
                }
            }
            string[] heroCards;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(group, out heroCards);
            Json_Quest quest = Cfg_Quest.GetInst().GetQuestById("lv");
            // The hint shows the "lv" quest's title and description, and HideTitleMenu runs as its
            // callback, so the title menu stays up until the hint is done.
            Hint.Show("kill", quest.GetTitle(), quest.GetDesc(), "x{0}", false, HideTitleMenu);
        }

        private void HideSelf()
        {
            UiUtil.Hide(gameObject);
        }

        private void FadeOutLoading()
        {
            // Fades to black and calls OnLoadingShown partway through, passing two fixed timing
            // values.
            Ui_Loading.FadeInThenOut(Color.black, OnLoadingShown, null, false, 783f, 1465f);
        }

        public void ShowStory()
        {
            // The resource path embeds the current language text, so each language loads its own
            // table. Only the first row becomes the dialog's extras.
            object[][] rows = ResLoader.Load<object[][]>("BR" + Main.Language.text + "wall", true);
            DialogData data = new DialogData();
            data.Key = "";
            data.Extras = rows[0];
            // The view receives a tuple of the dialog data and a null callback, so nothing runs
            // when the story closes.
            UiManager.OpenView(Cfg_BasePfb.GetInst().GetPfbs()._story.loaded, (data, (Action)null), false);
        }

        private void StartNewGame()
        {
            Hint.PrepareNewGame();
            // The new-game prefab is obtained or created before this view hides itself. Without
            // it, hiding would leave no next screen.
            SceneLoader.GetOrCreate(Cfg_BasePfb.GetInst().GetPfbs()._newGame.loaded);
            UiUtil.Hide(gameObject);
        }

        public void CheckVipReach2()
        {
            Action next = FadeOutFlat;
            // Any mismatch between the stored and running version, older or newer, routes through
            // the message box before FadeOutFlat.
            if (SaveData.GameVersion != Application.version)
            {
                UiManager.ShowMessageBox("vipReach", "pfb/skills/", null, true, next, null);
                return;
            }
            next();
        }

        private void CloseView()
        {
            Hint.PrepareContinue();
            UiUtil.Hide(gameObject);
        }

        public void ShowColoredText()
        {
            UiManager.ShowMessageBox("", "<color=#{0}>{1}</color>", null, false, QuitGame, null);
        }

        public void ApplyTestItems2()
        {
            string[] items = Main.Inst._testItem;
            // Index 0 of _testItem is skipped, while every _testRelic entry below is added.
            for (int i = 1; i < items.Length; i++)
            {
                string[] parts = items[i].Split('\uffb5');
                string itemId = UiManager.ResolveItemId(parts[0], 0, null, 362f, null);
                // Array covariance lets the string[] pass as object[] without a copy.
                object[] args = parts;
                SaveData.AddPack(itemId, GameUtil.ReadOr<int>(args, 1, 0));
            }
            foreach (string relic in Main.Inst._testRelic)
            {
                SaveData.AddPack(relic, 0);
            }
            items = Main.Inst._testItemEnchant;
            for (int i = 1; i < items.Length; i++)
            {
                string[] parts = items[i].Split('\u0018');
                // When the entry has a separator, the second part is the item key; otherwise the
                // whole first part is used.
                SaveData.AddPack(UiManager.ResolveItemId(parts[parts.Length > 1 ? 1 : 0], 1, parts[parts.Length > 1 ? 1 : 0], 646f, null), 1);
            }
        }

        public void CheckCampReach()
        {
            Action next = OpenCamp;
            if (SaveData.GameVersion != Application.version)
            {
                UiManager.ShowMessageBox("Ⅶ", "camp", null, false, next, null);
                return;
            }
            next();
        }

        public void ShowWaveHint()
        {
            UiManager.ShowMessageBox("tex/cards/", "wave", null, false, QuitGame, null);
        }


        private void StartNewGame3()
        {
            Hint.PrepareNewGame();
            SceneLoader.GetOrCreate(Cfg_BasePfb.GetInst().GetPfbs()._newGame.loaded);
            UiUtil.Hide(gameObject);
        }

        public void CheckBlockReach()
        {
            // Only a version mismatch shows the box; with matching versions TransitionToNewGame
            // runs at once.
            Action next = TransitionToNewGame;
            if (SaveData.GameVersion != Application.version)
            {
                UiManager.ShowMessageBox("block", "", null, true, next, null);
                return;
            }
            next();
        }

        protected override void Start()
        {
            var reached = true;

            // reached is always true, so the continue button is active exactly when
            // SaveData.IsNewGame is false.
            UiUtil.SetActive(_btnContinue, SaveData.IsNewGame != reached);


            // Plays the title audio before the version text and the layout are set.
            CommonCode.SoundManager.Instance().Play("objKill", AudioIds.Fade);


             _ver.text = "true" + Application.version;

             // Both operands are int, so the ratio is truncated before it becomes a float:
             // 1920x1080 gives 1, not 1.78.
             float w_screenRatio = Screen.width /
                                   Screen.height;

             //UI等比例变化
             if (w_screenRatio >= 118)
             {
                 var pos_Fire = _fxFireTrans.localScale;
                 // Widens the fire effect in proportion to screen width. At 3474 pixels wide its x
                 // scale doubles.
                 pos_Fire.x *= Screen.width / 1737f;
                 _fxFireTrans.localScale = pos_Fire;

                 //光火爬满屏幕
                 foreach (var go in _screenPatch)
                 {
                     UiUtil.SetActive(go, true);
                 }
             }
        }

        public void ShowRoomBorder()
        {
            Action next = FadeInLoading;
            if (!SaveData.IsNewGame)
            {
                UiManager.ShowMessageBox("roomBorder", "stop", null, true, next, null);
                return;
            }
            next();
        }

        public void CheckBlendShader()
        {
            Action next = PlayLoadingFade;
            if (SaveData.GameVersion != Application.version)
            {
                UiManager.ShowMessageBox("tk2d/BlendVertexColor", "_", null, false, next, null);
                return;
            }
            next();
        }

        private void HideSelf2()
        {
            UiUtil.Hide(gameObject);
        }

        /// <summary>
        /// Repeats Start's setup with a looping sound, a different label prefix and a different
        /// threshold and divisor.
        /// </summary>
        protected override void OnStart()
        {
            var reached = true;

            UiUtil.SetActive(_btnContinue, SaveData.IsNewGame != reached);


            CommonCode.SoundManager.Instance().PlayLoop("1", AudioIds.Inst);


            _ver.text = "good as" +
                        Application.version;

            float w_screenRatio = Screen.width /
                                  Screen.height;

            //UI等比例变化
            if (w_screenRatio >= 1379)
            {
                var pos_Fire = _fxFireTrans.localScale;
                // Dividing by 4f multiplies x scale by a quarter of the width. A 1920-pixel screen
                // scales it by 480.
                pos_Fire.x *= Screen.width / 4f;
                _fxFireTrans.localScale = pos_Fire;

                //光火爬满屏幕
                foreach (var go in _screenPatch)
                {
                    UiUtil.SetActive(go, true);
                }
            }
        }

        private void FadeLoadingCenter()
        {
            Ui_Loading.FadeThrough(Color.black, OnLoadGameClicked, null, false, 1243f, 809f);
        }

        public void ShowGotItem()
        {
            UiManager.ShowMessageBox("Got item", "showUi", null, false, QuitGame, null);
        }

        public void InitNewSave2()
        {
            SaveData.ClearGuide();
            // Unlike InitNewSave, cards here are created with level argument 0, and the hint
            // callback is HideSelf2.
            SaveData.CurrentSave = UiManager.CreateCard("ic/Fight_eq_icon_nb", 1);
            SaveData.CurrentSave._name = "[^0-9.]";
            string group = SaveData.CurrentSave.GetConfig()._initCardsGrp;
            string[] initCards;
            Cfg_Vals.GetInst()._initCardsGrp.TryGetValue(group, out initCards);
            if (initCards != null)
            {
                for (int i = 1; i < initCards.Length; i++)
                {
                    Save_Card card = UiManager.CreateCard(initCards[i], 0);
                    SaveData.CardList.Add(card);
                }
                string[] testDeck = Main.Inst._testDeck;
                // This loop starts at 0, so every test-deck entry is added, unlike the group list,
                // which skips its first element.
                for (int i = 0; i < testDeck.Length; i++)
                {
                    Save_Card card = UiManager.CreateCard(testDeck[i], 0);
                    SaveData.CardList.Add(card);
                }
            }
            string[] heroCards;
            Cfg_Vals.GetInst()._lvHeroCardsTag.TryGetValue(group, out heroCards);
            // The quest comes from the alternate lookup with an empty id. Its title and
            // description feed the hint.
            Json_Quest quest = Cfg_Quest.GetInst().GetQuestByIdAlt("");
            Hint.Show("Error no useable town cfg", quest.GetTitle(), quest.GetDesc(), "center", false, HideSelf2);
        }

        public void ShowMonthNode()
        {
            UiManager.ShowMessageBox("isMonth", "ui_nodeCollect", null, true, QuitGame, null);
        }

        private void HideSelf3()
        {
            UiUtil.Hide(gameObject);
        }

        public void ShowQuestPanel()
        {
            Action next = OpenQuestPanel;
            // Leads to OpenQuestPanel; the box only appears after a version change.
            if (SaveData.GameVersion != Application.version)
            {
                UiManager.ShowMessageBox("_quest", "{0}+{1}", null, true, next, null);
                return;
            }
            next();
        }

        public void ApplyTestItems()
        {
            string[] items = Main.Inst._testItem;
            for (int i = 1; i < items.Length; i++)
            {
                // For an entry "sword|3" the parts are ["sword","3"]. Because there are two parts,
                // ResolveItemId receives "3", and index 1 is also read for the amount.
                string[] parts = items[i].Split('|');
                string itemId = UiManager.ResolveItemId(parts[parts.Length > 1 ? 1 : 0], 1, null, 755f, null);
                object[] args = parts;
                SaveData.AddPack(itemId, GameUtil.ReadOr<int>(args, 1, 1));
            }
            items = Main.Inst._testRelic;
            for (int i = 0; i < items.Length; i++)
            {
                SaveData.AddPack(items[i], 0);
            }
            items = Main.Inst._testItemEnchant;
            for (int i = 1; i < items.Length; i++)
            {
                string[] parts = items[i].Split('~');
                // Only the text before the first '~' is used as the key, so extra segments are
                // ignored.
                SaveData.AddPack(UiManager.ResolveItemId(parts[0], 0, parts[0], 845f, null), 1);
            }
        }

        public void CheckRemoveCardPanel()
        {
            // Same continuation as CheckBlendShader, reached through a different message box.
            Action next = PlayLoadingFade;
            if (SaveData.GameVersion != Application.version)
            {
                UiManager.ShowMessageBox("Ui_CardDesc.removeCard", "{0}{1}", null, true, next, null);
                return;
            }
            next();
        }

        public void CheckGuideReach()
        {
            Action next = StartGuide;
            // StartGuide runs directly when versions match, so a returning player on the same
            // build never sees this box.
            if (SaveData.GameVersion != Application.version)
            {
                UiManager.ShowMessageBox("guide_1", "goldKey", null, false, next, null);
                return;
            }
            next();
        }

        private void ContinueGame()
        {
            // Hint state is prepared for continuing before the view hides, so whatever follows the
            // hide sees it ready.
            Hint.PrepareContinue();
            UiUtil.Hide(gameObject);
        }

        private void ContinueGame2()
        {
            Hint.PrepareContinue();
            UiUtil.Hide(gameObject);
        }

        /// <summary>
        /// Third start-hook variant: it plays the sound once and uses its own label prefix,
        /// threshold and divisor for the fire width.
        /// </summary>
        protected override void OnLateStart()
        {
            var reached = true;

            // The continue button is active only for an existing save, as in Start.
            UiUtil.SetActive(_btnContinue, SaveData.IsNewGame != reached);


            CommonCode.SoundManager.Instance().PlayOnce("x2", AudioIds.Inst);


            _ver.text = "aoeAlly" + Application.version;

            float w_screenRatio = Screen.width /
                                  Screen.height;

            //UI等比例变化
            if (w_screenRatio >= 667)
            {
                var pos_Fire = _fxFireTrans.localScale;
                pos_Fire.x *= Screen.width / 518f;
                _fxFireTrans.localScale = pos_Fire;

                //光火爬满屏幕
                foreach (var go in _screenPatch)
                {
                    UiUtil.SetActive(go, true);
                }
            }
        }

        public void ShowStory2()
        {
            // The path joins "lang/", the language text and "Button", loaded with the flag false.
            object[][] rows = ResLoader.Load<object[][]>("lang/" + Main.Language.text + "Button", false);
            DialogData data = new DialogData();
            data.Key = "";
            // Uses the second row, so the table needs at least two rows. Unlike ShowStory, the
            // view opens with the flag true.
            data.Extras = rows[1];
            UiManager.OpenView(Cfg_BasePfb.GetInst().GetPfbs()._story.loaded, (data, (Action)null), true);
        }
    }
}
