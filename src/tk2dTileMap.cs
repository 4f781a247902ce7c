using System.Collections.Generic;
using UnityEngine;
using tk2dRuntime.TileMap;

/// <summary>
/// A grid of tiles in layers, each tile a sprite of the map's collection. Tiles are kept in
/// chunks of partitionSizeX x partitionSizeY; Build makes a mesh object per chunk under
/// renderData, colliders where the layer asks for them, and the prefabs tiles stand for.
/// </summary>
[AddComponentMenu("2D Toolkit/TileMap/TileMap")]
[ExecuteInEditMode]
public class tk2dTileMap : MonoBehaviour
{
	public tk2dTileMapData data;

	/// <summary>The object holding the built layers and chunks.</summary>
	public GameObject renderData;

	[SerializeField]
	private tk2dSpriteCollectionData spriteCollection = null;

	public int width = 128;

	public int height = 128;

	public int partitionSizeX = 32;

	public int partitionSizeY = 32;

	[SerializeField]
	private Layer[] layers;

	[SerializeField]
	private ColorChannel colorChannel;

	public GameObject prefabsRoot;

	[SerializeField]
	private List<int> tilePrefabsX = new List<int>();
	[SerializeField]
	private List<int> tilePrefabsY = new List<int>();
	[SerializeField]
	private List<int> tilePrefabsLayer = new List<int>();
	[SerializeField]
	private List<GameObject> tilePrefabsInstance = new List<GameObject>();

	public Layer[] Layers
	{
		get { return layers; }
		set { layers = value; }
	}

	public ColorChannel ColorChannel
	{
		get { return colorChannel; }
		set { colorChannel = value; }
	}

	public tk2dSpriteCollectionData Editor__SpriteCollection
	{
		get { return spriteCollection; }
		set { spriteCollection = value; }
	}

	public tk2dSpriteCollectionData SpriteCollectionInst
	{
		get { return spriteCollection != null ? spriteCollection.inst : null; }
	}

	private void Awake()
	{
		if (spriteCollection != null && data != null && (renderData == null || layers == null))
		{
			Build(true);
		}
	}

	/// <summary>Rebuilds the chunks changed since the last build.</summary>
	public void Build()
	{
		Build(false);
	}

	public void ForceBuild()
	{
		Build(true);
	}

	private void Build(bool force)
	{
		if (data == null || spriteCollection == null)
		{
			return;
		}
		bool layoutChanged = TileFlags.InitDataStore(this);
		force = force || layoutChanged;
		Dictionary<Layer, bool> layersActive = new Dictionary<Layer, bool>();
		foreach (Layer layer in layers)
		{
			if (layer.gameObject != null)
			{
				layersActive[layer] = layer.gameObject.activeSelf;
			}
		}
		TileFlags.CreateRenderData(this, false, layersActive);
		TileFlags.SpawnPrefabs(this, force);
		TileMapMeshBuilder.RebuildDirtyChunks(this, false, force);
		tk2dSpriteDefinition first = SpriteCollectionInst.FirstValidDefinition;
		if (first != null && first.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D)
		{
			TileMapColliderBuilder.BuildForTileMap(this, force);
		}
		else
		{
			GeometryHelpers.BuildColliders(this, force);
		}
		foreach (Layer layer in layers)
		{
			layer.ClearDirtyFlag();
		}
		if (colorChannel != null)
		{
			colorChannel.ClearDirtyFlag();
		}
	}

	/// <summary>The sprite id at a tile of a layer, -1 for none.</summary>
	public int GetTile(int x, int y, int layer)
	{
		if (layers == null || layer < 0 || layer >= layers.Length)
		{
			return -1;
		}
		return layers[layer].GetTile(x, y);
	}

	/// <summary>Sets a tile (shown at the next Build).</summary>
	public void SetTile(int x, int y, int layer, int tile)
	{
		if (layers == null)
		{
			TileFlags.InitDataStore(this);
		}
		if (layer < 0 || layer >= layers.Length)
		{
			return;
		}
		layers[layer].SetTile(x, y, tile);
	}

	public void ClearTile(int x, int y, int layer)
	{
		if (layers == null || layer < 0 || layer >= layers.Length)
		{
			return;
		}
		layers[layer].ClearTile(x, y);
	}

	/// <summary>The tile under a world position: false outside the map.</summary>
	public bool GetTileAtPosition(Vector3 position, out int x, out int y)
	{
		Vector3 local = transform.InverseTransformPoint(position) - data.tileOrigin;
		x = Mathf.FloorToInt(local.x / data.tileSize.x);
		y = Mathf.FloorToInt(local.y / data.tileSize.y);
		return x >= 0 && x < width && y >= 0 && y < height;
	}

	/// <summary>Counts a mesh rebuilt by the last build.</summary>
	public void TouchMesh(Mesh mesh)
	{
		MeshesTouched++;
	}

	/// <summary>Chunk meshes rebuilt since the map was made.</summary>
	public int MeshesTouched { get; private set; }

	public int GetTilePrefabsListCount()
	{
		return tilePrefabsInstance.Count;
	}

	public void GetTilePrefabsListItem(int index, out int x, out int y, out int layer, out GameObject instance)
	{
		x = tilePrefabsX[index];
		y = tilePrefabsY[index];
		layer = tilePrefabsLayer[index];
		instance = tilePrefabsInstance[index];
	}

	public void SetTilePrefabsList(List<int> xs, List<int> ys, List<int> layers, List<GameObject> instances)
	{
		tilePrefabsX = new List<int>(xs);
		tilePrefabsY = new List<int>(ys);
		tilePrefabsLayer = new List<int>(layers);
		tilePrefabsInstance = new List<GameObject>(instances);
	}
}
