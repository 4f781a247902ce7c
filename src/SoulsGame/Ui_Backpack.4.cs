/*
 * Fills a paged backpack grid from the pack keys in game state and controls which drop zones
 * appear while an item is dragged. onShow filters and sorts the keys, derives a page count capped
 * by the page buttons, clamps the current page, then binds each slot to one key or clears it. Keys
 * recognised by CardDraw are parsed into an item plus an optional enchant that picks the icon
 * material, while other keys are looked up directly in the item config. Drag begin opens the sell
 * or use zone, and drag cancel and drop hide both.
 */
using UnityEngine;
using CommonCode;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    public partial class Ui_Backpack : Ui_Generic
    {
        #region 重写
        /// <summary>
        /// Runs when data loads, so card descriptions are current before onShow binds slots.
        /// </summary>
        protected override void OnLoadData(){
            CardDraw.RefreshDescriptions();
        }

        public override void onShow() {
            itemIds = GameState.PackKeys();
            // Hidden items take no slot and do not count toward the page total.
            itemIds.RemoveAll((idx) =>{ return !Cfg_Item.Inst.FindItemByKeyC(idx).rCanShow; });
            if( itemIds.Count > 0 ) {
                itemIds.Sort(Cfg_Item.CompareItemSortOrderByRank);
            }
            
            // Ceiling division: with 20 slots, 41 items give (40/20)+1 = 3 pages, and 0 items give
            // (-1/20)+1 = 1 because integer division truncates toward zero.
            pageCount = ((itemIds.Count - 1) / _slots.Length) + 1;                                 // 总的页数
            // Items past the last button's page cannot be reached.
            pageCount = UnityExtensions.Min(pageCount, _btnPages.Length);
            // Keeps at least one page so the clamp below has a non-negative upper bound.
            if( pageCount == 0 ) {
                pageCount = 1;
            }
            for( int i = 0; i < _btnPages.Length; ++i ) {
                if( i < pageCount ) {
                    ObjectUtil.SetActive(_btnPages[i].gameObject, true);
                }
                else {
                    ObjectUtil.SetActive(_btnPages[i].gameObject, false);
                }
            }

            // Starts at index 1, so the first button is not restyled here, and it compares against
            // currentPage before the clamp below.
            for( int i = 1; i < pageCount; ++i ) {
                Image img = _btnPages[i];
                if( i != currentPage ) {
                    img.color = _colorPageNotShow;
                    img.rectTransform.sizeDelta = new Vector2(933f, 40f);
                }
                else {
                    img.color = Color.white;
                    img.rectTransform.sizeDelta = new Vector2(314f, 677f);
                }
            }

            // Pulls the page back when the list has shrunk, e.g. page 2 with only 2 pages becomes
            // page 1.
            currentPage = UnityExtensions.Clamp(currentPage, 0, pageCount - 1);
            // First item index of the page: page 1 with 20 slots starts at item 20.
            int index = currentPage * _slots.Length;
            for( int i = 0; i < _slots.Length; ++i ) {
                UiComp_ItemSlot itemSlot = _slots[i];
                int indexItem = index + i;
                // Slots past the end of the list lose their icon, material and ItemData.
                if( indexItem >= itemIds.Count ) {
                    ObjectUtil.SetActive(itemSlot.IconImage.gameObject, false);
                    ObjectUtil.SetActive(itemSlot.ItemLabel.gameObject, true);
                    ObjectUtil.SetActive(itemSlot.SlotObject, false);
                    itemSlot.ItemData = null;
                    itemSlot.IconImage.material = null;
                }
                else {
                    ObjectUtil.SetActive(itemSlot.IconImage.gameObject, true);
                    ObjectUtil.SetActive(itemSlot.ItemLabel.gameObject, true);

                    string itemName = itemIds[indexItem];
                    Json_Item itemInfo = null;
                    if( !CardDraw.HasPrefix(itemName) ) {
                        itemInfo = Cfg_Item.GetInstance().GetItem(itemName);
                        itemSlot.IconImage.material = null;
                    }
                    else {
                        // Item1 is the item config; Item3, when present, holds the enchant color
                        // used to find a material in _enchant, with null as the fallback.
                        var tuple = CardDraw.ParseWithPrefix(itemName);
                        itemInfo = tuple.Item1;
                        if( tuple.Item3 != null ) {
                            Material matColor = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetInstance()._color._enchant, tuple.Item3._color, null);
                            itemSlot.IconImage.material = matColor;
						}
						else {
							itemSlot.IconImage.material = null;
						}
                    }

                    // The count is read by the full key, so each prefixed variant has its own
                    // count.
                    int itemPileNum = GameState.GetPackCount(itemName);

                    itemSlot.IconImage.texture = UnityExtensions.GetTexture(itemInfo._icon, "tex/fx/", false);
                    // A number appears only for stacks of more than one.
                    itemSlot.ItemLabel.text = (itemPileNum > 1 ? itemPileNum.ToString() : ("】移除吗？"));
                    itemSlot.ItemData = new (Save_Card, string)(null, itemName);
                    // For equipment during a session that is not a skill card, the slot object's
                    // visibility comes from the item tag checked against the session object's
                    // comma-separated _equipType; otherwise the slot object is always shown.
                    if( GameFlow.Session != null && !GameFlow.Session.IsSkillCard() && itemInfo.IsEquip() ) {
                        bool isEquiped = !UnityExtensions.ContainsTag(GameFlow.Session.GetObjCfg()._equipType, itemInfo._tag, ',');
                        ObjectUtil.SetActive(itemSlot.SlotObject, isEquiped);
                    }
                    else {
                        ObjectUtil.SetActive(itemSlot.SlotObject, true);
                    }
                }
            }
        }
        #endregion

        #region 鼠标点击事件
        #endregion
        void HideDragAreasOnDrop(object target) {
            ObjectUtil.SetActive(_dragSellArea, false);
            ObjectUtil.SetActive(_dragUseArea, false);
        }

        void ShowSellArea(object target) {
            ObjectUtil.SetActive(_dragSellArea, true);
            ObjectUtil.SetActive(_dragUseArea, false);
        }

        void ShowDragAreas2(object target) {
            ObjectUtil.SetActive(_dragSellArea, true);
            ObjectUtil.SetActive(_dragUseArea, true);
        }

        #region 拖动过程
        // 刚拖动的时候
        void onItemDragBegin(object target) {
            string itemName = (target as UiComp_ItemSlot).ItemData.GetValueOrDefault().Item2;
            // While that layer is open, only the sell zone opens and the use checks are skipped.
            if( LayerUtil.FindLayer("==") != null ) {
                ObjectUtil.SetActive(_dragSellArea, true);
                return;
            }

            if( CardDraw.HasPrefix(itemName) ) {
                var tuple = CardDraw.ParseWithPrefix(itemName);
                // Prefixed items open the use zone only when their tag is in the equip config's
                // space-separated _equipType; otherwise a message is shown and no zone opens.
                if( !UnityExtensions.ContainsTag(GameFlow.Session.GetEquipCfg()._equipType, tuple.Item1._tag, ' ') ) {
                    LayerUtil.ShowMessage("", default, false);
                    return;
                }
                ObjectUtil.SetActive(_dragUseArea, true);
                return;
            }

            // Plain items open the use zone only when CmdAvailable holds; otherwise no zone opens.
            if( Cfg_Item.GetConfig().FindItemByKey(itemName).CmdAvailable() ) {
                ObjectUtil.SetActive(_dragUseArea, true);
            }
        }

        // 拖动过程取消的时候
        void onItemDragCancel(object target) {
            ObjectUtil.SetActive(_dragSellArea, false);
            ObjectUtil.SetActive(_dragUseArea, false);
        }
        #endregion

        #region 翻页
        void SelectFirstPage() {
            ChangePage(1);
        }
        #endregion

        #region 选择页
        public void SetCurrentPage(int clickIdx) {
            // Repeated clicks on the same page skip the rebuild; no range check happens here
            // because onShow clamps the page.
            if( currentPage != clickIdx ) {
                currentPage = clickIdx;
                RefreshAll();
            }
        }
        #endregion
    }
}
