#pragma warning disable 1591

using System;
using UnityEngine;

/// <summary>
/// Scrollbar class. Place on empty game object along with its artifacts: 1 tk2dUIItem for the whole scroll area, 1 tk2dUIItem for the scroll bar, 1 tk2dUIItem for the up button and another tk2dUIItem for the down button.
/// Buttons and progress bar are optional.
/// </summary>
[AddComponentMenu("2D Toolkit/UI/tk2dUIScrollbar")]
[ExecuteInEditMode]
public class tk2dUIScrollbar : MonoBehaviour
{
    /// <summary>
    /// Whole scroll area. Pressing it jumps the bar to the touch position, hovering it enables the scroll wheel.
    /// </summary>
    public tk2dUIItem ScrollUpItemHolder;

    /// <summary>
    /// Length of the slide area.
    /// </summary>
    public float barLength;

    /// <summary>
    /// Scroll bar that is dragged around to set the value.
    /// </summary>
    public tk2dUIItem barButton;

    /// <summary>
    /// Transform of the bar which is moved along the slide area.
    /// </summary>
    public Transform barTransform;

    /// <summary>
    /// Length of the bar button.
    /// </summary>
    public float barButtonLength;

    /// <summary>
    /// Scroll up button.
    /// </summary>
    public tk2dUIItem barHoverItem;

    private tk2dUIHoverItem increment_hoverItem;

    /// <summary>
    /// Scroll down button.
    /// </summary>
    public tk2dUIItem scrollDownButton;

    private tk2dUIHoverItem decrement_hoverItem;

    /// <summary>
    /// Optional progress bar that follows the value of the scroll bar.
    /// </summary>
    public tk2dUIProgressBar ScrollbarProgressBar;

    [HideInInspector]
    [SerializeField]
    private tk2dUILayout barLayoutItem;

    private bool isBarDragging;
    private bool isTrackingAxis;
    private float scrollBarValue;
    private int incrementScroll;
    private float increment_progress;
    private float incrementScrollSpeed;

    /// <summary>
    /// With the default step of 1, ten wheel or button steps cover the full range.
    /// </summary>
    private const float scrollWheelPercent = 0.1f;
    private const float initialRepeatDelay = 0.55f;
    private const float repeatingDelay = 0.45f;

    /// <summary>
    /// Amount of a single step of the scroll buttons and the scroll wheel.
    /// </summary>
    public float scrollBarScrollStepPercentage = 1f;

    /// <summary>
    /// Allows the scroll wheel to move the bar while hovering the scroll area.
    /// </summary>
    public bool isEnabledFlag = true;

    /// <summary>
    /// Axis of which the slide bar travels
    /// </summary>
    public enum ScrollAxis
    {
        XAxis = 0,
        YAxis = 1,
    }

    public ScrollAxis scrollAxis = ScrollAxis.YAxis;

    private Vector3 lastBarTouchPosition = Vector3.zero;

    /// <summary>
    /// Message sent to messageTarget when the value changes.
    /// </summary>
    public string ScrollMessageName = "";

    /// <summary>
    /// Function registered with this will be triggered when the bar button moves along the slide area.
    /// </summary>
    public event Action<tk2dUIScrollbar> OnScrollChanged;

    /// <summary>
    /// Target of the message sent when the value changes.
    /// </summary>
    public GameObject messageTarget
    {
        get
        {
            if (ScrollUpItemHolder != null)
            {
                return ScrollUpItemHolder.MessageTarget;
            }
            return null;
        }
        set
        {
            // Writes only on change. Without ScrollUpItemHolder the target can be neither read nor
            // set.
            if (ScrollUpItemHolder != null && ScrollUpItemHolder.MessageTarget != value)
            {
                ScrollUpItemHolder.MessageTarget = value;
            }
        }
    }

    /// <summary>
    /// Value of the scroll bar. amount of bar button that reached the bottom of the slide area in percentage.
    /// </summary>
    public float ScrollPercent
    {
        get
        {
            return scrollBarValue;
        }
        set
        {
            scrollBarValue = Mathf.Clamp(value, 0f, 1f);
            // Listeners run before the bar and progress bar move. RequireReceiver makes Unity log
            // an error if messageTarget has no matching method.
            if (OnScrollChanged != null)
            {
                OnScrollChanged(this);
            }
            SetBarLocalPosition();
            if (messageTarget != null && ScrollMessageName.Length > 0)
            {
                messageTarget.SendMessage(ScrollMessageName, this, SendMessageOptions.RequireReceiver);
            }
        }
    }

