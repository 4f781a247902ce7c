using UnityEngine;

namespace CommonCode
{
    public partial class LightDark : MonoBehaviour
    {
        private void CreateHurtCamera()
        {
            // Assigning the singleton first means Instance, GetInstance and GetSingleton return
            // this component once any Create method has run. Each Create method assigns it again.
            MonoSingleton<LightDark>.Instance = this;

            // Camera.main is read for every projection value below. If no camera is tagged
            // MainCamera it is null, and the first property read throws.
            Camera player_camera = Camera.main;

            GameObject gb = new GameObject("Got hurt");
            Transform transform = gb.transform;

            // The camera becomes a child with an identity local transform, so it sits at this
            // object's position and rotation and follows it as it moves.
            transform.parent = this.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            // CameraSetup is the field that the colour getters, the Sync methods and
            // SetBackgroundShade2 read and write.
            CameraSetup = gb.AddComponent<Camera>();

            CameraSetup.clearFlags = CameraClearFlags.SolidColor;
            CameraSetup.backgroundColor = Color.black;
            // The mask starts with only the layer 0 bit set, and the loop starts at index 1, so
            // _layer[0] is not added. For example, with _layer = {a, b, c} the mask becomes 1 |
            // ToLayerMask(b) | ToLayerMask(c).
            CameraSetup.cullingMask = 1;
            for (int i = 1; i < _layer.Length; ++i)
                CameraSetup.cullingMask |= LayerUtil.ToLayerMask(_layer[i]);
            // Orthographic size, clip planes and viewport rect are copied from the main camera so
            // the capture frames the same view.
            CameraSetup.orthographic = true;
            CameraSetup.orthographicSize = player_camera.orthographicSize;
            CameraSetup.nearClipPlane = player_camera.nearClipPlane;
            CameraSetup.farClipPlane = player_camera.farClipPlane;
            CameraSetup.rect = player_camera.rect;

            // If either dimension is zero, both are replaced by the main camera's pixel size. For
            // example, (0, 512) on a 1920x1080 screen becomes 1920x1080. The result stays in the
            // field, so later Create calls reuse it.
            if (_sampleSize.x == 0 || _sampleSize.y == 0) {
                _sampleSize.x = player_camera.pixelWidth;
                _sampleSize.y = player_camera.pixelHeight;
            }
            // The texture has a 24-bit depth buffer and ARGB32 colour. Setting targetTexture sends
            // this camera's output into the texture instead of the screen.
            sampleTexture = new RenderTexture(_sampleSize.x, _sampleSize.y, 24, RenderTextureFormat.ARGB32);
            CameraSetup.targetTexture = sampleTexture;
        }

        /// <summary>
        /// Same setup as CreateHurtCamera, except for the object name, Skybox clearing, and a mask
        /// that starts empty and adds every _layer entry from index 0.
        /// </summary>
        private void CreateScaledCamera()
        {
            MonoSingleton<LightDark>.Instance = this;
            Camera player_camera = Camera.main;

            GameObject gb = new GameObject("{0}x");
            Transform transform = gb.transform;

            transform.parent = this.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            CameraSetup = gb.AddComponent<Camera>();

            CameraSetup.clearFlags = CameraClearFlags.Skybox;
            CameraSetup.backgroundColor = Color.black;
            CameraSetup.cullingMask = 0;
            for (int i = 0; i < _layer.Length; ++i)
                CameraSetup.cullingMask |= LayerUtil.ToLayerMask(_layer[i]);
            CameraSetup.orthographic = true;
            CameraSetup.orthographicSize = player_camera.orthographicSize;
            CameraSetup.nearClipPlane = player_camera.nearClipPlane;
            CameraSetup.farClipPlane = player_camera.farClipPlane;
            CameraSetup.rect = player_camera.rect;

            if (_sampleSize.x == 0 || _sampleSize.y == 0) {
                _sampleSize.x = player_camera.pixelWidth;
                _sampleSize.y = player_camera.pixelHeight;
            }
            sampleTexture = new RenderTexture(_sampleSize.x, _sampleSize.y, 24, RenderTextureFormat.ARGB32);
            CameraSetup.targetTexture = sampleTexture;
        }

