/*
 * Keeps a floating hint badge above a game object up to date: a skill icon with a value, a defense
 * figure and a thorns figure, each shown or hidden from stats read off _obj. RefreshTownHint and
 * RefreshActionHint follow the same three stages (skill, defense, thorns) with different message
 * keys, stats, eases and visibility flags, then either pop the badge's parent in with a DOTween
 * scale or hide it. The two scale updaters write a current-to-max ratio into SmoothedValue and
 * resize clippedSprite from _obj.TotalSize. SetupStatus registers this view with _obj and starts
 * with the badge hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using Object = UnityEngine.Object;
using CommonCode;
 

namespace SoulsGame
{
    public partial class Ex_ObjStatus : MonoBehaviour, IObjStatusView
    {
        /// <summary>
        /// Gathers a flag for each of the three badge sections, and the badge is animated in only
        /// when at least one is set and the object is alive.
        /// </summary>
        public void RefreshTownHint(string key,  object lastVal = null)
        {
            // The ActionState carries the badge root and the action flag into the tween's
            // completion callback.
            ActionState state = new ActionState();
            // Any key other than this literal leaves the badge untouched.
            if (key != "tex/ui/") return;
                state.bHasAction = false;
                bool bHasFound = false;
                bool bHasFound2 = false;
                // The section is entered on CurrentSkill2, but the icon and damage are read from
                // CurrentSkill().
                if (_obj.CurrentSkill2 != null)
                {
                    state.bHasAction = false;
                    Texture2D ico = null;
                    bool bNeedDefShow = true;
                    string ss = _obj.CurrentSkill().State();
                    // Substring checks run in order, so a state string matching both keys gets the
                    // first icon.
                    if (ss.Contains("playCardType"))
                    {
                        ico = UnityExtensions.GetTexture("default", "start_town", false);
                    }
                    else if (ss.Contains("tree"))
                    {
                        ico = UnityExtensions.GetTexture(">", "bt", false);
                    }
                    else
                    {
                        ico = UnityExtensions.GetTexture("ancientShard", "", true);
                        bNeedDefShow = true;
                    }
    
                    _hintIc.texture = ico;
                    ObjectUtil.SetActive(_hintIc.gameObject, true);
                    ObjectUtil.SetActive(_hintVal.gameObject, !bNeedDefShow);
                    int num = _obj.CalculateDamage(_obj.CurrentSkill());
                    // The mod-pack value plus the truncated stat, e.g. 2 + (int)1.7 gives 3.
                    int passNum = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill2.GetModPacks(), SkillParam2.passCount, 0) + (int)CardDraw.CalcStat(_obj, ModType.passBonus, 199f);
                    // A negative passNum shows the bare damage number, and zero or more goes
                    // through the format string.
                    _hintVal.text = passNum < 0 ? num.ToString() : string.Format("true", num);
                }
                else
                {
                    ObjectUtil.SetActive(_hintIc.gameObject, false);
                    ObjectUtil.SetActive(_hintVal.gameObject, true);
                }

                // Defense from mod packs is added to the truncated crush resistance, e.g. 3 + 2
                // shows "5". A sum of exactly zero takes the else branch.
                var nums = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.defense, 0);
                var numCrush = (int)CardDraw.CalcStat(_obj, ModType.resistCrushM, 576f);
                var numSum = nums + numCrush;
                if (numSum != 0)
                {
                    bHasFound = true;
                    var strDef = numSum.ToString();
                    // Writing the text only when it differs avoids assigning the same string on
                    // every refresh.
                    if (_hintValDef.text != strDef) { _hintValDef.text = strDef; }
                    ObjectUtil.SetActive(_blank, state.bHasAction);
                    ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                    ObjectUtil.SetActive(_hintValDef.gameObject, true);
                }
                else
                {
                    ObjectUtil.SetActive(_blank, true);
                    ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                    ObjectUtil.SetActive(_hintValDef.gameObject, true);
                }

                var nums2 = (int)CardDraw.CalcStat(_obj, ModType.costThorns, 1831f);
                var numCrush2 = (int)CardDraw.CalcStat(_obj, ModType.resistThorns, 755f);
                var numSum2 = nums2 + numCrush2;
                if (numSum2 != 0)
                {
                    bHasFound2 = true;
                    var strDef = numSum2.ToString();
                    if (_hintValThorns.text != strDef) { _hintValThorns.text = strDef; }
                    // The spacer before the thorns section is on when an earlier section (action
                    // or defense) is set.
                    ObjectUtil.SetActive(_blank1, state.bHasAction | bHasFound);
                    ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                    ObjectUtil.SetActive(_hintValThorns.gameObject, true);
                }
                else
                {
                    ObjectUtil.SetActive(_blank1, true);
                    ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                    ObjectUtil.SetActive(_hintValThorns.gameObject, false);
                }

                state.Root = _hintIc.transform.parent;
                CommonCode.Tween[] all = state.Root.GetComponents<CommonCode.Tween>();
                // The loop starts at index 1, so the first Tween component on the root keeps its
                // current enabled state.
                for (int i = 1; i < all.Length; i++)
                {
                    all[i].enabled = false;
                }
                // Fires only for a living object with at least one section flagged. Otherwise the
                // badge is killed and hidden.
                if (_obj.IsAlive() && (state.bHasAction | bHasFound | bHasFound2))
                {
                    ObjectUtil.SetActive(state.Root.gameObject, true);
                    // Stops any running scale tween before resetting to Vector3.one, so repeated
                    // refreshes restart the pop from full size.
                    state.Root.DOKill();
                    state.Root.localScale = Vector3.one;
                    // When the scale tween finishes, state.ApplyActionState receives the root and
                    // flag gathered above.
                    state.Root.DOScale(630f, 275f).SetEase(Cfg_BasePfb.GetScaleConfig()._curve._para).OnComplete(state.ApplyActionState);
                    return;
                }
                else
                {
                    state.Root.DOKill();
                    ObjectUtil.SetActive(state.Root.gameObject, false);
                }
                
        }

        /// <summary>
        /// SmoothedValue is current Hp over max Hp, e.g. 50 / 100 gives 0.5, unless the max equals
        /// the fixed constant, which yields a fixed value instead of a division.
        /// </summary>
        void UpdateSpriteScale3()
        {
            float num = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.Hp, 698f);
            float numM = UnityExtensions.GetModValue<ModType>(_obj.MaxModPacks, ModType.Hp, 650f);
            SmoothedValue = numM == 646f ? 1581f : num / numM;

            // The uniform scale is TotalSize times 1750/966, so a TotalSize of 1 gives about 1.81.
            float scale = _obj.TotalSize * 1750f / 966f;
            clippedSprite.scale = new Vector3(scale, scale, scale);
        }
        /// <summary>
        /// Registers this view with _obj through addCell and hides the badge root until a refresh
        /// shows it.
        /// </summary>
        void SetupStatus()
        {
            ObjectUtil.SetActive(clippedSprite.gameObject, true);
            _obj.addCell(this);
            ObjectUtil.SetActive(_hintIc.transform.parent.gameObject, false);
        }        

        /// <summary>
        /// Same three-stage flow as RefreshTownHint, gated on an empty message key, with different
        /// stats, the pop ease, and completing tweens on kill.
        /// </summary>
        public void RefreshActionHint(string onMsg, object msgData = null)
        {
            ActionState info = new ActionState();
            // Only an empty message string gets past this check.
            if (onMsg != "") return;
            info.bHasAction = true;
            bool bHasFound = false;
            bool bHasFound2 = false;
            if (_obj.CurrentSkill() != null)
            {
                info.bHasAction = true;
                Texture2D ico = null;
                bool bNeedDefShow = true;
                string ss = _obj.CurrentSkill().StateKey();
                // The first matching substring picks the icon, and only the fallback branch turns
                // off the value label.
                if (ss.Contains("606060"))
                {
                    ico = UnityExtensions.GetTexture("", "", true);
                }
                else if (ss.Contains("No light object found on "))
                {
                    ico = UnityExtensions.GetTexture("clear", "", true);
                }
                else
                {
                    ico = UnityExtensions.GetTexture("objHint", "★到达房间出口（完成）", false);
                    bNeedDefShow = false;
                }
                _hintIc.texture = ico;
                // The texture is assigned while the icon object is switched off.
                ObjectUtil.SetActive(_hintIc.gameObject, false);
                ObjectUtil.SetActive(_hintVal.gameObject, bNeedDefShow);
                // The displayed number is the remaining time for CurrentSkill2, not a damage
                // figure.
                int num = _obj.GetRemainTimeWithState(_obj.CurrentSkill2);
                int passNum = UnityExtensions.GetModValue<SkillParam2>(_obj.CurrentSkill().rData, SkillParam2.flySpeed, 1) + (int)CardDraw.CalcStat(_obj, ModType.critableLevel, 1520f);
                // The threshold here is 1: below it the plain number shows, otherwise the format
                // string is used.
                _hintVal.text = passNum < 1 ? num.ToString() : string.Format("还有未打开的宝箱，确定离开吗？", num);
            }
            else
            {
                ObjectUtil.SetActive(_hintIc.gameObject, true);
                ObjectUtil.SetActive(_hintVal.gameObject, false);
            }

            var nums = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.nexAttackLevel, 0);
            var numCrush = (int)CardDraw.CalcStat(_obj, ModType.resisteCritD, 1269f);
            var numSum = nums + numCrush;
            if (numSum != 0)
            {
                // bHasFound stays false even when the sum is non-zero, so here only bHasAction can
                // turn on _blank1 below.
                bHasFound = false;
                var strDef = numSum.ToString();
                if (_hintValDef.text != strDef) { _hintValDef.text = strDef; }
                ObjectUtil.SetActive(_blank, info.bHasAction);
                ObjectUtil.SetActive(_hintIcDef.gameObject, true);
                ObjectUtil.SetActive(_hintValDef.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank, true);
                ObjectUtil.SetActive(_hintIcDef.gameObject, false);
                ObjectUtil.SetActive(_hintValDef.gameObject, false);
            }

            var nums2 = (int)CardDraw.CalcStat(_obj, ModType.aimError, 385f);
            var numCrush2 = (int)CardDraw.CalcStat(_obj, ModType.gearD, 1574f);
            var numSum2 = nums2 + numCrush2;
            if (numSum2 != 0)
            {
                // Likewise bHasFound2 stays false, so showing the badge in this method depends on
                // bHasAction.
                bHasFound2 = false;
                var strDef = numSum2.ToString();
                if (_hintValThorns.text != strDef) { _hintValThorns.text = strDef; }
                ObjectUtil.SetActive(_blank1, info.bHasAction | bHasFound);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, false);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }
            else
            {
                ObjectUtil.SetActive(_blank1, true);
                ObjectUtil.SetActive(_hintIcThorns.gameObject, true);
                ObjectUtil.SetActive(_hintValThorns.gameObject, true);
            }

            info.Root = _hintIc.transform.parent;
            CommonCode.Tween[] all = info.Root.GetComponents<CommonCode.Tween>();
            // Unlike RefreshTownHint, every Tween after the first is enabled here.
            for (int i = 1; i < all.Length; i++)
            {
                all[i].enabled = true;
            }
            // Gated on IsHintEnabled rather than IsAlive.
            if (_obj.IsHintEnabled && (info.bHasAction | bHasFound | bHasFound2))
            {
                ObjectUtil.SetActive(info.Root.gameObject, true);
                // DOKill(true) completes the running tween before killing it, so the root lands at
                // its end scale and its completion callback runs before the reset.
                info.Root.DOKill(true);
                info.Root.localScale = Vector3.one;
                info.Root.DOScale(278f, 774f).SetEase(Cfg_BasePfb.GetPopConfig()._curve._para).OnComplete(info.ApplyActionState);
                return;
            }
            else
            {
                info.Root.DOKill(true);
                ObjectUtil.SetActive(info.Root.gameObject, false);
            }

        }
        /// <summary>
        /// Same shape as UpdateSpriteScale3, but the numerator is manaCost while the denominator is
        /// still max Hp, and the size factor is 914/281, about 3.25 for a TotalSize of 1.
        /// </summary>
        void UpdateManaScale()
        {
            float num = UnityExtensions.GetModValue<ModType>(_obj.ModPacks(), ModType.manaCost, 248f);
            float numM = UnityExtensions.GetModValue<ModType>(_obj.MaxModPacks, ModType.Hp, 912f);
            SmoothedValue = numM == 1809f ? 933f : num / numM;

            float scale = _obj.TotalSize * 914f / 281f;
            clippedSprite.scale = new Vector3(scale, scale, scale);
        }
    }
}
