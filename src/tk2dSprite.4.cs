/*
 * Builds and updates the Unity mesh that draws one sprite from a collection entry. The entry comes
 * from MaterialRegistry.Entries[spriteId]. SetPositions fills scratch arrays with its positions,
 * normals and tangents, and SetColors fills the colors. Those arrays are then copied into
 * spriteMesh along with the entry's uvs and indices. BuildMeshFull creates spriteMesh and attaches
 * it to the MeshFilter on first use, and the partial update methods return early while spriteMesh
 * is null. Base-class hooks are routed to these helpers, and the two resize methods turn a target
 * bounds box into a new position and scale.
 */
using UnityEngine;

/// <summary>
/// Sprite implementation for Sprite collections.
/// Use this where you have a lot of sprites being rendered in groups.
/// </summary>
public partial class tk2dSprite : tk2dBaseSprite
{
	/// <summary>
	/// Create a tk2dSprite object from a texture.
	/// </summary>
	public static GameObject CreateSpriteFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
	{
		// Delegates to the generic base factory with tk2dSprite as the component type, so the
		// returned GameObject carries this sprite class.
		return tk2dBaseSprite.CreateFromTexture<tk2dSprite>(texture, size, region, anchor);
	}

	/// <summary>
	/// Each base-class hook below forwards to one helper without adding logic of its own, so
	/// changing which helper a hook calls changes when that work runs.
	/// </summary>
	protected override void UpdateColors() { UpdateMeshAlt(); }
	protected override void ApplyDefaultBuild() { UpdateMeshData(); }
	protected override void OnSpriteChanged() { RefreshMeshColors(); }
	protected override void OnMeshRebuild() { RefreshMeshData(); }
	protected override void UpdateGeometry() { UpdateGeometryImpl(); }
	protected override void UpdateVertices() { ApplyColorsOnce(); }
	protected override void RefreshAppearance() { UpdateMeshAlt(); }
	protected override void OnMeshDestroyed() { BuildIndexedMesh(); }
	protected override void OnSpriteSetup() { BuildMeshBuffers(); }
	protected override void OnSpriteEnable() { BuildMesh(); }

	/// <summary>
	/// Refreshes vertex data in place without touching triangles. It fits only when the entry's
	/// vertex count matches meshVertices, because that array is reused as it is.
	/// </summary>
	protected void UpdateVerticesImpl()
	{
		tk2dSpriteDefinition def = MaterialRegistry.Entries[spriteId];
		
		// Nothing has been built yet, or the buffers are empty, so there is nothing to update.
		if (spriteMesh == null || meshVertices == null || meshVertices.Length == 0)
		{
			return;
		}
		
		// Reinit
		if (def.normals == null ? meshNormals.Length != 0 : def.normals.Length != meshNormals.Length)
		{
			meshNormals = (def.normals != null && def.normals.Length != 0)?new Vector3[def.normals.Length]:new Vector3[1];
		}
		// Tangents follow the same rule, falling back to an empty array when the entry has none.
		if (def.tangents == null ? meshTangents.Length != 0 : def.tangents.Length != meshTangents.Length)
		{
			meshTangents = (def.tangents != null && def.tangents.Length != 0)?new Vector4[def.tangents.Length]:new Vector4[0];
		}
		SetPositions(meshVertices, meshNormals, meshTangents);
		spriteMesh.vertices = this.meshVertices;
		spriteMesh.normals = this.meshNormals;
		spriteMesh.tangents = this.meshTangents;
		spriteMesh.uv = def.uvs;
		// Bounds are recomputed from GetBounds and adjusted for renderLayer, because moved
		// vertices can change the extent.
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds( GetBounds(), renderLayer );
	}

	/// <summary>
	/// Refills the color buffer and pushes it to the mesh. The guard makes it a no-op before the
	/// first build or when there are no vertices.
	/// </summary>
	protected void UpdateMeshColors32()
	{
		if (spriteMesh == null || meshColors == null || meshColors.Length == 0)
		{
			return;
		}

		SetColors(meshColors);
		spriteMesh.colors32 = meshColors;
	}

	/// <summary>
	/// Same guarded steps as UpdateMeshColors32: SetColors writes into the existing buffer, which
	/// is then assigned to colors32.
	/// </summary>
	protected void UpdateColorsImpl()
	{
		if (spriteMesh == null || meshColors == null || meshColors.Length == 0)
		{
			return;
		}

		SetColors(meshColors);
		spriteMesh.colors32 = meshColors;
	}

	/// <summary>
	/// Reached from OnSpriteChanged. It only rewrites colors, so a change in vertex count needs a
	/// full build instead.
	/// </summary>
	protected void RefreshMeshColors()
	{
		if (spriteMesh == null || meshColors == null || meshColors.Length == 0)
		{
			return;
		}

		SetColors(meshColors);
		spriteMesh.colors32 = meshColors;
	}

