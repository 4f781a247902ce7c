/*
 * Keeps a rectangular quad mesh of size MaskSize on this object, and optionally a matching thin
 * box collider. AnchorPoint sets where the quad sits around the transform's origin, and Depth
 * pushes it along z. Build is the one rebuild path: Awake calls it, and ReshapeBounds calls it
 * after moving the transform and changing MaskSize. BuildQuadMesh rewrites the filter's shared
 * mesh when one exists, so repeated builds reuse a single mesh, which OnDestroy releases.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public partial class tk2dUIMask : MonoBehaviour
{
    /// <summary>
    /// Grows or shrinks the masking region by the given offsets, keeping its anchor point in place, and rebuilds it.
    /// </summary>
    public void ReshapeBounds(Vector3 dMin, Vector3 dMax)
    {
        Vector3 adjustedSize = new Vector3(MaskSize.x, MaskSize.y);

        Vector3 offset = Vector3.zero;
        // Turns the anchor into the fraction of the size at which the pivot sits, measured from
        // the lower-left corner.
        switch (AnchorPoint)
        {
            case tk2dBaseSprite.Anchor.LowerLeft:
                offset.Set(0, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerCenter:
                offset.Set(0.5f, 0, 0);
                break;
            case tk2dBaseSprite.Anchor.LowerRight:
                offset.Set(1, 0, 0);
                break;

            case tk2dBaseSprite.Anchor.MiddleLeft:
                offset.Set(0, 0.5f, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleCenter:
                offset.Set(0.5f, 0.5f, 0);
                break;
            case tk2dBaseSprite.Anchor.MiddleRight:
                offset.Set(1, 0.5f, 0);
                break;

            case tk2dBaseSprite.Anchor.UpperLeft:
                offset.Set(0, 1, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperCenter:
                offset.Set(0.5f, 1, 0);
                break;
            case tk2dBaseSprite.Anchor.UpperRight:
                offset.Set(1, 1, 0);
                break;
        }

        // Offset is now the lower-left corner relative to the pivot; for example, MiddleCenter
        // with size (2,2) gives (-1,-1).
        offset = Vector3.Scale(offset, adjustedSize) * -1;

        Vector3 extraSize = (adjustedSize + dMax) - (dMin);
        // This is the lower-left corner relative to the pivot at the new size. An axis of zero
        // size gives 0, which avoids dividing by zero.
        Vector3 scale = new Vector3(
            Mathf.Approximately(adjustedSize.x, 0) ? 0 : offset.x * extraSize.x / adjustedSize.x,
            Mathf.Approximately(adjustedSize.y, 0) ? 0 : offset.y * extraSize.y / adjustedSize.y);

        // Moving the pivot by finalOffset shifts the lower-left corner by dMin and the upper-right
        // corner by dMax. Example: MiddleCenter, size (2,2), dMin zero, dMax (2,0) gives extraSize
        // (4,2), scale (-2,-1) and finalOffset (1,0), so x spans -1..3 instead of -1..1.
        Vector3 finalOffset = offset + (dMin) - scale; 
        finalOffset.z = 0;

        // TransformPoint reads finalOffset in local space, so dMin and dMax are local units
        // subject to the transform's rotation and scale.
        transform.position = transform.TransformPoint(finalOffset);

        MaskSize = new Vector2(extraSize.x, extraSize.y);

        Build();
    }

	MeshFilter cachedMeshFilter;

	BoxCollider boxCollider;

	public void Build() {
		// A missing mesh is created once. It is marked dynamic for frequent rewrites and DontSave
		// so it is not stored with the scene.
		if (CachedMeshFilter.sharedMesh == null) {
			Mesh mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.DontSave;
			CachedMeshFilter.mesh = BuildQuadMesh(mesh);
		} else {
			BuildQuadMesh(CachedMeshFilter.sharedMesh);
		}

		if (UseBoxCollider) {
			if (CachedBoxCollider == null) {
				boxCollider = gameObject.AddComponent<BoxCollider>();
			}
			// The collider copies the mesh's x/y extent, sits at -Depth (the quad's z), and is
			// nearly flat.
			Bounds b = CachedMeshFilter.sharedMesh.bounds;
			CachedBoxCollider.center = new Vector3(b.center.x, b.center.y, -Depth);
			CachedBoxCollider.size = new Vector3(b.size.x, b.size.y, 0.0002f);
		}
		else if (CachedBoxCollider != null) {
			Destroy(CachedBoxCollider);
		}
	}

	/// <summary>
	/// Chooses which point of the rectangle lies at the transform's origin; ReshapeBounds and
	/// BuildQuadMesh both read it.
	/// </summary>
	public tk2dBaseSprite.Anchor AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;

	public Vector2 MaskSize = new Vector2(1.0f, 1.0f);

	public float Depth = 1.0f;

	public bool UseBoxCollider = true;

    /// <summary>
    /// Fetches the MeshFilter on first use and then caches it; RequireComponent keeps one on the
    /// object.
    /// </summary>
    private MeshFilter CachedMeshFilter => cachedMeshFilter != null ? cachedMeshFilter : cachedMeshFilter = GetComponent<MeshFilter>();

    Mesh BuildQuadMesh(Mesh mesh)
    {
        // roundedOrigin is the lower-left corner relative to the pivot; for example, UpperRight
        // with size (2,1) gives (-2,-1,0).
        Vector3 roundedOrigin = Vector3.zero;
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

        // The vertex order is lower-left, lower-right, upper-left, upper-right, which matches the
        // uvs entries and triangleIndices.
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
        // The bounds are set explicitly from the x/y extent, at z 0.
        bounds.SetMinMax(roundedOrigin, roundedOrigin + new Vector3(MaskSize.x, MaskSize.y, 0));
        mesh.bounds = bounds;

        return mesh;
    }

	/// <summary>
	/// The box collider on this object, looked up once and cached.
	/// </summary>
	private BoxCollider CachedBoxCollider
	{
		get
		{
			// Queries again whenever the field is null, including once a destroyed collider
			// compares equal to null.
			if (boxCollider == null)
				boxCollider = GetComponent<BoxCollider>();
			return boxCollider;
		}
	}

    private void Awake()
    {
        // Builds on Awake so that the mesh and collider match the serialized settings before use.
        Build();
    }

	void OnDestroy()
	{
		// Meshes flagged DontSave are not freed automatically, so the filter's shared mesh is
		// destroyed here.
		if (CachedMeshFilter.sharedMesh != null)
		{
			Destroy(CachedMeshFilter.sharedMesh);
		}
	}

	// Constants
	static readonly Vector2[] uvs = new Vector2[] {
		new Vector2(0, 0),
		new Vector2(1, 0),
		new Vector2(0, 1),
		new Vector2(1, 1)
	};

	/// <summary>
	/// Two triangles cover the quad: (0,3,1) and (2,3,0).
	/// </summary>
	static readonly int[] triangleIndices = new int[] {
		0, 3, 1, 2, 3, 0
	};
}
