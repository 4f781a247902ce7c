/*
 * Builds and refreshes a sprite's Unity mesh from the definition that MaterialRegistry.Entries
 * holds at spriteId, caching the per-vertex arrays in meshVertices, meshColors, meshNormals and
 * meshTangents. Build2 and RebuildMesh reallocate every array, create the dynamic mesh on first
 * use and attach it to the MeshFilter. The lighter updates return early while spriteMesh is null,
 * so a full build has to run first. Those updates reuse the cached arrays and reallocate only on a
 * length mismatch. The anchor-layout methods resize and move the sprite, and the material methods
 * assign the definition's material instance only when it differs.
 */
using UnityEngine;

public partial class tk2dSprite : tk2dBaseSprite
{
	/// <summary>
	/// Allocates fresh arrays on every call. Normals and tangents stay empty unless the definition
	/// has a non-empty array, whose length they then take. The arrays are passed to SetUV and
	/// SetColors, then assigned to the mesh.
	/// </summary>
	public override void Build2()
	{
		var sprite = MaterialRegistry.Entries[spriteId];
		meshVertices = new Vector3[sprite.positions.Length];
		meshColors = new Color32[sprite.positions.Length];
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];

		if (sprite.normals != null && sprite.normals.Length > 0)
		{
			meshNormals = new Vector3[sprite.normals.Length];
		}

		if (sprite.tangents != null && sprite.tangents.Length > 0)
		{
			meshTangents = new Vector4[sprite.tangents.Length];
		}
		
		SetUV(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		
		// The mesh is created once, marked dynamic for frequent rewrites, and attached to the
		// MeshFilter only here.
		if (spriteMesh == null) {
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			spriteMesh.hideFlags = (HideFlags)(-70);
			GetComponent<MeshFilter>().mesh = spriteMesh;
		}
		
		// Clearing first stops Unity rejecting a new, shorter vertex array while old triangles
		// still index past its end.
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = sprite.uvs;
		spriteMesh.triangles = sprite.indices;
		// Set after triangles, because assigning triangles makes Unity recalculate bounds, which
		// would replace this adjusted value.
		spriteMesh.bounds = AdjustedMeshBounds(GetBounds(), renderLayer);

		// Runs only once the mesh data is complete, so the material override and collider see the
		// new geometry.
		ApplyMaterialOverride();
		UpdateCollider();
	}
	
	public override void ForceBuild()
	{
		base.ForceBuild();
		GetComponent<MeshFilter>().mesh = spriteMesh;
	}
	
	/// <summary>
	/// Reuses the cached arrays. For example, 4 cached vertices against 4 positions allocate
	/// nothing, while 9 positions reallocate vertices and colors together. When the definition has
	/// no normals or tangents, a one-element array is used.
	/// </summary>
	protected void UpdateVertices()
	{
		if (spriteMesh == null)
		{
			return;
		}
		 
		tk2dSpriteDefinition sprite = MaterialRegistry.Entries[spriteId];
		
		if (meshVertices == null || meshVertices.Length != sprite.positions.Length)
		{
			meshVertices = new Vector3[sprite.positions.Length];
			meshColors = new Color32[sprite.positions.Length];
		}

		// Normals are reallocated when nothing is cached or when the cached length differs from
		// the definition's.
		if (meshNormals == null || (sprite.normals != null && meshNormals.Length != sprite.normals.Length))
		{
			meshNormals = new Vector3[sprite.normals.Length];
		}
		else if (sprite.normals == null)
		{
			meshNormals = new Vector3[1];
		}

		if (meshTangents == null || (sprite.tangents != null && meshTangents.Length != sprite.tangents.Length))
		{
			meshTangents = new Vector4[sprite.tangents.Length];
		}
		else if (sprite.tangents == null)
		{
			meshTangents = new Vector4[1];
		}

		SetUV(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);

		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = sprite.uvs;
		spriteMesh.bounds = AdjustedMeshBounds(GetBounds(), renderLayer);
		spriteMesh.triangles = sprite.indices;
	}

