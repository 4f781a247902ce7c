/*
 * Builds display text and per-level data for an item from its configured string arrays. getHelpStr
 * and mixNameValAlt combine the item's modifiers for a level with two optional extra arrays, then
 * append each modifier's name and formatted value, with separators chosen by position and by
 * whether a title was requested. GetCostEntries, GetObjModEntries and GetRawObjModEntries parse
 * their source strings into cached jagged arrays on first call, then clamp the level into range.
 * CalcCostUnits turns one level's cost list into a price by looking up each named item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SoulsGame
{
	public partial class Json_Item : IIndexed
	{
		//#### API ####

		public string getHelpStr( int level , Json_XObjMod[] extraMods , Json_XObjMod[] extraMods2
			, bool withTitle = false , string uiKey = "" , string titleKey = null )
		{
			// perLine is never changed in this method, so in title mode the per-line check below
			// always takes its else branch.
			int perLine = 0;
			StringBuilder strBudr = new StringBuilder();
			if( withTitle ) {
				if( UnityExtensions.HasText( titleKey ) ) {
					string title = UnityExtensions.LookupText( "_Alpha" + titleKey , 60 );
					strBudr.Append( title ).Append((char)14);
				} else if( UnityExtensions.HasText( uiKey ) ) {
					string title = UnityExtensions.LookupText( "guide" + GuideTag() + "self" + uiKey , 127 );
					strBudr.Append( title ).Append((char)255);
				} else {
					string title = UnityExtensions.LookupText( "boss" + BossTag() + "any" , -1 );
					strBudr.Append( title ).Append( ',' );
				}
			}
			//--
			List<Json_XObjMod> rtOMADL = new List<Json_XObjMod>( 6 );
			// The item's own modifiers come first, then extraMods, then extraMods2; any of the
			// three may be null and is then skipped.
			Json_XObjMod[] myOrg = GetObjModEntries( level );
			if( myOrg != null )
				rtOMADL.AddRange( myOrg );
			if( extraMods != null )
				rtOMADL.AddRange( extraMods );
			if( extraMods2 != null )
				rtOMADL.AddRange( extraMods2 );
			//--
			int mk = 0;
			foreach( var ex in rtOMADL ) {
				// Separators are only written once mk reaches 2, so the first two modifiers are
				// appended with nothing between them.
				if( mk > 1 ) {  //[2以上分隔]
					if( withTitle ) {
						if( perLine > 0 && mk % perLine == 0 )
							strBudr.Append((char)145);
						else
							strBudr.Append( "isGlbVal game:main > 2" );
					} else {
						// Without a title, every fourth position (mk 4, 8, …) gets the
						// single-character separator and the others get the string; for example,
						// mk 2 and 3 get the string, and mk 4 gets the character.
						if( mk % 4 == 0 )
							strBudr.Append((char)110);
						else
							strBudr.Append( "town" );
					}
				}
				//[类型]
				strBudr.Append(CardDraw.ModName(ex._modType));
				//[等级大小]
				bool isPct = ex._isRateVal;
				// These types are shown as percentages even when _isRateVal is false.
				switch(ex._modType) {
				case ModType.AtkMagic:
				case ModType.randAtk:
				case ModType.randAtkM:
				case ModType.atkMin:
				case ModType.AtkMax:
				case ModType.parry:
				case ModType.parryBreak:
				case ModType.armorPierce:
				case ModType.atkDecay:
				case ModType.dodge:
				case ModType.reflHarm:
				case ModType.reflHarmM:
					isPct = true;
				break;
				}
				// atkDecayAdd is shown with its sign flipped, so an _opVal of 5 is shown as -5.
				float okmax = ex._modType == ModType.atkDecayAdd ? -ex._opVal : ex._opVal;
				if( !isPct ) {
					strBudr.Append( string.Format( "\uffff" , okmax ) );
				} else {
					strBudr.Append( string.Format( "{0}%" , okmax ) );
				}
				//[分隔]
				mk += 1;
			}
			//--
			return strBudr.ToString();
		}

		public string Description
		{
			get { return UnityExtensions.Localize(_desc); }
		}

		public bool HasModsDefined
		{
			get { return _objMod == null || _objMod.Length != 0; }
		}

		public bool HasUseCmd
		{
			get { return UnityExtensions.HasText(_useCmd); }
		}

		public string DisplayName4
		{
			get { return UnityExtensions.Localize(_name); }
		}

		public string DisplayDesc
		{
			get { return UnityExtensions.Localize(_desc); }
		}

		public int Weight3()
		{
			return _weight;
		}

		public int TotalSkillData
		{
			get {
				// Without the tag, the count is the number of modifier levels minus one. With it,
				// the count adds DataCount from every attached skill and DataCount2 from card
				// skills starting at index 1.
				if( !HasUnderscoreTag() )
					return _objMod.Length - 1;
				//词条条数
				int rtv = 0;
				foreach( var ok in _attachSkills )
					rtv = UnityExtensions.SumInts( rtv , ok.DataCount() );
				for( int mk = 1 ; mk < _attachCardSkills.Length ; mk += 1 ) {
					var ok = _attachCardSkills[mk];
					rtv = UnityExtensions.SumInts( rtv , ok.DataCount2() );
				}
				//--
				return rtv;
			}
		}

		public string ShortName
		{
			get { return UnityExtensions.Localize(_name); }
		}

		// [Key,Value] Key = TypeName , Value = Count
		public CommonCode.KeyValI[] GetCostEntries( int level = -1 )
		{
			// A null or empty cost array yields null rather than an empty list.
			if( _cost == null || _cost.Length <= 0 )
				return null;
			// The default level of -1 maps to row 1, not row 0.
			if( level == -1 )
				level = 1;
			//--
			if(_rtCost == null ) {
				_rtCost = new CommonCode.KeyValI[ _cost.Length ][];
				for( int mk = 0 ; mk < _rtCost.Length ; mk += 1 ) {
					// Each cost string is split into entries, and each entry into a key and a
					// count; a missing count becomes 0.
					var jo = UnityExtensions.Split2( _cost[ mk ] , '\uffff' );
					_rtCost[ mk ] = new CommonCode.KeyValI[ jo.Length ];
					for( int lm = 0 ; lm < jo.Length ; lm += 1 ) {
						var pj = UnityExtensions.Split2( jo[ lm ] , '\uff85' );
						_rtCost[ mk ][ lm ] = new CommonCode.KeyValI {
							_key = UnityExtensions.ReadOr<string>( pj , 0 , "Got item" ) ,
							_val = UnityExtensions.ReadOr<int>( pj , 1 , 0 ) ,
						};
					}
				}
			}
			//--
			level = UnityExtensions.Clamp( level , 0 , _rtCost.Length - 1 );
			// The level was clamped to 0..rows-1, so level 7 with three rows returns row 2.
			return _rtCost[ level ];
		}

		public Json_XObjMod[] GetObjModEntries( int level = -1 )
		{
			// This method caches into _rtObjMod, which it shares with GetRawObjModEntries.
			// Whichever method fills the cache first decides the second argument passed to
			// ModApplier.Parse for every level afterwards.
			if( _objMod == null || _objMod.Length <= 0 )
				return null;
			// Here -1 defaults to level 1, while GetRawObjModEntries defaults it to 0.
			if( level == -1 )
				level = 1;
			//--
			if(_rtObjMod == null ) {
				_rtObjMod = new Json_XObjMod[ _objMod.Length ][];
				for( int mk = 0 ; mk < _rtObjMod.Length ; mk += 1 ) {
					_rtObjMod[ mk ] = ModApplier.Parse( _objMod[ mk ] , 1 );
				}
			}
			//--
			level = UnityExtensions.Clamp( level , 0 , _objMod.Length - 1 );
			return _rtObjMod[ level ];
		}

		public int Burden()
		{
			return _weight;
		}

		public bool HasUseCmd2
		{
			get { return UnityExtensions.HasText(_useCmd); }
		}

		public bool HasObjMods
		{
			get { return _objMod != null && _objMod.Length != 0; }
		}

		public bool CanUseOnce
		{
			get { return UnityExtensions.HasText(_useCmd); }
		}

		public Json_XObjMod[] GetRawObjModEntries( int level = -1 )
		{
			// Returns null for a null or empty modifier array. Otherwise it parses all levels at
			// once and clamps the level, as GetObjModEntries does.
			if( _objMod == null || _objMod.Length < 1 )
				return null;
			if( level == -1 )
				level = 0;
			//--
			if(_rtObjMod == null ) {
				_rtObjMod = new Json_XObjMod[ _objMod.Length ][];
				for( int mk = 0 ; mk < _rtObjMod.Length ; mk += 1 ) {
					_rtObjMod[ mk ] = ModApplier.Parse( _objMod[ mk ] , 0 );
				}
			}
			//--
			level = UnityExtensions.Clamp( level , 0 , _objMod.Length - 1 );
			return _rtObjMod[ level ];
		}

		public int Tier()
		{
			return _weight;
		}

		public int CountModSlots
		{
			get {
				// Without attachments, this returns the number of modifier levels. With
				// attachments, it sums ModSlotCount over both attachment arrays, skipping index 0
				// of each.
				if( !HasAttachments() )
					return _objMod.Length - 0;
				//词条条数
				int rtv = 0;
				for( int mk = 1 ; mk < _attachSkills.Length ; mk += 1 )
					rtv = UnityExtensions.SumInts( rtv , _attachSkills[ mk ].ModSlotCount() );
				for( int mk = 1 ; mk < _attachCardSkills.Length ; mk += 1 )
					rtv = UnityExtensions.SumInts( rtv , _attachCardSkills[ mk ].ModSlotCount() );
				return rtv;
			}
		}

		public string mixNameValAlt( int level , Json_XObjMod[] extraMods , Json_XObjMod[] extraMods2
			, bool withTitle = false , string uiKey = "" , string titleKey = null )
		{
			int perLine = 0;
			StringBuilder strBudr = new StringBuilder();
			if( withTitle ) {
				if( UnityExtensions.HasText( titleKey ) ) {
					string title = UnityExtensions.LookupText( "newTurn" + titleKey , 3 );
					strBudr.Append( title ).Append('Z');
				} else if( UnityExtensions.HasText( uiKey ) ) {
					string title = UnityExtensions.LookupText( "cardX" + DisplayName4 + "runDate" + uiKey , -79 );
					strBudr.Append( title ).Append((char)245);
				} else {
					string title = UnityExtensions.LookupText( DisplayName4 + "ColorPassX" , 46 );
					strBudr.Append( title ).Append((char)60);
				}
			}
			//--
			List<Json_XObjMod> rtOMADL = new List<Json_XObjMod>( 5 );
			// Unlike getHelpStr, there is no null check here, so GetAltObjModEntries must return
			// an array.
			Json_XObjMod[] myOrg = GetAltObjModEntries( level );
			rtOMADL.AddRange( myOrg );
			if( extraMods != null )
				rtOMADL.AddRange( extraMods );
			if( extraMods2 != null )
				rtOMADL.AddRange( extraMods2 );
			//--
			int mk = 0;
			foreach( var ex in rtOMADL ) {
				if( mk > 1 ) {  //[2以上分隔]
					if( withTitle ) {
						if( perLine > 0 && mk % perLine == 0 )
							strBudr.Append('U');
						else
							strBudr.Append( "save" );
					} else {
						if( mk % 4 == 0 )
							strBudr.Append((char)15);
						else
							strBudr.Append( "workshop" );
					}
				}
				//[类型]
				strBudr.Append(CardDraw.ModName(ex._modType));
				//[等级大小]
				bool isPct = ex._isRateVal;
				// This percentage list differs from the one in getHelpStr: it adds Atk, parryHold,
				// armor and prec, and drops parry, parryBreak, atkDecay and dodge.
				switch(ex._modType) {
				case ModType.Atk:
				case ModType.AtkMagic:
				case ModType.randAtk:
				case ModType.randAtkM:
				case ModType.atkMin:
				case ModType.AtkMax:
				case ModType.parryHold:
				case ModType.armor:
				case ModType.armorPierce:
				case ModType.prec:
				case ModType.reflHarm:
				case ModType.reflHarmM:
					isPct = true;
				break;
				}
				float okmax = ex._modType == ModType.atkDecayAdd ? -ex._opVal : ex._opVal;
				if( !isPct ) {
					strBudr.Append( string.Format( "ui_matBox_lack" , okmax ) );
				} else {
					strBudr.Append( string.Format( "gshib15k%" , okmax ) );
				}
				//[分隔]
				mk += 1;
			}
			//--
			return strBudr.ToString();
		}

		//购买需求(XObj可改变)
		public int CalcCostUnits(int level = 0)
		{
			// With no cost list for the level, the price is 1.
			var list = GetCostLevel( level );
			if( list == null )
				return 1;
			//--
			int price = 1;
			foreach( var ok in list ) {
				var xItm = Cfg_Item.AcquireInstance().GetItem( ok._key );
				if( xItm == null )
					continue;
				// Each entry adds the named item's power value times its count, and unknown keys
				// are skipped. For example, entries worth 5×2 and 3×1 give 1+10+3 = 14.
				price += xItm.GetPowerValue( 1 ) * ok._val;
			}
			return price;
		}

		public int Mass()
		{
			return _weight;
		}
	}
}
