using CommonCode;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's core: the save facade over SaveLoad, the trial stamp, item keys, the event
    /// texts and their script commands, and the end of an effect.</summary>
    public class CoreGameTests : SceneTest
    {
        [Fact]
        public void AnEffectFadesOutAfterItsTimeAndGoesWhenItsParticlesEnd()
        {
            var caster = new UnityEngine.GameObject("caster");
            var fx = Place<SoulsGame.Game_Fx>("fx", f => Wire.Set(f, "_time", 0.5f), caster.transform);
            var sparks = new UnityEngine.GameObject("sparks");
            sparks.transform.SetParent(fx.transform, false);
            sparks.AddComponent<UnityEngine.ParticleSystemRenderer>();
            var particles = sparks.AddComponent<UnityEngine.ParticleSystem>();
            var main = particles.main;
            main.startLifetime = 1f;
            fx.Init(null);

            // At its time the effect stops emitting and lets go of its parent; it stays while the
            // particles it gave out still live (1 s), then it goes.
            UnityEngine.StandIn.Engine.RunSeconds(0.6f);
            Assert.True(fx.Finished);
            Assert.Null(fx.transform.parent);
            UnityEngine.StandIn.Engine.RunSeconds(0.6f);
            Assert.True(fx != null && particles.particleCount > 0);
            UnityEngine.StandIn.Engine.RunSeconds(0.6f);
            Assert.True(fx == null);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ThePackComesBackFromTheSave()
        {
            GameState.ResetGame();
            GameState.AddPack("gold", 120);
            GameState.AddPack("supply", 2);
            // A count that drops below 1 removes the entry.
            GameState.AddPack("supply", -3);
            GameState.SaveGame();
            GameState.AddPack("gold", 500);

            GameState.LoadGame();

            Assert.Equal(120, GameState.GetPackCount("gold"));
            Assert.DoesNotContain("supply", GameState.PackKeys());
            Assert.Empty(Errors);
        }

        [Fact]
        public void EquipmentKeysCarryTheirDetailsAndRelicsAreFoundInThePack()
        {
            GameState.ResetGame();

            // A plain item keeps its bare id; equipment gets id+count+enchant+tag+defect, and an
            // enchant that names no true name (nor any tag of one) is dropped.
            Assert.Equal("gold", CardDraw.BuildItemKey("gold", 5));
            string key = CardDraw.BuildItemKey("sword", 2, "unknown");
            Assert.Equal("sword+2+++", key);
            Assert.True(CardDraw.IsItemKey(key));
            var parsed = CardDraw.ParseItemKey(key);
            Assert.Equal("sword", parsed.Item1._id);
            Assert.Equal(2, parsed.Item2);
            Assert.Null(parsed.Item3);
            Assert.Equal(key, CardDraw.ToItemKey(parsed));

            GameState.AddPack("gold", 10);
            GameState.AddPack(key, 1);
            GameState.AddPack("relic_owl", 1);
            Assert.Equal(new[] { "relic_owl" }, GameState.GetAllRelics());
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnEventTextShowsUntilItIsMarkedSeen()
        {
            GameState.ResetGame();
            ConfigEntry.ClearAllEntries();
            ConfigEntry.LoadEventDirectory("evt/ChineseSimplified");

            ConfigEntry entry = ConfigEntry.FindEntryStrict(ConfigEntry.onEnterTown);
            Assert.Equal("town_welcome", entry.Key);
            Assert.Equal(2, entry.Extras.Length);

            // Without a level in its name the text applies only while it was never marked.
            ConfigEntry.MarkEvent(entry.Key);
            Assert.Null(ConfigEntry.FindEntryStrict(ConfigEntry.onEnterTown));
            // The guild's story holds only for the guild's building, which the town sets first.
            GameState.SetData("temp", "bd", "workshop");
            Assert.Null(ConfigEntry.FindEntryStrict(ConfigEntry.onEnterBd));
            GameState.SetData("temp", "bd", "quest");
            Assert.Equal("guild_first", ConfigEntry.FindEntryStrict(ConfigEntry.onEnterBd).Key);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheTrialRunsOutTwentyHoursAfterTheFirstStart()
        {
            // No stamp yet counts as run out.
            MonoSingleton<SaveLoad>.Instance.delData("trial");
            Assert.True(GameState.IsExpired("trial", System.DateTime.Now.Ticks));

            GameState.InitTimestamp("trial");
            long start = System.DateTime.Now.Ticks;
            Assert.False(GameState.IsExpired("trial", start));
            Assert.False(GameState.IsExpired("trial", start + System.TimeSpan.FromHours(19).Ticks));
            Assert.True(GameState.IsExpired("trial", start + System.TimeSpan.FromMinutes(1201).Ticks));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ScriptCommandsSetAndTestGlobalValues()
        {
            GameState.ResetGame();

            // An unset value starts at -1: (-1 + 4) * 2 = 6.
            Assert.True(AudioPlayer.RunCmds("glbVal visits + 4,glbVal visits * 2"));

            Assert.True(AudioPlayer.CheckCmds("isGlbVal visits == 6,!isGlbVal visits < 5"));
            Assert.False(AudioPlayer.CheckCmds("isGlbVal visits > 6,isGlbVal visits < 0", false));
            // An unknown command word is false, and '!' does not turn it true.
            Assert.False(AudioPlayer.CheckCmds("!noSuchCommand"));

            // Items go into the pack; "noUi" skips the reward screen.
            Assert.True(AudioPlayer.RunCmds("addItem gold 5 noUi,addItem gold 2 noUi"));
            Assert.True(AudioPlayer.CheckCmds("isItemNum gold == 7"));
            Assert.Empty(Errors);
        }
    }
}
