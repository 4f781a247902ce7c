/*
 * Tracks a button's state in two flags, isPressed and isPressed2, and keeps its base, up and down
 * child objects and its StateChanged listeners in step with them. Several methods wire the Item's
 * down, up or release, hover-over and hover-out events to handlers, choosing release or up from
 * useOnReleaseInsteadOfOnUp. The handlers and the Pressed and Disabled setters change a flag, call
 * a refresh method to show or hide objects, then raise StateChanged. The setters also forward
 * ActionName to the item. Listeners are added and removed with a lock-free compare-and-swap loop
 * on the StateChanged field.
 */
using System;
using System.Threading;
using UnityEngine;

public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl
{
	/// <summary>
	/// Does nothing when Item is null; otherwise hooks the down event, either up or release, and
	/// both hover events.
	/// </summary>
	private void SubscribeInputEvents()
	{
		if (Item != null)
		{
			Item.DownEvent += new Action(OnItemDown);
			// Only one of release or up is hooked, so a click reaches a handler once, through
			// whichever event the flag selects.
			if (useOnReleaseInsteadOfOnUp)
			{
				Item.ApplyReleaseListener(new Action(OnItemRelease));
			}
			else
			{
				Item.UpEvent += new Action(OnItemUp);
			}
			Item.ApplyHoverOverListener(new Action(HandleHoverEnter));
			Item.HoverOutEvent += new Action(OnItemHoverOut);
		}
	}

	/// <summary>
	/// The base object shows only when both flags are clear; for example, isPressed true and
	/// isPressed2 false hides it.
	/// </summary>
	public void RefreshVisuals2()
	{
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isPressed2 && !isPressed);
		// When up and down are the same object, a single call decides its state, because a second
		// call would overwrite the first; with isPressed true and isPressed2 false the shared
		// object shows.
		if (UpObject == DownObject)
		{
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, !isPressed2 && isPressed);
			return;
		}
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
	}

	/// <summary>
	/// Unlike RefreshVisuals2, the base shows while isPressed is set and isPressed2 is clear.
	/// </summary>
	public void RefreshVisualsInverted()
	{
		bool flag = true;
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isPressed2 && isPressed == flag);
		if (UpObject == DownObject)
		{
			// A shared up/down object shows if either flag is set.
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2 || isPressed);
			return;
		}
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
	}

	/// <summary>
	/// Delegates are immutable, so Combine builds a new list. CompareExchange stores it only if the
	/// field still holds the list that was read; otherwise the loop retries with the value another
	/// thread wrote, so no concurrent add is lost.
	/// </summary>
	public void AddStateChangeListener(Action<tk2dUIUpDownHoverButton> listener)
	{
		Action<tk2dUIUpDownHoverButton> current = StateChanged;
		Action<tk2dUIUpDownHoverButton> previous;
		do
		{
			previous = current;
			Action<tk2dUIUpDownHoverButton> combined = (Action<tk2dUIUpDownHoverButton>)Delegate.Combine(previous, listener);
			current = Interlocked.CompareExchange(ref StateChanged, combined, previous);
		}
		while (current != previous);
	}


	/// <summary>
	/// Acts only when isPressed changes from false to true, so repeated calls raise no extra
	/// events.
	/// </summary>
	private void HandlePressRepeat()
	{
		if (!isPressed)
		{
			isPressed = true;
			UpdateVisualState();
			// Listeners are not told while isPressed2 is already set.
			if (!isPressed2 && StateChanged != null)
			{
				StateChanged(this);
			}
		}
	}


	/// <summary>
	/// True only when isPressed is set and isPressed2 is clear; CanPress, IsHoverOnly and
	/// IsPressEnabledAlt return the same expression.
	/// </summary>
	public bool IsPressEnabled()
	{
		return !isPressed2 && isPressed;
	}

	private void SubscribeItemEvents()
	{
		if (Item != null)
		{
			Item.ApplyDownListener(new Action(OnItemDown2));
			if (useOnReleaseInsteadOfOnUp)
			{
				Item.ApplyReleaseListener2(new Action(HandlePress));
			}
			else
			{
				Item.ApplyUpListener(new Action(OnItemUp2));
			}
			Item.ApplyHoverOverListener(new Action(ResetHoverState));
			Item.ApplyHoverOutListener(new Action(PressDown));
		}
	}

	/// <summary>
	/// A true value sets isPressed and leaves isPressed2 as it is; a false value clears whichever
	/// flags are set and picks the refresh method for that case.
	/// </summary>
	public void Pressed(bool value)
	{
		// Skips all work, including the forwarded message, only when value equals isPressed2 and
		// isPressed is clear; for example, value false with both flags clear does nothing.
		if (value != isPressed2 || isPressed)
		{
			if (value)
			{
				isPressed = true;
				UpdateVisuals();
				if (StateChanged != null)
				{
					StateChanged(this);
				}
			}
			else if (isPressed2 && isPressed)
			{
				isPressed2 = false;
				isPressed = false;
				RefreshReleasedVisuals();
				if (StateChanged != null)
				{
					StateChanged(this);
				}
			}
			else if (isPressed2)
			{
				isPressed2 = false;
				UpdateVisuals3();
				if (StateChanged != null)
				{
					StateChanged(this);
				}
			}
			else
			{
				isPressed = false;
				RefreshIdleVisuals();
				if (StateChanged != null)
				{
					StateChanged(this);
				}
			}
			// Runs after whichever branch changed state, so the item receives ActionName once per
			// accepted call, after the listeners.
			ForwardMessageToItem(ActionName, this);
		}
	}

	private void SubscribeHoverEvents()
	{
		if (Item != null)
		{
			Item.ApplyDownListener2(new Action(OnItemDown3));
			if (useOnReleaseInsteadOfOnUp)
			{
				Item.ApplyReleaseListener(new Action(ReleaseButton));
			}
			else
			{
				Item.ApplyUpListener2(new Action(OnItemUp3));
			}
			Item.ApplyHoverOverListener2(new Action(OnItemHoverOver));
			Item.ApplyHoverOutListener2(new Action(OnItemHoverOut2));
		}
	}

	private void HandleHoverExit3()
	{
		if (isPressed)
		{
			isPressed = false;
			UpdateHoverStateObjects();
			if (!isPressed2 && StateChanged != null)
			{
				StateChanged(this);
			}
		}
	}

	/// <summary>
	/// Same guard and flag logic as Pressed, but refreshes through UpdateVisuals4,
	/// RefreshPressedVisuals, RefreshVisualsInverted or RefreshVisuals.
	/// </summary>
	public void Disabled(bool value)
	{
		if (value != isPressed2 || isPressed)
		{
			if (value)
			{
				isPressed = true;
				UpdateVisuals4();
				if (StateChanged != null)
				{
					StateChanged(this);
				}
			}
			else if (isPressed2 && isPressed)
			{
				isPressed2 = false;
				isPressed = false;
				RefreshPressedVisuals();
				if (StateChanged != null)
				{
					StateChanged(this);
				}
			}
			else if (isPressed2)
			{
				isPressed2 = false;
				RefreshVisualsInverted();
				if (StateChanged != null)
				{
					StateChanged(this);
				}
			}
			else
			{
				isPressed = false;
				RefreshVisuals();
				if (StateChanged != null)
				{
					StateChanged(this);
				}
			}
			ForwardMessageToItem(ActionName, this);
		}
	}

	/// <summary>
	/// Same compare-and-swap add as AddStateChangeListener.
	/// </summary>
	public void AddStateChangeListener2(Action<tk2dUIUpDownHoverButton> listener)
	{
		Action<tk2dUIUpDownHoverButton> current = StateChanged;
		Action<tk2dUIUpDownHoverButton> previous;
		do
		{
			previous = current;
			Action<tk2dUIUpDownHoverButton> combined = (Action<tk2dUIUpDownHoverButton>)Delegate.Combine(previous, listener);
			current = Interlocked.CompareExchange(ref StateChanged, combined, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// Hooks the item's events to a different set of handlers than the other subscription methods;
	/// does nothing when Item is null.
	/// </summary>
	private void SubscribeTouchEvents()
	{
		if (Item != null)
		{
			Item.ApplyDownListener3(new Action(OnPressStop));
			if (useOnReleaseInsteadOfOnUp)
			{
				Item.ReleaseEvent += new Action(HandleHoverExit);
			}
			else
			{
				Item.ApplyUpListener3(new Action(OnItemRelease));
			}
			Item.ApplyHoverOverListener3(new Action(HandleDownReleased));
			Item.ApplyHoverOutListener3(new Action(LockHover));
		}
	}

	private void SubscribeMouseEvents()
	{
		if (Item != null)
		{
			Item.ApplyDownListener(new Action(OnItemDown4));
			if (useOnReleaseInsteadOfOnUp)
			{
				Item.ApplyReleaseListener(new Action(OnItemRelease2));
			}
			else
			{
				Item.ApplyUpListener4(new Action(OnItemUp3));
			}
			Item.ApplyHoverOverListener2(new Action(OnItemHoverOver2));
			Item.HoverOutEvent += new Action(OnItemHoverOut3);
		}
	}

	private void SubscribeItemEvents2()
	{
		if (Item != null)
		{
			Item.ApplyDownListener4(new Action(OnItemDown4));
			if (useOnReleaseInsteadOfOnUp)
			{
				Item.ApplyReleaseListener3(new Action(OnItemRelease3));
			}
			else
			{
				Item.ApplyUpListener3(new Action(SetHoverEnterState));
			}
			Item.HoverOverEvent -= new Action(HandleStateChange);
			Item.ApplyHoverOutListener4(new Action(OnItemHoverOut));
		}
	}

	public bool CanPress()
	{
		return !isPressed2 && isPressed;
	}

	/// <summary>
	/// True when either flag is set, the same condition under which RefreshVisualsInverted shows a
	/// shared up/down object.
	/// </summary>
	public bool IsActive()
	{
		return isPressed2 || isPressed;
	}

	public bool IsHoverOnly()
	{
		return !isPressed2 && isPressed;
	}

	public bool UsesReleaseInsteadOfUp()
	{
		return useOnReleaseInsteadOfOnUp;
	}

	/// <summary>
	/// Acts only when isPressed2 changes from false to true; listeners are skipped while isPressed
	/// is already set.
	/// </summary>
	private void HandleRelease()
	{
		if (!isPressed2)
		{
			isPressed2 = true;
			UpdateVisuals2();
			if (!isPressed && StateChanged != null)
			{
				StateChanged(this);
			}
		}
	}

	public bool UsesReleaseInsteadOfUp2()
	{
		return useOnReleaseInsteadOfOnUp;
	}

	/// <summary>
	/// Mirrors the add loop with Delegate.Remove. Removing a listener that was never added leaves
	/// the list unchanged, and removing the last one leaves the field null.
	/// </summary>
	public void RemoveStateChangeListener(Action<tk2dUIUpDownHoverButton> listener)
	{
		Action<tk2dUIUpDownHoverButton> current = StateChanged;
		Action<tk2dUIUpDownHoverButton> previous;
		do
		{
			previous = current;
			Action<tk2dUIUpDownHoverButton> remaining = (Action<tk2dUIUpDownHoverButton>)Delegate.Remove(previous, listener);
			current = Interlocked.CompareExchange(ref StateChanged, remaining, previous);
		}
		while (current != previous);
	}

	private void UnsubscribeHoverEvents()
	{
		if (Item != null)
		{
			Item.ApplyDownListener3(new Action(OnItemDown2));
			if (useOnReleaseInsteadOfOnUp)
			{
				Item.ReleaseEvent -= new Action(OnItemUp2);
			}
			else
			{
				Item.ApplyUpListener3(new Action(OnItemUp4));
			}
			Item.ApplyHoverOverListener4(new Action(OnItemHoverOver3));
			Item.ApplyHoverOutListener5(new Action(HandlePressUp));
		}
	}

	public bool IsPressEnabledAlt()
	{
		return !isPressed2 && isPressed;
	}

	/// <summary>
	/// Same loop as AddStateChangeListener, so adding one listener twice makes it run twice per
	/// event.
	/// </summary>
	public void AddStateChangeListener3(Action<tk2dUIUpDownHoverButton> listener)
	{
		Action<tk2dUIUpDownHoverButton> current = StateChanged;
		Action<tk2dUIUpDownHoverButton> previous;
		do
		{
			previous = current;
			Action<tk2dUIUpDownHoverButton> combined = (Action<tk2dUIUpDownHoverButton>)Delegate.Combine(previous, listener);
			current = Interlocked.CompareExchange(ref StateChanged, combined, previous);
		}
		while (current != previous);
	}
}
