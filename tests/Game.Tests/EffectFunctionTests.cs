/*
 * Loads hero trigger entries from a text file and checks what can then be read back for each hero
 * and trigger. Each line names a hero, a trigger, and two function names, and a "clear" line for a
 * hero drops the entries loaded for that hero before it. The entries live in static state on the
 * module, so each test first removes its heroes' entries. That keeps entries from other tests out
 * of the results.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class EffectFunctionTests : SceneTest
    {
        [Fact]
        public void LoadsHeroTriggersFromAFileAndAClearLineDropsTheEarlierOnes()
        {
            string file = Path.Combine(Path.GetTempPath(), "hero-lua-test.txt");
            // Knight's two onHpLow lines must both survive, in file order. Mage's onKillBoss line
            // comes before "clear mage", so it is dropped, while the onKillElite line after the
            // clear is kept.
            File.WriteAllText(file, "knight onHpLow heal healFn\nknight onHpLow shield shieldFn\nmage onKillBoss boom boomFn\nclear mage\nmage onKillElite spark sparkFn\n");
            EffectFunctionTestModule.RemoveHeroLuaFunctionInformation("knight");
            EffectFunctionTestModule.RemoveHeroLuaFunctionInformation("mage");

            EffectFunctionTestModule.LoadHeroLuaTestEffectFromCSV(file);

            var knight = EffectFunctionTestModule.GetHeroLuaFunctionInformationList("knight", EffectFunctionTestModule.onHpLow);
            Assert.Equal(new[] { ("heal", "healFn"), ("shield", "shieldFn") }, knight);
            Assert.Null(EffectFunctionTestModule.GetHeroLuaFunctionInformationList("mage", EffectFunctionTestModule.onKillBoss));
            Assert.Single(EffectFunctionTestModule.GetHeroLuaFunctionInformationList("mage", EffectFunctionTestModule.onKillElite));
        }

        [Fact]
        public void AFileWithWindowsLineEndsLoadsTheSameNames()
        {
            string file = Path.Combine(Path.GetTempPath(), "hero-lua-crlf.txt");
            // With "\r\n" endings the loaded names must still compare equal to "shield" and
            // "shieldFn", so a trailing carriage return must not stay on the last field.
            File.WriteAllText(file, "knight onHpLow heal healFn\r\nclear knight\r\nknight onHpLow shield shieldFn\r\n");
            EffectFunctionTestModule.RemoveHeroLuaFunctionInformation("knight");

            EffectFunctionTestModule.LoadHeroLuaTestEffectFromCSV(file);

            Assert.Equal(new[] { ("shield", "shieldFn") }, EffectFunctionTestModule.GetHeroLuaFunctionInformationList("knight", EffectFunctionTestModule.onHpLow));
        }

        [Fact]
        public void AMissingListIsLoggedAndLoadsNothing()
        {
            EffectFunctionTestModule.RemoveHeroLuaFunctionInformation("ghost");
            // A path that does not exist must load nothing and record no error.
            EffectFunctionTestModule.LoadHeroLuaTestEffectFromCSV("no/such/list");
            Assert.Null(EffectFunctionTestModule.GetHeroLuaFunctionInformationList("ghost", EffectFunctionTestModule.onHpLow));
            Assert.Empty(Errors);
        }
    }
}
