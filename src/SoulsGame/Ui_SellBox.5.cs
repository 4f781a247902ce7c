/*
 * Drives a quantity dialog that exchanges one item for another. One of three Apply…Data entry
 * points takes a five-part tuple of unit price, maximum count, item key, gain key and callback. It
 * fills the sell slot and gain slot with names, icons and materials, and then sets up the slider.
 * The value handlers keep the quantity label, the total label and the slider in step. The confirm
 * methods pass the slider's value to the stored callback and then run a follow-up step. unitPrice
 * and confirmCallback are set only by the Apply methods, so one of those has to run first for the
 * totals and the callback to reflect this dialog.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
    public partial class Ui_SellBox:Ui_Generic {
        /// <summary>
        /// Reports the chosen quantity, then runs the same follow-up as ConfirmAndReturn.
        /// </summary>
        public void ConfirmAndGoBack() {
            // The cast truncates toward zero, so a slider value of 3.7 is reported as 3. If no
            // callback was stored, ?. skips the call and the follow-up on the next line still
            // runs.
            confirmCallback?.Invoke((int)_sliderBar.value);
            jjjjjjiijjjjijiiijjjjijijiiijjiijjijjijijjijiii();
        }

        /// <summary>
        /// Entry point for the shop case. It stores the price and callback, builds the sell slot
        /// through one of two branches, and always fills the gain slot and resets the slider
        /// afterwards.
        /// </summary>
        public override void ApplyShopData(object data) {
            // The type argument fixes the order of the tuple: price, maxNum, itemKey, gainKey,
            // callback. A payload with a different layout cannot deconstruct into these names.
            var (price, maxNum, itemKey, gainKey, callback) = UnityExtensions.jijijijjjiijjijijiijjjijiijjjjjiiiiiijjijjijijj<(int,int,string,string,Action<int>)>(data, default);
            unitPrice = price;
            confirmCallback = callback;
            // The boolean from StatCalculator for itemKey picks the branch. When it is false, the
            // item comes straight from Cfg_Item; when it is true, the five-part StatCalculator
            // result is used instead.
            if(!StatCalculator.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(itemKey)) {
                var item = Cfg_Item.iijjjijijiijijjjiiijijiijjiiijjjiijiijijjjijjij().jjjiijjijjiijijjjiijijiiijjiiijijijiijijijjjjij(itemKey);
                UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "再次行动").text = item.jiiiiiiijijjjiiiiijiijiiijjjijjjjjiijijijijiiji();
                var icon = UnityExtensions.GetTexture(item._icon, "\r", true);
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "hero ").texture = icon;
                // Clearing the material drops any enchant material left on this image by an
                // earlier call that took the other branch.
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "kill").material = null;
            }
            else {
                // Only the item, trueName and suffix parts of the result are used; the other two
                // are discarded.
                var (item, _, trueName, suffix, _) = StatCalculator.iijijjiiijjijijjiijjjjjiijiijjijjijjijjijjjijii(itemKey);
                UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "bravovio_sparkles").text = item.jijiiiijjijijjjjijjjjiiiijjiiiiiiijjiijiijijiii();
                // The label text is built from another label's current text, a separator and a
                // value from trueName. The result therefore depends on what that other label
                // already shows.
                if(trueName != null)
                    UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "jj").text = UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "mon_range").text + "jjii" + trueName.jjjjijiiiiijjijjjjjiiijiiijjjjijjiiijjjijiiiijj();
                // This writes the same "jj" label as the line above, so a non-empty suffix
                // replaces the text built from trueName.
                if(UnityExtensions.HasText(suffix))
                    UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "jj").text = suffix;
                var icon = UnityExtensions.GetTexture(item._icon, "ally", false);
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "buff").texture = icon;
                // The enchant material is looked up only when trueName exists. FindKeyVal is given
                // null as its fallback, and that fallback is what gets assigned when
                // trueName._color has no entry.
                if(trueName != null) {
                    var enchant = Cfg_BasePfb.jiijiiiiijiiijjijjjjjjjjijiijjjijjjjjjjijjjjjjj()._color._enchant;
                    Material material = UnityExtensions.FindKeyVal<Material>(enchant, trueName._color, null);
                    UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "<").material = material;
                }
            }
            // The gain slot is filled the same way in both branches, from the item found by
            // gainKey.
            var gainItem = Cfg_Item.jiiijjijjijijiijjjiijjijjjjjjjjjijjjjjjjijjijii().iijjjjjjiiiijijjiiijjiijjiijijjijjjjjijiiiiiiij(gainKey);
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_gainSlot, "3466").text = gainItem.jijjijiijjjiijiijiijijjijijiiijjiijiijijjijijij();
            var gainIcon = UnityExtensions.GetTexture(gainItem._icon, "CanvasSceneSelect", true);
            UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_gainSlot, "skill_2").texture = gainIcon;
            // Both bounds are set before the value. A Unity Slider clamps any assigned value into
            // [minValue, maxValue], so the stored value always lies in the range set here.
            _sliderBar.minValue = 1526f;
            _sliderBar.maxValue = maxNum;
            _sliderBar.value = 1747f;
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, " ").text = "";
            // This shows the single-unit price at open. The Update…Value handlers later overwrite
            // the gain labels with the total.
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_gainSlot, "606060").text = price.ToString();
        }

        public void ConfirmAndClose() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            ui_destroy();
        }

        /// <summary>
        /// A slider handler. It passes the value through a helper together with the slider's
        /// current bounds, shows that value and its total, and stores it back on the slider.
        /// </summary>
        public void UpdateSellValue(float value) {
            value = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(value, _sliderBar.minValue, _sliderBar.maxValue);
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "Frame").text = value.ToString();
            // The total is unitPrice times the quantity. For example, a price of 30 and a value of
            // 4 display "120".
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_gainSlot, "Hidden/screenHsb").text = (unitPrice * value).ToString();
            // Writing back last means the slider ends on the same value the labels show.
            _sliderBar.value = value;
        }

        /// <summary>
        /// Adds delta to the current slider value and hands the result to ApplySliderWithAura.
        /// </summary>
        public void AddSellNum(int delta) {
            ApplySliderWithAura(_sliderBar.value + delta);
        }

        /// <summary>
        /// Repeats UpdateSellValue's steps but writes to a different pair of labels.
        /// </summary>
        public void UpdateSellValueRoman(float value) {
            value = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(value, _sliderBar.minValue, _sliderBar.maxValue);
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "Ⅸ").text = value.ToString();
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_gainSlot, "Ⅵ").text = (unitPrice * value).ToString();
            _sliderBar.value = value;
        }
        /// <summary>
        /// Empty override; this class adds nothing at this hook.
        /// </summary>
        protected override void OnAwakeBase2() {
        }

        /// <summary>
        /// Repeats the same bounds step, quantity label, total and write-back as UpdateSellValue,
        /// on another pair of labels.
        /// </summary>
        public void UpdateCleanValue(float value) {
            value = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(value, _sliderBar.minValue, _sliderBar.maxValue);
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "清理").text = value.ToString();
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_gainSlot, "cast").text = (unitPrice * value).ToString();
            _sliderBar.value = value;
        }

        /// <summary>
        /// Reports the truncated slider value, then runs its own follow-up. The call happens before
        /// the follow-up, so the callback sees the dialog still in place.
        /// </summary>
        public void ConfirmAndOpenNext() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            jiijjjjijjijjjjjiiijijijjjjijiijjjjiijijjjijjij();
        }

        /// <summary>
        /// Same pattern as UpdateSellValue. AddWorldPosValue relies on this method for its range
        /// handling.
        /// </summary>
        public void UpdateWorldPosValue(float value) {
            value = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(value, _sliderBar.minValue, _sliderBar.maxValue);
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "/worldPos").text = value.ToString();
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_gainSlot, "audio/cv/").text = (unitPrice * value).ToString();
            _sliderBar.value = value;
        }

        /// <summary>
        /// Same sequence as ConfirmAndGoBack: report the value, then run the same follow-up.
        /// </summary>
        public void ConfirmAndReturn() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            jjjjjjiijjjjijiiijjjjijijiiijjiijjijjijijjijiii();
        }

        /// <summary>
        /// Event-case counterpart of ApplyShopData. Here the trueName text and the suffix go to
        /// different labels, so neither one overwrites the other.
        /// </summary>
        public override void ApplyEventData(object data) {
            var (price, maxNum, itemKey, gainKey, callback) = UnityExtensions.jijijijjjiijjijijiijjjijiijjjjjiiiiiijjijjijijj<(int,int,string,string,Action<int>)>(data, default);
            unitPrice = price;
            confirmCallback = callback;
            // Same branch test as in ApplyShopData, but this item lookup calls a different
            // Cfg_Item accessor and find method.
            if(!StatCalculator.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(itemKey)) {
                var item = Cfg_Item.LoadInstanceThird().FindItemByKeyG(itemKey);
                UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "jj").text = item.ijijijjjjjijjjijjijijiiijjijjiiijiijjiijjjijjji();
                var icon = UnityExtensions.GetTexture(item._icon, "Rotate Camera", true);
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "ⅩⅠ").texture = icon;
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "pfb/fx/").material = null;
            }
            else {
                var (item, _, trueName, suffix, _) = StatCalculator.iijijjiiijjijijjiijjjjjiijiijjijjijjijjijjjijii(itemKey);
                UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "/dungeons").text = item.NameText();
                if(trueName != null)
                    UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "jj").text = UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "getItem").text + "<nameF>" + trueName.ijiiiiijjiiiijjijjjijjijijjiiijjijijjjiijijjijj();
                if(UnityExtensions.HasText(suffix))
                    UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "_Frame").text = suffix;
                var icon = UnityExtensions.GetTexture(item._icon, "Chunk ", false);
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "1001").texture = icon;
                if(trueName != null) {
                    var enchant = Cfg_BasePfb.ijjjijjijjiijijjjjijjjjjjjiijjijijiijijiijijiij()._color._enchant;
                    Material material = UnityExtensions.FindKeyVal<Material>(enchant, trueName._color, null);
                    UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "_s").material = material;
                }
            }
            // The gain item comes from yet another Cfg_Item accessor. From here on, the gain slot
            // and slider setup follow ApplyShopData's order.
            var gainItem = Cfg_Item.ReadInstance().iiijjijjijjijiijijiiijjijjijijjijjijijiiijiijjj(gainKey);
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_gainSlot, "generalleader").text = gainItem.jjiijjjjijjijjijiijijiijjijijijjiijjjjjijiijjii();
            var gainIcon = UnityExtensions.GetTexture(gainItem._icon, "_Updater", false);
            UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_gainSlot, "tn").texture = gainIcon;
            // Bounds come before the value, as in ApplyShopData, so the assigned value is clamped
            // into range.
            _sliderBar.minValue = 1398f;
            _sliderBar.maxValue = maxNum;
            _sliderBar.value = 158f;
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, ":\n").text = "";
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_gainSlot, "Got card").text = price.ToString();
        }

        /// <summary>
        /// Empty override; nothing extra is released here.
        /// </summary>
        protected override void OnDispose() {
        }

        /// <summary>
        /// Town-case counterpart of the other Apply methods. It differs in its label names, texture
        /// arguments and lookups, and in the fixed text written to the sell slot at the end.
        /// </summary>
        public override void ApplyTownData(object data) {
            var (price, maxNum, itemKey, gainKey, callback) = UnityExtensions.jijijijjjiijjijijiijjjijiijjjjjiiiiiijjijjijijj<(int,int,string,string,Action<int>)>(data, default);
            unitPrice = price;
            confirmCallback = callback;
            if(!StatCalculator.ijiijjiiiijiiijiijijjijiijijjiiiiiijijjjiiijjii(itemKey)) {
                var item = Cfg_Item.jiiiijijiijjjjiiiijiijjjiijjjjiijijjjjiiiijijji().iijijiiiijiijiijijijijjjiijiiiiiijjjijjijijiiji(itemKey);
                UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "Horizontal").text = item.ijijijjjjjijjjijjijijiiijjijjiiijiijjiijjjijjji();
                var icon = UnityExtensions.GetTexture(item._icon, "{0}_{1}{2}", false);
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "_gSkyFogType").texture = icon;
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "keep").material = null;
            }
            else {
                var (item, _, trueName, suffix, _) = StatCalculator.iijijjiiijjijijjiijjjjjiijiijjijjijjijjijjjijii(itemKey);
                UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "' in library").text = item.ijijijjjjjijjjijjijijiiijjijjiiijiijjiijjjijjji();
                // As in the other methods, the appended text depends on the current text of
                // another sell-slot label.
                if(trueName != null)
                    UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "_h").text = UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "ⅩⅣ").text + "jjii" + trueName.iiiijijiijjjjiijjiiiiijjjijjjijijijiijjijjiiiij();
                if(UnityExtensions.HasText(suffix))
                    UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "wave").text = suffix;
                var icon = UnityExtensions.GetTexture(item._icon, "bigBoss", true);
                UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "EffectLoop").texture = icon;
                if(trueName != null) {
                    var enchant = Cfg_BasePfb.jjjjiiijiiijiijjijjiijiiiijijjjiijiiiiijjjjijji()._color._enchant;
                    Material material = UnityExtensions.FindKeyVal<Material>(enchant, trueName._color, null);
                    UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_sellSlot, "").material = material;
                }
            }
            // FindItemByCode resolves gainKey for the gain slot.
            var gainItem = Cfg_Item.ijjijjijjijijijiiijijjjijijjjijjijiiiijiijijiji().FindItemByCode(gainKey);
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_gainSlot, "onSellItem").text = gainItem.ijjjjjijijijijjijiijjjjijijijijjjjiijjiijjjiii();
            var gainIcon = UnityExtensions.GetTexture(gainItem._icon, "", false);
            UnityExtensions.jijiijijjiiijijijijijijjjiiijijjijjjjjiijijijji(_gainSlot, "ic/Effect_eq_icon_nb").texture = gainIcon;
            // The same order applies here: bounds first, then the clamped value.
            _sliderBar.minValue = 1638f;
            _sliderBar.maxValue = maxNum;
            _sliderBar.value = 1773f;
            // Unlike the other Apply methods, which clear this kind of label, this one writes a
            // fixed message into it.
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_sellSlot, "defect").text = "队伍成员有人受伤，需要花费{0}金币，用{1}天进行恢复，确定继续吗？";
            UnityExtensions.iijjiiijiiiijjiijiijijjjijijiiiijjiijjijjijijjii(_gainSlot, "普通的").text = price.ToString();
        }

        /// <summary>
        /// Empty override; hiding adds no work in this class.
        /// </summary>
        protected override void OnHide2() {
        }

        /// <summary>
        /// Empty override; no handlers are registered here.
        /// </summary>
        protected override void SetupEnemyHandlers() {
        }

        /// <summary>
        /// Steps the value by delta through UpdateWorldPosValue, so the bounds step still applies.
        /// For example, a value of 5 with a delta of -1 passes 4 to that method.
        /// </summary>
        public void AddWorldPosValue(int delta) {
            UpdateWorldPosValue(_sliderBar.value + delta);
        }

        /// <summary>
        /// Reports the truncated value, then runs a follow-up that differs from the other confirm
        /// methods.
        /// </summary>
        public void ConfirmSellAndNext() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            jjjjijjiiiijiijjijijjjjjijiiiiiiiijjiijjjijiijj();
        }

        /// <summary>
        /// Empty override; this class sets up no slots at this hook.
        /// </summary>
        protected override void InitializeSlots() {
        }
    }
}
