/*
 * Builds the quest-failed panel on top of Ui_Generic: SetupQuestData decides IsHurt, sets the
 * title, refreshes quest state or hides the dialog, and switches to the tip music, while the
 * button hooks show return, dead or both buttons.
 */
namespace SoulsGame {
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class Ui_QuestFailed : Ui_Generic {
    protected override void ShowButtons() {
        ObjectUtil.SetActive(_btnReturn, true);
        ObjectUtil.SetActive(_btnDead, true);
    }

    /// <summary>
    /// Shows one button on fade-in, the dead button when IsHurt and otherwise the return button,
    /// and hides neither.
    /// </summary>
    public void ui_btnFadeIn() {
        if (IsHurt) {
            ObjectUtil.SetActive(_btnDead, true);
            return;
        }
        ObjectUtil.SetActive(_btnReturn, true);
    }


    protected override void ShowDeadButtonOnly() {
        ObjectUtil.SetActive(_btnReturn, false);
        ObjectUtil.SetActive(_btnDead, true);
    }

    protected override void RestoreSound() {
        CommonCode.SoundManager.GetMusicInstance().SetMusicMuted(false);
        CommonCode.SoundManager.GetSfxInstance().ApplySoundMute(false);
    }

    public override void SetupQuestData(object data) {
        if (GameFlow.IsInBattle) {
            IsHurt = GameFlow.Context == null || !GameFlow.Context.IsAlive;
        }
        else {
            IsHurt = true;
        }
        // This comparison alone sets the IsHurt used below, making it true exactly when the
        // current quest is the configured new-game quest.
        if (GameState.CurrentQuest._id == Cfg_Vals.GetInstance()._newGameQuest) {
            IsHurt = true;
        }
        else {
            IsHurt = false;
        }
        if (IsHurt) {
            _title.text = UnityExtensions.Localize("relic0");
            RefreshQuestState();
        }
        else {
            // Raises a low health rate, so 10 becomes 88 while 15 stays 15.
            if (GameState.PlayerStats._hpRate < 15f) {
                GameState.PlayerStats._hpRate = 88f;
            }
            _title.text = UnityExtensions.Localize("bt");
            SetDialogInactive();
        }
        CommonCode.SoundManager.GetSharedInstance().SetAmbientMuted(true);
        CommonCode.SoundManager.GetMusicInstance().SetMusicPaused(true);
        CommonCode.SoundManager.GetInstance().PlayMusic("showTip", FadeMode.Fade);
    }

    protected override void EnableButtons() {
        ObjectUtil.SetActive(_btnReturn, true);
        ObjectUtil.SetActive(_btnDead, true);
    }

    /// <summary>
    /// Passes true to both calls, muting ambient and UI sound.
    /// </summary>
    protected override void UnmuteSoundOnShow() {
        CommonCode.SoundManager.GetSfxInstance().ApplyAmbientMute(true);
        CommonCode.SoundManager.GetUiInstance().SndMute(true);
    }
}
}
