/*
 * Static helpers that build and maintain the runtime pieces of a tk2dTileMap: per-layer data, a
 * game object for each layer and chunk, and prefab instances placed on tiles. InitDataStore
 * reconciles the map's Layer array with the layer list in its data, and CreateRenderData then
 * creates, removes and positions layer and chunk objects, visiting chunks in the order
 * GetLoopOrder gives. SpawnPrefabs walks the non-empty chunks and calls SpawnPrefabsForChunk,
 * which reuses or instantiates prefab instances and appends them to four shared static lists; the
 * lists are handed to the map at the end. HideTileMapPrefabs later filters that instance list and
 * moves the kept instances under a "Prefabs" root. A raw tile int holds a sprite index in its low
 * 24 bits, tests SpriteTransform flags by masking, and uses -1 for no tile; the last helpers read
 * and edit those flags and rotate or mirror vertex positions about the tile center.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public static class TileFlags
{
    /// <summary>
    /// These four lists are parallel: entry i in each describes one spawned instance (tile x, tile
    /// y, layer index, object). SpawnPrefabs replaces them with new lists, and SpawnPrefabsForChunk
    /// appends to them, so it relies on SpawnPrefabs having created them first.
    /// </summary>
    private static List<int> prefabX;
    private static List<int> prefabY;
    private static List<int> prefabLayer;
    private static List<GameObject> prefabInstances;

    /// <summary>
    /// Keeps the low 24 bits of a raw tile, which hold the sprite index; any bits above them are
    /// cleared.
    /// </summary>
    private const int TileIndexMask = 0x00ffffff;

    #region tk2dTileMap
	/// <summary>
	/// Setup and rebuild data structures if necessary
	/// </summary>
	public static bool InitDataStore(tk2dTileMap tileMap)
	{
        bool dataChanged = false;
        int numLayers = tileMap.data.NumLayers;
        if (tileMap.Layers == null)
        {
            tileMap.Layers = new tk2dRuntime.TileMap.Layer[numLayers];
            for (int layerIdx = 0; layerIdx < numLayers; layerIdx++)
            {
                tileMap.Layers[layerIdx] = new tk2dRuntime.TileMap.Layer(tileMap.data.Layers[layerIdx].hash, tileMap.width, tileMap.height, tileMap.partitionSizeX, tileMap.partitionSizeY);
            }
            dataChanged = true;
        }
        else
        {
            // Existing Layer objects are matched to the data's layers by hash, so a layer keeps
            // its tile contents when layers are reordered. Old layers whose hash no longer appears
            // are dropped, and new hashes get a fresh Layer sized to the map and its partitions.
            tk2dRuntime.TileMap.Layer[] newLayers = new tk2dRuntime.TileMap.Layer[numLayers];
            for (int layerIdx = 0; layerIdx < numLayers; layerIdx++)
            {
                tk2dRuntime.TileMap.LayerInfo layerInfo = tileMap.data.Layers[layerIdx];
                bool found = false;
                for (int oldLayerIdx = 0; oldLayerIdx < tileMap.Layers.Length; oldLayerIdx++)
                {
                    if (tileMap.Layers[oldLayerIdx].hash == layerInfo.hash)
                    {
                        newLayers[layerIdx] =
                            tileMap.Layers[oldLayerIdx];
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    newLayers[layerIdx] =
                       new tk2dRuntime.TileMap.Layer(layerInfo.hash, tileMap.width, tileMap.height, tileMap.partitionSizeX, tileMap.partitionSizeY);
                }
            }
            int numActiveLayers = 0;
            foreach (tk2dRuntime.TileMap.Layer layer in newLayers)
            {
                if (layer.IsEmpty == false)
                {
                    numActiveLayers++;
                }
            }
            int numPreviousActiveLayers = 0;
            foreach (tk2dRuntime.TileMap.Layer layer in tileMap.Layers)
            {
                if (layer.IsEmpty == false)
                {
                    numPreviousActiveLayers++;
                }
            }
            if (numActiveLayers != numPreviousActiveLayers)
            {
                dataChanged = true;
            }
            tileMap.Layers = newLayers;
        }

        // The color channel is only created when missing. An existing channel is kept as it is,
        // even if the map size has changed.
        if (tileMap.ColorChannel == null)
        {
            tileMap.ColorChannel = new tk2dRuntime.TileMap.ColorChannel(tileMap.width, tileMap.height, tileMap.partitionSizeX, tileMap.partitionSizeY);
        }

        return dataChanged;
	}
	/// <summary>
	/// Get the existing prefab instance at a tile. Returns null if not found
	/// </summary>
	static GameObject GetExistingTilePrefabInstance(tk2dTileMap tileMap, int tileX, int tileY, int tileLayer)
	{
        int n = tileMap.GetTilePrefabsListCount();
        for (int i = 0; i < n; i++)
        {
            int x, y, layer;
            UnityEngine.GameObject instance;
            tileMap.GetTilePrefabsListItem(i, out x, out y, out layer, out instance);
            if (x == tileX && y == tileY &&
                layer == tileLayer)
            {
                return instance;
            }
        }
        return null;
	}

	/// <summary>
	/// Spawns tile prefabs for a single SpriteChunk of the tilemap
	/// </summary>
	public static void SpawnPrefabsForChunk(tk2dTileMap tileMap, tk2dRuntime.TileMap.SpriteChunk chunk, int baseX, 
		int baseY, int layer, 
		int[] prefabCounts)
	{
        int[] chunkData = chunk.spriteIds;
        GameObject[] prefabs = tileMap.data.tilePrefabs;
        Vector3 tileSize = tileMap.data.tileSize;

        Transform parent = chunk.gameObject.transform;

        float xOffsetMult = 0.0f;
        float yOffsetMult = 0.0f;
        tileMap.data.GetTileOffset(out xOffsetMult, out yOffsetMult);

        for (int y = 0; y < tileMap.partitionSizeY; y++)
        {
            // Odd map rows (by absolute row, baseY + y) are shifted by xOffsetMult tiles. Example:
            // tileSize.x 1, xOffsetMult 0.5, row 3, column 2 gives a local x of 1 * (2 + 0.5) =
            // 2.5.
            float xOffset = (((baseY + y) & 1) != 0) ? xOffsetMult : 0.0f;
            for (int x = 0; x < tileMap.partitionSizeX; x++)
            {
                // chunkData is row-major with partitionSizeX entries per row. The raw value is
                // masked to a sprite index, and -1 (empty) fails the range test that follows.
                int tile = GetTileFromRawTile(chunkData[y * tileMap.partitionSizeX + x]);
                if (tile >= 0 &&
                    tile < prefabs.Length)
                {
                    UnityEngine.Object prefab = prefabs[tile];
                    if (prefab != null)
                    {
                        // The count rises before naming, so the first instance of a prefab is
                        // named with suffix 1, for example "Tree 1".
                        prefabCounts[tile]++;
                        
                        GameObject instance = GetExistingTilePrefabInstance(tileMap, baseX + x, 
                            baseY + y, 
                            layer);

						bool foundExisting = instance != null;

                        // When an instance already sits on this tile and layer, it is repositioned
                        // and reparented instead of being instantiated again, and it keeps its
                        // current name.
                        if (!foundExisting)
                        {
                            instance = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
                        }

                        if (instance != null)
                        {
                            GameObject prefabGameObject = prefab as GameObject;
                            
                            Vector3 pos = new Vector3(
                                tileSize.x * (x + xOffset),
                                tileSize.y * y,
                                0.0f);
                            bool enablePrefabOffset = false;
                            tk2dRuntime.TileMap.TileInfo tileInfo = tileMap.data.GetTileInfoForSprite(tile);
                            if (tileInfo != null)
                            {
                                enablePrefabOffset = tileInfo.enablePrefabOffset;
                            }
                            if (enablePrefabOffset == true && prefabGameObject != null)
                            {
                                // With the tile's enablePrefabOffset set, the prefab asset's own
                                // world position is added as an offset to the local tile position.
                                pos += prefabGameObject.transform.position;
                            }
                            if (foundExisting == false)
                            {
                                instance.name = prefab.name + " " + prefabCounts[tile].ToString();
                            }
                            MeshFactory.SetParent(instance.transform, parent);
                            instance.transform.localPosition = pos;

                            // Both reused and new instances are recorded, so this pass's lists
                            // hold every instance found on the chunks it visits.
                            prefabX.Add(baseX + x);
                            prefabY.Add(baseY + y);
                            prefabLayer.Add(layer);
                            prefabInstances.Add(instance);
                        }
                    }
                }
            }
        }
	}
    #endregion

	/// <summary>
	/// forceBuild processes every non-empty chunk; otherwise only chunks marked Dirty are visited.
	/// The list passed to SetTilePrefabsList holds only the instances collected in this call.
	/// </summary>
	public static void SpawnPrefabs(tk2dTileMap tileMap, bool forceBuild)
	{
        prefabX = new List<int>();
        prefabY = new List<int>();
        prefabLayer = new List<int>();
        prefabInstances = new List<GameObject>();
		
        // One counter for each prefab slot, indexed by tile id, for naming instances in
        // SpawnPrefabsForChunk.
        int[] prefabCounts = new int[tileMap.data.tilePrefabs.Length];

        for (int layerId = 0, numLayers = tileMap.Layers.Length; layerId < numLayers;
            layerId++)
        {
            tk2dRuntime.TileMap.Layer layer = tileMap.Layers[layerId];
            tk2dRuntime.TileMap.LayerInfo layerInfo = tileMap.data.Layers[layerId];
            
			// Layers flagged skipMeshGeneration get no prefabs, even when they contain tiles.
			if (layer.IsEmpty == false && layerInfo.skipMeshGeneration == false)
            {
                for (int cellY = 0; cellY < layer.numRows; cellY++)
                {
                    // A chunk's first tile is its cell index times the layer's partition size
                    // (divY and divX). Example: cellY 2 with divY 32 gives baseY 64.
                    int baseY = cellY * layer.divY;

                    for (int cellX = 0; cellX < layer.numColumns; cellX++)
                    {
                        int baseX = cellX * layer.divX;

                        tk2dRuntime.TileMap.SpriteChunk chunk
                            = layer.GetChunkAtIndex(cellX, cellY);

						if (chunk.IsEmpty == false)
						{
							 if (forceBuild || chunk.Dirty == true)
							{
								SpawnPrefabsForChunk(
									tileMap,
									chunk,
									baseX,
									baseY,
									layerId,
									prefabCounts);								
							}
                        }
                    }
                }
            }
        }

        tileMap.SetTilePrefabsList(prefabX, prefabY, prefabLayer, prefabInstances);
	
	}
	/// <summary>
	/// Returns at once without render data or layers. Otherwise it keeps each recorded, non-null
	/// instance that is still a child of some chunk object, or whose tile is in bounds and still
	/// maps to a non-null prefab. Kept instances are reparented under prefabsRoot, and the map's
	/// list is replaced by the kept entries only.
	/// </summary>
	public static void HideTileMapPrefabs(tk2dTileMap tileMap)
    {
		if (tileMap.renderData == null || tileMap.Layers == null)
		{
			return;
		}

        if (tileMap.prefabsRoot == null)
        {
            // The root is created once, as a child of renderData with an identity local transform,
            // so moved instances keep their world placement relative to the render data.
            GameObject go = tileMap.prefabsRoot = MeshFactory.newGameObject("Prefabs");

			go.transform.parent = tileMap.renderData.transform;
            go.transform.localPosition = UnityEngine.Vector3.zero;
            go.transform.localRotation = UnityEngine.Quaternion.identity;
            go.transform.localScale = UnityEngine.Vector3.one;
        }

		int instListCount = tileMap.GetTilePrefabsListCount();
		bool[] instExists = new bool[instListCount];
        for (int i = 0; i < tileMap.Layers.Length; i++)
        {
            tk2dRuntime.TileMap.Layer layer = tileMap.Layers[i];

            for (int j = 0; j < layer.spriteChannel.chunks.Length; j++)
            {
                tk2dRuntime.TileMap.SpriteChunk chunk = layer.spriteChannel.chunks[j];
                if (chunk.gameObject != null)
                {
                    Transform transform = chunk.gameObject.transform;
                    for (int k = 0; k < transform.childCount; k++)
                    {
                        UnityEngine.GameObject go = transform.GetChild(k).gameObject;
                        // Children are matched to list entries by object reference. The cost is
                        // chunk children times list length.
                        for (int q = 0; q < instListCount; q++)
                        {
                            int x, y, layerIdx;
                            UnityEngine.GameObject instance;
                            tileMap.GetTilePrefabsListItem(q, out x, out y, out layerIdx, out instance);
                            if (instance == go)
                            {
                                instExists[q] = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

			UnityEngine.Object[] prefabs = tileMap.data.tilePrefabs;
			List<int> tilePrefabsX = new List<int>();
			List<int> tilePrefabsY = new List<int>();
			List<int> tilePrefabsLayer = new List<int>();
			List<GameObject> tilePrefabsInst = new List<GameObject>();

			for (int i = 0; i < instListCount; i++)
			{
				int x, y, layerIdx;
				GameObject instance;
				tileMap.GetTilePrefabsListItem(i, out x, out y, out layerIdx, out instance);
				if (instance != null)
				{
					if (instExists[i] == false)
					{
						// Coordinates outside the map give -1, so such an entry is kept only if it
						// was found under a chunk.
						int tileId = (x >= 0 && x < tileMap.width && y >= 0 && y < tileMap.height) ? tileMap.GetTile(x, y, layerIdx) : -1;
						if (tileId >= 0 && tileId < prefabs.Length)
						{
							if (prefabs[tileId] != null)
							{
								instExists[i] = true;
							}
						}
					}

					if (instExists[i] == true)
					{						
						tilePrefabsX.Add(x);
						tilePrefabsY.Add(y);
						tilePrefabsLayer.Add(layerIdx);
						tilePrefabsInst.Add(instance);
						MeshFactory.SetParent(instance.transform, tileMap.prefabsRoot.transform);
					}
				}
			}

		tileMap.SetTilePrefabsList(tilePrefabsX, tilePrefabsY, tilePrefabsLayer, tilePrefabsInst);
    }
    static UnityEngine.Vector3 GetTilePosition(tk2dTileMap tileMap, int x, int y)
    {
        return new UnityEngine.Vector3(tileMap.data.tileSize.x * x, tileMap.data.tileSize.y * y, 0.0f);
    }
	/// <summary>
	/// Positions renderData at the tile map and walks the layers in order. For each layer it
	/// creates or destroys the layer object, sets its name, z, Unity layer and active state, then
	/// visits chunks in sort order to create, clear or place their objects. layersActive is read
	/// only outside edit mode.
	/// </summary>
	public static void CreateRenderData(
        tk2dTileMap tileMap,
		bool editMode,
		System.Collections.Generic.Dictionary<tk2dRuntime.TileMap.Layer, bool> layersActive)
    {
        if (tileMap.renderData == null)
        {
            tileMap.renderData =
            MeshFactory.newGameObject(tileMap.name + " Render Data");
        }

        tileMap.renderData.transform.position = tileMap.transform.position;

        // Layer 0's own z is ignored, and each later layer subtracts its z from a running total.
        // Example z values 5, 1, 2 give layer offsets 0, -1, -3. With layersFixedZ the offsets are
        // simply -5, -1, -2.
        float accumulatedLayerZ = 0.0f;
        int layerId = 0;
        foreach (tk2dRuntime.TileMap.Layer layer in tileMap.Layers)
        {
            float layerInfoZ =
                tileMap.data.Layers[layerId].z;

            if (layerId != 0)
            {
                accumulatedLayerZ -= layerInfoZ;
            }

            if (layer.IsEmpty == true && layer.gameObject != null)
            {
                MeshFactory.DestroyImmediate(layer.gameObject);
                layer.gameObject = null;
            }
            else if (layer.IsEmpty == false && layer.gameObject == null)
            {
                layer.gameObject = MeshFactory.newGameObject("");
                layer.gameObject.transform.parent = tileMap.renderData.transform;
            }

            int unityLayer =
                tileMap.data.Layers[layerId].unityLayer;

            if (layer.gameObject != null)
            {
                // Outside edit mode, a layer's active state follows layersActive when the layer
                // has an entry there; layers without an entry are left unchanged.
                if (editMode == false &&
                    layersActive.ContainsKey(layer) == true &&
                    layer.gameObject.activeSelf != layersActive[layer])
                {
                    layer.gameObject.SetActive(layersActive[layer]);
                }
                
                layer.gameObject.name = tileMap.data.Layers[layerId].name;
                layer.gameObject.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f,
                    tileMap.data.layersFixedZ ? 
                    -layerInfoZ : accumulatedLayerZ);
                layer.gameObject.transform.localRotation = UnityEngine.Quaternion.identity;
                layer.gameObject.transform.localScale = UnityEngine.Vector3.one;
                layer.gameObject.layer = unityLayer;
            }

            // Loop bounds come from the sort corner. The loops compare with != because the end
            // value is exclusive and may be -1 when walking downward.
            int x0, x1, dx, y0, y1, dy;
            GetLoopOrder(tileMap.data.sortMethod, layer.numColumns, layer.numRows,
                out x0, out x1, out dx, out y0, out y1, out dy);

            float z = 0.0f;
            for (int y = y0; y != y1; y += dy)
            {
                for (int x = x0; x != x1; x += dx)
                {
                    tk2dRuntime.TileMap.SpriteChunk chunk
                        = layer.GetChunkAtIndex(x, y);
                    bool isEmpty = layer.IsEmpty == true || chunk.IsEmpty == true;

                    // In edit mode every chunk is treated as non-empty, so each one gets a game
                    // object and mesh, and none of its game data is destroyed here.
                    if (editMode == true)
                    {
                        isEmpty = false;
                    }

                    // Destroy empty gameobjects (can save memory with large amounts of layers)
                    if (isEmpty == true && chunk.HasGameData == true)
                    {
                        chunk.DestroyGameData(tileMap);
                    }

                    else if (isEmpty == false && chunk.gameObject == null)
                    {
                        // Chunk names list the row index first, then the column index.
                        string chunkName = "Chunk " + y + " " + x;

                        UnityEngine.GameObject go =
                        chunk.gameObject = 
                            MeshFactory.newGameObject(chunkName);

                        go.transform.parent = layer.gameObject.transform;
                        
                        UnityEngine.MeshFilter meshFilter = MeshFactory.AddComponent<UnityEngine.MeshFilter>(go);
                        MeshFactory.AddComponent<UnityEngine.MeshRenderer>(go);

                        chunk.mesh = MeshFactory.newMesh();
                        meshFilter.mesh = chunk.mesh;
                    }

                    if (chunk.gameObject != null)
                    {
                        // A chunk's origin is its first tile's position: chunk index times
                        // partition size times tile size.
                        UnityEngine.Vector3 tilePosition = GetTilePosition(tileMap, x * tileMap.partitionSizeX,
                            y * tileMap.partitionSizeY);

                        tilePosition.z += z;

                        chunk.gameObject.transform.localPosition = tilePosition;
                        chunk.gameObject.transform.localRotation = UnityEngine.Quaternion.identity;
                        chunk.gameObject.transform.localScale = UnityEngine.Vector3.one;
                        chunk.gameObject.layer = unityLayer;

                        if (editMode == true)
                        {
                            // In edit mode, collider data is removed from each chunk object that
                            // exists.
                            chunk.DestroyColliderData(tileMap);
                        }
                    }

                    // Applied after every chunk, empty or not, so each chunk in a layer gets a
                    // distinct z. Chunks visited later in the sort order sit slightly lower in z,
                    // and the offset restarts at 0 for each layer.
                    z -= 0.000001f; // z offset to ensure that sorting is consistent
                }
            }

            layerId++;
        }
    }
    /// <summary>
    /// Gives start, exclusive end and step for both axes so that chunks are visited from the chosen
    /// corner. Example BottomRight with w 4: x runs 3, 2, 1, 0 and stops at -1. With w 0 the start
    /// equals the end and nothing is visited. Unknown values log an error and then use the
    /// BottomLeft order.
    /// </summary>
    public static void GetLoopOrder(tk2dTileMapData.SortCorner sortMethod, int w, int h,
        out int x0, out int x1,
        out int dx, out int y0,
        out int y1, out int dy)
    {
        switch (sortMethod)
        {
            default:
                UnityEngine.Debug.LogError("Unhandled sort method");
                goto case tk2dTileMapData.SortCorner.BottomLeft;
            case tk2dTileMapData.SortCorner.BottomLeft:
                {
                    x0 = 0;
                    x1 = w;
                    dx = 1;
                    y0 = 0;
                    y1 = h;
                    dy = 1;
                    break;
                }
            case tk2dTileMapData.SortCorner.BottomRight:
                {
                    x0 = w - 1;
                    x1 = -1;
                    dx = -1;
                    y0 = 0;
                    y1 = h;
                    dy = 1;
                    break;
                }
            case tk2dTileMapData.SortCorner.TopLeft:
                {
                    x0 = 0;
                    x1 = w;
                    dx = 1;
                    y0 = h - 1;
                    y1 = -1;
                    dy = -1;
                    break;
                }
            case tk2dTileMapData.SortCorner.TopRight:
                {
                    x0 = w - 1;
                    x1 = -1;
                    dx = -1;
                    y0 = h - 1;
                    y1 = -1;
                    dy = -1;
                    break;
                }
        }
    }

    /// <summary>
    /// -1 (no tile) is passed through unchanged. Any other value is masked to its sprite index, for
    /// example 0x01000007 gives 7.
    /// </summary>
    public static int GetTileFromRawTile(int rawTile)
    {
        if (rawTile == -1)
        {
            return -1;
        }

        return rawTile & TileIndexMask;
    }
    /// <summary>
    /// An empty tile (-1) reports every flag as clear, even though all of its bits are set.
    /// </summary>
    public static bool IsRawTileFlagSet(int rawTile, SpriteTransform flag)
    {
        if (rawTile == -1)
        {
            return false;
        }

        return (rawTile & (int)flag) != 0;
    }
    /// <summary>
    /// Empty tiles (-1) are left untouched, so flags cannot be set on them. Otherwise the flag's
    /// bits are ORed in or masked out.
    /// </summary>
    public static void SetRawTileFlag(ref int rawTile, SpriteTransform flag, bool setValue)
    {
        if (rawTile == -1)
        {
            return;
        }
        rawTile = setValue ? rawTile | (int)flag : rawTile & ~(int)flag;
    }
    public static void InvertRawTileFlag(ref int rawTile, SpriteTransform flag)
    {
        if (rawTile == -1)
        {
            return;
        }
        // Toggle: the bits are set when none of the flag's bits are set, and cleared otherwise, so
        // a flag value with several bits that are only partly set ends up fully cleared.
        bool setValue = (rawTile & (int)flag) == 0;
        rawTile = setValue ? rawTile | (int)flag : rawTile & ~(int)flag;
    }

    /// <summary>
    /// Transforms a vertex about the tile center (tileOrigin plus half tileSize). The quarter turn,
    /// which maps (dx, dy) to (dy, -dx), is applied first, then the horizontal and vertical
    /// mirrors. Example: tileSize 1 and origin 0 give center (0.5, 0.5); pos (1, 0.5) with rot90
    /// becomes (0.5, 0). The z value is returned unchanged.
    /// </summary>
    public static Vector3 ApplySpriteVertexTileFlags(tk2dTileMap tileMap, tk2dSpriteDefinition spriteDef,
			Vector3 pos, bool flipH, bool flipV, bool rot90)
    {
        float cx = tileMap.data.tileOrigin.x + 0.5f * tileMap.data.tileSize.x;
        float cy = tileMap.data.tileOrigin.y + 0.5f * tileMap.data.tileSize.y;

        float dx = pos.x - cx;
        float dy = pos.y - cy;

        if (rot90 == true)
        {
            float tmp = dx;
            dx = dy;
            dy = -tmp;
        }

        if (flipH == true)
        {
            dx *= -1.0f;
        }

        if (flipV == true)
        {
            dy *= -1.0f;
        }

        pos.x = cx + dx;
        pos.y = cy + dy;

        return pos;
    }
    /// <summary>
    /// Same transform as the Vector3 overload, in the same order: rotate, then flip horizontally,
    /// then flip vertically, about the tile center.
    /// </summary>
    public static Vector2 ApplySpriteVertexTileFlags(tk2dTileMap tileMap, tk2dSpriteDefinition spriteDef, Vector2 pos, bool flipH, bool flipV, bool rot90)
    {
        float cx =  tileMap.data.tileOrigin.x + 0.5f * tileMap.data.tileSize.x;
        float cy =  tileMap.data.tileOrigin.y + 0.5f * tileMap.data.tileSize.y;

        float dx = pos.x - cx;
        float dy = pos.y - cy;

        if (rot90 == true)
        {
            float tmp = dx;
            dx = dy;
            dy = -tmp;
        }

        if (flipH == true)
        {
            dx *= -1.0f;
        }

        if (flipV == true)
        {
            dy *= -1.0f;
        }

        pos.x = cx + dx;
        pos.y = cy + dy;

        return pos;
    }
}
