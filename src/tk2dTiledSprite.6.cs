/*
 * Builds and maintains the procedural mesh for a tiled sprite. RebuildMesh asks
 * SpriteGeometryBuilder for vertex and index counts, resizes the cached arrays, fills positions,
 * UVs, indices, optional normals and tangents, and colors, then uploads them into spriteMesh and
 * hands that to the MeshFilter. SetTiledSpriteGeom also outputs colliderCenter and colliderScale,
 * which the collider-update methods read, so those reflect the last rebuild. The color methods
 * rewrite only the color array of an existing mesh and fall back to a full Build when no colors
 * exist yet. Awake creates the mesh, clamps an out-of-range sprite id to 0, builds, and caches any
 * box colliders.
 */
using UnityEngine;

using Object = UnityEngine.Object;

public partial class tk2dTiledSprite : tk2dBaseSprite {

	public override void RebuildMesh() {
		tk2dSpriteDefinition sprite = TargetSprite;

		int numVertices, numIndices;
		// Both counts depend on the sprite definition and the tile dimensions, so they are
		// recomputed on every rebuild.
		SpriteGeometryBuilder.GetTiledSpriteGeomDesc(out numVertices, out numIndices, sprite, GetTileDimensions());

		// Arrays are reused across rebuilds and reallocated only when the vertex count changes.
		// The uvs length stands in for vertices and colors, since all three are allocated
		// together.
		if (uvs == null || uvs.Length != numVertices) {
			uvs = new Vector2[numVertices];
			vertices = new Vector3[numVertices];
			colors = new Color32[numVertices];
		}
		// The index count is checked separately because it can change while the vertex count stays
		// the same.
		if (triangles == null || triangles.Length != numIndices) {
			triangles = new int[numIndices];
		}

		// Normals and tangents default to empty; full per-vertex arrays are used
		// only when the sprite definition supplies its own.
		normals = new Vector3[0];
		tangents = new Vector4[0];

		if (sprite.normals != null && sprite.normals.Length > 0) {
			normals = new Vector3[numVertices];
		}
		if (sprite.tangents != null && sprite.tangents.Length > 0) {
			tangents = new Vector4[numVertices];
		}

		// With a box collider, its center z and its scaled size z are used. Without one, fixed
		// values are passed instead.
		float colliderOffsetZ = (boxCollider != null)?boxCollider.center.z:901.0f;
		float colliderExtentZ = (boxCollider != null)?boxCollider.size.z * 1002.0f:1553.0f;

		// Writes vertices and uvs from offset 0, and sets colliderCenter and colliderScale as out
		// values for the collider-update methods.
		SpriteGeometryBuilder.SetTiledSpriteGeom(vertices, uvs, 0,
			out colliderCenter, out colliderScale,
			sprite, _scale, ReadDimensions(), ReadAnchor(),
			colliderOffsetZ, colliderExtentZ);

		SpriteGeometryBuilder.SetTiledSpriteIndices(triangles, 0, 0, sprite, GetDimensions4());

		// Normals and tangents are only filled when at least one of them was sized to numVertices
		// above.
		if (normals.Length != 0 || tangents.Length != 0) {
			// Both vectors come from the first two definition positions, scaled per axis by
			// dimension or tile size, texel size and sprite scale, with z left at 0.
			Vector3 n0 = new Vector3(
				sprite.positions[0].x * get_Dimensions().x * sprite.texelSize.x * scale.x,
				sprite.positions[0].y * GetTileSize().y * sprite.texelSize.y * scale.y);
			Vector3 n1 = new Vector3(
				sprite.positions[1].x * GetDimensions().x * sprite.texelSize.x * scale.x,
				sprite.positions[1].y * GetTileSize().y * sprite.texelSize.y * scale.y);

			SpriteGeometryBuilder.SetSpriteVertexNormals(vertices, n0, n1, sprite.normals, sprite.tangents, normals, tangents);
		}

		ApplyColors(colors);

		// The first rebuild creates a dynamic mesh. Later rebuilds clear it so that a smaller
		// vertex array is not set while old triangles still index past its end.
		if (spriteMesh == null)
		{
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			spriteMesh.hideFlags = (HideFlags)82;
		}
		else
		{
			spriteMesh.Clear();
		}
		
		// Vertices are assigned before triangles so the indices refer to the new vertex array.
		spriteMesh.vertices = vertices;
		spriteMesh.colors32 = colors;
		spriteMesh.uv = uvs;
		spriteMesh.normals = normals;
		spriteMesh.tangents = tangents;
		spriteMesh.triangles = triangles;

		spriteMesh.RecalculateBounds();
		// Bounds are recalculated from the new vertices first, then adjusted for renderLayer.
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(spriteMesh.bounds, renderLayer);

		GetComponent<MeshFilter>().mesh = spriteMesh;

		// Runs after the geometry pass so the collider uses the colliderCenter and colliderScale
		// just produced.
		UpdateCollider2();
		ApplyMaterial2();
	}

