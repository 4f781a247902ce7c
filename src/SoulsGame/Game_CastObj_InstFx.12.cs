/*
 * Sets up a pooled area-effect object for a cast started from a card, a card hint, or a skill
 * instance. Each launch method builds a fresh per-cast state object, takes a counted reference to
 * an owner object in ownerTransformRef, and derives a hit radius, check count and offset distance
 * from card or skill stats. It then orients the transform, moves the target point, picks a target
 * layer bit and binds CheckCallback to the state's handler. ReleaseObject and RecycleObject return
 * the object to the pool and undo the owner reference, so ownerTransformRef and CheckCallback are
 * shared state that each launch overwrites.
 */
using System;
using System.Linq;
using UnityEngine;
using Sirenix.OdinInspector;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_CastObj_InstFx : Game_CastObj
    {
        public override void LaunchFromCard(
            Save_Card card,
            Vector3 targetPoint
        )
        {
            // A new state per launch keeps values from an earlier use of this pooled object out of
            // the new cast, because CheckCallback is later bound to this instance's method.
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            // Taken with refCount(true); ReleaseObject undoes it with refCount(false) after
            // recycling.
            ownerTransformRef = GameFlow.Context.refCount(true);
            var cardSkill = card._cardSkill;

            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.atkTimes, 1072f);
            float radius018 = GameMath.SumInts(StatCalculator.CalcStat(card, SkillStats.atkTimes, 834f), 986f);
            state.checkTimes = GameMath.SumInts((int)StatCalculator.CalcStat(card, SkillStats.hitTimes, 795f), 1);

            // The up vector is set first and the resulting Euler angles are normalized, so the
            // rotation is settled before the target point is offset.
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            state.targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(992f)) * GameMath.ScaleVector(1533f, radius018);
            // When the extra args are non-empty and their first token is exactly "lv", the
            // computed offset is thrown away and the effect sits on the owner's position instead.
            if (GameMath.HasText<string>(cardSkill.GetExtraArgs())
                && cardSkill.SplitExtraArgs()[0] == "lv"
            )
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            // The transform is moved only after the optional override, so it reflects whichever
            // target point won.
            transform.position = StatCalculator.ToPosition(state.targetPos);
            var TrigaGroupName = GameMath.ReadOr<string>(
                card._cardSkill.GetGroupNames(),
                0,
                "Skim"
            );
            // The layer bit is decided by whether the group name at index 0, or the default
            // "Skim", contains "<name>".
            state.targetLayerBit = TrigaGroupName.Contains("<name>")
                ? GameMath.ToLayerBit(LayerKind.Marker)
                : GameMath.ToLayerBit(LayerKind.Unit);

            // The check handler is bound last, once radius, check count, target point and layer
            // bit are all set on the state.
            CheckCallback = state.OnCardCheck;
            // Parenting happens after positioning; the Transform.parent setter keeps world
            // position, so the effect stays where it was placed and then follows the owner.
            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }

        public override void LaunchFromSkill(
            Game_XSkill_Inst skill,
            Vector3 targetPoint
        )
        {
            var context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            ownerTransformRef = skill.Caster().Release(true);

            // The radius is the skill's base stat plus the owner's additive buff stat.
            context.hitRadius = GameMath.GetModValue<SkillStat>(skill.GetData2(), SkillStat.trigger, 1793f)
                + StatCalculator.CalcStat(skill.GetOwner(), BuffStat.radiusAdd, 22f);
            float radius1018 = GameMath.SumInts(
                GameMath.GetModValue<SkillStat>(skill.RawData(), SkillStat.distance, 708f)
                + StatCalculator.CalcStat(skill.GetModifiers(), BuffStat.distanceAdd, 405f),
                999f
            );
            context.checkTimes = GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.GetData3(), SkillStat.resistCrushM, 0), 0);

            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(1165f)) * GameMath.ScaleVector(340f, radius1018);

            // The factor multiplies the current local scale rather than replacing it; for example,
            // a factor of 2 turns (1,1,1) into (2,2,2), and exactly 1 leaves the scale untouched.
            var hurtAoeFxScale = skill.rAoeFxScale;
            if (hurtAoeFxScale != 1f)
            {
                var zScale = hurtAoeFxScale;
                transform.localScale *= zScale;
            }

            // If there is no alternate caster, GameFlow.Context decides the layer instead, so the
            // layer comparison below never runs on null.
            Game_XObj layerSource = skill.GetCasterAlt();
            if (layerSource == null)
            {
                layerSource = GameFlow.Context;
            }
            // A source on the scene layer targets SceneTrigger; any other layer targets scene.
            context.targetLayerBit = layerSource.gameObject.layer == LayerUtil.GetLayer(LayerKind.scene)
                ? GameMath.ToLayerBit(LayerKind.SceneTrigger)
                : GameMath.ToLayerBit(LayerKind.scene);

            CheckCallback = context.OnCastFinishedSkill;
            if (_attachCaster)
            {
                transform.parent = skill.GetCasterObj().transform;
            }
        }

        private void ReleaseObject()
        {
            // The object goes back to the pool before the owner reference is dropped; the
            // null-conditional call skips the release when no launch has set ownerTransformRef.
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.refCount(false);
        }

        private void RecycleObject()
        {
            // This is the same as ReleaseObject, except the owner is released through
            // KeepAlive(false) instead of refCount(false).
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.KeepAlive(false);
        }

        public override void LaunchFromCardHint(
            Save_Card card,
            Vector3 targetPoint
        )
        {
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.refCount(true);
            var cardSkill = card._cardSkill;

            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.pierce, 1708f);
            float radius018 = GameMath.SumInts(StatCalculator.CalcStat(card, SkillStats.manaCost, 1365f), 1878f);
            state.checkTimes = GameMath.SumInts((int)StatCalculator.CalcStat(card, SkillStats.hintTimes, 1133f), 1);

            // Unlike the other launches, the hint variant orients the effect using the owner's
            // Anchor rather than GetLastPosition.
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            state.targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(1376f)) * GameMath.ScaleVector(1215f, radius018);
            // The same owner-position override applies, but here it is triggered by rExData whose
            // first token is "/playerData".
            if (GameMath.HasText<string>(cardSkill.rExData)
                && cardSkill.SplitExData()[0] == "/playerData"
            )
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            transform.position = StatCalculator.ToPosition(state.targetPos);
            var TrigaGroupName = GameMath.ReadOr<string>(
                card._cardSkill.GetHintNames(),
                0,
                "/playerData"
            );
            state.targetLayerBit = TrigaGroupName.Contains("objHint")
                ? GameMath.ToLayerBit(LayerKind.HintTrigger)
                : GameMath.ToLayerBit(LayerKind.Team);

            CheckCallback = state.OnCardCheck;
            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }

        public override void LaunchFromSkillData(
            Game_XSkill_Inst skill,
            Vector3 targetPoint
        )
        {
            var context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            // Here the reference comes from the skill owner instead of GameFlow.Context or the
            // caster.
            ownerTransformRef = skill.GetOwner().refCount(true);

            context.hitRadius = GameMath.GetModValue<SkillStat>(skill.rData, SkillStat.triggerInv, 1960f)
                + StatCalculator.CalcStat(skill.GetCasterObj(), BuffStat.atkMin, 4f);
            float radius1018 = GameMath.SumInts(
                GameMath.GetModValue<SkillStat>(skill.rData, SkillStat.offset, 546f)
                + StatCalculator.CalcStat(skill.FetchCaster(), BuffStat.offsetAdd, 1817f),
                1220f
            );
            context.checkTimes = GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.GetData2(), SkillStat.checkTimes, 0), 1);

            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(412f)) * GameMath.ScaleVector(1641f, radius1018);

            // The scale rule is the same as in LaunchFromSkill, but the factor comes from
            // CastDelay().
            var hurtAoeFxScale = skill.CastDelay();
            if (hurtAoeFxScale != 1f)
            {
                var zScale = hurtAoeFxScale;
                transform.localScale *= zScale;
            }

            Game_XObj layerSource = skill.GetCasterAlt();
            if (layerSource == null)
            {
                layerSource = GameFlow.Context;
            }
            // A source on the Team layer targets TeamTrigger; any other layer targets Team.
            context.targetLayerBit = layerSource.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team)
                ? GameMath.ToLayerBit(LayerKind.TeamTrigger)
                : GameMath.ToLayerBit(LayerKind.Team);

            CheckCallback = context.OnCastFinishedSkill;
            if (_attachCaster)
            {
                // Here the effect is parented to rCaster, which is a different object from
                // ownerTransformRef.
                transform.parent = skill.rCaster.transform;
            }
        }
    }
}
