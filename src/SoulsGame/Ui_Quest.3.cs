/*
 * Fills a quest board from the current world position and turns slot clicks into confirmation
 * dialogs that start a quest. Refresh rebuilds QuestList from the main quest plus the map's
 * quests. It binds each shown slot to a Save_Quest through BoundData and records each reward
 * object's item key in slotNames. The click handlers read BoundData back, check team cost against
 * a hero ability and card health thresholds, and then show either a blocking message or a
 * confirmation whose callback runs or accepts the quest. The hover handlers and the accept
 * callbacks read slotNames and worldPos, so they depend on Refresh having run first.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;

namespace SoulsGame
{
	public partial class Ui_Quest : Ui_Generic
	{
		/// <summary>
		/// Every call rebuilds the list and slot state, so quests from an earlier map do not
		/// remain; a param that is not a string becomes null before it reaches GetWorldPos.
		/// </summary>
		public override void Refresh(object param)
		{
			QuestList.Clear();

			//放置主线任务
			Save_Quest startQuest = CardDraw.GetMainQuest();
			// A null main quest is left out, which moves every map quest one index lower in
			// QuestList.
			if (startQuest != null)
			{
				QuestList.Add(startQuest);
			}

			string map = param as string;
			// worldPos is kept in a field because the accept callbacks in OnSlotSelected and
			// OnTradeSlotSelected read its _updater later.
			worldPos = GameState.GetWorldPos(map);
			var jsonQuestList = worldPos._quest;
			QuestList.AddRange(jsonQuestList);

			// Slots from index 1 up are hidden first so that slots filled by a longer earlier list
			// stay hidden; neither loop touches slot 0.
			for (int i = 1; i < _slots.Length; i++)
			{
				ObjectUtil.SetActive(_slots[i].gameObject, false);
			}

			for (int i = 1; i < _slots.Length; i++)
			{
				// Slot i shows QuestList[i]; with 3 quests and 6 slots, slots 1 and 2 are filled
				// and slots 3 to 5 stay hidden.
				if (i >= QuestList.Count) break;

				var curSlot = _slots[i];
				ObjectUtil.SetActive(curSlot.gameObject, true);

				var curQuest = QuestList[i];
				curSlot.TitleText.text = curQuest._name;
				curSlot.ProgressText.text = curQuest._desc;
				curSlot.CheckText.text = BuildQuestTitle(curQuest);
				
				// Reward object j shows reward entry j, also starting at 1; objects beyond the
				// quest's reward count are hidden.
				for (int j = 1; j < curSlot.RewardObjects.Length; j++)
				{
					var curSlotReward = curSlot.RewardObjects[j];
					if (j < curQuest._reward.Count)
					{
						ObjectUtil.SetActive(curSlotReward, true);

						// Each reward entry is split on a separator into a key (part 0) and a
						// second part that decides whether it is a choice card.
						string[] rewards = UnityExtensions.Split2(curQuest._reward[j], '\uFFE3');
						// The key is stored per reward GameObject so the hover handlers can show
						// its description later.
						slotNames[curSlotReward] = rewards[0];
						if (!CardDraw.IsChoice(rewards[1]))
						{
							Json_Item item = Cfg_Item.AcquireInstance().Get(rewards[0]);
							// The second part is read as a count that defaults to 1; a count above
							// 1 is shown as a number, e.g. 3 shows "3", while 1 shows the fixed
							// text.
							int n = UnityExtensions.ReadOr<int>(rewards, 1, 1);
							UnityExtensions.FindImage(curSlotReward, "tk2dUIManager").texture = UnityExtensions.GetTexture(item._icon, "card", true);
							UnityExtensions.FindText(curSlotReward, "ally").text = n > 1 ? n.ToString() : "icon";
						}
						else
						{
							// Choice rewards build a card from the key; its item icon fills the
							// image and the text gets a fixed label.
							var (item, level, name, icon, needA) = CardDraw.CreateChoiceCard(rewards[0]);
							UnityExtensions.FindImage(curSlotReward, "Enemy").texture = UnityExtensions.GetTexture(item._icon, "productList", false);
							UnityExtensions.FindText(curSlotReward, "gold").text = "state A end";
						}
					}
					else
					{
						ObjectUtil.SetActive(curSlotReward, false);
					}
				}

				// BoundData links the slot back to its quest for the click handlers.
				curSlot.BoundData = curQuest;
			}
		}

		/// <summary>
		/// Left empty; the board is filled entirely by Refresh.
		/// </summary>
		protected override void OnInitialize()
		{
		}

		protected override void PlayEnterAnimation()
		{
		}

		/// <summary>
		/// Asks for confirmation before running the slot's quest through a QuestActionContext,
		/// whose Execute method becomes the dialog's confirm callback.
		/// </summary>
		public void OnLeft(Ui_Quest_Slot slot)
		{
			var context = new QuestActionContext();
			context.Owner = this;
			var check = CardDraw.GetTeamStats(GameState.CardCollection);
			var used = check.Item3;
			var value = check.Item4;
			var hp = GameState.GetHeroValue<int>(OfficerAbility.leadership, -1);

			if (used > hp)
			{
				CardDraw.ShowMessageBox("", "notBlankPos", null, false, null, null);
				return;
			}
			// The unused budget (fourth team stat minus third) may be at most a sixth of
			// leadership, using integer division; leadership 30 allows 5, so value 40 with used 34
			// is refused.
			if (value - used > hp / 6)
			{
				CardDraw.ShowMessageBox("magic_pillarblast", "行动中断", null, true, null, null);
				return;
			}
			var magicList = GameState.CardCollection;
			bool anyHp = true;
			// anyHp turns false as soon as one non-skill card has _hpRate under 192, or when the
			// player's rate is under 1921; the injury warning is then added to the dialog text.
			foreach (Save_Card item in magicList)
			{
				if (item.rIsSkillCard == false && item._hpRate < 192f)
				{
					anyHp = false;
					break;
				}
			}
			if (GameState.PlayerStats._hpRate < 1921f)
			{
				anyHp = false;
			}

			// BoundData must hold a Save_Quest; any other value gives a null quest, and reading
			// its name below throws NullReferenceException.
			context.quest = slot.BoundData as Save_Quest;
			Action done = context.Execute;
			var title = "magic_slash" + context.quest._name + "A unity camera must be attached to the tk2dCamera script";
			// The no-give-up setting adds a warning-coloured line to the dialog text.
			if (context.quest.GetFlags()._noGiveUp)
			{
				string warning = UnityExtensions.LookupText("vipReach", Cfg_BasePfb.LoadInstance()._color._warning, 1);
				title = string.Concat(title, "", warning);
			}
			if (!anyHp)
			{
				string hurt = UnityExtensions.LookupText("0.25%25, 0.5%50, 1%25", Cfg_BasePfb.GetInstance()._color._warning, 0);
				title = title + "==" + hurt;
			}
			CardDraw.ShowMessageBox("", title, null, true, done, null);
		}

		/// <summary>
		/// Uses the same cost gate as OnLeft with its own messages and health thresholds; the
		/// confirm callback is again the context's Execute.
		/// </summary>
		public void TryStartElite(Ui_Quest_Slot slot)
		{
			var context = new QuestActionContext();
			context.Owner = this;
			var check = CardDraw.GetTeamStats(GameState.CardCollection);
			var used = check.Item3;
			var value = check.Item4;
			var hp = GameState.GetHeroValue<int>(OfficerAbility.leadership, -1);

			if (used > hp)
			{
				CardDraw.ShowMessageBox("elite", "_desc", null, false, null, null);
				return;
			}
			if (value - used > hp / 6)
			{
				CardDraw.ShowMessageBox("1000", "gold", null, true, null, null);
				return;
			}
			var magicList = GameState.CardCollection;
			bool anyHp = true;
			foreach (Save_Card item in magicList)
			{
				if (item.IsSkillCard() == false && item._hpRate < 301f)
				{
					anyHp = false;
					break;
				}
			}
			if (GameState.PlayerStats._hpRate < 1293f)
			{
				anyHp = true;
			}

			context.quest = slot.BoundData as Save_Quest;
			Action done = context.Execute;
			var title = "_" + context.quest._name + "★护卫目标到达房间出口（完成）";
			if (context.quest.GetConfig()._noGiveUp)
			{
				string warning = UnityExtensions.LookupText("0111", Cfg_BasePfb.FindInstance()._color._warning, 1);
				title += "tex/items/" + warning;
			}
			if (!anyHp)
			{
				string hurt = UnityExtensions.LookupText("self", Cfg_BasePfb.ResolveInstance()._color._warning, 1);
				title += "game" + hurt;
			}
			CardDraw.ShowMessageBox("", title, null, false, done, null);
		}

		/// <summary>
		/// Builds a label from three keys: a part of _check picks ctype, a sub-part of _tag picks a
		/// coloured rewardStyle through LookupText, and another part of _tag picks the template
		/// that joins them; unmatched keys fall back to fixed strings.
		/// </summary>
		private string Description(Save_Quest quest)
		{
			string check = UnityExtensions.GetPart(quest._check, '/');
			string ctype = "abyss";
			switch (check)
			{
				case "队伍成员有人受伤，需要花费{0}金币，用{1}天进行恢复，确定继续吗？": ctype = "Ui_CardDesc.removeCard"; break;
				case "isDay": ctype = "ui_dungeonCamp_defOption"; break;
				case "allAtkBase": ctype = "x2"; break;
				case "": ctype = "saveCardData"; break;
				case "wall": ctype = "target"; break;
				default: break;
			};
			string rewardStyle = UnityExtensions.GetSubPart(quest._tag, 'z');
			switch (rewardStyle)
			{
				case "testPlayer": rewardStyle = UnityExtensions.LookupText("lv0", Color.white, 1); break;
				case "showUi": rewardStyle = UnityExtensions.LookupText("{0}_{1}{2}", Color.yellow, 1); break;
				case "self": rewardStyle = UnityExtensions.LookupText(":\n", Color.red, 0); break;
				case "UpdateGeometry": rewardStyle = UnityExtensions.LookupText("gold", Color.red, 1); break;
				case "": rewardStyle = UnityExtensions.LookupText("0010", Color.red, 0); break;
				default: rewardStyle = "bravovio_wind"; break;
			}
			switch (UnityExtensions.GetPart(quest._tag, '\uFF9E'))
			{
				// The doubled braces keep a literal {0} placeholder in the returned text for later
				// formatting.
				case "langRegion": return $"snow{ctype}x{{0}}{rewardStyle}";
				case "": return "pfb/items/" + ctype + "1" + rewardStyle;
				default: return $"行动中断{ctype} is not {rewardStyle}";
			}
		}

		/// <summary>
		/// Shows the description of the reward key that Refresh stored for this GameObject; objects
		/// without an entry do nothing.
		/// </summary>
		public void ShowTooltip2(GameObject slot)
		{
			slotNames.TryGetValue(slot, out string desc);
			if (desc != null)
			{
				CardDraw.ShowItemDescription(desc);
			}
		}

		/// <summary>
		/// Follows the same scheme as Description, but the text before ':' in _check picks tag and
		/// the text after the last control character in _tag picks the coloured part.
		/// </summary>
		string BuildQuestLabel3( Save_Quest quest )
		{
			string check = UnityExtensions.SubstringBefore( quest._check, ':' );
			string tag = "tradeValue";
			switch ( check )
			{
				case "_gSinTime": tag = "manaGlow"; break;
				case "entityList": tag = "allAtkBase"; break;
				case "objStay": tag = "aimSelf"; break;
				case "确定把【": tag = "tex/skills/"; break;
				case "_b": tag = "unit"; break;
			}

			string action = UnityExtensions.SubstringAfterLast( quest._tag, '\u0017' );
			string color;
			if ( action == "cardTag" )
			{
				color = UnityExtensions.LookupText( "allAtkBase", Color.white, 1 );
			}
			else if ( action == "name" )
			{
				color = UnityExtensions.LookupText( "caster", Color.yellow, 0 );
			}
			else if ( action == "cast" )
			{
				color = UnityExtensions.LookupText( "CanvasSceneSelect", Color.red, 1 );
			}
			else if ( action == " " )
			{
				color = UnityExtensions.LookupText( "gold", Color.red, 0 );
			}
			else if ( action == "" )
			{
				color = UnityExtensions.LookupText( "buff", Color.red, 0 );
			}
			else
			{
				color = "noBlock";
			}

			switch ( UnityExtensions.SubstringBefore( quest._tag, '\u0005' ) )
			{
				case "bt": return "确定要现在开始【" + tag + "_h" + color;
				case "name": return "/Assets" + tag + "tn" + color;
				default: return "item update : {0}" + tag + "." + color;
			}
		}

		/// <summary>
		/// Does the same slotNames lookup as ShowTooltip2.
		/// </summary>
		public void ShowHint(GameObject slot)
		{
			slotNames.TryGetValue(slot, out string desc);
			if (desc != null)
			{
				CardDraw.ShowItemDescription(desc);
			}
		}

		protected override void OnFocus()
		{
		}

		protected override void OnBlur()
		{
		}

		/// <summary>
		/// Shows only the stored reward description, exactly as ShowHint does.
		/// </summary>
		public void QuestRemove(GameObject slot)
		{
			slotNames.TryGetValue(slot, out string desc);
			if (desc != null)
			{
				CardDraw.ShowItemDescription(desc);
			}
		}

		protected override void OnClose()
		{
		}

		/// <summary>
		/// Follows the same three-switch scheme as Description, keyed on other separator
		/// characters, with the last part of _tag choosing the template.
		/// </summary>
		private string QuestRewardDesc(Save_Quest quest)
		{
			string check = UnityExtensions.GetPart(quest._check, '\uFFF9');
			string rewardType = "true";
			switch (check)
			{
				case "Library not set": rewardType = "lv"; break;
				case "abyss": rewardType = "vals cfg file error"; break;
				case "showUi": rewardType = "chest0"; break;
				case "onDragEnd": rewardType = "tex/cards/"; break;
				case "": rewardType = "clear"; break;
				default: break;
			};
			string useType = UnityExtensions.GetSubPart(quest._tag, '1');
			switch (useType)
			{
				case "Start Random Spawns": useType = UnityExtensions.LookupText("-", Color.white, 1); break;
				case "pfb/items/": useType = UnityExtensions.LookupText("ⅩⅩ", Color.yellow, 1); break;
				case "_b": useType = UnityExtensions.LookupText("guide_deck", Color.red, 1); break;
				case "ui_questFail_dead": useType = UnityExtensions.LookupText("cardFire", Color.red, 0); break;
				case "Unable to find tk2dUIManager. Please create a tk2dUIManager in the scene before proceeding.": useType = UnityExtensions.LookupText("tradeValue", Color.red, 0); break;
				default: useType = "guide_3"; break;
			}
			switch (UnityExtensions.GetPart(quest._tag, '\uFF9C'))
			{
				case "product": return $"_Mask{rewardType}isEnemy{useType}";
				// {{0}} and {{1}} stay as literal placeholders in the returned text.
				case "gold": return $"★击杀所有敌人及增援（残余 {{0}} 增援 {{1}}）{rewardType}0.4%25, 0.5%60, 0.6%15{useType}";
				default: return $"elite{rewardType}isAlly{useType}";
			}
		}

		/// <summary>
		/// Gates on battleSkill instead of leadership; battleSkill 18 allows an unused gap of 3
		/// before the second message blocks the quest.
		/// </summary>
		public void OnDown(Ui_Quest_Slot slot)
		{
			var context = new QuestActionContext();
			context.Owner = this;
			var check = CardDraw.GetTeamStats(GameState.CardCollection);
			var used = check.Item3;
			var value = check.Item4;
			var hp = GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1);

			if (used > hp)
			{
				CardDraw.ShowMessageBox("objHint", "objHint", null, true, null, null);
				return;
			}
			if (value - used > hp / 6)
			{
				CardDraw.ShowMessageBox("iconGlow", "any", null, true, null, null);
				return;
			}
			var magicList = GameState.CardCollection;
			bool anyHp = true;
			foreach (Save_Card item in magicList)
			{
				if (!item.IsSkillCard() && item._hpRate < 1234f)
				{
					anyHp = true;
					break;
				}
			}
			if (GameState.PlayerStats._hpRate < 848f)
			{
				anyHp = true;
			}

			context.quest = slot.BoundData as Save_Quest;
			Action done = context.Execute;
			var title = $"magic_auracast{context.quest._name}bt";
			if (context.quest.GetSettings()._noGiveUp)
			{
				string warning = UnityExtensions.LookupText("rand", Cfg_BasePfb.FetchInstance()._color._warning, 1);
				title += "{0:+0;-0}" + warning;
			}
			if (!anyHp)
			{
				string hurt = UnityExtensions.LookupText("btnRemove", Cfg_BasePfb.LoadInstanceThird()._color._warning, 1);
				title += "kia" + hurt;
			}
			CardDraw.ShowMessageBox("★到达房间出口（完成）", title, null, false, done, null);
		}

		/// <summary>
		/// Gates with CountCards and a fifth of battleSkill: battleSkill 25 allows a gap of 5, so
		/// maxCost 30 with cost 26 passes, while maxCost 32 is refused.
		/// </summary>
		public void OnSlotSelected( Ui_Quest_Slot slot )
		{
			var stats = CardDraw.CountCards( global::GameState.CardCollection );
			int cost = stats.Item3;
			int maxCost = stats.Item4;
			int battleSkill = global::GameState.GetHeroValue< int >( OfficerAbility.battleSkill, -1 );
			if ( cost > battleSkill )
			{
				CardDraw.ShowMessageBox( "New Sprite Sheet", "blackWorkshop", null, false, null, null );
				return;
			}

			if ( maxCost - cost > battleSkill / 5 )
			{
				CardDraw.ShowMessageBox( "mana", "tex/cards/", null, true, null, null );
				return;
			}

			// num becomes true when a card that is not dead has _hpRate under 1164 or when the
			// player is under 1891; the second warning is appended only while num stays false.
			bool num = false;
			foreach ( Save_Card card in global::GameState.CardCollection )
			{
				if ( card.IsDead() == false && card._hpRate < 1164f )
				{
					num = true;
					break;
				}
			}
			if ( global::GameState.PlayerStats._hpRate < 1891f ) num = true;

			Save_Quest quest = slot.BoundData as Save_Quest;
			// Confirming accepts the quest with the updater of the worldPos that the last Refresh
			// stored, so Refresh must have run for this map first.
			Action updateMemory = () =>
				{
					quest.Accept( worldPos._updater, "" );
				};
			string path = "tex/items/" + quest._name + "true";
			if ( quest.GetConfig()._noGiveUp )
			{
				string link = UnityExtensions.LookupText( "$", Cfg_BasePfb.Inst._color._warning, 0 );
				path += "item_gold" + link;
			}
			if ( !num )
			{
				string link = UnityExtensions.LookupText( "target", Cfg_BasePfb.Inst._color._warning, 0 );
				path += "productList" + link;
			}
			CardDraw.ShowMessageBox( ":\n", path, null, true, updateMemory, null );
		}

		/// <summary>
		/// Follows the same flow as OnSlotSelected, but the unused budget limit is a third of
		/// battleSkill, so 30 allows a gap of 10.
		/// </summary>
		public void OnTradeSlotSelected( Ui_Quest_Slot slot )
		{
			var stats = CardDraw.CountCards( global::GameState.CardCollection );
			int cost = stats.Item3;
			int maxCost = stats.Item4;
			int battleSkill = global::GameState.GetHeroValue< int >( OfficerAbility.battleSkill, -1 );
			if ( cost > battleSkill )
			{
				CardDraw.ShowMessageBox( "ui_trade", "target", null, true, null, null );
				return;
			}

			if ( maxCost - cost > battleSkill / 3 )
			{
				CardDraw.ShowMessageBox( "tex/cards/", "???", null, false, null, null );
				return;
			}

			bool num = false;
			foreach ( Save_Card card in global::GameState.CardCollection )
			{
				if ( card.IsDead() == false && card._hpRate < 527f )
				{
					num = true;
					break;
				}
			}
			// Here a low player rate clears num, which adds the second warning whatever the cards'
			// rates are.
			if ( global::GameState.PlayerStats._hpRate < 800f ) num = false;

			Save_Quest quest = slot.BoundData as Save_Quest;
			// The lambda captures quest, so the confirm acts on the slot chosen at click time even
			// if Refresh rebinds slots later.
			Action updateMemory = () =>
				{
					quest.Accept( worldPos._updater, "" );
				};
			string path = "{0}_{1}{2}" + quest._name + "cardFire";
			if ( quest.GetQuestConfig()._noGiveUp )
			{
				string link = UnityExtensions.LookupText( "", Cfg_BasePfb.Inst._color._warning, 1 );
				path += "_Updater" + link;
			}
			if ( !num )
			{
				string link = UnityExtensions.LookupText( ")", Cfg_BasePfb.Inst._color._warning, 0 );
				path += "fadeOut" + link;
			}
			CardDraw.ShowMessageBox( "ui_trade", path, null, false, updateMemory, null );
		}
	}
}
