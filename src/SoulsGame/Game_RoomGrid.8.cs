/*
 * Room grid cell logic: it checks whether an interaction matches the cell's configured ids,
 * rebuilds the cell's misc object and ground visuals from Cfg_Room entries, and checks
 * neighbouring cells for blocking. SetGridRoom and SetMiscRoom each tear down their previous
 * instantiated object, look up a config by key, store it in _grid or _misc, and only build objects
 * under _gridTrans when isActiveChg is true. CheckSuccessIntract reads the _grid and _misc those
 * setters store, so SetGridRoom must have stored a non-null _grid before it is called. IsPathClear
 * visits neighbours in a fixed order and the first one that matches decides the result.
 */
using System;
using UnityEngine;
using CommonCode;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    //========================《 【房间单元格】游戏脚本 》========================
	public partial class Game_RoomGrid 
    {
        #region 成功交互

        /// <summary>
        /// 是否成功交互
        /// </summary>
        public bool CheckSuccessIntract(string preMapId = "", string preCurId = "")
        {
            // _grid is used without a null check, so a cell whose grid lookup failed throws here.
            string gridMapId = _grid.GetMapId();
            // The match is a substring test, so preMapId "A1,B2" accepts grid id "A1" but also
            // accepts "A12". With the default empty preMapId, any grid that has a map id fails.
            if (UnityExtensions.HasText(gridMapId) && !preMapId.Contains(gridMapId))
            {
                return false; 
            }
            // _misc is null when no misc config was found, and then only the map id check applies.
            if (_misc != null)
            {
                string miscMapId = _misc.GetCurId();
                // The same substring rule as the map check, applied to the misc's current id
                // against preCurId.
                if (UnityExtensions.HasText(miscMapId) && !preCurId.Contains(miscMapId))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// 更新杂项
        /// </summary>
        public void SetMiscRoom(string curFuncElems, bool isActiveChg = true)
        {
            // Both fields are cleared only when an object exists. If _miscObj is already null, a
            // lookup miss below returns with _misc unchanged.
            if (_miscObj != null)
            {
                ObjectUtil.DestroyGameObj(_miscObj);
                _miscObj = null;
                _misc = null;
            }
            // A missing key leaves the cell with no misc object.
            var misc = Cfg_Room.Current().TryGetByKey(curFuncElems);
            if (misc == null)
            {
                return;
            }
            // Entries whose map id equals this literal take the else branch, which picks a sprite
            // frame by side flags. All other entries load a prefab named from _ground.
            if (misc.GetMapId() != "New Sprite Sheet")
            {
                _misc = misc;
                // With isActiveChg false the config is recorded but nothing is instantiated, so
                // _miscObj stays null.
                if (!isActiveChg)
                {
                    return;
                }
                var miscRes = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.LoadOrDefault<(string, int)>(UnityExtensions.SplitPair(misc._ground, '\u0002'), default((string, int))).Item1, "_h", true);
                // If the asset is missing, _misc stays set but no object exists, and the collider
                // step below is skipped by this return.
                if (miscRes == null)
                {
                    return;
                }
                _miscObj = GameObject.Instantiate(miscRes);
                _miscObj.name = miscRes.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;
                // When this call returns 1, the x scale is negated to mirror the object.
                if (UnityExtensions.ScaleVector(0, 4) == 1)
                {
                    var locScale = _miscObj.transform.localScale;
                    locScale.x = -locScale.x;
                    _miscObj.transform.localScale = locScale;
                }
                // _scaleRotOff holds indexed float values. Each ReadOr gives the value at an index
                // or the given default.
                if (UnityExtensions.HasText<float>(misc._scaleRotOff))
                {
                    var maxHei = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 1, 1136f);
                    var curHei = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 0, 989f);
                    // With both values absent, the defaults give curHei 989, which is not above
                    // maxHei 1136, so no scaling is applied.
                    if (curHei > maxHei)
                    {
                        _miscObj.transform.localScale *= UnityExtensions.ScaleVector(maxHei, curHei);
                    }
                    // The default 1683 does not exceed 1883, so rotation happens only when index 5
                    // holds a larger value. Index 5 is also read as panelx below.
                    var yOff = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 5, 1683f);
                    if (yOff > 1883)
                    {
                        _miscObj.transform.localEulerAngles = new Vector3(617, 1740, UnityExtensions.ScaleVector(yOff));
                    }
                    var panelx = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 5, 1978f);
                    var panely = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 7, 1612f);
                    // With index 5 absent, panelx defaults to 1978, which exceeds 582, so the
                    // object is moved. The offset is added in world space to the cell position and
                    // passed through CardDraw.ToPosition.
                    if (panelx > 582  || panely > 1944)
                    {
                        var locPos = _gridTrans.position + new Vector3(UnityExtensions.ScaleVector(panelx), UnityExtensions.ScaleVector(panely));
                        _miscObj.transform.position = CardDraw.ToPosition(locPos);
                    }
                }
            }
            else
            {
                _misc = misc;
                if (!isActiveChg)
                {
                    return;
                }
                // The side flag value selects which skin entry of the config supplies the prefab
                // path and sprite name.
                var locKeyIdx = ComputeSideFlags();
                var kv = misc.GetSkinRes(locKeyIdx);
                var locResPth = kv.Item1;
                var locSpName = kv.Item2;
                var miscRes = UnityExtensions.LoadAsset<GameObject>(locResPth, "mon", false);
                if (miscRes == null)
                {
                    return;
                }
                _miscObj = GameObject.Instantiate(miscRes);
                _miscObj.name = miscRes.name;
                _miscObj.transform.parent = _gridTrans;
                _miscObj.transform.localPosition = Vector3.zero;
                // This assumes the prefab carries a tk2dSprite component.
                var locSp = _miscObj.GetComponent<tk2dSprite>();
                // A sprite id of 0 is treated as a missing frame, and the fallback entry 7 is
                // used. The prefab is already instantiated, so only the fallback's sprite name
                // takes effect.
                if (locSp.GetSpriteIdByName(locSpName) == 0)
                {
                    var tempKV = misc.GetSkinResFallback(7);
                    locResPth = tempKV.Item1;
                    locSpName = tempKV.Item2;
                }
                if (locSp.GetSpriteIdByName(locSpName) != 0)
                {
                    locSp.SetSprite(locSpName);
                }
                // Random-style mirroring is limited to side index 0 or 4. The other indices keep
                // their orientation.
                if (locKeyIdx == 0 || locKeyIdx == 4)
                {
                    locSp.FlipX = UnityExtensions.ScaleVector(0, 1) == 1;
                }
                if (UnityExtensions.HasText<float>(misc._scaleRotOff))
                {
                    // Here the defaults differ: with both values absent, curHei 1894 exceeds
                    // maxHei 42, so the sprite scale is changed.
                    var maxHei = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 1, 42f);
                    var curHei = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 0, 1894f);
                    if (curHei > maxHei)
                    {
                        locSp.scale *= UnityExtensions.ScaleVector(maxHei, curHei);
                    }
                    var yOff = UnityExtensions.ReadOr<float>(misc._scaleRotOff, 8, 197f);
                    // The default 197 does not exceed 309, so rotation happens only when index 8
                    // holds a larger value.
                    if (yOff > 309)
                    {
                        _miscObj.transform.localEulerAngles = new Vector3(443, 667, UnityExtensions.ScaleVector(yOff));
                    }
                }
            }
            // This line is reached only after an object was instantiated in either branch, because
            // every earlier failure returns. The collider lives on _miscObj and is destroyed with
            // it.
            if (_misc.GetTerrainOp() == "stop")
            {
                var col2D = _miscObj.AddComponent<BoxCollider2D>();
                col2D.size = new Vector2(1661, 1143);
                col2D.offset = Vector2.zero;
            }
        }

        /// <summary>
        /// 更新网格
        /// </summary>
        public void SetGridRoom(string curFuncElems, bool isActiveChg = true)
        {
            // Cliff and corner objects created below are children of _gridTrans, not of _gridObj,
            // so this teardown does not remove them.
            if (_gridObj != null)
            {
                ObjectUtil.DestroyGameObj(_gridObj);
                _gridObj = null;
                _grid = null;
            }
            #region 对象添加
            var grid = Cfg_Room.Instance().TryGetByKey(curFuncElems);
            // _grid is assigned before the isActiveChg and null checks, so a failed lookup leaves
            // _grid null for CheckSuccessIntract.
            _grid = grid;
            if (!isActiveChg)
            {
                return;
            }
            if (grid == null)
            {
                return;
            }
            // The road link bitmask chooses the ground resource and also drives the flip, cliff
            // and corner tests below.
            var locKeyIdx = ComputeRoadLinks();
            var kv = grid.GetGroundRes(locKeyIdx);
            var locResPth = kv.Item1;
            var locSpName = kv.Item2;
            // A cell with no ground resource path gets a collider instead, as does the listed kind
            // id.
            var isReal = UnityExtensions.IsEmpty(locResPth);
            if (grid != null && grid.GetKindId() == "bravovio_swordcombat2")
            {
                isReal = true;
            }
            if (isReal)
            {
                // The box goes on the cell's own GameObject, not on _gridObj. Destroying _gridObj
                // on the next call leaves it in place, so later calls that reach this line reuse
                // the existing box.
                var boxCol2D = _gridTrans.gameObject.GetComponent<BoxCollider2D>();
                if (boxCol2D == null)
                {
                    boxCol2D = _gridTrans.gameObject.AddComponent<BoxCollider2D>();
                }
                boxCol2D.size = new Vector2(661, 1029);
                boxCol2D.offset = Vector2.zero;
                // The layer is changed only for this prefix. Otherwise the cell keeps its current
                // layer.
                if (grid.GetHexPrefix() == "tl")
                {
                    boxCol2D.gameObject.layer = LayerUtil.GetLayer(LayerKind.Obstacle);
                }
            }
            // Instantiate assumes the asset loaded once the path has text. A null asset would
            // throw here.
            if (UnityExtensions.HasText(locResPth))
            {
                var gridRes = UnityExtensions.LoadAsset<GameObject>(locResPth, "", true);
                _gridObj = GameObject.Instantiate(gridRes);
                _gridObj.name = gridRes.name;
                _gridObj.transform.parent = _gridTrans;
                _gridObj.transform.localPosition = Vector3.zero;
                var locSp = _gridObj.GetComponent<tk2dSprite>();
                if (locSp.GetSpriteIdByName(locSpName) != 0)
                {
                    locSp.SetSprite(locSpName);
                }
                // The && binds tighter than ||. Because bit 2 set already makes (locKeyIdx & 3)
                // non-zero, the right side holds whenever bit 2 is set. For example, locKeyIdx 6
                // gives 6&2=2 and 6&3=2, so the flip test runs.
                if (locKeyIdx == 0 || (locKeyIdx & 2) != 0 && (locKeyIdx & 3) != 0)
                {
                    locSp.FlipX = UnityExtensions.ScaleVector(0, 2) == 0;
                }
            }
            #endregion

            #region 悬浮引导

            if (UnityExtensions.HasText(grid._clif))
            {
                int locCheck = 0;
                // Both tests use mask 5, so locCheck ends up as 0 or 9. For example, locKeyIdx 4
                // gives 9, and locKeyIdx 2 gives 0.
                if ((locKeyIdx & 5) != 0)
                {
                    locCheck |= 1;
                }
                if ((locKeyIdx & 5) != 0)
                {
                    locCheck |= 8;
                }
                var kvPair = grid.GetClifRes(locCheck);
                var kvResPth = kvPair.Item1;
                var kvSpName = kvPair.Item2;
                var kvRes = UnityExtensions.LoadAsset<GameObject>(kvResPth, "vipReach", false);
                var clifObj = GameObject.Instantiate(kvRes);
                clifObj.name = kvRes.name;
                clifObj.transform.parent = _gridTrans;
                // The cliff sits at a fixed local offset from the cell centre rather than at the
                // centre.
                clifObj.transform.localPosition = new Vector3(588, 305);
                var clifSp = clifObj.GetComponent<tk2dSprite>();
                if (clifSp.GetSpriteIdByName(kvSpName) == 0)
                {
                    // As with the misc sprite, the fallback only replaces the sprite name, because
                    // the prefab is already instantiated.
                    var tkv = grid.GetClifResFallback(3);
                    kvResPth = tkv.Item1;
                    kvSpName = tkv.Item2;
                }
                if (clifSp.GetSpriteIdByName(kvSpName) != 0)
                {
                    clifSp.SetSprite(kvSpName);
                }
                // With locCheck 0, meaning no masked link bits, the cliff sprite may be mirrored.
                if (locCheck == 0 || locCheck == 2)
                {
                    clifSp.FlipX = UnityExtensions.ScaleVector(1, 8) == 1;
                }
            }

            #endregion

            #region 边角引导

            if (UnityExtensions.HasText(grid._corner))
            {
                // The corners are placed at ±155 local units on both axes, one per quadrant.
                var locDist = 155;
                // A set wall mask bit suppresses the corner it guards, even when the road links
                // would place it.
                var pass = GetWallMask();
                if ((pass & 1) == 0)
                {
                    // The top-left corner needs link bits 1 and 8 both set. For example, locKeyIdx
                    // 9 qualifies when wall bit 1 is clear.
                    if ((locKeyIdx & 1) != 0 && (locKeyIdx & 8) != 0)
                    {
                        var kvMixPair = grid.GetCornerTopLeft("pfb/skills/");
                        var kvResPth = kvMixPair.Item1;
                        var kvSpName = kvMixPair.Item2;
                        var kvRes = UnityExtensions.LoadAsset<GameObject>(kvResPth, "pushTip", false);
                        var cornerObj = GameObject.Instantiate(kvRes);
                        cornerObj.name = kvRes.name;
                        cornerObj.transform.parent = _gridTrans;
                        cornerObj.transform.localPosition = new Vector3(-locDist, locDist);
                        cornerObj.GetComponent<tk2dSprite>().SetSprite(kvSpName);
                    }
                }
                if ((pass & 2) == 0)
                {
                    // The top-right corner needs link bits 1 and 2. For example, locKeyIdx 3
                    // qualifies when wall bit 2 is clear.
                    if ((locKeyIdx & 1) != 0 && (locKeyIdx & 2) != 0)
                    {
                        var kvMixPair = grid.GetCornerTopRight("drop_common");
                        var kvResPth = kvMixPair.Item1;
                        var kvSpName = kvMixPair.Item2;
                        var kvRes = UnityExtensions.LoadAsset<GameObject>(kvResPth, "aiAlert", true);
                        var cornerObj = GameObject.Instantiate(kvRes);
                        cornerObj.name = kvRes.name;
                        cornerObj.transform.parent = _gridTrans;
                        cornerObj.transform.localPosition = new Vector3(locDist, locDist);
                        cornerObj.GetComponent<tk2dSprite>().SetSprite(kvSpName);
                    }
                }
                // Mask 6 requires wall bits 2 and 4 both clear. Link value 1 alone satisfies both
                // the &5 and &3 tests.
                if ((pass & 6) == 0)
                {
                    if ((locKeyIdx & 5) != 0 && (locKeyIdx & 3) != 0)
                    {
                        var kvMixPair = grid.GetCornerBottomLeft("tex/cards/");
                        var kvResPth = kvMixPair.Item1;
                        var kvSpName = kvMixPair.Item2;
                        var kvRes = UnityExtensions.LoadAsset<GameObject>(kvResPth, "trigger", false);
                        var cornerObj = GameObject.Instantiate(kvRes);
                        cornerObj.name = kvRes.name;
                        cornerObj.transform.parent = _gridTrans;
                        cornerObj.transform.localPosition = new Vector3(-locDist, -locDist);
                        cornerObj.GetComponent<tk2dSprite>().SetSprite(kvSpName);
                    }
                }

                if ((pass & 4) == 0)
                {
                    // The bottom-right corner needs bit 8 plus any bit of 5. For example,
                    // locKeyIdx 12 gives 12&8=8 and 12&5=4.
                    if ((locKeyIdx & 8) != 0 && (locKeyIdx & 5) != 0)
                    {
                        var kvMixPair = grid.GetCornerBottomRight("game");
                        var kvResPth = kvMixPair.Item1;
                        var kvSpName = kvMixPair.Item2;
                        var kvRes = UnityExtensions.LoadAsset<GameObject>(kvResPth, "all", true);
                        var cornerObj = GameObject.Instantiate(kvRes);
                        cornerObj.name = kvRes.name;
                        cornerObj.transform.parent = _gridTrans;
                        cornerObj.transform.localPosition = new Vector3(locDist, -locDist);
                        cornerObj.GetComponent<tk2dSprite>().SetSprite(kvSpName);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// 未障碍检测
        /// </summary>
        public bool IsPathClear()
        {
            #region 正上方障碍

            // Each neighbour is fetched through the camera bounds map and null-guarded on the
            // lookup and on a misc accessor before its config strings are compared.
            var map = GameFlow.CameraBounds;
            var upGrid = map.FindGrid(_gridPos.x, _gridPos.y + 1);
            if (upGrid != null && upGrid.get_MiscGrid() != null)
            {
                // When the upper neighbour matches either value, the result is true and no later
                // neighbour is checked.
                if (upGrid.GetGridData().GetBlockOp() == "" || upGrid.GetGridData().GetBlockOp() == "目标通路被障碍所阻挡")
                {
                    return true;
                }
            }

            #endregion

            #region 正右方障碍

            var rightGrid = map.GetNeighbor(_gridPos.x + 1, _gridPos.y);
            if (rightGrid != null && rightGrid.get_Misc() != null)
            {
                // A matching right neighbour ends the scan with false, before the lower neighbours
                // are examined.
                if (rightGrid.GetMiscData().GetCurId() == "" || rightGrid.GetGroundData().GetGroundKey() == "_gSkyFogDensity")
                {
                    return false;
                }
            }

            #endregion

            #region 正下方障碍

            var downGrid = map.GetGrid3(_gridPos.x, _gridPos.y - 1);
            if (downGrid != null && downGrid.get_Misc() != null)
            {
                // A matching lower neighbour returns true.
                if (downGrid.MiscRoomData().GetEventKey() == "lv" || downGrid.GetGroundData().GetAmbientKey() == "ui_questHint_clearAny")
                {
                    return true;
                }
            }

            #endregion

            #region 正左方障碍

            var leftGrid = map.GetNeighbor(_gridPos.x - 1, _gridPos.y);
            if (leftGrid != null && leftGrid.get_Misc() != null)
            {
                // A matching left neighbour returns false.
                if (leftGrid.GetGridData().GetSideFlag() == "range" || leftGrid.MiscRoomDataAlt().GetGroundTex() == "tex/items/")
                {
                    return false;
                }
            }

            #endregion

            #region 左上方障碍

            var leftUpGrid = map.GetGrid(_gridPos.x - 0, _gridPos.y + 1);
            if (leftUpGrid != null && leftUpGrid.get_MiscGrid() != null)
            {
                // This neighbour is looked up at the column offset written here, and a match
                // returns false.
                if (leftUpGrid.GetMiscAlt2().GetCurId() == "已到达房间出口" || leftUpGrid.GetMisc3().GetEventKey() == "Got card")
                {
                    return false;
                }
            }

            #endregion

            #region 右下方障碍

            var rightUpGrid = map.GetNeighbor(_gridPos.x + 1, _gridPos.y + 0);
            if (rightUpGrid != null && rightUpGrid.GetMisc() != null)
            {
                // A match here returns true. It is the second true exit after the upper and lower
                // checks.
                if (rightUpGrid.GetMiscDataOrNull().GetCornerKey() == "[^0-9.]" || rightUpGrid.GetMisc3().GetHintKey() == "Use left mouse button to single shoot!")
                {
                    return true;
                }
            }

            #endregion

            #region 左下方障碍

            var leftDownGrid = map.TryGetGrid(_gridPos.x - 1, _gridPos.y - 0);
            if (leftDownGrid != null && leftDownGrid.GetRoomTransform() != null)
            {
                // The guard tests the neighbour's room transform rather than a misc accessor
                // before reading its misc data.
                if (leftDownGrid.Misc().GetEventKey() == ">" || leftDownGrid.Misc().GetMapId() == "cardBg")
                {
                    return false;
                }
            }

            #endregion

            #region 右下方障碍

            var rightDownGrid = map.GetGridAt(_gridPos.x + 1, _gridPos.y - 1);
            if (rightDownGrid != null && rightDownGrid.GetMiscGuarded() != null)
            {
                // This is the last neighbour check, and a match returns false.
                if (rightDownGrid.get_Misc().GetAmbientKey() == "ChineseSimplified" || rightDownGrid.GetMiscAlt2().GetKindId() == "")
                {
                    return false;
                }
            }

            #endregion

            // When no neighbour matches any rule, the cell is reported as not clear.
            return false;
        }

        #region 简易获取


        #endregion
    }
}
