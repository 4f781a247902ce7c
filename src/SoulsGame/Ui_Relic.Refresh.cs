/*
 * Redraws the relic screen from game state: a fixed row of active slots filled from
 * GameState.RelicSlots, and a list of owned relics built from the pack keys minus those the filter
 * hides. ui_btnActive appends a clicked relic's key to the active list and calls refresh. refresh
 * sizes the active frame from cachedFrameSize, which ResetSlotLayout records, so that method has
 * to run before the first refresh.
 */
namespace SoulsGame
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public partial class Ui_Relic : Ui_Generic
    {
        /// <summary>
        /// Hides every active slot except index 0, which refresh keeps visible as a placeholder
        /// even when no relic is active.
        /// </summary>
        protected void ResetSlotLayout()
        {
            for (int slotIndex = 1; slotIndex < _activeRelicSlots.Length; slotIndex++) {
                ObjectUtil.SetActive(_activeRelicSlots[slotIndex], false);
            }
            ObjectUtil.SetActive(_relicSlotProto.gameObject, true);
            cachedFrameSize = _activeRelicFrame.sizeDelta;
        }

        public void LogSlotName(GameObject slot)
        {
            CardDraw.ShowItemDescription(slot.name);
        }

        public void ui_btnActive(GameObject slot)
        {
            // Capacity is the number of slot objects, so with four slots a fifth relic is refused
            // with a message and the list is left unchanged.
            if (GameState.RelicSlots.Count >= _activeRelicSlots.Length) {
                LayerUtil.ShowMessage("没有可用的槽位", default(Color), true);
                return;
            }
            // The key comes from the object name that refresh assigns to each owned-list entry.
            GameState.RelicSlots.Add(slot.name);
            this.refresh();
            UnityExtensions.PlaySound("bag", -1f, 1f);
        }

        public override void refresh()
        {
            RelicFilter filter = new RelicFilter {
                activeRelics = GameState.RelicSlots
            };
            List<string> ownedRelics = GameState.PackKeys();
            // The filter is given the active list, so ShouldHide can judge each owned key against
            // it.
            ownedRelics.RemoveAll(new Predicate<string>(filter.ShouldHide));
            if (ownedRelics.Count > 0) {
                ownedRelics.Sort(Cfg_Item.CompareBySortOrder);
            }
            for (int slotIndex = 0; slotIndex < _activeRelicSlots.Length; slotIndex++) {
                GameObject slot = _activeRelicSlots[slotIndex];
                // With two active relics and four slots, slots 0 and 1 are shown and slots 2 and 3
                // are hidden; slot 0 is also shown when none are active.
                if (slotIndex >= filter.activeRelics.Count && slotIndex != 0) {
                    ObjectUtil.SetActive(slot, false);
                } else {
                    ObjectUtil.SetActive(slot, true);
                    // ReadOr returns "" past the end of the list, which happens only for slot 0 on
                    // an empty list, so that slot shows as empty.
                    string relicKey = UnityExtensions.ReadOr<string>(filter.activeRelics, slotIndex, "");
                    if (UnityExtensions.IsEmpty(relicKey)) {
                        ObjectUtil.SetActive(UnityExtensions.FindComponent<UnityEngine.UI.Button>(slot.transform, "btnRemove").gameObject, false);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, "icon").gameObject, false);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, "iconGlow").gameObject, false);
                        UnityExtensions.GetText(slot, "lv").text = "";
                    } else {
                        ObjectUtil.SetActive(UnityExtensions.FindComponent<UnityEngine.UI.Button>(slot.transform, "btnRemove").gameObject, true);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, "icon").gameObject, true);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, "iconGlow").gameObject, true);
                        Json_Item item = Cfg_Item.Inst.FindItem(relicKey);
                        // The level is the pack count minus one, so a single copy passes 0 to
                        // ToRomanNumeral.
                        int level = GameState.GetPackCount(relicKey) - 1;
                        Texture2D iconTexture = UnityExtensions.GetTexture(item._icon, "tex/items/", false);
                        UnityExtensions.GetRawImage(slot, "icon").texture = iconTexture;
                        UnityExtensions.GetRawImage(slot, "iconGlow").texture = iconTexture;
                        UnityExtensions.GetText(slot, "lv").text = CardDraw.ToRomanNumeral(level);
                    }
                }
            }
            Vector2 frameSize = this.cachedFrameSize;
            // A slot width of 100 gives 300 for three relics, and the floor keeps it at 100 when
            // there are none.
            frameSize.x = this._activeSlotWidth * filter.activeRelics.Count;
            frameSize.x = UnityExtensions.Max(frameSize.x, this._activeSlotWidth);
            this._activeRelicFrame.sizeDelta = frameSize;
            // Every spawned entry is hidden before reuse, so entries beyond a now shorter list
            // stay hidden.
            foreach (RectTransform spawnedSlot in this.spawnedSlots) {
                ObjectUtil.SetActive(spawnedSlot.gameObject, false);
            }
            for (int listIndex = 0; listIndex < ownedRelics.Count; listIndex++) {
                RectTransform listSlot = this.GetOrCreateSlot(listIndex);
                ObjectUtil.SetActive(listSlot.gameObject, true);
                string ownedKey = ownedRelics[listIndex];
                int ownedLevel = GameState.GetPackCount(ownedKey) - 1;
                Json_Item ownedItem = Cfg_Item.Inst.FindItem(ownedKey);
                UnityExtensions.GetRawImage(listSlot, "icon").texture = UnityExtensions.GetTexture(ownedItem._icon, "tex/items/", false);
                UnityExtensions.GetText(listSlot, "lv").text = CardDraw.ToRomanNumeral(ownedLevel);
                // ui_btnActive and LogSlotName read slot.name, so this rename is what ties a
                // clicked entry to its relic.
                listSlot.name = ownedKey;
            }
        }
    }
}
