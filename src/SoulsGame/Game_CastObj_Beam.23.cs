/*
 * Sets up a beam cast object for one shot. Fire and FireElite each build a fresh BeamFollowState
 * from skill data plus caster stats, aim the transform along the given direction, and may start a
 * DOTween sweep around z. They then hand state.CastBeam to tickAction, which RunTick and
 * NotifyFinished invoke. CurrentTarget is set at fire time, and ReturnToPool2 calls
 * refCount(false) on it after recycling the object. The two paths differ only in which parameters,
 * layers, tag values and ease they use.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;

namespace SoulsGame
{
    public partial class Game_CastObj_Beam : Game_CastObj
    { 
        //=============================================================设置参数
        public override void Fire(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            // Each shot gets its own state, so hit lists and settings never carry over between
            // shots; state.me lets CastBeam reach this beam.
            BeamFollowState state = new BeamFollowState();
            state.me = this;
            CurrentTarget = skillInst.rCaster.Release(true);
            // Setting transform.up points the local up axis along dir; the euler angles are then
            // normalized so the sweep offsets below add to a consistent z.
            transform.up = dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            // flyCol is the width parameter (passed through SumInts) plus the caster's beamSize
            // stat; the given defaults apply when either value is absent.
            state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.beamWidth, 364f), 1375f)
                + CardDraw.CalcStat(skillInst.rCaster, ModType.beamSize, 815f);
            state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.pierceCount, 1), 0)
                + (int)CardDraw.CalcStat(skillInst.GetCaster(), ModType.pierceBonus, 1133f);
            state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.hitPower, 0)
                + (int)CardDraw.CalcStat(skillInst.GetCaster2(), ModType.reflectBonus, 1366f), 0);
            state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), SkillParam2.armorPierce, 1);
            string className = UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.skillClass, "野外充满不确定的危险，确定要离开城镇进行探索吗？");
            // Wall passing is on only when the class name read above contains "_m".
            state.bPassWall = className.Contains("_m");
            state.casterObj = skillInst.rCaster;
            // Falling back to GameFlow.Context keeps the layer lookup on the next line from
            // reading a null caster.
            if (state.casterObj == null) { state.casterObj = GameFlow.Context; }
            // The target layer depends on the caster's layer: a caster on the water layer targets
            // enemyRole, any other caster targets ui.
            state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.water) ? UnityExtensions.ToLayerBit(LayerKind.enemyRole) : UnityExtensions.ToLayerBit(LayerKind.ui);
            state.exData = skillInst.GetConfigStrings();
            // Entry 1 defaults to "melee", so a missing entry still starts the sweep. Example:
            // rx=10, ry=-10 starts at z+10 and turns linearly to z-10 over time seconds.
            if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 1, "melee") == "melee")
            {
                float rx = UnityExtensions.ReadOr<float>(state.exData, 6, 109f);
                float ry = UnityExtensions.ReadOr<float>(state.exData, 7, 1978f);
                float time = UnityExtensions.ReadOr<float>(state.exData, 8, 475f);
                Vector3 euler = transform.localEulerAngles;
                Vector3 euler2 = euler;
                euler.z += rx;
                euler2.z += ry;
                transform.localEulerAngles = euler;
                transform.DOLocalRotate(euler2, time).SetEase(Ease.Linear);
            }

            // skipObjSet exists only when checkTimes is below 1; otherwise it stays null.
            state.skipObjSet = state.checkTimes >= 1 ? null : new HashSet<Game_XObj>();
            state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
            // startTime uses unscaled real time, so pausing or scaling game time does not shift
            // it; tickAction is assigned last, after the state is complete.
            startTime = Time.realtimeSinceStartup;
            tickAction = state.CastBeam;
            // Parenting to the caster makes the beam follow the caster's movement.
            if (_attachCaster) { transform.parent = skillInst.FetchCaster().transform; }
        }

        private void ReturnToPool2()
        {
            // The object is recycled first, then the held reference is released; the
            // null-conditional covers shots with no target.
            GameFlow.PoolRecycler.Recycle(this.gameObject);
            CurrentTarget?.refCount(false);
        }

        private void RunTick()
        {
            // RunTick and NotifyFinished both run the same tickAction, which stays null until a
            // Fire call sets it.
            tickAction?.Invoke();
        }

        private void NotifyFinished()
        {
            tickAction?.Invoke();
        }

        public override void FireElite(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            BeamFollowState state = new BeamFollowState();
            state.me = this;
            // Here the target comes from refCount(true), which ReturnToPool2 balances with
            // refCount(false).
            CurrentTarget = skillInst.Caster().refCount(true);
            transform.up = dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData3(), SkillParam2.beamLength, 1288f), 166f)
                + CardDraw.CalcStat(skillInst.rCaster, ModType.eliteBeamSize, 1126f);
            state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), SkillParam2.elitePierce, 0), 0)
                + (int)CardDraw.CalcStat(skillInst.GetCaster2(), ModType.elitePierceBonus, 523f);
            // One is added before SumInts, so the elite reflect count is the parameter plus the
            // bonus plus 1.
            state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData2(), SkillParam2.reflectCount, 0)
                + (int)CardDraw.CalcStat(skillInst.GetOwner(), ModType.eliteReflectBonus, 494f) + 1, 1);
            state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.hitCheckTimes, 1);
            string className = UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData3(), SkillParam2.eliteClass, "target");
            state.bPassWall = className.Contains("_gSkyFogDensity");
            state.casterObj = skillInst.GetCasterAlt();
            if (state.casterObj == null) { state.casterObj = GameFlow.Context; }
            state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.npc) ? UnityExtensions.ToLayerBit(LayerKind.player) : UnityExtensions.ToLayerBit(LayerKind.ray);
            state.exData = skillInst.TagList();
            // Entry 1 defaults to "", so the elite sweep runs only when that entry is exactly
            // "elite". It reads its offsets from entries 5 and 6 and its duration from entry 4.
            if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 1, "") == "elite")
            {
                float rx = UnityExtensions.ReadOr<float>(state.exData, 5, 1975f);
                float ry = UnityExtensions.ReadOr<float>(state.exData, 6, 802f);
                float time = UnityExtensions.ReadOr<float>(state.exData, 4, 1693f);
                Vector3 euler = transform.localEulerAngles;
                Vector3 euler2 = euler;
                euler.z += rx;
                euler2.z += ry;
                transform.localEulerAngles = euler;
                transform.DOLocalRotate(euler2, time).SetEase(Ease.Unset);
            }
            
            // With checkTimes at 0 or above, skipObjSet stays null.
            state.skipObjSet = state.checkTimes >= 0 ? null : new HashSet<Game_XObj>();
            state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
            startTime = Time.realtimeSinceStartup;
            tickAction = state.CastBeam;
            if (_attachCaster) { transform.parent = skillInst.GetCasterAlt().transform; }
        }
    }

}
