using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Drop down menu (built copy: the fields and Awake of this piece, the list, selection and item
/// set-up of the consistent copies moved in from .2.cs, .4.cs, .5.cs and .7.cs; the other pieces
/// repeat these members under other names).
/// </summary>
[AddComponentMenu("2D Toolkit/UI/tk2dUIDropDownMenu")]
public partial class tk2dUIDropDownMenu : MonoBehaviour 
{
	/// <summary>
	/// Button shown with the label of the current selected dropdown item
	/// </summary>
	public tk2dUIItem ButtonItem;
	
	/// <summary>
	/// Text mesh updated with the label of the current selected dropdown item
	/// </summary>
	public tk2dTextMesh LabelMesh;
	
	/// <summary>
	/// The spacing between each dropdown item when displayed as a list. This is in local space.
	/// </summary>
	[HideInInspector]
	public float ItemSpacing;
	
	/// <summary>
	/// The dropdown item to clone when updating the list of dropdown items
	/// </summary>
	public tk2dUIDropDownItem ItemTemplate;
	
	[SerializeField]
	private string[] startingItemList;
	
	[SerializeField]
	private int startingIndex;
	
	private int selectedIndex;
	private bool isOpen;

	[HideInInspector]
	[SerializeField]
	private tk2dUILayout menuLayoutItem;
	
	[SerializeField][HideInInspector]
	private tk2dUILayout templateLayoutItem;
	
	/// <summary>
	/// Set the list of dropdown items to display
	/// </summary>
	public void SetItemList( List<string> newList )
	{
		// This stores the caller's list itself, not a copy, so later changes the caller makes to
		// it show up here.
		itemNames = newList;
	}
	
	void Awake()
	{
		// Copy initial list of items to internal list
		foreach( string item in startingItemList )
		{
			// Names are appended, so the internal list must already exist before Awake runs.
			itemNames.Add( item );
		}
		// startingIndex is not bounds-checked here. Later code indexes ItemObjects with it
		// directly, so it must be a valid item index.
		selectedIndex = startingIndex;
		
		// Hide the template object
		ItemTemplate.gameObject.SetActive( false );
		
		UpdateList();
	}
	
	
	void OnDestroy()
	{
		// Handlers are removed so that surviving items stop calling into this destroyed component.
		foreach (tk2dUIDropDownItem go in ItemObjects)
		{
			go.Selected -= OnItemClicked;
		}
	}
	
	public void SetNewSelectionCallback(System.Action action)
	{
		// Each call adds another listener rather than replacing earlier ones.
		SelectionChanged += action;
	}
 
	void ShowAvailableItems()
	{
		isOpen = true;

		// Only the smaller count is shown. Spare cloned objects stay hidden, and names without an
		// object are skipped instead of overrunning the list.
		int itemCount = Mathf.Min(ItemList.Count, ItemObjects.Count);
		for (int i = 0 ; i < itemCount ; ++i)
		{
			ItemObjects[i].gameObject.SetActive(true);
		}
	}
	
	void HideAvailableItems()
	{
		isOpen = false;
		foreach (tk2dUIDropDownItem item in ItemObjects)
		{
			item.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Set the gameobject that receives the notification from a dropdown item selection
	/// </summary>
	public void SetMessageTarget( GameObject go )
	{
		// The target is only written when it differs, and nothing happens if there is no button.
		if (ButtonItem != null && ButtonItem.MessageTarget != go)
		{
			ButtonItem.MessageTarget = go;
		}
	}
	
	void ToggleList()
	{
		// While open, a toggle only hides the list and returns.
		if (isOpen)
		{
			HideAvailableItems();
			return;
		}
		ShowAvailableItems();
	}
	
	public void SetMenuLayout( tk2dUILayout layout )
	{
		menuLayoutItem = layout;
	}
	
	public GameObject GetMessageTarget()
	{
		if (ButtonItem != null)
		{
			return ButtonItem.MessageTarget;
		}
		return null;
	}
	
	/// <summary>
	/// Raised when the selection changes
	/// </summary>
	public event Action SelectionChanged;
	
	/// <summary>
	/// Game object receiving the messages of the top level button
	/// </summary>
	public GameObject MainButtonObject
	{
		get { 
			return ButtonItem != null ? ButtonItem.MessageTarget : null;
		}
		set {
			if (ButtonItem != null && ButtonItem.MessageTarget != value)
			{
				ButtonItem.MessageTarget = value;
			}
		}
	}
	
	List<string> itemNames = new List<string>();
	public string SelectionMessage = "";
	
	List<tk2dUIDropDownItem> ItemObjects = new List<tk2dUIDropDownItem>();
	
	public List<string> ItemList
	{

		get { return itemNames; }
		set 
		{
			// Stores the caller's list itself, not a copy, so later changes by the caller show up
			// here.
			itemNames = value;
		}

	}
	
	void OnEnable() {
		ButtonItem.OnDown += ToggleList;
	}
	
	void OnDisable()
	{
		// Detaches the handler so a disabled menu no longer reacts to the top button.
		ButtonItem.OnDown -= ToggleList;
	}
	
	public void SetSelectedIndex(int value)
	{
		// Keeps the index inside the list. Example: with 5 items, 7 becomes 4 and -2 becomes 0.
		selectedIndex = Mathf.Clamp(value, 0, ItemList.Count - 1);
		SetSelectedItem();
	}
	
	public void SetSelectedItem() {		

		// Any out-of-range index falls back to 0. With an empty list, 0 is still out of range, so
		// the label is cleared.
		if (selectedIndex < 0 || selectedIndex >= ItemList.Count) {
			selectedIndex = 0;
		}

		if (selectedIndex >=0 && 
			selectedIndex < ItemList.Count) {
			LabelMesh.text = ItemList[selectedIndex];
			LabelMesh.Commit();
		}
		else {
			LabelMesh.text = "";
			LabelMesh.Commit();
		}
		
		// Listeners fire on every call, even when the index did not change.
		if (SelectionChanged != null) 
			SelectionChanged();
		
		// An empty message name skips the send. RequireReceiver makes Unity log an error when no
		// component on the target handles the message.
		if (MainButtonObject != null && SelectionMessage.Length > 0) {
			MainButtonObject.SendMessage(SelectionMessage, this, SendMessageOptions.RequireReceiver);
		}
	}
	
    public string CurrentText
    {
        get
        {
            // An out-of-range index gives an empty string instead of throwing.
            if (selectedIndex >= 0 && selectedIndex < itemNames.Count)
                return itemNames[selectedIndex];
            return "";
        }
    }
	
	//update the list with each item selected
	public void UpdateList()
	{
		// Surplus rows are hidden rather than destroyed, so they can be reused when the list grows
		// again.
		if( ItemObjects.Count > ItemList.Count )
		{
			for (int i = ItemList.Count; i < ItemObjects.Count; i++) 
			{
				ItemObjects[i].gameObject.SetActive(false);
			}
		}
		//create necessary quantity of items
		while (ItemObjects.Count < ItemList.Count) 
		{
			ItemObjects.Add(CreateItem());
		}
		
		//distribute position and set the corresponding data
		for (int i = 0; i < ItemList.Count; i++) 
		{
			tk2dUIDropDownItem item = ItemObjects[i];
			Vector3 localpos = item.transform.localPosition;
			if( menuLayoutItem != null && templateLayoutItem != null )
			{
				// Row i sits i template heights below the menu's bottom edge. With MinOffset.y =
				// -10 and a template from 0 to 20, row 2 lands at -10 - 2 * 20 = -50.
				localpos.y = menuLayoutItem.MinOffset.y - i * (templateLayoutItem.MaxOffset.y - templateLayoutItem.MinOffset.y);
			}
			else
			{
				// Without both layouts, rows stack downward from -ItemSpacing. With spacing 5 and
				// height 20, row 3 lands at -5 - 3 * 20 = -65.
				localpos.y = - ItemSpacing - i * item.height;
			}
			item.transform.localPosition = localpos;
			
			if(item.LabelMesh != null)
				item.LabelText = itemNames[i];
				
			// The row's id matches its position, which is how click handlers map a row back to its
			// entry.
			item.Index = i;
		}
		
		//update button status
		SetSelectedItem();
	}
	
	private tk2dUIDropDownItem CreateItem()
	{
		GameObject buttonGO = GameObject.Instantiate(ItemTemplate.gameObject);
	   
		buttonGO.name = "";
		// The parent is set before the local values are copied, so those values are taken relative
		// to this menu rather than to the world.
		buttonGO.transform.parent = transform;
		buttonGO.transform.localPosition = ItemTemplate.transform.localPosition;
		buttonGO.transform.localRotation = ItemTemplate.transform.localRotation;
		buttonGO.transform.localScale = ItemTemplate.transform.localScale;
	   
		tk2dUIDropDownItem dropDownItem = buttonGO.GetComponent<tk2dUIDropDownItem>();
		// Each clone gets its own handlers; the template does not pass them on.
		dropDownItem.Selected += OnItemClicked;
	
		return dropDownItem;
	}
	
	private void OnItemClicked(tk2dUIDropDownItem item)
	{
		if (isOpen == true)
		{
			// The list is closed before the selection changes.
			HideAvailableItems();
		}
		
		SetSelectedIndex(item.Index);
	}
	
	public int GetSelectedIndex() {
		return selectedIndex;
	}
}
