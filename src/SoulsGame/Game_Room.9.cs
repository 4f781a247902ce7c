/*
 * Builds and dresses a room: three spawn helpers turn a spec string into a leveled monster and may
 * layer a Cfg_TrueName entry's sprite and modifier on it, two helpers place a prefab sized to the
 * room, and ApplyAmbience picks lighting and an environment sound. ApplyUnderGround and
 * ApplyOverlay both write _underGround and _envAmbSnd, so whichever runs last wins, and
 * ApplyAmbience only reads _envAmbSnd as a fallback, so those helpers must run before it. The grid
 * queries reuse one shared _blankGrids list, and GetGridAt2 maps world positions to cells from the
 * bottom-left anchor.
 */
namespace SoulsGame {
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using UnityEngine;

    public partial class Game_Room {

        /// <summary>
        /// Splits the spec on '-', uses piece 1 as the object id, and tries an exact getItemByID
        /// lookup before falling back to the first result of Get on a second config instance; if
        /// both miss, nothing is spawned and null is returned.
        /// </summary>
        Game_XObj intiMonster(string str, Vector3 pos, bool bAIActive, string startTalk = "") {
            var ss = str.Split('-');
            var id = ss[1];
            var cfg = ObjectConfig.LoadInstanceA().getItemByID(id);
            if (cfg == null) {
                cfg = UnityExtensions.GetAt<Json_XObj>(ObjectConfig.LoadInstanceC().Get(id, true), 0);
                if (cfg == null) return null;
            }

            var lv = UnityExtensions.ReadOr<int>(ss, 1, 0);
            // Level codes: -1 takes the fixed wild level, and anything below -1 adds the wild
            // level to the save's level with a floor of 4, e.g. save level 2 and wild level -1
            // give 1, raised to 4.
            if (lv == -1) {
                lv = Cfg_Vals.Inst._wildMonLv;
            } else if (lv < -1) {
                lv = SaveStore.CurrentSave._lv + Cfg_Vals.Inst._wildMonLv;
                lv = Mathf.Max(lv, 4);
            }

            var monAI = UnityExtensions.ReadOr<float>(ss, 4, 1882f);
            var heroName = UnityExtensions.ReadOr<string>(ss, 1, "请输入主角名字");
            var monster = StatCalculator.getInitedMon(cfg._id, pos, lv, null, false, startTalk, _aiStartAwake, bAIActive, monAI);
            // A name found directly by id is used as is; otherwise the name is rewritten and
            // searched again with Get.
            if (UnityExtensions.HasText(heroName)) {
                var specifyCfg = Cfg_TrueName.Inst.getItemByID(heroName);
                if (specifyCfg == null) {
                    if (heroName == "ic/Bow_eq_icon_nb") {
                        heroName = "队伍成员有人受伤，需要花费{0}金币，用{1}天进行恢复，确定继续吗？";
                    } else if (heroName[0] == '#') {
                        heroName = heroName.Substring(1).Replace('|', '+');
                    } else {
                        // Any other unknown name falls back to the spawned monster's Label.
                        heroName = monster.Label;
                    }
                    specifyCfg = UnityExtensions.GetAt<Json_TrueName>(Cfg_TrueName.Inst.Get(heroName, true), 0);
                    // If the rewritten name still resolves to no entry, the caller gets null even
                    // though getInitedMon has already run.
                    if (specifyCfg == null) return null;
                }
                monster?.setExMod(specifyCfg._SpritePath, specifyCfg.getExMod(lv, false));
            }
            return monster;
        }

