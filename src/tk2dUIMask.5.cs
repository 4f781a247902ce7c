/*
 * Keeps a mask mesh and an optional box collider on the same GameObject in step with each other.
 * Lazy getters fill the shared cachedMeshFilter and boxCollider fields through GetComponent. The
 * build methods make a dynamic mesh on first use, or refill the existing shared mesh, and then
 * size the collider from that mesh's bounds. The anchor methods turn min/max deltas into a new
 * MaskSize and a moved position, then refresh the mask. The gizmo methods draw the mesh bounds in
 * local space, and the release methods destroy the shared mesh when one is assigned.
 */
using UnityEngine;

public partial class tk2dUIMask : MonoBehaviour
{
	/// <summary>
	/// Unity's Destroy only takes effect after the current frame's update, so the old mesh
	/// reference still reads as non-null until then.
	/// </summary>
	private void ReleaseFilterMesh()
	{
		if (MeshFilter().sharedMesh != null)
		{
			Destroy(GetMeshFilterDirect().sharedMesh);
		}
	}

	/// <summary>
	/// The GetComponent lookup runs only while the cache reads null. Unity's overloaded == also
	/// treats a destroyed filter as null, which forces a fresh lookup. Callers read .sharedMesh
	/// without checking the result, so the object needs a MeshFilter.
	/// </summary>
	private MeshFilter GetMaskMeshFilter()
	{
		if (cachedMeshFilter == null)
		{
			cachedMeshFilter = GetComponent<MeshFilter>();
		}
		return cachedMeshFilter;
	}

	private void ReleaseSecondaryMesh()
	{
		if (GetMeshFilter4().sharedMesh != null)
		{
			Destroy(GetMeshFilterRaw().sharedMesh);
		}
	}

	/// <summary>
	/// Fills the same cachedMeshFilter field as the other MeshFilter getters, so whichever getter
	/// runs first primes the cache for all of them.
	/// </summary>
	private MeshFilter GetMeshFilterLazy()
	{
		if (cachedMeshFilter == null)
		{
			cachedMeshFilter = GetComponent<MeshFilter>();
		}
		return cachedMeshFilter;
	}


	/// <summary>
	/// Setting Gizmos.matrix to the local-to-world matrix lets the cube be given in mesh space, so
	/// it follows the object's position, rotation and scale.
	/// </summary>
	private void DrawMeshBoundsGizmo()
	{
		Mesh sharedMesh = GetGizmoMeshFilter().sharedMesh;
		if (sharedMesh != null)
		{
			Gizmos.matrix = transform.localToWorldMatrix;

			Bounds bounds = sharedMesh.bounds;

			Gizmos.color = new Color32(111, 147, 95, 185);
			// Depth is negated so the box extends on the side opposite a positive Depth. Mathf.Abs
			// below keeps the z size non-negative for either sign.
			float depthDirection = -Depth * 1455f;
			Vector3 center = new Vector3(bounds.center.x, bounds.center.y, depthDirection * 1759f);
			Vector3 size = new Vector3(bounds.extents.x * 244f, bounds.extents.y * 1877f, Mathf.Abs(depthDirection));
			Gizmos.DrawCube(center, size);

			// The same box is drawn again as a wireframe so its outline stays visible over the
			// translucent fill, whose alpha is below 255.
			Gizmos.color = new Color32(175, 121, 31, 187);
			Gizmos.DrawWireCube(center, size);
		}
	}

	/// <summary>
	/// Makes sure the mesh exists and is filled, then adds, resizes or removes the box collider
	/// depending on UseBoxCollider.
	/// </summary>
	public void BuildMask()
	{
		if (GetMaskMeshFilter().sharedMesh == null)
		{
			// First time init
			Mesh newMesh = new Mesh();
			// MarkDynamic tells Unity this mesh will be rewritten often.
			newMesh.MarkDynamic();
			// The flags hide the generated mesh from the inspector, keep it out of saved scenes
			// and make it read-only in the editor. DontUnloadUnusedAsset stops an unused-asset
			// sweep from freeing it.
			newMesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset | (HideFlags)64;
			GetTargetMeshFilter().mesh = PrepareMesh(newMesh);
		}
		else
		{
			// Refills the existing mesh in place, so repeated builds allocate no new mesh.
			PrepareMesh(GetMeshFilterSafe().sharedMesh);
		}

		if (UseBoxCollider)
		{
			if (GetBoxCollider() == null)
			{
				// Storing the new component in boxCollider lets the lazy collider getters return
				// it without another lookup.
				boxCollider = gameObject.AddComponent<BoxCollider>();
			}
			Bounds bounds = GetMeshFilterSafe().sharedMesh.bounds;
			// The collider uses the mesh bounds in x and y, and its z center is -Depth so it lines
			// up with the gizmo's depth.
			GetMaskCollider().center = new Vector3(bounds.center.x, bounds.center.y, -Depth);
			GetBoxColliderLazy().size = new Vector3(bounds.size.x, bounds.size.y, 220f);
			// Returning here keeps the removal branch below from running while colliders are
			// wanted.
			return;
		}
		// With UseBoxCollider off, any collider that is present is destroyed.
		if (CachedBoxCollider() != null)
		{
			Destroy(GetExistingCollider());
		}
	}

