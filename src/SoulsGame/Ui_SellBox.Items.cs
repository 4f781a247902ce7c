/*
 * Fills a two-slot quantity dialog, one slot for what is given up and one for the item received,
 * and lets the player pick a count with a slider. Each of the four Show methods unpacks the same
 * five-value tuple, stores its price and callback in fields, draws both slots and resets the
 * slider. The four differ only in child keys, texture arguments and slider constants. AddSellNum,
 * ui_onSellNumChange and SetSellNum clamp a count to the slider range and refresh the count and
 * total labels from unitPrice. ConfirmSell passes the slider value to the stored callback, so a
 * Show method must run first.
 */
namespace SoulsGame
{
    using CommonCode;
    using Sirenix.OdinInspector;
    using System;
    using System.Runtime.CompilerServices;
    using UnityEngine;
    using UnityEngine.UI;

    public partial class Ui_SellBox : Ui_Generic
    {
        /// <summary>
        /// The tuple holds, in order, the unit price, the maximum count, the key of the thing given
        /// up, the id of the item received, and a callback that takes the chosen count. A default
        /// tuple is passed as CastTo's second argument.
        /// </summary>
        public void ShowItem(object data)
        {
            ValueTuple<int, int, string, string, Action<int>> fx = UnityExtensions.CastTo<ValueTuple<int, int, string, string, Action<int>>>(data, new ValueTuple<int, int, string, string, Action<int>>());
            int num1 = fx.Item2;
            string str1 = fx.Item3;
            string str2 = fx.Item4;
            // unitPrice and confirmCallback outlive this call. The count handlers multiply by
            // unitPrice, and ConfirmSell invokes confirmCallback, so both read whatever the most
            // recent Show method stored.
            this.unitPrice = fx.Item1;
            this.confirmCallback = fx.Item5;
            // A key that CardDraw does not recognise as an item key is treated as a plain item id
            // and looked up directly in Cfg_Item.
            if (!CardDraw.IsItemKey(str1))
            {
                Json_Item item = Cfg_Item.Inst.FindItem(str1);
                UnityExtensions.GetText(this._sellSlot, "showUi").text = item.rName;
                Texture2D texd = UnityExtensions.GetTexture(item._icon, "CanvasTips", true);
                UnityExtensions.GetRawImage(this._sellSlot, "lv2").texture = texd;
                // Clearing the material here removes any enchant material left on this image by an
                // earlier call that showed an item key with a true name.
                UnityExtensions.GetRawImage(this._sellSlot, "all").material = null;
            }
            else
            {
                // ParseItemKey yields the base item, an int, a true name, a description string and
                // a second true name. Only Item1, Item3 and Item4 are used by this method.
                ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> tuple3 = CardDraw.ParseItemKey(str1);
                Json_Item item1 = tuple3.Item1;
                UnityExtensions.GetText(this._sellSlot, "self").text = item1.rName;
                if (tuple3.Item3 != null)
                {
                    // The new label text is built from the current text of another label in the
                    // same slot, followed by a separator and the true name's rName. The result
                    // therefore depends on what that other label already holds.
                    UnityExtensions.GetText(this._sellSlot, "objHint").text = UnityExtensions.GetText(this._sellSlot, "x2").text + "_name" + tuple3.Item3.rName;
                }
                // The description label is written only when Item4 has text; otherwise it keeps
                // its previous contents.
                if (UnityExtensions.HasText(tuple3.Item4))
                {
                    UnityExtensions.GetText(this._sellSlot, "desc").text = tuple3.Item4;
                }
                Texture2D texd1 = UnityExtensions.GetTexture(item1._icon, "blackShop", false);
                UnityExtensions.GetRawImage(this._sellSlot, "collect").texture = texd1;
                if (tuple3.Item3 != null)
                {
                    // The enchant material is chosen from the configured enchant list by the true
                    // name's _color, with null passed as the lookup's fallback argument.
                    KeyVal<Material>[] valArray1 = Cfg_BasePfb.Inst._color._enchant;
                    UnityExtensions.GetRawImage(this._sellSlot, "once").material = UnityExtensions.FindKeyVal<Material>(valArray1, tuple3.Item3._color, null);
                }
            }
            // Item4 is always resolved as a plain item id, without the item-key check that Item3
            // goes through.
            Json_Item item2 = Cfg_Item.Inst.FindItem(str2);
            UnityExtensions.GetText(this._gainSlot, "dungeon update : {0}").text = item2.rName;
            Texture2D texd2 = UnityExtensions.GetTexture(item2._icon, "boss", true);
            UnityExtensions.GetRawImage(this._gainSlot, "tex/items/").texture = texd2;
            this._sliderBar.minValue = 360f;
            // The count cap from the tuple becomes the slider maximum. That maximum bounds every
            // later clamp in ui_onSellNumChange and SetSellNum, while the minimum and start value
            // are fixed constants.
            this._sliderBar.maxValue = num1;
            this._sliderBar.value = 1469f;
            UnityExtensions.GetText(this._sellSlot, "tn").text = "showUi";
            // The gain slot shows the single-unit price here; a multiplied total is only written
            // once a count handler runs.
            UnityExtensions.GetText(this._gainSlot, "town").text = this.unitPrice.ToString();
        }

