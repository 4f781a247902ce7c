/*
 * Builds the dungeon camp's card options and switches which options are visible. Each of the three
 * fill methods makes a header option for the current save card and then one option per entry in a
 * list. That list holds the locked heroes sorted by rarity, with the current card inserted near
 * the front. The visibility methods work on the shared options list and the option passed in, then
 * start a coroutine for that option. OnAwakeBase2 activates the prototype and exit button, and
 * ResetCampButtons deactivates them.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_DungeonCamp : Ui_Generic
    {

        /// <summary>
        /// The header option gets the current card's texture, name and a fixed localized
        /// description, while the options made in the loop show each hero's camp skill description
        /// instead.
        /// </summary>
        public override void jiijjijijiijjjijjjiiiiiijijjjjjiijjijijjiiiijij(object arg)
        {
            var option = iiiijjijijjiijjiijijjjjjiiiiiiiiijiiiiijiijiiij();
            var card = SaveStore.CurrentSave;
            var tex = UnityExtensions.GetTexture(card._cardImg, "卡牌 {0}", false);
            option.CardTexture.texture = tex;
            // FindKeyVal looks up the background entry whose key equals the card's rarity; if none
            // matches, val is null and the background image is not activated here.
            var val = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.jjjijjijjjjjjijjjjjjijjjjiijjiijjjjiijjjiiijiii().Sprite._cardBgCfgs, (each) =>
            {
                return each._key == card._rarity;
            });

            if (val != null)
            {
                ObjectUtil.SetActive(option.BgImage.gameObject, true);
                option.BgImage.sprite = val._val;
            }

            option.NameText.text = card._name;
            option.DescText.text = UnityExtensions.Localize("Got char");
            var ss = SaveStore.CardList.FindAll(each => each._isHeroUnlocked == false);
            // The comparer subtracts rarities, so the list is sorted ascending, for example
            // rarities 3 and 1 give 3 - 1 = 2 and 3 is placed after 1; cards of equal rarity have
            // no guaranteed relative order.
            ss.Sort((a, b) => a._rarity - b._rarity);

            // With no locked hero the current card is the only entry. With locked rarities [3,1,2],
            // sorting gives [1,2,3] and the insert gives [1,current,2,3], so the current card sits
            // second whenever a locked hero exists.
            ss.Insert(Math.Min(1, ss.Count), SaveStore.CurrentSave);
            // The current card shows up twice: once as the header option above and once as a loop
            // entry.
            foreach (var hero in ss)
            {
                option = AddShownOptionCopy();
                tex = UnityExtensions.GetTexture(hero._cardImg, "end", false);
                option.CardTexture.texture = tex;
                val = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.ijjijjijijijjjjiijiiijiijjjjiiijiijjjjjjiiiijji().Sprite._cardBgCfgs, (each) =>
                {
                    return each._key == hero._rarity;
                });

                if (val != null)
                {
                    ObjectUtil.SetActive(option.BgImage.gameObject, true);
                    option.BgImage.sprite = val._val;
                }
                option.NameText.text = hero._name;
                // The description key comes from an object returned by a method on the hero, not
                // from a literal as in the header option.
                option.DescText.text = UnityExtensions.Localize(hero.jjiiiiijijijjjijjiijjiiijjjjjjiijijiijjiijijiij()._campSkillDesc);
                // Only loop options get a BoundCard; the header option created before the loop is
                // not assigned one here.
                option.BoundCard = hero;
            }
        }

        /// <summary>
        /// Clones the prototype under the prototype's own parent and registers the clone in
        /// options, so the visibility methods below act on it; the clone starts inactive until
        /// something shows it.
        /// </summary>
        private Ui_DungeonCamp_option CreateOption()
        {
            var obj = UnityEngine.Object.Instantiate<Ui_DungeonCamp_option>(_optionProto, _optionProto.transform.parent);
            ObjectUtil.SetActive(obj.gameObject, false);
            options.Add(obj);
            return obj;
        }

        /// <summary>
        /// Shows the chosen option's exit button and activates every other option, but does not
        /// change the chosen option's own active state; ExitRoutine then runs for it.
        /// </summary>
        public void RestoreOptions(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, true);

            foreach (var item in options)
            {
                if (item != op)
                {
                    ObjectUtil.SetActive(item.gameObject, true);
                }
            }
            StartCoroutine(ExitRoutine(op));
        }

        public void PlayCloseTransition()
        {
            // Hands DisposeCamp and a GameFlow method to the loading screen as two callbacks,
            // together with black as the color and two numeric arguments.
            Ui_Loading.iiijiijjjjjiiijijijjiijiijjijijijjiijiijijijiii(Color.black, new Action(DisposeCamp), new Action(GameFlow.jijiijjijjjijiiijijijjijiijiijjijjijijiijjijiji), false, 745f, 518f);
        }

        protected override void OnAwakeBase2()
        {
            // Counterpart of ResetCampButtons, which turns these same two objects back off.
            ObjectUtil.SetActive(_optionProto.gameObject, true);
            ObjectUtil.SetActive(_btnExit, true);
        }

        public void PlayOutroTransition()
        {
            // Same pattern as PlayCloseTransition, but through the deferred call and with
            // CloseCamp2 as the first callback.
            Ui_Loading.PlayTransitionDeferred(Color.black, new Action(CloseCamp2), new Action(GameFlow.jijiijjijjjijiiijijijjijiijiijjijjijijiijjijiji), false, 501f, 1105f);
        }

        public override void iijjiijjjijjiiiiijjiijjijjijjjjiiijjijjijjjjiij(object arg)
        {
            // Same steps as the first fill method, but with different option factories, texture
            // arguments, config getters and description key.
            var option = CreateOptionAlt();
            var card = SaveStore.CurrentSave;
            var tex = UnityExtensions.GetTexture(card._cardImg, "pfb/gridMisc/", true);
            option.CardTexture.texture = tex;
            var val = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.iiiijjjjjjjjjiiijijijjijiiijjiiijjjiiiijjjiijii().Sprite._cardBgCfgs, (each) =>
            {
                return each._key == card._rarity;
            });
            if (val != null)
            {
                ObjectUtil.SetActive(option.BgImage.gameObject, true);
                option.BgImage.sprite = val._val;
            }

            option.NameText.text = card._name;
            option.DescText.text = UnityExtensions.Localize("tn");
            var ss = SaveStore.CardList.FindAll(each => each._isHeroUnlocked == false);
            ss.Sort((a, b) => a._rarity - b._rarity);

            // Same ordering as the other fill methods: with an empty locked list the current card
            // is the only entry.
            ss.Insert(Math.Min(1, ss.Count), SaveStore.CurrentSave);
            foreach (var hero in ss)
            {
                option = CreateSelectOption();
                tex = UnityExtensions.GetTexture(hero._cardImg, "", true);
                option.CardTexture.texture = tex;
                val = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.jjijjiiijijjiijiiijjjijjjjjjjiiijjjjjjiijjjijij().Sprite._cardBgCfgs, (each) =>
                {
                    return each._key == hero._rarity;
                });

                if (val != null)
                {
                    ObjectUtil.SetActive(option.BgImage.gameObject, true);
                    option.BgImage.sprite = val._val;
                }
                option.NameText.text = hero._name;
                option.DescText.text = UnityExtensions.Localize(hero.jjjjjijjjjijjijjiiijjjjjjjjijjiiiiiijiiijiijiij()._campSkillDesc);
                option.BoundCard = hero;
            }
        }

        private void CloseCamp3()
        {
            // GameFlow.Dispose2 is called before the camp's gameObject goes to ObjectUtil;
            // DestroyCamp below does the same two steps in the same order.
            GameFlow.Dispose2();
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);
        }

        private IEnumerator RevealRoutine(Ui_DungeonCamp_option op)
        {
            // Builds an OptionRoutine with 0 and links it to this camp and the given option;
            // HideOptionRoutine builds the same thing.
            return new OptionRoutine(0) { Camp = this, Option = op };
        }

        public void ShowOthers(Ui_DungeonCamp_option op)
        {
            // This is the only visibility method that hides the chosen option's exit button; the
            // others all show it.
            ObjectUtil.SetActive(op.BtnExit, false);

            foreach (var item in options)
            {
                if (item != op)
                {
                    ObjectUtil.SetActive(item.gameObject, true);
                }
            }
            // Coroutines are started on this component, so they stop if its gameObject is
            // destroyed by the close methods.
            StartCoroutine(PlayOptionInQuick(op));
        }

        private void DestroyCamp()
        {
            GameFlow.Dispose2();
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(gameObject);
        }

        private IEnumerator HideOptionRoutine(Ui_DungeonCamp_option op)
        {
            return new OptionRoutine(0) { Camp = this, Option = op };
        }

        public void RevealOptions(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, true);

            foreach (var item in options)
            {
                if (item != op)
                {
                    ObjectUtil.SetActive(item.gameObject, true);
                }
            }
            // Same body as RestoreOptions and ShowAllOptions except for the coroutine it starts.
            StartCoroutine(RevealRoutine(op));
        }

        /// <summary>
        /// This is the only visibility method that hides the other options, leaving the chosen
        /// option as the only one it does not switch off; WaitThenSelect then runs for it.
        /// </summary>
        public void FocusOption(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, true);

            foreach (var item in options)
            {
                if (item != op)
                {
                    ObjectUtil.SetActive(item.gameObject, false);
                }
            }
            StartCoroutine(WaitThenSelect(op));
        }

        public override void SetupRandomCards(object arg)
        {
            // Third fill method with the same structure: header option for the current card, then
            // locked heroes ordered by rarity with the current card inserted second.
            var option = CreateOption3();
            var card = SaveStore.CurrentSave;
            var tex = UnityExtensions.GetTexture(card._cardImg, "RandomSpawnsCoroutine", true);
            option.CardTexture.texture = tex;
            var val = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.jijjiijiiijiijjijjiijjiiiijijjijjiiiijijjiijjii().Sprite._cardBgCfgs, (each) =>
            {
                return each._key == card._rarity;
            });
            if (val != null)
            {
                ObjectUtil.SetActive(option.BgImage.gameObject, true);
                option.BgImage.sprite = val._val;
            }

            option.NameText.text = card._name;
            option.DescText.text = UnityExtensions.Localize("不符合的物品类型");
            var ss = SaveStore.CardList.FindAll(each => each._isHeroUnlocked == false);
            ss.Sort((a, b) => a._rarity - b._rarity);

            // Same ordering as the other fill methods: with an empty locked list the current card
            // is the only entry.
            ss.Insert(Math.Min(1, ss.Count), SaveStore.CurrentSave);
            foreach (var hero in ss)
            {
                option = CreateOptionEntry();
                tex = UnityExtensions.GetTexture(hero._cardImg, "", false);
                option.CardTexture.texture = tex;
                val = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.ijjjijjijjiijijjjjijjjjjjjiijjijijiijijiijijiij().Sprite._cardBgCfgs, (each) =>
                {
                    return each._key == hero._rarity;
                });

                if (val != null)
                {
                    ObjectUtil.SetActive(option.BgImage.gameObject, true);
                    option.BgImage.sprite = val._val;
                }
                option.NameText.text = hero._name;
                option.DescText.text = UnityExtensions.Localize(hero.jiiiijjjjjjjjiiiijjjijijjijjjjiiiijjjiijiijjiji()._campSkillDesc);
                // The option created by CreateOptionEntry receives the hero, so each list entry
                // stays tied to its card.
                option.BoundCard = hero;
            }
        }

        public void ShowAllOptions(Ui_DungeonCamp_option op)
        {
            ObjectUtil.SetActive(op.BtnExit, true);

            foreach (var item in options)
            {
                if (item != op)
                {
                    ObjectUtil.SetActive(item.gameObject, true);
                }
            }
            // Shows the exit button and the other options like RevealOptions, but continues with
            // ShowOptionRoutine.
            StartCoroutine(ShowOptionRoutine(op));
        }

        protected override void ResetCampButtons()
        {
            // Deactivating the prototype hides only the template; clones already made through
            // CreateOption are separate objects in options and are not changed here.
            ObjectUtil.SetActive(_optionProto.gameObject, false);
            ObjectUtil.SetActive(_btnExit, false);
        }
    }
}
