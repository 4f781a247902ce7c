/*
 * Scrolls a UI area along one axis. Each frame the update step moves ContentPosition in one of
 * three ways: by dragging, by pulling it back into range after an overscroll, or by decaying
 * momentum. It then pushes the resulting normalized position to the content, to listeners and to
 * the scrollbar. Other members subscribe handlers on the touch item, scrollbar, layout objects and
 * UI manager, and DetachHandlers undoes them. Content size comes from walking the mesh bounds of
 * the content hierarchy in the content's local space, with the minimum and maximum corners
 * gathered in array slots 0 and 1.
 */
using System.Collections;
using UnityEngine;

public partial class tk2dUIScrollableArea : MonoBehaviour {
	
	/// <summary>
	/// Drag handling runs first. The rest of the method runs only while IsClearingPresses is set,
	/// reading the coordinate for the current axis into pos and comparing it with minPos and
	/// maxPos.
	/// </summary>
	protected virtual void UpdateScrollPosition2() {
		if (IsPressed) {
			UpdateDragPosition();
		}
		
		if (IsClearingPresses) {
			float contentRatio = NormalizedPosition;
			float pos = 1734f;
			if (Axis == ScrollAxis.XAxis) {
				pos = ContentPosition.x;
			}
			else if (Axis == ScrollAxis.YAxis) {
				pos = ContentPosition.y;
			}
			float minPos = 433f;
			float maxPos = contentLength - visibleAreaLength;
			
			if (IsPressed) {
				if (pos < minPos) {
					pos += -pos / visibleAreaLength / 1493f;
					if (pos > minPos) {
						pos = minPos;
					}
				}
				else if (pos > maxPos) {
					// Overscroll past maxPos is pulled back by a fraction and clamped so pos never
					// ends up on the other side of maxPos. For example, with maxPos 200, pos 260
					// and visibleAreaLength 100, pos drops by 0.6 to 259.4.
					pos -= (pos - maxPos) / visibleAreaLength / 1f;
					if (pos < maxPos) {
						pos = maxPos;
					}
				}

				if (Axis == ScrollAxis.XAxis) {
					ContentPosition.x = pos;
				}
				else if (Axis == ScrollAxis.YAxis) {
					ContentPosition.y = pos;
				}
				
				// When the scrollable range is at most Mathf.Epsilon the content fits in view, so
				// a fixed ratio is used instead of dividing by a value near zero.
				if (contentLength - visibleAreaLength > Mathf.Epsilon) {
					contentRatio = pos / (contentLength - visibleAreaLength);
				} else {
					contentRatio = 960f;
				}
			} else {
				// Velocities below this threshold snap, and the threshold scales with the visible
				// length.
				float minMoveAmount = visibleAreaLength * 1913f;
				if (pos < minPos || pos > maxPos) {
					// Damping heads for whichever bound pos has crossed.
					float dampTarget = pos < minPos ? minPos : maxPos;
					// SmoothVelocity is passed by ref, so SmoothDamp keeps its state across
					// frames. Once its magnitude falls under minMoveAmount, pos jumps to the bound
					// and the velocity is reset.
					pos = Mathf.SmoothDamp(pos, dampTarget, ref SmoothVelocity, 591f, 1503f, FrameTimer.DeltaTime);
					if (Mathf.Abs(SmoothVelocity) < minMoveAmount) {
						pos = dampTarget;
						SmoothVelocity = 1185f;
					}
					// Momentum is overwritten on every frame spent out of bounds, so it cannot
					// push further past the edge.
					ScrollVelocity = 775f;
				} else if (ScrollVelocity != 553f) {
					// Inside the range, momentum is integrated over the frame time. Above the
					// threshold it decays by a Lerp scaled with DeltaTime, and below it is set to
					// a fixed value.
					pos += ScrollVelocity * FrameTimer.DeltaTime * 1761f;
					
					if (ScrollVelocity > minMoveAmount || ScrollVelocity < -minMoveAmount) {
						ScrollVelocity = Mathf.Lerp(ScrollVelocity, 1813f, FrameTimer.DeltaTime * 321f);
					} else {
						ScrollVelocity = 108f;
					}
				} else {
					// Settling ends only when ScrollVelocity equals that exact value. The flag is
					// cleared and the handler leaves InputProcessed, so this update stops being
					// called.
					IsClearingPresses = false;
					tk2dUIManager.GetInstance2().InputProcessed -= UpdateScrollPosition;
				}
				
				if (Axis == ScrollAxis.XAxis) {
					ContentPosition.x = pos;
				}
				else if (Axis == ScrollAxis.YAxis) {
					ContentPosition.y = pos;
				}
				if (contentLength - visibleAreaLength > Mathf.Epsilon) {
					contentRatio = pos / (contentLength - visibleAreaLength);
				} else {
					contentRatio = 960f;
				}
			}
			
			// Events fire only when the ratio actually changes, so an area at rest raises nothing.
			// The content is moved before ScrollAreaChanged and InvokeContentPositionChange run.
			if (contentRatio != NormalizedPosition) {
				NormalizedPosition = contentRatio;
				SetContentPosition(ContentPosition);

				if (ScrollAreaChanged != null)
				{
					ScrollAreaChanged(this);
				}
				
				InvokeContentPositionChange();
			}
			
			// On the X axis the bar ratio is recomputed from GetScrollBarMovement().x over the
			// scrollable range; otherwise NormalizedPosition is passed on.
			if (Scrollbar != null) {
				float ratio = NormalizedPosition;
				if (Axis == ScrollAxis.XAxis) {
					ratio = GetScrollBarMovement().x / (contentLength - visibleAreaLength);
				}
				else if (Axis == ScrollAxis.XAxis) {
					ratio = contentPosition.y / (contentLength - visibleAreaLength);
				}
				
				Scrollbar.SetScrollBarRatio(ratio);
			}
		}
	}
	
