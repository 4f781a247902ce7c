using System;
using System.Collections.Generic;
using UnityEngine;

public static class GeometryHelpers
{
	public static void BuildColliders(tk2dTileMap tileMap, bool forceBuild)
	{
		bool flag = !forceBuild;
		tk2dRuntime.TileMap.Layer[] layers = tileMap.Layers;
		int i = 0;
		int num = layers.Length;
		while (i < num)
		{
			tk2dRuntime.TileMap.Layer layer = tileMap.Layers[i];
			if (!layer.IsEmpty && tileMap.data.Layers[i].generateCollider)
			{
				for (int j = 0; j < layer.numRows; j++)
				{
					int offsetY = j * layer.divY;
					for (int k = 0; k < layer.numColumns; k++)
					{
						int offsetX = k * layer.divX;
						tk2dRuntime.TileMap.SpriteChunk spriteChunk = layer.GetChunkAtIndex(k, j);
						// Without forceBuild, only dirty chunks are rebuilt.
						if (!flag || spriteChunk.Dirty)
						{
							if (!spriteChunk.IsEmpty)
							{
								Build(tileMap, spriteChunk, offsetX, offsetY);
								// The material is set after Build because Build may have just
								// created the MeshCollider.
								PhysicMaterial physicMaterial = tileMap.data.Layers[i].physicMaterial;
								if (spriteChunk.meshCollider != null)
								{
									spriteChunk.meshCollider.sharedMaterial = physicMaterial;
								}
							}
						}
					}
				}
			}
			i++;
		}
	}

	public static void Build(tk2dTileMap tileMap, tk2dRuntime.TileMap.SpriteChunk chunk, int offsetX, int offsetY)
	{
		Vector3[] pos = new Vector3[0];
		int[] array = new int[0];
		GetColliderGeometry(tileMap, chunk, offsetX, offsetY, ref pos, ref array);
		// Merging and face culling run only beyond two triangles, which also guarantees
		// vertices[0] exists in RemoveDuplicateVertices.
		if (array.Length > 6)
		{
			pos = RemoveDuplicateVertices(pos, ref array);
			array = SortTrisByZOrder(array);
		}
		// Edge colliders are always removed, because this path installs a mesh collider instead.
		foreach (EdgeCollider2D edgeCollider2D in chunk.edgeColliders)
		{
			if (edgeCollider2D != null)
			{
				MeshFactory.DestroyImmediate(edgeCollider2D);
			}
		}
		chunk.edgeColliders.Clear();
		if (pos.Length > 0)
		{
			if (chunk.colliderMesh != null)
			{
				// The previous collider mesh is destroyed before being replaced so it does not
				// linger.
				MeshFactory.DestroyImmediate(chunk.colliderMesh);
				chunk.colliderMesh = null;
			}
			if (chunk.meshCollider == null)
			{
				chunk.meshCollider = chunk.gameObject.GetComponent<MeshCollider>();
				if (chunk.meshCollider == null)
				{
					chunk.meshCollider = MeshFactory.AddComponent<MeshCollider>(chunk.gameObject);
				}
			}
			chunk.colliderMesh = MeshFactory.newMesh();
			chunk.colliderMesh.vertices = pos;
			chunk.colliderMesh.triangles = array;
			chunk.colliderMesh.RecalculateBounds();
			chunk.meshCollider.sharedMesh = chunk.colliderMesh;
		}
		else
		{
			chunk.DestroyColliderData(tileMap);
		}
	}

