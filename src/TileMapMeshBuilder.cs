/*
 * Builds and refreshes a tile map's render meshes one chunk at a time. RebuildDirtyChunks walks
 * each layer's grid of chunks and skips chunks that are unchanged or empty unless a full build is
 * forced. It passes each remaining chunk, with the color chunk at the same cell, to
 * BuildMeshForLayer. That method turns each tile's raw id into sprite-definition vertices,
 * applying flip flags, row stagger and per-vertex color, and gathers triangle indices into one
 * list per build material. The lists become one submesh per material that has triangles, and the
 * renderer's materials array is filled in the same order.
 */
using System.Collections.Generic;

using UnityEngine;

using tk2dRuntime.TileMap;

public static class TileMapMeshBuilder 
{
   	public static void BuildMeshForLayer(tk2dTileMap tileMap, SpriteChunk chunk, ColorChunk colorChunk, 
		bool useColor, bool skipPrefabs, int baseX, int baseY)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Color> colors = new List<Color>();
		List<Vector2> uvs = new List<Vector2>();
		List<Vector2> uv2s = new List<Vector2>();
		
		int[] spriteIds = chunk.spriteIds;
		
		Vector3 tileSize = tileMap.data.tileSize;
		int numDefinitions = tileMap.SpriteCollectionInst.spriteDefinitions.Length;
		Object[] tilePrefabs = tileMap.data.tilePrefabs;
		tk2dSpriteDefinition firstValidDefinition = tileMap.SpriteCollectionInst.FirstValidDefinition;
		bool hasNormals = (firstValidDefinition != null) && (firstValidDefinition.normals != null && firstValidDefinition.normals.Length > 0);
		
		bool generateUv2 = tileMap.data.generateUv2;
		tk2dTileMapData.ColorMode tileMapColorMode = tileMap.data.colorMode;
		// The clear color is written to every vertex that gets no chunk color; it is white when
		// color is off or the map has no color channel.
		Color32 clearColor32 = (useColor && tileMap.ColorChannel != null) ? tileMap.ColorChannel.clearColor : Color.white;
		
		// A missing or empty color chunk turns color off even if the caller asked for it, so the
		// corner lookups below never index an empty array.
		if (colorChunk == null || colorChunk.colors.Length == 0)
		{
			useColor = false;
		}
		
		int x0, x1, dx, y0, y1, dy;
		// The bounds and steps depend on the sort method and may run downward, which is why the
		// loops test with != instead of <.
		TileFlags.GetLoopOrder(tileMap.data.sortMethod, tileMap.partitionSizeX, tileMap.partitionSizeY, out x0, out x1, out dx, out y0, out y1, out dy);
		
		
		float xOffsetMult = 0.0f;
		float yOffsetMult = 0.0f;
		tileMap.data.GetTileOffset(out xOffsetMult, out yOffsetMult);
		
		// There is one index list per build material, and a definition's materialId picks its
		// list.
		List<int>[] indices = new List<int>[tileMap.SpriteCollectionInst.BuildMaterials.Length];
		
		for (int i = 0; i < indices.Length; ++i)
		{
			indices[i] = new List<int>();
		}
		
