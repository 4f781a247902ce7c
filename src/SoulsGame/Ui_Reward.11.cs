/*
 * Builds the contents of a reward panel and animates it open. init is called once per reward entry
 * with either a (card, isNew) or an (item path, count, locked) tuple, and fills a freshly spawned
 * slot. OnShow2 hides the slot prototypes and runs the opening tweens. The recycle override
 * refuses to close the panel while the frame is still scaling, so a close request during the
 * opening animation is dropped.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using static CommonCode;

namespace SoulsGame
{
    public partial class Ui_Reward : Ui_Generic
    {
        #region 标题
        public void SetTitle4(string title)
        {
            _title.text = title;
        }
        #endregion
        #region 初始化
        public override void init(object data)
        {
            // Once spawnCount reaches 10, any further data is ignored. Data that matches neither
            // tuple shape also adds nothing.
            if (spawnCount >= 10) return;
            if (data is (Save_Card, bool))
            {
                var cardSlot = jiiiijjijjjjjijiiijjjiijijjjjijjiijiiijiiijiiij();
                var (card, isNewCard) = ((Save_Card, bool))data;
                // Skill cards and normal cards load their art from different texture folders under
                // the same image key.
                Texture2D cardImg = card.rIsSkillCard ? UnityExtensions.GetTexture(card._cardImg, "tex/skills/", false) :
                    UnityExtensions.GetTexture(card._cardImg, "tex/cards/", false);
                cardSlot.jiijjjijijjiiiiijjiijjijjiijijjjjjjjjjiijijjjij.texture = cardImg;
                var cardBgCfg = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Inst.Sprite._cardBgCfgs, cfg => cfg._key == card.rColor);
                // When no background entry matches the card's color, the background is left in
                // whatever state the slot already had.
                if (cardBgCfg != null)
                {
                    ObjectUtil.SetActive(cardSlot.CardBackground.gameObject, true);
                    cardSlot.CardBackground.sprite = cardBgCfg._val;
                }
                cardSlot.CardName.text = card.rName;
                // CardRoot is shown only for cards that are not new.
                ObjectUtil.SetActive(cardSlot.CardRoot, isNewCard == false);
                return;
            }
            if (data is (string, int, bool))
            {
                var itemSlot = SpawnItemSlot2();
                var (path, count, isLocked) = ((string, int, bool))data;
                if (!CardDraw.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(path))
                {
                    var item = Cfg_Item.Inst.FindItemByKeyC(path);
                    // Relics always show the fixed relic label instead of their own name.
                    itemSlot.NameText.text = !item.rIsRelic ? item.rName : "-古代遗物-";
                    itemSlot.Icon.texture = UnityExtensions.GetTexture(item._icon, "tex/items/", false);
                    // For a count of 0 or 1 the text is blank, and only counts of 2 or more are
                    // printed.
                    itemSlot.CountText.text = count > 1 ? count.ToString() : "";
                    ObjectUtil.SetActive(itemSlot.ItemRoot, isLocked == false);
                    // The gold enchant material is applied only to relics, and other items keep
                    // the icon's existing material.
                    if (item.rIsRelic)
                    {
                        var allMats = Cfg_BasePfb.Inst._color._enchant;
                        var newMat = UnityExtensions.FindKeyVal<Material>(allMats, "gold", null);
                        itemSlot.Icon.material = newMat;
                    }
                }
                else
                {
                    // Builds the name in layers. For example, a base of "Sword" with a true name
                    // of "Flame" gives "Sword Flame". Any custom name with text then replaces the
                    // whole name.
                    var (baseItem, _, trueName, customName, _) = CardDraw.iijijjiiijjijijjiijjjjjiijiijjijjijjijjijjjijii(path);
                    itemSlot.NameText.text = baseItem.rName;
                    if (trueName != null)
                    {
                        itemSlot.NameText.text = itemSlot.NameText.text + " " + trueName.rName;
                    }
                    if (UnityExtensions.HasText(customName))
                    {
                        itemSlot.NameText.text = customName;
                    }
                    itemSlot.Icon.texture = UnityExtensions.GetTexture(baseItem._icon, "tex/items/", false);
                    itemSlot.CountText.text = count > 1 ? count.ToString() : "";
                    ObjectUtil.SetActive(itemSlot.ItemRoot, isLocked == false);
                    if (trueName != null)
                    {
                        var allMats = Cfg_BasePfb.Inst._color._enchant;
                        // The icon material is keyed by the true name's color, so items without a
                        // true name keep their current material.
                        var newMat = UnityExtensions.FindKeyVal<Material>(allMats, trueName._color, null);
                        itemSlot.Icon.material = newMat;
                    }
                }
            }
        }
        protected override void OnShow2()
        {
            // The prototypes stay hidden so that only their instantiated clones appear in the
            // frame.
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_itemSlotProto.gameObject, false);
            // The frame's current scale is captured as the tween target before it is overwritten
            // with the start scale.
            var tgtScale = _frame.localScale;
            var titleBg = _title.transform.parent;
            var oriTitleScale = titleBg.localScale;
            // The title background stays hidden until the frame tween completes. The completion
            // callback then receives the background and the scale it was captured with.
            ObjectUtil.SetActive(titleBg.gameObject, false);
            _frame.localScale = new Vector3(117f, 1834f, 49f);
            _frame.DOScale(tgtScale, 736f).SetEase((Ease)48).OnComplete(() =>
            {
                jiiijiijiijjiiiijiijjijjiiijiijjijjijjiiiij.jiijipipiiijjjjiijijijjjjiijijjiijijjjjijijiiiiiiijj(titleBg, oriTitleScale, 1000, 0.5f, 0.2f);
            });
        }
        #endregion
        #region 物品列表
        private Ui_Reward_ItemSlot CreateItemSlot3()
        {
            var itemSlot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(itemSlot.gameObject, true);
            return itemSlot;
        }
        #endregion
        #region 物品列表
        private Ui_Reward_ItemSlot CreateHiddenItemSlot()
        {
            var itemSlot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(itemSlot.gameObject, false);
            return itemSlot;
        }
        #endregion
        #region 回收
        public override void ijjiijjiiijiijiiijjiiijijjijjjijijijiiiijijjijj()
        {
            if (DOTween.IsTweening(_frame, true)) return;
            // Killing tweens on the title background stops any running title tween before the base
            // close runs.
            _title.transform.parent.DOKill();
            base.ijjiiijjiiijjjjjijiiijjjjiiiiijijiijjjijjjjiijj();
        }
        #endregion
        #region 物品列表
        private Ui_Reward_ItemSlot CreateVisibleItemSlot()
        {
            var itemSlot = Object.Instantiate(_itemSlotProto, _frame);
            ObjectUtil.SetActive(itemSlot.gameObject, true);
            return itemSlot;
        }
        #endregion
    }
}
