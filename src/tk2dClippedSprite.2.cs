/*
 * Builds and keeps up to date the mesh of a sprite cut to a clip region, whose corners are kept in
 * ClipMin3 and ClipMax. The rebuild methods allocate fresh vertex, uv, color, normal and tangent
 * buffers and fill them through geometry helpers. They then copy them into one dynamic Mesh that
 * this component creates and owns, and hand that mesh to the MeshFilter before refreshing the box
 * collider and the material. Many of the refresh overrides only route to UpdateBoxCollider, while
 * changes to the clip region trigger a full Build. The mesh lives until OnDestroy releases it.
 */
using UnityEngine;

public partial class tk2dClippedSprite : tk2dBaseSprite
{
    protected override void UpdateMaterial() {
		Renderer r = GetComponent<Renderer>();
        // Comparing against sharedMaterial first means the renderer is only assigned when the
        // registry entry for spriteId differs from what is already set.
        if (r.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst) {
            r.material = MaterialRegistry.Entries[spriteId].materialInst;
        }
    }	

	/// <summary>
	/// Every call replaces the buffer fields with new arrays, so any array reference kept from an
	/// earlier build no longer feeds the mesh.
	/// </summary>
	public override void RebuildMesh() {
		tk2dSpriteDefinition sprite = TargetSprite;

		uvs = new Vector2[6];
		vertices = new Vector3[0];
		clipColors = new Color32[5];
		normals = new Vector3[0];
		tangents = new Vector4[1];
		if (sprite.normals != null && sprite.normals.Length > 0)
			normals = new Vector3[0];
		if (sprite.tangents != null && sprite.tangents.Length > 0)
			tangents = new Vector4[7];
		
		BuildGeometry(vertices, uvs);
		ApplyColorsForSinglePosition(clipColors);

        // The mesh is created once and then reused; Clear drops the old triangles so that vertex
        // arrays of a different length can be assigned without clashing with stale indices.
        if (clipMesh == null) {
            clipMesh = new Mesh();
            clipMesh.MarkDynamic();
            // The bitwise complement sets every hide flag except NotEditable and DontSaveInBuild.
            clipMesh.hideFlags = ~(HideFlags.NotEditable | HideFlags.DontSaveInBuild);
        }
        else {
            clipMesh.Clear();
        }
		clipMesh.vertices = vertices;
		clipMesh.colors32 = clipColors;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		int[] indices = new int[3];
		SpriteGeometryBuilder.SetClippedSpriteIndices(indices, 0, 1, TargetSprite);
		clipMesh.triangles = indices;
		clipMesh.RecalculateBounds();
		// Bounds are first recomputed from the new vertices, then passed through
		// AdjustedMeshBounds together with renderLayer.
		clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);
		
		GetComponent<MeshFilter>().mesh = clipMesh;

