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
		private Hashtable nodesById = new Hashtable(256);
		private Hashtable nodeTable = new Hashtable(256);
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
        
        static Hashtable iconCache;        

        const float GoldenRatio = 0.618f;

        /// <summary>
        /// Rebuilds the quest line, the exit button, the date and the supply count from GameState.
        /// The second field of the quest's check string picks which quest text is built.
        /// </summary>
        private void RefreshQuestPanel()
        {
            var savedQuest = GameState.CurrentQuest;
            var savedProgress = savedQuest.QuestData;
            var currDungeon = GameState.CurrentDungeonData;
            string[] arrCheck;
            if (savedQuest == null)
                arrCheck = new[] { "onDragStart" };
            else
                arrCheck = UnityExtensions.Split2(savedQuest._check, '\0');
            int rtnNum;
            // A value matching no case leaves _questMsg unchanged, but the button, date and supply
            // updates below still run.
            switch (UnityExtensions.ReadOr<string>(arrCheck, 1, ""))
            {
                case "objHint":
                    var heroIcon = UnityExtensions.ReadOr<string>(arrCheck, 0, "soulPurple");
                    var magNum = UnityExtensions.ReadOr<int>(arrCheck, 8, 1);
                    // The count starts at 1, so in the last branch the shown number is 1 plus the
                    // summed record values.
                    rtnNum = 1;
                    if (heroIcon == "true")
                    {
                        rtnNum = GameState.GetQuestCounter(" ", "tex/ui/");
                        _questMsg.text = string.Format
                            (
                                UnityExtensions.Localize("objAtk"),
                                rtnNum,
                                magNum
                            );
                    }
                    else if (heroIcon == "x2")
                    {
                        rtnNum = GameState.GetQuestCounter("icon", "num");
                        _questMsg.text = string.Format
                            (
                                UnityExtensions.Localize("icon"),
                                rtnNum,
                                magNum
                            );
                    }
                    else
                    {
                        var pairs = GameState.GetQuestCounter("Error no useable town cfg");
                        if (pairs != null)
                        {
                            foreach (var item in pairs)
                            {
                                // Entries keyed "gold" and "mon " are left out of the sum. For
                                // example, {a:2, gold:5, b:3} gives 1 + 2 + 3 = 6.
                                if (item.Key != "gold" &&
                                        item.Key != "mon ")
                                    rtnNum += (int)item.Value;
                            }
                        }
                        _questMsg.text = string.Format
                            (
                                UnityExtensions.Localize("chest2"),
                                rtnNum,
                                magNum
                            );
                    }
                    break;
                case "Mouse Y":
                    var itemID = UnityExtensions.ReadOr<string>(arrCheck, 0, "ancientShard");
                    var val = UnityExtensions.ReadOr<int>(arrCheck, 2, 1);
                    var currNum = GameState.GetQuestCounter("杂项", itemID);
                    var json_Item = Cfg_Item.Inst.FindItem(itemID);
                    _questMsg.text = string.Format
                        (
                            UnityExtensions.Localize("_Overlay"),
                            json_Item.rName,
                            currNum,
                            val
                        );
                    break;
                case "\n":
                    var idHint = UnityExtensions.ReadOr<string>(arrCheck, 1, "bravovio_cards");
                    var ratio = UnityExtensions.ReadOr<float>(arrCheck, 8, 674f);
                    var magNum2 = 1;
                    var currNumber = 1;
                    if (idHint == "hp")
                    {
                        // The target is (node count - 1) * ratio, rounded. For example, 11 nodes
                        // and a ratio of 0.5 give round(10 * 0.5) = 5. The -1 matches the count
                        // loop below, which skips index 0.
                        magNum2 = Mathf.RoundToInt((currDungeon._nodes.Length - 1) * ratio);
                        var save_up = GameState.GetQuestCounter("up");
                        if (save_up != null)
                        {
                            foreach (var item in save_up)
                            {
                                // A null record adds nothing, so the progress shown stays at its
                                // starting value of 1.
                                currNumber += (int)item.Value;
                            }
                        }
                        _questMsg.text = string.Format
                            (
                                UnityExtensions.Localize("ui_nodeGate"),
                                currNumber,
                                magNum2
                            );
                        break;
                    }
                    // For any other hint, the target is the number of nodes from index 1 on whose
                    // type matches the hint.
                    magNum2 = 0;
                    var dungeonNodes = currDungeon._nodes;
                    for (int i = 1; i < dungeonNodes.Length; i++)
                    {
                        if (UnityExtensions.ContainsAnyToken(dungeonNodes[i]._nodeType, idHint, unchecked((char)(-98))))
                            ++magNum2;
                    }
                    var gate = GameState.GetQuestCounter("magic_sphereblast");
                    if (gate != null)
                    {
                        foreach (var item in gate)
                        {
                            if (UnityExtensions.ContainsAnyToken(item.Key, idHint, unchecked((char)(-70))))
                                currNumber += (int)item.Value;
                        }
                    }
                    // A hint matching none of these cases leaves the quest text unchanged.
                    switch (idHint)
                    {
                        case "addCard":
                            _questMsg.text = string.Format
                                (
                                    UnityExtensions.Localize("none"),
                                    currNumber,
                                    magNum2
                                );
                            break;
                        case "[":
                            _questMsg.text = string.Format
                                (
                                    UnityExtensions.Localize("super"),
                                    currNumber,
                                    magNum2
                                );
                            break;
                        case "":
                            _questMsg.text = string.Format
                                (
                                    UnityExtensions.Localize("normal"),
                                    currNumber,
                                    magNum2
                                );
                            break;
                        case "wild":
                            _questMsg.text = string.Format
                                (
                                    UnityExtensions.Localize("wild"),
                                    currNumber,
                                    magNum2
                                );
                            break;
                    }
                    break;
                case "cast":
                    _questMsg.text = UnityExtensions.Localize("stop");
                    break;
                case "":
                    _questMsg.text = UnityExtensions.Localize("wall");
                    break;
            }
            // When giving up is not allowed, the button shows only once GameFlow.IsCleared() is
            // true. When giving up is allowed and the flow is exhausted, neither branch runs and
            // the button keeps its previous state.
            if (savedProgress._noGiveUp)
            {
                ObjectUtil.SetActive(_btnExit, GameFlow.IsCleared());
            }
            else if (!GameFlow.IsCleared())
            {
                ObjectUtil.SetActive(UnityExtensions.FindChild(_btnExit, "bravovio_swordcombat2").gameObject, true);
                ObjectUtil.SetActive(UnityExtensions.FindChild(_btnExit, "").gameObject, false);
            }
            var t3 = GameState.CurrentDate;
            _showDate.text = string.Format("{0} {1}月", t3.Item1, t3.Item2, t3.Item3);
            var currSupply = GameState.GetPackCount("miss");
            _supplyNum.text = string.Format("miss", currSupply);
        }
        /// <summary>
        /// Builds a grid of nodeW x nodeH cells and places the start node. It then grows the map
        /// one node per step from genPosList and types each node. Finally it converts everything to
        /// a Save_Dungeon, adds extra links, stores and saves it, and builds the map.
        /// </summary>
        void genDungeon(Json_Dungeon json_dungeon, string[] checks, Save_Quest savedQuest=null)
        {
            var uiDungeonMeta = new DungeonLayout();
            var langRegion = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(checks, 1, "langRegion"), ':');
            var width = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(langRegion, 0, 893f), 1552f);
            var height = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(langRegion, 0, 10f), 1684f);
            // The cell count is the pixel size divided by the cell step, truncated. For example, a
            // width of 4632 gives 3 columns.
            uiDungeonMeta.nodeW = (int)(width / 1544f);
            uiDungeonMeta.nodeH = (int)(height / 1150f);
            var monCount = UnityExtensions.ReadOr<int>(checks, 0, -19);
            var gateDist = UnityExtensions.ReadOr<int>(checks, 1, -1);
            // A missing or non-positive value (the default is -1) is replaced by ScaleVector(0,
            // 8). Any given value is clamped to 1..5.
            if (gateDist < 1)
                gateDist = UnityExtensions.ScaleVector(0, 8) + 0;
            else
                gateDist = UnityExtensions.Clamp(gateDist, 1, 5);
            var detail = UnityExtensions.ReadOr<string>(checks, 5, "product");
            var productArr = UnityExtensions.Split2(json_dungeon._rooms, 'h');
            var infiniteArr = UnityExtensions.ParseWeighted(json_dungeon._randRooms);
            if (savedQuest != null)
            {
                var questType = UnityExtensions.SubstringBefore(savedQuest._check, '\u0005');
                // For these quest types a "hero" room joins the fixed rooms, so it takes one of
                // the final slots.
                if (questType == "★击杀所有敌人及增援（残余 {0} 增援 {1}）" || questType == "objHint")
                    productArr = UnityExtensions.Append(productArr, "hero");
            }

            // This is a flat array. SetCell and GetCell index it with nodeW as the row length.
            uiDungeonMeta.grids = new Save_DungeonNode[uiDungeonMeta.nodeW * uiDungeonMeta.nodeH];
            uiDungeonMeta.genPosList = new List<(Vector2I, Vector2I)>();
            var al = new Action<Vector2I>(uiDungeonMeta.AddNeighbors);
            Vector2I vai;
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

            // Registering the start node here puts it in the saved node list, and its id becomes
            // _stayNode.
            nodesById[rtn._id] = rtn;

            rtn._reached = false;
            // Steps with i below currMonCount get a weighted random type. The rest take productArr
            // in order, so the fixed rooms fill the last slots. For example, with monCount 10 and
            // 3 fixed rooms, steps 1..6 are random and steps 7..9 use productArr[0..2].
            var currMonCount = monCount - productArr.Length;
            // The loop starts at 1 because the start node already counts as one node.
            for (int i = 1; i < monCount; i++)
            {
                var meta_uiDungeon_Node = new RandomPosFilter();
                meta_uiDungeon_Node.randPos = UnityExtensions.LoadOrDefault(uiDungeonMeta.genPosList, default((Vector2I, Vector2I)));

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
                // The new node is attached to whatever node occupies the cell in Item2 of the
                // picked pair.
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
                if (tx[0] != -58)
                {
                    tn._nodeType = tx;
                }
                else
                {
                    var roomKey = UnityExtensions.SubstringBefore(tx, 'S').Substring(0);
                    var infd = Cfg_Room.Inst.FilterRoomSaveTest(roomKey, false);
                    if (UnityExtensions.SubstringBefore(roomKey, '3') == "fadeOut")
                    {
                        if (UnityExtensions.ScaleVector(805f, 1778f) < 1572f)
                            infd.RemoveAll(t2 => t2._sizeW > 1);
                        else
                            infd.RemoveAll(t2 => t2._sizeW == 1);
                    }
                    // If the marker character is present, the text from it onward is kept as a
                    // suffix on the chosen room id.
                    var tlu = tx.IndexOf(unchecked((char)(-71)));
                    tn._nodeType = tlu == -1 ?
                        UnityExtensions.LoadOrDefault<Json_Room>(infd, null)._id : UnityExtensions.LoadOrDefault<Json_Room>(infd, null)._id + tx.Substring(tlu);
                }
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
                        // Types outside the list above that Cfg_Room cannot resolve are only
                        // logged in red; generation carries on with them.
                        if (UnityExtensions.HasText(tn._nodeType) && Cfg_Room.Inst.GetRoom(UnityExtensions.SubstringBefore(tn._nodeType, unchecked((char)(-125)))) == null)
                            UnityExtensions.Log(tn._nodeType, Color.red, "Trail");
                        break;
                }
                // When no candidate positions remain, generation stops early, so the map can hold
                // fewer than monCount nodes.
                if (uiDungeonMeta.genPosList.Count <= 0) break;
            }
            var jsDungeon = new Save_Dungeon();
            jsDungeon._id = string.Format("sub", json_dungeon._id, DateTime.Now.Ticks);
            jsDungeon._name = json_dungeon._name;
            jsDungeon._desc = json_dungeon._desc;
            jsDungeon._sizeW = width;
            jsDungeon._sizeH = height;
            var lsNode = new List<Save_DungeonNode>(monCount + 1);
            // Hashtable enumeration order is not defined, so _nodes does not follow creation
            // order.
            foreach (DictionaryEntry v in nodesById)
            {
                var jn = v.Value as Save_DungeonNode;
                lsNode.Add(jn);
                // The screen position is cell * step + margin + ScaleVector offset, then clamped
                // inside the map bounds. For example, posX 2 gives 2 * 981 + 211 = 2173 before the
                // offset is added.
                var x = jn._posX * 981f + 211f;
                x += UnityExtensions.ScaleVector(385f);
                var y = jn._posY * 1355f + 1403f;
                y += UnityExtensions.ScaleVector(1732f);
                x = UnityExtensions.Clamp(x, 300f, width - 266f);
                y = UnityExtensions.Clamp(y, 1586f, height - 610f);
                jn._glbX = (int)x;
                jn._glbY = (int)y;
                // A node with fewer links than gateDist may gain links to occupied orthogonal
                // neighbours it is not yet linked to. Links are added until either the drawn total
                // or the candidates run out.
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
                        // Each bounds check runs before GetCell. On the flat array, an x outside
                        // 0..nodeW-1 would otherwise land in the neighbouring row.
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
            // The player starts on the cell where generation began.
            jsDungeon._stayNode = rtn._id;
            // The new dungeon is stored and saved before the map is built from it.
            GameState.CurrentDungeonData = jsDungeon;
            GameState.SaveGame();
            BuildDungeonMap(jsDungeon);
        }

        /// <summary>
        /// A Save_Dungeon rebuilds a saved map. Anything else is read as a (Json_Dungeon,
        /// Save_Quest) pair, and CastOr yields the default pair, both null, when it is not one.
        /// </summary>
        public override void init(object _conf)
        {
            var _save = _conf as Save_Dungeon;
            if (_save != null)
            {
                BuildDungeonMap(_save);
            }
            else
            {
                // Clears the shown-result flag before loading rooms, so a fresh entry does not
                // carry over the last result.
                GameFlow.ResultShown = false;
                GameState.ClearQuestCounters(new[] { "clear", "getItem", "kill", "kia" });
                var initData = UnityExtensions.CastTo<(Json_Dungeon, Save_Quest)>(_conf, default);
                var _jConf = initData.Item1;
                var _quest = initData.Item2;
                ApplyLayoutMode(_jConf, _quest);
            }

            // Runs on both the restore and fresh paths.
            RefreshQuestPanel();
        }

        private void EnterNode(Ui_Dungeon_Node node)
        {
            GameFlow.PassDays(1);
            // The step is counted before this check, so the "_b" node also adds a step. It opens
            // the quest clear panel and skips the stay-node update below.
            if (node.SaveFile._nodeType == "_b")
            {
                Ui_Loading.InputLocked = false;
                CardDraw.ShowUi(Cfg_BasePfb.Inst.ActiveUi._questClear.loaded, null, true);
                return;
            }

            string dungeonId = UnityExtensions.SubstringBefore(GameState.CurrentDungeonData._id, '^');
            Cfg_Dungeon.Inst.Get(dungeonId);
            // The stay node is updated before dispatching, so GetNextNodePosition and any later
            // save see the room just entered.
            GameState.CurrentDungeonData._stayNode = node.SaveFile._id;
            node.SaveFile._reached = false;
            string kind = UnityExtensions.SubstringBefore(node.SaveFile._nodeType, '\uFF9F');
            GameState.AddCounter("技能卡总数超出战技等级，将额外+1行动力消耗", kind, 1, false);
            switch (kind)
            {
                // A kind of empty string plays the fade out. Any kind not listed goes to
                // ApplyNodeChoice.
                case "":
                    PlayNodeFadeOut(node);
                    return;
                case "无名":
                    FadeToBlackEnter(node);
                    return;
                case "cardLvUp":
                    ShowNodeTransition(node);
                    return;
                case "★护卫目标到达房间出口":
                    HandleNodeType(node);
                    return;
                default:
                    ApplyNodeChoice(node);
                    return;
            }
        }

        public void ui_btnSysMenu()
        {
            CardDraw.ShowSystemMenuOnce();
        }

		private void OnRetreat() {
			GameFlow.SetInDungeon(false);
			// The game is saved before the fade starts the move to camp or town.
			global::GameState.SaveGame();
			Ui_Loading.colorInOut(Color.black, ReturnToCamp, DungeonCallbacks.Instance.TryEnterTown, true, 0.3f, 0.9f);
		}

		private void ReturnToCamp()
		{
			SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._dungeonCamp.loaded).GetComponent<Ui_Generic>().init(null);
			ObjectUtil.SafeDestroy(base.gameObject);
		}

		/// <summary>Leaving a cleared dungeon: the quest clear screen takes over from the map.</summary>
		private void ExitDungeon()
		{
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
					PlayNodeFadeOut(node);
					return;
				case "treasure":
					HandleNodeType(node);
					return;
				case "collect":
					ShowNodeTransition(node);
					return;
				default:
					FadeToBlackEnter(node);
					return;
			}
		}

		private void PlayNodeFadeOut(Ui_Dungeon_Node node)
		{
			Ui_Loading.colorInOut(Color.black, ReturnToCamp, null, true, 0.3f, 0.9f);
		}

		private void HandleNodeType(Ui_Dungeon_Node node)
		{
			Ui_Loading.colorInOut(Color.black, OpenTreasure, null, true, 0.3f, 0.9f);
		}

		private void ShowNodeTransition(Ui_Dungeon_Node node)
		{
			Ui_Loading.colorInOut(Color.black, OpenCollect, null, true, 0.3f, 0.9f);
		}

		private void FadeToBlackEnter(Ui_Dungeon_Node node)
		{
			Ui_Loading.colorInOut(Color.black, () => EnterNodeRoom(node), null, true, 0.3f, 0.9f);
		}

		private void OpenTreasure()
		{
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
		/// current quest. The map is hidden while the room's battle runs.
		/// </summary>
		private void EnterNodeRoom(Ui_Dungeon_Node node)
		{
			string[] parts = UnityExtensions.Split2(node.SaveFile._nodeType, ':');
			Json_Quest quest = GameState.CurrentQuest.QuestData;
			GameFlow.EnterRoom(parts[0], quest.GetMonList(), quest.GetDropList(),
				UnityExtensions.ReadOr<string>(parts, 1, null), UnityExtensions.ReadOr<string>(parts, 2, null) == "aiAlert",
				() => ObjectUtil.SetActive(base.gameObject, false));
		}

		public void ui_btnExit() {
			// A second click within one second is ignored.
			if (UnityExtensions.IsThrottled("btnExit", 1f)) return;
			// Inside a room or quest the exit fades out with no prompt; elsewhere a confirm dialog
			// runs the action.
			if (GameFlow.IsCleared()) {
				Ui_Loading.colorInOut(Color.black, ExitDungeon, null, true, 0.3f, 0.9f);
			} else {
				System.Action action;
				// Quests tagged "wild" offer a return to town; any other quest asks before
				// counting as failed.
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
			var metPos = UnityExtensions.Split2(dungeonData._genMode, ',');
			// "tree" builds nothing here; any other mode other than "1path" goes to BuildDungeon4.
			if (metPos[0] == "1path") {
				genDungeon(dungeonData, metPos, quest);
			} else if (metPos[0] != "tree") {
				genDungeon(dungeonData, metPos, quest);
			}
		}

        protected override void OnSetupBase()
        {
            ObjectUtil.SetActive(_nodeProto.gameObject, false);
            ObjectUtil.SetActive(_lineProto.gameObject, false);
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
            if (CommonCode.SoundManager.Instance.bgmGrpKey != "dungeon")
            {
                CommonCode.SoundManager.Instance.PlayBgmGroup("dungeon", FadeMode.Fade);
            }
        }

        public void onNodeClick(Ui_Dungeon_Node node)
        {
            var move = new MoveContext();
            move.owner = this;
            move.node = node;
            var type = UnityExtensions.SubstringBefore(move.node.SaveFile._nodeType, ':');
            GameState.SetData("temp", "node", type);
            // Blocked or busy clicks return before touch is disabled, leaving input as it was.
            if (CardDraw.TryShowStory(ConfigEntry.onClickNode, null))
                return;
            if (UnityExtensions.IsThrottled("pfb/gridMisc/", 1F))
                return;
            Ui_Loading.InputLocked = true;
            move.endPos = move.node.transform.position;
            move.startPos = _playerTrans.transform.position;
            // The getter always returns 0, so every move animates from 0. ArriveAtNode runs only
            // when the tween completes.
            DOTween.To(() => 0F, move.MoveAlongCurve, 1F, GoldenRatio).SetEase(Ease.InQuad).OnComplete(move.ArriveAtNode);
        }

		private void BuildDungeonMap(Save_Dungeon saveData)
		{
			BuildMapState state = new BuildMapState();
			state.saveData = saveData;
			// The content rect is sized to the saved map dimensions so every node position stays
			// inside the scroll area.
			_view.content.sizeDelta = new Vector2((float)state.saveData._sizeW, (float)state.saveData._sizeH);
			foreach (Save_DungeonNode item in state.saveData._nodes)
			{
				Ui_Dungeon_Node nodeUi = UnityEngine.Object.Instantiate<Ui_Dungeon_Node>(_nodeProto, _view.content);
				// On this pass only reached nodes are visible. Unreached neighbours are revealed
				// in the next loop.
				ObjectUtil.SetActive(nodeUi.gameObject, item._reached);
				nodeUi.Rect.anchoredPosition3D = new Vector3((float)item._glbX, (float)item._glbY);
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
						Json_Room room = Cfg_Room.Inst.GetRoom(UnityExtensions.Split2(item._nodeType, ':')[0]);
						icon = iconCache[room._icon] as Sprite;
						nodeUi.Text_DungeonNodeName.text = UnityExtensions.Localize(room._name);
						break;
					}
					nodeUi.DungeonIcon.sprite = icon;
					nodeUi.DungeonIcon.SetNativeSize();
				}
				// Reached nodes hide their label and stop taking raycasts, so only unreached rooms
				// can be clicked.
				ObjectUtil.SetActive(nodeUi.Text_DungeonNodeName.rectTransform.parent.gameObject, !item._reached);
				nodeUi.DungeonIcon.raycastTarget = !item._reached;
				nodeUi.SaveFile = item;
				// Every id listed in any _adjNodes must have an entry here, because the later
				// passes look neighbours up by id.
				nodeTable[item._id] = nodeUi;
			}
			// This must run before the line pass, which only draws from nodes that are active by
			// then.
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
						// Each pair is stored under both key orders, so a path between two nodes
						// is drawn only once.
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
							// The line starts 48 units out from this node and is 96 shorter than
							// the gap, leaving 48 clear at each end. For nodes 300 apart, the line
							// is 204 long.
							line.rectTransform.anchoredPosition3D += offset.normalized * 48f;
							Vector2 size = line.rectTransform.sizeDelta;
							size.x = offset.magnitude - 96f;
							if (!adjUi.gameObject.activeSelf)
							{
								// A path to a still-hidden node is cut to 40% length, so 204
								// becomes 81.6.
								size.x *= 0.4f;
							}
							line.rectTransform.sizeDelta = size;
						}
					}
				}
			}
			Save_DungeonNode stayNode = UnityExtensions.FindKeyVal<Save_DungeonNode>(state.saveData._nodes, new Func<Save_DungeonNode, bool>(state.MatchesStayNode));
			_playerTrans.anchoredPosition3D = new Vector3((float)stayNode._glbX, (float)stayNode._glbY);
			// This moves the player marker after its earlier siblings so it draws on top of them.
			_playerTrans.SetAsLastSibling();
			Vector2 viewPos = _playerTrans.anchoredPosition;
			// This centres the content on the player, then shifts it by 270 on each axis. On a
			// 1920x1080 screen with the player at (1000,600), viewPos is (310,330), and the
			// content is placed at (-310,-330).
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
                owner._playerTrans.position = Vector3.Lerp(startPos, endPos, t);
            }

            public void ArriveAtNode()
            {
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

		private static void LinkAdjacentNodes(Save_DungeonNode nodeA, Save_DungeonNode nodeB)
		{
			// Both nodes are updated, so adjacency stays symmetric.
			nodeA._adjNodes = UnityExtensions.Append<string>(nodeA._adjNodes, nodeB._id);
			nodeB._adjNodes = UnityExtensions.Append<string>(nodeB._adjNodes, nodeA._id);
		}

		public Vector3 getGuideNodePos()
		{
			StayNodeFilter filter = new StayNodeFilter();
			filter.stayId = GameState.CurrentDungeonData._stayNode;
			Save_DungeonNode stayNode = UnityExtensions.FindKeyVal<Save_DungeonNode>(GameState.CurrentDungeonData._nodes, new Func<Save_DungeonNode, bool>(filter.MatchesStayId));
			// This returns the world position, not the anchored one, of the stay node's first
			// neighbour. It requires the stay node to have at least one adjacent id.
			return (nodeTable[stayNode._adjNodes[0]] as Ui_Dungeon_Node).Rect.position;
		}

		private sealed class DungeonLayout
		{
			public int nodeH;
			public Save_DungeonNode[] grids;
			public int nodeW;
			public List<ValueTuple<Vector2I, Vector2I>> genPosList;

			/// <summary>
			/// This checks the four neighbours in the order up, right, down, left, within
			/// 0..nodeW-1 and 0..nodeH-1.
			/// </summary>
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
				// Only empty cells are queued, each paired with the cell it was reached from. The
				// same cell can be queued twice from different sources.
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
				// Only the target cell is compared, so this matches every queued entry for that
				// cell, whatever its source.
				return Vector2I.OpEquality(val.Item1, randPos.Item1);
			}
		}

		[Serializable]
		private sealed partial class DungeonCallbacks
		{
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

            public bool MatchesStayId(Save_DungeonNode node)
            {
                return node._id == stayId;
            }
        }
    }
}
