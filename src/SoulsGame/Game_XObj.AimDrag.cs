/*
 * Handles a unit's turn actions: releasing an aim drag casts a skill, the AI path runs a queued
 * skill, and a knock-back starts a removal coroutine. It also computes attack values, plays voice
 * clips and shows or hides the trail. The unit switches AI phases as its HP ratio falls. The
 * coroutine stored in fallRoutine links hitFly to IsIdle, which reports the unit busy while that
 * field is set.
 */
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoulsGame
{
    /// <summary>
    /// 游戏_造物
    /// </summary>
    public partial class Game_XObj : Game_Cell, IEndDragHandler, IDragHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// 结束拖拽
        /// </summary>
        /// <param name="eventData"></param>
        public void OnEndDrag(PointerEventData eventData)
        {
            // Aim state is cleared before any check, so every early return below still leaves the
            // battle UI with no aim target and a zero aim time.
            Ui_Battle.Instance.aimTime = 0f;
            Ui_Battle.Instance.aimTarget = null;
            GameFlow.PoolRecycler.state = XState.none;
            if (base.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.team_1))
            {
                return;
            }
            // When HintReady is false, the release only shows a message, hides the arrow and
            // clears weak points.
            if (!HintReady)
            {
                LayerUtil.ShowMessage("角色已无行动力", default(Color), true);
                Ui_Battle.Instance.showAimArrow(Vector3.zero, Vector3.zero, -1f);
                UpdateWeakPoints(false);
                return;
            }
            // A zero direction means no aim was made, so nothing is cast.
            if (aimDirection == Vector3.zero)
            {
                return;
            }
            if (GameFlow.PoolRecycler.gameEnd)
            {
                return;
            }
            if (!isAllStateSkillsEnd())
            {
                LayerUtil.ShowMessage("需等待当前行动结束", default(Color), true);
                Ui_Battle.Instance.showAimArrow(Vector3.zero, Vector3.zero, -1f);
                UpdateWeakPoints(false);
                return;
            }
            // An aimable target overrides the dragged direction with the flat unit vector towards
            // it. For example, self (0,0,0) and target (3,4,5) give (3,4,0), which normalizes to
            // (0.6,0.8,0).
            var t = Target;
            if (t != null && t.isTargetAimAble)
            {
                aimDirection = t.transform.position - base.transform.position;
                aimDirection.z = 0;
                aimDirection.Normalize();
            }
            // Cleared before casting, so further releases take the HintReady branch above until
            // something sets it true again.
            HintReady = false;
            castSkill(aimDirection);
            Ui_Battle.Instance.showAimArrow(Vector3.zero, Vector3.zero, -1f);
            UpdateWeakPoints(false);
        }

        /// <summary>
        /// 获取攻击力
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        public int getAtkVal(Game_XSkill_Inst skill)
        {
            // Physical and magic parts each add the random bonus from ExtraData and the skill's
            // bonus.
            var atk = (int)CardDraw.CalcStat(this, ModType.Atk, 0f);
            var attM = (int)CardDraw.CalcStat(this, ModType.AtkMagic, 0f);
            var origRndAtk = UnityExtensions.GetModValue<ModType>(ExtraData, ModType.randAtk, 0);
            var origRndAttM = UnityExtensions.GetModValue<ModType>(ExtraData, ModType.randAtkM, 0);
            var atk_1 = atk + origRndAtk;
            var attM_1 = attM + origRndAttM;
            object[] skillData = null;
            if (skill != null)
            {
                skillData = skill.rData;
                atk_1 += UnityExtensions.GetModValue<SkillParam2>(skillData, SkillParam2.atk, 0);
                attM_1 += UnityExtensions.GetModValue<SkillParam2>(skillData, SkillParam2.atkM, 0);
            }
            // Each part is clamped at zero separately. Physical 10+2-20 gives 0 and magic 5+3
            // gives 8, so the sum is 8; an AtkMax rate of 1.5 then returns 12.
            var finVal = UnityExtensions.Max(atk_1, 0) + UnityExtensions.Max(attM_1, 0);
            var rate = CardDraw.CalcStat(this, ModType.AtkMax, 1f);
            // A negative rate gives 0, and the cast to int drops the fraction.
            return (int)UnityExtensions.Max(finVal * rate, 0f);
        }

        /// <summary>
        /// 播放音源
        /// </summary>
        /// <param name="clip"> 段切片</param>
        /// <param name="pitch">pitch</param>
        /// <param name="volume"></param>
        private void playAudio(AudioClip clip, float pitch, float volume = 1f)
        {
            // Stopping first makes Play restart from the beginning, even for the same clip.
            if (_cvComp.isPlaying)
            {
                _cvComp.Stop();
            }
            if (_cvComp.clip != clip)
            {
                _cvComp.clip = clip;
            }
            _cvComp.pitch = pitch;
            _cvComp.volume = volume;
            _cvComp.Play();
        }


        /// <summary>
        /// 检查unit是否空闲
        /// </summary>
        /// <returns>空闲返回true</returns>
        public bool IsIdle()
        {
            if (!IsAlive())
            {
                return false;
            }
            //===检查技能
            if (skillInstances == null || skillInstances.Count < 0)
            {
                return true;
            }
            // Any active state skill keeps the unit busy.
            var busy = skillInstances.Any(skill => skill.rIsStateSkill && skill.rIsActive);
            if (busy)
            {
                return false;
            }
            // While a knock-back coroutine is stored, the unit is not idle.
            return fallRoutine == null;
        }

        /// <summary>
        /// 给unit分派行为  return true成功,false失败
        /// </summary>
        public bool aiAction()
        {
            //===是否自动
            if (!canAct)
            {
                return false;
            }
            //===待执行技能不存在
            if (QueuedSkill == null)
            {
                return false;
            }
            // A frozen unit loses its queued skill but still returns true, so the action counts as
            // handled.
            if (IsFrozen)
            {
                CardDraw.ShowMessageText(transform, "无法行动", Color.white, 4f);
                QueuedSkill = null;
                notify("objHint", null);
                return true;
            }
            //===执行待执行技能
            bool rtn = QueuedSkill.TryCast(true, default(Vector3));
            // The queue is cleared whether or not the cast succeeded, and objHint is notified on
            // both paths.
            QueuedSkill = null;
            if (false == rtn)//无
            {
                CardDraw.ShowMessageText(transform, "行动中断", Color.white, 4f);
            }
            notify("objHint", null);
            return rtn;
        }



        /// <summary>
        /// 显示残影
        /// </summary>
        /// <param name="show"></param>
        public void showTrail(bool show)
        {
            if (show)
            {
                var trail = _trail;
                if (trail == null)
                {
                    return;
                }
                ObjectUtil.SetActive(trail, true);
                return;
            }
            //===执否则隐藏
            if (_trail != null)
            {
                // Hiding is delayed one second through ResetTrail; showing takes effect at once.
                UnityExtensions.DelaySeconds(1f, ResetTrail);
            }
        }


        /// <summary>
        /// 看是否需要切换Ai
        /// </summary>
        public void checkAndChangeAi()
        {
            // Phase switching needs a non-empty _ai1, even when _ai2 exists.
            if (ObjData._ai1 == null || ObjData._ai1.Length < 1)
            {
                return;
            }
            float hp = UnityExtensions.GetModValue<ModType>(CachedStatsMod, ModType.Hp, 0f);
            // Max HP defaults to 1, so a missing base value does not divide by zero.
            float hpM = UnityExtensions.GetModValue<ModType>(CachedStatsBase, ModType.Hp, 1f);
            var rate = hp / hpM;
            if (ObjData._ai2 == null || ObjData._ai2.Length < 1)
            {
                if (rate < 0.5f && aiPhase != 1)
                {
                    aiPhase = 1;
                    ParseAiEntries(ObjData._ai1);
                }
            }
            else
            {
                // aiPhase only moves forward. A ratio of 0.3 in phase 0 jumps straight to phase 2
                // and skips _ai1.
                if (rate < 0.33f && aiPhase < 2)
                {
                    aiPhase = 2;
                    ParseAiEntries(ObjData._ai2);
                }
                else if (rate < 0.66f && aiPhase < 1)
                {
                    aiPhase = 1;
                    ParseAiEntries(ObjData._ai1);
                }
            }
        }


        /// <summary>
        /// 停止图片动画并复位
        /// </summary>
        public void StopAndResetImage()
        {
            // Passing true completes running tweens before killing them, and the local position is
            // then reset to zero.
            _imgComp.transform.DOKill(true);
            _imgComp.transform.localPosition = UnityEngine.Vector3.zero;
        }

        /// <summary>
        /// 击飞
        /// </summary>
        public void hitFly(Vector3 dir, float speed, float fTime, Action callback = null)
        {
            showTrail(false);
            // The unit is removed from PoolRecycler before the removal coroutine starts.
            GameFlow.PoolRecycler.Remove(this);
            if (fallRoutine != null)
            {
                // Any earlier fall coroutine is stopped, so only one runs and fallRoutine always
                // refers to the newest.
                StopCoroutine(fallRoutine);
            }
            StartCoroutine(fallRoutine = removeIn(dir, speed, fTime, callback));
        }
    }
}