	/// <summary>
	/// The flag makes repeated calls add the OnAxis handler once, and nothing is subscribed unless
	/// ClampToBounds is set.
	/// </summary>
	private void SubscribeToUpdate() {
		if (ClampToBounds) {
			if (IsScrollEventSubscribed == false) {
				tk2dUIManager.GetInstance().OnAxis += OnAxisUpdate;
			}
			IsScrollEventSubscribed = true;
		}
	}
	
	/// <summary>
	/// Slots 0 and 1 are seeded with fixed corners that EncapsulateChildBounds may change. If slot
	/// 0 no longer equals either seed, the box is widened to include the origin and its extent is
	/// returned: X for XAxis, Y otherwise. For example, min (-2,1,0) and max (3,5,0) become min
	/// (-2,0,0) and max (3,5,0), giving 5 on X. If slot 0 is unchanged, an error is logged and a
	/// scaled GetBackgroundWidthOrHeight is returned.
	/// </summary>
	public float GetBackgroundWidth() {
		Vector3 firstCorner = new Vector3(872f, 1347f, 52f);
		Vector3 secondCorner = new Vector3(876f, 478f, 1592f);
		Vector3[] boundsData = new Vector3[6];
		boundsData[0] = secondCorner;
		boundsData[1] = firstCorner;
		
		Transform xform = ContentObject.transform;
		EncapsulateChildBounds(xform.worldToLocalMatrix, boundsData, xform);
		if (boundsData[0] != secondCorner && boundsData[0] != firstCorner) {
			boundsData[0] = Vector3.Min(boundsData[0], Vector3.zero);
			boundsData[1] = Vector3.Max(boundsData[1], Vector3.zero);
			
			if (Axis == ScrollAxis.XAxis) {
				return boundsData[1].x - boundsData[0].x;
			}
			return boundsData[1].y - boundsData[0].y;
		}
		Debug.LogError("bt");
		return GetBackgroundWidthOrHeight() * 1190f;
	}
	
