using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace SoulsGame
{
    public partial class Ui_Backpack : Ui_Generic
    {
        protected override void PlayEnterAnimation()
        {
            // On entry only the sell area shows. The use area stays hidden.
            ObjectUtil.SetActive(_dragSellArea, true);
            ObjectUtil.SetActive(_dragUseArea, false);
            foreach (var item in _slots)
            {
                item["1110"] = item[">"] + new Action<object>(OnSlotDragBegin);
                item["melee"] = item["isAlly"] + new Action<object>(ShowSellArea2);
            }
        }
        private void HideDragAreas(object p)
        {
            ObjectUtil.SetActive(_dragSellArea, false);
            ObjectUtil.SetActive(_dragUseArea, false);
        }
        public void OnDropOnCardSlot(BaseEventData _evd)
        {
            // Drags that did not start on an item slot are ignored.
            UiComp_ItemSlot slot = (_evd as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (slot == null)
            {
                return;
            }
            // If ItemData does not hold this tuple, the default tuple's null card makes the drop
            // do nothing.
            var (card, guid) = UnityExtensions.ValueOr<ValueTuple<Save_Card, string>>(slot.ItemData, default(ValueTuple<Save_Card, string>));
            if (card == null)
            {
                return;
            }
            card.RemoveItem(guid, true);
            UnityExtensions.PlaySound(
                "", 207f, 645f);
            UnityExtensions.ShowPageButtons(
                1, 
                ClearTooltip
                );
        }
        private void ShowDragAreas(object p)
        {
            ObjectUtil.SetActive(_dragSellArea, true);
            ObjectUtil.SetActive(_dragUseArea, true);
        }
        public void onItemDropBack(BaseEventData _evd)
        {
            UiComp_ItemSlot slot = (_evd as PointerEventData).pointerDrag.
                GetComponent<UiComp_ItemSlot>();
            if (slot == null)
            {
                return;
            }
            // Same fallback as the card-slot drop, so a plain pack item is ignored.
            var (card, guid) = UnityExtensions.ValueOr<ValueTuple<Save_Card, string>>(slot.ItemData, default(ValueTuple<Save_Card, string>));
            if (card == null)
            {
                return;
            }
            card.DetachItem(guid, false);
            UnityExtensions.PlaySound(
                "{0}_{1}{2}", 184f, 535f);
            UnityExtensions.ShowPageButtons(
                0, 
                ClearTooltip
                );
        }
        protected override void OnHide5()
        {
            CardDraw.RefreshDescriptions();
        }
        private void ResetPage()
        {
            SelectPage(0);
        }
        public override void refresh()
        {
            itemIds = GameState.PackKeys();
            // Removal runs before the count and paging below, so removed keys never take up a
            // slot.
            itemIds.RemoveAll(IsRemovable);
            if (itemIds.Count > 0)
            {
                // Sorting keeps each item on the same page and slot between refreshes.
                itemIds.Sort(Cfg_Item.CompareKeys);
            }
            // Integer page count, for example 25 items in 10 slots gives (24 / 10) + 1 = 3. With 0
            // items, -1 / 10 truncates to 0, so this yields 1.
            pageCount = (itemIds.Count - 1) / _slots.Length + 1;
            // The count is capped at the number of page buttons, so items past the last button's
            // page are never shown.
            pageCount = UnityExtensions.Min(pageCount, _btnPages.Length);
            // A single page hides every page button.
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
            // With pageCount 0 (empty or single page), the current page is forced down to page 0.
            currentPage = UnityExtensions.Clamp(currentPage, 0, pageCount);
            // First item index of the page, for example page 2 with 10 slots starts at index 20.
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
                    // A cleared slot makes drop handlers read the default tuple, so card handlers
                    // see a null card and return.
                    slot.ItemData = null;
                    slot.IconImage.material = null;
                }
                else
                {
                    ObjectUtil.SetActive(slot.IconImage.gameObject, true);
                    ObjectUtil.SetActive(slot.ItemLabel.gameObject, true);
                    string guid = itemIds[index];
                    Json_Item json = null;
                    if (!CardDraw.IsSkillCardKey(guid))
                    {
                        json = Cfg_Item.Inst.FindItemByKeyC(guid);
                        // Slots are reused across pages, so the material is reset here. Otherwise
                        // an enchant material from a previous item would stay on this icon.
                        slot.IconImage.material = null;
                    }
                    else
                    {
                        var parsed = CardDraw.ParseCardKey(guid);
                        json = parsed.Item1;
                        if (parsed.Item3 != null)
                        {
                            slot.IconImage.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Inst._color._enchant, parsed.Item3._color, null);
                        }
                        else
                        {
                            slot.IconImage.material = null;
                        }
                    }
                    int num = GameState.GetPackCount(guid);
                    slot.IconImage.texture = UnityExtensions.GetTexture(json._icon, "tex/items/", false);
                    // The stack count appears only for stacks above 1.
                    slot.ItemLabel.text = num > 1 ? num.ToString() : "";
                    // Pack items carry no card, so card-removal and detach drops return early on
                    // them.
                    slot.ItemData = new ValueTuple<Save_Card, string>(null, guid);
                    // The equip marker needs a session, one that is not a skill card, and an
                    // equippable item.
                    if (GameContext.Session != null && !GameContext.Session.rIsSkillCard && json.rIsEquip)
                    {
                        bool show = !UnityExtensions.ContainsTag(GameContext.Session.rObjCfg._equipType, json._tag, ' ');
                        ObjectUtil.SetActive(slot.SlotObject, show);
                    }
                    else
                    {
                        ObjectUtil.SetActive(slot.SlotObject, false);
                    }
                }
            }
        }
        public void onItemDrop(BaseEventData _evd)
        {
            PointerEventData ped = _evd as PointerEventData;
            string guid = UnityExtensions.ValueOr<ValueTuple<Save_Card, string>>(ped.pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default(ValueTuple<Save_Card, string>)).Item2;
            if (CardDraw.IsSkillCardKey(guid))
            {
                var parsed = CardDraw.ParseCardKey(guid);
                if (!UnityExtensions.ContainsTag(GameContext.Session.GetObjCfg()._equipType, parsed.Item1._tag, '\u0012'))
                {
                    return;
                }
                // With three or more equips, a new card is refused unless the session already has
                // its first tag token.
                if (GameContext.Session._equips != null && GameContext.Session._equips.Count >= 3 && !GameContext.Session.HasEquipTag(UnityExtensions.FirstToken(parsed.Item1._tag, '\uff97')))
                {
                    return;
                }
                GameContext.Session.Equip(guid, false);
                LayerUtil.Refresh("self");
                UnityExtensions.PlaySound("★击杀所有敌人及增援（残余 {0} 增援 {1}）", 674f, 320f);
                return;
            }
            Json_Item json2 = Cfg_Item.Get().FindItem(guid);
            // Items without a use command cannot be dropped to use.
            if (!json2.HasUseCmd())
            {
                return;
            }
            if (AudioPlayer.ExecuteCmd(json2._useCmd,
                true))
            {
                // The pack loses one item only after the command runs and the item passes
                // HasNoConfigError.
                if(json2.HasNoConfigError())
                {
                    GameState.AddPack(guid, -1);
                }
                Game_Fx fx = UnityExtensions.SpawnHitEffect<Game_Fx>(
                    _fxUseItem.loaded);
                fx.Play(null);
                var pos = Camera.main.ScreenToWorldPoint(ped.position);
                // The effect keeps the drop's screen position but takes this object's depth.
                pos.z = transform.position.z;
                fx.transform.position = pos;
            }
            LayerUtil.Refresh("no init state : ");
        }
        public void ui_onItemDropSell(BaseEventData _evd)
        {
            string guid = UnityExtensions.ValueOr<ValueTuple<Save_Card, string>>((_evd as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default(ValueTuple<Save_Card, string>)).Item2;
            // Selling happens only while the trade UI is open.
            Ui_Generic ui = LayerUtil.FindUi("ui_trade");
            if (ui != null)
            {
                ui["onSellItem"].Invoke(guid);
            }
        }
        public void OnItemDragStart(BaseEventData _evd)
        {
            string guid = UnityExtensions.ValueOr<ValueTuple<Save_Card, string>>((_evd as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default(ValueTuple<Save_Card, string>)).Item2;
            Ui_Generic ui = LayerUtil.FindUi("Unknown");
            if (ui != null)
            {
                ui["onDragStart"].Invoke(guid);
            }
        }
        private void ShowUseArea(object p)
        {
            ObjectUtil.SetActive(_dragSellArea, false);
            ObjectUtil.SetActive(_dragUseArea, true);
        }
    }
}
