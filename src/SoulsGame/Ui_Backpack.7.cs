/*
 * Handles drag and drop of backpack item slots: it shows or hides the sell and use drop areas and
 * reacts when an item is dropped. Each handler reads the dragged slot's ItemData as a (Save_Card,
 * string) pair, falling back to the default pair. Dropping on a card slot removes the item from
 * its card, and dropping back detaches it; both then play a sound and show page buttons with
 * ClearTooltip. Any other drop either equips a skill card or runs an item's use command, then
 * refreshes a layer.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace SoulsGame
{
    public partial class Ui_Backpack : Ui_Generic
    {
        /// <summary>
        /// Starts with only the sell area visible. The + operator chains each handler onto the
        /// delegate already stored under another key of the same slot, so earlier handlers still
        /// run.
        /// </summary>
        protected override void PlayEnterAnimation()
        {
            ObjectUtil.SetActive(_dragSellArea, true);
            ObjectUtil.SetActive(_dragUseArea, false);
            foreach (var item in _slots)
            {
                item["1110"] = item[">"] + new Action<object>(OnSlotDragBegin);
                item["melee"] = item["isAlly"] + new Action<object>(ShowSellArea2);
            }
        }
        /// <summary>
        /// Hides both drop areas; the object argument is ignored.
        /// </summary>
        private void HideDragAreas(object p)
        {
            ObjectUtil.SetActive(_dragSellArea, false);
            ObjectUtil.SetActive(_dragUseArea, false);
        }
        public void OnDropOnCardSlot(BaseEventData _evd)
        {
            UiComp_ItemSlot slot = (_evd as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (slot == null)
            {
                return;
            }
            // When ItemData is not this pair, ValueOr gives the default tuple, so card is null and
            // the method returns without acting.
            var (card, guid) = UnityExtensions.ValueOr<ValueTuple<Save_Card, string>>(slot.ItemData, default(ValueTuple<Save_Card, string>));
            if (card == null)
            {
                return;
            }
            card.RemoveItem(guid, true);
            UnityExtensions.PlaySound(
                "", 207f, 645f);
            // Same follow-up as in onItemDropBack, but with page 1 instead of 0.
            UnityExtensions.ShowPageButtons(
                1, 
                ClearTooltip
                );
        }
        /// <summary>
        /// Shows both drop areas at once.
        /// </summary>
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
        /// <summary>
        /// Always goes back to page 0.
        /// </summary>
        private void ResetPage()
        {
            SelectPage(0);
        }
        public void onItemDrop(BaseEventData _evd)
        {
            PointerEventData ped = _evd as PointerEventData;
            // Item2 of the default tuple is null when ItemData is not a pair.
            string guid = UnityExtensions.ValueOr<ValueTuple<Save_Card, string>>(ped.pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default(ValueTuple<Save_Card, string>)).Item2;
            // Skill card keys take the equip path and return early, so they never reach the
            // use-command path below.
            if (CardDraw.IsSkillCardKey(guid))
            {
                var parsed = CardDraw.ParseCardKey(guid);
                // The card is refused unless its tag appears in the session's allowed equip types.
                if (!UnityExtensions.ContainsTag(GameFlow.Session.GetObjCfg()._equipType, parsed.Item1._tag, '\u0012'))
                {
                    return;
                }
                // For example, with 3 equips already held, the card is equipped only if the
                // session already has its first tag token; with fewer equips, or a null list, this
                // check passes.
                if (GameFlow.Session._equips != null && GameFlow.Session._equips.Count >= 3 && !GameFlow.Session.HasEquipTag(UnityExtensions.FirstToken(parsed.Item1._tag, '\uff97')))
                {
                    return;
                }
                GameFlow.Session.Equip(guid, false);
                LayerUtil.Refresh("self");
                UnityExtensions.PlaySound("★击杀所有敌人及增援（残余 {0} 增援 {1}）", 674f, 320f);
                return;
            }
            // Plain items go through the use path only if they have a use command.
            Json_Item json2 = Cfg_Item.Get().FindItem(guid);
            if (!json2.HasUseCmd())
            {
                return;
            }
            if (AudioPlayer.ExecuteCmd(json2._useCmd,
                true))
            {
                // One unit leaves the pack only when the command succeeds and HasNoConfigError is
                // true.
                if(json2.HasNoConfigError())
                {
                    GameState.AddPack(guid, -1);
                }
                Game_Fx fx = UnityExtensions.SpawnHitEffect<Game_Fx>(
                    _fxUseItem.loaded);
                fx.Play(null);
                var pos = Camera.main.ScreenToWorldPoint(ped.position);
                // Keeps this UI's depth so the effect lines up with the drop point on screen.
                pos.z = transform.position.z;
                fx.transform.position = pos;
            }
            // This refresh runs whether or not the command succeeded.
            LayerUtil.Refresh("no init state : ");
        }
        public void OnItemDragStart(BaseEventData _evd)
        {
            string guid = UnityExtensions.ValueOr<ValueTuple<Save_Card, string>>((_evd as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default(ValueTuple<Save_Card, string>)).Item2;
            Ui_Generic ui = LayerUtil.FindUi("Unknown");
            // If no UI is found under that name, the drag start is not passed on.
            if (ui != null)
            {
                ui["onDragStart"].Invoke(guid);
            }
        }
        /// <summary>
        /// Shows only the use area.
        /// </summary>
        private void ShowUseArea(object p)
        {
            ObjectUtil.SetActive(_dragSellArea, false);
            ObjectUtil.SetActive(_dragUseArea, true);
        }
    }
}
