/*
 * Drives a quest-board panel. Show (and Hide, which rebuilds the same way) fills the slot widgets
 * from the main quest plus the quests stored at a world position, and binds each slot to its
 * quest. It also records each reward widget's item key in slotNames, which the drag, hide and
 * dialogue handlers read back to show item descriptions. OnQuestSaw gates entry into a quest on
 * card-collection and health checks, then asks for confirmation. Confirming removes the quest from
 * the worldPos list that the most recent Show or Hide assigned, and starts its dungeon. Two
 * private builders compose labels from a quest's _check and _tag strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace SoulsGame
{
    public partial class Ui_Quest : Ui_Generic
    {
        /// <summary>
        /// Entry flow for a clicked slot: two hard checks can end it with a message box, then
        /// softer health checks only add warning text to the confirmation dialog.
        /// </summary>
        public void OnQuestSaw(Ui_Quest_Slot __slot)
        {
            // Only the third and fourth items of the returned tuple are used, as current and
            // total.
            var counts = CardDraw.GetCardStats(GameState.CardCollection);
            int current = counts.Item3;
            int total = counts.Item4;
            int limit = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1);
            // The first hard stop is when current exceeds the hero-derived limit, for example
            // current 8 against limit 7.
            if (current > limit)
            {
                CardDraw.ShowMessageBox("", "Fire rate:", null, false, null, null);
                return;
            }

            // limit / 7 is integer division: limit 20 allows a gap of 2, so total 12 with current
            // 9 stops here. Any limit from -6 to 6 gives 0, so any positive gap stops.
            if (total - current > limit / 7)
            {
                CardDraw.ShowMessageBox("{0} = {1},", "hasMana", null, true, null, null);
                return;
            }

            // Unlike the two checks above, __blocked never cancels entry; it only appends a
            // warning to the dialog.
            bool __blocked = false;
            foreach (Save_Card card in GameState.CardCollection)
            {
                // Dead cards are ignored, and the loop stops at the first living card with _hpRate
                // under 621.
                if (!card.IsDead() && card._hpRate < 621f)
                {
                    __blocked = true;
                    break;
                }
            }

            // The player check runs regardless of the card loop, so either condition alone sets
            // the flag.
            if (GameState.PlayerStats._hpRate < 1519f)
            {
                __blocked = true;
            }

            // BoundData was assigned to this slot by the fill loop in Show or Hide.
            Save_Quest quest = __slot.BoundData as Save_Quest;
            // Deferred until the dialog is confirmed. The quest leaves the worldPos list before it
            // becomes active and its dungeon starts, and the panel closes last.
            Action onConfirm = () =>
            {
                worldPos._quest.Remove(quest);
                GameState.ActiveQuest = quest;
                GameFlow.StartDungeon(quest._dungeon, quest);
                ObjectUtil.Close(gameObject);
            };
            string msg = string.Concat("wall", quest._name, "");
            // Warnings are appended in a fixed order: the no-give-up text first, then the health
            // warning.
            if (quest.GetSetting()._noGiveUp)
            {
                string warning = UnityExtensions.LookupText("cardImg", Cfg_BasePfb.GetInstance()._color._warning, 0);
                msg = msg + "block" + warning;
            }

            if (__blocked)
            {
                string warning = UnityExtensions.LookupText("elite", Cfg_BasePfb.GetShared()._color._warning, 0);
                msg = string.Concat(msg, "", warning);
            }

            CardDraw.ShowMessageBox("objHit", msg, null, false, onConfirm, null);
        }

        /// <summary>
        /// TryGetValue leaves key null for an object that was never a reward widget, so nothing is
        /// shown then.
        /// </summary>
        public void OnQuestDrag(GameObject slot)
        {
            string key;
            slotNames.TryGetValue(slot, out key);
            if (key != null)
            {
                CardDraw.ShowItemDescription(key);
            }
        }

        /// <summary>
        /// Composes a label from three lookups: the head of _check picks str1, the tail of _tag
        /// picks a coloured text, and the head of _tag picks the outer template.
        /// </summary>
        string getRewardMsg(Save_Quest NumChesk)
        {
            // Only the part before the separator is matched; an unmatched head keeps the default
            // text assigned next.
            string str0 = UnityExtensions.SplitHead(NumChesk._check, '\uFFFB');
            string str1 = "野外充满不确定的危险，确定要离开城镇进行探索吗？";
            switch (str0)
            {
                case "Got cure":
                    str1 = "ⅩⅩ";
                    break;
                case "dungeon":
                    str1 = "00";
                    break;
                case "_Alpha":
                    str1 = "ⅩⅨ";
                    break;
                case "":
                    str1 = "clear";
                    break;
                case "{0:+0;-0}":
                    str1 = "Mouse ScrollWheel";
                    break;
            }

            // The tail after 'W' is mapped to looked-up coloured text; the last argument of
            // LookupText is 0 or 1 depending on the branch.
            string _typeAndId = UnityExtensions.SplitTail(NumChesk._tag, 'W');
            if (_typeAndId == "")
            {
                _typeAndId = UnityExtensions.LookupText("杂项", Color.white, 0);
            } 
            else if (_typeAndId == "_desc")
            {
                _typeAndId = UnityExtensions.LookupText("", Color.yellow, 0);
            }
            else if (_typeAndId == "")
            {
                _typeAndId = UnityExtensions.LookupText(" (ID:", Color.red, 1);
            }
            else if (_typeAndId == "0.4%25, 0.5%60, 0.6%15")
            {
                _typeAndId = UnityExtensions.LookupText("新游戏", Color.red, 1);
            }
            else if (_typeAndId == "camp")
            {
                _typeAndId = UnityExtensions.LookupText("icon", Color.red, 0);
            }
            else
            {
                // Any unmatched tail is replaced by fixed text, so raw tag content never reaches
                // the result.
                _typeAndId = "skill_2";
            }

            // Every branch has the same shape: prefix, str1, separator, _typeAndId, with only the
            // prefix and separator differing.
            switch (UnityExtensions.SplitHead(NumChesk._tag, '\u0010'))
            {
                case "":
                    return "R" + str1 + "L" + _typeAndId;
                case "{0}{1}":
                    return "{0}_{1}_{2}" + str1 + "-" + _typeAndId;
                default:
                    return "enemy" + str1 + "sand" + _typeAndId;
            }
        }

        /// <summary>
        /// Rebuilds QuestList on every call, so quests never accumulate across calls.
        /// </summary>
        public override void Show(object obj = null)
        {
            QuestList.Clear();
            Save_Quest a = CardDraw.GetMainQuest();
            // The main quest, when present, always takes the first slot, ahead of the
            // world-position quests.
            if (a != null) { QuestList.Add(a); }
            // A non-string argument becomes a null key passed to GetWorldPos.
            var _key = obj as string;
            worldPos = GameState.GetWorldPos(_key);
            List<Save_Quest> _sub = worldPos._quest;
            QuestList.AddRange(_sub);
            // All slots are activated first; the loop then fills at most min(_slots.Length,
            // QuestList.Count) slots.
            foreach (var slot in _slots)
                ObjectUtil.SetActive(slot.gameObject, true);
            for (int i = 0; i < _slots.Length; i++)
            {
                if (i >= QuestList.Count)
                    break;
                var slot = _slots[i];
                ObjectUtil.SetActive(slot.gameObject, true);
                var quest = QuestList[i];
                slot.TitleText.text = quest._name;
                slot.ProgressText.text = quest._desc;
                slot._state.text = FormatRewardText(quest);
                // Reward widgets beyond the quest's reward count are hidden. For example, with 4
                // widgets and 2 rewards, widgets 0 and 1 are shown and 2 and 3 are hidden.
                for (int j = 0; j < slot.RewardObjects.Length; j++)
                {
                    GameObject go = slot.RewardObjects[j];
                    if (j < quest._reward.Count)
                    {
                        ObjectUtil.SetActive(go, true);
                        string[] kv = UnityExtensions.Split2(quest._reward[j], '\uFF89');
                        // Recorded before the branch, so hovering works for both item and
                        // true-name rewards.
                        slotNames[go] = kv[0];
                        if (!CardDraw.IsTrueNameKey(kv[0]))
                        {
                            Json_Item _item = Cfg_Item.ResolveInstanceD().FindItemByKeyC(kv[0]);
                            // The count is read from index 1 with a fallback of 1; only counts
                            // above 1 are displayed, so "x" with no count shows an empty label.
                            int count = UnityExtensions.ReadOr<int>(kv, 1, 1);
                            UnityExtensions.FindRawImage(go, "msgBox").texture = UnityExtensions.GetTexture(_item._icon, "·", false);
                            UnityExtensions.FindText(go, "sp_target").text = count > 1 ? count.ToString() : "";
                        }
                        else
                        {
                            // The true-name reward's icon comes from the first item of the parsed
                            // tuple.
                            var trueName = CardDraw.ParseTrueName(kv[1]);
                            UnityExtensions.FindRawImage(go, "ui_questHint_reach").texture = UnityExtensions.GetTexture(trueName.Item1._icon, "/trueNames", true);
                            UnityExtensions.FindText(go, "no file : ").text = "cfg file error";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(go, false);
                    }
                }

                slot.BoundData = quest;
            }
        }

        /// <summary>
        /// Same lookup as OnQuestDrag; it shows the description rather than hiding anything.
        /// </summary>
        public void OnQuestHide(GameObject slot)
        {
            string key;
            slotNames.TryGetValue(slot, out key);
            if (key != null)
            {
                CardDraw.ShowItemDescription(key);
            }
        }

        /// <summary>
        /// Same rebuild as Show, but every slot is deactivated first and only slots that receive a
        /// quest are reactivated. It splits rewards on 'D' and labels slots with BuildHintText.
        /// </summary>
        public override void Hide(object obj = null)
        {
            QuestList.Clear();
            Save_Quest a = CardDraw.GetMainQuest();
            if (a != null) { QuestList.Add(a); }
            var _key = obj as string;
            worldPos = GameState.GetWorldPos(_key);
            List<Save_Quest> _sub = worldPos._quest;
            QuestList.AddRange(_sub);
            foreach (var slot in _slots)
                ObjectUtil.SetActive(slot.gameObject, false);
            for (int i = 0; i < _slots.Length; i++)
            {
                if (i >= QuestList.Count)
                    break;
                var slot = _slots[i];
                ObjectUtil.SetActive(slot.gameObject, true);
                var quest = QuestList[i];
                slot.TitleText.text = quest._name;
                slot.ProgressText.text = quest._desc;
                slot._state.text = BuildHintText(quest);
                for (int j = 0; j < slot.RewardObjects.Length; j++)
                {
                    GameObject go = slot.RewardObjects[j];
                    if (j < quest._reward.Count)
                    {
                        ObjectUtil.SetActive(go, true);
                        string[] kv = UnityExtensions.Split2(quest._reward[j], 'D');
                        slotNames[go] = kv[0];
                        // Here the true-name test reads the second part of the split, while the
                        // item lookup uses the first.
                        if (!CardDraw.IsTrueNameKey(kv[1]))
                        {
                            Json_Item _item = Cfg_Item.LoadInstanceThird().GetItem(kv[0]);
                            int count = UnityExtensions.ReadOr<int>(kv, 1, 1);
                            UnityExtensions.FindRawImage(go, "ally").texture = UnityExtensions.GetTexture(_item._icon, "", true);
                            UnityExtensions.FindText(go, "bt").text = count > 1 ? count.ToString() : "bravovio_fire";
                        }
                        else
                        {
                            var trueName = CardDraw.ParseTrueName(kv[1]);
                            UnityExtensions.FindRawImage(go, "").texture = UnityExtensions.GetTexture(trueName.Item1._icon, "onDragStart", false);
                            UnityExtensions.FindText(go, "pfb/gridMisc/").text = "_gSkyFogType";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(go, false);
                    }
                }

                slot.BoundData = quest;
            }
        }

        protected override void OnShow2()
        {
        }

        /// <summary>
        /// The third handler with the identical slotNames lookup.
        /// </summary>
        public void OnQuestDialogue(GameObject slot)
        {
            string key;
            slotNames.TryGetValue(slot, out key);
            if (key != null)
            {
                CardDraw.ShowItemDescription(key);
            }
        }

        /// <summary>
        /// Same three-part composition as getRewardMsg, with a different separator on _check, a
        /// '&lt;' split on _tag and different tables.
        /// </summary>
        string GetQuestMMM(Save_Quest NumCheck)
        {
            string str0 = UnityExtensions.SplitHead(NumCheck._check, '\uFFA5');
            string str1 = "惊醒";
            switch (str0)
            {
                case "确定把【":
                    str1 = "charge";
                    break;
                case "_MainTex":
                    str1 = "path";
                    break;
                case "bt":
                    str1 = "ui_nodeTrade";
                    break;
                case "saw":
                    str1 = "lv";
                    break;
                case "kill":
                    str1 = "";
                    break;
            }

            // The tail after '<' is replaced in every case: either by looked-up coloured text or
            // by the default format string.
            string str2 = UnityExtensions.SplitTail(NumCheck._tag, '<');
            switch (str2)
            {
                case "notBlankPos":
                    str2 = UnityExtensions.LookupText("ui_nodeTreasure", Color.white, 1);
                    break;
                case "any":
                    str2 = UnityExtensions.LookupText("Unable to find clip named '", Color.yellow, 0);
                    break;
                case "abyss":
                    str2 = UnityExtensions.LookupText("ui_trade", Color.red, 1);
                    break;
                case "Unable to find sprite named {0} in sprite collection {1}":
                    str2 = UnityExtensions.LookupText("tex/cards/", Color.red, 1);
                    break;
                case "cardX":
                    str2 = UnityExtensions.LookupText("_name", Color.red, 0);
                    break;
                default:
                    str2 = "{0} -{1}%";
                    break;
            }

            switch (UnityExtensions.SplitHead(NumCheck._tag, '\u0010'))
            {
                case "cfg vals init":
                    return "lv1" + str1 + "end" + str2;
                case "":
                    return "_b" + str1 + "skillData" + str2;
                default:
                    return "name" + str1 + "elite" + str2;
            }
        }
    }
}