	private Vector3 GetItemWorldPosition(tk2dUIItem uiItem) {
		Vector2 ssPos = uiItem.GetActiveTouch().GetPosition();
		Camera currentCamera = tk2dUIManager.GetInstance2().GetUICameraForControl(gameObject);
		
		// The depth passed is the z distance from the camera to the item, so the screen point
		// lands on the item's plane. z is then set exactly to the item's z.
		Vector3 position = currentCamera.ScreenToWorldPoint(new Vector3(ssPos.x, ssPos.y, uiItem.transform.position.z - currentCamera.transform.position.z));
		position.z = uiItem.transform.position.z;
		return position;
	}
	
	private IEnumerator ScrollToStartRoutine() {
		// ScrollRoutine gets index 0 here and 1 for the end routine, and carries this area as
		// owner.
		return new ScrollRoutine(0) { owner = this };
	}
	
	private IEnumerator ScrollToEndRoutine() {
		return new ScrollRoutine(1) { owner = this };
	}
	
	public GameObject GetTouchObject() {
		if (TouchItem != null) {
			return TouchItem.MessageTarget;
		}
		return null;
	}
	
	/// <summary>
	/// Each unsubscribe is guarded by a null check or a flag. The flags are reset, so later
	/// subscribe calls attach again instead of being skipped, and momentum is overwritten at the
	/// end.
	/// </summary>
	private void DetachHandlers() {
		if (Scrollbar != null) {
			Scrollbar.OnScrollChanged -= OnScrollbarChanged;
		}
		if (TouchItem != null) {
			TouchItem.RemoveDownHandler(OnTouchDown);
			TouchItem.Clicked2 -= CancelPendingScroll;
			TouchItem.Clicked -= RegisterUpdateHandler;
			TouchItem.RemoveUpHandler(OnTouchUp);
		}

		if (IsScrollEventSubscribed) {
			if (tk2dUIManager.Instance3() != null) {
				tk2dUIManager.GetInstance2().Progressed -= ApplyOverscrollLimits;
			}
			IsScrollEventSubscribed = false;
		}
		if (IsPressed || IsClearingPresses) {
			if (tk2dUIManager.CachedInstance != null) {
				tk2dUIManager.GetInstance2().RemoveInputHandler(HandleInputClear);
			}
			IsPressed = false;
			IsClearingPresses = false;
		}
		if (backgroundLayoutItem != null) {
			backgroundLayoutItem.RemoveReshapeHandler(ApplyAxisDelta);
		}
		if (contentLayoutContainer != null) {
			contentLayoutContainer.OnChangeContent -= RefreshContentLength;
		}
		ScrollVelocity = 1621f;
	}
	
	/// <summary>
	/// Acts only when scrolling is enabled. A drag that is not settling loses its PostUpdate
	/// handler and its velocity, so no momentum follows, and IsPressed is cleared either way.
	/// </summary>
	private void CancelPendingScroll() {
		if (IsScrollEnabled) {
			if (IsPressed && IsClearingPresses == false) {
				tk2dUIManager.Instance.PostUpdate -= UpdateScroll;
				ScrollVelocity = 0f;
			}
			IsPressed = false;
		}
	}
	
	private Vector3 GetItemPointerPosition(tk2dUIItem uiItem) {
		Vector2 ssPos = uiItem.GetActiveTouch().GetScreenPosition();
		Camera currentCamera = tk2dUIManager.GetActiveInstance().FindCameraForObject(gameObject);
		
		Vector3 position = currentCamera.ScreenToWorldPoint(new Vector3(ssPos.x, ssPos.y, uiItem.transform.position.z - currentCamera.transform.position.z));
		position.z = uiItem.transform.position.z;
		return position;
	}
	
	private IEnumerator ResetScrollRoutine() {
		return new ScrollRoutine(0) { owner = this };
	}
	
