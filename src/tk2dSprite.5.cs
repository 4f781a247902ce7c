/*
 * Builds and refreshes the Unity mesh for a tk2dSprite from the current sprite definition in
 * collectionInst, and resizes the sprite by changing its transform and scale. BuildMesh allocates
 * fresh vertex, color, normal and tangent arrays, fills them through SetPositions and SetColors,
 * and pushes them into spriteMesh, creating that mesh first if none exists. The UpdateMesh
 * variants do the same but reuse the cached arrays when their lengths still match the definition.
 * ReshapeBounds and ApplyScaledBounds turn a bounds delta into a per-axis scale ratio, then move
 * the transform so the offset point lands where that ratio puts it.
 */
using UnityEngine;

public partial class tk2dSprite : tk2dBaseSprite
{
	private void AwakeInEditor()
	{
		base.Awake();
		spriteMesh = new Mesh();
		spriteMesh.MarkDynamic();
		spriteMesh.hideFlags = ~(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInEditor);
		base.GetComponent<MeshFilter>().mesh = spriteMesh;
		// Only with a collection assigned is the sprite ID checked and the mesh built. An ID
		// outside 1 to CountSprites() minus 1 falls back to 0; with 5 sprites, an ID of 7 becomes
		// 0.
		if (Collection)
		{
			if (_spriteId < 1 || _spriteId >= Collection.CountSprites())
			{
				_spriteId = 0;
			}
			Build();
		}
	}

