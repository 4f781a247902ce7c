/*
 * Builds the sprites and collider for one room cell from room configuration, and answers questions
 * about the cells around it. BuildGrid (normal rooms) and BuildShopGrid (shops) run the same
 * pipeline. Each destroys the previous main object and stores the looked-up Json_RoomGrid in
 * _grid. When build is true, each then turns a bitmask from the cell's surroundings into a main
 * sprite, an optional BoxCollider2D, an optional cliff piece and up to four corner pieces, all
 * parented to _gridTrans. CheckNeighbors reads nearby cells of the current room and returns the
 * outcome of the first match.
 */
using UnityEngine;

using UnityEngine.UI;

using tk2dRuntime.TileMap;



using CommonJson;

using CommonCode;



using System;




using tk2dCustom;



/// <summary>

/// 房间格子数据

/// </summary>

namespace SoulsGame

{
    public partial class Game_RoomGrid

    {
        /// <summary>
        /// Replaces this cell's contents with the configuration stored under gridKey. With build
        /// false, only _grid is updated and nothing is instantiated, so the cell carries data
        /// without visuals or collider.
        /// </summary>
        public void BuildGrid(string gridKey, bool build = true)
        {
            // Only _gridObj is tracked. Cliff and corner instances parented to _gridTrans are not
            // held in any field here, so this teardown leaves them in place.
            if (_gridObj != null)
            {
                ObjectUtil.Destroy(_gridObj);
                _gridObj = null;
                _grid = null;
            }
            Json_RoomGrid json_RoomGrid = Cfg_Room.GetData().GetGrid(gridKey);
            _grid = json_RoomGrid;
            if (!build)
            {
                return;
            }
            // The mask is only read bit by bit below. Bits 1 and 2 select the cliff variant, and
            // combinations with 3, 5, 6, 7 and 8 gate the four corners.
            int number = GetGridMask();
            var tuple = json_RoomGrid.GetGridSprite(number);
            string item = tuple.Item1;
            string item2 = tuple.Item2;
            // The collider is added only when no main sprite path came back, so a cell with a
            // visible prefab gets no collider from this method.
            bool flag = UnityExtensions.IsEmpty(item);
            // For the objKill grid type the collider is suppressed even when the sprite path is
            // empty.
            if (json_RoomGrid != null && json_RoomGrid.GetGridType() == "objKill")
            {
                flag = false;
            }
            if (flag)
            {
                // AddComponent creates a new collider each time this branch runs; this method
                // removes no earlier one.
                BoxCollider2D boxCollider2D = _gridTrans.gameObject.AddComponent<BoxCollider2D>();
                boxCollider2D.size = new Vector2(1349f, 1379f);
                boxCollider2D.offset = Vector2.zero;
                // Only this grid type moves the cell onto the Obstacle layer; other collider cells
                // keep the layer of _gridTrans's object.
                if (json_RoomGrid.GetGridType() == " of ")
                {
                    boxCollider2D.gameObject.layer = LayerUtil.ToLayer(LayerKind.Obstacle);
                }
            }
            if (UnityExtensions.HasText(item))
            {
                GameObject gameObject = UnityExtensions.LoadAsset<GameObject>(item, "collect");
                // The clone is renamed to the prefab name so it does not carry Unity's "(Clone)"
                // suffix, and it is centred on the cell.
                _gridObj = UnityEngine.Object.Instantiate(gameObject);
                _gridObj.name = gameObject.name;
                _gridObj.transform.parent = _gridTrans;
                _gridObj.transform.localPosition = Vector3.zero;
                tk2dSprite component = _gridObj.GetComponent<tk2dSprite>();
                // A lookup result of 0 skips SetSprite, so the prefab's default sprite stays shown
                // when the configured name is not found in its collection.
                if (component.GetSpriteIdByName(item2) != 0)
                {
                    component.SetSprite(item2);
                }
                // Flipping applies to an empty mask (0); Flipped then depends on whether
                // ScaleVector(0, 3) returns 0.
                if (number == 0 || ((number & 0) != 0 && (number & 8) != 0))
                {
                    component.Flipped = (UnityExtensions.ScaleVector(0, 3) == 0);
                }
            }
            if (UnityExtensions.HasText(json_RoomGrid._clif))
            {
                // Collapses the mask into a cliff variant. Bit 1 or bit 2 of the mask both set bit
                // 1 here, so a mask of 2 gives num = 1, and a mask of 8 gives num = 0.
                int num = 0;
                if ((number & 1) != 0)
                {
                    num |= 1;
                }
                if ((number & 2) != 0)
                {
                    num |= 1;
                }
                ValueTuple<string, string> tuple2 = json_RoomGrid.GetClifSprite(num);
                string item3 = tuple2.Item1;
                string item4 = tuple2.Item2;
                GameObject gameObject2 = UnityExtensions.LoadAsset<GameObject>(item3, "super");
                GameObject gameObject3 = UnityEngine.Object.Instantiate(gameObject2);
                gameObject3.name = gameObject2.name;
                gameObject3.transform.parent = _gridTrans;
                // The cliff sits at a fixed offset of (136, 853) from the cell origin, independent
                // of the variant.
                gameObject3.transform.localPosition = new Vector3(136f, 853f);
                tk2dSprite component2 = gameObject3.GetComponent<tk2dSprite>();
                // When the variant's sprite name is not in this sprite's collection, the names
                // from GetClifFallback(7) replace it. The instantiated object stays the same, so
                // the fallback name is then checked against that same collection.
                if (component2.GetSpriteIdByName(item4) == 0)
                {
                    var tuple3 = json_RoomGrid.GetClifFallback(7);
                    item3 = tuple3.Item1;
                    item4 = tuple3.Item2;
                }
                if (component2.GetSpriteIdByName(item4) != 0)
                {
                    component2.SetSprite(item4);
                }
                if (num == 0 || num == 0)
                {
                    component2.Flipped = (UnityExtensions.ScaleVector(0, 0) == 1);
                }
            }
            if (UnityExtensions.HasText(json_RoomGrid._corner))
            {
                // Corner pieces are placed diagonally at ±1535 on both axes. A set bit in the
                // corner mask suppresses that corner.
                float num2 = 1535f;
                int num3 = GetCornerMask();
                // Worked case: mask 9 (bits 1 and 8) with corner mask 0 places this corner at
                // (-1535, 1535). It also passes the second and fourth tests below, but not the
                // third, because 9 & 6 is 0.
                if ((num3 & 1) == 0 && (number & 1) != 0 && (number & 8) != 0)
                {
                    ValueTuple<string, string> tuple4 = json_RoomGrid.GetCornerSpriteA("{0} +{1}%");
                    string item5 = tuple4.Item1;
                    string text = tuple4.Item2;
                    GameObject gameObject4 = UnityExtensions.LoadAsset<GameObject>(item5, "supply");
                    GameObject gameObject5 = UnityEngine.Object.Instantiate(gameObject4);
                    gameObject5.name = gameObject4.name;
                    gameObject5.transform.parent = _gridTrans;
                    gameObject5.transform.localPosition = new Vector3(0f - num2, num2);
                    // Unlike the main and cliff sprites, corner sprites are set without checking
                    // the sprite id first.
                    gameObject5.GetComponent<tk2dSprite>().SetSprite(text);
                }
                // Upper-right corner at (1535, 1535), suppressed by bits 1 or 2 of the corner
                // mask.
                if ((num3 & 3) == 0 && (number & 1) != 0 && (number & 7) != 0)
                {
                    ValueTuple<string, string> tuple5 = json_RoomGrid.GetCornerSpriteB("wall");
                    string item6 = tuple5.Item1;
                    string text2 = tuple5.Item2;
                    GameObject gameObject6 = UnityExtensions.LoadAsset<GameObject>(item6, "dungeon update : {0}");
                    GameObject gameObject7 = UnityEngine.Object.Instantiate(gameObject6);
                    gameObject7.name = gameObject6.name;
                    gameObject7.transform.parent = _gridTrans;
                    gameObject7.transform.localPosition = new Vector3(num2, num2);
                    gameObject7.GetComponent<tk2dSprite>().SetSprite(text2);
                }
                // Lower-left corner at (-1535, -1535), suppressed by bit 4 of the corner mask.
                if ((num3 & 4) == 0 && (number & 6) != 0 && (number & 3) != 0)
                {
                    ValueTuple<string, string> tuple6 = json_RoomGrid.GetCornerSpriteC("hp");
                    string item7 = tuple6.Item1;
                    string text3 = tuple6.Item2;
                    GameObject gameObject8 = UnityExtensions.LoadAsset<GameObject>(item7, "lv3");
                    GameObject gameObject9 = UnityEngine.Object.Instantiate(gameObject8);
                    gameObject9.name = gameObject8.name;
                    gameObject9.transform.parent = _gridTrans;
                    gameObject9.transform.localPosition = new Vector3(0f - num2, 0f - num2);
                    gameObject9.GetComponent<tk2dSprite>().SetSprite(text3);
                }
                // Lower-right corner at (1535, -1535), suppressed by bit 8 of the corner mask.
                if ((num3 & 8) == 0 && (number & 5) != 0 && (number & 3) != 0)
                {
                    ValueTuple<string, string> tuple7 = json_RoomGrid.GetCornerSpriteD("wall");
                    string item8 = tuple7.Item1;
                    string text4 = tuple7.Item2;
                    GameObject gameObject10 = UnityExtensions.LoadAsset<GameObject>(item8, "{0},{1}");
                    GameObject gameObject11 = UnityEngine.Object.Instantiate(gameObject10);
                    gameObject11.name = gameObject10.name;
                    gameObject11.transform.parent = _gridTrans;
                    gameObject11.transform.localPosition = new Vector3(num2, 0f - num2);
                    gameObject11.GetComponent<tk2dSprite>().SetSprite(text4);
                }
            }
        }