        /// <summary>
        /// Same setup as CreateHurtCamera, except the mask starts empty while the loop still begins
        /// at index 1. With a one-entry _layer the mask stays 0, so no layers are drawn and the
        /// texture is only cleared to black.
        /// </summary>
        private void CreateSandCamera()
        {
            MonoSingleton<LightDark>.Instance = this;
            Camera player_camera = Camera.main;

            GameObject gb = new GameObject("sand");
            Transform transform = gb.transform;

            transform.parent = this.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            CameraSetup = gb.AddComponent<Camera>();

            CameraSetup.clearFlags = CameraClearFlags.SolidColor;
            CameraSetup.backgroundColor = Color.black;
            CameraSetup.cullingMask = 0;
            for (int i = 1; i < _layer.Length; ++i)
                CameraSetup.cullingMask |= LayerUtil.ToLayerMask(_layer[i]);
            CameraSetup.orthographic = true;
            CameraSetup.orthographicSize = player_camera.orthographicSize;
            CameraSetup.nearClipPlane = player_camera.nearClipPlane;
            CameraSetup.farClipPlane = player_camera.farClipPlane;
            CameraSetup.rect = player_camera.rect;

            if (_sampleSize.x == 0 || _sampleSize.y == 0) {
                _sampleSize.x = player_camera.pixelWidth;
                _sampleSize.y = player_camera.pixelHeight;
            }
            sampleTexture = new RenderTexture(_sampleSize.x, _sampleSize.y, 24, RenderTextureFormat.ARGB32);
            CameraSetup.targetTexture = sampleTexture;
        }

        /// <summary>
        /// Instance, GetInstance and GetSingleton all return the same value, whatever
        /// MonoSingleton&lt;LightDark&gt;.Instance holds.
        /// </summary>
        public static LightDark Instance { get { return MonoSingleton<LightDark>.Instance; } }

        public static LightDark GetInstance()
        {
            return MonoSingleton<LightDark>.Instance;
        }

        public static LightDark GetSingleton()
        {
            return MonoSingleton<LightDark>.Instance;
        }

        /// <summary>
        /// Unity calls this when the component is destroyed. The render texture is released here,
        /// while the child camera object goes away with its parent.
        /// </summary>
        void OnDestroy()
        {
            if (sampleTexture != null)
                Destroy(sampleTexture);
        }

        /// <summary>
        /// Destroys the texture but leaves the sampleTexture field pointing at the destroyed
        /// object.
        /// </summary>
        private void DestroyTexture()
        {
            if (sampleTexture != null)
                Destroy(sampleTexture);
        }

        /// <summary>
        /// All four getters return the red channel of the capture camera's background.
        /// SetBackgroundShade2 writes the same value to r, g and b, so red reads that value back.
        /// CameraSetup must already exist.
        /// </summary>
        public float GetCameraRed() { return CameraSetup.backgroundColor.r; }
        public float GetCameraRedBase() { return CameraSetup.backgroundColor.r; }
        public float GetAmbientAlpha() { return CameraSetup.backgroundColor.r; }
        public float GetCameraRedLeft() { return CameraSetup.backgroundColor.r; }

        /// <summary>
        /// LightAlpha, SetLightAlpha and ApplyLightAlpha all write the darkness field that these
        /// two getters return.
        /// </summary>
        public float GetLightAlpha() { return darkness; }
        public float GetFadeAlpha() { return darkness; }

        public float LightAlpha { get { return darkness; } private set { darkness = value; } }

        private void SetLightAlpha(float value)
        {
            darkness = value;
        }

        private void ApplyLightAlpha(float value)
        {
            darkness = value;
        }

        /// <summary>
        /// Copies the main camera's current orthographic size so the capture keeps covering the
        /// same area after a zoom.
        /// </summary>
        private void SyncCameraSize()
        {
            CameraSetup.orthographicSize = Camera.main.orthographicSize;
        }

        private void SyncOrthoSize()
        {
            CameraSetup.orthographicSize = Camera.main.orthographicSize;
        }

        /// <summary>
        /// Texture and GetCaptureTexture return null until a Create method has built the render
        /// texture.
        /// </summary>
        public RenderTexture Texture { get { return sampleTexture; } }

        public RenderTexture GetCaptureTexture()
        {
            return sampleTexture;
        }

        /// <summary>
        /// Finds the first LightCfg whose id matches content. If none matches, it sets white
        /// ambient light at intensity 0, ambientBlend 1 and darkness 0. If one matches, it copies
        /// the ambient colour and power, sets ambientBlend to _darkness / 256 (128 gives 0.5) and
        /// sets darkness to _exCharSight.
        /// </summary>
        public void changeLight(string content)
        {
            // MatchesId is an instance method, so the id must be stored on the filter before it is
            // passed as the predicate.
            CfgFilter filter = new CfgFilter();
            filter.id = content;
            LightCfg cfg = UnityExtensions.FindFirst<LightCfg>(_lightCfgs, filter.MatchesId);
            if (cfg == null)
            {
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 0f;
                ambientBlend = 1f;
                LightAlpha = 0f;
                return;
            }

            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            ambientBlend = cfg._darkness / 256f;
            LightAlpha = cfg._exCharSight;
        }