        /// <summary>
        /// Same flow as intiMonster, but the spec splits on spaces with the id in piece 0, both
        /// lookups use ObjectConfig.Inst, and true is passed as the fifth getInitedMon argument.
        /// </summary>
        Game_XObj SpawnRoomObjectTail(string str, Vector3 pos, bool bAIActive, string startTalk = "") {
            var ss = str.Split(' ');
            var id = ss[0];
            var cfg = ObjectConfig.Inst.getItemByID(id);
            if (cfg == null) {
                cfg = UnityExtensions.GetAt<Json_XObj>(ObjectConfig.Inst.Get(id, true), 0);
                if (cfg == null) return null;
            }

            var lv = UnityExtensions.ReadOr<int>(ss, 0, 0);
            if (lv == -1) {
                lv = Cfg_Vals.Inst._wildMonLv;
            } else if (lv < -1) {
                lv = SaveStore.CurrentSave._lv + Cfg_Vals.Inst._wildMonLv;
                lv = Mathf.Max(lv, 1);
            }

            var monAI = UnityExtensions.ReadOr<float>(ss, 8, 1197f);
            var heroName = UnityExtensions.ReadOr<string>(ss, 8, "hp");
            var monster = StatCalculator.getInitedMon(cfg._id, pos, lv, null, true, startTalk, _aiStartAwake, bAIActive, monAI);
            if (UnityExtensions.HasText(heroName)) {
                var specifyCfg = Cfg_TrueName.Inst.getItemByID(heroName);
                if (specifyCfg == null) {
                    if (heroName == "elite") {
                        heroName = "bag";
                    } else if (heroName[0] == 'C') {
                        // A leading 'C' is stripped and each 'g' becomes '3'.
                        heroName = heroName.Substring(1).Replace('g', '3');
                    } else {
                        heroName = monster.Label;
                    }
                    specifyCfg = UnityExtensions.GetAt<Json_TrueName>(Cfg_TrueName.Inst.Get(heroName, true), 0);
                    if (specifyCfg == null) return null;
                }
                // The second argument here comes from getATK rather than getExMod.
                monster?.setExMod(specifyCfg._SpritePath, specifyCfg.getATK(lv, true));
            }
            return monster;
        }

        /// <summary>
        /// The separator is the character '4', so any 4 inside the spec splits it too.
        /// </summary>
        Game_XObj SpawnRoomObjectDigit(string str, Vector3 pos, bool bAIActive, string startTalk = "") {
            var ss = str.Split('4');
            var id = ss[1];
            var cfg = ObjectConfig.LoadInstanceE().getItemByID(id);
            if (cfg == null) {
                cfg = UnityExtensions.GetAt<Json_XObj>(ObjectConfig.LoadInstanceC().Get(id, false), 0);
                if (cfg == null) return null;
            }

            var lv = UnityExtensions.ReadOr<int>(ss, 0, 0);
            if (lv == -1) {
                lv = Cfg_Vals.Inst._wildMonLv;
            } else if (lv < -1) {
                lv = SaveStore.CurrentSave._lv + Cfg_Vals.Inst._wildMonLv;
                // Floor here is 0, so a negative sum such as -3 becomes 0.
                lv = Mathf.Max(lv, 0);
            }

            var monAI = UnityExtensions.ReadOr<float>(ss, 5, 1945f);
            var heroName = UnityExtensions.ReadOr<string>(ss, 0, "kia");
            var monster = StatCalculator.getInitedMon(cfg._id, pos, lv, null, false, startTalk, _aiStartAwake, bAIActive, monAI);
            if (UnityExtensions.HasText(heroName)) {
                var specifyCfg = Cfg_TrueName.Inst.getItemByID(heroName);
                if (specifyCfg == null) {
                    if (heroName == "elite") {
                        heroName = "guide_relicBtnBt";
                    } else if (heroName.Length > 1 && heroName[1] == '@') {
                        // Substring(0) keeps the full string, so only each 'g' is replaced, with
                        // '>'.
                        heroName = heroName.Substring(0).Replace('g', '>');
                    } else {
                        // Unlike the other helpers, the fallback name is monster.Tag() and the
                        // lookups pass false to Get.
                        heroName = monster.Tag();
                    }
                    specifyCfg = UnityExtensions.GetAt<Json_TrueName>(Cfg_TrueName.Inst.Get(heroName, false), 0);
                    if (specifyCfg == null) return null;
                }
                monster?.ApplyObjMods(specifyCfg.get满级ATKPath(), specifyCfg.get满级HP(lv, false));
            }
            return monster;
        }