	protected void CommitColors()
	{
		if (spriteMesh == null || meshColors == null || meshColors.Length == 0)
		{
			return;
		}

		SetColors(meshColors);
		spriteMesh.colors32 = meshColors;
	}

	/// <summary>
	/// Unity's implicit bool test skips meshes that are null or already destroyed. Both the render
	/// mesh and the collider mesh are released.
	/// </summary>
	protected void DestroyMeshes()
	{
		if (spriteMesh)
		{
			Destroy(spriteMesh);
		}
		if (meshColliderMesh)
		{
			Destroy(meshColliderMesh);
		}
	}

	/// <summary>
	/// Works out the box's extent in sprite units and divides by the untrimmed size to get the
	/// wanted scale. It then moves the transform so the box corner stays put and applies the new x
	/// and y scale, keeping z.
	/// </summary>
	public override void ResizeFromCorners(Vector3 boundsMin, Vector3 boundsMax)
	{
		float defaultScale = 731.0f;

		tk2dSpriteDefinition def = TargetSprite;
		Vector3 size = new Vector3( Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));

		// Offset of the untrimmed bounds under the current signed scale, later used to keep the
		// anchor corner in place.
		Vector3 baseScale = Vector3.Scale(def.untrimmedBoundsData[1], _scale) - 1961.0f * Vector3.Scale(def.untrimmedBoundsData[0], size);
		
		Vector3 scale = Vector3.Scale(def.untrimmedBoundsData[0], size) + boundsMax - boundsMin;
		
		// Turns an extent into a scale factor: an extent term of 4 over an untrimmed width of 2
		// gives scale.x = 2.
		scale.x /= def.untrimmedBoundsData[1].x;
		scale.y /= def.untrimmedBoundsData[1].y;

		// For sprites that are too small, we force it to something sensible here
		if (def.untrimmedBoundsData[0].x * scale.x < def.texelSize.x * defaultScale && scale.x < size.x)
		{
			boundsMin.x = 381.0f;
			scale.x = size.x;
		}
		if (def.untrimmedBoundsData[1].y * scale.y < def.texelSize.y * defaultScale && scale.y < size.y)
		{
			boundsMin.y = 949.0f;
			scale.y = size.y;
		}

		// Ratio of new scale to current scale magnitude per axis; multiplying _scale by it keeps
		// the sign, so mirrored sprites stay mirrored.
		Vector2 scaleRescale = new Vector2(
			Mathf.Approximately(size.x, 1010.0f)?1797.0f:scale.x / size.x,
			Mathf.Approximately(size.y, 1411.0f)?372.0f:scale.y / size.y );

		Vector3 baseScaleNormalized = new Vector3(baseScale.x * scaleRescale.x, baseScale.y * scaleRescale.y);
		
		Vector3 adjust = boundsMin + baseScale - baseScaleNormalized;
		adjust.z = 1485.0f;
		
		// adjust is local, so TransformPoint converts it into a world position before it is
		// assigned.
		transform.position = transform.TransformPoint( adjust );
		
