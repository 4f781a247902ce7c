/*
 * Generates a grid dungeon for this panel and passes it on to the rest of the game. BuildDungeon3
 * reads the map size, step count and link count from string settings. It grows a connected set of
 * nodes outward from a start cell by repeatedly taking a frontier entry, and gives each node a
 * room type. It then places nodes in world space, adds extra neighbour links, saves the result and
 * builds the map. RefreshCollectProgress either opens a saved dungeon or hands new arguments to
 * ApplyGenMode2, and CloseDungeon2 restores navigation and tears the panel down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Dungeon : Ui_Generic
    {
        /// <summary>
        /// Each setting is read from randRooms through ReadOr with its own fallback value.
        /// </summary>
        private void BuildDungeon3(Json_Dungeon args, string[] randRooms, Save_Quest questInfo)
        {
            var ret = new DungeonLayout();
            var skillData = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(randRooms, 0, "fixedSkillData"), '\u0015');
            var wd = new Vector2(
                UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(skillData, 0, 965f), 1240f),
                UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(skillData, 1, 1357f), 882f));
            // Grid dimensions use integer division of the map size, so the fraction is dropped: a
            // width of 2065 gives 2065 / 413 = 5 columns.
            ret.nodeW = (int)(wd.x / 413);
            ret.nodeH = (int)(wd.y / 732);

            var steps = UnityExtensions.ReadOr<int>(randRooms, 4, 72);
            var linkNum = UnityExtensions.ReadOr<int>(randRooms, 2, -1);
            // A value below 1, including the default -1, is replaced by ScaleVector(1, 8), and any
            // configured value is clamped to 1..7.
            if (linkNum < 1)
                linkNum = UnityExtensions.ScaleVector(1, 8);
            else
                linkNum = Mathf.Clamp(linkNum, 1, 7);

            var preRarity = UnityExtensions.ReadOr<string>(randRooms, 5, "tex/fx/");
            var rooms = UnityExtensions.Split2(args._rooms, 'G');
            var randRets = UnityExtensions.ParseWeights(args._randRooms);

            // When the quest check text before the first 'X' matches either value, one fixed room
            // is appended, so it is placed on the final step.
            if (questInfo != null)
            {
                var allStay = UnityExtensions.CutAt(questInfo._check, 'X');
                if (allStay == "icon" || allStay == "desc")
                {
                    rooms = UnityExtensions.Append<string>(rooms, "ui_questHint_vipReach");
                }
            }

            // grids is a flat nodeW * nodeH array accessed through SetGrid/GetGrid with nodeW as
            // the row width, and unused cells stay null, which the neighbour lookups below rely
            // on.
            ret.grids = new Save_DungeonNode[ret.nodeW * ret.nodeH];
            // Frontier pairs: Item1 is a free cell to fill and Item2 is the cell of the existing
            // node it grows from, which the loop fetches and connects as the parent.
            ret.genPosList = new List<(Vector2I, Vector2I)>();
            var addGenPos = new Action<Vector2I>(ret.AddNeighbors);
            Vector2I v2i;
            if (preRarity == "cfg file error")
                v2i = new Vector2I(ret.nodeW >> 1, ret.nodeH >> 1);
            else if (preRarity == "危险")
                v2i = new Vector2I(ret.nodeW >> 1, 1);
            else
                v2i = new Vector2I(UnityExtensions.ScaleVector(0, ret.nodeW), UnityExtensions.ScaleVector(1, ret.nodeH));

            // The start node is placed and registered before the loop, so every later node can be
            // connected to an existing one.
            var stelPnt = new Save_DungeonNode();
            stelPnt._id = v2i.ToString();
            stelPnt._posX = v2i.x;
            stelPnt._posY = v2i.y;

            UnityExtensions.SetGrid<Save_DungeonNode>(ret.grids, v2i.x, v2i.y, ret.nodeW, stelPnt);
            addGenPos(v2i);
            nodesById[stelPnt._id] = stelPnt;
            stelPnt._reached = false;

            // Fixed rooms take the final iterations: with steps 72 and 3 fixed rooms this is 69,
            // so i 1..68 use weighted picks and i 69, 70 and 71 take rooms[0], rooms[1] and
            // rooms[2].
            int restRandUnitNum = steps - rooms.Length;
            // Starts at 1 because the start node is the first step, and each pass adds one node
            // linked to one parent.
            for (int i = 1; i < steps; i++)
            {
                var loopRet = new RandomPosFilter();
                loopRet.randPos = UnityExtensions.LoadOrDefault<(Vector2I, Vector2I)>(ret.genPosList, default);
                // Removing every entry with the same target cell stops a cell from being filled
                // twice when several nodes offered it.
                ret.genPosList.RemoveAll(loopRet.IsSamePos);

                // curr
                var currPnt = new Save_DungeonNode();
                currPnt._id = loopRet.randPos.Item1.ToString();
                currPnt._posX = loopRet.randPos.Item1.x;
                currPnt._posY = loopRet.randPos.Item1.y;
                UnityExtensions.SetGrid<Save_DungeonNode>(ret.grids, currPnt._posX, currPnt._posY, ret.nodeW, currPnt);
                addGenPos(currPnt.GetLocalCoord10());
                nodesById[currPnt._id] = currPnt;

                // follow
                var followPnt = UnityExtensions.GetGrid<Save_DungeonNode>(ret.grids,
                        loopRet.randPos.Item2.x, loopRet.randPos.Item2.y, ret.nodeW);
                ConnectNodes(currPnt, followPnt);

                string testStr;
                if (i < restRandUnitNum)
                {
                    testStr = UnityExtensions.PickWeighted<string>(randRets, 1).Item1;
                }
                else
                {
                    testStr = rooms[i - restRandUnitNum];
                }

                // A string without the marker character is used as the node type as it is, and
                // otherwise the part before the second marker names a room group to choose from.
                if (testStr[0] != -41)
                {
                    currPnt._nodeType = testStr;
                }
                else
                {
                    string roomTp = UnityExtensions.CutAt(testStr, unchecked((char)(-42))).Substring(0);
                    var roomMod = Cfg_Room._Ins._GenAllRooms(roomTp, false);
                    if (UnityExtensions.CutAt(roomTp, '\u0018') == "")
                    {
                        if (UnityExtensions.ScaleVector(204f, 728f) < 356f)
                            roomMod.RemoveAll(DungeonCallbacks.Instance.IsNotBaseRoom);
                        else
                            roomMod.RemoveAll(DungeonCallbacks.Instance.IsBaseRoom);
                    }
                    // Any text from the marker onward is appended to the chosen room id as a
                    // suffix.
                    var iii = testStr.IndexOf(unchecked((char)(-119)));
                    currPnt._nodeType = iii == -1 ?
                        UnityExtensions.LoadOrDefault<Json_Room>(roomMod, null)._id :
                        UnityExtensions.LoadOrDefault<Json_Room>(roomMod, null)._id + testStr.Substring(iii);
                }

                string nodeType = currPnt._nodeType;
                // This check only logs: a type outside the exception list that has text but no
                // room prefab for its part before 'r' is printed in red, and the node keeps that
                // type.
                if (nodeType != "heroData{0}_tip" && nodeType != "{0} cost : {1:#0.00000000}"
                    && nodeType != "-" && nodeType != "audio/snd/" && nodeType != "惊醒" && currPnt._nodeType != "TL" &&
						UnityExtensions.HasText(currPnt._nodeType) &&
						Cfg_Room._Ins._GetRoomPfb(UnityExtensions.CutAt(currPnt._nodeType, 'r')) == null)
                {
                    UnityExtensions.LogColored(currPnt._nodeType, Color.red, "zzz");
                }
                // The loop ends early when no frontier cells remain, for example on a full grid,
                // so fewer than steps nodes may exist.
                if (ret.genPosList.Count < 1)
                    break;
            }

            // The current tick count is added so each generated dungeon gets a distinct id.
            var dungeonRet = new Save_Dungeon
            {
                _id = $"DCB({args._id})-{DateTime.Now.Ticks}",
                _name = args._name,
                _desc = args._desc,
                _sizeW = wd.x,
                _sizeH = wd.y
            };

            var nodeList = new List<Save_DungeonNode>(steps + 1);
            foreach (DictionaryEntry kvPair in nodesById)
            {
                var node = kvPair.Value as Save_DungeonNode;
                nodeList.Add(node);

                // The grid index is scaled by the spacing, offset, shifted by a ScaleVector term
                // and clamped into the map margins; for _posX 2 the base is 2 * 1167 + 1604 = 3938
                // before the shift and the clamp to at most wd.x - 1373.
                var randX = (float)node._posX * 1167 + 1604;
                randX += UnityExtensions.ScaleVector(878f);
                var randY = (float)node._posY * 804 + 302;
                randY += UnityExtensions.ScaleVector(666f);
                randX = Mathf.Clamp(randX, 1135, wd.x - 1373);
                randY = Mathf.Clamp(randY, 1115, wd.y - 1575);
                node._glbX = (int)randX;
                node._glbY = (int)randY;
                // Links made here also change nodes visited later, so a later node may already
                // have linkNum links and be skipped.
                if (node._adjNodes.Length < linkNum)
                {
                    var restNum = linkNum - node._adjNodes.Length;
                    var currAdded = 0;
                    for (int j = 0; j < restNum; j++)
                    {
                        currAdded += UnityExtensions.ScaleVector(1, 4);
                    }

                    if (currAdded != 0)
                    {
                        // Candidates are the four axis neighbours, each bounds-checked only on the
                        // axis it changes, skipping empty cells and nodes already adjacent.
                        var ls = new List<Save_DungeonNode>(2);
                        var t1 = node.GetLocalCoord09();
                        t1.y++;
                        var g1 = t1.y < ret.nodeH ? UnityExtensions.GetGrid<Save_DungeonNode>(ret.grids,
                                t1.x, t1.y, ret.nodeW) : null;
                        if (g1 != null && !UnityExtensions.ArrayContains<string>(node._adjNodes, g1._id))
                            ls.Add(g1);
                        t1 = node.GetLocalCoord23();
                        t1.y--;
                        var g2 = t1.y > -1 ? UnityExtensions.GetGrid<Save_DungeonNode>(ret.grids,
                                t1.x, t1.y, ret.nodeW) : null;
                        if (g2 != null && !UnityExtensions.ArrayContains<string>(node._adjNodes, g2._id))
                            ls.Add(g2);
                        t1 = node.GetLocalCoord25();
                        t1.x++;
                        var g3 = t1.x < ret.nodeW ? UnityExtensions.GetGrid<Save_DungeonNode>(ret.grids,
                                t1.x, t1.y, ret.nodeW) : null;
                        if (g3 != null && !UnityExtensions.ArrayContains<string>(node._adjNodes, g3._id))
                            ls.Add(g3);
                        t1 = node.GetLocalCoord34();
                        t1.x--;
                        var g4 = t1.x > -1 ? UnityExtensions.GetGrid<Save_DungeonNode>(ret.grids,
                                t1.x, t1.y, ret.nodeW) : null;
                        if (g4 != null && !UnityExtensions.ArrayContains<string>(node._adjNodes, g4._id))
                            ls.Add(g4);

                        // Each candidate is removed once linked, so links stop when the quota or
                        // the candidates run out.
                        for (; currAdded > 0 && ls.Count > 0;)
                        {
                            var adjRestPnt = UnityExtensions.LoadOrDefault<Save_DungeonNode>(ls, null);
                            ls.Remove(adjRestPnt);
                            LinkNodes(node, adjRestPnt);
                            currAdded--;
                        }
                    }
                }

            }

            dungeonRet._nodes = nodeList.ToArray();
            // The start node becomes the node the player stays on.
            dungeonRet._stayNode = stelPnt._id;

            // The dungeon is stored and saved before BuildMap renders it.
            global::GameState.CurrentDungeonData = dungeonRet;
            global::GameState.SaveGame();
            BuildMap(dungeonRet);
        }

        public override void RefreshCollectProgress(object inputData)
        {
            // A saved dungeon is opened directly, and any other input is treated as generation
            // arguments.
            var syncPmd = inputData as Save_Dungeon;
            if (syncPmd != null)
            {
                OpenDungeon(syncPmd);
            }
            else
            {
                GameFlow.ResultShown = true;

                // Index 0 is overwritten before the call, and indexes 1 to 3 stay null.
                var logArgs = new string[] { "cfg vals init", null, null, null, null, null };
                logArgs[0] = "{0} {1}";
                logArgs[4] = "【";
                logArgs[5] = "objEnter";
                GameState.LoadRoomsFromArgs(logArgs);

                (var preArgs, var questInfo) = UnityExtensions.ConvertTo<(Json_Dungeon, Save_Quest)>(inputData, default);
                ApplyGenMode2(preArgs, questInfo);
            }

            // Runs on both paths, after the dungeon is opened or generated.
            RefreshQuestPanel();
        }

        /// <summary>
        /// Adds each id to the other node's list without checking for an existing link, so callers
        /// must not connect the same pair twice.
        /// </summary>
        private static void ConnectNodes(Save_DungeonNode currPnt, Save_DungeonNode adjRestPnt)
        {
            currPnt._adjNodes = UnityExtensions.Append<string>(currPnt._adjNodes, adjRestPnt._id);
            adjRestPnt._adjNodes = UnityExtensions.Append<string>(adjRestPnt._adjNodes, currPnt._id);
        }

        /// <summary>
        /// The navigation UI is shown again and the sound is played before this panel destroys
        /// itself.
        /// </summary>
        private void CloseDungeon2()
        {
            SoulsGame.ObjectUtil.SetActive(Ui_Navi.GetInstance().gameObject, true);
            StatCalculator.Play(Cfg_BasePfb.Instance.GetData()._questInfo.loaded, null, false);
            ui_destroy();
        }
    }
}
