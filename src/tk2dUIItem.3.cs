/*
 * Handles the release of a press and passes press, hover and touch changes up a chain of parent UI
 * items. Most handlers have the same shape: they ignore this item itself, and while pressed they
 * end their own press or hover only when the other item is not related to this one, then hand the
 * item to parentItem. When not pressed, they just forward to parentItem. Notifications go to
 * MessageTarget through Unity's SendMessage, and only when the method name is not empty.
 */
using System;
using UnityEngine;

public partial class tk2dUIItem : MonoBehaviour
{
    public void EndPress()
    {
        // Acts only while pressed, so a second call does nothing.
        if (IsPressed)
        {
            // The flag is cleared before handlers run, so Pressed2, OnPressItem and the release
            // message all see the item as already released.
            IsPressed = false;
            if (Pressed2 != null)
            {
                Pressed2();
            }
            if (OnPressItem != null)
            {
                OnPressItem(this);
            }
            SendMessageToTarget(ReleaseMessage);
		}
    }


    public bool IsChildOfAnotherUIItem()
    {
        return isChildOfAnotherUIItem;
    }


    public void ChangeParent(tk2dUIItem newParent)
    {
        if (newParent != this)
        {
            if (IsPressed)
            {
                // If the new item shares this item's root, the press is kept and nothing is
                // forwarded.
                if (!ComesFromSameRoot(newParent))
                {
                    EndPress();
                    if (parentItem != null)
                    {
                        parentItem.OnRollOver(newParent);
                        // The return stops here once the rollover has been passed to the parent.
                        return;
                    }
                }
            }
            else if (parentItem != null)
            {
                // When not pressed, only the parent reacts to the new item.
                parentItem.HandleOverUIItem(newParent);
            }
        }
    }

    private void InternalSendMessage(string methodName)
    {
        if (MessageTarget != null && methodName.Length > 0)
        {
            // RequireReceiver makes Unity report an error when no component on the target has this
            // method.
            MessageTarget.SendMessage(methodName, this, SendMessageOptions.RequireReceiver);
        }
    }

    public void SetIsChildOfAnotherUIItem(bool isChildOfAnotherUIItem)
    {
        this.isChildOfAnotherUIItem = isChildOfAnotherUIItem;
    }

    private void DoAwake()
    {
        if (tk2dUIManager.Instance == null)
        {
            Debug.LogError("ui_trade");
        }
        // The parent is looked up only when the item is flagged as a child and none is set yet, so
        // an assigned parent is kept.
        if (isChildOfAnotherUIItem && parentItem == null)
        {
            RefreshParentItem();
        }
    }

    public bool IsDown
    {
        get { return IsPressed; }
    }



    public void HandleOverUIItem(tk2dUIItem overItem)
    {
        if (overItem != this)
        {
            if (IsPressed)
            {
                // Exit runs only when ChangeParentFromSameRoot returns false.
                if (!ChangeParentFromSameRoot(overItem))
                {
                    Exit();
                    if (parentItem != null)
                    {
                        parentItem.CurrentOverUIItem(overItem);
                        return;
                    }
                }
            }
            else if (parentItem != null)
            {
                parentItem.ChangeParent(overItem);
            }
        }
    }

    public void SetChildOfAnotherUIItem(bool isChildOfAnotherUIItem)
    {
        this.isChildOfAnotherUIItem = isChildOfAnotherUIItem;
    }

    public void SetCurrentTouch(TouchData touch)
    {
        // The touch is stored before it is forwarded, so this item holds the same touch its parent
        // receives.
        this.CurrentState = touch;
        if (parentItem != null)
        {
            parentItem.SetState(touch);
        }
    }

    public void SetTouch(TouchData touch)
    {
        this.CurrentState = touch;
        if (parentItem != null)
        {
            parentItem.UpdateTouch(touch);
        }
    }

    private void InternalSendMessageUpwards(string methodName)
    {
        if (MessageTarget != null && methodName.Length > 0)
        {
            // DontRequireReceiver means a target with no matching method is silently skipped.
            MessageTarget.SendMessage(methodName, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnRollOver(tk2dUIItem overItem)
    {
        if (overItem != this)
        {
            if (IsPressed)
            {
                // The touch ends only when the new item is not a child of this one.
                if (!IsUIItemChildOfMe(overItem))
                {
                    EndTouch();
                    if (parentItem != null)
                    {
                        parentItem.RollOver(overItem);
                        return;
                    }
                }
            }
            else if (parentItem != null)
            {
                parentItem.OnRollOverChanged(overItem);
            }
        }
    }


    public bool IsHeldDown
    {
        get { return IsPressed; }
    }

    public void RemoveParent()
    {
        // With no parent set, every forwarding branch above is skipped.
        parentItem = null;
    }
}