        /// <summary>
        /// Runs the same steps as ShowItem with the same tuple layout, but uses different child
        /// keys, texture arguments and slider constants.
        /// </summary>
        public void ShowAbyssItem(object data)
        {
            ValueTuple<int, int, string, string, Action<int>> fx = UnityExtensions.CastTo<ValueTuple<int, int, string, string, Action<int>>>(data, new ValueTuple<int, int, string, string, Action<int>>());
            int num1 = fx.Item2;
            string str1 = fx.Item3;
            string str2 = fx.Item4;
            this.unitPrice = fx.Item1;
            this.confirmCallback = fx.Item5;
            if (!CardDraw.IsItemKey(str1))
            {
                Json_Item item = Cfg_Item.Inst.FindItem(str1);
                UnityExtensions.GetText(this._sellSlot, " ").text = item.rName;
                Texture2D texd = UnityExtensions.GetTexture(item._icon, ")", true);
                UnityExtensions.GetRawImage(this._sellSlot, "◈").texture = texd;
                UnityExtensions.GetRawImage(this._sellSlot, "abyss").material = null;
            }
            else
            {
                ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> tuple3 = CardDraw.ParseItemKey(str1);
                Json_Item item1 = tuple3.Item1;
                UnityExtensions.GetText(this._sellSlot, "tex/fx/").text = item1.rName;
                if (tuple3.Item3 != null)
                {
                    UnityExtensions.GetText(this._sellSlot, "Hide Ground").text = UnityExtensions.GetText(this._sellSlot, "wall").text + "_name" + tuple3.Item3.rName;
                }
                if (UnityExtensions.HasText(tuple3.Item4))
                {
                    UnityExtensions.GetText(this._sellSlot, "真的不再玩玩了吗？").text = tuple3.Item4;
                }
                // The icon is loaded with a different flag and key from ShowItem's item-key
                // branch. Otherwise it is placed in the sell slot the same way.
                Texture2D texd1 = UnityExtensions.GetTexture(item1._icon, "leader", true);
                UnityExtensions.GetRawImage(this._sellSlot, "Use left mouse button to single shoot!").texture = texd1;
                if (tuple3.Item3 != null)
                {
                    KeyVal<Material>[] valArray1 = Cfg_BasePfb.Inst._color._enchant;
                    UnityExtensions.GetRawImage(this._sellSlot, "Start Random Spawns").material = UnityExtensions.FindKeyVal<Material>(valArray1, tuple3.Item3._color, null);
                }
            }
            Json_Item item2 = Cfg_Item.Inst.FindItem(str2);
            UnityExtensions.GetText(this._gainSlot, "wall").text = item2.rName;
            Texture2D texd2 = UnityExtensions.GetTexture(item2._icon, "onDragEnd", true);
            UnityExtensions.GetRawImage(this._gainSlot, "no file : ").texture = texd2;
            this._sliderBar.minValue = 71f;
            // As in ShowItem, Item2 is the only tuple value that reaches the slider; its other two
            // settings are constants.
            this._sliderBar.maxValue = num1;
            this._sliderBar.value = 250f;
            UnityExtensions.GetText(this._sellSlot, "objs update : {0}").text = "block";
            UnityExtensions.GetText(this._gainSlot, "").text = this.unitPrice.ToString();
        }

