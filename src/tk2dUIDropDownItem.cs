using UnityEngine;
using System;

/// <summary>
/// UIItem that is used with tk2dDropDown
/// </summary>
[AddComponentMenu("2D Toolkit/UI/tk2dUIDropDownItem")]
public class tk2dUIDropDownItem : tk2dUIBaseItemControl
{
	/// <summary>
	/// Reference to the tk2dTextMesh that displays the Text for this DropDownItem
	/// </summary>
	public tk2dTextMesh LabelMesh;

	public float height;
	/// <summary>
	/// Reference to the tk2dUIUpDownHoverButton that's part of this DropDownItem
	/// </summary>
	public tk2dUIUpDownHoverButton hoverButton;
	
	/// <summary>
	/// Position of this item in the drop down list
	/// </summary>
    private int index;
	/// <summary>
	/// Position of this item in the drop down list
	/// </summary>
	public int Index
	{
		get { return index; }
		set { index = value; }
	}

	/// <summary>
	/// Raised when this item is clicked
	/// </summary>
    public event System.Action<tk2dUIDropDownItem> Selected;

	/// <summary>
	/// Text shown on the label; setting it commits the text mesh
	/// </summary>
	public string LabelText
	{
		get { return LabelMesh.text; }
		set
		{
			LabelMesh.text = value;
			// Without Commit the text mesh keeps showing the old label.
			LabelMesh.Commit();
		}
	}
	
	#region Unity events
	void OnEnable()
	{
		if (Item)
		{
            // Paired with the removal in OnDisable, so a disabled item ignores clicks and
            // re-enabling it never adds a second handler.
            Item.OnClick += ItemClick;
		}
	}
	
	void OnDisable()
	{
		if (Item)
		{
            Item.OnClick -= ItemClick;
		}
	}
	#endregion

	/// <summary>
	/// Forwards a click on the underlying UI item to the Selected listeners
	/// </summary>
	private void ItemClick()
	{
		// Selected is null while nothing has subscribed.
		if (Selected != null) { Selected(this); }
	}
}
