/*
 * Builds the treasure panel's chest entries from a quest's chest list and resolves what happens
 * when a chest is opened. The two fill methods pair each entry with a chest config and store
 * `(questCfg, chestCfg)` in `ChestData`, which every open handler later casts back. Dispatch-based
 * handlers disable the chest's secondary button and pass a callback that grants loot, adjusts a
 * pack count and resets every chest's action button. Direct handlers toggle the chest, play a
 * sound and grant loot at once. The Check methods ask for confirmation through a message box while
 * any chest's action button is disabled, and otherwise go straight on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Treasure : Ui_Generic
    {
        /// <summary>
        /// Hides the prototype so only its clones appear in the list.
        /// </summary>
        protected override void Awake()
        {
            ObjectUtil.SetActive(_chestProto.gameObject, false);
        }

        /// <summary>
        /// Blocks the secondary button until the `chest2` receiver runs the callback in the
        /// payload, so loot is granted only if and when that callback is invoked.
        /// </summary>
        public void ChestListen_AfterLv1(Ui_Treasure_chest chest)
        {
            chest.SecondaryButton.interactable = false;
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            CardDraw.Dispatch("chest2", (chestCfg._lockLv, new Action(() =>
            {
                chest.SecondaryButton.interactable = true;
                CardDraw.Dispatch("snd", Cfg_BasePfb.I.Sound._openLock.rResName);
                // Roll count comes from the level-scaled config value; adding zero leaves it
                // unchanged.
                int randTimes = Cfg_Vals.I._chestRandTimes.AToLv() + 0;
                CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randTimes, 272);
                GameState.AddPack(StrConfig.str360, -1);
                // A count must be at least 2 to pass `> 1`. The result is applied to every chest,
                // not just the opened one.
                bool toInteract = GameState.GetPackCount(StrConfig.str361) > 1;
                chests.ForEach(r => r.ActionButton.interactable = toInteract);
            })));
        }

        /// <summary>
        /// Follows the same callback pattern as the other dispatch handlers, but under the
        /// `addSkillCard` key and with its own loot argument and pack keys.
        /// </summary>
        public void EnableChestWithSkillCard(Ui_Treasure_chest chest)
        {
            chest.SecondaryButton.interactable = true;
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            CardDraw.Dispatch("addSkillCard", (chestCfg._lockLv, new Action(() =>
            {
                chest.SecondaryButton.interactable = true;
                CardDraw.Dispatch("snd", Cfg_BasePfb.I.Sound._openLock.rResName);
                int randTimes = Cfg_Vals.I._chestRandTimes.AToLv() + 0;
                CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randTimes, 632);
                GameState.AddPack("[Text]会替换", -1);
                // This uses `> 0`, so a count of 1 is enough to re-enable the action buttons.
                bool toInteract = GameState.GetPackCount(StrConfig.str315) > 0;
                chests.ForEach(r => r.ActionButton.interactable = toInteract);
            })));
        }

        /// <summary>
        /// Same flow as `ChestListen_AfterLv1`, differing only in the loot argument and the pack
        /// keys written and read.
        /// </summary>
        public void ChestListen_AfterLv3(Ui_Treasure_chest chest)
        {
            chest.SecondaryButton.interactable = false;
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            CardDraw.Dispatch("chest2", (chestCfg._lockLv, new Action(() =>
            {
                chest.SecondaryButton.interactable = true;
                CardDraw.Dispatch("snd", Cfg_BasePfb.I.Sound._openLock.rResName);
                int randTimes = Cfg_Vals.I._chestRandTimes.AToLv() + 0;
                CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randTimes, 281);
                GameState.AddPack("危险", -1);
                bool toInteract = GameState.GetPackCount(StrConfig.str354) > 1;
                chests.ForEach(r => r.ActionButton.interactable = toInteract);
            })));
        }

        /// <summary>
        /// Clones the prototype under the prototype's own parent, so the copy lands in the same
        /// layout container, then activates it because the prototype itself may be hidden.
        /// </summary>
        private Ui_Treasure_chest CreateChest()
        {
            var go = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(go.gameObject, true);
            return go;
        }

        /// <summary>
        /// Creates `chestNum` entries for the quest passed as `arg`. If `arg` is not a
        /// `Json_Quest`, `questCfg` is null and reading `_chest` throws.
        /// </summary>
        public override void RefreshChests(object arg)
        {
            // Computed once before the loop, so every new chest starts with the same action-button
            // state.
            bool toInteract = GameState.GetPackCount("runDate") > 1;
            // Example: a level value of 3 gives three chest entries; zero or less gives none.
            int chestNum = Cfg_Vals.I._treasureChestNum.AToLv() + 0;
            Json_Quest questCfg = arg as Json_Quest;
            var arrLv = questCfg._chest.ZipRange('\u0015');
            for (int i = 0; i < chestNum; i++)
            {
                string chestLv = arrLv.ZipNodeInx<string>(1).Item1;
                // Looks up the config whose `_chestLv` matches; with no match, index 1 is used, so
                // `_chestCfgs` needs at least two entries.
                Ui_Treasure_ChestCfg chestCfg = UnityExtensions.FindKeyVal(_chestCfgs, r => r._chestLv == chestLv);
                if (chestCfg == null) { chestCfg = _chestCfgs[1]; }
                Ui_Treasure_chest ins = CreateChestCopy();
                ins.Icon.texture = (Texture)UnityExtensions.GetTexture(chestCfg._iconName, "pfb/gridMisc/", false);
                ins.Label.text = UnityExtensions.Localize(chestCfg._msg);
                // Stores the pair that the open handlers unpack to grant loot.
                ins.ChestData = (questCfg, chestCfg);
                ins.ActionButton.interactable = toInteract;
            }
        }

        /// <summary>
        /// `Find` returns null only when every chest's action button is interactable. If any button
        /// is disabled, the message box defers the transition to its callback.
        /// </summary>
        public void CheckActionInterrupt()
        {
            if (chests.Find(r => !r.ActionButton.interactable) != null)
            {
                CardDraw.ShowMessageBox("names_", "行动中断", null, false, new Action(PlayTreasureTransition), null);
                return;
            }
            随机宝箱击杀单位出发();
        }

        /// <summary>
        /// Runs immediately, with no dispatch step: it shows the chest, plays the lock sound and
        /// grants loot in the same call.
        /// </summary>
        public void ChestListen_AfterLv22(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.I.Sound._openLock.rResName, 111f, 748f);        // 挂件-开锁声

            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int randTimes = Cfg_Vals.I._chestRandTimes.AToLv() + 0;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randTimes, 272f);
            GameState.AddPack("★护卫目标到达房间出口（完成）", -1);
            // The pack subtracted just above and the pack checked here use different keys.
            bool toInteract = GameState.GetPackCount("%") > 1;
            chests.ForEach(r => r.ActionButton.interactable = toInteract);
        }

        public void ChestListen_AfterLv23(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.I.Sound._openLock.rResName, 927f, 1722f);        // 挂件-开锁声

            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int randTimes = Cfg_Vals.I._chestRandTimes.AToLv() + 0;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randTimes, 632f);
            GameState.AddPack("==", -1);
            bool toInteract = GameState.GetPackCount("icon") > 0;
            chests.ForEach(r => r.ActionButton.interactable = toInteract);
        }

        /// <summary>
        /// Same dispatch-and-callback flow as the other lock handlers, with its own event key and
        /// loot argument.
        /// </summary>
        public void DisableChestWithPercent(Ui_Treasure_chest chest)
        {
            chest.SecondaryButton.interactable = false;
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            CardDraw.Dispatch("{0:+0%;-0%}", (chestCfg._lockLv, new Action(() =>
            {
                chest.SecondaryButton.interactable = true;
                CardDraw.Dispatch("snd", Cfg_BasePfb.I.Sound._openLock.rResName);
                int randTimes = Cfg_Vals.I._chestRandTimes.AToLv() + 0;
                CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randTimes, 203);
                GameState.AddPack("危险", -1);
                bool toInteract = GameState.GetPackCount(StrConfig.str317) > 1;
                chests.ForEach(r => r.ActionButton.interactable = toInteract);
            })));
        }

        /// <summary>
        /// Hides the opened chest before granting loot; action buttons then follow the hint pack
        /// count.
        /// </summary>
        public void ShowClearTreasureHint(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.I.Sound._openLock.rResName, 360f, 451f);        // 挂件-开锁声

            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int randTimes = Cfg_Vals.I._chestRandTimes.AToLv() + 0;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randTimes, 281f);
            GameState.AddPack("危险", -1);
            bool toInteract = GameState.GetPackCount("ui_questHint_clearTreasure") > 1;
            chests.ForEach(r => r.ActionButton.interactable = toInteract);
        }

        /// <summary>
        /// Differs from `RefreshChests`: one extra chest (a level value of 3 gives four entries),
        /// node index 0, a different separator and texture path, and a `&gt; 0` threshold.
        /// </summary>
        public override void ChestListen_RunDate(object arg)
        {
            bool toInteract = GameState.GetPackCount("match") > 0;
            int chestNum = Cfg_Vals.I._treasureChestNum.AToLv() + 1;
            Json_Quest questCfg = arg as Json_Quest;
            var arrLv = questCfg._chest.ZipRange('j');
            for (int i = 0; i < chestNum; i++)
            {
                string chestLv = arrLv.ZipNodeInx<string>(0).Item1;
                Ui_Treasure_ChestCfg chestCfg = UnityExtensions.FindKeyVal(_chestCfgs, r => r._chestLv == chestLv);
                // Same fallback rule as in `RefreshChests`: needs at least two configs.
                if (chestCfg == null) { chestCfg = _chestCfgs[1]; }
                Ui_Treasure_chest ins = CreateChestClone();
                ins.Icon.texture = (Texture)UnityExtensions.GetTexture(chestCfg._iconName, "不名的穿越者", true);
                ins.Label.text = UnityExtensions.Localize(chestCfg._msg);
                ins.ChestData = (questCfg, chestCfg);
                ins.ActionButton.interactable = toInteract;
            }
        }

        /// <summary>
        /// Plays the crush sound and grants loot without changing any pack count or button state.
        /// </summary>
        public void ChestListen_AfterLv31(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.I.Sound._crushChest.rResName, 1506f, 1008f);        // 挂件-撞击宝箱击碎

            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int randTimes = Cfg_Vals.I._chestRandTimes.AToLv() + 0;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randTimes, 677f);
        }

        /// <summary>
        /// Blocks the secondary button until the `tavernSlotFlag` callback runs, then grants loot
        /// and recomputes action buttons from the configured pack.
        /// </summary>
        public void EnableTavernSlot(Ui_Treasure_chest chest)
        {
            chest.SecondaryButton.interactable = false;
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            CardDraw.Dispatch("tavernSlotFlag", (chestCfg._lockLv, new Action(() =>
            {
                chest.SecondaryButton.interactable = true;
                CardDraw.Dispatch("snd", Cfg_BasePfb.I.Sound._openLock.rResName);
                int randTimes = Cfg_Vals.I._chestRandTimes.AToLv() + 0;
                CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randTimes, 24);
                GameState.AddPack("[Text]会替换", -1);
                bool toInteract = GameState.GetPackCount(StrConfig.str336) > 1;
                chests.ForEach(r => r.ActionButton.interactable = toInteract);
            })));
        }

        /// <summary>
        /// Calls `GameFlow.Dispose2` before destroying this panel's GameObject; `ReleaseSelf`
        /// performs the same two steps.
        /// </summary>
        private void ReleaseChests()
        {
            GameFlow.Dispose2();
            ObjectUtil.Destroy(gameObject);
        }

        /// <summary>
        /// With any disabled action button, `ConfirmKillAction` runs only through the message box;
        /// otherwise `ShowBonusLoading` runs directly.
        /// </summary>
        public void CheckKillAction()
        {
            if (chests.Find(r => !r.ActionButton.interactable) != null)
            {
                CardDraw.ShowMessageBox("_desc", "kill", null, true, new Action(ConfirmKillAction), null);
                return;
            }
            ShowBonusLoading();
        }

        /// <summary>
        /// Same guard pattern, routing to `ConfirmWallAction` or straight to `LoadTownScene`.
        /// </summary>
        public void CheckWallAction()
        {
            if (chests.Find(r => !r.ActionButton.interactable) != null)
            {
                CardDraw.ShowMessageBox("wall", "hp", null, false, new Action(ConfirmWallAction), null);
                return;
            }
            LoadTownScene();
        }

        /// <summary>
        /// Reactivates the prototype that `Awake` and `OnClose` hide.
        /// </summary>
        protected override void ShowChestPrototype()
        {
            ObjectUtil.SetActive(_chestProto.gameObject, true);
        }

        /// <summary>
        /// Fades through black, running `OnDestroyCleanup` and `GameFlow.ResumeGame` as the two
        /// callbacks.
        /// </summary>
        private void ShowLoadingScreen()
        {
            Ui_Loading.FadeOutThenIn(Color.black, new Action(OnDestroyCleanup), new Action(GameFlow.ResumeGame), true, 640f, 1101f);
        }

        /// <summary>
        /// Opening the panel shows the prototype; `OnClose` hides it again.
        /// </summary>
        protected override void OnOpen()
        {
            ObjectUtil.SetActive(_chestProto.gameObject, true);
        }

        /// <summary>
        /// Mirrors `ShowLoadingScreen` but fades in first and enters battle in the first callback.
        /// </summary>
        private void ShowBattleLoading()
        {
            Ui_Loading.FadeInThenOut(Color.black, new Action(EnterBattle), new Action(GameFlow.ResumeGame), true, 174f, 945f);
        }

        /// <summary>
        /// Hides the chest, plays the crush sound and grants loot, leaving pack counts and buttons
        /// untouched.
        /// </summary>
        public void OnChestTavern(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.I.Sound._crushChest.rResName, 1730f, 994f);

            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int randTimes = Cfg_Vals.I._chestRandTimes.AToLv() + 0;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randTimes, 1025f);
        }

        protected override void OnClose()
        {
            ObjectUtil.SetActive(_chestProto.gameObject, false);
        }

        /// <summary>
        /// Same guard: any disabled action button routes through the message box to
        /// `PlayExitTransition`; otherwise `ShowLoadingChestOpen` runs directly.
        /// </summary>
        public void CheckSoulGoldAction()
        {
            if (chests.Find(r => !r.ActionButton.interactable) != null)
            {
                CardDraw.ShowMessageBox("soulGold", "", null, true, new Action(PlayExitTransition), null);
                return;
            }
            ShowLoadingChestOpen();
        }

        /// <summary>
        /// Same two-step release as `ReleaseChests`.
        /// </summary>
        private void ReleaseSelf()
        {
            GameFlow.Dispose2();
            ObjectUtil.Destroy(gameObject);
        }
    }
}
