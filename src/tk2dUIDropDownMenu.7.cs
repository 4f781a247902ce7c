/*
 * Keeps a drop-down menu's item objects in step with its list of names:
 * InitializeFromStartingItems copies startingItemList into itemNames and then creates the
 * instances, and LayoutItems or RefreshLayout reuse, clone or deactivate instances before stacking
 * them vertically and labelling them. Item y positions come from the menu and template layout
 * offsets when both are set, otherwise from the spacing fields. The isOpen flag is shared by the
 * show, hide and toggle helpers and by the item callbacks. Hover buttons are kept exclusive, so
 * turning one on turns off those of the other items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drop down menu
/// </summary>
public partial class tk2dUIDropDownMenu : MonoBehaviour 
{
	public GameObject GetMainButtonObject()
	{
		return ButtonItem != null ? ButtonItem.MessageTarget : null;
	}
	
	public void SetMainButtonObject(GameObject value)
	{
		// Assigns only when a button exists and the target actually differs, so passing the
		// current target again changes nothing; the next two setters behave the same way.
		if (ButtonItem != null && ButtonItem.MessageTarget != value)
		{
			ButtonItem.MessageTarget = value;
		}
	}
	
	public void AssignMainButtonObject(GameObject value)
	{
		if (ButtonItem != null && ButtonItem.MessageTarget != value)
		{
			ButtonItem.MessageTarget = value;
		}
	}
	
	public void SetMainButtonObjectIfChanged(GameObject value)
	{
		if (ButtonItem != null && ButtonItem.MessageTarget != value)
		{
			ButtonItem.MessageTarget = value;
		}
	}
	
	public List<string> GetItemList()
	{ 
		return itemNames; 
	}
	
	public int GetSelectedIndex2()
	{
		return selectedIndex;
	}
	
	public int GetCurrentIndex()
	{
		return selectedIndex;
	}
	
	public void SetDisplayedIndex(int value)
	{
		// Clamps to the displayed items, e.g. with 5 items a value of 7 becomes 4 and -2 becomes
		// 0, before the selection display is refreshed.
		selectedIndex = Mathf.Clamp(value, 0, GetDisplayedItems().Count - 1);
		RefreshSelectedItem();
	}
	
	public tk2dUILayout GetTemplateLayoutItem()
	{
		return templateLayoutItem;
	}
	
	public tk2dUILayout GetTemplateLayout()
	{
		return templateLayoutItem;
	}
	
	public tk2dUILayout GetTemplateLayoutItemAlt()
	{
		return templateLayoutItem;
	}
	
	public void SetTemplateLayoutItem(tk2dUILayout value)
	{
		templateLayoutItem = value;
	}
	
	public void SetTemplateLayout(tk2dUILayout value)
	{
		templateLayoutItem = value;
	}
	
	public tk2dUILayout GetMenuLayoutItem()
	{
		return menuLayoutItem;
	}
	
	public void SetMenuLayout(tk2dUILayout value)
	{
		menuLayoutItem = value;
	}
	
	public void SetMenuLayoutItem(tk2dUILayout value)
	{
		menuLayoutItem = value;
	}
	
	void InitializeFromStartingItems()
	{
		string[] tmpItems = startingItemList;
		
		// Copying starts at index 0, so every entry of startingItemList becomes an item name.
		for (int i= 0; i < tmpItems.Length; ++i)
		{
			string item = tmpItems[i];
			
			itemNames.Add(item);
		}
		
		// startingIndex is copied as is, without the clamping that SetDisplayedIndex applies.
		selectedIndex = startingIndex;
		
		ItemTemplate.gameObject.SetActive(true);
		
		// Instances are created only after itemNames is filled and the template is active.
		CreateMenuItemInstances();	
	}
	
	public void LayoutItems()
	{
		// hide the instances that are not needed
		if (ItemObjects.Count > GetItemNames().Count)
		{
			// Deactivates every instance from the label count onward, so surplus instances are
			// reused later instead of destroyed.
			for (int i = ItemLabels().Count; i < ItemObjects.Count; ++i)
			{
				ItemObjects[i].gameObject.SetActive(false);
			}
		}
		
		// create instances as necessary
		while (ItemObjects.Count < GetDisplayedItems().Count)
		{
			// Clones are appended until there is one instance per displayed item.
			ItemObjects.Add(CloneItem());
		}
		
		Vector3 pos;
		tk2dUIDropDownItem itemInstance;

		// Relayout and set make sure they all have valid values
		for (int i = 0; i < ItemList.Count; ++i)
		{
			itemInstance = ItemObjects[i];

			pos = itemInstance.transform.localPosition;
			
			if ((menuLayoutItem != null) && (templateLayoutItem != null))
			{
				// Items stack downward by the template's height, e.g. menu MinOffset.y of -10 and
				// template height 20 give -10, -30 and -50 for items 0, 1 and 2.
				pos.y = menuLayoutItem.MinOffset.y - i * (templateLayoutItem.MaxOffset.y - templateLayoutItem.MinOffset.y);
			}
			else
			{
				// Fallback spacing, e.g. ItemSpacing 5 and item spacing 20 put item 0 at -5 and
				// item 1 at -25.
				pos.y = -ItemSpacing - i * itemInstance.ItemSpacing;
			}
 
			itemInstance.transform.localPosition = pos;
			
			if (itemInstance.LabelMesh != null)
			{
				itemInstance.AddItem(itemNames[i]);
			}
			
			// The index is stored on the item so its callbacks can report which entry was picked.
			itemInstance.RegisterMenuIndex(i);
		}
		UpdateSelectedItem();
	}
	
	public void RefreshLayout()
	{
		// hide the instances that are not needed
		if (ItemObjects.Count > GetDisplayedItems().Count)
		{
			for (int i = GetItems().Count; i < ItemObjects.Count; ++i)
			{
				ItemObjects[i].gameObject.SetActive(false);
			}
		}
		
		// create instances as necessary
		while (ItemObjects.Count < ItemList.Count)
		{
			// Same flow as LayoutItems, but new instances come from CreateEmptyItem and labels and
			// indices go through SetLabel and SetMenuIndex.
			ItemObjects.Add(CreateEmptyItem());
		}
		
		Vector3 pos;
		tk2dUIDropDownItem itemInstance;

		for (int i = 0; i < GetItemNames().Count; ++i)
		{
			itemInstance = ItemObjects[i];

			pos = itemInstance.transform.localPosition;
			
			if ((menuLayoutItem != null) && (templateLayoutItem != null))
			{
				pos.y = menuLayoutItem.MinOffset.y - i * (templateLayoutItem.MaxOffset.y - templateLayoutItem.MinOffset.y);
			}
			else
			{
				pos.y = -ItemSpacing - i * itemInstance.ItemSpacing;
			}
 
			itemInstance.transform.localPosition = pos;
			
			if (itemInstance.LabelMesh != null)
			{
				itemInstance.SetLabel(itemNames[i]);
			}
			
			itemInstance.SetMenuIndex(i);
		}
		SetSelectedItem();
	}
	
	private void HideList()
	{
		isOpen = false;
		
		foreach (tk2dUIDropDownItem itemInstance in ItemObjects)
		{
			itemInstance.gameObject.SetActive(false);	
		}
	}
	
	private void ShowAllItems()
	{
		isOpen = false;
		
		foreach (tk2dUIDropDownItem itemInstance in ItemObjects)
		{
			itemInstance.gameObject.SetActive(true);	
		}
	}
	
	private void HideAllItems()
	{
		isOpen = false;
		
		foreach (tk2dUIDropDownItem itemInstance in ItemObjects)
		{
			itemInstance.gameObject.SetActive(false);	
		}
	}
	
	private void ToggleList()
	{
		// An open list is collapsed; a closed one is shown.
		if (isOpen == true)
		{
			CollapseMenu();
			return;
		}
		
		ShowMenu();
	}
	
	private void SubscribeToggleEvent()
	{
		// ToggleList runs each time the main button raises Released3.
		ButtonItem.Released3 += ToggleList;
	}
	
	private void SubscribeMainButtonEvents()
	{
		ButtonItem.AddClickHandler(new System.Action(ToggleOpen));
	}
	
	private void SubscribeMainButtonClick()
	{
		ButtonItem.AddClickHandler(new System.Action(RefreshItemState));
	}
	
	private void DrawButtons()
	{
		foreach (tk2dUIDropDownItem itemInstance in ItemObjects)
		{
			// Each item reports menu-up to OnItemHighlighted, and StartHighlighting is removed
			// from its hover button when one exists.
			itemInstance.OnMenuUp(new System.Action<tk2dUIDropDownItem>(OnItemHighlighted));
			
			if (itemInstance.hoverButton != null)
			{
				itemInstance.hoverButton.RemoveUpDownHandler(new System.Action<tk2dUIUpDownHoverButton>(StartHighlighting));
			}
		}
	}
	
	private void SubscribeItemHoverEvents()
	{
		foreach (tk2dUIDropDownItem itemInstance in ItemObjects)
		{
			itemInstance.OnMenuHover(new System.Action<tk2dUIDropDownItem>(OnItemHover));
			
			if (itemInstance.hoverButton != null)
			{
				itemInstance.hoverButton.RemoveStateChangedListener2(new System.Action<tk2dUIUpDownHoverButton>(StartHighlighting));
			}
		}
	}
	
	private void OnItemReleased(tk2dUIDropDownItem item)
	{
		if (isOpen == true)
		{
			// The list closes before the selection changes.
			CloseMenu();
		}
		
		SelectedIndex(item.GetIndex());
	}
	
	private void OnItemHighlighted(tk2dUIDropDownItem item)
	{
		if (isOpen == true)
		{
			ShowAllItems();
		}
		
		SetClampedIndex(item.GetItemIndex());
	}
	
	private void OnItemUnhighlighted(tk2dUIDropDownItem item)
	{
		if (isOpen == true)
		{
			HideAllItems();
		}
		
		SetLabelText(item.GetLabelText());
	}
   	
	private void InductiveObscurity(tk2dUIUpDownHoverButton hoverButton)
	{
		// Only a button that has just become active triggers the sweep; every other item's
		// non-null hover button is switched off.
		if (hoverButton.IsActive2 == true)
		{
			foreach (tk2dUIDropDownItem itemInstance in ItemObjects)
			{	
				if (itemInstance.hoverButton != hoverButton && itemInstance.hoverButton != null)
				{
					itemInstance.hoverButton.IsActive2 = false;
				}
			}
		}
	}
   
	/// <summary>
	/// Shows the items and highlights the currently selected item
	/// </summary>
	private void ShowSelectedItem()
	{
		isOpen = true;
		
		// Bounded by both lists, so 6 names with 4 instances activates only 4.
		int numVisible = Mathf.Min(ItemList.Count, ItemObjects.Count);
		
		for (int index = 0; index < numVisible; ++index)
		{
			ItemObjects[index].gameObject.SetActive(true);
		}
		
		// set the currently selected item
		tk2dUIDropDownItem item = ItemObjects[selectedIndex];
		// The item was taken from ItemObjects at selectedIndex without a bounds check, so
		// selectedIndex must lie within ItemObjects; its hover button, if any, is marked active.
		if (item.hoverButton != null)
		{
			item.hoverButton.IsActive2 = true;
		}
	}
}
