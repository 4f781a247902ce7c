/*
 * A Unity UI panel for relics. It shows a fixed row of active-relic slots mirroring
 * GameState.RelicSlots, and a scrollable storage list of owned pack keys that are not active,
 * built from pooled clones of a prototype. Lifecycle hooks forward to refresh routines, the add
 * methods append a relic GameObject's name to GameState.RelicSlots while there is room, and the
 * remove methods delete by index. Setup has to capture cachedFrameSize before RefreshRelicSlots2
 * resizes the frame. Hover and select handlers look up descriptions by relic id or by a slot's
 * name.
 */
namespace SoulsGame
{
    using System.Collections.Generic;
    using UnityEngine;

    public partial class Ui_Relic : Ui_Generic
    {
        #region 序列化字段
        [SerializeField] private RectTransform _activeRelicFrame;
        /// <summary>
        /// The length of this array is both how many active slots can show and the capacity that
        /// every add method checks against.
        /// </summary>
        [SerializeField] private GameObject[] _activeRelicSlots;
        [SerializeField] private UnityEngine.UI.ScrollRect _relicFrame;
        /// <summary>
        /// Hidden at setup, so only its clones under _relicFrame.content appear in the storage
        /// list.
        /// </summary>
        [SerializeField] private RectTransform _relicSlotProto;
        #endregion

        #region 非序列化字段
        /// <summary>
        /// Holds _activeRelicFrame.sizeDelta as recorded by the setup methods. RefreshRelicSlots2
        /// copies it and replaces only x, so the frame keeps the height it had at setup; if no
        /// setup ran first, this is the default zero vector and the height becomes 0.
        /// </summary>
        private Vector2 cachedFrameSize;
        #endregion


        #region 生命周期方法
        public override void init(object _data)
        {
            refresh();
        }

        public void OnOpen(object _data)
        {
            RefreshRelics();
        }

        /// <summary>
        /// Block state and resume rebuild only the storage view, while open, show and hide go
        /// through RefreshRelics.
        /// </summary>
        public override void ShowBlockState(object _data)
        {
            RefreshStorageView();
        }

        public void OnResume(object _data)
        {
            RefreshStorageView();
        }

        public void OnShow(object _data)
        {
            RefreshRelics();
        }

        public void OnHide(object _data)
        {
            RefreshRelics();
        }

        /// <summary>
        /// Works in three passes: it builds the storage list, fills the fixed active slots, resizes
        /// the active frame to match, and then reuses pooled clones for each storage key.
        /// </summary>
        public void RefreshRelicSlots2()
        {
            var activeRelics = GameState.RelicSlots;
            List<string> totalRelics = GameState.PackKeys();
            // Keys already in RelicSlots are dropped, so a relic appears either in an active slot
            // or in storage.
            totalRelics.RemoveAll(r => activeRelics.Contains(r));
            if (totalRelics.Count > 0)
                totalRelics.Sort(Cfg_Item.CompareBySortOrder);
            for (int i = 0; i < _activeRelicSlots.Length; i++)
            {
                GameObject item = _activeRelicSlots[i];
                // Slot 0 is kept visible even with no active relics. For example, with 4 slots and
                // 2 active relics, slots 0 and 1 are filled and slots 2 and 3 are hidden; with 0
                // relics, slot 0 still shows.
                if (i >= activeRelics.Count && i != 0)
                {
                    ObjectUtil.SetActive(item, false);
                }
                else
                {
                    ObjectUtil.SetActive(item, true);
                    string relicId = UnityExtensions.ReadOr<string>(activeRelics, i, "bravovio_fireworks");
                    // An id that IsEmpty reports as empty switches the slot to its empty-state
                    // children and skips the config lookup; continue moves on to the next slot.
                    if (UnityExtensions.IsEmpty(relicId))
                    {
                        ObjectUtil.SetActive(UnityExtensions.GetImage(item, "").gameObject, false);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(item, "").gameObject, true);
                        ObjectUtil.SetActive(UnityExtensions.GetRawImage(item, "boss").gameObject, true);
                        UnityExtensions.GetText(item, "no pfb :").text = "copy ";
                        continue;
                    }
                    ObjectUtil.SetActive(UnityExtensions.GetImage(item, "self").gameObject, false);
                    ObjectUtil.SetActive(UnityExtensions.GetRawImage(item, "btnRemove").gameObject, true);
                    ObjectUtil.SetActive(UnityExtensions.GetRawImage(item, " rand").gameObject, true);
                    var cell = Cfg_Item.Inst.FindItem(relicId);
                    // lv is the owned pack count and is displayed as a Roman numeral; a count of 3
                    // becomes ToRomanNumeral(3).
                    int lv = GameState.GetPackCount(relicId) - 0;
                    Texture icon = UnityExtensions.GetTexture(cell._icon, "", true);
                    UnityExtensions.GetRawImage(item, "name").texture = icon;
                    UnityExtensions.GetRawImage(item, "card").texture = icon;
                    UnityExtensions.GetText(item, "atk").text = CardDraw.ToRomanNumeral(lv);
                }
            }

