/// <summary>
/// Button class handling a main gameObject and up and down hover state GameObjects.
/// </summary>
public partial class tk2dUIUpDownHoverButton : tk2dUIBaseItemControl
{
    /// <summary>
    /// True when the action is triggered on release instead of on up.
    /// </summary>
    public bool UseOnReleaseInsteadOfOnUp
    {
        // Read-only here; change it through SetUseOnReleaseInsteadOfOnUp.
        get { return useOnReleaseInsteadOfOnUp; }
    }

    /// <summary>
    /// True when isPressed is set and isPressed2 is not.
    /// </summary>
    public bool IsPressedOnly
    {
        get { return !isPressed2 && isPressed; }
    }

    /// <summary>
    /// Raised when the button's highlight state changes.
    /// </summary>
    public event System.Action<tk2dUIUpDownHoverButton> StateChanged;

    public void SetUseOnReleaseInsteadOfOnUp(bool value)
    {
        // Only stores the flag; StateChanged is not raised and the current pressed state stays as
        // it is.
        useOnReleaseInsteadOfOnUp = value;
    }
}
