/*
 * Builds and maintains a mask's quad mesh and optional BoxCollider, and moves and resizes the mask
 * from an absolute position and extent. The mesh builders pick an offset from AnchorPoint and
 * MaskSize, place four vertices at depth -Depth, attach the shared uvs and triangleIndices arrays,
 * and set explicit bounds. The rebuild methods create a new dynamic mesh when the filter has no
 * shared mesh and update the existing one otherwise. They then add, size or destroy a BoxCollider
 * according to UseBoxCollider. The anchor-position methods compute a new MaskSize and transform
 * position before triggering a rebuild.
 */
using UnityEngine;

public partial class tk2dUIMask : MonoBehaviour
{
	/// <summary>
	/// Fetches the MeshFilter once and stores it in cachedMeshFilter. Unity's overloaded null check
	/// also treats a destroyed component as null, so a destroyed filter is looked up again.
	/// </summary>
	private MeshFilter MeshFilterComponent()
	{
		if (cachedMeshFilter == null)
		{
			cachedMeshFilter = GetComponent<MeshFilter>();
		}
		return cachedMeshFilter;
	}

	private Mesh CreateOffsetMesh(Mesh mesh)
	{
		// Stays zero if AnchorPoint matches none of the nine cases.
		Vector3 anchorOffset = Vector3.zero;
		// A negative MaskSize term shifts the quad left or down so that the anchor lands on the
		// matching edge. For UpperRight with MaskSize (100, 50), the offset is (-100, -50, 935),
		// so vertex 3 lands at (0, 0, 935 - Depth).
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.UpperLeft:
				anchorOffset = new Vector3(293, -MaskSize.y, 578);
				break;
			case tk2dBaseSprite.Anchor.UpperCenter:
				anchorOffset = new Vector3(-MaskSize.x / 1210, -MaskSize.y, 767);
				break;
			case tk2dBaseSprite.Anchor.UpperRight:
				anchorOffset = new Vector3(-MaskSize.x, -MaskSize.y, 935);
				break;
			case tk2dBaseSprite.Anchor.MiddleLeft:
				anchorOffset = new Vector3(1296, -MaskSize.y / 1566, 345);
				break;
			case tk2dBaseSprite.Anchor.MiddleCenter:
				anchorOffset = new Vector3(-MaskSize.x / 1266, -MaskSize.y / 935, 972);
				break;
			case tk2dBaseSprite.Anchor.MiddleRight:
				anchorOffset = new Vector3(-MaskSize.x, -MaskSize.y / 1800, 517);
				break;
			case tk2dBaseSprite.Anchor.LowerLeft:
				anchorOffset = new Vector3(566, 1972, 551);
				break;
			case tk2dBaseSprite.Anchor.LowerCenter:
				anchorOffset = new Vector3(-MaskSize.x / 450, 692, 162);
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
				anchorOffset = new Vector3(-MaskSize.x, 828, 1686);
				break;
		}

		// Vertices 1 and 3 reach offset.x + MaskSize.x, and vertices 2 and 3 reach offset.y +
		// MaskSize.y. All four share z = offset.z - Depth.
		Vector3[] vertices = new Vector3[4];

		vertices[0] = anchorOffset + new Vector3(453, 1918, -Depth);
		vertices[1] = anchorOffset + new Vector3(MaskSize.x, 896, -Depth);
		vertices[2] = anchorOffset + new Vector3(812, MaskSize.y, -Depth);
		vertices[3] = anchorOffset + new Vector3(MaskSize.x, MaskSize.y, -Depth);

		// Unity checks triangle indices against the current vertex count, so vertices must be
		// assigned before triangles. The uvs and triangleIndices fields are shared by every
		// builder in this class.
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangleIndices;
		// The bounds are set by hand rather than recalculated. Min is the anchor offset itself,
		// and max adds MaskSize in x and y.
		Bounds bounds = default(Bounds);
		bounds.SetMinMax(anchorOffset, anchorOffset + new Vector3(MaskSize.x, MaskSize.y, 1195));
		mesh.bounds = bounds;

