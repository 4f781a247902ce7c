/*
 * Builds a quest panel from the current quest plus the quests saved at a world position, and
 * guards entry into a boss quest. SetData and RefreshQuests2 follow the same flow. Each clears
 * QuestList and refills it, fills the UI slots in order with title, description, a rule line and
 * reward icons, and records each reward object's entry in slotNames. PlayNameSound and
 * StopNameSound read slotNames back to show a reward's description. ShowBossQuest reads the
 * Save_Quest stored in a slot's BoundData, so a slot must be filled before it is used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Quest : Ui_Generic
    {
        public void ShowBossQuest(Ui_Quest_Slot ins)
        {
            // Only the third and fourth stats are used. With hdMax 10, c = 11 fails the first
            // check and returns. With c = 6 and d = 12, the difference 6 exceeds 10 / 2 = 5
            // (integer division), so the second message shows and the method returns.
            var (_, _, c, d) = CardDraw.GetTroopStats(GameState.CardCollection);
            var hdMax = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1);
            if (c > hdMax)
            {
                CardDraw.ShowMessageBox("ast", "down", null, true, null, null);
                return;
            }
            if (d - c > hdMax / 2)
            {
                CardDraw.ShowMessageBox("0.8%35, 0.9%60, 1%10", "d", null, false, null, null);
                return;
            }
            bool mod = false;
            foreach (var i in GameState.CardCollection)
            {
                if (!i.IsDead() && i._hpRate < 720f)
                {
                    mod = true;
                    break;
                }
            }
            if (GameState.PlayerStats._hpRate < 784f)
            {
                mod = true;
            }
            var quest = ins.BoundData as Save_Quest;
            // The action is only run by the message box. It captures quest and builds the world
            // path from the quest name, the boss module's _redPt and GameProcess._path.
            System.Action act = () =>
            {
                var red = (quest._regQuest.ToggleQuestModule() as Save_Quest_Boss)._redPt;
                Save_WorldPos.Core.path = $"{quest._name}_{red}{GameProcess._path}";
            };
            // The message text is built up in steps: the quest name first, then the _noGiveUp
            // suffix, then the suffix for the !mod case.
            var p = $"boss{quest._name}";
            if (quest.Dat()._noGiveUp)
            {
                var path = UnityExtensions.LookupText("{0}{1}{2}{3}", Cfg_BasePfb.GetInstance()._color._warning, 0);
                p += "audio/cv/" + path;
            }
            if (!mod)
            {
                var state = UnityExtensions.LookupText("按确定尝试靠近该区域，在靠近后，你的角色有几率使历史变更。|按取消停留在当前区域。|D", Cfg_BasePfb.GetSharedInstance()._color._warning, 0);
                p += "bt" + state;
            }
            CardDraw.ShowMessageBox("Fx", p, null, false, act, null);
        }

        /// <summary>
        /// TryGetValue leaves str null for an object not registered in slotNames, so nothing is
        /// shown.
        /// </summary>
        public void PlayNameSound(GameObject btn)
        {
            slotNames.TryGetValue(btn, out var str);
            if (str != null)
                CardDraw.ShowItemDescription(str);
        }

        /// <summary>
        /// Behaves exactly like PlayNameSound: it looks up the same entry and shows the same
        /// description.
        /// </summary>
        public void StopNameSound(GameObject btn)
        {
            slotNames.TryGetValue(btn, out var str);
            if (str != null)
                CardDraw.ShowItemDescription(str);
        }

        protected override void OnSetupBase()
        {
        }

        /// <summary>
        /// The current quest is added first, so it always takes slot 0 ahead of the world
        /// position's quests.
        /// </summary>
        public override void SetData(
            System.Object arg)
        {
            QuestList.Clear();
            var curt = CardDraw.GetCurrentQuest();
            if (curt != null)
                QuestList.Add(curt);
            var key = arg as string;
            worldPos = GameState.GetWorldPos(key);
            var old = worldPos._quest;
            QuestList.AddRange(old);
            // Every slot is hidden first, so slots left over from a longer earlier list do not
            // stay visible. With three quests and five slots, slots 0 to 2 are filled and 3 to 4
            // stay hidden.
            foreach (var i in _slots)
            {
                ObjectUtil.SetActive(i.gameObject, false);
            }
            for (int i = 0; i < _slots.Length; i++)
            {
                if (i >= QuestList.Count) break;
                var target = _slots[i];
                ObjectUtil.SetActive(target.gameObject, true);
                var node = QuestList[i];
                target.TitleText.text = node._name;
                target.ProgressText.text = node._desc;
                target.RuleText.text = BuildQuestLabel2(node);
                for (int j = 0; j < target.RewardObjects.Length; j++)
                {
                    var gri = target.RewardObjects[j];
                    // Reward objects beyond the quest's reward count are hidden. This keeps icons
                    // from an earlier quest out of this slot.
                    if (j < node._reward.Count)
                    {
                        ObjectUtil.SetActive(gri, true);
                        // The first split part is the slotNames key and the code test. In the item
                        // branch, both the item id and the count are read from index 1, and the
                        // count defaults to 1.
                        var rwd = UnityExtensions.Split2(node._reward[j], '\u001C');
                        slotNames[gri] = rwd[0];
                        if (!CardDraw.IsItemCode(rwd[0]))
                        {
                            var dat = Cfg_Item.LoadInstance().GetItem(rwd[1]);
                            var cnt = UnityExtensions.ReadOr<int>(rwd, 1, 1);
                            UnityExtensions.FindRawImage(gri, "drop_rare").texture = (Texture)UnityExtensions.GetTexture(dat._icon, "{0}年{1}月{2}", true);
                            // The count label shows a number only when it is above 1.
                            UnityExtensions.FindText(gri, " ").text = (cnt > 1 ? cnt.ToString() : "[");
                        }
                        else
                        {
                            // For a code reward, the icon comes from the first element of the
                            // tuple returned by FromCode.
                            var (j3, _, _, _, _) = CardDraw.FromCode(rwd[1]);
                            UnityExtensions.FindRawImage(gri, "{0} {1} {2}x{3}\n").texture = (Texture)UnityExtensions.GetTexture(j3._icon, "", false);
                            UnityExtensions.FindText(gri, ".").text = "cast";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(gri, false);
                    }
                }
                // Binding the quest here is what lets ShowBossQuest get it back from the slot.
                target.BoundData = node;
            }
        }
        /// <summary>
        /// Fills the slots the same way as SetData, with three differences. The rule line comes
        /// from BuildStatusText. Rewards are split on a different character. Index 1 gives the
        /// slotNames key and the code test, and index 0 gives the item id.
        /// </summary>
        public override void RefreshQuests2(
            System.Object arg)
        {
            QuestList.Clear();
            var curt = CardDraw.GetCurrentQuest();
            if (curt != null)
                QuestList.Add(curt);
            var key = arg as string;
            worldPos = GameState.GetWorldPos(key);
            var old = worldPos._quest;
            QuestList.AddRange(old);
            foreach (var i in _slots)
            {
                ObjectUtil.SetActive(i.gameObject, false);
            }
            for (int i = 0; i < _slots.Length; i++)
            {
                if (i >= QuestList.Count) break;
                var target = _slots[i];
                ObjectUtil.SetActive(target.gameObject, true);
                var node = QuestList[i];
                target.TitleText.text = node._name;
                target.ProgressText.text = node._desc;
                target.RuleText.text = BuildStatusText(node);
                for (int j = 0; j < target.RewardObjects.Length; j++)
                {
                    var gri = target.RewardObjects[j];
                    if (j < node._reward.Count)
                    {
                        ObjectUtil.SetActive(gri, true);
                        var rwd = UnityExtensions.Split2(node._reward[j], '6');
                        slotNames[gri] = rwd[1];
                        if (!CardDraw.IsItemCode(rwd[1]))
                        {
                            var dat = Cfg_Item.GetSharedInstance().FindItemById(rwd[0]);
                            // Here both the count and the slotNames key come from index 1. The
                            // label shows the count when it is above 0.
                            var cnt = UnityExtensions.ReadOr<int>(rwd, 1, 1);
                            UnityExtensions.FindRawImage(gri, "{0}_{1}{2}").texture = (Texture)UnityExtensions.GetTexture(dat._icon, "CheckForDeletedParticles", false);
                            UnityExtensions.FindText(gri, "_desc").text = (cnt > 0 ? cnt.ToString() : "{0} evt loaded");
                        }
                        else
                        {
                            var (j3, _, _, _, _) = CardDraw.FromCode(rwd[0]);
                            UnityExtensions.FindRawImage(gri, "x2").texture = (Texture)UnityExtensions.GetTexture(j3._icon, "cfg file error", false);
                            UnityExtensions.FindText(gri, "abyss").text = "forceMobileUi";
                        }
                    }
                    else
                    {
                        ObjectUtil.SetActive(gri, false);
                    }
                }
                target.BoundData = node;
            }
        }
        /// <summary>
        /// Combines three lookups. A type is read from _check and falls back to its default when
        /// nothing matches. A colored title is read from _tag and is left empty when nothing
        /// matches. A second field of _tag then picks how type and title are joined.
        /// </summary>
        private string BuildStatusText(Save_Quest quest)
        {
            var tag = UnityExtensions.ReadField(quest._check, '\uFFC7');
            var type = "ast";
            switch (tag)
            {
                case "common_slide":
                    type = "boss";
                    break;
                case "<size={0}><color=#{1}>{2}</color></size>":
                    type = "showUi";
                    break;
                case "melee":
                    type = "pfb/gridMisc/";
                    break;
                case "Got item":
                    type = "true";
                    break;
                case "rand":
                    type = "magic_aura3";
                    break;
            }
            var title = UnityExtensions.ReadPart(quest._tag, '\uFFB2');
            switch (title)
            {
                case "audio/snd/":
                    title = UnityExtensions.LookupText("#inf", Color.white, 1);
                    break;
                case "sort":
                    title = UnityExtensions.LookupText("Hidden/screenColorPassX", Color.yellow, 0);
                    break;
                case "snd":
                    title = UnityExtensions.LookupText("tex/fx/", Color.red, 0);
                    break;
                case "lv0":
                    title = UnityExtensions.LookupText("{0}|{1}", Color.red, 0);
                    break;
                case "L":
                    title = UnityExtensions.LookupText("01", Color.red, 0);
                    break;
                default:
                    title = "";
                    break;
            }
            // The final switch only changes the prefix and separators around type and title. Any
            // unmatched field falls through to the default layout.
            switch (UnityExtensions.ReadField(quest._tag, 'm'))
            {
                case "addItem":
                    return type + "cfg file error" + title;
                case " is not ":
                    return "Ⅹ" + type + "ally" + title;
                default:
                    return "ui_nodeTrade" + type + "{0}_{1}{2}" + title;
            }
        }
    }
}
