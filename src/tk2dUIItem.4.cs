/*
 * Routes press, release, hover and touch-state events for a UI item and passes them up to the
 * enclosing tk2dUIItem held in parentItem. Listeners are reached three ways: through delegate
 * fields, through Unity SendMessage calls on MessageTarget, and through calls on the parent item.
 * A hover lasts from HoverOver until Release and is tracked by isHovered, so its start and end
 * callbacks fire once each. State setters store the touch here and forward it up the chain, so
 * parentItem must be set, by ResolveParentItem or one of the setters, before events can travel
 * upward.
 */
using UnityEngine;

/// <summary>
/// UI Item base class
/// </summary>
public partial class tk2dUIItem : MonoBehaviour
{
    public bool IsInputBlocked {
        get {
            return IsPressed;
        }
    }

    public tk2dUIItem ParentUIItem {
        get {
            return parentItem;
        }
    }

    public TouchData CurrentTouchState {
        get {
            return CurrentState;
        }
    }

    public bool IsChildOfParent()
    {
        return isChildOfAnotherUIItem;
    }

    /// <summary>
    /// Calls for this item itself do nothing, and so does a press inside this item's subtree while
    /// it is pressed; any other press is handed to the parent.
    /// </summary>
    public void DespatchPressEvent(tk2dUIItem pressedItem)
    {
        if (pressedItem != this)
        {
            if (IsPressed)
            {
                // A new press elsewhere ends this press, but a press on one of this item's own
                // children keeps it.
                if (!CheckIsUIItemChildOfMe(pressedItem))
                {
                    EndPress();
                    if (parentItem != null)
                    {
                        // After ending its own press, the item passes the new press on to its
                        // parent and stops.
                        parentItem.GetDespatchPressEventTarget(pressedItem);
                        return;
                    }
                }
            }
            else if (parentItem != null)
            {
                parentItem.DespatchPressEventToParent(pressedItem);
            }
        }
    }

    /// <summary>
    /// Runs the press, release, click and cancel notifications in one fixed order, which is the
    /// order listeners see. PressMessage and ClickMessage go through SendMessageToTarget, so they
    /// are skipped without a MessageTarget or with an empty name.
    /// </summary>
    public void RaiseEvents()
    {
        if (Released3 != null) {
            Released3();
        }
        if (OnPressed != null) {
            OnPressed(this);
        }
        SendMessageToTarget(PressMessage);
        if (Pressed2 != null) {
            Pressed2();
        }
        if (OnPressItem != null) {
            OnPressItem(this);
        }
        NotifyMessage(ReleaseMessage);
        if (OnRelease != null) {
            OnRelease();
        }
        if (Pressed != null) {
            Pressed(this);
        }
        SendMessageToTarget(ClickMessage);
        if (Clicked2 != null) {
            Clicked2();
        }
        if (Released2 != null) {
            Released2(this);
        }
        SendCancelMessage(CancelMessage);
    }

    /// <summary>
    /// All three state methods store the state here and forward it to the parent, each through a
    /// different parent method; this one uses SetCurrentTouch.
    /// </summary>
    public void SetState(TouchData state)
    {
        CurrentState = state;
        if (parentItem != null) {
            parentItem.SetCurrentTouch(state);
        }
    }

    public void ApplyState(TouchData state)
    {
        CurrentState = state;
        if (parentItem != null) {
            // The parent's SetState stores the state and passes it on to its own parent through
            // SetCurrentTouch.
            parentItem.SetState(state);
        }
    }

    public void UpdateState(TouchData state)
    {
        CurrentState = state;
        if (parentItem != null) {
            parentItem.UpdateParentState(state);
        }
    }

    public void HoverOver(tk2dUIItem item)
    {
        // Hover-start events fire once per hover, until Release clears the flag.
        if (!isHovered) {
            if (Released4 != null) {
                Released4();
            }
            if (HoverStarted != null) {
                HoverStarted(this);
            }
            isHovered = true;
        }
        if (parentItem != null && parentItem.HoverEnabled) {
            // A null item is passed straight to the parent's HoverOver.
            if (item == null) {
                parentItem.HoverOver(item);
                return;
            }
            // The parent is only told about items outside its own subtree that are not the parent
            // itself.
            if (!parentItem.CheckIsUIItemChildOfMe(item) && item != parentItem) {
                parentItem.HoverOverFromChild(item);
            }
        }
    }