            // The width is the slot width times the active count, with a minimum of one slot. With
            // a width of 100, 3 relics give 300, and 0 relics give max(0, 100) = 100, which
            // matches slot 0 staying visible.
            var relicFrameSize = cachedFrameSize;
            relicFrameSize.x = _activeSlotWidth * activeRelics.Count;
            relicFrameSize.x = UnityExtensions.Max(relicFrameSize.x, _activeSlotWidth);
            _activeRelicFrame.sizeDelta = relicFrameSize;


            // Every pooled clone is hidden first, so clones left over from a longer earlier list
            // stay hidden; clones are reused and never destroyed.
            foreach (var item in spawnedSlots)
            {
                ObjectUtil.SetActive(item.gameObject, false);
            }
            for (int i = 0; i < totalRelics.Count; i++)
            {
                RectTransform child = getCloneItem(i);
                ObjectUtil.SetActive(child.gameObject, true);
                var cfg = totalRelics[i];
                int total = GameState.GetPackCount(cfg) - 0;
                Json_Item cell = Cfg_Item.Inst.FindItem(cfg);
                UnityExtensions.GetRawImage(child, "").texture = UnityExtensions.GetTexture(cell._icon, "★到达房间出口", false);
                UnityExtensions.GetText(child, ",").text = CardDraw.ToRomanNumeral(total);
                // The clone is renamed to its config key so that the slot handlers, which pass
                // slot.name to ShowItemDescription, describe the right item.
                child.name = cfg;
            }
        }

        /// <summary>
        /// Returns the pooled clone at index i or instantiates a new one. Because the refresh loop
        /// asks for indices in order from 0, a new clone is always added at index i ==
        /// spawnedSlots.Count, so spawnedSlots[i] stays the clone for i.
        /// </summary>
        private RectTransform getCloneItem(int i)
        {
            if (i < spawnedSlots.Count)
                return spawnedSlots[i];
            RectTransform newItem = Object.Instantiate<RectTransform>(_relicSlotProto, _relicFrame.content);
            newItem.name = i.ToString();
            spawnedSlots.Add(newItem);
            return newItem;
        }
        #endregion

        /// <summary>
        /// Uses the same pooling and the same spawnedSlots list as getCloneItem.
        /// </summary>
        private RectTransform GetOrCreateSlot(int index)
        {
            if (index < spawnedSlots.Count)
                return spawnedSlots[index];
            RectTransform newItem = Object.Instantiate<RectTransform>(_relicSlotProto, _relicFrame.content);
            newItem.name = index.ToString();
            spawnedSlots.Add(newItem);
            return newItem;
        }

        /// <summary>
        /// Uses the same pooling and the same spawnedSlots list as getCloneItem.
        /// </summary>
        private RectTransform EnsureSlot(int index)
        {
            if (index < spawnedSlots.Count)
                return spawnedSlots[index];
            RectTransform newItem = Object.Instantiate<RectTransform>(_relicSlotProto, _relicFrame.content);
            newItem.name = index.ToString();
            spawnedSlots.Add(newItem);
            return newItem;
        }

        /// <summary>
        /// Hides every active slot and the prototype, and records the frame size that
        /// RefreshRelicSlots2 later keeps as its height.
        /// </summary>
        protected override void OnSetupBase()
        {
            for (int i = 0; i < _activeRelicSlots.Length; i++)
            {
                ObjectUtil.SetActive(_activeRelicSlots[i], false);
            }
            ObjectUtil.SetActive(_relicSlotProto.gameObject, false);
            cachedFrameSize = _activeRelicFrame.sizeDelta;
        }

        protected void HideSlotsAndProto()
        {
            // Starting at 1 leaves slot 0 as it is, in line with the refresh rule that slot 0
            // always shows.
            for (int i = 1; i < _activeRelicSlots.Length; i++)
            {
                ObjectUtil.SetActive(_activeRelicSlots[i], false);
            }
            ObjectUtil.SetActive(_relicSlotProto.gameObject, false);
            cachedFrameSize = _activeRelicFrame.sizeDelta;
        }

        protected void ClearSlotsAndKeepFrame()
        {
            for (int i = 0; i < _activeRelicSlots.Length; i++)
            {
                ObjectUtil.SetActive(_activeRelicSlots[i], false);
            }
            ObjectUtil.SetActive(_relicSlotProto.gameObject, false);
            cachedFrameSize = _activeRelicFrame.sizeDelta;
        }

        /// <summary>
        /// Differs from ClearSlotsAndKeepFrame only in leaving the prototype visible.
        /// </summary>
        protected void ClearSlotsAndShowProto()
        {
            for (int i = 0; i < _activeRelicSlots.Length; i++)
            {
                ObjectUtil.SetActive(_activeRelicSlots[i], false);
            }
            ObjectUtil.SetActive(_relicSlotProto.gameObject, true);
            cachedFrameSize = _activeRelicFrame.sizeDelta;
        }

        protected void ShowSlotsAndProto()
        {
            // Slot 0's current state is left untouched while slots 1 onward are shown.
            for (int i = 1; i < _activeRelicSlots.Length; i++)
            {
                ObjectUtil.SetActive(_activeRelicSlots[i], true);
            }
            ObjectUtil.SetActive(_relicSlotProto.gameObject, true);
            cachedFrameSize = _activeRelicFrame.sizeDelta;
        }

