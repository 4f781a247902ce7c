using System;
using System.Collections.Generic;

using UnityEngine;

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
	
	private tk2dUIDropDownItem CreateCardItem()
	{
		// Create item
		GameObject go = GameObject.Instantiate(ItemTemplate.gameObject) as GameObject;
		go.name = "tex/cards/";
		// Assigning transform.parent keeps the world pose, so the template's local position,
		// rotation and scale are copied after parenting to match its placement.
		go.transform.parent = transform;
		go.transform.localPosition = ItemTemplate.transform.localPosition;
		go.transform.localRotation = ItemTemplate.transform.localRotation;
		go.transform.localScale = ItemTemplate.transform.localScale;
		// Setup dropdown item
		tk2dUIDropDownItem dropDownItem = go.GetComponent<tk2dUIDropDownItem>();
		// The item reports selection back to this menu, which lets one handler serve every clone.
		dropDownItem.AddSelectedHandler(OnItemReleased);
		// set up hover detection
		tk2dUIUpDownHoverButton upDownHoverButton = go.GetComponent<tk2dUIUpDownHoverButton>();
		dropDownItem.upDownHoverButton = upDownHoverButton;
		upDownHoverButton.AddPressStateHandler(DropDownHoverOnHoverOverDown);
		return dropDownItem;
	}
	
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
			go.Selected -= OnItemReleased2;
			if (go.upDownHoverButton != null)
				go.upDownHoverButton.StateChanged -= OnItemStateChanged;
		}
	}
	
	void DropDownHoverOnHoverOverDown(tk2dUIUpDownHoverButton ctrl)
	{
		// Pressing one item holds every other item that has a hover button.
		if(ctrl.IsPressed())
			foreach (tk2dUIDropDownItem item in ItemObjects)
				if(item.upDownHoverButton != ctrl && item.upDownHoverButton != null)
					item.upDownHoverButton.SetHeld(true);
	}
	
	tk2dUIDropDownItem CreatePlayCardItem()
	{
		// Create item
		GameObject go = GameObject.Instantiate(ItemTemplate.gameObject) as GameObject;
		go.name = "playCardType";
		go.transform.parent = transform;
		go.transform.localPosition = ItemTemplate.transform.localPosition;
		go.transform.localRotation = ItemTemplate.transform.localRotation;
		go.transform.localScale = ItemTemplate.transform.localScale;
		// Setup dropdown item
		tk2dUIDropDownItem dropDownItem = go.GetComponent<tk2dUIDropDownItem>();
		dropDownItem.AddSelectedHandlerB(OnItemReleased);
		// set up hover detection
		tk2dUIUpDownHoverButton upDownHoverButton = go.GetComponent<tk2dUIUpDownHoverButton>();
		dropDownItem.upDownHoverButton = upDownHoverButton;
		upDownHoverButton.AddHoverStartListener(HandleHoverEnter);
		return dropDownItem;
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
		
		// selectedIndex must lie within ItemObjects here, or this throws.
		tk2dUIDropDownItem selectedItem = ItemObjects[selectedIndex];
		if (selectedItem.upDownHoverButton!=null)
		{
			selectedItem.upDownHoverButton.IsActive2 = true;
		}
	}
	
	/// <summary>
	/// Use templateLayoutItem for controlling individual dropdown item's positioning and scale
	/// </summary>
	public tk2dUILayout TemplateLayout3 
	{
		get { return templateLayoutItem; }
		set { templateLayoutItem = value; }
	}
	
	tk2dUIDropDownItem CreateEmptyItem()
	{
		// Create item
		GameObject go = GameObject.Instantiate(ItemTemplate.gameObject) as GameObject;
		go.name = "";
		go.transform.parent = transform;
		go.transform.localPosition = ItemTemplate.transform.localPosition;
		go.transform.localRotation = ItemTemplate.transform.localRotation;
		go.transform.localScale = ItemTemplate.transform.localScale;
		// Setup dropdown item
		tk2dUIDropDownItem dropDownItem = go.GetComponent<tk2dUIDropDownItem>();
		dropDownItem.AddReleasedHandler(OnEmptyItemReleased);
		// set up hover detection
		tk2dUIUpDownHoverButton upDownHoverButton = go.GetComponent<tk2dUIUpDownHoverButton>();
		dropDownItem.upDownHoverButton = upDownHoverButton;
		upDownHoverButton.AddHoverEndListener(HandleHoverExit);
		return dropDownItem;
	}
	
	public void SetLabelText(int value)
	{
		// Clamped to 1..ItemList.Count inclusive. With 5 items, 0 becomes 1 and 9 becomes 5.
		selectedIndex = Mathf.Clamp(value, 1, ItemList.Count);
		RefreshSelection();
	}
	
	void OnItemSelected(tk2dUIDropDownItem itemSelected)
	{
		// An open list is updated first, and only then does the index change.
		if (isOpen)
		{
			ShowAllItems2();
		}
		SetCurrentIndex(itemSelected.Index);
	}
	
	void ShowAllItems2()
	{
		isOpen = true;
		foreach (tk2dUIDropDownItem item in ItemObjects)
		{
			item.gameObject.SetActive(false);
		}
	}
	
	void OnItemChosen(tk2dUIDropDownItem itemSelected)
	{
		if (isOpen)
		{
			RefreshOpenList();
		}
		SetClampedIndex(itemSelected.GetIndex());
	}
	
	void CloseList()
	{
		isOpen = false;
		
		// Bounded by the smaller of the two counts, so only objects that exist are touched.
		int itemCount = Mathf.Min(GetStartingItemList().Count, ItemObjects.Count);
		for (int i = 0 ; i < itemCount ; ++i)
		{
			ItemObjects[i].gameObject.SetActive(false);
		}
		
		// Clears the pressed state of the selected item so it is not left highlighted once the
		// list closes.
		tk2dUIDropDownItem firstItem = ItemObjects[selectedIndex];
		if (firstItem.upDownHoverButton != null)
		{
			firstItem.upDownHoverButton.Pressed(false);
		}
	}
	
	void AttachButtonHandler()
	{
		ButtonItem.AddClickHandler(OnMainButtonClicked);
	}
	
	public tk2dUILayout GetTemplateLayout()
	{
		return templateLayoutItem;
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
	
	public tk2dUILayout LookupTemplateLayout()
	{
		return templateLayoutItem;
	}
	
	void DetachItemHandlers()
	{
		foreach (tk2dUIDropDownItem item in ItemObjects)
		{
			item.RemoveSelectedHandler(OnItemChosen);
			if (item.upDownHoverButton != null)
			{
				item.upDownHoverButton.RemoveStateListener(OnItemStateChanged);
			}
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
		ResetSelection();
	}
	
	public tk2dUILayout ReadMenuLayout()
	{
		return menuLayoutItem;
	}
	
	public void SetMessageTarget2( GameObject go )
	{
		if (ButtonItem != null && ButtonItem.MessageTarget != go)
		{
			ButtonItem.MessageTarget = go;
		}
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
	
	public void SetItemList2( List<string> newList )
	{
		itemNames = newList;
	}
	
	public tk2dUILayout FetchTemplateLayout()
	{
		return templateLayoutItem;
	}
	
	public tk2dUILayout GetMenuLayout3()
	{
		return menuLayoutItem;
	}
	
	void ActivateAllItems()
	{
		isOpen = true;
		foreach (tk2dUIDropDownItem item in ItemObjects)
		{
			item.gameObject.SetActive(true);
		}
	}
	
	public void SetMessageTarget3( GameObject go )
	{
		if (ButtonItem != null && ButtonItem.MessageTarget != go)
		{
			ButtonItem.MessageTarget = go;
		}
	}
}
