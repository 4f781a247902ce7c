/*
 * Maintains a rectangular mask quad and its optional box collider. The anchor point and MaskSize
 * decide where a four-vertex quad at z = -Depth sits relative to the transform origin. Setup
 * either builds a fresh dynamic mesh or updates the existing shared one, then sizes or removes the
 * BoxCollider from the mesh bounds. The two resize methods turn min/max edge deltas into a new
 * MaskSize plus a transform shift before rebuilding. Mesh filter and collider lookups are cached
 * in fields on first use, and a gizmo helper draws the mesh bounds as a thin box in local space.
 */
using UnityEngine;

public partial class tk2dUIMask : MonoBehaviour
{
    /// <summary>
    /// Looks up the MeshFilter once and caches it; a null cache, whether never fetched or pointing
    /// at a destroyed component, triggers a fresh GetComponent.
    /// </summary>
    private MeshFilter GetMeshFilter()
    {
        if (cachedMeshFilter == null) {
            cachedMeshFilter = GetComponent<MeshFilter>();
        }
        return cachedMeshFilter;
    }

    /// <summary>
    /// Lazily cached collider lookup; Setup reads it to decide whether a BoxCollider has to be
    /// added.
    /// </summary>
    private BoxCollider BoxCollider {
        get {
            if (boxCollider == null) {
                boxCollider = GetComponent<BoxCollider>();
            }
            return boxCollider;
        }
    }
    
    /// <summary>
    /// Shares the cachedMeshFilter field with GetMeshFilter, so whichever runs first fills the
    /// cache for both.
    /// </summary>
    private MeshFilter ResolveMeshFilter()
    {
        if (cachedMeshFilter == null) {
            cachedMeshFilter = GetComponent<MeshFilter>();
        }
        return cachedMeshFilter;
    }
    