		// Colors sit on tile corners, so each row has one more entry than there are tiles. With
		// partitionSizeX 32 the width is 33, and tile (2,1) reads entries 35, 36, 68 and 69.
		int colorMapWidth = tileMap.partitionSizeX + 1;
		int y = y0;
		while (y != y1)
		{
			// Parity uses the map row (baseY + y), not the chunk row, so staggering stays
			// consistent across chunk borders. Odd rows shift by xOffsetMult tiles.
			float offset = ((baseY + y) & 1) * xOffsetMult;
			for (int x = x0; x != x1; x += dx)
			{
				int spriteId = spriteIds[y * tileMap.partitionSizeX + x];
				int idx = TileFlags.GetTileFromRawTile(spriteId);
				bool flipH = TileFlags.IsRawTileFlagSet(spriteId, SpriteTransform.FlipX);
				bool flipV = TileFlags.IsRawTileFlagSet(spriteId, SpriteTransform.FlipY);
				bool rot90 = TileFlags.IsRawTileFlagSet(spriteId, SpriteTransform.Rot90);
				
				Vector3 basePosition = new Vector3(tileSize.x * (x + offset), tileSize.y * y, 0.0f);
				
				// Raw ids whose tile index falls outside the definitions produce no geometry.
				if (idx >= 0 && idx < numDefinitions)
				{
					if (skipPrefabs && tilePrefabs[idx])
					{
						continue;
					}
					
					tk2dSpriteDefinition def = tileMap.SpriteCollectionInst.spriteDefinitions[idx];
					// The definition's local indices are offset by this vertex count so they point
					// at this tile's vertices.
					int dataStart = vertices.Count;
					
					for (int j = 0; j < def.positions.Length; ++j)
					{
						Vector3 v = TileFlags.ApplySpriteVertexTileFlags(tileMap, def, def.positions[j], flipH, flipV, rot90);
						
						if (useColor && colorChunk != null)
						{
		  					Color32 cs = colorChunk.colors[y * colorMapWidth + x];
							Color32 css = colorChunk.colors[y * colorMapWidth + x + 1];
							Color32 csc = colorChunk.colors[(y + 1) * colorMapWidth + x];
							Color32 csss = colorChunk.colors[(y + 1) * colorMapWidth + (x + 1)];
							switch (tileMapColorMode)
							{
							case tk2dTileMapData.ColorMode.Interpolate:
							{ 
								// The vertex position becomes a 0..1 fraction across the tile. sx
								// blends the lower and upper corner pairs, then sy blends between
								// them, so sx 0.5 with sy 0 gives the average of cs and css.
								Vector3 position = v - def.untrimmedBoundsData[0] + tileSize * 0.5f;
								float sx = Mathf.Clamp01(position.x / tileSize.x);
								float sy = Mathf.Clamp01(position.y / tileSize.y);
								Color color = Color.Lerp(Color.Lerp(cs, css, sx), Color.Lerp(csc, csss, sx), sy);
								colors.Add(color);
								break;
							}
							case tk2dTileMapData.ColorMode.Solid:
								colors.Add(cs);
								break;
							default:
								break;
							}
						}
						else
						{
							colors.Add(clearColor32);
						}
						
						if (generateUv2)
						{
							// Zero is used when a definition has no normalized UVs, which keeps
							// uv2 the same length as the vertex list.
							uv2s.Add((def.normalizedUvs.Length != 0) ? def.normalizedUvs[j] : Vector2.zero);
						}
						
						vertices.Add(basePosition + v);
						uvs.Add(def.uvs[j]);
					}
					
					// Each flip mirrors the geometry once, so one flip reverses the winding and
					// two flips cancel out.
					bool invertedWinding = false;
					if (flipH)
					{
						invertedWinding = !invertedWinding;
					}
					if (flipV)
					{
						invertedWinding = !invertedWinding;
					}
					
					// With inverted winding the definition's index list is read backward, so the
					// flipped triangles keep their facing.
					List<int> currentIndices = indices[def.materialId];
					for (int i = 0; i < def.indices.Length; ++i)
						currentIndices.Add(dataStart + def.indices[ (!invertedWinding)?i:(def.indices.Length-1-i) ]);
				}
			}
			y += dy;
		}
		
		// Create rendering mesh
		if (chunk.mesh == null)
		{
			chunk.mesh = MeshFactory.newMesh();
		}
		
		Mesh mesh = chunk.mesh;
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		if (generateUv2)
		{
			mesh.uv2 = uv2s.ToArray();
		}
		mesh.colors = colors.ToArray();
		
