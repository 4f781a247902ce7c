/*
 * Turns pointer events from Item into a button's visuals. Handlers registered in OnEnable keep two
 * flags, pressed and hovered, and each change calls SetUpState to show the matching objects.
 * StateChanged reports press changes only while not hovered, and hover changes only while not
 * pressed. Start applies the all-false state before any event arrives.
 */
using UnityEngine;

/// <summary>
/// General purpose button class
/// </summary>
public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl
{
	public event System.Action<tk2dUIUpDownHoverButton> StateChanged;

    public GameObject BaseStateObject;

    public GameObject UpObject;

    public GameObject DownObject;

    [SerializeField]
	private bool useOnReleaseInsteadOfOnUp;

	private bool isHovered;

	private bool isPressed;

    void OnEnable() {
        if (Item != null) {
            Item.OnDown += HandlePressDown;
            // The flag picks whether a release is heard through OnRelease or OnUp; OnDisable reads
            // it again to detach from the same event.
            if (useOnReleaseInsteadOfOnUp) {
                Item.OnRelease += HandlePressUp;
            }
            else {
                Item.OnUp += HandlePressUp;
            }
            Item.OnHoverOver += HoverEnter;
            Item.OnHoverOut += HoverExit;
        }
    }

	void OnDisable()
	{
		if (null != Item) 
		{
			Item.OnDown -= HandlePressDown;
			if (useOnReleaseInsteadOfOnUp) {
				Item.OnRelease -= HandlePressUp;
			} else {
				Item.OnUp -= HandlePressUp;
			}
			Item.OnHoverOver -= HoverEnter;
			Item.OnHoverOut -= HoverExit;
		}
	}

    /// <summary>
    /// Start
    /// </summary>
    private void Start()
    {
        SetUpState();   
    }

	public void SetUpState() {
		// The base object shows only while neither flag is set.
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isHovered && !isPressed);
		// When one object fills both roles, or both fields are null, it is active while hovered or
		// pressed. With separate objects, hovered and pressed together activate both Up and Down.
		if (UpObject == DownObject) {
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isHovered || isPressed);
		} else {
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isHovered);
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
		}
	}

	/// <summary>
	/// The isPressed guard makes a repeated down event a no-op, so listeners hear one change per
	/// press. Listeners are skipped while isHovered is set.
	/// </summary>
	private void HandlePressDown()
	{
		if (!isPressed)
		{
			isPressed = true;
			SetUpState();
			if (!isHovered && StateChanged != null)
			{
				StateChanged(this);
			}
		}
	}

	private void HandlePressUp()
	{
		if (isPressed)
		{
			isPressed = false;
			SetUpState();
			// A release while hovered updates the visuals but raises no event.
			if (!isHovered && StateChanged != null)
			{
				StateChanged(this);
			}
		}
	}

    private void HoverEnter() {
        if (!isHovered) {
            isHovered = true;
            SetUpState();
            // A hover change during a press is silent.
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    private void HoverExit() {
        if (isHovered) {
            isHovered = false;
            SetUpState();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }
}
