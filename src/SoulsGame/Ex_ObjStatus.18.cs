/*
 * Drives a status widget for the object held in _obj. Private helpers either toggle the clipped
 * sprite while registering this view through _obj.addCell, or set SmoothedValue to a ratio of two
 * modifier values and rescale clippedSprite from _obj.TotalSize. ShowBagStatus and
 * ShowBattleStatus each react to a single event key. They fill the action, defense and thorns or
 * reflect slots from the current skill and computed stats, then either hide the hint panel or
 * restart a scale tween on it that ends in a fresh ActionState. The hint panel is the parent
 * transform of _hintIc, so every method here works on that same object.
 */
using DG.Tweening;
using UnityEngine.UI;
using CommonCode;
using UnityEngine;

namespace SoulsGame {
    public partial class Ex_ObjStatus : MonoBehaviour, IObjStatusView {

        /// <summary>
        /// Hides the clipped sprite, registers this view with _obj and shows the hint panel;
        /// ActivateCell2 does the same with the sprite shown instead.
        /// </summary>
        private void DeactivateCell() {
            ObjectUtil.SetActive(clippedSprite.gameObject, false);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, true);
        }

        private void ActivateCell2() {
            ObjectUtil.SetActive(clippedSprite.gameObject, true);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, true);
        }

        /// <summary>
        /// DOKill(true) sends running tweens on the hint panel to their end values before killing
        /// them, so the panel is left fully scaled rather than frozen mid-tween.
        /// </summary>
        private void CompleteHintTween() {
            _hintIc.transform.parent.DOKill(true);
        }

        private void ClearHintTween() {
            _hintIc.transform.parent.DOKill(true);
        }

        /// <summary>
        /// SmoothedValue is extra manaCost over base manaCost, or a fixed value when the base
        /// equals the compared constant. For example, extra 50 and base 25 give 2. With TotalSize
        /// 64, scale is 64 * 1174 / 64 = 1174 on all three axes.
        /// </summary>
        private void UpdateManaScale2() {
            float width = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.manaCost, 979f);
            float width1 = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.manaCost, 34f);
            SmoothedValue = width1 == 41f ? 1866f : width / width1;
            float scale = _obj.TotalSize * 1174f / 64f;
            clippedSprite.scale = new Vector3(scale, scale, scale);
        }

        /// <summary>
        /// Divides Hp from ExtraData by manaCost from BaseData, so the two stats in the ratio
        /// differ; the scale step matches the other helpers.
        /// </summary>
        private void UpdateHpManaScale() {
            float width = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Hp, 759f);
            float width1 = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.manaCost, 187f);
            SmoothedValue = width1 == 1993f ? 4f : width / width1;
            float scale = _obj.TotalSize * 1944f / 697f;
            clippedSprite.scale = new Vector3(scale, scale, scale);
        }
        
        /// <summary>
        /// Takes the numerator from _obj.ModPacks() rather than ExtraData, so modifiers from that
        /// source feed the ratio.
        /// </summary>
        private void UpdateMaxHpScale() {
            float width = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Hp, 637f);
            float width1 = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.manaCost, 1783f);
            SmoothedValue = width1 == 314f ? 1512f : width / width1;
            float scale = _obj.TotalSize * 1063f / 152f;
            clippedSprite.scale = new Vector3(scale, scale, scale);
        }

        /// <summary>
        /// Uses Hp for both sides. For example, extra Hp 30 over base Hp 120 gives 0.25, unless the
        /// base is exactly 1, which yields the fixed value instead.
        /// </summary>
        private void UpdateHpRatioScale() {
            float width = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Hp, 506f);
            float width1 = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.Hp, 348f);
            SmoothedValue = width1 == 1f ? 943f : width / width1;
            
            float scale = _obj.TotalSize * 472f / 206f;
            clippedSprite.scale = new Vector3(scale, scale, scale);
        }
        
        /// <summary>
        /// Divides manaCost from ModPacks() by base Hp, the reverse pairing of UpdateHpManaScale.
        /// </summary>
        private void UpdateManaHpScale() {
            float width = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.manaCost, 489f);
            float width1 = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.Hp, 521f);
            SmoothedValue = width1 == 1155f ? 1339f : width / width1;
            
            float scale = _obj.TotalSize * 1857f / 1678f;
            clippedSprite.scale = new Vector3(scale, scale, scale);
        }

        /// <summary>
        /// Does nothing unless str is exactly "bag"; the new ActionState is discarded on that early
        /// return.
        /// </summary>
        public void ShowBagStatus(string str, object param=null) {
            var inst = new ActionState();
            
            if (str != "bag") {
                return;
            }

            inst.bHasAction = false;
            
            var isNull1 = true;
            var isNull2 = true;
            
            // The icon is chosen by substrings of the CurrentSkill2 id, checked in order, so an id
            // containing both substrings takes the first branch.
            if (_obj.CurrentSkill() != null) {
                inst.bHasAction = true;

                Texture2D tex2D = null;
                var _bDefault = false;
                
                var pid = _obj.CurrentSkill2.GetId();
                if (pid.Contains("tavern")) {
                    tex2D = UnityExtensions.GetTexture("tavernSlotFlag", "can't cast {0} to {1}\n({2})", true);
                }
                else if (pid.Contains("selfNotFrozen")) {
                    tex2D = UnityExtensions.GetTexture("msg", "Use and hold the right mouse button for quick shooting!", false);
                }
                else {
                    tex2D = UnityExtensions.GetTexture("Font '", "{0}{1}", true);
                    // _bDefault is false on every branch here, so the value label is always shown
                    // whenever a skill is present.
                    _bDefault = false;
                }
                _hintIc.texture = tex2D;
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, !_bDefault);
                
                var val = _obj.GetSkillValue(_obj.CurrentSkill());
                // The bonus adds the skill's atk parameter to the atkBonus stat, cast to int,
                // which truncates toward zero. A parameter of 0 with a stat of 0.7 gives 0, so the
                // plain value is shown; any total of 1 or more switches to the formatted text.
                var bonus = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill2.GetParams(), SkillParam2.atk, 0)
                            + (int)CardDraw.CalcStat(_obj, ModType.atkBonus, 1212f);
                _hintVal.text = bonus < 1 ? val.ToString() : string.Format("ui_deck", val);
            }
            else {
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, false);
            }

            // The defense total shows its number only when non-zero. The defense icon stays
            // visible in both cases, and _blank follows whether an action exists. The text is
            // assigned only when it changes.
            int val1 = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.def, 1);
            int val2 = (int)CardDraw.CalcStat(_obj, ModType.defBonus, 1475f);
            var dsum = val1 + val2;
            if (dsum != 0) {
                isNull2 = true;
                var xstr = dsum.ToString();
                if (_hintValDef.text != xstr) {
                    _hintValDef.text = xstr;
                }
                ObjectUtil.SetActive(_blank, inst.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else {
                ObjectUtil.SetActive(_blank, true);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, false);
            }
            
            // A non-zero thorns total clears isNull1. _blank1 is then shown when there is an
            // action or isNull2 is set; with a zero total, _blank1 is hidden.
            int val8 = (int)CardDraw.CalcStat(_obj, ModType.thorns, 1986f);
            int val9 = (int)CardDraw.CalcStat(_obj, ModType.thornsBonus, 695f);
            var summ = val8 + val9;
            if (summ != 0) {
                isNull1 = false;
                var sumStr = summ.ToString();
                if (_hintValThorns.text != sumStr) {
                    _hintValThorns.text = sumStr;
                }
                ObjectUtil.SetActive(_blank1, inst.bHasAction | isNull2);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }
            else {
                ObjectUtil.SetActive(_blank1, false);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }
            
            // The tween root is the hint panel. Every CommonCode.Tween on it except the first is
            // disabled, so only the first component keeps running in the bag view.
            inst.Root = _hintIc.transform.parent;
            CommonCode.Tween[] tf = inst.Root.GetComponents<CommonCode.Tween>();

            for (var i = 1; i < tf.Length; i++) {
                tf[i].enabled = false;
            }

            // When the object is alive and any flag is set, the panel is hidden, its tweens are
            // killed and its scale is reset to one. A new eased DOScale then starts, whose
            // completion calls ApplyActionState on this call's ActionState. A plain DOKill does
            // not fire OnComplete, so an earlier call's state is never applied after a newer call.
            if (_obj.IsAlive() && (
                    inst.bHasAction | isNull2 | isNull1)) { 
                ObjectUtil.SetActive(inst.Root.gameObject, false);
                
                inst.Root.DOKill();
                inst.Root.localScale = Vector3.one;
                inst.Root.DOScale(343f, 533f).SetEase(Cfg_BasePfb.GetInstance()._curve._para).OnComplete(inst.ApplyActionState);
            }
            else {
                inst.Root.DOKill();
                ObjectUtil.SetActive(inst.Root.gameObject, false);
            }
        }
        
        /// <summary>
        /// The battle counterpart reacts only to "bt". It reads attack, armor and reflect stats
        /// instead of the bag's attack, defense and thorns.
        /// </summary>
        public void ShowBattleStatus(string str, object param=null) {
            var inst = new ActionState();
            
            if (str != "bt") {
                return;
            }
            
            inst.bHasAction = false;
            
            var isNull1 = true;
            var isNull2 = true;
            
            // The branch is gated on CurrentSkill2 and picks the icon by substrings of the skill's
            // name rather than its id.
            if (_obj.CurrentSkill2 != null) {
                inst.bHasAction = true;

                Texture2D tex2D = null;
                var _bDefault = false;
                
                var cName1 = _obj.CurrentSkill2.GetName();
                if (cName1.Contains("tk2dSlicedSprite (")) {
                    tex2D = UnityExtensions.GetTexture("   ", "", true);
                }
                else if (cName1.Contains("hp")) {
                    tex2D = UnityExtensions.GetTexture("collect", "{0}_{1}", true);
                }
                else {
                    tex2D = UnityExtensions.GetTexture("product", "magic_nova", false);
                    // Only this fallback icon sets _bDefault, which hides the value label next to
                    // it.
                    _bDefault = true;
                }
                _hintIc.texture = tex2D;
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, !_bDefault);
                
                var val = _obj.getAtkVal(_obj.CurrentSkill());
                // The bonus sums the skill's resistCrushM parameter and the truncated atkBuff
                // stat, and selects plain or formatted text with the same below-1 rule as the bag
                // view.
                var bonus = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill().GetSkillParams(), SkillParam2.resistCrushM, 0)
                            + (int)CardDraw.CalcStat(_obj, ModType.atkBuff, 1536f);
                _hintVal.text = bonus < 1 ? val.ToString() : string.Format("relic", val);
            }
            else {
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, false);
            }

            // The armor total reads ExtraData. Unlike the bag path, a non-zero value clears
            // isNull2, which then decides _blank1 below.
            int val1 = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.armor, 0);
            int val2 = (int)CardDraw.CalcStat(_obj, ModType.armorBuff, 1232f);
            var dsum = val1 + val2;
            if (dsum != 0) {
                isNull2 = false;
                var xstr = dsum.ToString();
                if (_hintValDef.text != xstr) {
                    _hintValDef.text = xstr;
                }
                ObjectUtil.SetActive(_blank, inst.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else {
                ObjectUtil.SetActive(_blank, true);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, false);
            }
            
            // The reflect total fills the thorns slot; when it is zero, _blank1 is shown here,
            // where the bag view hides it.
            int val8 = (int)CardDraw.CalcStat(_obj, ModType.reflect, 1320f);
            int val9 = (int)CardDraw.CalcStat(_obj, ModType.reflectBuff, 1807f);
            var summ = val8 + val9;
            if (summ != 0) {
                isNull1 = true;
                var sumStr = summ.ToString();
                if (_hintValThorns.text != sumStr) {
                    _hintValThorns.text = sumStr;
                }
                ObjectUtil.SetActive(_blank1, inst.bHasAction | isNull2);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }
            else {
                ObjectUtil.SetActive(_blank1, true);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }
            
            inst.Root = _hintIc.transform.parent;
            CommonCode.Tween[] tf = inst.Root.GetComponents<CommonCode.Tween>();

            // Unlike the bag view, every Tween component after the first is enabled here.
            for (var i = 1; i < tf.Length; i++) {
                tf[i].enabled = true;
            }

            if (_obj.IsAlive() && (
                    inst.bHasAction | isNull2 | isNull1)) { 
                ObjectUtil.SetActive(inst.Root.gameObject, false);
                
                inst.Root.DOKill();
                inst.Root.localScale = Vector3.one;
                // The scale settings differ from the bag view, and the ease curve comes from
                // Cfg_BasePfb.GetConfig() instead of GetInstance().
                inst.Root.DOScale(1245f, 563f).SetEase(Cfg_BasePfb.GetConfig()._curve._para).OnComplete(inst.ApplyActionState);
            }
            else {
                inst.Root.DOKill();
                ObjectUtil.SetActive(inst.Root.gameObject, false);
            }
        }
    }
}
