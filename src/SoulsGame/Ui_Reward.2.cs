/*
 * Fills a reward panel with card or item slots and animates the panel opening and closing. Each
 * Refresh method takes a boxed tuple. A (Save_Card, bool) pair builds a card slot, a (string, int,
 * bool) triple builds an item slot, and any other argument is ignored. The bool shows or hides the
 * slot's root. The three Refresh methods share this shape but differ in their spawnCount cap, slot
 * factory and lookup calls. InitializeLayout shrinks _frame and tweens it back to its saved scale,
 * and a RewardTweenContext callback runs on completion; the close methods do nothing while _frame
 * is still tweening.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class Ui_Reward : Ui_Generic {
        /// <summary>
        /// Returns before creating anything once spawnCount has reached 19, so later calls become
        /// no-ops; the counter only grows in a slot factory that increments it, such as
        /// SpawnHiddenItemSlot.
        /// </summary>
        public override void RefreshRewardEntry2(object arg) {
            if (spawnCount >= 19) {
                return;
            }

            // The exact tuple type picks the branch, and the unboxing cast inside each branch
            // depends on that check having matched.
            if (arg is System.ValueTuple<Save_Card, bool>) {
                // The context holds the card so that its MatchesBackground method can serve as the
                // predicate for the background lookup, which means card must be set before that
                // lookup.
                CardRewardContext o = new CardRewardContext();
                Ui_Reward_CardSlot n = CreateCardSlot3();

                var hz = ((Save_Card, bool))arg;
                o.card = hz.Item1;
                var b = hz.Item2;

                // Skill cards and other cards load the same _cardImg, but with a different second
                // argument to GetTexture.
                var tex = o.card.CheckSkillCard() ? UnityExtensions.GetTexture(o.card._cardImg, "", false) : UnityExtensions.GetTexture(o.card._cardImg, "ui_questHint_getItem", false);
                n.CardImage.texture = tex;

                // Takes the background config that MatchesBackground accepts; when none matches,
                // the background object keeps whatever active state the slot already had.
                var spr = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetSysConfig().Sprite._cardBgCfgs, o.MatchesBackground);
                if (spr != null) {
                    ObjectUtil.SetActive(n.CardBackground.gameObject, true);
                    n.CardBackground.sprite = spr._val;
                }
                n.CardName.text = o.card.GetCardName();

                // The tuple's bool shows or hides the whole card root, and this happens only after
                // every field is filled.
                ObjectUtil.SetActive(n.CardRoot, b);
            } else if (arg is System.ValueTuple<string, int, bool>) {
                Ui_Reward_ItemSlot n = CreateItemSlot2();

                var hz = ((string, int, bool))arg;
                var _itemId = hz.Item1;
                int num = hz.Item2;
                var b = hz.Item3;

                // Plain ids are looked up directly in the item config. Composite ids go through
                // ParseCompositeItem, which gives the base item in Item1, an optional Item3 whose
                // _color selects a material, and an optional replacement name in Item4.
                if (!CardDraw.IsCompositeItem(_itemId)) {
                    Json_Item data1;

                    data1 = Cfg_Item.LoadInstanceAlt().FindItemByKey(_itemId);

                    // Items without HasItemTexture get DisplayName4; the others get a fixed string
                    // in place of a name.
                    n.NameText.text = !data1.HasItemTexture() ? data1.DisplayName4() : "tex/fx/";
                    n.Icon.texture = UnityExtensions.GetTexture(data1._icon, "ui_deck", true);
                    // Counts of 1 or more print as numbers; a count of 0 or below shows a fixed
                    // string instead.
                    n.CountText.text = num > 0 ? num.ToString() : "allAtk";

                    ObjectUtil.SetActive(n.ItemRoot, b);

                    // Marked items get the material found under a fixed key in the enchant table,
                    // and the fallback passed to FindKeyVal is null.
                    if (data1.HasEnchantMark()) {
                        var eca = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetSysConfig2()._color._enchant, "惊醒", null);
                        ((Graphic)n.Icon).material = eca;
                    }
                } else {
                    var parsed = CardDraw.ParseCompositeItem(_itemId);
                    Json_Item data = parsed.Item1;
                    n.NameText.text = data.NameText2();
                    if (parsed.Item3 != null) {
                        // When Item3 is present, its display name is appended to the base name
                        // after a fixed separator.
                        n.NameText.text = n.NameText.text + "10" + parsed.Item3.GetDisplayName();
                    }
                    // A non-empty Item4 replaces the whole name built above, including any Item3
                    // suffix.
                    if (UnityExtensions.HasText(parsed.Item4)) {
                        n.NameText.text = parsed.Item4;
                    }
                    n.Icon.texture = UnityExtensions.GetTexture(data._icon, "{0} +{1}", false);
                    // Here the threshold is 1, so a count of 1 shows the fixed text while a count
                    // of 2 shows "2".
                    n.CountText.text = num > 1 ? num.ToString() : "_quest";

                    ObjectUtil.SetActive(n.ItemRoot, b);

                    if (parsed.Item3 != null) {
                        // The material is keyed by Item3's own _color rather than by a fixed key.
                        var eca = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetSysConfig3()._color._enchant, parsed.Item3._color, null);
                        ((Graphic)n.Icon).material = eca;
                    }
                }
            }
        }

        /// <summary>
        /// Clones the item prototype under _frame and activates it, and leaves spawnCount
        /// unchanged, unlike SpawnHiddenItemSlot.
        /// </summary>
        Ui_Reward_ItemSlot SpawnItemSlot() {
            Ui_Reward_ItemSlot slot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, true);
            return slot;
        }

        /// <summary>
        /// Writes straight to the _title label; SetTitleText, SetTitleLabel and SetTitleCaption do
        /// exactly the same.
        /// </summary>
        public void setTitle(string title) {
            this._title.text = title;
        }

        /// <summary>
        /// Same dispatch as RefreshRewardEntry2 but with a cap of 94, so with spawnCount at 94
        /// nothing is created; the factory, lookup and name calls also differ.
        /// </summary>
        public override void RefreshRewardEntry(object arg) {
            if (spawnCount >= 94) {
                return;
            }

            if (arg is System.ValueTuple<Save_Card, bool>) {
                CardRewardContext o = new CardRewardContext();
                Ui_Reward_CardSlot n = CreateCardSlot();

                var hz = ((Save_Card, bool))arg;
                o.card = hz.Item1;
                var b = hz.Item2;

                // Same texture choice as in RefreshRewardEntry2, but with true as the third
                // argument and different second arguments.
                var tex = o.card.CheckSkillCard() ? UnityExtensions.GetTexture(o.card._cardImg, "", true) : UnityExtensions.GetTexture(o.card._cardImg, "mon_defense", true);
                n.CardImage.texture = tex;

                var spr = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetSysConfig4().Sprite._cardBgCfgs, o.MatchesBackground);
                if (spr != null) {
                    ObjectUtil.SetActive(n.CardBackground.gameObject, true);
                    n.CardBackground.sprite = spr._val;
                }
                n.CardName.text = o.card.GetCardName2();

                ObjectUtil.SetActive(n.CardRoot, b);
            } else if (arg is System.ValueTuple<string, int, bool>) {
                Ui_Reward_ItemSlot n = SpawnItemSlotShown();

                var hz = ((string, int, bool))arg;
                var _itemId = hz.Item1;
                int num = hz.Item2;
                var b = hz.Item3;

                if (!CardDraw.IsCompositeItem(_itemId)) {
                    Json_Item data1;
                    // Looks the item up through FindItemByCode on Cfg_Item.Instance, where the
                    // other Refresh methods go through their own loaders.
                    data1 = Cfg_Item.Instance.FindItemByCode(_itemId);

                    n.NameText.text = !data1.HasTagMark() ? data1.NameText2() : "vals cfg file error";
                    n.Icon.texture = UnityExtensions.GetTexture(data1._icon, "1", true);
                    n.CountText.text = num > 0 ? num.ToString() : "CanvasSceneSelect";

                    ObjectUtil.SetActive(n.ItemRoot, b);

                    if (data1.HasItemsTag()) {
                        var eca = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetSysConfig5()._color._enchant, "_gCamClear", null);
                        ((Graphic)n.Icon).material = eca;
                    }
                } else {
                    var parsed = CardDraw.ParseCompositeItem(_itemId);
                    Json_Item data = parsed.Item1;
                    n.NameText.text = data.DisplayName();
                    if (parsed.Item3 != null) {
                        n.NameText.text = n.NameText.text + "icon" + parsed.Item3.GetDisplayName2();
                    }
                    if (UnityExtensions.HasText(parsed.Item4)) {
                        n.NameText.text = parsed.Item4;
                    }
                    n.Icon.texture = UnityExtensions.GetTexture(data._icon, "==", false);
                    // In this branch, a count of 0 or below leaves the count label empty.
                    n.CountText.text = num > 0 ? num.ToString() : "";

                    ObjectUtil.SetActive(n.ItemRoot, b);

                    if (parsed.Item3 != null) {
                        var eca = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetSysConfig6()._color._enchant, parsed.Item3._color, null);
                        ((Graphic)n.Icon).material = eca;
                    }
                }
            }
        }

        public void SetTitleText(string title) {
            this._title.text = title;
        }

        /// <summary>
        /// While any tween on _frame is running, such as the opening scale from InitializeLayout,
        /// the call is ignored, so closing cannot start in the middle of that animation.
        /// </summary>
        public override void ClearTweens() {
            if (DOTween.IsTweening(_frame, true)) {
                return;
            }

            // DOKill(false) stops the title parent's tweens where they are, without completing
            // them, and then hands off to the base scroll-out.
            _title.transform.parent.DOKill(false);
            base.ui_scrollOut();
        }

        /// <summary>
        /// Has a cap of 17, and the card branch reads the rIsSkillCard property instead of calling
        /// CheckSkillCard.
        /// </summary>
        public override void RefreshRewardDetail(object arg) {
            if (spawnCount >= 17) {
                return;
            }

            if (arg is System.ValueTuple<Save_Card, bool>) {
                CardRewardContext o = new CardRewardContext();
                Ui_Reward_CardSlot n = SpawnCardSlot();

                var hz = ((Save_Card, bool))arg;
                o.card = hz.Item1;
                var b = hz.Item2;

                var tex = o.card.rIsSkillCard ? UnityExtensions.GetTexture(o.card._cardImg, "DebugConsole", true) : UnityExtensions.GetTexture(o.card._cardImg, "tag", true);
                n.CardImage.texture = tex;

                var spr = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(Cfg_BasePfb.GetSysConfig7().Sprite._cardBgCfgs, o.MatchesBackground);
                if (spr != null) {
                    ObjectUtil.SetActive(n.CardBackground.gameObject, true);
                    n.CardBackground.sprite = spr._val;
                }
                n.CardName.text = o.card.GetCardName3();

                ObjectUtil.SetActive(n.CardRoot, b);
            } else if (arg is System.ValueTuple<string, int, bool>) {
                Ui_Reward_ItemSlot n = CreateItemSlot();

                var hz = ((string, int, bool))arg;
                var _itemId = hz.Item1;
                int num = hz.Item2;
                var b = hz.Item3;

                if (!CardDraw.IsCompositeItem(_itemId)) {
                    Json_Item data1;
                    data1 = Cfg_Item.LoadSharedInstance().FindItem(_itemId);

                    n.NameText.text = !data1.IsNameMissing() ? data1.DisplayName() : "佣兵总数超出统率力，请在卡组中移除后继续任务";
                    n.Icon.texture = UnityExtensions.GetTexture(data1._icon, "none", true);
                    // Uses threshold 1 as well, so counts of 0 and 1 both show the fixed text.
                    n.CountText.text = num > 1 ? num.ToString() : "{0}_{1}";

                    ObjectUtil.SetActive(n.ItemRoot, b);

                    if (data1.HasItemsTag()) {
                        var eca = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetSysConfig8()._color._enchant, "relic", null);
                        ((Graphic)n.Icon).material = eca;
                    }
                } else {
                    var parsed = CardDraw.ParseCompositeItem(_itemId);
                    Json_Item data = parsed.Item1;
                    n.NameText.text = data.DisplayName3();
                    if (parsed.Item3 != null) {
                        n.NameText.text = n.NameText.text + "', please remove and try again." + parsed.Item3.GetDisplayNameAlt();
                    }
                    if (UnityExtensions.HasText(parsed.Item4)) {
                        n.NameText.text = parsed.Item4;
                    }
                    n.Icon.texture = UnityExtensions.GetTexture(data._icon, "黑市不收购物品", true);
                    n.CountText.text = num > 1 ? num.ToString() : "";

                    ObjectUtil.SetActive(n.ItemRoot, b);

                    if (parsed.Item3 != null) {
                        var eca = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetSysConfig3()._color._enchant, parsed.Item3._color, null);
                        ((Graphic)n.Icon).material = eca;
                    }
                }
            }
        }

        /// <summary>
        /// Differs from ClearTweens only in passing true to DOKill, which makes running title
        /// tweens jump to their end values before the scroll-out.
        /// </summary>
        public override void ClearTweensAndNotify() {
            if (DOTween.IsTweening(_frame, true)) {
                return;
            }

            _title.transform.parent.DOKill(true);
            base.ui_scrollOut();
        }

        public void SetTitleLabel(string title) {
            this._title.text = title;
        }

        protected override void InitializeLayout() {
            // The context stores the owner and the title's original scale so that RestoreTitle has
            // them when the frame tween completes.
            RewardTweenContext o = new RewardTweenContext();
            o.Owner = this;

            // Both prototypes are activated here, and the spawn helpers then set the active state
            // of each clone they make.
            ObjectUtil.SetActive(_cardSlotProto.gameObject, true);
            ObjectUtil.SetActive(_itemSlotProto.gameObject, true);

            // The frame's current scale is read before being overwritten below, and it becomes the
            // tween's target.
            Vector3 scale = _frame.localScale;
            o.oriTitleScale = _title.transform.parent.localScale;
            // The title's parent is hidden during the opening animation, after its scale has been
            // saved into the context for the completion callback.
            ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
            _frame.localScale = new Vector3(38, 1943, 996);
            // Scales the frame from the fixed start vector back to the saved scale, with a
            // duration of 1683 as DOScale measures it (seconds) and a cast numeric ease, then
            // calls o.RestoreTitle.
            _frame.DOScale(scale, 1683).SetEase((Ease)(-0x46)).OnComplete(o.RestoreTitle);
        }

        public void SetTitleCaption(string title) {
            this._title.text = title;
        }

        /// <summary>
        /// Uses the same tweening guard and completing title kill as ClearTweensAndNotify, but ends
        /// with the base ui_destroy instead of scroll-out.
        /// </summary>
        public override void CloseAndDestroy() {
            if (DOTween.IsTweening(_frame, true)) {
                return;
            }

            _title.transform.parent.DOKill(true);
            base.ui_destroy();
        }

        Ui_Reward_ItemSlot SpawnHiddenItemSlot() {
            // Increments spawnCount before cloning, and this is the counter that each Refresh
            // method checks against its cap.
            spawnCount++;
            Ui_Reward_ItemSlot slot = Object.Instantiate(_itemSlotProto, _frame);
            // Unlike SpawnItemSlot, the clone is left inactive after instantiation.
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }
    }
}
