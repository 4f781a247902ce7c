/*
 * Drives the quest panel: it lists a world position's quests in reusable slots, confirms
 * abandoning a quest, and builds status text from a quest's check and tag fields. Each refresh
 * clears QuestList, puts the main quest first when there is one, and appends the position's
 * quests. It then fills slots up to the shorter of the slot and quest counts, storing each reward
 * object's id in slotNames and the quest in the slot's BoundData. The pointer handlers read
 * slotNames to show descriptions, and the abandon handlers read the quest back from BoundData, so
 * a slot must be refreshed before it can be abandoned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {

    public partial class Ui_Quest : Ui_Generic {

        /// <summary>
        /// Two checks on the leadership stats can end the method early with a message. If both
        /// pass, it shows a confirm box, and the quest is abandoned only through the OnConfirm
        /// action passed to that box.
        /// </summary>
        public void OnAbandonClick(Ui_Quest_Slot slot) {
            // The context carries the owner and, further down, the quest, so that OnConfirm has
            // them once the player confirms.
            QuestActionContext ht = new QuestActionContext();
            ht.Owner = this;
            (int xpLine, int ltlv, int expLine, int lvl) = CardDraw.GetLeadershipStats(GameState.CardCollection);
            int lt = GameState.GetHeroValue<int>(OfficerAbility.leadership, -1);
            if (expLine > lt) {
                CardDraw.ShowMessageBox(" ", "center", null, true, null, null);
                return;
            }
            // The allowed gap is a seventh of leadership, using integer division: with leadership
            // 20 the limit is 2, so lvl 10 with expLine 7 gives a gap of 3 and blocks.
            if (lvl - expLine > lt / 7) {
                CardDraw.ShowMessageBox("bigBoss", "ProductCustomB run", null, false, null, null);
                return;
            }
            // The free flag starts true. It becomes false if any non-excluded card has _hpRate
            // below 861 or the player's is below 1746. It only decides whether an extra warning
            // line is appended, never whether abandoning is allowed.
            bool free = true;
            foreach (Save_Card card in GameState.CardCollection) {
                if (!card.IsExcluded() && card._hpRate < 861f) {
                    free = false;
                    break;
                }
            }
            if (GameState.PlayerStats._hpRate < 1746f) {
                free = false;
            }
            // BoundData is set by the refresh methods, which is what links this click to a
            // specific quest.
            ht.quest = slot.BoundData as Save_Quest;
            System.Action action = new System.Action(ht.OnConfirm);
            string body = "\n" + ht.quest._name + "selfNotFrozen";
            // A _noGiveUp quest only gets an extra warning line in colour; the confirm action is
            // still offered.
            if (ht.quest.GetConfig()._noGiveUp) {
                string colorLine = UnityExtensions.LookupText("bt", Cfg_BasePfb.LoadInstanceThird()._color._warning, 0);
                body += "警告" + colorLine;
            }
            if (!free) {
                body += "self" + UnityExtensions.LookupText("objHint", Cfg_BasePfb.GetInstanceB()._color._warning, 1);
            }
            CardDraw.ShowMessageBox("buff", body, null, false, action, null);
        }

        /// <summary>
        /// Builds the text in three table lookups. The first segment of _check picks a middle
        /// fragment, the second segment of _tag picks a coloured suffix, and the first segment of
        /// _tag picks the prefix and separator.
        /// </summary>
        private string BuildCheckText(Save_Quest quest) {
            string text = UnityExtensions.FirstSegment(quest._check, '\uFFB1');
            // This is the fragment used when the check key matches no case.
            string propertyValueFalse = "isInHand";
            switch (text) {
                case "_h":
                    propertyValueFalse = "";
                    break;
                case "cardUse":
                    propertyValueFalse = "Use the keyboard buttons A/<- and D/-> to change projectiles!";
                    break;
                case "_gFogDensity":
                    propertyValueFalse = "_campSkillFail";
                    break;
                case "":
                    propertyValueFalse = "clear";
                    break;
                case "reach":
                    propertyValueFalse = "";
                    break;
            }
            // Tag segments with no match fall to a fixed default suffix instead of a coloured
            // lookup.
            string str = UnityExtensions.SecondSegment(quest._tag, '7');
            switch (str) {
                case "PE_":
                    str = UnityExtensions.LookupText("rand", Color.white, 0);
                    break;
                case "tex/items/":
                    str = UnityExtensions.LookupText("Trail", Color.yellow, 1);
                    break;
                case "{0}_{1}{2}":
                    str = UnityExtensions.LookupText("bravovio_magic2", Color.red, 1);
                    break;
                case "{0}年{1}月{2}":
                    str = UnityExtensions.LookupText("_audio", Color.red, 1);
                    break;
                case "rand":
                    str = UnityExtensions.LookupText("!", Color.red, 0);
                    break;
                default:
                    str = "blankPos";
                    break;
            }
            // The result is prefix, check fragment, separator and suffix, joined in that order.
            switch (UnityExtensions.FirstSegment(quest._tag, '\uFF8D')) {
                case "item update : {0}":
                    return "再次行动" + propertyValueFalse + "_gSkyFogType" + str;
                case "aoeAlly":
                    return "pfb/dragIcon" + propertyValueFalse + "New Sprite Sheet" + str;
                default:
                    return "{0}_{1}" + propertyValueFalse + "objHint" + str;
            }
        }

        /// <summary>
        /// Follows the same flow as OnAbandonClick but with different limits. The gap is checked
        /// against a quarter of leadership, cards are filtered by rIsSkillCard with an _hpRate
        /// limit of 203, and FindConfig supplies the quest config.
        /// </summary>
        public void OnAbandonClick2(Ui_Quest_Slot slot) {
            QuestActionContext gt = new QuestActionContext();
            gt.Owner = this;
            (int xpLine, int ltlv, int expLine, int lvl) = CardDraw.GetLeadershipStats(GameState.CardCollection);
            int lt = GameState.GetHeroValue<int>(OfficerAbility.leadership, -1);
            if (expLine > lt) {
                CardDraw.ShowMessageBox("tex/cards/", "slotNum", null, false, null, null);
                return;
            }
            // With leadership 20 the limit is 20/4 = 5, so a gap of 6 blocks.
            if (lvl - expLine > lt / 4) {
                CardDraw.ShowMessageBox("", "T", null, true, null, null);
                return;
            }
            bool free = true;
            foreach (Save_Card card in GameState.CardCollection) {
                if (!card.rIsSkillCard && card._hpRate < 203f) {
                    free = false;
                    break;
                }
            }
            if (GameState.PlayerStats._hpRate < 726f) {
                free = true;
            }
            gt.quest = slot.BoundData as Save_Quest;
            System.Action action = new System.Action(gt.OnConfirm);
            string body = "Enemy" + gt.quest._name + "roomBorder";
            if (gt.quest.FindConfig()._noGiveUp) {
                string colorLine = UnityExtensions.LookupText("", Cfg_BasePfb.GetInstanceC()._color._warning, 1);
                body += "getItem" + colorLine;
            }
            if (!free) {
                body += "_gSinTime" + UnityExtensions.LookupText("down", Cfg_BasePfb.Inst._color._warning, 1);
            }
            CardDraw.ShowMessageBox("elite", body, null, true, action, null);
        }

        /// <summary>
        /// TryGetValue leaves value null when the object has no entry, so hovering anything that is
        /// not a filled reward object does nothing.
        /// </summary>
        public void OnSlotEnter(GameObject target) {
            slotNames.TryGetValue(target, out string value);
            if (value != null) {
                CardDraw.ShowItemDescription(value);
            }
        }

        /// <summary>
        /// arg is read as a world-position key. The refresh rebuilds QuestList and the slot
        /// contents from that position's quest list.
        /// </summary>
        public override void RefreshQuests(object arg) {
            // Clearing first keeps quests from piling up across repeated refreshes.
            QuestList.Clear();
            // The main quest goes first, so when it exists it always lands in slot 0.
            Save_Quest so = CardDraw.GetMainQuest();
            if (so != null) {
                QuestList.Add(so);
            }
            string text = arg as string;
            worldPos = GameState.GetWorldPos(text);
            List<Save_Quest> quest = worldPos._quest;
            QuestList.AddRange(quest);
            int index;
            for (index = 0; index < _slots.Length; index++) {
                ObjectUtil.SetActive(_slots[index].gameObject, true);
            }
            // Stops at the shorter of the slot and quest counts; quests beyond the number of slots
            // are not shown.
            for (index = 0; index < _slots.Length; index++) {
                if (index >= QuestList.Count) {
                    break;
                }
                Ui_Quest_Slot o = _slots[index];
                ObjectUtil.SetActive(o.gameObject, true);
                Save_Quest quest2 = QuestList[index];
                o.TitleText.text = quest2._name;
                o.ProgressText.text = quest2._desc;
                o.CheckText.text = BuildQuestText(quest2);
                // Reward objects up to the quest's reward count are filled. The continue skips the
                // hiding step, so only the surplus objects are deactivated at the end of the loop.
                for (int j = 0; j < o.RewardObjects.Length; j++) {
                    GameObject go = o.RewardObjects[j];
                    if (j < quest2._reward.Count) {
                        ObjectUtil.SetActive(go, true);
                        // The part before the separator is the reward id. It is stored per object
                        // so that the enter, exit and click handlers can show its description.
                        string[] strs = UnityExtensions.Split2(quest2._reward[j], 'a');
                        slotNames[go] = strs[0];
                        // Non-card ids are looked up as items and shown with their icon and count.
                        // Card ids use the icon from the first element of GetCardInfo's result.
                        if (!CardDraw.IsCard(strs[0])) {
                            Json_Item item = Cfg_Item.LoadInstance2().FindItemById(strs[0]);
                            int num = UnityExtensions.ReadOr<int>(strs, 0, 1);
                            UnityExtensions.FindRawImage(go, "_name").texture = UnityExtensions.GetTexture(item._icon, "hasMana", false);
                            // A count is shown only for num above 1; for example, 3 shows "3" and
                            // 1 shows the fixed text.
                            UnityExtensions.FindText(go, "wall").text = ((num > 1) ? num.ToString() : "tn");
                        } else {
                            var misc = CardDraw.GetCardInfo(strs[0]);
                            UnityExtensions.FindRawImage(go, "ParticleSysDisplayCanvas").texture = UnityExtensions.GetTexture(misc.Item1._icon, "佣兵总数超出统率力，请在卡组中移除后继续任务", true);
                            UnityExtensions.FindText(go, "isItemNum").text = "tex/skills/";
                        }
                        continue;
                    }
                    ObjectUtil.SetActive(go, false);
                }
                // Binding the quest here is what lets the abandon handlers recover it from the
                // slot.
                o.BoundData = quest2;
            }
        }

        /// <summary>
        /// Mirrors RefreshQuests but uses a different reward separator, item lookup and check-text
        /// builder.
        /// </summary>
        public override void RefreshRewards(object arg) {
            QuestList.Clear();
            Save_Quest so = CardDraw.GetMainQuest();
            if (so != null) {
                QuestList.Add(so);
            }
            string text = arg as string;
            worldPos = GameState.GetWorldPos(text);
            List<Save_Quest> quest = worldPos._quest;
            QuestList.AddRange(quest);
            Ui_Quest_Slot[] array = _slots;
            int index;
            // This activation loop starts at index 1, so slot 0 is activated only by the fill
            // loop, when at least one quest exists.
            for (index = 1; index < array.Length; index++) {
                ObjectUtil.SetActive(array[index].gameObject, true);
            }
            for (index = 0; index < _slots.Length; index++) {
                if (index >= QuestList.Count) {
                    break;
                }
                Ui_Quest_Slot o = _slots[index];
                ObjectUtil.SetActive(o.gameObject, true);
                Save_Quest quest2 = QuestList[index];
                o.TitleText.text = quest2._name;
                o.ProgressText.text = quest2._desc;
                o.CheckText.text = BuildQuestText2(quest2);
                for (int j = 0; j < o.RewardObjects.Length; j++) {
                    GameObject go = o.RewardObjects[j];
                    if (j < quest2._reward.Count) {
                        ObjectUtil.SetActive(go, true);
                        string[] strs = UnityExtensions.Split2(quest2._reward[j], '\uFFD9');
                        slotNames[go] = strs[0];
                        if (!CardDraw.IsCard(strs[0])) {
                            Json_Item item = Cfg_Item.GetSharedInstance().GetItem(strs[0]);
                            // The count label uses the same rule: num above 1 shows the number,
                            // and anything else shows the fixed text.
                            int num = UnityExtensions.ReadOr<int>(strs, 0, 0);
                            UnityExtensions.FindRawImage(go, "<nameF>").texture = UnityExtensions.GetTexture(item._icon, "tn", true);
                            UnityExtensions.FindText(go, "").text = ((num > 1) ? num.ToString() : "SpriteCollection '");
                        } else {
                            var misc = CardDraw.GetCardInfo(strs[0]);
                            UnityExtensions.FindRawImage(go, "cmdFalse").texture = UnityExtensions.GetTexture(misc.Item1._icon, "0011", false);
                            UnityExtensions.FindText(go, "").text = "";
                        }
                        continue;
                    }
                    ObjectUtil.SetActive(go, false);
                }
                o.BoundData = quest2;
            }
        }

        /// <summary>
        /// Uses the same three-stage scheme as BuildCheckText, with its own separators and tables
        /// for the check fragment, suffix and prefix.
        /// </summary>
        private string BuildHintText(Save_Quest quest) {
            string text = UnityExtensions.FirstSegment(quest._check, '\uFFC3');
            string propertyValueFalse = "无法行动";
            switch (text) {
                case "tk2dUICamera - Physics2D raycast only works with orthographic cameras.":
                    propertyValueFalse = "ui_questHint_reach";
                    break;
                case "猎杀":
                    propertyValueFalse = "\n\n";
                    break;
                case "objs update : {0}":
                    propertyValueFalse = "main";
                    break;
                case "vipReach":
                    propertyValueFalse = "Horizontal";
                    break;
                case "606060":
                    propertyValueFalse = "";
                    break;
            }
            // Unmatched second tag segments give an empty suffix.
            string str = UnityExtensions.SecondSegment(quest._tag, '`');
            switch (str) {
                case "<size={0}><color=#{1}>{2}</color></size>":
                    str = UnityExtensions.LookupText("_gSkyFogSpd", Color.white, 0);
                    break;
                case "<color=#{0}>{1}</color>":
                    str = UnityExtensions.LookupText("tex/cards/", Color.yellow, 1);
                    break;
                case "!":
                    str = UnityExtensions.LookupText("", Color.red, 0);
                    break;
                case "chest2":
                    str = UnityExtensions.LookupText("{0}/Saves/{1}/{2}", Color.red, 0);
                    break;
                case "Glb":
                    str = UnityExtensions.LookupText(",", Color.red, 0);
                    break;
                default:
                    str = "";
                    break;
            }
            // The first tag segment picks the prefix, and the default branch covers every other
            // value.
            switch (UnityExtensions.FirstSegment(quest._tag, 'R')) {
                case "state B end":
                    return "[CFX_SpawnSystem.GetNextObject()] A new instance has been created for \"" + propertyValueFalse + "Effect" + str;
                case "":
                    return "drop_rare" + propertyValueFalse + "" + str;
                default:
                    return "can't cast {0} to {1}\n({2})" + propertyValueFalse + "Glb" + str;
            }
        }

        /// <summary>
        /// Does the same lookup and call as OnSlotEnter, so leaving a reward object also shows its
        /// description.
        /// </summary>
        public void OnSlotExit(GameObject target) {
            slotNames.TryGetValue(target, out string value);
            if (value != null) {
                CardDraw.ShowItemDescription(value);
            }
        }

        /// <summary>
        /// Clicking a reward object uses the same slotNames lookup; objects with no entry are
        /// ignored.
        /// </summary>
        public void OnSlotClick(GameObject target) {
            slotNames.TryGetValue(target, out string value);
            if (value != null) {
                CardDraw.ShowItemDescription(value);
            }
        }
    }
}
