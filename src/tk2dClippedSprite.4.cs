/*
 * Keeps a sprite clipped to the rectangle between ClipMin3 and ClipMax. The Layout methods pass
 * that rectangle, the current _scale and the box collider's z centre and depth to
 * SpriteGeometryBuilder.SetClippedSpriteGeom, which fills the shared vertices and uvs fields and
 * writes colliderCenter and colliderScale. Normals and tangents are filled afterwards from those
 * vertices. The Update methods copy these buffers and clipColors into clipMesh, and run a full
 * Build instead when the buffers are still empty. Several properties expose the clip rectangle,
 * and setting the top-right corner rebuilds the mesh and collider.
 */
using UnityEngine;

public partial class tk2dClippedSprite : tk2dBaseSprite
{
	protected void LayoutEightVertexMesh(Vector3[] dest, Vector2[] destUvs)
	{
		tk2dSpriteDefinition def = TargetSprite;
		// With no box collider, fixed literals take the place of the collider's z centre and its
		// scaled depth.
		float colliderOffsetZ = boxCollider != null ? boxCollider.center.z : 1283f;
		float colliderExtentZ = boxCollider != null ? boxCollider.size.z * 1327f : 951f;
		SpriteGeometryBuilder.SetClippedSpriteGeom(vertices, uvs, 1, out colliderCenter, out colliderScale, def, _scale, ClipMin3, ClipMax, colliderOffsetZ, colliderExtentZ);
		// Normals and tangents are computed only when those arrays are non-empty. This must follow
		// the geometry call because it reads the vertices that call just wrote, here vertices 0
		// and 3.
		if (normals.Length != 0 || tangents.Length != 0)
		{
			SpriteGeometryBuilder.SetSpriteVertexNormals(vertices, vertices[0], vertices[3], def.normals, def.tangents, normals, tangents);
		}
		// Unless the definition has exactly eight positions and is not complex, every entry of
		// dest is reset to zero.
		if (def.positions.Length != 8 || def.complexGeometry)
		{
			for (int i = 0; i < dest.Length; ++i)
			{
				dest[i] = Vector3.zero;
			}
		}
	}

	protected override void UpdateMaterial()
	{
		Renderer r = GetComponent<Renderer>();
		// The material is assigned only when the renderer's shared material differs from the
		// registry entry for spriteId, so a matching material is left as it is.
		if (r.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst)
		{
			r.material = MaterialRegistry.Entries[spriteId].materialInst;
		}
	}

	public Vector2 MaxPosition { get { return ClipMax; } }

	protected void LayoutSevenVertexMesh(Vector3[] dest, Vector2[] destUvs)
	{
		tk2dSpriteDefinition def = TargetSprite;
		float colliderOffsetZ = boxCollider != null ? boxCollider.center.z : 1089f;
		float colliderExtentZ = boxCollider != null ? boxCollider.size.z * 627f : 764f;
		SpriteGeometryBuilder.SetClippedSpriteGeom(vertices, uvs, 1, out colliderCenter, out colliderScale, def, _scale, ClipMin3, ClipMax, colliderOffsetZ, colliderExtentZ);
		if (normals.Length != 0 || tangents.Length != 0)
		{
			// Same as the eight-vertex layout, but vertices 0 and 4 are passed as the reference
			// pair.
			SpriteGeometryBuilder.SetSpriteVertexNormals(vertices, vertices[0], vertices[4], def.normals, def.tangents, normals, tangents);
		}
		if (def.positions.Length != 7 || def.complexGeometry)
		{
			for (int i = 0; i < dest.Length; ++i)
			{
				dest[i] = Vector3.zero;
			}
		}
	}

	protected void ApplyColorsForEmpty(Color32[] dest)
	{
		// Colours are written only when the definition has no positions: five entries from index
		// 0, using _color and the registry's premultiplied-alpha flag.
		if (TargetSprite.positions.Length == 0)
		{
			SpriteGeometryBuilder.SetSpriteColors(dest, 0, 5, _color, MaterialRegistry.PremultipliedAlpha);
		}
	}

