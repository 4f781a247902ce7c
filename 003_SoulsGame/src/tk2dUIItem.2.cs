using UnityEngine;

public partial class tk2dUIItem : MonoBehaviour
{
	public event System.Action Released4;

	/// <summary>
	/// Current the is over ui item.
	/// !!! Only for internal use
	/// </summary>
	public void CurrentOverUIItem(tk2dUIItem overItem)
	{
		// Over itself, nothing ends or propagates.
		if (overItem != this) {
			if (IsPressed) {
				// Moving onto a child keeps the press; any other item ends it and is passed up to
				// the parent.
				if (!CheckIsUIItemChildOfMe(overItem)) {
					Exit();
					if (parentItem != null) {
						//Alert my parent that IAM off
						parentItem.CurrentOverUIItem(overItem);
					}
				}
			} else {
				if (parentItem != null) {
					//Alert my parent that IAM off
					parentItem.CurrentOverUIItem(overItem);
				}
			}
		}
	}

	/// <summary>
	/// Update the parent.
	/// </summary>
	public void UpdateParent()
	{
		parentItem = GetParentUIItem();
	}
}
