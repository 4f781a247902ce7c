/*
 * Sets up a pooled instant-effect cast object from either a card or a caster skill instance, in
 * four variants that differ mainly in which stats, strings and layers they read. Each setup method
 * builds a new state object, stores the owner link in ownerTransformRef, derives a hit radius, a
 * time value and a check count from stats with fallback values, then orients and places the
 * transform. Each one then picks a target layer mask and binds one of the state's handlers to
 * CheckCallback. ReleaseToPool hands the gameObject back to the pool and passes false to Retain on
 * the stored owner link.
 */
using UnityEngine;
namespace SoulsGame
{
    public partial class Game_CastObj_InstFx : Game_CastObj
    {
        public override void ToSlash(Save_Card card, Vector3 targetPoint)
        {
            // A fresh state is built on every call, and its handler is bound to CheckCallback at
            // the end, so later checks only see the data from this cast.
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            // This must run before the orientation and the possible override below, since both
            // read ownerTransformRef.
            ownerTransformRef = GameFlow.Context.refCount(true);
            var skill = card._cardSkill;
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.hitRadius, 33f);
            // The time value is used only to scale the offset added to the target point further
            // down.
            var time = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.playTime, 1658f), 1238f);
            // The stat is cast to int before SumInts, so any fraction is dropped.
            state.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, SkillParam.checkTimes, 1125f), 0);
            transform.up = ownerTransformRef.GetLastPosition();
            // The angles are normalized right after assigning transform.up, so the rotation that
            // up produced is what gets normalized.
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            // The offset is applied before the override check, so when the "tn" branch matches,
            // this offset is thrown away.
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(224f)) * UnityExtensions.ScaleVector(1264f, time);
            // Because of short-circuit evaluation, GetExtAtts() is indexed only when GetExtAtt()
            // has text.
            if (UnityExtensions.HasText<string>(skill.GetExtAtt()) && skill.GetExtAtts()[0] == "tn")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            // The position is set only after the optional override, so it reflects whichever
            // target point won.
            transform.position = CardDraw.ToPosition(state.targetPos);
            // ReadOr returns the given fallback when the parts have no entry at index 0.
            var rootName = UnityExtensions.ReadOr<string>(card._cardSkill.CastTypeParts2(), 0, "");
            state.targetLayerBit = rootName.Contains("{0}_{1}") ? UnityExtensions.LayerBit(LayerKind.char_bullet) : UnityExtensions.LayerBit(LayerKind.scene);
            CheckCallback = state.OnCardCheck;
            // The parent is assigned after the position. Unity's parent setter keeps the world
            // position, so the effect stays where it was placed and then moves with the owner.
            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }

        public override void ToFly(Game_XSkill_Inst Caster, Vector3 targetPoint)
        {
            var state = new SkillCastContext();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = Caster.GetCasterObj().Retain(true);
            // The radius adds the skill's own triggerPeriod value to the caster's radiusAdd stat,
            // each with its own fallback.
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(Caster.GetData2(), SkillParam2.triggerPeriod, 1960f) + CardDraw.CalcStat(Caster.GetCaster(), ModType.radiusAdd, 909f);
            var time = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(Caster.RawData(), SkillParam2.duration, 1515f) + CardDraw.CalcStat(Caster.GetCaster(), ModType.durationAdd, 119f), 1891f);
            state.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(Caster.GetData(), SkillParam2.checkTimes, 1), 0);
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1715f)) * UnityExtensions.ScaleVector(1406f, time);
            // The scale is multiplied by the current localScale instead of replacing it.
            transform.localScale *= Caster.CastDelay();

            var targetObj = Caster.GetOwner();
            // When the caster has no owner, GameFlow.Context supplies the layer used to choose the
            // mask.
            if (targetObj == null)
            {
                targetObj = GameFlow.Context;
            }
            // An object on the Team layer targets team_1; any other layer targets ray.
            state.targetLayerBit = targetObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.Team) ? UnityExtensions.LayerBit(LayerKind.team_1) : UnityExtensions.LayerBit(LayerKind.ray);
            CheckCallback = state.OnCastFinishedSkill;
            if (_attachCaster)
            {
                // Unlike the card variants, the effect attaches to the caster's attach object, not
                // to ownerTransformRef.
                transform.parent = Caster.GetAttachObj().transform;
            }
        }

        public override void ExecuteCardCastAlt(Save_Card card, Vector3 targetPoint)
        {
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.refCount(true);
            var skill = card._cardSkill;
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.hitRadius, 1695f);
            var time = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 734f), 1759f);
            state.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, SkillParam.hitTimes, 1265f), 0);
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(359f)) * UnityExtensions.ScaleVector(1603f, time);
            // The override here compares the entry at index 1 of the shield-judge parts.
            if (UnityExtensions.HasText<string>(skill.GetShieldJudge()) && UnityExtensions.ReadOr<string>(skill.GetShieldJudgeParts(), 1, "") == "allAtkBase")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            transform.position = CardDraw.ToPosition(state.targetPos);
            var castType = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastTypes(), 0, "classGuard");
            state.targetLayerBit = castType.Contains("ⅩⅨ") ? UnityExtensions.LayerBit(LayerKind.team_2) : UnityExtensions.LayerBit(LayerKind.scene);
            CheckCallback = state.OnCardCheck;

            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }

        private void ReleaseToPool()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            // The null-conditional skips the call when no setup method has stored a reference.
            ownerTransformRef?.Retain(false);
        }

        public override void ExecuteCardCastGuarded(Save_Card card, Vector3 targetPoint)
        {
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.refCount(true);
            var skill = card._cardSkill;
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.range, 1333f);
            var time = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.aimError, 1053f), 1843f);
            // This variant passes 1 as the second SumInts argument, while the other variants pass
            // 0.
            state.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, SkillParam.hitCount, 424f), 1);
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1442f)) * UnityExtensions.ScaleVector(333f, time);
            // Here the text check reads GetExtAtt(), but the comparison reads index 0 of
            // GetAttParts().
            if (UnityExtensions.HasText<string>(skill.GetExtAtt()) && skill.GetAttParts()[0] == "Mouse X")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            transform.position = CardDraw.ToPosition(state.targetPos);
            var castType = UnityExtensions.ReadOr<string>(card._cardSkill.CastTypesAlt3(), 1, "no init state : ");
            state.targetLayerBit = castType.Contains("onSellItem") ? UnityExtensions.LayerBit(LayerKind.enemy_bullet) : UnityExtensions.LayerBit(LayerKind.trigger);
            CheckCallback = state.OnCardCheck;

            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }
    }
}
