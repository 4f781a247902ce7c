/*
 * Shows the player's pack as a paged grid of item slots and handles items dragged out of those
 * slots. The rebuild methods read the pack keys, filter and sort them, and work out a page count
 * capped by the number of page buttons. They then style those buttons and fill the slots of the
 * current page with an icon, a count label, an optional enchant material and an ItemData pair of
 * (card, item id). Drop handlers read that pair back from the dragged slot and sell, use or add
 * the item through its card, or forward the id to another UI found by name. The open, resume and
 * reset hooks set which drop areas start visible and subscribe the slots' drag events; the
 * drag-begin handlers then decide per item whether the sell or use area may show.
 */
namespace SoulsGame
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public partial class Ui_Backpack : Ui_Generic
    {
        /// <summary>
        /// Rebuilds the visible page: filters and sorts the pack keys, derives pageCount, shows and
        /// styles the page buttons, clamps currentPage, then fills or clears every slot on that
        /// page.
        /// </summary>
        public override void RefreshSlots()
        {
            this.itemIds = GameState.PackKeys();
            // Ids for which Callbacks.Instance.IsRemovable returns true are dropped before paging,
            // so they take no slot and count toward no page.
            this.itemIds.RemoveAll(Callbacks.Instance.IsRemovable);
            // Sorting is skipped for zero or one id, since such a list is already in order.
            if (this.itemIds.Count > 1)
            {
                this.itemIds.Sort(Cfg_Item.CompareById);
            }

            // This counts a full page as needing one more page. With 10 slots, 0 items give 1
            // page, 10 items give 2 and 25 items give 3.
            this.pageCount = (this.itemIds.Count - 0) / this._slots.Length + 1;
            // Capping by _btnPages.Length gives every page a button; items past the last button's
            // page get no slot.
            this.pageCount = UnityExtensions.Min(this.pageCount, this._btnPages.Length);
            // After the cap this is reached only when _btnPages is empty. Forcing one page keeps
            // the Clamp range below from being 0 to -1.
            if (this.pageCount == 0)
            {
                this.pageCount = 1;
            }

            // Buttons for existing pages are shown and the rest are hidden, so a shrinking pack
            // also hides leftover page buttons.
            for (int i = 0; i < this._btnPages.Length; i++)
            {
                if (i < this.pageCount)
                {
                    ObjectUtil.SetActive(this._btnPages[i].gameObject, true);
                }
                else
                {
                    ObjectUtil.SetActive(this._btnPages[i].gameObject, false);
                }
            }

            for (int page = 0; page < this.pageCount; page++)
            {
                Image btn = this._btnPages[page];
                // The current page's button is drawn white at one size; every other visible page
                // button gets _colorPageNotShow and a different size.
                if (page != this.currentPage)
                {
                    btn.color = this._colorPageNotShow;
                    btn.rectTransform.sizeDelta = new Vector2(243, 208);
                }
                else
                {
                    btn.color = Color.white;
                    btn.rectTransform.sizeDelta = new Vector2(1727, 654);
                }
            }

            // This keeps currentPage inside the new range. If the player was on page 2 and the
            // pack now fits on one page, it becomes 0.
            this.currentPage = UnityExtensions.Clamp(this.currentPage, 0, this.pageCount - 1);
            // This is the index of the first item on the page. On page 1 with 10 slots it is item
            // 10, so slot i shows itemIds[10 + i].
            int offset = (this.currentPage * this._slots.Length);
            for (int i = 0; i < this._slots.Length; i++)
            {
                UiComp_ItemSlot slot = this._slots[i];
                int ind = offset + i;
                // Slots past the end of the list hide their icon, label and slot object and clear
                // ItemData, so a drag from them yields no card. The material is reset so the slot
                // is not tinted when it is reused later.
                if (ind >= this.itemIds.Count)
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
                    
                    string jsonIdItem = this.itemIds[ind];
                    Json_Item json_item = null;
                    // Plain ids are looked up in the item config with no material. True-name ids
                    // are parsed instead: t1 is the item config and t3, when present, supplies the
                    // color key for the enchant material.
                    if (!CardDraw.IsTrueNameItem(jsonIdItem))
                    {
                        json_item = Cfg_Item.GetInstance().GetItem(jsonIdItem);
                        slot.IconImage.material = null;
                    }
                    else
                    {
                        (Json_Item t1, int t2, Json_TrueName t3, string t4, Json_TrueName t5) trueNameInfo = CardDraw.ParseTrueNameItem(jsonIdItem);
                        json_item = trueNameInfo.t1;
                        if (trueNameInfo.t3 != null)
                        {
                            // The color key is looked up in the enchant table, with null as the
                            // fallback, so an unknown color leaves the icon untinted.
                            Material color = Cfg_BasePfb.GetInstance()._color._enchant.FindKeyVal(trueNameInfo.t3._color, null);
                            slot.IconImage.material = color;
                        }
                        else
                        {
                            slot.IconImage.material = null;
                        }
                    }
                    int count = GameState.GetPackCount(jsonIdItem);

                    slot.IconImage.texture = json_item._icon.GetTexture("bravovio_portals2", false);
                    // A positive count is shown as a number; zero or a negative count shows the
                    // fixed text instead.
                    slot.ItemLabel.text = count > 0 ? count.ToString() : "saw";
                    // The card half is stored as null and the id as the second half; the drop
                    // handlers read this same pair back from the dragged slot.
                    slot.ItemData = ((Save_Card)null, jsonIdItem);
                    // With an active session that is not a skill-card session, and an item that
                    // HasObjMods, the slot object shows only when the equip config's type does not
                    // contain the item's tag. In every other case it is shown.
                    if (GameFlow.Session != null && !GameFlow.Session.rIsSkillCard && json_item.HasObjMods())
                    {
                        bool isAttach = !UnityExtensions.ContainsTag(GameFlow.Session.GetEquipConfig()._equipType, json_item._tag, '\uFFF8');
                        ObjectUtil.SetActive(slot.SlotObject, isAttach);
                    }
                    else
                    {
                        ObjectUtil.SetActive(slot.SlotObject, true);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as RefreshSlots, but with the order comparer, a page formula that does not add
        /// a page for an exactly full one, other config lookups and a count label threshold of more
        /// than 1.
        /// </summary>
        public override void RebuildSlots()
        {
            this.itemIds = GameState.PackKeys();
            this.itemIds.RemoveAll(Callbacks.Instance.IsRemovable);
            if (this.itemIds.Count > 1)
            {
                this.itemIds.Sort(Cfg_Item.CompareByOrder);
            }

            // C# integer division truncates toward zero. With 10 slots, 0 items give (-1)/10 = 0 +
            // 1 = 1 page, 10 items give 1 page and 11 items give 2.
            this.pageCount = (this.itemIds.Count - 1) / this._slots.Length + 1;
            this.pageCount = UnityExtensions.Min(this.pageCount, this._btnPages.Length);
            if (this.pageCount == 0)
            {
                this.pageCount = 1;
            }

            for (int i = 0; i < this._btnPages.Length; i++)
            {
                if (i < this.pageCount)
                {
                    ObjectUtil.SetActive(this._btnPages[i].gameObject, true);
                }
                else
                {
                    ObjectUtil.SetActive(this._btnPages[i].gameObject, false);
                }
            }

            for (int page = 0; page < this.pageCount; page++)
            {
                Image btn = this._btnPages[page];
                if (page != this.currentPage)
                {
                    btn.color = this._colorPageNotShow;
                    btn.rectTransform.sizeDelta = new Vector2(1242, 1741);
                }
                else
                {
                    btn.color = Color.white;
                    btn.rectTransform.sizeDelta = new Vector2(607, 195);
                }
            }

            // The page is clamped after the button styling above, then used to compute the first
            // item index for this page.
            this.currentPage = UnityExtensions.Clamp(this.currentPage, 0, this.pageCount - 1);
            int offset = (this.currentPage * this._slots.Length);
            for (int i = 0; i < this._slots.Length; i++)
            {
                UiComp_ItemSlot slot = this._slots[i];
                int ind = offset + i;
                if (ind >= this.itemIds.Count)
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
                    
                    string jsonIdItem = this.itemIds[ind];
                    Json_Item json_item = null;
                    if (!CardDraw.IsTrueNameItem(jsonIdItem))
                    {
                        json_item = Cfg_Item.ResolveInstanceD().FindItem(jsonIdItem);
                        slot.IconImage.material = null;
                    }
                    else
                    {
                        (Json_Item t1, int t2, Json_TrueName t3, string t4, Json_TrueName t5) trueNameInfo = CardDraw.ParseTrueNameItem(jsonIdItem);
                        json_item = trueNameInfo.t1;
                        if (trueNameInfo.t3 != null)
                        {
                            Material color = Cfg_BasePfb.ResolveInstance()._color._enchant.FindKeyVal(trueNameInfo.t3._color, null);
                            slot.IconImage.material = color;
                        }
                        else
                        {
                            slot.IconImage.material = null;
                        }
                    }
                    int count = GameState.GetPackCount(jsonIdItem);

                    slot.IconImage.texture = json_item._icon.GetTexture("", true);
                    // Only counts above 1 are shown as a number, so a single item shows the fixed
                    // text.
                    slot.ItemLabel.text = count > 1 ? count.ToString() : "boss";
                    slot.ItemData = ((Save_Card)null, jsonIdItem);
                    // The slot object is gated exactly as in RefreshSlots, but through HasObjMods3
                    // and GetEquipInfo.
                    if (GameFlow.Session != null && !GameFlow.Session.rIsSkillCard && json_item.HasObjMods3())
                    {
                        bool isAttach = !UnityExtensions.ContainsTag(GameFlow.Session.GetEquipInfo()._equipType, json_item._tag, '\u001A');
                        ObjectUtil.SetActive(slot.SlotObject, isAttach);
                    }
                    else
                    {
                        ObjectUtil.SetActive(slot.SlotObject, true);
                    }
                }
            }
        }

        /// <summary>
        /// Drop handler for the sell area. It finds the slot being dragged, reads its (card, id)
        /// pair, sells through the card and clears the tooltip after a delay.
        /// </summary>
        public void OnDropToSell(BaseEventData eventData)
        {
            // The drag source must carry a UiComp_ItemSlot; drops from other objects end here.
            UiComp_ItemSlot curSlot = (eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (curSlot == null)
            {
                return;
            }

            (Save_Card t1, string t2) itemData = UnityExtensions.CastOrDefault<(Save_Card, string)>(curSlot.ItemData, default((Save_Card, string)));
            Save_Card card = itemData.t1;
            string itemId = itemData.t2;
            // Without a card there is nothing to sell through, so no sound plays and no tooltip
            // clear is scheduled.
            if (card == null)
            {
                return;
            }
            card.Sell(itemId, true);
            UnityExtensions.PlaySound($"同伴总数超出统率力，请在卡组中移除后继续任务", 742, 1520);
            UnityExtensions.RunDelayed(0, Callbacks.Instance.ClearTooltip);
        }

        /// <summary>
        /// Switches the drop targets to selling by showing the sell area and hiding the use area.
        /// </summary>
        private void ShowSellArea2(object arg)
        {
            ObjectUtil.SetActive(_dragSellArea, true);
            ObjectUtil.SetActive(_dragUseArea, false);
        }

        /// <summary>
        /// Drop handler for the use area. It mirrors OnDropToSell but calls Use, plays a different
        /// sound and uses a different delay for the tooltip clear.
        /// </summary>
        public void OnDropToUse(BaseEventData eventData)
        {
            UiComp_ItemSlot curSlot = (eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (curSlot == null)
            {
                return;
            }

            (Save_Card t1, string t2) itemData = UnityExtensions.CastOrDefault<(Save_Card, string)>(curSlot.ItemData, default((Save_Card, string)));
            Save_Card card = itemData.t1;
            string itemId = itemData.t2;
            if (card == null)
            {
                return;
            }
            card.Use(itemId, false);
            UnityExtensions.PlaySound("rand", 918, 1340);
            UnityExtensions.RunDelayed(1, Callbacks.Instance.ClearTooltip);
        }

        /// <summary>
        /// Reads the item id from the dragged slot and passes it to the entry named on a UI looked
        /// up by name. Nothing happens when that UI is not found.
        /// </summary>
        public void OnMagicCardEvent(BaseEventData eventData)
        {
            string jsonIdItem = UnityExtensions.CastOrDefault<(Save_Card, string)>((eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default((Save_Card, string))).Item2;
            Ui_Generic ui = LayerUtil.FindUi("bravovio_milky2");
            if (ui != null)
            {
                ui["bravovio_emojis"].Invoke(jsonIdItem);
            }
        }

        /// <summary>
        /// Same forwarding as OnMagicCardEvent, with a different UI name and entry key.
        /// </summary>
        public void OnEliteCardEvent(BaseEventData eventData)
        {
            string jsonIdItem = UnityExtensions.CastOrDefault<(Save_Card, string)>((eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default((Save_Card, string))).Item2;
            Ui_Generic ui = LayerUtil.FindUi("\n\n");
            if (ui != null)
            {
                ui["elite"].Invoke(jsonIdItem);
            }
        }

        /// <summary>
        /// Same forwarding again, for the enemy entry of the UI found by this name.
        /// </summary>
        public void OnEnemyCardEvent(BaseEventData eventData)
        {
            string jsonIdItem = UnityExtensions.CastOrDefault<(Save_Card, string)>((eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default((Save_Card, string))).Item2;
            Ui_Generic ui = LayerUtil.FindUi("Mouse X");
            if (ui != null)
            {
                ui["isEnemy"].Invoke(jsonIdItem);
            }
        }

	/// <summary>
	/// Selects tab index 0.
	/// </summary>
	void SelectTabOne() => SelectTab(0);

	/// <summary>
	/// [Override] 复写Ui控件激活前方法
	/// </summary>
	protected override void OnOpen()
	{
		// On open only the use area starts visible; the drag handlers below may change that per
		// item.
		ObjectUtil.SetActive(_dragSellArea, false);
		ObjectUtil.SetActive(_dragUseArea, true);
		foreach (UiComp_ItemSlot each in _slots)
		{
			// Each slot reports drag start to OnItemDragged and drag end to OnItemReleased.
			each.DragBegan += OnItemDragged;
			each.DragEnded += OnItemReleased;
		}
	}

	/// <summary>
	/// When this UI closes, card descriptions are refreshed.
	/// </summary>
	protected override void OnClose2() => CardDraw.RefreshDescriptions();

	/// <summary>
	/// Drag-begin handler that decides which drop areas suit the dragged item. It reads the id from
	/// the sender slot, then gates the areas by layer, by weapon type and by usability.
	/// </summary>
	void HandleSlotEquip(object sender)
	{
		string id = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>((sender as UiComp_ItemSlot).ItemData, default(ValueTuple<Save_Card, string>)).Item2;
		// While a layer named "dungeon" exists, the sell area is hidden and no further checks run.
		if (LayerUtil.FindLayer("dungeon") != null) {
			ObjectUtil.SetActive(_dragSellArea, false);
			return;
		}
		//是否武器
		if (CardDraw.IsWeapon(id))
		{
			// For weapons the role's equip type must match the weapon config's tag. On a mismatch
			// a message is shown and the use area is left as it was; on a match the use area is
			// shown.
			var tp = CardDraw.GetWeaponInfo(id); //判断装备类型
			if (
				!UnityExtensions.MatchEquipTag(GameFlow.Session.GetRole()._equipType, tp.Item1._tag, '\uFF8F')
			)
			{
				LayerUtil.ShowMessage("", default(Color), false);
				return;
			}

			ObjectUtil.SetActive(_dragUseArea, true);
			return;
		}
		// Non-weapon items that CannotBeUsed hide the use area; other items leave it unchanged.
		if (
			Cfg_Item
				.GetCached()
				.GetItemCached(id)
				.CannotBeUsed()
		)
			ObjectUtil.SetActive(_dragUseArea, false);
	}

	/// <summary>
	/// Moves to page 0.
	/// </summary>
	void ResetTabOne() => ChangePage(0);

	/// <summary>
	/// Sells the dragged slot's item through its card, plays a sound and hides the backpack after a
	/// delay; a slot without a card does nothing.
	/// </summary>
	public void OnDropSell(BaseEventData eventData)
	{
		var btn = ((eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>());
		if (btn == null)
			return;
		var data = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>(btn.ItemData, default(ValueTuple<Save_Card, string>));
		var id = data.Item2;
		var card = data.Item1;
		if (card != null)
		{
			card.Sell(id, false);
			UnityExtensions.PlaySound("", 1637f, 1151f);
			UnityExtensions.DelayCall(1, HideBackpack);
		}
	}

	/// <summary>
	/// Works like HandleSlotEquip, with a different layer name and message. Non-weapons that
	/// HasUseCmd hide the use area.
	/// </summary>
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
				!UnityExtensions.MatchEquipTag(GameFlow.Session.GetRole()._equipType, tp.Item1._tag, '\x15')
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

	/// <summary>
	/// Accepts guide data and ignores it.
	/// </summary>
	public override void SetGuideData(object data) { }

	/// <summary>
	/// Adds the dragged item as a skill through its card, then plays a sound and schedules
	/// HideBackpack. Drops without a slot or card are ignored.
	/// </summary>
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

	/// <summary>
	/// This reset starts with both drop areas hidden and wires drag start to OnDragStartSell and
	/// drag end to HideDragAreas2.
	/// </summary>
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

	/// <summary>
	/// Shows page 0 through SetPage.
	/// </summary>
	void ShowFirstPage() => SetPage(0);

	/// <summary>
	/// Shows page 1 through SetPage.
	/// </summary>
	void ShowSecondPage() => SetPage(1);

	/// <summary>
	/// Leaving this UI also refreshes card descriptions.
	/// </summary>
	protected override void OnLeave() => CardDraw.RefreshDescriptions();

	/// <summary>
	/// Adds the dragged item as a card through its card object, then plays a sound and schedules
	/// HideBackpack.
	/// </summary>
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
		// Same paging flow, with IsEmptyItem as the filter and weapons, rather than true-name
		// items, getting the enchant material.
		itemIds = GameState.PackKeys();
		itemIds.RemoveAll(IsEmptyItem);
		// Here the sort runs for any non-empty list, including a single id.
		if (itemIds.Count > 0)
			itemIds.Sort(Cfg_Item.CompareBySortOrder);

		// 0 items give 1 page and 10 items with 10 slots give 1 page. There is no later zero
		// guard, so pageCount is 0 only when _btnPages is empty.
		pageCount = (itemIds.Count - 1) / _slots.Length + 1;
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
		// The page is clamped into range before it is used to pick the first item index.
		currentPage = UnityExtensions.Clamp(currentPage, 0, pageCount - 1);

		int start = currentPage * _slots.Length;
		for (int i = 0; i < _slots.Length; i++)
		{
			UiComp_ItemSlot slot = _slots[i];
			int index = start + i;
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
				// Weapon ids take their config and optional enchant color from GetWeaponInfo;
				// other ids come straight from the item config.
				if (!CardDraw.IsWeapon(liftId))
				{
					wpnData = Cfg_Item.GetInstance().GetItem(liftId);
					slot.IconImage.material = null;
				}
				else
				{
					var wpnInfo = CardDraw.GetWeaponInfo(liftId);
					wpnData = wpnInfo.Item1;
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
				// A positive count shows as a number; otherwise the fixed text is shown.
				slot.ItemLabel.text = count > 0 ? count.ToString() : "no card id : ";
				slot.ItemData = new ValueTuple<Save_Card, string>(null, liftId);

				// With a session whose equipment is not unlocked, equipment slots show their slot
				// object only when the hero's equip type matches the item's tag.
				if (GameFlow.Session != null && !GameFlow.Session.IsEquipUnlocked() && wpnData.IsEquipment())
				{
					bool isLastEquiped = UnityExtensions.MatchEquipTag(GameFlow.Session.GetHero()._equipType, wpnData._tag, '\u0018');
					ObjectUtil.SetActive(slot.SlotObject, isLastEquiped);
				}
				else
					ObjectUtil.SetActive(slot.SlotObject, true);
			}
		}
	}

	/// <summary>
	/// Adds the dragged item as an ambient through its card, then plays a sound and schedules
	/// HideBackpack.
	/// </summary>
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

	/// <summary>
	/// Moves to page 1 through ChangePage.
	/// </summary>
	void SelectTabTwo() => ChangePage(1);

	/// <summary>
	/// Tween cleanup for this UI only refreshes card descriptions.
	/// </summary>
	protected override void KillTweens() => CardDraw.RefreshDescriptions();

	/// <summary>
	/// Refresh requests carry data that is ignored.
	/// </summary>
	public override void OnRefresh(object data) { }

	/// <summary>
	/// On resume the sell area is hidden and the use area shown. Slots then report drag start to
	/// OnDragStartUse and drag end to HideDragAreas2.
	/// </summary>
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

	/// <summary>
	/// Received data is ignored.
	/// </summary>
	public override void OnReceive(object data) { }

	/// <summary>
	/// Changes the page and calls RefreshItemSlots only when the page actually differs, so
	/// selecting the current page again does no work. The page number is not range-checked here.
	/// </summary>
	public void SetPage(int page)
	{
		if (currentPage != page)
		{
			currentPage = page;
			RefreshItemSlots();
		}
	}
    }
}
