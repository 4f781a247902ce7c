using UnityEngine;
using tk2dRuntime.TileMap;

/// <summary>
/// What a tile map is made of: tile size and origin, its layers, per-sprite tile data and
/// prefabs, and how chunks are sorted and coloured.
/// </summary>
[System.Serializable]
public class tk2dTileMapData : ScriptableObject
{
	public enum SortCorner
	{
		BottomLeft,
		BottomRight,
		TopLeft,
		TopRight
	}

	public enum ColorMode
	{
		Interpolate,
		Solid
	}

	public enum TileType
	{
		Rectangular,
		Isometric
	}

	public Vector3 tileSize;

	public Vector3 tileOrigin;

	public TileType tileType = TileType.Rectangular;

	public SortCorner sortMethod = SortCorner.BottomLeft;

	public ColorMode colorMode = ColorMode.Interpolate;

	public bool layersFixedZ = false;

	public bool useSortingLayers = false;

	public bool generateUv2 = false;

	public bool usePolygonColliders = false;

	/// <summary>Prefab spawned in place of a tile, by sprite id (null: none).</summary>
	public GameObject[] tilePrefabs = new GameObject[0];

	public TileInfo[] tileInfo = new TileInfo[0];

	public LayerInfo[] tileMapLayers = new LayerInfo[0];

	public LayerInfo[] Layers
	{
		get { return tileMapLayers; }
	}

	public int NumLayers
	{
		get
		{
			if (tileMapLayers == null || tileMapLayers.Length == 0)
			{
				tileMapLayers = new LayerInfo[] { new LayerInfo { name = "Layer 0", hash = 0x70d32b98 } };
			}
			return tileMapLayers.Length;
		}
	}

	/// <summary>
	/// How far odd rows shift along x, and how far rows step along y, in tiles: none for
	/// rectangular tiles, half a tile across and half a tile up for isometric ones.
	/// </summary>
	public void GetTileOffset(out float x, out float y)
	{
		switch (tileType)
		{
			case TileType.Isometric:
				x = 0.5f;
				y = 0.5f;
				break;
			default:
				x = 0f;
				y = 0f;
				break;
		}
	}

	public TileInfo GetTileInfoForSprite(int tileId)
	{
		if (tileInfo == null || tileId < 0 || tileId >= tileInfo.Length)
		{
			return null;
		}
		return tileInfo[tileId];
	}
}
