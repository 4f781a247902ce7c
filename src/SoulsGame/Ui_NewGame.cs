/*
 * Drives a new-game window that pages through a sorted list of configured cards, showing the
 * selected card's image, name and description, and then starts a game from it. A loader fills the
 * cards array from ObjectConfig with a filter, sorts it, shows a card and records the name field's
 * text in LastCharName; scroll handlers then move cardIndex with wrap-around. A confirm handler
 * must run after a load: it rejects an empty name or one equal to LastCharName, resets GameState,
 * builds the player and starting cards from the card at cardIndex, and enters the configured first
 * room. The remaining private methods end the window by destroying its GameObject, some after
 * handing the title UI to SharedRunner.
 */
namespace SoulsGame
{
    using System;

    public partial class Ui_NewGame : Ui_Generic
    {

        /// <summary>
        /// Serialized so Unity can set these private references in the Inspector; every show method
        /// writes into all four.
        /// </summary>
        [UnityEngine.SerializeField]
        UnityEngine.UI.RawImage _charImg;
        [UnityEngine.SerializeField]
        UnityEngine.UI.InputField _charName;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Text _desc;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Text _descTitle;

        /// <summary>
        /// Filled and sorted by each loader; the show methods and confirm handlers index into it
        /// with cardIndex, so none of them may run before a loader.
        /// </summary>
        Json_XObj[] cards;

        /// <summary>
        /// Not reset by the loaders, so a reload starts from the previous position plus the
        /// loader's offset; for example, index 2 and LoadDungeonCards on five cards shows index 3.
        /// </summary>
        int cardIndex = 0;
        /// <summary>
        /// Static, so it is shared by every instance and outlives the window. Each loader stores
        /// the placeholder text the show method just wrote, which the confirm handlers treat as an
        /// unchanged name.
        /// </summary>
        static string LastCharName;

        #region click handler
        public void gotoSelectDungeon()
        {
            // Fades through black and runs _closeOnBack as the callback, which only destroys this
            // window.
            Ui_Loading.colorInOut(UnityEngine.Color.black, _closeOnBack, null, true, 1166f, 1815f);
        }

        public void gotoSelectChar()
        {
            // Same black transition, with LoadTitleThenHide as the callback.
            Ui_Loading.colorInOut(UnityEngine.Color.black, LoadTitleThenHide, null, true, 1417f, 548f);
        }
        #endregion

        protected void LoadDungeonCards()
        {
            var list = ObjectConfig.Inst.Select("dungeon", true);
            // The comparison delegate is built once and cached in CardSorter.SortComparison, so
            // later sorts reuse it; every loader sorts this way before copying to an array.
            list.Sort(CardSorter.SortComparison ?? (CardSorter.SortComparison = CardSorter.Instance.CompareBySort));
            cards = list.ToArray();
            ShowCardAtOffsetWrapped(1);
            LastCharName = _charName.text;
        }

        public void OnSelectionCleared()
        {
        }

        void _ChangeTitleScene()
        {
            // Hands the active UI's title entry to SharedRunner.GetOrCreate before destroying this
            // window; _ChangeCanvasSceneSelect, _returnToTitle, _showTitleAndHide and
            // _showTitleAndClose do the same two steps.
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }

        void _closeSelf()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        protected void _initList()
        {
            var list = ObjectConfig.Inst.Select("", false);
            list.Sort(CardSorter.SortComparison ?? (CardSorter.SortComparison = CardSorter.Instance.CompareBySort));
            cards = list.ToArray();
            // Offset 0 keeps the current index unless it is 0, which the show method turns into
            // the last index.
            ShowCardAtOffsetWrapped(0);
            LastCharName = _charName.text;
        }

        public void ScrollCardsForward(int _offset)
        {
            ShowCardAtOffsetWrapped(_offset);
        }

