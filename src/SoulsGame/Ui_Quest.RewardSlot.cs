/*
 * Shows an item description when a reward slot is clicked, looking up the slot object's item id in
 * slotNames.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Quest : Ui_Generic
    {
        protected void LoadCards()
        {
        }

        public void ui_btnRewardSlot(GameObject rewardObject)
        {
            string itemId;
            slotNames.TryGetValue(rewardObject, out itemId);
            // A slot with no lookup entry leaves itemId null, so the click shows nothing.
            if (itemId != null)
            {
                CardDraw.ShowItemDescription(itemId);
            }
        }
    }
}
