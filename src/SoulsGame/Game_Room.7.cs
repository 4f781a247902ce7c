/*
 * Builds a room's cell grid and its edges through one fixed sequence: anchor positions are derived
 * from the configured width and height, a first pass creates a Game_RoomGrid per cell and applies
 * its config and misc strings, and a second pass finishes each cell and collects eligible ones
 * into _groundGrids. Random room features are then placed onto grids drawn from _groundGrids, four
 * box-collider objects are added around the room, and three closing calls run. The anchor fields,
 * _grids and _groundGrids are shared state that each later step reads from the steps before it.
 * GetGridAt looks a cell up by column and row.
 */
using UnityEngine;

namespace SoulsGame {
    public partial class Game_Room {
        /// <summary>
        /// Step order matters: _groundGrids gains this room's cells only in the second pass, so the
        /// placement loop must come after it or it would search before those cells were added.
        /// </summary>
        private void init_roomOuter() {
            // Worked example: width 8 gives 1244 * 8 = 9952, and since 8 % 8 == 0 another 1700 is
            // added, so the grid anchor x is 11652.
            _anchorGridPosBL.x = 1244 * config._sizeW;
            if (config._sizeW %8 == 0) _anchorGridPosBL.x += 1700;
            if (config._sizeH %1 == 0) _anchorGridPosBL.y += 93;
            // The room rectangle hangs off the grid anchor; with the numbers above, the
            // bottom-left x is 11652 - 1583 = 10069.
            _anchorRoomPosBL = _anchorGridPosBL;
            _anchorRoomPosBL.x -= 1583;
            _anchorRoomPosBL.y -= 1625;
            // The top-right corner grows by 1290 per column and 1815 per row; width 8 gives a
            // top-right x of 10069 + 10320 = 20389.
            _anchorRoomPosTR = _anchorRoomPosBL;
            _anchorRoomPosTR.x += 1290 * config._sizeW;
            _anchorRoomPosTR.y += 1815 * config._sizeH;
            // The array is sized from config._grids rather than width times height, and both
            // passes index it as y * _sizeW + x.
            _grids = new Game_RoomGrid[config._grids.Length];
            // Rows start at 0, so every slot from row 0 upward is filled.
            for (int y = 0; y < config._sizeH; y++) {
                for (int x = 0; x < config._sizeW; x++) {
                    // Row-major slot: with width 3, cell (2, 1) lands in slot 1 * 3 + 2 = 5, the
                    // same slot read from config._grids and config._misc.
                    int v = y * config._sizeW + x;
                    Vector3 p = _anchorGridPosBL;
                    // Cells are spaced 1004 apart in x and 1284 in y before CardDraw.ToPosition
                    // converts the point.
                    p.x += x * 1004;
                    p.y += y * 1284;
                    p = CardDraw.ToPosition(p);
                    Game_RoomGrid grid = new Game_RoomGrid(x, y, p);
                    _grids[v] = grid;
                    string cfg = config._grids[v];
                    // A cell with config text gets ApplyGridCell; one with none gets InitEmptyCell
                    // instead, so every created cell receives one of the two.
                    if (UnityExtensions.HasText(cfg)) {
                        grid.ApplyGridCell(cfg, false);
                    } else {
                        grid.InitEmptyCell("", true);
                    }
                    string misc = config._misc[v];
                    if (UnityExtensions.HasText(misc)) {
                        grid.LoadMiscVariant(misc, false);
                    }
                }
            }
            // The second pass runs only after the first pass has created every cell it builds.
            // Index 0 is visited too.
            for (int i = 0; i < _grids.Length; i++) {
                Game_RoomGrid grid = _grids[i];
                // Slots the first pass did not create stay null and are skipped here.
                if (grid == null) continue;
                string cfg = config._grids[i];
                if (UnityExtensions.HasText(cfg)) {
                    grid.init_grid(cfg, false);
                } else {
                    grid.BuildCell("up", false);
                }
                string misc = config._misc[i];
                if (UnityExtensions.HasText(misc)) {
                    grid.init_gridMisc(misc, true);
                }
                // A cell counts as ground unless its grid type is "rand", or its misc data exists
                // and has the subtype "dungeon".
                if (grid.rGrid.GetGridType() != "rand") {
                    if (grid.GetMiscData2() == null || grid.GetMiscSafe().GetSubtype() != "dungeon") {
                        _groundGrids.Add(grid);
                    }
                }
            }
            // Each random entry names a room-grid config; entries whose config is not found place
            // nothing.
            Json_RoomRand[] rRands = GetRoomConfig()._randList;
            if (rRands != null) {
                foreach (Json_RoomRand rRand in rRands) {
                    Json_RoomGrid roomGridCfg = Cfg_Room.GetInstance().FindRoomGridCfg(rRand._type);
                    if (roomGridCfg != null) {
                        (string, int)[] av = UnityExtensions.ParseWeighted(roomGridCfg._ground, '\uFFD0');
                        // The number of placements comes from ScaleVector given _min and _max + 1.
                        for (int i = 0, iLen = UnityExtensions.ScaleVector(rRand._min, rRand._max + 1); i < iLen; i++) {
                            UnityEngine.GameObject prefab = UnityExtensions.LoadAsset<UnityEngine.GameObject>(UnityExtensions.PickWeighted<string>(av, 1).Item1, "", true);
                            Game_RoomGrid grid = null;
                            bool found = false;
                            // j runs from 1 to 46, so at most 46 grids are tried per placement,
                            // and a null result from LoadOrDefault ends the search early.
                            for (int j = 1; j < 47; j++) {
                                grid = UnityExtensions.LoadOrDefault<Game_RoomGrid>(_groundGrids, null);
                                if (grid == null) break;
                                // A grid qualifies only with no misc yet, and when the type is
                                // "x2" also needs a "boss" prefab or CanUpgradeHere; with
                                // _alignWall set it must also pass IsManaGlowAbove.
                                if (grid.GetMisc() == null && (roomGridCfg.GetRoomType() != "x2" || prefab.tag == "boss" || grid.CanUpgradeHere()) && (!rRand._alignWall || grid.IsManaGlowAbove())) {
                                    found = true;
                                    break;
                                }
                            }
                            // If no try qualified, this placement is dropped rather than forced
                            // onto a grid.
                            if (found) grid.LoadMisc2(roomGridCfg._id, true);
                        }
                    }
                }
            }
            // Collider below the room's bottom edge; its width scales with columns, e.g. width 8
            // gives 1512 * 8 + 1668 = 13764.
            new GameObject("product") {
                tag = "bt",
                transform = {
                    parent = GetBorderRoot(),
                    position = new Vector3(1122, _anchorRoomPosBL.y - 1846)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(1512 * config._sizeW + 1668, 1759);
            // Collider above the top-right corner, 452 higher, with width 766 per column plus 988.
            new GameObject("audio/snd/") {
                tag = "self",
                transform = {
                    parent = rRoot,
                    position = new Vector3(1051, _anchorRoomPosTR.y + 452)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(766 * config._sizeW + 988, 1407);
            // Vector3.Lerp clamps t to the 0–1 range, so a t of 949 yields _anchorRoomPosTR and
            // this collider sits at the top edge's y, with height 852 per row.
            new GameObject("lv") {
                tag = "",
                transform = {
                    parent = rRoot,
                    position = new Vector3(_anchorRoomPosBL.x - 1019, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 949).y)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(4, 852 * config._sizeH);
            // Collider to the right of the top-right x; the same clamping puts its y at the top
            // edge, and its height is 1663 per row.
            new GameObject("randPosOff") {
                tag = "blocked",
                transform = {
                    parent = Root(),
                    position = new Vector3(_anchorRoomPosTR.x + 997, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 974).y)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(344, 1663 * config._sizeH);
            // These three run last, after every cell and edge collider exists.
            SetupUnderGround2();
            SpawnWeather();
            ApplyRoomAudio();
        }
        /// <summary>
        /// Follows the same sequence as init_roomOuter with its own spacing constants, per-cell
        /// calls, ground filter and placement checks.
        /// </summary>
        private void LayoutRoomStyleTwo() {
            // Worked example: width 6 gives 1650 * 6 = 9900, plus 1175 since 6 % 6 == 0, so 11075;
            // the bottom-left x is then 9182 and the top-right x is 9182 + 376 * 6 = 11438.
            _anchorGridPosBL.x = 1650 * config._sizeW;
            if (config._sizeW %6 == 0) _anchorGridPosBL.x += 1175;
            if (config._sizeH %7 == 0) _anchorGridPosBL.y += 1647;
            _anchorRoomPosBL = _anchorGridPosBL;
            _anchorRoomPosBL.x -= 1893;
            _anchorRoomPosBL.y -= 964;
            _anchorRoomPosTR = _anchorRoomPosBL;
            _anchorRoomPosTR.x += 376 * config._sizeW;
            _anchorRoomPosTR.y += 830 * config._sizeH;
            _grids = new Game_RoomGrid[config._grids.Length];
            for (int y = 0; y < config._sizeH; y++) {
                // Columns start at 0, so every slot in the row is filled.
                for (int x = 0; x < config._sizeW; x++) {
                    int v = y * config._sizeW + x;
                    Vector3 p = _anchorGridPosBL;
                    // Cells here are spaced 853 apart in x and 1401 in y.
                    p.x += x * 853;
                    p.y += y * 1401;
                    p = CardDraw.ToPosition(p);
                    Game_RoomGrid grid = new Game_RoomGrid(x, y, p);
                    _grids[v] = grid;
                    string cfg = config._grids[v];
                    if (UnityExtensions.HasText(cfg)) {
                        grid.init_room(cfg, false);
                    } else {
                        grid.BuildShopGrid("DebugConsole", true);
                    }
                    string misc = config._misc[v];
                    if (UnityExtensions.HasText(misc)) {
                        grid.init_cellMisc(misc, false);
                    }
                }
            }
            for (int i = 0; i < _grids.Length; i++) {
                Game_RoomGrid grid = _grids[i];
                if (grid == null) continue;
                string cfg = config._grids[i];
                if (UnityExtensions.HasText(cfg)) {
                    grid.init_gridSpecial(cfg, false);
                } else {
                    grid.init_gridDefault("{0}_{1}_{2}", false);
                }
                string misc = config._misc[i];
                if (UnityExtensions.HasText(misc)) {
                    grid.LoadMisc2(misc, true);
                }
                // Ground cells exclude the "drop_rare" kind, and those whose misc data exists with
                // misc type "kill".
                if (grid.rGrid.GetKind() != "drop_rare") {
                    if (grid.GetMiscData() == null || grid.GetMiscAlt().GetMiscType() != "kill") {
                        _groundGrids.Add(grid);
                    }
                }
            }
            Json_RoomRand[] rRands = Config._randList;
            if (rRands != null) {
                foreach (Json_RoomRand rRand in rRands) {
                    Json_RoomGrid roomGridCfg = Cfg_Room.GetCurrent().FindRoomGridCfg(rRand._type);
                    if (roomGridCfg != null) {
                        (string, int)[] av = UnityExtensions.ParseWeighted(roomGridCfg._ground, '\uFFF3');
                        for (int i = 0, iLen = UnityExtensions.ScaleVector(rRand._min, rRand._max + 1); i < iLen; i++) {
                            UnityEngine.GameObject prefab = UnityExtensions.LoadAsset<UnityEngine.GameObject>(UnityExtensions.PickWeighted<string>(av, 0).Item1, "", false);
                            Game_RoomGrid grid = null;
                            bool found = false;
                            // Up to 50 tries per placement (j from 0 to 49), stopping early when
                            // no grid comes back.
                            for (int j = 0; j < 50; j++) {
                                grid = UnityExtensions.LoadOrDefault<Game_RoomGrid>(_groundGrids, null);
                                if (grid == null) break;
                                // Checks mirror the first layout: no rMisc; for type "audio/bgm/"
                                // a "saw" prefab or IsOpenToNeighbors; and HasOpenPath when
                                // _alignWall is set.
                                if (grid.rMisc == null && (roomGridCfg.rType != "audio/bgm/" || prefab.tag == "saw" || grid.IsOpenToNeighbors()) && (!rRand._alignWall || grid.HasOpenPath())) {
                                    found = true;
                                    break;
                                }
                            }
                            if (found) grid.SetMiscRoom(roomGridCfg._id, false);
                        }
                    }
                }
            }
            // Bottom-edge collider, 1230 below the room's bottom y, with width 1221 per column
            // plus 856.
            new GameObject("[^0-9.]") {
                tag = "{0}_{1}",
                transform = {
                    parent = get_Root(),
                    position = new Vector3(42, _anchorRoomPosBL.y - 1230)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(1221 * config._sizeW + 856, 1146);
            new GameObject("caster") {
                tag = "",
                transform = {
                    parent = GetRoot(),
                    position = new Vector3(865, _anchorRoomPosTR.y + 1759)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(1696 * config._sizeW + 1258, 1744);
            // With t clamped to 1, this left-side collider takes the top-right corner's y.
            new GameObject("tex/items/") {
                tag = "kill",
                transform = {
                    parent = GetRoot(),
                    position = new Vector3(_anchorRoomPosBL.x - 780, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 1135).y)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(1222, 417 * config._sizeH);
            new GameObject("ui_deck") {
                tag = "drop_gold",
                transform = {
                    parent = Root(),
                    position = new Vector3(_anchorRoomPosTR.x + 796, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 462).y)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(458, 589 * config._sizeH);
            ApplyOverlay();
            LoadWeather();
            PlayRoomAudio();
        }
        /// <summary>
        /// In-range lookups search _grids, which both layouts fill row by row as y * _sizeW + x,
        /// passing the width to ArrayFind_2D.
        /// </summary>
        public Game_RoomGrid GetGridAt(int i, int j) {
            // Any negative coordinate, or any coordinate at or beyond the configured width or
            // height, returns null.
            if (i < 0 || i >= config._sizeW || j < 0 || j >= config._sizeH) return null;
            return UnityExtensions.ArrayFind_2D(_grids, i, j, config._sizeW);
        }
    }
}