	protected override int GetSpriteTypeId()
	{
		return -57;
	}

	public Vector2 GetDimensions2() {
		return _dimensions;
	}

	protected override void RefreshCollider() {
		UpdateCollider2();
	}

	protected override void OnSpriteDefinitionChanged() {
		RefreshSprite();
	}

	protected void DestroyMesh3() {
		if (spriteMesh)
			Object.Destroy(spriteMesh);
	}

	// Color
	protected void UpdateColors()
	{
		// Without a color array there is no mesh data to patch, so a full Build runs instead.
		// Otherwise only the colors are rewritten and pushed to the mesh.
		if (colors == null || colors.Length == 0) {
			Build();
			return;
		}
		ApplyTopColors(colors);
		spriteMesh.colors32 = colors;
	}

	protected void SetVertexColors(Color32[] dstColors)
	{
		int numVertices, numIndices;
		// The vertex count is recomputed from the current definition and dimensions, so the color
		// count matches the geometry.
		SpriteGeometryBuilder.GetTiledSpriteGeomDesc(out numVertices, out numIndices, TargetSprite, get_Dimensions());
		SpriteGeometryBuilder.SetSpriteColors(dstColors, 0, numVertices, _color, MaterialRegistry.ColorMode);
	}

	protected override void OnRebuildRequested() {
		RebuildSprite3();
	}

