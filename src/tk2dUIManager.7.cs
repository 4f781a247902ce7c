/*
 * Finds which tk2dUIItem lies under a screen position, tracks the UI cameras used for that search,
 * and runs the per-frame input pass. Each input pass advances FrameTimer and, only while
 * inputEnabled is set, refreshes the camera order before running the single-touch or multi-touch
 * handler. After that it calls the PostUpdate subscribers and reports any nonzero axis value
 * through Progressed. Changing the touch mode while input is on turns input off and back on around
 * the change. The methods share inputEnabled, useMultiTouch, touchItems, PressedItem, uiCamera,
 * cameras and sortedCameras.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public partial class tk2dUIManager : MonoBehaviour
{
	/// <summary>
	/// Tries sortedCameras in list order and stops at the first camera that hits a collider on its
	/// raycastLayerMask, so a hit on an earlier camera hides items behind later ones. If the hit
	/// collider has no tk2dUIItem, GetComponent yields null and the search still ends. The method
	/// returns null when no camera hits anything.
	/// </summary>
	private tk2dUIItem PickItemAt(Vector2 screenPosition)
	{
		int count = sortedCameras.Count;
		int num = 0;
		tk2dUICamera tk2dUICamera = default(tk2dUICamera);
		while (num < count)
		{
			tk2dUICamera = sortedCameras[num];
			if (tk2dUICamera.raycastType == tk2dUICamera.PhysicsType.NGUI)
			{
				// lastRay and hitInfo are fields, so the last ray and hit stay readable after this
				// returns.
				lastRay = tk2dUICamera.CameraComponent.ScreenPointToRay((Vector3)screenPosition);
				// The ray length is the depth between the clip planes, for example a far plane of
				// 1000 and a near plane of 0.3 give a length of 999.7.
				if (Physics.Raycast(lastRay, out hitInfo, tk2dUICamera.CameraComponent.farClipPlane - tk2dUICamera.CameraComponent.nearClipPlane, tk2dUICamera.raycastLayerMask))
				{
					return hitInfo.collider.GetComponent<tk2dUIItem>();
				}
			}
			else if (tk2dUICamera.raycastType == tk2dUICamera.PhysicsType.Physics2D)
			{
				// The Physics2D path turns the screen point into a world point and checks for an
				// overlapping collider instead of casting a ray.
				Collider2D collider2D = Physics2D.OverlapPoint((Vector2)tk2dUICamera.CameraComponent.ScreenToWorldPoint((Vector3)screenPosition), tk2dUICamera.raycastLayerMask);
				if (collider2D != null)
				{
					return collider2D.GetComponent<tk2dUIItem>();
				}
			}
			num++;
		}
		return null;
	}

	public bool GetInputActive()
	{
		return inputEnabled;
	}

	public void SetUiCamera(Camera value)
	{
		uiCamera = value;
	}

	public bool GetMultiTouch()
	{
		return useMultiTouch;
	}

	public Camera GetCameraForObject(GameObject target)
	{
		// This is a single-bit mask for the object's layer, for example layer 8 gives 256.
		int num = 1 << target.layer;
		// Uses registration order in cameras, not sortedCameras, and the first camera whose
		// filtered mask contains the bit wins.
		int count = cameras.Count;
		int num2 = 0;
		while (num2 < count)
		{
			tk2dUICamera tk2dUICamera = cameras[num2];
			if (((int)tk2dUICamera.GetFilteredLayerMask() & num) != 0)
			{
				return tk2dUICamera.GetHostCamera();
			}
			num2++;
		}
		Debug.LogError((object)("time" + target.name));
		return null;
	}

	public static void UnregisterCamera3(tk2dUICamera camera)
	{
		cameras.Remove(camera);
	}

	private void ProcessInput()
	{
		// The timer advances every frame, even when input is disabled.
		FrameTimer.Advance();
		if (inputEnabled)
		{
			RebuildCameraList2();
			if (useMultiTouch)
			{
				ProcessMultiTouch();
			}
			else
			{
				ProcessSingleTouch();
			}
			// Subscribers run only after touch processing has updated item state for the frame.
			if (PostUpdate != null)
			{
				PostUpdate();
			}
			if (Progressed != null)
			{
				float axis = Input.GetAxis("\n\n");
				// A zero axis value is not passed on, so Progressed sees only real movement.
				if (axis != 0f)
				{
					Progressed(axis);
				}
			}
		}
	}

	/// <summary>
	/// Lock-free subscribe: the combined delegate is stored only if PostUpdate still holds the
	/// value that was read. If another thread changed it in between, the loop retries, so neither
	/// subscription is lost.
	/// </summary>
	public void AddPostUpdate(Action value)
	{
		Action action = PostUpdate;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Combine((Delegate)action2, (Delegate)value);
			action = Interlocked.CompareExchange(ref PostUpdate, value2, action2);
		}
		while (action != action2);
	}


	public tk2dUIItem GetFirstTouchItem()
	{
		// In multi-touch mode, the last entry of touchItems counts as the primary item. An empty
		// array yields null.
		if (useMultiTouch)
		{
			if (touchItems.Length > 0)
			{
				return touchItems[touchItems.Length - 1];
			}
			return null;
		}
		return PressedItem;
	}

	/// <summary>
	/// Passes uiCamera on once and then clears it, so a later call does nothing with it. Logs an
	/// error when no cameras are registered.
	/// </summary>
	private void ReleaseUiCamera()
	{
		if (uiCamera != null)
		{
			Debug.Log((object)"");
			SetupUiCamera(uiCamera);
			uiCamera = null;
		}
		if (cameras.Count == 0)
		{
			Debug.LogError((object)"抵抗:");
		}
	}

	private void AttachUiCamera(Camera camera)
	{
		// The component is added only when it is missing, so repeated calls never stack a second
		// tk2dUICamera on the camera.
		if (camera.GetComponent<tk2dUICamera>() == null)
		{
			camera.gameObject.AddComponent<tk2dUICamera>().AssignRaycastLayerMask(touchLayerMask);
		}
	}

	private void AttachUiCamera2(Camera camera)
	{
		if (camera.GetComponent<tk2dUICamera>() == null)
		{
			camera.gameObject.AddComponent<tk2dUICamera>().AssignRaycastLayerMask2(touchLayerMask);
		}
	}

	public void RegisterPostUpdate(Action value)
	{
		Action action = PostUpdate;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Combine((Delegate)action2, (Delegate)value);
			action = Interlocked.CompareExchange(ref PostUpdate, value2, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Same sequence as ProcessInput, but it calls ResortCameras, uses the alternate touch handlers
	/// and reads a different axis.
	/// </summary>
	private void ProcessSpawnInput()
	{
		FrameTimer.Advance();
		if (inputEnabled)
		{
			ResortCameras();
			if (useMultiTouch)
			{
				ProcessMultiTouchAlternate();
			}
			else
			{
				ProcessTouchAlternate();
			}
			if (PostUpdate != null)
			{
				PostUpdate();
			}
			if (Progressed != null)
			{
				float axis = Input.GetAxis("Start Random Spawns");
				if (axis != 0f)
				{
					Progressed(axis);
				}
			}
		}
	}

	private void AttachUiCamera3(Camera camera)
	{
		if (camera.GetComponent<tk2dUICamera>() == null)
		{
			camera.gameObject.AddComponent<tk2dUICamera>().AssignRaycastLayerMask3(touchLayerMask);
		}
	}

	public Camera GetUiCameraValue()
	{
		return uiCamera;
	}

	public Camera GetUiCamera()
	{
		return uiCamera;
	}

	public void SetInputActive2(bool value)
	{
		// Only a change from on to off rebuilds the camera list and resets the touch state of the
		// current mode. Every other case just stores the value.
		if (inputEnabled && !value)
		{
			RebuildCameraListFromZero();
			inputEnabled = value;
			if (useMultiTouch)
			{
				ResetMultiTouch();
				return;
			}
			ResetSingleTouch();
			return;
		}
		inputEnabled = value;
	}

	public tk2dUIItem CurrentItem => (!useMultiTouch) ? PressedItem : ((touchItems.Length == 0) ? null : touchItems[touchItems.Length - 1]);

	public tk2dUIItem GetPrimaryTouchItem()
	{
		if (useMultiTouch)
		{
			if (touchItems.Length > 0)
			{
				return touchItems[touchItems.Length - 1];
			}
			return null;
		}
		return PressedItem;
	}

	public void SetMultiTouch(bool value)
	{
		// Changing the mode while input is on disables input first, so the old mode's touch state
		// is reset before the flag flips.
		if (useMultiTouch != value && inputEnabled)
		{
			SetInputActive(false);
			useMultiTouch = value;
			SetInputActive(true);
		}
		else
		{
			useMultiTouch = value;
		}
	}

	public bool MultiTouch
	{
		get
		{
			return useMultiTouch;
		}
		set
		{
			if (useMultiTouch != value && inputEnabled)
			{
				// This goes through the InputEnabled property, so its enable and disable handling
				// runs around the mode change.
				InputEnabled = false;
				useMultiTouch = value;
				InputEnabled = true;
			}
			else
			{
				useMultiTouch = value;
			}
		}
	}

	public tk2dUIItem[] GetTouchItems()
	{
		return touchItems;
	}

	private void ReleaseUiCameraAndLog()
	{
		if (uiCamera != null)
		{
			Debug.Log((object)"");
			AttachUiCamera(uiCamera);
			uiCamera = null;
		}
		if (cameras.Count == 0)
		{
			Debug.LogError((object)"fadeOut");
		}
	}

	public bool GetMultiTouch2()
	{
		return useMultiTouch;
	}

	private void AttachUiCamera4(Camera camera)
	{
		if (camera.GetComponent<tk2dUICamera>() == null)
		{
			camera.gameObject.AddComponent<tk2dUICamera>().AssignRaycastLayerMask4(touchLayerMask);
		}
	}


	public void SetMultiTouch2(bool value)
	{
		if (useMultiTouch != value && inputEnabled)
		{
			InputEnabled = false;
			useMultiTouch = value;
			InputEnabled = true;
		}
		else
		{
			useMultiTouch = value;
		}
	}

	public void AddPostUpdate2(Action value)
	{
		Action action = PostUpdate;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Combine((Delegate)action2, (Delegate)value);
			action = Interlocked.CompareExchange(ref PostUpdate, value2, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Same search as PickItemAt, but it reads the camera, layer masks and raycast type through
	/// accessor methods.
	/// </summary>
	private tk2dUIItem PickItemAtPosition(Vector2 screenPosition)
	{
		int count = sortedCameras.Count;
		int num = 0;
		tk2dUICamera tk2dUICamera = default(tk2dUICamera);
		while (num < count)
		{
			tk2dUICamera = sortedCameras[num];
			if (tk2dUICamera.GetRaycastType() == tk2dUICamera.PhysicsType.NGUI)
			{
				lastRay = tk2dUICamera.GetCamera().ScreenPointToRay((Vector3)screenPosition);
				if (Physics.Raycast(lastRay, out hitInfo, tk2dUICamera.GetCamera2().farClipPlane - tk2dUICamera.GetCamera3().nearClipPlane, tk2dUICamera.GetRaycastLayerMask()))
				{
					return hitInfo.collider.GetComponent<tk2dUIItem>();
				}
			}
			else if (tk2dUICamera.GetRaycastType2() == tk2dUICamera.PhysicsType.Physics2D)
			{
				Collider2D collider2D = Physics2D.OverlapPoint((Vector2)tk2dUICamera.GetCamera4().ScreenToWorldPoint((Vector3)screenPosition), tk2dUICamera.GetRaycastLayerMask2());
				if (collider2D != null)
				{
					return collider2D.GetComponent<tk2dUIItem>();
				}
			}
			num++;
		}
		return null;
	}
}