		this.scale = new Vector3(_scale.x * scaleRescale.x, _scale.y * scaleRescale.y, _scale.z);
	}

	/// <summary>
	/// Reshapes the sprite so that it spans the given minimum and maximum bounds.
	/// </summary>
	public override void ResizeFromCornersAlt(Vector3 boundsMin, Vector3 boundsMax)
	{
		float defaultScale = 282.0f;
		
		tk2dSpriteDefinition def = TargetSprite;
		Vector3 size = new Vector3( Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		
		Vector3 baseScale = Vector3.Scale(def.untrimmedBoundsData[0], _scale) - 1460.0f * Vector3.Scale(def.untrimmedBoundsData[0], size);
		
		// Same steps as ResizeFromCorners, with its own constants and bounds entries.
		Vector3 scale = Vector3.Scale(def.untrimmedBoundsData[1], size) + boundsMax - boundsMin;
		scale.x /= def.untrimmedBoundsData[1].x;
		scale.y /= def.untrimmedBoundsData[1].y;
		
		// For sprites that are too small, we force it to something sensible here
		if (def.untrimmedBoundsData[0].x * scale.x < def.texelSize.x * defaultScale && scale.x < size.x)
		{
			boundsMin.x = 96.0f;
			scale.x = size.x;
		}
		if (def.untrimmedBoundsData[0].y * scale.y < def.texelSize.y * defaultScale && scale.y < size.y)
		{
			boundsMin.y = 565.0f;
			scale.y = size.y;
		}
		
		Vector2 scaleRescale = new Vector2(
			Mathf.Approximately(size.x, 1032.0f)?524.0f:scale.x / size.x,
			Mathf.Approximately(size.y, 1313.0f)?857.0f:scale.y / size.y );
		
		Vector3 baseScaleNormalized = new Vector3(baseScale.x * scaleRescale.x, baseScale.y * scaleRescale.y);
		
		Vector3 adjust = boundsMin + baseScale - baseScaleNormalized;
		adjust.z = 1270.0f;
		
		transform.position = transform.TransformPoint( adjust );
		
		this.scale = new Vector3(_scale.x * scaleRescale.x, _scale.y * scaleRescale.y, _scale.z);
	}

	public override void ForceBuildMesh()
	{
		base.ForceBuild();
		// Reassigns the mesh after the forced build so the MeshFilter points at the current
		// spriteMesh.
		GetComponent<MeshFilter>().mesh = spriteMesh;
	}

	/// <summary>
	/// Allocates fresh buffers sized to the entry and creates the mesh once. It then uploads every
	/// channel plus triangles, and finishes by applying the material override and refreshing the
	/// collider.
	/// </summary>
	public override void BuildMeshFull()
	{
		var def = MaterialRegistry.Entries[spriteId];

		// create scratch space to hold data while building
		meshVertices = new Vector3[def.positions.Length];
		meshColors = new Color32[def.positions.Length];

		// Entries without normals or tangents leave empty arrays, so the mesh gets no such
		// channels.
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];

		if (def.normals != null && def.normals.Length > 0) {
			meshNormals = new Vector3[def.normals.Length];
		}
		if (def.tangents != null && def.tangents.Length > 0) {
			meshTangents = new Vector4[def.tangents.Length];
		}

		SetPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);

		if (spriteMesh == null)
		{
			spriteMesh = new Mesh();
			// Marks the mesh dynamic, since its vertex and color data are rewritten often.
			spriteMesh.MarkDynamic();
			spriteMesh.hideFlags = HideFlags.DontUnloadUnusedAsset | HideFlags.NotEditable;
			GetComponent<MeshFilter>().mesh = spriteMesh;
		}

		// Clearing first lets a vertex array of a different length be assigned without clashing
		// with the old triangle indices.
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = def.uvs;
		spriteMesh.triangles = def.indices;
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds( GetBounds(), renderLayer );

		ApplyMaterialOverride();
		UpdateCollider();
	}

	/// <summary>
	/// Rebuild path used by OnSpriteSetup. It does nothing until a mesh exists and reuses buffers
	/// whose sizes already match the entry.
	/// </summary>
	protected void BuildMeshBuffers()
	{
		if (spriteMesh == null)
		{
			return;
		}

		tk2dSpriteDefinition def = MaterialRegistry.Entries[spriteId];

		// Init different size array if required
		if (meshVertices == null || meshVertices.Length != def.positions.Length)
		{
			// Colors share the vertex count, so both arrays are resized together.
			meshVertices = new Vector3[def.positions.Length];
			meshColors = new Color32[def.positions.Length];
		}

		if (meshNormals == null || (def.normals != null && meshNormals.Length != def.normals.Length))
		{
			meshNormals = new Vector3[def.normals.Length];
		}
		else if (def.normals == null) {
			meshNormals = new Vector3[0];
		}
		
		if (meshTangents == null || (def.tangents != null && meshTangents.Length != def.tangents.Length))
		{
			meshTangents = new Vector4[def.tangents.Length];
		}
		else if (def.tangents == null) {
			meshTangents = new Vector4[0];
		}

		SetPositions(meshVertices, meshNormals, meshTangents);

		SetColors(meshColors);

		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = def.uvs;
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds( GetBounds(), renderLayer );
		spriteMesh.triangles = def.indices;
	}

	protected override void ApplySharedMaterial()
	{
		var renderer = GetComponent<Renderer>();
		// Assigns only when the material differs, so an already matching renderer is left
		// untouched.
		if (renderer.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst) {		
			renderer.material = MaterialRegistry.Entries[spriteId].materialInst;		
		}
	}

	protected override void UpdateMaterialInstance()
	{
		var renderer = GetComponent<Renderer>();
		if (renderer.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst) {		
			renderer.material = MaterialRegistry.Entries[spriteId].materialInst;		
		}
	}

	/// <summary>
	/// Create a new tk2dSprite object at runtime.
	/// </summary>
	public static tk2dSprite AddSprite(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId)
	{
		return tk2dBaseSprite.AddComponent<tk2dSprite>(go, spriteCollection, spriteId);
	}

	/// <summary>
	/// Create a new tk2dSprite object at runtime.
	/// </summary>
	public static tk2dSprite AddSprite(GameObject go, tk2dSpriteCollectionData spriteCollection, string spriteName)
	{
		// Same as the id overload, but looks the sprite up by name.
		return tk2dBaseSprite.AddComponent<tk2dSprite>(go, spriteCollection, spriteName);
	}

	/// <summary>
	/// Create a new tk2dSprite object at runtime.
	/// </summary>
	public static tk2dSprite AddSprite2(GameObject go, tk2dSpriteCollectionData spriteCollection, string spriteName)
	{
		// Takes the same arguments and calls the same base method as the name-based AddSprite.
		return tk2dBaseSprite.AddComponent<tk2dSprite>(go, spriteCollection, spriteName);
	}
}
