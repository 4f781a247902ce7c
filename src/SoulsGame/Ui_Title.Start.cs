/*
 * Drives the title screen: view callbacks refresh the Continue button, background music and
 * version label, and on very wide screens stretch the fire effect and toggle screen patches.
 * Button handlers either run an action at once or route it through a message box, depending on
 * whether a save exists (GameState.IsNewGame) or the saved GameVersion differs from
 * Application.version. Guide starters reset GameState, create a player card, fill CardCollection
 * from the hero's initial card group and Main.CurrentTestData, then enter a room built from a
 * quest. Fade helpers pass their follow-up action to Ui_Loading.colorInOut, and some handlers are
 * cached lazily in Ui_Title.TitleHandlers.
 */
using CommonCode;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
    /// <summary>
    /// 菜单界面加载入口
    /// </summary>
    public partial class Ui_Title : Ui_Generic {

        /// <summary>
        /// Order matters here: GameState is reset first, then PlayerStats is assigned, because
        /// heroId below is read from the new player card's config.
        /// </summary>
        public void StartObjEnterGuide() {
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("objEnter", 1);
            GameState.PlayerStats._name = "bravovio_magic2";
            string heroId = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] initCards;
            // If heroId has no entry, initCards stays null and the whole fill block is skipped,
            // including the test deck cards.
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(heroId, out initCards);
            string[] heroCards;
            Json_Quest quest;
            if (initCards != null) {
                // The loop starts at index 1, so the group's first entry is not added; a group of
                // 4 ids adds 3 cards, each created with argument 0.
                for (int i = 1; i < initCards.Length; i++) {
                    Save_Card card = CardDraw.CreateCard(initCards[i], 0);
                    GameState.CardCollection.Add(card);
                }
                string[] testDeck = Main.CurrentTestData._testDeck;
                for (int i = 0; i < testDeck.Length; i++) {
                    Save_Card card = CardDraw.CreateCard(testDeck[i], 1);
                    GameState.CardCollection.Add(card);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(heroId, out heroCards);
            // The quest's monster and drop lists become the room contents, and DeactivateTitleRoot
            // is handed to EnterRoom as its callback.
            quest = Cfg_Quest.Inst.GetQuestByIdAlt("ParticleSysDisplayCanvas");
            GameFlow.EnterRoom("Unknown", quest.GetMonList(), quest.GetDropList(), "_desc", false, new Action(DeactivateTitleRoot));
        }

        private void FadeOutToLoading() {
            // Fades to black and hands ContinueGame to the loading screen as the action to run; no
            // second action is given.
            Ui_Loading.colorInOut(Color.black, new Action(ContinueGame), null, false, 1411f, 299f);
        }

        protected void OnViewInit() {
            // Continue is only offered when a save exists.
            var b = !GameState.IsNewGame;
            ObjectUtil.SetActive(_btnContinue, b);
            SoundManager.Instance.PlayBgmGroupQueued("", FadeMode.Inst);
            _ver.text = "no file : " + Application.version;
            // Screen.width / Screen.height is integer division, so 1920x1080 gives 1; the branch
            // needs the width to be at least 1336 times the height.
            if (Screen.width / Screen.height >= 1336) {//宽高比太大,尺寸小屏幕 按比例调大
                var sc = _fxFireTrans.localScale;
                // Float division here: a width of 2646 gives a factor of 2, doubling the fire
                // effect's x scale while y and z keep their values.
                sc.x *= Screen.width / 1323f;
                _fxFireTrans.localScale = sc;
                // Starting at index 1 leaves the first screen patch in its current state and hides
                // the rest.
                for (int i = 1; i < _screenPatch.Length; i++) {
                    ObjectUtil.SetActive(_screenPatch[i], false);
                }
            }
        }

        private void FadeToTitle() {
            // The ?? stores the ShowTownGuide delegate in TitleHandlers.QuitHandler on first use,
            // so later calls, including FadeToTitleInstant, reuse the same Action.
            Ui_Loading.colorInOut(Color.black, new Action(LoadNewGameState), Ui_Title.TitleHandlers.QuitHandler ?? (Ui_Title.TitleHandlers.QuitHandler = new Action(Ui_Title.TitleHandlers.Instance.ShowTownGuide)), false, 1178f, 109f);
        }

        public void ShowWorldPosGuide() {
            // The resource key is built by placing the current test event text between a prefix
            // and a suffix; only the first row becomes the entry's extras.
            object[][] rows = ResourceLoader.FromJson<object[][]>("icon" + Main.CurrentTestEvt.text + "path", true);
            ConfigEntry entry = new ConfigEntry();
            entry.Key = "/worldPos";
            entry.Extras = rows[0];
            // The story UI receives a boxed tuple of the entry and a null Action.
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._story.loaded, (object)new ValueTuple<ConfigEntry, Action>(entry, null), true);
        }

        public void LoadTestItems() {
            string[] relics;
            int i;
            foreach (string item in Main.CurrentTestData._testItem) {
                // Each test item is split on 'M': part 0 builds the item key, and ReadOr gets
                // index 1 with fallback 1, so an entry without 'M' has only index 0.
                string[] parts = item.Split(new char[] { 'M' });
                string itemId = CardDraw.BuildItemKey(parts[0], 1, null, 1588f, null);
                object[] args = parts;
                GameState.AddPack(itemId, UnityExtensions.ReadOr<int>(args, 1, 1));
            }
            relics = Main.CurrentTestData._testRelic;
            // Every relic id is added as a pack with count 1.
            for (i = 0; i < relics.Length; i++) {
                GameState.AddPack(relics[i], 1);
            }
            string[] enchants = Main.CurrentTestData._testItemEnchant;
            for (i = 1; i < enchants.Length; i++) {
                string[] parts = enchants[i].Split(new char[] { '\uFFC0' });
                GameState.AddPack(CardDraw.BuildItemKey(parts[1], 0, parts[0], 773f, null), 1);
            }
        }

        protected void OnViewShow() {
            // Same steps as OnViewInit, with a different music call, label prefix, width threshold
            // and scale divisor.
            var b = !GameState.IsNewGame;
            ObjectUtil.SetActive(_btnContinue, b);
            SoundManager.Instance.PlayBgmGroupQueued("", FadeMode.Inst);
            _ver.text = "\n\n" + Application.version;
            if (Screen.width / Screen.height >= 547) {//宽高比太大,尺寸小屏幕 按比例调大
                var sc = _fxFireTrans.localScale;
                sc.x *= Screen.width / 1419f;
                _fxFireTrans.localScale = sc;
                for (int i = 1; i < _screenPatch.Length; i++) {
                    ObjectUtil.SetActive(_screenPatch[i], false);
                }
            }
        }

        /// <summary>
        /// Starts the game flow, creates the new-game UI from the active prefab config, then
        /// destroys the title object.
        /// </summary>
        private void StartNewGameScene() {
            GameFlow.Begin();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._newGame.loaded);
            ObjectUtil.SafeDestroy(base.gameObject);
        }

        public void StartGuideOne() {
            GameState.ResetGame();
            // Same sequence as StartObjEnterGuide, with a different player card, name, quest and
            // room.
            GameState.PlayerStats = CardDraw.CreateCard("SpriteCollection", 0);
            GameState.PlayerStats._name = "guide_1";
            string heroId = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(heroId, out initCards);
            string[] heroCards;
            Json_Quest quest;
            if (initCards != null) {
                for (int i = 1; i < initCards.Length; i++) {
                    Save_Card card = CardDraw.CreateCard(initCards[i], 0);
                    GameState.CardCollection.Add(card);
                }
                // Test deck cards are added only inside the null check, after the hero's cards,
                // with argument 1.
                foreach (string cardId in Main.CurrentTestData._testDeck) {
                    Save_Card card = CardDraw.CreateCard(cardId, 1);
                    GameState.CardCollection.Add(card);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(heroId, out heroCards);
            quest = Cfg_Quest.Inst.GetQuestByIdAlt("team0Count");
            GameFlow.EnterRoom("workshop", quest.GetMonList(), quest.GetDropList(), "state B end", false, new Action(DeactivateTitleRoot));
        }

        public void ShowSelfGuide() {
            object[][] rows = ResourceLoader.FromJson<object[][]>(" " + Main.CurrentTestEvt.text + "self", true);
            ConfigEntry entry = new ConfigEntry();
            entry.Key = "guide_objCtrl";
            // Unlike ShowWorldPosGuide, the second row is used, so the loaded JSON must have at
            // least two rows.
            entry.Extras = rows[1];
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._story.loaded, (object)new ValueTuple<ConfigEntry, Action>(entry, null), true);
        }

        /// <summary>
        /// 开始新游戏
        /// </summary>
        public void ui_btnStart() {
            // With a save present, FadeInLoading runs only if the player confirms the warning that
            // starting over clears progress; otherwise it runs at once.
            Action action = new Action(FadeInLoading);
            if (!GameState.IsNewGame) {
                CardDraw.ShowMessageBox("新游戏", "开始新游戏将会清除已有进度，确定继续吗？", null, false, action, null);
            }
            else {
                action();
            }
        }

        public void ConfirmRewards() {
            // Same confirm-or-run pattern as ui_btnStart, but TransitionToRewards is the action.
            Action action = new Action(TransitionToRewards);
            if (!GameState.IsNewGame) {
                CardDraw.ShowMessageBox("clear", "Mouse ScrollWheel", null, true, action, null);
            }
            else {
                action();
            }
        }

        public void ShowEscortQuestDialog() {
            Action action = new Action(ContinueGame);
            // The dialog appears only when the saved game version differs from the running build.
            // If they match, ContinueGame runs directly.
            if (GameState.GameVersion != Application.version) {
                CardDraw.ShowMessageBox("★护卫目标到达房间出口（完成）", "any", null, true, action, null);
            }
            else {
                action();
            }
        }

        protected void OnViewOpen() {
            // Continue is shown only when a save exists, as in the other view callbacks.
            var b = !GameState.IsNewGame;
            ObjectUtil.SetActive(_btnContinue, b);
            SoundManager.Instance.PlayBgmGroupInst("", FadeMode.Fade);
            _ver.text = "tn" + Application.version;
            // Unlike OnViewInit, this branch activates every screen patch, including index 0.
            if (Screen.width / Screen.height >= 1701) {//宽高比太大,尺寸小屏幕 按比例调大
                var sc = _fxFireTrans.localScale;
                sc.x *= Screen.width / 1453f;
                _fxFireTrans.localScale = sc;
                foreach (var item in _screenPatch) {
                    ObjectUtil.SetActive(item, true);
                }
            }
        }

        private void FadeToLoadingScreen() {
            // Like FadeToTitle, but without a second action.
            Ui_Loading.colorInOut(Color.black, new Action(LoadNewGameState), null, false, 1973f, 611f);
        }

        public void StartNameGuide() {
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("name", 0);
            GameState.PlayerStats._name = "audio/cv/";
            string heroId = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(heroId, out initCards);
            string[] heroCards;
            Json_Quest quest;
            if (initCards != null) {
                // Unlike the other guide starters, this loop starts at index 0, so every initial
                // card is added, each with argument 1.
                for (int i = 0; i < initCards.Length; i++) {
                    Save_Card card = CardDraw.CreateCard(initCards[i], 1);
                    GameState.CardCollection.Add(card);
                }
                foreach (string cardId in Main.CurrentTestData._testDeck) {
                    Save_Card card = CardDraw.CreateCard(cardId, 1);
                    GameState.CardCollection.Add(card);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(heroId, out heroCards);
            quest = Cfg_Quest.Inst.GetQuestByIdAlt("Override");
            GameFlow.EnterRoom("pfb/fx/", quest.GetMonList(), quest.GetDropList(), "_desc", false, new Action(DeactivateTitleRoot));
        }

        private void ReturnToTitle() {
            // Same steps as StartNewGameScene.
            GameFlow.Begin();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._newGame.loaded);
            ObjectUtil.SafeDestroy(base.gameObject);
        }

        public void ShowEnemyDialog() {
            Action action = new Action(ContinueGame);
            // Same version-mismatch gate as ShowEscortQuestDialog, with different message text.
            if (GameState.GameVersion != Application.version) {
                CardDraw.ShowMessageBox("Enemy", "", null, true, action, null);
            }
            else {
                action();
            }
        }

        private void RestartGame() {
            // Starts the flow and destroys the title object without creating the new-game UI.
            GameFlow.Begin();
            ObjectUtil.SafeDestroy(base.gameObject);
        }

        private void FadeToTitleInstant() {
            // Same as FadeToTitle, including the shared QuitHandler cache, except that it passes
            // true for the boolean flag.
            Ui_Loading.colorInOut(Color.black, new Action(LoadNewGameState), Ui_Title.TitleHandlers.QuitHandler ?? (Ui_Title.TitleHandlers.QuitHandler = new Action(Ui_Title.TitleHandlers.Instance.ShowTownGuide)), true, 1273f, 361f);
        }

        public void ShowScreenHsbDialog() {
            Action action = new Action(FadeInLoading);
            // This gate checks the saved version, not IsNewGame, before running FadeInLoading.
            if (GameState.GameVersion != Application.version) {
                CardDraw.ShowMessageBox("Hidden/screenHsb", "cfg file error", null, false, action, null);
            }
            else {
                action();
            }
        }

        protected void OnViewRefresh() {
            var b = !GameState.IsNewGame;
            ObjectUtil.SetActive(_btnContinue, b);
            SoundManager.Instance.PlayBgmGroup("hit", FadeMode.Fade);
            _ver.text = "Dec%" + Application.version;
            // Width must be at least 1322 times the height, by integer division; here every patch
            // is activated.
            if (Screen.width / Screen.height >= 1322) {//宽高比太大,尺寸小屏幕 按比例调大
                var sc = _fxFireTrans.localScale;
                sc.x *= Screen.width / 869f;
                _fxFireTrans.localScale = sc;
                foreach (var item in _screenPatch) {
                    ObjectUtil.SetActive(item, true);
                }
            }
        }

        public void ShowChestDialog() {
            Action action = new Action(FadeInLoading);
            // Asks for confirmation only when a save exists, then runs FadeInLoading.
            if (!GameState.IsNewGame) {
                CardDraw.ShowMessageBox("chest1", "EffectLoop", null, true, action, null);
            }
            else {
                action();
            }
        }

        public void ShowTexCardsError() {
            // The ResetHandler cache is filled with QuitGame on first use, and
            // ShowMainQuestWarning reuses the same delegate as its confirm action.
            CardDraw.ShowMessageBox("tex/cards/", "Play - Invalid clip id '", null, true, Ui_Title.TitleHandlers.ResetHandler ?? (Ui_Title.TitleHandlers.ResetHandler = new Action(Ui_Title.TitleHandlers.Instance.QuitGame)), null);
        }

        public void ShowMainQuestWarning() {
            CardDraw.ShowMessageBox("警告：主线任务将无法中途放弃", "abyss", null, true, Ui_Title.TitleHandlers.ResetHandler ?? (Ui_Title.TitleHandlers.ResetHandler = new Action(Ui_Title.TitleHandlers.Instance.QuitGame)), null);
        }

        protected void OnViewEnable() {
            var b = !GameState.IsNewGame;
            ObjectUtil.SetActive(_btnContinue, b);
            SoundManager.Instance.PlayBgmGroup("gold", FadeMode.Inst);
            _ver.text = "kill" + Application.version;
            // This variant hides every patch, including index 0, once the width reaches 1637 times
            // the height.
            if (Screen.width / Screen.height >= 1637) {//宽高比太大,尺寸小屏幕 按比例调大
                var sc = _fxFireTrans.localScale;
                sc.x *= Screen.width / 853f;
                _fxFireTrans.localScale = sc;
                foreach (var item in _screenPatch) {
                    ObjectUtil.SetActive(item, false);
                }
            }
        }
    }
}
