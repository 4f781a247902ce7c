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
        void BuildDungeon4(Json_Dungeon data, string[] roomTypes, Save_Quest quest)
        {
            // roomTypes layout: [1] "WxH" size, [2] room count (default 12), [3] link target, [4]
            // entrance placement (default "rand").
            var size = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(roomTypes, 1, ""), 'x');
            var nodeW_ = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(size, 0, 2000F), 400F);
            var nodeH_ = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(size, 1, 2000F), 400F);
            // Cell counts are the map size in 384-unit cells, truncated: a size of 2400 gives 6
            // cells, and any remainder stays as margin.
            var nodeW = (int)(nodeW_ / 384F);
            var nodeH = (int)(nodeH_ / 384F);
            //room count
            var roomCount = UnityExtensions.ReadOr<int>(roomTypes, 2, 12);
            //link count
            var link = UnityExtensions.ReadOr<int>(roomTypes, 3, -1);
            // A missing or non-positive link value picks a random target. Any other value is
            // clamped to 1..4.
            if (link < 1)
                link = UnityExtensions.ScaleVector(0, 4) + 1;
            else
                //range min 1, max 4
                link = UnityExtensions.Clamp(link, 1, 4);
            var posType = UnityExtensions.ReadOr<string>(roomTypes, 4, "rand");
            var rooms = UnityExtensions.Split2(data._rooms, ',');
            //rand rooms
            var randRooms = UnityExtensions.ParseWeights(data._randRooms);
            //cond rooms
            //特定条件的罗本将被强制插入到最后
            if (quest != null)
            {
                var type = UnityExtensions.SplitString(quest._check, ' ');
                switch (type)
                {
                    case "reach":
                    case "vipReach":
                        // "end" goes after the fixed rooms, so it is placed last, farthest along
                        // the growth order.
                        rooms = UnityExtensions.Concat(rooms, "end");
                        break;
                }
            }
            //生成地图init
            var grids = new Save_DungeonNode[nodeW * nodeH];
            //生成位置候选

            var genPosList = new List<(Vector2I, Vector2I)>();
            // Queues each in-bounds orthogonal neighbour of pos as a (candidate, parent) pair. The
            // parent is later linked to the room placed on the candidate.
            Action<Vector2I> addPos = (pos) => {
                var pos_ = pos;
                pos_.x -= 1;
                if (pos_.x > -1) genPosList.Add((pos_, pos));
                pos_.x += 2;
                if (pos_.x < nodeW) genPosList.Add((pos_, pos));
                pos_.x -= 1;
                pos_.y -= 1;
                if (pos_.y > -1) genPosList.Add((pos_, pos));
                pos_.y += 2;
                if (pos_.y < nodeH) genPosList.Add((pos_, pos));
            };
            Vector2I entPos;
            switch (posType)
            {
                case "center":
                    // Halving picks the middle cell. For a width of 5, >> 1 gives column 2.
                    entPos = new Vector2I(nodeW >> 1, nodeH >> 1);
                    break;
                case "bottom":
                    entPos = new Vector2I(nodeW >> 1, 0);
                    break;
                default:
                    entPos = new Vector2I(UnityExtensions.ScaleVector(0, nodeW), UnityExtensions.ScaleVector(0, nodeH));
                    break;
            }
            var en = new Save_DungeonNode();
            en._id = entPos.ToString();
            en._posX = entPos.x;
            en._posY = entPos.y;
            // The entrance is registered and marked reached before the loop, so the first room
            // always has a parent to link to.
            UnityExtensions.Array_Set(grids, entPos.x, entPos.y, nodeW, en);
            addPos(entPos);
            nodesById[en._id] = en;
            en._reached = true;
            //生成随机生成房间
            var rm_fixedCount = roomCount - rooms.Length;
            for (var i = 0; i < roomCount; i++)
            {
                //随机选择一个位置
                var rand_ = UnityExtensions.LoadOrDefault(genPosList, default((Vector2I, Vector2I)));
                genPosList.RemoveAll((it) => it.Item2.EqualsP(rand_.Item1));
                var node_node = new Save_DungeonNode();
                node_node._id = rand_.Item1.ToString();
                node_node._posX = rand_.Item1.x;
                node_node._posY = rand_.Item1.y;
                UnityExtensions.Array_Set(grids, node_node._posX, node_node._posY, nodeW, node_node);
                addPos(node_node.GetLocalCoord36());
                nodesById[node_node._id] = node_node;
                //set parent
                var parent = UnityExtensions.Array_Get(grids, rand_.Item2.x, rand_.Item2.y, nodeW);
                LinkNodes(node_node, parent);
                //set node type
                string cur;
                if (i < rm_fixedCount)
                {
                    cur = UnityExtensions.RandNxt<string>(randRooms, 1).Item1;
                }
                else
                {
                    cur = rooms[i - rm_fixedCount];
                }
                // A '#' entry draws a room from Cfg_Room by query. Text from the first ':' onward
                // is appended to the drawn id.
                if (cur[0] == '#')
                {
                    var ghost = UnityExtensions.SplitString(cur, ':').Substring(1);
                    var ghost_arr = Cfg_Room.Inst.Select(ghost, true);
                    if (UnityExtensions.SplitString(ghost, ' ') == "path")
                    {
                        // Below GoldenRatio the "ghost" zone rooms are removed, otherwise the
                        // "trap" ones, so a path entry yields only one of the two kinds.
                        if (UnityExtensions.ScaleVector(0F, 1F) < GoldenRatio)
                            //怪物
                            ghost_arr.RemoveAll(it => it._zone == "ghost");
                        else
                            //陷阱
                            ghost_arr.RemoveAll(it => it._zone == "trap");
                    }
                    var idx = cur.IndexOf(':');
                    node_node._nodeType = idx == -1 ? UnityExtensions.LoadOrDefault(ghost_arr, (Json_Room)null)._id : UnityExtensions.LoadOrDefault(ghost_arr, (Json_Room)null)._id + cur.Substring(idx);
                }
                else node_node._nodeType = cur;
                //check type
                switch (node_node._nodeType)
                {
                    case "camp":
                    case "treasure":
                    case "collect":
                    case "event":
                    case "trade":
                    case "end":
                        break;
                    default:
                        //字典
                        if (UnityExtensions.HasText(node_node._nodeType) && Cfg_Room.Inst.GetByKey_(UnityExtensions.SplitString(node_node._nodeType, ':')) == null)
                        {
                            UnityExtensions.print_color(node_node._nodeType, Color.red, "error room id : ");
                        }
                        break;
                }
                // Growth stops once no candidate cell is left, so the map can hold fewer than
                // roomCount rooms.
                if (genPosList.Count < 1)
                    break;
            }
            var dun = new Save_Dungeon();
            // Appending the tick count gives each generated run its own id.
            dun._id = string.Format("{0}+{1}", data._id, System.DateTime.Now.Ticks);
            dun._name = data._name;
            dun._desc = data._desc;
            dun._sizeW = nodeW_;
            dun._sizeH = nodeH_;
            //fixup sub nodes
            var nodes = new List<Save_DungeonNode>(roomCount + 1);
            // nodesById is enumerated as a Hashtable, in no set order. That order decides both the
            // node array and which nodes get extra links first.
            foreach (DictionaryEntry item in nodesById)
            {
                var node_ = item.Value as Save_DungeonNode;
                nodes.Add(node_);
                //计算正含坐标
                var posX = node_._posX * 384F + 192F;
                //rand pos in room and offset
                posX += UnityExtensions.ScaleVector(112F);
                //max offset ~= 112+192,限制到边界即可
                var posY = node_._posY * 384F + 192F;
                //rand pos in room and offset
                posY += UnityExtensions.ScaleVector(112F);
                //max offset ~= 112+192,限制到边界即可
                posX = UnityExtensions.Clamp(posX, 192F, nodeW_ - 192F);
                // The clamp keeps markers half a cell inside the map. It uses the untruncated
                // size: 2400 allows up to 2208, even though 6 cells end at 2304.
                posY = UnityExtensions.Clamp(posY, 192F, nodeH_ - 192F);
                node_._glbX = (int)posX;
                node_._glbY = (int)posY;
                //计算额外连接
                if (node_._adjNodes.Length < link)
                {
                    var count = link - node_._adjNodes.Length;
                    var aaa = 0;
                    for (var i = 0; i < count; i++)
                        aaa += UnityExtensions.ScaleVector(0, 2);
                    if (aaa != 0)
                    {
                        var sur = new List<Save_DungeonNode>(4);
                        var coord = node_.GetLocalCoord36();
                        //尝试上加入
                        coord.y += 1;
                        // Only the changed axis needs a bounds check, because the other axis is
                        // the node's own, in-range coordinate.
                        var newP = coord.y < nodeH ? UnityExtensions.Array_Get(grids, coord.x, coord.y, nodeW) : null;
                        if (newP != null && !node_._adjNodes.Contains(newP._id))
                            sur.Add(newP);
                        //尝试下方加入
                        coord = node_.GetLocalCoord36();
                        coord.y -= 1;
                        newP = coord.y > -1 ? UnityExtensions.Array_Get(grids, coord.x, coord.y, nodeW) : null;
                        if (newP != null && !node_._adjNodes.Contains(newP._id))
                            sur.Add(newP);
                        //尝试右方加入
                        coord = node_.GetLocalCoord36();
                        coord.x += 1;
                        newP = coord.x < nodeW ? UnityExtensions.Array_Get(grids, coord.x, coord.y, nodeW) : null;
                        if (newP != null && !node_._adjNodes.Contains(newP._id))
                            sur.Add(newP);
                        //尝试左方加入
                        coord = node_.GetLocalCoord36();
                        coord.x -= 1;
                        newP = coord.x > -1 ? UnityExtensions.Array_Get(grids, coord.x, coord.y, nodeW) : null;
                        if (newP != null && !node_._adjNodes.Contains(newP._id))
                            sur.Add(newP);
                        // Neighbours are drawn without repeats. When none are left, the node stays
                        // below the link target.
                        while (aaa > 0 && sur.Count > 0)
                        {
                            var sur_ = UnityExtensions.LoadOrDefault(sur, (Save_DungeonNode)null);
                            sur.Remove(sur_);
                            LinkNodes(node_, sur_);
                            aaa--;
                        }
                    }
                }
            }
            dun._nodes = nodes.ToArray();
            // The player starts on the entrance.
            dun._stayNode = en._id;

            GameState.CurrentDungeonData = dun;
            GameState.SaveGame();

            BuildDungeonMap(dun);
        }

        void FadeToNode(Ui_Dungeon_Node node)
        {
            Ui_Loading.colorInOut(Color.black, EnterRoom, null, true, 0.3F, 0.9F);
        }

        void _triggerToNav()
        {
            ObjectUtil.SetActive(Ui_Navi.Instance.gameObject, false);
            StatCalculator.OpenPanel(Cfg_BasePfb.Instance2().Cache2()._questInfo.loaded, null, false);
            CloseView();
        }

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
                // Anything that isn't a saved dungeon is read as a (Json_Dungeon, Save_Quest)
                // pair. A failed cast passes both on as null.
                var r = UnityExtensions.CastOr<(Json_Dungeon, Save_Quest)>(jump_result, default((Json_Dungeon, Save_Quest)));
                var data = r.Item1;
                var quest = r.Item2;
                ApplyGenMode(data, quest);
            }
            water_off();
        }

        void OpenCamp()
        {
            // The next screen is opened before this one is destroyed.
            SharedRunner.GetOrCreate(Cfg_BasePfb.Instance().Cache()._dungeonCamp.loaded).GetComponent<Ui_Generic>().RefreshCollectProgress(null);
            ObjectUtil.DestroyObject(gameObject);
        }

        void OpenTreasure3()
        {
            var jdata = GameState.QuestSave.GetJson();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Instance3().Cache3()._treasure.loaded).GetComponent<Ui_Generic>().ApplyViewData04(jdata);
            ObjectUtil.DestroyObject(gameObject);
        }

        protected override void InitView()
        {
            ObjectUtil.SetActive(_nodeProto.gameObject, false);
            ObjectUtil.SetActive(_lineProto.gameObject, false);
            // The icon cache is filled only once. Icons sharing a name keep the last one.
            if (_icons.Length > 0 && iconCache == null)
            {
                iconCache = new Hashtable(118);
                foreach (var item in _icons)
                    iconCache[item.name] = item;
            }
            var img = UnityExtensions.GetRawImage(_playerTrans, "{0}{1}");
            var tex2 = UnityExtensions.GetTexture(GameState.PlayerStats._img, "\n", false);
            img.texture = tex2;
            if (SoundManager.Instance2().CurrentBgm() != "\\n")
                SoundManager.Instance().PlayBgm("rand", FadeMode.Fade);
        }

        void HandleRandomEvent(Ui_Dungeon_Node node)
        {
            switch (UnityExtensions.ScaleVector(1, 6))
            {
                // Rolls of 1..3 open their own screens, and every other result goes to camp.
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
            GameFlow.Dispose2();
            ui_destroy();
        }
    }
}
