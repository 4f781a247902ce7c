using System;
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_RoomGrid
    {
        /// <summary>
        /// Returns false when this cell's grid name has text and is not in _grids, or its misc name
        /// has text and is not in _miscs. Contains is a substring match, so a name that is part of
        /// a longer entry also counts as listed.
        /// </summary>
        public bool RemoveGrid(string _grids = "", string _miscs = "")
        {
            string tmpGrid = _grid.XmlNm();
            if (UnityExtensions.HasText(tmpGrid) && !_grids.Contains(tmpGrid))
            {
                return false;
            }

            if (_misc != null)
            {
                string tmpMisc = _misc.XmlNm();
                if (UnityExtensions.HasText(tmpMisc) && !_miscs.Contains(tmpMisc))
                {
                    return false;
                }
            }
            return true;
        }

        public Transform GridTransform2() => _gridTrans;
        /// <summary>
        /// Returns null until the misc object has been loaded.
        /// </summary>
        public Json_RoomGrid MiscRoomData() => _miscObj == null ? null : _misc;

        public Transform GridTransformAlt() => _gridTrans;


        public Transform GridTransformBack() => _gridTrans;
        public Json_RoomGrid MiscRoomDataAlt() => _miscObj == null ? null : _misc;


        public Transform GridTransformCopy() => _gridTrans;
    }
}
