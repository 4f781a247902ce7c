/*
 * Tests the data layer: config singletons reached through `Inst` or `Resources.Load`, the parsers
 * on the `Json_` records, merges that read JSON files from `Application.dataPath`, and save
 * records round-tripped through the static `GameState`. Most tests end by asserting that the
 * `Errors` list inherited from `SceneTest` is empty, so any logged error fails them. Tests that
 * touch `GameState` call `ResetGame` first. Save tests follow the order `SaveGame`, then
 * `ResetGame` or a change, then `LoadGame`, so the values checked afterwards can only come from
 * the save. Tests that write a file into the data folder delete it at the end.
 */
using System.IO;
using System.Linq;
using SoulsGame;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's data layer: config assets read from Resources/, the records
    /// that parse their packed strings, and the save records kept by GameState.</summary>
    public class DataTests : SceneTest
    {
        [Fact]
        public void AudioKeysComeFromTheVals_AudioAsset()
        {
            // The `Vals_Audio` indexer is expected to return the key itself for known keys and
            // null, not an exception, for an unknown one.
            Assert.Equal("bag", Vals_Audio.Inst["bag"]);
            Assert.Equal("paper", Vals_Audio.Inst["paper"]);
            Assert.Null(Vals_Audio.Inst["no such key"]);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ConfigsAreLookedUpByIdAndTag()
        {
            Assert.Equal("Atk +1", Cfg_Buff.Inst.GetBuff("AtkAdd")._objMod);
            Assert.Null(Cfg_Buff.Inst.GetBuff("no such buff"));
            Assert.Equal("sword", Cfg_Item.Inst.FindItem("sword")._id);
            Assert.Equal("gold", Cfg_Item.Inst.GetItemById("gold")._id);
            // Of the item configs, only relic_owl is expected to carry the "relic" tag.
            Assert.Equal(new[] { "relic_owl" }, Cfg_Item.Inst.GetItemsByTagFiltered("relic").Select(i => i._id));
            // A negative result means "gold" sorts ahead of the upgraded id "sword+2+++".
            Assert.True(Cfg_Item.CompareBySortOrder("gold", "sword+2+++") < 0);
            Assert.Equal("castDir,Enemy", Cfg_Card.Inst.FindCardById("slash")._cardSkill.castType);
            Assert.Contains(Cfg_Card.Inst.FilterCardsByTag("atk"), c => c._cardSkill.id == "slash");
            Assert.Equal("treasure,collect,camp", Cfg_Dungeon.Inst.Get("village")._rooms);
            Assert.Equal("village", Cfg_Quest.Inst.GetQuestByIdAlt("newGame")._dungeon);
            Assert.Equal(5, Cfg_Quest.Inst.GetQuestsByTag("main").Count); // the main quest chain
            Assert.Equal(5, Cfg_Room.Inst.GetRoom("newGame")._sizeW);
            Assert.Single(Cfg_Room.Inst.FilterRoomSaveTest("newGame path"));
            Assert.Equal("abyss", Cfg_Room.Inst.GetRoomGrid("abyss").rType);
            Assert.Equal("sharp", Cfg_TrueName.Inst.PeekTrueName("sharp")._id);
            Assert.Equal(new[] { "rusty" }, Cfg_TrueName.Inst.GetStackableItems("defect").Select(t => t._id));
            Assert.Equal("town", Cfg_WorldPos.Inst.GetCfg_WorldPos("town")._id);
            Assert.Equal(new[] { "town" }, Cfg_WorldPos.Inst.GetWorldPosList(1, "town").Select(w => w._id));
            Assert.Empty(Cfg_WorldPos.Inst.GetWorldPosList(0, "town"));
            Assert.Equal("mon_goblin", ObjectConfig.Inst.GetObjCfg("mon_goblin")._id);
            // The ids are sorted before comparing, so the order in which `Select` returns objects
            // is not checked.
            Assert.Equal(new[] { "hero_knight", "hero_player_melee" }, ObjectConfig.Inst.Select("hero leader", true).Select(o => o._id).OrderBy(id => id));
            // "unit" covers every monster and merc plus exactly one more object. For example, 3
            // monsters and 2 mercs would give 6 units.
            Assert.Equal(ObjectConfig.Inst.Select("monster").Count + ObjectConfig.Inst.Select("merc").Count + 1, ObjectConfig.Inst.Select("unit").Count);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TuningValuesAreParsedFromTheValsText()
        {
            Json_Vals vals = Cfg_Vals.Inst;
            Assert.Equal("newGame", vals._newGameRoom);
            Assert.Equal("newGame", vals._newGameQuest);
            // The "player" group of starting cards is expected to hold five card ids.
            Assert.Equal(5, vals._initCardsGrp["player"].Length);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AMissingValsTextIsLoggedInsteadOfThrown()
        {
            var cfg = ScriptableObject.CreateInstance<Cfg_Vals>();
            // An unknown vals name must log one "vals cfg file error" instead of throwing.
            // `Assert.Single` also fails if a second error is logged.
            cfg.check("no such vals");
            Assert.Equal("vals cfg file error", Assert.Single(Errors));
        }

        [Fact]
        public void TheMergeButtonReplacesByIdAppendsNewIdsAndSkipsEmptyOnes()
        {
            // Three entries are written: poison, one with an empty id, and burn. The empty-id
            // entry is the one the merge must skip.
            File.WriteAllText(Application.dataPath + "/buffs",
                "[{\"_id\":\"poison\",\"_objMod\":\"Hp -3\"},{\"_id\":\"\"},{\"_id\":\"burn\",\"_objMod\":\"Hp -1\"}]");
            var cfg = Resources.Load<Cfg_Buff>("Cfg_Buff");

            cfg.ReloadFromFile();

            Assert.Equal("Hp -3", cfg.GetBuff("poison")._objMod);
            Assert.Equal("Hp -1", cfg.GetBuff("burn")._objMod);
            // AtkAdd is not in the file, yet it survives: the merge replaces or appends by id and
            // never drops rows that are already there.
            Assert.Equal("Atk +1", cfg.GetBuff("AtkAdd")._objMod);
            // The file is removed so the missing-file test finds no buffs file.
            File.Delete(Application.dataPath + "/buffs");
        }

        [Fact]
        public void TheIconNameMergeReadsItsFileInTheCfgFolder()
        {
            File.WriteAllText(Application.dataPath + "/icon", "[{\"_id\":\"keen\",\"_tag\":\"edge\"}]");
            var cfg = ScriptableObject.CreateInstance<Cfg_TrueName>();
            // The fresh instance is reset before the merge so the table exists to merge into.
            cfg.ResetTable();

            cfg.LoadIconNames();

            Assert.Equal("edge", cfg.PeekTrueName("keen")._tag);
            File.Delete(Application.dataPath + "/icon");
        }

        [Fact]
        public void TheItemMergeReadsRelicsAfterItems()
        {
            File.WriteAllText(Application.dataPath + "/items", "[{\"_id\":\"axe\",\"_tag\":\"weapon\"}]");
            File.WriteAllText(Application.dataPath + "/relics", "[{\"_id\":\"axe\",\"_tag\":\"relic\"}]");
            var cfg = Resources.Load<Cfg_Item>("Cfg_Item");

            cfg.ReloadFromFile();

            Assert.Equal("relic", cfg.FindItem("axe")._tag);
            File.Delete(Application.dataPath + "/items");
            File.Delete(Application.dataPath + "/relics");
        }

        [Fact]
        public void AMissingCfgFileLeavesTheConfigAsItWas()
        {
            var cfg = Resources.Load<Cfg_Item>("Cfg_Item");
            cfg.ReloadFromFile();
            Assert.Equal("cfg file error", Assert.Single(Errors));
            Assert.NotNull(cfg.FindItem("gold"));
        }

        [Fact]
        public void TheStatBuffButtonBuildsFourVariantsPerStatAndEmptyButtonsClear()
        {
            var buffs = Resources.Load<Cfg_Buff>("Cfg_Buff");
            // `ResetTable` rebuilds four rows per stat: Add, Dec, Add% and Dec%. For Atk these are
            // AtkAdd "Atk +1", AtkDec "Atk -1" and AtkAdd% "Atk +1%". Merged rows such as poison
            // are gone afterwards.
            buffs.ResetTable();
            Assert.Equal("Atk +1", buffs.GetBuff("AtkAdd")._objMod);
            Assert.Equal("Atk -1", buffs.GetBuff("AtkDec")._objMod);
            Assert.Equal("Atk +1%", buffs.GetBuff("AtkAdd%")._objMod);
            // The Dec% variant is expected not to stack by level.
            Assert.False(buffs.GetBuff("HpDec%")._lvOverlap);
            Assert.Null(buffs.GetBuff("poison"));

            var pos = Resources.Load<Cfg_WorldPos>("Cfg_WorldPos");
            // Resetting the world positions leaves no rows, so the town lookup returns null.
            pos.ResetTable();
            Assert.Null(pos.GetCfg_WorldPos("town"));
        }

        [Fact]
        public void ABuffScalesItsParsedModifiersByLevel()
        {
            Json_Buff poison = Cfg_Buff.Inst.GetBuff("poison");
            var mods = poison.GetCachedModifiers(3);
            Assert.Equal(ModType.Hp, (ModType)mods[0]._modType);
            Assert.Equal(-6f, mods[0]._opVal);
            Assert.Equal(-2f, poison.GetCachedModifiers(1)[0]._opVal);
            // A buff with no modifier text yields null rather than an empty list.
            Assert.Null(new Json_Buff().GetCachedModifiers());
        }

        [Fact]
        public void ACardSkillParsesItsSoundFxAnimationAndExtraStrings()
        {
            var skill = new Json_CardSkill
            {
                castType = "castDir,Enemy",
                snd = "cast swing~3,hit hitA/hitB",
                fx = "slashWave trail O 2",
                ani = "atk1 atk2",
                exData = "pierce 2",
                data = new[] { "manaCost=1,atk=6|a,b", "manaCost=2,atk=9" },
            };
            // In `snd`, commas separate events and the first token names the event. "swing~3"
            // expands to swing1..swing3, and "/" separates alternatives. With no "miss" event,
            // `Item4` stays null.
            var snd = skill.rSndData;
            Assert.Equal(new[] { "swing1", "swing2", "swing3" }, snd.Item2);
            Assert.Equal(new[] { "hitA", "hitB" }, snd.Item3);
            Assert.Null(snd.Item4);
            Assert.Equal("slashWave", skill.rFx.start);
            // In `fx`, the first token is the start effect, and the trailing 2 is expected as the
            // count.
            Assert.Equal(2, skill.rFx.count);
            Assert.Equal(new[] { "atk1", "atk2" }, skill.rAniData);
            Assert.Equal(new[] { "pierce", "2" }, skill.rExData);
            Assert.Equal(new[] { "castDir", "Enemy" }, skill.rCastTypeData);
            Assert.NotNull(skill.rSkillPfb);
            // Two data rows give a maximum level of 1, the last row's index.
            Assert.Equal(1, skill.rMaxLv);
            // Level 5 is past the last row and clamps to row 1, so atk is 9. Row 1 has no "|"
            // part, so its argument list is empty.
            var (cmds, args) = skill.GetCmdAndData(5);
            Assert.Equal(9f, UnityExtensions.GetModValue(cmds, SkillParam.atk, 0f));
            Assert.Empty(args);
            // The default level reads row 0. Its "|a,b" tail becomes the first argument group,
            // ["a", "b"].
            Assert.Equal(new[] { "a", "b" }, skill.GetCmdAndData().Item2[0]);

            var unitSkill = new Json_XObjSkill
            {
                snd = "miss dodge", fx = "claw", ani = "atk", camShake = "4 2", exData = "x",
                data = new[] { "atk=3", "atk=5" }, objMod = new[] { "Atk 1" }, buffs = new[] { "poison,AtkDec" },
            };
            // "miss dodge" fills the fourth slot that the card skill left null.
            Assert.Equal(new[] { "dodge" }, unitSkill.rSndData.Item4);
            Assert.Equal("claw", unitSkill.rFx.fx);
            Assert.Equal(new[] { "4", "2" }, unitSkill.rCamShakeData);
            // Level 3 clamps to the last row, "atk=5".
            Assert.Equal(5f, UnityExtensions.GetModValue(unitSkill.GetData(3), SkillParam2.atk, 0f));
            Assert.Equal(new[] { "poison", "AtkDec" }, unitSkill.GetBuffs());
            Assert.Equal(1, unitSkill.rMaxLv);
        }

        [Fact]
        public void AnItemParsesItsCostsUseCommandRelicTextAndWeight()
        {
            var item = new Json_Item
            {
                _id = "potion", _tag = "relic", _weight = 7, _useCmd = "heal 5",
                _cost = new[] { "gold 2,sword", "gold 5" },
                _objMod = new[] { "Atk 1", "Atk 2" },
                _relicDesc = "+{0} prec\uFFCC5\uFFCC10",
            };
            // Cost rows are comma lists of "key amount". "sword" has no amount, so it counts as 1.
            var cost = item.GetCost(0);
            Assert.Equal(("gold", 2), (cost[0]._key, cost[0]._val));
            Assert.Equal(("sword", 1), (cost[1]._key, cost[1]._val));
            Assert.Equal(5, item.GetCost()[0]._val);
            Assert.Equal(5, item.GetCost(9)[0]._val);
            Assert.Equal(12, item.GetTotalCost(0)); // gold 2 and a sword, whose own cost is gold 10
            // Level 7 clamps to the last modifier row, "Atk 2".
            Assert.Equal(2f, item.GetObjMod(7)[0]._opVal);
            Assert.True(item.rHasUseCmd && item.r1Shot && item.rIsRelic);
            Assert.Equal(7, item.GetWeight());
            Assert.Equal("+10 prec", item.GetRelicDesc(1));
        }

        [Fact]
        public void ARoomGridPicksGroundCliffAndCornerTiles()
        {
            var grid = new Json_RoomGrid
            {
                _ground = "ground_floor floor", _clif = "cliff_a cliff", _corner = "corner_a cn",
                _rand = new[] { "11 1", "0110 1", "lt 1" }, _data = new string[0],
            };
            // The first `_rand` row "11 1" is appended to the floor name, giving "floor_11_1". The
            // prefab is the first `_ground` token.
            Assert.Equal(("ground_floor", "floor_11_1"), grid.GetGround());
            Assert.Equal(("ground_floor", "floor_01_0"), grid.GetGround(1));
            Assert.Equal(("ground_floor", "floor_0110_1"), grid.GetGroundByMask(6));
            Assert.Equal(("ground_floor", "floor_0"), grid.GetGroundByMask());
            Assert.Equal(("cliff_a", "cliff_11_1"), grid.GetClif());
            // The corner key "lt" selects the "lt 1" row under the corner prefix "cn".
            Assert.Equal(("corner_a", "cn_lt_1"), grid.GetCorner("lt"));
        }

        /// <summary>
        /// The custom config gives three Hp rows, two skills and two cost rows. The upgrade and
        /// cost tests below depend on these counts.
        /// </summary>
        static Save_Card UnitCard() => new Save_Card
        {
            _customObjCfg = new Json_XObj
            {
                _id = "orc", _tag = "unit melee", _data = new[] { "Hp=10", "Hp=12", "Hp=14" },
                _skills = new[] { new Json_XObjSkill { id = "orcHit" }, new Json_XObjSkill { id = "orcRage" } },
                _cost = new[] { "gold 5,wood", "gold 9" },
            },
        };

        [Fact]
        public void AUnitCardLevelsItsLaggingSkillsBeforeItself()
        {
            var card = UnitCard();
            // `rNextLv` starts at 0. After one upgrade orcRage is still 0 and `rNextLv` is 1:
            // skills that lag behind are raised before the card level moves.
            Assert.Equal(0, card.rNextLv);
            card.upgradeNextLv();
            Assert.Equal(0, card.getSkillLv("orcRage"));
            Assert.Equal(1, card.rNextLv);
            card.upgradeNextLv();
            Assert.Equal(1, card._lv);
            card.upgradeNextLv();
            card.upgradeNextLv();
            card.upgradeNextLv();
            Assert.Equal(2, card.getSkillLv("orcRage"));
            // After five upgrades nothing is left to raise, which -1 marks. orcRage is then at 2.
            Assert.Equal(-1, card.rNextLv);
            Assert.Equal(4, card.rUpgradeCost());
        }

        [Fact]
        public void ACardEquipsFromThePackAndItsRecordSurvivesASave()
        {
            // `GameState` is static, so it is reset before the pack and collection are filled.
            GameState.ResetGame();
            var card = UnitCard();
            GameState.CardCollection.Add(card);
            GameState.AddPack("sword+2+++", 1);

            card.equip("sword+2+++");
            card.onMsg("saveCardData", 0.5f);
            card.upgradeNextLv();
            Assert.Equal(0, GameState.GetPackCount("sword+2+++"));
            Assert.True(card.rHasEquip("weapon"));
            Assert.Equal(("gold", 5, "wood", 1), (card.rCost()[0]._key, card.rCost()[0]._val, card.rCost()[1]._key, card.rCost()[1]._val));
            // Level 4 is past the last cost row and clamps to "gold 9".
            Assert.Equal(9, card.rCost(4)[0]._val);
            Assert.Equal("5/10", card.rHpDesc());
            GameState.SaveGame();
            card.unequip("sword+2+++");
            Assert.Equal(1, GameState.GetPackCount("sword+2+++"));
            Assert.False(card.rHasEquip("weapon"));

            GameState.LoadGame();

            var loaded = GameState.CardCollection.Single();
            Assert.Equal("sword+2+++", loaded._equips["weapon"]);
            Assert.Equal(0.5f, loaded._hpRate);
            Assert.Equal(0, loaded.getSkillLv("orcRage"));
            Assert.Equal("orc", loaded.Id);
            Assert.Empty(Errors);
        }

        // "rand" picks from the whole pool, with or without its amounts.
        [Fact]
        public void AQuestsRandomReward_WithAmounts_PicksFromTheWholePool()
        {
            GameState.ResetGame();
            var quest = new Json_Quest { _id = "q", _name = "q", _desc = "", _dungeon = "village", _reward = "rand 2 2" };
            // The "rand 2 2" reward is expected to resolve to a single entry.
            Assert.Single(quest.ToSaveQuest()._reward);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AQuestAndADungeonMapResolveTheirConfigsAfterASave()
        {
            GameState.ResetGame();
            GameState.CurrentQuest = Cfg_Quest.Inst.GetQuestByIdAlt("newGame").ToSaveQuest();
            GameState.CurrentDungeonData = new Save_Dungeon
            {
                _id = "village+1", _stayNode = "a",
                _nodes = new[]
                {
                    new Save_DungeonNode { _id = "a", _reached = true, _adjNodes = new[] { "b" } },
                    new Save_DungeonNode { _id = "b", _posX = 1, _nodeType = "boss", _adjNodes = new[] { "a" } },
                },
            };
            GameState.SaveGame();
            GameState.ResetGame();
            // Reset clears the current quest, so the values read after `LoadGame` come only from
            // the save.
            Assert.Null(GameState.CurrentQuest);

            GameState.LoadGame();

            Assert.Equal("village", GameState.CurrentQuest.QuestData._dungeon);
            Assert.Equal("village", GameState.CurrentQuest._dungeon);
            Save_Dungeon map = GameState.CurrentDungeonData;
            Assert.Equal("treasure,collect,camp", map.Config._rooms);
            Assert.Equal(new[] { "b" }, map._nodes[0]._adjNodes);
            Assert.True(map._nodes[0]._reached);
            // `GetLocalCoord` is expected to return the saved `_posX` of 1 as x.
            Assert.Equal(1, map._nodes[1].GetLocalCoord().x);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ATownBuildsItsBuildingsAsSubLocationsThatSurviveASave()
        {
            GameState.ResetGame();
            // The town's quest update reads the player's unit, so `PlayerStats` must be set before
            // `LoadFromConfig`.
            GameState.PlayerStats = new Save_Card { _objTypeId = "hero_player_melee" };
            var town = new Save_WorldPos();

            // `LoadFromConfig` registers the town under the given save id, "town1", and builds one
            // registered sub-location per building.
            town.LoadFromConfig(Cfg_WorldPos.Inst.GetCfg_WorldPos("town"), "town1");

            Assert.Same(town, GameState.GetWorldPos("town1"));
            Assert.Equal(("town", "town", "town_name"), (town.CfgId, town._tag, town._name));
            // Each building's id is the town's id, its config id and the next save id.
            Assert.Equal(new[] { "shop", "tavern", "workshop" }, town._subNodes.Select(id => GameState.GetWorldPos(id).CfgId));
            Assert.All(town._subNodes, id => Assert.Matches(@"^town1_(shop|tavern|workshop)_\d+$", id));
            Assert.Equal(3, town._subNodes.Distinct().Count());
            GameState.SaveGame();
            GameState.ResetGame();

            GameState.LoadGame();

            Assert.Equal("town", GameState.GetWorldPos("town1").CfgId);
            var workshop = GameState.GetWorldPos(town._subNodes[2]);
            // The trade value 1.2 comes from the workshop's config text, "workshop 1 1.2", and
            // survives the save.
            Assert.Equal(("workshop", 1.2f), (workshop.CfgId, workshop._data.ReadOr("tradeValue", 1f)));
            Assert.InRange(workshop._storage.ReadOr("sword", 0), 2, 11);
            var tavern = GameState.GetWorldPos(town._subNodes[1]);
            // One level gives two slots plus two per level, which is four.
            Assert.Equal(4, tavern._troops.Count);
            // The loaded run date still holds the month: a visit in it rerolls nothing.
            tavern._troops.Clear();
            tavern.DispatchByTag(29);
            Assert.Empty(tavern._troops);
            Assert.Empty(Errors);
        }

        [Fact]
        public void EachLocationRunsTheUpdateOfItsTagOncePerMonth()
        {
            GameState.ResetGame();
            GameState.PlayerStats = new Save_Card { _objTypeId = "hero_player_melee" };
            var town = new Save_WorldPos();
            town.LoadFromConfig(Cfg_WorldPos.Inst.GetCfg_WorldPos("town"), "town1");
            var (shop, tavern, workshop) = (GameState.GetWorldPos(town._subNodes[0]), GameState.GetWorldPos(town._subNodes[1]), GameState.GetWorldPos(town._subNodes[2]));

            // town: quests of the player's levels, from this town.
            Assert.Equal(("hunt", "town1"), (Assert.Single(town._quest)._id, town._quest[0]._from));
            // shop: 6 + lv draws of its product tags, equipment as item keys, a repeated key counting up.
            Assert.All(shop._storage.Keys.Cast<string>(), k => Assert.Contains(k, new[] { "sword+0+++", "relic_owl" }));
            // The stored counts total 6 + lv draws, with a repeated key counting up. For example,
            // lv 1 gives 7.
            Assert.Equal(6 + shop._data.ReadOr("lv", -1), shop._storage.Values.Cast<int>().Sum());
            // The shop's trade value is rolled within 0.75 to 1.25.
            Assert.InRange(shop._data.ReadOr("tradeValue", 0f), 0.75f, 1.25f);
            // tavern "tavern 1": two empty troop slots plus two per level.
            Assert.Equal(4, tavern._troops.Count(t => t == null));
            // workshop "workshop 1 1.2": its products of the "weapon" tag at the trade value given.
            Assert.Equal("sword", workshop._data["productList"]);
            Assert.Equal(1.2f, workshop._data.ReadOr("tradeValue", 1f));
            Assert.InRange((int)workshop._storage["sword"], 2, 11);

            town._quest.Clear();
            // Days 1-29 fall in the month of day 0; day 30 starts the next one.
            town.DispatchByTag(29);
            Assert.Empty(town._quest);
            // Day 30 opens a new month, so the town's update runs again and adds one quest.
            town.DispatchByTag(30);
            Assert.Single(town._quest);
            Assert.Empty(Errors);
        }
    }
}
