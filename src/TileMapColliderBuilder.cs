/*
 * Builds Unity 2D physics colliders for the chunks of a tk2d tile map from the collider shapes
 * stored on each tile's sprite definition. BuildForTileMap picks chunks and sends each to one of
 * two builders. The polygon builder turns every tile shape into a closed path on PolygonCollider2D
 * components. The edge builder collects all tile outlines as index pairs, welds near-equal
 * vertices, drops edges that appear twice (the seam between touching tiles) and chains what is
 * left into polylines on reused EdgeCollider2D components. Each builder first destroys the
 * collider types the other one makes, so switching modes leaves only one kind on a chunk.
 */
using System.Collections.Generic;
using UnityEngine;
public static class TileMapColliderBuilder {
    /// <summary>
    /// Walks every layer and every chunk of the map. When forceBuild is false, only chunks flagged
    /// Dirty are rebuilt; when true, every chunk is rebuilt.
    /// </summary>
    public static void BuildForTileMap(tk2dTileMap tileMap, bool forceBuild) {
        bool incremental = !forceBuild;
        for (int numLayers = tileMap.Layers.Length, layerIdx = 0; layerIdx < numLayers; layerIdx++) {
            tk2dRuntime.TileMap.Layer layer = tileMap.Layers[layerIdx];
            // Layers that are empty or have collider generation turned off in the map data are
            // skipped, and their existing colliders are left as they are.
            if (!layer.IsEmpty && tileMap.data.Layers[layerIdx].generateCollider) {
                for (int cellY = 0; cellY < layer.numRows; cellY++) {
                    // Chunk grid coordinates times the chunk size give the tile coordinates of the
                    // chunk's first cell. For example, chunk (2, 3) with divX = divY = 32 starts
                    // at tile (64, 96). The builders use baseY to decide row parity for the offset
                    // rows.
                    int baseY = cellY * layer.divY;
                    for (int cellX = 0; cellX < layer.numColumns; cellX++) {
                        int baseX = cellX * layer.divX;
                        tk2dRuntime.TileMap.SpriteChunk chunk = layer.GetChunkAtIndex(cellX, cellY);
                        if (!incremental || chunk.Dirty) {
                            // Empty chunks are not touched, so any colliders they held before stay
                            // in place.
                            if (!chunk.IsEmpty) {
                                if (tileMap.data.usePolygonColliders) {
                                    BuildPolygonCollidersForChunk(tileMap, chunk, baseX, baseY);
                                } else {
                                    BuildEdgeCollidersForChunk(tileMap, chunk, baseX, baseY);
                                }
                                // The layer's 2D physics material goes only onto the colliders
                                // listed in chunk.edgeColliders. In polygon mode that list has
                                // just been cleared, so the PolygonCollider2D components do not
                                // get this material here.
                                PhysicsMaterial2D material = tileMap.data.Layers[layerIdx].physicsMaterial2D;
                                foreach (EdgeCollider2D edgeCollider in chunk.edgeColliders) {
                                    if (edgeCollider != null) {
                                        edgeCollider.sharedMaterial = material;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Replaces every edge and polygon collider on the chunk with new PolygonCollider2D components.
    /// It gathers one closed path for each tile that has a Box or Mesh collider, using chunk-local
    /// coordinates.
    /// </summary>
    public static void BuildPolygonCollidersForChunk(tk2dTileMap tileMap, tk2dRuntime.TileMap.SpriteChunk chunk, int baseX, int baseY) {
        foreach (EdgeCollider2D edgeCollider in chunk.gameObject.GetComponents<EdgeCollider2D>()) {
            MeshFactory.DestroyImmediate(edgeCollider);
        }
        chunk.edgeColliders.Clear();
        foreach (PolygonCollider2D polygonCollider in chunk.gameObject.GetComponents<PolygonCollider2D>()) {
            MeshFactory.DestroyImmediate(polygonCollider);
        }
        // Scratch corners reused for every Box tile. They are set in counter-clockwise order:
        // lower-left, lower-right, upper-right, upper-left.
        Vector2[] boxPos = new Vector2[4];
        List<List<Vector2>> paths = new List<List<Vector2>>();
        int spriteCount = tileMap.SpriteCollectionInst.spriteDefinitions.Length;
        Vector2 tileSize = new Vector3(tileMap.data.tileSize.x, tileMap.data.tileSize.y);
        GameObject[] tilePrefabs = tileMap.data.tilePrefabs;
        float xOffsetMult = 0f;
        float yOffsetMult = 0f;
        tileMap.data.GetTileOffset(out xOffsetMult, out yOffsetMult);
        List<Vector2> verts = new List<Vector2>();
        int[] chunkData = chunk.spriteIds;
        for (int y = 0; y < tileMap.partitionSizeY; y++) {
            // Addition binds tighter than &, so this tests the parity of the absolute row baseY +
            // y. Odd rows are shifted by xOffsetMult tiles. For example, baseY = 32 and y = 1
            // gives row 33, which is odd, so the row is shifted; even rows get 0.
            float rowOffset = (baseY + y & 1) * xOffsetMult;
            for (int x = 0; x < tileMap.partitionSizeX; x++) {
                int spriteId = chunkData[y * tileMap.partitionSizeX + x];
                int tile = TileFlags.GetTileFromRawTile(spriteId);
                // Position is relative to the chunk, using only x, y and the row shift, not the
                // chunk's base coordinates.
                Vector2 currentPos = new Vector2(tileSize.x * (x + rowOffset), tileSize.y * y);
                // Negative or out-of-range tile ids make no geometry. So do tiles whose prefab
                // slot holds an object, since the prefab replaces the sprite.
                if (tile >= 0 && tile < spriteCount && !tilePrefabs[tile]) {
                    bool flipH = TileFlags.IsRawTileFlagSet(spriteId, SpriteTransform.FlipX);
                    bool flipV = TileFlags.IsRawTileFlagSet(spriteId, SpriteTransform.FlipY);
                    bool rot90 = TileFlags.IsRawTileFlagSet(spriteId, SpriteTransform.Rot90);
                    // A single mirror flip reverses the winding of the transformed outline, and a
                    // second flip restores it. So reversal is needed only when exactly one of
                    // flipH and flipV is set. Rot90 keeps the winding and does not toggle this.
                    bool reverseIndices = false;
                    if (flipH) {
                        reverseIndices = !reverseIndices;
                    }
                    if (flipV) {
                        reverseIndices = !reverseIndices;
                    }
                    tk2dSpriteDefinition spriteData = tileMap.SpriteCollectionInst.spriteDefinitions[tile];
                    if (spriteData.colliderType == tk2dSpriteDefinition.ColliderType.Box) {
                        // For Box colliders the definition stores the center in the first slot and
                        // the half-extents in the second, so the corners are center minus and plus
                        // extents.
                        Vector3 center = spriteData.colliderVertices[0];
                        Vector3 extents = spriteData.colliderVertices[1];
                        Vector3 lower = center - extents;
                        Vector3 upper = center + extents;
                        boxPos[0] = new Vector2(lower.x, lower.y);
                        boxPos[1] = new Vector2(upper.x, lower.y);
                        boxPos[2] = new Vector2(upper.x, upper.y);
                        boxPos[3] = new Vector2(lower.x, upper.y);
                        List<Vector2> path = new List<Vector2>();
                        // With reversal the corners are visited 3, 2, 1, 0; otherwise 0, 1, 2, 3.
                        // This keeps each path's winding the same after a mirror flip.
                        int start = reverseIndices ? 3 : 0;
                        int end = reverseIndices ? -1 : 4;
                        int step = reverseIndices ? -1 : 1;
                        int i = start;
                        while (i != end) {
                            path.Add(TileFlags.ApplySpriteVertexTileFlags(tileMap, spriteData, boxPos[i], flipH, flipV, rot90) + currentPos);
                            i += step;
                        }
                        paths.Add(path);
                    } else if (spriteData.colliderType == tk2dSpriteDefinition.ColliderType.Mesh) {
                        // All polygon shapes of a Mesh sprite are appended one after another into
                        // one path list, which becomes a single path.
                        List<Vector2> pathVerts = new List<Vector2>();
                        foreach (tk2dCollider2DData colliderData in spriteData.polygonCollider2D) {
                            verts.Clear();
                            foreach (Vector2 point in colliderData.points) {
                                verts.Add(TileFlags.ApplySpriteVertexTileFlags(tileMap, spriteData, point, flipH, flipV, rot90) + currentPos);
                            }
                            int pointCount = colliderData.points.Length;
                            if (reverseIndices) {
                                for (int i = verts.Count - 1; i >= 0; i--) {
                                    pathVerts.Add(verts[i]);
                                }
                            } else {
                                for (int i = 0; i < pointCount; i++) {
                                    pathVerts.Add(verts[i]);
                                }
                            }
                        }
                        paths.Add(pathVerts);
                    }
                }
            }
        }
        // Paths are spread over several PolygonCollider2D components with at most 64 paths each.
        // For example, 150 paths give three colliders holding 64, 64 and 22 paths. No paths means
        // no collider is added.
        int maxPathsPerCollider = 64;
        int pathIndex = 0;
        for (int remaining = paths.Count; remaining > 0; remaining -= maxPathsPerCollider) {
            int count = Mathf.Min(maxPathsPerCollider, remaining);
            PolygonCollider2D collider = chunk.gameObject.AddComponent<PolygonCollider2D>();
            collider.pathCount = count;
            for (int i = 0; i < count; i++) {
                collider.SetPath(i, paths[pathIndex + i].ToArray());
            }
            pathIndex += count;
        }
    }
    /// <summary>
    /// Builds edge colliders for one chunk. It gathers outline edges, and when there are more than
    /// two edges it welds vertices and drops shared seams. It then chains the edges into polylines
    /// and fits the chunk's EdgeCollider2D list to exactly one component per polyline.
    /// </summary>
    public static void BuildEdgeCollidersForChunk(tk2dTileMap tileMap, tk2dRuntime.TileMap.SpriteChunk chunk, int baseX, int baseY) {
        Vector2[] vertices = new Vector2[0];
        int[] indices = new int[0];
        List<Vector2[]> edgeLists = new List<Vector2[]>();
        PopulateEdgeColliderData(tileMap, chunk, baseX, baseY, ref vertices, ref indices);
        // Four indices are two edges. Welding needs at least one vertex, because it reads the
        // first sorted entry, and a seam can only cancel when edges from more than one tile are
        // present.
        if (indices.Length > 4) {
            vertices = WeldVertices(vertices, ref indices);
            indices = RemoveDuplicateEdges(indices);
        }
        edgeLists = MergeEdges(vertices, indices);
        // The mesh collider and all polygon colliders are removed so that only edge colliders
        // remain on the chunk.
        if (chunk.meshCollider != null) {
            MeshFactory.DestroyImmediate(chunk.meshCollider);
            chunk.meshCollider = null;
        }
        foreach (PolygonCollider2D polygonCollider in chunk.gameObject.GetComponents<PolygonCollider2D>()) {
            MeshFactory.DestroyImmediate(polygonCollider);
        }
        if (edgeLists.Count == 0) {
            for (int i = 0; i < chunk.edgeColliders.Count; i++) {
                if (chunk.edgeColliders[i] != null) {
                    MeshFactory.DestroyImmediate(chunk.edgeColliders[i]);
                }
            }
            chunk.edgeColliders.Clear();
        } else {
            // Existing components are reused in order. Extras past numEdges are destroyed and
            // trimmed, entries that became null are replaced, and the list is topped up, so in the
            // end entry i holds polyline i.
            int numEdges = edgeLists.Count;
            for (int i = numEdges; i < chunk.edgeColliders.Count; i++) {
                if (chunk.edgeColliders[i] != null) {
                    MeshFactory.DestroyImmediate(chunk.edgeColliders[i]);
                }
            }
            int numToRemove = chunk.edgeColliders.Count - numEdges;
            if (numToRemove > 0) {
                chunk.edgeColliders.RemoveRange(chunk.edgeColliders.Count - numToRemove, numToRemove);
            }
            for (int i = 0; i < chunk.edgeColliders.Count; i++) {
                if (chunk.edgeColliders[i] == null) {
                    chunk.edgeColliders[i] = MeshFactory.AddComponent<EdgeCollider2D>(chunk.gameObject);
                }
            }
            while (chunk.edgeColliders.Count < numEdges) {
                chunk.edgeColliders.Add(MeshFactory.AddComponent<EdgeCollider2D>(chunk.gameObject));
            }
            for (int i = 0; i < numEdges; i++) {
                chunk.edgeColliders[i].points = edgeLists[i];
            }
        }
    }
    /// <summary>
    /// Appends the chunk's collider outlines as a flat vertex list plus index pairs. Each pair is
    /// one directed edge. Box and polygon outlines are closed loops; edge shapes stay open.
    /// </summary>
    private static void PopulateEdgeColliderData(tk2dTileMap tileMap, tk2dRuntime.TileMap.SpriteChunk chunk, int baseX, int baseY, ref Vector2[] vertices, ref int[] indices) {
        List<Vector2> verts = new List<Vector2>();
        List<int> idx = new List<int>();
        Vector2[] boxPos = new Vector2[4];
        // Index pairs for the four box corners. Forward runs 0→1→2→3→0; reversed runs 0→3→2→1→0,
        // which is the same loop traversed the other way.
        int[] boxIndicesForward = new int[] {0, 1, 1, 2, 2, 3, 3, 0};
        int[] boxIndicesReversed = new int[] {0, 3, 3, 2, 2, 1, 1, 0};
        int spriteCount = tileMap.SpriteCollectionInst.spriteDefinitions.Length;
        Vector2 tileSize = new Vector3(tileMap.data.tileSize.x, tileMap.data.tileSize.y);
        GameObject[] tilePrefabs = tileMap.data.tilePrefabs;
        float xOffsetMult = 0f;
        float yOffsetMult = 0f;
        tileMap.data.GetTileOffset(out xOffsetMult, out yOffsetMult);
        int[] chunkData = chunk.spriteIds;
        for (int y = 0; y < tileMap.partitionSizeY; y++) {
            float rowOffset = (baseY + y & 1) * xOffsetMult;
            for (int x = 0; x < tileMap.partitionSizeX; x++) {
                int spriteId = chunkData[y * tileMap.partitionSizeX + x];
                int tile = TileFlags.GetTileFromRawTile(spriteId);
                Vector2 currentPos = new Vector2(tileSize.x * (x + rowOffset), tileSize.y * y);
                if (tile >= 0 && tile < spriteCount && !tilePrefabs[tile]) {
                    bool flipH = TileFlags.IsRawTileFlagSet(spriteId, SpriteTransform.FlipX);
                    bool flipV = TileFlags.IsRawTileFlagSet(spriteId, SpriteTransform.FlipY);
                    bool rot90 = TileFlags.IsRawTileFlagSet(spriteId, SpriteTransform.Rot90);
                    bool reverseIndices = false;
                    if (flipH) {
                        reverseIndices = !reverseIndices;
                    }
                    if (flipV) {
                        reverseIndices = !reverseIndices;
                    }
                    tk2dSpriteDefinition spriteData = tileMap.SpriteCollectionInst.spriteDefinitions[tile];
                    // Indices are offset by the vertex count before the shape's points are added,
                    // so each shape refers to its own vertices in the shared list.
                    int baseIndex = verts.Count;
                    if (spriteData.colliderType == tk2dSpriteDefinition.ColliderType.Box) {
                        Vector3 center = spriteData.colliderVertices[0];
                        Vector3 extents = spriteData.colliderVertices[1];
                        Vector3 lower = center - extents;
                        Vector3 upper = center + extents;
                        boxPos[0] = new Vector2(lower.x, lower.y);
                        boxPos[1] = new Vector2(upper.x, lower.y);
                        boxPos[2] = new Vector2(upper.x, upper.y);
                        boxPos[3] = new Vector2(lower.x, upper.y);
                        for (int i = 0; i < 4; i++) {
                            verts.Add(TileFlags.ApplySpriteVertexTileFlags(tileMap, spriteData, boxPos[i], flipH, flipV, rot90) + currentPos);
                        }
                        int[] boxIndices = reverseIndices ? boxIndicesReversed : boxIndicesForward;
                        for (int i = 0; i < 8; i++) {
                            idx.Add(baseIndex + boxIndices[i]);
                        }
                    } else if (spriteData.colliderType == tk2dSpriteDefinition.ColliderType.Mesh) {
                        // Edge shapes are open polylines, so n points give n - 1 edges. Reversed,
                        // they are walked from the last point back to the first.
                        foreach (tk2dCollider2DData edgeData in spriteData.edgeCollider2D) {
                            baseIndex = verts.Count;
                            foreach (Vector2 point in edgeData.points) {
                                verts.Add(TileFlags.ApplySpriteVertexTileFlags(tileMap, spriteData, point, flipH, flipV, rot90) + currentPos);
                            }
                            int pointCount = edgeData.points.Length;
                            if (reverseIndices) {
                                for (int i = pointCount - 1; i > 0; i--) {
                                    idx.Add(baseIndex + i);
                                    idx.Add(baseIndex + i - 1);
                                }
                            } else {
                                for (int i = 0; i < pointCount - 1; i++) {
                                    idx.Add(baseIndex + i);
                                    idx.Add(baseIndex + i + 1);
                                }
                            }
                        }
                        // Polygon shapes are closed, so n points give n edges, and the modulo
                        // wraps the last point back to the first. For n = 3, forward gives (0,1),
                        // (1,2), (2,0) and reversed gives (0,2), (2,1), (1,0).
                        foreach (tk2dCollider2DData polygonData in spriteData.polygonCollider2D) {
                            baseIndex = verts.Count;
                            foreach (Vector2 point in polygonData.points) {
                                verts.Add(TileFlags.ApplySpriteVertexTileFlags(tileMap, spriteData, point, flipH, flipV, rot90) + currentPos);
                            }
                            int pointCount = polygonData.points.Length;
                            if (reverseIndices) {
                                for (int i = pointCount; i > 0; i--) {
                                    idx.Add(baseIndex + i % pointCount);
                                    idx.Add(baseIndex + i - 1);
                                }
                            } else {
                                for (int i = 0; i < pointCount; i++) {
                                    idx.Add(baseIndex + i);
                                    idx.Add(baseIndex + (i + 1) % pointCount);
                                }
                            }
                        }
                    }
                }
            }
        }
        // Results go back through the ref parameters, replacing whatever arrays the caller passed
        // in.
        vertices = verts.ToArray();
        indices = idx.ToArray();
    }
    /// <summary>
    /// Lets Array.Sort order vertex indices by the position they point to, so the original index of
    /// each sorted vertex stays known.
    /// </summary>
    private sealed class VertexIndexComparer {
        public Vector2[] vertices;
        public VertexIndexComparer() {
        }
        internal int CompareVertexIndices(int a, int b) {
            return TileMapColliderBuilder.CompareWeldVertices(vertices[a], vertices[b]);
        }
    }
    /// <summary>
    /// Orders points by x, then by y, returning -1, 0 or 1. Coordinates that differ by 0.01 or less
    /// count as equal, so 1.005 and 1.0 compare as the same.
    /// </summary>
    private static int CompareWeldVertices(Vector2 value1, Vector2 value2) {
        float epsilon = 0.01f;
        float dx = value1.x - value2.x;
        if (Mathf.Abs(dx) > epsilon) {
            return (int) Mathf.Sign(dx);
        }
        float dy = value1.y - value2.y;
        if (Mathf.Abs(dy) > epsilon) {
            return (int) Mathf.Sign(dy);
        }
        return 0;
    }
    /// <summary>
    /// Merges vertices that compare equal and rewrites the caller's indices in place to point into
    /// the returned, shorter array.
    /// </summary>
    private static Vector2[] WeldVertices(Vector2[] vertices, ref int[] indices) {
        TileMapColliderBuilder.VertexIndexComparer comparer = new TileMapColliderBuilder.VertexIndexComparer();
        comparer.vertices = vertices;
        int[] sortIndex = new int[comparer.vertices.Length];
        for (int i = 0; i < comparer.vertices.Length; i++) {
            sortIndex[i] = i;
        }
        // Sorting indices rather than the points themselves keeps the link from each original slot
        // to its welded slot.
        System.Array.Sort<int>(sortIndex, new System.Comparison<int>(comparer.CompareVertexIndices));
        List<Vector2> weldedVerts = new List<Vector2>();
        int[] vertexRemap = new int[comparer.vertices.Length];
        Vector2 lastVertex = comparer.vertices[sortIndex[0]];
        weldedVerts.Add(lastVertex);
        vertexRemap[sortIndex[0]] = weldedVerts.Count - 1;
        for (int i = 1; i < sortIndex.Length; i++) {
            Vector2 currentVertex = comparer.vertices[sortIndex[i]];
            // Each point is compared with the last kept vertex, not with its neighbour. A run at x
            // = 0, 0.008 and 0.016 therefore gives two vertices: 0.016 differs from 0 by more than
            // 0.01.
            if (CompareWeldVertices(currentVertex, lastVertex) != 0) {
                lastVertex = currentVertex;
                weldedVerts.Add(lastVertex);
                vertexRemap[sortIndex[i]] = weldedVerts.Count - 1;
            }
            vertexRemap[sortIndex[i]] = weldedVerts.Count - 1;
        }
        // Every index now names a welded vertex, so edges from touching tiles share vertex ids.
        for (int i = 0; i < indices.Length; i++) {
            indices[i] = vertexRemap[indices[i]];
        }
        return weldedVerts.ToArray();
    }
    /// <summary>
    /// Compares the two index pairs that begin at the given offsets, element by element. It returns
    /// zero only when both pairs match.
    /// </summary>
    private static int CompareDuplicateFaces(int[] indices, int face0index, int face1index) {
        for (int i = 0; i < 2; i++) {
            int d = indices[face0index + i] - indices[face1index + i];
            if (d != 0) {
                return d;
            }
        }
        return 0;
    }
    /// <summary>
    /// Removes edges that occur twice in either direction, for example the right side of one box
    /// and the left side of its neighbour. This leaves only the outer outline. Surviving edges keep
    /// their original direction.
    /// </summary>
    private static int[] RemoveDuplicateEdges(int[] indices) {
        TileMapColliderBuilder.FaceIndexComparer comparer = new TileMapColliderBuilder.FaceIndexComparer();
        comparer.sortedFaceIndices = new int[indices.Length];
        // Each pair is stored smallest index first, so (5,2) and (2,5) compare as equal.
        for (int i = 0; i < indices.Length; i += 2) {
            if (indices[i] > indices[i + 1]) {
                comparer.sortedFaceIndices[i] = indices[i + 1];
                comparer.sortedFaceIndices[i + 1] = indices[i];
            } else {
                comparer.sortedFaceIndices[i] = indices[i];
                comparer.sortedFaceIndices[i + 1] = indices[i + 1];
            }
        }
        // Each sort entry is the even offset where an edge starts in the index arrays.
        int[] sortIndex = new int[indices.Length / 2];
        for (int i = 0; i < indices.Length; i += 2) {
            sortIndex[i / 2] = i;
        }
        System.Array.Sort<int>(sortIndex, new System.Comparison<int>(comparer.CompareFaceIndices));
        List<int> result = new List<int>();
        for (int i = 0; i < sortIndex.Length; i++) {
            // When two neighbouring sorted edges match, both are dropped by stepping past the
            // second. If an edge occurs three times, one copy remains.
            if (i != sortIndex.Length - 1 && CompareDuplicateFaces(comparer.sortedFaceIndices, sortIndex[i], sortIndex[i + 1]) == 0) {
                i++;
            } else {
                for (int j = 0; j < 2; j++) {
                    // The output is copied from the unsorted indices, so the edge keeps its
                    // direction for the chaining step.
                    result.Add(indices[sortIndex[i] + j]);
                }
            }
        }
        return result.ToArray();
    }
    /// <summary>
    /// Greedily chains directed edges into polylines. The lowest unused edge starts a chain, and
    /// any unused edge that starts where the chain ends is appended. Each finished chain becomes
    /// one point array.
    /// </summary>
    private static List<Vector2[]> MergeEdges(Vector2[] vertices, int[] indices) {
        List<Vector2[]> edgeLists = new List<Vector2[]>();
        List<Vector2> edgeVerts = new List<Vector2>();
        List<int> edgeIndices = new List<int>();
        Vector2 direction = Vector2.zero;
        bool[] usedEdges = new bool[indices.Length / 2];
        bool processed = true;
        while (processed) {
            processed = false;
            for (int i = 0; i < usedEdges.Length; i++) {
                if (!usedEdges[i]) {
                    usedEdges[i] = true;
                    int v0 = indices[i * 2];
                    int v1 = indices[i * 2 + 1];
                    direction = (vertices[v1] - vertices[v0]).normalized;
                    edgeIndices.Add(v0);
                    edgeIndices.Add(v1);
                    // Only later edges need to be searched, since every edge before i is already
                    // used.
                    for (int j = i + 1; j < usedEdges.Length; j++) {
                        if (!usedEdges[j]) {
                            int nextV0 = indices[j * 2];
                            if (nextV0 == v1) {
                                int nextV1 = indices[j * 2 + 1];
                                Vector2 nextDirection = (vertices[nextV1] - vertices[nextV0]).normalized;
                                // When the next edge points almost the same way, with a dot
                                // product above 0.999 (under about 2.6 degrees), the shared middle
                                // vertex is dropped. Collinear runs such as a row of box tops then
                                // become one segment.
                                if (Vector2.Dot(nextDirection, direction) > 0.999f) {
                                    edgeIndices.RemoveAt(edgeIndices.Count - 1);
                                }
                                edgeIndices.Add(nextV1);
                                usedEdges[j] = true;
                                direction = nextDirection;
                                // Setting j back to i makes the scan start again at i + 1 after
                                // each link, because an edge that fits the new end may lie earlier
                                // in the list.
                                j = i;
                                v1 = nextV1;
                            }
                        }
                    }
                    processed = true;
                    break;
                }
            }
            // A chain that closes on itself ends with its start vertex repeated. For example, a
            // lone box gives five points.
            if (processed) {
                edgeVerts.Clear();
                edgeVerts.Capacity = Mathf.Max(edgeVerts.Capacity, edgeIndices.Count);
                for (int i = 0; i < edgeIndices.Count; i++) {
                    edgeVerts.Add(vertices[edgeIndices[i]]);
                }
                edgeLists.Add(edgeVerts.ToArray());
                edgeIndices.Clear();
            }
        }
        return edgeLists;
    }
    /// <summary>
    /// Lets Array.Sort order edge offsets by their stored smallest-first index pairs, so duplicate
    /// edges end up next to each other.
    /// </summary>
    private sealed class FaceIndexComparer {
        public int[] sortedFaceIndices;
        public FaceIndexComparer() {
        }
        internal int CompareFaceIndices(int a, int b) {
            return TileMapColliderBuilder.CompareDuplicateFaces(sortedFaceIndices, a, b);
        }
    }
}
