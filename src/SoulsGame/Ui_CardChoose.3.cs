/*
 * This part of the card choice popup creates hidden card slots, shows and hides the description
 * frame on hover, and sets the title. Picking a card with RevealCard adds it to the collection and
 * saves. It then warns if total card cost exceeds leadership and closes the window. ShowCardDesc
 * places the description frame next to a slot and fills it from the card's skill description.
 */
namespace SoulsGame
{
    using CommonCode;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    public partial class Ui_CardChoose : Ui_Generic
    {
        /// <summary>
        /// The steps match CreateHiddenCardSlot: the slot is counted, parented under _frame and
        /// left inactive.
        /// </summary>
        Ui_Reward_CardSlot CreateCardSlot2()
        {
            slotCount++;
            Ui_Reward_CardSlot newObj = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(newObj.gameObject, false);
            return newObj;
        }

        /// <summary>
        /// The slot argument is ignored; the shared description frame is hidden whichever card
        /// triggered it.
        /// </summary>
        public void HideDescription2(Ui_Reward_CardSlot obj)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
        }

        public void HideDetailOnHover(Ui_Reward_CardSlot obj)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, false);
        }

        /// <summary>
        /// This only activates the frame; it sets neither position nor text, unlike ShowCardDesc.
        /// </summary>
        public void ShowDescription(Ui_Reward_CardSlot obj)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
        }

        public void onDragBeginCard(Ui_Reward_CardSlot obj)
        {
        }

        public void ClearCardDetail(Ui_Reward_CardSlot obj)
        {
        }

        /// <summary>
        /// Slots are created hidden and counted in slotCount.
        /// </summary>
        Ui_Reward_CardSlot CreateHiddenCardSlot()
        {
            slotCount++;
            Ui_Reward_CardSlot newObj = Instantiate(_cardSlotProto, _frame);
            ObjectUtil.SetActive(newObj.gameObject, false);
            return newObj;
        }

        public void ShowCardDetailOnEnter(Ui_Reward_CardSlot obj)
        {
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
        }

        public void SetTitle3(string msg)
        {
            _title.text = msg;
        }

        public void SetTitleAlt(string msg)
        {
            _title.text = msg;
        }

        public void RevealCard(Ui_Reward_CardSlot obj)
        {
            // Picks are ignored while a frame tween is playing.
            if (DOTween.IsTweening(_frame, true))
            {
                return;
            }
            // The card is added and saved before the leadership check, so an over-limit deck still
            // keeps it; the player only gets a warning.
            Save_Card curCard = obj.Data as Save_Card;
            GameState.CardCollection.Add(curCard);
            GameState.SaveGame();
            // The -1 passed as fallback means an unset leadership value puts any positive total
            // cost over the limit.
            if (CardDraw.GetTotalCost() > GameState.GetHeroValue<int>(OfficerAbility.leadership, -1))
            {
                LayerUtil.ShowMessage(
                    "\n\n",
                    default(Color),
                    false);
            }
            // The window closes whether or not the warning was shown.
            CloseWindow();
        }

        public void ShowCardDesc(Ui_Reward_CardSlot obj)
        {
            CardDescContext context = new CardDescContext();
            context.card = obj.Data as Save_Card;
            ObjectUtil.SetActive(_frameDesc.gameObject, true);
            // The frame is placed at the slot's world position plus _descShowOffset, so it follows
            // whichever slot is described.
            Vector3 uiLoc = obj.transform.position +
                _descShowOffset;
            _frameDesc.transform.position = uiLoc;
            // The description text is built before the out-of-battle Json_Placeholder call, so
            // that call runs after skillDesc is produced.
            string skillDesc = context.card._cardSkill.GetSkillDesc(context.card._lv, context.GetDescArgs);
            if (!GameFlow.IsInBattle)
            {
                context.card.Json_Placeholder();
            }
            // Stacked cards show their count after the description, e.g. a stack of 3 gives
            // "desc/3". A single card shows no count.
            if (context.card.GetStackCount() > 1)
            {
                skillDesc = string.Format("{0}/{1}", skillDesc, context.card.GetStackCount());
            }
            // The finished string, with its count suffix if any, is passed through LookupText with
            // -36 before display.
            _desc.text = UnityExtensions.LookupText(skillDesc, -36);
        }

        public void SetTitleText(string msg)
        {
            _title.text = msg;
        }

        public void OnCardSlotSelected(Ui_Reward_CardSlot obj)
        {
        }
    }
}
