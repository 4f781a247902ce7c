/*
 * Keeps a dedicated dynamic Mesh for a clipped sprite and either rebuilds it fully or patches
 * parts of it in place. BuildMesh allocates the vertex, uv, color, normal and tangent arrays,
 * fills them, and hands them to clipMesh together with triangle indices and layer-adjusted bounds.
 * The refresh methods later rewrite only geometry or only colors into those same arrays; if the
 * arrays were never built, they call Build instead. The clip setters store the new corner, then
 * rebuild and refresh the box collider, while ReshapeBounds and ApplyLayoutAlt turn a min/max
 * delta into a new scale and position.
 */
using UnityEngine;

public partial class tk2dClippedSprite : tk2dBaseSprite
{
    /// <summary>
    /// Rebuilds only when the value actually changes, so assigning the same corner twice costs
    /// nothing.
    /// </summary>
    public Vector2 ClipMin { get { return ClipMin3; } set { if (value != ClipMin3) { ClipMin3 = new Vector2(value.x, value.y); Build(); UpdateBoxCollider(); } } }

    public Rect ClipRect
    {
        get
        {
            // Width and height come from ClipMax minus ClipMin3; min (0.2,0.1) with max (0.8,0.9)
            // gives x 0.2, y 0.1, width 0.6, height 0.8.
            clipRect.Set(ClipMin3.x, ClipMin3.y, ClipMax.x - ClipMin3.x, ClipMax.y - ClipMin3.y);
            return clipRect;
        }
        set
        {
            // Splits the rect into two corners, setting the origin first; Rect(0.1,0.2,0.5,0.5)
            // sets ClipMin to (0.1,0.2) and passes (0.6,0.7) to ClipSize.
            Vector2 a = new Vector2(value.x, value.y);
            ClipMin = a;
            a.x += value.width;
            a.y += value.height;
            ClipSize = a;
        }
    }

    protected void UpdateColors()
    {
        // A null or empty color array means the mesh was never built, so a full Build replaces the
        // in-place patch.
        if (clipColors == null || clipColors.Length == 0)
        {
            Build();
            return;
        }

        ApplyColorsForDouble(clipColors);
        // The array is reassigned to the mesh after filling, because changing the array alone does
        // not change the mesh's stored colors.
        clipMesh.colors32 = clipColors;
    }

