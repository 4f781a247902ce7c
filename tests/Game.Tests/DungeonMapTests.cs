using System;
using System.Linq;
using SoulsGame;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The dungeon map of the side quest hunt (goal: two of the village's five places
    /// explored) and its node screens: treasure with the lock game, collect with the mining game, camp.</summary>
    public class DungeonMapTests : SceneTest, IDisposable
    {
        public DungeonMapTests() => GameFlowTests.NewProcess();

        void IDisposable.Dispose()
        {
            Dispose();
            GameFlowTests.NewProcess();
        }

        static Ui_Dungeon_Node[] Shown(Ui_Dungeon map) => map.GetComponentsInChildren<Ui_Dungeon_Node>().Where(n => n.SaveFile != null).ToArray();

        // The node of that type linked to the start (as a saved map may hold it) and the map drawn
        // anew, as Continue draws a saved one; its button is pressed and the marker walks there.
        static void EnterBesideStart(string type, float seconds = 2f)
        {
            Save_Dungeon map = GameState.CurrentDungeonData;
            Save_DungeonNode start = map._nodes.First(n => n._id == map._stayNode), node = map._nodes.First(n => n._nodeType == type);
            start._adjNodes = start._adjNodes.Append(node._id).ToArray();
            node._adjNodes = node._adjNodes.Append(start._id).ToArray();
            Object.Destroy(Object.FindObjectOfType<Ui_Dungeon>().gameObject);
            Engine.RunFrames(1);
            GameFlow.ResumeGame();
            Engine.RunFrames(1);
            Shown(Object.FindObjectOfType<Ui_Dungeon>()).First(n => n.SaveFile == node).GetComponent<Button>().Press();
            Engine.RunSeconds(seconds);
        }

        // The treasure screen's Cancel (OK to the warning when the room rolled more than one
        // chest): back to the map.
        static void LeaveTheTreasure()
        {
            Object.FindObjectOfType<Ui_Treasure>().ui_btnCancel();
            Engine.RunFrames(1);
            var ask = Object.FindObjectOfType<Ui_MsgBox>();
            if (ask != null) ask.transform.Find("_btnOk").GetComponent<Button>().Press();
            Engine.RunSeconds(1.5f);
        }

        [Fact]
        public void AfterAcceptingAQuest_TheMapShowsItsGoalAndSupplies_TheStartAndItsNeighboursOnly()
        {
            GameStartTests.NewGame();
            GameState.AddPack("supply", 7);
            var map = GameFlowTests.LeaveTownForQuest("hunt");

            Assert.Equal("探索地点 0/2", ScreensAMTests.TextOf(map, "_questMsg"));
            Assert.Equal("x" + GameState.GetPackCount("supply"), ScreensAMTests.TextOf(map, "_supplyNum"));
            Save_Dungeon save = GameState.CurrentDungeonData;
            Save_DungeonNode start = save._nodes.Single(n => n._reached);
            Assert.Equal(start._id, save._stayNode);
            Assert.Equal(new[] { start._id }.Concat(start._adjNodes).OrderBy(id => id), Shown(map).Select(n => n.SaveFile._id).OrderBy(id => id));
            // Only the neighbours take the pointer and name their place; the start does neither.
            foreach (var node in Shown(map))
            {
                Assert.Equal(node.SaveFile != start, node.DungeonIcon.raycastTarget);
                Assert.Equal(node.SaveFile != start, node.Text_DungeonNodeName.gameObject.activeInHierarchy);
            }
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void AWonRoomsNode_CountsAsClearedForTheQuest_ItsNeighboursShowAndItTakesNoMoreClicks()
        {
            GameFlowTests.EnterNextNode(GameFlowTests.LeaveTownForQuest("hunt"));
            Save_DungeonNode room = GameState.CurrentDungeonData._nodes.Single(n => n._id == GameState.CurrentDungeonData._stayNode);
            GameFlowTests.KillTheGoblins();

            var map = Object.FindObjectOfType<Ui_Dungeon>(); // drawn anew
            Assert.Equal("探索地点 1/2", ScreensAMTests.TextOf(map, "_questMsg"));
            Assert.Equal(1, GameState.GetQuestCounter("clear", "newGame"));
            Assert.False(GameFlow.IsCleared());
            Assert.True(room._reached);
            Assert.Subset(Shown(map).Select(n => n.SaveFile._id).ToHashSet(), room._adjNodes.ToHashSet());
            var shownRoom = Shown(map).Single(n => n.SaveFile == room);
            Assert.False(shownRoom.DungeonIcon.raycastTarget);
            Assert.False(shownRoom.Text_DungeonNodeName.gameObject.activeInHierarchy);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ATreasureNode_ItsChestsLockGameMissesOnceThenOpens_TheLootGoesToThePack()
        {
            GameFlowTests.LeaveTownForQuest("hunt");
            int gold = GameState.GetPackCount("gold");
            EnterBesideStart("treasure");
            var chest = Array.Find(Object.FindObjectsOfType<Ui_Treasure_chest>(), c => c.name == "chest(Clone)");
            Assert.Equal("宝箱", chest.Label.text);
            chest.SecondaryButton.Press(); // no gold key: the lock game
            Engine.RunFrames(1);
            var game = Object.FindObjectOfType<UiGame_Unlock>();
            var keys = game.transform.Find("keyFrame/_showKeyCount").GetComponent<Text>();
            Assert.Equal("x3", keys.text);

            var screen = game.transform.Find("screen").gameObject;
            GameStartTests.Pointer.PointerDown(screen, screen.transform.position);
            Engine.RunSeconds(1.5f); // held past the lock's turn: the key misses
            Assert.Equal("x2", keys.text);
            GameStartTests.Pointer.PointerUp(screen, screen.transform.position); // one try, one judgement
            Assert.Equal("x2", keys.text);
            ScreensSZTests.PressAndRelease(game, true);

            Assert.Null(Object.FindObjectOfType<UiGame_Unlock>());
            Assert.False(chest.gameObject.activeSelf);
            int gained = GameState.GetPackCount("gold") - gold;
            Assert.InRange(gained, 5, 50); // 1 to 5 rolls (Cfg_Vals._chestRandTimes) of the quest's "gold 5 10"
            var loot = Array.Find(Object.FindObjectsOfType<Ui_Reward_ItemSlot>(), s => s.gameObject.activeSelf && s.NameText.text == "金币");
            Assert.Equal(gained.ToString(), loot.CountText.text); // the reward shows what the pack got
            LeaveTheTreasure();
            Assert.Equal("探索地点 1/2", ScreensAMTests.TextOf(Object.FindObjectOfType<Ui_Dungeon>(), "_questMsg"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ACollectNode_TheMiningGamesFindsGoToThePack()
        {
            GameFlowTests.LeaveTownForQuest("hunt");
            int gold = GameState.GetPackCount("gold"), supply = GameState.GetPackCount("supply");
            EnterBesideStart("collect");
            var collect = Object.FindObjectOfType<Ui_Collect>();
            collect.ui_btnCollect();
            Engine.RunSeconds(6f); // the countdown, then the quest's finds come up
            var finds = Object.FindObjectOfType<UiGame_Collect>().transform.Find("items").Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
            Assert.All(finds, t => Assert.Contains(t.name, new[] { "gold 2", "supply 1" })); // the quest's _collectItems
            // Tapped until the end hint shows: the party's units (none beside the hero) allow one.
            var end = Object.FindObjectOfType<UiGame_Collect>().transform.Find("endHintFrame").gameObject;
            var tapped = finds.TakeWhile(t => !end.activeSelf).Select(t => { t.GetComponent<Button>().Press(); return t.name; }).ToList();
            Assert.Single(tapped);
            Engine.RunSeconds(2.5f);

            Assert.Null(Object.FindObjectOfType<UiGame_Collect>());
            Assert.Equal(tapped[0] == "gold 2" ? (gold + 2, supply) : (gold, supply + 1), (GameState.GetPackCount("gold"), GameState.GetPackCount("supply")));
            collect.ui_btnCancel();
            Engine.RunSeconds(1.5f);
            Assert.NotNull(Object.FindObjectOfType<Ui_Dungeon>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ACampNode_OpensTheCamp_WhoseExitGoesBackToTheMap()
        {
            GameFlowTests.LeaveTownForQuest("hunt");
            EnterBesideStart("camp");
            var camp = Object.FindObjectOfType<Ui_DungeonCamp>();
            camp.GetComponentsInChildren<Ui_DungeonCamp_option>()[0].transform.Find("btn").GetComponent<Button>().Press(); // rest
            Engine.RunSeconds(1.5f);
            camp.transform.Find("_btnExit").GetComponent<Button>().Press();
            Engine.RunSeconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Ui_DungeonCamp>());
            Assert.Equal("探索地点 1/2", ScreensAMTests.TextOf(Object.FindObjectOfType<Ui_Dungeon>(), "_questMsg"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
        [Fact]
        public void TheVillagesMap_EachNodeOnItsOwnCell_LinkedBothWays_ItsFixedPlacesOnceAndRolledRooms()
        {
            GameFlowTests.LeaveTownForQuest("hunt");
            Save_DungeonNode[] nodes = GameState.CurrentDungeonData._nodes;

            Assert.Equal(nodes.Length, nodes.Select(n => (n._posX, n._posY)).Distinct().Count());
            Assert.All(nodes, n => Assert.All(n._adjNodes, id => Assert.Contains(n._id, nodes.Single(m => m._id == id)._adjNodes)));
            Assert.Equal(new[] { "", "camp", "collect", "newGame:kill", "newGame:kill", "treasure" }, nodes.Select(n => n._nodeType).OrderBy(t => t, StringComparer.Ordinal));
            Assert.Equal("village", GameState.CurrentDungeonData.Config._id); // the map's id names its dungeon
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void AClearGoal_CountsTheQuestsNodeClears_AllOfItsTypeOrAShareOfTheMap()
        {
            GameState.ResetGame();
            GameState.CurrentDungeonData = new Save_Dungeon
            {
                _nodes = new[] { "", "newGame:kill", "treasure", "treasure", "collect" }.Select(t => new Save_DungeonNode { _nodeType = t }).ToArray(),
            };
            GameState.CurrentQuest = new Save_Quest { _check = "clear treasure" };
            GameState.AddCounter("clear", "treasure", 1, true);
            GameState.AddCounter("clear", "collect", 1, true);
            Assert.False(GameFlow.IsCleared()); // one of the two treasure nodes

            GameState.CurrentQuest._check = "clear any 0.5";
            Assert.True(GameFlow.IsCleared()); // two of the four beyond the start
            GameState.ClearQuestCounters("clear");
            Assert.False(GameFlow.IsCleared());
        }

        const string Ambush = "ambush:wave.0-1.0-1-x";

        // The main quests' road: three places rolled (a road room or the ambush), the cave and its
        // boss room, which fades from the map's music into the boss group and places the quest's boss.
        [Fact]
        public void TheRoadsBossRoom_FadesFromTheMapsMusicIntoTheBossGroup()
        {
            GameFlowTests.LeaveTownForQuest("mainRoad");
            string[] types = GameState.CurrentDungeonData._nodes.Select(n => n._nodeType).ToArray();
            Assert.Equal(6, types.Length);
            Assert.Equal(new[] { "", "bossRoad:kill.boss", "cave" }, types.Where(t => t != "road:kill.boss" && t != Ambush).OrderBy(t => t, StringComparer.Ordinal));
            var bgm = CommonCode.SoundManager.Instance.transform.Find("bgmSource").GetComponent<AudioSource>();
            Engine.RunSeconds(2f);
            Assert.Equal("dungeon", bgm.clip.name);

            EnterBesideStart("bossRoad:kill.boss");
            Assert.Equal("boss", bgm.clip.name);
            Assert.InRange(bgm.volume, 0f, 0.9f);
            Engine.RunSeconds(1f);
            Assert.Equal(1f, bgm.volume);
            Assert.Equal("mon_goblin", Game_XObj.OtherTeamObjs.Single().ObjData._id);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The hero's own strike that fells the boss wins the room, which locks its input: the
        // hero's stop after it gives no slide card and no guide over the quest clear screen.
        [Fact]
        public void TheRoadsBossRoom_TheHerosOwnWinningStrike_GivesNoSlideCardOrGuide()
        {
            GameFlowTests.LeaveTownForQuest("mainRoad");
            EnterBesideStart("bossRoad:kill.boss");
            Game_XObj hero = GameFlow.Context;
            GameStartTests.DragToRoom(hero, hero.transform.position + Vector3.left * 240f);

            Assert.DoesNotContain(Game_XObj.OtherTeamObjs, o => o != null && o.IsAlive());
            Assert.NotNull(Object.FindObjectOfType<Ui_QuestClear>());
            Assert.Null(Object.FindObjectOfType<Ui_Guide>());
            Assert.DoesNotContain(GameFlow.PoolRecycler.Hands, c => c._cardSkill?.id == "common_slide");
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The road's cave (a node without an end check) is won at its exit (the room's sp_endPos
        // marker): a goblin standing on it does nothing, the player's unit entering it locks the
        // room, which is won, and the map shows again with the cave reached.
        [Fact]
        public void TheRoadsCave_ItsGoalIsTheExit_ThePlayersUnitEnteringItWinsTheRoom()
        {
            GameFlowTests.LeaveTownForQuest("mainRoad");
            EnterBesideStart("cave");
            var hud = Object.FindObjectOfType<Ui_Battle>();
            Assert.Equal("★到达房间出口", ScreensAMTests.TextOf(hud, "roomHint/_roomHintMsg"));
            Vector3 exit = Object.FindObjectOfType<Ex_EndPosReachCheck>().transform.position;
            Assert.Same(GameFlow.CameraBounds.GetGrid(2, 1), GameFlow.CameraBounds.GetGridAt(exit));

            Game_XObj.OtherTeamObjs.First().transform.position = exit;
            Engine.RunFrames(2);
            Assert.False(GameFlow.PoolRecycler.IsLocked);
            GameFlow.Context.transform.position = exit;
            Engine.RunFrames(2);
            Assert.Equal("已到达房间出口", GameStartTests.Tip.text);
            Assert.Equal("★到达房间出口（完成）", ScreensAMTests.TextOf(hud, "roomHint/_roomHintMsg"));

            Engine.RunSeconds(1f);
            Assert.Null(GameFlow.CameraBounds);
            Assert.True(GameState.CurrentDungeonData._nodes.Single(n => n._nodeType == "cave")._reached);
            Assert.NotNull(Object.FindObjectOfType<Ui_Dungeon>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The road's ambush (wave.0-1.0-1-x) opens with no monster; at the first turn its first
        // wave, goblins at the room's two goblin markers, enters, at the next the second with the
        // boss at its marker. The room is not won while a wave is left, and is won once the last
        // wave's monsters fall.
        [Fact]
        public void TheRoadsAmbush_ItsWavesEnterTurnByTurn_TheRoomIsWonWhenTheLastWavesMonstersFall()
        {
            GameFlowTests.LeaveTownForQuest("mainRoad");
            GameState.CurrentDungeonData._nodes.First(n => n._nodeType == "road:kill.boss")._nodeType = Ambush; // a place that rolled it
            EnterBesideStart(Ambush, 0f);
            while (!GameFlow.IsInBattle) Engine.RunFrames(1);
            var hud = Object.FindObjectOfType<Ui_Battle>();
            Assert.Empty(Game_XObj.OtherTeamObjs);
            Assert.Equal(2, GameFlow.CameraBounds.RemainingWaveCount());
            Assert.Equal("boss", CommonCode.SoundManager.Instance.CurBgmGrpKey);

            Engine.RunFrames(2);
            Assert.Equal(new[] { "80,0", "80,160" }, Game_XObj.OtherTeamObjs.Select(o => $"{o.transform.position.x},{o.transform.position.y}").OrderBy(p => p));
            Assert.Equal("★击杀所有敌人及增援（残余 2 增援 1）", ScreensAMTests.TextOf(hud, "roomHint/_roomHintMsg"));
            GameFlowTests.KillTheGoblins();
            Assert.False(GameFlow.PoolRecycler.gameEnd);
            Assert.Equal("★击杀所有敌人及增援（残余 0 增援 1）", ScreensAMTests.TextOf(hud, "roomHint/_roomHintMsg"));

            GameFlow.FinishTurn();
            Engine.RunSeconds(1f);
            Assert.Equal(3, Game_XObj.OtherTeamObjs.Count);
            Assert.Contains(Game_XObj.OtherTeamObjs, o => o.transform.position == new Vector3(160, 80, o.transform.position.z) && o.Label.Contains("boss"));
            Assert.Equal("★击杀所有敌人及增援（残余 3 增援 0）", ScreensAMTests.TextOf(hud, "roomHint/_roomHintMsg"));
            GameFlowTests.KillTheGoblins();
            Assert.True(GameFlow.IsRoomCleared());
            Assert.Equal("★击杀所有敌人及增援（完成）", ScreensAMTests.TextOf(hud, "roomHint/_roomHintMsg"));
            Assert.NotNull(Object.FindObjectOfType<Ui_QuestClear>()); // the goblins met mainRoad's goal
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The quest clear screen's Return, then the results run to their end and go back to town.
        internal static void ReturnThroughTheResults()
        {
            Object.FindObjectOfType<Ui_QuestClear>().ui_btnReturn();
            Engine.RunSeconds(1.5f);
            var info = Object.FindObjectOfType<Ui_QuestInfo>();
            info.ui_onFadeEnd();
            for (int i = 0; i < 60 && !info.transform.Find("_btnReturn").gameObject.activeSelf; i++) { info.ui_touchScreen(); Engine.RunFrames(10); }
            info.ui_btnReturn();
            Engine.RunSeconds(1.5f);
        }

        // mainReach (goal reach): its map holds the end node, which no room meets; entering it
        // opens the quest clear screen with Return alone, and the results end the step.
        [Fact]
        public void TheReachQuest_ItsEndNodeOpensTheQuestClearWithReturnAlone_TheResultsEndTheStep()
        {
            var logs = new System.Collections.Generic.List<string>();
            Application.LogCallback onLog = (text, _, _) => logs.Add(text);
            Application.logMessageReceived += onLog;
            var map = GameFlowTests.LeaveTownForQuest("mainReach");
            Assert.Equal("到达地图的终点", ScreensAMTests.TextOf(map, "_questMsg"));
            Assert.Equal("终点", map.GetComponentsInChildren<Ui_Dungeon_Node>(true).Single(n => n.SaveFile?._nodeType == "end").Text_DungeonNodeName.text);
            Assert.False(GameFlow.IsCleared());
            Assert.False(map.transform.Find("_btnExit").gameObject.activeSelf); // a main quest not met
            int gold = GameState.GetPackCount("gold");

            EnterBesideStart("end");
            var clear = Object.FindObjectOfType<Ui_QuestClear>();
            Assert.Equal((false, true), (clear.transform.Find("_btnContinue").gameObject.activeSelf, clear.transform.Find("_btnReturn").gameObject.activeSelf));
            ReturnThroughTheResults();
            Assert.Equal(gold + 20, GameState.GetPackCount("gold"));
            Assert.True(AudioPlayer.CheckCmds("isGlbVal game:main == 4"));
            Assert.NotNull(Object.FindObjectOfType<Ui_Navi>());
            Application.logMessageReceived -= onLog;
            Assert.DoesNotContain(logs, l => l.Contains("no cmdType")); // the goal is not read as commands
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // mainGather (goal getItem gold 5): the goal line counts the quest's gold pickups (here the
        // chest's), not the pack's; once met, the map's exit opens the quest clear screen.
        [Fact]
        public void TheGatherQuest_ItsGoalLineCountsTheGoldPickedUp_ThenTheMapsExitOpensTheQuestClear()
        {
            var map = GameFlowTests.LeaveTownForQuest("mainGather");
            Assert.Equal("收集金币 0/5", ScreensAMTests.TextOf(map, "_questMsg"));
            int gold = GameState.GetPackCount("gold");
            EnterBesideStart("treasure");
            Array.Find(Object.FindObjectsOfType<Ui_Treasure_chest>(), c => c.name == "chest(Clone)").SecondaryButton.Press();
            Engine.RunFrames(1);
            ScreensSZTests.PressAndRelease(Object.FindObjectOfType<UiGame_Unlock>(), true);
            LeaveTheTreasure();

            map = Object.FindObjectOfType<Ui_Dungeon>();
            Assert.Equal($"收集金币 {GameState.GetPackCount("gold") - gold}/5", ScreensAMTests.TextOf(map, "_questMsg"));
            Assert.True(GameFlow.IsCleared());
            map.transform.Find("_btnExit").GetComponent<Button>().Press();
            Engine.RunSeconds(1.5f);
            var clear = Object.FindObjectOfType<Ui_QuestClear>();
            Assert.Equal((true, true), (clear.transform.Find("_btnContinue").gameObject.activeSelf, clear.transform.Find("_btnReturn").gameObject.activeSelf));
            ReturnThroughTheResults();
            Assert.True(AudioPlayer.CheckCmds("isGlbVal game:main == 5"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}
