/*
 * Fills a treasure panel with chest widgets cloned from a prototype and handles what happens when
 * those chests are used. vf_setPnl and PrayStateUpdate22 read a Json_Quest and create the
 * configured number of chests. Each chest stores its quest and chest config as a tuple in
 * ChestData and gets its action button enabled only while packs remain. The Request methods for a
 * single chest pass that chest's lock level and a ChestOpenContext callback to CardDraw.Dispatch.
 * The On handlers toggle the chest, play a sound and grant loot, and some of them also spend a
 * pack and refresh every button. The remaining Request methods show a message box first whenever
 * any chest passes the active filter.
 */
using System;
using UnityEngine;

namespace SoulsGame {
    public partial class Ui_Treasure: Ui_Generic {

        /// <summary>
        /// Disables the chest's secondary button before dispatching, and nothing here turns it back
        /// on. The context holds the chest and both unpacked configs next to its OnOpenComplete
        /// callback.
        /// </summary>
        public void RequestChestUnlock(Ui_Treasure_chest chest) {
            ChestOpenContext context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = false;
            Action resolve;
            // ChestData is filled with this exact tuple by vf_setPnl or PrayStateUpdate22, so the
            // chest must have been set up by one of them first.
            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
            context.questCfg = questCfg;
            context.chestCfg = chestCfg;
            resolve = context.OnOpenComplete;
            // Dispatch receives the lock level and the callback as a single tuple.
            CardDraw.Dispatch("audio/cv/", new ValueTuple<int, Action>(context.chestCfg._lockLv, resolve));
        }

        public override void vf_setPnl(object data) {
            // Pack availability is read once, before the loop, so every chest created in this call
            // gets the same button state.
            bool hasPack = GameState.GetPackCount("") > 0;
            // If the configured count is zero or negative, the loop does not run and no chests are
            // created.
            int chestNum = UnityExtensions.ToInt(Cfg_Vals.Get()._treasureChestNum);
            // The `as` cast gives null for anything that is not a Json_Quest, and the next line
            // would then fail on quest._chest.
            Json_Quest quest = data as Json_Quest;
            (string, int)[] chestPairs = UnityExtensions.ParsePairs(quest._chest, unchecked((char)(-115)));
            for (int i = 0; i < chestNum; i++) {
                ChestSlot slot = new ChestSlot();
                // The string half of the picked pair becomes the slot's level, and MatchesLevel on
                // this slot is the predicate FindKeyVal uses on the next line.
                slot.chestLv = UnityExtensions.PickAt<string>(chestPairs, 1).Item1;
                Ui_Treasure_ChestCfg chestCfg = UnityExtensions.FindKeyVal<Ui_Treasure_ChestCfg>(_chestCfgs, slot.MatchesLevel);
                // Falls back to the first config when no level matches, so _chestCfgs must not
                // be empty.
                if (chestCfg == null) {
                    chestCfg = _chestCfgs[0];
                }
                // The clone is created first, then given its texture, label, data and button state
                // in that order.
                Ui_Treasure_chest chest = InstantiateChest();
                chest.Icon.texture = (Texture)UnityExtensions.GetTexture(chestCfg._iconName, "", false);
                chest.Label.text = UnityExtensions.Localize(chestCfg._msg);
                // The later On handlers and Request methods unpack this quest/config pair.
                chest.ChestData = (quest, chestCfg);
                chest.ActionButton.interactable = hasPack;
            }
        }

