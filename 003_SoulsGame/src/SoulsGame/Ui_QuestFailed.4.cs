using UnityEngine;
using CommonCode;


namespace SoulsGame
{

    public partial class Ui_QuestFailed : Ui_Generic
    {
        #region public
        public override void init(object o)
        {
            if (GameContext.IsH5) IsHurt = GameContext.Context == null || !GameContext.Context.IsShown;
            else IsHurt = false;
            // The new-game quest counts as a death; any other quest is a plain failure.
            if (SaveStore.CurrentQuest._id == Cfg_Vals.Inst._newGameQuest) IsHurt = true;
            else IsHurt = false;
            if (IsHurt)
            {
                _title.text = GameUtil.Localize("ui_questFail_dead");
                RefreshPanel();
            }
            else
            {
                // A plain failure must not leave the hero at zero health: a rate of 0 becomes
                // 0.01, while 0.5 is left as is.
                if (SaveStore.CurrentSave._hpRate < 0.01f) SaveStore.CurrentSave._hpRate = 0.01f;
                _title.text = GameUtil.Localize("ui_questFail_quest");
                ResetPanelState();
            }
            // These three audio changes are undone by KillTweens, which clears both flags.
            SoundManager.Current.ReadyPlayBgm = true;
            SoundManager.Current.SoundMuted = true;
            SoundManager.Current.changeBgm("fail", SoundKeys.Inst);
        }

        /// <summary>
        /// The dead button is shown on death; otherwise only the return button is hidden and the
        /// dead button keeps its state.
        /// </summary>
        public void UpdateButtons2()
        {
            if (IsHurt)
            {
                ObjectUtil.SetActive(_btnDead, true);
                return;
            }
            ObjectUtil.SetActive(_btnReturn, false);
        }

        public void FadeToTown()
        {
            if (GameContext.IsH5)
            {
                Ui_Loading.StartFade(Color.black, ReturnToTitle2, TownEvents.Instance.TriggerEnterTown, true, 1406f, 1633f);
                return;
            }
            Ui_Loading.BeginColorInFade(Color.black, ShowDungeonLoaded, TownEvents.Instance.TriggerEnterTownAlt, true, 1430f, 315f);
        }

        public void ShowLoading()
        {
            Ui_Loading.ShowWithCallbacks(Color.black, RefreshLoadedTitle, null, true, 1003f, 364f);
        }

        public void ReturnToTitle()
        {
            Ui_Loading.ShowFade(Color.black, VerifyDungeonLoaded, null, true, 761f, 1666f);
        }

        /// <summary>
        /// Unlike UpdateButtons2, the non-death path shows the return button.
        /// </summary>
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
        protected override void ShowReturnButton2()
        {
            ObjectUtil.SetActive(_btnReturn, true);
            ObjectUtil.SetActive(_btnDead, false);
        }

        /// <summary>
        /// Both buttons start hidden so that only the path chosen in init shows one.
        /// </summary>
        protected override void OnSetupBase()
        {
            ObjectUtil.SetActive(_btnReturn, false);
            ObjectUtil.SetActive(_btnDead, false);
        }

        protected override void ResetAudioState()
        {
            SoundManager.Get().ReadyPlayBgm = false;
            SoundManager.Shared().SetBgmPaused(false);
        }

        protected override void ShowReturnHideDead()
        {
            ObjectUtil.SetActive(_btnReturn, true);
            ObjectUtil.SetActive(_btnDead, false);
        }

        protected override void KillTweens()
        {
            SoundManager.Current.ReadyPlayBgm = false;
            SoundManager.Current.SoundMuted = false;
        }

        protected override void MuteAllAudio()
        {
            SoundManager.GetInstance().SetVoiceMuted(false);
            SoundManager.Shared().MuteAllSfx(false);
        }
        #endregion

        #region private
        void RefreshLoadedTitle()
        {
            GameContext.BeginReturn();
            CardDispatcher.GetOrCreate(Cfg_BasePfb.GetInstance().GetActiveUi()._title.loaded);
            Close();
        }
        /// <summary>
        /// Differs from CloseWithoutSave only in the ready flag passed before saving.
        /// </summary>
        void CloseWithResult()
        {
            if (GameContext.IsH5) GameContext.Reload();
            GameContext.SetReady(true);
            SaveStore.SaveGame();
        }
        void CloseWithoutSave()
        {
            if (GameContext.IsH5) GameContext.Reload();
            GameContext.SetReady(false);
            SaveStore.SaveGame();
        }
        void RefreshAndClose()
        {
            GameContext.Release();
            SaveStore.SaveGame();
        }
        /// <summary>
        /// Same steps as RefreshLoadedTitle, but the panel is destroyed rather than closed.
        /// </summary>
        void DestroyWhenLoaded()
        {
            GameContext.BeginReturn();
            CardDispatcher.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ui_destroy();
        }
        void CloseDialog()
        {
            GameContext.Release();
            SaveStore.SaveGame();
        }
        void CloseAndSave()
        {
            GameContext.BeginReturn();
            GameContext.Dispose2();
            FinishClose();
        }
        void CloseAndReturn()
        {
            if (GameContext.IsH5) GameContext.Reload();
            GameContext.SetReady(true);
            SaveStore.SaveGame();
        }
        #endregion
    }

}
