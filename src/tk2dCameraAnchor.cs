/*
 * Pins this object to one of nine points on a camera's view, plus an offset, and re-applies it on
 * Start, every LateUpdate, or on ForceUpdateTransform. Each pass resolves the camera, picks a
 * bounds rectangle, chooses the anchor point in it, adds the scaled offset and writes the
 * position. An orthographic tk2dCamera yields local coordinates from its extents; otherwise the
 * point is in screen pixels and converted to world space.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/Camera/tk2dCameraAnchor")]
[ExecuteInEditMode]
public class tk2dCameraAnchor : MonoBehaviour {
	[SerializeField]
	int anchor = -1;
	[SerializeField]
	bool anchorToNativeBounds = false;
	Transform _transform = null;
	Transform tform { get { if (_transform == null) _transform = transform; return _transform; } }

	[SerializeField]
	tk2dBaseSprite.Anchor _anchorPoint = tk2dBaseSprite.Anchor.UpperLeft;
	public tk2dBaseSprite.Anchor AnchorPoint
	{
		get {
			// Old stored values: 0–2 map to 6–8 and 6–8 map to 0–2 (stored 1 becomes 7); others
			// cast unchanged. Resetting to -1 makes this run only once.
			if (anchor != -1) {
				// Legacy support, convert to new enum
				if (anchor >= 0 && anchor <= 2)
				{
					_anchorPoint = (tk2dBaseSprite.Anchor)(anchor + 6);
				}
				else if (anchor >= 6 && anchor <= 8)
				{
					_anchorPoint = (tk2dBaseSprite.Anchor)(anchor - 6);
				}
				else
				{
					_anchorPoint = (tk2dBaseSprite.Anchor)anchor;
				}

				anchor = -1;
			}
			return _anchorPoint;
		}
		set { _anchorPoint = value; }
	}
	[SerializeField]
	Vector2 offset = Vector2.zero;

	[SerializeField] tk2dCamera tk2dCamera = null;
	[SerializeField] Camera _anchorCamera = null;
	tk2dCamera cachedTk2dCamera = null;
	Camera cachedAnchorCamera = null;

	tk2dCamera SpriteCamera {
		get {
			// Looks up the tk2dCamera only when the assigned camera differs from the cached one;
			// the AnchorCamera setter clears the cache to force this.
			if (cachedAnchorCamera != _anchorCamera) {
				cachedTk2dCamera = _anchorCamera.GetComponent<tk2dCamera>();
				cachedAnchorCamera = _anchorCamera;
			}
			return cachedTk2dCamera;
		}
	}

	public Camera AnchorCamera {
		// An old tk2dCamera reference is moved to its Camera once, then cleared.
		get { if (tk2dCamera != null) { _anchorCamera = tk2dCamera.GetComponent<Camera>(); tk2dCamera = null; } return _anchorCamera; }
		set { _anchorCamera = value; cachedAnchorCamera = null; }
	}

	public bool AnchorToNativeBounds {
		set { anchorToNativeBounds = value; }
		get { return anchorToNativeBounds; }
	}

	public Vector2 Offset {
		set { offset = value; }
		get { return offset; }
	}

	public void ForceUpdateTransform() {
		UpdateTransform();
	}

	void Start() {
		UpdateTransform();
	}

	void LateUpdate() {
		UpdateTransform();
	}

	void UpdateTransform() {
		if (AnchorCamera == null) {
			return;
		}

		float distance = 1.0f;
		Vector3 tformPos = tform.localPosition;

		// Perspective tk2dCameras take the screen-pixel path below.
		tk2dCamera cam = ((SpriteCamera != null && SpriteCamera.CameraSettings.projection != tk2dCameraSettings.ProjectionMode.Perspective)?SpriteCamera:null) ;
		Rect boundsRect = new Rect();
		if (cam != null) {
			boundsRect = (anchorToNativeBounds)?cam.NativeScreenExtents:cam.ScreenExtents;
			// Scales the offset to this camera's units; on the pixel path distance stays 1, so the
			// offset is in pixels.
			distance = cam.GetSizeAtDistance(1.0f);
		}
		else {
			boundsRect.Set(0,0,AnchorCamera.pixelWidth, AnchorCamera.pixelHeight);
		}

		float bottom = boundsRect.yMin;
		float top = boundsRect.yMax;
		float middle = ((bottom + top) / 2.0f);

		float left = boundsRect.xMin;
		float right = boundsRect.xMax;
		float center = ((left + right) / 2.0f);

		Vector3 pos = Vector3.zero;
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.UpperLeft: 		pos = new Vector3(left, top, tformPos.z); break;
			case tk2dBaseSprite.Anchor.UpperCenter: 	pos = new Vector3(center, top, tformPos.z); break;
			case tk2dBaseSprite.Anchor.UpperRight: 		pos = new Vector3(right, top, tformPos.z); break;
			case tk2dBaseSprite.Anchor.MiddleLeft: 		pos = new Vector3(left, middle, tformPos.z); break;
			case tk2dBaseSprite.Anchor.MiddleCenter: 	pos = new Vector3(center, middle, tformPos.z); break;
			case tk2dBaseSprite.Anchor.MiddleRight: 	pos = new Vector3(right, middle, tformPos.z); break;
			case tk2dBaseSprite.Anchor.LowerLeft:		pos = new Vector3(left, bottom, tformPos.z); break;
			case tk2dBaseSprite.Anchor.LowerCenter: 	pos = new Vector3(center, bottom, tformPos.z); break;
			case tk2dBaseSprite.Anchor.LowerRight: 		pos = new Vector3(right, bottom, tformPos.z); break;
		}
		// Pixel path, 800x600 view, UpperLeft, offset (10, 5): (0, 600) becomes (10, 605, z).
		Vector3 finalPos = pos + new Vector3(distance * offset.x, distance * offset.y, 0.0f);

		if (cam == null)
		{
			// The z kept from localPosition serves as depth for ScreenToWorldPoint.
			Vector3 worldPos = AnchorCamera.ScreenToWorldPoint(finalPos);
			// Assigns only on change, so an unmoved anchor leaves the transform untouched.
			if (tform.position != worldPos)
			{
				tform.position = worldPos;
			}
		}
		else 
		{
			if (tform.localPosition != finalPos) 
			{
				tform.localPosition = finalPos;
			}
		}
	}
}
