using System;
using UnityEngine;

/// <summary>
/// The base of every sprite renderer (tk2dSprite, tk2dSlicedSprite, tk2dTiledSprite,
/// tk2dClippedSprite): which sprite of which collection is shown, with what colour, scale and flips.
/// A subclass builds the mesh; this class keeps the state, rebuilds when it changes and keeps the
/// box collider in step.
/// </summary>
[AddComponentMenu("2D Toolkit/Backend/tk2dBaseSprite")]
public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor
	{
		LowerLeft,
		LowerCenter,
		LowerRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		UpperLeft,
		UpperCenter,
		UpperRight
	}

	[SerializeField]
	private tk2dSpriteCollectionData collection;

	protected tk2dSpriteCollectionData collectionInst;

	[SerializeField]
	protected Color _color = Color.white;

	[SerializeField]
	protected Vector3 _scale = new Vector3(1f, 1f, 1f);

	[SerializeField]
	protected int _spriteId = 0;

	/// <summary>Layer in the collection's render order; moves the mesh bounds back a little per layer.</summary>
	[SerializeField]
	protected int renderLayer = 0;

	public BoxCollider2D boxCollider2D = null;

	public BoxCollider boxCollider = null;

	public MeshCollider meshCollider = null;

	public Vector3[] meshColliderPositions = null;

	public Mesh meshColliderMesh = null;

	/// <summary>Raised after the shown sprite or collection has changed.</summary>
	public event Action<tk2dBaseSprite> SpriteChanged;

	/// <summary>The collection as set in the inspector; setting it switches to the new collection's data.</summary>
	public tk2dSpriteCollectionData Collection
	{
		get { return collection; }
		set
		{
			collection = value;
			collectionInst = collection == null ? null : collection.inst;
		}
	}

	public Color color
	{
		get { return _color; }
		set
		{
			if (value != _color)
			{
				_color = value;
				InitInstance();
				UpdateColors();
			}
		}
	}

	public Vector3 scale
	{
		get { return _scale; }
		set
		{
			if (value != _scale)
			{
				_scale = value;
				InitInstance();
				UpdateGeometry();
				UpdateCollider();
			}
		}
	}

	/// <summary>A flip is a negative scale on that axis.</summary>
	public bool FlipX
	{
		get { return _scale.x < 0f; }
		set
		{
			Vector3 s = _scale;
			s.x = value ? -Mathf.Abs(s.x) : Mathf.Abs(s.x);
			scale = s;
		}
	}

	public bool FlipY
	{
		get { return _scale.y < 0f; }
		set
		{
			Vector3 s = _scale;
			s.y = value ? -Mathf.Abs(s.y) : Mathf.Abs(s.y);
			scale = s;
		}
	}

	public int SortingOrder
	{
		get { return GetComponent<Renderer>().sortingOrder; }
		set { GetComponent<Renderer>().sortingOrder = value; }
	}

	/// <summary>
	/// The shown sprite. An id outside the collection is clamped to its first or last sprite.
	/// </summary>
	public int spriteId
	{
		get { return _spriteId; }
		set
		{
			if (value != _spriteId)
			{
				InitInstance();
				if (collectionInst != null)
				{
					value = Mathf.Clamp(value, 0, collectionInst.spriteDefinitions.Length - 1);
				}
				if (_spriteId != value)
				{
					_spriteId = value;
					UpdateMaterial();
					Build();
					if (SpriteChanged != null)
					{
						SpriteChanged(this);
					}
				}
			}
		}
	}

	/// <summary>The definition of the shown sprite, or null with no collection.</summary>
	public tk2dSpriteDefinition CurrentSprite
	{
		get
		{
			InitInstance();
			if (collectionInst == null || collectionInst.spriteDefinitions == null || collectionInst.spriteDefinitions.Length == 0)
			{
				return null;
			}
			return collectionInst.spriteDefinitions[Mathf.Clamp(_spriteId, 0, collectionInst.spriteDefinitions.Length - 1)];
		}
	}

	public void SetSprite(int newSpriteId)
	{
		spriteId = newSpriteId;
	}

	/// <summary>Shows the sprite of that name; false (and an error) when the collection has none.</summary>
	public bool SetSprite(string spriteName)
	{
		InitInstance();
		int id = collectionInst == null ? -1 : collectionInst.GetSpriteIdByName(spriteName, -1);
		if (id == -1)
		{
			Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
			return false;
		}
		SetSprite(id);
		return true;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		bool switched = collection != newCollection;
		if (switched)
		{
			Collection = newCollection;
			_spriteId = -1;
		}
		spriteId = newSpriteId;
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		if (collection != newCollection)
		{
			Collection = newCollection;
			_spriteId = -1;
		}
		return SetSprite(spriteName);
	}

	/// <summary>The id of the named sprite in this sprite's collection; 0 when it has none.</summary>
	public int GetSpriteIdByName(string name)
	{
		InitInstance();
		return collectionInst == null ? 0 : collectionInst.GetSpriteIdByName(name);
	}

	protected void InitInstance()
	{
		if (collectionInst == null && collection != null)
		{
			collectionInst = collection.inst;
		}
	}

	protected void Awake()
	{
		if (collection != null)
		{
			collectionInst = collection.inst;
		}
		if (boxCollider == null)
		{
			boxCollider = GetComponent<BoxCollider>();
		}
		if (boxCollider2D == null)
		{
			boxCollider2D = GetComponent<BoxCollider2D>();
		}
	}

	/// <summary>Builds the whole mesh for the current state.</summary>
	public virtual void Build()
	{
		BuildMesh();
	}

	/// <summary>Rebuilds from the collection's current data (after the collection itself changed).</summary>
	public void ForceBuild()
	{
		if (collection == null)
		{
			return;
		}
		collectionInst = collection.inst;
		if (collectionInst.spriteDefinitions.Length != 0)
		{
			_spriteId = Mathf.Clamp(_spriteId, 0, collectionInst.spriteDefinitions.Length - 1);
		}
		Build();
		if (SpriteChanged != null)
		{
			SpriteChanged(this);
		}
	}

	/// <summary>Fills positions (scaled, flips included), normals and tangents of the current sprite.</summary>
	protected void SetPositions(Vector3[] positions, Vector3[] normals, Vector4[] tangents)
	{
		tk2dSpriteDefinition def = CurrentSprite;
		int n = def.positions.Length;
		for (int i = 0; i < n; i++)
		{
			positions[i] = Vector3.Scale(def.positions[i], _scale);
		}
		if (normals.Length > 0 && def.normals != null && def.normals.Length == normals.Length)
		{
			Array.Copy(def.normals, normals, normals.Length);
		}
		if (tangents.Length > 0 && def.tangents != null && def.tangents.Length == tangents.Length)
		{
			Array.Copy(def.tangents, tangents, tangents.Length);
		}
	}

	protected void SetColors(Color32[] dest)
	{
		SpriteGeometryBuilder.SetSpriteColors(dest, 0, dest.Length, _color, collectionInst.premultipliedAlpha);
	}

	/// <summary>Local bounds of the drawn sprite, scale and flips applied.</summary>
	public Bounds GetBounds()
	{
		InitInstance();
		tk2dSpriteDefinition def = CurrentSprite;
		return new Bounds(Vector3.Scale(def.boundsData[0], _scale), AbsScale(def.boundsData[1]));
	}

	/// <summary>Local bounds of the whole source rectangle, trimmed pixels included.</summary>
	public Bounds GetUntrimmedBounds()
	{
		InitInstance();
		tk2dSpriteDefinition def = CurrentSprite;
		return new Bounds(Vector3.Scale(def.untrimmedBoundsData[0], _scale), AbsScale(def.untrimmedBoundsData[1]));
	}

	private Vector3 AbsScale(Vector3 size)
	{
		return new Vector3(Mathf.Abs(size.x * _scale.x), Mathf.Abs(size.y * _scale.y), Mathf.Abs(size.z * _scale.z));
	}

	/// <summary>Mesh bounds moved back 0.01 per render layer, so later layers sort in front.</summary>
	public static Bounds AdjustedMeshBounds(Bounds bounds, int renderLayer)
	{
		Vector3 center = bounds.center;
		center.z = -renderLayer * 0.01f;
		bounds.center = center;
		return bounds;
	}

	public static T AddComponent<T>(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId) where T : tk2dBaseSprite
	{
		T sprite = go.AddComponent<T>();
		sprite._spriteId = -1;
		sprite.SetSprite(spriteCollection, spriteId);
		sprite.Build();
		return sprite;
	}

	public static T AddComponent<T>(GameObject go, tk2dSpriteCollectionData spriteCollection, string spriteName) where T : tk2dBaseSprite
	{
		int id = spriteCollection.GetSpriteIdByName(spriteName, -1);
		if (id == -1)
		{
			Debug.LogError(string.Format("Unable to find sprite named {0} in sprite collection {1}", spriteName, spriteCollection.name));
			return null;
		}
		return AddComponent<T>(go, spriteCollection, id);
	}

	/// <summary>A new object showing one region of a texture, in a collection made for it.</summary>
	public static GameObject CreateFromTexture<T>(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor) where T : tk2dBaseSprite
	{
		tk2dSpriteCollectionData data = SpriteCollectionBuilder.CreateFromTexture(texture, size, region, anchor);
		if (data == null)
		{
			return null;
		}
		GameObject go = new GameObject();
		AddComponent<T>(go, data, 0);
		return go;
	}

	/// <summary>Shows the sprite's material on the renderer.</summary>
	protected virtual void UpdateMaterial()
	{
		Renderer ren = GetComponent<Renderer>();
		tk2dSpriteDefinition def = CurrentSprite;
		if (ren != null && def != null && ren.sharedMaterial != def.materialInst)
		{
			ren.material = def.materialInst;
		}
	}

	/// <summary>Called when the colour changed; rebuilds unless a subclass updates colours alone.</summary>
	protected virtual void UpdateColors()
	{
		Build();
	}

	/// <summary>Called when the scale changed; rebuilds unless a subclass updates vertices alone.</summary>
	protected virtual void UpdateGeometry()
	{
		Build();
	}

	protected virtual void UpdateVertices()
	{
		UpdateGeometry();
	}

	protected virtual void RebuildGeometry()
	{
	}

	/// <summary>
	/// Keeps the box collider on the sprite's collider box (colliderVertices: centre, half size),
	/// scaled with the sprite.
	/// </summary>
	protected virtual void UpdateCollider()
	{
		tk2dSpriteDefinition def = CurrentSprite;
		if (def == null || def.colliderType != tk2dSpriteDefinition.ColliderType.Box || def.colliderVertices == null || def.colliderVertices.Length < 2)
		{
			return;
		}
		Vector3 center = Vector3.Scale(def.colliderVertices[0], _scale);
		Vector3 size = 2f * AbsScale(def.colliderVertices[1]);
		if (boxCollider != null)
		{
			boxCollider.center = center;
			boxCollider.size = size;
		}
		if (boxCollider2D != null)
		{
			boxCollider2D.offset = center;
			boxCollider2D.size = size;
		}
	}

	/// <summary>Adds the box collider the sprite's definition asks for, then fits it.</summary>
	protected virtual void CreateCollider()
	{
		tk2dSpriteDefinition def = CurrentSprite;
		if (def != null && def.colliderType == tk2dSpriteDefinition.ColliderType.Box && boxCollider == null && boxCollider2D == null)
		{
			if (def.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D)
			{
				boxCollider2D = gameObject.AddComponent<BoxCollider2D>();
			}
			else
			{
				boxCollider = gameObject.AddComponent<BoxCollider>();
			}
		}
		UpdateCollider();
	}

	/// <summary>Resizes the sprite so its bounds grow by dMin at the low corner and dMax at the high one.</summary>
	public virtual void ReshapeBounds(Vector3 dMin, Vector3 dMax)
	{
	}

	protected virtual int GetCurrentVertexCount()
	{
		return 0;
	}

	// Hooks the sprite renderers override; each defaults to the base step it stands for.

	protected virtual void CommitPhysics() { UpdateMaterial(); }

	protected virtual void OnBuild() { UpdateCollider(); }

	protected virtual int GetCurrentIndexCount() { return GetCurrentVertexCount(); }

	protected virtual int GetExpectedMeshVertexCount() { return GetCurrentVertexCount(); }

	protected virtual int GetVertexCapacity() { return GetCurrentVertexCount(); }

	protected virtual void ClearGeometry() { Build(); }

	protected virtual void ResetMesh() { Build(); }

	protected virtual void RefreshVertices() { UpdateVertices(); }

	protected virtual void UpdateZDepth() { UpdateVertices(); }

	protected virtual void RebuildSprite() { Build(); }

	public virtual void RefreshMesh() { ForceBuild(); }

	public virtual void ReassignMesh() { ForceBuild(); }

	public virtual void BuildMeshData() { Build(); }

	protected virtual void UpdateColliderData() { UpdateCollider(); }

	protected virtual void UpdateSortingOrder() { UpdateMaterial(); }

	protected virtual void SyncMaterial() { UpdateMaterial(); }

	public virtual void FitBounds(Vector3 dMin, Vector3 dMax) { ReshapeBounds(dMin, dMax); }

	/// <summary>Whether the sprite keeps a box collider though its definition asks for none.</summary>
	protected virtual bool NeedBoxCollider() { return false; }

	public virtual void BuildAlternateSprite() { Build(); }

	public virtual void BuildFilledSprite() { Build(); }

	protected virtual void ApplyMaterial3() { UpdateMaterial(); }

	protected virtual void ReapplyMaterial() { UpdateMaterial(); }

	protected virtual void UpdateColliders() { UpdateCollider(); }

	protected virtual void RefreshCollider() { UpdateCollider(); }

	protected virtual void ForceColliderUpdate() { UpdateCollider(); }

	protected virtual void UpdateBoxCollider() { UpdateCollider(); }

	protected virtual void OnSpriteAssigned() { UpdateCollider(); }

	public virtual void BuildMesh() { RebuildGeometry(); }

	public virtual void BuildMesh2() { BuildMesh(); }

	public virtual void BuildMesh4() { BuildMesh(); }

	protected virtual void NotifyDimensionsChanged() { Build(); }

	protected virtual void RebuildMesh() { Build(); }

	protected virtual void ApplyMaterial() { UpdateMaterial(); }

	protected virtual void ApplyMaterial2() { UpdateMaterial(); }

	protected virtual void RefreshMaterial() { UpdateMaterial(); }

	protected virtual void OnPhysicsEngineChanged() { UpdateCollider(); }

	protected virtual void ResizeBoxCollider() { UpdateCollider(); }

	protected virtual void UpdateCollider3() { UpdateCollider(); }

	public virtual void PlaceAt(Vector3 dMin, Vector3 dMax) { ReshapeBounds(dMin, dMax); }

	protected virtual void OnStart() { }
}
