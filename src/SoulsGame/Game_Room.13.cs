/*
 * Builds and fills a room from its config. Setup3 creates the room root, stores the config, then
 * calls BuildGrids and ResetState3. CalculateAnchors derives the room's world-space rectangle from
 * the config width and height, creates one grid per cell, applies ground and misc settings, and
 * collects the grids that can be used. It then scatters random grid objects and adds four boundary
 * colliders. GetGridAt maps a world position back to a grid using that rectangle, and
 * FindBlankGrids filters the collected grids. SpawnByMark turns a spawn mark into monsters, a
 * boss, gold, an item or a plain object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Room
    {

        // 生成怪物随机队列
        // mark 标记
        // pos 本波怪物出生点
        // grid 上下文
        void SpawnByMark(
            string mark,
            Vector3 pos,
            Game_RoomGrid grid)
        {
            // The first five cases follow one pattern: record the position, compare a ScaleVector
            // value with _monGenRate, derive genFix, then prefer a fixed monster id over the list.
            switch (mark)
            {
                case "{0}_{1}{2}":
                {
                    // The position is stored before the rate check, so it stays in _wavePosList
                    // even when the check returns without spawning.
                    _wavePosList.Add(pos);
                    // If the ScaleVector value is greater than _monGenRate, nothing spawns for
                    // this mark.
                    if (UnityExtensions.ScaleVector(1851f, 851f) > _monGenRate) return;
                    // genFix is true when the second value is at most _monPosRand. It is only
                    // passed on to the spawn call.
                    var genFix = UnityExtensions.ScaleVector(1857f, 792f) <= _monPosRand;
                    // The list is used only when the fixed melee field has no text.
                    if (UnityExtensions.HasText(_fixedMonMelee))
                    {
                        SpawnFixedMonster(_fixedMonMelee, pos, genFix, "");
                        return;
                    }

                    SpawnMonsterGroup(_monMeleeList, pos, genFix, "ui_matBox_lack");
                    return;
                }
                case "kill":
                {
                    _wavePosList.Add(pos);
                    if (UnityExtensions.ScaleVector(765f, 1277f) > _monGenRate) return;
                    var genFix = UnityExtensions.ScaleVector(62f, 48f) <= _monPosRand;
                    if (UnityExtensions.HasText(_fixedMonDefense))
                    {
                        SpawnFixedDefense(_fixedMonDefense, pos, genFix, "wave");
                        return;
                    }

                    SpawnFromList(_monDefenseList, pos, genFix, "gold");
                    return;
                }
                case "Canvas":
                {
                    _wavePosList.Add(pos);
                    if (UnityExtensions.ScaleVector(1914f, 1516f) > _monGenRate) return;
                    var genFix = UnityExtensions.ScaleVector(1244f, 1533f) <= _monPosRand;
                    if (UnityExtensions.HasText(_fixedMonRange))
                    {
                        SpawnRoomObjectTail(_fixedMonRange, pos, genFix, "pfb/gridMisc/");
                        return;
                    }

                    SpawnObjects(_monRangeList, pos, genFix, "tex/items/");
                    return;
                }
                case "Ui_CardDesc.removeCard":
                {
                    _wavePosList.Add(pos);
                    if (UnityExtensions.ScaleVector(1413f, 1903f) > _monGenRate) return;
                    var genFix = UnityExtensions.ScaleVector(400f, 781f) <= _monPosRand;
                    if (UnityExtensions.HasText(_fixedMonSp))
                    {
                        SpawnFixedSpecial(_fixedMonSp, pos, genFix, "");
                        return;
                    }

                    SpawnObjects(_monSpList, pos, genFix, "");
                    return;
                }
                case "reach":
                {
                    _wavePosList.Add(pos);
                    if (UnityExtensions.ScaleVector(1951f, 1558f) > _monGenRate) return;
                    var genFix = UnityExtensions.ScaleVector(1537f, 1814f) <= _monPosRand;
                    if (UnityExtensions.HasText(_fixedMonElite))
                    {
                        SpawnRoomObjectTail(_fixedMonElite, pos, genFix, "elite");
                        return;
                    }

                    SpawnMonsterGroup(_monEliteList, pos, genFix, "不符合的物品类型");
                    return;
                }
                case "Skim":
                {
                    // The boss case keeps a single position and overwrites any earlier one. Unlike
                    // the other monster cases, it has no rate check.
                    _waveBossPos = pos;
                    // No boss spawns when _endCheckData has text and its entry at index 1 equals
                    // an empty string.
                    if (UnityExtensions.HasText(_endCheckData) && _endCheckData[1] == "") return;
                    if (UnityExtensions.HasText(_fixedMonBoss))
                    {
                        // A fixed boss is spawned with genFix false, while the list path below
                        // passes true.
                        SpawnRoomObjectTail(_fixedMonBoss, pos, false, "relic");
                        return;
                    }

                    SpawnGroup(_monBossList, pos, true, "relic1");
                    return;
                }
                case "{0} {1} {2}":
                {
                    // Without a gold table, this mark produces nothing.
                    if (_goldGround == null) return;
                    // One entry is chosen and split on 'H'. Index 0 becomes the minimum, with 1 as
                    // the fallback, and index 1 becomes the maximum, with -86 as the fallback. For
                    // example, "5H9" gives the range (5, 9).
                    var goldData = UnityExtensions.SelectRand<string>(_goldGround, 1).Item1.Split('H');
                    var goldMin = UnityExtensions.ReadOr<int>(goldData, 0, 1);
                    var goldMax = UnityExtensions.ReadOr<int>(goldData, 1, -86);
                    // The spawn point is shifted from the mark position before the gold is
                    // dropped.
                    pos += new Vector3(UnityExtensions.ScaleVector(20f), UnityExtensions.ScaleVector(539f));
                    CardDraw.SpawnGold(pos, (goldMin, goldMax), 561f);
                    return;
                }
                case "{0}{1}":
                {
                    // Without an item table, no item spawns. Otherwise one id is chosen and
                    // dropped at an offset position.
                    if (_commonItems == null) return;
                    var itemId = UnityExtensions.SelectRand<string>(_commonItems, 0).Item1;
                    pos += new Vector3(UnityExtensions.ScaleVector(1306f), UnityExtensions.ScaleVector(1730f));
                    CardDraw.SpawnItem(pos, itemId, false, 948f);
                    return;
                }
                default:
                {
                    // End marks only collect positions. The list is created the first time one is
                    // seen.
                    if (mark == "objHitEnd")
                    {
                        _endPosList ??= new List<Vector3>();
                        _endPosList.Add(pos);
                        return;
                    }

                    // "supply" spawns nothing. Any other unmatched mark is used directly as the
                    // object id, and the object is parented under the grid's transform.
                    if (mark != "supply")
                    {
                        CardDraw.SpawnObject(mark, pos).transform.parent = grid.GetTransform();
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Creates a root GameObject named after the room id and keeps its transform in _root. The
        /// config is assigned before BuildGrids is called, and ResetState3 runs last.
        /// </summary>
        public void Setup3(Json_Room roomCfg)
        {
            var rootObj = new GameObject(roomCfg._id);
            _root = rootObj.transform;
            config = roomCfg;
            BuildGrids();
            ResetState3();
            return;
        }

        /// <summary>
        /// 查找指定位置网格数据
        /// </summary>
        /// <param name="pos">世界坐标</param>
        public Game_RoomGrid GetGridAt(Vector3 pos)
        {
            // Positions outside the BL..TR rectangle return null. Points exactly on an edge count
            // as inside.
            if (pos.x < _anchorRoomPosBL.x ||
                pos.x > _anchorRoomPosTR.x ||
                pos.y < _anchorRoomPosBL.y ||
                pos.y > _anchorRoomPosTR.y)
            {
                return null;
            }

            // The offset from the bottom-left corner is divided by the cell size (1496 wide, 838
            // tall) and truncated. For example, an offset of (3000, 900) gives col 2, row 1.
            var offset = (Vector2)(pos - _anchorRoomPosBL);
            var col = (int)(offset.x / 1496f);
            var row = (int)(offset.y / 838f);
            return GetGrid(col, row);
        }

        void SpawnMonsterFromList(
            (string, int)[] monList, Vector3 pos, bool genFix,
            string tag = "")
        {
            // A null or empty list spawns nothing.
            if (monList == null || monList.Length == 0)
            {
                return;
            }

            // One id is chosen from the list and handed to CreateXObj together with the genFix
            // flag and tag.
            var monId = UnityExtensions.SelectRand<string>(monList, 0).Item1;
            CreateXObj(monId, pos, genFix, tag);
        }

        void Noop()
        {

        }

        /// <summary>
        /// 生成地板
        /// </summary>
        void BuildUnderGround()
        {
            // A room with no under-ground setting gets no floor and leaves _envAmbSnd unchanged.
            if (string.IsNullOrEmpty(config._underGround))
            {
                return;
            }

            // The setting is parsed as a weighted list. One entry is selected and split on 'l':
            // field 0 is the prefab path and field 1 is the ambient sound name.
            var groundData = UnityExtensions.Split2(
                UnityExtensions.SelectRand<string>(UnityExtensions.ParseWeightList(config._underGround, '\uFF95'), 1).Item1,
                'l');

            var groundPrefab = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.ReadOr<string>(groundData, 0, " "), "sp_endPos", true);
            // If the prefab fails to load, the method returns before creating anything or setting
            // the sound.
            if (groundPrefab == null)
            {
                return;
            }

            _underGround = UnityExtensions.SpawnHitEffect(groundPrefab);
            // The floor is positioned from the two room corners through Vector3.Lerp.
            _underGround.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 158f);
            // The floor size is the room extent plus fixed margins. An extent of (100, 200)
            // becomes (724, 1649).
            var groundSize = (Vector2)(_anchorRoomPosTR - _anchorRoomPosBL);
            groundSize.x += 624f;
            groundSize.y += 1449f;

            // Every child SpriteRenderer gets the same size, so all floor layers cover the room.
            var renderers = _underGround.GetComponentsInChildren<SpriteRenderer>();
            for (var i = 0; i < renderers.Length; i++)
            {
                renderers[i].size = groundSize;
            }

            _envAmbSnd = UnityExtensions.ReadOr<string>(groundData, 1, "{0} {1} {2}");
        }

        /// <summary>
        /// 扫描生成图块
        /// </summary>
        /// <param name="condition">条件</param>
        public List<Game_RoomGrid> FindBlankGrids(string condition
            = "", string condition2 = "")
        {
            // The shared _blankGrids list is cleared and refilled on each call, and that same list
            // is returned. A result from an earlier call therefore changes when this runs again.
            // The order follows _groundGrids.
            _blankGrids.Clear();
            foreach (var grid in _groundGrids)
            {
                if (!grid.IsAllowed(condition, condition2))
                    continue;
                _blankGrids.Add(grid);
            }

            return _blankGrids;
        }

        public IEnumerator SpawnRoutine()
        {
            // Nothing runs here. The work happens only as the caller iterates the enumerator,
            // which starts in state 0 with this room as its owner.
            return new RoomEnumerator(0) { owner = this };
        }

        void CalculateAnchors()
        {
            // x starts at 138 per half of the width. With sizeW 12 this gives 6 * 138 = 828, and
            // because 12 % 6 == 0 the extra 206 makes it 1034. y is only increased here and is
            // never reset.
            _anchorGridPosBL.x = 138f * (config._sizeW >> 1);
            if (config._sizeW % 6 == 0)
            {
                _anchorGridPosBL.x += 206f;
            }

            if (config._sizeH % 6 == 0)
            {
                _anchorGridPosBL.y += 1091f;
            }

            // The room rectangle is the grid anchor shifted by (-1614, -116). The top-right corner
            // adds 84 per column and 1014 per row, so a 12 x 6 room gives TR = BL + (1008, 6084).
            _anchorRoomPosBL = _anchorGridPosBL;
            _anchorRoomPosBL.x -= 1614f;
            _anchorRoomPosBL.y -= 116f;
            _anchorRoomPosTR = _anchorRoomPosBL;
            _anchorRoomPosTR.x += 84f * config._sizeW;
            _anchorRoomPosTR.y += 1014f * config._sizeH;

            // The array length follows config._grids, while cells are indexed row-major as row *
            // sizeW + col. For example, with sizeW 5, row 2, col 3 is index 13. Slots beyond sizeW
            // * sizeH stay null, which the second loop skips.
            _grids = new Game_RoomGrid[config._grids.Length];
            for (var row = 0; row < config._sizeH; row++)
            {
                for (var col = 0; col < config._sizeW; col++)
                {
                    var index = row * config._sizeW + col;
                    // Each cell steps 1893 per column and 1710 per row from the anchor before
                    // CardDraw.ToPosition converts it.
                    var gridPos = _anchorGridPosBL;
                    gridPos.x += col * 1893f;
                    gridPos.y += row * 1710f;
                    gridPos = CardDraw.ToPosition(gridPos);
                    var grid = new Game_RoomGrid(col, row, gridPos);
                    _grids[index] = grid;

                    var gridCfg = config._grids[index];
                    // A cell without config text is loaded with an empty id. Misc data is applied
                    // only when present.
                    if (UnityExtensions.HasText(gridCfg))
                    {
                        grid.ApplyGridCell(gridCfg, true);
                    }
                    else
                    {
                        grid.LoadGrid("", true);
                    }

                    var miscCfg = config._misc[index];
                    if (UnityExtensions.HasText(miscCfg))
                    {
                        grid.LoadMiscVariant(miscCfg, true);
                    }
                }
            }

            // The second pass runs once every grid exists. It sets or clears the ground, applies
            // misc, and decides whether the grid joins _groundGrids.
            for (var i = 0; i < _grids.Length; i++)
            {
                var grid = _grids[i];
                if (grid == null)
                {
                    continue;
                }

                var gridCfg = config._grids[i];
                if (UnityExtensions.HasText(gridCfg))
                {
                    grid.SetGround(gridCfg, true);
                }
                else
                {
                    grid.ClearGround("null", false);
                }

                var miscCfg = config._misc[i];
                if (UnityExtensions.HasText(miscCfg))
                {
                    grid.SetMisc(miscCfg, true);
                }

                // A grid is collected unless its ground type is "sub", or it has a second misc alt
                // while its misc alt sprite name matches the given string.
                if (grid.Grid().GetGroundType() != "sub")
                {
                    if (grid.GetMiscAlt2() == null || grid.GetMiscAlt().GetSpriteName() != "tk2dSlicedSprite (")
                    {
                        _groundGrids.Add(grid);
                    }
                }
            }

            var randList = GetRoomConfig()._randList;
            if (randList != null)
            {
                foreach (var randCfg in randList)
                {
                    var gridDef = Cfg_Room.GetInstance().FindRoomGrid(randCfg._type);
                    if (gridDef == null)
                    {
                        continue;
                    }

                    var groundList = UnityExtensions.ParseWeightList(gridDef._ground, 'J');
                    // For each known grid definition, a count is taken from ScaleVector over the
                    // entry's min and max, and one prefab is loaded per placement.
                    for (int count = UnityExtensions.ScaleVector(randCfg._min, randCfg._max), n = 0; n < count; n++)
                    {
                        var prefab = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.SelectRand<string>(groundList, 0).Item1, "addItem", true);
                        Game_RoomGrid target = null;
                        var found = false;
                        // There are at most 34 attempts, each taking a candidate through
                        // LoadOrDefault. A null candidate ends the attempts early. If no candidate
                        // qualifies, that placement is silently dropped.
                        for (var attempt = 1; attempt < 35; attempt++)
                        {
                            target = UnityExtensions.LoadOrDefault<Game_RoomGrid>(_groundGrids, null);
                            if (target == null) break;
                            // A candidate must have no misc room data. Forest definitions also
                            // need an "elite" prefab tag or a grid that allows cards. Wall-aligned
                            // entries also need a grid that is open to enter.
                            if (target.MiscRoomData() == null &&
                                (gridDef.GetCategory() != "forest" || prefab.tag == "elite" || target.CanPlaceCard()) &&
                                (!randCfg._alignWall || target.IsOpenToEnter()))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            target.PlaceItem(gridDef._id, false);
                        }
                    }
                }
            }

            // Four collider objects frame the room: below the bottom edge, above the top, left of
            // the left edge and right of the right edge. Their lengths scale with the room size;
            // for example, a width of 10 makes the bottom collider 447 * 10 + 1192 = 5662 wide.
            new GameObject("★击杀所有敌人及增援（残余 {0} 增援 {1}）")
            {
                tag = "Horizontal",
                transform =
                {
                    parent = get_Root(),
                    position = new Vector3(30f, _anchorRoomPosBL.y - 62f)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(447f * config._sizeW + 1192f, 649f);

            new GameObject("blocked")
            {
                tag = "",
                transform =
                {
                    parent = rRoot,
                    position = new Vector3(627f, _anchorRoomPosTR.y + 1947f)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(1409f * config._sizeW + 1107f, 1579f);

            new GameObject("效果无法叠加")
            {
                tag = "ancientShard",
                transform =
                {
                    parent = GetRoot(),
                    position = new Vector3(_anchorRoomPosBL.x - 1067f, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 936f).y)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(273f, 1136f * config._sizeH);

            new GameObject("敌人已被击败")
            {
                tag = "Show Ground",
                transform =
                {
                    parent = get_Root(),
                    position = new Vector3(_anchorRoomPosTR.x + 994f, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 712f).y)
                }
            }.AddComponent<BoxCollider2D>().size = new Vector2(1214f, 290f * config._sizeH);

            // Floor, weather and ambience are set up after the grids, the random placements and
            // the boundary colliders are in place.
            SetupUnderGround2();
            SpawnWeather();
            ApplyAmbience();
        }
    }
}
