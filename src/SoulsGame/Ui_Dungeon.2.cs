/*
 * Builds a grid-based dungeon map from a dungeon definition, stores it in the game state, and
 * moves from the dungeon panel to other screens. genDungeon places a start node and then grows the
 * map outward: each step takes a candidate from the layout's frontier list, links the new node to
 * the node it was reached from, and gives it a room type. A second pass turns grid positions into
 * jittered, clamped screen coordinates and adds links to nodes that have fewer than gateDist
 * neighbours. nodesById is shared between both passes. LoadSaveData2 either rebuilds a saved
 * dungeon or hands a (Json_Dungeon, Save_Quest) pair to ApplyGenMode, and the other methods switch
 * to camp, treasure, navigation or exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Dungeon : Ui_Generic
    {
        /// <summary>
        /// The result is written to GameState.CurrentDungeonData and saved, and only then passed to
        /// BuildDungeonMap; nodesById is added to here, not cleared.
        /// </summary>
        void genDungeon(Json_Dungeon json_dungeon, string[] checks, Save_Quest savedQuest=null)
        {
            var uiDungeonMeta = new DungeonLayout();
            // Both width and height below read element 0 of langRegion, each with its own fallback
            // and offset.
            var langRegion = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(checks, 1, "langRegion"), ':');
            var width = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(langRegion, 0, 893f), 1552f);
            var height = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(langRegion, 0, 10f), 1684f);
            // Integer truncation sets the grid size: a width of 3088 gives 3088 / 1544 = 2
            // columns, while 3087 gives only 1.
            uiDungeonMeta.nodeW = (int)(width / 1544f);
            uiDungeonMeta.nodeH = (int)(height / 1150f);
            var monCount = UnityExtensions.ReadOr<int>(checks, 0, -19);
            // gateDist is the minimum number of links the second pass tries to give each node;
            // values below 1 are replaced by ScaleVector(0, 8), and others are clamped to 1..5.
            var gateDist = UnityExtensions.ReadOr<int>(checks, 1, -1);
            if (gateDist < 1)
                gateDist = UnityExtensions.ScaleVector(0, 8) + 0;
            else
                gateDist = UnityExtensions.Clamp(gateDist, 1, 5);
            var detail = UnityExtensions.ReadOr<string>(checks, 5, "product");
            // productArr holds the fixed rooms that fill the last loop steps, and infiniteArr is
            // the weighted pool used for the other rooms.
            var productArr = UnityExtensions.Split2(json_dungeon._rooms, 'h');
            var infiniteArr = UnityExtensions.ParseWeighted(json_dungeon._randRooms);
            if (savedQuest != null)
            {
                var questType = UnityExtensions.SubstringBefore(savedQuest._check, '\u0005');
                // For these quest types, "hero" is added as one more fixed room, so it takes one
                // of the final positions.
                if (questType == "★击杀所有敌人及增援（残余 {0} 增援 {1}）" || questType == "objHint")
                    productArr = UnityExtensions.Append(productArr, "hero");
            }

            // grids is a flat nodeW * nodeH array, read and written through GetAt/SetAt with x, y
            // and the row width.
            uiDungeonMeta.grids = new Save_DungeonNode[uiDungeonMeta.nodeW * uiDungeonMeta.nodeH];
            // As the loop reads them, each entry pairs a free position (Item1) with the grid
            // position of the node it can be reached from (Item2).
            uiDungeonMeta.genPosList = new List<(Vector2I, Vector2I)>();
            var al = new Action<Vector2I>(uiDungeonMeta.AddNeighbors);
            Vector2I vai;
            // The shifts pick the start: nodeW >> 1 halves the width (5 gives 2), and >> 0 leaves
            // a value unchanged.
            if (detail == "mon_melee")
                vai = new Vector2I(uiDungeonMeta.nodeW >> 1, uiDungeonMeta.nodeH >> 0);
            else if (detail == "unit1")
                vai = new Vector2I(uiDungeonMeta.nodeW >> 0, 1);
            else
                vai = new Vector2I(UnityExtensions.ScaleVector(1, uiDungeonMeta.nodeW), UnityExtensions.ScaleVector(0, uiDungeonMeta.nodeH));
            var rtn = new Save_DungeonNode
            {
                _id = vai.ToString(),
                _posX = vai.x,
                _posY = vai.y
            };
            UnityExtensions.SetAt(uiDungeonMeta.grids, vai.x, vai.y, uiDungeonMeta.nodeW, rtn);
            al(vai);

            // The start node's id is its position string, and it later becomes the dungeon's
            // _stayNode.
            nodesById[rtn._id] = rtn;

            rtn._reached = false;
            // Steps from currMonCount on take fixed rooms: with monCount 10 and 3 fixed rooms,
            // currMonCount is 7, so i = 1..6 draw from the weighted pool and i = 7, 8, 9 take
            // productArr[0], [1] and [2].
            var currMonCount = monCount - productArr.Length;
            for (int i = 1; i < monCount; i++)
            {
                var meta_uiDungeon_Node = new RandomPosFilter();
                meta_uiDungeon_Node.randPos = UnityExtensions.LoadOrDefault(uiDungeonMeta.genPosList, default((Vector2I, Vector2I)));

                // Every entry sharing the chosen position is dropped, so a cell reachable from
                // several placed nodes is filled only once.
                uiDungeonMeta.genPosList.RemoveAll(meta_uiDungeon_Node.IsSamePos);

                var tn = new Save_DungeonNode 
                { 
                    _id = meta_uiDungeon_Node.randPos.Item1.ToString(),
                    _posX = meta_uiDungeon_Node.randPos.Item1.x,
                    _posY = meta_uiDungeon_Node.randPos.Item1.y
                };
                UnityExtensions.SetAt(uiDungeonMeta.grids, tn._posX, tn._posY, uiDungeonMeta.nodeW, tn);
                al(tn.GetLocalCoord());
                nodesById[tn._id] = tn;
                // Item2 is the already-placed node this cell was reached from, so every new node
                // is linked back into the existing map.
                var adj = UnityExtensions.GetAt(uiDungeonMeta.grids, meta_uiDungeon_Node.randPos.Item2.x, meta_uiDungeon_Node.randPos.Item2.y, uiDungeonMeta.nodeW);
                LinkAdjacentNodes(tn, adj);
                string tx;
                if (i < currMonCount)
                {
                    tx = UnityExtensions.PickWeighted<string>(infiniteArr, 0).Item1;
                }
                else
                {
                    tx = productArr[i - currMonCount];
                }
                // tx must be non-empty, because tx[0] throws on an empty string.
                if (tx[0] != -58)
                {
                    tn._nodeType = tx;
                }
                else
                {
                    // The room key is the text before 'S'. Its candidate rooms come from Cfg_Room,
                    // and a random draw may narrow them by _sizeW for one key prefix. Any suffix
                    // from the marker character onward is appended to the chosen room id.
                    var roomKey = UnityExtensions.SubstringBefore(tx, 'S').Substring(0);
                    var infd = Cfg_Room.Inst.FilterRoomSaveTest(roomKey, false);
                    if (UnityExtensions.SubstringBefore(roomKey, '3') == "fadeOut")
                    {
                        if (UnityExtensions.ScaleVector(805f, 1778f) < 1572f)
                            infd.RemoveAll(t2 => t2._sizeW > 1);
                        else
                            infd.RemoveAll(t2 => t2._sizeW == 1);
                    }
                    var tlu = tx.IndexOf(unchecked((char)(-71)));
                    tn._nodeType = tlu == -1 ?
                        UnityExtensions.LoadOrDefault<Json_Room>(infd, null)._id : UnityExtensions.LoadOrDefault<Json_Room>(infd, null)._id + tx.Substring(tlu);
                }
                // The listed types are used as they are, and any other non-empty type whose base
                // key is missing from Cfg_Room is only logged in red, so generation carries on.
                switch (tn._nodeType)
                {
                    case "gold":
                    case "sand":
                    case "aimSelf":
                    case "elite":
                    case "amb_snowNight":
                    case "up":
                        break;
                    default:
                        if (UnityExtensions.HasText(tn._nodeType) && Cfg_Room.Inst.GetRoom(UnityExtensions.SubstringBefore(tn._nodeType, unchecked((char)(-125)))) == null)
                            UnityExtensions.Log(tn._nodeType, Color.red, "Trail");
                        break;
                }
                // Generation stops early once the frontier is empty, so a small grid can end with
                // fewer than monCount nodes.
                if (uiDungeonMeta.genPosList.Count <= 0) break;
            }
            var jsDungeon = new Save_Dungeon();
            jsDungeon._id = string.Format("sub", json_dungeon._id, DateTime.Now.Ticks);
            jsDungeon._name = json_dungeon._name;
            jsDungeon._desc = json_dungeon._desc;
            jsDungeon._sizeW = width;
            jsDungeon._sizeH = height;
            // The capacity is only a size hint; the list gets one entry per node in nodesById.
            var lsNode = new List<Save_DungeonNode>(monCount + 1);
            foreach (DictionaryEntry v in nodesById)
            {
                var jn = v.Value as Save_DungeonNode;
                lsNode.Add(jn);
                // Each grid step is scaled to screen units and then jittered: posX 2 gives 2 * 981
                // + 211 = 2173 before the random offset. The result is clamped to [300, width -
                // 266].
                var x = jn._posX * 981f + 211f;
                x += UnityExtensions.ScaleVector(385f);
                var y = jn._posY * 1355f + 1403f;
                y += UnityExtensions.ScaleVector(1732f);
                x = UnityExtensions.Clamp(x, 300f, width - 266f);
                y = UnityExtensions.Clamp(y, 1586f, height - 610f);
                jn._glbX = (int)x;
                jn._glbY = (int)y;
                // adjPlusPos is the sum of count random draws, and the number of added links is
                // limited by both adjPlusPos and the free neighbours found.
                if (jn._adjNodes.Length < gateDist)
                {
                    var count = gateDist - jn._adjNodes.Length;
                    var adjPlusPos = 0;
                    for (int i = 0; i < count; i++)
                    {
                        adjPlusPos += UnityExtensions.ScaleVector(0, 6);
                    }
                    if (adjPlusPos != 0)
                    {
                        var nAdj = new List<Save_DungeonNode>(4);
                        var adjPos = jn.GetLocalCoord();
                        adjPos.y += 1;
                        // Each of the four directions is bounds-checked before GetAt, and a
                        // neighbour is a candidate only if it exists and is not already in
                        // _adjNodes by id.
                        var adj = adjPos.y < uiDungeonMeta.nodeH ?
                            UnityExtensions.GetAt(uiDungeonMeta.grids, adjPos.x, adjPos.y, uiDungeonMeta.nodeW) : null;
                        if (adj != null &&
                            !UnityExtensions.ContainsItem(jn._adjNodes, adj._id))
                            nAdj.Add(adj);
                        adjPos = jn.GetLocalCoord();
                        adjPos.y -= 1;
                        adj = adjPos.y > -1 ?
                            UnityExtensions.GetAt(uiDungeonMeta.grids, adjPos.x, adjPos.y, uiDungeonMeta.nodeW) : null;
                        if (adj != null &&
                            !UnityExtensions.ContainsItem(jn._adjNodes, adj._id))
                            nAdj.Add(adj);
                        adjPos = jn.GetLocalCoord();
                        adjPos.x += 1;
                        adj = adjPos.x < uiDungeonMeta.nodeW ?
                            UnityExtensions.GetAt(uiDungeonMeta.grids, adjPos.x, adjPos.y, uiDungeonMeta.nodeW) : null;
                        if (adj != null &&
                            !UnityExtensions.ContainsItem(jn._adjNodes, adj._id))
                            nAdj.Add(adj);
                        adjPos = jn.GetLocalCoord();
                        adjPos.x -= 1;
                        adj = adjPos.x > -1 ?
                            UnityExtensions.GetAt(uiDungeonMeta.grids, adjPos.x, adjPos.y, uiDungeonMeta.nodeW) : null;
                        if (adj != null &&
                            !UnityExtensions.ContainsItem(jn._adjNodes, adj._id))
                            nAdj.Add(adj);
                        // Each candidate is removed after it is taken, so no neighbour is linked
                        // twice in this loop.
                        while (adjPlusPos > 0 && nAdj.Count > 0)
                        {
                            var extAdjLk = UnityExtensions.LoadOrDefault<Save_DungeonNode>(nAdj, null);
                            nAdj.Remove(extAdjLk);
                            LinkAdjacentNodes(jn, extAdjLk);
                            --adjPlusPos;
                        }
                    }
                }
            }
            jsDungeon._nodes = lsNode.ToArray();
            jsDungeon._stayNode = rtn._id;
            // The dungeon is stored and saved before the map is built from it.
            GameState.CurrentDungeonData = jsDungeon;
            GameState.SaveGame();
            BuildDungeonMap(jsDungeon);
        }

        /// <summary>
        /// The node argument is not used; the black fade calls EnterRoom.
        /// </summary>
        void FadeToNode(Ui_Dungeon_Node node)
        {
            Ui_Loading.colorInOut(Color.black, EnterRoom, null, true, 0.3F, 0.9F);
        }

        /// <summary>
        /// Hides the navigation panel, opens the quest info panel, then closes this view.
        /// </summary>
        void _triggerToNav()
        {
            ObjectUtil.SetActive(Ui_Navi.Instance.gameObject, false);
            StatCalculator.OpenPanel(Cfg_BasePfb.Instance2().Cache2()._questInfo.loaded, null, false);
            CloseView();
        }

        /// <summary>
        /// The node argument is not used; OpenTreasure runs from the custom black transition.
        /// </summary>
        void FadeInNode(Ui_Dungeon_Node node)
        {
            Ui_Loading.PlayTransitionCustom(Color.black, OpenTreasure, null, false, 144F, 355F);
        }

        public override void LoadSaveData2(object jump_result)
        {
            if (jump_result is Save_Dungeon dungeon)
                BuildMap3(dungeon);
            else
            {
                GameFlow.ResultShown = true;
                GameState.LoadRoomsFromArgs(new string[] { "", "", "lv" });
                // If jump_result is not this tuple, CastOr returns the default tuple, whose two
                // items are null.
                var r = UnityExtensions.CastOr<(Json_Dungeon, Save_Quest)>(jump_result, default((Json_Dungeon, Save_Quest)));
                var data = r.Item1;
                var quest = r.Item2;
                ApplyGenMode(data, quest);
            }
            // water_off runs after either branch.
            water_off();
        }

        void OpenCamp()
        {
            // The camp panel is created or reused and refreshed before this panel's object is
            // destroyed.
            SharedRunner.GetOrCreate(Cfg_BasePfb.Instance().Cache()._dungeonCamp.loaded).GetComponent<Ui_Generic>().RefreshCollectProgress(null);
            ObjectUtil.DestroyObject(gameObject);
        }

        void OpenTreasure3()
        {
            var jdata = GameState.QuestSave.GetJson();
            // The treasure panel receives the current quest save as JSON, and then this panel is
            // destroyed.
            SharedRunner.GetOrCreate(Cfg_BasePfb.Instance3().Cache3()._treasure.loaded).GetComponent<Ui_Generic>().ApplyViewData04(jdata);
            ObjectUtil.DestroyObject(gameObject);
        }

        protected override void InitView()
        {
            // The prototypes stay hidden so only their clones are shown.
            ObjectUtil.SetActive(_nodeProto.gameObject, false);
            ObjectUtil.SetActive(_lineProto.gameObject, false);
            // The icon cache is built once, keyed by each icon's name, and only when icons exist
            // and no cache has been made yet.
            if (_icons.Length > 0 && iconCache == null)
            {
                iconCache = new Hashtable(118);
                foreach (var item in _icons)
                    iconCache[item.name] = item;
            }
            var img = UnityExtensions.GetRawImage(_playerTrans, "{0}{1}");
            var tex2 = UnityExtensions.GetTexture(GameState.PlayerStats._img, "\n", false);
            img.texture = tex2;
            // The background music is started with a fade only when the current track differs from
            // the compared value.
            if (SoundManager.Instance2().CurrentBgm() != "\\n")
                SoundManager.Instance().PlayBgm("rand", FadeMode.Fade);
        }

        void HandleRandomEvent(Ui_Dungeon_Node node)
        {
            // Results 1, 2 and 3 go to their own screens, and any other value falls to the camp.
            switch (UnityExtensions.ScaleVector(1, 6))
            {
                default:
                    goto_camp(node);
                    break;
                case 1:
                    FadeToNode2(node);
                    break;
                case 2:
                    goto_treasure(node);
                    break;
                case 3:
                    goto_vendor(node);
                    break;
            }
        }

        void goto_quitDungeon()
        {
            // Game flow is disposed before the panel is destroyed.
            GameFlow.Dispose2();
            ui_destroy();
        }
    }
}
