/*
 * A pointer-driven UI item that tracks its own pressed and hovered flags, raises C# events for
 * press, release, click and hover, and can also send named messages to a MessageTarget GameObject.
 * Items can be chained: when isChildOfAnotherUIItem is set, Awake and Start store the nearest
 * ancestor tk2dUIItem as parentItem. Press, Release, UpdateTouch and some hover calls then climb
 * that chain. The parent only becomes pressed itself when it has ForceActive set.
 * CurrentOverUIItem and HoverOut compare the item under the pointer against this subtree to decide
 * how far up an exit or hover-out spreads.
 */
using System;
using UnityEngine;

public partial class tk2dUIItem : MonoBehaviour
{
    /// <summary>
    /// Method names sent to MessageTarget through SendToMessageTarget, which skips names shorter
    /// than two characters, so the empty defaults send nothing.
    /// </summary>
    public string PressMessage = "";
    public string ReleaseMessage = "";
    public string ClickMessage = "";
    public string CancelMessage = "";

    public Transform[] HoverTransforms = new Transform[0];

    public Transform[] DisabledTransforms = new Transform[0];

    public event Action<tk2dUIItem> OnDownItem;
    public event Action<tk2dUIItem> OnHoverOutItem;

    /// <summary>
    /// Returns the same CurrentState as Touch; it is written by Press, HandleStateChange, SetState
    /// and UpdateTouch.
    /// </summary>
    public TouchData State { get { return CurrentState; } }

    /// <summary>
    /// Retries the parent lookup only if Awake left parentItem null, so a parent assigned between
    /// Awake and Start is kept.
    /// </summary>
    private void Start()
    {
        if (tk2dUIManager.Instance == null)
        {
            Debug.LogError("Unable to find tk2dUIManager. Please create a tk2dUIManager in the scene before proceeding.");
        }

        if (isChildOfAnotherUIItem && parentItem == null)
        {
            UpdateParent();
        }
    }

    /// <summary>
    /// Resolves the parent in Awake, so a flagged child has its chain before its own Start runs.
    /// </summary>
    private void Awake()
    {
        if (isChildOfAnotherUIItem)
        {
            UpdateParent();
        }
    }

    private void ValidateManager()
    {
        if (tk2dUIManager.Instance == null)
        {
            Debug.LogError("create");
        }
        if (isChildOfAnotherUIItem && parentItem == null)
        {
            UpdateParent();
        }
    }

    /// <summary>
    /// Sets the link without checking the hierarchy; a later UpdateParent, such as Awake for a
    /// flagged item, replaces it with the transform ancestor.
    /// </summary>
    public void ManuallySetParent(tk2dUIItem newParent)
    {
        parentItem = newParent;
    }

    public void AssignParent(tk2dUIItem newParent)
    {
        parentItem = newParent;
    }

    /// <summary>
    /// Stores the state here and then pushes it up the whole chain, because UpdateTouch recurses
    /// into every ancestor.
    /// </summary>
    public void SetState(TouchData state)
    {
        CurrentState = state;
        if (parentItem != null)
        {
            parentItem.UpdateTouch(state);
        }
    }

    private void ValidateParent()
    {
        if (isChildOfAnotherUIItem)
        {
            UpdateParent();
        }
    }

    private void ValidateParentAgain()
    {
        if (isChildOfAnotherUIItem)
        {
            UpdateParent();
        }
    }

    private void CheckParent()
    {
        if (isChildOfAnotherUIItem)
        {
            UpdateParent();
        }
    }

