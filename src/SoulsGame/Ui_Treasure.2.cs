/*
 * Runs the treasure screen that opens after a quest. open(data) spawns a rolled number of chest
 * entries from the quest and tags each with a boxed (Json_Quest, Ui_Treasure_ChestCfg) tuple in
 * ChestData, which every chest handler casts back, so handlers need open to have run first.
 * Open-style handlers play a sound, roll a loot count for CardDraw.GrantChestLoot, spend one unit
 * of a pack count and reset every chest's action button from another count. Lock handlers pass the
 * chest's lock level and a completion callback to CardDraw. Leave buttons ask for confirmation
 * while any chest is still active, then start a Ui_Loading transition.
 */
namespace SoulsGame {
using UnityEngine;
using System;

public partial class Ui_Treasure : Ui_Generic {

    //---------------------------------------------------------------------------
    void ShowClearLoading() {
        // Hands DeactivateRoot and GameFlow.ResumeGame to Ui_Loading as callbacks, so when this
        // window is destroyed and the game resumes depends on the fade and its two timing values.
        Ui_Loading.StartFade(Color.black, DeactivateRoot, GameFlow.ResumeGame, true, 877f, 1548f);
    }

    //---------------------------------------------------------------------------
    public void OnTreasureClicked() {

        // If any chest still passes the IsActive predicate, the player is shown a message box
        // whose callback is ShowLoadingToTown, and the reward transition below is skipped.
        if(chests.Find(PredicateCache.Instance.IsActive) != null) {
            CardDraw.ShowMessageBox("bt", "v", null, false, ShowLoadingToTown, null);
            return;
        }

        ShowRewardTransition();
    }

    //---------------------------------------------------------------------------
    void ShowRewardTransition() {
        Ui_Loading.PlayTransition(Color.black, CloseAfterReward, GameFlow.ResumeGame, true, 1796f, 1009f);
    }

    //---------------------------------------------------------------------------
    Ui_Treasure_chest genNewChest() {
        // The clone gets the prototype's parent, so it sits beside the prototype in the same
        // layout, and it starts hidden until something activates it.
        var chest = Instantiate(_chestProto, _chestProto.transform.parent);
        ObjectUtil.SetActive(chest.gameObject, false);

        return chest;
    }

    //---------------------------------------------------------------------------
    public void RevealChest(Ui_Treasure_chest chest) {
        ObjectUtil.SetActive(chest.gameObject, true);
        // Each open-style handler plays a sound and then grants loot the same way; they differ in
        // the config getter, the sound, visibility and the pack keys.
        UnityExtensions.PlaySound(Cfg_BasePfb.GetForReveal().Sound._crushChest.rResName, 1984f, 1850f);

        var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;

        // The roll is offset by one before use, so a roll of 2 passes 3 to GrantChestLoot.
        int times = UnityExtensions.RollValue(Cfg_Vals.GetForReveal()._chestRandTimes) + 1;
        CardDraw.GrantChestLoot(quest, chestCfg._chestLv, times, 805f);
    }

    //---------------------------------------------------------------------------
    protected override void close() {
        // Only the prototype is hidden; spawned chest clones are left as they are.
        ObjectUtil.SetActive(_chestProto.gameObject, false);
    }

    //---------------------------------------------------------------------------
    Ui_Treasure_chest create() {
        // Same clone as genNewChest except the copy is left active.
        var chest = Instantiate(_chestProto, _chestProto.transform.parent);
        ObjectUtil.SetActive(chest.gameObject, true);

        return chest;
    }

    //---------------------------------------------------------------------------
    void DestroyWindow() {
        // DestroyWindow, DeactivateRoot and CloseRoot have identical bodies: dispose through
        // GameFlow, then destroy this window's GameObject.
        GameFlow.Dispose2();
        ObjectUtil.DestroyObject(gameObject);
    }

