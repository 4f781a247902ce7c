/*
 * Handles pointer input for an inventory slot, in five kinds of handler. A drag-start handler
 * hides the slot icon and shows a floating copy of it (the shadow). A follow-cursor handler moves
 * the shadow to the pointer, and a drag-end handler hides it and restores the icon's color. A drop
 * handler deletes a card from the save data of the slot where the drag began, and a description
 * handler shows the item text. The handlers share isDragging, previewImage, IconImage, savedColor
 * and ItemData, and each start or end handler invokes the callback stored under its own key.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
    // 物品欄格子UI腳本
    public partial class UiComp_ItemSlot : Game_Cell, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IDropHandler
    {
        /// <summary>
        /// Drag-start handler. It does nothing for an empty slot, so the follow-cursor handlers'
        /// own ItemData check also keeps them from touching a shadow that was never made.
        /// </summary>
        public void RaiseGoToDungeon(PointerEventData eventData)
        {
            if (ItemData == null) return;  // 沒存道具資料則跳出

            // While this flag is set, the description handlers return early, so no tooltip opens
            // during a drag.
            isDragging = true;
            // The icon becomes fully transparent instead of being disabled, so it keeps its
            // texture and RectTransform for the shadow to copy and for the later restore to
            // savedColor.
            IconImage.color = UnityEngine.Color.clear; // 遮罩本體

            // 拖曳影子若不存在則製作影子
            if (previewImage == null)
            {
                // The shadow is built once, on the first drag, and then reused: later drags only
                // show it again and swap its texture.
                GameObject dragGameObject = GameObject.Instantiate(Resources.Load<GameObject>("~~/Prefab/UI/Comp/Comp_DragIcon"));
                previewImage = dragGameObject.GetComponentInChildren<RawImage>();
                // The prefab's canvas is bound to the main camera so the shadow renders on the
                // same camera that the follow-cursor handlers use to convert screen to world
                // positions.
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }

            // The shadow's parent object, not the RawImage, is what gets toggled, so any frame
            // around the image shows and hides with it.
            ObjectUtil.SetActive(previewImage.transform.parent.gameObject, true); // 啟用拖曳影子
            previewImage.texture = IconImage.texture;                     // 替換影子上的貼圖
            // The cast assumes this object has a RectTransform, so the shadow matches the slot's
            // size, not the texture's size.
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;         // 替換影子上的貼圖的大小

            // The indexer returns the callback stored under this key; with none stored, ?. skips
            // the call.
            this["前往地城"]?.Invoke(this);
        }

        /// <summary>
        /// Drag-end handler. It clears the flag at once but restores the icon through
        /// GameUtil.DelayCall, so the icon returns to its color through RestoreIconState on a
        /// deferred call, not in this handler.
        /// </summary>
        public void RaiseCamp(PointerEventData eventData)
        {
            isDragging = false;

            GameUtil.DelayCall(0, RestoreIconState);

            // Guarded, because a drag that began on an empty slot never built the shadow.
            if (previewImage != null) ObjectUtil.SetActive(previewImage.transform.parent.gameObject, false); // 關閉影子

            this["camp"]?.Invoke(this);
        }

        /// <summary>
        /// Description handler. It opens the item text only when no drag is active and the slot
        /// holds data.
        /// </summary>
        public void ForwardDragToItem(PointerEventData eventData)
        {
            if (isDragging) return;                    // 拖曳中則跳出
            object key = ItemData;
            if (key == null) return;                   // 沒Key則跳出

            // 顯示道具說明
            StatCalculator.ShowItemDescription(key);
        }

        /// <summary>
        /// Puts back the tint in savedColor, undoing the transparent color that a drag start set.
        /// </summary>
        void ApplySavedIconColor()
        {
            IconImage.color = savedColor;
        }

        void RestoreIconColor()
        {
            IconImage.color = savedColor;
        }

        /// <summary>
        /// Drop handler. eventData.pointerDrag is the object the drag started on, so the card
        /// removed belongs to the source slot, not to this one.
        /// </summary>
        public void DropItemToGround(PointerEventData eventData)
        {
            UiComp_ItemSlot dragItemSlot = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (dragItemSlot == null) return;

            // ItemData is expected to hold a card container plus the slot key. The default tuple
            // has a null Save_Card, which the next check turns into an early return.
            var (itemData, itemSlotKey) = GameUtil.CastTo<(Save_Card, string)>(dragItemSlot.ItemData, default);
            if (itemData == null) return;

            //  刪除資料來源
            itemData.RemoveCard(itemSlotKey, false);

            GameUtil.PlaySound("Show Ground", 1057f, 1120f);

            // The empty notification is deferred through DelayCall rather than sent during the
            // drop event.
            GameUtil.DelayCall(1, CallbackCache.Instance.NotifyEmpty);
        }

        /// <summary>
        /// Follow-cursor handler. It uses previewImage without a null check, so a drag-start
        /// handler must already have built the shadow.
        /// </summary>
        public void MoveIconToPointer(PointerEventData eventData)
        {
            if (ItemData == null) return;              // 沒Key則跳出

            // 讓影子跟隨滑鼠移動
            Vector2 pos = (Vector2)Camera.main.ScreenToWorldPoint(eventData.position);
            // Assigning a Vector2 sets z to 0, so only the x and y of the converted point are
            // kept.
            previewImage.rectTransform.position = pos;
        }

        /// <summary>
        /// Drag-end handler of the same form, but its deferred restore runs RestoreIconOnKill.
        /// </summary>
        public void RaiseKill(PointerEventData eventData)
        {
            isDragging = false;

            GameUtil.DelayCall(0, RestoreIconOnKill);

            if (previewImage != null) ObjectUtil.SetActive(previewImage.transform.parent.gameObject, false); // 關閉影子

            this["kill"]?.Invoke(this);
        }

        /// <summary>
        /// Drag-start handler of the same form, but it raises its own callback key.
        /// </summary>
        public void RaiseCannotAct(PointerEventData eventData)
        {
            if (ItemData == null) return;              // 沒Key則跳出

            isDragging = true;
            IconImage.color = UnityEngine.Color.clear;     // 遮罩本體

            // 拖曳影子若不存在則製作影子
            if (previewImage == null)
            {
                GameObject dragGameObject = GameObject.Instantiate(Resources.Load<GameObject>("~~/Prefab/UI/Comp/Comp_DragIcon")); 
                previewImage = dragGameObject.GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }

            ObjectUtil.SetActive(previewImage.transform.parent.gameObject, true); // 啟用拖曳影子
            previewImage.texture = IconImage.texture;                     // 替換影子上的貼圖
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;         // 替換影子上的貼圖的大小

            this["无法行动"]?.Invoke(this);
        }

        /// <summary>
        /// Drag-end handler that uses a delay argument of 1 where the others use 0.
        /// </summary>
        public void RaiseBlock(PointerEventData eventData)
        {
            isDragging = false;

            GameUtil.DelayCall(1, RestoreIconState);

            if (previewImage != null) ObjectUtil.SetActive(previewImage.transform.parent.gameObject, false); // 關閉影子

            this["block"]?.Invoke(this);
        }

        /// <summary>
        /// Follow-cursor handler of the same form, with the same need for a built shadow.
        /// </summary>
        public void MoveIconToCursor(PointerEventData eventData)
        {
            if (ItemData == null) return;              // 沒Key則跳出

            // 讓影子跟隨滑鼠移動
            Vector2 pos = (Vector2)Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = pos;
        }

        /// <summary>
        /// Unlike the other handlers, this one sets isDragging true and shows the shadow, yet also
        /// schedules a color restore. It neither builds the shadow nor checks ItemData.
        /// </summary>
        public void RaiseTexAction(PointerEventData eventData)
        {
            isDragging = true;

            GameUtil.DelayCall(1, RestoreSavedColor);

            if (previewImage != null) ObjectUtil.SetActive(previewImage.transform.parent.gameObject, true); // 啟用拖曳影子

            this["tex/ui/"]?.Invoke(this);
        }

        /// <summary>
        /// Drop handler of the same form. It removes the source card through DropCard and plays a
        /// different sound.
        /// </summary>
        public void DropItemEmpty(PointerEventData eventData)
        {
            UiComp_ItemSlot dragItemSlot = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (dragItemSlot == null) return;

            var (itemData, itemSlotKey) = GameUtil.CastTo<(Save_Card, string)>(dragItemSlot.ItemData, default);
            if (itemData == null) return;

            //  刪除資料來源
            itemData.DropCard(itemSlotKey, false);

            GameUtil.PlaySound("", 572f, 1170f);

            GameUtil.DelayCall(0, CallbackCache.Instance.NotifyEmpty);
        }

        /// <summary>
        /// Drag-start handler of the same form, but it loads the shadow from a different resource
        /// path the first time.
        /// </summary>
        public void RaiseUnnamedAction(PointerEventData eventData)
        {
            if (ItemData == null) return;              // 沒Key則跳出

            isDragging = true;
            IconImage.color = UnityEngine.Color.clear;     // 遮罩本體

            // 拖曳影子若不存在則製作影子
            if (previewImage == null)
            {
                GameObject dragGameObject = GameObject.Instantiate(Resources.Load<GameObject>("isSelf"));
                previewImage = dragGameObject.GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }

            ObjectUtil.SetActive(previewImage.transform.parent.gameObject, true); // 啟用拖曳影子
            previewImage.texture = IconImage.texture;                     // 替換影子上的貼圖
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;         // 替換影子上的貼圖的大小

            this["Unnamed"]?.Invoke(this);
        }

        /// <summary>
        /// Description handler of the same form.
        /// </summary>
        public void ShowItemInfo(PointerEventData eventData)
        {
            if (isDragging) return;                    // 拖曳中則跳出
            object key = ItemData;
            if (key == null) return;                   // 沒Key則跳出

            StatCalculator.ShowItemDescription(key);
        }

        /// <summary>
        /// Description handler of the same form.
        /// </summary>
        public void ShowItemDetails(PointerEventData eventData)
        {
            if (isDragging) return;                    // 拖曳中則跳出
            object key = ItemData;
            if (key == null) return;                   // 沒Key則跳出

            StatCalculator.ShowItemDescription(key);
        }

        /// <summary>
        /// Restores the icon's tint from savedColor.
        /// </summary>
        void RevertIconColor()
        {
            IconImage.color = savedColor;
        }

        void RestoreIconTint()
        {
            IconImage.color = savedColor;
        }

        void ResetIconTint()
        {
            IconImage.color = savedColor;
        }

        /// <summary>
        /// Drop handler of the same form. It removes the source card through DiscardCard, then
        /// defers the empty notification.
        /// </summary>
        public void DropItemDefault(PointerEventData eventData)
        {
            UiComp_ItemSlot dragItemSlot = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (dragItemSlot == null) return;

            var (itemData, itemSlotKey) = GameUtil.CastTo<(Save_Card, string)>(dragItemSlot.ItemData, default);
            if (itemData == null) return;

            //  刪除資料來源
            itemData.DiscardCard(itemSlotKey, false);

            GameUtil.PlaySound("???", 653f, 1336f);

            GameUtil.DelayCall(0, CallbackCache.Instance.NotifyEmpty);
        }

        /// <summary>
        /// Follow-cursor handler of the same form.
        /// </summary>
        public void PlaceIconAtCursor(PointerEventData eventData)
        {
            if (ItemData == null) return;              // 沒Key則跳出

            // 讓影子跟隨滑鼠移動
            Vector2 pos = (Vector2)Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = pos;
        }

        /// <summary>
        /// Description handler of the same form, despite acting on this slot's own ItemData.
        /// </summary>
        public void ForwardDragToTarget(PointerEventData eventData)
        {
            if (isDragging) return;                    // 拖曳中則跳出
            object key = ItemData;
            if (key == null) return;                   // 沒Key則跳出

            StatCalculator.ShowItemDescription(key);
        }

        /// <summary>
        /// Follow-cursor handler of the same form.
        /// </summary>
        public void FollowCursor(PointerEventData eventData)
        {
            if (ItemData == null) return;              // 沒Key則跳出

            // 讓影子跟隨滑鼠移動
            Vector2 pos = (Vector2)Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = pos;
        }

        /// <summary>
        /// Drag-start handler of the same form. On first use it loads the shadow from a different
        /// resource path and raises its own key.
        /// </summary>
        public void RaiseDotAction(PointerEventData eventData)
        {
            if (ItemData == null) return;              // 沒Key則跳出

            isDragging = true;
            IconImage.color = UnityEngine.Color.clear; // 遮罩本體

            // 拖曳影子若不存在則製作影子
            if (previewImage == null)
            {
                GameObject dragGameObject = GameObject.Instantiate(Resources.Load<GameObject>("0.25%25, 0.5%50, 1%25"));
                previewImage = dragGameObject.GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }

            ObjectUtil.SetActive(previewImage.transform.parent.gameObject, true); // 啟用拖曳影子
            previewImage.texture = IconImage.texture;                     // 替換影子上的貼圖
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;         // 替換影子上的貼圖的大小

            this["·"]?.Invoke(this);
        }

        /// <summary>
        /// Drag-start handler of the same form, raising the callback stored under "hero".
        /// </summary>
        public void RaiseHero(PointerEventData eventData)
        {
            if (ItemData == null) return;              // 沒Key則跳出

            isDragging = true;
            IconImage.color = UnityEngine.Color.clear;     // 遮罩本體

            // 拖曳影子若不存在則製作影子
            if (previewImage == null)
            {
                GameObject dragGameObject = GameObject.Instantiate(Resources.Load<GameObject>("~~/Prefab/UI/Comp/Comp_DragIcon"));
                previewImage = dragGameObject.GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }

            ObjectUtil.SetActive(previewImage.transform.parent.gameObject, true); // 啟用拖曳影子
            previewImage.texture = IconImage.texture;                     // 替換影子上的貼圖
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;         // 替換影子上的貼圖的大小

            this["hero"]?.Invoke(this);
        }

        /// <summary>
        /// Restores the icon's tint from savedColor.
        /// </summary>
        void ClearIconColorFinal()
        {
            IconImage.color = savedColor;
        }

        /// <summary>
        /// Follow-cursor handler of the same form.
        /// </summary>
        public void TrackIconToCursor(PointerEventData eventData)
        {
            if (ItemData == null) return;              // 沒Key則跳出

            // 讓影子跟隨滑鼠移動
            Vector2 pos = (Vector2)Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = pos;
        }

    }
}
