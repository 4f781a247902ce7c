/*
 * Caches the MeshFilter from GetComponent in cachedMeshFilter on first use, destroys the filter's
 * shared mesh when one is assigned, and forwards rebuild, refresh, mesh-update and reset requests
 * each to one update method of the mask.
 */
using UnityEngine;

public partial class tk2dUIMask : MonoBehaviour
{
    private MeshFilter GetCachedMeshFilter()
    {
        // A destroyed MeshFilter compares equal to null in Unity, so the lookup repeats after it
        // is removed.
        if( cachedMeshFilter == null ) { cachedMeshFilter = GetComponent<MeshFilter>(); }
        return cachedMeshFilter;
    }

    private MeshFilter FindMeshFilter()
    {
        if( cachedMeshFilter == null ) { cachedMeshFilter = GetComponent<MeshFilter>(); }
        return cachedMeshFilter;
    }

    private MeshFilter GetCachedMeshFilterC()
    {
        if( cachedMeshFilter == null ) { cachedMeshFilter = GetComponent<MeshFilter>(); }
        return cachedMeshFilter;
    }

    /// <summary>
    /// Destroy removes the mesh asset itself, not only this filter's reference to it, so any other
    /// filter sharing that mesh loses it as well.
    /// </summary>
    private void DestroySharedMesh()
    {
        if( CachedMeshFilter2.sharedMesh != null )
            Destroy( GetMeshFilterLazy().sharedMesh );
    }


    private void RequestRebuild()
    {
        UpdateMaskSecondary();
    }

    private void RequestRefresh()
    {
        RefreshMask();
    }

    private void RequestMeshUpdate()
    {
        UpdateMeshState();
    }

    private void DestroyPreviousMesh()
    {
        if( GetMeshFilter3().sharedMesh != null )
            Destroy( GetMeshFilterSafe().sharedMesh );
    }

    private void RequestReset()
    {
        RebuildMeshAndCollider();
    }
}
