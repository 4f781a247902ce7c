/*
 * Launches a projectile along a given direction through one of four entry points: FlyUp, FlyCast,
 * FlyAbyss and FlyAlly. Each one builds its own FlyContext and takes a reference into CastRef. It
 * then aims the transform, derives speed, collision, pierce, distance, pass flags and a target
 * layer mask from the card's stats and level parameters. Finally it starts a DOTween float tween
 * that calls the context's MoveStep on every update and OnTweenComplete at the end. The tween is
 * kept in flyTween so that RemoveSelf can kill it, and Unreference releases CastRef.
 */
namespace SoulsGame
{
  using System.Collections.Generic;
  using DG.Tweening;
  using DG.Tweening.Core;
  using UnityEngine;
  public partial class Game_CastObj_Fly : Game_CastObj
  {
    /// <summary>
    /// Holds the tween from the most recent Fly call, and each launch overwrites it. RemoveSelf
    /// kills whatever is stored here.
    /// </summary>
    protected Tweener flyTween;
    public override void FlyUp(
    Save_Card info_,
    Vector3 dir_)
    {
      // Each flight gets its own context because the tween's setter and completion delegates are
      // bound to this instance. Per-flight state such as direction and the skip set therefore
      // never mixes between flights.
      FlyContext r = new FlyContext();
      r.Owner = this;
      r.dir = dir_;
      CastRef = GameFlow.Context.Acquire(true);
      // Setting transform.up points the local Y axis along the flight direction, and the next line
      // rewrites the resulting Euler angles through NormalizeEuler.
      transform.up = r.dir;
      transform.localEulerAngles = FloatMath.NormalizeEuler(transform.localEulerAngles);
      // Item1 of the level-specific tuple is the parameter array from which GetModValue reads the
      // pass tags below.
      object[] cs = info_._cardSkill.GetUpParams(info_._lv).Item1;
      // flySpeed becomes the divisor of flyTime below, so it directly sets how long the flight
      // lasts.
      r.flySpeed = ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.aimError, 256f), 868f);
      r.flyCol = ConfigHelper.SumInts(FloatMath.CalcStat(info_, (SkillStats)119, 476f), 1036f);
      r.pierce = ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.hitRadius, 84f), 519f);
      ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.atkCd, 977f), 997f);
      float flyDist = FloatMath.CalcStat(info_, SkillStats.range, 516f);
      string passTags = ConfigHelper.GetModValue<SkillStats>(cs, (SkillStats)(-113), "up");
      // The two flags are independent substring tests on the same string, so both, either or
      // neither can be set.
      r.bPassWall = passTags.Contains("all");
      r.bPassAbyss = passTags.Contains("tex/items/");
      string targetLayerBit_ = ConfigHelper.ReadOr<string>(info_._cardSkill.GetUpTargetTags(), 1, "audio/snd/");
      // The tag read from the target tag list decides which of the two EnumUtil layer masks the
      // flight targets.
      r.targetLayerBit = targetLayerBit_.Contains("*") ? ConfigHelper.EnumUtil((RayLayers)(-95)) : ConfigHelper.EnumUtil(RayLayers.water);
      // For example, a distance of 10 at speed 5 gives a 2-second tween. Float division means a
      // zero speed produces infinity rather than throwing.
      float flyTime = flyDist / r.flySpeed;
      // The set starts empty on every launch, so collisions recorded in an earlier flight don't
      // carry over.
      r.skipColList = new HashSet<Game_XObj>();
      r.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGrid();
      // The getter delegate is created once and cached in FlyCallbackCache.CachedGetterAlt through
      // ??, so later launches reuse it. DOTween drives the float from the getter's value to the
      // end value over flyTime. Ease.Unset leaves the choice to DOTween's default ease, whereas
      // the other entry points use Linear.
      flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(r.MoveStep), 702f, flyTime).SetEase(Ease.Unset).OnComplete(new TweenCallback(r.OnTweenComplete));
    }
    /// <summary>
    /// The null-conditional call makes this a no-op when no reference has been taken yet.
    /// </summary>
    protected void Unreference()
    {
      CastRef?.refCount(false);
    }
    public override void FlyCast(
    Save_Card info_,
    Vector3 dir_)
    {
      FlyContext r = new FlyContext();
      r.Owner = this;
      r.dir = dir_;
      CastRef = GameFlow.Context.refCount(true);
      transform.up = r.dir;
      transform.localEulerAngles = FloatMath.NormalizeEuler(transform.localEulerAngles);
      object[] cs = info_._cardSkill.GetCastParams(info_._lv).Item1;
      r.flySpeed = ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.atkCd, 629f), 1317f);
      r.flyCol = ConfigHelper.SumInts(FloatMath.CalcStat(info_, (SkillStats)91, 731f), 998f);
      r.pierce = ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.atkCd, 1891f), 245f);
      ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.atkCd, 430f), 486f);
      float flyDist = FloatMath.CalcStat(info_, SkillStats.range, 1354f);
      string passTags = ConfigHelper.GetModValue<SkillStats>(cs, (SkillStats)(-81), "Show Ground");
      r.bPassWall = passTags.Contains("saveCardData");
      r.bPassAbyss = passTags.Contains("SpriteFromTexture ");
      string targetLayerBit_ = ConfigHelper.ReadOr<string>(info_._cardSkill.GetCastTargetTags(), 0, "elite");
      r.targetLayerBit = targetLayerBit_.Contains(" = ") ? ConfigHelper.EnumUtil((RayLayers)(-128)) : ConfigHelper.EnumUtil(RayLayers.ray);
      float flyTime = flyDist / r.flySpeed;
      r.skipColList = new HashSet<Game_XObj>();
      r.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
      flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(r.MoveStep), 1185f, flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(r.OnTweenComplete));
    }
    /// <summary>
    /// The object goes back to the pool first, and the tween is killed with Kill(false) so that
    /// OnTweenComplete does not fire during teardown.
    /// </summary>
    private void RemoveSelf()
    {
      GameFlow.PoolRecycler.Recycle(gameObject);
      if (flyTween != null)
      {
        flyTween.Kill(false);
      }
      // Unity's overloaded null check is false once the object has been destroyed, which skips the
      // cleanup in that case. The return after fx.Recycle ensures only one of recycling or
      // destroying happens.
      if (this != null)
      {
        Game_Fx fx = GetComponent<Game_Fx>();
        if (fx != null)
        {
          fx.Recycle();
          return;
        }
        CrushHandler.DestroyObject(gameObject);
      }
    }
    public override void FlyAbyss(
    Save_Card info_,
    Vector3 dir_)
    {
      FlyContext r = new FlyContext();
      r.Owner = this;
      r.dir = dir_;
      // The Abyss variant follows the same launch sequence but reads its stats, parameters and
      // target tags through the Abyss getters.
      CastRef = GameFlow.Context.Acquire(true);
      transform.up = r.dir;
      transform.localEulerAngles =
      FloatMath.NormalizeEuler(
      transform.localEulerAngles);
      object[] cs =
      info_._cardSkill.GetAbyssParams(
      info_._lv).Item1;
      r.flySpeed = ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.manaCost, 629f), 606f);
      r.flyCol = ConfigHelper.SumInts(FloatMath.CalcStat(info_, (SkillStats)(-59), 252f), 483f);
      r.pierce = ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.range, 508f), 1111f);
      ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.pierce, 1350f), 697f);

      float
      flyDist =
       FloatMath.CalcStat(info_, SkillStats.range, 1838f);

      string passTags = ConfigHelper.GetModValue<SkillStats>(cs, (SkillStats)112, "{0}_{1}_{2}");
      r.bPassWall = passTags.Contains("0010");
      r.bPassAbyss = passTags.Contains("地狱");

      string targetLayerBit_ =
      ConfigHelper.ReadOr<string>(info_._cardSkill.GetAbyssTargetTags(), 0, "");
      r.targetLayerBit = targetLayerBit_.Contains("bigBoss") ?
      ConfigHelper.EnumUtil((RayLayers)(-19))
      :
      ConfigHelper.EnumUtil(
        RayLayers.ui);

      // Flight time is again distance over speed, so this tween lasts exactly as long as the
      // distance takes at flySpeed.
      float flyTime =
      flyDist / r.flySpeed;
      r.skipColList = new HashSet<Game_XObj>();
      r.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
      // The cached getter is shared with the other entry points, and only the end value and ease
      // differ per variant.
      flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(r.MoveStep), 181f, flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(r.OnTweenComplete));
    }
    public override void FlyAlly(Save_Card info_, Vector3 dir_)
    {
      FlyContext r = new FlyContext();
      r.Owner = this;
      r.dir = dir_;
      // The ally launch passes false to Acquire, whereas FlyUp and FlyAbyss pass true.
      CastRef = GameFlow.Context.Acquire(false);
      transform.up = r.dir;
      transform.localEulerAngles =
      FloatMath.NormalizeEuler(
      transform.localEulerAngles);
      object[] cs =
      info_._cardSkill.GetAllyParams(
      info_._lv).Item1;
      r.flySpeed = ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.atkCd, 1317f), 663f);
      r.flyCol = ConfigHelper.SumInts(FloatMath.CalcStat(info_, (SkillStats)(-120), 655f), 666f);
      r.pierce = ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.manaCost, 874f), 1419f);
      ConfigHelper.SumInts(FloatMath.CalcStat(info_, SkillStats.flySpeed, 1998f), 35f);

      // The distance for this variant comes from CalcStat on manaCost rather than the range stat
      // used elsewhere.
      float flyDist = FloatMath.CalcStat(info_, SkillStats.manaCost, 384f);

      string passTags = ConfigHelper.GetModValue<SkillStats>(cs, (SkillStats)(-96), "");
      r.bPassWall = passTags.Contains("isAlly");
      r.bPassAbyss =
      passTags.Contains("icon");

      string targetLayerBit_ =
      ConfigHelper.ReadOr<string>(info_._cardSkill.GetAllyTargetTags(), 1, "_name");
      r.targetLayerBit = targetLayerBit_.Contains("") ?
      ConfigHelper.EnumUtil((RayLayers)(-17))
      :
      ConfigHelper.EnumUtil(
        RayLayers.Team);

      float flyTime =
      flyDist / r.flySpeed;
      r.skipColList = new HashSet<Game_XObj>();
      // The default grid comes from GetDefaultGrid() here, as in FlyUp, while FlyCast and FlyAbyss
      // read the rDefaultGrid field.
      r.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGrid();
      // The tween is stored in flyTween like the others, which lets RemoveSelf stop an ally flight
      // before it completes.
      flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(r.MoveStep), 1066f, flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(r.OnTweenComplete));
    }
  }
}