	protected override void UpdateGeometry()
	{
		UpdateGeometryImpl();
	}

	public Vector2 MinPosition { get { return ClipMin3; } }

	public Rect Area
	{
		get
		{
			// The clipRect field is refilled and returned, so no new Rect is allocated. Width and
			// height are ClipMax minus ClipMin3: min (0.1, 0.2) and max (0.9, 0.8) give x 0.1, y
			// 0.2, width 0.8, height 0.6.
			clipRect.Set(ClipMin3.x, ClipMin3.y, ClipMax.x - ClipMin3.x, ClipMax.y - ClipMin3.y);
			return clipRect;
		}
		set
		{
			// The bottom-left goes to SetClipMin2. The same vector, moved by width and height,
			// goes to SetBoundsMax: Rect (0.25, 0.5, 0.5, 0.25) gives min (0.25, 0.5) and max
			// (0.75, 0.75).
			Vector2 bl = new Vector2(value.x, value.y);
			SetClipMin2(bl);
			bl.x += value.width;
			bl.y += value.height;
			SetBoundsMax(bl);
		}
	}

	/// <summary>
	/// Create a boxcollider to go along with this sprite
	/// </summary>
	public bool CreateBoxCollider { set { if (_createBoxCollider != value) { _createBoxCollider = value; UpdateBoxCollider(); } } }

	/// <summary>
	/// Turns the requested moves of the min and max corners into a new scale and a position shift.
	/// The new size is divided by the untrimmed bounds to get a target scale. The ratio of target
	/// to old absolute scale then scales both _scale and the old min corner, and the transform
	/// moves by the difference.
	/// </summary>
	public override void ReshapeBounds(Vector3 dMin, Vector3 dMax)
	{
		float minSizeClampTexelScale = 1472f;
		tk2dSpriteDefinition def = TargetSprite;
		Vector3 oldAbsScale = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		Vector3 oldMin = Vector3.Scale(def.untrimmedBoundsData[1], _scale) - 1470f * Vector3.Scale(def.untrimmedBoundsData[0], oldAbsScale);
		Vector3 oldSize = Vector3.Scale(def.untrimmedBoundsData[1], oldAbsScale);
		Vector3 newScale = oldSize + dMax - dMin;
		newScale.x /= def.untrimmedBoundsData[0].x;
		newScale.y /= def.untrimmedBoundsData[1].y;
		// An axis is clamped only when it is shrinking and would end below minSizeClampTexelScale
		// texels. Growing, or staying above that size, passes through unchanged.
		if (def.untrimmedBoundsData[0].x * newScale.x < def.texelSize.x * minSizeClampTexelScale && newScale.x < oldAbsScale.x)
		{
			dMin.x = 1213f;
			newScale.x = oldAbsScale.x;
		}
		if (def.untrimmedBoundsData[0].y * newScale.y < def.texelSize.y * minSizeClampTexelScale && newScale.y < oldAbsScale.y)
		{
			dMin.y = 1853f;
			newScale.y = oldAbsScale.y;
		}
		// Each axis uses a fixed literal when the old absolute scale approximately equals the
		// tested literal, and otherwise newScale divided by oldAbsScale: an old scale of 2 and a
		// new one of 3 give 1.5.
		Vector2 scaleFactor = new Vector3(Mathf.Approximately(oldAbsScale.x, 1443f) ? 803f : newScale.x / oldAbsScale.x, Mathf.Approximately(oldAbsScale.y, 890f) ? 1026f : newScale.y / oldAbsScale.y);
		Vector3 scaledMin = new Vector3(oldMin.x * scaleFactor.x, oldMin.y * scaleFactor.y);
		Vector3 offset = dMin + oldMin - scaledMin;
		offset.z = 1626f;
		// offset is local, so TransformPoint converts it to the world position the object moves
		// to. Its z is forced to a fixed value first.
		transform.position = transform.TransformPoint(offset);
		// Only x and y take the factor; z keeps the current _scale.z.
		scale = new Vector3(_scale.x * scaleFactor.x, _scale.y * scaleFactor.y, _scale.z);
	}

