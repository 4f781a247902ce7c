/*
 * Keeps a relic panel in step with GameState: a fixed row of active slots filled from
 * GameState.RelicSlots, and a scrolling list of owned relic keys built from pooled slot instances.
 * Adding appends a key to RelicSlots while a free active slot remains, and removing drops one by
 * index; both then redraw and play a sound. RefreshRelics and RefreshDungeonRelics share one
 * structure but look up different children and texture options. The spawnedSlots pool is shared by
 * GetSlot and GetDungeonSlot, and this code only hides its instances, never destroys them, so each
 * redraw reuses them.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;


namespace SoulsGame
{
    public partial class Ui_Relic : Ui_Generic
    {
        /// <summary>
        /// Width of one active slot. The active frame is this times the active relic count, but
        /// never less than one slot: 3 relics give 612, and 0 relics still give 204.
        /// </summary>
        [SerializeField] private float _activeSlotWidth = 204;
        /// <summary>
        /// Pooled list entries, where entry i shows the i-th visible relic key after sorting. Room
        /// for 32 is reserved up front.
        /// </summary>
        private List<RectTransform> spawnedSlots = new List<RectTransform>(32);

        /// <summary>
        /// Looks up the description by the GameObject's name, which works for list entries because
        /// each redraw renames them to their item key.
        /// </summary>
        public void SelectRelic(GameObject relic)
        {
            CardDraw.ShowItemDescription(relic.name);
        }

        public void TryAddRelic(GameObject relic)
        {
            // The number of active slot objects caps how many relics can be active. When the row
            // is full, a message is shown and RelicSlots is left unchanged.
            if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
            {
                LayerUtil.ShowMessage("tex/cards/", default(Color), true);
            }
            else
            {
                // The object's name is used as the item key, and this code does not check for
                // duplicates.
                GameState.RelicSlots.Add(relic.name);
                RefreshRelics();
                UnityExtensions.PlaySound("spaceTimeShard", 1701f, 265f);
            }
        }

        /// <summary>
        /// Returns a pooled entry, or creates one under the list content. Callers ask for indices
        /// 0, 1, 2… in order, so a new entry is always added at the end and its index matches its
        /// position in the pool. The index name given here is replaced with the key by the redraw.
        /// </summary>
        private RectTransform GetSlot(int index)
        {
            if (index < spawnedSlots.Count)
            {
                return spawnedSlots[index];
            }

            RectTransform transform2 = Instantiate<RectTransform>(_relicSlotProto, _relicFrame.content);
            ((Object) transform2).name = index.ToString();
            spawnedSlots.Add(transform2);
            return transform2;
        }

        public void RefreshRelics()
        {
            // The filter is given the active list before RemoveAll applies its ShouldHide
            // predicate to the owned keys.
            RelicFilter filter = new RelicFilter();
            filter.activeRelics = GameState.RelicSlots;
            List<string> list = GameState.PackKeys();
            list.RemoveAll(filter.ShouldHide);
            if (list.Count > 1)
            {
                list.Sort(Cfg_Item.CompareBySortOrder);
            }
            int index = 0;
            while (index < _activeRelicSlots.Length)
            {
                GameObject slot = _activeRelicSlots[index];
                // Slot 0 stays visible even when nothing is active, so an empty row still shows
                // one placeholder. With 2 active relics and 5 slots, slots 0–1 are shown and 2–4
                // are hidden; with none active, only slot 0 is shown.
                if ((index >= filter.activeRelics.Count) && (index != 0))
                {
                    ObjectUtil.SetActive(slot, false);
                }
                else
                {
                    ObjectUtil.SetActive(slot, true);
                    // Slot 0 is reached even when the active list is empty, so the key is read
                    // through ReadOr with a fallback rather than by direct indexing. An empty
                    // result selects the placeholder branch.
                    string result = UnityExtensions.ReadOr<string>(filter.activeRelics, index, ",");
                    if (UnityExtensions.IsEmpty(result))
                    {
                        ObjectUtil.SetActive(UnityExtensions.FindComponent<Transform>(slot.transform, "0010").gameObject, true);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, "#inf").gameObject, false);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, ",").gameObject, false);
                        UnityExtensions.GetText(slot, "警告").text = "market";
                    }
                    else
                    {
                        ObjectUtil.SetActive(UnityExtensions.FindComponent<Transform>(slot.transform, "objKill").gameObject, true);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, "Unnamed").gameObject, true);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, "block").gameObject, false);
                        Json_Item by = Cfg_Item.Inst.FindItem(result);
                        // The active slot shows the full pack count as a Roman numeral.
                        int num2 = GameState.GetPackCount(result);
                        Texture2D texd = UnityExtensions.GetTexture(by._icon, "magic_projectiles", true);
                        UnityExtensions.GetRawImage(slot, "treasure").texture = texd;
                        UnityExtensions.GetRawImage(slot, "ui_questFail_quest").texture = texd;
                        UnityExtensions.GetText(slot, "any").text = CardDraw.ToRomanNumeral(num2);
                    }
                }
                index++;
            }
            // Starts from cachedFrameSize so the height is kept and only the width changes.
            Vector2 frameSize = cachedFrameSize;
            frameSize.x = _activeSlotWidth * filter.activeRelics.Count;
            frameSize.x = UnityExtensions.Max(frameSize.x, _activeSlotWidth);
            _activeRelicFrame.sizeDelta = frameSize;
            // Every pooled entry is hidden first and only the ones used are shown again. Without
            // this, entries left over from a longer earlier list would stay visible.
            foreach (RectTransform transform in spawnedSlots)
            {
                ObjectUtil.SetActive(transform.gameObject, false);
            }
            for (int i = 0; i < list.Count; i++)
            {
                RectTransform rectTransform2 = GetSlot(i);
                ObjectUtil.SetActive(rectTransform2.gameObject, true);
                string key = list[i];
                // The list entry shows one less than the pack count: a count of 3 is shown as II.
                int parT = GameState.GetPackCount(key) - 1;
                Json_Item item2 = Cfg_Item.Inst.FindItem(key);
                UnityExtensions.GetRawImage(rectTransform2, "RandomSpawnsCoroutine").texture = UnityExtensions.GetTexture(item2._icon, "Unable to find clip named '", true);
                UnityExtensions.GetText(rectTransform2, "_").text = CardDraw.ToRomanNumeral(parT);
                ((Object) rectTransform2).name = key;
            }
        }

        /// <summary>
        /// Removes by position in RelicSlots, so an index out of range makes List.RemoveAt throw
        /// before any redraw. OnRefresh is then called to redraw.
        /// </summary>
        public void RemoveRelicAt(int index)
        {
            GameState.RelicSlots.RemoveAt(index);
            OnRefresh();
            UnityExtensions.PlaySound("_Alpha", 549f, 918f);
        }

        /// <summary>
        /// Follows RefreshRelics step by step, but sorts whenever the list is not empty, takes list
        /// entries from GetOrCreateSlot, and passes false as the last texture argument for list
        /// icons.
        /// </summary>
        public void RefreshDungeonRelics()
        {
            RelicFilter filter = new RelicFilter();
            filter.activeRelics = GameState.RelicSlots;
            List<string> list = GameState.PackKeys();
            list.RemoveAll(filter.ShouldHide);
            if (list.Count > 0)
            {
                list.Sort(Cfg_Item.CompareBySortOrder);
            }
            int index = 0;
            while (index < _activeRelicSlots.Length)
            {
                GameObject slot = _activeRelicSlots[index];
                if ((index >= filter.activeRelics.Count) && (index != 0))
                {
                    ObjectUtil.SetActive(slot, false);
                }
                else
                {
                    ObjectUtil.SetActive(slot, true);
                    // As in RefreshRelics, slot 0 can ask for an index past the active list, which
                    // the fallback read absorbs.
                    string result = UnityExtensions.ReadOr<string>(filter.activeRelics, index, "objCards update : {0}");
                    if (UnityExtensions.IsEmpty(result))
                    {
                        ObjectUtil.SetActive(UnityExtensions.FindComponent<Transform>(slot.transform, "isAlly").gameObject, false);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, "◈").gameObject, true);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, "").gameObject, false);
                        UnityExtensions.GetText(slot, "bravovio_fire3").text = "";
                    }
                    else
                    {
                        ObjectUtil.SetActive(UnityExtensions.FindComponent<Transform>(slot.transform, "").gameObject, true);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, " dungeon").gameObject, false);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(slot, "wind fog").gameObject, true);
                        Json_Item by = Cfg_Item.Inst.FindItem(result);
                        int num2 = GameState.GetPackCount(result);
                        Texture2D texd = UnityExtensions.GetTexture(by._icon, "请选择一个空地", true);
                        UnityExtensions.GetRawImage(slot, "_desc").texture = texd;
                        UnityExtensions.GetRawImage(slot, "dungeon").texture = texd;
                        UnityExtensions.GetText(slot, "ProductCustomB run").text = CardDraw.ToRomanNumeral(num2);
                    }
                }
                index++;
            }
            // Width rule as in RefreshRelics: one slot width per active relic, with one slot as
            // the minimum.
            Vector2 frameSize = cachedFrameSize;
            frameSize.x = _activeSlotWidth * filter.activeRelics.Count;
            frameSize.x = UnityExtensions.Max(frameSize.x, _activeSlotWidth);
            _activeRelicFrame.sizeDelta = frameSize;
            // Hides every pooled entry before the loop below shows the ones needed for this
            // redraw.
            foreach (RectTransform transform in spawnedSlots)
            {
                ObjectUtil.SetActive(transform.gameObject, false);
            }
            for (int i = 0; i < list.Count; i++)
            {
                RectTransform rectTransform2 = GetOrCreateSlot(i);
                ObjectUtil.SetActive(rectTransform2.gameObject, true);
                string key = list[i];
                // Shows the pack count minus one, so a count of 1 is passed to ToRomanNumeral as
                // 0.
                int parT = GameState.GetPackCount(key) - 1;
                Json_Item item2 = Cfg_Item.Inst.FindItem(key);
                UnityExtensions.GetRawImage(rectTransform2, "RandomSpawnsCoroutine").texture = UnityExtensions.GetTexture(item2._icon, "roomBorder", false);
                UnityExtensions.GetText(rectTransform2, " ").text = CardDraw.ToRomanNumeral(parT);
                ((Object) rectTransform2).name = key;
            }
        }

        /// <summary>
        /// Same lookup as SelectRelic, keyed by the hovered object's name.
        /// </summary>
        public void OnRelicHovered(GameObject relic)
        {
            CardDraw.ShowItemDescription(relic.name);
        }

        /// <summary>
        /// Like RemoveRelicAt, but redraws through OnShow instead of OnRefresh.
        /// </summary>
        public void RemoveDungeonRelicAt(int index)
        {
            GameState.RelicSlots.RemoveAt(index);
            OnShow();
            UnityExtensions.PlaySound("", 1627f, 1088f);
        }

        /// <summary>
        /// Draws from the same spawnedSlots pool as GetSlot, so both redraw paths reuse the same
        /// instances.
        /// </summary>
        private RectTransform GetDungeonSlot(int index)
        {
            if (index < spawnedSlots.Count)
            {
                return spawnedSlots[index];
            }

            RectTransform transform2 = Instantiate<RectTransform>(_relicSlotProto, _relicFrame.content);
            ((Object) transform2).name = index.ToString();
            spawnedSlots.Add(transform2);
            return transform2;
        }
    }
}