    /// <summary>
    /// Writes a quad into the given mesh and returns it. The switch shifts the quad so the chosen
    /// anchor corner or edge midpoint lands on the local origin; e.g. UpperRight with MaskSize
    /// (4,2) gives offset (-4,-2), so the quad spans x -4..0 and y -2..0. An anchor outside the
    /// nine cases leaves the offset at zero, same as LowerLeft.
    /// </summary>
    Mesh BuildInnerMesh(Mesh mesh)
    {
        Vector3 offset = Vector3.zero;
        switch (AnchorPoint)
        {
            case tk2dBaseSprite.Anchor.UpperLeft:
                offset = new Vector3(0, -MaskSize.y, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperCenter:
                offset = new Vector3(-MaskSize.x / 2, -MaskSize.y, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperRight:
                offset = new Vector3(-MaskSize.x, -MaskSize.y, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleLeft:
                offset = new Vector3(0, -MaskSize.y / 2, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleCenter:
                offset = new Vector3(-MaskSize.x / 2, -MaskSize.y / 2, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleRight:
                offset = new Vector3(-MaskSize.x, -MaskSize.y / 2, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerLeft:
                offset = new Vector3(0, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerCenter:
                offset = new Vector3(-MaskSize.x / 2, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerRight:
                offset = new Vector3(-MaskSize.x, 0, 0);
                break;
        }

        // Vertex order is lower-left, lower-right, upper-left, upper-right, all at z = -Depth; uvs
        // and triangleIndices must index this order.
        Vector3[] v = new Vector3[4];
        v[0] = offset + new Vector3(0, 0, -this.Depth);
        v[1] = offset + new Vector3(MaskSize.x, 0, -this.Depth);
        v[2] = offset + new Vector3(0, MaskSize.y, -this.Depth);
        v[3] = offset + new Vector3(MaskSize.x, MaskSize.y, -this.Depth);

        mesh.vertices = v;
        mesh.uv = uvs;
        mesh.triangles = triangleIndices;
        // Bounds are set explicitly: x/y follow the quad, while z spans 0 to 1 rather than the
        // vertex depth.
        Bounds bounds = new Bounds();
        bounds.SetMinMax(offset, offset + new Vector3(MaskSize.x, MaskSize.y, 1.0f));
        mesh.bounds = bounds;

        return mesh;
    }

    private void UpdateMeshState()
    {
        RefreshMesh();
    }

    /// <summary>
    /// Draws the mesh bounds in the transform's local space as a translucent box plus outline.
    /// Depth sets the box thickness: Depth 10 gives zExtent -0.1, so the box is 0.1 thick and
    /// centred at z -0.05.
    /// </summary>
    void DrawSecondaryBoundsGizmo()
    {
        Mesh mesh = GetTargetMeshFilter().sharedMesh;
        if (mesh != null)
        {
            Gizmos.matrix = transform.localToWorldMatrix;

            Bounds bounds = mesh.bounds;
            Gizmos.color = new Color32(185, 130, 106, 150);
            float zExtent = -Depth * 0.01f;
            Vector3 c = new Vector3(bounds.center.x, bounds.center.y, zExtent * 0.5f);
            Vector3 size = new Vector3(bounds.extents.x * 2, bounds.extents.y * 2, Mathf.Abs(zExtent));
            Gizmos.DrawCube(c, size);

            Gizmos.color = new Color32(130, 102, 155, 255);
            Gizmos.DrawWireCube(c, size);
        }
    }

	
	
	
    /// <summary>
    /// Creates a dynamic mesh that is not saved in builds when the source filter has none;
    /// otherwise it updates the existing shared mesh in place. It then syncs the collider to the
    /// resulting mesh bounds.
    /// </summary>
    public void Setup() 
	{
		if (GetSourceMeshFilter().sharedMesh == null) {
			Mesh mesh = new Mesh();
			mesh.MarkDynamic ();
			mesh.hideFlags = HideFlags.DontSaveInBuild;
			GetTargetMeshFilter().mesh = BuildMesh(mesh);			
		}
		else {
			UpdateMesh(GetMeshFilter2().sharedMesh);
		}

        if (UseBoxCollider)
        {
            // Make sure box collider exists
            if (BoxCollider == null)
            {
                // Also stores the new component in the cached field so later lookups find it.
                boxCollider = gameObject.AddComponent<BoxCollider>();
            }

            // Set up box collider
            Bounds bounds = GetMeshFilter3().sharedMesh.bounds;
            GetBoxCollider().center = new Vector3(bounds.center.x, bounds.center.y, -this.Depth); //we want center to be in the middle of the clipping area.
            // The collider keeps the mesh's x/y size with a fixed 0.1 thickness; returning here
            // skips the destroy branch below.
            GetBoxColliderForSize().size = new Vector3(bounds.size.x, bounds.size.y, 0.1f);
            return;
        }

        // Destroy collider if it has been set
        if (GetBoxCollider() != null)
            Destroy(GetBoxColliderToDestroy());
	}
    
    /// <summary>
    /// Grows or shrinks the mask by moving its min and max edges by minDelta and maxDelta, keeping
    /// the anchor at the same relative spot. It then moves the transform and rebuilds.
    /// </summary>
    public void ResizeToAnchor( Vector3 minDelta, Vector3 maxDelta ) {
        Vector3 localScale = new Vector3( MaskSize.x, MaskSize.y );
        Vector3 clippingMeshAnchor = Vector3.zero;

        switch (AnchorPoint)
        {
            case tk2dBaseSprite.Anchor.LowerLeft:
                clippingMeshAnchor.Set(0, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerCenter:
                clippingMeshAnchor.Set(0.5f, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerRight:
                clippingMeshAnchor.Set(1, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleLeft:
                clippingMeshAnchor.Set(0, 0.5f, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleCenter:
                clippingMeshAnchor.Set(0.5f, 0.5f, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleRight:
                clippingMeshAnchor.Set(1, 0.5f, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperLeft:
                clippingMeshAnchor.Set(0, 1, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperCenter:
                clippingMeshAnchor.Set(0.5f, 1, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperRight:
                clippingMeshAnchor.Set(1, 1, 0);
                break;
        }
        // Turns the anchor fraction into the local offset of the quad's lower-left corner from the
        // origin; e.g. MiddleCenter with size (4,2) gives (-2,-1).
        clippingMeshAnchor = Vector3.Scale(clippingMeshAnchor, localScale) * -1.0f;

        // Calculate translate offsets...
        Vector3 t = localScale + maxDelta - minDelta;
        // scale is the anchor offset rescaled to the new size; an axis whose old size is near zero
        // gets 1 instead, to avoid dividing by zero.
        Vector3 scale = new Vector3(Mathf.Approximately(localScale.x, 0.0f) ? 1.0f : clippingMeshAnchor.x * t.x / localScale.x,
                                    Mathf.Approximately(localScale.y, 0.0f) ? 1.0f : clippingMeshAnchor.y * t.y / localScale.y);
        // tt is how far the origin must move so the resized quad's lower-left corner lands at the
        // old corner plus minDelta. Trace: MiddleCenter, size (4,2), minDelta (-1,0), maxDelta
        // (1,0) gives t = (6,2) and scale = (-3,-1), so tt = (-2,-1)+(-1,0)-(-3,-1) = (0,0) and a
        // symmetric widening keeps the centre in place. With LowerLeft the anchor is zero, so tt
        // is just minDelta.
        Vector3 tt = clippingMeshAnchor + minDelta - scale;
        tt.z = 0.0f;

        // tt is a local offset, converted to world space before being assigned as the position;
        // zeroing tt.z keeps the depth unchanged.
        transform.position = transform.TransformPoint(tt);
        MaskSize = new Vector2(t.x, t.y);

        RebuildMeshAlt();
    }

    /// <summary>
    /// Uses the same anchor arithmetic as ResizeToAnchor; only the final refresh call differs.
    /// </summary>
    public void ResizeToAnchorFixed( Vector3 minDelta, Vector3 maxDelta ) {
        Vector3 localScale = new Vector3( MaskSize.x, MaskSize.y );
        Vector3 clippingMeshAnchor = Vector3.zero;

        switch (AnchorPoint)
        {
            case tk2dBaseSprite.Anchor.LowerLeft:
                clippingMeshAnchor.Set(0, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerCenter:
                clippingMeshAnchor.Set(0.5f, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerRight:
                clippingMeshAnchor.Set(1, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleLeft:
                clippingMeshAnchor.Set(0, 0.5f, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleCenter:
                clippingMeshAnchor.Set(0.5f, 0.5f, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleRight:
                clippingMeshAnchor.Set(1, 0.5f, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperLeft:
                clippingMeshAnchor.Set(0, 1, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperCenter:
                clippingMeshAnchor.Set(0.5f, 1, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperRight:
                clippingMeshAnchor.Set(1, 1, 0);
                break;
        }
        clippingMeshAnchor = Vector3.Scale(clippingMeshAnchor, localScale) * -1.0f;

        // Calculate translate offsets...
        Vector3 t = localScale + maxDelta - minDelta;
        Vector3 scale = new Vector3(Mathf.Approximately(localScale.x, 0.0f) ? 1.0f : clippingMeshAnchor.x * t.x / localScale.x,
                                    Mathf.Approximately(localScale.y, 0.0f) ? 1.0f : clippingMeshAnchor.y * t.y / localScale.y);
        Vector3 tt = clippingMeshAnchor + minDelta - scale;
        tt.z = 0.0f;

        transform.position = transform.TransformPoint(tt);
        MaskSize = new Vector2(t.x, t.y);

        UpdateMaskQuaternary();
    }
}
