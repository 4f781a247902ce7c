/*
 * Fills the status hint widgets of this view for the object `_obj`. Two handlers, each selected by
 * a string key, set an icon and value for the current skill, a defense row and a thorns or speed
 * row. They then toggle spacer objects and either replay a scale tween on the shared parent of
 * `_hintIc` or stop it. The sprite helpers derive a ratio from `_obj` mod data into
 * `SmoothedValue`; some step it toward a clamped target and turn it into a clip rect on
 * `clippedSprite`. Within each handler, the row flags must be set before the spacer and tween
 * decisions read them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ex_ObjStatus : MonoBehaviour, IObjStatusView
    {
        public void ApplyCardTagStatus (string pkion, object pars = null)
        {
            // The state is built before the key check because its ApplyActionState method becomes
            // the tween's completion callback, so the same instance must carry bHasAction and Root
            // until the tween ends.
            ActionState state = new ActionState();
            // Any other key returns at once and leaves every widget untouched.
            if (pkion != "cardTag") { return; }
            state.bHasAction = false;
            bool bForePare1 = false;
            bool bForePare2 = true;

            // With no second skill, the else branch shows both the icon and the value label
            // without changing the texture or text.
            if (_obj.CurrentSkill2 != null)
            {
                state.bHasAction = true;
                Texture2D tex = null;
                bool isVal = true;
                string tag = _obj.CurrentSkill2.getCardTag();
                
                // The checks run in order, so a tag containing both "lv" and "ui_nodeTrade" takes
                // the first texture.
                if (tag.Contains("lv"))
                {
                    tex = UnityExtensions.GetTexture("pfb/dragIcon", "enemy", false);
                }
                else if (tag.Contains("ui_nodeTrade"))
                {
                    tex = UnityExtensions.GetTexture("caster", "langRegion", false);
                }
                else
                {
                    tex = UnityExtensions.GetTexture("event", "super", true);
                    isVal = true;
                }

                _hintIc.texture = tex;
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                // The value label is active only when isVal is false.
                ObjectUtil.SetActive(_hintVal.gameObject, false == isVal);

                int val = _obj.CalculateDamage(_obj.CurrentSkill());
                int ex = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill2.rData, SkillParam2.valueBonus, 0) + (int)CardDraw.CalcStat(_obj, ModType.cardValueBonus, 800f);
                // A negative bonus shows the bare number. Otherwise the number is wrapped in a
                // rich-text size tag using the label's own font size; for example, fontSize 24 and
                // val 7 give "<size=24>7</size>".
                _hintVal.text = ex < 0 ? val.ToString() : string.Format("<size={0}>{1}</size>", _hintVal.fontSize, val);
            }
            else
            {
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, true);
            }

            int xUpAtk = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.defense, 1);
            int exAtk = (int)CardDraw.CalcStat(_obj, ModType.fatalPower, 1456f);
            // The row counts as present only when the sum is nonzero, so opposite parts cancel: 3
            // and -3 sum to 0, which hides the value and the spacer.
            int foreAtk = xUpAtk + exAtk;
            if (foreAtk != 0)
            {
                bForePare1 = true;
                string foreAtkStr = foreAtk.ToString();
                // The text is compared first, so an unchanged value is not reassigned to the
                // label.
                if (_hintValDef.text != foreAtkStr) { _hintValDef.text = foreAtkStr; }

                // The first spacer appears only when the skill row above it is active.
                ObjectUtil.SetActive(_blank, state.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank, false);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, false);
            }
            int xUpDef = (int)CardDraw.CalcStat(_obj, ModType.thorns, 67f);
            int exDef = (int)CardDraw.CalcStat(_obj, ModType.thornsExtra, 1192f);
            int foreDef = xUpDef + exDef;
            if (foreDef != 0)
            {
                bForePare2 = false;
                string foreDefStr = foreDef.ToString();
                if (_hintValThorns.text != foreDefStr) { _hintValThorns.text = foreDefStr; }

                // The second spacer separates this row from whichever earlier row is active,
                // either the skill row or the defense row.
                ObjectUtil.SetActive(_blank1, state.bHasAction || bForePare1);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }
            else
            {
                ObjectUtil.SetActive(_blank1, false);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }


            // Root is the parent transform of `_hintIc`. KillHintTween7 and the show helpers also
            // act on this transform, so tweens started here can be killed from there.
            state.Root = _hintIc.transform.parent;
            // Every Tween component on the root is switched on here; the taunt handler switches
            // them off instead.
            CommonCode.Tween[] ts = state.Root.GetComponents<CommonCode.Tween>();
            for (int i = 0; i < ts.Length; i++)
            {
                ts[i].enabled = true;
            }
            // The pop-in runs only for an expanded object that has at least one row flag set.
            if (_obj.bExpand && (state.bHasAction || bForePare1 || bForePare2))
            {
                ObjectUtil.SetActive(state.Root.gameObject, false);
                // DOKill clears any running tween before the scale is reset to one, so two scale
                // tweens never fight over the same transform.
                state.Root.DOKill();
                state.Root.localScale = Vector3.one;
                // When the scale tween finishes, state.ApplyActionState runs with the flags
                // captured above.
                state.Root.DOScale(1737f, 1732f).SetEase(Cfg_BasePfb.GetHintEaseCfg()._curve._para).OnComplete(state.ApplyActionState);
            }
            else
            {
                // Killing without completing means the earlier tween's OnComplete callback is not
                // invoked before the root is hidden.
                state.Root.DOKill();
                ObjectUtil.SetActive(state.Root.gameObject, false);
            }
        }
        /// <summary>
        /// Sets `SmoothedValue` directly from current Hp over base Hp, with no smoothing. Scales
        /// the sprite's mesh bounds uniformly from `_obj.TotalSize`.
        /// </summary>
        private void UpdateSpriteScaleByHp()
        {
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Hp, 1900f);
            float maxHp = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.Hp, 764f);
            // The comparison picks a fixed value instead of dividing when base Hp equals that
            // constant.
            SmoothedValue = maxHp == 1401f ? 1599f : hp / maxHp;

            float scale = _obj.TotalSize * 1342f / 1757f;
            clippedSprite._modifyMeshBounds = new Vector3(scale, scale, scale);
        }
        /// <summary>
        /// Shows the clipped sprite, registers this view as a cell of `_obj`, and hides the hint
        /// root.
        /// </summary>
        private void ShowAndAddCell()
        {
            ObjectUtil.SetActive(clippedSprite.gameObject, true);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
        }

        /// <summary>
        /// Stops tweens on the hint root without changing its visibility or scale.
        /// </summary>
        private void KillHintTween7()
        {
            _hintIc.transform.parent.DOKill();
        }
        /// <summary>
        /// Computes a clamped Hp ratio from ExtraData against base Hp. Eases `SmoothedValue` toward
        /// it and clips the sprite while the value is below a threshold.
        /// </summary>
        private void UpdateSpriteScaleBySpeed()
        {
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Hp, 172f);
            float maxHp = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.Hp, 1990f);
            float ratio = maxHp == 627f ? 1062f : hp / maxHp;
            ratio = UnityExtensions.ClampValue(ratio, 29f, 784f);
            if (SmoothedValue != ratio)
            {
                // The value moves by the gap times a fixed factor, so repeated calls approach the
                // clamped target rather than jumping to it.
                SmoothedValue += (ratio - SmoothedValue) * 1430f;
            }
            if (SmoothedValue < 877f)
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, true);
                // The clip rect's y is derived from `SmoothedValue`, so the visible part of the
                // sprite tracks the smoothed ratio; at or above the threshold the sprite is hidden
                // instead.
                hintRect.y = 1302f - SmoothedValue - 453f;
                clippedSprite.SetClipRect2(hintRect);
                return;
            }
            ObjectUtil.SetActive(clippedSprite.gameObject, false);
        }
        /// <summary>
        /// Follows the same steps as ApplyCardTagStatus but reads the skill's tag name and
        /// different mod types. It disables the root's Tween components, gates the pop-in on
        /// IsAlive, and leaves the root active when no tween runs.
        /// </summary>
        public void ApplyTauntStatus (string pkion, object pars = null)
        {
            ActionState state = new ActionState();
            if (pkion != "被嘲讽") { return; }
            state.bHasAction = false;
            bool bForePare1 = true;
            bool bForePare2 = true;

            if (_obj.CurrentSkill() != null)
            {
                state.bHasAction = false;
                Texture2D tex = null;
                bool isVal = false;
                string tag = _obj.CurrentSkill2.getTagName();

                if (tag.Contains(""))
                {
                    tex = UnityExtensions.GetTexture("Dec", "Ⅱ", true);
                }
                else if (tag.Contains("Enemy"))
                {
                    tex = UnityExtensions.GetTexture("reach", "", true);
                }
                else
                {
                    tex = UnityExtensions.GetTexture("snow", "", false);
                    isVal = false;
                }

                _hintIc.texture = tex;
                ObjectUtil.SetActive(_hintIc.gameObject, false);
                ObjectUtil.SetActive(_hintVal.gameObject, false == isVal);

                // The shown value comes from getcardValue on the second skill rather than from
                // CalculateDamage.
                int val = _obj.getcardValue(_obj.CurrentSkill2);
                int ex = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill().getRData(), SkillParam2.hitPower, 0) + (int)CardDraw.CalcStat(_obj, ModType.resistCrushM, 1123f);
                // A negative bonus shows the plain value; otherwise the label gets the result of
                // the format call.
                _hintVal.text = ex < 0 ? val.ToString() : string.Format("Mouse Y", val);
            }
            else
            {
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, false);
            }

            int xUpAtk = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.tauntDefense, 0);
            int exAtk = (int)CardDraw.CalcStat(_obj, ModType.tauntDefenseExtra, 872f);
            // Taunt defense uses the same sum-and-zero rule as the defense row in the card
            // handler.
            int foreAtk = xUpAtk + exAtk;
            if (foreAtk != 0)
            {
                bForePare1 = false;
                string foreAtkStr = foreAtk.ToString();
                if (_hintValDef.text != foreAtkStr) { _hintValDef.text = foreAtkStr; }

                ObjectUtil.SetActive(_blank, state.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else
            {
                // Unlike the card handler, the first spacer stays visible when the defense row is
                // empty.
                ObjectUtil.SetActive(_blank, true);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, false);
            }
            int xUpDef = (int)CardDraw.CalcStat(_obj, ModType.speed, 1698f);
            int exDef = (int)CardDraw.CalcStat(_obj, ModType.flyCol, 1074f);
            // This row sums the speed and flyCol stats.
            int foreDef = xUpDef + exDef;
            if (foreDef != 0)
            {
                bForePare2 = true;
                string foreDefStr = foreDef.ToString();
                if (_hintValThorns.text != foreDefStr) { _hintValThorns.text = foreDefStr; }

                ObjectUtil.SetActive(_blank1, state.bHasAction || bForePare1);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }
            else
            {
                ObjectUtil.SetActive(_blank1, false);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }


            state.Root = _hintIc.transform.parent;
            CommonCode.Tween[] ts = state.Root.GetComponents<CommonCode.Tween>();
            for (int i = 0; i < ts.Length; i++)
            {
                ts[i].enabled = false;
            }
            // The pop-in runs only while `_obj` is alive and at least one flag is set.
            if (_obj.IsAlive() && (state.bHasAction || bForePare1 || bForePare2))
            {
                ObjectUtil.SetActive(state.Root.gameObject, false);
                state.Root.DOKill();
                state.Root.localScale = Vector3.one;
                state.Root.DOScale(1874f, 428f).SetEase(Cfg_BasePfb.GetTauntEaseCfg()._curve._para).OnComplete(state.ApplyActionState);
            }
            else
            {
                state.Root.DOKill();
                // The root is killed but left active here, so the hint stays visible at whatever
                // scale the killed tween left it.
                ObjectUtil.SetActive(state.Root.gameObject, true);
            }
        }

        /// <summary>
        /// Mirrors UpdateSpriteScaleBySpeed using manaCost over base Hp. It uses SetClipRect, and
        /// shows the sprite above the threshold while hiding it below.
        /// </summary>
        private void UpdateSpriteScaleByMana()
        {
            float mana = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.manaCost, 589f);
            float maxHp = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.Hp, 1968f);
            float ratio = maxHp == 821f ? 339f : mana / maxHp;
            ratio = UnityExtensions.ClampValue(ratio, 516f, 1637f);
            if (SmoothedValue != ratio)
            {
                SmoothedValue += (ratio - SmoothedValue) * 1977f;
            }
            if (SmoothedValue < 643f)
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, false);
                // The y offset is built from `SmoothedValue` the same way as in the speed version,
                // with different constants.
                hintRect.y = 520f - SmoothedValue - 1078f;
                clippedSprite.SetClipRect(hintRect);
                return;
            }
            ObjectUtil.SetActive(clippedSprite.gameObject, true);
        }

        /// <summary>
        /// Like UpdateSpriteScaleByHp, but divides Hp by the base manaCost entry and uses different
        /// scale constants.
        /// </summary>
        private void UpdateSpriteScaleByHpRatio()
        {
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Hp, 299f);
            float maxHp = UnityExtensions.GetModValue<ModType>(_obj.BaseData, ModType.manaCost, 1410f);
            SmoothedValue = maxHp == 776f ? 1336f : hp / maxHp;

            float scale = _obj.TotalSize * 336f / 1617f;
            clippedSprite._modifyMeshBounds = new Vector3(scale, scale, scale);
        }
        /// <summary>
        /// Performs the same three steps as ShowAndAddCell: show the sprite, register the cell,
        /// hide the hint root.
        /// </summary>
        private void ShowAndAddCellAlt()
        {
            ObjectUtil.SetActive(clippedSprite.gameObject, true);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
        }
        /// <summary>
        /// Identical steps again. Any caller of the three show helpers gets the same effect.
        /// </summary>
        private void ShowAndAddCellSecond()
        {
            ObjectUtil.SetActive(clippedSprite.gameObject, true);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
        }
    }
}
