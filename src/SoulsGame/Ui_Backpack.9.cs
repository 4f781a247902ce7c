/*
 * Fills a paged backpack view from the saved pack contents and handles hover and drag-and-drop on
 * its item slots. Refresh2 rebuilds the filtered, sorted id list, derives the page count, styles
 * the page buttons and binds each slot to one id from the current page. The ItemData tuples that
 * Refresh2 writes into the slots are what the hover and drop handlers read back to learn which
 * card or item was dragged. A drop on the use area either equips a card on the current session or
 * runs an item's use command, then closes a UI layer.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    public partial class Ui_Backpack : Ui_Generic
    {


        #region 操作按钮

        private void GoToNextPage()
        {
            SetPage(1);
        }

        private void GoToFirstPage()
        {
            ChangePage(0);
        }

        /// <summary>
        /// Only a changed page triggers Refresh, so selecting the page already shown does nothing;
        /// the value is not range-checked here, and Refresh2 clamps currentPage when it runs.
        /// </summary>
        public void ShowPage(int page)
        {
            if (currentPage != page)
            {
                currentPage = page;
                Refresh();
            }
        }

        #endregion

        #region 刷新UI
        public override void Refresh2()
        {
            itemIds = SaveStore.PackKeys();
            // Card ids always stay in the list; any other id is removed when no config entry is
            // found for it or the entry is a relic.
            itemIds.RemoveAll(val =>
            {
                if (StatCalculator.IsCard(val))
                    return false;
                Json_Item item = Cfg_Item.Inst.FindItemByKeyC(val);
                return item == null || item.rIsRelic;
            });
            if (itemIds.Count > 0)
                itemIds.Sort(Cfg_Item.CompareItems);
            // Ceiling division of item count by slots per page, e.g. 45 items and 20 slots gives
            // 44 / 20 + 1 = 3; with 0 items C# truncation gives -1 / 20 = 0, so there is still one
            // page.
            pageCount = (itemIds.Count - 1) / _slots.Length + 1;
            // Caps the page count at the number of page buttons, so items beyond the last button's
            // page cannot be reached.
            pageCount = GameUtil.Min(pageCount, _btnPages.Length);

            // Starts at 1, so the first page button's visibility is never changed here; buttons 1
            // to pageCount - 1 are shown and the rest hidden.
            for (int i = 1; i < _btnPages.Length; i++)
            {
                if (i < pageCount)
                {
                    ObjectUtil.SetActive(_btnPages[i].gameObject, true);
                }
                else
                {
                    ObjectUtil.SetActive(_btnPages[i].gameObject, false);
                }
            }

            // Among the visible buttons, the one matching currentPage gets white and the larger
            // size, and every other one gets the not-shown colour and the small size. This runs
            // before the clamp below, so it uses currentPage as it stands.
            for (int i = 1; i < pageCount; i++)
            {
                var img = _btnPages[i];
                if (i != currentPage)
                {
                    img.color = _colorPageNotShow;
                    img.rectTransform.sizeDelta = new Vector2(590, 2);
                }
                else
                {
                    img.color = Color.white;
                    img.rectTransform.sizeDelta = new Vector2(1241, 1626);
                }
            }

            // Pulls the page back into range, e.g. if the list shrinks to 2 pages while
            // currentPage is 2, it becomes 1.
            currentPage = GameUtil.Clamp(currentPage, 0, pageCount - 1);
            int startIndex = currentPage * _slots.Length;
            for (int i = 0; i < _slots.Length; i++)
            {
                var slot = _slots[i];
                int index = startIndex + i;
                // Slots past the end of the list are reset: no icon, label shown, null ItemData
                // and no material.
                if (index >= itemIds.Count)
                {
                    ObjectUtil.SetActive(slot.IconImage.gameObject, false);
                    ObjectUtil.SetActive(slot.ItemLabel.gameObject, true);
                    ObjectUtil.SetActive(slot.SlotObject, true);
                    slot.ItemData = null;
                    slot.IconImage.material = null;
                    continue;
                }

                ObjectUtil.SetActive(slot.IconImage.gameObject, true);
                ObjectUtil.SetActive(slot.ItemLabel.gameObject, false);
                var tarName = itemIds[index];
                Json_Item item;
                if (!StatCalculator.IsCard(tarName))
                {
                    item = Cfg_Item.Instance().FindItem(tarName);
                    // Clears the material so a reused slot does not keep an enchant material from
                    // a card it showed earlier.
                    slot.IconImage.material = null;
                }
                else
                {
                    var card = StatCalculator.GetCard(tarName);
                    item = card.Item1;
                    if (card.Item3 != null)
                    {
                        var enchants = Cfg_BasePfb.GetInstance()._color._enchant;
                        // The enchant material is looked up by the card's colour key, with null as
                        // the fallback when no entry matches.
                        slot.IconImage.material = GameUtil.FindKeyVal<Material>(enchants, card.Item3._color, null);
                    }
                    else
                    {
                        slot.IconImage.material = null;
                    }
                }

                int temCndNum = SaveStore.GetPackCount(tarName);
                slot.IconImage.texture = GameUtil.GetTexture(item._icon, "tex/ui/", false);
                // The count is shown only when it is positive; otherwise the label gets a
                // blank-looking string.
                slot.ItemLabel.text = temCndNum > 0 ? temCndNum.ToString() : "  ";
                // Slots filled here always carry a null Save_Card, so OnCardDropped and
                // OnCardReleased return early for them.
                slot.ItemData = new ValueTuple<Save_Card, string>(null, tarName);
                if (GameFlow.Session != null && !GameFlow.Session.rIsSkillCard && item.HasObjMods4())
                {
                    // SlotObject is shown only when the item's tag is not found in the session
                    // config's equip type; without a session, for a skill-card session, or without
                    // the mods check passing, it is hidden.
                    bool cndInEquips = !GameUtil.HasTag(GameFlow.Session.GetCfg()._equipType, item._tag, '\u001F');
                    ObjectUtil.SetActive(slot.SlotObject, cndInEquips);
                }
                else
                {
                    ObjectUtil.SetActive(slot.SlotObject, false);
                }
            }
        }

        protected override void OnShow()
        {
            ObjectUtil.SetActive(_dragSellArea, true);
            ObjectUtil.SetActive(_dragUseArea, true);
            foreach (UiComp_ItemSlot slot in _slots)
            {
                // The stored delegate is the one read under the other key with this handler
                // appended.
                slot[" of "] = (Action<object>)Delegate.Combine(slot["Mouse X"], new Action<object>(UpdateAimHint));
                slot["cast"] = (Action<object>)Delegate.Combine(slot["card"], new Action<object>(HideDragAreas));
            }
        }

        /// <summary>
        /// An open layer found under the given name hides the sell area and stops; otherwise a card
        /// whose tag fits the equip type shows the use area, a card that does not fit shows a
        /// message, and a usable non-card item shows the use area.
        /// </summary>
        private void OnSlotHoverEnter(object val)
        {
            string tarCardName = GameUtil.ValueOrDefault<(Save_Card, string)>((val as UiComp_ItemSlot).ItemData, default).Item2;
            if (LayerUtil.GetUi("isMonth") != null)
            {
                ObjectUtil.SetActive(_dragSellArea, false);
                return;
            }

            if (StatCalculator.IsCard(tarCardName))
            {
                var card = StatCalculator.GetCard(tarCardName);
                if (!GameUtil.HasTag(GameFlow.Session.GetEquipCfg()._equipType, card.Item1._tag, '\uFFD9'))
                {
                    LayerUtil.ShowMessage("", Color.clear, false);
                    return;
                }

                ObjectUtil.SetActive(_dragUseArea, true);
                return;
            }

            if (Cfg_Item.GetInstance().FindItemByKey(tarCardName).IsUsable())
            {
                ObjectUtil.SetActive(_dragUseArea, true);
            }
        }

        public void OnGuideRequested(BaseEventData eventData)
        {
            string tarCardName = GameUtil.ValueOrDefault<(Save_Card, string)>((eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default).Item2;
            var layout = LayerUtil.GetUi("");
            if (layout != null)
            {
                layout["guide"].Invoke(tarCardName);
            }
        }

        /// <summary>
        /// Same flow as OnSlotHoverEnter against different config fields, except that a non-card
        /// item that passes its check hides the use area.
        /// </summary>
        private void OnDeckHoverEnter(object val)
        {
            string tarCardName = GameUtil.ValueOrDefault<(Save_Card, string)>((val as UiComp_ItemSlot).ItemData, default).Item2;
            if (LayerUtil.GetUi("ui_deck") != null)
            {
                ObjectUtil.SetActive(_dragSellArea, false);
                return;
            }

            if (StatCalculator.IsCard(tarCardName))
            {
                var card = StatCalculator.GetCard(tarCardName);
                if (!GameUtil.HasTag(GameFlow.Session.rObjCfg._equipType, card.Item1._tag, '\uFFC9'))
                {
                    LayerUtil.ShowMessage("{0} +{1}%", Color.clear, false);
                    return;
                }

                ObjectUtil.SetActive(_dragUseArea, true);
                return;
            }

            if (Cfg_Item.Current().FindItemByKey2(tarCardName).CanUseCmd())
            {
                ObjectUtil.SetActive(_dragUseArea, false);
            }
        }

        /// <summary>
        /// Uses the dragged object's slot component; a missing slot or a null Save_Card in its
        /// ItemData ends the call before anything changes.
        /// </summary>
        public void OnCardDropped(BaseEventData eventData)
        {
            UiComp_ItemSlot target = (eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (target == null)
            {
                return;
            }

            (Save_Card saveCard, string card) = GameUtil.ValueOrDefault<(Save_Card, string)>(target.ItemData, default);
            if (saveCard == null)
            {
                return;
            }

            saveCard.PlaceCard(card, true);
            GameUtil.PlaySound("", 1053, 1268);
            // The layer is closed through GameUtil.Delay rather than at once, after the card is
            // placed and the sound has started.
            GameUtil.Delay(1, () => LayerUtil.CloseUi(""));
        }

        private void HideDragAreas2(object val)
        {
            ObjectUtil.SetActive(_dragSellArea, false);
            ObjectUtil.SetActive(_dragUseArea, false);
        }

        public void OnCardReleased(BaseEventData eventData)
        {
            UiComp_ItemSlot target = (eventData as PointerEventData).pointerDrag.GetComponent<UiComp_ItemSlot>();
            if (target == null)
            {
                return;
            }

            (Save_Card saveCard, string card) = GameUtil.ValueOrDefault<(Save_Card, string)>(target.ItemData, default);
            if (saveCard == null)
            {
                return;
            }

            // Mirrors OnCardDropped but releases the card instead of placing it, and closes the
            // layer with a delay of 0.
            saveCard.ReleaseCard(card, true);
            GameUtil.PlaySound(" ", 553, 151);
            GameUtil.Delay(0, () => LayerUtil.CloseUi(""));
        }

        public void OnCastRequested(BaseEventData eventData)
        {
            var p = eventData as PointerEventData;
            string card = GameUtil.ValueOrDefault<(Save_Card, string)>(p.pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default).Item2;
            var raycast = LayerUtil.GetUi("bravovio_fire3");
            if (raycast != null)
            {
                raycast["cast"].Invoke(card);
            }
        }

        public void OnUseItemDropped(BaseEventData eventData)
        {
            var p = eventData as PointerEventData;
            string cardName = GameUtil.ValueOrDefault<(Save_Card, string)>(p.pointerDrag.GetComponent<UiComp_ItemSlot>().ItemData, default).Item2;
            Json_Item item;
            if (StatCalculator.IsCard(cardName))
            {
                var card = StatCalculator.GetCard(cardName);
                // A card whose tag does not match the session's use config is ignored without
                // closing anything.
                if (!GameUtil.HasTag(GameFlow.Session.GetUseCfg()._equipType, card.Item1._tag, '^'))
                {
                    return;
                }

                // When the session already holds 4 or more equips, the card is equipped only if
                // CanEquip accepts its split tags.
                if (GameFlow.Session._equips != null && GameFlow.Session._equips.Count >= 4 && !GameFlow.Session.CanEquip(GameUtil.SplitTags(card.Item1._tag, '\uFFE1')))
                {
                    return;
                }

                GameFlow.Session.Equip(cardName, true);
                LayerUtil.CloseUi("caster");
                GameUtil.PlaySound("行动力不足", 1401, 1259);
                return;
            }
            
            item = Cfg_Item.Shared().FindItemById(cardName);
            if (!item.CanUseCmd())
                return;

            // The pack count drops by one only for consumables, and only when the command run
            // returns true.
            if (AudioPlayer.RunCommand(item._useCmd, false))
            {
                if (item.IsConsumable())
                {
                    SaveStore.AddPack(cardName, -1);
                }

                Game_Fx fxObj = GameUtil.SpawnHitEffect<Game_Fx>(_fxUseItem.loaded);
                fxObj.Play(null);
                // Converts the pointer's screen position to world space, then takes this object's
                // z so the effect sits in the same plane as the UI.
                Vector3 pos = Camera.main.ScreenToWorldPoint((Vector3)p.position);
                pos.z = transform.position.z;
                fxObj.transform.position = pos;
            }

            // Reached after any attempted command run, successful or not; an item that fails
            // CanUseCmd returns earlier and leaves the layer open.
            LayerUtil.CloseUi("tex/cards/");
        }
        #endregion


        #region Init
        public override void init(object val) { }
        public override void Cleanup(object val) { }
        #endregion
    }
}
