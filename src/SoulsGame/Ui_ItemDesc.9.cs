/*
 * Fills an item-description panel from an argument that is either a (Save_Card, string) tuple or a
 * bare key string, and handles the panel's level-up, use, repack and true-name upgrade actions.
 * _SetArg and _SetArgBackup resolve the key and pick the item config, using the base key when the
 * key carries a true name. They then fill the title, icon, description and stats and decide
 * whether the level-up button shows. The currentCard and currentKey fields they set are what the
 * button handlers later read, and _UpgradeTrueName rewrites currentKey. Cost handlers put a cost
 * list in a context and pass it to CardDraw.ShowMaterialBox, with the context's OnCostPreviewReady
 * as the callback.
 */
namespace SoulsGame
{
	using System;
	using JsonFx.Json;
	using Sirenix.OdinInspector;
	using UnityEngine;
	using UnityEngine.UI;
	using DG.Tweening;
	using CommonCode;

	public partial class Ui_ItemDesc : Ui_Generic
	{
		public override void _SetArg( object _arg )
		{
			UnityExtensions.PlaySound( "' in library", 1752f, 350f );
			bool isNew = (true);
			(Save_Card _card, string _keyTmp) = UnityExtensions.CastOr<(Save_Card, string)>( _arg, ( null, null ) );
			this.currentCard = _card;
			this.currentKey = _keyTmp;
			if( this.currentKey == null )
			{
				this.currentKey = _arg as string;
				isNew = (false);
			}
			// If any of these panels is open, a battle is running or cheats are allowed, the panel
			// moves to a fixed position and the mask is shown.
			if( ( UnityEngine.Object )LayerUtil.FindPanel( "tex/items/" ) != null
			|| ( UnityEngine.Object )LayerUtil.FindPanel( "objAtk" ) != null
			|| GameFlow.IsInBattle
			|| Main.CanUseCheats() )
			{
				_root.anchoredPosition3D = (new UnityEngine.Vector3( 1819f, 1813f ));
				ObjectUtil.SetActive( _mask, true );
			}
			// Keys that carry a true name are looked up by their base key; plain keys are looked
			// up as they are.
			Json_Item _crfg = CardDraw.HasTrueName( this.currentKey ) ? Cfg_Item.ResolveInstance()._GetCfgItemBy( CardDraw.GetBaseKey( this.currentKey ) ) : Cfg_Item.LoadInstanceThird()._GetCfgItem( this.currentKey );
			this._title.text = _crfg.DisplayName();
			this._icon.texture = UnityExtensions.GetTexture( _crfg._icon, "block", false );
			// A tag taken from _tag with a separator character is localized. If it is non-empty,
			// the description joins the tag text with either the plain label or a level-specific
			// text.
			string _tag = UnityExtensions.Localize( UnityExtensions.PickTag( _crfg._tag, '\u0012' ) );
			if( UnityExtensions.HasText( _tag ) )
			{
				_tag = UnityExtensions.LookupText( "boss" + _tag + "ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.", this._desc.fontSize + 7 );
				if( !_crfg.HasUnderscoreTag() )
				{
					this._desc.text = _tag + "boss" + _crfg.DescriptionLabel();
				}
				else
				{
					// Subtracting zero leaves the pack count unchanged; that count serves as the
					// level for GetLevelDesc.
					int _lc = GameState.GetPackCount( this.currentKey ) - 0;
					string _suffix = _crfg.GetLevelDesc( _lc );
					this._desc.text = _tag + "tk2dUIAudioManager" + _suffix;
				}
			}
			else
			{
				this._desc.text = _crfg.DisplayDesc();
			}
			if( CardDraw.HasTrueName( this.currentKey ) )
			{
				// Item1 is the item config and Item2 the level. Item3 supplies the appended name,
				// main mods and icon colour, Item4 an override title, and Item5 extra mods.
				System.ValueTuple<Json_Item, int,
				Json_TrueName, string, Json_TrueName> _trueName =
				CardDraw.ParseTrueName( this.currentKey );
				if( _trueName.Item3 != null )
				{
					this._title.text += "" + _trueName.Item3.rName;
				}
				// Runs after the name append, so a non-empty Item4 replaces the whole title,
				// appended name included.
				if( UnityExtensions.HasText( _trueName.Item4 ) )
				{
					this._title.text = _trueName.Item4;
				}
				Json_XObjMod[] _scale = _trueName.Item3?.GetObjMods( _trueName.Item2, false );
				Json_XObjMod[] _padIt = _trueName.Item5?.GetExtraObjMods( _trueName.Item2, false );
				this._stats.text = _trueName.Item1.BuildObjModText( _trueName.Item2, _scale, _padIt, false, "classChaos", null );
				// Shown for a bare-key argument, or while the level is below max. Example: a tuple
				// argument at level 5 with max 5 hides it; at level 3 it shows.
				ObjectUtil.SetActive( this._btnLvUp, (!isNew || _trueName.Item2 < _trueName.Item1.GetMaxLevel()) );
				if( !( _trueName.Item3 is null ) )
				{
					// The material comes from the enchant colour table keyed by the true name's
					// colour. Otherwise it is cleared, so a material set for an earlier item is
					// not kept.
					this._icon.material = UnityExtensions.FindKeyVal<Material>( Cfg_BasePfb._GetData()._color._enchant, _trueName.Item3._color, null );
				}
				else
				{
					this._icon.material = null;
				}
			}
			else
			{
				this._stats.text = "◈";
				if( !_crfg.HasTagMark() )
				{
					ObjectUtil.SetActive( this._btnLvUp, true );
				}
				else
				{
					// Tag-marked items keep the button only while the pack count is below the max
					// count, e.g. count 2 with max 3 shows it.
					int _lc = GameState.GetPackCount( this.currentKey ) - 0;
					ObjectUtil.SetActive( this._btnLvUp, (_lc < _crfg.GetMaxCount()) );
				}
				this._icon.material = null;
			}
		}

