/*
 * Runs a new-game screen that keeps cardIndex into the cards array, wraps it on each step, and
 * writes the chosen card's texture, title and description into the screen's image and labels.
 * LoadCardList or _XObjReload2 has to run first. Each fills cards from a config list sorted with
 * CardSorter, redraws at step 0, and records the name field in LastCharName. The confirm methods
 * compare the name field with that recorded text, then reset GameState, build the player and
 * starter cards from the selected entry, attach new-game quest data and enter the new-game room.
 * The other handlers forward a step to other refresh methods, start a black fade, or destroy this
 * object, some after spawning an effect.
 */
namespace SoulsGame {
	using System.Collections.Generic;
	using DG.Tweening;
	using UnityEngine;
	using UnityEngine.UI;

	public partial class Ui_NewGame : Ui_Generic {
		private void ScrollCard(int val = 0) {
			cardIndex += val;
			// Wraps over the full range. With 5 cards, 4 + 1 goes to 0, and 0 - 1 goes to 4. Any
			// larger step also lands on an end rather than stepping modulo. An empty array still
			// throws on the lookup below.
			if (cardIndex > cards.Length - 1) {
				cardIndex = 0;
			} else if (cardIndex < 0) {
				cardIndex = cards.Length - 1;
			}
			var xObj = cards[cardIndex];
			_charImg.texture = (Texture)UnityExtensions.GetTexture(xObj._cardImg, "hp", false);
			// Clears the name field, so a LastCharName read right after this refresh is empty.
			_charName.text = "";
			_descTitle.text = xObj.Tit();
			_desc.text = xObj.Desc();
		}

		public void OnNextCard(int val) {
			_ShowCard(val);
		}

		public void OnPrevCard(int val) {
			_SelectCard(val);
		}

		private void RefreshTitleAndUnlock() {
			UnityExtensions.SpawnHitEffect(Cfg_BasePfb.Get().TitleCtrl()._title.loaded);
			ObjectUtil.DestroyObject(this.gameObject);
		}

		protected override void LoadCardList() {
			List<Json_XObj> list = ObjectConfig.LoadInstanceA().Dict("drop_gold", true);
			// Sorting before ToArray fixes the order that cardIndex steps through.
			list.Sort(CardSorter.Instance.CompareBySort);
			cards = list.ToArray();
			// A step of 0 leaves cardIndex in place and only redraws, though an index already past
			// the end still wraps to 0.
			CycleCardIcon(0);
			// LastCharName is read after the redraw, so it holds whatever that refresh wrote into
			// the name field. A confirm is refused until that text changes.
			LastCharName = _charName.text;
		}

		public void OnCardScrolled(int val) {
			ShiftCardFromOne(val);
		}

		public void ShowLoadingScreen() {
			// _Back is handed to the fade rather than called here, so it runs only when Ui_Loading
			// invokes it.
			Ui_Loading.FadeInThenOut(Color.black, _Back, null, true, 360, 1943);
		}

		private void _InitValue2(int val = 0) {
			cardIndex += val;
			// Same wrap as ScrollCard: with 3 cards and cardIndex 2, a val of 1 gives 0.
			if (cardIndex > cards.Length - 1) {
				cardIndex = 0;
			} else if (cardIndex < 0) {
				cardIndex = cards.Length - 1;
			}
			var xObj = cards[cardIndex];
			_charImg.texture = (Texture)UnityExtensions.GetTexture(xObj._cardImg, "", false);
			// Writes a fixed string into the name field, which the confirm methods then compare
			// with LastCharName.
			_charName.text = "guide_objCtrl";
			_descTitle.text = xObj.Tit2();
			_desc.text = xObj.Desc2();
		}

		private void _Close() {
			ObjectUtil.DestroyObject(this.gameObject);
		}

		private void _InitValue3(int val = 0) {
			cardIndex += val;
			if (cardIndex > cards.Length - 1) {
				cardIndex = 0;
			} else if (cardIndex < 0) {
				cardIndex = cards.Length - 1;
			}
			var xObj = cards[cardIndex];
			_charImg.texture = (Texture)UnityExtensions.GetTexture(xObj._cardImg, "{0:+0;-0}", true);
			_charName.text = "tex/skills/";
			_descTitle.text = xObj.SkillTit();
			_desc.text = xObj.Desc3();
		}

