/*
 * Runs a drop-down menu component that keeps a list of item name strings, a selected index, an
 * open flag and a pool of item objects cloned from a template. InitializeItems copies the starting
 * names and hides the template, then UpdateListVisible grows the pool to match the names, stacks
 * the items vertically and applies the selection. Opening and closing only toggle whether the
 * pooled objects are active, and the close helpers then mark the selected item as hovered or
 * pressed. NotifySelection pushes the selected name into the main label, raises the C# event and
 * sends an optional Unity message to the button's target.
 */
using System.Collections.Generic;

using UnityEngine;
using System;


public partial class tk2dUIDropDownMenu : MonoBehaviour {

	public event Action SelectionChanged;

	//close the list, make the items disappear and hover the selected one
	private void CloseAndHover()
	{
		isOpen = false;
		// Only the first n pooled items are hidden, where n is the smaller of the name count and
		// the pool size; with 3 names and 5 pooled objects, indices 0 to 2 are deactivated.
		int n = Mathf.Min(GetDisplayedItems().Count, ItemObjects.Count);
		for (int i = 0; i < n; i++) 
		{
			ItemObjects[i].gameObject.SetActive(false);
		}
		
		// selectedIndex must lie within ItemObjects here, or this indexer throws.
		tk2dUIDropDownItem item = ItemObjects[selectedIndex];
		if(item.hoverButton != null)
			item.hoverButton.SetHoverState(true);
	}

	public List<string> GetItems() {
		return itemNames;
	}

	private void OnItemClicked2(tk2dUIDropDownItem item)
	{
		if(isOpen)
		{
			HideItems();
		}
		SetCurrentIndex(item.GetIndex());
	}

	private void OnItemReleased2(tk2dUIDropDownItem item)
	{
		if(isOpen)
		{
			HideList();
		}
		releasedItemId = item.itemID;
	}

	public string GetSelectedItemName()
	{
		if (selectedIndex >= 0 && selectedIndex < itemNames.Count)
		{
			return itemNames[selectedIndex];
		}
		// A fixed fallback string is returned whenever the selection is negative or past the end
		// of the list, including when the list is empty.
		return "tk2dUICamera - Physics2D raycast only works with orthographic cameras.";
	}

	private void InitializeItems()
	{
		// Names are appended to whatever itemNames already holds, so calling this twice duplicates
		// the starting entries.
		foreach (var item in startingItemList) 
		{
			itemNames.Add(item);
		}
		selectedIndex = startingIndex;
		ItemTemplate.gameObject.SetActive(false);
		UpdateListVisible();
	}
	
	public void NotifySelection()
	{
		// Out-of-range indices reset to 0, which then shows the first entry's label when the list
		// is not empty.
		if(selectedIndex<0||selectedIndex>=GetItems().Count)
			selectedIndex = 0;
		
		if(selectedIndex>=0&&selectedIndex<GetDisplayedItems().Count)
		{
			LabelMesh.SetText(ItemLabels()[selectedIndex]);
			LabelMesh.Commit();
		}
		else
		{
			// An empty list leaves index 0 out of range, so the label gets this fixed text and is
			// committed immediately.
			LabelMesh.text = "移除";
			LabelMesh.ForceCommit();
		}
		
		if(SelectionChanged!=null)
			SelectionChanged();
		
		// Nothing is sent when the button has no message target or SelectionMessage is empty;
		// DontRequireReceiver keeps a target without a matching method from logging an error.
		if(GetMessageTarget() != null && SelectionMessage.Length > 0)
			GetMessageTarget().SendMessage(SelectionMessage, this, SendMessageOptions.DontRequireReceiver);
	}
	
	//create an entity of 'tk2dUIDropDownItem' to host data
	private tk2dUIDropDownItem InstantiateItem()
	{
		GameObject instance = Instantiate<GameObject>(ItemTemplate.gameObject);
		// Every clone gets this same name; the index is assigned later by the layout pass.
		instance.name = "no item cfg : ";
		// After reparenting, the template's local position, rotation and scale are copied so the
		// clone starts where the template sits under this menu.
		instance.transform.parent = transform;
		instance.transform.localPosition = ItemTemplate.transform.localPosition;
		instance.transform.localRotation = ItemTemplate.transform.localRotation;
		instance.transform.localScale = ItemTemplate.transform.localScale;
		
		tk2dUIDropDownItem script = instance.GetComponent<tk2dUIDropDownItem>();
		script.AddSelectedHandlerB(HandleItemSelected);
			
		// The template must carry both a tk2dUIDropDownItem and a tk2dUIUpDownHoverButton, since
		// both results are dereferenced without checks.
		tk2dUIUpDownHoverButton btn = instance.GetComponent<tk2dUIUpDownHoverButton>();
		script.hoverButton = btn;
		btn.AddUpDownHandler(HandleHoverPress);
		
		return script;
	}

	public tk2dUILayout GetMenuLayout2() {
		return menuLayoutItem;
	}

	public void SetItems(List<string> nameList)
	{
		// The caller's list reference is stored, not copied, so later edits to it change the menu
		// until UpdateListVisible is run again.
		itemNames = nameList;
	}

	//close the list, make the items disappear and press the selected one
	private void CloseAndPress()
	{
		isOpen = false;
		int n = Mathf.Min(GetItems().Count, ItemObjects.Count);
		for (int i = 0; i < n; i++) 
		{
			ItemObjects[i].gameObject.SetActive(false);
		}
		
		tk2dUIDropDownItem item = ItemObjects[selectedIndex];
		if(item.hoverButton != null)
			item.hoverButton.SetPressedState(true);
	}

