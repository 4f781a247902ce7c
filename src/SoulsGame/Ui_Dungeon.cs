/*
 * Draws and runs the dungeon map screen: it either redraws a saved map or grows a new grid of
 * linked rooms from the dungeon config, then shows quest progress, date and supplies. init is the
 * entry point: a Save_Dungeon goes straight to BuildDungeonMap, while a new run clears quest
 * counters and goes through ApplyLayoutMode and GenerateDungeon, which saves the map before
 * drawing it. Generation fills nodesById, drawing fills nodeTable and LineImages, and
 * getGuideNodePos reads nodeTable, so it needs a drawn map. A click walks the player marker to a
 * node with a tween; on arrival EnterNode passes a day, marks the node reached and, through
 * ApplyNodeChoice, fades to the camp, treasure, collect or room screen, which replaces this map.
 */
namespace SoulsGame
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using DG.Tweening;
    using DG.Tweening.Core;
    using UnityEngine;
    using UnityEngine.UI;
    using CommonCode;
    
    /// <summary>
    /// 地牢
    /// </summary>
    public partial class Ui_Dungeon : Ui_Generic {              
		/// <summary>
		/// Id to Save_DungeonNode, filled only while generating; its values become the saved node
		/// list. Ids are grid coordinate strings, so each cell holds at most one node.
		/// </summary>
		private Hashtable nodesById = new Hashtable(256);
		/// <summary>
		/// Id to the drawn Ui_Dungeon_Node, filled by BuildDungeonMap. Later passes and
		/// getGuideNodePos look up linked ids here, so every id in any _adjNodes must have an
		/// entry.
		/// </summary>
		private Hashtable nodeTable = new Hashtable(256);
		/// <summary>
		/// Each line is stored under both "a_b" and "b_a", so a link seen from either end is drawn
		/// once.
		/// </summary>
		private Hashtable LineImages = new Hashtable(256);

        [SerializeField]
        ScrollRect _view;
        [SerializeField]
        Ui_Dungeon_Node _nodeProto;
        [SerializeField]
        Image _lineProto;
        [SerializeField]
        Sprite[] _icons;
        [SerializeField]
        RectTransform _playerTrans;
        [SerializeField]
        Text _questMsg;
        [SerializeField]
        Text _showDate;
        [SerializeField]
        Text _supplyNum;
        [SerializeField]
        GameObject _btnExit;
        
        /// <summary>
        /// Static, so it is filled once, from the _icons of the first instance that has any, keyed
        /// by sprite name, and then shared by every later instance.
        /// </summary>
        static Hashtable iconCache;        

        /// <summary>
        /// Used both as the threshold for the path room split in GenerateDungeon and as the
        /// marker's walk time in seconds.
        /// </summary>
        const float GoldenRatio = 0.618f;

        /// <summary>
        /// The quest's _check string is split on spaces: the first word picks the hint and later
        /// words are arguments with defaults. With no current quest it is read as "clear". It also
        /// sets the exit button state, the date and the supply count.
        /// </summary>
        private void UpdateQuestMsg() {
            Save_Quest quest         = GameState.CurrentQuest;
            Json_Quest cfg        = quest == null ? null : quest.QuestData;

            // For example "kill boss 3" gives killType "boss" and reqFrags 3; "kill" alone reads
            // as "any" and 1.
            string[] check = quest == null ? new []{ "clear" } : UnityExtensions.SplitTrimmed(quest._check, ' ');
            switch (check[0]) {
                case "kill": {
                    string killType = UnityExtensions.ReadOr<string>(check, 1, "any");
                    int reqFrags    = UnityExtensions.ReadOr<int>(check, 2, 1);
                    var curFrags = GameFlow.QuestKills(killType);
                    if (killType == "boss") {
                        _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_killBoss"), curFrags, reqFrags);
                    } else if (killType == "elite") {
                        _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_killElite"), curFrags, reqFrags);
                    } else {
                        _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_killAny"), curFrags, reqFrags);
                    }
                    break;
                }
                case "getItem": {
                    var itemId   = UnityExtensions.ReadOr<string>(check, 1, "gold");
                    int reqFrags = UnityExtensions.ReadOr<int>(check, 2, 1);
                    // Progress comes from the "getItem" quest counter keyed by item id, and the
                    // hint shows the item's configured name.
                    int curFrags = GameState.GetQuestCounter("getItem", itemId);
                    Json_Item cfgItem = Cfg_Item.Inst.FindItem(itemId);
                    _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_getItem"), cfgItem.rName, curFrags, reqFrags);
                    break;
                }
                case "clear": {
                    string nodeType = UnityExtensions.ReadOr<string>(check, 1, "any");
                    float reqFrags  = UnityExtensions.ReadOr<float>(check, 2, 1f);
                    // One node is left out of the total before the fraction is applied. For
                    // example, 11 nodes with a fraction of 0.5 gives (11-1)*0.5 = 5 nodes to
                    // clear; a node type key may hold several space-separated tokens, and any
                    // key containing the requested token adds to the total.
                    int curFrags    = GameFlow.QuestClears(nodeType, reqFrags, out int nodeCount);
                    //通关地牢
                    if (nodeType=="any") {
                        // The second placeholder is the required count that QuestClears returns
                        // through nodeCount, not the map's node total.
                        _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_clearAny"), curFrags, nodeCount);
                    } else { //清理房间
                        // Node types other than these four leave the hint text as it was; "room"
                        // uses the elite hint text.
                        switch (nodeType) {
                            case "room":    _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_clearElite"), curFrags, nodeCount); break;
                            case "collect": _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_clearMine"), curFrags, nodeCount); break;
                            case "trade":   _questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_clearTrade"), curFrags, nodeCount); break;
                            case "treasure":_questMsg.text = string.Format(UnityExtensions.Localize("ui_questHint_clearTreasure"), curFrags, nodeCount); break;
                        }
                    }
                    break;
                }
                case "reach": {
                    _questMsg.text = UnityExtensions.Localize("ui_questHint_reach");
                    break;
                }
                case "vipReach":
                    _questMsg.text = UnityExtensions.Localize("ui_questHint_vipReach");
                    break;
            }

            // With _noGiveUp the button is shown only once the dungeon is cleared. Otherwise its
            // visibility is left alone, and its two glow children are hidden while not cleared.
            if (cfg != null && cfg._noGiveUp) ObjectUtil.SetActive(_btnExit, GameFlow.IsCleared());
            else if (!GameFlow.IsCleared()) {
                ObjectUtil.SetActive(UnityExtensions.FindChild(_btnExit, "manaGlow"), false);
                ObjectUtil.SetActive(UnityExtensions.FindChild(_btnExit, "imgGlow"), false);
            }

            var timeArr = GameState.CurrentDate;
            // CurrentDate is a three-part tuple, shown as year, month and day.
            _showDate.text    = $"{timeArr.Item1}年{timeArr.Item2}月{timeArr.Item3}";

            var supply         = GameState.GetPackCount("supply");
            _supplyNum.text    = $"x{supply}";
        }
        /// <summary>
        /// Grows a tree of rooms on a grid of 384-unit cells: each new room goes on a free cell
        /// next to a placed one and links to it. Types, map positions and extra links are set
        /// afterwards, then the map is saved and drawn.
        /// </summary>
        void GenerateDungeon(Json_Dungeon data, string[] modeArgs, Save_Quest quest)
        {
            // modeArgs layout: [1] "WxH" size, [2] room count (default 12), [3] link target, [4]
            // entrance placement (default "rand").
            var size = UnityExtensions.SplitTrimmed(UnityExtensions.ReadOr<string>(modeArgs, 1, ""), 'x');
            // Size defaults to 2000 on each axis and is never below 400. For example, "1500x900"
            // gives nodeW = (int)(1500/384) = 3 and nodeH = (int)(900/384) = 2; the 400 floor
            // keeps at least one cell per axis.
            var mapWidth = UnityExtensions.Max(UnityExtensions.ReadOr<float>(size, 0, 2000F), 400F);
            var mapHeight = UnityExtensions.Max(UnityExtensions.ReadOr<float>(size, 1, 2000F), 400F);
            var nodeW = (int)(mapWidth / 384F);
            var nodeH = (int)(mapHeight / 384F);
            //room count
            var roomCount = UnityExtensions.ReadOr<int>(modeArgs, 2, 12);
            //link count
            var link = UnityExtensions.ReadOr<int>(modeArgs, 3, -1);
            // A link target below 1 (the default is -1) is replaced by ScaleVector(0, 4) plus one;
            // a given target is clamped to 1..4. It is the link count the extra-links pass tries
            // to reach for each node.
            if (link < 1)
                link = UnityExtensions.ScaleVector(0, 4) + 1;
            else
                //range min 1, max 4
                link = UnityExtensions.Clamp(link, 1, 4);
            var posType = UnityExtensions.ReadOr<string>(modeArgs, 4, "rand");
            // _rooms are fixed keys placed last and in order; every other room draws a key from
            // the weighted _randRooms table.
            var rooms = UnityExtensions.SplitTrimmed(data._rooms, ',');
            //rand rooms
            var randRooms = UnityExtensions.ParseWeighted(data._randRooms);
            //cond rooms
            //特定条件的罗本将被强制插入到最后
            if (quest != null)
            {
                // The quest kind is the first word of _check. For reach quests "end" goes on the
                // end of the fixed list, so it is the last room placed.
                var type = UnityExtensions.SubstringBefore(quest._check, ' ');
                switch (type)
                {
                    case "reach":
                    case "vipReach":
                        rooms = UnityExtensions.Append(rooms, "end");
                        break;
                }
            }
            //生成地图init
            var grids = new Save_DungeonNode[nodeW * nodeH];
            //生成位置候选

            var genPosList = new List<(Vector2I, Vector2I)>();
            // Queues each in-bounds, still empty orthogonal neighbour of pos as a (candidate,
            // parent) pair. The parent is later linked to the room placed on the candidate.
            Action<Vector2I> addPos = (pos) => {
                var cell = pos;
                // cell steps in place from pos: left (-1), right (+2), back and up (-1, -1), then
                // down (+2). Each candidate is bounds-checked before GetAt.
                cell.x -= 1;
                // grids is a flat array of nodeW*nodeH cells that GetAt and SetAt address with row
                // width nodeW; a null cell is free.
                if (cell.x > -1 && UnityExtensions.GetAt(grids, cell.x, cell.y, nodeW) == null) genPosList.Add((cell, pos));
                cell.x += 2;
                if (cell.x < nodeW && UnityExtensions.GetAt(grids, cell.x, cell.y, nodeW) == null) genPosList.Add((cell, pos));
                cell.x -= 1;
                cell.y -= 1;
                if (cell.y > -1 && UnityExtensions.GetAt(grids, cell.x, cell.y, nodeW) == null) genPosList.Add((cell, pos));
                cell.y += 2;
                if (cell.y < nodeH && UnityExtensions.GetAt(grids, cell.x, cell.y, nodeW) == null) genPosList.Add((cell, pos));
            };
            Vector2I entPos;
            switch (posType)
            {
                case "center":
                    // ">> 1" halves the count, so nodeW 3 and nodeH 2 put a centred entrance at
                    // (1, 1); "bottom" uses the middle column of row 0.
                    entPos = new Vector2I(nodeW >> 1, nodeH >> 1);
                    break;
                case "bottom":
                    entPos = new Vector2I(nodeW >> 1, 0);
                    break;
                default:
                    // "rand" and any unknown placement take both coordinates from ScaleVector over
                    // the grid size.
                    entPos = new Vector2I(UnityExtensions.ScaleVector(0, nodeW), UnityExtensions.ScaleVector(0, nodeH));
                    break;
            }
            var entrance = new Save_DungeonNode();
            // The id is the coordinate's string form, the same key used in _adjNodes, _stayNode
            // and nodeTable.
            entrance._id = entPos.ToString();
            entrance._posX = entPos.x;
            entrance._posY = entPos.y;
            UnityExtensions.SetAt(grids, entPos.x, entPos.y, nodeW, entrance);
            addPos(entPos);
            nodesById[entrance._id] = entrance;
            // The entrance starts reached, so it and its neighbours are visible on the first draw.
            // It gets no _nodeType, so it draws as a gate, and it is not counted in roomCount.
            entrance._reached = true;
            //生成随机生成房间
            var randomRoomCount = roomCount - rooms.Length;
            // The first roomCount - rooms.Length rooms use weighted keys and the rest take the
            // fixed list in order. For example, 12 rooms with 3 fixed keys gives i 0..8 random and
            // i 9..11 = rooms[0..2]. If the fixed list is longer than roomCount, only its first
            // roomCount keys are used.
            for (var i = 0; i < roomCount; i++)
            {
                //随机选择一个位置
                var picked = UnityExtensions.RandomElement(genPosList, default((Vector2I, Vector2I)));
                // Every queued pair for the picked cell goes, so no cell is built on twice.
                genPosList.RemoveAll((it) => Vector2I.OpEquality(it.Item1, picked.Item1));
                var newNode = new Save_DungeonNode();
                newNode._id = picked.Item1.ToString();
                newNode._posX = picked.Item1.x;
                newNode._posY = picked.Item1.y;
                UnityExtensions.SetAt(grids, newNode._posX, newNode._posY, nodeW, newNode);
                // The new room's own free neighbours join the frontier with it as their parent.
                addPos(newNode.GetLocalCoord());
                nodesById[newNode._id] = newNode;
                //set parent
                var parent = UnityExtensions.GetAt(grids, picked.Item2.x, picked.Item2.y, nodeW);
                // Linking each room to the room it grew from keeps every room reachable from the
                // entrance.
                LinkAdjacentNodes(newNode, parent);
                //set node type
                string roomKey;
                if (i < randomRoomCount)
                {
                    roomKey = UnityExtensions.PickWeighted<string>(randRooms, 1).Item1;
                }
                else
                {
                    roomKey = rooms[i - randomRoomCount];
                }
                // A key starting with '#' is a config query: the text between '#' and the first
                // ':' filters rooms, and anything from ':' on is kept as a suffix.
                if (roomKey[0] == '#')
                {
                    var query = UnityExtensions.SubstringBefore(roomKey, ':').Substring(1);
                    var matches = Cfg_Room.Inst.FilterRoomSaveTest(query, true);
                    if (UnityExtensions.SubstringBefore(query, ' ') == "path")
                    {
                        // For "path" queries, a value from ScaleVector(0F, 1F) below 0.618 keeps
                        // only rooms of _sizeW 1; otherwise those rooms are removed.
                        if (UnityExtensions.ScaleVector(0F, 1F) < GoldenRatio)
                            //怪物
                            matches.RemoveAll(it => it._sizeW > 1);
                        else
                            //陷阱
                            matches.RemoveAll(it => it._sizeW == 1);
                    }
                    // For example "#path:x" becomes the picked room's id followed by ":x"; without
                    // ':' the type is the bare id.
                    var idx = roomKey.IndexOf(':');
                    newNode._nodeType = idx == -1 ? UnityExtensions.RandomElement(matches, (Json_Room)null)._id : UnityExtensions.RandomElement(matches, (Json_Room)null)._id + roomKey.Substring(idx);
                }
                else newNode._nodeType = roomKey;
                //check type
                switch (newNode._nodeType)
                {
                    // Built-in kinds need no room config. Any other non-empty type is checked by
                    // its part before ':', and an unknown id is only logged in red, not replaced.
                    case "camp":
                    case "treasure":
                    case "collect":
                    case "event":
                    case "trade":
                    case "end":
                        break;
                    default:
                        //字典
                        if (UnityExtensions.HasText(newNode._nodeType) && Cfg_Room.Inst.GetRoom(UnityExtensions.SubstringBefore(newNode._nodeType, ':')) == null)
                        {
                            UnityExtensions.Log(newNode._nodeType, Color.red, "error room id : ");
                        }
                        break;
                }
                // Stops early when the frontier is empty. A 3x2 grid, for example, holds the
                // entrance plus at most 5 rooms, so fewer than roomCount rooms may exist.
                if (genPosList.Count < 1)
                    break;
            }
            var dungeon = new Save_Dungeon();
            // The config id comes before '+' and the ticks after it, so each run gets a fresh id;
            // EnterNode reads the config id back from the part before '+'.
            dungeon._id = string.Format("{0}+{1}", data._id, System.DateTime.Now.Ticks);
            dungeon._name = data._name;
            dungeon._desc = data._desc;
            dungeon._sizeW = mapWidth;
            dungeon._sizeH = mapHeight;
            //fixup sub nodes
            var nodes = new List<Save_DungeonNode>(roomCount + 1);
            // Second pass over every node: set its map position, then add links up to the target.
            // Hashtable order is not fixed, and links made for one node count toward the nodes
            // visited after it.
            foreach (DictionaryEntry item in nodesById)
            {
                var node = item.Value as Save_DungeonNode;
                nodes.Add(node);
                //计算正含坐标
                var posX = node._posX * 384F + 192F;
                //rand pos in room and offset
                posX += UnityExtensions.ScaleVector(112F);
                //max offset ~= 112+192,限制到边界即可
                var posY = node._posY * 384F + 192F;
                //rand pos in room and offset
                posY += UnityExtensions.ScaleVector(112F);
                //max offset ~= 112+192,限制到边界即可
                posX = UnityExtensions.Clamp(posX, 192F, mapWidth - 192F);
                posY = UnityExtensions.Clamp(posY, 192F, mapHeight - 192F);
                // Example: cell x=2 gives 2*384+192 = 960 before the ScaleVector(112F) offset; on
                // a 1500-wide map X is clamped to 192..1308, then truncated to int.
                node._glbX = (int)posX;
                node._glbY = (int)posY;
                //计算额外连接
                if (node._adjNodes.Length < link)
                {
                    // Each missing link adds ScaleVector(0, 2) to extraLinks, so a node may gain
                    // fewer links than it lacks, or none.
                    var count = link - node._adjNodes.Length;
                    var extraLinks = 0;
                    for (var i = 0; i < count; i++)
                        extraLinks += UnityExtensions.ScaleVector(0, 2);
                    if (extraLinks != 0)
                    {
                        var neighbours = new List<Save_DungeonNode>(4);
                        var coord = node.GetLocalCoord();
                        //尝试上加入
                        coord.y += 1;
                        // Only occupied neighbour cells inside the grid that are not already
                        // linked can be picked, so no link is added twice.
                        var neighbour = coord.y < nodeH ? UnityExtensions.GetAt(grids, coord.x, coord.y, nodeW) : null;
                        if (neighbour != null && !UnityExtensions.ContainsItem(node._adjNodes, neighbour._id))
                            neighbours.Add(neighbour);
                        //尝试下方加入
                        coord = node.GetLocalCoord();
                        coord.y -= 1;
                        neighbour = coord.y > -1 ? UnityExtensions.GetAt(grids, coord.x, coord.y, nodeW) : null;
                        if (neighbour != null && !UnityExtensions.ContainsItem(node._adjNodes, neighbour._id))
                            neighbours.Add(neighbour);
                        //尝试右方加入
                        coord = node.GetLocalCoord();
                        coord.x += 1;
                        neighbour = coord.x < nodeW ? UnityExtensions.GetAt(grids, coord.x, coord.y, nodeW) : null;
                        if (neighbour != null && !UnityExtensions.ContainsItem(node._adjNodes, neighbour._id))
                            neighbours.Add(neighbour);
                        //尝试左方加入
                        coord = node.GetLocalCoord();
                        coord.x -= 1;
                        neighbour = coord.x > -1 ? UnityExtensions.GetAt(grids, coord.x, coord.y, nodeW) : null;
                        if (neighbour != null && !UnityExtensions.ContainsItem(node._adjNodes, neighbour._id))
                            neighbours.Add(neighbour);
                        // Random neighbours are linked until extraLinks runs out or no candidates
                        // remain.
                        while (extraLinks > 0 && neighbours.Count > 0)
                        {
                            var linked = UnityExtensions.RandomElement(neighbours, (Save_DungeonNode)null);
                            neighbours.Remove(linked);
                            LinkAdjacentNodes(node, linked);
                            extraLinks--;
                        }
                    }
                }
            }
            dungeon._nodes = nodes.ToArray();
            // A new run starts with the player standing on the entrance.
            dungeon._stayNode = entrance._id;

            // Saved before drawing, so reopening the screen with the saved data redraws the same
            // map.
            GameState.CurrentDungeonData = dungeon;
            GameState.SaveGame();

            BuildDungeonMap(dungeon);
        }

        /// <summary>
        /// _conf is either a Save_Dungeon to redraw or a (Json_Dungeon, Save_Quest) tuple that
        /// starts a new run. The quest hint is refreshed in both cases.
        /// </summary>
        public override void init(object _conf)
        {
            var saved = _conf as Save_Dungeon;
            if (saved != null)
            {
                BuildDungeonMap(saved);
            }
            else
            {
                GameFlow.ResultShown = false;
                // Counters are cleared before generation, so quest progress starts from zero for
                // the run.
                GameState.ClearQuestCounters(new[] { "clear", "getItem", "kill", "kia" });
                var initData = UnityExtensions.CastTo<(Json_Dungeon, Save_Quest)>(_conf, default);
                var dungeonCfg = initData.Item1;
                var quest = initData.Item2;
                ApplyLayoutMode(dungeonCfg, quest);
            }

            UpdateQuestMsg();
        }

        /// <summary>
        /// Called by MoveContext.ArriveAtNode once the marker has reached the clicked node.
        /// </summary>
        private void EnterNode(Ui_Dungeon_Node node)
        {
            GameFlow.PassDays(1);
            // The step is counted before this check, so the "end" node also adds a step. It opens
            // the quest clear panel and skips the stay-node update below.
            if (node.SaveFile._nodeType == "end")
            {
                Ui_Loading.InputLocked = false;
                CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._questClear.loaded, null, true);
                return;
            }

            string dungeonId = UnityExtensions.SubstringBefore(GameState.CurrentDungeonData._id, '+');
            Cfg_Dungeon.Inst.Get(dungeonId);
            // The stay node and its reached flag are updated before dispatching, so the map drawn
            // next and any later save see the node just entered; the node's kind is counted as a
            // clear for the quest.
            GameState.CurrentDungeonData._stayNode = node.SaveFile._id;
            node.SaveFile._reached = true;
            string kind = UnityExtensions.SubstringBefore(node.SaveFile._nodeType, ':');
            // The clear counter is keyed by the node type's part before ':'.
            GameState.AddCounter("clear", kind, 1, true);
            ApplyNodeChoice(node);
        }

        public void ui_btnSysMenu()
        {
            CardDraw.ShowSystemMenuOnce();
        }

		/// <summary>
		/// Leaves dungeon state and saves before the fade starts; TryEnterTown is also handed to
		/// the fade.
		/// </summary>
		private void OnRetreat() {
			GameFlow.SetInDungeon(false);
			global::GameState.SaveGame();
			// The town shows again under the fade, with the camp over it.
			Ui_Loading.colorInOut(Color.black, delegate
			{
				TownEvents.Instance.ShowTown();
				ReturnToCamp();
			}, DungeonCallbacks.Instance.TryEnterTown, true, 0.3f, 0.9f);
		}

		/// <summary>
		/// Opens the camp screen with a null config and destroys this map. Both retreat and camp
		/// nodes end here.
		/// </summary>
		private void ReturnToCamp()
		{
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._dungeonCamp.loaded).GetComponent<Ui_Generic>().init(null);
			ObjectUtil.SafeDestroy(base.gameObject);
		}

		/// <summary>Leaving a cleared dungeon: the quest clear screen takes over from the map.</summary>
		private void ExitDungeon()
		{
			// The quest clear screen opens before this map is destroyed.
			CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._questClear.loaded, null, true);
			ObjectUtil.SafeDestroy(base.gameObject);
		}

		/// <summary>
		/// The node's kind is the part of its type before ':' (as the map icons read it): camp,
		/// treasure and collect nodes open their screens, any other kind is a room to fight in.
		/// </summary>
		private void ApplyNodeChoice(Ui_Dungeon_Node node)
		{
			switch (UnityExtensions.SubstringBefore(node.SaveFile._nodeType, ':'))
			{
				case "camp":
					FadeToCamp(node);
					return;
				case "treasure":
					FadeToTreasure(node);
					return;
				case "collect":
					FadeToCollect(node);
					return;
				default:
					FadeToRoom(node);
					return;
			}
		}

		private void FadeToCamp(Ui_Dungeon_Node node)
		{
			Ui_Loading.colorInOut(Color.black, ReturnToCamp, null, true, 0.3f, 0.9f);
		}

		private void FadeToTreasure(Ui_Dungeon_Node node)
		{
			Ui_Loading.colorInOut(Color.black, OpenTreasure, null, true, 0.3f, 0.9f);
		}

		private void FadeToCollect(Ui_Dungeon_Node node)
		{
			Ui_Loading.colorInOut(Color.black, OpenCollect, null, true, 0.3f, 0.9f);
		}

		private void FadeToRoom(Ui_Dungeon_Node node)
		{
			// The lambda captures the node, so the room is entered under the fade with that node's
			// type.
			Ui_Loading.colorInOut(Color.black, () => EnterNodeRoom(node), null, true, 0.3f, 0.9f);
		}

		private void OpenTreasure()
		{
			// Treasure and collect screens both get the current quest's data, and this map is
			// destroyed after each opens.
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._treasure.loaded).GetComponent<Ui_Generic>().init(GameState.CurrentQuest.QuestData);
			ObjectUtil.SafeDestroy(base.gameObject);
		}

		private void OpenCollect()
		{
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._collect.loaded).GetComponent<Ui_Generic>().init(GameState.CurrentQuest.QuestData);
			ObjectUtil.SafeDestroy(base.gameObject);
		}

		/// <summary>
		/// The node type reads "room:endCheck:aiAwake"; the room's units and drops come from the
		/// current quest. The map goes once the room stands (as the other node screens do); the
		/// room's end draws it anew from the saved map.
		/// </summary>
		private void EnterNodeRoom(Ui_Dungeon_Node node)
		{
			string[] parts = UnityExtensions.SplitTrimmed(node.SaveFile._nodeType, ':');
			Json_Quest quest = GameState.CurrentQuest.QuestData;
			// The second part is passed as is (null if absent); the third enables the flag only
			// when it equals "aiAlert". The last callback destroys this map once the room is
			// entered.
			GameFlow.EnterRoom(parts[0], quest.GetMonList(), quest.GetDropList(),
				UnityExtensions.ReadOr<string>(parts, 1, null), UnityExtensions.ReadOr<string>(parts, 2, null) == "aiAlert",
				() => ObjectUtil.SafeDestroy(base.gameObject));
		}

		/// <summary>
		/// Throttled to one press per second. A cleared dungeon exits to the quest clear screen;
		/// otherwise "wild" quests ask to retreat to town, and others ask to give up, which shows
		/// the failed screen.
		/// </summary>
		public void ui_btnExit() {
			if (UnityExtensions.IsThrottled("btnExit", 1f)) return;
			if (GameFlow.IsCleared()) {
				Ui_Loading.colorInOut(Color.black, ExitDungeon, null, true, 0.3f, 0.9f);
			} else {
				System.Action action;
				if (global::GameState.CurrentQuest.QuestData._tag.Contains("wild")) {
					action = OnRetreat;
					CardDraw.ShowMessageBox("返回城镇", "确定要返回城镇吗？", null, false, action, null);
				} else {
					action = DungeonCallbacks.Instance.ShowQuestFailed;
					CardDraw.ShowMessageBox("放弃任务", "任务将被视为失败，确定继续吗？", null, false, action, null);
				}
			}
		}

		private void ApplyLayoutMode(Json_Dungeon dungeonData, Save_Quest quest) {
			// _genMode is comma-separated: the first field is the mode and the rest are
			// GenerateDungeon's size, room count, link target and placement.
			var modeArgs = UnityExtensions.SplitTrimmed(dungeonData._genMode, ',');
			// "tree" builds nothing here; any other mode other than "1path" goes to GenerateDungeon.
			if (modeArgs[0] == "1path") {
				GenerateDungeon(dungeonData, modeArgs, quest);
			} else if (modeArgs[0] != "tree") {
				GenerateDungeon(dungeonData, modeArgs, quest);
			}
		}

        /// <summary>
        /// Hides the node and line prototypes, which serve only as templates, and shows the player
        /// portrait on the marker.
        /// </summary>
        protected override void OnSetupBase()
        {
            ObjectUtil.SetActive(_nodeProto.gameObject, false);
            ObjectUtil.SetActive(_lineProto.gameObject, false);
            // The cache is built only if it is still empty, so the first instance's sprites serve
            // every later instance.
            if (_icons.Length > 0 && iconCache == null)
            {
                iconCache = new Hashtable(32);
                foreach (var sp in _icons)
                {
                    iconCache[sp.name] = sp;
                }
            }
            var raw = UnityExtensions.GetRawImage(_playerTrans, "img");
            var tex = UnityExtensions.GetTexture(GameState.PlayerStats._img, "tex/cards/", false);
            raw.texture = tex;
            // The dungeon music group is started only if it is not already playing, so moving
            // between dungeon screens does not restart it.
            if (CommonCode.SoundManager.Instance.bgmGrpKey != "dungeon")
            {
                CommonCode.SoundManager.Instance.PlayBgmGroup("dungeon", FadeMode.Fade);
            }
        }

        /// <summary>
        /// The node's kind is stored in temp data before the click story check. A shown story or a
        /// throttled click ends the click with no movement.
        /// </summary>
        public void onNodeClick(Ui_Dungeon_Node node)
        {
            var move = new MoveContext();
            move.owner = this;
            move.node = node;
            var type = UnityExtensions.SubstringBefore(move.node.SaveFile._nodeType, ':');
            GameState.SetData("temp", "node", type);
            if (CardDraw.TryShowStory(ConfigEntry.onClickNode, null))
                return;
            if (UnityExtensions.IsThrottled("pfb/gridMisc/", 1F))
                return;
            // Input stays locked during the walk; ArriveAtNode unlocks it before entering the
            // node.
            Ui_Loading.InputLocked = true;
            move.endPos = move.node.transform.position;
            move.startPos = _playerTrans.transform.position;
            // Tweens t from 0 to 1 over 0.618 seconds with InQuad easing, feeding each value to
            // MoveAlongCurve and calling ArriveAtNode at the end.
            DOTween.To(() => 0F, move.MoveAlongCurve, 1F, GoldenRatio).SetEase(Ease.InQuad).OnComplete(move.ArriveAtNode);
        }

		/// <summary>
		/// Draws in three passes over the saved nodes. The first creates every node, shown only if
		/// reached; the second shows the neighbours of reached nodes; the third draws lines from
		/// shown nodes. Line length depends on whether the far end is shown, so the second pass
		/// must run before the third.
		/// </summary>
		private void BuildDungeonMap(Save_Dungeon saveData)
		{
			BuildMapState state = new BuildMapState();
			state.saveData = saveData;
			_view.content.sizeDelta = new Vector2(state.saveData._sizeW, state.saveData._sizeH);
			foreach (Save_DungeonNode item in state.saveData._nodes)
			{
				Ui_Dungeon_Node nodeUi = UnityEngine.Object.Instantiate<Ui_Dungeon_Node>(_nodeProto, _view.content);
				// Unreached nodes start hidden; the second pass shows those next to a reached
				// node.
				ObjectUtil.SetActive(nodeUi.gameObject, item._reached);
				nodeUi.Rect.anchoredPosition3D = new Vector3(item._glbX, item._glbY);
				// An empty type marks the entrance, which draws as a gate with no name.
				if (UnityExtensions.IsEmpty(item._nodeType))
				{
					nodeUi.DungeonIcon.sprite = iconCache["ui_nodeGate"] as Sprite;
					nodeUi.DungeonIcon.SetNativeSize();
				}
				else if (item._nodeType == "end")
				{
					nodeUi.DungeonIcon.sprite = iconCache["ui_nodeGate"] as Sprite;
					nodeUi.DungeonIcon.SetNativeSize();
					nodeUi.Text_DungeonNodeName.text = UnityExtensions.Localize("ui_nodeEnd");
				}
				else
				{
					Sprite icon = null;
					switch (UnityExtensions.SubstringBefore(item._nodeType, ':'))
					{
					case "camp":
						icon = iconCache["ui_nodeCamp"] as Sprite;
						nodeUi.Text_DungeonNodeName.text = UnityExtensions.Localize("ui_nodeCamp");
						break;
					case "treasure":
						icon = iconCache["ui_nodeTreasure"] as Sprite;
						nodeUi.Text_DungeonNodeName.text = UnityExtensions.Localize("ui_nodeTreasure");
						break;
					case "collect":
						icon = iconCache["ui_nodeCollect"] as Sprite;
						nodeUi.Text_DungeonNodeName.text = UnityExtensions.Localize("ui_nodeCollect");
						break;
					case "event":
						icon = iconCache["ui_nodeEvent"] as Sprite;
						nodeUi.Text_DungeonNodeName.text = UnityExtensions.Localize("ui_nodeEvent");
						break;
					case "trade":
						icon = iconCache["ui_nodeTrade"] as Sprite;
						nodeUi.Text_DungeonNodeName.text = UnityExtensions.Localize("ui_nodeTrade");
						break;
					default:
						// Room types read the room id before the first ':', and take the icon and
						// localized name from that room's config.
						Json_Room room = Cfg_Room.Inst.GetRoom(UnityExtensions.SplitTrimmed(item._nodeType, ':')[0]);
						icon = iconCache[room._icon] as Sprite;
						nodeUi.Text_DungeonNodeName.text = UnityExtensions.Localize(room._name);
						break;
					}
					nodeUi.DungeonIcon.sprite = icon;
					nodeUi.DungeonIcon.SetNativeSize();
				}
				// Only unreached nodes show a name and take clicks, so a reached node cannot be
				// entered again from the map.
				ObjectUtil.SetActive(nodeUi.Text_DungeonNodeName.rectTransform.parent.gameObject, !item._reached);
				nodeUi.DungeonIcon.raycastTarget = !item._reached;
				nodeUi.SaveFile = item;
				nodeTable[item._id] = nodeUi;
			}
			// Every neighbour of a reached node is shown, including ones that were never reached.
			foreach (Save_DungeonNode item in state.saveData._nodes)
			{
				if (item._reached)
				{
					foreach (string adjId in item._adjNodes)
					{
						ObjectUtil.SetActive((nodeTable[adjId] as Ui_Dungeon_Node).gameObject, true);
					}
				}
			}
			foreach (Save_DungeonNode item in state.saveData._nodes)
			{
				Ui_Dungeon_Node nodeUi = nodeTable[item._id] as Ui_Dungeon_Node;
				if (nodeUi.gameObject.activeSelf)
				{
					foreach (string adjId in item._adjNodes)
					{
						string lineKey = item._id + "_" + adjId;
						string reverseKey = adjId + "_" + item._id;
						// Either key finds a line drawn from the other end, so each link gets a
						// single line.
						if ((LineImages[lineKey] ?? LineImages[reverseKey]) as Image == null)
						{
							Image line = UnityEngine.Object.Instantiate<Image>(_lineProto, _lineProto.rectTransform.parent);
							ObjectUtil.SetActive(line.gameObject, true);
							line.rectTransform.anchoredPosition3D = nodeUi.Rect.anchoredPosition3D;
							LineImages[lineKey] = line;
							LineImages[reverseKey] = line;
							Ui_Dungeon_Node adjUi = nodeTable[adjId] as Ui_Dungeon_Node;
							Vector3 offset = adjUi.Rect.anchoredPosition3D - nodeUi.Rect.anchoredPosition3D;
							line.rectTransform.right = offset.normalized;
							line.rectTransform.anchoredPosition3D += offset.normalized * 48f;
							Vector2 size = line.rectTransform.sizeDelta;
							size.x = offset.magnitude - 96f;
							// A line toward a hidden neighbour is cut to 40%, e.g. 288 becomes
							// 115.2, as a stub.
							if (!adjUi.gameObject.activeSelf)
							{
								size.x *= 0.4f;
							}
							line.rectTransform.sizeDelta = size;
						}
					}
				}
			}
			// The marker goes to the saved stay node and is drawn above the nodes and lines.
			Save_DungeonNode stayNode = UnityExtensions.FindFirst<Save_DungeonNode>(state.saveData._nodes, state.MatchesStayNode);
			_playerTrans.anchoredPosition3D = new Vector3(stayNode._glbX, stayNode._glbY);
			_playerTrans.SetAsLastSibling();
			Vector2 viewPos = _playerTrans.anchoredPosition;
			// Offsets the content so the marker lands at a fixed spot in the view. A marker at
			// (960, 700) on a 1920x1080 screen gives viewPos (270, 430), so the content sits at
			// (-270, -430).
			viewPos.x -= Screen.width >> 1;
			viewPos.y -= Screen.height >> 1;
			viewPos.x += 270f;
			viewPos.y += 270f;
			_view.content.anchoredPosition = -viewPos;
		}

        /// <summary>The player marker's walk to a clicked node; the node is entered on arrival.</summary>
        class MoveContext
        {
            public Ui_Dungeon owner;
            public Ui_Dungeon_Node node;
            public Vector3 startPos;
            public Vector3 endPos;

            public void MoveAlongCurve(float t)
            {
                // The marker moves on a straight line between world positions; the eased t sets
                // its pace.
                owner._playerTrans.position = Vector3.Lerp(startPos, endPos, t);
            }

            public void ArriveAtNode()
            {
                // Snaps the marker to the exact end point and unlocks input before the node is
                // entered.
                owner._playerTrans.position = endPos;
                Ui_Loading.InputLocked = false;
                owner.EnterNode(node);
            }
        }

        /// <summary>The saved map being drawn, and the test for its stay node.</summary>
        class BuildMapState
        {
            public Save_Dungeon saveData;

            public bool MatchesStayNode(Save_DungeonNode node)
            {
                return node._id == saveData._stayNode;
            }
        }

		/// <summary>
		/// Links both ways with no duplicate check; the extra-links pass skips neighbours that are
		/// already linked.
		/// </summary>
		private static void LinkAdjacentNodes(Save_DungeonNode nodeA, Save_DungeonNode nodeB)
		{
			nodeA._adjNodes = UnityExtensions.Append<string>(nodeA._adjNodes, nodeB._id);
			nodeB._adjNodes = UnityExtensions.Append<string>(nodeB._adjNodes, nodeA._id);
		}

		/// <summary>
		/// Returns the world position of the first node linked to the stay node. It needs a drawn
		/// map and a stay node with at least one link.
		/// </summary>
		public Vector3 getGuideNodePos()
		{
			StayNodeFilter filter = new StayNodeFilter();
			filter.stayId = GameState.CurrentDungeonData._stayNode;
			Save_DungeonNode stayNode = UnityExtensions.FindFirst<Save_DungeonNode>(GameState.CurrentDungeonData._nodes, filter.MatchesStayId);
			return (nodeTable[stayNode._adjNodes[0]] as Ui_Dungeon_Node).Rect.position;
		}

		private sealed class DungeonLayout
		{
			public int nodeH;
			public Save_DungeonNode[] grids;
			public int nodeW;
			public List<ValueTuple<Vector2I, Vector2I>> genPosList;

			internal void AddNeighbors(Vector2I curPos)
			{
				Vector2I next = curPos;
				next.y++;
				if (next.y < nodeH)
				{
					AddIfFree(next, curPos);
				}
				next = curPos;
				next.x++;
				if (next.x < nodeW)
				{
					AddIfFree(next, curPos);
				}
				next = curPos;
				next.y--;
				if (next.y > -1)
				{
					AddIfFree(next, curPos);
				}
				next = curPos;
				next.x--;
				if (next.x > -1)
				{
					AddIfFree(next, curPos);
				}
			}

			private void AddIfFree(Vector2I next, Vector2I curPos)
			{
				if (UnityExtensions.GetAt<Save_DungeonNode>(grids, next.x, next.y, nodeW) == null)
				{
					genPosList.Add(new ValueTuple<Vector2I, Vector2I>(next, curPos));
				}
			}
		}

		private sealed class RandomPosFilter
		{
			public ValueTuple<Vector2I, Vector2I> randPos;

			internal bool IsSamePos(ValueTuple<Vector2I, Vector2I> val)
			{
				return Vector2I.OpEquality(val.Item1, randPos.Item1);
			}
		}

		[Serializable]
		private sealed partial class DungeonCallbacks
		{
			/// <summary>
			/// A single shared instance whose methods are handed to the fade and the message box as
			/// callbacks.
			/// </summary>
			public static readonly DungeonCallbacks Instance = new DungeonCallbacks();

			public static Predicate<Json_Room> RoomFilterFirst;

			public static Predicate<Json_Room> RoomFilterSecond;

			public static Predicate<Json_Room> RoomFilterThird;

			public static Predicate<Json_Room> RoomFilterFourth;

			public static DOGetter<float> FloatGetter;

			public static Action OnDone;

			public static Action OnCancel;

			public static Action OnCloseMenu;

			/// <summary>Back in town: the town entry event runs its queued actions.</summary>
			public void TryEnterTown()
			{
				TownEvents.Instance.TriggerEnterTown();
			}

			/// <summary>Giving up: the quest failed screen takes over.</summary>
			public void ShowQuestFailed()
			{
				CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._questFailed.loaded, null, true);
			}
		}

        /// <summary>The test for the saved stay node by its id.</summary>
        class StayNodeFilter
        {
            public string stayId;

            /// <summary>
            /// Same test as BuildMapState.MatchesStayNode, but the id is copied from GameState
            /// instead of read from a save object.
            /// </summary>
            public bool MatchesStayId(Save_DungeonNode node)
            {
                return node._id == stayId;
            }
        }
    }
}
