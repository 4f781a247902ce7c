/*
 * Builds a sell dialog from a five-part tuple: a unit price, an upper slider bound, a key for the
 * thing sold, an id for the thing gained, and a callback that takes an int. Four setup methods
 * (Init, From, ui_refresh, SetupChestView) follow the same steps. Each unpacks the tuple into the
 * shared fields unitPrice and confirmCallback, fills _sellSlot from an item lookup or an equipment
 * lookup, then fills _gainSlot and configures _sliderBar. The confirm-style methods later read the
 * slider, cast it to int, pass it to the stored callback, and then hide, destroy or hand the panel
 * on. A setup method must run before any of them, or the callback is not set.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace SoulsGame {

    public partial class Ui_SellBox : Ui_Generic {

        /// <summary>
        /// Fills the panel from the tuple. From, ui_refresh and SetupChestView repeat these steps
        /// and differ only in the config accessors, getters, component names and numbers they use.
        /// </summary>
        public override void Init(object _) {
            // The default tuple is passed in as the fallback value. Its Item5 is null, and every
            // confirm method uses ?.Invoke, so a null callback is skipped rather than called.
            var tup = UnityExtensions.CastOrDefault<ValueTuple<int, int, string, string, Action<int>>>(_, default(ValueTuple<int, int, string, string, Action<int>>));
            // unitPrice and confirmCallback are fields that outlive this call. The confirm methods
            // read confirmCallback after setup has returned.
            unitPrice = tup.Item1;
            confirmCallback = tup.Item5;
            var box = tup.Item3;

            // The key in Item3 chooses the branch. When isNou returns false, the key is looked up
            // by name as a plain item; otherwise _getEquip breaks it into an equipment entry.
            if (!StatCalculator.isNou(box)) {
                var opt = Cfg_Item.GetInstance().GetItemByName(box);
                _sellSlot._getComp<Text>("treasure").text = opt.GetDisplayName();
                var icon = UnityExtensions.GetTexture(opt._icon, "product", false);
                _sellSlot._getComp<RawImage>("objKill").texture = icon;
                // Setting the material to null makes this Graphic use its default material, so no
                // enchant material is applied for a plain item.
                _sellSlot._getComp<Graphic>("tex/skills/").material = null;
            } else {
                // Of the five deconstructed values, only opt_Equip, ___ and desc are used below.
                // ___ may be null, and each use of it is guarded.
                var (opt_Equip, lv, ___, desc, __) = StatCalculator._getEquip(box);
                _sellSlot._getComp<Text>("移除").text = opt_Equip.rName;
                // When ___ is present, its name is appended to another label's current text after
                // a fixed separator, and the result goes into a third label.
                if (___ != null) {
                    _sellSlot._getComp<Text>("A unity camera must be attached to the tk2dCamera script").text
                     = _sellSlot._getComp<Text>(") error - Unable to determine anchor upgrading from legacy mode. Please fix this manually.").text
                     + "aimSelf" + ___.GetDisplayName7();
                }
                // The description label is written only when desc has text; otherwise that label
                // keeps whatever it already showed.
                if (UnityExtensions.HasText(desc)) {
                    _sellSlot._getComp<Text>(":\n").text = desc;
                }
                var icon = UnityExtensions.GetTexture(opt_Equip._icon, "==", true);
                _sellSlot._getComp<RawImage>("_gFogRange").texture = icon;

                if (___ != null) {
                    // The enchant material is looked up by ___'s colour in the configured table,
                    // with null as the fallback, so an unmatched colour leaves the Graphic on its
                    // default material.
                    var pm_spr_i = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetInstance()._color._enchant, ___._color,
                    null);
                    _sellSlot._getComp<Graphic>("{0} x{1}").material = pm_spr_i;
                }
            }
            // Item4 is looked up by id, whereas Item3 went through a name or equipment lookup.
            var opt_gain = Cfg_Item.LoadInstanceAlt().GetItemById(tup.Item4);
            _gainSlot._getComp<Text>("0.25%25, 0.5%50, 1%25").text = opt_gain.GetDescText();
            var icon_gain = UnityExtensions.GetTexture(opt_gain._icon, "test", true);
            _gainSlot._getComp<RawImage>("卡牌 {0}").texture = icon_gain;

            _sliderBar.minValue = 1944;
            // Only the upper bound comes from the caller (Item2); the lower bound and the starting
            // value are constants.
            _sliderBar.maxValue = tup.Item2;
            _sliderBar.value = 355;
            _sellSlot._getComp<Text>("Ui_CardDesc.removeCard").text = "";
            // The gain label shows unitPrice alone, so a price of 25 prints as "25". It is not
            // multiplied by the slider amount here.
            _gainSlot._getComp<Text>("确定永久放弃这个据点吗？").text = unitPrice.ToString();
        }

        /// <summary>
        /// Repeats the unpack, branch and slot filling of Init, using the alternate config
        /// accessors and getters.
        /// </summary>
        public override void From(object _) {
            var tup = UnityExtensions.CastOrDefault<ValueTuple<int, int, string, string, Action<int>>>(_, default(ValueTuple<int, int, string, string, Action<int>>));
            unitPrice = tup.Item1;
            confirmCallback = tup.Item5;
            var box = tup.Item3;

            if (!StatCalculator.isNou(box)) {
                var opt = Cfg_Item.GetInstanceAlt().GetItemByNameAlt(box);
                _sellSlot._getComp<Text>("").text = opt.GetNameText();
                var icon = UnityExtensions.GetTexture(opt._icon, "bravovio_fire3", true);
                _sellSlot._getComp<RawImage>("警告：主线任务将无法中途放弃").texture = icon;
                _sellSlot._getComp<Graphic>("/items").material = null;
            } else {
                var (opt_Equip, lv, ___, desc, __) = StatCalculator._getEquip(box);
                _sellSlot._getComp<Text>("tn").text = opt_Equip.GetFullName();
                if (___ != null) {
                    _sellSlot._getComp<Text>("drop_common").text = _sellSlot._getComp<Text>("Error no useable town cfg").text
                    + "name" + ___.GetTrueName();
                }
                if (UnityExtensions.HasText(desc)) {
                    _sellSlot._getComp<Text>("").text = desc;
                }
                var icon = UnityExtensions.GetTexture(opt_Equip._icon, "bt", true);
                _sellSlot._getComp<RawImage>("trueName update : {0}").texture = icon;

                if (___ != null) {
                    var pm_spr_i = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetInstanceAlt()._color._enchant, ___._color,
                    null);
                    _sellSlot._getComp<Graphic>("还有未打开的宝箱，确定离开吗？").material = pm_spr_i;
                }
            }

            var opt_gain = Cfg_Item.LoadInstance().GetItemById2(tup.Item4);
            _gainSlot._getComp<Text>("0_{0}{1}").text = opt_gain.GetDescription();
            var icon_gain = UnityExtensions.GetTexture(opt_gain._icon, "hasCost", true);
            _gainSlot._getComp<RawImage>("buff").texture = icon_gain;

            _sliderBar.minValue = 1024;
            _sliderBar.maxValue = tup.Item2;
            _sliderBar.value = 154;
            _sellSlot._getComp<Text>("CanvasTips").text = "+";
            _gainSlot._getComp<Text>("hitCard").text = unitPrice.ToString();
        }

        /// <summary>
        /// Repeats the same flow, so a refresh rebuilds every label, icon, material and slider
        /// setting from the passed tuple. Any slider amount the player chose earlier is
        /// overwritten.
        /// </summary>
        public override void ui_refresh(object _) {
            var tup = UnityExtensions.CastOrDefault<ValueTuple<int, int, string, string, Action<int>>>(_, default(ValueTuple<int, int, string, string, Action<int>>));
            unitPrice = tup.Item1;
            confirmCallback = tup.Item5;
            var box = tup.Item3;

            if (!StatCalculator.isNou(box)) {
                var opt = Cfg_Item.GetInstance2().GetItemByName2(box);
                _sellSlot._getComp<Text>("tn").text = opt.GetNameTextAlt();
                var icon = UnityExtensions.GetTexture(opt._icon, "/Assets", false);
                _sellSlot._getComp<RawImage>("roomBorder").texture = icon;
                _sellSlot._getComp<Graphic>("pfb/fx/").material = null;
            } else {
                var (opt_Equip, lv, ___, desc, __) = StatCalculator._getEquip(box);
                _sellSlot._getComp<Text>("chest2").text = opt_Equip.GetDescText();
                if (___ != null) {
                    _sellSlot._getComp<Text>("audio/cv/").text = _sellSlot._getComp<Text>("cardFire").text + "  "
                      + ___.GetTrueNameAlt();
                }
                if (UnityExtensions.HasText(desc)) {
                    _sellSlot._getComp<Text>("relic").text = desc;
                }
                var icon = UnityExtensions.GetTexture(opt_Equip._icon, "bt", true);
                _sellSlot._getComp<RawImage>("mon_range").texture = icon;

                if (___ != null) {
                    var pm_spr_i = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetInstance2()._color._enchant, ___._color,
                    null);
                    _sellSlot._getComp<Graphic>("drop_rare").material = pm_spr_i;
                }
            }

            var opt_gain = Cfg_Item.LoadSharedInstance().FindItemById(tup.Item4);
            _gainSlot._getComp<Text>("tex/cards/").text = opt_gain.GetDescAlt();
            var icon_gain = UnityExtensions.GetTexture(opt_gain._icon, "event", true);
            _gainSlot._getComp<RawImage>("classAssist").texture = icon_gain;

            _sliderBar.minValue = 1500;
            _sliderBar.maxValue = tup.Item2;
            _sliderBar.value = 1778;
            _sellSlot._getComp<Text>("self").text = "caster";
            _gainSlot._getComp<Text>("target").text = unitPrice.ToString();
        }

        /// <summary>
        /// Overridden with an empty body and no base call, so no enter animation runs from this
        /// class.
        /// </summary>
        protected override void PlayEnterAnimation() {
        }

        /// <summary>
        /// The slider value is cast to int, which truncates toward zero (12.7 becomes 12), and
        /// passed to the callback before ui_hide. The handler therefore runs while the panel is
        /// still shown. The other confirm methods keep this order and differ only in the step taken
        /// after the callback.
        /// </summary>
        public void ConfirmSell2() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            ui_hide();
        }

        /// <summary>
        /// Steps the slider by val, which may be negative; with a value of 5 and val of -1, 4 is
        /// passed on. The sum goes to m_itId rather than straight to the slider.
        /// </summary>
        public void incre(int val) {
            m_itId(_sliderBar.value + val);
        }

        /// <summary>
        /// Empty override with no base call, so nothing runs here when this hook fires.
        /// </summary>
        protected override void OnSceneHook08() {
        }

        /// <summary>
        /// The fourth setup variant, following Init's flow with its own lookups and component
        /// names.
        /// </summary>
        public override void SetupChestView(object _) {
            var tup = UnityExtensions.CastOrDefault<ValueTuple<int, int, string, string, Action<int>>>(_, default(ValueTuple<int, int, string, string, Action<int>>));
            unitPrice = tup.Item1;
            confirmCallback = tup.Item5;
            var box = tup.Item3;

            if (!StatCalculator.isNou(box)) {
                var opt = Cfg_Item.GetSharedInstance().GetItem(box);
                _sellSlot._getComp<Text>("0_{0}{1}").text = opt.ShortName();
                var icon = UnityExtensions.GetTexture(opt._icon, "chest2", true);
                _sellSlot._getComp<RawImage>(":\n").texture = icon;
                _sellSlot._getComp<Graphic>("Unable to find any tk2dUICameras, and no cameras are connected to the tk2dUIManager. You will not be able to interact with the UI.").material = null;
            } else {
                var (opt_Equip, lv, ___, desc, __) = StatCalculator._getEquip(box);
                _sellSlot._getComp<Text>("队伍休整").text = opt_Equip.NameAlt();
                if (___ != null) {
                    _sellSlot._getComp<Text>("-").text = _sellSlot._getComp<Text>("trade").text + "lv3"
                     + ___.GetTrueName2();
                }
                if (UnityExtensions.HasText(desc)) {
                    _sellSlot._getComp<Text>("").text = desc;
                }
                var icon = UnityExtensions.GetTexture(opt_Equip._icon, "DebugConsole", false);
                _sellSlot._getComp<RawImage>("").texture = icon;

                if (___ != null) {
                    var pm_spr_i = UnityExtensions.FindKeyVal<Material>(Cfg_BasePfb.GetInstance()._color._enchant, ___._color,
                    null);
                    _sellSlot._getComp<Graphic>("del").material = pm_spr_i;
                }
            }

            var opt_gain = Cfg_Item.LoadInstance2().FindItem(tup.Item4);
            _gainSlot._getComp<Text>("objHint").text = opt_gain.DisplayName2();
            var icon_gain = UnityExtensions.GetTexture(opt_gain._icon, "0010", false);
            _gainSlot._getComp<RawImage>("glbVal").texture = icon_gain;

            _sliderBar.minValue = 87;
            _sliderBar.maxValue = tup.Item2;
            _sliderBar.value = 810;
            _sellSlot._getComp<Text>("tex/items/").text = "_gSkyFogSpd";
            _gainSlot._getComp<Text>("objHint").text = unitPrice.ToString();
        }

        /// <summary>
        /// Empty override with no base call.
        /// </summary>
        protected override void ui_show_dungeon() {
        }

        /// <summary>
        /// Reports the amount to the callback first, then calls HideAfterTween2.
        /// </summary>
        public void To_toHome() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            HideAfterTween2();
        }

        /// <summary>
        /// Reports the amount, then calls ui_destroy; From_toClose does exactly the same.
        /// </summary>
        public void ConfirmAndDestroy() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            ui_destroy();
        }

        /// <summary>
        /// Reports the amount, then hands off to Init_toMagical.
        /// </summary>
        public void From_toOpenDrawer() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            Init_toMagical();
        }

        /// <summary>
        /// Reports the amount, then hands off to To_toAbstract.
        /// </summary>
        public void ConfirmAndOpenNext2() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            To_toAbstract();
        }

        public void From_toClose() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            ui_destroy();
        }

        /// <summary>
        /// Same stepping as incre, but the sum goes through SetSliderValue instead of m_itId.
        /// </summary>
        public void From_incre(int val) {
            SetSliderValue(_sliderBar.value + val);
        }

        /// <summary>
        /// Like the confirm methods, this passes the current slider amount to the callback before
        /// calling To_cmt, so the handler receives the same kind of argument and cannot tell this
        /// path apart by it.
        /// </summary>
        public void CancelSell() {
            confirmCallback?.Invoke((int)_sliderBar.value);
            To_cmt();
        }
    }

}
