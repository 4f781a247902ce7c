/*
 * UI tests for several screens, each driven the way the game drives it. A test resets GameState
 * and opens a screen from its prefab through CardDraw.ShowUi or SharedRunner.GetOrCreate. It then
 * presses buttons or calls handlers, and checks both GameState and the screen's children found by
 * path. The recruit tests share Tavern, which seeds gold and a saved town before opening the
 * recruit screen, so each starts from the same two-slot town. NewGameTests resets the process on
 * construction and disposal, and ObjStatusTests starts from BattleTest's NewRoom. Each test ends
 * by requiring that Errors stayed empty.
 */
using SoulsGame;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Screens N..R: the relic screen, the tavern.</summary>
    public class ScreensNRTests : SceneTest
    {
        [Fact]
        public void Relic_OwnedRelicListed_ActivatedIntoASlot_RemovedBackToTheList()
        {
            // ResetGame comes first so that packs, relic slots and the player left by earlier
            // tests can't change the counts asserted below.
            GameState.ResetGame();
            // Two copies of one relic key still make a single list entry; the copy count becomes
            // its level, which is why Ⅱ is expected.
            GameState.AddPack("relic_owl", 2);
            GameState.AddPack("gold", 50);
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            var deck = CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._deck.loaded, null, true);
            // The relic screen is reached through the deck's own button rather than opened
            // directly, so the test covers the same path a player takes.
            deck.transform.Find("_btnRelic").GetComponent<Button>().Press(); // as the deck opens it
            var relic = Object.FindObjectOfType<Ui_Relic>();

            // Only the relic is listed, named by its key, at level Ⅱ for two copies; nothing is active.
            var content = relic.transform.Find("_relicFrame/content");
            // Exactly one child under content: the gold added above is in the pack but is not a
            // relic, so it is not listed.
            Assert.Equal(1, content.childCount);
            var listed = content.GetChild(0);
            Assert.True(listed.gameObject.activeSelf);
            Assert.Equal("relic_owl", listed.name);
            Assert.Equal("Ⅱ", listed.Find("lv").GetComponent<Text>().text);
            var slot0 = relic.transform.Find("_activeRelicFrame/slot0");
            // An empty slot hides its icon; this is the baseline that activation changes.
            Assert.False(slot0.Find("icon").gameObject.activeSelf);

            // Pressing the listed entry puts its key into RelicSlots, shows slot0's icon with the
            // same level, and hides the list entry rather than destroying it.
            listed.GetComponent<Button>().Press();
            Assert.Equal(new[] { "relic_owl" }, GameState.RelicSlots);
            Assert.True(slot0.Find("icon").gameObject.activeSelf);
            Assert.Equal("Ⅱ", slot0.Find("lv").GetComponent<Text>().text);
            Assert.False(listed.gameObject.activeSelf);

            // Removal undoes each effect of activation, and the same listed object becomes active
            // again, which is why the test holds on to that reference.
            slot0.Find("btnRemove").GetComponent<Button>().Press();
            Assert.Empty(GameState.RelicSlots);
            Assert.False(slot0.Find("icon").gameObject.activeSelf);
            Assert.True(listed.gameObject.activeSelf);
            // The message joins every recorded error, so a failing run names them.
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The tavern of a town with a troop waiting in its second slot, opened as the town hub
        // opens a recruit building.
        static Ui_Recruit Tavern(int gold)
        {
            // Gold is the only pack, so each caller starts with exactly the amount it passes in.
            GameState.ResetGame();
            GameState.AddPack("gold", gold);
            // The tip and loading screens are created before the recruit screen, so that the tips
            // the tests read have a screen to appear on.
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._tip.loaded); // as Main makes them
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._loading.loaded);
            var town = new Save_WorldPos { Id = "town0", _tag = "town" };
            // Slot 0 is null, an empty slot open for recruiting, and slot 1 holds a troop waiting
            // to join; every recruit test depends on this layout.
            town._troops = new System.Collections.Generic.List<Save_Card> { null, CardDraw.CreateCard("merc_militia", 0) };
            GameState.SetWorldPos("town0", town);
            // init finds the town by its id, so the town must already be stored with SetWorldPos.
            var ui = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._recruit.loaded).GetComponent<Ui_Recruit>();
            ui.init("town0");
            return ui;
        }

        /// <summary>
        /// A path that matches nothing gives a null Transform, and the call throws, failing the
        /// test.
        /// </summary>
        static void Press(Ui_Recruit ui, string path) => ui.transform.Find(path).GetComponent<Button>().Press();

        [Fact]
        public void Recruit_EmptySlotRecruitsForGold_JoinBringsTheTroopIntoTheDeck_JoinAllTheRest()
        {
            var ui = Tavern(1000);
            // Two frames let the screen lay out its slots before they are read; the gold check
            // then shows that opening alone charges nothing.
            Engine.RunFrames(2);
            Assert.Equal(1000, GameState.GetPackCount("gold")); // opening spends nothing
            Assert.Equal("10", ui.transform.Find("slots/slot0/cost").GetComponent<Text>().text); // vals _recruitCost
            Assert.True(ui.transform.Find("_btnRecruitAll").gameObject.activeSelf);

            // Joining slot 1 adds its troop to CardCollection, a single card since ResetGame
            // emptied it, and shows the slot's joined marker.
            Press(ui, "slots/slot1/join");
            Assert.Single(GameState.CardCollection);
            Assert.True(ui.transform.Find("slots/slot1/joined").gameObject.activeSelf);

            // Recruiting into slot 0 charges the cost shown on it: 1000 - 10 = 990, and the slot
            // now holds a troop.
            Press(ui, "slots/slot0/empty");
            Assert.Equal(990, GameState.GetPackCount("gold"));
            Assert.NotNull(GameState.GetWorldPos("town0")._troops[0]);
            // A troop that has not joined sits in a slot again, so the join-all button shows.
            Assert.True(ui.transform.Find("_btnJoinAll").gameObject.activeSelf);
            // Join all brings in the remaining troop over half a second, giving two cards; with no
            // troop left in the town, the no-card hint shows.
            Press(ui, "_btnJoinAll");
            Engine.RunSeconds(0.5f);
            Assert.Equal(2, GameState.CardCollection.Count);
            Assert.True(ui.transform.Find("_hintNoCard").gameObject.activeSelf);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Recruit_TooLittleGoldIsRefused_RecruitAllFillsEveryEmptySlotItCanPayFor()
        {
            // Tavern(5) leaves 5 gold against a cost of 10, so the recruit is refused.
            var ui = Tavern(5);
            Press(ui, "slots/slot0/empty");
            Engine.RunFrames(2);
            // The refusal shows as a tip, and slot 0 stays null.
            Assert.Equal("金币不足", GameStartTests.Tip.text);
            Assert.Null(GameState.GetWorldPos("town0")._troops[0]);

            // 5 + 10 = 15 gold covers one recruit at 10; slot 0 is the only empty slot, so recruit
            // all pays once and leaves 5.
            GameState.AddPack("gold", 10);
            Press(ui, "_btnRecruitAll");
            Engine.RunSeconds(0.5f);
            Assert.Equal(5, GameState.GetPackCount("gold"));
            Assert.NotNull(GameState.GetWorldPos("town0")._troops[0]);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The recruit screen's other refreshes, on the tavern: the salary shows, and a troop whose
        // bit is set in the refresh's mask shows its joined marker.
        [Fact]
        public void Recruit_OtherRefreshes_ShowTheSalary_AndAJoinedTroopsMarker()
        {
            var ui = Tavern(1000);
            // RefreshView writes the salary text checked on the next line.
            ui.RefreshView();
            Assert.Equal("开支 0", ui.transform.Find("_salary").GetComponent<Text>().text);
            var joined = ui.transform.Find("slots/slot1/joined").gameObject;
            // Each pair names a key in the town's data and the refresh expected to read it; the
            // loop runs the same three steps for each pair.
            foreach (var (key, refresh) in new (string, System.Action)[] { ("start_town", ui.RefreshView4), ("reach", ui.RefreshSlots), ("classGuard", ui.RefreshWave) })
            {
                // 2 is 1 << 1, so only slot 1's bit is set in the mask stored under this key.
                GameState.GetWorldPos("town0")._data.SetEntry(key, 2); // slot 1's bit
                // Because refresh() hides the marker first, the assert below shows that the
                // targeted refresh alone turned it back on.
                ui.refresh(); // the built refresh clears the marker
                refresh();
                // The key is passed as the assert's message, naming which refresh failed.
                Assert.True(joined.activeSelf, key);
            }
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The failed screen's quest checks, the quest still current: the new-game quest counts as
        // a death (the dead button; the quest is given up), any other as a plain failure.
        [Fact]
        public void QuestFailed_QuestChecks_TheNewGameQuestIsADeath_AnyOtherAPlainFailure()
        {
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            var newGame = CardDraw.ToSaveQuest(Cfg_Quest.Inst.GetQuestByIdAlt("newGame"));
            var other = CardDraw.ToSaveQuest(Cfg_Quest.Inst.GetQuestByIdAlt("mainRoad"));
            GameState.CurrentQuest = newGame;
            // The failed screen opens with the new-game quest current.
            var failed = (Ui_QuestFailed)CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._questFailed.loaded, null, true);
            var dead = failed.transform.Find("_btnDead").gameObject;
            // The dead button is hidden by hand, so the next check can only pass if OnQuestCheck
            // turns it on.
            dead.SetActive(false);

            GameState.CurrentQuest = newGame;
            // With the new-game quest current, the check treats the failure as a death and shows
            // the dead button.
            failed.OnQuestCheck(null);
            Assert.True(dead.activeSelf);
            GameState.CurrentQuest = other;
            // For any other quest, the state handler leaves CurrentQuest as it was, and the retry
            // handler shows the return button.
            failed.OnQuestState(null);
            Assert.Same(other, GameState.CurrentQuest);
            failed.OnQuestRetry(null);
            Assert.True(failed.transform.Find("_btnReturn").gameObject.activeSelf);
            GameState.CurrentQuest = newGame;
            // show, run with the new-game quest current, gives the quest up and sets CurrentQuest
            // to null.
            failed.show(null);
            Assert.Null(GameState.CurrentQuest);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    /// <summary>The new-game screen as the title's start opens it.</summary>
    public class NewGameTests : SceneTest, System.IDisposable
    {
        /// <summary>
        /// NewProcess runs before each test and again on disposal, so the title flow starts clean
        /// and leaves nothing behind for the next test.
        /// </summary>
        public NewGameTests() => GameStartTests.NewProcess();

        /// <summary>
        /// This is the explicit interface implementation: it runs the class's own Dispose first,
        /// then resets the process once more.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            Dispose();
            GameStartTests.NewProcess();
        }

        [Fact]
        public void NewGame_BrowsesTheLeaders_RefusesAnUnnamedHero_CancelGoesBackToTheTitle()
        {
            // PlayerPrefs are cleared so that no earlier save changes what the title offers.
            PlayerPrefs.DeleteAll();
            GameStartTests.Start();
            Engine.RunSeconds(1.5f);
            // The first OK closes the notice the title shows at start; Start then opens the
            // new-game screen after the fade.
            GameStartTests.Click("_btnOk");
            GameStartTests.Click("_btnStart");
            Engine.RunSeconds(1.5f);
            var screen = Object.FindObjectOfType<Ui_NewGame>();
            Text Shown(string child) => screen.transform.Find(child).GetComponent<Text>();

            // The leaders (tag "leader") in their sort order, browsed with the screen's buttons,
            // wrapping at both ends; their names from the language pack.
            Assert.Equal("佣兵", Shown("_descTitle").text);
            // Browsing wraps: with two leaders, two presses of Next return to the first, and Prev
            // from the first goes to the last.
            screen.transform.Find("_btnNext").GetComponent<Button>().Press();
            Assert.Equal("骑士", Shown("_descTitle").text);
            screen.transform.Find("_btnNext").GetComponent<Button>().Press();
            Assert.Equal("佣兵", Shown("_descTitle").text);
            screen.transform.Find("_btnPrev").GetComponent<Button>().Press();
            Assert.Equal("骑士", Shown("_descTitle").text);

            // No name entered: refused with a tip, no game starts.
            screen.transform.Find("_btnOk").GetComponent<Button>().Press();
            Engine.RunFrames(2);
            Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == "请输入主角名字");
            Assert.False(GameFlow.IsInBattle);

            // Cancel fades back to the title over 1.5 seconds and removes the new-game screen.
            screen.transform.Find("_btnCancel").GetComponent<Button>().Press();
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_NewGame>());
            Assert.NotNull(Object.FindObjectOfType<Ui_Title>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    /// <summary>A unit's status overlay (Ex_ObjStatus on the unit prefab pfb/objs/objBase) in the
    /// first quest's room.</summary>
    public class ObjStatusTests : BattleTest
    {
        [Fact]
        public void ObjStatus_OnTheUnitPrefab_GaugeFollowsTheUnitsHp()
        {
            NewRoom();
            var unit = GameFlow.Context; // the test hero, 30 hp
            var status = unit.transform.Find("status");
            var gauge = status.Find("gauge").GetComponent<tk2dClippedSprite>();
            // At full health the gauge object stays hidden.
            Assert.False(gauge.gameObject.activeSelf); // full health: no gauge

            // The hero is hit with a slash card at its own position, which leaves its hp below the
            // maximum.
            CombatUtil.hit(unit, CardDraw.CreateCard("slash", 0), unit.transform.position, Vector3.left);
            // The expected fill is current hp over max hp, with max read from MaxData's Hp
            // modifier and 1 as the fallback.
            float rate = unit.getHpVal() / (float)UnityExtensions.GetModValue<ModType>(unit.MaxData, ModType.Hp, 1);
            Assert.True(rate < 1f);
            Engine.RunFrames(1);
            Assert.True(gauge.gameObject.activeSelf);
            // The gauge's fill is read as the negated y of its clip rect.
            float first = -gauge.GetClipRect().y;
            // One frame after the hit, the fill lies between full and the new rate, which shows
            // that it eases rather than jumping.
            Assert.True(first < 1f && first > rate); // eases down toward the hp rate
            Engine.RunSeconds(2f);
            // After two seconds the ease has reached the rate, compared to two decimal places.
            Assert.Equal(rate, -gauge.GetClipRect().y, 2);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ObjStatus_ActionAndSceneSelectHints_ShowTheDefenceTheyWrite()
        {
            NewRoom();
            var status = GameFlow.Context.transform.Find("status");
            var hints = status.GetComponent<Ex_ObjStatus>();
            var def = status.Find("hint/valDef").GetComponent<Text>();
            // Both hint handlers are checked the same way: each must write the defence total into
            // valDef and show the text and its icon.
            foreach (var send in new System.Action[] { () => hints.HandleActionMessage("{0},{1}"), () => hints.HandleSceneSelectMessage("CanvasSceneSelect") })
            {
                // Clearing the text first makes the NotEqual check prove that this send wrote it.
                def.text = "";
                send(); // the hero's defence total is not zero
                Assert.NotEqual("", def.text);
                Assert.True(def.gameObject.activeSelf);
                Assert.True(status.Find("hint/icDef").gameObject.activeSelf);
            }
        }
    }
}
