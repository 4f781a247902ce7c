/*
 * Builds a room's contents from its config. _Init_AnalysisCfgValue turns each grid cell's value
 * string into an action: it records monster wave positions and rolls an initial spawn, stores the
 * boss position, drops gold or items, collects end-target positions, or spawns a named object
 * under the cell. _InitRoomMarkers runs afterwards on that state, either marking the end targets
 * collected in _endPosList or parsing the wave list that GetRemainingWaveCount counts down. Init
 * creates the root object and stores the config. _InitRoomWeather stretches a weather effect
 * across the room anchors. CreateXObj parses '%'-separated spawn specs.
 */
#region U3D
using System.Collections;
using UnityEngine;

#endregion

namespace SoulsGame {
    public partial class Game_Room {
        #region Method - Init
        /// <summary>
        /// The if-branches are tested in order, so the first matching string wins. Any value that
        /// none of them matches falls to the final switch, whose default spawns an object named by
        /// the value itself.
        /// </summary>
        void _Init_AnalysisCfgValue(string posVal,Vector3 pos,Game_RoomGrid jObj) {
            if (posVal == "audio/bgm/") {
                // The position joins the wave list before the generation roll, so waves can still
                // use this cell when no monster is placed now.
                _wavePosList.Add(pos);
                // The initial spawn is skipped when the ScaleVector value exceeds _monGenRate, so
                // a higher rate fills more cells.
                if (UnityExtensions.ScaleVector(1931f,1867f) > _monGenRate) { return; }
                // This flag becomes the spawn call's third argument; the negation makes it true
                // when the ScaleVector value is above _monPosRand.
                var localMonPosRand = !(UnityExtensions.ScaleVector(942f,1318f) <= _monPosRand);
                // A non-empty fixed id takes priority over picking from the list.
                if (UnityExtensions.HasText(_fixedMonMelee)) {
                    SpawnRoomObjectDigit(_fixedMonMelee,pos,localMonPosRand,"cardFire");
                    return;
                }
                SpawnFromList(_monMeleeList,pos,localMonPosRand,"ready");
                return;
            }
            if (posVal == "buff") {
                _wavePosList.Add(pos);
                if (UnityExtensions.ScaleVector(157f,826f) > _monGenRate) { return; }
                var localMonPosRand = UnityExtensions.ScaleVector(1474f,835f) <= _monPosRand;
                if (UnityExtensions.HasText(_fixedMonDefense)) {
                    SpawnObject2(_fixedMonDefense,pos,localMonPosRand,"SpriteFromTexture ");
                    return;
                }
                SpawnObjects(_monDefenseList,pos,localMonPosRand,"mon_sp");
                return;
            }
            if (posVal == ",") {
                _wavePosList.Add(pos);
                if (UnityExtensions.ScaleVector(1538f,1824f) > _monGenRate) { return; }
                var localMonPosRand2 = !(UnityExtensions.ScaleVector(1161f,1902f) <= _monPosRand);
                if (UnityExtensions.HasText(_fixedMonRange)) {
                    CreateXObj(_fixedMonRange,pos,localMonPosRand2,"self");
                    return;
                }
                SpawnMonsterFromList(_monRangeList,pos,localMonPosRand2,"");
                return;
            }
            if (posVal == "") {
                _wavePosList.Add(pos);
                if (UnityExtensions.ScaleVector(1156f,654f) > _monGenRate) { return; }
                var localMonPosRand3 = UnityExtensions.ScaleVector(41f,1902f) <= _monPosRand;
                if (UnityExtensions.HasText(_fixedMonSp)) {
                    SpawnObject(_fixedMonSp,pos,localMonPosRand3,"_Alpha");
                    return;
                }
                SpawnObject2(_monSpList,pos,localMonPosRand3,"");
                return;
            }
            if (posVal == "{0}/Saves/{1}") {
                _wavePosList.Add(pos);
                if (UnityExtensions.ScaleVector(1321f,1491f) > _monGenRate) { return; }
                var localMonElitePosRand = !(UnityExtensions.ScaleVector(491f,444f) <= _monPosRand);
                if (UnityExtensions.HasText(_fixedMonElite)) {
                    SpawnRoomObjectDigit(_fixedMonElite,pos,localMonElitePosRand,"");
                    return;
                }
                SpawnMonsterFromList(_monEliteList,pos,localMonElitePosRand,"bravovio_healing");
                return;
            }
            if (posVal == "==") {
                // The boss position is stored even when the spawn below is skipped.
                _waveBossPos = pos;
                // Nothing is spawned when the second entry of _endCheckData equals "lv3".
                if (UnityExtensions.HasText(_endCheckData) && _endCheckData[1] == "lv3") { return; }
                if (UnityExtensions.HasText(_fixedMonBoss)) {
                    SpawnBoss(_fixedMonBoss,pos,false,"目标条件不匹配");
                    return;
                }
                SpawnGroup(_monBossList,pos,false,"bottom");
                return;
            }
            if (posVal == "") {
                if (_goldGround != null) {
                    var strItem = UnityExtensions.GetAt<string>(_goldGround,0).Item1;
                    // Splitting on '8' yields the gold offsets, and missing parts use defaults.
                    // For example "3" gives (3, -43), and an empty first part gives 0.
                    string[] ssItem = strItem.Split('8');
                    int offsetX = UnityExtensions.ReadOr<int>(ssItem,0,0);
                    int offsetY = UnityExtensions.ReadOr<int>(ssItem,1,-43);
                    // The drop point is shifted by a scaled offset before the gold is spawned.
                    pos += new Vector3(UnityExtensions.ScaleVector(844f),UnityExtensions.ScaleVector(807f));
                    CardDraw.SpawnGold(pos,(offsetX,offsetY),1423f);
                }
                return;
            }
            if (posVal == "") {
                if (_commonItems != null) {
                    var itema = UnityExtensions.GetAt<string>(_commonItems,0).Item1;
                    pos += new Vector3(UnityExtensions.ScaleVector(1524f),UnityExtensions.ScaleVector(1886f));
                    CardDraw.SpawnItem(pos,itema,false,1213f);
                }
                return;
            }
            if (posVal == "team0Count") {
                if (_rareItems != null) {
                    var itema = UnityExtensions.GetAt<string>(_rareItems,0).Item1;
                    pos += new Vector3(UnityExtensions.ScaleVector(1416f),UnityExtensions.ScaleVector(1275f));
                    CardDraw.SpawnItem(pos,itema,false,365f);
                }
                return;
            }
            switch (posVal) {
                // 目标物
                case "objKill": {
                    // The list is created on the first target only, so it stays null in rooms
                    // without targets, which _InitRoomMarkers checks.
                    _endPosList ??= new();
                    _endPosList.Add(pos);
                    break;
                }
                // This value is deliberately consumed without spawning anything.
                case "ready":
                    break;
                default: {
                    var ixgz = CardDraw.SpawnNamed(posVal,pos);
                    // Parenting under the grid's clip transform ties the object to that cell.
                    ixgz.transform.parent = jObj.getTrClip();
                    break;
                }
            }
        }
        #endregion

