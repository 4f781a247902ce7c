/*
 * Runs a drop-down menu: it keeps a list of item name strings and a selected index, and mirrors
 * them in a pool of item objects cloned from a template. The rebuild methods (SetupMenu,
 * RebuildMenu, MenuListExpand) first deactivate pooled objects beyond the item count. They then
 * clone until the pool is large enough, and place, label and index each item before a final
 * selection-update call. The open and close methods set the shared isOpen flag and activate or
 * deactivate every pooled object. Item press handlers read isOpen, then pass the pressed item's
 * index to a selection setter, and hover handlers clear the hover state of every other item.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public partial class tk2dUIDropDownMenu : MonoBehaviour 
{
	/// <summary>
	/// The getter returns the stored field as is, while the setter also calls ApplySelectedIndex so
	/// the view follows the new value; with 3 items, assigning 5 stores 2 and assigning -1 stores
	/// 0.
	/// </summary>
	public int SelectedIndex
	{		

		get { return selectedIndex; }		
		set 
		{ 
			// Clamps to the range 0 to item count - 1.
			// An empty list leaves an out-of-range index.
			selectedIndex = Mathf.Clamp(value, 0, GetItemList().Count - 1);
			ApplySelectedIndex();
		}		

	}
	
	public int GetSelectedIndex()
	{
		return selectedIndex;
	}
	
	public int GetSelectedIndex2()
	{
		return selectedIndex;
	}
	
	public string GetSelectedItemText()
	{
		// Returns a name only for indices 0 to Count-1. Anything out of range gets the
		// fixed string below.
		if (selectedIndex >= 0 && selectedIndex < itemNames.Count) {
			return itemNames[selectedIndex];
		}
		return "tex/fx/";
	}
	
	public tk2dUILayout GetMenuLayoutItem()
	{
		return menuLayoutItem;
	}
	
	public void SetTemplateLayoutItem(tk2dUILayout layout)
	{
		templateLayoutItem = layout;
	}
	
	public void SetMessageTarget(GameObject target)
	{
		// A null ButtonItem is ignored, and the target is written only when it differs from the
		// current one.
		if (ButtonItem != null && ButtonItem.MessageTarget != target) {
			ButtonItem.MessageTarget = target;
		}
	}
	
	public void SetItemNames(List<string> items)
	{
		// Keeps the caller's list reference, so later edits to that list show here; nothing is
		// rebuilt until a rebuild method runs.
		itemNames = items;
	}
	
	public void SetItemNames2(List<string> items)
	{
		itemNames = items;
	}
	
	public void SetItemNames3(List<string> items)
	{
		itemNames = items;
	}
	
	public void SetItemNames4(List<string> items)
	{
		itemNames = items;
	}
	
	public void RemoveSelectionChanged(Action handler)
	{
		SelectionChanged -= handler;
	}
	
	public void RemoveSelectionChanged2(Action handler)
	{
		SelectionChanged -= handler;
	}
	
	#region Unity.Actions
	/// <summary>
	/// Appends to whatever itemNames already holds, and sets selectedIndex directly, skipping the
	/// clamp and ApplySelectedIndex of the property setter. The template is hidden so only its
	/// clones appear.
	/// </summary>
	void InitItems() {
		foreach(string str in startingItemList) {
			itemNames.Add(str);
		}
		selectedIndex = startingIndex;
		ItemTemplate.gameObject.SetActive(false);
		RefreshLayout();
	}
	
	void InitItems2() {
		foreach(string str in startingItemList) {
			itemNames.Add(str);
		}
		selectedIndex = startingIndex;
		ItemTemplate.gameObject.SetActive(false);
		RebuildMenu();
	}

	void RegisterButton() {
		// Each call adds another subscription, so calling it twice runs UpdateLayoutState twice
		// per press.
		ButtonItem.OnDown += UpdateLayoutState;
	}
	
	#endregion
	
	#region Private.ItemHover
	
	/// <summary>
	/// Acts only when the given button's press is enabled, then clears out-hover on every other
	/// item that has a hover button.
	/// </summary>
	void EnableHover(tk2dUIUpDownHoverButton btn) {
		if (btn.IsPressEnabled()) {
			foreach(tk2dUIDropDownItem curItem in ItemObjects) {
				if (curItem.hoverButton != btn && curItem.hoverButton != null) {
					curItem.hoverButton.SetUIItemOutHover(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Acts only while the pointer is over the given button, then clears the hover flag on every
	/// other item that has a hover button.
	/// </summary>
	void DisableHover(tk2dUIUpDownHoverButton btn) {
		if (btn.IsOverUIItem()) {
			foreach(tk2dUIDropDownItem curItem in ItemObjects) {
				if (curItem.hoverButton != btn && curItem.hoverButton != null) {
					curItem.hoverButton.SetHovered(false);
				}
			}
		}
	}
	
	#endregion
	
	#region Public.Methods
	
	/// <summary>
	/// The pool only grows: with 5 objects and 3 items, objects 3 and 4 are deactivated; with 2
	/// objects and 4 items, two clones are added. Only y is changed. With both layouts, MinOffset.y
	/// = -10 and a template height of 20 give items at -10, -30, -50; otherwise ItemSpacing 5 and
	/// Height 20 give -5, -25, -45. itemNames must hold at least ItemList.Count entries, since
	/// labels are indexed by n.
	/// </summary>
	public void SetupMenu() {
			
		//create all the needed buttons
		if ( ItemObjects.Count > GetItems().Count )
		{
			for ( int i = GetItemList().Count; i < ItemObjects.Count; i += 1 )
			{
				ItemObjects[i].gameObject.SetActive( false );
			}
		}
		
		while ( ItemObjects.Count < GetItems().Count ) 
		{
			ItemObjects.Add( CloneItem() );
		}
		
		//position all buttons
		Vector3 pos;
		tk2dUIDropDownItem btn;
		for (int n = 0; n < ItemList.Count; n += 1)
		{
			btn = ItemObjects[n];
			
			pos = btn.transform.localPosition;
			
			if (menuLayoutItem != null && 
				templateLayoutItem != null) {
				pos.y = menuLayoutItem.MinOffset.y - 
								(n * ( templateLayoutItem.MaxOffset.y - templateLayoutItem.MinOffset.y ));
			}
			else {
				pos.y = -ItemSpacing - (n * btn.Height);
			}
			btn.transform.localPosition = pos;
			if (btn.LabelMesh != null) {
				btn.SetItemLabel(itemNames[n]);
			}
			btn.SetItemIndex(n);
		}
		
		ApplySelectedIndex();
	}
	
	/// <summary>
	/// Follows the same deactivate, grow and position steps, using CloneDropDownItem, SetLabelText
	/// and SetIndex, and ends with RefreshSelection.
	/// </summary>
	public void RebuildMenu() {
			
		//create all the needed buttons
		if ( ItemObjects.Count > GetItemNames().Count )
		{
			for ( int i = GetDisplayedItems().Count; i < ItemObjects.Count; i += 1 )
			{
				ItemObjects[i].gameObject.SetActive( false );
			}
		}
		
		while ( ItemObjects.Count < ItemLabels().Count ) 
		{
			ItemObjects.Add( CloneDropDownItem() );
		}
		
		//position all buttons
		Vector3 pos;
		tk2dUIDropDownItem btn;
		for (int n = 0; n < ItemList.Count; n += 1)
		{
			btn = ItemObjects[n];
			
			pos = btn.transform.localPosition;
			
			if (menuLayoutItem != null && 
				templateLayoutItem != null) {
				pos.y = menuLayoutItem.MinOffset.y - (n * ( templateLayoutItem.MaxOffset.y - templateLayoutItem.MinOffset.y ));
			}
			else {
				pos.y = -ItemSpacing - (n * btn.Height);
			}
			btn.transform.localPosition = pos;
			if (btn.LabelMesh != null) {
				btn.SetLabelText(itemNames[n]);
			}
			btn.SetIndex(n);
		}
		
		RefreshSelection();
	}
	
	/// <summary>
	/// Follows the same pool steps, creating items with CreateItem2, looping over GetItems().Count,
	/// and ending with MenuListExpandFinish.
	/// </summary>
	public void MenuListExpand() {
		
		//create all the needed buttons
		if ( ItemObjects.Count > GetItemList().Count )
		{
			for ( int i = GetDisplayedItems().Count; i < ItemObjects.Count; i += 1 )
			{
				ItemObjects[i].gameObject.SetActive( false );
			}
		}
		
		while ( ItemObjects.Count < ItemList.Count ) 
		{
			ItemObjects.Add( CreateItem2() );
		}
		
		//position all buttons
		Vector3 pos;
		tk2dUIDropDownItem btn;
		for (int n = 0; n < GetItems().Count; n += 1)
		{
			btn = ItemObjects[n];
			
			pos = btn.transform.localPosition;
			
			if (menuLayoutItem != null && 
				templateLayoutItem != null) {
				pos.y = menuLayoutItem.MinOffset.y - (n * ( templateLayoutItem.MaxOffset.y - templateLayoutItem.MinOffset.y ));
			}
			else {
				pos.y = -ItemSpacing - (n * btn.Height);
			}
			btn.transform.localPosition = pos;
			if (btn.LabelMesh != null) {
				btn.SetLabelText(itemNames[n]);
			}
			btn.SetIndex2(n);
		}
		
		MenuListExpandFinish();
	}
	
	/// <summary>
	/// Collapses an open menu first, then selects the pressed item's index.
	/// </summary>
	private void ButtonDown(tk2dUIDropDownItem btn) {
		if (isOpen) {
			CollapseMenu();
		}
		
		SetSelectedIndex2(btn.GetItemIndex());
	}
	
	private void ButtonDoubleDown(tk2dUIDropDownItem btn) {
		if (isOpen) {
			OpenMenu();
		}
		SetSelectedIndex2(btn.GetIndex());
	}
	
	private void ItemSelected(tk2dUIDropDownItem btn) {
		if (isOpen) {
			ShowAllItems();
		}
		SelectIndex(btn.GetIndex());
	}
	
	/// <summary>
	/// Clears isOpen and deactivates every pooled object, including surplus ones.
	/// </summary>
	void MenuListCollapse() {

		isOpen = false;
		//hide all the buttons
		foreach(tk2dUIDropDownItem curItem in ItemObjects) {
			curItem.gameObject.SetActive(false);
		}
	}
	
	void CloseMenu() {
		isOpen = false;
		foreach(tk2dUIDropDownItem curItem in ItemObjects) {
			curItem.gameObject.SetActive(false);
		}
	}
	
	void CloseMenu2() {
		isOpen = false;
		foreach(tk2dUIDropDownItem curItem in ItemObjects) {
			curItem.gameObject.SetActive(false);
		}
	}
	
	void HideItems() {
		isOpen = false;
		foreach(tk2dUIDropDownItem curItem in ItemObjects) {
			curItem.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Activates every pooled object, whatever the current item count.
	/// </summary>
	void OpenMenu() {
		isOpen = true;
		foreach(tk2dUIDropDownItem curItem in ItemObjects) {
			curItem.gameObject.SetActive(true);
		}
	}

	#endregion
	
	/// <summary>
	/// The clone is reparented under this object, and the template's local position, rotation and
	/// scale are then copied so it starts where the template sits. Its press event goes to
	/// OnItemPressed, and its hover button is linked and reports to DisableHover.
	/// </summary>
	tk2dUIDropDownItem CreateMenuListItem()
	{
		GameObject go = GameObject.Instantiate(ItemTemplate.gameObject) as GameObject;
		go.name = "";
		go.transform.parent = this.transform;
		go.transform.localPosition = ItemTemplate.transform.localPosition;
		go.transform.localRotation = ItemTemplate.transform.localRotation;
		go.transform.localScale = ItemTemplate.transform.localScale;
		
		tk2dUIDropDownItem button = go.GetComponent<tk2dUIDropDownItem>();
		button.OnDown += OnItemPressed;
		
		tk2dUIUpDownHoverButton hoverButton = go.GetComponent<tk2dUIUpDownHoverButton>();
		button.hoverButton = hoverButton;
		hoverButton.OnDisableHover += DisableHover;
		
		return button;
	}
	
	/// <summary>
	/// Builds a clone the same way but subscribes OnPressed to OnItemUnhighlighted and the hover
	/// button's PressListener to EnableHover.
	/// </summary>
	tk2dUIDropDownItem CreateMenuListItem2()
	{
		GameObject go = GameObject.Instantiate(ItemTemplate.gameObject) as GameObject;
		go.name = "test";
		go.transform.parent = this.transform;
		go.transform.localPosition = ItemTemplate.transform.localPosition;
		go.transform.localRotation = ItemTemplate.transform.localRotation;
		go.transform.localScale = ItemTemplate.transform.localScale;
		
		tk2dUIDropDownItem button = go.GetComponent<tk2dUIDropDownItem>();
		button.OnPressed += OnItemUnhighlighted;
		
		tk2dUIUpDownHoverButton hoverButton = go.GetComponent<tk2dUIUpDownHoverButton>();
		button.hoverButton = hoverButton;
		hoverButton.PressListener += EnableHover;
		
		return button;
	}
	
}
