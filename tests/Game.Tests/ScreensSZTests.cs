/*
 * Scene tests for the remaining screens and for small display components, each driven by button
 * presses, pointer events and frames or seconds run through Engine. Shared helpers set up the
 * common starting points. TreasureRoom opens a treasure room on a quest built in memory,
 * StartWithSave saves a hero and boots the title over that save, and OpenShop binds a town's trade
 * screen beside the backpack. StoryWithOptions runs a branching script up to its choice, ItemSlot
 * builds a bare slot, and PressAndRelease plays one turn of the lock game. Tests that boot the
 * title wrap their body in GameStartTests.NewProcess calls inside try/finally, so state from one
 * boot is reset before and after even when an assert throws. Each test ends by requiring that
 * Errors stayed empty.
 */
using System;
using SoulsGame;
using CommonCode;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Screens S..Z: the quantity box the shop opens, the treasure room and its lock mini-game.</summary>
    public class ScreensSZTests : SceneTest
    {
        [Fact]
        public void SellBox_CountFollowsStepsAndTheSlider_ClampedToMax_OkHandsCountToCallbackAndCloses()
        {
            int sold = -1;
            // The box reads its tuple in order: a gain of 12 per item, at most 5 items, the item
            // key, the key paid in, and the callback that receives the chosen count. sold stays -1
            // until OK calls that callback.
            var box = CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._sellBox.loaded, (12, 5, "sword", "gold", (Action<int>)(n => sold = n)), false)
                .GetComponent<Ui_SellBox>(); // as the shop opens it
            // One frame lets the box fill its two slots before they are read.
            Engine.RunFrames(1);

            var sell = box.transform.Find("_sellSlot");
            var gain = box.transform.Find("_gainSlot");
            Assert.Equal("长剑", sell.Find("name").GetComponent<Text>().text); // the name in the game's language
            // The count starts at 1, and the gain slot shows count × 12.
            Assert.Equal("1", sell.Find("slotNum").GetComponent<Text>().text);
            Assert.Equal("12", gain.Find("slotNum").GetComponent<Text>().text);

            // Adding 2 gives 3 items, and 3 × 12 = 36.
            box.ui_btnAdd(2);
            Assert.Equal("3", sell.Find("slotNum").GetComponent<Text>().text);
            Assert.Equal("36", gain.Find("slotNum").GetComponent<Text>().text);
            box.transform.Find("_btnSub").GetComponent<Button>().Press();
            Assert.Equal("2", sell.Find("slotNum").GetComponent<Text>().text);
            // Adding 10 to 2 would give 12, but the count is clamped to the maximum of 5.
            box.ui_btnAdd(10);
            Assert.Equal("5", sell.Find("slotNum").GetComponent<Text>().text);
            // Setting the slider's value directly acts as a drag; 3.6 settles on a count of 4, so
            // the gain reads 4 × 12 = 48.
            box.transform.Find("_sliderBar").GetComponent<Slider>().value = 3.6f; // dragged
            Assert.Equal("48", gain.Find("slotNum").GetComponent<Text>().text);
            // Adding again clamps the count back to 5, and that is the count OK hands on.
            box.ui_btnAdd(10);

            // OK passes the count to the callback, and the box is gone one frame later.
            box.ui_btnOk();
            Engine.RunFrames(1);
            Assert.Equal(5, sold);
            Assert.Null(Object.FindObjectOfType<Ui_SellBox>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
        // The lock game played with the pointer: its screen pressed and held while the lock turns,
        // let go once the lock's keyhole lies on the key's line above it, or at once (a miss).
        internal static void PressAndRelease(UiGame_Unlock game, bool atTheLine)
        {
            // The press goes to the screen object at its own position; the keyhole is the child of
            // lock0 that moves as the lock turns.
            var screen = game.transform.Find("screen").gameObject;
            Vector3 key = game.transform.Find("_keyRoot").position;
            Transform keyhole = game.transform.Find("lock0/lock");
            GameStartTests.Pointer.PointerDown(screen, screen.transform.position);
            Engine.RunFrames(1);
            // When aiming, frames run until the keyhole is within 10 units of the key horizontally
            // and above it, for at most 120 frames. With atTheLine false the loop never runs, so
            // the release comes one frame after the press.
            for (int i = 0; atTheLine && i < 120 && !(Mathf.Abs(keyhole.position.x - key.x) < 10 && keyhole.position.y > key.y); i++)
                Engine.RunFrames(1);
            // The release is what makes the game judge the turn; one more frame lets it apply the
            // hit or miss.
            GameStartTests.Pointer.PointerUp(screen, screen.transform.position);
            Engine.RunFrames(1);
        }

        [Fact]
        public void UnlockGame_MissSpendsAKey_LastKeyClosesTheScreenWithoutCallback()
        {
            bool opened = false;
            // The second item of the tuple is the success callback, and opened records whether it
            // ran.
            CardDraw.ShowGameUi("unlock", (1, (Action)(() => opened = true)));
            var game = Object.FindObjectOfType<UiGame_Unlock>();
            var count = game.transform.Find("keyFrame/_showKeyCount").GetComponent<Text>();
            // The key count starts at the configured default, shown after an x.
            Assert.Equal("x" + Cfg_Vals.Inst._defUnlockTimes, count.text);

            // One miss per key: each early release spends a key, and the lock stays up while any
            // key remains.
            for (int i = Cfg_Vals.Inst._defUnlockTimes; i > 0; i--)
            {
                Assert.True(game.transform.Find("lock0").gameObject.activeSelf);
                PressAndRelease(game, false); // let go before the lock turns onto the key's line
                Assert.Equal("x" + (i - 1), count.text);
            }
            // Spending the last key closes the game without calling the success callback, so
            // opened stays false.
            Assert.Null(Object.FindObjectOfType<UiGame_Unlock>());
            Assert.False(opened);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void UnlockGame_DecreaseKeyCountOnAMiss_ShowsTheKeysLeft()
        {
            CardDraw.ShowGameUi("unlock", (1, (Action)(() => { })));
            var game = Object.FindObjectOfType<UiGame_Unlock>();
            // The miss handler is called directly, without the pointer, to check the count text
            // alone.
            game.DecreaseKeyCount(); // the key not on the lock's line
            Assert.Equal("x" + (Cfg_Vals.Inst._defUnlockTimes - 1), game.transform.Find("keyFrame/_showKeyCount").GetComponent<Text>().text);
        }
            [Fact]
        public void Treasure_ChestsFromTheQuest_GoldKeyOpensOneForItsLoot()
        {
            GameState.ResetGame();
            // One gold key lets exactly one chest be opened with its action button.
            GameState.AddPack("goldKey", 1);
            var room = TreasureRoom();
            // The spawned chests are clones of the prototype, which itself stays hidden.
            var chests = Array.FindAll(Object.FindObjectsOfType<Ui_Treasure_chest>(), c => c.name == "chest(Clone)");
            Assert.NotEmpty(chests);
            Assert.False(room.transform.Find("chests/chest").gameObject.activeSelf);
            // With a key in the pack, every chest's action button is enabled.
            Assert.All(chests, c => Assert.True(c.ActionButton.interactable));
            // Opening a chest hides it and spends the key; with no key left, every action button
            // is disabled, the opened chest's included.
            chests[0].ActionButton.Press();
            Engine.RunFrames(1);
            Assert.False(chests[0].gameObject.activeSelf);
            Assert.Equal(0, GameState.GetPackCount("goldKey"));
            Assert.All(chests, c => Assert.False(c.ActionButton.interactable));
            int gold = GameState.GetPackCount("gold");
            // The check accepts any positive multiple of 5 as the loot from the quest's gold
            // entry.
            Assert.True(gold > 0 && gold % 5 == 0, "gold " + gold);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Treasure_WithoutKey_TheLockGameOpensTheChestForItsLoot()
        {
            GameState.ResetGame();
            var room = TreasureRoom();
            var chest = Array.Find(Object.FindObjectsOfType<Ui_Treasure_chest>(), c => c.name == "chest(Clone)");
            // Without a gold key the action button is disabled, so the secondary button is the way
            // in: it opens the lock game.
            Assert.False(chest.ActionButton.interactable);
            chest.SecondaryButton.Press();
            Engine.RunFrames(1);
            var game = Object.FindObjectOfType<UiGame_Unlock>();
            // The name confirms this is the instance made from the unlock prefab.
            Assert.Equal("ui_uiGame_unlock(Clone)", game.name);

            // A release on the line opens the lock: the game closes, the chest hides and the gold
            // is granted.
            PressAndRelease(game, true);
            Assert.Null(Object.FindObjectOfType<UiGame_Unlock>());
            Assert.False(chest.gameObject.activeSelf);
            Assert.True(GameState.GetPackCount("gold") > 0);
            var loot = Object.FindObjectOfType<Ui_Reward>();
            // The reward popup lists the gold total among its texts.
            Assert.Contains(loot.GetComponentsInChildren<Text>(), t => t.text == GameState.GetPackCount("gold").ToString());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The treasure room as the dungeon opens it, on a quest whose chests hold gold.
        static Ui_Treasure TreasureRoom()
        {
            // The quest is built in memory rather than read from config, so the chests and their
            // gold are the same for every treasure test.
            var quest = new Json_Quest { _id = "q", _chest = "chest0%1", _chestItems0 = "gold 5 5" };
            var room = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._treasure.loaded).GetComponent<Ui_Treasure>();
            // init spawns the chests; one frame lets them appear before the tests look them up.
            room.init(quest);
            Engine.RunFrames(1);
            return room;
        }

        // The game starts (as the Player does) over a save of a hero past the first dungeon, made
        // by the given version; the trial notice is closed.
        static void StartWithSave(string version)
        {
            // PlayerPrefs and the game state are cleared first, so the only save present is the
            // one written below.
            PlayerPrefs.DeleteAll();
            GameState.ResetGame();
            // The version is stored with the save; callers pass "0" for an older save and
            // Application.version for a current one.
            GameState.IsNewGame = false;
            GameState.GameVersion = version;
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            // The guide step marks the first dungeon as done, so the hero is one that has already
            // played.
            GameState.SetGuideStep("guide_dungeon", 1);
            // The save is written before the title boots, so the title finds it.
            GameState.SaveGame();
            GameStartTests.Start();
            Engine.RunSeconds(1.5f);
            // The notice shown at start is closed with its OK button, and one frame lets it go.
            Object.FindObjectOfType<Ui_MsgBox>().transform.Find("_btnOk").GetComponent<Button>().Press();
            Engine.RunFrames(1);
        }

        [Fact]
        public void Title_ContinueWithAnOlderSave_WarnsThenLeavesTheTitleForTheSavedGame()
        {
            // NewProcess here and in finally keeps this boot apart from other title tests, even if
            // an assert throws.
            GameStartTests.NewProcess();
            try
            {
                StartWithSave("0");

                var title = Object.FindObjectOfType<Ui_Title>();
                var cont = title.transform.Find("_btnContinue").gameObject;
                // A save exists, so Continue is shown.
                Assert.True(cont.activeSelf);
                cont.GetComponent<Button>().Press();
                // One frame later the title is still up, because the older save first raises a
                // message box that has to be confirmed.
                Engine.RunFrames(1);
                Assert.NotNull(title);
                Object.FindObjectOfType<Ui_MsgBox>().transform.Find("_btnOk").GetComponent<Button>().Press();
                Engine.RunSeconds(1.5f);

                // Confirming leaves the title for the saved game without passing through the
                // new-game screen, and the saved hero's type is loaded back.
                Assert.Null(Object.FindObjectOfType<Ui_Title>());
                Assert.Null(Object.FindObjectOfType<Ui_NewGame>());
                Assert.False(GameFlow.isTitle);
                Assert.Equal("hero_player_melee", GameState.PlayerStats._objTypeId);
                Assert.True(Errors.Count == 0, string.Join("\n", Errors));
            }
            finally
            {
                GameStartTests.NewProcess();
            }
        }

        /// <summary>
        /// Presses the button at a path searched across the whole scene, as a player presses
        /// whatever is on screen.
        /// </summary>
        static void Press(string path) => GameObject.Find(path).GetComponent<Button>().Press();

        [Fact]
        public void SysMenu_FromTheFirstBattle_CancelCloses_ExitQuits_MainTitleEndsTheRoomAndOpensTheTitle()
        {
            GameStartTests.NewProcess();
            try
            {
                PlayerPrefs.DeleteAll();
                GameFlow.Close(); // a saved game was continued earlier in this run
                GameStartTests.Start();
                Engine.RunSeconds(1.5f);
                // From a clean start: close the notice, press Start, type a hero name and confirm,
                // which opens the first battle within two seconds.
                Press("_btnOk");
                Press("_btnStart");
                Engine.RunSeconds(1.5f);
                GameObject.Find("_charName").GetComponent<InputField>().text = "阿尔托";
                Press("_btnOk");
                Engine.RunSeconds(2f);
                Assert.True(GameFlow.IsInBattle);

                // The system menu is opened from the battle screen's button; two frames let it
                // appear.
                Press("ui_battle(Clone)/_btnSysMenu");
                Engine.RunFrames(2);
                // Cancel closes the menu and nothing else.
                Press("ui_sysMenu(Clone)/_root/_btnCancel");
                Engine.RunFrames(1);
                Assert.Null(Object.FindObjectOfType<Ui_SysMenu>());

                int quits = 0;
                Action onQuit = () => quits++;
                // Subscribing to Application.quitting counts quit requests without ending the run;
                // the handler is removed straight after so later tests don't count it.
                Application.quitting += onQuit;
                Press("ui_battle(Clone)/_btnSysMenu");
                Engine.RunFrames(2);
                Press("ui_sysMenu(Clone)/_root/_btnExit");
                Application.quitting -= onQuit;
                Assert.Equal(1, quits);
                // Exit leaves the menu object in place, so it is destroyed at once before the menu
                // is opened a third time.
                Object.DestroyImmediate(Object.FindObjectOfType<Ui_SysMenu>().gameObject);

                Press("ui_battle(Clone)/_btnSysMenu");
                Engine.RunFrames(2);
                // Main title ends the room. After the fade the menu is gone, the title is back, no
                // battle runs and no units of the other team remain.
                Press("ui_sysMenu(Clone)/_root/_btnMainTitle");
                Engine.RunSeconds(1.5f);
                Assert.Null(Object.FindObjectOfType<Ui_SysMenu>());
                Assert.NotNull(Object.FindObjectOfType<Ui_Title>());
                Assert.False(GameFlow.IsInBattle);
                Assert.Empty(Game_XObj.OtherTeamObjs);
                Assert.True(Errors.Count == 0, string.Join("\n", Errors));
            }
            finally
            {
                GameStartTests.NewProcess();
            }
        }

        [Fact]
        public void Story_TownWelcome_TapsThroughTheTalk_ClosesWithTheCallback()
        {
            GameStartTests.NewProcess();
            try
            {
                StartWithSave(Application.version);
                bool done = false;
                // TryShowStory returns true when the key has a story; the callback sets done when
                // the story closes.
                Assert.True(CardDraw.TryShowStory("onEnterTown", () => done = true));
                Engine.RunFrames(2);
                var story = Object.FindObjectOfType<Ui_Story>();
                var msg = story.transform.Find("talkFrame/_talkMsg").GetComponent<Text>();
                story.ui_tapScreen(); // the first tap shows the whole line at once
                Engine.RunFrames(1);
                Assert.Equal("欢迎来到城镇。公会里贴着新的委托，去看看吧。", msg.text);
                // Later taps move on line by line; up to 20 taps, half a second apart, must reach
                // the end and run the callback.
                for (int i = 0; i < 20 && !done; i++)
                {
                    story.ui_tapScreen();
                    Engine.RunSeconds(0.5f);
                }
                Assert.True(done);
                Assert.Null(Object.FindObjectOfType<Ui_Story>());
                Assert.True(Errors.Count == 0, string.Join("\n", Errors));
            }
            finally
            {
                GameStartTests.NewProcess();
            }
        }

        [Fact]
        public void CollectGame_CountdownThenItems_TappingTheLastOneHandsTheTallyOnAndCloses()
        {
            GameState.ResetGame();
            // Holds the tally passed to the callback; it stays null until the game ends.
            System.Collections.Generic.Dictionary<string, int> got = null;
            // One item entry keyed "gold 5"; the callback receives a dictionary from item key to
            // total.
            CardDraw.ShowGameUi("collect", (new[] { ("gold 5", 1) }, (Action<System.Collections.Generic.Dictionary<string, int>>)(d => got = d)));
            var game = Object.FindObjectOfType<UiGame_Collect>();
            Engine.RunSeconds(6f); // the countdown (3, 2, 1, start), then the group of items fades in
            // Each item object is named after its entry.
            var item = game.transform.Find("items").GetChild(0);
            Assert.True(item.gameObject.activeSelf);
            Assert.Equal("gold 5", item.name);

            // Tapping the last item hides it and shows the end hint; 2.5 seconds later the tally
            // reaches the callback with 5 gold, and the game closes.
            item.GetComponent<Button>().Press();
            Assert.False(item.gameObject.activeSelf);
            Assert.True(game.transform.Find("endHintFrame").gameObject.activeSelf);
            Engine.RunSeconds(2.5f);
            Assert.Equal(5, got["gold"]);
            Assert.Null(Object.FindObjectOfType<UiGame_Collect>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Tip_ShowsAtOnce_QueuesTheNext_AnUrgentOneGoesFirst()
        {
            // The tip screen must exist before ShowMessage is called.
            var tip = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tip.loaded); // as Main makes it
            var msg = tip.transform.Find("_frame/_msg").GetComponent<Text>();
            "one".ShowMessage();
            "two".ShowMessage(Color.red, false);
            // The first message shows at once; the second is not urgent and waits in the queue.
            Engine.RunFrames(1);
            Assert.Equal("one", msg.text);
            "now".ShowMessage(Color.red, true);
            // An urgent message replaces the one showing without waiting its turn.
            Engine.RunFrames(2);
            Assert.Equal("now", msg.text);
            // After 4 seconds the queue moves on to "two", which keeps the red colour it was sent
            // with.
            Engine.RunSeconds(4f);
            Assert.Equal("two", msg.text);
            Assert.Equal(Color.red, msg.color);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void TipHero_ShowsEachLineInTurn_ThenFreesTheSlot_ASecondTipTakesTheNext()
        {
            var panel = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tipHero.loaded); // as Main makes it
            var slot = panel.transform.Find("slot0").GetComponent<Ui_TipHero_Slot>();
            // The tip text is split on |, and each part is shown in turn in the same slot.
            Ui_TipHero.CurrentInstance.showTip(new Texture2D(4, 4), "hello|again");
            Engine.RunSeconds(1f);
            Assert.True(slot.gameObject.activeSelf);
            Assert.Equal("hello", slot.SlotText.text);
            // A tip sent while slot0 is busy goes into slot1 instead of waiting.
            Ui_TipHero.CurrentInstance.showTip(new Texture2D(4, 4), "other"); // within a second: queued
            Engine.RunFrames(1);
            Assert.True(panel.transform.Find("slot1").gameObject.activeSelf);
            // Three seconds later slot0 has moved on to its second line.
            Engine.RunSeconds(3f);
            Assert.Equal("again", slot.SlotText.text);
            Engine.RunSeconds(4f);
            // When its lines are done, the slot's texture is cleared, which frees the slot for
            // another tip.
            Assert.Null(slot.SlotImage.texture);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Trade_ListsTheTownsStockAtItsRate_BuyPaysGold_TooLittleGoldIsRefused()
        {
            GameState.ResetGame();
            var town = new Save_WorldPos { _tag = "town" };
            // The town's stock holds 2 swords, and its trade value of 3 multiplies the item cost.
            town._storage["sword"] = 2;
            town._data["tradeValue"] = 3f;
            GameState.SetWorldPos("town0", town);
            GameState.AddPack("gold", 35);
            var tip = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tip.loaded); // as Main makes it
            var trade = CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._trade.loaded, "town0", false).GetComponent<Ui_Trade>();
            var slot = trade.transform.Find("slots/slot0").GetComponent<Ui_Trade_Slot>();
            Assert.Equal("sword", slot.ItemData);
            Assert.Equal("30", slot.PriceText.text); // a cost of 10 gold at the town's rate of 3
            Assert.False(trade.transform.Find("slots/slot1").gameObject.activeSelf);

            // 35 - 30 leaves 5 gold, and one sword is in the pack.
            trade.ui_buy(slot);
            Assert.Equal(5, GameState.GetPackCount("gold"));
            Assert.Equal(1, GameState.GetPackCount("sword"));
            // The second buy costs 30 against 5 gold, so nothing changes and a tip shows instead.
            trade.ui_buy(slot);
            Assert.Equal(5, GameState.GetPackCount("gold"));
            Assert.Equal(1, GameState.GetPackCount("sword"));
            Assert.Equal("金币不够", tip.transform.Find("_frame/_msg").GetComponent<Text>().text);
            slot.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null)); // a tap on the slot describes its item
            Assert.NotNull(Object.FindObjectOfType<Ui_ItemDesc>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The town's shop beside the backpack, as the town hub opens a trade building.
        static (Ui_Trade, Ui_Backpack) OpenShop(string tag, string product, float tradeValue)
        {
            // The town's tag decides which kind of shop it is, product names the item types it
            // buys, and tradeValue scales the prices.
            var town = new Save_WorldPos { _tag = tag };
            town._storage["sword"] = 2;
            town._data["product"] = product;
            town._data["tradeValue"] = tradeValue;
            GameState.SetWorldPos("town0", town);
            GameFlow.Session = null; // no hero's detail open
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tip.loaded);
            // The backpack and trade screen are shared instances.
            var pack = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._backpack.loaded).GetComponent<Ui_Backpack>();
            var trade = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._trade.loaded).GetComponent<Ui_Trade>();
            // init binds the trade screen to the town, then refresh fills the backpack so its
            // slots can be found.
            trade.init("town0");
            pack.refresh();
            return (trade, pack);
        }

        /// <summary>
        /// Builds a drop on the sell area whose dragged object is the backpack slot holding the
        /// given key. A key that isn't in the pack makes Array.Find return null, and the call
        /// throws.
        /// </summary>
        static void DropToSell(Ui_Backpack pack, string key) => pack.ui_onItemDropSell(new UnityEngine.EventSystems.PointerEventData(null)
        {
            pointerDrag = Array.Find(pack.GetComponentsInChildren<UiComp_ItemSlot>(), s => s.ItemData is ValueTuple<Save_Card, string> d && d.Item2 == key).gameObject
        });

        [Fact]
        public void Trade_ItemDroppedToSell_BoxPicksTheCount_ItLeavesThePackForGoldAtTheSaleRate()
        {
            GameState.ResetGame();
            GameState.AddPack("sword", 3);
            // The hero's trade value of 4 raises the sale rate by 4 × 0.05.
            OfficerAbility.trade.SetHeroValue(4);
            var (trade, pack) = OpenShop("town", "weapon relic", 10f);

            DropToSell(pack, "sword");
            var box = Object.FindObjectOfType<Ui_SellBox>();
            Assert.Equal("97", box.transform.Find("_gainSlot/slotNum").GetComponent<Text>().text); // its cost of 10 at 10 - 0.5 + 4 x 0.05, cut to whole gold
            // One more makes 2 of the 3 swords sold: 2 × 97 = 194 gold, with 1 sword left.
            box.ui_btnAdd(1);
            box.ui_btnOk();
            Engine.RunFrames(1);
            Assert.Equal(1, GameState.GetPackCount("sword"));
            Assert.Equal(194, GameState.GetPackCount("gold"));
            // The backpack's gold slot label shows the new total.
            Assert.Contains(pack.GetComponentsInChildren<UiComp_ItemSlot>(), s => s.ItemLabel.text == "194"); // the backpack shows it
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Trade_SellRefusesGoldAndItemsOutsideTheProducts_AWorkshopBuysNothing_AMarketBuysAll()
        {
            GameState.ResetGame();
            GameState.AddPack("sword", 1);
            GameState.AddPack("gold", 5);
            // A shop that buys only relics refuses a sword with a tip; gold itself is refused
            // silently, with no box opened.
            var (trade, pack) = OpenShop("town", "relic", 2f);
            var msg = GameStartTests.Tip;
            DropToSell(pack, "sword");
            Engine.RunFrames(2);
            Assert.Equal("不符合的物品类型", msg.text);
            DropToSell(pack, "gold");
            Assert.Null(Object.FindObjectOfType<Ui_SellBox>());

            // The cached trade screen is destroyed so the next OpenShop builds a fresh one for the
            // new tag.
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._trade.loaded);
            (trade, pack) = OpenShop("town workshop", "weapon", 2f);
            // A workshop refuses every item, whatever its products say.
            DropToSell(pack, "sword");
            Engine.RunFrames(2);
            Assert.Equal("工坊不收购物品", msg.text);
            Assert.Null(Object.FindObjectOfType<Ui_SellBox>());

            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._trade.loaded);
            // A market workshop with no products set accepts the sword and opens the sell box.
            OpenShop("market workshop", "", 2f);
            DropToSell(pack, "sword");
            Assert.NotNull(Object.FindObjectOfType<Ui_SellBox>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Trade_BuyingTakesFromTheShopsStock_TheLastOneEmptiesItsSlot()
        {
            GameState.ResetGame();
            // 70 gold at a rate of 3: each sword costs 30, so two buys leave 10.
            GameState.AddPack("gold", 70);
            var (trade, _) = OpenShop("town", "", 3f);
            var slot = trade.transform.Find("slots/slot0").GetComponent<Ui_Trade_Slot>();
            // The count text shows the stock of 2; with one left it reads empty.
            Assert.Equal("2", slot.CountText.text);
            var buy = slot.transform.Find("_btnBuy").GetComponent<Button>(); // the slot's buy button
            buy.Press();
            Assert.Equal("", slot.CountText.text); // one left
            buy.Press();
            // Buying the last one hides the slot and removes the key from the town's stock.
            Assert.False(slot.gameObject.activeSelf); // sold out
            Assert.Empty(GameState.GetWorldPos("town0")._storage);
            Assert.Equal(2, GameState.GetPackCount("sword"));
            Assert.Equal(10, GameState.GetPackCount("gold"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void SimpleEvent_TypesItsLines_ListsTheOptionsWhoseConditionsHold_PickingOneRunsItsCommandsAndCloses()
        {
            GameState.ResetGame();
            // The event is a Hashtable of name and msg plus one entry per option. The key is
            // option:label, with an optional third part holding a condition, and the value is the
            // commands the option runs; an empty string runs none.
            var evt = new System.Collections.Hashtable
            {
                ["name"] = "Chest", ["msg"] = "An old chest.\nIt is not locked.",
                ["option:Take"] = "addItem gold 10 none", ["option:Leave"] = "",
                ["option:Pray:!isDaysPast >= 0"] = "addItem soul 1 none",
            };
            var ui = CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._simpleEvent.loaded, evt, false);
            // The message is split on the newline and typed one line at a time: after 1.5 seconds
            // the first line shows, after 4 more the second.
            Engine.RunSeconds(1.5f);
            Assert.Equal("Chest", ui.transform.Find("_evtName").GetComponent<Text>().text);
            Assert.Equal("An old chest.", ui.transform.Find("_evtMsg").GetComponent<Text>().text);
            Engine.RunSeconds(4f);
            Assert.Equal("It is not locked.", ui.transform.Find("_evtMsg").GetComponent<Text>().text);
            var shown = Array.FindAll(ui.transform.Find("_layout").GetComponentsInChildren<Button>(), b => b.name != "_optionProto");
            // Pray's condition does not hold, so only Take and Leave are listed; the prototype
            // button is filtered out.
            Assert.Equal(2, shown.Length);

            // Take runs addItem gold 10, and the event closes one frame later.
            Array.Find(shown, b => b.transform.Find("msg").GetComponent<Text>().text == "Take").Press();
            Engine.RunFrames(1);
            Assert.Equal(10, GameState.GetPackCount("gold"));
            Assert.Null(Object.FindObjectOfType<Ui_SimpleEvent>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Reward_ItemsGainedShowInOnePopup_ItGrowsIn_ClosingWaitsForTheTween()
        {
            GameState.ResetGame();
            // Running two item commands opens a single reward popup that lists both gains.
            AudioPlayer.RunCmds("addItem gold 5,addItem soul 1");
            var reward = Object.FindObjectOfType<Ui_Reward>();
            var frame = reward.transform.Find("_frame");
            // The frame opens at half scale and then grows.
            Assert.Equal(0.5f, frame.localScale.x);
            var slots = Array.FindAll(frame.GetComponentsInChildren<Ui_Reward_ItemSlot>(), s => s.gameObject.activeSelf);
            Assert.Equal(new[] { "金币", "灵魂" }, Array.ConvertAll(slots, s => s.NameText.text));
            // A count of 1 shows as empty text.
            Assert.Equal(new[] { "5", "" }, Array.ConvertAll(slots, s => s.CountText.text));
            Assert.Equal("获得物品", reward.transform.Find("titleFrame/_title").GetComponent<Text>().text);

            // A card whose background is configured shows that background (SetData2's fill).
            var bgs = Cfg_BasePfb.Inst.Sprite._cardBgCfgs;
            // The background list is swapped for one entry and restored in finally, so later tests
            // see the configured list.
            var bg = new KeyValSpr { _key = "bg_gold", _val = new Sprite() };
            Cfg_BasePfb.Inst.Sprite._cardBgCfgs = new[] { bg };
            try { reward.SetData2((new Save_Card { _cardBg = "bg_gold" }, false)); }
            finally { Cfg_BasePfb.Inst.Sprite._cardBgCfgs = bgs; }
            var card = Array.Find(frame.GetComponentsInChildren<Ui_Reward_CardSlot>(), s => s.gameObject.activeSelf);
            Assert.Same(bg._val, card.CardBackground.sprite);
            Assert.True(card.CardBackground.gameObject.activeSelf);

            // A close pressed while the frame is still growing is ignored.
            reward.transform.Find("_btnClose").GetComponent<Button>().Press();
            Engine.RunFrames(1);
            Assert.NotNull(Object.FindObjectOfType<Ui_Reward>()); // still growing
            Engine.RunSeconds(0.5f);
            // After 0.5 seconds the frame is at full scale and the title shows; only then does
            // close take effect.
            Assert.Equal(1f, frame.localScale.x, 3);
            Assert.True(reward.transform.Find("titleFrame").gameObject.activeSelf);
            reward.transform.Find("_btnClose").GetComponent<Button>().Press();
            Engine.RunFrames(1);
            Assert.Null(Object.FindObjectOfType<Ui_Reward>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Title_StartOverASaveAsksFirst_ThenNewGame_ExitAsksThenQuits()
        {
            GameStartTests.NewProcess();
            try
            {
                // The save is at the current version, so continuing would raise no old-save
                // warning.
                StartWithSave(Application.version);
                int quits = 0;
                Action onQuit = () => quits++;
                Application.quitting += onQuit;
                // Exit asks first, and quitting is not raised until OK is pressed.
                Object.FindObjectOfType<Ui_Title>().ui_btnExit();
                Engine.RunFrames(1);
                Assert.Contains("真的不再玩玩了吗", Object.FindObjectOfType<Ui_MsgBox>().transform.Find("_msg").GetComponent<Text>().text);
                Assert.Equal(0, quits);
                Press("_btnOk");
                Application.quitting -= onQuit;
                Assert.Equal(1, quits);

                // With a save present, Start asks before clearing progress; OK then opens the
                // new-game screen.
                Press("_btnStart");
                Engine.RunFrames(1);
                Assert.Contains("清除已有进度", Object.FindObjectOfType<Ui_MsgBox>().transform.Find("_msg").GetComponent<Text>().text);
                Press("_btnOk");
                Engine.RunSeconds(1.5f);
                Assert.Null(Object.FindObjectOfType<Ui_Title>());
                Assert.NotNull(Object.FindObjectOfType<Ui_NewGame>());
                Assert.True(Errors.Count == 0, string.Join("\n", Errors));
            }
            finally
            {
                GameStartTests.NewProcess();
            }
        }

        /// <summary>
        /// Builds a bare item slot with a RectTransform, a RawImage icon child and the given item
        /// data, which is all the drag and click handling below uses.
        /// </summary>
        static UiComp_ItemSlot ItemSlot(string name, object item) => Place<UiComp_ItemSlot>(name, s =>
        {
            s.gameObject.AddComponent<RectTransform>();
            s.IconImage = new GameObject("icon").AddComponent<RawImage>();
            s.IconImage.transform.SetParent(s.transform, false);
            s.ItemData = item;
        });

        [Fact]
        public void ItemSlot_ClickShowsTheItem_DraggingAnEquipOntoTheBagUnequipsIt()
        {
            MainCamera();
            GameState.ResetGame();
            var hero = CardDraw.CreateCard("hero_player_melee", 0);
            // SetKey gives the hero the sword, which counts as its weapon until the drag below
            // takes it off.
            hero.SetKey("sword");
            // An equip slot holds a (hero, key) tuple, while a bag slot holds a bare key or
            // nothing.
            var equip = ItemSlot("equip", (hero, "sword"));
            var bag = ItemSlot("bag", null);

            var ev = new UnityEngine.EventSystems.PointerEventData(null) { pointerDrag = equip.gameObject };
            // Beginning the drag shows a preview copy of the icon.
            equip.OnBeginDrag(ev);
            var preview = GameObject.Find("dragIcon(Clone)");
            Assert.True(preview.activeSelf);
            // Dropping onto the empty bag slot unequips the sword into the pack, and ending the
            // drag hides the preview.
            bag.OnDrop(ev);
            equip.OnEndDrag(ev);
            Engine.RunFrames(1);
            Assert.False(hero.rHasEquip("weapon"));
            Assert.Equal(1, GameState.GetPackCount("sword"));
            Assert.False(preview.activeSelf);
            equip.StartAbyssDrag(ev); // another drag start shows the copy too
            Assert.True(preview.activeSelf);
            equip.OnEndDrag(ev);

            // The bag slot is given an item key so the click has something to describe.
            bag.ItemData = "sword";
            bag.OnNodeCampClick(ev); // a drag end leaves clicks working
            bag.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
            Engine.RunFrames(1);
            Assert.NotNull(Object.FindObjectOfType<Ui_ItemDesc>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void FxSndPlay_SpawnsTheStartFxAtOnce_TheDelayedEnableFxLater_OnlyDelTaggedObjectsFireOnDisable()
        {
            var torch = Place<Ex_FxSndPlay>("torch", p =>
            {
                p.transform.position = new Vector3(3, 1, 0);
                // Three triggers on the same hit effect: one at start, one half a second after
                // enable, and one on disable.
                Wire.Set(p, "_triggerList", new[]
                {
                    new TriggerCfg { _trigger = LifecycleHook.onStart, _fx = new CommonCode.RefGameObject { rwAssetPath = "pfb/fx/hit" }, _snd = new CommonCode.RefAudioClip[0] },
                    new TriggerCfg { _trigger = LifecycleHook.onEnable, _delay = 0.5f, _fx = new CommonCode.RefGameObject { rwAssetPath = "pfb/fx/hit" }, _snd = new CommonCode.RefAudioClip[0] },
                    new TriggerCfg { _trigger = LifecycleHook.onDisable, _fx = new CommonCode.RefGameObject { rwAssetPath = "pfb/fx/hit" }, _snd = new CommonCode.RefAudioClip[0] },
                });
            });
            Engine.RunFrames(1);
            var fx = Object.FindObjectsOfType<Game_Fx>();
            Assert.Single(fx);
            // The start effect spawns at once, at the torch's position.
            Assert.Equal(new Vector3(3, 1, 0), fx[0].transform.position);
            // By 0.6 seconds the enable effect, delayed by 0.5, has spawned too.
            Engine.RunSeconds(0.6f);
            Assert.Equal(2, Object.FindObjectsOfType<Game_Fx>().Length);
            // Disabling an untagged object fires no disable effect.
            torch.gameObject.SetActive(false);
            Assert.Equal(2, Object.FindObjectsOfType<Game_Fx>().Length);
            // Once the object is tagged del, a disable fires its effect, making three.
            torch.gameObject.tag = "del";
            torch.gameObject.SetActive(true);
            torch.gameObject.SetActive(false);
            Engine.RunFrames(1);
            Assert.Equal(3, Object.FindObjectsOfType<Game_Fx>().Length);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ParPlayAbs_RunsWhileTimeStands_EndWaitsForTheLastParticleThenDestroys()
        {
            var fx = Place<Ex_ParPlayAbs>("fx", f => f.gameObject.AddComponent<ParticleSystem>());
            var ps = fx.GetComponent<ParticleSystem>();
            // With time stopped, the component still advances its particle system.
            Time.timeScale = 0f;
            Engine.RunFrames(5);
            Assert.True(ps.time > 0f);
            Time.timeScale = 1f;
            ps.Emit(2);
            // end keeps the object while any particle is alive; it is destroyed only after they
            // are gone.
            fx.end();
            Engine.RunFrames(1);
            Assert.NotNull(Object.FindObjectOfType<Ex_ParPlayAbs>());
            Engine.RunSeconds(10f);
            Assert.Null(Object.FindObjectOfType<Ex_ParPlayAbs>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void UiShadowFix_KeepsTheShadowOffsetFixedAsTheTextTurns_RectFitTargetSizesToTheText()
        {
            var label = Place<Ex_UiShadowFix>("label", l =>
            {
                l.gameObject.AddComponent<RectTransform>();
                l.gameObject.AddComponent<Text>();
                l.gameObject.AddComponent<Shadow>();
                Wire.Set(l, "_offset", new Vector2(2, 0));
            });
            // Turning the label by 90 degrees rewrites the shadow's distance so the (2, 0) offset
            // stays fixed, which reads as (0, -2).
            label.transform.localEulerAngles = new Vector3(0, 0, 90);
            var text = label.GetComponent<Text>();
            text.text = "abcd";
            text.fontSize = 10;
            var frame = Place<Ex_RectFitTarget>("frame", f =>
            {
                // Only the width is fitted, to the text plus _exWidth of 6, giving 30; the height
                // of 40 stays as set.
                f.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(5, 40);
                Wire.Set(f, "_target", text);
                Wire.Set(f, "_fitWidth", true);
                Wire.Set(f, "_exWidth", 6f);
            });
            Engine.RunFrames(1);
            var d = label.GetComponent<Shadow>().effectDistance;
            Assert.True(Mathf.Abs(d.x) < 1e-4f && Mathf.Abs(d.y + 2) < 1e-4f, d.ToString());
            Assert.Equal(new Vector2(30, 40), ((RectTransform)frame.transform).sizeDelta);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void CustomImg_QuadWithTheImage_SortingOrder_AlphaAndTintReachTheRenderer()
        {
            var img = Place<Ex_CustomImg>("unitImg", c =>
            {
                c.gameObject.AddComponent<MeshRenderer>();
                c.gameObject.AddComponent<MeshFilter>();
                // The sort order set here is applied to the renderer.
                Wire.Set(c, "_sortOrder", 5);
            });
            var tex = new Texture2D(4, 4);
            // setImg builds the quad mesh from the texture at a scale of 1.
            img.setImg(tex, 1f);
            img.Alpha2 = 0.5f;
            img.SetTintColor(Color.red);

            var renderer = img.GetComponent<MeshRenderer>();
            Assert.Equal(5, renderer.sortingOrder);
            Assert.Equal(new[] { new Vector3(-40, -40, 0), new Vector3(-40, 40, 0), new Vector3(40, 40, 0), new Vector3(40, -40, 0) },
                img.GetComponent<MeshFilter>().mesh.vertices);
            // Texture, alpha and tint go through the renderer's MaterialPropertyBlock, so they are
            // read back from there.
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            Assert.Same(tex, block.GetTexture("_MainTex"));
            Assert.Equal(0.5f, block.GetFloat("_Alpha"));
            Assert.Equal(Color.red, block.GetColor("_Overlay"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void SummonHero_GemFliesIn_TappingItOpensThePanel_CancelClosesAndCallsBack()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._loading.loaded); // as Main makes it
            var summon = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._summonHero.loaded).GetComponent<Ui_SummonHero>();
            // The position is where the gem flies in from.
            summon.init(new Vector3(100, 0, 0)); // from the town's summon button, as the town hub does
            bool ended = false;
            // The end callback is attached through the screen's indexer before anything plays.
            summon["onSummonEnd"] = _ => ended = true;
            var diy = summon.transform.Find("_panelDiy").gameObject;
            Assert.False(diy.activeSelf);
            // After 1.1 seconds the gem has arrived and its effect shows.
            Engine.RunSeconds(1.1f);
            Assert.True(summon.transform.Find("_gemFx").gameObject.activeSelf);

            // Tapping the gem hides the gem panel, and 1.1 seconds later the custom panel shows.
            Press("_btnGem");
            Assert.False(summon.transform.Find("_panelGem").gameObject.activeSelf);
            Engine.RunSeconds(1.1f);
            Assert.True(diy.activeSelf);

            // Cancel fades the screen out, removes it and calls onSummonEnd.
            Press("_btnCancel");
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_SummonHero>());
            Assert.True(ended);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Treasure_LeavingWithChestsLeftAsksFirst_ThenFadesOutAndCloses()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._loading.loaded); // as Main makes it
            GameState.ResetGame();
            var room = TreasureRoom();
            // Leaving while chests are unopened asks first; OK then fades out and closes the room.
            room.ui_btnCancel();
            Engine.RunFrames(1);
            var box = Object.FindObjectOfType<Ui_MsgBox>();
            Assert.Contains("还有未打开的宝箱", box.transform.Find("_msg").GetComponent<Text>().text);
            box.transform.Find("_btnOk").GetComponent<Button>().Press();
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_Treasure>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Story_OptionsWaitForAChoice_ThePickedBranchRuns_ItsReturnGoesOnWithTheScript()
        {
            StoryWithOptions(out var story, out var msg, out var done);
            Assert.Equal("Which?", msg.text);
            var options = story.transform.Find("_optionFrame");
            var right = Array.Find(options.GetComponentsInChildren<Text>(), t => t.text == "Right").transform.parent;
            Assert.True(options.GetComponentsInChildren<Text>().Length >= 2);
            // Picking Right runs its branch, and a tap shows its line.
            right.GetComponent<Button>().Press();
            Engine.RunSeconds(1f);
            story.ui_tapScreen();
            Engine.RunFrames(1);
            Assert.Equal("right!", msg.text);
            // The branch's return resumes the script at the line after the choice, so the story is
            // not closed.
            for (int i = 0; i < 4; i++) { story.ui_tapScreen(); Engine.RunSeconds(0.5f); }
            Assert.Equal("after", msg.text);
            Assert.False(done());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Story_SkipStillWaitsForAChoice_ThenRunsThroughTheBranch_ItsEndClosesTheStory()
        {
            StoryWithOptions(out var story, out var msg, out var done);
            var skip = story.transform.Find("_btnSkip").gameObject;
            // Skip hides itself and runs ahead, but it still stops at the choice.
            skip.GetComponent<Button>().Press();
            Assert.False(skip.activeSelf);
            Engine.RunSeconds(2f);
            Assert.False(done());
            var left = Array.Find(story.transform.Find("_optionFrame").GetComponentsInChildren<Text>(), t => t.text == "Left").transform.parent;
            // Left has no return, so the end of its branch closes the story and calls back.
            left.GetComponent<Button>().Press();
            Engine.RunSeconds(4f);
            Assert.True(done());
            Assert.Null(Object.FindObjectOfType<Ui_Story>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Story_InitLayout_OnA16By9Screen_ShowsTheScreenPatches()
        {
            StoryWithOptions(out var story, out _, out _);
            var patches = new[] { new GameObject("patch0"), new GameObject("patch1") };
            patches[1].SetActive(false);
            Wire.Set(story, "_screenPatch", patches);
            // InitLayout is private, so it is invoked through reflection after the patches are
            // wired in.
            typeof(Ui_Story).GetMethod("InitLayout", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(story, null);
            Assert.True(patches[1].activeSelf); // the stand-in screen is 1920x1080
        }

        // Opens the story screen on a script of a line, then a choice of two branches of one line
        // each (the right one ends with "return"), then a line, as the event table hands it on;
        // runs until the choice is laid out.
        static void StoryWithOptions(out Ui_Story story, out Text msg, out Func<bool> done)
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._loading.loaded); // as Main makes it
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            // Extras is the script: a string is a step, and a dictionary is a choice whose keys
            // are the option labels and whose values are the branch steps.
            var script = new ConfigEntry
            {
                Key = "test",
                Extras = new object[]
                {
                    "msg:? Which?",
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        ["Left"] = new object[] { "msg:? left!" },
                        ["Right"] = new object[] { "msg:? right!", "return" },
                    },
                    "msg:? after",
                },
            };
            bool closed = false;
            // The close callback sets closed, and done reads it.
            story = CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._story.loaded, (script, (Action)(() => closed = true)), true).GetComponent<Ui_Story>();
            msg = story.transform.Find("talkFrame/_talkMsg").GetComponent<Text>();
            // Two taps, with time between them, bring the script through its first line to the
            // laid-out choice.
            Engine.RunFrames(2);
            story.ui_tapScreen();
            Engine.RunFrames(1);
            story.ui_tapScreen();
            Engine.RunSeconds(1f);
            done = () => closed;
        }

        [Fact]
        public void Title_TestEventButton_PlaysTheMainTestEventAsAStory()
        {
            GameStartTests.NewProcess();
            try
            {
                StartWithSave(Application.version);
                // The test event button plays the configured test event as a story, which opens on
                // the town welcome line.
                Object.FindObjectOfType<Ui_Title>().ui_btnTestEvt();
                Engine.RunFrames(2);
                var story = Object.FindObjectOfType<Ui_Story>();
                story.ui_tapScreen();
                Engine.RunFrames(1);
                Assert.Equal("欢迎来到城镇。公会里贴着新的委托，去看看吧。", story.transform.Find("talkFrame/_talkMsg").GetComponent<Text>().text);
                Assert.True(Errors.Count == 0, string.Join("\n", Errors));
            }
            finally
            {
                GameStartTests.NewProcess();
            }
        }

        [Fact]
        public void Title_TestDeckButton_StartsTheTestHeroInTheTestRoom()
        {
            GameStartTests.NewProcess();
            try
            {
                StartWithSave(Application.version);
                // The test button starts the test hero in a battle with a filled card collection
                // and leaves the title.
                Object.FindObjectOfType<Ui_Title>().ui_btnTest();
                Engine.RunFrames(2);
                Assert.True(GameFlow.IsInBattle);
                Assert.Equal("testPlayer", GameState.PlayerStats._name);
                Assert.NotEmpty(GameState.CardCollection);
                Assert.Null(Object.FindObjectOfType<Ui_Title>());
                Assert.True(Errors.Count == 0, string.Join("\n", Errors));
            }
            finally
            {
                GameStartTests.NewProcess();
            }
        }

        [Fact]
        public void Title_TestItemButton_PacksTheMainTestItemsAndRelics()
        {
            GameStartTests.NewProcess();
            try
            {
                StartWithSave(Application.version);
                // The test data names item and relic keys; the test-item button adds them to the
                // pack, with gold counted 3 from its entry.
                Main.CurrentTestData._testItem = new[] { "gold#3" };
                Main.CurrentTestData._testRelic = new[] { "relic_owl" };
                Object.FindObjectOfType<Ui_Title>().ui_btnTestItem();
                Assert.Equal(3, GameState.GetPackCount("gold"));
                Assert.Equal(1, GameState.GetPackCount("relic_owl"));
                Assert.True(Errors.Count == 0, string.Join("\n", Errors));
            }
            finally
            {
                GameStartTests.NewProcess();
            }
        }

        [Fact]
        public void ObjStatus_OnAGoblinInTheFirstRoom_ShowsItsDefenceWhenTheUnitHints()
        {
            GameStartTests.NewProcess();
            try
            {
                PlayerPrefs.DeleteAll();
                GameStartTests.Start();
                Engine.RunSeconds(1.5f);
                Press("_btnOk");
                Press("_btnStart");
                Engine.RunSeconds(1.5f);
                GameObject.Find("_charName").GetComponent<InputField>().text = "阿尔托";
                Press("_btnOk");
                Engine.RunSeconds(2f);
                // The first unit of the other team in the first room.
                var goblin = System.Linq.Enumerable.First(Game_XObj.OtherTeamObjs);

                // The overlay as the unit's prefab holds it: the gauge and the hint row.
                var status = Place<Ex_ObjStatus>("status", s =>
                {
                    var gauge = new GameObject("gauge");
                    gauge.transform.SetParent(s.transform, false);
                    Wire.Set(s, "clippedSprite", gauge.AddComponent<tk2dClippedSprite>());
                    Wire.Set(s, "_obj", goblin);
                    var row = new GameObject("hints").transform;
                    row.SetParent(s.transform, false);
                    // Creates a child of the hint row holding a component of type T, wires it to
                    // the field with the same name, and returns it.
                    T Part<T>(string f) where T : Component
                    {
                        var part = new GameObject(f).AddComponent<T>();
                        part.transform.SetParent(row, false);
                        Wire.Set(s, f, part);
                        return part;
                    }
                    foreach (var f in new[] { "_hintIc", "_hintIcDef", "_hintIcThorns" }) Part<RawImage>(f);
                    foreach (var f in new[] { "_hintVal", "_hintValDef", "_hintValThorns" }) Part<Text>(f);
                    foreach (var f in new[] { "_blank", "_blank1" })
                    {
                        var blank = new GameObject(f);
                        blank.transform.SetParent(row, false);
                        Wire.Set(s, f, blank);
                    }
                }, goblin.transform);
                Engine.RunFrames(1);
                var row2 = status.transform.Find("hints");
                // The hint row stays hidden until the unit sends a hint.
                Assert.False(row2.gameObject.activeSelf);

                // A parry of 3 followed by an objHint notice shows the row, with 3 as the defence.
                goblin.ExtraData.SetModValue(ModType.parry, 3f); // a parry stance, as a card gives
                goblin.notify("objHint");
                Assert.True(row2.gameObject.activeSelf);
                Assert.Equal("3", row2.Find("_hintValDef").GetComponent<Text>().text);
                Assert.False(row2.Find("_hintVal").gameObject.activeSelf); // no attack planned
                Assert.True(Errors.Count == 0, string.Join("\n", Errors));
            }
            finally
            {
                GameStartTests.NewProcess();
            }
        }
    }
}