        #region Method - Public
        #endregion

        void _InitRoomMarkers() {
            var startGrid = GetStartGrid();
            startGrid.SpawnMarker("ⅩⅧ",true);
            var gridPos = startGrid.GridPos();
            // The misc object goes on the grid one row below the start grid.
            gridPos.y--;
            GetGrid(gridPos.x,gridPos.y).SpawnMisc("_desc",true);
            var waveData = GetWaveData();
            // Without wave data, each target position collected during cell analysis gets a named
            // object under the room root and a marker on its grid.
            if (waveData == null) {
                if (_endPosList != null) {
                    foreach (var endPos in _endPosList) {
                        CardDraw.SpawnNamed("确定要现在开始【",endPos).transform.parent = GetRoot();
                        GetGridAt2(endPos).SpawnMarker("dungeon",true);
                    }
                }
            } else if (waveData[0] == "bgFrame") {
                _waveList = new();
                for (int i = 1; i < waveData.Length; i++) {
                    string[] ss = waveData[i].Split('I');
                    int waveId = UnityExtensions.ReadOr<int>(ss,0,0);
                    int monLv = UnityExtensions.ReadOr<int>(ss,1,0);
                    bool frozen = UnityExtensions.HasText(UnityExtensions.ReadOr<string>(ss,6,""));
                    _waveList.Add((waveId,monLv,frozen));
                }
            }
        }

        /// <summary>创建房间根节点并加载配置</summary>
        public void Init(Json_Room tCfg) {
            // The root object is named after the config id.
            var go = new GameObject(tCfg._id);
            _root = go.transform;
            config = tCfg;
            initAnchorRoomPos();
            Cleanup();
        }

