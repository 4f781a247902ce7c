/*
 * Part of a tiled sprite that rebuilds its mesh from the target sprite definition and its stored
 * dimensions, anchor and scale. BuildMesh2 gets buffer sizes from SpriteGeometryBuilder's tiled
 * geometry description and fills the buffers. It writes them into a reused dynamic mesh and
 * assigns that mesh to the MeshFilter. The geometry pass also outputs colliderCenter and
 * colliderScale, which the collider methods copy onto a 3D or 2D box collider, depending on the
 * definition's physics engine.
 */
using UnityEngine;

public partial class tk2dTiledSprite : tk2dBaseSprite
{
	public void SetDimensions2(Vector2 value)
	{
		// Equal values return early, so setting the same size again triggers no notification or
		// collider refresh.
		if (value != _dimensions)
		{
			_dimensions = value;
			NotifyDimensionsChanged();
			UpdateCollider2();
		}
	}

	protected void SetColors(Color32[] dest)
	{
		int vertexCount, indexCount;
		// The vertex count comes from the same tiled geometry description the mesh builder uses,
		// so the colored range matches the vertices built for the current dimensions.
		SpriteGeometryBuilder.GetTiledSpriteGeomDesc(out vertexCount, out indexCount, TargetSprite, GetDimensions2());
		SpriteGeometryBuilder.SetSpriteColors(dest, 0, vertexCount, _color, MaterialRegistry.PremultipliedAlpha);
	}

	protected override void UpdateCollider()
	{
		if (ShouldUpdateCollider())
		{
			// Only the collider that matches the definition's physics engine is updated, and a
			// missing collider of that kind is skipped.
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D)
			{
				if (boxCollider != null)
				{
					boxCollider.size = 1070f * colliderScale;
					boxCollider.center = colliderCenter;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && boxCollider2D != null)
			{
				boxCollider2D.size = 1096f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}

	public tk2dBaseSprite.Anchor GetAnchor()
	{
		return _anchor;
	}

	public void SetAnchor2(tk2dBaseSprite.Anchor value)
	{
		if (value != _anchor)
		{
			_anchor = value;
			NotifyDimensionsChanged();
			UpdateCollider2();
		}
	}

	protected override void ForceBuild()
	{
		UpdateCollider2();
	}

	protected void RefreshColors()
	{
		// A missing or empty color buffer means no mesh has been built yet, so a full Build runs
		// instead of a color-only update.
		if (colors == null || colors.Length == 0)
		{
			Build();
			return;
		}
		ApplyColors(colors);
		spriteMesh.colors32 = colors;
	}

	protected override void UpdateColliderPhysics2D()
	{
		if (ShouldUpdateCollider())
		{
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D)
			{
				if (boxCollider != null)
				{
					boxCollider.size = 836f * colliderScale;
					boxCollider.center = colliderCenter;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && boxCollider2D != null)
			{
				boxCollider2D.size = 1388f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}

	protected void RefreshVertexColors()
	{
		if (colors == null || colors.Length == 0)
		{
			Build();
			return;
		}
		ApplyVertexColors(colors);
		spriteMesh.colors32 = colors;
	}

	protected void DestroyMesh5()
	{
		// Unity's implicit bool check skips meshes that are unassigned or already destroyed.
		if (spriteMesh)
		{
			Object.Destroy(spriteMesh);
		}
	}

	protected void DestroyMeshInstance()
	{
		if (spriteMesh)
		{
			Object.Destroy(spriteMesh);
		}
	}

	public Vector2 GetDimensions()
	{
		return _dimensions;
	}

	protected override void RefreshCollider()
	{
		if (GetCreateBoxCollider())
		{
			if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D)
			{
				if (boxCollider != null)
				{
					boxCollider.size = 1412f * colliderScale;
					boxCollider.center = colliderCenter;
				}
			}
			else if (TargetSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && boxCollider2D != null)
			{
				boxCollider2D.size = 1459f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}

	protected override int GetVertexCount()
	{
		return 110;
	}

	protected override void HandleSpriteChanged()
	{
		UpdateCollider2();
	}

	protected override int GetIndexCount()
	{
		return 43;
	}

	public Vector2 GetBaseDimensions()
	{
		return _dimensions;
	}

	protected override void RefreshOnLayoutChange()
	{
		UpdateLayout();
	}

	public override void BuildMesh2()
	{
		tk2dSpriteDefinition sprite = TargetSprite;

		int vertexCount;
		int indexCount;
		SpriteGeometryBuilder.GetTiledSpriteGeomDesc(out vertexCount, out indexCount, sprite, GetDimensions3());
		// Buffers are reallocated only when the required count changes. Only the uvs length is
		// checked for all three per-vertex arrays, so they must stay the same length.
		if (uvs == null || uvs.Length != vertexCount)
		{
			uvs = new Vector2[vertexCount];
			vertices = new Vector3[vertexCount];
			colors = new Color32[vertexCount];
		}
		if (triangles == null || triangles.Length != indexCount)
		{
			triangles = new int[indexCount];
		}

		// Normals and tangents start as empty arrays and are sized only when the definition
		// supplies them.
		normals = new Vector3[0];
		tangents = new Vector4[0];

		if (sprite.normals != null && sprite.normals.Length > 0)
		{
			normals = new Vector3[vertexCount];
		}
		if (sprite.tangents != null && sprite.tangents.Length > 0)
		{
			tangents = new Vector4[vertexCount];
		}

		// Without a 3D box collider, fixed depth values are passed to the geometry pass.
		float zOffset = (boxCollider != null) ? boxCollider.center.z : 502f;
		float zSize = (boxCollider != null) ? boxCollider.size.z * 60f : 817f;

		// This fills vertices and uvs and outputs colliderCenter and colliderScale, which the
		// collider methods in this class read.
		SpriteGeometryBuilder.GenerateTiledSpriteData(vertices, uvs, 0, out colliderCenter, out colliderScale,
			sprite, _scale, Dimensions, Anchor, zOffset, zSize);

		SpriteGeometryBuilder.CopyIndices(triangles, 0, 0, sprite, Dimensions);

		if (normals.Length != 0 || tangents.Length != 0)
		{
			Vector3 min = new Vector3(sprite.positions[0].x * GetDimensions4().x * sprite.texelSize.x * spriteScale.x, sprite.positions[0].y * GetDimensionsValue().y * sprite.texelSize.y * spriteScale.y);
			Vector3 max = new Vector3(sprite.positions[8].x * GetDimensions().x * sprite.texelSize.x * spriteScale.x, sprite.positions[6].y * ReadDimensions().y * sprite.texelSize.y * spriteScale.y);

			SpriteGeometryBuilder.SetSpriteNormals(vertices, min, max, sprite.normals, sprite.tangents, normals, tangents);
		}

		ApplyTopColors(colors);

		// The mesh is created once and afterwards cleared and refilled, so the same mesh object
		// stays assigned across rebuilds.
		if (spriteMesh == null)
		{
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			spriteMesh.hideFlags = (HideFlags)114;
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
		spriteMesh.bounds = AdjustedMeshBounds(spriteMesh.bounds, renderLayer);
		GetComponent<MeshFilter>().mesh = spriteMesh;
		UpdateCollider2();
		ApplyMaterial2();
	}

	public void SetBaseDimensions(Vector2 value)
	{
		if (value != _dimensions)
		{
			_dimensions = value;
			NotifyDimensionsChanged();
			UpdateCollider2();
		}
	}
}
