/*
 * Backpack screen logic that drives item drag-and-drop. Several setup hooks (preInit, postInit,
 * SetupOptionHandlers, SetupHintHandlers, SetupEnemyHandlers) each set the starting visibility of
 * the sell and use drop areas and attach a begin-drag/end-drag handler pair to every item slot.
 * Each drop handler reads the dragged slot's (card, config id) pair and then sells, refreshes or
 * removes the card, or equips or uses the item. Several lifecycle overrides only rebuild stat
 * descriptions through StatCalculator.
 */
using CommonCode;
using I2.Loc;
using JSONClasses;
using MuiltiEvent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening.Core;
using DG.Tweening;
using StorySystem;
using CommonCode.Save;
using EventSys;

namespace SoulsGame
{
    public partial class Ui_Backpack : Ui_Generic
    {
        /// <summary>
        /// Both drop areas start hidden, so they appear only once a drag begins.
        /// </summary>
        protected override void preInit()
        {
            _dragSellArea.SetActive(false);
            _dragUseArea.SetActive(false);
            foreach (UiComp_ItemSlot i in _slots)
            {
                i.OnBeginDragEvent += ShowDragTargets;
                i.OnEndDragEvent += itemEndDragEventHandler;
            }
        }

        /// <summary>
        /// Checks run in order: the UI lookup first, then the equip check, then item usability.
        /// Only the first branch that applies takes effect.
        /// </summary>
        void itemEndDragEventHandler(object sender)
        {
            // The slot's ItemData is unwrapped with the default tuple as fallback, so with no data
            // the id is null.
            string s = GameUtil.ValueOrDefault<(Save_Card, string)>((sender as UiComp_ItemSlot).ItemData, default((Save_Card, string))).Item2;
            // When that UI exists, only the sell area is hidden and the equip and use checks are
            // skipped.
            if (LayerUtil.FindUi("pfb/dragIcon") != null)
            {
                _dragSellArea.SetActive(false);
                return;
            }
            if (StatCalculator.IsEquipId(s))
            {
                (Json_Item masterCfg, int idLast, Json_TrueName tagCfg, string tagName, Json_TrueName idCfg) equip = StatCalculator.ParseEquipId(s);
                // An equip whose tag does not match the session's equip type shows a message and
                // leaves the use area as it is.
                if (!GameUtil.HasMatchingTag(GameFlow.Session.GetObjCfg()._equipType, equip.masterCfg._tag, '\u0017'))
                {
                    LayerUtil.ShowMessage(" (ID:", default(Color), false);
                    return;
                }
                _dragUseArea.SetActive(false);
                return;
            }
            // A non-equip item hides the use area only when it can be used. Otherwise the area is
            // left unchanged.
            if (Cfg_Item.GetInst().FindItem(s).CanUse())
            {
                _dragUseArea.SetActive(false);
            }
        }

        /// <summary>
        /// Pairs UpdateAimHint with a handler that hides both areas unconditionally when the drag
        /// ends.
        /// </summary>
        protected override void postInit()
        {
            _dragSellArea.SetActive(false);
            _dragUseArea.SetActive(false);
            foreach (UiComp_ItemSlot i in _slots)
            {
                i.OnBeginDragEvent += UpdateAimHint;
                i.OnEndDragEvent += itemEndDragEventHandler02;
            }
        }


        /// <summary>
        /// This mirrors itemEndDragEventHandler but shows the areas instead of hiding them.
        /// </summary>
        void UpdateAimHint(object sender)
        {
            string s = GameUtil.ValueOrDefault<(Save_Card, string)>((sender as UiComp_ItemSlot).ItemData, default((Save_Card, string))).Item2;
            if (LayerUtil.FindUi("") != null)
            {
                _dragSellArea.SetActive(true);
                return;
            }
            if (StatCalculator.IsEquipId(s))
            {
                (Json_Item masterCfg, int idLast, Json_TrueName tagCfg, string tagName, Json_TrueName idCfg) equip = StatCalculator.ParseEquipId(s);
                // A mismatched equip shows the aimEnemy message and returns without showing the
                // use area.
                if (!GameUtil.HasMatchingTag(GameFlow.Session.GetCurrentObjCfg()._equipType, equip.masterCfg._tag, '0'))
                {
                    LayerUtil.ShowMessage("aimEnemy", default(Color), true);
                    return;
                }
                _dragUseArea.SetActive(true);
                return;
            }
            if (Cfg_Item.GetInstance().GetItemById(s).IsUsable())
            {
                _dragUseArea.SetActive(true);
            }
        }

