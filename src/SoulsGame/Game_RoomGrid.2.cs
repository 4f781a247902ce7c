/*
 * Read-only accessors for a room grid cell that return its transform, grid coordinates and JSON
 * data, with several methods returning the same field.
 */
using UnityEngine;

namespace SoulsGame {
    public partial class Game_RoomGrid {
        public Transform GetTransform()
        {
            //格子物件
            return _gridTrans;
        }

        public Transform GetGridTransform()
        {
            //格子物件
            return _gridTrans;
        }

        public CommonCode.Vector2I GetGridPos()
        {
            //格子座標
            return _gridPos;
        }


        /// <summary>
        /// Despite the name, this returns JSON data rather than a Transform, and it returns null
        /// whenever _miscObj is null, even if _misc is set.
        /// </summary>
        public Json_RoomGrid GetRoomTransform() { return null == _miscObj ? null : _misc; }

        public CommonCode.Vector2I GetCellPos()
        {
            //格子座標
            //grid position
            return _gridPos;
        }

        public CommonCode.Vector2I GetGridCell() { return _gridPos; }
        /// <summary>
        /// Uses the same _miscObj null guard as GetRoomTransform.
        /// </summary>
        public Json_RoomGrid GetMiscData2() { return null == _miscObj ? null : _misc; }
    }
}
