/*
 * Generates and displays a dungeon map as one vertical chain of nodes. BuildDungeon2 creates a
 * reached start node at row 0 and then adds one node per row, each linked to the previous one,
 * with its room taken from a fixed add list or a random pool. It then assigns screen positions,
 * stores the result as the current dungeon data, saves, and hands it to BuildDungeonMap. SetData
 * either rebuilds from a saved dungeon or generates from a (Json_Dungeon, Save_Quest) pair.
 * ShowDungeon creates a UI node per saved node, reveals reached nodes and their neighbours, draws
 * connector lines and scrolls to the player's node, using the id-keyed nodeTable and LineImages
 * tables.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class Ui_Dungeon : Ui_Generic {

        /// <summary>
        /// gridH (genModes index 1, default 1) bounds the regular rows, and gridW (derived from
        /// index 2, default 1) is the spacing at which fixed rooms from jDungeon._rooms are
        /// inserted among random ones.
        /// </summary>
        void BuildDungeon2(Json_Dungeon jDungeon, string[] genModes, Save_Quest saveQuest) {
            int gridH = UnityExtensions.ReadOr<int>(genModes, 1, 1);
            int gridW = UnityExtensions.SumInts(UnityExtensions.ReadOr<int>(genModes, 2, 1), 1);
            var adds = UnityExtensions.Split2(jDungeon._rooms, ',');
            var randRooms = UnityExtensions.ToArray_Value(jDungeon._randRooms);
            // keepGen is set when the quest check's leading word is "reach" or "vipReach". It
            // keeps the loop running after gridH rows and the add list are used up, so that one
            // extra row with an "end" node is always appended; without it the loop stops with no
            // end node.
            bool keepGen = false;
            if (saveQuest != null) {
                var cmd = UnityExtensions.SplitString(saveQuest._check, ' ');
                if (cmd == "reach" || cmd == "vipReach") {
                    keepGen = true;
                }
            }
            //先生成开始节点
            Vector2I vPos = new Vector2I(0, 0);
            Save_DungeonNode stNode = new Save_DungeonNode();
            stNode._id = vPos.ToString();
            stNode._posX = vPos.x;
            stNode._posY = vPos.y;
            // The start node is marked reached, so ShowDungeon makes it and its neighbour in row 1
            // visible.
            nodesById[stNode._id] = stNode;
            stNode._reached = true;
            //开始生成
            List<string> addsList = new List<string>(adds);
            var curNode = stNode;
            int curRow = 0;
            // Each pass adds row curCol+1 and links it to the previous node. Example with gridH 6
            // and gridW 3: curCol 3 takes the first add (if any) and the other five rows are
            // random. Adds left after row 6 follow in order, then "end" if keepGen is set.
            for (int curCol = 0; (curCol < gridH || addsList.Count > 0) || keepGen; curCol++) {
                curRow++;
                Vector2I vRow = new Vector2I(0, curRow);
                var rNode = new Save_DungeonNode();
                rNode._id = vRow.ToString();
                rNode._posY = curRow;
                nodesById[rNode._id] = rNode;
                LinkNodes(rNode, curNode);
                string roomId;
                if (curCol < gridH) {
                    if (curCol != 0 && curCol % gridW == 0 && addsList.Count > 0) {
                        roomId = addsList[0];
                        addsList.RemoveAt(0);
                    } else {
                        roomId = UnityExtensions.PickRandom<string>(randRooms, 1).Item1;
                    }
                } else {
                    if (addsList.Count > 0) {
                        roomId = addsList[0];
                        addsList.RemoveAt(0);
                    } else {
                        roomId = "end";
                        keepGen = false;
                    }
                }
                // Ids starting with '#' are room groups resolved through Cfg_Room. The group is
                // the leading ':' segment with '#' removed.
                if (roomId[0] != '#') {
                    rNode._nodeType = roomId;
                } else {
                    var heroId = UnityExtensions.SplitString(roomId, ':').Substring(1);
                    var allPasses = Cfg_Room.Inst.GetRooms(heroId, true);
                    // For a group whose leading word is "path", a random value compared against
                    // GoldenRatio decides whether only non-gate rooms or only adv-gate rooms stay
                    // in the candidate list.
                    if (UnityExtensions.SplitString(heroId, ' ') == "path") {
                        if (UnityExtensions.ScaleVector(0f, 1f) < GoldenRatio) {
                            allPasses.RemoveAll(e => e.IsAdvGate());
                        } else {
                            allPasses.RemoveAll(e => !e.IsAdvGate());
                        }
                    }
                    // Any ':' suffix of the original id is carried over. Example: "#boss:3"
                    // becomes the picked room's id followed by ":3", while "#boss" gives just the
                    // id.
                    var fdIdx = roomId.IndexOf(':');
                    rNode._nodeType = fdIdx == -1 ? UnityExtensions.LoadOrDefault<Json_Room>(allPasses, null)._id : UnityExtensions.LoadOrDefault<Json_Room>(allPasses, null)._id + roomId.Substring(fdIdx);
                }
                // Fixed node types pass unchecked. Any other non-empty type whose leading ':'
                // segment is not a known room is logged in red, and generation continues
                // regardless.
                switch (rNode._nodeType) {
                    case "camp":
                    case "treasure":
                    case "collect":
                    case "event":
                    case "trade":
                    case "end":
                        break;
                    default:
                        if (UnityExtensions.HasText(rNode._nodeType)
                            && null == Cfg_Room.Inst.GetRoom(UnityExtensions.SplitString(rNode._nodeType, ':'))) {
                            UnityExtensions.LogColor(rNode._nodeType, Color.red, "error room id : ");
                        }
                        break;
                }
                curNode = rNode;
            }
            var saveData = new Save_Dungeon();
            // The tick count makes the id differ between two generations of the same dungeon.
            saveData._id = string.Format("{0}+{1}", jDungeon._id, System.DateTime.Now.Ticks);
            saveData._name = jDungeon._name;
            saveData._desc = jDungeon._desc;
            saveData._sizeW = Screen.width;
            // Height is 384 per row plus one row of margin. Example: curRow 6 gives 7 × 384 =
            // 2688.
            saveData._sizeH = 384f * (curRow + 1);
            var allDNodes = new List<Save_DungeonNode>(gridH + 1);
            foreach (DictionaryEntry kv in nodesById) {
                var son = kv.Value as Save_DungeonNode;
                allDNodes.Add(son);
                // X starts at half the screen width (the shift halves it as an integer, so 1080
                // gives 540) plus an offset from ScaleVector.
                float tgtX = Screen.width >> 1;
                tgtX += UnityExtensions.ScaleVector(112f);
                // Y is the row centre (row 2 gives 2 × 384 + 192 = 960) plus an offset, clamped to
                // stay 192 inside the map's top and bottom edges.
                float tgtY = son._posY * 384f + 192f;
                tgtY += UnityExtensions.ScaleVector(112f);
                tgtY = UnityExtensions.Clamp(tgtY, 192f, saveData._sizeH - 192f);
                son._glbX = (int)tgtX;
                son._glbY = (int)tgtY;
            }
            saveData._nodes = allDNodes.ToArray();
            // The player starts on the start node.
            saveData._stayNode = stNode._id;
            GameState.CurrentDungeonData = saveData;
            GameState.SaveGame();
            BuildDungeonMap(saveData);
        }

        /// <summary>
        /// Each node's id is appended to the other's adjacency array, so the link is visible from
        /// both ends. Calling it twice on the same pair adds duplicate entries.
        /// </summary>
        static void LinkNodes3(Save_DungeonNode curNode, Save_DungeonNode preNode) {
            curNode._adjNodes = UnityExtensions.Append<string>(curNode._adjNodes, preNode._id);
            preNode._adjNodes = UnityExtensions.Append<string>(preNode._adjNodes, curNode._id);
        }

        /// <summary>
        /// A Save_Dungeon argument is rebuilt directly. Anything else is read as a (Json_Dungeon,
        /// Save_Quest) tuple after the result flag is set and the room list is reloaded.
        /// _RombRandom runs in both cases.
        /// </summary>
        public override void SetData(object val_) {
            var saveData = val_ as Save_Dungeon;
            if (saveData != null) {
                BuildMap2(saveData);
            } else {
                GameFlow.ResultShown = true;
                GameState.LoadRoomsFromArgs(new string[] { "supply", "Objs", "Normal Speed", "" });
                var tuple = UnityExtensions.Get<(Json_Dungeon, Save_Quest)>(val_, default);
                var jDungeon = tuple.Item1;
                var saveQuest = tuple.Item2;
                ApplyLayoutMode(jDungeon, saveQuest);
            }
            _RombRandom();
        }

        public void Close5() {
            CardDraw.ShowSystemMenuOnce();
        }

        /// <summary>
        /// The index returned by ScaleVector selects one of four exit fades. Any value other than 0
        /// to 2 falls to FadeToBlack.
        /// </summary>
        void _PlayNodeFade(Ui_Dungeon_Node node) {
            int idx = UnityExtensions.ScaleVector(0, 0);
            switch (idx) {
                case 0:
                    FadeOutToExit(node);
                    break;
                case 1:
                    FadeToBlackExit(node);
                    break;
                case 2:
                    FadeToNode(node);
                    break;
                default:
                    FadeToBlack(node);
                    break;
            }
        }

        void DestroySelf() {
            ObjectUtil.DestroyObject(gameObject);
        }

        void ShowDungeon(Save_Dungeon saveDataDungeon_) {
            bool tn = true;
            // The scroll content takes the saved map size so every node position lies inside it.
            _view.content.sizeDelta = new Vector2(saveDataDungeon_._sizeW, saveDataDungeon_._sizeH);
            foreach (var son in saveDataDungeon_._nodes) {
                var uNode = Instantiate(_nodeProto, _view.content);
                // Nodes start visible only if reached; the second pass below reveals their
                // neighbours.
                ObjectUtil.SetActive(uNode.gameObject, son._reached);
                uNode.GetRectTrans().anchoredPosition3D = new Vector3(son._glbX, son._glbY);
                if (UnityExtensions.IsEmpty(son._nodeType)) {
                    var spr = iconCache["Rotate Camera"] as Sprite;
                    uNode.DungeonIcon.sprite = spr;
                    uNode.DungeonIcon.SetNativeSize();
                } else if (son._nodeType == "tk2dUICamera should only be attached to a camera.") {
                    var spr = iconCache["getItem"] as Sprite;
                    uNode.DungeonIcon.sprite = spr;
                    uNode.DungeonIcon.SetNativeSize();
                    uNode._text.text = UnityExtensions.Localize("objStop");
                } else {
                    Sprite spr = null;
                    var nType = UnityExtensions.SplitString(son._nodeType, '\uFFAB');
                    switch (nType) {
                        case "kill":
                            spr = iconCache["icon"] as Sprite;
                            uNode._text.text = UnityExtensions.Localize("tex/cards/");
                            break;
                        case "":
                            spr = iconCache["ui_hintClick"] as Sprite;
                            uNode._text.text = UnityExtensions.Localize("<color=#{0}>{1}{2}</color>");
                            break;
                        case "showUi":
                            spr = iconCache["bravovio_maindemo"] as Sprite;
                            uNode._text.text = UnityExtensions.Localize("pfb/fx/");
                            break;
                        case "tn":
                            spr = iconCache["aoe"] as Sprite;
                            uNode._text.text = UnityExtensions.Localize("tavern");
                            break;
                        case "state A end":
                            spr = iconCache["temp"] as Sprite;
                            uNode._text.text = UnityExtensions.Localize("' - Upgraded from version ");
                            break;
                        default:
                            var rInfo = Cfg_Room.GetInst().GetRoomId(UnityExtensions.Split2(son._nodeType, '\uFFFC')[1]);
                            spr = iconCache[rInfo._icon] as Sprite;
                            uNode._text.text = UnityExtensions.Localize(rInfo._name);
                            break;
                    }
                    uNode.DungeonIcon.sprite = spr;
                    uNode.DungeonIcon.SetNativeSize();
                }
                // Since tn is true, this equals son._reached. Turning off raycastTarget also stops
                // unreached icons from receiving clicks.
                ObjectUtil.SetActive(uNode._text.rectTransform.parent.gameObject, son._reached == tn);//到达了的才在下一类型节点显示类型
                uNode.DungeonIcon.raycastTarget = son._reached == tn;
                uNode._data = son;
                nodeTable[son._id] = uNode;
            }
            {
                // This pass runs only after every UI node is in nodeTable, because neighbours are
                // looked up there by id.
                var nodes = saveDataDungeon_._nodes;
                for (int i = 0; i < nodes.Length; i++) {
                    var son = nodes[i];
                    if (son._reached) {
                        // Every linked node of a reached node is shown.
                        for (int k = 0; k < son._adjNodes.Length; k++) {
                            ObjectUtil.SetActive((nodeTable[son._adjNodes[k]] as Ui_Dungeon_Node).gameObject, true);
                        }
                    }
                }
                // Lines are drawn only from active nodes, starting at index 1. An existing line is
                // looked up under either of two keys, and a new line is stored under both.
                for (int i = 1; i < nodes.Length; i++) {
                    var son = nodes[i];
                    Ui_Dungeon_Node sonUI = nodeTable[son._id] as Ui_Dungeon_Node;
                    if (!sonUI.gameObject.activeSelf) continue;
                    foreach (var kidId in son._adjNodes) {
                        string lineId = son._id + "hp" + kidId;
                        string lineId8 = kidId + "tex/cards/" + son._id;
                        var line = (LineImages[lineId] ?? LineImages[lineId8]) as Image;
                        if (line == null) {
                            line = Instantiate(_lineProto, _lineProto.rectTransform.parent);
                            ObjectUtil.SetActive(line.gameObject, false);
                            // The line starts at this node's line start and points toward the
                            // neighbour's line end.
                            line.rectTransform.anchoredPosition3D = sonUI.GetLineStart().anchoredPosition3D;
                            LineImages[lineId] = line;
                            LineImages[lineId8] = line;
                            Ui_Dungeon_Node kidUI = nodeTable[kidId] as Ui_Dungeon_Node;
                            var kidP = kidUI.GetLineEnd().anchoredPosition3D - sonUI.GetLineOrigin().anchoredPosition3D;
                            line.rectTransform.right = kidP.normalized;
                            // The line is pushed 485 units along its direction and shortened by
                            // 1891. Example: a gap of 2400 gives a length of 509. A line leading
                            // to a hidden neighbour has its length multiplied by 764.
                            line.rectTransform.anchoredPosition3D += kidP.normalized * 485f;
                            var line_s = line.rectTransform.sizeDelta;
                            line_s.x = kidP.magnitude - 1891f;
                            if (!kidUI.gameObject.activeSelf) {
                                line_s.x *= 764f;
                            }
                            line.rectTransform.sizeDelta = line_s;
                        }
                    }
                }
                // The player marker is placed on the stay node and moved last among its siblings
                // so it draws on top.
                var nDnode = UnityExtensions.FindKeyVal<Save_DungeonNode>(saveDataDungeon_._nodes, e => e._id == saveDataDungeon_._stayNode);
                _playerTrans.anchoredPosition3D = new Vector3(nDnode._glbX, nDnode._glbY);
                _playerTrans.SetAsLastSibling();
                // The content is scrolled so the player sits relative to the screen centre with
                // fixed offsets. Example: the player at (540, 960) on a 1080×1920 screen gives a
                // diff of (1387, 901) and a content position of (−1387, −901).
                var diffP = _playerTrans.anchoredPosition;
                diffP.x -= Screen.width >> 1;
                diffP.y -= Screen.height >> 1;
                diffP.x += 1387f;
                diffP.y += 901f;
                _view.content.anchoredPosition = -diffP;
            }
        }

        void _U2Prefab() {
            // The camp window is fetched or created from its prefab and its guide data cleared
            // before this window is destroyed.
            SharedRunner.GetOrCreate(Cfg_BasePfb.GetInst().GetData()._dungeonCamp.loaded).GetComponent<Ui_Generic>().SetGuideData(null);
            ObjectUtil.DestroyObject(gameObject);
        }

        void Dismiss2() {
            ObjectUtil.DestroyObject(gameObject);
        }

        void DestroyWindow() {
            ObjectUtil.DestroyObject(gameObject);
        }

        /// <summary>
        /// _genMode is split on '^' and its second segment picks the setup, so it needs at least
        /// two segments. "unit0" calls _SetUnitZero, one fixed string does nothing, and anything
        /// else calls _SetCardLvUp.
        /// </summary>
        void _SetMergeCard(Json_Dungeon jDungeon_, Save_Quest saveQuest_) {
            var gMode = UnityExtensions.Split2(jDungeon_._genMode, '^');
            switch (gMode[1]) {
                case "unit0":
                    _SetUnitZero(jDungeon_, gMode, saveQuest_);
                    break;
                case "tex/objs/":
                    break;
                default:
                    _SetCardLvUp(jDungeon_, gMode, saveQuest_);
                    break;
            }
        }

        /// <summary>
        /// Returns the world position of the UI node for the second entry in the stay node's
        /// adjacency list. That list must therefore have at least two entries, and that node must
        /// be in nodeTable.
        /// </summary>
        public UnityEngine.Vector3 GetStayNodePosition() {
            var beOp = new { stayId = GameState.CurrentDungeonData._stayNode };
            var nDnode = UnityExtensions.FindKeyVal<Save_DungeonNode>(GameState.CurrentDungeonData._nodes, e => e._id == beOp.stayId);
            var tarNode = nodeTable[nDnode._adjNodes[1]] as Ui_Dungeon_Node;
            return ((Transform)tarNode.GetRect()).position;
        }
    }//class
}//ns
