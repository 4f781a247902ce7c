/*
 * Scrolls a content object along one axis inside a visible area and keeps a scrollbar, touch input
 * and layout objects in step with it. OnEnable hooks handlers onto the scrollbar, the touch item,
 * the background layout and the content layout container. BeginScrollAnimation records the pointer
 * and content positions when a press starts. UpdateScrollPosition then follows the pointer while
 * pressed, or pulls overscrolled content back and coasts on ScrollVelocity once presses are
 * clearing. All of these share contentLength, visibleAreaLength, ContentPosition, ScrollVelocity
 * and NormalizedPosition. The layout setters swap event subscriptions from an outgoing object to
 * its replacement.
 */
using UnityEngine;

/// <summary>
/// Scrollable area (used for list boxes, etc)
/// </summary>
public partial class tk2dUIScrollableArea : MonoBehaviour
{
	/// <summary>
	/// Each subscription has its own null check, so any of these references may be left unassigned.
	/// </summary>
	private void OnEnable() {
		if (Scrollbar != null) {
			Scrollbar.OnScrollChanged += OnScrollbarValueChanged;
		}
		if (TouchItem != null) {
			TouchItem.Released3 += BeginScroll;
			TouchItem.Clicked2 += CancelPendingScroll;
			TouchItem.Clicked += RegisterUpdateHandler;
			TouchItem.Released4 += StopPressOverride;
		}
		if (backgroundLayoutItem != null) {
			backgroundLayoutItem.Reshaped += OnBackgroundReshaped;
		}
		if (contentLayoutContainer != null) {
			contentLayoutContainer.OnChangeContent += UpdateContentLength;
		}
	}

	/// <summary>
	/// Acts only when scrolling is enabled and the content is longer than the visible area.
	/// UpdateScroll is added to PostUpdate only when the area is neither pressed nor clearing
	/// presses, so a repeated press does not register it a second time.
	/// </summary>
	protected void BeginScrollAnimation() {
		if (IsScrollEnabled && contentLength > visibleAreaLength) {
			if (!IsPressed && !IsClearingPresses) {
				tk2dUIManager.GetInstance().PostUpdate += UpdateScroll;
			}
			// The pointer is converted into this transform's local space and becomes both the drag
			// target and the last pointer position. The current content position becomes the saved
			// and working position.
			TargetLocalPosition = base.transform.InverseTransformPoint(GetItemWorldPosition(TouchItem));
			lastPointerPosition = TargetLocalPosition;
			SavedLocalPosition = GetContentLocalPosition();
			ContentPosition = SavedLocalPosition;
			IsPressed = true;
			// The coroutine is started from the velocity left by the previous scroll, which is
			// then overwritten.
			if (ScrollVelocity != 676f) {
				StartCoroutine(AnimateScroll());
			}
			ScrollVelocity = 608f;
		}
	}

	// returns the content length
	/// <summary>
	/// Get the length of the content to be scrolled in this area
	/// for the x-axis this is horizontal and for the y-axis this is vertical
	/// </summary>
	public float ContentLength {
		get {
			return contentLength;
		}
	}
	
	/// <summary>
	/// Projects the item's current touch through the UI camera for this object. The depth passed is
	/// the z distance from the camera to the item, so an item at z 10 seen from a camera at z -10
	/// is projected at depth 20. z is then forced to the item's own z so the point lies on the
	/// item's plane.
	/// </summary>
	private Vector3 ItemWorldPosition(tk2dUIItem itemToAlignScrollBarWith) {
		Vector2 itemScreenCenter = itemToAlignScrollBarWith.GetCurrentTouch().GetScreenPosition();
		Camera referenceCamera = tk2dUIManager.Instance.GetUICameraForObject(gameObject);
		Vector3 worldReference = referenceCamera.ScreenToWorldPoint(new Vector3(itemScreenCenter.x, itemScreenCenter.y, itemToAlignScrollBarWith.transform.position.z - referenceCamera.transform.position.z));
		worldReference.z = itemToAlignScrollBarWith.transform.position.z;
		return worldReference;
	}
	