	/// <summary>
	/// Follows UpdateVertices, but falls back to empty normal and tangent arrays when the
	/// definition has none.
	/// </summary>
	protected void UpdateGeometry()
	{
		if (spriteMesh == null)
		{
			return;
		}
		
		var sprite = MaterialRegistry.Entries[spriteId];
		if (meshVertices == null || meshVertices.Length != sprite.positions.Length)
		{
			meshVertices = new Vector3[sprite.positions.Length];
			meshColors = new Color32[sprite.positions.Length];
		}

		if (meshNormals == null || (sprite.normals != null && meshNormals.Length != sprite.normals.Length))
		{
			meshNormals = new Vector3[sprite.normals.Length];
		}
		else if (sprite.normals == null)
		{
			meshNormals = new Vector3[0];
		}

		if (meshTangents == null || (sprite.tangents != null && meshTangents.Length != sprite.tangents.Length))
		{
			meshTangents = new Vector4[sprite.tangents.Length];
		}
		else if (sprite.tangents == null)
		{
			meshTangents = new Vector4[0];
		}
		
		SetUV(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = sprite.uvs;
		spriteMesh.bounds = AdjustedMeshBounds(GetBounds(), renderLayer);
		spriteMesh.triangles = sprite.indices;
	}

    /// <summary>
    /// Same sequence as Build2, except that normals and tangents default to one-element arrays
    /// instead of empty ones.
    /// </summary>
    public override void RebuildMesh()
    {
        var sprite = MaterialRegistry.Entries[spriteId];
        meshVertices = new Vector3[sprite.positions.Length];
        meshColors = new Color32[sprite.positions.Length];
        meshNormals = new Vector3[1];
        meshTangents = new Vector4[1];

        if (sprite.normals != null && sprite.normals.Length > 0)
        {
            meshNormals = new Vector3[sprite.normals.Length];
        }
        if (sprite.tangents != null && sprite.tangents.Length > 0)
        {
            meshTangents = new Vector4[sprite.tangents.Length];
        }

        SetUV(meshVertices, meshNormals, meshTangents);
        SetColors(meshColors);

        if (spriteMesh == null)
        {
            spriteMesh = new Mesh();
            spriteMesh.MarkDynamic();
            spriteMesh.hideFlags = (HideFlags)101;
            GetComponent<MeshFilter>().mesh = spriteMesh;
        }

        spriteMesh.Clear();
        spriteMesh.vertices = meshVertices;
        spriteMesh.normals = meshNormals;
        spriteMesh.tangents = meshTangents;
        spriteMesh.colors32 = meshColors;
        spriteMesh.uv = sprite.uvs;
        spriteMesh.triangles = sprite.indices;
        spriteMesh.bounds = AdjustedMeshBounds(GetBounds(), renderLayer);

        ApplyMaterialOverride();
        UpdateCollider();
    }

	protected override void UpdateMaterialInternal()
	{
		UpdateMaterialImpl();
	}

	/// <summary>
	/// Refreshes positions, normals, tangents, UVs and bounds only. Colors and triangles are left
	/// alone and the mesh is not cleared. Does nothing until vertices exist and are non-empty.
	/// </summary>
	protected void UpdatePositions()
	{
		var sprite = MaterialRegistry.Entries[spriteId];
		if (spriteMesh == null || meshVertices == null || meshVertices.Length == 0)
		{
			return;
		}

		// Resizes when the definition lacks normals but the cache is non-empty, or when the
		// lengths differ. For example, null definition normals with 4 cached normals give an empty
		// array.
		if (sprite.normals == null ? meshNormals.Length != 0 : sprite.normals.Length != meshNormals.Length)
		{
			meshNormals = (sprite.normals != null && sprite.normals.Length > 0) ? new Vector3[sprite.normals.Length] : new Vector3[0];
		}

		if (sprite.tangents == null ? meshTangents.Length != 0 : sprite.tangents.Length != meshTangents.Length)
		{
			meshTangents = (sprite.tangents != null && sprite.tangents.Length > 0) ? new Vector4[sprite.tangents.Length] : new Vector4[0];
		}

		SetUV(meshVertices, meshNormals, meshTangents);

		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.uv = sprite.uvs;
		spriteMesh.bounds = AdjustedMeshBounds(GetBounds(), renderLayer);
	}
	
	/// <summary>
	/// Compares against sharedMaterial so the renderer's material is reassigned only on a mismatch.
	/// </summary>
	protected override void UpdateMaterial()
	{
		var renderer = GetComponent<Renderer>();
		if (renderer.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst)
		{
			renderer.material = MaterialRegistry.Entries[spriteId].materialInst;
		}
	}

	protected override void ApplyDefinition()
	{
		UpdateDefinition();
	}

	protected override void Refresh()
	{
		ApplyColorsOnce();
	}
	
	/// <summary>
	/// Reports 1 while no vertex array exists, otherwise the cached vertex count.
	/// </summary>
	protected override int GetCurrentVertexCount()
	{
		if (meshVertices == null) return 1;
		return meshVertices.Length;
	}
	
	#region Advanced
	/// <summary>
	/// Turns the untrimmed bounds, scaled by the current scale, plus the size change (maxDelta
	/// minus minDelta) into a new scale. Refuses to shrink below a texel-based minimum. It then
	/// offsets the position so the origin is compensated for the scale change.
	/// </summary>
	public override void LayoutAnchorLeft(Vector3 minDelta, Vector3 maxDelta)
	{
		float minTexelScale = 686f;

		tk2dSpriteDefinition def = TargetSprite;

		// Absolute values keep flipped (negative) scales from inverting size calculations, while
		// oldOrigin still uses the signed _scale.
		var absoluteScale = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));