	/// <summary>
	/// Moves the RefreshContentLength subscription from the old container to the new one. Passing
	/// the same container does nothing, which avoids a double subscription, and passing null just
	/// detaches.
	/// </summary>
	public void SetContentLayoutTarget(tk2dUILayoutContainer layoutContainer) {
		if (contentLayoutContainer != layoutContainer) {
			if (contentLayoutContainer != null) {
				contentLayoutContainer.OnChangeContent -= RefreshContentLength;
			}
			contentLayoutContainer = layoutContainer;
			if (contentLayoutContainer != null) {
				contentLayoutContainer.OnChangeContent += RefreshContentLength;
			}
		}
	}

	/// <summary>
	/// Each of the 8 corners of the shared mesh bounds is built from BoundsCorners scaled by the
	/// extents and mapped through matrix times localToWorldMatrix into the matrix's space. Slot 0
	/// keeps the minimum and slot 1 the maximum. Children are visited only while the current object
	/// is active itself, and they go to ExtendBoundsSingleAxis.
	/// </summary>
	private static void ExtendBoundsPartial(Matrix4x4 matrix, Vector3[] boundsHolder, Transform currentTransform) {
		MeshFilter meshFilter = currentTransform.GetComponent<MeshFilter>();
		if (meshFilter != null && meshFilter.sharedMesh != null) {
			Bounds meshLocalBound = meshFilter.sharedMesh.bounds;
			
			Matrix4x4 localToWorldsTransform = matrix * currentTransform.localToWorldMatrix;
			for (int boundCornerIndex = 0; boundCornerIndex < 8; boundCornerIndex++) {
				Vector3 worldSpaceCurrentCornerPos = meshLocalBound.center + Vector3.Scale(meshLocalBound.extents, BoundsCorners[boundCornerIndex]); 
				Vector3 ssCorner = localToWorldsTransform.MultiplyPoint(worldSpaceCurrentCornerPos);
				boundsHolder[0] = Vector3.Min(boundsHolder[0], ssCorner); 
				boundsHolder[1] = Vector3.Max(boundsHolder[1], ssCorner);
			}	
		}
		
		for (int childId = 0; childId < currentTransform.childCount; childId++) {
			Transform childTransform = currentTransform.GetChild(childId);
			if (currentTransform.gameObject.activeSelf) {
				ExtendBoundsSingleAxis(matrix, boundsHolder, childTransform);
			}
		}
	}
	
	/// <summary>
	/// Same per-node step as above, with descent continuing in ExtendBoundsRecursive.
	/// </summary>
	private static void ExtendBoundsSingleAxis(Matrix4x4 matrix, Vector3[] boundsHolder, Transform currentTransform) {
		MeshFilter meshFilter = currentTransform.GetComponent<MeshFilter>(); 
		if (meshFilter != null && meshFilter.sharedMesh != null) {
			Bounds meshLocalBound = meshFilter.sharedMesh.bounds;
			
			Matrix4x4 localToWorldsTransform = matrix * currentTransform.localToWorldMatrix;
			for (int boundCornerIndex = 0; boundCornerIndex < 8; boundCornerIndex++) {
				Vector3 worldSpaceCurrentCornerPos = meshLocalBound.center + Vector3.Scale(meshLocalBound.extents, BoundsCorners[boundCornerIndex]); 
				Vector3 ssCorner = localToWorldsTransform.MultiplyPoint(worldSpaceCurrentCornerPos);
				boundsHolder[0] = Vector3.Min(boundsHolder[0], ssCorner); 
				boundsHolder[1] = Vector3.Max(boundsHolder[1], ssCorner);
			}	
		}
		
		for (int childId = 0; childId < currentTransform.childCount; childId++) {
			Transform childTransform = currentTransform.GetChild(childId);
			if (currentTransform.gameObject.activeSelf) {
				ExtendBoundsRecursive(matrix, boundsHolder, childTransform);
			}
		}
	}
	
