/*
 * Fills an object's status overlay and sizes or clips its Hp sprite. The two refresh methods act
 * only when passed their own format key. They then fill up to three hint rows (an attack icon and
 * number, then two stat rows summed from mod values and CardDraw.CalcStat), toggling each row's
 * icon, text and spacer, and finally tween or settle the shared hint root, the parent of _hintIc.
 * The scale methods and UpdateClip derive SmoothedValue from current Hp over base Hp; UpdateClip
 * eases it toward the clamped ratio on every call. HideAndRegister hides the sprite and hint root
 * and passes this object to _obj.addCell.
 */
using System;
using UnityEngine;
using SoulsGame;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;

namespace SoulsGame
{
    public partial class Ex_ObjStatus : MonoBehaviour, IMessageReceiver
    {
        public void RefreshStatusHint(string fmt, object data = null)
        {
            // r records whether the attack row is active; its Root is set below, and its
            // ApplyActionState serves as the tween completion callback.
            ActionState r = new ActionState();
            // Any fmt other than this exact literal returns before any widget changes.
            if (fmt != "{0:#0.0%}") return;
            r.bHasAction = true;
            bool faState = false;
            bool rsState = false;

            // With no CurrentSkill2, the icon is hidden and the value text is shown with whatever
            // text it already holds.
            if (_obj.CurrentSkill2 != null)
            {
                r.bHasAction = true;

                Texture2D ic = null;
                bool args = false;

                // Substrings are tested in order, so the first match wins. Only the fallback
                // branch turns the value text on (args = true).
                var str = _obj.CurrentSkill2.creator();
                if (str.Contains("】解散吗？"))
                {
                    ic = UnityExtensions.GetTexture("{0}_{1}{2}", "_s", true);
                }
                else if (str.Contains("hero"))
                {
                    ic = UnityExtensions.GetTexture("boss", "block", false);
                }
                else
                {
                    ic = UnityExtensions.GetTexture("", "", false);
                    args = true;
                }

                _hintIc.texture = ic;
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, args);
                var atkVal = _obj.CalculateDamage(_obj.CurrentSkill2);
                // The bonus is the skill's atkBonus param plus the CalcStat result truncated to
                // int. A negative total writes the bare number; otherwise the value goes through
                // string.Format with the literal format.
                var diff5 = UnityExtensions.GetModValue(_obj.CurrentSkill().GetSkillParams(), SkillParam2.atkBonus, 0) + (int)CardDraw.CalcStat(_obj, ModType.atk, 313f);

                _hintVal.text = diff5 < 0 ? $"{atkVal}" : string.Format("enemy", atkVal);
            } else
            {
                ObjectUtil.SetActive(_hintIc.gameObject, false);
                ObjectUtil.SetActive(_hintVal.gameObject, true);
            }

            // Example: val 3 and diff 2 give "5". Text is reassigned only when it changes. The
            // spacer follows r.bHasAction, already true from the start of the method.
            int val = UnityExtensions.GetModValue(_obj.ModPacks(), ModType.def, 1);
            int diff = (int)CardDraw.CalcStat(_obj, ModType.defAdd, 139f);
            int sum = val + diff;
            if (sum != 0)
            {
                faState = false;
                string vs = $"{sum}";
                if (_hintValDef.text != vs)
                {
                    _hintValDef.text = vs;
                }
                ObjectUtil.SetActive(_blank, r.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);

            }
            else
            {
                // When the sum is zero, the spacer, icon and value stay active anyway.
                ObjectUtil.SetActive(_blank, true);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }

            // This row is hidden entirely when its sum is zero. faState is still false at this
            // point, so _blank1 follows r.bHasAction alone.
            int val2 = (int)CardDraw.CalcStat(_obj, ModType.thorns, 955f);
            int diff2 = (int)CardDraw.CalcStat(_obj, ModType.thornsAdd, 1707f);
            int sum2 = val2 + diff2;
            if (sum2 != 0)
            {
                rsState = false;
                string vs = $"{sum2}";
                if (_hintValThorns.text != vs)
                {
                    _hintValThorns.text = vs;
                }
                ObjectUtil.SetActive(_blank1, r.bHasAction || faState);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank1, false);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }

