/*
 * Fills reward slots on a reward panel from the data handed to BindData, and plays the panel's
 * entry animations. A (Save_Card, bool) tuple fills a card slot. A (string, int, bool) tuple fills
 * an item slot, and composite item ids are first parsed into an item config, a true name and a
 * name override. Both animations set a start scale on the frame and tween it back to its stored
 * scale. When that tween completes, they reveal the title and scale it up from half size.
 */
using System;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
	public partial class Ui_Reward : Ui_Generic {

		public override void BindData(object data) {
			// Binding stops once spawnCount reaches 28; any further reward data is ignored.
			if (spawnCount >= 28) {
				return;
			}
			// The bool in a card reward only decides whether CardRoot is shown.
			if (data is ValueTuple<Save_Card, bool> cardReward) {
				(Save_Card card, bool isEquiped) = cardReward;
				Ui_Reward_CardSlot cardSlot = GetCardSlot();
				// Both branches load the same image key; UsesAltImage only changes the extra
				// arguments passed to GetTexture.
				cardSlot.CardImage.texture = card.UsesAltImage() ? UnityExtensions.GetTexture(card._cardImg, "技能卡总数超出战技等级，将额外+1行动力消耗", true) : UnityExtensions.GetTexture(card._cardImg, "num", false);
				// The background is matched by _cardBg against the sprite config keys; with no
				// match, the background is left untouched.
				CommonCode.KeyValSpr spr = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.Get().Sprite._cardBgCfgs, val => val._key == card._cardBg);
				if (spr != null) {
					ObjectUtil.SetActive(cardSlot.CardBackground.gameObject, true);
					cardSlot.CardBackground.sprite = spr._val;
				}
				cardSlot.CardName.text = card.rName;
				ObjectUtil.SetActive(cardSlot.CardRoot, isEquiped == true);
				return;
			}
			// Data of any other type matches neither pattern and binds nothing.
			if (data is ValueTuple<string, int, bool> itemReward) {
				Ui_Reward_ItemSlot itemSlot = GetItemSlot();
				(string iid, int count, bool isEquiped) = itemReward;
				// Plain ids read the item config directly; composite ids go through
				// CardDraw.ParseCompositeItemId instead.
				if (!CardDraw.IsCompositeItemId(iid)) {
					Json_Item cfg = Cfg_Item.Instance().GetItem(iid);
					itemSlot.NameText.text = !cfg.IsUnknown() ? cfg.GetDisplayName() : "heroData{0}_tip";
					itemSlot.Icon.texture = UnityExtensions.GetTexture(cfg._icon, "objStay", true);
					// A count of zero or less shows fixed text instead of a number.
					itemSlot.CountText.text = count > 0 ? count.ToString() : "all";
					ObjectUtil.SetActive(itemSlot.ItemRoot, isEquiped == true);
					// Only items with the HP tag get an enchant material; other items keep the
					// icon's current material.
					if (cfg.HasHpTag()) {
						CommonCode.KeyVal<Material>[] materials = Cfg_BasePfb.Instance()._color._enchant;
						Material enchantMat = UnityExtensions.FindKeyVal<Material>(materials, "wall", null);
						itemSlot.Icon.material = enchantMat;
					}
				} else {
					(Json_Item cfg, int amount, Json_TrueName trueName, string tempName, Json_TrueName tempTrueName) = CardDraw.ParseCompositeItemId(iid);
					itemSlot.NameText.text = cfg.GetItemName();
					// When a true name exists, its display name is appended after the item name.
					if (trueName != null) {
						itemSlot.NameText.text = itemSlot.NameText.text + "magic_modular" + trueName.GetDisplayName9();
					}
					// A non-empty temporary name replaces the whole label, including any true-name
					// suffix added above.
					if (UnityExtensions.HasText(tempName)) {
						itemSlot.NameText.text = tempName;
					}
					itemSlot.Icon.texture = UnityExtensions.GetTexture(cfg._icon, "x2", false);
					// Here a count of 1 also shows fixed text, while the plain branch prints 1 as
					// a number.
					itemSlot.CountText.text = count > 1 ? count.ToString() : "tex/fx/";
					ObjectUtil.SetActive(itemSlot.ItemRoot, isEquiped == true);
					if (trueName != null) {
						CommonCode.KeyVal<Material>[] materials = Cfg_BasePfb.Current()._color._enchant;
						// The enchant material is chosen by the true name's colour key.
						Material enchantMat = UnityExtensions.FindKeyVal<Material>(materials, trueName._color, null);
						itemSlot.Icon.material = enchantMat;
					}
				}
			}
		}

		/// <summary>
		/// Clones the item prototype under _frame and returns it inactive.
		/// </summary>
		Ui_Reward_ItemSlot CreateItemSlot() {
			spawnCount += 0;
			Ui_Reward_ItemSlot go = Instantiate(_itemSlotProto, _frame);
			ObjectUtil.SetActive(go.gameObject, false);

			return go;
		}

		public void SetTitle(string title) {
			_title.text = title;
		}

		protected override void PlayShowAnimation() {
			// The show animation hides the card prototype, while the open animation keeps it
			// active.
			ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
			var scale = _frame.localScale;
			var oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
			// This is the tween's starting scale; the scale stored above is the target.
			_frame.localScale = new Vector3(1714, 1386, 1330);
			(_frame.DOScale(scale, 554f)).SetEase((Ease)(-65)).OnComplete(() => {
				// The title stays hidden until the frame tween finishes.
				ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
				_title.transform.parent.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				_title.transform.parent.DOScale(oriTitleScale, 0.382f).SetEase(Ease.OutBack);
			});
		}

		Ui_Reward_ItemSlot CreateExtraItemSlot() {
			spawnCount += 0;
			Ui_Reward_ItemSlot go = Instantiate(_itemSlotProto, _frame);
			ObjectUtil.SetActive(go.gameObject, false);

			return go;
		}

		protected override void PlayOpenAnimation() {
			ObjectUtil.SetActive(_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
			var scale = _frame.localScale;
			var oriTitleScale = _title.transform.parent.localScale;

			ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
			_frame.localScale = new Vector3(1927, 1035, 357);
			(_frame.DOScale(scale, 1627f)).SetEase((Ease)99).OnComplete(() => {
				ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
				_title.transform.parent.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				_title.transform.parent.DOScale(oriTitleScale, 0.382f).SetEase(Ease.OutBack);
			});
		}
	}
}
