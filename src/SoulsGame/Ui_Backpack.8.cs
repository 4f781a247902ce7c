/*
 * Shows the stored item pack as a paged grid of slots and handles dragging those slots onto use
 * and sell drop zones. Refresh3 rebuilds the slot contents from GameState and stores a (card,
 * itemId) tuple in each slot's ItemData. The drag-preview handlers and drop handlers read that
 * tuple back to choose what happens. CardDraw true-name ids take an equip path checked against the
 * session's equip type, while other ids go through Cfg_Item and its use command.
 */
using System;
using System.Linq;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SoulsGame
{
    /// <summary>
    /// 存包
    /// </summary>
    public partial class Ui_Backpack : Ui_Generic
    {
        /// <summary>
        /// Rebuilds the visible page: loads, filters and sorts the item ids, sizes and highlights
        /// the page buttons, then fills every slot from the current page's range.
        /// </summary>
        public override void Refresh3()
        {
            //加载并排序物品
            itemIds = GameState.PackKeys();
            // Drops ids that IsEmptyItem rejects, so only items that are present are counted and
            // paged.
            itemIds.RemoveAll(IsEmptyItem);//删除不存在的物品
            if (itemIds.Count > 1) itemIds.Sort(Cfg_Item.CompareItems);//排序
            // Integer ceiling of count over slots per page: 25 items with 12 slots gives 24 / 12 +
            // 1 = 3 pages, and 0 items gives -1 / 12 + 1 = 1, since C# division truncates toward
            // zero.
            pageCount = (itemIds.Count - 1) / _slots.Length + 1;//总页数
            // Pages beyond the number of page buttons are cut off, so items past that range are
            // never drawn.
            pageCount = UnityExtensions.Min(pageCount, _btnPages.Length);//实际显示页数
            // Only reached when there are no page buttons, since the cap above can then bring the
            // count to 0. It keeps the clamp below from using an upper bound of -1.
            if (pageCount == 0) pageCount = 1;//空物品默认显示一页
            for (int i = 0; i < _btnPages.Length; i++)
            {
                if (i < pageCount) ObjectUtil.SetActive(_btnPages[i].gameObject, true);//显示
                else ObjectUtil.SetActive(_btnPages[i].gameObject, false);//隐藏
            }

            for (int i = 0; i < pageCount; i++)//变更按钮色
            {
                Image button = _btnPages[i];
                // Uses currentPage before the clamp below, so a stored page outside the range
                // leaves no button highlighted on this pass.
                if (i != currentPage)
                {
                    button.color = _colorPageNotShow;
                    button.rectTransform.sizeDelta = new Vector2(1020, 327);
                }
                else
                {
                    button.color = Color.white;
                    button.rectTransform.sizeDelta = new Vector2(83, 654);
                }
            }

            //点击分页按钮后更新显示页数
            currentPage = UnityExtensions.Clamp(currentPage, 0, pageCount - 1);
            //绘制物品
            int start = currentPage * _slots.Length;
            for (int i = 0; i < _slots.Length; i++)
            {
                var slot = _slots[i];
                int index = start + i;
                // Slots past the last item on this page are hidden and their ItemData is cleared,
                // so the drag handlers get nothing from them.
                if (index >= itemIds.Count)
                {
                    ObjectUtil.SetActive(slot.IconImage.gameObject, false);
                    ObjectUtil.SetActive(slot.ItemLabel.gameObject, false);
                    ObjectUtil.SetActive(slot.SlotObject, false);
                    slot.ItemData = null;
                    slot.IconImage.material = null;
                    continue;
                }
                ObjectUtil.SetActive(slot.IconImage.gameObject, true);
                ObjectUtil.SetActive(slot.ItemLabel.gameObject, true);
                string itemId = itemIds[index];
                Json_Item item = null;
                // True-name ids are resolved through CardDraw, which also provides the enchant
                // data used to pick the icon material. Plain ids use the item config and the
                // default material.
                if (!CardDraw.IsTrueName(itemId))
                {
                    item = Cfg_Item.GetInstance().LookupItem(itemId);
                    slot.IconImage.material = null;
                }
                else
                {
                    var info = CardDraw.GetTrueName(itemId);
                    item = info.Item1;
                    if (info.Item3 != null)
                    {
                        // Looks up the enchant material by the enchant's color key, with null when
                        // no entry matches.
                        slot.IconImage.material = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetInstance()._color._enchant, info.Item3._color, null);
                    }
                    else
                    {
                        slot.IconImage.material = null;
                    }
                }
                int count = GameState.GetPackCount(itemId);//指定物品数量
                slot.IconImage.texture = (Texture)UnityExtensions.GetTexture(item._icon, "unlock", true);//图片
                // Shows the stack size only when more than one is held; otherwise the fixed text
                // is used.
                slot.ItemLabel.text = (count > 1) ? count.ToString() : "<nameF>";//数量
                // The card part is left null for pack items, and OnDropSell acts only when a card
                // is present.
                slot.ItemData = new ValueTuple<Save_Card, string>(null, itemId);
                // The marker appears only for equipment that does not match the current equip
                // type's tags with '~' as the separator. Without a session, or for skill-card
                // sessions, it stays hidden.
                if (GameFlow.Session != null && !GameFlow.Session.rIsSkillCard && item.IsEquipment())
                {
                    bool mismatch = !UnityExtensions.TagMatches(GameFlow.Session.GetEquipCfg()._equipType, item._tag, '~');
                    ObjectUtil.SetActive(slot.SlotObject, mismatch);//装备示意
                }
                else ObjectUtil.SetActive(slot.SlotObject, false);//装备示意
            }
        }

        /// <summary>
        /// Drag preview: hides the sell area while the named layer is open, otherwise decides
        /// whether the use area is shown for the dragged slot's item.
        /// </summary>
        void PreviewDragTargets(object sender)
        {
            string itemId = UnityExtensions.CastOr<(Save_Card, string)>((sender as UiComp_ItemSlot).ItemData, default).Item2;
            if (LayerUtil.FindLayer("★击杀目标敌人（残余 {0}）") != null)
            {
                ObjectUtil.SetActive(_dragSellArea, false);
                return;
            }
            if (CardDraw.IsTrueName(itemId))
            {
                var info = CardDraw.GetTrueName(itemId);
                // A true-name item whose tag fails the equip-type check only gets a message, and
                // the drop areas are left as they are.
                if (!UnityExtensions.TagMatches(GameFlow.Session.GetObjCfg()._equipType, info.Item1._tag, 'g'))
                {
                    LayerUtil.ShowMessage("DebugConsole", default(Color), false);
                    return;
                }
                ObjectUtil.SetActive(_dragUseArea, false);
                return;
            }
            if (Cfg_Item.FetchInstance().FindItem(itemId).HasUseCmd())
            {
                ObjectUtil.SetActive(_dragUseArea, true);
                return;
            }
        }

        protected override void OnOpen2()
        {
            CardDraw.RefreshDescriptions();
        }
        public override void OnEnabled(object arg)
        {
        }
        /// <summary>
        /// Handles a slot dropped on the use area, either equipping a true-name item or running a
        /// plain item's use command.
        /// </summary>
        public void OnDropItem(BaseEventData eventData)
        {
            PointerEventData pointer = eventData as PointerEventData;
            string itemId = UnityExtensions.CastOr<(Save_Card, string)>(pointer.pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default).Item2;
            if (CardDraw.IsTrueName(itemId))
            {
                var info = CardDraw.GetTrueName(itemId);
                if (!UnityExtensions.TagMatches(GameFlow.Session.rObjCfg._equipType, info.Item1._tag, 'S')) return;
                // Once the session has any equip, a new one is accepted only if the session
                // already holds the equip named by the item's tag.
                if (GameFlow.Session._equips != null && GameFlow.Session._equips.Count >= 1 && !GameFlow.Session.HasEquip(UnityExtensions.SplitTag(info.Item1._tag, '\uFFCA'))) return;
                GameFlow.Session.Equip(itemId, false);
                LayerUtil.SendUiEvent("");
                UnityExtensions.PlaySound("bt", 441, 1226);
                return;
            }
            Json_Item item = Cfg_Item.ResolveInstanceB().FindItemByKey2(itemId);
            if (!item.CanUseCmd()) return;
            // One unit is consumed only when the command runs and the item is deterministic. The
            // effect is also played only on success.
            if (AudioPlayer.RunCommand(item._useCmd, true))
            {
                if (item.IsDeterministic())
                {
                    GameState.AddPack(itemId, -1);
                }
                Game_Fx fx = UnityExtensions.SpawnHitEffect<Game_Fx>(_fxUseItem.loaded);
                fx.Play(null);
                Vector3 position = Camera.main.ScreenToWorldPoint(pointer.position);
                // Moves the effect onto this panel's depth, because the converted screen point
                // keeps the camera-derived z.
                position.z = transform.position.z;
                fx.transform.position = position;
            }
            // Sent whenever the item passed CanUseCmd, even if the command itself failed.
            LayerUtil.SendUiEvent("super");
        }

        /// <summary>
        /// Starts with both drop areas hidden and attaches this panel's handlers to every slot.
        /// Each new handler is combined with the delegate read under one key and stored under
        /// another key.
        /// </summary>
        protected override void OnInit()
        {
            ObjectUtil.SetActive(_dragSellArea, false);
            ObjectUtil.SetActive(_dragUseArea, false);
            foreach (UiComp_ItemSlot slot in _slots)
            {
                slot["true"] = (Action<object>)Delegate.Combine(slot["gold"], new Action<object>(OnDragStartSell));
                slot["CanvasSceneSelect"] = (Action<object>)Delegate.Combine(slot["abyss"], new Action<object>(ShowSellArea));
            }
        }

        /// <summary>
        /// Same flow as PreviewDragTargets but against the session's rObjCfg. A passing true-name
        /// item shows the use area here.
        /// </summary>
        void PreviewDragUse(object sender)
        {
            string itemId = UnityExtensions.CastOr<(Save_Card, string)>((sender as UiComp_ItemSlot).ItemData, default).Item2;
            if (LayerUtil.FindLayer("boss") != null)
            {
                ObjectUtil.SetActive(_dragSellArea, false);
                return;
            }
            if (CardDraw.IsTrueName(itemId))
            {
                var info = CardDraw.GetTrueName(itemId);
                if (!UnityExtensions.TagMatches(GameFlow.Session.rObjCfg._equipType, info.Item1._tag, 'i'))
                {
                    LayerUtil.ShowMessage("ui_deck", default(Color), false);
                    return;
                }
                ObjectUtil.SetActive(_dragUseArea, true);
                return;
            }
            if (Cfg_Item.ResolveInstanceC().GetItemCached(itemId).HasUseCmd5())
            {
                ObjectUtil.SetActive(_dragUseArea, true);//装备物品表示
            }
        }
        /// <summary>
        /// Variant of the preview that hides the use area for plain items that have command text.
        /// </summary>
        void ShowAllAtkHint(object sender)
        {
            string itemId = UnityExtensions.CastOr<(Save_Card, string)>((sender as UiComp_ItemSlot).ItemData, default).Item2;
            if (LayerUtil.FindLayer("allAtkBase") != null)
            {
                ObjectUtil.SetActive(_dragSellArea, false);
                return;
            }
            if (CardDraw.IsTrueName(itemId))
            {
                var info = CardDraw.GetTrueName(itemId);
                if (!UnityExtensions.TagMatches(GameFlow.Session.GetActiveCfg()._equipType, info.Item1._tag, '\uFFC3'))
                {
                    LayerUtil.ShowMessage("spaceTimeShard", default(Color), false);
                    return;
                }
                ObjectUtil.SetActive(_dragUseArea, true);
                return;
            }

            if (Cfg_Item.ResolveInstanceD().GetItem(itemId).HasCommandText())
            {
                ObjectUtil.SetActive(_dragUseArea, false);//装备物品表示
            }
        }
        /// <summary>
        /// Drop on the sell area: the item is removed only from a slot that carries a card. Slots
        /// filled by Refresh3 carry none, so they return early.
        /// </summary>
        public void OnDropSell(BaseEventData eventData)
        {
            UiComp_ItemSlot slot = (eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (slot == null) return;
            var data = UnityExtensions.CastOr<(Save_Card, string)>(slot.ItemData, default);
            Save_Card card = data.Item1;
            string itemId = data.Item2;
            if (card == null) return;

            card.RemoveItem(itemId, true);
            UnityExtensions.PlaySound("危险", 665, 226);
            // After removal, ShowPageButtons is called with 0 and HideBackpack as the callback.
            UnityExtensions.ShowPageButtons(0, HideBackpack);
        }

        /// <summary>
        /// Passes page index 0 to ui_btnPage.
        /// </summary>
        void InitPages()
        {
            ui_btnPage(0);
        }
    }
}
