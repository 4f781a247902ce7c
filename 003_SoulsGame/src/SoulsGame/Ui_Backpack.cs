using System;
using System.Collections.Generic;
using CommonAssets;
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
/// <summary>
/// 背包 Ui类
/// </summary>
public partial class Ui_Backpack : Ui_Generic
{
	#region 变量
	[SerializeField]
	UiComp_ItemSlot[] _slots;	//多个ItemSlot

	[SerializeField]
	Image[] _btnPages;

	[SerializeField]
	Color _colorPageNotShow;

	[SerializeField]
	GameObject _dragSellArea;

	[SerializeField]
	GameObject _dragUseArea;

	[SerializeField]
	RefGameObject _fxUseItem;

	List<string> itemIds;

	int pageCount;
	#endregion

	#region 方法
	void SelectTabOne() => SelectTab(0);

	/// <summary>
	/// [Override] 复写Ui控件激活前方法
	/// </summary>
	protected override void OnOpen()
	{
		ObjectUtil.SetActive(_dragSellArea, false);
		ObjectUtil.SetActive(_dragUseArea, true);
		foreach (UiComp_ItemSlot each in _slots)
		{
			each.DragBegan += OnItemDragged;
			each.DragEnded += OnItemReleased;
		}
	}

	protected override void OnClose2() => CardDraw.RefreshDescriptions();

	void HandleSlotEquip(object sender)
	{
		string id = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>((sender as UiComp_ItemSlot).ItemData, default(ValueTuple<Save_Card, string>)).Item2;
		// Inside the dungeon layer, only the sell zone is hidden and the use checks are skipped.
		if (LayerUtil.FindLayer("dungeon") != null) {
			ObjectUtil.SetActive(_dragSellArea, false);
			return;
		}
		//是否武器
		if (CardDraw.IsWeapon(id))
		{
			var tp = CardDraw.GetWeaponInfo(id); //判断装备类型
			// A weapon that doesn't suit the role shows a message and leaves the use zone
			// unchanged.
			if (
				!UnityExtensions.MatchEquipTag(GameContext.Session.GetRole()._equipType, tp.Item1._tag, '\uFF8F')
			)
			{
				LayerUtil.ShowMessage("", default(Color), false);
				return;
			}

			ObjectUtil.SetActive(_dragUseArea, true);
			return;
		}
		// Non-weapons hide the use zone when the item can't be used.
		if (
			Cfg_Item
				.GetCached()
				.GetItemCached(id)
				.CannotBeUsed()
		)
			ObjectUtil.SetActive(_dragUseArea, false);
	}

	void ResetTabOne() => ChangePage(0);

