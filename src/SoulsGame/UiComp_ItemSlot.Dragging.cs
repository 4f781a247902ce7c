/*
 * Handles drag and drop for an inventory slot. Each begin-drag method hides the slot icon by
 * clearing its color, creates a preview RawImage from a Resources prefab on first use, and copies
 * the icon texture and slot size into it. The follow methods move that preview to the pointer. The
 * end methods clear isDragging, hide the preview's parent, queue RestoreIconColor and fire their
 * own callback. The drop methods unequip the item held by the dragged slot, play a sound and queue
 * a UI refresh.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
    /// <summary>
    /// ui库存物品
    /// </summary>
    public partial class UiComp_ItemSlot : Game_Cell, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IDropHandler
    {
        /// <summary>
        /// Runs on the receiving slot, but eventData.pointerDrag is the object being dragged, so
        /// the item is read from the source slot's ItemData, not from this slot.
        /// </summary>
        public void OnDrop2(PointerEventData eventData)
        {
            var slot = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (slot == null)
                return;

            // The fallback passed in is default((Save_Card, string)), whose card part is null, so
            // a fallback result stops at the null check below.
            var (card, key) = UnityExtensions.CastTo<(Save_Card, string)>(slot.ItemData, default((Save_Card, string)));
            if (card == null)
            {
                return;
            }
            // The string paired with the card is the key passed to unequip, together with false.
            card.unequip(key, false);
            
            UnityExtensions.PlaySound("dungeon", 934f, 1059f);
            // The refresh goes through DelayFrames with zero frames instead of being called
            // inline.
            UnityExtensions.DelayFrames(0, () => {LayerUtil.RefreshUi("");});
            
        }

        public void OnDrag3(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            // The preview canvas's worldCamera is set to Camera.main when it is created, so this
            // conversion matches that canvas. Casting to Vector2 drops z, so the position is set
            // with z = 0.
            Vector2 worldPos = (Vector2)Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = worldPos;
        }

        public void OnEndDrag5(PointerEventData eventData)
        {
            // Clearing the flag first lets ReturnItem show item descriptions again.
            isDragging = false;
            UnityExtensions.DelayFrames(0, () => {RestoreIconColor();});
            if (null != previewImage) ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            // The null-conditional call skips the callback when nothing is registered under this
            // key.
            this["<name>"]?.Invoke(this);
        }
       
        public void ShowUi(PointerEventData eventData)
        {
            isDragging = true;
            UnityExtensions.DelayFrames(0, () => {RestoreIconColor();});
            if (null != previewImage) ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            this["showUi"]?.Invoke(this);
        }
        
        /// <summary>
        /// Moves the preview as the other follow methods do. It only checks ItemData, so a begin
        /// method must have created previewImage first.
        /// </summary>
        public void FollowPointerUi(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            Vector2 worldPos = Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = worldPos;
        }
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            isDragging = true;
            // The slot icon stays invisible while the preview stands in for it, until an end
            // method runs RestoreIconColor.
            IconImage.color = Color.clear;
            // The prefab is instantiated only while previewImage is null, and later drags reuse
            // it.
            if (null == previewImage)
            {
                previewImage = GameObject.Instantiate(Resources.Load<GameObject>("pfb/dragIcon")).GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }
            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            previewImage.texture = IconImage.texture;
            // The preview takes the slot's own size, so a 100×100 slot gives a 100×100 preview.
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            
            this["onDragStart"]?.Invoke(this);

        }
        public void StartAbyssDrag(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }

            isDragging = true;
            IconImage.color = Color.clear;
            if (null == previewImage)
            {
                // Works like OnBeginDrag but loads a different prefab. Because previewImage is
                // reused once set, whichever begin method runs first decides which prefab the
                // preview comes from.
                previewImage = GameObject.Instantiate(Resources.Load<GameObject>("townNames_")).GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }
            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            previewImage.texture = IconImage.texture;
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            
            this["abyss"]?.Invoke(this);

        }

        /// <summary>
        /// Has the same flow as OnDrop2, with a different sound.
        /// </summary>
        public void DropOnTrail(PointerEventData eventData)
        {
            var slot = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (slot == null)
                return;

            var (card, key) = UnityExtensions.CastTo<(Save_Card, string)>(slot.ItemData, default((Save_Card, string)));
            if (card == null)
            {
                return;
            }
            card.unequip(key, false);
            
            UnityExtensions.PlaySound("Trail", 1495f, 1304f);
            UnityExtensions.DelayFrames(0, () => {LayerUtil.RefreshUi("");});
        }

        public void ReturnItem(PointerEventData eventData)
        {
            // A pointer event that arrives during a drag does not open the item description.
            if (isDragging)
            {
                return;
            }

            object item = ItemData;
            if (null != item)
            {
                CardDraw.ShowItemDescription(item);
            }

        }
        /// <summary>
        /// savedColor is written only here. RestoreColor and ApplyOriginalColor both copy it back
        /// onto the icon.
        /// </summary>
        void SaveColor()
        {
            savedColor = IconImage.color;
        }
        void RestoreColor()
        {
            IconImage.color = savedColor;
        }
        void ApplyOriginalColor()
        {
            IconImage.color = savedColor;
        }

        public void StartSellDrag(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            // Unlike the other begin methods, this one leaves isDragging false, so ReturnItem can
            // still show the description while this drag is active.
            isDragging = false;
            IconImage.color = Color.clear;
            if (null == previewImage)
            {
                previewImage = GameObject.Instantiate(Resources.Load<GameObject>("goblin")).GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }
            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            previewImage.texture = IconImage.texture;
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            
            this["onSellItem"]?.Invoke(this);
        }

        /// <summary>
        /// Ends a drag and fires the "onEnd" callback. HoldDrag does the same steps.
        /// </summary>
        public void CancelDrag(PointerEventData eventData)
        {
            isDragging = false;
            UnityExtensions.DelayFrames(0, () => {RestoreIconColor();});
            if (null != previewImage) ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            this["onEnd"]?.Invoke(this);
        }

        /// <summary>
        /// Has the same flow as OnDrop2, with the "elite" sound.
        /// </summary>
        public void DropOnElite(PointerEventData eventData)
        {
            var slot = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (slot == null)
                return;

            var (card, key) = UnityExtensions.CastTo<(Save_Card, string)>(slot.ItemData, default((Save_Card, string)));
            if (card == null)
            {
                return;
            }
            card.unequip(key, false);
            
            UnityExtensions.PlaySound("elite", 1699f, 35f);
            UnityExtensions.DelayFrames(0, () => {LayerUtil.RefreshUi("");});
        }

        public void HoldDrag(PointerEventData eventData)
        {
            isDragging = false;
            UnityExtensions.DelayFrames(0, () => {RestoreIconColor();});
            if (null != previewImage) ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            this["onEnd"]?.Invoke(this);
        }

        public void ConfirmSelf(PointerEventData eventData)
        {
            isDragging = false;
            // The icon color is restored one frame later, where most other end methods pass zero
            // frames.
            UnityExtensions.DelayFrames(1, () => {RestoreIconColor();});
            if (null != previewImage) ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            this["isSelf"]?.Invoke(this);
        }

        public void FollowPointerSell(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            Vector2 worldPos = (Vector2)Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = worldPos;
        }

        /// <summary>
        /// Has the same steps as ConfirmSelf, but fires the "BUFF" callback instead.
        /// </summary>
        public void ReleaseBuff(PointerEventData eventData)
        {
            isDragging = false;
            UnityExtensions.DelayFrames(1, () => {RestoreIconColor();});
            if (null != previewImage) ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            this["BUFF"]?.Invoke(this);
        }

        /// <summary>
        /// Relies on a begin method having created previewImage, since only ItemData is checked
        /// here.
        /// </summary>
        public void FollowPointerBuff(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            Vector2 worldPos = (Vector2)Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = worldPos;
        }
    }
}
