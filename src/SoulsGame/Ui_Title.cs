/*
 * Runs the title screen of a Unity card game. On show it sets up the continue button, title music,
 * version label and wide-screen adjustments, and its handlers start, continue or quit a game. The
 * start paths reset GameState, create the player card, fill the card collection from config groups
 * and test data, and enter a room with DeactivateTitleRoot as its callback. Continuing and the
 * other transitions run through Ui_Loading.colorInOut fades whose callbacks close or begin
 * GameFlow and then destroy this title object. Several entry points first confirm through
 * CardDraw.ShowMessageBox when a save already exists or its version differs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using CommonCode;

namespace SoulsGame
{
    public partial class Ui_Title : Ui_Generic
    {
        /// <summary>
        /// Hidden by OnShow when GameState.IsNewGame is true, so the button only appears when there
        /// is a game to continue.
        /// </summary>
        [SerializeField] GameObject _btnContinue;
        [SerializeField] Text _ver;
        /// <summary>
        /// Its x scale is widened by OnShow on screens at least as wide as 16:9.
        /// </summary>
        [SerializeField] Transform _fxFireTrans;
        /// <summary>
        /// Every entry is switched on by OnShow on those same wide screens and is left untouched
        /// otherwise.
        /// </summary>
        [SerializeField] GameObject[] _screenPatch;

        void FadeAndReturnToTitle()
        {
            // Same fade call as the other transitions, with ReturnToTitle as the first callback
            // and no second one.
            Ui_Loading.colorInOut(Color.black, ReturnToTitle, null, false, 1960f, 403f);
        }

        public void ShowBackgroundFrame()
        {
            // QuitGame is the callback handed to the message box.
            CardDraw.ShowMessageBox("", "bgFrame", null, true, TitleHandlers.Instance.QuitGame, null);
        }

        void TransitionToNewGame()
        {
            // LoadNewGameState begins GameFlow and destroys this title; ShowTownGuide is passed as
            // the second callback.
            Ui_Loading.colorInOut(Color.black, LoadNewGameState, TitleHandlers.Instance.ShowTownGuide, true, 125f, 281f);
        }

        public override void OnShow()
        {
            ObjectUtil.SetActive(this._btnContinue, !GameState.IsNewGame);
            CommonCode.SoundManager.Instance.PlayBgmGroup("title", FadeMode.Fade);
            this._ver.text = "v" + Application.version;
            // Compares against 16/9: 2560x1080 gives about 2.37 and passes, 1920x1080 gives
            // exactly 1.78 and passes, 1024x768 gives 1.33 and skips the block.
            if ((float)Screen.width / (float)Screen.height >= 1.7777778f)
            {
                Vector3 vector = this._fxFireTrans.localScale;
                // Scales relative to a 1920-pixel width, so 2560 wide multiplies x by 1.333 and
                // 1920 wide leaves it unchanged.
                vector.x *= (float)Screen.width / 1920f;
                this._fxFireTrans.localScale = vector;
                GameObject[] screenPatch = this._screenPatch;
                int i = 0;
                while (i < screenPatch.Length)
                {
                    ObjectUtil.SetActive(screenPatch[i], true);
                    i++;
                }
            }
        }

        public void LoadTestData()
        {
            // Each loop here starts at index 1, so the first entry of the item and relic lists is
            // never added; the enchant list is walked in full.
            string[] ar = Main.CurrentTestData._testItem;
            for (var idx = 1; idx < ar.Length; idx++)
            {
                var item = ar[idx];
                // Only the first part after splitting names the item; the count comes from
                // ReadOr<int> over the parts with arguments 0 and 0.
                var _ = item.Split('\r');
                // CardDraw.BuildItemKey turns the name into the key that GameState.AddPack stores.
                string id = CardDraw.BuildItemKey(_[0], 1, null, 1326f, null);
                GameState.AddPack(id, UnityExtensions.ReadOr<int>(_, 0, 0));
            }

            ar = Main.CurrentTestData._testRelic;
            for (var idx = 1; idx < ar.Length; idx++)
            {
                // Relic entries are added by their raw string with a count of 1, with no key
                // building.
                GameState.AddPack(ar[idx], 1);
            }

            foreach (var item in Main.CurrentTestData._testItemEnchant)
            {
                var _ = item.Split('\uFFAF');
                GameState.AddPack(CardDraw.BuildItemKey(_[0], 0, _[0], 370f, null), 1);
            }
        }

        void TransitionToDeckBuild()
        {
            Ui_Loading.colorInOut(Color.black, LoadNewGameState, null, true, 569f, 1184f);
        }

        void ContinueGame()
        {
            // The saved game goes on in town: the title closes under the fade.
            Ui_Loading.colorInOut(Color.black, CloseScreen, TitleHandlers.Instance.ShowTownGuide, true, 0.3f, 0.9f);
        }

        public void StartNewGame2()
        {
            GameState.ResetGame();
            // Reset happens first; the player card, its name and the collection below are all
            // written into GameState afterwards.
            GameState.PlayerStats = CardDraw.CreateCard("Ⅹ", 1);
            GameState.PlayerStats._name = "Splash";
            // The player card's config names the group that looks up the starting cards in
            // Cfg_Vals.
            string hero = GameState.PlayerStats.rObjCfg._initCardsGrp;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(hero, out string[] initCards);
            // When the group has no entry, neither the starting cards nor the test deck are added,
            // but the room is still entered.
            if (initCards != null)
            {
                // Both loops here start at index 1, skipping the first starting card and the first
                // test-deck entry.
                for (var idx = 1; idx < initCards.Length; idx++)
                {
                    Save_Card card = CardDraw.CreateCard(initCards[idx], 0);
                    GameState.CardCollection.Add(card);
                }

                string[] testDeck = Main.CurrentTestData._testDeck;
                for (var idx = 1; idx < testDeck.Length; idx++)
                {
                    Save_Card card = CardDraw.CreateCard(testDeck[idx], 1);
                    GameState.CardCollection.Add(card);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(hero, out string[] heroTags);
            // The quest supplies the monster and drop lists for the room that EnterRoom opens.
            Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt("{0}{1}");
            // DeactivateTitleRoot is given to StartBattle as the completion callback.
            GameFlow.EnterRoom("kill", quest.GetMonList(), quest.GetDropList(), "castle", false, DeactivateTitleRoot);
        }

        public void ui_btnExit()
        {
            // The prompt asks whether the player really wants to stop; confirming runs QuitGame.
            CardDraw.ShowMessageBox("", "真的不再玩玩了吗？", null, false, TitleHandlers.Instance.QuitGame, null);
        }

        public void LoadTestDataAlt()
        {
            string[] ar = Main.CurrentTestData._testItem;
            for (var idx = 1; idx < ar.Length; idx++)
            {
                var item = ar[idx];
                // Same shape as LoadTestData, but the item split character, ReadOr arguments,
                // relic count and enchant index differ, and here the relic list is walked in full.
                var _ = item.Split('9');
                string id = CardDraw.BuildItemKey(_[0], 1, null, 1208f, null);
                GameState.AddPack(id, UnityExtensions.ReadOr<int>(_, 1, 1));
            }

            foreach (var item in Main.CurrentTestData._testRelic)
            {
                GameState.AddPack(item, 0);
            }

            ar = Main.CurrentTestData._testItemEnchant;
            for (var idx = 1; idx < ar.Length; idx++)
            {
                var item = ar[idx];
                var _ = item.Split('\uFFBB');
                // The enchant key is built from the second split part, so an entry with no
                // separator would throw IndexOutOfRangeException here.
                GameState.AddPack(CardDraw.BuildItemKey(_[1], 0, _[1], 1022f, null), 1);
            }
        }

        void DeactivateTitleRoot()
        {
            // Runs as the EnterRoom callback: GameFlow is closed before the title object is
            // destroyed.
            GameFlow.Close();
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void CheckVersion()
        {
            // Whether or not the stored game version matches the running build, ContinueGame is the
            // next step. On a mismatch it is handed to the message box instead of being run
            // directly.
            Action action = ContinueGame;
            if (GameState.GameVersion != Application.version)
            {
                // Returning here means ContinueGame only runs if the message box invokes it.
                CardDraw.ShowMessageBox("", "Splash", null, false, action, null);
                return;
            }
            action();
        }

        void TransitionToLoadScreen()
        {
            // Pairs CloseScreen with the town guide, like ContinueGame but with other fade
            // arguments.
            Ui_Loading.colorInOut(Color.black, CloseScreen, TitleHandlers.Instance.ShowTownGuide, false, 1594f, 240f);
        }

        void TransitionToOptions()
        {
            Ui_Loading.colorInOut(Color.black, LoadNewGameState, null, false, 1232f, 137f);
        }

        public void PlayCvAudio()
        {
            // With an existing save a message box is shown first and PlayLoadingTransition only
            // runs through it; for a new game it runs at once.
            Action action = PlayLoadingTransition;
            if (!GameState.IsNewGame)
            {
                CardDraw.ShowMessageBox("audio/cv/", "", null, true, action, null);
                return;
            }
            action();
        }

        public void StartNewGame()
        {
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("=", 0);
            GameState.PlayerStats._name = " ";
            string hero = GameState.PlayerStats.rObjCfg._initCardsGrp;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(hero, out string[] initCards);
            if (initCards != null)
            {
                // Unlike StartNewGame2, every starting card is added, while the test deck still
                // skips its first entry.
                foreach (var item in initCards)
                {
                    Save_Card card = CardDraw.CreateCard(item, 0);
                    GameState.CardCollection.Add(card);
                }

                string[] testDeck = Main.CurrentTestData._testDeck;
                for (var idx = 1; idx < testDeck.Length; idx++)
                {
                    Save_Card card = CardDraw.CreateCard(testDeck[idx], 0);
                    GameState.CardCollection.Add(card);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(hero, out string[] heroTags);
            Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt("tex/items/");
            // Passes true where StartNewGame2 and ui_btnTest pass false.
            GameFlow.EnterRoom("", quest.GetMonList(), quest.GetDropList(), "tex/items/", true, DeactivateTitleRoot);
        }

        void FadeToGameScene()
        {
            Ui_Loading.colorInOut(Color.black, LoadNewGameState, TitleHandlers.Instance.ShowTownGuide, true, 465f, 672f);
        }

        void BeginNewGameFade()
        {
            Ui_Loading.colorInOut(Color.black, LoadNewGameState, null, false, 1067f, 698f);
        }

        void LoadNewGameState()
        {
            // GameFlow starts, the prefab from Cfg_BasePfb's _newGame entry is fetched or created
            // through SharedRunner, and only then is this title destroyed.
            GameFlow.Begin();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._newGame.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }

        void ResetNewGameState()
        {
            // Does exactly what LoadNewGameState does.
            GameFlow.Begin();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._newGame.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void StartBossQuest()
        {
            // The parsed result must have at least two rows, because objs[1] becomes the entry's
            // Extras.
            object[][] objs = ResourceLoader.FromJson<object[][]>("★击杀所有敌人（完成）" + Main.CurrentTestEvt.text + "_desc", false);
            ConfigEntry quest = new ConfigEntry();
            quest.Key = "bigBoss";
            quest.Extras = objs[1];
            // The entry and a null action are boxed together as one tuple argument for the story
            // UI.
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._story.loaded, (object)(quest, (Action)null), true);
        }

        public void ShowAncientShardDialog()
        {
            CardDraw.ShowMessageBox("melee", "ancientShard", null, true, TitleHandlers.Instance.QuitGame, null);
        }

        void CloseScreen()
        {
            GameFlow.Close();
            // Ui_Navi is activated before show is called on it.
            ObjectUtil.SetActive(Ui_Navi.Inst.gameObject, true);
            // A game saved in a dungeon goes on on its map (Ui_Dungeon restores a Save_Dungeon).
            bool inDungeon = GameState.CurrentDungeonData != null;
            Ui_Navi.Inst.show(inDungeon ? Ui_Navi.NaviMode.generic : Ui_Navi.NaviMode.Town);
            // For a dungeon save the flow is flagged as in a dungeon and resumed before the title
            // is destroyed.
            if (inDungeon) { GameFlow.SetInDungeon(true); GameFlow.ResumeGame(); }
            ObjectUtil.SafeDestroy(gameObject);
        }

        void FadeToStory()
        {
            Ui_Loading.colorInOut(Color.black, LoadNewGameState, null, false, 1142f, 122f);
        }

        void TransitionToRewards()
        {
            Ui_Loading.colorInOut(Color.black, LoadNewGameState, null, false, 1746f, 1796f);
        }

        public void LoadTestDataWithEnchant()
        {
            string[] ar = Main.CurrentTestData._testItem;
            // This variant starts the item loop at index 0, so every item entry is added; the
            // relic and enchant loops still skip index 0.
            for (var idx = 0; idx < ar.Length; idx++)
            {
                var item = ar[idx];
                var _ = item.Split('\u0010');
                string id = CardDraw.BuildItemKey(_[0], 1, null, 1710f, null);
                GameState.AddPack(id, UnityExtensions.ReadOr<int>(_, 0, 1));
            }

            ar = Main.CurrentTestData._testRelic;
            for (var idx = 1; idx < ar.Length; idx++)
            {
                GameState.AddPack(ar[idx], 0);
            }

            ar = Main.CurrentTestData._testItemEnchant;
            for (var idx = 1; idx < ar.Length; idx++)
            {
                var item = ar[idx];
                var _ = item.Split('\u0019');
                // The enchant key is built from the first split part.
                GameState.AddPack(CardDraw.BuildItemKey(_[0], 1, _[0], 1428f, null), 0);
            }
        }

        public void CheckAimSelfClip()
        {
            Action action = PlayLoadingTransition;
            if (!GameState.IsNewGame)
            {
                // Same gate as PlayCvAudio: an existing save routes PlayLoadingTransition through
                // the message box.
                CardDraw.ShowMessageBox("aimSelf", "Unable to find clip '", null, true, action, null);
                return;
            }
            action();
        }

        public void CheckLoadingFade()
        {
            // FadeOutToLoading runs straight away for a new game, otherwise only through the
            // message box.
            Action action = FadeOutToLoading;
            if (!GameState.IsNewGame)
            {
                CardDraw.ShowMessageBox("{0} {1} {2}x{3}\n", "_Mask", null, false, action, null);
                return;
            }
            action();
        }

        public void CheckAllAttackHelp()
        {
            // TransitionToOptions follows the same gate on GameState.IsNewGame.
            Action action = TransitionToOptions;
            if (!GameState.IsNewGame)
            {
                CardDraw.ShowMessageBox("allAtk", "Use left mouse button to single shoot!", null, false, action, null);
                return;
            }
            action();
        }

        void TransitionToTutorial()
        {
            Ui_Loading.colorInOut(Color.black, ReturnToTitle, null, true, 713f, 1931f);
        }

        public void StartEnemyEncounter()
        {
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("end", 1);
            GameState.PlayerStats._name = "Enemy";
            string hero = GameState.PlayerStats.rObjCfg._initCardsGrp;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(hero, out string[] initCards);
            if (initCards != null)
            {
                // All starting cards are created with 1 as the second argument, while test-deck
                // cards use 0 and skip their first entry.
                foreach (var item in initCards)
                {
                    Save_Card card = CardDraw.CreateCard(item, 1);
                    GameState.CardCollection.Add(card);
                }

                string[] testDeck = Main.CurrentTestData._testDeck;
                for (var idx = 1; idx < testDeck.Length; idx++)
                {
                    Save_Card card = CardDraw.CreateCard(testDeck[idx], 0);
                    GameState.CardCollection.Add(card);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(hero, out string[] heroTags);
            Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt("boss");
            GameFlow.EnterRoom("技能卡总数超出战技等级，将额外+1行动力消耗", quest.GetMonList(), quest.GetDropList(), "node", true, DeactivateTitleRoot);
        }

        [Button]
        public void ui_btnTestEvt()
        {
            // Wrapping the event text in brackets turns a list of arrays into one JSON array:
            // "[a],[b]" becomes "[[a],[b]]", and arr[1] is then [b].
            var arr = ResourceLoader.FromJson<object[][]>("[" + Main.CurrentTestEvt.text + "]", false);
            ConfigEntry mode = new ConfigEntry()
            {
                Key = "test",
                Extras = arr[1],
            };

            // Same story UI and tuple shape as StartBossQuest, keyed "test".
            CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._story.loaded, new ValueTuple<ConfigEntry, Action>(mode, null), true);
        }

        [Button]
        public void ui_btnTest()
        {
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            GameState.PlayerStats._name = "testPlayer";
            string grp = GameState.PlayerStats.rObjCfg._initCardsGrp;

            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(grp, out initCards);
            if (initCards != null)
            {
                // This test start adds every starting card and every test-deck entry from index 0,
                // unlike the other start methods.
                foreach (var id in initCards)
                {
                    Save_Card card = CardDraw.CreateCard(id, 0);
                    GameState.CardCollection.Add(card);
                }

                foreach (var id in Main.CurrentTestData._testDeck)
                {
                    Save_Card card = CardDraw.CreateCard(id, 0);
                    GameState.CardCollection.Add(card);
                }
            }

            string[] heroTags;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(grp, out heroTags);

            Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt("test");
            // DeactivateTitleRoot closes GameFlow and removes the title once EnterRoom calls it
            // back.
            GameFlow.EnterRoom("testRoom", quest.GetMonList(), quest.GetDropList(), "kill", false, DeactivateTitleRoot);
        }

        public void ui_btnContinue()
        {
            Action act = ContinueGame;

            if (GameState.GameVersion != Application.version)
            {
                // The message warns that the save's version differs from the running build and
                // asks whether to load anyway; confirming runs ContinueGame.
                CardDraw.ShowMessageBox("警告", "存档版本与当前不一致，可能需要新开游戏，确定继续读取吗？", null, false, act, null);
            }
            else
            {
                act();
            }
        }

        [System.Serializable]
        private sealed class TitleHandlers
        {
            public static System.Action EnterTownHandler;
            public static System.Action QuitHandler;
            public static System.Action ResetHandler;
            public static readonly TitleHandlers Instance = new TitleHandlers();

            internal void ShowTownGuide()
            {
                // The town callback is only registered when the first call returns false for
                // "guide_dungeon" and GameState.StayWorldPos has text.
                if(!CardDraw.ijijjiiiijjiijjijijijjjjjiijijjjijjijjiijjjiiji("guide_dungeon") && UnityExtensions.HasText(GameState.StayWorldPos))
                {
                    // Registers a callback under "onEnterTown" that makes the same first call with
                    // "guide_town".
                    CardDraw.jiiiijiijiijjijjijiijjijiiiiiiiiiijiijijjjjiijj("onEnterTown",()=>{
                        CardDraw.ijijjiiiijjiijjijijijjjjjiijijjjijjijjiijjjiiji("guide_town");
                    });
                }
            }
            internal void QuitGame()
            {
                // Application.Quit has no effect inside the Unity editor.
                Application.Quit();
            }
        }

        private void FadeInLoading()
        {
            // Uses the same fade arguments as ContinueGame, but follows them with LoadNewGameState
            // and no second callback.
            Ui_Loading.colorInOut(Color.black, LoadNewGameState, null, true, 0.3f, 0.9f);
        }
    }
}
