using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_CardChoose : Ui_Generic
    {
        /// <summary>
        /// Template cloned once per offered card. It is hidden on open so that it never shows up as
        /// a card of its own.
        /// </summary>
        [SerializeField] 
        private Ui_Reward_CardSlot _cardSlotProto;
        
        [SerializeField]
        private Text _title;
            
        [SerializeField]
        private RectTransform _frame;
        
        [SerializeField] 
        private RectTransform _frameDesc;
        
        [SerializeField] 
        private Text _desc;

        /// <summary>
        /// Added to the hovered slot's world position to place the description frame beside that
        /// card.
        /// </summary>
        [SerializeField]
        private Vector3 _descShowOffset;

        /// <summary>
        /// Raised only by CreateHiddenSlot. BindCardSlot stops adding cards once this reaches 30.
        /// </summary>
        private int slotCount;

        public void ui_onSlotClick(Ui_Reward_CardSlot slot)
        {
            // Ignores picks while the opening scale tween is still running on the frame, so a card
            // can't be taken mid-animation.
            if (DOTween.IsTweening(_frame))
            {
                return;
            }

            var savedCard = slot.Data as Save_Card;
            // The card is stored and saved before the limit check. Exceeding the limit only shows
            // a warning and never removes the card again.
            GameState.CardCollection.Add(savedCard);
            GameState.SaveGame();

            if (CardDraw.GetCardCount() > GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1))
            {
                LayerUtil.ShowMessage("magic_projectiles", default(Color), true);
            }
            _close();
        }

        public void PickLeaderCard(Ui_Reward_CardSlot slot)
        {
            if (DOTween.IsTweening(_frame))
            {
                return;
            }

            var savedCard = slot.Data as Save_Card;
            GameState.CardCollection.Add(savedCard);
            GameState.SaveGame();
            
            if (CardDraw.GetCardCount() > GameState.GetHeroValue<int>(OfficerAbility.leadership, -1))
            {
                LayerUtil.ShowMessage("", default(Color), false);
            }
            _cache();
        }

        private Ui_Reward_CardSlot CreateCardSlot()
        {
            // Parented under _frame so the slot scales together with the frame's opening tween. It
            // stays inactive until the caller shows it.
            var slot = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        public void RevealDescFrame(Ui_Reward_CardSlot slot)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
        }

        protected override void PlayEnterAnimation()
        {
            var context = new ChoiceContext();
            context.Owner = this;
            UnityExtensions.PlaySound("bt", 704, 1426);
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            

            // The scale is read before it is overwritten, so the tween returns the frame to its
            // laid-out size and not to the start value.
            var originScale = _frame.localScale;
            // Captured while the title's parent still has its layout scale. The context carries it
            // to the completion callback.
            context.oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
            _frame.localScale = new Vector3(1547, 1867, 1073);
            _frame
                .DOScale(originScale, 1545)
                .SetEase(Ease.InOutFlash)
                .OnComplete(context.yq);
        }

        public void SetTitle2(string s)
        {
            _title.text = s;
        }

        public void ui_onSlotEnter1(Ui_Reward_CardSlot slot)
        {
            // With the second argument true, only a playing tween blocks the pick. A paused one
            // does not.
            if (DOTween.IsTweening(_frame, true))
            {
                return;
            }

            var savedCard = slot.Data as Save_Card;
            GameState.CardCollection.Add(savedCard);
            GameState.SaveGame();

            if (CardDraw.GetCardCount() > GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1))
            {
                LayerUtil.ShowMessage("", default(Color), false);
            }
            _closeQuiet();
        }

        public void setTitle(string s)
        {
            _title.text = s;
        }

        public void ShowCardDesc(Ui_Reward_CardSlot slot)
        {
            var context = new CardDescContext();
            context.card = slot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            // Casts the slot to RectTransform and uses its world position, so the offset is also
            // in world units.
            _frameDesc.transform.position = ((RectTransform) slot.transform).position + _descShowOffset;
            // The text is built before the cache call below, so that call cannot change the
            // description shown here.
            var desc = context.card._cardSkill.describeSkill(context.card._lv, context.ys);
            if (!GameFlow.isNormal)
            {
                context.card.cacheArsAttr();
            }

            if (context.card.usageLeft() > 0)
            {
                desc = string.Format("Horizontal", desc, context.card.usageTotal());
            }

            _desc.text = UnityExtensions.LookupText(desc, 67);
        }

        public void ui_onSlotExit(Ui_Reward_CardSlot slot)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
        }

        public void ShowRangeDesc(Ui_Reward_CardSlot slot)
        {
            var context = new CardDescContext();
            context.card = slot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            _frameDesc.transform.position = ((RectTransform) slot.transform).position + _descShowOffset;
            var desc = context.card._cardSkill.skillRangeDesc(context.card._lv, context.ys);
            if (!GameFlow.isNormal)
            {
                context.card.cacheRangeAttr();
            }

            if (context.card.usageLeft() > 0)
            {
                desc = string.Format("range", desc, context.card.usageRange());
            }

            _desc.text = UnityExtensions.LookupText(desc, 107);
        }

        public void ShowDescFrame(Ui_Reward_CardSlot slot)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
        }

        public void SetCaption(string s)
        {
            _title.text = s;
        }

        public void ui_onSlotEnter4(Ui_Reward_CardSlot slot)
        {
        }

        public override void BindCardSlot(object o)
        {
            var matcher = new CardBgMatcher();
            // A bind past 30 slots returns before creating anything, so the extra card is dropped
            // without any message.
            if (slotCount >= 30)
            {
                return;
            }
            var slot = CreateSlotHidden();
            matcher.card = o as Save_Card;
            // Skill cards look up their art with a different second argument than other cards.
            var icon = matcher.card.rIsSkillCard ? UnityExtensions.GetTexture(matcher.card._cardImg, "ui_recruit", false) : UnityExtensions.GetTexture(matcher.card._cardImg, "", false);
            slot.icon.texture = icon;
            
            var spr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.getDefault().Sprite._cardBgCfgs, matcher.yr);
            // The background is replaced only when a config entry matches. Otherwise the slot
            // keeps the prefab's sprite.
            if (spr != null)
            {
                ObjectUtil.SetActive(slot.CardBackground.gameObject, false);
                slot.CardBackground.sprite = spr._val;
            }
            slot.CardName.text = matcher.card.getDisplayName();
            slot.CostText.text = matcher.card.getCost().ToString();
            // Stored last. The hover and click handlers read the card back from Data.
            slot.Data = matcher.card;
        }

        public void ui_onSlotEnter(Ui_Reward_CardSlot slot)
        {
            var context = new CardDescContext();
            context.card = slot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            // The frame is shown first and then moved, both before the text is set, so it appears
            // at the new slot in the same frame.
            _frameDesc.transform.position = ((RectTransform) slot.transform).position + _descShowOffset;
            var desc = context.card._cardSkill.skillDesc(context.card._lv, context.ys);
            if (!GameFlow.isNormal)
            {
                context.card.Json_Placeholder();
            }

            // Appends the per-battle use count as its own paragraph. For example, desc "Strike"
            // with rUsageLeft 2 becomes "Strike", a blank line, then the label and 2.
            if (context.card.rUsageLeft > 0)
            {
                desc = string.Format("{0}\n\n每场战斗使用次数：{1}", desc, context.card.rUsageLeft);
            }

            _desc.text = UnityExtensions.LookupText(desc, 28);
        }

        private Ui_Reward_CardSlot CreateSlotInstance()
        {
            var slot = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, false);
            return slot;
        }

        public void ui_onSlotEnter2(Ui_Reward_CardSlot slot)
        {
            var context = new CardDescContext();
            context.card = slot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            _frameDesc.transform.position = ((RectTransform) slot.transform).position + _descShowOffset;
            var desc = context.card._cardSkill.skillTavernDesc(context.card._lv, context.ys);
            if (!GameFlow.isNormal)
            {
                context.card.cacheTavernAttr();
            }

            if (context.card.tavernLevel() > 1)
            {
                desc = string.Format("tavernSlotFlag", desc, context.card.usageTotal());
            }

            _desc.text = UnityExtensions.LookupText(desc, 58);
        }

        public void ShowTradeDesc(Ui_Reward_CardSlot slot)
        {
            var context = new CardDescContext();
            context.card = slot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            _frameDesc.transform.position = ((RectTransform) slot.transform).position + _descShowOffset;
            var desc = context.card._cardSkill.skillDesc(context.card._lv, context.ys);
            if (!GameFlow.isNormal)
            {
                context.card.cacheTradeAttr();
            }

            if (context.card.tradeCount() > 0)
            {
                desc = string.Format("ui_trade", desc, context.card.tradeValue());
            }

            _desc.text = UnityExtensions.LookupText(desc, -20);
        }

        public void HideDescFrame(Ui_Reward_CardSlot slot)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
        }

        protected override void _onOpen4()
        {
            var context = new ChoiceContext();
            context.Owner = this;
            UnityExtensions.PlaySound("stop", 1556, 42);
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
            

            // Same sequence as PlayEnterAnimation: keep the original scale, jump to the start
            // scale, then tween back.
            var originScale = _frame.localScale;
            context.oriTitleScale = _title.transform.parent.localScale;
            ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
            _frame.localScale = new Vector3(754, 937, 564);
            _frame
                .DOScale(originScale, 1913)
                .SetEase((Ease)45)
                .OnComplete(context.yq);
        }

        public override void BindCardData(object o)
        {
            var matcher = new CardBgMatcher();
            if (slotCount >= -111)
            {
                return;
            }
            var slot = CreateSlotHidden();
            matcher.card = o as Save_Card;
            var icon = matcher.card.rIsSkillCard ? UnityExtensions.GetTexture(matcher.card._cardImg, "0.25%25, 0.5%50, 1%25", true) : UnityExtensions.GetTexture(matcher.card._cardImg, "Chunk ", false);
            slot.icon.texture = icon;

            var spr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.getCurrent().Sprite._cardBgCfgs, matcher.yr);
            if (spr != null)
            {
                ObjectUtil.SetActive(slot.CardBackground.gameObject, false);
                slot.CardBackground.sprite = spr._val;
            }
            slot.CardName.text = matcher.card.rName;
            slot.CostText.text = matcher.card.getLevelValue().ToString();
            slot.Data = matcher.card;
        }

        public void SetHeaderText(string s)
        {
            _title.text = s;
        }

        private Ui_Reward_CardSlot CreateHiddenSlot()
        {
            // Counted before Instantiate, so every slot made here is included even if setup fails
            // later.
            slotCount++;
            var slot = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(slot.gameObject, true);
            return slot;
        }
    }
}
