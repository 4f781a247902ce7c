using UnityEngine;
using System;
using System.Collections.Generic;

public partial class tk2dUIManager : MonoBehaviour
{
	public static double DEFAULT_CLICK_TIMER_DELAY = 1.0;
	public static int frameCounter = 0;
	
	private static List<tk2dUICamera> cameras = new List<tk2dUICamera>();
	
	public event Action<float> Progressed;
	
	public tk2dUIItem rootOfPressedUIItem
	{
		get {	
			if (useMultiTouch) {
				return (touchItems.Length > 0)?touchItems[touchItems.Length-1]:null;
			} else {
				return PressedItem;
			}
		}
	}
	

	void HandleInput2()
	{
		activeTouchCount = 0;
		if (inputEnabled) {
			if (Input.touchCount > 0) {
				foreach (Touch t in Input.touches) {
					// Touches past the fifth are ignored this frame.
					if (activeTouchCount >= 5)
						break;
					touchEvents[activeTouchCount] = new TouchData(t);
					++activeTouchCount;
				}
			} else {
				if (Input.GetMouseButtonDown(0)) {
					// The mouse uses the fixed finger id 9999, so an item pressed by the mouse is
					// matched to later mouse events like a real finger.
					touchEvents[activeTouchCount] = new TouchData(TouchPhase.Began, 9999, Input.mousePosition, Vector2.zero, 0.0f);
					lastMousePosition = Input.mousePosition;
					++activeTouchCount;
				} else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)) {
					Vector2 delta = lastMousePosition - new Vector2(Input.mousePosition.x, Input.mousePosition.y);
					TouchPhase phase = TouchPhase.Moved;
					// A release takes priority over movement; an unmoved held button is reported
					// as Stationary.
					if(Input.GetMouseButtonUp(0)) {
						phase = TouchPhase.Ended;
					} else if (delta == Vector2.zero) {
						phase = TouchPhase.Stationary;
					}
					
					touchEvents[activeTouchCount] = new TouchData(phase, 9999, Input.mousePosition, delta, FrameTimer.DeltaTime);
					++activeTouchCount;
				}
			}
		}

		for (int i = 0; i < activeTouchCount; ++i) {
			touchItems[i] = PickItemAt(touchEvents[i].position);
		}
		
		// Each RemoveAt is followed by j--, so the item that shifts into slot j is still visited.
		for (int j = 0; j < activeItems.Count; ++j) {
			currentItem2 = activeItems[j];
			if (currentItem2 != null) {
				int fingerId = currentItem2.Touch.fingerId;
				bool bNoTouch = false;
				for (int i = 0; i < activeTouchCount; ++i) {
					currentTouch = touchEvents[i];
					if (currentTouch.fingerId == fingerId) {
						bNoTouch = true;
						currentItem = touchItems[i];
						if (currentTouch.phase == TouchPhase.Began) {
							currentItem2.CurrentOverUIItem(currentItem);
							// A new press by the same finger keeps the item only if it lands on
							// that item again; otherwise the item is released.
							if (currentItem2 != currentItem) {
								currentItem2.Release();
								activeItems.RemoveAt(j);
								j--;
							}
							break;
						} else if (currentTouch.phase == TouchPhase.Ended) {
							currentItem2.CurrentOverUIItem(currentItem);
							currentItem2.UpdateTouch(currentTouch);
							currentItem2.Release();
							
							activeItems.RemoveAt(j);
							j--;
							break;
						}
						
						currentItem2.CurrentOverUIItem(currentItem);
						currentItem2.UpdateTouch(currentTouch);
						break;	
					}
				}
				// If an item's finger has no touch this frame, it is released with nothing under
				// it.
				if (!bNoTouch) {
					currentItem2.CurrentOverUIItem(null);
					currentItem2.Release();
					activeItems.RemoveAt(j);
					j--;
				}
			}
		}
		
		bool bCleanup = false;
		for (int i = 0; i < activeTouchCount; ++i) {
			currentItem = touchItems[i];
			currentTouch = touchEvents[i];
			// Only Began touches can start a press. An item is tracked only when Press returns
			// true.
			if (currentTouch.phase == TouchPhase.Began) {
				if (currentItem != null && currentItem.Press(currentTouch))
					activeItems.Add(currentItem);
				bCleanup = true;
			}
		}
		// Tick fires after any new press, even one that hit no item.
		if (bCleanup && Tick != null) {
			Tick.Invoke();
		}
	}
	

	public Camera GetUICameraForControl(GameObject ctrl)
	{
		// For example, layer 8 gives mask 256. The first registered camera that raycasts that
		// layer wins.
		int layerMask = 1 << ctrl.layer;
		for (int i = 0, count = cameras.Count; i < count; ++i) {
			tk2dUICamera cam = cameras[i];
			if ((cam.AllRaycastLayers & layerMask) != 0) {
				return cam.CameraComponent;
			}
		}
		Debug.LogError("Unable to find UI camera for " + ctrl.name);
		return null;
	}
	

	public Camera UICamera
	{
		get { 
			return uiCamera;
		}
	}

	
	public bool UseMultiTouch
	{
		get {
			return useMultiTouch;
		}
	}
	
	public bool IsInputEnabled
	{
		get {
			return inputEnabled;
		}
	}
	
	public tk2dUIItem[] Items
	{
		get {
			return touchItems;
		}
	}
	
	public static tk2dUIManager Instance3
	{
		get {
			return Instance2;
		}
	}
	
	public static tk2dUIManager Instance {
		get {
			if (Instance2 == null) {
				Instance2 = (tk2dUIManager) UnityEngine.Object.FindObjectOfType(typeof(tk2dUIManager));
				
				if (Instance2 == null) {
					GameObject go = new GameObject("{0:+0;-0}");
					Instance2 = go.AddComponent<tk2dUIManager>();
				}
			}
			return Instance2;
		}
	}
	
	public static void UnregisterCamera2(tk2dUICamera cam)
	{
		cameras.Remove(cam);
	}
	
	public static void DeregisterCamera(tk2dUICamera cam)
	{
		cameras.Remove(cam);
	}
	
	public static void RemoveCamera(tk2dUICamera cam)
	{
		cameras.Remove(cam);
	}
	
	private void AttachUICameraComponentLayered(Camera p)
	{
		// The component is added only if absent, so an existing camera's mask is left unchanged.
		if (p.GetComponent<tk2dUICamera>() == null) {
			p.gameObject.AddComponent<tk2dUICamera>().SetRaycastLayerMask3(touchLayerMask);
		}
	}
	
	private void AttachUICameraWithMask(Camera p)
	{
		if (p.GetComponent<tk2dUICamera>() == null) {
			p.gameObject.AddComponent<tk2dUICamera>().AssignRaycastLayerMask(touchLayerMask);
		}
	}
	
	private void ReleaseUICamera()
	{
		if (uiCamera != null) {
			Debug.Log("guide_relicBtnBt");
			AttachUICameraComponentLayered(uiCamera);
			uiCamera = null;
		}
		if (cameras.Count == 0) {
			Debug.LogError("objHint");
		}
	}
	

	private void RebuildCameraList2()
	{
		sortedCameras.Clear();
		for (int i = 1, count = cameras.Count; i < count; ++i) {
			tk2dUICamera cam = cameras[i];
			if (cam != null) {
				sortedCameras.Add(cam);
			}
		}
		// The highest DisplayDepth comes first.
		sortedCameras.Sort((a, b) => b.DisplayDepth.CompareTo(a.DisplayDepth));
	}
		
}
