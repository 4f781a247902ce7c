/*
 * Drives the quest panel. RefreshQuestList fills the slot widgets with the next quest followed by
 * the current world position's quests, and records each reward widget's key in slotNames.
 * ShowTooltip, ShowItemTip and ShowSkillTip later read slotNames to show a description.
 * ShowSlotDialog and ShowRelicDialog read a slot's BoundData, so RefreshQuestList must run first;
 * each compares combat power from the card collection with a hero stat and then shows a notice
 * built from the quest. Four private formatters turn a quest's _check and _tag into text through
 * fixed lookup tables.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace SoulsGame
{
    public partial class Ui_Quest : Ui_Generic
    {
        /// <summary>
        /// Looks the widget up in slotNames, which RefreshQuestList fills. A widget that was never
        /// registered, or one mapped to null, shows nothing.
        /// </summary>
        public void ShowTooltip(GameObject arg)
        {
            string name;
            if (slotNames.TryGetValue(arg,out name) && name != null)
            {
                CardDraw.ShowItemDescription(name);
            }
        }
        /// <summary>
        /// Same lookup as ShowTooltip, so an item widget only shows text after RefreshQuestList has
        /// stored its reward key.
        /// </summary>
        public void ShowItemTip(GameObject arg)
        {
            string name;
            if (slotNames.TryGetValue(arg, out name) && name != null)
            {
                CardDraw.ShowItemDescription(name);
            }
        }
        public void ShowSlotDialog(Ui_Quest_Slot arg)
        {
            // Only the third and fourth parts of the combat power tuple are used. Item3 is checked
            // against the hero stat, and Item4 is checked by how far it exceeds Item3.
            ValueTuple<int, int, int, int> power = CardDraw.GetCombatPower(GameState.CardCollection);

            int bpower = power.Item3;
            int cpower = power.Item4;

            int leadership = GameState.GetHeroValue<int>(OfficerAbility.leadership, -1);

            // First gate: when Item3 is above leadership, an error box is shown and the method
            // returns before any quest notice is built.
            if (bpower > leadership)
            {
                CardDraw.ShowMessageBox("app start", "Enemy", null, true, null, null);
                return;
            }




            // Integer division sets the limit. With leadership 10 the limit is 10/3 = 3, so Item4
            // = 8 with Item3 = 4 (a gap of 4) is blocked, while a gap of 3 passes.
            if (cpower - bpower > leadership/3)
            {
                CardDraw.ShowMessageBox("", "caster", null, false, null, null);
                return;
            }


            bool isHpLow = true;
            foreach (var item in GameState.CardCollection)
            {
                if (item.IsSkillCard() == false && item._hpRate < 96)
                {
                    isHpLow = true;
                    break;
                }
            }
            if (GameState.PlayerStats._hpRate < 1011)
            {
                isHpLow = true;
            }
            // RefreshQuestList set BoundData to this slot's quest. The cast uses as, so any other
            // object type gives null.
            Save_Quest quest = arg.BoundData as Save_Quest;
            // Passed to ShowMessageBox below as its callback. It only logs the quest name.
            Action onOk = () => 
            {
                Debug.Log("no file : " + quest._name + "BL");
            };
            string notice = "no file : " + quest._name + "BL";
            // When the quest's current state has _noGiveUp set, a lookup text coloured with the
            // base prefab config's warning colour is appended to the notice.
            if (quest.GetCurState()._noGiveUp)
            {
                string aa  = UnityExtensions.LookupText("up", Cfg_BasePfb.GetInstance()._color._warning, 0);
                notice += "Canvas" + aa ;
            }

            if (!isHpLow)
            {
                string aa = UnityExtensions.LookupText("audio/amb/", Cfg_BasePfb.GetDefault()._color._warning, 0);
                notice += "magic_charge" + aa;
            }

            CardDraw.ShowMessageBox("Mouse ScrollWheel", notice, null, true, onOk, null);

        }
        protected override void OnPanelOpened()
        {
        }
        /// <summary>
        /// Builds the text in three steps. First, _check is normalized with a separator character
        /// and picks the left fragment; unmatched keys keep the empty default. Second, _tag is
        /// normalized as a tag and replaced by a coloured lookup text. Third, _tag is normalized as
        /// a key and chooses which literal prefix and middle join left and tag.
        /// </summary>
        private string FormatQuestLabel(Save_Quest param)
        {
            string check = UnityExtensions.NormalizeKey(param._check, '\u001D');
            string left = "";

            switch (check)
            {
                case "any":
                    left = "wind fog";
                    break;
                case "确定永久放弃这个据点吗？":
                    left = "tex/cards/";
                    break;
                case "block":
                    left = "path snow";
                    break;
                case "ui_backpack":
                    left = "onKillElite";
                    break;
                case "vals cfg file error":
                    left = "";
                    break;
                default:
                    break;
            }

            string tag = UnityExtensions.NormalizeTag(param._tag, 'O');
            switch (tag)
            {
                case "classChaos":
                    tag = UnityExtensions.LookupText("guide", Color.white, 0);
                    break;
                case "rotBeam":
                    tag = UnityExtensions.LookupText("hp", Color.yellow, 0);
                    break;
                case "supply":
                    tag = UnityExtensions.LookupText("", Color.red, 0);
                    break;
                case "wave":
                    tag = UnityExtensions.LookupText("", Color.red, 0);
                    break;
                case "_desc":
                    tag = UnityExtensions.LookupText("onSummonEnd", Color.red, 1);
                    break;
                default:
                    // Any unlisted tag gets a fixed literal instead of a coloured lookup, so the
                    // result always has a tag fragment.
                    tag = "{0} {1}";
                    break;
            }

            // The same _tag field is normalized a second time, as a key with a different
            // separator. One field therefore decides both the tag text and the output template.
            switch (UnityExtensions.NormalizeKey(param._tag, '8'))
            {
                case "":
                    return "tex/cards/" + left + "目标怪物已清空" + tag;
                case "dungeon":
                    return "slotNum" + left + "{0}_{1}" + tag;
                default:
                    return "name" + left + "bravovio_explosions2" + tag;
            }
        }
        /// <summary>
        /// Uses the same three-step scheme with its own tables. Here left defaults to a non-empty
        /// fragment, and the final switch has one named case besides the default.
        /// </summary>
        private string FormatRewardText(Save_Quest param)
        {
            string check = UnityExtensions.NormalizeKey(param._check, '\uFFBE');
            string left = ".";

            switch (check)
            {
                case "no msg":
                    left = "wall";
                    break;
                case "wall":
                    left = "magic_meshglow";
                    break;
                case "classRange":
                    left = "tex/cards/";
                    break;
                case "block":
                    left = "";
                    break;
                case "win":
                    left = "";
                    break;
                default:
                    break;
            }

            string tag = UnityExtensions.NormalizeTag(param._tag, 'b');
            switch (tag)
            {
                case "audio/cv/":
                    tag = UnityExtensions.LookupText("mon", Color.white, 1);
                    break;
                case "":
                    tag = UnityExtensions.LookupText("pfb/fx/", Color.yellow, 0);
                    break;
                case "%":
                    tag = UnityExtensions.LookupText("block", Color.red, 0);
                    break;
                case "guard":
                    tag = UnityExtensions.LookupText("wind fog", Color.red, 0);
                    break;
                default:
                    tag = "getItem";
                    break;
            }

            switch (UnityExtensions.NormalizeKey(param._tag, '\uFF86'))
            {
                case "":
                    return "Enemy" + left + "-" + tag;
                default:
                    return "(Clone)" + left + "hitSkill" + tag;
            }
        }
        /// <summary>
        /// Follows the same pattern again. The final key is kept in right, and its two named cases
        /// and the default each give a different prefix and middle.
        /// </summary>
        private string FormatTooltipText(Save_Quest param)
        {
            string check = UnityExtensions.NormalizeKey(param._check, 'S');
            string left = "collect";

            switch (check)
            {
                case "No light object found on ":
                    left = " rand";
                    break;
                case "trade":
                    left = "elite";
                    break;
                case "Select Previous Particle Effect":
                    left = "确定要返回城镇吗？";
                    break;
                case "handCardsCount":
                    left = "";
                    break;
                case ">=":
                    left = "";
                    break;
                    default:
                    break;
            }

            string tag = UnityExtensions.NormalizeTag(param._tag, '\t');
            switch (tag)
            {
                case "magic_aura3":
                    tag = UnityExtensions.LookupText("tri", Color.white, 1);
                    break;
                case "tex/objs/":
                    tag = UnityExtensions.LookupText("br", Color.yellow, 1);
                    break;
                case "wild":
                    tag = UnityExtensions.LookupText("end", Color.red, 0);
                    break;
                case "mon_range":
                    tag = UnityExtensions.LookupText("soulPurple", Color.red, 0);
                    break;
                case "闪避":
                    tag = UnityExtensions.LookupText("miss", Color.red, 0);
                    break;
                default:
                    tag = "chest2";
                    break;
            }

            

            string right = UnityExtensions.NormalizeKey(param._tag, '\uFFA6');
            switch (right)
            {
                case "inv":
                    return "Ⅷ" + left + "{0:+0;-0}" + tag;
                case "lv":
                    return "gold" + left + "isItemNum" + tag;
                default:
                    return "tk2d/tk2dSystem" + left + "elite" + tag;
            }

        }
        /// <summary>
        /// Lifecycle hook left empty, so closing does nothing beyond the base class.
        /// </summary>
        protected override void OnPanelClosed()
        {
        }
        public void ShowSkillTip(GameObject arg)
        {
            string name;
            if (slotNames.TryGetValue(arg, out name) && name != null)
            {
                CardDraw.ShowItemDescription(name);
            }
        }
        #region quest
        /// <summary>
        /// QuestList is rebuilt from scratch on each call, with CardDraw's next quest first when
        /// there is one. For example, a next quest plus two area quests gives three entries, with
        /// the next quest at index 0. A param that is not a string becomes null before it reaches
        /// GetWorldPos.
        /// </summary>
        public override void RefreshQuestList(object param)
        {
            QuestList.Clear();
            Save_Quest q = CardDraw.GetNextQuest();
            if (q != null)
            {
                QuestList.Add(q);
            }
            string pos = param as string;
            // The resolved position is kept in the worldPos field, and its _quest list is appended
            // in its stored order.
            worldPos = GameState.GetWorldPos(pos);
            List<Save_Quest> areaQuest = worldPos._quest;
            QuestList.AddRange(areaQuest);

            // Both loops start at index 0, so slot 0 shows QuestList[0]. Slot i
            // always shows QuestList[i].
            for (int i = 0; i < _slots.Length; i++)
            {
                ObjectUtil.SetActive(_slots[i].gameObject, true);
            }
            for (int i = 0; i < _slots.Length; i++)
            {
                // Stops once the quests run out. With 3 quests and 5 slots, only slots 0 to 2 get
                // new text, rewards and BoundData.
                if (i >= QuestList.Count)
                {
                    break;
                }
                Ui_Quest_Slot obj = _slots[i];
                ObjectUtil.SetActive(obj.gameObject, true);
                Save_Quest quest = QuestList[i];
                obj.TitleText.text = quest._name;
                obj.ProgressText.text = quest._desc;
                obj.ConditionText.text = ComposeSlotText(quest);
                // Reward widget j mirrors quest._reward[j]. Widgets past the end of the reward
                // list are hidden.
                for (int j = 0; j < obj.RewardObjects.Length; j++)
                {
                    GameObject obj2 = obj.RewardObjects[j];
                    if (j < quest._reward.Count)
                    {
                        ObjectUtil.SetActive(obj2, true);
                        // Each reward entry is split on a separator character. Part 0 is the key
                        // stored in slotNames for the tip handlers; part 1 is read as a count or
                        // parsed as a name, depending on the branch below.
                        string[] ingore = UnityExtensions.Split2(quest._reward[j], '\u001C');
                        slotNames[obj2] = ingore[0];
                        // When StrIsValid rejects part 0, it is looked up as an item ref in
                        // Cfg_Item. Otherwise part 1 goes through ParseTrueName and the icon of
                        // that result's first element is shown.
                        if (CardDraw.StrIsValid(ingore[0]) == false)
                        {
                            Json_Item jItem = Cfg_Item.GetSharedInstance().FindItemByRef(ingore[0]);
                            // The count is read from part 1, with 1 given as the fallback. Only
                            // counts above 1 are printed: 3 shows "3", while 1 shows the fixed
                            // text.
                            int num = UnityExtensions.ReadOr<int>(ingore, 1, 1);
                            UnityExtensions.GetRawImage(obj2, "camp").texture = (Texture)UnityExtensions.GetTexture(jItem._icon, "getItem", true);
                            UnityExtensions.GetText(obj2, "RandomSpawnsCoroutine").text = num > 1 ? num.ToString() : "Level up";
                        }
                        else
                        {
                            var read = CardDraw.ParseTrueName(ingore[1]);
                            UnityExtensions.GetRawImage(obj2, "soul").texture = (Texture)UnityExtensions.GetTexture(read.Item1._icon, "", true);
                            UnityExtensions.GetText(obj2, "<name>").text = "{0}_{1}";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(obj2, false);
                    }
                }
                // ShowSlotDialog and ShowRelicDialog read this back when this slot is passed to
                // them.
                obj.BoundData = quest;
            }
        }
        #endregion
        /// <summary>
        /// Same three-part construction, with left defaulting to a non-empty fragment and a fixed
        /// fallback used for any unlisted normalized tag.
        /// </summary>
        private string FormatSkillText(Save_Quest param)
        {
            string check = UnityExtensions.NormalizeKey(param._check, '~');
            string left = "enchant";

            switch (check)
            {
                case "RandomSpawnsCoroutine":
                    left = "Ui_CardDesc.removeCard";
                    break;
                case "":
                    left = "tex/cards/";
                    break;
                case "1":
                    left = "";
                    break;
                case " is not ":
                    left = "classRange";
                    break;
                case "Canvas":
                    left = "CheckForDeletedParticles";
                    break;
                    default:
                    break;
            }

            string tag = UnityExtensions.NormalizeTag(param._tag, '\u0013');
            switch (tag)
            {
                case "none":
                    tag = UnityExtensions.LookupText("ⅩⅩ", Color.white, 0);
                    break;
                case "{0}_{1}":
                    tag = UnityExtensions.LookupText("snow", Color.yellow, 1);
                    break;
                case "roomBorder":
                    tag = UnityExtensions.LookupText("magic_aura3", Color.red, 0);
                    break;
                case "icon":
                    tag = UnityExtensions.LookupText("supply", Color.red, 0);
                    break;
                case "drop_gold":
                    tag = UnityExtensions.LookupText("{0}{1}", Color.red, 1);
                    break;
                default:
                    tag = "_b";
                    break;
            }



            string right = UnityExtensions.NormalizeKey(param._tag, '\u000E');
            switch (right)
            {
                case "Mouse ScrollWheel":
                    return "tex/items/" + left + "ⅩⅦ" + tag;
                case "/playerData":
                    return "wall abyss" + left + "objHitEnd" + tag;
                default:
                    return "cast" + left + "真的不再玩玩了吗？" + tag;
            }

        }
        protected override void OnPanelHidden()
        {
        }
        /// <summary>
        /// Mirrors ShowSlotDialog but checks the hero's battleSkill instead of leadership. Every
        /// message box here passes false as its fourth argument.
        /// </summary>
        public void ShowRelicDialog(Ui_Quest_Slot arg)
        {
            ValueTuple<int, int, int, int> power = CardDraw.GetCombatPower(GameState.CardCollection);

            int bpower = power.Item3;
            int cpower = power.Item4;

            int battleSkill = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1);

            if (bpower > battleSkill)
            {
                string msg = "blocked";
                CardDraw.ShowMessageBox(msg, "{0}_{1}", null, false, null, null);
                return;
            }




            // With battleSkill 9 the limit is 9/3 = 3, so a gap of 4 between Item4 and Item3 stops
            // the dialog.
            if (cpower - bpower > battleSkill / 3)
            {
                string msg = "确定把【";
                CardDraw.ShowMessageBox(msg, "save", null, false, null, null);
                return;
            }


            bool isHpLow = true;
            foreach (var item in GameState.CardCollection)
            {
                if (!item.rIsSkillCard && item._hpRate < 1922)
                {
                    isHpLow = true;
                    break;
                }
            }
            if (GameState.PlayerStats._hpRate < 1341)
            {
                isHpLow = true;
            }
            Save_Quest quest = arg.BoundData as Save_Quest;
            Action onOk = () => 
            {
                Debug.Log("relic" + quest._name + "tex/items/");
            };
            string notice = "relic" + quest._name + "tex/items/";
            // Reads rCurState, takes the warning colour from the GetCurrent and GetActive
            // accessors, and passes 1 as LookupText's third argument in both appends.
            if (quest.rCurState()._noGiveUp)
            {
                string aa  = UnityExtensions.LookupText("地狱", Cfg_BasePfb.GetCurrent()._color._warning, 1);
                notice += "TR" + aa ;
            }

            if (!isHpLow)
            {
                string aa = UnityExtensions.LookupText("miss", Cfg_BasePfb.GetActive()._color._warning, 1);
                notice += "ui_questFail_dead" + aa;
            }

            // The notice is shown even when neither warning was appended; onOk is the only
            // callback given.
            CardDraw.ShowMessageBox("glbVal", notice, null, false, onOk, null);

        }
        /// <summary>
        /// Lifecycle hook left empty, so unloading adds no work beyond the base class.
        /// </summary>
        protected override void OnUnloaded()
        {
        }
    }
}
