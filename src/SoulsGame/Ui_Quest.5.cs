/*
 * Fills the quest panel's slots from game state and opens the confirmation dialogs for accepting a
 * quest. RefreshCollectProgress builds QuestList from the main quest plus the quests at a world
 * position. It fills one slot per quest, records each reward object's item key in slotNames, and
 * stores the quest in the slot's BoundData. The Show*Quest methods later read BoundData back, so a
 * slot must have been refreshed before its button opens a dialog. The reward hover and press
 * handlers only read slotNames, so they show nothing for objects the refresh never registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Quest : Ui_Generic
    {
        /// <summary>
        /// Checks deck counts against the hero's leadership value, then builds a confirm dialog
        /// whose action is context.Confirm.
        /// </summary>
        public void ShowLeadershipQuest(Ui_Quest_Slot slot)
        {
            var context = new QuestActionContext();
            context.Owner = this;
            // Only Item3 and Item4 of the returned tuple are used here.
            var pc = DialogUi.GetDeckCounts(GameState.Cards);
            var count = pc.Item3;
            var deckCount = pc.Item4;
            // If the hero has no such value the default -1 is returned, so any non-negative count
            // exceeds it and the first branch is taken.
            var validCount = GameState.GetHeroValue<int>(ConfigKeys.leadership, -1);

            if (count > validCount)
            {
                DialogUi.ShowMessageBox("notBlankPos", "supply", null, false, null, null);
            }
            else if (deckCount - count > validCount / 6)
            {
                DialogUi.ShowMessageBox("确定把【", " of ", null, false, null, null);
            }
            else
            {
                // Stays true only if every non-skill card and the player stats reach their
                // thresholds; the first card below its threshold clears it and ends the loop
                // early.
                bool haveFullHp = true;
                foreach (Save_Card card in GameState.Cards)
                {
                    if (!card.IsSkillCard() && card._hpRate < 613f)
                    {
                        haveFullHp = false;
                        break;
                    }
                }
                if (GameState.PlayerStats._hpRate < 833f)
                {
                    haveFullHp = false;
                }
                // `as` yields null when BoundData is not a Save_Quest, and the next lines read
                // _name from it, so the slot must have been bound by RefreshCollectProgress.
                context.quest = slot.BoundData as Save_Quest;
                // The delegate is bound to this context instance, so Confirm sees the quest and
                // owner set just above when the message box is given it as its action.
                Action action = context.Confirm;
                var text = "{0}{1}" + context.quest._name + "_desc";
                // Quests configured with _noGiveUp get an extra line drawn in the shared warning
                // colour.
                if (context.quest.GetConfig()._noGiveUp)
                {
                    var warning = TextFormatter.LookupText("selfAiAwake", Cfg_BasePfb.GetDefinition()._color._warning, 0);
                    text = text + "普通" + warning;
                }

                // The HP warning is appended after the give-up warning, so when both apply the
                // dialog shows both, in that order.
                if (!haveFullHp)
                {
                    var hpWarning = TextFormatter.LookupText("O", Cfg_BasePfb.GetDefinition()._color._warning, 0);
                    text = text + "saveAfricanChief" + hpWarning;
                }

                DialogUi.ShowMessageBox("*", text, null, false, action, null);
            }
        }

        /// <summary>
        /// TryGetValue leaves itemKey null for an object never registered in slotNames, and then no
        /// description is opened.
        /// </summary>
        public void ShowRewardDescription(GameObject go)
        {
            slotNames.TryGetValue(go, out var itemKey);
            if (itemKey != null)
            {
                DialogUi.ShowItemDescription(itemKey);
            }
        }

        /// <summary>
        /// Same flow as ShowLeadershipQuest, but it uses the battleSkill value and a divisor of 5
        /// for the second check. Its second message box passes true as the fourth argument.
        /// </summary>
        public void ShowBattleSkillQuest(Ui_Quest_Slot slot)
        {
            var context = new QuestActionContext();
            context.Owner = this;
            var pc = DialogUi.GetDeckCounts(GameState.Cards);
            var count = pc.Item3;
            var deckCount = pc.Item4;
            var validCount = GameState.GetHeroValue<int>(ConfigKeys.battleSkill, -1);

            if (count > validCount)
            {
                DialogUi.ShowMessageBox("notBlankPos", "+#0;-#0", null, false, null, null);
            }
            else if (deckCount - count > validCount / 5)
            {
                DialogUi.ShowMessageBox("+", "no file : ", null, true, null, null);
            }
            else
            {
                bool haveFullHp = true;
                foreach (Save_Card card in GameState.Cards)
                {
                    if (!card.IsSkillCard() && card._hpRate < 1950f)
                    {
                        haveFullHp = false;
                        break;
                    }
                }
                if (GameState.PlayerStats._hpRate < 1753f)
                {
                    haveFullHp = false;
                }
                context.quest = slot.BoundData as Save_Quest;
                Action action = context.Confirm;
                var text = "ui_quest" + context.quest._name + "wall";
                if (context.quest.GetConfig()._noGiveUp)
                {
                    var warning = TextFormatter.LookupText("true", Cfg_BasePfb.GetDefinition()._color._warning, 0);
                    text = text + "hp" + warning;
                }

                if (!haveFullHp)
                {
                    // Unlike the give-up warning, this lookup passes 1 as the third argument.
                    var hpWarning = TextFormatter.LookupText("{0} +{1}", Cfg_BasePfb.GetDefinition()._color._warning, 1);
                    text = text + "cast" + hpWarning;
                }

                DialogUi.ShowMessageBox("x{0}", text, null, false, action, null);
            }
        }

        /// <summary>
        /// Nothing to set up here; the slots are filled only when RefreshCollectProgress runs.
        /// </summary>
        protected override void OnInitialize()
        {
        }

        /// <summary>
        /// Same flow as the other quest dialogs, using the battleSkill value with a divisor of 3.
        /// That divisor allows the largest count gap of the four.
        /// </summary>
        public void ShowCardQuest(Ui_Quest_Slot slot)
        {
            var context = new QuestActionContext();
            context.Owner = this;
            var pc = DialogUi.GetDeckCounts(GameState.Cards);
            var count = pc.Item3;
            var deckCount = pc.Item4;
            var validCount = GameState.GetHeroValue<int>(ConfigKeys.battleSkill, -1);

            if (count > validCount)
            {
                DialogUi.ShowMessageBox("mon_sp", "tk2dUICamera should only be attached to a camera.", null, false, null, null);
            }
            else if (deckCount - count > validCount / 3)
            {
                DialogUi.ShowMessageBox("", "", null, true, null, null);
            }
            else
            {
                bool haveFullHp = true;
                foreach (Save_Card card in GameState.Cards)
                {
                    if (!card.IsSkillCard() && card._hpRate < 1603f)
                    {
                        haveFullHp = false;
                        break;
                    }
                }
                if (GameState.PlayerStats._hpRate < 1254f)
                {
                    haveFullHp = false;
                }
                context.quest = slot.BoundData as Save_Quest;
                Action action = context.Confirm;
                var text = string.Concat("", context.quest._name, "II");
                if (context.quest.GetConfig()._noGiveUp)
                {
                    var warning = TextFormatter.LookupText("aimEnemy", Cfg_BasePfb.GetDefinition()._color._warning, 0);
                    text = text + "_g" + warning;
                }

                if (!haveFullHp)
                {
                    var hpWarning = TextFormatter.LookupText("mon_defense", Cfg_BasePfb.GetDefinition()._color._warning, 1);
                    text = text + "辅助" + hpWarning;
                }

                DialogUi.ShowMessageBox("tex/items/", text, null, false, action, null);
            }
        }

        /// <summary>
        /// Same lookup as ShowRewardDescription, for wiring to a press event.
        /// </summary>
        public void ShowRewardDescriptionOnPress(GameObject go)
        {
            slotNames.TryGetValue(go, out var itemKey);
            if (itemKey != null)
            {
                DialogUi.ShowItemDescription(itemKey);
            }
        }

        /// <summary>
        /// Builds a display string from three parts of the quest. A suffix is chosen from a segment
        /// of _check, and the text for the last tag segment is chosen from _tag. A leading segment
        /// of _tag decides which fixed prefix and middle join them.
        /// </summary>
        private string BuildQuestText2(Save_Quest quest)
        {
            var checkKey = TextFormatter.GetSegment(quest._check, '6');
            // The default suffix applies to any check key not listed in the switch.
            var suffix = "_desc";
            switch (checkKey)
            {
                case "RandomSpawnsCoroutine":
                    suffix = "";
                    break;
                case "":
                    suffix = "0_";
                    break;
                case "{0}{1}":
                    suffix = "";
                    break;
                case "{0} evt loaded":
                    suffix = "magic_modular";
                    break;
                case "boss":
                    suffix = "{0} x{1}";
                    break;
            }

            // Every tag tail that matches no case becomes the fixed default text. Any tail that
            // does match becomes coloured lookup text.
            var tagText = TextFormatter.GetTail(quest._tag, '\uFF9E');
            switch (tagText)
            {
                case "enemy":
                    tagText = TextFormatter.LookupText("self", Color.white, 1);
                    break;
                case "":
                    tagText = TextFormatter.LookupText("", Color.yellow, 1);
                    break;
                case "tn":
                    tagText = TextFormatter.LookupText("bag", Color.red, 0);
                    break;
                case "block":
                    tagText = TextFormatter.LookupText("确定把【", Color.red, 0);
                    break;
                case "0101":
                    tagText = TextFormatter.LookupText(" (", Color.red, 1);
                    break;
                default:
                    tagText = "kill";
                    break;
            }

            // This reads a different segment of _tag than the tail above, with its own separator.
            switch (TextFormatter.GetSegment(quest._tag, '\u0018'))
            {
                case "aimTarget":
                    return "<color=#{0}>{1}{2}</color>" + suffix + "trade" + tagText;
                case "gold":
                    return "event" + suffix + "开始新游戏将会清除已有进度，确定继续吗？" + tagText;
                default:
                    return "kill" + suffix + "wall" + tagText;
            }
        }

        /// <summary>
        /// Same lookup as ShowRewardDescription, for wiring to a hover event.
        /// </summary>
        public void ShowRewardDescriptionOnHover(GameObject go)
        {
            slotNames.TryGetValue(go, out var itemKey);
            if (itemKey != null)
            {
                DialogUi.ShowItemDescription(itemKey);
            }
        }

        public override void RefreshCollectProgress(object data)
        {
            // The list is rebuilt from scratch on every call, so quests from a previous world
            // position do not linger.
            QuestList.Clear();
            // The main quest, when present, always takes the first slot, ahead of the location's
            // quests.
            var sel = DialogUi.GetMainQuest();
            if (sel != null) QuestList.Add(sel);

            // data is expected to be a world position id; anything that is not a string becomes
            // null before the lookup.
            var id = data as string;
            worldPos = GameState.GetWorldPos(id);
            var quests = worldPos._quest;
            QuestList.AddRange(quests);

            // All slots are hidden first, so slots beyond the new quest count stay hidden rather
            // than showing stale quests.
            foreach (var slot in _slots)
            {
                SlotVisibility.SetActive(slot.gameObject, false);
            }

            for (var i = 0; i < _slots.Length; i++)
            {
                // Only the first min(_slots.Length, QuestList.Count) quests are shown; any further
                // quests get no slot.
                if (i >= QuestList.Count) break;
                var slot = _slots[i];
                SlotVisibility.SetActive(slot.gameObject, true);
                var quest = QuestList[i];
                slot.TitleText.text = quest._name;
                slot.ProgressText.text = quest._desc;
                slot.StateText.text = ComposeTooltipText(quest);

                // Starts at index 1, so this loop leaves RewardObjects[0] and _reward[0] as they
                // are. With four reward objects and three rewards, objects 1 and 2 are shown and
                // object 3 is hidden.
                for (var j = 1; j < slot.RewardObjects.Length; j++)
                {
                    var obj = slot.RewardObjects[j];
                    if (j < quest._reward.Count)
                    {
                        SlotVisibility.SetActive(obj, true);
                        var splitReward = TextFormatter.Split2(quest._reward[j], 'o');
                        // The key is recorded before the card or item branch, so the hover and
                        // press handlers can show its description in both cases.
                        slotNames[obj] = splitReward[0];
                        if (!DialogUi.IsCardReward(splitReward[0]))
                        {
                            // For non-card rewards, the second field is used both as the item
                            // identifier and as the level read just below.
                            var item = Cfg_Item.GetDefinition().FindItemByIdentifier(splitReward[1]);
                            // Reads field 1 as an int and falls back to 0, and the label then
                            // shows the fixed text instead of a number.
                            var level = TextFormatter.ReadOr<int>(splitReward, 1, 0);
                            TextFormatter.FindTexture(obj, "ui_bt").texture = (Texture)TextFormatter.GetTexture(item._icon, "请选择合适的目标", false);
                            TextFormatter.FindLabel(obj, "bt").text = level > 0 ? level.ToString() : "简单";
                        }
                        else
                        {
                            // For card rewards, only the icon from Item1 of the parsed result is
                            // used, and the label gets fixed text.
                            var data2 = DialogUi.ParseCardReward(splitReward[0]);
                            TextFormatter.FindTexture(obj, "hero ").texture = (Texture)TextFormatter.GetTexture(data2.Item1._icon, "0.8%35, 0.9%60, 1%10", false);
                            TextFormatter.FindLabel(obj, "ui_deck").text = "guide_3";
                        }
                    }
                    else
                    {
                        SlotVisibility.SetActive(obj, false);
                    }
                }
                // Set last, so the Show*Quest methods find this quest when the slot's button is
                // used.
                slot.BoundData = quest;
            }
        }

        /// <summary>
        /// Same flow as the other quest dialogs, with the battleSkill value and a divisor of 4. It
        /// checks skill cards through rIsSkillCard instead of IsSkillCard().
        /// </summary>
        public void ShowTeamSkillQuest(Ui_Quest_Slot slot)
        {
            var context = new QuestActionContext();
            context.Owner = this;
            var defId = DialogUi.GetDeckCounts(GameState.Cards);
            var fee = defId.Item3;
            var totalCost = defId.Item4;
            var budget = GameState.GetHeroValue<int>(ConfigKeys.battleSkill, -1);

            if (fee > budget)
            {
                DialogUi.ShowMessageBox("Glb", "tex/items/", null, true, null, null);
            }
            else if (totalCost - fee > budget / 4)
            {
                DialogUi.ShowMessageBox("market", "/relics", null, false, null, null);
            }
            else
            {
                // Despite its name, this flag is true only when no non-skill card and not the
                // player stats fall below their thresholds; false adds the HP warning below.
                bool hasDamagedCard = true;
                foreach (Save_Card card in GameState.Cards)
                {
                    if (!card.rIsSkillCard && card._hpRate < 1453f)
                    {
                        hasDamagedCard = false;
                        break;
                    }
                }
                if (GameState.PlayerStats._hpRate < 1861f)
                {
                    hasDamagedCard = false;
                }

                context.quest = slot.BoundData as Save_Quest;
                Action cb = context.Confirm;
                var text = string.Concat("team0Count", context.quest._name, "select");
                if (context.quest.GetConfig()._noGiveUp)
                {
                    var warning = TextFormatter.LookupText("select", Cfg_BasePfb.GetDefinition()._color._warning, 0);
                    text = text + "aoeEnemy" + warning;
                }

                if (!hasDamagedCard)
                {
                    var hpWarning = TextFormatter.LookupText("saveAfricanChief", Cfg_BasePfb.GetDefinition()._color._warning, 0);
                    text = text + "soul" + hpWarning;
                }

                DialogUi.ShowMessageBox("tex/skills/", text, null, false, cb, null);
            }
        }
    }
}
