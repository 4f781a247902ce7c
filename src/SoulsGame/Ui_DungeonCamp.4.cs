/*
 * Builds and runs a dungeon camp screen. It clones a hidden option prototype into a list of
 * entries and fills one entry for the current save's card plus one for each hero card that passes
 * a camp filter. Selecting an entry hides the others and starts a coroutine. The routine factories
 * all return an OptionRoutine bound to this camp and the chosen option. Each close path calls
 * GameFlow.Dispose2 before releasing this object, and the loading methods pass such a close method
 * and GameFlow.ResumeGame to Ui_Loading as callbacks.
 */
namespace SoulsGame
{
	using System.Collections.Generic;
	using UnityEngine;
	using System.Collections;
using CommonCode;

	public partial class Ui_DungeonCamp : Ui_Generic
	{
		/// <summary>
		/// Clones the prototype under its own parent, so the clone sits beside it. The clone starts
		/// inactive. It is added to options, so SelectOption can later hide it along with the rest.
		/// </summary>
		private Ui_DungeonCamp_option NewOption()
		{
			Ui_DungeonCamp_option option = Instantiate(_optionProto, _optionProto.transform.parent);
			ObjectUtil.SetActive(option.gameObject, false);
			options.Add(option);
			return option;
		}

		private Ui_DungeonCamp_option NewOptionAlt()
		{
			Ui_DungeonCamp_option option = Instantiate(_optionProto, _optionProto.transform.parent);
			ObjectUtil.SetActive(option.gameObject, false);
			options.Add(option);
			return option;
		}

		/// <summary>
		/// Only the chosen entry keeps its active state; every other entry in options is
		/// deactivated. Its exit button is hidden before SelectRoutine starts, so it cannot be
		/// pressed while the routine runs.
		/// </summary>
		public void SelectOption(Ui_DungeonCamp_option option)
		{
			ObjectUtil.SetActive(option.BtnExit, false);
            foreach (Ui_DungeonCamp_option op in options)
            {
                if (op != option) { ObjectUtil.SetActive(op.gameObject, false); }
            }
            StartCoroutine(SelectRoutine(option));
		}

		/// <summary>
		/// The game flow is disposed first, while this object still exists, and then the object is
		/// released; the other close methods below follow the same order.
		/// </summary>
		private void FinishCamp()
		{
			GameFlow.Dispose2();
            ObjectUtil.Release(gameObject);
		}

		/// <summary>
		/// Unlike the other routine factories, this passes 1 rather than 0 to OptionRoutine. The
		/// object is returned without yielding, so the caller drives it directly as the enumerator.
		/// </summary>
		private IEnumerator WaitRoutine(Ui_DungeonCamp_option option)
		{ return new OptionRoutine(1) { Camp = this, Option = option }; }

		/// <summary>
		/// These overrides change only the prototype and the exit button; cloned entries in options
		/// keep their own active state.
		/// </summary>
		protected override void HideOptionsAndExit()
		{
			ObjectUtil.SetActive(_optionProto.gameObject, false);
			ObjectUtil.SetActive(_btnExit, false);
		}

		private IEnumerator BackRoutine(Ui_DungeonCamp_option option)
		{ return new OptionRoutine(0) { Camp = this, Option = option }; }

        private IEnumerator ConfirmRoutine(Ui_DungeonCamp_option option)
        { return new OptionRoutine(0) { Camp = this, Option = option }; }

		private IEnumerator CancelRoutine(Ui_DungeonCamp_option option)
		{ return new OptionRoutine(0) { Camp = this, Option = option }; }

		private void CloseView()
		{
			GameFlow.Dispose2();
			ObjectUtil.Release(gameObject);
		}

        public void ShowCampLoading()
        {
            // Ui_Loading calls DisposeCamp and GameFlow.ResumeGame as callbacks during the fade,
            // so this returns before the camp is gone.
            Ui_Loading.FadeInWithCallbacks(Color.black, DisposeCamp, GameFlow.ResumeGame, true, 712, 861);
        }

		protected override void ShowOptionHideExit()
		{
			ObjectUtil.SetActive(_optionProto.gameObject, false);
			ObjectUtil.SetActive(_btnExit, true);
		}

		protected override void ShowOptionsAndExit()
		{
			ObjectUtil.SetActive(_optionProto.gameObject, true);
			ObjectUtil.SetActive(_btnExit, true);
		}

