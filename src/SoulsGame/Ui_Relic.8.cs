/*
 * Drives a relic panel with two areas: a fixed row of equipped-relic slots built from
 * GameState.RelicSlots, and a scrolling list of pooled slots built from the GameState.PackKeys
 * entries that RelicFilter does not hide. The add and unequip handlers edit GameState.RelicSlots
 * and then call a refresh. The refresh methods rebuild both areas from that list. At the end of
 * each refresh, every pooled slot is renamed to its item key, so handlers that read a GameObject's
 * name get that key. ResetSlots and InitSlots cache the frame size that the refresh methods start
 * from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SoulsGame;

namespace SoulsGame
{
    public partial class Ui_Relic : Ui_Generic
    {
        public void ShowRelicDescription(GameObject relicObject)
        {
            // The clicked object's name is used as the item key; pooled slots get their key as
            // their name at the end of each refresh.
            CardDraw.ShowItemDescription(((Object)relicObject).name);
        }
        public void RemoveRelic(int index)
        {
            // Shows the description of the equipped key at this index and leaves
            // GameState.RelicSlots unchanged.
            CardDraw.ShowItemDescription(GameState.RelicSlots[index]);
        }
        public void ShowSlotDescription(GameObject relicObject)
        {
            CardDraw.ShowItemDescription(((UnityEngine.Object)relicObject).name);
        }
        public override void OnDataChanged3(object data)
        {
            // The data argument is ignored; any change re-runs RefreshItemSlots.
            RefreshItemSlots();
        }
        public void ClearTooltip(GameObject relicObject)
        {
            CardDraw.ShowItemDescription(((UnityEngine.Object)relicObject).name);
        }
        protected override void ResetSlots()
        {
            // Starts at index 0, so every equipped slot is hidden, unlike InitSlots, which starts
            // at 1.
            for (int i = 0; i < _activeRelicSlots.Length; i++)
            {
                ObjectUtil.SetActive(_activeRelicSlots[i], false);
            }
            ObjectUtil.SetActive(_relicSlotProto.gameObject, true);
            // The refresh methods copy this size and overwrite only its x, so the height stays
            // whatever the frame had when this ran.
            cachedFrameSize = _activeRelicFrame.sizeDelta;
        }
        public void UnequipRelic(int index)
        {
            // Removing shifts every later relic down one index, and the refresh call that follows
            // redraws the row from the shortened list.
            GameState.RelicSlots.RemoveAt(index);
            jjjijiiijijijiijjijiijjjjiiiiiijjijjjjijiiijiii();
            UnityExtensions.PlaySound("iconGlow", 196f, 663f);
        }
        public void AddRelic2(GameObject relicObject)
        {
            // Capacity is the number of equipped slots. For example, with 4 slots and 4 relics
            // already equipped, the add is refused with a message and nothing changes.
            if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
            {
                LayerUtil.ShowMessage("", default(Color),  true);
                return;
            }
            // Stores the object's name as the key, which matches the names the refresh methods
            // give pooled slots.
            GameState.RelicSlots.Add(relicObject.name);
            jjijijjjjjijjjijiijjijjiiiiijjijjiijijiijiijijj();
            UnityExtensions.PlaySound("_h", 1509f, 715f);
        }
        /// <summary>
        /// Reuses a slot made earlier for this index. Otherwise it clones the prototype under the
        /// scroll content and appends the clone, which lines the pool up with the index only when
        /// callers ask for 0, 1, 2 in order, as the refresh loop does.
        /// </summary>
        private RectTransform GetOrCreateSlot(int index)
        {
            if (index < spawnedSlots.Count)
            {
                return spawnedSlots[index];
            }
            RectTransform slot = Object.Instantiate<RectTransform>(_relicSlotProto, _relicFrame.content);
            slot.name = index.ToString();
            spawnedSlots.Add(slot);
            return slot;
        }
        public void AddDungeonRelic(GameObject relicObject)
        {
            if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
            {
                // Uses the same capacity rule as AddRelic2 but redraws through OnRefresh.
                LayerUtil.ShowMessage("dungeon", default(Color),  false);
                return;
            }
            GameState.RelicSlots.Add(relicObject.name);
            OnRefresh();
            UnityExtensions.PlaySound("", 1059f, 1087f);
        }
        public override void jjjiiijjiiiijijjjjijjjjjjiijjiiijiijjijjijijjjj()
        {
            // RelicFilter holds the equipped list, and its ShouldHide predicate removes pack keys
            // from the scrolling list.
            Ui_Relic.RelicFilter filter = new Ui_Relic.RelicFilter();
            filter.activeRelics = GameState.RelicSlots;
            List<string> relicKeys = GameState.PackKeys();
            relicKeys.RemoveAll(filter.ShouldHide);
            // Sorting is skipped when there are zero or one keys, since that order cannot change.
            if (relicKeys.Count > 1)
            {
                relicKeys.Sort(Cfg_Item.CompareSortOrderViaInst);
            }
            for (int slotIndex = 0; slotIndex < _activeRelicSlots.Length; slotIndex++)
            {
                GameObject slot = _activeRelicSlots[slotIndex];
                // Slot 0 is never hidden. For example, with 2 relics and 5 slots, slots 0 and 1
                // show and slots 2 to 4 are hidden; with no relics, slot 0 still shows.
                if (slotIndex >= filter.activeRelics.Count && slotIndex != 0)
                {
                    ObjectUtil.SetActive(slot, false);
                }
                else
                {
                    ObjectUtil.SetActive(slot, true);
                    // Slot 0 with nothing equipped is the only case that reaches here with
                    // slotIndex past the end of the equipped list.
                    string relicKey = UnityExtensions.ReadOr<string>(filter.activeRelics, slotIndex, "true");
                    if (UnityExtensions.IsEmpty(relicKey))
                    {
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.iijjiiiijijjjjiijjjijjiiiiijiijiiijjjjiijijjiii(slot, "{0}{1}")).gameObject, true);
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "lv")).gameObject, false);
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "tex/cards/")).gameObject, true);
                        UnityExtensions.iijjiiijiiijjiijiijijjjijijiiiijjiijjijjijijjii(slot, "_Alpha").text = "bravovio_emojis2";
                    }
                    else
                    {
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.iijjiiiijijjjjiijjjijjiiiiijiijiiijjjjiijijjiii(slot, "bottom")).gameObject, true);
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "_m")).gameObject, false);
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "Glb")).gameObject, true);
                        Json_Item item = Cfg_Item.jiiiijijiijjjjiiiijiijjjiijjjjiijijjjjiiiijijji().iijiijiijjjjjjjjjijjjiiiijjjiiiijjjjijiiiiiiiii(relicKey);
                        // The displayed level is the pack count minus one, so a count of 3 shows
                        // 2.
                        int level = GameState.GetPackCount(relicKey) - 1;
                        Texture2D icon = UnityExtensions.GetTexture(item._icon, "room",  false);
                        UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "").texture = icon;
                        UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "relics update : {0}").texture = icon;
                        UnityExtensions.iijjiiijiiijjiijiijijjjijijiiiijjiijjijjijijjii(slot, "kill").text = CardDraw.jijjijjjiijiiiijijiiijiijijiiiijiijiiijjjijiijj(level);
                    }
                }
            }
            // The width starts as slot width times equipped count, for example 100 × 3 = 300.
            // SumInts then combines that with one more slot width, and the height is kept from
            // cachedFrameSize.
            Vector2 frameSize = cachedFrameSize;
            frameSize.x = _activeSlotWidth * (float)filter.activeRelics.Count;
            frameSize.x = UnityExtensions.SumInts(frameSize.x, _activeSlotWidth);
            _activeRelicFrame.sizeDelta = frameSize;
            // Every pooled slot is hidden first, so slots past the current key count stay hidden
            // when the list shrinks.
            foreach (RectTransform spawnedSlot in spawnedSlots)
            {
                ObjectUtil.SetActive(((UnityEngine.Component)spawnedSlot).gameObject, false);
            }
            for (int index = 0; index < relicKeys.Count; index++)
            {
                // This method gets its slot through GetRelicSlot, while RefreshCampSlots uses
                // GetOrCreateSlot.
                RectTransform relicSlot = GetRelicSlot(index);
                ObjectUtil.SetActive(((UnityEngine.Component)relicSlot).gameObject, true);
                string key = relicKeys[index];
                // The pack count is passed unchanged here, while RefreshCampSlots subtracts one
                // before display.
                int count = GameState.GetPackCount(key) - 0;
                Json_Item json = Cfg_Item.LoadInstance2().FindItemByCode(key);
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji((Component)relicSlot, "Enemy").texture = UnityExtensions.GetTexture(json._icon, "携带补给不足，需要花费{0}金币补充，确定继续吗？",  true);
                UnityExtensions.iijjiiijiiijjiijiijijjjijijiiiijjiijjijjijijjii((Component)relicSlot, "{0:+0%;-0%}").text = CardDraw.jijjijjjiijiiiijijiiijiijijiiiijiijiiijjjijiijj(count);
                // Naming the slot after its key lets ShowRelicDescription and the add handlers
                // read the key from the object's name.
                relicSlot.name = key;
            }
        }
        public override void RefreshCampSlots()
        {
            // Runs the same pipeline as the method above but uses camp child names, its own
            // comparer and item lookup, and a different empty-slot text.
            Ui_Relic.RelicFilter filter = new Ui_Relic.RelicFilter();
            filter.activeRelics = GameState.RelicSlots;
            List<string> relicKeys = GameState.PackKeys();
            relicKeys.RemoveAll(filter.ShouldHide);
            // Here sorting runs whenever at least one key remains, so a single key is also passed
            // to the comparer.
            if (relicKeys.Count > 0)
            {
                relicKeys.Sort(Cfg_Item.CompareBySortOrder4);
            }
            for (int slotIndex = 0; slotIndex < _activeRelicSlots.Length; slotIndex++)
            {
                GameObject slot = _activeRelicSlots[slotIndex];
                // Uses the same visibility rule as above: slot 0 always shows, and other slots
                // show only up to the equipped count.
                if (slotIndex >= filter.activeRelics.Count && slotIndex != 0)
                {
                    ObjectUtil.SetActive(slot, false);
                }
                else
                {
                    ObjectUtil.SetActive(slot, true);
                    // With no relics equipped, slot 0 reaches here with an index past the list
                    // end, and the empty fallback sends it to the empty-slot branch.
                    string relicKey = UnityExtensions.ReadOr<string>(filter.activeRelics, slotIndex, "");
                    if (UnityExtensions.IsEmpty(relicKey))
                    {
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.iijjiiiijijjjjiijjjijjiiiiijiijiiijjjjiijijjiii(slot, "getItem")).gameObject, false);
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "cardImg")).gameObject, false);
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "showUi")).gameObject, true);
                        UnityExtensions.iijjiiijiiijjiijiijijjjijijiiiijjiijjijjijijjii(slot, "Hidden/screenHsb").text = "{0}_{1}{2}";
                    }
                    else
                    {
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.iijjiiiijijjjjiijjjijjiiiiijiijiiijjjjiijijjiii(slot, "解散")).gameObject, false);
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "_campSkillDesc")).gameObject, false);
                        ObjectUtil.SetActive(((UnityEngine.Component)UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "{0} = {1},")).gameObject, false);
                        Json_Item item = Cfg_Item.ijiiijjjiiiijiijiiiijijjijiijijijijiiijjiiiijii().ijiijjjijiijijjiijiiiijjijjjijjjijjjijjjjjiijii(relicKey);
                        // The level is shown as the count minus one, so a single copy shows 0.
                        int level = GameState.GetPackCount(relicKey) - 1;
                        Texture2D icon = UnityExtensions.GetTexture(item._icon, "",  true);
                        UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "getItem").texture = icon;
                        UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(slot, "snow").texture = icon;
                        UnityExtensions.iijjiiijiiijjiijiijijjjijijiiiijjiijjijjijijjii(slot, "wave").text = CardDraw.jijjijjjiijiiiijijiiijiijijiiiijiijiiijjjijiijj(level);
                    }
                }
            }
            Vector2 frameSize = cachedFrameSize;
            // The width is recomputed from the equipped count exactly as in the other refresh, on
            // top of the cached height.
            frameSize.x = _activeSlotWidth * (float)filter.activeRelics.Count;
            frameSize.x = UnityExtensions.SumInts(frameSize.x, _activeSlotWidth);
            _activeRelicFrame.sizeDelta = frameSize;
            foreach (RectTransform spawnedSlot in spawnedSlots)
            {
                ObjectUtil.SetActive(((UnityEngine.Component)spawnedSlot).gameObject, false);
            }
            for (int index = 0; index < relicKeys.Count; index++)
            {
                // Pooled slots are fetched in index order, so each call either reuses the slot at
                // that index or appends exactly one new clone.
                RectTransform relicSlot = GetOrCreateSlot(index);
                ObjectUtil.SetActive(((UnityEngine.Component)relicSlot).gameObject, true);
                string key = relicKeys[index];
                // The count is reduced by one before display, so an item held once shows 0.
                int count = GameState.GetPackCount(key) - 1;
                Json_Item json = Cfg_Item.ijiijjijiijjjiijijjijiijiijijjjiiijjjjjiiiiijji().iiijjijjijjijiijijiiijjijjijijjijjijijiiijiijjj(key);
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji((UnityEngine.Component)relicSlot, "keep").texture = UnityExtensions.GetTexture(json._icon, "",  true);
                UnityExtensions.iijjiiijiiijjiijiijijjjijijiiiijjiijjijjijijjii((Component)relicSlot, "tex/items/").text = CardDraw.jijjijjjiijiiiijijiiijiijijiiiijiijiiijjjijiijj(count);
                relicSlot.name = key;
            }
        }
        protected override void InitSlots()
        {
            // Starts at 1, so slot 0 keeps whatever active state it already had, while every later
            // slot is switched on.
            for (int i = 1; i < _activeRelicSlots.Length; i++)
            {
                ObjectUtil.SetActive(_activeRelicSlots[i], true);
            }
            ObjectUtil.SetActive(_relicSlotProto.gameObject, true);
            // Caches the frame size that both refresh methods copy before setting the width.
            cachedFrameSize = _activeRelicFrame.sizeDelta;
        }
    }
}
