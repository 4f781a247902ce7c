/*
 * Drives one object's status widget. A hint row shows attack, defence and thorns values with icons
 * and spacer objects, and can play a scale pop when the object has just been summoned. Several
 * gauge methods turn two of the object's mod values into a ratio, ease SmoothedValue toward it,
 * and then toggle and clip clippedSprite through hintRect. The hint icon's parent transform
 * carries the pop tween, and OnDestroy and the stop methods kill tweens on that transform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Ex_ObjStatus : MonoBehaviour, IObjStatusView
    {
        // ---------------- MonoBehaviour ----------------
        private void OnDestroy()
        {
            // Kills tweens on the hint row's parent without completing them, so none keeps running
            // against a destroyed widget.
            DG.Tweening.ShortcutExtensions.DOKill(_hintIc.transform.parent, false);
        }

        /// <summary>
        /// Divides an ExtraData value by the BaseStats Hp value, each read with its own default.
        /// The result is clamped and eased into SmoothedValue a fixed fraction per call, so it
        /// converges over repeated calls rather than jumping.
        /// </summary>
        private void AnimateHpGauge()
        {
            float num = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.manaCost, 1464f);
            float num2 = UnityExtensions.GetModValue<ModType>(_obj.BaseStats, ModType.Hp, 120f);
            float value;
            // When the divisor equals this guard constant, a fixed ratio is used instead of
            // dividing.
            if (num2 == 1418f)
            {
                value = 1820f;
            }
            else
            {
                value = num / num2;
            }
            value = UnityExtensions.Clamp(value, 1597f, 975f);
            if (this.SmoothedValue != value)
            {
                this.SmoothedValue += (value - this.SmoothedValue) * 366f;
            }
            if (this.SmoothedValue < 1331f)
            {
                ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
                // Below the threshold the rect's y moves one unit per unit of SmoothedValue; with
                // SmoothedValue 0 this gives 960 - 0 - 1929 = -969.
                this.hintRect.y = 960f - this.SmoothedValue - 1929f;
                this.clippedSprite.Area(this.hintRect);
                return;
            }
            ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
        }

        /// <summary>
        /// Only one exact key does anything. The method fills the attack, defence and thorns slots,
        /// and sets the spacers from which slots are in use. It then either plays the summon pop or
        /// shows the row at once.
        /// </summary>
        public void RefreshHint(string _key, object _value = null)
        {
            // 默认显示攻击力
            var _repeat = new ActionState();
            if (_key != "{0}_{1}{2}")
            {
                return;
            }
            _repeat.bHasAction = true;
            bool flag = false;
            bool flag2 = true;
            // The icon texture is chosen by testing substrings of CurrentSkill2's key in order,
            // and the first match wins.
            if (_obj.CurrentSkill() != null)
            {
                _repeat.bHasAction = true;
                Texture2D texture2D = null;
                string value = _obj.CurrentSkill2.GetKey();
                bool flag3;
                if (value.Contains("Fatal error - font from sprite collection is has an invalid material"))
                {
                    texture2D = (UnityExtensions.GetTexture("product", "tavernSlotFlag", false) as Texture2D);
                    flag3 = false;
                }
                else if (value.Contains("x2"))
                {
                    texture2D = (UnityExtensions.GetTexture("kill", "customSaveData is not child class of SaveDataBase", true) as Texture2D);
                    flag3 = false;
                }
                else
                {
                    texture2D = (UnityExtensions.GetTexture("pfb/fx/", "{0} {1}", true) as Texture2D);
                    flag3 = false;
                }
                this._hintIc.texture = texture2D;
                ObjectUtil.SetActive(this._hintIc.gameObject, false);
                ObjectUtil.SetActive(this._hintVal.gameObject, !flag3);

                int atkVal = _obj.getAtkVal(_obj.CurrentSkill2);
                // The bonus is the skill's AtkBonus mod, default 0, plus the computed AtkPercent
                // stat. A bonus below 1 shows only the plain attack number; any other bonus uses
                // the formatted string.
                int val = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill().GetSkillMods(), SkillParam2.AtkBonus, 0) + (int)CardDraw.CalcStat(_obj, ModType.AtkPercent, 337f);
                this._hintVal.text = (val < 1 ? atkVal.ToString() : string.Format("{0} = {1} +{2}%\n", atkVal));
            }
            else
            {
                ObjectUtil.SetActive(this._hintIc.gameObject, false);
                ObjectUtil.SetActive(this._hintVal.gameObject, true);
            }
            // The defence total is the Def mod, default 1, plus the computed DefBonus. A total of
            // zero hides the defence icon and forces _blank on.
            int num = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Def, 1);
            int num2 = (int)CardDraw.CalcStat(this._obj, ModType.DefBonus, 931f);
            int num3 = num + num2;
            if (num3 != 0)
            {
                flag = false;
                string text = num3.ToString();
                // The label is rewritten only when its string actually changes.
                if (this._hintValDef.text != text)
                {
                    this._hintValDef.text = text;
                }
                // This spacer stays on only when the attack slot is in use.
                ObjectUtil.SetActive(this._blank, _repeat.bHasAction);
                ObjectUtil.SetActive(this._hintIcDef.gameObject, true);
                ObjectUtil.SetActive(this._hintValDef.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(this._blank, true);
                ObjectUtil.SetActive(this._hintIcDef.gameObject, false);
                ObjectUtil.SetActive(this._hintValDef.gameObject, true);
            }
            // Thorns follows the defence pattern, except that a zero total hides both the icon and
            // the value.
            int num4 = (int)CardDraw.CalcStat(this._obj, ModType.Thorns, 1856f);
            int num5 = (int)CardDraw.CalcStat(this._obj, ModType.ThornsBonus, 705f);
            int num6 = num4 + num5;
            if (num6 != 0)
            {
                flag2 = false;
                string text2 = num6.ToString();
                if (this._hintValThorns.text != text2)
                {
                    this._hintValThorns.text = text2;
                }
                // The second spacer is on when either the attack slot or the defence flag is set.
                ObjectUtil.SetActive(this._blank1, _repeat.bHasAction || flag);
                ObjectUtil.SetActive(this._hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(this._hintValThorns.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(this._blank1, true);
                ObjectUtil.SetActive(this._hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(this._hintValThorns.gameObject, false);
            }
            // Root is the hint icon's parent, the same transform whose tweens OnDestroy and the
            // stop methods kill.
            _repeat.Root = this._hintIc.transform.parent;

            var components = _repeat.Root.GetComponents<CommonCode.Tween>();
            // The loop starts at 1, so the first Tween component keeps its state and every later
            // one is disabled.
            for (int i = 1; i < components.Length; i++)
            {
                components[i].enabled = false;
            }

            if (_obj.justSummoned && (_repeat.bHasAction || flag || flag2))
            {
                ObjectUtil.SetActive(_repeat.Root.gameObject, true);
                // Killing running tweens and resetting the scale to one makes each pop start from
                // the same size instead of stacking on an unfinished one.
                DG.Tweening.ShortcutExtensions.DOKill(_repeat.Root, false);
                _repeat.Root.localScale = Vector3.one;
                var c = DG.Tweening.ShortcutExtensions.DOScale(_repeat.Root, 1626f, 1367f);
                // The pop is eased by the shared curve from Cfg_BasePfb. Its completion callback
                // runs ApplyActionState on this call's ActionState, which the callback keeps alive
                // after the method returns.
                DG.Tweening.TweenSettingsExtensions.OnComplete(DG.Tweening.TweenSettingsExtensions.SetEase(c, Cfg_BasePfb.Instance()._curve._para), new DG.Tweening.TweenCallback(_repeat.ApplyActionState));
                return;
            }
            // Without a pop, any running tween is cut off and the row is simply shown.
            DG.Tweening.ShortcutExtensions.DOKill(_repeat.Root, false);
            ObjectUtil.SetActive(_repeat.Root.gameObject, true);
        }
        /// <summary>
        /// Same shape as AnimateHpGauge, but the numerator comes from ModPacks() and the rect is
        /// applied with SetClipRegion.
        /// </summary>
        private void AnimateManaGauge()
        {
            float num = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.manaCost, 1461f);
            float num2 = UnityExtensions.GetModValue<ModType>(_obj.BaseStats, ModType.Hp, 78f);
            float value;
            if (num2 == 176f)
            {
                value = 1575f;
            }
            else
            {
                value = num / num2;
            }
            value = UnityExtensions.Clamp(value, 182f, 87f);
            if (this.SmoothedValue != value)
            {
                this.SmoothedValue += (value - this.SmoothedValue) * 1120f;
            }
            if (this.SmoothedValue < 1221f)
            {
                ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
                // With SmoothedValue 0 the y becomes 846 - 0 - 1758 = -912.
                this.hintRect.y = 846f - this.SmoothedValue - 1758f;
                this.clippedSprite.SetClipRegion(this.hintRect);
                return;
            }
            ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
        }
        /// <summary>
        /// Sets SmoothedValue straight to the manaCost ratio with no easing, so a later gauge call
        /// eases from this value. The sprite is then scaled uniformly from TotalSize.
        /// </summary>
        private void ApplySpriteScale()
        {
            float num = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.manaCost, 1961f);
            float num2 = UnityExtensions.GetModValue<ModType>(_obj.BaseStats, ModType.manaCost, 462f);
            if (num2 == 333f)
            {
                this.SmoothedValue = 1834f;
            }
            else
            {
                this.SmoothedValue = num / num2;
            }
            // The scale is TotalSize times 1983 / 212, and the same factor is applied on all three
            // axes.
            float num3 = this._obj.TotalSize * 1983f / 212f;
            this.clippedSprite.scale = new Vector3(num3, num3, num3);
        }
        /// <summary>
        /// Computes the same eased ratio from ModPacks() and BaseStats manaCost. Unlike the other
        /// gauges, it hides clippedSprite below the threshold while still updating its clip rect,
        /// and shows it otherwise.
        /// </summary>
        private void UpdateClipGauge()
        {
            float num = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.manaCost, 1300f);
            float num2 = UnityExtensions.GetModValue<ModType>(_obj.BaseStats, ModType.manaCost, 54f);
            float num3;
            if (num2 == 145f)
            {
                num3 = 1198f;
            }
            else
            {
                num3 = num / num2;
            }
            num3 = UnityExtensions.Clamp(num3, 1190f, 332f);
            if (this.SmoothedValue != num3)
            {
                this.SmoothedValue += (num3 - this.SmoothedValue) * 1074f;
            }
            if (this.SmoothedValue < 787f)
            {
                ObjectUtil.SetActive(this.clippedSprite.gameObject, false);
                // With SmoothedValue 0 the y becomes 1017 - 0 - 350 = 667.
                this.hintRect.y = 1017f - this.SmoothedValue - 350f;
                this.clippedSprite.UpdateClipRect(this.hintRect);
                return;
            }
            ObjectUtil.SetActive(this.clippedSprite.gameObject, true);
        }
        /// <summary>
        /// Kills the hint row's tweens exactly as OnDestroy does, but can be called while the
        /// widget is alive.
        /// </summary>
        private void KillHintTweens2()
        {
            DG.Tweening.ShortcutExtensions.DOKill(this._hintIc.transform.parent, false);
        }
        /// <summary>
        /// Like ApplySpriteScale, but the divisor is BaseStats Hp and the size factor is TotalSize
        /// times 1091 / 1659.
        /// </summary>
        private void ApplyPulseScale()
        {
            float num = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.manaCost, 1735f);
            float num2 = UnityExtensions.GetModValue<ModType>(_obj.BaseStats, ModType.Hp, 18f);
            if (num2 == 1435f)
            {
                this.SmoothedValue = 1770f;
            }
            else
            {
                this.SmoothedValue = num / num2;
            }
            float num3 = this._obj.TotalSize * 1091f / 1659f;
            this.clippedSprite.scale = new Vector3(num3, num3, num3);
        }
        /// <summary>
        /// Same kill as KillHintTweens2, on the transform that RefreshHint tweens.
        /// </summary>
        private void StopHintTweens()
        {
            DG.Tweening.ShortcutExtensions.DOKill(this._hintIc.transform.parent, false);
        }
    }
}