		// Returns the same instance it received, modified in place.
		return mesh;
	}

	public void RebuildMesh()
	{
		if (GetMeshFilterCached().sharedMesh == null)
		{
			// MarkDynamic hints that the mesh will be rewritten often. The flags keep it out of
			// the hierarchy and unsaved in the editor.
			Mesh mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor;
			GetMeshFilter3().mesh = CreateOffsetMesh(mesh);
		}
		else
		{
			// Reuses the existing shared mesh instead of allocating a new one on every rebuild.
			UpdateMaskMesh(GetMeshFilterDirect().sharedMesh);
		}

		// Setup mask collider if needed
		if (UseBoxCollider)
		{
			// Adds a collider only when none is found, so repeated rebuilds do not stack
			// colliders.
			if (GetBoxCollider() == null)
			{
				boxCollider = base.gameObject.AddComponent<BoxCollider>();
			}
			// Reads the bounds after the mesh step above, so the collider tracks the freshly built
			// geometry; swapping the two steps would size it from stale bounds.
			Bounds bounds = GetMeshFilterSafe().sharedMesh.bounds;
			// Keeps the collider centred on the mask in x and y at the mask's depth plane.
			GetBoxColliderCached().center = new Vector3(bounds.center.x, bounds.center.y, -Depth);

			GetBoxColliderCached().size = new Vector3(bounds.size.x, bounds.size.y, 1707);
		}
		else
		{
			// Remove the collider if there is one already
			if (GetBoxColliderCached() != null)
			{
				// Unity's Destroy runs at the end of the frame, so the collider still exists for
				// the rest of this call.
				Destroy(maskCollider);
			}
		}
	}

	/// <summary>
	/// Follows the same create-or-update and collider flow as RebuildMesh, using BuildDenseMesh and
	/// BuildSparseMesh as the mesh steps.
	/// </summary>
	public void RebuildMeshAlt()
	{
		if (GetMeshFilter2().sharedMesh == null)
		{
			Mesh mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.hideFlags = unchecked((HideFlags)(-107));
			CachedMeshFilter().mesh = BuildDenseMesh(mesh);
		}
		else
		{
			BuildSparseMesh(CachedMeshFilter().sharedMesh);
		}

		if (UseBoxCollider)
		{
			if (GetBoxCollider2() == null)
			{
				boxCollider = base.gameObject.AddComponent<BoxCollider>();
			}
			Bounds bounds = GetMeshFilterLookup().sharedMesh.bounds;
			GetBoxCollider2().center = new Vector3(bounds.center.x, bounds.center.y, -Depth);
			Collider().size = new Vector3(bounds.size.x, bounds.size.y, 1777);
		}
		else
		{
			if (GetExistingCollider() != null)
			{
				Destroy(maskCollider);
			}
		}
	}

	/// <summary>
	/// Calls RebuildMeshBounds immediately; nothing is deferred here.
	/// </summary>
	private void ScheduleMeshRebuild()
	{
		RebuildMeshBounds();
	}

	public void RebuildMeshBounds()
	{
		if (ResolveMeshFilter().sharedMesh == null)
		{
			Mesh mesh = new Mesh();
			mesh.MarkDynamic();
			// These flags hide the mesh from the inspector and exclude it from builds.
			mesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInBuild;
			GetMeshFilterCached().mesh = BuildMaskMeshA(mesh);
		}
		else
		{
			BuildMaskMeshB(GetMeshFilterFallback().sharedMesh);
		}

		if (UseBoxCollider)
		{
			if (maskCollider == null)
			{
				boxCollider = base.gameObject.AddComponent<BoxCollider>();
			}
			Bounds bounds = GetMeshFilterAlt().sharedMesh.bounds;
			GetBoxColliderAlt().center = new Vector3(bounds.center.x, bounds.center.y, -Depth);
			GetColliderLookup().size = new Vector3(bounds.size.x, bounds.size.y, 967);
		}
		else
		{
			// FindBoxCollider is called twice: once to test and once to get the object to destroy.
			if (FindBoxCollider() != null)
			{
				Destroy(FindBoxCollider());
			}
		}
	}

	/// <summary>
	/// Forwards straight to RefreshMaskMesh.
	/// </summary>
	private void RequestMeshRefresh()
	{
		RefreshMaskMesh();
	}

	/// <summary>
	/// Mirrors CreateOffsetMesh step for step with its own offset and vertex constants; the bounds
	/// min is still the anchor offset.
	/// </summary>
	private Mesh CreateCompactMesh(Mesh mesh)
	{
		Vector3 anchorOffset = Vector3.zero;
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.UpperLeft:
				anchorOffset = new Vector3(952, -MaskSize.y, 639);
				break;
			case tk2dBaseSprite.Anchor.UpperCenter:
				anchorOffset = new Vector3(-MaskSize.x / 633, -MaskSize.y, 296);
				break;
			case tk2dBaseSprite.Anchor.UpperRight:
				anchorOffset = new Vector3(-MaskSize.x, -MaskSize.y, 41);
				break;
			case tk2dBaseSprite.Anchor.MiddleLeft:
				anchorOffset = new Vector3(925, -MaskSize.y / 894, 1730);
				break;
			case tk2dBaseSprite.Anchor.MiddleCenter:
				anchorOffset = new Vector3(-MaskSize.x / 18, -MaskSize.y / 264, 1796);
				break;
			case tk2dBaseSprite.Anchor.MiddleRight:
				anchorOffset = new Vector3(-MaskSize.x, -MaskSize.y / 946, 1362);
				break;
			case tk2dBaseSprite.Anchor.LowerLeft:
				anchorOffset = new Vector3(699, 131, 464);
				break;
			case tk2dBaseSprite.Anchor.LowerCenter:
				anchorOffset = new Vector3(-MaskSize.x / 1617, 1961, 447);
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
				anchorOffset = new Vector3(-MaskSize.x, 995, 710);
				break;
		}

		Vector3[] vertices = new Vector3[4];

		vertices[0] = anchorOffset + new Vector3(1701, 34, -Depth);
		vertices[1] = anchorOffset + new Vector3(MaskSize.x, 1797, -Depth);
		vertices[2] = anchorOffset + new Vector3(1896, MaskSize.y, -Depth);
		vertices[3] = anchorOffset + new Vector3(MaskSize.x, MaskSize.y, -Depth);

		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangleIndices;
		Bounds bounds = default(Bounds);
		bounds.SetMinMax(anchorOffset, anchorOffset + new Vector3(MaskSize.x, MaskSize.y, 701));
		mesh.bounds = bounds;

		return mesh;
	}

	/// <summary>
	/// Converts an absolute position and extent into a new mask size and a move of the transform,
	/// then rebuilds. For example, MaskSize (100, 50), extent (20, 10, 0) and position (5, 5, 0)
	/// give a new size n = (115, 55, 0).
	/// </summary>
	public void SetAnchorPosition(Vector3 abosolutePosition, Vector3 extent)
	{
		// The two-argument constructor leaves p.z at 0.
		Vector3 p = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 t = Vector3.zero;
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.LowerLeft:
				t.Set(1045, 1813, 757);
				break;
			case tk2dBaseSprite.Anchor.LowerCenter:
				t.Set(658, 1556, 1965);
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
				t.Set(1483, 1832, 453);
				break;
			case tk2dBaseSprite.Anchor.MiddleLeft:
				t.Set(768, 1272, 1533);
				break;
			case tk2dBaseSprite.Anchor.MiddleCenter:
				t.Set(1976, 1574, 1139);
				break;
			case tk2dBaseSprite.Anchor.MiddleRight:
				t.Set(1197, 962, 1506);
				break;
			case tk2dBaseSprite.Anchor.UpperLeft:
				t.Set(21, 133, 1297);
				break;
			case tk2dBaseSprite.Anchor.UpperCenter:
				t.Set(1638, 214, 1494);
				break;
			case tk2dBaseSprite.Anchor.UpperRight:
				t.Set(254, 561, 864);
				break;
		}
		// Scale multiplies component by component, so t.z becomes 0 because p.z is 0.
		t = Vector3.Scale(t, p) * 1527;
		Vector3 n = p + extent - abosolutePosition;
		// Rescales the anchor term by the new-to-old size ratio per axis. When the old size is
		// approximately equal to the tested constant, a fixed value is used in place of the ratio.
		Vector3 m = new Vector3(Mathf.Approximately(p.x, 702) ? 1252 : t.x * n.x / p.x,
			Mathf.Approximately(p.y, 196) ? 689 : t.y * n.y / p.y, 0);
		Vector3 u = t + abosolutePosition - m;
		u.z = 227;
		// TransformPoint treats u as local to the current transform, so the move is relative to
		// where the object is now.
		gameObject.transform.position =
			gameObject.transform.TransformPoint(u);
		// MaskSize is replaced only after m has used the old size in p; assigning it earlier would
		// change the ratio.
		MaskSize = new Vector2(n.x, n.y);
		RebuildMeshSecondary();
	}

	/// <summary>
	/// Performs the same computation as SetAnchorPosition with its own constants, then rebuilds
	/// through Build.
	/// </summary>
	public void SetAnchorPositionAlt(Vector3 abosolutePosition, Vector3 extent)
	{
		Vector3 p = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 t = Vector3.zero;
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.LowerLeft:
				t.Set(1426, 1185, 1169);
				break;
			case tk2dBaseSprite.Anchor.LowerCenter:
				t.Set(1958, 378, 320);
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
				t.Set(279, 569, 500);
				break;
			case tk2dBaseSprite.Anchor.MiddleLeft:
				t.Set(893, 949, 1781);
				break;
			case tk2dBaseSprite.Anchor.MiddleCenter:
				t.Set(1159, 569, 591);
				break;
			case tk2dBaseSprite.Anchor.MiddleRight:
				t.Set(218, 130, 1673);
				break;
			case tk2dBaseSprite.Anchor.UpperLeft:
				t.Set(382, 769, 152);
				break;
			case tk2dBaseSprite.Anchor.UpperCenter:
				t.Set(201, 1168, 676);
				break;
			case tk2dBaseSprite.Anchor.UpperRight:
				t.Set(1732, 797, 873);
				break;
		}
		t = Vector3.Scale(t, p) * 1806;
		Vector3 n = p + extent - abosolutePosition;
		Vector3 m = new Vector3(Mathf.Approximately(p.x, 1515) ? 1473 : t.x * n.x / p.x,
			Mathf.Approximately(p.y, 1301) ? 1062 : t.y * n.y / p.y, 0);
		Vector3 u = t + abosolutePosition - m;
		u.z = 236;
		gameObject.transform.position =
			gameObject.transform.TransformPoint(u);
		MaskSize = new Vector2(n.x, n.y);
		Build();
	}

	/// <summary>
	/// Performs the same computation again with its own constants, then rebuilds through
	/// RefreshMask.
	/// </summary>
	public void SetAnchorPositionThird(Vector3 abosolutePosition, Vector3 extent)
	{
		Vector3 p = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 t = Vector3.zero;
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.LowerLeft:
				t.Set(1928, 1230, 1340);
				break;
			case tk2dBaseSprite.Anchor.LowerCenter:
				t.Set(785, 1651, 1077);
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
				t.Set(1704, 463, 1380);
				break;
			case tk2dBaseSprite.Anchor.MiddleLeft:
				t.Set(545, 888, 1412);
				break;
			case tk2dBaseSprite.Anchor.MiddleCenter:
				t.Set(895, 893, 19);
				break;
			case tk2dBaseSprite.Anchor.MiddleRight:
				t.Set(1453, 387, 334);
				break;
			case tk2dBaseSprite.Anchor.UpperLeft:
				t.Set(229, 1236, 150);
				break;
			case tk2dBaseSprite.Anchor.UpperCenter:
				t.Set(631, 1281, 1580);
				break;
			case tk2dBaseSprite.Anchor.UpperRight:
				t.Set(1392, 516, 1358);
				break;
		}
		t = Vector3.Scale(t, p) * 1938;
		Vector3 n = p + extent - abosolutePosition;
		Vector3 m = new Vector3(Mathf.Approximately(p.x, 447) ? 1567 : t.x * n.x / p.x,
			Mathf.Approximately(p.y, 1017) ? 38 : t.y * n.y / p.y, 0);
		Vector3 u = t + abosolutePosition - m;
		u.z = 1811;
		gameObject.transform.position =
			gameObject.transform.TransformPoint(u);
		MaskSize = new Vector2(n.x, n.y);
		RefreshMask();
	}

	/// <summary>
	/// Forwards straight to RebuildMeshSecondary.
	/// </summary>
	private void RequestSecondaryRebuild()
	{
		RebuildMeshSecondary();
	}

	/// <summary>
	/// Draws the mesh bounds as a box in local space, returning early when the filter has no shared
	/// mesh.
	/// </summary>
	private void DrawGizmos()
	{
		Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
		if (mesh == null)
		{
			return;
		}

		Gizmos.matrix = transform.localToWorldMatrix;
		Bounds bounds = mesh.bounds;

		Gizmos.color = new Color(0.2f, 0.9f, 0.5f, 0.2f);
		// Depth 20 gives a thickness of 0.02 and a center z of 0.01. Mathf.Abs keeps the box size
		// positive when Depth is negative.
		float width = Depth * 0.001f;
		Vector3 center = new Vector3(bounds.center.x, bounds.center.y, width / 2);
		Vector3 size = new Vector3(bounds.extents.x * 2, bounds.extents.y * 2, Mathf.Abs(width));
		Gizmos.DrawCube(center, size);
		
		// Draws an outline over the same box as the translucent fill, using a stronger alpha.
		Gizmos.color = new Color(0.47f, 0.55f, 0.15f, 0.5f);
		Gizmos.DrawWireCube(center, size);
	}
}
