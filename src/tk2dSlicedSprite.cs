/*
 * Renders a sliced sprite as a 16-vertex mesh built from the current sprite definition, sized by
 * `dimensions`, split by four border fractions and placed by `anchor`. Property setters trigger
 * only the rebuild they need. `Build` allocates every mesh array and uploads it, while
 * `UpdateGeometry` and `UpdateColorsImpl` refill the cached arrays in place and fall back to
 * `Build` when they are empty. `SpriteGeometryBuilder` fills the arrays and reports padding and
 * bounds, which `UpdateCollider` copies into a 3D or 2D box collider. `ReshapeBounds` turns
 * dragged edge offsets into a moved transform and new dimensions.
 */
using System;
using UnityEngine;

[AddComponentMenu("2D Toolkit/Sprite/tk2dSlicedSprite")]
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
[ExecuteInEditMode]
public class tk2dSlicedSprite : tk2dBaseSprite {
	/// <summary>
	/// Cached arrays reused between partial updates; a null or empty array makes the next partial
	/// update run a full `Build` instead.
	/// </summary>
	private Mesh mesh;
	private Vector2[] meshUvs;
	private Vector3[] meshVertices;
	private Color32[] meshColors;
	private Vector3[] meshNormals;
	private Vector4[] meshTangents;
	private int[] meshIndices;

	[SerializeField] private Anchor _anchor;
	[SerializeField] private bool _borderOnly;
	/// <summary>
	/// When set, the next `Build` converts older scale-based data into `anchor` and `dimensions`
	/// once, then clears this flag.
	/// </summary>
	[SerializeField] private bool legacyMode;

	/// <summary>
	/// Measured in texels: `ReshapeBounds` multiplies these by the definition's `texelSize` to get
	/// the local size.
	/// </summary>
	[SerializeField] private Vector2 _dimensions = new Vector2(50, 50);

	public float BorderLeft = 0.2f;
	public float BorderRight = 0.2f;
	/// <summary>
	/// These reach the geometry builder as two pairs, (bottom, right) and (top, left), so argument
	/// order matters there.
	/// </summary>
	public float borderBottom = 0.2f;
	public float BorderTop = 0.2f;

	/// <summary>
	/// Both are written by the geometry builder and read by `UpdateCollider`, so they stay zero
	/// until geometry has been built once.
	/// </summary>
	private Vector3 boxPadding = Vector3.zero;
	private Vector3 meshBoundsMin = Vector3.zero;

	public Vector2 dimensions {
		get { return _dimensions; }
		set {
			if (value != _dimensions) {
				_dimensions = value;
				RebuildGeometry();
				UpdateCollider();
			}
		}
	}

	public Anchor anchor {
		get { return _anchor; }
		set {
			if (value != _anchor) {
				_anchor = value;
				RebuildGeometry();
				UpdateCollider();
			}
		}
	}

	public bool borderOnly {
		get { return _borderOnly; }
		set {
			if (value != _borderOnly) {
				_borderOnly = value;
				// Only the triangle list depends on this flag, so vertices, UVs and colors are
				// left untouched.
				UpdateIndices();
			}
		}
	}

	public void SetBorder(float bottom, float right, float top, float left) {
		if (borderBottom != bottom || BorderRight != right || BorderTop != top || BorderLeft != left) {
			borderBottom = bottom;
			BorderRight = right;
			BorderTop = top;
			BorderLeft = left;
			// `UpdateGeometry` also refreshes the collider, so no separate `UpdateCollider` call
			// is made here.
			RebuildGeometry();
		}
	}

#region Unity
	protected new void Awake() {
		base.Awake();

		// Create mesh, independently to everything else
		mesh = new Mesh();
		// Marked dynamic because setters re-upload vertex data in place. `DontSave` keeps this
		// runtime mesh out of saved scenes and assets.
		mesh.MarkDynamic();
		mesh.hideFlags = HideFlags.DontSave;
		GetComponent<MeshFilter>().mesh = mesh;

		// Cache box collider
		if (boxCollider == null) {
			boxCollider = GetComponent<BoxCollider>();
		}

		if (boxCollider2D == null) {
			boxCollider2D = GetComponent<BoxCollider2D>();
		}

		if (Collection) {
			// An out-of-range id is reset to 0 before `Build`, which indexes the collection's
			// definitions with it.
			if (_spriteId < 0 || _spriteId >= Collection.Count) {
				_spriteId = 0;
			}

			Build();
		}
	}

	protected void OnDestroy() {
		if (mesh) {
			Destroy(mesh);
		}
	}
#endregion

#region tk2dBaseSprite
	protected override void CommitPhysics() {
		Renderer renderer = GetComponent<Renderer>();
		// Comparing against `sharedMaterial` first avoids assigning `renderer.material` when the
		// material already matches.
		if (renderer.sharedMaterial != collectionInst.spriteDefinitions[spriteId].materialInst) {
			renderer.material = collectionInst.spriteDefinitions[spriteId].materialInst;
		}
	}

