/*
 * Launches a projectile from this object's position toward a point offset from the given start
 * position, then resolves its hits when the flight ends. Each launch builds a fresh per-flight
 * state: FlightState for skill launches, CardCastState for card launches. It fills in start,
 * target, direction, hit radius and a target layer mask. It then starts a DOTween float tween over
 * _flyTime whose setter moves the object and whose completion callback resolves hits. Every launch
 * overwrites cachedHandle and flyTween, and the shared getter delegates are built once and kept in
 * TweenCache's static fields.
 */
namespace SoulsGame
{
   using DG.Tweening;
   using DG.Tweening.Core;
   using UnityEngine;

   public partial class Game_CastObj_Para : Game_CastObj
   {
      /// <summary>
      /// The hit radius is a skill modifier plus a caster stat, and spread sums a second modifier
      /// and stat before it scales the target offset.
      /// </summary>
      public override void LaunchFromSkill3(Game_XSkill_Inst skillData, Vector3 startPos)
      {
         FlightState state = new FlightState();
         state.owner = this;
         state.targetPos = startPos;
         // The handle stored here is the one ReleaseReference later passes to refCount(false).
         cachedHandle = skillData.GetCaster2().Release(true);

         state.hitRadius = GameUtil.GetModValue<SkillStat>(skillData.RawData(), SkillStat.rangeMin, 666f) + StatCalculator.CalcStat(skillData.GetCaster2(), (BuffStat)68, 1782f);
         float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillData.GetData3(), (SkillStat)88, 303f) + StatCalculator.CalcStat(skillData.GetCaster(), (BuffStat)114, 213f), 859f);
         state.startPos = this.transform.position;
         // The target moves along a direction derived from Vector3.right, scaled using spread, so
         // a larger spread moves the target further from startPos.
         state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1374f)) * GameUtil.ScaleVector(226f, spread);
         Vector3 offset = state.targetPos - state.startPos;
         // The z component is overwritten before normalizing, so dir carries a fixed z share
         // rather than only the planar difference.
         offset.z = 256f;
         state.dir = offset.normalized;
         // Falls back to GameFlow.Context when the skill has no caster, so the layer check below
         // has an object to read.
         Game_XObj viewer = skillData.GetCaster();
         if (viewer == null)
         {
            viewer = GameFlow.Context;
         }

         // The mask depends only on whether the viewer sits on the scene layer.
         state.targetLayerBit = viewer.gameObject.layer == LayerUtil.ToLayer(LayerKind.scene) ? GameUtil.GetLayerMask((LayerKind)16) : GameUtil.GetLayerMask((LayerKind)6);
         // Each tween update passes the current float to MoveAlongArc, and ResolveHits runs from
         // OnComplete once the tween finishes. The ?? assignment creates the getter only on first
         // use.
         flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 582f, _flyTime).SetEase(Ease.Unset).OnComplete(new TweenCallback(state.ResolveHits));
      }

      /// <summary>
      /// Card variant: the level is applied to the card skill before any stat is read from
      /// cardData.
      /// </summary>
      public override void LaunchFromCard(Save_Card cardData, Vector3 startPos)
      {
         CardCastState state = new CardCastState();
         state.owner = this;
         state.targetPos = startPos;
         cachedHandle = GameFlow.Context.AcquireEffect(false);
         cardData._cardSkill.PrepareLevel(cardData._lv);
         state.hitRadius = StatCalculator.CalcStat(cardData, SkillStats.pierce, 1314f);
         float spread = GameUtil.SumInts(StatCalculator.CalcStat(cardData, SkillStats.pierce, 97f), 146f);
         state.startPos = this.transform.position;
         state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(22f)) * GameUtil.ScaleVector(1465f, spread);
         Vector3 offset = state.targetPos - state.startPos;
         offset.z = 271f;
         state.dir = offset.normalized;
         // Entry 1 of the cast data is read with "gold" passed to ReadOr as the fallback. The mask
         // then depends on whether that string contains "tex/items/".
         string castData = GameUtil.ReadOr<string>(cardData._cardSkill.GetCastData(), 1, "gold");
         state.targetLayerBit = castData.Contains("tex/items/") ? GameUtil.GetLayerMask((LayerKind)(-116)) : GameUtil.GetLayerMask(LayerKind.Team);
         flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = new DOGetter<float>(TweenCache.Instance.GetZeroAlt)), new DOSetter<float>(state.MoveAlongArcAlt), 1745f, _flyTime).SetEase(Ease.Unset).OnComplete(new TweenCallback(state.ResolveHitsAlt));
      }

      /// <summary>
      /// Follows the same steps as LaunchFromSkill3, but takes the handle from the effect source
      /// and uses Ease.Linear, so the float advances at a constant rate.
      /// </summary>
      public override void LaunchPierceShot(Game_XSkill_Inst skillData, Vector3 startPos)
      {
         FlightState state = new FlightState();
         state.owner = this;
         state.targetPos = startPos;
         cachedHandle = skillData.GetEffectSource().refCount(false);
         state.hitRadius = GameUtil.GetModValue<SkillStat>(skillData.GetData3(), SkillStat.triggerPeriod, 1318f) + StatCalculator.CalcStat(skillData.GetEffectSource(), BuffStat.buffPierce, 221f);
         float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillData.GetData(), (SkillStat)87, 929f) + StatCalculator.CalcStat(skillData.GetCasterAlt(), (BuffStat)(-81), 1593f), 148f);
         state.startPos = this.transform.position;
         state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(603f)) * GameUtil.ScaleVector(1131f, spread);
         Vector3 offset = state.targetPos - state.startPos;
         offset.z = 1172f;
         state.dir = offset.normalized;
         Game_XObj viewer = skillData.GetCaster();
         if (viewer == null)
         {
            viewer = GameFlow.Context;
         }

         state.targetLayerBit = viewer.gameObject.layer == LayerUtil.ToLayer(LayerKind.scene) ? GameUtil.GetLayerMask(LayerKind.Team) : GameUtil.GetLayerMask(LayerKind.ui);
         flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 263f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
      }

      /// <summary>
      /// The null-conditional call makes this a no-op when no launch has stored a handle.
      /// </summary>
      private void ReleaseReference()
      {
         cachedHandle?.refCount(false);
      }

      /// <summary>
      /// Card variant that applies the level with ApplyLevel and reads hitRadius and atkCd. The
      /// mask depends on whether entry 1 of the trade data contains "hasMana".
      /// </summary>
      public override void LaunchTradeShot(Save_Card cardData, Vector3 startPos)
      {
         CardCastState state = new CardCastState();
         state.owner = this;
         state.targetPos = startPos;
         cachedHandle = GameFlow.Context.AcquireEffect(false);
         cardData._cardSkill.ApplyLevel(cardData._lv);
         state.hitRadius = StatCalculator.CalcStat(cardData, SkillStats.hitRadius, 1775f);
         float spread = GameUtil.SumInts(StatCalculator.CalcStat(cardData, SkillStats.atkCd, 258f), 1891f);
         state.startPos = this.transform.position;
         state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1401f)) * GameUtil.ScaleVector(846f, spread);
         Vector3 offset = state.targetPos - state.startPos;
         offset.z = 1991f;
         state.dir = offset.normalized;
         string tradeData = GameUtil.ReadOr<string>(cardData._cardSkill.GetTradeData(), 1, "trade");
         state.targetLayerBit = tradeData.Contains("hasMana") ? GameUtil.GetLayerMask((LayerKind)42) : GameUtil.GetLayerMask(LayerKind.water);
         flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = new DOGetter<float>(TweenCache.Instance.GetZeroAlt)), new DOSetter<float>(state.MoveAlongArcAlt), 82f, _flyTime).SetEase(Ease.Unset).OnComplete(new TweenCallback(state.ResolveHitsAlt));
      }
   }
}