    /// <summary>
    /// Fires the hover-over events only on the first call of a hover (isHovered guard), then
    /// recurses into the parent while it has HoverEnabled. It returns true if currentOver is this
    /// item or any item on that hover-enabled chain. Example: child C under hover-enabled parent P
    /// with currentOver = P gives false from C but true from P, so C returns true.
    /// </summary>
    public bool HoverOver(tk2dUIItem currentOver)
    {
        bool reportHover = false;
        tk2dUIItem eventReporter = null;

        if (!isHovered)
        {
            if (OnHoverOver != null)
            {
                OnHoverOver();
            }
            if (OnHoverOverItem != null)
            {
                OnHoverOverItem(this);
            }
            isHovered = true;
        }

        if (currentOver == this) {
            reportHover = true;
        }

        // if there is a parent, and it's active, let it handle the OnHoverOver processing
        if (parentItem != null && parentItem.HoverEnabled) {
            eventReporter = parentItem;
        }

        if (eventReporter == null) {
            return reportHover;
        }
        else {
            return eventReporter.HoverOver(currentOver) || reportHover;
        }
    }

    /// <summary>
    /// Handles this item like HoverOver, but hands the rest of the chain to the parent's HoverOver.
    /// </summary>
    public bool HoverOverChain(tk2dUIItem currentOver)
    {
        bool reportHover = false;
        tk2dUIItem eventReporter = null;

        if (!isHovered)
        {
            if (OnHoverOver != null)
            {
                OnHoverOver();
            }
            if (OnHoverOverItem != null)
            {
                OnHoverOverItem(this);
            }
            isHovered = true;
        }

        if (currentOver == this) {
            reportHover = true;
        }

        if (parentItem != null && parentItem.HoverEnabled) {
            eventReporter = parentItem;
        }

        if (eventReporter == null) {
            return reportHover;
        }
        else {
            return eventReporter.HoverOver(currentOver) || reportHover;
        }
    }

    /// <summary>
    /// Runs the same steps as Press(TouchData, tk2dUIItem): it returns false while already pressed,
    /// and otherwise returns true even when disabled.
    /// </summary>
    public bool HandleStateChange(TouchData state, tk2dUIItem item)
    {
        if (IsPressed)
        {
            return false;
        }

        if (!IsPressed)
        {
            CurrentState = state;
            if (ForceActive || item == null)
            {
                if (enabled)
                {
                    IsPressed = true;
                    if (OnDown != null)
                    {
                        OnDown();
                    }
                    if (OnDownItem != null)
                    {
                        OnDownItem(this);
                    }
                    SendToMessageTarget(PressMessage);
                }
            }
            if (parentItem != null)
            {
                parentItem.Press(state, this);
            }
        }

        return true;
    }

    /// <summary>
    /// Fires every notification of a full press in order: down, up, click, then release with
    /// CancelMessage. It does not change IsPressed and does not reach the parent.
    /// </summary>
    public void RunClickSequence()
    {
        if (OnDown != null) {
            OnDown();
        }
        if (OnDownItem != null) {
            OnDownItem(this);
        }
        SendToMessageTarget(PressMessage);
        if (OnUp != null) {
            OnUp();
        }
        if (OnUpItem != null) {
            OnUpItem(this);
        }
        SendToMessageTarget(ReleaseMessage);
        if (OnClick != null) {
            OnClick();
        }
        if (OnClickItem != null) {
            OnClickItem(this);
        }
        SendToMessageTarget(ClickMessage);
        if (OnRelease != null) {
            OnRelease();
        }
        if (OnReleaseItem != null) {
            OnReleaseItem(this);
        }
        SendToMessageTarget(CancelMessage);
    }

    public void SimulateClick()
    {
        if (OnDown != null) {
            OnDown();
        }
        if (OnDownItem != null) {
            OnDownItem(this);
        }
        SendToMessageTarget(PressMessage);
        if (OnUp != null) {
            OnUp();
        }
        if (OnUpItem != null) {
            OnUpItem(this);
        }
        SendToMessageTarget(ReleaseMessage);
        if (OnClick != null) {
            OnClick();
        }
        if (OnClickItem != null) {
            OnClickItem(this);
        }
        SendToMessageTarget(ClickMessage);
        if (OnRelease != null) {
            OnRelease();
        }
        if (OnReleaseItem != null) {
            OnReleaseItem(this);
        }
        SendToMessageTarget(CancelMessage);
    }

