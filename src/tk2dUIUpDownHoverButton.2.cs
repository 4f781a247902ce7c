/*
 * Keeps two flags, isPressed and isPressed2, which decide which of BaseStateObject, UpObject and
 * DownObject are active, and raises StateChanged when their combined state changes. Each handler
 * flips one flag, refreshes the visuals, and fires StateChanged only when the other flag is false,
 * so listeners hear only the moments when IsActive turns on or off. The Register and Apply methods
 * attach handlers to Item, and useOnReleaseInsteadOfOnUp picks between release and up callbacks at
 * the moment they run. The listener methods all share the one StateChanged delegate.
 */
using System;
using UnityEngine;

public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl
{
    #region Input
    /// <summary>
    /// Acts only when isPressed2 goes from false to true, so repeated presses neither rerun
    /// SetState nor notify twice.
    /// </summary>
    private void HandlePress() 
    {
        if (!isPressed2)
        {
            isPressed2 = true;
            SetState();

            // If isPressed was already true, IsActive was already true, so listeners see no change
            // and are not called.
            if (!isPressed && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }
    
    public void UpdateVisuals2()
    {
        bool go = true;
        // Since == binds tighter than ||, this reads isPressed2 || (isPressed == true), the same
        // value as isPressed2 || isPressed.
        tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, isPressed2 || isPressed == go);
        
        // When both fields hold the same object, or both are null, one call sets it from either
        // flag; two separate calls would let the second overwrite the first.
        if (UpObject == DownObject)
        {
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2 || isPressed);
        }
        else 
        {
            // With distinct objects, UpObject follows isPressed2 alone and DownObject follows
            // isPressed alone.
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
        }
    }
    
    /// <summary>
    /// Same guard and notification rule as HandlePress, but refreshes through RefreshVisuals2.
    /// </summary>
    private void HandleHoverEnter2() 
    {
        if (!isPressed2) 
        {
            isPressed2 = true;
            RefreshVisuals2();

            if (!isPressed && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }
    
    /// <summary>
    /// Only Register or Apply calls made after this see the new value; handlers already attached to
    /// Item stay as they are.
    /// </summary>
    public void SetUseOnReleaseInsteadOfOnUp(bool use)
    {
        useOnReleaseInsteadOfOnUp = use;
    }
    
    private void HandleHoverExit() 
    {
        // Clears isPressed2 only if it was set; StateChanged then fires only if isPressed is also
        // false, meaning IsActive just went from true to false.
        if (isPressed2) 
        {
            isPressed2 = false;
            RefreshVisuals2();
            
            if (!isPressed && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Does nothing when Item is null; the second callback is the release one or the up one,
    /// depending on the flag.
    /// </summary>
    private void RegisterItemCallbacks()
    {
        if (Item != null)
        {
            Item.SetPressCallback(new Action(HandleReleased));
            if (useOnReleaseInsteadOfOnUp)
            {
                Item.SetReleaseCallback(new Action(HandlePressedStateChanged));    
            }
            else 
            {
                Item.SetUpCallback(new Action(HandleUp));    
            }
            Item.SetHoverCallback(new Action(HandleOver));
            Item.SetExitCallback(new Action(HandlePressUp));
        }
    }
    
    private void UnregisterCallbacks()
    {
        if (Item != null)
        {
            // Delegate removal matches by target and method, so this new delegate detaches a
            // HandleHoverEnter2 subscription added earlier; if none exists, OnPressed is
            // unchanged.
            Item.OnPressed -= new Action(HandleHoverEnter2);
            if (useOnReleaseInsteadOfOnUp)
            {
                Item.SetReleaseCallback(new Action(HandlePress));
            }
            else 
            { 
                Item.ClearUpCallback(new Action(HandleHoverStay));
            }
            Item.SetHoverEnterCallback(new Action(HandleOut));
            Item.SetHoverExitCallback(new Action(HandleExit));
        }   
    }

    private void Unlock() 
    {
        // Mirrors HandleHoverExit for the other flag: clears isPressed and notifies only if
        // isPressed2 is false.
        if (isPressed)
        {
            isPressed = false;
            ApplyState();
            if (!isPressed2 && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }

    private void RegisterDownEvents()
    {
        if (Item != null)
        {
            Item.SetDownCallback(new Action(HandleDownWhileHovering));
            if (useOnReleaseInsteadOfOnUp)
            {
                Item.SetReleaseHandler(new Action(HandleReleaseFromPress));    
            }
            else 
            {
                Item.SetUpHandler(new Action(HandleUp));    
            }
            Item.SetOverHandler(new Action(HandleHoverEnter));
            Item.SetOutHandler(new Action(HandleLeave));
        }
    }

    public void RemoveStateChangedListener(Action<tk2dUIUpDownHoverButton> value)
    {
        // Removing a delegate that was never added leaves StateChanged unchanged; removing the
        // last one makes it null, which the null checks before each invocation allow for.
        StateChanged -= value;
    }
    
    private void HandleRelease2() 
    {
        if (isPressed)
        {
            isPressed = false;
            ApplyState();
            if (!isPressed2 && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// This and AddStateChangedHandler add to the same delegate, so adding one listener through
    /// both makes it run twice per change.
    /// </summary>
    public void AddStateChangedListener(Action<tk2dUIUpDownHoverButton> value)
    {
        StateChanged += value;
    }

    public void AddStateChangedHandler(Action<tk2dUIUpDownHoverButton> value)
    {
        StateChanged += value;
    }

    private void RegisterClickEvents()
    {
        if (Item != null)
        {
            Item.SetClickCallback(new Action(HandleClick));
            if (useOnReleaseInsteadOfOnUp)
            {
                Item.SetReleaseListener(new Action(ReleaseButton));    
            }
            else 
            {
                Item.SetUpListener(new Action(HandleUpInside));    
            }
            Item.SetDownListener(new Action(HandlePressDown));
            Item.SetCancelCallback(new Action(HandleRelease2));
        }
    }

    private void LockHover() 
    {
        // Runs only when isPressed is already true, so the assignment keeps it true; StateChanged
        // still fires whenever isPressed2 is false, even though no flag changed.
        if (isPressed)
        {
            isPressed = true;
            ApplyHoverState();
            if (!isPressed2 && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }

    private void Refresh()
    {
        UpdateVisuals();
    }

    public bool GetUseOnRelease()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    private void RegisterPressEvents()
    {
        if (Item != null)
        {
            Item.SetPressHandler(new Action(HandlePressStart));
            if (useOnReleaseInsteadOfOnUp)
            {
                Item.SetReleaseCallback(new Action(HandleReleaseInside));    
            }
            else 
            {
                Item.SetUpCallback(new Action(HandleUpOutside));    
            }
            Item.SetHoverEnterCallback(new Action(HandleHoverEnter3));
            Item.SetExitCallback(new Action(HandleExitHover));
        }
    }

    private void RegisterReleaseEvents()
    {
        if (Item != null)
        {
            Item.SetReleaseTarget(new Action(HandleRelease));
            if (useOnReleaseInsteadOfOnUp)
            {
                Item.SetReleaseCallback(new Action(HandleReleaseEnd));
            }
            else 
            { 
                // Uses -= on the event directly instead of a setter, so only a matching
                // ReleaseButton subscription is removed.
                Item.OnUpEvent -= new Action(ReleaseButton);
            }
            Item.OnHoverEvent -= new Action(HandleHoverEnter3);
            Item.SetHoverExitCallback(new Action(HandlePressUp));
        }   
    }

    private void RegisterHoverEvents()
    {
        if (Item != null)
        {
            Item.SetPressListener(new Action(HandleRelease));
            if (useOnReleaseInsteadOfOnUp)
            {
                Item.SetReleaseCallback(new Action(HandleReleaseCheck));    
            }
            else 
            {
                Item.SetUpTarget(new Action(HandleUpOutside));    
            }
            Item.SetHoverEnterCallback(new Action(HandleStateChange));
            Item.SetLeaveCallback(new Action(Unlock));
        }
    }

    /// <summary>
    /// True only in the state where isPressed is set and isPressed2 is clear; for example, pressed
    /// true and pressed2 false gives true.
    /// </summary>
    public bool IsPressedOnly()
    {
        return !isPressed2 && isPressed;
    }

    private void ApplyStateNow()
    {
        ApplyState();
    }

    private void RegisterMouseEvents()
    {
        if (Item != null)
        {
            Item.SetDownTarget(new Action(HandleHoverEnter2));
            if (useOnReleaseInsteadOfOnUp)
            {
                Item.SetReleaseListener(new Action(HandleReleaseOutside));    
            }
            else 
            {
                // += adds a subscription each time this runs, so calling RegisterMouseEvents twice
                // makes HandleUp run twice per up event.
                Item.OnUpEvent += new Action(HandleUp);    
            }
            Item.SetDownListener(new Action(HandleHoverBegin));
            Item.SetExitListener(new Action(ExitHover));
        }
    }

    public void RemoveStateChangedCallback(Action<tk2dUIUpDownHoverButton> value)
    {
        StateChanged -= value;
    }

    public bool IsActive()
    {
        // The combined value whose false-to-true and true-to-false changes are what StateChanged
        // reports.
        return isPressed2 || isPressed;
    }

    private void ApplyIdle()
    {
        if (Item != null)
        {
            Item.SetClickCallback(new Action(OnHoverLeft));
            if (useOnReleaseInsteadOfOnUp)
            {
                Item.SetReleaseListener(new Action(HandleReleaseOutside));    
            }
            else 
            {
                Item.SetUpListener(new Action(HandlePress));    
            }
            // These += subscriptions build up over repeated ApplyIdle calls in the same way.
            Item.OnHoverEvent += new Action(HandleStateChange);
            Item.OnExitEvent += new Action(HandleExitIdle);
        }
    }

    public void RemoveStateChangedHandler(Action<tk2dUIUpDownHoverButton> value)
    {
        StateChanged -= value;
    }

    private void HandleHoverStay() 
    {
        // Acts only when isPressed2 is already true, so it keeps the flag set, redraws through
        // RefreshVisuals, and notifies if isPressed is false.
        if (isPressed2)
        {
            isPressed2 = true;
            RefreshVisuals();
            if (!isPressed && StateChanged != null)
            {
                StateChanged(this);
            }
        }
    }

    private void RegisterIdleEvents()
    {
        if (Item != null)
        {
            Item.SetPressCallback(new Action(HandleDownIdle));
            if (useOnReleaseInsteadOfOnUp)
            {
                // Only this branch removes a handler; the other branch adds HandleUpIdle through
                // SetClickHandler.
                Item.OnReleaseEvent -= new Action(HandleReleaseOutside);
            }
            else 
            { 
                Item.SetClickHandler(new Action(HandleUpIdle));
            }
            Item.SetEnterHandler(new Action(HandleEnterIdle));
            Item.SetExitHandler(new Action(HandleRelease2));
        }   
    }

    /// <summary>
    /// Same effect as SetUseOnReleaseInsteadOfOnUp; it writes the same field.
    /// </summary>
    public void SetUseOnRelease(bool use)
    {
        useOnReleaseInsteadOfOnUp = use;
    }
    
    #endregion
}
