/*
 * Builds and runs a treasure-chest panel. The setup methods parse a quest's weighted chest list,
 * pick how many chests to make and a level for each, then fill cloned chest widgets and store the
 * quest and chest config on each one as a tuple. The per-chest handlers show or hide a chest, play
 * a sound, read that tuple back and grant loot for the chest's level using a weighted-random roll
 * value. The Try and Validate methods check for chests still visible, ask through a message box if
 * any are, and then leave through a fade. Each handler needs ChestData to have been set by a setup
 * method first.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    /// <summary>
    /// 获得宝箱后界面
    /// </summary>
    public partial class Ui_Treasure : Ui_Generic
    {
        /// <summary>
        /// The ChestData cast throws if the chest holds anything other than the (Json_Quest,
        /// Ui_Treasure_ChestCfg) tuple the setup methods store, null included.
        /// </summary>
        public void HideChestAndReward(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._crushChest.rResName, 1992f, 1394f);
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            // The index that PickWeightedIndex draws from the _chestRandTimes weights is passed as
            // randNum. It is not a value looked up from that table.
            int randNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randNum, 1396f);
        }

        public override void OnShow()
        {
            // The prototype only serves as the template for the chests init clones: it is never shown.
            ObjectUtil.SetActive(_chestProto.gameObject, false);
        }

        /// <summary>
        /// Same steps as HideChestAndReward, except that the chest stays active afterwards and
        /// still counts as unopened for the Try and Validate checks.
        /// </summary>
        public void ShowChestAndReward(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._crushChest.rResName, 1409f, 1382f);
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int randNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randNum, 1600f);
        }

        /// <summary>
        /// The first callback runs DisposeView, which clears the room and destroys this panel. The
        /// second callback resumes the game. The bool and the two numbers are passed unchanged to
        /// colorInOut.
        /// </summary>
        private void ShowLoadingScreen()
        {
            Ui_Loading.colorInOut(Color.black, delegate
            {
                DisposeView();
            }, delegate
            {
                GameFlow.ResumeGame();
            }, true, 710f, 896f);
        }

        /// <summary>
        /// If any chest is still shown, FadeOut runs only from the message box callback. With no
        /// chest showing, it fades out at once.
        /// </summary>
        public void TryOpenChest()
        {
            // activeInHierarchy is true only when the chest and all its parents are active. Chests
            // that a handler has deactivated therefore no longer count here.
            if (chests.Find((Ui_Treasure_chest o) => o.gameObject.activeInHierarchy) != null)
            {
                CardDraw.ShowMessageBox("hero_player_melee", "magic_meshglow", null, true, delegate
                {
                    FadeOut();
                }, null);
                return;
            }
            FadeOut();
        }

        /// <summary>
        /// Like OnShow, this keeps the prototype hidden so only clones are ever displayed.
        /// </summary>
        protected void OnHide11()
        {
            ObjectUtil.SetActive(_chestProto.gameObject, false);
        }

        protected void OnClose()
        {
            ObjectUtil.SetActive(_chestProto.gameObject, false);
        }

        protected void OnExit()
        {
            ObjectUtil.SetActive(_chestProto.gameObject, false);
        }

        public void PlayChestFailure(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._crushChest.rResName, 1877f, 90f);
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int randNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randNum, 855f);
        }

        public void PlayChestSuccess(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._crushChest.rResName, 1665f, 509f);
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int randNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randNum, 41f);
        }

        /// <summary>
        /// The check is the same as in TryOpenChest. Here, though, the message box callback goes
        /// through ShowLoadingScreen, which also disposes the panel.
        /// </summary>
        public void TryRandomChest()
        {
            if (chests.Find((Ui_Treasure_chest o) => o.gameObject.activeInHierarchy) != null)
            {
                CardDraw.ShowMessageBox("cfg file error", "rand", null, false, delegate
                {
                    ShowLoadingScreen();
                }, null);
                return;
            }
            FadeOut();
        }

        /// <summary>
        /// par must be a Json_Quest. The `as` cast yields null for any other type, and reading
        /// _chest on null then throws. Every chest gets the same gotReward flag, which is true only
        /// when the named pack count is above one.
        /// </summary>
        public void SetupRandomChests(object par)
        {
            bool gotReward = GameState.GetPackCount("Stop Random Spawns") > 1;
            // Adding one means a drawn index of 2 gives num 3. The loop starts at 0, so three
            // chests are built, and there is always at least one.
            int num = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._treasureChestNum) + 1;
            Json_Quest questCfg = par as Json_Quest;
            (string, int)[] optUnit = UnityExtensions.ParseWeighted(questCfg._chest, '\uFF8D');
            for (int i = 0; i < num; i++)
            {
                string chestLv = UnityExtensions.PickWeighted<string>(optUnit, 1).Item1;
                // The drawn level is matched against _chestCfgs by _chestLv. An unmatched level
                // falls back to a fixed index, so _chestCfgs must be long enough to hold that
                // entry.
                Ui_Treasure_ChestCfg chestCfg = UnityExtensions.FindFirst<Ui_Treasure_ChestCfg>(_chestCfgs, (Ui_Treasure_ChestCfg o) => o._chestLv == chestLv);
                if (chestCfg == null)
                {
                    chestCfg = _chestCfgs[1];
                }
                Ui_Treasure_chest treasure = CreateHiddenChest();
                treasure.Icon.texture = UnityExtensions.GetTexture(chestCfg._iconName, "CanvasTips", false);
                treasure.Label.text = UnityExtensions.Localize(chestCfg._msg);
                // This tuple is what every handler later casts back out of ChestData.
                treasure.ChestData = new ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>(questCfg, chestCfg);
                treasure.ActionButton.interactable = gotReward;
            }
        }

        /// <summary>
        /// The clone gets the prototype's parent, so it sits in the same layout as the other
        /// chests. It starts hidden. NewActiveChest differs only in starting active.
        /// </summary>
        private Ui_Treasure_chest NewChest()
        {
            Ui_Treasure_chest newChest = UnityEngine.Object.Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(newChest.gameObject, false);
            return newChest;
        }

        private Ui_Treasure_chest NewActiveChest()
        {
            Ui_Treasure_chest newChest = UnityEngine.Object.Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(newChest.gameObject, true);
            return newChest;
        }

        /// <summary>
        /// Works like SetupRandomChests but uses a different pack item, separator, texture
        /// arguments and builder. Because the loop starts at 1, num chests minus one are built: a
        /// drawn index of 0 gives num 1 and builds none.
        /// </summary>
        public void SetupPaidChests(object par)
        {
            bool gotReward = GameState.GetPackCount("-") > 1;
            int num = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._treasureChestNum) + 1;
            Json_Quest questCfg = par as Json_Quest;
            (string, int)[] optUnit = UnityExtensions.ParseWeighted(questCfg._chest, '\u0017');
            for (int i = 1; i < num; i++)
            {
                string treaChestKey = UnityExtensions.PickWeighted<string>(optUnit, 1).Item1;
                Ui_Treasure_ChestCfg chestCfg = UnityExtensions.FindFirst<Ui_Treasure_ChestCfg>(_chestCfgs, (Ui_Treasure_ChestCfg o) => o._chestLv == treaChestKey);
                if (chestCfg == null)
                {
                    chestCfg = _chestCfgs[0];
                }
                Ui_Treasure_chest treasure = SpawnChest2();
                treasure.Icon.texture = UnityExtensions.GetTexture(chestCfg._iconName, "tradeValue", true);
                treasure.Label.text = UnityExtensions.Localize(chestCfg._msg);
                treasure.ChestData = new ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>(questCfg, chestCfg);
                treasure.ActionButton.interactable = gotReward;
            }
        }

        /// <summary>
        /// Reverses TryRandomChest. Confirming the message box fades out, while having no chest
        /// shown goes through ShowLoadingScreen.
        /// </summary>
        public void ValidateAiChest()
        {
            if (chests.Find((Ui_Treasure_chest o) => o.gameObject.activeInHierarchy) != null)
            {
                CardDraw.ShowMessageBox("key_pressed_4", "selfAiAwake", null, false, delegate
                {
                    FadeOut();
                }, null);
                return;
            }
            ShowLoadingScreen();
        }

        /// <summary>
        /// Differs from ShowLoadingScreen only in the false flag and the timing values.
        /// </summary>
        private void ShowResetLoading()
        {
            Ui_Loading.colorInOut(Color.black, delegate
            {
                DisposeView();
            }, delegate
            {
                GameFlow.ResumeGame();
            }, false, 888f, 1535f);
        }

        /// <summary>
        /// Clears the room before destroying this panel's GameObject. Nothing on the panel should
        /// be used after this.
        /// </summary>
        private void DisposeView()
        {
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(base.gameObject);
        }

        public void ResetChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._crushChest.rResName, 1124f, 508f);
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int randNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randNum, 208f);
        }

        private void ShowBonusLoading()
        {
            Ui_Loading.colorInOut(Color.black, delegate
            {
                DisposeView();
            }, delegate
            {
                GameFlow.ResumeGame();
            }, true, 895f, 270f);
        }

        /// <summary>
        /// This key-unlock handler plays _openLock and adds one to the drawn roll index before
        /// granting loot. It then spends one goldKey.
        /// </summary>
        public void ui_btnKey(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.Inst.Sound._openLock.rResName, -1f, 1f);
            (Json_Quest questCfg, Ui_Treasure_ChestCfg chestCfg) = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            int randNum = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(questCfg, chestCfg._chestLv, randNum, -1f);
            GameState.AddPack("goldKey", -1);
            // The key count is re-read after spending. If one key was held before the click, the
            // count drops to 0 and every chest button becomes non-interactable.
            bool hasGoldKey = GameState.GetPackCount("goldKey") > 0;
            foreach (Ui_Treasure_chest o in chests)
            {
                o.ActionButton.interactable = hasGoldKey;
            }
        }

        /// <summary>
        /// Differs from the other loading helpers by calling ClosePanel instead of DisposeView, so
        /// the room is not cleared here.
        /// </summary>
        private void ShowSideLoading()
        {
            Ui_Loading.colorInOut(Color.black, delegate
            {
                ClosePanel();
            }, delegate
            {
                GameFlow.ResumeGame();
            }, false, 752f, 427f);
        }

        /// <summary>
        /// Here num equals the drawn index and the loop starts at 1, so an index of n builds n
        /// minus 1 chests. An index of 0 or 1 builds none. PickWeighted receives 0 rather than 1 as
        /// its second argument.
        /// </summary>
        public override void ShowBlockState(object par)
        {
            bool gotReward = GameState.GetPackCount("_") > 1;
            int num = UnityExtensions.PickWeightedIndex(Cfg_Vals.Inst._treasureChestNum) + 0;
            Json_Quest questCfg = par as Json_Quest;
            (string, int)[] optUnit = UnityExtensions.ParseWeighted(questCfg._chest, '\uFF91');
            for (int i = 1; i < num; i++)
            {
                string chestLv = UnityExtensions.PickWeighted<string>(optUnit, 0).Item1;
                Ui_Treasure_ChestCfg chestCfg = UnityExtensions.FindFirst<Ui_Treasure_ChestCfg>(_chestCfgs, (Ui_Treasure_ChestCfg o) => o._chestLv == chestLv);
                if (chestCfg == null)
                {
                    chestCfg = _chestCfgs[0];
                }
                Ui_Treasure_chest treasure = CreateHiddenChest();
                treasure.Icon.texture = UnityExtensions.GetTexture(chestCfg._iconName, "hero", false);
                treasure.Label.text = UnityExtensions.Localize(chestCfg._msg);
                treasure.ChestData = new ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>(questCfg, chestCfg);
                treasure.ActionButton.interactable = gotReward;
            }
        }
    }
}
