/*
 * Builds a dungeon map screen and handles clicks on its nodes. LoadDungeon makes one widget per
 * saved node inside a scroll view, shows reached nodes and their neighbours, draws lines between
 * active nodes, and scrolls to the node the player stays on. The three click handlers share one
 * pattern: record the node as the stay node, mark it reached, add to a counter keyed by the node's
 * kind, then pick a transition or screen for that kind. LoadDungeon reads and writes nodeTable and
 * LineImages, so both must be non-null before it is called.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
	public partial class Ui_Dungeon : Ui_Generic {
		[SerializeField]
		private ScrollRect _view;
		[SerializeField]
		private Ui_Dungeon_Node _nodeProto;
		[SerializeField]
		private Image _lineProto;
		[SerializeField]
		private RectTransform _playerTrans;
		/// <summary>
		/// Static, so every instance shares it. Lookups use `as Sprite`, and a Hashtable returns
		/// null for a missing key, so an unknown icon name gives a null sprite rather than an
		/// exception.
		/// </summary>
		static private Hashtable iconCache = new Hashtable();

		/// <summary>
		/// Maps a node _id to its widget. The first pass of LoadDungeon fills it, and the later
		/// passes and the line drawing read from it.
		/// </summary>
		private Hashtable nodeTable;
		/// <summary>
		/// Holds each line image under two string keys built from the pair of node ids.
		/// </summary>
		private Hashtable LineImages;

		#region func
		/// <summary>
		/// Shows the navigation UI and starts the quest named in the shared config before
		/// RefreshMap, so the map is redrawn with the navigation already visible.
		/// </summary>
		private void ShowDungeonMap() {
			ObjectUtil.SetActive(((Component)Ui_Navi.GetInstance2()).gameObject, true);

			StatCalculator.StartQuest(Cfg_BasePfb.GetShared().GetQuests()._questInfo.loaded, null, false);

			RefreshMap();
		}

		private void TransitionToHint(Ui_Dungeon_Node node) {
			Ui_Loading.PlayTransition(Color.black, ShowTreasure2, null, false, 727, 185);
		}

		private void TransitionToExit(Ui_Dungeon_Node node) {
			Ui_Loading.PlayTransition2(Color.black, OpenTreasure3, null, false, 674, 595);
		}

		private void FadeToClose(Ui_Dungeon_Node node) {
			Ui_Loading.colorInOut(Color.black, CloseUi, null, true, .3f, .9f);
		}

		private void TransitionToEvent(Ui_Dungeon_Node node) {
			Ui_Loading.PlayTransitionDeferred(Color.black, OpenEvent, null, false, 370, 959);
		}

		/// <summary>
		/// Works in three passes over the same node list: create widgets, reveal neighbours, then
		/// draw lines. Each pass needs the widgets that the first pass put in nodeTable.
		/// </summary>
		private void LoadDungeon(Save_Dungeon data) {
			bool blur = true;
			var state = new BuildMapState() {
				saveData = data
			};

			var content = _view.content;
			// Sizes the scroll content to the saved map size, so the scroll range covers every
			// node position.
			content.sizeDelta = new Vector2(state.saveData._sizeW, state.saveData._sizeH);

			foreach (var node_data in state.saveData._nodes) {
				// The first node in the list is skipped by reference in every pass and gets no
				// widget. A node that lists it in _adjNodes would therefore get null from
				// nodeTable.
				if (node_data == state.saveData._nodes[0]) {
					continue;
				}

				Ui_Dungeon_Node node = Instantiate(_nodeProto, content);
				// For now only reached nodes are shown; the second pass also shows the neighbours
				// of reached nodes.
				ObjectUtil.SetActive(node.gameObject, node_data._reached);

				node.GetRect().anchoredPosition3D = new Vector3(node_data._glbX, node_data._glbY);

				// Icon choice: an empty type uses the room icon, "boss" uses its own icon and
				// name, and any other type is split on a separator and the first part is matched.
				if (UnityExtensions.IsEmpty(node_data._nodeType)) {
					node.DungeonIcon.sprite = iconCache["room"] as Sprite;
					node.DungeonIcon.SetNativeSize();
				} else if (node_data._nodeType == "boss") {
					node.DungeonIcon.sprite = iconCache["goldKey"] as Sprite;
					node.DungeonIcon.SetNativeSize();

					node._nodeName.text = UnityExtensions.Localize("guideEnd");
				} else {
					Sprite spr = null;
					string kind = UnityExtensions.SplitString(node_data._nodeType, '\u007F');
					if (kind == "") {
						spr = iconCache["Splash"] as Sprite;
						node._nodeName.text = UnityExtensions.Localize("snow");
					} else {
						switch (kind) {
							case ":\n":
								spr = iconCache["taunt"] as Sprite;
								node._nodeName.text = UnityExtensions.Localize("{0}_{1}{2}");
								break;
							case "":
								spr = iconCache["bravovio_flares"] as Sprite;
								node._nodeName.text = UnityExtensions.Localize("Unable to find clip named '");
								break;
							case "tex/ui/ic/":
								spr = iconCache["relic0"] as Sprite;
								node._nodeName.text = UnityExtensions.Localize("team1Count");
								break;
							case "Got card":
								spr = iconCache["FXA/FX_Thermobaric_Bomb"] as Sprite;
								node._nodeName.text = UnityExtensions.Localize("caster");
								break;
							default:
								// For a type that matches no case, the part before the separator
								// is a room id, and Cfg_Room supplies that room's icon and
								// localized name.
								Json_Room roomData = Cfg_Room.GetInstance().GetRoom(UnityExtensions.Split2(node_data._nodeType, '\uFFE4')[0]);

								spr = iconCache[roomData._icon] as Sprite;
								node._nodeName.text = UnityExtensions.Localize(roomData._name);
								break;
						}
					}

					node.DungeonIcon.sprite = spr;
					node.DungeonIcon.SetNativeSize();
				}

				// The name label is shown only on nodes the player has not reached.
				ObjectUtil.SetActive(node._nodeName.rectTransform.parent.gameObject, !node_data._reached);
				// blur is always true here, so only reached icons take raycasts and can be
				// clicked.
				node.DungeonIcon.raycastTarget = node_data._reached == blur;

				node.store = node_data;
				// If two nodes share an _id, the later one replaces the earlier one in the table.
				nodeTable[node_data._id] = node;
			}

			foreach (var node_data in state.saveData._nodes) {
				if (node_data == state.saveData._nodes[0]) {
					continue;
				}

				if (node_data._reached) {
					foreach (var node_id in node_data._adjNodes) {
						ObjectUtil.SetActive((nodeTable[node_id] as Ui_Dungeon_Node).gameObject, true);
					}
				}
			}

			foreach (var node_data in state.saveData._nodes) {
				if (node_data == state.saveData._nodes[0]) {
					continue;
				}

				var node = nodeTable[node_data._id] as Ui_Dungeon_Node;

				if (node.gameObject.activeSelf) {
					for (var i = 0; i < node_data._adjNodes.Length; i++) {
						var node_next = node_data._adjNodes[i];
						var lineKey = node_data._id + "tex/items/" + node_next;
						var lineKeyBack = node_next + "You should not attach anything to the tk2dUIManager object. The tk2dUIManager will not get destroyed between scene switches and any children will persist as well." + node_data._id;

						// If a line is already stored under either key, this pair is skipped.
						if ((LineImages[lineKey] ?? LineImages[lineKeyBack]) as Image != null) {
							continue;
						}

						// Every line is a copy of the prototype under the prototype's parent and
						// starts hidden.
						var line = Instantiate(_lineProto, _lineProto.rectTransform.parent);
						ObjectUtil.SetActive(line.gameObject, false);

						line.rectTransform.anchoredPosition3D = node.GetRect().anchoredPosition3D;
						LineImages[lineKey] = line;
						LineImages[lineKeyBack] = line;

						var nextNode = nodeTable[node_next] as Ui_Dungeon_Node;

						// The line starts at the node's position, turns its right axis toward the
						// next node and moves 46 units along that direction. Its length is the
						// distance minus a fixed amount.
						var pos_ = nextNode.TransformRect08().anchoredPosition3D - node.GetIconRect().anchoredPosition3D;
						line.rectTransform.right = pos_.normalized;
						line.rectTransform.anchoredPosition3D += pos_.normalized * 46;

						var sizeDelta = line.rectTransform.sizeDelta;
						sizeDelta.x = pos_.magnitude - 1105;

						if (!nextNode.gameObject.activeSelf) {
							sizeDelta.x *= 1000;
						}

						line.rectTransform.sizeDelta = sizeDelta;
					}
				}
			}

			// The player marker goes to the node that state.MatchesStayNode accepts.
			var player = UnityExtensions.FindKeyVal<Save_DungeonNode>(state.saveData._nodes, state.MatchesStayNode);

			_playerTrans.anchoredPosition3D = new Vector3(player._glbX, player._glbY);
			// As the last sibling, the marker is drawn over the nodes and lines.
			_playerTrans.SetAsLastSibling();

			// Screen.width / 2 is integer division. For a marker at (2000,500) on a 1920x1080
			// screen: x = 2000-960+1451 = 2491 and y = 500-1080+192 = -388, so the content moves
			// to (-2491,388).
			var pos = _playerTrans.anchoredPosition;
			pos.x -= Screen.width / 2;
			pos.y -= Screen.height;
			pos.x += 1451;
			pos.y += 192;

			_view.content.anchoredPosition = -pos;
		}

		/// <summary>
		/// Gets world position entry 0 from config. If no save exists for it, one is created, set
		/// up from config and stored, so later calls reuse it. The screen opens the trade view and
		/// then destroys its own GameObject.
		/// </summary>
		private void OpenWorldTrade() {
			var worldPos = UnityExtensions.ParseAs<Json_WorldPos>(Cfg_WorldPos.GetInstance().GetEntry(0, "", false), 1);
			var data = GameState.GetWorldPos(worldPos._id);

			if (data == null) {
				data = new Save_WorldPos();
				data.SetupTreasureFromConfig(worldPos, worldPos._id, null);

				GameState.SetWorldPos(worldPos._id, data);
			}

			UnityExtensions.SetCount(data._data, "", -94);
			data.ApplyIcon(GameState.ActiveProfile, UnityExtensions.Split2("tex/ui/ic/", '\uFF9D'));

			Ui_Navi.GetInstance2().ShowTrade(data, DungeonCallbacks.Instance.StartDelayedAction);

			ObjectUtil.DestroyObject(gameObject);
		}

		/// <summary>
		/// Despite its name, this removes each node's id from the other's _adjNodes, which cuts the
		/// edge in both directions.
		/// </summary>
		private static void LinkNodes2(Save_DungeonNode nodeData, Save_DungeonNode nodeTo) {
			nodeData._adjNodes = UnityExtensions.RemoveItem<string>(nodeData._adjNodes, nodeTo._id);
			nodeTo._adjNodes   = UnityExtensions.RemoveItem<string>(nodeTo._adjNodes, nodeData._id);
		}
		#endregion

		#region act
		/// <summary>
		/// The special type at the top only shows loading and starts the clear quest. It returns
		/// before the stay node or reached flag changes.
		/// </summary>
		private void OnNodeClicked2(Ui_Dungeon_Node node) {
			GameFlow.SetState(0);

			if (node.store._nodeType == "杂项") {
				Ui_Loading.ShowLoading(false);
				StatCalculator.StartQuest(Cfg_BasePfb.GetShared2().GetQuests2()._questClear.loaded, null, true);
				return;
			}

			// The dungeon id is the current dungeon _id split on a separator, and that id is set
			// in Cfg_Dungeon before the node is entered.
			string dungeonId = UnityExtensions.SplitString(GameState.CurrentDungeonData._id, '\uFFCE');
			Cfg_Dungeon.GetInstance().SetDungeon(dungeonId);

			// The stay node is set before the dispatch, so a later LoadDungeon puts the player
			// marker on this node.
			GameState.CurrentDungeonData._stayNode = node.store._id;
			node.store._reached = true;

			// The kind read here is both the counter key and the value the switch tests.
			string nodeKind = UnityExtensions.SplitString(node.store._nodeType, '\uFFA5');
			GameState.AddCounter("", nodeKind, 1, false);

			switch (nodeKind) {
				case "ui_hintClick":
					FadeToBlack(node);
					break;
				case "Ⅹ":
					TransitionToExit(node);
					break;
				case "soulGold":
					FadeOutThenEnter(node);
					break;
				case "Enemy":
					HandleNodeType(node);
					break;
				case "objHint":
					ShowNodeHint(node);
					break;
				default:
					ShowNodeQuestEvent(node);
					break;
			}
		}

		/// <summary>
		/// Works like OnNodeClicked2, but with different separators, counter key and flags, and a
		/// different set of kind handlers.
		/// </summary>
		private void OnAttackNode(Ui_Dungeon_Node node) {
			GameFlow.SetState(0);

			if (node.store._nodeType == "atk") {
				Ui_Loading.ShowLoading2(true);
				StatCalculator.StartQuest(Cfg_BasePfb.GetShared3().GetQuests3()._questClear.loaded, null, true);
				return;
			}

			string dungeonId = UnityExtensions.SplitString(GameState.CurrentDungeonData._id, '\u0010');
			Cfg_Dungeon.GetInstance2().SetDungeon2(dungeonId);

			GameState.CurrentDungeonData._stayNode = node.store._id;
			node.store._reached = true;

			string nodeKind = UnityExtensions.SplitString(node.store._nodeType, '\uFFE7');
			GameState.AddCounter(":\n", nodeKind, 1, true);

			switch (nodeKind) {
				case "pfb/fx/":
					StartNodeBattle(node);
					break;
				case "elite":
					TransitionToHint(node);
					break;
				case "_h":
					EnterNodeWithLoading(node);
					break;
				case "tex/items/":
					HandleRandomEvent(node);
					break;
				case "no file : ":
					OpenNodeShop(node);
					break;
				default:
					ShowNodeDialog(node);
					break;
			}
		}

		/// <summary>
		/// Works like the other two handlers. The "cardLvUp" type returns early after starting the
		/// clear quest.
		/// </summary>
		private void OnCardLevelUpNode(Ui_Dungeon_Node node) {
			GameFlow.SetState(0);

			if (node.store._nodeType == "cardLvUp") {
				Ui_Loading.ShowLoading3(false);
				StatCalculator.StartQuest(Cfg_BasePfb.LoadSharedInstance().GetQuests4()._questClear.loaded, null, false);
				return;
			}

			string dungeonId = UnityExtensions.SplitString(GameState.CurrentDungeonData._id, '\uFFCF');
			Cfg_Dungeon.GetInstance3().SetDungeon3(dungeonId);

			GameState.CurrentDungeonData._stayNode = node.store._id;
			node.store._reached = true;

			string nodeKind = UnityExtensions.SplitString(node.store._nodeType, '\u0006');
			GameState.AddCounter("dungeon", nodeKind, 1, true);

			switch (nodeKind) {
				case "WaitFrame":
					StartNodeBattle(node);
					break;
				case "{0}{1}{2}{3}":
					LoadNodeScene(node);
					break;
				case "goldKey":
					ShowBlackTransition(node);
					break;
				case "":
					ShowNodeReward(node);
					break;
				case "audio/snd/":
					FadeOutNode(node);
					break;
				default:
					ApplyNodeEffect(node);
					break;
			}
		}
		#endregion
	}
}
