using UnityEngine;

/// <summary>
/// One sprite of a collection: its mesh (positions, uvs, indices), bounds, material and collider
/// data. boundsData and untrimmedBoundsData hold { center, size }.
/// </summary>
[System.Serializable]
public class tk2dSpriteDefinition
{
	public enum ColliderType { Unset, None, Box, Mesh }

	public enum PhysicsEngine { Physics3D, Physics2D }

	[System.Serializable]
	public class AttachPoint
	{
		public string name = "";
		public Vector3 position = Vector3.zero;
		public float angle = 0;

		public void CopyFrom(AttachPoint src)
		{
			name = src.name;
			position = src.position;
			angle = src.angle;
		}
	}

	public string name;

	public Vector3[] boundsData;
	public Vector3[] untrimmedBoundsData;
	public Vector2 texelSize;

	public Vector3[] positions;
	public Vector3[] normals;
	public Vector4[] tangents;
	public Vector2[] uvs;
	public Vector2[] normalizedUvs = new Vector2[0];
	public int[] indices = new int[] { 0, 3, 1, 2, 3, 0 };

	public Material material;
	[System.NonSerialized]
	public Material materialInst;
	public int materialId;

	public bool complexGeometry = false;

	public ColliderType colliderType = ColliderType.Unset;
	public PhysicsEngine physicsEngine = PhysicsEngine.Physics3D;
	public Vector3[] colliderVertices;
	public int[] colliderIndicesFwd;
	public int[] colliderIndicesBack;
	public bool colliderConvex;
	public bool colliderSmoothSphereCollisions;
	public tk2dCollider2DData[] polygonCollider2D = new tk2dCollider2DData[0];
	public tk2dCollider2DData[] edgeCollider2D = new tk2dCollider2DData[0];

	public AttachPoint[] attachPoints = new AttachPoint[0];

	/// <summary>A definition is valid once it has a name; empty slots in a collection have none.</summary>
	public bool Valid { get { return name != null && name.Length != 0; } }

	/// <summary>Trimmed bounds (the drawn area).</summary>
	public Bounds GetBounds()
	{
		return new Bounds(new Vector3(boundsData[0].x, boundsData[0].y, boundsData[0].z),
			new Vector3(boundsData[1].x, boundsData[1].y, boundsData[1].z));
	}

	/// <summary>Bounds of the whole source rectangle, trimmed pixels included.</summary>
	public Bounds GetUntrimmedBounds()
	{
		return new Bounds(new Vector3(untrimmedBoundsData[0].x, untrimmedBoundsData[0].y, untrimmedBoundsData[0].z),
			new Vector3(untrimmedBoundsData[1].x, untrimmedBoundsData[1].y, untrimmedBoundsData[1].z));
	}
}
