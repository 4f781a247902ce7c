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
            GameFlow.Context.Anchor = aim;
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

        [Fact]
        public void Para_LandsOnTheAimPoint_HitsTheUnitsInItsRadius()
        {
            var goblins = Goblins;
            var lob = Cast(Card("lob", "hitRadius=30,aimError=0"), goblins[0].transform.position);
            Engine.RunSeconds(0.25f);
            Assert.True(lob.transform.position.y > 80f);
            Assert.Empty(hits);
            Engine.RunSeconds(0.5f);

            Assert.Equal(new[] { goblins[0] }, hits);
            Assert.Equal(1, blocks);
            Assert.Empty(Errors);
        }

        [Fact]
        public void SkyFall_DropsOntoTheTarget_HitsAllUnitsInItsRadius()
        {
            var goblins = Goblins;
            var rock = Cast(Card("skyFall", "hitRadius=60,aimError=0"), new Vector3(120, 80, 0));
            Assert.Equal(480f, rock.transform.position.y);
            Engine.RunSeconds(0.6f);

            Assert.Equal(goblins, hits.OrderBy(o => o.transform.position.x));
            Assert.Equal(1, blocks);
            Assert.Empty(Errors);
        }

        [Fact]
        public void InstFx_ChecksAfterItsDelay_EachInterval_InsideItsCone_ItsNumberOfTimes()
        {
            var goblins = Goblins;
            var behind = CardDraw.SpawnObj("mon_goblin", new Vector3(-240, 80, 0), 0, null, false);
            Cast(Card("cone", "hitRadius=500,aimError=0,exDamage=2", "posSelf"), Vector3.right);
            Engine.RunSeconds(0.05f);
            Assert.Empty(hits);
            Engine.RunSeconds(0.1f);
            Assert.Equal(2, hits.Count);
            Engine.RunSeconds(1f);

            Assert.Equal(4, hits.Count);
            Assert.Equal(goblins.Concat(goblins), hits.Take(2).OrderBy(o => o.transform.position.x).Concat(hits.Skip(2).OrderBy(o => o.transform.position.x)));
            Assert.DoesNotContain(behind, hits);
            Assert.Empty(Errors);
        }
    }
}
