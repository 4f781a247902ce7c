/*
 * Scrolls a content object along one axis inside a visible area, driven by drags on a background
 * item, the wheel while hovered, a scrollbar, or direct assignment of ScrollPercent. A press
 * subscribes UpdateScroll to the UI manager's PostUpdate event. Each call moves a destination with
 * the pointer and, after release, coasts with decaying velocity or eases back inside the bounds,
 * unsubscribing once motion stops. ScrollPercent 0..1 maps onto local offsets 0..(contentLength -
 * visibleAreaLength) along the axis. Layout length changes rescale the percent so the content
 * keeps its offset.
 */
using UnityEngine;
using System;

/// <summary>
/// Scrollable area (built copy: the serialized fields of .2.cs, the consistent per-frame step
/// UpdateScroll of this piece; the other pieces repeat these members under other names).
/// </summary>
public partial class tk2dUIScrollableArea : MonoBehaviour
{
	public enum ScrollAxis { XAxis, YAxis }

	public ScrollAxis Axis = ScrollAxis.YAxis;
	/// <summary>
	/// Full content length along Axis; presses and the wheel do nothing unless it exceeds
	/// visibleAreaLength.
	/// </summary>
	[SerializeField] protected float contentLength = 1;
	[SerializeField] protected float visibleAreaLength = 1;
	/// <summary>Object moved by scrolling (its local position along the axis is the offset).</summary>
	public GameObject ContentObject;
	public tk2dUIScrollbar Scrollbar;
	/// <summary>Background item that receives the presses and drags.</summary>
	public tk2dUIItem TouchItem;
	public bool IsScrollEnabled = true;
	public bool ClampToBounds = true;
	public GameObject SendMessageTarget;
	public string SendMessageOnScrollMethodName = "";
	[SerializeField] protected tk2dUILayout backgroundLayoutItem = null;
	[SerializeField] protected tk2dUILayoutContainer contentLayoutContainer = null;

	public event Action<tk2dUIScrollableArea> ScrollAreaChanged;

	/// <summary>
	/// Pointer movement on either local axis, in this transform's space, that turns a press into a
	/// drag.
	/// </summary>
	private const float DragThreshold = 0.02f;
	/// <summary>
	/// Percent change per unit of wheel axis; for example, axis 1 at percent 0.5 gives 0.4.
	/// </summary>
	private const float WheelStep = 0.1f;
	protected bool IsPressed = false;          // background held
	protected bool isScrolling = false;  // drag or coast in progress
	private bool IsScrollEventSubscribed = false;
	private Vector3 pressPointerPosition = Vector3.zero;  // pointer at press (local)
	private Vector3 pressContentPosition = Vector3.zero;   // content at press
	/// <summary>
	/// Destination while scrolling; it is written to the transform only when the computed percent
	/// changes.
	/// </summary>
	protected Vector3 ContentPosition = Vector3.zero;   // content destination
	private Vector3 lastContentPosition = Vector3.zero; // previous destination
	/// <summary>
	/// Raw value; UpdateScroll can store values outside 0..1 while past an edge, and SetLengths
	/// sets it to -1.
	/// </summary>
	private float scrollPercent = 0;
	private float ScrollVelocity = 0;
	private float SmoothVelocity = 0;

	public float ContentLength {
		get { return contentLength; }
		// Passes old and new values so SetLengths can keep the current offset.
		set { SetLengths(contentLength, value, visibleAreaLength, visibleAreaLength); }
	}

	public float VisibleAreaLength {
		get { return visibleAreaLength; }
		set { SetLengths(contentLength, contentLength, visibleAreaLength, value); }
	}

	public float GetVisibleAreaLength() { return visibleAreaLength; }

	public float ScrollPercent {
		// Clamped because the raw field can leave 0..1 during overscroll.
		get { return Mathf.Clamp01(scrollPercent); }
		set {
			value = Mathf.Clamp01(value);
			// An equal value returns early: no event, no stop and no move.
			if (value != scrollPercent) {
				scrollPercent = value;
				if (ScrollAreaChanged != null) {
					ScrollAreaChanged(this);
				}
				OnScrollPercentChanged();
				// Assigning a percent cancels any drag or coast and unsubscribes UpdateScroll.
				StopScrolling();
				if (Scrollbar != null) {
					// Sent without event so the scrollbar does not call OnScrollbarScrolled back
					// into this setter.
					Scrollbar.SetScrollPercentWithoutEvent(scrollPercent);
				}
				ApplyScrollPercent();
			}
		}
	}

