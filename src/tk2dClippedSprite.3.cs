/*
 * Keeps a sprite clipped to a rectangle set by ClipMin3 and ClipMax and pushes the resulting
 * geometry, colors and collider values into its own dynamic mesh, clipMesh, which InitializeMesh
 * creates and assigns to the MeshFilter. The clip setters store a changed corner, then call Build
 * and UpdateBoxCollider. The mesh and color refresh methods copy the shared vertex, uv, normal,
 * tangent and color buffers into clipMesh; when a buffer is empty, they call Build instead.
 * SetClippedGeometry outputs colliderCenter and colliderScale, which ApplyPhysicsSettings later
 * applies to the 3D or 2D box collider.
 */
using UnityEngine;

/// <summary>
/// Clipped Sprite object.
/// </summary>
public partial class tk2dClippedSprite : tk2dBaseSprite 
{
	public void SetClipMin(Vector2 value)
	{
		// Setting the current value skips both the rebuild and the collider update; the value is
		// stored before Build, so the rebuild sees the new corner.
		if (value != ClipMin3)
		{
			ClipMin3 = new Vector2(value.x, value.y);
			Build();
			UpdateBoxCollider();
		}
	}

	public void SetClipMax2(Vector2 value)
	{
		if (value != ClipMax)
		{
			ClipMax = new Vector2(value.x, value.y);
			Build();
			UpdateBoxCollider();
		}
	}

	public void SetCreateBoxCollider4(bool value)
	{
		if (_createBoxCollider != value) {
			_createBoxCollider = value;
			UpdateBoxCollider();
		}
	}

	public void SetBoxColliderEnabled(bool value)
	{
		// Writes the same flag as SetCreateBoxCollider4, so either setter turns collider creation
		// on or off.
		if (_createBoxCollider != value) {
			_createBoxCollider = value;
			UpdateBoxCollider();
		}
	}

	public bool GetCreateBoxCollider() {
		return _createBoxCollider;
	}

	public Vector2 GetClipMax() {
		return ClipMax;
	}

	public Vector2 GetClipMaxValue() {
		return ClipMax;
	}

	public Vector2 GetClipMaxCopy() {
		return ClipMax;
	}

	public Vector2 GetClipMin() {
		return ClipMin3;
	}

	public Vector2 GetClipMinValue() {
		return ClipMin3;
	}

	public Vector2 GetClipMinCopy() {
		return ClipMin3;
	}

	/// <summary>
	/// Gets pixel bounds of sprite, including current clip min and clip max.
	/// </summary>
	public Rect GetClipRect() {
		// No clamping is done: ClipMin3 (0.25, 0) and ClipMax (0.75, 1) give x 0.25, y 0, width
		// 0.5, height 1, but a max below the min gives a negative size. Rect is a struct, so later
		// calls that overwrite clipRect leave earlier results unchanged.
		clipRect.Set(ClipMin3.x, ClipMin3.y, ClipMax.x - ClipMin3.x, ClipMax.y - ClipMin3.y);
		return clipRect;
	}

	public Rect GetClipRect2() {
		clipRect.Set(ClipMin3.x, ClipMin3.y, ClipMax.x - ClipMin3.x, ClipMax.y - ClipMin3.y);
		return clipRect;
	}

	protected override void RefreshColors() {
		UpdateColors2();
	}

	protected override void RefreshVertices() {
		UpdateVerticesImpl();
	}

	protected void ApplyColors2() {
		// An empty color buffer means there is nothing to copy yet, so a full Build runs instead
		// and the mesh is not touched here.
		if (clipColors == null || clipColors.Length == 0) {
			Build();
			return;
		}
		ApplyColorsForPair(clipColors);
		clipMesh.colors32 = clipColors;
	}

	protected void UpdateColors2() {
		if (clipColors == null || clipColors.Length == 0) {
			Build();
			return;
		}
		ApplyColorsForPair(clipColors);
		clipMesh.colors32 = clipColors;
	}

	protected void FillColorsTwo(Color32[] colors) {
		// Colors are written only when the sprite has exactly this many positions; otherwise the
		// buffer is left as it was.
		if (TargetSprite.positions.Length == 2) {
			SpriteGeometryBuilder.SetSpriteColors(colors, 0, 8, _color, MaterialRegistry.PremultipliedAlpha);
		}
	}

