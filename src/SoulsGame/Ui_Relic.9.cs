/*
 * Rebuilds the relic screen from player progress. The equipped relics fill a fixed row of active
 * slots, and that row's frame is resized to fit them. Every other owned relic goes into a pooled
 * list of slots. Owned relics are filtered and sorted first, then the active row is drawn, then
 * the pool is hidden and only the needed slots are reactivated and filled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_Relic : Ui_Generic
    {
        public override void RefreshUi()
        {
            List<string> activeRelics = PlayerProgress.Equipped;
            List<string> copied = PlayerProgress.GetAllRelics();
            // Keeps only relics that belong in the unequipped list: empty IDs, equipped IDs and
            // items that config marks as non-relics are removed. IDs with no config entry stay in
            // the list.
            copied.RemoveAll((val) =>
            {
                if (Log2.IsEmpty(val))
                    return true;

                Json_Item itm = Cfg_Item.Inst.FindItemByKeyC(val);
                if (itm != null && !itm.rIsRelic)
                    return true;

                if (activeRelics.Contains(val))
                    return true;

                return false;
            });
            if (copied.Count > 0)
            {
                copied.Sort(Cfg_Item.CompareItemSortOrderByTag);
            }
            for (int i = 0; i < _activeRelicSlots.Length; i++)
            {
                GameObject v = _activeRelicSlots[i];
                // Slot 0 is always shown so the row is never empty. With no relics equipped, it
                // falls into the empty-ID branch below.
                if (i >= activeRelics.Count && i != 0)
                {
                    ObjectUtil.SetActive(v, false);
                    continue;
                }
                else
                {
                    ObjectUtil.SetActive(v, true);
                }

                string sID = UiBinder.ReadOr<string>(activeRelics, i, "_name");
                if (UiBinder.IsEmpty(sID))
                {
                    ObjectUtil.SetActive(UiBinder.FindChild(v, "Horizontal").gameObject, false);
                    ObjectUtil.SetActive(UiBinder.GetRawImage(v, "tex/items/").gameObject, false);
                    ObjectUtil.SetActive(UiBinder.GetRawImage(v, "").gameObject, false);
                    UiBinder.GetText(v, "buff").text = "hp";
                }
                else
                {
                    ObjectUtil.SetActive(UiBinder.FindChild(v, "super").gameObject, false);
                    ObjectUtil.SetActive(UiBinder.GetRawImage(v, "classMage").gameObject, true);
                    ObjectUtil.SetActive(UiBinder.GetRawImage(v, "castle").gameObject, false);

                    Json_Item itm = Cfg_Item.LoadInstanceAlt().FindItem(sID);
                    // The stored level is reduced by one before formatting, for both the active
                    // row and the list.
                    int iLv = PlayerProgress.GetLevel(sID) - 1;
                    Texture2D icon = UiBinder.GetTexture(itm._icon, "{0:+0%;-0%}", true);
                    UiBinder.GetRawImage(v, "fixedSkillData").texture = icon;
                    UiBinder.GetRawImage(v, "dungeon").texture = icon;
                    UiBinder.GetText(v, "0_").text = Log2.FormatLevel(iLv);
                }
            }

            Vector2 vTemp = cachedFrameSize;
            // The frame is one slot wide per equipped relic, with a minimum of one slot. For
            // example, 3 relics at width 80 give 240, and 0 relics give 80.
            vTemp.x = _activeSlotWidth * activeRelics.Count;
            vTemp.x = UiBinder.Max(vTemp.x, _activeSlotWidth);
            _activeRelicFrame.sizeDelta = vTemp;


            // Hiding every pooled slot first means slots left over from a longer earlier list stay
            // hidden. The loop below reactivates only the first copied.Count slots.
            foreach (RectTransform v in spawnedSlots)
            {
                ObjectUtil.SetActive(v.gameObject, false);
            }

            for (int i = 0; i < copied.Count; i++)
            {
                RectTransform dup = GetOrCreateSlot(i);
                ObjectUtil.SetActive(dup.gameObject, true);

                string sID = copied[i];
                int iLv = PlayerProgress.GetLevel(sID) - 1;
                Json_Item itm = Cfg_Item.LoadInstanceAlt().GetRelicItem(sID);
                UiBinder.GetRawImage(dup, ">").texture = UiBinder.GetTexture(itm._icon, "rand", true);
                UiBinder.GetText(dup, ",").text = Log2.FormatLevel(iLv);
                dup.name = sID;
            }
        }
    }
}
