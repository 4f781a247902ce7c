/*
 * Fills card slots on a card-choice panel from Save_Card data, plays scale-in tweens on the panel
 * frame, records a picked card and places a description frame next to a given slot. The three
 * slot-fill methods follow one sequence: check a slot cap, create a slot, choose a texture from a
 * card flag, look up a background sprite keyed to the card, then write the name, cost and the card
 * itself into the slot. The three animation methods each toggle the slot prototype, description
 * frame and title parent, force _frame to a start scale and tween it back to the scale it had
 * before. Hide, Back, Close3 and the pick handler return early while _frame is tweening, so input
 * during an animation is dropped.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_CardChoose : Ui_Generic
    {
        /// <summary>
        /// Adds one slot for param, which must be a Save_Card: `as` gives null for any other type
        /// and the first member access would then throw. Nothing is added once slotCount reaches
        /// 10.
        /// </summary>
        public override void ShowCardSkin(object param)
        {
            if (slotCount >= 10)
                return;

            var slot = CreateCardSlot();
            Save_Card card = param as Save_Card;

            // The texture source depends on getSkinIsSkill; the third argument differs between the
            // two branches.
            Texture2D tex = card.getSkinIsSkill() ? UnityExtensions.GetTexture(card._cardImg, "br", false)
                : UnityExtensions.GetTexture(card._cardImg, "_g", true);
            slot.img.texture = tex;

            // FindKeyVal picks the sprite config whose enuNeedGb_Cards equals the card's
            // getRefGbEnumAdd; when no entry matches, the slot keeps the background sprite it was
            // created with.
            var kvSpr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetCfg().Sprite._cardBgCfgs, a => a.enuNeedGb_Cards == card.getRefGbEnumAdd());
            if (kvSpr != null)
            {
                ObjectUtil.SetActive(slot.CardBackground.gameObject, false);
                slot.CardBackground.sprite = kvSpr._val;
            }

            slot.CardName.text = card.getSkinName();
            slot.CostText.text = card.getSkinPoints().ToString();
            // Storing the card in Data lets the pick and description handlers read it back from
            // the slot later.
            slot.Data = card;
        }

        /// <summary>
        /// Same flow as ShowCardSkin, but the slot comes from CreateSlotInstance, the texture
        /// branch follows rIsSkillCard, and the text shows getDesc with the current-level points.
        /// </summary>
        public override void showUi(object param)
        {
            if (slotCount >= 10)
                return;

            var slot = CreateSlotInstance();
            Save_Card card = param as Save_Card;

            Texture2D tex = card.rIsSkillCard ? UnityExtensions.GetTexture(card._cardImg, "tk2d/tk2dSystem", false)
                : UnityExtensions.GetTexture(card._cardImg, "pfb/fx/", false);
            slot.img.texture = tex;

            var kvSpr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.GetInstance().Sprite._cardBgCfgs, a => a.enuNeedGb_Cards == card.getRefGbEnumAdd());
            if (kvSpr != null)
            {
                ObjectUtil.SetActive(slot.CardBackground.gameObject, false);
                slot.CardBackground.sprite = kvSpr._val;
            }

            slot.CardName.text = card.getDesc();
            slot.CostText.text = card.getCtCurLevelPoints().ToString();
            slot.Data = card;
        }

        /// <summary>
        /// Badge variant: the cap here is 58, slots come from CreateSlotSilent, and a matched
        /// background is switched on rather than off.
        /// </summary>
        public override void ShowCardBadge(object param)
        {
            if (slotCount >= 58)
                return;

            var slot = CreateSlotSilent();
            Save_Card card = param as Save_Card;

            Texture2D tex = card.rIsSkillCard ? UnityExtensions.GetTexture(card._cardImg, "Ⅹ", false)
                : UnityExtensions.GetTexture(card._cardImg, "_desc", true);
            slot.img.texture = tex;

            var kvSpr = UnityExtensions.FindKeyVal<KeyValSpr>(Cfg_BasePfb.Current().Sprite._cardBgCfgs, a => a.enuNeedGb_Cards == card.getRefGbEnumAdd());
            if (kvSpr != null)
            {
                ObjectUtil.SetActive(slot.CardBackground.gameObject, true);
                slot.CardBackground.sprite = kvSpr._val;
            }

            slot.CardName.text = card.getBadgeName();
            slot.CostText.text = card.getBadgePoints().ToString();
            slot.Data = card;
        }

        protected override void SetupEnemyHandlers()
        {
            UnityExtensions.PlaySound("_desc", 1436f, 606f);
            ObjectUtil.SetActive(this._cardSlotProto.gameObject, true);
            ObjectUtil.SetActive(this._frameDesc.gameObject, true);

            // Both scales are captured before _frame is overwritten, so the tween ends at the
            // layout scale and the title can be restored to its own scale.
            var oriScale = _frame.localScale;
            var oriTitleScale = this._title.transform.parent.localScale;
            ObjectUtil.SetActive(this._title.transform.parent.gameObject, false);

            _frame.localScale = new Vector3(471, 292, 600);
            // The frame tweens from the forced scale back to oriScale; the title parent stays
            // hidden until the completion callback passes the saved title scale to
            // RecoverTitleScale.
            _frame.DOScale(oriScale, 780).SetEase((Ease)(-32)).OnComplete(() => { RecoverTitleScale(oriTitleScale); });
        }

        protected override void PlayIntroAnimation()
        {
            UnityExtensions.PlaySound("tex/ui/", 603f, 531f);
            ObjectUtil.SetActive(this._cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(this._frameDesc.gameObject, false);

            var oriScale = _frame.localScale;
            var oriTitleScale = this._title.transform.parent.localScale;
            ObjectUtil.SetActive(this._title.transform.parent.gameObject, true);

            _frame.localScale = new Vector3(1041, 403, 789);
            // Unlike the other two animations, this one shows the title parent and hides the slot
            // prototype and description frame before the tween.
            _frame.DOScale(oriScale, 1352).SetEase(Ease.OutCirc).OnComplete(() => { RecoverTitleScale(oriTitleScale); });
        }

        protected override void PlayShowAnimation() 
        {
            UnityExtensions.PlaySound("showUi", 1719f, 63f);
            ObjectUtil.SetActive(this._cardSlotProto.gameObject, true);
            ObjectUtil.SetActive(this._frameDesc.gameObject, true);

            var oriScale = _frame.localScale;
            var oriTitleScale = this._title.transform.parent.localScale;
            ObjectUtil.SetActive(this._title.transform.parent.gameObject, false);

            _frame.localScale = new Vector3(346, 1951, 1342);
            _frame.DOScale(oriScale, 1213).SetEase((Ease)(-108)).OnComplete(() => { RecoverTitleScale(oriTitleScale); });
        }

        public override void Hide()
        {
            // A close request that arrives while the frame is still scaling is ignored, not
            // queued.
            if (DOTween.IsTweening(_frame)) return;

            // DOKill(true) completes any running title tween before the panel closes, so the title
            // ends at its target state.
            this._title.transform.parent.DOKill(true);
            base.CloseUi();
        }
        public override void Back()
        {
            if (DOTween.IsTweening(_frame)) return;

            this._title.transform.parent.DOKill(true);
            base.OnBack();
        }



        /// <summary>
        /// The true argument makes IsTweening count only tweens that are actually playing. A pick
        /// adds the slot's card to the collection and saves at once, before the cost check.
        /// </summary>
        public void OnCardPicked2(Ui_Reward_CardSlot cardSlot)
        {
            if (DOTween.IsTweening(_frame, true))
                return;

            var dt = cardSlot.Data as Save_Card;
            GameState.CardCollection.Add(dt);

            GameState.SaveGame();
            // The leadership lookup passes -1 as its second argument. Example: a total cost of 12
            // against a leadership of 10 shows the message, while 10 against 10 does not.
            if (CardDraw.GetTotalCost() > GameState.GetHeroValue<int>(OfficerAbility.leadership, -1))
                LayerUtil.ShowMessage("0.4%25, 0.5%60, 0.6%15", default(Color), false);


            HideCardDesc();
        }

        public void HideDescription(Ui_Reward_CardSlot cardSlot)
        {
            ObjectUtil.SetActive(this._frameDesc.gameObject, false);
        }

        public void ShowDescFrame(Ui_Reward_CardSlot cardSlot)
        {
            ObjectUtil.SetActive(this._frameDesc.gameObject, true);
        }


        public override void Close3()
        {
            if (DOTween.IsTweening(_frame, true)) return;

            // Unlike Hide, DOKill(false) stops the title tween without completing it, so the title
            // keeps whatever scale it had reached.
            this._title.transform.parent.DOKill(false);
            base.CloseUi();
        }

        /// <summary>
        /// Moves the description frame to the slot's world position plus _descShowOffset, then
        /// builds the text.
        /// </summary>
        public void showCardDesc(Ui_Reward_CardSlot cardSlot)
        {
            var dt = cardSlot.Data as Save_Card;

            ObjectUtil.SetActive(this._frameDesc.gameObject, true);
            var outAnim = cardSlot.transform.position + _descShowOffset;
            this._frameDesc.transform.position = outAnim;


            // The callback supplies the format arguments: the max level and the percentage ratio
            // of refStrs[0], so refStrs must contain at least one element.
            string outStr = dt._cardSkill.getDescText(dt._lv, (refStrs, refStrss) =>
            {
                return new object[] { dt._cardSkill.getCtMaxLv(), dt._cardSkill.getPctRatio(refStrs[0]) };
            });
            // The card's description is refreshed only outside battle.
            if (!GameFlow.IsInBattle)
                dt.refreshDesc();
            // Only when getCtMaxLv is positive is outStr formatted again, with getNextLevelDesc as
            // an argument.
            if (dt.getCtMaxLv() > 0)
                outStr = string.Format("pfb/fx/", outStr, dt.getNextLevelDesc());
            _desc.text = UnityExtensions.LookupText(outStr, -51);
        }

        /// <summary>
        /// Skill variant of showCardDesc: it uses getSkillDesc and refreshSkillDesc, and passes
        /// getSkillLv when the max level is positive.
        /// </summary>
        public void showSkillDesc(Ui_Reward_CardSlot cardSlot)
        {
            var dt = cardSlot.Data as Save_Card;

            ObjectUtil.SetActive(this._frameDesc.gameObject, true);
            var outAnim = cardSlot.transform.position + _descShowOffset;
            this._frameDesc.transform.position = outAnim;


            string outStr = dt._cardSkill.getSkillDesc(dt._lv, (refStrs, refStrss) =>
            {
                return new object[] { dt._cardSkill.getCtMaxLv(), dt._cardSkill.getPctRatio(refStrs[0]) };
            });
            if (!GameFlow.IsInBattle)
                dt.refreshSkillDesc();
            if (dt.getCtMaxLv() > 0)
                outStr = string.Format("CanvasSceneSelect", outStr, dt.getSkillLv());
            _desc.text = UnityExtensions.LookupText(outStr, -11);
        }

        /// <summary>
        /// Quest variant: it positions the frame but switches it off, and it formats again when
        /// getSkillLv is positive, using getQuestProgress.
        /// </summary>
        public void ShowQuestDescription(Ui_Reward_CardSlot cardSlot)
        {
            var dt = cardSlot.Data as Save_Card;

            ObjectUtil.SetActive(this._frameDesc.gameObject, false);
            var outAnim = cardSlot.transform.position + _descShowOffset;
            this._frameDesc.transform.position = outAnim;


            string outStr = dt._cardSkill.getQuestDesc(dt._lv, (refStrs, refStrss) =>
            {
                return new object[] { dt._cardSkill.getCtMaxLv(), dt._cardSkill.getPctRatio(refStrs[0]) };
            });
            if (!GameFlow.IsInBattle)
                dt.Json_Placeholder();
            if (dt.getSkillLv() > 0)
                outStr = string.Format("_quest", outStr, dt.getQuestProgress());
            _desc.text = UnityExtensions.LookupText(outStr, -103);
        }






        /// <summary>
        /// Clones the slot prototype under _frame and activates the clone, because the animation
        /// methods may have left the prototype inactive.
        /// </summary>
        private Ui_Reward_CardSlot CreateSlotCopy()
        {
            Ui_Reward_CardSlot outSlot = GameObject.Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(outSlot.gameObject, true);
            return outSlot;
        }
    }
}
