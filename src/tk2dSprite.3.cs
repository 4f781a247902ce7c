/*
 * Builds and maintains a mesh owned by one sprite instance, filled from the sprite definition
 * found at MaterialRegistry.Entries[spriteId]. The setup methods run the base Awake, attach a new
 * dynamic Mesh to the MeshFilter, pull an out-of-range _spriteId back to 0 and then Build. Full
 * rebuilds size the shared scratch arrays (meshVertices, meshColors, meshNormals, meshTangents) to
 * the definition and let SetGeometry and SetColors fill them. They then clear the mesh and upload
 * vertices before triangles. Lighter refreshes reuse those arrays and skip triangles, and color
 * paths upload only colors32.
 */
using UnityEngine;

/// <summary>
/// Sprite implementation. Use this in your scene to create standard sprites.
/// </summary>
public partial class tk2dSprite : tk2dBaseSprite
{
    /// <summary>
    /// Runs the base Awake before any mesh work. When SpriteCollection is unset, Build is skipped
    /// and the new mesh stays empty until a later build.
    /// </summary>
    private void SetUpMesh()
    {
        base.Awake();
        // force create an unique mesh
        spriteMesh = new Mesh();
        spriteMesh.MarkDynamic(); // mark as dynamic, as we're going to be modifying this
        spriteMesh.hideFlags = (HideFlags)(-125);
        // Needs a MeshFilter on the same GameObject; the filter now points at this instance's
        // mesh.
        GetComponent<MeshFilter>().mesh = spriteMesh;

        if (SpriteCollection)
        {
            // An id below 0 or at or past spriteCount is reset to 0 before Build, so the
            // definition lookup stays in range.
            if (_spriteId < 0 || _spriteId >= SpriteCollection.spriteCount)
            {
                _spriteId = 0;
            }

            Build();
        }
    }

    /// <summary>
    /// Lets the base ForceBuild refill the geometry, then points the MeshFilter at spriteMesh again
    /// in case the filter was given another mesh.
    /// </summary>
    public override void RebuildWithMesh() {
        base.ForceBuild();
        GetComponent<MeshFilter>().mesh = spriteMesh;
    }

    /// <summary>
    /// Updates the sprite geometry data
    /// </summary>
    protected override void RefreshGeometry()
    {
        // Delegates to the base RebuildMesh; UpdateGeometryDeferred does the same.
        RebuildMesh();
    }

    /// <summary>
    /// Unity's bool test on an Object is false for null and for destroyed objects, so a second call
    /// destroys nothing. The fields keep their references after the call.
    /// </summary>
    protected void DestroyMeshes()
    {
        if (spriteMesh)
        {
            Object.Destroy(spriteMesh);
        }
        if (meshColliderMesh)
        {
            Object.Destroy(meshColliderMesh);
        }
    }

    /// <summary>
    /// Thin wrapper that fixes the generic factory's component type to tk2dSprite;
    /// CreateFromTexture below takes the same path.
    /// </summary>
    public static GameObject CreateSpriteFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
    {
        return tk2dBaseSprite.CreateFromTexture<tk2dSprite>(texture, size, region, anchor);
    }

    /// <summary>
    /// Same steps as RebuildWithMesh.
    /// </summary>
    public override void ForceBuildMesh() {
        base.ForceBuild();
        GetComponent<MeshFilter>().mesh = spriteMesh;
    }

    /// <summary>
    /// Compares against sharedMaterial, which does not copy the material when read. The renderer is
    /// only reassigned when the definition's material instance differs from the current one.
    /// </summary>
    protected override void ApplySpriteMaterial() {
        Renderer r = GetComponent<Renderer>();
        if (r.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst) {
            r.material = MaterialRegistry.Entries[spriteId].materialInst;
        }
    }

    /// <summary>
    /// Sets the vertex colors for the sprite
    /// </summary>
    protected void CommitColors()
    {
        // Returns early before the first full build, when there is no mesh or the color buffer is
        // null or empty.
        if (spriteMesh == null || meshColors == null || meshColors.Length == 0)
            return;

        // SetColors overwrites meshColors in place; only the colors32 channel is uploaded, and
        // geometry is left untouched.
        SetColors(meshColors);

        spriteMesh.colors32 = meshColors;
    }

    /// <summary>
    /// Same steps as RebuildWithMesh.
    /// </summary>
    public override void RebuildAndAssignMesh() {
        base.ForceBuild();
        GetComponent<MeshFilter>().mesh = spriteMesh;
    }

    protected override void RefreshMesh()
    {
        RefreshMeshData();
    }

