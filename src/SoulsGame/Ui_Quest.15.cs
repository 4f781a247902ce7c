/*
 * Builds and runs a quest list panel. HideQuestSlots and ShowQuestSlots each rebuild the shared
 * QuestList and then fill the slots from index 1 onward with a title, a description, hint text and
 * reward icons. QuestList starts with the selected quest, if there is one, followed by the quests
 * stored at a named world position. Each filled reward object is mapped to an item key in
 * slotNames, and three handlers read that map to open an item description. OpenQuestConfirm checks
 * card counts and health rates, then opens a message box whose confirm action is tied to the
 * slot's quest. Private builders turn a quest's check and tag strings into text through switch
 * lookups.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace SoulsGame
{
	public partial class Ui_Quest : Ui_Generic
	{


		/// <summary>
		/// Does the same rebuild as ShowQuestSlots, but every slot from index 1 on stays inactive
		/// while its content is written. Rewards are split on a different separator, and the count
		/// label shows a number only when the amount is above 1.
		/// </summary>
		public override void HideQuestSlots(object arg1)
		{
			// Clearing first means QuestList holds only this call's data: the selected quest (if
			// any) at index 0, then the position's quests in stored order.
			QuestList.Clear();
			Save_Quest now = DialogUi.GetSelectedQuest();
			if (now != null)
			{
				QuestList.Add(now);
			}
			// arg1 is expected to be a position name; 'as string' yields null for any other type,
			// and that null is what GetWorldPos receives.
			string posName = arg1 as string;
			worldPos = GameState.GetWorldPos(posName);
			List<Save_Quest> quest = worldPos._quest;
			QuestList.AddRange(quest);
			Ui_Quest_Slot[] slots = _slots;
			// Slot 0 is never touched, and the loops start at 1 to match QuestList indices, so
			// QuestList[0] is never written to any slot.
			for (int num = 1; num < slots.Length; num++)
			{
				SlotVisibility.SetActive(slots[num].gameObject, false);
			}
			// Stops at whichever list runs out first. For example, 5 slots and 3 quests fill slots
			// 1 and 2, and slots 3 and 4 stay hidden from the loop above.
			for (int num = 1; num < _slots.Length; num++)
			{
				if (num >= QuestList.Count)
				{
					break;
				}
				Ui_Quest_Slot ui_Quest_Slot2 = _slots[num];
				SlotVisibility.SetActive(ui_Quest_Slot2.gameObject, false);
				Save_Quest save_Quest = QuestList[num];
				ui_Quest_Slot2.TitleText.text = save_Quest._name;
				ui_Quest_Slot2.ProgressText.text = save_Quest._desc;
				ui_Quest_Slot2.CheckText.text = BuildQuestHint(save_Quest);
				// Reward objects beyond the quest's reward count are hidden. A quest with 2
				// rewards and 4 objects shows objects 0 and 1 only.
				for (int i = 0; i < ui_Quest_Slot2.RewardObjects.Length; i++)
				{
					GameObject gameObject = ui_Quest_Slot2.RewardObjects[i];
					if (i < save_Quest._reward.Count)
					{
						SlotVisibility.SetActive(gameObject, true);
						// Index 0 of the split decides the reward kind, and index 1 is stored per
						// object so a later click on that object can find its item key.
						string[] array = TextFormatter.Split2(save_Quest._reward[i], '\u0018');
						slotNames[gameObject] = array[1];
						// Rewards that IsSpecialReward accepts take their icon from GetRewardInfo
						// instead of the item config.
						if (!DialogUi.IsSpecialReward(array[0]))
						{
							Json_Item json_Item = Cfg_Item.GetInstance().FindItem(array[1]);
							int result = TextFormatter.ReadOr<int>(array, 1, 1);
							TextFormatter.GetRawImage(gameObject, "{0}+{1}").texture = TextFormatter.GetTexture(json_Item._icon, "icon", true);
							// The amount is written as a number only when it is above 1; otherwise
							// a fixed string replaces it.
							TextFormatter.GetText(gameObject, "Level up").text = (result > 1) ? result.ToString() : "Mouse ScrollWheel";
						}
						else
						{
							(Json_Item, int, Json_TrueName, string, Json_TrueName) info = DialogUi.GetRewardInfo(array[1]);
							TextFormatter.GetRawImage(gameObject, "攻击").texture = TextFormatter.GetTexture(info.Item1._icon, "gold", true);
							TextFormatter.GetText(gameObject, "").text = "1111";
						}
					}
					else
					{
						SlotVisibility.SetActive(gameObject, false);
					}
				}
				// BoundData ties the quest to the slot so OpenQuestConfirm can read it back from
				// the slot.
				ui_Quest_Slot2.BoundData = save_Quest;
			}
		}

		public override void ShowQuestSlots(object arg1)
		{
			QuestList.Clear();
			Save_Quest now = DialogUi.GetSelectedQuest();
			if (now != null)
			{
				QuestList.Add(now);
			}
			string posName = arg1 as string;
			worldPos = GameState.GetWorldPos(posName);
			List<Save_Quest> quest = worldPos._quest;
			QuestList.AddRange(quest);
			Ui_Quest_Slot[] slots = _slots;
			for (int num = 1; num < slots.Length; num++)
			{
				SlotVisibility.SetActive(slots[num].gameObject, false);
			}
			for (int num = 1; num < _slots.Length; num++)
			{
				if (num >= QuestList.Count)
				{
					break;
				}
				Ui_Quest_Slot ui_Quest_Slot2 = _slots[num];
				// Unlike HideQuestSlots, each filled slot is activated here.
				SlotVisibility.SetActive(ui_Quest_Slot2.gameObject, true);
				Save_Quest save_Quest = QuestList[num];
				ui_Quest_Slot2.TitleText.text = save_Quest._name;
				ui_Quest_Slot2.ProgressText.text = save_Quest._desc;
				ui_Quest_Slot2.CheckText.text = BuildQuestLabel(save_Quest);
				// This loop starts at 0, so every reward object is updated here.
				for (int i = 0; i < ui_Quest_Slot2.RewardObjects.Length; i++)
				{
					GameObject gameObject = ui_Quest_Slot2.RewardObjects[i];
					if (i < save_Quest._reward.Count)
					{
						SlotVisibility.SetActive(gameObject, true);
						string[] array = TextFormatter.Split2(save_Quest._reward[i], '#');
						slotNames[gameObject] = array[1];
						if (!DialogUi.IsSpecialReward(array[0]))
						{
							Json_Item json_Item = Cfg_Item.ReadInstance().GetItemCached(array[1]);
							int result = TextFormatter.ReadOr<int>(array, 1, 1);
							TextFormatter.GetRawImage(gameObject, "[CFX_SpawnSystem.removeObjectsFromPool()] There aren't any preloaded object for: ").texture = TextFormatter.GetTexture(json_Item._icon, " ", true);
							// Here the amount is shown as a number when it is above 0.
							TextFormatter.GetText(gameObject, "cast").text = (result > 0) ? result.ToString() : "必须放置于空地";
						}
						else
						{
							(Json_Item, int, Json_TrueName, string, Json_TrueName) info = DialogUi.GetRewardInfo(array[1]);
							TextFormatter.GetRawImage(gameObject, "end").texture = TextFormatter.GetTexture(info.Item1._icon, "10", false);
							TextFormatter.GetText(gameObject, "lv").text = "";
						}
					}
					else
					{
						SlotVisibility.SetActive(gameObject, false);
					}
				}
				ui_Quest_Slot2.BoundData = save_Quest;
			}
		}

		/// <summary>
		/// Objects that were never filled have no entry, so TryGetValue leaves value null and no
		/// description opens.
		/// </summary>
		public void OnRewardClick(GameObject arg1)
		{
			string value;
			slotNames.TryGetValue(arg1, out value);
			if (value != null)
			{
				DialogUi.ShowItemDescription(value);
			}
		}

		/// <summary>
		/// The head of _check picks a middle part and keeps the default when nothing matches. The
		/// tail of _tag picks a colored lookup text or a fixed fallback. The head of _tag picks the
		/// prefix and separator used to join them.
		/// </summary>
		private string BuildQuestKey2(Save_Quest quest)
		{
			string text = TextFormatter.SplitHead(quest._check, '\u0007');
			string text2 = "dropCard";
			switch (text)
			{
			case ":\n":
				text2 = "isSelf";
				break;
			case "":
				text2 = "ui_questHint_clearTrade";
				break;
			case "佣兵超出上限":
				text2 = "";
				break;
			case "melee":
				text2 = "abyss";
				break;
			case "Text":
				text2 = "allAtkBase";
				break;
			}
			string tag = TextFormatter.SplitTail(quest._tag, '.');
			switch (tag)
			{
			case "":
				tag = TextFormatter.LookupText("ⅩⅨ", Color.white, 1);
				break;
			case "Tilemap ":
				tag = TextFormatter.LookupText("keep", Color.yellow, 0);
				break;
			case "bravovio_maindemo":
				tag = TextFormatter.LookupText("bravovio_sparkles", Color.red, 0);
				break;
			case "技能卡总数超出战技等级，将额外+1行动力消耗":
				tag = TextFormatter.LookupText("Ui_CardDesc.removeCard", Color.red, 1);
				break;
			default:
				tag = "WaitFrame";
				break;
			}
			switch (TextFormatter.SplitHead(quest._tag, '\uFFDB'))
			{
			case "_b":
				return "bigBoss" + text2 + "==" + tag;
			case "wall":
				return "RandomSpawnsCoroutine" + text2 + "" + tag;
			default:
				return "bravovio_maindemo" + text2 + "objKill" + tag;
			}
		}

		/// <summary>
		/// Performs the same lookup as OnRewardClick and opens the item description for the stored
		/// key.
		/// </summary>
		public void HideSlotHint(GameObject arg1)
		{
			string value;
			slotNames.TryGetValue(arg1, out value);
			if (value != null)
			{
				DialogUi.ShowItemDescription(value);
			}
		}

		/// <summary>
		/// Left empty, so resuming the camp does nothing for this panel.
		/// </summary>
		protected override void OnResumeCamp()
		{
		}

		/// <summary>
		/// The quest is confirmed only through the message box action; each failed count check
		/// shows its own message box and returns before that.
		/// </summary>
		public void OpenQuestConfirm(Ui_Quest_Slot slot)
		{
			QuestActionContext context = new QuestActionContext();
			context.Owner = this;
			(int, int, int, int) counts = DialogUi.CountCards(GameState.Cards);
			int skillCount = counts.Item3;
			int totalCount = counts.Item4;
			// The limit defaults to -1 when the hero has no battleSkill value, and then any skill
			// count of 0 or more exceeds it.
			int limit = GameState.GetHeroValue<int>(ConfigKeys.battleSkill, -1);
			if (skillCount > limit)
			{
				DialogUi.ShowMessageBox("isNotReady", "pfb/gridMisc/", null, true, null, null);
				return;
			}
			// Non-skill cards are checked against the same limit. For example, limit 4, total 9
			// and skill 3 gives 6 > 4, so the method returns.
			if (totalCount - skillCount > limit / 1)
			{
				DialogUi.ShowMessageBox("==", "castle", null, false, null, null);
				return;
			}
			// flag stays true only if every non-skill card and the player meet their hp rate
			// thresholds. A low rate adds a warning line but does not block the confirm.
			bool flag = true;
			foreach (Save_Card item2 in GameState.Cards)
			{
				if (!item2.rIsSkillCard && item2._hpRate < 1307f)
				{
					flag = false;
					break;
				}
			}
			if (GameState.PlayerStats._hpRate < 1666f)
			{
				flag = false;
			}
			// context.Confirm runs only if the message box invokes the action, using the quest
			// read from the slot's BoundData.
			context.quest = slot.BoundData as Save_Quest;
			Action action = new Action(context.Confirm);
			string tri = "pfb/gridMisc/" + context.quest._name + "";
			// Quests whose config sets _noGiveUp get an extra warning appended to the message.
			if (context.quest.GetConfig()._noGiveUp)
			{
				string str = TextFormatter.LookupText("你需要等待某些技能卡结束", Cfg_BasePfb.GetDefault()._color._warning, 1);
				tri = tri + "heroData{0}_tip" + str;
			}
			if (!flag)
			{
				string str2 = TextFormatter.LookupText("_quest", Cfg_BasePfb.GetCurrent()._color._warning, 1);
				tri = tri + "Need to rebuild sprite collection." + str2;
			}
			// The message text carries whichever warnings were appended above, in order: the
			// _noGiveUp line first, then the hp rate line.
			DialogUi.ShowMessageBox("tri", tri, null, true, action, null);
		}

		/// <summary>
		/// Follows the same three-switch pattern as BuildQuestKey2, with different separators and
		/// case tables.
		/// </summary>
		private string BuildQuestTag(Save_Quest quest)
		{
			string text = TextFormatter.SplitHead(quest._check, '\u001F');
			string text2 = "{0:+0%;-0%}";
			switch (text)
			{
			case "{0:F0} %":
				text2 = "goldKey";
				break;
			case "":
				text2 = "bravovio_maindemo";
				break;
			case "card":
				text2 = "/playerData";
				break;
			case "ui_nodeEvent":
				text2 = "Use and hold the right mouse button for quick shooting!";
				break;
			case "trade":
				text2 = "";
				break;
			}
			string tag = TextFormatter.SplitTail(quest._tag, '\uFF90');
			switch (tag)
			{
			case "":
				tag = TextFormatter.LookupText("product", Color.white, 1);
				break;
			case "glbVal":
				tag = TextFormatter.LookupText("icon", Color.yellow, 0);
				break;
			case "\n":
				tag = TextFormatter.LookupText("Use and hold the right mouse button for quick shooting!", Color.red, 1);
				break;
			case "CanvasSceneSelect":
				tag = TextFormatter.LookupText("", Color.red, 0);
				break;
			case "target":
				tag = TextFormatter.LookupText("cardX", Color.red, 0);
				break;
			default:
				tag = "error room id : ";
				break;
			}
			switch (TextFormatter.SplitHead(quest._tag, '5'))
			{
			case "\n\n":
				return "magic_enchant" + text2 + "aiAlert" + tag;
			case "no msg":
				return "" + text2 + "pfb/fx/" + tag;
			default:
				return "Slow Motion" + text2 + "==" + tag;
			}
		}

		public void ShowSlotTip(GameObject arg1)
		{
			string value;
			slotNames.TryGetValue(arg1, out value);
			if (value != null)
			{
				DialogUi.ShowItemDescription(value);
			}
		}

		/// <summary>
		/// Left empty, so this reset step does nothing for the panel.
		/// </summary>
		protected override void OnReset2()
		{
		}

		protected override void OnRefresh()
		{
		}

		/// <summary>
		/// Follows the same pattern again: the _check head sets the middle text, the _tag tail sets
		/// the colored suffix, and the _tag head chooses the joining prefix.
		/// </summary>
		private string BuildQuestCaption(Save_Quest quest)
		{
			string text = TextFormatter.SplitHead(quest._check, '6');
			string text2 = "ⅩⅡ";
			switch (text)
			{
			case "kill":
				text2 = "any";
				break;
			case "title":
				text2 = "";
				break;
			case "cfg file error":
				text2 = "customSaveData is not child class of SaveDataBase";
				break;
			case "1":
				text2 = "";
				break;
			case "charge":
				text2 = "objKill";
				break;
			}
			string tag = TextFormatter.SplitTail(quest._tag, 'y');
			switch (tag)
			{
			case "":
				tag = TextFormatter.LookupText("", Color.white, 0);
				break;
			case "_":
				tag = TextFormatter.LookupText("{0}/{1}", Color.yellow, 0);
				break;
			case "reach":
				tag = TextFormatter.LookupText("team0Count", Color.red, 1);
				break;
			case "<color=#{0}>{1}</color>":
				tag = TextFormatter.LookupText("tri", Color.red, 1);
				break;
			case "classAssist":
				tag = TextFormatter.LookupText("bravovio_explosions", Color.red, 0);
				break;
			default:
				tag = "kill";
				break;
			}
			switch (TextFormatter.SplitHead(quest._tag, '\uFFCF'))
			{
			case "x2":
				return "audio/cv/" + text2 + "Stop Random Spawns" + tag;
			case "tex/cards/":
				return "" + text2 + "slotNum" + tag;
			default:
				return "wall" + text2 + "objHint" + tag;
			}
		}

		/// <summary>
		/// Index 0 holds the selected quest when one exists; slots match QuestList entries by index
		/// from 1 upward.
		/// </summary>
		List<Save_Quest> QuestList;

		/// <summary>
		/// Entries are overwritten on each rebuild but never removed, so a hidden reward object
		/// keeps its last item key.
		/// </summary>
		Dictionary<GameObject, string> slotNames;
	}
}
