/*
 * Exposes a room cell's grid position, grid data and optional misc data, and reports walkable
 * floor only when both grid and misc type names are empty or listed in the caller's exclusion
 * strings.
 */
using UnityEngine;

using DG.Tweening;
using CommonCode;

namespace SoulsGame
{
    public partial class Game_RoomGrid
    {
        public Vector2I GridPos
        { get { return _gridPos; } }

        public Json_RoomGrid Grid
        { get { return _grid; } }

        public Json_RoomGrid Misc()
        {
            // Yields null whenever the misc object is absent, even if _misc itself is set.
            if (_miscObj == null) { return null; }

            return _misc;
        }


        public bool HasWalkableFloor(string excludedGrids = "", string excludedMiscs = "")
        {
            string gridType = _grid.GetTypeName();
            // Contains is a substring match, so a type name that appears inside any listed name
            // also counts as listed.
            if (GameUtil.HasText(gridType) && !excludedGrids.Contains(gridType))
            {
                return false;
            }

            // A missing misc record never blocks the floor.
            if (_misc != null)
            {
                string miscType = _misc.GetMiscType();
                if (GameUtil.HasText(miscType) && !excludedMiscs.Contains(miscType))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
