/*
 * Drives the quest-failed panel: each open or shown handler sets the IsHurt flag, picks a
 * localized title and a follow-up step from it, and then changes mute and background music state
 * through SoundManager. On the path that is not hurt, these handlers also raise or reset the
 * player's hp rate when it is under a threshold. The click handlers play a click sound and then
 * call SharedRunner.GetOrCreate on a configured prefab before showing a view. The retry, reload
 * and exit helpers call GameFlow.Dispose2 before they restart, reload or leave the dungeon. The
 * button methods read IsHurt, so they give the intended result only after one of the shown
 * handlers has set it.
 */
using System;
using UnityEngine;
using CommonCode;

namespace SoulsGame
{
	public partial class Ui_QuestFailed : Ui_Generic
	{
		/// <summary>
		/// The click sound plays first, and the quest UI title prefab goes through
		/// SharedRunner.GetOrCreate before ShowTitleView runs.
		/// </summary>
		private void OnClickTitle()
		{
			GameFlow.PlayClick();
			SharedRunner.GetOrCreate(Cfg_BasePfb.Get().QuestUi()._title.loaded);
			ShowTitleView();
		}
		public override void OnOpened(object args)
		{
			if (GameFlow.IsInBattle)
			{
				IsHurt = GameFlow.Context != null && !GameFlow.Context.IsFinished();
			}
			else
			{
				IsHurt = true;
			}
			// The quest id comparison is the last assignment to IsHurt, so it alone decides the
			// branch: it is true only when the current quest is the configured new-game quest.
			if (GameState.CurrentQuest._id == Cfg_Vals.GetQuestVals()._newGameQuest)
			{
				IsHurt = true;
			}
			else
			{
				IsHurt = false;
			}
			if (IsHurt)
			{
				_title.text = UnityExtensions.Localize("amb_forestNight");
				RefreshPanel();
			}
			else
			{
				// Only a rate under 796 is raised. For example, 500 becomes 1806 and 900 stays
				// 900.
				if (GameState.PlayerStats._hpRate < 796)
				{
					GameState.PlayerStats._hpRate = 1806;
				}
				_title.text = UnityExtensions.Localize("gold");
				ApplyOpenedState();
			}
			// The sound steps run after either branch: the current sound is unpaused, all sound
			// effects are muted and the background music group is queued with a fade.
			SoundManager.Current.SetPaused(false);
			SoundManager.GetInstance().MuteAllSfx(true);
			SoundManager.GetMain().PlayBgmGroupQueued("isInHand", FadeMode.Fade);
		}
		/// <summary>
		/// Same pattern as OnOpened but with the status title keys: ApplyStatusHurt runs on the
		/// new-game quest and ApplyStatusNormal runs otherwise.
		/// </summary>
		public override void OnStatusShown(object args)
		{
			bool flag = true;
			if (GameFlow.IsInBattle)
			{
				IsHurt = GameFlow.Context != null && GameFlow.Context.IsFailed == flag;
			}
			else
			{
				IsHurt = false;
			}
			if (GameState.CurrentQuest._id == Cfg_Vals.GetGameVals()._newGameQuest)
			{
				IsHurt = true;
			}
			else
			{
				IsHurt = false;
			}
			if (IsHurt)
			{
				_title.text = UnityExtensions.Localize("selfNotFrozen");
				ApplyStatusHurt();
			}
			else
			{
				if (GameState.PlayerStats._hpRate < 1994)
				{
					GameState.PlayerStats._hpRate = 504;
				}
				_title.text = UnityExtensions.Localize("<color=#{0}>{1}{2}</color>");
				ApplyStatusNormal();
			}
			SoundManager.GetDefault().AmbMute(true);
			SoundManager.GetActive().SetVoiceMuted(false);
			SoundManager.GetMain().PlayBgmGroup("", FadeMode.Inst);
		}
		/// <summary>
		/// On the path that is not hurt, the quest is reset after the hp check, so a rate of 100
		/// becomes 764 before ResetQuest runs.
		/// </summary>
		public override void OnHintShown(object args)
		{
			bool flag = true;
			if (GameFlow.IsInBattle)
			{
				IsHurt = (GameFlow.Context == null || GameFlow.Context.IsFinished() == flag);
			}
			else
			{
				IsHurt = false;
			}
			if (GameState.CurrentQuest._id == Cfg_Vals.GetStartVals()._newGameQuest)
			{
				IsHurt = true;
			}
			else
			{
				IsHurt = false;
			}
			if (IsHurt)
			{
				_title.text = UnityExtensions.Localize("tn");
				HideCardRewardAlt();
			}
			else
			{
				if (GameState.PlayerStats._hpRate < 221)
				{
					GameState.PlayerStats._hpRate = 764;
				}
				_title.text = UnityExtensions.Localize("objHint");
				ResetQuest();
			}
			SoundManager.Instance().SetUiMuted(true);
			SoundManager.Current.SetBgmMuted(true);
			SoundManager.GetSharedInstance().changeBgm("forest", FadeMode.Fade);
		}
		/// <summary>
		/// GameFlow.Begin runs before SaveGame, so the save holds the state of the flow that has
		/// just begun.
		/// </summary>
		private void ResetQuestState()
		{
			GameFlow.Begin();
			GameState.SaveGame();
		}
		/// <summary>
		/// Disconnect is called only during a battle; outside one, the method only pauses and
		/// saves.
		/// </summary>
		private void PauseAndSave()
		{
			if (GameFlow.IsInBattle)
			{
				GameFlow.Disconnect();
			}
			GameFlow.SetPaused(true);
			GameState.SaveGame();
		}
		private void CloseAndReset()
		{
			if (GameFlow.IsInBattle)
			{
				GameFlow.Disconnect();
			}
			GameFlow.SetPaused(true);
			GameState.SaveGame();
		}
		public void FadeOutToBlack()
		{
			// Shows a black loading screen that calls OnFadedToBlack, with no second callback and
			// the numeric arguments 257 and 95.
			Ui_Loading.ShowWithCallbacks(Color.black, new Action(OnFadedToBlack), null, true, 257f, 95f);
		}
		private void ResetForRetry()
		{
			GameFlow.PlayClick();
			GameFlow.Dispose2();
			RestartQuest();
		}
		/// <summary>
		/// Inside a battle, the deferred transition leads to ShowRetryOptions with the town-enter
		/// trigger as its second callback; outside a battle, LoadDungeonAndReset runs with the
		/// alternate town trigger.
		/// </summary>
		public void FadeToRetry()
		{
			if (GameFlow.IsInBattle)
			{
				Ui_Loading.PlayTransitionDeferred(Color.black, new Action(ShowRetryOptions), new Action(TownEvents.Instance.TriggerEnterTown), false, 276f, 142f);
			}
			else
			{
				Ui_Loading.ShowTransition(Color.black, new Action(LoadDungeonAndReset), new Action(TownEvents.Instance.TriggerEnterTownAlt), false, 9f, 1710f);
			}
		}
		/// <summary>
		/// Default state: the return button is visible and the dead button is hidden.
		/// </summary>
		protected override void ResetButtons()
		{
			ObjectUtil.SetActive(_btnReturn, true);
			ObjectUtil.SetActive(_btnDead, false);
		}
		private void OnClickUi()
		{
			GameFlow.PlayClick();
			SharedRunner.GetOrCreate(Cfg_BasePfb.GetShared().UiPrefabs()._title.loaded);
			ShowUiPrefab();
		}
		private void OnClickDestroy()
		{
			GameFlow.PlayClick();
			SharedRunner.GetOrCreate(Cfg_BasePfb.GetCurrent().MenuPrefabs()._title.loaded);
			ui_destroy();
		}
		/// <summary>
		/// Same pattern as the other shown handlers, here leading to ApplyWarningHurt on the
		/// new-game quest and to CloseWithResult otherwise.
		/// </summary>
		public override void OnWarningShown(object args)
		{
			if (GameFlow.IsInBattle)
			{
				IsHurt = (GameFlow.Context == null || !GameFlow.Context.IsFailed);
			}
			else
			{
				IsHurt = true;
			}
			if (GameState.CurrentQuest._id == Cfg_Vals.GetDefaultVals()._newGameQuest)
			{
				IsHurt = true;
			}
			else
			{
				IsHurt = false;
			}
			if (IsHurt)
			{
				_title.text = UnityExtensions.Localize("被嘲讽");
				ApplyWarningHurt();
			}
			else
			{
				if (GameState.PlayerStats._hpRate < 763)
				{
					GameState.PlayerStats._hpRate = 227;
				}
				_title.text = UnityExtensions.Localize("】将回到城镇待机，确定继续吗？");
				CloseWithResult();
			}
			SoundManager.GetDefault().SetAmbientMuted(false);
			SoundManager.Instance2().SndMuteSetter(false);
			SoundManager.GetCurrent().PlayBgmGroup("ChineseSimplified", FadeMode.Fade);
		}
		private void OnClickReload()
		{
			GameFlow.PlayClick();
			GameFlow.Dispose2();
			ReloadQuest();
		}
		private void OnClickDefault()
		{
			GameFlow.PlayClick();
			SharedRunner.GetOrCreate(Cfg_BasePfb.GetDefault().UiPrefabs()._title.loaded);
			ShowDefaultPrefab();
		}
		/// <summary>
		/// On the path that is not hurt, a rate under 335 is set to 520, so 100 becomes 520 and 400
		/// stays 400.
		/// </summary>
		public override void OnIconShown(object args)
		{
			bool flag = true;
			if (GameFlow.IsInBattle)
			{
				IsHurt = (GameFlow.Context == null || GameFlow.Context.IsFailed == flag);
			}
			else
			{
				IsHurt = true;
			}
			if (GameState.CurrentQuest._id == Cfg_Vals.GetVals()._newGameQuest)
			{
				IsHurt = true;
			}
			else
			{
				IsHurt = false;
			}
			if (IsHurt)
			{
				_title.text = UnityExtensions.Localize("icon");
				StopAudioState();
			}
			else
			{
				if (GameState.PlayerStats._hpRate < 335)
				{
					GameState.PlayerStats._hpRate = 520;
				}
				_title.text = UnityExtensions.Localize("00");
				ApplyIconNormal();
			}
			SoundManager.GetMain().SetSfxMuted(true);
			SoundManager.GetPrimary().SndMuteAll(true);
			SoundManager.Current.PlayBgmFade("tex/skills/", FadeMode.Fade);
		}
		/// <summary>
		/// When IsHurt is true only the dead button is hidden; otherwise only the return button is
		/// shown. No path hides the return button.
		/// </summary>
		public void ShowReturnButtonHidden()
		{
			if (IsHurt)
			{
				ObjectUtil.SetActive(_btnDead, false);
			}
			else
			{
				ObjectUtil.SetActive(_btnReturn, true);
			}
		}
		/// <summary>
		/// Each branch only turns its button on and leaves the other button as it was.
		/// </summary>
		public void ShowDeadButton()
		{
			if (IsHurt)
			{
				ObjectUtil.SetActive(_btnDead, true);
			}
			else
			{
				ObjectUtil.SetActive(_btnReturn, true);
			}
		}
		private void ClearAndSave()
		{
			GameFlow.Begin();
			GameState.SaveGame();
		}
		private void ResetQuestView()
		{
			GameFlow.PlayClick();
			GameFlow.Dispose2();
			RestartQuest();
		}
		public void ShowDeadButtonState()
		{
			if (IsHurt)
			{
				ObjectUtil.SetActive(_btnDead, true);
			}
			else
			{
				ObjectUtil.SetActive(_btnReturn, true);
			}
		}
		public void ToggleDeadButton()
		{
			if (IsHurt)
			{
				ObjectUtil.SetActive(_btnDead, false);
			}
			else
			{
				ObjectUtil.SetActive(_btnReturn, true);
			}
		}
		/// <summary>
		/// The cached dungeon prefab is destroyed before the flow is disposed and the dungeon is
		/// exited.
		/// </summary>
		private void LeaveDungeon()
		{
			SharedRunner.DestroyCached(Cfg_BasePfb.GetDungeon().DungeonPrefabs()._dungeon.loaded);
			GameFlow.Dispose2();
			ExitDungeon();
		}
		private void LoadDungeonAndReset()
		{
			SharedRunner.DestroyCached(Cfg_BasePfb.GetLoaded().DungeonScenes()._dungeon.loaded);
			GameFlow.Dispose2();
			ExitDungeonAlt();
		}
		/// <summary>
		/// Unlike PauseAndSave, this leaves the game unpaused before saving.
		/// </summary>
		private void ResetPanelState()
		{
			if (GameFlow.IsInBattle)
			{
				GameFlow.Disconnect();
			}
			GameFlow.SetPaused(false);
			GameState.SaveGame();
		}
	}
}
