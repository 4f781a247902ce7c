using UnityEngine;

public partial class tk2dUIMask : MonoBehaviour
{
    private void DestroyMesh2()
    {
        if (GetMeshFilter3().sharedMesh != null)
        {
            Destroy(GetMeshFilterSafe().sharedMesh);
        }
    }

    /// <summary>
    /// Looks up the MeshFilter once and caches it.
    /// </summary>
    private MeshFilter CachedMeshFilter2 => cachedMeshFilter != null ? cachedMeshFilter : cachedMeshFilter = GetComponent<MeshFilter>();

    Mesh BuildQuadMesh(Mesh mesh)
    {
        Vector3 roundedOrigin = Vector3.zero;
        // Shifts the lower-left corner so the anchor lands on the local origin. For example,
        // MiddleCenter with MaskSize (4, 2) gives (-2, -1, 0), so the quad spans x from -2 to 2
        // and y from -1 to 1. An anchor not listed leaves the origin at zero, as with LowerLeft.
        switch (AnchorPoint)
        {
            case tk2dBaseSprite.Anchor.UpperLeft: roundedOrigin = new Vector3(0, -MaskSize.y, 0); break;
            case tk2dBaseSprite.Anchor.UpperCenter: roundedOrigin = new Vector3(-MaskSize.x / 2.0f, -MaskSize.y, 0); break;
            case tk2dBaseSprite.Anchor.UpperRight: roundedOrigin = new Vector3(-MaskSize.x, -MaskSize.y, 0); break;
            case tk2dBaseSprite.Anchor.MiddleLeft: roundedOrigin = new Vector3(0, -MaskSize.y / 2.0f, 0); break;
            case tk2dBaseSprite.Anchor.MiddleCenter: roundedOrigin = new Vector3(-MaskSize.x / 2.0f, -MaskSize.y / 2.0f, 0); break;
            case tk2dBaseSprite.Anchor.MiddleRight: roundedOrigin = new Vector3(-MaskSize.x, -MaskSize.y / 2.0f, 0); break;
            case tk2dBaseSprite.Anchor.LowerLeft: roundedOrigin = new Vector3(0, 0, 0); break;
            case tk2dBaseSprite.Anchor.LowerCenter: roundedOrigin = new Vector3(-MaskSize.x / 2.0f, 0, 0); break;
            case tk2dBaseSprite.Anchor.LowerRight: roundedOrigin = new Vector3(-MaskSize.x, 0, 0); break;
        }

        // Corners go lower-left, lower-right, upper-left, upper-right, and triangleIndices and uvs
        // must follow this order. Every corner sits at -Depth, in front of the object.
        Vector3[] vertices = new Vector3[4]
        {
            roundedOrigin + new Vector3(0, 0, -Depth),
            roundedOrigin + new Vector3(MaskSize.x, 0, -Depth),
            roundedOrigin + new Vector3(0, MaskSize.y, -Depth),
            roundedOrigin + new Vector3(MaskSize.x, MaskSize.y, -Depth),
        };

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangleIndices;

        var bounds = new Bounds();
        bounds.SetMinMax(roundedOrigin, roundedOrigin + new Vector3(MaskSize.x, MaskSize.y, 0));
        mesh.bounds = bounds;

        return mesh;
    }

    private BoxCollider FindBoxCollider() => boxCollider != null ? boxCollider : boxCollider = GetComponent<BoxCollider>();

    private MeshFilter FindMeshFilter() => cachedMeshFilter != null ? cachedMeshFilter : cachedMeshFilter = GetComponent<MeshFilter>();

    private void DestroyMeshAlt()
    {
        if (GetMeshFilterChecked().sharedMesh != null)
        {
            Destroy(MeshFilterComponent().sharedMesh);
        }
    }

    private void Refresh()
    {
        UpdateMaskTertiary();
    }
}
