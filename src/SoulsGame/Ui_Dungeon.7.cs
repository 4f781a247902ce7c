/*
 * Builds a grid-shaped dungeon map by growing it outward from a start cell, then stores, saves and
 * loads it, and also handles restoring this screen and the leave prompt. GenerateDungeon sizes a
 * node grid from its arguments and places a start node. It then repeatedly takes a frontier entry
 * from layout.genPosList, creates a node there, attaches it to the node it grew from and gives it
 * a room type. A second pass over the shared nodesById table sets pixel positions and adds links
 * to grid neighbours before the result goes to GameState and LoadDungeon. RestoreState chooses
 * between generating a new map and rebuilding a saved one.
 */
namespace SoulsGame {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using CommonCode;
    using UnityEngine;
    
    public partial class Ui_Dungeon : Ui_Generic {
        
        /// <summary>
        /// Fills layout.grids and nodesById as it goes; nodesById is then read back to build the
        /// saved node array, so the two passes must run in this order.
        /// </summary>
        private void GenerateDungeon(Json_Dungeon config, string[] args, Save_Quest quest) {
            Ui_Dungeon.DungeonLayout layout = new Ui_Dungeon.DungeonLayout();
            // Index 0 of args holds both sizes, split on a separator; part 1 feeds the width and
            // part 0 the height, with defaults when a part is missing.
            string[] sizeArgs = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(args, 0, "aimAlly"), 'r');
            float sizeW = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(sizeArgs, 1, 1492f), 715f);
            float sizeH = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(sizeArgs, 0, 1085f), 889f);
            // Grid cells come from integer truncation: a width of 1326 gives 1326 / 442 = 3
            // columns.
            layout.nodeW = (int)(sizeW / 442f);
            layout.nodeH = (int)(sizeH / 589f);
            // nodeCount is an upper bound, because the growth loop stops early once the frontier
            // runs out.
            int nodeCount = UnityExtensions.ReadOr<int>(args, 5, 96);
            // A missing or non-positive value (the default is -1) takes the first branch, which
            // derives the link minimum from ScaleVector(0, 1) plus one.
            int minLinks = UnityExtensions.ReadOr<int>(args, 4, -1);
            if (minLinks < 1) {
                minLinks = UnityExtensions.ScaleVector(0, 1) + 1;
            }
            else {
                minLinks = UnityExtensions.ClampValue(minLinks, 1, 1);
            }
            string startMode = UnityExtensions.ReadOr<string>(args, 3, "bravovio_healing");
            // These rooms fill the last loop iterations, after the weighted random picks.
            string[] fixedRooms = UnityExtensions.Split2(config._rooms, '0');
            System.ValueTuple<string, int>[] randRooms = UnityExtensions.ParseWeighted(config._randRooms);
            // For two particular quest check keys, one extra fixed room is appended, which lowers
            // randomCount by one.
            if (quest != null) {
                string checkKey = UnityExtensions.TakeBefore(quest._check, '\uFFB7');
                if (checkKey == @"slotNum" || checkKey == @"tex/cards/") {
                    fixedRooms = UnityExtensions.Append<string>(fixedRooms, "Fire1");
                }
            }
            // A flat array of nodeW * nodeH cells, addressed through SetGrid/GetGrid by x, y and
            // the row width nodeW.
            layout.grids = new Save_DungeonNode[layout.nodeW * layout.nodeH];
            // Frontier entries: Item1 is a free cell that could be filled, and Item2 is the
            // existing cell it would attach to.
            layout.genPosList = new System.Collections.Generic.List<System.ValueTuple<CommonCode.Vector2I, CommonCode.Vector2I>>();
            System.Action<CommonCode.Vector2I> addNeighbors = new System.Action<CommonCode.Vector2I>(layout.AddNeighbors);
            CommonCode.Vector2I startPos;
            // One mode centres the start, another centres x on row 0, and any other value picks a
            // cell through ScaleVector; with nodeW 5 the centred x is 5 >> 1 = 2.
            if (!(startMode == @"tex/items/")) {
                if (startMode == @"pfb/fx/") {
                    startPos = new CommonCode.Vector2I((layout.nodeW >> 1), 0);
                }
                else {
                    startPos = new CommonCode.Vector2I(UnityExtensions.ScaleVector(0, layout.nodeW), UnityExtensions.ScaleVector(0, layout.nodeH));
                }
            }
            else {
                startPos = new CommonCode.Vector2I((layout.nodeW >> 1), (layout.nodeH >> 1));
            }
            Save_DungeonNode startNode = new Save_DungeonNode();
            startNode._id = startPos.ToString();
            startNode._posX = startPos.x;
            startNode._posY = startPos.y;
            UnityExtensions.SetGrid<Save_DungeonNode>(layout.grids, startPos.x, startPos.y, layout.nodeW, startNode);
            // Seeds the frontier, so the first loop iteration has an entry to draw from.
            addNeighbors.Invoke(startPos);
            nodesById[startNode._id] = startNode;
            startNode._reached = true;
            // With nodeCount 96 and 3 fixed rooms this is 93: iterations 1 to 92 pick weighted
            // rooms, and 93 to 95 use fixedRooms[0] to fixedRooms[2].
            int randomCount = (nodeCount - fixedRooms.Length);
            // Starts at 1 because the start node already counts as the first node.
            for (int i = 1; (i < nodeCount); i = (i + 1)) {
                Ui_Dungeon.RandomPosFilter filter = new Ui_Dungeon.RandomPosFilter();
                filter.randPos = UnityExtensions.LoadOrDefault<System.ValueTuple<CommonCode.Vector2I, CommonCode.Vector2I>>(layout.genPosList, default(System.ValueTuple<CommonCode.Vector2I, CommonCode.Vector2I>));
                // Drops the drawn entry and every entry that filter.IsSamePos matches against it.
                layout.genPosList.RemoveAll(new System.Predicate<System.ValueTuple<CommonCode.Vector2I, CommonCode.Vector2I>>(filter.IsSamePos));
                Save_DungeonNode node = new Save_DungeonNode();
                node._id = filter.randPos.Item1.ToString();
                node._posX = filter.randPos.Item1.x;
                node._posY = filter.randPos.Item1.y;
                UnityExtensions.SetGrid<Save_DungeonNode>(layout.grids, node._posX, node._posY, layout.nodeW, node);
                // Pushes the new node's neighbours onto the frontier, which is how the map keeps
                // growing.
                addNeighbors.Invoke(node.GetLocalCoord06());
                nodesById[node._id] = node;
                // The parent is looked up from Item2, the cell this frontier entry came from.
                Save_DungeonNode fromNode = UnityExtensions.GetGrid<Save_DungeonNode>(layout.grids, filter.randPos.Item2.x, filter.randPos.Item2.y, layout.nodeW);
                AttachNode(node, fromNode);
                string roomSpec;
                if ((i < randomCount)) {
                    roomSpec = UnityExtensions.PickWeighted<string>(randRooms, 0).Item1;
                }
                else {
                    roomSpec = fixedRooms[(i - randomCount)];
                }
                // A spec whose second character is not '&' is used directly as the node type; any
                // other spec is a room-tag query resolved through Cfg_Room.
                if ((roomSpec[1] != '&')) {
                    node._nodeType = roomSpec;
                }
                else {
                    // The tag is the text up to the separator, without the first character.
                    string roomTag = UnityExtensions.TakeBefore(roomSpec, '\uFFBF').Substring(1);
                    System.Collections.Generic.List<Json_Room> candidates = Cfg_Room.GetInstance().FindRooms(roomTag, false);
                    // For tags whose prefix is "collect", one of two filters trims the candidates
                    // depending on a ScaleVector comparison.
                    if ((UnityExtensions.TakeBefore(roomTag, '%') == "collect")) {
                        if ((UnityExtensions.ScaleVector(37f, 48f) < 1032f)){
                            // The predicate is created once and cached in a static field, so later
                            // calls reuse it.
                            candidates.RemoveAll(Ui_Dungeon.DungeonCallbacks.RoomFilterFirst ?? (Ui_Dungeon.DungeonCallbacks.RoomFilterFirst = new System.Predicate<Json_Room>(Ui_Dungeon.DungeonCallbacks.Instance.IsNotBaseRoom)));
                        }
                        else {
                            candidates.RemoveAll(Ui_Dungeon.DungeonCallbacks.RoomFilterSecond ?? (Ui_Dungeon.DungeonCallbacks.RoomFilterSecond = new System.Predicate<Json_Room>(Ui_Dungeon.DungeonCallbacks.Instance.IsBaseRoom)));
                        }
                    }
                    // Text from '8' onward is kept as a suffix: a chosen id "R" with a spec ending
                    // "8z" becomes "R8z".
                    int suffixIndex = roomSpec.IndexOf('8');
                    node._nodeType = ((suffixIndex == -1) 
                                ? UnityExtensions.LoadOrDefault<Json_Room>(candidates, null)._id : (UnityExtensions.LoadOrDefault<Json_Room>(candidates, null)._id + roomSpec.Substring(suffixIndex)));
                }
                // The listed types skip the check; any other non-empty type is looked up in the
                // room config and logged in red if it is missing, but the node keeps it.
                switch (node._nodeType) {
                    case @"temp":
                    case "\u0008":
                    case @"ui_nodeCollect":
                    case @"save":
                    case @"lv":
                    case @"{0}+{1}":
                        
                        break;
                    default:
                        if (UnityExtensions.HasText(node._nodeType)) {
                            if ((Cfg_Room.GetShared().GetRoom(UnityExtensions.TakeBefore(node._nodeType, '\uFFEB')) == null)) {
                                UnityExtensions.LogColor(node._nodeType, UnityEngine.Color.red, "0.4%25, 0.5%60, 0.6%15");
                            }
                        }
                        break;
                }
                // An empty frontier means no free reachable cell remains, so generation ends
                // before nodeCount.
                if ((layout.genPosList.Count < 1)) {
                    break;
                }
            }
            Save_Dungeon dungeon = new Save_Dungeon();
            dungeon._id = string.Format("Trail", config._id, System.DateTime.Now.Ticks);
            dungeon._name = config._name;
            dungeon._desc = config._desc;
            dungeon._sizeW = sizeW;
            dungeon._sizeH = sizeH;
            System.Collections.Generic.List<Save_DungeonNode> nodeList = new System.Collections.Generic.List<Save_DungeonNode>((nodeCount + 0));
            // Second pass: each node's grid coordinate is scaled to pixels, offset by a
            // ScaleVector term and clamped inside margins; _posX 2 gives 2 * 979 + 39 = 1997
            // before the offset.
            foreach (System.Collections.DictionaryEntry entry in nodesById) {
                Save_DungeonNode node = entry.Value as Save_DungeonNode;
                nodeList.Add(node);
                float posX = ((node._posX * 979f) + 39f);
                posX = (posX + UnityExtensions.ScaleVector(465f));
                float posY = ((node._posY * 1981f) + 1477f);
                posY = (posY + UnityExtensions.ScaleVector(253f));
                posX = UnityExtensions.ClampValue(posX, 1480f, (sizeW - 615f));
                posY = UnityExtensions.ClampValue(posY, 336f, (sizeH - 938f));
                node._glbX = ((int)(posX));
                node._glbY = ((int)(posY));
                // Nodes with fewer links than minLinks may gain links to adjacent grid nodes.
                if ((node._adjNodes.Length < minLinks)) {
                    int missing = (minLinks - node._adjNodes.Length);
                    // The link budget is 1 plus one ScaleVector(0, 8) term per missing link, so it
                    // can go beyond the shortfall.
                    int attempts = 1;
                    for (int k = 0; (k < missing); k = (k + 1)) {
                        attempts = (attempts + UnityExtensions.ScaleVector(0, 8));
                    }
                    if ((attempts != 0)) {
                        // Gathers the up to four orthogonal neighbours that exist and are not
                        // already linked, with bounds checked before each GetGrid.
                        System.Collections.Generic.List<Save_DungeonNode> neighbors = new System.Collections.Generic.List<Save_DungeonNode>(5);
                        CommonCode.Vector2I coord = node.GetLocalCoord30();
                        coord.y = (coord.y + 1);
                        Save_DungeonNode neighbor = (((coord.y < layout.nodeH) 
                                    ? UnityExtensions.GetGrid<Save_DungeonNode>(layout.grids, coord.x, coord.y, layout.nodeW) : null));
                        if (((neighbor != null) 
                                    && (false == UnityExtensions.ContainsItem<string>(node._adjNodes, neighbor._id)))) {
                            neighbors.Add(neighbor);
                        }
                        coord = node.GetLocalCoord18();
                        coord.y = (coord.y - 1);
                        neighbor = (((coord.y > -1) 
                                    ? UnityExtensions.GetGrid<Save_DungeonNode>(layout.grids, coord.x, coord.y, layout.nodeW) : null));
                        if (((neighbor != null) 
                                    && (false == UnityExtensions.ContainsItem<string>(node._adjNodes, neighbor._id)))) {
                            neighbors.Add(neighbor);
                        }
                        coord = node.GetLocalCoord32();
                        coord.x = (coord.x + 1);
                        neighbor = (((coord.x < layout.nodeW) 
                                    ? UnityExtensions.GetGrid<Save_DungeonNode>(layout.grids, coord.x, coord.y, layout.nodeW) : null));
                        if (((neighbor != null) 
                                    && (false == UnityExtensions.ContainsItem<string>(node._adjNodes, neighbor._id)))) {
                            neighbors.Add(neighbor);
                        }
                        coord = node.GetLocalCoord29();
                        coord.x = (coord.x - 1);
                        neighbor = (((coord.x > -1) 
                                    ? UnityExtensions.GetGrid<Save_DungeonNode>(layout.grids, coord.x, coord.y, layout.nodeW) : null));
                        if (((neighbor != null) 
                                    && (false == UnityExtensions.ContainsItem<string>(node._adjNodes, neighbor._id)))) {
                            neighbors.Add(neighbor);
                        }
                        // Links randomly chosen candidates until the budget or the candidate list
                        // runs out.
                        while ((attempts > 0) 
                                    && (neighbors.Count > 0)) {
                            Save_DungeonNode picked = UnityExtensions.LoadOrDefault<Save_DungeonNode>(neighbors, null);
                            neighbors.Remove(picked);
                            LinkNodes(node, picked);
                            attempts = (attempts - 1);
                        }
                    }
                }
            }
            // Node order follows nodesById enumeration, not creation order.
            dungeon._nodes = nodeList.ToArray();
            // The player begins on the start node.
            dungeon._stayNode = startNode._id;
            // The dungeon is stored and saved before LoadDungeon builds the view from it.
            global::GameState.CurrentDungeonData = dungeon;
            global::GameState.SaveGame();
            LoadDungeon(dungeon);
        }
        
        /// <summary>
        /// State is either a saved dungeon to rebuild, or a (config, quest) tuple for a fresh map;
        /// CastOr yields an empty tuple for anything else.
        /// </summary>
        public override void RestoreState(object state) {
            Save_Dungeon saved = (state as Save_Dungeon);
            if ((saved == null)) {
                // Clears the result flag and loads rooms before a new map is generated.
                GameFlow.ResultShown = false;
                string[] roomArgs = new string[] { "", "skill_2", null };
                GameState.LoadRoomsFromArgs(roomArgs);
                System.ValueTuple<Json_Dungeon, Save_Quest> setup = UnityExtensions.CastOr<System.ValueTuple<Json_Dungeon, Save_Quest>>(state, default(System.ValueTuple<Json_Dungeon, Save_Quest>));
                Json_Dungeon config = setup.Item1;
                Save_Quest quest = setup.Item2;
                ApplyGenMode2(config, quest);
            }
            else {
                BuildMap2(saved);
            }
            // Runs for both paths, so the quest panel always reflects the loaded map.
            RefreshQuestPanel();
        }
        
        /// <summary>
        /// Returns at once while on cooldown; a cleared state fades the screen and refreshes the
        /// quest, and otherwise one of two message boxes is shown.
        /// </summary>
        public void ShowActions() {
            if (true == UnityExtensions.IsOnCooldown(@"tex/cards/", 977f)) {
                return;
            }
            if (GameFlow.IsCleared()) {
                Ui_Loading.FadeInAndOutSoft(UnityEngine.Color.black, new System.Action(RefreshQuestState), null, true, 492f, 575f);
                return;
            }
            System.Action a;
            if (global::GameState.ActiveQuest.GetConfig()._tag.Contains("")) {
                a = new System.Action(OnConfirmLeave);
                CardDraw.ShowMessageBox("addCard", "wall", null, true, a, null);
                return;
            }
            // The close callback, which shows the quest failure, is cached statically on first
            // use.
            System.Action b = Ui_Dungeon.DungeonCallbacks.OnCloseMenu ?? (Ui_Dungeon.DungeonCallbacks.OnCloseMenu = new System.Action(Ui_Dungeon.DungeonCallbacks.Instance.ShowQuestFailed));
            CardDraw.ShowMessageBox("bt", "普通", null, false, b, null);
        }
    }
}
