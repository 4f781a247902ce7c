/*
 * Feeds fog, sky-fog and animation values from the inspector into global shader properties so that
 * every shader can read them. Awake sets the time vector, the camera clear colour and the noise
 * texture once. Update then recomputes four sine waves and pushes them every frame, together with
 * the clear colour and all fog settings. The properties and Get/Set methods only change the
 * fields, so shaders see a new value at the next Update.
 */
using UnityEngine;

namespace SoulsGame {
		/// <summary>
		/// Update also runs in the editor, so inspector tweaks reach shaders without entering Play
		/// mode.
		/// </summary>
		[ExecuteInEditMode]
		public class Game_ShaderVals : MonoBehaviour {
			[Range(0f, 3f)]
			[SerializeField]
			private float _fogDensity = 1f;
			[SerializeField]
			[TooltipAttribute(tooltip : "x = heightStart / y = heightLen / z = disStart / w = disLen")]
			private Vector4 _fogRange = new Vector4(x : -2f, y : 2f, z : 30f, w : 20f);
			[Range(0f, 1f)]
			[SerializeField]
			private float _skyFogDensity = 0f;
			[SerializeField]
			private Color _skyFogColor = Color.gray;
			[Range(0f, 1f)]
			[SerializeField]
			private float _skyFogType = 0f;
			[Range(-10f, 10f)]
			[SerializeField]
			private float _skyFogSpd = 1f;
			[SerializeField]
			private Texture2D _noiseTex;
			/// <summary>
			/// Holds four sine waves of unscaled time, one in each component.
			/// </summary>
			private Vector4 _sinTime;
			
			private void Awake() {
				Shader.SetGlobalVector(name : "_gSinTime", value : _sinTime);
				Shader.SetGlobalColor(name : "_gCamClear", value : Camera.main.backgroundColor);
				// The noise texture is only sent here, so assigning _noiseTex later does not reach
				// shaders.
				Shader.SetGlobalTexture(name : "_gNoiseTex", value : _noiseTex);
			}
			private void Update() {
				// The frequencies are 1, 1.25, 1.5 and 2 times time, so the components drift out
				// of phase. Unscaled time keeps them moving while timeScale is 0.
				_sinTime.x = Mathf.Sin(f : Time.unscaledTime);
				_sinTime.y = Mathf.Sin(f : Time.unscaledTime * 1.25f);
				_sinTime.z = Mathf.Sin(f : Time.unscaledTime * 1.5f);
				_sinTime.w = Mathf.Sin(f : Time.unscaledTime * 2f);
				Shader.SetGlobalVector(name : "_gSinTime", value : _sinTime);
				Shader.SetGlobalColor(name : "_gCamClear", value : Camera.main.backgroundColor);
				Shader.SetGlobalFloat(name : "_gFogDensity", value : _fogDensity);
				Shader.SetGlobalVector(name : "_gFogRange", value : _fogRange);
				Shader.SetGlobalFloat(name : "_gSkyFogDensity", value : _skyFogDensity);
				Shader.SetGlobalColor(name : "_gSkyFogColor", value : _skyFogColor);
				Shader.SetGlobalFloat(name : "_gSkyFogType", value : _skyFogType);
				Shader.SetGlobalFloat(name : "_gSkyFogSpd", value : _skyFogSpd);
			}
			/// <summary>
			/// The setters skip the inspector Range clamps, so values outside them still reach
			/// shaders.
			/// </summary>
			public float FogDensity {
				get => _fogDensity;
				set => _fogDensity = value;
			}
			public Vector4 FogRange {
				get => _fogRange;
				set => _fogRange = value;
			}
			public float SkyFogDensity {
				get => _skyFogDensity;
				set => _skyFogDensity = value;
			}
			public Color SkyFogColor {
				get => _skyFogColor;
				set => _skyFogColor = value;
			}
			public float SkyFogType { get { return _skyFogType; } set { _skyFogType = value; } }
			public float SkyFogSpd {
				get => _skyFogSpd;
				set => _skyFogSpd = value;
			}
			/// <summary>
			/// These methods read or write the same fields as the properties above.
			/// </summary>
			public float GetFogDensity() => _fogDensity;
			public float GetFogDensityB() => _fogDensity;
			public void SetFogDensityA(float value) => _fogDensity = value;
			public void SetFogRange(Vector4 value) => _fogRange = value;
			public void SetFogRangeB(Vector4 value) => _fogRange = value;
			public float GetSkyFogDensityA() => _skyFogDensity;
			public float GetSkyFogDensityB() => _skyFogDensity;
			public float GetSkyFogDensityC() => _skyFogDensity;
			public float GetSkyFogDensityD() => _skyFogDensity;
			public void GetSkyFogDensityF(float value) => _skyFogDensity = value;
			public void SetSkyFogDensityB(float value) => _skyFogDensity = value;
			public void SetSkyFogDensityC(float value) => _skyFogDensity = value;
			public Color GetSkyFogColorA() => _skyFogColor;
			public void SetSkyFogColorA(Color value) => _skyFogColor = value;
			public float GetSkyFogTypeB() => _skyFogType;
			public void SetSkyFogType(float value) => _skyFogType = value;
			public void SetSkyFogTypeB(float value) => _skyFogType = value;
			public void SetSkyFogTypeAlt(float value) => _skyFogType = value;
			public float GetSkyFogSpeedA() => _skyFogSpd;
			public void SetSkyFogSpeedA(float value) => _skyFogSpd = value;
			public void SetSkyFogSpeedB(float value) => _skyFogSpd = value;
		}
}