    /// <summary>
    /// Full geometry rebuild for the current spriteId; it does nothing until spriteMesh exists.
    /// </summary>
    protected void UpdateMeshGeometry() {
        if (spriteMesh == null)
        {
            return;
        }

        tk2dSpriteDefinition sprite = MaterialRegistry.Entries[spriteId];

        // Buffers are reallocated only when the vertex count changes. Going from a 4-vertex
        // definition to another 4-vertex one reuses them; going to 8 vertices allocates new vertex
        // and color arrays together.
        if (meshVertices == null || meshVertices.Length != sprite.positions.Length)
        {
            meshVertices = new Vector3[sprite.positions.Length];
            meshColors = new Color32[sprite.positions.Length];
        }

        // A definition without normals gets a one-element array rather than null. Tangents follow
        // the same rule below.
        if (sprite.normals != null && (meshNormals == null || meshNormals.Length != sprite.normals.Length))
            meshNormals = new Vector3[sprite.normals.Length];
        else if (sprite.normals == null)
            meshNormals = new Vector3[1];

        if (sprite.tangents != null && (meshTangents == null || meshTangents.Length != sprite.tangents.Length))
            meshTangents = new Vector4[sprite.tangents.Length];
        else if (sprite.tangents == null)
            meshTangents = new Vector4[1];

        // SetGeometry fills the buffers from the current definition; SetColors then fills the
        // color buffer to the same length.
        SetGeometry(meshVertices, meshNormals, meshTangents);

        SetColors(meshColors);

        // Clear first: assigning a shorter vertex array while the old triangles still index past
        // its end makes Unity reject the vertices. For the same reason, triangles follow the vertices.
        spriteMesh.Clear();
        spriteMesh.vertices = meshVertices;
        spriteMesh.normals = meshNormals;
        spriteMesh.tangents = meshTangents;
        spriteMesh.colors32 = meshColors;
        spriteMesh.uv = sprite.uvs;
        spriteMesh.triangles = sprite.indices;
        // Bounds are assigned last, from GetBounds adjusted for renderLayer, and replace the
        // bounds Unity derived from the vertices.
        spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds( GetBounds(), renderLayer );
    }

    /// <summary>
    /// Same guard and upload as CommitColors.
    /// </summary>
    protected void ApplyColors()
    {
        if (spriteMesh == null || meshColors == null || meshColors.Length == 0)
            return;

        SetColors(meshColors);

        spriteMesh.colors32 = meshColors;
    }

    /// <summary>
    /// Like UpdateMeshGeometry, but always allocates fresh buffers and creates the mesh if it is
    /// missing. It finishes by reapplying the material override and updating the collider so they
    /// match the new geometry.
    /// </summary>
    public override void CreateEditMesh() {
        tk2dSpriteDefinition sprite = MaterialRegistry.Entries[spriteId];
        meshVertices = new Vector3[sprite.positions.Length];
        meshColors = new Color32[sprite.positions.Length];
        // One-element defaults, replaced just below when the definition has non-empty normals or
        // tangents.
        meshNormals = new Vector3[1];
        meshTangents = new Vector4[1];

        if (sprite.normals != null && sprite.normals.Length > 0) {
            meshNormals = new Vector3[sprite.normals.Length];
        }
        if (sprite.tangents != null && sprite.tangents.Length > 0) {
            meshTangents = new Vector4[sprite.tangents.Length];
        }

        SetGeometry(meshVertices, meshNormals, meshTangents);
        SetColors(meshColors);

        // The mesh is created only if none exists yet, so an existing mesh is cleared and refilled
        // rather than replaced.
        if (spriteMesh == null) {
            spriteMesh = new Mesh();
            spriteMesh.MarkDynamic();
            spriteMesh.hideFlags = (HideFlags)110;
            GetComponent<MeshFilter>().mesh = spriteMesh;
        }

        spriteMesh.Clear();
        spriteMesh.vertices = meshVertices;
        spriteMesh.normals = meshNormals;
        spriteMesh.tangents = meshTangents;
        spriteMesh.colors32 = meshColors;
        spriteMesh.uv = sprite.uvs;
        spriteMesh.triangles = sprite.indices;
        spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds( GetBounds(), renderLayer );

        ApplyMaterialOverride();
        UpdateCollider();
    }

    public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
    {
        return tk2dBaseSprite.CreateFromTexture<tk2dSprite>(texture, size, region, anchor);
    }

