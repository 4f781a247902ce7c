/*
 * Starts a new run from a character picker: OnSetupBase loads the 'leader' entries in CardSorter
 * order into cards, shows one, and records the name field in LastCharName. The picker state
 * (cards, cardIndex, LastCharName) is shared by every method here. Each start method rejects a
 * name that is still equal to LastCharName, then resets GameState, creates the player card from
 * cards[cardIndex], adds starting cards from the config group keyed by the player's _objTypeId,
 * and stores the configured new-game quest. It then calls GameFlow.EnterRoom with one of the close
 * callbacks, which destroy this window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_NewGame : Ui_Generic
    {
        /// <summary>
        /// Validates the typed name, rebuilds GameState for the selected hero and enters the
        /// new-game room, passing CloseOnTitleLoaded as the callback. A rejected name shows a
        /// message and leaves GameState untouched, because the return comes before ResetGame.
        /// </summary>
        public void OnClickRogue()
        {
            if (_charName.text.Length < 0 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("", default(Color), true);
                return;
            }

            // The save is reset before anything below writes the new hero, its cards and its quest
            // into GameState.
            GameState.ResetGame();
            // cardIndex must be a valid index into cards, which ShowCharacter keeps in range;
            // PlayerStats is replaced only after ResetGame has run.
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;
            // _objTypeId is the key for both config lookups below; if the key is missing,
            // initCards stays null and no starting cards are added.
            string imgName = GameState.PlayerStats._objTypeId;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(imgName, out initCards);
            if (initCards != null)
            {
                // Counting starts at 1, so the group's first entry is not added; with a
                // three-entry group, only entries 1 and 2 become cards. StartHeroGame walks the
                // whole array instead.
                for (int i = 1; i < initCards.Length; i++)
                {
                    var card = CardDraw.CreateCard(initCards[i], 0);
                    GameState.CardCollection.Add(card); // 初始卡牌
                }
            }

            string[] lvTags = null;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(imgName, out lvTags);
            // 找到关卡填充UI
            var quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);

            // The quest is stored in save form before EnterRoom, which also receives the same
            // quest's monster and drop lists.
            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);

            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "SpriteCollection '", false, CloseOnTitleLoaded);
        }

        /// <summary>
        /// Same steps as OnClickRogue; only the rejection message and the last two EnterRoom
        /// arguments differ, here true and _closeOnBack.
        /// </summary>
        public void StartNewGameAlt() {
            if (_charName.text.Length < 0 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("\n\n", default(Color), false);
                return;
            }

            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;
            string imgName = GameState.PlayerStats._objTypeId;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(imgName, out initCards);
            if (initCards != null)
            {
                for (int i = 1; i < initCards.Length; i++)
                {
                    var card = CardDraw.CreateCard(initCards[i], 0);
                    GameState.CardCollection.Add(card); // 初始卡牌
                }
            }

            string[] lvTags = null;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(imgName, out lvTags);
            // 找到关卡填充UI
            var quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);

            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);

            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "{0}_{1}:{2}", true, _closeOnBack);
        }

        /// <summary>
        /// EnterRoom calls this back; it runs the title UI's loaded entry through SharedRunner
        /// before destroying this window's GameObject.
        /// </summary>
        private void CloseOnTitleLoaded()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);

            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Fills cards with the 'leader' entries in CardSorter order and shows the entry at the
        /// current cardIndex. LastCharName is taken after ShowCharacter has written the name field,
        /// so the start methods can tell whether the player has typed since. With no entries, cards
        /// is empty and ShowCharacter's cards[0] throws.
        /// </summary>
        protected override void OnSetupBase()
        {
            var xobjs = ObjectConfig.Inst.Select("leader", false);
            xobjs.Sort(CardSorter.Instance.CompareBySort);
            cards = xobjs.ToArray();

            ShowCharacter(0);

            LastCharName = _charName.text;
        }

        /// <summary>
        /// Matches OnClickRogue except that starting cards are created with 1 rather than 0 as the
        /// second CreateCard argument, and CloseWindowNow is the callback.
        /// </summary>
        public void StartCardGame()
        {
            if (_charName.text.Length < 0 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("card", default(Color), true);
                return;
            }

            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;
            string imgName = GameState.PlayerStats._objTypeId;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(imgName, out initCards);
            if (initCards != null)
            {
                for (int i = 1; i < initCards.Length; i++)
                {
                    var card = CardDraw.CreateCard(initCards[i], 1);
                    GameState.CardCollection.Add(card); // 初始卡牌
                }
            }

            string[] lvTags = null;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(imgName, out lvTags);
            // 找到关卡填充UI
            var quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);

            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);

            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "ic/Bow_eq_icon_nb", false, CloseWindowNow);
        }

        /// <summary>
        /// Fades to black and runs _closeOnBack afterwards.
        /// </summary>
        public void OnClickLeftBtn()
        {
            Ui_Loading.colorInOut(Color.black, _closeOnBack, null, true, 395f, 198f);
        }

        /// <summary>
        /// Passes the button's offset straight to ShowCardAtOffsetWrapped without checking it.
        /// </summary>
        public void OnClickRightBtn(int value) {

            ShowCardAtOffsetWrapped(value);
        }

        /// <summary>
        /// Same body as CloseOnTitleLoaded.
        /// </summary>
        private void CloseWindow()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);

            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Moves cardIndex by value and wraps one step only. With 5 cards, index 4 plus 1 gives 5,
        /// which resets to 0, and index 0 minus 1 gives -1, which becomes 4. Overshooting the end
        /// by more than one still lands on 0, not on the remainder.
        /// </summary>
        private void ShowCharacter(int value = 0)
        {
            cardIndex += value;
            if (cardIndex > cards.Length - 1)
            {
                cardIndex = 0;
            }
            else if (cardIndex < 0)
            {
                cardIndex = cards.Length - 1;
            }
            var temp = cards[cardIndex];
            // Writing the name field here replaces anything the player typed whenever the
            // character changes.
            _charImg.texture = UnityExtensions.GetTexture(temp._cardImg, "kill", false);
            _charName.text = "";
            _descTitle.text = temp.rName;
            _desc.text = temp.rDesc;
        }

        /// <summary>
        /// Unlike the other start methods, this check needs at least one character, the player card
        /// is created with 1, and every entry of the starting group, index 0 included, becomes a
        /// card.
        /// </summary>
        public void StartHeroGame()
        {
            if (_charName.text.Length < 1 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("", default(Color), false);
                return;
            }

            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 1);
            GameState.PlayerStats._name = _charName.text;
            string imgName = GameState.PlayerStats._objTypeId;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(imgName, out initCards);
            if (initCards != null)
            {
                foreach (var item in initCards)
                {
                    var card = CardDraw.CreateCard(item, 0);
                    GameState.CardCollection.Add(card); // 初始卡牌
                }
            }

            string[] lvTags = null;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(imgName, out lvTags);
            // 找到关卡填充UI
            var quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);

            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);

            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "Horizontal", true, _closeOnBack);
        }

        /// <summary>
        /// CloseWindowFromMenu, CloseWindowNow, CloseWindowLater, CloseWindowDirect and
        /// CloseWindowFinal only destroy this GameObject and skip the SharedRunner step.
        /// </summary>
        private void CloseWindowFromMenu()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void OnResetClicked() {

        }

        private void CloseWindowNow()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        private void CloseWindowLater()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Counterpart of OnSetupBase for 'dungeon' entries, with the same sort order; it calls
        /// StepCardChest(1) before LastCharName is captured.
        /// </summary>
        protected void LoadDungeonCharacters()
        {
            var xobjs = ObjectConfig.Inst.Select("dungeon", false);
            xobjs.Sort(CardSorter.Instance.CompareBySort);
            cards = xobjs.ToArray();

            StepCardChest(1);

            LastCharName = _charName.text;
        }

        private void CloseWindowDirect()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Same wrap rule as ShowCharacter, but it loads the texture with different arguments and
        /// puts a fixed string into the name field.
        /// </summary>
        private void ShowDungeonCharacter(int value = 0)
        {
            cardIndex += value;
            if (cardIndex > cards.Length - 1)
            {
                cardIndex = 0;
            }
            else if (cardIndex < 0)
            {
                cardIndex = cards.Length - 1;
            }
            var temp = cards[cardIndex];
            _charImg.texture = UnityExtensions.GetTexture(temp._cardImg, "spaceTimeShard", true);
            _charName.text = "ui_recruit";
            _descTitle.text = temp.rName;
            _desc.text = temp.rDesc;
        }

        public void OnCancelClicked() {

        }

        private void CloseWindowFinal()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Follows OnClickRogue's steps, differing only in the rejection message and the EnterRoom
        /// arguments, and ends with _closeOnBack.
        /// </summary>
        public void StartIconGame()
        {
            if (_charName.text.Length < 0 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("", default(Color), false);
                return;
            }

            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;
            string imgName = GameState.PlayerStats._objTypeId;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(imgName, out initCards);
            if (initCards != null)
            {
                for (int i = 1; i < initCards.Length; i++)
                {
                    var card = CardDraw.CreateCard(initCards[i], 0);
                    GameState.CardCollection.Add(card); // 初始卡牌
                }
            }

            string[] lvTags = null;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(imgName, out lvTags);
            // 找到关卡填充UI
            var quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);

            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);

            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "icon", false, _closeOnBack);
        }
    }
}
