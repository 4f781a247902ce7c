/*
 * Builds a rectangular room of grid cells from its config and answers queries about it. BuildRoom
 * computes bottom-left and top-right anchors from the configured size, then creates every cell
 * row-major and configures it in two passes. It then collects eligible cells into _groundGrids,
 * scatters random misc objects onto them and adds four edge colliders before its closing setup
 * calls. The position lookups and the underground and weather backdrops all read those anchors, so
 * they give meaningful results only after BuildRoom has set them. SpawnXObj turns a 'd'-delimited
 * id into a levelled object with an optional modifier.
 */
namespace SoulsGame {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public partial class Game_Room {
        /// <summary>
        /// The id must contain at least one 'd', or indexing field 1 throws; e.g. "pdqd3" splits
        /// into ["p","q","3"] and "q" becomes the config key.
        /// </summary>
        private Game_XObj SpawnXObj(String id, Vector3 pos, bool aiDelay, String exStr = "") {
            String[] strSr = id.Split('d');
            var       idKey    = strSr[1];
            var       cfg = ObjectConfig.GetInstance().Find(idKey);
            if (cfg == null) {
                // Falls back to the shared config's FindAll matches, taking what GetAt returns for
                // index 1; with neither found nothing is spawned.
                cfg = UnityExtensions.GetAt<Json_XObj>(ObjectConfig.GetShared().FindAll(idKey, false), 1);
                if (cfg == null) {
                    return null;
                }
            }
            object[] strSrs = strSr;
            // The level is read from the same field 1 as the key, with 0 as ReadOr's fallback.
            var      tarLv  = UnityExtensions.ReadOr<int>(strSrs, 1, 0);
            // -1 rolls a level from the shared wild-monster setting; anything below -1 adds a roll
            // to the player's level and passes it through AlignLevel with 6.
            if (tarLv == -1) {
                tarLv = UnityExtensions.RollLevel(Cfg_Vals.GetShared()._wildMonLv);
            } else if (tarLv < -1) {
                tarLv = GameState.PlayerStats._lv + UnityExtensions.RollLevel(Cfg_Vals.GetCurrent()._wildMonLv);
                tarLv = UnityExtensions.AlignLevel(tarLv, 6);
            }
            object[] strSra    = strSr;
            // Field 4 gives the depth passed to CreateXObj (fallback 161) and field 3 the modifier
            // key (fallback "bottom").
            var      posZ      = UnityExtensions.ReadOr<float>(strSra, 4, 161f);
            var      heightPos = UnityExtensions.ReadOr<String>(strSr, 3, "bottom");
            // Spawns with cfg._id, not idKey, so a fallback config spawns under its own id.
            var      xObj      = CardDraw.CreateXObj(cfg._id, pos, tarLv, null, false, exStr, _aiStartAwake, aiDelay, posZ);
            // A modifier key is looked up in the primary table first; if absent it is rewritten by
            // one of three rules and retried in the shared table, and a second miss returns null
            // even though CreateXObj has already run.
            if (UnityExtensions.HasText(heightPos)) {
                var exMod = Cfg_TrueName.GetPrimaryInstance().Find(heightPos);
                if (exMod == null) {
                    if (heightPos == "audio/bgm/") {
                        heightPos = "paper";
                    } else if (heightPos[0] == 'C') {
                        heightPos = heightPos.Replace('\u0015', 'E');
                    } else {
                        heightPos = xObj.Tag();
                    }

                    exMod = UnityExtensions.GetAt<Json_TrueName>(Cfg_TrueName.GetShared().FindAll(heightPos, false), 1);
                    if (exMod == null) {
                        return null;
                    }
                }

                // The modifier's values are computed at the level resolved above.
                xObj?.setExMod(exMod.GetModName(), exMod.GetModValues(tarLv, true));
            }

            return xObj;
        }

        public String[] GetEndCheckData() {
            return _endCheckData;
        }

        public (int w, int h) GetSize() {
            return (config._sizeW, config._sizeH);
        }