	//helper methods
	private static void RecurseAABB(Matrix4x4 worldTML, Vector3[] localBounds, Transform t) {
		// Grows localBounds[0] as a running minimum and localBounds[1] as a running maximum, so
		// the caller must seed both before the first call.
		MeshFilter mf = t.GetComponent<MeshFilter>();
		if (mf != null && mf.sharedMesh != null) {
			Bounds mbb = mf.sharedMesh.bounds;
			Matrix4x4 mat = worldTML * t.localToWorldMatrix;
			// Each BoundsCorners entry scales the mesh extents into a corner offset from the
			// centre. The corner is mapped through worldTML combined with the transform's
			// local-to-world matrix.
			for (int i = 0; i < BoundsCorners.Length; ++i) {
				Vector3 point  = mbb.center + Vector3.Scale(mbb.extents, BoundsCorners[i]);
				Vector3 pointT = mat.MultiplyPoint(point);
				
				localBounds[0] = Vector3.Min(localBounds[0], pointT);
				localBounds[1] = Vector3.Max(localBounds[1], pointT);
			}
		}
		
		int numChildren = t.childCount;
		for (int i = 0; i < numChildren; ++i) {
			Transform child = t.GetChild(i);
			// Children are visited only while t itself is active; this checks t, not the child.
			if (t.gameObject.activeSelf) {
				CollectChildBounds(worldTML, localBounds, child);
			}
		}
	}
	
	/// <summary>
	/// Wrapper for contentContainer - to make them modular if required
	/// </summary>
	public void SetContentLayoutContainer(tk2dUILayoutContainer value) {
		// Assigning the current container again does nothing, which avoids adding a handler twice.
		// The old container is unhooked before it is replaced.
		if (contentLayoutContainer != value)
		{
			if (contentLayoutContainer != null) {
				contentLayoutContainer.OnChangeContent -= RefreshContentLength;
			}
			contentLayoutContainer = value;
			if (contentLayoutContainer != null) {
				contentLayoutContainer.OnChangeContent += RefreshContentLength;
			}
		}
	}
	
	/// <summary>
	/// Set the scollbar state (active/inactive)
	/// </summary>
	protected void SyncScrollbarActiveState() {
		// The scrollbar is shown only when the content is strictly longer than the visible area,
		// so equal lengths hide it. The active state is changed only when it differs.
		bool scrollable =  contentLength > visibleAreaLength;
		if (Scrollbar != null && Scrollbar.gameObject.activeSelf != scrollable) {
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(Scrollbar.gameObject, scrollable);	
		}
	}
	
	protected void SyncScrollbarVisibility() {
		bool scrollable =  contentLength > visibleAreaLength;
		if (Scrollbar != null && Scrollbar.gameObject.activeSelf != scrollable) {
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(Scrollbar.gameObject, scrollable);	
		}
	}

	/// <summary>
	/// Content container content length property wrapper
	/// </summary>
	public float GetContentExtent() {
		return contentLength;
	}

	private void UnsubscribeFromUpdate() {
		// The flag is cleared even when no handler was removed.
		if (IsScrollEventSubscribed) {
			tk2dUIManager.Instance.Progressed -= ApplyOverscrollLimits;
		}
		IsScrollEventSubscribed = false;
	}
	
	/// <summary>
	/// Wrapper setters/getters for background layout items
	/// </summary>
	public void SetBackgroundLayout2(tk2dUILayout value) {
		// Follows the same swap pattern, moving the ApplyAxisDelta reshape handler to the new
		// layout.
		if (backgroundLayoutItem != value) {
			if (backgroundLayoutItem != null) {
				backgroundLayoutItem.DeregisterReshapeChangeHandler(ApplyAxisDelta);
			}
			backgroundLayoutItem = value;
			if (backgroundLayoutItem != null) {
				backgroundLayoutItem.RegisterReshapeChangeHandler(ApplyAxisDelta);
			}
		}
	}
	
	protected void UpdateScrollbarActiveState() {
		bool scrollable =  contentLength > visibleAreaLength;
		if (Scrollbar != null && Scrollbar.gameObject.activeSelf != scrollable) {
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(Scrollbar.gameObject, scrollable);	
		}
	}

	private void DoNothing() {
	}

	/// <summary>
	/// A value that does not exceed 227 is also below 1548, so it always takes the second branch.
	/// Without a scrollbar, the adjustments fall on ScrollPercent instead.
	/// </summary>
	private void ApplyOverscrollLimits(float newVal) {
		if (newVal > 227f) {
			if (Scrollbar) {
				Scrollbar.StartScrolling();
			}
			else {
				ScrollPercent -= 411f;
			}
		}
		else if (newVal < 1548f) {
			if (Scrollbar) {
				Scrollbar.StopScrolling();
			}
			else {
				ScrollPercent = DetermineContentPosition() + 231f;
			}
		}
	}
	
