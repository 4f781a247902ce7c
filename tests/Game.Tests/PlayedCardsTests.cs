using System.Linq;
using SoulsGame;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Cards played from the hand as a player drags them, the second leader's starting
    /// deck, and the monsters the main quests' road places.</summary>
    public class PlayedCardsTests : BattleTest
    {
        public PlayedCardsTests() => GameStartTests.NewProcess();

        // The shown hand card of that title dragged with the pointer onto a point of the room.
        static void Drag(string title, float x, float y) => GameStartTests.DragToRoom(
            Object.FindObjectsOfType<Ui_Battle_Card>().First(c => c.titleText.text == title), new Vector3(x, y));

        static int GoblinsLeft => Game_XObj.OtherTeamObjs.Count(o => o != null && o.IsAlive());

        // Two cards of a name follow each other in a turn; one costing more than the points left
        // is refused with the code's message; once the room is won its input is locked, so a card
        // dragged then is not taken, without a message.
        [Fact]
        public void FirstRoom_CardsPayFromTheTurnsPoints_AndTheWonRoomTakesNoMoreCards()
        {
            GameStartTests.NewGame();
            Drag("重斩", 80, 80);
            Drag("重斩", 160, 80);
            Assert.Equal(("行动力不足", 1, 1), (GameStartTests.Tip.text, GoblinsLeft, GameFlow.PoolRecycler.ItemCount));
            Drag("斩击", 160, 80);

            Assert.Equal((0, 1, 0), (GoblinsLeft, GameFlow.PoolRecycler.TurnCount, GameFlow.PoolRecycler.ItemCount));
            Assert.Equal(3, Object.FindObjectsOfType<Ui_Battle_Card>().Count(c => c.saveCard != null)); // the played two left the hand
            GameStartTests.Tip.text = "";
            Drag("斩击", 160, 80);
            Assert.Equal("", GameStartTests.Tip.text);
            Assert.Equal(3, GameFlow.PoolRecycler.Hands.Count);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The turn's start readies the hero: dragged away from the first goblin and let go, it
        // slashes it, and its stop draws the slide card (its guide the first time); a second drag in
        // the turn is refused; the next turn readies it again.
        [Fact]
        public void FirstRoom_TheHeroDraggedAwayFromAGoblin_StrikesOncePerTurn_AndDrawsTheSlideCard()
        {
            GameStartTests.NewGame();
            Game_XObj hero = GameFlow.Context;
            Vector3 from = hero.transform.position;
            void DragHero() => GameStartTests.DragToRoom(hero, from + Vector3.left * 240f);
            Assert.True(hero.HintReady);
            DragHero();
            Assert.Equal(1, GoblinsLeft);
            Assert.NotNull(Object.FindObjectOfType<Ui_Guide>());
            Assert.Contains(GameFlow.PoolRecycler.Hands, c => c._cardSkill?.id == "common_slide");
            GameStartTests.Click("screen"); // the guide tapped away
            DragHero();
            Assert.Equal("角色已无行动力", GameStartTests.Tip.text);
            GameFlow.FinishTurn();
            Engine.RunSeconds(3f);
            Assert.True(hero.HintReady);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void SecondLeader_StartsWithTheCardSkills_AShovedGoblinIsFinished()
        {
            GameStartTests.NewGame(1);
            Assert.Equal(new[] { "charge", "finisher", "flashKill", "jump", "lob", "shove", "skyFall" },
                GameState.CardCollection.Where(c => c.rIsSkillCard).Select(c => c._cardSkill.id).OrderBy(id => id));

            Drag("投掷", 80, 80);
            Game_XObj goblin = Game_XObj.OtherTeamObjs.Single();
            Drag("推击", 160, 80);
            Assert.Equal(3, goblin.getHpVal());
            Drag("终结", 160, 80);
            Assert.Equal(0, GoblinsLeft);
            Assert.NotNull(Object.FindObjectOfType<Ui_QuestClear>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // 跳斩 lands only on a free floor cell: out of the room or onto a goblin it is refused with
        // the code's message and costs nothing; on a free cell it strikes within its hit radius.
        [Fact]
        public void SecondLeader_JumpLandsOnlyOnAFreeCell_StrikingTheGoblinBeside()
        {
            GameStartTests.NewGame(1);
            Vector3 from = GameFlow.Context.transform.position;
            var tip = GameStartTests.Tip;
            foreach (Vector2 at in new[] { new Vector2(-160, 380), new Vector2(80, 80) })
            {
                tip.text = "";
                Drag("跳斩", at.x, at.y);
                Assert.Equal(("请选择一个空地", 3, 2, from), (tip.text, GameFlow.PoolRecycler.ItemCount, GoblinsLeft, GameFlow.Context.transform.position));
            }
            Drag("跳斩", 0, 80);
            Assert.Equal((2, 1), (GameFlow.PoolRecycler.ItemCount, GoblinsLeft));
            Assert.True(Vector2.Distance(GameFlow.Context.transform.position, new Vector2(0, 80)) < 1f);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The quest's room as a node of its dungeon opens it (Ui_Dungeon.EnterNodeRoom): its
        // listed monsters that answer a hit strike the hero with their cast objects (the guard
        // raises its shield), all act on their turn, and the room is won once its boss falls.
        [Theory]
        [InlineData("mainRoad", "mon_archer mon_caller mon_guard mon_priest")]
        [InlineData("mainChief", "mon_rusher mon_swordsman mon_thorn mon_thrower")]
        public void MainQuestRoad_PlacesItsMonsters_EachAnswersAHit_TheBossEndsTheRoom(string questId, string monsters)
        {
            SceneCamera();
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt(questId);
            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);
            string[] node = Cfg_Dungeon.Inst.Get(quest._dungeon)._randRooms[0].Split('%')[0].Split(':');
            GameFlow.EnterRoom(node[0], quest.GetMonList(), quest.GetDropList(), node[1], false, null);
            Engine.RunSeconds(0.5f);
            var placed = Game_XObj.OtherTeamObjs.ToList();
            Assert.Equal(monsters, string.Join(" ", placed.Select(o => o.ObjData._id).Where(id => id != "mon_goblin").OrderBy(id => id)));

            Game_XObj hero = GameFlow.Context, boss = placed.Single(o => o.ObjData._id == "mon_goblin");
            foreach (Game_XObj mon in placed.Where(o => o.ObjData._skills.Any(k => k.castType.StartsWith("objHit"))))
            {
                int hp = hero.getHpVal();
                CombatUtil.hit(mon, CardDraw.CreateCard("slash", 0), hero.transform.position, Vector3.right);
                Engine.RunSeconds(1.5f);
                if (mon.ObjData._id == "mon_guard") Assert.NotNull(mon.GetComponentInChildren<Game_CastObj_ShieldBlock>());
                else Assert.True(hero.getHpVal() < hp, mon.ObjData._id);
            }
            int before = hero.getHpVal();
            GameFlow.FinishTurn();
            Engine.RunSeconds(4f);
            Assert.True(hero.getHpVal() < before);

            CombatUtil.hit(boss, CardDraw.CreateCard("slash", 0), hero.transform.position, Vector3.right);
            Engine.RunSeconds(1f);
            Assert.True(GameFlow.IsRoomCleared());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}
