/*
 * Drives a sell dialog in which a slider picks how many of one item to trade for another. init
 * unpacks a tuple of unit price, maximum count, the sold item's key, the gained item's id and a
 * confirm callback. It fills the sell and gain slots with names and icons, and sets the slider to
 * run from 1 to the maximum. The amount helpers clamp a value, write the count and the total (unit
 * price times count) into the slots, and move the slider to match. init must run first, since it
 * sets unitPrice, the callback and the slider bounds.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_SellBox : Ui_Generic
    {
        /// <summary>
        /// Passes the slider value, truncated to int, to the callback if one was given, then closes
        /// the dialog.
        /// </summary>
        public void Confirm2()
        {
            confirmCallback?.Invoke((int) _sliderBar.value);
            ui_destroy();
        }

        protected override void OnResumeCamp()
        {
        }

        /// <summary>
        /// Example: with range 1..5 and value 4, IncreaseSell(3) asks for 7, and ApplySlotNumAmount
        /// clamps it to 5.
        /// </summary>
        public void IncreaseSell(int num)
        {
            ApplySlotNumAmount(_sliderBar.value + num);
        }

        public void DecreaseSell(int num)
        {
            ApplySliderWithFormat(_sliderBar.value + num);
        }

        protected void OnHide10()
        {
        }

        public void ApplyBuffAmount(float val)
        {
            // The clamp keeps the displayed count and total inside the slider range; with
            // unitPrice 20 and val 3 the total reads 60.
            val = val.Clamp(_sliderBar.minValue, _sliderBar.maxValue);
            UnityExtensions.GetText(_sellSlot, "buff").text = val.ToString();
            UnityExtensions.GetText(_gainSlot, "aimEnemy").text = (unitPrice * val).ToString();
            _sliderBar.value = val;
        }

        public void AddSliderValue(int num)
        {
            ApplySliderWithFormat(_sliderBar.value + num);
        }

        /// <summary>
        /// Unlike Confirm2, this keeps the dialog open and calls refresh after reporting the
        /// amount.
        /// </summary>
        public void ConfirmAndRefresh()
        {
            confirmCallback?.Invoke((int) _sliderBar.value);
            refresh();
        }

        public void ApplySlotNumAmount(float val)
        {
            // Example: with max 10 and val 12, the count shows 10 and the total shows unitPrice
            // times 10.
            val = val.Clamp(_sliderBar.minValue, _sliderBar.maxValue);
            UnityExtensions.GetText(_sellSlot, "slotNum").text = val.ToString();
            UnityExtensions.GetText(_gainSlot, "").text = (unitPrice * val).ToString();
            _sliderBar.value = val;
        }

        public override void init(object pObj)
        {
            (int a, int b, string c, string g, Action<int> l) = UnityExtensions.CastTo<ValueTuple<int, int, string, string, Action<int>>>(pObj, default(ValueTuple<int, int, string, string, Action<int>>));
            // pObj is read as (unit price, max count, sold item key, gained item id, callback).
            unitPrice = a;
            confirmCallback = l;
            Json_Item db;
            Texture2D tex;
            // Plain ids are looked up directly in Cfg_Item, while composite keys go through
            // CardDraw.ParseItemKey.
            if (!CardDraw.IsItemKey(c))
            {
                Json_Item first = Cfg_Item.Inst.FindItem(c);
                UnityExtensions.GetText(_sellSlot, "name").text = first.rName;
                Texture2D tex1 = UnityExtensions.GetTexture(first._icon, "tex/items/", false);
                UnityExtensions.GetRawImage(_sellSlot, "icon").texture = tex1;
                // Plain items show their icon with the default material.
                UnityExtensions.GetRawImage(_sellSlot, "icon").material = null;
            }
            else
            {
                (Json_Item ii, _, Json_TrueName bb, string xxx, Json_TrueName uu) = CardDraw.ParseItemKey(c);
                UnityExtensions.GetText(_sellSlot, "name").text = ii.rName;
                if (bb != null)
                {
                    // The extra name is appended first, but a non-empty xxx then replaces the
                    // whole name.
                    UnityExtensions.GetText(_sellSlot, "name").text += " " + bb.rName;
                }

                if (UnityExtensions.HasText(xxx))
                {
                    UnityExtensions.GetText(_sellSlot, "name").text = xxx;
                }

                Texture2D tex1 = UnityExtensions.GetTexture(ii._icon, "tex/items/", false);
                UnityExtensions.GetRawImage(_sellSlot, "icon").texture = tex1;
                if (bb != null)
                {
                    // The enchant material is picked by the color of the parsed entry.
                    Material mat = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.Inst._color._enchant, bb._color, null);
                    UnityExtensions.GetRawImage(_sellSlot, "icon").material = mat;
                }
            }

            db = Cfg_Item.Inst.FindItem(g);
            UnityExtensions.GetText(_gainSlot, "name").text = db.rName;
            tex = UnityExtensions.GetTexture(db._icon, "tex/items/", false);
            UnityExtensions.GetRawImage(_gainSlot, "icon").texture = tex;
            // The slider starts at 1, so the count reads 1 and the gain reads a, the price of one
            // unit.
            _sliderBar.minValue = 1;
            _sliderBar.maxValue = b;
            _sliderBar.value = 1;
            UnityExtensions.GetText(_sellSlot, "slotNum").text = "1";
            UnityExtensions.GetText(_gainSlot, "slotNum").text = a.ToString();
        }
    }
}