	private static void GetColliderGeometry(tk2dTileMap tileMap, tk2dRuntime.TileMap.SpriteChunk chunk, int offsetX, int offsetY, ref Vector3[] pos, ref int[] triangles)
	{
		List<Vector3> list = new List<Vector3>();
		List<int> list2 = new List<int>();
		int num = tileMap.SpriteCollectionInst.spriteDefinitions.Length;
		Vector3 tileSize = tileMap.data.tileSize;
		GameObject[] tilePrefabs = tileMap.data.tilePrefabs;
		float num2 = 0f;
		float num3 = 0f;
		tileMap.data.GetTileOffset(out num2, out num3);
		int[] spriteIds = chunk.spriteIds;
		for (int i = 0; i < tileMap.partitionSizeY; i++)
		{
			// The operator + binds tighter than &, so parity comes from the absolute row (offsetY
			// + i). Odd rows shift right by the tile offset, which keeps staggering consistent
			// across chunks. For example, offsetY 8 and i 1 give row 9, which is shifted by num2.
			float num4 = (float)(offsetY + i & 0x1) * num2;
			for (int j = 0; j < tileMap.partitionSizeX; j++)
			{
				int num5 = spriteIds[i * tileMap.partitionSizeX + j];
				int num6 = TileFlags.GetTileFromRawTile(num5);
				Vector3 vector = new Vector3(tileSize.x * ((float)j + num4), tileSize.y * (float)i, 0f);
				// This skips empty or out-of-range sprite ids and tiles that spawn a prefab, so
				// they get no collision geometry.
				if (num6 < 0 || num6 >= num || tilePrefabs[num6] != null)
				{
					continue;
				}
				bool flipX = TileFlags.IsRawTileFlagSet(num5, SpriteTransform.FlipX);
				bool flipY = TileFlags.IsRawTileFlagSet(num5, SpriteTransform.FlipY);
				bool rot = TileFlags.IsRawTileFlagSet(num5, SpriteTransform.Rot90);
				// A single flip mirrors the shape and reverses triangle winding, so index order is
				// reversed below. Two flips cancel out. Rot90 does not toggle this.
				bool flag = false;
				if (flipX)
				{
					flag = !flag;
				}
				if (flipY)
				{
					flag = !flag;
				}
				tk2dSpriteDefinition tk2dSpriteDefinition = tileMap.SpriteCollectionInst.spriteDefinitions[num6];
				// This is the base offset, because tile-local indices must point past vertices
				// already added by earlier tiles.
				int count = list.Count;
				if (tk2dSpriteDefinition.colliderType == tk2dSpriteDefinition.ColliderType.Box)
				{
					Vector3 vector2 = tk2dSpriteDefinition.colliderVertices[0];
					Vector3 vector3 = tk2dSpriteDefinition.colliderVertices[1];
					// The two collider vertices are used as centre and half-extents, and the
					// corners are centre plus or minus extents. In corner index k, bit 0 selects
					// max z, bit 1 max x and bit 2 max y.
					Vector3 vector4 = vector2 - vector3;
					Vector3 vector5 = vector2 + vector3;
					Vector3[] array = new Vector3[8];
					array[0] = new Vector3(vector4.x, vector4.y, vector4.z);
					array[1] = new Vector3(vector4.x, vector4.y, vector5.z);
					array[2] = new Vector3(vector5.x, vector4.y, vector4.z);
					array[3] = new Vector3(vector5.x, vector4.y, vector5.z);
					array[4] = new Vector3(vector4.x, vector5.y, vector4.z);
					array[5] = new Vector3(vector4.x, vector5.y, vector5.z);
					array[6] = new Vector3(vector5.x, vector5.y, vector4.z);
					array[7] = new Vector3(vector5.x, vector5.y, vector5.z);
					for (int k = 0; k < 8; k++)
					{
						Vector3 item = TileFlags.ApplySpriteVertexTileFlags(tileMap, tk2dSpriteDefinition, array[k], flipX, flipY, rot) + vector;
						list.Add(item);
					}
					// These are the twelve triangles of the six box faces, indexed into the eight
					// corners above.
					int[] array2 = new int[24]
					{
						2, 1, 0, 3, 1, 2, 4, 5, 6, 6,
						5, 7, 6, 7, 3, 6, 3, 2, 1, 5,
						4, 0, 1, 4
					};
					for (int l = 0; l < array2.Length; l++)
					{
						int num7 = ((!flag) ? l : (array2.Length - 1 - l));
						list2.Add(count + array2[num7]);
					}
				}
				else
				{
					if (tk2dSpriteDefinition.colliderType != tk2dSpriteDefinition.ColliderType.Mesh)
					{
						continue;
					}
					for (int m = 0; m < tk2dSpriteDefinition.colliderVertices.Length; m++)
					{
						Vector3 item2 = TileFlags.ApplySpriteVertexTileFlags(tileMap, tk2dSpriteDefinition, tk2dSpriteDefinition.colliderVertices[m], flipX, flipY, rot) + vector;
						list.Add(item2);
					}
					int[] colliderIndicesFwd = tk2dSpriteDefinition.colliderIndicesFwd;
					for (int n = 0; n < colliderIndicesFwd.Length; n++)
					{
						int num8 = ((!flag) ? n : (colliderIndicesFwd.Length - 1 - n));
						list2.Add(count + colliderIndicesFwd[num8]);
					}
				}
			}
		}
		pos = list.ToArray();
		triangles = list2.ToArray();
	}

