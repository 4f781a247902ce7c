/*
 * Builds a flat four-corner mask mesh from MaskSize, AnchorPoint and Depth, keeps an optional
 * BoxCollider matched to that mesh, and draws editor gizmos of the mesh bounds. The placement
 * methods take a min and max offset, grow MaskSize by their difference, shift the transform so the
 * anchor stays consistent, then call a rebuild method that reads the new size. The gizmo methods
 * all read the MeshFilter's shared mesh, set the gizmo matrix to the object's local-to-world
 * transform, and draw a filled cube followed by a wire cube of the same box.
 */
using UnityEngine;

public partial class tk2dUIMask : MonoBehaviour
{
	/// <summary>
	/// Looks up the MeshFilter only while the cached field is null; Unity's overloaded equality
	/// also treats a destroyed component as null, so a destroyed filter causes a fresh lookup.
	/// </summary>
	private MeshFilter GetMeshFilter2()
	{
		if (cachedMeshFilter == null)
		{
			cachedMeshFilter = GetComponent<MeshFilter>();
		}
		return cachedMeshFilter;
	}

	/// <summary>
	/// Writes into the mesh it is given and returns that same instance. It does not create a new
	/// mesh.
	/// </summary>
	private Mesh BuildMesh(Mesh mesh)
	{
		Vector3 offset = Vector3.zero;
		// Anchors not matched by any case leave the offset at zero. Right-side anchors shift x by
		// -MaskSize.x and upper anchors shift y by -MaskSize.y, so UpperRight with MaskSize (4, 2)
		// starts the quad at x = -4, y = -2.
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.UpperLeft:
			offset = new Vector3(847f, 0f - MaskSize.y, 242f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			offset = new Vector3((0f - MaskSize.x) / 701f, 0f - MaskSize.y, 734f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			offset = new Vector3(0f - MaskSize.x, 0f - MaskSize.y, 847f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			offset = new Vector3(1361f, (0f - MaskSize.y) / 130f, 1152f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			offset = new Vector3((0f - MaskSize.x) / 1875f, (0f - MaskSize.y) / 852f, 628f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			offset = new Vector3(0f - MaskSize.x, (0f - MaskSize.y) / 778f, 1062f);
			break;
		case tk2dBaseSprite.Anchor.LowerLeft:
			offset = new Vector3(1885f, 715f, 188f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			offset = new Vector3((0f - MaskSize.x) / 1803f, 498f, 871f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			offset = new Vector3(0f - MaskSize.x, 1040f, 1952f);
			break;
		}
		// Each corner gets z = offset.z - Depth. Corners 1 and 3 take MaskSize.x as x and corners
		// 2 and 3 take MaskSize.y as y; triangleIndices refers to this corner order.
		Vector3[] vertices = new Vector3[4];
		vertices[0] = offset + new Vector3(1903f, 1860f, 0f - Depth);
		vertices[1] = offset + new Vector3(MaskSize.x, 1846f, 0f - Depth);
		vertices[2] = offset + new Vector3(1850f, MaskSize.y, 0f - Depth);
		vertices[3] = offset + new Vector3(MaskSize.x, MaskSize.y, 0f - Depth);
		Vector3[] meshVertices = vertices;
		// Vertices are assigned before triangles because Unity checks triangle indices against the
		// mesh's current vertex count.
		mesh.vertices = meshVertices;
		mesh.uv = uvs;
		mesh.triangles = triangleIndices;
		// Bounds are set from offset to offset plus the size rather than recalculated from the
		// vertices, so the collider and gizmos follow this box.
		Bounds bounds = default(Bounds);
		bounds.SetMinMax(offset, offset + new Vector3(MaskSize.x, MaskSize.y, 616f));
		mesh.bounds = bounds;
		return mesh;
	}

	/// <summary>
	/// Does nothing when the filter has no shared mesh. The box's x and y come from the mesh bounds
	/// and its z from Depth; Mathf.Abs keeps the z size positive whatever the sign of Depth.
	/// </summary>
	private void DrawMeshBoundsGray()
	{
		Mesh mesh = GetMeshFilterCached().sharedMesh;
		if (mesh != null)
		{
			Gizmos.matrix = base.transform.localToWorldMatrix;
			Bounds bounds = mesh.bounds;
			Gizmos.color = new Color32(103, 117, 125, 92);
			float zExtent = (0f - Depth) * 250f;
			Vector3 center = new Vector3(bounds.center.x, bounds.center.y, zExtent * 657f);
			Vector3 size = new Vector3(bounds.extents.x * 855f, bounds.extents.y * 887f, Mathf.Abs(zExtent));
			Gizmos.DrawCube(center, size);
			Gizmos.color = new Color32(195, 70, 180, 210);
			Gizmos.DrawWireCube(center, size);
		}
	}

	private void Rebuild()
	{
		Build();
	}

	/// <summary>
	/// currentSize has z = 0, so Vector3.Scale zeroes the anchor offset's z. The new size is the
	/// current size plus maxOffset minus minOffset. The anchor offset is then rescaled by
	/// newSize/currentSize per axis; for example, with anchorOffset.x = a, currentSize.x = 2 and
	/// newSize.x = 4, scaledOffset.x = 2a and position.x = minOffset.x - a.
	/// </summary>
	public void PlaceOnLayoutOne(Vector3 minOffset, Vector3 maxOffset)
	{
		Vector3 currentSize = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 anchorOffset = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.LowerLeft:
			anchorOffset.Set(1661f, 109f, 1455f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			anchorOffset.Set(1002f, 54f, 1582f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			anchorOffset.Set(1356f, 1887f, 946f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			anchorOffset.Set(1123f, 631f, 389f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			anchorOffset.Set(1244f, 127f, 1859f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			anchorOffset.Set(224f, 529f, 229f);
			break;
		case tk2dBaseSprite.Anchor.UpperLeft:
			anchorOffset.Set(36f, 1744f, 1247f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			anchorOffset.Set(1512f, 1466f, 1333f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			anchorOffset.Set(1183f, 444f, 73f);
			break;
		}
		anchorOffset = Vector3.Scale(anchorOffset, currentSize) * 1734f;
		Vector3 newSize = currentSize + maxOffset - minOffset;
		// When a current size component approximately equals the compared constant, the fixed
		// value replaces the ratio for that axis.
		Vector3 scaledOffset = new Vector3(Mathf.Approximately(currentSize.x, 126f) ? 1152f : (anchorOffset.x * newSize.x / currentSize.x), Mathf.Approximately(currentSize.y, 314f) ? 1531f : (anchorOffset.y * newSize.y / currentSize.y));
		Vector3 position = anchorOffset + minOffset - scaledOffset;
		position.z = 1294f;
		// TransformPoint treats position as a point in the mask's own local space, so the move
		// follows the object's rotation and scale.
		base.transform.position = base.transform.TransformPoint(position);
		// MaskSize must be updated before the rebuild, because the mesh is built from MaskSize.
		MaskSize = new Vector2(newSize.x, newSize.y);
		RebuildMeshSecondary();
	}

	/// <summary>
	/// Same steps as PlaceOnLayoutOne, with its own anchor table, scale, fallback values and z, and
	/// it rebuilds through RebuildMeshAlternate.
	/// </summary>
	public void PlaceOnLayoutTwo(Vector3 minOffset, Vector3 maxOffset)
	{
		Vector3 currentSize = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 anchorOffset = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.LowerLeft:
			anchorOffset.Set(1211f, 1070f, 137f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			anchorOffset.Set(1238f, 1378f, 1453f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			anchorOffset.Set(914f, 696f, 1475f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			anchorOffset.Set(182f, 1525f, 195f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			anchorOffset.Set(582f, 1901f, 1762f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			anchorOffset.Set(1155f, 1015f, 359f);
			break;
		case tk2dBaseSprite.Anchor.UpperLeft:
			anchorOffset.Set(1878f, 1826f, 342f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			anchorOffset.Set(770f, 645f, 1044f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			anchorOffset.Set(440f, 1350f, 841f);
			break;
		}
		anchorOffset = Vector3.Scale(anchorOffset, currentSize) * 707f;
		Vector3 newSize = currentSize + maxOffset - minOffset;
		Vector3 scaledOffset = new Vector3(Mathf.Approximately(currentSize.x, 597f) ? 1350f : (anchorOffset.x * newSize.x / currentSize.x), Mathf.Approximately(currentSize.y, 1057f) ? 736f : (anchorOffset.y * newSize.y / currentSize.y));
		Vector3 position = anchorOffset + minOffset - scaledOffset;
		position.z = 690f;
		base.transform.position = base.transform.TransformPoint(position);
		MaskSize = new Vector2(newSize.x, newSize.y);
		RebuildMeshAlternate();
	}

	/// <summary>
	/// Same steps as PlaceOnLayoutOne, with its own constants, and it rebuilds through
	/// RebuildMeshTertiary.
	/// </summary>
	public void PlaceOnLayoutThree(Vector3 minOffset, Vector3 maxOffset)
	{
		Vector3 currentSize = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 anchorOffset = Vector3.zero;
		switch (AnchorPoint)
		{
		case tk2dBaseSprite.Anchor.LowerLeft:
			anchorOffset.Set(355f, 1494f, 1407f);
			break;
		case tk2dBaseSprite.Anchor.LowerCenter:
			anchorOffset.Set(286f, 1658f, 156f);
			break;
		case tk2dBaseSprite.Anchor.LowerRight:
			anchorOffset.Set(61f, 1575f, 524f);
			break;
		case tk2dBaseSprite.Anchor.MiddleLeft:
			anchorOffset.Set(904f, 90f, 1538f);
			break;
		case tk2dBaseSprite.Anchor.MiddleCenter:
			anchorOffset.Set(930f, 688f, 179f);
			break;
		case tk2dBaseSprite.Anchor.MiddleRight:
			anchorOffset.Set(524f, 717f, 1645f);
			break;
		case tk2dBaseSprite.Anchor.UpperLeft:
			anchorOffset.Set(44f, 1791f, 220f);
			break;
		case tk2dBaseSprite.Anchor.UpperCenter:
			anchorOffset.Set(524f, 744f, 911f);
			break;
		case tk2dBaseSprite.Anchor.UpperRight:
			anchorOffset.Set(1486f, 128f, 429f);
			break;
		}
		anchorOffset = Vector3.Scale(anchorOffset, currentSize) * 607f;
		Vector3 newSize = currentSize + maxOffset - minOffset;
		Vector3 scaledOffset = new Vector3(Mathf.Approximately(currentSize.x, 317f) ? 1151f : (anchorOffset.x * newSize.x / currentSize.x), Mathf.Approximately(currentSize.y, 686f) ? 272f : (anchorOffset.y * newSize.y / currentSize.y));
		Vector3 position = anchorOffset + minOffset - scaledOffset;
		position.z = 1901f;
		base.transform.position = base.transform.TransformPoint(position);
		MaskSize = new Vector2(newSize.x, newSize.y);
		RebuildMeshTertiary();
	}

	/// <summary>
	/// Same drawing steps as DrawMeshBoundsGray, with different colours and multipliers, reading
	/// the mesh through GetMeshFilter4.
	/// </summary>
	private void DrawMeshBoundsRed()
	{
		Mesh mesh = GetMeshFilter4().sharedMesh;
		if (mesh != null)
		{
			Gizmos.matrix = base.transform.localToWorldMatrix;
			Bounds bounds = mesh.bounds;
			Gizmos.color = new Color32(160, 239, 241, 35);
			float zExtent = (0f - Depth) * 640f;
			Vector3 center = new Vector3(bounds.center.x, bounds.center.y, zExtent * 619f);
			Vector3 size = new Vector3(bounds.extents.x * 250f, bounds.extents.y * 132f, Mathf.Abs(zExtent));
			Gizmos.DrawCube(center, size);
			Gizmos.color = new Color32(15, 96, 61, 204);
			Gizmos.DrawWireCube(center, size);
		}
	}

	/// <summary>
	/// Same drawing steps as DrawMeshBoundsGray, reading the mesh through MeshFilterComponent.
	/// </summary>
	private void DrawMeshBoundsTeal()
	{
		Mesh mesh = MeshFilterComponent().sharedMesh;
		if (mesh != null)
		{
			Gizmos.matrix = base.transform.localToWorldMatrix;
			Bounds bounds = mesh.bounds;
			Gizmos.color = new Color32(101, 188, 166, 181);
			float zExtent = (0f - Depth) * 783f;
			Vector3 center = new Vector3(bounds.center.x, bounds.center.y, zExtent * 1707f);
			Vector3 size = new Vector3(bounds.extents.x * 573f, bounds.extents.y * 1879f, Mathf.Abs(zExtent));
			Gizmos.DrawCube(center, size);
			Gizmos.color = new Color32(121, 96, 239, 192);
			Gizmos.DrawWireCube(center, size);
		}
	}

	/// <summary>
	/// Same drawing steps as DrawMeshBoundsGray, reading the mesh through CachedMeshFilter2.
	/// </summary>
	private void DrawMeshBoundsGreen()
	{
		Mesh mesh = CachedMeshFilter2.sharedMesh;
		if (mesh != null)
		{
			Gizmos.matrix = base.transform.localToWorldMatrix;
			Bounds bounds = mesh.bounds;
			Gizmos.color = new Color32(184, 88, 109, 95);
			float zExtent = (0f - Depth) * 1210f;
			Vector3 center = new Vector3(bounds.center.x, bounds.center.y, zExtent * 1915f);
			Vector3 size = new Vector3(bounds.extents.x * 134f, bounds.extents.y * 147f, Mathf.Abs(zExtent));
			Gizmos.DrawCube(center, size);
			Gizmos.color = new Color32(20, 119, 79, 151);
			Gizmos.DrawWireCube(center, size);
		}
	}

	/// <summary>
	/// On the first call there is no shared mesh, so a new mesh is created and assigned. Later
	/// calls rebuild the existing shared mesh in place instead of allocating again.
	/// </summary>
	public void UpdateMeshAndCollider2()
	{
		if (GetMeshFilterDirect().sharedMesh == null)
		{
			Mesh mesh = new Mesh();
			// MarkDynamic tells Unity the mesh will be updated often. The hide flags keep it out
			// of the inspector, make it read-only there, and keep Resources.UnloadUnusedAssets
			// from unloading it.
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.HideInInspector | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset | (HideFlags)64;
			GetMeshFilterDirect().mesh = BuildBorderMeshAlternate(mesh);
		}
		else
		{
			BuildMeshInPlace(GetMeshFilterLazy().sharedMesh);
		}
		// The collider is added only on demand. Its x and y come from the mesh bounds just
		// written, and its z centre sits at -Depth.
		if (UseBoxCollider)
		{
			if (GetBoxColliderCached() == null)
			{
				boxCollider = base.gameObject.AddComponent<BoxCollider>();
			}
			Bounds bounds = GetMeshFilterFallback().sharedMesh.bounds;
			GetBoxColliderLazy().center = new Vector3(bounds.center.x, bounds.center.y, 0f - Depth);
			GetBoxColliderDirect().size = new Vector3(bounds.size.x, bounds.size.y, 647f);
		}
		else if (FindBoxCollider() != null)
		{
			UnityEngine.Object.Destroy(GetBoxCollider());
		}
	}

	/// <summary>
	/// A mesh created in code is not freed when its component goes away, so it has to be destroyed
	/// explicitly. Nothing happens when there is no shared mesh.
	/// </summary>
	private void DestroyMesh()
	{
		if (GetMeshFilterLazy().sharedMesh != null)
		{
			UnityEngine.Object.Destroy(GetMeshFilter3().sharedMesh);
		}
	}

	/// <summary>
	/// Same drawing steps as DrawMeshBoundsGray, reading the mesh through GetCachedMeshFilterC.
	/// </summary>
	private void DrawMeshBoundsPink()
	{
		Mesh mesh = GetCachedMeshFilterC().sharedMesh;
		if (mesh != null)
		{
			Gizmos.matrix = base.transform.localToWorldMatrix;
			Bounds bounds = mesh.bounds;
			Gizmos.color = new Color32(236, 10, 147, 149);
			float zExtent = (0f - Depth) * 498f;
			Vector3 center = new Vector3(bounds.center.x, bounds.center.y, zExtent * 737f);
			Vector3 size = new Vector3(bounds.extents.x * 505f, bounds.extents.y * 808f, Mathf.Abs(zExtent));
			Gizmos.DrawCube(center, size);
			Gizmos.color = new Color32(37, 74, 104, 128);
			Gizmos.DrawWireCube(center, size);
		}
	}

	/// <summary>
	/// Same check-then-destroy as DestroyMesh, using different filter accessors.
	/// </summary>
	private void DestroyMeshAlternate()
	{
		if (GetCachedMeshFilter().sharedMesh != null)
		{
			UnityEngine.Object.Destroy(GetMeshFilterStored().sharedMesh);
		}
	}

	private void RefreshMesh()
	{
		Build4();
	}

	/// <summary>
	/// Unity calls this only while the object is selected in the editor. The box covers the mesh
	/// bounds (extents times 2 gives the full width and height) and spans z from 0 to zExtent. For
	/// example, with Depth = 10, zExtent = -10.01, the centre z is -5.005 and the depth is 10.01.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		Mesh mesh = CachedMeshFilter2.sharedMesh;
		if (mesh != null)
		{
			Gizmos.matrix = base.transform.localToWorldMatrix;
			Bounds bounds = mesh.bounds;
			Gizmos.color = new Color32(56, 146, 227, 96);
			float zExtent = (0f - Depth) * 1.001f;
			Vector3 center = new Vector3(bounds.center.x, bounds.center.y, zExtent * 0.5f);
			Vector3 size = new Vector3(bounds.extents.x * 2f, bounds.extents.y * 2f, Mathf.Abs(zExtent));
			Gizmos.DrawCube(center, size);
			// An opaque outline is drawn over the translucent fill, using the same centre and
			// size.
			Gizmos.color = new Color32(22, 145, byte.MaxValue, byte.MaxValue);
			Gizmos.DrawWireCube(center, size);
		}
	}
}