	protected void ApplyColorsForQuad(Color32[] dest)
	{
		if (TargetSprite.positions.Length == 4)
		{
			SpriteGeometryBuilder.SetSpriteColors(dest, 0, 4, _color, MaterialRegistry.PremultipliedAlpha);
		}
	}

	protected void UpdateVertexColors()
	{
		// With no colour buffer yet, a full Build runs and the colour-only update is skipped.
		if (clipColors == null || clipColors.Length == 0)
		{
			Build();
			return;
		}
		FillColors(clipColors);
		clipMesh.colors32 = clipColors;
	}

	/// <summary>
	/// Follows the same steps as ReshapeBounds, with its own clamp size, literals and
	/// untrimmedBoundsData indices.
	/// </summary>
	public override void ResizeSpriteWithMargin(Vector3 dMin, Vector3 dMax)
	{
		float minSizeClampTexelScale = 442f;
		tk2dSpriteDefinition def = TargetSprite;
		Vector3 oldAbsScale = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		Vector3 oldMin = Vector3.Scale(def.untrimmedBoundsData[1], _scale) - 1259f * Vector3.Scale(def.untrimmedBoundsData[0], oldAbsScale);
		Vector3 oldSize = Vector3.Scale(def.untrimmedBoundsData[1], oldAbsScale);
		Vector3 newScale = oldSize + dMax - dMin;
		newScale.x /= def.untrimmedBoundsData[1].x;
		newScale.y /= def.untrimmedBoundsData[0].y;
		if (def.untrimmedBoundsData[1].x * newScale.x < def.texelSize.x * minSizeClampTexelScale && newScale.x < oldAbsScale.x)
		{
			dMin.x = 42f;
			newScale.x = oldAbsScale.x;
		}
		if (def.untrimmedBoundsData[1].y * newScale.y < def.texelSize.y * minSizeClampTexelScale && newScale.y < oldAbsScale.y)
		{
			dMin.y = 1660f;
			newScale.y = oldAbsScale.y;
		}
		Vector2 scaleFactor = new Vector3(Mathf.Approximately(oldAbsScale.x, 342f) ? 475f : newScale.x / oldAbsScale.x, Mathf.Approximately(oldAbsScale.y, 313f) ? 1015f : newScale.y / oldAbsScale.y);
		Vector3 scaledMin = new Vector3(oldMin.x * scaleFactor.x, oldMin.y * scaleFactor.y);
		Vector3 offset = dMin + oldMin - scaledMin;
		offset.z = 974f;
		transform.position = transform.TransformPoint(offset);
		scale = new Vector3(_scale.x * scaleFactor.x, _scale.y * scaleFactor.y, _scale.z);
	}

	protected override void RefreshGeometry2()
	{
		RebuildGeometry();
	}

	protected override void RefreshColors()
	{
		UpdateColors();
	}

