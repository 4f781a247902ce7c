/*
 * Runs the new-game screen: it loads sorted card lists, lets the player step through them, and
 * starts a game from the chosen card. Each loader fills `cards` from ObjectConfig, sorts them with
 * CardSorter, shows a first card, then stores the name field's text in LastCharName. Each Start
 * method needs `cards` loaded first. It then rejects an empty or unchanged name, calls a GameState
 * method, and builds PlayerStats from `cards[cardIndex]`. Next it adds the configured starting
 * cards to GameState.CardCollection, resolves the new-game quest, and hands control to GameFlow.
 * The Close and ShowTitle methods end by passing this window's gameObject to ObjectUtil.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    public partial class Ui_NewGame : Ui_Generic
    {
        /// <summary>
        /// Builds the player card at level 1 and its starting cards at level 0, then passes
        /// "pfb/items/" and false to GameFlow.
        /// </summary>
        public void StartKillGame()
        {
            // LastCharName is taken when the cards load, so the player must type a name that
            // differs from the field's text at that moment; the check is an exact, case-sensitive
            // string comparison.
            if (_charName.text.Length < 1 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("kill", default(Color), false);
                return;
            }

            // This GameState call comes before PlayerStats and CardCollection are filled, so
            // anything it does to them happens before the new data is added.
            GameState.jijiiiijijjijjjiijiiiijjjiiiiiijjjiiiiiijjiiiij();

            // cardIndex is whatever the last display method left it at, so this picks the card
            // currently on screen.
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 1);
            GameState.PlayerStats._name = _charName.text;

            string initcardgrp = GameState.PlayerStats.jiiijjijiiijjjijiijjiijiiijjjiiiijijiiijiiijijj()._initCardsGrp;

            string[] initCards;
            // If the group key is not found, TryGetValue sets initCards to null and no starting
            // cards are added.
            Cfg_Vals.jiiiijjijiiiijiiijiiiijjijijijjiijijjjjjiiiijii()._initCardsGrp.TryGetValue(initcardgrp, out initCards);

            if (initCards != null)
            {
                // Starts at 1, so the first entry of the group is never created; a group with one
                // entry adds nothing.
                for (int i = 1; i < initCards.Length; i++)
                {
                    var card = CardDraw.CreateCard(initCards[i], 0);
                    GameState.CardCollection.Add(card);
                }
            }

            //init hero cards
            string[] herocards;
            Cfg_Vals.ijjjijijijijiijjjijijjjjiijiijjjijjijjiijijjiii()._lvHeroCardsTag.TryGetValue(initcardgrp, out herocards);

            // The quest comes from the config's _newGameQuest key and feeds both the GameState
            // field below and two of the GameFlow arguments.
            var joy = Cfg_Quest.ijijjiiiijijjiiiijjijijiijiijijjijjjiijijjjjijj().iijijiiiijiijiijijijijjjiijiiiiiijjjijjijijiiji(Cfg_Vals.jjjjjjijjjjjiiiijjiiijijijjjijjijiiijjjjiijjjii()._newGameQuest);

            GameState.jiiijiijjjjiijiijijiiijjjjjiiijiijjijjijjjiiiij = CardDraw.ijjijjjijijijiijjjijjiijijiijjiiiijjjjiijjjiiij(joy);

            // GameFlow is called last, after the player state, cards and quest are all set.
            GameFlow.jjjjijijijiiijjjiiijjijijjiiiiiijjijjijjiiijjij(
                 Cfg_Vals.iijjjiijiijjiiiijjiiijijjijjjijiiijjjijjjjjijjj()._newGameRoom,
                 joy.jijiijjjjjiiijijjiijijjiiiiiijiijjjjiiiijjjijii(),
                 joy.jiijiijjiijjjjijiiiijijjjijijiiijijjjjjijjjjiji(),
                 "pfb/items/",
                 false,
                 jjijjjjjijiijiijijijjjijjjjjijjjijjiijjjjiijjji
             );
        }

        /// <summary>
        /// Same sequence as StartKillGame, except that every entry of the group is created, all at
        /// level 1.
        /// </summary>
        public void StartLoopGame()
        {
            if (_charName.text.Length < 1 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("loop Loop", default(Color), false);
                return;
            }

            GameState.jijiiiijijjijjjiijiiiijjjiiiiiijjjiiiiiijjiiiij();

            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 1);
            GameState.PlayerStats._name = _charName.text;

            string initcardgrp = GameState.PlayerStats.rObjCfg._initCardsGrp;

            string[] initCards;
            Cfg_Vals.jijjjijijjiiiiijjjjjjjjjijiijijjjjiijiijijjijji()._initCardsGrp.TryGetValue(initcardgrp, out initCards);

            if (initCards != null)
            {
                // lv is fixed at 1 for every card, so each starting card is created at the same
                // level.
                var lv = 1;
                foreach (var name in initCards)
                {
                    var card = CardDraw.CreateCard(name, lv);
                    GameState.CardCollection.Add(card);
                }
            }

            //init hero cards
            string[] herocards;
            Cfg_Vals.ijjjijijijijiijjjijijjjjiijiijjjijjijjiijijjiii()._lvHeroCardsTag.TryGetValue(initcardgrp, out herocards);

            var joy = Cfg_Quest.jjijjiiiiiijjijijjjijjjjiijjjjjijjijiijijjiiiij().jjijjijjijjijijiiijjjijijjiijjjjijjiiiijjjijjij(Cfg_Vals.jijjjijijjiiiiijjjjjjjjjijiijijjjjiijiijijjijji()._newGameQuest);

            GameState.jiiijiijjjjiijiijijiiijjjjjiiijiijjijjijjjiiiij = CardDraw.ijjijjjijijijiijjjijjiijijiijjiiiijjjjiijjjiiij(joy);

            GameFlow.jjjjijijijiiijjjiiijjijijjiiiiiijjijjijjiiijjij(
                 Cfg_Vals.ijijjijiijjjijjjiijiiiijiiijiijjijjiiijjijiiijj()._newGameRoom,
                 joy.jijjjijiiiiijjijiiijjiiijijiijjijjijjiiiiijiiji(),
                 joy.ijijijjjjijiijjijjjiijjiiiiiiiiiijjiiiiiijjijii(),
                 "lv3",
                 true,
                 jjijjjjjijiijiijijijjjijjjjjijjjijjiijjjjiijjji
             );
        }

        /// <summary>
        /// Builds the player card at level 0 and every starting card at level 1, then finishes with
        /// CloseWindowNow as the last GameFlow argument.
        /// </summary>
        public void StartDefaultGame()
        {
            if (_charName.text.Length < 1 || _charName.text == LastCharName)
            {
                // Unlike the Kill and Loop paths, this message call passes true as its third
                // argument.
                LayerUtil.ShowMessage("警告", default(Color), true);
                return;
            }

            GameState.jijiiiijijjijjjiijiiiijjjiiiiiijjjiiiiiijjiiiij();

            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;

            string initcardgrp = GameState.PlayerStats.rObjCfg._initCardsGrp;

            string[] initCards;
            Cfg_Vals.jjjjjjijjjjjiiiijjiiijijijjjijjijiiijjjjiijjjii()._initCardsGrp.TryGetValue(initcardgrp, out initCards);

            if (initCards != null)
            {
                foreach (var name in initCards)
                {
                    var card = CardDraw.CreateCard(name, 1);
                    GameState.CardCollection.Add(card);
                }
            }

            //init hero cards
            string[] herocards;
            Cfg_Vals.jjjijjijjjjjjijjjjjjijjjjiijjiijjjjiijjjiiijiii()._lvHeroCardsTag.TryGetValue(initcardgrp, out herocards);

            var joy = Cfg_Quest.iijjjijjijijiiiijjiijiijiijjiijjiijiiiijjijjiii().jijjijjjiijjjjjjiijijjjjjijiijiijiijiijjiijiiji(Cfg_Vals.iijjjiijiijjiiiijjiiijijjijjjijiiijjjijjjjjijjj()._newGameQuest);

            GameState.jiiijiijjjjiijiijijiiijjjjjiiijiijjijjijjjiiiij = CardDraw.ijjijjjijijijiijjjijjiijijiijjiiiijjjjiijjjiiij(joy);

            GameFlow.jjjjijijijiiijjjiiijjijijjiiiiiijjijjijjiiijjij(
                Cfg_Vals.ijjjijijijijiijjjijijjjjiijiijjjijjijjiijijjiii()._newGameRoom,
                joy.jiiijjijjjjiijjiijijijjiijjijjjijijiiijjjjiiiii(),
                joy.jiiijjjijjjjiiiijiijjijijiijijiijiiijjijjjjijii(),
                "1",
                 true,
                 CloseWindowNow
             );
        }

        /// <summary>
        /// Hands this window's gameObject to ObjectUtil; CloseWindow2, CloseWindow4 and
        /// CloseOnBack2 make the same call.
        /// </summary>
        void CloseWindow3()
        {
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(this.gameObject);
        }

        protected override void iijjjjijjjjjjjiiiiiijjjjiiijjjiijjjijjjjijiijjj()
        {
            // Loads with an empty tag and false flag and shows index 1 through
            // ShowDungeonCharacter rather than index 0.
            var xobjs = ObjectConfig.Inst.jjiijjjjjiijjijijiijjijiiiiijiiiiiijjijiiijiiij("", false);
            xobjs.Sort(CardSorter.Instance.CompareBySort);
            cards = xobjs.ToArray();

            ShowDungeonCharacter(1);

            // Recorded after a card is shown, so the Start methods compare against the name field
            // as it stands right after loading.
            LastCharName = _charName.text;
        }

        void CloseWindow2()
        {
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(this.gameObject);
        }

        protected override void LoadMainCards()
        {
            // Loads the "main" list; AdvanceCardIndex(0) redraws without moving the index.
            var xobjs = ObjectConfig.ijijijjijijjiijiijiiiiijiiiijiiijiijiijjijijiij().iiiiijiijijjiiijjjiiiiiijjjijjjjiiijjjijjjiijji("main", true);
            xobjs.Sort(CardSorter.Instance.CompareBySort);
            cards = xobjs.ToArray();

            AdvanceCardIndex(0);

            LastCharName = _charName.text;
        }


        /// <summary>
        /// Moves cardIndex by step and wraps it over the whole array. With 4 cards: 3 + 1 = 4 goes
        /// to 0, and 0 − 1 = −1 goes to 3. A larger overshoot also lands on an end, not on a
        /// modular result: 2 + 3 = 5 goes to 0.
        /// </summary>
        void ShowSummonCard(int step = 0)
        {
            cardIndex += step;

            // With an empty array the index ends at 0 and the cards[cardIndex] read below throws.
            if (cardIndex > cards.Length - 1)
            {
                cardIndex = 0;
            }
            else if (cardIndex < 0)
            {
                cardIndex = cards.Length - 1;
            }

            var xobj = cards[cardIndex];

            _charImg.texture = (Texture)UnityExtensions.GetTexture(xobj._cardImg, "summon", false);

            // Writes a fixed string into the name field; a loader that shows a card through this
            // method stores that string as LastCharName.
            _charName.text = "wall";
            _descTitle.text = xobj.iijijiijiiiijjiijjjjiiijijjijijiijiiiiiijjjjiji();
            _desc.text = xobj.jijjjjijiiiiijijijjjiiijijjiijjiijjijijjijjiiij();
        }

        protected override void iiiijjiiiiiijiijjjiijijjjjjijjiijjiiiiijijijiji()
        {
            var xobjs = ObjectConfig.ijjjiijiijjjijjjijjjijjjijjjjijjiiijjjijjjijiji().jjjjiijiijjjijjiiiijiiijijjijjjjjijiiiijijijijj("vals cfg file error", true);
            xobjs.Sort(CardSorter.Instance.CompareBySort);
            cards = xobjs.ToArray();

            jjijiijjjjjjiiiijiijijjiijijijijjijiiiijjjijiii(1);

            LastCharName = _charName.text;
        }

        /// <summary>
        /// Like ShowSummonCard, but index 0 is left out of the cycle. With 4 cards: 3 + 1 goes to
        /// 1, and 1 − 1 = 0 goes to 3, so only 1, 2 and 3 are shown.
        /// </summary>
        void ShiftCardFromOne(int step = 0)
        {
            cardIndex += step;

            // With one card, 0 < 1 sends the index to 0, which is cards.Length − 1, so that lone
            // card is still shown.
            if (cardIndex > cards.Length - 1)
            {
                cardIndex = 1;
            }
            else if (cardIndex < 1)
            {
                cardIndex = cards.Length - 1;
            }

            var xobj = cards[cardIndex];

            _charImg.texture = (Texture)UnityExtensions.GetTexture(xobj._cardImg, "kill", true);

            _charName.text = "tn";
            _descTitle.text = xobj.ijjiiiiijiiiiijjjijjijiiiijjijijijiiijjjjjijijj();
            _desc.text = xobj.jijjjjijiiiiijijijjjiiijijjiijjiijjijijjijjiiij();
        }

        void CloseWindow4()
        {
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(this.gameObject);
        }

        void ShowTitleThenClose()
        {
            // The `_title.loaded` value is handed to SpawnHitEffect before the window's gameObject
            // goes to ObjectUtil.
            UnityExtensions.SpawnHitEffect(Cfg_BasePfb.jijiijijiiiijijijjijjjjjjjjjiijiiijiiijiiijjjji().jjijiiiijiijiiijijjiiiijjjijjijiijijjiiiijiijij()._title.loaded);
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(this.gameObject);
        }

        /// <summary>
        /// NextCard and PreviousCard both forward step unchanged; the direction comes only from the
        /// sign the caller passes.
        /// </summary>
        public void NextCard(int step)
        {
            AdvanceCardIndex(step);
        }

        public void PreviousCard(int step)
        {
            AdvanceCardIndex(step);
        }

        public void ScrollCard2(int step)
        {
            jjjjjjijiijjiijjjjjjjjijiijjjjjiijjjijijjjjjijj(step);
        }

        protected override void LoadHeroCards()
        {
            // Loads the "hero " tag, trailing space included, and redraws through
            // CycleCardIndex(0) without moving the index.
            var xobjs = ObjectConfig.LoadInstanceC().FilterTaggedObjectsB("hero ", true);
            xobjs.Sort(CardSorter.Instance.CompareBySort);
            cards = xobjs.ToArray();

            CycleCardIndex(0);

            LastCharName = _charName.text;
        }


        public void OpenLoadingScreen()
        {
            // Passes black, a method to run, null, false and two fixed size values to Ui_Loading.
            Ui_Loading.jjjjjiiijiiiijjjjijjijijiiiiijiijiijjjiijijjjii(Color.black, jijiiiiijiiiiijjiiijjijjiiiiijiijjjjjiijjjijjij, null, false, 1012f, 562f);
        }

        /// <summary>
        /// Same wrapping as ShowSummonCard, over indices 0 to Length − 1, but it passes an empty
        /// category to GetTexture and fills the description from other getters.
        /// </summary>
        void ShowPlainCard(int step = 0)
        {
            cardIndex += step;

            if (cardIndex > cards.Length - 1)
            {
                cardIndex = 0;
            }
            else if (cardIndex < 0)
            {
                cardIndex = cards.Length - 1;
            }

            var xobj = cards[cardIndex];

            _charImg.texture = (Texture)UnityExtensions.GetTexture(xobj._cardImg, "", true);

            _charName.text = " is not ";
            _descTitle.text = xobj.ijjiiiiijiiiiijjjijjijiiiijjijijijiiijjjjjijijj();
            _desc.text = xobj.ijijjjjiiiiiijjjjjjiiiijijiiiijijjijijjjjiiiiij();
        }


        /// <summary>
        /// Forwards step unchanged to StepCardRain.
        /// </summary>
        public void StepCard(int step)
        {
            StepCardRain(step);
        }

        public void OpenFadeScreen()
        {
            // Same call shape as OpenLoadingScreen, with a different method to run and different
            // size values.
            Ui_Loading.StartFadeSequence(Color.black, jijiijijjiijijjjjijjjiiiiijijjiiijiijiiiiiiijii, null, false, 1573f, 551f);
        }

        void CloseOnBack2()
        {
            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(this.gameObject);
        }

        void ShowTitleAndClose()
        {
            UnityExtensions.SpawnHitEffect(Cfg_BasePfb.LoadSharedInstance().jjjiijjjjijjjjjjjjiiijjijijjiiijjjjiijijijjiiji()._title.loaded);

            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(this.gameObject);
        }

        /// <summary>
        /// Same as StartKillGame but builds the player card at level 0; starting cards still skip
        /// the first entry and use level 0.
        /// </summary>
        public void StartFallbackGame()
        {
            if (_charName.text.Length < 1 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("zzz", default(Color), true);
                return;
            }

            GameState.jijiiiijijjijjjiijiiiijjjiiiiiijjjiiiiiijjiiiij();

            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;

            string initcardgrp = GameState.PlayerStats.jjjjjijjjjijjijjiiijjjjjjjjijjiiiiiijiiijiijiij()._initCardsGrp;

            string[] initCards;
            Cfg_Vals.jjjijijjjiijiiijjjiijiijjiijjiiiiijjijiijjijjjj()._initCardsGrp.TryGetValue(initcardgrp, out initCards);

            if (initCards != null)
            {
                // The first group entry is skipped here too, matching StartKillGame.
                for (int i = 1; i < initCards.Length; i++)
                {
                    var card = CardDraw.CreateCard(initCards[i], 0);
                    GameState.CardCollection.Add(card);
                }
            }

            //init hero cards
            string[] herocards;
            Cfg_Vals.ijijijjiijijiijiiijiiiijjjjjjjiijjijjjijjjijiii()._lvHeroCardsTag.TryGetValue(initcardgrp, out herocards);

            var joy = Cfg_Quest.jjijjiiiiiijjijijjjijjjjiijjjjjijjijiijijjiiiij().jiiijiijjjijiiiiijjiijijjjjijiiiijjjijjjiiijiii(Cfg_Vals.jjjjjjijjjjjiiiijjiiijijijjjijjijiiijjjjiijjjii()._newGameQuest);

            GameState.jiiijiijjjjiijiijijiiijjjjjiiijiijjijjijjjiiiij = CardDraw.ijjijjjijijijiijjjijjiijijiijjiiiijjjjiijjjiiij(joy);

            GameFlow.jjjjijijijiiijjjiiijjijijjiiiiiijjijjijjiiijjij(
                Cfg_Vals.jjijjjiijjiiijjjijjjjiijiijijjijiiijjjiijjjjjji()._newGameRoom,
                joy.iiijiiiiiijijijjiijjjiijijiijjijiijiijjjjjjijij(),
                joy.jiijiijijijijijiijiijjjijiijijijiijjjijiijjjiji(),
                "00",
                 false,
                 jijijjjjjjiijiiiiijijjijijjijjjiiiijjiijjjjjiii
             );
        }

        /// <summary>
        /// Forwards step unchanged to CycleCardWave.
        /// </summary>
        public void ScrollCardFromOne(int step)
        {
            CycleCardWave(step);
        }

        void ShowTitleBeforeClose()
        {
            // Same order as ShowTitleThenClose, but reads the title from another Cfg_BasePfb
            // instance accessor.
            UnityExtensions.SpawnHitEffect(Cfg_BasePfb.iijijjjijiiijjjijiijijiijjjijiijjjijiijjjiiiiii().ijijijjjiiijiiijijjiijjjijiijiiiiijjijijjiijiij()._title.loaded);

            ObjectUtil.jjiiiiiiiijjiiijjiiijijjjjjijjijijiijijjijijijj(this.gameObject);
        }
    }
}