		public void _CreateCardGrp_Check2() {
			// Refuses to start while the name field still equals the text recorded at load. The
			// message is shown and no game state is touched.
			if (_charName.text.Length < 0 || _charName.text == LastCharName) {
				LayerUtil.ShowMessage("金币不够", default(Color), false);
				return;
			}

			// Clearing first means the starter cards added below go into an emptied collection
			// instead of joining the previous run's cards.
			GameState.ClearCards();
			// The player object is itself created as a card from the selected entry's _id, with 1
			// as the second argument, and then takes the typed name.
			GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 1);
			GameState.PlayerStats._name = _charName.text;
			var heroGrpKey = GameState.PlayerStats.GetCfg2()._initCardsGrp;
			// A group key missing from the config leaves heroCards null, so the player starts with
			// no extra cards.
			Cfg_Vals.Get5()._initCardsGrp.TryGetValue(heroGrpKey, out var heroCards);
			if (heroCards != null) {
				foreach (var cardName in heroCards) {
					var sCard = CardDraw.CreateCard(cardName, 1);
					GameState.CardCollection.Add(sCard);
				}
			}
			Cfg_Vals.Get6()._lvHeroCardsTag.TryGetValue(heroGrpKey, out _);
			// Quest data is set before EnterRoom, which also receives the quest's name and
			// description and _OnEnterRoom2 as its callback.
			var newGameQuest = Cfg_Quest.Get2().Find2(Cfg_Vals.Get7()._newGameQuest);
			GameState.QuestData = CardDraw.NewQuestData(newGameQuest);
			GameFlow.EnterRoom(Cfg_Vals.Get8()._newGameRoom, newGameQuest.Name2(), newGameQuest.Desc2(), " ", false, _OnEnterRoom2);
		}

		public void ConfirmNewGame3() {
			if (_charName.text.Length < 0 || _charName.text == LastCharName) {
				LayerUtil.ShowMessage("gold", default(Color), false);
				return;
			}

			GameState.ClearCards();
			// Same sequence as _CreateCardGrp_Check2, but through the unnumbered config getters,
			// with 0 for the player card, 1 for each starter card, and _OnEnterRoom as callback.
			GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
			GameState.PlayerStats._name = _charName.text;
			var heroGrpKey = GameState.PlayerStats.GetCfg()._initCardsGrp;
			Cfg_Vals.Get()._initCardsGrp.TryGetValue(heroGrpKey, out var heroCards);
			if (heroCards != null) {
				for (int i = 0; i < heroCards.Length; i++) {
					var sCard = CardDraw.CreateCard(heroCards[i], 1);
					GameState.CardCollection.Add(sCard);
				}
			}
			Cfg_Vals.Get2()._lvHeroCardsTag.TryGetValue(heroGrpKey, out _);
			var newGameQuest = Cfg_Quest.Get().Find(Cfg_Vals.Get3()._newGameQuest);
			GameState.QuestData = CardDraw.NewQuestData(newGameQuest);
			GameFlow.EnterRoom(Cfg_Vals.Get4()._newGameRoom, newGameQuest.Name(), newGameQuest.Desc(), "zzz", true, _OnEnterRoom);
		}

		public void _tex_goHome() {
			Ui_Loading.ShowFade(Color.black, _Back2, null, true, 1128, 209);
		}

		private void _InitValue4(int val = 0) {
			cardIndex += val;
			// Like ScrollCard, this wraps over the full range.
			if (cardIndex > cards.Length - 1) {
				cardIndex = 0;
			} else if (cardIndex < 0) {
				cardIndex = cards.Length - 1;
			}
			var xObj = cards[cardIndex];
			_charImg.texture = (Texture)UnityExtensions.GetTexture(xObj._cardImg, "name", false);
			// Like _InitValue2, leaves fixed text in the name field rather than clearing it.
			_charName.text = "packNum";
			_descTitle.text = xObj.Tit3();
			_desc.text = xObj.Desc3();
		}

		public void OnCardPreviewNext(int val) {
			_PreviewCard(val);
		}

		private void _tex_continueLast() {
			// The effect is spawned from the title controller's loaded value before the screen is
			// destroyed.
			UnityExtensions.SpawnHitEffect(Cfg_BasePfb.Get2().TitleCtrl2()._title.loaded);
			ObjectUtil.DestroyObject(this.gameObject);
		}

