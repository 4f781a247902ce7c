/*
 * Builds the dungeon camp's choice rows: one rest row for the player first, then one row per
 * qualifying hero card, each cloned from a hidden prototype. Picking a row hides the other rows
 * and slides the picked one to an end marker. After one second it runs that card's camp skill
 * command, or a built-in command when no card is bound, and then shows the exit button. Exit fades
 * to black, clears the room and destroys this panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using CommonCode;

namespace SoulsGame {
	public partial class Ui_DungeonCamp : Ui_Generic {
        /// <summary>
        /// Holds every cloned row so ui_option can hide all but the picked one; 16 is only the
        /// starting capacity.
        /// </summary>
        private List<Ui_DungeonCamp_option> options = new List<Ui_DungeonCamp_option>(16);
        [SerializeField] Ui_DungeonCamp_option _optionProto;
        [SerializeField] Transform _optionEndPos;
        [SerializeField] GameObject _btnExit;

	    public override void init( System.Object objData ) {
			//row prototype
			Ui_DungeonCamp_option	row = AddShownOption();

			//get player card
			Save_Card	player = GameState.PlayerStats;

			//get player image
			Texture2D	imgPlayer = UnityExtensions.GetTexture( player._cardImg, "tex/cards/", false );
			row.CardTexture.texture = imgPlayer;

			//player card background
			KeyValSpr	kvSpr = UnityExtensions.FindFirst<KeyValSpr>( Cfg_BasePfb.Inst.Sprite._cardBgCfgs, itm => itm._key == player.rObjCfg._cardBg );
			// The background is switched on only when a config entry matches the card's key;
			// otherwise the row keeps the prototype's state.
			if ( kvSpr != null ) {
				ObjectUtil.SetActive( row.BgImage.gameObject, true );
				row.BgImage.sprite = kvSpr._val;
			}

			//textfields
			row.NameText.text = player._name;
			row.DescText.text = UnityExtensions.Localize( "ui_dungeonCamp_defOption" );


			//we get available heroes
			List<Save_Card> 	listHeroes = GameState.CardCollection.FindAll( itm => !itm.rIsSkillCard && itm.rObjCfg.rTagMatchHero && UnityExtensions.HasText( itm.rObjCfg._campSkillCmd ) );
			// Ascending by the config sort order.
			listHeroes.Sort( (x,y) => x.rObjCfg._sort.CompareTo(y.rObjCfg._sort) );
			// Inserted after sorting so the player card stays first whatever its sort order.
			// The player leads the list only with a camp skill of his own (the rest row is his otherwise).
			listHeroes.Remove( player );
			if ( UnityExtensions.HasText( player.rObjCfg._campSkillCmd ) ) listHeroes.Insert( 0, player );
 
			foreach ( Save_Card hero in listHeroes ) {
				row = AddShownOption();

				//get card image
				Texture2D	texHero = UnityExtensions.GetTexture( hero._cardImg, "tex/cards/", false );
				row.CardTexture.texture = texHero;

				//card background
				kvSpr = UnityExtensions.FindFirst<KeyValSpr>( Cfg_BasePfb.Inst.Sprite._cardBgCfgs, itm => itm._key == hero.rObjCfg._cardBg );
				if ( kvSpr != null ) {
					ObjectUtil.SetActive( row.BgImage.gameObject, true );
					row.BgImage.sprite = kvSpr._val;
				}


				//textfields
				row.NameText.text = hero._name;
				row.DescText.text = UnityExtensions.Localize( hero.rObjCfg._campSkillDesc );
				// Only hero rows get a bound card; the rest row built first leaves it unset, which
				// selects the built-in command later.
				row.BoundCard = hero;
			}
		}
		
		
		

        private Ui_DungeonCamp_option AddShownOption()
        {
            // Cloned under the prototype's parent so rows share its layout, and activated because
            // OnSetupBase hides the prototype.
            var item = GameObject.Instantiate(_optionProto, _optionProto.transform.parent);
            ObjectUtil.SetActive(item.gameObject, true);
            options.Add(item);
            return item;
        }

        public void ui_option(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, false);

            foreach (var item in options)
            {
                if (item != op)
                {
                    ObjectUtil.SetActive(item.gameObject, false);
                }
            }
            StartCoroutine(SelectDelayRoutine(op));
        }

        /// <summary>
        /// The panel exit button stays hidden until a chosen skill has run.
        /// </summary>
        protected override void OnSetupBase()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            ObjectUtil.SetActive(_btnExit, false);
        }

        private IEnumerator SelectDelayRoutine(Ui_DungeonCamp_option op)
        {
            // Reparented to the end marker's parent before the world-space move.
            op.transform.parent = _optionEndPos.parent;
            op.transform.DOMove(_optionEndPos.position, 1f).SetEase(Ease.OutExpo);

            // Waits as long as the one-second tween so the skill runs once the row arrives.
            yield return new WaitForSeconds(1f);

            Save_Card card = op.BoundCard as Save_Card;

            // When the command run returns false, the card speaks its localized fail text.
            if (!AudioPlayer.RunCmds(card != null ? card.rObjCfg._campSkillCmd : "heal all 0.2 showUi, snd castHeal", true))
            {
                CardDraw.ShowSpeech(card,
                    UnityExtensions.Localize(card.rObjCfg._campSkillFail),
                    "Feel down1"
                    );
            }

            ObjectUtil.SetActive(this._btnExit, true);
        }

		public void ui_btnExit()
		{
			Ui_Loading.colorInOut(Color.black, this.DestroySelf, GameFlow.ResumeGame, true, 0.3f, 0.9f);
		}

        private void DestroySelf()
        {
            // The room is cleared before this panel's object is destroyed.
            GameFlow.ClearRoom();
            ObjectUtil.SafeDestroy(gameObject);
        }
	}
}
