/*
 * Launches a flying cast object toward a target point and later removes it. Each Launch method
 * builds a fresh per-cast state object (CardCastState for card launches, FlightState for skill
 * launches). It fills in the start and target positions, a hit radius from card or skill stats, a
 * normalized direction and a target layer mask, and stores a handle in cachedHandle. It then
 * starts a DOTween float tween whose setter moves the object along an arc and whose completion
 * resolves hits. The running tween is kept in flyTween so FadeAndRecycle or StopAndRecycle can
 * kill it when the object goes back to the pool.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Para : Game_CastObj
    {

        /// <summary>
        /// Builds the cast from a card. The playTime stat becomes the hit radius and the range stat
        /// feeds the offset angle, with literal floats passed alongside each stat.
        /// </summary>
        public override void LaunchKill(Save_Card card, Vector3 target)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = target;
            cachedHandle = GameFlow.Context.Release(false);
            // Runs before the CalcStat calls, so they are computed after the skill's level has
            // been set from the card.
            card._cardSkill.SetLevel(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.playTime, 430f);
            float angle = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.range, 721f), 1441f);
            state.startPos = base.transform.position;
            // Shifts the aim point by an offset built from Vector3.right and the computed angle,
            // so the landing spot differs from the raw target passed in.
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1740f)) * UnityExtensions.ScaleVector(1434f, angle);
            Vector3 difDir = state.targetPos - state.startPos;
            // The depth component is overwritten with a constant before normalizing, so the
            // direction's z does not come from the two positions. After normalizing, the vector
            // has length 1.
            difDir.z = 666f;
            state.Direction = difDir.normalized;
            string layerStr = UnityExtensions.ReadOr<string>(card._cardSkill.GetKillParams(), 0, "kill");
            // If the string contains "chest1", the mask is the chest layer; otherwise it is the
            // Effect layer. The literal "kill" passed to ReadOr does not contain that token.
            state.targetLayerBit = (layerStr.Contains("chest1") ? UnityExtensions.ToLayerBit(LayerKind.chest) : UnityExtensions.ToLayerBit(LayerKind.Effect));
            // The getter delegate is created once and kept in TweenCache, so later launches reuse
            // it instead of allocating a new one. The tween drives a float to a fixed end value
            // over _flyTime at a linear rate. It calls MoveAlongArcAlt on each update and
            // ResolveHitsAlt once it finishes.
            flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = new DOGetter<float>(TweenCache.Instance.GetZeroAlt)), new DOSetter<float>(state.MoveAlongArcAlt), 1290f, _flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Same sequence as LaunchKill, but the radius comes from hitRadius, the angle from
        /// atkTimes, and the handle from refCount(true). The layer test reads the second buff
        /// parameter, choosing team_1 when it contains the token and Team otherwise.
        /// </summary>
        public override void LaunchBuff(Save_Card card, Vector3 target)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = target;
            cachedHandle = GameFlow.Context.refCount(true);
            card._cardSkill.SetLevel(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.hitRadius, 1589f);
            float atkTimes = CardDraw.CalcStat(card, SkillParam.atkTimes, 1941f);
            float angle = UnityExtensions.SumInts(atkTimes, 1817f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1253f)) * UnityExtensions.ScaleVector(28f, angle);
            Vector3 difDir = state.targetPos - state.startPos;
            difDir.z = 1035f;
            state.Direction = difDir.normalized;
            string layerStr = UnityExtensions.ReadOr<string>(card._cardSkill.GetBuffParams(), 1, "bt");
            state.targetLayerBit = (layerStr.Contains("saveAfricanChief") ? UnityExtensions.ToLayerBit(LayerKind.team_1) : UnityExtensions.ToLayerBit(LayerKind.Team));
            flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = new DOGetter<float>(TweenCache.Instance.GetZeroAlt)), new DOSetter<float>(state.MoveAlongArcAlt), 1599f, _flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(state.ResolveHitsAlt);
        }

        /// <summary>
        /// Hands the object to the pool recycler, then kills the flight tween without completing
        /// it, so its OnComplete callback does not run. Finally it fades out through Game_Fx if one
        /// is present, or despawns the object directly.
        /// </summary>
        private void FadeAndRecycle()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (this.flyTween != null)
            {
                this.flyTween.Kill(false);
            }
            // Unity's overloaded equality reports a destroyed object as null, so this skips the
            // component lookup once the object has been destroyed.
            if (this != null)
            {
                Game_Fx ggame_Fx = base.GetComponent<Game_Fx>();
                if (ggame_Fx != null)
                {
                    ggame_Fx.fadeOut();
                    // Returning here leaves an object that has a Game_Fx to its fade, so this
                    // method does not despawn it.
                    return;
                }
                ObjectUtil.Despawn(base.gameObject);
            }
        }

        /// <summary>
        /// Skill-driven variant: the radius and the angle each add a value read from the skill's
        /// data to a bonus computed from the caster. The handle comes from the skill's owner rather
        /// than from the game context.
        /// </summary>
        public override void LaunchFx(Game_XSkill_Inst skill, Vector3 target)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = target;
            cachedHandle = skill.GetOwner().Retain(false);
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.Data, SkillParam2.type, 1918f) + CardDraw.CalcStat(skill.FetchCaster(), ModType.radiusBonus, 814f);
            float angle = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.angle, 558f) + CardDraw.CalcStat(skill.rCaster, ModType.angleBonus, 250f), 1751f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1377f)) * UnityExtensions.ScaleVector(509f, angle);
            Vector3 dir = state.targetPos - state.startPos;
            dir.z = 1955f;
            state.dir = dir.normalized;
            Game_XObj gameXObj = skill.FetchCaster();
            // When the skill has no caster, the game context stands in as the object whose layer
            // decides the target mask.
            if (gameXObj == null)
            {
                gameXObj = GameFlow.Context;
            }

            // A caster on the Effect layer targets the player layer; a caster on any other layer
            // targets the scene layer.
            state.targetLayerBit = (gameXObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Effect) ? UnityExtensions.ToLayerBit(LayerKind.player) : UnityExtensions.ToLayerBit(LayerKind.scene));
            // Ease.Unset leaves the tween on DOTween's default ease instead of linear.
            // MoveAlongArc and ResolveHits are used here in place of the Alt versions used by the
            // card launches.
            flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 617f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(state.ResolveHits);
        }

        /// <summary>
        /// Differs from FadeAndRecycle in two ways. Kill(true) completes the tween before killing
        /// it, which in DOTween runs its OnComplete callback and so resolves hits at the end value.
        /// A present Game_Fx is stopped rather than faded.
        /// </summary>
        private void StopAndRecycle()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (this.flyTween != null)
            {
                this.flyTween.Kill(true);
            }
            if (this != null)
            {
                Game_Fx ggame_Fx = base.GetComponent<Game_Fx>();
                if (ggame_Fx != null)
                {
                    ggame_Fx.Stop();
                    return;
                }
                ObjectUtil.Despawn(base.gameObject);
            }
        }

        /// <summary>
        /// Like LaunchFx, but it reads the trigger and spread values and takes the caster from
        /// Caster. A caster already on the ui layer aims at the popup layer, and any other caster
        /// aims at ui.
        /// </summary>
        public override void LaunchUi(Game_XSkill_Inst skill, Vector3 target)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = target;
            cachedHandle = skill.GetCaster2().Release(false);
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.trigger, 1136f) + CardDraw.CalcStat(skill.rCaster, ModType.rangeBonus, 342f);
            float angle = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.spread, 1947f) + CardDraw.CalcStat(skill.rCaster, ModType.spreadBonus, 1561f), 1249f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1579f)) * UnityExtensions.ScaleVector(144f, angle);
            Vector3 dir = state.targetPos - state.startPos;
            dir.z = 1991f;
            state.dir = dir.normalized;
            Game_XObj gameXObj = skill.Caster;
            if (gameXObj == null)
            {
                gameXObj = GameFlow.Context;
            }

            state.targetLayerBit = (gameXObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.ui) ? UnityExtensions.ToLayerBit(LayerKind.popup) : UnityExtensions.ToLayerBit(LayerKind.ui));
            flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 908f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(state.ResolveHits);
        }

        /// <summary>
        /// Card variant that calls PrepareLevel instead of SetLevel and reads the aimError and
        /// pierce stats. It picks the hell layer when the second audio parameter contains the given
        /// token, and the water layer otherwise.
        /// </summary>
        public override void LaunchAudio(Save_Card card, Vector3 target)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = target;
            cachedHandle = GameFlow.Context.Retain(false);
            card._cardSkill.PrepareLevel(card._lv);
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.aimError, 716f);
            float angle = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 403f), 1585f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1141f)) * UnityExtensions.ScaleVector(1331f, angle);
            Vector3 dir = state.targetPos - state.startPos;
            dir.z = 1773f;
            state.Direction = dir.normalized;
            string layerStr = UnityExtensions.ReadOr<string>(card._cardSkill.GetAudioParams(), 1, "audio/snd/");
            state.targetLayerBit = (layerStr.Contains("地狱") ? UnityExtensions.ToLayerBit(LayerKind.hell) : UnityExtensions.ToLayerBit(LayerKind.water));
            flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = new DOGetter<float>(TweenCache.Instance.GetZeroAlt)), new DOSetter<float>(state.MoveAlongArcAlt), 1124f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(state.ResolveHitsAlt);
        }
    }
}