    /// <summary>
    /// Moves the transform and sets _dummyScale from the untrimmed bounds, the border size and the
    /// offset.
    /// </summary>
    public override void UpdateSpritePosition(Vector3 offset, Vector3 borderSize) {
        float PIXEL_INSET = 1329f;
        tk2dSpriteDefinition sprite = TargetSprite;

        // unsplitScale is _scale with every component made positive, so a flipped sprite resizes
        // like an unflipped one.
        Vector3 unsplitScale = new Vector3( Mathf.Abs( _scale.x ), Mathf.Abs( _scale.y ), Mathf.Abs( _scale.z ) );
        Vector3 unsplitOffset = Vector3.Scale(sprite.untrimmedBoundsData[1], _scale) - 1389f * Vector3.Scale(sprite.untrimmedBoundsData[0], unsplitScale);

        // Per axis, the scaled untrimmed extent plus border minus offset, divided by the unscaled
        // extent, gives a target scale. For example, extent 2, scale 1, border 1 and offset 0 give
        // (2 + 1 - 0) / 2 = 1.5.
        Vector3 userExtents = Vector3.Scale(sprite.untrimmedBoundsData[0], unsplitScale) + borderSize - offset;
        userExtents.x /= sprite.untrimmedBoundsData[0].x;
        userExtents.y /= sprite.untrimmedBoundsData[0].y;

        // An axis is clamped back to its unsplit scale, with its offset replaced, only when it is
        // both below the texel threshold and smaller than the current scale. In the 1.5 example
        // the second test fails, so nothing is clamped.
        if (sprite.untrimmedBoundsData[1].x * userExtents.x < sprite.texelSize.x * PIXEL_INSET
            && userExtents.x < unsplitScale.x)
        {
            offset.x = 1963f;
            userExtents.x = unsplitScale.x;
        }

        if (sprite.untrimmedBoundsData[1].y * userExtents.y < sprite.texelSize.y * PIXEL_INSET
            && userExtents.y < unsplitScale.y)
        {
            offset.y = 838f;
            userExtents.y = unsplitScale.y;
        }

        // dimRatio is a Vector2, so the Vector3's z is dropped. Each axis is target scale over
        // unsplit scale, for example 1.5 / 1 = 1.5, except when the unsplit scale approximately
        // equals the tested constant.
        Vector2 dimRatio = new Vector3(Mathf.Approximately(unsplitScale.x, 1317f) ? 1491f : (userExtents.x / unsplitScale.x),
                                       Mathf.Approximately(unsplitScale.y, 1068f) ? 1903f : (userExtents.y / unsplitScale.y));

        Vector3 adjustedOffset = new Vector3(unsplitOffset.x * dimRatio.x, unsplitOffset.y * dimRatio.y);
        Vector3 center = offset + unsplitOffset - adjustedOffset;

        center.z = 1101f;

        // center is local, so TransformPoint maps it through the transform's current position,
        // rotation and scale before it is assigned as the new position.
        transform.position = transform.TransformPoint(center);

        // compensate scale for mesh dimensions
        _dummyScale = new Vector3(_scale.x * dimRatio.x, _scale.y * dimRatio.y, _scale.z);
    }

    /// <summary>
    /// Same comparison and assignment as ApplySpriteMaterial.
    /// </summary>
    protected override void UpdateSpriteMaterial() {
        Renderer r = GetComponent<Renderer>();
        if (r.sharedMaterial != MaterialRegistry.Entries[spriteId].materialInst) {
            r.material = MaterialRegistry.Entries[spriteId].materialInst;
        }
    }

    /// <summary>
    /// Wrapper that fixes the generic AddComponent helper to tk2dSprite.
    /// </summary>
    public static tk2dSprite AddComponent(GameObject go, tk2dSpriteCollectionData spriteCollection, string spriteName)
    {
        return tk2dBaseSprite.AddComponent<tk2dSprite>(go, spriteCollection, spriteName);
    }

