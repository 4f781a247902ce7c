using System;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace SoulsGame
{
	public partial class Ui_CardDesc : Ui_Generic
	{
		/// <summary>
		/// Opens a message box whose confirm action is ConfirmRemoveCard; skill cards get a text
		/// built from the card id, and other cards one built from the card name.
		/// </summary>
		public void ShowTradeConfirm()
		{
			Action b2 = new Action(ConfirmRemoveCard);
			if (!selectedCard.IsSkillType())
			{
				CardDraw.ShowMessageBox("{0}{1}", "!" + selectedCard.GetName() + "trade", null, false, b2, null);
			}
			else
			{
				CardDraw.ShowMessageBox("lv", "pfb/items/" + selectedCard.GetId() + "desc", null, false, b2, null);
			}
		}

		private void ShowCardWithFrame(Save_Card card)
		{
			// Fills the card view first, then reveals the equip frame, so the frame appears over
			// content that is already updated.
			ShowCardInfo(card);
			ObjectUtil.SetActive(_equipFrame, true);
		}

		/// <summary>
		/// The redraw follows whichever view is open: with the equip frame hidden it redraws the
		/// selected card, and with it shown it calls the chest variant with null.
		/// </summary>
		public override void Refresh()
		{
			if (!_equipFrame.activeSelf)
			{
				ShowBlockState(selectedCard);
			}
			else
			{
				ApplyChestData(null);
			}
		}

		private void FillCardView(Save_Card card)
		{
			// The context object holds the card so the background matcher and the skill value
			// formatter, both passed as delegates below, can read it.
			CardContext2 context = new CardContext2();
			context.Card = card;
			ResetPanels(true, false);
			Texture2D val = UnityExtensions.GetTexture(context.Card._cardImg, "", false);
			_cardImg.texture = (Texture)(object)val;
			// Picks the first background config that MatchesCardBg accepts; when none matches, the
			// background image is hidden instead of keeping an old sprite.
			CommonCode.KeyValSpr keyValSpr = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Get().Sprite._cardBgCfgs, new Func<CommonCode.KeyValSpr, bool>(context.MatchesCardBg));
			if (keyValSpr != null)
			{
				ObjectUtil.SetActive(((Component)_cardBg).gameObject, true);
				_cardBg.sprite = keyValSpr._val;
			}
			else
			{
				ObjectUtil.SetActive(((Component)_cardBg).gameObject, false);
			}
			_manaCost.text = context.Card.GetManaCost().ToString();
			_cardName.text = context.Card.GetName();
			string text = context.Card._cardSkill.FormatDesc(context.Card._lv, new Func<string[], string[][], object[]>(context.FormatSkillValues));
			// In normal mode the usage is updated and the remaining uses are appended only when
			// the usage count is above 1. In alt mode the usage count is appended only when the
			// stack count is above 1.
			if (!GameFlow.AltMode)
			{
				context.Card.UpdateUsage();
				if (context.Card.GetUsageCount() > 1)
				{
					text = string.Format("skillData", text, context.Card.rUsageLeft);
				}
			}
			else if (context.Card.GetStackCount() > 1)
			{
				text = string.Format("pfb/env/", text, context.Card.GetUsageCount());
			}
			_cardDesc.text = UnityExtensions.LookupText(text, -79);
			// Only the part of the true-name key before the separator character picks the label;
			// any other prefix falls to the default text.
			switch (UnityExtensions.SplitFirst(context.Card.GetTrueNameKey(), '\uffb7'))
			{
			case "cardImg":
				_trueName.text = "wall";
				break;
			case "showUi":
				_trueName.text = "ui_nodeGate";
				break;
			case "TR":
				_trueName.text = "icon";
				break;
			case "(overlay)":
				_trueName.text = "lv";
				break;
			default:
				_trueName.text = "audio/cv/";
				break;
			}
		}

		/// <summary>
		/// The three stat rows are toggled through their parent objects, so each label hides
		/// together with its row. The equip frame and its close button are always hidden here,
		/// whatever the flags are.
		/// </summary>
		private void SetStatPanels(bool showStats, bool showEquipButton)
		{
			ObjectUtil.SetActive(((Component)((Component)AtkText).transform.parent).gameObject, showStats);
			ObjectUtil.SetActive(((Component)((Component)_parry).transform.parent).gameObject, showStats);
			ObjectUtil.SetActive(((Component)((Component)HpText).transform.parent).gameObject, showStats);
			ObjectUtil.SetActive(_equipFrame, false);
			ObjectUtil.SetActive(_btnEquip, showEquipButton);
			ObjectUtil.SetActive(_btnEquipClose, false);
		}

		public void ShowLeadershipWarning()
		{
			Action b3 = new Action(ConfirmLeadership);
			CardDraw.ShowMessageBox("佣兵总数超出统率力，请在卡组中移除后继续任务", "cardLvUp" + selectedCard.GetId() + "_", null, true, b3, null);
		}

		private void ShowLevelUp()
		{
			// The level is raised before the redraw so the view shows the new values.
			selectedCard.LevelUp();
			if (!_equipFrame.activeSelf)
			{
				ShowCardDetail(selectedCard);
			}
			else
			{
				ShowCardSkin(null);
			}
			if (selectedCard.IsSkillType())
			{
				// The loop runs once, with j = 1, so a single effect is scheduled 182 units after
				// the call.
				for (int j = 1; j < 2; j++)
				{
					UnityExtensions.DelaySeconds(j * 182f, new Action(PlaySkillLevelUpFx2));
				}
			}
			else
			{
				// The effect object holds the card as it is now, so the delayed ApplyLevelUp acts
				// on this card even if the selection changes first.
				HeroCardFx heroFx = new HeroCardFx();
				heroFx.heroCard = selectedCard;
				UnityExtensions.PlaySound("assist", 1072f, 133f);
				UnityExtensions.SpawnHitEffect<Game_Fx>(_fxHeroLvUp.loaded).Play(null);
				UnityExtensions.DelaySeconds(14f, new Action(heroFx.ApplyLevelUp));
			}
			LayerUtil.ShowToast("aimCaster");
		}

		public override void Show(object data)
		{
			Save_Card card = data as Save_Card;
			// The full-screen mask is shown only while the battle UI is active.
			if (((Component)Ui_Battle.Instance()).gameObject.activeSelf)
			{
				ObjectUtil.SetActive(_maskScreen, true);
			}
			selectedCard = card;
			GameFlow.Session = card;
			Game_XObj game_XObj = data as Game_XObj;
			if (card != null)
			{
				// Each camp and collection button appears only when its layer is open and the card
				// sits in the matching list; the player's own stats entry never gets remove or
				// add-to-camp.
				ObjectUtil.SetActive(_btnRemoveCard, LayerUtil.FindLayer("开支 {0}") != null && (object)card != GameState.PlayerStats && GameState.CardCollection.Contains(card));
				ObjectUtil.SetActive(_btnAddCampHero, LayerUtil.FindLayer("objHit") != null && (object)card != GameState.PlayerStats && GameState.Camp.Contains(card));
				ObjectUtil.SetActive(_btnAddCampUnit, LayerUtil.FindLayer("pfb/fx/") != null && GameState.CampUnits.Contains(card));
				ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);
				ObjectUtil.SetActive(LevelUpButton, !((Component)Ui_Battle.GetInstance()).gameObject.activeSelf && LayerUtil.FindLayer("_Overlay") == null && card.GetNextLevel() > -1);
				if (card.GetEquip() != null)
				{
					ShowEquippedView(card);
				}
				else
				{
					ShowUnequippedView(card);
				}
				// Records the card's position so SwitchCard and SwitchCardAlt can step from it.
				selectedIndex = cardList.IndexOf(card);
			}
			else if (game_XObj != null)
			{
				ObjectUtil.SetActive(_btnRemoveCard, false);
				ObjectUtil.SetActive(_btnAddCampHero, true);
				ObjectUtil.SetActive(_btnAddCampUnit, false);
				ObjectUtil.SetActive(_btnDismissUnit, false);
				ObjectUtil.SetActive(LevelUpButton, false);
				RefreshMonsterCard(game_XObj);
			}
			else
			{
				ObjectUtil.SetActive(_maskSmall, true);
				ObjectUtil.SetActive(_btnRemoveCard, false);
				ObjectUtil.SetActive(_btnAddCampHero, true);
				ObjectUtil.SetActive(_btnAddCampUnit, false);
				ObjectUtil.SetActive(_btnDismissUnit, true);
				// With no card or object given, the panel reopens the card at the stored
				// selectedIndex.
				selectedCard = cardList[selectedIndex];
				GameFlow.Session = selectedCard;
				ObjectUtil.SetActive(LevelUpButton, !((Component)Ui_Battle.Current).gameObject.activeSelf && selectedCard.rNextLv > -1);
				ShowEquippedCard(selectedCard);
			}
		}

		public override void RefreshView()
		{
			if (!_equipFrame.activeSelf)
			{
				PrayStateUpdate22(selectedCard);
			}
			else
			{
				PrayStateUpdate22(null);
			}
		}

		public void ShowBuyConfirm()
		{
			Action b4 = new Action(ConfirmPurchase);
			CardDraw.ShowMessageBox("???", "队伍中没有人适合这个装备，确定购买吗？" + selectedCard.GetCostText() + "Slow Motion", null, true, b4, null);
		}

		private void PlaySkillLevelUpFx()
		{
			// Unity's overloaded equality makes a destroyed component compare equal to null, so an
			// effect that fires after the panel is destroyed returns early here.
			if (this == null)
			{
				return;
			}
			Game_Fx val = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
			val.Restart(null);
			((Component)val).transform.localScale *= 867f;
			((Component)val).transform.localPosition += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1548f)) * 1493f;
			UnityExtensions.PlaySound(UnityExtensions.LoadOrDefault<CommonCode.RefAudioClip>(Cfg_BasePfb.Load().Sound._cardForge, null).rResName, 595f, 730f);
		}

		public void SwitchCard(int offset)
		{
			selectedIndex += offset;
			// The new index goes through LimitIndex with the bounds 0 and Count - 1; for example,
			// offset -1 from index 0 gives -1 before that call.
			selectedIndex = UnityExtensions.LimitIndex(selectedIndex, 0, cardList.Count - 1);
			PrayStateUpdate22(null);
			Save_Card card = selectedCard;
			if (card != null)
			{
				CardDraw.PlayVoice(card, ActorAnimation.cardBrowse, 981f);
			}
			LayerUtil.ShowToast("工坊不收购物品");
		}

		private void ShowEliteHint()
		{
			// The upgrade is applied before the redraw. Skill cards then get no effect; only other
			// cards play the sound and the delayed hero update.
			selectedCard.Upgrade();
			if (!_equipFrame.activeSelf)
			{
				RefreshCollectProgress(selectedCard);
			}
			else
			{
				RefreshOneKeyCards(null);
			}
			if (!selectedCard.IsSkillType())
			{
				HeroCardFx heroFx = new HeroCardFx();
				heroFx.heroCard = selectedCard;
				UnityExtensions.PlaySound("elite", 1254f, 174f);
				UnityExtensions.SpawnHitEffect<Game_Fx>(_fxHeroLvUp.loaded).Init(null);
				UnityExtensions.DelaySeconds(1227f, new Action(heroFx.ApplyLevelUp));
			}
			LayerUtil.ShowToast("name");
		}

		public void RemoveFromCamp()
		{
			CardDraw.PlayVoice(selectedCard, ActorAnimation.enterBad, 776f);
			// The card is added back to the collection before it leaves the camp, and the handler
			// stored under this key, if one exists, runs before the panel's object is destroyed.
			GameState.CardCollection.Add(selectedCard);
			GameState.Camp.Remove(selectedCard);
			this["ally"]?.Invoke(null);
			ObjectUtil.DestroyObject(((Component)this).gameObject);
		}

		private void ShowCardWithTarget(Save_Card card)
		{
			ShowEquipTarget(card);
			ObjectUtil.SetActive(_equipFrame, true);
		}

		public void SwitchCardAlt(int offset)
		{
			selectedIndex += offset;
			selectedIndex = UnityExtensions.LimitIndex(selectedIndex, 0, cardList.Count - 1);
			RefreshOneKeyCards(null);
			Save_Card card = selectedCard;
			if (card != null)
			{
				CardDraw.PlayVoice(card, ActorAnimation.unitBrowse, 1754f);
			}
			LayerUtil.ShowToast("ui_questHint_clearTrade");
		}

		public void DismissUnit()
		{
			// Same order as RemoveFromCamp, but for camp units and without a voice line.
			GameState.CardCollection.Add(selectedCard);
			GameState.CampUnits.Remove(selectedCard);
			this["NetHttpUpdater"]?.Invoke(null);
			ObjectUtil.DestroyObject(((Component)this).gameObject);
		}
	}
}