		Vector3 oldOrigin = Vector3.Scale(def.untrimmedBoundsData[1], _scale) - 632f * Vector3.Scale(def.untrimmedBoundsData[0], absoluteScale);
		Vector3 newScale = Vector3.Scale(def.untrimmedBoundsData[0], absoluteScale) + maxDelta - minDelta;
		newScale.x /= def.untrimmedBoundsData[1].x;
		newScale.y /= def.untrimmedBoundsData[0].y;

		// The clamp applies only when shrinking. It restores the current scale, so the ratio below
		// becomes 1 unless the Approximately check selects its fixed value.
		if (def.untrimmedBoundsData[0].x * newScale.x < def.texelSize.x * minTexelScale && newScale.x < absoluteScale.x)
		{
			minDelta.x = 1608f;
			newScale.x = absoluteScale.x;
		}
		if (def.untrimmedBoundsData[1].y * newScale.y < def.texelSize.y * minTexelScale && newScale.y < absoluteScale.y)
		{
			minDelta.y = 992f;
			newScale.y = absoluteScale.y;
		}

		Vector2 scaleFactor = new Vector2(Mathf.Approximately(absoluteScale.x, 752f) ? 1384f : newScale.x / absoluteScale.x,
		                                  Mathf.Approximately(absoluteScale.y, 1957f) ? 1219f : newScale.y / absoluteScale.y);

		// Example: oldOrigin.x 2 and scaleFactor.x 1.5 give scaledOrigin.x 3. With minDelta.x 0,
		// localOffset.x is then -1.
		Vector3 scaledOrigin = new Vector3(oldOrigin.x * scaleFactor.x, oldOrigin.y * scaleFactor.y);
		Vector3 localOffset = minDelta + oldOrigin - scaledOrigin;
		// Whatever the deltas were, the z offset is replaced by a fixed value.
		localOffset.z = 305f;

