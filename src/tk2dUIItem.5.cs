/*
 * Fires a UI item's callbacks and named messages in a fixed order, walks hover notifications up a
 * chain of parent items, and keeps the parentItem link that the hover and lost-parent checks read.
 * The simulated clicks invoke the delegate fields in four groups, and each group ends by sending
 * one message name to a target. The hover methods pass the same item up to the parent and combine
 * the answers, so a match at any level makes the result true. The Add and Remove methods subscribe
 * and unsubscribe handlers on those delegate fields.
 */
using System;
using UnityEngine;

public partial class tk2dUIItem : MonoBehaviour
{
    /// <summary>
    /// Runs four steps in a fixed order: Released3 and OnPressed, then PressMessage; Pressed2 and
    /// OnPressItem, then ReleaseMessage; OnRelease and Pressed, then ClickMessage; Clicked2 and
    /// Released2, then CancelMessage. A delegate with no subscribers is null and is skipped, but
    /// its message is still sent.
    /// </summary>
    public void SimulateClick()
    {
        if (Released3 != null)
        {
            Released3();
        }
        if (OnPressed != null)
            OnPressed(this);
        SendMessageToTarget(PressMessage);

        if (Pressed2 != null)
        {
            Pressed2();
        }
        if (OnPressItem != null)
            OnPressItem(this);
        SendMessageToTarget2(ReleaseMessage);

        if (OnRelease != null)
        {
            OnRelease();
        }
        if (Pressed != null)
            Pressed(this);
        SendMessageToTarget3(ClickMessage);

        if (Clicked2 != null)
        {
            Clicked2();
        }
        if (Released2 != null)
            Released2(this);
        SendMessageToTarget4(CancelMessage);
    }

    // 鼠标组件悬浮
    public bool HoverOver2(tk2dUIItem item)
    {
        // Clicked and Released fire only while isHovered is false, and isHovered is then set to
        // true. Repeated calls do not fire them again until something clears the flag.
        bool in_return = false;
        tk2dUIItem current_control = null;

        if (!isHovered)
        {
            if (Clicked != null)
            {
                Clicked();
            }

            if (Released != null)
                Released(this);

            isHovered = true;
        }

        if (item == this)
        {
            in_return = true;
        }

        // The call is passed upward only when there is a parent and that parent has HoverEnabled.
        // Otherwise only this level's answer is returned.
        if (parentItem != null && parentItem.HoverEnabled)
        {
            current_control = parentItem;
        }

        if (current_control == null)
        {
            return in_return;
        }

        // The non-short-circuit | always runs the parent's HoverOver. For example, if item is this
        // item and the parent returns false, the result is still true.
        return current_control.HoverOver(item) | in_return;
    }


    /// <summary>
    /// 搜索组件里的父组件信息
    /// </summary>
    private tk2dUIItem FindParentItem() {
        // The search starts at transform.parent, so this object's own component is never returned.
        // It gives back the nearest ancestor that has a tk2dUIItem, or null once it passes the
        // root.
        Transform trans = transform.parent;
        while (trans != null) {
            tk2dUIItem item = trans.GetComponent<tk2dUIItem>();
            if (item != null) {
                return item;
            }
            trans = trans.parent;
        }
        return null;
    }


    public void AddPressed2Handler(Action SetLayoutItemValue)
    {
        Pressed2 += SetLayoutItemValue;
    }

    /// <summary>
    /// Unsubscribes the handler from OnPressItem, not from Pressed.
    /// </summary>
    public void RemovePressedHandler2(Action<tk2dUIItem> SetLayoutItemValue)
    {
        OnPressItem -= SetLayoutItemValue;
    }

    /// <summary>
    /// Returns CurrentState exactly as stored; it is not recomputed here.
    /// </summary>
    public TouchData State()
    {
        return CurrentState;
    }

    public void AddReleased4Handler(Action SetLayoutItemValue)
    {
        Released4 += SetLayoutItemValue;
    }

    private void UpdateParent2() {
        // UpdateParent is called only for items flagged as children through
        // InternalSetIsChildOfAnotherUIItem.
        if (isChildOfAnotherUIItem)
            UpdateParent();
    }

    /// <summary>
    /// 清楚父对象相关信息
    /// </summary>
    public void ClearParent() {
        parentItem = null;
    }

    /// <summary>
    /// Both this method and AddPressedHandler2 add to Pressed. A handler added through both runs
    /// twice each time Pressed fires.
    /// </summary>
    public void AddPressedHandler(Action<tk2dUIItem> SetLayoutItemValue)
    {
        Pressed += SetLayoutItemValue;
    }

    public void AddOnPressedHandler(Action<tk2dUIItem> SetLayoutItemValue)
    {
        OnPressed += SetLayoutItemValue;
    }

    public void AddPressedHandler2(Action<tk2dUIItem> SetLayoutItemValue)
    {
        Pressed += SetLayoutItemValue;
    }

    /// <summary>
    /// 设置父对象信息
    /// </summary>
    private void HandleLostParent() {
        // The error is only logged; the parent check below still runs.
        if (tk2dUIManager.GetAddableItemCount__NoCreate() == null)
        {
            Debug.LogError("超出边界");
        }
        
        // 再次检查以确保父ui存在
        if (isChildOfAnotherUIItem && parentItem == null) {
            SearchForParentUI();
        }
    }

    public void AddReleasedHandler(Action<tk2dUIItem> SetLayoutItemValue)
    {
        Released += SetLayoutItemValue;
    }

