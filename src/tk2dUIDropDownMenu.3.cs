/*
 * Manages a drop-down menu component: a list of item names, a selected index, an open/closed flag
 * and a pool of item objects cloned from ItemTemplate. Each factory method clones the template,
 * parents the clone under this menu with the template's local transform, and wires the clone's
 * selection and hover callbacks back into handlers here. RefreshItems grows the pool, lays clones
 * out vertically and stores each clone's index. Selection setters clamp selectedIndex and then
 * refresh the label, raise SelectionChanged and send SelectionMessage to the button's message
 * target. The show and hide methods read ItemObjects[selectedIndex] directly, so selectedIndex
 * must already be valid for the pool.
 */
using System;
using UnityEngine;

public partial class tk2dUIDropDownMenu : MonoBehaviour
{
	/// <summary>
	/// Clamps the assigned value into 0..ItemList.Count-1 before storing it. With 5 items, 9
	/// becomes 4 and -2 becomes 0.
	/// </summary>
	public int SelectedIndex
	{
		get
		{
			return selectedIndex;
		}
		set
		{
			selectedIndex = Mathf.Clamp(value, 0, ItemList.Count - 1);
			// Runs after the clamp, so the displayed selection always uses the stored, clamped
			// index.
			SetSelectedItem();
		}
	}

