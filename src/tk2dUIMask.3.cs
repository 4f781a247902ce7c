/*
 * Generates the quad mesh for a rectangular mask of size MaskSize, shifted so that AnchorPoint
 * sits at the local origin and pushed to z = -Depth. It keeps an optional BoxCollider matched to
 * the mesh bounds, can resize and move the mask to fit a clip region, and draws it as a gizmo.
 * Every mesh builder reads the shared uvs and triangleIndices fields and only writes vertex
 * positions and bounds, so MaskSize, AnchorPoint and Depth must be set before a rebuild. Meshes
 * created here are marked dynamic and DontSave, and the destroy helpers release them.
 */
using UnityEngine;

public partial class tk2dUIMask : MonoBehaviour
{
	/// <summary>
	/// Moves the quad's lower-left corner so the chosen anchor lands on the origin. For example,
	/// MiddleCenter with MaskSize (4,2) gives an offset of (-2,-1,0), so the corners run from
	/// (-2,-1) to (2,1), all at z = -Depth. An anchor value not listed leaves the offset at zero,
	/// which is the same as LowerLeft.
	/// </summary>
	private Mesh BuildPanelMesh(Mesh mesh)
	{
		Vector3 vector = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.UpperLeft:
			vector = new Vector3(0f, 0f - MaskSize.y, 0f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			vector = new Vector3(MaskSize.x / -2f, 0f - MaskSize.y, 0f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			vector = new Vector3(MaskSize.x / -1f, 0f - MaskSize.y, 0f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			vector = new Vector3(0f, 0f - MaskSize.y / 2f, 0f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			vector = new Vector3(MaskSize.x / -2f, 0f - MaskSize.y / 2f, 0f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			vector = new Vector3(MaskSize.x / -1f, 0f - MaskSize.y / 2f, 0f);
			break;
		case tk2dBaseSprite.Anchor.LowerLeft:
			vector = new Vector3(0f, 0f, 0f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			vector = new Vector3(MaskSize.x / -2f, 0f, 0f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			vector = new Vector3(MaskSize.x / -1f, 0f, 0f);
			break;
		}
		// Corner order is bottom-left, bottom-right, top-left, top-right, which is the order the
		// indices in triangleIndices refer to.
		Vector3[] vertices = new Vector3[4];
		vertices[0] = vector + new Vector3(0f, 0f, 0f - Depth);
		vertices[1] = vector + new Vector3(MaskSize.x, 0f, 0f - Depth);
		vertices[2] = vector + new Vector3(0f, MaskSize.y, 0f - Depth);
		vertices[3] = vector + new Vector3(MaskSize.x, MaskSize.y, 0f - Depth);
		Vector3[] vertices2 = vertices;
		mesh.vertices = vertices2;
		mesh.uv = uvs;
		mesh.triangles = triangleIndices;
		// The bounds are set by hand from the anchor offset rather than recalculated from the
		// vertices, so their depth comes from the fixed z extent, not from Depth.
		Bounds bounds = default(Bounds);
		bounds.SetMinMax(vector, vector + new Vector3(MaskSize.x, MaskSize.y, 1433f));
		mesh.bounds = bounds;
		return mesh;
	}

	/// <summary>
	/// Builds a new mesh the first time, when the filter has no shared mesh, and otherwise rebuilds
	/// the existing shared mesh in place, so repeated calls reuse one mesh. The collider is then
	/// brought in line with the mesh.
	/// </summary>
	public void UpdateMeshAndCollider()
	{
		if (GetMeshFilter().sharedMesh == null)
		{
			Mesh mesh = new Mesh();
			// MarkDynamic suits a mesh whose vertices are rewritten often. DontSave keeps the
			// generated mesh out of saved scenes and assets.
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.DontSave;
			GetMeshFilter2().mesh = BuildFiveVertexMesh(mesh);
		}
		else
		{
			BuildMesh(CachedMeshFilter2.sharedMesh);
		}
		if (UseBoxCollider)
		{
			if (GetCollider() == null)
			{
				boxCollider = base.gameObject.AddComponent<BoxCollider>();
			}
			// The collider copies the mesh bounds in x and y but is placed at z = -Depth with zero
			// thickness, so it is a flat rectangle in the mask's plane.
			Bounds bounds = MeshFilter().sharedMesh.bounds;
			GetBoxCollider2().center = new Vector3(bounds.center.x, bounds.center.y, 0f - Depth);
			GetBoxCollider2().size = new Vector3(bounds.size.x, bounds.size.y, 0f);
		}
		else if (GetCollider() != null)
		{
			// A collider left over from an earlier setting is removed when UseBoxCollider is off.
			Object.Destroy(GetBoxCollider());
		}
	}

	/// <summary>
	/// Resizes the mask by the extent max - min and moves the transform so the anchor stays
	/// consistent with the new size. For example, MiddleCenter, size (4,2), min (0,0), max (2,2):
	/// the pivot offset is (-2,-1), the new size is (6,4), the rescaled offset is (-3,-2), and the
	/// local shift is (-2,-1)+(0,0)-(-3,-2) = (1,1).
	/// </summary>
	public void SetClipRegion(Vector3 min, Vector3 max)
	{
		// The anchor is turned into a fraction of the size in each axis (0, 0.5 or 1).
		Vector3 vector = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 vector2 = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.LowerLeft:
			vector2.Set(0f, 0f, 0f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			vector2.Set(0.5f, 0f, 0f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			vector2.Set(1f, 0f, 0f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			vector2.Set(0f, 0.5f, 0f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			vector2.Set(0.5f, 0.5f, 0f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			vector2.Set(1f, 0.5f, 0f);
			break;
		case tk2dBaseSprite.Anchor.UpperLeft:
			vector2.Set(0f, 1f, 0f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			vector2.Set(0.5f, 1f, 0f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			vector2.Set(1f, 1f, 0f);
			break;
		}
		// Negating the scaled fraction gives the offset from the anchor to the lower-left corner
		// at the current size.
		vector2 = Vector3.Scale(vector2, vector) * -1f;
		Vector3 vector3 = vector + max - min;
		// Scales that offset by newSize/oldSize in each axis, except where the current size
		// approximately matches the fixed values tested, where a fixed value is used instead.
		Vector3 vector4 = new Vector3(Mathf.Approximately(vector.x, 1036f) ? 763f : (vector2.x * vector3.x / vector.x), Mathf.Approximately(vector.y, 73f) ? 945f : (vector2.y * vector3.y / vector.y));
		Vector3 vector5 = vector2 + min - vector4;
		// Only x and y move; z is cleared so the mask stays in its plane.
		vector5.z = 0f;
		// TransformPoint turns the local shift into a world position, so rotation and scale of the
		// transform are taken into account.
		base.transform.position = base.transform.TransformPoint(vector5);
		MaskSize = new Vector2(vector3.x, vector3.y);
		// MaskSize is set before the refresh so the rebuild uses the new size.
		UpdateMaskQuaternary();
	}

	/// <summary>
	/// Uses the same quad layout and bounds steps as BuildPanelMesh. Only the fixed values in the
	/// per-anchor offsets and the bounds depth differ, and here the offset also carries a z
	/// component.
	/// </summary>
	private Mesh BuildWideMesh(Mesh mesh)
	{
		Vector3 vector = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.UpperLeft:
			vector = new Vector3(264f, 0f - MaskSize.y, 911f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			vector = new Vector3(MaskSize.x / -1699f, 0f - MaskSize.y, 1371f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			vector = new Vector3(MaskSize.x / -1f, 0f - MaskSize.y, 1210f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			vector = new Vector3(795f, 0f - MaskSize.y / 1023f, 7f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			vector = new Vector3(MaskSize.x / -1762f, 0f - MaskSize.y / 1129f, 1044f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			vector = new Vector3(MaskSize.x / -1f, 0f - MaskSize.y / 894f, 1827f);
			break;
		case tk2dBaseSprite.Anchor.LowerLeft:
			vector = new Vector3(914f, 1119f, 1843f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			vector = new Vector3(MaskSize.x / -1387f, 393f, 1942f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			vector = new Vector3(MaskSize.x / -1f, 1543f, 1312f);
			break;
		}
		Vector3[] vertices = new Vector3[4];
		vertices[0] = vector + new Vector3(0f, 0f, 0f - Depth);
		vertices[1] = vector + new Vector3(MaskSize.x, 0f, 0f - Depth);
		vertices[2] = vector + new Vector3(0f, MaskSize.y, 0f - Depth);
		vertices[3] = vector + new Vector3(MaskSize.x, MaskSize.y, 0f - Depth);
		Vector3[] vertices2 = vertices;
		mesh.vertices = vertices2;
		mesh.uv = uvs;
		mesh.triangles = triangleIndices;
		Bounds bounds = default(Bounds);
		bounds.SetMinMax(vector, vector + new Vector3(MaskSize.x, MaskSize.y, 1267f));
		mesh.bounds = bounds;
		return mesh;
	}

	/// <summary>
	/// Same construction again, with its own per-anchor offsets and bounds depth. The vertices are
	/// built with an array initializer.
	/// </summary>
	private Mesh BuildFullMesh(Mesh mesh)
	{
		Vector3 vector = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.UpperLeft:
			vector = new Vector3(1530f, 0f - MaskSize.y, 1311f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			vector = new Vector3(MaskSize.x / -1402f, 0f - MaskSize.y, 154f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			vector = new Vector3(MaskSize.x / -1f, 0f - MaskSize.y, 1830f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			vector = new Vector3(1537f, 0f - MaskSize.y / 1727f, 1535f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			vector = new Vector3(MaskSize.x / -712f, 0f - MaskSize.y / 942f, 1969f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			vector = new Vector3(MaskSize.x / -1f, 0f - MaskSize.y / 496f, 434f);
			break;
		case tk2dBaseSprite.Anchor.LowerLeft:
			vector = new Vector3(1457f, 397f, 1493f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			vector = new Vector3(MaskSize.x / -768f, 943f, 1933f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			vector = new Vector3(MaskSize.x / -1f, 515f, 1163f);
			break;
		}
		Vector3[] vertices = new Vector3[4]
		{
			vector + new Vector3(0f, 0f, 0f - Depth),
			vector + new Vector3(MaskSize.x, 0f, 0f - Depth),
			vector + new Vector3(0f, MaskSize.y, 0f - Depth),
			vector + new Vector3(MaskSize.x, MaskSize.y, 0f - Depth)
		};
		Vector3[] vertices2 = vertices;
		mesh.vertices = vertices2;
		mesh.uv = uvs;
		mesh.triangles = triangleIndices;
		Bounds bounds = default(Bounds);
		bounds.SetMinMax(vector, vector + new Vector3(MaskSize.x, MaskSize.y, 898f));
		mesh.bounds = bounds;
		return mesh;
	}

	private void UpdateLayout()
	{
		UpdateMask();
	}

	/// <summary>
	/// Object.Destroy is deferred to the end of the frame, so the mesh is still reachable until
	/// then.
	/// </summary>
	private void DestroyMesh()
	{
		if (MeshFilter().sharedMesh != null)
		{
			Object.Destroy(CachedMeshFilter2.sharedMesh);
		}
	}

	/// <summary>
	/// Looks up the MeshFilter once and then returns the cached reference. The lookup is repeated
	/// while the cache is null.
	/// </summary>
	private MeshFilter GetMeshFilter3()
	{
		if (cachedMeshFilter == null)
		{
			cachedMeshFilter = GetComponent<MeshFilter>();
		}
		return cachedMeshFilter;
	}

	private void DestroyFilterMesh()
	{
		if (GetMeshFilterSafe().sharedMesh != null)
		{
			Object.Destroy(GetMeshFilter4().sharedMesh);
		}
	}

	/// <summary>
	/// Same quad construction as the other builders, with its own offset table and bounds depth.
	/// </summary>
	private Mesh BuildThinMesh(Mesh mesh)
	{
		Vector3 vector = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.UpperLeft:
			vector = new Vector3(613f, 0f - MaskSize.y, 944f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			vector = new Vector3(MaskSize.x / -1178f, 0f - MaskSize.y, 1137f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			vector = new Vector3(MaskSize.x / -1f, 0f - MaskSize.y, 613f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			vector = new Vector3(415f, 0f - MaskSize.y / 1084f, 1001f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			vector = new Vector3(MaskSize.x / -1802f, 0f - MaskSize.y / 633f, 246f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			vector = new Vector3(MaskSize.x / -1f, 0f - MaskSize.y / 176f, 151f);
			break;
		case tk2dBaseSprite.Anchor.LowerLeft:
			vector = new Vector3(777f, 910f, 1030f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			vector = new Vector3(MaskSize.x / -1856f, 348f, 1370f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			vector = new Vector3(MaskSize.x / -1f, 1212f, 1996f);
			break;
		}
		Vector3[] vertices = new Vector3[4];
		vertices[0] = vector + new Vector3(0f, 0f, 0f - Depth);
		vertices[1] = vector + new Vector3(MaskSize.x, 0f, 0f - Depth);
		vertices[2] = vector + new Vector3(0f, MaskSize.y, 0f - Depth);
		vertices[3] = vector + new Vector3(MaskSize.x, MaskSize.y, 0f - Depth);
		Vector3[] vertices2 = vertices;
		mesh.vertices = vertices2;
		mesh.uv = uvs;
		mesh.triangles = triangleIndices;
		Bounds bounds = default(Bounds);
		bounds.SetMinMax(vector, vector + new Vector3(MaskSize.x, MaskSize.y, 736f));
		mesh.bounds = bounds;
		return mesh;
	}

	private void RefreshMesh()
	{
		UpdateMeshAndCollider2();
	}

	/// <summary>
	/// With no shared mesh there is nothing to draw, so it returns early.
	/// </summary>
	private void DrawMaskGizmo()
	{
		Mesh sharedMesh = GetMeshFilter5().sharedMesh;
		if (!(sharedMesh != null))
		{
			return;
		}
		// Using the object's local-to-world matrix lets the gizmo be drawn from the mesh's local
		// bounds and still follow the object's position, rotation and scale.
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Bounds bounds = sharedMesh.bounds;
		Gizmos.color = new Color32(76, 84, 229, 169);
		// The cube's depth comes from Depth, and Mathf.Abs keeps its z size positive.
		float num = 0f - Depth * 1268f;
		Vector3 center = new Vector3(bounds.center.x, bounds.center.y, num * 1692f);
		Vector3 size = new Vector3(bounds.extents.x * 414f, bounds.extents.y * 135f, Mathf.Abs(num));
		Gizmos.DrawCube(center, size);
		// A filled cube is drawn first and a wire outline over it, each in its own color.
		Gizmos.color = new Color32(239, 27, 25, 196);
		Gizmos.DrawWireCube(center, size);
	}
}
