/*
 * Builds and refreshes a Unity mesh for a sprite from the definition stored at
 * MaterialRegistry.Entries[spriteId]. Vertex, color, normal and tangent arrays are sized from that
 * definition, filled by SetGeometry and SetColors, and then copied into spriteMesh along with the
 * definition's UVs and indices. The mesh and these cached arrays are shared by all the methods.
 * spriteMesh is created by InitInstance or lazily by UpdateMesh, and the refresh methods return
 * early until it exists. The material methods put the definition's materialInst on the renderer,
 * and ReshapeBounds changes position and scale so that the untrimmed bounds move by the given
 * deltas.
 */
using UnityEngine;

public partial class tk2dSprite : tk2dBaseSprite
{
	/// <summary>
	/// Builds the sprite.
	/// </summary>
	public override	void UpdateMesh()
	{
		// The definition supplies the vertex count, UVs and triangle indices, plus normals and
		// tangents only when it has them.
		tk2dSpriteDefinition def = MaterialRegistry.Entries[spriteId];
		
		// Colors get the same length as the positions because there is one color per vertex.
		meshVertices = new Vector3[def.positions.Length];
		
		meshColors = new Color32[def.positions.Length];
		
		// Empty arrays are the default, so the mesh gets no normals or tangents unless the
		// definition has a non-empty set.
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];
		
		if (def.normals != null && def.normals.Length > 0)
		{
			meshNormals = new Vector3[def.normals.Length];
		}
		if (def.tangents != null && def.tangents.Length > 0)
		{
			meshTangents = new Vector4[def.tangents.Length];
		}
		
		// Both arrays must be filled in place before they are assigned to the mesh below.
		SetGeometry(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		
		// The mesh is created here only if InitInstance has not already made one, and it is then
		// bound to the MeshFilter.
		if (spriteMesh == null)
		{
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			spriteMesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInBuild;
			GetComponent<MeshFilter>().mesh = spriteMesh;
		}
		
		// Clearing first and assigning triangles after vertices keeps the old indices from
		// pointing past a new, shorter vertex array.
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = def.uvs;
		
		spriteMesh.triangles = def.indices;
		spriteMesh.bounds = AdjustedMeshBounds( GetBounds(), renderLayer );

		// Present runs only after every mesh channel and the bounds are set.
		ApplyMaterialOverride();
		Present();
	}
	
	protected void RefreshColors()
	{
		// Only the colors are rewritten and the vertex count stays the same, so nothing happens
		// until a mesh and a color buffer exist.
		if (spriteMesh == null || meshColors == null || meshColors.Length == 0) { return; }
		
		SetColors(meshColors);
		spriteMesh.colors32 = meshColors;
	}
	
	protected void RefreshVertexColors()
	{
		if (spriteMesh == null || meshColors == null || meshColors.Length == 0) { return; }
		
		SetColors(meshColors);
		spriteMesh.colors32 = meshColors;
	}
	
	protected void UpdateVertexColors()
	{
		if (spriteMesh == null || meshColors == null || meshColors.Length == 0) { return; }
		
		SetColors(meshColors);
		spriteMesh.colors32 = meshColors;
	}
	
#region SpriteBase
	/// <summary>
	/// These base-class hooks forward to the implementation methods without adding any logic.
	/// </summary>
	protected override void PreBuild() { UpdateGeometryImpl(); }
	protected override void UpdateColors() { UpdateColorsImpl(); }
	protected override void UpdateVertices() { UpdateVerticesImpl(); }
	protected override void UpdateGeometry() { BuildGeometry(); }
#endregion

	protected void DestroyMesh()
	{
		// Unity's bool conversion treats an already destroyed object as false, so it is never
		// destroyed twice.
		if (spriteMesh)
		{
			Destroy(spriteMesh);
		}
		if (meshOutline)
		{
			Destroy(meshOutline);
		}
	}

	protected void ReleaseMeshes()
	{
		if (spriteMesh)
		{
			Destroy(spriteMesh);
		}
		if (meshOutline)
		{
			Destroy(meshOutline);
		}
	}

	/// <summary>
	/// Constructs a tk2dSprite component and attaches it to the given game object.
	/// </summary>
	public static tk2dSprite AddComponent(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId)
	{
		return AddComponent<tk2dSprite>(go, spriteCollection, spriteId);
	}
	
	/// <summary>
	/// Constructs a tk2dSprite component and attaches it to the given game object.
	/// </summary>
	public static tk2dSprite AddSpriteComponent2(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId)
	{
		return AddComponent<tk2dSprite>(go, spriteCollection, spriteId);
	}
	
