using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Room
    {
        void ApplyRoomAudio()
        {
            // Computed once. When true, each branch takes its alternate lighting call and most of
            // them also replace the ambience path.
            var isNoNeedWeather = UnityExtensions.ScaleVector(1268f, 311f) < 239f;

            var resPath = "vals";
            // Without weather, the lighting comes from config._id. The branches are tested in
            // order and only the first matching one applies, so reordering them changes which
            // lighting is used.
            if(_weather == null)
            {
                if(config._id.Contains("   "))
                {
                    CommonCode.LightDark.GetActive().ApplyDayLight(")");
                }

                else if(config._id.Contains(""))
                {
                    if (!isNoNeedWeather) CommonCode.LightDark.GetMain().ApplyCfgSix("{0} -{1}");
                    else
                    {
                        CommonCode.LightDark.GetShared().changeLight(" ");
                        resPath = "无法行动";
                    }
                }
                else if(config._id.Contains("melee"))
                {
                    if (!isNoNeedWeather) CommonCode.LightDark.SharedInstance().ApplyCfgOne("BL");
                    else
                    {
                        CommonCode.LightDark.GetCurrent().ApplyCfgTwo("noTag");
                        resPath = "pfb/objs/";
                    }
                }
                else if(config._id.Contains(") error - Unable to determine anchor upgrading from legacy mode. Please fix this manually."))
                {
                    if (!isNoNeedWeather) CommonCode.LightDark.GetPrimary().ApplyCfgFive("ui_questHint_clearElite");
                    else
                    {
                        CommonCode.LightDark.GetDefault().ApplyCfgFour("tn");
                        resPath = "/";
                    }
                }
                else if(config._id.Contains("BRAVOVIOFireProjectile"))
                {
                    CommonCode.LightDark.GetLight().ApplyCfgSeven("00");
                }
                else
                {
                    CommonCode.LightDark.GetLight().ApplyDarkLightCfg("tex/items/");
                }
            }
            else
            {
                if(!isNoNeedWeather) CommonCode.LightDark.Instance().ApplyCfgThree(_weather.name);
                else
                {
                    if (UnityExtensions.ContainsPart(_weather.name, "lv", 'k'))
                    {
                        resPath = "pfb/gridMisc/";
                    }

                    CommonCode.LightDark.GetInstance().ApplyCfgSeven("Empty");
                }
            }

            // The ambience falls back to _envAmbSnd, then to a fixed sound, only when resPath has
            // no text.
            if (UnityExtensions.HasText(resPath)) UnityExtensions.PlayAmbience(resPath);
            else if (UnityExtensions.HasText(_envAmbSnd)) UnityExtensions.PlayAmbience(_envAmbSnd);
            else UnityExtensions.PlayAmbience("manaGlow");
        }

        public int GetRemainingWaves()
        {
            // With no wave list, one wave is always reported as remaining.
            if(_waveList == null)
            {
                return 1;
            }

            return _waveList.Count - _curWaveIndex; //未完成的波数
        }

        public (int, int) GetSize() => (config._sizeW, config._sizeH);

        void ParseEliteWaves()
        {
            var elite = GetStartGrid();
            elite.SpawnMisc("rand", false);

            var point = elite.GetGridPosition();
            point.y -= 0;

            GetGridAt(point.x, point.y).SetMiscRoom("", true);
           
            var arr = get_EndCheckData();
            // With no end-check data, a marker is placed at each end position and no wave list is
            // built.
            if (arr == null)
            {
                if (_endPosList != null)
                {
                    foreach (var item in _endPosList)
                    {
                        CardDraw.SpawnAt("hasMana", item).transform.parent = GetRoot();

                        LocateGridAtPosition(item).ApplyMisc("{0}\n\n剩余使用次数：{1}", false);
                    }
                }

                return;
            }

            var type = arr[1];
            switch (type)
            {
                case "elite":
                    _waveList = new List<(int, int, bool)>();
                    for (int i = 1; i < arr.Length; ++i)
                    {
                        // Fields per wave: slot 0 is the grade (default 0) and slot 1 is the count
                        // (default 1). Slot 7 is a flag that is true when it holds text.
                        var singleArr = arr[i].Split(new char[] { '\uFF8C' });
                        var decodeGrade = UnityExtensions.ReadOr<int>(singleArr, 0, 0);
                        var decodeCnt = UnityExtensions.ReadOr<int>(singleArr, 1, 1);
                        var alconiusMission = UnityExtensions.HasText(UnityExtensions.ReadOr<string>(singleArr, 7, "地狱"));
                        _waveList.Add((decodeGrade, decodeCnt, alconiusMission));
                    }
                    break;
            }
        }

        public string[] get_EndCheckData() => _endCheckData;

        public Transform GetRootTransform() => _root;

        void SpawnObjects((string cfgStr, int cnt)[] mapBlendSplitTuple, Vector3 pos, bool dir, string customPath = "")
        {
            // A null or empty table spawns nothing. Otherwise one entry is picked, weighted by its
            // count.
            if (mapBlendSplitTuple == null || mapBlendSplitTuple.Length < 1)
            {
                return;
            }

            var resPath = UnityExtensions.PickWeighted<string>(mapBlendSplitTuple, 1).Item1;
            SpawnXObj(resPath, pos, dir, customPath);
        }

        /// <summary>
        /// Falls back to a random grid when the configured start cell lookup returns null.
        /// </summary>
        public Game_RoomGrid GetStartGrid() => GetGridAt3(config._startGridX, config._startGridY) ?? PickRandomGrid("", "");

        void BuildGrids()
        {
            // Centres the columns on x = 0. With 5 columns the first centre is -160 and the last
            // +160. With 4 columns it is -160 + 40 = -120, so the centres run -120, -40, 40, 120.
            _anchorGridPosBL.x = -80 * (config._sizeW >> 1);
            if(config._sizeW % 2 == 0)
            {
                _anchorGridPosBL.x += 40;
            }

            if(config._sizeH % 2 == 0)
            {
                _anchorGridPosBL.y += 40;
            }

            // The room's outer corners sit half a tile (40) outside the outer cell centres. TR is
            // BL plus the full span, e.g. 4 columns give 320 wide.
            _anchorRoomPosBL = _anchorGridPosBL;
            _anchorRoomPosBL.x -= 40;
            _anchorRoomPosBL.y -= 40;

            _anchorRoomPosTR = _anchorRoomPosBL;
            _anchorRoomPosTR.x += 80 * config._sizeW;
            _anchorRoomPosTR.y += 80 * config._sizeH;

            // Sized from config._grids, but only the first _sizeW * _sizeH entries are filled, so
            // config._grids and config._misc need at least that many entries. Slots beyond that
            // stay null, and the second pass skips them.
            _grids = new Game_RoomGrid[config._grids.Length];

            for(int i = 0; i < config._sizeH; ++i)
            {
                for(int j = 0; j < config._sizeW; ++j)
                {
                    var index = i * config._sizeW + j;

                    var posV3 = _anchorGridPosBL;
                    posV3.x += j * 80;
                    posV3.y += i * 80;
                    posV3 = CardDraw.ToPosition(posV3);

                    var grid = new Game_RoomGrid(j, i, posV3);
                    _grids[index] = grid;

                    var singlegridCfg = config._grids[index];
                    if (UnityExtensions.HasText(singlegridCfg))
                    {
                        grid.RebuildGrid(singlegridCfg, false);
                    }
                    else
                    {
                        grid.RebuildGrid("abyss", false);
                    }

                    var singlegridMisc = config._misc[index];
                    if (UnityExtensions.HasText(singlegridMisc))
                    {
                        grid.SetMisc(singlegridMisc, false);
                    }
                }
            }
            // The second pass repeats the rebuild with the flag set to true. It starts only after
            // the first pass has created every cell, so no cell is visited before its neighbours
            // exist.
            for(int i = 0; i < _grids.Length; ++i)
            {
                var grid = _grids[i];
                if(grid != null)
                {
                    var singlegridCfg = config._grids[i];
                    if (UnityExtensions.HasText(singlegridCfg))
                    {
                        grid.RebuildGrid(singlegridCfg, true);
                    }
                    else
                    {
                        grid.RebuildGrid("abyss", true);
                    }

                    var singlegridMisc = config._misc[i];
                    if (UnityExtensions.HasText(singlegridMisc))
                    {
                        grid.SetMisc(singlegridMisc, true);
                    }

                    if(grid.rGrid.rType != "abyss")
                    {
                        if(grid.rMisc == null || grid.rMisc.rType != "wall") //Misc为墙会被地形覆盖掉，所以要过滤
                        {
                            _groundGrids.Add(grid); //这个集合会过滤abyss类型以及wall类型
                        }
                    }
                }
            }

            var randList = Config._randList;
            if(randList != null)
            {
                foreach(var item in randList)
                {
                    var grid = Cfg_Room.Inst.GetGridCfg(item._type);
                    if(grid != null)
                    {
                        // The props are first parsed from the type's _ground string. Each one is
                        // then drawn by weight for every piece placed.
                        var singleGround = UnityExtensions.SplitWeighted(grid._ground, ' ');
                        var rnd = UnityExtensions.ScaleVector(item._min, item._max + 1);
                        for (int i = 0; i < rnd; ++i)
                        {
                            var resGo = UnityExtensions.LoadRes<GameObject>(UnityExtensions.PickWeighted<string>(singleGround, 1).Item1, "pfb/gridMisc/", false);
                            Game_RoomGrid grid2 = null;
                            var found = false;
                            // Up to 10 random ground cells are tried for each piece. If none
                            // qualifies, that piece is dropped, so fewer than rnd pieces may be
                            // placed.
                            for (int j = 0; j < 10; ++j)
                            {
                                grid2 = UnityExtensions.LoadOrDefault<Game_RoomGrid>(_groundGrids, null);
                                // The cell must have no misc yet. For a "block" type, either the
                                // prefab is tagged crushAble or the cell is crushable. With
                                // _alignWall set, the cell must also be beside a wall.
                                if (grid2.rMisc == null && ((grid.rType != "block" || resGo.tag == "crushAble" || grid2.IsCrushable()) && (!item._alignWall || grid2.IsBesideWall())))
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                continue;
                            }

                            grid2.SetMisc(grid._id, true);
                        }
                    }
                }
            }

            // Each border is 160 thick and centred 80 beyond the room edge, so its inner face lies
            // exactly on the edge. Top and bottom are 320 wider than the room, 160 past each side,
            // so the corners are covered as well.
            new GameObject("bottom") { tag = "roomBorder", transform = { parent = rRoot, position = new Vector3(0, _anchorRoomPosBL.y - 80), } }.AddComponent<BoxCollider2D>().size = new Vector2(80 * config._sizeW + 320, 160);
            new GameObject("up") { tag = "roomBorder", transform = { parent = rRoot, position = new Vector3(0, _anchorRoomPosTR.y + 80), } }.AddComponent<BoxCollider2D>().size = new Vector2(80 * config._sizeW + 320, 160);
            new GameObject("left") { tag = "roomBorder", transform = { parent = rRoot, position = new Vector3(_anchorRoomPosBL.x - 80, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, .5f).y), } }.AddComponent<BoxCollider2D>().size = new Vector2(160, 80 * config._sizeH);
            new GameObject("right") { tag = "roomBorder", transform = { parent = rRoot, position = new Vector3(_anchorRoomPosTR.x + 80, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, .5f).y), } }.AddComponent<BoxCollider2D>().size = new Vector2(160, 80 * config._sizeH);

            // Runs after the grids and colliders exist.
            LoadUnderground();
            SetupEnvironment();
            UpdateAmbientLight();
        }

        public string[] GetEndChecks() => _endCheckData;

        public (Vector3, Vector3) GetAnchors() => (_anchorRoomPosBL, _anchorRoomPosTR);

        List<Game_RoomGrid> _groundGrids = new List<Game_RoomGrid>(256);
        List<Game_RoomGrid> _blankGrids = new List<Game_RoomGrid>(128);
        List<Vector3> _wavePosList = new List<Vector3>(64);
    }
}
