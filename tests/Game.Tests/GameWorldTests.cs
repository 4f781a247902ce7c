using System.Linq;
using CommonCode;
using SoulsGame;
using UnityEngine.StandIn;
using Newtonsoft.Json.Linq;
using Object = UnityEngine.Object;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ShaderValsTests : SceneTest
    {
        [Fact]
        public void Update_SetsFogAndWaveGlobalsFromUnscaledTime()
        {
            var cam = MainCamera().GetComponent<Camera>();
            cam.backgroundColor = Color.red;
            var vals = Place<Game_ShaderVals>("ShaderVals");
            vals.FogDensity = 2f;
            Time.timeScale = 0f;
            UnityEngine.StandIn.Engine.RunFrames(120);

            Assert.Equal(2f, Shader.GetGlobalFloat("_gFogDensity"));
            Assert.Equal(new Vector4(-2f, 2f, 30f, 20f), Shader.GetGlobalVector("_gFogRange"));
            Assert.Equal(Color.red, Shader.GetGlobalColor("_gCamClear"));
            var wave = Shader.GetGlobalVector("_gSinTime");
            Assert.True(Time.unscaledTime > 1f);
            Assert.Equal(Mathf.Sin(Time.unscaledTime * 2f), wave.w, 4);
        }
    }

    /// <summary>The battle scene: its camera carries the 2D light and the camera follow (as the
    /// first scene sets them); the room is built as GameFlow.EnterRoom builds it.</summary>
    public abstract class BattleTest : SceneTest
    {
        protected static Game_CamMgr SceneCamera()
        {
            Object.Instantiate(Resources.Load<GameObject>("ui/ui_loading"));
            var cam = MainCamera();
            cam.SetActive(false);
            Component light = cam.AddComponent<LightDark>(), follow = cam.AddComponent<Game_CamMgr>();
            JsonFields.Apply(light, JObject.Parse(@"{ ""_lightCfgs"": [ { ""_id"": ""dungeon"", ""_darkness"": 96, ""_amb"": [0.7, 0.7, 0.8, 1], ""_ambPower"": 1 } ] }"), cam);
            JsonFields.Apply(follow, JObject.Parse(@"{ ""_defCamState"": [ { ""_tag"": ""normal"", ""_chaseOffset"": [0, 0, -10] } ] }"), cam);
            Placeholders.FillSerialized(light, cam.transform, 0);
            Placeholders.FillSerialized(follow, cam.transform, 0);
            cam.SetActive(true);
            return (Game_CamMgr)follow;
        }

        protected static Game_Room NewRoom(string monsters = "mon_goblin")
        {
            SceneCamera();
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt("newGame");
            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);
            GameFlow.EnterRoom("newGame", (monsters, "", "", "", "", ""), quest.GetDropList(), "kill", false, null);
            return GameFlow.CameraBounds;
        }
    }

    public class RoomTests : BattleTest
    {
        [Fact]
        public void Room_BuildsGridsAndMonsters_AnswersQueries_EndTearsDown()
        {
            var room = NewRoom();
            Assert.Equal((5, 3), room.GetRoomSize());
            Game_RoomGrid cell = room.GetGrid(2, 1);
            Assert.Same(cell, room.GetGridAt(cell.rGridTrans.position + new Vector3(30, -30)));
            Assert.Null(room.GetGridAt(new Vector3(1000, 0)));
            Assert.Equal(new[] { "kill" }, room.get_EndCheckData());
            Assert.Equal(0, room.RemainingWaveCount());
            Assert.Equal(2, Game_XObj.OtherTeamObjs.Count(o => o != null && o.ObjData._id == "mon_goblin"));

            room.end();
            Engine.RunFrames(1);
            Assert.Null(GameObject.Find("newGame"));
            Assert.Empty(Game_XObj.OtherTeamObjs);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    public class RoomGridTests : BattleTest
    {
        static string Tile(Game_RoomGrid cell) => cell.rGridTrans.GetComponentInChildren<tk2dSprite>().CurrentSprite.name;

        [Fact]
        public void Cells_PickTileFromNeighbourMask_AbyssBlocksPassing()
        {
            var room = NewRoom();
            Assert.Equal("floor_1100_0", Tile(room.GetGrid(0, 0))); // floor above and to the right
            Assert.Equal("floor_0", Tile(room.GetGrid(2, 1)));      // floor all round
            Assert.True(room.GetGrid(2, 1).IsTypeAllowed());

            Game_RoomGrid cell = room.GetGrid(4, 2);
            cell.RebuildGrid("abyss");
            Assert.False(cell.IsTypeAllowed());
            Assert.True(cell.IsTypeAllowed("abyss"));
            Assert.Equal(LayerUtil.ToLayerIndex(LayerKind.abyss), cell.rGridTrans.GetComponent<BoxCollider2D>().gameObject.layer);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    public class UnitTests : BattleTest
    {
        [Fact]
        public void Unit_TakesCardHits_ParryBlocksWeakHits_DiesAtZeroHp()
        {
            NewRoom("mon_guard");
            Game_XObj guard = Game_XObj.OtherTeamObjs.First();
            Vector3 from = GameFlow.Context.transform.position;
            Assert.Equal((20, 8), (guard.getHpVal(), guard.getParryVal()));

            CombatUtil.hit(guard, CardDraw.CreateCard("slash", 0), from, Vector3.right);      // atk 6 under parry 8: blocked
            Assert.Equal((20, 7), (guard.getHpVal(), guard.getParryVal()));
            CombatUtil.hit(guard, CardDraw.CreateCard("heavySlash", 0), from, Vector3.right); // atk 12 over parry 7
            Assert.Equal((15, 5), (guard.getHpVal(), guard.getParryVal()));

            UnityExtensions.SetModValue(guard.ExtraData, ModType.Hp, 1f);
            CombatUtil.hit(guard, CardDraw.CreateCard("heavySlash", 0), from, Vector3.right);
            Assert.False(guard.IsAlive());
            Engine.RunSeconds(1f);
            Assert.DoesNotContain(guard, Game_XObj.OtherTeamObjs);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}
