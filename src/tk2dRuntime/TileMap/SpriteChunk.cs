using System.Collections.Generic;
using UnityEngine;

namespace tk2dRuntime.TileMap
{
	/// <summary>
	/// One partition of a tile-map layer: its raw tiles (sprite id and flags, -1 empty) and the
	/// objects built for it (mesh object, render mesh, colliders).
	/// </summary>
	[System.Serializable]
	public class SpriteChunk
	{
		private bool dirty;

		public int[] spriteIds;

		public GameObject gameObject;

		public Mesh mesh;

		public MeshCollider meshCollider;

		public Mesh colliderMesh;

		public List<EdgeCollider2D> edgeColliders = new List<EdgeCollider2D>();

		public SpriteChunk()
		{
			spriteIds = new int[0];
		}

		/// <summary>Set when a tile changed since the chunk was last built.</summary>
		public bool Dirty
		{
			get { return dirty; }
			set { dirty = value; }
		}

		public bool IsEmpty
		{
			get { return spriteIds.Length == 0; }
		}

		public bool HasGameData
		{
			get { return gameObject != null || mesh != null || meshCollider != null || colliderMesh != null || edgeColliders.Count > 0; }
		}

		/// <summary>Destroys the chunk's object and render mesh (colliders go with DestroyColliderData).</summary>
		public void DestroyGameData(tk2dTileMap tileMap)
		{
			if (mesh != null)
			{
				MeshFactory.DestroyImmediate(mesh);
			}
			if (gameObject != null)
			{
				MeshFactory.DestroyImmediate(gameObject);
			}
			gameObject = null;
			mesh = null;
			DestroyColliderData(tileMap);
		}

		public void DestroyColliderData(tk2dTileMap tileMap)
		{
			if (colliderMesh != null)
			{
				MeshFactory.DestroyImmediate(colliderMesh);
			}
			if (meshCollider != null && meshCollider.sharedMesh != null && meshCollider.sharedMesh != colliderMesh)
			{
				MeshFactory.DestroyImmediate(meshCollider.sharedMesh);
			}
			if (meshCollider != null)
			{
				MeshFactory.DestroyImmediate(meshCollider);
			}
			meshCollider = null;
			colliderMesh = null;
			foreach (EdgeCollider2D c in edgeColliders)
			{
				if (c != null)
				{
					MeshFactory.DestroyImmediate(c);
				}
			}
			edgeColliders.Clear();
		}
	}
}
