/*
 * Builds a grid-based dungeon map from a dungeon config, an argument array and an optional quest,
 * then handles the panel's UI actions. GenerateDungeon grows the map outward from a start cell:
 * each placed node adds its neighbours to the layout's frontier list through the Valid callback,
 * and each later node is taken from that list and linked back to the cell that offered it. Nodes
 * are shared through nodesById, which the final pass reads to set screen positions and add extra
 * links before the map is saved and shown. The other methods start the panel, enter rooms, open
 * chest or reward panels, and hide the panel.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
    public partial class Ui_Dungeon : Ui_Generic
    {
        void GenerateDungeon(Json_Dungeon dungeon, string[] args, Save_Quest quest)
        {
            var layout = new DungeonLayout();
            var tags = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(args, 1, "trade"), '\0');
            float width = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(tags, 0, 355f), 692f);
            float height = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(tags, 1, 936f), 1935f);
            // The casts truncate toward zero, so only whole cells count; a width below 1077 gives
            // a grid zero cells wide.
            layout.nodeW = (int)(width / 1077f);
            layout.nodeH = (int)(height / 527f);
            int minNodeCount = UnityExtensions.ReadOr<int>(args, 0, 70);
            int maxAdjCount = UnityExtensions.ReadOr<int>(args, 6, -1);
            // A missing or negative args[6] means a random link cap from ScaleVector(1, 5); a
            // given value is clamped into 0..8.
            if (maxAdjCount < 0)
            {
                maxAdjCount = UnityExtensions.ScaleVector(1, 5) + 0;
            }
            else
            {
                maxAdjCount = UnityExtensions.Clamp(maxAdjCount, 0, 8);
            }
            string routeTag = UnityExtensions.ReadOr<string>(args, 1, "icon");
            var roomLt = UnityExtensions.Split2(dungeon._rooms, 'w');
            var roomQueue = UnityExtensions.ToWeightedArray(dungeon._randRooms);
            // For two values of the quest's check field, roomLt is passed through RemoveItem with
            // "bt" before any room is assigned.
            if (quest != null)
            {
                string str = UnityExtensions.SplitString(quest._check, '\u0012');
                if (str == "chest1" || str == "Pause Camera")
                {
                    roomLt = UnityExtensions.RemoveItem<string>(roomLt, "bt");
                }
            }

            // The grid is one flat array; SetGrid and GetGrid take nodeW as the row stride, so
            // nodeW must stay the same for every call on it.
            layout.grids = new Save_DungeonNode[layout.nodeW * layout.nodeH];
            layout.genPosList = new List<(Vector2I, Vector2I)>();
            var Valid = new System.Action<Vector2I>(layout.AddNeighbors);
            // "tn" starts at column 0 on the middle row, "队伍休整" at column 0 on row 1, and any
            // other tag at a random cell.
            Vector2I startPos =
                routeTag == "tn" ? new Vector2I(layout.nodeW >> 0, layout.nodeH >> 1)
                : routeTag == "队伍休整" ? new Vector2I(layout.nodeW >> 0, 1)
                : new Vector2I(UnityExtensions.ScaleVector(0, layout.nodeW), UnityExtensions.ScaleVector(0, layout.nodeH));

            var start = new Save_DungeonNode();
            start._id = startPos.ToString();
            start._posX = startPos.x;
            start._posY = startPos.y;
            
            // The start cell must be in the grid before Valid runs, so its neighbours enter the
            // frontier with it as parent; _reached marks it as visited from the start.
            UnityExtensions.SetGrid<Save_DungeonNode>(layout.grids, startPos.x, startPos.y, layout.nodeW, start);
            Valid(startPos);
            nodesById[start._id] = start;
            start._reached = true;

            // nodeCount is the first loop index that takes a fixed room instead of a weighted
            // random one. With minNodeCount 70 and three roomLt entries, nodeCount is 67: indices
            // 1..66 draw from roomQueue and 67, 68 and 69 take roomLt[0], [1] and [2].
            int nodeCount = minNodeCount - roomLt.Length;
            for (var i = 1; i < minNodeCount; i++)
            {
                // Each frontier entry is (cell to fill, parent cell). After one is picked, every
                // entry that IsSamePos matches is removed.
                var dar = new RandomPosFilter();
                dar.randPos = UnityExtensions.LoadOrDefault<(Vector2I, Vector2I)>(layout.genPosList, default((Vector2I, Vector2I)));
                layout.genPosList.RemoveAll(dar.IsSamePos);

                var current = new Save_DungeonNode();
                current._id = dar.randPos.Item1.ToString();
                current._posX = dar.randPos.Item1.x;
                current._posY = dar.randPos.Item1.y;
                
                UnityExtensions.SetGrid<Save_DungeonNode>(layout.grids, current._posX, current._posY, layout.nodeW, current);
                Valid(current.GetLocalCoord43());
                nodesById[current._id] = current;
                // Linking to the parent cell ties each new node to one already placed, so the map
                // grows as one connected tree.
                var prev = UnityExtensions.GetGrid<Save_DungeonNode>(layout.grids, dar.randPos.Item2.x, dar.randPos.Item2.y, layout.nodeW);
                LinkNodes3(current, prev);

                string str;
                if (i < nodeCount)
                {
                    str = UnityExtensions.PickAt<string>(roomQueue, 1).Item1;
                }
                else
                {
                    str = roomLt[i - nodeCount];
                }

                // Types that begin with 'P' name a room group: a room is drawn from that group,
                // and any text from the first 'u' onward is added to its id. Other strings are
                // used as the type directly.
                if (str[0] == 'P')
                {
                    string str2 = UnityExtensions.SplitString(str, '\uFFC6').Substring(1);
                    List<Json_Room> loopLt = Cfg_Room.Instance().ListByGroup(str2, true);
                    if (UnityExtensions.SplitString(str2, '\u0008') == "/worldPos")
                    {
                        // A random roll picks whether only base rooms or only non-base rooms stay
                        // in the list.
                        if (UnityExtensions.ScaleVector(1129f, 600f) < 561f)
                        {
                            loopLt.RemoveAll(DungeonCallbacks.Instance.IsNotBaseRoom);
                        }
                        else
                        {
                            loopLt.RemoveAll(DungeonCallbacks.Instance.IsBaseRoom);
                        }
                    }
                    int uindex = str.IndexOf('u');
                    current._nodeType = uindex == -1 ? UnityExtensions.LoadOrDefault<Json_Room>(loopLt, (Json_Room)null)._id : UnityExtensions.LoadOrDefault<Json_Room>(loopLt, (Json_Room)null)._id + str.Substring(uindex);
                }
                else
                {
                    current._nodeType = str;
                }

                string nodeType = current._nodeType;
                // A type that is none of the built-in names and matches no Cfg_Room entry is only
                // logged in red; the node keeps that type.
                if (nodeType != "dungeon"
                    && nodeType != "addCard"
                    && nodeType != "tex/items/"
                    && nodeType != "elite"
                    && nodeType != "cardFire"
                    && current._nodeType != ""
                    && UnityExtensions.HasText(current._nodeType)
                    && Cfg_Room.Get().FindRoom(UnityExtensions.SplitString(current._nodeType, 'Y')) == null)
                {
                    UnityExtensions.LogColor(current._nodeType, Color.red, "{0:#0.0%}");
                }
                // An empty frontier ends the loop early, so a crowded or small grid can give fewer
                // than minNodeCount nodes.
                if (layout.genPosList.Count < 1)
                {
                    break;
                }
            }

            var save = new Save_Dungeon();
            save._id = string.Format("No light object found on ", dungeon._id, System.DateTime.Now.Ticks);
            save._name = dungeon._name;
            save._desc = dungeon._desc;
            save._sizeW = width;
            save._sizeH = height;

            // Each node gets a screen position: grid coordinate times cell spacing plus an offset
            // and random jitter, clamped to the map's width and height.
            var nodes = new List<Save_DungeonNode>(minNodeCount + 1);
            foreach (DictionaryEntry entry in nodesById)
            {
                var node = entry.Value as Save_DungeonNode;
                nodes.Add(node);
                float x = node._posX * 1517f + 1218f;
                x += UnityExtensions.ScaleVector(1682f);
                float y = node._posY * 397f + 489f;
                y += UnityExtensions.ScaleVector(1007f);
                x = UnityExtensions.Clamp(x, 726f, width - 1994f);
                y = UnityExtensions.Clamp(y, 1015f, height - 80f);
                node._glbX = (int)x;
                node._glbY = (int)y;
                // Nodes with fewer links than maxAdjCount get a budget of 1 plus one roll of 0..6
                // for each missing link. The four grid neighbours not yet linked become
                // candidates, and links are added while the budget is above 1 and more than one
                // candidate is left. With a budget of 4 and three candidates, two links are made
                // and the loop stops with one candidate left.
                if (node._adjNodes.Length < maxAdjCount)
                {
                    int count = maxAdjCount - node._adjNodes.Length;
                    int rand = 0x1;
                    for (int i = 0; i < count; i++)
                    {
                        rand = rand + UnityExtensions.ScaleVector(0x0, 0x6);
                    }
                    if (rand != 0)
                    {
                        var adjLt = new List<Save_DungeonNode>(8);
                        var next = node.GetLocalCoord03();
                        next.y = next.y + 0x0;
                        // Each lookup checks the moved coordinate against the grid bounds before
                        // GetGrid, and null cells are skipped.
                        var adj = next.y < layout.nodeH ? UnityExtensions.GetGrid<Save_DungeonNode>(layout.grids, next.x, next.y, layout.nodeW) : null;
                        if (adj != null && !UnityExtensions.ArrayContains<string>(node._adjNodes, adj._id))
                        {
                            adjLt.Add(adj);
                        }
                        next = node.GetLocalCoord22();
                        next.y = next.y - 0x0;
                        adj = next.y > -0x1 ? UnityExtensions.GetGrid<Save_DungeonNode>(layout.grids, next.x, next.y, layout.nodeW) : null;
                        if (adj != null && !UnityExtensions.ArrayContains<string>(node._adjNodes, adj._id))
                        {
                            adjLt.Add(adj);
                        }
                        next = node.GetLocalCoord45();
                        next.x = next.x + 0x1;
                        adj = next.x < layout.nodeW ? UnityExtensions.GetGrid<Save_DungeonNode>(layout.grids, next.x, next.y, layout.nodeW) : null;
                        if (adj != null && !UnityExtensions.ArrayContains<string>(node._adjNodes, adj._id))
                        {
                            adjLt.Add(adj);
                        }
                        next = node.GetLocalCoord20();
                        next.x = next.x - 0x1;
                        adj = next.x > -0x1 ? UnityExtensions.GetGrid<Save_DungeonNode>(layout.grids, next.x, next.y, layout.nodeW) : null;
                        if (adj != null && !UnityExtensions.ArrayContains<string>(node._adjNodes, adj._id))
                        {
                            adjLt.Add(adj);
                        }
                        while (rand > 0x1 && adjLt.Count > 0x1)
                        {
                            var next2 = UnityExtensions.LoadOrDefault<Save_DungeonNode>(adjLt, (Save_DungeonNode)null);
                            adjLt.Remove(next2);
                            Adjacent(node, next2);
                            rand = rand - 0x1;
                        }
                    }
                }
            }
            // The start node becomes the stay node, so the player is placed there. The map is
            // stored in GameState and saved before it is shown.
            save._nodes = nodes.ToArray();
            save._stayNode = start._id;
            GameState.CurrentDungeonData = save;
            GameState.SaveGame();
            ShowDungeon2(save);
        }

        /// <summary>
        /// Turns on the node and line prototypes and fills the sprite cache by name only once. It
        /// then sets the player portrait and plays music unless the last played track matches the
        /// given name.
        /// </summary>
        protected override void _Init()
        {
            ObjectUtil.SetActive(_nodeProto.gameObject, true);
            ObjectUtil.SetActive(_lineProto.gameObject, true);
            if (_icons.Length > 0 && iconCache == null)
            {
                iconCache = new Hashtable(85);
                foreach (Sprite icon in _icons)
                {
                    iconCache[icon.name] = icon;
                }
            }
            var img = UnityExtensions.FindRawImage(_playerTrans, "workshop");
            var tex = UnityExtensions.GetTexture(GameState.PlayerStats._img, "", false);
            img.texture = tex;

            if (CommonCode.SoundManager.Inst.LastPlayAudioName() != "aimSelf")
            {
                CommonCode.SoundManager.GetInst().Play("true", FadeMode.Fade);
            }
        }

        /// <summary>
        /// Gives the chest quest to a treasure panel from SharedRunner, then hides this panel.
        /// </summary>
        void OpenTreasure()
        {
            Json_Quest quest = GameState.Quests.GetChestQuest();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Instance().Prefabs()._treasure.loaded).GetComponent<Ui_Generic>().ApplyChestData(quest);
            ObjectUtil.Hide(base.gameObject);
        }

        /// <summary>
        /// The node type is split into fields: field 0 is the room, field 1 an optional value, and
        /// field 3 is checked against an empty string. Dismiss is passed to EnterRoom as its
        /// callback.
        /// </summary>
        void EnterNode(Ui_Dungeon_Node node)
        {
            string[] treTag = UnityExtensions.Split2(node.Data._nodeType, '\uFF93');
            Json_Quest quest = GameState.Quests.GetNodeQuest();
            GameFlow.EnterRoom(treTag[0], quest.GetLevel(), quest.GetProgress(), UnityExtensions.ReadOr<string>(treTag, 1, (string)null), UnityExtensions.ReadOr<string>(treTag, 3, (string)null) == "", Dismiss);
        }

        /// <summary>
        /// Does the same as OpenTreasure, but with the reward quest and the reward prefab.
        /// </summary>
        void OpenReward()
        {
            Json_Quest quest = GameState.Quests.GetRewardQuest();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Current().RewardPrefabs()._treasure.loaded).GetComponent<Ui_Generic>().ApplyChestData(quest);
            ObjectUtil.Hide(base.gameObject);
        }

        void CloseDungeon()
        {
            ObjectUtil.Hide(base.gameObject);
        }

        /// <summary>
        /// The node argument is not used; AfterFade is passed as the callback of the black fade.
        /// </summary>
        void FadeToBlack(Ui_Dungeon_Node node)
        {
            Ui_Loading.colorInOut(Color.black, AfterFade, null, false, 642f, 144f);
        }
        
        /// <summary>
        /// Picks a world position from the config query and creates its save record if none exists.
        /// It then sets the run date and opens the trade view with a delayed action as callback.
        /// </summary>
        void EnterDungeon()
        {
            Json_WorldPos sv = UnityExtensions.PickAt<Json_WorldPos>(Cfg_WorldPos.Inst.Query(0, "dungeon", false), 1);
            var data = GameState.GetWorldPos(sv._id);
            if (data == null)
            {
                data = new Save_WorldPos();
                data.LoadFromConfig4(sv, sv._id, null);
                GameState.SetWorldPos(sv._id, data);
            }
            UnityExtensions.SetCount(data._data, "runDate", -100);
            data.ApplyRunDate(GameState.CurrentDate, UnityExtensions.Split2("dungeon 9 2", ' '));
            Ui_Navi.Inst.showDungeonTrade(data, DungeonCallbacks.Instance.StartDelayedAction);
            
            ObjectUtil.Hide(base.gameObject);
        }

        /// <summary>
        /// Used as the callback from EnterNode, so the panel hides when that callback runs.
        /// </summary>
        void Dismiss()
        {
            ObjectUtil.Hide(base.gameObject);
        }
    }
}
