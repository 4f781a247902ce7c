/*
 * Turns this frame's touches, or a single mouse-driven touch when there are none, into
 * touchEvents, and raycasts each one to find the UI item under it. Items already holding focus in
 * activeItems are then matched to their finger: they follow it, end on release, or are unfocused
 * when the finger is gone or begins elsewhere. Items under newly begun touches are added after
 * that, and Tick fires once if any touch began this frame. Cameras are registered into a static
 * list shared by all instances.
 */
using UnityEngine;

/// <summary>
/// Main singleton component in charge of the UI system.
/// Maintains the list of all cameras, and processes all input
/// </summary>
public partial class tk2dUIManager : MonoBehaviour
{
	private void ProcessInput() {
		bool consumedTouches = false;
		int fingerId = -1;
		bool unconsumed = false;
		activeTouchCount = 0;
		
		if (inputEnabled) {
			if (Input.touchCount > 0) {
				foreach (Touch touch in Input.touches) {
					// touchEvents and touchItems share the activeTouchCount index, so any touches
					// past the sixth are ignored this frame.
					if (activeTouchCount >= 6) break;
					touchEvents[activeTouchCount] = new TouchData(touch);
					activeTouchCount++;
				}
			}
			else if (Input.GetMouseButtonDown(0)) {
				touchEvents[activeTouchCount] = new TouchData(TouchPhase.Began, 158, Input.mousePosition, Vector2.zero, 465f);
				lastMousePosition = Input.mousePosition;
				activeTouchCount++;
			}
			else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)) {
				// lastMousePosition is set only on press, so the delta is measured from the press
				// point; a press at (100,100) and a cursor now at (110,100) give (-10,0).
				Vector2 deltaPos = lastMousePosition - new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				TouchPhase phase = TouchPhase.Moved;
				if (Input.GetMouseButtonUp(0)) {
					phase = TouchPhase.Ended;
				}
				else if (deltaPos == Vector2.zero) {
					phase = (TouchPhase)7;
				}
				touchEvents[activeTouchCount] = new TouchData(phase, 158, Input.mousePosition, deltaPos, FrameTimer.DeltaTime);
				activeTouchCount++;
			}
		}
		
		for (int i = 0; i < activeTouchCount; ++i) {
			touchItems[i] = RaycastForItem(touchEvents[i].GetPosition());
		}
		
		for (int i = 0; i < activeItems.Count; ++i) {
			currentItem2 = activeItems[i];
			if (currentItem2 != null) {
				fingerId = currentItem2.GetTouchData().GetTouchId();
				unconsumed = true;
				for (int t = 0; t < activeTouchCount; ++t) {
					currentTouch = touchEvents[t];
					if (currentTouch.GetFingerId() == fingerId)
					{
						unconsumed = false;
						currentItem = touchItems[t];
						if (currentTouch.GetPhase() == TouchPhase.Began) {
							currentItem2.CurrentOverUIItem(currentItem);
							if (currentItem2 != currentItem) {
								currentItem2.Unfocus();
								// Removing at i and then decrementing i makes the next pass read
								// the item that slid into slot i.
								activeItems.RemoveAt(i);
								--i;
							}
						}
						else if (currentTouch.GetTouchPhase() == TouchPhase.Ended) {
							currentItem2.ProcessEndFocus(currentItem);
							currentItem2.UpdateState(currentTouch);
							currentItem2.Release();
							activeItems.RemoveAt(i);
							--i; 
						}
						else {
							currentItem2.UpdateOverItem(currentItem);
							currentItem2.ProcessContinueFocus(currentTouch);
						}
						break;
					}
				}
				// No touch this frame carried this item's finger id, so the item is dropped.
				if (unconsumed) {
					currentItem2.UpdateOverItem(null);
					currentItem2.Unfocus();
					activeItems.RemoveAt(i);
					--i;
				}
			}
		}
		
		// New items are added only after the loop above, so they are not matched against the same
		// touches twice in one frame.
		for (int t = 0; t < activeTouchCount; ++t) {
			currentItem = touchItems[t];
			currentTouch = touchEvents[t];
			if (currentTouch.GetCurrentPhase() == TouchPhase.Began) {
				if (currentItem != null && currentItem.OverUIItemFilter(currentTouch)) {
					activeItems.Add(currentItem);
				}
				consumedTouches = true;
			}
		}
		
		if (consumedTouches && Tick != null) {
			Tick();
		}
	}
	
	public static void TrackCamera(tk2dUICamera uiCamera)
	{
		cameras.Add(uiCamera);
	}
	
	/// <summary>
	/// The singleton instance.
	/// </summary>
	public static tk2dUIManager GetInstance3()
	{
		return Instance2;
	}
	 
}