    /// <summary>
    /// Sets the value without firing events or sending messages.
    /// </summary>
    public void SetScrollPercentWithoutEvent(float percent)
    {
        // Moves the bar and progress bar like the setter but skips OnScrollChanged and
        // SendMessage.
        scrollBarValue = Mathf.Clamp(percent, 0f, 1f);
        SetBarLocalPosition();
    }

    /// <summary>
    /// Layout item that resizes the slide area.
    /// </summary>
    public tk2dUILayout BarLayoutItem
    {
        get
        {
            return barLayoutItem;
        }
        set
        {
            // The old layout is unsubscribed before the new one is subscribed, so a layout never
            // stays wired after being replaced.
            if (barLayoutItem != value)
            {
                if (barLayoutItem != null)
                {
                    barLayoutItem.Reshaped -= LayoutReshaped;
                }
                barLayoutItem = value;
                if (barLayoutItem != null)
                {
                    barLayoutItem.Reshaped += LayoutReshaped;
                }
            }
        }
    }

    /// <summary>
    /// awake initialization
    /// </summary>
    void Awake()
    {
        // The hover items stay null when the buttons are missing or have no tk2dUIHoverItem, and
        // every later use checks for that.
        if (barHoverItem != null)
        {
            increment_hoverItem = barHoverItem.GetComponent<tk2dUIHoverItem>();
        }
        if (scrollDownButton != null)
        {
            decrement_hoverItem = scrollDownButton.GetComponent<tk2dUIHoverItem>();
        }
    }

    void Start()
    {
        // Places the bar from the stored value once at start. The class also runs in edit mode.
        SetBarLocalPosition();
    }

    void OnEnable()
    {
        if (ScrollUpItemHolder != null)
        {
            ScrollUpItemHolder.OnDown += ScrollAreaDown;
            ScrollUpItemHolder.OnHoverOver += ScrollAreaHoverOver;
            ScrollUpItemHolder.OnHoverOut += ScrollAreaHoverOut;
        }
        if (barButton != null)
        {
            barButton.OnDown += SelectBarButton;
            barButton.OnRelease += DeselectBarButton;
        }
        if (barHoverItem != null)
        {
            barHoverItem.OnDown += IncrementScrollDown;
            barHoverItem.OnUp += IncrementScrollRelease;
        }
        if (scrollDownButton != null)
        {
            scrollDownButton.OnDown += DecrementScrollDown;
            scrollDownButton.OnUp += DecrementScrollRelease;
        }
        if (barLayoutItem != null)
        {
            barLayoutItem.Reshaped += LayoutReshaped;
        }
    }

    void OnDisable()
    {
        if (ScrollUpItemHolder != null)
        {
            ScrollUpItemHolder.OnDown -= ScrollAreaDown;
            ScrollUpItemHolder.OnHoverOver -= ScrollAreaHoverOver;
            ScrollUpItemHolder.OnHoverOut -= ScrollAreaHoverOut;
        }
        if (barButton != null)
        {
            barButton.OnDown -= SelectBarButton;
            barButton.OnRelease -= DeselectBarButton;
        }
        if (barHoverItem != null)
        {
            barHoverItem.OnDown -= IncrementScrollDown;
            barHoverItem.OnUp -= IncrementScrollRelease;
        }
        if (scrollDownButton != null)
        {
            scrollDownButton.OnDown -= DecrementScrollDown;
            scrollDownButton.OnUp -= DecrementScrollRelease;
        }
        // Each flag records a live subscription to the manager, so it is removed exactly once.
        // Instance is only touched here when CachedInstance already exists.
        if (isBarDragging)
        {
            if (tk2dUIManager.ExistingInstance != null)
            {
                tk2dUIManager.Instance.PostUpdate -= DragBarButton;
            }
            isBarDragging = false;
        }
        if (isTrackingAxis)
        {
            if (tk2dUIManager.ExistingInstance != null)
            {
                tk2dUIManager.Instance.Progressed -= AxisScroll;
            }
            isTrackingAxis = false;
        }
        if (incrementScroll != 0)
        {
            tk2dUIManager.Instance.PostUpdate -= AutoScroll;
            incrementScroll = 0;
        }
        if (barLayoutItem != null)
        {
            barLayoutItem.Reshaped -= LayoutReshaped;
        }
    }