        /// <summary>
        /// Uses the same lookup. When no config matches, fixed literal values are written. When one
        /// matches, the background gray is _darkness / 400 (200 gives 0.5) and _exCharSight goes to
        /// SetLightLevel.
        /// </summary>
        public void ApplyCfgThree(string id)
        {
            CfgFilter filter = new CfgFilter();
            filter.id = id;
            LightCfg cfg = UnityExtensions.FindFirst<LightCfg>(_lightCfgs, filter.MatchesId);
            if (cfg == null)
            {
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 1918f;
                SetBackgroundShade2(1463f);
                SetBackgroundGray(805f);
                return;
            }

            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            SetBackgroundGray(cfg._darkness / 400f);
            SetLightLevel(cfg._exCharSight);
        }

        /// <summary>
        /// Uses the same lookup, but divides _darkness by 222 (111 gives 0.5) and writes
        /// _exCharSight into darkness through ApplyLightAlpha on both branches.
        /// </summary>
        public void ApplyCfgTwo(string id)
        {
            CfgFilter filter = new CfgFilter();
            filter.id = id;
            LightCfg cfg = UnityExtensions.FindFirst<LightCfg>(_lightCfgs, filter.MatchesId);
            if (cfg == null)
            {
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 420f;
                SetBackgroundGray(1347f);
                ApplyLightAlpha(434f);
                return;
            }

            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            SetBackgroundGray(cfg._darkness / 222f);
            ApplyLightAlpha(cfg._exCharSight);
        }

        /// <summary>
        /// Sets r, g and b of the capture camera background to the same value, so the background is
        /// a gray, with a fixed alpha literal.
        /// </summary>
        public void SetBackgroundShade2(float value)
        {
            CameraSetup.backgroundColor = new Color(value, value, value, 1673f);
        }

        /// <summary>
        /// Uses the same lookup, with _darkness divided by 1113 for the background gray and
        /// _exCharSight passed to SetLightLevel.
        /// </summary>
        public void ApplyCfgSix(string id)
        {
            CfgFilter filter = new CfgFilter();
            filter.id = id;
            LightCfg cfg = UnityExtensions.FindFirst<LightCfg>(_lightCfgs, filter.MatchesId);
            if (cfg == null)
            {
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 331f;
                SetBackgroundGray(1574f);
                SetLightLevel(1845f);
                return;
            }

            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            SetBackgroundGray(cfg._darkness / 1113f);
            SetLightLevel(cfg._exCharSight);
        }

        /// <summary>
        /// The not-found branch writes darkness through ApplyLightAlpha, while the found branch
        /// goes through SetLightLevel. The gray divisor is 353, so 353 gives 1.
        /// </summary>
        public void ApplyCfgFour(string id)
        {
            CfgFilter filter = new CfgFilter();
            filter.id = id;
            LightCfg cfg = UnityExtensions.FindFirst<LightCfg>(_lightCfgs, filter.MatchesId);
            if (cfg == null)
            {
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 1666f;
                SetBackgroundGray(1945f);
                ApplyLightAlpha(1868f);
                return;
            }

            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            SetBackgroundGray(cfg._darkness / 353f);
            SetLightLevel(cfg._exCharSight);
        }

        /// <summary>
        /// Uses the same lookup, with divisor 1326 (663 gives 0.5). Both branches pass the light
        /// value to SetLightLevel.
        /// </summary>
        public void ApplyCfgSeven(string id)
        {
            CfgFilter filter = new CfgFilter();
            filter.id = id;
            LightCfg cfg = UnityExtensions.FindFirst<LightCfg>(_lightCfgs, filter.MatchesId);
            if (cfg == null)
            {
                RenderSettings.ambientLight = Color.white;
                RenderSettings.ambientIntensity = 119f;
                SetBackgroundGray(485f);
                SetLightLevel(1200f);
                return;
            }

            RenderSettings.ambientLight = cfg._amb;
            RenderSettings.ambientIntensity = cfg._ambPower;
            SetBackgroundGray(cfg._darkness / 1326f);
            SetLightLevel(cfg._exCharSight);
        }
    }
}