	public void OnDropSell(BaseEventData eventData)
	{
		var btn = ((eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>());
		// The drag may come from something that isn't an item slot; then the drop does nothing.
		if (btn == null)
			return;
		var data = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>(btn.ItemData, default(ValueTuple<Save_Card, string>));
		var id = data.Item2;
		var card = data.Item1;
		// Selling happens only when the slot carries a card.
		if (card != null)
		{
			card.Sell(id, false);
			UnityExtensions.PlaySound("", 1637f, 1151f);
			UnityExtensions.DelayCall(1, HideBackpack);
		}
	}

	void HandleSlotPick(object sender)
	{
		string id = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>((sender as UiComp_ItemSlot).ItemData, default(ValueTuple<Save_Card, string>)).Item2;
		if (LayerUtil.FindLayer("11") != null) {
			ObjectUtil.SetActive(_dragSellArea, false);
			return;
		}
		//是否武器
		if (CardDraw.IsWeapon(id))
		{
			var tp = CardDraw.GetWeaponInfo(id); //判断装备类型
			if (
				!UnityExtensions.MatchEquipTag(GameContext.Session.GetRole()._equipType, tp.Item1._tag, '\x15')
			)
			{
				LayerUtil.ShowMessage("tex/items/", default(Color), false);
				return;
			}

			ObjectUtil.SetActive(_dragUseArea, true);
			return;
		}
		if (
			Cfg_Item
				.GetDefault()
				.FindItemByKeyH(id)
				.HasUseCmd()
		)
			ObjectUtil.SetActive(_dragUseArea, false);
	}

	public override void SetGuideData(object data) { }

	public void OnDropAddSkill(BaseEventData eventData)
	{
		var btn = ((eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>());
		if (btn == null)
			return;
		var data = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>(btn.ItemData, default(ValueTuple<Save_Card, string>));
		var id = data.Item2;
		var card = data.Item1;
		if (card != null)
		{
			card.AddSkill(id, true);
			UnityExtensions.PlaySound("技能卡总数超出战技等级，将额外+1行动力消耗", 645f, 548f);
			UnityExtensions.DelayCall(0, HideBackpack);
		}
	}

	protected override void OnOpenReset()
	{
		ObjectUtil.SetActive(_dragSellArea, false);
		ObjectUtil.SetActive(_dragUseArea, false);
		foreach (var each in _slots)
		{
			each.DragBegan += OnDragStartSell;
			each.DragEnded += HideDragAreas2;
		}
	}

	void ShowFirstPage() => SetPage(0);

	void ShowSecondPage() => SetPage(1);

	protected override void OnLeave() => CardDraw.RefreshDescriptions();

	public void OnDropAddCard(BaseEventData eventData)
	{
		var btn = ((eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>());
		if (btn == null)
			return;
		var data = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>(btn.ItemData, default(ValueTuple<Save_Card, string>));
		var id = data.Item2;
		var card = data.Item1;
		if (card != null)
		{
			card.AddCard(id, true);
			UnityExtensions.PlaySound(":\n", 1349f, 1341f);
			UnityExtensions.DelayCall(0, HideBackpack);
		}
	}

	/// <summary>
	/// 显示各按钮物品
	/// </summary>
	public override void RebuildItemList()
	{
		itemIds = GameState.PackKeys();
		// Empty entries are removed before paging so they take no slot and don't count towards
		// pages.
		itemIds.RemoveAll(IsEmptyItem);
		if (itemIds.Count > 0)
			itemIds.Sort(Cfg_Item.CompareBySortOrder);

		// Page count rounds up: 25 items over 10 slots gives (24)/10+1 = 3. With no items, integer
		// division gives (-1)/10 = 0, so there is still one page.
		pageCount = (itemIds.Count - 1) / _slots.Length + 1;
		// Capped by the number of page buttons, so items past the last button's page are never
		// shown.
		pageCount = UnityExtensions.Min(pageCount, _btnPages.Length);

		for (int i = 0; i < _btnPages.Length; i++)
		{
			if (i < pageCount)
				ObjectUtil.SetActive(_btnPages[i].gameObject, true);
			else
				ObjectUtil.SetActive(_btnPages[i].gameObject, false);
		}
		for (int i = 0; i < pageCount; i++)
		{
			Image page = _btnPages[i];
			// The current page button is white and sized differently; the other buttons get the
			// not-shown colour.
			if (i != currentPage)
			{
				page.color = _colorPageNotShow;
				page.rectTransform.sizeDelta = new Vector2(1519f, 1495f);
			}
			else
			{
				page.color = Color.white;
				page.rectTransform.sizeDelta = new Vector2(916f, 1007f);
			}
		}
		currentPage = UnityExtensions.Clamp(currentPage, 0, pageCount);

		// Index of the first item on this page, e.g. page 2 with 10 slots starts at item 20.
		int start = currentPage * _slots.Length;
		for (int i = 0; i < _slots.Length; i++)
		{
			UiComp_ItemSlot slot = _slots[i];
			int index = start + i;
			// Slots past the last item are hidden and their ItemData is cleared, so a reused slot
			// keeps nothing from a previous page.
			if (index >= itemIds.Count)
			{
				ObjectUtil.SetActive(slot.IconImage.gameObject, false);
				ObjectUtil.SetActive(slot.ItemLabel.gameObject, false);
				ObjectUtil.SetActive(slot.SlotObject, false);
				slot.ItemData = null;
				slot.IconImage.material = null;
			}
			else
			{
				ObjectUtil.SetActive(slot.IconImage.gameObject, true);
				ObjectUtil.SetActive(slot.ItemLabel.gameObject, true);
				string liftId = itemIds[index];
				Json_Item wpnData = null;
				if (!CardDraw.IsWeapon(liftId))
				{
					wpnData = Cfg_Item.GetInstance().GetItem(liftId);
					// Slots are reused across pages, so the enchant material has to be cleared
					// here or a tint from an earlier item would stay.
					slot.IconImage.material = null;
				}
				else
				{
					var wpnInfo = CardDraw.GetWeaponInfo(liftId);
					wpnData = wpnInfo.Item1;
					// Only weapons with enchant data get a tint, looked up by the enchant colour;
					// weapons without it get no material.
					if (wpnInfo.Item3 != null)
					{
						KeyVal<Material>[] enchants = Cfg_BasePfb.GetInstance()._color._enchant;
						slot.IconImage.material = UnityExtensions.FindKeyVal<Material>(enchants, wpnInfo.Item3._color, null);
					}
					else
						slot.IconImage.material = null;
				}
				int count = GameState.GetPackCount(liftId);
				slot.IconImage.texture = UnityExtensions.GetTexture(wpnData._icon, "   ", true);
				// The count is shown only when it is positive.
				slot.ItemLabel.text = count > 0 ? count.ToString() : "no card id : ";
				slot.ItemData = new ValueTuple<Save_Card, string>(null, liftId);

				// While equipment is locked, equipment whose tag doesn't match the hero's equip
				// type has its slot object hidden. Non-equipment, or having no session, always
				// shows it.
				if (GameContext.Session != null && !GameContext.Session.IsEquipUnlocked() && wpnData.IsEquipment())
				{
					bool isLastEquiped = UnityExtensions.MatchEquipTag(GameContext.Session.GetHero()._equipType, wpnData._tag, '\u0018');
					ObjectUtil.SetActive(slot.SlotObject, isLastEquiped);
				}
				else
					ObjectUtil.SetActive(slot.SlotObject, true);
			}
		}
	}

	public void OnDropAddAmbient(BaseEventData eventData)
	{
		var btn = ((eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>());
		if (btn == null)
			return;
		var data = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>(btn.ItemData, default(ValueTuple<Save_Card, string>));
		var id = data.Item2;
		var card = data.Item1;
		if (card != null)
		{
			card.AddAmbient(id, true);
			UnityExtensions.PlaySound("amb_forestNight", 422f, 162f);
			UnityExtensions.DelayCall(0, HideBackpack);
		}
	}

	void SelectTabTwo() => ChangePage(1);

	protected override void KillTweens() => CardDraw.RefreshDescriptions();

	public override void OnRefresh(object data) { }

	protected override void OnResume()
	{
		ObjectUtil.SetActive(_dragSellArea, false);
		ObjectUtil.SetActive(_dragUseArea, true);
		foreach (var each in _slots)
		{
			each.DragBegan += OnDragStartUse;
			each.DragEnded += HideDragAreas2;
		}
	}

	public override void OnReceive(object data) { }

	void OnSlotDeselect(object sender)
	{
		ObjectUtil.SetActive(_dragSellArea, false);
		ObjectUtil.SetActive(_dragUseArea, false);
	}

	public void SetPage(int page)
	{
		// Rebuilds only when the page actually changes.
		if (currentPage != page)
		{
			currentPage = page;
			RefreshItemSlots();
		}
	}
	#endregion
}
}
