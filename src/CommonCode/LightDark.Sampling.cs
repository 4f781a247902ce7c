/*
 * Keeps a camera's background gray, the scene's ambient light and a stored light level in step
 * with named light configurations, and exposes a render texture as output. ApplyLightSettings
 * picks a configuration by id and writes all three.
 */
using System;
using UnityEngine;

namespace CommonCode
{
    [RequireComponent(typeof(Camera))]
    public partial class LightDark : MonoBehaviour
    {
        [SerializeField]
        LayerKind[] _layer;

        [SerializeField]
        Vector2I _sampleSize;

        [SerializeField]
        LightCfg[] _lightCfgs;

        /// <summary>
        /// These stay null until Awake runs, and the members that read them throw
        /// before then.
        /// </summary>
        Camera CameraSetup;
        RenderTexture sampleTexture;
        float darkness;

        public float ambientBlend
        {
            // Reads only the red channel, which stands for the gray because the setter writes
            // equal red, green and blue.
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
            var p = new Func<LightCfg, bool>((item) => { return item._id == id; });
            // With duplicate ids the first match in _lightCfgs wins; an unknown id gives null.
            var cfg = UnityExtensions.FindFirst<LightCfg>(_lightCfgs, p);
            // An unknown id falls back to fixed defaults and returns early.
            if (cfg == null)
            {
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 1682f;
                SetBackgroundGray(320f);
                SetLightLevel(3f);
                return;
            }

            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            // The configured darkness is divided down before it becomes the background gray.
            SetBackgroundGray(cfg._darkness / 790f);

            SetLightLevel(cfg._exCharSight);
        }
        #endregion config

        void LateUpdate()
        {
            // Runs after every Update, so this camera always frames the same area as the main
            // camera.
            CameraSetup.orthographicSize = Camera.main.orthographicSize;
        }
    }
}
