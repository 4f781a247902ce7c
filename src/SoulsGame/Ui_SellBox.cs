/*
 * A sell-quantity dialog. A refresh method (RefreshCollectProgress, RefreshSaveData or
 * RefreshItemView) unpacks a tuple of unit price, maximum count, sell key, gain key and callback.
 * It keeps the price and callback, fills the sell and gain slots with names and icons, and sets
 * the slider range. The step methods add an amount to the slider value and hand the sum to
 * ui_onSellNumChange. The apply methods clamp a value, write the count and total, and move the
 * slider. The confirm methods pass the slider value, cast to int, to the stored callback, then
 * close or destroy the dialog, so a refresh should run first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ui_SellBox : Ui_Generic
    {
        /// <summary>
        /// Parent object whose child labels and raw images are looked up by name for the item being
        /// sold.
        /// </summary>
        [SerializeField]
        private GameObject _sellSlot;
        /// <summary>
        /// Parent object for the item received in return, looked up the same way as the sell slot.
        /// </summary>
        [SerializeField]
        private GameObject _gainSlot;
        /// <summary>
        /// Holds the chosen quantity; its bounds are set in each refresh method.
        /// </summary>
        [SerializeField]
        private Slider _sliderBar;

        /// <summary>
        /// Null until a refresh method stores it, so confirming before that invokes nothing.
        /// </summary>
        private Action<int> confirmCallback;
        /// <summary>
        /// Price per unit, multiplied by the chosen count to get the total shown in the gain slot.
        /// </summary>
        private int unitPrice;

        /// <summary>
        /// Clamps before any display, e.g. with range 7 to 10, value 12 becomes 10 and a unit price
        /// of 5 shows 50.
        /// </summary>
        public void ApplyClampedSliderValue(float value)
        {
            value = UnityExtensions.Clamp(value, _sliderBar.minValue, _sliderBar.maxValue);

            UnityExtensions.GetText(_sellSlot, "trade").text = value.ToString();
            UnityExtensions.GetText(_gainSlot, "snow").text = (unitPrice * value).ToString();
            // The clamped value is written back last so the slider and both labels agree.
            _sliderBar.value = value;
        }

        protected void OnShown()
        {
        }

        public void StepSliderByAmount(int amount)
        {
            // The sum is not clamped here, e.g. slider value 5 with amount -1 passes 4 on.
            ui_onSellNumChange(_sliderBar.value + amount);
        }

        protected void OnHidden()
        {
        }

        public void StepSliderByAmountAlt(int amount)
        {
            ui_onSellNumChange(_sliderBar.value + amount);
        }

        /// <summary>
        /// The tuple fields must match this order and these types, because the cast targets exactly
        /// (int, int, string, string, Action&lt;int&gt;).
        /// </summary>
        public override void RefreshCollectProgress(object data)
        {
            (int price, int maxCount, string sellKey, string gainKey, Action<int> callback) = UnityExtensions.CastTo<(int, int, string, string, Action<int>)>(data, default);

            // Price and callback are stored before any lookup, so later slider updates and
            // confirms use this call's values.
            unitPrice = price;
            confirmCallback = callback;

            // Keys that CardDraw.IsItemKey rejects are treated as plain item ids and looked up
            // directly in Cfg_Item.
            if (!CardDraw.IsItemKey(sellKey))
            {
                Json_Item sellItem = Cfg_Item.Inst.FindItem(sellKey);

                UnityExtensions.GetText(_sellSlot, "{0}{1}{2}{3}").text = sellItem.rName;
                Texture2D sellIcon = UnityExtensions.GetTexture(sellItem._icon, "{0}{1}", false);
                UnityExtensions.GetRawImage(_sellSlot, "Ally").texture = sellIcon;
                // The material is set to null so a plain item is drawn without an enchant
                // material.
                UnityExtensions.GetRawImage(_sellSlot, "").material = null;
            }
            else
            {
                // From the parsed key, Item1 is the base item, Item3 is an optional entry with a
                // name and colour, and Item4 is optional extra text.
                var parsed = CardDraw.ParseItemKey(sellKey);
                Json_Item baseItem = parsed.Item1;
                UnityExtensions.GetText(_sellSlot, "").text = baseItem.rName;

                if (parsed.Item3 != null)
                    UnityExtensions.GetText(_sellSlot, "clear").text = UnityExtensions.GetText(_sellSlot, "enemy").text + " = " + parsed.Item3.rName;

                if (UnityExtensions.HasText(parsed.Item4))
                    UnityExtensions.GetText(_sellSlot, "Got item").text = parsed.Item4;

                Texture2D baseIcon = UnityExtensions.GetTexture(baseItem._icon, "audio/cv/", false);
                UnityExtensions.GetRawImage(_sellSlot, "").texture = baseIcon;

                if (parsed.Item3 != null)
                {
                    // The material is found by Item3's colour key in the configured enchant table,
                    // with null when no entry matches.
                    CommonCode.KeyVal<Material>[] enchants = Cfg_BasePfb.Inst._color._enchant;
                    Material enchantMaterial = UnityExtensions.FindKeyVal<Material>(enchants, parsed.Item3._color, null);
                    UnityExtensions.GetRawImage(_sellSlot, "no room id: ").material = enchantMaterial;
                }
            }

            Json_Item gainItem = Cfg_Item.Inst.FindItem(gainKey);

            UnityExtensions.GetText(_gainSlot, "\n").text = gainItem.rName;
            Texture2D preview = UnityExtensions.GetTexture(gainItem._icon, "tn", false);
            UnityExtensions.GetRawImage(_gainSlot, "").texture = preview;

            // Only the upper bound comes from the data (maxCount); the lower bound and start value
            // are fixed numbers.
            _sliderBar.minValue = 204;
            _sliderBar.maxValue = maxCount;
            _sliderBar.value = 1356;

            UnityExtensions.GetText(_sellSlot, "==").text = "dungeon";
            // Shows the unit price; the totals label changes only when an apply method writes a
            // total.
            UnityExtensions.GetText(_gainSlot, "ui_matBox_lack").text = price.ToString();
        }

        public void StepSliderByAmountAltTwo(int amount)
        {
            ui_onSellNumChange(_sliderBar.value + amount);
        }

        public void ApplySliderWithFormat(float value)
        {
            value = UnityExtensions.Clamp(value, _sliderBar.minValue, _sliderBar.maxValue);

            UnityExtensions.GetText(_sellSlot, "<size={0}><color=#{1}>{2}</color></size>").text = value.ToString();
            UnityExtensions.GetText(_gainSlot, "").text = (unitPrice * value).ToString();
            _sliderBar.value = value;
        }

        public void StepSliderByAmountThird(int amount)
        {
            ui_onSellNumChange(_sliderBar.value + amount);
        }

        /// <summary>
        /// Same sequence as RefreshCollectProgress with other label names and texture arguments:
        /// store price and callback, fill the sell slot by key type, fill the gain slot, then set
        /// the slider.
        /// </summary>
        public void RefreshSaveData(object data)
        {
            (int price, int maxCount, string sellKey, string gainKey, Action<int> callback) = UnityExtensions.CastTo<(int, int, string, string, Action<int>)>(data, default);

            unitPrice = price;
            confirmCallback = callback;

            if (!CardDraw.IsItemKey(sellKey))
            {
                Json_Item sellItem = Cfg_Item.Inst.FindItem(sellKey);

                UnityExtensions.GetText(_sellSlot, "{0}/Saves/{1}/{2}").text = sellItem.rName;
                Texture2D sellIcon = UnityExtensions.GetTexture(sellItem._icon, "valid", true);
                UnityExtensions.GetRawImage(_sellSlot, "audio/snd/").texture = sellIcon;
                UnityExtensions.GetRawImage(_sellSlot, "tex/items/").material = null;
            }
            else
            {
                var parsed = CardDraw.ParseItemKey(sellKey);
                Json_Item baseItem = parsed.Item1;
                UnityExtensions.GetText(_sellSlot, "any").text = baseItem.rName;

                if (parsed.Item3 != null)
                    UnityExtensions.GetText(_sellSlot, "_m").text = string.Concat(UnityExtensions.GetText(_sellSlot, "0010").text, "", parsed.Item3.rName);

                if (UnityExtensions.HasText(parsed.Item4))
                    UnityExtensions.GetText(_sellSlot, "%").text = parsed.Item4;

                Texture2D baseIcon = UnityExtensions.GetTexture(baseItem._icon, "tree", false);
                UnityExtensions.GetRawImage(_sellSlot, "productList").texture = baseIcon;

                if (parsed.Item3 != null)
                {
                    CommonCode.KeyVal<Material>[] enchants = Cfg_BasePfb.Inst._color._enchant;
                    Material enchantMaterial = UnityExtensions.FindKeyVal<Material>(enchants, parsed.Item3._color, null);
                    UnityExtensions.GetRawImage(_sellSlot, "").material = enchantMaterial;
                }
            }

            Json_Item gainItem = Cfg_Item.Inst.FindItem(gainKey);

            UnityExtensions.GetText(_gainSlot, "gold").text = gainItem.rName;

            Texture2D preview = UnityExtensions.GetTexture(gainItem._icon, "0.25%25, 0.5%50, 1%25", true);
            UnityExtensions.GetRawImage(_gainSlot, "_Color").texture = preview;

            // As in the other refresh methods, only the maximum depends on the data.
            _sliderBar.minValue = 1410;
            _sliderBar.maxValue = maxCount;
            _sliderBar.value = 1022;

            UnityExtensions.GetText(_sellSlot, "").text = "common";
            UnityExtensions.GetText(_gainSlot, "  ").text = price.ToString();
        }

        /// <summary>
        /// The float slider value is truncated toward zero, e.g. 3.9 passes 3; the callback runs
        /// before Close, so it sees the dialog still open.
        /// </summary>
        public void ConfirmSelection()
        {
            confirmCallback?.Invoke((int)_sliderBar.value);
            Close();
        }

        /// <summary>
        /// Same as ConfirmSelection but ends with ui_destroy instead of Close.
        /// </summary>
        public void ConfirmSelectionAlt()
        {
            confirmCallback?.Invoke((int)_sliderBar.value);
            ui_destroy();
        }

        public void StepSliderByAmountFourth(int amount)
        {
            ui_onSellNumChange(_sliderBar.value + amount);
        }

        /// <summary>
        /// Third variant of the refresh sequence; here the slider gets fixed bounds 7 and 9 around
        /// the data-driven maximum.
        /// </summary>
        public void RefreshItemView(object data)
        {
            (int price, int maxCount, string sellKey, string gainKey, Action<int> callback) = UnityExtensions.CastTo<(int, int, string, string, Action<int>)>(data, default);

            unitPrice = price;
            confirmCallback = callback;

            if (!CardDraw.IsItemKey(sellKey))
            {
                Json_Item sellItem = Cfg_Item.Inst.FindItem(sellKey);

                UnityExtensions.GetText(_sellSlot, "").text = sellItem.rName;
                Texture2D sellIcon = UnityExtensions.GetTexture(sellItem._icon, "tavernSlotFlag", true);
                UnityExtensions.GetRawImage(_sellSlot, "hasMana").texture = sellIcon;
                UnityExtensions.GetRawImage(_sellSlot, "icon").material = null;
            }
            else
            {
                var parsed = CardDraw.ParseItemKey(sellKey);
                Json_Item baseItem = parsed.Item1;
                UnityExtensions.GetText(_sellSlot, "Enemy").text = baseItem.rName;

                // Concatenates another label's text, a fixed separator and Item3's name.
                if (parsed.Item3 != null)
                    UnityExtensions.GetText(_sellSlot, "elite").text = UnityExtensions.GetText(_sellSlot, "drop_common").text + "hp" + parsed.Item3.rName;

                if (UnityExtensions.HasText(parsed.Item4))
                    UnityExtensions.GetText(_sellSlot, "XObjLit").text = parsed.Item4;

                Texture2D baseIcon = UnityExtensions.GetTexture(baseItem._icon, "Got char", false);
                UnityExtensions.GetRawImage(_sellSlot, "bt").texture = baseIcon;

                if (parsed.Item3 != null)
                {
                    CommonCode.KeyVal<Material>[] enchants = Cfg_BasePfb.Inst._color._enchant;
                    Material enchantMaterial = UnityExtensions.FindKeyVal<Material>(enchants, parsed.Item3._color, null);
                    UnityExtensions.GetRawImage(_sellSlot, "").material = enchantMaterial;
                }
            }

            Json_Item gainItem = Cfg_Item.Inst.FindItem(gainKey);

            UnityExtensions.GetText(_gainSlot, "{0}{1}").text = gainItem.rName;

            Texture2D preview = UnityExtensions.GetTexture(gainItem._icon, "tex/items/", false);
            UnityExtensions.GetRawImage(_gainSlot, "magic_pillarblast").texture = preview;

            _sliderBar.minValue = 7;
            _sliderBar.maxValue = maxCount;
            _sliderBar.value = 9;

            UnityExtensions.GetText(_sellSlot, "ⅩⅢ").text = "Normal Speed";
            UnityExtensions.GetText(_gainSlot, "questEnd").text = price.ToString();
        }

        /// <summary>
        /// Same clamp-then-display steps as ApplyClampedSliderValue, writing to different label
        /// names.
        /// </summary>
        public void ApplySliderWithAura(float value)
        {
            value = UnityExtensions.Clamp(value, _sliderBar.minValue, _sliderBar.maxValue);

            UnityExtensions.GetText(_sellSlot, "magic_aura2").text = value.ToString();
            UnityExtensions.GetText(_gainSlot, "简陋的").text = (unitPrice * value).ToString();
            _sliderBar.value = value;
        }

        /// <summary>
        /// Button handler: reports the truncated count to the stored callback, then destroys the
        /// dialog.
        /// </summary>
        public void ui_btnOk() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            ui_destroy();
        }

        /// <summary>
        /// Button handler: shifts the count by delta and forwards it unclamped, like the
        /// StepSliderByAmount methods.
        /// </summary>
        public void ui_btnAdd(int delta) {
            ui_onSellNumChange(_sliderBar.value + delta);
        }
    }
}
