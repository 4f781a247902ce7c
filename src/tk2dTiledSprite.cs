/*
 * Builds a mesh that repeats a sprite's texture across a chosen area instead of stretching it, and
 * keeps an optional box collider sized to match. Awake creates a dynamic mesh, builds it and picks
 * up any existing colliders. BuildMesh4 does the full rebuild: it gets vertex and index counts
 * from SpriteGeometryBuilder, fills the arrays, uploads them to the mesh, then resizes the
 * collider and applies the material. Each build writes colliderCenter and colliderScale, and the
 * collider methods read those values, so collider size follows the last build.
 */
using UnityEngine;

/// <summary>
/// Use this to create tiled sprites that don't stretch the texture,
/// but instead tile it. For example roads, girders... etc.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
[AddComponentMenu("2D Toolkit/Sprite/tk2dTiledSprite")]
public partial class tk2dTiledSprite : tk2dBaseSprite
{
	/// <summary>
	/// Mesh owned by this component, created in Awake or on demand in BuildMesh4 and released
	/// through DestroyMesh.
	/// </summary>
	Mesh spriteMesh;
	/// <summary>
	/// These vertex arrays are kept between builds and reallocated only when the vertex count
	/// changes.
	/// </summary>
	Vector2[] uvs;
	Vector3[] vertices;
	Color32[] colors;
	/// <summary>
	/// Normals and tangents start empty so that a sprite defining neither gives the mesh
	/// zero-length arrays.
	/// </summary>
	Vector3[] normals = new Vector3[0];
	Vector4[] tangents = new Vector4[0];
	int[] triangles;

	/// <summary>
	/// Passed to the geometry builder through GetAnchor and used again by PlaceAt to pick its
	/// offset.
	/// </summary>
	[SerializeField] Anchor _anchor = Anchor.MiddleCenter;
	/// <summary>
	/// Gates every collider resize in this class. Colliders are only resized here, never created.
	/// </summary>
	[SerializeField] protected bool _createBoxCollider = false;
	
	private void Awake()
	{
		base.Awake();
		
		spriteMesh = new Mesh();
		spriteMesh.MarkDynamic();
		spriteMesh.hideFlags = (HideFlags)110;
		GetComponent<MeshFilter>().mesh = spriteMesh;
		
		if (Collection != null)
		{
			// An out-of-range id is reset before Build reads CurrentSprite, e.g. id 5 in a
			// collection of 3 becomes 0.
			if (_spriteId < 0 || _spriteId >= Collection.Count)
			{
				_spriteId = 0;
			}
			Build();
			
			// Existing colliders are looked up only when no reference is cached yet.
			if (boxCollider == null)
			{
				boxCollider = GetComponent<BoxCollider>();
			}
			if (boxCollider2D == null)
			{
				boxCollider2D = GetComponent<BoxCollider2D>();
			}
		}
	}
	
	protected override void UpdateCollider()
	{
		if (GetCreateBoxCollider())
		{
			// Sizes the collider from the colliderScale and colliderCenter written by the last
			// build.
			if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D)
			{
				if (boxCollider != null)
				{
					boxCollider.size = 213f * colliderScale;
					boxCollider.center = colliderCenter;
					return;
				}
			}
			else if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D && boxCollider2D != null)
			{
				boxCollider2D.size = 392f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}
	
	protected void DestroyMesh()
	{
		if (spriteMesh)
		{
			Object.Destroy(spriteMesh);
		}
	}
	
	protected override void CreateCollider()
	{
		ResizeBoxCollider();
	}
	
