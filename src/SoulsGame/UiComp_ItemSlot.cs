/*
 * Drives an inventory or deck slot through pointer clicks and drags, sharing one preview image
 * across every slot. A begin-drag handler hides the slot's icon, lazily builds the shared preview
 * from a Resources prefab, and copies in the icon texture and slot size. A drag handler moves the
 * preview to the pointer, and an end-drag handler hides it and restores the icon tint. A drop
 * handler reads the dragged slot's ItemData as a (Save_Card, string) pair, unequips that card,
 * plays a sound and refreshes the panels. A click shows the item's description unless a drag is in
 * progress, and each drag stage also invokes a callback looked up by string key.
 */
namespace SoulsGame
{
    using CommonCode;
    using System;
    using System.Runtime.CompilerServices;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public partial class UiComp_ItemSlot : Game_Cell, IPointerClickHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IDropHandler
    {
        public RawImage IconImage;
        public Text ItemLabel;
        public GameObject SlotObject;
        /// <summary>
        /// Holds whatever the slot shows; the drop handlers expect a (Save_Card, string) tuple
        /// here, and null makes the click, drag-follow and most begin-drag handlers do nothing.
        /// </summary>
        public object ItemData;
        /// <summary>
        /// Static, so every slot shares one preview; whichever begin-drag handler first finds it
        /// null picks the prefab, and all later drags reuse that instance.
        /// </summary>
        private static RawImage previewImage;
        /// <summary>
        /// Starts as the default Color, with all channels zero, so restoring before a save call
        /// leaves the icon transparent.
        /// </summary>
        private UnityEngine.Color savedColor;
        /// <summary>
        /// Set by most begin-drag handlers and cleared by the end-drag ones, so the click handlers
        /// can ignore the click Unity sends after a drag is released.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// Captures the current icon tint so the restore methods can undo the Color.clear set when
        /// a drag begins.
        /// </summary>
        private void SaveIconColor()
        {
            this.savedColor = this.IconImage.color;
        }

        /// <summary>
        /// Handles a slot being dropped here: the dragged object's own UiComp_ItemSlot supplies the
        /// card, not this slot.
        /// </summary>
        public void OnDropToDeck(PointerEventData eventData)
        {
            // Objects dragged in that carry no item slot are ignored.
            UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (component == null)
            {
                return;
            }
            // The fallback is a default tuple with a null card, so a missing or mismatched
            // ItemData ends the drop at the check below.
            ValueTuple<Save_Card, string> r = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>(component.ItemData, new ValueTuple<Save_Card, string>());
            Save_Card card = r.Item1;
            string slotKey = r.Item2;
            if (card == null)
            {
                return;
            }
            // Unequips the card from the slot named by the tuple's key; the other drop handlers
            // differ only in this flag, the sound and the refresh delay.
            card.unequip(slotKey, true);
            UnityExtensions.PlaySound("ui_deck", 344f, 635f);
            // Refreshing every panel is deferred through DelayFrames instead of running inside the
            // event callback.
            UnityExtensions.DelayFrames(1, CallbackCache.Instance.RefreshAllPanels);
        }

        /// <summary>
        /// Relies on previewImage already existing, because it is dereferenced without a check and
        /// only a begin-drag handler creates it.
        /// </summary>
        public void MoveIconToPointer2(PointerEventData eventData)
        {
            if (this.ItemData != null)
            {
                // The pointer's screen position goes through the main camera; converting to
                // Vector2 drops z, so the preview is placed at z 0.
                Vector2 vector = Camera.main.ScreenToWorldPoint(eventData.position);
                previewImage.rectTransform.position = vector;
            }
        }

        /// <summary>
        /// Starts a drag only for slots holding data; empty slots leave state and preview
        /// untouched.
        /// </summary>
        public void OnBeginDrag2(PointerEventData eventData)
        {
            if (this.ItemData != null)
            {
                this.isDragging = true;
                // The real icon turns clear while the preview stands in for it; a deferred restore
                // puts the saved tint back.
                this.IconImage.color = Color.clear;
                if (previewImage == null)
                {
                    // Instantiates the prefab and uses the first RawImage under it; its Canvas is
                    // bound to the main camera so world positions from ScreenToWorldPoint line up.
                    previewImage = Instantiate<GameObject>(Resources.Load<GameObject>("mon_sp")).GetComponentInChildren<RawImage>();
                    previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
                }
                // The preview's parent object is what gets shown and hidden, so the whole prefab
                // toggles together.
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
                previewImage.texture = this.IconImage.texture;
                // Matches the preview to this slot's RectTransform size, so a drag from a larger
                // slot enlarges it.
                previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
                // The indexer returns the Action<object> stored for the key; a null result means
                // nothing is notified.
                Action<object> action = this["=="];
                if (action != null)
                {
                    action(this);
                }
            }
        }

        private void RestoreIconColor()
        {
            this.IconImage.color = this.savedColor;
        }

        public void OnPointerClick2(PointerEventData eventData)
        {
            // A click arriving while isDragging is true is treated as the end of a drag, not a
            // request for the description.
            if (!this.isDragging)
            {
                object itemData = this.ItemData;
                if (itemData != null)
                {
                    CardDraw.ShowItemDescription(itemData);
                }
            }
        }

        private void ResetIconColorOnEnter()
        {
            this.IconImage.color = this.savedColor;
        }

        /// <summary>
        /// Ends a drag: clears the flag, restores the tint later, hides the preview and notifies
        /// under its own key.
        /// </summary>
        public void OnSlotRelease(PointerEventData eventData)
        {
            this.isDragging = false;
            UnityExtensions.DelayFrames(0, this.RestoreIconColor);
            if (previewImage != null)
            {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            }
            Action<object> action = this["Got item"];
            if (action != null)
            {
                action(this);
            }
        }

        public void OnItemClick(PointerEventData eventData)
        {
            if (!this.isDragging)
            {
                object itemData = this.ItemData;
                if (itemData != null)
                {
                    CardDraw.ShowItemDescription(itemData);
                }
            }
        }

        public void OnEndDrag3(PointerEventData eventData)
        {
            this.isDragging = false;
            // The tint restore waits one frame here, while some sibling handlers pass zero.
            UnityExtensions.DelayFrames(1, this.RestoreIconColor);
            if (previewImage != null)
            {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            }
            Action<object> action = this["objHint"];
            if (action != null)
            {
                action(this);
            }
        }

        private void ResetIconColorOnHover()
        {
            this.IconImage.color = this.savedColor;
        }

        private void ResetIconColorOnExit()
        {
            this.IconImage.color = this.savedColor;
        }

        private void ResetIconColorOnPress()
        {
            this.IconImage.color = this.savedColor;
        }

        /// <summary>
        /// Same flow as OnDropToDeck, but passes false to unequip and plays a different sound.
        /// </summary>
        public void OnDropFromInventory(PointerEventData eventData)
        {
            UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (component == null)
            {
                return;
            }
            ValueTuple<Save_Card, string> r = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>(component.ItemData, new ValueTuple<Save_Card, string>());
            Save_Card card = r.Item1;
            string slotKey = r.Item2;
            if (card == null)
            {
                return;
            }
            card.unequip(slotKey, false);
            UnityExtensions.PlaySound("tex/items/", 742f, 481f);
            UnityExtensions.DelayFrames(1, CallbackCache.Instance.RefreshAllPanels);
        }

        /// <summary>
        /// Unlike the other begin-drag handlers this leaves isDragging false, so a click on this
        /// slot still opens the description during the drag.
        /// </summary>
        public void OnBeginDragFrame(PointerEventData eventData)
        {
            if (this.ItemData != null)
            {
                this.isDragging = false;
                this.IconImage.color = Color.clear;
                if (previewImage == null)
                {
                    // Only runs when no preview exists yet; otherwise the preview made by an
                    // earlier handler, from whatever prefab it used, is reused.
                    previewImage = Instantiate<GameObject>(Resources.Load<GameObject>("_Frame")).GetComponentInChildren<RawImage>();
                    previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
                }
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
                previewImage.texture = this.IconImage.texture;
                previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
                Action<object> action = this["Got item"];
                if (action != null)
                {
                    action(this);
                }
            }
        }

        /// <summary>
        /// Works with or without ItemData: sets the drag flag and re-shows an existing preview,
        /// while the icon tint is restored one frame later.
        /// </summary>
        public void OnDragStartLabel(PointerEventData eventData)
        {
            this.isDragging = true;
            UnityExtensions.DelayFrames(1, this.RestoreIconColor);
            if (previewImage != null)
            {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            }
            Action<object> action = this["1001"];
            if (action != null)
            {
                action(this);
            }
        }

        public void FollowCursor(PointerEventData eventData)
        {
            if (this.ItemData != null)
            {
                Vector2 vector = Camera.main.ScreenToWorldPoint(eventData.position);
                previewImage.rectTransform.position = vector;
            }
        }

        private void ResetIconColorOnRelease()
        {
            this.IconImage.color = this.savedColor;
        }

        /// <summary>
        /// Behaves like OnDragStartLabel, differing only in the callback key it reads.
        /// </summary>
        public void OnDragCast(PointerEventData eventData)
        {
            this.isDragging = true;
            UnityExtensions.DelayFrames(1, this.RestoreIconColor);
            if (previewImage != null)
            {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            }
            Action<object> action = this[""];
            if (action != null)
            {
                action(this);
            }
        }

        /// <summary>
        /// Same drop flow as OnDropToDeck with unequip passed true, but the panel refresh is
        /// scheduled with zero frames.
        /// </summary>
        public void OnDropSelect(PointerEventData eventData)
        {
            UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (component == null)
            {
                return;
            }
            ValueTuple<Save_Card, string> r = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>(component.ItemData, new ValueTuple<Save_Card, string>());
            Save_Card card = r.Item1;
            string slotKey = r.Item2;
            if (card == null)
            {
                return;
            }
            card.unequip(slotKey, true);
            UnityExtensions.PlaySound("==", 720f, 1298f);
            UnityExtensions.DelayFrames(0, CallbackCache.Instance.RefreshAllPanels);
        }

        public void OnSlotClick(PointerEventData eventData)
        {
            if (!this.isDragging)
            {
                object itemData = this.ItemData;
                if (itemData != null)
                {
                    CardDraw.ShowItemDescription(itemData);
                }
            }
        }

        /// <summary>
        /// Same capture as SaveIconColor; calling either one overwrites the tint that every restore
        /// method uses.
        /// </summary>
        private void CacheIconColor()
        {
            this.savedColor = this.IconImage.color;
        }

        /// <summary>
        /// Restores through ApplyOriginalColor instead of the savedColor methods in this file, then
        /// hides the preview and notifies under its key.
        /// </summary>
        public void OnEndDragRestore(PointerEventData eventData)
        {
            this.isDragging = false;
            UnityExtensions.DelayFrames(0, this.ApplyOriginalColor);
            if (previewImage != null)
            {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            }
            Action<object> action = this["any"];
            if (action != null)
            {
                action(this);
            }
        }

        public void OnDragEndItem(PointerEventData eventData)
        {
            if (!this.isDragging)
            {
                object itemData = this.ItemData;
                if (itemData != null)
                {
                    CardDraw.ShowItemDescription(itemData);
                }
            }
        }

        /// <summary>
        /// Same as OnBeginDrag2 except for the prefab used when the shared preview is first created
        /// and the callback key.
        /// </summary>
        public void OnBeginDragCast(PointerEventData eventData)
        {
            if (this.ItemData != null)
            {
                this.isDragging = true;
                this.IconImage.color = Color.clear;
                if (previewImage == null)
                {
                    previewImage = Instantiate<GameObject>(Resources.Load<GameObject>("cast")).GetComponentInChildren<RawImage>();
                    previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
                }
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
                previewImage.texture = this.IconImage.texture;
                previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
                Action<object> action = this["Vals_Audio"];
                if (action != null)
                {
                    action(this);
                }
            }
        }

        /// <summary>
        /// Same begin-drag flow; its callback key tells listeners a card is being added.
        /// </summary>
        public void OnDragAddCard(PointerEventData eventData)
        {
            if (this.ItemData != null)
            {
                this.isDragging = true;
                this.IconImage.color = Color.clear;
                if (previewImage == null)
                {
                    previewImage = Instantiate<GameObject>(Resources.Load<GameObject>("")).GetComponentInChildren<RawImage>();
                    previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
                }
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
                previewImage.texture = this.IconImage.texture;
                previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
                Action<object> action = this["addCard"];
                if (action != null)
                {
                    action(this);
                }
            }
        }

        private void RestoreIconColorOnDisable()
        {
            this.IconImage.color = this.savedColor;
        }

        /// <summary>
        /// Same drop flow as OnDropFromInventory, but with zero frames before the panel refresh.
        /// </summary>
        public void OnDropClip(PointerEventData eventData)
        {
            UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (component == null)
            {
                return;
            }
            ValueTuple<Save_Card, string> r = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>(component.ItemData, new ValueTuple<Save_Card, string>());
            Save_Card card = r.Item1;
            string slotKey = r.Item2;
            if (card == null)
            {
                return;
            }
            card.unequip(slotKey, false);
            UnityExtensions.PlaySound("Clip: '{0}' Fixed up frames for WrapMode.Single", 1485f, 818f);
            UnityExtensions.DelayFrames(0, CallbackCache.Instance.RefreshAllPanels);
        }

        /// <summary>
        /// Called by Unity's EventSystem for IDragHandler on every pointer move during a drag,
        /// keeping the preview under the cursor.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (this.ItemData != null)
            {
                Vector2 vector = Camera.main.ScreenToWorldPoint(eventData.position);
                previewImage.rectTransform.position = vector;
            }
        }

        /// <summary>
        /// Despite the name it only shows the item's description when no drag is active, like the
        /// click handlers.
        /// </summary>
        public void OnDragFollow(PointerEventData eventData)
        {
            if (!this.isDragging)
            {
                object itemData = this.ItemData;
                if (itemData != null)
                {
                    CardDraw.ShowItemDescription(itemData);
                }
            }
        }

        // UI格子被滑鼠拖曳後放開時發動
        public void OnEndDrag(PointerEventData eventData)
        {
            // Cleared first so a click that arrives with the release does not open the
            // description.
            isDragging = false;

            // Restoring the icon tint goes through UnityExtensions.DelayCall instead of being done
            // directly.
            UnityExtensions.DelayFrames(0, RestoreIconColor);

            // Hides the whole preview object through its parent; the shared instance stays alive
            // for the next drag.
            if (previewImage != null) ObjectUtil.SetActive(previewImage.transform.parent.gameObject, false); // 關閉影子

            // The key "onDragEnd" lets owners of the slot react after the drop has been handled.
            this["onDragEnd"]?.Invoke(this);
        }
    }
}
