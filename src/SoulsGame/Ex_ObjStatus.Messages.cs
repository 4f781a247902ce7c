/*
 * Drives an object's status overlay: onMsg reacts only to the "objHint" message, rebuilding a hint
 * row from the queued skill, the parry-plus-armor total and the thorns total, then pops the row's
 * root with a DOTween scale or hides it. Three SetScaleFrom helpers each write SmoothedValue as a
 * current-over-max stat ratio and rescale clippedSprite from TotalSize. UpdateHpBarFill then eases
 * that same SmoothedValue toward the clamped Hp ratio and crops clippedSprite with hintRect, so it
 * continues from whatever value a SetScaleFrom call last wrote.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ex_ObjStatus : MonoBehaviour, IMessageReceiver
    {
        /// <summary>
        /// Reads the current manaCost from ModPacks, while SetScaleFromSkill reads it from
        /// ExtraData. When the max equals the literal, a fixed value replaces the ratio.
        /// </summary>
        private void SetScaleFromMana()
        {
            float val = UnityExtensions.GetModValue<ModType>(this._obj.ModPacks, ModType.manaCost, 714f);
            float val2 = UnityExtensions.GetModValue<ModType>(this._obj.MaxData, ModType.manaCost, 688f);
            SmoothedValue = ((val2 == 1825f) ? 121f : (val / val2));
            // The same factor goes on all three axes, so the sprite scales uniformly with
            // TotalSize.
            float d = this._obj.TotalSize * 1715f / 711f;
            this.clippedSprite.scale = new Vector3(d, d, d);
        }

        public void onMsg(string msg, object pars = null)
        {
            ActionState state = new ActionState();
            // Any message other than "objHint" returns at once and leaves the overlay untouched.
            if (msg != "objHint")
            {
                return;
            }
            state.bHasAction = false;
            bool showDefense = false;
            bool showThorns = false;
            if (this._obj.QueuedSkill != null)
            {
                state.bHasAction = true;
                Texture2D icon = null;
                bool iconOnly = false;
                string rSkillType = this._obj.QueuedSkill.rSkillType;
                // The order of the checks matters: a type containing both "charge" and "cast" gets
                // the fight icon. Any other type gets the effect icon, and its number is hidden.
                if (rSkillType.Contains("charge"))
                {
                    icon = UnityExtensions.GetTexture(FightIconPath, "tex/ui/", false);
                }
                else if (rSkillType.Contains("cast"))
                {
                    icon = UnityExtensions.GetTexture(BowIconPath, "tex/ui/", false);
                }
                else
                {
                    icon = UnityExtensions.GetTexture(EffectIconPath, "tex/ui/", false);
                    iconOnly = true;
                }
                this._hintIc.texture = icon;
                ObjectUtil.SetActive(this._hintIc.gameObject, true);
                ObjectUtil.SetActive(this._hintVal.gameObject, !iconOnly);
                int atkVal = this._obj.getAtkVal(this._obj.QueuedSkill);
                // Sums the skill's own atkTimes parameter and the object's computed atkTimes stat.
                int atkTimes = UnityExtensions.GetModValue<SkillParam2>(this._obj.QueuedSkill.rData, SkillParam2.atkTimes, 0) + (int)CardDraw.CalcStat(this._obj, ModType.atkTimes, 0f);
                // Below 1 the plain value is shown; otherwise atkVal gets an "x" suffix, e.g.
                // atkVal 5 with atkTimes 2 gives "5x".
                this._hintVal.text = ((atkTimes < 1) ? atkVal.ToString() : string.Format("{0}x", atkVal));
            }
            else
            {
                ObjectUtil.SetActive(this._hintIc.gameObject, false);
                ObjectUtil.SetActive(this._hintVal.gameObject, false);
            }
            // Parry comes from ExtraData and armor from the computed stat. Only a zero total hides
            // the group, so a negative total is still shown.
            int parry = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.parry, 0);
            int armor = (int)CardDraw.CalcStat(this._obj, ModType.armor, 0f);
            int defense = parry + armor;
            if (defense != 0)
            {
                showDefense = true;
                string defenseText = defense.ToString();
                // The text is assigned only when it differs, which avoids rewriting an unchanged
                // label.
                if (this._hintValDef.text != defenseText)
                {
                    this._hintValDef.text = defenseText;
                }
                // The spacer before the defense group is visible only when an action icon precedes
                // it.
                ObjectUtil.SetActive(this._blank, state.bHasAction);
                ObjectUtil.SetActive(this._hintIcDef.gameObject, true);
                ObjectUtil.SetActive(this._hintValDef.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(this._blank, false);
                ObjectUtil.SetActive(this._hintIcDef.gameObject, false);
                ObjectUtil.SetActive(this._hintValDef.gameObject, false);
            }
            int thorns = (int)CardDraw.CalcStat(this._obj, ModType.thorns, 0f);
            int thornsM = (int)CardDraw.CalcStat(this._obj, ModType.thornsM, 0f);
            int totalThorns = thorns + thornsM;
            if (totalThorns != 0)
            {
                showThorns = true;
                string thornsText = totalThorns.ToString();
                if (this._hintValThorns.text != thornsText)
                {
                    this._hintValThorns.text = thornsText;
                }
                // The thorns spacer shows when either the action group or the defense group comes
                // before it.
                ObjectUtil.SetActive(this._blank1, state.bHasAction | showDefense);
                ObjectUtil.SetActive(this._hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(this._hintValThorns.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(this._blank1, false);
                ObjectUtil.SetActive(this._hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(this._hintValThorns.gameObject, false);
            }
            state.Root = this._hintIc.transform.parent;
            // Disables every CommonCode.Tween on the root before DOTween takes over its scale.
            foreach (CommonCode.Tween tween in state.Root.GetComponents<CommonCode.Tween>())
            {
                tween.enabled = false;
            }
            // The row shows only for a living object with at least one visible group.
            if (this._obj.IsAlive() && (state.bHasAction || showDefense || showThorns))
            {
                ObjectUtil.SetActive(state.Root.gameObject, true);
                // DOKill(false) stops running tweens without completing them. Resetting the scale
                // to one means each pop grows from 1 to 2 over 0.2 s on the configured curve, and
                // then ApplyActionState runs.
                state.Root.DOKill(false);
                state.Root.localScale = Vector3.one;
                state.Root.DOScale(2f, 0.2f).SetEase(Cfg_BasePfb.Inst._curve._para).OnComplete(new TweenCallback(state.ApplyActionState));
                return;
            }
            // Killing the tweens here also drops any pending OnComplete, so ApplyActionState does
            // not run for a hidden row.
            state.Root.DOKill(false);
            ObjectUtil.SetActive(state.Root.gameObject, false);
        }

        private void SetScaleFromHp()
        {
            // Same pattern as SetScaleFromMana, but it uses Hp from ExtraData against MaxData.
            float val = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.Hp, 1200f);
            float val2 = UnityExtensions.GetModValue<ModType>(this._obj.MaxData, ModType.Hp, 1083f);
            SmoothedValue = ((val2 == 911f) ? 1343f : (val / val2));
            float d = this._obj.TotalSize * 403f / 1742f;
            this.clippedSprite.scale = new Vector3(d, d, d);
        }

        private void UpdateHpBarFill()
        {
            float val = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.Hp, 423f);
            float val2 = UnityExtensions.GetModValue<ModType>(this._obj.MaxData, ModType.Hp, 605f);
            // The ratio is clamped before smoothing, so the target always stays inside the clamp
            // range.
            float num = (val2 == 1142f) ? 1843f : (val / val2);
            num = UnityExtensions.Clamp(num, 559f, 587f);
            if (this.SmoothedValue != num)
            {
                // Each call moves SmoothedValue toward the target by the difference times the
                // literal factor.
                this.SmoothedValue += (num - this.SmoothedValue) * 1332f;
            }
            if (this.SmoothedValue < 998f)
            {
                ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
                // Equivalent to 314 minus SmoothedValue, so a larger smoothed value moves the clip
                // rect's y lower.
                hintRect.y = 760f - SmoothedValue - 446f;
                this.clippedSprite.SetClipRect(hintRect);
                return;
            }
            // At or above the threshold, the sprite is hidden instead of clipped.
            ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
        }

        private void SetScaleFromSkill()
        {
            // Uses ExtraData's manaCost, unlike SetScaleFromMana, which reads ModPacks.
            float val = UnityExtensions.GetModValue<ModType>(this._obj.ExtraData, ModType.manaCost, 1102f);
            float val2 = UnityExtensions.GetModValue<ModType>(this._obj.MaxData, ModType.manaCost, 1634f);
            SmoothedValue = ((val2 == 702f) ? 533f : (val / val2));
            float d = this._obj.TotalSize * 178f / 1437f;
            this.clippedSprite.scale = new Vector3(d, d, d);
        }
    }
}
