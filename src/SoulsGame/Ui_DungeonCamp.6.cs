/*
 * Builds the camp screen's option list from the save data. Each option is a clone of _optionProto
 * placed under the same parent and recorded in options. The current save card gets one hidden
 * option. Then one visible option is made for each hero card, with the current save first, and
 * each visible option is bound to its card. The lifecycle overrides show or hide the prototype and
 * exit button. Selecting an option starts a coroutine, and exiting runs a loading transition back
 * to the hub.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_DungeonCamp : Ui_Generic
    {

        public override void Init(object info)
        {
            Save_Card playerCard = SaveStore.CurrentSave;
            // GetOption clones the prototype inactive, so this first option is filled but stays
            // hidden while still being tracked in options.
            var option = GetOption();
            option.CardTexture.texture = UnityExtensions.GetTexture(playerCard._cardImg, "ui_nodeCollect", true);


            var bgPngPath = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.LoadSharedInstance().Sprite._cardBgCfgs, x => (eItemColor)x._key == playerCard._color);
            // Without a config entry for this color, the background is left as the prototype had
            // it.
            if (bgPngPath != null)
            {
                ObjectUtil.SetActive(option.BgImage.gameObject, true);
                option.BgImage.sprite = bgPngPath._val;
            }

            option.NameText.text = playerCard._name;
            option.DescText.text = UnityExtensions.Localize("");

            List<Save_Card> heroList = SaveStore.CardList.FindAll(x => x.cardType == (int)eItemType.Hero);
            // Sorting by cardId gives a stable order, for example ids 7, 3 and 5 become 3, 5, 7.
            heroList.Sort((x, y) => x.cardId.CompareTo(y.cardId));
            // The current save is inserted only after sorting, so it always stays at index 0
            // whatever its cardId is.
            heroList.Insert(0, SaveStore.CurrentSave);

            foreach (Save_Card hero in heroList)
            {
                option = CreateOption3();
                option.CardTexture.texture = UnityExtensions.GetTexture(hero._cardImg, "caster", false);

                bgPngPath = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.LoadSharedInstance().Sprite._cardBgCfgs, x => (eItemColor)x._key == hero._color);
                if (bgPngPath != null)
                {
                    ObjectUtil.SetActive(option.BgImage.gameObject, true);
                    option.BgImage.sprite = bgPngPath._val;
                }

                option.NameText.text = hero._name;
                // GetHero must return a hero config for every card in this list, because its
                // _campSkillDesc is read without a null check.
                option.DescText.text = UnityExtensions.Localize(hero.GetHero()._campSkillDesc);

                // BoundCard links the option to its card so later selection logic can reach the
                // chosen hero.
                option.BoundCard = hero;
            }

        }

        protected override void OnOpen()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, true);
            ObjectUtil.SetActive(_btnExit, false);
        }

        protected override void OnClose()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            ObjectUtil.SetActive(_btnExit, false);
        }

        protected override void OnEnd()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            ObjectUtil.SetActive(_btnExit, false);
        }
        public void OnClickExit()
        {
            // The first delegate hides and releases the screen; the second returns to the hub.
            Ui_Loading.Begin(Color.black, delegate
            {
                HideAndRelease();
            }, delegate
            {
                GameFlow.BackToHub();
            }, true, 665, 494);

        }

        public void SelectOption3(Ui_DungeonCamp_option option)
        {
            ObjectUtil.SetActive(option.BtnExit, true);

            // The options list also holds the hidden first option, so it is activated here too
            // when it is not the one selected.
            foreach (var camp in options)
            {
                if (camp != option)
                {
                    ObjectUtil.SetActive(camp.gameObject, true);
                }
            }

            StartCoroutine(OnClickSelectSkill_co(option));

        }

        IEnumerator OnClickSelectSkill_co(Ui_DungeonCamp_option op)
        {
            // The Camp and Option fields give the routine access to this screen and the chosen
            // option while StartCoroutine steps through it.
            return new OptionRoutine(0) { Camp = this, Option = op };
        }

        protected override void OnView()
        
        {
            ObjectUtil.SetActive(_optionProto.gameObject, true);
            ObjectUtil.SetActive(_btnExit, true);
        }

        protected override void OnBackToOptions()
        {
            ObjectUtil.SetActive(_optionProto.gameObject, true);
            ObjectUtil.SetActive(_btnExit, false);
        }

        private void DisposeView()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        private void ReleaseView()
        {
            GameFlow.Dispose2();
            ObjectUtil.DestroyObject(gameObject);
        }

        Ui_DungeonCamp_option CreateOption3()
        {
            // Passing the prototype's parent keeps each clone in the same layout container as the
            // prototype.
            Ui_DungeonCamp_option obj = GameObject.Instantiate(_optionProto, _optionProto.transform.parent);
            ObjectUtil.SetActive(obj.gameObject, true);
            options.Add(obj);
            return obj;
        }

        Ui_DungeonCamp_option GetOption()
        {
            Ui_DungeonCamp_option obj = GameObject.Instantiate(_optionProto, _optionProto.transform.parent);
            ObjectUtil.SetActive(obj.gameObject, false);
            options.Add(obj);
            return obj;
        }
    }
}
