/*
 * Drives drag-and-drop and click behaviour for an item slot. Starting a drag hides the slot icon,
 * shows a shared floating preview sized like the slot and sets isDragging. Move handlers place the
 * preview under the pointer, and end handlers clear isDragging, hide the preview and schedule an
 * icon colour restore. Drop handlers take the card from the slot being dragged, not from this one,
 * unequip it, play a sound and schedule a refresh of every panel. Click handlers open the item
 * description only when the slot holds data and no drag is under way.
 */
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using CommonCode;
using Sirenix.OdinInspector;
using DG.Tweening;
using UnityEngine;
namespace SoulsGame
{
	public partial class UiComp_ItemSlot : Game_Cell, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IDropHandler
	{
		/// <summary>
		/// A click that ends a drag would otherwise open the description, so isDragging suppresses
		/// it; an empty slot has nothing to describe.
		/// </summary>
		public void ShowDescriptionA(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object obj = ItemData;
			if (obj == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(obj);
		}

		/// <summary>
		/// isDragging is cleared at once so the next click is accepted, while the icon colour is
		/// restored through DelayFrames with a count of 1. The preview's parent object is hidden
		/// rather than destroyed so later drags can reuse it.
		/// </summary>
		public void OnNodeCampClick(PointerEventData eventData)
		{
			isDragging = false;
			UnityExtensions.DelayFrames(1, RestoreIconColor);
			if (previewImage != null)
			{
				ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
			}
			// The indexer is keyed by a string; when it yields null for that key, the ?. skips the
			// call.
			this["ui_nodeCamp"]?.Invoke(this);
		}

		/// <summary>
		/// Writes back whatever savedColor last held, which the SaveIconColor methods capture from
		/// the icon.
		/// </summary>
		private void RestoreIconColor1()
		{
			IconImage.color = savedColor;
		}

		public void ShowDescriptionB(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object obj = ItemData;
			if (obj == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(obj);
		}

		/// <summary>
		/// previewImage is dereferenced without a check, so this must run after a begin-drag
		/// handler has created it.
		/// </summary>
		public void MoveSlotToPointer(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			// The screen position becomes a Vector3 with z = 0. The world point is then narrowed
			// to a Vector2, so the preview's z ends up 0.
			Vector2 vector = Camera.main.ScreenToWorldPoint(eventData.position);
			previewImage.rectTransform.position = vector;
		}

		public void MoveSlotToPointer3(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			Vector2 vector = Camera.main.ScreenToWorldPoint(eventData.position);
			previewImage.rectTransform.position = vector;
		}

		public void ApplyEventCard(PointerEventData eventData)
		{
			// pointerDrag is the object being dragged onto this slot, so the card comes from the
			// source slot.
			UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (component == null)
			{
				return;
			}
			// The (null, null) tuple is the fallback argument. If ItemData yields no Save_Card,
			// the check below ends the handler before anything is unequipped.
			var (save_Card, value) = UnityExtensions.CastTo(component.ItemData, ValueTuple.Create<Save_Card, string>(null, null));
			if (save_Card == null)
			{
				return;
			}
			// The string from the tuple and the boolean flag are passed to unequip. The flag is
			// true here and false in ApplyNumeralCard and ApplyItemCard.
			save_Card.unequip(value, true);
			UnityExtensions.PlaySound("event", 74f, 1882f);
			// The refresh is scheduled through DelayFrames rather than run inline, after the
			// unequip has finished.
			UnityExtensions.DelayFrames(0, new Action(CallbackCache.Instance.RefreshAllPanels));
		}

		public void ShowDescriptionC(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object obj = ItemData;
			if (obj == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(obj);
		}

		public void ApplyNumeralCard(PointerEventData eventData)
		{
			UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (component == null)
			{
				return;
			}
			var (save_Card, value) = UnityExtensions.CastTo(component.ItemData, ValueTuple.Create<Save_Card, string>(null, null));
			if (save_Card == null)
			{
				return;
			}
			save_Card.unequip(value, false);
			UnityExtensions.PlaySound("Ⅳ", 149f, 1986f);
			UnityExtensions.DelayFrames(0, new Action(CallbackCache.Instance.RefreshAllPanels));
		}

		public void ApplyItemCard(PointerEventData eventData)
		{
			UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (component == null)
			{
				return;
			}
			var (save_Card, value) = UnityExtensions.CastTo(component.ItemData, ValueTuple.Create<Save_Card, string>(null, null));
			if (save_Card == null)
			{
				return;
			}
			save_Card.unequip(value, false);
			UnityExtensions.PlaySound("pfb/items/", 795f, 464f);
			UnityExtensions.DelayFrames(0, new Action(CallbackCache.Instance.RefreshAllPanels));
		}

		public void ShowDescriptionD(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object obj = ItemData;
			if (obj == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(obj);
		}

		public void OnBeginDragEffect(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			// isDragging is set before anything else so the click handlers ignore input while the
			// preview is showing.
			isDragging = true;
			// The icon is made fully transparent so only the preview shows the item; the end
			// handlers restore it.
			IconImage.color = Color.clear;
			// The preview is created from a Resources prefab only once and kept in previewImage.
			// Later drags reuse it, so this path and HandleNoSaveFileClick share whichever prefab
			// was loaded first.
			if (previewImage == null)
			{
				previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("keep")).GetComponentInChildren<RawImage>();
				// The preview canvas renders through the main camera, the same camera the move
				// handlers use to turn pointer positions into world points.
				previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
			}
			ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
			previewImage.texture = IconImage.texture;
			// The preview copies the slot's size. The as-cast gives null when the slot's transform
			// is not a RectTransform.
			previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
			this["parry"]?.Invoke(this);
		}

		public void HandleParryClick(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object obj = ItemData;
			if (obj == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(obj);
		}

		public void ShowDescriptionE(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object obj = ItemData;
			if (obj == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(obj);
		}

		/// <summary>
		/// Implements IDropHandler and differs from the other drop handlers only in the flag, the
		/// sound arguments and the frame count.
		/// </summary>
		public void OnDrop(PointerEventData eventData)
		{
			UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (component == null)
			{
				return;
			}
			// A dragged slot that holds something other than a Save_Card is ignored.
			var (save_Card, value) = UnityExtensions.CastTo(component.ItemData, ValueTuple.Create<Save_Card, string>(null, null));
			if (save_Card == null)
			{
				return;
			}
			save_Card.unequip(value, false);
			UnityExtensions.PlaySound("bag", -1f, 1f);
			UnityExtensions.DelayFrames(0, new Action(CallbackCache.Instance.RefreshAllPanels));
		}

		public void ApplyPlayCardType(PointerEventData eventData)
		{
			UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (component == null)
			{
				return;
			}
			var (save_Card, value) = UnityExtensions.CastTo(component.ItemData, ValueTuple.Create<Save_Card, string>(null, null));
			if (save_Card == null)
			{
				return;
			}
			save_Card.unequip(value, true);
			UnityExtensions.PlaySound("playCardType", 856f, 1474f);
			UnityExtensions.DelayFrames(0, new Action(CallbackCache.Instance.RefreshAllPanels));
		}

		/// <summary>
		/// Runs the same begin-drag steps as OnBeginDragEffect but loads a different prefab when no
		/// preview exists yet, and invokes a different key.
		/// </summary>
		public void HandleNoSaveFileClick(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			isDragging = true;
			IconImage.color = Color.clear;
			if (previewImage == null)
			{
				previewImage = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("unlock")).GetComponentInChildren<RawImage>();
				previewImage.GetComponentInParent<Canvas>().worldCamera = Camera.main;
			}
			ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, true);
			previewImage.texture = IconImage.texture;
			previewImage.rectTransform.sizeDelta = (base.transform as RectTransform).sizeDelta;
			this["no saveFile : "]?.Invoke(this);
		}

		public void OnEndDrag2(PointerEventData eventData)
		{
			isDragging = false;
			// A count of 0 is passed here, while OnNodeCampClick and OnPaperClick pass 1.
			UnityExtensions.DelayFrames(0, RestoreIconColor);
			if (previewImage != null)
			{
				ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
			}
			this["pfb/gridMisc/"]?.Invoke(this);
		}

		private void RestoreIconColor2()
		{
			IconImage.color = savedColor;
		}

		public void OnAudioCvDrag(PointerEventData eventData)
		{
			isDragging = false;
			UnityExtensions.DelayFrames(1, RestoreIconColor);
			if (previewImage != null)
			{
				ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
			}
			this["audio/cv/"]?.Invoke(this);
		}

		public void MoveSlotToPointer2(PointerEventData eventData)
		{
			if (ItemData == null)
			{
				return;
			}
			Vector2 vector = Camera.main.ScreenToWorldPoint(eventData.position);
			previewImage.rectTransform.position = vector;
		}

		public void HandleAudioCvClick(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object obj = ItemData;
			if (obj == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(obj);
		}

		public void HandleFrameClick(PointerEventData eventData)
		{
			isDragging = false;
			// Schedules RestoreColor rather than RestoreIconColor, unlike the other end handlers.
			UnityExtensions.DelayFrames(0, RestoreColor);
			if (previewImage != null)
			{
				ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
			}
			this["_Frame"]?.Invoke(this);
		}

		private void RestoreIconColor3()
		{
			IconImage.color = savedColor;
		}

		public void OnPaperClick(PointerEventData eventData)
		{
			isDragging = false;
			UnityExtensions.DelayFrames(1, RestoreIconColor);
			if (previewImage != null)
			{
				ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
			}
			this["paper"]?.Invoke(this);
		}

		/// <summary>
		/// Captures the icon's current colour into savedColor for the RestoreIconColor methods.
		/// Capturing after a drag has cleared the icon would store a transparent colour.
		/// </summary>
		private void SaveIconColor1()
		{
			savedColor = IconImage.color;
		}

		public void OnGoldKeyClick(PointerEventData eventData)
		{
			isDragging = false;
			UnityExtensions.DelayFrames(0, RestoreIconColor);
			if (previewImage != null)
			{
				ObjectUtil.SetActive(previewImage.rectTransform.parent.gameObject, false);
			}
			this["goldKey"]?.Invoke(this);
		}

		public void ApplySummonEndCard(PointerEventData eventData)
		{
			UiComp_ItemSlot component = eventData.pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (component == null)
			{
				return;
			}
			var (save_Card, value) = UnityExtensions.CastTo(component.ItemData, ValueTuple.Create<Save_Card, string>(null, null));
			if (save_Card == null)
			{
				return;
			}
			save_Card.unequip(value, true);
			UnityExtensions.PlaySound("onSummonEnd", 243f, 331f);
			// Unlike the other drop handlers, this one schedules the panel refresh with a frame
			// count of 1.
			UnityExtensions.DelayFrames(1, new Action(CallbackCache.Instance.RefreshAllPanels));
		}

		private void SaveIconColor2()
		{
			savedColor = IconImage.color;
		}

		private void RestoreIconColor4()
		{
			IconImage.color = savedColor;
		}

		/// <summary>
		/// Declared with new, so it hides the Game_Cell member of the same signature. Because this
		/// class lists IPointerClickHandler itself, calls made through that interface map to this
		/// method.
		/// </summary>
		public new void OnPointerClick(PointerEventData eventData)
		{
			if (isDragging)
			{
				return;
			}
			object obj = ItemData;
			if (obj == null)
			{
				return;
			}
			CardDraw.ShowItemDescription(obj);
		}
	}
}
