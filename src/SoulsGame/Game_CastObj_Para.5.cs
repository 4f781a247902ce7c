/*
 * Launches a pooled projectile along a tweened flight and releases it afterwards. Each of the four
 * launch methods builds its own FlightState with a target, hit radius, direction and layer mask,
 * then starts a linear DOTween whose setter and completion callback are methods on that state.
 * Per-instance fields hold the caster handle and the running tween, and each launch overwrites
 * them. The two release methods recycle the object, kill the stored tween and then let an attached
 * Game_Fx finish or abort it, destroying the object only when no Game_Fx is present.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Para : Game_CastObj
    {
        public override void LaunchArc(Game_XSkill_Inst SkillCaster, Vector3 target)
        {
            // Each launch creates its own FlightState, so the setter and completion callback below
            // see only this flight's values, even when several projectiles fly at once.
            Game_CastObj_Para.FlightState state = new Game_CastObj_Para.FlightState();
            state.owner = this;
            state.targetPos = target;
            // cachedHandle is a single field, so launching again on the same object replaces the
            // handle taken here.
            cachedHandle = SkillCaster.Caster().AcquireRef(true);
            // The hit radius is the sum of the skill's modded value and the stat computed for the
            // caster; the float passed to each call is its fallback argument.
            state.hitRadius = UnityExtensions.GetModValue<SkillStat>(SkillCaster.GetData(), SkillStat.triggerPeriod, 897f) + StatCalculator.CalcStat(SkillCaster.get_Caster(), BuffStat.radius, 215f);
            float spread = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(SkillCaster.GetData3(), SkillStat.resistCrush, 686f) + StatCalculator.CalcStat(SkillCaster.Caster(), BuffStat.zoc, 1546f), 1849f);
            state.startPos = base.transform.position;
            // The landing point is pushed sideways by an offset built from Vector3.right,
            // multiplied by a factor computed from spread, so spread changes where the shot lands.
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(367f)) * UnityExtensions.ScaleVector(1917f, spread);
            Vector3 direction = state.targetPos - state.startPos;
            // z is overwritten with a constant before normalizing, so dir keeps only the planar
            // direction plus that fixed lift; with a planar difference of (3, 4) and z set to k,
            // dir becomes (3, 4, k) / sqrt(25 + k²).
            direction.z = 17f;
            state.dir = direction.normalized;
            Game_XObj caster = SkillCaster.rCaster;
            // When the skill has no caster object, GameFlow.Context takes its place, so the layer
            // test below still has a GameObject to read.
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            // The mask depends only on whether the caster sits on one particular layer, and either
            // branch yields a mask for a single layer kind.
            state.targetLayerBit = caster.gameObject.layer == LayerUtil.ToLayer(LayerKind.None) ? UnityExtensions.ToLayerMask(LayerKind.enemy) : UnityExtensions.ToLayerMask(LayerKind.water);
            // The getter delegate is created once, cached in TweenCache.CachedGetter and reused by
            // every launch. The tween runs linearly from the getter's value to the end value over
            // _flyTime, feeds each step to MoveAlongArc and calls ResolveHits once at the end; it
            // is stored in flyTween so the release methods can kill it.
            flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 464f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
        }

        private void CompleteAndRelease()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                // Passing true makes DOTween complete the tween before killing it, which also runs
                // its OnComplete callback.
                flyTween.Kill(true);
            }
            // Unity's overloaded equality treats a destroyed object as null, so this check skips
            // the cleanup once the component has been destroyed.
            if (this != null)
            {
                Game_Fx component = base.GetComponent<Game_Fx>();
                if (component != null)
                {
                    component.Finish();
                    // Returning here leaves the GameObject to Game_Fx.Finish instead of destroying
                    // it directly.
                    return;
                }
                ObjectUtil.DestroyObject(base.gameObject);
            }
        }

        /// <summary>
        /// Follows the same steps as LaunchArc, but takes the handle and the caster for the layer
        /// test from GetSource.
        /// </summary>
        public override void LaunchArcRetained(Game_XSkill_Inst SkillCaster, Vector3 target)
        {
            Game_CastObj_Para.FlightState state = new Game_CastObj_Para.FlightState();
            state.owner = this;
            state.targetPos = target;
            cachedHandle = SkillCaster.GetSource().refCount(true);
            state.hitRadius = UnityExtensions.GetModValue<SkillStat>(SkillCaster.GetData2(), SkillStat.hitRadius, 482f) + StatCalculator.CalcStat(SkillCaster.Caster(), BuffStat.area, 532f);
            float spread = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(SkillCaster.RawData(), SkillStat.flyRange, 1720f) + StatCalculator.CalcStat(SkillCaster.GetSource(), BuffStat.distance, 1527f), 695f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(480f)) * UnityExtensions.ScaleVector(443f, spread);
            Vector3 direction = state.targetPos - state.startPos;
            direction.z = 690f;
            state.dir = direction.normalized;
            Game_XObj caster = SkillCaster.GetSource();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            state.targetLayerBit = caster.gameObject.layer == LayerUtil.ToLayer(LayerKind.None) ? UnityExtensions.ToLayerMask(LayerKind.wall) : UnityExtensions.ToLayerMask(LayerKind.ground);
            flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 875f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
        }

        /// <summary>
        /// Follows the same steps as LaunchArc, reading its stats from rData and GetData and
        /// choosing the mask from get_Caster's layer.
        /// </summary>
        public override void LaunchArcFromCaster(Game_XSkill_Inst SkillCaster, Vector3 target)
        {
            Game_CastObj_Para.FlightState state = new Game_CastObj_Para.FlightState();
            state.owner = this;
            state.targetPos = target;
            cachedHandle = SkillCaster.GetSource().refCount(true);
            state.hitRadius = UnityExtensions.GetModValue<SkillStat>(SkillCaster.rData, SkillStat.cd, 1087f) + StatCalculator.CalcStat(SkillCaster.FetchCaster(), BuffStat.range, 668f);
            float spread = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(SkillCaster.GetData(), SkillStat.flyDistance, 1381f) + StatCalculator.CalcStat(SkillCaster.rCaster, BuffStat.spread, 556f), 1371f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1789f)) * UnityExtensions.ScaleVector(71f, spread);
            Vector3 direction = state.targetPos - state.startPos;
            direction.z = 1632f;
            state.dir = direction.normalized;
            Game_XObj caster = SkillCaster.get_Caster();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            state.targetLayerBit = caster.gameObject.layer == LayerUtil.ToLayer(LayerKind.player) ? UnityExtensions.ToLayerMask(LayerKind.hitbox) : UnityExtensions.ToLayerMask(LayerKind.ui);
            flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 866f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
        }

        /// <summary>
        /// Follows the same steps as LaunchArc, but the object tested for the layer mask comes from
        /// GetTargetObj.
        /// </summary>
        public override void LaunchArcRanged(Game_XSkill_Inst SkillCaster, Vector3 target)
        {
            Game_CastObj_Para.FlightState state = new Game_CastObj_Para.FlightState();
            state.owner = this;
            state.targetPos = target;
            // Here the handle comes from Release(false) on the caster, not from an acquire or
            // refCount call.
            cachedHandle = SkillCaster.get_Caster().Release(false);
            state.hitRadius = UnityExtensions.GetModValue<SkillStat>(SkillCaster.GetData3(), SkillStat.rangeMin, 1009f) + StatCalculator.CalcStat(SkillCaster.GetCaster(), BuffStat.size, 344f);
            float spread = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillStat>(SkillCaster.get_Data(), SkillStat.reach, 504f) + StatCalculator.CalcStat(SkillCaster.get_Caster(), BuffStat.length, 1697f), 164f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(702f)) * UnityExtensions.ScaleVector(61f, spread);
            Vector3 direction = state.targetPos - state.startPos;
            direction.z = 699f;
            state.dir = direction.normalized;
            Game_XObj caster = SkillCaster.GetTargetObj();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            state.targetLayerBit = caster.gameObject.layer == LayerUtil.ToLayer(LayerKind.Team) ? UnityExtensions.ToLayerMask(LayerKind.projectile) : UnityExtensions.ToLayerMask(LayerKind.ui);
            flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 1499f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
        }

        /// <summary>
        /// Mirrors CompleteAndRelease, except that the tween is stopped where it is and the effect
        /// is aborted rather than finished.
        /// </summary>
        private void AbortAndRelease()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                // With false, DOTween kills the tween without completing it, so ResolveHits does
                // not run.
                flyTween.Kill(false);
            }
            if (this != null)
            {
                Game_Fx component = base.GetComponent<Game_Fx>();
                if (component != null)
                {
                    component.Abort();
                    // Returning here leaves the GameObject to Game_Fx.Abort instead of destroying
                    // it directly.
                    return;
                }
                ObjectUtil.DestroyObject(base.gameObject);
            }
        }
    }
}
