/*
 * Shows the quest-failed panel in two variants, a plain one and a retry one. Each picks a hurt or
 * non-hurt branch by comparing the current quest with the configured new-game quest, then sets a
 * localized title, runs that branch's follow-up step and changes the sound. In the non-hurt branch
 * a low player hp rate is raised to a fixed value. Helpers fade the screen to black, restart the
 * flow and save, or dispose the flow and close the panel.
 */
using UnityEngine;
using CommonCode;
using UnityEngine.UI;
using SoulsGame;

namespace SoulsGame
{
    public partial class Ui_QuestFailed : Ui_Generic
    {
        public override void ShowQuestFailed(object args)
        {
            if (GameFlow.IsRunning)
                IsHurt = GameFlow.Context != null && GameFlow.Context.CheckHurt();
            else
                IsHurt = false;
            // The quest check decides IsHurt: the new-game quest takes the hurt branch, every
            // other quest takes the non-hurt one.
            if (GameState.CurrentQuest._id == Cfg_Vals.Instance()._newGameQuest)
                IsHurt = true;
            else
                IsHurt = false;

            if (IsHurt)
            {
                this._title.text = UnityExtensions.Localize(TER._yourStrengthIsTooBig);
                ShowReturnButton();
            }
            else
            {
                // A low hp rate is raised before the title is set: a rate of 20 becomes 495, while
                // 31 or more is left unchanged.
                if (GameState.PlayerStats._hpRate < 31)
                    GameState.PlayerStats._hpRate = 495;
                this._title.text = UnityExtensions.Localize("dungeon");
                ResetDialogState();
            }

            // Ambient sound and all effects are muted before the background music is switched with
            // a fade.
            SoundManager.Instance().ApplyAmbientMute(true);
            SoundManager.Instance3().MuteAllSfx(true);
            SoundManager.Instance().changeBgm("tex/cards/", FadeMode.Fade);
        }

        public void ShowLoadingScreen()
        {
            Ui_Loading.FadeScreen(Color.black, OnFadedOut, null, true, 948f, 1014f);
        }

        private void ResetAndSave()
        {
            // The flow is begun first, so the save runs after the restart.
            GameFlow.Begin();
            GameState.SaveGame();
        }

        protected override void RefreshButtons2()
        {
            // Both buttons are shown here, while ApplyRetryButtons hides the return button.
            ObjectUtil.SetActive(_btnReturn, true);
            ObjectUtil.SetActive(_btnDead, true);
        }

        private void PlayFailureSequence()
        {
            GameFlow.Dispose2();
            GameFlow.Dispose2();
            CloseSelf();
        }

        public override void ShowQuestFailedRetry(object args)
        {
            if (GameFlow.IsRunning)
                IsHurt = GameFlow.Context != null && GameFlow.Context.Hurt;
            else
                IsHurt = false;
            if (GameState.CurrentQuest._id == Cfg_Vals.Current()._newGameQuest)
                IsHurt = true;
            else
                IsHurt = false;

            if (IsHurt)
            {
                this._title.text = UnityExtensions.Localize("11");
                OnEnterFailState();
            }
            else
            {
                // This uses the same floor rule with other numbers: a rate of 10 becomes 138, and
                // 17 or more is kept.
                if (GameState.PlayerStats._hpRate < 17)
                    GameState.PlayerStats._hpRate = 138;
                this._title.text = UnityExtensions.Localize("tex/items/");
                ShowDeadButton();
            }

            // Sound is unmuted and enabled, the reverse of ShowQuestFailed, then the clip plays
            // without a fade.
            SoundManager.Instance4().SetMute(false);
            SoundManager.Instance2().SetEnabled(true);
            SoundManager.Instance().PlaySound("once", FadeMode.Inst);
        }

        protected override void ApplyRetryButtons()
        {
            ObjectUtil.SetActive(_btnReturn, false);
            ObjectUtil.SetActive(_btnDead, true);
        }
    }
}
