/*
 * Drives an item slot's pointer and drag behaviour. Starting a drag hides the slot's icon and
 * shows a floating copy in a lazily created preview. Pointer-move handlers keep that copy under
 * the cursor. Release handlers hide the preview and restore the icon's colour from savedColor.
 * Drop handlers read the dragged slot's ItemData and apply it to a Save_Card. Click handlers show
 * the item description only while isDragging is false, so a drag does not also open the
 * description.
 */
using CommonCode;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class UiComp_ItemSlot : Game_Cell, IPointerClickHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IDropHandler {
        /// <summary>
        /// Sets isDragging and shows the preview container without creating it, so nothing appears
        /// if ShowPreview has not yet built a preview.
        /// </summary>
        public void OnPointerClick5(PointerEventData data) {
            isDragging = true;
            // The colour change is handed to DelayCall rather than done here, so it runs after
            // this event handler returns.
            UnityExtensions.DelayCall(1, new Action(ApplyOriginalColor));
            if (previewImage != null) {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            }
            // The indexer looks up a callback by key; when none is registered, the
            // null-conditional skips the call.
            this["skill_1"]?.Invoke(this);
        }

        /// <summary>
        /// Moves the floating preview to the pointer while a drag is in progress; an empty slot is
        /// ignored.
        /// </summary>
        public void FollowPointerA(PointerEventData data) {
            if (ItemData == null) {
                return;
            }
            // ScreenToWorldPoint turns the pointer's screen position into a world position,
            // because the preview's canvas renders through Camera.main. The Vector2 keeps x and y
            // and drops z.
            Vector2 vector = Camera.main.ScreenToWorldPoint(data.position);
            previewImage.rectTransform.position = vector;
        }

        public void DragFollowPointer(PointerEventData data) {
            if (ItemData == null) {
                return;
            }
            Vector2 vector = Camera.main.ScreenToWorldPoint(data.position);
            previewImage.rectTransform.position = vector;
        }

        public void HandleItemDropA(PointerEventData data) {
            // isDragging separates a click from the end of a drag. Only a click on a slot holding
            // an item shows its description.
            if (isDragging) {
                return;
            }
            object value = ItemData;
            if (value == null) {
                return;
            }
            CardDraw.ShowItemDescription(value);
        }

        /// <summary>
        /// Puts back the colour captured in savedColor, which undoes the Color.clear that the
        /// preview methods set on the icon.
        /// </summary>
        private void RestoreColorE() {
            IconImage.color = savedColor;
        }

        private void ResetColor() {
            IconImage.color = savedColor;
        }

        /// <summary>
        /// Captures the icon's current colour so a later restore can bring it back.
        /// </summary>
        private void StoreColorC() {
            savedColor = IconImage.color;
        }

        private void StoreColorA() {
            savedColor = IconImage.color;
        }

        private void RestoreColorA() {
            IconImage.color = savedColor;
        }

        private void StoreColorB() {
            savedColor = IconImage.color;
        }

        public void HandleItemDropD(PointerEventData data) {
            if (isDragging) {
                return;
            }
            object value = ItemData;
            if (value == null) {
                return;
            }
            CardDraw.ShowItemDescription(value);
        }

        private void StoreColorF() {
            savedColor = IconImage.color;
        }

        public void HandleVipReachDrop(PointerEventData data) {
            // data.pointerDrag is the object being dragged. The drop is ignored unless that object
            // is another item slot.
            UiComp_ItemSlot component = data.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (component == null) {
                return;
            }

            (Save_Card cardName, string cardType) = UnityExtensions.ConvertTo<(Save_Card, string)>(component.ItemData, default((Save_Card, string)));
            // ConvertTo falls back to a default tuple, whose card is null, so this check also
            // catches ItemData that is not a (Save_Card, string) pair.
            if (cardName == null) {
                return;
            }

            // The string half of the tuple picks what the card method acts on. Here the drop adds
            // a card and passes true.
            cardName.AddCard(cardType, true);
            UnityExtensions.PlaySound("vipReach", 1387f, 1404f);
            // The NotifyEmpty delegate is created once and kept in CallbackCache.CachedAction, so
            // later drops reuse it instead of allocating a new one.
            UnityExtensions.DelayCall(1, CallbackCache.CachedAction ?? (CallbackCache.CachedAction = new Action(CallbackCache.Instance.NotifyEmpty)));
        }

        public void HandleEnvDrop(PointerEventData data) {
            UiComp_ItemSlot component = data.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (component == null) {
                return;
            }

            (Save_Card card, string cardType) = UnityExtensions.ConvertTo<(Save_Card, string)>(component.ItemData, default((Save_Card, string)));
            if (card == null) {
                return;
            }

            // The same drop path as above, except the card opens its skill window for the carried
            // type and passes false.
            card.OpenSkillWindow(cardType, false);
            UnityExtensions.PlaySound("pfb/env/", 519f, 36f);
            UnityExtensions.DelayCall(1, CallbackCache.CachedAction ?? (CallbackCache.CachedAction = new Action(CallbackCache.Instance.NotifyEmpty)));
        }

        /// <summary>
        /// Records the icon's starting colour, so a restore before any store still returns the icon
        /// to how it first looked.
        /// </summary>
        private void Awake() {
            savedColor = IconImage.color;
        }

        public void HandleDaysPastDrop(PointerEventData data) {
            UiComp_ItemSlot component = data.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (component == null) {
                return;
            }

            (Save_Card card, string cardType) = UnityExtensions.ConvertTo<(Save_Card, string)>(component.ItemData, default((Save_Card, string)));
            if (card == null) {
                return;
            }

            // Records a day entry on the card for the carried type and passes false.
            card.SetDayRecord(cardType, false);
            UnityExtensions.PlaySound("isDaysPast", 1980f, 1927f);
            UnityExtensions.DelayCall(1, CallbackCache.CachedAction ?? (CallbackCache.CachedAction = new Action(CallbackCache.Instance.NotifyEmpty)));
        }

        public void FollowPointerC(PointerEventData data) {
            if (ItemData == null) {
                return;
            }
            Vector2 vector = Camera.main.ScreenToWorldPoint(data.position);
            previewImage.rectTransform.position = vector;
        }

        /// <summary>
        /// Ends a drag: clearing isDragging lets later clicks show the description again. The icon
        /// colour is restored after a delay, the preview is hidden, and the "goldKey" callback
        /// fires.
        /// </summary>
        public void HandleGoldKeyRelease(PointerEventData data) {
            isDragging = false;
            UnityExtensions.DelayCall(0, new Action(RestoreColorB));
            if (previewImage != null) {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            }
            this["goldKey"]?.Invoke(this);
        }

        public void HandleLevelRelease(PointerEventData data) {
            isDragging = false;
            UnityExtensions.DelayCall(0, new Action(RestoreColorA));
            if (previewImage != null) {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            }
            this["lv"]?.Invoke(this);
        }

        /// <summary>
        /// Unlike the release handlers, this one clears isDragging but leaves the preview container
        /// shown rather than hidden.
        /// </summary>
        public void HandlePathSnowPress(PointerEventData data) {
            isDragging = false;
            UnityExtensions.DelayCall(1, new Action(RestoreTintAfterHover));
            if (previewImage != null) {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            }
            this["path snow"]?.Invoke(this);
        }

        public void FollowPointerD(PointerEventData data) {
            if (ItemData == null) {
                return;
            }
            Vector2 vector = Camera.main.ScreenToWorldPoint(data.position);
            previewImage.rectTransform.position = vector;
        }

        private void StoreColorD() {
            savedColor = IconImage.color;
        }

        /// <summary>
        /// Starts a drag from a slot that holds an item. It sets isDragging so the click handlers
        /// stay silent until a release handler clears it.
        /// </summary>
        public void ShowPreview(PointerEventData data) {
            if (ItemData == null) {
                return;
            }
            isDragging = true;
            // Color.clear makes the icon invisible in place, so the slot looks empty while its
            // copy follows the pointer.
            IconImage.color = Color.clear;
            // The preview is built only on first use and then reused. Later drags just show it
            // again and refresh its texture and size.
            if (previewImage == null) {
                previewImage = UnityEngine.Object.Instantiate<GameObject>(UnityEngine.Resources.Load<GameObject>("")).GetComponentInChildren<RawImage>();
                // The preview canvas must use Camera.main, the same camera the follow handlers use
                // to convert pointer positions.
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }

            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            // The preview shows the same texture and size as the slot's own RectTransform, so it
            // looks like the icon lifted out of the slot.
            previewImage.texture = IconImage.texture;
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            this["bl"]?.Invoke(this);
        }

        public void FollowPointerE(PointerEventData data) {
            if (ItemData == null) {
                return;
            }
            Vector2 vector = Camera.main.ScreenToWorldPoint(data.position);
            previewImage.rectTransform.position = vector;
        }

        private void StoreColorE() {
            savedColor = IconImage.color;
        }

        private void RestoreColorF() {
            IconImage.color = savedColor;
        }

        public void HandleItemDropB(PointerEventData data) {
            if (isDragging) {
                return;
            }
            object value = ItemData;
            if (value == null) {
                return;
            }
            CardDraw.ShowItemDescription(value);
        }

        /// <summary>
        /// Ends a drag like the other release handlers, restoring the colour after a delay and
        /// firing the callback under the "{0}_{1}" key.
        /// </summary>
        public void HandleFormattedEventPress(PointerEventData data) {
            isDragging = false;
            UnityExtensions.DelayCall(1, new Action(RestoreColorC));
            if (previewImage != null) {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
            }
            this["{0}_{1}"]?.Invoke(this);
        }

        public void HandleItemDropC(PointerEventData eventData) {
            if (isDragging) {
                return;
            }
            object value = ItemData;
            if (value == null) {
                return;
            }
            CardDraw.ShowItemDescription(value);
        }

        public void FollowPointerF(PointerEventData data) {
            if (ItemData == null) {
                return;
            }
            Vector2 vector = Camera.main.ScreenToWorldPoint(data.position);
            previewImage.rectTransform.position = vector;
        }

        public void FollowPointerG(PointerEventData data) {
            if (ItemData == null) {
                return;
            }
            Vector2 vector = Camera.main.ScreenToWorldPoint(data.position);
            previewImage.rectTransform.position = vector;
        }

        private void StoreColorG() {
            savedColor = IconImage.color;
        }

        /// <summary>
        /// Gets the card from the dragged slot the same way as the other drop handlers, then closes
        /// the skill window for the carried type and passes true.
        /// </summary>
        public void HandleCampDrop(PointerEventData data) {
            UiComp_ItemSlot component = data.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (component == null) {
                return;
            }

            (Save_Card cardName, string cardType) = UnityExtensions.ConvertTo<(Save_Card, string)>(component.ItemData, default((Save_Card, string)));
            if (cardName == null) {
                return;
            }

            cardName.CloseSkillWindow(cardType, true);
            UnityExtensions.PlaySound("/camp", 1703f, 143f);
            // This drop hands the cached NotifyEmpty delegate to DelayCall with 0 where the other
            // drop handlers pass 1.
            UnityExtensions.DelayCall(0, CallbackCache.CachedAction ?? (CallbackCache.CachedAction = new Action(CallbackCache.Instance.NotifyEmpty)));
        }

        /// <summary>
        /// Builds and shows the preview like ShowPreview, but from the "blocked" resource. It
        /// clears isDragging, so a later click on this slot can still show the description.
        /// </summary>
        public void ShowBlockedPreview(PointerEventData data) {
            if (ItemData == null) {
                return;
            }
            isDragging = false;
            IconImage.color = Color.clear;
            if (previewImage == null) {
                previewImage = UnityEngine.Object.Instantiate<GameObject>(UnityEngine.Resources.Load<GameObject>("blocked")).GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }

            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            previewImage.texture = IconImage.texture;
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            // After the preview is shown, the callback registered under "player" receives this
            // slot.
            this["player"]?.Invoke(this);
        }

        /// <summary>
        /// Same steps as ShowBlockedPreview with its own resource and the "mon_elite" callback.
        /// Only the first preview method called creates previewImage, and the others reuse it.
        /// </summary>
        public void ShowRepeatPreview(PointerEventData data) {
            if (ItemData == null) {
                return;
            }
            isDragging = false;
            IconImage.color = Color.clear;
            if (previewImage == null) {
                previewImage = UnityEngine.Object.Instantiate<GameObject>(UnityEngine.Resources.Load<GameObject>(" repeat")).GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }

            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            previewImage.texture = IconImage.texture;
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            this["mon_elite"]?.Invoke(this);
        }
    }
}