        /// <summary>
        /// Casting the float slider value to int drops the fraction, so 3.7 becomes 3. The dialog
        /// closes after the callback step whether or not a callback was set.
        /// </summary>
        public void ConfirmSell()
        {
            if (this.confirmCallback != null)
            {
                this.confirmCallback((int) this._sliderBar.value);
            }
            this.Close();
        }

        /// <summary>
        /// Adds delta to the current slider value and routes the sum through ui_onSellNumChange, so
        /// the same clamp and label refresh apply. From a value of 4, a delta of -1 passes 3.
        /// </summary>
        public void AddSellNum(int delta)
        {
            this.ui_onSellNumChange(this._sliderBar.value + delta);
        }

        /// <summary>
        /// A third variant of the display routine: it reads the same tuple layout and differs only
        /// in child keys, texture arguments and slider constants.
        /// </summary>
        public void ShowShopItem(object data)
        {
            ValueTuple<int, int, string, string, Action<int>> fx = UnityExtensions.CastTo<ValueTuple<int, int, string, string, Action<int>>>(data, new ValueTuple<int, int, string, string, Action<int>>());
            int num1 = fx.Item2;
            string str1 = fx.Item3;
            string str2 = fx.Item4;
            this.unitPrice = fx.Item1;
            this.confirmCallback = fx.Item5;
            if (!CardDraw.IsItemKey(str1))
            {
                Json_Item item = Cfg_Item.Inst.FindItem(str1);
                UnityExtensions.GetText(this._sellSlot, "Need to rebuild sprite collection.").text = item.rName;
                Texture2D texd = UnityExtensions.GetTexture(item._icon, "{0}_{1}", true);
                UnityExtensions.GetRawImage(this._sellSlot, "1011").texture = texd;
                UnityExtensions.GetRawImage(this._sellSlot, "Objs").material = null;
            }
            else
            {
                ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> tuple3 = CardDraw.ParseItemKey(str1);
                Json_Item item1 = tuple3.Item1;
                UnityExtensions.GetText(this._sellSlot, "forest").text = item1.rName;
                if (tuple3.Item3 != null)
                {
                    // Like the other variants, this builds the true-name line from another label's
                    // existing text plus a joining string and the true name's rName, though here
                    // the joining string differs.
                    UnityExtensions.GetText(this._sellSlot, "ally").text = UnityExtensions.GetText(this._sellSlot, "clear").text + "addCard" + tuple3.Item3.rName;
                }
                if (UnityExtensions.HasText(tuple3.Item4))
                {
                    UnityExtensions.GetText(this._sellSlot, "抵抗:").text = tuple3.Item4;
                }
                Texture2D texd1 = UnityExtensions.GetTexture(item1._icon, "tex/skills/", true);
                UnityExtensions.GetRawImage(this._sellSlot, "guide_relicBtnBt").texture = texd1;
                if (tuple3.Item3 != null)
                {
                    KeyVal<Material>[] valArray1 = Cfg_BasePfb.Inst._color._enchant;
                    UnityExtensions.GetRawImage(this._sellSlot, "Got item").material = UnityExtensions.FindKeyVal<Material>(valArray1, tuple3.Item3._color, null);
                }
            }
            Json_Item item2 = Cfg_Item.Inst.FindItem(str2);
            UnityExtensions.GetText(this._gainSlot, "(Clone)").text = item2.rName;
            Texture2D texd2 = UnityExtensions.GetTexture(item2._icon, "game", false);
            UnityExtensions.GetRawImage(this._gainSlot, "gold").texture = texd2;
            this._sliderBar.minValue = 1699f;
            this._sliderBar.maxValue = num1;
            this._sliderBar.value = 437f;
            UnityExtensions.GetText(this._sellSlot, "").text = "aimCaster";
            UnityExtensions.GetText(this._gainSlot, " ").text = this.unitPrice.ToString();
        }

