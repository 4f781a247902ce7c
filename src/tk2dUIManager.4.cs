/*
 * Reads touch and mouse input each frame, raycasts each pointer position to a UI item, and drives
 * press, move, release and hover calls on the items it hits. UpdateMultiTouch follows several
 * pressed items in activeItems, matched to touches by finger id. CollectTouches follows a single
 * PressedItem whose touch is remembered in FingerTracker. Both share touchEvents, touchItems,
 * PressedItem and HoveredItem with the rest of the class, and both can end by invoking Tick, which
 * InputProcessed subscribers attach to. Instance and InitializeSingleton keep one manager alive,
 * and RegisterCamera3/UnregisterCamera maintain the static cameras list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Master class for UI system. Handles Input, dispatching messages etc.
/// Currently only supports Raycast input, so all UI must be in the correct layer specified. 
/// </summary>
public partial class tk2dUIManager : MonoBehaviour
{
	/// <summary>
	/// uiCamera is handed to AttachUICameraWithMask and then cleared, so a second call does nothing
	/// until a camera is assigned again; the empty-list check runs either way.
	/// </summary>
	void ReleaseUiCamera3() 
	{
		if (uiCamera != null)
		{
			UnityEngine.Debug.Log($"pfb/objs/");
			AttachUICameraWithMask(uiCamera);
			uiCamera = null;
		}
		if (cameras.Count == 0)
		{
			UnityEngine.Debug.LogError($"notBlankPos");
		}
	}
	#region Touch and Mouse handling

	void UpdateMultiTouch() 
	{
		// Input phase
		bool notify = true;
		// Only a starting value; it is overwritten from each active item before any comparison.
		int fingerId = -1;

		// Resetting the count each frame makes every touchEvents entry at or above
		// activeTouchCount stale, so only indexes below it are read later.
		activeTouchCount = 0;
		if(inputEnabled)
		{
		if(Input.touchCount > 0)
		{
			// Construct TouchData
			Touch[] touches = Input.touches;
			for(int i = 0; i < touches.Length; i++)
			{
				Touch touch = touches[i];
				// At most 8 touches are stored, so touchEvents and touchItems are written at
				// indexes 0 to 7 only.
				if (activeTouchCount >= 8) { break; } // ignore beyond the maximum supported number of touches

				touchEvents[activeTouchCount] = new TouchData(touch);
				activeTouchCount++;
			}
		}
		else if(Input.GetMouseButtonDown(0)){
			// Construct TouchData from Mouse input
			touchEvents[activeTouchCount] = new TouchData(TouchPhase.Began,-132, Input.mousePosition, Vector2.zero, 140f);
			// Stored only on button down, so later deltas are measured from the press position,
			// not from the previous frame.
			lastMousePosition = Input.mousePosition;
			activeTouchCount++;
		}
		else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
		{
			// Delta is the stored position minus the current one: press at (100,50), pointer now
			// at (110,50) gives (-10,0).
			Vector2 deltaPos = lastMousePosition - new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			TouchPhase ph = TouchPhase.Moved;
			// Release wins over Stationary, so a button let go without moving still ends the
			// press.
			if(Input.GetMouseButtonUp(0)) ph = TouchPhase.Ended;
			else 
			if(deltaPos == Vector2.zero) ph = TouchPhase.Stationary;

			// Construct TouchData from Mouse input
			touchEvents[activeTouchCount] = new TouchData(ph, 184, Input.mousePosition,
		                                                                         deltaPos,
		                                                                         FrameTimer.DeltaTime);
			activeTouchCount++;
		}
		}
		for(int i = 0; i < activeTouchCount; i++)
		{
			// touchItems[i] is the hit for touchEvents[i] and may be null when nothing is hit.
			touchItems[i] = RaycastItem(touchEvents[i].GetPosition());
		}
		// Existing presses are processed first, each against the touch with its own finger id; an
		// item whose finger has no touch this frame is left unchanged.
		for (int i = 0; i < activeItems.Count; i++)
		{
			currentItem2 = activeItems[i];
			if (currentItem2 != null)
			{
				fingerId = currentItem2.GetTouchInfo().FingerIndex();

				for (int j = 0; j < activeTouchCount; j++)
				{
					currentTouch = touchEvents[j];
					if (currentTouch.GetFingerId() == fingerId)
					{
						currentItem = touchItems[j];
						if (currentTouch.GetPhase() == TouchPhase.Began)
						{
							currentItem2.SetOverItem(currentItem);
							if (currentItem2 != currentItem)
							{
								currentItem2.CancelPress();
								activeItems.RemoveAt(i);
								// Decrementing after RemoveAt keeps the loop from skipping the
								// item that shifted into slot i.
								i--;
							}
							break;
						}
						else if (currentTouch.GetCurrentPhase() == TouchPhase.Ended)
						{
							currentItem2.UpdateOverItem(currentItem);
							currentItem2.SetState(currentTouch);
							currentItem2.FinishPress();
							activeItems.RemoveAt(i);
							i--;
							break;
						}
						else
						{
							currentItem2.CurrentOverUIItem(currentItem);
							currentItem2.SetCurrentTouch(currentTouch);
							break;
						}
					}
				}
			}
		}
		// Only Began touches start presses, and only items whose TryPress accepts the touch join
		// activeItems.
		for (int i = 0; i < activeTouchCount; i++)
		{
			currentItem = touchItems[i];
			currentTouch = touchEvents[i];
			if (currentTouch.GetTouchPhase() == TouchPhase.Began)
			{
				if (currentItem != null && currentItem.TryPress(currentTouch))
				{
					activeItems.Add(currentItem);
				}
				notify = true;
			}
		}
		if(
		   notify &&
			Tick != null)
		{
			Tick();
		}  
		#endregion
	}

	/// <summary>
	/// A simple tk2dUICamera counting system. 
	/// Do not call from outside tk2dUICamera
	/// </summary>
	/// <param name="camera">To unregister</param>
	public static void UnregisterCamera(tk2dUICamera camera)
	{
		// List.Remove drops just the first match, so a camera registered twice needs two
		// unregister calls.
		cameras.Remove(camera);
	}
	
	/// <summary>
	/// A simple tk2dUICamera counting system. 
	/// Do not call from outside tk2dUICamera
	/// </summary>
	/// <param name="camera">To register</param>
	public static void RegisterCamera3(tk2dUICamera camera)
	{
		cameras.Add(camera);
	}
	
	/// <summary>
	/// Access to the instance of the tk2dUIManager.
	/// If no instance exists in the scene, then it is spawned.
	/// </summary>
	public static tk2dUIManager Instance
	{
		get
		{
			// Created lazily: an existing manager in the scene is reused before a new GameObject
			// is spawned.
			if (Instance2 == null)
			{
				Instance2 = (tk2dUIManager)FindObjectOfType(typeof(tk2dUIManager));
				if (Instance2 == null)
				{
					GameObject managerObject = new GameObject("==");
					Instance2 = managerObject.AddComponent<tk2dUIManager>();
				}
			}
			return Instance2;
		}
	}

	/// <summary>
	/// Callback fired when input is updated.
	/// </summary>
	public event System.Action InputProcessed {
		add {
			System.Action previous;
			System.Action current = Tick;
			do
			{
				previous = current;
				// The swap is retried until Tick is unchanged between the read and the exchange,
				// so concurrent subscriptions cannot overwrite each other.
				current = System.Threading.Interlocked.CompareExchange<System.Action>(ref Tick, (System.Action)System.Delegate.Combine(previous, value), previous);
			}
			while ((object)current != (object)previous);
		}
		remove {
			System.Action previous;
			System.Action current = Tick;
			do
			{
				previous = current;
				// Same retry loop as add, for unsubscribing.
				current = System.Threading.Interlocked.CompareExchange<System.Action>(ref Tick, (System.Action)System.Delegate.Remove(previous, value), previous);
			}
			while ((object)current != (object)previous);
		}
	}
	#region Private members

	/// <summary>
	/// On Awake, find and set the instance if one does not exists, otherwise destroy.
	/// </summary>
	void InitializeSingleton()
	{
		if(Instance2 == null)
		{
			Instance2 = this;
			// The first manager becomes the singleton and survives scene loads only in play mode.
			if (transform.childCount != 0) 
			{
				Debug.LogError("tn");
			}
			if (Application.isPlaying == true)
			{
				DontDestroyOnLoad(gameObject);
			}
		}
		else if(Instance2 != this)
		{
			Debug.Log("-");
			if (uiCamera != null)
			{
				RemoveUICamera(uiCamera);
				uiCamera = null;
			}
			// Only the duplicate component is destroyed, not its GameObject, and the early return
			// skips FrameTimer and touch-state setup.
			Destroy(this);
			return;
		}
		FrameTimer.Initialize();
		ResetTouchState();
	}

	public void SetOverForChildren(tk2dUIItem item)
	{
		// In multi-touch mode every stored hit is checked; in single-touch mode only PressedItem
		// can receive the over state.
		if (useMultiTouch == true) {
			foreach(tk2dUIItem uiItem in touchItems) {
				if (uiItem != null && item.HasChild(uiItem) == true) {
					uiItem.SetOver( item);
				}
			}
		} else {
			if (PressedItem != null && item.ContainsItem(PressedItem) == true) {
				PressedItem.ApplyOver(item);
			}
		}
	}

	void CollectTouches()
	{
		bool probablyStartOfDrag = false;
		bool touchContinued = false;

		bool multiTouch = true;
		// Per-frame results are cleared first so an earlier frame's touch cannot be mistaken for
		// this one.
		newTouch = default(TouchData);
		TouchUpdate = default(TouchData);
		TouchState = default(TouchData);
		touchedItem = null;
		if(inputEnabled)
		{
		int touchCount = Input.touchCount;
		if(Input.touchCount > 0)
		{
			for(int i = 0; i < touchCount; ++i)
			{
				Touch touch = Input.GetTouch( i);
				// If several touches begin in one frame, the last one becomes newTouch.
				if(touch.phase == TouchPhase.Began)
				{
					newTouch = new TouchData(touch);
					probablyStartOfDrag = true;
					multiTouch = false;
				}
				else 
				{
					// Non-starting touches count only when they belong to the finger recorded in
					// FingerTracker for the pressed item.
					if(PressedItem != null && touch.fingerId == FingerTracker.GetTouchId()) {
						TouchUpdate = new TouchData(touch);
						touchContinued = true;
					}
				}
			}

			// Any touch input turns hover off, and nothing in this method turns it back on.
			IsHoverEnabled = false;
		}
		else if(Input.GetMouseButtonDown(0))
		{
			newTouch = new TouchData(TouchPhase.Began,
			                             174, Input.mousePosition,
			                             Vector2.zero,
			                             1437f);
			probablyStartOfDrag = true;
			multiTouch = true;
		}
		else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
		{
			Vector2 deltaPos = Vector2.zero;
			TouchPhase ph = TouchPhase.Moved;
			
			if(PressedItem != null)
			{
				// Without a pressed item the delta stays zero, so a held button then reports
				// Stationary.
				deltaPos = FingerTracker.GetPosition() - new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			}
			if(Input.GetMouseButtonUp(0)) ph = TouchPhase.Ended;
			else 
				if(deltaPos == Vector2.zero) ph = TouchPhase.Stationary;

			// Construct TouchData from Mouse input
			TouchUpdate = new TouchData(ph, -150, Input.mousePosition,
			                                                                         deltaPos,
			                                                                         FrameTimer.DeltaTime);
			touchContinued = true;
		}
		}
		// A new press takes precedence over a continued touch in the same frame.
		if(probablyStartOfDrag)
		{
			TouchState = newTouch;
		}
		else if(touchContinued)
		{
			TouchState = TouchUpdate;
		}
		if(probablyStartOfDrag || touchContinued) {
			touchedItem = RaycastItem(TouchState.position);
			// New item over
			if(TouchState.GetStartPhase() == TouchPhase.Began) {
				// Send cancel to existing selected item
				if(PressedItem != null)
				{
					PressedItem.RefreshOverItem(touchedItem);
					// A press that lands on another item deselects the old one; the hit item, even
					// null, then becomes PressedItem.
					if (PressedItem != touchedItem) {
						PressedItem.Deselect();
						PressedItem = null;
					} else {
						FingerTracker = TouchState;
					}
				}
				// Send begin current over
				if (touchedItem != null) {				
					touchedItem.BeginPress(TouchState);
				}
				PressedItem = touchedItem;
				FingerTracker = TouchState;
			}
			// Session over
			else if(TouchState.GetLastPhase() == TouchPhase.Ended)
			{
				// Release sends the final touch before clearing PressedItem, so the item sees
				// where the press ended.
				if (PressedItem != null)
				{
					PressedItem.ReleaseOver(touchedItem);
					PressedItem.UpdateTouch(TouchState);
					PressedItem.Release();
					PressedItem = null;
				}
			}
			else if(PressedItem != null)
			{
				PressedItem.UpdateOverItem(touchedItem);
				PressedItem.ApplyState(TouchState);
			}
		}
		else if(PressedItem != null) {
			PressedItem.UpdateOverItem(null);
			PressedItem.Deselect();
			PressedItem = null;
		}
		if(IsHoverEnabled)
		{
		if(inputEnabled)
		{
			// Hover picking happens only while nothing is pressed and the mouse button is up;
			// holding the button clears the hover target.
			if(probablyStartOfDrag == false && touchContinued == false && touchedItem == null && Input.GetMouseButton(0) == false) {
				touchedItem = PickItemAt(Input.mousePosition);
			}
			else if(Input.GetMouseButton(0))
			{
				touchedItem = null;
			}
		}
		if(touchedItem != null)
		{
			if(touchedItem.HoverEnabled == true)
			{
				// The previous hover gets HoverOut only when the new item is not in its hover
				// chain.
				if(touchedItem.HoverOverChain( HoveredItem ) == false && HoveredItem != null)
				{
					HoveredItem.HoverOut( touchedItem );
				}
				HoveredItem = touchedItem;
			}
			else if(HoveredItem != null)
			{
				HoveredItem.HoverOut( null);
			}
		}
		else if(HoveredItem != null)
		{
			HoveredItem.ClearHover( null);
		}
		}

		// multiTouch is set false whenever a touch begins this frame, which skips Tick for that
		// frame.
		if(multiTouch)
		{
			if(Tick != null)
			{
				Tick();
			}
		}
	}
	#endregion
}
