/*
 * Builds and refreshes the dynamic Unity mesh that draws this sprite. InitializeMesh creates the
 * mesh, resets an out-of-range sprite id to 0 and builds. RebuildMeshData sizes the vertex, color,
 * normal and tangent arrays from the entry at spriteId and fills them through SetGeometry and
 * SetColors. It then copies them, with that entry's uvs and indices, into the mesh. The static
 * helpers hand sprite creation to tk2dBaseSprite.
 */
using UnityEngine;

public partial class tk2dSprite : tk2dBaseSprite
{
    private void InitializeMesh() {
        base.Awake();

        spriteMesh = new Mesh();
        spriteMesh.MarkDynamic();
        spriteMesh.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSaveInBuild;
        GetComponent<MeshFilter>().mesh = spriteMesh;

		if (SpriteCollection != null)
		{
			// An id such as -1 or one equal to the sprite count falls back to 0, so Build reads a
			// valid entry.
			if (_spriteId < 0 || _spriteId >= SpriteCollection.GetSpriteCount())
			{
				_spriteId = 0;
			}
			Build();
		}
    }
	
	public static GameObject CreateSpriteObject(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
	{
		return tk2dBaseSprite.CreateFromTexture<tk2dSprite>(texture, size, region, anchor);
	}
	
	public override void RebuildMeshData() {
		var sprite = MaterialRegistry.Entries[spriteId];
		// Create verts, uvs
		meshVertices = new Vector3[sprite.positions.Length];
		meshColors = new Color32[sprite.positions.Length];
		// Empty arrays rather than null are used when the entry has no normals or tangents.
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];

		if (sprite.normals != null && sprite.normals.Length > 0)
			meshNormals = new Vector3[sprite.normals.Length];
		
		if (sprite.tangents != null && sprite.tangents.Length > 0)
			meshTangents = new Vector4[sprite.tangents.Length];

		SetGeometry(meshVertices, meshNormals, meshTangents);
        SetColors(meshColors);

		// Creates the mesh here when it is missing, for example when a rebuild runs before
		// InitializeMesh.
		if (spriteMesh == null)
		{
			spriteMesh = new Mesh();
			spriteMesh.MarkDynamic();
			spriteMesh.hideFlags = unchecked((HideFlags)(-116));
			GetComponent<MeshFilter>().mesh = spriteMesh;
		}
		
		// Clearing first keeps the old triangle indices from pointing past a shorter new vertex
		// array.
		spriteMesh.Clear();
        spriteMesh.vertices = meshVertices;
		spriteMesh.normals = meshNormals;
		spriteMesh.tangents = meshTangents;
		spriteMesh.colors32 = meshColors;
		spriteMesh.uv = sprite.uvs;
		
		spriteMesh.triangles = sprite.indices;
		spriteMesh.bounds = AdjustedMeshBounds(GetBounds(), renderLayer);
		
		ApplyMaterialOverride();
		UpdateComponents();
	}
	
	
	public static tk2dSprite AddSpriteComponent(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId)
	{
		return tk2dBaseSprite.AddComponent<tk2dSprite>(go, spriteCollection, spriteId);
	}
	
	public override void ForceRebuildMesh() {
		base.ForceBuild();
		GetComponent<MeshFilter>().mesh = spriteMesh;
	}
}
