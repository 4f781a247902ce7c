/*
 * Decides whether a room grid tile fits given lists of allowed types, checking its grid type and
 * then, if present, its misc object's type.
 */
namespace SoulsGame
{
    using CommonCode;
    using System;
    using UnityEngine;

    public partial class Game_RoomGrid
    {
        public Transform GridTrans { get { return _gridTrans; } }

        public bool IsAllowedTile(string gridTypes = "", string miscTypes = "")
        {
            string rType = _grid.GetGridType();
            // string.Contains does a substring match, so with the default empty list any tile
            // whose type HasText accepts is rejected.
            if(UnityExtensions.HasText(rType) && !gridTypes.Contains(rType))
            {
                return false;
            }
            if(_misc != null)
            {
                string rMiscType = _misc.GetMiscType();
                if(UnityExtensions.HasText(rMiscType) && !miscTypes.Contains(rMiscType))
                {
                    return false;
                }
            } 
            return true;
        }
    }
}
