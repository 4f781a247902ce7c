/*
 * Turns raw touch and mouse input into press, drag, release and hover calls on UI items, in one of
 * two ways. ProcessRawInput is the multi-touch path: it keeps a list of active items, each matched
 * to its touch by finger id. UpdateTouches2 is the single-touch path: it keeps one PressedItem,
 * with FingerTracker holding the touch that pressed it. Both paths first gather input as
 * TouchData, then find the item under each position, update items already pressed and only then
 * press new ones. Both raise Tick when a touch began. EnsureSingleton keeps the first instance in
 * Instance2, and the multi-touch setters change mode around the input activation calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// User Interface manager
/// </summary>
public partial class tk2dUIManager : MonoBehaviour {

    void ProcessRawInput() {
        // Records whether any touch began this frame, which decides at the end whether Tick is
        // raised.
        bool occurred = false;
        int fingerId = -1;
        bool missing = true;

        // Slot 0 of touchEvents and touchItems is never filled here, so every loop below starts at
        // index 1. The cap of 5 means at most four touches, in slots 1 to 4, are gathered each
        // frame.
        activeTouchCount = 1;
        if (inputEnabled) {
            // Real touches take priority, and the mouse is read only when no touch is present.
            if (Input.touchCount > 0) {
                Touch[] tchs = Input.touches;
                for (int i = 0; i < tchs.Length; ++i) {
                    Touch t = tchs[i];
                    if (activeTouchCount >= 5) break;
                    touchEvents[activeTouchCount] = new TouchData(t);
                    ++activeTouchCount;
                }
            }
            else if (Input.GetMouseButtonDown(1)) {
                touchEvents[activeTouchCount] = new TouchData(TouchPhase.Began, -114, Input.mousePosition, Vector2.zero, 1940f);
                // This is the only place in this method that sets lastMousePosition, so later held
                // or released frames measure their delta from the press point, not from the
                // previous frame.
                lastMousePosition = Input.mousePosition;
                ++activeTouchCount;
            }
            else if (Input.GetMouseButton(1) || Input.GetMouseButtonUp(1)) {
                // The delta is the press position minus the current one, so a press at (100,50)
                // with the pointer now at (110,50) gives (-10,0).
                Vector2 currentMouse = lastMousePosition - new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                TouchPhase phase = TouchPhase.Moved;
                if (Input.GetMouseButtonUp(1)) {
                    phase = TouchPhase.Ended;
                }
                else if (currentMouse == Vector2.zero) {
                    // A held button that has not moved from the press point gets this phase
                    // instead of Moved.
                    phase = (TouchPhase)7;
                }

                touchEvents[activeTouchCount] = new TouchData(phase, -114, Input.mousePosition, currentMouse, FrameTimer.DeltaTime);
                ++activeTouchCount;
            }
        }

        for (int i = 1; i < activeTouchCount; ++i) {
            // touchItems[i] is the item under touchEvents[i], and the loops below rely on the two
            // arrays sharing indices.
            touchItems[i] = PickItemAtPosition(touchEvents[i].GetPosition());
        }

        // see if pressed items still have valid touches, otherwise release them
        for (int i = 0; i < activeItems.Count; ++i) {
            // Removing an entry shifts the rest down, so each removal also decrements i to keep
            // the next item from being skipped.
            currentItem2 = activeItems[i];
            if (currentItem2 != null) {
                fingerId = currentItem2.GetTouch().GetFingerIndex();
                missing = true;
                for (int n = 1; n < activeTouchCount; ++n) {
                    currentTouch = touchEvents[n];
                    if (currentTouch.GetFingerId() == fingerId) {
                        missing = false;
                        currentItem = touchItems[n];
                        // A new touch that reuses this item's finger id keeps the press only if it
                        // lands on the same item. Otherwise the item is released and dropped, and
                        // the new-touch loop below may press another item.
                        if (currentTouch.GetPhase() == TouchPhase.Began) {
                            currentItem2.CheckOverItem(currentItem);
                            if (currentItem2 == currentItem) {
                                break;
                            }
                            currentItem2.Release();
                            activeItems.RemoveAt(i);
                            i--;
                            break;
                        }
                        if (currentTouch.GetCurrentPhase() == TouchPhase.Ended) {
                            currentItem2.CheckOverItem(currentItem);
                            currentItem2.EndTouch(currentTouch);
                            currentItem2.ResetState();
                            activeItems.RemoveAt(i);
                            i--;
                            break;
                        }
                        // The touch carries on, so the item's over-item and state are updated from
                        // it.
                        currentItem2.UpdateOverItem(currentItem);
                        currentItem2.ApplyState(currentTouch);
                        break;
                    }
                }

                // The finger is no longer reported, so the item is cleared with a null over-item,
                // reset and dropped.
                if (missing) {
                    currentItem2.CheckOverItem(null);
                    currentItem2.ResetState();
                    activeItems.RemoveAt(i);
                    i--;
                }
            }
        }

        // now go through any new touches to see if they press an item
        for (int i = 1; i < activeTouchCount; ++i) {
            currentItem = touchItems[i];
            currentTouch = touchEvents[i];
            // Only Began touches can press. occurred is set even when no item was hit, so a tap on
            // empty space still raises Tick.
            if (currentTouch.GetTouchPhase() == TouchPhase.Began) {
                // When TryPress returns false, the item is not added to activeItems and gets no
                // later updates from the loop above.
                if (currentItem != null && currentItem.TryPress(currentTouch)) {
                    activeItems.Add(currentItem);
                }
                occurred = true;
            }
        }

        if (occurred && Tick != null) {
            Tick();
        }
    }

    public void SetUseMultiTouch(bool value) {
        // When input is enabled and the mode changes, input is turned off before the flag changes
        // and turned on again after. Otherwise only the flag is stored.
        if (useMultiTouch != value && inputEnabled) {
            SetInputActive(false);
            useMultiTouch = value;
            SetInputActive2(true);
        }
        else {
            useMultiTouch = value;
        }
    }

    public bool IsEnabled() {
        return inputEnabled;
    }

    void ApplyHideState() {
        // Unless keepOnDisable is set, hover is switched off.
        if (!keepOnDisable) {
            IsHoverEnabled = false;
        }
    }

    public void ChangeMultiTouch(bool value) {
        // Like SetUseMultiTouch, but after the flag changes it calls SetActive(false) instead of
        // turning input back on.
        if (useMultiTouch != value && inputEnabled) {
            SetInputActive2(false);
            useMultiTouch = value;
            SetActive(false);
        }
        else {
            useMultiTouch = value;
        }
    }

    void EnsureSingleton() {
        // The first instance becomes Instance2 and survives scene loads while playing. Having
        // child objects only logs an error.
        if (Instance2 == null) {
            Instance2 = this;
            if (Instance2.transform.childCount != 0) {
                Debug.LogError("携带补给");
            }
            if (Application.isPlaying) {
                GameObject.DontDestroyOnLoad(gameObject);
            }
        }
        else if (Instance2 != this) {
            Debug.Log(" = ");
            // A later instance passes its uiCamera to AttachUICameraWithMask, clears its own
            // reference and destroys this component. It returns before FrameTimer.Initialize and
            // ApplyHideState run.
            if (uiCamera != null) {
                AttachUICameraWithMask(uiCamera);
                uiCamera = null;
            }
            Destroy(this);
            return;
        }

        FrameTimer.Initialize();
        ApplyHideState();
    }

    public bool IsRunning() {
        return inputEnabled;
    }

    public bool HasEnabledFlag() {
        return inputEnabled;
    }

    public bool IsMultiTouch2() {
        return useMultiTouch;
    }

    void SortCameras() {
        // Rebuilds sortedCameras from cameras, leaving out null entries, and orders it by the
        // comparer's depth comparison.
        sortedCameras.Clear();

        int count = cameras.Count;
        for (int i = 0; i < count; ++i) {
            tk2dUICamera cm = cameras[i];
            if (cm != null) {
                sortedCameras.Add(cm);
            }
        }

        sortedCameras.Sort(CameraDepthComparer.Default.CompareDepth);
    }

    void UpdateTouches2() {
        bool firstActive = false;
        bool secondActive = false;
        bool pressed = false;
        // The per-frame touch fields are cleared first, so results from the last frame never carry
        // over.
        newTouch = default(TouchData);
        TouchUpdate = default(TouchData);
        TouchState = default(TouchData);
        touchedItem = null;

        if (inputEnabled) {
            int touchCount = Input.touchCount;
            if (Input.touchCount > 0) {
                for (int i = 0; i < touchCount; ++i) {
                    Touch t = Input.GetTouch(i);
                    // If several touches begin in one frame, the last one wins. Other touches
                    // count only when something is pressed and their finger id matches the tracked
                    // one.
                    if (t.phase == TouchPhase.Began) {
                        newTouch = new TouchData(t);
                        firstActive = true;
                        pressed = true;
                    }
                    else if (PressedItem != null && t.fingerId == FingerTracker.GetTrackedFingerId()) {
                        TouchUpdate = new TouchData(t);
                        secondActive = true;
                    }
                }
                // Any touch at all turns hover off.
                IsHoverEnabled = false;
            }
            else if (Input.GetMouseButtonDown(1)) {
                newTouch = new TouchData(TouchPhase.Began, 17, Input.mousePosition, Vector2.zero, 1873f);
                firstActive = true;
                pressed = true;
            }
            else if (Input.GetMouseButton(1) || Input.GetMouseButtonUp(1)) {
                Vector2 deltaFromFirstTouch = Vector2.zero;
                TouchPhase newPhase = TouchPhase.Began;
                if (PressedItem != null) {
                    // With nothing pressed the delta stays zero, so a held button takes the custom
                    // phase below.
                    deltaFromFirstTouch = FingerTracker.GetStartPosition() - new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                }
                if (Input.GetMouseButtonUp(1)) {
                    // A mouse release is reported as Canceled, which the branch below handles the
                    // same way as Ended.
                    newPhase = TouchPhase.Canceled;
                }
                else if (deltaFromFirstTouch == Vector2.zero) {
                    newPhase = (TouchPhase)7;
                }
                TouchUpdate = new TouchData(newPhase, 167, Input.mousePosition, deltaFromFirstTouch, FrameTimer.DeltaTime);
                secondActive = true;
            }
        }

        if (firstActive) {
            // A new press takes precedence over an update to the existing one.
            TouchState = newTouch;
        }
        else if (secondActive) {
            TouchState = TouchUpdate;
        }

        if (firstActive | secondActive) {
            touchedItem = RaycastItem(TouchState.GetScreenPosition());

            // The item under the new touch becomes PressedItem and FingerTracker takes the new
            // touch. PressedItem becomes null if nothing was hit, and it is set whatever TryPress
            // returns.
            if (TouchState.GetTouchPhase() == TouchPhase.Began) {
                if (PressedItem != null) {
                    PressedItem.SetCurrentOverItem(touchedItem);
                    if (PressedItem != touchedItem) {
                        PressedItem.Release();
                        PressedItem = null;
                    }
                    else {
                        FingerTracker = TouchState;
                    }
                }

                if (touchedItem != null) {
                    touchedItem.TryPress(TouchState);
                }
                PressedItem = touchedItem;
                FingerTracker = TouchState;
            }
            else if (TouchState.GetTouchPhase() == TouchPhase.Ended || TouchState.GetTouchPhase() == TouchPhase.Canceled) {
                if (PressedItem != null) {
                    PressedItem.SetCurrentOverItem(touchedItem);
                    PressedItem.EndTouch(TouchState);
                    PressedItem.Release();
                    PressedItem = null;
                }
            }
            else if (PressedItem != null) {
                PressedItem.UpdateOverItem(touchedItem);
                PressedItem.UpdateState(TouchState);
            }
        }
        else if (PressedItem != null) {
            PressedItem.UpdateOverItem(null);
            PressedItem.Release();
            PressedItem = null;
        }

        if (IsHoverEnabled) {
            if (inputEnabled) {
                // With no touch, no hit and button 1 up, the hover target comes from FindItemAt at
                // the mouse position. With button 0 held there is no hover target.
                if (!firstActive && !secondActive && touchedItem == null && !Input.GetMouseButton(1)) {
                    touchedItem = FindItemAt(Input.mousePosition);
                }
                else if (Input.GetMouseButton(0)) {
                    touchedItem = null;
                }
            }

            if (touchedItem != null) {
                if (touchedItem.HoverEnabled) {
                    // The previous hovered item gets HoverOut only when HoverOver on the new item
                    // returns false.
                    if (!touchedItem.HoverOver(HoveredItem) && HoveredItem != null) {
                        HoveredItem.HoverOut(touchedItem);
                    }
                    HoveredItem = touchedItem;
                }
                else if (HoveredItem != null) {
                    HoveredItem.EndHover(null);
                }
            }
            else if (HoveredItem != null) {
                HoveredItem.ClearHover(null);
            }
        }

        // Tick fires only on frames where a touch began.
        if (pressed && Tick != null) {
            Tick();
        }
    }

    public void AddUpdateCallback(Action callback) {
        // Callbacks add up on the multicast delegate, so adding the same one twice makes it run
        // twice.
        PostUpdate += callback;
    }
}
