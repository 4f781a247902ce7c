/*
 * Drives a character-selection screen that steps through a shared cards array of config entries
 * sorted by _sort, shows the selected entry's image and text, and starts a game from it. Each
 * loader fills cards, runs a display step and records the current name text in LastCharName. The
 * start methods refuse to proceed while the name field is empty or still equals that recorded
 * text. On success they save state, create the player card from cards[cardIndex], add the group's
 * initial cards, set the starting quest and hand control to GameFlow.vp with a completion
 * callback, while several callbacks and close methods destroy this object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

namespace SoulsGame
{
	public partial class Ui_NewGame : Ui_Generic
	{
        public void StartNewGame()
        {
            // The name must be non-empty and differ from LastCharName, the text captured when
            // cards were loaded; otherwise a message is shown and nothing is saved or created.
            if (_charName.text.Length == 0 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("tex/skills/", default(Color), true);
                return;
            }
            // Save runs before PlayerStats and the card collection are changed below.
            GameState.Save();
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;
            // The player's card group keys both config tables; if it has no initial-card entry,
            // TryGetValue leaves initCards null and no cards are added.
            string grp = GameState.PlayerStats.json()._initCardsGrp;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(grp, out initCards);
            string[] lvTags;
            if (initCards != null)
            {
                // Every listed id becomes a new card created with 1 as its second argument,
                // whereas the player card itself is created with 0.
                foreach (string card in initCards)
                {
                    Save_Card sc = CardDraw.CreateCard(card, 1);
                    GameState.CardCollection.Add(sc);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(grp, out lvTags);
            Json_Quest startQuest = Cfg_Quest.Inst.quest(Cfg_Vals.Inst._newGameQuest);
            GameState.curQuest = CardDraw.initQuest(startQuest);
            // Passes the configured room, the quest's s() and f() values and HideOnBack as the
            // callback.
            GameFlow.vp(Cfg_Vals.Inst._newGameRoom, startQuest.s(), startQuest.f(), "bravovio_explosions2", true, HideOnBack);
        }
        void CallbackOnNewGameRoomFinish()
        {
            // Spawns the title prefab's loaded effect before this screen's GameObject is
            // destroyed.
            UnityExtensions.SpawnHitEffect(Cfg_BasePfb.Inst()._title.loaded);
            ObjectUtil.DestroyObject(gameObject);
        }
        public void ShowLoadingScreen2()
        {
            Ui_Loading.Ins(Color.black, ShowNameTitleA, null, false, 1368f, 1112f);
        }
        public void ShowNextCard(int offset)
        {
            ChCard(offset);
        }
        protected override void LoadLvUpCards()
        {
            List<Json_XObj> xObjArray = new List<Json_XObj>();
            xObjArray = ObjectConfig.Inst().xObjArray("cardLvUp", false);
            // Ascending by _sort via subtraction: entries with _sort 5 and 2 compare as 3, so the
            // 2 comes first.
            xObjArray.Sort(delegate(Json_XObj l, Json_XObj r) {
                int ret = l._sort - r._sort;
                return ret;
            });
            cards = xObjArray.ToArray();
            StepCardRain(0);
            // Captured after the display step; the start methods reject a name still equal to it,
            // so the player has to change it.
            LastCharName = _charName.text;
        }
        /// <summary>
        /// Wraps into 1..Length-1, so index 0 is never reached here: with 4 cards, 4 wraps to 1 and
        /// 0 wraps to 3.
        /// </summary>
        void AdvanceCardIndex(int offset = 0)
        {
            cardIndex += offset;
            if (cardIndex >= cards.Length)
            {
                cardIndex = 1;
            }
            else if (cardIndex < 1)
            {
                cardIndex = cards.Length - 1;
            }
            Json_XObj newHero = cards[cardIndex];
            _charImg.texture = (Texture)UnityExtensions.GetTexture(newHero._cardImg, "name", false);
            _charName.text = "Fx";
            _descTitle.text = newHero.locName();
            _desc.text = newHero.desc();
        }
        public void OnEnterEmpty()
        {
        }
        public void ShowPreviousCard(int offset)
        {
            ShowDungeonCharacter(offset);
        }
        public void StartRelicGame()
        {
            if (_charName.text.Length == 0 || _charName.text == LastCharName)
            {
                LayerUtil.ShowMessage("抵抗:", default(Color), true);
                return;
            }
            GameState.Save();
            GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
            GameState.PlayerStats._name = _charName.text;
            string grp = GameState.PlayerStats.json()._initCardsGrp;
            string[] initCards;
            Cfg_Vals.Inst._initCardsGrp.TryGetValue(grp, out initCards);
            string[] lvTags;
            if (initCards != null)
            {
                // Starts at index 1, so the group's first listed card is not added, unlike
                // StartNewGame.
                for (int i = 1; i < initCards.Length; i++)
                {
                    string card = initCards[i];
                    Save_Card sc = CardDraw.CreateCard(card, 1);
                    GameState.CardCollection.Add(sc);
                }
            }
            Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(grp, out lvTags);
            Json_Quest startQuest = Cfg_Quest.Inst.quest(Cfg_Vals.Inst._newGameQuest);
            GameState.curQuest = CardDraw.initQuest(startQuest);
            // Differs from StartNewGame by passing false and CallbackOnRelicGameRoomFinish.
            GameFlow.vp(Cfg_Vals.Inst._newGameRoom, startQuest.s(), startQuest.f(), "/relics", false, CallbackOnRelicGameRoomFinish);
        }
        void CallbackOnNewGameQuestFinish()
        {
            // Same sequence as CallbackOnNewGameRoomFinish: effect first, then the GameObject is
            // destroyed.
            UnityExtensions.SpawnHitEffect(Cfg_BasePfb.Inst()._title.loaded);
            ObjectUtil.DestroyObject(gameObject);
        }
        protected override void LoadGoldCards()
        {
            List<Json_XObj> xObjArray = new List<Json_XObj>();
            // Uses a different ObjectConfig instance and key than LoadLvUpCards, with true as the
            // second argument.
            xObjArray = ObjectConfig.LoadInstanceA().xObjArray("item_gold", true);
            xObjArray.Sort(delegate(Json_XObj l, Json_XObj r) {
                int ret = l._sort - r._sort;
                return ret;
            });
            cards = xObjArray.ToArray();
            ShowNextCard3(0);
            LastCharName = _charName.text;
        }
        public void OnExitEmpty()
        {
        }
        protected override void LoadTagCards()
        {
            List<Json_XObj> xObjArray = new List<Json_XObj>();
            xObjArray = ObjectConfig.LoadInstanceE().xObjArray("tag", true);
            xObjArray.Sort(delegate(Json_XObj l, Json_XObj r) {
                int ret = l._sort - r._sort;
                return ret;
            });
            cards = xObjArray.ToArray();
            // Displays with offset 1 rather than the 0 used by the other loaders.
            ChQuestAction(1);
            LastCharName = _charName.text;
        }
        void CloseWindow2()
        {
            ObjectUtil.DestroyObject(gameObject);
        }
        void CloseOnBack()
        {
            ObjectUtil.DestroyObject(gameObject);
        }
        /// <summary>
        /// Wraps over the full range 0..Length-1: with 3 cards, 3 becomes 0 and -1 becomes 2.
        /// </summary>
        void StepCardIndexWrapZero(int offset = 0)
        {
            cardIndex += offset;
            if (cardIndex >= cards.Length)
            {
                cardIndex = 0;
            }
            else if (cardIndex < 0)
            {
                cardIndex = cards.Length - 1;
            }
            Json_XObj newHero = cards[cardIndex];
            _charImg.texture = (Texture)UnityExtensions.GetTexture(newHero._cardImg, "_h", true);
            _charName.text = "{0} = {1},";
            _descTitle.text = newHero.locName();
            _desc.text = newHero.desc();
        }
        /// <summary>
        /// Same wrapping as StepCardIndexWrapZero, but the title comes from rName and the
        /// description from iDesc().
        /// </summary>
        void CycleCardIndex(int offset = 0)
        {
            cardIndex += offset;
            if (cardIndex >= cards.Length)
            {
                cardIndex = 0;
            }
            else if (cardIndex < 0)
            {
                cardIndex = cards.Length - 1;
            }
            Json_XObj newHero = cards[cardIndex];
            _charImg.texture = (Texture)UnityExtensions.GetTexture(newHero._cardImg, "", true);
            _charName.text = "Empty";
            _descTitle.text = newHero.rName;
            _desc.text = newHero.iDesc();
        }
        void CallbackContinueOnNewGameRoomFinish()
        {
            ObjectUtil.DestroyObject(gameObject);
        }
	}

}
