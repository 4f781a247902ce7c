/*
 * Shows the pack as pages of item slots and handles dragging items onto a sell area or a use/equip
 * area. refresh rebuilds the current page from the pack keys and stores a (card, key) tuple in
 * each slot's ItemData. The drop handlers read that tuple back from the dragged slot. Drag start
 * shows one drop area, chosen by whether the trade UI is open, whether the key is an equipment key
 * and whether the item has a use command; drag end hides both. Page buttons set currentPage and
 * call refresh, and Start opens page 0.
 */
using System;
using System.Collections.Generic;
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

	/// <summary>
	/// Page buttons; their count also caps how many pages can be reached, so items past the last
	/// button's page are never shown.
	/// </summary>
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

	/// <summary>
	/// Starts at -1 so that the ui_btnPage(0) call from Start differs from it and runs the first
	/// refresh.
	/// </summary>
	private int currentPage = -1;
	#endregion

	#region 方法

	// Relics are not shown in the pack (they have their own screen), so they take no slot.
	bool IsRelic(string key)
	{
		// Equipment keys are reduced to their base item id before the lookup, so an enchanted copy
		// of a relic is also filtered out.
		return Cfg_Item.Inst.FindItem(CardDraw.IsItemKey(key) ? CardDraw.GetItemId(key) : key).rIsRelic;
	}

	void OnSlotDeselect(object sender)
	{
		ObjectUtil.SetActive(_dragSellArea, false);
		ObjectUtil.SetActive(_dragUseArea, false);
	}

	#endregion

        /// <summary>
        /// Both drop areas start hidden, and every slot shows or hides them through its drag
        /// events.
        /// </summary>
        protected override void OnSetupBase() {
            ObjectUtil.SetActive(this._dragSellArea, false);
            ObjectUtil.SetActive(this._dragUseArea, false);
            foreach (var item in _slots) {
                item["onDragStart"] += ShowDragTargets;
                item["onDragEnd"] += OnSlotDeselect;
            }
        }

        /// <summary>
        /// The trade check comes first, so while trading only selling is offered, even for usable
        /// or equippable items.
        /// </summary>
        void ShowDragTargets(object sender)
        {
            string itemKey = UnityExtensions.CastTo<(Save_Card, string)>((sender as UiComp_ItemSlot).ItemData, default((Save_Card, string))).Item2;
            if (LayerUtil.GetUi("ui_trade") != null)
            {
                _dragSellArea.SetActive(true);
                return;
            }
            if (CardDraw.IsItemKey(itemKey))
            {
                (Json_Item masterCfg, int idLast, Json_TrueName tagCfg, string tagName, Json_TrueName idCfg) equip = CardDraw.ParseItemKey(itemKey);
                // An equipment key counts as equippable when its tag shares a space-separated
                // token with the character's equip types; otherwise a message is shown and no area
                // appears.
                if (!UnityExtensions.ContainsAnyToken(GameFlow.Session.rObjCfg._equipType, equip.masterCfg._tag, ' '))
                {
                    LayerUtil.ShowMessage("该角色无法装备", default(Color), true);
                    return;
                }
                _dragUseArea.SetActive(true);
                return;
            }
            if (Cfg_Item.Inst.FindItem(itemKey).rHasUseCmd)
            {
                _dragUseArea.SetActive(true);
            }
        }

        private void RefreshDescriptions()
        {
            CardDraw.RefreshDescriptions();
        }

        public override void refresh()
        {
            itemIds = GameState.PackKeys();
            // Relics are removed before paging, so they take no slot and do not count toward the
            // page total.
            itemIds.RemoveAll(IsRelic);
            if (itemIds.Count > 0)
            {
                itemIds.Sort(Cfg_Item.CompareBySortOrder);
            }
            // Ceiling division: 25 items with 10 slots gives 24/10+1 = 3 pages. An empty pack
            // gives -1/10+1 = 1, because C# division truncates toward zero.
            pageCount = (itemIds.Count - 1) / _slots.Length + 1;
            pageCount = UnityExtensions.Min(pageCount, _btnPages.Length);
            // A single page needs no buttons, so the count becomes 0 and every page button is
            // hidden.
            if (pageCount == 1)
            {
                pageCount = 0;
            }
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
            for (int i = 0; i < pageCount; i++)
            {
                Image btn = _btnPages[i];
                // The highlight uses currentPage before the clamp below, so an out-of-range page
                // leaves every button in the not-shown style.
                if (i != currentPage)
                {
                    btn.color = _colorPageNotShow;
                    btn.rectTransform.sizeDelta = new Vector2(96f, 64f);
                }
                else
                {
                    btn.color = Color.white;
                    btn.rectTransform.sizeDelta = new Vector2(112f, 64f);
                }
            }
            // With pageCount 0 the range is [0,0], so an empty or single-page pack always shows
            // page 0.
            currentPage = UnityExtensions.Clamp(currentPage, 0, UnityExtensions.Max(pageCount - 1, 0));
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
                    // Clearing ItemData makes the drop handlers read a default tuple from empty
                    // slots.
                    slot.ItemData = null;
                    slot.IconImage.material = null;
                }
                else
                {
                    ObjectUtil.SetActive(slot.IconImage.gameObject, true);
                    ObjectUtil.SetActive(slot.ItemLabel.gameObject, true);
                    string itemKey = itemIds[index];
                    Json_Item json = null;
                    if (!CardDraw.IsItemKey(itemKey))
                    {
                        json = Cfg_Item.Inst.FindItem(itemKey);
                        slot.IconImage.material = null;
                    }
                    else
                    {
                        var parsed = CardDraw.ParseItemKey(itemKey);
                        json = parsed.Item1;
                        if (parsed.Item3 != null)
                        {
                            // Enchanted equipment gets the enchant material that matches its tag's
                            // colour. Plain items and untagged equipment have the material reset,
                            // because slots are reused across pages.
                            slot.IconImage.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Inst._color._enchant, parsed.Item3._color, null);
                        }
                        else
                        {
                            slot.IconImage.material = null;
                        }
                    }
                    int count = GameState.GetPackCount(itemKey);
                    slot.IconImage.texture = UnityExtensions.GetTexture(json._icon, "tex/items/", false);
                    slot.ItemLabel.text = count > 1 ? count.ToString() : "";
                    // The card part is always null for pack entries. ui_onEquipRemove ignores null
                    // cards, so it only acts on slots filled with a card.
                    slot.ItemData = new ValueTuple<Save_Card, string>(null, itemKey);
                    if (GameFlow.Session != null && !GameFlow.Session.rIsSkillCard && json.rIsEquip)
                    {
                        // SlotObject is active only for equipment whose tag shares no token with
                        // the character's equip types, and only when a session exists and it is
                        // not a skill card.
                        bool show = !UnityExtensions.ContainsAnyToken(GameFlow.Session.rObjCfg._equipType, json._tag, ' ');
                        ObjectUtil.SetActive(slot.SlotObject, show);
                    }
                    else
                    {
                        ObjectUtil.SetActive(slot.SlotObject, false);
                    }
                }
            }
        }

        public void ui_onItemDropSell(BaseEventData _evd)
        {
            string itemKey = UnityExtensions.CastTo<ValueTuple<Save_Card, string>>((_evd as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default(ValueTuple<Save_Card, string>)).Item2;
            Ui_Generic ui = LayerUtil.GetUi("ui_trade");
            if (ui != null)
            {
                ui["onSellItem"].Invoke(itemKey);
            }
        }

        public void ui_onItemUseOrEquip(BaseEventData data) {
            var pointer = data as PointerEventData;
            string itemKey = UnityExtensions.CastTo(pointer.pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default((Save_Card, string))).Item2;
            if( CardDraw.IsItemKey(itemKey) ) {
                var tuple = CardDraw.ParseItemKey(itemKey);
                if( !UnityExtensions.ContainsAnyToken(GameFlow.Session.rObjCfg._equipType, tuple.Item1._tag, ' ') ) {
                    return;
                }
                // With three or more equips, a new piece is accepted only if an equip already
                // matches the first token of its tag.
                if( GameFlow.Session._equips != null && GameFlow.Session._equips.Count >= 3
                    && !GameFlow.Session.rHasEquip(UnityExtensions.SubstringBefore(tuple.Item1._tag, ' ')) ) {
                    return;
                }

                GameFlow.Session.equip(itemKey, false);
                // Refreshes every open UI, because equipping changes both the pack and the
                // character display.
                LayerUtil.RefreshUi("");
                UnityExtensions.PlaySound("bag", -1f, 1f);
                return; // 穿戴装备
            }

            Json_Item itemInfo = Cfg_Item.Inst.FindItem(itemKey);
            if( !itemInfo.rHasUseCmd ) {
                return;
            }
            // The item is consumed, and the effect spawned, only when its commands run
            // successfully. Items that are not one-shot stay in the pack.
            if( AudioPlayer.RunCmds(itemInfo._useCmd, true) ) {
                if( itemInfo.r1Shot ) {
                    GameState.AddPack(itemKey, -1);
                }

                Game_Fx fx = UnityExtensions.Spawn<Game_Fx>(_fxUseItem.loaded);
                fx.Init(null);
                var pos = Camera.main.ScreenToWorldPoint(pointer.position);
                // The effect takes the pointer's world position but keeps this UI's depth, so it
                // is drawn in the UI plane.
                pos.z = transform.position.z;
                fx.transform.position = pos;
            }
            LayerUtil.RefreshUi("");
        }

		public void ui_onEquipRemove(UnityEngine.EventSystems.BaseEventData _data)
		{
			UiComp_ItemSlot slot = (_data as UnityEngine.EventSystems.PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
			if (slot == null)
			{
				return;
			}
			var (card, itemKey) = UnityExtensions.CastTo(slot.ItemData, default((Save_Card, string)));
			if (card == null)
			{
				return;
			}
			card.unequip(itemKey, false);
			UnityExtensions.PlaySound("bag", -1f, 1f);
			// Descriptions are refreshed through DelayFrames with a count of 0 rather than
			// directly after unequip.
			UnityExtensions.DelayFrames(0, RefreshDescriptions);
		}

		void Start()
		{
			ui_btnPage(0);
		}

		public void ui_btnPage(int _index)
		{
			// Clicking the page that is already shown does nothing. Use refresh to redraw the same
			// page.
			if (currentPage != _index)
			{
				currentPage = _index;
				refresh();
			}
		}
}
}
