/*
 * Builds and maintains a dynamic Unity mesh for one sprite from the current collection's sprite
 * definition. Vertex, normal, tangent and color arrays are sized from the definition, filled by
 * the base class, then copied into the mesh together with the definition's UVs and indices. The
 * mesh and these arrays are shared state: full rebuilds replace them, while UpdateVertices and
 * UpdateColorsImpl only refresh the existing ones and do nothing until a build has run. Most
 * overrides route the base class's hooks to a full rebuild, a vertex refresh, the material sync or
 * the collider, and FitBounds and ReshapeBounds resize the sprite through its scale and position
 * rather than its mesh.
 */
using System;
using UnityEngine;

[AddComponentMenu("2D Toolkit/Sprite/tk2dSprite"), RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter)), ExecuteInEditMode]
public partial class tk2dSprite : tk2dBaseSprite
{
	/// <summary>
	/// Mesh owned by this component: it is assigned to the MeshFilter, refilled by every build and
	/// destroyed in OnDestroy.
	/// </summary>
	private Mesh spriteMesh;

	/// <summary>
	/// Working buffer copied into spriteMesh; its length follows the current sprite definition, and
	/// null means no build has run yet.
	/// </summary>
	private Vector3[] meshVertices;

	private Vector3[] meshNormals;

	private Vector4[] meshTangents;

	private Color32[] meshColors;

	private void Awake()
	{
		base.Awake();
		// The mesh is created before the first build, so Build fills this instance instead of
		// creating one lazily.
		spriteMesh = new Mesh();
		spriteMesh.MarkDynamic();
		spriteMesh.hideFlags = HideFlags.DontSave;
		base.GetComponent<MeshFilter>().mesh = spriteMesh;
		// Without a collection, no geometry is built here.
		if (Collection)
		{
			// An out-of-range id is reset to 0, so the build cannot index past the collection; for
			// example, id 7 in a 5-sprite collection becomes 0.
			if (_spriteId < 0 || _spriteId >= Collection.Count)
			{
				_spriteId = 0;
			}
			Build();
		}
	}

	protected void UpdateColorsImpl()
	{
		// Before the first build there is nothing to recolor, so this returns without touching the
		// mesh.
		if (this.spriteMesh == null || this.meshColors == null || this.meshColors.Length == 0)
		{
			return;
		}
		// Colors are rewritten into the existing buffer, so the vertex count is unchanged and only
		// colors32 needs reassigning.
		base.SetColors(this.meshColors);
		this.spriteMesh.colors32 = this.meshColors;
	}

	public static tk2dSprite AddComponent(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId)
	{
		return tk2dBaseSprite.AddComponent<tk2dSprite>(go, spriteCollection, spriteId);
	}

	/// <summary>
	/// Reports 0 until a build has allocated meshVertices, otherwise the current vertex count.
	/// </summary>
	protected override int GetCurrentVertexCount()
	{
		if (this.meshVertices == null)
		{
			return 0;
		}
		return this.meshVertices.Length;
	}

	protected override void UpdateGeometry()
	{
		this.RebuildGeometry();
	}