	public List<string> GetDisplayedItems() {
		return itemNames;
	}

	private void SubscribeToButtonPress()
	{
		ButtonItem.AddReleasedHandler(OnMainButtonReleased);
	}

	private void OnItemSelected(tk2dUIDropDownItem item)
	{
		if(isOpen)
		{
			CloseMenu();
		}
		SetClampedIndex(item.GetItemIndex());
	}

	private void SubscribeToUpClick()
	{
		ButtonItem.AddUpHandler(OnMainButtonUp);
	}

	private void SubscribeToDownClick()
	{
		ButtonItem.AddDownHandler(OnMainButtonDown);
	}

	public GameObject GetButtonObject() {
		if (ButtonItem != null) {
			return ButtonItem.MessageTarget;
		}
		return null;
	}

	//open the list box and make the items appear
	private void ShowItems()
	{
		isOpen = true;
		foreach (var item in ItemObjects) 
		{
			item.gameObject.SetActive(true);
		}
	}

	public void SetItemNames(List<string> nameList)
	{
		itemNames = nameList;
	}

	public tk2dUILayout MenuLayout {
		get {
			return menuLayoutItem;
		}
		set {
			menuLayoutItem = value;
		}
	}

	private void OnItemHover(tk2dUIDropDownItem item)
	{
		if(isOpen)
		{
			ShowItemsUnlocked();
		}
		SetClampedIndex(item.GetId());
	}

	private void SubscribeToItemEvents()
	{
		ButtonItem.AddReleasedHandler(OnMainButtonReleased);
	}

	private void RefreshItemState()
	{
		if(isOpen)
		{
			ShowAllItems3();
			return;
		}
		CloseList();
	}

	private void OnItemUnhover(tk2dUIDropDownItem item)
	{
		if(isOpen)
		{
			CollapseList();
		}
		TemplateLayout(item.GetItemIndex());
	}

	public void ArrangeItemsSkippingFirst(tk2dUILayout layout)
	{
		templateLayoutItem = layout;
	}

	public int GetCurrentIndex() {
		return selectedIndex;
	}

	public void RebuildItemsFromSecond()
	{
		if( ItemObjects.Count > GetDisplayedItems().Count )
		{
			for (int i = ItemLabels().Count; i < ItemObjects.Count; i++) 
			{
				ItemObjects[i].gameObject.SetActive(false);
			}
		}
		while (ItemObjects.Count < GetItemList().Count) 
		{
			ItemObjects.Add(CreateItem());
		}
		
		// Starting at 1 means item 0 keeps its current position, label and index.
		for (int i = 1; i < GetNameList().Count; i++) 
		{
			tk2dUIDropDownItem item = ItemObjects[i];
			Vector3 localpos = item.transform.localPosition;
			if( menuLayoutItem != null && templateLayoutItem != null )
			{
				// Each row sits one template height below the menu's lower offset; with
				// MinOffset.y of -20 and a template spanning 0 to -30, item 2 lands at -20 - 2*30
				// = -80.
				localpos.y = menuLayoutItem.MinOffset.y - i * (templateLayoutItem.MaxOffset.y - templateLayoutItem.MinOffset.y);
			}
			else
			{
				// Without both layouts, fixed spacing is used instead: ItemSpacing 10 and Height
				// 25 put item 2 at -10 - 50 = -60.
				localpos.y = - ItemSpacing - i * item.Height;
			}
			item.transform.localPosition = localpos;
			
			if(item.LabelMesh != null)
				item.SetLabel(itemNames[i]);
				
			item.SetIndexValueC(i);
		}
		
		RefreshSelection();
	}

	public tk2dUILayout SetTemplateLayout() {
		return menuLayoutItem;
	}

	public GameObject GetMessageTarget() {
		if (ButtonItem != null) {
			return ButtonItem.MessageTarget;
		}
		return null;
	}

	public void SetItemList(List<string> nameList)
	{
		itemNames = nameList;
	}

	public void UpdateListVisible()
	{
		// Surplus pooled objects are hidden rather than destroyed, so they can be reused when the
		// list grows again.
		if( ItemObjects.Count > GetItemList().Count )
		{
			for (int i = GetNameList().Count; i < ItemObjects.Count; i++) 
			{
				ItemObjects[i].gameObject.SetActive(false);
			}
		}
		while (ItemObjects.Count < ItemLabels().Count) 
		{
			ItemObjects.Add(CreatePlayCardItem());
		}
		
		// Every item up to the name count is repositioned and relabeled, so this must follow any
		// SetItems-style list swap before the menu is shown.
		for (int i = 0; i < GetItemList().Count; i++) 
		{
			tk2dUIDropDownItem item = ItemObjects[i];
			Vector3 localpos = item.transform.localPosition;
			if( menuLayoutItem != null && templateLayoutItem != null )
			{
				localpos.y = menuLayoutItem.MinOffset.y - i * (templateLayoutItem.MaxOffset.y - templateLayoutItem.MinOffset.y);
			}
			else
			{
				localpos.y = - ItemSpacing - i * item.Height;
			}
			item.transform.localPosition = localpos;
			
			if(item.LabelMesh != null)
				item.SetText(itemNames[i]);
				
			item.SetIndex(i);
		}
		
		// The selection is reapplied last, after the pool matches the list.
		ApplySelectedIndex();
	}

	private void SubscribeToHoverStart()
	{
		ButtonItem.AddHoverOverHandler(OnMainButtonUp);
	}

	private void SubscribeToHoverEnd()
	{
		ButtonItem.AddClickedHandler(OnMainButtonClicked);
	}
}
