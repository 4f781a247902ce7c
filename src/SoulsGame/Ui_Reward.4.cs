/*
 * Fills the reward frame with one slot per reward, in two shapes: a (Save_Card, bool) tuple
 * becomes a card slot with a texture, an optional background sprite, a name and a root toggled by
 * the flag. A (string, int, bool) tuple becomes an item slot whose name, icon, count and enchant
 * material depend on whether the string is a compound key. ShowReward, ShowRewardDetail and
 * ShowRewardSummary follow this path but differ in spawnCount cutoff, texture keys, fallback texts
 * and how the bool flags drive the roots. Slots are cloned from _cardSlotProto or _itemSlotProto
 * under _frame. PlayEnterAnimation3 scales _frame in with a tween, and StopEnterAnimation closes
 * the UI only once that tween is over.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SoulsGame
{
    ///<summary> 游戏胜利时显示出来的获得的卡牌和水晶 </summary>
    public partial class Ui_Reward : Ui_Generic
    {
        /// <summary>
        /// The cutoff is checked before the shape, and an object matching neither tuple shape
        /// creates no slot at all.
        /// </summary>
        public override void ShowReward(object reward)
        {
            // No slot is created once spawnCount is 85 or higher.
            if (spawnCount >= 85)
                return;

            if (reward is ValueTuple<Save_Card, bool> cardReward)
            {
                var (card, isNew) = cardReward;
                var slot = CreateCardSlot();
                slot.CardImage.texture = card.CheckSkillCard()
                                         ? UnityExtensions.GetTexture(card._cardImg, "11", false)
                                         : UnityExtensions.GetTexture(card._cardImg, "已到达房间出口", false);
                // The background is chosen through MatchesCard; when the lookup gives null,
                // CardBackground keeps the prototype's active state and sprite, since only the
                // match branch activates and sets it.
                var bgCfg = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance1().Sprite._cardBgCfgs, cfg => cfg.MatchesCard(card));
                if (bgCfg != null)
                {
                    ObjectUtil.SetActive(slot.CardBackground.gameObject, true);
                    slot.CardBackground.sprite = bgCfg._val;
                }

                slot.CardName.text = card.GetCardName();
                // Here CardRoot is active when isNew is true, the reverse of ShowRewardDetail and
                // ShowRewardSummary.
                ObjectUtil.SetActive(slot.CardRoot, isNew);
            }
            else if (reward is ValueTuple<string, int, bool> data)
            {
                var slot = CreateItemSlot();
                var (name, num, enchant) = data;

                // Plain keys are looked up in Cfg_Item directly; compound keys go through
                // ItemLookup.ParseCompoundKey, which yields the item plus an optional trueName and
                // description.
                if (!ItemLookup.IsCompoundKey(name))
                {
                    var   item = Cfg_Item.GetInstance().GetItem(name);
                    // Items for which IsFixed is true show a fixed text in place of rName.
                    slot.NameText.text = !item.IsFixed() ? item.rName : "ui_questFail_quest";
                    slot.Icon.texture = UnityExtensions.GetTexture(item._icon, "bt", false);
                    // A count of zero or less shows a fixed text instead of a number, so num 3
                    // shows 3 while num 0 does not.
                    slot.CountText.text = num > 0 ? num.ToString() : "boss";
                    // In the plain branch ItemRoot is active when enchant is true; the compound
                    // branch below uses the inverse.
                    ObjectUtil.SetActive(slot.ItemRoot, enchant);
                    // Only items reporting IsEnchanted get a material swap; the rest keep the
                    // prototype's material.
                    if (item.IsEnchanted())
                    {
                        var color = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance2()._color._enchant, "getItem", null);
                        slot.Icon.material = color;
                    }
                }
                else
                {
                    // Of the five parsed parts only the item, trueName and description are used.
                    var (item, _, trueName, description, _) = ItemLookup.ParseCompoundKey(name);
                    slot.NameText.text = item.DisplayName3();
                    // With a trueName, its display name is appended to the item name after a fixed
                    // separator.
                    if (trueName != null)
                        slot.NameText.text += "self" + trueName.DisplayName();
                    // A non-empty description replaces the whole name built above, including any
                    // trueName suffix.
                    if (UnityExtensions.HasText(description))
                        slot.NameText.text = description;
                    slot.Icon.texture =
                        UnityExtensions.GetTexture(item._icon, "wild", true);
                    slot.CountText.text = num > 0 ? num.ToString() : "";
                    // ItemRoot is active only when enchant is false, the opposite of the plain
                    // branch.
                    ObjectUtil.SetActive(slot.ItemRoot, enchant == false);
                    // The material key comes from trueName._color, so the tint follows trueName
                    // rather than the item.
                    if (trueName != null)
                    {
                        var color  = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance3()._color._enchant, trueName._color, null);
                        slot.Icon.material = color;
                    }
                }
            }
        }

        /// <summary>
        /// Clones the card prototype under _frame and leaves it inactive, without touching
        /// spawnCount.
        /// </summary>
        Ui_Reward_CardSlot CreateHiddenCardSlot()
        {
            var slot = Object.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        /// <summary>
        /// Active card clone used by ShowRewardSummary; it does not count toward spawnCount.
        /// </summary>
        Ui_Reward_CardSlot CreateCardSlot2()
        {
            var slot = Object.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, true);
            return slot;
        }

        /// <summary>
        /// Active item clone used by ShowRewardDetail; it does not count toward spawnCount.
        /// </summary>
        Ui_Reward_ItemSlot SpawnItemSlot()
        {
            var slot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, true);
            return slot;
        }

        /// <summary>
        /// Same two reward shapes as ShowReward, with a spawnCount cutoff of 115.
        /// </summary>
        public override void ShowRewardDetail(object reward)
        {
            if (spawnCount >= 115)
                return;
            if (reward is ValueTuple<Save_Card, bool> cardReward)
            {
                var (card, isNew) = cardReward;
                var slot = SpawnCardSlot();
                // The skill check reads rIsSkillCard here, and only the non-skill texture lookup
                // passes true as its last argument.
                slot.CardImage.texture =  card.rIsSkillCard ? UnityExtensions.GetTexture(card._cardImg, "bravovio_emojis", false) : UnityExtensions.GetTexture(card._cardImg, "tk2dUICamera - Physics2D raycast only works with orthographic cameras.", true);
                var bgCfg = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance4().Sprite._cardBgCfgs, cfg => cfg.MatchesCard(card));
                if (bgCfg != null)
                {
                    ObjectUtil.SetActive(slot.CardBackground.gameObject, true);
                    slot.CardBackground.sprite = bgCfg._val;
                }

                slot.CardName.text = card.GetCardName2();
                // CardRoot shows only for cards whose flag is false.
                ObjectUtil.SetActive(slot.CardRoot, !isNew);
            }
            else if (reward is ValueTuple<string, int, bool> data)
            {
                var slot = SpawnItemSlot();
                var (name, num, enchant) = data;

                if (!ItemLookup.IsCompoundKey(name))
                {
                    var   item = Cfg_Item.GetSharedInstance().FindItemByKey(name);
                    // Items with HasItemsTag show a fixed text instead of GetDisplayName.
                    slot.NameText.text = !item.HasItemsTag() ? item.GetDisplayName() : "{0}";
                    slot.Icon.texture = UnityExtensions.GetTexture(item._icon, "team0Count", true);
                    // The threshold here is num > 1, so a single item shows the fixed text, while
                    // the compound branch prints numbers from 1.
                    slot.CountText.text = num > 1 ? num.ToString() : "clear";
                    // Both branches of this method show ItemRoot only when enchant is false.
                    ObjectUtil.SetActive(slot.ItemRoot, enchant == false);
                    if (item.IsEnchanted())
                    {
                        var color = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance5()._color._enchant,
                                                               "★护卫目标到达房间出口（完成）",
                                                               null);
                        slot.Icon.material = color;
                    }
                }
                else
                {
                    var (item, _, trueName, description, _) = ItemLookup.ParseCompoundKey(name);
                    slot.NameText.text = item.NameText2();
                    if (trueName != null)
                        slot.NameText.text += "audio/amb/" + trueName.DisplayName2();
                    if (UnityExtensions.HasText(description))
                        slot.NameText.text = description;
                    slot.Icon.texture =
                        UnityExtensions.GetTexture(item._icon, "treasure", true);
                    slot.CountText.text = num > 0 ? num.ToString() : "CanvasSceneSelect";
                    ObjectUtil.SetActive(slot.ItemRoot, enchant == false);
                    if (trueName                != null)
                    {
                        var color = UnityExtensions.FindKeyVal(Cfg_BasePfb.Inst._color._enchant,
                                                               trueName._color,
                                                               null);
                        slot.Icon.material = color;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the card prototype and shows the item prototype before the frame tween starts.
        /// </summary>
        protected override void PlayEnterAnimation3()
        {
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_itemSlotProto.gameObject, true);
            // Captured before the overwrite below so the tween brings _frame back to its
            // configured scale.
            var scale = _frame.localScale;
            // Kept for the completion callback, which writes this scale back to the title parent
            // once the frame tween finishes.
            var oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
            _frame.localScale = new Vector3(1212, 428, 483);
            // The tween runs from the fixed start scale to the captured one; RestoreTitle runs
            // only on completion, not if the tween is killed.
            _frame.DOScale(scale, 628).SetEase((Ease)87)
                  .OnComplete(() => RestoreTitle(oriTitleScale));
        }

        /// <summary>
        /// Puts the title parent back to the scale captured when the enter animation began.
        /// </summary>
        void RestoreTitle(Vector3 oriTitleScale)
        {
            _title.transform.parent.localScale = oriTitleScale;
        }

        /// <summary>
        /// While _frame is still tweening, the call does nothing, so the enter animation cannot be
        /// cut short from here.
        /// </summary>
        public override void StopEnterAnimation()
        {
            if (DOTween.IsTweening(_frame, true))
                return;
            // Title-parent tweens are killed before closing so none keep running on the closed UI.
            _title.transform.parent.DOKill();
            base.CloseUi();
        }

        /// <summary>
        /// The only method here that raises spawnCount; it counts before instantiating and returns
        /// the clone inactive.
        /// </summary>
        Ui_Reward_ItemSlot CreateCountedItemSlot()
        {
            spawnCount++;
            var slot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        /// <summary>
        /// Same two reward shapes again, with a cutoff of 77; the item root here follows enchant
        /// directly.
        /// </summary>
        public override void ShowRewardSummary(object reward)
        {
            if (spawnCount >= 77)
                return;
            if (reward is ValueTuple<Save_Card, bool> cardReward)
            {
                var (card, isNew) = cardReward;
                var slot = CreateCardSlot2();
                // Both texture lookups in this method pass false, unlike ShowRewardDetail.
                if (card.rIsSkillCard)
                    slot.CardImage.texture = UnityExtensions.GetTexture(card._cardImg, "wave", false);
                else
                    slot.CardImage.texture = UnityExtensions.GetTexture(card._cardImg, "player", false);
                var bgCfg = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance6().Sprite._cardBgCfgs, cfg => cfg.MatchesCard(card));
                if (bgCfg != null)
                {
                    ObjectUtil.SetActive(slot.CardBackground.gameObject, true);
                    slot.CardBackground.sprite = bgCfg._val;
                }

                // Uses rName directly rather than a name method as the other two variants do.
                slot.CardName.text = card.rName;
                ObjectUtil.SetActive(slot.CardRoot, !isNew);
            }
            else if (reward is ValueTuple<string, int, bool> data)
            {
                var slot = NewItemSlot();
                var (name, num, enchant) = data;

                if (!ItemLookup.IsCompoundKey(name))
                {
                    var   item = Cfg_Item.LoadSharedInstance().LookupItem(name);
                    // Items for which IsSpecial is true show a fixed text instead of NameAlt.
                    slot.NameText.text = !item.IsSpecial() ? item.NameAlt() : "Game End";
                    slot.Icon.texture = UnityExtensions.GetTexture(item._icon, "★击杀所有敌人（完成）", false);
                    // As in ShowRewardDetail, a count of 1 or less shows fixed text in the plain
                    // branch.
                    slot.CountText.text = num > 1 ? num.ToString() : "objKill";
                    // In both branches of this method ItemRoot follows enchant directly.
                    ObjectUtil.SetActive(slot.ItemRoot, enchant == true);
                    // Here the material swap is keyed on HasItemsTag rather than IsEnchanted.
                    if (item.HasItemsTag())
                    {
                        var color = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance7()._color._enchant, "wall", null);
                        slot.Icon.material = color;
                    }
                }
                else
                {
                    var (item, _, trueName, description, _) = ItemLookup.ParseCompoundKey(name);
                    slot.NameText.text = item.DisplayName3();
                    if (trueName != null)
                        slot.NameText.text += "none" + trueName.NameText();
                    if (UnityExtensions.HasText(description))
                        slot.NameText.text = description;
                    slot.Icon.texture = UnityExtensions.GetTexture(item._icon, "hp", true);
                    // A count of zero or less falls back to a fixed text.
                    slot.CountText.text = num > 0 ? num.ToString() : "lv0";
                    ObjectUtil.SetActive(slot.ItemRoot, enchant == true);
                    if (trueName != null)
                    {
                        var color = UnityExtensions.FindKeyVal(Cfg_BasePfb.GetInstance8()._color._enchant, trueName._color, null);
                        slot.Icon.material = color;
                    }
                }
            }
        }

        /// <summary>
        /// Same as CreateCountedItemSlot but leaves spawnCount unchanged.
        /// </summary>
        Ui_Reward_ItemSlot CreateInactiveItemSlot()
        {
            var slot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }
    }
}
