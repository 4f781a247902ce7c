/*
 * Stores per-vertex colors for a tile-map layer as a grid of chunks, each holding a (divX+1) by
 * (divY+1) block, so vertices on a chunk boundary are duplicated in neighbouring chunks. A chunk
 * whose color array is empty stands for a chunk filled with clearColor: InitChunk expands such a
 * chunk on demand and Optimize collapses it again. SetColor creates the grid lazily, writes the
 * vertex into every chunk sharing it and marks them Dirty until ClearDirtyFlag runs. GetColor
 * reads through GetChunkAndOffset and falls back to clearColor.
 */
using System;
using UnityEngine;
using tk2dRuntime;

namespace tk2dRuntime.TileMap
{
	[Serializable]
	public class ColorChannel
	{
		public ColorChunk[] chunks;
		public Color clearColor = Color.white; // background color
		public int numColumns = 0, numRows = 0; // number of columns is derived from layer width and chunk size
		public int divX = 0, divY = 0;
		
		public ColorChannel() {
			chunks = new ColorChunk[0]; // empty don't have to be created
		}

		// constructor for empty array
		public ColorChannel(int width, int height, int divX, int divY)
		{
			ConfigureGridRows(width, height, divX, divY);
		}

		public void ConfigureGridRows(int width, int height, int divX, int divY)
		{
			// Ceiling division, e.g. width 10 and divX 4 give (10+3)/4 = 3 columns; divX and divY
			// must be positive.
			numColumns = (width + divX - 1) / divX;
			numRows = (height + divY - 1) / divY;
			chunks = new ColorChunk[0];
			this.divX = divX;
			this.divY = divY;
		}

		void Optimize(ColorChunk cc)
		{
			// Compares channel by channel as Color32, so a chunk only collapses when every byte
			// matches clearColor.
			Color32 c32 = clearColor;
			Color32[] colors = cc.colors;
			bool allSame = true;
			foreach (Color32 v in colors) 
			{
				if (v.r != c32.r || v.g != c32.g || v.b != c32.b || v.a != c32.a) 
				{
					allSame = false;
					break;
				}
			}
			
			if (allSame)
			{
				cc.colors = new Color32[0]; // 0 means the chunk contains all color (clearColor)
			}
		}

		public void Optimize()
		{
			foreach (var c in chunks)
				Optimize(c);
		}

		void InitChunk(ColorChunk c)
		{
			if (c.colors.Length == 0)
			{
				// One extra row and column because both edges' vertices are stored, e.g. divX =
				// divY = 4 gives 25 colors.
				c.colors = new Color32[(divX+1)*(divY+1)];
				for (int i = 0; i < c.colors.Length; ++i)
				{
					c.colors[i] = clearColor;
				}
			}
		}

		public void SetColor(int x, int y, Color col)
		{
			if (IsEmpty)
				Create();
			
			int xOffset = divX+1;
			// Subtracting 1 puts a boundary vertex in the lower chunk: x = 4, divX = 4 gives chx 0
			// and mx 4, the chunk's last column.
			int chx = Mathf.Max(x - 1, 0) / divX;
			int chy = Mathf.Max(y - 1, 0) / divY;
			ColorChunk c = GetChunk(chx, chy, true);
			int mx = x - chx * divX;
			int my = y - chy * divY;
			c.colors[my * xOffset + mx] = col;
			c.Dirty = true;

			bool bTransXN = false;
			bool bTransYN = false;

			// also set colour to the next chunk if this vertex is on the edge
			if (x != 0 && x % divX == 0 && chx + 1 < numColumns) bTransXN = true;
			if (y != 0 && y % divY == 0 && chy + 1 < numRows) bTransYN = true;

			if (bTransXN) {
				int tchx = chx+1;
				var n = GetChunk(tchx, chy, true);
				mx = x - tchx * divX;
				my = y - chy * divY;
				n.colors[my * xOffset + mx] = col;
				n.Dirty = true;
			}
			if (bTransYN) {
				int tchy = chy+1;
				var n = GetChunk(chx, tchy, true);
				mx = x - chx * divX;
				my = y - tchy * divY;
				n.colors[my * xOffset + mx] = col;
				n.Dirty = true;
			}
			// A corner vertex is shared by four chunks, so the diagonal neighbour is written too.
			if (bTransXN & bTransYN) {
				int tchx = chx + 1;
				int tchy = chy + 1;
				var n = GetChunk(tchx, tchy, true);
				mx = x - tchx * divX;
				my = y - tchy * divY;
				n.colors[my * xOffset + mx] = col;
				n.Dirty = true;
			}
		}

		public Color GetColor(int x, int y)
		{
			if (IsEmpty)
				return clearColor;
			
			int cx;
			ColorChunk c = GetChunkAndOffset(x, y, out cx);
			if (c.colors.Length == 0) return clearColor;
			return c.colors[cx];
		}

		public void Create() {
			// Row-major layout, indexed as y * numColumns + x by the chunk getters.
			chunks = new ColorChunk[numColumns * numRows];
			for (int i = 0; i < chunks.Length; ++i) {
				chunks[i] = new ColorChunk();
			}			
		}

		public void ClearChunksAlt()
		{
			chunks = new ColorChunk[0];
		}

		public ColorChunk GetChunkAtCell(int x, int y)
		{
			if (chunks == null || chunks.Length == 0) {
				return null;
			}

			return chunks[y * numColumns + x];
		}

		public ColorChunk GetChunk(int x, int y, bool init)
		{
			if (chunks == null || chunks.Length == 0) {
				return null;
			}

			// Expands a collapsed chunk before returning it, so callers can index colors directly.
			ColorChunk foo = chunks[y * numColumns + x];
			InitChunk(foo);
			return foo;
		}

		public ColorChunk GetChunkAndOffset(int x, int y, out int cx)
		{
			// Without the -1, a boundary vertex maps to the higher chunk at local 0; the clamp
			// keeps the far edge in the last chunk, e.g. x = 8, divX 4, two columns gives mx 1 and
			// local_x 4.
			int mx = x / divX;
			int my = y / divY;
			mx = Mathf.Clamp(mx, 0, numColumns - 1);
			my = Mathf.Clamp(my, 0, numRows - 1);

			int ch = my * numColumns + mx;
			ColorChunk c = chunks[ch];
			
			int local_x = x - mx * divX;
			int local_y = y - my * divY;
			int xOffset = divX+1;
			cx = local_y * xOffset + local_x;
			
			return c;
		}

		public bool IsEmpty
		{
			get { return chunks.Length == 0; }
		}

		public int NumActiveChunks
		{
			get {
				int count = 0;
				// Counts only expanded chunks, not collapsed ones.
				foreach (var c in chunks) if (c != null && c.colors != null && c.colors.Length > 0) ++count;
				return count;
			}
		}

		public void Clear(Color color) {
			clearColor = color;
			foreach (var c in chunks) {
				ClearChunk(c);
			}

			// Every chunk now matches clearColor, so Optimize collapses them all.
			Optimize();
		}

		public void ClearChunk(ColorChunk c) {
			for (int i = 0; i < c.colors.Length; ++i) {
				c.colors[i] = clearColor;
			}
		}

		public void ClearDirtyFlag() {
			foreach (var c in chunks) {
				c.Dirty = false;
			}
		}
	}
}
