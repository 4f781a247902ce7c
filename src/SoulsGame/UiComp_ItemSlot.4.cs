/*
 * Drives an item slot's drag-and-drop visuals and the item moves that follow a drop. Begin
 * handlers hide the slot icon and show a RawImage preview, created once per slot, carrying the
 * icon's texture and size. Move handlers place that preview under the pointer, and end handlers
 * schedule a deferred hide. Drop handlers read a (Save_Card, string) pair from the dragged slot's
 * ItemData, add, remove or discard that entry, play a sound and schedule
 * CallbackCache.Instance.NotifyEmpty. The previewImage, isDragging and savedColor fields are
 * shared by all of these, so a move handler relies on a begin handler having run first.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace SoulsGame
{
	public partial class UiComp_ItemSlot : Game_Cell, IPointerClickHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IDropHandler
	{
		public void BeginGlowPreview(PointerEventData eventData)
		{
			// A slot with no item starts no preview and leaves isDragging unchanged.
			if (ItemData == null)
			{
				return;
			}
			isDragging = true;
			// The icon becomes fully transparent so only the preview shows; the color helpers
			// below bring the tint back only if savedColor was captured before this clear.
			IconImage.color = Color.clear;
			if (previewImage == null)
			{
				// The preview prefab is instantiated once and cached in previewImage. Because the
				// cache is per slot, whichever begin handler runs first decides the prefab that
				// every later handler on this slot reuses. Its canvas gets Camera.main, the same
				// camera the move handlers use to turn pointer positions into world positions.
				previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("magic_meshglow")).GetComponentInChildren<RawImage>();
				previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
			}
			// The preview is created or retargeted here and shown in the slot's place.
			ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
			previewImage.texture = IconImage.texture;
			// The preview takes the slot's own RectTransform size so it matches the slot it stands
			// in for.
			previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
			// The callback registered on this slot under this key receives the slot; with nothing
			// registered, the null-conditional call does nothing.
			this["{0}{1}"]?.Invoke(this);
		}
		/// <summary>
		/// These small helpers come in matching pairs: Capture, Store and Snapshot copy
		/// IconImage.color into savedColor, while Restore, Revert, Apply and Reset write it back.
		/// </summary>
		private void RestoreSavedColor()
		{
			IconImage.color = savedColor;
		}
		private void CaptureSavedColor()
		{
			savedColor = IconImage.color;
		}
		private void RevertSlotColor()
		{
			IconImage.color = savedColor;
		}
		private void StoreSlotColor()
		{
			savedColor = IconImage.color;
		}
		/// <summary>
		/// This sets isDragging to true, not false, so the description handlers stay blocked after
		/// it runs. The preview is re-shown now, ahead of the deferred HidePreviewDelayed call.
		/// </summary>
		public void ShowGridMiscHover(PointerEventData eventData)
		{
			isDragging = true;
			UnityExtensions.DelayInvoke(0, new Action(HidePreviewDelayed));
			if (previewImage != null)
			{
				ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
			}
			this["pfb/gridMisc/"]?.Invoke(this);
		}
		public void TryShowItemTooltip(PointerEventData eventData)
		{
			// Descriptions are suppressed while isDragging is set, so releasing a drag does not
			// also open an item description.
			if (isDragging)
			{
				return;
			}
			object itemData = ItemData;
			if (itemData == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(itemData);
		}
		public void ShowEndHover(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			// Unlike the drag-start handlers, this clears isDragging. Description clicks work
			// again after this.
			isDragging = false;
			IconImage.color = Color.clear;
			if (previewImage == null)
			{
				previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("ui_nodeEvent")).GetComponentInChildren<RawImage>();
				previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
			}
			ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
			previewImage.texture = IconImage.texture;
			previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
			this["end"]?.Invoke(this);
		}
		private void RestoreIconColor()
		{
			IconImage.color = savedColor;
		}
		public void DropIntoWallSlot(PointerEventData eventData)
		{
			// pointerDrag is the object being dragged; a drop counts only if that object carries
			// another UiComp_ItemSlot.
			UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (component == null)
			{
				return;
			}
			(Save_Card, string) tuple = UnityExtensions.CastOr<(Save_Card, string)>(component.ItemData, default((Save_Card, string)));
			// CastOr falls back to the default pair (null, null) when ItemData is not a
			// (Save_Card, string), so the null check below rejects items of any other kind.
			Save_Card item = tuple.Item1;
			string item2 = tuple.Item2;
			if (item == null)
			{
				return;
			}
			// Unlike the other drop targets, this one calls RemoveItem, with false.
			item.RemoveItem(item2, false);
			UnityExtensions.PlaySound("wall", 68f, 8f);
			// NotifyEmpty is deferred until after the card has changed; this target passes 1 as
			// the delay argument, where the particle and S targets pass 0.
			UnityExtensions.DelayInvoke(1, CallbackCache.Instance.NotifyEmpty);
		}
		public void DropIntoParticleSlot(PointerEventData eventData)
		{
			UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (component == null)
			{
				return;
			}
			(Save_Card, string) tuple = UnityExtensions.CastOr<(Save_Card, string)>(component.ItemData, default((Save_Card, string)));
			Save_Card item = tuple.Item1;
			string item2 = tuple.Item2;
			if (item == null)
			{
				return;
			}
			// Same flow as DropIntoWallSlot, but the entry is discarded with true.
			item.DiscardItem(item2, true);
			UnityExtensions.PlaySound("ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.", 526f, 1782f);
			UnityExtensions.DelayInvoke(0, CallbackCache.Instance.NotifyEmpty);
		}
		public void TryShowItemTooltipAlt(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object itemData = ItemData;
			if (itemData == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(itemData);
		}
		public void DropIntoSlotS(PointerEventData eventData)
		{
			UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (component == null)
			{
				return;
			}
			(Save_Card, string) tuple = UnityExtensions.CastOr<(Save_Card, string)>(component.ItemData, default((Save_Card, string)));
			Save_Card item = tuple.Item1;
			string item2 = tuple.Item2;
			if (item == null)
			{
				return;
			}
			// Same flow again, discarding with false instead.
			item.DiscardItem(item2, false);
			UnityExtensions.PlaySound("_s", 1575f, 1546f);
			UnityExtensions.DelayInvoke(0, CallbackCache.Instance.NotifyEmpty);
		}
		/// <summary>
		/// Mirrors ShowGridMiscHover but defers HideWorkshopPreview instead, with 1 as the delay
		/// argument.
		/// </summary>
		public void ShowBlackWorkshopHover(PointerEventData eventData)
		{
			isDragging = true;
			UnityExtensions.DelayInvoke(1, new Action(HideWorkshopPreview));
			if (previewImage != null)
			{
				ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
			}
			this["blackWorkshop"]?.Invoke(this);
		}
		public void TryShowItemDetails(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object itemData = ItemData;
			if (itemData == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(itemData);
		}
		/// <summary>
		/// Same steps as BeginGlowPreview with a different prefab and callback key, and it also
		/// sets isDragging to true.
		/// </summary>
		public void ShowClassChaosHover(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			isDragging = true;
			IconImage.color = Color.clear;
			if (previewImage == null)
			{
				previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("collect")).GetComponentInChildren<RawImage>();
				previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
			}
			ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
			previewImage.texture = IconImage.texture;
			previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
			this["classChaos"]?.Invoke(this);
		}
		private void ResetSlotColorBase()
		{
			IconImage.color = savedColor;
		}
		public void MoveSlotToPointer(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			// eventData.position is widened with z 0 for ScreenToWorldPoint, and assigning the
			// Vector2 result back to position also sets z to 0. previewImage must already exist,
			// having been created by a begin handler.
			Vector2 vector = Camera.main.ScreenToWorldPoint(eventData.position);
			previewImage.rectTransform.position = vector;
		}
		public void ShowCloseHover(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			// Like ShowEndHover, this clears isDragging, so description clicks are allowed while
			// this preview is shown.
			isDragging = false;
			IconImage.color = Color.clear;
			if (previewImage == null)
			{
				previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(")")).GetComponentInChildren<RawImage>();
				previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
			}
			ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
			previewImage.texture = IconImage.texture;
			previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
			this["ProductCustomB run"]?.Invoke(this);
		}
		public void ShowItemInfo(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object itemData = ItemData;
			if (itemData == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(itemData);
		}
		private void ApplySavedColor()
		{
			IconImage.color = savedColor;
		}
		private void CaptureColorSnapshot()
		{
			savedColor = IconImage.color;
		}
		/// <summary>
		/// Identical to MoveSlotToPointer, with the same precondition on previewImage.
		/// </summary>
		public void MoveSlotToPointerAlt(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			Vector2 vector = Camera.main.ScreenToWorldPoint(eventData.position);
			previewImage.rectTransform.position = vector;
		}
		public void ShowAudioDetails(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object itemData = ItemData;
			if (itemData == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(itemData);
		}
		public void ShowAudioCvHover(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			// Clears isDragging as well, matching ShowCloseHover and ShowEndHover.
			isDragging = false;
			IconImage.color = Color.clear;
			if (previewImage == null)
			{
				previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("audio/cv/")).GetComponentInChildren<RawImage>();
				previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
			}
			ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
			previewImage.texture = IconImage.texture;
			previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
			this["lv0"]?.Invoke(this);
		}
		/// <summary>
		/// The one drop target that adds the entry to the card, with true.
		/// </summary>
		public void DropIntoBlankSlot(PointerEventData eventData)
		{
			UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (component == null)
			{
				return;
			}
			(Save_Card, string) tuple = UnityExtensions.CastOr<(Save_Card, string)>(component.ItemData, default((Save_Card, string)));
			Save_Card item = tuple.Item1;
			string item2 = tuple.Item2;
			if (item == null)
			{
				return;
			}
			item.AddItem(item2, true);
			UnityExtensions.PlaySound("", 676f, 294f);
			UnityExtensions.DelayInvoke(1, CallbackCache.Instance.NotifyEmpty);
		}
		private void ResetSlotColorAlt()
		{
			IconImage.color = savedColor;
		}
		/// <summary>
		/// Sets isDragging to true, as BeginGlowPreview and ShowClassChaosHover do, so descriptions
		/// stay blocked while this preview is shown.
		/// </summary>
		public void ShowCollectHover(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			isDragging = true;
			IconImage.color = Color.clear;
			if (previewImage == null)
			{
				previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("/playerData")).GetComponentInChildren<RawImage>();
				previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
			}
			ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
			previewImage.texture = IconImage.texture;
			previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
			this["闪避"]?.Invoke(this);
		}
	}
}