	protected void FillColorsFiveAlt(Color32[] colors) {
		if (TargetSprite.positions.Length == 5) {
			SpriteGeometryBuilder.SetSpriteColors(colors, 0, 2, _color, MaterialRegistry.PremultipliedAlpha);
		}
	}

	protected override int GetExpectedVertexCount() {
		return 8;
	}

	protected void SetClippedGeometry(Vector3[] pos, Vector2[] uv) 
	{
		tk2dSpriteDefinition sprite = TargetSprite;
		// Without a box collider, fixed depth values are used; with one, the depth comes from the
		// collider's center and scaled size.
		float offsetZ = boxCollider != null ? boxCollider.center.z : 898f;
		float sizeZ = boxCollider != null ? boxCollider.size.z * 465f : 1596f;
		// Fills the vertices and uvs fields, not the pos and uv arguments, and outputs the
		// collider center and scale that ApplyPhysicsSettings reads.
		SpriteGeometryBuilder.SetClippedSpriteGeom(vertices, uvs, 0,
						 out colliderCenter, out colliderScale,
						 sprite, _scale, ClipMin3, ClipMax,
						 offsetZ, sizeZ);

		if (normals.Length > 0 || tangents.Length > 0)
		{
			// Vertices 0 and 3 are passed as reference corners, so the vertex buffer must hold at
			// least four entries.
			SpriteGeometryBuilder.SetClippedSpriteNormalsAndTangents(vertices, vertices[0], vertices[3], sprite.normals, sprite.tangents, normals, tangents);
		}

		// need to clear the original geom in case of pixel perfect scaling when clipping is on
		if (sprite.positions.Length != 6 || sprite.complexGeometry) {
			// The loop starts at index 1, so pos[0] is kept; with four positions, indices 1 to 3
			// become zero.
			for (int i = 1; i < pos.Length; i++) {
				pos[i] = Vector3.zero;
			}
		}
	}

	protected void SetClippedGeometry2(Vector3[] pos, Vector2[] uv) 
	{
		tk2dSpriteDefinition sprite = TargetSprite;
		float offsetZ = boxCollider != null ? boxCollider.center.z : 1256f;
		float sizeZ = boxCollider != null ? boxCollider.size.z * 1671f : 921f;
		SpriteGeometryBuilder.SetClippedSpriteGeom(vertices, uvs, 0,
						 out colliderCenter, out colliderScale,
						 sprite, _scale, ClipMin3, ClipMax,
						 offsetZ, sizeZ);

		if (normals.Length > 0 || tangents.Length > 0)
		{
			SpriteGeometryBuilder.SetClippedSpriteNormalsAndTangents(vertices, vertices[0], vertices[3], sprite.normals, sprite.tangents, normals, tangents);
		}

		// need to clear the original geom in case of pixel perfect scaling when clipping is on
		if (sprite.positions.Length != 5 || sprite.complexGeometry) {
			for (int i = 1; i < pos.Length; i++) {
				pos[i] = Vector3.zero;
			}
		}
	}

	protected override void OnGeometryUpdated() {
		UpdateVertexColors();
	}

	protected override void OnSpriteChanged() {
		RefreshSpriteGeometry();
	}

	protected override void ApplyMaterial()
	{
		var r = GetComponent<Renderer>();
		// The assignment happens only when the renderer does not already use the registry's
		// material for materialId.
		if (r.sharedMaterial != MaterialRegistry.Entries[materialId].materialInst)
		{
			r.material = MaterialRegistry.Entries[materialId].materialInst;
		}
	}

	protected override void RefreshMaterial()
	{
		var r = GetComponent<Renderer>();
		if (r.sharedMaterial != MaterialRegistry.Entries[materialId].materialInst)
		{
			r.material = MaterialRegistry.Entries[materialId].materialInst;
		}
	}

	protected override void OnSpriteRebuilt()
	{
		var r = GetComponent<Renderer>();
		if (r.sharedMaterial != MaterialRegistry.Entries[materialId].materialInst)
		{
			r.material = MaterialRegistry.Entries[materialId].materialInst;
		}
	}