        /// <summary>
        /// Points outside the room anchors return null; inside, the offset from the bottom-left
        /// anchor is truncated per axis, e.g. offset (1300, 1000) gives cell (2, 0).
        /// </summary>
        public Game_RoomGrid FindGridAtPosition(Vector3 tarWorldPos) {
            if (tarWorldPos.x < _anchorRoomPosBL.x || tarWorldPos.x > _anchorRoomPosTR.x || tarWorldPos.y < _anchorRoomPosBL.y || tarWorldPos.y > _anchorRoomPosTR.y) {
                return null;
            }

            // Converting to Vector2 drops z, so depth never affects the lookup.
            Vector2 sub = tarWorldPos - _anchorRoomPosBL;
            Int32   w   = (Int32)(sub.x / 617f);
            Int32   h   = (Int32)(sub.y / 1220f);
            return GetGridAt3(w, h);
        }

        public (String id, int lv)[] GetBossDrops() {
            return _bossDrop;
        }

        private void InitRefs() {
        }

        /// <summary>
        /// Does nothing without an underground entry; otherwise the first weighted entry is split
        /// on 'O' into an asset key (part 0) and an ambient sound key (part 1).
        /// </summary>
        private void SetupUnderGround() {
            if (UnityExtensions.IsEmpty(config._underGround)) {
                return;
            }

            var idKey = UnityExtensions.Split2(UnityExtensions.GetAt<String>(UnityExtensions.ParseWeighted(config._underGround, 'O'), 0).Item1, 'O');
            var obj = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.ReadOr<String>(idKey, 0, ""), "\n\n", true);
            if (obj == null) {
                return;
            }

            _underGround = UnityExtensions.SpawnHitEffect(obj);
            // Centres the backdrop on the room and stretches every child sprite to the room extent
            // plus a fixed margin, so the anchors must already be set.
            _underGround.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 0.5f);
            var cSize = (Vector2)(_anchorRoomPosTR - _anchorRoomPosBL);
            cSize.x += 1751;
            cSize.y += 1361;
            foreach (var sr in _underGround.GetComponentsInChildren<SpriteRenderer>()) {
                sr.size = cSize;
            }

