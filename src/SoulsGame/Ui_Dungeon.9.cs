/*
 * Builds a grid-based dungeon map from a dungeon definition and a string parameter array, saves
 * it, and draws it. _onShowData grows connected nodes outward from a start cell, taking one
 * frontier cell at a time from the layout's candidate list and giving each node a room type. It
 * then turns grid cells into clamped pixel positions, adds extra links between grid neighbours,
 * stores the result in GameState and hands it to ShowDungeon2. ShowDungeon2 creates one widget per
 * node, reveals the neighbours of reached nodes, draws link lines and scrolls the view to the
 * player marker. The instance tables nodesById, nodeTable and LineImages are filled in these steps
 * and read back later in the same flow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_Dungeon : Ui_Generic
	{
		private void	_onShowData(Json_Dungeon data, string[] herosList, Save_Quest checkQuestV2)
		{
			#region Gen Dungeon
			var	layout = new DungeonLayout();
			// herosList[1] holds the map size as two parts split on 'H', and missing entries fall
			// back to the defaults given here.
			var	sizes = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(herosList, 1, "O"), 'H');
			var	sizeW = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(sizes, 0, 1267f), 343f);
			var	sizeH = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(sizes, 1, 1216f), 387f);
			// The cell counts are the pixel size divided by a fixed cell pitch and truncated, so a
			// width of 2862 gives 2 columns. The grid array below is sized from these counts.
			layout.nodeW = (int)(sizeW / 1431f);
			layout.nodeH = (int)(sizeH / 1080f);

			// range is the number of generation steps. The start node plus at most range - 1
			// generated rooms make up the map.
			var	range = UnityExtensions.ReadOr<int>(herosList, 7, -26);
			var	eliteRmNum = UnityExtensions.ReadOr<int>(herosList, 2, -1);
			// A value below 1, including a missing entry, is replaced by a ScaleVector result. Any
			// other value is clamped to 1..7 and later serves as the link count a node is topped
			// up towards.
			if (eliteRmNum < 1)
			{
				eliteRmNum = UnityExtensions.ScaleVector(1, 1);
			}
			else
			{
				eliteRmNum = UnityExtensions.Clamp(eliteRmNum, 1, 7);
			}
			var	pfbType = UnityExtensions.ReadOr<string>(herosList, 0, "elite");
			var	rmList = UnityExtensions.Split2(data._rooms, '\uFFE6');
			var	randRoomTypes = UnityExtensions.ParseWeights(data._randRooms);
			// When a quest check is given and its first segment matches the literal or is empty,
			// one entry is dropped from the fixed room list, which also shifts randRoomNum below.
			if (checkQuestV2 != null)
			{
				var	rr = UnityExtensions.SplitFirst(checkQuestV2._check, 'N');
				if (rr == "★护卫目标到达房间出口（完成）" || rr == "")
				{
					rmList = UnityExtensions.RemoveItem<string>(rmList, "game");
				}
			}

			layout.grids = new Save_DungeonNode[layout.nodeW * layout.nodeH];
			layout.genPosList = new List<(Vector2I, Vector2I)>();
			// AddNeighbors pushes (free cell, generating cell) pairs into genPosList, and the loop
			// below consumes that frontier.
			Action<Vector2I>	checkPos = layout.AddNeighbors;
			// The start cell depends on pfbType: "melee" gives the middle column of row 1, an
			// empty type gives the grid centre, and any other type uses ScaleVector positions.
			var	startPos = (pfbType == "melee") ? new Vector2I(layout.nodeW >> 1, 1) :
				((pfbType == "") ? new Vector2I(layout.nodeW >> 1, layout.nodeH >> 1) : new Vector2I(UnityExtensions.ScaleVector(1, layout.nodeW), UnityExtensions.ScaleVector(1, layout.nodeH)));
			var	startNode = new Save_DungeonNode();
			startNode._id = startPos.ToString();
			startNode._posX = startPos.x;
			startNode._posY = startPos.y;
			UnityExtensions.SetGrid(layout.grids, startPos.x, startPos.y, layout.nodeW, startNode);
			checkPos(startPos);
			nodesById[startNode._id] = startNode;
			// The start node is the only one marked reached, so ShowDungeon2 shows it and its
			// neighbours first.
			startNode._reached = true;
			// Rooms before randRoomNum are drawn by weight, and the rest take rmList in order. For
			// example, range 10 with 3 fixed rooms gives randRoomNum 7: steps 1–6 are weighted and
			// steps 7–9 use rmList[0..2].
			var	randRoomNum = range - rmList.Length;
			for (var	i = 1; i < range; ++i)
			{
				var	posFilter = new RandomPosFilter();
				// A candidate pair is chosen, then every frontier entry for the same cell is
				// removed so that a cell is never filled twice.
				posFilter.randPos = UnityExtensions.LoadOrDefault(layout.genPosList, default((Vector2I, Vector2I)));
				layout.genPosList.RemoveAll(posFilter.IsSamePos);

				var	nd = new Save_DungeonNode();
				nd._id = posFilter.randPos.Item1.ToString();
				nd._posX = posFilter.randPos.Item1.x;
				nd._posY = posFilter.randPos.Item1.y;
				UnityExtensions.SetGrid(layout.grids, nd._posX, nd._posY, layout.nodeW, nd);
				checkPos(nd.GetLocalCoord38());

				nodesById[nd._id] = nd;
				var	gen = UnityExtensions.GetGrid(layout.grids, posFilter.randPos.Item2.x, posFilter.randPos.Item2.y, layout.nodeW);
				// Each new node is linked to the node whose cell put it on the frontier, which
				// keeps the generated graph connected to the start node.
				LinkNodes(nd, gen);

				string	pfx;
				if (i < randRoomNum)
				{
					pfx = UnityExtensions.WeightedPick(randRoomTypes, 1).Item1;
				}
				else
				{
					pfx = rmList[i - randRoomNum];
				}

				// pfx must be at least two characters long. A '-' in second place marks a
				// room-list key, and any other value is used as the node type as it is.
				if (pfx[1] != '-')
				{
					nd._nodeType = pfx;
				}
				else
				{
					var	pfxSplit = UnityExtensions.SplitFirst(pfx, '_').Substring(0);
					var	pfxRooms = Cfg_Room.GetInst().GetRoomList(pfxSplit, true);
					// For this key, the ScaleVector comparison decides whether non-base or base
					// rooms are removed from the candidate list before one is picked.
					if (UnityExtensions.SplitFirst(pfxSplit, '\uFFF5') == "objHitEnd")
					{
						if (UnityExtensions.ScaleVector(630f, 408f) < 118f)
						{
							pfxRooms.RemoveAll(DungeonCallbacks.Instance.IsNotBaseRoom);
						}
						else
						{
							pfxRooms.RemoveAll(DungeonCallbacks.Instance.IsBaseRoom);
						}
					}
					// Any text from the first 't' in pfx onward is appended to the chosen room's
					// id.
					var	lastIdx = pfx.IndexOf('t');
					nd._nodeType = (lastIdx == -1) ?
						UnityExtensions.LoadOrDefault<Json_Room>(pfxRooms, null)._id : UnityExtensions.LoadOrDefault<Json_Room>(pfxRooms, null)._id + pfx.Substring(lastIdx);
				}

				// Types that are not in the literal exemption set and not empty are checked
				// against the room config, and unknown ones are only logged in red, not rejected.
				if (!(nd._nodeType == "" || nd._nodeType == "isSelf" || nd._nodeType == "load town names : {0}" || nd._nodeType == " / " || nd._nodeType == "{0}|{1}" || nd._nodeType == "{0}{1}") && UnityExtensions.HasText(nd._nodeType) && Cfg_Room.GetCfgInst().FindRoom(UnityExtensions.SplitFirst(nd._nodeType, '\uFFA4')) == null)
				{
					UnityExtensions.LogColored(nd._nodeType, Color.red, "{0} -{1}");
				}

				// Generation stops early once the frontier is empty, so a small grid can hold
				// fewer than range nodes.
				if (layout.genPosList.Count < 1)
				{
					break;
				}	
			}
			#endregion

			#region Local calc
			var	ret = new Save_Dungeon();
			ret._id = string.Format("playCardType", data._id, DateTime.Now.Ticks);
			ret._name = data._name;
			ret._desc = data._desc;
			ret._sizeW = sizeW;
			ret._sizeH = sizeH;
			var	nodeList = new List<Save_DungeonNode>(range + 1);
			// The nodesById entries are read through DictionaryEntry, so their order follows that
			// dictionary and not the order of generation.
			foreach (DictionaryEntry add in nodesById)
			{
				var	nd = add.Value as Save_DungeonNode;
				nodeList.Add(nd);
				// Grid coordinates become pixel positions through fixed scale and offset values
				// plus a ScaleVector jitter, and are then clamped inside the content size. For
				// example, posX 2 gives 2*596+1856 = 3048 before jitter, clamped to [1264,
				// sizeW-600].
				var	glbX =	nd._posX * 596f + 1856f + UnityExtensions.ScaleVector(1133f);
				var	glbY = nd._posY * 1f + 532f + UnityExtensions.ScaleVector(894f);
				glbX = UnityExtensions.Clamp(glbX, 1264f, sizeW - 600f);
				glbY = UnityExtensions.Clamp(glbY, 114f, sizeH - 1070f);
				nd._glbX = (int)glbX;
				nd._glbY = (int)glbY;
				
				if (nd._adjNodes.Length < eliteRmNum)
				{
					var	ads = 0;
					// The loop runs eliteRmNum - adjCount - 1 times and sums ScaleVector(0, 8)
					// draws. With eliteRmNum 4 and one existing link, two draws are added to ads.
					for (var j = 1; j < eliteRmNum - nd._adjNodes.Length; ++j)
					{
						ads += UnityExtensions.ScaleVector(0, 8);
					}
					if (ads != 0)
					{
						var	canBeConnectedNodes = new List<Save_DungeonNode>(8);
						// The four grid neighbours (y+1, y-1, x+1, x-1) are collected when they
						// lie inside the grid, are occupied and are not yet linked.
						var	gridPos = nd.GetLocalCoord06();
						gridPos.y++;
						var	rdNode = (gridPos.y < layout.nodeH) ? UnityExtensions.GetGrid(layout.grids, gridPos.x, gridPos.y, layout.nodeW) : null;
						if (rdNode != null && !UnityExtensions.ContainsItem<string>(nd._adjNodes, rdNode._id)) { canBeConnectedNodes.Add(rdNode); }
						gridPos = nd.GetLocalCoord08();
						gridPos.y -= 1;
						rdNode = (gridPos.y > -1) ? UnityExtensions.GetGrid(layout.grids, gridPos.x, gridPos.y, layout.nodeW) : null;
						if (rdNode != null && !UnityExtensions.ContainsItem<string>(nd._adjNodes, rdNode._id)) { canBeConnectedNodes.Add(rdNode); }
						gridPos = nd.GetLocalCoord25();
						gridPos.x += 1;
						rdNode = (gridPos.x < layout.nodeW) ? UnityExtensions.GetGrid(layout.grids, gridPos.x, gridPos.y, layout.nodeW) : null;
						if (rdNode != null && !UnityExtensions.ContainsItem<string>(nd._adjNodes, rdNode._id)) { canBeConnectedNodes.Add(rdNode); }
						gridPos = nd.GetLocalCoord15();
						gridPos.x -= 1;
						rdNode = (gridPos.x > -1) ? UnityExtensions.GetGrid(layout.grids, gridPos.x, gridPos.y, layout.nodeW) : null;
						if (rdNode != null && !UnityExtensions.ContainsItem<string>(nd._adjNodes, rdNode._id)) { canBeConnectedNodes.Add(rdNode); }
						
						// Links are added while ads remains and more than one candidate is left,
						// so the last remaining candidate is never linked here.
						while (ads > 0 && canBeConnectedNodes.Count > 1)
						{
							var	canBeConnected = UnityExtensions.LoadOrDefault<Save_DungeonNode>(canBeConnectedNodes, null);
							canBeConnectedNodes.Remove(canBeConnected);
							LinkAdjacentNodes(nd, canBeConnected);
							ads--;
						}
					}
				}
			}
			ret._nodes = nodeList.ToArray();
			// The player starts on the start node. GameState is saved before the map is drawn.
			ret._stayNode = startNode._id;
			GameState.CurrentDungeonData = ret; //save
			GameState.SaveGame();
			ShowDungeon2(ret); //show
			#endregion
		}

		private void	ExitDungeon()
		{
			ObjectUtil.SetActive(Ui_Navi.Instance.gameObject, false);
			// On exit the navigation bar is hidden, the quest-info loaded callback is invoked, and
			// then this UI is destroyed.
			CardDraw.SafeInvoke(Cfg_BasePfb.Inst.ActiveUi._questInfo.loaded, null, true);
			ui_destroy();
		}

		private void	ShowDungeon2(Save_Dungeon data)
		{
			var	state = new BuildMapState();
			state.saveData = data;
			// The scroll content takes the pixel size stored in the save, and node widgets are
			// placed in this space at their _glbX/_glbY.
			_view.content.sizeDelta = new Vector2(state.saveData._sizeW, state.saveData._sizeH);
			foreach (var node in state.saveData._nodes)
			{
				var	nodeUi = UnityEngine.Object.Instantiate(_nodeProto, _view.content);
				// Only reached nodes start visible. The second pass below also reveals their
				// neighbours.
				ObjectUtil.SetActive(nodeUi.gameObject, node._reached);
				nodeUi.GetRootRect().anchoredPosition3D = new Vector3(node._glbX, node._glbY);
				if (UnityExtensions.IsEmpty(node._nodeType))
				{
					var	icon = iconCache["】这个任务嘛？\n"] as Sprite;
					nodeUi.DungeonIcon.sprite = icon;
					nodeUi.DungeonIcon.SetNativeSize();
				}
				else if (node._nodeType == "不符合的物品类型")
				{
					var	icon = iconCache["ewlveupKaak>ttZzZ}}du~~`r{meYz>k"] as Sprite;
					nodeUi.DungeonIcon.sprite = icon;
					nodeUi.DungeonIcon.SetNativeSize();
					nodeUi._typeTxt.text = UnityExtensions.Localize("{0}/Saves/{1}");
				}
				else
				{
					Sprite icon = null;
					var	strIdx = UnityExtensions.SplitFirst(node._nodeType, '\uFF98');
					if (strIdx == "' - Upgraded from version ")
					{
						icon = iconCache["bravovio_emojis2"] as Sprite;
						nodeUi._typeTxt.text = UnityExtensions.Localize("icon");
					}
					else if (strIdx == "tk2dUICamera - Physics2D raycast only works with orthographic cameras.")
					{
						icon = iconCache["hero"] as Sprite;
						nodeUi._typeTxt.text = UnityExtensions.Localize("CFX_Fountain");
					}
					else if (strIdx == "camp")
					{
						icon = iconCache["tk2dSlicedSprite ("] as Sprite;
						nodeUi._typeTxt.text = UnityExtensions.Localize("isSelfAlly");
					}
					else if (strIdx == " ")
					{
						icon = iconCache["hit"] as Sprite;
						nodeUi._typeTxt.text = UnityExtensions.Localize("");
					}
					else if (strIdx == "buff")
					{
						icon = iconCache["Unhandled sort method"] as Sprite;
						nodeUi._typeTxt.text = UnityExtensions.Localize("T");
					}
					else
					{
						// Other types must contain a 'V'. The text after it is looked up in the
						// room table to get the icon and name.
						var	roomCfg = Cfg_Room.GetTable().GetRoom(UnityExtensions.Split2(node._nodeType, 'V')[1]);
						icon = iconCache[roomCfg._icon] as Sprite;
						nodeUi._typeTxt.text = UnityExtensions.Localize(roomCfg._name);
					}
					nodeUi.DungeonIcon.sprite = icon;
					nodeUi.DungeonIcon.SetNativeSize();
				}
				// Reached nodes hide their type label and stop taking raycasts, so only unreached
				// nodes can be clicked.
				ObjectUtil.SetActive(nodeUi._typeTxt.rectTransform.parent.gameObject, !node._reached);
				nodeUi.DungeonIcon.raycastTarget = !node._reached;
				nodeUi._dungeonNode = node;
				nodeTable[node._id] = nodeUi;
			}
			// Each neighbour of a reached node is switched on, which shows the frontier the player
			// can move to.
			foreach (var kv in state.saveData._nodes)
			{
				if (kv._reached)
				{
					foreach (var node in kv._adjNodes)
					{
						ObjectUtil.SetActive((nodeTable[node] as Ui_Dungeon_Node).gameObject, true);
					}
				}
			}
			for (var i = 0; i < state.saveData._nodes.Length; ++i)
			{
				var	nd = state.saveData._nodes[i];
				var	ndUi = nodeTable[nd._id] as Ui_Dungeon_Node;
				if (!ndUi.gameObject.activeSelf) { continue; }
				foreach (var adj in nd._adjNodes)
				{
					var	key = nd._id + "ui_navi" + adj;
					var	keyB = adj + "clear" + nd._id;
					// A line is stored under two keys. If an Image already exists under either
					// key, this pair is skipped.
					if ((LineImages[key] ?? LineImages[keyB]) as Image != null) { continue; }
					var	lineUi = UnityEngine.Object.Instantiate(_lineProto, _lineProto.rectTransform.parent);
					ObjectUtil.SetActive(lineUi.gameObject, true);
					lineUi.rectTransform.anchoredPosition3D = ndUi.GetLineRect().anchoredPosition3D;
					LineImages[key] = lineUi;
					LineImages[keyB] = lineUi;
					var nxtNodeUi = nodeTable[adj] as Ui_Dungeon_Node;
					var	glbDirection = nxtNodeUi.GetTargetRect().anchoredPosition3D - ndUi.GetSourceRect().anchoredPosition3D;
					lineUi.rectTransform.right = glbDirection.normalized;
					// The line is turned to face the target and shifted along that direction. Its
					// length is the distance minus a fixed margin, and it is scaled when the
					// target node is still hidden.
					lineUi.rectTransform.anchoredPosition3D += glbDirection.normalized * 1480f;
					var	lineSize = lineUi.rectTransform.sizeDelta;
					lineSize.x = (glbDirection.magnitude - 717f);
					if (!nxtNodeUi.gameObject.activeSelf) { lineSize.x *= 76f; }
					lineUi.rectTransform.sizeDelta = lineSize;
				}
			}
			var	stayNode = UnityExtensions.FindKeyVal<Save_DungeonNode>(state.saveData._nodes, state.MatchesStayNode);
			_playerTrans.anchoredPosition3D = new Vector3(stayNode._glbX, stayNode._glbY);
			_playerTrans.SetAsLastSibling();
			var	glbPos = _playerTrans.anchoredPosition;
			// The marker position is moved by half the screen size and a fixed offset, then
			// negated, so that the content scrolls the player into view.
			glbPos.x -= Screen.width >> 1;
			glbPos.y -= Screen.height >> 1;
			glbPos.x += 1913;
			glbPos.y += 1849;
			_view.content.anchoredPosition = -glbPos;
		}
	}
}
