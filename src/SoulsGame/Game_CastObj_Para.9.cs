/*
 * Launches a projectile that travels along an arc and resolves hits when it lands, then tears the
 * object down. Each cast method builds its own per-flight state object holding the start point,
 * the shifted landing point, a normalized direction, a hit radius and a target layer mask. It then
 * drives a DOTween float tween for _flyTime: the setter moves the state along the arc, and the
 * completion callback resolves hits. Every cast overwrites the shared cachedHandle and flyTween
 * fields, so the teardown methods act only on the latest flight.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System;
using DG.Tweening;
using DG.Tweening.Core;

namespace SoulsGame
{
    //抛射类型
    public partial class Game_CastObj_Para : Game_CastObj
    {
        /// <summary>
        /// Skill cast: reads range and height modifiers from the skill data and the caster's stats,
        /// and offsets the landing point by the resulting radius.
        /// </summary>
        public override void Cast(Game_XSkill_Inst xsi, Vector3 targetPos)
        {
            // A new state per call keeps overlapping flights from sharing positions or masks.
            var state = new FlightState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = xsi.GetHost().Release(false);
            // The hit radius is the skill's modifier plus the caster's range stat; it is kept
            // apart from the radius below.
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(xsi.rData, SkillParam2.range, 1944f) + CardDraw.CalcStat(xsi.GetSource(), ModType.SkillRange, 170f);
            // This radius does not change the hit area; it only scales the offset applied to the
            // target on the next lines.
            float radius = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xsi.GetData(), SkillParam2.Height, 1627f) + CardDraw.CalcStat(xsi.GetCasterAlt(), ModType.HeightOffset, 114f), 1156f);
            state.startPos = transform.position;
            // The landing point is shifted by a Vector3.right-based offset scaled with the radius,
            // so larger values move the landing point further from the requested target.
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1645f)) * UnityExtensions.ScaleVector(1273f, radius);
            Vector3 dir = state.targetPos - state.startPos;
            // The z component is overwritten before normalizing, so the direction's z is fixed and
            // does not come from the target difference.
            dir.z = 1955f;
            state.dir = dir.normalized;

            Game_XObj caster = xsi.rCaster;
            // With no caster, the layer check falls back to GameFlow.Context.
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            // The caster's own layer chooses which layer mask the hit check uses: one mask if it
            // matches the compared layer, the other if it does not.
            state.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.None) ? UnityExtensions.LayerBit(LayerKind.Enemy) : UnityExtensions.LayerBit(LayerKind.water);

            // Tweens a float from the cached getter to the end value over _flyTime; each step
            // calls MoveAlongArc, and ResolveHits runs once on completion.
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 982f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHits);
        }

        /// <summary>
        /// Effect-only variant with the same steps as Cast, but it reads its parameters from other
        /// skill fields and stats and uses a linear ease.
        /// </summary>
        public override void CastFx(Game_XSkill_Inst xsi, Vector3 targetPos)
        {
            var state = new FlightState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = xsi.GetCasterObj().Hold(false);
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(xsi.get_Data(), SkillParam2.trigger, 1546f) + CardDraw.CalcStat(xsi.GetCaster2(), ModType.RangeBonus, 4f);
            float radius = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xsi.rData, SkillParam2.buffPierce, 215f) + CardDraw.CalcStat(xsi.GetCasterObj(), ModType.randAtk, 34f), 292f);
            state.startPos = transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(194f)) * UnityExtensions.ScaleVector(1584f, radius);
            Vector3 dir = state.targetPos - state.startPos;
            dir.z = 299f;
            state.dir = dir.normalized;

            Game_XObj caster = xsi.GetCasterObj();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            state.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.Effect) ? UnityExtensions.LayerBit(LayerKind.Hero) : UnityExtensions.LayerBit(LayerKind.Monster);

            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 1206f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHits);
        }

        /// <summary>
        /// Teardown that completes the flight: in DOTween, Kill(true) finishes the tween first, so
        /// its OnComplete hit resolution still runs.
        /// </summary>
        void KillAndDestroy()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }
            // Unity's overloaded null check skips component access if this object has already been
            // destroyed.
            if (this != null)
            {
                // Pooled effects are released through Game_Fx; anything else is destroyed
                // outright.
                var fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.Free();
                }
                else
                {
                    ObjectUtil.DestroyObj(gameObject);
                }
            }
        }

        /// <summary>
        /// Teardown that aborts the flight: Kill(false) stops the tween without firing OnComplete,
        /// so no hits resolve, and the effect fades instead of being freed.
        /// </summary>
        void KillFlight()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(false);
            }
            if (this != null)
            {
                var fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.FadeBack();
                }
                else
                {
                    ObjectUtil.DestroyObj(gameObject);
                }
            }
        }

        /// <summary>
        /// Card cast: takes its stats from the saved card instead of a skill instance and uses the
        /// Alt arc and hit callbacks.
        /// </summary>
        public override void CastCardSkill(Save_Card card, Vector3 targetPos)
        {
            var state = new CardCastState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = GameFlow.Context.Hold(false);
            // The card's skill level is set before the two CalcStat reads on the same card below.
            card._cardSkill.SetLevel(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.atkCd, 1859f);
            float radius = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.manaCost, 1687f), 580f);
            state.startPos = transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1666f)) * UnityExtensions.ScaleVector(345f, radius);
            Vector3 dir = state.targetPos - state.startPos;
            dir.z = 1340f;
            state.dir = dir.normalized;

            // Reads the first cast-type entry, falling back to "elite" when it is missing.
            string castType = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 0, "elite");
            // The substring test picks the mask: "xbt" selects the Boss bit, while the fallback
            // "elite" has no "bt" and selects the ui bit.
            state.targetLayerBit = castType.Contains("bt") ? UnityExtensions.LayerBit(LayerKind.Boss) : UnityExtensions.LayerBit(LayerKind.ui);

            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 245f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Same completing teardown as KillAndDestroy: Kill(true) fires the completion callback
        /// before the object is freed or destroyed.
        /// </summary>
        void CompleteFlightAlt()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }
            if (this != null)
            {
                var fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.Free();
                }
                else
                {
                    ObjectUtil.DestroyObj(gameObject);
                }
            }
        }

        //激光
        public override void CastRay(Game_XSkill_Inst xsi, Vector3 targetPos)
        {
            // Ray cast reuses the arc flight path; only its parameter sources and the layer
            // compared differ.
            var state = new FlightState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = xsi.GetSource().Hold(false);
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(xsi.GetData(), SkillParam2.type, 231f) + CardDraw.CalcStat(xsi.get_Caster(), ModType.SkillRange, 106f);
            float radius = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xsi.rData, SkillParam2.Spread, 13f) + CardDraw.CalcStat(xsi.GetCasterAlt(), ModType.ExtraHeight, 1138f), 94f);
            state.startPos = transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(529f)) * UnityExtensions.ScaleVector(1848f, radius);
            Vector3 dir = state.targetPos - state.startPos;
            dir.z = 501f;
            state.dir = dir.normalized;

            Game_XObj caster = xsi.GetCaster();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            // A caster on the ray layer targets the Target bit; any other caster targets the
            // Effect bit.
            state.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.ray) ? UnityExtensions.LayerBit(LayerKind.Target) : UnityExtensions.LayerBit(LayerKind.Effect);

            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 1029f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHits);
        }
    }

}