		private void _tex_changePlayer() {
			UnityExtensions.SpawnHitEffect(Cfg_BasePfb.Get3().TitleCtrl3()._title.loaded);
			ObjectUtil.DestroyObject(this.gameObject);
		}

		public void _Ui_NewGame() {
		}

		public void OnHideA() {
		}

		private void _InitValue5(int val = 0) {
			cardIndex += val;
			if (cardIndex > cards.Length - 1) {
				cardIndex = 0;
			} else if (cardIndex < 0) {
				cardIndex = cards.Length - 1;
			}
			var xObj = cards[cardIndex];
			_charImg.texture = (Texture)UnityExtensions.GetTexture(xObj._cardImg, "tex/cards/", false);
			// Unlike the other refresh methods, fills the title and description from the rName and
			// rDesc fields rather than method calls.
			_charName.text = "不名的穿越者";
			_descTitle.text = xObj.rName;
			_desc.text = xObj.rDesc;
		}

		public void _SetHeroInfoR(int val) {
			StepCardChest(val);
		}

		public void _CreateCardGrp_Check() {
			if (_charName.text.Length < 0 || _charName.text == LastCharName) {
				LayerUtil.ShowMessage("bt", default(Color), true);
				return;
			}

			GameState.ClearCards();
			// Unlike the other two confirms, passes 0 both for the player card and for each
			// starter card, and shows its message with true as the last argument.
			GameState.PlayerStats = CardDraw.CreateCard(cards[cardIndex]._id, 0);
			GameState.PlayerStats._name = _charName.text;
			var heroGrpKey = GameState.PlayerStats.GetCfg2()._initCardsGrp;
			Cfg_Vals.Get9()._initCardsGrp.TryGetValue(heroGrpKey, out var heroCards);
			if (heroCards != null) {
				foreach (var cardName in heroCards) {
					var sCard = CardDraw.CreateCard(cardName, 0);
					GameState.CardCollection.Add(sCard);
				}
			}
			Cfg_Vals.Get10()._lvHeroCardsTag.TryGetValue(heroGrpKey, out _);
			var newGameQuest = Cfg_Quest.Get3().Find3(Cfg_Vals.Get6()._newGameQuest);
			GameState.QuestData = CardDraw.NewQuestData(newGameQuest);
			GameFlow.EnterRoom(Cfg_Vals.Get3()._newGameRoom, newGameQuest.Name3(), newGameQuest.Desc3(), "pfb/gridMisc/", true, _OnEnterRoom2);
		}

		public void _tex_saveData() {
			// Fades in black with _Back3 as the callback and false where the other fades pass
			// true.
			Ui_Loading.BeginColorInFade(Color.black, _Back3, null, false, 187, 399);
		}

		private void _tex_addNewPlayer() {
			UnityExtensions.SpawnHitEffect(Cfg_BasePfb.Get4().TitleCtrl4()._title.loaded);
			ObjectUtil.DestroyObject(this.gameObject);
		}

		private void _tex_delPlayer() {
			UnityExtensions.SpawnHitEffect(Cfg_BasePfb.Get5().TitleCtrl5()._title.loaded);
			ObjectUtil.DestroyObject(this.gameObject);
		}

		private void _tex_UiSkill() {
			UnityExtensions.SpawnHitEffect(Cfg_BasePfb.Get6().TitleCtrl5()._title.loaded);
			ObjectUtil.DestroyObject(this.gameObject);
		}

		public void _Ui_NewGame2() {
		}

		private void OnHideC() {
			ObjectUtil.DestroyObject(this.gameObject);
		}

		private void _Close2() {
			ObjectUtil.DestroyObject(this.gameObject);
		}

		public void _SetHeroInfoL(int val) {
			_SelectCard(val);
		}

		public void _CycleHeroWave(int val) {
			CycleCardWave(val);
		}

		protected override void _XObjReload2() {
			// Same load as LoadCardList, but taken from LoadInstanceB and redrawn through
			// _ShowCard(0). LastCharName again records the name field after that redraw.
			List<Json_XObj> list = ObjectConfig.LoadInstanceB().Dict2("/cards", true);
			list.Sort(CardSorter.Instance.CompareBySort);
			cards = list.ToArray();
			_ShowCard(0);
			LastCharName = _charName.text;
		}

		public void _Ui_NewGame3() {
		}
	}
}
