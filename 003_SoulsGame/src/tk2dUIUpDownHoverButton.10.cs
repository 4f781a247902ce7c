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
}