	/// <summary>Local position of the content object.</summary>
	protected Vector3 contentPosition {
		get { return ContentObject != null ? ContentObject.transform.localPosition : Vector3.zero; }
		set { if (ContentObject != null) { ContentObject.transform.localPosition = value; } }
	}

	void OnEnable() {
		if (Scrollbar != null) {
			Scrollbar.OnScrollChanged += OnScrollbarScrolled;
		}
		if (TouchItem != null) {
			TouchItem.OnDown += BeginDrag;     // down
			TouchItem.OnRelease += EndDrag;        // release
			TouchItem.OnHoverOver += HoverOver;       // hover over
			TouchItem.OnHoverOut += HoverOut;      // hover out
		}
		if (backgroundLayoutItem != null) {
			backgroundLayoutItem.Reshaped += OnLayoutBoundsChanged;
		}
		if (contentLayoutContainer != null) {
			contentLayoutContainer.OnChangeContent += SetContentLengthFromLayout;
		}
	}

	void OnDisable() {
		if (Scrollbar != null) {
			Scrollbar.OnScrollChanged -= OnScrollbarScrolled;
		}
		if (TouchItem != null) {
			TouchItem.OnDown -= BeginDrag;
			TouchItem.OnRelease -= EndDrag;
			TouchItem.OnHoverOver -= HoverOver;
			TouchItem.OnHoverOut -= HoverOut;
		}
		// Also drops the wheel and PostUpdate subscriptions held on the manager.
		HoverOut();
		StopScrolling();
		if (backgroundLayoutItem != null) {
			backgroundLayoutItem.Reshaped -= OnLayoutBoundsChanged;
		}
		if (contentLayoutContainer != null) {
			contentLayoutContainer.OnChangeContent -= SetContentLengthFromLayout;
		}
	}

	void Start() {
		UpdateScrollbarActiveState();
	}

	private void StopScrolling() {
		// The flags mark when UpdateScroll is subscribed, so the removal matches an earlier
		// addition; velocity is cleared either way.
		if (IsPressed || isScrolling) {
			if (tk2dUIManager.ExistingInstance != null) {
				tk2dUIManager.Instance.PostUpdate -= UpdateScroll;
			}
			IsPressed = false;
			isScrolling = false;
		}
		ScrollVelocity = 0;
	}

	private void BeginDrag() {
		if (IsScrollEnabled && contentLength > visibleAreaLength) {
			// Already subscribed while pressed or coasting, so it is not added twice; a press
			// during a coast re-anchors at the current position.
			if (!IsPressed && !isScrolling) {
				tk2dUIManager.Instance.PostUpdate += UpdateScroll;
			}
			// The press point is kept in this transform's local space so later pointer deltas are
			// comparable.
			pressPointerPosition = transform.InverseTransformPoint(GetItemWorldPosition(TouchItem));
			pressContentPosition = contentPosition;
			ContentPosition = pressContentPosition;
			lastContentPosition = pressContentPosition;
			IsPressed = true;
			ScrollVelocity = 0;
		}
	}

	private void EndDrag() {
		// Once a drag has started, UpdateScroll stays subscribed to coast after release; a press
		// that never passed the threshold unsubscribes here.
		if (IsPressed && !isScrolling && tk2dUIManager.ExistingInstance != null) {
			tk2dUIManager.Instance.PostUpdate -= UpdateScroll;
		}
		IsPressed = false;
	}

	/// <summary>Moves the content destination with the pointer once it has passed the threshold.</summary>
	protected void UpdateDrag() {
		Vector3 delta = transform.InverseTransformPoint(GetItemWorldPosition(TouchItem)) - pressPointerPosition;
		if (!isScrolling && (Mathf.Abs(delta.x) > DragThreshold || Mathf.Abs(delta.y) > DragThreshold)) {
			isScrolling = true;
			// A drag, not a press of the row under the pointer: the pressed child item is let go.
			tk2dUIManager.Instance.OverrideClearAllChildrenPresses(TouchItem);
		}
		if (isScrolling) {
			Vector3 dest = pressContentPosition;
			if (Axis == ScrollAxis.XAxis) {
				dest.x += delta.x;
			} else {
				dest.y += delta.y;
			}
			// Distance along the axis since the previous frame's destination.
			float moved = Axis == ScrollAxis.XAxis ? dest.x - lastContentPosition.x : dest.y - lastContentPosition.y;
			// Momentum applies velocity * dt * 20 per frame, so this keeps the last frame's motion.
			ScrollVelocity = FrameTimer.DeltaTime > 0 ? moved / FrameTimer.DeltaTime / 20f : 0;
			ContentPosition = dest;
			lastContentPosition = dest;
		}
	}

