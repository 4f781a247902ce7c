/*
 * Runs a treasure screen where chests are cloned from a hidden prototype, opened, and turned into
 * loot. Open and Open1 fill each chest's ChestData with a (Json_Quest, Ui_Treasure_ChestCfg) tuple
 * and set its button from a GameState pack count. The chest handlers later cast that tuple back,
 * so a chest must pass through Open or Open1 before any handler receives it. Most handlers hide or
 * show the chest, play a sound, and grant loot through CardDraw.GrantChestLoot. Several then
 * change a pack count and re-set the button on every chest in chests. The transition helpers pass
 * a black fade to Ui_Loading with GameFlow.CloseSelf as the finishing callback.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
namespace SoulsGame
{
    public partial class Ui_Treasure : Ui_Generic
    {
        /// <summary>
        /// Hides the opened chest, grants its loot, spends one of a pack, then re-evaluates the
        /// buttons on every chest. One open can therefore lock all remaining chests once the
        /// checked count reaches zero.
        /// </summary>
        public void SetupKillChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.GetInstance().Sound._openLock.rResName, 240, 284);
            // An unboxing cast that throws InvalidCastException unless ChestData holds exactly
            // this tuple type, as set by Open or Open1.
            var data = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData;
            Json_Quest cfg = data.Item1;
            var chestCfg = data.Item2;
            // The roll count is the configured value plus one, so a setting of 2 gives 3 loot
            // rolls.
            int times = UnityExtensions.ReadInt(Cfg_Vals.GetInstance()._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(cfg, chestCfg._chestLv, times, 1896);

            GameState.AddPack("/cardSkills", -1);
            // The check runs after the decrement. A count of 0 disables the buttons of all chests
            // in chests, including hidden ones.
            bool unlock = GameState.GetPackCount("kill") > 0;
            foreach (var c in chests)
            {
                c.ActionButton.interactable = unlock;
            }
        }

        /// <summary>
        /// Unlike the Setup handlers, this shows the chest and plays the crush sound. It grants
        /// loot but changes no pack count and refreshes no buttons.
        /// </summary>
        public void ShowKillOpen(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.GetCurrent().Sound._crushChest.rResName, 1338, 1576);
            var data = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData;
            Json_Quest cfg = data.Item1;
            var chestCfg = data.Item2;
            int times = UnityExtensions.ReadInt(Cfg_Vals.GetCurrent()._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(cfg, chestCfg._chestLv, times, 1503);
        }

        /// <summary>
        /// The clone is parented next to the prototype so it joins the same layout. It starts
        /// inactive, so the caller must activate it.
        /// </summary>
        Ui_Treasure_chest InstantiateChest()
        {
            var o = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(o.gameObject, false);
            return o;
        }

        /// <summary>
        /// Ui_Loading fades to black and calls StartFade, then GameFlow.CloseSelf as the two
        /// callbacks.
        /// </summary>
        void PlayOpenTransition()
        {
            Ui_Loading.ShowWithCallbacks(Color.black, StartFade, GameFlow.CloseSelf, false, 1471, 1560);
        }

        /// <summary>
        /// Disposes GameFlow before destroying this object, while the object is still alive for the
        /// dispose.
        /// </summary>
        void ReleaseOnDestroy()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        Ui_Treasure_chest SpawnChest3()
        {
            var o = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(o.gameObject, false);
            return o;
        }

        public void ShowKillOpen1(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.GetInstance().Sound._openLock.rResName, 690, 1881);
            var data = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData;
            Json_Quest cfg = data.Item1;
            var chestCfg = data.Item2;
            int times = UnityExtensions.ReadInt(Cfg_Vals.GetShared()._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(cfg, chestCfg._chestLv, times, 322);

            GameState.AddPack("melee", -1);
            bool unlock = GameState.GetPackCount("") > 0;
            foreach (var c in chests)
            {
                c.ActionButton.interactable = unlock;
            }
        }

        Ui_Treasure_chest CloneChest()
        {
            var o = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(o.gameObject, false);
            return o;
        }

        void ReleaseOnClose()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        Ui_Treasure_chest AddChest()
        {
            var o = Instantiate(_chestProto, _chestProto.transform.parent);
            ObjectUtil.SetActive(o.gameObject, false);
            return o;
        }

        public void SetupSoundChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.GetLoaded().Sound._openLock.rResName, 1805, 1088);
            var data = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData;
            Json_Quest cfg = data.Item1;
            var chestCfg = data.Item2;
            int times = UnityExtensions.ReadInt(Cfg_Vals.GetLoaded()._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(cfg, chestCfg._chestLv, times, 849);

            GameState.AddPack("", -1);
            // This threshold is > 1, so at least 2 of the pack are needed. A count of 1 locks
            // every chest.
            bool unlock = GameState.GetPackCount("audio/snd/") > 1;
            foreach (var c in chests)
            {
                c.ActionButton.interactable = unlock;
            }
        }

        public void SetupFireChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.GetActive().Sound._openLock.rResName, 1357, 1278);
            var data = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData;
            Json_Quest cfg = data.Item1;
            var chestCfg = data.Item2;
            int times = UnityExtensions.ReadInt(Cfg_Vals.GetActive()._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(cfg, chestCfg._chestLv, times, 1471);

            GameState.AddPack("clear", -1);
            bool unlock = GameState.GetPackCount("bravovio_fire3") > 0;
            foreach (var c in chests)
            {
                c.ActionButton.interactable = unlock;
            }
        }

        /// <summary>
        /// Hides the prototype so only the inactive clones made from it can appear.
        /// </summary>
        protected override void DOStart()
        {
            ObjectUtil.SetActive(_chestProto.gameObject, false);
        }

        void PlayExitTransition()
        {
            Ui_Loading.PlayTransitionAlt(Color.black, StartExitFade, GameFlow.CloseSelf, false, 1518, 1362);
        }

        public void SetupRandomChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.LoadSharedInstance().Sound._openLock.rResName, 1378, 848);
            var data = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData;
            Json_Quest cfg = data.Item1;
            var chestCfg = data.Item2;
            // Adds 0, so the configured value is used as-is. A setting of 0 passes 0 rolls.
            int times = UnityExtensions.ReadInt(Cfg_Vals.GetDefault()._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(cfg, chestCfg._chestLv, times, 1599);

            GameState.AddPack("", -1);
            bool unlock = GameState.GetPackCount("0.65%35, 0.75%60, 0.85%10") > 0;
            foreach (var c in chests)
            {
                c.ActionButton.interactable = unlock;
            }
        }

        /// <summary>
        /// jsonData is cast with as, so a value of another type becomes null and json._chest then
        /// throws NullReferenceException.
        /// </summary>
        public override void Open(object jsonData)
        {
            // Buttons start enabled only when the count is at least 2.
            bool interactable = GameState.GetPackCount("_Color") > 1;
            int chestNum = UnityExtensions.ReadInt(Cfg_Vals.GetActive()._treasureChestNum) + 0;
            var json = jsonData as Json_Quest;
            // Splits the quest's chest string on the given separator into entries whose Item1 is
            // read as a chest level.
            var cnfgs = UnityExtensions.ParseConfigs(json._chest, '8');
            for (int i = 0; i < chestNum; i++)
            {
                // Every iteration reads entry 0, so all chests built here get the same level.
                var chestLv = UnityExtensions.GetAt<string>(cnfgs, 0).Item1;
                // Matches the level against each config's _chestLv. If nothing matches, the result
                // is null and triggers the fallback below.
                var chestCfg = UnityExtensions.FindKeyVal<Ui_Treasure_ChestCfg>(_chestCfgs, (c) => { return c._chestLv == chestLv; });
                if (chestCfg == null)
                {
                    // Falls back to the first config, so _chestCfgs must not be empty.
                    chestCfg = _chestCfgs[0];
                }
                var chest = CreateChest();
                chest.Icon.texture = UnityExtensions.GetTexture(chestCfg._iconName, "clear", false);
                chest.Label.text = UnityExtensions.Localize(chestCfg._msg);
                // Stores the pair that every chest handler later unboxes.
                chest.ChestData = new ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>(json, chestCfg);
                chest.ActionButton.interactable = interactable;

            }
        }

        void PlayFadeTransition()
        {
            Ui_Loading.FadeWithCallbacks(Color.black, StartFadeOut, GameFlow.CloseSelf, false, 1603, 237);
        }

        /// <summary>
        /// Packs the chest and its unboxed quest and config into a ChestOpenContext. It then
        /// dispatches "objKill" with the config's lock level and the context's OnOpenComplete. The
        /// context keeps the chest reachable until that callback runs.
        /// </summary>
        public void OnShowTreasureChest(Ui_Treasure_chest chest)
        {
            ChestOpenContext context = new ChestOpenContext();
            context.chest = chest;
            context.chest.SecondaryButton.interactable = true;
            var data = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)context.chest.ChestData;
            context.questCfg = data.Item1;
            context.chestCfg = data.Item2;
            Action onOpen = context.OnOpenComplete;
            CardDraw.Dispatch("objKill", new ValueTuple<int, Action>(context.chestCfg._lockLv, onOpen));
        }

        void OnHideChest()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        public void ResetCrushChest2(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.GetDefault().Sound._crushChest.rResName, 1419, 1695);
            var data = (ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>)chest.ChestData;
            Json_Quest cfg = data.Item1;
            var chestCfg = data.Item2;
            int times = UnityExtensions.ReadInt(Cfg_Vals.GetGlobal()._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(cfg, chestCfg._chestLv, times, 1135);
        }

        /// <summary>
        /// chestNum is the setting plus one, but the loop starts at 1. A setting of 3 gives
        /// chestNum 4 and builds chests for i = 1, 2 and 3, so 3 chests.
        /// </summary>
        public override void Open1(object jsonData)
        {
            bool interactable = GameState.GetPackCount("tavernSlotFlag") > 1;
            int chestNum = UnityExtensions.ReadInt(Cfg_Vals.GetCached()._treasureChestNum) + 1;
            var json = jsonData as Json_Quest;
            var cnfgs = UnityExtensions.ParseConfigs(json._chest, '|');
            for (int i = 1; i < chestNum; i++)
            {
                // Every iteration reads entry 1, so ParseConfigs must yield at least two entries
                // here.
                var chestLv = UnityExtensions.GetAt<string>(cnfgs, 1).Item1;
                var chestCfg = UnityExtensions.FindKeyVal<Ui_Treasure_ChestCfg>(_chestCfgs, (c) => { return c._chestLv == chestLv; });
                if (chestCfg == null)
                {
                    // Uses the second config as the fallback, so _chestCfgs needs at least two
                    // items.
                    chestCfg = _chestCfgs[1];
                }
                var chest = CreateChestCopy();
                chest.Icon.texture = UnityExtensions.GetTexture(chestCfg._iconName, "block", true);
                chest.Label.text = UnityExtensions.Localize(chestCfg._msg);
                chest.ChestData = new ValueTuple<Json_Quest, Ui_Treasure_ChestCfg>(json, chestCfg);
                chest.ActionButton.interactable = interactable;

            }
        }

        /// <summary>
        /// If any chest matches PredicateCache.Instance.IsActive, a message box is shown with
        /// PlayLibraryTransition as its callback and the scene load is skipped. Otherwise the chest
        /// scene loads.
        /// </summary>
        public void OpenChestList()
        {
            if (chests.Find(PredicateCache.Instance.IsActive) != null)
            {
                CardDraw.ShowMessageBox("/Assets", "ui_nodeTreasure", null, true, PlayLibraryTransition, null);
                return;
            }
            LoadChestScene();
        }
    }
}
