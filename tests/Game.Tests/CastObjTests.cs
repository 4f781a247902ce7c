using System.Collections.Generic;
using System.Linq;
using SoulsGame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The battle's cast objects, driven as a card skill drives them: the new-game room
    /// (the hero at (-160, 80), two goblins at (80, 80) and (160, 80), cells 80 apart), the cast
    /// object's prefab spawned at the hero, Init with the card and the aim, the hit and block
    /// callbacks set, frames run.</summary>
    public class CastObjTests : SceneTest
    {
        readonly List<Game_XObj> hits = new List<Game_XObj>();
        int blocks;

        public CastObjTests()
        {
            GameStartTests.NewProcess();
            GameStartTests.Start();
            Engine.RunFrames(2);
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_player_melee", 0);
            Json_Quest jq = Cfg_Quest.Inst.GetQuestByIdAlt("newGame");
            GameState.CurrentQuest = CardDraw.ToSaveQuest(jq);
            GameFlow.EnterRoom("newGame", jq.GetMonList(), jq.GetDropList(), "kill", false, null);
            Engine.RunFrames(2);
        }

        static Save_Card Card(string fx, string data, string exData = null) => new Save_Card
        {
            _cardSkill = new Json_CardSkill { id = "test", castType = "castDir,Enemy", fx = fx, data = new[] { data }, exData = exData }
        };

        // The card skill's part: the effect at the caster, aimed, its cast object started.
        Game_CastObj Cast(Save_Card card, Vector3 aim)
        {
            var skill = card._cardSkill;
            Game_Fx fx = CardDraw.SpawnFx(skill.rFx, GameFlow.Context.transform.position);
            fx.setDir(aim);
            fx.Init(skill.rFx);
            var cast = fx.GetComponent<Game_CastObj>();
            cast.Init(card, aim);
            cast.OnCast = (obj, pos, dir) => hits.Add(obj);
            cast.OnBlock = (obj, pos, dir) => blocks++;
            return cast;
        }

        static Game_XObj[] Goblins => Game_XObj.OtherTeamObjs.OrderBy(o => o.transform.position.x).ToArray();

        [Fact]
        public void Fly_HitsEachTargetOnce_SpendsPiercePerHit()
        {
            var goblins = Goblins;
            Cast(Card("slashWave", "range=600,flyCol=20,pierce=2"), Vector3.right);
            Engine.RunSeconds(1f);

            Assert.Equal(goblins, hits);
            Assert.Equal(0, blocks);
            Assert.Empty(Object.FindObjectsOfType<Game_CastObj_Fly>());
            Assert.Empty(Errors);
        }
    }
}