	private void HoverOver() {
		// The flag keeps the wheel handler subscribed at most once across repeated hover events.
		if (!IsScrollEventSubscribed) {
			tk2dUIManager.Instance.Progressed += OnWheel;
			IsScrollEventSubscribed = true;
		}
	}

	private void HoverOut() {
		if (IsScrollEventSubscribed) {
			if (tk2dUIManager.ExistingInstance != null) {
				tk2dUIManager.Instance.Progressed -= OnWheel;
			}
			IsScrollEventSubscribed = false;
		}
	}

	private void OnWheel(float axis) {
		if (IsScrollEnabled && axis != 0 && contentLength > visibleAreaLength) {
			// Positive axis values lower the percent.
			ScrollPercent = ScrollPercent - axis * WheelStep;
		}
	}

	private void OnScrollbarScrolled(tk2dUIScrollbar scrollbar) {
		ScrollPercent = scrollbar.ScrollPercent;
	}

	private void OnLayoutBoundsChanged(Vector3 dMin, Vector3 dMax) {
		// The background grew or shrank by the layout delta along the axis.
		float d = Axis == ScrollAxis.XAxis ? dMax.x - dMin.x : dMax.y - dMin.y;
		VisibleAreaLength = visibleAreaLength + d;
	}

	private void SetContentLengthFromLayout() {
		Vector2 size = contentLayoutContainer.GetInnerSize();
		ContentLength = Axis == ScrollAxis.XAxis ? size.x : size.y;
	}

	/// <summary>Keeps the content at the same offset when the lengths change.</summary>
	private void SetLengths(float oldContentLength, float newContentLength, float oldVisibleAreaLength, float newVisibleAreaLength) {
		float p;
		// Example: content 10, visible 4, percent 0.5 is offset 3; with new content 16 the new
		// percent is 3/12 = 0.25, the same offset. Content that fits gives 0.
		if (newContentLength - newVisibleAreaLength > Mathf.Epsilon) {
			p = (oldContentLength - oldVisibleAreaLength) * ScrollPercent / (newContentLength - newVisibleAreaLength);
		} else {
			p = 0;
		}
		contentLength = newContentLength;
		visibleAreaLength = newVisibleAreaLength;
		UpdateScrollbarActiveState();
		scrollPercent = -1; // force the setter to apply
		ScrollPercent = p;
	}

	private void ApplyScrollPercent() {
		Vector3 pos = contentPosition;
		// Max keeps the offset at 0 when the content fits.
		float offset = Mathf.Max(0, contentLength - visibleAreaLength) * scrollPercent;
		if (Axis == ScrollAxis.XAxis) {
			pos.x = offset;
		} else {
			pos.y = offset;
		}
		contentPosition = pos;
	}