	protected override void UpdateColors() {
		UpdateColorsImpl();
	}

	protected override void RebuildGeometry() {
		UpdateGeometry();
	}

	protected void UpdateColorsImpl() {
		if (meshColors == null || meshColors.Length == 0) {
			Build();
		}
		else {
			SetColors(meshColors);
			mesh.colors32 = meshColors;
		}
	}

	protected void UpdateGeometry () {
		if (meshVertices == null || meshVertices.Length == 0) {
			Build();
		}
		else {
			// Only positions, UVs, normals and tangents are refreshed here; colors and triangles
			// keep their previous values.
			SetSlicedSpriteGeometry (meshVertices, meshUvs);
			mesh.vertices = meshVertices;
		    mesh.uv = meshUvs;
		    mesh.normals = meshNormals;
		    mesh.tangents = meshTangents;
			mesh.RecalculateBounds();
			mesh.bounds = AdjustedMeshBounds( mesh.bounds, renderLayer );
			UpdateCollider();
		}
	}

	private void UpdateIndices() {
		if (mesh != null) {
			SetIndices();
			mesh.triangles = meshIndices;
		}
	}
#endregion

#region tk2dSprite
	protected override int GetCurrentVertexCount() {
		// Must match the 16-element arrays that `Build` allocates.
		return 16;
	}

	protected override void OnBuild() {
		UpdateCollider();
	}

	public override void Build() {
		if (legacyMode) {
			FixLegacySpriteBug();
		}

		tk2dSpriteDefinition def = CurrentSprite;

		meshUvs = new Vector2[16];
		meshVertices = new Vector3[16];
		meshColors = new Color32[16];
		// Normals and tangents stay zero-length unless the definition supplies them;
		// `SetSlicedSpriteGeometry` tests these lengths to decide whether to fill them.
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];

		if (def.normals != null && def.normals.Length > 0) {
			meshNormals = new Vector3[16];
		}
		if (def.tangents != null && def.tangents.Length > 0) {
			meshTangents = new Vector4[16];
		}

		SetIndices();
		SetSlicedSpriteGeometry(meshVertices, meshUvs);
		SetColors(meshColors);

		// The mesh can still be null here if `Build` runs before `Awake` has created it.
		if (mesh == null) {
			mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.DontSave;
		}
		else {
			// Clearing first stops old triangles from referring to vertices while the new arrays
			// are assigned.
			mesh.Clear();
		}

		mesh.vertices = meshVertices;
		mesh.colors32 = meshColors;
		mesh.uv = meshUvs;
		mesh.normals = meshNormals;
		mesh.tangents = meshTangents;
		mesh.triangles = meshIndices;
		mesh.RecalculateBounds();
		mesh.bounds = AdjustedMeshBounds(mesh.bounds, renderLayer);

		GetComponent<MeshFilter>().mesh = mesh;

