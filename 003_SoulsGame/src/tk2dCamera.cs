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

	/// <summary>World units covered by one screen pixel at the given distance from the camera.</summary>
	public float GetSizeAtDistance(float distance)
	{
		tk2dCameraSettings settings = SettingsRoot.CameraSettings;
		Camera cam = UnityCamera;
		int pixelHeight = Mathf.Max(1, cam.pixelHeight);
		if (settings.projection == tk2dCameraSettings.ProjectionMode.Perspective)
		{
			return 2f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / pixelHeight;
		}
		if (settings.orthographicType == tk2dCameraSettings.OrthographicType.PixelsPerMeter)
		{
			return 1f / settings.orthographicPixelsPerMeter;
		}
		return 2f * settings.orthographicSize / pixelHeight;
	}

	/// <summary>The visible area at the current screen size.</summary>
	public Rect ScreenExtents
	{
		get { return ExtentsFor(UnityCamera.pixelWidth, UnityCamera.pixelHeight); }
	}

	/// <summary>The area the native resolution covers.</summary>
	public Rect NativeScreenExtents
	{
		get { return ExtentsFor(SettingsRoot.nativeResolutionWidth, SettingsRoot.nativeResolutionHeight); }
	}

	private Rect ExtentsFor(float pixelWidth, float pixelHeight)
	{
		float unit = GetSizeAtDistance(1f);
		float w = pixelWidth * unit;
		float h = pixelHeight * unit;
		return new Rect(-w / 2f, -h / 2f, w, h);
	}
}
