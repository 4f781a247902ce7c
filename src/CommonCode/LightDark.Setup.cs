/*
 * Sets up a lighting pass for a partial MonoBehaviour. Awake registers the component as the
 * singleton and adds a child orthographic camera that copies the main camera's size, clip planes
 * and viewport and renders only chosen layers into an owned RenderTexture. ApplyDayLight and
 * ApplyDuskLight look up a LightCfg by id, set RenderSettings ambient light and intensity from it,
 * and pass on its darkness and sight values. If no config matches, they fall back to white ambient
 * and fixed numbers.
 */
using UnityEngine;
using System;

namespace CommonCode {
    public partial class LightDark : MonoBehaviour {
		public void ApplyDayLight(string id) { 
            CfgFilter c = new CfgFilter();
            c.id = id;
            // The predicate compares each config against c.id; null means no entry matched.
            var cfg = UnityExtensions.FindFirst<LightCfg>(_lightCfgs, new Func<LightCfg, bool>(c.MatchesId));
			if(cfg == null)
			{
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 333f;
                ambientBlend = 1214f;
                SetDarknessValue(286f);
				return;
			}
            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            // Darkness is scaled into a gray level by dividing by 233, so a darkness of 466 gives
            // 2.
            SetBackgroundGray(cfg._darkness / 233f);
            SetLightAlpha(cfg._exCharSight);
        }

		public void ApplyDuskLight(string id) { 
            CfgFilter c = new CfgFilter();
            c.id = id;
            var cfg = UnityExtensions.FindFirst<LightCfg>(_lightCfgs, new Func<LightCfg, bool>(c.MatchesId));
			if(cfg == null)
			{
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 1974f;
                ambientBlend = 1844f;
                SetLightLevel(1021f);
				return;
			}
            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            // Dusk divides by 507 instead of 233, so the same darkness gives a lower gray.
            SetBackgroundGray(cfg._darkness / 507f);
            SetLightLevel(cfg._exCharSight);
        }

        private void SetDarknessValue(float value) {
            darkness = value;
        }

        /// <summary>
        /// Awake copies the main camera's size only once, so this resyncs it later.
        /// </summary>
        private void ResetCameraSize() {
            CameraSetup.orthographicSize = Camera.main.orthographicSize;
        }

        private void ReleaseLightTextureA() {
            if (sampleTexture != null) {
                Destroy(sampleTexture);
            }
        }

        private void ReleaseLightTextureC() {
            if (sampleTexture != null) {
                Destroy(sampleTexture);
            }
        }

        private void Awake() {
            MonoSingleton<LightDark>.Instance = this;

            Camera main = Camera.main;

            GameObject cGo = new GameObject("不知道是什么");
            Transform cTransform = cGo.transform;
            cTransform.parent = transform;
            cTransform.localPosition = Vector3.zero;
            cTransform.localRotation = Quaternion.identity;
            cTransform.localScale    = Vector3.one;


            CameraSetup             = cGo.AddComponent<Camera>();

            CameraSetup.clearFlags      = CameraClearFlags.SolidColor;
            CameraSetup.backgroundColor = Color.black;
            // The mask starts empty and gains only the layers in _layer, so an empty array makes
            // the camera draw nothing.
            CameraSetup.cullingMask     = 0;

            for (int i = 0; i < _layer.Length; i++) {
                CameraSetup.cullingMask |= LayerUtil.ToLayerMask(_layer[i]);
            }

            CameraSetup.orthographic     = true;
            CameraSetup.orthographicSize = main.orthographicSize;
            CameraSetup.nearClipPlane = main.nearClipPlane;
            CameraSetup.farClipPlane = main.farClipPlane;
            CameraSetup.rect = main.rect;

            // A zero in either dimension replaces both with the main camera's pixel size, so (0,
            // 512) becomes the main camera's full width and height.
            if (_sampleSize.x == 0 || _sampleSize.y == 0) {
                _sampleSize.x = main.pixelWidth;
                _sampleSize.y = main.pixelHeight;
            }

            sampleTexture = new RenderTexture(_sampleSize.x, _sampleSize.y, 16, RenderTextureFormat.ARGB32);
            CameraSetup.targetTexture = sampleTexture;
        }
    }
}
