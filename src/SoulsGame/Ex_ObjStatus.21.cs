/*
 * Drives a floating hint panel over a game object. Two event handlers read the object's current
 * skill and several computed stats, pick an icon texture, fill value labels and toggle icons and
 * spacer objects. They then pop the panel's parent transform in with a DOTween scale whose
 * completion calls ApplyActionState on an ActionState created for that call. The other methods set
 * or step the shared SmoothedValue from a ratio of two mod values, scale clippedSprite by the
 * object's TotalSize, and move hintRect to clip that sprite. The Update methods overwrite
 * SmoothedValue; the Animate methods only move it part way toward a clamped target.
 */
using UnityEngine;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Ex_ObjStatus : MonoBehaviour, IObjStatusView
    {
        /// <summary>
        /// Acts only on the "item_gold" event; any other name returns before any widget is touched.
        /// </summary>
        public void HandleGoldItem(string evt_name, object arg = null)
        {
            #region Code
            if (evt_name != "item_gold")
            { return; }
            // A fresh ActionState per call is captured by OnComplete, so a finishing tween applies
            // the flags and Root of the call that started it, not later ones. Because bHasAction
            // starts true here, the alive check at the end alone decides whether the pop-in runs.
            var _locals = new ActionState { bHasAction = true };

            bool isDefHit = false;
            bool isBlockHit = false;
            // The skill icon is picked by substring tests on rSkillType, checked in order, so the
            // first match wins when several substrings occur.
            if (_obj.CurrentSkill() != null)
            {
                _locals.bHasAction = true;
                Texture2D t2dDst = null;
                var isText = false;
                var btPath = _obj.CurrentSkill().rSkillType;

                if (btPath.Contains("tn"))
                { t2dDst = UnityExtensions.GetTexture("tex/fx/", "", false); }
                else if (btPath.Contains("_quest"))
                { t2dDst = UnityExtensions.GetTexture("range", "", false); }
                else
                {
                    // The fallback texture is flagged as text, so the numeric value label beside
                    // it is hidden just below.
                    t2dDst = UnityExtensions.GetTexture("contains", "spaceTimeShard", true);
                    isText = true;
                }
                _hintIc.texture = t2dDst;
                ObjectUtil.SetActive(_hintIc.gameObject, true);

                ObjectUtil.SetActive(_hintVal.gameObject, !isText);

                var atk = _obj.getAtkVal(_obj.CurrentSkill());
                // Only the sign of this sum matters: a positive total selects the formatted label,
                // while zero or negative shows atk as a plain number, e.g. 0 + 0 gives
                // atk.ToString().
                var _int = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill2.GetModList(), (SkillParam2)(-90), 1) + (int)CardDraw.CalcStat(_obj, (ModType)105, 253f);
                _hintVal.text = _int > 0 ? string.Format("audio/cv/", atk) : atk.ToString();
            }
            else
            {
                // With no current skill, both the action icon and its value are hidden.
                ObjectUtil.SetActive(_hintIc.gameObject, false);
                ObjectUtil.SetActive(_hintVal.gameObject, false);
            }

            //血攻數值..
            var valueAtk = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), (ModType)116, 1);
            var valueHp = (int)CardDraw.CalcStat(_obj, (ModType)(-70), 182f);
            // The defence pair is shown only when the two values do not cancel to zero, e.g. 3 +
            // (-3) hides it and shows the _blank spacer instead.
            var _hp = valueAtk + valueHp;
            if (_hp != 0)
            {
                isDefHit = false;
                var _str = _hp.ToString();
                // The text is compared before assignment so the label is written only when the
                // number actually changes.
                if (_hintValDef.text != _str)
                {
                    _hintValDef.text = _str;
                }
                // The spacer before the defence hint appears only when an action hint sits in
                // front of it.
                ObjectUtil.SetActive(_blank, _locals.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank, true);
                ObjectUtil.SetActive(_hintIcDef.gameObject, false);
                ObjectUtil.SetActive(_hintValDef.gameObject, false);
            }
            //反噬數值..
            var valueAtk1 = (int)CardDraw.CalcStat(_obj, (ModType)51, 1670f);
            var valueHp1 = (int)CardDraw.CalcStat(_obj, (ModType)(-126), 1236f);
            // Same zero-sum rule as the defence pair, applied to the thorns values.
            var _hp1 = valueAtk1 + valueHp1;
            if (_hp1 != 0)
            {
                isBlockHit = false;
                var _str1 = _hp1.ToString();
                if (_hintValThorns.text != _str1)
                {
                    _hintValThorns.text = _str1;
                }
                // _blank1 is shown when either an action or a defence hint precedes the thorns
                // hint.
                ObjectUtil.SetActive(_blank1, _locals.bHasAction | isDefHit);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }
            else
            {
                ObjectUtil.SetActive(_blank1, true);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }
            // Every hint widget shares this parent, so scaling Root animates the whole panel at
            // once.
            _locals.Root = _hintIc.transform.parent;
            // All CommonCode.Tween components on the root are re-enabled before the panel is shown
            // or hidden.
            var tws = _locals.Root.GetComponents<CommonCode.Tween>();
            foreach (var ele in tws)
            { ele.enabled = true; }

            if (_obj.IsAlive() && (_locals.bHasAction || isDefHit || isBlockHit))
            {
                ObjectUtil.SetActive(_locals.Root.gameObject, true);
                // DOKill(true) forces any running tween on the root to its end before it is
                // killed; the scale is then reset to one so the new tween always starts from the
                // same size.
                _locals.Root.DOKill(true);
                _locals.Root.localScale = Vector3.one;
                _locals.Root.DOScale(1525f, 1662f).SetEase(Cfg_BasePfb.Instance()._curve._para).OnComplete(_locals.ApplyActionState);
            }
            else
            {
                _locals.Root.DOKill(true);
                ObjectUtil.SetActive(_locals.Root.gameObject, true);
            }
            #endregion
        }
        /// <summary>
        /// Hides the clipped sprite and the hint panel root, and passes this view to _obj.addCell
        /// in between.
        /// </summary>
        void HideHintFrame()
        {
            #region Code
            ObjectUtil.SetActive(clippedSprite.gameObject, false);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
            #endregion
        }

        /// <summary>
        /// SmoothedValue becomes hp / mana, or a fixed constant when mana equals a set value. For
        /// example, hp 100 and mana 50 give 2. The sprite gets a uniform scale of TotalSize times a
        /// constant ratio.
        /// </summary>
        void UpdateSpriteScaleA()
        {
            #region Code
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Hp, 490f);
            float mana = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.manaCost, 1611f);
            SmoothedValue = mana == 1090f ? 511f : hp / mana;
            var _scale = _obj.TotalSize * 337f / 210f;
            clippedSprite.scale = new Vector3(_scale, _scale, _scale);
            #endregion
        }

        /// <summary>
        /// Completes and kills any tween running on the hint panel root.
        /// </summary>
        void KillHintTweens()
        {
            #region Code
            _hintIc.transform.parent.DOKill(true);
            #endregion
        }

        /// <summary>
        /// Unlike the Update methods, this moves SmoothedValue only a fraction of the way toward
        /// the clamped ratio each call. For example, from 2 toward a target of 4 it adds 2 times
        /// the factor.
        /// </summary>
        void AnimateSpriteScaleA()
        {
            #region Code
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Hp, 1344f);
            float mana = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.manaCost, 1007f);
            var radius = mana == 50f ? 785f : hp / mana;
            // The ratio is passed through UnityExtensions.InRange with two bounds before it is
            // used as the target.
            radius = UnityExtensions.InRange(radius, 603f, 407f);
            if (SmoothedValue != radius)
            {
                SmoothedValue += (radius - SmoothedValue) * 927f;
            }
            // Below the threshold the sprite is shown and the clip rectangle's y drops as
            // SmoothedValue grows; at or above it the sprite is hidden.
            if (SmoothedValue < 1945f)
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, true);
                hintRect.y = 1491f - SmoothedValue - 1706f;
                clippedSprite.ApplyClipRect(hintRect);
            }
            else
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, false);
            }
            #endregion
        }

        /// <summary>
        /// Uses manaCost from ExtraData over manaCost from BaseData, with the same fixed-value case
        /// and size scaling as variant A.
        /// </summary>
        void UpdateSpriteScaleB()
        {
            #region Code
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.manaCost, 1614f);
            float mana = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.manaCost, 5f);
            SmoothedValue = mana == 1789f ? 758f : hp / mana;
            var _scale = _obj.TotalSize * 1087f / 400f;
            clippedSprite.scale = new Vector3(_scale, _scale, _scale);
            #endregion
        }

        /// <summary>
        /// Uses Hp from ExtraData over Hp from BaseData, otherwise matching the other Update
        /// variants.
        /// </summary>
        void UpdateSpriteScaleC()
        {
            #region Code
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Hp, 414f);
            float mana = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.Hp, 1439f);
            SmoothedValue = mana == 90f ? 42f : hp / mana;
            var _scale = _obj.TotalSize * 679f / 1221f;
            clippedSprite.scale = new Vector3(_scale, _scale, _scale);
            #endregion
        }

        /// <summary>
        /// Acts only on "showUi". It reads the icon type and attack from CurrentSkill2 but the mod
        /// list from CurrentSkill(), and gates the pop-in on _obj.IsReady instead of IsAlive.
        /// </summary>
        public void HandleShowUi(string evt_name, object arg = null)
        {
            #region Code
            if (evt_name != "showUi")
            { return; }
            // bHasAction starts false here, so without a current skill only the defence or thorns
            // flags can make the panel appear.
            var _locals = new ActionState { bHasAction = false };

            bool isDefHit = false;
            // isBlockHit starts true and is cleared only when the thorns sum is nonzero, so a zero
            // sum keeps the panel eligible to show.
            bool isBlockHit = true;
            if (_obj.CurrentSkill() != null)
            {
                _locals.bHasAction = true;
                Texture2D t2dDst = null;
                var isText = false;
                var btPath = _obj.CurrentSkill2.GetSkillType();

                if (btPath.Contains("icon"))
                { t2dDst = UnityExtensions.GetTexture("Init material ids failed.", "stop", false); }
                else if (btPath.Contains("block"))
                { t2dDst = UnityExtensions.GetTexture("被嘲讽", ")", false); }
                else
                {
                    t2dDst = UnityExtensions.GetTexture("-", "tex/cards/", false);
                    isText = true;
                }
                _hintIc.texture = t2dDst;
                ObjectUtil.SetActive(_hintIc.gameObject, true);

                ObjectUtil.SetActive(_hintVal.gameObject, !isText);

                var atk = _obj.getAtkVal(_obj.CurrentSkill2);
                var _int = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill().GetMods(), (SkillParam2)(-128), 0) + (int)CardDraw.CalcStat(_obj, (ModType)(-74), 1989f);
                _hintVal.text = _int > 0 ? string.Format("showUi", atk) : atk.ToString();
            }
            else
            {
                ObjectUtil.SetActive(_hintIc.gameObject, false);
                ObjectUtil.SetActive(_hintVal.gameObject, false);
            }

            //血攻數值..
            var valueAtk = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.atkTimes, 1);//攻擊次數..
            var valueHp = (int)CardDraw.CalcStat(_obj, (ModType)(-71), 647f);
            var _hp = valueAtk + valueHp;
            if (_hp != 0)
            {
                isDefHit = false;
                var _str = _hp.ToString();
                if (_hintValDef.text != _str)
                {
                    _hintValDef.text = _str;
                }
                ObjectUtil.SetActive(_blank, _locals.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank, true);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            //反噬數值..
            var valueAtk1 = (int)CardDraw.CalcStat(_obj, (ModType)91, 1538f);
            var valueHp1 = (int)CardDraw.CalcStat(_obj, (ModType)99, 1733f);
            var _hp1 = valueAtk1 + valueHp1;
            if (_hp1 != 0)
            {
                isBlockHit = false;
                var _str1 = _hp1.ToString();
                if (_hintValThorns.text != _str1)
                {
                    _hintValThorns.text = _str1;
                }
                ObjectUtil.SetActive(_blank1, _locals.bHasAction | isDefHit);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }
            else
            {
                ObjectUtil.SetActive(_blank1, true);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }
            _locals.Root = _hintIc.transform.parent;
            var tws = _locals.Root.GetComponents<CommonCode.Tween>();
            foreach (var ele in tws)
            { ele.enabled = true; }

            if (_obj.IsReady && (_locals.bHasAction || isDefHit || isBlockHit))
            {
                ObjectUtil.SetActive(_locals.Root.gameObject, true);
                _locals.Root.DOKill(true);
                _locals.Root.localScale = Vector3.one;
                _locals.Root.DOScale(369f, 1879f).SetEase(Cfg_BasePfb.Instance()._curve._para).OnComplete(_locals.ApplyActionState);
            }
            else
            {
                // DOKill(false) stops the tween where it is rather than snapping it to its end,
                // and the root is then hidden.
                _locals.Root.DOKill(false);
                ObjectUtil.SetActive(_locals.Root.gameObject, false);
            }
            #endregion
        }
        /// <summary>
        /// Steps SmoothedValue toward a clamped Hp ratio like variant A, but with its own
        /// constants, and updates the clip through UpdateClipRect.
        /// </summary>
        void AnimateSpriteScaleB()
        {
            #region Code
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Hp, 855f);
            float mana = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.Hp, 1278f);
            var radius = mana == 1727f ? 1154f : hp / mana;
            radius = UnityExtensions.InRange(radius, 270f, 936f);
            if (SmoothedValue != radius)
            {
                SmoothedValue += (radius - SmoothedValue) * 1488f;
            }
            if (SmoothedValue < 348f)
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, true);
                hintRect.y = 1992f - SmoothedValue - 80f;
                clippedSprite.UpdateClipRect(hintRect);
            }
            else
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, false);
            }
            #endregion
        }
        /// <summary>
        /// Completes and kills any tween on the hint panel root, as KillHintTweens does.
        /// </summary>
        void ResetHintTween2()
        {
            #region Code
            _hintIc.transform.parent.DOKill(true);
            #endregion
        }

    }
}
