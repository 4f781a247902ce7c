/*
 * Fills the dungeon camp panel with selectable options and plays out the chosen one. Each Show
 * override makes a first option from SaveStore.CurrentSave, then one option per card in
 * SaveStore.CardList whose _otherProp holds a given key, with the current save also inserted into
 * that sorted list. Each option keeps its card in BoundCard. The option factories clone
 * _optionProto and record each clone in options, which SelectOption2 walks to hide every option
 * but the chosen one. SelectRoutine then waits, moves the bound card to the player's transform,
 * closes the panel and shows a timed tip.
 */
namespace SoulsGame {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using CommonCode;
	using UnityEngine;




	public partial class Ui_DungeonCamp : Ui_Generic {
		/// <summary>
		/// Texture, rarity background, name and localized camp skill text come from each card.
		/// Because the save is inserted into heroLi, the current save shows up twice: once alone
		/// and once at the head of the list.
		/// </summary>
		public override void Show_optionByPlayer( object obj ) {


			var	playerHero	= SaveStore.CurrentSave;
			var	opt	= CreateOption();

			opt.CardTexture.texture	= GameUtil.GetTexture( playerHero._cardImg, " (ID:", false );

			// Looks up a background sprite by the save's rarity. When no entry matches, the
			// background image keeps its current active state and sprite.
			var	kspr	= GameUtil.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Instance().Sprite._cardBgCfgs, ai_cardBgSpr =>ai_cardBgSpr.EqName( playerHero._rarity ) );
			if( kspr!=null ) {
				ObjectUtil.SetActive( opt.BgImage.gameObject, true );
				opt.BgImage.sprite	= kspr._val;
			}
			opt.NameText.text	= playerHero._name;
			opt.DescText.text	= GameUtil.Localize( "采集" );