    /// <summary>
    /// Works like HoverOver2, but passes the call to the parent's HoverOver2. That parent then
    /// calls HoverOver on its own parent, so each level of the chain uses a different method.
    /// </summary>
    public bool HoverOver3(tk2dUIItem item)
    {
        bool in_return = false;
        tk2dUIItem current_control = null;

        if (!isHovered)
        {
            if (Clicked != null)
            {
                Clicked();
            }

            if (Released != null)
                Released(this);

            isHovered = true;
        }

        if (item == this)
        {
            in_return = true;
        }

        if (parentItem != null && parentItem.HoverEnabled)
        {
            current_control = parentItem;
        }

        if (current_control == null)
        {
            return in_return;
        }

        return current_control.HoverOver2(item) | in_return;
    }

    public void RefreshParent() {
        // Overwrites any link set earlier through SetParent with the result of LocateParentItem.
        parentItem = LocateParentItem();
    }

    public void RemoveOnReleaseHandler(Action SetLayoutItemValue)
    {
        OnRelease -= SetLayoutItemValue;
    }

    public void AddClickedHandler(Action SetLayoutItemValue)
    {
        Clicked += SetLayoutItemValue;
    }

    public tk2dUIItem GetParentItem()
    {
        return parentItem;
    }

    public void AddOnPressedHandler2(Action<tk2dUIItem> SetLayoutItemValue)
    {
        OnPressed += SetLayoutItemValue;
    }

    public void RemoveOnReleaseHandler2(Action SetLayoutItemValue)
    {
        OnRelease -= SetLayoutItemValue;
    }

    /// <summary>
    /// 设置父对象
    /// </summary>
    /// <param name="parent">父对象</param>
    public void SetParent(tk2dUIItem parent) {
        parentItem = parent;
    }

    private void NotifyMessage(string ActionMessageName)
    {
        // Nothing is sent when there is no target or the name is empty. The name must not be null,
        // because its Length is read first. DontRequireReceiver means no error is raised if no
        // method on the target matches the name.
        if (MessageTarget != null && ActionMessageName.Length > 0)
        {
            MessageTarget.SendMessage(ActionMessageName, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void UpdateStateEvents()
    {
        // Does nothing unless IsPressed is already true. When it is, it fires Pressed2 and
        // OnPressItem and then sends ReleaseMessage.
        if (IsPressed)
        {
            IsPressed = true;
            if (Pressed2 != null)
            {
                Pressed2();
            }
            if (OnPressItem != null)
                OnPressItem(this);
            NotifyMessage(ReleaseMessage);
        }
    }

    /// <summary>
    /// Same flow as HandleLostParent, but it checks GetInstanceNoCreate instead.
    /// </summary>
    private void HandleLostParent2() {
        if (tk2dUIManager.GetInstanceNoCreate() == null)
        {
            Debug.LogError("{0}_{1}:{2}");
        }

        if (isChildOfAnotherUIItem && parentItem == null) {
            SearchForParentUI();
        }
    }

    public void AddReleasedHandler2(Action<tk2dUIItem> SetLayoutItemValue)
    {
        Released += SetLayoutItemValue;
    }

    private void NotifyMessage2(string ActionMessageName)
    {
        if (MessageTarget != null && ActionMessageName.Length > 0)
        {
            MessageTarget.SendMessage(ActionMessageName, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void AddClicked2Handler(Action SetLayoutItemValue)
    {
        Clicked2 += SetLayoutItemValue;
    }

    /// <summary>
    /// Fires the same delegates in the same order as SimulateClick. Only the send helper paired
    /// with each message differs.
    /// </summary>
    public void SimulateClick2()
    {
        if (Released3 != null)
        {
            Released3();
        }
        if (OnPressed != null)
            OnPressed(this);
        NotifyMessage2(PressMessage);

        if (Pressed2 != null)
        {
            Pressed2();
        }
        if (OnPressItem != null)
            OnPressItem(this);
        SendMessageToTarget4(ReleaseMessage);

        if (OnRelease != null)
        {
            OnRelease();
        }
        if (Pressed != null)
            Pressed(this);
        SendMessageToTarget(ClickMessage);

        if (Clicked2 != null)
        {
            Clicked2();
        }
        if (Released2 != null)
            Released2(this);
        SendMessageToTarget2(CancelMessage);
    }

    public void RemoveReleased4Handler(Action SetLayoutItemValue)
    {
        Released4 -= SetLayoutItemValue;
    }

    public void SetParent2(tk2dUIItem parent) {
        parentItem = parent;
    }

    public void RemovePressedHandler(Action<tk2dUIItem> SetLayoutItemValue)
    {
        Pressed -= SetLayoutItemValue;
    }

    public void RemovePressedHandler3(Action<tk2dUIItem> SetLayoutItemValue)
    {
        Pressed -= SetLayoutItemValue;
    }

    public void UpdateParentItem() {
        parentItem = FindParentUIItem();
    }

    private void SendRequiredMessage(string ActionMessageName)
    {
        if (MessageTarget != null && ActionMessageName.Length > 0)
        {
            // RequireReceiver makes Unity log an error when no method on the target matches the
            // message name.
            MessageTarget.SendMessage(ActionMessageName, this, SendMessageOptions.RequireReceiver);
        }
    }

    /// <summary>
    /// 设置上一级ui组件
    /// </summary>
    /// <param name="isChildOfAnotherUIItem">是否是ui子对象</param>
    public void InternalSetIsChildOfAnotherUIItem(bool isChildOfAnotherUIItem) {
        // UpdateParent2, HandleLostParent and HandleLostParent2 read this flag to decide whether
        // to look for a parent.
        this.isChildOfAnotherUIItem = isChildOfAnotherUIItem;
    }
    
    /// <summary>
    /// 获取这个组件的父类是不是一个ui组件
    /// </summary>
    public bool IsChildOfAnotherUIItem() {
        return isChildOfAnotherUIItem;
    }
}