    /// <summary>
    /// Scroll function
    /// </summary>
    public void ScrollDirection(int direction)
    {
        if (scrollAxis == ScrollAxis.XAxis)
        {
            // On X the sign flips, so ScrollUpFixed (-1) raises the value. One step is 0.1 *
            // scrollBarScrollStepPercentage, which is 0.1 with the default 1.
            ScrollPercent -= GetScrollStepPercent() * direction * scrollBarScrollStepPercentage;
            return;
        }
        ScrollPercent += GetScrollStepPercent() * direction * scrollBarScrollStepPercentage;
    }

    /// <summary>
    /// Wrapper function of Incremental scrolling
    /// </summary>
    public void ScrollUpFixed()
    {
        ScrollDirection(-1);
    }

    /// <summary>
    /// Wrapper function of Decremental scrolling
    /// </summary>
    public void ScrollDownFixed()
    {
        ScrollDirection(1);
    }

    private float GetScrollStepPercent()
    {
        return scrollWheelPercent;
    }

    private void LayoutReshaped(Vector3 dMin, Vector3 dMax)
    {
        // Grows barLength by the change along the scroll axis. With dMin.y 1
        // and dMax.y 3, it grows by 2. The bar is not repositioned until the next value change.
        barLength += scrollAxis == ScrollAxis.XAxis ? dMax.x - dMin.x : dMax.y - dMin.y;
    }

    /// <summary>
    /// Moves the bar according to the current value and updates the progress bar.
    /// </summary>
    private void SetBarLocalPosition()
    {
        if (barTransform != null)
        {
            // Travel is the slide length minus the bar's own length, so the bar never leaves the
            // area. With barLength 10, barButtonLength 2 and value 0.5, value is -4: Y moves the
            // bar down to y = -4, and X moves it right to x = 4.
            float value = -((barLength - barButtonLength) * ScrollPercent);
            Vector3 localPos = barTransform.localPosition;
            if (scrollAxis == ScrollAxis.XAxis)
            {
                localPos.x = -value;
            }
            else if (scrollAxis == ScrollAxis.YAxis)
            {
                localPos.y = value;
            }
            barTransform.localPosition = localPos;
        }
        if (ScrollbarProgressBar != null)
        {
            ScrollbarProgressBar.Value = ScrollPercent;
        }
    }

    /// <summary>
    /// Sets the value from a world position along the slide area.
    /// </summary>
    private void ScrollToWorldPosition(Vector3 worldPos)
    {
        // Works in the parent's space, because the local position set by SetBarLocalPosition is in
        // that space. barTransform must be set and have a parent.
        Vector3 localPos = barTransform.parent.InverseTransformPoint(worldPos);
        float position = 0f;
        if (scrollAxis == ScrollAxis.XAxis)
        {
            position = localPos.x;
        }
        else if (scrollAxis == ScrollAxis.YAxis)
        {
            position = -localPos.y;
        }
        // Inverse of SetBarLocalPosition, so a point at local offset (travel * p) maps back to p.
        // With travel 8, a touch at local y of -2 gives 2 / 8 = 0.25. Needs barLength greater than
        // barButtonLength. Points past either end are clamped by ScrollPercent.
        ScrollPercent = position / (barLength - barButtonLength);
    }

