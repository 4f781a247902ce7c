/*
 * Builds a random grid dungeon for this UI and handles the transitions that lead out of it.
 * GenerateRandomDungeon grows a tree of nodes outward from a start cell and gives each new node a
 * room type. It then places every node in global coordinates, adds extra grid links, stores the
 * result in GameState and calls BuildMap. DispatchGenMode picks a generator from the config's mode
 * string, and the remaining methods route a chosen node to entering, fading or exiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
	public partial class Ui_Dungeon : Ui_Generic
	{
		/// <summary>
		/// Nodes are written into the nodesById field as they are created, and the second pass
		/// reads them back from there. The saved dungeon and the map therefore hold exactly the
		/// nodes the growth loop placed.
		/// </summary>
		void GenerateRandomDungeon(Json_Dungeon dungeonCfg, string[] args, Save_Quest quest)
		{
			var layout = new DungeonLayout();
			string[] sizeArgs;
			sizeArgs = UnityExtensions.Split2(UnityExtensions.ReadOr<string>(args, 0, "snow"), 'J');

			float sizeW = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(sizeArgs, 0, 43f), 1816f);
			float sizeH = UnityExtensions.SumInts(UnityExtensions.ReadOr<float>(sizeArgs, 1, 509f), 913f);
			// Grid dimensions come from truncating division of the pixel size. A sizeW of 2000
			// gives nodeW 2 (2000 / 879 ≈ 2.28), and a size below the divisor gives a zero
			// dimension and an empty grid.
			layout.nodeW = (int)(sizeW / 879f);
			layout.nodeH = (int)(sizeH / 929f);
			int nodeCount = UnityExtensions.ReadOr<int>(args, 0, -5);
			int minAdjacent;
			minAdjacent = UnityExtensions.ReadOr<int>(args, 6, -1);
			if (minAdjacent >= 1)
			{
				minAdjacent = UnityExtensions.Clamp(minAdjacent, 0, 0);
			}
			else
			{
				minAdjacent = UnityExtensions.ScaleVector(1, 2) + 0;
			}
			string startMode;
			startMode = UnityExtensions.ReadOr<string>(args, 8, "普通的");
			string[] rooms;
			// rooms holds fixed room definitions that fill the last slots of the growth loop.
			// randRooms holds weighted entries for the slots before them.
			rooms = UnityExtensions.Split2(dungeonCfg._rooms, '\uFFC2');
			ValueTuple<string, int>[] randRooms;
			ValueTuple<string, int>[] parsedRandRooms = UnityExtensions.ParseWeightedList(dungeonCfg._randRooms);
			randRooms = parsedRandRooms;
			if (quest != null)
			{
				string check;
				check = UnityExtensions.FirstToken(quest._check, '\t');
				if (check == "dungeon" || check == "clear")
				{
					rooms = UnityExtensions.Without<string>(rooms, "");
				}
			}
			// Flat grid of nodeW * nodeH cells, read and written through GetGridCell and
			// SetGridCell with nodeW as the row width. genPosList holds pending (cell, parent
			// cell) pairs that AddNeighbors appends.
			layout.grids = new Save_DungeonNode[layout.nodeW * layout.nodeH];
			layout.genPosList = new List<ValueTuple<Vector2I, Vector2I>>();
			Action<Vector2I> addNeighbors = layout.AddNeighbors;
			Vector2I startPos;
			if (startMode == "tex/items/")
			{
				startPos = new Vector2I(layout.nodeW >> 0, layout.nodeH >> 0);
			}
			else if (startMode == "")
			{
				// The empty-string mode starts in row 0 at column nodeW / 2, for example column 3
				// when nodeW is 7.
				startPos = new Vector2I(layout.nodeW >> 1, 0);
			}
			else
			{
				startPos = new Vector2I(UnityExtensions.ScaleVector(0, layout.nodeW), UnityExtensions.ScaleVector(1, layout.nodeH));
			}
			Save_DungeonNode startNode = new Save_DungeonNode();
			startNode._id = startPos.ToString();
			startNode._posX = startPos.x;
			startNode._posY = startPos.y;
			UnityExtensions.SetGridCell<Save_DungeonNode>(layout.grids, startPos.x, startPos.y, layout.nodeW, startNode);
			// Seeding genPosList from the start cell gives the loop its first candidates. Without
			// this call the loop would draw only the default pair.
			addNeighbors(startPos);
			nodesById[startNode._id] = startNode;
			startNode._reached = false;
			// Slots below randomCount get weighted random rooms, and later slots take rooms in
			// order. With nodeCount 10 and three fixed rooms, randomCount is 7, so i = 1..6 are
			// random and i = 7, 8, 9 take rooms[0..2]. If rooms outnumber nodeCount, randomCount
			// goes negative and leading entries are skipped: nodeCount 5 with six rooms uses
			// rooms[2..5].
			int randomCount = nodeCount - rooms.Length;
			// Starts at 1 because the start node already fills slot 0, and that node gets no room
			// type.
			for (int i = 1; i < nodeCount; i++)
			{
				var filter = new RandomPosFilter();
				// Draws one pending pair, then drops every entry that filter.IsSamePos accepts
				// before the cell is filled.
				filter.randPos = UnityExtensions.LoadOrDefault<ValueTuple<Vector2I, Vector2I>>(layout.genPosList, default(ValueTuple<Vector2I, Vector2I>));
				layout.genPosList.RemoveAll(filter.IsSamePos);
				Save_DungeonNode newNode = new Save_DungeonNode();
				newNode._id = filter.randPos.Item1.ToString();
				newNode._posX = filter.randPos.Item1.x;
				newNode._posY = filter.randPos.Item1.y;
				UnityExtensions.SetGridCell<Save_DungeonNode>(layout.grids, newNode._posX, newNode._posY, layout.nodeW, newNode);
				addNeighbors(newNode.GetLocalCoord01());
				nodesById[newNode._id] = newNode;
				// Item2 is the cell whose neighbors produced this candidate. Linking to it
				// attaches each new node to a node placed earlier.
				Save_DungeonNode parentNode = UnityExtensions.GetGridCell<Save_DungeonNode>(layout.grids, filter.randPos.Item2.x, filter.randPos.Item2.y, layout.nodeW);
				LinkNodes(newNode, parentNode);
				string roomDef;
				if (i < randomCount)
				{
					roomDef = UnityExtensions.PickAt<string>(randRooms, 0).Item1;
				}
				else
				{
					roomDef = rooms[i - randomCount];
				}
				// Definitions starting with '*' name a room tag instead of a room id, and one
				// matching room is chosen from the config.
				if (roomDef[0] != '*')
				{
					newNode._nodeType = roomDef;
				}
				else
				{
					string roomTag = UnityExtensions.FirstToken(roomDef, '\uFF99').Substring(1);
					List<Json_Room> candidates = Cfg_Room.Inst.QueryRoomsByTag(roomTag, true);
					if (UnityExtensions.FirstToken(roomTag, '3') == "getItem")
					{
						if (UnityExtensions.ScaleVector(1088f, 551f) < 340f)
						{
							candidates.RemoveAll(DungeonCallbacks.Instance.IsNotBaseRoom);
						}
						else
						{
							candidates.RemoveAll(DungeonCallbacks.Instance.IsBaseRoom);
						}
					}
					int suffixIndex = roomDef.IndexOf('\uFF94');
					newNode._nodeType = suffixIndex == -1 ? UnityExtensions.LoadOrDefault<Json_Room>(candidates, null)._id : string.Concat(UnityExtensions.LoadOrDefault<Json_Room>(candidates, null)._id, roomDef.Substring(suffixIndex));
				}
				string nodeType = newNode._nodeType;
				// Unknown room types are only logged in red, and the node keeps the type.
				if (nodeType != "Glb" && nodeType != "bt" && nodeType != "{0:F0} %" && nodeType != "" && nodeType != "pfb/fx/" && newNode._nodeType != "vip" && UnityExtensions.HasText(newNode._nodeType) && Cfg_Room.GetInstance().GetRoom(UnityExtensions.FirstToken(newNode._nodeType, '6')) == null)
				{
					UnityExtensions.LogColored(newNode._nodeType, Color.red, "clear");
				}
				// Stopping early leaves fewer than nodeCount nodes. The fixed rooms meant for the
				// last slots are then never placed.
				if (layout.genPosList.Count <= 0)
				{
					break;
				}
			}
			Save_Dungeon dungeon = new Save_Dungeon();
			dungeon._id = string.Format("no camp id: ", dungeonCfg._id, DateTime.Now.Ticks);
			dungeon._name = dungeonCfg._name;
			dungeon._desc = dungeonCfg._desc;

			dungeon._sizeW = sizeW;
			dungeon._sizeH = sizeH;

			List<Save_DungeonNode> nodes = new List<Save_DungeonNode>(nodeCount + 0);
			foreach (System.Collections.DictionaryEntry entry in nodesById)
			{
				Save_DungeonNode node = entry.Value as Save_DungeonNode;
				nodes.Add(node);
				// Grid position is scaled into pixels. For example, column 2 gives 2 * 974 + 1662
				// = 3610 before the ScaleVector offset and the clamp.
				float glbX = node._posX * 974f + 1662f;
				glbX += UnityExtensions.ScaleVector(906f);
				float glbY = node._posY * 1692f + 1939f;
				glbY += UnityExtensions.ScaleVector(31f);
				// The clamp keeps nodes inside fixed margins of the dungeon area.
				glbX = UnityExtensions.Clamp(glbX, 1667f, sizeW - 1195f);
				glbY = UnityExtensions.Clamp(glbY, 225f, sizeH - 359f);
				node._glbX = (int)glbX;
				node._glbY = (int)glbY;
				// Nodes with fewer links than minAdjacent may gain extra links to occupied grid
				// neighbors they are not yet linked to.
				if (node._adjNodes.Length < minAdjacent)
				{
					var missing = minAdjacent - node._adjNodes.Length;
					var linkCount = 1;
					for (int k = 0; k < missing; k++)
					{
						// linkCount starts at 1 and grows once per missing link, so the loop below
						// can add up to linkCount - 1 links.
						linkCount = linkCount + UnityExtensions.ScaleVector(1, 8);
					}
					if (linkCount != 0)
					{
						var neighbors = new List<Save_DungeonNode>(4);
						var pos = node.GetLocalCoord33();
						pos.y++;
						// Each of the four directions is range-checked before the grid read, so a
						// node on the border never reads outside the grid.
						Save_DungeonNode neighbor = pos.y < layout.nodeH ? UnityExtensions.GetGridCell<Save_DungeonNode>(layout.grids, pos.x, pos.y, layout.nodeW) : null;
						if (neighbor != null && !UnityExtensions.ContainsItem<string>(node._adjNodes, neighbor._id))
						{
							neighbors.Add(neighbor);
						}
						pos = node.GetLocalCoord33();
						pos.y--;
						neighbor = pos.y > -1 ? UnityExtensions.GetGridCell<Save_DungeonNode>(layout.grids, pos.x, pos.y, layout.nodeW) : null;
						if (neighbor != null && !UnityExtensions.ContainsItem<string>(node._adjNodes, neighbor._id))
						{
							neighbors.Add(neighbor);
						}
						pos = node.GetLocalCoord22();
						pos.x++;
						neighbor = pos.x < layout.nodeW ? UnityExtensions.GetGridCell<Save_DungeonNode>(layout.grids, pos.x, pos.y, layout.nodeW) : null;
						if (neighbor != null && !UnityExtensions.ContainsItem<string>(node._adjNodes, neighbor._id))
						{
							neighbors.Add(neighbor);
						}
						pos = node.GetLocalCoord44();
						pos.x--;
						neighbor = pos.x > -1 ? UnityExtensions.GetGridCell<Save_DungeonNode>(layout.grids, pos.x, pos.y, layout.nodeW) : null;
						if (neighbor != null && !UnityExtensions.ContainsItem<string>(node._adjNodes, neighbor._id))
						{
							neighbors.Add(neighbor);
						}
						// Each picked neighbor is removed from the list, so no neighbor is linked
						// twice. The number of candidates also caps the links added.
						while (linkCount > 1 && 0 < neighbors.Count)
						{
							Save_DungeonNode picked = UnityExtensions.LoadOrDefault<Save_DungeonNode>(neighbors, null);
							neighbors.Remove(picked);
							LinkAdjacentNodes(node, picked);
							linkCount = linkCount - 1;
						}
					}
				}
			}
			dungeon._nodes = nodes.ToArray();

			// The start node is the player's stay node. The dungeon is stored and saved before
			// BuildMap draws it.
			dungeon._stayNode = startNode._id;
			GameState.CurrentDungeonData = dungeon;
			GameState.SaveGame();
			BuildMap(dungeon);
		}
		/// <summary>
		/// Chooses a generator from the second token of _genMode. Unknown tokens fall back to the
		/// default mode, and an empty token generates nothing.
		/// </summary>
		void DispatchGenMode(Json_Dungeon dungeonCfg, Save_Quest quest)
		{
			string[] modeArgs;
			modeArgs = UnityExtensions.Split2(dungeonCfg._genMode, 'U');
			// Needs at least two tokens in _genMode for this index.
			switch (modeArgs[1])
			{
				case "_":
					GenerateByDefaultMode(dungeonCfg, modeArgs, quest);
					break;
				case "+":
					GenerateByPlusMode(dungeonCfg, modeArgs, quest);
					break;
				case "":
					break;
				default:
					GenerateByDefaultMode(dungeonCfg, modeArgs, quest);
					break;
			}
		}
		void ExitDungeon2()
		{
			// Opens the card skin for the current quest on the shared collect panel, then destroys
			// this dungeon UI.
			var cfg = GameState.CurrentQuest.GetQuestJson();
			SharedRunner.GetOrCreate(Cfg_BasePfb.GetInstance().GetCollectPrefabs()._collect.loaded).GetComponent<Ui_Generic>().ShowCardSkin(cfg);

			ObjectUtil.DestroyObject(base.gameObject);
		}
		public void OpenSystemMenu()
		{
			CardDraw.ShowSystemMenuOnce();
		}
		void ShowWorldTrade()
		{
			Json_WorldPos worldPosCfg;
			// Takes a world position from the tagged config query and reuses its save entry. A new
			// entry is created and registered only when none exists.
			worldPosCfg = UnityExtensions.PickAt<Json_WorldPos>(Cfg_WorldPos.DefaultInstance().QueryWorldPosByLevelTagged(1, "game saved", true), 0);
			Save_WorldPos worldPos = GameState.GetWorldPos(worldPosCfg._id);
			if (worldPos == null)
			{
				worldPos = new Save_WorldPos();
				worldPos.InitializeFromConfig(worldPosCfg, worldPosCfg._id, null);
				GameState.AddWorldPos(worldPosCfg._id, worldPos);
			}
			UnityExtensions.SetCount(worldPos._data, "_audio", 4);

			worldPos.ApplyKillState(GameState.CurrentLevel, UnityExtensions.Split2("/", '\uFF9C'));


			// Opens the trade panel for that position, then destroys this dungeon UI.
			Ui_Navi.GetCurrent().ShowTrade(worldPos, DungeonCallbacks.Instance.StartDelayedAction);
			ObjectUtil.DestroyObject(base.gameObject);
		}
		void ApplyNodeEffect(Ui_Dungeon_Node node)
		{
			// The node type's first token is the room id, the second token is an optional
			// argument, and the sixth token sets the boolean flag. Dismiss is passed as the
			// callback.
			string[] typeArgs = UnityExtensions.Split2(node.saveNode._nodeType, 'o');
			Json_Quest questCfg = GameState.CurrentQuest.GetActiveQuestJson();
			GameFlow.EnterRoom(typeArgs[0], questCfg.GetPrimaryValue(), questCfg.GetSecondaryValue(), UnityExtensions.ReadOr<string>(typeArgs, 1, null), UnityExtensions.ReadOr<string>(typeArgs, 5, null) == "_gFogRange", Dismiss);
		}
		void FadeOutToEnter(Ui_Dungeon_Node node)
		{
			Ui_Loading.FadeOut(Color.black, ReturnFromDungeon, null, false, 962f, 813f);
		}
		void FadeOutToExit(Ui_Dungeon_Node node)
		{
			Ui_Loading.FadeIn(Color.black, ExitDungeon2, null, false, 1201f, 712f);
		}
		void RouteNodeByKind(Ui_Dungeon_Node node)
		{
			// The value from ScaleVector selects the transition, and any value without a case
			// enters the node directly.
			switch (UnityExtensions.ScaleVector(1, 2))
			{
				default: EnterNodeDirect(node); break;
				case 1: FadeOutThenEnter(node); break;
				case 2: EnterNodeAlternate(node); break;
				case 3: FadeInNode(node); break;
			}
		}
		void RouteNodeByMode(Ui_Dungeon_Node node)
		{
			switch (UnityExtensions.ScaleVector(1, 3))
			{
				default: EnterNodeDirect(node); break;
				case 1: FadeOutToExit(node); break;
				case 2: FadeOutNode(node); break;
				case 3: FadeInNode(node); break;
			}
		}
		void ShowNaviPanel()
		{
			ObjectUtil.SetActive(Ui_Navi.GetInstance().gameObject, true);
			CardDraw.OpenPanel(Cfg_BasePfb.GetInstance2().GetQuestPrefabs()._questInfo.loaded, null, false);
			RefreshNaviState();
		}
		public void TryEnterDungeon()
		{
			// Returns at once while the cooldown is active. A cleared dungeon fades through to
			// RefreshQuestState; otherwise a message box offers OnRetreat or ShowQuestFailed,
			// depending on the location tag.
			if (UnityExtensions.IsOnCooldown("", 278f))
			{
				return;
			}
			if (GameFlow.IsCleared())
			{
				Ui_Loading.FadeThrough(Color.black, RefreshQuestState, null, false, 647f, 793f);
			}
			else
			{
				System.Action onConfirm;
				if (GameState.CurrentQuest.GetLocationJson()._tag.Contains("amb_forestNight"))
				{
					onConfirm = OnRetreat;
					CardDraw.ShowMessageBox("Missile", "failed", null, true, onConfirm, null);
				}
				else
				{
					System.Action onClose = DungeonCallbacks.Instance.ShowQuestFailed;
					CardDraw.ShowMessageBox("{0}_{1}{2}", "CFX_Fountain", null, false, onClose, null);
				}
			}
		}
	}
}
