using UnityEngine;

/// <summary>
/// Projection settings of a tk2dCamera: orthographic by pixels per meter or by orthographic size,
/// or perspective.
/// </summary>
[System.Serializable]
public class tk2dCameraSettings
{
	public enum ProjectionMode { Orthographic, Perspective }

	public enum OrthographicType { PixelsPerMeter, OrthographicSize }

	public ProjectionMode projection = ProjectionMode.Orthographic;
	public OrthographicType orthographicType = OrthographicType.PixelsPerMeter;
	public float orthographicPixelsPerMeter = 100f;
	public float orthographicSize = 1f;
}

/// <summary>
/// A camera laid out for sprites: its visible area follows the settings and the native
/// resolution the game is made for. Extents are in the camera's local units, centred on it.
/// </summary>
[AddComponentMenu("2D Toolkit/Camera/tk2dCamera")]
[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
	private static tk2dCamera inst;

	[SerializeField]
	private tk2dCameraSettings cameraSettings = new tk2dCameraSettings();

	/// <summary>Another tk2dCamera whose settings this one uses.</summary>
	public tk2dCamera InheritConfig = null;

	public int nativeResolutionWidth = 960;
	public int nativeResolutionHeight = 640;

	/// <summary>Tried in order against the screen size: the first that matches scales and places
	/// the view. With none matching, one native pixel is one screen pixel, centred.</summary>
	public tk2dCameraResolutionOverride[] resolutionOverride = new tk2dCameraResolutionOverride[0];

	/// <summary>The first live tk2dCamera.</summary>
	public static tk2dCamera Instance
	{
		get
		{
			if (inst == null)
			{
				inst = UnityEngine.Object.FindObjectOfType<tk2dCamera>();
			}
			return inst;
		}
	}

	public tk2dCameraSettings CameraSettings
	{
		get { return cameraSettings; }
	}

	/// <summary>The camera whose settings apply: the inherited one, else this.</summary>
	public tk2dCamera SettingsRoot
	{
		get { return (InheritConfig == null || InheritConfig == this) ? this : InheritConfig.SettingsRoot; }
	}

	private Camera UnityCamera
	{
		get { return GetComponent<Camera>(); }
	}

	private void Awake()
	{
		if (inst == null)
		{
			inst = this;
		}
	}

	private void OnDestroy()
	{
		if (inst == this)
		{
			inst = null;
		}
	}

	/// <summary>The override of the settings root that matches the screen, or null.</summary>
	public tk2dCameraResolutionOverride CurrentResolutionOverride
	{
		get
		{
			foreach (tk2dCameraResolutionOverride o in SettingsRoot.resolutionOverride)
			{
				if (o != null && o.Match(UnityCamera.pixelWidth, UnityCamera.pixelHeight))
				{
					return o;
				}
			}
			return null;
		}
	}

	/// <summary>Screen pixels per native pixel, across and up, under the current override.</summary>
	public Vector2 ScreenScale
	{
		get
		{
			tk2dCameraResolutionOverride o = CurrentResolutionOverride;
			if (o == null)
			{
				return Vector2.one;
			}
			float across = (float)UnityCamera.pixelWidth / SettingsRoot.nativeResolutionWidth;
			float up = (float)UnityCamera.pixelHeight / SettingsRoot.nativeResolutionHeight;
			float s = 1f;
			switch (o.autoScaleMode)
			{
				case tk2dCameraResolutionOverride.AutoScaleMode.FitWidth: s = across; break;
				case tk2dCameraResolutionOverride.AutoScaleMode.FitHeight: s = up; break;
				case tk2dCameraResolutionOverride.AutoScaleMode.FitVisible: s = Mathf.Min(across, up); break;
				case tk2dCameraResolutionOverride.AutoScaleMode.Fill: s = Mathf.Max(across, up); break;
				case tk2dCameraResolutionOverride.AutoScaleMode.StretchToFit: return new Vector2(across, up) * o.scale;
				// The largest power of two that still fits (1/2, 1, 2, 4 ...).
				case tk2dCameraResolutionOverride.AutoScaleMode.ClosestMultipleOfTwo: s = Mathf.Pow(2f, Mathf.Floor(Mathf.Log(Mathf.Min(across, up), 2f))); break;
				// Whole screen pixels per native pixel; a smaller screen shows more at 1.
				case tk2dCameraResolutionOverride.AutoScaleMode.PixelPerfect: s = Mathf.Max(1f, Mathf.Floor(Mathf.Min(across, up))); break;
			}
			return new Vector2(s, s) * o.scale;
		}
	}

	/// <summary>World units covered by one screen pixel at the given distance from the camera.</summary>
	public float GetSizeAtDistance(float distance)
	{
		tk2dCameraSettings settings = SettingsRoot.CameraSettings;
		Camera cam = UnityCamera;
		if (settings.projection == tk2dCameraSettings.ProjectionMode.Perspective)
		{
			return 2f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Max(1, cam.pixelHeight);
		}
		return NativePixelSize / ScreenScale.y;
	}

	/// <summary>World units of one native pixel: by pixels per meter, or the orthographic size
	/// as half the native height.</summary>
	private float NativePixelSize
	{
		get
		{
			tk2dCameraSettings settings = SettingsRoot.CameraSettings;
			if (settings.orthographicType == tk2dCameraSettings.OrthographicType.PixelsPerMeter)
			{
				return 1f / settings.orthographicPixelsPerMeter;
			}
			return 2f * settings.orthographicSize / Mathf.Max(1, SettingsRoot.nativeResolutionHeight);
		}
	}

	/// <summary>The visible area at the current screen size: centred, or from the lower left
	/// with a Constant fit; moved by the override's offset (native pixels).</summary>
	public Rect ScreenExtents
	{
		get
		{
			if (SettingsRoot.CameraSettings.projection == tk2dCameraSettings.ProjectionMode.Perspective)
			{
				return ExtentsFor(UnityCamera.pixelWidth, UnityCamera.pixelHeight, GetSizeAtDistance(1f));
			}
			Vector2 scale = ScreenScale;
			float unit = NativePixelSize;
			Rect r = ExtentsFor(UnityCamera.pixelWidth / scale.x, UnityCamera.pixelHeight / scale.y, unit);
			tk2dCameraResolutionOverride o = CurrentResolutionOverride;
			if (o != null)
			{
				if (o.fitMode == tk2dCameraResolutionOverride.FitMode.Constant)
				{
					r.center = r.size / 2f;
				}
				r.center -= o.offsetPixels * unit;
			}
			return r;
		}
	}

	/// <summary>The area the native resolution covers.</summary>
	public Rect NativeScreenExtents
	{
		get
		{
			bool perspective = SettingsRoot.CameraSettings.projection == tk2dCameraSettings.ProjectionMode.Perspective;
			return ExtentsFor(SettingsRoot.nativeResolutionWidth, SettingsRoot.nativeResolutionHeight, perspective ? GetSizeAtDistance(1f) : NativePixelSize);
		}
	}

	private Rect ExtentsFor(float pixelWidth, float pixelHeight, float unit)
	{
		float w = pixelWidth * unit;
		float h = pixelHeight * unit;
		return new Rect(-w / 2f, -h / 2f, w, h);
	}

	/// <summary>An orthographic camera shows the visible height of its extents.</summary>
	private void Update()
	{
		if (SettingsRoot.CameraSettings.projection == tk2dCameraSettings.ProjectionMode.Orthographic)
		{
			UnityCamera.orthographic = true;
			UnityCamera.orthographicSize = ScreenExtents.height / 2f;
		}
	}
}
