using UnityEngine;

/// <summary>
/// Up/Down Button
/// This class switches between two objects (up and down), displaying only one at any given time.
/// <para>It is attached to the parent of the up/down objects.</para>
/// </summary>
[AddComponentMenu("2D Toolkit/UI/tk2dUIUpDownButton")]
public class tk2dUIUpDownButton : tk2dUIBaseItemControl
{
	/// <summary>
	/// The gameobject to show when in the up state.
	/// After the button is initialized it is set to visible or hidden as appropriate.
	/// </summary>
	public GameObject UpStateObject;
	
	/// <summary>
	/// The gameobject to show when in the down state.
	/// After the button is initialized it is set to visible or hidden as appropriate.
	/// </summary>
	public GameObject DownStateObject;
	
	[SerializeField]
	private bool useOnReleaseInsteadOfOnUp = false;
	
	/// <summary>
	/// Determine if the action is registered on Release or on Up.
	/// </summary>
	public bool IsUpStateValue {
		get {
			return useOnReleaseInsteadOfOnUp;
		}
	}
	
	bool isDown = false;
			
	void OnEnable() {
		if (Item != null)
		{
			Item.OnDown += ButtonPressed;
			// Only one of release or up restores the up look.
			if (useOnReleaseInsteadOfOnUp)
			{
				Item.OnRelease += ButtonReleased;
			}
			else
			{
				Item.OnUp += ButtonReleased;
			}
		}
	}

	/// <summary>
	/// Removes the handler from whichever event the flag selects now, so it matches the
	/// subscription made in OnEnable only if the flag is not changed while the component is
	/// enabled.
	/// </summary>
	void OnDisable() {
		if (Item != null)
		{
			Item.OnDown -= ButtonPressed;
			if (useOnReleaseInsteadOfOnUp)
			{
				Item.OnRelease -= ButtonReleased;
			}
			else
			{
				Item.OnUp -= ButtonReleased;
			}
		}
	}
	
	// Internal setter, do not use
	public void InternalSetUseOnReleaseInsteadOfOnUp(bool useRelease) {
		useOnReleaseInsteadOfOnUp = useRelease;
	}
	
	/// <summary>
	/// isDown starts false, so only the up object is shown until the first press.
	/// </summary>
	void Start()
	{
		UpdateState();
	}

	void ButtonPressed()
	{
		isDown = true;
		UpdateState();
	}
	
	void ButtonReleased()
	{
		isDown = false;
		UpdateState();
	}

	/// <summary>
	/// Always shows exactly one of the two objects.
	/// </summary>
	void UpdateState()
	{
		ChangeGameObjectActiveStateWithNullCheck(UpStateObject, !isDown);
		ChangeGameObjectActiveStateWithNullCheck(DownStateObject, isDown);
	}
}
