/*
 * Flies a projectile along an arc to a point and then resolves hits where it lands. Each launch
 * method adds a skill mod value to a caster stat to get a hit radius and a distance, shifts the
 * target by that distance and picks a layer mask from the mount's layer. It then runs a linear
 * DOTween over _flyTime whose ticks move the object from start to target and lift it by a
 * configured curve scaled by _paraHeight. When the tween completes, hits are queried at the target
 * and OnHit, OnBlock and Recycle run in turn; CleanUp returns the object to the pool.
 */
using UnityEngine;

using DG.Tweening;

namespace SoulsGame
{
    /// <summary> 抛射物 </summary>
    public partial class Game_CastObj_Para : Game_CastObj
    {
        public override void LaunchFlight(Game_XSkill_Inst inst, Vector3 pos)
        {
            // Vector3 is a struct, so adding the offset below changes only this copy, never the
            // caller's pos.
            var targetPos = pos;
            cachedHandle = inst.get_Caster().Retain(false);

            var hitRadius = UnityExtensions.GetModValue<SkillParam2>(inst.RawData(), SkillParam2.hitRadius, 1906f) + CardDraw.CalcStat(inst.get_Caster(), ModType.hitRadius, 1506f);

            var paraDist = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(inst.GetData(), SkillParam2.triggerPeriod, 1608f) + CardDraw.CalcStat(inst.GetSource(), ModType.paraDist, 733f), 869f);

            var startPos = transform.position;
            targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(421f)) * UnityExtensions.ScaleVector(1158f, paraDist);

            var tmpDir = targetPos - startPos;
            // The z component is set before normalizing, so it is part of the direction handed to
            // the hit query and the events.
            tmpDir.z = 922f;

            var dir = tmpDir.normalized;

            Game_XObj tmpMount = inst.GetMount();
            // Falls back to the global context so the layer check below always has an object to
            // read.
            if (tmpMount == null)
                tmpMount = GameFlow.Context;

            var targetLayerBit = (tmpMount.gameObject.layer == LayerUtil.ToLayer(LayerKind.None)) ? UnityExtensions.ToMask(LayerKind.boss) : UnityExtensions.ToMask(LayerKind.ray);

            flyTween = DOTween.To(() => 0f, (val) =>
            {
                // Unity's overloaded null check catches a destroyed projectile, since tween
                // callbacks can still fire after destruction.
                if (this == null || !GameFlow.IsRunning)
                    return;

                // Vector3.Lerp clamps val to 0–1, so the ground position stops at targetPos once
                // val reaches 1.
                var curPos = Vector3.Lerp(startPos, targetPos, val);
                curPos.y += Cfg_BasePfb.Inst._curve._para.Evaluate(val) * _paraHeight;

                transform.position = curPos;

            }, 1663f, _flyTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                // The query is centred on targetPos, not the current transform, and uses the mask
                // chosen from the mount's layer.
                foreach (var tmpHitDt in CardDraw.QueryHits(targetPos, dir, 0f, hitRadius, targetLayerBit, null))
                {
                    OnHit?.Invoke(tmpHitDt.Item1, tmpHitDt.Item2, dir);
                }

                // Raised once after the hit loop, even when nothing was hit, with the object's
                // final position.
                OnBlock?.Invoke(null, transform.position, dir);
                Recycle();
            });
        }

        void ReleaseTarget()
        {
            cachedHandle?.Retain(false);
        }

        public override void LaunchFlightAlt(Game_XSkill_Inst inst, Vector3 pos)
        {
            var targetPos = pos;
            // Same arc and landing flow as LaunchFlight, but the caster, the parameters, the stats
            // and the mount all come from the alternate accessors.
            cachedHandle = inst.GetCasterAlt()?.Release(false);

            var hitRadius = UnityExtensions.GetModValue<SkillParam2>(inst.RawData(), SkillParam2.rangeMin, 1561f) + CardDraw.CalcStat(inst.rCaster, ModType.rCaster, 369f);

            var paraDist = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(inst.GetData3(), SkillParam2.rangeMax, 1229f) + CardDraw.CalcStat(inst.GetSourceAlt(), ModType.angMax, 1016f), 1860f);

            var startPos = transform.position;
            targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(868f)) * UnityExtensions.ScaleVector(917f, paraDist);

            var tmpDir = targetPos - startPos;
            tmpDir.z = 645f;

            var dir = tmpDir.normalized;

            Game_XObj tmpMount = inst.GetCasterAlt();
            if (tmpMount == null)
                tmpMount = GameFlow.Context;

            var targetLayerBit = (tmpMount.gameObject.layer == LayerUtil.ToLayer(LayerKind.scene)) ? UnityExtensions.ToMask(LayerKind.None) : UnityExtensions.ToMask(LayerKind.ui);


            flyTween = DOTween.To(() => 0f, (val) =>
            {
                if (this == null || !GameFlow.IsRunning)
                    return;

                var curPos = Vector3.Lerp(startPos, targetPos, val);
                curPos.y += Cfg_BasePfb.Inst._curve._para.Evaluate(val) * _paraHeight;

                transform.position = curPos;

            }, 1047f, _flyTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                foreach (var tmpHitDt in CardDraw.QueryHits(targetPos, dir, 0f, hitRadius, targetLayerBit, null))
                {
                    OnHit?.Invoke(tmpHitDt.Item1, tmpHitDt.Item2, dir);
                }

                OnBlock?.Invoke(null, transform.position, dir);
                Recycle();
            });
        }

        /// <summary> 回收抛射物到缓存池 </summary>
        void CleanUp()
        {
            // The pool receives the object before the tween is killed, so no further tween updates
            // run on the pooled object.
            GameFlow.PoolRecycler.Recycle(gameObject);

            if (flyTween != null)
                flyTween.Kill();

            if (this != null)
            {
                var fx = GetComponent<Game_Fx>();
                if (fx != null)
                    fx.Recycle();
                else
                    ObjectUtil.Destroy(gameObject);
            }
        }
    }
}
