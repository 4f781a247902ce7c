/*
 * Builds a trade screen from a world location's saved stock and handles purchase attempts made
 * from its slots. init or LoadData resolves worldSave from a string key, and RefreshView fills
 * _slots from worldSave._storage. Each price is the item's configured total cost times a
 * multiplier read from worldSave._data, and the stock key is stored in the slot's ItemData. The
 * Try*Slot handlers read that key back and recompute the cost against a pack count. They then
 * either run a TradeContext2 at once or hand its Execute to a message box, so worldSave must be
 * set before any of these methods run.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using UnityEngine;

namespace SoulsGame
{
	public partial class Ui_Trade: Ui_Generic
	{
		/// <summary>
		/// Filling starts at index 1, so slot 0 is never touched here. It stops once the last slot
		/// is used even if storage holds more entries, and every slot after the last filled one is
		/// hidden, so an empty storage hides all slots from 1 onward.
		/// </summary>
		public void RefreshView()
		{
			// Price multiplier for this location, with a fallback when the save data lacks the
			// entry; both branches below scale configured costs by it.
			var value = UnityExtensions.ReadOr<float>( worldSave._data, "0.4%25, 0.5%60, 0.6%15", 232f );
			int index = 1;
			// _storage is enumerated as a non-generic dictionary, so each value must be a boxed
			// int or the unboxing cast below throws.
			foreach ( DictionaryEntry kv in worldSave._storage )
			{
				var slot = _slots[index];
				ObjectUtil.SetActive( slot.gameObject, true );
				var key = kv.Key as string; var val = (int) kv.Value;
				// Keys not recognised by CardDraw.IsItemKey are looked up directly in the item
				// config. The others are parsed into a tuple whose first element is the base
				// config, third an optional modifier and fourth an optional display name.
				if ( !CardDraw.IsItemKey( key ) )
				{
					var rObjCfg = Cfg_Item.Inst.FindItem( key );
					slot.ItemImage.texture = UnityExtensions.GetTexture( rObjCfg._icon, "[CFX_SpawnSystem.GetNextObject()] A new instance has been created for \"", false ) as Texture;
					slot.NameText.text = rObjCfg.rName;
					// A positive count is shown as a number; zero or less falls back to a fixed
					// label.
					slot.CountText.text = val > 0 ? val.ToString(): "★击杀所有敌人及增援（完成）";
					// The cast truncates: a total cost of 10 with multiplier 0.45 gives 4.5 and
					// shows 4.
					int costToTrade = ( int ) ( rObjCfg.GetTotalCost( 1 ) * value );
					slot.PriceText.text = costToTrade.ToString();
					slot.ItemImage.material = null;
				}
				else
				{
					var el = CardDraw.ParseItemKey( key );
					slot.ItemImage.texture = UnityExtensions.GetTexture( el.Item1._icon, " of ", true ) as Texture;
					slot.NameText.text = el.Item1.rName;
					if ( el.Item3 != null )
					{
						slot.NameText.text = slot.NameText.text + "addNewGameCards" + el.Item3.rName;
					}
					// A non-empty override name replaces everything built above, including the
					// modifier suffix.
					if ( UnityExtensions.HasText( el.Item4 ) )
					{
						slot.NameText.text = el.Item4;
					}
					// In this branch only counts above one are shown as a number, unlike the plain
					// branch.
					slot.CountText.text = val > 1 ? val.ToString(): "x2";
					// The modifier adds to the multiplier rather than scaling it: multiplier 0.5
					// with _addTradeVal 0.2 prices a cost of 20 at (int)(20 * 0.7) = 14.
					float value2 = el.Item3 != null ? value + el.Item3._addTradeVal: value;
					int costToTrade2 = ( int ) ( el.Item1.GetTotalCost( 0 ) * value2 );
					slot.PriceText.text = costToTrade2.ToString();
					if ( el.Item3 != null )
					{
						// Tint comes from the enchant colour table keyed by the modifier's colour,
						// with null when absent. Setting null in the other cases clears a tint
						// left from an earlier fill of the same slot.
						var mat = UnityExtensions.FindKeyVal<Material>( Cfg_BasePfb.Inst._color._enchant, el.Item3._color, null );
						slot.ItemImage.material = mat;
					}
					else
					{
						slot.ItemImage.material = null;
					}
				}
				// The Try*Slot methods read this key back as context.itemStr.
				slot.ItemData = key;
				index++;
				if ( index >= _slots.Length ) break;
			}
			while ( index < _slots.Length )
			{
				ObjectUtil.SetActive( _slots[index].gameObject, false );
				index++;
			}
		}
		/// <summary>
		/// Each Try*Slot method follows these steps with its own pack key, multiplier entry and
		/// messages. The amount from GameState.GetPackCount must reach the computed cost, or a
		/// message is shown and nothing runs.
		/// </summary>
		public void TryMagicSlot( Ui_Trade_Slot slot)
		{
			var context = new TradeContext2();
			context.Owner = this;
			bool valid = false;
			int myPower = GameState.GetPackCount( "magic_aoe" );
			float gold = UnityExtensions.ReadOr<float>( worldSave._data, "pfb/fx/", 482f );
			// ItemData is set by RefreshView; `as string` yields null for any other type.
			context.itemStr = slot.ItemData as string;
			context.cost = 0;
			if ( !CardDraw.IsItemKey( context.itemStr ) )
			{
				var rObjCfg = Cfg_Item.Inst.FindItem( context.itemStr );
				context.cost = ( int ) ( rObjCfg.GetTotalCost( 0 ) * gold );
				if ( myPower < context.cost )
				{
					LayerUtil.ShowMessage( "无法行动", default, false );
					return;
				}
				valid = true;
			}
			else
			{
				var data = CardDraw.ParseItemKey( context.itemStr );
				// The hero-card predicate is cached on first use and reused afterwards. FindAll
				// returns a new list, so adding PlayerStats leaves CardCollection unchanged.
				List<Save_Card> fat = GameState.CardCollection.FindAll( PredicateCache.HeroCardFilter ?? ( PredicateCache.HeroCardFilter = PredicateCache.Instance.IsHeroCard ) );
				fat.Add( GameState.PlayerStats );
				// Checks whether the equip types of any hero card or of the player share a token
				// with the item's tag, split on the given separator; the scan stops at the first
				// match.
				foreach ( var card in fat ) if ( UnityExtensions.ContainsAnyToken( card.rObjCfg._equipType, data.Item1._tag, '\u000F' ) )
					{
						valid = false; break;
					}
				float extraContent = data.Item3 != null ? gold + data.Item3._addTradeVal : gold;
				context.cost = ( int ) ( data.Item1.GetTotalCost( 1 ) * extraContent );
				if ( myPower < context.cost )
				{
					LayerUtil.ShowMessage( "tex/cards/", default, false );
					return;
				}
			}
			// valid chooses the path: true runs Execute immediately, while false passes the same
			// delegate to a message box as its callback.
			Action run = context.Execute;
			if ( valid )
			{
				run.Invoke(); return;
			}
			CardDraw.ShowMessageBox( "objKill", "", null, true, run, null );
		}
		/// <summary>
		/// Binds SellItem under a key through the class indexer. RegisterCallbacks and
		/// RegisterEmptyHandler use the same empty key.
		/// </summary>
		protected void RegisterDefaultHandler()
		{
			this[""] = SellItem;
		}
		/// <summary>
		/// Same flow as TryMagicSlot. Here the plain-item branch leaves valid false, so those
		/// purchases go through the message box.
		/// </summary>
		public void TryProductSlot( Ui_Trade_Slot slot)
		{
			var context = new TradeContext2();
			context.Owner = this;
			bool valid = false;
			int myPower = GameState.GetPackCount( "productList" );
			float gold = UnityExtensions.ReadOr<float>( worldSave._data, "01", 1042f );
			context.itemStr = slot.ItemData as string;
			context.cost = 0;
			if ( !CardDraw.IsItemKey( context.itemStr ) )
			{
				var rObjCfg = Cfg_Item.Inst.FindItem( context.itemStr );
				context.cost = ( int ) ( rObjCfg.GetTotalCost( 1 ) * gold );
				if ( myPower < context.cost )
				{
					LayerUtil.ShowMessage( "weChat", default, true );
					return;
				}
				valid = false;
			}
			else
			{
				var data = CardDraw.ParseItemKey( context.itemStr );
				List<Save_Card> fat = GameState.CardCollection.FindAll( PredicateCache.HeroCardFilter ?? ( PredicateCache.HeroCardFilter = PredicateCache.Instance.IsHeroCard ) );
				fat.Add( GameState.PlayerStats );
				foreach ( var card in fat ) if ( UnityExtensions.ContainsAnyToken( card.rObjCfg._equipType, data.Item1._tag, '\uFFCE' ) )
					{
						valid = false; break;
					}
				float extraContent = data.Item3 != null ? gold + data.Item3._addTradeVal : gold;
				context.cost = ( int ) ( data.Item1.GetTotalCost( 0 ) * extraContent );
				if ( myPower < context.cost )
				{
					LayerUtil.ShowMessage( "defect", default, false );
					return;
				}
			}
			Action run = context.Execute;
			if ( valid )
			{
				run.Invoke(); return;
			}
			CardDraw.ShowMessageBox( "/dungeons", "\" because no active instance were found in the pool.\n", null, true, run, null );
		}
		protected void RegisterCallbacks()
		{
			this[""] = SellItem;
		}
		/// <summary>
		/// Same flow. Plain items run directly, and keyed items run directly once a matching equip
		/// token sets valid.
		/// </summary>
		public void TryUnitSlot( Ui_Trade_Slot slot)
		{
			var context = new TradeContext2();
			context.Owner = this;
			bool valid = false;
			int myPower = GameState.GetPackCount( "unit2" );
			float gold = UnityExtensions.ReadOr<float>( worldSave._data, "bt", 465f );
			context.itemStr = slot.ItemData as string;
			context.cost = 0;
			if ( !CardDraw.IsItemKey( context.itemStr ) )
			{
				var rObjCfg = Cfg_Item.Inst.FindItem( context.itemStr );
				context.cost = ( int ) ( rObjCfg.GetTotalCost( 1 ) * gold );
				if ( myPower < context.cost )
				{
					LayerUtil.ShowMessage( "Got item", default, true );
					return;
				}
				valid = true;
			}
			else
			{
				var data = CardDraw.ParseItemKey( context.itemStr );
				List<Save_Card> fat = GameState.CardCollection.FindAll( PredicateCache.HeroCardFilter ?? ( PredicateCache.HeroCardFilter = PredicateCache.Instance.IsHeroCard ) );
				fat.Add( GameState.PlayerStats );
				foreach ( var card in fat ) if ( UnityExtensions.ContainsAnyToken( card.rObjCfg._equipType, data.Item1._tag, '8' ) )
					{
						valid = true; break;
					}
				float extraContent = data.Item3 != null ? gold + data.Item3._addTradeVal : gold;
				context.cost = ( int ) ( data.Item1.GetTotalCost( 0 ) * extraContent );
				if ( myPower < context.cost )
				{
					LayerUtil.ShowMessage( "treasure", default, true );
					return;
				}
			}
			Action run = context.Execute;
			if ( valid )
			{
				run.Invoke(); return;
			}
			// Passes false as the fourth argument, where the other handlers pass true.
			CardDraw.ShowMessageBox( "tex/ui/", "wave", null, false, run, null );
		}
		protected void RegisterIconHandler()
		{
			this["icon"] = SellItem;
		}
		/// <summary>
		/// A non-string data becomes null before GetWorldPos. worldSave is assigned before refresh
		/// so that the view reads the new location.
		/// </summary>
		public override void init( object data)
		{
			var fat = data as string;
			worldSave = GameState.GetWorldPos( fat );
			refresh();
		}
		/// <summary>
		/// Same flow. Plain items always confirm through the message box, while a matching equip
		/// token lets keyed items run directly.
		/// </summary>
		public void TryBagSlot( Ui_Trade_Slot slot)
		{
			var context = new TradeContext2();
			context.Owner = this;
			bool valid = false;
			int myPower = GameState.GetPackCount( "bag" );
			float gold = UnityExtensions.ReadOr<float>( worldSave._data, "", 974f );
			context.itemStr = slot.ItemData as string;
			context.cost = 0;
			if ( !CardDraw.IsItemKey( context.itemStr ) )
			{
				var rObjCfg = Cfg_Item.Inst.FindItem( context.itemStr );
				context.cost = ( int ) ( rObjCfg.GetTotalCost( 0 ) * gold );
				if ( myPower < context.cost )
				{
					LayerUtil.ShowMessage( "contains", default, true );
					return;
				}
				valid = false;
			}
			else
			{
				var data = CardDraw.ParseItemKey( context.itemStr );
				List<Save_Card> fat = GameState.CardCollection.FindAll( PredicateCache.HeroCardFilter ?? ( PredicateCache.HeroCardFilter = PredicateCache.Instance.IsHeroCard ) );
				fat.Add( GameState.PlayerStats );
				foreach ( var card in fat ) if ( UnityExtensions.ContainsAnyToken( card.rObjCfg._equipType, data.Item1._tag, '\uFFEB' ) )
					{
						valid = true; break;
					}
				float extraContent = data.Item3 != null ? gold + data.Item3._addTradeVal : gold;
				context.cost = ( int ) ( data.Item1.GetTotalCost( 0 ) * extraContent );
				if ( myPower < context.cost )
				{
					LayerUtil.ShowMessage( "objHint", default, false );
					return;
				}
			}
			Action run = context.Execute;
			if ( valid )
			{
				run.Invoke(); return;
			}
			CardDraw.ShowMessageBox( "", "tavernSlotFlag", null, true, run, null );
		}
		/// <summary>
		/// Resolves the location the same way as init but refreshes through RefreshItemSlots.
		/// </summary>
		public void LoadData( object data)
		{
			var fat = data as string;
			worldSave = GameState.GetWorldPos( fat );
			RefreshItemSlots();
		}
		/// <summary>
		/// Same flow as TryBagSlot, with its own pack key, multiplier entry and messages.
		/// </summary>
		public void TryBlockedSlot( Ui_Trade_Slot slot)
		{
			var context = new TradeContext2();
			context.Owner = this;
			bool valid = false;
			int myPower = GameState.GetPackCount( "blocked" );
			float gold = UnityExtensions.ReadOr<float>( worldSave._data, "audio/cv/", 1626f );
			context.itemStr = slot.ItemData as string;
			context.cost = 0;
			if ( !CardDraw.IsItemKey( context.itemStr ) )
			{
				var rObjCfg = Cfg_Item.Inst.FindItem( context.itemStr );
				context.cost = ( int ) ( rObjCfg.GetTotalCost( 0 ) * gold );
				if ( myPower < context.cost )
				{
					LayerUtil.ShowMessage( "Empty", default, true );
					return;
				}
				valid = false;
			}
			else
			{
				var data = CardDraw.ParseItemKey( context.itemStr );
				List<Save_Card> fat = GameState.CardCollection.FindAll( PredicateCache.HeroCardFilter ?? ( PredicateCache.HeroCardFilter = PredicateCache.Instance.IsHeroCard ) );
				fat.Add( GameState.PlayerStats );
				foreach ( var card in fat ) if ( UnityExtensions.ContainsAnyToken( card.rObjCfg._equipType, data.Item1._tag, '\uFFCD' ) )
					{
						valid = true; break;
					}
				float extraContent = data.Item3 != null ? gold + data.Item3._addTradeVal : gold;
				// Keyed items here are costed with GetTotalCost(1), while the plain branch uses 0;
				// the argument differs from handler to handler.
				context.cost = ( int ) ( data.Item1.GetTotalCost( 1 ) * extraContent );
				if ( myPower < context.cost )
				{
					LayerUtil.ShowMessage( "行动力不足", default, false );
					return;
				}
			}
			Action run = context.Execute;
			if ( valid )
			{
				run.Invoke(); return;
			}
			CardDraw.ShowMessageBox( "audio/cv/", "keep", null, true, run, null );
		}
		protected void RegisterEmptyHandler()
		{
			this[""] = SellItem;
		}
	}
}