        public void ShowCampLoadingAlt()
        {
            Ui_Loading.FadeOutWithCallbacks(Color.black, CloseCamp, GameFlow.ResumeGame, true, 338, 1169);
        }

        public void ShowEndLoading()
        {
            Ui_Loading.CrossFadeWithCallbacks(Color.black, EndView, GameFlow.ResumeGame, false, 938, 42);
        }

		protected override void HideOptionsAndExitAlt()
		{
			ObjectUtil.SetActive(_optionProto.gameObject, false);
			ObjectUtil.SetActive(_btnExit, false);
		}

		protected override void HideOptionAShowExit()
		{
			ObjectUtil.SetActive(_optionProto.gameObject, true);
			ObjectUtil.SetActive(_btnExit, false);
		}

        /// <summary>
        /// Builds one leading entry from the current save, with its background chosen by
        /// CampContext.MatchesCardBg. It then builds one entry for each card in the filtered and
        /// sorted hero list. The current save is inserted at index 0 after sorting, so it is always
        /// first in the loop and also gets a second entry there. For example, if the filter returns
        /// 3 cards, the loop runs 4 times and 5 entries are created in all.
        /// </summary>
        public override void RefreshCards(object data)
        {
            CampContext a = new CampContext();
            Ui_DungeonCamp_option op = CreateOptionAlt();
            a.playerCard = SaveStore.CurrentSave;
            Texture2D tex = UnityExtensions.GetTexture(a.playerCard._cardImg, "gold", true);
            op.CardTexture.texture = tex;
            KeyValSpr v = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetConfig().Sprite._cardBgCfgs, a.MatchesCardBg);
            // When no background config matches, the BgImage keeps whatever state the prototype
            // clone had.
            if (v != null)
            {
                ObjectUtil.SetActive(op.BgImage.gameObject, true);
                op.BgImage.sprite = v._val;
            }
            op.NameText.text = a.playerCard._name;
            op.DescText.text = UnityExtensions.Localize("defect");
            List<Save_Card> cards = SaveStore.CardList.FindAll(CardCallbacks.Instance.IsHeroCampCard);
            cards.Sort(CardCallbacks.Instance.CompareSort);
			// Inserting after the sort keeps the current save out of CompareSort's ordering.
			cards.Insert(0, SaveStore.CurrentSave);
			foreach (Save_Card c in cards)
			{
				HeroEntry b = new HeroEntry();
				b.Hero = c;
				op = CreateCardOption();
				tex = UnityExtensions.GetTexture(b.Hero._cardImg, "{0} cost : {1:#0.00000000}", true);
				op.CardTexture.texture = tex;
				v = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetConfigAlt().Sprite._cardBgCfgs, b.MatchesHeroBg);
				if (v != null)
				{
					ObjectUtil.SetActive(op.BgImage.gameObject, true);
					op.BgImage.sprite = v._val;
				}
				op.NameText.text = b.Hero._name;
				op.DescText.text = UnityExtensions.Localize(b.Hero.rObjCfg._campSkillDesc);
                // BoundCard is set only on looped entries, not on the leading one, which gives
                // later selection code the card behind the entry.
                op.BoundCard = b.Hero;
            }
        }

		private Ui_DungeonCamp_option CreateOptionAlt()
		{
			Ui_DungeonCamp_option option = Instantiate(_optionProto, _optionProto.transform.parent);
			ObjectUtil.SetActive(option.gameObject, false);
			options.Add(option);
			return option;
		}

		private void LeaveCamp()
		{
			GameFlow.Dispose2();
			ObjectUtil.Release(gameObject);
		}

        /// <summary>
        /// Follows the same steps as RefreshCards, but uses other config getters and description
        /// keys. A matched background is assigned but its BgImage is deactivated.
        /// </summary>
        public override void RefreshKeyCards(object data)
        {
            CampContext a = new CampContext();
            Ui_DungeonCamp_option op = CloneOption();
            a.playerCard = SaveStore.CurrentSave;
            Texture2D tex = UnityExtensions.GetTexture(a.playerCard._cardImg, "", false);
            op.CardTexture.texture = tex;
            KeyValSpr v = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetConfig2().Sprite._cardBgCfgs, a.MatchesCardBg);
            if (v != null)
            {
                ObjectUtil.SetActive(op.BgImage.gameObject, false);
                op.BgImage.sprite = v._val;
            }
            op.NameText.text = a.playerCard._name;
            op.DescText.text = UnityExtensions.Localize("goldKey");
            List<Save_Card> cards = SaveStore.CardList.FindAll(CardCallbacks.Instance.IsHeroCampCard);
            cards.Sort(CardCallbacks.Instance.CompareSort);
			// The current save goes at index 0 after sorting, so it is listed first and also
			// duplicates the leading entry.
			cards.Insert(0, SaveStore.CurrentSave);
			foreach (Save_Card c in cards)
			{
				HeroEntry b = new HeroEntry();
				b.Hero = c;
				op = SpawnOptionAlt();
				tex = UnityExtensions.GetTexture(b.Hero._cardImg, ")", true);
				op.CardTexture.texture = tex;
				v = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetConfig3().Sprite._cardBgCfgs, b.MatchesHeroBg);
				if (v != null)
				{
					// Unlike RefreshCards, the matched sprite is set on an image that is switched
					// off.
					ObjectUtil.SetActive(op.BgImage.gameObject, false);
					op.BgImage.sprite = v._val;
				}
				op.NameText.text = b.Hero._name;
				op.DescText.text = UnityExtensions.Localize(b.Hero.GetObjCfg()._campSkillDesc);
                op.BoundCard = b.Hero;
            }
        }

		private IEnumerator ExitRoutine(Ui_DungeonCamp_option option)
		{ return new OptionRoutine(0) { Camp = this, Option = option }; }

        /// <summary>
        /// Follows the same pattern again: the leading entry's matched background is made visible,
        /// while the looped entries' matched backgrounds are assigned but hidden.
        /// </summary>
        public override void RefreshOneKeyCards(object data)
        {
            CampContext a = new CampContext();
            Ui_DungeonCamp_option op = CreateOption2();
            a.playerCard = SaveStore.CurrentSave;
            Texture2D tex = UnityExtensions.GetTexture(a.playerCard._cardImg, "", false);
            op.CardTexture.texture = tex;
            KeyValSpr v = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetConfig4().Sprite._cardBgCfgs, a.MatchesCardBg);
            if (v != null)
            {
                ObjectUtil.SetActive(op.BgImage.gameObject, true);
                op.BgImage.sprite = v._val;
            }
            op.NameText.text = a.playerCard._name;
            op.DescText.text = UnityExtensions.Localize("1_");
            List<Save_Card> cards = SaveStore.CardList.FindAll(CardCallbacks.Instance.IsHeroCampCard);
            cards.Sort(CardCallbacks.Instance.CompareSort);
			// The current save is inserted first after the sort, as in the other refresh methods.
			cards.Insert(0, SaveStore.CurrentSave);
			foreach (Save_Card c in cards)
			{
				HeroEntry b = new HeroEntry();
				b.Hero = c;
				op = SpawnOption();
				tex = UnityExtensions.GetTexture(b.Hero._cardImg, "objHint", false);
				op.CardTexture.texture = tex;
				v = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetConfig5().Sprite._cardBgCfgs, b.MatchesHeroBg);
				if (v != null)
				{
					ObjectUtil.SetActive(op.BgImage.gameObject, false);
					op.BgImage.sprite = v._val;
				}
				op.NameText.text = b.Hero._name;
				op.DescText.text = UnityExtensions.Localize(b.Hero.GetObjCfgAlt()._campSkillDesc);
				// Binds the hero card so the entry can be traced back to its save record.
				op.BoundCard = b.Hero;
			}
		}

		private void ExitCamp()
		{
			GameFlow.Dispose2();
			ObjectUtil.Release(gameObject);
		}

		private void HideAndRelease()
		{
			GameFlow.Dispose2();
			ObjectUtil.Release(gameObject);
		}

		private void ShutView()
		{
			GameFlow.Dispose2();
			ObjectUtil.Release(gameObject);
		}

		private void EndView()
		{
			GameFlow.Dispose2();
			ObjectUtil.Release(gameObject);
		}

		private void StopView()
		{
			GameFlow.Dispose2();
			ObjectUtil.Release(gameObject);
		}

		/// <summary>
		/// Hides both the prototype and the exit button, the same effect as ResetControls and
		/// HideOptionsAndExit.
		/// </summary>
		protected override void HideControls() {
			ObjectUtil.SetActive( _optionProto.gameObject, false );
			ObjectUtil.SetActive( _btnExit, false );
		}

		protected override void ResetControls() {
			ObjectUtil.SetActive( _optionProto.gameObject, false );
			ObjectUtil.SetActive( _btnExit, false );
		}
    }
}
