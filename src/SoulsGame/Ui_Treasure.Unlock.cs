/*
 * Builds and runs the treasure-chest screen. Each builder takes a quest object, rolls a chest
 * count and, for each chest, a level from the quest's weighted chest string. It then clones the
 * chest prototype and stores the quest and the matching chest config on the clone. The chest
 * handlers cast that stored pair back, so a chest must be built before its buttons fire. A handler
 * either grants loot at once with a rolled repeat count, or opens a game UI with a
 * ChestOpenContext whose callback grants the loot later. The fade transitions take a teardown
 * callback, and the teardowns shown here clear the room and destroy this object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace SoulsGame
{
    //宝箱
    public partial class Ui_Treasure : Ui_Generic
    {
        /// <summary>
        /// The count is the raw weighted index and the loop starts at 0, so index 0 builds no
        /// chests and index 2 builds two. Chest buttons are enabled only when the "noBlock" pack
        /// count is above 1.
        /// </summary>
        public void BuildKillAllChests(object argvs)
        {
            bool b = GameState.GetPackCount("noBlock") > 1;
            int chestNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._treasureChestNum);
            // argvs must be a Json_Quest, because any other type gives null here and the _chest
            // access below then throws.
            var questCfg = argvs as Json_Quest;

            var chestConfigs = UnityExtensions.ParseWeighted(questCfg._chest, '\uFFB1');
            for (int rAIdx = 0; rAIdx < chestNum; ++rAIdx)
            {
                var slot = new ChestSlot();
                // PickWeighted returns a tuple whose Item1 is the chosen level string, and
                // ChestSlot.MatchesLevel compares configs against it.
                slot.chestLv = UnityExtensions.PickWeighted<string>(chestConfigs, 0).Item1;

                // The first config that matches the level is used, and if none matches the code
                // falls back to index 1, so _chestCfgs needs at least two entries.
                var cfg = UnityExtensions.FindFirst<Ui_Treasure_ChestCfg>(_chestCfgs, slot.MatchesLevel);
                cfg ??= _chestCfgs[1];

                var chest = SpawnChest();
                chest.Icon.texture = UnityExtensions.GetTexture(cfg._iconName, "★击杀所有敌人（完成）", false);
                chest.Label.text = UnityExtensions.Localize(cfg._msg);
                // The handlers cast ChestData back to exactly (Json_Quest, Ui_Treasure_ChestCfg),
                // so storing any other shape makes those casts throw.
                chest.ChestData = (questCfg, cfg);
                chest.ActionButton.interactable = b;
            }
        }
        /// <summary>
        /// Find returns the first chest that IsActive accepts, and the if tests whether one exists.
        /// When one does, a message box runs first and its callback leads on to ShowBonusLoading;
        /// otherwise the side loading shows at once.
        /// </summary>
        public void ConfirmChestSelection()
        {
            if (chests.Find(PredicateCache.Instance.IsActive))
            {
                CardDraw.ShowMessageBox("技能卡总数超出战技等级，将额外+1行动力消耗", "guide_1", null, true, ShowBonusLoading, null);
            }
            else
            {
                ShowSideLoading();
            }
        }

        /// <summary>
        /// The weighted index gets +1 and the loop starts at 1, so the number of chests equals the
        /// index. For example, index 2 gives chestNum 3, the loop runs for 1 and 2, and two chests
        /// are built. These chests start hidden, and their buttons depend on a "spaceTimeShard"
        /// count above 0.
        /// </summary>
        public void ui_update(object argvs)
        {
            bool b = GameState.GetPackCount("spaceTimeShard") > 0;
            int chestNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._treasureChestNum) + 1;
            var questCfg = argvs as Json_Quest;
            var chestConfigs = UnityExtensions.ParseWeighted(questCfg._chest, 'P');
            for (int rAIdx = 1; rAIdx < chestNum; ++rAIdx)
            {
                var slot = new ChestSlot();
                slot.chestLv = UnityExtensions.PickWeighted<string>(chestConfigs, 0).Item1;

                var cfg = UnityExtensions.FindFirst<Ui_Treasure_ChestCfg>(_chestCfgs, slot.MatchesLevel);
                cfg ??= _chestCfgs[1];

                var chest = CreateHiddenChest();
                chest.Icon.texture = UnityExtensions.GetTexture(cfg._iconName, "Canvas", true);
                chest.Label.text = UnityExtensions.Localize(cfg._msg);
                chest.ChestData = (questCfg, cfg);
                chest.ActionButton.interactable = b;
            }
        }

        /// <summary>
        /// colorInOut receives the teardown to run and GameFlow.ResumeGame, and the trailing
        /// numbers are passed through unchanged.
        /// </summary>
        void ShowEnterTransition()
        {
            Ui_Loading.colorInOut(Color.black, DisposeAndDestroy, GameFlow.ResumeGame, true, 95, 110);
        }

        /// <summary>
        /// The room is cleared before the object is destroyed, while this component still exists to
        /// make the call.
        /// </summary>
        void ReleaseSelf()
        {
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// The clone is parented beside the prototype so it lands in the same layout, and it starts
        /// inactive.
        /// </summary>
        Ui_Treasure_chest SpawnHiddenChest()
        {
            var chest = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(chest.gameObject, false);
            return chest;
        }

        void ShowExitTransition()
        {
            Ui_Loading.colorInOut(Color.black, DisposeSelf, GameFlow.ResumeGame, false, 1295, 1198);
        }

        Ui_Treasure_chest SpawnHiddenChest2()
        {
            var chest = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(chest.gameObject, false);
            return chest;
        }

        /// <summary>
        /// The chest is shown and the crush sound plays. Then loot is granted with a repeat count
        /// equal to the raw weighted index, so a roll of index 0 grants zero repeats.
        /// </summary>
        public void LobbyChestSelectLevelCall(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._crushChest.rResName, 623, 697);
            var chestInfo = ((Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg)) chest.ChestData;
            var questCfg = chestInfo.questCfg;
            var chestCfg = chestInfo.chestCfg;

            int chestNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes);
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, chestNum, 856);
        }

        /// <summary>
        /// Same flow as the lobby select handler, but the count gets +1, so it is at least one. For
        /// example, index 0 gives 1 and index 3 gives 4.
        /// </summary>
        public void OpenBigChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._crushChest.rResName, 1645, 1108);
            var chestInfo = ((Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg)) chest.ChestData;
            var questCfg = chestInfo.questCfg;
            var chestCfg = chestInfo.chestCfg;

            int chestNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, chestNum, 54);
        }

        /// <summary>
        /// Hides the prototype itself, so only its clones appear as chests.
        /// </summary>
        protected void ui_gameover()
        {
            ObjectUtil.SetActive(_chestProto.gameObject, false);
        }

        /// <summary>
        /// The message box shows only when some chest is still active, and its callback is FadeOut.
        /// Otherwise FadeOut runs directly.
        /// </summary>
        public void LobbyChestUnsealLevelCall()
        {
            if (chests.Find(PredicateCache.Instance.IsActive))
            {
                CardDraw.ShowMessageBox("collect", "supply", null, false, FadeOut, null);
            }
            else
            {
                FadeOut();
            }
        }

        /// <summary>
        /// The secondary button is disabled before the unlock UI opens. The UI receives the
        /// config's lock level and the context's completion callback as one tuple.
        /// </summary>
        public void ui_btnUnlock(Ui_Treasure_chest chest)
        {
            // A fresh context captures the chest and both configs, so the callback can still reach
            // them after this method has returned.
            var context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = false;
            var chestInfo = ((Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg)) context.chest.ChestData;
            context.questCfg = chestInfo.questCfg;
            context.chestCfg = chestInfo.chestCfg;
            CardDraw.ShowGameUi("unlock", new ValueTuple<int, Action>(context.chestCfg._lockLv, context.OnOpenComplete));
        }

        void DiscardSelf()
        {
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(gameObject);
        }

        void ShowReleaseTransition()
        {
            Ui_Loading.colorInOut(Color.black, ReleaseSelf, GameFlow.ResumeGame, false, 1075, 89);
        }

        Ui_Treasure_chest SpawnActiveChest()
        {
            var chest = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(chest.gameObject, true);
            return chest;
        }

        void ShowFadeTransition()
        {
            Ui_Loading.colorInOut(Color.black, DisposeAndDestroy, GameFlow.ResumeGame, false, 1597, 1236);
        }

        Ui_Treasure_chest SpawnHiddenChest3()
        {
            var chest = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(chest.gameObject, false);
            return chest;
        }

        void RemoveSelf()
        {
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Same context setup as the unlock handler, but the secondary button is left enabled and
        /// the "desc" UI is opened.
        /// </summary>
        public void ShowDescription(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = true;
            var chestInfo = ((Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg)) context.chest.ChestData;
            context.questCfg = chestInfo.questCfg;
            context.chestCfg = chestInfo.chestCfg;
            CardDraw.ShowGameUi("desc", new ValueTuple<int, Action>(context.chestCfg._lockLv, context.OnOpenComplete));
        }

        /// <summary>
        /// Key path: the chest is hidden at once and loot is granted with the raw weighted index as
        /// its count, which can be zero.
        /// </summary>
        public void OpenLockedChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, 45, 282);
            var chestInfo = ((Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg)) chest.ChestData;
            var questCfg = chestInfo.questCfg;
            var chestCfg = chestInfo.chestCfg;

            int chestNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes);
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, chestNum, 1054);

            // The "isEnemy" pack drops by one before the "*" count is read. Every chest button is
            // then re-enabled or disabled from that fresh count.
            GameState.AddPack("isEnemy", -1);
            var b = GameState.GetPackCount("*") > 0;
            foreach (var c in chests)
            {
                c.ActionButton.interactable = b;
            }
        }

        /// <summary>
        /// Builds a context like the unlock handler does, disables the secondary button and opens a
        /// differently named game UI with the same lock-level and callback tuple.
        /// </summary>
        public void SelectNextEffect(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = false;
            var chestInfo = ((Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg)) context.chest.ChestData;
            context.questCfg = chestInfo.questCfg;
            context.chestCfg = chestInfo.chestCfg;
            CardDraw.ShowGameUi("Select Next Particle Effect", new ValueTuple<int, Action>(context.chestCfg._lockLv, context.OnOpenComplete));
        }

        /// <summary>
        /// Uses the +1, start-at-1 counting, so the chest count equals the weighted index. Buttons
        /// depend on a "taunt" count above 1, and PickWeighted gets 1 as its second argument.
        /// </summary>
        public void BuildTauntChests(object argvs)
        {
            bool b = GameState.GetPackCount("taunt") > 1;
            int chestNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._treasureChestNum) + 1;
            var questCfg = argvs as Json_Quest;
            var chestConfigs = UnityExtensions.ParseWeighted(questCfg._chest, '\x1A');
            for (int rAIdx = 1; rAIdx < chestNum; ++rAIdx)
            {
                var slot = new ChestSlot();
                slot.chestLv = UnityExtensions.PickWeighted<string>(chestConfigs, 1).Item1;

                var cfg = UnityExtensions.FindFirst<Ui_Treasure_ChestCfg>(_chestCfgs, slot.MatchesLevel);
                cfg ??= _chestCfgs[1];

                var chest = SpawnChest();
                chest.Icon.texture = UnityExtensions.GetTexture(cfg._iconName, "Use left mouse button to single shoot!", false);
                chest.Label.text = UnityExtensions.Localize(cfg._msg);
                // Builds the same tuple type as the other builders, so the handlers' casts still
                // succeed.
                chest.ChestData = new ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>(questCfg, cfg);
                chest.ActionButton.interactable = b;
            }
        }

        /// <summary>
        /// Same context pattern as ShowDescription, with the secondary button enabled and a
        /// format-style name passed as the UI key.
        /// </summary>
        public void ShowChestCount(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = true;
            var chestInfo = ((Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg)) context.chest.ChestData;
            context.questCfg = chestInfo.questCfg;
            context.chestCfg = chestInfo.chestCfg;
            CardDraw.ShowGameUi("x{0}", new ValueTuple<int, Action>(context.chestCfg._lockLv, context.OnOpenComplete));
        }

        void CloseSelf()
        {
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(gameObject);
        }

        void HideSelf()
        {
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(gameObject);
        }

        void DisposeSelf()
        {
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Same context pattern, opening the "classRange" UI with the chest's lock level and
        /// completion callback.
        /// </summary>
        public void LootLevelCall(Ui_Treasure_chest chest)
        {
            var context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = true;
            var chestInfo = ((Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg)) context.chest.ChestData;
            context.questCfg = chestInfo.questCfg;
            context.chestCfg = chestInfo.chestCfg;
            CardDraw.ShowGameUi("classRange", new ValueTuple<int, Action>(context.chestCfg._lockLv, context.OnOpenComplete));
        }
        /// <summary>
        /// One instance is made per click, and it holds the chest and its two configs until the
        /// game UI calls back.
        /// </summary>
        private sealed class ChestOpenContext
        {
            public Ui_Treasure_chest chest;
            public Json_Quest questCfg;
            public Ui_Treasure_ChestCfg chestCfg;

            // Called by the lock game once every lock is open: the chest goes and its loot is
            // granted, as with a key but without spending one.
            internal void OnOpenComplete()
            {
                ObjectUtil.SetActive(chest.gameObject, false);
                UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, -1f, 1f);
                // The +1 guarantees at least one loot roll. For example, weighted index 0 becomes
                // 1.
                int randNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 1;
                CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randNum, -1f);
            }
        }
    }
}
