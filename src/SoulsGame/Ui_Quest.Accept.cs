/*
 * Shows the quest panel's slot and reward clicks as item descriptions, looked up by slot object,
 * and handles accepting a quest. Accepting first checks the deck's counts against the hero's
 * leadership, then builds a confirmation message with warnings. The quest itself is started later,
 * by a context object whose StartQuest is handed to the message box.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
	public partial class Ui_Quest : Ui_Generic
	{
		public void OnSlotIconClick(GameObject slotObject)
		{
			string text;
			// A slot with no entry leaves text null, so the click does nothing.
			slotNames.TryGetValue(slotObject, out text);
			if (text != null)
			{
				CardDraw.ShowItemDescription(text);
			}
		}

		protected void OnPanelReset()
		{
		}

		public void ui_btnAccept(Ui_Quest_Slot slot)
		{
			QuestActionContext context = new QuestActionContext();
			context.Owner = this;
			ValueTuple<int, int, int, int> counts = CardDraw.iiijjjijjjiijjijjjijjjjjijiijjiijiijiiiiijjijii(global::GameState.CardCollection);
			int mercenaryCount = counts.Item3;
			int totalCount = counts.Item4;
			int leadership = global::GameState.GetHeroValue<int>(OfficerAbility.leadership, -1);
			// With leadership 20, the third count may be at most 20; a failing check stops before
			// any confirmation is shown.
			if (mercenaryCount > leadership)
			{
				CardDraw.ShowMessageBox("佣兵超出上限", "佣兵总数超出统率力，请在卡组中移除后继续任务", null, true, null, null);
				return;
			}
			// Integer division: leadership 23 allows a difference of at most 5.
			if (totalCount - mercenaryCount > leadership / 4)
			{
				CardDraw.ShowMessageBox("同伴超出上限", "同伴总数超出统率力，请在卡组中移除后继续任务", null, true, null, null);
				return;
			}
			// Skill cards are skipped, and low health only adds a warning; it never blocks the
			// quest.
			bool fullHealth = true;
			foreach (Save_Card card in global::GameState.CardCollection)
			{
				if (!card.rIsSkillCard
				&& card._hpRate < 1f)
				{
					fullHealth = false;
					break;
				}
			}
			if (global::GameState.PlayerStats._hpRate < 1f)
			{
				fullHealth = false;
			}
			context.quest = slot.BoundData as Save_Quest;
			// Bound to the context, so the quest starts only through the message box.
			Action action = new Action(context.StartQuest);
			string plot = "确定要现在开始【" + UnityExtensions.Localize(context.quest._name) + "】这个任务嘛？\n";
			if (context.quest.QuestData._noGiveUp)
			{
				string text = UnityExtensions.ToRichText("警告：主线任务将无法中途放弃", Cfg_BasePfb.Inst._color._warning, 0);
				plot = plot + "\n" + text;
			}
			if (!fullHealth)
			{
				string text2 = UnityExtensions.ToRichText("警告：队伍成员未完全恢复生命值", Cfg_BasePfb.Inst._color._warning, 0);
				plot = plot + "\n" + text2;
			}
			CardDraw.ShowMessageBox("前往地城", plot, null, false, action, null);
		}

		public void OnRewardSlotClick(GameObject slotObject)
		{
			string text;
			slotNames.TryGetValue(slotObject, out text);
			if (text != null)
			{
				CardDraw.ShowItemDescription(text);
			}
		}

		/// <summary>
		/// Holds the panel and quest that StartQuest needs once the box calls back.
		/// </summary>
		private sealed class QuestActionContext
		{
			public Ui_Quest Owner;
			public Save_Quest quest;

			// The quest leaves the location's list before the dungeon starts; then the navi closes
			// its panel, the board, and takes the map's mode, as Cancel does.
			internal void StartQuest()
			{
				Owner.worldPos._quest?.Remove(quest);
				global::GameState.CurrentQuest = quest;
				GameFlow.StartDungeon(quest._dungeon, quest);
				Ui_Navi.Inst.ShowStartPage();
				ObjectUtil.SafeDestroy(Owner.gameObject);
			}
		}
	}
}