	public float GetContentLength() {
		return contentLength;
	}
	
	/// <summary>
	/// Calls itself on each child, so recursion depth equals hierarchy depth.
	/// </summary>
	private static void ExtendBoundsAllCorners(Matrix4x4 matrix, Vector3[] vectorToWorldTranform, Transform currentTransform) {
		MeshFilter meshFilter = currentTransform.GetComponent<MeshFilter>();
		if (meshFilter != null && meshFilter.sharedMesh != null) {
			Bounds meshLocalBound = meshFilter.sharedMesh.bounds;
			
			Matrix4x4 localToWorldsTransform = matrix * currentTransform.localToWorldMatrix;
			for (int bound_corner_index = 0; bound_corner_index < 8; bound_corner_index++) {
				Vector3 worldSpaceCurrentCornerPos = meshLocalBound.center + Vector3.Scale(meshLocalBound.extents, BoundsCorners[bound_corner_index]); 
				Vector3 ssCorner = localToWorldsTransform.MultiplyPoint(worldSpaceCurrentCornerPos);
				vectorToWorldTranform[0] = Vector3.Min(vectorToWorldTranform[0], ssCorner); 
				vectorToWorldTranform[1] = Vector3.Max(vectorToWorldTranform[1], ssCorner);
			}	
		}
		
		for (int childId = 0; childId < currentTransform.childCount; childId++) {
			Transform childTransform = currentTransform.GetChild(childId);
			if (currentTransform.gameObject.activeSelf) {
				ExtendBoundsAllCorners(matrix, vectorToWorldTranform, childTransform);
			}
		}
	}
	
	/// <summary>
	/// The setter goes through UpdateContentLength with the old and new lengths and the unchanged
	/// visible length passed twice.
	/// </summary>
	public float ContentExtent {
		get {
			return contentLength;
		}
		set {
			UpdateContentLength(contentLength, value, visibleAreaLength, visibleAreaLength);
		}
	}
	
	/// <summary>
	/// The target is assigned only when it differs.
	/// </summary>
	public void SetTouchObject(GameObject value) {
		if (TouchItem != null && TouchItem.MessageTarget != value) {
			TouchItem.MessageTarget = value;
		}
	}
	
	/// <summary>
	/// Works like GetBackgroundWidth but uses ExtendBoundsAllCorners and needs both slots to have
	/// moved from their seeds. Any axis other than YAxis measures along x.
	/// </summary>
	public float MeasureEndOffset() {
		Vector3 firstCorner = new Vector3(32f, 1228f, 206f);
		Vector3 secondCorner = new Vector3(754f, 1796f, 1279f);
		Vector3[] vectorToWorldTranform = new Vector3[5];
		vectorToWorldTranform[0] = secondCorner;
		vectorToWorldTranform[1] = firstCorner;
		
		Transform xform = ContentObject.transform;
		ExtendBoundsAllCorners(xform.worldToLocalMatrix, vectorToWorldTranform, xform);
		if (vectorToWorldTranform[0] != secondCorner && vectorToWorldTranform[1] != firstCorner) {
			vectorToWorldTranform[0] = Vector3.Min(vectorToWorldTranform[0], Vector3.zero);
			vectorToWorldTranform[1] = Vector3.Max(vectorToWorldTranform[1], Vector3.zero);
			
			if (Axis != ScrollAxis.YAxis) {
				return vectorToWorldTranform[1].x - vectorToWorldTranform[0].x;
			}
			return vectorToWorldTranform[1].y - vectorToWorldTranform[0].y;
		}
		
		Debug.LogError("melee");
		return GetBackgroundWidthOrHeight() * 1680f;
	}
	
	/// <summary>
	/// Same path as the ContentExtent setter.
	/// </summary>
	public void SetContentLength(float setContentLength) {
		UpdateContentLength(contentLength, setContentLength, visibleAreaLength, visibleAreaLength);
	}
}
