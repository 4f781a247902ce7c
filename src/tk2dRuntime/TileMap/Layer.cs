/*
 * Holds one tile map layer's sprite ids in a grid of chunks, each a flat array of divX by divY
 * tiles. Tile coordinates map to a chunk by integer division and to a slot within it by the
 * remainder. A raw value keeps the sprite id in the low 24 bits and transform flags in the top 8,
 * with -1 meaning no tile. Writes allocate a chunk's array filled with -1, mark the chunk dirty,
 * and later passes can shrink all-empty chunks back to zero length.
 */
using UnityEngine;

namespace tk2dRuntime.TileMap
{
	/// <summary>
	/// Used internally by tk2dTileMap
	/// </summary>
	[System.Serializable]
	public class Layer
	{
		public int hash;
		public SpriteChannel spriteChannel;

		private const int tileMask = 0xffffff;
		private const int flagMask = unchecked((int)0xff000000);

		public int width, height;
		public int numColumns, numRows;
		public int divX, divY;

		public GameObject gameObject;

		public Layer(int newHash, int newWidth, int newHeight, int newDivX, int newDivY)
		{
			spriteChannel = new SpriteChannel();
			Init(newHash, newWidth, newHeight, newDivX, newDivY);
		}

		public void Init(int newHash, int newWidth, int newHeight, int newDivX, int newDivY)
		{
			divX = newDivX;
			divY = newDivY;
			hash = newHash;

			// Rounds up so a partial chunk still gets a column, e.g. width 100 with divX 32 gives
			// (100 + 31) / 32 = 4 columns.
			numColumns = (newWidth + newDivX - 1) / newDivX;
			numRows = (newHeight + newDivY - 1) / newDivY;
			width = newWidth;
			height = newHeight;

			spriteChannel.chunks = new SpriteChunk[numColumns * numRows];
			for (int j = 0; j < numColumns * numRows; ++j)
				spriteChannel.chunks[j] = new SpriteChunk();
		}

		public void ResetChunkArray()
		{
			// Unlike Init, this leaves every entry null.
			spriteChannel.chunks = new SpriteChunk[numColumns * numRows];
		}

		public bool IsEmpty
		{ get { return spriteChannel.chunks.Length == 0; } }

		public int[] GetTileArray(int x, int y)
		{
			return GetChunkAtIndex(x, y).spriteIds;
		}

		public SpriteChunk GetChunkAtIndex(int x, int y)
		{
			return spriteChannel.chunks[y * numColumns + x];
		}

		/// <summary>
		/// Example with divX 32: x = 70 gives col 2 and subx 70 - 64 = 6, and the slot is suby *
		/// divX + subx.
		/// </summary>
		SpriteChunk GetChunkFromTilePosition(int x, int y, out int chunkIndex)
		{
			int col = x / divX;
			int row = y / divY;

			SpriteChunk chunk = spriteChannel.chunks[row * numColumns + col];
			int subx = x - col * divX;
			int suby = y - row * divY;
			chunkIndex = suby * divX + subx;

			return chunk;
		}

		bool GetRawTileValueChecked(int x, int y, ref int value)
		{
			int chunkIndex;
			SpriteChunk chunk = GetChunkFromTilePosition(x, y, out chunkIndex);
			// A null or zero-length array means the chunk holds no tiles, so the read reports
			// failure and leaves value untouched.
			if (chunk.spriteIds == null || chunk.spriteIds.Length == 0) return false;
			value = chunk.spriteIds[chunkIndex];
			return true;
		}

		private void SetRawTileValue(int x, int y, int value)
		{
			int chunkIndex;
			SpriteChunk chunk = GetChunkFromTilePosition(x, y, out chunkIndex);
			if (chunk != null)
			{
				InitChunk(chunk);
				chunk.spriteIds[chunkIndex] = value;
				chunk.Dirty = true;
			}
		}

		public void DestroyGameData(tk2dTileMap tileMap)
		{
			foreach (SpriteChunk chunk in spriteChannel.chunks)
			{
				if (chunk.HasGameData)
				{
					chunk.DestroyColliderData(tileMap);
					chunk.DestroyGameData(tileMap);
				}
			}
		}

		public int GetRawTile(int x, int y)
		{
			int spriteId = 0;
			if (GetRawTileValueChecked(x, y, ref spriteId))
			{
				return spriteId;
			}
			// -1 here covers both an empty tile and a chunk with no allocated tiles.
			return -1;
		}

		public int GetTile(int x, int y)
		{
			int spriteId = 0;
			if (GetRawTileValueChecked(x, y, ref spriteId) && spriteId != -1)
			{
				return spriteId & tileMask;
			}
			return -1;
		}

		public SpriteTransform GetTileFlags(int x, int y)
		{
			int spriteId = 0;
			if (GetRawTileValueChecked(x, y, ref spriteId) && spriteId != -1)
			{
				return (SpriteTransform)(spriteId & flagMask);
			}
			return SpriteTransform.None;
		}

		public void SetTile(int x, int y, int tile)
		{
			SpriteTransform flags = GetTileFlags(x, y);
			// Keeps the tile's current flags on the new id, but clearing to -1 drops the flags
			// along with the tile.
			int newTile = tile == -1 ? -1 : (tile | (int)flags);
			SetRawTileValue(x, y, newTile);
		}

		public void SetTileFlags(int x, int y, SpriteTransform flags)
		{
			int tile = GetTile(x, y);
			if (tile != -1)
			{
				// GetTile has stripped the old flag bits, so the given flags replace them rather
				// than merge.
				int newTile = tile | (int)flags;
				SetRawTileValue(x, y, newTile);
			}
		}

		public void ClearTile(int x, int y)
		{
			SetTile(x, y, -1);
		}

		public void SetRawTile(int x, int y, int raw)
		{
			SetRawTileValue(x, y, raw);
		}

		void InitChunk(SpriteChunk c)
		{
			if (c.spriteIds == null || c.spriteIds.Length == 0) {
				// Every slot starts at -1 so tiles never written read as empty.
				c.spriteIds = new int[divX * divY];
				for (int i = 0; i < divX * divY; ++i)
					c.spriteIds[i] = -1;
			}
		}

		private void RemoveExtraChunkData(SpriteChunk chunk)
		{
			bool isEmpty = true;
			foreach (int i in chunk.spriteIds) { if (i != -1) { isEmpty = false; break; } }
			// A chunk with only -1 values shrinks to a zero-length array, which reads treat as
			// unallocated and InitChunk refills on the next write.
			if (isEmpty) chunk.spriteIds = new int[0];
		}

		public void RemoveExtraChunkData()
		{
			foreach (SpriteChunk chunk in spriteChannel.chunks)
			{
				RemoveExtraChunkData(chunk);
			}
		}

		public void RemoveExtraDataFromDirtyChunks()
		{
			foreach (SpriteChunk chunk in spriteChannel.chunks)
			{
				if (chunk.Dirty)
				{
					RemoveExtraChunkData(chunk);
				}
			}
		}

		public void ClearDirtyFlag()
		{
			foreach (SpriteChunk c in spriteChannel.chunks)
			{
				c.Dirty = false;
			}
		}

		public int NumActiveChunks
		{
			get
			{
				int chunkCount = 0;

				foreach (SpriteChunk chunk in spriteChannel.chunks)
				{
					if (!chunk.IsEmpty)
						++chunkCount;
				}

				return chunkCount;
			}
		}
	}
}