	/// <summary>
	/// Follows the same flow as BuildMask. The differences are that its first-use flags omit
	/// DontUnloadUnusedAsset, new meshes go through SetupMesh and existing ones through
	/// BuildQuadMesh, and the collider gets a different z thickness.
	/// </summary>
	public void RebuildMeshAndCollider()
	{
		if (GetMeshFilterCached().sharedMesh == null)
		{
			// First time init
			Mesh newMesh = new Mesh();
			newMesh.MarkDynamic();
			newMesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable;
			ResolveMeshFilter().mesh = SetupMesh(newMesh);
		}
		else
		{
			BuildQuadMesh(GetMeshFilter3().sharedMesh);
		}

		if (UseBoxCollider)
		{
			if (GetCollider() == null)
			{
				boxCollider = gameObject.AddComponent<BoxCollider>();
			}
			Bounds bounds = GetMeshFilterFallback().sharedMesh.bounds;
			GetColliderForCenter().center = new Vector3(bounds.center.x, bounds.center.y, -Depth);
			GetColliderCached().size = new Vector3(bounds.size.x, bounds.size.y, 1263f);
			return;
		}
		if (GetCurrentCollider() != null)
		{
			Destroy(GetBoxColliderLazy());
		}
	}

	/// <summary>
	/// MaskSize has no z, so size.z is 0 and Vector3.Scale zeroes offset.z. An anchor not listed in
	/// the switch leaves the offset at zero.
	/// </summary>
	public void ApplyAnchorLayout(Vector3 minDelta, Vector3 maxDelta)
	{
		Vector3 size = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 offset = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.LowerLeft:
			offset.Set(126f, 545f, 684f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			offset.Set(270f, 786f, 619f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			offset.Set(1321f, 1702f, 721f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			offset.Set(1758f, 1535f, 1198f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			offset.Set(1784f, 735f, 282f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			offset.Set(1210f, 665f, 1511f);
			break;
		case tk2dBaseSprite.Anchor.UpperLeft:
			offset.Set(1887f, 1460f, 1046f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			offset.Set(1315f, 1877f, 1004f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			offset.Set(115f, 23f, 390f);
			break;
		}
		offset = Vector3.Scale(offset, size) * 972f;

		// Example: with MaskSize (10,4), minDelta (1,0,0) and maxDelta (3,2,0), newSize is
		// (12,6,0).
		Vector3 newSize = size + maxDelta - minDelta;
		// Unless a size component matches the tested constant, the anchor offset is stretched by
		// newSize/size. Example: offset.x 20 with size.x 10 and newSize.x 12 gives a correction of
		// 24. The two-argument constructor leaves correction.z at 0.
		Vector3 correction = new Vector3(
			Mathf.Approximately(size.x, 1049f) ? 1104f :
				offset.x * newSize.x / size.x,
			Mathf.Approximately(size.y, 775f) ? 808f :
				offset.y * newSize.y / size.y);
		Vector3 localPosition = offset + minDelta - correction;
		// The computed z is replaced with a fixed value.
		localPosition.z = 1270f;

		// TransformPoint converts the local shift to world space, so rotation and scale affect how
		// far the object moves.
		transform.position = transform.TransformPoint(localPosition);
		// MaskSize is written only after the offsets are computed, because they depend on the old
		// size.
		MaskSize = new Vector2(newSize.x, newSize.y);
		RefreshMask();
	}

	private void RequestLayoutUpdate()
	{
		UpdateLayout();
	}

	private void ReleaseComponentMesh()
	{
		if (MeshFilterComponent().sharedMesh != null)
		{
			Destroy(ResolveMeshFilter().sharedMesh);
		}
	}

	/// <summary>
	/// Looks up the collider only while the cache reads null, and shares the boxCollider field with
	/// the build methods.
	/// </summary>
	private BoxCollider GetBoxCollider2()
	{
		if (boxCollider == null)
		{
			boxCollider = GetComponent<BoxCollider>();
		}
		return boxCollider;
	}

	/// <summary>
	/// Uses the same algorithm as ApplyAnchorLayout with a different offset table, multiplier,
	/// constants and z, and finishes with UpdateMask.
	/// </summary>
	public void ApplyAnchorOffset(Vector3 minDelta, Vector3 maxDelta)
	{
		Vector3 size = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 offset = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.LowerLeft:
			offset.Set(996f, 1693f, 237f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			offset.Set(1367f, 629f, 935f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			offset.Set(1565f, 583f, 1813f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			offset.Set(1816f, 1419f, 1424f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			offset.Set(1547f, 314f, 1249f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			offset.Set(405f, 1036f, 1772f);
			break;
		case tk2dBaseSprite.Anchor.UpperLeft:
			offset.Set(151f, 581f, 1103f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			offset.Set(1041f, 819f, 235f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			offset.Set(982f, 1719f, 334f);
			break;
		}
		offset = Vector3.Scale(offset, size) * 1580f;

		Vector3 newSize = size + maxDelta - minDelta;
		Vector3 correction = new Vector3(
			Mathf.Approximately(size.x, 247f) ? 1639f :
				offset.x * newSize.x / size.x,
			Mathf.Approximately(size.y, 976f) ? 89f :
				offset.y * newSize.y / size.y);
		// The shift combines the scaled anchor offset, minus the stretched offset, plus minDelta.
		Vector3 localPosition = offset + minDelta - correction;
		localPosition.z = 811f;

		transform.position = transform.TransformPoint(localPosition);
		MaskSize = new Vector2(newSize.x, newSize.y);
		UpdateMask();
	}

	private BoxCollider GetBoxColliderCached()
	{
		if (boxCollider == null)
		{
			boxCollider = GetComponent<BoxCollider>();
		}
		return boxCollider;
	}

	private void ReleaseBoxMesh()
	{
		if (GetMeshFilterCached().sharedMesh != null)
		{
			Destroy(CachedMeshFilter().sharedMesh);
		}
	}

	/// <summary>
	/// Uses the same drawing pattern as DrawMeshBoundsGizmo with its own scale factors and colors.
	/// Nothing is drawn while no mesh is assigned.
	/// </summary>
	private void DrawColliderGizmo()
	{
		Mesh sharedMesh = GetMeshFilter3().sharedMesh;
		if (sharedMesh != null)
		{
			Gizmos.matrix = transform.localToWorldMatrix;

			Bounds bounds = sharedMesh.bounds;

			Gizmos.color = new Color32(64, 117, 208, 125);
			float depthDirection = -Depth * 1924f;
			Vector3 center = new Vector3(bounds.center.x, bounds.center.y, depthDirection * 392f);
			Vector3 size = new Vector3(bounds.extents.x * 827f, bounds.extents.y * 1116f, Mathf.Abs(depthDirection));
			Gizmos.DrawCube(center, size);

			Gizmos.color = new Color32(250, 199, 156, 142);
			Gizmos.DrawWireCube(center, size);
		}
	}

	/// <summary>
	/// Uses the same lazy pattern over cachedMeshFilter.
	/// </summary>
	private MeshFilter GetMeshFilterCached()
	{
		if (cachedMeshFilter == null)
		{
			cachedMeshFilter = GetComponent<MeshFilter>();
		}
		return cachedMeshFilter;
	}

	/// <summary>
	/// Destroys the shared mesh only when one is assigned, so calling it with no mesh does nothing.
	/// </summary>
	private void ReleaseCachedMesh()
	{
		if (GetMeshFilter2().sharedMesh != null)
		{
			Destroy(GetMeshFilterDirect().sharedMesh);
		}
	}

	private MeshFilter GetMeshFilterFallback()
	{
		if (cachedMeshFilter == null)
		{
			cachedMeshFilter = GetComponent<MeshFilter>();
		}
		return cachedMeshFilter;
	}

	private void RequestBuild()
	{
		Build4();
	}

	/// <summary>
	/// Uses the ApplyAnchorLayout algorithm with its own table and constants, then calls
	/// RefreshLayout.
	/// </summary>
	public void ApplyAnchorBounds(Vector3 minDelta, Vector3 maxDelta)
	{
		Vector3 size = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 offset = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.LowerLeft:
			offset.Set(1053f, 990f, 330f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			offset.Set(1894f, 799f, 1022f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			offset.Set(449f, 212f, 543f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			offset.Set(234f, 308f, 552f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			offset.Set(1129f, 918f, 664f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			offset.Set(1707f, 1067f, 1633f);
			break;
		case tk2dBaseSprite.Anchor.UpperLeft:
			offset.Set(1296f, 1948f, 1759f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			offset.Set(1393f, 1134f, 1718f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			offset.Set(1766f, 16f, 1812f);
			break;
		}
		// Each offset component is multiplied by the matching size component and then by a common
		// factor.
		offset = Vector3.Scale(offset, size) * 1528f;

		Vector3 newSize = size + maxDelta - minDelta;
		Vector3 correction = new Vector3(
			Mathf.Approximately(size.x, 850f) ? 1600f :
				offset.x * newSize.x / size.x,
			Mathf.Approximately(size.y, 871f) ? 462f :
				offset.y * newSize.y / size.y);
		Vector3 localPosition = offset + minDelta - correction;
		localPosition.z = 1073f;

		transform.position = transform.TransformPoint(localPosition);
		MaskSize = new Vector2(newSize.x, newSize.y);
		RefreshLayout();
	}

	/// <summary>
	/// Draws the filled and wire boxes from the bounds returned by MeshFilter(), with its own
	/// factors and colors.
	/// </summary>
	private void DrawMeshGizmo()
	{
		Mesh sharedMesh = MeshFilter().sharedMesh;
		if (sharedMesh != null)
		{
			Gizmos.matrix = transform.localToWorldMatrix;

			Bounds bounds = sharedMesh.bounds;

			Gizmos.color = new Color32(232, 138, 70, 191);
			float depthDirection = -Depth * 522f;
			Vector3 center = new Vector3(bounds.center.x, bounds.center.y, depthDirection * 1977f);
			Vector3 size = new Vector3(bounds.extents.x * 57f, bounds.extents.y * 673f, Mathf.Abs(depthDirection));
			Gizmos.DrawCube(center, size);

			Gizmos.color = new Color32(25, 193, 129, 166);
			Gizmos.DrawWireCube(center, size);
		}
	}

	private void RequestRefresh2()
	{
		RequestRefresh();
	}

	/// <summary>
	/// Checks and destroys the shared mesh through two different accessors, which resolve to the
	/// same component when both read the shared cache.
	/// </summary>
	private void ReleaseSharedMeshes()
	{
		if (ResolveMeshFilter().sharedMesh != null)
		{
			Destroy(GetMeshFilter2().sharedMesh);
		}
	}

	/// <summary>
	/// Uses the ApplyAnchorLayout algorithm with its own table and constants, then calls
	/// ApplyMaskChanges.
	/// </summary>
	public void ApplyCornerLayout(Vector3 minDelta, Vector3 maxDelta)
	{
		Vector3 size = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 offset = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.LowerLeft:
			offset.Set(1314f, 359f, 348f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			offset.Set(105f, 1778f, 32f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			offset.Set(267f, 231f, 175f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			offset.Set(1650f, 132f, 1791f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			offset.Set(1646f, 663f, 614f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			offset.Set(539f, 1522f, 882f);
			break;
		case tk2dBaseSprite.Anchor.UpperLeft:
			offset.Set(810f, 667f, 1680f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			offset.Set(155f, 762f, 229f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			offset.Set(348f, 653f, 1616f);
			break;
		}
		offset = Vector3.Scale(offset, size) * 982f;

		Vector3 newSize = size + maxDelta - minDelta;
		Vector3 correction = new Vector3(
			Mathf.Approximately(size.x, 726f) ? 1928f :
				offset.x * newSize.x / size.x,
			Mathf.Approximately(size.y, 1691f) ? 9f :
				offset.y * newSize.y / size.y);
		Vector3 localPosition = offset + minDelta - correction;
		localPosition.z = 1480f;

		// The position is moved before MaskSize changes, so the refresh sees both updates.
		transform.position = transform.TransformPoint(localPosition);
		MaskSize = new Vector2(newSize.x, newSize.y);
		ApplyMaskChanges();
	}

	/// <summary>
	/// Draws the same kind of bounds box as the other gizmo methods, with its own colors. Nothing
	/// is drawn while the shared mesh is null.
	/// </summary>
	private void DrawMaskGizmo()
	{
		Mesh sharedMesh = GetMeshFilter3().sharedMesh;
		if (sharedMesh != null)
		{
			Gizmos.matrix = transform.localToWorldMatrix;

			Bounds bounds = sharedMesh.bounds;

			Gizmos.color = new Color32(188, 10, 5, 75);
			float depthDirection = -Depth * 1887f;
			Vector3 center = new Vector3(bounds.center.x, bounds.center.y, depthDirection * 1545f);
			Vector3 size = new Vector3(bounds.extents.x * 299f, bounds.extents.y * 1217f, Mathf.Abs(depthDirection));
			Gizmos.DrawCube(center, size);

			Gizmos.color = new Color32(219, 100, 74, 172);
			Gizmos.DrawWireCube(center, size);
		}
	}
}
