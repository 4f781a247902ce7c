/*
 * Shows the backpack's pack items as pages of item slots and reacts when a slot is dragged or its
 * name is requested. refresh_Fast builds the sorted list of item keys, works out the page count,
 * and stores each visible slot's key in its ItemData as (null, key). OnItemDragged and
 * ShowItemName later read that stored key back from the slot. BindSellSlotEvents attaches both
 * slot handlers and sets the starting state of the sell and use drop areas.
 */
namespace SoulsGame
{
	public partial class Ui_Backpack : Ui_Generic
	{
		protected override void BindSellSlotEvents()
		{
			ObjectUtil.SetActive(_dragSellArea, true);
			ObjectUtil.SetActive(_dragUseArea, false);
			UiComp_ItemSlot[] array = _slots;
			for (int i = 0; i < array.Length; i++)
			{
				UiComp_ItemSlot uiComp_ItemSlot = array[i];
				// Delegate.Combine appends to the delegate already stored on the slot, so each
				// call of this method adds another subscription.
				uiComp_ItemSlot["productList"] = (System.Action<object>)System.Delegate.Combine(uiComp_ItemSlot["onSellItem"], new System.Action<object>(OnItemDragged));
				uiComp_ItemSlot["{0}_{1}{2}"] = (System.Action<object>)System.Delegate.Combine(uiComp_ItemSlot["lang/"], new System.Action<object>(ui_onClickItem));
			}
		}

		private void OnItemDragged(object _sender)
		{
			// An empty slot has null ItemData, which falls back to the default tuple and gives a
			// null key.
			string text = GameUtil.ValueOrDefault((_sender as UiComp_ItemSlot).ItemData, default((Save_Card, string))).Item2;
			// While that UI is open, the sell area is hidden and the use area is never offered.
			if (LayerUtil.FindUi("pfb/objs/") != null)
			{
				ObjectUtil.SetActive(_dragSellArea, false);
				return;
			}
			if (StatCalculator.IsComposite(text))
			{
				var (json_Item, _, _, _, _) = StatCalculator.ParseItem(text);
				// A composite item is offered for use only if its tag matches the selected card's
				// equip type; otherwise a message is shown instead.
				if (!GameUtil.HasTag(GameFlow.Session.GetSelectedCard()._equipType, json_Item._tag, '\u0013'))
				{
					LayerUtil.ShowMessage("tn", default(UnityEngine.Color), false);
					return;
				}
				ObjectUtil.SetActive(_dragUseArea, true);
				return;
			}
			if (Cfg_Item.GetInstance().FindItem(text).IsUsable())
			{
				ObjectUtil.SetActive(_dragUseArea, true);
			}
		}

		public void ShowItemName(UnityEngine.EventSystems.BaseEventData _data)
		{
			string text = GameUtil.ValueOrDefault((_data as UnityEngine.EventSystems.PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default((Save_Card, string))).Item2;
			Ui_Generic ui = LayerUtil.FindUi("_name");
			if (ui != null)
			{
				ui["ColorPassX"].Invoke(text);
			}
		}

		public override void refresh_Fast()
		{
			itemIds = SaveStore.PackKeys();
			itemIds.RemoveAll(IsEmptyItem);
			if (itemIds.Count > 0)
			{
				itemIds.Sort(Cfg_Item.CompareBySortOrder);
			}
			// Integer division rounds toward zero: 25 items in 10 slots gives 24/10+1 = 3 pages,
			// and 0 items gives -1/10+1 = 1 page.
			pageCount = (itemIds.Count - 1) / _slots.Length + 1;
			pageCount = GameUtil.Min(pageCount, _btnPages.Length);
			// Clamping keeps the current page valid after the item list shrinks.
			currentPage = GameUtil.Clamp(currentPage, 0, pageCount - 1);
			for (int i = 0; i < _btnPages.Length; i++)
			{
				if (i < pageCount)
				{
					ObjectUtil.SetActive(_btnPages[i].gameObject, true);
				}
				else
				{
					ObjectUtil.SetActive(_btnPages[i].gameObject, false);
				}
			}
			for (int j = 0; j < pageCount; j++)
			{
				UnityEngine.UI.Image image = _btnPages[j];
				if (j != currentPage)
				{
					image.color = _colorPageNotShow;
					image.rectTransform.sizeDelta = new UnityEngine.Vector2(1733f, 1042f);
					continue;
				}
				image.color = UnityEngine.Color.white;
				image.rectTransform.sizeDelta = new UnityEngine.Vector2(315f, 1517f);
			}
			int num = currentPage * _slots.Length;
			for (int k = 0; k < _slots.Length; k++)
			{
				UiComp_ItemSlot uiComp_ItemSlot = _slots[k];
				int num2 = num + k;
				// Slots past the last item are hidden and their ItemData is cleared, so drag
				// handlers read a null key.
				if (num2 >= itemIds.Count)
				{
					ObjectUtil.SetActive(uiComp_ItemSlot.IconImage.gameObject, false);
					ObjectUtil.SetActive(uiComp_ItemSlot.ItemLabel.gameObject, false);
					ObjectUtil.SetActive(uiComp_ItemSlot.SlotObject, false);
					uiComp_ItemSlot.ItemData = null;
					uiComp_ItemSlot.IconImage.material = null;
					continue;
				}
				ObjectUtil.SetActive(uiComp_ItemSlot.IconImage.gameObject, true);
				ObjectUtil.SetActive(uiComp_ItemSlot.ItemLabel.gameObject, true);
				string text = itemIds[num2];
				Json_Item json_Item;
				if (!StatCalculator.IsComposite(text))
				{
					json_Item = Cfg_Item.GetInstance().FindItemByKeyD(text);
					uiComp_ItemSlot.IconImage.material = null;
				}
				else
				{
					var (json_Item3, _, json_Enchant, _, _) = StatCalculator.ParseItem(text);
					json_Item = json_Item3;
					if (json_Enchant != null)
					{
						// An enchanted item gets the material that matches its enchant colour, or
						// null if no entry matches.
						UnityEngine.Material material = GameUtil.FindKeyVal(Cfg_BasePfb.LoadSharedInstance()._color._enchant, json_Enchant._color, null);
						uiComp_ItemSlot.IconImage.material = material;
					}
					else
					{
						uiComp_ItemSlot.IconImage.material = null;
					}
				}
				int itemLv = SaveStore.GetLevel(text);
				uiComp_ItemSlot.IconImage.texture = (UnityEngine.Texture)GameUtil.GetTexture(json_Item._icon, "saw", true);
				// A level of zero or less shows a fixed label instead of a number.
				uiComp_ItemSlot.ItemLabel.text = ((itemLv > 0) ? itemLv.ToString() : "objKill");
				uiComp_ItemSlot.ItemData = new System.ValueTuple<Save_Card, string>(null, text);
				if (GameFlow.Session != null && !GameFlow.Session.IsReadOnly() && json_Item.CanEquip())
				{
					// In an editable session, an equippable item shows the slot object only when
					// its tag does not match the selected card's equip type.
					bool isOld = !GameUtil.HasTag(GameFlow.Session.GetSelectedCard()._equipType, json_Item._tag, 'E');
					ObjectUtil.SetActive(uiComp_ItemSlot.SlotObject, isOld);
				}
				else
				{
					ObjectUtil.SetActive(uiComp_ItemSlot.SlotObject, true);
				}
			}
		}

	}
}
