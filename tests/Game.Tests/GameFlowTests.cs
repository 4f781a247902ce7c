using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SoulsGame;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The game's flow (GameFlow and its battle state), driven through the screens that call it.</summary>
    public class GameFlowTests : SceneTest, IDisposable
    {
        // A new process also starts with no throttled clicks recorded (the map's node clicks).
        internal static void NewProcess()
        {
            GameStartTests.NewProcess();
            ((System.Collections.IDictionary)typeof(UnityExtensions).GetField("timeRecords", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        }

        public GameFlowTests() => NewProcess();

        void IDisposable.Dispose()
        {
            Dispose();
            NewProcess();
        }

        static GameFlow_Battle Battle => GameFlow.PoolRecycler;

        static void Click(string button) => GameStartTests.Click(button);

        // In town (as a save holds it: the town with a wild quest on its board; the new hero's
        // leadership comes from vals), the quest board's second slot is accepted and confirmed.
        internal static Ui_Dungeon LeaveTownForQuest(string questId = null)
        {
            GameStartTests.NewGame();
            GameFlow.ClearRoom();
            var quest = questId == null ? Cfg_Quest.Inst.GetQuestsByTag("wild", false)[0] : Cfg_Quest.Inst.GetQuestByIdAlt(questId);
            var town = new Save_WorldPos { Id = "town1", _tag = "town", _quest = new List<Save_Quest> { CardDraw.ToSaveQuest(quest) } };
            GameState.SetWorldPos("town1", town);
            GameState.StayWorldPos = "town1";
            var board = SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._quest.loaded).GetComponent<Ui_Quest>();
            board.init(GameState.StayWorldPos);
            board.GetComponentsInChildren<Ui_Quest_Slot>()[1].transform.Find("btnAccept").GetComponent<Button>().Press(); // the slot's accept button
            Engine.RunFrames(1);
            Click("_btnOk");
            Engine.RunFrames(2);
            return Object.FindObjectOfType<Ui_Dungeon>();
        }

        // A room node not reached yet is clicked (its button): the marker walks there, then the room opens.
        internal static void EnterNextNode(Ui_Dungeon dungeon)
        {
            var node = dungeon.GetComponentsInChildren<Ui_Dungeon_Node>()
                .First(n => n.SaveFile != null && n.SaveFile._nodeType?.Contains(":kill") == true && !n.SaveFile._reached);
            node.GetComponent<Button>().Press();
            Engine.RunSeconds(815f);
        }

        [Fact]
        public void NewGame_OverASave_ResetsIt_GivesTheStartCards_AndEntersTheNewGameQuestsRoom()
        {
            GameStartTests.NewGame();
            GameState.DaysPast = 9;
            GameState.CardCollection.Add(CardDraw.CreateCard("merc_militia"));
            GameState.SaveGame();

            // The next start (the first quest not cleared yet, the title asks nothing).
            Engine.Reset();
            NewProcess();
            GameStartTests.Start();
            Engine.RunSeconds(1.5f);
            Assert.Equal((9, 6), (GameState.DaysPast, GameState.CardCollection.Count)); // the save was loaded
            Click("_btnOk");
            Click("_btnStart");
            Engine.RunSeconds(1.5f);
            GameObject.Find("_charName").GetComponent<InputField>().text = "贝拉";
            Click("_btnOk");
            Engine.RunSeconds(0.5f);

            Assert.Equal(0, GameState.DaysPast);
            Assert.Equal("newGame", GameState.CurrentQuest._id);
            Assert.Equal(new[] { "heavySlash", "heavySlash", "slash", "slash", "slash" },
                GameState.CardCollection.Select(c => c._cardSkill?.id).OrderBy(id => id));
            Assert.Same(GameState.PlayerStats, GameFlow.Context.obj);
            Assert.Equal("贝拉", GameState.PlayerStats._name);
            Assert.Equal("newGame", GameFlow.CameraBounds.Config._id);
            Assert.Equal(SoulsGame.BattleState.Operate, Battle.State);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void LeavingTown_GeneratesTheQuestsDungeonMap_AndANodeTakesADayAndOpensItsRoom_TheHeroAtItsCardsHp()
        {
            var dungeon = LeaveTownForQuest();

            Assert.True(GameFlow.IsInDungeon());
            Assert.Equal("goblinCave", GameState.CurrentQuest._id);
            Assert.Empty(GameState.GetWorldPos("town1")._quest);
            Assert.Equal(6, GameState.CurrentDungeonData._nodes.Length);
            Assert.Equal(7, dungeon.GetComponentsInChildren<Ui_Dungeon_Node>(true).Length); // the nodes and the hidden proto
            int days = GameState.DaysPast;
            GameState.PlayerStats._hpRate = 0.2f; // the share of Hp that the last room left the hero's card

            EnterNextNode(dungeon);
            Assert.Equal(days + 1, GameState.DaysPast);
            Assert.True(GameFlow.IsInBattle);
            Assert.Equal(6, GameFlow.Context.getHpVal()); // of 30
            Assert.Null(Object.FindObjectOfType<Ui_Dungeon>()); // the map goes while the room runs
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The game saved on the quest's map (past its first quest, its first guide seen) goes on
        // at the next start: Continue.
        static void ContinueOnTheMap()
        {
            GameState.IsNewGame = false; // a game past its first quest
            GameState.SetGuideStep("guide_dungeon", 1);
            GameState.SaveGame();
            Engine.Reset();
            NewProcess();
            GameStartTests.Start();
            Engine.RunSeconds(1.5f);
            Click("_btnOk");
            Click("_btnContinue");
            Engine.RunSeconds(1.5f);
        }

        [Fact]
        public void ContinuingAGameSavedInADungeon_GoesOnOnItsMap()
        {
            LeaveTownForQuest();
            string[] nodes = GameState.CurrentDungeonData._nodes.Select(n => n._id).ToArray();
            ContinueOnTheMap();

            Assert.Null(Object.FindObjectOfType<Ui_Story>()); // no town story over the map
            Assert.True(GameFlow.IsInDungeon());
            Assert.Equal("goblinCave", GameState.CurrentQuest._id);
            var dungeon = Object.FindObjectOfType<Ui_Dungeon>();
            Assert.Equal(nodes, dungeon.GetComponentsInChildren<Ui_Dungeon_Node>(true).Select(n => n.SaveFile?._id).Where(id => id is { Length: > 0 }));
            EnterNextNode(dungeon);
            Assert.True(GameFlow.IsInBattle);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Fight_TurnsAlternate_RoundsCount_HandIsDiscardedAndDrawnAgain()
        {
            GameStartTests.NewGame();
            Assert.Equal((1, 0), (Battle.TurnCount, Battle.Round));
            Assert.Equal(GameFlow_Battle.TurnDraw, Battle.Hands.Count);
            var firstHand = Battle.Hands.ToList();
            GameFlow.CastSkillCard(Battle.Hands[0], Game_XObj.OtherTeamObjs.First().transform.position);
            Engine.RunSeconds(1f);
            Assert.Equal(GameFlow_Battle.TurnDraw - 1, Battle.Hands.Count);

            for (int turn = 2; turn <= 3; turn++)
            {
                Click("_btnEndTurn"); // the button hides until the player's next turn
                Assert.False(GameObject.Find("ui_battle(Clone)").transform.Find("_btnEndTurn").gameObject.activeSelf);
                Engine.RunSeconds(3f);
                Assert.Equal((turn, turn - 1), (Battle.TurnCount, Battle.Round));
                Assert.Equal(SoulsGame.BattleState.Operate, Battle.State);
                Assert.Equal(GameFlow_Battle.TurnPoints, Battle.ItemCount);
                // The discards were shuffled back and drawn: the same five cards, none left over.
                Assert.Equal(firstHand.OrderBy(c => c.GetHashCode()), Battle.Hands.OrderBy(c => c.GetHashCode()));
                Assert.Empty(Battle.DiscardPile);
            }
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ExitInADungeonRoom_PutsTheHandCardsAway_AndEndsTheTurn()
        {
            EnterNextNode(LeaveTownForQuest());
            Assert.Equal(1, Battle.TurnCount);
            GameObject.Find("ui_battle(Clone)").transform.Find("_btnExit").GetComponent<Button>().Press();
            Engine.RunSeconds(3f);
            Assert.Equal(2, Battle.TurnCount);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // A new game's room entered again with a militia card in the deck, the turns ended until
        // the card is in the hand.
        static Save_Card EnterWithAUnitCardInHand()
        {
            GameStartTests.NewGame();
            var merc = CardDraw.CreateCard("merc_militia");
            GameState.CardCollection.Add(merc);
            var quest = GameState.CurrentQuest.QuestData;
            GameFlow.EnterRoom("newGame", quest.GetMonList(), quest.GetDropList(), null, false, null); // as the dungeon enters a room
            Engine.RunFrames(GameFlow_Battle.TurnDraw + 2);
            for (int i = 0; i < 3 && !Battle.Hands.Contains(merc); i++) { GameFlow.FinishTurn(); Engine.RunSeconds(3f); }
            Assert.Contains(merc, Battle.Hands);
            return merc;
        }

        // The militia card dragged into the room places its unit; its card then stays out of the
        // hand and both piles while the unit stands, so the next two turns' hands never hold it.
        [Fact]
        public void AUnitCardDraggedIntoTheRoom_StaysOutOfTheHandAndPilesWhileItsUnitStands()
        {
            var merc = EnterWithAUnitCardInHand();
            GameStartTests.DragToRoom(Object.FindObjectsOfType<Ui_Battle_Card>().First(c => c.saveCard == merc), new Vector3(0, 80));
            Assert.Single(Game_XObj.AllObjects, o => o.obj == merc);
            int turns = Battle.TurnCount;
            for (int turn = 0; turn < 2; turn++)
            {
                Assert.DoesNotContain(merc, Battle.Hands.Concat(Battle.DrawPile).Concat(Battle.DiscardPile));
                GameFlow.FinishTurn();
                Engine.RunSeconds(3f);
            }
            Assert.Equal(turns + 2, Battle.TurnCount);
            Assert.DoesNotContain(merc, Battle.Hands);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // A skill card played while the militia card still flies to its cell: the fly's end places
        // the militia, not the card played last.
        [Fact]
        public void AUnitCardStillFlyingWhenASkillCardIsPlayed_IsPlacedAllTheSame()
        {
            var merc = EnterWithAUnitCardInHand();
            var slash = Battle.Hands.First(c => c.rIsSkillCard && c.rManaCost() <= Battle.ItemCount);
            Ui_Battle_Card Shown(Save_Card card) => Object.FindObjectsOfType<Ui_Battle_Card>().First(c => c.saveCard == card);
            GameStartTests.DragToRoom(Shown(merc), new Vector3(0, 80), 0f);
            GameStartTests.DragToRoom(Shown(slash), Game_XObj.OtherTeamObjs.First().transform.position);
            Assert.DoesNotContain(slash, Battle.Hands);
            Assert.Single(Game_XObj.AllObjects, o => o.obj == merc);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void PlaceUnitCard_AndCastSkillCard_PayFromTheTurnsPoints()
        {
            var merc = EnterWithAUnitCardInHand();
            Vector3 free = GameFlow.CameraBounds.GetStartGrid().rGridTrans.position + new Vector3(0, 200f);
            int units = Game_XObj.AllObjects.Count;
            GameFlow.PlaceObjCard(merc, free);
            Assert.Equal(units + 1, Game_XObj.AllObjects.Count);
            Assert.Contains(Game_XObj.AllObjects, o => o.obj == merc);
            Assert.Equal(GameFlow_Battle.TurnPoints - merc.rManaCost(), Battle.ItemCount);

            // A skill card costing more than the points left is refused and stays in the hand.
            var dear = Battle.Hands.FirstOrDefault(c => c.rIsSkillCard && c.rManaCost() > Battle.ItemCount);
            if (dear != null)
            {
                GameFlow.CastSkillCard(dear, Vector3.zero);
                Assert.Contains(dear, Battle.Hands);
            }
            var slash = Battle.Hands.First(c => c.rIsSkillCard && c.rManaCost() <= Battle.ItemCount);
            int points = Battle.ItemCount;
            var goblin = Game_XObj.OtherTeamObjs.First();
            GameFlow.CastSkillCard(slash, goblin.transform.position);
            Engine.RunSeconds(1f);
            Assert.Equal(points - slash.rManaCost(), Battle.ItemCount);
            Assert.DoesNotContain(slash, Battle.Hands);

            // The slash's flying cast object registered with the pool and was recycled when its
            // flight ended; ClearRoom (the room left) empties the pool with the units.
            Assert.Equal((0, 1), (Battle.ObjectCount, Battle.RecycledCount));
            GameFlow.ClearRoom();
            Engine.RunFrames(1);
            Assert.Equal((0, 0), (Battle.ObjectCount, Battle.RecycledCount));
            Assert.Empty(Game_XObj.AllObjects);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        internal static void KillTheGoblins()
        {
            var heavySlash = GameState.CardCollection.First(c => c._cardSkill.id == "heavySlash");
            foreach (var goblin in Game_XObj.OtherTeamObjs.ToList())
                CombatUtil.hit(goblin, heavySlash, goblin.transform.position, Vector3.right);
            Engine.RunSeconds(2f);
        }

        [Fact]
        public void WinningADungeonRoom_ShowsTheMapAgain_UntilTheQuestsGoalIsReached()
        {
            var dungeon = LeaveTownForQuest(); // the quest's goal: two of the map's five places beyond the start
            EnterNextNode(dungeon);
            KillTheGoblins();
            Assert.False(GameFlow.IsRunning);
            Assert.Null(GameFlow.CameraBounds);
            dungeon = Object.FindObjectOfType<Ui_Dungeon>(); // drawn anew
            Assert.NotNull(dungeon);
            Assert.Null(Object.FindObjectOfType<Ui_QuestClear>());

            Engine.RunSeconds(450f); // the map takes a click only so often
            EnterNextNode(dungeon);
            KillTheGoblins();
            Assert.NotNull(Object.FindObjectOfType<Ui_QuestClear>());
            Assert.Null(Object.FindObjectOfType<Ui_Dungeon>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ClickingANode_FiresItsOnClickNodeEvent_WithTheNodesTypeOnce_ThenTheNextClickMoves()
        {
            var dungeon = LeaveTownForQuest();
            ConfigEntry.ApplyAsset(new TextAsset("[\"isGlbVal temp:node == newGame\"],[\"addItem gold 5\"]") { name = "cave_toll#onClickNode" });
            int days = GameState.DaysPast, gold = GameState.GetPackCount("gold");
            EnterNextNode(dungeon);
            Assert.Equal((days, gold + 5), (GameState.DaysPast, GameState.GetPackCount("gold"))); // the event ran instead of the move
            Assert.Null(Object.FindObjectOfType<Ui_Story>());

            Engine.RunSeconds(450f);
            EnterNextNode(dungeon); // the event was seen: the marker walks, the room opens
            Assert.Equal((days + 1, gold + 5), (GameState.DaysPast, GameState.GetPackCount("gold")));
            Assert.True(GameFlow.IsInBattle);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
            ConfigEntry.ClearAllEntries();
        }

        [Fact]
        public void AKillGoal_IsReachedByTheQuestsKills_QuestClearOpens_ContinueGoesBackToTheMap()
        {
            var dungeon = LeaveTownForQuest("mainRoad"); // the quest's goal: "kill" (any one monster)
            Assert.False(GameFlow.IsCleared());
            EnterNextNode(dungeon);
            KillTheGoblins();
            Assert.True(GameFlow.IsCleared());
            Object.FindObjectOfType<Ui_QuestClear>().ui_btnContinue();
            Engine.RunFrames(1);
            Assert.Null(Object.FindObjectOfType<Ui_QuestClear>());
            Assert.False(GameFlow.IsRunning);
            Assert.NotNull(Object.FindObjectOfType<Ui_Dungeon>());
            Assert.Equal("mainRoad", GameState.CurrentQuest._id);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void AClearedQuestFromATown_ItsResultsGoBackToThatTown()
        {
            var dungeon = LeaveTownForQuest("mainRoad");
            EnterNextNode(dungeon);
            var hero = GameFlow.Context;
            CombatUtil.hit(hero, GameState.CardCollection.First(c => c._cardSkill.id == "slash"), hero.transform.position, Vector3.left);
            KillTheGoblins();
            Object.FindObjectOfType<Ui_QuestClear>().ui_btnReturn();
            Engine.RunSeconds(1.5f);
            var info = Object.FindObjectOfType<Ui_QuestInfo>();
            info.ui_onFadeEnd();
            for (int i = 0; i < 60 && !info.transform.Find("_btnReturn").gameObject.activeSelf; i++) { info.ui_touchScreen(); Engine.RunFrames(10); }
            Assert.Equal("", GameState.StayWorldPos); // the results clear the stay
            info.ui_btnReturn();
            Engine.RunSeconds(1.5f);
            Assert.Equal("town1", GameState.StayWorldPos);
            Assert.Single(GameState.TownPositions()); // no new town was built
            Assert.True(Object.FindObjectOfType<Ui_Navi>().gameObject.activeSelf);
            // The hero's Hp share, which the room's end gave its card after the results had saved,
            // reaches the save.
            float saved = (float)Newtonsoft.Json.Linq.JObject.Parse(PlayerPrefs.GetString("save", ""))["_player"]["_hpRate"];
            Assert.Equal((GameState.PlayerStats._hpRate, true), (saved, saved < 1f));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void GivingUpAQuestContinuedOnItsMap_TheFailedScreensReturnShowsTheTownAndItsWelcome()
        {
            LeaveTownForQuest("mainRoad");
            ContinueOnTheMap();
            Object.FindObjectOfType<Ui_Dungeon>().ui_btnExit();
            Click("_btnOk"); // the quest is given up
            Engine.RunFrames(2);
            Assert.Equal("fail", CommonCode.SoundManager.inst.bgmGrpKey);
            Object.FindObjectOfType<Ui_QuestFailed>().ui_btnReturn();
            Engine.RunSeconds(1.5f);

            Assert.True(GameObject.Find("ui_navi(Clone)/_btnQuest").activeSelf); // the town, not the map's navi
            Assert.NotNull(Object.FindObjectOfType<Ui_Story>()); // the first town entry's welcome
            Assert.Contains("town_welcome", PlayerPrefs.GetString("save", "")); // its mark is saved
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void DeathInADungeonRoom_OpensQuestFailed_WhoseReturnDisposesTheRoomAndMap()
        {
            var dungeon = LeaveTownForQuest();
            EnterNextNode(dungeon);
            var heavySlash = GameState.CardCollection.First(c => c._cardSkill.id == "heavySlash");
            var hero = GameFlow.Context;
            for (int i = 0; i < 10 && hero.IsAlive(); i++)
                CombatUtil.hit(hero, heavySlash, hero.transform.position, Vector3.left);
            Engine.RunSeconds(2f);
            Assert.NotNull(Object.FindObjectOfType<Ui_QuestFailed>());
            Assert.Null(GameState.CurrentQuest);
            Object.FindObjectOfType<Ui_QuestFailed>().ui_btnReturn();
            Engine.RunSeconds(2f); // behind the black screen the quest's room and map are dropped, then the town shows
            Assert.False(GameFlow.IsRunning);
            Assert.Null(GameFlow.Context);
            Assert.Empty(Battle.Hands);
            Assert.Null(Object.FindObjectOfType<Ui_Dungeon>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}