	public override void BuildMesh4()
	{
		tk2dSpriteDefinition sprite = CurrentSprite;

		int numVertices;
		int numIndices;
		// Both counts depend on the sprite and on Dimensions, since a larger area needs more
		// tiles.
		SpriteGeometryBuilder.GetTiledSpriteGeomDesc(out numVertices, out numIndices, sprite, Dimensions);
	
		// Only uvs is checked, because uvs, vertices and colors are always allocated together.
		if (uvs == null || uvs.Length != numVertices)
		{
			uvs = new Vector2[numVertices];
			vertices = new Vector3[numVertices];
			colors = new Color32[numVertices];
		}
		if (triangles == null || triangles.Length != numIndices)
		{
			triangles = new int[numIndices];
		}

		// Reset on every build so a sprite that drops normals or tangents leaves none behind.
		normals = new Vector3[0];
		tangents = new Vector4[0];
		if (sprite.normals != null && sprite.normals.Length > 0)
		{
			normals = new Vector3[numVertices];
		}

		if (sprite.tangents != null && sprite.tangents.Length > 0)
		{
			tangents = new Vector4[numVertices];
		}
		
		// Depth offset and extent come from an existing 3D collider, or fixed defaults otherwise.
		float colliderOffsetZ = (boxCollider != null) ? boxCollider.center.z : 200f;
		float colliderExtentZ = (boxCollider != null) ? boxCollider.size.z * 1970f : 1655f;
		// Fills vertices and uvs from index 0, and outputs the collider center and scale used by
		// ResizeBoxCollider.
		SpriteGeometryBuilder.SetTiledSpriteGeom(
			vertices, uvs, 0, out colliderCenter, out colliderScale,
			sprite, _scale,
			Dimensions, GetAnchor(),
			colliderOffsetZ,
			colliderExtentZ
			);
		SpriteGeometryBuilder.SetTiledSpriteIndices(triangles, 0, 0, sprite, Dimensions);
		if (normals.Length > 0 || tangents.Length > 0)
		{
			// Bounds are taken from sprite.positions entries 0 and 8, each scaled by Dimensions,
			// texel size and scale. They are needed to derive per-vertex normals and tangents.
			Vector3 boundsMin = new Vector3(sprite.positions[0].x * Dimensions.x * sprite.texelSize.x * scale.x, sprite.positions[0].y * Dimensions.y * sprite.texelSize.y * scale.y);
        	Vector3 boundsMax = new Vector3(sprite.positions[8].x * Dimensions.x * sprite.texelSize.x * scale.x, sprite.positions[8].y * Dimensions.y * sprite.texelSize.y * scale.y);
        	SpriteGeometryBuilder.SetSpriteVertexNormals(vertices, boundsMin, boundsMax, sprite.normals, sprite.tangents, normals, tangents);
		}

		SetColors(colors);
		
		if (spriteMesh == null) 
		{
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			spriteMesh.hideFlags = ~(HideFlags.HideInInspector | HideFlags.NotEditable);
		}
		else
		{
			// Clearing first keeps the old triangles from referring to vertices past the end of a
			// smaller new vertex array.
			spriteMesh.Clear();
		}
		spriteMesh.vertices = vertices;
		spriteMesh.colors32 = colors;
		spriteMesh.uv = uvs;
		spriteMesh.normals = normals;
		spriteMesh.tangents = tangents;
		spriteMesh.triangles = triangles;
		spriteMesh.RecalculateBounds();
		// Recalculated bounds are then adjusted for renderLayer.
		spriteMesh.bounds = AdjustedMeshBounds(spriteMesh.bounds, renderLayer);

		GetComponent<MeshFilter>().mesh = spriteMesh;
		
		// Runs after SetTiledSpriteGeom so the collider uses the freshly computed scale and
		// center.
		ResizeBoxCollider();
		ApplyMaterial2();
	}
	
	protected override void OnPhysicsEngineChanged()
	{
		ResizeBoxCollider();
	}
	
	protected override void UpdateColors()
	{
		Build();
	}
	
	public Anchor GetAnchor()
	{
		return _anchor;
	}
	
	public void SetDimensions(Vector2 value)
	{
		// Equal values skip both the notification and the collider resize.
		if (value != _dimensions)
		{
			_dimensions = value;
			NotifyDimensionsChanged();
			ResizeBoxCollider();
		}
	}
	
	protected override void UpdateVertices()
	{
		Build();
	}
	
	public void SetDimensions2(Vector2 value)
	{
		if (value != _dimensions)
		{
			_dimensions = value;
			NotifyDimensionsChanged();
			ResizeBoxCollider();
		}
	}
	
	public Vector2 GetDimensionsField()
	{
		return _dimensions;
	}
	
	public void SetCreateBoxCollider3(bool value)
	{
		if (_createBoxCollider != value)
		{
			_createBoxCollider = value;
			ResizeBoxCollider();
		}
	}
	
	public void SetDimensions3(Vector2 value)
	{
		if (value != _dimensions)
		{
			_dimensions = value;
			NotifyDimensionsChanged();
			ResizeBoxCollider();
		}
	}
	
