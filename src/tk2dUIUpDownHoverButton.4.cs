/*
 * Tracks two flags, isPressed2 and isPressed, whose OR is the button's combined active state.
 * IsActive2 and the release and hover helpers change one flag at a time, refresh the visuals and
 * raise StateChanged only when the combined state flips. ApplyVisualState maps the flags onto the
 * base, up and down objects.
 */
using UnityEngine;

/// <summary>
/// A UI button that can be pressed, released and hovered over
/// </summary>
public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl
{
    public bool IsActive2
    {
        // True while either flag is set.
        get { return isPressed2 || isPressed; }
        set {
            // Nothing happens, not even forwarding, when the value already matches the combined
            // state.
            if (value != (isPressed2 || isPressed)) {
                // Turning on sets only isPressed; isPressed2 stays false.
                if (value) {
                    isPressed = true;
                    SetState();

                    if (StateChanged != null) {
                        StateChanged(this);
                    }
                }
                else if (isPressed2 && isPressed) {
                    isPressed2 = false;
                    isPressed = false;
                    SetState();
                    if (StateChanged != null) {
                        StateChanged(this);
                    }
                }
                else if (isPressed2) {
                    isPressed2 = false;
                    SetState();

                    if (StateChanged != null) {
                        StateChanged(this);
                    }
                }
                else {
                    isPressed = false;
                    SetState();

                    if (StateChanged != null) {
                        StateChanged(this);
                    }                    
                }
                // Reached only after a real change, once per change.
                ForwardMessageToItem(ActionName, this);
            }
        }
    }

    /// <summary>
    /// All three Add methods subscribe to the same StateChanged event, so every handler sees every
    /// combined change.
    /// </summary>
    public void AddPressedHandler(System.Action<tk2dUIUpDownHoverButton> handler)
    {
        StateChanged += handler;
    }

    public void AddReleasedHandler(System.Action<tk2dUIUpDownHoverButton> handler)
    {
        StateChanged += handler;
    }

    public void RemoveReleasedHandler(System.Action<tk2dUIUpDownHoverButton> handler)
    {
        StateChanged -= handler;
    }

    public void AddHoverHandler(System.Action<tk2dUIUpDownHoverButton> handler)
    {
        StateChanged += handler;
    }

    
    /// <summary>
    /// Call this function to manually set the state of the button
    /// </summary>
    public void ApplyVisualState()
    {
        // The base object shows only when neither flag is set.
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isPressed2 && !isPressed);
        // With one shared object, the early return keeps the isPressed-only call below from
        // overriding the combined value.
        if (UpObject == DownObject)
        {
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2 || isPressed);
            return;
        }
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
    }

    private void RefreshOnce()
    {
        ApplyVisualState();
    }

    private void ReleaseButton()
    {
        if (isPressed2)
        {
            isPressed2 = false;
            RefreshVisualsInverted();
            // Listeners hear nothing while isPressed still holds the combined state on.
            if (!isPressed && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }

    private void ExitHover()
    {
        if (isPressed)
        {
            isPressed = false;
            RefreshHoverExitVisuals();
            if (!isPressed2 && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }

    private void EnterHover()
    {
        // Repeated enters do nothing and raise no second event.
        if (!isPressed)
        {
            isPressed = true;
            RefreshHoverEnterVisuals();
            if (!isPressed2 && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }

    private void ExitHoverSilently()
    {
        // Works the same as ExitHover, so it also notifies when isPressed2 is false.
        if (isPressed)
        {
            isPressed = false;
            RefreshHoverExitVisuals();
            if (!isPressed2 && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }
}
