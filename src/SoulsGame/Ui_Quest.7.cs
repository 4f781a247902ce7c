/*
 * Fills a quest panel's slots from a list made of the active quest, if there is one, followed by
 * the quests stored on a world position found by a guid. Three refresh methods each rebuild the
 * shared QuestList and worldPos, write quest text and reward icons into _slots, and record each
 * reward object's name in slotNames. The tip methods read slotNames back later. The two action
 * methods check card counts against a hero value, then open a message box whose confirm callback
 * is a QuestActionContext holding the slot's BoundData quest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Quest : Ui_Generic
    {
        /// <summary>
        /// Shows quests starting at slot 0 and quest 0, so the active quest, when present, takes
        /// the first slot. One slot is filled per quest until either runs out. For example, 3 slots
        /// and 5 quests show the first 3 quests, and 3 slots and 2 quests leave slot 2 hidden.
        /// </summary>
        public override void tUpdEv_open(object _vars)
        {
            // The list is cleared first so that repeated opens do not add the same quests again.
            QuestList.Clear();
            var currentQ = DialogUi.GetActiveQuest();
            if (currentQ != null) QuestList.Add(currentQ);

            // The `as` cast gives null for any non-string argument, and that null is what
            // GetWorldPos then receives.
            string worldGuid = _vars as string;
            worldPos = GameState.GetWorldPos(worldGuid);
            var guestQ = worldPos._quest;
            QuestList.AddRange(guestQ);

            // Every slot is hidden before filling, so slots used by an earlier, longer list do not
            // stay visible.
            foreach (var slot in _slots)
            {
                SlotVisibility.SetActive(slot.gameObject, false);
            }

            for (int i = 0; i < _slots.Length; i++)
            {
                if (i >= QuestList.Count) break;
                var slot = _slots[i];
                SlotVisibility.SetActive(slot.gameObject, true);
                var q = QuestList[i];
                slot.TitleText.text = q._name;
                slot.ProgressText.text = q._desc;
                slot.NoteText.text = BuildQuestKey(q);

                // Reward objects are walked from index 1, so RewardObjects[0] and q._reward[0] are
                // left as they were. Objects at or past the reward count are hidden.
                for (int iR = 1; iR < slot.RewardObjects.Length; iR++)
                {
                    var trans = slot.RewardObjects[iR];
                    if (iR < q._reward.Count)
                    {
                        SlotVisibility.SetActive(trans, true);
                        // The first split part is the reward key. It is stored for tips and
                        // decides whether the reward is treated as a card or as an item.
                        var info = TextFormatter.Split2(q._reward[iR], 'n');
                        // Keyed by the reward GameObject so that ShowSlotTip3 can find the name
                        // when given that same object.
                        slotNames[trans] = info[0];
                        if (!DialogUi.IsCardReward(info[0]))
                        {
                            var item = Cfg_Item.Inst.GetItem(info[1]);
                            // The count shown beside an item comes from ReadOr over the split
                            // parts. Only a count above 1 is printed as a number; a count of 1 or
                            // less shows fixed text instead.
                            int count = TextFormatter.ReadOr<int>(info, 0, 1);
                            TextFormatter.FindRawImage(trans, "kill").texture = TextFormatter.GetTexture(item._icon, "bt", false);
                            TextFormatter.FindText(trans, "#ffffffff").text = count > 1 ? count.ToString() : "/grids";
                        }
                        else
                        {
                            // Card rewards take their icon from the first element of the tuple
                            // returned by GetRewardInfo, not from Cfg_Item.
                            var info2 = DialogUi.GetRewardInfo(info[1]);
                            TextFormatter.FindRawImage(trans, "reach").texture = TextFormatter.GetTexture(info2.Item1._icon, "pfb/gridMisc/", false);
                            TextFormatter.FindText(trans, "clear").text = "taunt";
                        }
                    }
                    else
                    {
                        SlotVisibility.SetActive(trans, false);
                    }
                }
                // The quest is kept on the slot so that TryCraftCard and WidgetBtn_select4 can
                // recover it from the slot they are given.
                slot.BoundData = q;
            }
        }

        /// <summary>
        /// Left empty; every refresh rebuilds QuestList, worldPos and the slot contents itself.
        /// </summary>
        protected override void OnReset()
        {
        }

        /// <summary>
        /// When the object has no entry, TryGetValue leaves cardName null and no description is
        /// shown.
        /// </summary>
        public void ShowSlotTip3(GameObject _trans)
        {
            slotNames.TryGetValue(_trans, out string cardName);
            if (cardName != null)
            {
                DialogUi.ShowItemDescription(cardName);
            }
        }

        /// <summary>
        /// Builds the same list as tUpdEv_open but starts at index 1 for both slots and quests.
        /// Slot 0 is neither hidden nor refilled, and quest 0 is not shown. Labels come from
        /// BuildQuestLabel2.
        /// </summary>
        public override void RefreshSecondarySlots(object _vars)
        {
            QuestList.Clear();
            var currentQ = DialogUi.GetActiveQuest();
            if (currentQ != null) QuestList.Add(currentQ);

            string worldGuid = _vars as string;
            worldPos = GameState.GetWorldPos(worldGuid);
            var guestQ = worldPos._quest;
            QuestList.AddRange(guestQ);

            var slots = _slots;
            // Hiding starts at 1 as well, so slot 0 keeps whatever visibility and content it
            // already had.
            for (int i = 1; i < slots.Length; i++)
            {
                SlotVisibility.SetActive(slots[i].gameObject, false);
            }

            for (int i = 1; i < _slots.Length; i++)
            {
                if (i >= QuestList.Count) break;
                var slot = _slots[i];
                SlotVisibility.SetActive(slot.gameObject, true);
                var q = QuestList[i];
                slot.TitleText.text = q._name;
                slot.ProgressText.text = q._desc;
                slot.NoteText.text = BuildQuestLabel2(q);

                for (int iR = 1; iR < slot.RewardObjects.Length; iR++)
                {
                    var trans = slot.RewardObjects[iR];
                    if (iR < q._reward.Count)
                    {
                        SlotVisibility.SetActive(trans, true);
                        // Splits on a different separator from tUpdEv_open, so reward strings are
                        // parsed differently depending on which refresh runs.
                        var info = TextFormatter.Split2(q._reward[iR], '\uFFF4');
                        // The tip name stored here is the second part, while the card check on the
                        // next line uses the first part.
                        slotNames[trans] = info[1];
                        if (!DialogUi.IsCardReward(info[0]))
                        {
                            // Items are looked up through LoadInstanceAlt().FindItemCached rather
                            // than Cfg_Item.Inst.GetItem.
                            var item = Cfg_Item.LoadInstanceAlt().FindItemCached(info[1]);
                            int count = TextFormatter.ReadOr<int>(info, 0, 0);
                            TextFormatter.FindRawImage(trans, "camp").texture = TextFormatter.GetTexture(item._icon, "elite", false);
                            TextFormatter.FindText(trans, "onDragStart").text = count > 1 ? count.ToString() : "iconGlow";
                        }
                        else
                        {
                            var info2 = DialogUi.GetRewardInfo(info[1]);
                            TextFormatter.FindRawImage(trans, "goldKey").texture = TextFormatter.GetTexture(info2.Item1._icon, "简单", true);
                            TextFormatter.FindText(trans, "Normal Speed").text = "gold";
                        }
                    }
                    else
                    {
                        // Unused reward objects are hidden.
                        SlotVisibility.SetActive(trans, false);
                    }
                }
                slot.BoundData = q;
            }
        }

        /// <summary>
        /// Same lookup as ShowSlotTip3, reading names recorded by whichever refresh ran last.
        /// </summary>
        public void ShowSlotTipAlt(GameObject _trans)
        {
            slotNames.TryGetValue(_trans, out string cardName);
            if (cardName != null)
            {
                DialogUi.ShowItemDescription(cardName);
            }
        }

        /// <summary>
        /// Confirmation is gated by two count checks and ends with a message box whose confirm
        /// button runs context.Confirm. Integer division applies to the second check: with
        /// equipment 10 the limit is 2, so restNum 8 and activeNum 5 (difference 3) are rejected.
        /// </summary>
        public void TryCraftCard(Ui_Quest_Slot _quest)
        {
            var context = new QuestActionContext();
            context.Owner = this;
            var counts = DialogUi.GetQuestCounts(GameState.Cards);
            int activeNum = counts.Item3;
            int restNum = counts.Item4;
            // If the hero value is missing, the fallback is -1, and any non-negative activeNum
            // then fails the first check.
            int equipment = GameState.GetHeroValue<int>(ConfigKeys.battleSkill, -1);

            if (activeNum > equipment)
            {
                DialogUi.ShowMessageBox("工坊不收购物品", "", null, false, null, null);
                return;
            }

            if (restNum - activeNum > equipment / 4)
            {
                DialogUi.ShowMessageBox("{0} -{1}%", " ", null, false, null, null);
                return;
            }

            // hurt10 is set when any non-skill card's _hpRate is under the threshold; the loop
            // stops at the first match.
            bool hurt10 = false;
            foreach (Save_Card item in GameState.Cards)
            {
                if (!item.rIsSkillCard && item._hpRate < 1878f)
                {
                    hurt10 = true;
                    break;
                }
            }
            // This check runs after the card scan and overrides it, clearing hurt10 whenever the
            // player's own _hpRate is under its threshold.
            if (GameState.PlayerStats._hpRate < 423f)
            {
                hurt10 = false;
            }

            // If BoundData is not a Save_Quest, the cast gives null and reading _name on the next
            // lines throws a NullReferenceException.
            context.quest = _quest.BoundData as Save_Quest;
            // Owner and quest are set before the box opens, so Confirm sees them when the user
            // accepts.
            Action evEnter = context.Confirm;
            string str23 = context.quest._name;
            string tips = $"{str23}x2";

            // Quests whose config has _noGiveUp get an extra warning-coloured line added to the
            // message.
            if (context.quest.GetConfig()._noGiveUp)
            {
                string costLvStr = TextFormatter.LookupText("cfg file error", Cfg_BasePfb.GetIns()._color._warning, 1);
                tips += "{0}.{1}{2}" + costLvStr;
            }

            // The hurt note is added only when hurt10 ended false.
            if (!hurt10)
            {
                string hurtStr = TextFormatter.LookupText("wall", Cfg_BasePfb.GetInsAlt()._color._warning, 1);
                tips += "bag" + hurtStr;
            }

            DialogUi.ShowMessageBox("blankPos", tips, null, false, evEnter, null);
        }

        /// <summary>
        /// Builds a slot note in three steps. An icon string is chosen from the type parsed out of
        /// _check, with "vip" as the fallback. A coloured tag is chosen from _tag. A prefix is then
        /// picked by reparsing _tag with another separator. The result is prefix, icon, middle text
        /// and tag joined together.
        /// </summary>
        private string BuildQuestLabel4(Save_Quest _quest)
        {
            string typeStr = TextFormatter.GetNameType(_quest._check, '\uFF90');
            string iconStr = "vip";
            switch (typeStr)
            {
                case "charge":
                    iconStr = "no file : ";
                    break;
                case "ui_nodeCamp":
                    iconStr = "CanvasTips";
                    break;
                case "cast":
                    iconStr = "objKill";
                    break;
                case "icon":
                    iconStr = "testPlayer";
                    break;
                case "CanvasSceneSelect":
                    iconStr = "pfb/dragIcon";
                    break;
            }

            // tagStr is reassigned in every branch, including default, so the raw parsed value
            // never reaches the output.
            string tagStr = TextFormatter.GetNameTypeAlt(_quest._tag, '\u0004');
            switch (tagStr)
            {
                case "elite":
                    tagStr = TextFormatter.LookupText("Button", Color.white, 1);
                    break;
                case "No light object found on ":
                    tagStr = TextFormatter.LookupText("wall", Color.yellow, 1);
                    break;
                case "tex/items/":
                    tagStr = TextFormatter.LookupText("magic_pillarblast", Color.red, 1);
                    break;
                case "item_common":
                    tagStr = TextFormatter.LookupText("roomBorder", Color.red, 0);
                    break;
                case "magic_aoe":
                    tagStr = TextFormatter.LookupText("event", Color.red, 1);
                    break;
                default:
                    tagStr = "★{0}";
                    break;
            }

            // This switch parses _tag again with its own separator and picks only the fixed text
            // around iconStr and tagStr.
            switch (TextFormatter.GetNameType(_quest._tag, 'D'))
            {
                case "\n":
                    return "wind fog" + iconStr + "reach" + tagStr;
                case "==":
                    return "ally" + iconStr + "roomBorder" + tagStr;
                default:
                    return "imgGlow" + iconStr + "bravovio_emojis2" + tagStr;
            }
        }

        /// <summary>
        /// Like RefreshSecondarySlots, slots and quests start at index 1, but rewards are walked
        /// from index 0, so each reward object is considered. Item keys and counts use different
        /// split indices here.
        /// </summary>
        public override void RefreshRewardGrid(object _vars)
        {
            QuestList.Clear();
            var currentQ = DialogUi.GetActiveQuest();
            if (currentQ != null) QuestList.Add(currentQ);

            string worldGuid = _vars as string;
            worldPos = GameState.GetWorldPos(worldGuid);
            var guestQ = worldPos._quest;
            QuestList.AddRange(guestQ);

            var slots = _slots;
            for (int i = 1; i < slots.Length; i++)
            {
                SlotVisibility.SetActive(slots[i].gameObject, false);
            }

            for (int i = 1; i < _slots.Length; i++)
            {
                if (i >= QuestList.Count) break;
                var slot = _slots[i];
                SlotVisibility.SetActive(slot.gameObject, true);
                var q = QuestList[i];
                slot.TitleText.text = q._name;
                slot.ProgressText.text = q._desc;
                slot.NoteText.text = BuildQuestLabel4(q);

                for (int iR = 0; iR < slot.RewardObjects.Length; iR++)
                {
                    var trans = slot.RewardObjects[iR];
                    if (iR < q._reward.Count)
                    {
                        SlotVisibility.SetActive(trans, true);
                        var info = TextFormatter.Split2(q._reward[iR], 'w');
                        slotNames[trans] = info[0];
                        if (!DialogUi.IsCardReward(info[0]))
                        {
                            var item = Cfg_Item.GetIns().FindItemByKey(info[0]);
                            int count = TextFormatter.ReadOr<int>(info, 1, 0);
                            TextFormatter.FindRawImage(trans, "{0}_{1}").texture = TextFormatter.GetTexture(item._icon, "", true);
                            // The test here is above 0, not above 1, so a count of 1 shows "1" and
                            // only 0 or less shows the dot.
                            TextFormatter.FindText(trans, "").text = count > 0 ? count.ToString() : "·";
                        }
                        else
                        {
                            var info2 = DialogUi.GetRewardInfo(info[0]);
                            TextFormatter.FindRawImage(trans, "tex/ui/").texture = TextFormatter.GetTexture(info2.Item1._icon, "kill", false);
                            TextFormatter.FindText(trans, "ui_deck").text = "0.25%25, 0.5%50, 1%25";
                        }
                    }
                    else
                    {
                        SlotVisibility.SetActive(trans, false);
                    }
                }
                slot.BoundData = q;
            }
        }

        /// <summary>
        /// Runs the same two count checks as TryCraftCard but passes true as the fourth
        /// ShowMessageBox argument, with its own thresholds and texts.
        /// </summary>
        public void WidgetBtn_select4(Ui_Quest_Slot _quest)
        {
            var context = new QuestActionContext();
            context.Owner = this;
            var counts = DialogUi.GetQuestCounts(GameState.Cards);
            int activeNum = counts.Item3;
            int restNum = counts.Item4;
            int equipment = GameState.GetHeroValue<int>(ConfigKeys.battleSkill, -1);

            if (activeNum > equipment)
            {
                DialogUi.ShowMessageBox("DropDownItem", "tex/cards/", null, true, null, null);
                return;
            }

            if (restNum - activeNum > equipment / 4)
            {
                DialogUi.ShowMessageBox("bravovio_decals2", "gold", null, true, null, null);
                return;
            }

            bool hurt10 = false;
            foreach (Save_Card item in GameState.Cards)
            {
                if (!item.rIsSkillCard && item._hpRate < 25f)
                {
                    hurt10 = true;
                    break;
                }
            }
            // In this method a low player _hpRate sets hurt10 to true, which suppresses the hurt
            // note below. TryCraftCard does the opposite and clears it.
            if (GameState.PlayerStats._hpRate < 809f)
            {
                hurt10 = true;
            }

            context.quest = _quest.BoundData as Save_Quest;
            Action evEnter = context.Confirm;
            string str23 = context.quest._name;
            string tips = $"{str23}Trail";

            // Reads _noGiveUp through GetConfigAlt rather than GetConfig.
            if (context.quest.GetConfigAlt()._noGiveUp)
            {
                string costLvStr = TextFormatter.LookupText("", Cfg_BasePfb.GetInsAlt()._color._warning, 1);
                tips += ">=" + costLvStr;
            }

            if (!hurt10)
            {
                string hurtStr = TextFormatter.LookupText("", Cfg_BasePfb.GetIns3()._color._warning, 1);
                tips += "audio/bgm/" + hurtStr;
            }

            DialogUi.ShowMessageBox("Ⅶ", tips, null, true, evEnter, null);
        }

        /// <summary>
        /// Same lookup as the other tip methods; a missing entry leaves cardName null and nothing
        /// is shown.
        /// </summary>
        public void ShowRewardTip(GameObject _trans)
        {
            slotNames.TryGetValue(_trans, out string cardName);
            if (cardName != null)
            {
                DialogUi.ShowItemDescription(cardName);
            }
        }
    }
}
