/*
 * Builds and drives the dungeon map screen. BuildMap turns saved node records into node widgets,
 * reveals the neighbours of reached nodes and draws one line per linked pair. It then places the
 * player marker and scrolls the view onto it. OnShow fills iconCache from _icons, and BuildMap's
 * sprite lookups read that cache, so OnShow must run first. The other methods route a node choice
 * or button press to transitions, room entry, the world view or closing; several destroy this
 * object when done.
 */
using CommonCode;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
	public partial class Ui_Dungeon : Ui_Generic
	{
		/// <summary>
		/// Three passes run over the same node array: create widgets and register them in nodeTable
		/// by id, reveal neighbours, then draw lines. The later passes look nodes up in nodeTable,
		/// so the first pass must finish before them.
		/// </summary>
		private void BuildMap(Save_Dungeon tempSaveData)
		{
			BuildMapState state = new BuildMapState();
			state.saveData = tempSaveData;
			// The content is sized from the saved width and height so the scroll area covers every
			// node position.
			_view.content.sizeDelta = new Vector2(state.saveData._sizeW, state.saveData._sizeH);
			Save_DungeonNode[] nodes = state.saveData._nodes;
			foreach (Save_DungeonNode nodeData in nodes)
			{
				Ui_Dungeon_Node node = UnityEngine.Object.Instantiate<Ui_Dungeon_Node>(_nodeProto, _view.content);
				// Only reached nodes start visible; the reveal pass below may switch on unreached
				// ones.
				ObjectUtil.SetActive(node.gameObject, nodeData._reached);
				node.TransformRect09().anchoredPosition3D = new Vector3((float)nodeData._glbX, (float)nodeData._glbY);
				// The node type chooses icon and label: an empty type, one fixed type, a prefix
				// found by SplitString, or else a room id read from the type's second field.
				if (UnityExtensions.IsEmpty(nodeData._nodeType))
				{
					Sprite entrySprite = iconCache["CanvasTips"] as Sprite;
					node.DungeonIcon.sprite = entrySprite;
					node.DungeonIcon.SetNativeSize();
				}
				else if (nodeData._nodeType == "Horizontal")
				{
					Sprite horizontalSprite = iconCache["Vals_Audio"] as Sprite;
					node.DungeonIcon.sprite = horizontalSprite;
					node.DungeonIcon.SetNativeSize();
					node.NameText.text = UnityExtensions.Localize("copy ");
				}
				else
				{
					Sprite sprite = null;
					string kind = SplitString(nodeData._nodeType, 'R');
					if (kind == "rand")
					{
						sprite = iconCache["Prefabs"] as Sprite;
						node.NameText.text = UnityExtensions.Localize("目标通路被障碍所阻挡");
					}
					else if (kind == "bravovio_money")
					{
						sprite = iconCache["_MainTex"] as Sprite;
						node.NameText.text = UnityExtensions.Localize("需等待当前行动结束");
					}
					else if (kind == "up")
					{
						sprite = iconCache["Stop Random Spawns"] as Sprite;
						node.NameText.text = UnityExtensions.Localize("ui_nodeEnd");
					}
					else if (kind == "tex/cards/")
					{
						sprite = iconCache["null"] as Sprite;
						node.NameText.text = UnityExtensions.Localize("dungeon");
					}
					else if (kind == "ui_questHint_vipReach")
					{
						sprite = iconCache["showUi"] as Sprite;
						node.NameText.text = UnityExtensions.Localize("{0} = {1},");
					}
					else
					{
						// Index 1 is read directly, so the type string must split into at least
						// two fields here.
						Json_Room json_Room = Cfg_Room.AcquireInstance().GetRoom(UnityExtensions.Split2(nodeData._nodeType, '\uFF87')[1]);
						sprite = (iconCache[json_Room._icon] as Sprite);
						node.NameText.text = UnityExtensions.Localize(json_Room._name);
					}
					node.DungeonIcon.sprite = sprite;
					node.DungeonIcon.SetNativeSize();
				}
				// The name label shows only on reached nodes, and only unreached nodes take
				// raycasts.
				ObjectUtil.SetActive(node.NameText.rectTransform.parent.gameObject, nodeData._reached);
				node.DungeonIcon.raycastTarget = !nodeData._reached;
				node.NodeData = nodeData;
				nodeTable[nodeData._id] = node;
			}
			nodes = state.saveData._nodes;
			foreach (Save_DungeonNode reachedData in nodes)
			{
				if (!reachedData._reached)
				{
					continue;
				}
				// Every neighbour of a reached node is shown, even if not reached itself.
				foreach (string adjN in reachedData._adjNodes)
				{
					ObjectUtil.SetActive((nodeTable[adjN] as Ui_Dungeon_Node).gameObject, true);
				}
			}
			nodes = state.saveData._nodes;
			foreach (Save_DungeonNode lineData in nodes)
			{
				Ui_Dungeon_Node fromNode = nodeTable[lineData._id] as Ui_Dungeon_Node;
				// Lines start only from visible nodes. An edge from a hidden node can still be
				// drawn from its other end if that end is visible.
				if (!fromNode.gameObject.activeSelf)
				{
					continue;
				}
				foreach (string item in lineData._adjNodes)
				{
					// Both key orders are stored for the same Image. An edge listed on both of its
					// nodes therefore yields one line, because the second visit finds the entry
					// and skips it.
					string key = lineData._id + "{0}_{1}{2}" + item;
					string key2 = item + string.Empty + lineData._id;
					if ((LineImages[key] ?? LineImages[key2]) as Image != null)
					{
						continue;
					}
					// Each new line is parented beside the prototype, not under a node, and starts
					// inactive.
					Image line = UnityEngine.Object.Instantiate<Image>(_lineProto, _lineProto.rectTransform.parent);
					ObjectUtil.SetActive(line.gameObject, false);
					line.rectTransform.anchoredPosition3D = fromNode.TransformRect12().anchoredPosition3D;
					LineImages[key] = line;
					LineImages[key2] = line;
					Ui_Dungeon_Node toNode = nodeTable[item] as Ui_Dungeon_Node;
					// The line is rotated so its x axis points along delta and moved 1274 units
					// along it. Its width becomes the distance minus 1872, so a distance of 3000
					// gives 1128.
					Vector3 delta = toNode.GetAnchorRect().anchoredPosition3D - fromNode.GetPosRect().anchoredPosition3D;
					line.rectTransform.right = delta.normalized;
					line.rectTransform.anchoredPosition3D += delta.normalized * 1274f;
					Vector2 sizeDelta = line.rectTransform.sizeDelta;
					sizeDelta.x = delta.magnitude - 1872f;
					// Lines that lead to a hidden node have their width multiplied by 1899.
					if (!toNode.gameObject.activeSelf)
					{
						sizeDelta.x *= 1899f;
					}
					line.rectTransform.sizeDelta = sizeDelta;
				}
			}
			Save_DungeonNode currentNode = UnityExtensions.FindKeyVal<Save_DungeonNode>(state.saveData._nodes, new Func<Save_DungeonNode, bool>(state.MatchesStayNode));
			_playerTrans.anchoredPosition3D = new Vector3((float)currentNode._glbX, (float)currentNode._glbY);
			// Drawn last so the marker sits above the nodes and lines.
			_playerTrans.SetAsLastSibling();
			Vector2 anchoredPosition = _playerTrans.anchoredPosition;
			// Example on a 1920x1080 screen with the marker at (2000,3000): x becomes
			// 2000-960+557=1597 and y becomes 3000-1080+1410=3330 (the >>0 leaves the height
			// whole). The content then moves to (-1597,-3330).
			anchoredPosition.x -= Screen.width >> 1;
			anchoredPosition.y -= Screen.height >> 0;
			anchoredPosition.x += 557f;
			anchoredPosition.y += 1410f;
			_view.content.anchoredPosition = -anchoredPosition;
		}

		/// <summary>
		/// The value returned by ScaleVector(1, 3) picks the handler; 1 to 3 choose a transition,
		/// and any other value enters the node directly.
		/// </summary>
		private void DispatchNodeAction(Ui_Dungeon_Node node)
		{
			switch (UnityExtensions.ScaleVector(1, 3))
			{
				case 1:
					EnterNodeWithLoading(node);
					break;
				case 2:
					FadeOutNode(node);
					break;
				case 3:
					LoadNodeScene(node);
					break;
				default:
					EnterNodeDirect(node);
					break;
			}
		}

		private void EnterNode2(Ui_Dungeon_Node node)
		{
			Ui_Loading.ShowTransition(Color.black, new Action(ConfirmNewGame), null, false, 1502f, 23f);
		}

		/// <summary>
		/// The first field of _genMode picks the generator, which receives the whole split array.
		/// One mode does nothing, and unmatched modes go to BuildDungeon4.
		/// </summary>
		private void GenerateDungeon(Json_Dungeon json, Save_Quest squest)
		{
			string[] array = UnityExtensions.Split2(json._genMode, '\u0012');
			switch (array[0])
			{
				case "采集":
					BuildDungeonGraph(json, array, squest);
					break;
				case "audio/snd/":
					break;
				default:
					BuildDungeon4(json, array, squest);
					break;
			}
		}

		private void EnterDungeonWithLoading(Ui_Dungeon_Node node)
		{
			Ui_Loading.ShowFadeIn(Color.black, new Action(EnterDungeon), null, true, 230f, 372f);
		}

		private void ShowNodeEventWithLoading(Ui_Dungeon_Node node)
		{
			Ui_Loading.ShowFadeOut(Color.black, new Action(ShowNodeEvent), null, false, 259f, 754f);
		}

		/// <summary>
		/// Each node gets the other's id, so the link shows in both adjacency lists.
		/// </summary>
		private static void LinkNodes(Save_DungeonNode a, Save_DungeonNode b)
		{
			a._adjNodes = UnityExtensions.AppendItem<string>(a._adjNodes, b._id);
			b._adjNodes = UnityExtensions.AppendItem<string>(b._adjNodes, a._id);
		}

		private void CloseSelf()
		{
			ObjectUtil.Destroy(base.gameObject);
		}

		/// <summary>
		/// Passes the collect quest to the prefab's component to refresh its progress, then closes
		/// this screen.
		/// </summary>
		private void ShowQuestDetail()
		{
			Json_Quest quest = GameState.CurrentQuest.GetCollectQuest();
			SharedRunner.GetOrCreate(Cfg_BasePfb.FetchInstance2().GetCollectPrefabs()._collect.loaded).GetComponent<Ui_Generic>().RefreshCollectProgress(quest);
			ObjectUtil.Destroy(base.gameObject);
		}

		private void SelectDungeonNode(Ui_Dungeon_Node node)
		{
			// Field 1 of the split type is used as the room id, and again through ReadOr, which
			// falls back to null. Field 3 sets the guide flag.
			string[] config = UnityExtensions.Split2(node.NodeData._nodeType, 'x');
			Json_Quest quest = GameState.CurrentQuest.GetDungeonQuest();
			GameFlow.EnterRoom(config[1], quest.GetRoomCount(), quest.GetItemCount(), UnityExtensions.ReadOr<string>(config, 1, null), UnityExtensions.ReadOr<string>(config, 3, null) == "guide_1", new Action(OnDungeonGenerated));
		}

		/// <summary>
		/// Uses the first configured world position. If that position has no save record, one is
		/// created and stored, so later lookups find it before the count and tags are updated.
		/// </summary>
		private void ReturnToWorld()
		{
			Json_WorldPos json_WorldPos = UnityExtensions.GetAt<Json_WorldPos>(Cfg_WorldPos.ResolveInstance().FindPositions(0, string.Empty, false), 0);
			Save_WorldPos save_WorldPos = GameState.GetWorldPos(json_WorldPos._id);
			if (save_WorldPos == null)
			{
				save_WorldPos = new Save_WorldPos();
				save_WorldPos.Init(json_WorldPos, json_WorldPos._id, null);
				GameState.SetWorldPos(json_WorldPos._id, save_WorldPos);
			}
			UnityExtensions.SetCount(save_WorldPos._data, string.Empty, (object)63);
			save_WorldPos.UpdateTagState(GameState.CurrentTurn, UnityExtensions.Split2("boss", '\uFF84'));
			Ui_Navi.GetInstance().ShowTrade(save_WorldPos, DungeonCallbacks.Instance.StartDelayedAction);
			ObjectUtil.Destroy(base.gameObject);
		}

		public void OnEnterClicked()
		{
			// Repeat clicks during the cooldown are ignored.
			if (UnityExtensions.IsCoolingDown("pfb/gridMisc/", 497f))
			{
				return;
			}
			// Inside a dungeon the map is shown behind a cover. Otherwise the quest tag decides
			// whether the confirm box leads to LeaveDungeon or to the quest-failed callback.
			if (GameFlow.IsInDungeon())
			{
				Ui_Loading.ShowCover(Color.black, new Action(ShowDungeonMap), null, false, 1372f, 693f);
				return;
			}
			Action action;
			if (GameState.CurrentQuest.GetQuestJson()._tag.Contains("ParticleSysDisplayCanvas"))
			{
				action = new Action(LeaveDungeon);
				CardDraw.ShowMessageBox("{0}_{1}{2}", "caster", null, true, action, null);
				return;
			}
			Action obj = DungeonCallbacks.Instance.ShowQuestFailed;
			CardDraw.ShowMessageBox("buff", "questEnd", null, false, obj, null);
		}

		protected override void OnShow()
		{
			ObjectUtil.SetActive(_nodeProto.gameObject, true);
			ObjectUtil.SetActive(_lineProto.gameObject, true);
			// The cache is built only once, keyed by sprite name, so a later sprite with a
			// duplicate name replaces an earlier one. 126 is only the starting capacity.
			if (_icons.Length != 0 && iconCache == null)
			{
				iconCache = new Hashtable(126);
				Sprite[] icons = _icons;
				foreach (Sprite icon in icons)
				{
					iconCache[icon.name] = icon;
				}
			}
			RawImage playerImage = UnityExtensions.FindRawImage(_playerTrans, "classAssist");
			Texture2D texture = UnityExtensions.GetTexture(GameState.PlayerStats._img, "showUi", false);
			playerImage.texture = texture;
			// The music group changes only when a different one is playing, so returning to the
			// screen does not restart it.
			if (SoundManager.GetInstance().BgmGroupKeyValue() != "goldKey")
			{
				SoundManager.GetSharedInstance().PlayBgmGroupQueued("[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: ", FadeMode.Fade);
			}
		}
	}
}
