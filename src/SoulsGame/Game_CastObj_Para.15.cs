/*
 * Launches pooled cast projectiles for cards and skills, and tears them down afterwards. Each
 * Launch method builds a fresh per-flight state object, takes a handle into cachedHandle, derives
 * a hit radius and a sideways offset for the aim point, and picks a target layer mask. It then
 * starts a DOTween tween over _flyTime that feeds the state's arc setter and resolves hits on
 * completion. ResetHitState releases the stored handle. StopAndDestroy kills the tween and hands
 * the object back to a pool or destroys it.
 */
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Para : Game_CastObj
    {
        /// <summary>
        /// Card variant for the end level: the card's skill is set to its current level before any
        /// stat is read, so the CalcStat calls below see that level's values.
        /// </summary>
        public override void LaunchEndProjectile(Save_Card card, Vector3 targetPos)
        {
            var state = new CardCastState();
            state.owner = this;
            state.targetPos = targetPos;
            // Overwrites cachedHandle; ResetHitState later releases whatever handle is stored
            // here.
            cachedHandle = GameFlow.Context.refCount(true);
            card._cardSkill.SetupEndLevel(card._lv);
            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.manaCost, 1313f);
            // The offset scales how far the aim point is shifted sideways from the requested
            // target.
            float offset = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.atkTimes, 252f), 975f);
            state.startPos = transform.position;
            // Shifts the target along a right-based direction scaled by the offset, so the
            // projectile lands beside the clicked point rather than on it.
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(787f)) * GameUtil.ScaleVector(1115f, offset);
            Vector3 delta = state.targetPos - state.startPos;
            // The z component is replaced before normalizing, so dir carries that fixed depth and
            // not the real z difference between start and target.
            delta.z = 461f;
            state.dir = delta.normalized;
            // Reads the first end parameter, passing "end" as the default, and uses its text to
            // choose which layer the hits are tested against.
            string path = GameUtil.ReadOr<string>(card._cardSkill.GetEndParams(), 0, "end");
            state.targetLayerBit = path.Contains("tex/cards/")
                ? GameUtil.ToLayerBit((LayerKind)(-82))
                : GameUtil.ToLayerBit(LayerKind.water);
            // The getter delegate is created once and cached on TweenCache, so later launches
            // reuse it instead of allocating. Each tween step passes the interpolated value to
            // MoveAlongArcAlt. ResolveHitsAlt runs when the flight ends.
            flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt),
                    state.MoveAlongArcAlt, 1707f, _flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Collect variant: same flow as the end launch, but it takes a handle through AcquireRef
        /// and reads the collect-level stats and cast types.
        /// </summary>
        public override void LaunchCollectProjectile(Save_Card card, Vector3 targetPos)
        {
            var state = new CardCastState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = GameFlow.Context.AcquireRef(true);
            card._cardSkill.SetupCollectLevel(card._lv);
            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.manaCost, 1685f);
            float offset = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.hitRadius, 1141f), 1509f);
            state.startPos = transform.position;
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(231f)) * GameUtil.ScaleVector(1225f, offset);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 830f;
            state.dir = delta.normalized;
            // The default "ui_nodeCollect" is passed in case the cast-type list gives no entry at
            // index 0.
            string path = GameUtil.ReadOr<string>(card._cardSkill.GetCastTypes2(), 0, "ui_nodeCollect");
            state.targetLayerBit = path.Contains("")
                ? GameUtil.ToLayerBit((LayerKind)(-106))
                : GameUtil.ToLayerBit(LayerKind.ui);
            flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt),
                    state.MoveAlongArcAlt, 372f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Skill variant: it uses FlightState and the non-Alt getter, setter and hit callback. Its
        /// stats come from the skill's data and buffs rather than from a card.
        /// </summary>
        public override void LaunchSkillProjectile(Game_XSkill_Inst skill, Vector3 targetPos)
        {
            var state = new FlightState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = skill.Caster.Release(true);
            // The hit radius is the sum of the skill modifier and the buff-derived stat.
            state.hitRadius = GameUtil.GetModValue<SkillStat>(skill.GetData2(), SkillStat.trigger, 955f)
                              + StatCalculator.CalcStat(skill.GetBuffs(), (BuffStat)(-22), 956f);
            float offset = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.GetData(), (SkillStat)69, 1683f)
                                            + StatCalculator.CalcStat(skill.rCaster, (BuffStat)(-6), 883f), 112f);
            state.startPos = transform.position;
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1525f)) * GameUtil.ScaleVector(1632f, offset);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 295f;
            state.dir = delta.normalized;
            // Falls back to the shared context object when the skill reports no caster, so the
            // layer check below always has an object to read.
            Game_XObj target = skill.FetchCaster();
            if (target == null)
            {
                target = GameFlow.Context;
            }
            // Compares the caster's own GameObject layer to choose the mask that hits are resolved
            // against.
            state.targetLayerBit = target.gameObject.layer == LayerUtil.LayerIndexOf((LayerKind)6)
                ? GameUtil.ToLayerBit((LayerKind)(-116))
                : GameUtil.ToLayerBit(LayerKind.Effect);
            flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = TweenCache.Instance.GetZero),
                    state.MoveAlongArc, 371f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(state.ResolveHits);
        }

        /// <summary>
        /// Releases the stored handle if one was taken; the null-conditional makes this a no-op
        /// before any launch.
        /// </summary>
        private void ResetHitState()
        {
            cachedHandle?.Release(true);
        }

        private void StopAndDestroy()
        {
            // The object is handed to the pool recycler first, before the tween is stopped.
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                // Kill(true) completes the tween before killing it, so its OnComplete hit
                // resolution can still run here.
                flyTween.Kill(true);
            }
            // Unity's overloaded equality makes this false once the component has been destroyed,
            // which prevents GetComponent on a dead object.
            if (this != null)
            {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    // Objects carrying a Game_Fx are recycled through it and are not destroyed.
                    fx.Recycle();
                    return;
                }
                ObjectUtil.DestroyObject(gameObject);
            }
        }

        /// <summary>
        /// Kill variant: same sequence as the other card launches, using the kill-level setup and
        /// the kill parameters.
        /// </summary>
        public override void LaunchKillProjectile(Save_Card card, Vector3 targetPos)
        {
            var state = new CardCastState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = GameFlow.Context.AcquireRef(true);
            card._cardSkill.SetupKillLevel(card._lv);
            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.hitRadius, 989f);
            float offset = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.atkCd, 547f), 872f);
            state.startPos = transform.position;
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1454f)) * GameUtil.ScaleVector(1870f, offset);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 146f;
            state.dir = delta.normalized;
            string path = GameUtil.ReadOr<string>(card._cardSkill.GetKillParams(), 0, "kill");
            state.targetLayerBit = path.Contains("")
                ? GameUtil.ToLayerBit((LayerKind)(-90))
                : GameUtil.ToLayerBit(LayerKind.None);
            flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt),
                    state.MoveAlongArcAlt, 753f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Lock variant: unlike the other card launches, it reads entry 1 of the lock parameters,
        /// with "lock" as the default.
        /// </summary>
        public override void LaunchLockProjectile(Save_Card card, Vector3 targetPos)
        {
            var state = new CardCastState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = GameFlow.Context.refCount(true);
            card._cardSkill.SetupLockLevel(card._lv);
            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.playTime, 495f);
            float offset = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.flySpeed, 155f), 218f);
            state.startPos = transform.position;
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(188f)) * GameUtil.ScaleVector(740f, offset);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 568f;
            state.dir = delta.normalized;
            string path = GameUtil.ReadOr<string>(card._cardSkill.GetLockParams(), 1, "lock");
            state.targetLayerBit = path.Contains("——")
                ? GameUtil.ToLayerBit((LayerKind)70)
                : GameUtil.ToLayerBit(LayerKind.ui);
            // Uses Ease.Unset, which falls back to DOTween's configured default ease. Only the end
            // launch forces Linear.
            flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt),
                    state.MoveAlongArcAlt, 416f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(state.ResolveHitsAlt);
        }
    }
}
