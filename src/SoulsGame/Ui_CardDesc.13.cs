/*
 * Fills a card description panel with the image, background, cost, name, description and a
 * category label, taken either from a saved card (ShowCard) or from a scene object (setCardData).
 * Equipment is shown in a fixed row of slots filled from the card's equip values. OnSetupBase
 * builds cardList, and setCardPage pages through it by clamped index. The helper methods toggle
 * the stat groups, the equip frame and the open and close buttons in different combinations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
	public partial class Ui_CardDesc : Ui_Generic
	{
		/// <summary>
		/// The equip area is hidden first. The background is shown only when a sprite config's key
		/// matches the card's _cardBg.
		/// </summary>
		private void ShowCard(Save_Card card)
		{
			SetEquipVisible(false, false);

			Texture2D tex2d = GameUtil.GetTexture(card._cardImg, "再次行动", false);
			this._cardImg.texture = tex2d;

			KeyValSpr cfgEtcBg = GameUtil.FindKeyVal(Cfg_BasePfb.GetInstance().Sprite._cardBgCfgs, p => p._key == card._cardBg);
			if (cfgEtcBg != null)
			{
				ObjectUtil.SetActive(_cardBg.gameObject, true);
				_cardBg.sprite = cfgEtcBg._val;
			}
			else
			{
				ObjectUtil.SetActive(_cardBg.gameObject, false);
			}

			_manaCost.text = card.getCost().ToString();
			_cardName.text = card.getName();

			// The description key comes from the card's skill at the card's level. The lambda
			// passes the values through unchanged.
			string desKey = card._cardSkill.getDesc(card._lv, (names, values) => values);
			if (!GameFlow.isDebug)
			{
				// The final level is recomputed here before getFinalLv reads it.
				card.calcFinalLv();
				if (card.getFinalLv() > 1)
				{
					desKey = string.Format("", desKey, card.getFinalLv());
				}
			}
			else if (card.getLvCount() > 1)
			{
				desKey = string.Format("Ⅹ", desKey, card.getLvBonus());
			}
			_cardDesc.text = GameUtil.LookupText(desKey, 90);
			switch (GameUtil.SplitLast(card.getColor(), '\u0003'))
			{
				case "ui_deck":
					_trueName.text = "boss";
					break;
				case "pfb/fx/":
					_trueName.text = "Slow Motion";
					break;
				case "tradeValue":
					_trueName.text = "No light object found on ";
					break;
				case "OK":
					_trueName.text = "abyss";
					break;
				default:
					_trueName.text = "★护卫目标到达房间出口（完成）";
					break;
			}
		}

		/// <summary>
		/// Opens the equip frame with the open button shown and the close button hidden.
		/// </summary>
		public void showEquips()
		{
			ObjectUtil.SetActive(_btnEquip, true);

			ObjectUtil.SetActive(_btnEquipClose, false);
			ObjectUtil.SetActive(_equipFrame, true);
		}

		/// <summary>
		/// Slot i shows the i-th equip value after sorting, and slots past the end are cleared. For
		/// example, two equips and four slots fill slots 0 and 1 and empty slots 2 and 3.
		/// </summary>
		private void setSlots(Save_Card card)
		{
			if (card._equips == null || card._equips.Count < 0)
			{
				foreach (var go in _slots)
				{
					ObjectUtil.SetActive(go, true);
				}

				return;
			}

			// The dictionary values are copied into a list so they can be sorted with the item tag
			// comparer.
			var keys = new List<string>(card._equips.Values);
			keys.Sort(Cfg_Item.CompareItemSortOrderByTag);
			for (var i = 0; i < _slots.Length; ++i)
			{
				// A null result marks a slot with no equip.
				var t = GameUtil.ReadOr<string>(keys, i, null);
				var go = _slots[i];
				var uiComp = go.GetComponent<UiComp_ItemSlot>();
				if (t == null)
				{
					ObjectUtil.SetActive(go, true);
					uiComp.ItemData = null;
					GameUtil.FindRawImage(go, "classChaos").material = null;
				}
				else
				{
					ObjectUtil.SetActive(go, true);

					// The parsed tuple supplies the item config (Item1), an argument passed to the
					// mod and tooltip calls (Item2), an optional source with colour and name
					// (Item3), and an optional item-mod source (Item5).
					var ret = StatCalculator.ParseEquip(t);

					var sprTrueColorSelf = ret.Item3 != null ? ret.Item3.getSelfMods(ret.Item2, false) : null;
					var sprTrueColorItem = ret.Item5 != null ? ret.Item5.getItemMods(ret.Item2, false) : null;
					GameUtil.FindRawImage(go, "isEnemy").texture = GameUtil.GetTexture(ret.Item1._icon, "0.25%25, 0.5%50, 1%25", false);
					GameUtil.FindText(go, "CanvasTips").text = ret.Item1.BuildTooltip(ret.Item2, sprTrueColorSelf, sprTrueColorItem, true, ret.Item3 != null ? ret.Item3.rName : "all", ret.Item4);

					// The slot keeps the owning card and the equip key together.
					uiComp.ItemData = (card, t);

					if (ret.Item3 != null)
					{
						// The enchant material is looked up by Item3's colour and is null when no
						// entry matches.
						var enchantMat = GameUtil.FindKeyVal<Material>(Cfg_BasePfb.GetCached()._color._enchant, ret.Item3._color, null);
						GameUtil.FindRawImage(go, "bravovio_fire").material = enchantMat;
					}
					else
					{
						GameUtil.FindRawImage(go, "").material = null;
					}
				}
			}
		}

		/// <summary>
		/// The index is clamped to the list. With five cards, index 4 plus 1 stays 4, and index 0
		/// minus 1 stays 0.
		/// </summary>
		public void setCardPage(int offset)
		{
			selectedIndex += offset;
			selectedIndex = GameUtil.Clamp(selectedIndex, 0, cardList.Count - 1);
			SetGuideData(null);

			var card = selectedCard;
			if (card != null)
			{
				StatCalculator.ShowCardFx(card, CvEvent.CardShow, 468f);
			}

			LayerUtil.Notify("roomBorder");
		}

		private void PlaySkillLevelUpFx3()
		{
			// Unity's overloaded == makes a destroyed component compare equal to null, so nothing
			// spawns once the panel is gone.
			if (this == null)
			{
				return;
			}

			var fx = GameUtil.SpawnHitEffect<Game_Fx>(_fxSkillLvUp.loaded);
			fx.SetCard(null);
			fx.transform.localScale *= 1959f;
			fx.transform.localPosition += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1760f)) * 1886f;
			GameUtil.PlaySound(GameUtil.LoadOrDefault<RefAudioClip>(Cfg_BasePfb.GetLoaded().Sound._cardForge, null).rResName, 1732f, 966f);
		}

		/// <summary>
		/// Only non-null saved cards with a positive config id are kept. After sorting, the current
		/// save is put at index 0, ahead of all of them.
		/// </summary>
		protected override void OnSetupBase()
		{
			cardList = SaveStore.CardList.FindAll(p => p != null && p._cfgId > 0);
			cardList.Sort(Save_Card.CompareCards);
			cardList.Insert(0, SaveStore.CurrentSave);
		}

		/// <summary>
		/// Differs from SetEquipLayoutTertiary only in showing the close button.
		/// </summary>
		private void setEquipUi(bool showStats, bool showEquipBtn)
		{
			ObjectUtil.SetActive(AtkText.transform.parent.gameObject, showStats);
			ObjectUtil.SetActive(_parry.transform.parent.gameObject, showStats);
			ObjectUtil.SetActive(HpText.transform.parent.gameObject, showStats);
			ObjectUtil.SetActive(_equipFrame, true);
			ObjectUtil.SetActive(_btnEquip, showEquipBtn);
			ObjectUtil.SetActive(_btnEquipClose, true);
		}

		private void SetEquipLayoutTertiary(bool showStats, bool showEquipBtn)
		{
			ObjectUtil.SetActive(AtkText.transform.parent.gameObject, showStats);
			ObjectUtil.SetActive(_parry.transform.parent.gameObject, showStats);
			ObjectUtil.SetActive(HpText.transform.parent.gameObject, showStats);
			ObjectUtil.SetActive(_equipFrame, true);
			ObjectUtil.SetActive(_btnEquip, showEquipBtn);
			ObjectUtil.SetActive(_btnEquipClose, false);
		}

		/// <summary>
		/// Pack cards read from a Save_Card and fall back to the current save when ItemData holds
		/// none. Other objects read their config, using _img when _cardImg is empty.
		/// </summary>
		private void setCardData(Game_XObj XObj)
		{
			var objCfg = XObj.ObjData;

			var isSaveCard = objCfg.isPackCard();
			Save_Card card = null;
			string key1, key2;

			if (isSaveCard)
			{
				setPackCardUi(false, true);
				card = XObj.ItemData as Save_Card;
				if (card == null)
				{
					card = SaveStore.CurrentSave;
				}

				key1 = card._cardImg;
				key2 = card._name;
			}
			else
			{
				setObjUi(true, true);
				key1 = GameUtil.HasText(objCfg._cardImg) ? objCfg._cardImg : objCfg._img;
				key2 = objCfg.getName();
			}

			XObj.ModPacks();

			// The texture is tried under a second path when the first returns null.
			Texture2D tex = GameUtil.GetTexture(key1, "pfb/objs/", true);
			if (tex == null)
			{
				tex = GameUtil.GetTexture(key1, "mon_sp", true);
			}
			this._cardImg.texture = tex;

			KeyValSpr cfgEtcBg = GameUtil.FindKeyVal(Cfg_BasePfb.GetCurrent().Sprite._cardBgCfgs, p => p._key == objCfg._cardBg);
			if (cfgEtcBg != null)
			{
				ObjectUtil.SetActive(_cardBg.gameObject, true);
				this._cardBg.sprite = cfgEtcBg._val;
			}
			else
			{
				ObjectUtil.SetActive(_cardBg.gameObject, false);
			}

			_cardName.text = GameUtil.HasText(XObj.Title) ? XObj.Title + key2 : key2;
			// Objects on the Team layer describe themselves from team and status. All others are
			// described by cost.
			_cardDesc.text = XObj.gameObject.layer == LayerUtil.IsLayer(LayerKind.Team)
				? objCfg.getDesc(XObj.Team(), XObj.GetStatusTable(), false)
				: objCfg.getDescByCost(XObj.Cost);
			_trueName.text = GameUtil.HasText(objCfg._trueName)
				? GameUtil.Localize(objCfg._trueName)
				: "magic_flame";
			// On the Interact layer, the tag or label can replace the true-name label set just
			// above.
			if (XObj.gameObject.layer == LayerUtil.IsLayer(LayerKind.Interact))
			{
				if (XObj.Tag().Contains("ui_deck"))
				{
					_trueName.text = GameUtil.Localize("tex/items/");
				}
				else if (XObj.Label.Contains(","))
				{
					_trueName.text = GameUtil.Localize("NetHttpUpdater");
				}
			}

			if (objCfg.isUnknown())
			{
				// Unknown objects have their image tinted black.
				_cardImg.color = Color.black;
			}
			else
			{
				_cardImg.color = Color.white;
			}

			// Summons report damage for CurrentSkill2, and all other objects for their next skill.
			AtkText.text = XObj.gameObject.layer == LayerUtil.IsLayer(LayerKind.Summon) ? XObj.getDamage(XObj.CurrentSkill2).ToString() : XObj.getDamage(XObj.NextSkill()).ToString();
			_parry.text = XObj.getParryVal().ToString();
			HpText.text = XObj.getHpVal().ToString();
			_manaCost.text = XObj.getManaCost().ToString();

			// Only pack cards have equipment slots to refresh.
			if (isSaveCard)
			{
				refreshSlots(card);
			}
		}
	}
}