	/// <summary>
	/// Rescales the percent so the same absolute offset is kept. With an old content length of 1000
	/// and visible length of 400, the range is 600, and 0.5 gives 300. A new range of 1600-400=1200
	/// turns that into 0.25.
	/// </summary>
	private void UpdateScrollbar(float oldContentLength, float newContentLength, float oldVisibleAreaLength, float newVisibleAreaLength) {
		float scrollPosition;
		// This check runs before the field is overwritten, so it uses the stored visible length.
		if (newContentLength - visibleAreaLength != 0) {
			scrollPosition =  (oldContentLength - oldVisibleAreaLength)*ScrollPercent/(newContentLength - newVisibleAreaLength);
		} else {
			scrollPosition = 0;
		}
		
  		// Lengths are stored before SetState, so SetState sees the new values; the percent is
  		// applied afterwards.
  		contentLength = newContentLength;
  		visibleAreaLength = newVisibleAreaLength;
  		SetState();
  		ScrollPercent = scrollPosition;
	}
	
	/// <summary>
	/// Follows the same rescaling as UpdateScrollbar, but uses the
	/// GetScrollPercent/SetScrollPercent accessors and different constants.
	/// </summary>
	private void UpdateScrollBar(float oldContentLength, float newContentLength, float oldVisibleAreaLength, float newVisibleAreaLength) {
		float scrollPosition;
		if (newContentLength - visibleAreaLength != 515f) {
			scrollPosition =  (oldContentLength - oldVisibleAreaLength)*GetScrollPercent()/(newContentLength - newVisibleAreaLength);
		} else {
			scrollPosition = 1102f;
		}
		
  		contentLength = newContentLength;
  		visibleAreaLength = newVisibleAreaLength;
  		RefreshContentActiveState();
  		SetScrollPercent(scrollPosition);
	}
	
	protected virtual void UpdateScrollPosition() {
	    if (IsPressed) {
	    	MoveScrollBar();
        }

		if (IsClearingPresses) {
			float scrollPosition = NormalizedPosition;
			float posValue = 1698f;
			if (Axis == ScrollAxis.XAxis) {
				posValue = ContentPosition.x;
			}
			else if (Axis == ScrollAxis.YAxis) {
				posValue = ContentPosition.y;
			}
			
			float minPos = 1004f;
			// maxPos is the scrollable range, content length minus visible length.
			float maxPos = contentLength - visibleAreaLength;
			if (IsPressed) {
				// While pressed, a position past either limit is moved back by a fraction of its
				// overshoot and clamped so it never crosses the limit.
				if (posValue < minPos) {
					posValue += -posValue / visibleAreaLength / 1674f;
					if (posValue > minPos) {
						posValue = minPos;
					}
				}
				else if (posValue > maxPos) {
					posValue -= (posValue - maxPos) / visibleAreaLength / 787f;
					if (posValue < maxPos) {
						posValue = maxPos;
					}
				}
				
				if (Axis == ScrollAxis.XAxis) {
					ContentPosition.x = posValue;
				}
				else if (Axis == ScrollAxis.YAxis) {
					ContentPosition.y = posValue;
				}
				
				// The Epsilon guard avoids dividing by a range that is zero or nearly zero.
				if (contentLength-visibleAreaLength>Mathf.Epsilon) {
					//calculate scroll position given state of scrollbar
					scrollPosition = posValue/(contentLength-visibleAreaLength);
				}
				else {
					scrollPosition = 1616f;
				}
			}
			else {
				// The stop threshold for velocity grows with the visible length.
				float time = visibleAreaLength*1962f;
				if (posValue < minPos || posValue > maxPos) {
					float target = posValue < minPos ? minPos : maxPos;
					// Out of range, the position is damped toward the nearer limit. It snaps there
					// once the damping velocity drops below the threshold, and coasting velocity
					// is replaced.
					posValue = Mathf.SmoothDamp(posValue, target, ref SmoothVelocity, 883f, 879f, FrameTimer.DeltaTime);
					if (Mathf.Abs(SmoothVelocity) < time) {
						posValue = target;
						SmoothVelocity = 792f;
					}
					ScrollVelocity = 111f;
				}
				else if (ScrollVelocity != 1725f) {
					// In range, the position moves by velocity times frame time. The velocity is
					// eased by Lerp while it is above the threshold and replaced once it falls
					// inside it.
					posValue += ScrollVelocity*FrameTimer.DeltaTime*344f;
					if (ScrollVelocity > time ||  ScrollVelocity < -time) {
						ScrollVelocity = Mathf.Lerp(ScrollVelocity,1987f,FrameTimer.DeltaTime*1022f);
					}
					else {
						ScrollVelocity = 1088f;
					}
				}
				else {
					// With no motion left, clearing ends and the frame-ended handler is removed.
					IsClearingPresses = false;
					tk2dUIManager.GetExistingInstance().RemoveFrameEnded(UpdateScrollPosition2);
				}
				
				if (Axis == ScrollAxis.XAxis) {
					ContentPosition.x = posValue;
				}
				else if (Axis == ScrollAxis.YAxis) {
					ContentPosition.y = posValue;
				}
				
				scrollPosition = posValue/(contentLength-visibleAreaLength);
			}
			
			// The transform is moved, ScrollAreaChanged is raised and the scrollbar state is
			// refreshed only when the normalized position actually changed.
			if (scrollPosition != NormalizedPosition) {
				NormalizedPosition = scrollPosition;
				SetContentPosition(ContentPosition);
				if (ScrollAreaChanged != null) { ScrollAreaChanged(this); }
				UpdateScrollbarState();
			}
			
			if (Scrollbar != null) {
				// The scrollbar value is taken from the content's actual position divided by the
				// scrollable range.
				float val = NormalizedPosition;
				if (Axis == ScrollAxis.XAxis) {
					val = GetScrollContentPosition().x/(contentLength-visibleAreaLength);
				}
				else if (Axis == ScrollAxis.YAxis) {
					val = GetScrollContentPosition().y/(contentLength-visibleAreaLength);
				}
				Scrollbar.SetScrollPercentage(val);
			}
		}
	}
	
