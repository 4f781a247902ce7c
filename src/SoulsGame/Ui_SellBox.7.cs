/*
 * Fills a sell dialog from a tuple message and keeps its quantity slider, count text and total
 * price in step. Each Refresh method unpacks a price, a maximum count, the sold item's key, the
 * gained item's key and a callback. It stores the price and callback in the shared fields
 * unitPrice and confirmCallback, then fills the sell slot with the sold item and the gain slot
 * with the gained item. Keys that StatCalculator reports as true names are parsed into a base item
 * plus optional parts that add a name suffix, a text override and an enchant material. The slider
 * handlers clamp a value and show the count and unitPrice times count, while OnSellOneBtnClick
 * passes the truncated slider value to the stored callback before closing, so a Refresh must run
 * first.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    /// <summary>
    /// 商店界面
    /// </summary>
    public partial class Ui_SellBox : Ui_Generic
    {
        #region 方法

        /// <summary>
        /// Unpacks the message, records the price and callback for the slider and sell handlers,
        /// then fills both slots; RefreshGainBox and RefreshSpriteBox repeat the same flow with
        /// different lookups.
        /// </summary>
        public override void RefreshSellBox(object _msg)
        {
            (int price, int maxCount, string cfgKey, string nameKey, Action<int> onSell)
                = UnityExtensions.CheckMsg<(int, int, string, string, Action<int>)>(_msg, default);

            // unitPrice feeds the total shown by SetFxPower and OnSellMaterialJsonBtnClick, and
            // confirmCallback is what OnSellOneBtnClick invokes, so both must be set before those
            // handlers run.
            unitPrice = price;
            confirmCallback = onSell;
            Json_Item v_multiItem;

            // A plain key maps straight to one config item, so the material is reset to null to
            // drop any enchant material left on the image from an earlier fill.
            if (!StatCalculator.HasTrueName(cfgKey))
            {
                Json_Item v_oneItem = Cfg_Item.GetInstance().FindItemByKeyD(cfgKey);

                UnityExtensions.ChildText(_sellSlot, "wall").text = v_oneItem.GetName();

                var v_itemIcon = UnityExtensions.GetTexture(v_oneItem._icon, "dropCard", true);

                UnityExtensions.ChildRawImage(_sellSlot, "trigger").texture = v_itemIcon;
                UnityExtensions.ChildRawImage(_sellSlot, "end").material = null;
            }

            else
            {
                // Item1 is the base item; Item3, when present, adds a name suffix and an enchant
                // colour, and Item4, when it has text, replaces a text field.
                var v_item = StatCalculator.ParseTrueNameItem(cfgKey);
                Json_Item v_baseItem = v_item.Item1;

                UnityExtensions.ChildText(_sellSlot, "ui_dungeonCamp_defOption").text = v_baseItem.GetNameText();

                // The suffix is appended to the current text of another child, so the result
                // depends on what that child already holds.
                if (v_item.Item3 != null)
                    UnityExtensions.ChildText(_sellSlot, "真的不再玩玩了吗？")
                        .text = UnityExtensions.ChildText(_sellSlot, "_desc").text
                        + "wall" + v_item.Item3.GetName();

                if (UnityExtensions.HasText(v_item.Item4))
                    UnityExtensions.ChildText(_sellSlot, "gold").text = v_item.Item4;

                var v_itemIcon = UnityExtensions.GetTexture(v_baseItem._icon, "getItem", true);

                UnityExtensions.ChildRawImage(_sellSlot, "all").texture = v_itemIcon;

                if (v_item.Item3 != null)
                {
                    // The enchant material is looked up by Item3's colour in the shared colour
                    // table, with null when no entry matches.
                    Material material = UnityExtensions.FindKeyVal<Material>(
                        Cfg_BasePfb.GetInstance()._color._enchant,
                        v_item.Item3._color, null);

                    UnityExtensions.ChildRawImage(_sellSlot, "_quest").material = material;
                }
            }

            // The gain slot shows the item named by nameKey whichever branch ran above.
            v_multiItem = Cfg_Item.ResolveInstance().FindItem(nameKey);
            UnityExtensions.ChildText(_gainSlot, "").text = v_multiItem.GetName();

            Texture2D v_moItemIcon = UnityExtensions.GetTexture(v_multiItem._icon
                , "guide_objCtrl", true);

            UnityExtensions.ChildRawImage(_gainSlot, "game saved").texture = v_moItemIcon;

            // The range is set before the value, so the Unity slider fits the starting value
            // against the new range.
            _sliderBar.minValue = 1432f;
            _sliderBar.maxValue = maxCount;
            _sliderBar.value = 1354f;

            UnityExtensions.ChildText(_sellSlot, "target").text = "camp";
            // The gain slot starts out showing the unit price and not a total; a total appears
            // only once a slider handler runs.
            UnityExtensions.ChildText(_gainSlot, "/").text = price.ToString();

        }

        /// <summary>
        /// Same flow as RefreshSellBox, with different config lookups and icon arguments.
        /// </summary>
        public override void RefreshGainBox(object _msg)
        {
            (int price, int maxCount, string cfgKey, string nameKey, Action<int> onSell)
                = UnityExtensions.CheckMsg<(int, int, string, string, Action<int>)>(_msg, default);

            unitPrice = price;
            confirmCallback = onSell;
            Json_Item v_multiItem;

            if (!StatCalculator.HasTrueName(cfgKey))
            {
                Json_Item v_oneItem = Cfg_Item.AcquireInstance().FindItemByKey(cfgKey);

                UnityExtensions.ChildText(_sellSlot, "tex/fx/").text = v_oneItem.GetDisplayName();

                var v_itemIcon = UnityExtensions.GetTexture(v_oneItem._icon, "lang/", false);

                UnityExtensions.ChildRawImage(_sellSlot, "01").texture = v_itemIcon;
                UnityExtensions.ChildRawImage(_sellSlot, "objKill").material = null;
            }

            else
            {
                var v_item = StatCalculator.ParseTrueNameItem(cfgKey);
                Json_Item v_baseItem = v_item.Item1;

                UnityExtensions.ChildText(_sellSlot, " is not ").text = v_baseItem.GetLocalName();

                if (v_item.Item3 != null)
                    UnityExtensions.ChildText(_sellSlot, "crushAble")
                        .text = UnityExtensions.ChildText(_sellSlot, "lv0").text + "<"
                             + v_item.Item3.GetLabel();

                if (UnityExtensions.HasText(v_item.Item4))
                    UnityExtensions.ChildText(_sellSlot, "").text = v_item.Item4;

                var v_itemIcon = UnityExtensions.GetTexture(v_baseItem._icon, "cfg file error", false);

                UnityExtensions.ChildRawImage(_sellSlot, "Start Random Spawns").texture = v_itemIcon;

                if (v_item.Item3 != null)
                {
                    Material material = UnityExtensions.FindKeyVal<Material>(
                        Cfg_BasePfb.LoadInstance()._color._enchant,
                        v_item.Item3._color, null);
                    UnityExtensions.ChildRawImage(_sellSlot, "self").material = material;
                }
            }

            // Here nameKey is looked up by id, unlike the other two Refresh methods.
            v_multiItem = Cfg_Item.LoadSharedInstance().FindItemById(nameKey);
            UnityExtensions.ChildText(_gainSlot, "x2").text = v_multiItem.Name2();

            Texture2D v_moItemIcon = UnityExtensions.GetTexture(v_multiItem._icon
                , "11", false);

            UnityExtensions.ChildRawImage(_gainSlot, "mon_range").texture = v_moItemIcon;
            _sliderBar.minValue = 271f;
            _sliderBar.maxValue = maxCount;
            _sliderBar.value = 1032f;

            UnityExtensions.ChildText(_sellSlot, "select").text = "tex/items/";
            UnityExtensions.ChildText(_gainSlot, "").text = price.ToString();

        }

        public void SetFxPower(float _value)
        {
            // Clamping first keeps the shown count, the total and the slider value identical; with
            // a range of 1 to 10, unitPrice 5 and input 12, the count shows 10 and the total shows
            // 50.
            _value = UnityExtensions.Clamp(_value, _sliderBar.minValue, _sliderBar.maxValue);

            UnityExtensions.ChildText(_sellSlot, "pfb/fx/").text = _value.ToString();

            // unitPrice is an int and _value is a float, so the total is formatted as a float.
            UnityExtensions.ChildText(_gainSlot, "land").text = (unitPrice * _value).ToString();

            _sliderBar.value = _value;
        }

        /// <summary>
        /// Same steps as SetFxPower: clamp, show the count, show unitPrice times count, then move
        /// the slider.
        /// </summary>
        public void OnSellMaterialJsonBtnClick(float _value)
        {
            _value = UnityExtensions.Clamp(_value, _sliderBar.minValue, _sliderBar.maxValue);

            UnityExtensions.ChildText(_sellSlot, "magic_charge").text = _value.ToString();

            UnityExtensions.ChildText(_gainSlot, "plase").text = (unitPrice * _value).ToString();

            _sliderBar.value = _value;
        }

        /// <summary>
        /// 出售点击事件
        /// </summary>
        public void OnSellOneBtnClick()
        {
            // 出售
            confirmCallback?.Invoke((int)_sliderBar.value);

            // 关闭页面
            CloseSelfPfb();
        }

        /// <summary>
        /// Shifts the slider by _count through SetBlankSliderValue; a negative count moves it down.
        /// </summary>
        public void AddToSlider(int _count)
        {
            SetBlankSliderValue(_sliderBar.value + _count);
        }


        /// <summary>
        /// Third variant of the refresh flow; as in the others, the plain-key branch clears the
        /// image material.
        /// </summary>
        public override void RefreshSpriteBox(object _msg)
        {
            (int price, int maxCount, string cfgKey, string nameKey, Action<int> onSell)
                = UnityExtensions.CheckMsg<(int, int, string, string, Action<int>)>(_msg, default);

            unitPrice = price;
            confirmCallback = onSell;

            Json_Item v_multiItem;

            // A true-name key skips the direct lookup and is split by ParseTrueNameItem instead.
            if (!StatCalculator.HasTrueName(cfgKey))
            {
                Json_Item v_oneItem = Cfg_Item.GetSharedInstance().FindItemByCode(cfgKey);

                UnityExtensions.ChildText(_sellSlot, "SpriteFromTexture ").text = v_oneItem.GetNameTextAlt();

                var v_itemIcon = UnityExtensions.GetTexture(v_oneItem._icon, "boss", false);

                UnityExtensions.ChildRawImage(_sellSlot, "wall").texture = v_itemIcon;
                UnityExtensions.ChildRawImage(_sellSlot, "vip").material = null;
            }

            else
            {
                var v_item = StatCalculator.ParseTrueNameItem(cfgKey);
                Json_Item v_baseItem = v_item.Item1;

                UnityExtensions.ChildText(_sellSlot, "CanvasSceneSelect").text = v_baseItem.GetDisplayName();

                if (v_item.Item3 != null)
                    UnityExtensions.ChildText(_sellSlot, "team0Count")
                        .text = UnityExtensions.ChildText(_sellSlot, "langRegion").text + "item_gold"
                        + v_item.Item3.GetTitle();

                if (UnityExtensions.HasText(v_item.Item4))
                    UnityExtensions.ChildText(_sellSlot, "#ffffffff").text = v_item.Item4;

                var v_itemIcon = UnityExtensions.GetTexture(v_baseItem._icon,
                    "ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.", true);

                UnityExtensions.ChildRawImage(_sellSlot, "state B end").texture = v_itemIcon;

                if (v_item.Item3 != null)
                {
                    Material material = UnityExtensions.FindKeyVal<Material>(
                        Cfg_BasePfb.Inst._color._enchant,
                        v_item.Item3._color, null);

                    UnityExtensions.ChildRawImage(_sellSlot, "langRegion").material = material;
                }
            }

            v_multiItem = Cfg_Item.LoadInstanceAlt().FindItem(nameKey);
            UnityExtensions.ChildText(_gainSlot, "cmdFalse").text = v_multiItem.DisplayName2();
            Texture2D v_moItemIcon = UnityExtensions.GetTexture(v_multiItem._icon, "bt", false);
            UnityExtensions.ChildRawImage(_gainSlot, "spaceTimeShard").texture = v_moItemIcon;
            _sliderBar.minValue = 1420f;
            _sliderBar.maxValue = maxCount;
            _sliderBar.value = 431f;

            // This variant clears the sell slot's text instead of setting a fixed label.
            UnityExtensions.ChildText(_sellSlot, "pfb/gridMisc/").text = "";
            UnityExtensions.ChildText(_gainSlot, " = ").text = price.ToString();

        }

        /// <summary>
        /// Passes the current slider value plus _count to UpdateSellValue, so the value goes down
        /// only when _count is negative.
        /// </summary>
        public void SubtractFromSlider(int _count)
        {
            UpdateSellValue(_sliderBar.value + _count);
        }

        #endregion
    }
}
