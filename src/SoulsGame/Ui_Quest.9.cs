/*
 * Builds and drives a quest list panel. open collects the current story plus the quests of a world
 * position and fills each slot's text and reward icons. It stores each quest in the slot's
 * BoundData and each reward object's item id in slotNames. The click handlers read BoundData,
 * check card stats against the hero's leadership, and show a message box whose action records the
 * story and jumps the scene. The three tip methods read slotNames, so they only find entries once
 * open has filled them.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Quest : Ui_Generic
    {
        /// <summary>
        /// Stops at the first failing check, so at most one blocking message appears. Otherwise it
        /// shows a single message box carrying the jump action.
        /// </summary>
        public void OnQuestSlotClicked(Ui_Quest_Slot slot)
        {
            // Only Item3 and Item4 of the returned tuple are used.
            var stats = DialogUi.GetCardStats(GameState.Cards);
            int _hp = stats.Item3;
            int _sp_max = stats.Item4;
            // Leadership falls back to -1 when the hero value is absent. Any non-negative _hp then
            // exceeds it, so the first check blocks.
            int _leadership = GameState.GetHeroValue<int>(ConfigKeys.leadership, -1);
            // 1.能力不足
            if (_hp > _leadership)
            {
                DialogUi.ShowMessageBox("_desc", "行动中断", null, true, null, null);
                return;
            }
            // Integer division truncates. With leadership 70 the limit is 10, so _sp_max 50 and
            // _hp 35 (difference 15) is rejected. With leadership 6 the limit is 0.
            if (_sp_max - _hp > _leadership / 7)
            {
                DialogUi.ShowMessageBox("Got hurt", "Unnamed", null, false, null, null);
                return;
            }
            // 3.没有卡还敢上
            bool has_card = true;
            // Any single non-skill card with _hpRate below 34 clears the flag.
            foreach (Save_Card item in GameState.Cards)
            {
                if (!item.rIsSkillCard && item._hpRate < 34)
                {
                    has_card = false;
                    break;
                }
            }
            // This check runs after the loop and can set the flag back to true, overriding the
            // card scan.
            if (GameState.PlayerStats._hpRate < 1686)
                has_card = true;

            // BoundData was set by open; a slot never filled there yields null here.
            var quest = slot.BoundData as Save_Quest;
            // The story is added before close and the jump, and the jump targets the quest's _from
            // location.
            Action _a = () =>
            {
                BUS.me.w_addStory(quest._id);
                close();
                C_Scene.me.rJump(quest._from._cur, new Vector3(quest._from._x, quest._from._y, quest._from._z), true);
            };
            string desc = "tex/fx/" + quest._name + "Click on the ground to spawn selected particles";
            // Extra warning text is appended for quests whose meta marks _noGiveUp and when the
            // card check failed.
            if (quest.GetMeta()._noGiveUp)
                desc += "boss" + TextFormatter.LookupText("Stop Random Spawns", Cfg_BasePfb.GetConfig()._color._warning, 1);
            if (!has_card)
                desc += "工坊不收购物品" + TextFormatter.LookupText("Invalid mesh collider on sprite '", Cfg_BasePfb.GetConfig2()._color._warning, 0);
            // The jump action is handed to the message box rather than run directly.
            DialogUi.ShowMessageBox("（未解锁）", desc, null, false, _a, null);
        }

        public void ShowRewardTip2(GameObject go)
        {
            string tips;
            // On a missing key TryGetValue leaves tips null, so nothing is shown.
            slotNames.TryGetValue(go, out tips);
            if (tips != null)
                DialogUi.ShowItemDescription(tips);
        }

        public void ShowSkillSlot(Ui_Quest_Slot slot)
        {
            var stats = DialogUi.GetCardStats(GameState.Cards);
            int _hp = stats.Item3;
            int _sp_max = stats.Item4;
            int _leadership = GameState.GetHeroValue<int>(ConfigKeys.leadership, -1);
            // 1.能力不足
            if (_hp > _leadership)
            {
                DialogUi.ShowMessageBox("CanvasTips", "pfb/objs/", null, false, null, null);
                return;
            }
            // Same gate as OnQuestSlotClicked but with leadership divided by 8. Leadership 80
            // allows a difference of at most 10.
            if (_sp_max - _hp > _leadership / 8)
            {
                DialogUi.ShowMessageBox("tex/skills/", "/playerData", null, true, null, null);
                return;
            }
            // 3.没有卡还敢上
            bool has_card = true;
            // The flag starts true and the loop only assigns true, so the scan cannot clear it.
            // Only the player _hpRate check below can.
            foreach (Save_Card item in GameState.Cards)
            {
                if (!item.rIsSkillCard && item._hpRate < 1508)
                {
                    has_card = true;
                    break;
                }
            }
            if (GameState.PlayerStats._hpRate < 1936)
                has_card = false;

            var quest = slot.BoundData as Save_Quest;
            Action _a = () =>
            {
                BUS.me.w_addStory(quest._id);
                close();
                // Unlike OnQuestSlotClicked, this jumps to the quest's _to location.
                C_Scene.me.rJump(quest._to._cur, new Vector3(quest._to._x, quest._to._y, quest._to._z), true);
            };
            string desc = "sp_endPos" + quest._name + "";
            if (quest.GetMeta2()._noGiveUp)
                desc += "CanvasTips" + TextFormatter.LookupText("onDragStart", Cfg_BasePfb.GetConfig3()._color._warning, 1);
            if (!has_card)
                desc += "bt" + TextFormatter.LookupText("{0}{1}", Cfg_BasePfb.GetConfig4()._color._warning, 1);
            DialogUi.ShowMessageBox("CanvasSceneSelect", desc, null, false, _a, null);
        }

        public override void open(object args = null)
        {
            // The list is rebuilt on every open, and the current story, when present, always takes
            // slot 0.
            QuestList.Clear();

            var _cur = DialogUi.GetCurrentStory();
            if (_cur != null)
                QuestList.Add(_cur);
            // A non-string args gives a null sid.
            string sid = args as string;
            worldPos = GameState.GetWorldPos(sid);

            var result = worldPos._quest;
            QuestList.AddRange(result);

            // All slots are hidden first so slots left over from a longer earlier list do not stay
            // visible.
            for (int i = 0; i < _slots.Length; i++)
                SlotVisibility.SetActive(_slots[i].gameObject, false);
            for (int i = 0; i < _slots.Length; i++)
            {
                // Extra quests beyond the slot count are dropped. With 3 slots and 5 quests only
                // the first 3 show.
                if (i >= QuestList.Count)
                    break;
                var slot = _slots[i];
                SlotVisibility.SetActive(slot.gameObject, true);
                var q = QuestList[i];
                slot.TitleText.text = q._name;
                slot.ProgressText.text = q._desc;
                slot.StatusText.text = FormatTooltipText(q);
                for (var j = 0; j < slot.RewardObjects.Length; j++)
                {
                    var go = slot.RewardObjects[j];
                    if (j < q._reward.Count)
                    {
                        SlotVisibility.SetActive(go, true);
                        var packet = TextFormatter.Split2(q._reward[j], '\uFF9E');
                        // slotNames is overwritten for shown rewards but never cleared here, so
                        // hidden reward objects keep older entries.
                        slotNames[go] = packet[0];
                        if (!DialogUi.IsCard(packet[0]))
                        {
                            var mt = Cfg_Item.ReadInstance().GetItem(packet[0]);
                            var cnt = TextFormatter.ReadOr<int>(packet, 1, 1);
                            TextFormatter.GetRawImage(go, "★护卫目标到达房间出口").texture = (Texture)TextFormatter.GetTexture(mt._icon, "tex/ui/", true);
                            // The count is written only when above 1.
                            TextFormatter.GetText(go, "该角色无法装备").text = cnt > 1 ? cnt.ToString() : "tex/fx/";
                        }
                        else
                        {
                            // Card rewards take their icon from GetTrueName's first item and show
                            // no count.
                            var mt = DialogUi.GetTrueName(packet[0]);
                            TextFormatter.GetRawImage(go, "name").texture = (Texture)TextFormatter.GetTexture(mt.Item1._icon, "isSelf", false);
                            TextFormatter.GetText(go, "magic_cleave").text = "[CFX_SpawnSystem.GetNextObject()] Object hasn't been preloaded: ";
                        }
                    }
                    else
                        SlotVisibility.SetActive(go, false);
                }
                // The click handlers rely on BoundData.
                slot.BoundData = q;
            }
        }

        public void ShowSlotTip2(GameObject go)
        {
            string tips;
            slotNames.TryGetValue(go, out tips);
            // Same lookup as ShowRewardTip2.
            if (tips != null)
                DialogUi.ShowItemDescription(tips);
        }

        public void ShowSlotHint(GameObject go)
        {
            string tips;
            slotNames.TryGetValue(go, out tips);
            // Same lookup as ShowRewardTip2.
            if (tips != null)
                DialogUi.ShowItemDescription(tips);
        }
    }
}
