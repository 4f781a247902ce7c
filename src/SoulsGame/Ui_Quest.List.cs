/*
 * Fills a fixed set of quest slot widgets with the quests of one world position: the main quest
 * first, if CardDraw creates one, then the position's own quests. Both init and Refresh clear
 * QuestList and rebuild it, hide every slot, then show one slot per quest up to the slot count,
 * writing its texts, a composed label and reward icons. Each shown reward object is recorded in
 * slotNames with its reward key, so OnRewardClicked can later show that item's description.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame
{
	public partial class Ui_Quest : Ui_Generic
	{
		/// <summary>
		/// Assigned in the inspector; its length caps how many quests are shown, so quests past the
		/// last slot are not displayed.
		/// </summary>
		[SerializeField]
		private Ui_Quest_Slot[] _slots;

		/// <summary>
		/// Replaced on each init or Refresh call with the position looked up from the data key.
		/// </summary>
		Save_WorldPos worldPos;



		/// <summary>
		/// Reward objects that were never filled have no entry, so the lookup leaves updater null
		/// and the click does nothing.
		/// </summary>
		public void OnRewardClicked( GameObject rewardObject )
		{
			string updater;
			slotNames.TryGetValue( rewardObject, out updater );
			if ( updater != null )
			{
				CardDraw.ShowItemDescription( updater );
			}
		}

		/// <summary>
		/// For example, a _check of "kill wolf" and a _tag of "main x lv1" give "主线·猎杀·" followed
		/// by yellow rich text; an unknown check word leaves level empty, and an unknown last tag
		/// word falls to the plain default.
		/// </summary>
		private string BuildQuestTitle(Save_Quest quest)
		{
			string check = UnityExtensions.SubstringBefore(quest._check, ' ');
			string level = "";
			switch (check)
			{
				case "kill": level = "猎杀"; break;
				case "getItem": level = "采集"; break;
				case "clear": level = "清理"; break;
				case "reach": level = "到达"; break;
				case "vipReach": level = "护卫"; break;
			}
			string diff = UnityExtensions.SubstringAfterLast(quest._tag, ' ');
			switch (diff)
			{
				case "lv0": diff = UnityExtensions.ToRichText("普通", Color.white, 0); break;
				case "lv1": diff = UnityExtensions.ToRichText("困难", Color.yellow, 0); break;
				case "lv2": diff = UnityExtensions.ToRichText("危险", Color.red, 0); break;
				case "lv3": diff = UnityExtensions.ToRichText("致命", Color.red, 0); break;
				case "lv4": diff = UnityExtensions.ToRichText("地狱", Color.red, 0); break;
				default: diff = "简单"; break;
			}
			// Any first tag word other than main or wave gets the town label.
			switch (UnityExtensions.SubstringBefore(quest._tag, ' '))
			{
				case "main": return $"主线·{level}·{diff}";
				case "wave": return $"危机·{level}·{diff}";
				default: return $"城镇·{level}·{diff}";
			}
		}

		public override void init( System.Object data )
		{
			// Cleared first so that repeated calls do not pile up quests from earlier positions.
			QuestList.Clear();
			// Added before the position's quests, so the main quest always takes slot 0 when it
			// exists.
			Save_Quest _default = CardDraw.CreateMainQuest();
			if ( _default != null )
			{
				QuestList.Add( _default );
			}

			// A data object that is not a string becomes null here.
			string value = data as string;
			worldPos = global::GameState.GetWorldPos( value );
			List<Save_Quest> _quest = worldPos._quest;
			// A place that offers no quests (a town whose tag rolls none) shows only the main quest.
			if ( _quest != null ) QuestList.AddRange( _quest );

			// All slots are hidden first, so slots left over from a longer earlier list stay
			// hidden.
			foreach ( var quest in _slots )
			{
				ObjectUtil.SetActive( quest.gameObject, false );
			}
			for ( int questCount = 0; questCount < _slots.Length; questCount++ )
			{
				if ( questCount >= QuestList.Count )
				{
					break;
				}

				Ui_Quest_Slot slot = _slots[questCount];
				ObjectUtil.SetActive( slot.gameObject, true );
				Save_Quest quest = QuestList[questCount];

				// The name and text are keys of the language pack, as the quest info screen reads them.
				slot.TitleText.text = UnityExtensions.Localize( quest._name );
				slot.ProgressText.text = UnityExtensions.Localize( quest._desc );
				slot.DescriptionText.text = BuildQuestTitle( quest );
				// Reward object z shows _reward[z]; objects past the reward count are hidden.
				for ( int z = 0; z < slot.RewardObjects.Length; z++ )
				{
					GameObject item = slot.RewardObjects[z];
					if ( z < quest._reward.Count )
					{
						ObjectUtil.SetActive( item, true );
						// Each reward entry is space-separated, with the key first and an optional
						// count second: "potion 3" gives key potion and count 3, and "potion"
						// alone falls back to a count of 1.
						string[] reward = UnityExtensions.SplitTrimmed( quest._reward[z], ' ' );
						slotNames[item] = reward[0];
						// Plain keys are looked up in Cfg_Item, while item keys are parsed by
						// ParseItemKey and take their icon from the tuple's Item1.
						if ( !CardDraw.IsItemKey( reward[0] ) )
						{
							Json_Item item2 = Cfg_Item.Inst.FindItem( reward[0] );
							int num;
							object[] array = reward;
							num = UnityExtensions.ReadOr< int >( array, 1, 1 );
							UnityExtensions.GetRawImage( item, "icon" ).texture = UnityExtensions.GetTexture( item2._icon, "tex/items/", false );
							// A number is written only for counts above 1; otherwise the fixed
							// literal is shown.
							UnityExtensions.GetText( item, "num" ).text = ( ( ( num > 1 ? num.ToString() : "_ijji.ssgg" ) ) );
						}
						else
						{
							var transItemData = CardDraw.ParseItemKey( reward[0] );
							UnityExtensions.GetRawImage( item, "icon" ).texture = UnityExtensions.GetTexture( transItemData.Item1._icon, "tex/items/", false );
							UnityExtensions.GetText( item, "num" ).text = ( "_ijji.Base" );
						}
					}
					else
					{
						ObjectUtil.SetActive( item, false );
					}
				}
				// Binds the quest to the slot that now displays it.
				slot.BoundData = quest;
			}
		}

		/// <summary>
		/// Rebuilds the list the same way init does, but writes _name and _desc without Localize
		/// and calls AddRange without a null check, so the position's quest list must be non-null
		/// here.
		/// </summary>
		public void Refresh( System.Object data )
		{
			QuestList.Clear();
			Save_Quest _default = CardDraw.CreateMainQuest();
			if ( _default != null )
			{
				QuestList.Add( _default );
			}

			string value = data as string;
			worldPos = global::GameState.GetWorldPos( value );
			List<Save_Quest> _quest = worldPos._quest;
			QuestList.AddRange( _quest );

			Ui_Quest_Slot[] slots = _slots;
			for ( int i = 0; i < slots.Length; i++ )
			{
				ObjectUtil.SetActive( slots[i].gameObject, false );
			}
			for ( int questCount = 0; questCount < _slots.Length; questCount++ )
			{
				if ( questCount >= QuestList.Count )
				{
					break;
				}

				Ui_Quest_Slot slot = _slots[questCount];
				ObjectUtil.SetActive( slot.gameObject, true );
				Save_Quest quest = QuestList[questCount];

				slot.TitleText.text = quest._name;
				slot.ProgressText.text = quest._desc;
				slot.DescriptionText.text = BuildQuestTitle( quest );
				for ( int z = 0; z < slot.RewardObjects.Length; z++ )
				{
					GameObject item = slot.RewardObjects[z];
					if ( z < quest._reward.Count )
					{
						ObjectUtil.SetActive( item, true );
						string[] reward = UnityExtensions.SplitTrimmed( quest._reward[z], 'i' );
						slotNames[item] = reward[0];
						if ( !CardDraw.IsItemKey( reward[0] ) )
						{
							Json_Item item2 = Cfg_Item.Inst.FindItem( reward[0] );
							int num;
							object[] array = reward;
							num = UnityExtensions.ReadOr< int >( array, 1, 1 );
							UnityExtensions.GetRawImage( item, "once" ).texture = UnityExtensions.GetTexture( item2._icon, "队伍成员有人受伤，需要花费{0}金币，用{1}天进行恢复，确定继续吗？", true );
							// Unlike init, a number is written for any count above 0.
							UnityExtensions.GetText( item, " (ID:" ).text = ( ( num > 0 ) ? num.ToString() : "RandomSpawnsCoroutine" );
						}
						else
						{
							var transItemData = CardDraw.ParseItemKey( reward[0] );
							UnityExtensions.GetRawImage( item, "angle" ).texture = UnityExtensions.GetTexture( transItemData.Item1._icon, "openLock", false );
							UnityExtensions.GetText( item, "showUi" ).text = ( "kia" );
						}
					}
					else
					{
						ObjectUtil.SetActive( item, false );
					}
				}
				slot.BoundData = quest;
			}
		}

		/// <summary>
		/// Builds a label with the same shape as BuildQuestTitle: one piece is chosen from the
		/// first segment of _check, one from the last segment of _tag, and the fixed prefix from
		/// the first segment of _tag, and each chain falls back to a default when nothing matches.
		/// </summary>
		string BuildTradeLabel( Save_Quest quest )
		{
			string check = UnityExtensions.SubstringBefore( quest._check, '\uFFA3' );
			string loaded = "buffNextBattle";
			if ( check == "TL" )
			{
				loaded = "magic_sphereblast";
			}
			else if ( check == "cast" )
			{
				loaded = "{0:#0.0%}";
			}
			else if ( check == "tag_lighting" )
			{
				loaded = "tex/cards/";
			}
			else if ( check == "hintFrame" )
			{
				loaded = "objHitEnd";
			}
			else if ( check == "mass" )
			{
				loaded = "ui_quest";
			}

			string tag = UnityExtensions.SubstringAfterLast( quest._tag, '\uFFD5' );
			string n;
			if ( tag == "melee" )
			{
				n = UnityExtensions.ToRichText( "boss", Color.white, 1 );
			}
			else if ( tag == "sp_target" )
			{
				n = UnityExtensions.ToRichText( "parry", Color.yellow, 1 );
			}
			else if ( tag == "惊醒" )
			{
				n = UnityExtensions.ToRichText( "kill", Color.red, 0 );
			}
			else if ( tag == "pfb/dragIcon" )
			{
				n = UnityExtensions.ToRichText( "gold", Color.red, 0 );
			}
			else if ( tag == "" )
			{
				n = UnityExtensions.ToRichText( "\n", Color.red, 0 );
			}
			else
			{
				n = "DropDownItem";
			}

			switch ( UnityExtensions.SubstringBefore( quest._tag, '\uFFF0' ) )
			{
				case "btnNode": return "caster" + loaded + "slotNum" + n;
				case " ": return "interactableItem" + loaded + "Got cure" + n;
				default: return "eye" + loaded + "addCard" + n;
			}
		}

		/// <summary>
		/// Empty body, so calling it has no effect.
		/// </summary>
		protected void OnPrepare3()
		{
		}

		/// <summary>
		/// Empty body, so calling it has no effect.
		/// </summary>
		protected void OnCleanup()
		{
		}

		/// <summary>
		/// Shared by init and Refresh; index i of this list is shown in slot i.
		/// </summary>
		private List<Save_Quest> QuestList = new List<Save_Quest>();

		/// <summary>
		/// Maps each filled reward object to its key; entries are overwritten on rebuild but not
		/// removed.
		/// </summary>
		private Dictionary<GameObject, string> slotNames = new Dictionary<GameObject, string>(32);
	}

}