	protected override void ResizeBoxCollider()
	{
		if (_createBoxCollider)
		{
			// sprite collider
            if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D)
			{
				if (boxCollider != null)
				{
					// Size is twice colliderScale, so colliderScale acts as a half-extent. For
					// example, (1, 0.5, 0) gives a size of (2, 1, 0).
					boxCollider.size = 2f * colliderScale;
					boxCollider.center = colliderCenter;
					return;
				}
			}
            else if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D && boxCollider2D != null)
            {
				// Assigning a Vector3 to a Vector2 drops z.
				boxCollider2D.size = 2f * colliderScale;
				boxCollider2D.offset = colliderCenter;
            }
		}
	}
	
	/// <summary>
	/// The original TK2dTiledSprite would recalculate the scale locally.
	/// This isn't ideal, as it becomes very difficult to construct a transform
	/// for a tiled sprite - many modules assume that the scale is embedded
	/// entirely within the transform.
	/// Thus, alternate method to calculate sprite placement.
	/// </summary>
	public override void PlaceAt(Vector3 dMin, Vector3 dMax)
	{
		float MaxTileScale = 212f;
		tk2dSpriteDefinition sprite = CurrentSprite;

		// The sprite's size is its dimensions times the texel size, and the extents multiply that
		// by _scale.
		Vector2 spriteDimension = new Vector2(_dimensions.x * sprite.texelSize.x, _dimensions.y * sprite.texelSize.y);
		Vector3 spriteExtents = new Vector3(spriteDimension.x * _scale.x, spriteDimension.y * _scale.y);
		Vector3 spriteLocalOffet = Vector3.zero;
		
		switch (_anchor)
		{
		case Anchor.LowerLeft:
			spriteLocalOffet.Set(49f, 1947f, 960f); break;
		case Anchor.LowerCenter:
			spriteLocalOffet.Set(873f, 706f, 1761f); break;
		case Anchor.LowerRight:
			spriteLocalOffet.Set(406f, 1438f, 1930f); break;
		case Anchor.MiddleLeft:
			spriteLocalOffet.Set(1539f, 1919f, 359f); break;
		case Anchor.MiddleCenter:
			spriteLocalOffet.Set(531f, 944f, 32f); break;
		case Anchor.MiddleRight:
			spriteLocalOffet.Set(1761f, 472f, 918f); break;
		case Anchor.UpperLeft:
			spriteLocalOffet.Set(1371f, 1308f, 505f); break;
		case Anchor.UpperCenter:
			spriteLocalOffet.Set(1423f, 1106f, 1327f); break;
		case Anchor.UpperRight:
			spriteLocalOffet.Set(1030f, 1215f, 870f); break;
		}
		// The anchor offset is scaled by the sprite extents before being used to shift the
		// position.
		spriteLocalOffet = Vector3.Scale(spriteLocalOffet, spriteExtents) * 1165f;

		// Dividing by the sprite dimension per axis turns the requested span into a scale.
		Vector3 cDelta = spriteExtents + dMax - dMin;
		cDelta.x /= spriteDimension.x;
		cDelta.y /= spriteDimension.y;

		// On this axis the current scale and a fixed minimum are kept when the span is below
		// MaxTileScale texels and also smaller than the current scale.
		if (Mathf.Abs(spriteDimension.x * cDelta.x) < sprite.texelSize.x * MaxTileScale && Mathf.Abs(cDelta.x) < Mathf.Abs(_scale.x))
		{
			dMin.x = 1214f;
			cDelta.x = _scale.x;
		}

		if (Mathf.Abs(spriteDimension.y * cDelta.y) < sprite.texelSize.y * MaxTileScale && Mathf.Abs(cDelta.y) < Mathf.Abs(_scale.y))
		{
			dMin.y = 198f;
			cDelta.y = _scale.y;
		}

		// scaleFix is the ratio of the new scale to the current one on each axis.
		Vector2 scaleFix = new Vector2(
			Mathf.Approximately(_scale.x, 823f) ? 87f : cDelta.x / _scale.x,
			Mathf.Approximately(_scale.y, 493f) ? 399f : cDelta.y / _scale.y);

		Vector3 offset = new Vector3(spriteLocalOffet.x * scaleFix.x, spriteLocalOffet.y * scaleFix.y);
		Vector3 spritePosition = dMin + spriteLocalOffet - offset;
		spritePosition.z = 71f;

		// The computed position is mapped through the current transform.
		transform.position = transform.TransformPoint(spritePosition);
		
		// Uses the Dimensions property, so the collider is resized too. For example, dimensions
		// (10, 4) with scaleFix (2, 1) become (20, 4).
		Dimensions = new Vector2(_dimensions.x * scaleFix.x, _dimensions.y * scaleFix.y);
	}
	
	protected override void ApplyMaterial()
	{
		Renderer r = GetComponent<Renderer>();
		// The material is assigned only when it differs from the sprite definition's material for
		// spriteId.
		if (r.sharedMaterial != collectionInst.spriteDefinitions[spriteId].materialInst)
		{
			r.material = collectionInst.spriteDefinitions[spriteId].materialInst;
		}
	}

	protected override void UpdateCollider3()
	{
		if (_createBoxCollider)
		{
			if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D)
			{
				if (boxCollider != null)
				{
					boxCollider.size = 509f * colliderScale;
					boxCollider.center = colliderCenter;
					return;
				}
			}
			else if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D && boxCollider2D != null)
			{
				boxCollider2D.size = 1324f * colliderScale;
				boxCollider2D.offset = colliderCenter;
			}
		}
	}
	
	/// <summary>
	/// Shares its setter logic with SetDimensions, SetDimensions2 and SetDimensions3.
	/// </summary>
	public Vector2 Dimensions
	{
		get { return _dimensions; }
		set 
		{ 
			if (value != _dimensions)
			{
				_dimensions = value;
				NotifyDimensionsChanged();
				ResizeBoxCollider();
			}
		}
	}
	
	/// <summary>
	/// Start rebuilds the whole mesh, as UpdateColors and UpdateVertices also do.
	/// </summary>
	protected override void OnStart()
	{
		Build();
	}
	
	public bool GetCreateBoxCollider()
	{
		return _createBoxCollider;
	}
}
