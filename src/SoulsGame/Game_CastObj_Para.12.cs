/*
 * Launches a projectile from this object's position toward an offset target point, and tears it
 * down again. Each Launch method builds a fresh per-shot state (CardCastState for cards,
 * FlightState for skill instances), stores a handle in cachedHandle, derives a hit radius and a
 * spread from card or skill stats, shifts the target by the spread and computes a direction with a
 * fixed z. It then picks a target layer bit and starts a DOTween float tween over _flyTime whose
 * setter moves the shot and whose completion resolves hits. flyTween is shared with the teardown
 * methods, which recycle the object, kill the tween, then hand cleanup to Game_Fx or destroy the
 * object.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Para : Game_CastObj
    {
        /// <summary>
        /// The card's skill is set to the card's level before any stat is read, so the hit radius
        /// and spread below come from that level.
        /// </summary>
        public override void LaunchCardSkill(Save_Card card, Vector3 targetPos)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = targetPos;
            // Overwrites any handle from an earlier shot; ActivateFlyEffect and
            // DeactivateFlyEffect act only on the handle stored by the latest launch.
            cachedHandle = GameFlow.Context.Release(true);
            card._cardSkill.ApplyLevel(card._lv);
            state.hitRadius = StatCalculator.CalcStat(card, CardStats.manaCost, 599f);
            // spread combines the card's stat with a constant through SumInts and scales the
            // target offset two lines below.
            float spread = SkillUtil.SumInts(StatCalculator.CalcStat(card, CardStats.hitRadius, 810f), 912f);
            state.startPos = base.transform.position;
            // The passed target is moved by an offset built from Vector3.right, scaled by a
            // spread-based factor, so the shot does not aim exactly at targetPos.
            state.targetPos = state.targetPos + SkillUtil.OffsetByDirection(Vector3.right, SkillUtil.ScaleVector(1957f)) * SkillUtil.ScaleVector(263f, spread);
            Vector3 vector2 = state.targetPos - state.startPos;
            // z is replaced by a constant before normalizing, so dir follows the x and y
            // difference plus that fixed z, not the real depth difference.
            vector2.z = 1165f;
            state.dir = vector2.normalized;
            string text = SkillUtil.ReadOr<string>(card._cardSkill.GetTagList(), 1, " ");
            // A plain substring test on the string from the tag list at index 1: any entry
            // containing "monster" selects the Monster bit, anything else selects None.
            state.targetLayerBit = text.Contains("monster") ? SkillUtil.ToLayerBit(RenderLayer.Monster) : SkillUtil.ToLayerBit(RenderLayer.None);
            // Each tween step passes the current float to state.MoveAlongArcAlt, and
            // ResolveHitsAlt runs when the tween completes; keeping it in flyTween lets teardown
            // kill it.
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 1543f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(new TweenCallback(state.ResolveHitsAlt));
        }

        /// <summary>
        /// The object goes to the pool recycler first, then the tween is killed with complete set
        /// to false, so its OnComplete callback does not run and no hits are resolved.
        /// </summary>
        private void StopAndRecycle2()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(false);
            }
            // Unity's overloaded equality makes this false for a destroyed object, so the
            // component lookup is skipped then.
            if (this != null)
            {
                // A Game_Fx component takes over cleanup through Recycle; without one the
                // GameObject is destroyed through ObjectUtil.
                Game_Fx component = GetComponent<Game_Fx>();
                if (component != null)
                {
                    component.Recycle();
                }
                else
                {
                    ObjectUtil.Destroy(base.gameObject);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as LaunchCardSkill, but refreshes the level, reads other stats,
        /// passes false to Release and eases linearly.
        /// </summary>
        public override void LaunchPiercingSkill(Save_Card card, Vector3 targetPos)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = GameFlow.Context.Release(false);
            card._cardSkill.RefreshLevel(card._lv);
            state.hitRadius = StatCalculator.CalcStat(card, CardStats.aimError, 611f);
            float spread = SkillUtil.SumInts(StatCalculator.CalcStat(card, CardStats.pierce, 37f), 1222f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + SkillUtil.OffsetByDirection(Vector3.right, SkillUtil.ScaleVector(664f)) * SkillUtil.ScaleVector(498f, spread);
            Vector3 vector2 = state.targetPos - state.startPos;
            vector2.z = 19f;
            state.dir = vector2.normalized;
            string text = SkillUtil.ReadOr<string>(card._cardSkill.GetPathList(), 0, "{0}{1}");
            // Any path entry at index 0 containing "/cardSkills" selects the CardSkill bit;
            // otherwise the ui bit is used.
            state.targetLayerBit = text.Contains("/cardSkills") ? SkillUtil.ToLayerBit(RenderLayer.CardSkill) : SkillUtil.ToLayerBit(RenderLayer.ui);
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 1033f, _flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(new TweenCallback(state.ResolveHitsAlt));
        }

        private void ActivateFlyEffect()
        {
            // Does nothing while no launch has stored a handle.
            cachedHandle?.Release(true);
        }

        /// <summary>
        /// Hit radius and spread each add a skill modifier value to a caster stat, and the handle
        /// comes from the skill's source object, not GameFlow.Context.
        /// </summary>
        public override void LaunchSkillAtTarget(Game_XSkill_Inst skill, Vector3 targetPos)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = skill.GetSourceObj().Release(false);
            state.hitRadius = SkillUtil.GetModValue<SkillStat>(skill.Data, SkillStat.zoc, 832f) + StatCalculator.CalcStat(skill.rCaster, CardStat.Range, 936f);
            float spread = SkillUtil.SumInts(SkillUtil.GetModValue<SkillStat>(skill.Data, SkillStat.Spread, 537f) + StatCalculator.CalcStat(skill.FetchCaster(), CardStat.Scatter, 868f), 521f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + SkillUtil.OffsetByDirection(Vector3.right, SkillUtil.ScaleVector(1544f)) * SkillUtil.ScaleVector(1745f, spread);
            Vector3 vector3 = state.targetPos - state.startPos;
            vector3.z = 612f;
            state.dir = vector3.normalized;
            Game_XObj muzzleNode = skill.GetMuzzle();
            // Without a muzzle, GameFlow.Context stands in so the layer test below has an object
            // to read.
            if (muzzleNode == null)
            {
                muzzleNode = GameFlow.Context;
            }
            // If the muzzle's Unity layer equals the Effect layer, the Attacker bit is chosen;
            // otherwise the scene bit.
            state.targetLayerBit = (muzzleNode.gameObject.layer == LayerUtil.GetLayer(RenderLayer.Effect)) ? SkillUtil.ToLayerBit(RenderLayer.Attacker) : SkillUtil.ToLayerBit(RenderLayer.scene);
            // Uses the FlightState variants MoveAlongArc and ResolveHits in place of the Alt
            // callbacks.
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 134f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(new TweenCallback(state.ResolveHits));
        }

        /// <summary>
        /// Unlike StopAndRecycle2, Kill(true) completes the tween first, so the OnComplete callback
        /// set by the launch still runs before the effect is dismissed.
        /// </summary>
        private void CancelFlight()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }
            if (this != null)
            {
                Game_Fx component = GetComponent<Game_Fx>();
                if (component != null)
                {
                    component.Dismiss();
                }
                else
                {
                    ObjectUtil.Destroy(base.gameObject);
                }
            }
        }

        /// <summary>
        /// Same order as CancelFlight, but a Game_Fx is faded out instead of dismissed.
        /// </summary>
        private void FadeOutAndReturn()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }
            if (this != null)
            {
                Game_Fx component = GetComponent<Game_Fx>();
                if (component != null)
                {
                    component.fadeOut();
                }
                else
                {
                    ObjectUtil.Destroy(base.gameObject);
                }
            }
        }

        public override void LaunchSkillFromCaster(Game_XSkill_Inst skill, Vector3 targetPos)
        {
            FlightState state = new FlightState();
            state.owner = this;
            state.targetPos = targetPos;
            // The handle here comes from Retain(false) rather than Release, and the stats below
            // are read through GetData2, GetData3 and three caster accessors.
            cachedHandle = skill.GetSourceObj().Retain(false);
            state.hitRadius = SkillUtil.GetModValue<SkillStat>(skill.GetData2(), SkillStat.triggerInv, 1919f) + StatCalculator.CalcStat(skill.GetCaster(), CardStat.Accuracy, 29f);
            float spread = SkillUtil.SumInts(SkillUtil.GetModValue<SkillStat>(skill.GetData3(), SkillStat.Deviation, 857f) + StatCalculator.CalcStat(skill.Caster, CardStat.Deviation, 774f), 1414f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + SkillUtil.OffsetByDirection(Vector3.right, SkillUtil.ScaleVector(1755f)) * SkillUtil.ScaleVector(447f, spread);
            Vector3 vector3 = state.targetPos - state.startPos;
            vector3.z = 1975f;
            state.dir = vector3.normalized;
            // The caster serves as muzzle, with GameFlow.Context as fallback when it is null.
            Game_XObj muzzleNode = skill.Caster;
            if (muzzleNode == null)
            {
                muzzleNode = GameFlow.Context;
            }
            // The ray layer on the caster selects the Projectile bit; any other layer selects
            // Effect.
            state.targetLayerBit = (muzzleNode.gameObject.layer == LayerUtil.GetLayer(RenderLayer.ray)) ? SkillUtil.ToLayerBit(RenderLayer.Projectile) : SkillUtil.ToLayerBit(RenderLayer.Effect);
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 538f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(new TweenCallback(state.ResolveHits));
        }

        private void DeactivateFlyEffect()
        {
            // Passes false where ActivateFlyEffect passes true, acting on the same stored handle.
            cachedHandle?.Release(false);
        }

        /// <summary>
        /// Hit radius is read from the playTime stat and spread from range; level handling and
        /// handle match LaunchCardSkill.
        /// </summary>
        public override void LaunchCrushSkill(Save_Card card, Vector3 targetPos)
        {
            CardCastState state = new CardCastState();
            state.owner = this;
            state.targetPos = targetPos;
            cachedHandle = GameFlow.Context.Release(true);
            card._cardSkill.ApplyLevel(card._lv);
            state.hitRadius = StatCalculator.CalcStat(card, CardStats.playTime, 1142f);
            float spread = SkillUtil.SumInts(StatCalculator.CalcStat(card, CardStats.range, 862f), 1914f);
            state.startPos = base.transform.position;
            state.targetPos = state.targetPos + SkillUtil.OffsetByDirection(Vector3.right, SkillUtil.ScaleVector(442f)) * SkillUtil.ScaleVector(1919f, spread);
            Vector3 vector2 = state.targetPos - state.startPos;
            vector2.z = 996f;
            state.dir = vector2.normalized;
            string text = SkillUtil.ReadOr<string>(card._cardSkill.GetFlagList(), 0, "aimCaster");
            // A flag at index 0 containing "crushAble" selects the Crushable bit; otherwise ui.
            state.targetLayerBit = text.Contains("crushAble") ? SkillUtil.ToLayerBit(RenderLayer.Crushable) : SkillUtil.ToLayerBit(RenderLayer.ui);
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 1518f, _flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(new TweenCallback(state.ResolveHitsAlt));
        }
    }
}
