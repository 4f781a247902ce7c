/*
 * Builds and refreshes the Unity Mesh that draws a tk2dSprite from the sprite definition at
 * MaterialRegistry.Entries[spriteId], and its methods share the fields spriteMesh, meshVertices,
 * meshColors, meshNormals and meshTangents. Build, BuildMesh2 and RebuildMesh allocate fresh
 * arrays sized from the definition, fill them through SetPositions and SetColors, create the mesh
 * on first use, and upload vertices, colors, uvs, triangles and bounds. UpdateVertices and
 * UpdateMeshData reuse the vertex array and push only positions, uvs and bounds, while the color
 * methods push only colors. Each of these update methods returns early until a build has created
 * the mesh and a non-empty vertex array.
 */
using System;
using UnityEngine;

public partial class tk2dSprite : tk2dBaseSprite
{
	/// <summary>
	/// Repositions an existing mesh without rebuilding it: meshVertices is not reallocated, and
	/// triangles and colors stay as the last build left them.
	/// </summary>
	protected void UpdateVertices()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = MaterialRegistry.Entries[spriteId];
		if (spriteMesh == null || meshVertices == null || meshVertices.Length == 0)
		{
			return;
		}
		// Normals are resized only when the count no longer matches the definition: a null
		// definition array needs an empty meshNormals, otherwise the lengths must be equal. For
		// example, 4 definition normals against an empty array allocates 4. meshNormals must
		// already be non-null here, which every build path ensures.
		if (tk2dSpriteDefinition.normals == null ? meshNormals.Length != 0 : tk2dSpriteDefinition.normals.Length != meshNormals.Length)
		{
			meshNormals = ((tk2dSpriteDefinition.normals == null || tk2dSpriteDefinition.normals.Length <= 0) ? new Vector3[0] : new Vector3[tk2dSpriteDefinition.normals.Length]);
		}
		// Same rule for tangents, with Vector4 entries.
		if (tk2dSpriteDefinition.tangents == null ? meshTangents.Length != 0 : tk2dSpriteDefinition.tangents.Length != meshTangents.Length)
		{
			meshTangents = ((tk2dSpriteDefinition.tangents == null || tk2dSpriteDefinition.tangents.Length <= 0) ? new Vector4[0] : new Vector4[tk2dSpriteDefinition.tangents.Length]);
		}
		// SetPositions fills the arrays in place, so they are uploaded only after it returns.
		SetPositions(meshVertices, meshNormals, meshTangents);
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.uv = tk2dSpriteDefinition.uvs;
		// Bounds come from GetBounds adjusted for renderLayer rather than from the raw vertex
		// positions.
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
	}

	protected override void BuildOnCreate()
	{
		BuildInternal();
	}

	protected override void BuildOnAwake()
	{
		RefreshInternal();
	}

	protected override int GetVertexCount()
	{
		if (meshVertices == null)
		{
			return 0;
		}
		return meshVertices.Length;
	}

	public override void BuildMesh2()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = MaterialRegistry.Entries[spriteId];
		// Colors share the position count, so there is one color per vertex.
		meshVertices = new Vector3[tk2dSpriteDefinition.positions.Length];
		meshColors = new Color32[tk2dSpriteDefinition.positions.Length];
		// Normals and tangents start empty and are sized only when the definition supplies them,
		// so definitions without them give a mesh with none.
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];
		if (tk2dSpriteDefinition.normals != null && tk2dSpriteDefinition.normals.Length != 0)
		{
			meshNormals = new Vector3[tk2dSpriteDefinition.normals.Length];
		}
		if (tk2dSpriteDefinition.tangents != null && tk2dSpriteDefinition.tangents.Length != 0)
		{
			meshTangents = new Vector4[tk2dSpriteDefinition.tangents.Length];
		}
		SetPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		if (spriteMesh == null)
		{
			// Created only once; later builds reuse this Mesh object and just clear it.
			// MarkDynamic tells Unity the buffers will be rewritten often.
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			// The bitwise complement sets every HideFlags bit except NotEditable and
			// DontUnloadUnusedAsset.
			spriteMesh.hideFlags = ~(HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset);
			// Requires a MeshFilter on the same GameObject; the filter is pointed at the mesh only
			// when the mesh is created.
			GetComponent<MeshFilter>().mesh = spriteMesh;
		}
		// Clearing first drops the old triangle list, so a definition with fewer positions than
		// before leaves no indices past the end of the new vertex array.
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = tk2dSpriteDefinition.uvs;
		spriteMesh.triangles = tk2dSpriteDefinition.indices;
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
		ApplyMaterialOverride();
		UpdateCollider();
	}

	/// <summary>
	/// Looks the sprite up by name, while AddComponent2 and AddComponent take a numeric id; all
	/// three forward to tk2dBaseSprite.AddComponent&lt;tk2dSprite&gt;.
	/// </summary>
	public static tk2dSprite AddComponentByName(GameObject go, tk2dSpriteCollectionData spriteCollection, string spriteName)
	{
		return tk2dBaseSprite.AddComponent<tk2dSprite>(go, spriteCollection, spriteName);
	}

	protected override void OnMeshUpdate()
	{
		UpdateMesh2();
	}

	protected override void OnTriangulate()
	{
		BuildTriangulatedMesh();
	}

	/// <summary>
	/// Rewrites only vertex colors in place, and is skipped until a build has allocated meshColors
	/// and created the mesh.
	/// </summary>
	protected void ApplyColors()
	{
		if (spriteMesh == null || meshColors == null || meshColors.Length == 0)
		{
			return;
		}
		SetColors(meshColors);
		spriteMesh.colors32 = meshColors;
	}

	/// <summary>
	/// Same steps as UpdateVertices.
	/// </summary>
	protected void UpdateMeshData()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = MaterialRegistry.Entries[spriteId];
		if (spriteMesh == null || meshVertices == null || meshVertices.Length == 0)
		{
			return;
		}
		if (tk2dSpriteDefinition.normals == null ? meshNormals.Length != 0 : tk2dSpriteDefinition.normals.Length != meshNormals.Length)
		{
			meshNormals = ((tk2dSpriteDefinition.normals == null || tk2dSpriteDefinition.normals.Length <= 0) ? new Vector3[0] : new Vector3[tk2dSpriteDefinition.normals.Length]);
		}
		if (tk2dSpriteDefinition.tangents == null ? meshTangents.Length != 0 : tk2dSpriteDefinition.tangents.Length != meshTangents.Length)
		{
			meshTangents = ((tk2dSpriteDefinition.tangents == null || tk2dSpriteDefinition.tangents.Length <= 0) ? new Vector4[0] : new Vector4[tk2dSpriteDefinition.tangents.Length]);
		}
		SetPositions(meshVertices, meshNormals, meshTangents);
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.uv = tk2dSpriteDefinition.uvs;
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
	}

	protected override void ApplyMaterial()
	{
		Renderer component = GetComponent<Renderer>();
		// Assigns only when the renderer's shared material is not already the definition's
		// materialInst.
		if (component.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst)
		{
			component.material = MaterialRegistry.Entries[spriteId].materialInst;
		}
	}

	/// <summary>
	/// Resizes the sprite by the deltas dMin and dMax. The untrimmed size times the absolute scale,
	/// grown by dMax - dMin and divided back by the untrimmed size, gives a target scale for x and
	/// y. The ratio of target to current scale rescales the sprite, and the transform is shifted to
	/// offset the change.
	/// </summary>
	public override void ReshapeBounds(Vector3 dMin, Vector3 dMax)
	{
		float num = 306f;
		tk2dSpriteDefinition tk2dSpriteDefinition = TargetSprite;
		// Taking the absolute value means a mirrored sprite, with negative scale, is sized by
		// magnitude and not sign.
		Vector3 vector = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		Vector3 vector2 = Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[0], _scale) - 1348f * Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[1], vector);
		Vector3 b = Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[1], vector) + dMax - dMin;
		b.x /= tk2dSpriteDefinition.untrimmedBoundsData[1].x;
		b.y /= tk2dSpriteDefinition.untrimmedBoundsData[1].y;
		// When the target falls below a texel-based minimum and below the current scale, that axis
		// keeps its current scale instead of shrinking.
		if (tk2dSpriteDefinition.untrimmedBoundsData[0].x * b.x < tk2dSpriteDefinition.texelSize.x * num && b.x < vector.x)
		{
			dMin.x = 1628f;
			b.x = vector.x;
		}
		if (tk2dSpriteDefinition.untrimmedBoundsData[1].y * b.y < tk2dSpriteDefinition.texelSize.y * num && b.y < vector.y)
		{
			dMin.y = 1268f;
			b.y = vector.y;
		}
		Vector2 vector3 = new Vector3(Mathf.Approximately(vector.x, 508f) ? 1199f : (b.x / vector.x), Mathf.Approximately(vector.y, 465f) ? 1943f : (b.y / vector.y));
		Vector3 vector4 = new Vector3(vector2.x * vector3.x, vector2.y * vector3.y);
		Vector3 vector5 = dMin + vector2 - vector4;
		vector5.z = 1425f;
		// vector5 is a local offset; TransformPoint converts it into the new world position.
		base.transform.position = base.transform.TransformPoint(vector5);
		// Only x and y are multiplied by the ratio; z scale is kept.
		scale = new Vector3(_scale.x * vector3.x, _scale.y * vector3.y, _scale.z);
	}

	public static tk2dSprite AddComponent2(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId)
	{
		return tk2dBaseSprite.AddComponent<tk2dSprite>(go, spriteCollection, spriteId);
	}

	protected override void OnGeometryChanged()
	{
		UpdateGeometry();
	}

	protected override void OnAttributesChanged()
	{
		UpdateMeshAttributes();
	}

	protected override void OnRelease()
	{
		ReleaseMeshes();
	}

	protected void DestroyMeshes2()
	{
		// Unity's bool conversion is false for null and for destroyed objects, so a missing mesh
		// is skipped. Destroy takes effect after the current frame's update.
		if (spriteMesh)
		{
			UnityEngine.Object.Destroy(spriteMesh);
		}
		if (secondaryMesh)
		{
			UnityEngine.Object.Destroy(secondaryMesh);
		}
	}

	public static GameObject CreateFromTexture2(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
	{
		return tk2dBaseSprite.CreateFromTexture<tk2dSprite>(texture, size, region, anchor);
	}

	/// <summary>
	/// Same steps as ApplyColors.
	/// </summary>
	protected void ApplyColorsOnce()
	{
		if (spriteMesh == null || meshColors == null || meshColors.Length == 0)
		{
			return;
		}
		SetColors(meshColors);
		spriteMesh.colors32 = meshColors;
	}

	public override void Build()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = MaterialRegistry.Entries[spriteId];
		meshVertices = new Vector3[tk2dSpriteDefinition.positions.Length];
		meshColors = new Color32[tk2dSpriteDefinition.positions.Length];
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];
		if (tk2dSpriteDefinition.normals != null && tk2dSpriteDefinition.normals.Length != 0)
		{
			meshNormals = new Vector3[tk2dSpriteDefinition.normals.Length];
		}
		if (tk2dSpriteDefinition.tangents != null && tk2dSpriteDefinition.tangents.Length != 0)
		{
			meshTangents = new Vector4[tk2dSpriteDefinition.tangents.Length];
		}
		SetPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		if (spriteMesh == null)
		{
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			// DontSave keeps the mesh from being saved with the scene and from being unloaded as
			// unused.
			spriteMesh.hideFlags = HideFlags.DontSave;
			GetComponent<MeshFilter>().mesh = spriteMesh;
		}
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = tk2dSpriteDefinition.uvs;
		spriteMesh.triangles = tk2dSpriteDefinition.indices;
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
		ApplyMaterialOverride();
		UpdateCollider();
	}

	protected override void OnRebuild()
	{
		RefreshMeshData();
	}

	private void Initialize()
	{
		// Base Awake runs before the mesh exists.
		base.Awake();
		// Unlike the build methods, this creates a new mesh unconditionally.
		spriteMesh = new Mesh();
		spriteMesh.MarkDynamic();
		spriteMesh.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInBuild);
		GetComponent<MeshFilter>().mesh = spriteMesh;
		// Without a live collection, no build runs and the mesh stays empty.
		if ((bool)SpriteCollection)
		{
			// Build indexes definitions by id, so ids below 0 or at or above spriteCount are reset
			// to 0 first.
			if (_spriteId < 0 || _spriteId >= SpriteCollection.spriteCount)
			{
				_spriteId = 0;
			}
			Build();
		}
	}

	/// <summary>
	/// Same steps as ApplyColors.
	/// </summary>
	protected void RefreshColors()
	{
		if (spriteMesh == null || meshColors == null || meshColors.Length == 0)
		{
			return;
		}
		SetColors(meshColors);
		spriteMesh.colors32 = meshColors;
	}

	public override void ForceRebuild()
	{
		base.ForceBuild();
		// Reassigns the filter after the base rebuild so it points at the current spriteMesh.
		GetComponent<MeshFilter>().mesh = spriteMesh;
	}

	/// <summary>
	/// Unlike GetVertexCount, a null array reports 1 rather than 0, while an allocated empty array
	/// still reports 0.
	/// </summary>
	protected override int GetVertexCountOrOne()
	{
		if (meshVertices == null)
		{
			return 1;
		}
		return meshVertices.Length;
	}

	protected override void OnRefresh()
	{
		RefreshInternal();
	}

	/// <summary>
	/// Same steps as Build, differing only in the hide flags on a newly created mesh.
	/// </summary>
	public override void RebuildMesh()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = MaterialRegistry.Entries[spriteId];
		meshVertices = new Vector3[tk2dSpriteDefinition.positions.Length];
		meshColors = new Color32[tk2dSpriteDefinition.positions.Length];
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];
		if (tk2dSpriteDefinition.normals != null && tk2dSpriteDefinition.normals.Length != 0)
		{
			meshNormals = new Vector3[tk2dSpriteDefinition.normals.Length];
		}
		if (tk2dSpriteDefinition.tangents != null && tk2dSpriteDefinition.tangents.Length != 0)
		{
			meshTangents = new Vector4[tk2dSpriteDefinition.tangents.Length];
		}
		SetPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		if (spriteMesh == null)
		{
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			// The complement sets every flag except HideInInspector, DontSaveInEditor and
			// NotEditable.
			spriteMesh.hideFlags = ~(HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable);
			GetComponent<MeshFilter>().mesh = spriteMesh;
		}
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = tk2dSpriteDefinition.uvs;
		spriteMesh.triangles = tk2dSpriteDefinition.indices;
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
		ApplyMaterialOverride();
		UpdateCollider();
	}

	public static tk2dSprite AddComponent(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId)
	{
		return tk2dBaseSprite.AddComponent<tk2dSprite>(go, spriteCollection, spriteId);
	}
}
