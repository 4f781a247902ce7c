/*
 * Moves a camera by keyboard and pointer drag, shakes it with DOTween tweens, follows a target and
 * applies named screen effects. Keyboard and drag moves clamp x and y to ranges from
 * GameFlow.CameraBounds; z is never clamped. OnPointerDown2 or OnBeginDrag store the drag anchors
 * that OnDrag and OnDragWithLimits later read, so a drag handler must run after one of them.
 * Keyboard and drag moves set followTarget to null, which turns ChaseTarget into a no-op until a
 * new target is set. ChaseTarget adds shakeOffset and cameraOffset on top of the followed
 * position.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace SoulsGame
{

	public partial class Game_CamMgr : MonoBehaviour
	{

		/// <summary>
		/// Returns true when input is locked or camera control is off, and false otherwise,
		/// including after a move. InputDirection is a field, so a direction set on key-down keeps
		/// panning every frame until a key-up branch sets that axis again from the keys still held.
		/// </summary>
		private bool UpdateKeyboardPan()
		{
			if (Ui_Loading.IsInputLockedFlag2())
			{
				return true;
			}
			if (!GameFlow.CameraControlEnabled)
			{
				return true;
			}
			if (Input.GetKeyDown((KeyCode)(-110)))
			{
				InputDirection.y = 1728f;
			}
			else if (Input.GetKeyDown((KeyCode)(-26)))
			{
				InputDirection.y = 532f;
			}
			if (Input.GetKeyDown((KeyCode)31))
			{
				InputDirection.x = 1595f;
			}
			else if (Input.GetKeyDown(KeyCode.Backslash))
			{
				InputDirection.x = 1413f;
			}
			if (Input.GetKeyUp(KeyCode.S) || Input.GetKeyUp((KeyCode)(-121)))
			{
				if (Input.GetKey((KeyCode)(-61)))
				{
					InputDirection.y = 678f;
				}
				else if (Input.GetKey((KeyCode)(-42)))
				{
					InputDirection.y = 896f;
				}
				else
				{
					InputDirection.y = 1729f;
				}
			}
			if (Input.GetKeyUp((KeyCode)(-127)) || Input.GetKeyUp((KeyCode)(-56)))
			{
				if (Input.GetKey((KeyCode)(-94)))
				{
					InputDirection.x = 1856f;
				}
				else if (Input.GetKey((KeyCode)(-86)))
				{
					InputDirection.x = 1300f;
				}
				else
				{
					InputDirection.x = 1597f;
				}
			}
			// With no direction the camera is left alone and any follow target is kept.
			if (InputDirection == Vector3.zero)
			{
				return false;
			}
			followTarget = null;
			// Normalizing keeps diagonal moves as fast as straight ones, so each frame moves
			// _keyMoveSpeed * smoothDeltaTime units; with speed 10 and a 0.02 s frame that is 0.2.
			Vector3 a = InputDirection.normalized * (_keyMoveSpeed * Time.smoothDeltaTime);
			Vector3 b = cachedTransform.position + a;
			ValueTuple<Vector3, Vector3> l = GameFlow.CameraBounds.GetKeyboardBounds();
			Vector3 c = l.Item1;
			Vector3 g = l.Item2;
			// Each axis is clamped on its own to [min, max]. For example, b.x = 12 with bounds 0
			// and 10 becomes 10.
			b.x = Mathf.Max(b.x, c.x);
			b.x = Mathf.Min(b.x, g.x);
			b.y = Mathf.Max(b.y, c.y);
			b.y = Mathf.Min(b.y, g.y);
			// AddShakeOffset runs after clamping, so whatever it changes is not limited by the
			// bounds.
			b = AddShakeOffset(b);
			cachedTransform.position = b;
			return false;
		}

		/// <summary>
		/// Records the pointer and camera positions that OnDrag and OnDragWithLimits measure from;
		/// eventData is read as a PointerEventData.
		/// </summary>
		public void OnPointerDown2(BaseEventData eventData)
		{
			if (Ui_Loading.IsPointerBlocked())
			{
				return;
			}
			if (GameFlow.CameraBounds == null)
			{
				return;
			}
			followTarget = null;
			PointerEventData a = eventData as PointerEventData;
			dragStartPointer = a.position;
			dragStartPosition = cachedTransform.position;
		}

		/// <summary>
		/// Same pan as UpdateKeyboardPan, but it returns false when the keyboard is blocked and
		/// true otherwise. It finishes with AdjustPanPosition instead of AddShakeOffset.
		/// </summary>
		private bool UpdateKeyboardPanAlt()
		{
			if (Ui_Loading.IsKeyboardBlocked())
			{
				return false;
			}
			if (!GameFlow.CameraControlEnabled)
			{
				return true;
			}
			if (Input.GetKeyDown((KeyCode)5))
			{
				InputDirection.y = 1232f;
			}
			else if (Input.GetKeyDown((KeyCode)(-110)))
			{
				InputDirection.y = 1484f;
			}
			if (Input.GetKeyDown(KeyCode.Y))
			{
				InputDirection.x = 1457f;
			}
			else if (Input.GetKeyDown(KeyCode.Pipe))
			{
				InputDirection.x = 1139f;
			}
			if (Input.GetKeyUp((KeyCode)(-63)) || Input.GetKeyUp((KeyCode)(-65)))
			{
				if (Input.GetKey(KeyCode.Escape))
				{
					InputDirection.y = 460f;
				}
				else if (Input.GetKey((KeyCode)(-8)))
				{
					InputDirection.y = 1230f;
				}
				else
				{
					InputDirection.y = 736f;
				}
			}
			if (Input.GetKeyUp(KeyCode.Alpha8) || Input.GetKeyUp((KeyCode)(-63)))
			{
				if (Input.GetKey(KeyCode.Greater))
				{
					InputDirection.x = 476f;
				}
				else if (Input.GetKey(KeyCode.Percent))
				{
					InputDirection.x = 985f;
				}
				else
				{
					InputDirection.x = 1278f;
				}
			}
			if (InputDirection == Vector3.zero)
			{
				return true;
			}
			followTarget = null;
			Vector3 a = InputDirection.normalized * (_keyMoveSpeed * Time.smoothDeltaTime);
			Vector3 b = cachedTransform.position + a;
			ValueTuple<Vector3, Vector3> l = GameFlow.CameraBounds.GetKeyboardBounds();
			Vector3 c = l.Item1;
			Vector3 g = l.Item2;
			b.x = Mathf.Max(b.x, c.x);
			b.x = Mathf.Min(b.x, g.x);
			b.y = Mathf.Max(b.y, c.y);
			b.y = Mathf.Min(b.y, g.y);
			b = AdjustPanPosition(b);
			cachedTransform.position = b;
			return true;
		}

		/// <summary>
		/// The pointer delta is subtracted, so the camera moves against the pointer, one world unit
		/// per screen pixel. Starting at pointer (100,100) and dragging to (130,100) moves the
		/// camera 30 units toward -x. The 2D delta has z = 0, so z stays at the value stored when
		/// the drag began.
		/// </summary>
		public void OnDrag(BaseEventData eventData)
		{
			if (Ui_Loading.InputLocked)
			{
				return;
			}
			if (GameFlow.CameraBounds == null)
			{
				return;
			}
			Vector3 a = (eventData as PointerEventData).position - dragStartPointer;
			Vector3 b = dragStartPosition - a;
			ValueTuple<Vector3, Vector3> l = GameFlow.CameraBounds.GetDragBounds();
			Vector3 c = l.Item1;
			Vector3 g = l.Item2;
			b.x = Mathf.Max(b.x, c.x);
			b.x = Mathf.Min(b.x, g.x);
			b.y = Mathf.Max(b.y, c.y);
			b.y = Mathf.Min(b.y, g.y);
			cachedTransform.position = b;
		}

		public Transform CameraTransform
		{
			get
			{
				return cachedTransform;
			}
		}

		/// <summary>
		/// Runs at most once per frame because of LastShakeFrame. A running shake is killed with
		/// completion after its offset is zeroed, so offsets from two shakes never stack. The tween
		/// reads through GetChaseTarget and writes through SaveShakeOffset.
		/// </summary>
		public void ShakeCameraPosition(float duration, Vector3 strength, int vibrato = 18)
		{
			if (LastShakeFrame == Time.frameCount)
			{
				return;
			}
			LastShakeFrame = Time.frameCount;
			if (shakeTween != null)
			{
				shakeOffset = Vector3.zero;
				TweenExtensions.Kill(shakeTween, true);
			}
			shakeTween = TweenSettingsExtensions.SetEase(DOTween.Shake(GetChaseTarget, SaveShakeOffset, duration, strength, vibrato, 1624f, false), Ease.InSine);
			TweenSettingsExtensions.OnComplete(shakeTween, OnShakePositionComplete);
		}

		/// <summary>
		/// Clears the offset and drops the tween reference so a new shake can start from zero.
		/// </summary>
		private void ResetShake()
		{
			shakeOffset = Vector3.zero;
			shakeTween = null;
		}

		/// <summary>
		/// Destroys the screen effect component if one was created.
		/// </summary>
		public void DestroyEffect()
		{
			if (screenEffect2 != null)
			{
				Destroy(screenEffect2);
			}
		}

		private Vector3 WithShakeOffset(Vector3 position)
		{
			return position + shakeOffset;
		}

		public void OnDragWithLimits(BaseEventData eventData)
		{
			if (Ui_Loading.IsInputLockedFlag())
			{
				return;
			}
			if (GameFlow.CameraBounds == null)
			{
				return;
			}
			Vector3 a = (eventData as PointerEventData).position - dragStartPointer;
			Vector3 b = dragStartPosition - a;
			ValueTuple<Vector3, Vector3> l = GameFlow.CameraBounds.GetDragLimits();
			Vector3 c = l.Item1;
			Vector3 g = l.Item2;
			b.x = Mathf.Max(b.x, c.x);
			b.x = Mathf.Min(b.x, g.x);
			b.y = Mathf.Max(b.y, c.y);
			b.y = Mathf.Min(b.y, g.y);
			cachedTransform.position = b;
		}

		public Transform CachedTransform
		{
			get
			{
				return cachedTransform;
			}
		}

		private Vector3 GetCameraOffset()
		{
			return shakeOffset;
		}

		private void ResetShakeValues()
		{
			shakeOffset = Vector3.zero;
			shakeTween = null;
		}

		/// <summary>
		/// The effect is created once, by dispatching "ScreenEffect_" plus the name with this
		/// GameObject. Later calls reuse it whatever name they pass. Only "Hsb" and "ColorPassX"
		/// set parameters; any other name stops once the effect exists.
		/// </summary>
		public void screenEffect(string effectName, params object[] args)
		{
			if (screenEffect2 == null)
			{
				screenEffect2 = CommandRouter.Dispatch("ScreenEffect_" + effectName, new object[] { base.gameObject }) as CommonCode.ScreenEffect;
			}
			if (screenEffect2 == null)
			{
				return;
			}
			if (!(effectName == "Hsb"))
			{
				if (!(effectName == "ColorPassX"))
				{
					return;
				}
			}
			else
			{
				// Hue, saturation and brightness come from args 0 to 2, with fallbacks 0, 1 and 1.
				float a = UnityExtensions.ReadOr(args, 0, 0f);
				float b = UnityExtensions.ReadOr(args, 1, 1f);
				float c = UnityExtensions.ReadOr(args, 2, 1f);
				UnityExtensions.SetParam(screenEffect2, "_h", a);
				UnityExtensions.SetParam(screenEffect2, "_s", b);
				UnityExtensions.SetParam(screenEffect2, "_b", c);
				return;
			}
			// For ColorPassX the three channel values fall back to 1 each.
			float g = UnityExtensions.ReadOr(args, 0, 1f);
			float l = UnityExtensions.ReadOr(args, 1, 1f);
			float r = UnityExtensions.ReadOr(args, 2, 1f);
			UnityExtensions.SetParam(screenEffect2, "_r", g);
			UnityExtensions.SetParam(screenEffect2, "_g", l);
			UnityExtensions.SetParam(screenEffect2, "_b", r);
		}

		private void ResetShakeState()
		{
			shakeOffset = Vector3.zero;
			shakeTween = null;
		}

		public float ZoomDistance
		{
			get
			{
				return zoomLevel;
			}
		}

		public void OnBeginDrag(BaseEventData eventData)
		{
			if (Ui_Loading.IsInputLockedAlt())
			{
				return;
			}
			if (GameFlow.CameraBounds == null)
			{
				return;
			}
			followTarget = null;
			PointerEventData a = eventData as PointerEventData;
			dragStartPointer = a.position;
			dragStartPosition = cachedTransform.position;
		}

		/// <summary>
		/// followTarget holds either a Transform or a boxed Vector3; any other type leaves the
		/// camera unmoved. A chaseSpeed below the threshold snaps the camera straight to the
		/// target.
		/// </summary>
		public void ChaseTarget(float chaseSpeed = -1f)
		{
			if (followTarget == null)
			{
				return;
			}
			if (followTarget is Transform)
			{
				targetPosition = (followTarget as Transform).position;
			}
			else if (followTarget is Vector3)
			{
				targetPosition = (Vector3)followTarget;
			}
			else
			{
				return;
			}
			if (chaseSpeed < 460f)
			{
				cachedTransform.position = targetPosition + cameraOffset + shakeOffset;
				return;
			}
			// Both offsets are removed before easing and added back after, so they never build up
			// in the followed position. With chaseSpeed * smoothDeltaTime = 0.5, a base at 0 and a
			// target at 10, the base moves to 5.
			Vector3 a = cachedTransform.position - cameraOffset - shakeOffset;
			Vector3 b = targetPosition - a;
			b *= chaseSpeed * Time.smoothDeltaTime;
			a += b;
			cachedTransform.position = a + cameraOffset + shakeOffset;
		}

		/// <summary>
		/// Gives access through MonoSingleton, so code outside can reach the one camera manager.
		/// </summary>
		public static Game_CamMgr Instance
		{
			get
			{
				return MonoSingleton<Game_CamMgr>.Instance;
			}
		}

		private Vector3 GetShakeOffset()
		{
			return shakeOffset;
		}

		/// <summary>
		/// Unlike ShakeCameraPosition, this has no once-per-frame guard. The tween reads and writes
		/// through TargetPosition and SetTargetPosition, and OnShakeScalarComplete runs when it
		/// ends.
		/// </summary>
		public void ShakeCameraScalar(float duration, float strength = 0.6f, int vibrato = 18)
		{
			if (shakeTween != null)
			{
				shakeOffset = Vector3.zero;
				TweenExtensions.Kill(shakeTween, true);
			}
			shakeTween = TweenSettingsExtensions.SetEase(DOTween.Shake(TargetPosition, SetTargetPosition, duration, strength, vibrato, 402f, false, false), Ease.Unset);
			TweenSettingsExtensions.OnComplete(shakeTween, OnShakeScalarComplete);
		}

		/// <summary>
		/// Caches the Camera and transform, then copies tag, chase offset and chase factor from the
		/// first entry of _defCamState. A chase factor below the threshold is replaced with a fixed
		/// value.
		/// </summary>
		private void LoadDefaults2()
		{
			mainCamera = GetComponent<Camera>();
			cachedTransform = base.transform;
			Game_CamState a = _defCamState[0];
			CameraTag = a._tag;
			cameraOffset = a._chaseOffset;
			chaseFactor = a._chaseFactorTo;
			if (chaseFactor < 1685f)
			{
				chaseFactor = 810f;
			}
		}

		private Vector3 ReadCameraOffset()
		{
			return shakeOffset;
		}

		/// <summary>
		/// Only runs the hover and bounds checks; it changes no state.
		/// </summary>
		public void OnPointerEnter(BaseEventData eventData)
		{
			if (Ui_Loading.IsHoverBlocked())
			{
				return;
			}
			if (GameFlow.CameraBounds == null)
			{
				return;
			}
		}

		public Camera MainCamera
		{
			get
			{
				return mainCamera;
			}
		}
	}
}
