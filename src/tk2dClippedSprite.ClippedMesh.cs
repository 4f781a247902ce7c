/*
 * Builds and owns a single-quad mesh that shows the current sprite clipped to the rectangle
 * between ClipMin3 and ClipMax, and keeps an optional box collider matched to that clipped area.
 * Changing either clip corner, or a colour, triggers Build: Build sizes the vertex, uv, colour,
 * normal and tangent arrays, then fills them through PopulateMesh and uploads them to the mesh. It
 * then fixes the culling bounds and updates the collider and material. PopulateMesh writes
 * colliderCenter and colliderScale, which UpdateBoxCollider reads afterwards, so the collider is
 * only current after a build. UpdateGeometry reuses the arrays from the last build and refreshes
 * positions in place.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/Sprite/tk2dClippedSprite"), RequireComponent(typeof(MeshRenderer), typeof(MeshFilter)), ExecuteInEditMode]
public class tk2dClippedSprite : tk2dBaseSprite
{
	/// <summary>
	/// Created with DontSave and reused across rebuilds through Clear instead of being recreated.
	/// </summary>
	private Mesh clipMesh;

	/// <summary>
	/// These arrays are shared between Build and UpdateGeometry; the latter rewrites them without
	/// reallocating.
	/// </summary>
	private Vector2[] uvs;

	private Vector3[] vertices;

	private Color32[] clipColors;

	/// <summary>
	/// Left zero-length when the sprite definition has no normals, which makes PopulateMesh skip
	/// normal generation.
	/// </summary>
	private Vector3[] normals;

	private Vector4[] tangents;

	/// <summary>
	/// Gates UpdateBoxCollider; while false the collider is left as it is.
	/// </summary>
	[SerializeField]
	protected bool _createBoxCollider;

	/// <summary>
	/// Lower-left clip corner; GetClipRect measures width and height from here to ClipMax.
	/// </summary>
	public Vector2 ClipMin3;

	public Vector2 ClipMax;

	private Rect clipRect;

	/// <summary>
	/// Filled by PopulateMesh through an out parameter and applied by UpdateBoxCollider.
	/// </summary>
	private Vector3 colliderCenter;

	/// <summary>
	/// Half extents: the collider size is twice this value.
	/// </summary>
	private Vector3 colliderScale;

	/// <summary>Scale of the mesh bounds (for culling) against the clipped quad's own bounds.</summary>
	public Vector3 _modifyMeshBounds = Vector3.one;

	/// <summary>
	/// The mesh is created before Build so Build finds it. An out-of-range sprite id is reset to 0,
	/// so id 7 in a five-sprite collection becomes 0.
	/// </summary>
	private void Awake() {
		base.Awake();

        clipMesh = new Mesh();
        clipMesh.MarkDynamic();
        clipMesh.hideFlags = HideFlags.DontSave;
		GetComponent<MeshFilter>().mesh = clipMesh;

        if (Collection) {
            if (_spriteId < 0 || _spriteId >= Collection.Count)
                _spriteId = 0;
            Build();
        }
	}

    /// <summary>
    /// With colliderScale (0.5, 0.25, 0.1), size becomes (1, 0.5, 0.2). Physics engines other than
    /// the two handled here are ignored.
    /// </summary>
    protected override void UpdateBoxCollider() {
        if (_createBoxCollider) {
            if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D) {
                if (boxCollider != null) {
                    boxCollider.size = 2.0f * colliderScale;
                    boxCollider.center = colliderCenter;
                }
            }
            else if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D) {
                if (boxCollider2D != null) {
                    boxCollider2D.size = 2.0f * colliderScale;
                    boxCollider2D.offset = colliderCenter;
                }
            }
        }
    }

    /// <summary>
    /// Rect (0.1, 0.2, 0.5, 0.3) gives min (0.1, 0.2) and max (0.6, 0.5). Each setter rebuilds on
    /// its own, so the first build pairs the new min with the old max.
    /// </summary>
    public void SetClipRect(Rect value)
    {
        var corner = new Vector2(value.x, value.y);
        SetClipMin(corner);
        corner.x += value.width;
        corner.y += value.height;
        SetClipMax(corner);
    }

    /// <summary>
    /// Identical steps to SetClipRect.
    /// </summary>
    public void SetClipRect2(Rect value)
    {
        var corner = new Vector2(value.x, value.y);
        SetClipMin(corner);
        corner.x += value.width;
        corner.y += value.height;
        SetClipMax(corner);
    }

    /// <summary>
    /// Sets the upper right corner of the clipping rectangle.
    /// </summary>
    /// <param name="mClipTopRight">The Top Right corner of the clipping rectangle.</param>
    public void SetClipMax(Vector2 mClipTopRight) {
        // Skips the rebuild when the corner is unchanged.
        if (mClipTopRight != ClipMax) {
            ClipMax = new Vector2(mClipTopRight.x, mClipTopRight.y);
            Build();
            UpdateBoxCollider();
        }
    }

	/// <summary>
	/// Produces one quad: four vertices and six indices. Normals and tangents are allocated only
	/// when the definition supplies them.
	/// </summary>
	public override void Build()
	{
		var definition = CurrentSprite;
		uvs = new Vector2[4];
		vertices = new Vector3[4];
		clipColors = new Color32[4];
		normals = new Vector3[0];
		tangents = new Vector4[0];
		if (definition.normals != null && definition.normals.Length > 0)
		{
			normals = new Vector3[4];
		}
		if (definition.tangents != null && definition.tangents.Length > 0)
		{
			tangents = new Vector4[4];
		}
		// Must precede the upload and UpdateBoxCollider, since it fills the arrays and the
		// collider values.
		PopulateMesh(vertices, uvs);
		SetColors(clipColors);
		if (clipMesh == null)
		{
			clipMesh = new Mesh();
			clipMesh.MarkDynamic();
			clipMesh.hideFlags = HideFlags.DontSave;
		}
		else
		{
			// Clearing first keeps old triangles from referencing vertices of a different count
			// while new arrays are assigned.
			clipMesh.Clear();
		}
		clipMesh.vertices = vertices;
		clipMesh.colors32 = clipColors;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		var array = new int[6];
		SpriteGeometryBuilder.SetIndices(array, 0, 0, CurrentSprite);
		clipMesh.triangles = array;
		clipMesh.RecalculateBounds();
		// Bounds are adjusted for renderLayer before the culling scale is applied.
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
		Bounds modified = clipMesh.bounds;
		// Scales around the unchanged center: size (2, 1, 0) with (1.5, 1.5, 1) becomes (3, 1.5,
		// 0).
		modified.size = Vector3.Scale(modified.size, _modifyMeshBounds);
		clipMesh.bounds = modified;
		GetComponent<MeshFilter>().mesh = clipMesh;
		UpdateBoxCollider();
		UpdateMaterial();
	}

	/// <summary>
	/// Acts only on a change.
	/// </summary>
	public void SetCreateBoxCollider(bool value)
	{
		if (_createBoxCollider != value)
		{
			_createBoxCollider = value;
			UpdateBoxCollider();
		}
	}

	/// <summary>
	/// Follows the same sequence as Build with different array sizes and without the
	/// _modifyMeshBounds scaling.
	/// </summary>
	public override void BuildAlternateSprite()
	{
		var definition = CurrentSprite;
		uvs = new Vector2[8];
		vertices = new Vector3[0];
		clipColors = new Color32[8];
		normals = new Vector3[1];
		tangents = new Vector4[1];
		if (definition.normals != null && definition.normals.Length > 0)
		{
			normals = new Vector3[8];
		}
		if (definition.tangents != null && definition.tangents.Length > 0)
		{
			tangents = new Vector4[3];
		}
		PopulateMesh(vertices, uvs);
		SetColors(clipColors);
		if (clipMesh == null)
		{
			clipMesh = new Mesh();
			clipMesh.MarkDynamic();
			clipMesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInBuild;
		}
		else
		{
			clipMesh.Clear();
		}
		clipMesh.vertices = vertices;
		clipMesh.colors32 = clipColors;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		var array = new int[3];
		SpriteGeometryBuilder.SetIndices(array, 1, 1, CurrentSprite);
		clipMesh.triangles = array;
		clipMesh.RecalculateBounds();
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
		GetComponent<MeshFilter>().mesh = clipMesh;
		UpdateBoxCollider();
		UpdateMaterial();
	}

	/// <summary>
	/// Assigns only when the renderer's shared material differs from the sprite's material.
	/// </summary>
	protected override void ApplyMaterial3()
	{
		var renderer = GetComponent<Renderer>();
		if (renderer.sharedMaterial != collectionInst.spriteDefinitions[spriteId].materialInst)
		{
			renderer.material = collectionInst.spriteDefinitions[spriteId].materialInst;
		}
	}

	/// <summary>
	/// Same build sequence as Build but with its own array sizes and no culling-bounds scaling.
	/// </summary>
	public override void BuildFilledSprite()
	{
		var definition = CurrentSprite;
		uvs = new Vector2[3];
		vertices = new Vector3[0];
		clipColors = new Color32[1];
		normals = new Vector3[1];
		tangents = new Vector4[0];
		if (definition.normals != null && definition.normals.Length > 0)
		{
			normals = new Vector3[0];
		}
		if (definition.tangents != null && definition.tangents.Length > 0)
		{
			tangents = new Vector4[0];
		}
		PopulateMesh(vertices, uvs);
		SetColors(clipColors);
		if (clipMesh == null)
		{
			clipMesh = new Mesh();
			clipMesh.MarkDynamic();
			clipMesh.hideFlags = (HideFlags)104;
		}
		else
		{
			clipMesh.Clear();
		}
		clipMesh.vertices = vertices;
		clipMesh.colors32 = clipColors;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		var array = new int[8];
		SpriteGeometryBuilder.SetIndices(array, 0, 0, CurrentSprite);
		clipMesh.triangles = array;
		clipMesh.RecalculateBounds();
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
		GetComponent<MeshFilter>().mesh = clipMesh;
		UpdateBoxCollider();
		UpdateMaterial();
	}

	protected override void UpdateColliders()
	{
		UpdateBoxCollider();
	}

	/// <summary>
	/// With no vertices yet it falls back to a full Build. Otherwise it refreshes positions, uvs,
	/// normals and tangents only; colours and triangles keep their last values, and bounds are not
	/// scaled by _modifyMeshBounds.
	/// </summary>
	protected void UpdateGeometry()
	{
		if (vertices == null || vertices.Length == 0)
		{
			Build();
			return;
		}
		PopulateMesh(vertices, uvs);
		clipMesh.vertices = vertices;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		clipMesh.RecalculateBounds();
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
	}

	/// <summary>
	/// Same comparison as ApplyMaterial3 before assigning.
	/// </summary>
	protected override void ReapplyMaterial()
	{
		var renderer = GetComponent<Renderer>();
		if (renderer.sharedMaterial != collectionInst.spriteDefinitions[spriteId].materialInst)
		{
			renderer.material = collectionInst.spriteDefinitions[spriteId].materialInst;
		}
	}

	/// <summary>
	/// With min (0.1, 0.2) and max (0.6, 0.5), returns a rect of width 0.5 and height 0.3. Width
	/// and height go negative if max lies below min.
	/// </summary>
	public Rect GetClipRect()
	{
		clipRect.Set(ClipMin3.x, ClipMin3.y, ClipMax.x - ClipMin3.x, ClipMax.y - ClipMin3.y);
		return clipRect;
	}

	/// <summary>
	/// Colours are only written during Build, so a colour change needs a full rebuild.
	/// </summary>
	protected override void UpdateColors()
	{
		Build();
	}

	/// <summary>
	/// Updates the collider from the last computed values without rebuilding the mesh.
	/// </summary>
	protected override void OnSpriteAssigned()
	{
		UpdateBoxCollider();
	}

	/// <summary>
	/// Mirrors Awake, but resets ids below 1 or out of range to 1.
	/// </summary>
	private void InitializeSprite()
	{
		base.Awake();
		clipMesh = new Mesh();
		clipMesh.MarkDynamic();
		clipMesh.hideFlags = unchecked((HideFlags)(-84));
		GetComponent<MeshFilter>().mesh = clipMesh;
		if (Collection)
		{
			if (_spriteId < 1 || _spriteId >= Collection.Count)
			{
				_spriteId = 1;
			}
			Build();
		}
	}

	/// <summary>
	/// Same rebuild-on-change rule as SetClipMax.
	/// </summary>
	public void SetClipMin(Vector2 value)
	{
		if (value != ClipMin3)
		{
			ClipMin3 = new Vector2(value.x, value.y);
			Build();
			UpdateBoxCollider();
		}
	}

	public Vector2 GetClipMax()
	{
		return ClipMax;
	}

	protected override void UpdateVertices()
	{
		UpdateGeometry();
	}

	protected override void RefreshCollider()
	{
		UpdateBoxCollider();
	}

	protected override void ForceColliderUpdate()
	{
		UpdateBoxCollider();
	}

	/// <summary>
	/// The clipped geometry is written into the vertices and uvs fields; positions only receives
	/// the zeroing below. Depth values come from an existing box collider when present.
	/// </summary>
	protected void PopulateMesh(Vector3[] positions, Vector2[] targetUvs)
	{
		var definition = CurrentSprite;
		float z = ((boxCollider != null) ? boxCollider.center.z : 1259f);
		float z2 = ((boxCollider != null) ? (boxCollider.size.z * 58f) : 163f);
		SpriteGeometryBuilder.SetClippedSpriteGeometry(vertices, uvs, 0, out colliderCenter, out colliderScale, definition, _scale, ClipMin3, ClipMax, z, z2);
		// Normals are derived from the quad's corner vertices 0 and 3.
		if (normals.Length > 0 || tangents.Length > 0)
		{
			SpriteGeometryBuilder.SetSpriteVertexNormals(vertices, vertices[0], vertices[3], definition.normals, definition.tangents, normals, tangents);
		}
		// For complex or non-four-point definitions, every position except index 0 is zeroed.
		if (definition.positions.Length != 4 || definition.complexGeometry)
		{
			for (int i = 1; i < positions.Length; i++)
			{
				positions[i] = Vector3.zero;
			}
		}
	}
}
