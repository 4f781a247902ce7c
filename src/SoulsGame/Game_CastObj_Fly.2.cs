/*
 * Launches a flying cast object and later tears it down. Each launch method fills a fresh
 * FlyContext2 from the skill instance's data and caster stats, then turns and scales the
 * transform. It also holds a caster reference in CastRef and starts a DOTween tween whose steps
 * and completion are handled by that context. The stop methods recycle the game object, kill the
 * tween, then either retire an attached Game_Fx or destroy the object. The protected CastRef
 * helpers add or release the caster reference and do nothing when none was taken.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;


namespace SoulsGame
{

	public partial class Game_CastObj_Fly : Game_CastObj
	{

        /// <summary>
        /// Builds one flight from skill data. After launch, par is reached only through the tween
        /// callbacks, so every field must be set before the tween is created at the end.
        /// </summary>
        public override void Fuel_Init(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            var par = new FlyContext2
            {
                Owner = this,
                dir = dir
            };
            // The acquired caster handle is kept in CastRef so the release helpers can hand it
            // back when the flight ends.
            CastRef = skillInst.FetchCaster().Acquire(true);
            // Setting the local up axis to dir aims the object, and CardDraw then normalizes the
            // resulting Euler angles.
            transform.up = par.dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            transform.localScale *= skillInst.rFlyFxScale;
            par.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData3(), SkillParam2.flySpeed, 352f), 275f);
            par.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), SkillParam2.triggerInv, 1323f), 820f) + CardDraw.CalcStat(skillInst.GetCasterAlt(), ModType.flyOffset, 1077f);
            // The stat bonus is cast to int, which truncates toward zero, so a bonus of 2.7 adds 2
            // and -1.5 adds -1 to the pierce count.
            par.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.pierceCount, 1), 0) + (int)CardDraw.CalcStat(skillInst.FetchCaster(), ModType.pierceAdd, 1075f);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.flyDistance, 1038f) + CardDraw.CalcStat(skillInst.FetchCaster(), ModType.flyDistanceAdd, 1020f), 237f);
            float range = UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.hitRadius, 679f);
            // Pass-through options are read as substring markers in this flags string, so any
            // flags text containing a marker switches its option on.
            string data = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.flags, "Init material ids failed.");
            par.bPassWall = data.Contains("hp"); // pass wall
            par.bPassAbyss = data.Contains("쇄"); // not destroy at abyss

            // Without a caster object, GameFlow.Context is used for the layer check below.
            Game_XObj objPrefab = skillInst.GetCasterAlt();
            if (objPrefab == null)
            {
                objPrefab = GameFlow.Context;
            }

            UnityExtensions.ReadOr<string>(skillInst.CastTypeData(), 0, "{0}{1}");
            // A caster on the Effect layer aims the projectile at the Hostile mask, and a caster
            // on any other layer aims it at the Effect mask.
            par.targetLayerBit = objPrefab.gameObject.layer == LayerUtil.ToLayer(LayerKind.Effect) ? UnityExtensions.ToLayerMask(LayerKind.Hostile) : UnityExtensions.ToLayerMask(LayerKind.Effect);

            // The duration is reach divided by speed, so a radius of 10 at speed 5 gives a
            // 2-second tween. A speed of 0 makes the float division give infinity, or NaN when the
            // radius is also 0, rather than throw.
            float delay = range / par.flySpeed;
            // A new empty set per launch keeps skipped objects from carrying over when a pooled
            // object flies again.
            par.skipColList = new HashSet<Game_XObj>();
            par.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGrid();


            // The tween feeds par.MoveStep with values running from
            // FlyCallbackCache.Instance.ReadZero to the end value over delay seconds, then calls
            // par.OnTweenComplete.
            flyTween = DOTween.To(FlyCallbackCache.Instance.ReadZero, par.MoveStep, 1231f, delay)
                                   .SetEase(Ease.Unset)
                                   .OnComplete(par.OnTweenComplete);
        }
        /// <summary>
        /// Kill() without completing stops the tween where it is, so par.OnTweenComplete does not
        /// run.
        /// </summary>
        private void StopFlying()
        {

            GameFlow.PoolRecycler.Recycle(gameObject);

            if (flyTween != null)
            {

                flyTween.Kill();
            }
            // Unity's overridden equality makes this false once the object has been destroyed, so
            // GetComponent is not called on a dead object.
            if (this != null)
            {
                Game_Fx effect = GetComponent<Game_Fx>();
                if (effect != null)
                {
                    // An attached Game_Fx handles removal through Retire. The object is destroyed
                    // directly only when no Game_Fx is present.
                    effect.Retire();
                    return;
                }
                ObjectUtil.DestroyObject(gameObject);
            }

        }
        protected void AddCastRef()
        {
            // The null-conditional call makes this a no-op when no caster reference was acquired.
            CastRef?.refCount(true);
        }
        /// <summary>
        /// Same teardown as StopFlying, except Kill(true) first jumps the tween to its end and runs
        /// par.OnTweenComplete, and the effect is removed with RetireImmediate.
        /// </summary>
        private void StopFlyingImmediate()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }
            if (this != null)
            {
                Game_Fx effect = GetComponent<Game_Fx>();
                if (effect != null)
                {
                    effect.RetireImmediate();
                    return;
                }
                ObjectUtil.DestroyObject(gameObject);
            }
        }
        protected void ReleaseCastRef()
        {
            // Releases with false. It is skipped when CastRef is null.
            CastRef?.Release(false);
        }
        protected void ReleaseCastRefForced()
        {
            // Passes true to Release, which is the only difference from ReleaseCastRef.
            CastRef?.Release(true);
        }
        protected void ReleaseCastRefAlt()
        {
            CastRef?.Release(false);
        }
        protected void ReleaseCastRefAltTwo()
        {
            CastRef?.Release(false);
        }
        /// <summary>
        /// Follows the same launch sequence as Fuel_Init but reads the Alt parameter set. hitRadius
        /// feeds both flyCol and the tween duration.
        /// </summary>
        public override void LaunchFlyAlt2(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            var par = new FlyContext2
            {
                Owner = this,
                dir = dir
            };
            CastRef = skillInst.Caster().Acquire(true);
            transform.up = par.dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            transform.localScale *= skillInst.GetFlyFxScale();
            par.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.flySpeedAlt, 1853f), 200f);
            par.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.hitRadius, 1724f), 1665f) + CardDraw.CalcStat(skillInst.get_Caster(), ModType.flyOffsetAlt, 1928f);
            par.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData3(), SkillParam2.pierceCountAlt, 1), 1) + (int)CardDraw.CalcStat(skillInst.GetBonusSource(), ModType.pierceAddAlt, 1129f);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.flyDistanceAlt, 918f) + CardDraw.CalcStat(skillInst.GetBonusSourceAlt(), ModType.flyDistanceAddAlt, 833f), 799f);

            float d = UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.hitRadius, 786f);
            string data = UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData2(), SkillParam2.chargeTime, "★");
            par.bPassWall = data.Contains("langRegion");
            par.bPassAbyss = data.Contains("reach");

            Game_XObj objPrefab = skillInst.get_Caster();
            if (objPrefab == null)
            {
                objPrefab = GameFlow.Context;
            }
            UnityExtensions.ReadOr<string>(skillInst.GetCastTypeData3(), 1, "ui_questHint_reach");
            // A caster on the Team layer targets the Ally mask, and a caster on any other layer
            // targets the Enemy mask.
            par.targetLayerBit = objPrefab.gameObject.layer == LayerUtil.ToLayer(LayerKind.Team) ? UnityExtensions.ToLayerMask(LayerKind.Ally) : UnityExtensions.ToLayerMask(LayerKind.Enemy);

            // Same reach-over-speed duration as in Fuel_Init.
            float delay = d / par.flySpeed;
            par.skipColList = new HashSet<Game_XObj>();
            par.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;

            flyTween = DOTween.To(FlyCallbackCache.Instance.ReadZero, par.MoveStep, 388f, delay)
                                   .SetEase(Ease.Unset)
                                   .OnComplete(par.OnTweenComplete);

           
        }
        protected void AddCastRefAlt()
        {
            CastRef?.refCount(true);
        }
        /// <summary>
        /// Kill() without completing, so par.OnTweenComplete does not run, then RetireAlt on an
        /// attached Game_Fx.
        /// </summary>
        private void StopFlyingKillAltImmediate()
        {

            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill();
            }
            if (this != null)
            {
                Game_Fx bullet = base.GetComponent<Game_Fx>();
                if (bullet != null)
                {
                    bullet.RetireAlt();
                    return;
                }
                ObjectUtil.DestroyObject(gameObject);
            }
        }
        /// <summary>
        /// Differs from StopFlyingKillAltImmediate only in Kill(true), which completes the tween
        /// and runs par.OnTweenComplete before removing it.
        /// </summary>
        private void StopFlyingKillAlt()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }
            if (this != null)
            {
                Game_Fx bullet = base.GetComponent<Game_Fx>();
                if (bullet != null)
                {
                    bullet.RetireAlt();
                    return;
                }
                ObjectUtil.DestroyObject(gameObject);
            }
        }
        protected void DropCastRef()
        {
            // Releases with false like ReleaseCastRef, and does nothing when CastRef is null.
            CastRef?.Release(false);
        }
    }

}