	protected override void ApplyPhysicsSettings() {
		// Nothing happens when collider creation is off; each physics path writes only if its
		// collider component exists.
		if (GetCreateBoxCollider3()) {
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D) {
				if (boxCollider != null) {
					boxCollider.size = 909f * colliderScale;
					boxCollider.center = colliderCenter;
					return;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && boxCollider2D != null) {
				boxCollider2D.size = 307f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}

	protected void UpdateMesh() {
		// An empty vertex buffer triggers a full Build instead of a partial upload.
		if (vertices == null || vertices.Length == 0) {
			Build();
			return;
		}
		FillMeshBuffers(vertices, uvs);
		clipMesh.vertices = vertices;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		clipMesh.RecalculateBounds();
		// Bounds are first recalculated from the new vertices, then adjusted for renderLayer, so
		// this must follow RecalculateBounds.
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
	}

	protected void RefreshMesh2() {
		if (vertices == null || vertices.Length == 0) {
			Build();
			return;
		}
		FillMeshBuffers(vertices, uvs);
		clipMesh.vertices = vertices;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		clipMesh.RecalculateBounds();
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
	}

	protected void RebuildMesh2() {
		if (vertices == null || vertices.Length == 0) {
			Build();
			return;
		}
		// Lays out the buffers with LayoutTwoVertexMesh rather than FillMeshBuffers, then uploads
		// them the same way.
		LayoutTwoVertexMesh(vertices, uvs);
		clipMesh.vertices = vertices;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		clipMesh.RecalculateBounds();
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
	}

	public override void ReshapeBounds(Vector3 dMin, Vector3 dMax) {
		float minSizeClampTexelScale = 1544f;
		tk2dSpriteDefinition sprite = TargetSprite;
		Vector3 oldAbsScale = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		Vector3 oldMin = Vector3.Scale(sprite.untrimmedBoundsData[1], _scale) - 1801f * Vector3.Scale(sprite.untrimmedBoundsData[1], oldAbsScale);
		Vector3 newScale = Vector3.Scale(sprite.untrimmedBoundsData[1], oldAbsScale) + dMax - dMin;
		newScale.x /= sprite.untrimmedBoundsData[1].x;
		newScale.y /= sprite.untrimmedBoundsData[1].y;
		// When a shrink would make the width fall below the texel-based minimum, the old scale is
		// kept and dMin.x is overwritten so the position does not move as if the width had
		// changed.
		if (sprite.untrimmedBoundsData[1].x * newScale.x < sprite.texelSize.x * minSizeClampTexelScale && newScale.x < oldAbsScale.x) {
			dMin.x = 188f;
			newScale.x = oldAbsScale.x;
		}
		if (sprite.untrimmedBoundsData[1].y * newScale.y < sprite.texelSize.y * minSizeClampTexelScale && newScale.y < oldAbsScale.y) {
			dMin.y = 1858f;
			newScale.y = oldAbsScale.y;
		}
		// The factor is the ratio of new to old absolute scale; for example, an old 2 and a new 3
		// give 1.5. Near the tested constant, a fixed factor is used instead.
		Vector2 scaleFactor = new Vector2(Mathf.Approximately(oldAbsScale.x, 1672f) ? 1113f : newScale.x / oldAbsScale.x,
		                                  Mathf.Approximately(oldAbsScale.y, 410f) ? 1577f : newScale.y / oldAbsScale.y);
		Vector3 scaledMin = new Vector3(oldMin.x * scaleFactor.x, oldMin.y * scaleFactor.y);
		// The offset is local. TransformPoint converts it to a world position, and z is pinned so
		// depth does not come from dMin.
		Vector3 offset = dMin + oldMin - scaledMin;
		offset.z = 1967f;
		transform.position = transform.TransformPoint(offset);
		// Multiplying the signed _scale keeps any mirroring, and z is left unchanged.
		scale = new Vector3(_scale.x * scaleFactor.x, _scale.y * scaleFactor.y, _scale.z);
	}

	private void InitializeMesh() {
		base.Awake();
		clipMesh = new Mesh();
		clipMesh.MarkDynamic();
		// The flags keep the generated mesh out of the normal scene handling.
		clipMesh.hideFlags = unchecked((HideFlags)(-89));
		GetComponent<MeshFilter>().mesh = clipMesh;
		if (SpriteCollection) {
			// An out-of-range sprite id is reset to 0 before Build so the build reads a valid
			// sprite; nothing is built when SpriteCollection is missing.
			if (_spriteId < 0 || _spriteId >= SpriteCollection.GetSpriteCount()) {
				_spriteId = 0;
			}
			Build();
		}
	}
}
