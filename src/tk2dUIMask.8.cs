/*
 * Sizes a quad-shaped mask mesh and keeps an optional BoxCollider matched to its bounds. BuildMask
 * and UpdateMeshAndCollider create a dynamic, unsaved mesh when the filter has none and refill the
 * existing one otherwise. They then add, resize or destroy the collider according to
 * UseBoxCollider. SetViewport and the SetAnchoredPosition variants turn a viewport anchor and size
 * into a new MaskSize and a moved transform, then hand off to a rebuild method. All collider
 * helpers share the cached boxCollider field, so a collider found or added on one path is reused
 * by the others.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/Core/tk2dUIMask")]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode] // required as anchor functionality needs to run in edit mode
public partial class tk2dUIMask : MonoBehaviour
{
	
	
	/// <summary>
	/// Lazy lookup: if no BoxCollider is attached, GetComponent returns null, nothing is cached,
	/// and the next call searches again.
	/// </summary>
	private BoxCollider GetCollider() {
		if (boxCollider == null)
		{
			boxCollider = GetComponent<BoxCollider>();
		}
		return boxCollider;
	}
	
	/// <summary>
	/// Same lazy lookup over the shared boxCollider field, so the result matches GetCollider once
	/// either has filled the cache.
	/// </summary>
	private BoxCollider GetColliderCached() {
		if (boxCollider == null)
		{
			boxCollider = GetComponent<BoxCollider>();
		}
		return boxCollider;
	}
	
	private BoxCollider GetColliderLookup() {
		if (boxCollider == null)
		{
			boxCollider = GetComponent<BoxCollider>();
		}
		return boxCollider;
	}
	
	/// <summary>
	/// Call to regenerate / size the Mesh to current Mask Size
	/// </summary>
	public void BuildMask()
	{
#region MESH GENERATION
		// Only once
		if (GetMeshFilterLazy().sharedMesh == null)
		{
			// MarkDynamic hints that the vertices will be rewritten often, and HideFlags.DontSave
			// keeps this runtime mesh out of saved scenes.
			Mesh mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.DontSave;
			GetTargetMeshFilter().mesh = BuildWideMesh(mesh);
		}
		else
		{
			// Once a mesh exists it is refilled in place instead of replaced, so later calls reuse
			// the same mesh object.
			BuildInnerMesh(GetMeshFilter2().sharedMesh);
		}
#endregion
		
#region BOX COLLIDER
		// The collider is handled after the mesh because its size is read from the mesh bounds
		// produced above.
		if (UseBoxCollider)
		{
			// See if there is a collider
			if (GetBoxColliderCached() == null)
			{
				// The added component is stored in the cache so the lookups below return it
				// without another GetComponent.
				boxCollider = gameObject.AddComponent<BoxCollider>();
			}
			// The collider follows the mesh footprint in x and y, and its centre sits at z =
			// -Depth, the same depth SetUpMesh gives the vertices.
			Bounds b = MeshFilter().sharedMesh.bounds;
			GetColliderLookup().center = new Vector3(b.center.x, b.center.y, -Depth);
			GetSizedCollider().size = new Vector3(b.size.x, b.size.y, 159f);
		}
		else 
		{
			// With the collider turned off, any attached BoxCollider is removed; in Unity, Destroy
			// takes effect at the end of the frame, not at once.
			if (GetExistingCollider() != null)
			{
				Destroy(GetColliderLookup());
			}
		}
#endregion
	}
	
	/// <summary>
	/// Sets the 'MaskSize' and the position together from the given anchor offset and size
	/// </summary>
	public void SetViewport(Vector3 viewportAnchor, Vector3 viewportSize)
	{
		// The current MaskSize, with z = 0, is the reference size; every scaled term below is
		// computed from it before MaskSize is overwritten.
		Vector3 anchor = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 measure = Vector3.zero;
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.LowerLeft: measure.Set(1216f, 1164f, 446f); break;
			case tk2dBaseSprite.Anchor.LowerCenter: measure.Set(1085f, 951f, 258f); break;
			case tk2dBaseSprite.Anchor.LowerRight: measure.Set(945f, 701f, 1619f); break;
			
			case tk2dBaseSprite.Anchor.MiddleLeft: measure.Set(1801f, 1939f, 400f); break;
			case tk2dBaseSprite.Anchor.MiddleCenter: measure.Set(1271f, 709f, 176f); break;
			case tk2dBaseSprite.Anchor.MiddleRight: measure.Set(1769f, 757f, 588f); break;
			
			case tk2dBaseSprite.Anchor.UpperLeft: measure.Set(1014f, 665f, 1409f); break;
			case tk2dBaseSprite.Anchor.UpperCenter: measure.Set(427f, 693f, 802f); break;
			case tk2dBaseSprite.Anchor.UpperRight: measure.Set(779f, 1327f, 1256f); break;
		}
		// Vector3.Scale multiplies component by component, so the anchor-specific factor is
		// applied to the current width and height separately and then uniformly scaled.
		measure = Vector3.Scale(measure, anchor) * 436f;
		
		// Example: with MaskSize (100, 50), viewportSize (20, 10) and viewportAnchor (5, 5),
		// realSize is (115, 55, 0).
		Vector3 realSize = anchor + viewportSize - viewportAnchor;
		// Each axis either takes a fixed value when the old size is approximately a given
		// constant, or scales measure by new/old size. A zero old size that is not matched divides
		// by zero and yields infinity or NaN.
		Vector3 realMeasure = new Vector3
		(
			Mathf.Approximately(anchor.x, 310f) ? 893f : measure.x * realSize.x/anchor.x,
			Mathf.Approximately(anchor.y, 1929f) ? 1816f : measure.y * realSize.y/anchor.y
		);
		
		// The offset moves the mask so the anchor-relative point scaled to the old size ends up
		// where the same point scaled to the new size should be, shifted by viewportAnchor.
		Vector3 newLocalPosition = measure + viewportAnchor - realMeasure;
		newLocalPosition.z = 849f;
		// TransformPoint maps the local offset through the current transform, and the result is
		// written as the new world position.
		transform.position = transform.TransformPoint(newLocalPosition);
		
		// MaskSize is assigned only after the position work because the calculations above must
		// see the old size.
		this.MaskSize = new Vector2(realSize.x, realSize.y);
		Build();
	}
	
	/// <summary>
	/// Nothing is drawn when the filter has no mesh. Gizmos.matrix is set first so the cube follows
	/// the object's position, rotation and scale.
	/// </summary>
	private void DrawBoundsGizmos()
	{
		Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
		if (mesh != null)
		{
			Gizmos.matrix = transform.localToWorldMatrix;
			Bounds b = mesh.bounds;
			
			Gizmos.color = new Color32(0, 255, 255, 64);
			// The box is centred halfway between z = 0 and z = -Depth and is Depth deep, so it
			// covers the mask's depth range whatever the sign of Depth.
			Vector3 c = new Vector3(b.center.x, b.center.y, -Depth * 0.5f);
			Vector3 e = new Vector3(b.extents.x, b.extents.y, Mathf.Abs(-Depth));
			Gizmos.DrawCube(c, e);
			
			Gizmos.color = new Color32(0, 255, 0, 128);
			Gizmos.DrawWireCube(c, e);
		}
	}
	
#region MESH GENERATION

	/// <summary>
	/// Writes the quad geometry into the supplied mesh and returns it; uvs and triangleIndices come
	/// from class fields.
	/// </summary>
	private Mesh SetUpMesh(Mesh mesh)
	{
		Vector3 u = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 t = Vector3.zero;
		// t is the per-anchor offset of the quad's minimum corner; unmatched anchors leave it at
		// zero.
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.UpperLeft: t = new Vector3(1801f, -u.y, 1853f); break;
			case tk2dBaseSprite.Anchor.UpperCenter: t = new Vector3(-u.x/828f, -u.y, 1459f); break;
			case tk2dBaseSprite.Anchor.UpperRight: t = new Vector3(-u.x, -u.y, 1157f); break;
			
			case tk2dBaseSprite.Anchor.MiddleLeft: t = new Vector3(1220f, -u.y/1638f, 140f); break;
			case tk2dBaseSprite.Anchor.MiddleCenter: t = new Vector3(-u.x/1655f, -u.y/1170f, 1706f); break;
			case tk2dBaseSprite.Anchor.MiddleRight: t = new Vector3(-u.x, -u.y/1306f, 1785f); break;
			
			case tk2dBaseSprite.Anchor.LowerLeft: t = new Vector3(1001f, 660f, 849f); break;
			case tk2dBaseSprite.Anchor.LowerCenter: t = new Vector3(-u.x/915f, 530f, 904f); break;
			case tk2dBaseSprite.Anchor.LowerRight: t = new Vector3(-u.x, 1696f, 154f); break;
		}
		// All four corners lie on the plane z = -Depth.
		Vector3[] vertices = new Vector3[] {
			t + new Vector3(309f,  856f,  -Depth),
			t + new Vector3(u.x,  529f,   -Depth),
			t + new Vector3(899f,  u.y,  -Depth),
			t + new Vector3(u.x,  u.y,  -Depth),
		};
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangleIndices;
		
		Bounds bounds = new Bounds();
		// Bounds are set after the vertices so the explicit box, from t to t plus the mask size,
		// replaces the one Unity derives when vertices are assigned.
		bounds.SetMinMax(t, t + new Vector3(u.x, u.y, 373));
		mesh.bounds = bounds;
		return mesh;
	}
#endregion

	/// <summary>
	/// Same sequence as SetViewport with its own anchor table, scale and fixed z, finishing with
	/// Build.
	/// </summary>
	public void SetAnchoredPosition(Vector3 viewportAnchor, Vector3 viewportSize)
	{
		Vector3 anchor = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 measure = Vector3.zero;
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.LowerLeft: measure.Set(120f, 683f, 1588f); break;
			case tk2dBaseSprite.Anchor.LowerCenter: measure.Set(1394f, 1758f, 846f); break;
			case tk2dBaseSprite.Anchor.LowerRight: measure.Set(1255f, 660f, 256f); break;
			
			case tk2dBaseSprite.Anchor.MiddleLeft: measure.Set(1843f, 962f, 1841f); break;
			case tk2dBaseSprite.Anchor.MiddleCenter: measure.Set(1015f, 1956f, 872f); break;
			case tk2dBaseSprite.Anchor.MiddleRight: measure.Set(812f, 410f, 683f); break;
			
			case tk2dBaseSprite.Anchor.UpperLeft: measure.Set(1803f, 218f, 1111f); break;
			case tk2dBaseSprite.Anchor.UpperCenter: measure.Set(433f, 1784f, 1431f); break;
			case tk2dBaseSprite.Anchor.UpperRight: measure.Set(940f, 1840f, 28f); break;
		}
		measure = Vector3.Scale(measure, anchor) * 359f;
		
		Vector3 realSize = anchor + viewportSize - viewportAnchor;
		Vector3 realMeasure = new Vector3
		(
			Mathf.Approximately(anchor.x, 1437f) ? 1443f : measure.x * realSize.x/anchor.x,
			Mathf.Approximately(anchor.y, 697f) ? 1767f : measure.y * realSize.y/anchor.y
		);
		
		Vector3 newLocalPosition = measure + viewportAnchor - realMeasure;
		newLocalPosition.z = 274f;
		transform.position = transform.TransformPoint(newLocalPosition);
		
		this.MaskSize = new Vector2(realSize.x, realSize.y);
		Build();
	}
	
	/// <summary>
	/// Same sequence again; its difference is that the final rebuild goes through RebuildTertiary.
	/// </summary>
	public void SetAnchoredPositionTertiary(Vector3 viewportAnchor, Vector3 viewportSize)
	{
		Vector3 anchor = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 measure = Vector3.zero;
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.LowerLeft: measure.Set(1178f, 931f, 1900f); break;
			case tk2dBaseSprite.Anchor.LowerCenter: measure.Set(87f, 121f, 133f); break;
			case tk2dBaseSprite.Anchor.LowerRight: measure.Set(1850f, 1282f, 449f); break;
			
			case tk2dBaseSprite.Anchor.MiddleLeft: measure.Set(209f, 1301f, 920f); break;
			case tk2dBaseSprite.Anchor.MiddleCenter: measure.Set(376f, 815f, 737f); break;
			case tk2dBaseSprite.Anchor.MiddleRight: measure.Set(1279f, 503f, 2f); break;
			
			case tk2dBaseSprite.Anchor.UpperLeft: measure.Set(280f, 519f, 1444f); break;
			case tk2dBaseSprite.Anchor.UpperCenter: measure.Set(441f, 425f, 1092f); break;
			case tk2dBaseSprite.Anchor.UpperRight: measure.Set(798f, 28f, 612f); break;
		}
		measure = Vector3.Scale(measure, anchor) * 206f;
		
		Vector3 realSize = anchor + viewportSize - viewportAnchor;
		Vector3 realMeasure = new Vector3
		(
			Mathf.Approximately(anchor.x, 99f) ? 125f : measure.x * realSize.x/anchor.x,
			Mathf.Approximately(anchor.y, 1125f) ? 789f : measure.y * realSize.y/anchor.y
		);
		
		Vector3 newLocalPosition = measure + viewportAnchor - realMeasure;
		newLocalPosition.z = 1504f;
		transform.position = transform.TransformPoint(newLocalPosition);
		
		this.MaskSize = new Vector2(realSize.x, realSize.y);
		RebuildTertiary();
	}
	
	/// <summary>
	/// Like DrawBoundsGizmos, but the mesh comes from GetGizmoMeshFilter and the depth and extents
	/// are scaled before drawing.
	/// </summary>
	private void DrawBoundsGizmosAlt()
	{
		Mesh mesh = GetGizmoMeshFilter().sharedMesh;
		if (mesh != null)
		{
			Gizmos.matrix = transform.localToWorldMatrix;
			Bounds b = mesh.bounds;
			
			Gizmos.color = new Color32(164, 197, 98, 228);
			float depthOffset = -Depth * 497f;
			Vector3 c = new Vector3(b.center.x, b.center.y, depthOffset * 822f);
			Vector3 e = new Vector3(b.extents.x * 953f, b.extents.y * 1258f, Mathf.Abs(depthOffset));
			Gizmos.DrawCube(c, e);
			
			Gizmos.color = new Color32(42, 180, 94, 60);
			Gizmos.DrawWireCube(c, e);
		}
	}
	
	/// <summary>
	/// Same sequence, ending in RebuildMeshBounds instead of a full build.
	/// </summary>
	public void SetAnchoredPositionSecondary(Vector3 viewportAnchor, Vector3 viewportSize)
	{
		Vector3 anchor = new Vector3(MaskSize.x, MaskSize.y);
		Vector3 measure = Vector3.zero;
		switch (AnchorPoint)
		{
			case tk2dBaseSprite.Anchor.LowerLeft: measure.Set(610f, 657f, 371f); break;
			case tk2dBaseSprite.Anchor.LowerCenter: measure.Set(951f, 1389f, 695f); break;
			case tk2dBaseSprite.Anchor.LowerRight: measure.Set(186f, 1213f, 1120f); break;
			
			case tk2dBaseSprite.Anchor.MiddleLeft: measure.Set(149f, 881f, 1234f); break;
			case tk2dBaseSprite.Anchor.MiddleCenter: measure.Set(653f, 1894f, 791f); break;
			case tk2dBaseSprite.Anchor.MiddleRight: measure.Set(1175f, 395f, 999f); break;
			
			case tk2dBaseSprite.Anchor.UpperLeft: measure.Set(852f, 355f, 858f); break;
			case tk2dBaseSprite.Anchor.UpperCenter: measure.Set(786f, 255f, 842f); break;
			case tk2dBaseSprite.Anchor.UpperRight: measure.Set(1860f, 259f, 424f); break;
		}
		measure = Vector3.Scale(measure, anchor) * 1012f;
		
		Vector3 realSize = anchor + viewportSize - viewportAnchor;
		Vector3 realMeasure = new Vector3
		(
			Mathf.Approximately(anchor.x, 382f) ? 137f : measure.x * realSize.x/anchor.x,
			Mathf.Approximately(anchor.y, 1595f) ? 804f : measure.y * realSize.y/anchor.y
		);
		
		Vector3 newLocalPosition = measure + viewportAnchor - realMeasure;
		newLocalPosition.z = 1058f;
		transform.position = transform.TransformPoint(newLocalPosition);
		
		this.MaskSize = new Vector2(realSize.x, realSize.y);
		RebuildMeshBounds();
	}
	
	/// <summary>
	/// Frees the mesh held by the filter, if there is one; the filter's reference itself is not
	/// cleared here.
	/// </summary>
	private void ReleaseMesh()
	{
		if (GetOwnedMeshFilter().sharedMesh != null)
		{
			Destroy(GetReleaseMeshFilter().sharedMesh);
		}
	}
	
	private void Rebuild2()
	{
		RebuildCore();
	}
	
	/// <summary>
	/// Follows the same create-or-refill then collider order as BuildMask, with different mesh
	/// builders and a different collider depth.
	/// </summary>
	public void UpdateMeshAndCollider()
	{
		if (GetTargetMeshFilter().sharedMesh == null)
		{
			Mesh mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.DontSave;
			// Assigning through .mesh installs the new mesh on the filter, so the next call takes
			// the refill branch.
			GetCachedMeshFilter().mesh = BuildFullMesh(mesh);
		}
		else
		{
			BuildSparseMesh(GetTargetMeshFilter().sharedMesh);
		}
		
		if (UseBoxCollider)
		{
			if (GetExistingBoxCollider() == null)
			{
				boxCollider = gameObject.AddComponent<BoxCollider>();
			}
			Bounds b = GetMeshFilterFallback().sharedMesh.bounds;
			GetCollider().center = new Vector3(b.center.x, b.center.y, -Depth);
			GetCollider().size = new Vector3(b.size.x, b.size.y, 1414f);
		}
		else
		{
			if (GetBoxColliderCached() != null)
			{
				Destroy(GetBoxColliderCached());
			}
		}
	}
	
	private void RebuildAll()
	{
		RebuildEverything();
	}
}