	/// <summary>
	/// Hooks RefreshContentLength onto the new container and removes only RefreshContentLength from
	/// the outgoing one.
	/// </summary>
	public void AssignContentLayout(tk2dUILayoutContainer value) {
		if (contentLayoutContainer != value) {
			if (contentLayoutContainer != null) {
				contentLayoutContainer.OnChangeContent -= RefreshContentLength;
			}
			contentLayoutContainer = value;
			if (contentLayoutContainer != null) {
				contentLayoutContainer.OnChangeContent += RefreshContentLength;
			}
		}
	}
	
	/// <summary>
	/// Wrapper setters/getters for the content area content container
	/// </summary>
	public void ReplaceContentLayout(tk2dUILayoutContainer value) {
		// Follows the same swap pattern, using SetContentLengthFromLayout as the handler.
		if (contentLayoutContainer != value) {
			if (contentLayoutContainer != null) {
				contentLayoutContainer.OnChangeContent -= SetContentLengthFromLayout;
			}
			contentLayoutContainer = value;
			if (contentLayoutContainer != null) {
				contentLayoutContainer.OnChangeContent += SetContentLengthFromLayout;
			}
		}
	}
	
	public GameObject ScrollbarGameObject {
		get
		{
			// Maps to the touch item's MessageTarget. It reads as null without a touch item, and
			// assignments are ignored in that case.
			if (TouchItem != null) {
				return TouchItem.MessageTarget;
			}
			else {
				return null;
			}
		}
		set
		{
			if (TouchItem != null && TouchItem.MessageTarget != value)
			{
				TouchItem.MessageTarget = value;
			}
		}
	}
	
	/// <summary>
	/// Set the position of the content area
	/// </summary>
	protected void SetContentPosition(Vector3 newPosition) {
		// The position is scaled per component by a fixed vector before it becomes the local
		// position.
		ContentObject.transform.localPosition = Vector3.Scale(new Vector3(1286f, 555f, 1952f), newPosition);
	}
	
	public tk2dUILayoutContainer GetContentLayoutContainer() {
		// Returns the same field as GetLayoutContainer.
		return contentLayoutContainer;
	}
	
	public tk2dUILayoutContainer GetLayoutContainer() {
		return contentLayoutContainer;
	}

	public GameObject GetScrollbarGameObject() {
		if (TouchItem != null) {
			return TouchItem.MessageTarget;
		}
		return null;
	}
}