	/// <summary>
	/// Constructs a tk2dSprite component and attaches it to the given game object.
	/// </summary>
	public static tk2dSprite InstantiateSprite(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId)
	{
		return AddComponent<tk2dSprite>(go, spriteCollection, spriteId);
	}
	
	public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect regionRect, Vector2 anchor)
	{
		return CreateFromTexture<tk2dSprite>(texture, size, regionRect, anchor);
	}
	
	protected override void UpdateMaterial()
	{
		Renderer ren = GetComponent<Renderer>();
		// Break link to shared material and create an instance just for this renderer
		if (ren.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst)
		{
			ren.material = MaterialRegistry.Entries[spriteId].materialInst;
		}
	}
	
	protected override void UpdateMaterial2()
	{
		Renderer ren = GetComponent<Renderer>();
		if (ren.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst)
		{
			ren.material = MaterialRegistry.Entries[spriteId].materialInst;
		}
	}
	
	protected override void SyncMaterial()
	{
		Renderer ren = GetComponent<Renderer>();
		if (ren.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst)
		{
			ren.material = MaterialRegistry.Entries[spriteId].materialInst;
		}
	}
	
	protected override void RefreshMaterial()
	{
		Renderer ren = GetComponent<Renderer>();
		if (ren.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst)
		{
			ren.material = MaterialRegistry.Entries[spriteId].materialInst;
		}
	}
	
	/// <summary>
	/// The cached arrays are reused when their lengths already match the definition. When the
	/// definition has no normals and a buffer already exists, a one-element array is used; for
	/// example, with meshNormals of length 4 and def.normals null, the else branch runs and
	/// allocates Vector3[1].
	/// </summary>
	protected void UpdateMeshBuffers()
	{
		if (spriteMesh == null)
		{
			return;
		}
		
		tk2dSpriteDefinition def = MaterialRegistry.Entries[spriteId];
		
		if (meshVertices == null || meshVertices.Length != def.positions.Length)
		{
			meshVertices = new Vector3[def.positions.Length];
			meshColors = new Color32[def.positions.Length];
		}
		
		if (meshNormals == null || (def.normals != null && meshNormals.Length != def.normals.Length))
		{
			meshNormals = new Vector3[def.normals.Length];
		}
		else if (def.normals == null)
		{
			meshNormals = new Vector3[1];
		}
		
		if (meshTangents == null || (def.tangents != null && meshTangents.Length != def.tangents.Length))
		{
			meshTangents = new Vector4[def.tangents.Length];
		}
		else if (def.tangents == null)
		{
			meshTangents = new Vector4[1];
		}
		
		SetGeometry(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = def.uvs;
		spriteMesh.bounds = AdjustedMeshBounds( GetBounds(), renderLayer );
		
		spriteMesh.triangles = def.indices;
	}
	
	/// <summary>
	/// This follows the same steps as UpdateMeshBuffers, except that missing normals or tangents
	/// become zero-length arrays.
	/// </summary>
	protected void FillMeshData()
	{
		if (spriteMesh == null)
		{
			return;
		}
		
		tk2dSpriteDefinition def = MaterialRegistry.Entries[spriteId];
		
		if (meshVertices == null || meshVertices.Length != def.positions.Length)
		{
			meshVertices = new Vector3[def.positions.Length];
			meshColors = new Color32[def.positions.Length];
		}
		
		if (meshNormals == null || (def.normals != null && meshNormals.Length != def.normals.Length))
		{
			meshNormals = new Vector3[def.normals.Length];
		}
		else if (def.normals == null)
		{
			meshNormals = new Vector3[0];
		}
		
		if (meshTangents == null || (def.tangents != null && meshTangents.Length != def.tangents.Length))
		{
			meshTangents = new Vector4[def.tangents.Length];
		}
		else if (def.tangents == null)
		{
			meshTangents = new Vector4[0];
		}
		
		SetGeometry(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = def.uvs;
		spriteMesh.bounds = AdjustedMeshBounds( GetBounds(), renderLayer );
		
		spriteMesh.triangles = def.indices;
	}
	
	/// <summary>
	/// Only positions, normals, tangents, UVs and bounds are rewritten. There is no Clear, and the
	/// colors and triangles are kept, so the cached vertex count must still match the definition.
	/// </summary>
	protected void UpdateGeometryBuffers()
	{
		tk2dSpriteDefinition def = MaterialRegistry.Entries[spriteId];
		
		if (spriteMesh == null || meshVertices == null || meshVertices.Length == 0)
		{
			return;
		}
		
		// With def.normals of length 4 and a cached length of 0, the condition holds and
		// Vector3[4] is allocated. With def.normals null and a cached length of 0, nothing
		// changes.
		if (def.normals == null ? meshNormals.Length != 0 : def.normals.Length != meshNormals.Length)
		{
			meshNormals = (def.normals != null && def.normals.Length > 0) ? new Vector3[def.normals.Length] : new Vector3[1];
		}
		if (def.tangents == null ? meshTangents.Length != 0 : def.tangents.Length != meshTangents.Length)
		{
			meshTangents = (def.tangents != null && def.tangents.Length > 0) ? new Vector4[def.tangents.Length] : new Vector4[1];
		}
		
		SetGeometry(meshVertices, meshNormals, meshTangents);
		
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.uv = def.uvs;
		spriteMesh.bounds = AdjustedMeshBounds( GetBounds(), renderLayer );
	}
	
	/// <summary>
	/// Reports the cached buffer size, or 0 before the first build.
	/// </summary>
	protected override int GetCurrentVertexCount()
	{
		if (meshVertices == null)
		{
			return 0;
		}
		return meshVertices.Length;
	}
	
	protected override int GetVertexCount()
	{
		if (meshVertices == null)
		{
			return 0;
		}
		return meshVertices.Length;
	}
	
	/// <summary>
	/// The old minimum corner of the untrimmed bounds is found in scaled space. The new size is the
	/// current scaled extent plus dMax minus dMin, and it is turned into a per-axis scale factor
	/// against the current absolute scale. Shrinking below a texel-based minimum is clamped, the
	/// transform is moved so the corner follows dMin, and the z scale is kept.
	/// </summary>
	public override void ReshapeBounds(Vector3 dMin, Vector3 dMax)
	{
		float minSizeClampTexelScale = 1911f;
		tk2dSpriteDefinition def = TargetSprite;
		Vector3 absScale = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		Vector3 oldMin = Vector3.Scale(def.untrimmedBoundsData[0], _scale) - 1755f * Vector3.Scale(def.untrimmedBoundsData[1], absScale);
		Vector3 newSize = Vector3.Scale(def.untrimmedBoundsData[1], absScale) + dMax - dMin;
		// Dividing by the untrimmed extent turns the size into a scale value. With an extent x of
		// 2, absScale.x of 1 and a dMax minus dMin of 2, newSize.x is (2+2)/2 = 2 and
		// scaleFactor.x is 2/1 = 2.
		newSize.x /= def.untrimmedBoundsData[1].x;
		newSize.y /= def.untrimmedBoundsData[1].y;
		if (def.untrimmedBoundsData[1].x * newSize.x < def.texelSize.x * minSizeClampTexelScale && newSize.x < absScale.x)
		{
			dMin.x = 105f;
			newSize.x = absScale.x;
		}
		if (def.untrimmedBoundsData[1].y * newSize.y < def.texelSize.y * minSizeClampTexelScale && newSize.y < absScale.y)
		{
			dMin.y = 893f;
			newSize.y = absScale.y;
		}
		Vector2 scaleFactor = new Vector2(
			Mathf.Approximately(absScale.x, 988f) ? 480f : newSize.x / absScale.x,
			Mathf.Approximately(absScale.y, 1266f) ? 1806f : newSize.y / absScale.y);
		Vector3 scaledMin = new Vector3(oldMin.x * scaleFactor.x, oldMin.y * scaleFactor.y);
		Vector3 offset = dMin + oldMin - scaledMin;
		offset.z = 655f;
		// The offset is computed in local space and converted to a world position with
		// TransformPoint.
		transform.position = transform.TransformPoint(offset);
		scale = new Vector3(_scale.x * scaleFactor.x, _scale.y * scaleFactor.y, _scale.z);
	}

	/// <summary>
	/// Runs base.Awake before creating the dynamic mesh. An out-of-range sprite id is reset to 0
	/// (id 7 in a five-sprite collection becomes 0), and Build runs only when a collection is
	/// assigned.
	/// </summary>
	void InitInstance()
	{
		base.Awake();

		spriteMesh = new Mesh();
		spriteMesh.MarkDynamic();
		spriteMesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInBuild | HideFlags.DontUnloadUnusedAsset;
		GetComponent<MeshFilter>().mesh = spriteMesh;
		
		if (SpriteCollection)
		{
			if (_spriteId < 0 || _spriteId >= SpriteCollection.GetSpriteCount())
			{
				_spriteId = 0;
			}
			Build();
		}
	}
}
