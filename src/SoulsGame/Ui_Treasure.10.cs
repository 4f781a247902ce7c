/*
 * Drives the treasure-chest panel: ApplyChestData builds the configured number of chests plus one,
 * storing a (quest, config) tuple in each chest's ChestData, and the unlock, open and crush
 * handlers later unpack that tuple to grant loot through CardDraw.GrantChestLoot. Ui_open and
 * ActivateTagChest also take one pack from GameState and then set every chest's ActionButton from
 * a pack count, so one open can disable all the remaining chests. The two Show…OrSpawnChest
 * methods open no panel while any chest in chests is active, and the release methods dispose the
 * flow before destroying the panel object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    //机关宝箱(Ui_Treasure)
    public partial class Ui_Treasure:Ui_Generic
    {
        #region 机关宝箱UI

		#region 宝箱机关UI显示

        /// <summary>
        /// 解锁宝箱
        /// 1.禁用宝箱按钮
        /// 2.解锁完成后隐藏宝箱并生成宝箱奖励
        /// </summary>
        public void Ui_UnlockChest(Ui_Treasure_chest chest)
        {
            // Disabling the button before dispatching keeps it from starting another unlock for
            // the same chest.
            chest.SecondaryButton.interactable = false;
            // ChestData must hold the (Json_Quest, Ui_Treasure_ChestCfg) tuple set in
            // ApplyChestData; anything else makes this unboxing cast throw.
            var questCfg = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            var (quest, lockCfg) = questCfg;//任务数据
            // Hiding the chest and granting loot are not done here but wrapped in this callback;
            // it draws _chestRandTimes + 1 times, so a setting of 2 gives 3 draws.
            Action onOpen = () =>
            {
                ObjectUtil.SetActive(chest.gameObject, false);
                int cnt = UnityExtensions.ToInt(Cfg_Vals.Inst._chestRandTimes) + 1;
                CardDraw.GrantChestLoot(quest, lockCfg._chestLv, cnt, -1f);
            };
            // The lock level and the callback are passed together as one tuple argument.
            CardDraw.Dispatch("mana", (lockCfg._lockLv, onOpen));
        }

   		/// <summary>
        /// 已有显示中的宝箱时弹出提示，否则显示开宝箱界面
        /// </summary>
        public void ShowWallOrSpawnChest()
        {
            // Find returns null when no chest is active, and Unity's bool conversion on the
            // component treats null as false.
            var box = chests.Find(x => x.gameObject.activeSelf);
	        if (box)
	        {
				CardDraw.ShowMessageBox("wall", "name", null, true, PlayGuideTransition, null);

                return;
			}
            ShowChestPanel();
        }


        /// <summary>
        /// 开宝箱解锁UI
        /// 1.解锁音效
        /// 2.宝箱奖励
        /// </summary>
        public void Ui_open(Ui_Treasure_chest chest)
        {
            // Unlike the unlock path, this makes the chest active rather than hiding it.
            ObjectUtil.SetActive(chest.gameObject, true);
            //解锁音乐
            UnityExtensions.PlaySound(Cfg_BasePfb.LoadSharedInstance().Sound._openLock.rResName, 1840f, 1320f);            //新播
            //宝箱奖励
            var questCfg = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            var (quest, lockCfg) = questCfg;//任务数据
            // The + 0 keeps the draw count equal to the setting, which is one fewer than
            // Ui_UnlockChest grants.
            int cnt = UnityExtensions.ToInt(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(quest, lockCfg._chestLv, cnt, 1781f);

            // The pack count below is read after this deduction.
            GameState.AddPack("elite", -1);
            // A single remaining pack is enough for the buttons to stay clickable.
            var isElite = GameState.GetPackCount("magic_auracast") > 0;//是精英

            // Every chest, including the one just opened, gets the same interactable state.
            foreach (var box in chests)
            {
                box.ActionButton.interactable = isElite;
            }
        }

        /// <summary>
        /// 砸碎宝箱
        /// 1.砸碎音效
        /// 2.宝箱奖励
        /// </summary>
        public void ActivateCrushChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.LoadSharedInstance().Sound._crushChest.rResName, 402f, 114f);//break_the_chest
            var questCfg = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            var (quest, lockCfg) = questCfg;//任务数据

            int cnt = UnityExtensions.ToInt(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(quest, lockCfg._chestLv, cnt, 215f);
		}

        /// <summary>
        /// Dispose2 runs before the panel is destroyed; Unity's Destroy takes effect at the end of
        /// the frame, so code after this call still runs on the panel.
        /// </summary>
        private void ReleasePanel()
        {
			GameFlow.Dispose2();
			ObjectUtil.Destroy(gameObject);
		}

        /// <summary>
        /// 已有显示中的宝箱时弹出提示，否则显示开宝箱界面2
        /// </summary>
        public void ShowX2OrSpawnChest()
        {
            var box = chests.Find(x => x.gameObject.activeSelf);
	        if (box)
	        {
				CardDraw.ShowMessageBox("Ⅷ", "x2", null, true, ShowRewardTransition, null);

                return;
			}
            ShowTagChestPanel();
        }

        /// <summary>
        /// The clone is placed under the prototype's parent and starts hidden until a caller
        /// activates it.
        /// </summary>
        private Ui_Treasure_chest OpenBox2()
        {
            var box = Instantiate(_chestProto, _chestProto.transform.parent);
	        ObjectUtil.SetActive(box.gameObject, false);
	        return box;
        }

        /// <summary>
        /// 开宝箱解锁UI2
        /// 1.解锁音效
        /// 2.宝箱奖励
        /// </summary>
        public void ActivateTagChest(Ui_Treasure_chest chest)
        {
            // This variant hides the chest, where Ui_open shows it; otherwise it follows the same
            // loot, pack and button-gate steps with its own keys.
            ObjectUtil.SetActive(chest.gameObject, false);
            //解锁音乐
            UnityExtensions.PlaySound(Cfg_BasePfb.LoadSharedInstance().Sound._openLock.rResName, 1880f, 1204f);            //新播
            //宝箱奖励
            var questCfg = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            var (quest, lockCfg) = questCfg;//任务数据
            int cnt = UnityExtensions.ToInt(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(quest, lockCfg._chestLv, cnt, 1432f);

            GameState.AddPack("tag", -1);
            var isElite = GameState.GetPackCount("icon") > 0;

            foreach (var box in chests)
            {
                box.ActionButton.interactable = isElite;
            }
        }

        /// <summary>
        /// 砸碎宝箱2
        /// 1.砸碎音效
        /// 2.宝箱奖励
        /// </summary>
        public void ResetCrushChest(Ui_Treasure_chest chest)
        {
            // This draws _chestRandTimes + 1 times and hides the chest, where ActivateCrushChest
            // draws exactly the setting and shows the chest.
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.LoadSharedInstance().Sound._crushChest.rResName, 183f, 991f);//break_the_chest
            var questCfg = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            var (quest, lockCfg) = questCfg;//任务数据

            int cnt = UnityExtensions.ToInt(Cfg_Vals.Inst._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(quest, lockCfg._chestLv, cnt, 569f);
		}

		public void Ui_CrushChest3(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, false);
            UnityExtensions.PlaySound(Cfg_BasePfb.LoadSharedInstance().Sound._crushChest.rResName, 1361f, 712f);//break_the_chest
            var questCfg = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            var (quest, lockCfg) = questCfg;//任务数据

            int cnt = UnityExtensions.ToInt(Cfg_Vals.Inst._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(quest, lockCfg._chestLv, cnt, 564f);
		}

		#endregion

		#region 选择解锁难度

		/// <summary>
        ///  选择解锁难度
        /// 1.实例化难度，并传递任务
        /// 2.判定难度的可选状态
        /// 3.根据难度配置难度格子ui
        /// </summary>
        public override void ApplyChestData(object data)
        {
	        // This is read once, so every chest created in this call gets the same ActionButton
	        // state.
	        var canElite = GameState.GetPackCount("0101") > 0; //可选精英级难度

	        // One more chest than configured: a _treasureChestNum of 3 creates 4 chests.
	        var treasureChestNum = UnityExtensions.ToInt(Cfg_Vals.Inst._treasureChestNum) + 1; //生成开启难度的宝箱
	        // data must be a Json_Quest: the as cast gives null for anything else, and reading
	        // _chest on the next line would then throw.
	        var quest = data as Json_Quest;
			var diffs = UnityExtensions.SplitPairs(quest._chest, '|');
	        for (var i = 0; i < treasureChestNum; i++)
	        {
		        // Each chest draws its level from the weighted pairs on its own, so levels can
		        // repeat across chests.
		        var chestLv = UnityExtensions.PickWeighted(diffs, 1).Item1;
		        var cfg = UnityExtensions.FindKeyVal(_chestCfgs, val => val._chestLv == chestLv);
		        // A level with no matching config falls back to the first entry, which needs
		        // _chestCfgs to be non-empty.
		        if (cfg == null) cfg = _chestCfgs[0];
		        var chest = CreateChest();
		        chest.Icon.texture = (Texture)UnityExtensions.GetTexture(cfg._iconName, "{0}|{1}", true);
		        chest.Label.text = UnityExtensions.Localize(cfg._msg);
		        // This boxed tuple is what the unlock, open and crush handlers cast back and
		        // deconstruct.
		        chest.ChestData = (quest, cfg);
		        chest.ActionButton.interactable = canElite;
	        }
        }

        /// <summary>
        /// 点击关闭解锁难度选择界面
        /// </summary>
        private void ClosePanel()
        {
			// Same teardown order as ReleasePanel: dispose the flow, then destroy the panel.
			GameFlow.Dispose2();
			ObjectUtil.Destroy(gameObject);
		}

		public void Ui_CrushChest4(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.LoadSharedInstance().Sound._crushChest.rResName, 1760f, 892f);//break_the_chest
            var questCfg = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            var (quest, lockCfg) = questCfg;//任务数据

            int cnt = UnityExtensions.ToInt(Cfg_Vals.Inst._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(quest, lockCfg._chestLv, cnt, 85f);
		}

		public void PlayCrushChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.LoadSharedInstance().Sound._crushChest.rResName, 1573f, 117f);//break_the_chest
            var questCfg = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            var (quest, lockCfg) = questCfg;//任务数据

            int cnt = UnityExtensions.ToInt(Cfg_Vals.Inst._chestRandTimes) + 1;
            CardDraw.GrantChestLoot(quest, lockCfg._chestLv, cnt, 1657f);
		}

        private void ReleaseOverlay()
        {
			GameFlow.Dispose2();
			ObjectUtil.Destroy(gameObject);
		}

		/// <summary>
		/// Shows the chest and draws exactly _chestRandTimes times.
		/// </summary>
		public void AdvanceCrushChest(Ui_Treasure_chest chest)
        {
            ObjectUtil.SetActive(chest.gameObject, true);
            UnityExtensions.PlaySound(Cfg_BasePfb.LoadSharedInstance().Sound._crushChest.rResName, 566f, 689f);//break_the_chest
            var questCfg = ((Json_Quest, Ui_Treasure_ChestCfg))chest.ChestData;
            var (quest, lockCfg) = questCfg;//任务数据

            int cnt = UnityExtensions.ToInt(Cfg_Vals.Inst._chestRandTimes) + 0;
            CardDraw.GrantChestLoot(quest, lockCfg._chestLv, cnt, 226f);
		}
        #endregion
        #endregion
    }
}
