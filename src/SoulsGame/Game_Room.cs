/*
 * Builds one room from a Json_Room config: a grid of cells around the origin, four border
 * colliders, optional underground and weather scenery, lighting and ambient sound, and then the
 * monsters, items and props that each cell's marker asks for. initAll must run first, because it
 * stores the config and creates the cells that initDatas reads. initDatas parses the weighted
 * monster and drop tables and picks the spawn rates and music from the end check mode and the room
 * id. It then passes each cell's marker to SpawnByMarker. In wave mode the spawn rate is 0, so
 * monster markers mostly just record positions, and SpawnNextWave fills those positions turn by
 * turn; end tears the room down.
 */
using UnityEngine;
using CommonCode;
using System.Collections.Generic;
using System;
using DG.Tweening;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    [System.Serializable]
    public partial class Game_Room
    {
        /// <summary>
        /// Named after the room id; the border colliders and end markers are parented to it, while
        /// the underground and weather objects live outside it and are destroyed separately in end.
        /// </summary>
        private Transform _root;

        //点位基准
        //网格最中间点
        private Vector3 _anchorGridPosBL; //左下点
        //房间最中间点
        private Vector3 _anchorRoomPosBL; //左下点
        private Vector3 _anchorRoomPosTR; //右上点

        /// <summary>
        /// Cells in row-major order: the cell at column j, row i is stored at index i * width + j,
        /// so in a 4-wide room cell (1, 2) is at index 9.
        /// </summary>
        private Game_RoomGrid[] _grids = null;
        /// <summary>
        /// Set by initAll; every later method reads size, cell types, markers and ids from it.
        /// </summary>
        private Json_Room config = null;

        /// <summary>
        /// The room's end check text split on '.': the first token picks the mode ("wave" turns on
        /// wave mode) and the rest are wave entries. It stays null when the text is empty.
        /// </summary>
        private string[] _endCheckData = null;

        //地底
        GameObject _underGround;

        //天気
        GameObject _weather;

        string _envAmbSnd = null;
        /// <summary>
        /// A roll in UpdateAmbientLight below this value lights the room as night.
        /// </summary>
        private const float _nightRate = 0.35f;

        /// <summary>
        /// Weighted monster tables as (name, weight) pairs, one per role; each stays null when its
        /// text is empty. SpawnNextWave indexes these six in this exact order.
        /// </summary>
        private (string, int)[] _monMeleeList = null;
        private (string, int)[] _monDefenseList = null;
        private (string, int)[] _monRangeList = null;
        private (string, int)[] _monSpList = null;
        private (string, int)[] _monEliteList = null;
        private (string, int)[] _monBossList = null;

        /// <summary>
        /// The first entry's name of each matching table, set whenever that table parsed; a marker
        /// spawns this name in preference to a weighted draw from the table.
        /// </summary>
        private string _fixedMonMelee = null;
        private string _fixedMonDefense = null;
        private string _fixedMonRange = null;
        private string _fixedMonSp = null;
        private string _fixedMonElite = null;
        private string _fixedMonBoss = null;

        /// <summary>
        /// Drop tables per enemy grade, exposed through the getters at the end of the class; null
        /// when the source text is empty.
        /// </summary>
        private (string, int)[] _monDrop = null;
        private (string, int)[] _eliteDrop = null;
        private (string, int)[] _bossDrop = null;

        /// <summary>
        /// Read by the item_gold, item_common and item_rare markers; each gold entry holds a
        /// space-separated minimum and maximum amount.
        /// </summary>
        private (string, int)[] _goldGround = null;
        private (string, int)[] _commonItems = null;
        private (string, int)[] _rareItems = null;

        /// <summary>
        /// Handed to every spawned object; wave mode forces it to true, otherwise initDatas copies
        /// its argument.
        /// </summary>
        private bool _aiStartAwake = false;

        /// <summary>
        /// _monGenRate is the chance that a monster marker spawns at all (a roll above it skips the
        /// spawn). _monPosRand is the chance that the spawn gets its bool flag set. initDatas sets
        /// both per mode.
        /// </summary>
        private float _monGenRate = 1f;
        private float _monPosRand = 0f;

        /// <summary>
        /// Filled by ApplyWaveLayout; _curWaveIndex points at the next entry SpawnNextWave will
        /// spawn.
        /// </summary>
        private List<(int id, int aftSec, bool bossChk)> _waveList = null;
        int _curWaveIndex = 0;
        /// <summary>
        /// Created by the first sp_endPos marker, so it is null when the room has none;
        /// _waveBossPos keeps the last mon_boss marker's position.
        /// </summary>
        List<Vector3> _endPosList;
        Vector3 _waveBossPos;

        //セットアップ
        public void initAll(Json_Room cfg_)
        {
            GameObject root = new GameObject(cfg_._id);
            _root = root.transform;

            // BuildGrids reads config, so it has to be stored before the call.
            config = cfg_;

            BuildGrids();
        }

        /// <summary>
        /// The "abyss" cell type is also what BuildGrids uses for any cell whose config text is
        /// empty.
        /// </summary>
        public Json_RoomGrid rDefaultGrid => Cfg_Room.Inst.GetRoomGrid("abyss");

        //初期化
        public void initDatas((string, string, string, string, string, string) monList_, (string, string, string, string, string, string) dropList_, string endCheck_, bool aiStartAwake_)
        {
            //モンスター類
            if (UnityExtensions.HasText(monList_.Item1))
            {
                // Needs initAll to have run, since the marker loop below reads config and _grids.
                // Each table is parsed only when its text is non-empty; otherwise the field stays
                // null, and the spawn code checks for null to skip it.
                _monMeleeList = UnityExtensions.ParseWeighted(monList_.Item1, ',');
            }
            if (UnityExtensions.HasText(monList_.Item2))
            {
                _monDefenseList = UnityExtensions.ParseWeighted(monList_.Item2, ',');
            }
            if (UnityExtensions.HasText(monList_.Item3))
            {
                _monRangeList = UnityExtensions.ParseWeighted(monList_.Item3, ',');
            }
            if (UnityExtensions.HasText(monList_.Item4))
            {
                _monSpList = UnityExtensions.ParseWeighted(monList_.Item4, ',');
            }
            if (UnityExtensions.HasText(monList_.Item5))
            {
                _monEliteList = UnityExtensions.ParseWeighted(monList_.Item5, ',');
            }
            if (UnityExtensions.HasText(monList_.Item6))
            {
                _monBossList = UnityExtensions.ParseWeighted(monList_.Item6, ',');
            }
            // ReadOr at index 0 takes the first entry whatever its weight; for an empty array its
            // Item1 has no text, and markers then fall back to the weighted draw.
            if (_monMeleeList != null)
            {
                _fixedMonMelee = UnityExtensions.ReadOr(_monMeleeList, 0).Item1;
            }
            if (_monDefenseList != null)
            {
                _fixedMonDefense = UnityExtensions.ReadOr(_monDefenseList, 0).Item1;
            }
            if (_monRangeList != null)
            {
                _fixedMonRange = UnityExtensions.ReadOr(_monRangeList, 0).Item1;
            }
            if (_monSpList != null)
            {
                _fixedMonSp = UnityExtensions.ReadOr(_monSpList, 0).Item1;
            }
            if (_monEliteList != null)
            {
                _fixedMonElite = UnityExtensions.ReadOr(_monEliteList, 0).Item1;
            }
            if (_monBossList != null)
            {
                _fixedMonBoss = UnityExtensions.ReadOr(_monBossList, 0).Item1;
            }

            //ドロップテーブル
            if (UnityExtensions.HasText(dropList_.Item1))
            {
                _monDrop = UnityExtensions.ParseWeighted(dropList_.Item1, ',');
            }
            if (UnityExtensions.HasText(dropList_.Item2))
            {
                _eliteDrop = UnityExtensions.ParseWeighted(dropList_.Item2, ',');
            }
            if (UnityExtensions.HasText(dropList_.Item3))
            {
                _bossDrop = UnityExtensions.ParseWeighted(dropList_.Item3, ',');
            }
            if (UnityExtensions.HasText(dropList_.Item4))
            {
                _goldGround = UnityExtensions.ParseWeighted(dropList_.Item4, ',');
            }
            if (UnityExtensions.HasText(dropList_.Item5))
            {
                _commonItems = UnityExtensions.ParseWeighted(dropList_.Item5, ',');
            }
            if (UnityExtensions.HasText(dropList_.Item6))
            {
                _rareItems = UnityExtensions.ParseWeighted(dropList_.Item6, ',');
            }

            //タイプ別出現
            if (UnityExtensions.HasText(endCheck_))
            {
                // For example, "wave.0-3.4-5-b" gives the tokens "wave", "0-3" and "4-5-b".
                _endCheckData = UnityExtensions.SplitTrimmed(endCheck_, '.');
            }
            Save_Quest saveQuest = GameState.CurrentQuest;
            // Without a current quest the "test" quest stands in, so the quest fields read below
            // have an object behind them.
            Json_Quest quest = (saveQuest != null ? saveQuest.QuestData : Cfg_Quest.Inst.GetQuestByIdAlt("test"));

            // Wave mode turns natural spawning off (rate 0), sets no random flag, and wakes every
            // AI; the monsters come later from SpawnNextWave.
            if (UnityExtensions.HasItems(_endCheckData) && _endCheckData[0] == "wave")
            {
                _monGenRate = 0f;
                _monPosRand = 0f;
                _aiStartAwake = true;
                //BGM
                if (UnityExtensions.IsEmpty(quest._bgm))
                {
                    SoundManager.inst.PlayBgmGroup("boss", FadeMode.Fade);
                }
                else
                {
                    AudioClip bgm = UnityExtensions.GetAudioClip(quest._bgm, "audio/bgm/", false);
                    if (bgm != null)
                    {
                        SoundManager.inst.FadeToBgmClip(bgm, FadeMode.Fade);
                    }
                    else
                    {
                        SoundManager.inst.PlayBgmGroup("bigBoss", FadeMode.Fade);
                    }
                }
            }
            else if (config._id.Contains("boss") || config._id == "guideEnd")
            {
                // The boss test runs before the "room" test, so an id containing both takes this
                // branch. Index 0 of each parsed list is read instead of a weighted pick, so the
                // first entry alone sets the rate. float.TryParse writes 0 when the text is not a
                // number.
                float.TryParse(UnityExtensions.ReadOr(UnityExtensions.ParseWeighted("0.8%35, 0.9%60, 1%10", ','), 0).Item1, out _monGenRate);
                float.TryParse(UnityExtensions.ReadOr(UnityExtensions.ParseWeighted("0.25%25, 0.5%50, 1%25", ','), 0).Item1, out _monPosRand);
                //BGM
                if (UnityExtensions.IsEmpty(quest._bgm))
                {
                    SoundManager.inst.PlayBgmGroup("boss", FadeMode.Fade);
                }
                else
                {
                    AudioClip bgm = UnityExtensions.GetAudioClip(quest._bgm, "audio/bgm/", false);
                    if (bgm != null)
                    {
                        SoundManager.inst.FadeToBgmClip(bgm, FadeMode.Fade);
                    }
                    else
                    {
                        SoundManager.inst.PlayBgmGroup("bigBoss", FadeMode.Fade);
                    }
                }
                // Outside wave mode the caller's flag decides whether spawned AI starts awake.
                _aiStartAwake = aiStartAwake_;
            }
            else if(config._id.Contains("room"))
            {
                // Quest text overrides the default tables here; an empty quest field falls back to
                // the literal string.
                float.TryParse(UnityExtensions.ReadOr(UnityExtensions.ParseWeighted(UnityExtensions.HasText(quest._eliteNumRand) ? quest._eliteNumRand : "0.65%35, 0.75%60, 0.85%10", ','), 0).Item1, out _monGenRate);
                float.TryParse(UnityExtensions.ReadOr(UnityExtensions.ParseWeighted(UnityExtensions.HasText(quest._monPosRand) ? quest._monPosRand : "0.25%25, 0.5%50, 1%25", ','), 0).Item1, out _monPosRand);

                // Elite rooms always use the "elite" music group and ignore quest._bgm.
                SoundManager.inst.PlayBgmGroup("elite", FadeMode.Fade);
                _aiStartAwake = aiStartAwake_;
            }
            else 
            { 
                // Any id that matches none of the tests above is a normal room with the smaller
                // default spawn rate and the "zaku" music.
                float.TryParse(UnityExtensions.ReadOr(UnityExtensions.ParseWeighted(UnityExtensions.HasText(quest._monNumRand) ? quest._monNumRand : "0.4%25, 0.5%60, 0.6%15", ','), 0).Item1, out _monGenRate);
                float.TryParse(UnityExtensions.ReadOr(UnityExtensions.ParseWeighted(UnityExtensions.HasText(quest._monPosRand) ? quest._monPosRand : "0.25%25, 0.5%50, 1%25", ','), 0).Item1, out _monPosRand);

                SoundManager.inst.PlayBgmGroup("zaku", FadeMode.Fade);
                _aiStartAwake = aiStartAwake_;
            }

            //オブジェクトの初期化
            for (int i = 0; i < config._grids.Length; i++)
            {
                // config._objs is read with the cell index, so it has to be at least as long as
                // config._grids. The rates set above must already be in place, because
                // SpawnByMarker reads them.
                string code = config._objs[i];
                if (!UnityExtensions.IsEmpty(code))
                {
                    Game_RoomGrid grid = _grids[i];
                    SpawnByMarker(code, grid.rGridTrans.position, grid);
                }
            }

            // Runs after the markers so that _endPosList and _wavePosList are already filled.
            ApplyWaveLayout();
        }

        /// <summary>
        /// Returns the same array as dropListMon and rMonDrop; it may be null.
        /// </summary>
        public (string, int)[] MonDropItems()
        {
            return _monDrop;
        }

        Game_XObj SpawnObject(string name_, Vector3 pos_, bool isSd_, string objID = "")
        {
            // name_ has the form code?level?…?dropKey?…?attackLevel, and parts 2 and 4 are not
            // read here. For example, "orc?-2" gives code orc, level -2 and defaults for the rest.
            string[] parts = name_.Split('?');
            string objCode = parts[0];
            Json_XObj cfg = ObjectConfig.Inst.GetObjCfg(objCode);
            if (cfg == null)
            {
                // If the code is not an exact object id, the first object matched by Select is
                // used; with neither, nothing is spawned.
                cfg = UnityExtensions.ReadOr<Json_XObj>(ObjectConfig.Inst.Select(objCode, false), 0);
                if (cfg == null)
                {
                    return null;
                }
            }

            //レベルの整理
            int lv = UnityExtensions.ReadOr<int>(parts, 1, 1);
            // A level of -1 picks a random index from the wild level weights. Below -1, that
            // random pick is added to the player's level and capped at 4. For example, player
            // level 3 plus a pick of 2 gives 5, which is capped to 4.
            if (lv == -1)
            {
                lv = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._wildMonLv);
            }
            else if (lv < -1)
            {
                //ワールドレベルに収める
                lv = GameState.PlayerStats._lv + UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._wildMonLv);
                lv = UnityExtensions.Min(lv, 4);
            }
            // A missing attack level counts as 1.
            float atkLv = UnityExtensions.ReadOr<float>(parts, 5, 1f);

            // Without part 3 the key defaults to "gold"; if part 3 is present but empty, HasText
            // fails below and no extra mod is applied.
            string dropKey = UnityExtensions.ReadOr<string>(parts, 3, "gold");

            // objID is passed through untouched, so the "elite" and "boss" texts that
            // SpawnByMarker adds arrive here.
            Game_XObj xobj = CardDraw.SpawnObj(cfg._id, pos_, lv, null, true, objID, _aiStartAwake, isSd_, atkLv);
            if (UnityExtensions.HasText(dropKey))
            {
                //exModを見ての処理
                Json_TrueName trueName = Cfg_TrueName.Inst.PeekTrueName(dropKey);
                if (trueName == null)
                {
                    // When dropKey is not itself a true name, it is remapped. "wall" becomes
                    // "all". Keys starting with Q have each f replaced by a full-width Ｆ, so "Q1f"
                    // becomes "Q1Ｆ". Any other key is replaced by the spawned object's label, or
                    // "" when nothing spawned.
                    if (dropKey == "wall")
                    {
                        dropKey = "all";
                    }
                    else if (dropKey[0] == 'Q')
                    {
                        //questのfを全角にする
                        dropKey = dropKey.Substring(0).Replace('f', 'Ｆ');
                    }
                    else
                    {
                        dropKey = xobj?.GetLabel() ?? "";
                    }

                    // Index 1 is the second stackable match, not the first.
                    trueName = UnityExtensions.ReadOr<Json_TrueName>(Cfg_TrueName.Inst.GetStackableItems(dropKey, true), 1);
                    if (trueName == null)
                    {
                        return null;
                    }
                }

                // The mod list is taken at the level worked out above, so a capped level also caps
                // the mod.
                xobj?.setExMod(trueName.rName, trueName.getLvModList(lv, true));
            }

            return xobj;
        }

        void SpawnFromList((string, int)[] list, Vector3 pos, bool flip, string suffix = "")
        {
            // A null or empty table spawns nothing.
            if (list == null || list.Length < 1)
            {
                return;
            }
            string name = UnityExtensions.PickWeighted<string>(list, 1).Item1;
            // The chosen name still goes through SpawnObject, so it may carry ?-separated level
            // and drop parts.
            SpawnObject(name, pos, flip, suffix);
        }

        /// <summary>
        /// These are the outer edges of the edge cells, 40 units beyond the outermost cell centres.
        /// </summary>
        public (Vector3 BL, Vector3 TR) GetRoomBounds()
        {
            return (_anchorRoomPosBL, _anchorRoomPosTR);
        }

        /// <summary>
        /// Returns the same pair as GetRoomBounds.
        /// </summary>
        public (Vector3, Vector3) ijijjiijjijjjjjjiiiijijjijjijjjjjjiijijjiiijjji()
        {
            return GetRoomBounds();
        }

        public void end()
        {
            // ClearAll is called on the type rather than on this room's objects.
            Game_XObj.ClearAll();

            // Underground and weather are not under the root, so each needs its own destroy call.
            ObjectUtil.SafeDestroy(_root.gameObject);
            ObjectUtil.SafeDestroy(_underGround);
            ObjectUtil.SafeDestroy(_weather);

            UnityExtensions.CancelAllContaining("stop");
        }

        public Game_RoomGrid GetGridAt(Vector3 pos_)
        {
            // The bounds are inclusive. A point exactly on the right or top edge passes this test,
            // but its cell index equals the width or height, so GetGrid returns null.
            if(pos_.x < _anchorRoomPosBL.x || pos_.x > _anchorRoomPosTR.x || pos_.y < _anchorRoomPosBL.y || pos_.y > _anchorRoomPosTR.y)
            {
                return null;
            }

            //可能な限り計算して出す
            Vector2 pos = pos_ - _anchorRoomPosBL;

            // Cells are 80 units square from the bottom-left corner, so an offset of (200, 90)
            // gives cell (2, 1). Casting to int truncates toward zero, which is flooring
            // here because offsets inside the bounds are never negative.
            int x = (int)(pos.x / 80);
            int y = (int)(pos.y / 80);

            return GetGrid(x, y);
        }

        public (string, int)[] dropListMon => _monDrop;

        void BuildGrids()
        {
            // Centres the columns on x = 0. Width 5 gives -160, so the centres sit at -160 … 160;
            // width 4 gives -160 + 40 = -120, so the centres sit at -120, -40, 40, 120.
            _anchorGridPosBL.x = -80 * (config._sizeW >> 1);
            if(config._sizeW % 2 == 0)
            {
                _anchorGridPosBL.x += 40;
            }

            // The y anchor only gains the same half-cell shift for an even height; unlike x, no
            // rows are subtracted.
            if(config._sizeH % 2 == 0)
            {
                _anchorGridPosBL.y += 40;
            }

            // Moving back half a cell turns the first cell centre into the room's corner, and the
            // top-right corner is then a whole room width and height away.
            _anchorRoomPosBL = _anchorGridPosBL;
            _anchorRoomPosBL.x -= 40;
            _anchorRoomPosBL.y -= 40;

            _anchorRoomPosTR = _anchorRoomPosBL;
            _anchorRoomPosTR.x += 80 * config._sizeW;
            _anchorRoomPosTR.y += 80 * config._sizeH;

            // The array length comes from the config's cell list, not from width × height; only
            // the first width × height slots are filled by the loops below.
            _grids = new Game_RoomGrid[config._grids.Length];

            // First pass: each cell is created at its converted position and given its type (or
            // "abyss") and misc with the flag false.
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
            // Second pass: once every cell exists, the same calls are repeated with true, and
            // cells that are neither abyss nor covered by a wall misc go into _groundGrids.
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

            // Random scatter: each entry places between _min and _max pieces of misc of one cell
            // type on random ground cells.
            var randList = Config._randList;
            if(randList != null)
            {
                foreach(var item in randList)
                {
                    var grid = Cfg_Room.Inst.GetRoomGrid(item._type);
                    if(grid != null)
                    {
                        var singleGround = UnityExtensions.ParseWeighted(grid._ground, ' ');
                        // item._max + 1 is passed as the upper value for the count.
                        var rnd = UnityExtensions.ScaleVector(item._min, item._max + 1);
                        for (int i = 0; i < rnd; ++i)
                        {
                            var resGo = UnityExtensions.LoadResource<GameObject>(UnityExtensions.PickWeighted<string>(singleGround, 1).Item1, "pfb/gridMisc/", false);
                            Game_RoomGrid grid2 = null;
                            var found = false;
                            // Up to 10 random ground cells are tried for each piece.
                            for (int j = 0; j < 10; ++j)
                            {
                                grid2 = UnityExtensions.RandomElement<Game_RoomGrid>(_groundGrids, null);
                                if (grid2 == null) break;
                                // A cell is accepted only if it has no misc yet. For "block"
                                // types, either the prefab must be tagged crushAble or the cell
                                // must be crushable. When _alignWall is set, the cell must also
                                // pass bWall.
                                if (grid2.rMisc == null && ((grid.rType != "block" || resGo.tag == "crushAble" || grid2.IsCrushable()) && (!item._alignWall || grid2.bWall())))
                                {
                                    found = true;
                                    break;
                                }
                            }

                            // After 10 misses this piece is dropped, so fewer than the rolled
                            // count may be placed.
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
            // on the edge. The top and bottom are 320 wider than the room to cover the corners,
            // and all four sit at x = 0 or mid-height, matching the room centred above.
            new GameObject("bottom") { tag = "roomBorder", transform = { parent = rRoot, position = new Vector3(0, _anchorRoomPosBL.y - 80), } }.AddComponent<BoxCollider2D>().size = new Vector2(80 * config._sizeW + 320, 160);
            new GameObject("up") { tag = "roomBorder", transform = { parent = rRoot, position = new Vector3(0, _anchorRoomPosTR.y + 80), } }.AddComponent<BoxCollider2D>().size = new Vector2(80 * config._sizeW + 320, 160);
            new GameObject("left") { tag = "roomBorder", transform = { parent = rRoot, position = new Vector3(_anchorRoomPosBL.x - 80, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, .5f).y), } }.AddComponent<BoxCollider2D>().size = new Vector2(160, 80 * config._sizeH);
            new GameObject("right") { tag = "roomBorder", transform = { parent = rRoot, position = new Vector3(_anchorRoomPosTR.x + 80, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, .5f).y), } }.AddComponent<BoxCollider2D>().size = new Vector2(160, 80 * config._sizeH);

            // Order matters: UpdateAmbientLight reads _weather and the _envAmbSnd set by the two
            // calls before it.
            LoadUnderground();
            SetupEnvironment();
            UpdateAmbientLight();
        }

        /// <summary>
        /// Candidate cells for the random scatter in BuildGrids; it is filled once and never
        /// pruned.
        /// </summary>
        List<Game_RoomGrid> _groundGrids = new List<Game_RoomGrid>(256);

        /// <summary>
        /// Reused buffer for PickRandomGrid, cleared on every call.
        /// </summary>
        List<Game_RoomGrid> _blankGrids = new List<Game_RoomGrid>(128);

        /// <summary>
        /// Every monster marker's position, filled by SpawnByMarker whether or not the monster
        /// spawned; SpawnNextWave spawns at each of them.
        /// </summary>
        List<Vector3> _wavePosList = new List<Vector3>(64);

        /// <summary>
        /// Turns a cell's marker code into a spawn at that cell's position; the spawn rates and
        /// tables must already be set by initDatas.
        /// </summary>
        private void SpawnByMarker(string markerType, Vector3 pos, Game_RoomGrid grid) {
            switch (markerType) {
            case "mon_melee": {
                // The position is recorded before the rate roll, so wave positions include markers
                // whose monster was skipped.
                _wavePosList.Add(pos);
                if (UnityExtensions.ScaleVector(0f, 1f) > _monGenRate) {
                    return;
                }
                // A roll at or below _monPosRand sets the bool that SpawnObject passes on as isSd.
                bool randomPos = UnityExtensions.ScaleVector(0f, 1f) <= _monPosRand;
                if (UnityExtensions.HasText(_fixedMonMelee)) {
                    SpawnObject(_fixedMonMelee, pos, randomPos, "");
                    return;
                }
                SpawnFromList(_monMeleeList, pos, randomPos, "");
                return;
            }
            case "mon_defense": {
                _wavePosList.Add(pos);
                if (UnityExtensions.ScaleVector(0f, 1f) > _monGenRate) {
                    return;
                }
                bool randomPos = UnityExtensions.ScaleVector(0f, 1f) <= _monPosRand;
                if (UnityExtensions.HasText(_fixedMonDefense)) {
                    SpawnObject(_fixedMonDefense, pos, randomPos, "");
                    return;
                }
                SpawnFromList(_monDefenseList, pos, randomPos, "");
                return;
            }
            case "mon_range": {
                _wavePosList.Add(pos);
                if (UnityExtensions.ScaleVector(0f, 1f) > _monGenRate) {
                    return;
                }
                bool randomPos = UnityExtensions.ScaleVector(0f, 1f) <= _monPosRand;
                if (UnityExtensions.HasText(_fixedMonRange)) {
                    SpawnObject(_fixedMonRange, pos, randomPos, "");
                    return;
                }
                SpawnFromList(_monRangeList, pos, randomPos, "");
                return;
            }
            case "mon_sp": {
                _wavePosList.Add(pos);
                if (UnityExtensions.ScaleVector(0f, 1f) > _monGenRate) {
                    return;
                }
                bool randomPos = UnityExtensions.ScaleVector(0f, 1f) <= _monPosRand;
                if (UnityExtensions.HasText(_fixedMonSp)) {
                    // sp and elite markers pass "elite" as the object id; plain roles pass "".
                    SpawnObject(_fixedMonSp, pos, randomPos, "elite");
                    return;
                }
                SpawnFromList(_monSpList, pos, randomPos, "elite");
                return;
            }
            case "mon_elite": {
                _wavePosList.Add(pos);
                if (UnityExtensions.ScaleVector(0f, 1f) > _monGenRate) {
                    return;
                }
                bool randomPos = UnityExtensions.ScaleVector(0f, 1f) <= _monPosRand;
                if (UnityExtensions.HasText(_fixedMonElite)) {
                    SpawnObject(_fixedMonElite, pos, randomPos, "elite");
                    return;
                }
                SpawnFromList(_monEliteList, pos, randomPos, "elite");
                return;
            }
            case "mon_boss":
                // With several boss markers the last one wins. In wave mode the boss is held back
                // for a wave entry with bossChk.
                _waveBossPos = pos;
                if (UnityExtensions.HasItems<string>(_endCheckData) && _endCheckData[0] == "wave") {
                    return;
                }
                if (UnityExtensions.HasText(_fixedMonBoss)) {
                    SpawnObject(_fixedMonBoss, pos, false, "boss");
                    return;
                }
                SpawnFromList(_monBossList, pos, false, "boss");
                return;
            case "item_gold": {
                if (_goldGround == null) {
                    return;
                }
                // Each gold entry is "min max"; missing parts default to 1 and 10.
                string[] goldParts = UnityExtensions.PickWeighted<string>(_goldGround, 0).Item1.Split(new char[] { ' ' });
                int goldMin = UnityExtensions.ReadOr<int>(goldParts, 0, 1);
                int goldMax = UnityExtensions.ReadOr<int>(goldParts, 1, 10);
                // Drops are offset by a random value on each axis so they don't stack exactly on
                // the cell centre.
                pos += new Vector3(UnityExtensions.ScaleVector(20f), UnityExtensions.ScaleVector(20f));
                CardDraw.DropGold(pos, (goldMin, goldMax), 0f);
                return;
            }
            case "item_common": {
                if (_commonItems == null) {
                    return;
                }
                string itemId = UnityExtensions.PickWeighted<string>(_commonItems, 0).Item1;
                pos += new Vector3(UnityExtensions.ScaleVector(20f), UnityExtensions.ScaleVector(20f));
                CardDraw.DropItem(pos, itemId, false, 0f);
                return;
            }
            case "item_rare": {
                if (_rareItems == null) {
                    return;
                }
                string itemId = UnityExtensions.PickWeighted<string>(_rareItems, 0).Item1;
                pos += new Vector3(UnityExtensions.ScaleVector(20f), UnityExtensions.ScaleVector(20f));
                // Common and rare items differ only in the bool passed to DropItem.
                CardDraw.DropItem(pos, itemId, true, 0f);
                return;
            }
            default:
                // End positions are only collected here; ApplyWaveLayout places their markers when
                // the room has no end check.
                if (markerType == "sp_endPos") {
                    if (_endPosList == null) {
                        _endPosList = new List<Vector3>();
                    }
                    _endPosList.Add(pos);
                    return;
                }
                // sp_target places nothing; any other unknown code is spawned as cell misc under
                // its cell.
                if (markerType != "sp_target") {
                    CardDraw.SpawnGridMisc(markerType, pos).transform.parent = grid.rGridTrans;
                }
                return;
            }
        }

        void ApplyWaveLayout()
        {
            // The misc on the start cell and on the cell directly below it is cleared, so neither
            // cell keeps the misc set during building.
            Game_RoomGrid startGrid = GetStartGrid();
            startGrid.SetMisc("", true);
            CommonCode.Vector2I kiii = startGrid.rGridPos;
            kiii.y--;

            GetGridAt(kiii.x, kiii.y).SetMisc("", true);

            // No end check places the end markers and clears their cells' misc. "wave" builds the
            // wave list, and any other mode does neither.
            string[] checkData = get_EndCheckData();
            if (checkData == null)
            {
                if (_endPosList != null)
                {
                    foreach (Vector3 endPos in _endPosList)
                    {
                        CardDraw.SpawnGridMisc("sp_endPos", endPos).transform.parent = rRoot;
                        GetGridAt(endPos).SetMisc("", true);
                    }
                }
            }
            else if (checkData[0] == "wave")
            {
                _waveList = new List<(int, int, bool)>();
                // Entries start after the mode token. For example, "0-3" gives (0, 3, false) and
                // "4-5-b" gives (4, 5, true).
                for (int entryIdx = 1; entryIdx < checkData.Length; entryIdx++)
                {
                    string[] parts = checkData[entryIdx].Split(new char[] { '-' });
                    int ds, ew;
                    bool lock_map;
                    ds = UnityExtensions.ReadOr<int>(parts, 0, 0);
                    ew = UnityExtensions.ReadOr<int>(parts, 1, 1);
                    // Any text at all in the third part turns bossChk on.
                    lock_map = UnityExtensions.HasText(UnityExtensions.ReadOr<string>(parts, 2, ""));
                    _waveList.Add((ds, ew, lock_map));
                }
            }
        }

		private void LoadUnderground()
		{
			// Without underground text nothing is spawned and _envAmbSnd keeps its value.
			if (UnityExtensions.IsEmpty(config._underGround))
			{
				return;
			}
			// One weighted entry is picked and split on spaces: the first word is the prefab name
			// under pfb/env/ and the second is the ambient sound.
			string[] parts = UnityExtensions.SplitTrimmed(UnityExtensions.PickWeighted(UnityExtensions.ParseWeighted(config._underGround, ','), 1).Item1, ' ');
			GameObject prefab = UnityExtensions.LoadResource<GameObject>(UnityExtensions.ReadOr(parts, 0, ""), "pfb/env/", false);
			if (prefab == null)
			{
				return;
			}
			_underGround = UnityExtensions.Spawn(prefab);
			// Centred on the room, like the weather object.
			_underGround.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 0.5f);
			// The conversion to Vector2 drops z, so only the x and y extent sizes the sprites.
			Vector2 size = _anchorRoomPosTR - _anchorRoomPosBL;
			// The sprites extend 1440 units past each side of the room.
			size.x += 2880f;
			size.y += 2880f;
			foreach (SpriteRenderer spriteRenderer in _underGround.GetComponentsInChildren<SpriteRenderer>())
			{
				spriteRenderer.size = size;
			}
			// This is set even when empty; SetupEnvironment can override it, but only with text.
			_envAmbSnd = UnityExtensions.ReadOr(parts, 1, "");
		}

        private void SetupEnvironment() {
            if (UnityExtensions.IsEmpty(config._weather)) {
                return;
            }

            // Same entry format as the underground: prefab name, then an optional ambient sound.
            var weatherParts = UnityExtensions.SplitTrimmed(UnityExtensions.PickWeighted<String>(UnityExtensions.ParseWeighted(config._weather, ','), 1).Item1, ' ');
            var obj       = UnityExtensions.LoadResource<GameObject>(UnityExtensions.ReadOr<String>(weatherParts, 0, ""), "pfb/env/", false);
            if (obj == null) {
                return;
            }

            _weather        = UnityExtensions.Spawn(obj);
            // The clone suffix is stripped because UpdateAmbientLight uses this name as a light
            // key.
            _weather.name   = _weather.name.Replace("(Clone)", "");
            _weather.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 0.5f);
            var cSize = (Vector2)(_anchorRoomPosTR - _anchorRoomPosBL);
            // The margin is 960 on each side in x and 540 in y.
            cSize.x += 1920;
            cSize.y += 1080;
            foreach (var sr in _weather.GetComponentsInChildren<SpriteRenderer>()) {
                sr.size = cSize;
            }

            var envAmbSnd = UnityExtensions.ReadOr<String>(weatherParts, 1, "");
            if (UnityExtensions.HasText(envAmbSnd)) {
                _envAmbSnd = envAmbSnd;
            }
        }

        void UpdateAmbientLight()
        {
            // Rolled once per room build.
            bool isNight = UnityExtensions.ScaleVector(0f, 1f) < _nightRate;

            string midN = "";
            // Without weather, the light comes from the first of castle, forest, sand, snow or
            // volcano found in the room id. At night, forest, sand and snow switch to the dungeon
            // light and a night ambient sound.
            if (_weather == null)
            {
                if (config._id.Contains("castle"))
                {
                    CommonCode.LightDark.Instance.changeLight("castle");
                }
                else if (config._id.Contains("forest"))
                {
                    if (!isNight)
                    {
                        CommonCode.LightDark.Instance.changeLight("forest");
                    }
                    else
                    {
                        CommonCode.LightDark.Instance.changeLight("dungeon");
                        midN = "amb_forestNight";
                    }
                }
                else if (config._id.Contains("sand"))
                {
                    if (!isNight)
                    {
                        CommonCode.LightDark.Instance.changeLight("sand");
                    }
                    else
                    {
                        CommonCode.LightDark.Instance.changeLight("dungeon");
                        midN = "amb_sandNight";
                    }
                }
                else if (config._id.Contains("snow"))
                {
                    if (!isNight)
                    {
                        CommonCode.LightDark.Instance.changeLight("snow");
                    }
                    else
                    {
                        CommonCode.LightDark.Instance.changeLight("dungeon");
                        midN = "amb_snowNight";
                    }
                }
                else if (config._id.Contains("volcano"))
                {
                    CommonCode.LightDark.Instance.changeLight("volcano");
                }
                else
                {
                    CommonCode.LightDark.Instance.changeLight("dungeon");
                }
            }
            else
            {
                // With weather, daytime uses the light named after the weather object; night uses
                // the dungeon light, and weather names matching "wind" or "fog" also get the
                // forest night sound.
                if (!isNight)
                {
                    CommonCode.LightDark.Instance.changeLight(_weather.name);
                }
                else
                {
                    if (UnityExtensions.ContainsAnyToken(_weather.name, "wind fog", ' '))
                    {
                        midN = "amb_forestNight";
                    }
                    CommonCode.LightDark.Instance.changeLight("dungeon");
                }
            }

            // Ambient priority: a night sound chosen above, then the underground or weather sound,
            // then "env_cave".
            if (UnityExtensions.HasText(midN))
            {
                UnityExtensions.PlayAmbient(midN);
            }
            else if (UnityExtensions.HasText(_envAmbSnd))
            {
                UnityExtensions.PlayAmbient(_envAmbSnd);
            }
            else
            {
                UnityExtensions.PlayAmbient("env_cave");
            }
        }

		/// <summary>
		/// 根据坐标获取网格实例
		/// </summary>
		public Game_RoomGrid GetGrid(int posX, int posY)
		{
			// Coordinates outside the grid give null instead of an indexing error.
			if (posX < 0 || posX >= config._sizeW || posY < 0 || posY >= config._sizeH)
			{
				return null;
			}
			// The range check above keeps GetAt within the filled part of the array.
			return UnityExtensions.GetAt<Game_RoomGrid>(_grids, posX, posY, config._sizeW);
		}

		public int RemainingWaveCount()
		{
			// Zero when the room is not in wave mode.
			if (_waveList == null)
			{
				return 0;
			}

			return _waveList.Count - _curWaveIndex;
		}

		// A wave entry (id, aftSec, bossChk) of the end check's "a-b-x" enters aftSec turns after
		// the wave before it (the first counts from the room's start, so by default it enters at
		// the first turn): a monster of the room's list id (0 melee, 1 defense, 2 range, 3 sp,
		// 4 elite, 5 boss) at each monster marker's position, awake as wave mode sets, and with
		// bossChk the room's boss at its mon_boss marker. Called at a turn's start with the room's
		// turn count; it tells whether a wave entered.
		public bool SpawnNextWave(int turn_)
		{
			if (RemainingWaveCount() < 1)
			{
				return false;
			}
			// The due turn is the running sum of aftSec up to the current entry. With entries 3
			// and 5, the first wave is due at turn 3 and the second at turn 8.
			int due = 0;
			for (int i = 0; i <= _curWaveIndex; i++)
			{
				due += _waveList[i].aftSec;
			}
			if (turn_ < due)
			{
				return false;
			}
			// Only one wave spawns per call, even if a later one is already due.
			var wave = _waveList[_curWaveIndex++];
			(string, int)[][] lists = { _monMeleeList, _monDefenseList, _monRangeList, _monSpList, _monEliteList, _monBossList };
			foreach (Vector3 pos in _wavePosList)
			{
				// No rate roll is made here, so every recorded position gets a monster. An id of 5
				// or more passes "boss", and an id outside 0–5 reads null, so nothing spawns.
				SpawnFromList(UnityExtensions.ReadOr(lists, wave.id, null), pos, false, wave.id < 3 ? "" : wave.id < 5 ? "elite" : "boss");
			}
			if (wave.bossChk)
			{
				// The boss spawns at the last mon_boss marker; without one, _waveBossPos is still
				// the zero vector.
				SpawnFromList(_monBossList, _waveBossPos, false, "boss");
			}
			return true;
		}

        public string[] get_EndCheckData() => _endCheckData;

        public Transform rRoot => _root;

        /// <summary>
        /// If the configured start cell is out of range, a random cell is used instead, with no
        /// type filter.
        /// </summary>
        public Game_RoomGrid GetStartGrid() => GetGridAt(config._startGridX, config._startGridY) ?? PickRandomGrid("", "");

		public Game_RoomGrid PickRandomGrid(string sprName = "", string groundTextureName = "")
		{
			// The shared buffer is cleared first, so results from an earlier call don't leak in.
			_blankGrids.Clear();
			foreach (var grid in _grids)
			{
				if (grid.IsTypeAllowed(sprName, groundTextureName))
				{
					_blankGrids.Add(grid);
				}
			}

			// Returns null when no cell passes IsTypeAllowed.
			return UnityExtensions.RandomElement<Game_RoomGrid>(_blankGrids, null);
		}

        /// <summary>获取指定坐标的房间格子对象</summary>
        /// <returns>坐标越界时返回 null</returns>
        public Game_RoomGrid GetGridAt(int x,int y) {
            // Performs the same range check as GetGrid.
            if (x < 0 || x >= config._sizeW
                || y < 0 || y >= config._sizeH) { return null; }
            return UnityExtensions.GetAt(_grids,x,y,config._sizeW);
        }

        public (int, int) GetRoomSize()
        {
            // Given in cells as (width, height).
            return (config._sizeW, config._sizeH);
        }

        public Json_Room Config => config;

        /// <summary>
        /// The same array as MonDropItems, with named tuple elements.
        /// </summary>
        public (string key, int rate)[] rMonDrop => _monDrop;

        public System.ValueTuple<string, int>[] rEliteDrop => _eliteDrop;

        public System.ValueTuple<string, int>[] rBossDrop => _bossDrop;
    }
}
