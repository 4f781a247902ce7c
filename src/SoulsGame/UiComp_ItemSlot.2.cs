/*
 * Lets an item slot drive drag previews, drops and click-to-describe behaviour from pointer
 * events. Start methods hide the slot's icon and show a floating copy held in previewImage. The
 * FollowPointer methods move that copy, and the HandleDrop methods change the dragged slot's card.
 * The Notify methods show the item description only when isDragging is false. The save methods
 * must capture the icon tint in savedColor before a start method clears it, so the restore methods
 * can bring it back.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CommonCode;

namespace SoulsGame
{
    public partial class UiComp_ItemSlot : Game_Cell,
        IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IDropHandler
    {
        /// <summary>
        /// For a filled slot, hides the slot's own icon with a fully transparent tint and creates
        /// the floating copy on first use. It gives that copy the icon's texture and the slot's
        /// size, then fires the handler registered under the key. Setting isDragging to false lets
        /// a later release still show the description.
        /// </summary>
        public void ShowItemPreview(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            isDragging = false;
            IconImage.color = Color.clear;
            if (previewImage == null)
            {
                // The prefab is created only while previewImage is null, so each slot makes one
                // copy and reuses it. Its canvas is given the main camera so that the world points
                // set by the FollowPointer methods line up with it.
                previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Ui/UiComp_ItemSlot_drag")).GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }
            // The copy is shown here, in the slot's place.
            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            previewImage.texture = IconImage.texture;
            // The size comes from the slot's RectTransform, not from the texture, so the copy
            // matches the slot's width and height.
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            // The null-conditional call means nothing happens when no handler is registered under
            // this key; the slot passes itself as the argument.
            this["ProductCustomA"]?.Invoke(this);
        }
        /// <summary>
        /// Runs on the receiving slot; the dragged object is pointerDrag, and its slot must hold a
        /// (Save_Card, string) tuple. If the dragged object has no slot, or the cast result carries
        /// a null card, nothing changes. Otherwise the card's colour list is updated for the string
        /// with false, a sound plays and NotifyEmpty is queued through InvokeLater.
        /// </summary>
        public void HandleItemDrop(PointerEventData eventData)
        {
            var leftUi = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if(leftUi == null)
            {
                return;
            }
            var all = UnityExtensions.CastOrDefault<(Save_Card, string)>(leftUi.ItemData, default);
            var getLetterCard = all.Item1;
            var thisStr = all.Item2;
            if (getLetterCard == null)
            {
                return;
            }
            getLetterCard.__setColorIndexAffectList(thisStr,false);
            UnityExtensions.PlaySound("evt/",1964, 1454);
            UnityExtensions.InvokeLater(1, CallbackCache.Instance.NotifyEmpty);
        }
        /// <summary>
        /// Converts the pointer's screen position to a world point with the main camera. The
        /// Vector2 local drops z, so the copy is placed at z = 0. A start method must already have
        /// created previewImage.
        /// </summary>
        public void FollowPointer(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            Vector2 posotiion = Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = posotiion;
        }
        /// <summary>
        /// Shows the description through CardDraw only for a press that did not become a drag and
        /// only when the slot holds data. ItemData is read once into a local.
        /// </summary>
        public void NotifyItemReleased(PointerEventData eventData)
        {
            if (isDragging)
            {
                return;
            }
            var data = ItemData;
            if (data == null)
            {
                return;
            }
            CardDraw.ShowItemDescription(data);
        }
        /// <summary>
        /// Same placement as FollowPointer: screen to world via the main camera, with z dropped to
        /// 0.
        /// </summary>
        public void FollowPointerOnTrade(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            Vector2 posotiion = Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = posotiion;
        }
        /// <summary>
        /// Same gate as NotifyItemReleased: there must be no drag in progress and the slot must
        /// hold data.
        /// </summary>
        public void NotifyItemPicked(PointerEventData eventData)
        {
            if (isDragging)
            {
                return;
            }
            var data = ItemData;
            if (data == null)
            {
                return;
            }
            CardDraw.ShowItemDescription(data);
        }
        /// <summary>
        /// Brings back whatever tint the last save stored in savedColor, undoing the clear tint set
        /// by a start method.
        /// </summary>
        void OnDragEnd()
        {
            IconImage.color = savedColor;
        }
        /// <summary>
        /// Same drop path as HandleItemDrop, but it updates the card's decay list with false.
        /// </summary>
        public void HandleDropDecay(PointerEventData eventData)
        {
            var leftUi = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if(leftUi == null)
            {
                return;
            }
            var all = UnityExtensions.CastOrDefault<(Save_Card, string)>(leftUi.ItemData, default);
            var getLetterCard = all.Item1;
            var thisStr = all.Item2;
            if (getLetterCard == null)
            {
                return;
            }
            getLetterCard.__setDecayIndexAffectList(thisStr,false);
            UnityExtensions.PlaySound("d",1592, 1692);
            UnityExtensions.InvokeLater(1, CallbackCache.Instance.NotifyEmpty);
        }
        /// <summary>
        /// Same drop path, but it sets the ally list with true and queues NotifyEmpty with 0 rather
        /// than 1.
        /// </summary>
        public void HandleDropAlly(PointerEventData eventData)
        {
            var leftUi = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if(leftUi == null)
            {
                return;
            }
            var all = UnityExtensions.CastOrDefault<(Save_Card, string)>(leftUi.ItemData, default);
            var getLetterCard = all.Item1;
            var thisStr = all.Item2;
            if (getLetterCard == null)
            {
                return;
            }
            getLetterCard.__setIsAllyIndexAffectList(thisStr,true);
            UnityExtensions.PlaySound("isAlly",964, 1068);
            UnityExtensions.InvokeLater(0, CallbackCache.Instance.NotifyEmpty);
        }
        /// <summary>
        /// Moves the existing copy to the pointer's world position; it returns early only for an
        /// empty slot.
        /// </summary>
        public void FollowPointerOnSelect(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            Vector2 posotiion = Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = posotiion;
        }
        /// <summary>
        /// Restores the saved tint, like OnDragEnd.
        /// </summary>
        private void OnSceneSelect_End()
        {
            IconImage.color = savedColor;
        }
        /// <summary>
        /// Same sequence as ShowItemPreview, with a different prefab and handler key.
        /// </summary>
        public void SelectItemForScene(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            isDragging = false;
            IconImage.color = Color.clear;
            if (previewImage == null)
            {
                // All start methods share one previewImage, so whichever call creates it first
                // fixes the prefab. Later calls with another path reuse that copy.
                previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Ui/UiComp_TradeIcon")).GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }
            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            previewImage.texture = IconImage.texture;
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            this["CanvasSceneSelect"]?.Invoke(this);
        }
        /// <summary>
        /// Starts a preview like ShowItemPreview, but with isDragging true, so the Notify methods
        /// stay silent afterwards.
        /// </summary>
        public void SelectDropDownItem(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            // Unlike ShowItemPreview, this marks a drag as in progress, so no description appears
            // on release.
            isDragging = true;
            IconImage.color = Color.clear;
            if (previewImage == null)
            {
                previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("\n\n")).GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }
            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            previewImage.texture = IconImage.texture;
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            this["DropDownItem"]?.Invoke(this);
        }
        /// <summary>
        /// Shows the description only when no drag is marked and the slot holds data.
        /// </summary>
        public void NotifyItemDropped(PointerEventData eventData)
        {
            if(isDragging)
            {
                return;
            }
            var data = ItemData;
            if (data == null)
            {
                return;
            }
            CardDraw.ShowItemDescription(data);
        }
        /// <summary>
        /// Restores savedColor onto the icon.
        /// </summary>
        private void RestoreTintAfterHover()
        {
            IconImage.color = savedColor;
        }
        /// <summary>
        /// Marks a drag in progress, so the Notify methods skip the description, and queues
        /// RestoreSavedColor. It shows the copy's parent again only if a copy already exists, then
        /// fires the "trade" handler. ItemData is not checked here.
        /// </summary>
        public void TradeItem(PointerEventData eventData)
        {
            isDragging = true;
            UnityExtensions.InvokeLater(1, RestoreSavedColor);
            if(previewImage != null)
            {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            }
            this["trade"]?.Invoke(this);
        }
        /// <summary>
        /// Same description gate as the other Notify methods.
        /// </summary>
        public void NotifyItemTraded(PointerEventData eventData)
        {
            if(isDragging)
            {
                return;
            }
            var data = ItemData;
            if (data == null)
            {
                return;
            }
            CardDraw.ShowItemDescription(data);
        }
        /// <summary>
        /// Moves the copy to the pointer's world position, with z set to 0.
        /// </summary>
        public void FollowPointerLate(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            Vector2 posotiion = Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = posotiion;
        }
        /// <summary>
        /// Must run before a start method clears the tint; otherwise the restore methods would put
        /// back a transparent colour.
        /// </summary>
        private void SaveIconTint()
        {
            savedColor = IconImage.color;
        }
        /// <summary>
        /// Same sequence as SelectItemForScene, firing the handler under its own key.
        /// </summary>
        public void BeginDissembleDrag(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            isDragging = false;
            IconImage.color = Color.clear;
            if (previewImage == null)
            {
                previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Ui/UiComp_TradeIcon")).GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }
            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            previewImage.texture = IconImage.texture;
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            this["CanvasDissemble"]?.Invoke(this);
        }
        /// <summary>
        /// Restores savedColor onto the icon.
        /// </summary>
        private void OnDissemble_End()
        {
            IconImage.color = savedColor;
        }
        /// <summary>
        /// Same drop path, but it updates the combat list with false and queues NotifyEmpty with 0.
        /// </summary>
        public void HandleDropCmdFalse(PointerEventData eventData)
        {
            var leftUi = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if(leftUi == null)
            {
                return;
            }
            var all = UnityExtensions.CastOrDefault<(Save_Card, string)>(leftUi.ItemData, default);
            var getLetterCard = all.Item1;
            var thisStr = all.Item2;
            if (getLetterCard == null)
            {
                return;
            }
            getLetterCard.__setCombatIndexAffectList(thisStr,false);
            UnityExtensions.PlaySound("cmdFalse",222, 857);
            UnityExtensions.InvokeLater(0, CallbackCache.Instance.NotifyEmpty);
        }
        /// <summary>
        /// Like TradeItem, but it sets isDragging to false, so a following release still shows the
        /// description. It queues RestoreIconAfterReject with 0.
        /// </summary>
        public void TradeRejectedWorkshop(PointerEventData eventData)
        {
            isDragging = false;
            UnityExtensions.InvokeLater(0, RestoreIconAfterReject);
            if(previewImage != null)
            {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            }
            this["工坊不收购物品"]?.Invoke(this);
        }
        /// <summary>
        /// Shows the description only when no drag is marked and the slot holds data.
        /// </summary>
        public void NotifyWorkshopRejected(PointerEventData eventData)
        {
            if(isDragging)
            {
                return;
            }
            var data = ItemData;
            if (data == null)
            {
                return;
            }
            CardDraw.ShowItemDescription(data);
        }
        /// <summary>
        /// Writes the same savedColor field as SaveIconTint, so whichever of the two runs last
        /// decides the restored tint.
        /// </summary>
        private void SaveIconColor()
        {
            savedColor = IconImage.color;
        }
        /// <summary>
        /// Does not remove ItemData. It starts a preview exactly like ShowItemPreview and then
        /// fires the "clear" handler.
        /// </summary>
        public void ClearSlot(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            isDragging = false;
            IconImage.color = Color.clear;
            if (previewImage == null)
            {
                previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Ui/UiComp_ItemSlot_drag")).GetComponentInChildren<RawImage>();
                previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
            }
            ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            previewImage.texture = IconImage.texture;
            previewImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;
            this["clear"]?.Invoke(this);
        }
        /// <summary>
        /// Restores savedColor onto the icon.
        /// </summary>
        private void OnTrade_End()
        {
            IconImage.color = savedColor;
        }
        /// <summary>
        /// Same shape as TradeItem: marks a drag, queues ResetColor, shows an existing copy again
        /// and fires the "ally" handler.
        /// </summary>
        public void SetAlly(PointerEventData eventData)
        {
            isDragging = true;
            UnityExtensions.InvokeLater(1, ResetColor);
            if(previewImage != null)
            {
                ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
            }
            this["ally"]?.Invoke(this);
        }
        /// <summary>
        /// Moves the copy to the pointer's world position; previewImage must already exist.
        /// </summary>
        public void FollowPointerOnAlly(PointerEventData eventData)
        {
            if (ItemData == null)
            {
                return;
            }
            Vector2 posotiion = Camera.main.ScreenToWorldPoint(eventData.position);
            previewImage.rectTransform.position = posotiion;
        }
    }
}
