/*
 * Builds a treasure-chest panel and handles opening and leaving it. init and Rebuild roll a chest
 * count from a weighted table and roll each chest's level from the quest's weighted chest list.
 * For each chest they clone a prototype and store the quest and the matched config as that chest's
 * data. The open handlers read that tuple back, play a sound and grant loot with a rolled draw
 * count; some also add -1 to a pack count and then set every listed chest's action button from
 * that stock. Leaving checks the chests list for a chest matching the IsActive filter, may ask for
 * confirmation, and then fades out, clears the room and destroys the panel.
 */
namespace SoulsGame
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public partial class Ui_Treasure : Ui_Generic
    {
        /// <summary>
        /// Template for every chest; clones are parented to its parent, so they sit in the same
        /// layout as the template.
        /// </summary>
        [SerializeField]
        private Ui_Treasure_chest _chestProto;
        /// <summary>
        /// Configs searched by chest level. Entry 0 is the fallback when no level matches, so a
        /// miss with an empty array throws.
        /// </summary>
        [SerializeField]
        private Ui_Treasure_ChestCfg[] _chestCfgs;

        /// <summary>
        /// Disables the secondary button and passes the lock level and a completion callback to
        /// CardDraw.ShowGameUi. The callback belongs to a new ChestOpenContext made for this call,
        /// so it keeps this chest and its quest and config.
        /// </summary>
        public void ShowChestEffect(Ui_Treasure_chest chest)
        {
            ChestOpenContext context = new ChestOpenContext {
                chest = chest
            };
            context.chest.SecondaryButton.interactable = false;
            Action action2 = new Action(context.OnOpenComplete);
            // Unboxes the data written by init or Rebuild; any other ChestData value makes this
            // cast throw.
            ValueTuple<Json_Quest, Ui_Treasure_ChestCfg> tuple = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>) context.chest.ChestData;
            context.questCfg = tuple.Item1;
            context.chestCfg = tuple.Item2;
            CardDraw.ShowGameUi("tex/fx/", new ValueTuple<int, Action>(context.chestCfg._lockLv, action2));
        }

        /// <summary>
        /// Hides the chest, plays the crush sound and grants loot for the config's chest level.
        /// Unlike the guided and ready openers, it changes no pack count and leaves the other
        /// chests' buttons as they are.
        /// </summary>
        public void CrushChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._crushChest.rResName, 1875f, 92f);
            ValueTuple<Json_Quest, Ui_Treasure_ChestCfg> tuple = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>) chest.ChestData;
            Json_Quest item = tuple.Item1;
            Ui_Treasure_ChestCfg Item = tuple.Item2;
            // The draw count is the picked index itself: if the weighted pick returns index 2,
            // GrantChestLoot receives 2, and index 0 means 0.
            int num = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(item, Item._chestLv, num, 1839f);
        }

        /// <summary>
        /// Hides the chest and grants loot with one more draw than the picked index. It then adds
        /// -1 to a pack count and sets every chest's action button from the remaining count.
        /// </summary>
        public void OpenChestGuided(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, 504f, 1914f);
            ValueTuple<Json_Quest, Ui_Treasure_ChestCfg> tuple = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>) chest.ChestData;
            Json_Quest item = tuple.Item1;
            Ui_Treasure_ChestCfg Item = tuple.Item2;
            // A pick of index 0 gives 1 draw here, and index 2 gives 3.
            int num = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(item, Item._chestLv, num, 907f);
            GameState.AddPack("no cmdType : ", -1);
            // The buttons stay usable only while the count is above 1, not merely above 0.
            bool b = GameState.GetPackCount("guide_3") > 1;
            // Every chest in the list gets the same state, whether it was already opened or not.
            using (List<Ui_Treasure_chest>.Enumerator enumerator = this.chests.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.ActionButton.interactable = b;
                }
            }
        }

        /// <summary>
        /// Hides the template so only its clones show.
        /// </summary>
        protected void HidePrototype()
        {
            ObjectUtil.SetActive(this._chestProto.gameObject, false);
        }

        /// <summary>
        /// Same loot and pack steps as the other openers, but the chest is set active instead of
        /// hidden. The buttons stay enabled while the checked count is above 0.
        /// </summary>
        public void OpenChestForTown(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, 1876f, 1588f);
            ValueTuple<Json_Quest, Ui_Treasure_ChestCfg> tuple = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>) chest.ChestData;
            Json_Quest item = tuple.Item1;
            Ui_Treasure_ChestCfg Item = tuple.Item2;
            // The draw count here is the picked index with nothing added.
            int num = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(item, Item._chestLv, num, 585f);
            GameState.AddPack("确定要返回城镇吗？", -1);
            bool b = GameState.GetPackCount("fadeOut") > 0;
            using (List<Ui_Treasure_chest>.Enumerator enumerator = this.chests.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.ActionButton.interactable = b;
                }
            }
        }

        /// <summary>
        /// Looks for any listed chest that the cached IsActive predicate accepts. If one exists,
        /// FadeOut is passed to the message box as its callback; otherwise the panel fades out at
        /// once.
        /// </summary>
        public void RequestLeave()
        {
            // The predicate is built once and stored in PredicateCache.ActiveFilter, so later
            // checks reuse it.
            if (this.chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = new Predicate<Ui_Treasure_chest>(PredicateCache.Instance.IsActive))) != null)
            {
                CardDraw.ShowMessageBox("\r", "tex/items/", null, true, new Action(this.FadeOut), null);
            }
            else
            {
                this.FadeOut();
            }
        }

        /// <summary>
        /// Returns an inactive clone that is not added to chests, so the leave checks and button
        /// refreshes never see it.
        /// </summary>
        private Ui_Treasure_chest SpawnChest2()
        {
            Ui_Treasure_chest theClone = UnityEngine.Object.Instantiate<Ui_Treasure_chest>(this._chestProto, this._chestProto.transform.parent);
            ObjectUtil.SetActive(theClone.gameObject, false);
            return theClone;
        }

        /// <summary>
        /// Same check as RequestLeave, but with its own message texts and false as the fourth
        /// argument.
        /// </summary>
        public void ui_btnCancel()
        {
            if (this.chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = new Predicate<Ui_Treasure_chest>(PredicateCache.Instance.IsActive))) != null)
            {
                CardDraw.ShowMessageBox("警告", "还有未打开的宝箱，确定离开吗？", null, false, new Action(this.FadeOut), null);
            }
            else
            {
                this.FadeOut();
            }
        }

        /// <summary>
        /// Same flow as ShowChestEffect, except that it enables the secondary button.
        /// </summary>
        public void MarkChestReady(Ui_Treasure_chest chest)
        {
            ChestOpenContext context = new ChestOpenContext {
                chest = chest
            };
            // Enabled here, while the other context-based handlers disable it.
            context.chest.SecondaryButton.interactable = true;
            Action action2 = new Action(context.OnOpenComplete);
            ValueTuple<Json_Quest, Ui_Treasure_ChestCfg> tuple = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>) context.chest.ChestData;
            context.questCfg = tuple.Item1;
            context.chestCfg = tuple.Item2;
            CardDraw.ShowGameUi("taunt", new ValueTuple<int, Action>(context.chestCfg._lockLv, action2));
        }

        /// <summary>
        /// Fades to black and passes DisposeAndDestroy and GameFlow.ResumeGame to the fade, with
        /// false for the flag and its own timing values.
        /// </summary>
        private void ShowLoadingToTown()
        {
            Ui_Loading.colorInOut(Color.black, new Action(this.DisposeAndDestroy), new Action(GameFlow.ResumeGame), false, 1184f, 600f);
        }

        /// <summary>
        /// Hides the chest and grants loot for the picked index. It then adds -1 to a pack count
        /// and sets the buttons from whether that count is above 1.
        /// </summary>
        public void OpenChestBlank(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, 131f, 887f);
            ValueTuple<Json_Quest, Ui_Treasure_ChestCfg> tuple = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>) chest.ChestData;
            Json_Quest item = tuple.Item1;
            Ui_Treasure_ChestCfg Item = tuple.Item2;
            int num = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(item, Item._chestLv, num, 735f);
            GameState.AddPack("", -1);
            bool b = GameState.GetPackCount("") > 1;
            using (List<Ui_Treasure_chest>.Enumerator enumerator = this.chests.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.ActionButton.interactable = b;
                }
            }
        }

        /// <summary>
        /// The room is cleared before this panel's GameObject is destroyed.
        /// </summary>
        private void CloseAndDestroy()
        {
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(base.gameObject);
        }

        private void LoadChestScene()
        {
            // Same fade as ShowLoadingToTown with different timing values.
            Ui_Loading.colorInOut(Color.black, new Action(this.DisposeAndDestroy), new Action(GameFlow.ResumeGame), false, 1728f, 1088f);
        }

        private void ClosePanel()
        {
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(base.gameObject);
        }

        /// <summary>
        /// Same fade, but with true for the flag.
        /// </summary>
        private void LoadTownScene()
        {
            Ui_Loading.colorInOut(Color.black, new Action(this.DisposeAndDestroy), new Action(GameFlow.ResumeGame), true, 1423f, 388f);
        }

        /// <summary>
        /// Example: if the pick on _treasureChestNum returns index 2, three chests are spawned.
        /// Each chest rolls a level from quest._chest split on commas and takes the first config
        /// with that level, or entry 0 if none matches. A data value that isn't a Json_Quest
        /// becomes null, and reading _chest from it throws.
        /// </summary>
        public override void init(object data)
        {
            // Checked once, so every chest spawned in this call gets the same button state.
            bool hasGoldKey = GameState.GetPackCount("goldKey") > 0;
            int chestCount = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._treasureChestNum) + 1;
            Json_Quest quest = data as Json_Quest;
            ValueTuple<string, int>[] tupleArray = UnityExtensions.ParseWeighted(quest._chest, ',');
            for (int i = 0; i < chestCount; i++)
            {
                ChestSlot slot = new ChestSlot {
                    chestLv = UnityExtensions.PickWeighted<string>(tupleArray, 1).Item1
                };
                Ui_Treasure_ChestCfg cfg = UnityExtensions.FindFirst<Ui_Treasure_ChestCfg>(this._chestCfgs, new Func<Ui_Treasure_ChestCfg, bool>(slot.MatchesLevel));
                if (cfg == null)
                {
                    cfg = this._chestCfgs[0];
                }
                // SpawnChest appends to chests, so calling init again adds to the chests already
                // listed.
                Ui_Treasure_chest chest = this.SpawnChest();
                chest.Icon.texture = UnityExtensions.GetTexture(cfg._iconName, "tex/items/", false);
                chest.Label.text = UnityExtensions.Localize(cfg._msg);
                chest.ChestData = new ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>(quest, cfg);
                chest.ActionButton.interactable = hasGoldKey;
            }
        }

        /// <summary>
        /// If a listed chest passes the filter, shows a message box with FadeOut as its callback.
        /// Otherwise it calls ui_btnCancel, which repeats the same check and fades out.
        /// </summary>
        public void ShowNoActionPoints()
        {
            if (this.chests.Find(PredicateCache.ActiveFilter ?? (PredicateCache.ActiveFilter = new Predicate<Ui_Treasure_chest>(PredicateCache.Instance.IsActive))) != null)
            {
                CardDraw.ShowMessageBox("角色已无行动力", "0_{0}{1}", null, true, new Action(this.FadeOut), null);
            }
            else
            {
                this.ui_btnCancel();
            }
        }

        /// <summary>
        /// Like init, but the count is the picked index with nothing added, so index 0 spawns no
        /// chests. The list is split on '-', and different arguments go to PickWeighted and
        /// GetTexture.
        /// </summary>
        public void Rebuild(object data)
        {
            bool flag = GameState.GetPackCount("{0}{1}") > 0;
            int num = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._treasureChestNum) + 0;
            Json_Quest quest = data as Json_Quest;
            ValueTuple<string, int>[] tupleArray = UnityExtensions.ParseWeighted(quest._chest, '-');
            for (int i = 0; i < num; i++)
            {
                ChestSlot slot = new ChestSlot {
                    chestLv = UnityExtensions.PickWeighted<string>(tupleArray, 0).Item1
                };
                Ui_Treasure_ChestCfg cfg = UnityExtensions.FindFirst<Ui_Treasure_ChestCfg>(this._chestCfgs, new Func<Ui_Treasure_ChestCfg, bool>(slot.MatchesLevel));
                if (cfg == null)
                {
                    cfg = this._chestCfgs[0];
                }
                Ui_Treasure_chest chest = this.SpawnChest();
                chest.Icon.texture = UnityExtensions.GetTexture(cfg._iconName, "tex/items/", true);
                chest.Label.text = UnityExtensions.Localize(cfg._msg);
                chest.ChestData = new ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>(quest, cfg);
                chest.ActionButton.interactable = flag;
            }
        }

        /// <summary>
        /// Another inactive, unlisted clone of the template.
        /// </summary>
        private Ui_Treasure_chest SpawnChestCopy()
        {
            Ui_Treasure_chest theClone = UnityEngine.Object.Instantiate<Ui_Treasure_chest>(this._chestProto, this._chestProto.transform.parent);
            ObjectUtil.SetActive(theClone.gameObject, false);
            return theClone;
        }

        /// <summary>
        /// Makes the template itself visible again.
        /// </summary>
        protected void ShowPrototype()
        {
            ObjectUtil.SetActive(this._chestProto.gameObject, true);
        }

        /// <summary>
        /// Same as ShowChestEffect, but a different first argument goes to CardDraw.ShowGameUi.
        /// </summary>
        public void OpenChestFallback(Ui_Treasure_chest chest)
        {
            ChestOpenContext context = new ChestOpenContext {
                chest = chest
            };
            context.chest.SecondaryButton.interactable = false;
            Action action2 = new Action(context.OnOpenComplete);
            ValueTuple<Json_Quest, Ui_Treasure_ChestCfg> tuple = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>) context.chest.ChestData;
            context.questCfg = tuple.Item1;
            context.chestCfg = tuple.Item2;
            CardDraw.ShowGameUi("Error no useable town cfg", new ValueTuple<int, Action>(context.chestCfg._lockLv, action2));
        }

        /// <summary>
        /// Keeps the chest active and grants loot with one more draw than the picked index. It then
        /// adds -1 to a pack count and enables the buttons only while the checked count is above 0.
        /// </summary>
        public void OpenChestReady(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, 782f, 385f);
            ValueTuple<Json_Quest, Ui_Treasure_ChestCfg> tuple = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>) chest.ChestData;
            Json_Quest item = tuple.Item1;
            Ui_Treasure_ChestCfg Item = tuple.Item2;
            int num = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(item, Item._chestLv, num, 1620f);
            GameState.AddPack("isReady", -1);
            bool b = GameState.GetPackCount("x{0}") > 0;
            using (List<Ui_Treasure_chest>.Enumerator enumerator = this.chests.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.ActionButton.interactable = b;
                }
            }
        }

        /// <summary>
        /// Passed to the fades as a callback: it clears the room and then destroys this panel.
        /// </summary>
        private void DisposeAndDestroy()
        {
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(base.gameObject);
        }

        /// <summary>
        /// Same fade with its own timing values.
        /// </summary>
        private void ShowLoadingTown()
        {
            Ui_Loading.colorInOut(Color.black, new Action(this.DisposeAndDestroy), new Action(GameFlow.ResumeGame), false, 1001f, 1725f);
        }

        /// <summary>
        /// Same flow as ShowChestEffect, with a different first argument to CardDraw.ShowGameUi.
        /// </summary>
        public void OpenChestAutoStart(Ui_Treasure_chest chest)
        {
            ChestOpenContext context = new ChestOpenContext {
                chest = chest
            };
            context.chest.SecondaryButton.interactable = false;
            Action action2 = new Action(context.OnOpenComplete);
            ValueTuple<Json_Quest, Ui_Treasure_ChestCfg> tuple = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>) context.chest.ChestData;
            context.questCfg = tuple.Item1;
            context.chestCfg = tuple.Item2;
            CardDraw.ShowGameUi("selfAiAwake", new ValueTuple<int, Action>(context.chestCfg._lockLv, action2));
        }

        /// <summary>
        /// Chests spawned by SpawnChest, in spawn order. The leave checks read it, and the openers
        /// set every entry's action button. Nothing here removes entries, and 4 is only the
        /// starting capacity.
        /// </summary>
        List<Ui_Treasure_chest> chests = new List<Ui_Treasure_chest>( 4 );

        private void FadeOut() {
            // Fades to black, then DisposeAndDestroy tears down this screen and GameFlow.ResumeGame
            // continues the flow.
            Ui_Loading.colorInOut(Color.black, DisposeAndDestroy, GameFlow.ResumeGame, true, 0.3F, 0.9F);
        }

        /// <summary>
        /// Inactive and not listed, like SpawnChest2.
        /// </summary>
        private Ui_Treasure_chest CreateHiddenChest() {
            Ui_Treasure_chest ret = UnityEngine.Object.Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(ret.gameObject, false);
            return ret;
        }

        /// <summary>
        /// Unlike the other clone helpers, this clone starts active and is registered in chests.
        /// </summary>
        private Ui_Treasure_chest SpawnChest()
        {
            var box = Instantiate(_chestProto, _chestProto.transform.parent);
	        ObjectUtil.SetActive(box.gameObject, true);
	        chests.Add(box);
	        return box;
        }

        /// <summary>
        /// Holds one rolled level so that MatchesLevel can be passed to FindFirst as a bound
        /// predicate.
        /// </summary>
        private sealed class ChestSlot
        {
            public string chestLv;

            // The chest config for a rolled level is the one with that level.
            internal bool MatchesLevel(Ui_Treasure_ChestCfg cfg)
            {
                // String equality, so a rolled level matches only a config whose _chestLv text is
                // identical.
                return cfg._chestLv == chestLv;
            }
        }
    }
}
