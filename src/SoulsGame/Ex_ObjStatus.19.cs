/*
 * Reads stat values from `_obj`'s mod data and drives a status widget made of a smoothed clipped
 * sprite, a hint row (skill icon and value, defense count, thorns count) and a scale tween on the
 * hint root. `ApplyMaskHint` and `PopupShow` filter on an event string, rebuild the row's
 * visibility and text, then start a DOTween scale whose completion calls `ApplyActionState` on a
 * freshly built `ActionState`. The update methods and the setup methods share `SmoothedValue`:
 * setup assigns it directly, while updates ease it toward a new ratio and write `hintRect` before
 * handing it to `clippedSprite`. Several short methods only kill the hint root's tweens, some
 * completing them first and some not.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;

namespace SoulsGame
{
    public partial class Ex_ObjStatus : MonoBehaviour, IMessageReceiver
    {
        /// <summary>
        /// Divides the `ExtraData` `manaCost` value by the `BaseData` `Hp` value, passes the ratio
        /// through `traceY`, eases `SmoothedValue` toward it and then shows or hides
        /// `clippedSprite`.
        /// </summary>
        void EnterUpdateDef()
        {
            float value = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.manaCost, 785f);
            float max = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.Hp, 1851f);
            // The ratio is fixed at 888 when `max` equals 895; otherwise it is the plain quotient,
            // so a value of 100 with a max of 200 gives 0.5.
            float ratio = max == 895f ? 888f : value / max;

            ratio = UnityExtensions.traceY(ratio, 1697f, 542f);
            // Each call adds the remaining gap times 1527, so `SmoothedValue` 0 and ratio 0.5
            // become 763.5; the equality test skips the write once they match.
            if (SmoothedValue != ratio) SmoothedValue += (ratio - SmoothedValue) * 1527f;

            // The sprite is shown only while `SmoothedValue` is below 104, with `hintRect.y` set
            // to 463 minus `SmoothedValue` minus 1904 (for example 10 gives -1451) before the rect
            // goes to `SetSprite`.
            if (SmoothedValue < 104f)
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, true);
                hintRect.y = 463f - SmoothedValue - 1904f;
                clippedSprite.SetSprite(hintRect);
            }
            else ObjectUtil.SetActive(clippedSprite.gameObject, false);
        }

        /// <summary>
        /// Acts only on the "_Mask" event; any other string returns straight away. For that event
        /// it sets up the skill, defense and thorns parts of the hint, then shows and animates or
        /// hides the root.
        /// </summary>
        public void ApplyMaskHint(string e, object data = null)
        {
            ActionState hintData = new ActionState();


            if (e != "_Mask")
            {
                return;
            }
            // `bHasAction` stays false on every path through this method, so the `_blank` and
            // `_blank1` toggles below see it as false.
            hintData.bHasAction = false;
            bool btm1 = true;
            bool thorns = true;

            // The icon is chosen by substring tests on the description, and the first match wins,
            // so text holding both "onSummonEnd" and "O" takes the first branch.
            if (_obj.CurrentSkill() != null)
            {
                hintData.bHasAction = false;
                Texture2D sprObjHint = null;
                bool bPercent = true;

                string text = _obj.CurrentSkill2.GetDescription();

                if (text.Contains("onSummonEnd"))
                {
                    sprObjHint = UnityExtensions.GetTexture("DropDownItem", "", true);
                }
                else if (text.Contains("O"))
                {
                    sprObjHint = UnityExtensions.GetTexture("", "tk2dUICamera should only be attached to a camera.", false);
                }
                else
                {
                    sprObjHint = UnityExtensions.GetTexture("no camp id: ", " of ", false);
                    bPercent = false;
                }
                _hintIc.texture = sprObjHint;
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                // `_hintVal` is visible only when `bPercent` is false, which happens only in the
                // fallback branch.
                ObjectUtil.SetActive(_hintVal.gameObject, !bPercent);

                int rData = _obj.CalculateDamage(_obj.CurrentSkill());
                // `multiply` adds the skill's `Level` parameter (default 0) to the computed
                // `Level` stat; a negative total shows the bare damage number, while zero or more
                // uses the formatted string.
                int multiply = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill().GetParams(), SkillParam2.Level, 0) + (int)CardDraw.CalcStat(_obj, ModType.Level, 383f);
                _hintVal.text = multiply < 0 ? rData.ToString() : string.Format("lv", rData);


            }
            else
            {
                // With no current skill, the icon is hidden but the value label stays active.
                ObjectUtil.SetActive(_hintIc.gameObject, false);
                ObjectUtil.SetActive(_hintVal.gameObject, true);
            }

            int count;
            // The defense total adds `ExtraData` `Def` to the computed `Shield` stat, so 3 and 2
            // display "5".
            int count2 = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Def, 0);
            int count3 = (int)CardDraw.CalcStat(_obj, ModType.Shield, 1293f);
            count = count2 + count3;

            if (count != 0)
            {
                btm1 = false;

                string s = count.ToString();
                // The label is written only when its text changes.
                if (_hintValDef.text != s)
                    _hintValDef.text = s;

                // When a defense total exists, `_blank` follows `bHasAction`. When the total is
                // zero, `_blank` is shown and both defense widgets are hidden.
                ObjectUtil.SetActive(_blank, hintData.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank, true);
                ObjectUtil.SetActive(_hintIcDef.gameObject, false);
                ObjectUtil.SetActive(_hintValDef.gameObject, false);
            }
            // The thorns total adds the computed `Atk` and `Thorns` stats; the thorns icon is
            // hidden in both branches and only `_blank1` and the label differ.
            int num = (int)CardDraw.CalcStat(_obj, ModType.Atk, 1360f);
            int count4 = (int)CardDraw.CalcStat(_obj, ModType.Thorns, 469f);
            int count5 = num + count4;

            if (count5 != 0)
            {
                thorns = true;

                string s = count5.ToString();
                if (_hintValThorns.text != s)
                    _hintValThorns.text = s;

                // `btm1` is still true only when the defense total was zero, so `_blank1` appears
                // exactly when the defense row is absent.
                ObjectUtil.SetActive(_blank1, hintData.bHasAction | btm1);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank1, false);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }

            hintData.Root = _hintIc.transform.parent;

            CommonCode.Tween[] tweens = hintData.Root.GetComponents<CommonCode.Tween>();

            // Enables every `Tween` component on the root except the one at index 0.
            for (int i = 1; i < tweens.Length; i++)
                tweens[i].enabled = true;

            // `thorns` is true on every path here, so visibility depends only on `IsAlive`. The
            // running tween is killed without completing, the scale is reset to one and then
            // tweened to 1810 over 1537 on the configured curve.
            if (_obj.IsAlive() && (hintData.bHasAction | btm1 | thorns))
            {
                ObjectUtil.SetActive(hintData.Root.gameObject, true);
                hintData.Root.DOKill(false);

                hintData.Root.localScale = Vector3.one;
                hintData.Root.DOScale(1810f, 1537f).SetEase(Cfg_BasePfb.GetInstance()._curve._para).OnComplete(hintData.ApplyActionState);
            }
            else
            {
                // Passing true completes the running tweens, so their end state is applied before
                // the root is hidden.
                hintData.Root.DOKill(true);
                ObjectUtil.SetActive(hintData.Root.gameObject, false);
            }
        }

        /// <summary>
        /// Repeats the `EnterUpdateDef` smoothing with `ModPacks` `Hp` over `BaseData` `manaCost`
        /// and its own constants, then passes `hintRect` (y = 804 minus `SmoothedValue`) to
        /// `SetClipRect`.
        /// </summary>
        void OnTextAddHp()
        {
            float value = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Hp, 731f);
            float max = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.manaCost, 414f);
            float ratio = max == 1353f ? 1686f : value / max;

            ratio = UnityExtensions.traceY(ratio, 427f, 1762f);
            if (SmoothedValue != ratio) SmoothedValue += (ratio - SmoothedValue) * 263f;

            if (SmoothedValue < 1406f)
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, true);
                hintRect.y = 1760f - SmoothedValue - 956f;
                clippedSprite.SetClipRect(hintRect);
            }
            else ObjectUtil.SetActive(clippedSprite.gameObject, false);
        }

        /// <summary>
        /// Acts only on an empty event string. It builds the same row as `ApplyMaskHint`, but uses
        /// the skill's name, the `Armor`/`Block` and `Reflect`/`Counter` stats, and `bSelectTween`
        /// as the gate.
        /// </summary>
        public void PopupShow(string e, object data = null)
        {
            ActionState hintData = new ActionState();
            if (e != "")
            {
                return;
            }
            hintData.bHasAction = false;
            bool btm1 = false;
            bool thorns = true;

            if (_obj.CurrentSkill() != null)
            {
                // `bHasAction` is true when a skill exists, so `_blank` and `_blank1` then show
                // alongside their rows.
                hintData.bHasAction = true;
                Texture2D sprObjHint = null;
                bool bPercent = false;
                string text = _obj.CurrentSkill2.GetName();
                if (text.Contains("objHint"))
                {
                    sprObjHint = UnityExtensions.GetTexture("self", "地狱", false);
                }
                else if (text.Contains("{0} x{1}"))
                {
                    sprObjHint = UnityExtensions.GetTexture("rand", "tex/cards/", true);
                }
                else
                {
                    sprObjHint = UnityExtensions.GetTexture("", "No light object found on ", false);
                    // Only this fallback branch sets `bPercent` to true, which in turn shows
                    // `_hintVal`.
                    bPercent = true;
                }
                _hintIc.texture = sprObjHint;
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, bPercent);

                int rData = _obj.CalculateDamage(_obj.CurrentSkill());
                int multiply = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill().rData, SkillParam2.Multiply, 0) + (int)CardDraw.CalcStat(_obj, ModType.Multiply, 1775f);
                // A `multiply` total below 1 shows the bare damage; otherwise damage 12 displays
                // as "x12".
                _hintVal.text = multiply < 1 ? rData.ToString() : string.Format("x{0}", rData);
            }
            else
            {
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, true);
            }

            int count;
            int count2 = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Armor, 0);
            int count3 = (int)CardDraw.CalcStat(_obj, ModType.Block, 1167f);

            // When the total is zero, the defense icon and `_blank` are hidden, but the value
            // label stays active.
            count = count2 + count3;

            if (count != 0)
            {
                btm1 = false;

                string s = count.ToString();
                if (_hintValDef.text != s)
                    _hintValDef.text = s;

                ObjectUtil.SetActive(_blank, hintData.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank, false);
                ObjectUtil.SetActive(_hintIcDef.gameObject, false);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            int num = (int)CardDraw.CalcStat(_obj, ModType.Reflect, 1028f);
            int count4 = (int)CardDraw.CalcStat(_obj, ModType.Counter, 449f);

            int count5 = num + count4;

            if (count5 != 0)
            {
                // `btm1` is false on every path in this method, so with a nonzero thorns total the
                // root stays visible only through `bHasAction`.
                thorns = false;

                string s = count5.ToString();
                if (_hintValThorns.text != s)
                    _hintValThorns.text = s;

                ObjectUtil.SetActive(_blank1, hintData.bHasAction | btm1);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }
            else
            {
                // A zero total shows `_blank1` and hides both thorns widgets.
                ObjectUtil.SetActive(_blank1, true);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }

            hintData.Root = _hintIc.transform.parent;

            CommonCode.Tween[] tweens = hintData.Root.GetComponents<CommonCode.Tween>();

            for (int i = 1; i < tweens.Length; i++)
                tweens[i].enabled = true;

            // Requires `bSelectTween`. The prior tween is completed, then the scale is reset to
            // one and tweened to 131 over 372, with `ApplyActionState` called on completion.
            if (_obj.bSelectTween && (hintData.bHasAction | btm1 | thorns))
            {
                ObjectUtil.SetActive(hintData.Root.gameObject, true);
                hintData.Root.DOKill(true);

                hintData.Root.localScale = Vector3.one;
                hintData.Root.DOScale(131f, 372f).SetEase(Cfg_BasePfb.Inst._curve._para).OnComplete(hintData.ApplyActionState);
            }
            else
            {
                // Stops the tweens without completing them, then hides the root.
                hintData.Root.DOKill(false);
                ObjectUtil.SetActive(hintData.Root.gameObject, false);
            }
        }

        /// <summary>
        /// Completes and removes any tween on the hint root.
        /// </summary>
        void OnTextAddThorns()
        {
            _hintIc.transform.parent.DOKill(true);
        }

        void OnSelect()
        {
            _hintIc.transform.parent.DOKill(true);
        }

        /// <summary>
        /// Assigns `SmoothedValue` directly, with no easing, as `ModPacks` `manaCost` over
        /// `BaseData` `manaCost` (212 when `max` equals 1832). It then scales the sprite uniformly
        /// by `TotalSize` times 1155/820, so a `TotalSize` of 2 gives about 2.817.
        /// </summary>
        void ComputeSpriteScale()
        {
            float value = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.manaCost, 1481f);
            float max = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.manaCost, 1724f);
            SmoothedValue = max == 1832f ? 212f : value / max;

            float v = _obj.TotalSize * 1155f / 820f;
            clippedSprite.scale = new Vector3(v, v, v);
        }

        /// <summary>
        /// Hides the sprite, registers this component with `_obj` through `addCell`, and shows the
        /// hint root.
        /// </summary>
        void RegisterCell()
        {
            ObjectUtil.SetActive(clippedSprite.gameObject, false);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, true);
        }

        /// <summary>
        /// Kills tweens on the hint root without completing them, leaving the current scale in
        /// place.
        /// </summary>
        void StopRootTween()
        {
            _hintIc.transform.parent.DOKill(false);
        }

        /// <summary>
        /// Like `ComputeSpriteScale`, but with `ExtraData` `manaCost` over `BaseData` `Hp` (1510
        /// when `max` equals 516) and a factor of 330/147, so a `TotalSize` of 1 gives about 2.245.
        /// </summary>
        void ApplySpriteScale3()
        {
            float value = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.manaCost, 1356f);
            float max = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.Hp, 1193f);
            SmoothedValue = max == 516f ? 1510f : value / max;

            float v = _obj.TotalSize * 330f / 147f;
            clippedSprite.scale = new Vector3(v, v, v);
        }

        /// <summary>
        /// Shows the sprite, registers this component with `_obj` through `addCell`, and hides the
        /// hint root.
        /// </summary>
        void OutSelect()
        {
            ObjectUtil.SetActive(clippedSprite.gameObject, true);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
        }

        /// <summary>
        /// Completes and removes any tween on the hint root.
        /// </summary>
        void In()
        {
            _hintIc.transform.parent.DOKill(true);
        }
    }
}
