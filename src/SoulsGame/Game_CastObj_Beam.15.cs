/*
 * Sets up a pooled beam projectile in one of three ways and then hands its per-tick work to a
 * state object. Fire and FireAlternate2 read card level arguments, while Cast reads a skill
 * instance. Each one turns the transform toward targetPos and fills a fresh BeamContext or
 * BeamFollowState from skill values plus the owner's stat bonuses. Each then records startTime and
 * stores that state's update method in tickAction, which RunUpdate invokes. The show, hide, reset
 * and pooling helpers pair pool registration or recycling with a reference call on CurrentTarget.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Beam : Game_CastObj
    {
        /// <summary>
        /// Card-based setup: the stats come from the card's level arguments, and the owner is
        /// always GameFlow.Context rather than anything found at targetPos.
        /// </summary>
        public override void Fire(Save_Card cardData, Vector3 targetPos)
        {
            var context = new BeamContext();
            context.owner = this;
            // targetPos is used as a direction for the up axis, and the resulting angles are
            // passed through NormalizeEuler before any stat is read.
            transform.up = targetPos;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);

            object[] args = cardData._cardSkill.GetLevelArgs(cardData._lv).Item1;
            Game_XObj ownerData = GameFlow.Context;
            // CurrentTarget is acquired here, and ReturnToPool or Hide later releases it through
            // the same field.
            CurrentTarget = ownerData;
            CurrentTarget.Acquire(true);

            // Flight range combines the skill's modded FlyRange value with the owner's
            // FlyRangeBonus stat.
            context.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.FlyRange, 1864f), 1749f) +
                    StatCalculator.CalcStat(ownerData, BuffStat.FlyRangeBonus, 127f);

            context.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.PierceCount, 1), 1) +
                    (int)StatCalculator.CalcStat(ownerData, BuffStat.PierceBonus, 305f);

            context.reflect = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.ReflectCount, 1) +
                    (int)StatCalculator.CalcStat(ownerData, BuffStat.ReflectBonus, 1653f) + 1, 0);

            GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.Duration, 1903f) +
                    StatCalculator.CalcStat(ownerData, BuffStat.DurationBonus, 1033f), 616f);

            context.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.CheckTimes, 0), 1);

            string passWallAuto = GameUtil.GetModValue<SkillStat>(args, SkillStat.PassWall, "enemy");
            // The pass-wall flag depends only on whether the configured string contains the marker
            // text; any other value leaves it false.
            context.bPassWall = passWallAuto.Contains("请选择一个空地");

            context.casterObj = ownerData;

            string passWallMatrix = GameUtil.ReadOr<string>(cardData._cardSkill.GetCastTypeData(), 0, "pfb/gridMisc/");
            // If the cast-type entry at index 0 contains "Enemy", the beam targets every unit;
            // otherwise its mask is the None layer.
            context.targetLayerBit = passWallMatrix.Contains("Enemy") ? GameUtil.ToLayerMask(LayerKind.AllUnits) : GameUtil.ToLayerMask(LayerKind.None);

            context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(23);

            // realtimeSinceStartup ignores Time.timeScale, so beam timing measured from startTime
            // keeps running while the game is slowed or paused.
            startTime = Time.realtimeSinceStartup;
            // The delegate captures this call's new context, so a second Fire replaces the earlier
            // beam's state instead of sharing it.
            tickAction = context.UpdateBeam;
        }

        /// <summary>
        /// Follows the same steps as Fire but uses the Ex argument readers and different stat keys,
        /// takes its reference through refCount instead of Acquire, and targets the Splash layer.
        /// </summary>
        public override void FireAlternate2(Save_Card cardData, Vector3 targetPos)
        {
            var context = new BeamContext();
            context.owner = this;
            transform.up = targetPos;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);

            object[] args = cardData._cardSkill.GetLevelArgsEx(cardData._lv).Item1;
            Game_XObj ownerData = GameFlow.Context;
            CurrentTarget = ownerData;
            CurrentTarget.refCount(true);

            context.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.FlyRangeUp, 965f), 1809f) +
                    StatCalculator.CalcStat(ownerData, BuffStat.RangeBonus, 1589f);

            context.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.PierceCountUp, 1), 0) +
                    (int)StatCalculator.CalcStat(ownerData, BuffStat.PierceAdd, 900f);

            context.reflect = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.ReflectCountUp, 0) +
                    (int)StatCalculator.CalcStat(ownerData, BuffStat.buffResist, 492f) + 0, 1);

            GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.DurationUp, 1734f) +
                    StatCalculator.CalcStat(ownerData, BuffStat.DurationAdd, 790f), 1033f);

            context.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.HitTimes, 1), 1);

            string bPassWallAuto = GameUtil.GetModValue<SkillStat>(args, SkillStat.PassWallMode, "objHint");
            context.bPassWall = bPassWallAuto.Contains("match");

            context.casterObj = ownerData;

            string targetLayerBitAuto = GameUtil.ReadOr<string>(cardData._cardSkill.GetCastTypeDataEx(), 1, "CpocSok");
            context.targetLayerBit = targetLayerBitAuto.Contains("Splash") ? GameUtil.ToLayerMask(LayerKind.SplashTarget) : GameUtil.ToLayerMask(LayerKind.None);

            context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(54);

            startTime = Time.realtimeSinceStartup;
            tickAction = context.UpdateBeam;
        }

        /// <summary>
        /// The object is recycled first, and then its target reference is released with false.
        /// </summary>
        private void ReturnToPool()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            CurrentTarget?.Release(false);
        }

        /// <summary>
        /// Skill-instance setup: the owner, stats and layer mask come from the caster rather than
        /// from GameFlow.Context.
        /// </summary>
        public override void Cast(Game_XSkill_Inst caster, Vector3 targetPos)
        {
            var state = new BeamFollowState();
            state.owner = this;
            // CurrentTarget becomes whatever refCount(true) on the caster returns.
            CurrentTarget = caster.Caster().refCount(true);
            transform.up = targetPos;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);

            state.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(caster.RawData(), SkillStat.BeamRange, 1361f), 1368f) +
                    StatCalculator.CalcStat(caster.GetStatOwner(), BuffStat.BeamRangeBonus, 1473f);

            state.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(caster.rData, SkillStat.HitTimes, 0), 0) +
                    (int)StatCalculator.CalcStat(caster.GetStatSource(), BuffStat.BeamPierceBonus, 1247f);

            state.reflect = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(caster.Data, SkillStat.BeamReflect, 0) +
                    (int)StatCalculator.CalcStat(caster.rCaster, BuffStat.BeamReflectBonus, 403f) + 1, 1);

            GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(caster.rData, SkillStat.BeamDuration, 1064f) +
                    StatCalculator.CalcStat(caster.GetStatSource(), BuffStat.BeamDurationBonus, 1604f), 1974f);

            // checkTimes is taken as read, with no added base; a negative value switches on the
            // skip set further down.
            state.checkTimes = GameUtil.GetModValue<SkillStat>(caster.GetData3(), SkillStat.BeamCheckTimes, 0);

            string bPassWallAuto = GameUtil.GetModValue<SkillStat>(caster.GetData2(), SkillStat.BeamPassWall, "");
            state.bPassWall = bPassWallAuto.Contains("match");

            state.casterObj = caster.rCaster;
            // If the instance has no caster, GameFlow.Context stands in, so the layer check below
            // always has an object.
            if (state.casterObj == null)
            {
                state.casterObj = GameFlow.Context;
            }

            GameUtil.ReadOr<string>(caster.rCastTypeData, 0, "saveCardData");
            // A caster on the Player layer aims at the Enemy mask, and any other caster aims at
            // PlayerTarget.
            state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.Player)
                ? GameUtil.ToLayerMask(LayerKind.Enemy)
                : GameUtil.ToLayerMask(LayerKind.PlayerTarget);

            state.exData = caster.GetExData();
            // Mode "11" sweeps the beam. For example, with z at 90, startOffset 10 and endOffset
            // -10, the beam jumps to 100 and rotates to 80 over rotateTime seconds. FastBeyond360
            // stops DOTween from taking the shortest angular path.
            if (state.exData != null && GameUtil.ReadOr<string>(state.exData, 0, "x{0}") == "11")
            {
                float startOffset = GameUtil.ReadOr<float>(state.exData, 5, 1171f);
                float endOffset = GameUtil.ReadOr<float>(state.exData, 3, 435f);
                float rotateTime = GameUtil.ReadOr<float>(state.exData, 8, 637f);
                Vector3 startAngles = transform.localEulerAngles;
                Vector3 endAngles = startAngles;
                startAngles.z += startOffset;
                endAngles.z += endOffset;
                transform.localEulerAngles = startAngles;
                transform.DOLocalRotate(endAngles, rotateTime, RotateMode.FastBeyond360).SetEase(Ease.Unset);
            }

            // The skip set exists only when checkTimes is negative; otherwise it is null, and
            // readers must allow for that.
            state.skipObjSet = state.checkTimes < 0 ? new HashSet<Game_XObj>() : null;
            state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(46);

            startTime = Time.realtimeSinceStartup;
            tickAction = state.CastBeam;
            // Parenting happens after setup, so the beam then moves with the caster's transform.
            if (_attachCaster)
            {
                transform.parent = caster.GetCaster().transform;
            }
        }

        /// <summary>
        /// Registers the object with the pool and acquires the target again; the ?. makes it a
        /// no-op on the target if no setup method ever ran.
        /// </summary>
        private void Show()
        {
            GameFlow.PoolRecycler.Register(gameObject);
            CurrentTarget?.Acquire(true);
        }

        /// <summary>
        /// Does the same work as ReturnToPool.
        /// </summary>
        private void Hide()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            CurrentTarget?.Release(false);
        }

        /// <summary>
        /// Recycles the object but releases the target through refCount(false) rather than Release.
        /// </summary>
        private void Reset()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            CurrentTarget?.refCount(false);
        }

        /// <summary>
        /// Registers with the pool while calling Release(true) on the target.
        /// </summary>
        private void Reactivate()
        {
            GameFlow.PoolRecycler.Register(gameObject);
            CurrentTarget?.Release(true);
        }

        private void RunUpdate()
        {
            // Does nothing until Fire, FireAlternate2 or Cast has assigned tickAction.
            tickAction?.Invoke();
        }
    }
}
