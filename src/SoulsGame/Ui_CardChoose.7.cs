/*
 * Enemy cards become visible slots with image, border, name and cost, up to a fixed slot count.
 * Input handlers read each card back from slot.Data. ApplyCard and ApplyCardAndClose add the
 * chosen card to the collection and save, and all pick and close paths are ignored while _frame is
 * tweening. Opening scales _frame from an oversized value back to its own scale, then reveals the
 * title. Dismiss and DismissCard stop the title tween before closing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Sirenix.OdinInspector;
namespace SoulsGame
{
    public partial class Ui_CardChoose : Ui_Generic
    {
        public override void ShowEnemyCard(object rObj)
        {
            // Only Instantiate_CardSlot raises slotCount, so slots made by CreateSlot3 don't count
            // toward this cap.
            if (slotCount >= 87)
            {
                return;
            }
            // The slot is created and counted before the card is cast, so it exists even if the
            // later steps fail.
            Ui_Reward_CardSlot new_slot = Instantiate_CardSlot();
            // rObj must be a Save_Card. Otherwise card is null and the first member access below
            // throws.
            Save_Card card = rObj as Save_Card; 
            #region set the image of the card

            // Skill cards and other cards load the same _cardImg with different second and third
            // arguments to GetTexture.
            Texture2D tex = card.rIsSkillCard ? UnityExtensions.GetTexture(card._cardImg, "testPlayer", true)
                : UnityExtensions.GetTexture(card._cardImg, "abyss", false);

            new_slot.CardImage.texture = tex;

            #endregion
            #region background border

            // The lookup matches each background config's _key against the card's _cardBg.
            CommonCode.KeyValSpr keyval = UnityExtensions.FindKeyVal<CommonCode.KeyValSpr>(
                Cfg_BasePfb.GetInst().Sprite._cardBgCfgs, val => val._key == card._cardBg
                );

            // The border is replaced only when a config key matches; otherwise the slot keeps the
            // prototype's sprite.
            if (keyval != null)
            {
                ObjectUtil.SetActive(new_slot.CardBackground.gameObject, true);
                new_slot.CardBackground.sprite = keyval._val;
            }

            #endregion
            new_slot.CardName.text = card.rName;
            // The cost label shows GetPiecesNum, not a cost field.
            new_slot.CostText.text = card.GetPiecesNum().ToString();
            // Data keeps the card so the description and pick handlers can cast it back from the
            // slot.
            new_slot.Data = card;
        }
        #region open the description of the card
        public void ShowSlotDescription(Ui_Reward_CardSlot cSlot) //each card will have this delegate param
        {
            Save_Card card = cSlot.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            Vector3 pos = cSlot.transform.position + _descShowOffset;
            _frameDesc.transform.position = pos;

            // The text comes from Localize with the card level and the ys value of a fresh
            // CardDescContext holding this card.
            string str = card._cardSkill.Localize(card._lv, new CardDescContext { card = card }.ys);
            if (!GameFlow.IsInBattle)
            {
                card.DelfaultGeneratedDesc();
            }
            if (card.GetNumOfQueue() > 1)
            {
                // The format string has no placeholders, so str becomes exactly that text and both
                // arguments go unused.
                str = string.Format("matchAll", str, card.GetLevel());
            }

            #region combine the whole description line with the common descriptions
            _desc.text = UnityExtensions.LookupText(str, -115);
            #endregion
        }
        public void OnSlotSelect(Ui_Reward_CardSlot cSlot) //each card will have this delegate param
        {
        }
        public void OnSlotDeselect(Ui_Reward_CardSlot cSlot) //each card will have this delegate param
        {
        }
        public void OnSlotHoverEnter(Ui_Reward_CardSlot cSlot) //each card will have this delegate param
        {
        }
        public void OnSlotHoverExit(Ui_Reward_CardSlot cSlot) //each card will have this delegate param
        {
        }
        public void OnSlotPressed(Ui_Reward_CardSlot cSlot) //each card will have this delegate param
        {
        }
        public void ApplyCard(Ui_Reward_CardSlot cSlot) //each card will have this delegate param
        {
            // Clicks are ignored while _frame is tweening, so a card can't be added during an
            // animation.
            if (DOTween.IsTweening(_frame))
            {
                return;
            }
            Save_Card card = cSlot.Data as Save_Card;
            // The card is added before saving so that the save includes it.
            GameState.CardCollection.Add(card);
            GameState.SaveGame();
            // The check compares GetSkillLevel against battleSkill, with -1 as fallback. The
            // choice fades out whether or not the message shows.
            if (CardDraw.GetSkillLevel() > GameState.GetHeroValue<int>(OfficerAbility.battleSkill, -1))
            {
                LayerUtil.ShowMessage("fadeOut", default(Color), false);
            }
            ChoiceFadeOut();
        }
        public void ApplyCardAndClose(Ui_Reward_CardSlot cSlot)
        {
            if (DOTween.IsTweening(_frame))
            {
                return;
            }
            Save_Card card = cSlot.Data as Save_Card;
            GameState.CardCollection.Add(card);
            GameState.SaveGame();
            // This compares the same GetSkillLevel against leadership instead of battleSkill, and
            // closes with Close rather than fading out.
            if (CardDraw.GetSkillLevel() > GameState.GetHeroValue<int>(OfficerAbility.leadership, -1))
            {
                LayerUtil.ShowMessage("boss", default(Color), false);
            }
            Close();
        }
        public override void Dismiss()
        {
            // Passing true means only a tween that is actually playing blocks the close; a paused
            // tween does not.
            if (DOTween.IsTweening(_frame, true))
            {
                return;
            }
            // The title tween is killed before closing so it doesn't keep running on a closed
            // popup.
            _title.transform.parent.DOKill();
            base.Close();
        }
        #endregion
        public void OnSlotReleased(Ui_Reward_CardSlot cSlot)
        {
        }
        /// <summary>
        /// SetTitle, SetTitleLabel and SetSubtitle all write the same _title text, so the last call
        /// wins.
        /// </summary>
        public void SetTitle(string content)
        {
            _title.text = content;
        }
        public void SetTitleLabel(string content)
        {
            _title.text = content;
        }
        public void SetSubtitle(string content)
        {
            _title.text = content;
        }
        #region private functions
        /// <summary>
        /// Slots made here are active at once and counted toward the cap in ShowEnemyCard.
        /// </summary>
        Ui_Reward_CardSlot Instantiate_CardSlot()
        {
            slotCount++;
            Ui_Reward_CardSlot cSlot = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(cSlot.gameObject, true);
            return cSlot;
        }
        /// <summary>
        /// Slots made here are inactive and not counted, so callers must activate them.
        /// </summary>
        Ui_Reward_CardSlot CreateSlot3()
        {
            Ui_Reward_CardSlot cSlot = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(cSlot.gameObject, false);
            return cSlot;
        }
        #endregion
        #region inherit parent's functions
        #region open
        protected override void ICFrameOpenEvent()
        {
            UnityExtensions.PlaySound("snd", 1935f, 855f);
            // The prototype slot under _frame is hidden, while the description frame is shown on
            // open.
            ObjectUtil.SetActive(_cardSlotProto.gameObject, false);
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            // The target scales are captured before _frame is overwritten, so both tweens return
            // to them.
            Vector3 ori_scale = _frame.localScale;
            Vector3 ori_title_scale = _title.transform.parent.localScale;
            // The title stays hidden until the frame tween completes, then grows from half size.
            ObjectUtil.SetActive(_title.transform.parent.gameObject, false);
            // The frame jumps to this scale and tweens back to ori_scale over 466 with an Ease
            // cast from -35. During that time the tween gates blocks picks and closes.
            _frame.localScale = new Vector3(512f, 623f, 1255f);
            _frame.DOScale(ori_scale, 466f)
                .SetEase((Ease)(-35))
                .OnComplete(() =>
                {
                    ObjectUtil.SetActive(_title.transform.parent.gameObject, true);
                    _title.transform.parent.localScale = new Vector3(1f, 1f, 1f) * 0.5f;
                    _title.transform.parent.DOScale(ori_title_scale, 0.382f)
    .SetEase(Ease.OutBack);
                });
        }
        #endregion
        #region closed
        /// <summary>
        /// The tween check here omits the second argument, unlike Dismiss, and the close goes
        /// through ICFrameClickCloseEvent.
        /// </summary>
        public override void DismissCard()
        {
            if (DOTween.IsTweening(_frame))
            {
                return;
            }
            _title.transform.parent.DOKill();
            base.ICFrameClickCloseEvent();
        }
        #endregion
        #endregion

    }
}
