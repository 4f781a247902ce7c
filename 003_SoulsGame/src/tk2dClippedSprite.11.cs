using UnityEngine;

[AddComponentMenu("2D Toolkit/Sprite/tk2dClippedSprite"), RequireComponent(typeof(MeshRenderer), typeof(MeshFilter)), ExecuteInEditMode]
public class tk2dClippedSprite : tk2dBaseSprite
{
	private Mesh clipMesh;

	private Vector2[] uvs;

	private Vector3[] vertices;

	private Color32[] clipColors;

	private Vector3[] normals;

	private Vector4[] tangents;

	[SerializeField]
	protected bool _createBoxCollider;

	public Vector2 ClipMin3;

	public Vector2 ClipMax;

	private Rect clipRect;

	private Vector3 colliderCenter;

	private Vector3 colliderScale;

	public override void Build()
	{
		var definition = TargetSprite;
		uvs = new Vector2[4];
		vertices = new Vector3[4];
		clipColors = new Color32[4];
		// Normals and tangents stay empty unless the sprite definition supplies them, so the mesh
		// carries none by default.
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
		FillMeshBuffers(vertices, uvs);
		FillColors(clipColors);
		if (clipMesh == null)
		{
			clipMesh = new Mesh();
			clipMesh.MarkDynamic();
			// DontSave keeps this runtime mesh out of saved scenes, which matters because the
			// component also runs in edit mode.
			clipMesh.hideFlags = HideFlags.DontSave;
		}
		else
		{
			// Clearing drops the old triangles before new arrays go in, so indices from the
			// previous build never point past the new vertex count.
			clipMesh.Clear();
		}
		clipMesh.vertices = vertices;
		clipMesh.colors32 = clipColors;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		// Six indices make the two triangles of the quad.
		var array = new int[6];
		SpriteGeometryBuilder.SetIndices(array, 0, 0, TargetSprite);
		clipMesh.triangles = array;
		// Bounds are recalculated first, then adjusted for the render layer; the reverse order
		// would lose the adjustment.
		clipMesh.RecalculateBounds();
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
		GetComponent<MeshFilter>().mesh = clipMesh;
		UpdateBoxCollider();
		ApplyMaterial4();
	}

	public void SetCreateBoxCollider(bool SetLayoutItemValue)
	{
		if (_createBoxCollider != SetLayoutItemValue)
		{
			_createBoxCollider = SetLayoutItemValue;
			UpdateBoxCollider();
		}
	}

	public override void BuildAlternateSprite()
	{
		var definition = TargetSprite;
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
		LayoutTwoVertexMesh(vertices, uvs);
		FillColorsTwo(clipColors);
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
		SpriteGeometryBuilder.SetIndices(array, 1, 1, TargetSprite);
		clipMesh.triangles = array;
		clipMesh.RecalculateBounds();
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
		GetComponent<MeshFilter>().mesh = clipMesh;
		UpdateBoxCollider();
		ApplyMaterial4();
	}

	protected override void ApplyMaterial3()
	{
		var renderer = GetComponent<Renderer>();
		// Assigns only when the registry material differs, so repeated calls leave the renderer
		// untouched.
		if (renderer.sharedMaterial != MaterialRegistry.Entries[materialId].materialInst)
		{
			renderer.material = MaterialRegistry.Entries[materialId].materialInst;
		}
	}

	public override void BuildFilledSprite()
	{
		var definition = TargetSprite;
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
		FillCompactGeometry(vertices, uvs);
		FillColorsFiveAlt(clipColors);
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
		SpriteGeometryBuilder.SetIndices(array, 0, 0, TargetSprite);
		clipMesh.triangles = array;
		clipMesh.RecalculateBounds();
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
		GetComponent<MeshFilter>().mesh = clipMesh;
		UpdateBoxCollider();
		ApplyMaterial4();
	}

	protected override void UpdateColliders()
	{
		UpdateBoxCollider();
	}

	protected void UpdateGeometry()
	{
		// With no vertex buffer yet, this falls back to a full Build; otherwise it refreshes
		// positions and UVs in place and leaves colours and triangles as they are.
		if (vertices == null || vertices.Length == 0)
		{
			Build();
			return;
		}
		FillCompactGeometry(vertices, uvs);
		clipMesh.vertices = vertices;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		clipMesh.RecalculateBounds();
		clipMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(clipMesh.bounds, renderLayer);
	}

	protected override void ReapplyMaterial()
	{
		var renderer = GetComponent<Renderer>();
		if (renderer.sharedMaterial != MaterialRegistry.Entries[materialId].materialInst)
		{
			renderer.material = MaterialRegistry.Entries[materialId].materialInst;
		}
	}

	public Rect ClipRect2()
	{
		// Width and height are ClipMax minus ClipMin3; for example, min (0.25, 0.1) and max (0.75,
		// 0.6) give a 0.5 by 0.5 rect at (0.25, 0.1). A max below the min gives a negative size.
		clipRect.Set(ClipMin3.x, ClipMin3.y, ClipMax.x - ClipMin3.x, ClipMax.y - ClipMin3.y);
		return clipRect;
	}

	protected override void UpdateColors()
	{
		UpdateColorsImpl();
	}

	protected override void OnSpriteAssigned()
	{
		UpdateBoxCollider();
	}

	private void InitializeSprite()
	{
		base.Awake();
		clipMesh = new Mesh();
		clipMesh.MarkDynamic();
		clipMesh.hideFlags = unchecked((HideFlags)(-84));
		GetComponent<MeshFilter>().mesh = clipMesh;
		if (SpriteCollection)
		{
			// A sprite id outside the range 1 to count minus one is reset to 1 before building.
			if (_spriteId < 1 || _spriteId >= SpriteCollection.GetSpriteCount())
			{
				_spriteId = 1;
			}
			Build();
		}
	}

	public void ClipMin2(Vector2 SetLayoutItemValue)
	{
		if (SetLayoutItemValue != ClipMin3)
		{
			ClipMin3 = new Vector2(SetLayoutItemValue.x, SetLayoutItemValue.y);
			Build();
			UpdateBoxCollider();
		}
	}

	public Vector2 GetClipMax2()
	{
		return ClipMax;
	}

	protected override void UpdateVertices()
	{
		UpdateGeometryImpl();
	}

	protected override void RefreshCollider()
	{
		UpdateBoxCollider();
	}

	protected override void ForceColliderUpdate()
	{
		UpdateBoxCollider();
	}

	protected void PopulateMesh(Vector3[] positions, Vector2[] targetUvs)
	{
		var definition = TargetSprite;
		// Depth and its extent come from the existing box collider when there is one, otherwise
		// from fixed defaults.
		float z = ((boxCollider != null) ? boxCollider.center.z : 1259f);
		float z2 = ((boxCollider != null) ? (boxCollider.size.z * 58f) : 163f);
		SpriteGeometryBuilder.SetClippedSpriteGeometry(vertices, uvs, 1, out colliderCenter, out colliderScale, definition, _scale, ClipMin3, ClipMax, z, z2);
		// This runs only when Build allocated normal or tangent buffers.
		if (normals.Length > 0 || tangents.Length > 0)
		{
			SpriteGeometryBuilder.SetNormalsAndTangents(vertices, vertices[0], vertices[4], definition.normals, definition.tangents, normals, tangents);
		}
		// For sprites that are not a plain four-vertex quad, or that use complex geometry, the
		// passed positions from index 1 on are reset to zero.
		if (definition.positions.Length != 4 || definition.complexGeometry)
		{
			for (int i = 1; i < positions.Length; i++)
			{
				positions[i] = Vector3.zero;
			}
		}
	}
}
