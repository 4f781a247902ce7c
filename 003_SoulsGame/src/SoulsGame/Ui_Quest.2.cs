using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame
{
	public partial class Ui_Quest : Ui_Generic
	{
		[SerializeField]
		private Ui_Quest_Slot[] _slots;

		Save_WorldPos worldPos;



		/// <summary>
		/// A reward object missing from slotNames leaves updater null, and the click is ignored.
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
		/// The part of _check before ':' picks the tag, the last segment of _tag picks the coloured
		/// text, and the first segment of _tag picks the prefix. Unmatched values keep the
		/// defaults.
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
		/// Rebuilds the list with the active quest, if any, at index 0, followed by the quests of
		/// the world position named by data. QuestList[i] is shown in _slots[i].
		/// </summary>
		public override void init( System.Object data )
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
			// A place that offers no quests (a town whose tag rolls none) shows only the main quest.
			if ( _quest != null ) QuestList.AddRange( _quest );

			// All slots are hidden first, so slots left over from a longer previous list do not
			// stay visible.
			foreach ( var quest in _slots )
			{
				ObjectUtil.SetActive( quest.gameObject, false );
			}
			// Quests beyond _slots.Length are not shown.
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
				slot.DescriptionText.text = BuildQuestLabel3( quest );
				// Reward objects beyond the quest's reward count are hidden.
				for ( int z = 0; z < slot.RewardObjects.Length; z++ )
				{
					GameObject item = slot.RewardObjects[z];
					if ( z < quest._reward.Count )
					{
						ObjectUtil.SetActive( item, true );
						// A reward entry is a key followed by an optional count. The count
						// defaults to 1 when absent and is printed only when above 1.
						string[] reward = UnityExtensions.Split2( quest._reward[z], ' ' );
						// Entries are overwritten per object on each fill and never removed.
						slotNames[item] = reward[0];
						if ( !CardDraw.IsItemKey( reward[0] ) )
						{
							Json_Item item2 = Cfg_Item.Inst.FindItem( reward[0] );
							int num;
							object[] array = reward;
							num = UnityExtensions.ReadOr< int >( array, 1, 1 );
							UnityExtensions.GetRawImage( item, "icon" ).texture = UnityExtensions.GetTexture( item2._icon, "tex/items/", false );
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
				// The selection handlers read the quest back from BoundData.
				slot.BoundData = quest;
			}
		}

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
			for ( int i = 1; i < slots.Length; i++ )
			{
				ObjectUtil.SetActive( slots[i].gameObject, true );
			}
			for ( int questCount = 0; questCount < _slots.Length; questCount++ )
			{
				if ( questCount >= QuestList.Count )
				{
					break;
				}

				Ui_Quest_Slot slot = _slots[questCount];
				ObjectUtil.SetActive( slot.gameObject, false );
				Save_Quest quest = QuestList[questCount];

				slot.TitleText.text = quest._name;
				slot.ProgressText.text = quest._desc;
				slot.DescriptionText.text = BuildQuestLabel3( quest );
				for ( int z = 0; z < slot.RewardObjects.Length; z++ )
				{
					GameObject item = slot.RewardObjects[z];
					if ( z < quest._reward.Count )
					{
						ObjectUtil.SetActive( item, true );
						string[] reward = UnityExtensions.Split2( quest._reward[z], 'i' );
						slotNames[item] = reward[0];
						if ( !CardDraw.IsItemKey( reward[0] ) )
						{
							Json_Item item2 = Cfg_Item.Inst.FindItem( reward[0] );
							int num;
							object[] array = reward;
							num = UnityExtensions.ReadOr< int >( array, 1, 1 );
							UnityExtensions.GetRawImage( item, "once" ).texture = UnityExtensions.GetTexture( item2._icon, "队伍成员有人受伤，需要花费{0}金币，用{1}天进行恢复，确定继续吗？", true );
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
						ObjectUtil.SetActive( item, true );
					}
				}
				slot.BoundData = quest;
			}
		}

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
				n = UnityExtensions.LookupText( "boss", Color.white, 1 );
			}
			else if ( tag == "sp_target" )
			{
				n = UnityExtensions.LookupText( "parry", Color.yellow, 1 );
			}
			else if ( tag == "惊醒" )
			{
				n = UnityExtensions.LookupText( "kill", Color.red, 0 );
			}
			else if ( tag == "pfb/dragIcon" )
			{
				n = UnityExtensions.LookupText( "gold", Color.red, 0 );
			}
			else if ( tag == "" )
			{
				n = UnityExtensions.LookupText( "\n", Color.red, 0 );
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

		protected void OnPrepare3()
		{
		}

		protected void OnCleanup()
		{
		}

		/// <summary>
		/// Index 0 holds the selected quest when there is one; the location's quests follow in
		/// their stored order.
		/// </summary>
		private List<Save_Quest> QuestList = new List<Save_Quest>();

		/// <summary>
		/// Maps each reward icon object to the item name it shows, so the click and tip handlers
		/// can find it. Entries are overwritten as slots refresh and are never removed.
		/// </summary>
		private Dictionary<GameObject, string> slotNames = new Dictionary<GameObject, string>(32);
	}

}
