/*
 * Builds a paged backpack view from the pack's contents and handles page clicks and item drags.
 * Refresh and RefreshHeroes follow the same path: they read the pack keys, drop removable ids,
 * sort them, derive a page count, set up the page buttons, clamp the current page and then fill
 * every slot from that page's slice of ids. The page click handlers store the new page and redraw.
 * The drag handlers read the dragged slot's item id and turn on a sell or use drop area. All of
 * these methods share itemIds, pageCount and currentPage with the _slots and _btnPages arrays.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using DG.Tweening;
using CommonCode;

namespace SoulsGame {
    public partial class Ui_Backpack : Ui_Generic {
        public override void Refresh() {
            var isCardRune = true;
            this.itemIds = GameState.PackKeys();
            this.itemIds.RemoveAll(IsRemovable);
            if (this.itemIds.Count > 1) {
                this.itemIds.Sort(Cfg_Item.asc);
            }
            // Integer division truncates toward zero, so with 10 slots 25 items give (25-1)/10 + 1 = 3
            // and an empty list gives -1/10 + 1 = 1.
            this.pageCount = (this.itemIds.Count - 1) / this._slots.Length + 1;

            // The page count can never exceed the number of page buttons.
            this.pageCount = Mathf.Min(this.pageCount, this._btnPages.Length);
            // A single page becomes zero, so no page buttons appear. Slot filling still shows page
            // 0 because of the clamp further down.
            if (this.pageCount == 1) {
                this.pageCount = 0;
            }

            // Buttons whose index is below pageCount are shown and every other button is hidden,
            // so a pageCount of zero hides them all.
            for (int i = 0; i < this._btnPages.Length; i++)
            {
                if (i < this.pageCount) {
                    ObjectUtil.SetActive(this._btnPages[i].gameObject, true);
                } else {
                    ObjectUtil.SetActive(this._btnPages[i].gameObject, false);
                }
            }
            // This styling runs before currentPage is clamped. If currentPage is out of range at
            // this point, no button gets the white, current-page look in this pass.
            for (int i = 0; i < this.pageCount; i++) {
                var btn = this._btnPages[i];
                if (i != this.currentPage) {
                    btn.color = _colorPageNotShow;
                    btn.rectTransform.sizeDelta = new Vector2(971, 1073);
                } else {
                    btn.color = Color.white;
                    btn.rectTransform.sizeDelta = new Vector2(1112, 436);
                }
            }

            // Mathf.Max keeps the upper bound at 0 when pageCount is 0, so the range never becomes
            // 0 to -1.
            this.currentPage = UnityExtensions.ValInRange(this.currentPage, 0, Mathf.Max(this.pageCount - 1, 0));

            // With 10 slots, page 2 gives base_idx 20, so slot i shows itemIds[20 + i].
            int base_idx = this.currentPage * this._slots.Length;
            for (int i = 0; i < this._slots.Length; i++) {
                var item = this._slots[i];
                var idx = base_idx + i;
                // Slots are reused between pages. An empty slot therefore clears its ItemData and
                // material as well as hiding its parts, so nothing from an earlier page stays
                // behind.
                if (idx >= this.itemIds.Count) {
                    ObjectUtil.SetActive(item.IconImage.gameObject, false);
                    ObjectUtil.SetActive(item.ItemLabel.gameObject, false);
                    ObjectUtil.SetActive(item.SlotObject, false);
                    item.ItemData = null;
                    item.IconImage.material = null;
                    continue;
                } else {
                    ObjectUtil.SetActive(item.IconImage.gameObject, true);
                    ObjectUtil.SetActive(item.ItemLabel.gameObject, true);
                }

                var id = this.itemIds[idx];
                Json_Item jitem = null;
                // Plain ids are looked up in the item config. Property ids take the first element
                // of the JDatas tuple instead and pick an enchant material keyed by ct._color when
                // ct is present. Every branch sets the material, because reused slots would
                // otherwise keep the old one.
                if (!CardDraw.IsProperty(id)) {
                    jitem = Cfg_Item.Instance().GetItemCached(id);
                    item.IconImage.material = null;
                } else {
                    var (property, cfg, ct, truename, tern) = CardDraw.JDatas(id);
                    jitem = property;
                    if (ct != null) {
                        var enchantmat = UnityExtensions.FindKeyVal(Cfg_BasePfb.Instance()._color._enchant, ct._color, null);
                        item.IconImage.material = enchantmat;
                    } else {
                        item.IconImage.material = null;
                    }
                }
                var iamount = GameState.GetPackCount(id);
                item.IconImage.texture = UnityExtensions.GetTexture(jitem._icon, "", true);
                // A count of zero or less leaves the label empty instead of showing a number.
                item.ItemLabel.text = iamount > 0 ? iamount.ToString() : "";

                // The id is stored as the tuple's second element. The drag handlers read it back
                // as Item2.
                item.ItemData = (null, id);
                // The slot object is decided here only when a session exists, the session is not a
                // skill slot and the item has object mods. It is shown when MatchTag's result
                // equals isCardRune (true). In every other case it is hidden below.
                if (GameFlow.Session != null && !GameFlow.Session.IsSkillSlot() && jitem.HasObjModsAny()) {
                    var skillcardOn = UnityExtensions.MatchTag(GameFlow.Session.rJsonSkill()._equipType, jitem._tag, '\uFFFD') == isCardRune;
                    ObjectUtil.SetActive(item.SlotObject, skillcardOn);
                    continue;
                }
                ObjectUtil.SetActive(item.SlotObject, false);
            }
        }

        //////////
        // buttons
        public void rOnPageBtnClick(int clickedIdx) {
            // Clicking the page that is already shown does nothing, so no redraw happens.
            if (this.currentPage != clickedIdx) {
                this.currentPage = clickedIdx;
                this.RefreshPage();
            }
        }
        /// <summary>
        /// Card descriptions are refreshed when the backpack closes.
        /// </summary>
        protected override void OnClose() {
            CardDraw.RefreshDescriptions();
        }
        public override void rUpdate(object o) {
        }
        /// <summary>
        /// If the slot has no ItemData, OrDefault falls back to a default tuple, so itemId is null.
        /// When the named UI is found, the sell area is hidden and nothing else runs. Property
        /// items whose tag does not match the equip type show a message and get no drop area. A
        /// matching property item, or a plain item that passes HasUseCmd5, turns on the use area.
        /// </summary>
        void OnDragStartSell(object o) {
            var itemId = UnityExtensions.OrDefault((o as UiComp_ItemSlot).ItemData, default((Save_Card, string))).Item2;
            if (LayerUtil.FindUi("ChineseSimplified") != null) {
                ObjectUtil.SetActive(this._dragSellArea, false);
                return;
            }

            if (CardDraw.IsProperty(itemId)) {
                var (property, _, _, _, _) = CardDraw.JDatas(itemId);
                if (!UnityExtensions.MatchTag(GameFlow.Session.rJsonEquip()._equipType, property._tag, '\u0011')) {
                    LayerUtil.ShowMessage("temp", default(Color), false);
                    return;
                }
                ObjectUtil.SetActive(this._dragUseArea, true);
                return;
            }

            if (Cfg_Item.Shared().FindItem(itemId).HasUseCmd5()) {
                ObjectUtil.SetActive(this._dragUseArea, true);
            }
        }
        /// <summary>
        /// The event is cast to PointerEventData, and the id comes from the UiComp_ItemSlot on the
        /// dragged object. The id is passed to the found UI's indexer entry only when that UI
        /// exists.
        /// </summary>
        public void OnDragEnd(BaseEventData eventData) {
            var itemId = UnityExtensions.OrDefault((eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default((Save_Card, string))).Item2;
            Ui_Generic dungeonui = LayerUtil.FindUi("dungeon update : {0}");
            if (dungeonui != null) {
                dungeonui["{0}x"].Invoke(itemId);
            }
        }
    
        /// <summary>
        /// This mirrors Refresh but sorts in descending order, uses other button sizes, looks items
        /// up with FindItemByKeyH and loads textures with a prefix. Its slot object test also
        /// differs, and any slot that skips that test shows its slot object instead of hiding it.
        /// </summary>
        public override void RefreshHeroes() {
            this.itemIds = GameState.PackKeys();
            this.itemIds.RemoveAll(IsRemovable);
            if (this.itemIds.Count > 1) {
                this.itemIds.Sort(Cfg_Item.decs);
            }
            this.pageCount = (this.itemIds.Count - 1) / this._slots.Length + 1; // +1 for sell

            this.pageCount = Mathf.Min(this.pageCount, this._btnPages.Length);
            if (this.pageCount == 1) {
                this.pageCount = 0;
            }

            for (int i = 0; i < this._btnPages.Length; i++)
            {
                if (i < this.pageCount) {
                    ObjectUtil.SetActive(this._btnPages[i].gameObject, true);
                } else {
                    ObjectUtil.SetActive(this._btnPages[i].gameObject, false);
                }
            }
            for (int i = 0; i < this.pageCount; i++) {
                var btn = this._btnPages[i];
                if (i != this.currentPage) {
                    btn.color = _colorPageNotShow;
                    btn.rectTransform.sizeDelta = new Vector2(1618, 1486);
                } else {
                    btn.color = Color.white;
                    btn.rectTransform.sizeDelta = new Vector2(1038, 1217);
                }
            }

            this.currentPage = UnityExtensions.ValInRange(this.currentPage, 0, Mathf.Max(this.pageCount - 1, 0));

            int base_idx = this.currentPage * this._slots.Length;
            for (int i = 0; i < this._slots.Length; i++) {
                var item = this._slots[i];
                var idx = base_idx + i;
                if (idx >= this.itemIds.Count) {
                    ObjectUtil.SetActive(item.IconImage.gameObject, false);
                    ObjectUtil.SetActive(item.ItemLabel.gameObject, false);
                    ObjectUtil.SetActive(item.SlotObject, false);
                    item.ItemData = null;
                    item.IconImage.material = null;
                    continue;
                } else {
                    ObjectUtil.SetActive(item.IconImage.gameObject, true);
                    ObjectUtil.SetActive(item.ItemLabel.gameObject, true);
                }

                var id = this.itemIds[idx];
                Json_Item jitem = null;
                if (!CardDraw.IsProperty(id)) {
                    jitem = Cfg_Item.Main().FindItemByKeyH(id);
                    item.IconImage.material = null;
                } else {
                    var (property, cfg, ct, truename, tern) = CardDraw.JDatas(id);
                    jitem = property;
                    if (ct != null) {
                        var enchantmat = UnityExtensions.FindKeyVal(Cfg_BasePfb.Main()._color._enchant, ct._color, null);
                        item.IconImage.material = enchantmat;
                    } else {
                        item.IconImage.material = null;
                    }
                }
                var iamount = GameState.GetPackCount(id);
                item.IconImage.texture = UnityExtensions.GetTexture(jitem._icon, "hero ", false);
                item.ItemLabel.text = iamount > 0 ? iamount.ToString() : "";

                item.ItemData = (null, id);
                // Here the slot object is shown when the tag does not match the hero's equip type.
                // Slots that skip this block fall through and show it unconditionally.
                if (GameFlow.Session != null && !GameFlow.Session.rIsSkillCard && jitem.rIsCard()) {
                    var show = !UnityExtensions.MatchTag(GameFlow.Session.rJsonHero()._equipType, jitem._tag, '\uFFF2');
                    ObjectUtil.SetActive(item.SlotObject, show);
                    continue;
                }
                ObjectUtil.SetActive(item.SlotObject, true);
            }
        }

        /// <summary>
        /// This works like rOnPageBtnClick, but redraws through ReloadPage.
        /// </summary>
        public void ChangePage(int clickedIdx) {
            if (this.currentPage != clickedIdx) {
                this.currentPage = clickedIdx;
                this.ReloadPage();
            }
        }
        /// <summary>
        /// Unlike OnDragStartSell, finding the named UI here turns the sell area on. For plain
        /// items, the use area depends on IsUsable from Cfg_Item.Current().
        /// </summary>
        void onDragStart(object o) {
            var itemId = UnityExtensions.OrDefault((o as UiComp_ItemSlot).ItemData, default((Save_Card, string))).Item2;
            if (LayerUtil.FindUi("buff") != null) {
                ObjectUtil.SetActive(this._dragSellArea, true);
                return;
            }

            if (CardDraw.IsProperty(itemId)) {
                var (property, _, _, _, _) = CardDraw.JDatas(itemId);
                if (!UnityExtensions.MatchTag(GameFlow.Session.rJsonSkill()._equipType, property._tag, 'M')) {
                    LayerUtil.ShowMessage("showUi", default(Color), true);
                    return;
                }
                ObjectUtil.SetActive(this._dragUseArea, true);
                return;
            }

            if (Cfg_Item.Current().GetItemCached(itemId).IsUsable()) {
                ObjectUtil.SetActive(this._dragUseArea, true);
            }
        }
    }
    
}