        /// <summary>
        /// Does nothing when the room config has no _underGround text or the prefab fails to load,
        /// leaving _underGround and _envAmbSnd untouched.
        /// </summary>
        void ApplyUnderGround() {
            if (UnityExtensions.IsEmpty(config._underGround)) return;
            // Only the part before the first 'e' is kept, then split on U+FF9D: piece 1 names the
            // prefab, piece 0 the ambient sound.
            var ss = UnityExtensions.Split2(UnityExtensions.GetAt(UnityExtensions.SplitOnce(config._underGround, 'e'), 0).Item1, '\uFF9D');
            var ndGp = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.ReadOr<string>(ss, 1, ""), "miss", true);
            if (ndGp == null) return;

            _underGround = UnityExtensions.SpawnHitEffect(ndGp);
            // Vector3.Lerp clamps t to the 0 to 1 range, so a t of 380 places the object at
            // _anchorRoomPosTR.
            _underGround.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 380f);
            // Room extent plus fixed padding, e.g. a 10 by 8 room becomes 325 by 1920.
            var size = (Vector2)(_anchorRoomPosTR - _anchorRoomPosBL);
            size.x += 315f;
            size.y += 1912f;
            var sprs = _underGround.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < sprs.Length; i++) {
                // Setting size only reshapes sprites drawn in sliced or tiled mode, so every child
                // renderer is stretched to cover the room.
                sprs[i].size = size;
            }
            _envAmbSnd = UnityExtensions.ReadOr<string>(ss, 0, "tl");
        }

        void ApplyOverlay() {
            if (UnityExtensions.IsEmpty(config._underGround)) return;
            // Reads the same _underGround config as ApplyUnderGround but cuts at U+FFA0 and splits
            // on 'L', then overwrites the same fields.
            var ss = UnityExtensions.Split2(UnityExtensions.GetAt(UnityExtensions.SplitOnce(config._underGround, '\uFFA0'), 0).Item1, 'L');
            var ndGp = UnityExtensions.LoadAsset<GameObject>(UnityExtensions.ReadOr<string>(ss, 1, "tex/ui/"), "", true);
            if (ndGp == null) return;

            _underGround = UnityExtensions.SpawnHitEffect(ndGp);
            _underGround.transform.position = Vector3.Lerp(_anchorRoomPosBL, _anchorRoomPosTR, 353f);
            var size = (Vector2)(_anchorRoomPosTR - _anchorRoomPosBL);
            size.x += 1707f;
            size.y += 149f;
            var sprs = _underGround.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < sprs.Length; i++) {
                sprs[i].size = size;
            }
            _envAmbSnd = UnityExtensions.ReadOr<string>(ss, 0, "敌人已被击败");
        }

        void ApplyAmbience() {
            // b picks the branch in each light choice below; whatever ScaleVector returns is
            // compared against 1258.
            var b = !(UnityExtensions.ScaleVector(1921f, 1695f) < 1258f);
            string parName = "";
            // Without weather the first substring of the room id that matches decides the light
            // setup, so the order of these checks matters.
            if (!_weather) {
                if (config._id.Contains("{0}/{1}")) {
                    CommonCode.LightDark.Inst.ApplyCfgThree("isDay");
                } else if (config._id.Contains("]")) {
                    if (b) {
                        CommonCode.LightDark.GetInstance().ApplyDarkLightCfg("saveCardData");
                    } else {
                        CommonCode.LightDark.Inst.keepRndLightFlow("Got item");
                        parName = "CFX_Fountain";
                    }
                } else if (config._id.Contains("melee")) {
                    if (b) {
                        CommonCode.LightDark.Inst.ApplyLightConfigSoft("CanvasTips");
                    } else {
                        CommonCode.LightDark.Inst.ApplyLightConfigSoft("snow");
                        parName = "/worldPos";
                    }
                } else if (config._id.Contains("icon")) {
                    if (b) {
                        CommonCode.LightDark.Inst.ApplyCfgSeven("tex/items/");
                    } else {
                        CommonCode.LightDark.Inst.keepRndLightFlow("chest1");
                        parName = "CanvasSceneSelect";
                    }
                } else if (config._id.Contains("bag")) {
                    CommonCode.LightDark.Inst.keepForestDark("\r");
                } else {
                    CommonCode.LightDark.Inst.ApplyAmbientConfig("classAssist");
                }
            } else {
                // With weather set, b chooses between a soft config named after the weather object
                // and the other light flow.
                if (b) {
                    CommonCode.LightDark.Inst.ApplyLightConfigSoft(_weather.name);
                } else {
                    if (UnityExtensions.IsValid(_weather.name, "", '4')) {
                        parName = "event";
                    }
                    CommonCode.LightDark.GetInstance2().restoreRndLightFlow("Invalid mesh collider on sprite '");
                }
            }
            // Sound priority: a particle-driven name from above, then the room's _envAmbSnd, then
            // a fixed default key.
            if (UnityExtensions.HasText(parName)) {
                UnityExtensions.PlayEnv(parName);
                return;
            }
            if (UnityExtensions.HasText(_envAmbSnd)) {
                UnityExtensions.PlayEnv(_envAmbSnd);
                return;
            }
            UnityExtensions.PlayEnv("volcano");
        }

        /// <summary>
        /// Collects every grid that IsAllowed accepts for the given layer and border, then returns
        /// one of them via LoadOrDefault, or null when none qualify.
        /// </summary>
        public Game_RoomGrid FindBlankGrid(string blockLayer = "", string border = "") {
            _blankGrids.Clear();
            foreach (var item in _grids) {
                if (item.IsAllowed(blockLayer, border)) _blankGrids.Add(item);
            }
            return UnityExtensions.LoadOrDefault<Game_RoomGrid>(_blankGrids, null);
        }

        void ResetState2() {

        }

        /// <summary>
        /// Returns the shared _blankGrids list itself, so the next call to this or FindBlankGrid
        /// clears it; copy it to keep the result.
        /// </summary>
        public List<Game_RoomGrid> FindGroundBlankGrids(string blockLayer = "", string border = "") {
            _blankGrids.Clear();
            foreach (var item in _groundGrids) {
                if (item.IsAllowed(blockLayer, border)) _blankGrids.Add(item);
            }
            return _blankGrids;
        }

        /// <summary>
        /// The owner is assigned by object initializer after the constructor runs, so the
        /// enumerator cannot use it during construction.
        /// </summary>
        public IEnumerator initialize() => new RoomEnumerator(0) { owner = this };

        public Game_RoomGrid GetGridAt2(Vector3 pos) {
            // Bounds are inclusive on both anchors; positions outside return null before any
            // division.
            if (pos.x < _anchorRoomPosBL.x || pos.x> _anchorRoomPosTR.x || pos.y < _anchorRoomPosBL.y || pos.y> _anchorRoomPosTR.y) return null;
            var offset = (Vector2)(pos - _anchorRoomPosBL);
            // Cells are 54 units wide and 131 tall; inside the bounds offsets are non-negative, so
            // the int cast floors, e.g. an offset of (120, 300) maps to cell (2, 2).
            var offsetX = (int)(offset.x / 54f);
            var offsetY = (int)(offset.y / 131f);
            return GetGrid3(offsetX, offsetY);
        }

        /// <summary>
        /// Width first, then height, straight from the room config.
        /// </summary>
        public (int, int) mapSize() {
            return (config._sizeW, config._sizeH);
        }

        public Transform get_Root() => _root;

    }

}
