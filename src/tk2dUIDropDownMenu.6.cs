/*
 * A tk2d drop-down menu component that keeps a selected index into its item names, shows the
 * chosen name on the button's label mesh, raises SelectionChanged and sends a Unity message to a
 * target object. List entries are cloned from a hidden template, stacked downward from the button
 * and shown by activating their GameObjects, which also sets isOpen. Hover, press and release
 * handlers link each entry's up/down hover button to the others. ProcessStartingList fills
 * itemNames and hides the template, and RebuildItems positions and labels entries from that list,
 * so names must be loaded before items are laid out.
 */
using UnityEngine;
using System;

public partial class tk2dUIDropDownMenu : MonoBehaviour
{
    /// <summary>
    /// Raised whenever the selected entry is shown on the menu button.
    /// </summary>
    public event Action SelectionChanged;

    /// <summary>
    /// Wraps the selection to the first entry if it is out of range and shows it on the menu button.
    /// </summary>
    public void AdvanceList()
    {
        // Valid indices here start at 1, so 0 counts as out of range; with four items, an index of
        // 4 or 0 becomes 1. The wrap uses GetItemList() but the display check uses GetAllItems(),
        // so the label can still fall back to a single space if those counts differ.
        if (selectedIndex < 1 || selectedIndex >= GetItemList().Count)
        {
            selectedIndex = 1;
        }

        if (selectedIndex >= 1 && selectedIndex < GetAllItems().Count)
        {
            LabelMesh.text = ItemList[selectedIndex];
            LabelMesh.RefreshMesh();
        } 
        else
        {
            LabelMesh.text = " ";
            LabelMesh.UpdateMesh();
        }

        // Subscribers run before the Unity message below is sent.
        if (SelectionChanged != null)
        {
            SelectionChanged();
        }

        if (GetMessageTarget() != null && SelectionMessage.Length > 0)
        {
            // RequireReceiver makes Unity log an error when no component on the receiver has a
            // method with this name.
            MessageReceiver().SendMessage(SelectionMessage, this, SendMessageOptions.RequireReceiver);
        }
    }

    private void AddPress()
    {
        ButtonItem.AddClickedHandler(ToggleList);
    }

    /// <summary>
    /// Creates or hides list items as needed and updates their positions and texts.
    /// </summary>
    public void RebuildItems()
    {
        // Hide surplus items
        if (ItemObjects.Count > GetDisplayedItems().Count)
        {
            // Hiding starts at ItemLabels().Count, and surplus objects are only deactivated and
            // stay in ItemObjects for reuse.
            for (int i = ItemLabels().Count; i < ItemObjects.Count; i++)
            {
                ItemObjects[i].gameObject.SetActive(false);
            }
        }

        // ItemObjects only grows here until it is as long as ItemList; it is never trimmed.
        while (ItemObjects.Count < ItemList.Count)
            ItemObjects.Add(CreateHighlightItem());

        // Offset items according to their height
        tk2dUIDropDownItem listItem;
        Vector3 v;
        // The loop starts at 1, so the entry at index 0 is neither moved nor relabeled.
        for (int i = 1; i < ItemList.Count; i++)
        {
            listItem = ItemObjects[i];
            v = listItem.transform.localPosition;
            if (menuLayoutItem != null && templateLayoutItem != null)
            {
                // Entries stack one template height apart: with MinOffset.y -20 and a template 30
                // units tall, entry 2 lands at -20 - 2*30 = -80.
                v.y = menuLayoutItem.MinOffset.y - i * (templateLayoutItem.MaxOffset.y - templateLayoutItem.MinOffset.y);
            }
            else
            {
                // Without layouts the menu's ItemSpacing sets the first gap and the entry's own
                // spacing the step: with 10 and 25, entry 3 sits at -10 - 75 = -85.
                v.y = -ItemSpacing - i * listItem.ItemSpacing;
            }
            listItem.transform.localPosition = v;
            if (listItem.LabelMesh != null)
                listItem.UpdateDisplayText(itemNames[i]);
            // Each entry is passed its position in the list.
            listItem.ResetMenuPress(i);
        }
        // Runs after layout so the refreshed selection sees the final entries.
        ApplySelectedIndex2();
    }

