/*
 * Builds a child orthographic camera that renders only the configured layers into a render texture
 * over a solid background, copying the main camera's projection and viewport, and registers this
 * component as the shared singleton. Lighting configs looked up by id set the scene ambient light,
 * the capture camera's gray background and the darkness value. InitializeDarkCamera must run
 * before any member that uses CameraSetup or sampleTexture.
 */
using UnityEngine;

namespace CommonCode
{
    [RequireComponent(typeof(Camera))]
    public partial class LightDark : MonoBehaviour
    {
        public float GetBackgroundRedValue()
        {
            return CameraSetup.backgroundColor.r;
        }

        public float ReadBackgroundRed()
        {
            return CameraSetup.backgroundColor.r;
        }

        void SetDarknessLevel(float value)
        {
            darkness = value;
        }

        void SetDarkness(float value)
        {
            darkness = value;
        }

        public static LightDark Instance()
        {
            return MonoSingleton<LightDark>.Instance;
        }

        public RenderTexture GetRenderTexture()
        {
            return sampleTexture;
        }

        public RenderTexture GetCaptureTextureRef()
        {
            return sampleTexture;
        }

        void DestroyCaptureTexture()
        {
            if (sampleTexture != null)
                Destroy(sampleTexture);
        }

        void InitializeDarkCamera()
        {
            // Registered first, so Instance() returns this component even while setup is still
            // running.
            MonoSingleton<LightDark>.Instance = this;

            // Needs a camera tagged MainCamera; its projection and viewport are copied below.
            var main_camera = Camera.main;

            var go = new GameObject("");
            var trans = go.transform;
            // The identity local pose makes the capture camera share this object's position and
            // rotation.
            trans.parent = transform;
            trans.localPosition = Vector3.zero;
            trans.localRotation = Quaternion.identity;
            trans.localScale = Vector3.one;
            CameraSetup = go.AddComponent<Camera>();
            CameraSetup.clearFlags = CameraClearFlags.SolidColor;
            CameraSetup.backgroundColor = Color.black;
            // Clearing the mask and then ORing in one mask per layer entry limits rendering to the
            // listed layers; an empty list renders only the background.
            CameraSetup.cullingMask = 0;
            for (var i = 0; i < _layer.Length; i++)
                CameraSetup.cullingMask |= LayerUtil.GetMask(_layer[i]);
            CameraSetup.orthographic = true;
            CameraSetup.orthographicSize = main_camera.orthographicSize;
            CameraSetup.nearClipPlane = main_camera.nearClipPlane;
            CameraSetup.farClipPlane = main_camera.farClipPlane;
            CameraSetup.rect = main_camera.rect;

            // If either dimension is zero, the main camera's pixel size is used instead, so a
            // 1920x1080 view gives a 1920x1080 texture. It is written back to the field.
            if (_sampleSize.x == 0 || _sampleSize.y == 0)
            {
                _sampleSize.x = main_camera.pixelWidth;
                _sampleSize.y = main_camera.pixelHeight;
            }
            sampleTexture = new RenderTexture(_sampleSize.x, _sampleSize.y, 24, RenderTextureFormat.Default);
            CameraSetup.targetTexture = sampleTexture;
        }

        public void ApplyLightConfigSoft(string id)
        {
            var filter = new CfgFilter();
            filter.id = id;
            var cfg = UnityExtensions.FindKeyVal<LightCfg>(_lightCfgs, filter.MatchesId);
            // An unknown id falls back to fixed lighting values.
            if (cfg == null)
            {
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 1863f;
                this.SetBackgroundLevel(697f);
                this.SetDarknessValue(702f);
                return;
            }
            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            this.SetBackgroundGray(cfg._darkness / 1271f);
            this.SetDarkness(cfg._exCharSight);
        }

        public void SetBackgroundGray(float value)
        {
            // All three channels get the same value, so reading the red channel returns it.
            CameraSetup.backgroundColor = new Color(value, value, value, 1754f);
        }

        void RefreshOrthographicSize2()
        {
            // Call again whenever the main camera's orthographic size changes, so both views keep
            // the same framing.
            CameraSetup.orthographicSize = Camera.main.orthographicSize;
        }

        void SyncOrthographicSizeLate()
        {
            CameraSetup.orthographicSize = Camera.main.orthographicSize;
        }
    }
}