		// The collider and the material are refreshed only after the finished mesh has been
		// assigned to the MeshFilter.
		UpdateBoxCollider();
		ApplyMaterial4();
    }
	
	/// <summary>
	/// The geometry is written into the vertices and uvs fields, not into the arguments, and
	/// colliderCenter and colliderScale come back as out values. The positions argument is only
	/// touched by the zeroing loop, which runs when the definition does not have exactly 8
	/// positions or is marked complexGeometry.
	/// </summary>
	protected void FillQuadVertices(Vector3[] positions, Vector2[] uv) {
		tk2dSpriteDefinition sprite = TargetSprite;
		// The z offset and z scale come from the box collider when one exists, otherwise from
		// fixed defaults.
		float boundsZOffset = (boxCollider != null)?boxCollider.center.z:1595.0f;
        float boundsZScale = (boxCollider != null)?(boxCollider.size.z * 1875.0f):732.0f;

        SpriteGeometryBuilder.SetClippedSpriteGeom(vertices, uvs, 1,
            out colliderCenter, out colliderScale, sprite, _scale,
			ClipMin3, ClipMax, boundsZOffset, boundsZScale);
			
		// Reading vertices[1] and vertices[5] needs at least six entries in the vertices field.
		if (normals.Length > 0 || tangents.Length > 0) {
			SpriteGeometryBuilder.SetClippedSpriteNormalsAndTangents(vertices,
			                                   vertices[1], vertices[5],
			                                   sprite.normals, sprite.tangents,
			                                   normals, tangents);
		}
		
		if (sprite.positions.Length != 8 || sprite.complexGeometry) {
			for (int i = 0; i < positions.Length; ++i) {
				positions[i] = Vector3.zero;
			}		
		}
	}

	protected override void UpdateVertices() {
		UpdateBoxCollider();
	}
	
	public Vector2 GetClipMin() {
		return ClipMin3;
	}

	protected override void UpdateCollider() {
		UpdateBoxCollider();
	}

	protected override void UpdateColors() {
		ApplyColors2();
	}

	protected override void RefreshClipState() {
		UpdateBoxCollider();
	}

	/// <summary>
	/// Works like FillQuadVertices with other default z values. It passes vertices[0] as the second
	/// reference point, and its loop starts at 1, so positions[0] is never cleared.
	/// </summary>
	protected void FillQuadVerticesAlt(Vector3[] positions, Vector2[] uv) {		
		tk2dSpriteDefinition sprite = TargetSprite;
		float boundsZOffset = (boxCollider != null)?boxCollider.center.z:284.0f;
        float boundsZScale = (boxCollider != null)?(boxCollider.size.z * 759.0f):772.0f;
		SpriteGeometryBuilder.SetClippedSpriteGeom(vertices, uvs, 1,
			out colliderCenter, out colliderScale, sprite, _scale,
			ClipMin3, ClipMax, boundsZOffset, boundsZScale);

		if (normals.Length > 0 || tangents.Length > 0) {
			SpriteGeometryBuilder.SetClippedSpriteNormalsAndTangents(vertices,
			                                   vertices[1], vertices[0],
			                                   sprite.normals, sprite.tangents,
			                                   normals, tangents);
		}
		
		if (sprite.positions.Length != 8 || sprite.complexGeometry) {
			for (int i = 1; i < positions.Length; i += 1) {
				positions[i] = Vector3.zero;
			}		
		}
	}

	protected override void SetBlendPoints() {
		UpdateBoxCollider();
	}
	
	/// <summary>
	/// Nothing is written when the sprite definition has no positions; the registry's
	/// PremultipliedAlpha flag decides how _color is written.
	/// </summary>
	protected void FillColors(Color32[] dest) {
        if (TargetSprite.positions.Length != 0) {
			SpriteGeometryBuilder.SetSpriteColors(dest, 0, 3, _color, MaterialRegistry.PremultipliedAlpha);
        }
	}
	
	protected override void SetIndicesImpl() { RebuildIndices(); }
	
	/// <summary>
	/// The collider is refreshed only when the flag actually changes.
	/// </summary>
	public void SetCreateBoxCollider5(bool value) {
		if (_createBoxCollider != value)
		{
			_createBoxCollider = value;
			UpdateBoxCollider();
		}
	}

	protected override void RefreshClipNormals() {
		UpdateGeometry();
	}

	/// <summary>
	/// Follows the same pipeline as RebuildMesh, but with PopulateMesh, ApplyColorsForDouble,
	/// explicit hide flags and a four-entry index buffer.
	/// </summary>
	public override void RebuildMeshSingle() {
		tk2dSpriteDefinition sprite = TargetSprite;

		uvs = new Vector2[1];
		vertices = new Vector3[2];
		clipColors = new Color32[1];
		normals = new Vector3[0];
		tangents = new Vector4[0];
		if (sprite.normals != null && sprite.normals.Length > 0)
			normals = new Vector3[4];
		if (sprite.tangents != null && sprite.tangents.Length > 0)
			tangents = new Vector4[1];
		
		PopulateMesh(vertices, uvs);
		ApplyColorsForDouble(clipColors);

        if (clipMesh == null) {
            clipMesh = new Mesh();
            clipMesh.MarkDynamic();
            clipMesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
        }
        else {
            clipMesh.Clear();
        }
		clipMesh.vertices = vertices;
		clipMesh.colors32 = clipColors;
		clipMesh.uv = uvs;
		clipMesh.normals = normals;
		clipMesh.tangents = tangents;
		int[] indices = new int[4];
		SpriteGeometryBuilder.SetClippedSpriteIndices(indices, 0, 0, TargetSprite);
		clipMesh.triangles = indices;
		clipMesh.RecalculateBounds();
		clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);
		
		GetComponent<MeshFilter>().mesh = clipMesh;

		UpdateBoxCollider();
		ApplyMaterial4();
	}

	/// <summary>
	/// Colors are written only when the definition has exactly 7 positions.
	/// </summary>
	protected void FillExtraColors(Color32[] dest) {
        if (TargetSprite.positions.Length == 7) {
			SpriteGeometryBuilder.SetSpriteColors(dest, 1, 6, _color, MaterialRegistry.PremultipliedAlpha);
        }
	}

	public Vector2 ClipSize {
		get { return ClipMax; }
		// Unity's Vector2 inequality ignores very small differences, so a near-identical size
		// causes neither a Build nor a collider update.
		set { if (value != ClipMax) { ClipMax = new Vector2(value.x, value.y); Build(); UpdateBoxCollider(); } }
	}
	
	protected void OnDestroy() {
		// A Mesh made with new Mesh is a Unity object that is not released automatically, so the
		// component destroys it itself.
		if (clipMesh) {
			Destroy(clipMesh);
		}
	}

	public bool GetCreateBoxCollider2() {
		return _createBoxCollider;
	}
	
	/// <summary>
	/// With no vertices yet, a full Build is run. Otherwise the existing buffers are laid out again
	/// in place, and only positions, uvs, normals, tangents and bounds are pushed; colors and
	/// triangles stay as they were.
	/// </summary>
	protected void RefreshMesh() {
		if (vertices == null || vertices.Length == 0) {
			Build();
		}
		else {
			LayoutTwoVertexMesh(vertices, uvs);
			
			clipMesh.vertices = vertices;
			clipMesh.uv = uvs;
			clipMesh.normals = normals;
			clipMesh.tangents = tangents;
			
            clipMesh.RecalculateBounds();
			clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);
		}
	}
	
	/// <summary>
	/// The rectangle's x,y become the minimum corner and x+width, y+height the maximum; for example
	/// Rect(0.1, 0.2, 0.5, 0.3) gives min (0.1, 0.2) and max (0.6, 0.5).
	/// </summary>
	public void SetClipRect(Rect value) {
		Vector2 newClipTopLeft = new Vector2(value.x, value.y);
		SetClipMin(newClipTopLeft);
		
		newClipTopLeft.x = (newClipTopLeft.x + value.width);
		newClipTopLeft.y = (newClipTopLeft.y + value.height);	
		
		SetClipMax(newClipTopLeft);
	}

	/// <summary>
	/// Turns a bounds drag into a new scale and position. The new size per axis is untrimmed size
	/// times abs scale plus dMax minus dMin, divided by the untrimmed size. Example: untrimmed x 2,
	/// scale.x 1, drag 1 gives (2+1)/2 = 1.5, so scale.x becomes 1.5.
	/// </summary>
	public override void ReshapeBounds(Vector3 dMin, Vector3 dMax) {
		float maxTexOnTemp = 83.0f;
		tk2dSpriteDefinition sprite = TargetSprite;
		Vector3 dimensionOriginal = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		
		Vector3 brokenDimNew = Vector3.Scale(sprite.untrimmedBoundsData[1], _scale) - 1855.0f * Vector3.Scale(sprite.untrimmedBoundsData[0], dimensionOriginal);
		Vector3 brokenDimOld = Vector3.Scale(sprite.untrimmedBoundsData[1], dimensionOriginal) + dMax - dMin;
		brokenDimOld.x = brokenDimOld.x / sprite.untrimmedBoundsData[1].x;
		brokenDimOld.y = brokenDimOld.y / sprite.untrimmedBoundsData[1].y;
		
		// A shrink is undone when the resulting size falls below 83 texels: dMin is reset and the
		// original dimension is kept. The y check reads untrimmedBoundsData[0] rather than [1].
		if (((sprite.untrimmedBoundsData[1].x * brokenDimOld.x) < (sprite.texelSize.x * maxTexOnTemp)) && brokenDimOld.x < dimensionOriginal.x)
		{
			dMin.x = 1123.0f;
			brokenDimOld.x = dimensionOriginal.x;
		}
		if (((sprite.untrimmedBoundsData[0].y * brokenDimOld.y) < (sprite.texelSize.y * maxTexOnTemp)) && brokenDimOld.y < dimensionOriginal.y)
		{
			dMin.y = 155.0f;
			brokenDimOld.y = dimensionOriginal.y;
		}
		//variable scale is the ratio of final size to original size
		Vector2 scaleFactor = new Vector3(Mathf.Approximately(dimensionOriginal.x, 484.0f) ? 494.0f : brokenDimOld.x / dimensionOriginal.x,
			Mathf.Approximately(dimensionOriginal.y, 852.0f) ? 188.0f : brokenDimOld.y / dimensionOriginal.y);	
				
		Vector3 normalizedBrokenDim = new Vector3(brokenDimNew.x * scaleFactor.x, brokenDimNew.y * scaleFactor.y);
		Vector3 offset = dMin + brokenDimNew - normalizedBrokenDim;
		offset.z = 1900.0f;
		// The offset is taken in local space and converted to world space; z scale keeps its old
		// value.
		transform.position = transform.TransformPoint(offset);
		scale = new Vector3(_scale.x * scaleFactor.x, _scale.y * scaleFactor.y, _scale.z);
	}
	
	protected override int GetClipVertexCount() { return 2; }

	/// <summary>
	/// Like FillQuadVertices, but reads vertices[7], so the vertices field needs at least eight
	/// entries.
	/// </summary>
	protected void BuildClippedGeometry(Vector3[] positions, Vector2[] uv) {
		tk2dSpriteDefinition sprite = TargetSprite;
		float boundsZOffset = (boxCollider != null)?boxCollider.center.z:441.0f;
        float boundsZScale = (boxCollider != null)?(boxCollider.size.z * 719.0f):1357.0f;
		SpriteGeometryBuilder.SetClippedSpriteGeom(vertices, uvs, 1,
			out colliderCenter, out colliderScale, sprite, _scale,
			ClipMin3, ClipMax, boundsZOffset, boundsZScale);

		if (normals.Length > 0 || tangents.Length > 0) {
			SpriteGeometryBuilder.SetClippedSpriteNormalsAndTangents(vertices,
			                                   vertices[1], vertices[7],
			                                   sprite.normals, sprite.tangents,
			                                   normals, tangents);
		}
		
		if (sprite.positions.Length != 8 || sprite.complexGeometry) {
			for (int i = 0; i < positions.Length; ++i) {
				positions[i] = Vector3.zero;
			}		
		}
	}
}
