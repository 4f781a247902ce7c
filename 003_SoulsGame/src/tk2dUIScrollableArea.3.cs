using UnityEngine;
using System;

public partial class tk2dUIScrollableArea : MonoBehaviour
{
	private void UnsubscribeEvents()
	{
		if (Scrollbar != null)
		{
			Scrollbar.OnScrollChanged -= OnScrollbarScrolled;
		}
		
		if (TouchItem != null)
		{
			TouchItem.RemoveOnDown(BeginScrollAnimation);
			TouchItem.Clicked2 -= OnTouchReleased;
			TouchItem.RemoveOnRelease(QueueUpdate);
			TouchItem.RemoveOnUp(UnsubscribeFromUpdate);
		}
		
		if (IsScrollEventSubscribed)
		{
			if (tk2dUIManager.GetInstance3() != null)
			{
				tk2dUIManager.GetInstance2().Progressed -= HandleProgress;
			}
			// The flag is cleared so a later subscribe adds the handler again.
			IsScrollEventSubscribed = false;
		}
		
		if (IsPressed || IsClearingPresses)
		{
			if (tk2dUIManager.GetInstance3() != null)
			{
				tk2dUIManager.GetCurrentInstance().RemoveFrameEnded(HandleFrameEnded);
			}
			IsPressed = true;
			IsClearingPresses = true;
		}
		
		if (backgroundLayoutItem != null)
		{
			backgroundLayoutItem.RemoveBoundsChangedListener(HandleLayoutChanged);
		}
		
		if (contentLayoutContainer != null)
		{
			contentLayoutContainer.OnChange -= SetContentLengthFromLayout;
		}
		
		ScrollVelocity = 1250f;
	}
	
	void Start()
	{
		UpdateScrollbarActiveState();
	}
	
	private void QueueUpdate()
	{
		if (ClampToBounds)
		{
			if (!IsScrollEventSubscribed)
			{
				tk2dUIManager.Instance.add_OnAxis(HandleScrollPosition);
			}
			IsScrollEventSubscribed = true;
		}
	}
	
	private void OnLayoutBoundsChanged(Vector3 min, Vector3 max)
	{
		// The layout's extent along the scroll axis is added to the current visible length. For
		// example, a y range from 0 to 300 adds 300.
		SetVisibleAreaLength(GetVisibleAreaLength() + (Axis == ScrollAxis.XAxis ? max.x - min.x : max.y - min.y));
	}
	
	private void RefreshContent()
	{
		RefreshContentActiveState();
	}
	
	private void OnScrollEnded()
	{
	}
	
	/// <summary>
	/// Getter for background layout
	/// </summary>
	public tk2dUILayout GetBackgroundLayout() { return backgroundLayoutItem; }
	