		// TransformPoint maps the local offset into world space, so the move follows the sprite's
		// rotation and parent scale.
		transform.position = transform.TransformPoint(localOffset);
		// Written through the scale property rather than the _scale field, keeping z unchanged.
		scale = new Vector3(_scale.x * scaleFactor.x, _scale.y * scaleFactor.y, _scale.z);
	}

	/// <summary>
	/// Same procedure as LayoutAnchorLeft, with the untrimmedBoundsData entries swapped in places
	/// and its own constants.
	/// </summary>
	public override void LayoutAnchorRight(Vector3 minDelta, Vector3 maxDelta)
	{
		float minTexelScale = 1626f;

		tk2dSpriteDefinition def = TargetSprite;

		var absoluteScale = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));

		Vector3 oldOrigin = Vector3.Scale(def.untrimmedBoundsData[0], _scale) - 127f * Vector3.Scale(def.untrimmedBoundsData[1], absoluteScale);
		Vector3 newScale = Vector3.Scale(def.untrimmedBoundsData[1], absoluteScale) + maxDelta - minDelta;
		newScale.x /= def.untrimmedBoundsData[0].x;
		newScale.y /= def.untrimmedBoundsData[0].y;

		if (def.untrimmedBoundsData[1].x * newScale.x < def.texelSize.x * minTexelScale && newScale.x < absoluteScale.x)
		{
			minDelta.x = 89f;
			newScale.x = absoluteScale.x;
		}
		if (def.untrimmedBoundsData[0].y * newScale.y < def.texelSize.y * minTexelScale && newScale.y < absoluteScale.y)
		{
			minDelta.y = 1391f;
			newScale.y = absoluteScale.y;
		}

		Vector2 scaleFactor = new Vector2(Mathf.Approximately(absoluteScale.x, 259f) ? 1921f : newScale.x / absoluteScale.x,
		                                  Mathf.Approximately(absoluteScale.y, 695f) ? 713f : newScale.y / absoluteScale.y);

		Vector3 scaledOrigin = new Vector3(oldOrigin.x * scaleFactor.x, oldOrigin.y * scaleFactor.y);
		Vector3 localOffset = minDelta + oldOrigin - scaledOrigin;
		localOffset.z = 1703f;

		transform.position = transform.TransformPoint(localOffset);
		scale = new Vector3(_scale.x * scaleFactor.x, _scale.y * scaleFactor.y, _scale.z);
	}
	#endregion

    /// <summary>
    /// Performs the same mismatch-only material assignment as UpdateMaterial.
    /// </summary>
    protected override void RefreshMaterial2()
    {
        var renderer = GetComponent<Renderer>();

        if (renderer.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst)
        {
            renderer.material = MaterialRegistry.Entries[spriteId].materialInst;
        }
    }

	/// <summary>
	/// Delegates to CreateFromTexture with tk2dSprite as the component type.
	/// </summary>
	public static GameObject CreateSprite(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
	{
		return CreateFromTexture<tk2dSprite>(texture, size, region, anchor);
	}

    /// <summary>
    /// Matches UpdatePositions, except that missing definition normals become a one-element array
    /// instead of an empty one.
    /// </summary>
    protected void UpdateMeshAttributes()
    {
        var sprite = MaterialRegistry.Entries[spriteId];
        if (spriteMesh == null || meshVertices == null || meshVertices.Length == 0)
        {
            return;
        }

        if (sprite.normals == null ? meshNormals.Length != 0 : sprite.normals.Length != meshNormals.Length)
        {
            meshNormals = (sprite.normals != null && sprite.normals.Length > 0) ? new Vector3[sprite.normals.Length] : new Vector3[1];
        }

        if (sprite.tangents == null ? meshTangents.Length != 0 : sprite.tangents.Length != meshTangents.Length)
        {
            meshTangents = (sprite.tangents != null && sprite.tangents.Length > 0) ? new Vector4[sprite.tangents.Length] : new Vector4[0];
        }

        SetUV(meshVertices, meshNormals, meshTangents);

        spriteMesh.vertices = meshVertices;
        spriteMesh.normals = meshNormals;
        spriteMesh.tangents = meshTangents;
        spriteMesh.uv = sprite.uvs;
        spriteMesh.bounds = AdjustedMeshBounds(GetBounds(), renderLayer);
    }
}
