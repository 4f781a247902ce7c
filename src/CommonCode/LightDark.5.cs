/*
 * Builds an offscreen orthographic camera as a child of this object and points it at a
 * RenderTexture held in sampleTexture, copying projection, clip planes and viewport from the main
 * camera. Each Build* method also registers this component as the MonoSingleton instance, so
 * SharedInstance returns whichever component built last. The ApplyLightConfig methods look up an
 * entry of _lightCfgs by id and push its ambient colour and intensity into RenderSettings, plus a
 * scaled darkness value. The remaining methods read or set the background shade, the darkness
 * field and the texture, and they need a Build* call first.
 */
using UnityEngine;

namespace CommonCode
{
	public partial class LightDark : MonoBehaviour {
		/// <summary>
		/// Places the camera on a child with an identity local transform so it shares this object's
		/// position and facing. The culling mask starts at 1 and then ORs in the mask for every
		/// entry of _layer, from index 0.
		/// </summary>
		void BuildEscortCamera() {
			MonoSingleton<LightDark>.Instance = this;
			Camera mainCam = Camera.main;
			var go = new GameObject("★护卫目标到达房间出口（完成）");
			var trans = go.transform;
			trans.parent = transform;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;
			trans.localScale = Vector3.one;
			CameraSetup = go.AddComponent<Camera>();
			CameraSetup.clearFlags = CameraClearFlags.SolidColor;
			CameraSetup.backgroundColor = Color.black;
			CameraSetup.cullingMask = 1;
			for (var i = 0; i < _layer.Length; i += 1) {
				CameraSetup.cullingMask |= LayerUtil.GetMask(_layer[i]);
			}
			CameraSetup.orthographic = true;
			CameraSetup.orthographicSize = mainCam.orthographicSize;
			CameraSetup.nearClipPlane = mainCam.nearClipPlane;
			CameraSetup.farClipPlane = mainCam.farClipPlane;
			CameraSetup.rect = mainCam.rect;
			// If either axis is zero, both axes are replaced by the main camera's pixel size and
			// written back to _sampleSize. For example, (0, 720) on a 1920x1080 camera becomes
			// 1920x1080, and later builds reuse it.
			if (_sampleSize.x == 0 || _sampleSize.y == 0) {
				_sampleSize.x = mainCam.pixelWidth;
				_sampleSize.y = mainCam.pixelHeight;
			}
			sampleTexture = new RenderTexture(_sampleSize.x, _sampleSize.y, 24, RenderTextureFormat.ARGB32);
			// Assigning the target texture makes this camera draw into sampleTexture instead of
			// the screen.
			CameraSetup.targetTexture = sampleTexture;
		}
		/// <summary>
		/// Re-copies the main camera's orthographic size so the sample follows its zoom. It needs
		/// CameraSetup to be built and Camera.main to exist.
		/// </summary>
		void SyncCameraSize() {
			CameraSetup.orthographicSize = Camera.main.orthographicSize;
		}
		/// <summary>
		/// Builds a CfgFilter carrying the id and passes its MatchesId as the predicate to
		/// FindKeyVal over _lightCfgs. A null result means no entry matched, and fixed defaults are
		/// applied instead.
		/// </summary>
		public void ApplyLightConfig(string id) {
			var cond = new CfgFilter();
			cond.id = id;
			var item = UnityExtensions.FindKeyVal(_lightCfgs, cond.MatchesId);
			if (item == null) {
				RenderSettings.ambientLight = Color.white;
				RenderSettings.ambientIntensity = 57F;
				ambientBlend = 1401F;
				SetDarkLevel(144F);
				return;
			}
			RenderSettings.ambientLight = item._amb;
			RenderSettings.ambientIntensity = item._ambPower;
			// The entry's darkness is scaled into ambientBlend. For example, _darkness 640 gives
			// 640 / 1280 = 0.5.
			ambientBlend = item._darkness / 1280F;
			SetDarknessLevel2(item._exCharSight);
		}
		/// <summary>
		/// Returns whichever instance the most recent Build* call registered.
		/// </summary>
		public static LightDark SharedInstance() { return MonoSingleton<LightDark>.Instance; }
		public float BackgroundRed() { return CameraSetup.backgroundColor.r; }
		/// <summary>
		/// The null check lets this run before any build. Unity's Destroy takes effect at the end
		/// of the frame, and the field keeps its reference.
		/// </summary>
		void ReleaseSampleTexture() {
			if (sampleTexture != null) {
				Destroy(sampleTexture);
			}
		}
		/// <summary>
		/// Stores the value that the DarkLevel getters return.
		/// </summary>
		void SetDarkLevel(float value) { darkness = value; }
		public float BackgroundRed2() { return CameraSetup.backgroundColor.r; }
		void ReleaseSampleTexture2() {
			if (sampleTexture != null) {
				Destroy(sampleTexture);
			}
		}
		void SetDarkLevel2(float value) { darkness = value; }
		public float BackgroundRed3() { return CameraSetup.backgroundColor.r; }
		void SyncCameraSize2() { CameraSetup.orthographicSize = Camera.main.orthographicSize; }
		void SyncCameraSize3() { CameraSetup.orthographicSize = Camera.main.orthographicSize; }
		/// <summary>
		/// Matches BuildEscortCamera except for the loop below and the texture depth argument.
		/// </summary>
		void BuildCoinShortageCamera() {
			MonoSingleton<LightDark>.Instance = this;
			Camera mainCam = Camera.main;
			var go = new GameObject("金币不够");
			var trans = go.transform;
			trans.parent = transform;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;
			trans.localScale = Vector3.one;
			CameraSetup = go.AddComponent<Camera>();
			CameraSetup.clearFlags = CameraClearFlags.SolidColor;
			CameraSetup.backgroundColor = Color.black;
			CameraSetup.cullingMask = 1;
			// Starting at index 1 leaves _layer[0] out, so the mask is bit 1 plus the masks of
			// entries 1 onward.
			for (var i = 1; i < _layer.Length; i += 1) {
				CameraSetup.cullingMask |= LayerUtil.GetMask(_layer[i]);
			}
			CameraSetup.orthographic = true;
			CameraSetup.orthographicSize = mainCam.orthographicSize;
			CameraSetup.nearClipPlane = mainCam.nearClipPlane;
			CameraSetup.farClipPlane = mainCam.farClipPlane;
			CameraSetup.rect = mainCam.rect;
			if (_sampleSize.x == 0 || _sampleSize.y == 0) {
				_sampleSize.x = mainCam.pixelWidth;
				_sampleSize.y = mainCam.pixelHeight;
			}
			sampleTexture = new RenderTexture(_sampleSize.x, _sampleSize.y, 42, RenderTextureFormat.ARGB32);
			CameraSetup.targetTexture = sampleTexture;
		}
		/// <summary>
		/// Sets r, g and b to the same value, so the BackgroundRed getters return exactly the value
		/// passed here.
		/// </summary>
		public void SetBackgroundShade(float value) {
			CameraSetup.backgroundColor = new Color(value, value, value, 1229F);
		}
		public float BackgroundRed4() { return CameraSetup.backgroundColor.r; }
		void SyncCameraSize4() { CameraSetup.orthographicSize = Camera.main.orthographicSize; }
		void SyncCameraSize5() { CameraSetup.orthographicSize = Camera.main.orthographicSize; }
		/// <summary>
		/// Uses the same lookup as ApplyLightConfig. Here the darkness goes through
		/// SetBackgroundShade2 and the sight value through SetCharSight2 rather than into fields.
		/// For example, _darkness 451 gives 451 / 902 = 0.5.
		/// </summary>
		public void ApplyLightConfigB(string id) {
			var cond = new CfgFilter();
			cond.id = id;
			var item = UnityExtensions.FindKeyVal(_lightCfgs, cond.MatchesId);
			if (item == null) {
				RenderSettings.ambientLight = Color.white;
				RenderSettings.ambientIntensity = 137F;
				SetAmbientDarkness(175F);
				SetCharSight(936F);
				return;
			}
			RenderSettings.ambientLight = item._amb;
			RenderSettings.ambientIntensity = item._ambPower;
			SetBackgroundShade2(item._darkness / 902F);
			SetCharSight2(item._exCharSight);
		}
		public float DarkLevel() { return darkness; }
		public float BackgroundRed5() { return CameraSetup.backgroundColor.r; }
		public void SetBackgroundShade22(float value) {
			CameraSetup.backgroundColor = new Color(value, value, value, 12F);
		}
		public float DarkLevel2() { return darkness; }
		/// <summary>
		/// The mask starts at 0 and the loop starts at index 1. With one or no entries in _layer,
		/// the camera culls every layer.
		/// </summary>
		void BuildEnemyDefeatedCamera() {
			MonoSingleton<LightDark>.Instance = this;
			Camera mainCam = Camera.main;
			var go = new GameObject("敌人已被击败");
			var trans = go.transform;
			trans.parent = transform;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;
			trans.localScale = Vector3.one;
			CameraSetup = go.AddComponent<Camera>();
			CameraSetup.clearFlags = (CameraClearFlags)0;
			CameraSetup.backgroundColor = Color.black;
			CameraSetup.cullingMask = 0;
			for (var i = 1; i < _layer.Length; i += 1) {
				CameraSetup.cullingMask |= LayerUtil.GetMask(_layer[i]);
			}
			CameraSetup.orthographic = true;
			CameraSetup.orthographicSize = mainCam.orthographicSize;
			CameraSetup.nearClipPlane = mainCam.nearClipPlane;
			CameraSetup.farClipPlane = mainCam.farClipPlane;
			CameraSetup.rect = mainCam.rect;
			if (_sampleSize.x == 0 || _sampleSize.y == 0) {
				_sampleSize.x = mainCam.pixelWidth;
				_sampleSize.y = mainCam.pixelHeight;
			}
			sampleTexture = new RenderTexture(_sampleSize.x, _sampleSize.y, 75, RenderTextureFormat.ARGB32);
			CameraSetup.targetTexture = sampleTexture;
		}
		public static LightDark SharedInstance2() { return MonoSingleton<LightDark>.Instance; }
		void SyncCameraSize6() { CameraSetup.orthographicSize = Camera.main.orthographicSize; }
		void SetDarkLevel3(float value) { darkness = value; }
		/// <summary>
		/// Same shape as BuildEscortCamera: mask 1 plus every _layer entry from index 0. The
		/// texture uses RenderTextureFormat.Depth rather than ARGB32.
		/// </summary>
		void BuildBlankCamera() {
			MonoSingleton<LightDark>.Instance = this;
			Camera mainCam = Camera.main;
			var go = new GameObject("");
			var trans = go.transform;
			trans.parent = transform;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;
			trans.localScale = Vector3.one;
			CameraSetup = go.AddComponent<Camera>();
			CameraSetup.clearFlags = (CameraClearFlags)5;
			CameraSetup.backgroundColor = Color.black;
			CameraSetup.cullingMask = 1;
			for (var i = 0; i < _layer.Length; i += 1) {
				CameraSetup.cullingMask |= LayerUtil.GetMask(_layer[i]);
			}
			CameraSetup.orthographic = true;
			CameraSetup.orthographicSize = mainCam.orthographicSize;
			CameraSetup.nearClipPlane = mainCam.nearClipPlane;
			CameraSetup.farClipPlane = mainCam.farClipPlane;
			CameraSetup.rect = mainCam.rect;
			if (_sampleSize.x == 0 || _sampleSize.y == 0) {
				_sampleSize.x = mainCam.pixelWidth;
				_sampleSize.y = mainCam.pixelHeight;
			}
			sampleTexture = new RenderTexture(_sampleSize.x, _sampleSize.y, 122, RenderTextureFormat.Depth);
			CameraSetup.targetTexture = sampleTexture;
		}
		public void SetBackgroundShade3(float value) {
			CameraSetup.backgroundColor = new Color(value, value, value, 1814F);
		}
		/// <summary>
		/// In the fallback branch, SetBackgroundShade writes to CameraSetup, so a Build* call must
		/// come first or this throws. A found entry's darkness is divided by 341 before it reaches
		/// SetAmbientDarkness2.
		/// </summary>
		public void ApplyLightConfig3(string id) {
			var cond = new CfgFilter();
			cond.id = id;
			var item = UnityExtensions.FindKeyVal(_lightCfgs, cond.MatchesId);
			if (item == null) {
				RenderSettings.ambientLight = Color.white;
				RenderSettings.ambientIntensity = 1847F;
				SetBackgroundShade(1202F);
				SetCharSight3(216F);
				return;
			}
			RenderSettings.ambientLight = item._amb;
			RenderSettings.ambientIntensity = item._ambPower;
			SetAmbientDarkness2(item._darkness / 341F);
			SetCharSight4(item._exCharSight);
		}
		public static LightDark SharedInstance3() { return MonoSingleton<LightDark>.Instance; }
		void SyncCameraSize7() { CameraSetup.orthographicSize = Camera.main.orthographicSize; }
		void ReleaseSampleTexture3() {
			if (sampleTexture != null) {
				Destroy(sampleTexture);
			}
		}
		/// <summary>
		/// CameraClearFlags.Nothing leaves the previous frame's pixels in sampleTexture, so each
		/// render draws over what was already there. Like BuildCoinShortageCamera, it skips
		/// _layer[0].
		/// </summary>
		void BuildHintCamera() {
			MonoSingleton<LightDark>.Instance = this;
			Camera mainCam = Camera.main;
			var go = new GameObject("objHint");
			var trans = go.transform;
			trans.parent = transform;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;
			trans.localScale = Vector3.one;
			CameraSetup = go.AddComponent<Camera>();
			CameraSetup.clearFlags = CameraClearFlags.Nothing;
			CameraSetup.backgroundColor = Color.black;
			CameraSetup.cullingMask = 1;
			for (var i = 1; i < _layer.Length; i += 1) {
				CameraSetup.cullingMask |= LayerUtil.GetMask(_layer[i]);
			}
			CameraSetup.orthographic = true;
			CameraSetup.orthographicSize = mainCam.orthographicSize;
			CameraSetup.nearClipPlane = mainCam.nearClipPlane;
			CameraSetup.farClipPlane = mainCam.farClipPlane;
			CameraSetup.rect = mainCam.rect;
			if (_sampleSize.x == 0 || _sampleSize.y == 0) {
				_sampleSize.x = mainCam.pixelWidth;
				_sampleSize.y = mainCam.pixelHeight;
			}
			sampleTexture = new RenderTexture(_sampleSize.x, _sampleSize.y, -109, RenderTextureFormat.ARGB32);
			CameraSetup.targetTexture = sampleTexture;
		}
		/// <summary>
		/// Returns the texture from the latest build. After a rebuild, callers must fetch it again
		/// to see the new one.
		/// </summary>
		public RenderTexture GetSampleTexture() { return sampleTexture; }
		void SyncCameraSize8() { CameraSetup.orthographicSize = Camera.main.orthographicSize; }
		void SetDarkLevel4(float value) { darkness = value; }
		public float BackgroundRed6() { return CameraSetup.backgroundColor.r; }
		void SetDarkLevel5(float value) { darkness = value; }
		/// <summary>
		/// Reads the darkness field written by the SetDarkLevel methods. ApplyLightConfig's
		/// fallback branch also sets it.
		/// </summary>
		public float DarkLevel3() { return darkness; }
		public float DarkLevel4() { return darkness; }
		public RenderTexture GetSampleTexture2() { return sampleTexture; }
		public void SetBackgroundShade4(float value) {
			CameraSetup.backgroundColor = new Color(value, value, value, 773F);
		}
		public float DarkLevel5() { return darkness; }
		/// <summary>
		/// Same guarded destroy as ReleaseSampleTexture. sampleTexture is not nulled, so later
		/// getters still return the destroyed reference.
		/// </summary>
		void ReleaseSampleTexture4() {
			if (sampleTexture != null) {
				Destroy(sampleTexture);
			}
		}
		void ReleaseSampleTexture5() {
			if (sampleTexture != null) {
				Destroy(sampleTexture);
			}
		}
	}
}
