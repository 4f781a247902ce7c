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
        /// <summary>
        /// Every object passed to OnCast, in call order; tests compare the whole sequence, so a
        /// unit hit twice appears twice.
        /// </summary>
        readonly List<Game_XObj> hits = new List<Game_XObj>();
        /// <summary>
        /// Counts OnBlock calls and is never reset inside a test, so a second cast in the same test
        /// raises it further (1 then 2 in the room-edge test).
        /// </summary>
        int blocks;
        /// <summary>
        /// Only Cast's block callback writes this, and each block overwrites it, so it always holds
        /// the latest block point; CastSkill's blocks leave it unchanged.
        /// </summary>
        Vector3 blockedAt;

        /// <summary>
        /// The game is restarted and the state reset before the player card and the quest are set,
        /// and both are set before EnterRoom reads them. Frames are run after start-up and after
        /// entering, so the room's units exist before a test reads Goblins.
        /// </summary>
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

        /// <summary>
        /// Builds a minimal card: fx names the effect prefab, data holds one parameter string such
        /// as "range=600,flyCol=20,pierce=2", and exData carries the cast object's extra words such
        /// as "pre straight".
        /// </summary>
        static Save_Card Card(string fx, string data, string exData = null) => new Save_Card
        {
            _cardSkill = new Json_CardSkill { id = "test", tag = "skill atk", castType = "castDir,Enemy", fx = fx, data = new[] { data }, exData = exData }
        };

        // The card skill's part: the effect at the caster, aimed, its cast object started.
        Game_CastObj Cast(Save_Card card, Vector3 aim)
        {
            // The effect always spawns at the hero. The same aim vector goes to setDir, Anchor and
            // Init: a direction such as Vector3.right for flying shots and beams, or a world point
            // for lobbed, falling and placed casts.
            var skill = card._cardSkill;
            Game_Fx fx = CardDraw.SpawnFx(skill.rFx, GameFlow.Context.transform.position);
            fx.setDir(aim);
            fx.Init(skill.rFx);
            GameFlow.Context.Anchor = aim;
            var cast = fx.GetComponent<Game_CastObj>();
            // The callbacks are set only after Init, so recording starts from the frames the test
            // runs next.
            cast.Init(card, aim);
            cast.OnCast = (obj, pos, dir) => hits.Add(obj);
            cast.OnBlock = (obj, pos, dir) => { blocks++; blockedAt = pos; };
            return cast;
        }

        // A unit's skill's part (Game_XSkill_CastPos): the effect at the point, its cast object
        // started with the skill.
        Game_CastObj CastSkill(Game_XObj caster, string fx, string data, Vector3 at, Vector3? arg = null, string exData = null)
        {
            // A castPos skill instance for the given caster, built around the same fx and data
            // strings; its ConfigFx both picks the prefab and initialises the effect.
            var inst = new Game_XSkill_Inst(caster, new Json_XObjSkill { id = "test", castType = "castPos", fx = fx, data = new[] { data }, exData = exData }, 0);
            Game_Fx obj = CardDraw.SpawnFx(inst.ConfigFx, at);
            obj.Init(inst.ConfigFx);
            var cast = obj.GetComponent<Game_CastObj>();
            // When no arg is given, the spawn point itself is passed. Area and ring casts rely on
            // that, while beams, groups and shields pass a direction.
            cast.init(inst, arg ?? at);
            cast.OnCast = (o, pos, dir) => hits.Add(o);
            // Only counted here; blockedAt is not set by unit-skill casts.
            cast.OnBlock = (o, pos, dir) => blocks++;
            return cast;
        }

        /// <summary>
        /// Re-evaluated on each read and sorted by x, so in a fresh room [0] is the goblin at (80,
        /// 80) and [1] the one at (160, 80). Tests that add units read it first.
        /// </summary>
        static Game_XObj[] Goblins => Game_XObj.OtherTeamObjs.OrderBy(o => o.transform.position.x).ToArray();

        // A directed card whose flying effect has no cast object still ends its cast.
        [Fact]
        public void CastDir_AFlyEffectWithoutACastObject_StillEndsTheCast()
        {
            var card = Card("hit", "range=600,aimError=0");
            bool ended = false;
            // coCast runs as a coroutine on the shared runner, and its end callback flips ended.
            // One second later the flag must be set with nothing logged.
            SharedRunner.StartRoutine(card._cardSkill.rSkillPfb.coCast(card, Goblins[0].transform.position, () => ended = true));
            Engine.RunSeconds(1f);
            Assert.True(ended);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Fly_HitsEachTargetOnce_SpendsPiercePerHit()
        {
            var goblins = Goblins;
            // Fired right from (-160, 80) along y = 80 with pierce=2, it meets the goblin at 80,
            // then the one at 160. The list must equal exactly that, so neither is hit twice, and
            // after one second no flying cast object is left.
            Cast(Card("slashWave", "range=600,flyCol=20,pierce=2"), Vector3.right);
            Engine.RunSeconds(1f);

            Assert.Equal(goblins, hits);
            Assert.Equal(0, blocks);
            Assert.Empty(Object.FindObjectsOfType<Game_CastObj_Fly>());

            // The unit it is told to skip is flown through.
            hits.Clear();
            // addSkipObj is applied before any frame runs, so the nearer goblin is flown through.
            // With no pierce given, only the far goblin is hit.
            Cast(Card("slashWave", "range=600,flyCol=20"), Vector3.right).addSkipObj(goblins[0]);
            Engine.RunSeconds(1f);
            Assert.Equal(new[] { goblins[1] }, hits);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Fly_AUnitsDirectedSkill_ThroughItsCastHost_DamagesThePlayer()
        {
            var hero = GameFlow.Context;
            var goblin = Goblins[0];
            // The goblin casts at the hero: (-160, 80) minus (80, 80) gives the direction (-240,
            // 0). atk=5 is the damage the hero's hp must lose within 1.5 s.
            var inst = new Game_XSkill_Inst(goblin, new Json_XObjSkill { id = "spit", tag = "range", castType = "cast", fx = "slashWave", data = new[] { "type=castDir,atk=5,range=600,flyCol=20,aimError=0" } }, 0);
            int hp = hero.getHpVal();
            Assert.True(inst.TryCast(false, hero.transform.position - goblin.transform.position));
            Engine.RunSeconds(1.5f);

            Assert.True(hero.getHpVal() < hp);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Summon_WithNoTargetInRange_FacesAndPlacesAlongTheAim()
        {
            var hero = GameFlow.Context;
            var before = Object.FindObjectsOfType<Game_XObj>();
            // The summon has range=10, so no unit lies within reach. The test expects the one new
            // unit to land right of the hero, along the aim.
            var inst = new Game_XSkill_Inst(hero, new Json_XObjSkill { id = "call", tag = "", castType = "cast", data = new[] { "type=summon,summon=mon_goblin%100,range=10,hitRadius=120" } }, 0);
            Assert.True(inst.TryCast(false, Vector3.right));
            Engine.RunSeconds(1f);

            // Except and Single together demand exactly one new unit.
            var summoned = Object.FindObjectsOfType<Game_XObj>().Except(before).Single();
            Assert.Equal(Vector3.right, hero.Anchor);
            Assert.True(summoned.transform.position.x > hero.transform.position.x);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Fly_StopsAtTheRoomsEdge_UnlessItPassesTheAbyssAround()
        {
            // Straight up from y = 80 nothing stands in the way, so the only stop is the room's
            // edge, expected between y 150 and 250. The comparison with null uses Unity's
            // equality, true once the object is destroyed.
            var shot = Cast(Card("slashWave", "range=600,flyCol=20"), Vector3.up);
            Engine.RunSeconds(1f);

            Assert.Empty(hits);
            Assert.Equal(1, blocks);
            Assert.InRange(blockedAt.y, 150f, 250f);
            Assert.True(shot == null);

            // passBlock=abyss lets this shot cross the edge, so its block, the second in this
            // test, lies above y 600.
            Cast(Card("slashWave", "range=600,flyCol=20,passBlock=abyss"), Vector3.up);
            Engine.RunSeconds(1f);
            Assert.Equal(2, blocks);
            Assert.True(blockedAt.y > 600f);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Fly_StopsAtAnAbyssCell_UnlessItPassesTheAbyss()
        {
            var goblins = Goblins;
            // Grid cell (2, 1) is rebuilt as abyss in the shot's path. The expected stop lies
            // between x -80 and -40, short of both goblins.
            GameFlow.CameraBounds.GetGrid(2, 1).RebuildGrid("abyss");
            Cast(Card("slashWave", "range=600,flyCol=20"), Vector3.right);
            Engine.RunSeconds(1f);
            Assert.Empty(hits);
            Assert.InRange(blockedAt.x, -80f, -40f);

            // Crossing the abyss, the shot without pierce reaches only the nearer goblin.
            Cast(Card("slashWave", "range=600,flyCol=20,passBlock=abyss"), Vector3.right);
            Engine.RunSeconds(1f);
            Assert.Equal(new[] { goblins[0] }, hits);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Fly_CrushesABreakable_AndStopsThere()
        {
            // A crushAble crate on the goblins' layer at (0, 80), 40 by 40, sits between hero and
            // goblins. Even with pierce=2 the shot must destroy it, block once and hit no unit.
            var crate = new GameObject("crate") { tag = "crushAble", layer = Goblins[0].gameObject.layer };
            crate.transform.position = new Vector3(0, 80, 0);
            crate.AddComponent<BoxCollider2D>().size = new Vector2(40, 40);
            Cast(Card("slashWave", "range=600,flyCol=20,pierce=2"), Vector3.right);
            Engine.RunSeconds(1f);

            Assert.Empty(hits);
            Assert.Equal(1, blocks);
            Assert.True(crate == null);
            Assert.Empty(Errors);
        }

        [Fact]
        public void FlyDelay_MakesItsPreMove_ThenFliesStraight()
        {
            var goblins = Goblins;
            // After 0.25 s the shot must be within one unit of the cast point x -160 and have hit
            // nothing. Another second later it has flown through both goblins in order.
            var shot = Cast(Card("flyDelay", "range=600,flyCol=20,pierce=2", "pre cardUsedCount 0 0 0.3"), Vector3.right);
            Engine.RunSeconds(0.25f);
            Assert.Empty(hits);
            Assert.True(shot.transform.position.x < -159f);
            Engine.RunSeconds(1f);

            Assert.Equal(goblins, hits);
            Assert.Empty(Errors);
        }

        [Fact]
        public void FlyDelay_WithoutAPreMoveItKnows_FliesStraightAtOnce()
        {
            var goblins = Goblins;
            // "pre straight" and a bare "pre" both fly at once and reach both goblins within a
            // second.
            Cast(Card("flyDelay", "range=600,flyCol=20,pierce=2", "pre straight"), Vector3.right);
            Engine.RunSeconds(1f);
            Assert.Equal(goblins, hits);

            hits.Clear();
            Cast(Card("flyDelay", "range=600,flyCol=20,pierce=2", "pre"), Vector3.right);
            Engine.RunSeconds(1f);
            Assert.Equal(goblins, hits);
            Assert.Empty(Errors);
        }

        [Fact]
        public void FlyDelay_ScaleInWithNoOffsets_AppearsWhereItWasCast()
        {
            Vector3 start = GameFlow.Context.transform.position;
            // Checked straight after Cast, with no frame run: with all offsets zero the shot sits
            // exactly at the hero's position.
            var shot = Cast(Card("flyDelay", "range=600,flyCol=20,pierce=2", "pre 必须放置于空地 0 0 0 0"), Vector3.right);
            Assert.Equal(start, shot.transform.position);
            Assert.Empty(Errors);
        }

        [Fact]
        public void FlyDelay_HoldsItsCasterUntilItsFlightEnds_ThenLetsItGo()
        {
            var goblin = Goblins[1];
            // The far goblin casts the delayed flight upward with range=100, so it meets no unit.
            // After one second no FlyDelay object may remain.
            CastSkill(goblin, "flyDelay", "range=100,flyCol=20", goblin.transform.position, Vector3.up, "pre cardUsedCount 0 0 0.2");
            Engine.RunSeconds(1f);
            Assert.Empty(Object.FindObjectsOfType<Game_CastObj_FlyDelay>());

            // The unit's own hold goes as its death ends: nothing else keeps it.
            goblin.Release(false);
            // One frame after Release the goblin must be destroyed, which shows the ended flight
            // left no hold on it.
            Engine.RunFrames(1);
            Assert.True(goblin == null);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Para_LandsOnTheAimPointOrWithinItsAimError_HitsTheUnitsInItsRadius()
        {
            var goblins = Goblins;
            // Aimed at the nearer goblin with aimError=0, the lob is still above y 80 after 0.25 s
            // and has hit nothing.
            var lob = Cast(Card("lob", "hitRadius=30,aimError=0"), goblins[0].transform.position);
            Engine.RunSeconds(0.25f);
            Assert.True(lob.transform.position.y > 80f);
            Assert.Empty(hits);
            Engine.RunSeconds(0.5f);

            // The radius of 30 reaches the goblin it lands on but not the one 80 away. Its one
            // block must lie on the aim within 0.01.
            Assert.Equal(new[] { goblins[0] }, hits);
            Assert.Equal(1, blocks);
            Assert.True((blockedAt - goblins[0].transform.position).magnitude < 0.01f);

            // Its aim error moves the landing spot up to that far from the aim.
            Cast(Card("lob", "hitRadius=30,aimError=40"), goblins[0].transform.position);
            // blockedAt now holds this second landing. With aimError=40 it may lie anywhere from
            // 0.01 to 40 away from the aim.
            Engine.RunSeconds(0.6f);
            Assert.InRange((blockedAt - goblins[0].transform.position).magnitude, 0.01f, 40f);
            Assert.Empty(Errors);
        }

        [Fact]
        public void SkyFall_DropsOntoTheTarget_HitsAllUnitsInItsRadius()
        {
            var goblins = Goblins;
            // Aimed at (120, 80), midway between the goblins, the rock starts at y 480. The radius
            // of 60 reaches both goblins, each 40 away, so hits are sorted before the comparison.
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
            // An extra goblin at (-240, 80) stands behind the hero, opposite the rightward aim.
            // posSelf puts the check at the caster.
            var behind = CardDraw.SpawnObj("mon_goblin", new Vector3(-240, 80, 0), 0, null, false);
            Cast(Card("cone", "hitRadius=500,aimError=0,exDamage=2", "posSelf"), Vector3.right);
            Engine.RunSeconds(0.05f);
            Assert.Empty(hits);
            Engine.RunSeconds(0.1f);
            // No hit by 0.05 s, two by 0.15 s; by 1.15 s the count is four, two rounds of both
            // goblins. Each round is sorted on its own below.
            Assert.Equal(2, hits.Count);
            Engine.RunSeconds(1f);

            Assert.Equal(4, hits.Count);
            Assert.Equal(goblins.Concat(goblins), hits.Take(2).OrderBy(o => o.transform.position.x).Concat(hits.Skip(2).OrderBy(o => o.transform.position.x)));
            Assert.DoesNotContain(behind, hits);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Beam_RotatingMode_SweepsAcrossItsTargets_FollowingItsCaster()
        {
            var goblins = Goblins;
            var hero = GameFlow.Context;
            // The sweeping beam starts at the hero. It must be parented to the hero's transform
            // and have hit nothing after 0.3 s. By one second it has touched both goblins,
            // possibly more than once, hence Distinct.
            var beam = CastSkill(hero, "sweepBeam", "flyCol=10,pierce=2,exDamage=1000", hero.transform.position, Vector3.right, "b rotBeam -60 60 1");
            Engine.RunSeconds(0.3f);
            Assert.Empty(hits);
            Assert.Same(hero.transform, beam.transform.parent);
            Engine.RunSeconds(0.7f);

            Assert.Equal(goblins, hits.Distinct().OrderBy(o => o.transform.position.x));
            Assert.Empty(Errors);
        }

        [Fact]
        public void StayFx_HitsUnitsEntering_AndAgainEachNewTurn_UntilItsTurnsRunOut()
        {
            var goblins = Goblins;
            var hero = GameFlow.Context;
            // The area is laid on the hero, so two frames bring one entry hit. Each broadcast
            // NewTurn adds one more at once, with no frame run in between, reaching three.
            var area = CastSkill(goblins[0], "area", "hitRadius=30,exDamage=3", hero.transform.position);
            Engine.RunFrames(2);
            Assert.Equal(new[] { hero }, hits);

            CombatUtil.BroadcastEvent(MsgNames.NewTurn, 2);
            CombatUtil.BroadcastEvent(MsgNames.NewTurn, 3);
            Assert.Equal(3, hits.Count);
            // After a fourth turn and six more seconds the count stays at three and the area has
            // been destroyed.
            CombatUtil.BroadcastEvent(MsgNames.NewTurn, 4);
            Engine.RunSeconds(6f);

            Assert.Equal(3, hits.Count);
            Assert.True(area == null);
            Assert.Empty(Errors);
        }

        [Fact]
        public void StayFx_OneShotTrap_FadesOnItsFirstHit()
        {
            var goblins = Goblins;
            // Nothing stands within 30 of the trap at (0, 80). The nearer goblin moved to (20, 80)
            // springs it. The far goblin, moved to (-20, 80), is also within 30 but finds the trap
            // already gone.
            var trap = Cast(Card("trap", "hitRadius=30,aimError=0"), new Vector3(0, 80, 0));
            Engine.RunFrames(2);
            Assert.Empty(hits);

            goblins[0].transform.position = new Vector3(20, 80, 0);
            Engine.RunFrames(2);
            goblins[1].transform.position = new Vector3(-20, 80, 0);
            Engine.RunFrames(2);

            Assert.Equal(new[] { goblins[0] }, hits);
            Assert.True(trap == null);
            Assert.Empty(Errors);
        }

        [Fact]
        public void InstFx_AttachedToItsCaster_ChecksAroundItWhereItGoes()
        {
            var goblins = Goblins;
            var hero = GameFlow.Context;
            // The ring is cast on the hero, 240 from the nearer goblin, and hits nothing for 0.3
            // s. Moving the hero to (20, 80) brings it there too, and only the nearer goblin is
            // hit.
            CastSkill(hero, "ring", "hitRadius=40,aimError=0,exDamage=3", hero.transform.position);
            Engine.RunSeconds(0.3f);
            Assert.Empty(hits);
            hero.transform.position = new Vector3(20, 80, 0);
            Engine.RunSeconds(0.2f);

            Assert.Equal(new[] { goblins[0] }, hits);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Beam_PiercesUpToItsCount_HitsEachCheckInterval_ThenFades()
        {
            var goblins = Goblins;
            // With pierce=1 only the nearer goblin is reached. One hit at 0.2 s, still one at 0.3
            // s, and a second by 0.45 s; by 1.95 s the beam is destroyed.
            var beam = Cast(Card("beam", "flyCol=10,pierce=1,exDamage=2"), Vector3.right);
            Engine.RunSeconds(0.2f);
            Assert.Equal(new[] { goblins[0] }, hits);
            Engine.RunSeconds(0.1f);
            Assert.Single(hits);
            Engine.RunSeconds(0.15f);

            Assert.Equal(new[] { goblins[0], goblins[0] }, hits);
            Engine.RunSeconds(1.5f);
            Assert.True(beam == null);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Beam_StopsCheckingAfterItsCheckTime_ButStaysDrawn()
        {
            // Between four and six checks land in the first 1.2 s. None are added in the next
            // second, yet the beam object still exists.
            var beam = Cast(Card("beam", "flyCol=10,pierce=1,exDamage=100"), Vector3.right);
            Engine.RunSeconds(1.2f);
            int checks = hits.Count;
            Assert.InRange(checks, 4, 6);
            Engine.RunSeconds(1f);

            Assert.Equal(checks, hits.Count);
            Assert.True(beam != null);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Beam_ReflectsOffAWall_AndCountsPierceOverItsWholePath()
        {
            var goblins = Goblins;
            // The wall at x 240 is 20 wide, so its near face is x 230. The first stretch runs from
            // -160 to 230, 390 long, passing both goblins. The reflected stretch runs back left
            // and meets the far goblin again, which makes three hits within pierce=3.
            var wall = new GameObject("wall");
            wall.transform.position = new Vector3(240, 80, 0);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(20, 400);
            var hero = GameFlow.Context;
            var beam = CastSkill(hero, "beam", "flyCol=10,pierce=3,reflect=1", hero.transform.position, Vector3.right);
            Engine.RunSeconds(0.2f);

            Assert.Equal(new[] { goblins[0], goblins[1], goblins[1] }, hits);
            var path = beam.GetComponent<Game_Fx_Beam>().Points;
            Assert.Equal(3, path.Count);
            Assert.Equal(230f, path[1].x, 0);
            // Its effect lays a line along each stretch of the path.
            var lines = beam.GetComponentsInChildren<SpriteRenderer>().Where(l => l.gameObject.activeSelf).ToArray();
            // Only active sprite lines count: one per stretch of the path. The second starts at
            // the bounce point and points left.
            Assert.Equal(2, lines.Length);
            Assert.Equal(390f, lines[0].size.x, 0);
            Assert.True((lines[1].transform.position - path[1]).magnitude < 0.01f);
            Assert.True((lines[1].transform.right - Vector3.left).magnitude < 0.01f);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Grp_SpawnsItsChildCastsAtIntervals_AndForwardsTheirHits()
        {
            var goblins = Goblins;
            var hero = GameFlow.Context;
            // The group spawns flying slashWave children from the hero, aimed right. One hit by
            // 0.3 s and two by 1.8 s, both on the nearer goblin, since each child has no pierce.
            // Half a second later the group object is gone.
            CastSkill(hero, "group", "summon=slashWave,range=600,flyCol=20", hero.transform.position, Vector3.right, "g disList_dir 0.5 0 40");
            Engine.RunSeconds(0.3f);
            Assert.Single(hits);
            Engine.RunSeconds(1.5f);

            Assert.Equal(new[] { goblins[0], goblins[0] }, hits);
            Engine.RunSeconds(0.5f);
            Assert.Empty(Object.FindObjectsOfType<Game_CastObj_Grp>());
            Assert.Empty(Errors);
        }

        [Fact]
        public void Grp_LaysItsChildrenOutByAngle_OrAtFixedOffsets()
        {
            var hero = GameFlow.Context;
            Vector3 at = hero.transform.position;
            // Two groups of ring children cast from the same point. The first puts two at 80 from
            // the point, at 90° and 180° from the right aim: (0, 80) and (-80, 0). The second puts
            // one at the fixed offset (10, 20), three in all.
            CastSkill(hero, "group", "summon=ring,hitRadius=1", at, Vector3.right, "g rotList 0 80 90 180");
            CastSkill(hero, "group", "summon=ring,hitRadius=1", at, Vector3.right, "g fixedList 0 10/20");
            Engine.RunFrames(2);

            var spots = Object.FindObjectsOfType<Game_CastObj_InstFx>().Select(c => c.transform.position - at).ToList();
            Assert.Equal(3, spots.Count);
            Assert.Contains(spots, p => (p - new Vector3(0, 80)).magnitude < 0.01f);
            Assert.Contains(spots, p => (p - new Vector3(-80, 0)).magnitude < 0.01f);
            Assert.Contains(spots, p => (p - new Vector3(10, 20)).magnitude < 0.01f);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ShieldBlock_AttachedToItsCaster_StopsAProjectileAndABeam()
        {
            var goblins = Goblins;
            // The shield is cast on the nearer goblin, facing left toward the hero, and must be
            // parented to it after one frame. The block count is taken before the shot so that
            // exactly one more block can be checked.
            var shield = CastSkill(goblins[0], "shield", "hitRadius=30", goblins[0].transform.position, Vector3.left);
            Engine.RunFrames(1);
            Assert.Same(goblins[0].transform, shield.transform.parent);
            var block = blocks;
            Cast(Card("slashWave", "range=600,flyCol=20,pierce=2"), Vector3.right);
            Engine.RunSeconds(1f);

            Assert.Empty(hits);
            Assert.Equal(block + 1, blocks);
            Assert.True(shield != null);

            // A beam ends at the shield.
            var beam = Cast(Card("beam", "flyCol=10,pierce=2"), Vector3.right);
            Engine.RunSeconds(0.3f);
            Assert.Empty(hits);
            Assert.InRange(beam.GetComponent<Game_Fx_Beam>().Points[1].x, 15f, 25f);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ShieldBlock_WhoseCasterIsGone_IsHeldByTheContextUnit()
        {
            var hero = GameFlow.Context;
            var goblin = Goblins[0];
            // The skill's caster is destroyed and a frame run before the shield is spawned. After
            // init the shield must hang under the hero and take the hero's layer.
            var inst = new Game_XSkill_Inst(goblin, new Json_XObjSkill { id = "test", castType = "castPos", fx = "shield", data = new[] { "hitRadius=30" } }, 0);
            Object.Destroy(goblin.gameObject);
            Engine.RunFrames(1);
            Game_Fx obj = CardDraw.SpawnFx(inst.ConfigFx, hero.transform.position);
            obj.Init(inst.ConfigFx);
            var shield = obj.GetComponent<Game_CastObj>();
            shield.init(inst, Vector3.left);
            Engine.RunFrames(1);

            Assert.Same(hero.transform, shield.transform.parent);
            Assert.Equal(hero.gameObject.layer, shield.gameObject.layer);
            Assert.True(shield != null);
        }
    }
}

namespace Game.Tests
{
    /// <summary>The effects the cast objects show: an effect's lifetime and fade-out, and the
    /// sprite-sheet effect's quad and frames.</summary>
    public class FxTests : SceneTest
    {
        /// <summary>
        /// The tuple handed to Init; its second field "2" comes out as a local scale of 2 in the
        /// first test.
        /// </summary>
        static readonly (string, string, string, int, int, int, bool, bool, Color) Spec = ("", "2", "", 0, 0, 0, false, false, Color.white);

        [Fact]
        public void Fx_AfterItsTime_StopsItsParticles_AndGoesOnceTheyDie()
        {
            var fx = Place<Game_Fx>("fx", f => Wire.Set(f, "_time", 0.5f));
            var sparks = new GameObject("sparks");
            sparks.transform.SetParent(fx.transform, false);
            var ps = sparks.AddComponent<ParticleSystem>();
            var renderer = sparks.AddComponent<ParticleSystemRenderer>();
            // Particles live one second at 20 per second. After 0.6 s, past the 0.5 s _time,
            // emission has stopped but the effect stays while particles live; by 2.1 s it is
            // destroyed.
            ps.startLifetime = 1f;
            ps.emissionRate = 20f;
            ps.Play();
            fx.Init(Spec);
            Assert.Equal(Vector3.one * 2f, fx.transform.localScale);
            Assert.Equal(200, renderer.sortingOrder);
            Engine.RunSeconds(0.6f);

            Assert.False(ps.isEmitting);
            Assert.True(fx != null && ps.particleCount > 0);
            Engine.RunSeconds(1.5f);
            Assert.True(fx == null);
            Assert.Empty(Errors);
        }

        [Fact]
        public void FrameImg_AnchorsItsQuad_StepsItsFrames_AndLoops()
        {
            var img = Place<Game_Fx_FrameImg>("img", f =>
            {
                f.gameObject.AddComponent<MeshFilter>();
                f.gameObject.AddComponent<MeshRenderer>();
                // A 256 by 128 texture as a 4 by 2 sheet gives 64 by 64 frames. Drawn at twice
                // that from the top-left anchor, the quad spans (0, -128) to (128, 0).
                Wire.Set(f, "DefaultTexture", new Texture2D(256, 128));
                Wire.Set(f, "_isLoop", true);
            });
            // A 4x2 sheet at 8 fps, anchored at its top-left corner, drawn at twice its size.
            img.Init(("", "1", "TLx2", 4, 2, 8, false, false, Color.white));
            var quad = img.GetComponent<MeshFilter>().mesh.vertices;
            Assert.Equal(new[] { new Vector3(0, -128), new Vector3(0, 0), new Vector3(128, 0), new Vector3(128, -128) }, quad);

            // The private propertyBlock field is read by reflection. The last two components of
            // _UvOff are one frame's share of the sheet, 1/4 and 1/2.
            var block = (MaterialPropertyBlock)typeof(Game_Fx_FrameImg).GetField("propertyBlock", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(img);
            Engine.RunSeconds(0.7f);
            Assert.Equal(new Vector4(0.25f, 0.5f, 0.25f, 0.5f), block.GetVector("_UvOff"));
            Engine.RunSeconds(0.45f);
            // By 1.15 s the offset is (0, 0), which the test checks with looping switched on.
            Assert.Equal(new Vector4(0f, 0f, 0.25f, 0.5f), block.GetVector("_UvOff"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void FrameImg_AlphaTween_FadesItOverItsDuration()
        {
            var img = Place<Game_Fx_FrameImg>("img", f =>
            {
                f.gameObject.AddComponent<MeshFilter>();
                f.gameObject.AddComponent<MeshRenderer>();
                var tween = f.gameObject.AddComponent<TweenAlpha_CustomImg>();
                // The tween's serialized fields are filled and its target alpha set to 0. Alpha is
                // expected near 0.5 at 0.5 s and exactly 0 by 1.1 s.
                Placeholders.FillSerialized(tween, f.transform, 0);
                Wire.Set(tween, "_to", 0f);
            });
            img.Init(null);
            Engine.RunSeconds(0.5f);
            Assert.InRange(img.GetAlpha(), 0.4f, 0.6f);
            Engine.RunSeconds(0.6f);

            Assert.Equal(0f, img.GetAlpha());
            var block = new MaterialPropertyBlock(); // the shader reads it from the renderer's block
            // The faded alpha must also be written to the renderer's property block as _Alpha.
            img.GetComponent<MeshRenderer>().GetPropertyBlock(block);
            Assert.Equal(0f, block.GetFloat("_Alpha"));
            Assert.Empty(Errors);
        }
    }
}
