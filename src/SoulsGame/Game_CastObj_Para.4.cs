/*
 * Launches projectiles from this cast object in five variants: three driven by a skill instance
 * and two by a saved card. Each call builds a fresh state object and fills in its owner, start
 * point, offset target, a hit radius read from stats and a layer mask. It then starts a DOTween
 * float tween over _flyTime. The tween's setter steps that state along its path, and its
 * completion callback resolves hits. The state is reached only through those delegates, so
 * overlapping launches keep separate state, while each new launch overwrites the flyTween and
 * cachedHandle fields.
 */
namespace SoulsGame
{
    using DG.Tweening;
    using DG.Tweening.Core;
    using UnityEngine;

    public partial class Game_CastObj_Para : Game_CastObj
    {
        /// <summary>
        /// Skill variant: hit radius and spread come from modified skill stats plus caster buff
        /// stats, and the hit mask depends on whether the skill target sits on the player layer.
        /// </summary>
        public override void LaunchSkillProjectile(Game_XSkill_Inst skill, Vector3 targetPos)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = skill.GetCasterAlt().CreateHandle(true);
            // Hit radius is the skill's modified stat plus the source object's buff bonus, each
            // read with its own fallback argument.
            state.hitRadius = GameUtil.GetModValue<SkillStat>(skill.GetData2(), SkillStat.range, 1690f) + StatCalculator.CalcStat(skill.GetSourceObj(), BuffStat.rangeBonus, 1812f);
            float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.GetData(), SkillStat.speed, 1550f) + StatCalculator.CalcStat(skill.GetCaster2(), BuffStat.parryBreak, 1341f), 824f);
            state.startPos = base.transform.position;
            // The requested target is shifted along a direction built from Vector3.right, scaled
            // by a factor that takes spread. The shifted point is what the direction and the
            // flight use from here on.
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(381f)) * GameUtil.ScaleVector(1001f, spread);
            Vector3 delta = state.targetPos - state.startPos;
            // Overwriting z before normalizing means dir's z comes from this constant rather than
            // the height difference between start and target. Since dir has unit length in 3D, its
            // x and y shrink as this constant grows relative to the planar distance.
            delta.z = 1762f;
            state.dir = delta.normalized;
            Game_XObj target = skill.GetTargetObj();
            // Without this fallback, the layer test below would dereference a null target.
            if (target == null)
            {
                target = GameFlow.Context;
            }
            // A target on the player layer makes hits test against the enemy mask; any other layer
            // falls back to the scene mask.
            state.targetLayerBit = target.gameObject.layer == LayerUtil.GetLayer(LayerKind.player) ? GameUtil.ToMask(LayerKind.enemy) : GameUtil.ToMask(LayerKind.scene);
            // The getter delegate is created once and kept in a static cache field via ??, so
            // later launches reuse it. Ease.Unset defers to DOTween's default ease, unlike the
            // Linear ease in the other variants. ResolveHits runs only if the tween completes;
            // killing flyTween first skips it.
            flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 142f, _flyTime).SetEase(Ease.Unset).OnComplete(new TweenCallback(state.ResolveHits));
        }

        public override void LaunchSkillProjectileAlt(Game_XSkill_Inst skill, Vector3 targetPos)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = skill.GetCaster2().refCount(false);
            state.hitRadius = GameUtil.GetModValue<SkillStat>(skill.GetData(), SkillStat.zoc, 1904f) + StatCalculator.CalcStat(skill.GetHolder(), BuffStat.radiusBonus, 44f);
            float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.GetData2(), SkillStat.angle, 229f) + StatCalculator.CalcStat(skill.Caster, BuffStat.speedBonus, 335f), 1365f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(575f)) * GameUtil.ScaleVector(978f, spread);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 520f;
            state.dir = delta.normalized;
            // The layer test uses skill.rCaster, not the skill's target object.
            Game_XObj target = skill.rCaster;
            if (target == null)
            {
                target = GameFlow.Context;
            }
            // Here a player-layer target selects the obstacle mask instead of the enemy mask.
            state.targetLayerBit = target.gameObject.layer == LayerUtil.GetLayer(LayerKind.player) ? GameUtil.ToMask(LayerKind.obstacle) : GameUtil.ToMask(LayerKind.scene);
            flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 1080f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
        }

        public override void LaunchSkillEffectProjectile(Game_XSkill_Inst skill, Vector3 targetPos)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = skill.Caster.Release(true);
            state.hitRadius = GameUtil.GetModValue<SkillStat>(skill.Data, SkillStat.cd, 1669f) + StatCalculator.CalcStat(skill.rCaster, BuffStat.areaBonus, 1968f);
            float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.rData, SkillStat.spread, 199f) + StatCalculator.CalcStat(skill.GetCaster2(), BuffStat.velocityBonus, 1963f), 63f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1058f)) * GameUtil.ScaleVector(653f, spread);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 1607f;
            state.dir = delta.normalized;
            Game_XObj target = skill.GetCaster2();
            if (target == null)
            {
                target = GameFlow.Context;
            }
            // The test is against the ray layer: a match selects the ground mask, otherwise the
            // Effect mask.
            state.targetLayerBit = target.gameObject.layer == LayerUtil.GetLayer(LayerKind.ray) ? GameUtil.ToMask(LayerKind.ground) : GameUtil.ToMask(LayerKind.Effect);
            flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 140f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
        }

        /// <summary>
        /// Card variant: stats are read from the saved card after its skill is set to the card's
        /// level, and the mask comes from the card skill's tags instead of a target object.
        /// </summary>
        public override void LaunchCardBuffProjectile(Save_Card card, Vector3 targetPos)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = targetPos;
            // With no skill caster available, the handle comes from GameFlow.Context.
            cachedHandle = GameFlow.Context.CreateHandle(true);
            // Runs before the card stats below are read, so keep it ahead of them.
            card._cardSkill.LoadLevel(card._lv);
            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.aimError, 83f);
            float spread = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.playTime, 46f), 1323f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(869f)) * GameUtil.ScaleVector(1424f, spread);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 1806f;
            state.dir = delta.normalized;
            string tags = GameUtil.ReadOr<string>(card._cardSkill.GetTags(), 0, "lv");
            // string.Contains is an ordinal, case-sensitive match, so only an exact BUFF substring
            // selects the ally mask; anything else gets the None mask.
            state.targetLayerBit = tags.Contains("BUFF") ? GameUtil.ToMask(LayerKind.ally) : GameUtil.ToMask(LayerKind.None);
            // Card launches use the separate CachedGetterAlt cache and the Alt setter and
            // completion methods of CardCastState.
            flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = new DOGetter<float>(TweenCache.Instance.GetZeroAlt)), new DOSetter<float>(state.MoveAlongArcAlt), 83f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHitsAlt));
        }

        public override void LaunchCardAimProjectile(Save_Card card, Vector3 targetPos)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = GameFlow.Context.CreateHandle(false);
            // This variant calls SetLevel where the buff variant calls LoadLevel; either way it
            // precedes the stat reads.
            card._cardSkill.SetLevel(card._lv);
            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.playTime, 771f);
            float spread = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.atkTimes, 955f), 765f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1896f)) * GameUtil.ScaleVector(139f, spread);
            Vector3 delta = state.targetPos - state.startPos;
            delta.z = 1897f;
            state.dir = delta.normalized;
            // If ReadOr yields its empty-string fallback, Contains finds no aimEnemy and the ray
            // mask is chosen.
            string flags = GameUtil.ReadOr<string>(card._cardSkill.GetFlags(), 0, "");
            state.targetLayerBit = flags.Contains("aimEnemy") ? GameUtil.ToMask(LayerKind.enemyBody) : GameUtil.ToMask(LayerKind.ray);
            flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = new DOGetter<float>(TweenCache.Instance.GetZeroAlt)), new DOSetter<float>(state.MoveAlongArcAlt), 1342f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHitsAlt));
        }
    }
}
