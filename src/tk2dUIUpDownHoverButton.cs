/*
 * Tracks two flags on a tk2dUIBaseItemControl, isPressed2 and isPressed, and shows or hides
 * BaseStateObject, UpObject and DownObject to match them. Handler methods are attached to Item,
 * and which ones are attached depends on useOnReleaseInsteadOfOnUp. Each handler flips one flag,
 * refreshes the visuals, and raises StateChanged only when the other flag is clear, so listeners
 * hear only when IsEngaged turns on or off. SetPressedState and SetHovered set the flags directly,
 * raise StateChanged and forward ActionName to the item. Every Add and Remove listener method uses
 * the same StateChanged event.
 */
using UnityEngine;

/// <summary>
/// UI Up/Down Hover Button component 
/// </summary>
[AddComponentMenu("2D Toolkit/UI/tk2dUIUpDownHoverButton")]
public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl
{
    

    /// <summary>
    /// Removing a delegate that was never added leaves StateChanged unchanged, which is standard C#
    /// event behaviour.
    /// </summary>
    public void RemoveStateChangedListener2(System.Action<tk2dUIUpDownHoverButton> listener) { StateChanged -= listener; }

    void RegisterHandlers()
    {
        // Unity's bool conversion is false for a null or destroyed Item, so nothing is attached in
        // that case.
        if (Item)
        {
            Item.ijijiijijjijjjjiiijjiiijjjiiijijjjjiijiiijjjiij(new System.Action(OnHoverLeft));
            // The branch follows the flag's value at call time. Changing it through
            // ApplyUseOnRelease or SetUseOnReleaseFlag between registering and unregistering
            // changes which branch runs.
            if (useOnReleaseInsteadOfOnUp)
                Item.iijijjijjjiijijiijiiiijjijijiiiijjiijjjijiijiij(new System.Action(iijiijijiiijijjjijiiiiijjijijjjjijjijjjijijjjij));
            else
                Item.iiiiijjjjjjjjjijijiiijjjijjjiijiijijijjijiiijji(new System.Action(ReleaseButton));
            // Unlike the other registrations here, this one subscribes with += on an event member
            // directly.
            Item.ijiiijjijjjjjjjjjijjjijjjjjjijjjijjijiiiijjjijj += new System.Action(HandlePressDown);
            Item.ijijijjjiiiijijiiijijjijiiiiiiiiijjjjjjjiiijiii(new System.Action(iijjjjjijijijjjjiijjiijiijjjjiijijjijijjijiiiij));
        }
    }

    void RefreshState()
    {
        UpdateVisualState();
    }

    public void SetPressedState(bool value)
    {
        // Parses as (value != isPressed2) || isPressed, so the body always runs while isPressed is
        // set. For example, value=false with both flags false skips the body, and value=true with
        // isPressed2=true and isPressed=false also skips it.
        if (value != isPressed2 || isPressed)
        {
            // Setting to true touches only isPressed. The remaining branches clear whichever flags
            // are set.
            if (value)
            {
                isPressed = true;
                jjijjiiiiiiijijjijjjjjiiijjiijjjiijijijijjijjii();
                if (StateChanged != null) StateChanged(this);
            }
            else if (isPressed2 && isPressed)
            {
                isPressed2 = false;
                isPressed = false;
                ijjjiiiijjjijiiijjijiiijjijiijijijjijjjjiijjiij();
                if (StateChanged != null) StateChanged(this);
            }
            else if (isPressed2)
            {
                isPressed2 = false;
                jjiiiijjjijijjijiiijiijijjjjjiijiijiijjjjjiijji();
                if (StateChanged != null) StateChanged(this);
            }
            else
            {
                isPressed = false;
                UpdateVisuals2();
                if (StateChanged != null) StateChanged(this);
            }
            // Runs once for every call that passes the guard, whichever branch was taken.
            ForwardMessageToItem(ActionName, this);
        }
    }

    /// <summary>
    /// With isPressed still set, the button stays engaged, so StateChanged is not raised.
    /// </summary>
    void HandleUp()
    {
        if (isPressed2)
        {
            isPressed2 = false;
            UpdateVisuals4();
            if (!isPressed && StateChanged != null) StateChanged(this);
        }
    }

    public void RemovePressListener(System.Action<tk2dUIUpDownHoverButton> listener) { StateChanged -= listener; }

    /// <summary>
    /// True only when isPressed is set and isPressed2 is not.
    /// </summary>
    public bool IsHoverOnly()
    {
        return (!isPressed2 && isPressed);
    }

    void ResetState()
    {
        UpdateVisualState();
    }

    public bool IsUsingOnRelease()
    {
        return useOnReleaseInsteadOfOnUp;
    }

	/// <summary>
	/// BaseStateObject is shown only in the hover-only state, matching IsHoverOnly.
	/// </summary>
	public void RefreshVisuals()
	{
		ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isPressed2 && isPressed);
		// When both references are the same object, the early return stops the next two calls from
		// overwriting each other. Without it, the object would end up following isPressed alone,
		// because the last write wins.
		if (UpObject == DownObject)
		{
			ChangeGameObjectActiveStateWithNullCheck(UpObject, !isPressed2 && isPressed);
			return;
		}
		ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
		ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
	}

    public void AddPressListener(System.Action<tk2dUIUpDownHoverButton> listener) { StateChanged += listener; }

    public bool IsOnReleaseEnabled()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    public bool IsEngaged()
    {
        return (isPressed2 || isPressed);
    }

    void UnregisterHandlers()
    {
		if (Item)
		{
			Item.jijjiijjiiijiijiiiijjjjiijiijiiiiijiijiiijjjiii -= new System.Action(iijijjjjijjjiiiijiijiiiijijjjijiijijiijiiiijiii);
			if (useOnReleaseInsteadOfOnUp)
				Item.jijjjiiiijjjjjjijiijjijjjijjijiiiijjijiiiijijjj -= new System.Action(jjjjjijjijjiijjjijjijjiiijjjijjiiiiiijjjjjijiji);
			else
				Item.ijijjjiijiijjjjiiijjjiijijijjjijjijjijjjiiijijj(new System.Action(iiijjijjjjiiijijjijijijijjiiiijjjiijiiiijiiijii));
			Item.ijiiiiijiijiijijjiiijiijjjijiijijiiijjijjjjiijj(new System.Action(iiiijjjijijijjijiiijjiijjiijiiiijjjjjiijiijjiij));
			Item.iijjijiijiiiiiijjjiiiiijjijjjjjijjjjiiiiiijiiji(new System.Action(HandleRelease2));
		}
	}

	/// <summary>
	/// Same layout as RefreshVisuals, but the test is IsEngaged, true when either flag is set,
	/// instead of hover-only.
	/// </summary>
	public void UpdateVisuals()
	{
		ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, isPressed2 || isPressed);
		if (UpObject == DownObject)
		{
			ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2 || isPressed);
			return;
		}
		ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
		ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
	}

    /// <summary>
    /// Same structure as RegisterHandlers. HandleReleaseFromPress is used in release mode and
    /// HandleUp otherwise.
    /// </summary>
    void RegisterHandlers2()
    {
        if (Item)
        {
            Item.ijjiijjjjjjiijjijijijjjjijiijiiijiijijijjjiijji(new System.Action(jiiijijiiiiijijjiijjiiiijjjijiiiiijiijijjiijjji));
            if (useOnReleaseInsteadOfOnUp)
                Item.ijjjijjijiiijiiiiijjijijiiijiiijiijjjjjijiijjii(new System.Action(HandleReleaseFromPress));
            else
                Item.ijjijijjjjiiijjijijjiijjiiiijjjiiijjijjjijjiiij(new System.Action(HandleUp));
            Item.ijiiiiijiijiijijjiiijiijjjijiijijiiijjijjjjiijj(new System.Action(ijiiiiiijiijjiijiijjiijjiijjjiijijjjjjiiijiiijj));
            Item.iijjijiiiijijijijijjjjiiiiijijjjjjijijijiijiiji(new System.Action(PressDown));
        }
    }

    public void AddReleaseListener(System.Action<tk2dUIUpDownHoverButton> listener) { StateChanged += listener; }

    void ForwardSetState()
    {
        SetState();
    }

    /// <summary>
    /// Affects only the next call to a register or unregister method, because those read the flag
    /// when they run.
    /// </summary>
    public void ApplyUseOnRelease(bool useOnRelease) { useOnReleaseInsteadOfOnUp = useOnRelease; }

    public bool IsReleaseTriggered()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    /// <summary>
    /// Uses the same guard as SetPressedState. The false branches leave isPressed2 set and clear
    /// isPressed if it was set. For example, starting with both flags set and value=false ends with
    /// isPressed2=true and isPressed=false.
    /// </summary>
    public void SetHovered(bool value)
    {
        if (value != isPressed2 || isPressed)
        {
            if (value)
            {
                isPressed = true;
                iijjjjijijjjjijiiijiijiijijijiijjjijijiiijiijjj();
                if (StateChanged != null) StateChanged(this);
            }
            else if (isPressed2 && isPressed)
            {
                isPressed2 = true;
                isPressed = false;
                ijjjiiiijjjijiiijjijiiijjijiijijijjijjjjiijjiij();
                if (StateChanged != null) StateChanged(this);
            }
            else if (isPressed2)
            {
                isPressed2 = true;
                UpdateVisuals4();
                if (StateChanged != null) StateChanged(this);
            }
            else
            {
                isPressed = false;
                ijiijjjjjiiiiiijjijjiijjjjijjjiijjjjjiiiijjjjij();
                if (StateChanged != null) StateChanged(this);
            }
            // Forwarded after any branch, exactly as in SetPressedState.
            ForwardMessageToItem(ActionName, this);
        }
    }

    /// <summary>
    /// The path into Item depends on the release flag, exactly as in the register and unregister
    /// methods.
    /// </summary>
    void HandleHoverExit2()
    {
		if (Item)
		{
			Item.jijjiijjiiijiijiiiijjjjiijiijiiiiijiijiiijjjiii -= new System.Action(HoverEnter);
			if (useOnReleaseInsteadOfOnUp)
				Item.ijjjijjijiiijiiiiijjijijiiijiiijiijjjjjijiijjii(new System.Action(HandlePress));
			else
				Item.jjjijiiijijiijijijijjiiijjjjijiijjiijjjjiiijjji(new System.Action(HandleUp));
			Item.ijiiiiijiijiijijjiiijiijjjijiijijiiijjijjjjiijj(new System.Action(jjiijijijjjijijjjjijjiiiijiijjjjjijiijijiijjjii));
			Item.iiijijjijiijjjijiijjiiiijjjijjijjiiijijiijiijij(new System.Action(ijjijijjiiijjijjiiiijijiiiiijjijijjjjijjijjiiii));
		}
	}

    /// <summary>
    /// Clears the hover flag. StateChanged fires only if the press flag is also clear, meaning the
    /// button has just stopped being engaged.
    /// </summary>
    void HandleHoverClear()
    {
        if (isPressed)
        {
            isPressed = false;
            RefreshVisuals2();
            if (!isPressed2 && StateChanged != null) StateChanged(this);
        }
    }

    public void AddStateChangedListener(System.Action<tk2dUIUpDownHoverButton> listener) { StateChanged += listener; }

    public void SetUseOnReleaseFlag(bool useOnRelease) { useOnReleaseInsteadOfOnUp = useOnRelease; }

    public void AddStateChangedListener2(System.Action<tk2dUIUpDownHoverButton> listener) { StateChanged += listener; }

    public bool UsesOnRelease()
    {
        return useOnReleaseInsteadOfOnUp;
    }

    /// <summary>
    /// Guarded so that repeated press-downs do not refresh the visuals or raise the event again.
    /// </summary>
    void HandlePressBegin()
	{
		if (!isPressed2)
		{
			isPressed2 = true;
            UpdateVisualState();
            // For example, if isPressed is already true, IsEngaged was already true, so listeners
            // are not notified.
            if (!isPressed && StateChanged != null) StateChanged(this);
		}
	}

    /// <summary>
    /// Mirror of HandleHoverClear, but refreshes through a different visual method.
    /// </summary>
    void HandlePressEnd()
    {
        if (isPressed)
        {
            isPressed = false;
            jjijjiiiiiiijijjijjjjjiiijjiijjjiijijijijjijjii();
            if (!isPressed2 && StateChanged != null) StateChanged(this);
        }
    }

    /// <summary>
    /// Sets the hover flag and notifies only when it moves the button from idle to engaged.
    /// </summary>
    void HandleHoverBegin()
    {
        if (!isPressed)
        {
            isPressed = true;
            UpdateVisuals4();
            if (!isPressed2 && StateChanged != null) StateChanged(this);
        }
    }

    public void AddHoverEndListener(System.Action<tk2dUIUpDownHoverButton> listener) { StateChanged += listener; }

    /// <summary>
    /// Same effect as HandleUp: it clears the press flag and notifies only if hover is also clear.
    /// </summary>
    void HandlePressCancel()
    {
        if (isPressed2)
        {
            isPressed2 = false;
            UpdateVisuals4();
            if (!isPressed && StateChanged != null) StateChanged(this);
        }
    }

    /// <summary>
    /// Attached in release mode by RegisterHandlers2. It clears the press flag and refreshes
    /// through SetState instead of UpdateVisuals4.
    /// </summary>
    void HandleReleaseFromPress()
    {
        if (isPressed2)
        {
            isPressed2 = false;
            SetState();
            if (!isPressed && StateChanged != null) StateChanged(this);
        }
    }
}