    private Vector3 GetTouchWorldPosition(tk2dUIItem item)
    {
        Camera cam = tk2dUIManager.Instance.GetUICameraForControl(gameObject);
        Vector2 touchPosition = item.Touch.position;
        // Uses the distance from the camera to the item as the depth, so the screen point lands on
        // the item's plane. z is then forced to the item's z.
        Vector3 worldPosition = cam.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, item.transform.position.z - cam.transform.position.z));
        worldPosition.z = item.transform.position.z;
        return worldPosition;
    }

    /// <summary>
    /// Jumps the bar to the pressed position of the scroll area.
    /// </summary>
    private void ScrollAreaDown()
    {
        ScrollToWorldPosition(GetTouchWorldPosition(ScrollUpItemHolder));
    }

    private void ScrollAreaHoverOver()
    {
        if (isEnabledFlag)
        {
            // The flag guards against subscribing AxisScroll twice when hover-over repeats.
            if (!isTrackingAxis)
            {
                tk2dUIManager.Instance.Progressed += AxisScroll;
            }
            isTrackingAxis = true;
        }
    }

    private void ScrollAreaHoverOut()
    {
        if (isTrackingAxis)
        {
            tk2dUIManager.Instance.Progressed -= AxisScroll;
        }
        isTrackingAxis = false;
    }

    /// <summary>
    /// Scroll wheel handler.
    /// </summary>
    private void AxisScroll(float axis)
    {
        // An axis of exactly 0 does nothing. Positive takes the same path as the up button.
        if (axis > 0f)
        {
            ScrollUpFixed();
            return;
        }
        if (axis < 0f)
        {
            ScrollDownFixed();
        }
    }

    /// <summary>
    /// Press function of the bar button.
    /// </summary>
    private void SelectBarButton()
    {
        // The flag prevents a second DragBarButton subscription when the bar is pressed again.
        if (!isBarDragging)
        {
            tk2dUIManager.Instance.PostUpdate += DragBarButton;
        }
        isBarDragging = true;
        Vector3 point = GetTouchWorldPosition(barButton);
        // Offset from the touch to the bar origin, added back on every drag frame so a grab away
        // from the centre does not make the bar jump. z is zeroed so only the in-plane offset is
        // kept.
        lastBarTouchPosition = barButton.transform.position - point;
        lastBarTouchPosition.z = 0f;
        if (increment_hoverItem != null)
        {
            // Both buttons' hover items stay marked as over while the bar is dragged.
            // DeselectBarButton clears them.
            increment_hoverItem.IsOver = true;
        }
        if (decrement_hoverItem != null)
        {
            decrement_hoverItem.IsOver = true;
        }
    }

    /// <summary>
    /// Release function of the bar button.
    /// </summary>
    private void DeselectBarButton()
    {
        if (isBarDragging)
        {
            tk2dUIManager.Instance.PostUpdate -= DragBarButton;
        }
        isBarDragging = false;
        if (increment_hoverItem != null)
        {
            increment_hoverItem.IsOver = false;
        }
        if (decrement_hoverItem != null)
        {
            decrement_hoverItem.IsOver = false;
        }
    }

    /// <summary>
    /// Drag function for the bar button.
    /// </summary>
    private void DragBarButton()
    {
        ScrollToWorldPosition(GetTouchWorldPosition(barButton) + lastBarTouchPosition);
    }

    /// <summary>
    /// Starts auto scroll of the up button.
    /// </summary>
    private void IncrementScrollDown()
    {
        increment_progress = Time.realtimeSinceStartup;
        incrementScrollSpeed = 0f;
        if (incrementScroll == 0)
        {
            tk2dUIManager.Instance.PostUpdate += AutoScroll;
        }
        // -1 scrolls up and 1 scrolls down. Nonzero also means AutoScroll is subscribed, so
        // pressing the other button while one is held only switches direction.
        incrementScroll = -1;
        ScrollUpFixed();
    }

    /// <summary>
    /// Stops auto scrolling of the up button.
    /// </summary>
    private void IncrementScrollRelease()
    {
        if (incrementScroll != 0)
        {
            tk2dUIManager.Instance.PostUpdate -= AutoScroll;
        }
        incrementScroll = 0;
    }

    /// <summary>
    /// Starts auto scroll of the down button.
    /// </summary>
    private void DecrementScrollDown()
    {
        increment_progress = Time.realtimeSinceStartup;
        incrementScrollSpeed = 0f;
        if (incrementScroll == 0)
        {
            tk2dUIManager.Instance.PostUpdate += AutoScroll;
        }
        incrementScroll = 1;
        ScrollDownFixed();
    }

    /// <summary>
    /// Stops auto scrolling of the down button.
    /// </summary>
    private void DecrementScrollRelease()
    {
        if (incrementScroll != 0)
        {
            tk2dUIManager.Instance.PostUpdate -= AutoScroll;
        }
        incrementScroll = 0;
    }

    /// <summary>
    /// Paced scrolling while a scroll button is held.
    /// </summary>
    private void AutoScroll()
    {
        if (incrementScroll != 0)
        {
            float delta = Time.realtimeSinceStartup - increment_progress;
            // incrementScrollSpeed is only tested for zero, which separates the first, longer
            // delay from the repeating one. Each press resets it.
            if (incrementScrollSpeed == 0f)
            {
                if (delta > initialRepeatDelay)
                {
                    incrementScrollSpeed++;
                    // The timer advances by the fixed delay rather than resetting to now, so frame
                    // jitter does not pile up. With a press at t=0, steps fire at the press, then
                    // once t passes 0.55, 1.0 and 1.45. At most one step runs per frame.
                    increment_progress += initialRepeatDelay;
                    ScrollDirection(incrementScroll);
                    return;
                }
            }
            else if (delta > repeatingDelay)
            {
                incrementScrollSpeed++;
                increment_progress += repeatingDelay;
                ScrollDirection(incrementScroll);
            }
        }
    }
}