	/// <summary>
	/// The clone starts at the template's local position, rotation and scale; RefreshItems later
	/// moves only its y. The returned item is not added to ItemObjects here, so the caller must
	/// keep it. Down events go to HandleChildItemDown and button presses go to
	/// HandleActionButtonPress.
	/// </summary>
	private tk2dUIDropDownItem CreateHighlightItem()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(ItemTemplate.gameObject);
		gameObject.name = "_Color";
		gameObject.transform.parent = base.transform;
		gameObject.transform.localPosition = ItemTemplate.transform.localPosition;
		gameObject.transform.localRotation = ItemTemplate.transform.localRotation;
		gameObject.transform.localScale = ItemTemplate.transform.localScale;
		tk2dUIDropDownItem component = gameObject.GetComponent<tk2dUIDropDownItem>();
		component.AddDownHandler(new Action<tk2dUIDropDownItem>(HandleChildItemDown));
		tk2dUIUpDownHoverButton component2 = gameObject.GetComponent<tk2dUIUpDownHoverButton>();
		component.actionButton = component2;
		component2.AddPressedHandler(new Action<tk2dUIUpDownHoverButton>(HandleActionButtonPress));
		return component;
	}

	/// <summary>
	/// An index outside the displayed items is reset to 0 first. The label is then taken from
	/// GetItemList when the index is within ItemLabels, and a fixed fallback text is used
	/// otherwise.
	/// </summary>
	public void NotifySelectionChanged()
	{
		if (selectedIndex < 0 || selectedIndex >= GetDisplayedItems().Count)
		{
			selectedIndex = 0;
		}
		if (selectedIndex >= 0 && selectedIndex < ItemLabels().Count)
		{
			LabelMesh.SetText(GetItemList()[selectedIndex]);
			LabelMesh.Commit();
		}
		else
		{
			LabelMesh.SetFallbackText("chest2");
			LabelMesh.Refresh();
		}
		// The event is raised before the message is sent, so C# listeners run ahead of SendMessage
		// receivers.
		if (this.SelectionChanged != null)
		{
			this.SelectionChanged();
		}
		if (MainButtonObject != null && SelectionMessage.Length > 0)
		{
			// DontRequireReceiver lets the message go to a target that has no matching method
			// without Unity reporting an error.
			GetMessageTarget().SendMessage(SelectionMessage, this, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Returns null when there is no ButtonItem, so callers must check the result before sending to
	/// it.
	/// </summary>
	public GameObject ButtonObject2()
	{
		if (ButtonItem != null)
		{
			return ButtonItem.MessageTarget;
		}
		return null;
	}

	private tk2dUIDropDownItem CreateItem2()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(ItemTemplate.gameObject);
		gameObject.name = "";
		gameObject.transform.parent = base.transform;
		gameObject.transform.localPosition = ItemTemplate.transform.localPosition;
		gameObject.transform.localRotation = ItemTemplate.transform.localRotation;
		gameObject.transform.localScale = ItemTemplate.transform.localScale;
		tk2dUIDropDownItem component = gameObject.GetComponent<tk2dUIDropDownItem>();
		component.AddSelectedHandler(new Action<tk2dUIDropDownItem>(HandleChildItemDown));
		tk2dUIUpDownHoverButton component2 = gameObject.GetComponent<tk2dUIUpDownHoverButton>();
		component.actionButton = component2;
		component2.AddReleaseHandler(new Action<tk2dUIUpDownHoverButton>(HandleActionButtonRelease));
		return component;
	}

	/// <summary>
	/// Marks the menu open and activates only the first min(name count, pool size) items, so pooled
	/// objects beyond the name list stay as they were.
	/// </summary>
	private void Initialize()
	{
		isOpen = true;
		int num = Mathf.Min(GetItemList().Count, ItemObjects.Count);
		for (int i = 0; i < num; i++)
		{
			ItemObjects[i].gameObject.SetActive(true);
		}
		// Indexes the pool with selectedIndex without a range check, so the index must be below
		// ItemObjects.Count.
		tk2dUIDropDownItem tk2dUIDropDownItem = ItemObjects[selectedIndex];
		if (tk2dUIDropDownItem.actionButton != null)
		{
			tk2dUIDropDownItem.actionButton.SetHeld(true);
		}
	}

	public void SetTemplateLayout2(tk2dUILayout value)
	{
		templateLayoutItem = value;
	}

	/// <summary>
	/// Each toggle here only dispatches on isOpen; the called method is the one responsible for
	/// changing the flag.
	/// </summary>
	private void UpdateLayoutState()
	{
		if (isOpen)
		{
			CollapseItems();
		}
		else
		{
			ShowSelectedItem();
		}
	}

	/// <summary>
	/// Removes the handler without a lock. It reads the event field, builds the delegate without
	/// the handler, and CompareExchange stores it only if the field still holds the value that was
	/// read. If another thread changed the field in between, the loop retries with the new value.
	/// Removing a handler that was never added leaves the field unchanged.
	/// </summary>
	public void RemoveSelectionChangedListener(Action value)
	{
		Action action = this.SelectionChanged;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Remove(action2, value);
			action = System.Threading.Interlocked.CompareExchange(ref this.SelectionChanged, value2, action2);
		}
		while (action != action2);
	}

	private void ToggleItems()
	{
		if (isOpen)
		{
			ShowItemsUnlocked();
		}
		else
		{
			ExpandItems();
		}
	}

	/// <summary>
	/// The lower bound is 1 here. With 4 items, 0 becomes 1 and 7 becomes 3, and CommitSelection
	/// then applies the result.
	/// </summary>
	public void SetSelectedIndex2(int value)
	{
		selectedIndex = Mathf.Clamp(value, 1, ItemList.Count - 1);
		CommitSelection();
	}

	private void ToggleList()
	{
		if (isOpen)
		{
			HideList();
		}
		else
		{
			ShowList();
		}
	}

	public tk2dUILayout GetMenuLayoutItem()
	{
		return menuLayoutItem;
	}

	public GameObject ButtonGameObject()
	{
		if (ButtonItem != null)
		{
			return ButtonItem.MessageTarget;
		}
		return null;
	}

	public void AssignTemplateLayout(tk2dUILayout value)
	{
		templateLayoutItem = value;
	}

	/// <summary>
	/// When the list is open it is handled first, and only then is the index the item reports
	/// selected.
	/// </summary>
	private void HandleChildItemDown(tk2dUIDropDownItem dropDownItem)
	{
		if (isOpen)
		{
			ShowItemsUnlocked();
		}
		SelectItem(dropDownItem.GetIndex());
	}

	public tk2dUILayout GetMenuLayout()
	{
		return menuLayoutItem;
	}

	private void RegisterReleaseHandler()
	{
		ButtonItem.AddReleasedHandler(new Action(ToggleItems));
	}

	/// <summary>
	/// An inactive button is ignored. Otherwise every other item's action button is highlighted,
	/// and items with no action button are skipped.
	/// </summary>
	private void HandleActionButtonPress(tk2dUIUpDownHoverButton button)
	{
		if (!button.IsActive())
		{
			return;
		}
		foreach (tk2dUIDropDownItem allItem in ItemObjects)
		{
			if (allItem.actionButton != button && allItem.actionButton != null)
			{
				allItem.actionButton.SetHighlighted(true);
			}
		}
	}

	/// <summary>
	/// Clears isOpen and activates the first min(displayed count, pool size) items. It then clears
	/// the pressed state of the selected item's button, which needs selectedIndex to be inside the
	/// pool.
	/// </summary>
	private void ResetSelection()
	{
		isOpen = false;
		int num = Mathf.Min(GetDisplayedItems().Count, ItemObjects.Count);
		for (int i = 0; i < num; i++)
		{
			ItemObjects[i].gameObject.SetActive(true);
		}
		tk2dUIDropDownItem tk2dUIDropDownItem = ItemObjects[selectedIndex];
		if (tk2dUIDropDownItem.actionButton != null)
		{
			tk2dUIDropDownItem.actionButton.SetPressedState(false);
		}
	}

	/// <summary>
	/// Assigns only when the target differs, and does nothing when there is no ButtonItem.
	/// </summary>
	public void SetMessageTarget(GameObject value)
	{
		if (ButtonItem != null && ButtonItem.MessageTarget != value)
		{
			ButtonItem.MessageTarget = value;
		}
	}

	public System.Collections.Generic.List<string> ItemLabels()
	{
		return itemNames;
	}

	private tk2dUIDropDownItem CreateHoverItem()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(ItemTemplate.gameObject);
		gameObject.name = "11";
		gameObject.transform.parent = base.transform;
		gameObject.transform.localPosition = ItemTemplate.transform.localPosition;
		gameObject.transform.localRotation = ItemTemplate.transform.localRotation;
		gameObject.transform.localScale = ItemTemplate.transform.localScale;
		tk2dUIDropDownItem component = gameObject.GetComponent<tk2dUIDropDownItem>();
		component.AddHoverHandler(new Action<tk2dUIDropDownItem>(HandleItemHovered));
		tk2dUIUpDownHoverButton component2 = gameObject.GetComponent<tk2dUIUpDownHoverButton>();
		component.actionButton = component2;
		component2.AddHoveredHandler(new Action<tk2dUIUpDownHoverButton>(HandleHoverPress));
		return component;
	}

	/// <summary>
	/// Surplus pool objects are deactivated rather than destroyed, so they can be reused if the
	/// list grows again.
	/// </summary>
	public void RefreshItems()
	{
		if (ItemObjects.Count > GetDisplayedItems().Count)
		{
			for (int i = GetItemList().Count; i < ItemObjects.Count; i++)
			{
				ItemObjects[i].gameObject.SetActive(false);
			}
		}
		// The pool is grown with CloneItem until there is one object per name, and existing
		// objects are kept.
		while (ItemObjects.Count < GetItemList().Count)
		{
			ItemObjects.Add(CloneItem());
		}
		for (int j = 0; j < GetItemList().Count; j++)
		{
			tk2dUIDropDownItem tk2dUIDropDownItem = ItemObjects[j];
			Vector3 localPosition = tk2dUIDropDownItem.transform.localPosition;
			// Only y is changed; x and z keep whatever the clone already had.
			if (menuLayoutItem != null && templateLayoutItem != null)
			{
				// With both layouts set, items are stacked below the menu's MinOffset.y, one
				// template height apart. For example, MinOffset.y -10 with a template spanning 0
				// to -4 puts item 2 at -10 - 2*4 = -18.
				localPosition.y = menuLayoutItem.MinOffset.y - (float)j * (templateLayoutItem.MaxOffset.y - templateLayoutItem.MinOffset.y);
			}
			else
			{
				// Without layouts, fixed spacing is used. A menu ItemSpacing of 5 and an item
				// ItemSpacing of 3 put item 2 at -5 - 2*3 = -11.
				localPosition.y = 0f - ItemSpacing - (float)j * tk2dUIDropDownItem.ItemSpacing;
			}
			tk2dUIDropDownItem.transform.localPosition = localPosition;
			if (tk2dUIDropDownItem.LabelMesh != null)
			{
				tk2dUIDropDownItem.SetText(itemNames[j]);
			}
			// Each item stores its index so that selection handlers can map a clicked item back
			// into the list.
			tk2dUIDropDownItem.SetIndexValueD(j);
		}
		// Refreshes the selection last, so the label matches the rebuilt list.
		SetSelectedItem();
	}

	/// <summary>
	/// Follows the same order as NotifySelectionChanged (reset an invalid index, set the label,
	/// raise the event, send the message), but uses a blank label for an invalid index.
	/// </summary>
	public void ApplySelectedIndex2()
	{
		if (selectedIndex < 0 || selectedIndex >= GetItems().Count)
		{
			selectedIndex = 0;
		}
		if (selectedIndex >= 0 && selectedIndex < ItemList.Count)
		{
			LabelMesh.SetText(GetItems()[selectedIndex]);
			LabelMesh.CommitText();
		}
		else
		{
			LabelMesh.SetText("  ");
			LabelMesh.Commit();
		}
		if (this.SelectionChanged != null)
		{
			this.SelectionChanged();
		}
		if (ButtonObject2() != null && SelectionMessage.Length > 0)
		{
			// With RequireReceiver, Unity reports an error if the target has no method named
			// SelectionMessage.
			ButtonObject().SendMessage(SelectionMessage, this, SendMessageOptions.RequireReceiver);
		}
	}

	/// <summary>
	/// Acts only while the given button is hovered or pressed, and then sets every other item's
	/// button to pressed.
	/// </summary>
	private void SetHoverButtonActive(tk2dUIUpDownHoverButton button)
	{
		if (!button.IsHoveredOrPressed())
		{
			return;
		}
		foreach (tk2dUIDropDownItem allItem in ItemObjects)
		{
			if (allItem.actionButton != button && allItem.actionButton != null)
			{
				allItem.actionButton.SetPressedState(true);
			}
		}
	}

	/// <summary>
	/// Clamps to 1..displayed count-1, so with 3 displayed items, 0 becomes 1 and 5 becomes 2.
	/// </summary>
	public void SetClampedIndex(int value)
	{
		selectedIndex = Mathf.Clamp(value, 1, GetDisplayedItems().Count - 1);
		ApplySelectedIndex2();
	}

	private void ToggleMenu()
	{
		if (isOpen)
		{
			ShowAllItems();
		}
		else
		{
			HandleButtonPressed();
		}
	}

	private void RegisterToggleHandler()
	{
		ButtonItem.AddReleasedHandler(new Action(ToggleList));
	}

	public tk2dUILayout TemplateLayout2()
	{
		return templateLayoutItem;
	}

	/// <summary>
	/// Appends the starting names to itemNames instead of replacing them, so a second call would
	/// duplicate entries. startingIndex is stored unclamped. The template is hidden so that only
	/// its clones are visible before BuildItems creates them.
	/// </summary>
	private void InitializeItems2()
	{
		string[] array = startingItemList;
		for (int i = 0; i < array.Length; i++)
		{
			string item = array[i];
			itemNames.Add(item);
		}
		selectedIndex = startingIndex;
		ItemTemplate.gameObject.SetActive(false);
		BuildItems();
	}

	public tk2dUILayout GetMenuLayoutRef()
	{
		return menuLayoutItem;
	}

	/// <summary>
	/// Closes an open list before applying the picked index through SetSelectedIndex2's clamp.
	/// </summary>
	private void HandleItemPicked(tk2dUIDropDownItem dropDownItem)
	{
		if (isOpen)
		{
			HideList();
		}
		SetSelectedIndex2(dropDownItem.GetItemIndex());
	}

	public void SetTemplateLayoutRef(tk2dUILayout value)
	{
		templateLayoutItem = value;
	}

	public void ReplaceTemplateLayout(tk2dUILayout value)
	{
		templateLayoutItem = value;
	}

	public int GetSelectedIndex()
	{
		return selectedIndex;
	}

	/// <summary>
	/// Uses the same compare-and-retry removal as RemoveSelectionChangedListener on the same event
	/// field.
	/// </summary>
	public void RemoveSelectionChangedCallback(Action value)
	{
		Action action = this.SelectionChanged;
		Action action2;
		do
		{
			action2 = action;
			Action value2 = (Action)Delegate.Remove(action2, value);
			action = System.Threading.Interlocked.CompareExchange(ref this.SelectionChanged, value2, action2);
		}
		while (action != action2);
	}

	// Repeats moved out of the built tk2dUIDropDownMenu.cs (their roles are played by the built members there).

	private tk2dUIDropDownItem CreateCardItem()
	{
		// Create item
		GameObject go = GameObject.Instantiate(ItemTemplate.gameObject) as GameObject;
		go.name = "tex/cards/";
		go.transform.parent = transform;
		go.transform.localPosition = ItemTemplate.transform.localPosition;
		go.transform.localRotation = ItemTemplate.transform.localRotation;
		go.transform.localScale = ItemTemplate.transform.localScale;
		// Setup dropdown item
		tk2dUIDropDownItem dropDownItem = go.GetComponent<tk2dUIDropDownItem>();
		// Releasing a card item routes to OnItemReleased.
		dropDownItem.AddSelectedHandler(OnItemReleased);
		// set up hover detection
		tk2dUIUpDownHoverButton upDownHoverButton = go.GetComponent<tk2dUIUpDownHoverButton>();
		dropDownItem.upDownHoverButton = upDownHoverButton;
		// Press-state changes route to DropDownHoverOnHoverOverDown, which holds the sibling
		// buttons.
		upDownHoverButton.AddPressStateHandler(DropDownHoverOnHoverOverDown);
		return dropDownItem;
	}

	/// <summary>
	/// Acts only while ctrl is pressed, and then sets every other item's button to held, skipping
	/// items that have no hover button.
	/// </summary>
	void DropDownHoverOnHoverOverDown(tk2dUIUpDownHoverButton ctrl)
	{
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

	/// <summary>
	/// The upper bound is ItemList.Count itself, so with 3 items, 5 becomes 3 and 0 becomes 1.
	/// </summary>
	public void SetLabelText(int value)
	{
		selectedIndex = Mathf.Clamp(value, 1, ItemList.Count);
		RefreshSelection();
	}

	void OnItemSelected(tk2dUIDropDownItem itemSelected)
	{
		if (isOpen)
		{
			ShowAllItems2();
		}
		SetCurrentIndex(itemSelected.Index);
	}

	/// <summary>
	/// Sets isOpen to true while deactivating every pooled item.
	/// </summary>
	void ShowAllItems2()
	{
		isOpen = true;
		foreach (tk2dUIDropDownItem item in ItemObjects)
		{
			item.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Refreshes an open list before applying the chosen index through SetClampedIndex.
	/// </summary>
	void OnItemChosen(tk2dUIDropDownItem itemSelected)
	{
		if (isOpen)
		{
			RefreshOpenList();
		}
		SetClampedIndex(itemSelected.GetIndex());
	}

	/// <summary>
	/// The number of items deactivated is limited by both the starting list and the pool size. The
	/// selected item's button is then released, which needs selectedIndex to be inside the pool.
	/// </summary>
	void CloseList()
	{
		isOpen = false;
		
		int itemCount = Mathf.Min(GetStartingItemList().Count, ItemObjects.Count);
		for (int i = 0 ; i < itemCount ; ++i)
		{
			ItemObjects[i].gameObject.SetActive(false);
		}
		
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

	public tk2dUILayout LookupTemplateLayout()
	{
		return templateLayoutItem;
	}

	/// <summary>
	/// Unhooks OnItemChosen from every item and OnItemStateChanged from every item that has a hover
	/// button.
	/// </summary>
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

	/// <summary>
	/// Stores the caller's list reference without copying it, so later edits to that list are seen
	/// here. No item objects are rebuilt by this call.
	/// </summary>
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

	/// <summary>
	/// Activates every pooled object, including any beyond the current name list.
	/// </summary>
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

	/// <summary>
	/// Use templateLayoutItem for controlling individual dropdown item's positioning and scale
	/// </summary>
	public tk2dUILayout TemplateLayout3 
	{
		get { return templateLayoutItem; }
		set { templateLayoutItem = value; }
	}
}