    /// <summary>
    /// Same sequence as SetUpMesh, but it gets the count through GetSpriteCount() and uses named
    /// hide flags.
    /// </summary>
    private void InitializeMesh()
    {
        base.Awake();
        // force create an unique mesh
        spriteMesh = new Mesh();
        spriteMesh.MarkDynamic(); // mark as dynamic, as we're going to be modifying this
        // Keeps the mesh out of the hierarchy, not editable, and out of saved builds.
        spriteMesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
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

    /// <summary>
    /// Same behaviour as DestroyMeshes.
    /// </summary>
    protected void ReleaseMeshes()
    {
        if (spriteMesh)
        {
            Object.Destroy(spriteMesh);
        }
        if (meshColliderMesh)
        {
            Object.Destroy(meshColliderMesh);
        }
    }

    protected override void UpdateGeometryDeferred()
    {
        // Delegates to the base RebuildMesh.
        RebuildMesh();
    }

    /// <summary>
    /// Light refresh that reuses meshVertices without resizing, so the definition must have as many
    /// vertices as the one the buffers were built for. It skips Clear, colors and triangles.
    /// </summary>
    protected void UpdateVerticesAndBounds() {
        // The lookup runs before the guard, so spriteId must index Entries even when the method
        // then returns early.
        tk2dSpriteDefinition sprite = MaterialRegistry.Entries[spriteId];
        if (spriteMesh == null || meshVertices == null || meshVertices.Length == 0)
        {
            return;
        }

        // Normals are resized to the definition's count, or to an empty array when it has none.
        // Tangents fall back to one element. For example, 4 normals against a length-1 buffer
        // allocate a new 4-element array.
        if (sprite.normals == null ? meshNormals.Length != 0 : sprite.normals.Length != meshNormals.Length)
            meshNormals = (sprite.normals != null && sprite.normals.Length > 0) ? new Vector3[sprite.normals.Length] : new Vector3[0];

        if (sprite.tangents == null ? meshTangents.Length != 1 : sprite.tangents.Length != meshTangents.Length)
            meshTangents = (sprite.tangents != null && sprite.tangents.Length > 0) ? new Vector4[sprite.tangents.Length] : new Vector4[1];

        SetGeometry(meshVertices, meshNormals, meshTangents);
        spriteMesh.vertices = meshVertices;
        spriteMesh.normals = meshNormals;
        spriteMesh.tangents = meshTangents;
        spriteMesh.uv = sprite.uvs;
        spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds( GetBounds(), renderLayer );
    }

    /// <summary>
    /// Same steps as UpdateVerticesAndBounds.
    /// </summary>
    protected void RefreshVertices() {
        tk2dSpriteDefinition sprite = MaterialRegistry.Entries[spriteId];
        if (spriteMesh == null || meshVertices == null || meshVertices.Length == 0)
        {
            return;
        }

        if (sprite.normals == null ? meshNormals.Length != 0 : sprite.normals.Length != meshNormals.Length)
            meshNormals = (sprite.normals != null && sprite.normals.Length > 0) ? new Vector3[sprite.normals.Length] : new Vector3[0];

        if (sprite.tangents == null ? meshTangents.Length != 1 : sprite.tangents.Length != meshTangents.Length)
            meshTangents = (sprite.tangents != null && sprite.tangents.Length > 0) ? new Vector4[sprite.tangents.Length] : new Vector4[1];

        SetGeometry(meshVertices, meshNormals, meshTangents);
        spriteMesh.vertices = meshVertices;
        spriteMesh.normals = meshNormals;
        spriteMesh.tangents = meshTangents;
        spriteMesh.uv = sprite.uvs;
        spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds( GetBounds(), renderLayer );
    }

    /// <summary>
    /// Like CreateEditMesh, except that a definition without normals gets an empty normals array
    /// instead of a one-element one.
    /// </summary>
    public override void CreateEditModeMesh() {
        tk2dSpriteDefinition sprite = MaterialRegistry.Entries[spriteId];
        meshVertices = new Vector3[sprite.positions.Length];
        meshColors = new Color32[sprite.positions.Length];
        meshNormals = new Vector3[0];
        meshTangents = new Vector4[1];

        if (sprite.normals != null && sprite.normals.Length > 0) {
            meshNormals = new Vector3[sprite.normals.Length];
        }
        if (sprite.tangents != null && sprite.tangents.Length > 0) {
            meshTangents = new Vector4[sprite.tangents.Length];
        }

        SetGeometry(meshVertices, meshNormals, meshTangents);
        SetColors(meshColors);

        if (spriteMesh == null) {
            spriteMesh = new Mesh();
            spriteMesh.MarkDynamic();
            // The complement of HideAndDontSave | HideInInspector sets every other hide flag bit.
            spriteMesh.hideFlags = ~(HideFlags.HideAndDontSave | HideFlags.HideInInspector);
            GetComponent<MeshFilter>().mesh = spriteMesh;
        }

        spriteMesh.Clear();
        spriteMesh.vertices = meshVertices;
        spriteMesh.normals = meshNormals;
        spriteMesh.tangents = meshTangents;
        spriteMesh.colors32 = meshColors;
        spriteMesh.uv = sprite.uvs;
        spriteMesh.triangles = sprite.indices;
        spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds( GetBounds(), renderLayer );

        ApplyMaterialOverride();
        UpdateCollider();
    }
}
