using SoulsGame;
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
}
