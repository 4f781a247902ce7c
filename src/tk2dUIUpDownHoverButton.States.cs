using UnityEngine;

/// <summary>
/// General purpose button class
/// </summary>
public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl
{
	/// <summary>
	/// Stays null while nothing is subscribed, so raising it needs a null check.
	/// </summary>
	public event System.Action<tk2dUIUpDownHoverButton> StateChanged;

    public GameObject BaseStateObject;

    public GameObject UpObject;

    public GameObject DownObject;

    /// <summary>
    /// Serialized so it can be set in the Inspector; it picks which item event the release handling
    /// listens to.
    /// </summary>
    [SerializeField]
	private bool useOnReleaseInsteadOfOnUp;

	private bool isPressed2;

	private bool isPressed;

    /// <summary>
    /// The release-versus-up flag is read only here, when handlers are attached. Changing it later
    /// while enabled does not move the existing subscription.
    /// </summary>
    void OnEnable() {
        if (Item != null) {
            Item.Released3 += HandlePressDown;
            if (useOnReleaseInsteadOfOnUp) {
                Item.Clicked2 += HandlePressUp;
            }
            else {
                Item.Pressed2 += HandlePressUp;
            }
            Item.Clicked += HoverEnter;
            Item.Released4 += ClearPressed;
        }
    }

	/// <summary>
	/// Unity calls this when the component or its GameObject is disabled.
	/// </summary>
	void OnDisable()
	{
		if (null != Item) 
		{
			Item.Released3 -= HandlePressDown;
			if (useOnReleaseInsteadOfOnUp) {
				Item.Clicked2 -= HandlePressUp;
			} else {
				Item.Pressed2 -= HandlePressUp;
			}
			Item.Clicked -= HoverEnter;
			Item.Released4 -= ClearPressed;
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
		// The base visual shows only when neither flag is set.
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(BaseStateObject, !isPressed2 && !isPressed);
		// When UpObject and DownObject are the same object it gets one combined call. Two separate
		// calls would give it two values, and the second would overwrite the first.
		if (UpObject == DownObject) {
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2 || isPressed);
		} else {
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(UpObject, isPressed2);
			tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(DownObject, isPressed);
		}
	}

	/// <summary>
	/// The isPressed guard makes a repeated down event a no-op, so listeners hear one change per
	/// press. Listeners are skipped while isPressed2 is set.
	/// </summary>
	private void HandlePressDown()
	{
		if (!isPressed)
		{
			isPressed = true;
			SetUpState();
			if (!isPressed2 && StateChanged != null)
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
			if (!isPressed2 && StateChanged != null)
			{
				StateChanged(this);
			}
		}
	}

    /// <summary>
    /// A second hover-enter while already set changes nothing and raises nothing. The event fires
    /// only if isPressed was clear, since the combined state was false until now.
    /// </summary>
    private void HoverEnter() {
        if (!isPressed2) {
            isPressed2 = true;
            SetUpState();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }

    /// <summary>
    /// The guard skips repeated events, and listeners are told only when isPressed is also clear,
    /// because otherwise the combined state stays true.
    /// </summary>
    private void ClearPressed() {
        if (isPressed2) {
            isPressed2 = false;
            SetUpState();
            if (!isPressed && StateChanged != null) {
                StateChanged(this);
            }
        }
    }
}