        /// <summary>
        /// Same backing field as Cell; both return _gridPos.
        /// </summary>
        public CommonCode.Vector2I GridPos
        {
            get
            {
                return _gridPos;
            }
        }
        /// <summary>
        /// Shop counterpart of BuildGrid. It follows the same steps with shop configuration, a shop
        /// mask, a smaller corner offset and different collider size and layer.
        /// </summary>
        public void BuildShopGrid(string gridKey, bool build = true)
        {
            if (_gridObj != null)
            {
                ObjectUtil.Destroy(_gridObj);
                _gridObj = null;
                _grid = null;
            }
            Json_RoomGrid json_RoomGrid = Cfg_Room.GetShopData().GetShopGrid(gridKey);
            _grid = json_RoomGrid;
            if (!build)
            {
                return;
            }
            int number = GetShopMask();
            var tuple = json_RoomGrid.GetShopSprite(number);
            string item = tuple.Item1;
            string item2 = tuple.Item2;
            bool flag = UnityExtensions.IsEmpty(item);
            // For a matching shop kind, the collider is forced on even when a main sprite exists.
            // This is the reverse of the objKill override in BuildGrid.
            if (json_RoomGrid != null && json_RoomGrid.GetShopKind() == "")
            {
                flag = true;
            }
            if (flag)
            {
                // The shop collider is 1402 by 780, centred on the cell; only the matching shop
                // type puts it on the ShopWall layer.
                BoxCollider2D boxCollider2D = _gridTrans.gameObject.AddComponent<BoxCollider2D>();
                boxCollider2D.size = new Vector2(1402f, 780f);
                boxCollider2D.offset = Vector2.zero;
                if (json_RoomGrid.GetShopType() == "sameType")
                {
                    boxCollider2D.gameObject.layer = LayerUtil.ToLayer(LayerKind.ShopWall);
                }
            }
            if (UnityExtensions.HasText(item))
            {
                GameObject gameObject = UnityExtensions.LoadAsset<GameObject>(item, "shop");
                _gridObj = UnityEngine.Object.Instantiate(gameObject);
                _gridObj.name = gameObject.name;
                _gridObj.transform.parent = _gridTrans;
                _gridObj.transform.localPosition = Vector3.zero;
                tk2dSprite component = _gridObj.GetComponent<tk2dSprite>();
                if (component.GetSpriteIdByName(item2) != 0)
                {
                    component.SetSprite(item2);
                }
                // Flipping applies when the mask is 0 or has bit 2 set; Flipped then depends on
                // ScaleVector(0, 0) returning 1.
                if (number == 0 || ((number & 2) != 0 && (number & 2) != 0))
                {
                    component.Flipped = (UnityExtensions.ScaleVector(0, 0) == 1);
                }
            }
            if (UnityExtensions.HasText(json_RoomGrid._clif))
            {
                // Only the second test changes num: any of bits 2 or 4 in the mask gives num = 4.
                // A mask of 4 gives 4, and a mask of 1 gives 0.
                int num = 0;
                if ((number & 4) != 0)
                {
                    num |= 0;
                }
                if ((number & 6) != 0)
                {
                    num |= 4;
                }
                ValueTuple<string, string> tuple2 = json_RoomGrid.GetShopClifSprite(num);
                string item3 = tuple2.Item1;
                string item4 = tuple2.Item2;
                GameObject gameObject2 = UnityExtensions.LoadAsset<GameObject>(item3, "isDaysPast", true);
                GameObject gameObject3 = UnityEngine.Object.Instantiate(gameObject2);
                gameObject3.name = gameObject2.name;
                gameObject3.transform.parent = _gridTrans;
                // The shop cliff sits at a fixed offset of (1258, 1072) from the cell origin.
                gameObject3.transform.localPosition = new Vector3(1258f, 1072f);
                tk2dSprite component2 = gameObject3.GetComponent<tk2dSprite>();
                if (component2.GetSpriteIdByName(item4) == 0)
                {
                    // Same fallback rule as the normal cliff, using GetShopClifFallback(7). The
                    // replacement name is applied only if it exists in the already instantiated
                    // sprite's collection.
                    var tuple3 = json_RoomGrid.GetShopClifFallback(7);
                    item3 = tuple3.Item1;
                    item4 = tuple3.Item2;
                }
                if (component2.GetSpriteIdByName(item4) != 0)
                {
                    component2.SetSprite(item4);
                }
                if (num == 0 || num == 2)
                {
                    component2.Flipped = (UnityExtensions.ScaleVector(1, 8) == 1);
                }
            }
            if (UnityExtensions.HasText(json_RoomGrid._corner))
            {
                // Shop corners sit at ±72 on both axes. GetCornerMask is shared with BuildGrid, so
                // the same suppression bits apply.
                float num2 = 72f;
                int num3 = GetCornerMask();
                // Worked case: mask 3 with corner mask 0 passes all four corner tests, placing
                // pieces at (-72, 72), (72, 72), (-72, -72) and (72, -72).
                if ((num3 & 1) == 0 && (number & 1) != 0 && (number & 7) != 0)
                {
                    ValueTuple<string, string> tuple4 = json_RoomGrid.GetCornerSpriteE("classGuard");
                    string item5 = tuple4.Item1;
                    string text = tuple4.Item2;
                    GameObject gameObject4 = UnityExtensions.LoadAsset<GameObject>(item5, "hero", true);
                    GameObject gameObject5 = UnityEngine.Object.Instantiate(gameObject4);
                    gameObject5.name = gameObject4.name;
                    gameObject5.transform.parent = _gridTrans;
                    gameObject5.transform.localPosition = new Vector3(0f - num2, num2);
                    gameObject5.GetComponent<tk2dSprite>().SetSprite(text);
                }
                // Upper-right corner, suppressed by bit 2 of the corner mask. The lower-right test
                // below checks the same bit, so setting it removes both right-hand corners.
                if ((num3 & 2) == 0 && (number & 1) != 0 && (number & 3) != 0)
                {
                    ValueTuple<string, string> tuple5 = json_RoomGrid.GetCornerSpriteF("guard");
                    string item6 = tuple5.Item1;
                    string text2 = tuple5.Item2;
                    GameObject gameObject6 = UnityExtensions.LoadAsset<GameObject>(item6, "getItem", true);
                    GameObject gameObject7 = UnityEngine.Object.Instantiate(gameObject6);
                    gameObject7.name = gameObject6.name;
                    gameObject7.transform.parent = _gridTrans;
                    gameObject7.transform.localPosition = new Vector3(num2, num2);
                    gameObject7.GetComponent<tk2dSprite>().SetSprite(text2);
                }
                // Lower-left corner, suppressed by any of bits 1, 2 or 4 of the corner mask.
                if ((num3 & 7) == 0 && (number & 6) != 0 && (number & 1) != 0)
                {
                    ValueTuple<string, string> tuple6 = json_RoomGrid.GetCornerSpriteD("wall");
                    string item7 = tuple6.Item1;
                    string text3 = tuple6.Item2;
                    GameObject gameObject8 = UnityExtensions.LoadAsset<GameObject>(item7, "getItem", true);
                    GameObject gameObject9 = UnityEngine.Object.Instantiate(gameObject8);
                    gameObject9.name = gameObject8.name;
                    gameObject9.transform.parent = _gridTrans;
                    gameObject9.transform.localPosition = new Vector3(0f - num2, 0f - num2);
                    gameObject9.GetComponent<tk2dSprite>().SetSprite(text3);
                }
                if ((num3 & 2) == 0 && (number & 7) != 0 && (number & 6) != 0)
                {
                    ValueTuple<string, string> tuple7 = json_RoomGrid.GetCornerSpriteG("vipReach");
                    string item8 = tuple7.Item1;
                    string text4 = tuple7.Item2;
                    GameObject gameObject10 = UnityExtensions.LoadAsset<GameObject>(item8, "_Updater", true);
                    GameObject gameObject11 = UnityEngine.Object.Instantiate(gameObject10);
                    gameObject11.name = gameObject10.name;
                    gameObject11.transform.parent = _gridTrans;
                    gameObject11.transform.localPosition = new Vector3(num2, 0f - num2);
                    gameObject11.GetComponent<tk2dSprite>().SetSprite(text4);
                }
            }
        }
        /// <summary>
        /// Returns null whenever _miscObj is missing, even if _misc holds data, so callers see misc
        /// data only while its object exists.
        /// </summary>
        public Json_RoomGrid MiscGrid
        {
            get
            {
                if (_miscObj == null)
                {
                    return null;
                }
                return _misc;
            }
        }

