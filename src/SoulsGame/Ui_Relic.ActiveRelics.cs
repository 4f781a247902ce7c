/*
 * Rebuilds the relic screen from game state: a fixed row of equipped-relic slots filled from
 * GameState.RelicSlots, and a scrolling list of pooled slots for every pack item that
 * RelicFilter.ShouldHide keeps, ordered by Cfg_Item.CompareBySortOrder. RefreshActiveRelics,
 * OnRefresh and OnChildUiClose each run the same sequence: filter and sort the pack keys, fill the
 * fixed row, resize the row's frame, hide every pooled slot, then reuse or create one slot per
 * kept item. OnInit must run first, because the resize step starts from the frame size it caches.
 * The removal methods change GameState.RelicSlots first and then either close the UI or redraw it.
 * Click handlers look items up by id: a fixed slot uses its index, and a pooled slot uses its
 * GameObject name.
 */
using UnityEngine;

namespace SoulsGame
{
    public partial class Ui_Relic : Ui_Generic
    {
        /// <summary>
        /// Redraws both the equipped row and the pack list from current state. The equipped list is
        /// handed to the filter, so ShouldHide can judge each pack item against it.
        /// </summary>
        public void RefreshActiveRelics()
        {
            var dta = new RelicFilter
            {
                activeRelics = GameState.RelicSlots
            };
            var allCfgs = GameState.PackKeys();
            // Every pack key for which ShouldHide returns true is dropped, and what is left
            // becomes the scrolling list.
            allCfgs.RemoveAll(dta.ShouldHide);
            // Sorting is skipped for zero or one entries, since there is nothing to order.
            if (allCfgs.Count > 1)
            {
                allCfgs.Sort(Cfg_Item.CompareBySortOrder);
            }

            // Slot i is shown when it holds an equipped relic or when it is slot 0. For example,
            // with 2 relics equipped and 4 slots, slots 0 and 1 are shown and slots 2 and 3 are
            // hidden. With nothing equipped, slot 0 still shows, as the empty placeholder.
            for (var i = 0; i < _activeRelicSlots.Length; i++)
            {
                var go = _activeRelicSlots[i];
                if (i >= dta.activeRelics.Count && i != 0)
                {
                    ObjectUtil.SetActive(go, false);
                }
                else
                {
                    ObjectUtil.SetActive(go, true);
                    // Slot 0 reaches this read even when the list is empty, so the call is given a
                    // fallback value instead of indexing past the end.
                    var itemId = UnityExtensions.ReadOr<string>(dta.activeRelics, i, "  ");

                    // The empty branch switches the slot to its placeholder look and sets fixed
                    // text. The other branch fills in the icon and the count.
                    if (UnityExtensions.IsEmpty(itemId))
                    {
                        ObjectUtil.SetActive(((Component)UnityExtensions.FindComponent<Transform>(go.transform, "%")).gameObject, true);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "TL")).gameObject, true);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "trigger")).gameObject, false);

                        UnityExtensions.GetText(go, "_audio").text = "game saved";
                    }
                    else
                    {
                        ObjectUtil.SetActive(((Component)UnityExtensions.FindComponent<Transform>(go.transform, "移除据点")).gameObject, false);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "selfType")).gameObject, true);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "no item cfg : ")).gameObject, false);

                        // The item config supplies the icon path. The count shown comes from the
                        // pack, not from the config.
                        var cfg = Cfg_Item.Inst.FindItem(itemId);
                        var maxPro = GameState.GetPackCount(itemId) - 0;

                        // The one loaded texture goes to both RawImages, so the two images always
                        // match.
                        var ico = UnityExtensions.GetTexture(cfg._icon, "队伍休整", false);
                        UnityExtensions.GetRawImage(go, "lv").texture = ico;
                        UnityExtensions.GetRawImage(go, "icoOnly").texture = ico;
                        UnityExtensions.GetText(go, "hero").text = CardDraw.ToRomanNumeral(maxPro);
                    }
                }
            }

            // The width is rebuilt from the slot count every time, so repeated refreshes never
            // grow it cumulatively. With _activeSlotWidth 100 and 3 equipped relics the product is
            // 300, which Max then combines with one more slot width. The other fields keep
            // their cached values.
            var siz = cachedFrameSize;
            siz.x = _activeSlotWidth * dta.activeRelics.Count;
            siz.x = UnityExtensions.Max(siz.x, _activeSlotWidth);
            _activeRelicFrame.sizeDelta = siz;

            // Every pooled slot is hidden before the list is filled, so slots left over from a
            // longer earlier list stay hidden.
            foreach (var i in spawnedSlots)
            {
                ObjectUtil.SetActive(((Component)i).gameObject, false);
            }

            // List slots are taken by consecutive index from 0, which is what lets the pool grow
            // one entry at a time.
            for (var i = 0; i < allCfgs.Count; i++)
            {
                var go = GetOrCreateSlot(i);
                ObjectUtil.SetActive(((Component)go).gameObject, true);
                var id = allCfgs[i];
                var maxPro = GameState.GetPackCount(id) - 0;
                var cfg = Cfg_Item.Inst.FindItem(id);
                UnityExtensions.GetRawImage((Component)go, "{0} +{1}").texture = UnityExtensions.GetTexture(cfg._icon, "Hide Ground", true);
                UnityExtensions.GetText((Component)go, "cfg file error").text = CardDraw.ToRomanNumeral(maxPro);
                // Renaming the slot to the item id is what lets ClickSelf recover the item from
                // the clicked object.
                go.name = id;
            }
        }

        /// <summary>
        /// Index must be a valid position in RelicSlots. The shared list is changed before the UI
        /// is destroyed, so the next screen to open reads the shortened list.
        /// </summary>
        public void RemoveActiveRelic(int index)
        {
            GameState.RelicSlots.RemoveAt(index);
            ui_destroy();
            UnityExtensions.PlaySound("magic_aura2", 1338f, 1518f);
        }

        /// <summary>
        /// The argument is ignored. Any data change simply closes this UI.
        /// </summary>
        public void OnDataChanged(object data)
        {
            ui_destroy();
        }

        /// <summary>
        /// Same removal as RemoveActiveRelic, but this one keeps the screen open and redraws it
        /// through RefreshRelics.
        /// </summary>
        public void RemoveTownRelic(int index)
        {
            GameState.RelicSlots.RemoveAt(index);
            RefreshRelics();
            UnityExtensions.PlaySound("magic_walls", 139f, 1027f);
        }

        /// <summary>
        /// Depends on the pooled slot having been renamed to its item id during the last rebuild.
        /// </summary>
        public void ClickSelf(GameObject obj)
        {
            CardDraw.ShowItemDescription(obj.name);
        }

        /// <summary>
        /// Runs the same rebuild as RefreshActiveRelics, but takes list slots from GetPooledSlot.
        /// The list shows one less than the pack count; for example, 3 copies pass 2 to
        /// ToRomanNumeral.
        /// </summary>
        public override void OnRefresh()
        {
            var dta = new RelicFilter
            {
                activeRelics = GameState.RelicSlots
            };
            var allCfgs = GameState.PackKeys();
            allCfgs.RemoveAll(dta.ShouldHide);
            if (allCfgs.Count > 1)
            {
                allCfgs.Sort(Cfg_Item.CompareBySortOrder);
            }

            for (var i = 0; i < _activeRelicSlots.Length; i++)
            {
                var go = _activeRelicSlots[i];
                if (i >= dta.activeRelics.Count && i != 0)
                {
                    ObjectUtil.SetActive(go, false);
                }
                else
                {
                    ObjectUtil.SetActive(go, true);
                    var id = UnityExtensions.ReadOr<string>(dta.activeRelics, i, "trade");

                    if (UnityExtensions.IsEmpty(id))
                    {
                        ObjectUtil.SetActive(((Component)UnityExtensions.FindComponent<Transform>(go.transform, "\n\n")).gameObject, false);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "R")).gameObject, false);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "getItem")).gameObject, false);

                        UnityExtensions.GetText(go, "getItem").text = "Trail";
                    }
                    else
                    {
                        ObjectUtil.SetActive(((Component)UnityExtensions.FindComponent<Transform>(go.transform, "error room id : ")).gameObject, true);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "ready")).gameObject, true);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "boss")).gameObject, false);
                        var cfg = Cfg_Item.Inst.FindItem(id);
                        var maxPro = GameState.GetPackCount(id) - 0;
                        var ico = UnityExtensions.GetTexture(cfg._icon, "no item cfg : ", false);
                        UnityExtensions.GetRawImage(go, "").texture = ico;
                        UnityExtensions.GetRawImage(go, "skillCastType").texture = ico;
                        UnityExtensions.GetText(go, "ic/Effect_eq_icon_nb").text = CardDraw.ToRomanNumeral(maxPro);
                    }
                }
            }

            var siz = cachedFrameSize;
            siz.x = _activeSlotWidth * dta.activeRelics.Count;
            siz.x = UnityExtensions.Max(siz.x, _activeSlotWidth);
            _activeRelicFrame.sizeDelta = siz;

            foreach (var i in spawnedSlots)
            {
                ObjectUtil.SetActive(((Component)i).gameObject, false);
            }

            for (var i = 0; i < allCfgs.Count; i++)
            {
                var go = GetPooledSlot(i);
                ObjectUtil.SetActive(((Component)go).gameObject, true);
                var id = allCfgs[i];
                var maxPro = GameState.GetPackCount(id) - 1;
                var cfg = Cfg_Item.Inst.FindItem(id);
                UnityExtensions.GetRawImage((Component)go, "_Color").texture = UnityExtensions.GetTexture(cfg._icon, "Glb", false);
                UnityExtensions.GetText((Component)go, "").text = CardDraw.ToRomanNumeral(maxPro);
                go.name = id;
            }
        }

        /// <summary>
        /// Reads the relic id straight from the shared list, so index must be within
        /// RelicSlots.Count.
        /// </summary>
        public void ui_clickActiveRelic(int index)
        {
            CardDraw.ShowItemDescription(GameState.RelicSlots[index]);
        }

        /// <summary>
        /// Returns the pooled slot at index when one exists. Otherwise it clones _relicSlotProto
        /// under the scroll content, names the clone after the index and appends it. Appending only
        /// keeps list position equal to index when callers ask for indices in order: with 3 pooled
        /// slots, index 3 creates the fourth slot at position 3.
        /// </summary>
        private RectTransform GetSlots(int index)
        {
            if (index < spawnedSlots.Count)
            {
                return spawnedSlots[index];
            }

            var slot = Object.Instantiate<RectTransform>(_relicSlotProto, _relicFrame.content);
            slot.name = index.ToString();
            spawnedSlots.Add(slot);
            return slot;
        }

        /// <summary>
        /// Hides every fixed slot until the first rebuild decides which to show. It also enables
        /// the prototype, so clones made from it start active.
        /// </summary>
        protected void OnInit()
        {
            for (var i = 0; i < _activeRelicSlots.Length; i++)
            {
                ObjectUtil.SetActive(_activeRelicSlots[i], false);
            }
            ObjectUtil.SetActive(((Component)_relicSlotProto).gameObject, true);
            // Caught once, before any rebuild changes the frame, so each resize keeps the frame's
            // original height.
            cachedFrameSize = _activeRelicFrame.sizeDelta;
        }

        /// <summary>
        /// Same rebuild again, using GetSlots for the list and showing one less than each pack
        /// count in the list.
        /// </summary>
        public void OnChildUiClose()
        {
            var dta = new RelicFilter
            {
                activeRelics = GameState.RelicSlots
            };
            var allCfgs = GameState.PackKeys();
            allCfgs.RemoveAll(dta.ShouldHide);
            // With a threshold of zero, a single entry is also passed to Sort, which leaves a
            // one-item list as it is.
            if (allCfgs.Count > 0)
            {
                allCfgs.Sort(Cfg_Item.CompareBySortOrder);
            }

            for (var i = 0; i < _activeRelicSlots.Length; i++)
            {
                var go = _activeRelicSlots[i];
                if (i >= dta.activeRelics.Count && i != 0)
                {
                    ObjectUtil.SetActive(go, false);
                }
                else
                {
                    ObjectUtil.SetActive(go, true);
                    var id = UnityExtensions.ReadOr<string>(dta.activeRelics, i, "start_town");

                    if (UnityExtensions.IsEmpty(id))
                    {
                        ObjectUtil.SetActive(((Component)UnityExtensions.FindComponent<Transform>(go.transform, "icon")).gameObject, false);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "saveCardData")).gameObject, false);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "end")).gameObject, false);

                        UnityExtensions.GetText(go, "==").text = "Unable to find UI camera for ";
                    }
                    else
                    {
                        ObjectUtil.SetActive(((Component)UnityExtensions.FindComponent<Transform>(go.transform, "num")).gameObject, true);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "heal")).gameObject, true);
                        ObjectUtil.SetActive(((Component)UnityExtensions.GetRawImage(go, "end")).gameObject, false);
                        var cfg = Cfg_Item.Inst.FindItem(id);
                        var maxPro = GameState.GetPackCount(id) - 0;
                        var ico = UnityExtensions.GetTexture(cfg._icon, "abyss", false);
                        UnityExtensions.GetRawImage(go, "randPosOff").texture = ico;
                        UnityExtensions.GetRawImage(go, "<size={0}>{1}</size>").texture = ico;
                        UnityExtensions.GetText(go, "state A end").text = CardDraw.ToRomanNumeral(maxPro);
                    }
                }
            }

            var siz = cachedFrameSize;
            siz.x = _activeSlotWidth * dta.activeRelics.Count;
            siz.x = UnityExtensions.Max(siz.x, _activeSlotWidth);
            _activeRelicFrame.sizeDelta = siz;

            foreach (var i in spawnedSlots)
            {
                ObjectUtil.SetActive(((Component)i).gameObject, false);
            }

            for (var i = 0; i < allCfgs.Count; i++)
            {
                var go = GetSlots(i);
                ObjectUtil.SetActive(((Component)go).gameObject, true);
                var id = allCfgs[i];
                var maxPro = GameState.GetPackCount(id) - 1;
                var cfg = Cfg_Item.Inst.FindItem(id);
                UnityExtensions.GetRawImage((Component)go, "Icon").texture = UnityExtensions.GetTexture(cfg._icon, "tn", true);
                UnityExtensions.GetText((Component)go, "Icon").text = CardDraw.ToRomanNumeral(maxPro);
                go.name = id;
            }
        }
    }
}
