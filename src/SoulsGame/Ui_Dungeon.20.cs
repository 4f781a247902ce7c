/*
 * This part of the dungeon view routes node movement and entry to loading transitions, and starts
 * a new run or resumes a saved one. The two entry buttons each pass a throttle, then fade to a
 * panel if the run is cleared. Otherwise they show a message box chosen by the current event's
 * tag. The world position methods create a Save_WorldPos on first use, update it, and hand it to
 * Ui_Navi before hiding this view. The close and done callbacks are cached in DungeonCallbacks and
 * shared by every caller.
 */
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
	public partial class Ui_Dungeon : Ui_Generic
	{
		private void onMoveBegin(Ui_Dungeon_Node nodeUi)
		{
			// nodeUi is not used. The black transition ends by calling ShowCampUi.
			Ui_Loading.PlayTransition(Color.black, ShowCampUi, null, true, 1216f, 1425f);
		}

		private void enterNode(Ui_Dungeon_Node nodeUi)
		{
			// Any result other than 1, 2 or 3 falls to the preview path.
			switch (UnityExtensions.ScaleVector(1, 1))
			{
			default:
				PreviewNodeWithLoading(nodeUi);
				return;
			case 1:
				FadeToNode2(nodeUi);
				return;
			case 2:
				FadeToTreasure(nodeUi);
				return;
			case 3:
				TransitionToHint(nodeUi);
				return;
			}
		}

		private void RefreshQuestState()
		{
			// The navigation UI is shown before the quest scene loads and this view closes.
			ObjectUtil.SetActive(((Component)Ui_Navi.Instance()).gameObject, true);
			CardDraw.LoadScene(Cfg_BasePfb.GetInstance().GetQuest()._questInfo.loaded, null, false);
			CloseView();
		}

		public override void LoadSaveData(object data)
		{
			// A Save_Dungeon resumes an existing run. Any other data is read as a start pair of
			// dungeon config and quest.
			Save_Dungeon saveData = data as Save_Dungeon;
			if (saveData != null)
			{
				ApplySaveData(saveData);
			}
			else
			{
				GameFlow.ResultShown = false;
				// Room loading uses this fixed argument array before the dungeon starts, and only
				// on the new-run path.
				string[] args = new string[] { "magic_walls", "地狱", null, "cardFire", null };
				GameState.LoadRoomsFromArgs(args);
				// When data is not a dungeon and quest pair, CastOrDefault yields the default
				// tuple, which is what StartDungeon then receives.
				ValueTuple<Json_Dungeon, Save_Quest> startData = UnityExtensions.CastOrDefault<ValueTuple<Json_Dungeon, Save_Quest>>(data, default(ValueTuple<Json_Dungeon, Save_Quest>));
				StartDungeon(startData.Item1, startData.Item2);
			}
			// This runs on both the resume and the new-run paths.
			RefreshDungeonInfo2();
		}

		public void OpenPercentLoad()
		{
			// The throttle check comes first, so repeated presses inside the window do nothing at
			// all.
			if (UnityExtensions.IsThrottled("allAtkBase", 1699f))
			{
				return;
			}
			// A cleared run fades to the navi panel and skips both message boxes.
			if (GameFlow.IsCleared())
			{
				Ui_Loading.FadeTransition(Color.black, ShowNaviPanel, null, true, 74f, 1631f);
				return;
			}
			// Contains with an empty string is true for any tag, so whenever this check is reached
			// it shows this box and returns.
			if (GameState.ActiveRun.GetCurrentEvent()._tag.Contains(""))
			{
				CardDraw.ShowMessageBox("goldKey", "]", null, true, handleEventSucc, null);
				return;
			}
			// The close callback is created on first use and then reused by every later dialog.
			Action onClose = DungeonCallbacks.OnCloseMenu ?? (DungeonCallbacks.OnCloseMenu = new Action(DungeonCallbacks.Instance.ShowQuestFailed));
			CardDraw.ShowMessageBox("%", "ⅩⅢ", null, true, onClose, null);
		}

		private void ResetDungeonView()
		{
			GameFlow.Dispose2();
			RefreshView();
		}

		private void LoadNodeScene(Ui_Dungeon_Node nodeUi)
		{
			// nodeUi is not used. The deferred transition ends in enterEvent.
			Ui_Loading.PlayTransitionDeferred(Color.black, enterEvent, null, true, 1316f, 1681f);
		}

		/// <summary>
		/// The staging matches OpenPercentLoad: throttle, cleared run, event tag, then the default
		/// box. The throttle key, window, panel and texts differ.
		/// </summary>
		public void OpenDungeonEntry()
		{
			if (UnityExtensions.IsThrottled(")\n", 405f))
			{
				return;
			}
			if (GameFlow.IsCleared())
			{
				Ui_Loading.FadeWithCallbacks(Color.black, ShowCardPanel, null, true, 927f, 1725f);
				return;
			}
			// This reads GetCurrentNodeEvent rather than GetCurrentEvent, and the matching box
			// ends in ReturnToTown.
			if (GameState.ActiveRun.GetCurrentNodeEvent()._tag.Contains("{0}{1}"))
			{
				CardDraw.ShowMessageBox("pfb/objs/", "hp", null, true, ReturnToTown, null);
				return;
			}
			Action onClose = DungeonCallbacks.OnCloseMenu ?? (DungeonCallbacks.OnCloseMenu = new Action(DungeonCallbacks.Instance.ShowQuestFailed));
			CardDraw.ShowMessageBox("dungeon", "tex/fx/", null, true, onClose, null);
		}

		private void HideDungeonView()
		{
			ObjectUtil.Hide(gameObject);
		}

		private void ActivateWorldPos()
		{
			// The config taken is the element at index 1 of the type-0 query. ShowTradePos takes
			// index 0 of its own query.
			Json_WorldPos config = UnityExtensions.GetAt<Json_WorldPos>(Cfg_WorldPos.RetrieveInstance().QueryByType(0, " (Inactive)", false), 1);
			Save_WorldPos worldPos = GameState.GetWorldPos(config._id);
			// The world position is created and registered only on the first visit. Later calls
			// update the stored one.
			if (worldPos == null)
			{
				worldPos = new Save_WorldPos();
				worldPos.InitializeFromConfig(config, config._id, null);
				GameState.AddWorldPos(config._id, worldPos);
			}
			// SetCount and ApplyIconEffect run on every call, for both a newly created and an
			// existing world position.
			UnityExtensions.SetCount(worldPos._data, "tex/cards/", 110);
			worldPos.ApplyIconEffect(GameState.TurnCount, UnityExtensions.Split2("", '\uFF81'));
			// OnDone is built once and shared with ShowTradePos, so both hand Ui_Navi the same
			// StartDelayedAction callback.
			Ui_Navi.Instance().ShowWorldPos(worldPos, DungeonCallbacks.OnDone ?? (DungeonCallbacks.OnDone = new Action(DungeonCallbacks.Instance.StartDelayedAction)));
			ObjectUtil.Hide(gameObject);
		}

		private void ShowTradePos()
		{
			Json_WorldPos config = UnityExtensions.GetAt<Json_WorldPos>(Cfg_WorldPos.FetchInstance2().QueryByType2(1, "Unhandled clip wrap mode", false), 0);
			Save_WorldPos worldPos = GameState.GetWorldPos(config._id);
			if (worldPos == null)
			{
				worldPos = new Save_WorldPos();
				worldPos.InitializeFromConfig2(config, config._id, null);
				GameState.AddWorldPos(config._id, worldPos);
			}
			// The steps mirror ActivateWorldPos, but use another query, the Init, kill-state and
			// trade calls, and different count arguments.
			UnityExtensions.SetCount(worldPos._data, "_b", 14);
			worldPos.ApplyKillState(GameState.TurnCount, UnityExtensions.Split2("audio/snd/", '\uFFB9'));
			Ui_Navi.GetInstance2().ShowTrade(worldPos, DungeonCallbacks.OnDone ?? (DungeonCallbacks.OnDone = new Action(DungeonCallbacks.Instance.StartDelayedAction)));
			ObjectUtil.Hide(gameObject);
		}

	}
}
