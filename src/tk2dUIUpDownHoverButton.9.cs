/*
 * Tracks two flags, isPressed and isPressed2, for a tk2d UI button, shows or hides the base, up
 * and down state objects to match them, and raises StateChanged when a change alters whether
 * either flag is set. Most private handlers change one flag on an actual transition, refresh
 * visuals, then notify. The registration methods attach handlers to Item's down, up or release,
 * hover-over and hover-out callbacks. They pick release or up from useOnReleaseInsteadOfOnUp, so
 * that setting must be in place before they run.
 */
using UnityEngine;

public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl {
    /// <summary>
    /// Raised with this button as argument; the single-flag handlers raise it only while the other
    /// flag is clear, so the combined held-or-hovered value has just flipped.
    /// </summary>
    public event System.Action<tk2dUIUpDownHoverButton> StateChanged;


    public bool UseOnRelease {
        get { return useOnReleaseInsteadOfOnUp; }
    }

    /// <summary>
    /// Acts only on a false-to-true change of isPressed. For example, with isPressed2 already true,
    /// the combined state stays true and no event fires.
    /// </summary>
    private void PressDown() {
        if (!isPressed) {
            isPressed = true;
            UpdateStateObjects();
            if (!isPressed2 && StateChanged != null) {
                StateChanged(this);
            }
        }
    }
    private void ReleaseUp() {
        if (isPressed2) {
            isPressed2 = false;
            ApplyHoverState();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Entered when value differs from isPressed2 or isPressed is set. Value true clears isPressed;
    /// otherwise both flags set clears both, isPressed2 alone leaves it set, and neither sets
    /// isPressed. Every branch raises StateChanged. Example: value false, isPressed2 true,
    /// isPressed false takes the third branch, keeping isPressed2 true.
    /// </summary>
    public void SetHeld(bool value) {
        if (value != isPressed2 || isPressed) {
            if (value) {
                isPressed = false;
                UpdateStateObjects();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            }
            else if (isPressed2 && isPressed) {
                isPressed2 = false;
                isPressed = false;
                RefreshStateObjects();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            }
            else if (isPressed2) {
                isPressed2 = true;
                RefreshVisualsInverted();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            }
            else {
                isPressed = true;
                UpdateInvertedStateObjects();
                if (StateChanged != null) {
                    StateChanged(this);
                }
            }
            // Runs after whichever branch ran, so each accepted call forwards ActionName to the
            // item exactly once.
            ForwardMessageToItem(ActionName, this);
        }
    }
    /// <summary>
    /// BaseStateObject is shown only when neither flag is set; up and down objects follow
    /// isPressed2 and isPressed respectively.
    /// </summary>
    public void UpdateStateObjects() {
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isPressed2 && !isPressed);
        // When both fields reference one object, two separate calls would let the second overwrite
        // the first, so a single combined condition decides its visibility.
        if (UpObject == DownObject) {
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, !isPressed2 && isPressed);
        }
        else {
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
        }
    }

    private void SyncState() {
        SetState();
    }

    /// <summary>
    /// True when either flag is set; IsHeldOrHoveredAlt and IsHoveredOrPressed compute the same
    /// value.
    /// </summary>
    public bool IsHeldOrHovered {
        get { return isPressed2 || isPressed; }
    }
    public bool IsHeldOrHoveredAlt {
        get { return isPressed2 || isPressed; }
    }

    /// <summary>
    /// Only stores the setting; handlers already attached by a registration method keep whichever
    /// of release or up was chosen then.
    /// </summary>
    public void SetUseOnRelease3(bool value) {
        useOnReleaseInsteadOfOnUp = value;
    }

    /// <summary>
    /// Matches UpdateStateObjects except that BaseStateObject is shown when isPressed is set and
    /// isPressed2 clear.
    /// </summary>
    public void UpdateVisuals3() {
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isPressed2 && isPressed);
        if (UpObject == DownObject) {
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, !isPressed2 && isPressed);
        }
        else {
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
        }
    }

    /// <summary>
    /// Clears isPressed only if it was set, then applies the release visuals.
    /// </summary>
    private void ClearHover() {
        if (isPressed) {
            isPressed = false;
            ApplyReleaseState();
            if (!isPressed2 && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    private void ReapplyPress() {
        if (isPressed2) {
            isPressed2 = true;
            RefreshVisualsInverted();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// With Item null nothing is attached. Down goes to HandleHoverInAlt, which sets isPressed2.
    /// </summary>
    private void RegisterHandlers() {
        if (Item != null) {
            Item.AddDownHandler(HandleHoverInAlt);
            if (useOnReleaseInsteadOfOnUp) {
                Item.AddReleaseHandler(OnHoverStarted);
            }
            else {
                Item.AddUpHandler(HandleHoverExit);
            }
            Item.AddHoverOverHandler(HandleHoverBegin);
            Item.AddHoverOutHandler(HandleHoverEnd);
        }
    }

    public bool UseOnReleaseAlt {
        get { return useOnReleaseInsteadOfOnUp; }
    }

    private void ApplyStateLater() {
        RefreshVisuals();
    }

    public bool IsHoveredOrPressed {
        get { return isPressed2 || isPressed; }
    }

    /// <summary>
    /// Repeated down events while isPressed2 is set do nothing.
    /// </summary>
    private void HandleHoverInAlt() {
        if (!isPressed2) {
            isPressed2 = true;
            RefreshVisuals2();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// True only in the single state where isPressed is set and isPressed2 is clear.
    /// </summary>
    public bool CanRelease {
        get { return !isPressed2 && isPressed; }
    }

    private void RestorePress() {
        if (isPressed2) {
            isPressed2 = true;
            RefreshVisuals2();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Uses += for down and hover-out, so calling this twice attaches those delegates twice and
    /// each then runs twice per event.
    /// </summary>
    private void RegisterHandlersAlt() {
        if (Item != null) {
            Item.OnDown += KeepReleased;
            if (useOnReleaseInsteadOfOnUp) {
                Item.SetReleaseHandler(HandleReleaseAlt);
            }
            else {
                Item.SetUpHandler(HandleUpAlt);
            }
            Item.SetHoverOverHandler(HandleHoverBegin);
            Item.OnHoverOut += OnPressReleased;
        }
    }

    private void KeepReleased() {
        if (!isPressed2) {
            isPressed2 = false;
            UpdateVisuals2();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Removes the down, up and hover-out handlers, but sets a release handler and adds a
    /// hover-over handler.
    /// </summary>
    private void UnregisterHandlers2() {
        if (Item != null) {
            Item.RemoveDownHandler(HandleDown2);
            if (useOnReleaseInsteadOfOnUp) {
                Item.SetReleaseHandler(HandleRelease2);
            }
            else {
                Item.RemoveUpHandler(OnHoverStarted);
            }
            Item.AddHoverOverHandler(HandleHoverOver2);
            Item.RemoveHoverOutHandler(HandleHoverOut);
        }
    }

    /// <summary>
    /// Same guard as PressDown but refreshes through ApplyHoverState.
    /// </summary>
    private void HandleStateChange() {
        if (!isPressed) {
            isPressed = true;
            ApplyHoverState();
            if (!isPressed2 && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    private void LeaveHover() {
        if (isPressed) {
            isPressed = false;
            ApplyHoverState();
            if (!isPressed2 && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Sets the down handler, adds up or release, removes hover-over and adds hover-out.
    /// </summary>
    private void UnregisterHandlersAlt() {
        if (Item != null) {
            Item.SetDownHandler(HandleHoverInAlt);
            if (useOnReleaseInsteadOfOnUp) {
                Item.OnRelease += RefreshPressedState;
            }
            else {
                Item.AddUpHandler(HandlePress);
            }
            Item.RemoveHoverOverHandler(HandleHoverOver2);
            Item.OnHoverOut += HandleHoverOut2;
        }
    }
}
