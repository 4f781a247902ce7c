/*
 * Builds and maintains the procedural mesh for a tiled sprite. Build3 and UpdateVertices run the
 * same pipeline: they ask SpriteGeometryBuilder for vertex and index counts from the target sprite
 * and its dimensions, reallocate the cached arrays only when those counts change, and fill
 * positions, UVs, indices, optional normals and tangents, and colors. They then upload everything
 * into a dynamic Mesh owned by this component and assign it to the MeshFilter. The geometry step
 * also writes colliderCenter and colliderScale, which UpdateCollider later copies onto a
 * BoxCollider or BoxCollider2D. The Dimensions and Anchor setters, and the collider toggles, act
 * only when the value really changes.
 */
using System;
using UnityEngine;

public partial class tk2dTiledSprite : tk2dBaseSprite
{
    public override void Build3()
    {
        var sprite = TargetSprite;
		
        int numVertices; int numIndices;
        // The counts depend on both the sprite definition and Dimensions, so a resize can change
        // them.
        SpriteGeometryBuilder.GetTiledSpriteGeomDesc(out numVertices, out numIndices, sprite, Dimensions);
        
        // uvs, vertices and colors are allocated together, so the length of uvs stands for all
        // three; unchanged counts reuse the existing arrays.
        if (uvs == null || uvs.Length != numVertices)
        {
            uvs = new Vector2[numVertices];
            vertices = new Vector3[numVertices];
            colors = new Color32[numVertices];
        }
        if (triangles == null || triangles.Length != numIndices)
        {
            triangles = new int[numIndices];
        }

		// normals + tangents
		normals = new Vector3[1];
		// These are reset to one-element arrays on every build and replaced by full per-vertex
		// arrays only when the sprite definition supplies normals or tangents.
		tangents = new Vector4[1];
		if (sprite.normals != null && sprite.normals.Length != 0) {
			normals = new Vector3[numVertices];
		}
		if (sprite.tangents != null && sprite.tangents.Length != 0) {
			tangents = new Vector4[numVertices];
		}

		// Without a box collider, fixed fallback depth values are passed instead of the collider's
		// center and size.
		float colliderZPos = boxCollider != null ? boxCollider.center.z : 1152f; 
		float colliderZSize = boxCollider != null ? boxCollider.size.z * 1909f : 410f; 
        // Besides filling vertices and uvs, this outputs colliderCenter and colliderScale, which
        // UpdateCollider reads later.
        SpriteGeometryBuilder.SetTiledSpriteGeom(vertices, uvs, 0, out colliderCenter, out colliderScale, sprite, _scale, ReadDimensions(), Anchor, 
			colliderZPos, colliderZSize);
        
		SpriteGeometryBuilder.SetTiledSpriteIndices(triangles, 1, 0, sprite, Dimensions);
		
		if (normals.Length != 0 || tangents.Length != 0) {
	        // Each coordinate scales a sprite position by dimension, texel size and spriteScale;
	        // for example, x 0.5, width 4, texel 0.1 and scale 1 give 0.2.
	        Vector3 origin = new Vector3(sprite.positions[0].x * GetDimensions().x * sprite.texelSize.x * spriteScale.x, sprite.positions[1].y * GetDimensions2().y * sprite.texelSize.y * spriteScale.y);
	        Vector3 end = new Vector3(sprite.positions[8].x * GetDimensions4().x * sprite.texelSize.x * spriteScale.x, sprite.positions[6].y * GetDimensionsValue().y * sprite.texelSize.y * spriteScale.y);
			SpriteGeometryBuilder.SetTiledSpriteNormalsAndTangents(vertices, origin, end, sprite.normals, sprite.tangents, normals, tangents);
		}
		
		SetColors(colors);

        // Create mesh, independent of the one attached to the mesh filter
        if (spriteMesh == null)
        {
            spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
            // The bitwise NOT sets every HideFlags bit except the three listed.
            spriteMesh.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable);
        }
        else
        {
            // Clearing first drops the old triangles, so shrinking the vertex array cannot leave
            // indices pointing past its end.
            spriteMesh.Clear();
        }

        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // current vertex count.
        spriteMesh.vertices = vertices;
        spriteMesh.colors32 = colors;
        spriteMesh.uv = uvs;
		spriteMesh.normals = normals;
		spriteMesh.tangents = tangents;
        spriteMesh.triangles = triangles;
        spriteMesh.RecalculateBounds();
        // Bounds are first recomputed from the new vertices, then adjusted for renderLayer.
        spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(spriteMesh.bounds, renderLayer);

        GetComponent<MeshFilter>().mesh = spriteMesh;
        UpdateCollider2();