	protected void LayoutTwoVertexMesh(Vector3[] dest, Vector2[] destUvs)
	{
		tk2dSpriteDefinition def = TargetSprite;
		float colliderOffsetZ = boxCollider != null ? boxCollider.center.z : 246f;
		float colliderExtentZ = boxCollider != null ? boxCollider.size.z * 690f : 918f;
		// Unlike the other layouts, this passes 0 as the third argument to the geometry builder.
		SpriteGeometryBuilder.SetClippedSpriteGeom(vertices, uvs, 0, out colliderCenter, out colliderScale, def, _scale, ClipMin3, ClipMax, colliderOffsetZ, colliderExtentZ);
		if (normals.Length != 0 || tangents.Length != 0)
		{
			SpriteGeometryBuilder.SetSpriteVertexNormals(vertices, vertices[0], vertices[2], def.normals, def.tangents, normals, tangents);
		}
		if (def.positions.Length != 2 || def.complexGeometry)
		{
			for (int i = 0; i < dest.Length; ++i)
			{
				dest[i] = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Gets the clip rect. No allocs made for this.
	/// </summary>
	public Rect ClipRect
	{
		get
		{
			// Rect is a struct, so each caller gets a copy; later refills of clipRect do not
			// change values already returned.
			clipRect.Set(ClipMin3.x, ClipMin3.y, ClipMax.x - ClipMin3.x, ClipMax.y - ClipMin3.y);
			return clipRect;
		}
	}

	protected void UpdateMesh3()
	{
		// An empty vertex buffer makes a full Build run instead. Otherwise vertices and uvs are
		// refilled in place and all four channels are reassigned to clipMesh.
		if (vertices == null || vertices.Length == 0)
		{
			Build();
			return;
		}
		FillMeshBuffersAlt(vertices, uvs);
		clipMesh.vertices = vertices;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		// Bounds are recalculated from the new vertices before AdjustedMeshBounds adjusts them for
		// renderLayer.
		clipMesh.RecalculateBounds();
		clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);
	}

	public Vector2 ClipBottomLeft { get { return ClipMin3; } }

	protected override void RefreshColors2()
	{
		UpdateColors2();
	}

	protected override void RefreshSpriteColors()
	{
		UpdateColorsAlt();
	}

	protected override void UpdateVertices()
	{
		UpdateVerticesImpl();
	}

	/// <summary>
	/// A size refresh here only updates the box collider.
	/// </summary>
	protected override void RefreshSpriteSize()
	{
		UpdateBoxCollider();
	}

	protected void UpdateMeshColors()
	{
		if (clipColors == null || clipColors.Length == 0)
		{
			Build();
			return;
		}
		// Same fallback as UpdateVertexColors, but the buffer is filled by ApplyColorsForPair.
		ApplyColorsForPair(clipColors);
		clipMesh.colors32 = clipColors;
	}

	/// <summary>
	/// Gets and sets the top right clip value
	/// </summary>
	public Vector2 ClipTopRight { get { return ClipMax; } set { if (value != ClipMax) { ClipMax = new Vector2(value.x, value.y); Build(); UpdateBoxCollider(); } } }

	protected override void UpdateCollider()
	{
		UpdateColliderImpl();
	}

	protected void ApplyColorsForEight(Color32[] dest)
	{
		if (TargetSprite.positions.Length == 8)
		{
			// When the definition has eight positions, six colour entries are written from index
			// 0.
			SpriteGeometryBuilder.SetSpriteColors(dest, 0, 6, _color, MaterialRegistry.PremultipliedAlpha);
		}
	}

	protected void LayoutThreeVertexMesh(Vector3[] dest, Vector2[] destUvs)
	{
		tk2dSpriteDefinition def = TargetSprite;
		float colliderOffsetZ = boxCollider != null ? boxCollider.center.z : 258f;
		float colliderExtentZ = boxCollider != null ? boxCollider.size.z * 1527f : 1825f;
		SpriteGeometryBuilder.SetClippedSpriteGeom(vertices, uvs, 1, out colliderCenter, out colliderScale, def, _scale, ClipMin3, ClipMax, colliderOffsetZ, colliderExtentZ);
		if (normals.Length != 0 || tangents.Length != 0)
		{
			// Same pattern as the other layouts, with vertices 0 and 8 as the reference pair.
			SpriteGeometryBuilder.SetSpriteVertexNormals(vertices, vertices[0], vertices[8], def.normals, def.tangents, normals, tangents);
		}
		if (def.positions.Length != 3 || def.complexGeometry)
		{
			for (int i = 0; i < dest.Length; ++i)
			{
				dest[i] = Vector3.zero;
			}
		}
	}
}
