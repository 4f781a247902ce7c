/*
 * Launches a flying cast object along a tween and stops it again. Each Cast method builds a fresh
 * state object holding the start position, a shifted target, a direction, a hit radius and a
 * target layer mask. It stores a handle from the caster or the game context in cachedHandle. It
 * then starts a float tween over _flyTime that feeds the state's move setter and calls the state's
 * hit resolution when it completes. The stop methods recycle the gameObject and kill flyTween,
 * then fade, hide or stop the attached Game_Fx, or destroy the object if there is none.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace SoulsGame
{
  public partial class Game_CastObj_Para : Game_CastObj
  {
    /// <summary>
    /// Holds the tween from the latest Cast call so the stop methods can kill it; a new cast
    /// overwrites the reference without killing the earlier tween.
    /// </summary>
    private Tweener flyTween;
    [SerializeField]
    private float _flyTime;

    /// <summary>
    /// Card-driven launch: hit radius and attack count come from the card's stats. The target layer
    /// depends on whether the skill's template string contains "tex/skills/".
    /// </summary>
    public override void CastAt(Save_Card card, Vector3 targetPos)
    {
      CardCastState state = new CardCastState();
      state.owner = this;
      state.targetPos = targetPos;
      cachedHandle = GameFlow.Context.Release(false);
      card._cardSkill.GetInstance(card._lv);
      state.hitRadius = StatCalculator.CalcStat(card, SkillStats.pierce, 423f);
      // attCount is the combined attack-times value and scales how far the target is shifted
      // sideways below.
      float attCount = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.atkTimes, 1468f), 1636f);
      state.startPos = transform.position;
      state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1245f)) * GameUtil.ScaleVector(1030f, attCount);
      Vector3 vector3 = state.targetPos - state.startPos;
      // The z component is overwritten before normalizing, so dir combines the planar
      // start-to-target difference with a fixed z, and its planar part is shorter than a unit
      // vector.
      vector3.z = 830f;
      state.dir = vector3.normalized;
      // Reads entry 0 of the skill's template data and falls back to the given string; only the
      // substring test below uses it.
      string fxName = GameUtil.ReadOr<string>(card._cardSkill.GetTlpData(), 0, "ⅩⅦ");
      state.targetLayerBit = fxName.Contains("tex/skills/") ? GameUtil.ToLayerMask(LayerKind.Monster) : GameUtil.ToLayerMask(LayerKind.Cube);
      // The delegates capture this call's own state, so each cast moves and resolves
      // independently; flyTween only tracks the newest one.
      flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 657f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHitsAlt));
    }

    private void OnFlyEnd()
    {
      // The null-conditional makes this a no-op when no Cast method has stored a handle yet.
      cachedHandle?.Acquire(true);
    }

    private void StopAndFade()
    {
      GameFlow.PoolRecycler.Recycle(gameObject);
      if (flyTween != null)
        flyTween.Kill();
      // Unity's overloaded == treats a destroyed object as null, so the effect handling is skipped
      // once this component is gone.
      if (this == null)
        return;
      Game_Fx component = GetComponent<Game_Fx>();
      if (component != null)
        component.fadeOut();
      else
        ObjectUtil.DestroyObject(gameObject);
    }

    private void PlayEffect()
    {
      cachedHandle?.Acquire(true);
    }

    private void ShowEffect2()
    {
      cachedHandle?.Release(true);
    }

    /// <summary>
    /// Skill-driven launch: the radius is the skill's hit-radius modifier plus the caster's
    /// RadiusUp buff. The mask is the Enemy layer when the caster sits on the Player layer,
    /// otherwise the Effect layer.
    /// </summary>
    public override void CastAtSkill(Game_XSkill_Inst skillInst, Vector3 targetPos)
    {
      FlightState state = new FlightState();
      state.owner = this;
      state.targetPos = targetPos;
      cachedHandle = skillInst.GetCaster2().refCount(false);
      state.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.GetData(), SkillStat.hitRadius, 714f) + StatCalculator.CalcStat(skillInst.rCaster, BuffStat.RadiusUp, 1981f);
      float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.GetData3(), SkillStat.Range, 62f) + StatCalculator.CalcStat(skillInst.FetchCaster(), BuffStat.RangeUp, 121f), 436f);
      state.startPos = transform.position;
      state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(428f)) * GameUtil.ScaleVector(1615f, spread);
      Vector3 vector3 = state.targetPos - state.startPos;
      vector3.z = 1731f;
      state.dir = vector3.normalized;
      Game_XObj gameXobj = skillInst.Caster();
      // Without a caster, the game context's layer decides the mask instead.
      if (gameXobj == null)
        gameXobj = GameFlow.Context;
      state.targetLayerBit = gameXobj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Player) ? GameUtil.ToLayerMask(LayerKind.Enemy) : GameUtil.ToLayerMask(LayerKind.Effect);
      flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 1447f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
    }

    /// <summary>
    /// Same flow as CastAtSkill, but it reads zone and angle stats, compares the caster with the
    /// None layer and picks between Ground and Player.
    /// </summary>
    public override void CastFromSkill2(Game_XSkill_Inst skillInst, Vector3 targetPos)
    {
      FlightState state = new FlightState();
      state.owner = this;
      state.targetPos = targetPos;
      cachedHandle = skillInst.GetOwnerObj().Acquire(true);
      state.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.Data, SkillStat.zoc, 687f) + StatCalculator.CalcStat(skillInst.GetCaster2(), BuffStat.ZoneUp, 672f);
      float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.GetData3(), SkillStat.Angle, 1198f) + StatCalculator.CalcStat(skillInst.GetOwner(), BuffStat.SpreadUp, 1647f), 1587f);
      state.startPos = transform.position;
      state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(219f)) * GameUtil.ScaleVector(1095f, spread);
      Vector3 vector3 = state.targetPos - state.startPos;
      vector3.z = 478f;
      state.dir = vector3.normalized;
      Game_XObj gameXobj = skillInst.FetchCaster();
      if (gameXobj == null)
        gameXobj = GameFlow.Context;
      state.targetLayerBit = gameXobj.gameObject.layer == LayerUtil.GetLayer(LayerKind.None) ? GameUtil.ToLayerMask(LayerKind.Ground) : GameUtil.ToLayerMask(LayerKind.Player);
      // Unlike the other casts, this tween uses Ease.Unset instead of Ease.Linear.
      flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 1123f, _flyTime).SetEase(Ease.Unset).OnComplete(new TweenCallback(state.ResolveHits));
    }

    /// <summary>
    /// Same flow again: it reads cd and Spread modifiers and picks Obstacle when the caster is on
    /// the Team layer, water otherwise.
    /// </summary>
    public override void CastToTarget(Game_XSkill_Inst skillInst, Vector3 targetPos)
    {
      FlightState state = new FlightState();
      state.owner = this;
      state.targetPos = targetPos;
      cachedHandle = skillInst.Caster().Acquire(false);
      state.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.RawData(), SkillStat.cd, 627f) + StatCalculator.CalcStat(skillInst.GetCasterAlt(), BuffStat.AreaUp, 1610f);
      float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.rData, SkillStat.Spread, 369f) + StatCalculator.CalcStat(skillInst.GetTarget(), BuffStat.exDamage, 1092f), 1656f);
      state.startPos = transform.position;
      state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1998f)) * GameUtil.ScaleVector(1643f, spread);
      Vector3 vector3 = state.targetPos - state.startPos;
      vector3.z = 1476f;
      state.dir = vector3.normalized;
      Game_XObj gameXobj = skillInst.Caster();
      if (gameXobj == null)
        gameXobj = GameFlow.Context;
      state.targetLayerBit = gameXobj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? GameUtil.ToLayerMask(LayerKind.Obstacle) : GameUtil.ToLayerMask(LayerKind.water);
      flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 1674f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
    }

    private void StopFlyEffect()
    {
      GameFlow.PoolRecycler.Recycle(gameObject);
      if (flyTween != null)
        flyTween.Kill();
      if (this == null)
        return;
      Game_Fx component = GetComponent<Game_Fx>();
      if (component != null)
        component.Hide();
      else
        ObjectUtil.DestroyObject(gameObject);
    }

    /// <summary>
    /// Kill(true) completes the tween before killing it, so the OnComplete hit resolution still
    /// runs. StopFlyEffect's plain Kill() skips that step.
    /// </summary>
    private void StopFlyEffectInstant()
    {
      GameFlow.PoolRecycler.Recycle(gameObject);
      if (flyTween != null)
        flyTween.Kill(true);
      if (this == null)
        return;
      Game_Fx component = GetComponent<Game_Fx>();
      if (component != null)
        component.StopImmediate();
      else
        ObjectUtil.DestroyObject(gameObject);
    }
  }
}
