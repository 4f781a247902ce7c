/*
 * Runs the new-game character pick: a list of config objects is loaded and sorted by id, then
 * paged with wrap-around to show one card's image, name field, title and description. The confirm
 * methods check the name field against the text captured after the first card was shown, reset the
 * game state, create the player card and its starting cards, set the current quest and enter the
 * configured room. Cancel and title actions fade to black and hand a callback to the fade. A card
 * list must be loaded by afterInit or LoadFilteredCardList before any paging or confirm call,
 * since they index cards by cardIndex.
 */
using System;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_NewGame : Ui_Generic
    {
        protected void afterInit()
        {
            // Sorting by _id ascending keeps paging order independent of the order Select returns.
            List<Json_XObj> objs = ObjectConfig.Inst.Select("/quest", false);
            objs.Sort((a, b) => { return a._id.CompareTo(b._id); });
            cards = objs.ToArray();
            chgItem(0);
            // chgItem has just written a fixed string into the name field; the confirm methods
            // treat that unchanged text, or an empty field, as no name entered.
            LastCharName = _charName.text;
        }
        public void OnCardSelected(int add)
        {
            ShowCardAtOffsetWrapped(add);
        }
        public void ConfirmCharacter()
        {
            // On rejection the message is shown and the method returns before ResetGame, so
            // GameState is left untouched.
            if (_charName.text.Length < 1 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("ui_deck", default(Color), true);
                return;
            }
            // The player card, its name, the starting cards and the quest are all written into
            // GameState after this reset.
            GameState.ResetGame();
            // The second CreateCard argument is 0 here and 1 in ConfirmNewName; apart from that,
            // the message key and the EnterRoom string, the two confirm methods match.
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;
            string heroGrp = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] heroesLs;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(heroGrp, out heroesLs);
            // When the hero group has no entry, heroesLs is null and no starting cards are added.
            if (heroesLs != null)
                for (int i = 0; i < heroesLs.Length; i++)
                {
                    // Each id in the group becomes one card created with argument 1 and is
                    // appended in list order.
                    Save_Card card = CardDraw.CreateCard(heroesLs[i], 1);
                    GameState.CardCollection.Add(card);
                }
            string[] ghHeroTagLs;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(heroGrp, out ghHeroTagLs);
            Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);
            // _closeOnBack is passed as the callback, so the screen stays up until the room load
            // calls it.
            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "{0:F0} %", false, _closeOnBack);
        }
        /// <summary>
        /// Follows the same steps as ConfirmCharacter; only the message key, the player CreateCard
        /// argument and the EnterRoom string differ.
        /// </summary>
        public void ConfirmNewName()
        {
            if (_charName.text.Length < 1 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("_m", default(Color), true);
                return;
            }
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 1);
            GameState.PlayerStats._name = _charName.text;
            string heroGrp = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] heroesLs;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(heroGrp, out heroesLs);
            if (heroesLs != null)
                for (int i = 0; i < heroesLs.Length; i++)
                {
                    Save_Card card = CardDraw.CreateCard(heroesLs[i], 1);
                    GameState.CardCollection.Add(card);
                }
            string[] ghHeroTagLs;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(heroGrp, out ghHeroTagLs);
            Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);
            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "unit0", false, _closeOnBack);
        }
        public void ui_btnCancel()
        {
            // Fades to black with 0.3 and 0.9 as the timing arguments and passes
            // _showTitleAndClose as the callback.
            Ui_Loading.colorInOut(Color.black, _showTitleAndClose, null, true, 0.3f, 0.9f);
        }
        public void ClickPrevious(int add) { ShowCardAtOffsetWrapped(add); }
        public void ClickNext(int add) { ShowCardAtOffsetWrapped(add); }
        public void ClickCancelCard(int add) { ShowCardAtOffsetWrapped(add); }
        /// <summary>
        /// The wrap fixes only one step past either end. With 5 cards, index 4 + 1 gives 5 and
        /// becomes 0, and 0 - 1 gives -1 and becomes 4. Adding 7 at index 4 gives 11, which also
        /// becomes 0. cards must hold at least one entry, because index 0 is read even when the
        /// list is empty.
        /// </summary>
        void chgItem(int add = 0)
        {
            cardIndex += add;
            if (cardIndex > cards.Length - 1) cardIndex = 0;
            else if (cardIndex < 0) cardIndex = cards.Length - 1;
            Json_XObj curObj = cards[cardIndex];
            _charImg.texture = UnityExtensions.GetTexture(curObj._cardImg, "clear", true);
            // The name field gets a fixed string, not the card's name, and this is the text
            // LastCharName records.
            _charName.text = "tex/fx/";
            _descTitle.text = curObj.rName;
            _desc.text = curObj.rDesc;
        }
        /// <summary>
        /// Uses the same wrap as chgItem and differs only in the texture string and the name text
        /// it writes.
        /// </summary>
        private void ShowPreviousCard2(int add = 0)
        {
            cardIndex += add;
            if (cardIndex > cards.Length - 1) cardIndex = 0;
            else if (cardIndex < 0) cardIndex = cards.Length - 1;
            Json_XObj curObj = cards[cardIndex];
            _charImg.texture = UnityExtensions.GetTexture(curObj._cardImg, "==", true);
            _charName.text = "abyss";
            _descTitle.text = curObj.rName;
            _desc.text = curObj.rDesc;
        }
        /// <summary>
        /// Also matches chgItem, except that GetTexture gets false as its third argument.
        /// </summary>
        private void ShowCard(int add = 0)
        {
            cardIndex += add;
            if (cardIndex > cards.Length - 1) cardIndex = 0;
            else if (cardIndex < 0) cardIndex = cards.Length - 1;
            Json_XObj curObj = cards[cardIndex];
            _charImg.texture = UnityExtensions.GetTexture(curObj._cardImg, "supply", false);
            _charName.text = "_UvOff";
            _descTitle.text = curObj.rName;
            _desc.text = curObj.rDesc;
        }
        protected void LoadFilteredCardList()
        {
            // Uses a different Select path, with true as the second argument, and is sorted by _id
            // like afterInit.
            List<Json_XObj> objs = ObjectConfig.Inst.Select(",", true);
            objs.Sort((a, b) => { return a._id.CompareTo(b._id); });
            cards = objs.ToArray();
            ShowCard(0);
            // Captured after the first card is shown, for the same name check as in afterInit.
            LastCharName = _charName.text;
        }
        public void ui_btnDiy()
        {
        }
        public void OpenDiy() {
            // Fades to black and passes _closeOnBack as the callback.
            Ui_Loading.colorInOut(Color.black, _closeOnBack, null, true, 175, 71);
        }
        public void FadeToTitle()
        {
            // Fades to black, then the callback loads the title and destroys this screen.
            Ui_Loading.colorInOut(Color.black, LoadTitleOnShow, null, true, 1737f, 1954f);
        }
        public void ResetView()
        {
        }
        public void Refresh()
        {
        }
        public void OnPointerLeave()
        {
        }
        /// <summary>
        /// Each title loader calls GetOrCreate with the active UI's title value and then destroys
        /// this screen object; the HideOn methods below only destroy it.
        /// </summary>
        private void LoadTitleAndHide()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void LoadTitleThenHide()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void LoadTitleOnShow()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void LoadTitleOnHide()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void HideOnReturn()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }
        /// <summary>
        /// Destroys this screen without loading the title, so another screen must already be in
        /// place.
        /// </summary>
        private void HideOnBack()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void HideOnCancel()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void HideOnExit()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void HideOnClose()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void HideOnQuit()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void HideOnEscape()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void HideOnLeave()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }
        private void HideOnMenu()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }
    }
}
