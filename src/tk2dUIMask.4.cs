/*
 * Lazily caches the BoxCollider and MeshFilter in fields, calling GetComponent only while a field
 * compares equal to null, destroys the filter's shared mesh when one exists, and routes Refresh to
 * UpdateMaskTertiary.
 */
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