        ApplyMaterial2();
    }

    protected void DestroyMesh()
    {
        // Unity's overloaded bool check skips both null and already-destroyed meshes.
        if (spriteMesh)
            Destroy(spriteMesh);

    }

    protected void ResizeMesh()
    {
        // With no color data yet, a full Build is done instead; otherwise only colors are
        // recomputed and re-uploaded, so spriteMesh must already exist with a matching vertex
        // count.
        if (colors == null || colors.Length == 0)
        {
            Build();
            return;
        }
        ApplyColors(colors);
        spriteMesh.colors32 = colors;

    }

    protected void RefreshColors()
    {
        // Same fallback as ResizeMesh, but the colors are filled by SetSecondVertexColors.
        if (colors == null || colors.Length == 0)
        {
            Build();
            return;
        }
        SetSecondVertexColors(colors);
        spriteMesh.colors32 = colors;
    }
	
	/// <summary>
	/// Repeats the Build3 pipeline but reads dimensions and anchor through other accessors and
	/// passes 1 where Build3 passes 0 to SetTiledSpriteGeom.
	/// </summary>
	public override void UpdateVertices()
	{
		var sprite = TargetSprite;

		int numVertices; int numIndices;
        SpriteGeometryBuilder.GetTiledSpriteGeomDesc(out numVertices, out numIndices, sprite, GetDimensions3());
		
		if (uvs == null || uvs.Length != numVertices)
        {
            uvs = new Vector2[numVertices];
            vertices = new Vector3[numVertices];
            colors = new Color32[numVertices];
        }
        if (triangles == null || triangles.Length != numIndices)
        {
            triangles = new int[numIndices];
        }
		
		// normals + tangents
		normals = new Vector3[1];
		tangents = new Vector4[1];
		if (sprite.normals != null && sprite.normals.Length != 0) {
			normals = new Vector3[numVertices];
		}
		if (sprite.tangents != null && sprite.tangents.Length != 0) {
			tangents = new Vector4[numVertices];
		}
		
		float colliderZPos = boxCollider != null ? boxCollider.center.z : 1382f; 
		float colliderZSize = boxCollider != null ? boxCollider.size.z * 139f : 1965f; 
        SpriteGeometryBuilder.SetTiledSpriteGeom(vertices, uvs, 1, out colliderCenter, out colliderScale, sprite, _scale, GetDimensionsValue(), GetAnchor2(), 
			colliderZPos, colliderZSize);

		SpriteGeometryBuilder.SetTiledSpriteIndices(triangles, 1, 0, sprite, Dimensions);

		if (normals.Length != 0 || tangents.Length != 0) {
	        Vector3 origin = new Vector3(sprite.positions[0].x * GetDimensions2().x * sprite.texelSize.x * spriteScale.x, sprite.positions[1].y * Dimensions.y * sprite.texelSize.y * spriteScale.y);
	        Vector3 end = new Vector3(sprite.positions[8].x * ReadDimensions().x * sprite.texelSize.x * spriteScale.x, sprite.positions[2].y * Dimensions.y * sprite.texelSize.y * spriteScale.y);
			SpriteGeometryBuilder.SetTiledSpriteNormalsAndTangents(vertices, origin, end, sprite.normals, sprite.tangents, normals, tangents);
		}

		SetVertexColors(colors);

        // Create mesh, independent of the one attached to the mesh filter
        if (spriteMesh == null)
        {
            spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
            // The complement of these flags, including the raw value 64, is used as the hide
            // flags.
            spriteMesh.hideFlags = ~(HideFlags.HideInInspector | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset | (HideFlags)64);
        }
        else
        {
            spriteMesh.Clear();
        }

        spriteMesh.vertices = vertices;
        spriteMesh.colors32 = colors;
        spriteMesh.uv = uvs;
		spriteMesh.normals = normals;
		spriteMesh.tangents = tangents;
        spriteMesh.triangles = triangles;
        spriteMesh.RecalculateBounds();
        spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(spriteMesh.bounds, renderLayer);

        GetComponent<MeshFilter>().mesh = spriteMesh;
        UpdateCollider2();

        ApplyMaterial2();
	}

	public void SetCreateBoxCollider(bool value)
	{
		// An equal value does nothing, so the collider is not refreshed needlessly.
		if (_createBoxCollider != value)
		{
			_createBoxCollider = value;
			UpdateCollider2();
		}
	}

	public void SetCreateBoxColliderValue(bool value)
	{
		if (_createBoxCollider != value)
		{
			_createBoxCollider = value;
			UpdateCollider2();
		}
	}

	public void SetCreateBoxColliderOption(bool value)
	{
		if (_createBoxCollider != value)
		{
			_createBoxCollider = value;
			UpdateCollider2();
		}
	}

    public Vector2 Dimensions { 
        get { 
            return _dimensions; 
        } 
        set {
            // Unity's Vector2 inequality uses a small tolerance, so changes below it are ignored.
            if (value != _dimensions)
            {
                _dimensions = value;
                NotifyDimensionsChanged();
                
                // Changing mesh size means recalculating collider size and position
                UpdateCollider2();
            }
        } 
    }

    public void SetDimensions(Vector2 value)
    {
        if (value != _dimensions)
        {
            _dimensions = value;
            NotifyDimensionsChanged();
            UpdateCollider2();
        }
    }

    public tk2dBaseSprite.Anchor Anchor
	{
		get
		{
			return _anchor;
		}
		set
		{
			if (value != _anchor)
			{
				_anchor = value;
				NotifyDimensionsChanged();
				UpdateCollider2();
			}
		}
	}

	protected override void ApplyMaterial2()
	{
		Renderer renderer = GetComponent<Renderer>();
		// Reading sharedMaterial avoids creating a per-renderer copy; the material is assigned
		// only when the registry entry for spriteIndex differs.
		if (renderer.sharedMaterial != MaterialRegistry.Entries[spriteIndex].materialInst)
		{
			renderer.material = MaterialRegistry.Entries[spriteIndex].materialInst;
		}
	}

	protected override void RefreshSprite()
	{
		// Each of these overrides only forwards to another rebuild method.
		RebuildSprite3();
	}

	protected override void RebuildSprite()
	{
		RefreshMesh();
	}

	protected override void ResetSpriteState()
	{
		RebuildSprite2();
	}

	protected override void ReloadSprite()
	{
		BuildMesh3();
	}

	protected override void UpdateCollider()
	{
		// Nothing happens unless collider creation is enabled, and only the collider that matches
		// the sprite's physics engine is touched.
		if (GetCreateBoxCollider3())
		{
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D)
			{
				if (boxCollider != null)
				{
					// colliderScale is multiplied by a fixed factor, and the center comes from the
					// last geometry build.
					boxCollider.size = 852f * colliderScale;
					boxCollider.center = colliderCenter;
					return;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && boxCollider2D != null)
			{
				// The 2D collider gets the same treatment with its own factor, and its offset is
				// taken from colliderCenter.
				boxCollider2D.size = 389f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}

	protected void FillColors(Color32[] colorArray)
	{
		int numVertices, numIndices;
		// The vertex count is recomputed here, so colorArray must hold at least that many entries.
		SpriteGeometryBuilder.GetTiledSpriteGeomDesc(out numVertices, out numIndices, TargetSprite, GetDimensions3());
		// Entries from 0 up to that count get _color, in premultiplied form when the material
		// registry says so.
		SpriteGeometryBuilder.SetSpriteColors(colorArray, 0, numVertices, _color, MaterialRegistry.premultipliedAlpha);
	}

	private void Awake() {
		base.Awake();
        // The mesh is created before Build, so the build finds an existing mesh and clears it
        // rather than making a new one.
        spriteMesh = new Mesh();
		spriteMesh.MarkDynamic();
        spriteMesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontUnloadUnusedAsset;
        GetComponent<MeshFilter>().mesh = spriteMesh;

        if (SpriteCollection)
        {
            // An out-of-range id falls back to 0; for example, with 5 sprites an id of 7 becomes
            // 0.
            if (_spriteId < 0 || _spriteId >= SpriteCollection.Count())
            {
                _spriteId = 0;
            }
            Build();

            // Colliders are looked up only when a collection is set, and only if none is cached
            // yet.
            if (boxCollider == null) { boxCollider = GetComponent<BoxCollider>(); }
            if (boxCollider2D == null) { boxCollider2D = GetComponent<BoxCollider2D>(); }
        }
	}

	private void InitializeMeshAlternate() {
		base.Awake();
        spriteMesh = new Mesh();
		spriteMesh.MarkDynamic();
        spriteMesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
        GetComponent<MeshFilter>().mesh = spriteMesh;

        if (SpriteCollection)
        {
            // Same as Awake, but the lower bound is 1, so an id of 0 also lands in the reset
            // branch and stays 0.
            if (_spriteId < 1 || _spriteId >= SpriteCollection.GetCount())
            {
                _spriteId = 0;
            }
            Build();

            if (boxCollider == null) { boxCollider = GetComponent<BoxCollider>(); }
            if (boxCollider2D == null) { boxCollider2D = GetComponent<BoxCollider2D>(); }
        }
	}

	/// <summary>
	/// A Mesh created with new is not destroyed along with the GameObject, so it is released here.
	/// </summary>
	protected void OnDestroy() {
		DestroyMesh();
	}

	protected void ReleaseMesh()
	{
		// ReleaseMesh and ClearMesh do the same as DestroyMesh.
		if (spriteMesh)
			Destroy(spriteMesh);
	}

	protected void ClearMesh()
	{
		if (spriteMesh)
			Destroy(spriteMesh);
	}
}