        /// <summary>
        /// The value is clamped to the slider's current min and max, shown as the count, and
        /// multiplied by unitPrice for the total. With unitPrice 25 and value 3, the gain label
        /// reads 75. The slider is written last so it matches the clamped value.
        /// </summary>
        public void ui_onSellNumChange(float value)
        {
            value = UnityExtensions.Clamp(value, this._sliderBar.minValue, this._sliderBar.maxValue);
            UnityExtensions.GetText(this._sellSlot, "slotNum").text = value.ToString();
            // unitPrice is an int and value is a float, so the product is a float, and its
            // ToString form is what appears.
            UnityExtensions.GetText(this._gainSlot, "slotNum").text = (this.unitPrice * value).ToString();
            this._sliderBar.value = value;
        }

        /// <summary>
        /// Performs the same clamp, label refresh and slider write as ui_onSellNumChange, but
        /// writes the count and total to different child keys of the two slots.
        /// </summary>
        public void SetSellNum(float value)
        {
            value = UnityExtensions.Clamp(value, this._sliderBar.minValue, this._sliderBar.maxValue);
            UnityExtensions.GetText(this._sellSlot, "!").text = value.ToString();
            UnityExtensions.GetText(this._gainSlot, "dungeon update : {0}").text = (this.unitPrice * value).ToString();
            this._sliderBar.value = value;
        }

        /// <summary>
        /// The fourth variant of the display routine, using the same tuple layout. As in the
        /// others, only Item2 from the tuple affects the slider.
        /// </summary>
        public void ShowTradeItem(object data)
        {
            ValueTuple<int, int, string, string, Action<int>> fx = UnityExtensions.CastTo<ValueTuple<int, int, string, string, Action<int>>>(data, new ValueTuple<int, int, string, string, Action<int>>());
            int num1 = fx.Item2;
            string str1 = fx.Item3;
            string str2 = fx.Item4;
            this.unitPrice = fx.Item1;
            this.confirmCallback = fx.Item5;
            if (!CardDraw.IsItemKey(str1))
            {
                Json_Item item = Cfg_Item.Inst.FindItem(str1);
                UnityExtensions.GetText(this._sellSlot, "blackShop").text = item.rName;
                Texture2D texd = UnityExtensions.GetTexture(item._icon, "{0}_{1}", false);
                UnityExtensions.GetRawImage(this._sellSlot, "camp").texture = texd;
                UnityExtensions.GetRawImage(this._sellSlot, "save").material = null;
            }
            else
            {
                ValueTuple<Json_Item, int, Json_TrueName, string, Json_TrueName> tuple3 = CardDraw.ParseItemKey(str1);
                Json_Item item1 = tuple3.Item1;
                UnityExtensions.GetText(this._sellSlot, "危机·").text = item1.rName;
                if (tuple3.Item3 != null)
                {
                    UnityExtensions.GetText(this._sellSlot, "pfb/gridMisc/").text = UnityExtensions.GetText(this._sellSlot, "CFX_Ripple").text + "dungeon" + tuple3.Item3.rName;
                }
                if (UnityExtensions.HasText(tuple3.Item4))
                {
                    UnityExtensions.GetText(this._sellSlot, "supply").text = tuple3.Item4;
                }
                Texture2D texd1 = UnityExtensions.GetTexture(item1._icon, "hero ", false);
                UnityExtensions.GetRawImage(this._sellSlot, "_Alpha").texture = texd1;
                if (tuple3.Item3 != null)
                {
                    KeyVal<Material>[] valArray1 = Cfg_BasePfb.Inst._color._enchant;
                    UnityExtensions.GetRawImage(this._sellSlot, "Start Random Spawns").material = UnityExtensions.FindKeyVal<Material>(valArray1, tuple3.Item3._color, null);
                }
            }
            // The received item is looked up by plain id here too. Its name and icon fill the gain
            // slot in the same order as the other variants.
            Json_Item item2 = Cfg_Item.Inst.FindItem(str2);
            UnityExtensions.GetText(this._gainSlot, "(Clone)").text = item2.rName;
            Texture2D texd2 = UnityExtensions.GetTexture(item2._icon, "Ui_CardDesc.removeCard", true);
            UnityExtensions.GetRawImage(this._gainSlot, "name").texture = texd2;
            this._sliderBar.minValue = 1074f;
            this._sliderBar.maxValue = num1;
            this._sliderBar.value = 1014f;
            UnityExtensions.GetText(this._sellSlot, "1").text = "kill";
            UnityExtensions.GetText(this._gainSlot, "abyss").text = this.unitPrice.ToString();
        }
    }
}
