/*
 * Fills the quest panel's slots with the active quest followed by the quests stored for a world
 * position, and builds the confirmation dialogs shown before a quest starts. ShowQuests and
 * ShowQuestsInactive rebuild the shared QuestList and worldPos. They bind each shown slot's
 * BoundData to its quest and record a name for each reward button in slotNames. ShowRewardTip3
 * later reads slotNames for a clicked button. ConfirmBattleSkill and ConfirmDungeonEntry read a
 * slot's BoundData, check deck stats against a hero value, and hand the quest to a
 * QuestActionContext callback given to the message box.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame {
    public partial class Ui_Quest : Ui_Generic {
        /// <summary>
        /// _sender is read as a string world-position type; a non-string sender reaches GetWorldPos
        /// as null. Only slots from index 1 up are hidden first, so slot 0 keeps its previous
        /// active state when QuestList ends up empty.
        /// </summary>
        public override void ShowQuests(object _sender) {
            // Clearing first keeps the active quest, when there is one, at index 0 ahead of the
            // world position's quests. For example, an active quest, 3 stored quests and 5 slots
            // show slots 0 to 3 and leave slot 4 hidden.
            QuestList.Clear();
            Save_Quest temp = DialogUi.GetActiveQuest();
            if (temp != null) QuestList.Add(temp);
            string _type = _sender as string;
            worldPos = GameState.GetWorldPos(_type);
            List<Save_Quest> _quest = worldPos._quest;
            QuestList.AddRange(_quest);
            foreach (var slot in _slots[1..]) {
                SlotVisibility.SetActive(slot.gameObject, false);
            }
            for (int i = 0; i < _slots.Length; i++) {
                // Quests beyond the number of slots are not shown.
                if (i >= QuestList.Count) break;
                var slot = _slots[i];
                SlotVisibility.SetActive(slot.gameObject, true);
                var quest = QuestList[i];
                slot.TitleText.text = quest._name;
                slot.ProgressText.text = quest._desc;
                slot.DetailText.text = BuildQuestLabel(quest);
                // Reward button j is shown only when the quest has a j-th reward entry; the
                // remaining buttons are hidden.
                for (int j = 0; j < slot.RewardObjects.Length; j++) {
                    var btn = slot.RewardObjects[j];
                    if (j < quest._reward.Count) {
                        SlotVisibility.SetActive(btn, true);
                        // Each reward string is split in two. strings[1] becomes the button's tip
                        // name, and strings[0] decides between an item config lookup and
                        // ParseReward.
                        string[] strings = TextFormatter.Split2(quest._reward[j], '\uFF99');
                        // The indexer overwrites any earlier entry for the same button. A button
                        // that is hidden later keeps its old name in slotNames.
                        slotNames[btn] = strings[1];
                        if (!DialogUi.IsNullOrEmpty(strings[0])) {
                            var item = Cfg_Item.LoadInstanceAgain().GetItem(strings[0]);
                            int _num;
                            // The count comes from index 1 of the split with 1 as the last
                            // argument. A count above 1 is shown as the number, otherwise a fixed
                            // label is shown.
                            _num = TextFormatter.ReadOr<int>(strings, 1, 1);
                            TextFormatter.GetRawImage(btn, "CanvasSceneSelect").texture = (Texture)TextFormatter.GetTexture(item._icon, "tex/fx/", true);
                            TextFormatter.GetChildText(btn, "tex/cards/").text = _num > 1 ? _num.ToString() : "supply";
                        }
                        else {
                            var tile = DialogUi.ParseReward(strings[0]);
                            TextFormatter.GetRawImage(btn, "DebugConsole").texture = (Texture)TextFormatter.GetTexture(tile.Item1._icon, "heroData{0}", false);
                            TextFormatter.GetChildText(btn, "pushTip").text = "tex/items/";
                        }
                    }
                    else {
                        SlotVisibility.SetActive(btn, false);
                    }
                }
                // Confirm methods recover the quest from this field when the slot is clicked.
                slot.BoundData = quest;
            }
        }
        /// <summary>
        /// Follows the same flow as ShowQuests, with these differences: rewards are split on ']',
        /// the tip name is strings[0], the item branch is chosen by strings[1], and the detail text
        /// comes from BuildQuestSummary.
        /// </summary>
        public override void ShowQuestsInactive(object _sender) {
            QuestList.Clear();
            Save_Quest temp = DialogUi.GetActiveQuest();
            if (temp != null) QuestList.Add(temp);
            string _type = _sender as string;
            worldPos = GameState.GetWorldPos(_type);
            List<Save_Quest> _quest = worldPos._quest;
            QuestList.AddRange(_quest);
            foreach (var slot in _slots[1..]) {
                SlotVisibility.SetActive(slot.gameObject, false);
            }
            for (int i = 0; i < _slots.Length; ++i) {
                if (i >= QuestList.Count) break;
                var slot = _slots[i];
                SlotVisibility.SetActive(slot.gameObject, true);
                var quest = QuestList[i];
                slot.TitleText.text = quest._name;
                slot.ProgressText.text = quest._desc;
                slot.DetailText.text = BuildQuestSummary(quest);
                for (int j = 0; j < slot.RewardObjects.Length; j++) {
                    var btn = slot.RewardObjects[j];
                    if (j < quest._reward.Count) {
                        SlotVisibility.SetActive(btn, true);
                        string[] strings = TextFormatter.Split2(quest._reward[j], ']');
                        slotNames[btn] = strings[0];
                        if (!DialogUi.IsNullOrEmpty(strings[1])) {
                            var item = Cfg_Item.LoadSharedInstance().FindItem(strings[0]);
                            int _num;
                            _num = TextFormatter.ReadOr<int>(strings, 1, 1);
                            TextFormatter.GetRawImage(btn, "No light object found on ").texture = (Texture)TextFormatter.GetTexture(item._icon, "addItem", true);
                            TextFormatter.GetChildText(btn, string.Empty).text = _num > 1 ? _num.ToString() : "Destructible";
                        }
                        else {
                            var tile = DialogUi.ParseReward(strings[1]);
                            TextFormatter.GetRawImage(btn, "==").texture = (Texture)TextFormatter.GetTexture(tile.Item1._icon, string.Empty, true);
                            TextFormatter.GetChildText(btn, string.Empty).text = string.Empty;
                        }
                    }
                    else {
                        SlotVisibility.SetActive(btn, false);
                    }
                }
                slot.BoundData = quest;
            }
        }
        /// <summary>
        /// Two deck limits are checked in order, and each failure shows a box and returns. The
        /// first check compares Item3 of CalcDeckStats with the battleSkill hero value. The second
        /// compares the gap Item4 minus Item3 with a third of that value, using integer division.
        /// With a value of 9: Item3 10 is rejected by the first check; Item3 8 with Item4 12 gives
        /// 4 &gt; 3 and is rejected by the second. If the lookup yields -1, any non-negative Item3
        /// is rejected.
        /// </summary>
        public void ConfirmBattleSkill(Ui_Quest_Slot btnOnly) {
            var opt = new QuestActionContext();
            opt.Owner = this;
            var card = DialogUi.CalcDeckStats(GameState.Cards);
            int _hpMax = card.Item3;
            int _hpCurr = card.Item4;
            int grid_num_lock = GameState.GetHeroValue<int>(ConfigKeys.battleSkill, -1);
            if (_hpMax > grid_num_lock) {
                DialogUi.ShowMessageBox("Unhandled sort method", "target", null, false, null, null);
                return;
            }
            if (_hpCurr - _hpMax > grid_num_lock / 3) {
                DialogUi.ShowMessageBox("wall", "abyss", null, true, null, null);
                return;
            }
            // The flag turns true when any non-skill card has _hpRate below 513. It is then forced
            // false if the player's _hpRate is below 1762. A false flag appends a warning to the
            // dialog text.
            bool _bossRule = false;
            foreach (Save_Card card_enemy in GameState.Cards) {
                if (!card_enemy.IsSkillCardType() && card_enemy._hpRate < 513f) {
                    _bossRule = true;
                    break;
                }
            }
            if (GameState.PlayerStats._hpRate < 1762f) {
                _bossRule = false;
            }
            // BoundData must hold a Save_Quest, as set by ShowQuests; otherwise opt.quest is null
            // and the _name access below fails.
            opt.quest = btnOnly.BoundData as Save_Quest;
            // The quest action is not run here. It is wrapped around opt and passed to
            // ShowMessageBox, which receives the quest through opt.
            var _act = new System.Action(opt.aee);
            string _text = "Enemy" + opt.quest._name + "ui_nodeCollect";
            // Quests whose config sets _noGiveUp get an extra line in the warning color.
            if (opt.quest.GetQuestConfig()._noGiveUp) {
                string _warn = TextFormatter.LookupText("确定要返回城镇吗？", Cfg_BasePfb.LoadInstance()._color._warning, 0);
                _text += "-" + _warn;
            }
            if (!_bossRule) {
                string _warn = TextFormatter.LookupText("技能卡总数超出战技等级，将额外+1行动力消耗", Cfg_BasePfb.GetInstance()._color._warning, 0);
                _text += "bravovio_flares" + _warn;
            }
            DialogUi.ShowMessageBox("' - Upgraded from version ", _text, null, true, _act, null);
        }
        /// <summary>
        /// The result is built from three pieces. _center is chosen from the head of _check split
        /// on 'S' and keeps its initial text when no case matches. _post is the tail of _tag,
        /// mapped to colored looked-up text or a fixed fallback. The head of _tag then picks one of
        /// three templates that join them.
        /// </summary>
        string BuildQuestKey(Save_Quest quest) {
            string _front = TextFormatter.SplitHead(quest._check, 'S');
            string _center = "soulRed";
            switch (_front) {
                case "notBlankPos":
                    _center = "==";
                    break;
                case "hit":
                    _center = string.Empty;
                    break;
                case "0_{0}{1}":
                    _center = "all";
                    break;
                case "——":
                    _center = "Mouse Y";
                    break;
                case "_Mask":
                    _center = "{0}_{1}_{2}";
                    break;
            }
            string _post = TextFormatter.SplitTail(quest._tag, '\u0011');
            switch (_post) {
                case "":
                    _post = TextFormatter.LookupText("_quest", Color.white, 1);
                    break;
                case "atk":
                    _post = TextFormatter.LookupText(string.Empty, Color.yellow, 0);
                    break;
                case " (":
                    _post = TextFormatter.LookupText("pfb/gridMisc/", Color.red, 1);
                    break;
                case ",":
                    _post = TextFormatter.LookupText("{0}年{1}月{2}", Color.red, 0);
                    break;
                case "soulRed":
                    _post = TextFormatter.LookupText("block", Color.red, 0);
                    break;
                default:
                    _post = " rand";
                    break;
            }
            switch (TextFormatter.SplitHead(quest._tag, '\uFFC4')) {
                case "ui_deck":
                    return $"ui_questFail_dead{_center}objHitEnd{_post}";
                case "once":
                    return $"audio/cv/{_center}606060{_post}";
                default:
                    return $"危险{_center}ChineseSimplified{_post}";
            }
        }
        /// <summary>
        /// Uses the same three-step construction as BuildQuestKey, with different separators, cases
        /// and templates. Here _center keeps its initial text on no match, and _post falls back to
        /// a fixed string.
        /// </summary>
        string BuildOutcomeKey(Save_Quest quest) {
            string _front = TextFormatter.SplitHead(quest._check, '\uFFC2');
            string _center = "超出边界";
            switch (_front) {
                case "{0} = {1},":
                    _center = "简单";
                    break;
                case "Stop Random Spawns":
                    _center = string.Empty;
                    break;
                case "1":
                    _center = "Empty";
                    break;
                case "":
                    _center = "{0} {1} {2}";
                    break;
                case "soulBlue":
                    _center = "cmdFalse";
                    break;
            }
            string _post = TextFormatter.SplitTail(quest._tag, 'q');
            switch (_post) {
                case "customSaveData is not child class of SaveDataBase":
                    _post = TextFormatter.LookupText("slotNum", Color.white, 1);
                    break;
                case "1":
                    _post = TextFormatter.LookupText(string.Empty, Color.yellow, 0);
                    break;
                case "runDate":
                    _post = TextFormatter.LookupText(" ", Color.red, 1);
                    break;
                case "bt":
                    _post = TextFormatter.LookupText("match", Color.red, 1);
                    break;
                case " is not ":
                    _post = TextFormatter.LookupText("pfb/fx/", Color.red, 1);
                    break;
                default:
                    _post = "packNum";
                    break;
            }
            switch (TextFormatter.SplitHead(quest._tag, '7')) {
                case "abyss":
                    return $"tradeValue{_center}{string.Empty}{_post}";
                case "":
                    return $"bt{_center}atk{_post}";
                default:
                    return $"mon_sp{_center}crushAble{_post}";
            }
        }
        /// <summary>
        /// Nothing is cleared on hide. QuestList, slotNames and the slots' BoundData keep their
        /// contents until the next Show call rebuilds them.
        /// </summary>
        protected override void ClearOnHide() {
        }
        /// <summary>
        /// Mirrors ConfirmBattleSkill but uses the leadership hero value, and the second check uses
        /// an eighth of it. With a limit of 16, Item3 10 with Item4 13 gives 3 &gt; 2, so the
        /// dialog is blocked.
        /// </summary>
        public void ConfirmDungeonEntry(Ui_Quest_Slot btnOnly) {
            var opt = new QuestActionContext();
            opt.Owner = this;
            var card = DialogUi.CalcDeckStats(GameState.Cards);
            int _hpMax = card.Item3;
            int _hpCurr = card.Item4;
            int grid_num_lock = GameState.GetHeroValue<int>(ConfigKeys.leadership, -1);
            if (_hpMax > grid_num_lock) {
                DialogUi.ShowMessageBox("Normal Speed", "Mouse ScrollWheel", null, false, null, null);
                return;
            }
            if (_hpCurr - _hpMax > grid_num_lock / 8) {
                DialogUi.ShowMessageBox("dungeon", "{0}_{1}{2}", null, true, null, null);
                return;
            }
            // Unlike ConfirmBattleSkill, the flag starts true. It turns false when any non-skill
            // card has _hpRate below 1553 or the player's _hpRate is below 905, and a false flag
            // appends the warning.
            bool _bossRule = true;
            foreach (Save_Card card_enemy in GameState.Cards) {
                if (!card_enemy.rIsSkillCard && card_enemy._hpRate < 1553f) {
                    _bossRule = false;
                    break;
                }
            }
            if (GameState.PlayerStats._hpRate < 905f) {
                _bossRule = false;
            }
            // This relies on the same Save_Quest binding as in ConfirmBattleSkill, set when the
            // slots were filled.
            opt.quest = btnOnly.BoundData as Save_Quest;
            var _act = new System.Action(opt.aee);
            string _text = "pfb/items/" + opt.quest._name + "wall";
            if (opt.quest.GetQuestConfigAlt()._noGiveUp) {
                string _warn = TextFormatter.LookupText("soulBlue", Cfg_BasePfb.LoadCached()._color._warning, 0);
                _text += "icSkill" + _warn;
            }
            if (!_bossRule) {
                string _warn = TextFormatter.LookupText("dungeon", Cfg_BasePfb.GetCached()._color._warning, 1);
                _text += "tn" + _warn;
            }
            DialogUi.ShowMessageBox("{0}x", _text, null, false, _act, null);
        }
        public void ShowRewardTip3(GameObject btnOnly) {
            // For a button with no entry, TryGetValue leaves tileName null. Stored null names are
            // also skipped, so no description is shown in either case.
            slotNames.TryGetValue(btnOnly, out var tileName);
            if (tileName != null)
                DialogUi.ShowItemDescription(tileName);
        }
    }
}
