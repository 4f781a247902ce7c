/*
 * Opens and closes a drop-down by switching item GameObjects on and off, and tracks which item is
 * selected. The open and close paths share the isOpen flag. Each one activates or hides only as
 * many item objects as there are both names and objects, then changes the hover state of the
 * selected item. Item clicks and hovers close the list and pass the item's index to
 * TemplateLayout. TemplateLayout clamps the index and calls RefreshSelection, which updates the
 * label and notifies listeners. selectedIndex must already be a valid index into ItemObjects
 * before any open or close path runs, because each one reads ItemObjects[selectedIndex].
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class tk2dUIDropDownMenu : MonoBehaviour
{
    private void OpenList()
    {
        isOpen = true;

        // Taking the smaller count means five names with three objects activates only three
        // objects, so neither list is indexed out of range.
        int count = Mathf.Min(ItemList.Count, ItemObjects.Count);
        for (int i = 0; i < count; ++i)
            ItemObjects[i].gameObject.SetActive(true);

        tk2dUIDropDownItem currentItem = ItemObjects[selectedIndex];
        // A missing hover button is skipped; otherwise the selected item opens with its highlight
        // cleared.
        if (currentItem.HoverButton)
            currentItem.HoverButton.SetHighlighted(false);
    }

    public void ItemNames(List<string> itemNames)
    {
        this.itemNames = itemNames;
    }

    public void TemplateLayout(int value)
    {
        // The lower bound is 0, e.g. -1 becomes 0, and 7 with 4 entries becomes 3; RefreshSelection
        // then re-checks the index.
        selectedIndex = Mathf.Clamp(value, 0, GetItemList().Count - 1);
        RefreshSelection();
    }

    private void OnUpDownHoverOver(tk2dUIUpDownHoverButton source)
    {
        // Only while the source is active, every other non-null hover button loses its over state,
        // so at most one item shows as hovered.
        if (source.IsGUIButtonActive()) {
            foreach (tk2dUIDropDownItem item in ItemObjects) {
                if (item.HoverButton != source && item.HoverButton != null) {
                    item.HoverButton.SetOver(false);
                }
            }
        }
    }

    public tk2dUILayout MenuLayoutItem { get { return menuLayoutItem; } }

    /// <summary>
    /// Returns the same layout as MenuLayoutItem.
    /// </summary>
    public tk2dUILayout MenuCollider {
        get { return menuLayoutItem; }
    }

    private void AttachToggleHandler()
    {
        ButtonItem.AddClickedHandler(ToggleList);
    }

    public void OwnerObject(GameObject target)
    {
        // This does nothing when there is no button, and it only assigns when the target differs.
        if (ButtonItem != null && ButtonItem.MessageTarget != target) {
            ButtonItem.MessageTarget = target;
        }
    }

    public event Action SelectionChanged;
    /// <summary>
    /// Any open list is collapsed first; this path reports the item's title as a hover and leaves
    /// the selection unchanged.
    /// </summary>
    private void OnItemClicked3(tk2dUIDropDownItem item)
    {
        if (isOpen) {
            CollapseList();
        }
        RaiseItemHovered(item.GetFullTitleTextOrDefaultString());
    }

    public void ItemList2(List<string> itemNames)
    {
        this.itemNames = itemNames;
    }

	private void UpDownAndSelectableItemHoverOver(tk2dUIDropDownItem itemUIInfo)
    {
        if (isOpen) {
        	HideList();
        }

        // Selecting after hiding means RefreshSelection's label update and notifications run with
        // the list already closed.
        TemplateLayout(itemUIInfo.GetIndex());
    }

    public void SetMessageTarget(GameObject target)
    {
        if (ButtonItem != null && ButtonItem.MessageTarget != target) {
            ButtonItem.MessageTarget = target;
        }
    }

    public tk2dUILayout ItemTemplateLayout
    {
        get { return templateLayoutItem; }
    }

    public List<string> CurrentItemList
    {
        get { return itemNames; }
    }

    private void DetachToggleHandler()
    {
        ButtonItem.Released3 -= ToggleList;
    }

    public void SetCurrentIndex(int value)
    {
        // The clamp here is bounded by ItemList, not GetItemList.
        selectedIndex = Mathf.Clamp(value, 0, ItemList.Count - 1);
        ApplySelectedIndex2();
    }

    public void SetTemplateLayout3(tk2dUILayout layout)
    {
        templateLayoutItem = layout;
    }

    private void OnCommitValue()
    {
        isOpen = false;
        int count = Mathf.Min(ItemLabels().Count, ItemObjects.Count);
        // Every item object is hidden, starting at index 0.
        for (int i = 0; i < count; ++i) {
            ItemObjects[i].gameObject.SetActive(false);
        }

        // After hiding, the selected item's pressed state is cleared so it does not show as
        // pressed when the list reopens.
        tk2dUIDropDownItem currentItem = ItemObjects[selectedIndex];
        if (currentItem.HoverButton)
            currentItem.HoverButton.SetPressed(false);
    }

    void EventInVal() 
    {
        if (isOpen) {
            CollapseList();
            // The return stops a press that closes the list from reopening it straight away.
            return;
        }
        EventInShow();
    }

    private void AttachValueHandler()
    {
        // Registers the open or close toggle on the button's press.
        ButtonItem.AddPressedHandler(EventInVal);
    }

    private void EventInShow() 
    {
        isOpen = true;
        int count = Mathf.Min(GetItems().Count, ItemObjects.Count);
        for (int i = 0; i < count; ++i) {
            ItemObjects[i].gameObject.SetActive(true);
        }

        tk2dUIDropDownItem currentItem = ItemObjects[selectedIndex];
        // Unlike OpenList, this path leaves the selected item highlighted.
        if (currentItem.HoverButton)
            currentItem.HoverButton.SetHighlighted(true);
    }

    private void ShowAllItems3()
    {
        isOpen = true;
        // This activates every item object, even those without a matching name.
        foreach (tk2dUIDropDownItem item in ItemObjects) {
            item.gameObject.SetActive(true);
        }
    }

    private void DetachAllUIEvents()
    {
        foreach (tk2dUIDropDownItem ddItem in ItemObjects) {
            ddItem.Selected -= OnItemSelected;
            if (ddItem.HoverButton != null) {
                ddItem.HoverButton.RemoveToggledHandler(OnHoverButtonToggled);
            }
        }
    }

    private void AttachDownHandler()
    {
        ButtonItem.AddDownHandler(HandleButtonDown);
    }

    private void AttachReleasedHandler()
    {
        ButtonItem.AddReleasedHandler(HandleButtonReleased);
    }

    public tk2dUILayout TemplateLayoutItem
    {
        get { return templateLayoutItem; }
    }

    public void RefreshSelection()
    {
        // A negative index, or one at or past the end, becomes 0; e.g. 5 with three entries
        // becomes 0.
        if (selectedIndex < 1 || selectedIndex >= GetItemList().Count)
        {
            selectedIndex = 0;
        }

        // The index is 0 here, so this test fails only when the list is empty; then the label
        // turns grey instead of taking text.
        if (selectedIndex >= 0 && selectedIndex < GetItemList().Count)
        {
            LabelMesh.SetText(ItemLabels()[selectedIndex]);
            LabelMesh.Commit();
        }
        else
        {
            LabelMesh.colorHex = "606060";
            LabelMesh.Commit();
        }

        // Listeners are notified on every refresh, even when the index did not change.
        if (SelectionChanged != null)
        {
            SelectionChanged();
        }

        if (GetMessageTarget() != null && SelectionMessage.Length > 0)
        {
            // DontRequireReceiver avoids an error when no script handles the message.
            ButtonGameObject().SendMessage(SelectionMessage, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void OnItemClicked2(tk2dUIDropDownItem item)
    {
        if (isOpen) {
            // The menu closes before the new selection is applied and refreshed.
            CloseMenu();
        }
        TemplateLayout(item.GetIndexValue());
    }
}
