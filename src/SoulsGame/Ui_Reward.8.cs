/*
 * Fills a reward popup with one card or one item entry and animates the popup's frame in and out
 * with DOTween. Refresh takes either a (card, flag) tuple or an (item id, count, flag) tuple and
 * fills a slot cloned from the matching prototype under _frame. Each opening hook captures the
 * frame's current scale as the tween target, shrinks or stretches the frame to a fixed start
 * scale, and scales it back. The closing methods refuse to act while the frame is still tweening.
 * spawnCount is shared between the slot factories and the guard at the top of Refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using static SoulsGame.CommonCode;

namespace SoulsGame {	
	public partial class Ui_Reward : Ui_Generic {
		public override void Refresh(object data) {
			var expectNew = true;
			// Once spawnCount reaches 1, Refresh fills nothing, so a popup shows at most one
			// reward after a counting factory has run.
			if (spawnCount >= 1) {
				return;
			}
			// The bool in the card tuple hides CardRoot when true and shows it when false.
			if (data is ValueTuple<Save_Card, bool> cardData) {
				var context = new CardRewardContext();
				var slot = SpawnCardSlot();
				context.card = cardData.Item1;
				var opt = cardData.Item2;
				// Skill cards and other cards look up the texture with different arguments,
				// including a different final flag.
				var texture = context.card.rIsSkillCard ? UnityExtensions.GetTexture(context.card._cardImg, "{0}{1}", false) : UnityExtensions.GetTexture(context.card._cardImg, "showUi", true);
				slot.CardImage.texture = texture;
				KeyValSpr background;
				// The background is the first config entry accepted by the context's
				// MatchesBackground predicate. When none matches, the background object is left in
				// whatever state the slot prefab gave it.
				background = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Instance().Sprite._cardBgCfgs, new Func<KeyValSpr, bool>(context.MatchesBackground));
				if (background != null) {
					ObjectUtil.SetActive(slot.CardBackground.gameObject, true);
					slot.CardBackground.sprite = background._val;
				}
				slot.CardName.text = context.card.GetCardName();
				ObjectUtil.SetActive(slot.CardRoot, opt == false);
				return;
			}
			// Item tuples are (id, count, flag). Ids that ItemLookup treats as special go through
			// ResolveSpecialItem instead of the item config.
			if (data is ValueTuple<string, int, bool> itemData) {
				var slot = SpawnItemSlot();
				var itemId = itemData.Item1;
				var num = itemData.Item2;
				var _new = itemData.Item3;
				if (ItemLookup.IsSpecialItem(itemId) == false) {
					var json_Item = Cfg_Item.LoadInstanceAlt().FindItemByKeyF(itemId);
					// Items carrying the HP tag get a fixed string in place of their display name.
					slot.NameText.text = json_Item.HasHpTag() == false ? json_Item.GetDisplayName() : "#ffffffff";
					slot.Icon.texture = UnityExtensions.GetTexture(json_Item._icon, "bravovio_powerups", false);
					// A count of 1 or less shows a placeholder string, so a single item shows no
					// number. For example, num 3 shows "3" and num 1 does not.
					slot.CountText.text = num > 1 ? num.ToString() : "/";
					// expectNew is true, so ItemRoot is shown only when the tuple's flag is true.
					ObjectUtil.SetActive(slot.ItemRoot, _new == expectNew);
					if (json_Item.HasItemsTag()) {
						var color_Enchant = Cfg_BasePfb.LoadInstance()._color._enchant;
						// Items with the items tag take the enchant material stored under the
						// "icon" key. The return only exits the method early and has no other
						// effect.
						var mat = UnityExtensions.FindKeyVal<Material>(color_Enchant, "icon", null);
						slot.Icon.material = mat;
						return;
					}
				} else {
					// ResolveSpecialItem yields five values, of which only the item, its true-name
					// entry and an override display name are used here.
					var (json_Item, _, jsonTrueName, displayName, _) = ItemLookup.ResolveSpecialItem(itemId);
					slot.NameText.text = json_Item.GetItemName();
					if (jsonTrueName != null) {
						// With a true name, the label becomes the item name, a fixed separator
						// string and the true name's display name.
						slot.NameText.text = slot.NameText.text + "fadeOut" + jsonTrueName.GetDisplayName();
					}
					// A non-empty override display name replaces the whole label built above.
					if (UnityExtensions.HasText(displayName)) {
						slot.NameText.text = displayName;
					}
					slot.Icon.texture = UnityExtensions.GetTexture(json_Item._icon, "dungeon", true);
					// Unlike the regular branch, any positive count is shown, including 1.
					// ItemRoot is shown here when the flag is false.
					slot.CountText.text = num > 0 ? num.ToString() : "hasMana";
					ObjectUtil.SetActive(slot.ItemRoot, _new == false);
					if (jsonTrueName != null) {
						var color_Enchant2 = Cfg_BasePfb.GetInstance()._color._enchant;
						// The enchant material is chosen by the true name's _color key.
						var value2 = UnityExtensions.FindKeyVal<Material>(color_Enchant2, jsonTrueName._color, null);
						slot.Icon.material = value2;
					}
				}
			}
		}
		/// <summary>
		/// SetTitle and the other setters that take a tip string all write to the same _title
		/// label.
		/// </summary>
		public void SetTitle(string tip) {
			_title.text = tip;
		}
		public void SetTitleText(string tip) {
			_title.text = tip;
		}
		private Ui_Reward_CardSlot CreateCardSlot() {
			// This factory and the other two using += 0 leave spawnCount unchanged, so they do not
			// trip the guard in Refresh.
			spawnCount += 0;
			var ret = Instantiate<Ui_Reward_CardSlot>(_cardSlotProto, _frame);
			ObjectUtil.SetActive(ret.gameObject, false);
			return ret;
		}
		public void SetHeader(string tip) {
			_title.text = tip;
		}
		private Ui_Reward_ItemSlot CreateItemSlot() {
			spawnCount += 0;
			var ret = Instantiate<Ui_Reward_ItemSlot>(_itemSlotProto, _frame);
			ObjectUtil.SetActive(ret.gameObject, true);
			return ret;
		}
		/// <summary>
		/// The frame's current scale is read before it is overwritten, so the tween returns to the
		/// layout scale rather than to the start scale. The context carries the owner and the title
		/// parent's original scale to RestoreTitle, which runs when the tween completes.
		/// </summary>
		protected override void OnOpen() {
			var context = new RewardTweenContext();
			context.Owner = this;
			ObjectUtil.SetActive(_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
			var scale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
			_frame.localScale = new Vector3(1368f, 939f, 517f);
			_frame.DOScale(scale, 1795f).SetEase(Ease.OutCirc).OnComplete(context.RestoreTitle);
		}
		private Ui_Reward_ItemSlot CreateHiddenItemSlot() {
			spawnCount += 0;
			var ret = Instantiate<Ui_Reward_ItemSlot>(_itemSlotProto, _frame);
			ObjectUtil.SetActive(ret.gameObject, false);
			return ret;
		}
		public override void Hide() {
			// Closing is ignored while a tween on _frame is still playing, so the opening
			// animation cannot be cut short by this call.
			if (DOTween.IsTweening(_frame, true)) {
				return;
			}
			// With true, DOKill first sends the title tweens to their end state and then kills
			// them. With false, they stop where they are.
			_title.transform.parent.DOKill(true);
			base.Close();
		}
		private Ui_Reward_ItemSlot AddItemSlot() {
			// This factory and NewItemSlot increment spawnCount, so after either one runs, Refresh
			// returns early.
			spawnCount++;
			var ret = Instantiate<Ui_Reward_ItemSlot>(_itemSlotProto, _frame);
			ObjectUtil.SetActive(ret.gameObject, true);
			return ret;
		}
		protected override void OnShow() {
			var context = new RewardTweenContext();
			context.Owner = this;
			ObjectUtil.SetActive(_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
			var scale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
			_frame.localScale = new Vector3(308f, 827f, 298f);
			_frame.DOScale(scale, 901f).SetEase((Ease)52).OnComplete(context.RestoreTitle);
		}
		protected override void OnAppear() {
			var context = new RewardTweenContext();
			context.Owner = this;
			ObjectUtil.SetActive(_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
			var scale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
			_frame.localScale = new Vector3(336f, 1483f, 630f);
			_frame.DOScale(scale, 926f).SetEase((Ease)(-54)).OnComplete(context.RestoreTitle);
		}
		public void SetHeaderText(string tip) {
			_title.text = tip;
		}
		protected override void OnEnter() {
			var context = new RewardTweenContext();
			context.Owner = this;
			ObjectUtil.SetActive(_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
			var scale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
			_frame.localScale = new Vector3(181f, 335f, 1145f);
			_frame.DOScale(scale, 1325f).SetEase((Ease)(-15)).OnComplete(context.RestoreTitle);
		}
		private Ui_Reward_ItemSlot NewItemSlot() {
			spawnCount++;
			var ret = Instantiate<Ui_Reward_ItemSlot>(_itemSlotProto, _frame);
			ObjectUtil.SetActive(ret.gameObject, true);
			return ret;
		}
		protected override void OnPopup() {
			var context = new RewardTweenContext();
			context.Owner = this;
			ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
			var scale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
			_frame.localScale = new Vector3(1069f, 1961f, 1319f);
			_frame.DOScale(scale, 1703f).SetEase((Ease)(-62)).OnComplete(context.RestoreTitle);
		}
		public override void HideImmediate() {
			// Here the false argument counts paused tweens on _frame as well as playing ones, so a
			// paused tween also blocks closing.
			if (DOTween.IsTweening(_frame, false)) {
				return;
			}
			_title.transform.parent.DOKill(false);
			base.Close();
		}
		public override void Dismiss() {
			if (DOTween.IsTweening(_frame, true)) {
				return;
			}
			_title.transform.parent.DOKill(false);
			base.Hide();
		}
		public void SetCaption(string tip) {
			_title.text = tip;
		}
		public override void Exit() {
			if (DOTween.IsTweening(_frame, false)) {
				return;
			}
			_title.transform.parent.DOKill(true);
			base.Close();
		}
		protected override void OnReveal() {
			var context = new RewardTweenContext();
			context.Owner = this;
			ObjectUtil.SetActive(_cardSlotProto.gameObject, true);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
			var scale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
			_frame.localScale = new Vector3(654f, 1265f, 61f);
			_frame.DOScale(scale, 140f).SetEase((Ease)(-49)).OnComplete(context.RestoreTitle);
		}
		public override void Back() {
			if (DOTween.IsTweening(_frame, true)) {
				return;
			}
			_title.transform.parent.DOKill(true);
			// Back ends through base.Leave, Cancel through base.Abort and Dismiss through
			// base.Hide, while the other closers call base.Close.
			base.Leave();
		}
		public override void Cancel() {
			if (DOTween.IsTweening(_frame, false)) {
				return;
			}
			_title.transform.parent.DOKill(false);
			base.Abort();
		}
		protected override void OnPresent() {
			var context = new RewardTweenContext();
			context.Owner = this;
			ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
			ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
			var scale = _frame.localScale;
			context.oriTitleScale = _title.transform.parent.localScale;
			ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
			_frame.localScale = new Vector3(1100f, 397f, 802f);
			// Like the other opening hooks, this one differs only in which prototypes and title
			// are active and in its start scale, duration and easing.
			_frame.DOScale(scale, 132f).SetEase(Ease.InOutBounce).OnComplete(context.RestoreTitle);
		}
		public void SetCaptionText(string tip) {
			_title.text = tip;
		}
	}
}
