/*
 * Launches a falling cast object. Each launch method builds a fresh state object, places this
 * object at a start point derived from its target, and hands the movement to a DOTween float
 * tween. Every launch reads a hit radius and a spread from skill or card data, with the skill
 * variants also adding caster stats. It then shifts the target by a spread-scaled offset, sets the
 * start to that target plus _fromPos, and picks a target layer bit. The tween's setter feeds the
 * state's UpdatePosition, and its OnComplete runs OnFlyComplete. FlyRefHandle is set at launch,
 * and the private helpers later call refCount or Release on it.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;

namespace SoulsGame
{
    public partial class Game_CastObj_SkyFall : Game_CastObj
    {
        /// <summary>
        /// Each call makes its own FlyStateWithInst, so the tween's setter and completion callback
        /// are bound to this launch's values, not to shared fields.
        /// </summary>
        public override void LaunchFromRayTeam(Game_XSkill_Inst xskillInst, Vector3 targetPos)
        {
            var flyState = new FlyStateWithInst();
            flyState.owner = this;
            flyState.targetPos = targetPos;
            // FlyRefHandle holds whatever refCount(false) returns on the caster. AddFlyRef and
            // ReleaseFlyRef later call refCount(true) and refCount(false) on it.
            FlyRefHandle = xskillInst.GetCaster2().refCount(false);
            // Hit radius is the skill's data value plus the caster's stat bonus, so a data value
            // of 3 with a bonus of 0.5 gives a radius of 3.5.
            flyState.hitRadius = GameMath.GetTargetValue<ScalarMeasure>(xskillInst.get_Data(), ScalarMeasure.range, 242f) + StatCalculator.CalcStat(xskillInst.GetCaster(), ScalarOffset.RadiusAdd, 480f);
            float spread = GameMath.GetFloatValue(GameMath.GetTargetValue<ScalarMeasure>(xskillInst.rData, ScalarMeasure.spread, 1264f) + StatCalculator.CalcStat(xskillInst.GetCasterAlt(), ScalarOffset.SpreadAdd, 1174f), 1600f);
            // The aimed point is shifted before the start is derived from it, so the start and the
            // landing share the same shifted target.
            flyState.targetPos = flyState.targetPos + GameMath.OffsetByDirection(Vector3.right, GameMath.Scale2(903f)) * GameMath.Scale2(1517f, spread);
            // The start sits at the fixed _fromPos offset from the shifted target: a target of
            // (10,0,5) with _fromPos (0,20,0) starts the object at (10,20,5).
            flyState.startPos = flyState.targetPos + _fromPos;
            // Placing the object here puts it at the start before the tween's first setter call
            // moves it.
            transform.position = flyState.startPos;
            Game_XObj caster = xskillInst.GetCasterAlt();
            // The caster may be null. GameFlow.Context stands in for it so the layer check below
            // always has a game object.
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            // A caster on the Team layer aims at the Enemy layer bit; a caster on any other layer
            // aims at Team.
            flyState.targetLayerBit = caster.gameObject.layer == LayerMask2.GetLayer(LayerKind.Team) ? GameMath.ToEnumLayer(LayerKind.Enemy) : GameMath.ToEnumLayer(LayerKind.Team);
            // The tween runs a float from TweenCache's getter to 1530 over _flyTime and passes
            // each value to UpdatePosition. Ease.Unset leaves the curve to DOTween's default, and
            // OnFlyComplete runs when the tween finishes.
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(flyState.UpdatePosition), 1530f, _flyTime).SetEase(Ease.Unset).OnComplete(flyState.OnFlyComplete);
        }

        /// <summary>
        /// Because the call is null-conditional, this does nothing before a launch has set
        /// FlyRefHandle.
        /// </summary>
        private void AddFlyRef()
        {
            FlyRefHandle?.refCount(true);
        }

        /// <summary>
        /// Counterpart of AddFlyRef using refCount(false); it is also a no-op while FlyRefHandle is
        /// null.
        /// </summary>
        private void ReleaseFlyRef()
        {
            FlyRefHandle?.refCount(false);
        }

        /// <summary>
        /// Follows the same steps as LaunchFromRayTeam, but reads the zoc and scatter measures and
        /// the AreaAdd and SpreadMul stats, and tweens with a linear ease.
        /// </summary>
        public override void LaunchFromRayTeamOverWater(Game_XSkill_Inst xskillInst, Vector3 targetPos)
        {
            var flyState = new FlyStateWithInst();
            flyState.owner = this;
            flyState.targetPos = targetPos;
            FlyRefHandle = xskillInst.get_Caster().refCount(false);
            flyState.hitRadius = GameMath.GetTargetValue<ScalarMeasure>(xskillInst.GetData2(), ScalarMeasure.zoc, 1752f) + StatCalculator.CalcStat(xskillInst.GetStatOwner(), ScalarOffset.AreaAdd, 584f);
            float spread = GameMath.GetFloatValue(GameMath.GetTargetValue<ScalarMeasure>(xskillInst.RawData(), ScalarMeasure.scatter, 1573f) + StatCalculator.CalcStat(xskillInst.GetStatSource(), ScalarOffset.SpreadMul, 1281f), 891f);
            flyState.targetPos = flyState.targetPos + GameMath.OffsetByDirection(Vector3.right, GameMath.Scale2(150f)) * GameMath.Scale2(474f, spread);
            flyState.startPos = flyState.targetPos + _fromPos;
            transform.position = flyState.startPos;
            Game_XObj caster = xskillInst.GetCasterAlt();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            // A caster on the water layer aims at WaterEnemy; a caster on any other layer aims at
            // the Team bit.
            flyState.targetLayerBit = caster.gameObject.layer == LayerMask2.GetLayer(LayerKind.water) ? GameMath.ToEnumLayer(LayerKind.WaterEnemy) : GameMath.ToEnumLayer(LayerKind.Team);
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(flyState.UpdatePosition), 1250f, _flyTime).SetEase(Ease.Linear).OnComplete(flyState.OnFlyComplete);
        }

        /// <summary>
        /// Card launches read only the card's data for its level. They add no caster stats and
        /// always use GameFlow.Context as the handle.
        /// </summary>
        public override void LaunchFromCard(Save_Card saveCard, Vector3 targetPos)
        {
            var castState = new CastState();
            castState.owner = this;
            castState.targetPos = targetPos;
            // Item1 of the entry for the card's level holds the data that both the radius and the
            // spread are read from.
            object[] skillData = saveCard._cardSkill.GetEntry(saveCard._lv).Item1;
            castState.hitRadius = GameMath.GetTargetValue<SkillStats>(skillData, SkillStats.hitRadius, 977f);
            float spread = GameMath.GetFloatValue(GameMath.GetTargetValue<SkillStats>(skillData, SkillStats.aimError, 1027f), 1292f);
            castState.targetPos = castState.targetPos + GameMath.OffsetByDirection(Vector3.right, GameMath.Scale2(1826f)) * GameMath.Scale2(1266f, spread);
            castState.startPos = castState.targetPos + _fromPos;
            transform.position = castState.startPos;
            FlyRefHandle = GameFlow.Context;
            // ReleaseFlyHandle makes the Release(false) call on this same field.
            FlyRefHandle.Release(true);
            // Index 1 of the card's cast types is read, with "BRAVOVIOFireProjectile" as the default.
            string effectName = GameMath.ReadOr<string>(saveCard._cardSkill.GetCastTypes2(), 1, "BRAVOVIOFireProjectile");
            // Here the layer depends on the effect name's text rather than on any caster's layer.
            castState.targetLayerBit = effectName.Contains("{0}_{1}_{2}") ? GameMath.ToEnumLayer(LayerKind.Projectile) : GameMath.ToEnumLayer(LayerKind.Team);
            // The tween starts from ReadZeroAlt and drives the CastState's own UpdatePosition and
            // OnFlyComplete.
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZeroAlt), new DOSetter<float>(castState.UpdatePosition), 1758f, _flyTime).SetEase(Ease.Linear).OnComplete(castState.OnFlyComplete);
        }

        /// <summary>
        /// Does nothing while FlyRefHandle is null.
        /// </summary>
        private void ReleaseFlyHandle()
        {
            FlyRefHandle?.Release(false);
        }

        public override void LaunchAtRay(Game_XSkill_Inst xskillInst, Vector3 targetPos)
        {
            var flyState = new FlyStateWithInst();
            flyState.owner = this;
            flyState.targetPos = targetPos;
            // Here FlyRefHandle is the result of Release(false) on the caster rather than of
            // refCount.
            FlyRefHandle = xskillInst.GetCaster2().Release(false);
            flyState.hitRadius = GameMath.GetTargetValue<ScalarMeasure>(xskillInst.get_Data(), ScalarMeasure.hitRadius, 375f) + StatCalculator.CalcStat(xskillInst.Caster(), ScalarOffset.RadiusMul, 1859f);
            float spread = GameMath.GetFloatValue(GameMath.GetTargetValue<ScalarMeasure>(xskillInst.GetData(), ScalarMeasure.radiusOffset, 885f) + StatCalculator.CalcStat(xskillInst.FetchCaster(), ScalarOffset.RangeAdd, 1340f), 1847f);
            flyState.targetPos = flyState.targetPos + GameMath.OffsetByDirection(Vector3.right, GameMath.Scale2(1100f)) * GameMath.Scale2(1097f, spread);
            flyState.startPos = flyState.targetPos + _fromPos;
            transform.position = flyState.startPos;
            Game_XObj caster = xskillInst.GetCaster();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            // A caster on the Ground layer aims at Air; a caster on any other layer aims at the
            // ray layer.
            flyState.targetLayerBit = caster.gameObject.layer == LayerMask2.GetLayer(LayerKind.Ground) ? GameMath.ToEnumLayer(LayerKind.Air) : GameMath.ToEnumLayer(LayerKind.ray);
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(flyState.UpdatePosition), 938f, _flyTime).SetEase(Ease.Linear).OnComplete(flyState.OnFlyComplete);
        }

        public override void LaunchAtRayTeam(Game_XSkill_Inst xskillInst, Vector3 targetPos)
        {
            var flyState = new FlyStateWithInst();
            flyState.owner = this;
            flyState.targetPos = targetPos;
            FlyRefHandle = xskillInst.GetCaster().Release(false);
            flyState.hitRadius = GameMath.GetTargetValue<ScalarMeasure>(xskillInst.GetData2(), ScalarMeasure.hitRadius, 241f) + StatCalculator.CalcStat(xskillInst.rCaster, ScalarOffset.HitAreaAdd, 538f);
            float spread = GameMath.GetFloatValue(GameMath.GetTargetValue<ScalarMeasure>(xskillInst.GetData2(), ScalarMeasure.playTime, 1292f) + StatCalculator.CalcStat(xskillInst.rCaster, ScalarOffset.ScatterAdd, 1075f), 1427f);
            flyState.targetPos = flyState.targetPos + GameMath.OffsetByDirection(Vector3.right, GameMath.Scale2(1799f)) * GameMath.Scale2(1569f, spread);
            flyState.startPos = flyState.targetPos + _fromPos;
            transform.position = flyState.startPos;
            // The layer check takes its caster from FetchCaster, while the handle comes from
            // GetCaster and the stats come from rCaster.
            Game_XObj caster = xskillInst.FetchCaster();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            // A Team-layer caster aims at ray; a caster on any other layer aims at Ground.
            flyState.targetLayerBit = caster.gameObject.layer == LayerMask2.GetLayer(LayerKind.Team) ? GameMath.ToEnumLayer(LayerKind.ray) : GameMath.ToEnumLayer(LayerKind.Ground);
            // Ease.Unset again leaves the curve to DOTween's default ease.
            flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(flyState.UpdatePosition), 376f, _flyTime).SetEase(Ease.Unset).OnComplete(flyState.OnFlyComplete);
        }
    }
}
