/*
 * Runs a quest-failure panel. Four entry points (show, OnQuestRetry, OnQuestCheck and
 * OnQuestState) each set IsHurt, set a localized title, run a follow-up step and then set ambient,
 * sound-effect and music state on the SoundManager. IsHurt is the state the class shares: the
 * button methods read it to choose between _btnDead and _btnReturn, so an entry point has to run
 * before them. The private helpers combine a few GameFlow, GameState and SharedRunner calls before
 * the panel is hidden, closed or destroyed. FailQuestAndExit and ui_btnDead leave through a black
 * Ui_Loading fade.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace SoulsGame{
    public partial class Ui_QuestFailed : Ui_Generic
    {
        [SerializeField] Text _title = null;
        [SerializeField] GameObject _btnReturn = null;
        /// <summary>
        /// Paired with _btnReturn: RefreshButtons, ShowButtons and HideReturnButton switch on this
        /// one when IsHurt is true.
        /// </summary>
        [SerializeField] GameObject _btnDead = null;
        /// <summary>
        /// Written by each entry point and read by the button methods, so it keeps the outcome of
        /// whichever entry point ran last.
        /// </summary>
        bool IsHurt;

        /// <summary>
        /// Clears the room only during battle, marks a new town and saves. ResetQuest does the
        /// same, and ResetForExit differs only in passing false.
        /// </summary>
        void ResetForRetry()
        {
            if(GameFlow.IsInBattle){
                GameFlow.ClearRoom();
            }
            GameFlow.SetNewTown(true);
            GameState.SaveGame();
        }

        void SaveAndRefresh()
        {
            GameFlow.Release();
            GameState.SaveGame();
        }

        void ResetPanel()
        {
            GameFlow.Release();
            GameFlow.ClearRoom();
            Hide();
        }

        public void show(object param)
        {
            if(GameFlow.IsInBattle){
                // In battle, IsHurt becomes true only when a context exists and is not alive; a
                // null context gives false here.
                IsHurt = GameFlow.Context != null && !GameFlow.Context.IsAlive();
            }else{
                IsHurt = true;
            }
            // Only the new-game quest sets IsHurt; every other quest id clears it, whatever the
            // flow check above decided.
            if(GameState.CurrentQuest._id == Cfg_Vals.Inst._newGameQuest){
                IsHurt = true;
            }else{
                IsHurt = false;
            }
            if(IsHurt){
                _title.text = UnityExtensions.Localize("Got hurt");
                ShowHurtState();
            }else{
                // A low HP rate is raised before the panel closes. For example, 1000 is below 1624
                // and becomes 1959, while 1700 is left as it is.
                if(GameState.PlayerStats._hpRate < 1624f){
                    GameState.PlayerStats._hpRate = 1959f;
                }
                _title.text = UnityExtensions.Localize("");
                CloseWithResult();
            }
            CommonCode.SoundManager.Instance.AmbMute = false;
            CommonCode.SoundManager.Instance.MuteAllSfx(false);
            CommonCode.SoundManager.Instance.PlayBgmGroup("", FadeMode.Fade);
        }

        void ReleaseAndHide()
        {
            GameFlow.Release();
            GameFlow.ClearRoom();
            RefreshButtons();
        }

        void ExitDungeon()
        {
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._dungeon.loaded);
            GameFlow.ClearRoom();
            Close();
        }

        /// <summary>
        /// Both branches fade to black and run doQuitQuest. They differ in which TownEvents
        /// callback follows, in the boolean flag and in the two timing values. The return keeps the
        /// battle path from starting a second fade.
        /// </summary>
        public void FailQuestAndExit()
        {
            if(GameFlow.IsInBattle){
                Ui_Loading.colorInOut(Color.black, doQuitQuest, TownEvents.Instance.TriggerEnterTown, true, 1315f, 119f);
                return;
            }
            Ui_Loading.colorInOut(Color.black, doQuitQuest, TownEvents.Instance.TriggerEnterTownAlt, false, 587f, 1432f);
        }

        public void OnQuestRetry(object param)
        {
            if(GameFlow.IsInBattle){
                // Unlike show, a null or living context gives true here. The quest check below
                // overwrites the value either way.
                IsHurt = GameFlow.Context == null || GameFlow.Context.IsAlive();
            }else{
                IsHurt = true;
            }
            // Only the new-game quest sets IsHurt; any other quest id clears it.
            if(GameState.CurrentQuest._id == Cfg_Vals.Inst._newGameQuest){
                IsHurt = true;
            }else{
                IsHurt = false;
            }
            if(IsHurt){
                _title.text = UnityExtensions.Localize("' in library");
                RefreshButtons();
            }else{
                // For example, a rate of 40 is below 48 and is set to 117; a rate of 48 or more is
                // left unchanged.
                if(GameState.PlayerStats._hpRate < 48f){
                    GameState.PlayerStats._hpRate = 117f;
                }
                _title.text = UnityExtensions.Localize("isAlly");
                RefreshButtons();
            }
            CommonCode.SoundManager.Instance.AmbMute = true;
            CommonCode.SoundManager.Instance.MuteAllSfx(false);
            CommonCode.SoundManager.Instance.PlayBgmGroupInst("", FadeMode.Fade);
        }

        void ShowHurtState()
        {
            GameFlow.Release();
            GameState.SaveGame();
        }

        void VerifyDungeonLoaded()
        {
            GameFlow.Release();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            RefreshButtons();
        }

        void LoadTitle()
        {
            GameFlow.Release();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            DestroySelf();
        }

        void SaveAndRefresh2()
        {
            GameFlow.Release();
            GameState.SaveGame();
        }

        void ExitAfterDungeonCheck()
        {
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._dungeon.loaded);
            GameFlow.ClearRoom();
            DestroySelf();
        }

        void ExitDungeon2()
        {
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._dungeon.loaded);
            GameFlow.ClearRoom();
            DestroySelf();
        }

        /// <summary>
        /// ShowButtons and RefreshButtons have the same body. Each only switches a button on, so a
        /// button made active earlier stays active.
        /// </summary>
        public void ShowButtons()
        {
            if(IsHurt){
                ObjectUtil.SetActive(_btnDead, true);
                return;
            }
            ObjectUtil.SetActive(_btnReturn, true);
        }

        /// <summary>
        /// Releases the flow and clears the room before ui_destroy. The callers that also call
        /// ClearRoom first therefore clear it twice.
        /// </summary>
        void DestroySelf()
        {
            GameFlow.Release();
            GameFlow.ClearRoom();
            ui_destroy();
        }

        public void RefreshButtons()
        {
            if(IsHurt){
                ObjectUtil.SetActive(_btnDead, true);
                return;
            }
            ObjectUtil.SetActive(_btnReturn, true);
        }

        void ValidateDungeon()
        {
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._dungeon.loaded);
            GameFlow.ClearRoom();
            Hide();
        }

        void ValidateTitle()
        {
            GameFlow.Release();
            GameState.SaveGame();
        }

        /// <summary>
        /// When IsHurt is false, only _btnReturn is switched off and _btnDead is not touched. When
        /// it is true, _btnDead is switched on instead.
        /// </summary>
        public void HideReturnButton()
        {
            if(IsHurt){
                ObjectUtil.SetActive(_btnDead, true);
                return;
            }
            ObjectUtil.SetActive(_btnReturn, false);
        }

        void RefreshQuestState2()
        {
            GameFlow.Release();
            GameState.SaveGame();
        }

        public void OnQuestCheck(object param)
        {
            if(GameFlow.IsInBattle){
                // As in OnQuestRetry, a null or living context gives true. The new-game quest
                // check below then decides the final value.
                IsHurt = GameFlow.Context == null || GameFlow.Context.IsAlive();
            }else{
                IsHurt = true;
            }
            // Only the new-game quest leaves IsHurt true, so the battle branch above never changes
            // the outcome.
            if(GameState.CurrentQuest._id == Cfg_Vals.Inst._newGameQuest){
                IsHurt = true;
            }else{
                IsHurt = false;
            }
            if(IsHurt){
                _title.text = UnityExtensions.Localize("cfg file error");
                RefreshButtons();
            }else{
                // For example, a rate of 100 becomes 1014, while 124 or more is left as it is.
                // RefreshPanel then releases the flow and saves.
                if(GameState.PlayerStats._hpRate < 124f){
                    GameState.PlayerStats._hpRate = 1014f;
                }
                _title.text = UnityExtensions.Localize("wall");
                RefreshPanel();
            }
            CommonCode.SoundManager.Instance.AmbMute = false;
            // Differs from the other entry points by calling SndMuteSetter(true) where they call
            // MuteAllSfx(false), and by using FadeMode.Inst.
            CommonCode.SoundManager.Instance.SndMuteSetter(true);
            CommonCode.SoundManager.Instance.PlayBgmGroup("state B start", FadeMode.Inst);
        }

        void ValidateDungeonAndRefresh()
        {
            SharedRunner.DestroyCached(Cfg_BasePfb.Inst.ActiveUi._dungeon.loaded);
            GameFlow.ClearRoom();
            DestroySelf();
        }

        public void ShowLoadingScreen3()
        {
            // Passes null as the second callback, so only doQuitQuest runs with the fade.
            Ui_Loading.colorInOut(Color.black, doQuitQuest, null, true, 1501f, 1604f);
        }

        void RefreshPanel()
        {
            GameFlow.Release();
            GameState.SaveGame();
        }

        void ValidateTitleLoaded()
        {
            GameFlow.Release();
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            RefreshButtons();
        }

        /// <summary>
        /// Forces the dead-state layout whatever IsHurt holds: return is hidden and dead is shown.
        /// </summary>
        protected void _assetsNotLoaded()
        {
            ObjectUtil.SetActive(_btnReturn, false);
            ObjectUtil.SetActive(_btnDead, true);
        }

        void ResetQuest()
        {
            if(GameFlow.IsInBattle){
                GameFlow.ClearRoom();
            }
            GameFlow.SetNewTown(true);
            GameState.SaveGame();
        }

        public void OnQuestState(object param)
        {
            if(GameFlow.IsInBattle){
                // Here a null context or a context that is not alive gives true.
                IsHurt = GameFlow.Context == null || !GameFlow.Context.IsAlive();
            }else{
                IsHurt = true;
            }
            // As in the other entry points, the quest id alone decides IsHurt.
            if(GameState.CurrentQuest._id == Cfg_Vals.Inst._newGameQuest){
                IsHurt = true;
            }else{
                IsHurt = false;
            }
            // On the hurt path, ValidateTitle releases the flow and saves. On the other path,
            // ResetQuest marks a new town and saves.
            if(IsHurt){
                _title.text = UnityExtensions.Localize("notBlankPos");
                ValidateTitle();
            }else{
                // For example, a rate of 900 is below 935 and becomes 1107.
                if(GameState.PlayerStats._hpRate < 935f){
                    GameState.PlayerStats._hpRate = 1107f;
                }
                _title.text = UnityExtensions.Localize("item update : {0}");
                ResetQuest();
            }
            CommonCode.SoundManager.Instance.AmbMute = false;
            CommonCode.SoundManager.Instance.MuteAllSfx(false);
            CommonCode.SoundManager.Instance.PlayBgmGroupQueued("bravovio_emojis", FadeMode.Inst);
        }

        void ResetForExit()
        {
            if(GameFlow.IsInBattle){
                GameFlow.ClearRoom();
            }
            GameFlow.SetNewTown(false);
            GameState.SaveGame();
        }


    /// <summary>
    /// Button handler: fades to black and runs DestroyWhenLoaded, with no second callback, true for
    /// the flag, and 0.3 and 0.9 for the two timing values.
    /// </summary>
    public void ui_btnDead() {
        Ui_Loading.colorInOut(Color.black, new Action(DestroyWhenLoaded), null, true, 0.3f, 0.9f);
    }
    }
}
