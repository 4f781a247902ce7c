/*
 * Tracks two flags, isPressed and isPressed2, for a tk2d UI item and drives its state objects from
 * them. Each handler changes one flag only when its guard holds, refreshes the visuals through a
 * helper and raises StateChanged only if the other flag is clear. SetState(bool) sets the flags
 * directly, always raises StateChanged and then forwards ActionName to the item.
 * RegisterItemEvents and HookUpButtonEvents add and remove handlers on Item's events.
 */
using System;
using UnityEngine;

public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl {
	public bool UseOnReleaseInsteadOfOnUp
	{
		set
		{
			useOnReleaseInsteadOfOnUp = value;
		}
		get
		{
			return useOnReleaseInsteadOfOnUp;
		}
	}

	/// <summary>
	/// Same effect as the property setter. RegisterItemEvents reads the flag only when it runs, so
	/// a later change does not alter the event already subscribed.
	/// </summary>
	public void SetUseOnRelease2(bool value) {
		useOnReleaseInsteadOfOnUp = value;
	}

	/// <summary>
	/// True if either flag is set. IsInteractable instead needs isPressed set and isPressed2 clear.
	/// </summary>
	public bool IsActive
	{
		get
		{
			return isPressed2 || isPressed;
		}
	}

	public bool IsInteractable
	{
		get
		{
			return !isPressed2 && isPressed;
		}
	}

	/// <summary>
	/// Raised with this instance as its argument. Every raise checks for null first.
	/// </summary>
	public event Action<tk2dUIUpDownHoverButton> StateChanged;
	
	
	/// <summary>
	/// If UpObject and DownObject are the same object, it is active exactly when isPressed is set
	/// and isPressed2 is clear. Otherwise UpObject follows isPressed2 and DownObject follows
	/// isPressed. For example, isPressed=true and isPressed2=false leaves BaseStateObject and
	/// DownObject active and UpObject inactive.
	/// </summary>
	public void SetDownState() {
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isPressed2 && isPressed);
		if (UpObject == DownObject) {
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, !isPressed2 && isPressed);
		} else {
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
		}
	}
	
	/// <summary>
	/// Applies the same object states as SetDownState.
	/// </summary>
	public void SetOverState() {
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isPressed2 && isPressed);
		if (UpObject == DownObject) {
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, !isPressed2 && isPressed);
		} else {
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
		}
	}
	
	void HandleHoverCleared()
	{
		if (!isPressed)
		{
			isPressed = false;
			UpdateVisuals3();
			if (!isPressed2 && null != StateChanged) {
				StateChanged(this);
			}
		}
	}

	/// <summary>
	/// Calls the parameterless SetState overload, not SetState(bool).
	/// </summary>
	void HandleHoverExit()
	{
		if (isPressed)
		{
			isPressed = false;
			SetState();
			if (!isPressed2 && null != StateChanged) {
				StateChanged(this);
			}
		}
	}
	
	void HandlePressCleared()
	{
		if (!isPressed2)
		{
			isPressed2 = false;
			SetDownState();
			if (!isPressed && null != StateChanged) {
				StateChanged(this);
			}
		}
	}
	
	void HandlePressExit()
	{
		if (isPressed2)
		{
			isPressed2 = false;
			UpdateVisuals();
			if (!isPressed && null != StateChanged) {
				StateChanged(this);
			}
		}
	}
	
	void RefreshPressedVisuals() 
	{
		ApplyPressedVisuals();
	}

	void RefreshVisualState() 
	{
		UpdateVisualState();
	}

	void RefreshSecondaryVisuals() 
	{
		UpdateVisuals2();
	}
	
	void HandleHoverClearedAlt()
	{
		if (!isPressed)
		{
			isPressed = false;
			ApplyReleasedVisuals();
			if (!isPressed2 && null != StateChanged) {
				StateChanged(this);
			}
		}
	}
	
	void HandleHoverEnter()
	{
		if (!isPressed)
		{
			isPressed = true;
			UpdateVisuals4();
			if (!isPressed2 && null != StateChanged) {
				StateChanged(this);
			}
		}
	}

	/// <summary>
	/// The event fires only while isPressed is clear, so a change in either flag is reported only
	/// while the other one is off.
	/// </summary>
	void HandlePressEnter()
	{
		if (!isPressed2)
		{
			isPressed2 = true;
			UpdateVisualState();
			if (!isPressed && null != StateChanged) {
				StateChanged(this);
			}
		}
	}

	void HandleReleased()
	{
		if (!isPressed2)
		{
			isPressed2 = false;
			SetUpState();
			if (!isPressed && null != StateChanged) {
				StateChanged(this);
			}
		}
	}

	void HandleHoverLeave()
	{
		if (isPressed)
		{
			isPressed = false;
			SetUpState();
			if (!isPressed2 && null != StateChanged) {
				StateChanged(this);
			}
		}
	}

	void HandleDownWhileHovering()
	{
		if (!isPressed2)
		{
			isPressed2 = true;
			ApplyDownVisuals();
			if (!isPressed && null != StateChanged) {
				StateChanged(this);
			}
		}
	}

	void HandleDownReleased()
	{
		if (!isPressed)
		{
			isPressed = false;
			SetOverState();
			if (!isPressed2 && null != StateChanged) {
				StateChanged(this);
			}
		}
	}

	void HandleHoverOver()
	{
		if (!isPressed)
		{
			isPressed = true;
			SetOverState();
			if (!isPressed2 && null != StateChanged) {
				StateChanged(this);
			}
		}
	}
	
	/// <summary>
	/// Runs when newState differs from isPressed2 or when isPressed is set. For example,
	/// newState=false with both flags clear changes nothing and forwards nothing. newState=false
	/// with both flags set clears isPressed2, keeps isPressed and shows the over state.
	/// </summary>
	public void SetState(bool newState) {
		if (newState != isPressed2 || isPressed)
		{
			if (newState) 
			{
				isPressed = true;
				ApplyPressedVisuals();
				if (null != StateChanged) {
					StateChanged(this);
				}
			} 
			else if (isPressed2 && isPressed)
			{
				isPressed2 = false;
				isPressed = true;
				SetOverState();
				if (null != StateChanged) {
					StateChanged(this);
				}
			}
			else if (isPressed2)
			{
				isPressed2 = true;
				RefreshVisualsInverted();
				if (null != StateChanged) {
					StateChanged(this);
				}
			}
			else
			{
				isPressed = false;
				UpdateVisuals4();
				if (null != StateChanged) {
					StateChanged(this);
				}
			}
			
			ForwardMessageToItem(ActionName, this);
		}
	}
	
	/// <summary>
	/// Does nothing when Item is null. useOnReleaseInsteadOfOnUp picks whether OnRelease or OnUp
	/// gets a handler.
	/// </summary>
	void RegisterItemEvents()
	{
		if (null != Item) 
		{
			Item.OnDown += HandleDown;
			if (useOnReleaseInsteadOfOnUp) {
				Item.OnRelease += ReleaseButton;
			} else {
				Item.OnUp += RefreshPressedState;
			}
			Item.OnHoverOver += HandleStateChange;
			Item.OnHoverOut += HandleHoverOut;
		}
	}

	/// <summary>
	/// Removes handlers from the same Item events, using the same flag to choose between OnRelease
	/// and OnUp.
	/// </summary>
	void HookUpButtonEvents()
	{
		if (null != Item) 
		{
			Item.OnDown -= HandleRelease;
			if (useOnReleaseInsteadOfOnUp) {
				Item.OnRelease -= HandleReleaseOutside;
			} else {
				Item.OnUp -= HandleUp;
			}
			Item.OnHoverOver -= AddStateChangedHandler;
			Item.OnHoverOut -= HandlePressUp;
		}
	}

}