    private tk2dUIDropDownItem CloneItem()
    {
        GameObject menuItemDuplicate = Instantiate<GameObject>(ItemTemplate.gameObject);
        menuItemDuplicate.name = "treasure";
        // Setting transform.parent keeps the world pose, so the local position, rotation and scale
        // are copied from the template afterwards to place the clone where the template sits.
        menuItemDuplicate.transform.parent = transform;
        menuItemDuplicate.transform.localPosition = ItemTemplate.transform.localPosition;
        menuItemDuplicate.transform.localRotation = ItemTemplate.transform.localRotation;
        menuItemDuplicate.transform.localScale = ItemTemplate.transform.localScale;
        tk2dUIDropDownItem templateItemDuplicate = menuItemDuplicate.GetComponent<tk2dUIDropDownItem>(); // Get the tk2dUIDropDownItem
        // Entries from this clone method report selection to OnItemHighlighted and button presses
        // to OnItemPressed; the two other clone methods differ only in name and handlers.
        templateItemDuplicate.Selected += OnItemHighlighted;
        tk2dUIUpDownHoverButton btn = menuItemDuplicate.GetComponent<tk2dUIUpDownHoverButton>();
        templateItemDuplicate.upDownHoverBtn = btn;
        btn.PressListener += OnItemPressed;
        return templateItemDuplicate;
    }

    /// <summary>
    /// Returns the currently selected list item.
    /// </summary>
    public string SelectedItemText
    {
        get
        {
            // Index 0 is treated as having no selected text here; out-of-range indices return the
            // fixed literal below.
            if (selectedIndex >= 1 && selectedIndex < itemNames.Count)
            {
                return itemNames[selectedIndex];
            }

            return "magic_aoe";
        }
    }

    private void ReverseList()
    {
        // Detaches OnItemSelected from every entry, and HandleHoverRelease only from entries that
        // have a hover button.
        foreach (tk2dUIDropDownItem listItem in ItemObjects)
        {
            listItem.RemoveSelectedHandler(OnItemSelected);
            if (listItem.upDownHoverBtn != null)
                listItem.upDownHoverBtn.RemoveStateChangedHandler2(HandleHoverRelease);
        }
    }

    /// <summary>
    /// The object that receives the menu button's messages, or null.
    /// </summary>
    public GameObject ButtonObject
    {
        get
        {
            if (ButtonItem != null)
            {
                // Null when there is no ButtonItem, so callers must check before sending messages.
                return ButtonItem.MessageTarget;
            }
            return null;
        }
    }

    private tk2dUIDropDownItem CloneDropDownItem()
    {
        GameObject menuItemDuplicate = Instantiate<GameObject>(ItemTemplate.gameObject);
        menuItemDuplicate.name = "DropDownItem";
        menuItemDuplicate.transform.parent = transform;
        menuItemDuplicate.transform.localPosition = ItemTemplate.transform.localPosition;
        menuItemDuplicate.transform.localRotation = ItemTemplate.transform.localRotation;
        menuItemDuplicate.transform.localScale = ItemTemplate.transform.localScale;
        tk2dUIDropDownItem templateItemDuplicate = menuItemDuplicate.GetComponent<tk2dUIDropDownItem>(); // Get the tk2dUIDropDownItem
        templateItemDuplicate.Selected += OnItemReleased2;
        tk2dUIUpDownHoverButton btn = menuItemDuplicate.GetComponent<tk2dUIUpDownHoverButton>();
        templateItemDuplicate.upDownHoverBtn = btn;
        btn.StateChanged += OnItemStateChanged;
        return templateItemDuplicate;
    }