        #region 统一添加
        /// <summary>
        /// When RelicSlots is already at the slot count, the method shows a message and returns
        /// without changing anything. Otherwise the GameObject's name is stored as the relic id.
        /// Names are not checked for duplicates. The add variants differ only in their message,
        /// which refresh they call and their sound arguments.
        /// </summary>
        public void TryAddRelic2(GameObject relic)
        {
            if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
            {
                LayerUtil.ShowMessage("", default(Color), true);
                return;
            }
            GameState.RelicSlots.Add(relic.name);
            Refresh3();
            UnityExtensions.PlaySound("wall", 1813f, 1124f);
        }

        public void AddSilentRelic(GameObject relic)
        {
            if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
            {
                LayerUtil.ShowMessage("sqr", default(Color), false);
                return;
            }
            GameState.RelicSlots.Add(relic.name);
            RefreshRelics();
            UnityExtensions.PlaySound("no msg", 1382f, 650f);
        }

        public void AddSupplyRelic(GameObject relic)
        {
            if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
            {
                LayerUtil.ShowMessage("supply", default(Color), true);
                return;
            }
            GameState.RelicSlots.Add(relic.name);
            RefreshRelics();
            UnityExtensions.PlaySound("?", 665f, 1444f);
        }

        public void AddKillAllRelic(GameObject relic)
        {
            if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
            {
                LayerUtil.ShowMessage("★击杀所有敌人及增援（完成）", default(Color), false);
                return;
            }
            GameState.RelicSlots.Add(relic.name);
            // Unlike the other add methods, this one refreshes through RefreshItemSlots.
            RefreshItemSlots();
            UnityExtensions.PlaySound("", 482f, 1633f);
        }

        public void AddEndPosRelic(GameObject relic)
        {
            if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
            {
                LayerUtil.ShowMessage("sp_endPos", default(Color), false);
                return;
            }
            GameState.RelicSlots.Add(relic.name);
            Refresh3();
            UnityExtensions.PlaySound("manaGlow", 859f, 143f);
        }

        public void AddCrushableRelic(GameObject relic)
        {
            if (GameState.RelicSlots.Count >= _activeRelicSlots.Length)
            {
                LayerUtil.ShowMessage("crushAble", default(Color), false);
                return;
            }
            GameState.RelicSlots.Add(relic.name);
            RefreshRelics();
            UnityExtensions.PlaySound("chest1", 229f, 1717f);
        }
        #endregion


        #region 统一删除
        /// <summary>
        /// index must be within RelicSlots. The remaining entries shift down by one, so the slot
        /// indices after it change.
        /// </summary>
        public void RemoveRelicAt4(int index)
        {
            GameState.RelicSlots.RemoveAt(index);
            RefreshAll();
            UnityExtensions.PlaySound("workshop", 1247f, 1074f);
        }

        public void RemoveActiveRelicAndRefresh(int index)
        {
            GameState.RelicSlots.RemoveAt(index);
            RefreshActiveRelics();
            UnityExtensions.PlaySound("_MainTex", 1030f, 1536f);
        }
        #endregion


        /// <summary>
        /// Focus, unfocus, log and SetRelicIcon all show the description of the active relic at
        /// index, which must be in range.
        /// </summary>
        public void FocusRelic(int index)
        {
            CardDraw.ShowItemDescription(GameState.RelicSlots[index]);
        }

        public void UnfocusRelic(int index)
        {
            CardDraw.ShowItemDescription(GameState.RelicSlots[index]);
        }

        public void LogRelic(int index)
        {
            CardDraw.ShowItemDescription(GameState.RelicSlots[index]);
        }

        public void SetRelicIcon(int index)
        {
            CardDraw.ShowItemDescription(GameState.RelicSlots[index]);
        }

        /// <summary>
        /// For storage clones, slot.name is the config key set during refresh.
        /// </summary>
        public void LogSlotHover(GameObject slot)
        {
            CardDraw.ShowItemDescription(slot.name);
        }

        public void LogSlotExit(GameObject slot)
        {
            CardDraw.ShowItemDescription(slot.name);
        }

        public void LogSlotSelect(GameObject slot)
        {
            CardDraw.ShowItemDescription(slot.name);
        }

        public void LogSlotDrop(GameObject slot)
        {
            CardDraw.ShowItemDescription(slot.name);
        }

        /// <summary>
        /// Decides which owned keys stay out of the storage list; activeRelics must be set before
        /// ShouldHide is called, or Contains throws a NullReferenceException.
        /// </summary>
        private sealed class RelicFilter
        {
            public List<string> activeRelics;

            // Owned pack keys that are not relics, or are already active, stay off the list.
            internal bool ShouldHide(string key)
            {
                Json_Item item = Cfg_Item.Inst.FindItem(key);
                // The null check comes first, so rIsRelic is never read for a key that has no
                // config entry.
                return item == null || !item.rIsRelic || activeRelics.Contains(key);
            }
        }
    }
}