        public void ConfirmNewGame2()
        {
            // The name must have at least one character and differ from the text recorded at load
            // time, so leaving the placeholder in place is rejected with a message.
            if (_charName.text.Length < 1 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("pfb/fx/", default(UnityEngine.Color), true);
                return;
            }
            // The reset comes before any write to GameState, so the new player and starting cards
            // are added after it.
            GameState.ResetGame();
            // Creates the player from the card currently on show; the second argument is 0 here
            // and 1 in the other two confirm handlers.
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;
            var initGrp = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] initCards;
            // When the player's group has no entry, initCards stays null and no starting cards are
            // added.
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(initGrp, out initCards);
            string[] lvCards;

            if (initCards != null)
            {
                foreach (var cId in initCards)
                {
                    var card = CardDraw.CreateCard(cId, 0);
                    GameState.CardCollection.Add(card);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(initGrp, out lvCards);
            // The starting quest is looked up by the configured id, converted for GameState, and
            // its monster and drop lists feed the room entry.
            var quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);
            // HideOnMenu is passed as the callback; the other confirm handlers pass different
            // strings, flags and callbacks.
            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "kill", true, HideOnMenu);
        }

        protected void _reloadList()
        {
            var list = ObjectConfig.Inst.Select("", false);
            list.Sort(CardSorter.SortComparison ?? (CardSorter.SortComparison = CardSorter.Instance.CompareBySort));
            cards = list.ToArray();
            ShowCardAtOffsetClamped(1);
            // Records the placeholder written by ShowCardAtOffsetClamped, which differs from the
            // one ShowCardAtOffsetWrapped writes.
            LastCharName = _charName.text;
        }

        protected void _initCollect()
        {
            // Selects with the collect filter and true, as LoadDungeonCards does with its own
            // filter.
            var list = ObjectConfig.Inst.Select("collect", true);
            list.Sort(CardSorter.SortComparison ?? (CardSorter.SortComparison = CardSorter.Instance.CompareBySort));
            cards = list.ToArray();
            ShowCardAtOffsetWrapped(1);
            LastCharName = _charName.text;
        }