        /// <summary>
        /// Opening a chest hides it, grants loot using the config's draw count, spends one pack and
        /// then refreshes every chest's button from the new count.
        /// </summary>
        public void OnChestOpened(Ui_Treasure_chest chest) {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Get().Sound._openLock.rResName, 375F, 1370F);
            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int chestNum = UnityExtensions.ToInt(Cfg_Vals.Get2()._chestRandTimes);
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, chestNum, 1049F);
            // Each opening uses one pack. Afterwards, buttons stay enabled while the count is
            // above 0, so any remaining pack keeps them enabled.
            GameState.AddPack("objCards update : {0}", -1);
            // The count is read after the pack is deducted. For example, going from 1 pack to 0
            // disables every action button.
            bool isTrue = GameState.GetPackCount("<") > 0;
            // This loop also reaches chests that are already hidden, so a chest that is shown
            // again carries the current state.
            foreach (Ui_Treasure_chest objCards in chests) {
                objCards.ActionButton.interactable = isTrue;
            }
        }

        /// <summary>
        /// If any chest passes the active filter, PlayOpenTransition runs as the message box
        /// callback. If none does, PlayBossTransition runs at once.
        /// </summary>
        public void RequestRemoveBase() {
            // The filter delegate is created the first time it is needed and stored in a static
            // field, which every Request method here then reuses.
            if (chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = PredicateCache.Instance.IsActive)) != null) {
                CardDraw.ShowMessageBox("' in library", "移除据点", null, true, PlayOpenTransition, null);
                return;
            }
            PlayBossTransition();
        }

        /// <summary>
        /// Crushing hides the chest and grants loot, but it spends no pack and leaves the buttons
        /// unchanged.
        /// </summary>
        public void OnChestCrushed(Ui_Treasure_chest chest) {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Get2().Sound._crushChest.rResName, 1405F, 1100F);
            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int chestNum = UnityExtensions.ToInt(Cfg_Vals.Get3()._chestRandTimes);
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, chestNum, 318F);
        }

        /// <summary>
        /// The clone is parented next to the prototype and starts inactive.
        /// </summary>
        private Ui_Treasure_chest CreateHiddenChest() {
            Ui_Treasure_chest ret = UnityEngine.Object.Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(ret.gameObject, false);
            return ret;
        }

        /// <summary>
        /// Uses the same filter check as RequestRemoveBase, with ShowEnterTransition behind the
        /// message box and ApplyHitEffect as the direct path.
        /// </summary>
        public void RequestHitEffect() {
            if (chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = PredicateCache.Instance.IsActive)) != null) {
                CardDraw.ShowMessageBox("_g", "tex/fx/", null, false, ShowEnterTransition, null);
                return;
            }
            ApplyHitEffect();
        }

        private Ui_Treasure_chest CreateHiddenChest2() {
            Ui_Treasure_chest ret = UnityEngine.Object.Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(ret.gameObject, false);
            return ret;
        }

        /// <summary>
        /// Grants one draw more than the configured count. For example, a config value of 3 gives 4
        /// draws.
        /// </summary>
        public void OnChestCrushedExtra(Ui_Treasure_chest chest) {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Get().Sound._crushChest.rResName, 540F, 1071F);
            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int chestNum = UnityExtensions.ToInt(Cfg_Vals.Get4()._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, chestNum, 1139F);
        }

        /// <summary>
        /// Calls GameFlow.Dispose2 before destroying the panel's own GameObject.
        /// </summary>
        private void CloseView() {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        /// <summary>
        /// When a chest is active, ConfirmHitEffect follows the message box. Otherwise
        /// ShowLoadingScreen runs directly.
        /// </summary>
        public void RequestHitEffectDialog() {
            if (chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = PredicateCache.Instance.IsActive)) != null) {
                CardDraw.ShowMessageBox("hit", "pfb/fx/", null, false, ConfirmHitEffect, null);
                return;
            }
            ShowLoadingScreen();
        }

        /// <summary>
        /// Follows the same steps as RequestChestUnlock and differs only in the dispatch key.
        /// </summary>
        public void RequestChestRemoval(Ui_Treasure_chest chest) {
            ChestOpenContext context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = false;
            Action resolve;
            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
            context.questCfg = questCfg;
            context.chestCfg = chestCfg;
            resolve = context.OnOpenComplete;
            CardDraw.Dispatch("Ui_CardDesc.removeCard", new ValueTuple<int, Action>(context.chestCfg._lockLv, resolve));
        }

        /// <summary>
        /// Follows the same steps as OnChestOpened: hide the chest, grant loot, spend one pack and
        /// refresh every button.
        /// </summary>
        public void OnChestDecreased(Ui_Treasure_chest chest) {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Get3().Sound._openLock.rResName, 130F, 317F);
            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int chestNum = UnityExtensions.ToInt(Cfg_Vals.Get5()._chestRandTimes);
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, chestNum, 860F);
            GameState.AddPack("Dec%", -1);
            bool isTrue = GameState.GetPackCount("") > 0;
            foreach (Ui_Treasure_chest objCards in chests) {
                objCards.ActionButton.interactable = isTrue;
            }
        }

        /// <summary>
        /// Performs the same teardown as CloseView.
        /// </summary>
        private void ReleaseChestView() {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        /// <summary>
        /// Activates the chest instead of hiding it, but still grants loot, spends a pack and
        /// refreshes all buttons.
        /// </summary>
        public void OnChestRestored(Ui_Treasure_chest chest) {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.Get4().Sound._openLock.rResName, 1501F, 1363F);
            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int chestNum = UnityExtensions.ToInt(Cfg_Vals.Get6()._chestRandTimes);
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, chestNum, 1165F);
            GameState.AddPack("noTag", -1);
            bool isTrue = GameState.GetPackCount("tn") > 0;
            foreach (Ui_Treasure_chest objCards in chests) {
                objCards.ActionButton.interactable = isTrue;
            }
        }

        /// <summary>
        /// Follows the same steps as RequestChestUnlock, with "forest" as the dispatch key.
        /// </summary>
        public void RequestForestChest(Ui_Treasure_chest chest) {
            ChestOpenContext context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = false;
            Action resolve;
            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;
            context.questCfg = questCfg;
            context.chestCfg = chestCfg;
            resolve = context.OnOpenComplete;
            CardDraw.Dispatch("forest", new ValueTuple<int, Action>(context.chestCfg._lockLv, resolve));
        }


        /// <summary>
        /// When a chest is active, FadeOut follows the message box. Otherwise ShowVipPanel runs
        /// directly.
        /// </summary>
        public void RequestVipHint() {
            if (chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = PredicateCache.Instance.IsActive)) != null) {
                CardDraw.ShowMessageBox("ui_questHint_vipReach", "cardLvUp", null, true, FadeOut, null);
                return;
            }
            ShowVipPanel();
        }

        /// <summary>
        /// Fades to black and passes ReleaseOnDestroy and GameFlow.ResumeGame to the fade as
        /// callbacks.
        /// </summary>
        private void FadeOutSlow() {
            Ui_Loading.FadeColor(Color.black, ReleaseOnDestroy, GameFlow.ResumeGame, false, 695F, 662F);
        }

        /// <summary>
        /// When a chest is active, ShowEnterTransition follows the message box. Otherwise
        /// LoadChestScene runs directly.
        /// </summary>
        public void RequestGoldReward() {
            if (chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = PredicateCache.Instance.IsActive)) != null) {
                CardDraw.ShowMessageBox("", "gold", null, true, ShowEnterTransition, null);
                return;
            }
            LoadChestScene();
        }

        /// <summary>
        /// Builds chests the same way as vf_setPnl, but creates them through SpawnChest and loads
        /// the texture with different lookup arguments.
        /// </summary>
        public override void PrayStateUpdate22(object data) {
            bool hasPack = GameState.GetPackCount("") > 0;
            int chestNum = UnityExtensions.ToInt(Cfg_Vals.Get7()._treasureChestNum);
            Json_Quest quest = data as Json_Quest;
            (string, int)[] chestPairs = UnityExtensions.ParsePairs(quest._chest, unchecked((char)(-94)));
            for (int i = 0; i < chestNum; i++) {
                ChestSlot slot = new ChestSlot();
                slot.chestLv = UnityExtensions.PickAt<string>(chestPairs, 1).Item1;
                Ui_Treasure_ChestCfg chestCfg = UnityExtensions.FindKeyVal<Ui_Treasure_ChestCfg>(_chestCfgs, slot.MatchesLevel);
                // Falls back to the first config when no level matches, as vf_setPnl does, so
                // _chestCfgs must not be empty here either.
                if (chestCfg == null) {
                    chestCfg = _chestCfgs[0];
                }
                Ui_Treasure_chest chest = SpawnChest();
                chest.Icon.texture = (Texture)UnityExtensions.GetTexture(chestCfg._iconName, "{0}{1}", true);
                chest.Label.text = UnityExtensions.Localize(chestCfg._msg);
                chest.ChestData = (quest, chestCfg);
                chest.ActionButton.interactable = hasPack;
            }
        }

        /// <summary>
        /// Showing the panel makes the prototype active.
        /// </summary>
        protected override void OnShow7() {
            ObjectUtil.SetActive(_chestProto.gameObject, true);
        }

        /// <summary>
        /// Unlike the hidden variants, this clone is active as soon as it is created.
        /// </summary>
        private Ui_Treasure_chest CreateVisibleChest() {
            Ui_Treasure_chest ret = UnityEngine.Object.Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(ret.gameObject, true);
            return ret;
        }


        private Ui_Treasure_chest CreateHiddenChest4() {
            Ui_Treasure_chest ret = UnityEngine.Object.Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(ret.gameObject, false);
            return ret;
        }

        /// <summary>
        /// Hiding also sets the prototype active, just as OnShow7 does.
        /// </summary>
        protected override void OnHide2() {
            ObjectUtil.SetActive(_chestProto.gameObject, true);
        }
    }
}