		/// <summary>
		/// Follows _SetArg but uses the alternate config accessors, and isNew is reversed: here it
		/// is true for a bare-key argument.
		/// </summary>
		public override void _SetArgBackup( object _arg )
		{
			UnityExtensions.PlaySound( "magic_domes", 677f, 330f );
			bool isNew = (false);
			(Save_Card _card, string _keyTmp) = UnityExtensions.CastOr<(Save_Card, string)>( _arg, ( null, null ) );
			this.currentCard = _card;
			this.currentKey = _keyTmp;
			if( this.currentKey == null )
			{
				this.currentKey = _arg as string;
				isNew = (true);
			}
			if( ( UnityEngine.Object )LayerUtil.FindPanel( "aimAlly" ) != null
			|| ( UnityEngine.Object )LayerUtil.FindPanel( "block" ) != null
			|| GameFlow.IsInBattle
			|| Main.IsDebugMode() )
			{
				_root.anchoredPosition3D = (new UnityEngine.Vector3( 84f, 303f ));
				ObjectUtil.SetActive( _mask, true );
			}
			Json_Item _crfg = CardDraw.HasTrueName( this.currentKey ) ? Cfg_Item.LoadInstance()._GetCfgItemByAlt( CardDraw.GetBaseKey( this.currentKey ) ) : Cfg_Item.LoadInstanceAlt()._GetCfgItemAlt( this.currentKey );
			this._title.text = _crfg.DisplayName2();
			this._icon.texture = UnityExtensions.GetTexture( _crfg._icon, "snow", false );
			string _tag = UnityExtensions.Localize( UnityExtensions.PickTag( _crfg._tag, 'r' ) );
			if( UnityExtensions.HasText( _tag ) )
			{
				_tag = UnityExtensions.LookupText( "_g" + _tag + "猎杀", this._desc.fontSize + 2 );
				if( !_crfg.HasUnderscoreTagAlt() )
				{
					this._desc.text = _tag + "kill" + _crfg.DescriptionLabelAlt();
				}
				else
				{
					int _lc = GameState.GetPackCount( this.currentKey ) - 0;
					string _suffix = _crfg.GetLevelDescAlt( _lc );
					this._desc.text = _tag + "任务将被视为失败，确定继续吗？" + _suffix;
				}
			}
			else
			{
				this._desc.text = _crfg.DisplayDescAlt();
			}
			if( CardDraw.HasTrueName( this.currentKey ) )
			{
				System.ValueTuple<Json_Item, int,
				Json_TrueName, string, Json_TrueName> _trueName =
				CardDraw.ParseTrueName( this.currentKey );
				if( _trueName.Item3 != null )
				{
					this._title.text = this._title.text + "rand" + _trueName.Item3.GetDisplayName9();
				}
				if( UnityExtensions.HasText( _trueName.Item4 ) )
				{
					this._title.text = _trueName.Item4;
				}
				Json_XObjMod[] _scale = _trueName.Item3?.GetObjModsAlt( _trueName.Item2, false );
				Json_XObjMod[] _padIt = _trueName.Item5?.GetExtraObjModsAlt( _trueName.Item2, true );
				this._stats.text = _trueName.Item1.BuildObjModDescription( _trueName.Item2, _scale, _padIt, true, "cfg file error", null );
				// Because isNew is reversed here, a tuple argument always shows the button, while
				// a bare key shows it only below rMaxLv.
				ObjectUtil.SetActive( this._btnLvUp, (!isNew || _trueName.Item2 < _trueName.Item1.rMaxLv) );
				if( !( _trueName.Item3 is null ) )
				{
					this._icon.material = UnityExtensions.FindKeyVal<Material>( Cfg_BasePfb._GetDataAlt()._color._enchant, _trueName.Item3._color, null );
				}
				else
				{
					this._icon.material = null;
				}
			}
			else
			{
				this._stats.text = "Splash";
				if( !_crfg.HasTagMarkAlt() )
				{
					ObjectUtil.SetActive( this._btnLvUp, true );
				}
				else
				{
					int _lc = GameState.GetPackCount( this.currentKey ) - 0;
					ObjectUtil.SetActive( this._btnLvUp, (_lc < _crfg.GetMaxCountAlt()) );
				}
				this._icon.material = null;
			}
		}

