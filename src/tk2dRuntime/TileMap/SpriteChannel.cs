/*
 * Serializable tile map containers: a channel holding sprite chunks, and a color chunk with a
 * dirty flag.
 */
using System;
using UnityEngine;

namespace tk2dRuntime.TileMap
{
	[Serializable]
	public class SpriteChannel
	{
		public SpriteChunk[] chunks;

		public SpriteChannel()
		{
			chunks = new SpriteChunk[0];
		}
	}

	[Serializable]
	public class ColorChunk
	{
		bool dz;
		public Color32[] colors = new Color32[0];

		public bool Dirty { 
			get { 

				return this.dz; 
			} 

			set { 
				this.dz = value; 
			} 
		}

		public bool Empty
		{
			get
			{
				// Empty means a zero-length colors array; Dirty plays no part.
				return colors.Length == 0;
			}
		}
	}
}
