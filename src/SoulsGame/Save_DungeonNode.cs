/*
 * Stores one dungeon node's saved state as plain serializable fields and rebuilds its grid cell as
 * a vector.
 */
using System;

namespace SoulsGame
{
    [Serializable]
    public class Save_DungeonNode
    {
        public int _posX;
        public int _posY;
        public int _glbX;
        public int _glbY;
        public bool _reached;
        public string _nodeType = "";
        public string _id = "";
        public string[] _adjNodes = new string[0];

        /// <summary>The node's cell on the map grid.</summary>
        public CommonCode.Vector2I GetLocalCoord()
        {
            // Only _posX and _posY are used here; _glbX and _glbY play no part.
            return new CommonCode.Vector2I { x = _posX, y = _posY };
        }
    }
}