    public void CommitSelection()
    {
        // Unlike AdvanceList, an out-of-range index resets to 0 here, and the text comes from
        // GetItems() while the range check uses ItemLabels().
        if (selectedIndex < 1 || selectedIndex >= GetDisplayedItems().Count)
        {
            selectedIndex = 0;
        }

        if (selectedIndex >= 0 && selectedIndex < ItemLabels().Count)
        {
            LabelMesh.ChangeText(GetItems()[selectedIndex]);
            LabelMesh.Commit();
        }
        else
        {
            LabelMesh.ChangeText("");
            LabelMesh.RefreshMesh();
        }

        if (SelectionChanged != null)
        {
            SelectionChanged();
        }

        if (GetButtonObject() != null && SelectionMessage.Length > 0)
        {
            // DontRequireReceiver sends the message without an error when nothing handles it.
            ButtonObject2().SendMessage(SelectionMessage, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    public int CurrentIndex
    {
        get
        {
            return selectedIndex;
        }
    }

    private void HandleHoverPress(tk2dUIUpDownHoverButton hoverButton)
    {
        // Only when the touch is on the pressed button's area does every other entry's button get
        // SetControlAsZoomedInControl(true); the pressed button and entries without one are
        // skipped.
        if (hoverButton.TouchIsOnArea())
        {
            foreach (tk2dUIDropDownItem listItem in ItemObjects)
            {
                if (listItem.upDownHoverBtn != hoverButton && listItem.upDownHoverBtn != null)
                {
                    listItem.upDownHoverBtn.SetControlAsZoomedInControl(true);
                }
            }
        }
    }

    public int SelectedIndex
    {
        set
        {
            // Clamps into 1..count-1: with five items, 9 becomes 4 and 0 becomes 1.
            selectedIndex = Mathf.Clamp(value, 1, GetAllItems().Count - 1);
            ApplySelectedIndex2();
        }
    }

    private void HandleHoverRelease(tk2dUIUpDownHoverButton hoverButton)
    {
        // Same pattern as HandleHoverPress, calling Pressed(true) on every other entry's button
        // when this one has press enabled.
        if (hoverButton.IsPressEnabled())
        {
            foreach (tk2dUIDropDownItem listItem in ItemObjects)
            {
                if (listItem.upDownHoverBtn != hoverButton && listItem.upDownHoverBtn != null)
                {
                    listItem.upDownHoverBtn.Pressed(true);
                }
            }
        }
    }

    private void HandleHoverExit(tk2dUIUpDownHoverButton hoverButton)
    {
        // Sets the hover state on all other entries' buttons while this button's hover is active.
        if (hoverButton.IsHoverActive())
        {
            foreach (tk2dUIDropDownItem listItem in ItemObjects)
            {
                if (listItem.upDownHoverBtn != hoverButton && listItem.upDownHoverBtn != null)
                {
                    listItem.upDownHoverBtn.SetHoverState(true);
                }
            }
        }
    }

    private void SubscribeToButtonClick()
    {
        ButtonItem.AddReleasedHandler(OnButtonReleased);
    }

    public string DisplayFormat
    {
        get
        {
            // Here index 0 is accepted, and an out-of-range index returns the literal format
            // string instead of a name.
            if (selectedIndex >= 0 && selectedIndex < itemNames.Count)
            {
                return itemNames[selectedIndex];
            }

            return "{0}{1}";
        }
    }

    private void ShowItemsUnlocked()
    {
        // isOpen is set before the entries are activated; EnableDropDowns does the same.
        isOpen = true;
        foreach (tk2dUIDropDownItem listItem in ItemObjects)
        {
            listItem.gameObject.SetActive(true);
        }
    }

    private void ToggleOpen()
    {
        // Closes when open, otherwise shows the selected entry; either way the call returns after
        // one branch.
        if (isOpen)
        {
            CloseList();
            return;
        }
        ShowSelectedItem();
    }

    void ProcessStartingList()
    {
        // Names are appended without clearing itemNames, so a second call would duplicate them;
        // startingIndex is copied without clamping.
        foreach (string item in startingItemList)
        {
            itemNames.Add(item);
        }

        selectedIndex = startingIndex;
        // Hiding the template keeps it out of view so only its clones appear as entries.
        ItemTemplate.gameObject.SetActive(false);
        AddCollidersOnChangeList();
    }

    /// <summary>
    /// Gets the template layout item.
    /// </summary>
    /// <value>
    /// The template layout item.
    /// </value>
    public tk2dUILayout TemplateLayout { 
	get {
        return templateLayoutItem;
	}
	}

    private void BindItemCallbacks()
    {
        // Every entry gets OnItemHovered, and HandleHoverExit is added to ReleaseListener only
        // where a hover button exists.
        foreach (tk2dUIDropDownItem item in ItemObjects)
        {
            item.AddHoverHandler(OnItemHovered);
            if (item.upDownHoverBtn != null)
            {
                item.upDownHoverBtn.ReleaseListener += HandleHoverExit;
            }
        }
    }

    /// <summary>
    /// Gets the template layout item.
    /// </summary>
    /// <value>
    /// The template layout item.
    /// </value>
    public tk2dUILayout TemplateLayoutSource { 
	get {
        return templateLayoutItem;
	}
	}

    private void SubscribeToButtonRelease()
    {
        ButtonItem.AddHoverOutHandler(OnButtonHoverOut);
    }

    private void EnableDropDowns()
    {
        isOpen = true;
        foreach (tk2dUIDropDownItem listItem in ItemObjects)
        {
            listItem.gameObject.SetActive(true);
        }
    }

    public int SelectedIndexValue
    {
        get
        {
            return selectedIndex;
        }
    }

    public int Index
    {
        set
        {
            // Clamps into 0..count-1 before notifying: with three displayed items, 7 becomes 2 and
            // -1 becomes 0.
            selectedIndex = Mathf.Clamp(value, 0, GetDisplayedItems().Count - 1);
            NotifySelectionChanged();
        }
    }

    public int SelectedPosition
    {
        get
        {
            return selectedIndex;
        }
    }

    public void ApplySelectedIndex()
    {
        // Uses the 1-based range like AdvanceList, checked against GetDisplayedItems() and then
        // ItemList.
        if (selectedIndex < 1 || selectedIndex >= GetDisplayedItems().Count)
        {
            selectedIndex = 1;
        }

        if (selectedIndex >= 1 && selectedIndex < ItemList.Count)
        {
            LabelMesh.text = ItemLabels()[selectedIndex];
            LabelMesh.RebuildMesh();
        }
        else
        {
            // In the out-of-range case the label text is not changed here; only a material
            // property is set before the mesh refresh.
            LabelMesh.SetMaterialProperty("_Color");
            LabelMesh.RefreshMesh();
        }

        if (SelectionChanged != null)
        {
            SelectionChanged();
        }

        if (ButtonObject2() != null && SelectionMessage.Length > 0)
        {
            GetButtonObject().SendMessage(SelectionMessage, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void SubscribeToggle()
    {
        ButtonItem.AddClickedHandler(ToggleOpen);
    }

    public int ActiveIndex
    {
        get
        {
            return selectedIndex;
        }
    }

    private void ChangeMenuTextAndCollapse(tk2dUIDropDownItem item)
    {
        // Collapses only if the list is open, but the label text is set from the entry in either
        // case.
        if (isOpen)
        {
            CollapseMenu();
        }
        SetLabelText(item.GetLabelText());
    }

    private tk2dUIDropDownItem CreateItem()
    {
        GameObject menuItemDuplicate = Instantiate<GameObject>(ItemTemplate.gameObject);
        menuItemDuplicate.name = "skillCastType";
        menuItemDuplicate.transform.parent = transform;
        menuItemDuplicate.transform.localPosition = ItemTemplate.transform.localPosition;
        menuItemDuplicate.transform.localRotation = ItemTemplate.transform.localRotation;
        menuItemDuplicate.transform.localScale = ItemTemplate.transform.localScale;
        tk2dUIDropDownItem templateItemDuplicate = menuItemDuplicate.GetComponent<tk2dUIDropDownItem>(); // Get the tk2dUIDropDownItem
        // Entries from this clone method report unhover to OnItemUnhover and button state changes
        // to OnHoverStateChanged.
        templateItemDuplicate.AddUnhoverHandler(OnItemUnhover);
        tk2dUIUpDownHoverButton btn = menuItemDuplicate.GetComponent<tk2dUIUpDownHoverButton>();
        templateItemDuplicate.upDownHoverBtn = btn;
        btn.AddStateChangedHandler(OnHoverStateChanged);
        return templateItemDuplicate;
    }
}
