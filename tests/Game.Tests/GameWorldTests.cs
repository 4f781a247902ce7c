/*
 * Drives the game's scene code frame by frame under xUnit and checks the resulting state: shader
 * globals, room and grid building, unit combat, monster and card skills, drops, and the battle
 * camera. BattleTest sets up each battle. SceneCamera configures the main camera, and NewRoom then
 * resets the static game state, gives the player a hero card and the "newGame" quest, and enters a
 * room through GameFlow.EnterRoom. The tests act through GameFlow, CombatUtil and the units in
 * Game_XObj.OtherTeamObjs, advance time with Engine.RunFrames or RunSeconds, and then read the
 * results back. Most tests end by asserting that the Errors list stayed empty, and print its
 * entries if it did not.
 */
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using SoulsGame;
using UnityEngine.StandIn;
using Newtonsoft.Json.Linq;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    public class ShaderValsTests : SceneTest
    {
        [Fact]
        public void Update_SetsFogAndWaveGlobalsFromUnscaledTime()
        {
            // The camera's clear colour is set before the frames run, so the global "_gCamClear"
            // can be compared with it afterwards.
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
            // The wave's w component must equal sin(2 × unscaledTime) to four decimals; at an
            // unscaled time of 2 s that would be sin(4) ≈ -0.7568.
            Assert.Equal(Mathf.Sin(Time.unscaledTime * 2f), wave.w, 4);
        }
    }

    /// <summary>The battle scene: its camera carries the 2D light and the camera follow (as the
    /// first scene sets them); the room is built as GameFlow.EnterRoom builds it.</summary>
    public abstract class BattleTest : SceneTest
    {
        protected static Game_CamMgr SceneCamera()
        {
            // Creates the loading UI from Resources so Ui_Loading is present, then clears its
            // static InputLocked flag.
            Object.Instantiate(Resources.Load<GameObject>("ui/ui_loading"));
            Ui_Loading.InputLocked = false; // the start's fade-in is over
            var cam = MainCamera();
            cam.SetActive(false);
            Component light = cam.AddComponent<LightDark>(), follow = cam.AddComponent<Game_CamMgr>();
            // One light configuration with the id "dungeon"; the keys are the component's
            // serialized field names.
            JsonFields.Apply(light, JObject.Parse(@"{ ""_lightCfgs"": [ { ""_id"": ""dungeon"", ""_darkness"": 96, ""_amb"": [0.7, 0.7, 0.8, 1], ""_ambPower"": 1 } ] }"), cam);
            // One camera state tagged "normal". CameraTests switch to this tag and to an unknown
            // one.
            JsonFields.Apply(follow, JObject.Parse(@"{ ""_defCamState"": [ { ""_tag"": ""normal"", ""_chaseOffset"": [0, 0, -10], ""_chaseFactorTo"": 5 } ] }"), cam);
            Placeholders.FillSerialized(light, cam.transform, 0);
            Placeholders.FillSerialized(follow, cam.transform, 0);
            cam.SetActive(true);
            return (Game_CamMgr)follow;
        }

        /// <summary>
        /// Builds a room and returns GameFlow.CameraBounds as that room. If neither monsterDrops
        /// nor groundGold is given, the quest's own drop list is used. Otherwise a six-field tuple
        /// is built with monsterDrops first and groundGold fourth. For example, roomId "cave" with
        /// groundGold "5 5%100" passes ("", "", "", "5 5%100", "", ""). Half a second then runs so
        /// the room and its units can settle.
        /// </summary>
        protected static Game_Room NewRoom(string monsters = "mon_goblin", string monsterDrops = null, string endCheck = "kill", string roomId = "newGame", string groundGold = "")
        {
            SceneCamera();
            // The reset comes first; the hero and quest set on the next lines are what EnterRoom
            // then sees.
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard("hero_knight", 0); // 30 hp and a slash skill
            // The quest is always "newGame", whatever roomId is given.
            Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt("newGame");
            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);
            // The monsters string fills only the first of the six monster fields.
            GameFlow.EnterRoom(roomId, (monsters, "", "", "", "", ""), monsterDrops == null && groundGold == "" ? quest.GetDropList() : (monsterDrops ?? "", "", "", groundGold, "", ""), endCheck, false, null);
            Engine.RunSeconds(0.5f);
            return GameFlow.CameraBounds;
        }
    }

    public class RoomTests : BattleTest
    {
        [Fact]
        public void Room_BuildsGridsAndMonsters_AnswersQueries_EndTearsDown()
        {
            var room = NewRoom();
            // The default room is 5 × 3 cells. Cell (2, 1) is its centre, and a point offset (30,
            // -30) from that cell's transform still resolves to the same cell.
            Assert.Equal((5, 3), room.GetRoomSize());
            Game_RoomGrid cell = room.GetGrid(2, 1);
            Assert.Same(cell, room.GetGridAt(cell.rGridTrans.position + new Vector3(30, -30)));
            // A point at x = 1000 lies outside every cell, so the lookup yields null.
            Assert.Null(room.GetGridAt(new Vector3(1000, 0)));
            Assert.Equal(new[] { "kill" }, room.get_EndCheckData());
            Assert.Equal(0, room.RemainingWaveCount());
            // The default "mon_goblin" entry places two goblins.
            Assert.Equal(2, Game_XObj.OtherTeamObjs.Count(o => o != null && o.ObjData._id == "mon_goblin"));

            // Unity's Destroy takes effect at the end of the frame, so the room's "newGame" object
            // and its units are gone only after the extra frame.
            room.end();
            Engine.RunFrames(1);
            Assert.Null(GameObject.Find("newGame"));
            Assert.Empty(Game_XObj.OtherTeamObjs);
            // The message lists every logged error if the assert fails.
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        /// <summary>
        /// Split on '?', the monster string gives six fields: "mon_goblin", "1", "", "gold", "",
        /// "2000"; field 5 is the 2000.
        /// </summary>
        [Fact]
        public void Monster_TooLargeToPlace_IsSkipped_RoomStillBuilds()
        {
            // Field 5 widens its placement check; with no end check the room doesn't end as won
            // for want of monsters before the checks below.
            NewRoom(monsters: "mon_goblin?1??gold??2000", endCheck: "");
            Assert.NotNull(GameFlow.Context); // the player's unit comes after the monsters
            // No goblin is placed, yet the room builds without errors.
            Assert.DoesNotContain(Game_XObj.OtherTeamObjs, o => o != null && o.ObjData._id == "mon_goblin");
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void CaveRoom_LaysItsUndergroundWeatherAndGold_EndRemovesThem()
        {
            // groundGold alone selects the custom drop tuple, so the gold marker sits in the
            // fourth field.
            Game_Room room = NewRoom(roomId: "cave", groundGold: "5 5%100");
            GameObject rain = GameObject.Find("rain"), deep = GameObject.Find("cave_deep(Clone)");
            (Vector3 bl, Vector3 tr) = room.GetRoomBounds();
            // The rain object is centred halfway between the room's bottom-left and top-right
            // corners.
            Assert.Equal(Vector3.Lerp(bl, tr, 0.5f), rain.transform.position);
            Assert.Equal(new Vector2(400f + 1920f, 240f + 1080f), rain.GetComponentInChildren<SpriteRenderer>().size);
            // The deep layer's sprite differs from the rain's only in the second term of each
            // size.
            Assert.Equal(new Vector2(400f + 2880f, 240f + 2880f), deep.GetComponentInChildren<SpriteRenderer>().size);
            Game_Drop gold = Object.FindObjectOfType<Game_Drop>(); // the gold marker's pile
            // The single Game_Drop found is the gold pile, and it lies on cell (2, 2).
            Assert.Same(room.GetGrid(2, 2), room.GetGridAt(gold.transform.position));

            // end() also removes the weather objects and the gold pile, after one frame.
            room.end();
            Engine.RunFrames(1);
            Assert.Null(GameObject.Find("rain"));
            Assert.Null(GameObject.Find("cave_deep(Clone)"));
            Assert.Null(Object.FindObjectOfType<Game_Drop>());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    public class RoomGridTests : BattleTest
    {
        /// <summary>
        /// Reads the sprite name of the first tk2dSprite under the cell's transform; that name
        /// encodes which neighbours are floor.
        /// </summary>
        static string Tile(Game_RoomGrid cell) => cell.rGridTrans.GetComponentInChildren<tk2dSprite>().CurrentSprite.name;

        [Fact]
        public void Cells_PickTileFromNeighbourMask_AbyssAndWallsBlockPassing()
        {
            var room = NewRoom();
            Assert.Equal("floor_1100_0", Tile(room.GetGrid(0, 0))); // floor above and to the right
            Assert.Equal("floor_0", Tile(room.GetGrid(2, 1)));      // floor all round
            // A plain floor cell allows passing when no extra type is named.
            Assert.True(room.GetGrid(2, 1).IsTypeAllowed());

            Game_RoomGrid cell = room.GetGrid(4, 2);
            // Cell (4, 2) is the room's top-right corner. As abyss it refuses passing unless
            // "abyss" is allowed, and its collider sits on the abyss layer.
            cell.RebuildGrid("abyss");
            Assert.False(cell.IsTypeAllowed());
            Assert.True(cell.IsTypeAllowed("abyss"));
            Assert.Equal(LayerUtil.ToLayerIndex(LayerKind.abyss), cell.rGridTrans.GetComponent<BoxCollider2D>().gameObject.layer);

            // A wall overlay blocks passing unless walls are allowed, and its neighbours stand by a wall.
            cell = room.GetGrid(2, 1);
            // SetMisc adds an "anywall_stone" child whose sprite name also follows the neighbour
            // pattern.
            cell.SetMisc("wall");
            Assert.False(cell.IsTypeAllowed());
            Assert.True(cell.IsTypeAllowed("", "wall"));
            Assert.Equal("wall_11_0", cell.rGridTrans.Find("anywall_stone").GetComponent<tk2dSprite>().CurrentSprite.name);
            // Only the direct neighbour (1, 1) reports standing by the wall; (0, 1) is two cells
            // away.
            Assert.True(room.GetGrid(1, 1).bWall());
            Assert.False(room.GetGrid(0, 1).bWall());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Cell_RebuiltFromAbyssToFloor_LosesItsCollider_UnknownTypeBuildsNothing()
        {
            Game_RoomGrid cell = NewRoom().GetGrid(4, 2);
            cell.RebuildGrid("abyss");
            cell.RebuildGrid("floor");
            // Removing the collider goes through Destroy, so the check waits one frame.
            Engine.RunFrames(1);
            Assert.Null(cell.rGridTrans.GetComponent<BoxCollider2D>());

            // An unknown ground type leaves rGrid null and logs no error.
            cell.RebuildGrid("no_such_ground");
            Assert.Null(cell.rGrid);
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
            // A guard starts with 20 hp and 8 parry.
            Assert.Equal((20, 8), (guard.getHpVal(), guard.getParryVal()));

            // Worked numbers: slash (6) is blocked by parry 8 and costs one parry, giving 20/7.
            // heavySlash (12) then beats parry 7 and leaves 15 hp and 5 parry.
            CombatUtil.hit(guard, CardDraw.CreateCard("slash", 0), from, Vector3.right);      // atk 6 under parry 8: blocked
            Assert.Equal((20, 7), (guard.getHpVal(), guard.getParryVal()));
            CombatUtil.hit(guard, CardDraw.CreateCard("heavySlash", 0), from, Vector3.right); // atk 12 over parry 7
            Assert.Equal((15, 5), (guard.getHpVal(), guard.getParryVal()));

            UnityExtensions.SetModValue(guard.ExtraData, ModType.Hp, 1f);
            CombatUtil.hit(guard, CardDraw.CreateCard("heavySlash", 0), from, Vector3.right);
            Assert.False(guard.IsAlive());
            // A second passes before the dead guard leaves OtherTeamObjs.
            Engine.RunSeconds(1f);
            Assert.DoesNotContain(guard, Game_XObj.OtherTeamObjs);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Unit_HitWithForce_IsKnockedBackAndLands()
        {
            NewRoom("mon_guard");
            // Takes the leftmost guard and shoves it to the right from its own position.
            Game_XObj guard = Game_XObj.OtherTeamObjs.OrderBy(o => o.transform.position.x).First();
            float x = guard.transform.position.x;
            CombatUtil.hit(guard, CardDraw.CreateCard("shove", 0), guard.transform.position, Vector3.right);
            Assert.False(guard.IsIdle());
            Engine.RunSeconds(2f);
            Assert.True(guard.IsIdle());
            // After landing, the guard must be idle again and more than 20 units right of where it
            // started.
            Assert.True(guard.transform.position.x > x + 20f);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Buff_AddsArmour_LosesTimeOnHits_ExpiresAtTurnEnd()
        {
            NewRoom("mon_guard");
            Game_XObj guard = Game_XObj.OtherTeamObjs.First();
            // Armour reads 5 while the buff lasts; its fourth argument, 2, matches the two hits
            // that use it up below.
            guard.addBuff("stoneSkin", 1, 0, 2, 1f);
            Assert.Equal(5f, CardDraw.CalcStat(guard, ModType.armor, 0f));

            // Two hits of 12 under parry 8 (then 7) and armour 5: blocked; each takes a turn off the buff.
            for (int i = 0; i < 2; i++)
                CombatUtil.hit(guard, CardDraw.CreateCard("heavySlash", 0), GameFlow.Context.transform.position, Vector3.right);
            // The hp stays at 20 while parry falls 8 → 7 → 6, one point per blocked hit.
            Assert.Equal((20, 6), (guard.getHpVal(), guard.getParryVal()));
            Assert.Equal(0f, CardDraw.CalcStat(guard, ModType.armor, 0f));

            // A one-turn buff is added, and FinishTurn plus 3 s moves the turn count to 2, by
            // which point the armour is 0 again.
            guard.addBuff("stoneSkin", 1, 0, 1, 1f);
            GameFlow.FinishTurn();
            Engine.RunSeconds(3f);
            Assert.Equal(2, GameFlow.PoolRecycler.TurnCount);
            Assert.Equal(0f, CardDraw.CalcStat(guard, ModType.armor, 0f));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void MonsterAi_TakesOneCommandPerTurn_SlashesThePlayer_SkillCoolsDownInTurns()
        {
            NewRoom("mon_guard");
            Game_XObj player = GameFlow.Context;
            // Wakes each guard's AI.
            foreach (Game_XObj guard in Game_XObj.OtherTeamObjs) guard.aiAwake(false);
            var hp = new List<int>();
            // Each loop ends a turn and gives the monsters 3 s. The trace is: turn 1, parry (30);
            // turn 2, both guards slash for 3 each (24); turn 3, the skill is cooling (24); turn
            // 4, the sequence wraps to parry (24); turn 5, slash again (18).
            for (int turn = 0; turn < 5; turn++)
            {
                GameFlow.FinishTurn();
                Engine.RunSeconds(3f);
                hp.Add(player.getHpVal());
            }
            // "parry,atk,atk", slash atk 3 with cd 2, two guards: the third command finds the
            // skill cooling, the fifth (atk again) finds it ready.
            Assert.Equal(new[] { 30, 24, 24, 24, 18 }, hp);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Hover_ShowsTheUnitsInfo_WhileChoosing_LeavingHidesIt()
        {
            NewRoom();
            Game_XObj goblin = Game_XObj.OtherTeamObjs.First();
            // The pointer event only needs the current EventSystem; its position is not used here.
            var pointer = new PointerEventData(EventSystem.current);
            goblin.OnPointerEnter(pointer);
            // The info panel is the object the shared runner caches for the active UI's _objInfo
            // prefab.
            GameObject info = SharedRunner.GetCached(Cfg_BasePfb.Inst.ActiveUi._objInfo.loaded);
            Assert.True(info.activeSelf);
            Assert.Contains(goblin.ObjData.rName, info.transform.Find("_frame/_objName").GetComponent<UnityEngine.UI.Text>().text);
            // The hp line shows exactly the unit's hp, while the name line only has to contain the
            // unit's name.
            Assert.Equal(goblin.getHpVal().ToString(), info.transform.Find("_frame/_objHp").GetComponent<UnityEngine.UI.Text>().text);
            goblin.OnPointerExit(pointer);
            Assert.False(info.activeSelf);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    public class SkillTests : BattleTest
    {
        // Two monsters of a kind each act once on the first monsters' turn: projectiles (3 each),
        // a lob at the player (3 each), a summon of one goblin each, a charge through the player.
        [Theory]
        [InlineData("mon_archer", 24, 2)]
        [InlineData("mon_thrower", 24, 2)]
        [InlineData("mon_caller", 30, 4)]
        [InlineData("mon_rusher", 22, 2)]
        [InlineData("mon_wild", 24, 2)] // AI "rand 100": a ready skill at random, always
        [InlineData("mon_swordsman", 2, 2)] // three sweeps each, 8, 4, 2: repeated hits on one target halve
        public void MonsterSkill_DoesItsWorkOnTheMonstersTurn(string monster, int playerHp, int monsters)
        {
            // For the swordsman, two guards each deal 8 + 4 + 2 = 14, so the player falls from 30
            // to 2. For the caller, each summons one goblin, making four units with no damage. For
            // the archer, thrower and wild monster, 2 × 3 = 6 is lost, leaving 24.
            NewRoom(monster);
            foreach (Game_XObj mon in Game_XObj.OtherTeamObjs) mon.aiAwake(false);
            GameFlow.FinishTurn();
            Engine.RunSeconds(4f);
            // A turn count of 2 shows that one FinishTurn advanced exactly one turn within the 4
            // s.
            Assert.Equal(2, GameFlow.PoolRecycler.TurnCount);
            Assert.Equal(playerHp, GameFlow.Context.getHpVal());
            Assert.Equal(monsters, Game_XObj.OtherTeamObjs.Count);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void TriggeredSkill_FiresOnTheMessage_OnlyForTheUnitItNames()
        {
            NewRoom("mon_thorn");
            // Only the leftmost thorn is hit, and the player loses 2 from the one riposte.
            Game_XObj thorn = Game_XObj.OtherTeamObjs.OrderBy(o => o.transform.position.x).First();
            CombatUtil.hit(thorn, CardDraw.CreateCard("slash", 0), GameFlow.Context.transform.position, Vector3.right);
            Engine.RunSeconds(1f);
            Assert.Equal(14, thorn.getHpVal());
            Assert.Equal(28, GameFlow.Context.getHpVal()); // one riposte of 2: the other thorn was not hit
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void BuffSkill_HardensTheCasterOnItsTurn()
        {
            NewRoom("mon_priest");
            foreach (Game_XObj mon in Game_XObj.OtherTeamObjs) mon.aiAwake(false);
            GameFlow.FinishTurn();
            Engine.RunSeconds(3f);
            // Every monster, not just one, must show armour 5 after its turn.
            Assert.All(Game_XObj.OtherTeamObjs, mon => Assert.Equal(5f, CardDraw.CalcStat(mon, ModType.armor, 0f)));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // A buff entry with an empty second field (two spaces in a row) takes its empty-id branch.
        [Fact]
        public void SkillBuffs_AnEntryWithAnEmptySecondField_ReadiesTheTarget()
        {
            NewRoom();
            Game_XObj goblin = Game_XObj.OtherTeamObjs.First();
            // Split on spaces, "none,poison  1" yields "none,poison", "", "1", so the second field
            // is empty.
            var inst = new Game_XSkill_Inst(GameFlow.Context, new Json_XObjSkill { id = "test", castType = "cast", data = new[] { "type=slash" }, buffs = new[] { "none,poison  1" } }, 0);
            inst.ApplyBuffs5(null, GameFlow.Context, goblin, 1f, 0);
            Assert.True(goblin.HintReady);
        }

        // A wall blocks the straight way; a ledge above turns the upper side's move down to a
        // clear sightline, the lower side ends blocked. Each side's move starts at the unit, so the
        // upper side wins whichever side is tried first.
        [Fact]
        public void MoveDirection_TriesEachSideFromTheUnit()
        {
            // Local helper that makes a named object on a layer at (x, y) with a box collider of
            // size w × h.
            GameObject Box(string name, int layer, float x, float y, float w, float h)
            {
                var go = new GameObject(name) { layer = layer };
                go.transform.position = new Vector3(x, y, 0);
                go.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
                return go;
            }
            // Layout: self at the origin, target at x = 100, a wall at x = 50 spanning y -10 to
            // 10, and a thin ledge at y = 50 reaching from x = 0 to x = 100.
            var self = new GameObject("self") { layer = (int)LayerKind.Team }.AddComponent<Game_XObj>();
            var target = Box("target", (int)LayerKind.team_1, 100, 0, 10, 10).AddComponent<Game_XObj>();
            Box("wall", (int)LayerKind.scene, 50, 0, 10, 20);
            Box("ledge", (int)LayerKind.scene, 50, 50, 100, 4);
            // Four random seeds vary which side is tried first; each seed must still pick the
            // upper side.
            for (int seed = 0; seed < 4; seed++)
            {
                Random.InitState(seed);
                Vector3 dir = CardDraw.FindMoveDirection(self, target, 100f, 1f, false, true, 8);
                Assert.True(dir.y > 0.5f, dir.ToString());
            }
        }
    }

    public class CardSkillTests : BattleTest
    {
        // Charge slides through, flash-kill dashes to the wall, sky-fall lands on the spot, the lob
        // flies from where the player stands (the jump lands only on a free cell: PlayedCardsTests).
        [Theory]
        [InlineData("charge", true, true)]
        [InlineData("flashKill", true, true)]
        [InlineData("skyFall", true, true)]
        [InlineData("lob", true, false)]
        public void Card_PlayedAtTheNearestGoblin_StrikesAndMovesThePlayer(string id, bool kills, bool moves)
        {
            NewRoom();
            Game_XObj goblin = Game_XObj.OtherTeamObjs.OrderBy(o => o.transform.position.x).First();
            Save_Card card = CardDraw.CreateCard(id, 0);
            GameFlow.PoolRecycler.Hands.Add(card);
            Vector3 at = goblin.transform.position, from = GameFlow.Context.transform.position;
            Assert.Null(card.canCast(at));
            // The card is put into the hand before it is cast.
            GameFlow.CastSkillCard(card, at);
            Engine.RunSeconds(4f);

            Assert.Equal(kills, goblin == null || !goblin.IsAlive());
            // A card "moves" the player if the player ends more than 80 units right of the start.
            Assert.Equal(moves, GameFlow.Context.transform.position.x > from.x + 80f);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ChargeCard_SlidesToTheWall_BouncesBack()
        {
            Game_Room room = NewRoom();
            Transform player = GameFlow.Context.transform;
            Save_Card card = CardDraw.CreateCard("charge", 0);
            GameFlow.PoolRecycler.Hands.Add(card);
            // The card is aimed 100 units straight up from the player.
            GameFlow.CastSkillCard(card, player.position + new Vector3(0, 100f)); // up, at the room's top wall
            float top = player.position.y;
            // The highest y is tracked over 200 frames. The player must get within 80 units of the
            // top bound and then end at least 20 below that peak.
            for (int i = 0; i < 200; i++) { Engine.RunFrames(1); top = Mathf.Max(top, player.position.y); }
            Assert.True(top > room.GetRoomBounds().TR.y - 80f);
            Assert.True(player.position.y < top - 20f);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void CardTrigger_InTheDeck_GivesManaOnEachKill()
        {
            NewRoom();
            // The card goes into the collection, not the hand; its trigger still fires on kills.
            GameState.CardCollection.Add(CardDraw.CreateCard("bloodlust", 0)); // "objKill mana 2"
            int mana = GameFlow.PoolRecycler.ItemCount;
            // Iterates over a copy, since kills can take units out of OtherTeamObjs.
            foreach (Game_XObj goblin in Game_XObj.OtherTeamObjs.ToList())
                CombatUtil.hit(goblin, CardDraw.CreateCard("slash", 0), GameFlow.Context.transform.position, Vector3.right);
            // ItemCount serves as the mana total here: two goblins each die to one slash, giving 2
            // × 2 = 4 mana.
            Assert.Equal(mana + 4, GameFlow.PoolRecycler.ItemCount);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void AimedCard_GivesTheReasonItCantBePlayed_PlaysOnAWoundedEnemy()
        {
            NewRoom("mon_guard");
            Game_XObj guard = Game_XObj.OtherTeamObjs.OrderBy(o => o.transform.position.x).First();
            Save_Card card = CardDraw.CreateCard("finisher", 0);

            // Aiming 80 units above the guard finds no unit at all.
            Assert.Equal("noObj", card.canCast(guard.transform.position + new Vector3(0, 80)));
            Assert.Equal("cmdFalse", card.canCast(guard.transform.position)); // 20 of 20 hp
            UnityExtensions.SetModValue(guard.ExtraData, ModType.Hp, 10f);
            // Once the guard is at 10 hp, the card can be played.
            Assert.Null(card.canCast(guard.transform.position));

            GameFlow.PoolRecycler.Hands.Add(card);
            GameFlow.CastSkillCard(card, guard.transform.position);
            Engine.RunSeconds(1f);
            // The cast leaves hp at 10 and costs one parry.
            Assert.Equal((10, 7), (guard.getHpVal(), guard.getParryVal())); // atk 6 under parry 8: blocked
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    public class DropTests : BattleTest
    {
        [Fact]
        public void KilledMonster_ThrowsItsDrop_PickedUpIntoThePackWithAFloatingText()
        {
            NewRoom("mon_goblin", "gold 3 3%100");
            Game_XObj goblin = Game_XObj.OtherTeamObjs.First();
            CombatUtil.hit(goblin, CardDraw.CreateCard("slash", 0), GameFlow.Context.transform.position, Vector3.right);
            // One frame lets the drop spawn before its start point is read.
            Engine.RunFrames(1);
            Game_Drop drop = Object.FindObjectOfType<Game_Drop>();
            Vector3 from = drop.transform.position;
            Engine.RunSeconds(0.3f);
            Assert.NotEqual(from, drop.transform.position); // in flight
            // The gold is not in the pack while it is still flying.
            Assert.Equal(0, GameState.GetPackCount("gold"));

            Engine.RunSeconds(2f); // the throw (up to 1.2 s), then the pull to the player (0.8 s)
            Assert.Null(Object.FindObjectOfType<Game_Drop>());
            // A floating text ending in " +3" confirms the pickup.
            Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.text.EndsWith(" +3"));
            Assert.Equal(3, GameState.GetPackCount("gold"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }

    public class CameraTests : BattleTest
    {
        [Fact]
        public void CameraState_ChangesByTag_OverItsTime_UnknownTagIgnored()
        {
            NewRoom();
            Game_CamMgr cam = Game_CamMgr.Ins;
            int ended = 0;
            // The unknown tag "nope" never calls the end callback, even after a full second.
            cam.changeCamState("nope", 0.5f, false, () => ended++);
            Engine.RunSeconds(1f);
            Assert.Equal(0, ended);
            cam.changeCamState("normal", 0.5f, false, () => ended++);
            Engine.RunSeconds(0.3f);
            Assert.Equal(0, ended);
            Engine.RunSeconds(0.5f);
            Assert.Equal(1, ended);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Camera_ChasesItsTarget_Shakes_PansByKeysAndDragWithinTheRoom_Zooms()
        {
            Game_Room room = NewRoom();
            Game_CamMgr cam = Game_CamMgr.Ins;
            Vector3 player = GameFlow.Context.transform.position;
            cam.NowLookAtObj = GameFlow.Context.transform;
            Engine.RunSeconds(3f);
            // After 3 s the camera rests within one unit of the player in x and y.
            Assert.True(Vector2.Distance(cam.transform.position, player) < 1f);
            Assert.Equal(-100f, cam.transform.position.z);

            // The shake moves the camera more than a unit away, and the chase brings it back
            // within two seconds.
            cam.hitShake(0.5f, 20f);
            Engine.RunSeconds(0.1f);
            Assert.True(Vector2.Distance(cam.transform.position, player) > 1f);
            Engine.RunSeconds(2f);
            Assert.True(Vector2.Distance(cam.transform.position, player) < 1f);

            Input.PressKey(KeyCode.A); // held left: the chase stops, the view slides to the room's edge
            Engine.RunSeconds(5f);
            Input.ReleaseKey(KeyCode.A);
            Engine.RunFrames(1);
            Assert.Null(cam.NowLookAtObj);
            // After panning left, the camera's x must match the room's left bound to three
            // decimals.
            Assert.Equal(room.GetRoomBounds().BL.x, cam.transform.position.x, 3);

            // A drag moves the view against the pointer, held within the room.
            cam.ui_onDragStart(new PointerEventData(EventSystem.current) { position = Vector2.zero });
            // Dragging the pointer 5000 units left moves the view right, where it is held at the
            // room's right bound.
            cam.ui_onDrag(new PointerEventData(EventSystem.current) { position = new Vector2(-5000f, 0f) });
            Assert.Equal(room.GetRoomBounds().TR.x, cam.transform.position.x, 3);

            // The orthographic size follows ZoomLevel directly.
            cam.ZoomLevel = 2f;
            Assert.Equal(810f, cam.Camera.orthographicSize);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // With nothing to chase, each frame replaces the shake offset rather than adding it on.
        [Fact]
        public void Camera_AShakeWithNothingToChaseEndsWhereItBegan()
        {
            NewRoom();
            Game_CamMgr cam = Game_CamMgr.Ins;
            // With nothing to chase, the shake is measured against the resting position after one
            // frame.
            cam.NowLookAtObj = null;
            Engine.RunFrames(1);
            Vector3 start = cam.transform.position;
            cam.hitShake(0.5f, 20f);
            Engine.RunSeconds(0.1f);
            Assert.True(Vector2.Distance(cam.transform.position, start) > 1f);
            Engine.RunSeconds(1f);
            // The camera must return to within 0.01 of where it started, which shows the offsets
            // do not build up.
            Assert.True(Vector2.Distance(cam.transform.position, start) < 0.01f, cam.transform.position.ToString());
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}