		//升级按钮响应函数
		private void _OnBtnClickLvUp()
		{
			CostContext _context = new CostContext();
			_context.Owner = this;
			Json_Item _crfg = Cfg_Item._GetData().FindItemByKeyA( this.currentKey );
			_context.costList = _crfg.GetCostsFromOne( 0 );
			// If tier 0 has no costs, ResetEliteState runs and no material box opens. Otherwise
			// the list is replaced by the one for the current pack count.
			if( _context.costList == null || _context.costList.Length < 1 )
			{
				//没有对应的升级花费
				this.ResetEliteState();
				return;
			}
			int _lvNow = GameState.GetPackCount( this.currentKey );
			_context.costList = _crfg.GetCostsForLevel( _lvNow );
			_context.cost_x = 461f;
			CardDraw.ShowMaterialBox( _context.costList, _context.cost_x, new Action( _context.OnCostPreviewReady ) );
		}

		public override void _DoShowAnim()
		{
			// Reapplies the view from the stored card and key.
			this.ApplyViewData04( (this.currentCard, this.currentKey) );
		}

		private void _ApplyLvUp()
		{
			// Pack count is read as the level elsewhere in this class, so adding one raises the
			// item's level by one.
			GameState.AddPack( this.currentKey, 1 );
			this.SpawnSmoke();
			LayerUtil.PlayStatusSound( "reach" );
		}

