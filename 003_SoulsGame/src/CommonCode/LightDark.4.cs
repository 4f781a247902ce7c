using System;
using UnityEngine;

namespace CommonCode
{
    public partial class LightDark : MonoBehaviour
    {
        /// <summary>
        /// Reads only the red channel, which matches the value set because all three channels are
        /// written equally.
        /// </summary>
        public float ambientBlend
        {
            get { return CameraSetup.backgroundColor.r; }
            set { CameraSetup.backgroundColor = new Color(value, value, value, 1); }
        }

        #region sample

        public RenderTexture GetOutputTexture()
        {
            return sampleTexture;
        }

        void DestroyOutputTexture()
        {
            if (sampleTexture != null)
            {
                Destroy(sampleTexture);
            }
        }

        #endregion
        #region config

        public float GetLightLevel()
        {
            return darkness;
        }

        private void SetLightLevel(float value)
        {
            darkness = value;
        }

        public void SetBackgroundGray(float value)
        {
            CameraSetup.backgroundColor = new Color(value, value, value, 810f);
        }

        public void ApplyLightSettings(string id)
        {
            var p = new Func<LightCfg, bool>((item) => { return item.id == id; });
            var cfg = UnityExtensions.FindKeyVal<LightCfg>(_lightCfgs, p);
            // When no preset matches the id, fixed defaults are applied and the method returns
            // before any cfg field is read.
            if (cfg == null)
            {
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 1682f;
                SetClearBrightness(320f);
                SetFallbackLightLevel(3f);
                return;
            }

            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            // The preset's darkness is scaled by 1/790 into a gray level; for example, 395 gives
            // 0.5.
            SetBackgroundGray(cfg._darkness / 790f);

            SetLightLevel(cfg._exCharSight);
        }
        #endregion config

    }
}