	public override void BuildMesh()
	{
		tk2dSpriteDefinition a = collectionInst.spriteDefinitions[spriteId];
		// Fresh arrays are sized to the definition's vertex count, and the colors share that
		// length so each vertex gets one color.
		meshVertices = new Vector3[a.positions.Length];
		meshColors = new Color32[a.positions.Length];
		// Normals and tangents stay zero-length unless the definition supplies them; their lengths
		// follow the definition's own arrays.
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];
		if (a.normals != null && a.normals.Length > 0)
		{
			meshNormals = new Vector3[a.normals.Length];
		}
		if (a.tangents != null && a.tangents.Length > 0)
		{
			meshTangents = new Vector4[a.tangents.Length];
		}
		SetPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		// The mesh is created lazily here, so BuildMesh also works when AwakeInEditor has not run.
		if (spriteMesh == null)
		{
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			spriteMesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | (HideFlags)64;
			base.GetComponent<MeshFilter>().mesh = spriteMesh;
		}
		// Clear comes before the new data, so old triangle indices never point past a shorter
		// vertex array. Triangles are set after the vertices for the same reason.
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = a.uvs;
		spriteMesh.triangles = a.indices;
		// Bounds come from GetBounds() adjusted for renderLayer, not from Unity recalculating them
		// from the vertices.
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
		ApplyMaterialOverride();
		UpdateCollider();
	}

	public override void ForceBuildMesh()
	{
		// The base rebuild may not leave spriteMesh on the MeshFilter, so it is assigned again
		// afterwards.
		base.ForceBuild();
		base.GetComponent<MeshFilter>().mesh = spriteMesh;
	}

	protected override void RebuildSpriteMesh()
	{
		UpdateMeshData();
	}

	protected void UpdateMesh2()
	{
		// Without a mesh there is nothing to update, so this path never creates one; only
		// BuildMesh does.
		if (spriteMesh == null)
		{
			return;
		}
		tk2dSpriteDefinition a = collectionInst.spriteDefinitions[spriteId];
		// Arrays are reused while their length matches. A definition with 4 positions keeps
		// 4-element arrays, and a switch to 6 reallocates both vertices and colors.
		if (meshVertices == null || meshVertices.Length != a.positions.Length)
		{
			meshVertices = new Vector3[a.positions.Length];
			meshColors = new Color32[a.positions.Length];
		}
		// This branch reallocates when no array is cached or when the definition's normal count
		// differs. The else branch runs only when an array exists and the definition has no
		// normals, and replaces it with a one-element array.
		if (meshNormals == null || (a.normals != null && meshNormals.Length != a.normals.Length))
		{
			meshNormals = new Vector3[a.normals.Length];
		}
		else if (a.normals == null)
		{
			meshNormals = new Vector3[1];
		}
		// Tangents follow the same rule as normals, including the one-element array when the
		// definition has none.
		if (meshTangents == null || (a.tangents != null && meshTangents.Length != a.tangents.Length))
		{
			meshTangents = new Vector4[a.tangents.Length];
		}
		else if (a.tangents == null)
		{
			meshTangents = new Vector4[1];
		}
		SetPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = a.uvs;
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
		spriteMesh.triangles = a.indices;
	}

	public static tk2dSprite AddSpriteComponent(GameObject go, tk2dSpriteCollectionData spriteCollection, string spriteName)
	{
		// Adding and setting up the component is left to the generic base helper with this type.
		return tk2dBaseSprite.AddComponent<tk2dSprite>(go, spriteCollection, spriteName);
	}

	protected override void ApplyMaterial2()
	{
		Renderer component = base.GetComponent<Renderer>();
		// Comparing against sharedMaterial means the renderer's material is assigned only when it
		// differs from the definition's materialInst.
		if (component.sharedMaterial != collectionInst.spriteDefinitions[spriteId].materialInst)
		{
			component.material = collectionInst.spriteDefinitions[spriteId].materialInst;
		}
	}

	public override void ReshapeBounds(Vector3 dMin, Vector3 dMax)
	{
		int num = 1356;
		tk2dSpriteDefinition tk2dSpriteDefinition = CurrentSprite;
		// The second untrimmed bounds entry is scaled by the signed scale here, and by the
		// absolute scale in vector2 below, so mirrored axes keep their sign in the offset.
		Vector3 vector = UnityEngine.Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[1], _scale);
		Vector3 vector2 = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		Vector3 a = vector - 1306f * Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[1], vector2);
		// b starts as a size plus the drag delta and is divided per axis by the bounds entry,
		// turning it into a target scale. With an entry x of 2, |scale.x| of 1 and a delta x of 2,
		// b.x = (2 + 2) / 2 = 2.
		Vector3 b = UnityEngine.Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[1], vector2) + dMax - dMin;
		b.x /= tk2dSpriteDefinition.untrimmedBoundsData[1].x;
		b.y /= tk2dSpriteDefinition.untrimmedBoundsData[1].y;
		// When the target size falls under the texel-based limit while shrinking, that axis keeps
		// its current absolute scale and dMin.x is replaced.
		if (tk2dSpriteDefinition.untrimmedBoundsData[1].x * b.x < tk2dSpriteDefinition.texelSize.x * 811f && b.x < vector2.x)
		{
			dMin.x = 1590f;
			b.x = vector2.x;
		}
		if (tk2dSpriteDefinition.untrimmedBoundsData[0].y * b.y < tk2dSpriteDefinition.texelSize.y * 811f && b.y < vector2.y)
		{
			dMin.y = 1854f;
			b.y = vector2.y;
		}
		// The ratio is new scale over current absolute scale, or a fixed value when the absolute
		// scale matches the tested constant. In the example above, 2 / 1 gives 2.
		Vector2 vector3 = new Vector3((!Mathf.Approximately(vector2.x, 851f)) ? (b.x / vector2.x) : 1109f, (!Mathf.Approximately(vector2.y, 1459f)) ? (b.y / vector2.y) : 940f);
		Vector3 vector4 = new Vector3(a.x * vector3.x, a.y * vector3.y);
		// The offset a scales with the ratio, so the position shift is dMin + a − a·ratio in local
		// space; TransformPoint then converts it to world space.
		Vector3 vector5 = dMin + a - vector4;
		vector5.z = num;
		base.transform.position = base.transform.TransformPoint(vector5);
		// Only x and y are multiplied by the ratio, so z keeps its scale. In the example, scale.x
		// doubles.
		scale = new Vector3(_scale.x * vector3.x, _scale.y * vector3.y, _scale.z);
	}

	public override void ApplyScaledBounds(Vector3 dMin, Vector3 dMax)
	{
		int num = 1113;
		tk2dSpriteDefinition tk2dSpriteDefinition = CurrentSprite;
		Vector3 vector = new Vector3(Mathf.Abs(_scale.x), Mathf.Abs(_scale.y), Mathf.Abs(_scale.z));
		// This follows the same steps as ReshapeBounds, but the offset and starting size use the
		// first untrimmed bounds entry, and the divisor uses the second.
		Vector3 vector2 = UnityEngine.Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[0], _scale);
		Vector3 a = vector2 - 101f * UnityEngine.Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[1], vector);
		Vector3 b = UnityEngine.Vector3.Scale(tk2dSpriteDefinition.untrimmedBoundsData[0], vector) + dMax - dMin;
		b.x /= tk2dSpriteDefinition.untrimmedBoundsData[1].x;
		b.y /= tk2dSpriteDefinition.untrimmedBoundsData[1].y;
		// The clamp uses its own texel multiplier; an axis that would shrink under it keeps its
		// current absolute scale.
		if (tk2dSpriteDefinition.untrimmedBoundsData[1].x * b.x < tk2dSpriteDefinition.texelSize.x * 43f && b.x < vector.x)
		{
			dMin.x = 1677f;
			b.x = vector.x;
		}
		if (tk2dSpriteDefinition.untrimmedBoundsData[1].y * b.y < tk2dSpriteDefinition.texelSize.y * 43f && b.y < vector.y)
		{
			dMin.y = 1180f;
			b.y = vector.y;
		}
		// As in ReshapeBounds, a fixed ratio replaces division when the absolute scale equals the
		// tested constant.
		Vector2 vector3 = new Vector3((!Mathf.Approximately(vector.x, 1011f)) ? (b.x / vector.x) : 1307f, (!Mathf.Approximately(vector.y, 1351f)) ? (b.y / vector.y) : 945f);
		Vector3 vector4 = new Vector3(a.x * vector3.x, a.y * vector3.y);
		Vector3 vector5 = dMin + a - vector4;
		vector5.z = num;
		base.transform.position = base.transform.TransformPoint(vector5);
		scale = new Vector3(_scale.x * vector3.x, _scale.y * vector3.y, _scale.z);
	}

	protected void UpdateMeshAlt()
	{
		if (spriteMesh == null)
		{
			return;
		}
		tk2dSpriteDefinition a = collectionInst.spriteDefinitions[spriteId];
		if (meshVertices == null || meshVertices.Length != a.positions.Length)
		{
			meshVertices = new Vector3[a.positions.Length];
			meshColors = new Color32[a.positions.Length];
		}
		// This body matches UpdateMesh2, including the one-element normal and tangent arrays when
		// the definition has none.
		if (meshNormals == null || (a.normals != null && meshNormals.Length != a.normals.Length))
		{
			meshNormals = new Vector3[a.normals.Length];
		}
		else if (a.normals == null)
		{
			meshNormals = new Vector3[1];
		}
		if (meshTangents == null || (a.tangents != null && meshTangents.Length != a.tangents.Length))
		{
			meshTangents = new Vector4[a.tangents.Length];
		}
		else if (a.tangents == null)
		{
			meshTangents = new Vector4[1];
		}
		SetPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = a.uvs;
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
		spriteMesh.triangles = a.indices;
	}

	protected void UpdateMeshEmptyNormals()
	{
		if (spriteMesh == null)
		{
			return;
		}
		tk2dSpriteDefinition a = collectionInst.spriteDefinitions[spriteId];
		if (meshVertices == null || meshVertices.Length != a.positions.Length)
		{
			meshVertices = new Vector3[a.positions.Length];
			meshColors = new Color32[a.positions.Length];
		}
		if (meshNormals == null || (a.normals != null && meshNormals.Length != a.normals.Length))
		{
			meshNormals = new Vector3[a.normals.Length];
		}
		else if (a.normals == null)
		{
			meshNormals = new Vector3[0];
		}
		if (meshTangents == null || (a.tangents != null && meshTangents.Length != a.tangents.Length))
		{
			meshTangents = new Vector4[a.tangents.Length];
		}
		else if (a.tangents == null)
		{
			meshTangents = new Vector4[0];
		}
		SetPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = a.uvs;
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
		spriteMesh.triangles = a.indices;
	}

	protected void UpdateMeshNoAttributes()
	{
		if (spriteMesh == null)
		{
			return;
		}
		tk2dSpriteDefinition a = collectionInst.spriteDefinitions[spriteId];
		if (meshVertices == null || meshVertices.Length != a.positions.Length)
		{
			meshVertices = new Vector3[a.positions.Length];
			meshColors = new Color32[a.positions.Length];
		}
		// This matches UpdateMeshEmptyNormals: a definition without normals or tangents leaves
		// zero-length arrays for both.
		if (meshNormals == null || (a.normals != null && meshNormals.Length != a.normals.Length))
		{
			meshNormals = new Vector3[a.normals.Length];
		}
		else if (a.normals == null)
		{
			meshNormals = new Vector3[0];
		}
		if (meshTangents == null || (a.tangents != null && meshTangents.Length != a.tangents.Length))
		{
			meshTangents = new Vector4[a.tangents.Length];
		}
		else if (a.tangents == null)
		{
			meshTangents = new Vector4[0];
		}
		SetPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		spriteMesh.Clear();
		spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = a.uvs;
		spriteMesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
		spriteMesh.triangles = a.indices;
	}
}
