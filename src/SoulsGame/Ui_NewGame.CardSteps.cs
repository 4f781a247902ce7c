/*
 * Drives a card picker on the new-game screen: the Show*Cards methods load a tagged set of
 * Json_XObj entries, ordered by _sort, into cards, and the StepCard* methods move cardIndex by a
 * step with wrap-around and copy the chosen card's image, name and description into the UI. cards
 * and cardIndex are shared state, so a Show method must run before any step or confirm call.
 * ConfirmNewGame reads the entered name and the current card to reset the game, build the player
 * and starting cards, and enter the first quest's room. The remaining methods fade the screen or
 * tear the panel down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_NewGame : Ui_Generic
    {
        private void StepCardFx(int step = 0)
        {
            // Wraps within 1..Length-1, so stepping never shows index 0. With 5 cards, index 4
            // plus 1 becomes 1, and index 1 minus 1 becomes 0, which is below 1 and goes to 4.
            this.cardIndex += step;
            if (this.cardIndex > this.cards.Length - 1)
            {
                this.cardIndex = 1;
            }
            else
            {
                if (this.cardIndex < 1)
                {
                    this.cardIndex = this.cards.Length - 1;
                }
            }
            Json_XObj x = this.cards[this.cardIndex];
            this._charImg.texture = UnityExtensions.GetTexture(x._cardImg, "tex/fx/", true);
            // Clears the name field, so ConfirmNewGame rejects confirmation until the player types
            // a name.
            this._charName.text = "";
            this._descTitle.text = x.rName;
            this._desc.text = x.rDesc;
        }

        private void CloseToTitle()
        {
            // Hands the title UI's loaded value to SharedRunner.GetOrCreate before destroying this
            // panel's GameObject; CloseToTitleB, CloseToTitleC, CloseToTitleD and
            // CloseOnTitleReady repeat these two steps exactly.
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        private void StepCardRain(int step = 0)
        {
            // Full wrap over 0..Length-1: with 5 cards, 4 plus 1 gives 0 and 0 minus 1 gives 4.
            // With an empty array the last index is -1, cardIndex is set to 0 and the lookup below
            // throws.
            this.cardIndex += step;
            if (this.cardIndex > this.cards.Length - 1)
            {
                this.cardIndex = 0;
            }
            else
            {
                if (this.cardIndex < 0)
                {
                    this.cardIndex = this.cards.Length - 1;
                }
            }
            Json_XObj x = this.cards[this.cardIndex];
            this._charImg.texture = UnityExtensions.GetTexture(x._cardImg, "magic_rain", false);
            this._charName.text = "";
            this._descTitle.text = x.rName;
            this._desc.text = x.rDesc;
        }

        public void OnSelectCard(int step)
        {
            this.ShowCardAtOffsetWrapped(step);
        }

        public void FadeToNewGame()
        {
            // Fades with black through Ui_Loading.colorInOut and passes _showTitleAndClose as the
            // action; FadeToGame makes the same call with _closeOnBack and different float
            // arguments.
            Ui_Loading.colorInOut(UnityEngine.Color.black, new System.Action(this._showTitleAndClose), null, false, 1372f, 1208f);
        }

        private void DestroySelf()
        {
            // DestroySelfLate, DestroySelfNow and DestroySelfDeferred make this same single call.
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        private void StepCardChest(int step = 0)
        {
            // Same 1..Length-1 wrap as StepCardFx; OnSelectCardRain also routes here.
            this.cardIndex += step;
            if (this.cardIndex > this.cards.Length - 1)
            {
                this.cardIndex = 1;
            }
            else
            {
                if (this.cardIndex < 1)
                {
                    this.cardIndex = this.cards.Length - 1;
                }
            }
            Json_XObj x = this.cards[this.cardIndex];
            this._charImg.texture = UnityExtensions.GetTexture(x._cardImg, "chest2", true);
            this._charName.text = "";
            this._descTitle.text = x.rName;
            this._desc.text = x.rDesc;
        }

        /// <summary>
        /// Empty, so calling it has no effect, as with OnPanelClosed, OnStopHook and OnStopHookAlt.
        /// </summary>
        public void OnPanelOpened()
        {
        }

        public void ui_btnChangeChar(int step)
        {
            this.ShowCharacter(step);
        }

        public void OnStopHook()
        {
        }

        protected void ShowDefaultCards()
        {
            // Sorts ascending by _sort; List.Sort is not stable, so entries with equal _sort can
            // end up in any order.
            List<Json_XObj> list = ObjectConfig.Inst.Select("", true);
            list.Sort((Json_XObj a, Json_XObj b) => a._sort.CompareTo(b._sort));
            this.cards = list.ToArray();
            this.ShowCard(0);
            // Records the name shown right after setup; ConfirmNewGame refuses a name equal to
            // this, so the player has to change it before starting.
            Ui_NewGame.LastCharName = this._charName.text;
        }

        protected void ShowLevelCards()
        {
            List<Json_XObj> list = ObjectConfig.Inst.Select("lv", false);
            list.Sort((Json_XObj a, Json_XObj b) => a._sort.CompareTo(b._sort));
            this.cards = list.ToArray();
            // With cardIndex at 0, step 0 fails the below-1 test and lands on the last card.
            this.StepCardLevel(0);
            Ui_NewGame.LastCharName = this._charName.text;
        }

        protected void ShowRandomCards()
        {
            List<Json_XObj> list = ObjectConfig.Inst.Select("rand", true);
            list.Sort((Json_XObj a, Json_XObj b) => a._sort.CompareTo(b._sort));
            this.cards = list.ToArray();
            this.ShowCardAtOffsetWrapped(1);
            Ui_NewGame.LastCharName = this._charName.text;
        }

        public void ConfirmNewGame()
        {
            // An empty name or one still equal to the setup name shows the message keyed
            // team0Count and returns before any game state changes.
            if (this._charName.text.Length < 1 || this._charName.text == Ui_NewGame.LastCharName)
            {
                LayerUtil.ShowMessage("team0Count", default(Color), false);
                return;
            }
            // Resets first, so the player, cards and quest assigned below are written onto the
            // fresh state.
            GameState.ResetGame();
            // The current card's _id builds the player; its config's _initCardsGrp then selects
            // the starting card group.
            GameState.PlayerStats = CardDraw.CreateCard(this.cards[this.cardIndex]._id, 0);
            GameState.PlayerStats._name = this._charName.text;
            string group = GameState.PlayerStats.rObjCfg._initCardsGrp;
            string[] array2;
            // On a missing group the out array stays null and no starting cards are added.
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(group, out array2);
            if (array2 != null)
            {
                string[] array3 = array2;
                // Every entry of the group's array becomes a card.
                for (int i = 0; i < array3.Length; i++)
                {
                    // Starting cards pass 1 as the second CreateCard argument, where the player
                    // card passed 0.
                    Save_Card item = CardDraw.CreateCard(array3[i], 1);
                    GameState.CardCollection.Add(item);
                }
            }
            string[] array4;
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(group, out array4);
            // The quest id comes from Cfg_Vals._newGameQuest; its monster and drop lists feed
            // EnterRoom for _newGameRoom, with _closeOnBack as the callback.
            Json_Quest jq = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
            GameState.CurrentQuest = CardDraw.ToSaveQuest(jq);
            GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, jq.GetMonList(), jq.GetDropList(), "/objs", true, new System.Action(this._closeOnBack));
        }

        private void StepCardSand(int step = 0)
        {
            // Full 0..Length-1 wrap as in StepCardRain, and the name field gets a fixed label
            // rather than being cleared.
            this.cardIndex += step;
            if (this.cardIndex > this.cards.Length - 1)
            {
                this.cardIndex = 0;
            }
            else
            {
                if (this.cardIndex < 0)
                {
                    this.cardIndex = this.cards.Length - 1;
                }
            }
            Json_XObj x = this.cards[this.cardIndex];
            this._charImg.texture = UnityExtensions.GetTexture(x._cardImg, "sand", true);
            this._charName.text = "Got item";
            this._descTitle.text = x.rName;
            this._desc.text = x.rDesc;
        }

        public void OnPanelClosed()
        {
        }

        private void CloseToTitleB()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        private void StepCardLevel(int step = 0)
        {
            // Mixed wrap: overflow goes to 0, but anything below 1 goes to the last card. With 5
            // cards, 4 plus 1 gives 0 and 0 plus 1 gives 1, while 1 minus 1 gives 0 and then jumps
            // to 4, so index 0 is reached only moving forward.
            this.cardIndex += step;
            if (this.cardIndex > this.cards.Length - 1)
            {
                this.cardIndex = 0;
            }
            else
            {
                if (this.cardIndex < 1)
                {
                    this.cardIndex = this.cards.Length - 1;
                }
            }
            Json_XObj x = this.cards[this.cardIndex];
            this._charImg.texture = UnityExtensions.GetTexture(x._cardImg, "lv0", true);
            this._charName.text = "tradeValue";
            this._descTitle.text = x.rName;
            this._desc.text = x.rDesc;
        }

        private void DestroySelfLate()
        {
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        private void DestroySelfNow()
        {
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        public void OnSelectCardLit(int step)
        {
            // Routes to StepCardLit, which keeps the index within 1..Length-1.
            this.StepCardLit(step);
        }


        private void CloseOnTitleReady()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        public void OnSelectCardFx(int step)
        {
            this.ShowCardAtOffsetWrapped(step);
        }

        private void DestroySelfDeferred()
        {
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        public void OnSelectCardRain(int step)
        {
            // Routes to StepCardChest rather than StepCardRain, so the Chest wrap and texture path
            // apply.
            this.StepCardChest(step);
        }

        public void OnSelectCardChest(int step)
        {
            this.ShowCardAtOffsetWrapped(step);
        }

        private void StepCardAura(int step = 0)
        {
            // Same mixed wrap as StepCardLevel: overflow goes to 0, anything below 1 to the last
            // card.
            this.cardIndex += step;
            if (this.cardIndex > this.cards.Length - 1)
            {
                this.cardIndex = 0;
            }
            else
            {
                if (this.cardIndex < 1)
                {
                    this.cardIndex = this.cards.Length - 1;
                }
            }
            Json_XObj x = this.cards[this.cardIndex];
            this._charImg.texture = UnityExtensions.GetTexture(x._cardImg, "pfb/objs/", true);
            this._charName.text = "magic_aura";
            this._descTitle.text = x.rName;
            this._desc.text = x.rDesc;
        }

        private void StepCardMagicAura(int step = 0)
        {
            // Overflow goes to 1, but only negatives go to the last card: with 5 cards, 4 plus 1
            // gives 1, 1 minus 1 gives 0, and 0 minus 1 gives 4.
            this.cardIndex += step;
            if (this.cardIndex > this.cards.Length - 1)
            {
                this.cardIndex = 1;
            }
            else
            {
                if (this.cardIndex < 0)
                {
                    this.cardIndex = this.cards.Length - 1;
                }
            }
            Json_XObj x = this.cards[this.cardIndex];
            this._charImg.texture = UnityExtensions.GetTexture(x._cardImg, "★击杀所有敌人及增援（残余 {0} 增援 {1}）", false);
            this._charName.text = "No light object found on ";
            this._descTitle.text = x.rName;
            this._desc.text = x.rDesc;
        }

        private void CloseToTitleC()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(this.gameObject);
        }

        public void FadeToGame()
        {
            Ui_Loading.colorInOut(UnityEngine.Color.black, new System.Action(this._closeOnBack), null, false, 1158f, 1200f);
        }

        private void StepCardLit(int step = 0)
        {
            // Same 1..Length-1 wrap as StepCardFx.
            this.cardIndex += step;
            if (this.cardIndex > this.cards.Length - 1)
            {
                this.cardIndex = 1;
            }
            else
            {
                if (this.cardIndex < 1)
                {
                    this.cardIndex = this.cards.Length - 1;
                }
            }
            Json_XObj x = this.cards[this.cardIndex];
            this._charImg.texture = UnityExtensions.GetTexture(x._cardImg, ",", false);
            this._charName.text = "XObjLit";
            this._descTitle.text = x.rName;
            this._desc.text = x.rDesc;
        }

        private void StepCardMatch(int step = 0)
        {
            // Same mixed wrap as StepCardLevel: overflow goes to 0, anything below 1 to the last
            // card.
            this.cardIndex += step;
            if (this.cardIndex > this.cards.Length - 1)
            {
                this.cardIndex = 0;
            }
            else
            {
                if (this.cardIndex < 1)
                {
                    this.cardIndex = this.cards.Length - 1;
                }
            }
            Json_XObj x = this.cards[this.cardIndex];
            this._charImg.texture = UnityExtensions.GetTexture(x._cardImg, "match", true);
            this._charName.text = "0100";
            this._descTitle.text = x.rName;
            this._desc.text = x.rDesc;
        }

        public void OnStopHookAlt()
        {
        }

        private void CloseToTitleD()
        {
            SharedRunner.GetOrCreate(Cfg_BasePfb.Inst.ActiveUi._title.loaded);
            ObjectUtil.SafeDestroy(this.gameObject);
        }
    }
}
