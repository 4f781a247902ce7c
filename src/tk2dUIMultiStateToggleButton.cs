using System;
using UnityEngine;

/// <summary>
/// Multi state buttons - Toggle through multiple states, firing an event on each change
/// </summary>
[AddComponentMenu("2D Toolkit/UI/tk2dUIMultiStateToggleButton")]
public class tk2dUIMultiStateToggleButton : tk2dUIBaseItemControl {
    /// <summary>
    /// State GameObjects.
    /// The gameobject of the active state is activated, all others are deactivated
    /// </summary>
    public GameObject[] StateObjects;

    /// <summary>
    /// If set, the state advances when the button is pressed down instead of when it is clicked
    /// </summary>
    public bool LoopStates;
	
	private int index;

    /// <summary>
    /// The event raised when a change is made.  The event receives an instance of itself as a parameter.
    /// </summary>
    public event System.Action<tk2dUIMultiStateToggleButton> StateChanged;

    /// <summary>
    /// Name of the method that is sent through the item when the state changes
    /// </summary>
    public string ChangeMessage = "";
	
	/// <summary>
	/// Handlers added here are removed in OnDisable, so a disabled button ignores input and never
	/// subscribes twice.
	/// </summary>
	private void OnEnable() {
		if (Item) {
			Item.OnClick += ButtonClick;
			Item.OnDown += ButtonDown;
		}
	}

	private void OnDisable() {
		if (Item) {
			Item.OnClick -= ButtonClick;
			Item.OnDown -= ButtonDown;
		}
	}

    private void Start()
    {
        // Shows the starting state without raising StateChanged or the change message.
        SetState();
    }

	/// <summary>
	/// The state of the toggle button
	/// </summary>
	public int ToggleState {
		get {
			return index;
		}
		set {
			if (value >= StateObjects.Length) {
				value = StateObjects.Length - 1;
			} 
			if (value < 0) {
				value = 0;
			}
			// Assigning the current state does nothing, so listeners hear only real changes.
			if (index != value) {
				index = value;
				// Objects are switched before listeners are told, so they see the new state
				// already shown.
				SetState();
				
				if (StateChanged != null) {
					StateChanged(this);
				}
				ForwardMessageToItem(ChangeMessage, this);
			}
		}
	}

	/// <summary>
	/// LoopStates picks whether ButtonClick or ButtonDown advances, so one press never steps twice.
	/// </summary>
	private void ButtonClick() {
		if (!LoopStates) {
			ToggleToNextState();
		}
	}

	private void ButtonDown() {
		if (LoopStates) {
			ToggleToNextState();
		}
	}
	
	/// <summary>
	/// Change the toggle to the next state.
	/// </summary>
	/// <remarks>
	/// If the toggle is at the maximum position, it will reset.
	/// </remarks>
	private void ToggleToNextState() {
		// If so inc, otherwise reset to 0
		if (ToggleState + 1 >= StateObjects.Length) {
			// With one state or none, this assigns the current 0 and raises nothing.
			ToggleState = 0;
			return;
		}
		// Increment State
		ToggleState++;
	}
	
	/// <summary>
	/// Activates the gameobject of the current state and deactivates all others
	/// </summary>
	private void SetState() {
		for (int i = 0; i < StateObjects.Length; i++) {
			// Null entries are skipped but still count as states.
			if (StateObjects[i] != null) {
                if (i != index) {
                    if (StateObjects[i].activeInHierarchy) {
					    StateObjects[i].SetActive(false);
				    }
                } else if (!StateObjects[i].activeInHierarchy) {
                    StateObjects[i].SetActive(true);
                }
			}
		}
	}
}
