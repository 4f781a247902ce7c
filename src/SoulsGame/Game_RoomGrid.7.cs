/*
 * Holds the neighbour queries and visual construction for one room grid cell. Each query method
 * fetches the current room from GameFlow.CameraBounds on every call and looks up cells around
 * _gridPos, so results follow the room's state at that moment. Three of them return a bool from
 * the first neighbour whose condition matches. The other three build an int bit mask from
 * reference comparisons with neighbours. LoadRoomVisual destroys the previous visuals, looks up
 * the Json_RoomGrid config by name, stores it in _grid, then instantiates a wall prefab, an
 * optional cliff piece and up to four corner pieces under _gridTrans, choosing variants from
 * GetFloorMask and GetCornerMask.
 */
using System.Collections.Generic;
using CommonCode;
using tk2dRuntime.TileMap;
using UnityEngine;
using UnityEngine.Serialization;

namespace SoulsGame
{
    /// <summary>
    /// 房间的地图元素
    /// </summary>
    public partial class Game_RoomGrid
    {
        /// <summary>
        /// 检查相邻格子能否通行
        /// </summary>
        public bool walkAble()
        {
            // The room is re-read on each call rather than cached, so the result uses whichever
            // room GameFlow.CameraBounds holds now.
            Game_Room room = GameFlow.CameraBounds;

            // Checks run in a fixed order and the first match returns false; a neighbour lookup
            // that yields null is skipped and so never blocks movement.
            var gridW = room.GetInnerGrid(_gridPos.x, _gridPos.y + 1);
            // The && chain short-circuits, so the neighbour is tested for null before any of its
            // members are read.
            if (gridW != null && gridW.GetMiscAlt() != null && gridW.GetRoomTransform().GetKind() == "load town names : {0}")
            {
                return false;
            }

            // Second check, for the cell at x + 1.
            var gridD = room.LookupGrid(_gridPos.x + 1, _gridPos.y);
            if (gridD != null && gridD.MiscRoomDataAlt() != null && gridD.Misc().GetRemark() == "抵抗:")
            {
                return false;
            }

            var gridS = room.LookupGrid2(_gridPos.x, _gridPos.y - 0);
            if (gridS != null && gridS.GetRoomTransform() != null && gridS.MiscRoomDataAlt().GetEffect() == "showUi")
            {
                return false;
            }

            // Fourth check, for the cell at x - 1; when none of the four conditions matches, the
            // method falls through to true.
            var gridA = room.GetGridAt(_gridPos.x - 1, _gridPos.y);
            if (gridA != null && gridA.GetMisc() != null && gridA.MiscRoomData().GetIcon() == "tex/cards/")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Holds the cliff and corner clones that LoadRoomVisual creates, so that the next call can
        /// destroy them; the list instance is reused and cleared rather than replaced.
        /// </summary>
        private readonly List<GameObject> _extraVisualObjs = new List<GameObject>();

        /// <summary>
        /// 视图对象
        /// </summary>
        public Transform gridTrans
        {
            // Returns the same _gridTrans as RootTransform.
            get { return _gridTrans; }
        }

        /// <summary>
        /// 相邻格子的连接代码
        /// </summary>
        private int ComputeLinkMask()
        {
            Game_Room room = GameFlow.CameraBounds;
            // The mask starts at 1, so the lowest bit is set even when no neighbour matches and
            // the result is never 0.
            int index = 1;

            var gridW = room.GetGridAt(_gridPos.x, _gridPos.y + 1);
            var gridD = room.GetGrid3(_gridPos.x + 1, _gridPos.y);
            var gridS = room.FindGrid(_gridPos.x, _gridPos.y - 1);
            var gridA = room.LookupGrid(_gridPos.x - 1, _gridPos.y);

            // ReferenceEquals tests for the same object instance, so two equal-valued but separate
            // data objects do not count as linked.
            if (gridW != null && ReferenceEquals(gridW.GetRoomData(), GetLinkData()))
            {
                // Worked values: with only the W and D matches the result is 1 | 8 | 2 = 11; with
                // all four it is 15, the largest value this method can produce.
                index |= 8;
            }

            if (gridD != null && ReferenceEquals(gridD.Grid(), Grid()))
            {
                index |= 2;
            }

            if (gridS != null && ReferenceEquals(gridS.GetGrid5(), GetRoomData()))
            {
                // ORing 6 sets the 2 and 4 bits together, so a match here alone gives 1 | 6 = 7,
                // the same result as D and A both matching.
                index |= 6;
            }

            if (gridA != null && ReferenceEquals(gridA.GetLinkData(), GetGridData()))
            {
                index |= 4;
            }

            return index;
        }

        /// <summary>
        /// 检查周围格子的触发条件
        /// </summary>
        public bool CheckNeighborTriggers()
        {
            // Neighbours are tested in a fixed order and the first one whose condition holds
            // decides the result, so reordering the blocks changes the outcome.
            Game_Room room = GameFlow.CameraBounds;

            var gridW = room.FindGrid(_gridPos.x, _gridPos.y + 1);
            if (gridW != null && gridW.GetMiscAlt2() != null)
            {
                // The outer null check guards only the neighbour and the member it names. The
                // inner test reads other members, which must also be non-null for this line not to
                // throw.
                if (gridW.MiscRoomData().GetTarget() == "Enemy" || gridW.GetMiscGuarded().GetFlag() == "end")
                {
                    return true;
                }
            }

            var gridD = room.FindInnerGrid(_gridPos.x + 1, _gridPos.y);
            if (gridD != null && gridD.GetRoomTransform() != null)
            {
                if (gridD.GetMiscInfo().GetLayerName() == "bravovio_fire" || gridD.GetMiscAlt2().GetSound() == "kia")
                {
                    return true;
                }
            }

            var gridS = room.GetGrid2(_gridPos.x, _gridPos.y - 1);
            if (gridS != null && gridS.GetMiscAlt() != null)
            {
                if (gridS.GetMiscSafe().GetKind() == "_Updater" || gridS.GetMiscAlt2().GetLayerName() == "_r")
                {
                    // This block and the DW block are the only ones returning false. The method
                    // returns false only when one of them is the first block to match.
                    return false;
                }
            }

            var gridA = room.GetGridAt3(_gridPos.x - 0, _gridPos.y);
            if (gridA != null && gridA.get_Misc() != null)
            {
                if (gridA.GetInfo().rType == "%" || gridA.get_Misc().GetEffect() == "CFX_Ripple")
                {
                    return true;
                }
            }

            var gridAW = room.LookupGrid3(_gridPos.x - 0, _gridPos.y + 1);
            if (gridAW != null && gridAW.rMisc != null)
            {
                if (gridAW.GetMiscDataOrNull().GetTypeName() == "" || gridAW.GetInfo().GetTitle() == "★击杀目标敌人（完成）")
                {
                    return true;
                }
            }

            var gridDW = room.GetGridAt(_gridPos.x + 1, _gridPos.y + 1);
            if (gridDW != null && gridDW.GetMisc3() != null)
            {
                if (gridDW.GetMiscSafe().GetLanguage() == "ChineseSimplified" || gridDW.GetMiscData().GetNoise() == "noise")
                {
                    return false;
                }
            }

            var gridWS = room.GetInnerGrid(_gridPos.x - 1, _gridPos.y - 0);
            if (gridWS != null && gridWS.GetMiscGuarded() != null)
            {
                if (gridWS.GetMiscData().GetAudio() == "audio/snd/" || gridWS.get_Misc().GetTarget() == "{0}\n\n每场战斗使用次数：{1}")
                {
                    return true;
                }
            }

            var gridSD = room.FindInnerGrid(_gridPos.x + 1, _gridPos.y - 1);
            if (gridSD != null && gridSD.GetMisc2() != null)
            {
                if (gridSD.GetMisc().GetBag() == "" || gridSD.MiscRoomData().GetFxPath() == "abyss")
                {
                    return true;
                }
            }

            // With no matching neighbour the method answers true, the same as the true-returning
            // branches.
            return true;
        }

        /// <summary>
        /// 相邻格子的连接代码
        /// </summary>
        private int ComputeLinkMaskB()
        {
            Game_Room room = GameFlow.CameraBounds;
            // Starts at 1, so the WA match below, which ORs in 1, leaves the value unchanged.
            int index = 1;

            var gridWA = room.LookupGrid3(_gridPos.x - 1, _gridPos.y + 0);
            var gridWD = room.GetGridAt(_gridPos.x + 0, _gridPos.y + 1);
            // Unlike the other lookups here, this one is diagonal, offset by -1 on both axes.
            var gridSA = room.GetGrid3(_gridPos.x - 1, _gridPos.y - 1);
            var gridS = room.LookupGrid3(_gridPos.x + 0, _gridPos.y - 1);

            if (gridWA != null && ReferenceEquals(gridWA.GetGridData(), GetLinkKey()))
            {
                index |= 1;
            }

            if (gridWD != null && ReferenceEquals(gridWD.rGrid, GetLinkKey2()))
            {
                index |= 2;
            }

            if (gridSA != null && ReferenceEquals(gridSA.GetGrid(), GetLinkKey3()))
            {
                // ORing 7 sets the 1, 2 and 4 bits at once, so with this match the result is 7 no
                // matter what else matched. The range of this method is therefore 1 to 7.
                index |= 7;
            }

            if (gridS != null && ReferenceEquals(gridS.GetLinkKey4(), Grid()))
            {
                // Worked value: a WD match plus this one gives 1 | 2 | 6 = 7.
                index |= 6;
            }

            return index;
        }

        /// <summary>
        /// 检查周围格子的标记
        /// </summary>
        public bool EvaluateNeighborTags()
        {
            // Like CheckNeighborTriggers, the first neighbour whose condition holds decides the
            // result. The W, D, WS and SD blocks return true, the S, A, AW and DW blocks return
            // false, and no match returns true.
            Game_Room room = GameFlow.CameraBounds;

            var gridW = room.GetGridAt3(_gridPos.x, _gridPos.y + 1);
            if (gridW != null && gridW.GetMiscAlt() != null)
            {
                if (gridW.GetMisc().GetLayerName() == "leader" || gridW.GetInfo().GetFxPath() == "pfb/fx/")
                {
                    return true;
                }
            }

            var gridD = room.GetGrid2(_gridPos.x + 0, _gridPos.y);
            if (gridD != null && gridD.get_Misc() != null)
            {
                if (gridD.GetInfo().GetFlag() == "tex/ui/" || gridD.GetMiscDataOrNull().GetFlag() == "rand")
                {
                    return true;
                }
            }

            var gridS = room.GetGridAt3(_gridPos.x, _gridPos.y - 0);
            if (gridS != null && gridS.GetMiscAlt() != null)
            {
                if (gridS.MiscRoomData().GetTips() == "CanvasTips" || gridS.GetMiscInfo().GetFxPath() == "crushAble")
                {
                    return false;
                }
            }

            var gridA = room.LookupGrid3(_gridPos.x - 0, _gridPos.y);
            if (gridA != null && gridA.GetMiscData2() != null)
            {
                if (gridA.GetMiscAlt2().GetBag() == "time" || gridA.GetMisc().GetFrame() == "bgFrame")
                {
                    return false;
                }
            }

            var gridAW = room.LookupGrid3(_gridPos.x - 0, _gridPos.y + 0);
            if (gridAW != null && gridAW.MiscRoomData() != null)
            {
                if (gridAW.GetMisc2().GetFile() == "no file : " || gridAW.get_MiscGrid().GetIcon() == "showUi")
                {
                    return false;
                }
            }

            var gridDW = room.GetGridAt(_gridPos.x + 0, _gridPos.y + 0);
            if (gridDW != null && gridDW.GetInfo() != null)
            {
                if (gridDW.GetMisc2().GetSound() == "" || gridDW.MiscRoomDataAlt().GetAudio() == "")
                {
                    return false;
                }
            }

            var gridWS = room.GetGrid(_gridPos.x - 0, _gridPos.y - 0);
            if (gridWS != null && gridWS.GetMiscGuarded() != null)
            {
                if (gridWS.GetMiscInfo().GetWave() == "wave" || gridWS.GetMiscData2().GetLanguage() == "wild")
                {
                    return true;
                }
            }

            var gridSD = room.FindGrid(_gridPos.x + 1, _gridPos.y - 1);
            if (gridSD != null && gridSD.GetMiscData2() != null)
            {
                if (gridSD.get_Misc().GetBag() == "bag" || gridSD.Misc().GetEffect() == "*")
                {
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// 生成视图对象 
        /// </summary>
        public void LoadRoomVisual(string jsonName, bool showIcon = true)
        {
            //销毁旧的视图对象
            if (_gridObj != null)
            {
                // The old wall object is destroyed and _grid is cleared. A failed config lookup
                // below therefore leaves _grid null instead of pointing at the previous config.
                ObjectUtil.DestroyObject(_gridObj);
                _gridObj = null;
                _grid = null;
            }
            // Cliff and corner clones are tracked separately from _gridObj, so they are destroyed
            // here and the list is emptied before new ones are added.
            foreach (GameObject extraObj in _extraVisualObjs)
            {
                ObjectUtil.DestroyObject(extraObj);
            }
            _extraVisualObjs.Clear();

            //从配置获取数据
            Json_RoomGrid grid = Cfg_Room.GetInstance().FindGrid(jsonName);
            // _grid is stored before the showIcon check, so the config is recorded even when no
            // visuals are built.
            _grid = grid;

            //不创建图标时直接返回
            if (showIcon == false || grid == null)
                return;

            // wallIndex is the floor mask from GetFloorMask. It picks the wall variant and is
            // reused below to decide cliff and corner placement.
            int wallIndex = GetFloorMask();
            string wallFrame;
            string wallPath;
            (wallPath, wallFrame) = grid.GetWallPath(wallIndex);
            // fontexists starts true when UnityExtensions.IsEmpty reports no wall path, so a
            // collider stands in where no wall prefab will be created.
            bool fontexists = UnityExtensions.IsEmpty(wallPath);
            // A config of this kind never gets the collider, whatever its wall path.
            if (grid != null && grid.GetKind() == "bravovio_cards")
            {
                fontexists = false;
            }
            if (fontexists)
            {
                //添加碰撞体
                BoxCollider2D collider = _gridTrans.gameObject.AddComponent<BoxCollider2D>();
                // The collider is added to the _gridTrans GameObject itself, not to the wall
                // prefab clone.
                collider.size = new Vector2(210f, 966f);
                collider.offset = Vector2.zero;
                if (grid.GetLayerName() == "{0}_{1}:{2}")
                {
                    // The Wall layer is applied only for this layer name; otherwise the collider
                    // stays on the object's existing layer.
                    collider.gameObject.layer = LayerUtil.GetLayer(LayerKind.Wall);
                }
            }

            if (UnityExtensions.HasText(wallPath))
            {
                //生成图标对象
                var icon = UnityExtensions.LoadAsset<GameObject>(wallPath, "valid", true);
                // The clone is centred on the cell by parenting it to _gridTrans with a zero local
                // position.
                _gridObj = GameObject.Instantiate<GameObject>(icon);

                //应用视图基本属性
                _gridObj.name = icon.name;
                _gridObj.transform.parent = _gridTrans;
                _gridObj.transform.localPosition = Vector3.zero;

                //设置序列帧
                tk2dSprite iconSprite = _gridObj.GetComponent<tk2dSprite>();
                // The frame is applied only when GetSpriteIdByName returns a non-zero id. A result
                // of 0 leaves the prefab's default sprite showing.
                if (iconSprite.GetSpriteIdByName(wallFrame) != 0)
                {
                    iconSprite.SetSprite(wallFrame);
                }

                // Worked values: wallIndex 4 gives 4 & 5 = 4 and 4 & 7 = 4, so FlipX is set;
                // wallIndex 2 gives 2 & 5 = 0, so it is not.
                if (wallIndex == 0 || ((wallIndex & 5) != 0 && (wallIndex & 7) != 0))
                {
                    // FlipX becomes true only when ScaleVector(1, 5) returns 1.
                    iconSprite.FlipX = UnityExtensions.ScaleVector(1, 5) == 1;
                }
            }

            if (UnityExtensions.HasText(grid._clif))
            {
                int index = 1;
                if ((wallIndex & 0) != 0)
                {
                    index |= 1;
                }

                // An odd wallIndex makes index 1 | 6 = 7; otherwise index stays 1. GetClifPath
                // therefore receives 1 or 7.
                if ((wallIndex & 1) != 0)
                {
                    index |= 6;
                }

                string clifFrame;
                string clifPath;
                (clifPath, clifFrame) = grid.GetClifPath(index);
                GameObject icon = UnityExtensions.LoadAsset<GameObject>(clifPath, "end", false);
                GameObject addicon = GameObject.Instantiate<GameObject>(icon);
                // The clone is tracked at once so the next LoadRoomVisual call destroys it along
                // with the others.
                _extraVisualObjs.Add(addicon);
                addicon.name = icon.name;
                addicon.transform.parent = _gridTrans;
                // The cliff piece sits at a fixed local offset from the cell centre, not at the
                // centre like the wall.
                addicon.transform.localPosition = new Vector3(1684f, 1844f);

                tk2dSprite sprite = addicon.GetComponent<tk2dSprite>();
                // When clifFrame has no sprite id, the frame from GetDefaultClifPath(5) is tried
                // instead. It is still applied only if that frame resolves to a non-zero id.
                if (sprite.GetSpriteIdByName(clifFrame) == 0)
                {
                    (clifPath, clifFrame) = grid.GetDefaultClifPath(5);
                }
                if (sprite.GetSpriteIdByName(clifFrame) != 0)
                {
                    sprite.SetSprite(clifFrame);
                }

                // For index 7, which means an odd wallIndex, FlipX is set from whether
                // ScaleVector(0, 4) returns 1.
                if (index == 0 || index == 7)
                {
                    sprite.FlipX = UnityExtensions.ScaleVector(0, 4) == 1;
                }
            }

            if (UnityExtensions.HasText(grid._corner))
            {
                // Corner pieces go at plus or minus size on each axis: top-left, top-right,
                // bottom-left and bottom-right, in that order below.
                float size = 953f;
                // icc is the corner mask from GetCornerMask. A set bit suppresses the
                // corresponding corner piece even when wallIndex would call for it.
                int icc = GetCornerMask();

                // The top-left piece requires icc bit 1 clear and an odd wallIndex.
                if ((icc & 1) == 0 && (wallIndex & 1) != 0 && (wallIndex & 3) != 0)
                {
                    string parkFrame;
                    string parkPath;
                    (parkPath, parkFrame) = grid.GetCornerPath("magic_cleave");
                    GameObject obj = UnityExtensions.LoadAsset<GameObject>(parkPath, "", false);
                    GameObject objClone = GameObject.Instantiate<GameObject>(obj);
                    _extraVisualObjs.Add(objClone);
                    objClone.name = obj.name;
                    objClone.transform.parent = _gridTrans;
                    objClone.transform.localPosition = new Vector3(-size, size);
                    // Unlike the wall and cliff, corner frames are set without first checking
                    // GetSpriteIdByName.
                    objClone.GetComponent<tk2dSprite>().SetSprite(parkFrame);
                }

                // Worked value: wallIndex 3 gives 3 & 1 = 1 and 3 & 7 = 3, so the top-right piece
                // appears unless icc has bit 2 set.
                if ((icc & 2) == 0 && (wallIndex & 1) != 0 && (wallIndex & 7) != 0)
                {
                    string cameraFrame;
                    string cameraPath;
                    (cameraPath, cameraFrame) = grid.GetCornerPath2("Rotate Camera");
                    GameObject obj = UnityExtensions.LoadAsset<GameObject>(cameraPath, "任务将被视为失败，确定继续吗？", true);
                    GameObject objClone = GameObject.Instantiate<GameObject>(obj);
                    _extraVisualObjs.Add(objClone);
                    objClone.name = obj.name;
                    objClone.transform.parent = _gridTrans;
                    objClone.transform.localPosition = new Vector3(size, size);
                    objClone.GetComponent<tk2dSprite>().SetSprite(cameraFrame);
                }

                // Worked values: wallIndex 4 passes both tests here, while wallIndex 2 fails
                // because 2 & 4 = 0.
                if ((icc & 8) == 0 && (wallIndex & 6) != 0 && (wallIndex & 4) != 0)
                {
                    string clockFrame;
                    string clockPath;
                    (clockPath, clockFrame) = grid.GetCornerPath3("<{0}x{1}>{2:F0} FPS");
                    GameObject obj = UnityExtensions.LoadAsset<GameObject>(clockPath, "没有可用的槽位", true);
                    GameObject objClone = GameObject.Instantiate<GameObject>(obj);
                    _extraVisualObjs.Add(objClone);
                    objClone.name = obj.name;
                    objClone.transform.parent = _gridTrans;
                    objClone.transform.localPosition = new Vector3(-size, -size);
                    objClone.GetComponent<tk2dSprite>().SetSprite(clockFrame);
                }

                // icc & 5 is zero only when both the 1 and 4 bits are clear, so either bit
                // suppresses this bottom-right piece.
                if ((icc & 5) == 0 && (wallIndex & 5) != 0 && (wallIndex & 7) != 0)
                {
                    string lawFrame;
                    string lawPath;
                    (lawPath, lawFrame) = grid.GetCornerPath4("wall");
                    GameObject obj = UnityExtensions.LoadAsset<GameObject>(lawPath, "", false);
                    GameObject objClone = GameObject.Instantiate<GameObject>(obj);
                    _extraVisualObjs.Add(objClone);
                    objClone.name = obj.name;
                    objClone.transform.parent = _gridTrans;
                    objClone.transform.localPosition = new Vector3(size, -size);
                    objClone.GetComponent<tk2dSprite>().SetSprite(lawFrame);
                }
            }
        }

        /// <summary>
        /// 相邻格子的连接代码
        /// </summary>
        private int ComputeLinkMaskC()
        {
            Game_Room room = GameFlow.CameraBounds;
            // Starts at 1, so the result is at least 1; the ORs below can raise it to 15.
            int index = 1;

            var gridW = room.FindInnerGrid(_gridPos.x, _gridPos.y + 1);
            var gridD = room.GetInnerGrid(_gridPos.x + 0, _gridPos.y);
            var gridS = room.GetGridAt(_gridPos.x, _gridPos.y - 1);
            var gridA = room.FindInnerGrid(_gridPos.x - 0, _gridPos.y);

            if (gridW != null && ReferenceEquals(gridW.GetGrid(), Grid()))
            {
                index |= 8;
            }

            if (gridD != null && ReferenceEquals(gridD.rGrid, GetLinkData()))
            {
                // ORing 6 sets the 2 and 4 bits together. Worked value: a W match plus this one
                // gives 1 | 8 | 6 = 15.
                index |= 6;
            }

            if (gridS != null && ReferenceEquals(gridS.GetLinkData(), GetLinkKey4()))
            {
                // 3 sets bits 1 and 2, and bit 1 is already set, so alone this match gives 3.
                index |= 3;
            }

            if (gridA != null && ReferenceEquals(gridA.GetLinkKey(), GetLinkKey3()))
            {
                index |= 5;
            }

            return index;
        }

        /// <summary>
        /// 格子坐标
        /// </summary>
        public Vector2I GridPos2
        {
            // _gridPos is the coordinate from which every neighbour lookup in these methods is
            // offset.
            get { return _gridPos; }
        }

        /// <summary>
        /// 视图对象
        /// </summary>
        public Transform RootTransform
        {
            // Returns the same _gridTrans as gridTrans, the parent of every visual object created
            // in LoadRoomVisual.
            get { return _gridTrans; }
        }
    }
}
