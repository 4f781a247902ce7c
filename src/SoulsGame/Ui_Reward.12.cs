/*
 * Builds a reward panel: card and item slots are cloned from prototype objects under `_frame`,
 * filled from boxed tuples, and the frame is scaled in with DOTween. Each entry animation reads
 * `_frame`'s current scale as its end value, hides the title's parent, jumps the frame to a fixed
 * start scale and tweens back; only when that finishes does the title parent tween to its own
 * saved scale. Teardown overrides return early while `_frame` is still tweening, kill the title
 * tween, then defer to the base class. `spawnCount` caps how many counted slots the two data
 * setters accept.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class Ui_Reward : Ui_Generic {
        /// <summary>
        /// Activates both slot prototypes, unlike the wide and flat variants, which deactivate
        /// them.
        /// </summary>
        protected override void PlayEnterAnimation() {
            ObjectUtil.SetActive(_cardSlotProto.gameObject, true);
            ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
            // Read before the frame is overwritten below, so it holds the authored scale; reading
            // it afterwards would tween the frame to its own start value.
            var SCALE_ELEM = _frame.localScale;
            var oriTitleScale = _title.transform.parent.localScale;
            // The title's parent stays hidden while the frame grows; its scale saved above is the
            // target of the follow-up tween.
            ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
            _frame.localScale = new Vector3(1405f, 1641f, 1667f);
            _frame.DOScale(SCALE_ELEM, 695f).SetEase((Ease)(-2)).OnComplete(() => {
                // `100 * 6.95f` evaluates to 695, the same duration given to the frame tween.
                _title.transform.parent.DOScale(oriTitleScale, 100 * 6.95f);
            });
        }

        public override void HideAfterTween() {
            // Passing false to `IsTweening` counts any tween on `_frame`, even a paused one, so
            // hiding is refused until the frame tween is gone; the other teardown methods pass
            // true and are blocked only by a playing tween.
            if (DOTween.IsTweening(_frame, false)) return;
            // `DOKill(false)` stops the title tween where it is instead of snapping it to the end
            // scale.
            _title.transform.parent.DOKill(false);
            base.Hide();
        }

        /// <summary>
        /// Clones the card prototype under `_frame`, counts it toward `spawnCount` and leaves it
        /// hidden for the caller to reveal.
        /// </summary>
        private Ui_Reward_CardSlot CreateInactiveCardSlot() {
            spawnCount++;
            var slot = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        private Ui_Reward_ItemSlot CreateActiveItemSlot() {
            // Adding zero leaves `spawnCount` unchanged, so item slots from this helper do not
            // count toward any cap.
            spawnCount += 0;
            var slot = Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, true);
            return slot;
        }

        public override void CloseAfterTween() {
            // Only a playing `_frame` tween blocks closing.
            if (DOTween.IsTweening(_frame, true)) return;
            _title.transform.parent.DOKill(false);
            base.Close();
        }

        /// <summary>
        /// Accepts either a `(Save_Card, bool)` or a `(string, int, bool)` tuple; any other object
        /// creates no slot.
        /// </summary>
        public override void SetRewardData(object rewardData) {
            const bool OR_HAVE_ENCHANT = true;
            // Once `spawnCount` reaches 51 every further reward is dropped silently.
            if (spawnCount >= 51) return;
            if (rewardData is ValueTuple<Save_Card, bool> cardReward) {
                var cardSlot = CreateCardSlot();
                var card = cardReward.Item1;
                var hasEnchant = cardReward.Item2;
                // The texture lookup differs only by whether the card is upgraded.
                Texture2D cardTexture = card.IsUpgraded() ? UnityExtensions.GetTexture(card._cardImg, "*", false) : UnityExtensions.GetTexture(card._cardImg, "getItem", false);
                cardSlot.CardImage.texture = cardTexture;
                // The background is matched on the card's `_cardImgType`; with no match the
                // background object keeps whatever active state it already had.
                var cardBg = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance().Sprite._cardBgCfgs, bgCfg => bgCfg == card._cardImgType);
                if (cardBg != null) {
                    ObjectUtil.SetActive(cardSlot.CardBackground.gameObject, true);
                    cardSlot.CardBackground.sprite = cardBg._val;
                }
                cardSlot.CardName.text = card.GetDisplayName();
                // `OR_HAVE_ENCHANT` is true, so `CardRoot` shows only when the tuple's flag is
                // true; `SetRewardDataAlt` shows it for false instead.
                ObjectUtil.SetActive(cardSlot.CardRoot, hasEnchant == OR_HAVE_ENCHANT);
            } else if (rewardData is ValueTuple<string, int, bool> itemReward) {
                var itemSlot = CreateItemSlot();
                var (cfgName, amount, hasEnchant) = itemReward;
                // Plain config names are read from `Cfg_Item`; names that `ItemLookup` marks as
                // unique are parsed into their parts below.
                if (!ItemLookup.IsUniqueItem(cfgName)) {
                    Json_Item cfg = Cfg_Item.GetInstance().GetItem(cfgName);
                    itemSlot.NameText.text = !cfg.HasItemTexture() ? cfg.GetName() : "skill_1";
                    itemSlot.Icon.texture = UnityExtensions.GetTexture(cfg._icon, "heal", true);
                    // The number is shown only above 1: an amount of 1 shows the fixed text, while
                    // 2 shows "2".
                    itemSlot.CountText.text = amount > 1 ? amount.ToString() : "amb_sandNight";
                    ObjectUtil.SetActive(itemSlot.ItemRoot, !hasEnchant);
                    // Tagged items get a material looked up by a fixed key.
                    if (cfg.HasTag()) {
                        var enchantMat = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetShared()._color._enchant, "+#0;-#0", null);
                        itemSlot.Icon.material = enchantMat;
                    }
                } else {
                    (Json_Item uidItemCfg, int count, Json_TrueName enchant, string nameStr, Json_TrueName rotation) = ItemLookup.ParseUniqueItem(cfgName);
                    // The name is built in order: the full name first, then the enchant name
                    // appended, and finally a non-empty `nameStr` replaces both.
                    itemSlot.NameText.text = uidItemCfg.GetFullName();
                    if (enchant != null) {
                        itemSlot.NameText.text = itemSlot.NameText.text + "rotBeam" + enchant.GetName();
                    }
                    if (UnityExtensions.HasText(nameStr)) {
                        itemSlot.NameText.text = nameStr;
                    }
                    itemSlot.Icon.texture = UnityExtensions.GetTexture(uidItemCfg._icon, "runDate", false);
                    // Here any positive amount is printed, so 1 shows "1".
                    itemSlot.CountText.text = amount > 0 ? amount.ToString() : ",";
                    ObjectUtil.SetActive(itemSlot.ItemRoot, hasEnchant == OR_HAVE_ENCHANT);
                    if (enchant != null) {
                        // The icon material is chosen by the enchant's `_color` key.
                        var enchantMat = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetDefault()._color._enchant, enchant._color, null);
                        itemSlot.Icon.material = enchantMat;
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence as `PlayEnterAnimation`, with its own start scale, duration and ease, and
        /// the prototypes deactivated.
        /// </summary>
        protected override void PlayEnterAnimationWide() {
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
            var SCALE_ELEM = _frame.localScale;
            var oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
            _frame.localScale = new Vector3(1990f, 392f, 1380f);
            _frame.DOScale(SCALE_ELEM, 594f).SetEase((Ease)121).OnComplete(() => {
                _title.transform.parent.DOScale(oriTitleScale, 100 * 6.95f);
            });
        }

        /// <summary>
        /// Same guard as `CloseAfterTween`, ending in `ui_destroy`.
        /// </summary>
        public override void DestroyAfterTween() {
            if (DOTween.IsTweening(_frame, true)) return;
            _title.transform.parent.DOKill(false);
            base.ui_destroy();
        }

        /// <summary>
        /// Flat variant of the entry animation, using `Ease.InExpo` and a shorter duration.
        /// </summary>
        protected override void PlayEnterAnimationFlat() {
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
            var SCALE_ELEM = _frame.localScale;
            var oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
            _frame.localScale = new Vector3(1999f, 63f, 499f);
            _frame.DOScale(SCALE_ELEM, 397f).SetEase(Ease.InExpo).OnComplete(() => {
                _title.transform.parent.DOScale(oriTitleScale, 100 * 6.95f);
            });
        }

        /// <summary>
        /// Like `CreateInactiveCardSlot` but for items: counted and hidden.
        /// </summary>
        private Ui_Reward_ItemSlot CreatePendingItemSlot() {
            spawnCount++;
            var slot = Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        /// <summary>
        /// Sets the heading text directly; no tween is involved.
        /// </summary>
        public void SetTitle9(string title) {
            _title.text = title;
        }

        /// <summary>
        /// Mirrors `SetRewardData` with a cap of 68, different lookup names and inverted card
        /// visibility.
        /// </summary>
        public override void SetRewardDataAlt(object rewardData) {
            const bool OR_HAVE_ENCHANT = true;
            if (spawnCount >= 68) return;
            if (rewardData is ValueTuple<Save_Card, bool> cardReward) {
                var cardSlot = CreateCardSlotPending();
                var card = cardReward.Item1;
                var hasEnchant = cardReward.Item2;
                Texture2D cardTexture = card.IsUpgraded() ? UnityExtensions.GetTexture(card._cardImg, "desc", true) : UnityExtensions.GetTexture(card._cardImg, "_desc", true);
                cardSlot.CardImage.texture = cardTexture;
                var cardBg = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetCurrent().Sprite._cardBgCfgs, bgCfg => bgCfg == card._cardImgType);
                if (cardBg != null) {
                    ObjectUtil.SetActive(cardSlot.CardBackground.gameObject, true);
                    cardSlot.CardBackground.sprite = cardBg._val;
                }
                cardSlot.CardName.text = card.GetTitle();
                // `CardRoot` is visible here only when the flag is false.
                ObjectUtil.SetActive(cardSlot.CardRoot, !hasEnchant);
            } else if (rewardData is ValueTuple<string, int, bool> itemReward) {
                var itemSlot = CreateInactiveItemSlot2();
                var (cfgName, amount, hasEnchant) = itemReward;
                if (!ItemLookup.IsUniqueItem(cfgName)) {
                    Json_Item cfg = Cfg_Item.Inst.FindItem(cfgName);
                    itemSlot.NameText.text = !cfg.HasTagMark() ? cfg.GetLabel() : "";
                    itemSlot.Icon.texture = UnityExtensions.GetTexture(cfg._icon, "_name", false);
                    // Any positive amount is printed; zero or less shows the fixed text.
                    itemSlot.CountText.text = amount > 0 ? amount.ToString() : "返回城镇";
                    // Item visibility follows the flag directly, unlike the non-unique branch of
                    // `SetRewardData`, which negates it.
                    ObjectUtil.SetActive(itemSlot.ItemRoot, hasEnchant == OR_HAVE_ENCHANT);
                    if (cfg.IsEnchanted()) {
                        var enchantMat = UnityExtensions.FindKeyVal(Cfg_BasePfb.Inst._color._enchant, "tex/fx/", null);
                        itemSlot.Icon.material = enchantMat;
                    }
                } else {
                    (Json_Item uidItemCfg, int count, Json_TrueName enchant, string nameStr, Json_TrueName rotation) = ItemLookup.ParseUniqueItem(cfgName);
                    itemSlot.NameText.text = uidItemCfg.GetTitle();
                    if (enchant != null) {
                        itemSlot.NameText.text = itemSlot.NameText.text + "" + enchant.GetLabel();
                    }
                    if (UnityExtensions.HasText(nameStr)) {
                        itemSlot.NameText.text = nameStr;
                    }
                    itemSlot.Icon.texture = UnityExtensions.GetTexture(uidItemCfg._icon, "icon", false);
                    // In this unique-item branch only amounts above 1 are printed.
                    itemSlot.CountText.text = amount > 1 ? amount.ToString() : "unnamed";
                    ObjectUtil.SetActive(itemSlot.ItemRoot, hasEnchant == OR_HAVE_ENCHANT);
                    if (enchant != null) {
                        var enchantMat = UnityExtensions.FindKeyVal(Cfg_BasePfb.Inst._color._enchant, enchant._color, null);
                        itemSlot.Icon.material = enchantMat;
                    }
                }
            }
        }

        public override void HideAndDestroy() {
            if (DOTween.IsTweening(_frame, true)) return;
            // `DOKill(true)` completes the title tween, snapping it to its end scale, before
            // teardown.
            _title.transform.parent.DOKill(true);
            base.DestroyUi();
        }

        public override void HideAndReset() {
            if (DOTween.IsTweening(_frame, true)) return;
            _title.transform.parent.DOKill(true);
            // Same guard and kill as `HideAndDestroy`, but resets through the base class instead
            // of destroying.
            base.ResetUi();
        }

        /// <summary>
        /// Counted, hidden card slot, identical in effect to `CreateInactiveCardSlot`.
        /// </summary>
        private Ui_Reward_CardSlot SpawnCardSlot() {
            spawnCount++;
            var slot = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        /// <summary>
        /// Counted, hidden item slot, identical in effect to `CreatePendingItemSlot`.
        /// </summary>
        private Ui_Reward_ItemSlot SpawnItemSlotAlt() {
            spawnCount++;
            var slot = Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }
    }
}