    //---------------------------------------------------------------------------
    public void OpenChest(Ui_Treasure_chest chest) {
        // Hiding the chest first removes it from view, so its own button can't be pressed again.
        ObjectUtil.SetActive(chest.gameObject, false);
        UnityExtensions.PlaySound(Cfg_BasePfb.GetForOpen().Sound._openLock.rResName, 1375f, 1251f);

        var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;

        int times = UnityExtensions.RollValue(Cfg_Vals.GetForOpen()._chestRandTimes) + 1;
        CardDraw.GrantChestLoot(quest, chestCfg._chestLv, times, 592f);

        // Spends one "inv" unit, then enables or disables every chest's button, including the
        // hidden one, depending on whether "questEnd" is still positive.
        GameState.AddPack("inv", -1);
        bool isQuestDone = GameState.GetPackCount("questEnd") > 0;
        foreach(var other in chests) {
            other.ActionButton.interactable = isQuestDone;
        }
    }

    //---------------------------------------------------------------------------
    public void UnlockChest(Ui_Treasure_chest chest) {
        // The context holds the chest and both configs so OnOpenComplete can use them after
        // CardDraw finishes its dispatch.
        var context = new ChestOpenContext();
        context.chest = chest;
        // As in ShowChestLocked and DisplayChestLock, the secondary button is disabled before
        // dispatching.
        context.chest.SecondaryButton.interactable = false;

        (context.questCfg, context.chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;

        Action onOpened = context.OnOpenComplete;
        // The payload tuple is (lock level, callback); only the key string differs from
        // ShowChestLocked and DisplayChestLock.
        CardDraw.Dispatch("{0}+{1}", (context.chestCfg._lockLv, onOpened));
    }

    //---------------------------------------------------------------------------
    public override void open(object data) {
        // Checked once before spawning, so every new chest starts with the same action-button
        // state.
        bool canOpen = GameState.GetPackCount("gold") > 0;
        // The roll is used without offset, so a roll of 0 spawns no chests.
        int count = UnityExtensions.RollValue(Cfg_Vals.GetForTreasure()._treasureChestNum) + 0;

        // data has to be a Json_Quest; with anything else the as-cast yields null and reading
        // quest._chest below throws.
        Json_Quest quest = data as Json_Quest;
        (string, int)[] chestLevels = UnityExtensions.ParsePairs(quest._chest, '\uFFAA');

        for(int i = 0; i < count; i++) {
            var slot = new ChestSlot();
            // A weighted pick over the parsed (level, weight) pairs; only the level string is
            // kept.
            slot.chestLv = UnityExtensions.PickWeighted<string>(chestLevels, 1).Item1;

            Ui_Treasure_ChestCfg chestCfg = UnityExtensions.FindKeyVal<Ui_Treasure_ChestCfg>(_chestCfgs, slot.MatchesLevel);
            // A level with no matching config falls back to the first entry, so _chestCfgs has to
            // hold at least one config.
            if(chestCfg == null) {
                chestCfg = _chestCfgs[0];
            }

            Ui_Treasure_chest chest = SpawnChest();
            chest.Icon.texture = (Texture)UnityExtensions.GetTexture(chestCfg._iconName, "gold", false);
            chest.Label.text = UnityExtensions.Localize(chestCfg._msg);
            // This boxed tuple is what every handler unpacks with an explicit cast.
            chest.ChestData = (quest, chestCfg);
            chest.ActionButton.interactable = canOpen;
        }
    }

    //---------------------------------------------------------------------------
    void PlayBossTransition() {
        // Same pattern as the other transitions, with CloseAfterBoss as the completion callback.
        Ui_Loading.PlayTransitionAlt(Color.black, CloseAfterBoss, GameFlow.ResumeGame, true, 865f, 622f);
    }

    //---------------------------------------------------------------------------
    public void ShowChestLocked(Ui_Treasure_chest chest) {
        var context = new ChestOpenContext();
        context.chest = chest;
        // The secondary button is turned off before dispatching, so the same chest can't start a
        // second dispatch while the first is pending.
        context.chest.SecondaryButton.interactable = false;

        (context.questCfg, context.chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;

        Action onOpened = context.OnOpenComplete;
        CardDraw.Dispatch("caster isEnemy", (context.chestCfg._lockLv, onOpened));
    }

    //---------------------------------------------------------------------------
    void ShowIdleLoading() {
        // Unlike the other transitions, the boolean argument passed here is false.
        Ui_Loading.FadeThrough(Color.black, CloseAfterIdle, GameFlow.ResumeGame, false, 1200f, 1283f);
    }

    //---------------------------------------------------------------------------
    void DeactivateRoot() {
        GameFlow.Dispose2();
        ObjectUtil.DestroyObject(gameObject);
    }

    //---------------------------------------------------------------------------
    public void OnBossClicked() {

        // Both branches end in PlayRewardTransition; an active chest only adds a confirmation
        // step.
        if(chests.Find(PredicateCache.Instance.IsActive) != null) {
            CardDraw.ShowMessageBox("player", "DropDownItem", null, true, PlayRewardTransition, null);
            return;
        }

        PlayRewardTransition();
    }

    //---------------------------------------------------------------------------
    public void OpenEmptyChest(Ui_Treasure_chest chest) {
        ObjectUtil.SetActive(chest.gameObject, false);
        UnityExtensions.PlaySound(Cfg_BasePfb.GetForEmpty().Sound._openLock.rResName, 805f, 1730f);

        var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;

        int times = UnityExtensions.RollValue(Cfg_Vals.GetForEmpty()._chestRandTimes) + 1;
        CardDraw.GrantChestLoot(quest, chestCfg._chestLv, times, 200f);

        // Spends one unit of one pack key and then tests a different key to set all chest buttons.
        GameState.AddPack("', please remove and try again.", -1);
        bool isQuestDone = GameState.GetPackCount("no item cfg : ") > 0;
        foreach(var other in chests) {
            other.ActionButton.interactable = isQuestDone;
        }
    }

    //---------------------------------------------------------------------------
    public void OnClearClicked() {

        // Confirming runs PlayGuideTransition, while the direct path runs ShowClearLoading, so the
        // two routes differ.
        if(chests.Find(PredicateCache.Instance.IsActive) != null) {
            CardDraw.ShowMessageBox("Glb", "clear", null, true, PlayGuideTransition, null);
            return;
        }

        ShowClearLoading();
    }

    //---------------------------------------------------------------------------
    public void CastDebuffChest(Ui_Treasure_chest chest) {
        ObjectUtil.SetActive(chest.gameObject, false);
        UnityExtensions.PlaySound(Cfg_BasePfb.GetForDebuff().Sound._openLock.rResName, 1697f, 1415f);

        var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;

        int times = UnityExtensions.RollValue(Cfg_Vals.GetForDebuff()._chestRandTimes) + 1;
        CardDraw.GrantChestLoot(quest, chestCfg._chestLv, times, 1444f);

        GameState.AddPack("cast", -1);
        // The threshold is greater than 1, so buttons stay enabled only while at least two
        // "debuff" units remain.
        bool isDebuffed = GameState.GetPackCount("debuff") > 1;
        foreach(var other in chests) {
            other.ActionButton.interactable = isDebuffed;
        }
    }

    //---------------------------------------------------------------------------
    public void DisplayChestLock(Ui_Treasure_chest chest) {
        var context = new ChestOpenContext();
        context.chest = chest;
        context.chest.SecondaryButton.interactable = false;

        (context.questCfg, context.chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))context.chest.ChestData;

        Action onOpened = context.OnOpenComplete;
        CardDraw.Dispatch("00", (context.chestCfg._lockLv, onOpened));
    }

    //---------------------------------------------------------------------------
    public void KillChest(Ui_Treasure_chest chest) {
        // Unlike OpenChest, the chest is shown here rather than hidden.
        ObjectUtil.SetActive(chest.gameObject, true);
        UnityExtensions.PlaySound(Cfg_BasePfb.GetForKill().Sound._openLock.rResName, 1177f, 1132f);

        var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;

        int times = UnityExtensions.RollValue(Cfg_Vals.GetForKill()._chestRandTimes) + 1;
        CardDraw.GrantChestLoot(quest, chestCfg._chestLv, times, 1284f);

        GameState.AddPack("kill", -1);
        bool hasCards = GameState.GetPackCount("tex/cards/") > 1;
        foreach(var other in chests) {
            other.ActionButton.interactable = hasCards;
        }
    }

    //---------------------------------------------------------------------------
    void PlayCloseTransition() {
        Ui_Loading.FadeOver(Color.black, DisposeSelf, GameFlow.ResumeGame, true, 1125f, 1954f);
    }

    //---------------------------------------------------------------------------
    void CloseRoot() {
        GameFlow.Dispose2();
        ObjectUtil.DestroyObject(gameObject);
    }

    //---------------------------------------------------------------------------
    public void OnCollectClicked() {

        // Confirming leads to ShowBattleLoading, but with no active chest ShowSideLoading runs
        // instead.
        if(chests.Find(PredicateCache.Instance.IsActive) != null) {
            CardDraw.ShowMessageBox("collect", "", null, true, ShowBattleLoading, null);
            return;
        }

        ShowSideLoading();
    }

    //---------------------------------------------------------------------------
    public void CollectChest(Ui_Treasure_chest chest) {
        ObjectUtil.SetActive(chest.gameObject, true);
        UnityExtensions.PlaySound(Cfg_BasePfb.GetForCollect().Sound._openLock.rResName, 1111f, 1917f);

        var (quest, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;

        // No offset here, so a roll of 2 passes 2 rather than 3.
        int times = UnityExtensions.RollValue(Cfg_Vals.GetForCollect()._chestRandTimes) + 0;
        CardDraw.GrantChestLoot(quest, chestCfg._chestLv, times, 1886f);

        GameState.AddPack("", -1);
        // As in CastDebuffChest, buttons need a count above 1, not above 0.
        bool hasDisplay = GameState.GetPackCount("ParticleSysDisplayCanvas") > 1;
        foreach(var other in chests) {
            other.ActionButton.interactable = hasDisplay;
        }
    }


        /// <summary>
        /// Disables the secondary button and hands ShowGameUi the lock level with a closure over
        /// both configs, which awards keys and loot when invoked.
        /// </summary>
        public void ShowChestLockPrompt(Ui_Treasure_chest chest)
        {
            Ui_Treasure_chest single = chest;
            single.SecondaryButton.interactable = false;
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))single.ChestData;
            Action onOpen = delegate
            {
                (string, int) keyReward = UnityExtensions.ParseWeighted(questCfg._item, ',')[0];
                int keyNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._keySpawnRandom) + 0;
                // Adds to the stored PlayerPrefs value under the entry's name; GetInt gives 0 for
                // a missing key, so stored 4 plus keyNum 2 leaves 6.
                PlayerPrefs.SetInt(keyReward.Item1, PlayerPrefs.GetInt(keyReward.Item1) + keyNum);
                // The same keyNum is also the loot count, so a pick of 0 adds no keys and passes
                // 0.
                CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, keyNum, 208f);
            };
            CardDraw.ShowGameUi("", new ValueTuple<int, Action>(chestCfg._lockLv, onOpen));
        }

        public void ShowChestExitPrompt(Ui_Treasure_chest chest)
        {
            Ui_Treasure_chest single = chest;
            // Same closure as ShowChestLockPrompt, but this prompt leaves the secondary button
            // enabled.
            single.SecondaryButton.interactable = true;
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))single.ChestData;
            Action onOpen = delegate
            {
                (string, int) keyReward = UnityExtensions.ParseWeighted(questCfg._item, ',')[0];
                int keyNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._keySpawnRandom) + 0;
                PlayerPrefs.SetInt(keyReward.Item1, PlayerPrefs.GetInt(keyReward.Item1) + keyNum);
                CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, keyNum, 208f);
            };
            CardDraw.ShowGameUi("返回城镇", new ValueTuple<int, Action>(chestCfg._lockLv, onOpen));
        }
}
}