    public GameObject MessageTarget = null;

    /// <summary>
    /// Serialized switch that gates every automatic parent lookup; without it parentItem is set
    /// only through ManuallySetParent or AssignParent.
    /// </summary>
    [SerializeField]
    private bool isChildOfAnotherUIItem = false;

    /// <summary>
    /// Lets this item become pressed even when the press was forwarded from a child item.
    /// </summary>
    public bool ForceActive = false;

    /// <summary>
    /// Read by child items on their parent: hover-over and hover-out travel only into parents that
    /// have this set.
    /// </summary>
    public bool HoverEnabled = false;

    private bool IsPressed = false;

    private bool isHovered = false;

    private TouchData CurrentState;

    private tk2dUIItem parentItem;

    public event Action OnUp;

    public event Action OnDown;

    public event Action OnHoverOver;

    public TouchData Touch
    {
        get { return CurrentState; }
    }

    /// <summary>
    /// With RequireReceiver, Unity logs an error when no component on the target has a method with
    /// that name.
    /// </summary>
    private void SendToMessageTarget(string methodName)
    {
        if (MessageTarget != null && methodName.Length > 1)
        {
            MessageTarget.SendMessage(methodName, this, SendMessageOptions.RequireReceiver);
        }
    }

    public bool Press(TouchData touch)
    {
        return Press(touch, null);
    }

    /// <summary>
    /// Starts at the transform's parent, so this object's own component is skipped. It returns the
    /// nearest ancestor that has a tk2dUIItem, or null when none is found up to the root.
    /// </summary>
    private tk2dUIItem GetParentItem() {
        Transform parent = transform.parent;
        while (parent != null) {
            tk2dUIItem item = parent.GetComponent<tk2dUIItem>();
            if (item != null) {
                return item;
            }
            parent = parent.parent;
        }
        return null;
    }

    // Handles the button up/down state change
    // Returns true on action
    public bool Press(TouchData stateToChangeTo, tk2dUIItem pressedUIItem)
    {
        // A second press while already pressed is refused, and nothing is forwarded to the parent.
        if (IsPressed)
            return false;
        
        if (!IsPressed)
        {
            CurrentState = stateToChangeTo;

            // A null pressedUIItem marks a direct press. When a child forwards the press, this
            // item records the state but stays unpressed unless ForceActive is set. Example:
            // pressing child C presses C, then P.Press(state, C) leaves P unpressed and forwards
            // the press to P's parent.
            if (ForceActive || (pressedUIItem == null))
            {
                // A disabled component still stores the state, forwards to its parent and returns
                // true.
                if (base.enabled)
                {
                    IsPressed = true;
                    if (OnDown != null) {
                        OnDown();
                    }
                    if (OnDownItem != null) {
                        OnDownItem(this);
                    }
                    SendToMessageTarget(PressMessage);
                }
            }

            if (parentItem != null) {
                parentItem.Press(CurrentState, this);
            }
        }

        return true;
    }

    public event Action OnClick;

    /// <summary>
    /// Ends a press without a click: it fires only the up notifications. Nothing is forwarded to
    /// the parent and OnRelease does not fire.
    /// </summary>
    public void Exit()
    {
        if (IsPressed)
        {
            IsPressed = false;
            if (OnUp != null)
            {
                OnUp();
            }
            if (OnUpItem != null)
            {
                OnUpItem(this);
            }
            SendToMessageTarget(ReleaseMessage);
		}
    }

    public event Action<tk2dUIItem> OnUpItem;

