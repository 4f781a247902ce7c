/*
 * Fills the quest panel's slots and builds the confirmation dialogs that are opened from those
 * slots. The quest list is rebuilt from the pending quest, if there is one, followed by the quests
 * of the chosen world position. Each slot is written from its quest, and the slot keeps the quest
 * as BoundData. Each reward object's id goes into slotNames, where the tooltip handlers look it
 * up. A binding method must run before the hint and tooltip methods, because they read only what
 * binding stored. The hint methods check deck stats against a hero value, then open a message box
 * whose confirm action comes from a QuestActionContext.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Quest : Ui_Generic
    {
        /// <summary>
        /// Builds a label for a quest from three pieces. The first piece is chosen by the text
        /// before '{' in _check, and unmatched keys fall back to "allAtkBase". The second comes
        /// from the first segment of _tag, and unmatched values give "rand". The third is the
        /// wrapper format, chosen by a second split of _tag on a different separator. String
        /// comparison is exact, so the first matching branch wins.
        /// </summary>
        private string BuildQuestLabel2(Save_Quest data)
        {
            string checkKey = UnityExtensions.SafeSplitGet(data._check, '{');
            string rClas = "allAtkBase";
            if (checkKey == "Unknown")
            {
                rClas = "";
            }
            else if (checkKey == "Error no useable town cfg")
            {
                rClas = "==";
            }
            else if (checkKey == "1")
            {
                rClas = "kill";
            }
            else if (checkKey == "")
            {
                rClas = "_desc";
            }
            else if (checkKey == "")
            {
                rClas = "工坊不收购物品";
            }
            // Each matched tag segment takes its text from LookupText with a fixed colour; the
            // last argument is 1 for some cases and 0 for others.
            string rResultStr = UnityExtensions.SafeSplitFirst(data._tag, '\uFF84') switch
            {
                "真的不再玩玩了吗？" => UnityExtensions.LookupText("tex/cards/", UnityEngine.Color.white, 1),
                "end" => UnityExtensions.LookupText("tex/ui/", UnityEngine.Color.yellow, 1),
                "Mouse X" => UnityExtensions.LookupText("_Updater", UnityEngine.Color.red, 1),
                "{0}{1}" => UnityExtensions.LookupText("==", UnityEngine.Color.red, 0),
                "def" => UnityExtensions.LookupText("{0} +{1}", UnityEngine.Color.red, 0),
                _ => "rand",
            };
            switch (UnityExtensions.SafeSplitGet(data._tag, '\uFFC3'))
            {
                case "tex/fx/":
                    return $"{rClas}ⅩⅩ{rResultStr}";
                case "wall":
                    return $" {rClas}再次行动{rResultStr}";
                default: return $"dungeon update : {{0}}{rClas}Got card{rResultStr}";
            }
        }

        /// <summary>
        /// Reads the reward id that binding stored for this object. An object that binding never
        /// registered yields null, so nothing is shown.
        /// </summary>
        public void ShowTooltip3(GameObject go)
        {
            slotNames.TryGetValue(go, out var str);
            if (str != null)
            {
                CardDraw.ShowItemDescription(str);
            }
        }

        /// <summary>
        /// Opens a confirmation dialog for the quest bound to the slot. Before it opens, there are
        /// two stat gates and a card scan, and the scan decides whether one extra warning is added.
        /// </summary>
        public void ShowGoldRewardHint(Ui_Quest_Slot slot)
        {
            var context = new QuestActionContext();
            context.Owner = this;
            var stats = CardDraw.GetDeckStats(GameState.CardCollection);
            var global38 = stats.Item3;
            var global39 = stats.Item4;
            // The fallback of -1 makes hp / 5 equal 0 under C# integer division, and any deck
            // value above -1 fails the first gate.
            int hp = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1);
            // Worked example for the two gates: with hp 50, Item3 30 and Item4 45, the first gate
            // passes because 30 is not above 50. The second gate blocks because 15 is greater than
            // 50 / 5 = 10.
            if (global38 > hp)
            {
                CardDraw.ShowMessageBox("已到达房间出口", "gold", null, true, null, null);
                return;
            }
            if (global39 - global38 > hp / 5)
            {
                CardDraw.ShowMessageBox("noMana", "self", null, false, null, null);
                return;
            }

            bool flag = false;
            // The loop stops at the first card that cannot be clicked and has _hpRate below 500;
            // finding one sets flag.
            foreach (Save_Card item in GameState.CardCollection)
            {
                if (item.canClick() == false && item._hpRate < 500f)
                {
                    flag = true;
                    break;
                }
            }
            // A low player _hpRate overrides the scan and clears flag, so in that case the warning
            // is always appended.
            if (GameState.PlayerStats._hpRate < 946f)
            {
                flag = false;
            }

            // The slot must already have been bound by BindQuests or BindSlotRewards. Otherwise
            // the as-cast gives null and reading _name fails.
            context.quest = slot.BoundData as Save_Quest;
            // The dialog gets context.aee as its confirm action. Owner and quest are set on the
            // context beforehand, so they are in place when the action runs.
            Action fun1 = context.aee;
            var e = "goldKey" + context.quest._name + "bravovio_fire3";
            if (context.quest.GetQuestCfg()._noGiveUp)
            {
                e = e + "skill_1" + UnityExtensions.LookupText("onDragStart", Cfg_BasePfb.Inst._color._warning, 1);
            }
            if (flag == false)
            {
                e = e + "isInHand" + UnityExtensions.LookupText("Up", Cfg_BasePfb.Inst._color._warning, 0);
            }
            CardDraw.ShowMessageBox("objHint", e, null, true, fun1, null);
        }

        /// <summary>
        /// Follows the same flow as ShowGoldRewardHint, but the gate uses leadership and hp / 6.
        /// The card scan skips skill cards, and the quest flag comes from GetBuildCfg.
        /// </summary>
        public void OnBuildDesc(Ui_Quest_Slot slot)
        {
            var context = new QuestActionContext();
            context.Owner = this;
            var stats = CardDraw.GetDeckStats(GameState.CardCollection);
            var global38 = stats.Item3;
            var global39 = stats.Item4;
            int hp = GameState.GetHeroValue<int>(OfficerAbility.leadership, -1);
            if (global38 > hp)
            {
                CardDraw.ShowMessageBox("携带补给", "0.65%35, 0.75%60, 0.85%10", null, true, null, null);
                return;
            }
            if (global39 - global38 > hp / 6)
            {
                CardDraw.ShowMessageBox("tk2dUIAudioManager", "trade", null, true, null, null);
                return;
            }

            bool flag = false;
            foreach (Save_Card item in GameState.CardCollection)
            {
                if (!item.rIsSkillCard && item._hpRate < 1688f)
                {
                    flag = true;
                    break;
                }
            }
            // Here the low player _hpRate check sets flag to true, which suppresses the warning
            // below. ShowGoldRewardHint does the opposite.
            if (GameState.PlayerStats._hpRate < 1822f)
            {
                flag = true;
            }

            context.quest = slot.BoundData as Save_Quest;
            Action fun1 = context.aee;
            var e = "0_{0}{1}" + context.quest._name + "ready";
            if (context.quest.GetBuildCfg()._noGiveUp)
            {
                e = e + "Vals_Audio" + UnityExtensions.LookupText("bravovio_magic", Cfg_BasePfb.Inst._color._warning, 1);
            }
            if (flag == false)
            {
                e = e + "wall" + UnityExtensions.LookupText("不符合的的材料组合", Cfg_BasePfb.Inst._color._warning, 0);
            }
            CardDraw.ShowMessageBox("relic1", e, null, false, fun1, null);
        }

        /// <summary>
        /// Intentionally has no body; nothing is reset for this panel.
        /// </summary>
        protected override void ResetView()
        {
        }

        public override void BindQuests(object obj)
        {
            // The pending quest, when present, is added first, so it takes slot 0 and every world
            // quest moves down one slot.
            QuestList.Clear();
            var complete = CardDraw.GetPendingQuest();
            if (complete != null)
            {
                QuestList.Add(complete);
            }
            var strResult = obj as string;
            // The result is stored in the worldPos field, so the quest list shown comes from the
            // position named by obj.
            worldPos = GameState.GetWorldPos(strResult);
            List<Save_Quest> global40 = worldPos._quest;
            QuestList.AddRange(global40);

            // Both loops start at 0. Slot j always shows QuestList[j].
            for (int i = 0; i < _slots.Length; i++)
            {
                ObjectUtil.SetActive(_slots[i].gameObject, true);
            }

            for (int j = 0; j < _slots.Length; j++)
            {
                // Slots at or past QuestList.Count are not rewritten. They stay active from the
                // first loop and keep their earlier content and BoundData.
                if (j >= QuestList.Count)
                {
                    break;
                }

                var slot = _slots[j];
                ObjectUtil.SetActive(slot.gameObject, true);
                var quest = QuestList[j];
                slot.TitleText.text = quest._name;
                slot.ProgressText.text = quest._desc;
                slot.CheckText.text = BuildQuestLabel1(quest);

                // Reward objects past the quest's reward count are hidden. With 3 rewards and 5
                // objects, objects 3 and 4 are deactivated.
                for (int k = 0; k < slot.RewardObjects.Length; k++)
                {
                    var item = slot.RewardObjects[k];
                    if (k < quest._reward.Count)
                    {
                        ObjectUtil.SetActive(item, true);
                        // Each reward string is split on a control-character separator. Index 1
                        // holds the id, which goes to slotNames and is tested by IsCardReward.
                        var split = UnityExtensions.Split2(quest._reward[k], '\u0019');
                        slotNames[item] = split[1];
                        if (!CardDraw.IsCardReward(split[1]))
                        {
                            var asset = Cfg_Item.Inst.GetItem(split[1]);
                            // The count is read from the split parts; zero or below shows a fixed
                            // string in place of the number.
                            var rewardNum = UnityExtensions.ReadOr<int>(split, 0, 1);

                            UnityExtensions.GetRawImage(item, "aimDir").texture = UnityExtensions.GetTexture(asset._icon, "Splash", false);
                            UnityExtensions.GetText(item, "Objs").text = rewardNum > 0 ? rewardNum.ToString() : "@tk2dUpdateManager";
                        }
                        else
                        {
                            // Card rewards are parsed from split[0] here, and the icon comes from
                            // the parsed result's first item.
                            var result = CardDraw.ParseCardReward(split[0]);
                            UnityExtensions.GetRawImage(item, "{0} = {1} +{2}%\n").texture = UnityExtensions.GetTexture(result.Item1._icon, "Normal Speed", true);
                            UnityExtensions.GetText(item, "dropCard").text = "{0:F0}/{1:F0}";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(item, false);
                    }
                }

                // BoundData is assigned last and is what the hint methods read back.
                slot.BoundData = quest;
            }
        }

        /// <summary>
        /// Same gate and scan pattern as ShowGoldRewardHint, using battleSkill and hp / 6. Its card
        /// and player _hpRate thresholds differ, and the quest flag is read from rMaxNum().
        /// </summary>
        public void ShowFailHint(Ui_Quest_Slot slot)
        {
            var context = new QuestActionContext();
            context.Owner = this;
            var stats = CardDraw.GetDeckStats(GameState.CardCollection);
            var global38 = stats.Item3;
            var global39 = stats.Item4;
            int hp = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1);
            if (global38 > hp)
            {
                CardDraw.ShowMessageBox("{0} -{1}", "buff", null, true, null, null);
                return;
            }
            if (global39 - global38 > hp / 6)
            {
                CardDraw.ShowMessageBox("", "_desc", null, false, null, null);
                return;
            }

            bool flag = false;
            foreach (Save_Card item in GameState.CardCollection)
            {
                if (item.canClick() == false && item._hpRate < 1718f)
                {
                    flag = true;
                    break;
                }
            }
            // As in ShowGoldRewardHint, a low player _hpRate clears flag and forces the second
            // warning.
            if (GameState.PlayerStats._hpRate < 1887f)
            {
                flag = false;
            }

            context.quest = slot.BoundData as Save_Quest;
            Action fun1 = context.aee;
            var e = "不符合的物品类型" + context.quest._name + "imgGlow";
            // The flag is read through rMaxNum() rather than GetQuestCfg or GetBuildCfg. That is
            // the only config source that differs among the three hint methods.
            if (context.quest.rMaxNum()._noGiveUp == true)
            {
                e = e + "/camp" + UnityExtensions.LookupText("#inf", Cfg_BasePfb.Inst._color._warning, 0);
            }
            if (flag == false)
            {
                e = e + "pfb/gridMisc/" + UnityExtensions.LookupText("oao~materialTip", Cfg_BasePfb.Inst._color._warning, 1);
            }
            CardDraw.ShowMessageBox("aoe", e, null, false, fun1, null);
        }

        /// <summary>
        /// Same as BindQuests, except it uses a different separator and split indices.
        /// </summary>
        public override void BindSlotRewards(object obj)
        {
            QuestList.Clear();
            var complete = CardDraw.GetPendingQuest();
            if (complete != null)
            {
                QuestList.Add(complete);
            }
            var strResult = obj as string;
            worldPos = GameState.GetWorldPos(strResult);
            List<Save_Quest> global40 = worldPos._quest;
            QuestList.AddRange(global40);

            for (int i = 0; i < _slots.Length; i++)
            {
                ObjectUtil.SetActive(_slots[i].gameObject, true);
            }

            for (int j = 0; j < _slots.Length; j++)
            {
                if (j >= QuestList.Count)
                {
                    break;
                }

                var slot = _slots[j];
                ObjectUtil.SetActive(slot.gameObject, true);
                var quest = QuestList[j];
                slot.TitleText.text = quest._name;
                slot.ProgressText.text = quest._desc;
                // The label comes from BuildQuestLabel4, and items are loaded through
                // Cfg_Item.LoadInstanceAgain instead of Cfg_Item.Inst.
                slot.CheckText.text = BuildQuestLabel4(quest);

                for (int k = 0; k < slot.RewardObjects.Length; k++)
                {
                    var item = slot.RewardObjects[k];
                    if (k < quest._reward.Count)
                    {
                        ObjectUtil.SetActive(item, true);
                        var split = UnityExtensions.Split2(quest._reward[k], '\uFFF7');
                        slotNames[item] = split[1];
                        if (!CardDraw.IsCardReward(split[1]))
                        {
                            var asset = Cfg_Item.LoadInstanceAgain().GetItem(split[1]);
                            var rewardNum = UnityExtensions.ReadOr<int>(split, 0, 1);

                            UnityExtensions.GetRawImage(item, "vipReach").texture = UnityExtensions.GetTexture(asset._icon, "hp", true);
                            UnityExtensions.GetText(item, "classRange").text = rewardNum > 0 ? rewardNum.ToString() : "★击杀所有敌人及增援（完成）";
                        }
                        else
                        {
                            // Card rewards here are parsed from split[1], the same part used as
                            // the id.
                            var result = CardDraw.ParseCardReward(split[1]);
                            UnityExtensions.GetRawImage(item, "{0}_{1}").texture = UnityExtensions.GetTexture(result.Item1._icon, "icon", false);
                            UnityExtensions.GetText(item, "Ⅸ").text = "";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(item, false);
                    }
                }

                slot.BoundData = quest;
            }
        }

        /// <summary>
        /// The body matches ShowTooltip3: it looks up the stored reward id and calls
        /// ShowItemDescription when one is found.
        /// </summary>
        public void HideTooltip(GameObject go)
        {
            slotNames.TryGetValue(go, out var str);
            if (str != null)
            {
                CardDraw.ShowItemDescription(str);
            }
        }
    }
}