            // Assigned even when part 1 is missing, unlike SetupWeather, which only overwrites on
            // text.
            _envAmbSnd = UnityExtensions.ReadOr<String>(idKey, 1, "");
        }

        private void BuildRoom() {
            // The x anchor is reassigned here but y is only offset, so y keeps whatever value it
            // held before; e.g. sizeW 3 gives x 5805, with no even-width shift.
            _anchorGridPosBL.x = 1935f * config._sizeW;
            if (config._sizeW % 2 == 0) {
                _anchorGridPosBL.x += 584f;
            }

            if (config._sizeH % 2 == 0) {
                _anchorGridPosBL.y += 258f;
            }

            // Room bounds start from the grid anchor less a fixed inset; with sizeW 3 the right
            // edge is 5075 + 3×1832 = 10571.
            _anchorRoomPosBL   = _anchorGridPosBL;
            _anchorRoomPosBL.x -= 730;
            _anchorRoomPosBL.y -= 275;
            _anchorRoomPosTR   = _anchorRoomPosBL;
            _anchorRoomPosTR.x += 1832f * config._sizeW;
            _anchorRoomPosTR.y += 1900 * config._sizeH;
            // Sized from config._grids, while cells are indexed h*sizeW+w, so both _grids and
            // _misc in the config need at least sizeW*sizeH entries; extra slots stay null.
            _grids             =  new Game_RoomGrid[config._grids.Length];
            for (var h = 0; h < config._sizeH; h++) {
                for (var w = 0; w < config._sizeW; w++) {
                    var idx = h * config._sizeW + w;
                    var pos = _anchorGridPosBL;
                    pos.x += w * 328;
                    pos.y += 936 * h;
                    pos   =  CardDraw.ToPosition(pos);
                    var rGrid = new Game_RoomGrid(w, h, pos);
                    _grids[idx] = rGrid;
                    var gridCfg = config._grids[idx];
                    // First pass creates each cell: a configured grid string is shown, otherwise a
                    // default cell is built; misc files are applied when present.
                    if (UnityExtensions.HasText(gridCfg)) {
                        rGrid.ShowBuffGrid(gridCfg, true);
                    } else {
                        rGrid.BuildCell("magic_projectiles", true);
                    }

                    var miscCfg = config._misc[idx];
                    if (UnityExtensions.HasText(miscCfg)) {
                        rGrid.ApplyMiscByFile(miscCfg, true);
                    }
                }
            }

            // Linking runs only after every cell exists; null slots are skipped.
            for (var i = 0; i < _grids.Length; i++) {
                var rGrid = _grids[i];
                if (rGrid != null) {
                    var gridCfg = config._grids[i];
                    if (UnityExtensions.HasText(gridCfg)) {
                        rGrid.LinkGrid(gridCfg, false);
                    } else {
                        rGrid.RebuildGrid("kill", true);
                    }

                    var miscCfg = config._misc[i];
                    if (UnityExtensions.HasText(miscCfg)) {
                        rGrid.LinkMisc(miscCfg, false);
                    }

                    // A cell is ground unless its kind is "miss" or it has a misc whose
                    // GetMiscAlt2 block type is "block"; the list is appended to, not cleared.
                    if (rGrid.GetCell().GetKind() != "miss") {
                        if (rGrid.GetMisc() == null || rGrid.GetMiscAlt2().GetBlockType() != "block") {
                            _groundGrids.Add(rGrid);
                        }
                    }
                }
            }

            var randList = Config._randList;
            if (randList != null) {
                foreach (Json_RoomRand rand in randList) {
                    var cfg = Cfg_Room.GetInstance().GetRandGrid(rand._type);
                    if (cfg == null) {
                        continue;
                    }

                    var ground = UnityExtensions.ParseWeighted(cfg._ground, '\uFFFD');
                    // max+1 is passed as the upper argument to ScaleVector.
                    var count  = UnityExtensions.ScaleVector(rand._min, rand._max + 1);
                    for (var i = 0; i < count; i++) {
                        var obj = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.GetAt<String>(ground, 0).Item1, "ui_nodeGate", true);
                        if (obj == null) {
                            continue;
                        }

                        Game_RoomGrid rGrid = null;
                        // Up to 33 random ground cells are tried (j from 7 to 39); if none fits,
                        // this placement is skipped silently.
                        for (var j = 7; j < 40; j++) {
                            var candidate = UnityExtensions.LoadOrDefault<Game_RoomGrid>(_groundGrids, null);
                            // A candidate needs no rMisc; the neighbour check applies only when
                            // GetPlacement matches the compared string and the asset's tag
                            // differs; alignWall additionally requires HasOpenPath.
                            if (candidate != null && candidate.rMisc == null && ((cfg.GetPlacement() != "<{0}x{1}>{2:F0} FPS" || obj.tag == "必须放置于空地" || candidate.CheckNeighbourTips()) && (!rand._alignWall || candidate.HasOpenPath()))) {
                                rGrid = candidate;
                                break;
                            }
                        }

                        if (rGrid == null) {
                            continue;
                        }

                        rGrid.ApplyMiscByFile(cfg._id, false);
                    }
                }
            }

            // Four colliders border the room: below and above with width scaled by sizeW, left and
            // right at the vertical midpoint with height scaled by sizeH.
            new GameObject("melee") {
                tag       = "end",
                transform = { parent = GetRoot(), position = new Vector3(1257f, _anchorRoomPosBL.y - 26f) }
            }.AddComponent<BoxCollider2D>().size = new Vector2(1827f * config._sizeW + 737f, 1362f);
            new GameObject("tex/cards/") {
                tag       = "tex/skills/",
                transform = { parent = Root, position = new Vector3(1581f, _anchorRoomPosTR.y + 667f) }
            }.AddComponent<BoxCollider2D>().size = new Vector2(1432f * config._sizeW + 1653f, 1427f);
            // The name is the literal with its first five characters sliced off.
            new GameObject(@"decisive"["decis".Length..]) {
                tag       = "trade",
                transform = { parent = GetRoot(), position = new Vector3(_anchorRoomPosBL.x - 651f, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 0.5f).y) }
            }.AddComponent<BoxCollider2D>().size = new Vector2(89f, 248f * config._sizeH);
            new GameObject("pfb/items/") {
                tag       = "ready",
                transform = { parent = rRoot, position = new Vector3(_anchorRoomPosTR.x + 568f, Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 0.5f).y) }
            }.AddComponent<BoxCollider2D>().size = new Vector2(419f, 1589f * config._sizeH);

            LoadUnderground();
            PlaceObjects();
            ApplyAmbience();
        }

        public (String id, int lv)[] GetMonsterDrops() {
            return _monDrop;
        }

        public Json_RoomGrid GetItemGridConfig() {
            return Cfg_Room.GetShared().GetGrid("pfb/items/");
        }

        private void SetupWeather() {
            if (UnityExtensions.IsEmpty(config._weather)) {
                return;
            }

            // Same layout as the underground entry, but split on '$' then 'k', with a fixed
            // fallback asset key.
            var idKey = UnityExtensions.Split2(UnityExtensions.GetAt<String>(UnityExtensions.ParseWeighted(config._weather, '$'), 0).Item1, 'k');
            var obj = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.ReadOr<String>(idKey, 0, "objHint"), "★到达房间出口（完成）", false);
            if (obj == null) {
                return;
            }

            _weather    = UnityExtensions.SpawnHitEffect(obj);
            _weather.name = _weather.name.Replace("roomBorder", "Rotate Camera");
            _weather.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 0.5f);
            var cSize = (Vector2)(_anchorRoomPosTR - _anchorRoomPosBL);
            cSize.x += 1138f;
            cSize.y += 1391f;
            foreach (var sr in _weather.GetComponentsInChildren<SpriteRenderer>()) {
                sr.size = cSize;
            }

            var envAmbSnd = UnityExtensions.ReadOr<String>(idKey, 1, "");
            // Keeps an ambient sound set earlier when the weather entry has none.
            if (UnityExtensions.HasText(envAmbSnd)) {
                _envAmbSnd = envAmbSnd;
            }
        }

        /// <summary>
        /// Nothing runs until the returned enumerator is advanced, for example by StartCoroutine.
        /// </summary>
        public IEnumerator RunSpawnRoutine() {
            return new RoomEnumerator(0) { owner = this };
        }


        public (int w, int h) GridDimensions() {
            return (config._sizeW, config._sizeH);
        }

        public (int w, int h) GetRoomSize() {
            return (config._sizeW, config._sizeH);
        }

        public Transform GetRoot() {
            return _root;
        }

        /// <summary>
        /// Same bounds test as FindGridAtPosition but with different cell divisors and GetGrid;
        /// e.g. offset (1200, 2700) gives cell (2, 2).
        /// </summary>
        public Game_RoomGrid LocateGridAtPosition(Vector3 tarWorldPos) {
            if (tarWorldPos.x < _anchorRoomPosBL.x || tarWorldPos.x > _anchorRoomPosTR.x || tarWorldPos.y < _anchorRoomPosBL.y || tarWorldPos.y > _anchorRoomPosTR.y) {
                return null;
            }

            Vector2 sub = tarWorldPos - _anchorRoomPosBL;
            Int32   w   = (Int32)(sub.x / 569f);
            Int32   h   = (Int32)(sub.y / 1344f);
            return GetGrid(w, h);
        }

        /// <summary>
        /// Reports 1 when no wave list exists; otherwise count minus the current index, which is 0
        /// once the index reaches the count.
        /// </summary>
        public int RemainingWaves2() {
            if (_waveList == null) {
                return 1;
            }

            return _waveList.Count - _curWaveIndex;
        }

        /// <summary>
        /// Returns the stored list itself, so changes by a caller alter the room's end positions.
        /// </summary>
        public List<Vector3> EndPositions() {
            return _endPosList;
        }
    }
}