            // Every row shares this root. Its CommonCode.Tween components are disabled before
            // DOTween drives its scale.
            r.Root = _hintIc.transform.parent;
            var arr = r.Root.GetComponents<CommonCode.Tween>();
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i].enabled = false;
            }
            // When visible and a row is active, DOKill() stops earlier tweens without completing
            // them, and the scale is reset to one before the eased DOScale. Otherwise,
            // DOKill(true) jumps running tweens to their end, and the root is still activated.
            if (_obj.IsVisible && (r.bHasAction || faState || rsState))
            {
                ObjectUtil.SetActive(r.Root.gameObject, true);
                r.Root.DOKill();
                r.Root.localScale = Vector3.one;
                r.Root.DOScale(1470, 1640f).SetEase(Cfg_BasePfb.Instance()._curve._para).OnComplete(r.ApplyActionState);
            }
            else
            {
                r.Root.DOKill(true);
                ObjectUtil.SetActive(r.Root.gameObject, true);
            }
        }

        /// <summary>
        /// SmoothedValue is the current/base Hp ratio, except when base Hp equals the compared
        /// constant. Example: TotalSize 1 gives a uniform scale of 1872/1647, about 1.137.
        /// </summary>
        void UpdateScaleFromHp()
        {
            var val = UnityExtensions.GetModValue(_obj.ModPacks(), ModType.Hp, 231f);
            var val2 = UnityExtensions.GetModValue(_obj.BaseModPacks, ModType.Hp, 1201f);
            SmoothedValue = val2 == 1558 ? 539 : val / val2;
            var num2 = _obj.TotalSize * 1872 / 1647f;
            clippedSprite.scale = new Vector3(num2, num2, num2);
        }

        /// <summary>
        /// This has the same shape as UpdateScaleFromHp with other constants. For TotalSize 1 the
        /// scale is 1818/883, about 2.06.
        /// </summary>
        void RecalculateScale()
        {
            var val = UnityExtensions.GetModValue(_obj.ModPacks(), ModType.Hp, 542f);
            var val2 = UnityExtensions.GetModValue(_obj.BaseModPacks, ModType.Hp, 1342f);
            SmoothedValue = val2 == 1310 ? 994 : val / val2;
            var num2 = _obj.TotalSize * 1818 / 883f;
            clippedSprite.scale = new Vector3(num2, num2, num2);
        }

        /// <summary>
        /// This runs only for fmt "elite". A present CurrentSkill2 sets r.bHasAction to false,
        /// unlike in RefreshStatusHint.
        /// </summary>
        public void RefreshEliteStatus(string fmt, object data = null)
        {
            ActionState r = new ActionState();
            if (fmt != "elite") return;
            r.bHasAction = true;
            bool faState = false;
            bool rsState = true;

            if (_obj.CurrentSkill2 != null)
            {
                r.bHasAction = false;

                Texture2D ic = null;
                bool args = false;

                // The icon name comes from CurrentSkill(), not CurrentSkill2. In all three
                // branches args stays false, so the value text is hidden.
                var str = _obj.CurrentSkill().GetIconName();
                if (str.Contains("dungeon"))
                {
                    ic = UnityExtensions.GetTexture("enemy", "Unable to find any tk2dUICameras, and no cameras are connected to the tk2dUIManager. You will not be able to interact with the UI.", false);
                }
                else if (str.Contains("iconGlow"))
                {
                    ic = UnityExtensions.GetTexture("{0}年{1}月{2}", "_h", true);
                }
                else
                {
                    ic = UnityExtensions.GetTexture("{0}_{1}{2}", "hintFrame", false);
                    args = false;
                }

                _hintIc.texture = ic;
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, args);
                var atkVal = _obj.getAtkVal(_obj.CurrentSkill2);
                var diff5 = UnityExtensions.GetModValue(_obj.CurrentSkill2.GetParamPack(), SkillParam2.atkScale, 0) + (int)CardDraw.CalcStat(_obj, ModType.atkScale, 1572f);

                // A non-negative scale total prefixes "x", so atkVal 3 shows "x3".
                _hintVal.text = diff5 < 0 ? $"{atkVal}" : $"x{atkVal}";
            }
            else
            {
                ObjectUtil.SetActive(_hintIc.gameObject, false);
                ObjectUtil.SetActive(_hintVal.gameObject, true);
            }

            // Parry comes from ExtraData. A nonzero sum sets faState, which later switches on
            // _blank1 and counts toward showing the root.
            int val = UnityExtensions.GetModValue(_obj.ExtraData, ModType.parry, 1);
            int diff = (int)CardDraw.CalcStat(_obj, ModType.parryAdd, 330f);
            int sum = val + diff;
            if (sum != 0)
            {
                faState = true;
                string vs = $"{sum}";
                if (_hintValDef.text != vs)
                {
                    _hintValDef.text = vs;
                }
                ObjectUtil.SetActive(_blank, r.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);

            }
            else
            {
                // A zero parry sum hides the spacer, icon and text together.
                ObjectUtil.SetActive(_blank, false);
                ObjectUtil.SetActive(_hintIcDef.gameObject, false);
                ObjectUtil.SetActive(_hintValDef.gameObject, false);
            }


            int val2 = (int)CardDraw.CalcStat(_obj, ModType.randAtkM, 1021f);
            int diff2 = (int)CardDraw.CalcStat(_obj, ModType.randAtkAdd, 268f);
            int sum2 = val2 + diff2;
            if (sum2 != 0)
            {
                rsState = true;
                string vs = $"{sum2}";
                if (_hintValThorns.text != vs)
                {
                    _hintValThorns.text = vs;
                }
                // When this row is nonzero, its icon shows while its value text stays hidden. A
                // zero sum shows all three widgets instead.
                ObjectUtil.SetActive(_blank1, r.bHasAction || faState);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }
            else
            {
                ObjectUtil.SetActive(_blank1, true);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }

            
            r.Root = _hintIc.transform.parent;
            var arr = r.Root.GetComponents<CommonCode.Tween>();
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i].enabled = false;
            }
            // rsState starts true and is only ever set true, so this gate reduces to IsAlive().
            // Unlike the first method, DOKill(true) completes old tweens before the scale is
            // reset.
            if (_obj.IsAlive() && (r.bHasAction || faState || rsState))
            {
                ObjectUtil.SetActive(r.Root.gameObject, true);
                r.Root.DOKill(true);
                r.Root.localScale = Vector3.one;
                r.Root.DOScale(704, 874f).SetEase(Cfg_BasePfb.Default()._curve._para).OnComplete(r.ApplyActionState);
            }
            else
            {
                r.Root.DOKill(true);
                ObjectUtil.SetActive(r.Root.gameObject, true);
            }
        }

        /// <summary>
        /// The sprite is hidden before registration, and the hint root after it.
        /// </summary>
        void HideAndRegister()
        {
            ObjectUtil.SetActive(clippedSprite.gameObject, false);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
        }

        /// <summary>
        /// Hp is read from ExtraData here, but from ModPacks() in the scale methods.
        /// </summary>
        void UpdateClip()
        {
            var val = UnityExtensions.GetModValue(_obj.ExtraData, ModType.Hp, 1478f);
            var val2 = UnityExtensions.GetModValue(_obj.BaseModPacks, ModType.Hp, 765f);
            var val3 = val2 == 1323 ? 190 : val / val2;
            val3 = UnityExtensions.Clamp(val3, 799, 508);

            // Each call moves SmoothedValue by a fixed multiple of the remaining gap rather than
            // snapping to the target.
            if (SmoothedValue != val3)
            {
                SmoothedValue += (val3 - SmoothedValue) * 938;
            }
            // Below the threshold the sprite is shown and clipped. Example: SmoothedValue 100
            // gives hintRect.y = 1408 − 100 − 222 = 1086 before SetClipRect2.
            if (SmoothedValue < 1319)
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, true);
                hintRect.y = 1408 - SmoothedValue - 222;
                clippedSprite.SetClipRect2(hintRect);
            }
            else
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, false);
            }
        }
    }
}