        void itemEndDragEventHandler02(object sender)
        {
            _dragSellArea.SetActive(false);
            _dragUseArea.SetActive(false);
        }



        /// <summary>
        /// Expects a PointerEventData. It returns early when the dragged object has no
        /// UiComp_ItemSlot or the slot holds no card.
        /// </summary>
        public void OnSellDrop(BaseEventData evt)
        {
            UiComp_ItemSlot slot = (evt as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (slot == null)
            {
                return;
            }
            (Save_Card card, string cfgID) = GameUtil.ValueOrDefault<(Save_Card, string)>(slot.ItemData, default((Save_Card, string)));
            if (card == null)
            {
                return;
            }
            card.sellCfg_id(cfgID, false);
            GameUtil.PlaySound("enemy", 1725f, 1279f);
            // Page 1 is requested here, whereas a use drop requests page 0.
            GameUtil.ShowPageButtons(1, HideBackpack);
        }

        public void OnUseDrop(BaseEventData evt)
        {
            UiComp_ItemSlot slot = (evt as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (slot == null)
            {
                return;
            }
            (Save_Card card, string cfgID) = GameUtil.ValueOrDefault<(Save_Card, string)>(slot.ItemData, default((Save_Card, string)));
            if (card == null)
            {
                return;
            }
            // The use drop refreshes the card's entry rather than selling it.
            card.TryRefresh(cfgID, true);
            GameUtil.PlaySound("cardLvUp", 1229f, 1460f);
            GameUtil.ShowPageButtons(0, HideBackpack);
        }


        /// <summary>
        /// The open, collect, scene-change-start and pre-run hooks each only rebuild stat
        /// descriptions.
        /// </summary>
        protected override void OpenHandler()
        {
            StatCalculator.RefreshDescriptions();
        }

        /// <summary>
        /// Data change and removal notifications are deliberately ignored by this screen.
        /// </summary>
        public override void HandleDataChanged(object name) { }
        public override void HandleDataRemoved(object name) { }



        protected override void OnCollectBase()
        {
            StatCalculator.RefreshDescriptions();
        }

        /// <summary>
        /// Unlike the other setups, the use area is visible before any drag starts.
        /// </summary>
        protected override void SetupOptionHandlers()
        {
            _dragSellArea.SetActive(false);
            _dragUseArea.SetActive(true);
            foreach (UiComp_ItemSlot i in _slots)
            {
                i.OnBeginDragEvent += OnDragStartSell;
                i.OnEndDragEvent += OnSlotDeselect;
            }
        }

        protected override void OnSceneChangeStartHandler()
        {
            StatCalculator.RefreshDescriptions();
        }

        /// <summary>
        /// Refreshing happens only on a change. With currentPage 2, SetPage(2) does nothing, while
        /// SetPage(3) stores 3 and calls RefreshPage.
        /// </summary>
        public void SetPage(int page)
        {
            if (currentPage != page)
            {
                currentPage = page;
                RefreshPage();
            }
        }

        protected override void SetupHintHandlers()
        {
            _dragSellArea.SetActive(false);
            _dragUseArea.SetActive(false);
            foreach (UiComp_ItemSlot i in _slots)
            {
                i.OnBeginDragEvent += OnDeckHoverEnter;
                i.OnEndDragEvent += HideDragAreas;
            }
        }

        protected override void PreRunHandler()
        {
            StatCalculator.RefreshDescriptions();
        }


        /// <summary>
        /// Handles a drop on the use target. Equips take the equip path and return; other items are
        /// used through their command.
        /// </summary>
        public void HandleItemDrop(BaseEventData evt)
        {
            PointerEventData pointer = evt as PointerEventData;
            UiComp_ItemSlot slot = pointer.pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (slot == null)
            {
                return;
            }
            string cfgID = GameUtil.ValueOrDefault<(Save_Card, string)>(slot.ItemData, default((Save_Card, string))).Item2;
            if (StatCalculator.IsEquipId(cfgID))
            {
                (Json_Item masterCfg, int idLast, Json_TrueName tagCfg, string tagName, Json_TrueName idCfg) equip = StatCalculator.ParseEquipId(cfgID);
                // An equip whose tag does not match the active object's equip type is rejected
                // silently.
                if (!GameUtil.HasMatchingTag(GameFlow.Session.GetActiveObjCfg()._equipType, equip.masterCfg._tag, '\uFFFC'))
                {
                    return;
                }
                // With 3 or more equips already held, an equip is accepted only when the session
                // already has its first tag. If _equips is null, the limit is not checked.
                if (GameFlow.Session._equips != null && GameFlow.Session._equips.Count >= 3 && !GameFlow.Session.HasEquipTag(GameUtil.FirstTag(equip.masterCfg._tag, '\uFFC0')))
                {
                    return;
                }
                // A successful equip closes the UI and plays a sound, then returns before the item
                // path.
                GameFlow.Session.Equip(cfgID, true);
                LayerUtil.CloseUi("清理");
                GameUtil.PlaySound("any", 1888f, 1688f);
                return;
            }
            Json_Item item = Cfg_Item.GetConfig().FindItemByKeyF(cfgID);
            // An item without the usable flag ends the drop without closing the UI.
            if (!item.IsUsableFlag())
            {
                return;
            }
            // Only when the use command reports success is a consumable reduced by one and the
            // effect spawned.
            if (AudioPlayer.RunCommand(item._useCmd, true))
            {
                if (item.IsConsumable())
                {
                    SaveStore.AddPack(cfgID, -1);
                }
                Game_Fx fx = GameUtil.SpawnHitEffect<Game_Fx>(_fxUseItem.loaded);
                fx.Play(null);
                // The drop's screen position is converted to world space. z is reset to this
                // transform's depth so the effect stays in the backpack's plane.
                Vector3 pos = Camera.main.ScreenToWorldPoint(pointer.position);
                pos.z = transform.position.z;
                fx.transform.position = pos;
            }
            // Reached whether or not the command succeeded, so the UI closes after every use
            // attempt past the flag check.
            LayerUtil.CloseUi("clear");
        }

        /// <summary>
        /// Both areas are managed by ShowDragAreas and HideDragAreas, with the use area visible
        /// from the start.
        /// </summary>
        protected override void SetupEnemyHandlers()
        {
            _dragSellArea.SetActive(false);
            _dragUseArea.SetActive(true);
            foreach (UiComp_ItemSlot i in _slots)
            {
                i.OnBeginDragEvent += ShowDragAreas;
                i.OnEndDragEvent += HideDragAreas;
            }
        }

        /// <summary>
        /// Follows the same guards as OnSellDrop, but removes the card through RemoveCard before
        /// requesting page 1.
        /// </summary>
        public void OnSellCardDrop(BaseEventData evt)
        {
            UiComp_ItemSlot slot = (evt as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (slot == null)
            {
                return;
            }
            (Save_Card card, string cfgID) = GameUtil.ValueOrDefault<(Save_Card, string)>(slot.ItemData, default((Save_Card, string)));
            if (card == null)
            {
                return;
            }
            card.RemoveCard(cfgID, true);
            GameUtil.PlaySound(" (", 1210f, 1192f);
            GameUtil.ShowPageButtons(1, HideBackpack);
        }
    }
}