	private Vector3 GetItemWorldPosition(tk2dUIItem uiItem) {
		Vector2 pos = uiItem.Touch.position;
		Camera cam = tk2dUIManager.Instance.GetUICameraForControl(gameObject);
		// Depth is the item's z distance from the camera, so the screen point lands at the item's
		// depth; z is then set exactly.
		Vector3 worldPos = cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y, uiItem.transform.position.z - cam.transform.position.z));
		worldPos.z = uiItem.transform.position.z;
		return worldPos;
	}

	private void OnScrollPercentChanged() {
		if (SendMessageTarget != null && SendMessageOnScrollMethodName.Length > 0) {
			// RequireReceiver makes Unity log an error if the target has no such method.
			SendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this, SendMessageOptions.RequireReceiver);
		}
	}

	/// <summary>
	/// Called each update while scrolling. Handles dragging, decreasing velocity and snap
	/// at the edges etc. 
	/// </summary>
	protected virtual void UpdateScroll()
	{
		if (IsPressed)
		{
			UpdateDrag();
		}
		
		if (isScrolling)
		{
			float fScrollPercent = scrollPercent;
			float contentPos = 0f;
			
			if (Axis == ScrollAxis.XAxis)
			{
				contentPos = ContentPosition.x;
			}
			else if (Axis == ScrollAxis.YAxis)
			{
				contentPos = ContentPosition.y;
			}
		
			float topScreenContentBoundary = 0f;
			float bottomScreenContentBoundary = contentLength - visibleAreaLength;

			// While held, a position past an edge is pulled back part way; for example, visible 4
			// and position -2 becomes -2 + 2/4/2 = -1.75.
			if (IsPressed) {
				if (contentPos < topScreenContentBoundary)
				{
					contentPos += -contentPos / visibleAreaLength / 2.0f;
					if (contentPos > topScreenContentBoundary)
					{
						contentPos = topScreenContentBoundary;
					}
				}
				else if (contentPos > bottomScreenContentBoundary)
				{
					contentPos -= (contentPos - bottomScreenContentBoundary) / visibleAreaLength / 2.0f;
					if (contentPos < bottomScreenContentBoundary)
					{
						contentPos = bottomScreenContentBoundary;
					}
				}
				
				if (Axis == ScrollAxis.XAxis)
				{
					ContentPosition.x = contentPos;
				}
				else if (Axis == ScrollAxis.YAxis)
				{
					ContentPosition.y = contentPos;
				}

				if (contentLength - visibleAreaLength > Mathf.Epsilon)
				{
					// For example, position 3 with content 10 and visible 4 gives 0.5; overscroll
					// gives values outside 0..1.
					fScrollPercent = (contentPos) / (contentLength - visibleAreaLength);
				}
				else
				{
					fScrollPercent = 0.0f;
				}
			}
			else
			{
				// Velocity threshold, one thousandth of the visible length, below which motion is
				// treated as stopped.
				float edgeHotZone = visibleAreaLength * 0.001f;
				if (contentPos < topScreenContentBoundary || contentPos > bottomScreenContentBoundary)
				{
					float targetPos;
					if (contentPos < topScreenContentBoundary)
					{
						targetPos = topScreenContentBoundary;
					}
					else
					{
						targetPos = bottomScreenContentBoundary;
					}

					// Smoothing time 0.05 eases back to the nearer edge; it snaps once the damp
					// velocity falls under the threshold, and coasting velocity is cleared so it
					// cannot push outward again.
					contentPos = Mathf.SmoothDamp(contentPos, targetPos, ref SmoothVelocity, 0.05f, Mathf.Infinity, FrameTimer.DeltaTime);
					if (Mathf.Abs(SmoothVelocity) < edgeHotZone)
					{
						contentPos = targetPos;
						SmoothVelocity = 0;
					}
					
					ScrollVelocity = 0.0f;
				} else if (ScrollVelocity != 0.0f) {
					// Example: velocity 1 and frame time 0.02 move 0.4, then velocity lerps toward
					// 0 by 0.05 to 0.95.
					contentPos = contentPos + ScrollVelocity * FrameTimer.DeltaTime * 20f;
					if (ScrollVelocity > edgeHotZone  || ScrollVelocity < -edgeHotZone) 
						ScrollVelocity = Mathf.Lerp(ScrollVelocity, 0.0f, FrameTimer.DeltaTime * 2.5f);
					else
						ScrollVelocity = 0.0f;
				}
				else {
					// Reached only when inside the bounds with no velocity; UpdateScroll removes
					// itself here.
					isScrolling = false;
					tk2dUIManager.Instance.PostUpdate -= UpdateScroll;
				}
				
				if (Axis == ScrollAxis.XAxis)
				{
					ContentPosition.x = contentPos;
				}
				else if (Axis == ScrollAxis.YAxis)
				{
					ContentPosition.y = contentPos;
				}

				fScrollPercent = contentPos / (contentLength - visibleAreaLength);
			}
			
			// The transform moves only on a changed percent, so an unchanged destination leaves it
			// in place.
			if (fScrollPercent != scrollPercent)
			{
				scrollPercent = fScrollPercent;
				contentPosition = ContentPosition;
				if (ScrollAreaChanged != null)
				{
					ScrollAreaChanged(this);
				}
				OnScrollPercentChanged();
			}
			
			if (Scrollbar != null)
			{
				// Uses the transform's position, so the scrollbar follows the content past an edge
				// too.
				float targetScrollbarPercent = scrollPercent;
				if (Axis == ScrollAxis.XAxis) {
					targetScrollbarPercent = contentPosition.x / (contentLength - visibleAreaLength);
				}
				else if (Axis == ScrollAxis.YAxis) {
					targetScrollbarPercent = contentPosition.y / (contentLength - visibleAreaLength);
				}
				Scrollbar.SetScrollPercentWithoutEvent(targetScrollbarPercent); // don't call actions
			}
		}
	}

	protected void UpdateScrollbarActiveState() {
		// The scrollbar is shown only while the content is longer than the visible area.
		bool active = contentLength > visibleAreaLength;
		if (Scrollbar != null && Scrollbar.gameObject.activeSelf != active) {
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(Scrollbar.gameObject, active);
		}
	}
}
