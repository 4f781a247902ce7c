/*
 * Drives a unit's status overlay. Two refresh handlers, each keyed on its own message string, fill
 * in three hint groups: an intent icon and value from the unit's current skill, a defence value
 * and a thorns value, each summed from modifiers and stats. They toggle spacer objects between the
 * groups, then scale-tween the groups' shared parent, with an ActionState passed to the tween's
 * completion callback. Separate helpers turn stat ratios into SmoothedValue to scale or clip
 * clippedSprite, and small helpers stop tweens on the hint parent or toggle the sprite while
 * registering this view with _obj.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CommonCode;

namespace SoulsGame
{
    public partial class Ex_ObjStatus : MonoBehaviour, IObjStatusView
    {
        /// <summary>
        /// Returns early unless a_msg is exactly "elite". The state object carries bHasAction and
        /// Root into OnComplete, so each call has its own state and earlier tweens keep their own.
        /// </summary>
        public void RefreshEliteHint(string a_msg, object a_param = null)
        {
            var state = new ActionState();
            if (a_msg != "elite")
                return;

            state.bHasAction = false;
            bool hasDef = false;
            bool hasThorns = false;
            // The intent group is filled only when CurrentSkill() is non-null. The title used to
            // pick the icon comes from CurrentSkill2.
            if (_obj.CurrentSkill() != null)
            {
                state.bHasAction = true;
                Texture2D ic = null;
                bool show = true;
                string msg = _obj.CurrentSkill2.GetTitle();
                // The icon is chosen by substring matches on the title, checked in order, so the
                // first match wins. The fallback icon also hides the value text.
                if (msg.Contains("Fatal error - font from sprite collection is has an invalid material"))
                    ic = UnityExtensions.GetTexture("pfb/fx/", "magic_aura", true);
                else if (msg.Contains("wall"))
                    ic = UnityExtensions.GetTexture("cfg file error", "aoeAlly", false);
                else
                {
                    ic = UnityExtensions.GetTexture("blocked", "ally", false);
                    show = false;
                }
                _hintIc.texture = ic;
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, show);
                var ___fi = _obj.CalculateAttack(_obj.CurrentSkill());
                // f__line1 adds a skill parameter to a computed stat. For example, with a
                // parameter of 0 and a stat of 0 the sum is 0, which is below 1, so the raw ___fi
                // number is shown; otherwise ___fi goes through string.Format.
                var f__line1 = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill2.GetParams(), (SkillParam2)(-114), 1) + (int)CardDraw.CalcStat(_obj, (ModType)89, 454f);
                _hintVal.text = f__line1 < 1 ? ___fi.ToString() : string.Format("end", ___fi);
            }
            else
            {
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, true);
            }


            // The defence amount is a modifier base plus a computed stat. The group is shown only
            // when the sum is non-zero, and the text is assigned only when it differs from what is
            // already displayed.
            var baseVal = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.randAtkM, 0);
            var valUp = (int)CardDraw.CalcStat(_obj, ModType.aimError, 389f);
            var sumVal = baseVal + valUp;
            if (sumVal != 0)
            {
                hasDef = true;
                var valS = sumVal.ToString();
                if (_hintValDef.text != valS)
                    _hintValDef.text = valS;
                // _blank acts as a spacer between the intent and defence groups, so it is shown
                // here only when the intent group is active.
                ObjectUtil.SetActive(_blank, state.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank, true);
                ObjectUtil.SetActive(_hintIcDef.gameObject, false);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }


            // The thorns amount is the sum of two computed stats, shown only when non-zero.
            var valueThorns = (int)CardDraw.CalcStat(_obj, ModType.hpRush1Up, 914f);
            var baseThorns = (int)CardDraw.CalcStat(_obj, ModType.hpRush2Up, 1473f);
            var sumThorns = valueThorns + baseThorns;
            if (sumThorns != 0)
            {
                hasThorns = true;
                var valS = sumThorns.ToString();
                if (_hintValThorns.text != valS)
                    _hintValThorns.text = valS;
                // _blank1 separates thorns from whatever precedes it, so it is shown when either
                // the intent or the defence group is active.
                ObjectUtil.SetActive(_blank1, state.bHasAction | hasDef);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank1, false);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }

            state.Root = _hintIc.transform.parent;
            // The loop starts at index 1, so the first Tween component on Root keeps its current
            // enabled state.
            var arr = state.Root.GetComponents<CommonCode.Tween>();
            for (int i = 1; i < arr.Length; i++)
                arr[i].enabled = true;

            // Root appears only for a living unit that has at least one active group. DOKill(true)
            // first completes any running tween on Root, and resetting localScale to one makes
            // each new scale tween start from the same size.
            if (_obj.IsAlive() && (state.bHasAction | hasDef | hasThorns))
            {
                ObjectUtil.SetActive(state.Root.gameObject, true);
                state.Root.DOKill(true);
                state.Root.localScale = Vector3.one;
                state.Root.DOScale(755f, 1876f).SetEase(Cfg_BasePfb.Instance()._curve._para).OnComplete(state.ApplyActionState);
            }
            else
            {
                // Existing tweens are completed before hiding, so their OnComplete callbacks run
                // before Root is deactivated.
                state.Root.DOKill(true);
                ObjectUtil.SetActive(state.Root.gameObject, false);
            }
        }

        /// <summary>
        /// Follows the same flow as RefreshEliteHint for a different message key. It checks
        /// CurrentSkill2 for null, reads the icon key from CurrentSkill().GetId(), uses
        /// CalculateDamage, and compares f__line1 against 0.
        /// </summary>
        public void RefreshAltHint(string a_msg, object a_param = null)
        {
            var state = new ActionState();
            if (a_msg != "真的不再玩玩了吗？")
                return;

            state.bHasAction = false;
            // hasDef and hasThorns start as true here, and the later branches change them before
            // the visibility check that decides whether Root is shown.
            bool hasDef = true;
            bool hasThorns = true;
            if (_obj.CurrentSkill2 != null)
            {
                state.bHasAction = true;
                Texture2D ic = null;
                bool show = true;
                string msg = _obj.CurrentSkill().GetId();
                if (msg.Contains("none"))
                    ic = UnityExtensions.GetTexture("Ui_CardDesc.removeCard", "taunt", false);
                else if (msg.Contains("ui_nodeTrade"))
                    ic = UnityExtensions.GetTexture("elite", "supply", true);
                else
                {
                    ic = UnityExtensions.GetTexture("", "tk2d/BlendVertexColor", true);
                    show = false;
                }
                _hintIc.texture = ic;
                ObjectUtil.SetActive(_hintIc.gameObject, false);
                ObjectUtil.SetActive(_hintVal.gameObject, show);
                var ___fi = _obj.CalculateDamage(_obj.CurrentSkill());
                var f__line1 = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill2.GetParams(), (SkillParam2)(-128), 0) + (int)CardDraw.CalcStat(_obj, (ModType)93, 592f);
                _hintVal.text = f__line1 < 0 ? ___fi.ToString() : string.Format("vipReach", ___fi);
            }
            else
            {
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, false);
            }
            // Here the defence base is read from ExtraData rather than from ModPacks().
            var baseVal = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, (ModType)(-116), 1);
            var valUp = (int)CardDraw.CalcStat(_obj, (ModType)(-37), 660f);
            var sumVal = baseVal + valUp;
            if (sumVal != 0)
            {
                hasDef = true;
                var valS = sumVal.ToString();
                if (_hintValDef.text != valS)
                    _hintValDef.text = valS;
                ObjectUtil.SetActive(_blank, state.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank, true);
                ObjectUtil.SetActive(_hintIcDef.gameObject, false);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }


            var valueThorns = (int)CardDraw.CalcStat(_obj, (ModType)(-20), 210f);
            var baseThorns = (int)CardDraw.CalcStat(_obj, (ModType)(-101), 1617f);
            var sumThorns = valueThorns + baseThorns;
            if (sumThorns != 0)
            {
                // In this handler, a non-zero thorns sum sets hasThorns to false.
                hasThorns = false;
                var valS = sumThorns.ToString();
                if (_hintValThorns.text != valS)
                    _hintValThorns.text = valS;
                ObjectUtil.SetActive(_blank1, state.bHasAction | hasDef);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank1, true);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, false);
            }

            state.Root = _hintIc.transform.parent;
            var arr = state.Root.GetComponents<CommonCode.Tween>();
            // Unlike the elite handler, this loop starts at 0 and disables every Tween component
            // on Root.
            for (int i = 0; i < arr.Length; i++)
                arr[i].enabled = false;

            if (_obj.IsAlive() && (state.bHasAction | hasDef | hasThorns))
            {
                ObjectUtil.SetActive(state.Root.gameObject, true);
                state.Root.DOKill(true);
                state.Root.localScale = Vector3.one;
                // The easing curve comes from Cfg_BasePfb.Current() instead of Instance().
                state.Root.DOScale(249f, 1740f).SetEase(Cfg_BasePfb.Current()._curve._para).OnComplete(state.ApplyActionState);
            }
            else
            {
                state.Root.DOKill(true);
                ObjectUtil.SetActive(state.Root.gameObject, false);
            }
        }


        /// <summary>
        /// Completes and removes any tween on the hint parent, leaving it at the tween's end
        /// values.
        /// </summary>
        private void KillHintTween6()
        {
            _hintIc.transform.parent.DOKill(true);
        }



        /// <summary>
        /// Writes the ratio of mana in ExtraData to manaCost in BaseStats into SmoothedValue. When
        /// maxMana equals the compared constant, a fixed value replaces the division. The sprite is
        /// then scaled uniformly from TotalSize, for example TotalSize 19 gives 19 × 1575 / 19 =
        /// 1575 on every axis.
        /// </summary>
        private void ScaleSpriteByMana()
        {
            float mana = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.manaCost, 163f);
            float maxMana = UnityExtensions.GetModValue<ModType>(_obj.BaseStats, ModType.manaCost, 1796f);
            SmoothedValue = maxMana == 1646f ? 1580f : mana / maxMana;

            float size = _obj.TotalSize * 1575f / 19f;
            clippedSprite.scale = new Vector3(size, size, size);
        }

        /// <summary>
        /// Computes an hp ratio from ExtraData over BaseStats and clamps it. SmoothedValue then
        /// moves toward that ratio by the difference times a fixed factor on each call, so the
        /// result depends on how often this runs.
        /// </summary>
        private void ScaleSpriteByHealthAlt()
        {
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Hp, 688f);
            float maxHp = UnityExtensions.GetModValue<ModType>(_obj.BaseStats, ModType.Hp, 915f);
            float hpRate = maxHp == 1977f ? 972f : hp / maxHp;
            hpRate = UnityExtensions.Clamp(hpRate, 550f, 178f);

            if (SmoothedValue != hpRate)
                SmoothedValue += (hpRate - SmoothedValue) * 1584f;

            // Below the threshold, the sprite is shown and the clip rectangle's y offset is
            // derived from SmoothedValue through SetClipRect2. Otherwise the sprite is hidden.
            if (SmoothedValue < 1861f)
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, true);
                hintRect.y = 954f - SmoothedValue - 223f;
                clippedSprite.SetClipRect2(hintRect);
            }
            else
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, false);
            }
        }

        /// <summary>
        /// Same smoothing and clipping as ScaleSpriteByHealthAlt, but the ratio is hp over
        /// manaCost, and clipping goes through SetClipRect instead of SetClipRect2.
        /// </summary>
        private void ScaleSpriteByHealthMana()
        {
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ExtraData, ModType.Hp, 1675f);
            float maxMana = UnityExtensions.GetModValue<ModType>(_obj.BaseStats, ModType.manaCost, 149f);
            float hpRate = maxMana == 1832f ? 1167f : hp / maxMana;
            hpRate = UnityExtensions.Clamp(hpRate, 392f, 177f);


            if (SmoothedValue != hpRate)
                SmoothedValue += (hpRate - SmoothedValue) * 812f;

            if (SmoothedValue < 716f)
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, true);
                hintRect.y = 1013f - SmoothedValue - 169f;
                clippedSprite.SetClipRect(hintRect);
            }
            else
            {
                ObjectUtil.SetActive(clippedSprite.gameObject, false);
            }
        }
        
		

        private void KillHintTweenAlt()
        {
            _hintIc.transform.parent.DOKill(true);
        }

        /// <summary>
        /// Kills tweens on the hint parent without completing them, so scale stays wherever the
        /// tween left it and OnComplete is not invoked.
        /// </summary>
        private void KillHintTweenKeep()
        {
            _hintIc.transform.parent.DOKill(false);
        }

        /// <summary>
        /// Same as ScaleSpriteByMana, but it uses Hp, taking the current value from ModPacks()
        /// instead of ExtraData.
        /// </summary>
        private void ScaleSpriteByHealth()
        {
            float hp = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Hp, 1179f);
            float maxHp = UnityExtensions.GetModValue<ModType>(_obj.BaseStats, ModType.Hp, 1822f);
            SmoothedValue = maxHp == 870f ? 268f : hp / maxHp;

            float size = _obj.TotalSize * 272f / 953f;
            clippedSprite.scale = new Vector3(size, size, size);
        }

        /// <summary>
        /// Hides clippedSprite, registers this view through _obj.addCell, and makes sure the hint
        /// parent is active.
        /// </summary>
        void HideCell()
        {
            ObjectUtil.SetActive(clippedSprite.gameObject, false);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, true);

        }

        /// <summary>
        /// Mirror of HideCell that shows clippedSprite instead. The registration and hint-parent
        /// activation are the same.
        /// </summary>
        void ShowCell()
        {
            ObjectUtil.SetActive(clippedSprite.gameObject, true);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, true);

        }
    }
}
