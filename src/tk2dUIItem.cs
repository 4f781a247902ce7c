/*
 * Links a UI item to a parent item and passes hover, press and release up through that chain of
 * parents. Hover, release and press each act on this item, then call the matching method on
 * parentItem, so one input reaches every ancestor in turn. ValidateSetup links a parent
 * automatically when the item is marked as a child but has no parent yet. Each event is raised
 * only when it has a subscriber.
 */
using UnityEngine;
using System;

[AddComponentMenu("2D Toolkit/UI/Core/tk2dUIItem")]
/// <summary>
/// Interactable UI Item
/// </summary>
public partial class tk2dUIItem : MonoBehaviour
{





    private void ValidateSetup()
    {
        // Only logs an error when the manager instance is null; setup still continues.
        if (tk2dUIManager.Instance__NoCreate == null)
        {
            Debug.LogError("\n");
        }

        if (isChildOfAnotherUIItem && parentItem == null)
            AutoLinkToParentUIItem();
    }

    /// <summary>
    /// Clearing the parent lets ValidateSetup link it again on its next call, if the item is still
    /// marked as a child.
    /// </summary>
    public void ResetAutoLinkUIItem()
    {
        parentItem = null;
    }

    public void SetIsChildOfAnotherUIItem(bool isChild)
    {
        isChildOfAnotherUIItem = isChild;
    }

    public bool IsChildOfAnotherUIItem() {
        return isChildOfAnotherUIItem;
    }

    /// <summary>
    /// Walks upward from parent's own parentItem and returns true when this item is found, so it
    /// tests whether this is an ancestor of parent. For example, with C under B under A,
    /// A.IsChildOf(C) checks B, then A, and returns true. A null parent returns false.
    /// </summary>
    public bool IsChildOf( tk2dUIItem parent ) {
        bool rtn = false;
        
        tk2dUIItem itemIterator = null;
        if (parent != null) {
            itemIterator = parent.parentItem;
        }
        
        while (itemIterator != null)
        {
            if (itemIterator == this)
            {
                rtn = true;
                break;
            }
            
            itemIterator = itemIterator.parentItem;
        }
        
        return rtn;
    }

    public bool HoverOver(tk2dUIItem prevHover)
    {
        bool found = true;
        tk2dUIItem nextItem = null;

        // The events fire only on the change from not hovered to hovered, not on repeated calls.
        if (!isHovered)
        {
            if (Clicked != null) {
                Clicked();
            }

            if (Released != null) {
                Released( this );
            }

            isHovered = true;
        }

        if (prevHover == this) {
            found = false;
        }

        if (parentItem != null && parentItem.HoverEnabled) {
            nextItem = parentItem;
        }

        if (nextItem == null) {
            return found;
        }

        // The result is false only when prevHover is this item and the parent chain also returns
        // false.
        return nextItem.HoverOverChain( prevHover ) || found;
    }

    public void Release()
    {
        if (IsPressed)
        {
            IsPressed = true;
            if (Pressed2 != null) {
                Pressed2();
            }

            if (OnPressItem != null) {
                OnPressItem( this );
            }

            NotifyMessage(ReleaseMessage);

            if (OnRelease != null) {
                OnRelease();
            }

            if (Pressed != null) {
                Pressed( this );
            }

            DispatchMessage(ClickMessage);
        }

        // These steps run whether or not the item was pressed.
        if (Clicked2 != null) {
            Clicked2();
        }

        if (Released2 != null) {
            Released2( this );
        }

        ForwardMessage(CancelMessage);

        // Recursion carries the release to every ancestor.
        if (parentItem != null)
            parentItem.Release();
    }

    public bool PressWithSource(TouchData touch, tk2dUIItem source)
    {
        if (IsPressed)
            return false;

        if (!IsPressed)
        {
            this.CurrentState = touch;
            // Events fire only when ForceActive is set or the press comes directly rather than
            // from a child, and only while the component is enabled.
            if (ForceActive || source == null)
            {
                if (enabled)
                {
                    IsPressed = false;
                    if (Released3 != null) {
                        Released3();
                    }

                    if (OnPressed != null) {
                        OnPressed( this );
                    }

                    PostMessage(PressMessage);
                }
            }

            // Passes this item as the source, so each parent can tell the press came from a child.
            if (parentItem != null)
                parentItem.PressFromChild(touch, this);
        }

        return false;
    }

    /// <summary>
    /// Replaces the cached parent with the result of a fresh search.
    /// </summary>
    public void RefreshParentItem() {
        parentItem = FindParentItem();
    }


}
