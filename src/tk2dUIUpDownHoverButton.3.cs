/*
 * A tk2d UI button control that tracks two flags, isPressed and isPressed2, and drives its state
 * objects from events raised by Item. Private handlers each change one flag only when it actually
 * changes, call a refresh routine, and raise StateChanged only while the other flag is false, so
 * listeners hear about the control going from idle to active or back, not about moves between the
 * two active states. The subscribe and unsubscribe helpers read useOnReleaseInsteadOfOnUp when
 * they run, so changing that flag later does not change handlers already attached. ApplyPressState
 * and SetHoverState are the public entry points; they always raise StateChanged and then pass
 * ActionName to ForwardMessageToItem.
 */
using UnityEngine;

public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl
{
    /// <summary>
    /// Returns the same field as GetUseOnReleaseFlag and IsUseOnReleaseState.
    /// </summary>
    public bool UsesReleaseInsteadOfUp() {
        return useOnReleaseInsteadOfOnUp;
    }

    /// <summary>
    /// Does nothing unless isPressed is set, so repeated calls raise StateChanged at most once.
    /// </summary>
    private void OnPressReleased() {
        if (isPressed) {
            isPressed = false;
            UpdatePressedObjects();
            // While isPressed2 is still true the control counts as active, so listeners are not
            // notified.
            if (!isPressed2 && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    private void OnHoverStarted() {
        if (!isPressed2) {
            isPressed2 = true;
            UpdateHoverObjects();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// The flag picks between ReleaseEvent and the up handler; the other handlers are attached
    /// either way.
    /// </summary>
    private void SubscribeItemEvents() {
        if (Item != null) {
            Item.RegisterDownHandler(HandleHoverInAlt);
            if (useOnReleaseInsteadOfOnUp) {
                Item.ReleaseEvent += HandleUpAlt;
            } else {
                Item.RegisterUpHandler(HandleUp);
            }
            Item.RegisterClickHandler(HandleReleaseAlt);
            Item.RegisterHoverOutHandler(HandleHoverOutAlt);
        }
    }

    private void UnsubscribeItemEvents() {
        if (Item != null) {
            Item.UnregisterDownHandler(HandleDown);
            if (useOnReleaseInsteadOfOnUp) {
                Item.UnregisterReleaseHandler(HandleReleaseLate);
            } else {
                Item.UpEvent -= HandleUpLate;
            }
            Item.UnregisterHoverOverHandler(EnterHover);
            Item.UnregisterHoverOutHandler(HandleHoverOutLate);
        }
    }

    private void RefreshHoverVisuals() {
        UpdateHoverStateObjects();
    }

    /// <summary>
    /// The DownEvent and hover handlers are attached whatever the flag is; only the release or
    /// late-up registration depends on it.
    /// </summary>
    private void AttachItemEvents() {
        if (Item != null) {
            Item.DownEvent += OnHoverActivated;
            if (useOnReleaseInsteadOfOnUp) {
                Item.RegisterReleaseHandler(HandleReleaseFromPress);
            } else {
                Item.RegisterUpLateHandler(HandleUpEarly);
            }
            Item.RegisterHoverOverHandler(HandleHoverOverAlt);
            Item.RegisterHoverOutHandler(HandleHoverOut);
        }
    }

    /// <summary>
    /// Example: with isPressed true and isPressed2 false, BaseStateObject is shown; with distinct
    /// objects, UpObject is hidden and DownObject shown. The comparison with l equals isPressed,
    /// because l is always true.
    /// </summary>
    public void UpdateVisualState() {
        bool l = true;
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isPressed2 && isPressed == l);
        // When UpObject and DownObject are the same object, the early return stops the two later
        // calls from setting it twice with opposite values.
        if (UpObject == DownObject) {
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, !isPressed2 && isPressed);
            return;
        }
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
    }

    /// <summary>
    /// Same pattern as OnPressReleased, with UpdateInvertedStateObjects as the refresh routine.
    /// </summary>
    private void OnPressCancelled() {
        if (isPressed) {
            isPressed = false;
            UpdateInvertedStateObjects();
            if (!isPressed2 && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Sets the same field as SetUseOnReleaseFlagValue; call it before the subscribe helpers so
    /// they choose the matching events.
    /// </summary>
    public void SetUseOnReleaseInsteadOfOnUp(bool value) {
        useOnReleaseInsteadOfOnUp = value;
    }

    private void OnPressIdle() {
        if (isPressed) {
            isPressed = false;
            UpdateVisuals3();
            if (!isPressed2 && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// The flag only chooses the release-early or up call here; ClickEvent and the unlock handler
    /// are attached either way.
    /// </summary>
    private void SubscribePressEvents() {
        if (Item != null) {
            Item.RegisterPressHandler(HandlePressBegin);
            if (useOnReleaseInsteadOfOnUp) {
                Item.RegisterReleaseEarlyHandler(HandleReleaseEarly);
            } else {
                Item.UnregisterUpHandler(HandleUpAlt);
            }
            Item.ClickEvent += HandleReleaseAlt;
            Item.RegisterUnlockHandler(Unlock);
        }
    }

    private void UnsubscribePressEvents() {
        if (Item != null) {
            Item.UnregisterPressHandler(HandlePressBegin);
            if (useOnReleaseInsteadOfOnUp) {
                Item.UnregisterReleaseLateHandler(HandleReleaseLate);
            } else {
                Item.UnregisterUpHandler(HandleUpLate);
            }
            Item.UnregisterHoverOverHandler(HandleHoverOverLate);
            Item.UnregisterHoverOutLateHandler(HandleHoverOut);
        }
    }

    /// <summary>
    /// The name passed to ForwardMessageToItem after each state change made through ApplyPressState
    /// or SetHoverState.
    /// </summary>
    public string ActionName = "";

    /// <summary>
    /// Skipped only when state equals isPressed2 and isPressed is false. Example: state true sets
    /// isPressed; state false with both flags set clears isPressed and keeps isPressed2; with only
    /// isPressed2 set it clears that; otherwise it clears isPressed.
    /// </summary>
    public void ApplyPressState(bool state) {
        if (state != isPressed2 || isPressed) {
            if (state) {
                isPressed = true;
                UpdatePressedObjects();
                // Unlike the private handlers, the public setters raise StateChanged without
                // checking the other flag.
                if (StateChanged != null) {
                    StateChanged(this);
                }
            } else if (isPressed2 && isPressed) {
                isPressed2 = true;
                isPressed = false;
                UpdateHoverObjects();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            } else if (isPressed2) {
                isPressed2 = false;
                UpdateReleasedObjects();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            } else {
                isPressed = false;
                SetState();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            }
            // Runs once for every call that passes the guard, whichever branch ran.
            ForwardMessageToItem(ActionName, this);
        }
    }

    /// <summary>
    /// The hover-clearing handlers differ only in the refresh routine they call after clearing
    /// isPressed2.
    /// </summary>
    private void OnHoverCleared() {
        if (isPressed2) {
            isPressed2 = false;
            UpdateIdleObjects();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    private void OnHoverDropped() {
        if (isPressed2) {
            isPressed2 = false;
            UpdateHoverOutObjects();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    private void OnHoverLeft() {
        if (isPressed2) {
            isPressed2 = false;
            RefreshVisualsInverted();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Attaches OnHoverEntered to the press handler, so a press sets isPressed2 through that path.
    /// </summary>
    private void SubscribeHoverEvents() {
        if (Item != null) {
            Item.RegisterPressHandler(OnHoverEntered);
            if (useOnReleaseInsteadOfOnUp) {
                Item.RegisterHoverClearedHandler(OnHoverCleared);
            } else {
                Item.UnregisterReleaseEarlyHandler(HandleReleaseEarly);
            }
            Item.RegisterHoverOverEarlyHandler(HandleHoverOverEarly);
            Item.UnregisterHoverOutEarlyHandler(HandleHoverOutEarly);
        }
    }

    private void ForwardReset() {
        UpdateVisuals4();
    }

    public bool GetUseOnReleaseFlag() {
        return useOnReleaseInsteadOfOnUp;
    }

    /// <summary>
    /// Refreshes through UpdateVisualState, so the shown objects follow the two flags directly.
    /// </summary>
    private void OnHoverEntered() {
        if (!isPressed2) {
            isPressed2 = true;
            UpdateVisualState();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    private void OnPressAbort() {
        if (isPressed) {
            isPressed = false;
            RefreshVisuals();
            if (!isPressed2 && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Used as the DownEvent handler by AttachItemEvents and OnHoverExitStarted; it sets
    /// isPressed2, not isPressed.
    /// </summary>
    private void OnHoverActivated() {
        if (!isPressed2) {
            isPressed2 = true;
            SetState();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Uses the same guard as ApplyPressState. Example: state true sets isPressed2; state false
    /// with both flags set clears isPressed2 and keeps isPressed; the last two branches clear one
    /// flag each.
    /// </summary>
    public void SetHoverState(bool state) {
        if (state != isPressed2 || isPressed) {
            if (state) {
                isPressed2 = true;
                UpdateHoverOnObjects();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            } else if (isPressed2 && isPressed) {
                isPressed2 = false;
                isPressed = true;
                UpdateVisuals4();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            } else if (isPressed2) {
                isPressed2 = false;
                UpdateHoverStateObjects();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            } else {
                isPressed = false;
                UpdateHoverStateObjects();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            }
            ForwardMessageToItem(ActionName, this);
        }
    }

    private void OnHoverRestored() {
        if (!isPressed2) {
            isPressed2 = true;
            UpdateHoverOutObjects();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    public void SetUseOnReleaseFlagValue(bool value) {
        useOnReleaseInsteadOfOnUp = value;
    }

    /// <summary>
    /// Each call adds OnHoverActivated to DownEvent again, so repeated calls attach it more than
    /// once.
    /// </summary>
    private void OnHoverExitStarted() {
        if (Item != null) {
            Item.DownEvent += OnHoverActivated;
            if (useOnReleaseInsteadOfOnUp) {
                Item.UnregisterReleaseHandler(HandleReleaseOther);
            } else {
                Item.UpEvent += ReleaseButton;
            }
            Item.RegisterHoverBeginHandler(HandleHoverBegin);
            Item.RegisterHoverOutHandlerAlt(HandleHoverOut);
        }
    }

    private void ResetVisuals() {
        UpdateReleasedObjects();
    }

    /// <summary>
    /// The flag chooses between removing a release handler and removing a hover-exit handler.
    /// </summary>
    private void UnsubscribeAlternate() {
        if (Item != null) {
            Item.UnregisterPressHandler(HandleDownAlt);
            if (useOnReleaseInsteadOfOnUp) {
                Item.UnregisterReleaseHandler(HandleReleaseExtra);
            } else {
                Item.UnregisterHoverExitHandler(HandleHoverExit);
            }
            Item.ClickEvent -= HandleReleaseFinal;
            Item.UnregisterHoverOutFinalHandler(HandleHoverOutFinal);
        }
    }

    public bool IsUseOnReleaseState() {
        return useOnReleaseInsteadOfOnUp;
    }

    /// <summary>
    /// Sets isPressed2 and refreshes with UpdateReleasedObjects; StateChanged fires only if
    /// isPressed is false.
    /// </summary>
    private void OnPressStop() {
        if (!isPressed2) {
            isPressed2 = true;
            UpdateReleasedObjects();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }
}
