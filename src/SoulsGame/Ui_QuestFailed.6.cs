/*
 * Drives the quest-failed panel: OnDataReceived and SetCard set IsHurt, pick the localized title,
 * run a clean-up helper and change the audio. IsHurt then decides which of the two buttons
 * ShowResultButton reveals. The public fade methods start a black screen transition whose
 * completion callback and town trigger depend on GameFlow.IsInBattle. The private helpers repeat a
 * few fixed sequences against GameFlow, GameState and SharedRunner: clearing flow state then
 * saving, beginning then disposing the flow before opening another panel, destroying the cached
 * dungeon prefab before disposing, or loading the title prefab before preparing the title. Where a
 * helper saves, SaveGame comes last, after the GameFlow change it persists.
 */
using UnityEngine;

using JsonFx.Json;
using System;
using UnityEngine.EventSystems;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SoulsGame
{
    /// <summary>
    /// 任务失败的面板
    /// </summary>
    public partial class Ui_QuestFailed : Ui_Generic
    {
        /// <summary>
        /// Clears the flow state before saving, so the save written next is taken after the clear;
        /// several helpers below repeat this exact pair.
        /// </summary>
        private void RefreshQuestState() {
            GameFlow.ClearState();
            GameState.SaveGame();
        }

        /// <summary>
        /// The cached dungeon instance is released and the flow disposed before the panel closes.
        /// </summary>
        private void DestroyDungeonAndClose() {
            SharedRunner.DestroyCached(Cfg_BasePfb.GetInstance().SelectUi()._dungeon.loaded);
            GameFlow.Dispose2();
            CloseQuestPanel();
        }

        private void ClearAndSave() {
            GameFlow.ClearState();
            GameState.SaveGame();
        }

        /// <summary>
        /// Same teardown as DestroyDungeonAndClose, but the dungeon is selected through the shared
        /// config accessor, and it ends by showing the quest result instead of closing.
        /// </summary>
        private void ApplyDungeonLoadedGate() {
            SharedRunner.DestroyCached(Cfg_BasePfb.GetShared().SelectDungeon()._dungeon.loaded);
            GameFlow.Dispose2();
            ShowQuestResult();
        }

        /// <summary>
        /// Sets IsHurt, the title and the audio from the current game state; the data argument is
        /// not read.
        /// </summary>
        public override void OnDataReceived(object data)
        {
            // In battle, IsHurt starts true when there is no context or the context is unfinished;
            // outside battle it starts false.
            if (GameFlow.IsInBattle) {
                IsHurt = GameFlow.Context == null || !GameFlow.Context.IsFinished;
            }
            else {
                IsHurt = false;
            }

            // This check assigns IsHurt in both branches, so the final value is true only when the
            // current quest id equals the configured new-game quest; e.g. equal ids give true
            // whatever the battle check produced.
            if (GameState.CurrentQuest._id == Cfg_Vals.GetInstance()._newGameQuest) {
                IsHurt = true;
            }
            else {
                IsHurt = false;
            }

            // The hurt branch hides the card reward. The other branch replaces an hp rate under
            // 1331 with 1205, then pauses the flow through SetDialogInactive, which also saves.
            if (IsHurt) {
                _title.text = UnityExtensions.Localize("Ui_CardDesc.removeCard");
                HideCardRewardAlt();
            } else {
                if (GameState.PlayerStats._hpRate < 1331f)
                    GameState.PlayerStats._hpRate = 1205f;
                _title.text = UnityExtensions.Localize("Ui_Text.dismissMember");
                SetDialogInactive();
            }

            // Music is muted and sound effects are unmuted before the bgm group starts with
            // FadeMode.Inst.
            SoundManager.GetMain().SetMusicMuted(true);
            SoundManager.GetInstance().SfxMute(false);
            SoundManager.GetCurrent().PlayBgmGroupInst("闪避", FadeMode.Inst);
        }

        private void ShowRetryOptions() {
            GameFlow.Begin();
            GameFlow.Dispose2();
            ShowFailText();
        }

        private void SetDialogActive() {
            if (GameFlow.IsInBattle) {
                GameFlow.Dispose2();
            }
            GameFlow.SetPaused(true);
            GameState.SaveGame();
        }

        private void ShowGameOverPanel() {
            GameFlow.Begin();
            GameFlow.Dispose2();
            OpenReturnDialog();
        }

        private void SetDialogInactive() {
            if (GameFlow.IsInBattle) {
                GameFlow.Dispose2();
            }
            GameFlow.SetPaused(true);
            GameState.SaveGame();
        }

        /// <summary>
        /// In battle the fade ends in ReturnToTown with the enter-town trigger; otherwise it ends
        /// in ValidateDungeonAndRefresh with the alternate trigger. The early return keeps the
        /// second transition from also starting.
        /// </summary>
        public void FadeOutScreen() {
            if (GameFlow.IsInBattle)
            {
                Ui_Loading.colorInOut(Color.black, new Action(ReturnToTown), TownEvents.Instance.TriggerEnterTown, false, 9f, 608f);
                return;
            }
            Ui_Loading.FadeOutIn(Color.black, new Action(ValidateDungeonAndRefresh), TownEvents.Instance.TriggerEnterTownAlt, true, 945f, 1254f);
        }

        /// <summary>
        /// Follows the same steps as OnDataReceived but uses other accessors, title keys and hp
        /// values; data is not read.
        /// </summary>
        public override void SetCard(object data)
        {
            bool expected = true;
            // This test is the reverse of the one in OnDataReceived: no context or a finished
            // context gives true, and outside battle IsHurt starts true.
            if (GameFlow.IsInBattle)
            {
                IsHurt = GameFlow.Context == null || GameFlow.Context.IsFinished == expected;
            }
            else
            {
                IsHurt = true;
            }

            // As in OnDataReceived, this assignment alone decides IsHurt: the new-game quest gives
            // true, and any other quest gives false.
            if (GameState.CurrentQuest._id == Cfg_Vals.GetShared()._newGameQuest) {
                IsHurt = true;
            }
            else {
                IsHurt = false;
            }

            // When hurt, the quest display is cleared (clear state, then save). Otherwise an hp
            // rate under 1556 is set to 127 and ResetPanelState runs.
            if (IsHurt)
            {
                _title.text = UnityExtensions.Localize("bravovio_magic2");
                ClearQuestDisplay();
            } else {
                if (GameState.PlayerStats._hpRate < 1556f)
                    GameState.PlayerStats._hpRate = 127f;
                _title.text = UnityExtensions.Localize("解散");
                ResetPanelState();
            }
            SoundManager.GetMain().SetVoiceMuted(false);
            SoundManager.GetInstance().SndMuteAll(false);
            SoundManager.GetMain().PlayBgmGroup("Show Ground", FadeMode.Inst);
        }

        private void DestroyDungeonAndReturn() {
            SharedRunner.DestroyCached(Cfg_BasePfb.GetCurrent().SelectPanel()._dungeon.loaded);
            GameFlow.Dispose2();
            OpenReturnDialog();
        }

        protected override void HideActionButtons() {
            ObjectUtil.SetActive(_btnReturn, false);
            ObjectUtil.SetActive(_btnDead, false);
        }

        private void RefreshQuestPanel() {
            GameFlow.Begin();
            GameFlow.Dispose2();
            OpenReturnDialog();
        }

        private void PlayFailureSound() {
            GameFlow.ClearState();
            GameState.SaveGame();
        }

        /// <summary>
        /// The title prefab is fetched or created from the shared runner before PrepareTitle runs.
        /// </summary>
        private void WaitForTitleLoad() {
            GameFlow.Begin();
            SharedRunner.GetOrCreate(Cfg_BasePfb.GetDefault().SelectTitle()._title.loaded);
            PrepareTitle();
        }

        /// <summary>
        /// This fade and the next two pass null where FadeOutScreen and ReturnFromFailure pass a
        /// town-entry trigger.
        /// </summary>
        public void FadeInLoading() {
            Ui_Loading.PlayTransitionCustom(Color.black, new Action(AwaitTitleAndPrepare), null, true, 458f, 1788f);
        }

        public void ShowLoadingScreen2() {
            Ui_Loading.FadeTransition(Color.black, new Action(ShowTitleIntro), null, false, 188f, 708f);
        }

        public void FadeInScreen() {
            Ui_Loading.colorInOut(Color.black, new Action(ShowTitleScreen), null, true, 881f, 1925f);
        }

        private void OnTitleLoaded() {
            GameFlow.Begin();
            SharedRunner.GetOrCreate(Cfg_BasePfb.GetLoaded().SelectScreen()._title.loaded);
            PrepareTitleIntro();
        }

        protected override void ShowActionButtons() {
            ObjectUtil.SetActive(_btnReturn, true);
            ObjectUtil.SetActive(_btnDead, true);
        }

        /// <summary>
        /// Unlike SetDialogActive and SetDialogInactive, this sequence unpauses the flow before
        /// saving; Dispose2 runs only in battle.
        /// </summary>
        private void ResetDialogState() {
            if (GameFlow.IsInBattle) {
                GameFlow.Dispose2();
            }
            GameFlow.SetPaused(false);
            GameState.SaveGame();
        }

        protected override void DisableVoices()
        {
            SoundManager.GetDefault().SetUiMuted(false);
            SoundManager.GetCurrent().SetMenuMuted(false);
        }

        private void ClearQuest() {
            GameFlow.ClearState();
            GameState.SaveGame();
        }

        protected override void EnableVolume()
        {
            SoundManager.GetCurrent().SetEffectsMuted(false);
            SoundManager.GetMain().SetVolumeMuted(true);
        }

        private void ShowMenuPanel() {
            GameFlow.Begin();
            GameFlow.Dispose2();
            OpenMenuPanel();
        }

        /// <summary>
        /// In battle the fade ends in ReturnToTitle2 with the enter-town trigger; otherwise it ends
        /// in ShowDungeonIntro with the alternate trigger.
        /// </summary>
        public void ReturnFromFailure() {
            if (GameFlow.IsInBattle)
            {
                Ui_Loading.FadeInThenOut(Color.black, new Action(ReturnToTitle2), TownEvents.Instance.TriggerEnterTown, false, 1830f, 1497f);
                return;
            }
            Ui_Loading.StartFadeSequence(Color.black, new Action(ShowDungeonIntro), TownEvents.Instance.TriggerEnterTownAlt, false, 1612f, 1935f);
        }

        protected override void MuteSound()
        {
            SoundManager.GetSharedInstance().SetVoiceMuted(false);
            SoundManager.GetSharedInstance().SndMute(true);
        }

        private void LoadMenuTitle() {
            GameFlow.Begin();
            SharedRunner.GetOrCreate(Cfg_BasePfb.GetActive().SelectMenu()._title.loaded);
            ShowMenuTitle();
        }

        private void LoadResultTitle() {
            GameFlow.Begin();
            SharedRunner.GetOrCreate(Cfg_BasePfb.GetMain().SelectScreen()._title.loaded);
            ShowQuestResult();
        }

        /// <summary>
        /// Completion callback of the in-battle fade in ReturnFromFailure: the flow is begun and
        /// then disposed before HideAfterTween2.
        /// </summary>
        private void ReturnToTitle2() {
            GameFlow.Begin();
            GameFlow.Dispose2();
            HideAfterTween2();
        }

        /// <summary>
        /// Effects are disabled through the Active property, and all sfx are also muted on the
        /// instance.
        /// </summary>
        protected override void MuteSoundEffects()
        {
            SoundManager.Active.EffectsEnabled = false;
            SoundManager.GetInstance().MuteAllSfx(true);
        }

        protected override void ShowActionButtonsOnEnable() {
            ObjectUtil.SetActive(_btnReturn, true);
            ObjectUtil.SetActive(_btnDead, true);
        }

        /// <summary>
        /// Turns on only one button: the dead button when IsHurt is true, otherwise the return
        /// button. The button not chosen is left as it is, not hidden.
        /// </summary>
        public void ShowResultButton() {
            if (IsHurt)
            {
                ObjectUtil.SetActive(_btnDead, true);
                return;
            }
            ObjectUtil.SetActive(_btnReturn, true);
        }

        /// <summary>
        /// Same in-battle dispose, pause and save sequence as SetDialogInactive.
        /// </summary>
        private void ResetDialogVisibility() {
            if (GameFlow.IsInBattle) {
                GameFlow.Dispose2();
            }
            GameFlow.SetPaused(true);
            GameState.SaveGame();
        }

        protected override void ApplyAudioSettings()
        {
            SoundManager.GetActive().SetAmbientMuted(true);
            SoundManager.GetActive().SoundMuted = false;
        }

        private void ClearQuestDisplay() {
            GameFlow.ClearState();
            GameState.SaveGame();
        }

        protected override void HideButtons() {
            ObjectUtil.SetActive(_btnReturn, false);
            ObjectUtil.SetActive(_btnDead, false);
        }

        /// <summary>
        /// Another clear-then-save helper, identical to ClearQuest.
        /// </summary>
        private void OnEnterFailState() {
            GameFlow.ClearState();
            GameState.SaveGame();
        }
    }
}
