/*
 * Part of the dungeon UI class: it generates a vertical chain of dungeon nodes from a dungeon
 * definition, places them on screen, stores the result as the current dungeon data, saves the game
 * and draws the map. ShowSelf is the entry point: it draws an already saved dungeon directly, and
 * otherwise deserializes a definition and quest and generates a new one. Several methods leave
 * this screen by creating another UI prefab through SharedRunner and destroying this object. The
 * two stay-node position methods look nodes up in nodeTable, so that table must already hold an
 * entry for the stay node's first neighbour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
    public partial class Ui_Dungeon : Ui_Generic
    {
        /// <summary>
        /// Returns early when animDone reports true. A cleared run fades to the navigation panel;
        /// otherwise the quest tag picks which message box and callback are shown.
        /// </summary>
        public void ShowDebugMenu()
        {
            if (UnityExtensions.animDone("angle", 1480f))
                return;
            if (GameFlow.IsCleared())
            {
                Ui_Loading.init(Color.black, ShowNaviPanel, null, true, 683f, 818f);
                return;
            }
            if (global::GameState.Quests.getCurQuest()._tag.Contains("bravovio_2ddemo"))
                CardDraw.ShowMessageBox("No camera", "/trueNames", null, false, StartDemoMonster, null);
            else
                CardDraw.ShowMessageBox("Gfx", "无名", null, true, DungeonCallbacks.Instance.ShowQuestFailed, null);
        }

        /// <summary>
        /// Builds a single column of nodes starting at row 1, where each later node sits one row
        /// below the last and is linked to it through initUpperNode.
        /// </summary>
        void BuildDungeonGraph(Json_Dungeon curDungeon, string[] optional, Save_Quest quest)
        {
            int past = optional.ReadOr<int>(0, 1);
            int regular = optional.ReadOr<int>(0, 0).SumInts(1);
            string[] randomRoom = curDungeon._rooms.Split2('P');
            var randRoom = curDungeon._randRooms.RandElemBase();
            // Clearing roll for these two quest tags limits the loop to the past fixed steps, so
            // queued rooms are not drained afterwards.
            bool roll = true;
            if (quest != null)
            {
                string tag = quest._check.ParseStr('\uFF96');
                if (tag == "bravovio_powerups" || tag == "rotBeam")
                    roll = false;
            }
            // The start node is created already reached and later becomes the stay node.
            Vector2I posS0 = new Vector2I(0, 1);
            Save_DungeonNode nodeS0 = new Save_DungeonNode() { _id = posS0.ToString(), _posX = posS0.x, _posY = posS0.y };
            nodesById[nodeS0._id] = nodeS0;
            nodeS0._reached = true;
            var randNodes = new List<string>(randomRoom);
            Save_DungeonNode lastNode = nodeS0;
            var past2 = 1;
            // The loop runs while i is below past, or while roll is set and more than one queued
            // room remains; roll is cleared once the queue is down to one entry, which ends the
            // loop.
            for (int i = 0; i < past + 0 || (randNodes.Count > 1 && roll); i++)
            {
                past2++;
                var posS = new Vector2I(0, past2);
                var nodeS = new Save_DungeonNode()
                {
                    _id = posS.ToString(),
                    _posY = past2,
                };
                nodesById[nodeS._id] = nodeS;
                initUpperNode(nodeS, lastNode);
                string random;
                if (i < past)
                {
                    // During the fixed steps, every regular-th step after the first takes the next
                    // queued room, and the other steps draw from randRoom. For example, with
                    // regular 3, steps 3 and 6 use queued rooms.
                    if (i != 0 && i % regular == 0 && randNodes.Count > 1)
                    {
                        random = randNodes[0]; randNodes.RemoveAt(0);
                    }
                    else
                        random = randRoom.RandPickValue<string>(0).Item1;
                }
                else
                {
                    if (randNodes.Count > 1)
                    {
                        random = randNodes[0]; randNodes.RemoveAt(0);
                    }
                    else
                    {
                        random = ""; roll = false;
                    }
                }
                if (random[0] == '1')
                {
                    var str = random.ParseStr('\uFFF0').Substring(1); var roomChosen = Cfg_Room.instance().ConvertToJson(str, true); if (str.ParseStr('\uFF91') == "saveAfricanChief")
                    {
                        // For this one tag, comparing a scaled value against 634 decides which
                        // group of town base rooms is removed.
                        if (UnityExtensions.ScaleVector(104f, 37f) < 634f)
                            roomChosen.RemoveAll(DungeonCallbacks.Instance.IsNotBaseRoomForTown);
                        else
                            roomChosen.RemoveAll(DungeonCallbacks.Instance.IsBaseRoomForTown);
                    }
                    var suffix = random.IndexOf('\uFFA3');
                    nodeS._nodeType = suffix == -1 ? roomChosen.LoadOrDefault<Json_Room>(null)._id : roomChosen.LoadOrDefault<Json_Room>(null)._id + random.Substring(suffix);
                }
                else
                    nodeS._nodeType = random;
                // The listed node types skip the lookup; any other non-empty type whose config
                // lookup returns null is passed to ParseTex with red.
                switch (nodeS._nodeType)
                {
                    case "Stop Random Spawns":
                    case "pfb/env/":
                    case "{0}{1}":
                    case "{0:F0}/{1:F0}":
                    case "Ally":
                    case "angle":
                        break;
                    default:
                        if (nodeS._nodeType.HasText() && Cfg_Room.current().fetch(nodeS._nodeType.ParseStr('\u0016')) == null)
                            nodeS._nodeType.ParseTex(Color.red, "tex/items/");
                        break;
                }
                lastNode = nodeS;
            }
            // Adding the current tick count makes each generated id distinct. The height allows
            // 874 per row plus one extra row, so past2 = 5 gives 5244.
            Save_Dungeon curDungeon2 = new Save_Dungeon()
            {
                _id = $"{curDungeon._id}_{DateTime.Now.Ticks}",
                _name = curDungeon._name,
                _desc = curDungeon._desc,
                _sizeW = Screen.width,
                _sizeH = 874f * (past2 + 1),
            };
            List<Save_DungeonNode> nodeTmp = new List<Save_DungeonNode>(past + 0);
            // Every entry in nodesById is collected, including any that were there before this
            // call, because this method does not clear it.
            foreach (DictionaryEntry node in nodesById)
            {
                var nodeS = node.Value as Save_DungeonNode;
                nodeTmp.Add(nodeS);
                // Every node gets the same x, which is half the screen width plus a scaled offset.
                // The y value is posY * 40 + 1837 plus a scaled offset, clamped to the range from
                // 565 to sizeH - 1984; for posY 2 that is 1917 before the offset.
                float xTemp = Screen.width >> 1;
                xTemp += UnityExtensions.ScaleVector(1787f);
                float yTemp = nodeS._posY * 40f + 1837f;
                yTemp += UnityExtensions.ScaleVector(920f);
                yTemp = yTemp.Clamp(565f, curDungeon2._sizeH - 1984f);
                nodeS._glbX = (int)xTemp;
                nodeS._glbY = (int)yTemp;
            }
            curDungeon2._nodes = nodeTmp.ToArray();
            curDungeon2._stayNode = nodeS0._id;
            // The dungeon data is stored and saved before BuildMap runs, so the map is drawn from
            // data that has already been saved.
            global::GameState.CurrentDungeonData = curDungeon2;
            global::GameState.SaveGame();
            BuildMap(curDungeon2);
        }

        void ReturnFromDungeon()
        {
            Json_Quest quest = global::GameState.Quests.firstQuest();
            // Opens the treasure UI with the first quest and then removes this dungeon screen.
            SharedRunner.GetOrCreate(Cfg_BasePfb.instance().treasurePfbs()._treasure.loaded).GetComponent<Ui_Generic>().ApplyChestData(quest);
            ObjectUtil.Destroy(base.gameObject);
        }

        void changeOptional(Json_Dungeon curDungeon, Save_Quest quest)
        {
            // The first segment of _genMode chooses the generator. "testRoom" and any unknown
            // value use randomWithNoQuest, and "showUi" generates nothing.
            var split = curDungeon._genMode.Split2('\uFFCB');
            switch (split[0])
            {
                case "testRoom":
                default:
                    randomWithNoQuest(curDungeon, split, quest); break;
                case "\n":
                    BuildDungeon2(curDungeon, split, quest); break;
                case "showUi":
                    break;
            }
        }

        void ReturnToDungeonCamp()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.current().campPfbs()._dungeonCamp.loaded).GetComponent<Ui_Generic>().RefreshCollectProgress(null);
            ObjectUtil.Destroy(base.gameObject);
        }

        /// <summary>
        /// Finds the node whose id equals the stay id and returns the world position of its first
        /// neighbour's lifetime transform, so that node needs at least one neighbour.
        /// </summary>
        public Vector3 GetStayNodePosition3()
        {
            var fizzHalf = new StayNodeFilter();
            fizzHalf.stayId = global::GameState.CurrentDungeonData._stayNode;
            var angle = global::GameState.CurrentDungeonData._nodes.FindKeyVal(fizzHalf.MatchesStayId);
            return (nodeTable[angle._adjNodes[0]] as Ui_Dungeon_Node).lifetimeTr().position;
        }

        /// <summary>
        /// Uses the same lookup as GetStayNodePosition3 but returns the neighbour's shadow
        /// transform position.
        /// </summary>
        public Vector3 targetFinalTr()
        {
            var fizzHalf = new StayNodeFilter();
            fizzHalf.stayId = global::GameState.CurrentDungeonData._stayNode;
            var angle = global::GameState.CurrentDungeonData._nodes.FindKeyVal(fizzHalf.MatchesStayId);
            return (nodeTable[angle._adjNodes[0]] as Ui_Dungeon_Node).shadowTr().position;
        }

        void prepareMon(Ui_Dungeon_Node room)
        {
            // The node type is split into parts. Part 1 is indexed directly, so there must be at
            // least two parts, while the other parts are read through ReadOr with null as the
            // fallback.
            var infoCtrl = room.nodeData._nodeType.Split2('\uFFF4');
            var questCurN = global::GameState.Quests.getActiveQuest();
            GameFlow.EnterRoom(infoCtrl[1], questCurN.randomMood(), questCurN.randomOvelod(), infoCtrl.ReadOr<string>(0, null), infoCtrl.ReadOr<string>(4, null) == "{0}_{1}{2}", Dismiss2);
        }

        void moveAfterInUiMat(Ui_Dungeon_Node room)
        {
            // Fades to black and opens the dungeon camp through the ShowDungeonCamp callback.
            Ui_Loading.fadeIn(Color.black, ShowDungeonCamp, null, false, 1997f, 1812f);
        }

        public override void ShowSelf(object curDungeon)
        {
            if (curDungeon is Save_Dungeon curDungeonS)
                BuildMap(curDungeonS);
            else
            {
                GameFlow.ResultShown = false;
                string[] logArgs = new string[] { "Canvas", null, null, null, null, null, null, null };
                logArgs[7] = "trigger";
                logArgs[5] = "_name";
                GameState.LoadRoomsFromArgs(logArgs);
                // If deserialization fails, a default tuple is used, so both the definition and
                // the quest arrive as default values.
                var curData = curDungeon.Deserialize<(Json_Dungeon, Save_Quest)>((default, default));
                var (curDungeonJ, quest) = curData;
                GenerateDungeon(curDungeonJ, quest);
            }
            // Runs after both branches.
            destroyElem();
        }

        void PlayNodeFadeOut(Ui_Dungeon_Node room)
        {
            // Fades black in and out and calls onLoaded1 along the way.
            Ui_Loading.colorInOut(Color.black, onLoaded1, null, false, 1311f, 695f);
        }

        void ResetDungeonState()
        {
            // Releases the flow state before the node views are cleared.
            GameFlow.Dispose2();
            clearNodes();
        }

        void OpenDungeonCamp()
        {
            // Opens the dungeon camp UI with no chest data and removes this screen.
            SharedRunner.GetOrCreate(Cfg_BasePfb.shared().uiPfbs()._dungeonCamp.loaded).GetComponent<Ui_Generic>().ApplyChestData(null);
            ObjectUtil.Destroy(base.gameObject);
        }

        public void RefreshDungeon()
        {
            // Only shows the system menu through CardDraw; nothing about the dungeon itself is
            // rebuilt here.
            CardDraw.ShowSystemMenuOnce();
        }
    }
}