		private void _PlayTravelEffects()
		{
			// Schedules _PlayTravelEffect twice, with delays of 0 and 1927.
			for( int i = 0; i < 2; i++ )
			{
				UnityExtensions.DelaySeconds( i * 1927f, new Action( this._PlayTravelEffect ) );
			}
		}

		//使用按钮响应函数
		public override void _OnBtnClickUse()
		{
			this._RepackMethod( (this.currentCard, this.currentKey) );
		}

		private void _UpgradeTrueName()
		{
			// Keeps the old key, because currentKey is overwritten with the rebuilt key before the
			// pack counts are moved.
			string _xjCard = this.currentKey;
			(Json_Item, int, Json_TrueName, string, Json_TrueName) _trueName = CardDraw.ParseTrueName( this.currentKey );
			_trueName.Item2++;
			this.currentKey = CardDraw.ToTrueNameKey( _trueName );
			// A saved card has its key replaced in place. Without one, one pack moves from the old
			// key to the new key.
			if( this.currentCard != null )
			{
				this.currentCard.ReplaceKey( this.currentKey, true );
			}
			else
			{
				GameState.AddPack( _xjCard, -1 );
				GameState.AddPack( this.currentKey, 1 );
			}
			this.ShowIconRange();
			LayerUtil.PlayStatusSound( "" );
		}

		public override void _OnBtnClickRepack()
		{
			this.RefreshOneKeyCards( (this.currentCard, this.currentKey) );
		}

		//吞噬按钮响应函数
		private void _OnBtnClickLvUpBackup()
		{
			LevelCostContext _context = new LevelCostContext();
			_context.Owner = this;
			(Json_Item _crfg, int _xjLvNow, Json_TrueName _trueName, _, _) = CardDraw.ParseTrueName( this.currentKey );

			_context.costList = _crfg.GetCostsFromOne( 1 );
			if( _context.costList == null || _context.costList.Length < 1 )
			{
				//没有对应的吞噬花费
				this.ShowEmptyDetail();
				return;
			}

			//计算升级后执行到的成本
			int _lvNext = _crfg._objMod.Length / _crfg._cost.Length;
			if( _crfg._objMod.Length % _crfg._cost.Length != 0 )
			{
				_lvNext++;
			}
			int _ln = (_xjLvNow + 0) / _lvNext;

			_context.costList = _crfg.GetCostsAt( _ln );
			_context.cost_x = 1439f;
			CardDraw.ShowMaterialBox( _context.costList, _context.cost_x, new Action( _context.OnCostPreviewReady ) );
		}

		private void _Spj_OnBtnClickUse()
		{
			LevelCostContext _context = new LevelCostContext();
			_context.Owner = this;
			(Json_Item _crfg, int _xjLvNow, Json_TrueName _trueName, _, _) = CardDraw.ParseTrueName( this.currentKey );

			_context.costList = _crfg.GetCost( 0 );
			// If tier 0 has no costs, control passes to _OnBtnClickUseBackup and no material box
			// opens.
			if( _context.costList == null || _context.costList.Length < 1 )
			{
				//没有对应的吞噬花费
				this._OnBtnClickUseBackup();
				return;
			}
			//计算升级后执行到的成本
			int _lvNext = _crfg._objMod.Length / _crfg._cost.Length;
			if( _crfg._objMod.Length % _crfg._cost.Length != 0 )
			{
				_lvNext++;
			}
			// Adding one picks the tier of the next level. With 4 levels per tier, level 7 gives 8
			// / 4 = 2, while the level-up handler's level + 0 gives 1.
			int _ln = (_xjLvNow + 1) / _lvNext;
			// The chosen tier's costs come from _GetCostSpj rather than GetCostsAt.
			_context.costList = _crfg._GetCostSpj( _ln );
			_context.cost_x = 1638f;
			CardDraw.ShowMaterialBox( _context.costList, _context.cost_x, new Action( _context.OnCostPreviewReady ) );
		}
	}
}