	/// <summary>
	/// Full rebuild: buffers are reallocated from the current definition, filled by the base class,
	/// then pushed into the mesh, followed by the material and collider.
	/// </summary>
	protected override void RebuildGeometry()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = collectionInst.spriteDefinitions[this.spriteId];
		this.meshVertices = new Vector3[tk2dSpriteDefinition.positions.Length];
		this.meshColors = new Color32[tk2dSpriteDefinition.positions.Length];
		// With no normals or tangents in the definition, these stay empty arrays rather than null.
		this.meshNormals = new Vector3[0];
		this.meshTangents = new Vector4[0];
		if (tk2dSpriteDefinition.normals != null && tk2dSpriteDefinition.normals.Length != 0)
		{
			this.meshNormals = new Vector3[tk2dSpriteDefinition.normals.Length];
		}
		if (tk2dSpriteDefinition.tangents != null && tk2dSpriteDefinition.tangents.Length != 0)
		{
			this.meshTangents = new Vector4[tk2dSpriteDefinition.tangents.Length];
		}
		base.SetPositions(this.meshVertices, this.meshNormals, this.meshTangents);
		base.SetColors(this.meshColors);
		if (this.spriteMesh == null)
		{
			this.spriteMesh = new Mesh();
			this.spriteMesh.MarkDynamic();
			this.spriteMesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | (HideFlags)64;
			base.GetComponent<MeshFilter>().mesh = this.spriteMesh;
		}
		// Clearing first drops the old triangles, so assigning a vertex array shorter than the
		// previous one is not checked against stale indices.
		this.spriteMesh.Clear();
		this.spriteMesh.vertices = this.meshVertices;
		this.spriteMesh.normals = this.meshNormals;
		this.spriteMesh.tangents = this.meshTangents;
		this.spriteMesh.colors32 = this.meshColors;
		this.spriteMesh.uv = tk2dSpriteDefinition.uvs;
		this.spriteMesh.triangles = tk2dSpriteDefinition.indices;
		// Bounds come from GetBounds, adjusted by AdjustedMeshBounds for the render layer, instead
		// of being recalculated from the vertices.
		this.spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(this.GetBounds(), this.renderLayer);
		this.SyncMaterial();
		this.CreateCollider();
	}

	protected override int GetCurrentIndexCount()
	{
		if (this.meshVertices == null)
		{
			return 0;
		}
		return this.meshVertices.Length;
	}

	protected void OnDestroy()
	{
		// Meshes made with new Mesh() are not released with the GameObject, so both owned meshes
		// are destroyed explicitly.
		if (this.spriteMesh)
		{
			UnityEngine.Object.Destroy(this.spriteMesh);
		}
		if (this.meshColliderMesh)
		{
			UnityEngine.Object.Destroy(this.meshColliderMesh);
		}
	}

	protected override int GetExpectedMeshVertexCount()
	{
		if (this.meshVertices == null)
		{
			return 0;
		}
		return this.meshVertices.Length;
	}

	protected override void ClearGeometry()
	{
		this.RebuildGeometry();
	}

	protected override void UpdateMaterial()
	{
		this.SyncMaterial();
	}

	/// <summary>
	/// Vertex-only refresh: triangles and colors stay as they are.
	/// </summary>
	protected override void RefreshVertices()
	{
		this.UpdateVertices();
	}

	protected override void RebuildSprite()
	{
		this.RebuildGeometry();
	}

	public override void RefreshMesh()
	{
		// ForceBuild may create a new mesh, so the current spriteMesh is reattached to the
		// MeshFilter afterwards.
		base.ForceBuild();
		base.GetComponent<MeshFilter>().mesh = this.spriteMesh;
	}

	protected override void UpdateZDepth()
	{
		this.UpdateVertices();
	}

	protected override void ResetMesh()
	{
		this.RebuildGeometry();
	}

	protected override void UpdateColliderData()
	{
		this.CreateCollider();
	}

	protected override void UpdateSortingOrder()
	{
		this.SyncMaterial();
	}

	/// <summary>
	/// Refreshes positions, normals, tangents, UVs and bounds in the existing buffers, leaving
	/// triangles and colors untouched, so it only suits changes that keep the vertex layout.
	/// </summary>
	protected void UpdateVertices()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = collectionInst.spriteDefinitions[this.spriteId];
		if (this.spriteMesh == null || this.meshVertices == null || this.meshVertices.Length == 0)
		{
			return;
		}
		// The normals buffer is reallocated only when its length no longer matches the
		// definition's normals.
		if (tk2dSpriteDefinition.normals == null ? this.meshNormals.Length != 0 : tk2dSpriteDefinition.normals.Length != this.meshNormals.Length)
		{
			this.meshNormals = ((tk2dSpriteDefinition.normals != null && tk2dSpriteDefinition.normals.Length != 0) ? new Vector3[tk2dSpriteDefinition.normals.Length] : new Vector3[1]);
		}
		if (tk2dSpriteDefinition.tangents == null ? this.meshTangents.Length != 0 : tk2dSpriteDefinition.tangents.Length != this.meshTangents.Length)
		{
			this.meshTangents = ((tk2dSpriteDefinition.tangents != null && tk2dSpriteDefinition.tangents.Length != 0) ? new Vector4[tk2dSpriteDefinition.tangents.Length] : new Vector4[1]);
		}
		base.SetPositions(this.meshVertices, this.meshNormals, this.meshTangents);
		this.spriteMesh.vertices = this.meshVertices;
		this.spriteMesh.normals = this.meshNormals;
		this.spriteMesh.tangents = this.meshTangents;
		this.spriteMesh.uv = tk2dSpriteDefinition.uvs;
		this.spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(this.GetBounds(), this.renderLayer);
	}

	/// <summary>
	/// Follows the same steps as RebuildGeometry; the only difference is the hideFlags given to a
	/// lazily created mesh.
	/// </summary>
	public override void BuildMeshData()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = collectionInst.spriteDefinitions[this.spriteId];
		this.meshVertices = new Vector3[tk2dSpriteDefinition.positions.Length];
		this.meshColors = new Color32[tk2dSpriteDefinition.positions.Length];
		this.meshNormals = new Vector3[0];
		this.meshTangents = new Vector4[0];
		if (tk2dSpriteDefinition.normals != null && tk2dSpriteDefinition.normals.Length != 0)
		{
			this.meshNormals = new Vector3[tk2dSpriteDefinition.normals.Length];
		}
		if (tk2dSpriteDefinition.tangents != null && tk2dSpriteDefinition.tangents.Length != 0)
		{
			this.meshTangents = new Vector4[tk2dSpriteDefinition.tangents.Length];
		}
		base.SetPositions(this.meshVertices, this.meshNormals, this.meshTangents);
		base.SetColors(this.meshColors);
		if (this.spriteMesh == null)
		{
			this.spriteMesh = new Mesh();
			this.spriteMesh.MarkDynamic();
			this.spriteMesh.hideFlags = ~(HideFlags.HideInInspector | HideFlags.DontSaveInBuild);
			base.GetComponent<MeshFilter>().mesh = this.spriteMesh;
		}
		this.spriteMesh.Clear();
		this.spriteMesh.vertices = this.meshVertices;
		this.spriteMesh.normals = this.meshNormals;
		this.spriteMesh.tangents = this.meshTangents;
		this.spriteMesh.colors32 = this.meshColors;
		this.spriteMesh.uv = tk2dSpriteDefinition.uvs;
		this.spriteMesh.triangles = tk2dSpriteDefinition.indices;
		this.spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(this.GetBounds(), this.renderLayer);
		this.SyncMaterial();
		this.CreateCollider();
	}

	/// <summary>
	/// Grows or shrinks the untrimmed bounds by moving the min edge by dMin and the max edge by
	/// dMax, then turns the result into a new scale and a matching local shift.
	/// </summary>
	public override void FitBounds(Vector3 dMin, Vector3 dMax)
	{
		float minTexels = 0.1f;
		tk2dSpriteDefinition tk2dSpriteDefinition = this.CurrentSprite;
		Vector3 absScale = new Vector3(Mathf.Abs(this._scale.x), Mathf.Abs(this._scale.y), Mathf.Abs(this._scale.z));
		Vector3 lowerCorner = Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[0], this._scale) - 0.5f * Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[1], absScale);
		Vector3 newScale = Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[1], absScale) + dMax - dMin;
		newScale.x /= tk2dSpriteDefinition.untrimmedBoundsData[1].x;
		newScale.y /= tk2dSpriteDefinition.untrimmedBoundsData[1].y;
		// A shrink is refused on an axis that would fall below a tenth of a texel; for example,
		// with an untrimmed width of 2 and a texel width of 1, a new width under 0.1 keeps the old
		// scale and drops the min-edge move.
		if (tk2dSpriteDefinition.untrimmedBoundsData[1].x * newScale.x < tk2dSpriteDefinition.texelSize.x * minTexels && newScale.x < absScale.x)
		{
			dMin.x = 0f;
			newScale.x = absScale.x;
		}
		if (tk2dSpriteDefinition.untrimmedBoundsData[1].y * newScale.y < tk2dSpriteDefinition.texelSize.y * minTexels && newScale.y < absScale.y)
		{
			dMin.y = 0f;
			newScale.y = absScale.y;
		}
		// Ratio of new to old absolute scale, and 0 where the current scale is about 0 so the
		// division is skipped; the z part of the Vector3 is dropped by the Vector2 conversion.
		Vector2 scaleFactor = new Vector3(Mathf.Approximately(absScale.x, 0f) ? 0f : (newScale.x / absScale.x), Mathf.Approximately(absScale.y, 0f) ? 0f : (newScale.y / absScale.y));
		Vector3 scaledCorner = new Vector3(lowerCorner.x * scaleFactor.x, lowerCorner.y * scaleFactor.y);
		Vector3 position = dMin + lowerCorner - scaledCorner;
		position.z = 0f;
		// position is an offset in local space, so TransformPoint turns it into the new world
		// position.
		base.transform.position = base.transform.TransformPoint(position);
		// Multiplying the signed scale keeps any flip, and z is left unchanged.
		this.scale = new Vector3(this._scale.x * scaleFactor.x, this._scale.y * scaleFactor.y, this._scale.z);
	}

	public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
	{
		return tk2dBaseSprite.CreateFromTexture<tk2dSprite>(texture, size, region, anchor);
	}

	public override void ReassignMesh()
	{
		base.ForceBuild();
		base.GetComponent<MeshFilter>().mesh = this.spriteMesh;
	}

	protected override int GetVertexCapacity()
	{
		if (this.meshVertices == null)
		{
			return 0;
		}
		return this.meshVertices.Length;
	}

	protected override void SyncMaterial()
	{
		Renderer renderer = base.GetComponent<Renderer>();
		// The material is assigned only when the renderer's shared material differs from the
		// definition's, so repeated syncs do nothing.
		if (renderer.sharedMaterial != collectionInst.spriteDefinitions[this.spriteId].materialInst)
		{
			renderer.material = collectionInst.spriteDefinitions[this.spriteId].materialInst;
		}
	}

	/// <summary>
	/// Same computation as FitBounds: dMin and dMax move the min and max edges of the untrimmed
	/// bounds.
	/// </summary>
	public override void ReshapeBounds(Vector3 dMin, Vector3 dMax)
	{
		float minTexels = 0.1f;
		tk2dSpriteDefinition tk2dSpriteDefinition = this.CurrentSprite;
		Vector3 absScale = new Vector3(Mathf.Abs(this._scale.x), Mathf.Abs(this._scale.y), Mathf.Abs(this._scale.z));
		// lowerCorner is the scaled lower corner: entry 0 scaled by the signed scale, minus half of entry
		// 1 scaled by the absolute scale.
		Vector3 lowerCorner = Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[0], this._scale) - 0.5f * Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[1], absScale);
		// newScale becomes the new scale per axis. For example, entry 1 = (2,2), scale (1,1), dMin
		// (0,0) and dMax (2,0) give (4,2) / (2,2) = (2,1).
		Vector3 newScale = Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[1], absScale) + dMax - dMin;
		newScale.x /= tk2dSpriteDefinition.untrimmedBoundsData[1].x;
		newScale.y /= tk2dSpriteDefinition.untrimmedBoundsData[1].y;
		// With the minTexels limit, a shrink to under a tenth of a texel on this axis is undone
		// and the min edge does not move.
		if (tk2dSpriteDefinition.untrimmedBoundsData[1].x * newScale.x < tk2dSpriteDefinition.texelSize.x * minTexels && newScale.x < absScale.x)
		{
			dMin.x = 0f;
			newScale.x = absScale.x;
		}
		if (tk2dSpriteDefinition.untrimmedBoundsData[1].y * newScale.y < tk2dSpriteDefinition.texelSize.y * minTexels && newScale.y < absScale.y)
		{
			dMin.y = 0f;
			newScale.y = absScale.y;
		}
		Vector2 scaleFactor = new Vector3(Mathf.Approximately(absScale.x, 0f) ? 0f : (newScale.x / absScale.x), Mathf.Approximately(absScale.y, 0f) ? 0f : (newScale.y / absScale.y));
		Vector3 scaledCorner = new Vector3(lowerCorner.x * scaleFactor.x, lowerCorner.y * scaleFactor.y);
		// Shifts the sprite so the lower corner stays at dMin. With entry 0 = (0,0) and the
		// example above, lowerCorner (-1,-1) minus (-2,-1) moves the sprite by (1,0) in local space.
		Vector3 position = dMin + lowerCorner - scaledCorner;
		position.z = 0f;
		base.transform.position = base.transform.TransformPoint(position);
		// The scale factor applies to the signed scale, so a flipped sprite stays flipped.
		this.scale = new Vector3(this._scale.x * scaleFactor.x, this._scale.y * scaleFactor.y, this._scale.z);
	}
}
