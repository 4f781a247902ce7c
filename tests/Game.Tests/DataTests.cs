using SoulsGame;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's data layer: config assets read from 003_SoulsGame/Resources.</summary>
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
    }
}
