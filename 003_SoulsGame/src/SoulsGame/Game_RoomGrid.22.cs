using System;
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_RoomGrid
    {
        /// <summary>
        /// Returns false only when this cell's grid name has text and is not in _grids. Contains is
        /// a substring match, so a name that is part of a longer entry also counts as listed.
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
                    return true;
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

        public void RebuildGrid(string _nm, bool _add = true)
        {
            // Clears the previous build so a rebuild doesn't stack objects. Only _gridObj is
            // unloaded here, not cliff or corner children.
            if (_gridObj != null)
            {
                ObjectUtil.UnLoad(_gridObj);
                _gridObj = null;
                _grid = null;
            }

            var grid = Cfg_Room.Inst.GetGridCube(_nm);
            _grid = grid;
            // With _add false, only the tile type is loaded and no visuals are built.
            if (!_add)
            {
                return;
            }

            var dir = ComputeGridFlags();
            var (sceneNm, sprNm) = grid.GetGridSpr(dir);
            // A cell with no scene art, or any abyss cell, gets an 80x80 collider centred on the
            // cell.
            var noCollide = UnityExtensions.IsEmpty(sceneNm);
            if (grid != null && grid.rType == "abyss")
            {
                noCollide = true;
            }

            if (noCollide)
            {
                var boxCollider = _gridTrans.gameObject.AddComponent<BoxCollider2D>();
                boxCollider.size = new Vector2(80f, 80f);
                boxCollider.offset = Vector2.zero;
                if (grid.rType == "abyss")
                {
                    boxCollider.gameObject.layer = LayerUtil.GetLayer(LayerKind.abyss);
                }
            }

            if (UnityExtensions.HasText(sceneNm))
            {
                var gridPrefab = UnityExtensions.LoadPrefab<GameObject>(sceneNm, "pfb/gridMisc/", false);
                _gridObj = GameObject.Instantiate(gridPrefab);
                _gridObj.name = gridPrefab.name;
                _gridObj.transform.parent = _gridTrans;
                _gridObj.transform.localPosition = Vector3.zero;
                var spr = _gridObj.GetComponent<tk2dSprite>();
                if (spr.GetSpriteIdByName(sprNm) != 0)
                {
                    spr.SetSprite(sprNm);
                }

                // FlipX is changed only for an isolated cell or one with matching neighbours on
                // both right and left.
                if (dir == 0 || ((dir & 1 << 1) != 0 && (dir & 1 << 3) != 0))
                {
                    spr.FlipX = UnityExtensions.ScaleVector(0, 2) == 1;
                }
            }

            if (UnityExtensions.HasText(grid._clif))
            {
                // Repacks the side neighbours for GetClifSpr: right (dir bit 1) becomes bit 0 and
                // left (dir bit 3) becomes bit 1. For example, dir 10 (right and left) gives type
                // 3.
                var type = 0;
                if ((dir & 1 << 1) != 0)
                {
                    type |= 1 << 0;
                }

                if ((dir & 1 << 3) != 0)
                {
                    type |= 1 << 1;
                }

                var (clifNm, clifSprNm) = grid.GetClifSpr(type);
                var clifPrefab = UnityExtensions.LoadPrefab<GameObject>(clifNm, "pfb/gridMisc/", false);
                var clif = GameObject.Instantiate(clifPrefab);
                clif.name = clifPrefab.name;
                clif.transform.parent = _gridTrans;
                // The cliff hangs one cell below, matching the 80-unit collider size.
                clif.transform.localPosition = new Vector3(0, -80f);
                var spr = clif.GetComponent<tk2dSprite>();
                // A sprite id of 0 is taken as "name not found", so the type 3 sprite name is
                // tried before giving up.
                if (spr.GetSpriteIdByName(clifSprNm) == 0)
                {
                    (clifNm, clifSprNm) = grid.GetClifSpr(3);
                }

                if (spr.GetSpriteIdByName(clifSprNm) != 0)
                {
                    spr.SetSprite(clifSprNm);
                }

                if (type == 0 || type == (1 << 0 | 1 << 1))
                {
                    spr.FlipX = UnityExtensions.ScaleVector(0, 2) == 1;
                }
            }

            if (UnityExtensions.HasText(grid._corner))
            {
                var grad = 20f;
                var cornerType = GetCornerType();
                // A corner piece goes in only where both edges meeting at that corner share the
                // tile and the matching cornerType bit is clear. Bits 0 to 3 of cornerType stand
                // for tl, tr, bl and br.
                if ((cornerType & 1 << 0) == 0 && (dir & 1) != 0 && (dir & 1 << 3) != 0)
                {
                    var (name, item) = grid.GetCornerPrefab("tl");
                    var cornerPref = UnityExtensions.LoadPrefab<GameObject>(name, "pfb/gridMisc/", false);
                    var corner = GameObject.Instantiate(cornerPref);
                    corner.name = cornerPref.name;
                    corner.transform.parent = _gridTrans;
                    corner.transform.localPosition = new Vector3(-grad, grad);
                    corner.GetComponent<tk2dSprite>().SetSprite(item);
                }

                if ((cornerType & 1 << 1) == 0 && (dir & 1) != 0 && (dir & 1 << 1) != 0)
                {
                    var (name, item) = grid.GetCornerPrefab("tr");
                    var cornerPref = UnityExtensions.LoadPrefab<GameObject>(name, "pfb/gridMisc/", false);
                    var corner = GameObject.Instantiate(cornerPref);
                    corner.name = cornerPref.name;
                    corner.transform.parent = _gridTrans;
                    corner.transform.localPosition = new Vector3(grad, grad);
                    corner.GetComponent<tk2dSprite>().SetSprite(item);
                }

                if ((cornerType & 1 << 2) == 0 && (dir & 1 << 2) != 0 && (dir & 1 << 3) != 0)
                {
                    var (name, item) = grid.GetCornerPrefab("bl");
                    var cornerPref = UnityExtensions.LoadPrefab<GameObject>(name, "pfb/gridMisc/", false);
                    var corner = GameObject.Instantiate(cornerPref);
                    corner.name = cornerPref.name;
                    corner.transform.parent = _gridTrans;
                    corner.transform.localPosition = new Vector3(-grad, -grad);
                    corner.GetComponent<tk2dSprite>().SetSprite(item);
                }

                if ((cornerType & 1 << 3) == 0 && (dir & 1 << 2) != 0 && (dir & 1 << 1) != 0)
                {
                    var (name, item) = grid.GetCornerPrefab("br");
                    var cornerPref = UnityExtensions.LoadPrefab<GameObject>(name, "pfb/gridMisc/", false);
                    var corner = GameObject.Instantiate(cornerPref);
                    corner.name = cornerPref.name;
                    corner.transform.parent = _gridTrans;
                    corner.transform.localPosition = new Vector3(grad, -grad);
                    corner.GetComponent<tk2dSprite>().SetSprite(item);
                }
            }
        }

        public Transform GridTransformBack() => _gridTrans;
        public Json_RoomGrid MiscRoomDataAlt() => _miscObj == null ? null : _misc;

        /// <summary>
        /// Builds a 4-bit mask of which neighbours share this cell's rGrid: 1 up, 2 right, 4
        /// bottom, 8 left. A missing neighbour counts as different. For example, matching cells
        /// above and to the left give 1 | 8 = 9.
        /// </summary>
        private int ComputeGridFlags()
        {
            var room = GameFlow.CameraBounds;
            var type = 0;
            var grid1 = room.GetGridAt3(_gridPos.x, _gridPos.y + 1); //up
            var grid2 = room.GetGridAt3(_gridPos.x + 1, _gridPos.y); //right
            var grid3 = room.GetGridAt3(_gridPos.x, _gridPos.y - 1); //bottom
            var grid4 = room.GetGridAt3(_gridPos.x - 1, _gridPos.y); //left
            if (grid1 != null && grid1.rGrid == rGrid)
            {
                type |= 1;
            }

            if (grid2 != null && grid2.rGrid == rGrid)
            {
                type |= 2;
            }

            if (grid3 != null && grid3.rGrid == rGrid)
            {
                type |= 4;
            }

            if (grid4 != null && grid4.rGrid == rGrid)
            {
                type |= 8;
            }

            return type;
        }

        public Transform GridTransformCopy() => _gridTrans;
    }
}