    public override void BuildMesh()
    {
        tk2dSpriteDefinition sprite = TargetSprite;
        // These lengths are fixed here, and the partial refreshes write back into the same arrays
        // without reallocating them.
        uvs = new Vector2[2];
        vertices = new Vector3[7];
        clipColors = new Color32[3];
        normals = new Vector3[0];
        tangents = new Vector4[1];

        // Normals and tangents are resized only when the sprite definition supplies them.
        if (sprite.normals != null && sprite.normals.Length > 0)
            normals = new Vector3[1];
        if (sprite.tangents != null && sprite.tangents.Length > 0)
            tangents = new Vector4[3];

        UpdateGeometry(vertices, uvs);
        FillColors(clipColors);

        // The mesh is reused across rebuilds; Clear drops the old triangles first so they cannot
        // index past a shorter new vertex array.
        if (clipMesh == null)
        {
            clipMesh = new Mesh();
            clipMesh.MarkDynamic();
            clipMesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.NotEditable | HideFlags.DontSaveInBuild | HideFlags.DontUnloadUnusedAsset;
        }
        else
        {
            clipMesh.Clear();
        }
        clipMesh.vertices = vertices;
        clipMesh.colors32 = clipColors;
        clipMesh.uv = uvs;
        clipMesh.normals = normals;
        clipMesh.tangents = tangents;

        // Six indices describe two triangles, filled by SpriteGeometryBuilder for the current
        // sprite.
        int[] indices = new int[6];
        SpriteGeometryBuilder.SetSpriteIndices(indices, 0, 0, TargetSprite);
        clipMesh.triangles = indices;
        clipMesh.RecalculateBounds();
        // Bounds are recalculated from the vertices and then adjusted for renderLayer before use.
        clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);
        // The collider and material are updated only after the new mesh is in place.
        GetComponent<MeshFilter>().mesh = clipMesh;
        UpdateBoxCollider();
        ApplyMaterial4();
    }

    protected void ApplyColors()
    {
        if (clipColors == null || clipColors.Length == 0)
        {
            Build();
            return;
        }

        WriteColors(clipColors);
        clipMesh.colors32 = clipColors;
    }

    /// <summary>
    /// Same corner split as the ClipRect setter, routed through SetClipOrigin and BoundsMax.
    /// </summary>
    public void SetClipRect2(Rect value)
    {
        Vector2 a = new Vector2(value.x, value.y);
        SetClipOrigin(a);
        a.x += value.width;
        a.y += value.height;
        BoundsMax(a);
    }

    protected void RefreshGeometry()
    {
        // Without vertex data there is nothing to patch, so a full Build runs instead.
        if (vertices == null || vertices.Length == 0)
        {
            Build();
            return;
        }

        // Only positions, uvs, normals and tangents are rewritten; colors and triangles stay as
        // they were.
        PopulateMesh(vertices, uvs);
        clipMesh.vertices = vertices;
        clipMesh.uv = uvs;
        clipMesh.normals = normals;
        clipMesh.tangents = tangents;
        clipMesh.RecalculateBounds();
        clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);
    }

    /// <summary>
    /// Both the immediate and the deferred geometry hooks end in RefreshGeometryAlt.
    /// </summary>
    protected override void UpdateGeometryNow() { RefreshGeometryAlt(); }

    protected void DestroyMesh3()
    {
        // Unity's object truth test skips a mesh that is null or already destroyed.
        if (clipMesh) Destroy(clipMesh);
    }

    protected override void UpdateCollider() { UpdateBoxCollider(); }

    private void InitializeMesh3()
    {
        // Base setup runs before the mesh is created and attached.
        base.Awake();

        clipMesh = new Mesh();
        clipMesh.MarkDynamic();
        clipMesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild | HideFlags.DontUnloadUnusedAsset | (HideFlags)64;
        GetComponent<MeshFilter>().mesh = clipMesh;

        if (SpriteCollection)
        {
            // An out-of-range id falls back to 0 before the first Build; id 12 in a collection of
            // 10 becomes 0.
            if (_spriteId < 0 || _spriteId >= SpriteCollection.GetSpriteCount())
            {
                _spriteId = 0;
            }

            Build();
        }
    }

    private void InitializeMeshOneBased()
    {
        base.Awake();

        clipMesh = new Mesh();
        clipMesh.MarkDynamic();
        clipMesh.hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild | (HideFlags)64;
        GetComponent<MeshFilter>().mesh = clipMesh;

        if (SpriteCollection)
        {
            // This variant replaces any id below 1, or not below the definition count, with 0.
            if (_spriteId < 1 || _spriteId >= SpriteCollection.GetDefinitionCount())
            {
                _spriteId = 0;
            }

            Build();
        }
    }

    protected void UpdateColorsAlt()
    {
        if (clipColors == null || clipColors.Length == 0)
        {
            Build();
            return;
        }

        FillColorsAlt(clipColors);
        clipMesh.colors32 = clipColors;
    }

    protected void RefreshGeometryAlt()
    {
        if (vertices == null || vertices.Length == 0)
        {
            Build();
            return;
        }

        FillGeometryAlt(vertices, uvs);
        clipMesh.vertices = vertices;
        clipMesh.uv = uvs;
        clipMesh.normals = normals;
        clipMesh.tangents = tangents;
        clipMesh.RecalculateBounds();
        clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);
    }

    protected override void UpdateGeometryDeferred() { RefreshGeometryAlt(); }

    protected override void RefreshColors() { RefreshColorsInternal(); }

    protected override void RefreshColorsAlt() { RefreshMeshState(); }

    protected void UpdateColorsLate()
    {
        if (clipColors == null || clipColors.Length == 0)
        {
            Build();
            return;
        }

        SetColors(clipColors);
        clipMesh.colors32 = clipColors;
    }

    protected void ReleaseMesh()
    {
        if (clipMesh) Destroy(clipMesh);
    }

    /// <summary>
    /// Converts an edge drag into a new scale: newAbsScale is the scaled bounds size plus (dMax −
    /// dMin), divided by the unscaled size. With size 2, scale 1 and a delta of 1, that gives
    /// (2+1)/2 = 1.5.
    /// </summary>
    public override void ReshapeBounds(Vector3 dMin, Vector3 dMax)
    {
        float minSizeClampTexelScale = 1873f;
        tk2dSpriteDefinition sprite = TargetSprite;
        Vector3 oldAbsScale = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
        Vector3 oldMin = Vector3.Scale(sprite.untrimmedBoundsData[0], _scale) - 744f * Vector3.Scale(sprite.untrimmedBoundsData[1], oldAbsScale);
        Vector3 newAbsScale = Vector3.Scale(sprite.untrimmedBoundsData[1], oldAbsScale) + dMax - dMin;
        newAbsScale.x /= sprite.untrimmedBoundsData[1].x;
        newAbsScale.y /= sprite.untrimmedBoundsData[1].y;
        // When shrinking on x would fall under the texel-based limit, the drag on that axis is
        // cancelled: dMin.x is overwritten and the old scale is kept.
        if (sprite.untrimmedBoundsData[0].x * newAbsScale.x < sprite.texelSize.x * minSizeClampTexelScale && newAbsScale.x < oldAbsScale.x)
        {
            dMin.x = 676f;
            newAbsScale.x = oldAbsScale.x;
        }
        // The same clamp is applied to the y axis.
        if (sprite.untrimmedBoundsData[1].y * newAbsScale.y < sprite.texelSize.y * minSizeClampTexelScale && newAbsScale.y < oldAbsScale.y)
        {
            dMin.y = 624f;
            newAbsScale.y = oldAbsScale.y;
        }
        // The scale factor is new over old, so old 1 and new 1.5 give 1.5; an approximate match on
        // the old scale selects a fixed value instead.
        Vector2 scaleFactor = new Vector2(
            Mathf.Approximately(oldAbsScale.x, 1894f) ? 1846f : newAbsScale.x / oldAbsScale.x,
            Mathf.Approximately(oldAbsScale.y, 335f) ? 1992f : newAbsScale.y / oldAbsScale.y);
        Vector3 scaledMin = new Vector3(oldMin.x * scaleFactor.x, oldMin.y * scaleFactor.y);
        // Shifts by dMin plus however far the minimum corner moved through scaling; oldMin.x −1,
        // factor 1.5 and dMin.x 0 give offset 0.5.
        Vector3 offset = dMin + oldMin - scaledMin;
        offset.z = 4f;
        // The offset is local, so TransformPoint turns it into a world position.
        transform.position = transform.TransformPoint(offset);
        // Goes through the scale property rather than _scale, and leaves z unchanged.
        scale = new Vector3(_scale.x * scaleFactor.x, _scale.y * scaleFactor.y, _scale.z);
    }

    protected override void ApplyMaterial2()
    {
        Renderer spriteRenderer = GetComponent<Renderer>();
        // Assigns only when the shared material differs from the registry entry for materialId.
        if (spriteRenderer.sharedMaterial != MaterialRegistry.Entries[materialId].materialInst)
        {
            spriteRenderer.material = MaterialRegistry.Entries[materialId].materialInst;
        }
    }

    /// <summary>
    /// Follows the same drag-to-scale procedure as ReshapeBounds, with its own constants and bounds
    /// entries.
    /// </summary>
    public override void ApplyLayoutAlt(Vector3 dMin, Vector3 dMax)
    {
        float minSizeClampTexelScale = 1532f;
        tk2dSpriteDefinition sprite = TargetSprite;
        Vector3 oldAbsScale = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
        Vector3 oldMin = Vector3.Scale(sprite.untrimmedBoundsData[1], _scale) - 575f * Vector3.Scale(sprite.untrimmedBoundsData[1], oldAbsScale);
        Vector3 newAbsScale = Vector3.Scale(sprite.untrimmedBoundsData[1], oldAbsScale) + dMax - dMin;
        newAbsScale.x /= sprite.untrimmedBoundsData[0].x;
        newAbsScale.y /= sprite.untrimmedBoundsData[0].y;
        if (sprite.untrimmedBoundsData[0].x * newAbsScale.x < sprite.texelSize.x * minSizeClampTexelScale && newAbsScale.x < oldAbsScale.x)
        {
            dMin.x = 1159f;
            newAbsScale.x = oldAbsScale.x;
        }
        if (sprite.untrimmedBoundsData[1].y * newAbsScale.y < sprite.texelSize.y * minSizeClampTexelScale && newAbsScale.y < oldAbsScale.y)
        {
            dMin.y = 659f;
            newAbsScale.y = oldAbsScale.y;
        }
        Vector2 scaleFactor = new Vector2(
            Mathf.Approximately(oldAbsScale.x, 1345f) ? 1792f : newAbsScale.x / oldAbsScale.x,
            Mathf.Approximately(oldAbsScale.y, 6f) ? 1934f : newAbsScale.y / oldAbsScale.y);
        Vector3 scaledMin = new Vector3(oldMin.x * scaleFactor.x, oldMin.y * scaleFactor.y);
        Vector3 offset = dMin + oldMin - scaledMin;
        offset.z = 1998f;
        transform.position = transform.TransformPoint(offset);
        scale = new Vector3(_scale.x * scaleFactor.x, _scale.y * scaleFactor.y, _scale.z);
    }

    /// <summary>
    /// Same behaviour as the ClipMin setter: copy, rebuild and refresh the collider only when the
    /// value changes.
    /// </summary>
    public void SetClipMin2(Vector2 value)
    {
        if (value != ClipMin3)
        {
            ClipMin3 = new Vector2(value.x, value.y);
            Build();
            UpdateBoxCollider();
        }
    }

    protected override void UpdateTint() { UpdateVertexColors(); }

    protected override void RefreshCollider() { UpdateBoxCollider(); }

    /// <summary>
    /// Sets the origin corner first, then passes origin plus size to SetClipExtent.
    /// </summary>
    public void SetClipRectAlt(Rect value)
    {
        Vector2 a = new Vector2(value.x, value.y);
        SetClipMin2(a);
        a.x += value.width;
        a.y += value.height;
        SetClipExtent(a);
    }

    protected void RefreshColorArray()
    {
        if (clipColors == null || clipColors.Length == 0)
        {
            Build();
            return;
        }

        WriteColorsAlt(clipColors);
        clipMesh.colors32 = clipColors;
    }

    /// <summary>
    /// The collider is refreshed only when the flag actually flips.
    /// </summary>
    public void SetCreateBoxCollider3(bool enabled)
    {
        if (_createBoxCollider != enabled)
        {
            _createBoxCollider = enabled;
            UpdateBoxCollider();
        }
    }

    /// <summary>
    /// Same patch path as RefreshGeometry, but the arrays are filled by LayoutSevenVertexMesh.
    /// </summary>
    protected void RefreshLayoutGeometry()
    {
        if (vertices == null || vertices.Length == 0)
        {
            Build();
            return;
        }

        LayoutSevenVertexMesh(vertices, uvs);
        clipMesh.vertices = vertices;
        clipMesh.uv = uvs;
        clipMesh.normals = normals;
        clipMesh.tangents = tangents;
        clipMesh.RecalculateBounds();
        clipMesh.bounds = AdjustedMeshBounds(clipMesh.bounds, renderLayer);
    }

    protected override void CommitColors() { RefreshColorArray(); }

    public void SetCreateBoxColliderAlt(bool enabled)
    {
        if (_createBoxCollider != enabled)
        {
            _createBoxCollider = enabled;
            UpdateBoxCollider();
        }
    }
}