		UpdateCollider();
		CommitPhysics();
	}

	private bool ApproximatelyEquals(float value, float target, float range) {
		// True when the difference is under 1% of `range`, e.g. value 49.6, target 50, range 100
		// gives 0.004. A zero range yields an infinite or NaN ratio, so the result is false.
		return Mathf.Abs(Mathf.Abs(value - target) / range) < 0.01f;
	}

	/// <summary>
	/// Infers the anchor from where the untrimmed bounds centre sits relative to the texture size.
	/// A centre of 0 means centred on that axis, -half means right or upper, and +half means left
	/// or lower. For example, centre (0, -h/2) selects `UpperCenter`. It then folds the old scale
	/// into dimensions.
	/// </summary>
	private void FixLegacySpriteBug() {
		tk2dSpriteDefinition def = CurrentSprite;

		float boundWdith = def.untrimmedBoundsData[0].x;
		float boundHeight = def.untrimmedBoundsData[0].y;

		float originalTexWidth = def.untrimmedBoundsData[1].x;
		float originalTexHeight = def.untrimmedBoundsData[1].y;
		if(ApproximatelyEquals(boundWdith, 0, originalTexWidth) && ApproximatelyEquals(boundHeight, -originalTexHeight / 2, originalTexHeight))
		{
			_anchor = Anchor.UpperCenter;
		}
		else if (ApproximatelyEquals(boundWdith, 0, originalTexWidth) && ApproximatelyEquals(boundHeight, 0, originalTexHeight))
		{
			_anchor = Anchor.MiddleCenter;
		}
		else if (ApproximatelyEquals(boundWdith, 0, originalTexWidth) && ApproximatelyEquals(boundHeight, originalTexHeight / 2, originalTexHeight))
		{
			_anchor = Anchor.LowerCenter;
		}
		else if (ApproximatelyEquals(boundWdith, -originalTexWidth / 2, originalTexWidth) && ApproximatelyEquals(boundHeight, -originalTexHeight / 2, originalTexHeight))
		{
			_anchor = Anchor.UpperRight;
		}
		else if (ApproximatelyEquals(boundWdith, -originalTexWidth / 2, originalTexWidth) && ApproximatelyEquals(boundHeight, 0, originalTexHeight))
		{
			_anchor = Anchor.MiddleRight;
		}
		else if (ApproximatelyEquals(boundWdith, -originalTexWidth / 2, originalTexWidth) && ApproximatelyEquals(boundHeight, originalTexHeight / 2, originalTexHeight))
		{
			_anchor = Anchor.LowerRight;
		}
		else if (ApproximatelyEquals(boundWdith, originalTexWidth / 2, originalTexWidth) && ApproximatelyEquals(boundHeight, -originalTexHeight / 2, originalTexHeight))
		{
			_anchor = Anchor.UpperLeft;
		}
		else if (ApproximatelyEquals(boundWdith, originalTexWidth / 2, originalTexWidth) && ApproximatelyEquals(boundHeight, 0, originalTexHeight))
		{
			_anchor = Anchor.MiddleLeft;
		}
		else if (ApproximatelyEquals(boundWdith, originalTexWidth / 2, originalTexWidth) && ApproximatelyEquals(boundHeight, originalTexHeight / 2, originalTexHeight))
		{
			_anchor = Anchor.LowerLeft;
		}
		else
		{
			Debug.LogError("tk2dSlicedSprite (" + name + ") error - Unable to determine anchor upgrading from legacy mode. Please fix this manually.");
			_anchor = Anchor.MiddleCenter;
		}

		// Converts the local texture size to texels. For example, width 1.0 with texel size 0.01
		// gives 100, and a legacy `_scale.x` of 2 then gives `dimensions.x` 200 with the scale
		// reset to 1.
		float colliderPixelWidth = originalTexWidth / def.texelSize.x;
		float coilliderPixelHeight = originalTexHeight / def.texelSize.y;

		_dimensions.x = _scale.x * colliderPixelWidth;
		_dimensions.y = _scale.y * coilliderPixelHeight;

		_scale.Set(1, 1, 1);
		legacyMode = false;
	}

	protected void SetColors(Color32[] dest) {
		SpriteGeometryBuilder.SetSpriteColors(dest, 0, 16, _color, collectionInst.premultipliedAlpha);
	}

	private void SetIndices() {
		// 54 indices are nine quads of two triangles each. Border-only drops the centre quad,
		// leaving 48.
		int indexCount = _borderOnly ? 48 : 54;
		meshIndices = new int[indexCount];
		SpriteGeometryBuilder.SetSlicedSpriteIndices(meshIndices, 0, 0, CurrentSprite, _borderOnly);
	}

	protected void SetSlicedSpriteGeometry(Vector3[] vertices, Vector2[] uvs) {
		tk2dSpriteDefinition def = CurrentSprite;

	    // Depth follows the box collider's centre and half its depth when a collider is present;
	    // otherwise the defaults are 0 and 0.5.
	    float zDepth = boxCollider != null ? boxCollider.center.z : 0.0f;
	    float unitDepth = boxCollider != null ? boxCollider.size.z * 0.5f : 0.5f;
		// Also outputs `boxPadding` and `meshBoundsMin` for the collider.
		SpriteGeometryBuilder.SetSlicedSpriteGeometry(meshVertices, meshUvs, 0, out boxPadding, out meshBoundsMin, def, _scale, dimensions, new Vector2(borderBottom, BorderRight), new Vector2(BorderTop, BorderLeft), anchor, zDepth, unitDepth);
	    
	    if (meshNormals.Length > 0 || meshTangents.Length > 0) {
	    	// The first and last vertices are passed as the corner references for normal and
	    	// tangent generation.
	    	SpriteGeometryBuilder.SetSpriteVertexNormals(meshVertices, meshVertices[0], meshVertices[15], def.normals, def.tangents, meshNormals, meshTangents);
	    }

		// Definitions without exactly four positions, or with complex geometry, get all vertices
		// collapsed to the origin, so nothing visible is drawn.
		if (def.positions.Length != 4 || def.complexGeometry) {
			for (int i = 0; i < vertices.Length; ++i)
				vertices[i] = Vector3.zero;
		}
	}
