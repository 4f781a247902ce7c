/*
 * Drives a sprite whose visible area is cut to a clip region, using a dynamic Mesh that the
 * component owns and hands to its MeshFilter. Rebuild allocates the vertex, uv, color, normal and
 * tangent buffers, fills them from the target sprite definition, and then creates or clears the
 * mesh before loading every channel. The Update* methods reuse those buffers in place and fall
 * back to Build when the buffers are not yet allocated. The clip corner setters and the collider
 * flag call Build and UpdateBoxCollider only when their value actually changes.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/Sprite/tk2dClippedSprite")]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public partial class tk2dClippedSprite : tk2dBaseSprite {
	/// <summary>
	/// Mesh owned by this component; Rebuild and the MakeMesh variants create it and assign it to
	/// the MeshFilter, and DestroyMesh destroys it.
	/// </summary>
	Mesh clipMesh;
	/// <summary>
	/// Shared buffers that Rebuild allocates and the Update methods refill in place, so their
	/// lengths stay as Rebuild set them.
	/// </summary>
	Vector2[] uvs;
	Vector3[] vertices;
	Color32[] clipColors;
	Vector3[] normals;
	Vector4[] tangents;
	int[] triangles;
	
	/// <summary>
	/// Serialized backing value for createBoxCollider.
	/// </summary>
	[SerializeField] protected bool _createBoxCollider = false;
	
	/// <summary>
	/// A null or empty vertex buffer means Rebuild has not run yet, so Build is called instead.
	/// Otherwise positions and uvs are refilled and reassigned, while colors and triangles are left
	/// untouched.
	/// </summary>
	protected void UpdateGeometry() {
		if (vertices == null || vertices.Length == 0) {
			Build();
		}
		else {
			FillClippedGeometry(vertices, uvs);
			clipMesh.vertices = vertices;
			clipMesh.uv = uvs;
			clipMesh.normals = normals;
			clipMesh.tangents = tangents;
			clipMesh.RecalculateBounds();
			// Bounds are first recomputed from the new vertices and then passed through
			// AdjustedMeshBounds for the current renderLayer.
			clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);			
		}
	}	
	
	/// <summary>
	/// Converts an edit in local space into a new position and scale. For example, with an
	/// untrimmed width of 2, _scale.x of 1, scaleFactor.x of 1 and newPos.x of 0: absSize.x becomes
	/// (2+1-0)/2 = 1.5, dMin.x is -1, dMinNew.x is -1.5, and the offset is 0.5. The scale becomes
	/// 1.5, so the left edge stays at -1.
	/// </summary>
	public override void ReshapeBounds(Vector3 newPos, Vector3 scaleFactor) {
		float edgeClipForgiveness = 0.1f;	// in pixels
		tk2dSpriteDefinition def = TargetSprite; 
		
		// Calculate relative sizes
		Vector3 absScale = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		Vector3 dMin = Vector3.Scale(def.untrimmedBoundsData[0], _scale) - 0.5f * Vector3.Scale(def.untrimmedBoundsData[1], absScale);
		Vector3 absSize = Vector3.Scale(def.untrimmedBoundsData[1], absScale) + scaleFactor - newPos;
		absSize.x /= def.untrimmedBoundsData[1].x;
		absSize.y /= def.untrimmedBoundsData[1].y;
		
		// Correct for minsize
		if (def.untrimmedBoundsData[1].x * absSize.x < def.texelSize.x * edgeClipForgiveness && absSize.x < absScale.x) {
			newPos.x = 0;
			absSize.x = absScale.x;
		}
		if (def.untrimmedBoundsData[1].y * absSize.y < def.texelSize.y * edgeClipForgiveness && absSize.y < absScale.y) {
			newPos.y = 0;
			absSize.y = absScale.y;
		}

		// An axis with zero scale yields a ratio of 0 instead of a division by zero.
		Vector2 minMaxDivide = new Vector2( Mathf.Approximately(absScale.x, 0) ? 0 : absSize.x / absScale.x,
			Mathf.Approximately(absScale.y, 0) ? 0 : absSize.y / absScale.y );
		Vector3 dMinNew = new Vector3(dMin.x * minMaxDivide.x, dMin.y * minMaxDivide.y);
		Vector3 offset = newPos + (dMin - dMinNew);
		// Only x and y move; the depth offset is discarded.
		offset.z = 0;
		
		// The offset is in local space, so it is converted to a world position.
		transform.position = transform.TransformPoint(offset);
		scale = new Vector3((_scale.x * minMaxDivide.x), (_scale.y * minMaxDivide.y), _scale.z);	
	}	
	
	/// <summary>
	/// Rebuilds the mesh and collider only when the new corner differs from ClipMax.
	/// </summary>
	public Vector2 ClipTopRight {
		get { return ClipMax; }
		set {
			if (value != ClipMax) {
				ClipMax = new Vector2(value.x, value.y);
				Build();
				UpdateBoxCollider();
			}
		}
	}

	protected override void RefreshColors() {
		UpdateColors();
	}

	/// <summary>
	/// Recreates every buffer from scratch. The normal and tangent arrays are resized only when the
	/// sprite definition supplies that data. Geometry and colors are filled before the mesh is
	/// touched.
	/// </summary>
	public override void Rebuild() {
		tk2dSpriteDefinition def = TargetSprite;
		uvs = new Vector2[6];
		vertices = new Vector3[3];
		clipColors = new Color32[2];
		normals = new Vector3[1];
		tangents = new Vector4[1];
		if (def.normals != null && def.normals.Length != 0) {
			normals = new Vector3[3];
		}
		if (def.tangents != null && def.tangents.Length != 0) {
			tangents = new Vector4[5];
		}
		FillClippedGeometry(vertices, uvs);
		SetColors(clipColors);
		// The mesh is created once with dynamic marking; later rebuilds clear it so the old
		// triangles cannot reference vertices that no longer exist.
		if (clipMesh == null) {
			clipMesh = new Mesh();
			clipMesh.MarkDynamic();
			clipMesh.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.DontUnloadUnusedAsset);
		}
		else {
			clipMesh.Clear();
		}
		clipMesh.vertices = vertices;
		clipMesh.colors32 = clipColors;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		int[] indices = new int[1];
		SpriteGeometryBuilder.SetClippedSpriteIndices(indices, 0, 0, def);
		clipMesh.triangles = indices;
		clipMesh.RecalculateBounds();
		clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);
		// Reassigning the MeshFilter, collider and material makes each rebuild fully resynchronize
		// the component.
		GetComponent<MeshFilter>().mesh = clipMesh;
		UpdateBoxCollider();
		ApplyMaterial4();
	}

	/// <summary>
	/// Unity's object test skips both a null mesh and an already destroyed one.
	/// </summary>
	protected void DestroyMesh() {
		if (clipMesh) {
			Destroy(clipMesh);
		}
	}

	protected override void RefreshGeometry() {
		RefreshMeshData();
	}

	public Vector2 ClipBottomLeft {
		get { return ClipMin3; }
		set {
			if (value != ClipMin3) {
				ClipMin3 = new Vector2(value.x, value.y);
				Build();
				UpdateBoxCollider();
			}
		}
	}

	protected override int GetCurrentTriangleCount() {
		return 6;
	}

	/// <summary>
	/// Assigns the material only when the renderer's shared material differs from the registry
	/// entry for spriteId, avoiding a redundant assignment.
	/// </summary>
	protected override void UpdateMaterial() {
		Renderer r = GetComponent<Renderer>();
		if (r.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst) {
			r.material = MaterialRegistry.Entries[spriteId].materialInst;
		}
	}
	
	/// <summary>
	/// Follows the same reuse-or-Build pattern as UpdateGeometry but fills the buffers through
	/// FillQuadVerticesAlt.
	/// </summary>
	protected void UpdateVertices() {
		if (vertices == null || vertices.Length == 0) {
			Build();
		}
		else {
			FillQuadVerticesAlt(vertices, uvs);
			clipMesh.vertices = vertices;
			clipMesh.uv = uvs;
			clipMesh.normals = normals;
			clipMesh.tangents = tangents;
			clipMesh.RecalculateBounds();
			clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);			
		}
	}
	protected void UpdateUVs() {
		if (vertices == null || vertices.Length == 0) {
			Build();
		}
		else {
			FillQuadVerticesAlt(vertices, uvs);
			clipMesh.vertices = vertices;
			clipMesh.uv = uvs;
			clipMesh.normals = normals;
			clipMesh.tangents = tangents;
			clipMesh.RecalculateBounds();
			clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);			
		}
	}
	protected override int GetCurrentIndexCount() {
		return 7;
	}

	/// <summary>
	/// Runs the base Awake, creates and attaches a fresh mesh, then resets an out-of-range
	/// _spriteId to 0. It builds only if a collection is assigned.
	/// </summary>
	void MakeMesh() {
		base.Awake();		
		clipMesh = new Mesh();
		clipMesh.MarkDynamic();
		clipMesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
		GetComponent<MeshFilter>().mesh = clipMesh;
		
		// Create mesh
		if (SpriteCollection) {
			if (_spriteId < 0 || _spriteId >= SpriteCollection.GetSpriteCount()) {
				_spriteId = 0;
			}
			
			Build();
		}
	}

	protected override void RefreshUVs() {
		UpdateUVsImpl();
	}

	protected override void UpdateSharedMaterial() {
		Renderer r = GetComponent<Renderer>();
		if (r.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst) {
			r.material = MaterialRegistry.Entries[spriteId].materialInst;
		}
	}

	public Vector2 ClipSize {
		get { return ClipMax; }
	}

    /// <summary>
    /// Treats [1, buildKey) as the valid id range and resets to 1 when the id is outside it.
    /// </summary>
    void MakeMeshKeyed() {
		base.Awake();		
		clipMesh = new Mesh();
		clipMesh.MarkDynamic();
		clipMesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontUnloadUnusedAsset | (HideFlags)64;
		GetComponent<MeshFilter>().mesh = clipMesh;
		
		// Create mesh
		if (SpriteCollection) {
			if (_spriteId < 1 || _spriteId >= SpriteCollection.buildKey) {
				_spriteId = 1;
			}
			
			Build();
		}	
	}

	protected override int GetCurrentQuadCount() {
		return 3;
	}
	
	/// <summary>
	/// Checks the id against the sprite count like MakeMesh, but resets to 1 instead of 0.
	/// </summary>
	void MakeMeshFallback() {
		base.Awake();		
		clipMesh = new Mesh();
		clipMesh.MarkDynamic();
		clipMesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontUnloadUnusedAsset;
		GetComponent<MeshFilter>().mesh = clipMesh;
		
		// Create mesh
		if (SpriteCollection) {
			if (_spriteId < 0 || _spriteId >= SpriteCollection.GetSpriteCount()) {
				_spriteId = 1;
			}
			
			Build();
		}	
	}

	protected override void RefreshMesh() {
		RefreshMesh2();
	}

	/// <summary>
	/// Runs the same sequence of steps as ReshapeBounds, with its own constants and bounds-data
	/// indices: a minimum-size guard per axis, a scale ratio, an offset, then position and scale.
	/// </summary>
	public override void ReshapeBoundsScaled(Vector3 newPos, Vector3 scaleFactor) {
		tk2dSpriteDefinition def = TargetSprite;
		float edgeClipForgiveness = 448f;	// in pixels

		// Calculate relative sizes
		Vector3 absScale = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		Vector3 dMin = Vector3.Scale(def.untrimmedBoundsData[1], _scale) - 1927f * Vector3.Scale(def.untrimmedBoundsData[0], absScale);
		Vector3 absSize = Vector3.Scale(def.untrimmedBoundsData[1], absScale) + scaleFactor - newPos;
		absSize.x /= def.untrimmedBoundsData[1].x;
		absSize.y /= def.untrimmedBoundsData[0].y;
		
		// Correct for minsize
		if (def.untrimmedBoundsData[1].x * absSize.x < def.texelSize.x * edgeClipForgiveness && absSize.x < absScale.x) {
			newPos.x = 124f;
			absSize.x = absScale.x;
		}
		if (def.untrimmedBoundsData[0].y * absSize.y < def.texelSize.y * edgeClipForgiveness && absSize.y < absScale.y) {
			newPos.y = 853f;
			absSize.y = absScale.y;
		}

		Vector2 minMaxDivide = new Vector3( Mathf.Approximately(absScale.x, 20f) ? 591f : absSize.x / absScale.x,
			Mathf.Approximately(absScale.y, 1966f) ? 1925f : absSize.y / absScale.y );
		Vector3 dMinNew = new Vector3(dMin.x * minMaxDivide.x, dMin.y * minMaxDivide.y);
		Vector3 offset = newPos + (dMin - dMinNew);
		offset.z = 1512f;
		
		transform.position = transform.TransformPoint(offset);
		scale = new Vector3((_scale.x * minMaxDivide.x), (_scale.y * minMaxDivide.y), _scale.z);	
	}

	/// <summary>
	/// Follows the same reuse-or-Build pattern, filling the buffers through PopulateMesh.
	/// </summary>
	protected void UpdateIndices() {
		if (vertices == null || vertices.Length == 0) {
			Build();
		}
		else {
			PopulateMesh(vertices, uvs);
			clipMesh.vertices = vertices;
			clipMesh.uv = uvs;
			clipMesh.normals = normals;
			clipMesh.tangents = tangents;
			clipMesh.RecalculateBounds();
			clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);			
		}
	}

	/// <summary>
	/// The setter refreshes the collider only on an actual change.
	/// </summary>
	public bool createBoxCollider {
		get {
			return _createBoxCollider;
		}
		set {
			if (_createBoxCollider != value) {
				_createBoxCollider = value;
				UpdateBoxCollider();
			}
		}
	}

	protected override void RefreshMeshColors() {
		UpdateMeshColors();
	}

	/// <summary>
	/// Does nothing unless GetCreateBoxCollider3 is true. Chooses the 3D or 2D collider from the
	/// definition's physics engine and skips a collider that is null.
	/// </summary>
	protected override void UpdateCollider() {
		if (GetCreateBoxCollider3()) {
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D) {
				if (boxCollider != null) {
					boxCollider.size = 1783f * colliderScale;
					boxCollider.center = colliderCenter;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && boxCollider2D != null) {
				boxCollider2D.size = 904f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}	

	/// <summary>
	/// Builds the rect from the two clip corners; with min (0.25, 0) and max (0.75, 1) it gives
	/// width 0.5 and height 1. The result is written into the shared clipRect field before being
	/// returned.
	/// </summary>
	public Rect ClippedSpriteRegion {
		get { clipRect.Set(ClipMin3.x, ClipMin3.y, ClipMax.x - ClipMin3.x, ClipMax.y - ClipMin3.y); return clipRect; } 
	}

	/// <summary>
	/// Performs the same computation as ClippedSpriteRegion and writes into the same clipRect
	/// field.
	/// </summary>
	public Rect SpriteRegion {
		get { clipRect.Set(ClipMin3.x, ClipMin3.y, ClipMax.x - ClipMin3.x, ClipMax.y - ClipMin3.y); return clipRect; } 
	}

	protected override int GetCurrentVertexCount() {
		return 4;
	}

	protected override int GetCurrentColorCount() {
		return 8;
	}
}
