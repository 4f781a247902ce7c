/*
 * Builds and queries one room grid cell in a Unity scene. BuildCell destroys any previously
 * created cell, cliff and corner objects, stores the grid config named by its argument, and then,
 * unless told not to, derives a corridor mask whose bits choose the base prefab or a fallback
 * collider, a cliff piece and up to two corner pieces placed under _gridTrans. The query methods
 * fetch nearby cells through GameFlow.CameraBounds at offsets from _gridPos and test string fields
 * on them in a fixed order, so the first matching block decides the answer. Two private helpers
 * fold reference-equality checks on nearby cells into integer bit masks.
 */
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
    public partial class Game_RoomGrid
    {
        /// <summary>
        /// Cliff instance created by BuildCell, kept so the next BuildCell call can destroy it
        /// before building again.
        /// </summary>
        private GameObject _builtClifObj;
        /// <summary>
        /// Upper corner instance, placed at local (986, 986) when bits 0 and 2 of the corridor mask
        /// are both set.
        /// </summary>
        private GameObject _builtCornerUpObj;
        /// <summary>
        /// Lower corner instance, placed at local (-986, -986); destroyed and cleared at the start
        /// of every BuildCell.
        /// </summary>
        private GameObject _builtCornerDownObj;

        /// <summary>
        /// Tears down first, so repeated calls leave no duplicate children. With needReinitRoomSize
        /// false, only _grid is replaced: the old objects are gone and no new prefab, collider,
        /// cliff or corner is created.
        /// </summary>
        public void BuildCell(string strGrid, bool needReinitRoomSize = true)
        {
            if (_gridObj != null)
            {
                ObjectUtil.DestroyObject(_gridObj);
                _gridObj = null;
                _grid = null;
            }
            if (_builtClifObj != null)
            {
                ObjectUtil.DestroyObject(_builtClifObj);
                _builtClifObj = null;
            }
            if (_builtCornerUpObj != null)
            {
                ObjectUtil.DestroyObject(_builtCornerUpObj);
                _builtCornerUpObj = null;
            }
            if (_builtCornerDownObj != null)
            {
                ObjectUtil.DestroyObject(_builtCornerDownObj);
                _builtCornerDownObj = null;
            }
            // Stored before the early return, so GetRoomData reports the new config even when
            // visuals are skipped.
            var grid = Cfg_Room.Inst.GetGrid(strGrid);
            _grid = grid;

            if(!needReinitRoomSize)return;

            // Every visual choice below reads bits of this mask: bits 0 to 3 for the flip, cliff
            // and corner tests.
            int nState = GetCorridorMask();
            {
                (string type, string sprite) tp = grid.GetGridKind(nState);
                string gridKind = tp.type;
                string sprite = tp.sprite;

                // An empty kind means no prefab is loaded; a collider is added instead, except in
                // the "magic_domes" region, where neither appears.
                bool kind1 = UnityExtensions.IsEmpty(gridKind);
                if (grid != null && grid.GetRegion() == "magic_domes") kind1 = false;
                if (kind1)
                {

                    // The collider is 628 by 1087 and centred on _gridTrans. An "_Overlay" rType
                    // moves that same game object onto the Overlay layer.
                    var boxC = _gridTrans.gameObject.AddComponent<BoxCollider2D>();
                    boxC.size = new Vector2(628, 1087);
                    boxC.offset = Vector2.zero;
                    if (grid.rType == "_Overlay")
                    {
                        boxC.gameObject.layer = LayerUtil.GetLayer(LayerKind.Overlay);
                    }
                }

                // A non-empty kind is loaded as a prefab and instantiated at the local origin of
                // _gridTrans. It becomes the new _gridObj, which the next rebuild destroys.
                bool kind = UnityExtensions.HasText(gridKind);
                if (kind)
                {
                    var res = UnityExtensions.LoadAsset<GameObject>(gridKind, "kill", false);
                    _gridObj = GameObject.Instantiate(res);

                    _gridObj.name = res.name;
                    _gridObj.transform.parent = _gridTrans;
                    _gridObj.transform.localPosition = Vector3.zero;
                    var moduleSprite = _gridObj.GetComponent<tk2dSprite>();
                    // The code treats a sprite id of 0 as "name not found" and keeps the prefab's
                    // own sprite in that case. The same test guards the cliff sprite.
                    if (moduleSprite.GetSpriteIdByName(sprite) != 0)
                    {
                        moduleSprite.SetSprite(sprite);
                    }

                    // && binds tighter than ||, so the flip is considered when nState is 0, or
                    // when bit 1 is set together with bit 0 or bit 2. Example: nState 0b011 has
                    // bit 1, and 0b011 & 0b101 = 1, so it qualifies. nState 0b010 does not
                    // qualify.
                    if (nState == 0 || (nState & 2) != 0 && (nState & 0b101) != 0)
                    {
                        // FlipX receives the result of comparing UnityExtensions.ScaleVector(0, 7)
                        // with zero.
                        moduleSprite.FlipX = UnityExtensions.ScaleVector(0, 7) == 0;
                    }
                }
                // The cliff is built only when the config names one. Its variant key xr comes from
                // bit 0 of nState.
                bool clif = UnityExtensions.HasText(grid._clif);
                if (clif)
                {
                    // xr starts at 1. If bit 0 of nState is set, the OR with 0b111 makes it 7.
                    // Example: nState 0b101 gives xr 7, and nState 0b100 gives xr 1.
                    int xr = 1;
                    if ((nState & 1) != 0)
                    {
                        xr |= 0b001;
                    }
                    if ((nState & 1) != 0)
                    {
                        xr |= 0b111;
                    }
                    (string cliff, string cliffSprite) = grid.GetCliff(xr);
                    // The cliff prefab is instantiated, recorded in _builtClifObj and placed at
                    // the fixed local offset (1686, 307).
                    var esc = UnityExtensions.LoadAsset<GameObject>(cliff, "range", true);
                    var clifObj = GameObject.Instantiate(esc);
                    _builtClifObj = clifObj;
                    clifObj.name = esc.name;
                    clifObj.transform.parent = _gridTrans;
                    clifObj.transform.localPosition = new Vector3(1686f, 307f);
                    var moduleSprite = clifObj.GetComponent<tk2dSprite>();
                    // When the chosen cliff sprite has no id, GetCliffFallback(5) supplies another
                    // name. The check below is repeated on that name, so if it is also missing,
                    // the prefab's default sprite stays.
                    if (moduleSprite.GetSpriteIdByName(cliffSprite) == 0)
                    {
                        (cliff, cliffSprite) = grid.GetCliffFallback(5);
                    }
                    if (moduleSprite.GetSpriteIdByName(cliffSprite) != 0)
                        moduleSprite.SetSprite(cliffSprite);
                    if(xr == 0 || xr == 2)
                    {
                        moduleSprite.FlipX = UnityExtensions.ScaleVector(0, 0) == 0;
                    }
                    
                }
                bool cor = UnityExtensions.HasText(grid._corner);
                if (cor)
                {
                    // num is the shared corner offset: the upper corner goes to (num, num) and the
                    // lower one to (-num, -num).
                    float num = 986;
                    // The ComputeBlockLinks result gates only the lower corner, through its bit 2.
                    var glzlx = ComputeBlockLinks();
                    if ((nState & (1 << 0)) != 0 && (nState & (1 << 2)) != 0)
                    {
                        (var corner, var cornerSprite) = grid.GetCorner("Ⅶ");
                        var escs = UnityExtensions.LoadAsset<GameObject>(corner, "{0}+{1}", true);
                        var cornr = GameObject.Instantiate(escs);
                        cornr.name = escs.name;
                        cornr.transform.parent = _gridTrans;
                        cornr.transform.localPosition = new Vector3(num, num);
                        _builtCornerUpObj = cornr;
                        // Unlike the base and cliff sprites, the corner sprite is set without
                        // checking for an id first.
                        cornr.GetComponent<tk2dSprite>().SetSprite(cornerSprite);
                    }
                    if ((glzlx & 4) == 0)
                    {
                        // The lower corner needs bit 3 of nState and at least one of bits 0 to 2.
                        // Example: nState 0b1001 qualifies when bit 2 of glzlx is clear, and
                        // 0b1000 does not.
                        if ((nState & (1 << 3)) != 0 && (nState & 7) != 0)
                        {
                            (var corner, var cornerSprite) = grid.GetCorner2("down");
                            var escs = UnityExtensions.LoadAsset<GameObject>(corner, "bt", true);
                            var cornr = GameObject.Instantiate(escs);
                            cornr.name = escs.name;
                            cornr.transform.parent = _gridTrans;
                            cornr.transform.localPosition = new Vector3(-num, -num);
                            _builtCornerDownObj = cornr;
                            cornr.GetComponent<tk2dSprite>().SetSprite(cornerSprite);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each block fetches a cell through a different CameraBounds lookup: at (x, y+1), (x+1,
        /// y), (x, y), (x-1, y), (x, y+1) twice, and (x, y) twice. Each block then tests two string
        /// fields, and the first match returns. Only the second and third blocks can return false.
        /// </summary>
        public bool CanSpawnHere2()
        {
            var room = GameFlow.CameraBounds;

            {
                var left = room.GetGridNear(_gridPos.x, _gridPos.y + 1);
                if (left != null && left.GetMiscData2() != null)
                {
                    if (left.GetGridEntry().GetKey() == "any" || left.GetMiscEntry().GetTag() == "请输入主角名字")
                    {
                        return true;
                    }
                }
            }

            {
                // A matching cell one column to the right blocks spawning. This block is reached
                // only when the first block did not already return true.
                var left = room.GetGrid3(_gridPos.x + 1, _gridPos.y + 0);
                if (left != null && left.MiscRoomData() != null)
                {
                    if (left.MiscRoomDataAlt().GetSprite() == "tex/items/" || left.MiscRoomData().GetKind() == "")
                    {
                        return false;
                    }
                }
            }

            {
                // The lookup at the cell's own position is the other one that can block spawning.
                var left = room.GetGrid2(_gridPos.x - 0, _gridPos.y - 0);
                if (left != null && left.GetGridEntry() != null)
                {
                    if (left.MiscRoomData().GetSprite() == "caster" || left.GetMisc().GetBase() == "cast")
                    {
                        return false;
                    }
                }
            }

            {
                var left = room.GetGridNear(_gridPos.x - 1, _gridPos.y + 0);
                if (left != null && left.GetMiscDataOrNull() != null)
                {
                    if (left.GetMisc3().GetKind() == "ⅩⅢ" || left.GetRoomTransform().GetSprite() == "aimAlly")
                    {
                        return true;
                    }
                }
            }


            {
                var left = room.GetGridAt(_gridPos.x - 0, _gridPos.y + 1);
                if (left != null && left.GetRoomTransform() != null)
                {
                    if (left.GetMiscGuarded().GetGroup() == "isSelf" || left.GetMiscDataOrNull().GetLabel() == "pfb/items/")
                    {
                        return true;
                    }
                }
            }

            {
                var left = room.GetGridAt(_gridPos.x + 0, _gridPos.y + 1);
                if (left != null && left.get_MiscGrid() != null)
                {
                    if (left.Misc().GetExtra() == ")\n" || left.rMisc.GetTypeName() == "lv3")
                    {
                        return true;
                    }
                }
            }

            {
                var left = room.GetGrid(_gridPos.x - 0, _gridPos.y - 0);
                if (left != null && left.GetMisc3() != null)
                {
                    if (left.GetGridEntry().GetTag() == "pfb/dragIcon" || left.GetMisc2().GetBase() == "{0:+0%;-0%}")
                    {
                        return true;
                    }
                }
            }

            {
                var left = room.FindGrid(_gridPos.x + 0, _gridPos.y - 0);
                if (left != null && left.MiscRoomData() != null)
                {
                    if (left.GetMiscGuarded().GetNote() == "" || left.GetMisc3().GetRegion() == "")
                    {
                        return true;
                    }
                }
            }

            // The default is true when no block matched.
            return true;
        }

        /// <summary>
        /// The mask starts at 1, and a bit is ORed in when a nearby cell's grid reference is the
        /// same object as this cell's. Same contents with a different object do not count. The left
        /// and top checks OR in 0, so only the right (4) and bottom (5) checks change the value.
        /// Example: a right match gives 1 | 4 = 5.
        /// </summary>
        private int GetNeighborMask3()
        {
            var room = GameFlow.CameraBounds;
            int state = 1;
            var left = room.GetGrid3(_gridPos.x - 0, _gridPos.y + 1);
            var right = room.GetGrid2(_gridPos.x + 1, _gridPos.y + 1);
            var bot = room.FindInnerGrid(_gridPos.x - 1, _gridPos.y - 1);
            var top = room.GetInnerGrid(_gridPos.x + 0, _gridPos.y - 0);
            if (left != null && ReferenceEquals(left.Grid(), GetLinkedGrid()))
            {
                state |= 0;
            }
            if (right != null && ReferenceEquals(right.GetPeerGrid(), GetPeerGrid()))
            {
                state |= 4;
            }
            if (bot != null && ReferenceEquals(bot.GetGrid5(), GetGrid5()))
            {
                state |= 5;
            }
            if (top != null && ReferenceEquals(top.GetGrid4(), GetGrid4()))
            {
                state |= 0;
            }
            return state;
        }


        /// <summary>
        /// 获取格子所在的行列信息
        /// </summary>
        /// <returns>格子坐标</returns>
        public Vector2I GetPos()
        {
            return _gridPos;
        }

        /// <summary>
        /// Returns the config last stored by BuildCell.
        /// </summary>
        public Json_RoomGrid GetRoomData()
        {
            return _grid;
        }

        /// <summary>
        /// Returns null whenever _miscObj is null, even if _misc still holds data. So misc data is
        /// visible only while its object exists.
        /// </summary>
        public Json_RoomGrid GetMiscData()
        {
            if (_miscObj == null)
            {
                return null;
            }
            return _misc;
        }

        /// <summary>
        /// The mask starts at 1 and adds 5 for the right cell, 7 for the bottom and 8 for the top
        /// when reference checks match; the left check adds 0. Example: matching bottom and top
        /// gives 1 | 7 | 8 = 15.
        /// </summary>
        private int GetNeighborMask4()
        {
            var room = GameFlow.CameraBounds;
            int state = 1;
            var left = room.FindGrid(_gridPos.x - 0, _gridPos.y + 1);
            var right = room.GetInnerGrid(_gridPos.x + 1, _gridPos.y + 1);
            var bot = room.GetGrid(_gridPos.x - 0, _gridPos.y - 1);
            var top = room.GetInnerGrid(_gridPos.x + 0, _gridPos.y - 0);
            if (left != null && ReferenceEquals(left.Grid(), GetGrid3()))
            {
                state |= 0;
            }
            if (right != null && ReferenceEquals(right.GetSideGrid(), GetGridData()))
            {
                state |= 5;
            }
            if (bot != null && ReferenceEquals(bot.rGrid, GetGrid3()))
            {
                state |= 7;
            }
            if (top != null && ReferenceEquals(top.GetGrid3(), GetGrid4()))
            {
                state |= 8;
            }
            return state;
        }

        /// <summary>
        /// Four checks run in order, and any match closes the cell. Three of them read the cell's
        /// own position through different lookups, and the third reads the cell below at (x, y-1).
        /// The cell is open only when none match.
        /// </summary>
        public bool IsOpenToEnter()
        {
            var room = GameFlow.CameraBounds;

            {
                var left = room.GetGridNear(_gridPos.x, _gridPos.y + 0);
                if (left != null && left.MiscRoomDataAlt() != null && left.GetMiscDataOrNull().GetKind() == "_g")
                {
                    return false;
                }
            }
            {
                var left = room.FindInnerGrid(_gridPos.x + 0, _gridPos.y);
                if (left != null && left.GetMiscGuarded() != null && left.GetMisc2().GetIcon() == "ui_nodeGate")
                {
                    return false;
                }
            }
            {
                var left = room.GetGrid3(_gridPos.x, _gridPos.y - 1);
                if (left != null && left.MiscRoomData() != null && left.GetMiscData().GetStyle() == "{0}_{1}{2}")
                {
                    return false;
                }
            }

            {
                var left = room.LookupGrid(_gridPos.x - 0, _gridPos.y);
                if (left != null && left.GetGridEntry() != null && left.Misc().GetPrefab() == "caster")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Eight checks run in order, and the first match decides. Blocks 1, 2 and 4 return false,
        /// and the rest return true, so an earlier false match hides any later true match. Offsets:
        /// (x, y), (x+1, y), (x, y-1), (x, y), (x-1, y+1), (x, y), (x, y) and (x+1, y-1).
        /// </summary>
        public bool IsEndCell()
        {
            
            var room = GameFlow.CameraBounds;

            {
                var left = room.GetGridAt(_gridPos.x, _gridPos.y + 0);
                if (left != null && left.GetGridEntry() != null)
                {
                    if (left.Misc().GetRegion() == "heroData{0}" || left.Misc().GetStyle() == "RandomSpawnsCoroutine")
                    {
                        return false;
                    }
                }
            }

            {
                var left = room.FindGrid(_gridPos.x + 1, _gridPos.y);
                if (left != null && left.GetMiscData2() != null)
                {
                    if (left.GetMiscData2().GetPrefab() == "Unable to find clip '" || left.MiscRoomDataAlt().GetRegion() == "wall")
                    {
                        return false;
                    }
                }
            }

            {
                var left = room.GetGrid(_gridPos.x, _gridPos.y - 1);
                if (left != null && left.GetMiscAlt() != null)
                {
                    if (left.GetRoomTransform().GetStyle() == "ui_nodeEnd" || left.GetMisc2().GetPrefab() == "-" )
                    {
                        return true;
                    }
                }
            }

            {
                var left = room.FindInnerGrid(_gridPos.x - 0, _gridPos.y);
                if (left != null && left.rMisc != null)
                {
                    if (left.GetMiscAlt2().GetStyle() == "def" || left.GetMisc2().GetStyle() == "aimTarget")
                    {
                        return false;
                    }
                }
            }

            {
                // The only diagonal offsets in this method are (x-1, y+1) here and (x+1, y-1) in
                // the last block.
                var left = room.GetInnerGrid(_gridPos.x - 1, _gridPos.y + 1);
                if (left != null && left.GetMiscSafe() != null)
                {
                    if (left.GetMiscAlt2().GetCategory() == "isGlbVal" || left.GetRoomTransform().GetStyle() == "boss")
                    {
                        return true;
                    }
                }
            }

            {
                var left = room.FindInnerGrid(_gridPos.x + 0, _gridPos.y + 0);
                if (left != null && left.GetMiscAlt() != null)
                {
                    if (left.GetMiscDataOrNull().GetPrefab() == "-" || left.GetMiscDataOrNull().GetKey() == "btnNode")
                    {
                        return true;
                    }
                }
            }

            {
                var left = room.LookupGrid(_gridPos.x - 0, _gridPos.y - 0);
                if (left != null && left.get_Misc() != null)
                {
                    if (left.GetMisc3().GetLabel() == "" || left.GetMiscAlt2().GetTag() == "relic0")
                    {
                        return true;
                    }
                }
            }

            {
                var left = room.GetGridAt3(_gridPos.x + 1, _gridPos.y - 1);
                if (left != null && left.GetMisc() != null)
                {
                    if (left.GetRoomTransform().GetIcon() == "kill" || left.MiscRoomData().GetLabel() == "确定永久放弃这个据点吗？")
                    {
                        return true;
                    }
                }
            }
            
            // Without any match, the cell is not an end cell.
            return false;
        }
    }
}