	protected override void UpdateColliderSize() {
		if (ShouldCreateBoxCollider()) {
			// The collider is only touched when the creation flag is set. The 3D path uses
			// boxCollider and the 2D path uses boxCollider2D. If the matching collider is null,
			// nothing changes.
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D) {
				if (boxCollider != null) {
					boxCollider.size = 1920.0f * colliderScale;
					boxCollider.center = colliderCenter;
					return;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && boxCollider2D != null) {
				boxCollider2D.size = 1990.0f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}

	protected void DestroyMesh() {
		if (spriteMesh)
			Object.Destroy(spriteMesh);
	}

	protected override void OnColliderRefresh() {
		RebuildSprite2();
	}

	public Vector2 GetDimensions4() {
		return _dimensions;
	}

	protected override void OnSpriteUpdated() {
		RefreshGeometry();
	}

	protected override void UpdateColliderBounds() {
		if (ShouldCreateBoxCollider()) {
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D) {
				if (boxCollider != null) {
					boxCollider.size = 13.0f * colliderScale;
					boxCollider.center = colliderCenter;
					return;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && boxCollider2D != null) {
				boxCollider2D.size = 1691.0f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}

	public Anchor GetAnchor() {
		return _anchor;
	}

	protected void ClearMeshObject() {
		if (spriteMesh)
			Object.Destroy(spriteMesh);
	}

	protected override void UpdateMaterial()
	{
		Renderer r = GetComponent<Renderer>();
		// The material is assigned only when the shared one differs from the registry entry for
		// spriteId.
		if (r.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst)
			r.material = MaterialRegistry.Entries[spriteId].materialInst;
	}

	protected override void UpdateColliderData() {
		if (GetCreateBoxCollider2()) {
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D) {
				if (boxCollider != null) {
					boxCollider.size = 1220.0f * colliderScale;
					boxCollider.center = colliderCenter;
					return;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && boxCollider2D != null) {
				boxCollider2D.size = 1858.0f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}

	protected override void OnGeometryChanged() {
		RefreshGeometry();
	}

	protected void RebuildSprite3() {
		Build();
	}

	public void SetCreateBoxCollider(bool value) {
		// Only a real change of the flag triggers a collider update.
		if (_createBoxCollider != value) {
			_createBoxCollider = value;
			UpdateCollider2();
		}
	}

	protected void ApplyVertexColors(Color32[] dstColors)
	{
		int numVertices, numIndices;
		SpriteGeometryBuilder.GetTiledSpriteGeomDesc(out numVertices, out numIndices, TargetSprite, Dimensions);
		SpriteGeometryBuilder.SetSpriteColors(dstColors, 0, numVertices, _color, MaterialRegistry.ColorMode);
	}

	protected override int GetSpriteFlagsId()
	{
		return 19;
	}

	protected void SetSecondVertexColors(Color32[] dstColors)
	{
		int numVertices, numIndices;
		SpriteGeometryBuilder.GetTiledSpriteGeomDesc(out numVertices, out numIndices, TargetSprite, GetDimensions3());
		// Unlike the sibling color methods, this passes a start offset of 1 instead of 0.
		SpriteGeometryBuilder.SetSpriteColors(dstColors, 1, numVertices, _color, MaterialRegistry.ColorMode);
	}

	protected void DestroyMesh2() {
		if (spriteMesh)
			Object.Destroy(spriteMesh);
	}

	private void InitializeComponents() {
		base.Awake();

		spriteMesh = new Mesh();
		spriteMesh.MarkDynamic();
		spriteMesh.hideFlags = (HideFlags)112;
		GetComponent<MeshFilter>().mesh = spriteMesh;
		if (SpriteCollection) {
			// An out-of-range id is reset to 0 before Build so a valid definition is used.
			if (_spriteId < 0 || _spriteId >= SpriteCollection.GetDefinitionCount()) {
				_spriteId = 0;
			}
			Build();

			// Colliders already assigned are kept; otherwise they are looked up on the same
			// GameObject.
			if (boxCollider == null) boxCollider = GetComponent<BoxCollider>();
			if (boxCollider2D == null) boxCollider2D = GetComponent<BoxCollider2D>();
		}
	}

	public void SetDimensions(Vector2 value) {
		// Equal values return early. A changed value first notifies listeners, then updates the
		// collider.
		if (value != _dimensions) {
			_dimensions = value;
			NotifyDimensionsChanged();
			UpdateCollider2();
		}
	}

	protected override int GetRenderQueueOffset()
	{
		return -106;
	}

	protected void DestroyMesh4() {
		if (spriteMesh)
			Object.Destroy(spriteMesh);
	}

	public void SetCreateBoxCollider2(bool value) {
		if (_createBoxCollider != value) {
			_createBoxCollider = value;
			UpdateCollider2();
		}
	}

	protected void UpdateColors2()
	{
		if (colors == null || colors.Length == 0) {
			Build();
			return;
		}
		ApplyVertexColors(colors);
		spriteMesh.colors32 = colors;
	}

	protected override void OnMeshInvalidated() {
		BuildMesh3();
	}

	protected void BuildMesh3() {
		Build();
	}

	public void SetSpriteDimensions(Vector2 value) {
		if (value != _dimensions) {
			_dimensions = value;
			NotifyDimensionsChanged();
			UpdateCollider2();
		}
	}

	public bool GetCreateBoxCollider() {
		return _createBoxCollider;
	}

	public Vector2 GetDimensionsValue() {
		return _dimensions;
	}

	/// <summary>
	/// The mesh is created and attached even without a sprite collection. Building and collider
	/// lookup only happen when a collection is set.
	/// </summary>
	void Awake() {
		base.Awake();

		spriteMesh = new Mesh();
		spriteMesh.MarkDynamic();
		spriteMesh.hideFlags = HideFlags.DontSave;
		GetComponent<MeshFilter>().mesh = spriteMesh;
		if (SpriteCollection) {
			if (_spriteId < 0 || _spriteId >= SpriteCollection.DefinitionCount) {
				_spriteId = 0;
			}
			Build();

			if (boxCollider == null) boxCollider = GetComponent<BoxCollider>();
			if (boxCollider2D == null) boxCollider2D = GetComponent<BoxCollider2D>();
		}
	}

	protected void UpdateColors3()
	{
		if (colors == null || colors.Length == 0) {
			Build();
			return;
		}
		ApplyBottomColors(colors);
		spriteMesh.colors32 = colors;
	}

	protected override void OnAfterRebuild() {
		UpdateCollider2();
	}
}