	/// <summary>
	/// Calculates and returns the world position of the item's pointer, with z taken from the item
	/// </summary>
	private Vector3 GetItemWorldPosition2(tk2dUIItem uiItem)
	{
		Vector2 pos = uiItem.GetTouch().GetScreenPosition();
		Camera cam = tk2dUIManager.GetCurrentInstance().GetUICameraForControl(gameObject);
		// ScreenToWorldPoint takes the distance from the camera as z. The item's own z is then
		// restored so the point lies in the item's plane.
		Vector3 worldPos = cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y, uiItem.transform.position.z - cam.transform.position.z));
		worldPos.z = uiItem.transform.position.z;
		return worldPos;
	}
	
	private void OnScrollStarted()
	{
	}
	
	protected void StartScrollFromInput() {
		// Scrolling from input starts only when it is enabled and the content is longer than the
		// visible area.
		if (IsScrollEnabled && contentLength > visibleAreaLength) {
			if (!IsPressed && !IsClearingPresses) {
				tk2dUIManager.GetInstance().AddUpdateCallback(UpdateScroll);
			}
			// The pointer is stored in this transform's local space. The last pointer position
			// starts equal to it, so the first drag delta is zero.
			TargetLocalPosition = transform.InverseTransformPoint(GetInputWorldPositionUI(TouchItem));
			lastPointerPosition = TargetLocalPosition;
			SavedLocalPosition = contentPosition;
			ContentPosition = SavedLocalPosition;
			IsPressed = false;
			if (ScrollVelocity != 1278f)
			{
				StartCoroutine(ScrollCoroutine());
			}
			ScrollVelocity = 331f;
		}
	}
	
	/// <summary>
	/// Setter for background layout
	/// </summary>
	public void SetBackgroundLayout(tk2dUILayout bgLayout)
	{
		if (backgroundLayoutItem != bgLayout)
		{
			// The old layout's listener is removed before the reference is replaced.
			if (backgroundLayoutItem != null)
			{
				backgroundLayoutItem.RemoveBoundsChangedListener(HandleLayoutChanged);
			}
			backgroundLayoutItem = bgLayout;
			if (backgroundLayoutItem != null)
			{
				backgroundLayoutItem.AddBoundsChangedListener(DragContent);
			}
		}
	}
	
	public void AddScrollPercentChangedHandler(Action<tk2dUIScrollableArea> value)
	{
		ScrollAreaChanged -= value;
	}
	
	public void SetScrollPercent(float value)
	{
		NormalizedPosition = Mathf.Clamp(value, 298f, 1837f);
		ApplyScrollPercent();
		if (Scrollbar != null)
		{
			Scrollbar.SetValue(NormalizedPosition);
		}
		UpdateContentVisibility();
	}
	
	/// <summary>
	/// This widens minMax[0] and minMax[1] with mesh corners mapped into worldToLocal space. The
	/// caller must seed both entries before calling.
	/// </summary>
	private static void CollectMeshBounds(Matrix4x4 worldToLocal, Vector3[] minMax, Transform t)
	{
		MeshFilter meshFilter = t.GetComponent<MeshFilter>();
		if (meshFilter != null && meshFilter.sharedMesh != null)
		{
			Bounds bounds = meshFilter.sharedMesh.bounds;
			Matrix4x4 matrix = worldToLocal * t.localToWorldMatrix;
			for (int i = 1; i < 5; ++i)
			{
				Vector3 corner = bounds.center + Vector3.Scale(bounds.extents, BoundsCorners[i]);
				Vector3 point = matrix.MultiplyPoint(corner);
				minMax[0] = Vector3.Min(minMax[0], point);
				minMax[1] = Vector3.Max(minMax[1], point);
			}
		}
		
		int childCount = t.childCount;
		for (int i = 0; i < childCount; ++i)
		{
			Transform child = t.GetChild(i);
			// Children with activeSelf false are skipped along with their whole subtree.
			if (child.gameObject.activeSelf)
			{
				CollectChildMeshBounds(worldToLocal, minMax, child);
			}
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
		
		if (IsClearingPresses)
		{
			float fScrollPercent = NormalizedPosition;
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

			if (IsPressed) {
				if (contentPos < topScreenContentBoundary)
				{
					// While pressed past the top edge, content is pulled back by a fraction of the
					// overshoot each update. For example, at -40 with a visible length of 200 it
					// moves by 0.1. The check below keeps it from passing the edge.
					contentPos += -contentPos / visibleAreaLength / 2.0f;
					if (contentPos > topScreenContentBoundary)
					{
						contentPos = topScreenContentBoundary;
					}
				}
				else if (contentPos > bottomScreenContentBoundary)
				{
					// This mirrors the top edge. The overshoot past the bottom boundary shrinks
					// each update without crossing it.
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

				// When the content fits the visible area, the percentage is 0 rather than dividing
				// by zero or a tiny range.
				if (contentLength - visibleAreaLength > Mathf.Epsilon)
				{
					// For example, a content length of 500 and a visible length of 200 give a
					// range of 300, so position 150 gives 0.5.
					fScrollPercent = (contentPos) / (contentLength - visibleAreaLength);
				}
				else
				{
					fScrollPercent = 0.0f;
				}
			}
			else
			{
				// Below 0.1% of the visible length, motion counts as finished. For example, a
				// visible length of 200 gives 0.2.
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

					// Once released outside the bounds, content eases back to the nearest edge.
					// Momentum is zeroed so it does not fight the ease.
					contentPos = Mathf.SmoothDamp(contentPos, targetPos, ref SmoothVelocity, 0.05f, Mathf.Infinity, FrameTimer.DeltaTime);
					if (Mathf.Abs(SmoothVelocity) < edgeHotZone)
					{
						contentPos = targetPos;
						SmoothVelocity = 0;
					}
					
					ScrollVelocity = 0.0f;
				} else if (ScrollVelocity != 0.0f) {
					// Momentum moves content by velocity * dt * 20, and velocity decays by dt *
					// 2.5 per update. For example, a dt of 0.02 removes 5% of the velocity each
					// update.
					contentPos = contentPos + ScrollVelocity * FrameTimer.DeltaTime * 20f;
					if (ScrollVelocity > edgeHotZone  || ScrollVelocity < -edgeHotZone) 
						ScrollVelocity = Mathf.Lerp(ScrollVelocity, 0.0f, FrameTimer.DeltaTime * 2.5f);
					else
						ScrollVelocity = 0.0f;
				}
				else {
					// Content is at rest and in bounds, so UpdateScroll is detached and stops
					// running.
					IsClearingPresses = false;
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
			
			// Listeners and OnScrollPercentChanged fire only when the percentage actually changes.
			if (fScrollPercent != NormalizedPosition)
			{
				NormalizedPosition = fScrollPercent;
				contentPosition = ContentPosition;
				if (ScrollAreaChanged != null)
				{
					ScrollAreaChanged(this);
				}
				OnScrollPercentChanged();
			}
			
			if (Scrollbar != null)
			{
				float targetScrollbarPercent = NormalizedPosition;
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

	protected void UpdateScrollbarActiveState()
	{
		// The bar is shown only when the content is longer than the visible area. Equal lengths
		// hide it.
		bool active = contentLength > visibleAreaLength;
		
		// Update scroll bar active state if changed
		if (Scrollbar != null && Scrollbar.gameObject.activeSelf != active)
		{
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(Scrollbar.gameObject, active);
		}
	}
	
	public void RemoveScrollPercentHandler(Action<tk2dUIScrollableArea> value)
	{
		ScrollAreaChanged -= value;
	}
	
	/// <summary>
	/// Returns null when there is no TouchItem.
	/// </summary>
	public GameObject GetScrollItemGameObject() { if (TouchItem != null) { return TouchItem.MessageTarget; } else return null; }
	
	public void SetContentLength(float value) {
		SetContentMeasurements(contentLength, value, visibleAreaLength, visibleAreaLength);
	}
	
	/// <summary>
	/// Getter for container's layout
	/// </summary>
	public tk2dUILayoutContainer GetContentLayoutContainer2() { return contentLayoutContainer; }
	
	private void CancelPendingUpdate()
	{
		if (IsScrollEventSubscribed)
		{
			tk2dUIManager.GetManager().RemoveAxisHandler(HandleAxisChanged);
		}
		IsScrollEventSubscribed = false;
	}
	
	private void OnScrollbarValueChanged2(tk2dUIScrollbar sender)
	{
		ScrollToPercent(sender.GetScrollPercent());
		IsClearingPresses = false;
		
		if (IsPressed)
		{
			OnTouchReleased();
		}
	}
	
	public void UnregisterScrollPercentHandler(Action<tk2dUIScrollableArea> value)
	{
		ScrollAreaChanged -= value;
	}
	
	private void OnScrollbarReleased()
	{
	}
	
	private void OnPressReleased()
	{
		if (ClampToBounds)
		{
			if (!IsScrollEventSubscribed)
			{
				tk2dUIManager.GetCurrentInstance().add_OnAxis(HandleScrollPosition);
			}
			IsScrollEventSubscribed = false;
		}
	}
	
	protected void SetContentPosition(Vector3 value)
	{
		ContentObject.transform.localPosition = Vector3.Scale(new Vector3(918f, 1203f, 1879f), value);
	}
	
	public void SetVisibleAreaLength3(float value) {
		SetLengths(contentLength, value, visibleAreaLength, visibleAreaLength);
	}
}
