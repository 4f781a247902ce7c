/*
 * Launches a pooled projectile that flies along a tween-driven arc and then resolves hits, and
 * tears it down again. Each Launch method builds a per-flight state object (CardCastState for
 * cards, FlightState for skills), sizes its hit radius from card or skill stats, shifts the aim
 * point, picks a target layer bit, and starts a DOTween tween whose setter moves the state and
 * whose completion calls its hit resolution. The flight shares two fields with the teardown
 * methods: cachedHandle, set at launch and later passed to Acquire or Release, and flyTween, which
 * the Release/Despawn methods kill before finishing or recycling the effect.
 */
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Para : Game_CastObj
    {
        /// <summary>
        /// Card launch: the state object is reachable only through the tween delegates created at
        /// the end, so it lives exactly as long as the tween does.
        /// </summary>
        public override void LaunchFromCard(Save_Card card, Vector3 target)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = target;
            // The handle stored here is what StopFlight and ResetFlight act on later; each launch
            // overwrites any earlier one.
            cachedHandle = GameFlow.Context.refCount(true);
            // Runs before the stat reads below, which take the same card.
            card._cardSkill.PrepareLevel(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.atkTimes, 1243f);
            float offset = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.manaCost, 1061f), 1748f);
            state.startPos = base.transform.position;
            // The aim point is displaced along a direction derived from Vector3.right, with the
            // length scaled by the stat-based offset, so the projectile does not land exactly on
            // the given target.
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1016f)) * UnityExtensions.ScaleVector(1150f, offset);
            Vector3 delta = state.targetPos - state.startPos;
            // The z component is replaced by a fixed value before normalizing, so dir keeps only
            // the x/y heading of the real difference; for example a difference of (3,0,?) with z
            // forced to 4 normalizes to (0.6,0,0.8).
            delta.z = 1080f;
            state.dir = delta.normalized;
            // Reads entry 1 of the skill arguments, falling back to the literal default when it is
            // not available; the substring test on it then selects which layer the hit check
            // targets.
            string text = UnityExtensions.ReadOr<string>(card._cardSkill.GetSkillArgs(), 1, "Ⅵ");
            state.targetLayerBit = text.Contains("def/hit/") ? UnityExtensions.ToLayerBit(LayerKind.pet_1) : UnityExtensions.ToLayerBit(LayerKind.Effect);
            // Tweens a float from the cached zero getter to the end value over _flyTime; each
            // update feeds MoveAlongArcAlt, and ResolveHitsAlt runs once when the tween completes.
            flyTween = DOTween.To(TweenCache.Instance.GetZeroAlt, state.MoveAlongArcAlt, 1858f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// The null-conditional call makes this a no-op when no handle was cached.
        /// </summary>
        private void StopFlight()
        {
            cachedHandle?.Acquire(false);
        }

        public override void LaunchFromSkill2(Game_XSkill_Inst skill, Vector3 target)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = target;
            cachedHandle = skill.GetSource().Acquire(false);
            // The hit radius adds a skill modifier to a stat taken from the caster, so both the
            // skill data and the caster affect the area.
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.range, 1280f) + CardDraw.CalcStat(skill.Caster(), ModType.offense, 981f);
            float offset = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.hitMiniRadii, 1212f) + CardDraw.CalcStat(skill.GetCasterAlt(), ModType.resistPoison, 584f), 1829f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1088f)) * UnityExtensions.ScaleVector(415f, offset);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 906f;
            state.dir = delta.normalized;
            Game_XObj game_XObj = skill.FetchCaster();
            // Without a caster the global context object stands in, so the layer test below always
            // has a GameObject to read.
            if (game_XObj == null)
            {
                game_XObj = GameFlow.Context;
            }
            // The caster's own layer decides which target layer the hits look for.
            state.targetLayerBit = (game_XObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.water)) ? UnityExtensions.ToLayerBit(LayerKind.pet_0) : UnityExtensions.ToLayerBit(LayerKind.ray);
            flyTween = DOTween.To(TweenCache.Instance.GetZero, state.MoveAlongArc, 441f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHits);
        }

        public override void LaunchFromCardVariant(Save_Card card, Vector3 target)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = target;
            cachedHandle = GameFlow.Context.Acquire(true);
            card._cardSkill.ApplyLevel(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.playTime, 1608f);
            float offset = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.manaCost, 594f), 363f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1875f)) * UnityExtensions.ScaleVector(316f, offset);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 190f;
            state.dir = delta.normalized;
            string text = UnityExtensions.ReadOr<string>(card._cardSkill.GetEffectArgs(), 0, "\n");
            state.targetLayerBit = text.Contains("wave") ? UnityExtensions.ToLayerBit(LayerKind.pet_2) : UnityExtensions.ToLayerBit(LayerKind.scene);
            // Ease.Unset makes DOTween fall back to its configured default ease instead of the
            // linear ease used by the other card launch.
            flyTween = DOTween.To(TweenCache.Instance.GetZeroAlt, state.MoveAlongArcAlt, 574f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Full teardown: hands the object to the pool recycler, ends the tween and then finishes
        /// the effect.
        /// </summary>
        private void ReleaseFlight()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                // Kill(true) completes the tween before killing it, so its OnComplete callback
                // runs and hits are still resolved.
                flyTween.Kill(true);
            }
            // Unity's overloaded comparison makes this false once the object has been destroyed,
            // so the component lookup runs only on a live object.
            if (this != null)
            {
                Game_Fx game_Fx = GetComponent<Game_Fx>();
                if (game_Fx != null)
                {
                    game_Fx.Complete();
                }
                else
                {
                    // With no effect component, the GameObject is recycled directly.
                    ObjectUtil.Recycle(base.gameObject);
                }
            }
        }

        /// <summary>
        /// Same sequence as ReleaseFlight, but the tween is killed without completing and the
        /// effect is stopped rather than completed.
        /// </summary>
        private void DespawnFlight()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                // Kill(false) skips OnComplete, so a flight torn down here never resolves its
                // hits.
                flyTween.Kill(false);
            }
            if (this != null)
            {
                Game_Fx game_Fx = GetComponent<Game_Fx>();
                if (game_Fx != null)
                {
                    game_Fx.Stop();
                }
                else
                {
                    ObjectUtil.Recycle(base.gameObject);
                }
            }
        }

        public override void LaunchFromSkillVariant(Game_XSkill_Inst skill, Vector3 target)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = target;
            // The cached handle comes from Release on the skill's source, unlike the Acquire call
            // used in LaunchFromSkill2.
            cachedHandle = skill.GetSourceAlt().Release(false);
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.zoc, 1508f) + CardDraw.CalcStat(skill.GetCaster(), ModType.vampire, 250f);
            float offset = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.lensMiniRadii, 483f) + CardDraw.CalcStat(skill.GetCaster2(), ModType.resistCrush, 1964f), 208f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1780f)) * UnityExtensions.ScaleVector(1697f, offset);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 1499f;
            state.dir = delta.normalized;
            Game_XObj game_XObj = skill.GetCaster();
            if (game_XObj == null)
            {
                game_XObj = GameFlow.Context;
            }
            state.targetLayerBit = (game_XObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.ray)) ? UnityExtensions.ToLayerBit(LayerKind.gem) : UnityExtensions.ToLayerBit(LayerKind.Team);
            flyTween = DOTween.To(TweenCache.Instance.GetZero, state.MoveAlongArc, 1812f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHits);
        }

        public override void LaunchFromCard2(Save_Card card, Vector3 target)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = target;
            cachedHandle = GameFlow.Context.Release(true);
            card._cardSkill.ApplyLevel(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.manaCost, 228f);
            float offset = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.aimError, 1478f), 1014f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(279f)) * UnityExtensions.ScaleVector(1232f, offset);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 447f;
            state.dir = delta.normalized;
            string text = UnityExtensions.ReadOr<string>(card._cardSkill.GetHitArgs(), 0, "treasure");
            state.targetLayerBit = text.Contains("pfb/env/") ? UnityExtensions.ToLayerBit(LayerKind.mark) : UnityExtensions.ToLayerBit(LayerKind.Effect);
            flyTween = DOTween.To(TweenCache.Instance.GetZeroAlt, state.MoveAlongArcAlt, 376f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Like DespawnFlight, the tween is killed without firing its completion; only the effect
        /// call differs, using Finish.
        /// </summary>
        private void ReleaseFlight2()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(false);
            }
            if (this != null)
            {
                Game_Fx game_Fx = GetComponent<Game_Fx>();
                if (game_Fx != null)
                {
                    game_Fx.Finish();
                }
                else
                {
                    ObjectUtil.Recycle(base.gameObject);
                }
            }
        }

        /// <summary>
        /// Releases the handle cached at launch, if any; nothing else about the flight is reset.
        /// </summary>
        private void ResetFlight()
        {
            cachedHandle?.Release(false);
        }
    }
}