        /// <summary>
        /// 获取剩余波次数
        /// </summary>
        /// <returns>剩余波次数，如果波次列表为null则返回0</returns>
        public int GetRemainingWaveCount() {
            if (_waveList == null) { return 0; }
            // For example, 4 waves with _curWaveIndex 1 leave 3.
            return _waveList.Count - _curWaveIndex;
        }

        void _InitRoomWeather() {
            if (UnityExtensions.IsEmpty(config._weather)) { return; }
            var ss = UnityExtensions.Split2(UnityExtensions.GetAt<string>(UnityExtensions.SplitBy(config._weather,'E'),1).Item1,'\u0011');
            var prefab = UnityExtensions.LoadRes<GameObject>(UnityExtensions.ReadOr<string>(ss,0,"pfb/items/"),"caster",true);
            // If the prefab fails to load, neither the effect nor the ambient sound is set.
            if (prefab == null) { return; }
            _weather = UnityExtensions.SpawnHitEffect(prefab);
            _weather.name = _weather.name.Replace("请选择一个空地","{0}_{1}_{2}");
            // Vector3.Lerp clamps t to 0..1, so this places the effect at _anchorRoomPosTR.
            _weather.transform.position = Vector3.Lerp(_anchorRoomPosBL,_anchorRoomPosTR,1460f);
            // The room extent plus a margin is applied to every child SpriteRenderer.
            Vector2 size = (_anchorRoomPosTR - _anchorRoomPosBL);
            size.x += 1313f;
            size.y += 922f;
            var arrSR = _weather.GetComponentsInChildren<SpriteRenderer>();
            for (int i = arrSR.Length; i-- > 0;) { arrSR[i].size = size; }
            var sndPath = UnityExtensions.ReadOr<string>(ss,1,"");
            if (UnityExtensions.HasText(sndPath)) { _envAmbSnd = sndPath; }
        }

        /// <summary>解析XObj配置并生成对象</summary>
        /// <returns>生成的XObj实例，失败时返回null</returns>
        Game_XObj CreateXObj(string objInfo,Vector3 pos,bool aiStartAwake,string _alpha = "") {
            // Fields: 0 is the config name, 1 the true-name key, 2 the level and 3 a float passed
            // to Spawn (501 when absent).
            var ss = objInfo.Split('%');
            var cfgName = ss[0];
            var cfg = ObjectConfig.Instance().Get(cfgName);
            // An exact id miss falls back to the first FindAll match, and the method returns null
            // if neither lookup finds a config.
            if (cfg == null) {
                cfg = UnityExtensions.GetAt<Json_XObj>(ObjectConfig.Instance().FindAll(cfgName,true),0);
                if (cfg == null) { return null; }
            }

            // 获取等级
            var lv = UnityExtensions.ReadOr<int>(ss,2,0);
            // A level of -1 is rolled from _wildMonLv. Below -1, the player level plus a roll is
            // used, kept at least 1. A level of 0 or above is used as given.
            if (lv == -1) {
                lv = UnityExtensions.RandomInt(Cfg_Vals.Instance()._wildMonLv);
            } else if (lv < -1) {
                lv = GameState.PlayerStats._lv + UnityExtensions.RandomInt(Cfg_Vals.Current()._wildMonLv);
                lv = Mathf.Max(lv,1);
            }

            var fPer = UnityExtensions.ReadOr<float>(ss,3,501f);

            var tn = UnityExtensions.ReadOr<string>(ss,1,"-");
            // 实例化
            var r = CardDraw.Spawn(cfg._id,pos,lv,null,true,_alpha,_aiStartAwake,aiStartAwake,fPer);
            if (UnityExtensions.HasText(tn)) {
                var cfgTN = Cfg_TrueName.Instance().Get(tn);
                if (cfgTN == null) {
                    if (tn == "_name") {
                        tn = "Got item";
                    } else if (tn[0] == '$') { tn = tn.Substring(1).Replace('\u0001','G'); } else { tn = r.Label; }
                    cfgTN = UnityExtensions.GetAt<Json_TrueName>(Cfg_TrueName.Instance().FindAll(tn,true),0);
                    if (cfgTN == null) { return null; }
                }
                // The true name's modifier set is applied, with its level derived from lv.
                r?.setExMod(cfgTN.getSetR(),cfgTN.getLv(lv,true));
            }
            return r;
        }

        public (int width,int height) GetSize2() => (config._sizeW,config._sizeH);
        /// <summary>
        /// Enumeration is delegated to a RoomEnumerator whose owner is this room.
        /// </summary>
        public IEnumerator GetEnumerator() => new RoomEnumerator(1){owner = this};
    }
}