    /// <summary>
    /// Both forward the state with a null second argument.
    /// </summary>
    public bool PressOverload(TouchData state)
    {
        return HandleStateChange(state, null);
    }

    public bool BeginPress(TouchData state)
    {
        return PressWithSource(state, null);
    }


    /// <summary>
    /// Fires the hover-end callbacks only while a hover is active, and clears it. Returns true when
    /// the item under the release is this one or when a hover-enabled parent answers true; released
    /// over another item with no hover-enabled parent, it returns false.
    /// </summary>
    public bool Release(tk2dUIItem buttonUpItemTransform) {
        bool retVal = false;
        tk2dUIItem forwardedEvent = null;

        if (isHovered) {
            if (Clicked != null) {
                Clicked();
            }
            if (Released != null) {
                Released(this);
            }
            isHovered = false;
        }

        if (buttonUpItemTransform == this) {
            retVal = true;
        }

        // The parent takes part only when it has hover enabled; either a match here or a true
        // answer from the parent counts as handled.
        if (parentItem != null && parentItem.HoverEnabled) {
            forwardedEvent = parentItem;
        }

        // Send to parent if there's one
        if (forwardedEvent != null) {
            // HoverOutFromChild sits on the left of ||, so the parent is told even when this item
            // already matched.
            return forwardedEvent.HoverOutFromChild(buttonUpItemTransform) || retVal;
        }

        return retVal;
    }

    /// <summary>
    /// SetParentItem, AssignParentItem and SetParent all just overwrite parentItem; passing null
    /// detaches the item from its chain.
    /// </summary>
    public void SetParentItem(tk2dUIItem item)
    {
        parentItem = item;
    }

    public void AssignParentItem(tk2dUIItem item)
    {
        parentItem = item;
    }

    public void SetParent(tk2dUIItem item)
    {
        parentItem = item;
    }

    public void ResolveParentItem()
    {
        parentItem = GetParentUIItem();
    }

    /// <summary>
    /// The press-end callbacks run only when the item was pressed; the cancel callbacks and the
    /// parent's OnChildPressReleased run on every call.
    /// </summary>
    public void ReleasePress()
    {
        if (IsPressed)
        {
            // Cleared before any callback runs, so a handler that checks IsPressed sees false.
            IsPressed = false;
            if (Pressed2 != null)
            {
                Pressed2();
            }
            if (OnPressItem != null)
            {
                OnPressItem(this);
            }
            SendTargetMessage(ReleaseMessage);
            if (OnRelease != null)
            {
                OnRelease();
            }
            if (Pressed != null)
            {
                Pressed(this);
            }
            SendTargetMessageIfSet(ClickMessage);
        }
        if (Clicked2 != null)
        {
            Clicked2();
        }
        if (Released2 != null)
        {
            Released2(this);
        }
        SendTargetMessage(CancelMessage);
        if (parentItem != null)
        {
            parentItem.OnChildPressReleased();
        }
    }

    public void ClearSIUIItemDown()
    {
        parentItem = null;
    }

    private void ValidateHasUIItemColliders() {
        if (isChildOfAnotherUIItem) {
            HandleChildOfAnotherItem();
        }
    }

    private void FireMethod(string methodName) {
        if (MessageTarget != null && methodName.Length > 0) {
            // RequireReceiver makes Unity log an error when no method of this name exists on the
            // target.
            MessageTarget.SendMessage(methodName, this, SendMessageOptions.RequireReceiver);
        }
    }

    private void FireMethodUnity(string methodName) {
        if (MessageTarget != null && methodName.Length > 1) {
            MessageTarget.SendMessage(methodName, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Like FireMethod, but a target without the method is skipped without an error.
    /// </summary>
    private void SendMessageToTarget(string methodName) {
        if (MessageTarget != null && methodName.Length > 0) {
            MessageTarget.SendMessage(methodName, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    private tk2dUIItem FindParentUIItem()
    {
        // The search starts at the transform's parent, so this item never finds itself; null means
        // no enclosing item.
        Transform trans = this.transform.parent;

        while (trans != null)
        {
            tk2dUIItem uiItem = trans.GetComponent<tk2dUIItem>();
            if (uiItem != null)
            {
                return uiItem;
            }
            // Walks up until a tk2dUIItem is found or the root has been passed.
            trans = trans.parent;
        }

        return null;
    }
}
