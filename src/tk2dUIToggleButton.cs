/*
 * Keeps a two-state toggle in step with its item's input. Each toggle flips isOn, shows
 * OnStateObject or OffStateObject, raises ToggleChanged and forwards ToggleMessageName to the
 * item. Handlers are attached in OnEnable and detached in OnDisable.
 */
using System;
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/tk2dUIToggleButton")]
public class tk2dUIToggleButton : tk2dUIBaseItemControl
{
	public GameObject OffStateObject;

	public GameObject OnStateObject;

	/// <summary>
	/// When true the state flips on press-down, otherwise on click.
	/// </summary>
	public bool ActivateOnStart;

	private bool canToggle;

	[SerializeField]
	private bool isOn = true;

	public string ToggleMessageName = "";

	public event Action<tk2dUIToggleButton> ToggleChanged;

	public bool IsOn
	{
		get
		{
			return isOn;
		}
		set
		{
			// Assigning the current value does nothing, and unlike a click this path never
			// forwards the message.
			if (isOn != value)
			{
				isOn = value;
				UpdateVisual();
				if (this.ToggleChanged != null)
				{
					this.ToggleChanged(this);
				}
			}
		}
	}

	public bool CanToggle
	{
		get
		{
			return canToggle;
		}
		set
		{
			canToggle = value;
		}
	}

	private void Start()
	{
		UpdateVisual();
	}

	private void OnEnable()
	{
		if (Item != null)
		{
			Item.OnClick += ClickHandler;
			Item.OnDown += DownHandler;
		}
	}

	private void OnDisable()
	{
		if (Item != null)
		{
			Item.OnClick -= ClickHandler;
			Item.OnDown -= DownHandler;
		}
	}

	private void ClickHandler()
	{
		if (!ActivateOnStart)
		{
			ToggleState();
		}
	}

	private void DownHandler()
	{
		if (ActivateOnStart)
		{
			ToggleState();
		}
	}

	private void ToggleState()
	{
		// With canToggle true, only off-to-on happens, so clicking a button that is already on
		// leaves it on.
		if (!isOn || !canToggle)
		{
			isOn = !isOn;
			UpdateVisual();
			if (this.ToggleChanged != null)
			{
				this.ToggleChanged(this);
			}
			ForwardMessageToItem(ToggleMessageName, this);
		}
	}

	private void UpdateVisual()
	{
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(OffStateObject, !isOn);
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(OnStateObject, isOn);
	}
}
