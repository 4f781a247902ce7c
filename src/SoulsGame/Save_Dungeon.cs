/*
 * Holds a dungeon's saved state (text and image fields, map size, node array and the node stayed
 * at) and resolves its static config through Cfg_Dungeon.
 */
using System;

namespace SoulsGame
{
    [Serializable]
    public class Save_Dungeon
    {
        public string _id;
        public string _name;
        public string _desc;
        public string _img;
        public float _sizeW;
        public float _sizeH;
        public Save_DungeonNode[] _nodes;
        public string _stayNode;

        /// <summary>
        /// Recomputed on every read, keyed by the part of _id before '+'.
        /// </summary>
        public Json_Dungeon Config {
            get {
                string key = UnityExtensions.SubstringBefore(_id, '+');
                return Cfg_Dungeon.Inst.Get(key);
            }
        }
    }
}
