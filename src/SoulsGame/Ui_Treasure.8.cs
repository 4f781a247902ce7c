/*
 * Fills the treasure window with chests, lets the player open them one by one, and checks whether
 * any chest is still shown before leaving. The Show…Treasure overrides read the quest passed in
 * extArg and roll a chest count. For each chest they pick a level from the quest's chest list,
 * match it to a _chestCfgs entry and store the (quest, config) pair on the chest widget. The
 * unlock handlers unpack that pair, hide the chest, grant loot for a rolled count, lower a pack
 * counter and refresh every chest's action button. The exit handlers look for an active chest in
 * chests and either show a message box or move on.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Treasure : Ui_Generic
    {
        /// <summary>
        /// Disposes game flow first and then hands this window's game object to ObjectUtil.Recycle;
        /// initTreasureChest, closeTreasureChest and ExitWindow repeat the same two steps.
        /// </summary>
        void clearTreasureChest()
        {
            GameFlow.Dispose2();
            ObjectUtil.Recycle(base.gameObject);
        }

        void initTreasureChest()
        {
            GameFlow.Dispose2();
            ObjectUtil.Recycle(base.gameObject);
        }

        public override void ShowRangeTreasure(object extArg)
        {
            // The pack count is read once, so every chest built in this call gets the same button
            // state.
            bool isLeaf = GameState.GetPackCount("range") > 0;
            // The chest count is the roll itself: a roll of 3 builds three chests, and a roll of 0
            // builds none.
            int  chestNum = UnityExtensions.Roll(Cfg_Vals.Instance()._treasureChestNum) + 0;
            // extArg must be a Json_Quest, because as yields null for any other type and reading
            // _chest on the next line would then throw.
            var questCfg = extArg as Json_Quest;
            var CTCfgLst = UnityExtensions.AsChestCfg(questCfg._chest, '\uFFF0');

            for (int i = 0; i < chestNum; i++)
            {
                //取得并显示chest
                var slot = new ChestSlot();
                slot.chestLv = UnityExtensions.Pick<string>(CTCfgLst, 1).Item1;
                // Looks for the config whose level matches the picked one through the slot's
                // MatchesLevel predicate.
                var chestCfg = UnityExtensions.FindKeyVal(_chestCfgs, slot.MatchesLevel);
                if(chestCfg == null){
                    // With no match, the fallback is index 1, so _chestCfgs needs at least two
                    // entries here; the same holds for ShowAllyTreasure.
                    chestCfg = _chestCfgs[1];
                }
                var chestUi = CreateRangeChest();
                chestUi.Icon.texture  = (Texture)UnityExtensions.GetTexture(chestCfg._iconName, "tn", false);
                chestUi.Label.text    = UnityExtensions.Localize(chestCfg._msg);
                // The unlock handlers and ShowChestCard unpack this tuple with a cast, so it must
                // stay exactly (Json_Quest, Ui_Treasure_ChestCfg).
                chestUi.ChestData = (questCfg ,chestCfg);

                chestUi.ActionButton.interactable = isLeaf;
            }
        }

        public void UnlockRangeChest(Ui_Treasure_chest ctObj)
        {
            // The chest is hidden before any loot is granted, so the exit checks built on IsActive
            // no longer count it.
            ObjectUtil.SetActive(ctObj.gameObject, false);

            UnityExtensions.PlaySound(Cfg_BasePfb.Instance().Sound._openLock.rResName, 1460, 297);

            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))ctObj.ChestData;

            // Loot count is one more than the roll: a roll of 2 grants 3.
            var prix  = UnityExtensions.Roll(Cfg_Vals.Instance()._chestRandTimes) + 1;

            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, prix, 1775);

            // Each opened chest lowers this pack count by one.
            GameState.AddPack("Dec%", -1);

            bool isLeaf = GameState.GetPackCount("block") > 0;
            // Every chest in chests is refreshed, hidden ones included, from a single pack count
            // read once.
            foreach (var ch in chests)
            {
                ch.ActionButton.interactable = isLeaf;
            }
        }

        void closeTreasureChest()
        {
            GameFlow.Dispose2();
            ObjectUtil.Recycle(base.gameObject);
        }

        public void OpenWorkshop()
        {
            // Find returns the first chest that passes IsActive, or null. Unity's object-to-bool
            // conversion makes the test true only for a live match, so any chest still showing
            // raises the message box instead of closing the workshop.
            if (chests.Find(PredicateCache.Instance.IsActive))
            {
                CardDraw.ShowMessageBox("blackWorkshop", "tn", null, false, ShowLoadingToTown, null);
                return;
            }
            CloseWorkshop();
        }

        protected override void OnSceneHook08()
        {
            // The prototype is hidden so that only its clones appear in the layout.
            ObjectUtil.SetActive(_chestProto.gameObject, false);
        }

        Ui_Treasure_chest create_inst_chest()
        {
            // Cloning under the prototype's parent places each new chest in the same container.
            Ui_Treasure_chest ct = Object.Instantiate(_chestProto, _chestProto.transform.parent);
            // Unlike SpawnHiddenChest and SpawnInactiveChest, this clone is returned already
            // active.
            ObjectUtil.SetActive(ct.gameObject, true);

            return ct;
        }

        public void ShowChestCard(Ui_Treasure_chest ctObj){

            var ctx = new ChestOpenContext();
            ctx.chest = ctObj;
            // Enables the chest's secondary button as soon as the card is shown.
            ctx.chest.SecondaryButton.interactable = true;

            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))ctx.chest.ChestData;
            ctx.questCfg = questCfg;
            ctx.chestCfg = chestCfg;

            // The callback is bound to this context, so the context holds the chest and both
            // configs until the "cardBg" listener calls it with the lock level.
            System.Action onOpenCb = ctx.OnOpenComplete;
            EventBus.Dispatch("cardBg", (ctx.chestCfg._lockLv, onOpenCb));
        }

        public void PlayChestVoice()
        {
            // Same active-chest check as OpenWorkshop. If a chest remains, the message box takes
            // ShowLoadingScreen2 as its callback; otherwise ShowLoadingScreen runs at once.
            if (chests.Find(PredicateCache.Instance.IsActive))
            {
                CardDraw.ShowMessageBox("audio/cv/", "", null, true, ShowLoadingScreen2, null);
                return;
            }
            ShowLoadingScreen();
        }

        public void OnCTClickHandler(Ui_Treasure_chest ctObj)
        {
            ObjectUtil.SetActive(ctObj.gameObject, false);

            UnityExtensions.PlaySound(Cfg_BasePfb.Instance().Sound._openLock.rResName, 573, 304);

            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))ctObj.ChestData;

            // Here the loot count is the roll itself with no added one, so a roll of 0 passes 0 to
            // GrantChestLoot.
            var prix   = UnityExtensions.Roll(Cfg_Vals.Instance()._chestRandTimes) + 0;

            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, prix, 1971);

            // Decrements a different pack key from the one read on the next line for the button
            // refresh.
            GameState.AddPack("ui_nodeCollect", -1);

            bool isLeaf = GameState.GetPackCount("_quest") > 0;
            foreach (var ch in chests)
            {
                ch.ActionButton.interactable = isLeaf;
            }
        }

        public override void ShowCastTreasure(object extArg)
        {
            bool isLeaf = GameState.GetPackCount("cast") > 0;
            // One chest more than the roll: a roll of 2 builds three.
            int  chestNum = UnityExtensions.Roll(Cfg_Vals.Instance()._treasureChestNum) + 1;
            var questCfg = extArg as Json_Quest;
            var CTCfgLst = UnityExtensions.AsChestCfg(questCfg._chest, '\uFFC8');

            for (int i = 0; i < chestNum; i++)
            {
                //取得并显示chest
                var slot = new ChestSlot();
                slot.chestLv = UnityExtensions.Pick<string>(CTCfgLst, 0).Item1;
                var chestCfg = UnityExtensions.FindKeyVal(_chestCfgs, slot.MatchesLevel);
                if(chestCfg == null){
                    // Falls back to the first config when no level matches.
                    chestCfg = _chestCfgs[0];
                }
                var chestUi = CreateCastChest();
                chestUi.Icon.texture  = (Texture)UnityExtensions.GetTexture(chestCfg._iconName, "blankPos", false);
                chestUi.Label.text    = UnityExtensions.Localize(chestCfg._msg);
                chestUi.ChestData = (questCfg ,chestCfg);

                chestUi.ActionButton.interactable = isLeaf;
            }
        }

        public void ShowExitMessage()
        {
            // If a chest is still active, the message box continues to LeaveRoom; otherwise
            // ShowExitTransition runs directly.
            if (chests.Find(PredicateCache.Instance.IsActive))
            {
                CardDraw.ShowMessageBox("★到达房间出口", "工坊不收购物品", null, false, LeaveRoom, null);
                return;
            }
            ShowExitTransition();
        }

        public override void ShowDefaultTreasure(object extArg)
        {
            bool isLeaf = GameState.GetPackCount("Use left mouse button to single shoot!") > 0;
            int  chestNum = UnityExtensions.Roll(Cfg_Vals.Instance()._treasureChestNum) + 0;
            var questCfg = extArg as Json_Quest;
            var CTCfgLst = UnityExtensions.AsChestCfg(questCfg._chest, '\uFFCC');

            for (int i = 0; i < chestNum; i++)
            {
                //取得并显示chest
                var slot = new ChestSlot();
                slot.chestLv = UnityExtensions.Pick<string>(CTCfgLst, 0).Item1;
                var chestCfg = UnityExtensions.FindKeyVal(_chestCfgs, slot.MatchesLevel);
                if(chestCfg == null){
                    // Index 0 fallback, as in ShowCastTreasure.
                    chestCfg = _chestCfgs[0];
                }
                var chestUi = CreateDefaultChest();
                chestUi.Icon.texture  = (Texture)UnityExtensions.GetTexture(chestCfg._iconName, "left", true);
                chestUi.Label.text    = UnityExtensions.Localize(chestCfg._msg);
                chestUi.ChestData = (questCfg ,chestCfg);

                chestUi.ActionButton.interactable = isLeaf;
            }
        }

        void ExitWindow()
        {
            GameFlow.Dispose2();
            ObjectUtil.Recycle(base.gameObject);
        }

        Ui_Treasure_chest SpawnHiddenChest()
        {
            Ui_Treasure_chest ct = Object.Instantiate(_chestProto, _chestProto.transform.parent);
            // Returned inactive, so the caller decides when it appears.
            ObjectUtil.SetActive(ct.gameObject, false);

            return ct;
        }

        Ui_Treasure_chest SpawnInactiveChest()
        {
            Ui_Treasure_chest ct = Object.Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(ct.gameObject, false);

            return ct;
        }

        public void UnlockDungeonChest(Ui_Treasure_chest ctObj)
        {
            ObjectUtil.SetActive(ctObj.gameObject, false);

            UnityExtensions.PlaySound(Cfg_BasePfb.Instance().Sound._openLock.rResName, 28, 528);

            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))ctObj.ChestData;

            // Loot count equals the roll here.
            var prix  = UnityExtensions.Roll(Cfg_Vals.Instance()._chestRandTimes) + 0;

            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, prix, 1878);

            GameState.AddPack("unit0", -1);

            bool isLeaf = GameState.GetPackCount("dungeon") > 0;
            foreach (var ch in chests)
            {
                ch.ActionButton.interactable = isLeaf;
            }
        }

        public override void ShowAllyTreasure(object extArg)
        {
            bool isLeaf = GameState.GetPackCount("ally") > 0;
            int  chestNum = UnityExtensions.Roll(Cfg_Vals.Instance()._treasureChestNum) + 0;
            var questCfg = extArg as Json_Quest;
            // The separator passed to AsChestCfg differs for each treasure kind, so each kind
            // reads its chest list in its own way.
            var CTCfgLst = UnityExtensions.AsChestCfg(questCfg._chest, 'h');

            for (int i = 0; i < chestNum; i++)
            {
                //取得并显示chest
                var slot = new ChestSlot();
                slot.chestLv = UnityExtensions.Pick<string>(CTCfgLst, 0).Item1;
                var chestCfg = UnityExtensions.FindKeyVal(_chestCfgs, slot.MatchesLevel);
                if(chestCfg == null){
                    chestCfg = _chestCfgs[1];
                }
                var chestUi = AddChest();
                chestUi.Icon.texture  = (Texture)UnityExtensions.GetTexture(chestCfg._iconName, "辅助", false);
                chestUi.Label.text    = UnityExtensions.Localize(chestCfg._msg);
                chestUi.ChestData = (questCfg ,chestCfg);

                chestUi.ActionButton.interactable = isLeaf;
            }
        }

        public void OnCTHoverHandlerWS(Ui_Treasure_chest ctObj)
        {
            // Despite its name, this handler opens the chest just like the other unlock handlers.
            ObjectUtil.SetActive(ctObj.gameObject, false);

            UnityExtensions.PlaySound(Cfg_BasePfb.Instance().Sound._openLock.rResName, 191, 1025);

            var (questCfg, chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))ctObj.ChestData;

            // Adds one to the roll, as in UnlockRangeChest.
            var prix   = UnityExtensions.Roll(Cfg_Vals.Instance()._chestRandTimes) + 1;

            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, prix, 1485);

            GameState.AddPack("target", -1);

            bool isLeaf = GameState.GetPackCount("B") > 0;
            foreach (var ch in chests)
            {
                ch.ActionButton.interactable = isLeaf;
            }
        }

        public void OnCTOutHandlerWS()
        {
            // Same active-chest check. A remaining chest sends the player through a message box
            // that continues to ShowEventTransition; otherwise LeaveRoom is called at once.
            if (chests.Find(PredicateCache.Instance.IsActive))
            {
                CardDraw.ShowMessageBox("Canvas", "ui_nodeEvent", null, true, ShowEventTransition, null);
                return;
            }
            LeaveRoom();
        }
    }
}
