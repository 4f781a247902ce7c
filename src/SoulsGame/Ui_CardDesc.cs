/*
 * Drives a card description panel: RegisterData and RegisterModel take either a saved card or a
 * game object, store the card as the selection and in GameFlow.Session, set which action buttons
 * show from SaveStore membership and open layers, then hand off to a display method. When neither
 * type is passed, both fall back to the card at selectedIndex in cardList, which the last card
 * call stored. TryLevelUp either opens a material box that applies the level's costs through a
 * CardCostContext callback or goes straight to the second equip panel. OnBtnAddCampUnit moves the
 * selected card from CampUnits to CardList and destroys the panel.
 */
using System.Collections.Generic;

using UnityEngine;
using FPVector		= CommonCode.FPVector;
using UINFocus		= CommonCode.UINFocus;
using CollisionInfo	= CommonCode.CollisionInfo;
using InputControl	= CommonCode.InputControl;
using FPTransform	= CommonCode.FPTransform;
using RefAudioClip  = CommonCode.RefAudioClip;
using RUINSkin		= CommonCode.RUINSkin;
using FPCollider	= CommonCode.FPCollider;

using UnityEngine.UI;

using CommonCode;

using FP		= CommonCode.FP;
using JsonFx.Json;
using Sirenix.OdinInspector;
using DG.Tweening;
using TextEffect;
using RoomCam = CamFollowHost;

namespace SoulsGame { public partial class Ui_CardDesc : Ui_Generic
{

	public void Show()
	{
		PlayLvUpAnimation();
	}

	public override void RegisterData(object param)
	{
		Save_Card card = param as Save_Card;
		// Kept because selectedCard is overwritten just below, and the final fallback needs the
		// card that was on show before this call.
		Save_Card shownCard = selectedCard;

		if (Ui_Battle.singleton.gameObject.activeSelf)
		{
			ObjectUtil.SetActive(_maskScreen, true);
		}
		// Set from the cast even when it fails, so an object or empty parameter leaves
		// selectedCard and the session null until the fallback reassigns them.
		selectedCard = card;
		GameFlow.Session = card;

		Game_XObj xObj = param as Game_XObj;
		if (card != null)
		{
			ObjectUtil.SetActive(_btnRemoveCard, LayerUtil.Find("blankPos") != null && card != SaveStore.CurrentSave && SaveStore.CardList.Contains(card));
			ObjectUtil.SetActive(_btnAddCampHero, LayerUtil.Find("") == null || card == SaveStore.CurrentSave || SaveStore.Camp.Contains(card));
			ObjectUtil.SetActive(_btnAddCampUnit, LayerUtil.Find("") == null || SaveStore.CampUnits.Contains(card));
			// Copies the add-unit button's state, so it must run after that button is set.
			ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);
			// Level-up is offered only outside battle and when rNextLv is above -1.
			ObjectUtil.SetActive(_btnLvUp, !Ui_Battle.singleton.gameObject.activeSelf && LayerUtil.Find(" of ") == null && card.rNextLv > -1);

			// Cards with a skill collection go to the saved-card view, others to the plain detail
			// view.
			if (card.AllSkills() != null)
			{
				ShowSavedCard(card);
			}
			else
			{
				ShowCardDetail(card);
			}

			// IndexOf gives -1 for a card not in cardList, and the fallback below then shows
			// shownCard again.
			this.selectedIndex = this.cardList.IndexOf(card);

			return;
		}

		if (xObj != null)
		{
			ObjectUtil.SetActive(_btnRemoveCard, true);
			ObjectUtil.SetActive(_btnAddCampHero, false);
			ObjectUtil.SetActive(_btnAddCampUnit, true);
			ObjectUtil.SetActive(_btnDismissUnit, true);
			ObjectUtil.SetActive(_btnLvUp, false);

			ShowObjectDetail(xObj);

			return;
		}

		ObjectUtil.SetActive(_maskSmall, false);
		ObjectUtil.SetActive(_btnRemoveCard, true);
		ObjectUtil.SetActive(_btnAddCampHero, false);
		ObjectUtil.SetActive(_btnAddCampUnit, false);
		ObjectUtil.SetActive(_btnDismissUnit, true);

		// Neither a card nor an object was passed, so the remembered index picks the card to show;
		// a card not in cardList (index -1) is shown again.
		selectedCard = this.selectedIndex < 0 ? shownCard : this.cardList[this.selectedIndex];
		GameFlow.Session = selectedCard;
		ObjectUtil.SetActive(_btnLvUp, !Ui_Battle.singleton.gameObject.activeSelf && selectedCard.rNextLv > -1);

		ShowEquipCard(selectedCard);
	}

	public void OnBtnAddCampUnit() {
		SaveStore.CardList.Add(this.selectedCard);
		SaveStore.CampUnits.Remove(this.selectedCard);

		// The indexer's result is invoked only when it is non-null.
		this["pfb/fx/"]?.Invoke(null);
		
		// The panel is destroyed only after both lists are updated, so nothing on it should be
		// used after this call.
		ObjectUtil.DestroyObject(gameObject);
	}

