/*
 * Drives the quest-failure screen. init decides whether the player counts as hurt, sets the
 * localized title, refreshes the panel and buttons, and mutes ambient and sound effects while the
 * "fail" music group plays. The button helpers switch between _btnDead and _btnReturn according to
 * IsHurt, and OnSetupBase hides both first. The transition methods fade to black through
 * Ui_Loading.colorInOut and hand it private callbacks that release GameFlow, save the game or load
 * the title UI. KillTweens and ResetAudioState lift the mutes.
 */
using UnityEngine;
using CommonCode;


namespace SoulsGame
{

    public partial class Ui_QuestFailed : Ui_Generic
    {
        #region public
        public override void init(object o)
        {
            if (GameFlow.IsH5) IsHurt = GameFlow.Context == null || !GameFlow.Context.IsAlive();
            else IsHurt = false;
            // This check runs after the H5 check and sets IsHurt on both branches, so IsHurt ends
            // up true only when the current quest id equals the configured new-game quest.
            if (GameState.CurrentQuest._id == Cfg_Vals.Inst._newGameQuest) IsHurt = true;
            else IsHurt = false;
            if (IsHurt)
            {
                _title.text = UnityExtensions.Localize("ui_questFail_dead");
                RefreshPanel();
            }
            else
            {
                // On the quest-failure path the HP rate is raised to at least 0.01, so 0.0 becomes
                // 0.01 and 0.5 stays 0.5.
                if (GameState.PlayerStats._hpRate < 0.01f) GameState.PlayerStats._hpRate = 0.01f;
                _title.text = UnityExtensions.Localize("ui_questFail_quest");
                RefreshPanel();
            }
            // The path chosen shows its one button (both start hidden).
            RefreshButtons();
            // The ambient and sound-effect mutes set here stay on until KillTweens or
            // ResetAudioState clears both flags.
            SoundManager.Instance.AmbMute = true;
            SoundManager.Instance.SndMute = true;
            SoundManager.Instance.PlayBgmGroup("fail", FadeMode.Inst);
        }

        public void UpdateButtons2()
        {
            // The body matches ShowDeadElseHideReturn: a hurt player gets the dead button, and
            // otherwise the return button is hidden.
            if (IsHurt)
            {
                ObjectUtil.SetActive(_btnDead, true);
                return;
            }
            ObjectUtil.SetActive(_btnReturn, false);
        }

        public void FadeToTown()
        {
            if (GameFlow.IsH5)
            {
                // doQuitQuest and a town-entry trigger go to the fade together, and IsH5 decides
                // whether the trigger is TriggerEnterTown or TriggerEnterTownAlt.
                Ui_Loading.colorInOut(Color.black, doQuitQuest, TownEvents.Instance.TriggerEnterTown, true, 1406f, 1633f);
                return;
            }
            Ui_Loading.colorInOut(Color.black, doQuitQuest, TownEvents.Instance.TriggerEnterTownAlt, true, 1430f, 315f);
        }

        public void ShowLoading()
        {
            Ui_Loading.colorInOut(Color.black, RefreshLoadedTitle, null, true, 1003f, 364f);
        }

        public void ReturnToTitle()
        {
            // Only VerifyDungeonLoaded is passed as a callback, and the second callback is null.
            Ui_Loading.colorInOut(Color.black, VerifyDungeonLoaded, null, true, 761f, 1666f);
        }

        public void ShowDeadOrReturn()
        {
            if (IsHurt)
            {
                ObjectUtil.SetActive(_btnDead, true);
                return;
            }
            ObjectUtil.SetActive(_btnReturn, true);
        }

        public void ShowDeadElseHideReturn()
        {
            if (IsHurt)
            {
                ObjectUtil.SetActive(_btnDead, true);
                return;
            }
            ObjectUtil.SetActive(_btnReturn, false);
        }
        #endregion

        #region protected
        protected void ShowReturnButton2()
        {
            ObjectUtil.SetActive(_btnReturn, true);
            ObjectUtil.SetActive(_btnDead, false);
        }

        protected override void OnSetupBase()
        {
            // Both buttons start hidden, so the button that ends up visible comes from init's
            // RefreshButtons or from one of the show helpers.
            ObjectUtil.SetActive(_btnReturn, false);
            ObjectUtil.SetActive(_btnDead, false);
        }

        protected void ResetAudioState()
        {
            SoundManager.Instance.AmbMute = false;
            SoundManager.Instance.SndMute = false;
        }

        protected void ShowReturnHideDead()
        {
            ObjectUtil.SetActive(_btnReturn, true);
            ObjectUtil.SetActive(_btnDead, false);
        }

        protected override void KillTweens()
        {
            SoundManager.Instance.AmbMute = false;
            SoundManager.Instance.SndMute = false;
        }

        protected void MuteAllAudio()
        {
            SoundManager.Instance.MuteAllSfx(false);
            SoundManager.Instance.MuteAllSfx(false);
        }
        #endregion

        #region private
        /// <summary>
        /// This is ShowLoading's fade callback. It releases the flow, gets or creates the loaded
        /// title object and then closes this screen.
        /// </summary>
        void RefreshLoadedTitle()
        {
            GameFlow.Release();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            Close();
        }
        /// <summary>
        /// This body is the same as CloseAndReturn. It releases only on H5 and sets the new-town
        /// flag to true before saving, while CloseWithoutSave passes false.
        /// </summary>
        void CloseWithResult()
        {
            if (GameFlow.IsH5) GameFlow.Release();
            GameFlow.SetNewTown(true);
            GameState.SaveGame();
        }
        void CloseWithoutSave()
        {
            if (GameFlow.IsH5) GameFlow.Release();
            GameFlow.SetNewTown(false);
            GameState.SaveGame();
        }
        void RefreshAndClose()
        {
            GameFlow.Release();
            GameState.SaveGame();
        }
        void DestroyWhenLoaded()
        {
            GameFlow.Release();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            // This differs from RefreshLoadedTitle only in ending with ui_destroy instead of
            // Close.
            ui_destroy();
        }
        void CloseDialog()
        {
            GameFlow.Release();
            GameState.SaveGame();
        }
        void CloseAndSave()
        {
            GameFlow.Release();
            // This callback releases the flow and clears the room, then DestroySelf removes the
            // screen.
            GameFlow.ClearRoom();
            DestroySelf();
        }
        void CloseAndReturn()
        {
            if (GameFlow.IsH5) GameFlow.Release();
            GameFlow.SetNewTown(true);
            GameState.SaveGame();
        }
        #endregion
    }

}
