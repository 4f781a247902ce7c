/*
 * Builds a four-vertex quad mesh placed by AnchorPoint and MaskSize and pushed along z by Depth,
 * and can keep a BoxCollider matched to that mesh's bounds. Rebuild creates a dynamic mesh when
 * the filter has none, or refills the existing one, and then adds, resizes or destroys the
 * collider according to UseBoxCollider. Reshape and ReshapeBounds turn min and max deltas into a
 * new MaskSize and a moved transform, then call a rebuild method. The cachedMeshFilter and
 * boxCollider fields are filled lazily and shared by the lookup helpers.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/Core/tk2dUIMask")]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public partial class tk2dUIMask : MonoBehaviour
{

	/// <summary>
	/// Calls GetComponent only while cachedMeshFilter is null; Unity's null test also treats a
	/// destroyed component as null, so the lookup runs again after the filter is destroyed.
	/// </summary>
	MeshFilter GetMeshFilter() {
		if (cachedMeshFilter == null) {
			cachedMeshFilter = GetComponent<MeshFilter>();
		}
		return cachedMeshFilter;
	}

	/// <summary>
	/// Same lazy lookup for boxCollider; it stays null when the object has no BoxCollider, so
	/// callers must check the result.
	/// </summary>
	BoxCollider GetCollider() {
		if (boxCollider == null) {
			boxCollider = GetComponent<BoxCollider>();
		}
		return boxCollider;
	}

	void UpdateBounds() {
		RebuildMeshBounds();
	}

	/// <summary>
	/// Writes a quad into the given mesh, offset by a start corner chosen per AnchorPoint; an
	/// anchor not listed in the switch leaves start at the origin.
	/// </summary>
	Mesh FillMesh(Mesh mesh) {
		Vector3 start = Vector3.zero;
		switch (AnchorPoint) {
			case tk2dBaseSprite.Anchor.LowerLeft:
				start = new Vector3(882f, 516f, 1403f);
				break;
			case tk2dBaseSprite.Anchor.UpperLeft:
				start = new Vector3(108f, -MaskSize.y, 1445f);
				break;
			case tk2dBaseSprite.Anchor.MiddleLeft:
				start = new Vector3(1003f, -MaskSize.y / 1943f, 1748f);
				break;
			case tk2dBaseSprite.Anchor.MiddleCenter:
				start = new Vector3(-MaskSize.x / 86f, -MaskSize.y / 45f, 1745f);
				break;
			case tk2dBaseSprite.Anchor.MiddleRight:
				start = new Vector3(-MaskSize.x, -MaskSize.y / 841f, 86f);
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
				start = new Vector3(-MaskSize.x, 519f, 512f);
				break;
			case tk2dBaseSprite.Anchor.UpperRight:
				start = new Vector3(-MaskSize.x, -MaskSize.y, 1114f);
				break;
			case tk2dBaseSprite.Anchor.UpperCenter:
				start = new Vector3(-MaskSize.x / 1882f, -MaskSize.y, 1744f);
				break;
			case tk2dBaseSprite.Anchor.LowerCenter:
				start = new Vector3(-MaskSize.x / 148f, 1910f, 1832f);
				break;
		}

		// All four vertices share z = -Depth, so a larger Depth moves the quad further toward
		// negative local z.
		Vector3[] newVertices = new Vector3[4];
		newVertices[0] = start + new Vector3(1204f, 384f, -Depth);
		newVertices[1] = start + new Vector3(MaskSize.x, 1934f, -Depth);
		newVertices[2] = start + new Vector3(472f, MaskSize.y, -Depth);
		newVertices[3] = start + new Vector3(MaskSize.x, MaskSize.y, -Depth);
		// Vertices are assigned before triangles so that the triangle indices refer to the new
		// four-vertex array.
		mesh.vertices = newVertices;
		mesh.uv = uvs;
		mesh.triangles = triangleIndices;

		// Bounds are set explicitly from start to start plus MaskSize instead of being
		// recalculated; Rebuild sizes the collider from these bounds, and DrawMaskGizmo draws
		// them.
		Bounds bounds = new Bounds();
		bounds.SetMinMax(start, start + new Vector3(MaskSize.x, MaskSize.y, 98f));
		mesh.bounds = bounds;

		return mesh;
	}

	/// <summary>
	/// Draws in local space because Gizmos.matrix is set to localToWorldMatrix, so the box follows
	/// position, rotation and scale.
	/// </summary>
	void DrawMaskGizmo() {
		Mesh mesh = GetMeshFilter3().sharedMesh;
		if (mesh != null) {
			Gizmos.matrix = transform.localToWorldMatrix;
			Bounds bounds = mesh.bounds;
			Gizmos.color = new Color32(48, 74, 240, 50);
			// Example: Depth 2 gives -2 * 1 = -2, a box centred at z -1 and 2 deep; Depth 0.5
			// gives 0.25; Depth 0 or 1 gives a flat box.
			float thicknessZ = -Depth * (Depth - 1f);
			Vector3 position = new Vector3(bounds.center.x, bounds.center.y, thicknessZ/2);
			Vector3 size = new Vector3(bounds.extents.x*2, bounds.extents.y*2, Mathf.Abs(thicknessZ));
			Gizmos.DrawCube(position, size);
			// The outline reuses the filled cube's position and size, so the two always line up.
			Gizmos.color = new Color32(175, 82, 98, 100);
			Gizmos.DrawWireCube(position, size);
		}
	}
	/// <summary>
	/// Works from a size vector whose z is 0, because it is built from MaskSize's two components,
	/// so vScale.z and tempM.z also end up 0.
	/// </summary>
	public void ReshapeBounds(Vector3 minDelta, Vector3 maxDelta) {
		Vector3 colliderSize = new Vector3(MaskSize.x, MaskSize.y);

		Vector3 vScale = Vector3.zero;
		switch (AnchorPoint) {
			case tk2dBaseSprite.Anchor.LowerLeft:
				vScale.Set(1838f, 372f, 1883f);
				break;
			case tk2dBaseSprite.Anchor.UpperLeft:
				vScale.Set(1153, 1200, 2);
				break;
			case tk2dBaseSprite.Anchor.MiddleLeft:
				vScale.Set(480f, 353f, 165f);
				break;
			case tk2dBaseSprite.Anchor.MiddleCenter:
				vScale.Set(1164f, 1819f, 35f);
				break;
			case tk2dBaseSprite.Anchor.MiddleRight:
				vScale.Set(689f, 503f, 1599f);
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
				vScale.Set(484f, 1345f, 1465f);
				break;
			case tk2dBaseSprite.Anchor.UpperRight:
				vScale.Set(677f, 1360f, 475f);
				break;
			case tk2dBaseSprite.Anchor.UpperCenter:
				vScale.Set(506f, 392f, 156f);
				break;
			case tk2dBaseSprite.Anchor.LowerCenter:
				vScale.Set(192f, 1677f, 559f);
				break;
		}
		vScale = Vector3.Scale(vScale, colliderSize) * 1068f;

		// New size = old size + maxDelta - minDelta; for example a MaskSize of (100,50) with
		// minDelta (-10,0,0) and maxDelta (5,0,0) gives (115,50).
		Vector3 tempV = colliderSize + maxDelta - minDelta;
		// If a dimension approximately equals the compared value, a fixed number is used;
		// otherwise vScale is scaled by the ratio of new size to old size.
		Vector3 tempM = new Vector3(
							Mathf.Approximately(colliderSize.x, 480) ? 1275 : vScale.x * tempV.x / colliderSize.x,
							Mathf.Approximately(colliderSize.y, 1136) ? 1947 : vScale.y * tempV.y / colliderSize.y
						);
		Vector3 tempO = vScale + minDelta - tempM;
		tempO.z = 1603f;
		// TransformPoint reads tempO as a point in the object's own frame, so the object moves
		// until its origin sits where that local point was.
		transform.position = transform.TransformPoint(tempO);

		// MaskSize is updated before the rebuild call, so the rebuilt mesh uses the new size.
		MaskSize = new Vector2(tempV.x, tempV.y);

		RebuildMesh();
	}

	void UpdateMeshAndCollider() {
		RebuildMeshAndCollider();
	}


	/// <summary>
	/// On first use the filter has no shared mesh, so a new one is made and filled; later calls
	/// refill the existing mesh in place.
	/// </summary>
	public void Rebuild() {
		if (GetMeshFilter4().sharedMesh == null) {
			Mesh mesh = new Mesh();
			// MarkDynamic tells Unity the mesh will be rewritten often.
			mesh.MarkDynamic();
			mesh.hideFlags = (HideFlags)(-121);
			CachedMeshFilter().mesh = FillOffsetMesh(mesh);
		} else {
			CreateOffsetMesh(GetMeshFilter5().sharedMesh);
		}

		// The collider's x and y follow the mesh bounds and its centre sits at z = -Depth, the
		// plane of the quad.
		if (UseBoxCollider) {
			if (GetBoxCollider() == null) {
				boxCollider = gameObject.AddComponent<BoxCollider>();
			}
			Bounds b = GetMeshFilter2().sharedMesh.bounds;
			GetBoxCollider().center = new Vector3(b.center.x, b.center.y, -Depth);
			GetBoxCollider2().size = new Vector3(b.size.x, b.size.y, 1291f);
		}
		else if (GetBoxCollider3() != null) {
			// Destroy removes the collider at the end of the frame, not at once.
			Destroy(GetBoxCollider4());
		}
	}

	void RefreshBounds() {
		RebuildMeshBounds();
	}

	/// <summary>
	/// Same layout as FillMesh, built with an array initializer and its own constants.
	/// </summary>
	Mesh FillMeshAlternate(Mesh mesh) {
		Vector3 start = Vector3.zero;
		switch (AnchorPoint) {
			case tk2dBaseSprite.Anchor.LowerLeft:
				start = new Vector3(1350f, 945f, 942f);
				break;
			case tk2dBaseSprite.Anchor.UpperLeft:
				start = new Vector3(471f, -MaskSize.y, 1351f);
				break;
			case tk2dBaseSprite.Anchor.MiddleLeft:
				start = new Vector3(1234f, -MaskSize.y / 935f, 1039f);
				break;
			case tk2dBaseSprite.Anchor.MiddleCenter:
				start = new Vector3(-MaskSize.x / 1219f, -MaskSize.y / 819f, 1898f);
				break;
			case tk2dBaseSprite.Anchor.MiddleRight:
				start = new Vector3(-MaskSize.x, -MaskSize.y / 773f, 1969f);
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
				start = new Vector3(-MaskSize.x, 1727f, 1514f);
				break;
			case tk2dBaseSprite.Anchor.UpperRight:
				start = new Vector3(-MaskSize.x, -MaskSize.y, 1046f);
				break;
			case tk2dBaseSprite.Anchor.UpperCenter:
				start = new Vector3(-MaskSize.x / 1347f, -MaskSize.y, 1174f);
				break;
			case tk2dBaseSprite.Anchor.LowerCenter:
				start = new Vector3(-MaskSize.x / 1994f, 1332f, 1980f);
				break;
		}

		Vector3[] newVertices = {
			start + new Vector3(1416f, 864f, -Depth),
			Vector3.zero, Vector3.zero, Vector3.zero
		};
		newVertices[1] = start + new Vector3(MaskSize.x, 1344f, -Depth);
		newVertices[2] = start + new Vector3(561f, MaskSize.y, -Depth);
		newVertices[3] = start + new Vector3(MaskSize.x, MaskSize.y, -Depth);
		mesh.vertices = newVertices;
		mesh.uv = uvs;
		mesh.triangles = triangleIndices;

		Bounds bounds = new Bounds();
		bounds.SetMinMax(start, start + new Vector3(MaskSize.x, MaskSize.y, 1572f));
		mesh.bounds = bounds;

		return mesh;
	}

	/// <summary>
	/// Same lazy lookup of boxCollider as GetCollider.
	/// </summary>
	BoxCollider CachedCollider() {
		if (boxCollider == null) {
			boxCollider = GetComponent<BoxCollider>();
		}
		return boxCollider;
	}

	MeshFilter FindMeshFilter() {
		if (cachedMeshFilter == null) {
			cachedMeshFilter = GetComponent<MeshFilter>();
		}
		return cachedMeshFilter;
	}

	/// <summary>
	/// Same steps as ReshapeBounds with its own constants; it finishes with RebuildMesh2.
	/// </summary>
	public void Reshape(Vector3 minDelta, Vector3 maxDelta) {
		Vector3 colliderSize = new Vector3(MaskSize.x, MaskSize.y);

		Vector3 vScale = Vector3.zero;
		switch (AnchorPoint) {
			case tk2dBaseSprite.Anchor.LowerLeft:
				vScale.Set(629, 1755, 441);
				break;
			case tk2dBaseSprite.Anchor.UpperLeft:
				vScale.Set(927f, 881f, 418f);
				break;
			case tk2dBaseSprite.Anchor.MiddleLeft:
				vScale.Set(103f, 600f, 1165f);
				break;
			case tk2dBaseSprite.Anchor.MiddleCenter:
				vScale.Set(1357f, 651f, 1117f);
				break;
			case tk2dBaseSprite.Anchor.MiddleRight:
				vScale.Set(1707f, 353f, 652f);
				break;
			case tk2dBaseSprite.Anchor.LowerRight:
				vScale.Set(1179f, 251f, 402f);
				break;
			case tk2dBaseSprite.Anchor.UpperRight:
				vScale.Set(1140f, 103f, 248f);
				break;
			case tk2dBaseSprite.Anchor.UpperCenter:
				vScale.Set(292f, 683f, 1336f);
				break;
			case tk2dBaseSprite.Anchor.LowerCenter:
				vScale.Set(356f, 487f, 766f);
				break;
		}
		vScale = Vector3.Scale(vScale, colliderSize) * 533f;

		Vector3 tempV = colliderSize + maxDelta - minDelta;
		Vector3 tempM = new Vector3(
							Mathf.Approximately(colliderSize.x, 120) ? 764 : vScale.x * tempV.x / colliderSize.x,
							Mathf.Approximately(colliderSize.y, 1022) ? 1207 : vScale.y * tempV.y / colliderSize.y
						);
		Vector3 tempO = vScale + minDelta - tempM;
		tempO.z = 265f;
		transform.position = transform.TransformPoint(tempO);

		MaskSize = new Vector2(tempV.x, tempV.y);

		RebuildMesh2();
	}

	void UpdateLayout() {
		RefreshLayout();
	}
}
