using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using CommonCode;

namespace SoulsGame {
	public partial class Ui_DungeonCamp : Ui_Generic {

	    public override void init( System.Object objData ) {
			//row prototype
			Ui_DungeonCamp_option	row = AddShownOption();

			//get player card
			Save_Card	stPlayer = SaveStore.CurrentSave;

			//get player image
			Texture2D	imgPlayer = UnityExtensions.GetTexture( stPlayer._cardImg, "tex/cards/", false );
			row.CardTexture.texture = imgPlayer;

			//player card background
			KeyValSpr	kvSpr = UnityExtensions.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Inst.Sprite._cardBgCfgs, itm => itm._key == stPlayer.rObjCfg._cardBg );
			// No matching _cardBg key leaves the background unchanged.
			if ( kvSpr != null ) {
				ObjectUtil.SetActive( row.BgImage.gameObject, true );
				row.BgImage.sprite = kvSpr._val;
			}

			//textfields
			row.NameText.text = stPlayer._name;
			// This row gets a fixed localized text, not a camp skill.
			row.DescText.text = UnityExtensions.Localize( "ui_dungeonCamp_defOption" );


			//we get available heroes
			List<Save_Card> 	listHeroes = SaveStore.CardList.FindAll( itm => itm._readyStock > 0 );
			// Ascending by _att, so the weakest ready hero comes first.
			listHeroes.Sort( (x,y) => x._att.CompareTo(y._att) );
			// Inserted after sorting so the player card stays first whatever its _att.
			listHeroes.Insert( 0, stPlayer );
 
			foreach ( Save_Card hero in listHeroes ) {
				row = AddShownOption();

				//get card image
				Texture2D	texHero = UnityExtensions.GetTexture( hero._cardImg, "tex/cards/", false );
				row.CardTexture.texture = texHero;

				//card background
				kvSpr = UnityExtensions.FindKeyVal<KeyValSpr>( Cfg_BasePfb.Inst.Sprite._cardBgCfgs, itm => itm._key == hero.rObjCfg._cardBg );
				if ( kvSpr != null ) {
					ObjectUtil.SetActive( row.BgImage.gameObject, true );
					row.BgImage.sprite = kvSpr._val;
				}


				//textfields
				row.NameText.text = hero._name;
				row.DescText.text = UnityExtensions.Localize( hero.rObjCfg._campSkillDesc );
				row.BoundCard = hero;
			}
		}
		
		
		
		protected override void HideControls() {
			ObjectUtil.SetActive( _optionProto.gameObject, false );
			ObjectUtil.SetActive( _btnExit, false );
		}

		protected override void ResetControls() {
			ObjectUtil.SetActive( _optionProto.gameObject, false );
			ObjectUtil.SetActive( _btnExit, false );
		}
	}
}
