/*
 * Keeps two flags, isPressed and isPressed2, in step with input events from the base Item, and
 * shows or hides the base, up and down GameObjects to match. The wiring methods attach or detach
 * handlers for down, hover-over, hover-out, and either release or up, picking between those two by
 * useOnReleaseInsteadOfOnUp. The handler methods change one flag, redraw, and raise StateChanged,
 * mostly only when the other flag is false. SetPressedState lets callers set the state directly
 * and then forwards ActionName to the item. Several public members are alternate names for the
 * same event subscription or flag read.
 */
using System;
using UnityEngine;

public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl
{
    /// <summary>
    /// Raised with this button as the argument after a flag change; every raiser tests it for null
    /// first, so a button with no subscribers does not throw.
    /// </summary>
    public event Action<tk2dUIUpDownHoverButton> StateChanged;

    /// <summary>
    /// Delegate equality compares target and method, so passing the same handler given to
    /// AddStateChangedListener or AddPressStateHandler removes it; a delegate that was never added
    /// is ignored.
    /// </summary>
    public void RemoveStateChangedListener(Action<tk2dUIUpDownHoverButton> value)
    {
        this.StateChanged -= value;
    }

    /// <summary>
    /// ReleaseModeEnabled, UsesReleaseEvent and ReleaseTriggersUp return this same field.
    /// </summary>
    public bool UseOnReleaseInsteadOfOnUp
    {
        get
        {
            return this.useOnReleaseInsteadOfOnUp;
        }
    }

    /// <summary>
    /// Does nothing when Item is null. Only one of release or up gets attached, so the matching
    /// removal must see the same useOnReleaseInsteadOfOnUp value, or the attached listener stays on
    /// the item.
    /// </summary>
    private void RegisterItemEvents()
    {
        if (base.Item != null)
        {
            base.Item.AddOnDownListener(new Action(this.HandlePressStart));
            if (this.useOnReleaseInsteadOfOnUp)
            {
                base.Item.AddOnReleaseListener(new Action(this.HandleReleaseEvent));
            }
            else
            {
                base.Item.AddOnUpListener(new Action(this.HandlePressedStateChanged));
            }
            base.Item.AddOnHoverOverListener(new Action(this.AddStateChangedHandler));
            base.Item.AddOnHoverOutListener(new Action(this.PressDown));
        }
    }

    private void OnReleaseRefresh()
    {
        this.RefreshStateVisuals();
    }

    /// <summary>
    /// Acts only while isPressed2 is set: it clears the flag, redraws through UpdateVisuals3, and
    /// raises StateChanged only if isPressed is also false, that is, once both flags are down.
    /// </summary>
    private void ReleasePressed()
    {
        if (this.isPressed2)
        {
            this.isPressed2 = false;
            this.UpdateVisuals3();
            if (!this.isPressed && this.StateChanged != null)
            {
                this.StateChanged(this);
            }
        }
    }

    public void AddStateChangedListener(Action<tk2dUIUpDownHoverButton> value)
    {
        this.StateChanged += value;
    }

    /// <summary>
    /// The flag is read again by every unregister method, so changing it while handlers are
    /// attached changes which of release or up gets detached.
    /// </summary>
    public void InternalSetUseOnReleaseInsteadOfOnUp(bool value)
    {
        this.useOnReleaseInsteadOfOnUp = value;
    }

    /// <summary>
    /// Same steps as ReleasePressed; SubscribeItemEvents attaches it through SubscribeUp and
    /// UnregisterItemEvents2 detaches it from UpEvent.
    /// </summary>
    private void HandleRelease()
    {
        if (this.isPressed2)
        {
            this.isPressed2 = false;
            this.UpdateVisuals3();
            if (!this.isPressed && this.StateChanged != null)
            {
                this.StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Base shows only when neither flag is set. With distinct UpObject and DownObject, isPressed2
    /// true and isPressed false gives base hidden, up shown and down hidden. When both fields
    /// reference one object, the early return keeps the second assignment from overriding the first
    /// with a different flag, so the shared object shows while either flag is set.
    /// </summary>
    public void SetState()
    {
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(this.BaseStateObject, !this.isPressed2 && !this.isPressed);
        if (this.UpObject == this.DownObject)
        {
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(this.UpObject, this.isPressed2 || this.isPressed);
            return;
        }
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(this.UpObject, this.isPressed2);
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(this.DownObject, this.isPressed);
    }

    /// <summary>
    /// Runs only while isPressed2 is false; it redraws through UpdateVisuals and raises
    /// StateChanged when isPressed is false too.
    /// </summary>
    private void ResetPressed()
    {
        if (!this.isPressed2)
        {
            this.isPressed2 = false;
            this.UpdateVisuals();
            if (!this.isPressed && this.StateChanged != null)
            {
                this.StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Writes the same field as InternalSetUseOnReleaseInsteadOfOnUp.
    /// </summary>
    public void SetUseOnRelease(bool value)
    {
        this.useOnReleaseInsteadOfOnUp = value;
    }

    public bool ReleaseModeEnabled
    {
        get
        {
            return this.useOnReleaseInsteadOfOnUp;
        }
    }

    /// <summary>
    /// Removing with a new Action still works because delegate equality compares target and method,
    /// not instances. The up or release branch follows the flag's current value.
    /// </summary>
    private void UnregisterItemEvents()
    {
        if (base.Item != null)
        {
            base.Item.RemoveOnDownListener(new Action(this.HoverEnter));
            if (this.useOnReleaseInsteadOfOnUp)
            {
                base.Item.OnReleaseEvent -= new Action(this.ReleaseButton);
            }
            else
            {
                base.Item.RemoveOnUpListener(new Action(this.HandleReleaseEvent2));
            }
            base.Item.RemoveOnHoverOverListener(new Action(this.HandleHoverOverEvent));
            base.Item.RemoveOnHoverOutListener(new Action(this.HoldHover));
        }
    }

    /// <summary>
    /// Same wiring shape as RegisterItemEvents, but it uses the item's Subscribe methods and a
    /// direct += on HoverOverEvent.
    /// </summary>
    private void SubscribeItemEvents()
    {
        if (base.Item != null)
        {
            base.Item.SubscribeDown(new Action(this.OnHoverLeft));
            if (this.useOnReleaseInsteadOfOnUp)
            {
                base.Item.SubscribeRelease(new Action(this.HandleReleaseEvent3));
            }
            else
            {
                base.Item.SubscribeUp(new Action(this.HandleRelease));
            }
            base.Item.HoverOverEvent += new Action(this.HandlePressEnd);
            base.Item.SubscribeHoverOut(new Action(this.HandleHoverOutEvent));
        }
    }

    public void AddPressStateHandler(Action<tk2dUIUpDownHoverButton> value)
    {
        this.StateChanged += value;
    }

    private void RefreshOnHover()
    {
        this.RefreshStateVisuals();
    }

    /// <summary>
    /// Runs only while isPressed is false; it redraws through RefreshHoverVisuals and raises
    /// StateChanged if isPressed2 is false as well.
    /// </summary>
    private void ClearHover()
    {
        if (!this.isPressed)
        {
            this.isPressed = false;
            this.RefreshHoverVisuals();
            if (!this.isPressed2 && this.StateChanged != null)
            {
                this.StateChanged(this);
            }
        }
    }

    public bool UsesReleaseEvent
    {
        get
        {
            return this.useOnReleaseInsteadOfOnUp;
        }
    }

    /// <summary>
    /// Same guard and notification as ResetPressed, but it redraws through
    /// UpdateInvertedStateObjects.
    /// </summary>
    private void HandlePressStart()
    {
        if (!this.isPressed2)
        {
            this.isPressed2 = false;
            this.UpdateInvertedStateObjects();
            if (!this.isPressed && this.StateChanged != null)
            {
                this.StateChanged(this);
            }
        }
    }

    private void RefreshAfterRelease()
    {
        this.RefreshStateVisuals();
    }

    private void RegisterItemEvents2()
    {
        if (base.Item != null)
        {
            base.Item.DownEvent += new Action(this.HandlePressCancel);
            if (this.useOnReleaseInsteadOfOnUp)
            {
                base.Item.RegisterRelease(new Action(this.HandleReleaseEvent4));
            }
            else
            {
                base.Item.RegisterUp(new Action(this.OnHoverStarted));
            }
            base.Item.AddOnHoverOverListener(new Action(this.HandleHoverOverEvent));
            base.Item.RegisterHoverOut(new Action(this.ExitHover));
        }
    }

    /// <summary>
    /// Sets isPressed only on a false-to-true change, so repeated calls raise StateChanged once;
    /// the event is skipped while isPressed2 is set.
    /// </summary>
    private void BeginHover()
    {
        if (!this.isPressed)
        {
            this.isPressed = true;
            this.RefreshVisuals2();
            if (!this.isPressed2 && this.StateChanged != null)
            {
                this.StateChanged(this);
            }
        }
    }

    private void RefreshLayout()
    {
        this.UpdateVisuals2();
    }

    /// <summary>
    /// The up or release removal again follows the current flag, as in UnregisterItemEvents.
    /// </summary>
    private void UnsubscribeItemEvents()
    {
        if (base.Item != null)
        {
            base.Item.UnsubscribeDown(new Action(this.HandleDownEvent));
            if (this.useOnReleaseInsteadOfOnUp)
            {
                base.Item.OnReleaseEvent -= new Action(this.HandleReleaseEvent5);
            }
            else
            {
                base.Item.RemoveOnUpListener(new Action(this.SetHoverEnterState));
            }
            base.Item.RemoveOnHoverOverListener(new Action(this.CancelHover));
            base.Item.UnsubscribeHoverOut(new Action(this.EndHover));
        }
    }

    public bool ReleaseTriggersUp
    {
        get
        {
            return this.useOnReleaseInsteadOfOnUp;
        }
    }

    /// <summary>
    /// Runs only while isPressed is true and leaves it true; it redraws through
    /// RefreshVisualsInverted and raises StateChanged unless isPressed2 is set. ListenItemEvents
    /// attaches it to hover-out.
    /// </summary>
    private void ConfirmHover()
    {
        if (this.isPressed)
        {
            this.isPressed = true;
            this.RefreshVisualsInverted();
            if (!this.isPressed2 && this.StateChanged != null)
            {
                this.StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Same guard and notification as ClearHover, but it redraws through UpdateVisualState.
    /// </summary>
    private void CancelHover()
    {
        if (!this.isPressed)
        {
            this.isPressed = false;
            this.UpdateVisualState();
            if (!this.isPressed2 && this.StateChanged != null)
            {
                this.StateChanged(this);
            }
        }
    }

    private void UnregisterItemEvents2()
    {
        if (base.Item != null)
        {
            base.Item.UnregisterDown(new Action(this.HandleDownWhileHovering));
            if (this.useOnReleaseInsteadOfOnUp)
            {
                base.Item.OnReleaseEvent -= new Action(this.HandleReleaseEvent6);
            }
            else
            {
                base.Item.UpEvent -= new Action(this.HandleRelease);
            }
            base.Item.HoverOverEvent -= new Action(this.HandleHoverEnter);
            base.Item.UnregisterHoverOut(new Action(this.HandleHoverEnter2));
        }
    }

    public void RemovePressStateHandler(Action<tk2dUIUpDownHoverButton> value)
    {
        this.StateChanged -= value;
    }

    /// <summary>
    /// The true-to-false counterpart of BeginHover: it clears isPressed, redraws through
    /// UpdateVisuals4, and notifies unless isPressed2 is still set.
    /// </summary>
    private void EndHover()
    {
        if (this.isPressed)
        {
            this.isPressed = false;
            this.UpdateVisuals4();
            if (!this.isPressed2 && this.StateChanged != null)
            {
                this.StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Unlike SetState, the base object here shows whenever isPressed2 is set or isPressed is
    /// clear. Example with distinct objects: isPressed true and isPressed2 false hides base and up
    /// and shows down; both flags false shows base only.
    /// </summary>
    public void UpdateVisuals4()
    {
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(this.BaseStateObject, this.isPressed2 || !this.isPressed);
        if (this.UpObject == this.DownObject)
        {
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(this.UpObject, this.isPressed2 || this.isPressed);
            return;
        }
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(this.UpObject, this.isPressed2);
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(this.DownObject, this.isPressed);
    }

    /// <summary>
    /// Enters when value differs from isPressed2 or isPressed is set. For example, value false with
    /// both flags false does nothing, and so does value true with only isPressed2 set.
    /// </summary>
    public void SetPressedState(bool value)
    {
        if (value != this.isPressed2 || this.isPressed)
        {
            // True sets isPressed, not isPressed2, and notifies without checking the other flag,
            // unlike the input handlers.
            if (value)
            {
                this.isPressed = true;
                this.UpdateVisualState();
                if (this.StateChanged != null)
                {
                    this.StateChanged(this);
                }
            }
            else if (this.isPressed2 && this.isPressed)
            {
                // With both flags set, a false clears both at once; the next two branches each
                // clear a single flag with its own redraw.
                this.isPressed2 = false;
                this.isPressed = false;
                this.RefreshStateVisuals();
                if (this.StateChanged != null)
                {
                    this.StateChanged(this);
                }
            }
            else if (this.isPressed2)
            {
                this.isPressed2 = false;
                this.UpdateInvertedStateObjects();
                if (this.StateChanged != null)
                {
                    this.StateChanged(this);
                }
            }
            else
            {
                this.isPressed = false;
                this.RefreshPressedVisuals();
                if (this.StateChanged != null)
                {
                    this.StateChanged(this);
                }
            }
            // Reached after any branch, so every accepted call forwards ActionName to the item
            // with this button as the argument.
            base.ForwardMessageToItem(this.ActionName, this);
        }
    }

    /// <summary>
    /// Attaches to the item through its Listen methods and the Add listeners, again choosing
    /// release or up by the flag.
    /// </summary>
    private void ListenItemEvents()
    {
        if (base.Item != null)
        {
            base.Item.ListenDown(new Action(this.HandleHoverEnter2));
            if (this.useOnReleaseInsteadOfOnUp)
            {
                base.Item.AddOnReleaseListener(new Action(this.HandleReleaseEvent2));
            }
            else
            {
                base.Item.AddOnUpListener(new Action(this.HandleUpEvent));
            }
            base.Item.ListenHoverOver(new Action(this.HandleHoverOverEvent2));
            base.Item.ListenHoverOut(new Action(this.ConfirmHover));
        }
    }

    /// <summary>
    /// Same guard and notification as ConfirmHover, but it redraws through RefreshHoverVisuals;
    /// UnregisterItemEvents detaches it from hover-out.
    /// </summary>
    private void HoldHover()
    {
        if (this.isPressed)
        {
            this.isPressed = true;
            this.RefreshHoverVisuals();
            if (!this.isPressed2 && this.StateChanged != null)
            {
                this.StateChanged(this);
            }
        }
    }
}
