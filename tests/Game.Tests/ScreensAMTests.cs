using System;
using System.Linq;
using SoulsGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Screens A..M, opened as the game opens them.</summary>
    public class ScreensAMTests : SceneTest, IDisposable
    {
        public ScreensAMTests() => GameStartTests.NewProcess();

        void IDisposable.Dispose()
        {
            Dispose();
            GameStartTests.NewProcess();
        }

        static void Click(string button) => GameObject.Find(button).GetComponent<Button>().Press();

        // A new game from the title, the hero named, into the first quest's room.
        static void IntoFirstRoom()
        {
            PlayerPrefs.DeleteAll();
            GameStartTests.Start();
            Engine.RunSeconds(1.5f);
            Click("_btnOk");
            Click("_btnStart");
            Engine.RunSeconds(1.5f);
            GameObject.Find("_charName").GetComponent<InputField>().text = "阿尔托";
            Click("_btnOk");
            Engine.RunSeconds(0.5f);
        }

        static PointerEventData PointerAt(Vector3 world) =>
            new PointerEventData(EventSystem.current) { position = Camera.main.WorldToScreenPoint(world) };

        [Fact]
        public void BattleHud_ShowsHandAndPiles_RefusesCardShortOfPoints_CastsDroppedSkillCard_EndsTurn()
        {
            IntoFirstRoom();
            Camera.main.orthographic = true; // the scene's 2D camera
            var hud = Ui_Battle.Instance;
            Assert.True(hud.gameObject.activeInHierarchy);
            var shown = hud.GetComponentsInChildren<Ui_Battle_Card>().Where(c => c.saveCard != null).ToList();
            Assert.Equal(GameFlow.PoolRecycler.Hands.Count, shown.Count);
            Assert.Equal(GameFlow.PoolRecycler.DrawPile.Count.ToString(), hud.transform.Find("_deckCardCount").GetComponent<Text>().text);

            var points = GameFlow.PoolRecycler.ItemCount;
            GameFlow.PoolRecycler.ItemCount = 0;
            hud.ui_onCardDragStart(shown[0]);
            Engine.RunFrames(2);
            Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.text == "行动力不足");
            GameFlow.PoolRecycler.ItemCount = points;

            var goblin = Game_XObj.OtherTeamObjs.OrderBy(o => o.transform.position.x).First();
            hud.ui_onCardDragStart(shown[0]);
            hud.ui_onCardDragEnd(PointerAt(goblin.transform.position));
            Engine.RunSeconds(1.5f);
            Assert.Single(Game_XObj.OtherTeamObjs);
            Assert.Equal(GameFlow_Battle.TurnDraw - 1, GameFlow.PoolRecycler.Hands.Count);

            hud.ui_btnEndTurn();
            Engine.RunSeconds(3f);
            Assert.Equal(2, GameFlow.PoolRecycler.TurnCount);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}

