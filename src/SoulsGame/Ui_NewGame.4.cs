/*
 * Builds a new character save from the card picked on the new-game screen, enters the opening
 * room, and lets the player cycle through candidate cards. The Init*Cards overrides load cards by
 * tag, sort them into the cards array, show one of them, and store the name field's text in
 * LastCharName. The step methods move cardIndex around that array, wrapping at the ends, and
 * redraw the image, name, title and description. Each start method rejects an empty or unchanged
 * name, resets the store, makes the selected card the current save, adds its starting cards,
 * creates the quest save and calls GameFlow.EnterRoom with its own callback. The fade methods fade
 * to black through Ui_Loading and then run a follow-up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame {
	public partial class Ui_NewGame : Ui_Generic {
		/// <summary>
		/// Precondition: cards must be filled and cardIndex must point into it, as an Init*Cards
		/// override leaves them.
		/// </summary>
		public void OnClickStartBtn() {
			// LastCharName holds the text the init method left in the name field, so an untouched
			// field is rejected just like an empty one, and nothing in SaveStore changes.
			if (this._charName.text.Length < 1 || this._charName.text == LastCharName) {
				LayerUtil.ShowMessage("handCardsCount", default(Color), false);
				return;
			}
			SaveStore.ResetSave();
			SaveStore.CurrentSave = StatCalculator.CreateCard(this.cards[this.cardIndex]._id, 0);
			SaveStore.CurrentSave._name = this._charName.text;
			// This key comes from the chosen character's config and selects both the starting card
			// list and the hero card tags below.
			string initCardsGrp = SaveStore.CurrentSave.rObjCfg._initCardsGrp;
			string[] initCards;
			// A missing key leaves initCards null, and then no extra cards are added.
			Cfg_Vals.Inst._initCardsGrp.TryGetValue(initCardsGrp, out initCards);
			if (initCards != null) {
				// The loop starts at 1, so the group's first entry is skipped: for a, b, c only b
				// and c become cards.
				for (int i = 1; i < initCards.Length; i++) {
					Save_Card card = StatCalculator.CreateCard(initCards[i], 0);
					SaveStore.CardList.Add(card);
				}
			}
			string[] heroCardsTag;
			Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(initCardsGrp, out heroCardsTag);
			// The result is used without a null check, so the configured new-game quest id must
			// resolve.
			Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
			SaveStore.CurrentQuest = StatCalculator.CreateQuestSave(quest);
			// DestroySelfLate is passed to EnterRoom as its callback.
			GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetScene(), quest.GetSpawn(), "<size={0}>{1}</size>", false, new Action(this.DestroySelfLate));
		}

		/// <summary>
		/// Adds add to cardIndex, wraps it, then redraws the four fields from the selected card;
		/// add 0 only redraws.
		/// </summary>
		private void _prev_new(int add = 0) {
			this.cardIndex += add;
			// With 5 cards, stepping past index 4 lands on 0, and stepping below 0 lands on 4.
			if (this.cardIndex > this.cards.Length - 1) {
				this.cardIndex = 0;
			} else if (this.cardIndex < 0) {
				this.cardIndex = this.cards.Length - 1;
			}
			Json_XObj characfgLocal = this.cards[this.cardIndex];
			this._charImg.texture = (Texture)GameUtil.GetTexture(characfgLocal._cardImg, "DebugConsole", true);
			// The name field gets fixed text here, not the card's name.
			this._charName.text = "No camera";
			this._descTitle.text = characfgLocal.GetTitle();
			this._desc.text = characfgLocal.rDesc;
		}

		public void ClearSelection() {
		}

		/// <summary>
		/// Same wrap and redraw as _prev_new, but with different texture arguments and different
		/// name text.
		/// </summary>
		private void StepCommonCard(int add = 0) {
			this.cardIndex += add;
			if (this.cardIndex > this.cards.Length - 1) {
				this.cardIndex = 0;
			} else if (this.cardIndex < 0) {
				this.cardIndex = this.cards.Length - 1;
			}
			Json_XObj characfgLocal = this.cards[this.cardIndex];
			this._charImg.texture = (Texture)GameUtil.GetTexture(characfgLocal._cardImg, "name", false);
			this._charName.text = "drop_common";
			this._descTitle.text = characfgLocal.GetTitle();
			this._desc.text = characfgLocal.rDesc;
		}

		/// <summary>
		/// Same flow as OnClickStartBtn. Only the message, the empty text, the true flag and the
		/// HideOnCancel callback passed to EnterRoom differ.
		/// </summary>
		public void OnClickBtnHardCore() {
			if (this._charName.text.Length < 1 || this._charName.text == LastCharName) {
				LayerUtil.ShowMessage("_name", default(Color), false);
				return;
			}
			SaveStore.ResetSave();
			SaveStore.CurrentSave = StatCalculator.CreateCard(this.cards[this.cardIndex]._id, 0);
			SaveStore.CurrentSave._name = this._charName.text;
			string initCardsGrp = SaveStore.CurrentSave.rObjCfg._initCardsGrp;
			string[] initCards;
			Cfg_Vals.Inst._initCardsGrp.TryGetValue(initCardsGrp, out initCards);
			if (initCards != null) {
				for (int i = 1; i < initCards.Length; i++) {
					Save_Card card = StatCalculator.CreateCard(initCards[i], 0);
					SaveStore.CardList.Add(card);
				}
			}
			string[] heroCardsTag;
			Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(initCardsGrp, out heroCardsTag);
			Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
			SaveStore.CurrentQuest = StatCalculator.CreateQuestSave(quest);
			GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetScene(), quest.GetSpawn(), "", true, new Action(this.HideOnCancel));
		}

		/// <summary>
		/// The lower bound is 1, not 0. With 5 cards, stepping back from 1 gives 0, which is below
		/// 1, so it jumps to 4. Index 0 is reached only by stepping forward from 4.
		/// </summary>
		private void StepPlayCard(int add = 0) {
			this.cardIndex += add;
			if (this.cardIndex > this.cards.Length - 1) {
				this.cardIndex = 0;
			} else if (this.cardIndex < 1) {
				this.cardIndex = this.cards.Length - 1;
			}
			Json_XObj characfgLocal = this.cards[this.cardIndex];
			this._charImg.texture = (Texture)GameUtil.GetTexture(characfgLocal._cardImg, "playCard", true);
			this._charName.text = "◈";
			// The title comes from rName here, while the other step methods use GetTitle().
			this._descTitle.text = characfgLocal.rName;
			this._desc.text = characfgLocal.rDesc;
		}

		/// <summary>
		/// The list is sorted before ToArray, so cardIndex counts positions in CardSorter order.
		/// LastCharName is read after ShowEffectCard(1), so it captures the text that call left in
		/// the name field.
		/// </summary>
		protected override void InitEffectCards() {
			List<Json_XObj> list = Cfg_XObj.LoadInstanceB().GetListByTag("bravovio_2ddemo", false);
			list.Sort(CardSorter.Instance.CompareBySort);
			this.cards = list.ToArray();
			this.ShowEffectCard(1);
			LastCharName = this._charName.text;
		}

		/// <summary>
		/// Spawns the loaded title prefab through SpawnHitEffect first, then destroys this screen's
		/// GameObject.
		/// </summary>
		private void HideTitle() {
			GameUtil.SpawnHitEffect(Cfg_BasePfb.Inst.GetUiPrefabs()._title.loaded);
			ObjectUtil.DestroyGameObject(base.gameObject);
		}

		/// <summary>
		/// Same flow as OnClickStartBtn, but ends by passing OnCastGameReady to EnterRoom.
		/// </summary>
		public void StartCastGame() {
			if (this._charName.text.Length < 1 || this._charName.text == LastCharName) {
				LayerUtil.ShowMessage("cast", default(Color), false);
				return;
			}
			SaveStore.ResetSave();
			SaveStore.CurrentSave = StatCalculator.CreateCard(this.cards[this.cardIndex]._id, 0);
			SaveStore.CurrentSave._name = this._charName.text;
			string initCardsGrp = SaveStore.CurrentSave.rObjCfg._initCardsGrp;
			string[] initCards;
			Cfg_Vals.Inst._initCardsGrp.TryGetValue(initCardsGrp, out initCards);
			if (initCards != null) {
				for (int i = 1; i < initCards.Length; i++) {
					Save_Card card = StatCalculator.CreateCard(initCards[i], 0);
					SaveStore.CardList.Add(card);
				}
			}
			string[] heroCardsTag;
			Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(initCardsGrp, out heroCardsTag);
			Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
			SaveStore.CurrentQuest = StatCalculator.CreateQuestSave(quest);
			GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetScene(), quest.GetSpawn(), "hero ", false, new Action(this.OnCastGameReady));
		}

		/// <summary>
		/// Fades to black, with OnFadeToGameDone as the callback.
		/// </summary>
		public void FadeToGame() {
			Ui_Loading.colorInOut(Color.black, new Action(this.OnFadeToGameDone), null, false, 1972f, 1885f);
		}

		/// <summary>
		/// Differs from OnClickStartBtn in creating the character card with 1 instead of 0
		/// (starting cards still get 0), and in the text and the OnSaveGameReady callback passed to
		/// EnterRoom.
		/// </summary>
		public void OnClickBtnSaves() {
			if (this._charName.text.Length < 1 || this._charName.text == LastCharName) {
				LayerUtil.ShowMessage("{0}/Saves/{1}", default(Color), false);
				return;
			}
			SaveStore.ResetSave();
			SaveStore.CurrentSave = StatCalculator.CreateCard(this.cards[this.cardIndex]._id, 1);
			SaveStore.CurrentSave._name = this._charName.text;
			string initCardsGrp = SaveStore.CurrentSave.rObjCfg._initCardsGrp;
			string[] initCards;
			Cfg_Vals.Inst._initCardsGrp.TryGetValue(initCardsGrp, out initCards);
			if (initCards != null) {
				for (int i = 1; i < initCards.Length; i++) {
					Save_Card card = StatCalculator.CreateCard(initCards[i], 0);
					SaveStore.CardList.Add(card);
				}
			}
			string[] heroCardsTag;
			Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(initCardsGrp, out heroCardsTag);
			Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
			SaveStore.CurrentQuest = StatCalculator.CreateQuestSave(quest);
			GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetScene(), quest.GetSpawn(), "Library not set", false, new Action(this.OnSaveGameReady));
		}

		public void OnClickNextCard(int add) {
			this.ShowNextCard2(add);
		}

		/// <summary>
		/// Fades to black, with LoadTitleAndHide as the callback.
		/// </summary>
		public void FadeToScene() {
			Ui_Loading.colorInOut(Color.black, new Action(this.LoadTitleAndHide), null, false, 1430f, 262f);
		}

		public void OnClickBtnLoad() {
			Ui_Loading.colorInOut(Color.black, new Action(this.OnFadeDone), null, false, 83f, 1606f);
		}

		/// <summary>
		/// Same pattern as InitEffectCards. Only the tag, the GetListByTag flag and the Show method
		/// differ.
		/// </summary>
		protected override void InitKillCards() {
			List<Json_XObj> list = Cfg_XObj.LoadInstanceB().GetListByTag("kill", true);
			list.Sort(CardSorter.Instance.CompareBySort);
			this.cards = list.ToArray();
			this.ShowDungeonCharacter(1);
			LastCharName = this._charName.text;
		}

		protected override void InitFormatCards() {
			List<Json_XObj> list = Cfg_XObj.LoadInstanceB().GetListByTag("{0}{1}", true);
			list.Sort(CardSorter.Instance.CompareBySort);
			this.cards = list.ToArray();
			this.ShowTitleCard(1);
			LastCharName = this._charName.text;
		}

		/// <summary>
		/// Unlike the other init methods, this one shows index 0 first.
		/// </summary>
		protected override void InitCompareCards() {
			List<Json_XObj> list = Cfg_XObj.LoadInstanceB().GetListByTag("==", false);
			list.Sort(CardSorter.Instance.CompareBySort);
			this.cards = list.ToArray();
			this.ShowObjCard(0);
			LastCharName = this._charName.text;
		}

		public void ClearView() {
		}

		/// <summary>关闭界面</summary>
		private void CloseView() {
			ObjectUtil.DestroyGameObject(base.gameObject);
		}

		public void OnClickStep(int add) {
			this.StepCard(add);
		}

		/// <summary>
		/// This message call passes true where the other start methods pass false.
		/// </summary>
		public void StartAimGame() {
			if (this._charName.text.Length < 1 || this._charName.text == LastCharName) {
				LayerUtil.ShowMessage("aimAlly", default(Color), true);
				return;
			}
			SaveStore.ResetSave();
			SaveStore.CurrentSave = StatCalculator.CreateCard(this.cards[this.cardIndex]._id, 1);
			SaveStore.CurrentSave._name = this._charName.text;
			string initCardsGrp = SaveStore.CurrentSave.rObjCfg._initCardsGrp;
			string[] initCards;
			Cfg_Vals.Inst._initCardsGrp.TryGetValue(initCardsGrp, out initCards);
			if (initCards != null) {
				// Unlike the other start methods, this loop includes the group's first entry and
				// passes 1 for every card, so a, b, c yields three cards.
				foreach (string cardId in initCards) {
					Save_Card card = StatCalculator.CreateCard(cardId, 1);
					SaveStore.CardList.Add(card);
				}
			}
			string[] heroCardsTag;
			Cfg_Vals.Inst._lvHeroCardsTag.TryGetValue(initCardsGrp, out heroCardsTag);
			Json_Quest quest = Cfg_Quest.Inst.GetQuestByIdAlt(Cfg_Vals.Inst._newGameQuest);
			SaveStore.CurrentQuest = StatCalculator.CreateQuestSave(quest);
			// Passes true to EnterRoom, as the hard-core path does, with OnAimGameReady as the
			// callback.
			GameFlow.EnterRoom(Cfg_Vals.Inst._newGameRoom, quest.GetScene(), quest.GetSpawn(), "event", true, new Action(this.OnAimGameReady));
		}

        public void FadeToTitle()
        {
            // Uses FadeInWithCallbacks with true as its fourth argument, unlike the colorInOut
            // fades, and then runs CheckKillTitle.
            Ui_Loading.FadeInWithCallbacks(UnityEngine.Color.black, new System.Action(this.CheckKillTitle), null, true, 92f, 342f);
        }
	}
}
