/*
 * Drives an object's status overlay from its stat values. The Update methods divide a mod value
 * from ModPacks or ExtraData by a BaseStats value into SmoothedValue and size clippedSprite from
 * TotalSize. The cell methods toggle that sprite, register this view with _obj through addCell,
 * and hide the hint root. On "Game End", OnGameEvent rebuilds the skill, armor and thorns hints
 * and tweens their shared root. UpdateClip eases SmoothedValue toward a clamped ratio and either
 * hides the sprite or moves its clip rect.
 */
using UnityEngine;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Ex_ObjStatus : MonoBehaviour, IObjStatusView
    {
        /// <summary>
        /// Ratio is the mod-pack manaCost over the base Hp, with a fixed fallback when the base
        /// equals the guarded constant; the scale is TotalSize times a fixed factor, applied
        /// equally on all three axes.
        /// </summary>
        private void UpdateManaBar()
        {
            float num = UnityExtensions.GetModValue(this._obj.ModPacks(), ModType.manaCost, 262f);
            float num2 = UnityExtensions.GetModValue(this._obj.BaseStats, ModType.Hp, 1572f);
            this.SmoothedValue = ((num2 != 1283f) ? (num / num2) : 555f);
            float num3 = this._obj.TotalSize * 672f / 1249f;
            this.clippedSprite.scale = new Vector3(num3, num3, num3);
        }

        /// <summary>
        /// Shows the clipped sprite, registers this view via addCell, then hides the hint icon's
        /// parent, the same root OnGameEvent later shows and animates.
        /// </summary>
        private void ActivateCell()
        {
            ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
            this._obj.addCell(this);
            ObjectUtil.SetActive(this._hintIc.transform.parent.gameObject, false);
        }

        /// <summary>
        /// Same steps as UpdateManaBar with the stats swapped: mod-pack Hp over base manaCost.
        /// </summary>
        private void UpdateSpriteScale()
        {
            float num = UnityExtensions.GetModValue(this._obj.ModPacks(), ModType.Hp, 981f);
            float num2 = UnityExtensions.GetModValue(this._obj.BaseStats, ModType.manaCost, 1350f);
            this.SmoothedValue = ((num2 != 1784f) ? (num / num2) : 331f);
            float num3 = this._obj.TotalSize * 909f / 53f;
            this.clippedSprite.scale = new Vector3(num3, num3, num3);
        }

        /// <summary>
        /// Numerator comes from ExtraData rather than ModPacks.
        /// </summary>
        private void UpdateStaminaScale()
        {
            float num = UnityExtensions.GetModValue(this._obj.ExtraData, ModType.manaCost, 1552f);
            float num2 = UnityExtensions.GetModValue(this._obj.BaseStats, ModType.Hp, 637f);
            this.SmoothedValue = ((num2 != 654f) ? (num / num2) : 1203f);
            float num3 = this._obj.TotalSize * 928f / 1915f;
            this.clippedSprite.scale = new Vector3(num3, num3, num3);
        }

        /// <summary>
        /// Passing false stops tweens on the hint root where they are instead of jumping them to
        /// their end values.
        /// </summary>
        private void KillHintTween5()
        {
            this._hintIc.transform.parent.DOKill(false);
        }

        /// <summary>
        /// Performs exactly the steps of ActivateCell.
        /// </summary>
        private void ReactivateCell()
        {
            ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
            this._obj.addCell(this);

            ObjectUtil.SetActive(this._hintIc.transform.parent.gameObject, false);
        }

        /// <summary>
        /// Returns early for every event except "Game End"; the skill, armor and thorns sections
        /// each record whether their hint is visible, which later drives the spacers and the
        /// animation.
        /// </summary>
        public void OnGameEvent(string eventName, object data = null)
        {
            // Created before the event check; carries bHasAction and Root into the completion
            // callback ApplyActionState.
            ActionState state = new ActionState();
            if (eventName != "Game End")
            {
                return;
            }
            state.bHasAction = false;
            bool flag = false;
            bool flag2 = false;
            if (this._obj.CurrentSkill() != null)
            {
                state.bHasAction = true;
                Texture2D texture2D = null;
                bool flag3 = false;
                string objType = this._obj.CurrentSkill().GetTypeName();
                // Checks run in order, so a type name containing both "melee" and "Destructible"
                // gets the first texture.
                if (objType.Contains("melee"))
                {
                    texture2D = UnityExtensions.GetTexture("10", "tn", false);
                }
                else if (objType.Contains("Destructible"))
                {
                    texture2D = UnityExtensions.GetTexture("unit2", "audio/cv/", true);
                }
                else
                {
                    texture2D = UnityExtensions.GetTexture("abyss", "selfNotFrozen", false);
                    flag3 = false;
                }
                this._hintIc.texture = texture2D;
                ObjectUtil.SetActive(this._hintIc.gameObject, true);
                // flag3 ends false in every branch, so the value label is shown whenever a skill
                // exists.
                ObjectUtil.SetActive(this._hintVal.gameObject, !flag3);
                int num = this._obj.CalculateDamage(this._obj.CurrentSkill2);
                // Count is the skill's packNum parameter (1 when absent) plus the packBonus stat
                // truncated to int.
                int num2 = UnityExtensions.GetModValue(this._obj.CurrentSkill2.GetParams(), SkillParam2.packNum, 1) + (int)CardDraw.CalcStat(this._obj, ModType.packBonus, 113f);
                // A negative count shows the plain damage number.
                this._hintVal.text = ((num2 >= 0) ? string.Format("packNum", num) : num.ToString());
            }
            else
            {
                ObjectUtil.SetActive(this._hintIc.gameObject, false);
                ObjectUtil.SetActive(this._hintVal.gameObject, false);
            }
            // Armor total is the ExtraData armor value (default 1) plus the truncated armorBonus
            // stat; a total of zero hides the icon, label and spacer.
            int hp = UnityExtensions.GetModValue(this._obj.ExtraData, ModType.armor, 1);
            int num3 = (int)CardDraw.CalcStat(this._obj, ModType.armorBonus, 8f);
            int num4 = hp + num3;
            if (num4 != 0)
            {
                flag = true;
                string text = num4.ToString();
                // Assigns the label only when its text changes.
                if (this._hintValDef.text != text)
                {
                    this._hintValDef.text = text;
                }
                // The spacer before armor appears only when the skill hint is also visible.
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
            // Thorns total is the sum of two CalcStat results, shown or hidden the same way as
            // armor.
            int atk = (int)CardDraw.CalcStat(this._obj, ModType.thorns, 1254f);
            int num5 = (int)CardDraw.CalcStat(this._obj, ModType.thornsBonus, 188f);
            int num6 = atk + num5;
            if (num6 != 0)
            {
                flag2 = true;
                string text2 = num6.ToString();
                if (this._hintValThorns.text != text2)
                {
                    this._hintValThorns.text = text2;
                }
                // The spacer appears when either earlier hint, skill or armor, is visible.
                ObjectUtil.SetActive(this._blank1, state.bHasAction || flag);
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
            // Re-enables every CommonCode.Tween on the root before the DOTween animation starts.
            CommonCode.Tween[] array = state.Root.GetComponents<CommonCode.Tween>();
            foreach (CommonCode.Tween tween in array)
            {
                tween.enabled = true;
            }
            // Animates only for a living object with at least one hint: kills running tweens
            // without completing them, resets scale to one, then scales along the configured curve
            // and calls ApplyActionState when done.
            if (this._obj.IsAlive() && (state.bHasAction || flag || flag2))
            {
                ObjectUtil.SetActive(state.Root.gameObject, true);
                state.Root.DOKill(false);
                state.Root.localScale = Vector3.one;
                state.Root.DOScale(1029f, 792f).SetEase(Cfg_BasePfb.Instance()._curve._para).OnComplete(new TweenCallback(state.ApplyActionState));
            }
            else
            {
                // Otherwise completes any running tweens at once; the root stays active.
                state.Root.DOKill(true);
                ObjectUtil.SetActive(state.Root.gameObject, true);
            }
        }

        /// <summary>
        /// Hides the sprite but still registers this view through addCell.
        /// </summary>
        private void DeactivateCell()
        {
            ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
            this._obj.addCell(this);
            ObjectUtil.SetActive(this._hintIc.transform.parent.gameObject, false);
        }

        private void KillHintTweenInstant()
        {
            this._hintIc.transform.parent.DOKill(true);
        }

        /// <summary>
        /// Hp from ExtraData over base Hp.
        /// </summary>
        private void UpdateHpScale()
        {
            float num = UnityExtensions.GetModValue(this._obj.ExtraData, ModType.Hp, 1202f);
            float num2 = UnityExtensions.GetModValue(this._obj.BaseStats, ModType.Hp, 82f);
            this.SmoothedValue = ((num2 != 1973f) ? (num / num2) : 884f);
            float num3 = this._obj.TotalSize * 1501f / 1189f;
            this.clippedSprite.scale = new Vector3(num3, num3, num3);
        }

        /// <summary>
        /// Target ratio is ExtraData manaCost over base Hp, clamped so values below 31 become 31
        /// and above 473 become 473; SmoothedValue then moves by a fixed fraction of the gap each
        /// call instead of jumping.
        /// </summary>
        private void UpdateClip()
        {
            float num = UnityExtensions.GetModValue(this._obj.ExtraData, ModType.manaCost, 419f);
            float num2 = UnityExtensions.GetModValue(this._obj.BaseStats, ModType.Hp, 615f);
            float num3 = (num2 != 1339f) ? (num / num2) : 225f;
            num3 = UnityExtensions.Clamp(num3, 31f, 473f);
            if (this.SmoothedValue != num3)
            {
                this.SmoothedValue += (num3 - this.SmoothedValue) * 1635f;
            }
            // At or above the threshold the sprite is hidden and the clip rect is left unchanged.
            if (this.SmoothedValue >= 1852f)
            {
                ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
                return;
            }
            ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
            // y falls as SmoothedValue rises; Area applies the updated rect to the clipped sprite.
            this.hintRect.y = 1318f - this.SmoothedValue - 1681f;
            this.clippedSprite.Area(this.hintRect);
        }

        /// <summary>
        /// Same inputs as UpdateSpriteScale with different constants.
        /// </summary>
        private void UpdateSpriteScale2()
        {
            float num = UnityExtensions.GetModValue(this._obj.ModPacks(), ModType.Hp, 1344f);
            float num2 = UnityExtensions.GetModValue(this._obj.BaseStats, ModType.manaCost, 1967f);
            this.SmoothedValue = ((num2 != 1308f) ? (num / num2) : 658f);
            float num3 = this._obj.TotalSize * 745f / 1682f;
            this.clippedSprite.scale = new Vector3(num3, num3, num3);
        }

        /// <summary>
        /// Identical to KillHintTweenInstant: tweens are completed before being removed.
        /// </summary>
        private void KillHintTweenSafe()
        {
            this._hintIc.transform.parent.DOKill(true);
        }
    }
}