	/// <summary>
	/// onOff1 toggles the containers of the attack, parry and hp labels, and onOff2 toggles the
	/// equip button; the equip frame and its close button are hidden on every call.
	/// </summary>
	private void	SetEquipVisible2(bool onOff1, bool onOff2)
	{
		ObjectUtil.SetActive(_atk.transform.parent.gameObject, onOff1);
		ObjectUtil.SetActive(_parry.transform.parent.gameObject, onOff1);
		ObjectUtil.SetActive(_hp.transform.parent.gameObject, onOff1);
		
		ObjectUtil.SetActive(_equipFrame, false);
		ObjectUtil.SetActive(_btnEquip, onOff2);
		ObjectUtil.SetActive(_btnEquipClose, false);
	}

	
	public void Refresh()
	{
		RefreshContent();
	}

	/// <summary>
	/// Follows the same flow as RegisterData, but tests equipped skills and routes to the skill,
	/// unit, object-model and equipped views.
	/// </summary>
	public override void RegisterModel(object param)
	{
		Save_Card card = param as Save_Card;

		if (Ui_Battle.singleton.gameObject.activeSelf)
		{
			ObjectUtil.SetActive(_maskScreen, true);
		}
		selectedCard = card;
		GameFlow.Session = card;

		Game_XObj xObj = param as Game_XObj;
		if (card != null)
		{
			ObjectUtil.SetActive(_btnRemoveCard, LayerUtil.Find("EffectLoop") != null && card != SaveStore.CurrentSave && SaveStore.CardList.Contains(card));
			ObjectUtil.SetActive(_btnAddCampHero, LayerUtil.Find("UpdateGeometry") == null || card == SaveStore.CurrentSave || SaveStore.Camp.Contains(card));
			ObjectUtil.SetActive(_btnAddCampUnit, LayerUtil.Find("langRegion") == null || SaveStore.CampUnits.Contains(card));
			ObjectUtil.SetActive(_btnDismissUnit, _btnAddCampUnit.activeSelf);
			ObjectUtil.SetActive(_btnLvUp, !Ui_Battle.singleton.gameObject.activeSelf && LayerUtil.Find("解散") == null && card.rNextLv > -1);

			if (card.EquipSkills() != null)
			{
				ShowSkillDetail(card);
			}
			else
			{
				ShowUnitDetail(card);
			}

			this.selectedIndex = this.cardList.IndexOf(card);

			return;
		}

		if (xObj != null)
		{
			ObjectUtil.SetActive(_btnRemoveCard, false);
			ObjectUtil.SetActive(_btnAddCampHero, false);
			ObjectUtil.SetActive(_btnAddCampUnit, true);
			ObjectUtil.SetActive(_btnDismissUnit, false);
			ObjectUtil.SetActive(_btnLvUp, false);

			ShowObjectModel(xObj);

			return;
		}

		ObjectUtil.SetActive(_maskSmall, true);
		ObjectUtil.SetActive(_btnRemoveCard, false);
		ObjectUtil.SetActive(_btnAddCampHero, true);
		ObjectUtil.SetActive(_btnAddCampUnit, false);
		ObjectUtil.SetActive(_btnDismissUnit, false);

		// Reuses the selectedIndex stored by the last card call.
		selectedCard = this.cardList[this.selectedIndex];
		GameFlow.Session = selectedCard;
		ObjectUtil.SetActive(_btnLvUp, !Ui_Battle.singleton.gameObject.activeSelf && selectedCard.rNextLv > -1);

		ShowEquipped(selectedCard);
	}

	public void TryLevelUp() {
		CardCostContext strategy = new CardCostContext();
		// Owner lets the cost context reach this panel when it applies the costs.
		strategy.Owner = this;

		int curLv = this.selectedCard.LevelIdxOf();
		// A card whose level index is not found gets neither a level-up nor any UI.
		if (curLv == -1) {
			return;
		}

		strategy.costList = this.selectedCard.GetCostListByLv(curLv);
		// With a null or empty cost list for this level, the material box is skipped.
		if (strategy.costList == null || strategy.costList.Length < 1) {
			ShowEquipPanel2();

			return;
		}

		// ApplyCosts is handed to the material box as a callback, so no cost is taken here.
		StatCalculator.ShowMaterialBox(strategy.costList, 1878f, strategy.ApplyCosts);
	}

	private void	PlaySkillLvUpFx()
	{
		// Unity's overloaded equality makes a destroyed panel compare equal to null, so no effect
		// is spawned for it.
		if (this == null)
		{
			return;
		}

		Game_Fx cardLvUp = GameUtil.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
		cardLvUp.Register(null);
		// The spawned effect is scaled and shifted from its spawn position before the forge sound
		// plays.
		cardLvUp.transform.localScale *= 1295f;
		cardLvUp.transform.localPosition += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(878f)) * 1602f;
		GameUtil.PlaySound(GameUtil.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetInstance().Sound._cardForge, null).rResName, 707f, 756f);
	}
}
}