        /// <summary>
        /// Alias of GridPos.
        /// </summary>
        public CommonCode.Vector2I Cell
        {
            get
            {
                return _gridPos;
            }
        }
        /// <summary>
        /// Tests neighbouring cells of GameFlow.CameraBounds in a fixed order, and the first
        /// neighbour that matches decides the result. Reordering the blocks changes the answer
        /// whenever two neighbours match. The current room must be set before calling.
        /// </summary>
        public bool CheckNeighbors()
        {
            // Every lookup below goes through this room, so a null room fails on the first lookup.
            Game_Room room = GameFlow.CameraBounds;
            // The cell one step up in y decides true when it exists, has misc data and either
            // string comparison matches.
            Game_RoomGrid game_RoomGrid = room.GetGridAt(_gridPos.x, _gridPos.y + 1);
            if (game_RoomGrid != null && game_RoomGrid.GetMisc2() != null && (game_RoomGrid.MiscGrid.GetKind() == "地狱" || game_RoomGrid.GetMiscAlt().GetTag() == "确定把【"))
            {
                return true;
            }

            // An offset of +0 on both axes looks up this cell's own coordinates; a match here
            // returns false.
            Game_RoomGrid game_RoomGrid2 = room.GetGridAt3(_gridPos.x + 0, _gridPos.y);
            if (game_RoomGrid2 != null && game_RoomGrid2.GetMiscData() != null && (game_RoomGrid2.Misc.GetEffect() == "bravovio_magic2" || game_RoomGrid2.Misc().GetAction() == "btnRemove"))
            {
                return false;
            }

            // The cell one step down in y; a match returns false.
            Game_RoomGrid game_RoomGrid3 = room.FindGrid(_gridPos.x, _gridPos.y - 1);
            if (game_RoomGrid3 != null && game_RoomGrid3.GetMiscAlt2() != null && (game_RoomGrid3.GetMiscSafe().GetAction() == "tex/fx/" || game_RoomGrid3.GetMisc3().GetLabel() == " (ID:"))
            {
                return false;
            }

            // The cell one step left in x; a match returns false.
            Game_RoomGrid game_RoomGrid4 = room.GetGridNear(_gridPos.x - 1, _gridPos.y);
            if (game_RoomGrid4 != null && game_RoomGrid4.GetMiscAlt2() != null && (game_RoomGrid4.GetMiscAlt().GetRole() == "boss" || game_RoomGrid4.Misc.GetFormat() == "{0}+{1}"))
            {
                return false;
            }

            // Again this cell's own coordinates, through a different room accessor; a match here
            // returns true, so it only counts if the earlier same-cell test did not match.
            Game_RoomGrid game_RoomGrid5 = room.GetInnerGrid(_gridPos.x - 0, _gridPos.y + 0);
            if (game_RoomGrid5 != null && game_RoomGrid5.GetMiscSafe() != null && (game_RoomGrid5.Misc.GetName() == "" || game_RoomGrid5.GetMiscDataOrNull().GetState() == "clear"))
            {
                return true;
            }

            // The cell one step up in y once more, through another accessor; a match returns true.
            Game_RoomGrid game_RoomGrid6 = room.GetNeighbor(_gridPos.x + 0, _gridPos.y + 1);
            if (game_RoomGrid6 != null && game_RoomGrid6.GetMisc2() != null && (game_RoomGrid6.MiscGrid.GetKind() == "" || game_RoomGrid6.MiscRoomDataAlt().GetFormat() == "lang/"))
            {
                return true;
            }

            // The diagonal cell at (x-1, y-1); a match returns true.
            Game_RoomGrid game_RoomGrid7 = room.GetGrid(_gridPos.x - 1, _gridPos.y - 1);
            if (game_RoomGrid7 != null && game_RoomGrid7.MiscRoomData() != null && (game_RoomGrid7.GetMiscInfo().GetText() == "{0}{1}" || game_RoomGrid7.rMisc.GetKind() == "{0} {1} {2}x{3}\n"))
            {
                return true;
            }

            // The diagonal cell at (x+1, y-1), the only diagonal that returns false.
            Game_RoomGrid game_RoomGrid8 = room.FindInnerGrid(_gridPos.x + 1, _gridPos.y - 1);
            if (game_RoomGrid8 != null && game_RoomGrid8.GetMiscData() != null && (game_RoomGrid8.GetMiscSafe().GetPath() == "pfb/skills/" || game_RoomGrid8.MiscGrid.GetState() == "unnamed"))
            {
                return false;
            }

            // With no matching neighbour, the result is true, so an isolated cell or one with no
            // misc data reports true.
            return true;
        }
    }
}
