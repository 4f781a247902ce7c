using System;
using UnityEngine;

public partial class tk2dUIItem : MonoBehaviour
{
    public string PressMessage = "";
    public string ReleaseMessage = "";
    public string ClickMessage = "";
    public string CancelMessage = "";

    public Transform[] HoverTransforms = new Transform[0];

    public Transform[] DisabledTransforms = new Transform[0];

    public event Action<tk2dUIItem> OnPressed;
    public event Action<tk2dUIItem> HoverStarted;

    public TouchData State { get { return CurrentState; } }

    private void Start()
    {
        if (tk2dUIManager.Instance == null)
        {
            Debug.LogError("Unable to find tk2dUIManager. Please create a tk2dUIManager in the scene before proceeding.");
        }

        // Awake runs before Start, so the parent is looked up again here only if Awake left it
        // unresolved.
        if (isChildOfAnotherUIItem && parentItem == null)
        {
            UpdateParent();
        }
    }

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
            RefreshParent();
        }
    }

    /// <summary>
    /// This overwrites any parent found in Awake or Start. Passing null detaches the item, so
    /// SetState and HandleStateChange stop forwarding to a parent.
    /// </summary>
    public void ManuallySetParent(tk2dUIItem newParent)
    {
        parentItem = newParent;
    }

    public void AssignParent(tk2dUIItem newParent)
    {
        parentItem = newParent;
    }

    public void SetState(TouchData state)
    {
        CurrentState = state;
        // The parent receives this child's state object, not a state of its own.
        if (parentItem != null)
        {
            parentItem.ApplyState(state);
        }
    }

    private void ValidateParent()
    {
        if (isChildOfAnotherUIItem)
        {
            ResolveParentItem();
        }
    }

    private void ValidateParentAgain()
    {
        if (isChildOfAnotherUIItem)
        {
            RefreshParent();
        }
    }

    private void CheckParent()
    {
        if (isChildOfAnotherUIItem)
        {
            LocateParent();
        }
    }

    /// <summary>
    /// Returns true when currentOver is this item or any ancestor reached through parents with
    /// HoverEnabled. The walk stops at the first parent that has hover disabled.
    /// </summary>
    public bool HoverOver(tk2dUIItem currentOver)
    {
        bool reportHover = false;
        tk2dUIItem eventReporter = null;

        // The callbacks fire only on the first hover, while isHovered is still false.
        if (!isHovered)
        {
            if (Clicked != null)
            {
                Clicked();
            }
            if (Released != null)
            {
                Released(this);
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
            // The parent call comes first in the ||, so it always runs. With reportHover on the
            // left, the parent chain would be skipped whenever this item is the one hovered.
            return eventReporter.HoverOver(currentOver) || reportHover;
        }
    }

    public bool HoverOverChain(tk2dUIItem currentOver)
    {
        bool reportHover = false;
        tk2dUIItem eventReporter = null;

        if (!isHovered)
        {
            if (Clicked != null)
            {
                Clicked();
            }
            if (Released != null)
            {
                Released(this);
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
            // Same order as in HoverOver, but the parent continues through HoverOverParentChain.
            return eventReporter.HoverOverParentChain(currentOver) || reportHover;
        }
    }

    /// <summary>
    /// Returns false and changes nothing while pressed. Otherwise it stores the state and returns
    /// true.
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
            // Press callbacks fire only when ForceActive is set or no item is passed, and the
            // component is enabled.
            if (ForceActive || item == null)
            {
                if (enabled)
                {
                    IsPressed = false;
                    if (Released3 != null)
                    {
                        Released3();
                    }
                    if (OnPressed != null)
                    {
                        OnPressed(this);
                    }
                    NotifyMessage(PressMessage);
                }
            }
            if (parentItem != null)
            {
                // This item is passed as the item, so it is never null for the parent.
                parentItem.PropagateStateChange(state, this);
            }
        }

        return true;
    }

    /// <summary>
    /// Each stage fires its callbacks before its message, in the order press, release, click,
    /// cancel.
    /// </summary>
    public void RunClickSequence()
    {
        if (Released3 != null) {
            Released3();
        }
        if (OnPressed != null) {
            OnPressed(this);
        }
        ForwardMessage(PressMessage);
        if (Pressed2 != null) {
            Pressed2();
        }
        if (OnPressItem != null) {
            OnPressItem(this);
        }
        RelayMessage(ReleaseMessage);
        if (OnRelease != null) {
            OnRelease();
        }
        if (Pressed != null) {
            Pressed(this);
        }
        DeliverMessage(ClickMessage);
        if (Clicked2 != null) {
            Clicked2();
        }
        if (Released2 != null) {
            Released2(this);
        }
        PostTargetMessage(CancelMessage);
    }

    public void SimulateClick()
    {
        if (Released3 != null) {
            Released3();
        }
        if (OnPressed != null) {
            OnPressed(this);
        }
        SendTargetMessage(PressMessage);
        if (Pressed2 != null) {
            Pressed2();
        }
        if (OnPressItem != null) {
            OnPressItem(this);
        }
        SendTargetMessage(ReleaseMessage);
        if (OnRelease != null) {
            OnRelease();
        }
        if (Pressed != null) {
            Pressed(this);
        }
        SendTargetMessage(ClickMessage);
        if (Clicked2 != null) {
            Clicked2();
        }
        if (Released2 != null) {
            Released2(this);
        }
        SendTargetMessage(CancelMessage);
    }
}