#endregion

	/// <summary>
	/// Trace for `MiddleCenter`, dimensions 100×100, texel size 0.01 and scale 1, dragging the
	/// right edge by `offsetMax.x` 0.5. `deltaPos` is (1.5, 1), so `absPos` is (1.5, 1) and the
	/// measurement point is (-0.5, -0.5). `newOffset.x` is -0.5 + 0.75 = 0.25, giving dimensions
	/// (150, 100) with the right edge now at 1.0.
	/// </summary>
	public override void ReshapeBounds(Vector3 offsetMin, Vector3 offsetMax) {
		float minDelta = 0.1f;
		tk2dSpriteDefinition def = CurrentSprite;
		Vector2 size = new Vector2(_dimensions.x * def.texelSize.x, _dimensions.y * def.texelSize.y);
		Vector3 scaledSize = new Vector3(size.x * _scale.x, size.y * _scale.y);
		Vector3 currMeasurementPoint = Vector3.zero;
		switch (_anchor) {
			case Anchor.LowerLeft: currMeasurementPoint.Set(0, 0, 0); break;
			case Anchor.LowerCenter: currMeasurementPoint.Set(0.5f, 0, 0); break;
			case Anchor.LowerRight: currMeasurementPoint.Set(1, 0, 0); break;
			case Anchor.MiddleLeft: currMeasurementPoint.Set(0, 0.5f, 0); break;
			case Anchor.MiddleCenter: currMeasurementPoint.Set(0.5f, 0.5f, 0); break;
			case Anchor.MiddleRight: currMeasurementPoint.Set(1, 0.5f, 0); break;
			case Anchor.UpperLeft: currMeasurementPoint.Set(0, 1, 0); break;
			case Anchor.UpperCenter: currMeasurementPoint.Set(0.5f, 1, 0); break;
			case Anchor.UpperRight: currMeasurementPoint.Set(1, 1, 0); break;
		}
		// Negated offset from the anchor point to the lower-left corner of the scaled box.
		currMeasurementPoint = Vector3.Scale(currMeasurementPoint, scaledSize) * -1;
		Vector3 deltaPos = scaledSize + offsetMax - offsetMin;

		Vector3 absDeltaPos = deltaPos;
		absDeltaPos.x /= size.x;
		absDeltaPos.y /= size.y;

		// A drag that would shrink an axis below a tenth of a texel (while also dropping under the
		// current scale) is cancelled. The scale factor is restored and the min offset ignored for
		// that axis.
		if (Mathf.Abs(size.x * absDeltaPos.x) < def.texelSize.x * minDelta && Mathf.Abs(absDeltaPos.x) < Mathf.Abs(_scale.x)) {
			offsetMin.x = 0;
			absDeltaPos.x = _scale.x;
		}
		if (Mathf.Abs(size.y * absDeltaPos.y) < def.texelSize.y * minDelta && Mathf.Abs(absDeltaPos.y) < Mathf.Abs(_scale.y)) {
			offsetMin.y = 0;
			absDeltaPos.y = _scale.y;
		}

		// A zero scale on an axis yields a factor of 0 rather than dividing by zero.
		Vector2 absPos = new Vector2(
			Mathf.Approximately(_scale.x, 0) ? 0 : absDeltaPos.x / _scale.x,
			Mathf.Approximately(_scale.y, 0) ? 0 : absDeltaPos.y / _scale.y
		);

		Vector3 minMaxRescale = new Vector3(
			currMeasurementPoint.x * absPos.x,
			currMeasurementPoint.y * absPos.y
		);

		Vector3 newOffset = offsetMin + currMeasurementPoint - minMaxRescale;
		newOffset.z = 0;
		// `newOffset` is local, so it is converted to world space before moving the transform.
		transform.position = transform.TransformPoint(newOffset);
		// Assigning through the property rebuilds geometry and the collider if the size changed.
		dimensions = new Vector2(_dimensions.x * absPos.x, _dimensions.y * absPos.y);
	}

	[SerializeField] protected bool _createBoxCollider = false;
	public bool CreateBoxCollider {
		get { return _createBoxCollider; }
		set {
			if (_createBoxCollider != value) {
				_createBoxCollider = value;
				UpdateCollider();
			}
		}
	}

	/// <summary>
	/// Only resizes a collider that already exists and matches the definition's physics engine; it
	/// never adds one. The size is twice `meshBoundsMin` and the centre or offset is `boxPadding`.
	/// </summary>
	protected override void UpdateCollider() {
		if (CreateBoxCollider) {
			if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D) {
				if (boxCollider != null) {
					boxCollider.size = 2 * meshBoundsMin;
					boxCollider.center = boxPadding;
				}
			}
			else if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D) {
				if (boxCollider2D != null) {
					boxCollider2D.size = 2 * meshBoundsMin;
					boxCollider2D.offset = boxPadding;
				}
			}
		}
	}
}
