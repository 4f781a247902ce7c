/*
 * Generates a dungeon as a single vertical chain of nodes from a dungeon config and an optional
 * quest save, places the nodes on screen, stores the result as GameState.CurrentDungeonData, saves
 * the game and builds the map. The other methods act on that stored dungeon. ui_btnNode tweens the
 * player marker to a clicked node. OnNodeReached records the node as the stay node and dispatches
 * on its type. The position getters find the stay node's neighbours through nodeTable. nodesById,
 * nodeTable and CurrentDungeonData are the shared state, so _MakeRooms must run before anything
 * that reads the stay node.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using JsonFx.Json;
using System.Linq;
using Random = UnityEngine.Random;

namespace SoulsGame
{
    public partial class Ui_Dungeon : Ui_Generic
    {
        //房间生成规则
        void _MakeRooms(Json_Dungeon jdun, string[] rooms, Save_Quest squ)
        {
            // nums is the number of nodes to fill from random or fixed rooms; it falls back to 1
            // when rooms has no entry 0.
            int nums = UnityExtensions.ReadOr<int>(rooms, 0, 1);
            // rand is used as a divisor once i reaches 1, so a zero here would throw inside the
            // loop.
            int rand = UnityExtensions.SumInts(UnityExtensions.ReadOr<int>(rooms, 3, 1), 0);
            // The fixed rooms are consumed from the front, in the order they appear in
            // jdun._rooms.
            string[] apps = UnityExtensions.Split2(jdun._rooms, '=');
            var createrooms = UnityExtensions.jjjijiiiiijijijjjjiijjijijjiijjjjiiijiiijjiijji(jdun._randRooms);
            // While isRefind is true, the loop keeps going after nums and the fixed rooms run out,
            // until it appends a single "btnNode" node and clears the flag.
            bool isRefind = true;
            //倒推 最后一关检查下
            var check = squ == null ? null : UnityExtensions.SplitString(squ._check, '\uFF85');
            if (check == "no file : " || check == "objHint")
                isRefind = false;
            // The root sits at (1,0), starts reached and becomes the initial stay node; the first
            // generated node gets y = 2.
            CommonCode.Vector2I com = new CommonCode.Vector2I(1, 0);
            Save_DungeonNode sdn = new Save_DungeonNode();
            sdn._id = com.ToString();
            sdn._posX = com.x;
            sdn._posY = com.y;
            nodesById[sdn._id] = sdn;
            sdn._reached = true;
            var app = new List<string>(apps);
            Save_DungeonNode last = sdn;
            int curY = 1;

            // Trace with nums=3, rand=2 and fixed rooms [A,B]: i=0 and i=1 take random rooms, i=2
            // takes A, i=3 takes B, i=4 takes "btnNode", and the loop ends at i=5.
            for (int i = 0; (i < nums || app.Count > 0) || isRefind; i++)
            {
                curY++;
                CommonCode.Vector2I cur = new CommonCode.Vector2I(1, curY);
                Save_DungeonNode sdnn = new Save_DungeonNode();
                sdnn._id = cur.ToString();
                sdnn._posY = curY;
                nodesById[sdnn._id] = sdnn;
                // Each new node is linked to the previous one, so the nodes form one chain from
                // the root upward.
                LinkNodes2(sdnn, last);
                string str = null;
                if (i < nums)
                {
                    // Because of app.Count > 1, the last fixed room is never taken during the
                    // first nums steps and is left for after them.
                    if (i != 0 && i % rand == 0 && app.Count > 1)
                    {
                        str = app[0];
                        app.RemoveAt(0);
                    }
                    else
                    {
                        str = UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<string>(createrooms, 1).Item1;
                    }
                }
                else
                {
                    if (app.Count > 0)
                    {
                        str = app[0];
                        app.RemoveAt(0);
                    }
                    else
                    {
                        str = "btnNode";
                        isRefind = false;
                    }
                }
                // A second character of 'y' means the room id is picked from Cfg_Room instead of
                // used literally, so str must have at least two characters.
                if (str[1] == 'y')
                {
                    var sv = UnityExtensions.SplitString(str, 's').Substring(0);
                    var all = Cfg_Room.Inst.ijjiijjiiiiijiijiiijjjijijijiiijijiiijjiiijjjjj(sv, true);
                    if (UnityExtensions.SplitString(sv, 'o') == "bt")
                    {
                        // The comparison with 854f decides which of the two town-room filters
                        // trims the candidate list.
                        if (UnityExtensions.ScaleVector(692f, 1444f) < 854f)
                            all.RemoveAll(DungeonCallbacks.Instance.IsNotBaseRoomForTown);
                        else
                            all.RemoveAll(DungeonCallbacks.Instance.IsBaseRoomForTown);
                    }
                    int ind = str.IndexOf('\uFFF0');
                    sdnn._nodeType = ind == -1 ? UnityExtensions.LoadOrDefault<Json_Room>(all, null)._id :
                        $"{ UnityExtensions.LoadOrDefault<Json_Room>(all, null)._id}{ str.Substring(ind)}";
                }
                else
                {
                    sdnn._nodeType = str;
                }
                var str4 = sdnn._nodeType;
                if (!(str4 == "block" || str4 == "PE_" || str4 == "icon" || str4 == "true" || str4 == "clear" ||
                    str4 == ".") && UnityExtensions.HasText(sdnn._nodeType)
                    && Cfg_Room.jijiiijiijijijiijjijjiijjiiijiijjijjijijijiiiij().jiijiiiijiiiijiijjjjiijiijjiiiijiiiijjijijiijii(UnityExtensions.SplitString(sdnn._nodeType, '\uFFA8')) == null)
                {
                    UnityExtensions.jijjjijijiiijijijjiiiijijiiiiijjijjjiiiijjjji(sdnn._nodeType, Color.red, "");
                }
                last = sdnn;
            }
            var quest = new Save_Dungeon();
            // The '+' separator lets OnNodeReached split the dungeon id back out of this id.
            quest._id = $"{ jdun._id }+{ DateTime.Now.Ticks}";
            quest._name = jdun._name;
            quest._desc = jdun._desc;
            quest._sizeW = Screen.width;
            // The map height is 898 per row up to the last curY, and it serves as the upper bound
            // for the y placement below.
            quest._sizeH = 898 * (curY + 0);
            var dicVal = new List<Save_DungeonNode>(nums + 0);
            foreach (DictionaryEntry item in nodesById)
            {
                Save_DungeonNode pil = item.Value as Save_DungeonNode;
                dicVal.Add(pil);
                // Every node gets the same x: half the screen width (integer division, e.g. 1081 →
                // 540) plus a scaled offset.
                float x = Screen.width / 2;
                x += UnityExtensions.ScaleVector(181f);
                // Screen y grows with _posY, e.g. row 2 gives 2*1427+1147 = 4001 before the scaled
                // offset and the adjustment against 19 and _sizeH - 1268.
                float y = pil._posY * 1427 + 1147;
                y += UnityExtensions.ScaleVector(1989f);
                y = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(y, 19f, quest._sizeH - 1268f);
                pil._glbX = (int)x;
                pil._glbY = (int)y;
            }
            quest._nodes = dicVal.ToArray();
            // The dungeon is saved before BuildMap, so the stored state already holds every node's
            // position.
            quest._stayNode = sdn._id;
            GameState.CurrentDungeonData = quest;
            GameState.SaveGame();
            BuildMap(quest);
        }

        void OnNodeReached(Ui_Dungeon_Node node)
        {
            GameFlow.ijjjijjjjjiiijiiijiijjjijiijjjiiijiiijijjjjjiii(1);
            // An "end" node only unlocks input and opens the quest-clear UI; it returns before the
            // stay node and the reached flag change.
            if (node.ijiijijjiiiijjiiijijjjiijiiiijijjijiijijijiijjj._nodeType == "end")
            {
                Ui_Loading.InputLocked = false;
                CardDraw.ijijijjiijjjjjjijijiijjijijiiijiijiijiijjijjijj(Cfg_BasePfb.Inst.ActiveUi._questClear.loaded, null, true);
                return;
            }
            var str = UnityExtensions.SplitString(GameState.CurrentDungeonData._id, '+');
            Cfg_Dungeon.Inst.iiiiiiiijjijijiijijijjiijjiiijjijjjijjijijijiii(str);
            GameState.CurrentDungeonData._stayNode = node.ijiijijjiiiijjiiijijjjiijiiiijijjijiijijijiijjj._id;
            node.ijiijijjiiiijjiiijijjjiijiiiijijjijiijijijiijjj._reached = true;
            // Only the part before ':' counts, e.g. "camp:2" is counted and dispatched as "camp".
            var str1 = UnityExtensions.SplitString(node.ijiijijjiiiijjiiijijjjiijiiiijijjijiijijijiijjj._nodeType, ':');
            GameState.AddCounter("clear", str1, 1, true);
            switch (str1)
            {
                case "camp":
                    jjjjijijijjiiijjijjijiiijjjjjiiijjjijjijiiiiijj(node);
                    break;
                case "treasure":
                    FadeToNode(node);
                    break;
                case "collect":
                    FadeOutThenEnter(node);
                    break;
                case "event":
                    ExecuteRandomNodeAction(node);
                    break;
                case "trade":
                    FadeOutNode(node);
                    break;
                // Any type without its own case, including random room ids, goes through
                // OnNodeClicked.
                default:
                    OnNodeClicked(node);
                    break;
            }
        }

        void Refresh()
        {
            GameFlow.Dispose2();
            Close();
        }

        public Vector3 GetLeftNodePosition()
        {
            var st = GameState.CurrentDungeonData._stayNode;
            // The current node is found by matching _stayNode against the saved nodes.
            var node = UnityExtensions.FindKeyVal<Save_DungeonNode>(GameState.CurrentDungeonData._nodes, (m) => { return m._id == st; });
            // The left position comes from _adjNodes[1], so the stay node needs at least two
            // adjacent entries.
            var node1 = nodeTable[node._adjNodes[1]] as Ui_Dungeon_Node;
            var vp = node1.ijjjiijjijjjjiiijiiiiiijjijjjjijjjjiijiiiijijji();
            return vp.position;
        }

        void ApplyNodeChoice(Ui_Dungeon_Node node)
        {
            // Field 0 of the node type is required, field 1 falls back to null, and field 2
            // becomes a flag that is true only when it equals "any".
            var str = UnityExtensions.Split2(node.ijiijijjiiiijjiiijijjjiijiiiijijjijiijijijiijjj._nodeType, '\u000e');
            Json_Quest quest = GameState.jiiijiijjjjiijiijijiiijjjjjiiijiijjijjijjjiiiij.jjiijijijjijiiiiiijjjiiijjiijiiiiiiiiiijjiiiiji();
            GameFlow.jjjjijijijiiijjjiiijjijijjiiiiiijjijjijjiiijjij(str[0], quest.ijjjijijijiijjiiiijijjjjjiiijjijijiiijiiijijiij(), quest.iijjiijjiijjjjijijjiiijiijjiijiiijjjiiijjjjjjij(),
                UnityExtensions.ReadOr<string>(str, 1, null), UnityExtensions.ReadOr<string>(str, 2, null) == "any", Dismiss);
        }

        void DisposeAndContinue()
        {
            GameFlow.Dispose2();
            jjjjijjiiiijiijjijijjjjjijiiiiiiiijjiijjjijiijj();
        }

        public Vector3 GetRightNodePosition()
        {
            var st = GameState.CurrentDungeonData._stayNode;
            var node = UnityExtensions.FindKeyVal<Save_DungeonNode>(GameState.CurrentDungeonData._nodes, (m) => { return m._id == st; });
            // The right position uses _adjNodes[0], unlike the left position and GetEndPos, which
            // use index 1.
            var node1 = nodeTable[node._adjNodes[0]] as Ui_Dungeon_Node;
            var vp = node1.jjjiijjjjijjiijiiijiiijijiijjiiijjjijijjjjiijij();
            return vp.position;
        }

        void FadeToNode2(Ui_Dungeon_Node node)
        {
            Ui_Loading.StartFadeSequence(Color.black, OpenCollect, null, false, 1912f, 882f);
        }

        public void ui_btnNode(Ui_Dungeon_Node node)
        {
            var activitybigroom = new MoveContext();
            activitybigroom.dungeon = this;
            activitybigroom.node = node;
            // The node type prefix is stored in a temp value before the two early-return guards,
            // so it is recorded even when the move is cancelled.
            var lv = UnityExtensions.SplitString(activitybigroom.node.ijiijijjiiiijjiiijijjjiijiiiijijjijiijijijiijjj._nodeType, ':');
            GameState.jiiiijiijiiiiiiijijjiiiijijiiijijjjjjjjijijjijj("temp", "node", lv);
            if (CardDraw.jiiiijiijiijjijjijiijjijiiiiiiiiiijiijijjjjiijj("onClickNode", null))
            {
                return;
            }
            if (UnityExtensions.iijjjijjijijjjjjiiiiiiiijjijiiijiiiiijijjjijjji("btnNode", 1f))
            {
                return;
            }
            // Input stays locked from here through the tween; the "end" branch of OnNodeReached is
            // where it is set back to false.
            Ui_Loading.InputLocked = true;
            // Both ends are captured once, so the curve does not follow the node if it moves
            // during the tween.
            activitybigroom.endPos = activitybigroom.node.transform.position;
            activitybigroom.startPos = _playerTrans.transform.position;
            // The value runs from 0 to 1 over GoldenRatio seconds with OutSine easing; each step
            // drives MoveAlongCurve, and ArriveAtNode runs when it completes.
            DOTween.To(() => 0f, (valueOfPercent) =>
            {
                float percent = valueOfPercent;
                activitybigroom.MoveAlongCurve(percent);

            }, 1, GoldenRatio).SetEase(Ease.OutSine).OnComplete(() =>
            {
                activitybigroom.ArriveAtNode();
            });
        }

        void LeaveDungeon()
        {
            GameFlow.jijjjjjijijiijiijjiijjjjijijijjjiijiiijijjijiij(true);
            // The game is saved before the fade starts, so the left-dungeon state is stored even
            // if the callbacks change the scene.
            GameState.SaveGame();
            Ui_Loading.FadeWithCallbacks(Color.black, ResetDungeonView2, DungeonCallbacks.Instance.TryEnterTown, false, 1782f, 1244f);
        }

        void UpdateWorldPosState()
        {
            Json_WorldPos worldPos = UnityExtensions.ijjjijijijjijijjiijjjiiiijjjijjjiiiijijiijijjji<Json_WorldPos>(Cfg_WorldPos.ijijjjjjijijijiijjjijjjjiijjiiijjjjiiijiiijiiji().ijjijijijjjjijijijijjjjjjijiijjjijjjiiiiijjiiji(1, "", true), 0);
            // A missing world-position save is created from the config and registered before it is
            // changed.
            var save = GameState.GetWorldPos(worldPos._id);
            if (save == null)
            {
                save = new Save_WorldPos();
                save.LoadFromConfigVipReach(worldPos, worldPos._id, null);
                GameState.ijjijiiijjiiiiijjiiiijiijjjjjiiijjiijjijijijijj(worldPos._id, save);
            }
            // vipReach is set to -14 whether the save already existed or was just created.
            UnityExtensions.SetCount(save._data, "vipReach", -14);
            save.ApplyTagState(GameState.jiijjiiiijjijjiiiiiijjijjjijjiiijjijjiijijijiij, UnityExtensions.Split2("notBlankPos", '\uFF9D'));
            Ui_Navi.GetInstance2().ShowTrade(save, DungeonCallbacks.Instance.StartDelayedAction);
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);
        }

        //宝箱逻辑
        void ShowTreasure()
        {
            Json_Quest quest = GameState.jiiijiijjjjiijiijijiiijjjjjiiijiijjijjijjjiiiij.ijiiiiijjijjijjjiiiiiijjiijjiiiijjjjjiiiijjiiij();
            // The treasure UI is obtained through SharedRunner.GetOrCreate and filled with the
            // quest's chest data before this dungeon's object is handed to ObjectUtil.
            var loaded = SharedRunner.GetOrCreate(Cfg_BasePfb.jijjiijiiijiijjijjiijjiiiijijjijjiiiijijjiijjii().ijjiijjiijiijijiijjiijjjijijijijjjjjijjijjiijji()._treasure.loaded).GetComponent<Ui_Generic>();
            loaded.ApplyChestData(quest);

            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);
        }

        public Vector3 GetEndPos()
        {
            var st = GameState.CurrentDungeonData._stayNode;
            var node = UnityExtensions.FindKeyVal<Save_DungeonNode>(GameState.CurrentDungeonData._nodes, (m) => { return m._id == st; });
            // GetEndPos reads the same neighbour as GetLeftNodePosition, _adjNodes[1], but takes
            // its position from a different method of that node.
            var node1 = nodeTable[node._adjNodes[1]] as Ui_Dungeon_Node;
            var vp = node1.iijijijijijjjijiijjjjiiiijjiijjjjijjjiijiiijijj();
            return vp.position;
        }
    }
}