	private static Vector3[] RemoveDuplicateVertices(Vector3[] vertices, ref int[] triangles)
	{
		RDVData rDVData = new RDVData();
		rDVData.vertices = vertices;
		int[] array = new int[rDVData.vertices.Length];
		for (int i = 0; i < rDVData.vertices.Length; i++)
		{
			array[i] = i;
		}
		// Sorting with the 0.01 per-axis tolerance makes near-equal vertices adjacent, so each run
		// collapses to one kept vertex.
		Array.Sort(array, rDVData.Compare);
		List<Vector3> list = new List<Vector3>();
		int[] array2 = new int[rDVData.vertices.Length];
		Vector3 obj = rDVData.vertices[array[0]];
		list.Add(obj);
		array2[array[0]] = list.Count - 1;
		for (int j = 1; j < array.Length; j++)
		{
			Vector3 vector = rDVData.vertices[array[j]];
			if (RDVCompare(vector, obj) != 0)
			{
				obj = vector;
				list.Add(obj);
				array2[array[j]] = list.Count - 1;
			}
			// Every original index, duplicates included, maps to the unique vertex of its run.
			array2[array[j]] = list.Count - 1;
		}
		for (int k = 0; k < triangles.Length; k++)
		{
			// Triangles are rewritten in place through the ref parameter.
			triangles[k] = array2[triangles[k]];
		}
		return list.ToArray();
	}

	private static int RDVCompare(Vector3 a, Vector3 b)
	{
		float num = 0.01f;
		float num2 = a.x - b.x;
		if (Mathf.Abs(num2) > num)
		{
			return (int)Mathf.Sign(num2);
		}
		float num3 = a.y - b.y;
		if (Mathf.Abs(num3) > num)
		{
			return (int)Mathf.Sign(num3);
		}
		float num4 = a.z - b.z;
		if (Mathf.Abs(num4) > num)
		{
			return (int)Mathf.Sign(num4);
		}
		return 0;
	}

	private static int SFIFCompare(int[] triangles, int a, int b)
	{
		for (int i = 0; i < 3; i++)
		{
			int num = triangles[a + i] - triangles[b + i];
			if (num != 0)
			{
				return num;
			}
		}
		return 0;
	}

	private static int[] SortTrisByZOrder(int[] triangles)
	{
		SFIFData sFIFData = new SFIFData();
		sFIFData.sortedFaceIndices = new int[triangles.Length];
		for (int i = 0; i < triangles.Length; i += 3)
		{
			int[] array = new int[3]
			{
				triangles[i],
				triangles[i + 1],
				triangles[i + 2]
			};
			// Sorting each face's indices makes the same triangle match regardless of starting
			// vertex or winding.
			Array.Sort(array);
			sFIFData.sortedFaceIndices[i] = array[0];
			sFIFData.sortedFaceIndices[i + 1] = array[1];
			sFIFData.sortedFaceIndices[i + 2] = array[2];
		}
		int[] array2 = new int[triangles.Length / 3];
		for (int j = 0; j < triangles.Length; j += 3)
		{
			array2[j / 3] = j;
		}
		Array.Sort(array2, sFIFData.Compare);
		List<int> list = new List<int>();
		for (int k = 0; k < array2.Length; k++)
		{
			// Matching adjacent faces are dropped together, which removes faces shared by two
			// neighbouring tiles.
			if (k != array2.Length - 1 && SFIFCompare(sFIFData.sortedFaceIndices, array2[k], array2[k + 1]) == 0)
			{
				k++;
				continue;
			}
			for (int l = 0; l < 3; l++)
			{
				list.Add(triangles[array2[k] + l]);
			}
		}
		return list.ToArray();
	}

	private sealed class RDVData
	{
		public Vector3[] vertices;

		internal int Compare(int a, int b)
		{
			return RDVCompare(vertices[a], vertices[b]);
		}
	}

	private sealed class SFIFData
	{
		public int[] sortedFaceIndices;

		internal int Compare(int a, int b)
		{
			return SFIFCompare(sortedFaceIndices, a, b);
		}
	}
}
