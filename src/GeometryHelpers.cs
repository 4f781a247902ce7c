/*
 * Generates 3D mesh colliders for the chunks of a tk2d tile map. BuildColliders walks every layer
 * that has collider generation on and passes each chosen non-empty chunk to Build. Build gathers
 * per-tile collider triangles in chunk space with GetColliderGeometry, then welds near-equal
 * vertices and drops face pairs that share the same three vertices. It then swaps the result into
 * the chunk's MeshCollider. The nested RDVData and SFIFData classes hold the arrays that their
 * Compare methods need as Array.Sort comparisons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GeometryHelpers
{
	public static void BuildColliders(tk2dTileMap tileMap, bool forceBuild)
	{
		// When forceBuild is false, only chunks flagged Dirty are rebuilt. Otherwise every
		// non-empty chunk of a collider-enabled layer is rebuilt.
		bool onlyDirty = !forceBuild;
		tk2dRuntime.TileMap.Layer[] layers = tileMap.Layers;
		int i = 0;
		int layerCount = layers.Length;
		while (i < layerCount)
		{
			tk2dRuntime.TileMap.Layer layer = tileMap.Layers[i];
			if (!layer.IsEmpty && tileMap.data.Layers[i].generateCollider)
			{
				for (int j = 0; j < layer.numRows; j++)
				{
					// Chunk (k, j) starts at tile column k*divX and row j*divY. These offsets make
					// row parity in GetColliderGeometry use absolute map rows.
					int offsetY = j * layer.divY;
					for (int k = 0; k < layer.numColumns; k++)
					{
						int offsetX = k * layer.divX;
						tk2dRuntime.TileMap.SpriteChunk spriteChunk = layer.GetChunkAtIndex(k, j);
						if (!onlyDirty || spriteChunk.Dirty)
						{
							if (!spriteChunk.IsEmpty)
							{
								Build(tileMap, spriteChunk, offsetX, offsetY);
								// The layer's physic material is applied after Build, because
								// Build may have just created the MeshCollider.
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
		int[] triangles = new int[0];
		GetColliderGeometry(tileMap, chunk, offsetX, offsetY, ref pos, ref triangles);
		// The welding and face pruning run only when there are more than two triangles (six
		// indices), so they never see an empty vertex array.
		if (triangles.Length > 6)
		{
			pos = RemoveDuplicateVertices(pos, ref triangles);
			triangles = SortTrisByZOrder(triangles);
		}
		// Any edge colliders on the chunk are destroyed on every rebuild, and the list is emptied
		// so no stale references remain.
		foreach (EdgeCollider2D edgeCollider2D in chunk.edgeColliders)
		{
			if (edgeCollider2D != null)
			{
				MeshFactory.DestroyImmediate(edgeCollider2D);
			}
		}
		chunk.edgeColliders.Clear();
		// An empty result tears down the chunk's collider data instead of leaving an empty mesh
		// attached.
		if (pos.Length > 0)
		{
			if (chunk.colliderMesh != null)
			{
				// The old mesh is destroyed before a new one is made, so each rebuild creates a
				// fresh mesh rather than editing the previous one.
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
			chunk.colliderMesh.triangles = triangles;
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
		List<Vector3> vertices = new List<Vector3>();
		List<int> indices = new List<int>();
		int spriteCount = tileMap.SpriteCollectionInst.spriteDefinitions.Length;
		Vector3 tileSize = tileMap.data.tileSize;
		GameObject[] tilePrefabs = tileMap.data.tilePrefabs;
		float tileOffsetX = 0f;
		float tileOffsetY = 0f;
		tileMap.data.GetTileOffset(out tileOffsetX, out tileOffsetY);
		int[] spriteIds = chunk.spriteIds;
		for (int i = 0; i < tileMap.partitionSizeY; i++)
		{
			// The operator + binds tighter than &, so parity comes from the absolute row (offsetY
			// + i). Odd rows shift right by the tile offset, which keeps staggering consistent
			// across chunks. For example, offsetY 8 and i 1 give row 9, which is shifted by tileOffsetX.
			float rowShift = (offsetY + i & 0x1) * tileOffsetX;
			for (int j = 0; j < tileMap.partitionSizeX; j++)
			{
				// spriteIds is stored row-major with partitionSizeX entries per row.
				int rawTile = spriteIds[i * tileMap.partitionSizeX + j];
				int tileId = TileFlags.GetTileFromRawTile(rawTile);
				Vector3 tileOrigin = new Vector3(tileSize.x * (j + rowShift), tileSize.y * i, 0f);
				// Tiles are skipped when their id is outside the sprite collection or when a tile
				// prefab exists for that id.
				if (tileId < 0 || tileId >= spriteCount || tilePrefabs[tileId] != null)
				{
					continue;
				}
				bool flipX = TileFlags.IsRawTileFlagSet(rawTile, SpriteTransform.FlipX);
				bool flipY = TileFlags.IsRawTileFlagSet(rawTile, SpriteTransform.FlipY);
				bool rot = TileFlags.IsRawTileFlagSet(rawTile, SpriteTransform.Rot90);
				// Each flip mirrors the geometry and inverts triangle facing. Two flips cancel, so
				// the XOR of flipX and flipY decides whether indices are emitted in reverse.
				bool reverseWinding = false;
				if (flipX)
				{
					reverseWinding = !reverseWinding;
				}
				if (flipY)
				{
					reverseWinding = !reverseWinding;
				}
				tk2dSpriteDefinition tk2dSpriteDefinition = tileMap.SpriteCollectionInst.spriteDefinitions[tileId];
				// The current vertex count is the base that this tile's local indices are offset
				// by.
				int count = vertices.Count;
				if (tk2dSpriteDefinition.colliderType == tk2dSpriteDefinition.ColliderType.Box)
				{
					// A box collider stores its centre in colliderVertices[0] and its half-extents
					// in colliderVertices[1].
					Vector3 boxCentre = tk2dSpriteDefinition.colliderVertices[0];
					Vector3 boxExtents = tk2dSpriteDefinition.colliderVertices[1];
					Vector3 boxMin = boxCentre - boxExtents;
					Vector3 boxMax = boxCentre + boxExtents;
					Vector3[] corners = new Vector3[8];
					corners[0] = new Vector3(boxMin.x, boxMin.y, boxMin.z);
					corners[1] = new Vector3(boxMin.x, boxMin.y, boxMax.z);
					corners[2] = new Vector3(boxMax.x, boxMin.y, boxMin.z);
					corners[3] = new Vector3(boxMax.x, boxMin.y, boxMax.z);
					corners[4] = new Vector3(boxMin.x, boxMax.y, boxMin.z);
					corners[5] = new Vector3(boxMin.x, boxMax.y, boxMax.z);
					corners[6] = new Vector3(boxMax.x, boxMax.y, boxMin.z);
					corners[7] = new Vector3(boxMax.x, boxMax.y, boxMax.z);
					for (int k = 0; k < 8; k++)
					{
						Vector3 item = TileFlags.ApplySpriteVertexTileFlags(tileMap, tk2dSpriteDefinition, corners[k], flipX, flipY, rot) + tileOrigin;
						vertices.Add(item);
					}
					// Twelve triangles over the eight corners, two per face. In each corner the
					// bit with value 1 selects max z, 2 selects max x and 4 selects max y.
					int[] boxIndices = new int[24]
					{
						2, 1, 0, 3, 1, 2, 4, 5, 6, 6,
						5, 7, 6, 7, 3, 6, 3, 2, 1, 5,
						4, 0, 1, 4
					};
					for (int l = 0; l < boxIndices.Length; l++)
					{
						// Reading the index list backwards reverses both the triangle order and
						// each triangle's vertex order. For example, the last triangle 0,1,4 is
						// emitted first as 4,1,0, which flips its facing.
						int index = ((!reverseWinding) ? l : (boxIndices.Length - 1 - l));
						indices.Add(count + boxIndices[index]);
					}
				}
				else
				{
					// Sprites with neither a Box nor a Mesh collider type add no geometry.
					if (tk2dSpriteDefinition.colliderType != tk2dSpriteDefinition.ColliderType.Mesh)
					{
						continue;
					}
					for (int m = 0; m < tk2dSpriteDefinition.colliderVertices.Length; m++)
					{
						Vector3 item = TileFlags.ApplySpriteVertexTileFlags(tileMap, tk2dSpriteDefinition, tk2dSpriteDefinition.colliderVertices[m], flipX, flipY, rot) + tileOrigin;
						vertices.Add(item);
					}
					int[] colliderIndicesFwd = tk2dSpriteDefinition.colliderIndicesFwd;
					for (int n = 0; n < colliderIndicesFwd.Length; n++)
					{
						int index = ((!reverseWinding) ? n : (colliderIndicesFwd.Length - 1 - n));
						indices.Add(count + colliderIndicesFwd[index]);
					}
				}
			}
		}
		pos = vertices.ToArray();
		triangles = indices.ToArray();
	}

	private static Vector3[] RemoveDuplicateVertices(Vector3[] vertices, ref int[] triangles)
	{
		RDVData rDVData = new RDVData();
		rDVData.vertices = vertices;
		// Sorting an index permutation rather than the vertices keeps the original positions,
		// which the remap table needs.
		int[] order = new int[rDVData.vertices.Length];
		for (int i = 0; i < rDVData.vertices.Length; i++)
		{
			order[i] = i;
		}
		Array.Sort(order, rDVData.Compare);
		List<Vector3> unique = new List<Vector3>();
		int[] remap = new int[rDVData.vertices.Length];
		// In sorted order, equal vertices are adjacent. Each run maps to one entry in unique, and
		// triangles are rewritten through remap.
		Vector3 current = rDVData.vertices[order[0]];
		unique.Add(current);
		remap[order[0]] = unique.Count - 1;
		for (int j = 1; j < order.Length; j++)
		{
			Vector3 vertex = rDVData.vertices[order[j]];
			if (RDVCompare(vertex, current) != 0)
			{
				current = vertex;
				unique.Add(current);
				remap[order[j]] = unique.Count - 1;
			}
			remap[order[j]] = unique.Count - 1;
		}
		for (int k = 0; k < triangles.Length; k++)
		{
			triangles[k] = remap[triangles[k]];
		}
		return unique.ToArray();
	}

	private static int RDVCompare(Vector3 a, Vector3 b)
	{
		// The axes are compared in x, y, z order with a 0.01 tolerance. For example, (1.005,0,0)
		// against (1,0,0) gives dx 0.005 on x, then 0 on y and z, so the result is 0 and the two
		// vertices weld.
		float tolerance = 0.01f;
		float dx = a.x - b.x;
		if (Mathf.Abs(dx) > tolerance)
		{
			return (int)Mathf.Sign(dx);
		}
		float dy = a.y - b.y;
		if (Mathf.Abs(dy) > tolerance)
		{
			return (int)Mathf.Sign(dy);
		}
		float dz = a.z - b.z;
		if (Mathf.Abs(dz) > tolerance)
		{
			return (int)Mathf.Sign(dz);
		}
		return 0;
	}

	private static int SFIFCompare(int[] triangles, int a, int b)
	{
		for (int i = 0; i < 3; i++)
		{
			// Compares two triangles lexicographically by their first, second and third indices.
			int diff = triangles[a + i] - triangles[b + i];
			if (diff != 0)
			{
				return diff;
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
			// Each face's indices are sorted, so the same three vertices compare equal whatever
			// their winding.
			int[] face = new int[3]
			{
				triangles[i],
				triangles[i + 1],
				triangles[i + 2]
			};
			Array.Sort(face);
			sFIFData.sortedFaceIndices[i] = face[0];
			sFIFData.sortedFaceIndices[i + 1] = face[1];
			sFIFData.sortedFaceIndices[i + 2] = face[2];
		}
		int[] faceStarts = new int[triangles.Length / 3];
		for (int j = 0; j < triangles.Length; j += 3)
		{
			faceStarts[j / 3] = j;
		}
		// Sorting the face start offsets places faces with identical vertex sets next to each
		// other.
		Array.Sort(faceStarts, sFIFData.Compare);
		List<int> kept = new List<int>();
		for (int k = 0; k < faceStarts.Length; k++)
		{
			// When a face matches the next one, both are skipped, so coincident faces such as the
			// shared wall between adjacent boxes disappear. Unmatched faces keep their original
			// winding from triangles.
			if (k != faceStarts.Length - 1 && SFIFCompare(sFIFData.sortedFaceIndices, faceStarts[k], faceStarts[k + 1]) == 0)
			{
				k++;
				continue;
			}
			for (int l = 0; l < 3; l++)
			{
				kept.Add(triangles[faceStarts[k] + l]);
			}
		}
		return kept.ToArray();
	}

	/// <summary>
	/// Holds the vertex array so that Compare can serve as a Comparison&lt;int&gt; over vertex
	/// indices.
	/// </summary>
	private sealed class RDVData
	{
		public Vector3[] vertices;

		internal int Compare(int a, int b)
		{
			return RDVCompare(vertices[a], vertices[b]);
		}
	}

	/// <summary>
	/// Holds the per-face sorted indices so that Compare can order face start offsets.
	/// </summary>
	private sealed class SFIFData
	{
		public int[] sortedFaceIndices;

		internal int Compare(int a, int b)
		{
			return SFIFCompare(sortedFaceIndices, a, b);
		}
	}
}