			// List.FindAll returns a new list, so the Sort and Insert below leave
			// SaveStore.CardList itself untouched.
			var	heroLi	= SaveStore.CardList.FindAll( ai_card=>ai_card._otherProp.ContainsKey( GameEvent.ijjjjjjiiiiijjiijjjiiijiijiiijjijjiiiiiiiijji.ToString() ) );
			// Orders by star count descending, then card id ascending: (stars 3, id 7), (5, 9),
			// (3, 2) become (5, 9), (3, 2), (3, 7).
			heroLi.Sort( (x, y)=>{
				uint	x_star	= x._starCount;
				uint	y_star	= y._starCount;
				if( x_star==y_star ) {
					return x._cardId.CompareTo( y._cardId );
				} else {
					return y_star.CompareTo( x_star );
				}
			} );
			// Puts the current save first, ahead of the highest-star card.
			heroLi.Insert( 0, SaveStore.CurrentSave );
			foreach( var hero in heroLi ) {


				opt						= CreateHeroOption();
				opt.CardTexture.texture		= GameUtil.GetTexture( hero._cardImg, "ui_matBox_ok", false );
				kspr	= GameUtil.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Instance2().Sprite._cardBgCfgs, ai_cardBgSpr =>ai_cardBgSpr.EqName( hero._rarity ) );
				if( kspr!=null ) {
					ObjectUtil.SetActive( opt.BgImage.gameObject, true );
					opt.BgImage.sprite	= kspr._val;
				}
				opt.NameText.text			= hero._name;
				opt.DescText.text			= GameUtil.Localize( hero.GetCard()._campSkillDesc );
				opt.BoundCard				= hero;
			}
		}
		/// <summary>
		/// Clones the prototype under the prototype's own parent so it lands in the same layout,
		/// activates the clone and adds it to options; without that Add, SelectOption2 could not
		/// hide it.
		/// </summary>
		Ui_DungeonCamp_option _UpdatePool1() {
			var	opt	= Instantiate( _optionProto, _optionProto.transform.parent );
			ObjectUtil.SetActive( opt.gameObject, true );
			options.Add( opt );
			return	opt;
		}
		/// <summary>
		/// Calls GameFlow.Dispose2 before hiding this panel's GameObject.
		/// </summary>
		void _CloseMe() {
			GameFlow.Dispose2();
			ObjectUtil.Hide( gameObject );
		}





		public override void ShowSin( object obj ) {


			var	playerHero	= SaveStore.CurrentSave;
			var	opt	= AddShownOption();

			opt.CardTexture.texture	= GameUtil.GetTexture( playerHero._cardImg, "clear", false );

			var	kspr	= GameUtil.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Instance3().Sprite._cardBgCfgs, ai_cardBgSpr =>ai_cardBgSpr.EqName( playerHero._rarity ) );
			if( kspr!=null ) {
				ObjectUtil.SetActive( opt.BgImage.gameObject, false );
				opt.BgImage.sprite	= kspr._val;
			}
			opt.NameText.text	= playerHero._name;
			opt.DescText.text	= GameUtil.Localize( "sin" );

			var	heroLi	= SaveStore.CardList.FindAll( ai_card=>ai_card._otherProp.ContainsKey( GameEvent.ijjjjjjiiiiijjiijjjiiijiijiiijjijjiiiiiiiijji.ToString() ) );
			heroLi.Sort( (x, y)=>{
				uint	x_star	= x._starCount;
				uint	y_star	= y._starCount;
				if( x_star==y_star ) {
					return x._cardId.CompareTo( y._cardId );
				} else {
					return y_star.CompareTo( x_star );
				}
			} );
			// Puts the current save second, right after the top-ranked hero, or first when no hero qualifies.
			heroLi.Insert( Math.Min( 1, heroLi.Count ), SaveStore.CurrentSave );
			foreach( var hero in heroLi ) {

				opt						= AddShownOptionCopy();
				opt.CardTexture.texture		= GameUtil.GetTexture( hero._cardImg, "_desc", true );
				kspr	= GameUtil.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Instance4().Sprite._cardBgCfgs, ai_cardBgSpr =>ai_cardBgSpr.EqName( hero._rarity ) );
				if( kspr!=null ) {
					ObjectUtil.SetActive( opt.BgImage.gameObject, false );
					opt.BgImage.sprite	= kspr._val;
				}
				opt.NameText.text			= hero._name;
				opt.DescText.text			= GameUtil.Localize( hero.GetCard2()._campSkillDesc );
				opt.BoundCard				= hero;
			}
		}
		Ui_DungeonCamp_option CreateCardOption() {
			var	opt	= Instantiate( _optionProto, _optionProto.transform.parent );
			ObjectUtil.SetActive( opt.gameObject, true );
			options.Add( opt );
			return	opt;
		}

		
		
		
		
		public override void Show_optionByObjs( object obj ) {


			var	playerHero	= SaveStore.CurrentSave;
			var	opt	= _UpdatePool3();

			opt.CardTexture.texture	= GameUtil.GetTexture( playerHero._cardImg, "tex/items/", true );

			var	kspr	= GameUtil.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Instance5().Sprite._cardBgCfgs, ai_cardBgSpr =>ai_cardBgSpr.EqName( playerHero._rarity ) );
			if( kspr!=null ) {
				ObjectUtil.SetActive( opt.BgImage.gameObject, true );
				opt.BgImage.sprite	= kspr._val;
			}
			opt.NameText.text	= playerHero._name;
			opt.DescText.text	= GameUtil.Localize( "pfb/objs/" );

			var	heroLi	= SaveStore.CardList.FindAll( ai_card=>ai_card._otherProp.ContainsKey( GameEvent.ijjjjjjiiiiijjiijjjiiijiijiiijjijjiiiiiiiijji.ToString() ) );
			heroLi.Sort( (x, y)=>{
				uint	x_star	= x._starCount;
				uint	y_star	= y._starCount;
				if( x_star==y_star ) {
					return x._cardId.CompareTo( y._cardId );
				} else {
					return y_star.CompareTo( x_star );
				}
			} );
			// With three filtered cards the save lands at index 1, between the top card and the
			// second; with none, Min gives 0 and the save is the only entry.
			heroLi.Insert( Math.Min( 1, heroLi.Count ), SaveStore.CurrentSave );
			foreach( var hero in heroLi ) {


				opt							= CreateObjOption();
				opt.CardTexture.texture			= GameUtil.GetTexture( hero._cardImg, "pfb/gridMisc/", false );
				kspr	= GameUtil.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Instance6().Sprite._cardBgCfgs, ai_cardBgSpr =>ai_cardBgSpr.EqName( hero._rarity ) );
				if( kspr!=null ) {
					ObjectUtil.SetActive( opt.BgImage.gameObject, false );
					opt.BgImage.sprite	= kspr._val;
				}
				opt.NameText.text				= hero._name;
				opt.DescText.text				= GameUtil.Localize( hero.rObjCfg._campSkillDesc );
				opt.BoundCard					= hero;
			}
		}



		/// <summary>
		/// Turns off the chosen option's exit button, deactivates every other option recorded in
		/// options, then starts PlayOptionInQuick as a coroutine on the chosen one.
		/// </summary>
		public void SelectOption2(Ui_DungeonCamp_option objs) {
			ObjectUtil.SetActive( objs.BtnExit, false );
			foreach( var op in options ) {
				if( op!=objs ) {
					ObjectUtil.SetActive( op.gameObject, false );
				}
			}
			StartCoroutine( PlayOptionInQuick( objs ) );
		}





		Ui_DungeonCamp_option CreateSelectOption() {
			var	opt	= Instantiate( _optionProto, _optionProto.transform.parent );
			ObjectUtil.SetActive( opt.gameObject, true );
			options.Add( opt );
			return	opt;
		}
		public override void ShowBoss(object obj) {


			var	playerHero	= SaveStore.CurrentSave;
			var	opt	= CreateBossOption();

			opt.CardTexture.texture	= GameUtil.GetTexture( playerHero._cardImg, "clear", true );

			var	kspr	= GameUtil.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Instance7().Sprite._cardBgCfgs, ai_cardBgSpr =>ai_cardBgSpr.EqName( playerHero._rarity ) );
			if( kspr!=null ) {
				ObjectUtil.SetActive( opt.BgImage.gameObject, false );
				opt.BgImage.sprite	= kspr._val;
			}
			opt.NameText.text	= playerHero._name;
			opt.DescText.text	= GameUtil.Localize( "" );

			var	heroLi	= SaveStore.CardList.FindAll( ai_card=>ai_card._otherProp.ContainsKey( GameEvent.ijjjjjjiiiiijjiijjjiiijiijiiijjijjiiiiiiiijji.ToString() ) );
			heroLi.Sort( (x, y)=>{
				uint	x_star	= x._starCount;
				uint	y_star	= y._starCount;
				if( x_star==y_star ) {
					return x._cardId.CompareTo( y._cardId );
				} else {
					return y_star.CompareTo( x_star );
				}
			} );
			heroLi.Insert( 0, SaveStore.CurrentSave );

			foreach( var hero in heroLi ) {
				opt						= CreateOptionAlt();
				opt.CardTexture.texture		= GameUtil.GetTexture( hero._cardImg, "mon_boss", false );
				kspr	= GameUtil.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Instance4().Sprite._cardBgCfgs, ai_cardBgSpr =>ai_cardBgSpr.EqName( hero._rarity ) );
				if( kspr!=null ) {
					ObjectUtil.SetActive( opt.BgImage.gameObject, false );
					opt.BgImage.sprite	= kspr._val;
				}
				opt.NameText.text			= hero._name;
				// GetCard3 supplies the description here, where the other Show methods use
				// GetCard, GetCard2 or rObjCfg.
				opt.DescText.text			= GameUtil.Localize( hero.GetCard3()._campSkillDesc );
				opt.BoundCard				= hero;
			}
		}




		/// <summary>
		/// The global flag is set and the bound card is moved to the player's transform before the
		/// panel closes.
		/// </summary>
		IEnumerator SelectRoutine( Ui_DungeonCamp_option op ) {
			// Suspends until the timer made with 1.0f reports completion.
			yield return ZhouQi._CreateTimer( 1.0f ).WaitForCompletion();
			
			
			GamePuppet._globalCoolDown2		= true;
			op.BoundCard.HeroTospot( GamePuppet.Instance.playerGo.transform );

			// mm2 is optional; only a non-null value is passed to UguiHelper.SetVReal.
			if( op.BoundCard.mm2!=null ) {
				UguiHelper.SetVReal(op.BoundCard.mm2, true);
			}
			_CloseMe();



			// The callback passed to Show_02 defers ShowXueTi.HideHide by one frame through
			// OtherUtil._NextFrame_Do rather than hiding at once.
			global::System.Action	delay_sAc	= HideTipNextFrame;
			var	func	= ShowXueTi.Show_02( op.BoundCard.mm_desc, 1.5f, delay_sAc );
			StartCoroutine(func);
			yield return null;
		}
		void HideTipNextFrame() {
			OtherUtil._NextFrame_Do(delegate{
				ShowXueTi.HideHide();
			} );
		}


		

	}



}
