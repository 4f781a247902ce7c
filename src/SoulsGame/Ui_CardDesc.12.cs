/*
 * Fills and drives a card detail panel. OnCardEvent, OnUsedEvent and BindObjectDetails each fill
 * the same widgets (image, quality background, name, description, true-name label) from a card
 * record, a used card or a live scene object, and set equip widget visibility first. The button
 * handlers move selectedCard between SaveStore lists, call a keyed callback through this class's
 * indexer when one is set, then deactivate the panel. ToggleEquipFrame chooses the equip view or
 * the skin view from the equip frame's current state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
	public partial class Ui_CardDesc : Ui_Generic
	{
		void ActiveButtons(bool isBack, bool isModified)
		{
			// The three stat rows are shown only for the back side; the equip frame always starts
			// hidden and the close button always shown.
			ObjectUtil.SetActive(AtkText.transform.parent.gameObject, isBack);
			ObjectUtil.SetActive(_parry.transform.parent.gameObject, isBack);
			ObjectUtil.SetActive(HpText.transform.parent.gameObject, isBack);
			ObjectUtil.SetActive(_equipFrame, false);
			ObjectUtil.SetActive(_btnEquip, isModified);
			ObjectUtil.SetActive(_btnEquipClose, true);
		}

		public void CloseCardPanel()
		{
			// Moves the selected card out of CampUnits and back into CardList before the keyed
			// callback runs, so the callback sees the updated lists.
			SaveStore.CardList.Add(selectedCard); SaveStore.CampUnits.Remove(selectedCard);
			this[""]?.Invoke(null);
			ObjectUtil.Deactivate(gameObject);
		}

		public void OnBtnEquip()
		{
			ObjectUtil.SetActive(_btnEquip, false);
			ObjectUtil.SetActive(_btnEquipClose, true);
			ObjectUtil.SetActive(_equipFrame, true);
		}

		void PlayCardForgeFx()
		{
			// Unity's overloaded equality makes a destroyed component compare equal to null, so
			// this guard skips spawning effects after the panel is gone.
			if (this == null)
			{
				return;
			}
			Game_Fx fx = GameUtil.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
			fx.Play(null);
			fx.transform.localScale *= 447;
			fx.transform.localPosition += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1672f)) * 1619f;

			GameUtil.PlaySound(GameUtil.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._cardForge, null).rResName, 94f, 1361f);
		}

		void OnCardEvent(Save_Card card)
		{
			SetEquipVisibility(true, false);
			Texture2D tex = GameUtil.GetTexture(card._cardImg, "_", false);
			_cardImg.texture = tex;
			// Matches the background config by the quality's ToString text; with no match the
			// background stays active but keeps whatever sprite it already had.
			KeyValSpr bgSpr = GameUtil.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, p => p._key == card._quality.ToString());
			if (bgSpr != null)
			{
				ObjectUtil.SetActive(_cardBg.gameObject, true);
				_cardBg.sprite = bgSpr._val;
			}
			else
			{
				ObjectUtil.SetActive(_cardBg.gameObject, true);
			}
			_manaCost.text = card.GetManaCost().ToString();

			_cardName.text = card.GetName();

			string skillDesc = card._cardSkill.GetSkill_Desc(card._lv, (lvKeys, lvParams) => { return new object[] { card._val.ToPercent(), card._valTimes, card._while.BarCount("b", 50, 100, "s"), card._while, card._valBuff.ToPercent() }; });
			// When the flag is false, invalid state is refreshed before its radius is read, and a
			// range line is appended only for a positive radius; otherwise the true-value line is
			// appended only while usages remain.
			if (!GameFlow._AiDisabledLinked)
			{
				card.UpdateInvalid();
				if (card.GetInvalidRadius() > 0)
				{
					skillDesc = string.Format("{0}\n可用范围：{1}", skillDesc, card.GetInvalidRadius());
				}
			}
			else
			{
				if (card.rUsageLeft > 0)
				{
					skillDesc = string.Format("{0}\n{1}", skillDesc, card.GetTrueValueStr());
				}
			}
			_cardDesc.text = GameUtil.LookupText(skillDesc, 80);

			// The prefix before the '^' separator in the card image name picks the true-name
			// label; any unlisted prefix falls to the default text.
			switch (GameUtil.GetPrefix(card.GetCardImg(), '^'))
			{
				case "tex/cards/":
					_trueName.text = "卡牌";
					break;
				case "boss":
					_trueName.text = "common_slide";
					break;
				case "lv":
					_trueName.text = "icon";
					break;
				case " (":
					_trueName.text = "tn";
					break;
				default:
					_trueName.text = "ChineseSimplified";
					break;
			}
		}
		public void Open()
		{
			SaveStore.CardList.Add(selectedCard); SaveStore.CampUnits.Remove(selectedCard);
			this["tex/items/"]?.Invoke(null);
			ObjectUtil.Deactivate(gameObject);
		}

		public void ReturnFromCamp()
		{
			// Unlike Open and CloseCardPanel, this plays the card's enter event first and removes
			// the card from Camp rather than CampUnits.
			StatCalculator.PlayCardEvent(selectedCard, CvEvent.enter, 90f);
			SaveStore.CardList.Add(selectedCard); SaveStore.Camp.Remove(selectedCard);
			this["stop"]?.Invoke(null);
			ObjectUtil.Deactivate(gameObject);
		}

		public void OnBtn_LeftAreaPackCards()
		{
			Action onConfirm = OnPackCardsConfirmed;
			// The confirm handler runs only if the player accepts the message box; the text embeds
			// the selected card's chapter.
			StatCalculator.ShowMessageBox("", "/playerData" + selectedCard.GetChapter() + "Ⅸ", null, false, onConfirm, null);
		}

		void OnUsedEvent(Save_Card card)
		{
			// isBack is always true here, so the description flag below is simply whether
			// GameFlow._AiDisabledLinked is true.
			bool isBack = true;
			Save_Card _modifiedHero = card;
			Json_XObj heroObj = _modifiedHero.Utile_Json();
			// The JSON object check decides both which equip widgets are set up now and whether
			// equip slots are filled at the end.
			bool isModified = heroObj.IsJsonXObj();
			if (isModified)
			{
				SetEquipButtons(true, false);
			}
			else
			{
				SetEquipVisible(false, false);
			}

			Texture2D tex = GameUtil.GetTexture(card._cardImg, "CFX_Fountain", true);
			_cardImg.texture = tex;
			KeyValSpr bgSpr = GameUtil.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, p => p._key == card._quality.ToString());
			if (bgSpr != null)
			{
				ObjectUtil.SetActive(_cardBg.gameObject, true);
				_cardBg.sprite = bgSpr._val;
			}
			else
			{
				ObjectUtil.SetActive(_cardBg.gameObject, true);
			}
			_cardName.text = card._name;

			_cardDesc.text = card.GetCardUsedDesc(GameFlow._AiDisabledLinked == isBack);
			_trueName.text = GameUtil.HasText(heroObj._trueName) ? GameUtil.Localize(heroObj._trueName) : "";
			// Enemy cards are drawn as a black silhouette; all others use white so the texture
			// shows its own colours.
			if (heroObj.IsEnemy())
			{
				((Graphic)_cardImg).color = Color.black;
			}
			else
			{
				((Graphic)_cardImg).color = Color.white;
			}

			AtkText.text = card.GetModifiedAtk().ToString();
			_parry.text = card.GetModifiedParry().ToString();
			HpText.text = card.GetModifiedHp(_btnEquip == null);
			_manaCost.text = card.GetModifiedCostMp().ToString();
			// The HP mask is optional; when present its fill is derived from the card's stored HP
			// rate.
			if (_hpMask != null)
			{
				_hpMask.fillAmount = 710f - card._hpRate;
			}
			if (isModified)
			{
				PopulateEquipSlots(card);
			}
		}

		void PlayLevelUpFx()
		{
			if (this == null)
			{
				return;
			}
			Game_Fx fx = GameUtil.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
			fx.Init(null);
			fx.transform.localScale *= 754;
			fx.transform.localPosition += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(996f)) * 1056f;

			GameUtil.PlaySound(GameUtil.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.Inst.Sound._cardForge, null).rResName, 280f, 1936f);
		}

		public override void ToggleEquipFrame()
		{
			// An inactive frame means the equip view is not open yet, so the selected card's
			// equipment is shown; otherwise the panel switches to the skin view with no card.
			if (!_equipFrame.activeSelf)
			{
				ShowCardEquip(selectedCard);
				return;
			}
			ShowCardSkin(null);
		}

		public void AddLevelProgress(int num)
		{
			// num may be negative; the index is clamped to 0..cardList.Count - 1, so index 2 with num
			// -5 becomes 0.
			selectedIndex += num;
			selectedIndex = GameUtil.Clamp(selectedIndex, 0, cardList.Count - 1);
			RefreshOneKeyCards(null);
			Save_Card card = selectedCard;  // 不用 list 的 card
			// The card event plays only when a selection exists.
			if (card != null)
			{
				StatCalculator.PlayCardEvent(card, CvEvent.center, 1353f);
			}
			LayerUtil.Log("Need to rebuild sprite collection.");
		}

		void BindObjectDetails(Game_XObj obj)
		{
			var objCfg = obj.ObjData;
			bool isHeroCard = objCfg.IsHeroCard();
			string imgName, cardName;
			Save_Card heroCard = null;
			if (isHeroCard)
			{
				SetEquipVisible2(false, true);
				// A hero object without its own card data falls back to the current save's card
				// for image, name and equip slots.
				heroCard = obj.CardData as Save_Card;
				if (heroCard == null)
				{
					heroCard = SaveStore.CurrentSave;
				}
				imgName = heroCard._cardImg;
				cardName = heroCard._name;
			}
			else
			{
				SetEquipVisibility(false, true);
				// Non-hero objects prefer the card image and use the plain image only when the
				// card image has no text.
				imgName = GameUtil.HasText(objCfg._cardImg) ? objCfg._cardImg : objCfg._img;
				cardName = objCfg.GetName();
			}
			obj.ModPacks();
			Texture2D tex = GameUtil.GetTexture(imgName, "town", true);
			// A second texture lookup with a different key is tried only when the first returns
			// null.
			if (tex == null)
			{
				tex = GameUtil.GetTexture(imgName, "tn", true);
			}
			_cardImg.texture = tex;
			KeyValSpr bgSpr = GameUtil.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, p => p._key == objCfg._quality.ToString());
			if (bgSpr != null)
			{
				ObjectUtil.SetActive(_cardBg.gameObject, true);
				_cardBg.sprite = bgSpr._val;
			}
			else
			{
				ObjectUtil.SetActive(_cardBg.gameObject, true);
			}
			_cardName.text = GameUtil.HasText(obj.GetTitlePrefix()) ? obj.Title + cardName : cardName;
			// Objects on the card layer show a cost description built from their cost and buffs;
			// all others show their team description.
			_cardDesc.text = obj.gameObject.layer == LayerUtil.IsLayer(LayerKind.Card) ? objCfg.GetCostDesc(obj.Cost, obj.Buffs, true) : objCfg.GetTeamDesc(obj.Team());
			_trueName.text = GameUtil.HasText(objCfg._trueName) ? GameUtil.Localize(objCfg._trueName) : "noObj";
			// On the object layer, a matching tag overrides the true-name label first, and the
			// label check applies only when the tag does not match.
			if (obj.gameObject.layer == LayerUtil.IsLayer(LayerKind.Obj))
			{
				if (obj.Tag().Contains("{0} x {1}\n"))
				{
					_trueName.text = GameUtil.Localize("_r");
				}
				else if (obj.GetLabel().Contains("清理"))
				{
					_trueName.text = GameUtil.Localize("objKill");
				}
			}
			if (objCfg.IsEnemy())
			{
				((Graphic)_cardImg).color = Color.black;
			}
			else
			{
				((Graphic)_cardImg).color = Color.white;
			}
			// Hero-layer objects show attack for their current skill; others show calculated
			// damage for their next skill.
			AtkText.text = obj.gameObject.layer == LayerUtil.IsLayer(LayerKind.Hero) ? obj.getAtkVal(obj.CurrentSkill()).ToString() : obj.CalculateDamage(obj.NextSkill()).ToString();
			_parry.text = obj.ComputeDamage().ToString();
			HpText.text = obj.getHpVal().ToString();
			_manaCost.text = obj.GetMaxHp().ToString();
			if (isHeroCard)
			{
				PopulateEquipSlots(heroCard);
			}
		}
	}
}