    /// <summary>
    /// Click notifications fire only if the item was pressed. OnRelease, OnReleaseItem, the cancel
    /// message and the hand-off to the parent run on every call, even when nothing was pressed.
    /// </summary>
    public void Release()
    {
        if (IsPressed)
        {
            IsPressed = false;
            if (OnUp != null)
            {
                OnUp();
            }
            if (OnUpItem != null)
            {
                OnUpItem(this);
            }
            SendToMessageTarget(ReleaseMessage);
            if (OnClick != null)
            {
                OnClick();
            }
            if (OnClickItem != null)
            {
                OnClickItem(this);
            }
			SendToMessageTarget(ClickMessage);
        }
        if (OnRelease != null)
        {
            OnRelease();
        }
        if (OnReleaseItem != null)
        {
            OnReleaseItem(this);
        }
		SendToMessageTarget(CancelMessage);
        // The parent's Release runs even when that parent was never pressed, so each ancestor
        // fires its OnRelease and CancelMessage too.
        if (parentItem != null)
        {
            parentItem.Release();
        }
    }

    /// <summary>
    /// Clears this item's hover and then decides whether the parent has also lost the pointer. A
    /// null overItem means the pointer is over no item, so the parent is hovered out. Otherwise the
    /// parent stays hovered when overItem is the parent itself or one of its descendants.
    /// </summary>
    public void HoverOut(tk2dUIItem overItem)
    {
        if (isHovered)
        {
            if (OnHoverOut != null)
            {
                OnHoverOut();
            }
            if (OnHoverOutItem != null)
            {
                OnHoverOutItem(this);
            }
            isHovered = false;
        }
        if (parentItem != null && parentItem.HoverEnabled)
        {
            if (overItem == null)
            {
                parentItem.HoverOut(overItem);
                return;
            }
            if (!parentItem.CheckIsUIItemChildOfMe(overItem) && overItem != parentItem)
            {
                parentItem.HoverOut(overItem);
            }
        }
    }

	public event System.Action OnHoverOut;

	/// <summary>
	/// Current the is over ui item.
	/// !!! Only for internal use
	/// </summary>
	public void CurrentOverUIItem(tk2dUIItem overItem)
	{
		// Moving onto this same item changes nothing.
		if (overItem != this) {
			if (IsPressed) {
				// Moving onto one of this item's descendants keeps the press and stops the walk up
				// the chain.
				if (!CheckIsUIItemChildOfMe(overItem)) {
					Exit();
					if (parentItem != null) {
						//Alert my parent that IAM off
						parentItem.CurrentOverUIItem(overItem);
					}
				}
			} else {
				// An unpressed item has nothing to exit, but its ancestors may still be pressed,
				// so the check moves up.
				if (parentItem != null) {
					//Alert my parent that IAM off
					parentItem.CurrentOverUIItem(overItem);
				}
			}
		}
	}

	/// <summary>
	/// Update the parent.
	/// </summary>
	public void UpdateParent()
	{
		parentItem = GetParentItem();
	}

	public event System.Action<tk2dUIItem> OnReleaseItem;

    /// <summary>
    /// Overwrites the state on this item and each ancestor, whether or not they are pressed.
    /// </summary>
    public void UpdateTouch(TouchData touch) {
        this.CurrentState = touch;
        if (parentItem != null) {
            parentItem.UpdateTouch(touch);
        }
    }

	/// <summary>
	/// Follows parentItem links, not transforms, starting from the item's parent. So a null item,
	/// or this item itself, gives false; only a strict descendant on the chain gives true.
	/// </summary>
	public bool CheckIsUIItemChildOfMe( tk2dUIItem item ) 
	{
		tk2dUIItem current = null;
		bool isChild = false;
		if (item != null) {
			current = item.parentItem;
		}
        while (current != null) {
            if (current == this)
            {
                isChild = true;
                break;
            }
            current = current.parentItem;
        }
        return isChild;
    }

    public event Action OnRelease;

    public event Action<tk2dUIItem> OnClickItem;

    public event Action<tk2dUIItem> OnHoverOverItem;
}
