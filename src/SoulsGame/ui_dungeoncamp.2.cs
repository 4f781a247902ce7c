/*
 * Builds and drives the dungeon camp panel. Show, RefreshCollectProgress, UpdateView and ShowIcons
 * each fill a leading option from the current save's card. Each then adds one option per card in a
 * list: the save cards that pass IsHeroCampCard, sorted by CompareSort, with the current save put
 * first. Options are clones of a hidden prototype and are tracked in the shared options list. The
 * option handlers use that list to hide or reveal the other options, then start a coroutine on
 * this panel.
 */
namespace SoulsGame
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using CommonCode;
	using UnityEngine;

	public partial class Ui_DungeonCamp : Ui_Generic
	{
		/// <summary>
		/// Gets the leading option from SpawnOption, then one clone per listed card from
		/// CloneOption. Each option gets a texture, an optional background sprite, a name, a
		/// localized description and, for the listed cards, the bound card.
		/// </summary>
		public override void Show(object data)
		{
			// The context keeps the player card so its MatchesCardBg predicate can test each
			// background config entry against it while FindKeyVal scans them.
			Ui_DungeonCamp.CampContext context = new Ui_DungeonCamp.CampContext();
			Ui_DungeonCamp_option ui_DungeonCamp_option = this.SpawnOption();
			context.playerCard = SaveStore.CurrentSave;
			Texture2D texture = UnityExtensions.GetTexture(context.playerCard._cardImg, "hero_player_melee", false);
			ui_DungeonCamp_option.CardTexture.texture = texture;
			CommonCode.KeyValSpr keyValSpr = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetInstance().Sprite._cardBgCfgs, new Func<CommonCode.KeyValSpr, bool>(context.MatchesCardBg));
			// When no config entry matches, FindKeyVal gives null and the background image is left
			// as it was.
			if (keyValSpr != null)
			{
				ObjectUtil.SetActive(ui_DungeonCamp_option.BgImage.gameObject, true);
				ui_DungeonCamp_option.BgImage.sprite = keyValSpr._val;
			}
			ui_DungeonCamp_option.NameText.text = context.playerCard._name;
			ui_DungeonCamp_option.DescText.text = UnityExtensions.Localize("ui_nodeEvent");
			// Example: if the filter keeps cards A and B and CompareSort puts B first, the list
			// becomes [current save, B, A]. That yields three clones after the leading option, so
			// the current save appears twice.
			List<Save_Card> list = SaveStore.CardList.FindAll(new Predicate<Save_Card>(Ui_DungeonCamp.CardCallbacks.Instance.IsHeroCampCard));
			list.Sort(new Comparison<Save_Card>(Ui_DungeonCamp.CardCallbacks.Instance.CompareSort));
			list.Insert(0, SaveStore.CurrentSave);
			foreach (Save_Card card in list)
			{
				// A new HeroEntry is made on each pass, so each MatchesHeroBg delegate is bound to
				// that pass's card and not to a shared variable.
				Ui_DungeonCamp.HeroEntry heroEntry = new Ui_DungeonCamp.HeroEntry();
				heroEntry.Hero = card;
				ui_DungeonCamp_option = this.CloneOption();
				texture = UnityExtensions.GetTexture(heroEntry.Hero._cardImg, ">", true);
				ui_DungeonCamp_option.CardTexture.texture = texture;
				CommonCode.KeyValSpr keyValSpr2 = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetInstance2().Sprite._cardBgCfgs, new Func<CommonCode.KeyValSpr, bool>(heroEntry.MatchesHeroBg));
				if (keyValSpr2 != null)
				{
					ObjectUtil.SetActive(ui_DungeonCamp_option.BgImage.gameObject, true);
					ui_DungeonCamp_option.BgImage.sprite = keyValSpr2._val;
				}
				ui_DungeonCamp_option.NameText.text = heroEntry.Hero._name;
				ui_DungeonCamp_option.DescText.text = UnityExtensions.Localize(heroEntry.Hero.GetConfig()._campSkillDesc);
				// Records the card this option was built from on the option itself.
				ui_DungeonCamp_option.BoundCard = heroEntry.Hero;
			}
		}

		/// <summary>
		/// Hides the chosen option's exit button and every other option, leaving only the chosen
		/// one visible, then runs SelectRoutine for it.
		/// </summary>
		public void SelectOption4(Ui_DungeonCamp_option option)
		{
			ObjectUtil.SetActive(option.BtnExit, false);
			// The comparison is by reference, so only the exact clone passed in is skipped.
			foreach (Ui_DungeonCamp_option ui_DungeonCamp_option in this.options)
			{
				if (ui_DungeonCamp_option != option)
				{
					ObjectUtil.SetActive(ui_DungeonCamp_option.gameObject, false);
				}
			}
			// The coroutine runs on this component, so destroying the panel's GameObject ends it.
			base.StartCoroutine(this.SelectRoutine(option));
		}

		/// <summary>
		/// The prototype is hidden so that only its clones are seen, and the panel's own exit
		/// button starts out hidden.
		/// </summary>
		protected override void InitializeControls()
		{
			ObjectUtil.SetActive(this._optionProto.gameObject, false);
			ObjectUtil.SetActive(this._btnExit, false);
		}

		/// <summary>
		/// Clones the prototype under the prototype's parent so the copy joins the same layout. It
		/// activates the copy because Unity copies the inactive state set in InitializeControls. It
		/// then adds the copy to options so the handlers can reach it.
		/// </summary>
		private Ui_DungeonCamp_option InstantiateOption()
		{
			Ui_DungeonCamp_option ui_DungeonCamp_option = UnityEngine.Object.Instantiate<Ui_DungeonCamp_option>(this._optionProto, this._optionProto.transform.parent);
			ObjectUtil.SetActive(ui_DungeonCamp_option.gameObject, true);
			this.options.Add(ui_DungeonCamp_option);
			return ui_DungeonCamp_option;
		}

		/// <summary>
		/// Hides every option except the given one, as SelectOption4 does, but shows its exit
		/// button and runs ShowRoutine instead.
		/// </summary>
		public void ShowOption(Ui_DungeonCamp_option option)
		{
			ObjectUtil.SetActive(option.BtnExit, true);
			foreach (Ui_DungeonCamp_option ui_DungeonCamp_option in this.options)
			{
				if (ui_DungeonCamp_option != option)
				{
					ObjectUtil.SetActive(ui_DungeonCamp_option.gameObject, false);
				}
			}
			base.StartCoroutine(this.ShowRoutine(option));
		}

		/// <summary>
		/// Follows the same steps as Show, but uses SpawnOption2, CreateOption and the GetConfig2
		/// description. Here a matching background sprite is assigned while its image is set
		/// inactive.
		/// </summary>
		public override void RefreshCollectProgress(object data)
		{
			Ui_DungeonCamp.CampContext context = new Ui_DungeonCamp.CampContext();
			Ui_DungeonCamp_option ui_DungeonCamp_option = this.SpawnOption2();
			context.playerCard = SaveStore.CurrentSave;
			Texture2D texture = UnityExtensions.GetTexture(context.playerCard._cardImg, " ", true);
			ui_DungeonCamp_option.CardTexture.texture = texture;
			CommonCode.KeyValSpr keyValSpr = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetInstance3().Sprite._cardBgCfgs, new Func<CommonCode.KeyValSpr, bool>(context.MatchesCardBg));
			if (keyValSpr != null)
			{
				ObjectUtil.SetActive(ui_DungeonCamp_option.BgImage.gameObject, false);
				ui_DungeonCamp_option.BgImage.sprite = keyValSpr._val;
			}
			ui_DungeonCamp_option.NameText.text = context.playerCard._name;
			ui_DungeonCamp_option.DescText.text = UnityExtensions.Localize("contains");
			List<Save_Card> list = SaveStore.CardList.FindAll(new Predicate<Save_Card>(Ui_DungeonCamp.CardCallbacks.Instance.IsHeroCampCard));
			list.Sort(new Comparison<Save_Card>(Ui_DungeonCamp.CardCallbacks.Instance.CompareSort));
			list.Insert(0, SaveStore.CurrentSave);
			foreach (Save_Card card in list)
			{
				Ui_DungeonCamp.HeroEntry heroEntry = new Ui_DungeonCamp.HeroEntry();
				heroEntry.Hero = card;
				ui_DungeonCamp_option = this.CreateOption();
				texture = UnityExtensions.GetTexture(heroEntry.Hero._cardImg, "wave", true);
				ui_DungeonCamp_option.CardTexture.texture = texture;
				CommonCode.KeyValSpr keyValSpr2 = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetInstance4().Sprite._cardBgCfgs, new Func<CommonCode.KeyValSpr, bool>(heroEntry.MatchesHeroBg));
				if (keyValSpr2 != null)
				{
					ObjectUtil.SetActive(ui_DungeonCamp_option.BgImage.gameObject, false);
					ui_DungeonCamp_option.BgImage.sprite = keyValSpr2._val;
				}
				ui_DungeonCamp_option.NameText.text = heroEntry.Hero._name;
				ui_DungeonCamp_option.DescText.text = UnityExtensions.Localize(heroEntry.Hero.GetConfig2()._campSkillDesc);
				ui_DungeonCamp_option.BoundCard = heroEntry.Hero;
			}
		}

		/// <summary>
		/// Returns an OptionRoutine object with Camp and Option filled in, so a caller can hand it
		/// to StartCoroutine. Nothing runs until the enumerator is advanced.
		/// </summary>
		private IEnumerator WaitThenSelect(Ui_DungeonCamp_option option)
		{
			return new Ui_DungeonCamp.OptionRoutine(1)
			{
				Camp = this,
				Option = option
			};
		}

		/// <summary>
		/// Same steps as Show, using SpawnOption3 for the lead option, AddShownOptionCopy for each
		/// listed card and GetConfig3 for the description.
		/// </summary>
		public override void UpdateView(object data)
		{
			Ui_DungeonCamp.CampContext context = new Ui_DungeonCamp.CampContext();
			Ui_DungeonCamp_option ui_DungeonCamp_option = this.SpawnOption3();
			context.playerCard = SaveStore.CurrentSave;
			Texture2D texture = UnityExtensions.GetTexture(context.playerCard._cardImg, "CanvasSceneSelect", false);
			ui_DungeonCamp_option.CardTexture.texture = texture;
			CommonCode.KeyValSpr keyValSpr = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetInstance5().Sprite._cardBgCfgs, new Func<CommonCode.KeyValSpr, bool>(context.MatchesCardBg));
			if (keyValSpr != null)
			{
				ObjectUtil.SetActive(ui_DungeonCamp_option.BgImage.gameObject, true);
				ui_DungeonCamp_option.BgImage.sprite = keyValSpr._val;
			}
			ui_DungeonCamp_option.NameText.text = context.playerCard._name;
			ui_DungeonCamp_option.DescText.text = UnityExtensions.Localize("_b");
			List<Save_Card> list = SaveStore.CardList.FindAll(new Predicate<Save_Card>(Ui_DungeonCamp.CardCallbacks.Instance.IsHeroCampCard));
			list.Sort(new Comparison<Save_Card>(Ui_DungeonCamp.CardCallbacks.Instance.CompareSort));
			list.Insert(0, SaveStore.CurrentSave);
			foreach (Save_Card card in list)
			{
				Ui_DungeonCamp.HeroEntry heroEntry = new Ui_DungeonCamp.HeroEntry();
				heroEntry.Hero = card;
				ui_DungeonCamp_option = this.AddShownOptionCopy();
				texture = UnityExtensions.GetTexture(heroEntry.Hero._cardImg, "no room id: ", false);
				ui_DungeonCamp_option.CardTexture.texture = texture;
				CommonCode.KeyValSpr keyValSpr2 = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetInstance6().Sprite._cardBgCfgs, new Func<CommonCode.KeyValSpr, bool>(heroEntry.MatchesHeroBg));
				if (keyValSpr2 != null)
				{
					ObjectUtil.SetActive(ui_DungeonCamp_option.BgImage.gameObject, true);
					ui_DungeonCamp_option.BgImage.sprite = keyValSpr2._val;
				}
				ui_DungeonCamp_option.NameText.text = heroEntry.Hero._name;
				ui_DungeonCamp_option.DescText.text = UnityExtensions.Localize(heroEntry.Hero.GetConfig3()._campSkillDesc);
				ui_DungeonCamp_option.BoundCard = heroEntry.Hero;
			}
		}

		/// <summary>
		/// Unlike SelectOption4 and ShowOption, this sets every other option active again. It then
		/// hides the chosen option's exit button and runs ExitRoutine.
		/// </summary>
		public void ChooseOption(Ui_DungeonCamp_option option)
		{
			ObjectUtil.SetActive(option.BtnExit, false);
			foreach (Ui_DungeonCamp_option ui_DungeonCamp_option in this.options)
			{
				if (ui_DungeonCamp_option != option)
				{
					ObjectUtil.SetActive(ui_DungeonCamp_option.gameObject, true);
				}
			}
			base.StartCoroutine(this.ExitRoutine(option));
		}

		/// <summary>
		/// Same steps as Show. CreateOptionAlt supplies the lead option, SpawnOption3 supplies one
		/// per listed card, and backgrounds come from GetInstance7 and GetInstance5.
		/// </summary>
		public override void ShowIcons(object data)
		{
			Ui_DungeonCamp.CampContext context = new Ui_DungeonCamp.CampContext();
			Ui_DungeonCamp_option ui_DungeonCamp_option = this.CreateOptionAlt();
			context.playerCard = SaveStore.CurrentSave;
			Texture2D texture = UnityExtensions.GetTexture(context.playerCard._cardImg, "iconGlow", true);
			ui_DungeonCamp_option.CardTexture.texture = texture;
			CommonCode.KeyValSpr keyValSpr = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetInstance7().Sprite._cardBgCfgs, new Func<CommonCode.KeyValSpr, bool>(context.MatchesCardBg));
			if (keyValSpr != null)
			{
				ObjectUtil.SetActive(ui_DungeonCamp_option.BgImage.gameObject, true);
				ui_DungeonCamp_option.BgImage.sprite = keyValSpr._val;
			}
			ui_DungeonCamp_option.NameText.text = context.playerCard._name;
			ui_DungeonCamp_option.DescText.text = UnityExtensions.Localize("names_");
			List<Save_Card> list = SaveStore.CardList.FindAll(new Predicate<Save_Card>(Ui_DungeonCamp.CardCallbacks.Instance.IsHeroCampCard));
			list.Sort(new Comparison<Save_Card>(Ui_DungeonCamp.CardCallbacks.Instance.CompareSort));
			list.Insert(0, SaveStore.CurrentSave);
			foreach (Save_Card card in list)
			{
				Ui_DungeonCamp.HeroEntry heroEntry = new Ui_DungeonCamp.HeroEntry();
				heroEntry.Hero = card;
				ui_DungeonCamp_option = this.SpawnOption3();
				texture = UnityExtensions.GetTexture(heroEntry.Hero._cardImg, "icon", true);
				ui_DungeonCamp_option.CardTexture.texture = texture;
				CommonCode.KeyValSpr keyValSpr2 = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetInstance5().Sprite._cardBgCfgs, new Func<CommonCode.KeyValSpr, bool>(heroEntry.MatchesHeroBg));
				if (keyValSpr2 != null)
				{
					ObjectUtil.SetActive(ui_DungeonCamp_option.BgImage.gameObject, true);
					ui_DungeonCamp_option.BgImage.sprite = keyValSpr2._val;
				}
				ui_DungeonCamp_option.NameText.text = heroEntry.Hero._name;
				ui_DungeonCamp_option.DescText.text = UnityExtensions.Localize(heroEntry.Hero.GetConfig()._campSkillDesc);
				ui_DungeonCamp_option.BoundCard = heroEntry.Hero;
			}
		}

		/// <summary>
		/// Same steps as InstantiateOption: clone under the prototype's parent, activate, and
		/// register in options before returning.
		/// </summary>
		private Ui_DungeonCamp_option CloneOption()
		{
			Ui_DungeonCamp_option ui_DungeonCamp_option = UnityEngine.Object.Instantiate<Ui_DungeonCamp_option>(this._optionProto, this._optionProto.transform.parent);
			ObjectUtil.SetActive(ui_DungeonCamp_option.gameObject, true);
			this.options.Add(ui_DungeonCamp_option);
			return ui_DungeonCamp_option;
		}

		/// <summary>
		/// GameFlow.Dispose2 is called before the panel's GameObject is destroyed, so it still runs
		/// while this object exists.
		/// </summary>
		private void CloseSelf2()
		{
			GameFlow.Dispose2();
			ObjectUtil.Destroy(base.gameObject);
		}

		/// <summary>
		/// A third copy of the clone, activate and register steps. Any option made here is also
		/// affected by the visibility loops in the handlers.
		/// </summary>
		private Ui_DungeonCamp_option InstantiateOption2()
		{
			Ui_DungeonCamp_option ui_DungeonCamp_option = UnityEngine.Object.Instantiate<Ui_DungeonCamp_option>(this._optionProto, this._optionProto.transform.parent);
			ObjectUtil.SetActive(ui_DungeonCamp_option.gameObject, true);
			this.options.Add(ui_DungeonCamp_option);
			return ui_DungeonCamp_option;
		}
	}
}
