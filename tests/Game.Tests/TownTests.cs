/*
 * Drives the town hub through real button presses in a stepped engine and checks the game state
 * and screens that result. Every test first reaches town through ContinueIntoTown. That replays a
 * short game up to the title and comes back through Continue, with an optional hook for adding
 * items on the way. Time passes only through Engine.RunSeconds and Engine.RunFrames, so the wait
 * after each press is what lets fades and screen loads finish before the next lookup. Most tests
 * end by asserting that Errors is empty, so any error collected during the flow fails them.
 */
using System.Linq;
using SoulsGame;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The town hub (Ui_Navi) as a player reaches it: a new game, the first quest won,
    /// its results, back to town, the title and Continue.</summary>
    public partial class TownTests : SceneTest, System.IDisposable
    {
        /// <summary>
        /// Each test starts from a fresh GameFlowTests.NewProcess, so state from an earlier test
        /// cannot change what this one sees.
        /// </summary>
        public TownTests() => GameFlowTests.NewProcess();

        void System.IDisposable.Dispose()
        {
            // The cleanup named Dispose on this class or SceneTest runs first, and the process is
            // then reset again, so a test that stopped mid-flow still leaves a fresh start behind.
            Dispose();
            GameFlowTests.NewProcess();
        }

        static void Click(string button) => GameStartTests.Click(button);

        /// <summary>
        /// Takes a Transform instead of a name, for buttons reached through a known parent such as
        /// the navi's buildings.
        /// </summary>
        static void Press(Transform button) => button.GetComponent<Button>().Press();

        // New game, the first room won, its results, back to town, the title and Continue.
        static Ui_Navi ContinueIntoTown(System.Action beforeContinue = null)
        {
            GameStartTests.NewGame();
            GameStartTests.PlayFirstCard();
            // Ending the turn and running three seconds lets the other side's turn play out before
            // the second card wins the room.
            GameFlow.FinishTurn();
            Engine.RunSeconds(3f);
            GameStartTests.PlayFirstCard();
            Engine.RunSeconds(1f);
            Click("_btnReturn");
            Engine.RunSeconds(1.5f);
            // The quest info screen is driven by hand: ui_onFadeEnd skips its fade, then it is
            // touched every 10 frames until its return button shows, for at most 60 touches, so a
            // stuck text cannot loop forever.
            var info = Object.FindObjectOfType<Ui_QuestInfo>();
            info.ui_onFadeEnd();
            for (int i = 0; i < 60 && !info.transform.Find("_btnReturn").gameObject.activeSelf; i++) { info.ui_touchScreen(); Engine.RunFrames(10); }
            Click("_btnReturn");
            Engine.RunSeconds(1.5f);
            Engine.RunSeconds(1f);
            // Going to the main title and pressing Continue brings the player to town through the
            // title's path rather than straight from the results.
            Press(Object.FindObjectOfType<Ui_Navi>().transform.Find("_btnSysMenu"));
            Engine.RunFrames(2);
            Click("_btnMainTitle");
            Engine.RunSeconds(1.5f);
            // Runs while the title is shown, before Continue; the tests use it to add items to the
            // pack that the town screens will then show.
            beforeContinue?.Invoke();
            Click("_btnContinue");
            Engine.RunSeconds(1.5f);
            return Object.FindObjectOfType<Ui_Navi>();
        }

        [Fact]
        public void Continue_TownShowsItsBuildings_HealAndSupplyChargeGoldAndDays_ShopAndTavernOpen()
        {
            var navi = ContinueIntoTown();

            // StayWorldPos names the node the player stays at; its first two sub-nodes are
            // expected to be the shop and the tavern, in that order.
            Save_WorldPos town = GameState.GetWorldPos(GameState.StayWorldPos);
            Assert.Equal("town", town.CfgId);
            var buildings = navi.transform.Find("buildings");
            Assert.True(buildings.gameObject.activeInHierarchy);
            var shop = buildings.Find(town._subNodes[0]);
            var tavern = buildings.Find(town._subNodes[1]);
            Assert.Equal(("shop", "tavern"), (GameState.GetWorldPos(shop.name).CfgId, GameState.GetWorldPos(tavern.name).CfgId));
            Assert.True(shop.gameObject.activeSelf && tavern.gameObject.activeSelf);
            Assert.Equal(UnityExtensions.Localize(town._name), navi.transform.Find("_title").GetComponent<Text>().text);
            Assert.True(navi.transform.Find("_btnQuest").gameObject.activeSelf);
            Assert.False(navi.transform.Find("_btnExplor").gameObject.activeSelf); // the main story is not far enough

            // Heal at the camp: the hurt hero costs gold and days.
            GameState.AddPack("gold", 80); // 100 with the first quest's reward
            float hurt = GameState.PlayerStats._hpRate;
            Assert.True(hurt < 1f);
            // The cost scales with missing health and the cast truncates: with a heal cost of 100
            // and a health rate of 0.6, it is (int)(100 * 0.4) = 40.
            int cost = (int)(Cfg_Vals.Inst._healCostInTown * (1f - hurt));
            Press(buildings.Find("camp"));
            Engine.RunFrames(2);
            Assert.Contains($"需要花费{cost}金币，用10天", Object.FindObjectOfType<Ui_MsgBox>().transform.Find("_msg").GetComponent<Text>().text);
            Click("_btnOk");
            Engine.RunFrames(2);
            // Healing takes the cost from the 100 gold, sets the days to 10 and fills health.
            Assert.Equal((100 - cost, 10, 1f), (GameState.GetPackCount("gold"), GameState.DaysPast, GameState.PlayerStats._hpRate));
            Press(buildings.Find("camp")); // nobody hurt: the deck opens
            Engine.RunSeconds(1.5f);
            Assert.NotNull(Object.FindObjectOfType<Ui_Deck>());

            // Supply before the quest board: ten supplies at a gold each, then the quest board opens.
            Press(navi.transform.Find("_btnQuest"));
            Engine.RunFrames(2);
            Click("_btnOk");
            Engine.RunFrames(2);
            Assert.Equal((90 - cost, 10), (GameState.GetPackCount("gold"), GameState.GetPackCount("supply")));
            // With supplies now held, the second press opens the quest board with no question.
            Press(navi.transform.Find("_btnQuest"));
            Engine.RunSeconds(1.5f);
            Assert.NotNull(Object.FindObjectOfType<Ui_Quest>());

            // The shop and the tavern open their screens.
            Press(shop);
            Engine.RunSeconds(1.5f);
            Assert.NotNull(Object.FindObjectOfType<Ui_Trade>());
            Press(tavern);
            Engine.RunSeconds(1.5f);
            Assert.NotNull(Object.FindObjectOfType<Ui_Recruit>());
            // Cancel on the navi closes the building's screen and brings back the town's buildings
            // and system menu.
            Press(navi.transform.Find("_btnCancel")); // out of the building, back to the town
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_Recruit>());
            Assert.True(buildings.gameObject.activeInHierarchy && navi.transform.Find("_btnSysMenu").gameObject.activeSelf);
            // The hero: its equipment screen.
            Press(buildings.Find("hero"));
            Engine.RunSeconds(1.5f);
            Assert.NotNull(Object.FindObjectOfType<Ui_CardDesc>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    
        [Fact]
        public void Explore_ConfirmedLeavesTownForAWildQuestsDungeon_ItsRetreatThroughTheCampEndsInTown()
        {
            var navi = ContinueIntoTown();
            string town = GameState.StayWorldPos;

            // The explore button is hidden at this point in the story, as the first test asserts,
            // so its handler is called directly.
            navi.ui_btnExplor();
            Engine.RunFrames(2);
            Click("_btnOk");
            Engine.RunFrames(2);
            Assert.True(GameFlow.IsInDungeon());
            // The quest records the town it was taken from, which is where its retreat must end.
            Assert.Equal(("goblinCave", town), (GameState.CurrentQuest._id, GameState.CurrentQuest._from));
            Assert.Equal("探索地点 0/2", ScreensAMTests.TextOf(Object.FindObjectOfType<Ui_Dungeon>(), "_questMsg")); // its goal: the map's places
            // The navi takes the map's mode: no Cancel, none of the town's buildings, the system menu.
            bool On(string child) => navi.transform.Find(child).gameObject.activeSelf;
            string shop = "buildings/" + GameState.GetWorldPos(town)._subNodes[0];
            Assert.Equal((false, false, true), (On("_btnCancel"), On(shop), On("_btnSysMenu")));

            // Back to town with the goal unmet (返回城镇): the camp opens over the town, and its exit
            // leaves the town's navi.
            Object.FindObjectOfType<Ui_Dungeon>().ui_btnExit();
            Assert.Equal("返回城镇", ScreensAMTests.TextOf(Object.FindObjectOfType<Ui_MsgBox>(), "titleFrame/_title"));
            Click("_btnOk");
            Engine.RunSeconds(1.5f);
            Object.FindObjectOfType<Ui_DungeonCamp>().ui_btnExit();
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_DungeonCamp>());
            // After the camp's exit the navi has its town mode again, with Cancel, the quest
            // button and the shop shown.
            Assert.Equal((false, true, true), (On("_btnCancel"), On("_btnQuest"), On(shop)));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void MainQuestChain_TheBoardOffersTheStepItsValueReached_TheThirdStepShowsExplore()
        {
            var navi = ContinueIntoTown(); // the first quest's end set game:main to 1
            // The board is made directly instead of through the button, so init can be run again
            // after game:main changes.
            var board = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._quest.loaded).GetComponent<Ui_Quest>();
            board.init(GameState.StayWorldPos);
            // The same slot object is read after the second init, so this also checks that init
            // rebinds the existing slot to the new quest.
            var slot = board.GetComponentsInChildren<Ui_Quest_Slot>()[0];
            Assert.Equal("mainRoad", ((Save_Quest)slot.BoundData)._id);
            // Sets the global value with the same command runner the game uses, without playing
            // the second quest.
            AudioPlayer.RunCmds("glbVal game:main = 2"); // as the second step's end leaves it
            board.init(GameState.StayWorldPos);
            Assert.Equal("mainChief", ((Save_Quest)slot.BoundData)._id);

            board.ui_btnAccept(slot);
            Engine.RunFrames(1);
            Click("_btnOk");
            Engine.RunFrames(2);
            // Playing the step through, killing its goblins and returning through the results is
            // what should move the story far enough to show Explore.
            GameFlowTests.EnterNextNode(Object.FindObjectOfType<Ui_Dungeon>());
            GameFlowTests.KillTheGoblins();
            DungeonMapTests.ReturnThroughTheResults();
            Assert.True(navi.transform.Find("_btnExplor").gameObject.activeSelf);
        }

        [Fact]
        public void TownShop_BuysOnlyItsProduct_ASupplyDroppedToSellIsRefused()
        {
            // The two supplies are added at the title, so they are in the backpack when the shop
            // opens.
            var navi = ContinueIntoTown(() => GameState.AddPack("supply", 2));
            Press(navi.transform.Find("buildings").Find(GameState.GetWorldPos(GameState.StayWorldPos)._subNodes[0]));
            Engine.RunSeconds(1.5f);
            // Backpack slots hold a (Save_Card, string) tuple, and the string is the item id used
            // to find the supply.
            var supply = System.Array.Find(Object.FindObjectsOfType<UiComp_ItemSlot>(), s => s.ItemData is System.ValueTuple<Save_Card, string> d && d.Item2 == "supply");
            // The sell-drop handler is called directly, with a pointer event that drags the supply
            // slot, instead of a simulated drag.
            Object.FindObjectOfType<Ui_Backpack>().ui_onItemDropSell(new UnityEngine.EventSystems.PointerEventData(null) { pointerDrag = supply.gameObject });
            Engine.RunFrames(2);
            Assert.Equal("不符合的物品类型", GameStartTests.Tip.text); // the shop buys weapons
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void TownShop_ASwordDraggedOntoTheSellArea_IsSoldThroughTheQuantityBox()
        {
            var navi = ContinueIntoTown(() => GameState.AddPack("sword", 2));
            Press(navi.transform.Find("buildings").Find(GameState.GetWorldPos(GameState.StayWorldPos)._subNodes[0]));
            Engine.RunSeconds(1.5f);
            var sword = System.Array.Find(Object.FindObjectsOfType<UiComp_ItemSlot>(), s => s.ItemData is System.ValueTuple<Save_Card, string> d && d.Item2 == "sword").gameObject;
            // This time the drag goes through a full begin and end, which is what shows and then
            // hides the sell area.
            GameStartTests.DragOnto(sword, "_dragSellArea"); // the sell area, shown as the drag begins
            Engine.RunFrames(1);
            Assert.False(Object.FindObjectOfType<Ui_Backpack>().transform.Find("_dragSellArea").gameObject.activeSelf); // hidden as it ends
            Assert.Equal("长剑", GameObject.Find("ui_sellBox(Clone)/_sellSlot/name").GetComponent<Text>().text);
            Click("_btnOk");
            Engine.RunFrames(2);
            // Confirming the quantity box sells one of the two swords, leaving one.
            Assert.Equal(1, GameState.GetPackCount("sword"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void QuestBoard_RefusesAQuestWithMoreMercenariesThanTheHerosLeadership()
        {
            var navi = ContinueIntoTown();
            // With a leadership of 4, five militia cards put the mercenaries above it.
            Assert.Equal(4, GameState.GetHeroValue<int>(OfficerAbility.leadership, -1)); // the new hero's, from vals
            for (int i = 0; i < 5; i++) GameState.CardCollection.Add(CardDraw.CreateCard("merc_militia"));
            Press(navi.transform.Find("_btnQuest"));
            Engine.RunFrames(2);
            // Declining the supplies still opens the board, so the refusal below comes from
            // leadership and not from supplies.
            Click("_btnCancel"); // no supplies bought: the board opens
            Engine.RunSeconds(1.5f);
            var board = Object.FindObjectOfType<Ui_Quest>();
            Assert.Equal("前方的道路", board.GetComponentsInChildren<Ui_Quest_Slot>(true)[0].TitleText.text); // the name in the game's language

            Press(board.GetComponentsInChildren<Ui_Quest_Slot>(true)[0].transform.Find("btnAccept"));
            Engine.RunFrames(2);
            // Accepting is refused with the over-limit box, and the game stays out of the dungeon.
            Assert.Equal("佣兵超出上限", Object.FindObjectOfType<Ui_MsgBox>().transform.Find("titleFrame/_title").GetComponent<Text>().text);
            Assert.False(GameFlow.IsInDungeon());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Summon_ShownWithAShard_OpensTheSummonScreen_ItsEndShowsTheButtonAgain()
        {
            var navi = ContinueIntoTown(() => GameState.AddPack("spaceTimeShard", 1));
            var button = navi.transform.Find("_btnSummon");
            Assert.True(button.gameObject.activeSelf);

            Press(button);
            // The button hides on the press itself, before any frame runs.
            Assert.False(button.gameObject.activeSelf);
            var summon = Object.FindObjectOfType<Ui_SummonHero>();
            // The wait lets the summon screen finish opening before Cancel, and the later wait
            // lets it close and bring the button back.
            Engine.RunSeconds(1.1f);
            summon.ui_btnCancel();
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_SummonHero>());
            Assert.True(button.gameObject.activeSelf);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}