		// Materials are taken in material-id order and only where indices exist, so submesh k
		// lines up with usedMaterials[k].
		List<Material> usedMaterials = new List<Material>();
		int materialIdx = 0;
		int used = 0;
		foreach (List<int> subIndices in indices)
		{
			if (subIndices.Count > 0)
			{
				usedMaterials.Add(tileMap.SpriteCollectionInst.DestroyMaterials[materialIdx]);
				++used;
			}
			++materialIdx;
		}

		// When no tile produced triangles, the submesh count and renderer materials are left as
		// they were.
		if (used > 0)
		{
			mesh.subMeshCount = used;
			chunk.gameObject.GetComponent<Renderer>().materials = usedMaterials.ToArray();
			
			int indicesIdx = 0;
			foreach (List<int> subIndices in indices)
			{
				if (subIndices.Count > 0)
				{
					mesh.SetTriangles(subIndices.ToArray(), indicesIdx);
					++indicesIdx;
				}
			}
		}
		
		mesh.RecalculateBounds();
		
		// Normals are recomputed only when the collection's sprites carry normals.
		if (hasNormals)
			mesh.RecalculateNormals();
		
		chunk.gameObject.GetComponent<MeshFilter>().sharedMesh = chunk.mesh;
	}

	public static void RebuildDirtyChunks(tk2dTileMap tileMap, bool editMode, bool forceBuild)
	{
		// Prefab tiles get mesh geometry only in edit mode.
		bool skipPrefabs = !editMode;
		bool dirtyOnly = !forceBuild;
		
		int numLayers = tileMap.data.NumLayers;
		for (int layerId = 0; layerId < numLayers; ++layerId)
		{
			Layer layer = tileMap.Layers[layerId];
			if (layer.IsEmpty)
				continue;
			
			LayerInfo layerInfo = tileMap.data.Layers[layerId];
			
			bool drawColorForLayer = !tileMap.ColorChannel.IsEmpty && tileMap.data.Layers[layerId].useColor;
			bool useSortingLayers = tileMap.data.useSortingLayers;
			
			for (int y = 0; y < layer.numRows; ++y)
			{
				// baseY is the chunk's first row in map coordinates and feeds the stagger parity.
				int baseY = y * layer.divY;
				for (int x = 0; x < layer.numColumns; ++x)
				{
					int baseX = x * layer.divX;

					SpriteChunk chunk = layer.GetChunkAtIndex(x, y);
					ColorChunk colorChunk = tileMap.ColorChannel.GetChunkAtCell(x, y);
					bool colorDirty = colorChunk != null && colorChunk.Dirty;

                    // Build only dirty chunks unless forced
                    if (dirtyOnly && !colorDirty && !chunk.Dirty)
                        continue;
					
					// The mesh is cleared before the emptiness check, so a chunk that became empty
					// ends with a blank mesh.
					if (chunk.mesh != null)
					{
						chunk.mesh.Clear();
					}

					if (chunk.IsEmpty)
						continue;
					
					// Edit mode always builds; at runtime, layers marked skipMeshGeneration keep
					// the cleared mesh.
					if (editMode || !editMode && !layerInfo.skipMeshGeneration)
					{
                        BuildMeshForLayer(tileMap, chunk, colorChunk, drawColorForLayer,
                            skipPrefabs, baseX, baseY);
                        if (chunk.gameObject != null && useSortingLayers)
                        {
                            var theRenderer = chunk.gameObject.GetComponent<Renderer>();
                            
                            if (theRenderer != null)
                            {
                                theRenderer.sortingLayerName = layerInfo.sortingLayerName;
                                theRenderer.sortingOrder = layerInfo.sortingOrder ;
                            }   
                        }
                    }
					
					if (chunk.mesh != null)
					{
						// The mesh is touched whenever it exists, even if it was only cleared and
						// not rebuilt.
						tileMap.TouchMesh(chunk.mesh);
					}
				}
			}
		}
    }
}
