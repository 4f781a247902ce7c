/*
 * Drives a treasure-chest panel. OnShow clones one chest widget per configured slot from the quest
 * it is given, and stores the quest and the chosen chest config on each widget as a tuple in
 * ChestData. Button handlers read that tuple back. Crush-style handlers toggle the chest, play the
 * crush sound and ask CardDraw.GrantChestLoot for loot. Dispatch-style handlers wrap the chest in
 * a ChestOpenContext and hand its lock level and completion callback to CardDraw.Dispatch. The
 * Try* methods show a message box while any chest is still active; otherwise they go straight to a
 * black fade that tears the panel down and resumes the game.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Treasure : Ui_Generic
    {
        /// <summary>
        /// Passes OnDisableCleanup and GameFlow.ResumeGame as the fade's two callbacks, so cleanup
        /// and resuming both hang off the transition rather than running here.
        /// </summary>
        private void PlayCleanupTransition()
        {
            Ui_Loading.PlayTransitionCustom(Color.black, new Action(OnDisableCleanup), new Action(GameFlow.ResumeGame), false, 1740f, 1615f);
        }
        /// <summary>
        /// The context object is what lets the later OnOpenComplete callback reach this chest and
        /// both configs. The cast on ChestData expects the (Json_Quest, Ui_Treasure_ChestCfg) tuple
        /// stored in OnShow; any other boxed value makes the cast throw.
        /// </summary>
        public void ShowChestEditMode(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            // Disabled here, whereas ShowRewardObtained, ShowChestNotice and ShowKillReward enable
            // the secondary button before dispatching.
            context.chest.SecondaryButton.interactable = false;
            var (quest, cfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
            context.questCfg = quest;
            context.chestCfg = cfg;
            // Dispatch gets a message plus a tuple of the chest's lock level and the context's
            // completion callback.
            CardDraw.Dispatch(" is still in edit mode. Please fix.Building overhead will be significant.", (context.chestCfg._lockLv, new Action(context.OnOpenComplete)));
        }
        /// <summary>
        /// Clones the prototype under the prototype's own parent, so the copy sits beside it in the
        /// hierarchy, and activates the copy before returning it.
        /// </summary>
        private Ui_Treasure_chest CreateActiveChest()
        {
            Ui_Treasure_chest chest = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(chest.gameObject, true);
            return chest;
        }
        private void PlayLoadingTransition()
        {
            Ui_Loading.FadeInWithCallbacks(Color.black, new Action(OnLoadingFaded), new Action(GameFlow.ResumeGame), true, 187f, 1794f);
        }
        /// <summary>
        /// Disposes through GameFlow.Dispose2 first, then despawns this panel's game object.
        /// </summary>
        private void ResetChestView()
        {
            GameFlow.Dispose2();
            ObjectUtil.Despawn(gameObject);
        }
        public void ShowRewardObtained(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            // Enabled here, unlike ShowChestEditMode and ShowOverlayBlocked.
            context.chest.SecondaryButton.interactable = true;
            var (quest, cfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
            context.questCfg = quest;
            context.chestCfg = cfg;
            CardDraw.Dispatch("Got item", (context.chestCfg._lockLv, new Action(context.OnOpenComplete)));
        }
        private Ui_Treasure_chest CreateActiveChest2()
        {
            var chest = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(chest.gameObject, true);
            return chest;
        }
        private void OnDisableRewardView()
        {
            GameFlow.Dispose2();
            ObjectUtil.Despawn(gameObject);
        }
        /// <summary>
        /// Same cloning as CreateActiveChest, but the copy starts inactive; a handler such as
        /// OpenChestWithSound activates it later.
        /// </summary>
        private Ui_Treasure_chest CreateHiddenChest2()
        {
            var chest = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(chest.gameObject, false);
            return chest;
        }
        private Ui_Treasure_chest CreateActiveChest3()
        {
            var chest = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(chest.gameObject, true);
            return chest;
        }
        /// <summary>
        /// List.Find returns the first chest for which PredicateCache.Instance.IsActive holds. The
        /// predicate is built only on first use and cached in ActiveFilter, so later calls reuse
        /// the same delegate. With an empty list Find returns null and the transition runs
        /// directly.
        /// </summary>
        public void TryShowGuide()
        {
            if (chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = new Predicate<Ui_Treasure_chest>(PredicateCache.Instance.IsActive))) != null)
            {
                // ShowLoadingChestOpen is the box's confirm callback, so the chest-open path
                // continues only through the dialog.
                CardDraw.ShowMessageBox("guide_2", "self", null, false, new Action(ShowLoadingChestOpen), null);
                return;
            }
            PlayLoadingTransition();
        }
        private void PlayCloseTransition()
        {
            Ui_Loading.FadeOutWithCallbacks(Color.black, new Action(ClosePanel), new Action(GameFlow.ResumeGame), true, 1300f, 1797f);
        }
        /// <summary>
        /// Activates the chest before granting loot. The roll count is the configured value plus
        /// one; for example, a configured 2 passes 3 to GrantChestLoot.
        /// </summary>
        public void OpenChestWithSound(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.GetInst().Sound._crushChest.rResName, 1052f, 1878f);
            var (quest, cfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int currTimes = UnityExtensions.GetValue(Cfg_Vals.GetInst()._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(quest, cfg._chestLv, currTimes, 1790f);
        }
        private Ui_Treasure_chest CreateHiddenChest()
        {
            var chest = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(chest.gameObject, false);
            return chest;
        }
        /// <summary>
        /// Same context-and-dispatch pattern as ShowChestEditMode, with the secondary button
        /// disabled.
        /// </summary>
        public void ShowOverlayBlocked(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = false;
            var (quest, cfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
            context.questCfg = quest;
            context.chestCfg = cfg;
            CardDraw.Dispatch("_overlay", (context.chestCfg._lockLv, new Action(context.OnOpenComplete)));
        }
        /// <summary>
        /// ActionButton on every created chest is enabled only when GameState reports a positive
        /// pack count. If max is zero or less, no chests are created. Because data is read with
        /// "as", anything that is not a Json_Quest leaves quest null, and quest._chest then throws.
        /// </summary>
        public override void OnShow(object data)
        {
            bool anyNew = GameState.GetPackCount(" of ") > 0;

            int max = UnityExtensions.GetValue(Cfg_Vals.Inst._treasureChestNum) + 0;
            Json_Quest quest = data as Json_Quest;
            (string, int)[] arrChestIdAndLv = UnityExtensions.SplitPairs(quest._chest, '\uFFFD');
            for (int lv = 0; lv < max; lv++)
            {
                var slot = new ChestSlot();
                // Every iteration reads the pair at index 0, so each slot is built from the same
                // first entry of the split list.
                slot.chestLv = UnityExtensions.GetAt<string>(arrChestIdAndLv, 0).Item1;
                // A fresh ChestSlot holds the level, and its MatchesLevel method serves as the
                // search predicate. If nothing matches, _chestCfgs[0] is used, which requires at
                // least one config.
                Ui_Treasure_ChestCfg cfg = UnityExtensions.FindKeyVal<Ui_Treasure_ChestCfg>(_chestCfgs, new Func<Ui_Treasure_ChestCfg, bool>(slot.MatchesLevel));
                if (cfg == null)
                    cfg = _chestCfgs[0];
                Ui_Treasure_chest chest = CreateChest();
                chest.Icon.texture = (Texture)UnityExtensions.GetTexture(cfg._iconName, "wall", false);
                chest.Label.text = UnityExtensions.Localize(cfg._msg);
                // This tuple is what every handler in the panel casts back out of ChestData.
                chest.ChestData = (quest, cfg);
                chest.ActionButton.interactable = anyNew;
            }
        }
        /// <summary>
        /// Like OpenChestWithSound, but the roll count is the configured value unchanged; a
        /// configured 2 passes 2.
        /// </summary>
        public void OpenChestVariant(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.GetCached().Sound._crushChest.rResName, 1453f, 1560f);
            var (quest, cfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int currTimes = UnityExtensions.GetValue(Cfg_Vals.GetCached()._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(quest, cfg._chestLv, currTimes, 1348f);
        }
        /// <summary>
        /// Same active-chest check as TryShowGuide. The dialog leads to OnLibraryBossConfirmed, and
        /// the fallback is PlayExitTransition.
        /// </summary>
        public void TryShowLibraryBoss()
        {
            if (chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = new Predicate<Ui_Treasure_chest>(PredicateCache.Instance.IsActive))) != null)
            {
                CardDraw.ShowMessageBox("' in library", "boss", null, false, new Action(OnLibraryBossConfirmed), null);
                return;
            }
            PlayExitTransition();
        }
        /// <summary>
        /// Activates the prototype itself, not a clone.
        /// </summary>
        protected override void ShowProto()
        {
            ObjectUtil.SetActive(_chestProto.gameObject, true);
        }
        /// <summary>
        /// Hides the chest instead of showing it, then grants loot with the configured roll count
        /// unchanged.
        /// </summary>
        public void PlayChestCloseSequence(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.GetLoaded().Sound._crushChest.rResName, 1772f, 166f);
            var (quest, cfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int currTimes = UnityExtensions.GetValue(Cfg_Vals.GetLoaded()._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(quest, cfg._chestLv, currTimes, 438f);
        }
        /// <summary>
        /// Enables the secondary button, then dispatches like the other context-based handlers.
        /// </summary>
        public void ShowChestNotice(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = true;
            var (quest, cfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
            context.questCfg = quest;
            context.chestCfg = cfg;
            CardDraw.Dispatch("\u0008", (context.chestCfg._lockLv, new Action(context.OnOpenComplete)));
        }
        /// <summary>
        /// Hides the clicked chest, plays the crush sound, and grants loot at the chest's level
        /// with the configured roll count plus one; for example, 4 becomes 5.
        /// </summary>
        public void ui_btnCrush(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._crushChest.rResName, -1f, 1f);
            var (quest, cfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int currTimes = UnityExtensions.GetValue(Cfg_Vals.Inst._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(quest, cfg._chestLv, currTimes, 0.35f);
        }
        private void PlayGuideTransition()
        {
            Ui_Loading.StartFade(Color.black, new Action(ReleaseChestView), new Action(GameFlow.ResumeGame), true, 1847f, 1513f);
        }
        /// <summary>
        /// Same check pattern. The dialog leads to OnBgHintConfirmed, and the fallback is
        /// ShowEnterTransition.
        /// </summary>
        public void TryShowBgHint()
        {
            if (chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = new Predicate<Ui_Treasure_chest>(PredicateCache.Instance.IsActive))) != null)
            {
                CardDraw.ShowMessageBox("{0}_{1}:{2}", "_Bg", null, false, new Action(OnBgHintConfirmed), null);
                return;
            }
            ShowEnterTransition();
        }
        private void PlayBossTransition()
        {
            Ui_Loading.FadeOutWithCallbacks(Color.black, new Action(OnBossFaded), new Action(GameFlow.ResumeGame), true, 22f, 889f);
        }
        private void PlayLibraryTransition()
        {
            Ui_Loading.FadeOutWithCallbacks(Color.black, new Action(ExitWindow), new Action(GameFlow.ResumeGame), true, 1493f, 822f);
        }
        private void PlayRewardTransition()
        {
            Ui_Loading.StartFade(Color.black, new Action(ResetRewardView), new Action(GameFlow.ResumeGame), false, 13f, 374f);
        }
        /// <summary>
        /// The dialog leads to OnConfigErrorConfirmed, and the fallback is PlayExitTransition,
        /// shared with TryShowLibraryBoss.
        /// </summary>
        public void TryShowConfigError()
        {
            if (chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = new Predicate<Ui_Treasure_chest>(PredicateCache.Instance.IsActive))) != null)
            {
                CardDraw.ShowMessageBox("cfg file error", "pfb/skills/", null, false, new Action(OnConfigErrorConfirmed), null);
                return;
            }
            PlayExitTransition();
        }
        public void ShowChestCommand(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = false;
            var (quest, cfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
            context.questCfg = quest;
            context.chestCfg = cfg;
            CardDraw.Dispatch("no cmdType : ", (context.chestCfg._lockLv, new Action(context.OnOpenComplete)));
        }
        /// <summary>
        /// Unlike the other Try* methods, this passes true as the message box's fourth argument.
        /// The fallback is ShowIdleLoading instead of a fade.
        /// </summary>
        public void TryShowLevelHint()
        {
            if (chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = new Predicate<Ui_Treasure_chest>(PredicateCache.Instance.IsActive))) != null)
            {
                CardDraw.ShowMessageBox("Ⅴ", "ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.", null, true, new Action(ShowLoadingChestOpen), null);
                return;
            }
            ShowIdleLoading();
        }
        /// <summary>
        /// Enables the secondary button, then dispatches with the chest's lock level and the
        /// context callback.
        /// </summary>
        public void ShowKillReward(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = true;
            var (quest, cfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
            context.questCfg = quest;
            context.chestCfg = cfg;
            CardDraw.Dispatch("kill", (context.chestCfg._lockLv, new Action(context.OnOpenComplete)));
        }
        private void PlayTreasureTransition()
        {
            Ui_Loading.PlayFade(Color.black, new Action(ResetFloorView), new Action(GameFlow.ResumeGame), true, 1245f, 1591f);
        }
        /// <summary>
        /// Same teardown order as ResetChestView and OnDisableRewardView: dispose through GameFlow,
        /// then despawn this panel's game object.
        /// </summary>
        private void ResetRewardView()
        {
            GameFlow.Dispose2();
            ObjectUtil.Despawn(gameObject);
        }
    }
}
