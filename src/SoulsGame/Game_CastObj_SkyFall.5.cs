/*
 * Launches a falling cast object toward a point near a given position and later ends its flight.
 * Each Cast*Fall entry point creates a fresh state holding this owner, start and target positions,
 * a hit radius and a target layer bit, with the numbers read from a card's or skill instance's
 * parameters. It then moves this object to the start point and starts a DOTween float tween whose
 * setter is the state's UpdatePosition and whose completion callback is its OnFlyComplete. The
 * tween is kept in flyTween and the handle in FlyRefHandle; CleanupFlight and StopFlight use
 * flyTween to end the flight, and AcquireRef and ReleaseRef2 act on FlyRefHandle.
 */
namespace SoulsGame;

public partial class Game_CastObj_SkyFall : Game_CastObj
{
    public override void CastManaFall(
      Save_Card card,
      UnityEngine.Vector3 position)
    {
      // A new state object per call keeps overlapping casts from sharing values; it also supplies
      // the tween's setter and completion callback below.
      Game_CastObj_SkyFall.CastState state = new Game_CastObj_SkyFall.CastState();
      state.owner = this;
      state.targetPos = position;
      // Only the first item of the tuple returned for the card's level is used as the modifier
      // argument array.
      object[] args = card._cardSkill.GetManaParams(card._lv).Item1;
      state.hitRadius = GameUtil.GetModValue<SkillStats>(args, SkillStats.manaCost, 108f);
      // spread joins the modifier lookup with a constant through SumInts and then scales the
      // sideways offset on the next line.
      float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(args, SkillStats.manaCost, 1488f), 1492f);
      // targetPos is shifted by OffsetByDirection on Vector3.right times a ScaleVector value that
      // depends on spread, so the landing point need not equal the passed position.
      state.targetPos += GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.ScaleVector(1765f)) * GameUtil.ScaleVector(1071f, spread);
      // The start point is derived from the already-shifted target plus _fromPos, so this line
      // must follow the offset line.
      state.startPos = state.targetPos + this._fromPos;
      // The object is placed at the start point before the tween exists, so the first tween update
      // begins from there.
      this.transform.position = state.startPos;
      FlyRefHandle = GameFlow.Context;
      FlyRefHandle.Release(false);
      // ReadOr takes entry 1 of the tag list, or the fallback string when that entry can't be
      // read; the result decides the target layer.
      string tags = GameUtil.ReadOr<string>(card._cardSkill.GetTagList(), 1, "noBlock");
      state.targetLayerBit = tags.Contains("\n\n") ? GameUtil.ToEnumLayer(LayerKind.Enemy) : GameUtil.ToEnumLayer(LayerKind.Player);
      // The getter delegate is built once, stored in the static TweenCache field and reused by
      // later casts; the tween runs from the getter's value to the end value over _flyTime with
      // Ease.Unset.
      this.flyTween = DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.DOTween.To(Game_CastObj_SkyFall.TweenCache.cachedTargetGetter ?? (Game_CastObj_SkyFall.TweenCache.cachedTargetGetter = new DG.Tweening.Core.DOGetter<float>(Game_CastObj_SkyFall.TweenCache.Instance.ReadZeroAlt)), new DG.Tweening.Core.DOSetter<float>(state.UpdatePosition), 727f, this._flyTime), DG.Tweening.Ease.Unset), new DG.Tweening.TweenCallback(state.OnFlyComplete));
    }

    public override void CastHitRadiusFall(
      Save_Card card,
      UnityEngine.Vector3 position)
    {
      Game_CastObj_SkyFall.CastState state = new Game_CastObj_SkyFall.CastState();
      state.owner = this;
      state.targetPos = position;
      object[] args = card._cardSkill.GetHitParams(card._lv).Item1;
      state.hitRadius = GameUtil.GetModValue<SkillStats>(args, SkillStats.hitRadius, 370f);
      float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(args, SkillStats.atkTimes, 1473f), 535f);
      state.targetPos += GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.ScaleVector(500f)) * GameUtil.ScaleVector(1869f, spread);
      state.startPos = state.targetPos + this._fromPos;
      this.transform.position = state.startPos;
      FlyRefHandle = GameFlow.Context;
      FlyRefHandle.Retain(false);
      string tags = GameUtil.ReadOr<string>(card._cardSkill.GetHitTags(), 1, "");
      state.targetLayerBit = tags.Contains("携带补给不足，需要花费{0}金币补充，确定继续吗？") ? GameUtil.ToEnumLayer(LayerKind.Ground) : GameUtil.ToEnumLayer(LayerKind.Effect);
      // Same tween shape as CastManaFall, but with Ease.Linear and a different end value.
      this.flyTween = DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.DOTween.To(Game_CastObj_SkyFall.TweenCache.cachedTargetGetter ?? (Game_CastObj_SkyFall.TweenCache.cachedTargetGetter = new DG.Tweening.Core.DOGetter<float>(Game_CastObj_SkyFall.TweenCache.Instance.ReadZeroAlt)), new DG.Tweening.Core.DOSetter<float>(state.UpdatePosition), 80f, this._flyTime), DG.Tweening.Ease.Linear), new DG.Tweening.TweenCallback(state.OnFlyComplete));
    }

    /// <summary>
    /// The object goes back to the pool first; the tween is then killed with complete set to false,
    /// so OnFlyComplete is not invoked by the kill.
    /// </summary>
    private void CleanupFlight()
    {
      GameFlow.PoolRecycler.Recycle(this.gameObject);
      if (this.flyTween != null)
        DG.Tweening.TweenExtensions.Kill((DG.Tweening.Tween) this.flyTween, false);
      // Unity's overloaded comparison treats a destroyed component as null, so nothing more runs
      // once this object is gone.
      if (!((UnityEngine.Object) this != (UnityEngine.Object) null))
        return;
      // With a Game_Fx component the object is despawned through it; without one the GameObject is
      // destroyed directly.
      Game_Fx component = this.GetComponent<Game_Fx>();
      if ((UnityEngine.Object) component != (UnityEngine.Object) null)
        component.Despawn();
      else
        ObjectUtil.SafeDestroy(this.gameObject);
    }

    public override void CastPierceFall(
      Save_Card card,
      UnityEngine.Vector3 position)
    {
      Game_CastObj_SkyFall.CastState state = new Game_CastObj_SkyFall.CastState();
      state.owner = this;
      state.targetPos = position;
      object[] args = card._cardSkill.GetPierceParams(card._lv).Item1;
      // Here the radius comes from the pierce modifier and spread from the aimError modifier.
      state.hitRadius = GameUtil.GetModValue<SkillStats>(args, SkillStats.pierce, 1295f);
      float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(args, SkillStats.aimError, 435f), 1007f);
      state.targetPos += GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.ScaleVector(776f)) * GameUtil.ScaleVector(6f, spread);
      state.startPos = state.targetPos + this._fromPos;
      this.transform.position = state.startPos;
      FlyRefHandle = GameFlow.Context;
      FlyRefHandle.Retain(true);
      // Reads entry 0 of the target tags, while CastRangeFall reads entry 1 of the same list.
      string tags = GameUtil.ReadOr<string>(card._cardSkill.GetTargetTags(), 0, "Mouse ScrollWheel");
      state.targetLayerBit = tags.Contains("tn") ? GameUtil.ToEnumLayer(LayerKind.Monster) : GameUtil.ToEnumLayer(LayerKind.Team);
      this.flyTween = DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.DOTween.To(Game_CastObj_SkyFall.TweenCache.cachedTargetGetter ?? (Game_CastObj_SkyFall.TweenCache.cachedTargetGetter = new DG.Tweening.Core.DOGetter<float>(Game_CastObj_SkyFall.TweenCache.Instance.ReadZeroAlt)), new DG.Tweening.Core.DOSetter<float>(state.UpdatePosition), 385f, this._flyTime), DG.Tweening.Ease.Unset), new DG.Tweening.TweenCallback(state.OnFlyComplete));
    }

    public override void CastRangeFall(
      Save_Card card,
      UnityEngine.Vector3 position)
    {
      Game_CastObj_SkyFall.CastState state = new Game_CastObj_SkyFall.CastState();
      state.owner = this;
      state.targetPos = position;
      object[] args = card._cardSkill.GetRangeParams(card._lv).Item1;
      // The radius comes from the range modifier; spread again uses aimError.
      state.hitRadius = GameUtil.GetModValue<SkillStats>(args, SkillStats.range, 628f);
      float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(args, SkillStats.aimError, 1348f), 1913f);
      state.targetPos += GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.ScaleVector(1303f)) * GameUtil.ScaleVector(1070f, spread);
      state.startPos = state.targetPos + this._fromPos;
      this.transform.position = state.startPos;
      FlyRefHandle = GameFlow.Context;
      FlyRefHandle.Release(true);
      string tags = GameUtil.ReadOr<string>(card._cardSkill.GetTargetTags(), 1, "Glb");
      state.targetLayerBit = tags.Contains("Rotate Camera") ? GameUtil.ToEnumLayer(LayerKind.Obstacle) : GameUtil.ToEnumLayer(LayerKind.Effect);
      this.flyTween = DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.DOTween.To(Game_CastObj_SkyFall.TweenCache.cachedTargetGetter ?? (Game_CastObj_SkyFall.TweenCache.cachedTargetGetter = new DG.Tweening.Core.DOGetter<float>(Game_CastObj_SkyFall.TweenCache.Instance.ReadZeroAlt)), new DG.Tweening.Core.DOSetter<float>(state.UpdatePosition), 170f, this._flyTime), DG.Tweening.Ease.Linear), new DG.Tweening.TweenCallback(state.OnFlyComplete));
    }

    private void AcquireRef()
    {
      // Does nothing until a cast has assigned a handle.
      if (this.FlyRefHandle == null)
        return;
      this.FlyRefHandle.Release(true);
    }

    public override void CastCasterFall(
      Game_XSkill_Inst skillInst,
      UnityEngine.Vector3 position)
    {
      // Uses FlyStateWithInst instead of CastState, and every value comes from the skill instance
      // and its caster rather than a card.
      Game_CastObj_SkyFall.FlyStateWithInst state = new Game_CastObj_SkyFall.FlyStateWithInst();
      state.owner = this;
      state.targetPos = position;
      // The handle here is the result of Retain on the fetched caster, not GameFlow.Context.
      this.FlyRefHandle = skillInst.FetchCaster().Retain(true);
      // Radius is the skill's range modifier plus what StatCalculator returns for the caster's
      // RangeAdd stat, so caster stats can widen it.
      state.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.GetData2(), SkillStat.range, 40f) + StatCalculator.CalcStat(skillInst.GetCaster(), BuffStat.RangeAdd, 1249f);
      // The caster's SpreadAdd stat, read through rCaster, is added to the aimError modifier
      // before SumInts with the constant.
      float spread = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.GetData2(), SkillStat.aimError, 226f) + StatCalculator.CalcStat(skillInst.rCaster, BuffStat.SpreadAdd, 1991f), 250f);
      state.targetPos += GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.ScaleVector(1160f)) * GameUtil.ScaleVector(1641f, spread);
      state.startPos = state.targetPos + this._fromPos;
      this.transform.position = state.startPos;
      Game_XObj caster = skillInst.get_Caster();
      // A missing or destroyed caster falls back to GameFlow.Context, so the layer check below
      // always has an object to read.
      if ((UnityEngine.Object) caster == (UnityEngine.Object) null)
        caster = GameFlow.Context;
      // The target layer depends on whether the caster's GameObject is on the None layer, instead
      // of on skill tags.
      state.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.None) ? GameUtil.ToEnumLayer(LayerKind.Ally) : GameUtil.ToEnumLayer(LayerKind.Player);
      // Unlike the card-based paths, this uses the separately cached source getter built from
      // ReadZero.
      this.flyTween = DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.DOTween.To(Game_CastObj_SkyFall.TweenCache.cachedSourceGetter ?? (Game_CastObj_SkyFall.TweenCache.cachedSourceGetter = new DG.Tweening.Core.DOGetter<float>(Game_CastObj_SkyFall.TweenCache.Instance.ReadZero)), new DG.Tweening.Core.DOSetter<float>(state.UpdatePosition), 966f, this._flyTime), DG.Tweening.Ease.Unset), new DG.Tweening.TweenCallback(state.OnFlyComplete));
    }

    private void ReleaseRef2()
    {
      // No-op without a handle; otherwise passes false to refCount on it.
      if (this.FlyRefHandle == null)
        return;
      this.FlyRefHandle.refCount(false);
    }

    /// <summary>
    /// Same sequence as CleanupFlight, except that a present Game_Fx is stopped with StopFx instead
    /// of despawned.
    /// </summary>
    private void StopFlight()
    {
      GameFlow.PoolRecycler.Recycle(this.gameObject);
      if (this.flyTween != null)
        DG.Tweening.TweenExtensions.Kill((DG.Tweening.Tween) this.flyTween, false);
      if (!((UnityEngine.Object) this != (UnityEngine.Object) null))
        return;
      Game_Fx component = this.GetComponent<Game_Fx>();
      if ((UnityEngine.Object) component != (UnityEngine.Object) null)
        component.StopFx();
      else
        ObjectUtil.SafeDestroy(this.gameObject);
    }
}
