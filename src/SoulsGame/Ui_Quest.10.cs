/*
 * Fills a fixed array of quest row slots on this UI. Each Show method rebuilds QuestList in the
 * same way. It first adds the optional entry from CardDraw.genPlayerCardData, then the quests
 * stored on the world position looked up from the string argument, and keeps that position in
 * worldPos. It then shows one slot per list entry, up to the slot count, and fills the slot's text
 * and reward icons. For each reward object it records a key in slotNames, which PlaySlotClip later
 * uses to show an item description. The Build methods compose the state line from three switches
 * over pieces of a quest's _check and _tag strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace SoulsGame
{
    public partial class Ui_Quest : Ui_Generic
    {
        /// <summary>
        /// arg is used only through `arg as string`, so an argument that is not a string reaches
        /// GetWorldPos as a null cfgId. Slot index i always shows QuestList[i], and the state line
        /// comes from BuildQuestDescription.
        /// </summary>
        public override void ShowQuests2(object arg)
        {
            // Clearing first makes each call replace the list instead of appending to it. When the
            // player card entry exists it takes slot 0 and moves every world quest down one slot.
            QuestList.Clear();
            Save_Quest genPlayerCardData = CardDraw.genPlayerCardData();
            if (genPlayerCardData != null)
            {
                QuestList.Add(genPlayerCardData);
            }

            string cfgId = arg as string;
            worldPos = global::GameState.GetWorldPos(cfgId);
            var qs = worldPos._quest;
            QuestList.AddRange(qs);
            
            // Every slot is hidden before any is filled, so a slot left over from an earlier,
            // longer list does not stay visible with stale text.
            for (int i = 0; i < _slots.Length; i++)
            { 
                ObjectUtil.SetActive(_slots[i].gameObject, false);
            }
            for (int i = 0; i < _slots.Length; i++)
            {
                // Example: with 5 slots and 3 entries, slots 0 to 2 are filled and the loop breaks
                // at i = 3, so slots 3 and 4 stay hidden from the pass above. Entries beyond the
                // slot count are never shown.
                if (i >= QuestList.Count)
                {
                    break;
                }
                var slot = _slots[i];
                ObjectUtil.SetActive(slot.gameObject, true);
                var q = QuestList[i];
                slot.TitleText.text = q._name;
                slot.ProgressText.text = q._desc;
                slot.StateText.text = BuildQuestDescription(q);
                // Reward object j shows q._reward[j] only when that index exists. With 3 reward
                // objects and 2 rewards, objects 0 and 1 are shown and object 2 is hidden; rewards
                // beyond the object count are not displayed.
                for (int j = 0; j < slot.RewardObjects.Length; j++)
                {
                    var obj = slot.RewardObjects[j];
                    if (j < q._reward.Count)
                    {
                        ObjectUtil.SetActive(obj, true);
                        // In this method qt[0] serves three purposes: it is the slotNames key read
                        // by PlaySlotClip, it is the card-or-item test, and it is the field ReadOr
                        // reads the count from. qt[1] is the id passed to the item or card lookup.
                        // The indexer assignment overwrites any earlier key for this object, so
                        // repeated calls do not pile up entries.
                        var qt = UnityExtensions.Split2(q._reward[j], '7');
                        slotNames[obj] = qt[0];
                        if (!CardDraw.IsCardTag(qt[0]))
                        {
                            var cfg = Cfg_Item.Instance().FindItemById(qt[1]);
                            int count = UnityExtensions.ReadOr<int>(qt, 0, 0);
                            UnityExtensions.FindRawImage(obj, "#ffffffff").texture = (Texture)UnityExtensions.GetTexture(cfg._icon, "Pause Camera", false);
                            // The count is written as a number only when it is positive; zero or
                            // less shows a fixed label instead.
                            UnityExtensions.FindText(obj, "getItem").text = count > 0 ? count.ToString() : "num";
                        }
                        else
                        {
                            // Card rewards take their icon from Item1 of the tuple returned by
                            // GetCardInfo and always show a fixed label rather than a count.
                            var trueData = CardDraw.GetCardInfo(qt[1]);
                            UnityExtensions.FindRawImage(obj, "").texture = (Texture)UnityExtensions.GetTexture(trueData.Item1._icon, "dungeon", true);
                            UnityExtensions.FindText(obj, "Got item").text = "kill";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(obj, false);
                    }
                }
                // BoundData is set after the reward loop, so the slot holds the same quest its
                // visible text and icons came from.
                slot.BoundData = q;
            }
        }

        /// <summary>
        /// Builds the result as prefix + t_qTxt + middle + state. A piece of _check picks t_qTxt,
        /// and an unmatched value keeps the initial default. One piece of _tag picks state, which
        /// comes from LookupText with a colour and a numeric flag or falls back to a fixed string.
        /// Another piece of _tag picks the prefix and middle literals.
        /// </summary>
        private string BuildHintText2(Save_Quest cfg)
        {
            string qTxt = UnityExtensions.NextString(cfg._check, '\uff84');
            string t_qTxt = "boss";
            switch (qTxt)
            {
                case "tex/items/":
                    t_qTxt = "你需要等待某些技能卡结束";
                    break;
                case "_UvOff":
                    t_qTxt = "";
                    break;
                case "bag":
                    t_qTxt = ":\n";
                    break;
                case "mon_range":
                    t_qTxt = "  ";
                    break;
                case "需等待当前行动结束":
                    t_qTxt = "del";
                    break;
            }
            // state is reused: before the switch it holds the piece taken from _tag, and after it
            // holds the display text, so the raw piece is no longer available.
            string state = UnityExtensions.PeekString(cfg._tag, '9');
            switch (state)
            {
                case "ChineseSimplified":
                    state = UnityExtensions.LookupText("", Color.white, 1);
                    break;
                case "":
                    state = UnityExtensions.LookupText("MagicFireProjectile", Color.yellow, 1);
                    break;
                case "all":
                    state = UnityExtensions.LookupText("ui_recruit", Color.red, 1);
                    break;
                case "队伍休整":
                    state = UnityExtensions.LookupText("/objs", Color.red, 0);
                    break;
                default:
                    state = "Play - Invalid clip id '";
                    break;
            }
            // _tag is read a second time with a different separator character and method. This
            // result only chooses which literal pair wraps t_qTxt and state.
            string rs = UnityExtensions.NextString(cfg._tag, 'n');
            switch (rs)
            {
                case "onSellItem": return "ui_questHint_clearAny" + t_qTxt + "buff" + state;
                case "tex/items/": return "pfb/fx/" + t_qTxt + "{0},{1}" + state;
                default: return "Splash" + t_qTxt + "vipReach" + state;
            }
        }

        /// <summary>
        /// Looks up the key recorded for this reward object when a Show method filled it. An object
        /// with no recorded key leaves rewardData null, and nothing is shown.
        /// </summary>
        public void PlaySlotClip(GameObject go)
        {
            slotNames.TryGetValue(go, out var rewardData);
            if (rewardData != null)
            {
                CardDraw.ShowItemDescription(rewardData);
            }
        }

        /// <summary>
        /// Builds the list the same way as ShowQuests2. The hiding loop starts at 1, so slot 0 is
        /// never hidden here, although the fill loop still activates it when the list has an entry.
        /// The state line comes from BuildQuestSummary.
        /// </summary>
        public override void ShowQuestsSkipFirst(object arg)
        {
            QuestList.Clear();
            Save_Quest genPlayerCardData = CardDraw.genPlayerCardData();
            if (genPlayerCardData != null)
            {
                QuestList.Add(genPlayerCardData);
            }

            string cfgId = arg as string;
            worldPos = global::GameState.GetWorldPos(cfgId);
            var qs = worldPos._quest;
            QuestList.AddRange(qs);
            for (int i = 1; i < _slots.Length; i++)
            {
                ObjectUtil.SetActive(_slots[i].gameObject, false);
            }
            for (int i = 0; i < _slots.Length; i++)
            {
                if (i >= QuestList.Count)
                {
                    break;
                }
                var slot = _slots[i];
                ObjectUtil.SetActive(slot.gameObject, true);
                var q = QuestList[i];
                slot.TitleText.text = q._name;
                slot.ProgressText.text = q._desc;
                slot.StateText.text = BuildQuestSummary(q);
                // The reward loop starts at j = 1, so reward object 0 keeps its previous image,
                // text and active state, and q._reward[0] is not displayed here.
                for (int j = 1; j < slot.RewardObjects.Length; j++)
                {
                    var obj = slot.RewardObjects[j];
                    if (j < q._reward.Count)
                    {
                        ObjectUtil.SetActive(obj, true);
                        // Here qt[1] is the slotNames key, the card test and the item id, while
                        // qt[0] is the id for the card lookup. ReadOr takes its count from the
                        // first field, and the count is shown as a number only when it is above 1.
                        var qt = UnityExtensions.Split2(q._reward[j], '\uff9e');
                        slotNames[obj] = qt[1];
                        if (!CardDraw.IsCardTag(qt[1]))
                        {
                            var cfg = Cfg_Item.GetInstance().GetItem(qt[1]);
                            int count = UnityExtensions.ReadOr<int>(qt, 0, 1);
                            UnityExtensions.FindRawImage(obj, " of ").texture = (Texture)UnityExtensions.GetTexture(cfg._icon, "tex/fx/", false);
                            UnityExtensions.FindText(obj, "icon").text = count > 1 ? count.ToString() : ", weather_snow amb_snow";
                        }
                        else
                        {
                            var trueData = CardDraw.GetCardInfo(qt[0]);
                            UnityExtensions.FindRawImage(obj, "addNewGameCards").texture = (Texture)UnityExtensions.GetTexture(trueData.Item1._icon, "saveCardData", true);
                            UnityExtensions.FindText(obj, "").text = "";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(obj, false);
                    }
                }
                slot.BoundData = q;
            }
        }

        /// <summary>
        /// Produces the state line for ShowQuests2. Five _check values select t_qTxt and five _tag
        /// values select a LookupText result. Two rs values, plus a default, choose the literals
        /// around them; any unmatched piece falls back to a default.
        /// </summary>
        private string BuildQuestDescription(Save_Quest cfg)
        {
            string qTxt = UnityExtensions.NextString(cfg._check, '\uffa0');
            string t_qTxt = "\n";
            switch (qTxt)
            {
                case "{0}_{1}{2}":
                    t_qTxt = "' - Upgraded from version ";
                    break;
                case "msg":
                    t_qTxt = "ui_deck";
                    break;
                case "{0} x {1}\n":
                    t_qTxt = "Trail";
                    break;
                case "??":
                    t_qTxt = "drop_";
                    break;
                case "wall":
                    t_qTxt = "Hidden/screenHsb";
                    break;
            }
            // This switch has four red cases and uses the same flag value 1 for every LookupText
            // call.
            string state = UnityExtensions.PeekString(cfg._tag, '\uffc1');
            switch (state)
            {
                case "magic_sprays":
                    state = UnityExtensions.LookupText("loop Loop", Color.white, 1);
                    break;
                case "你需要等待某些技能卡结束":
                    state = UnityExtensions.LookupText("", Color.yellow, 1);
                    break;
                case "护卫":
                    state = UnityExtensions.LookupText("同伴超出上限", Color.red, 1);
                    break;
                case "{0}\n\n每场战斗使用次数：{1}":
                    state = UnityExtensions.LookupText("{0:#0.0%}", Color.red, 1);
                    break;
                case "audio/cv/":
                    state = UnityExtensions.LookupText(" ", Color.red, 1);
                    break;
                default:
                    state = "_m";
                    break;
            }
            // Only the prefix and middle literals depend on rs; t_qTxt and state are already fixed
            // by the two switches above.
            string rs = UnityExtensions.NextString(cfg._tag, '\uffb4');
            switch (rs)
            {
                case "any": return "drop_common" + t_qTxt + "{0}_{1}" + state;
                case "clear": return "NetHttpUpdater" + t_qTxt + "" + state;
                default: return "ui_nodeCollect" + t_qTxt + "" + state;
            }
        }

        /// <summary>
        /// Follows the same three-switch scheme as BuildHintText2 but with its own separator
        /// characters and literals. Two of its state cases pass 0 instead of 1 as the last
        /// LookupText argument.
        /// </summary>
        private string BuildQuestLabel(Save_Quest cfg)
        {
            string qTxt = UnityExtensions.NextString(cfg._check, '3');
            string t_qTxt = "1";
            switch (qTxt)
            {
                case "_UvOff":
                    t_qTxt = "bravovio_combat";
                    break;
                case "' - Upgraded from version ":
                    t_qTxt = "tex/items/";
                    break;
                case "_":
                    t_qTxt = "_b";
                    break;
                case "Library not set":
                    t_qTxt = "hp";
                    break;
                case "Got item":
                    t_qTxt = "lv4";
                    break;
            }
            // When the piece from _tag matches none of the five cases, state becomes a fixed
            // string instead of a LookupText result.
            string state = UnityExtensions.PeekString(cfg._tag, 'b');
            switch (state)
            {
                case "tn":
                    state = UnityExtensions.LookupText("\r", Color.white, 0);
                    break;
                case "Tilemap ":
                    state = UnityExtensions.LookupText(", weather_snow amb_snow", Color.yellow, 1);
                    break;
                case "vipReach":
                    state = UnityExtensions.LookupText("_", Color.red, 1);
                    break;
                case "{0}_{1}":
                    state = UnityExtensions.LookupText("Ⅹ", Color.red, 0);
                    break;
                case "":
                    state = UnityExtensions.LookupText("true", Color.red, 1);
                    break;
                default:
                    state = "Use left mouse button to single shoot!";
                    break;
            }
            string rs = UnityExtensions.NextString(cfg._tag, ')');
            switch (rs)
            {
                case "onDragEnd": return "_b" + t_qTxt + "==" + state;
                case "tk2d/tk2dSystem": return "+" + t_qTxt + "" + state;
                default: return "wave" + t_qTxt + "开始新游戏将会清除已有进度，确定继续吗？" + state;
            }
        }

        /// <summary>
        /// The override does nothing, so QuestList, worldPos, slotNames and each slot's BoundData
        /// keep their values until the next Show call replaces them.
        /// </summary>
        protected override void ResetState()
        {
        }

        /// <summary>
        /// Like ShowQuests2, rows past the quest count are hidden.
        /// </summary>
        public override void ShowQuestsAll(object arg)
        {
            // Each call rebuilds the list from scratch, with the player card entry first when it
            // exists, followed by the world quests for arg.
            QuestList.Clear();
            Save_Quest genPlayerCardData = CardDraw.genPlayerCardData();
            if (genPlayerCardData != null)
            {
                QuestList.Add(genPlayerCardData);
            }

            string cfgId = arg as string;
            worldPos = global::GameState.GetWorldPos(cfgId);
            var qs = worldPos._quest;
            QuestList.AddRange(qs);
            // Every row starts hidden, so rows past the end of QuestList don't show earlier text.
            foreach (Ui_Quest_Slot slot in _slots)
            {
                ObjectUtil.SetActive(slot.gameObject, false);
            }
            for (int i = 0; i < _slots.Length; i++)
            {
                if (i >= QuestList.Count)
                {
                    break;
                }
                var slot = _slots[i];
                ObjectUtil.SetActive(slot.gameObject, true);
                var q = QuestList[i];
                slot.TitleText.text = q._name;
                slot.ProgressText.text = q._desc;
                // The state line here comes from BuildHintText, which is the main difference from
                // ShowQuests2 apart from the separator and lookup calls below.
                slot.StateText.text = BuildHintText(q);
                for (int j = 0; j < slot.RewardObjects.Length; j++)
                {
                    var obj = slot.RewardObjects[j];
                    if (j < q._reward.Count)
                    {
                        ObjectUtil.SetActive(obj, true);
                        // As in ShowQuests2, qt[0] is the slotNames key and the card-or-item test,
                        // and qt[1] is the id passed to the item or card lookup.
                        var qt = UnityExtensions.Split2(q._reward[j], '\uff9c');
                        slotNames[obj] = qt[0];
                        if (!CardDraw.IsCardTag(qt[0]))
                        {
                            var cfg = Cfg_Item.Current().LookupItem(qt[1]);
                            int count = UnityExtensions.ReadOr<int>(qt, 0, 0);
                            UnityExtensions.FindRawImage(obj, " ").texture = (Texture)UnityExtensions.GetTexture(cfg._icon, "tex/fx/", true);
                            // A positive count is shown as a number; otherwise a fixed label
                            // replaces it.
                            UnityExtensions.FindText(obj, "%").text = count > 0 ? count.ToString() : "tri";
                        }
                        else
                        {
                            var trueData = CardDraw.GetCardInfo(qt[1]);
                            UnityExtensions.FindRawImage(obj, "bl").texture = (Texture)UnityExtensions.GetTexture(trueData.Item1._icon, "lv", false);
                            UnityExtensions.FindText(obj, "unit2").text = "";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(obj, false);
                    }
                }
                // Binding after the reward loop keeps BoundData matched to the quest shown in this
                // row.
                slot.BoundData = q;
            }
        }
    }
}