        void _ChangeCanvasSceneSelect()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }

        public void SelectDungeonCharacter(int _offset)
        {
            // Forwards the offset unchanged to ShowDungeonCharacter.
            ShowDungeonCharacter(_offset);
        }

        /// <summary>
        /// Adds the offset, then wraps: past the end goes to 0 and anything below 1 goes to the
        /// last index. With four cards, 3+1 gives 0, 0-1 gives 3, and 1-1 also gives 3. An empty
        /// array fails at the indexing with IndexOutOfRangeException.
        /// </summary>
        void ShowCardAtOffset(int _offset = 0)
        {
            cardIndex += _offset;
            if (cardIndex > cards.Length - 1)
                cardIndex = 0;
            else if (cardIndex < 1)
                cardIndex = cards.Length - 1;

            Json_XObj obj = cards[cardIndex];
            _charImg.texture = (UnityEngine.Texture)UnityExtensions.GetTexture(obj._cardImg, "snow", true);
            // Overwrites the name field with fixed text, which is what a loader then records in
            // LastCharName.
            _charName.text = "你需要等待某些技能卡结束";
            _descTitle.text = obj.rName;
            _desc.text = obj.rDesc;
        }

        void _closeAfterSelect()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        void _returnToTitle()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }

        void _showTitleAndHide()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }

        protected void _initUi()
        {
            var list = ObjectConfig.Inst.Select("Canvas", false);
            list.Sort(CardSorter.SortComparison ?? (CardSorter.SortComparison = CardSorter.Instance.CompareBySort));
            cards = list.ToArray();
            ShowCardAtOffsetWrapped(1);
            LastCharName = _charName.text;
        }

        public void ConfirmPauseCamera()
        {
            if (_charName.text.Length < 1 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("Pause Camera", default(UnityEngine.Color), false);
                return;
            }
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 1);
            GameState.PlayerStats._name = _charName.text;
            var initGrp = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(initGrp, out initCards);
            string[] lvCards;

            if (initCards != null)
            {
                // Starts at 0, so every entry of the starting group is added here,
                // like the loop in ConfirmNewGame2.
                for (int i = 0; i < initCards.Length; i++)
                {
                    var card = CardDraw.CreateCard(initCards[i], 0);
                    GameState.CardCollection.Add(card);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(initGrp, out lvCards);
            var quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);
            // Passes _closeOnBack as the callback, the same destroy-only method gotoSelectDungeon
            // uses.
            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "ColorPassX", false, _closeOnBack);
        }

        void _closeAfterStart()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        void _showTitleAndClose()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Same index arithmetic as ShowCardAtOffset; only the texture arguments and the
        /// placeholder text differ.
        /// </summary>
        void ShowCardAtOffsetClamped(int _offset = 0)
        {
            cardIndex += _offset;
            if (cardIndex > cards.Length - 1)
                cardIndex = 0;
            else if (cardIndex < 1)
                cardIndex = cards.Length - 1;

            Json_XObj obj = cards[cardIndex];
            _charImg.texture = (UnityEngine.Texture)UnityExtensions.GetTexture(obj._cardImg, "isCard", false);
            _charName.text = "zzz";
            _descTitle.text = obj.rName;
            _desc.text = obj.rDesc;
        }

        /// <summary>
        /// Used by most loaders and by ScrollCardsForward; for example, five cards at index 4 with
        /// offset 1 gives 0.
        /// </summary>
        void ShowCardAtOffsetWrapped(int _offset = 0)
        {
            cardIndex += _offset;
            if (cardIndex > cards.Length - 1)
                cardIndex = 0;
            else if (cardIndex < 1)
                cardIndex = cards.Length - 1;

            Json_XObj obj = cards[cardIndex];
            _charImg.texture = (UnityEngine.Texture)UnityExtensions.GetTexture(obj._cardImg, "RandomSpawnsCoroutine", true);
            _charName.text = "CanvasSceneSelect";
            _descTitle.text = obj.rName;
            _desc.text = obj.rDesc;
        }

        public void ScrollCardsBackward(int _offset)
        {
            // Forwards the offset unchanged to ShowCard.
            ShowCard(_offset);
        }

        void _closeAfterCancel()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        /// <summary>
        /// Wraps differently from the other show methods: past the end goes to 1 and below 0 goes
        /// to the last index. With four cards, 3+1 gives 1, 0-1 gives 3, and 1-1 gives 0.
        /// </summary>
        void _changeSkillCorType(int _offset = 0)
        {
            cardIndex += _offset;
            if (cardIndex > cards.Length - 1)
                cardIndex = 1;
            else if (cardIndex < 0)
                cardIndex = cards.Length - 1;

            Json_XObj obj = cards[cardIndex];
            _charImg.texture = (UnityEngine.Texture)UnityExtensions.GetTexture(obj._cardImg, "kill", false);
            _charName.text = "bravovio_flares";
            _descTitle.text = obj.rName;
            _desc.text = obj.rDesc;
        }

        void _closeOnBack()
        {
            ObjectUtil.SafeDestroy(gameObject);
        }

        #region click handler
        public void ConfirmSkillCast()
        {
            if (_charName.text.Length < 1 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("skillCastType", default(UnityEngine.Color), false);
                return;
            }
            GameState.ResetGame();
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 1);
            GameState.PlayerStats._name = _charName.text;
            var initGrp = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(initGrp, out initCards);
            string[] lvCards;

            if (initCards != null)
            {
                // Also adds every entry. Each card here is created with 1 as the second
                // argument, where the other confirm handlers pass 0.
                for (int i = 0; i < initCards.Length; i++)
                {
                    var card = CardDraw.CreateCard(initCards[i], 1);
                    GameState.CardCollection.Add(card);
                }

            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(initGrp, out lvCards);
            var quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
            GameState.CurrentQuest = CardDraw.ToSaveQuest(quest);
            // Ends like the other two confirm handlers, here passing CloseWindowLater as the
            // callback.
            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetMonList(), quest.GetDropList(), "gold", true, CloseWindowLater);
        }
        #endregion
    }
}
