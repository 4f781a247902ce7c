using System.IO;
using System.Linq;
using SoulsGame;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's data layer: config assets read from 003_SoulsGame/Resources, the records
    /// that parse their packed strings, and the save records kept by GameState.</summary>
    public class DataTests : SceneTest
    {
        [Fact]
        public void AudioKeysComeFromTheVals_AudioAsset()
        {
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
            Assert.Equal(new[] { "relic_owl" }, Cfg_Item.Inst.GetItemsByTagFiltered("relic").Select(i => i._id));
            Assert.True(Cfg_Item.CompareBySortOrder4("gold", "sword+2+++") < 0);
            Assert.Equal("castDir,Enemy", Cfg_Card.Inst.FindCardById("slash")._cardSkill.castType);
            Assert.Contains(Cfg_Card.Inst.FilterCardsByTag("atk"), c => c._cardSkill.id == "slash");
            Assert.Equal("newGame", Cfg_Dungeon.Inst.Get("village")._rooms);
            Assert.Equal("village", Cfg_Quest.Inst.GetQuestByIdAlt("newGame")._dungeon);
            Assert.Single(Cfg_Quest.Inst.GetQuestsByTag("main"));
            Assert.Equal(5, Cfg_Room.Inst.GetRoom("newGame")._sizeW);
            Assert.Equal("abyss", Cfg_Room.Inst.GetRoomGrid("abyss").rType);
            Assert.Equal("sharp", Cfg_TrueName.Inst.PeekTrueName("sharp")._id);
            Assert.Equal(new[] { "rusty" }, Cfg_TrueName.Inst.GetStackableItems("defect").Select(t => t._id));
            Assert.Equal("town", Cfg_WorldPos.Inst.GetCfg_WorldPos("town")._id);
            Assert.Equal(new[] { "town" }, Cfg_WorldPos.Inst.GetWorldPosList(1, "town").Select(w => w._id));
            Assert.Empty(Cfg_WorldPos.Inst.GetWorldPosList(0, "town"));
            Assert.Equal("mon_goblin", ObjectConfig.Inst.GetObjCfg("mon_goblin")._id);
            Assert.Equal(new[] { "hero_player_melee" }, ObjectConfig.Inst.Select("hero leader", true).Select(o => o._id));
            Assert.Equal(ObjectConfig.Inst.Select("monster").Count + 1, ObjectConfig.Inst.Select("unit").Count);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TuningValuesAreParsedFromTheValsText()
        {
            Json_Vals vals = Cfg_Vals.Inst;
            Assert.Equal("newGame", vals._newGameRoom);
            Assert.Equal("newGame", vals._newGameQuest);
            Assert.Equal(5, vals._initCardsGrp["player"].Length);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheMergeButtonReplacesByIdAppendsNewIdsAndSkipsEmptyOnes()
        {
            File.WriteAllText(Application.dataPath + "/buffs",
                "[{\"_id\":\"poison\",\"_objMod\":\"Hp -3\"},{\"_id\":\"\"},{\"_id\":\"burn\",\"_objMod\":\"Hp -1\"}]");
            var cfg = Resources.Load<Cfg_Buff>("Cfg_Buff");

            cfg.ReloadBuffs();

            Assert.Equal("Hp -3", cfg.GetBuff("poison")._objMod);
            Assert.Equal("Hp -1", cfg.GetBuff("burn")._objMod);
            Assert.Equal("Atk +1", cfg.GetBuff("AtkAdd")._objMod);
            File.Delete(Application.dataPath + "/buffs");
        }

        [Fact]
        public void AMissingCfgFileLeavesTheConfigAsItWas()
        {
            var cfg = Resources.Load<Cfg_Item>("Cfg_Item");
            cfg.ReloadBuffs();
            Assert.Equal("cfg file error", Assert.Single(Errors));
            Assert.NotNull(cfg.FindItem("gold"));
        }

        [Fact]
        public void TheStatBuffButtonBuildsFourVariantsPerStatAndEmptyButtonsClear()
        {
            var buffs = Resources.Load<Cfg_Buff>("Cfg_Buff");
            buffs.BuildAllStatBuffs();
            Assert.Equal("Atk +1", buffs.GetBuff("AtkAdd")._objMod);
            Assert.Equal("Atk -1", buffs.GetBuff("AtkDec")._objMod);
            Assert.Equal("Atk +1%", buffs.GetBuff("AtkAdd%")._objMod);
            Assert.False(buffs.GetBuff("HpDec%")._lvOverlap);
            Assert.Null(buffs.GetBuff("poison"));

            var pos = Resources.Load<Cfg_WorldPos>("Cfg_WorldPos");
            pos.BuildAllStatBuffs();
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
            var snd = skill.rSndData;
            Assert.Equal(new[] { "swing1", "swing2", "swing3" }, snd.Item2);
            Assert.Equal(new[] { "hitA", "hitB" }, snd.Item3);
            Assert.Null(snd.Item4);
            Assert.Equal("slashWave", skill.rFx.start);
            Assert.Equal(2, skill.rFx.count);
            Assert.Equal(new[] { "atk1", "atk2" }, skill.rAniData);
            Assert.Equal(new[] { "pierce", "2" }, skill.rExData);
            Assert.Equal(new[] { "castDir", "Enemy" }, skill.rCastTypeData);
            Assert.Equal(1, skill.rMaxLv);
            var (cmds, args) = skill.GetCmdAndData(5);
            Assert.Equal(9f, UnityExtensions.GetModValue(cmds, SkillParam.atk, 0f));
            Assert.Empty(args);
            Assert.Equal(new[] { "a", "b" }, skill.GetCmdAndData().Item2[0]);
        }

        [Fact]
        public void AnItemParsesItsCostsUseCommandRelicTextAndWeight()
        {
            var item = new Json_Item
            {
                _id = "potion", _tag = "relic", _weight = 7, _useCmd = "heal 5",
                _cost = new[] { "2\uFFD6gold\uFF8B1\uFFD6sword", "5\uFFD6gold" },
                _objMod = new[] { "Atk 1", "Atk 2" },
                _relicDesc = "relic_owl_desc",
            };
            var cost = item.GetCost(0);
            Assert.Equal(("gold", 2), (cost[0]._key, cost[0]._val));
            Assert.Equal(("sword", 1), (cost[1]._key, cost[1]._val));
            Assert.Equal(5, item.GetCost()[0]._val);
            Assert.Equal(5, item.GetCost(9)[0]._val);
            Assert.Equal(3, item.GetTotalCost(0));
            Assert.Equal(2f, item.GetObjMod(7)[0]._opVal);
            Assert.True(item.rHasUseCmd && item.r1Shot && item.rIsRelic);
            Assert.Equal(7, item.GetWeight());
            Assert.False(string.IsNullOrEmpty(item.GetRelicDesc(0)));
        }

        [Fact]
        public void ARoomGridPicksGroundCliffAndCornerTiles()
        {
            var grid = new Json_RoomGrid
            {
                _ground = "ground_floor floor", _clif = "cliff_a cliff", _corner = "corner_a cn",
                _rand = new[] { "11 1", "0110 1", "lt 1" }, _data = new string[0],
            };
            Assert.Equal(("ground_floor", "floor_11_1"), grid.GetGround());
            Assert.Equal(("ground_floor", "floor_01_0"), grid.GetGround(1));
            Assert.Equal(("ground_floor", "floor_0110_1"), grid.GetGroundByMask(6));
            Assert.Equal(("ground_floor", "floor_0"), grid.GetGroundByMask());
            Assert.Equal(("cliff_a", "cliff_11_1"), grid.GetClif());
            Assert.Equal(("corner_a", "cn_lt_1"), grid.GetCorner("lt"));
        }
    }
}
