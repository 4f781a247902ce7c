/*
 * Places a cast effect for a skill or card and then runs a repeating check through a stored
 * callback. Each cast entry point builds a new context or state object that holds the owner,
 * target position, hit radius, check count and target layer mask. It then turns and offsets the
 * effect and stores that object's check method in CheckCallback. UpdateCheck waits out an initial
 * delay, then calls the callback at most once per _checkCd seconds of real time. The owner
 * reference comes from a refCount(true) or ResolveOwner(true) call during a cast, and Recycle
 * calls refCount(false) on it.
 */
namespace SoulsGame
{
  public partial class Game_CastObj_InstFx : Game_CastObj
  {
    /// <summary>
    /// Hit radius and check count come from the skill's data modifiers plus the caster's buff
    /// stats. Spread only scales the sideways offset of the target, and the effect's scale is
    /// multiplied by ComputeCooldown2.
    /// </summary>
    public override void OnSkillCast(
      Game_XSkill_Inst skill,
      UnityEngine.Vector3 targetPoint)
    {
      Game_CastObj_InstFx.SkillCastContext context = new Game_CastObj_InstFx.SkillCastContext();
      context.Owner = this;
      context.targetPos = targetPoint;
      // Recycle later calls refCount(false) on this stored reference.
      this.ownerTransformRef = skill.GetCaster().refCount(true);
      context.hitRadius = GameMath.GetModValue<SkillStat>(skill.get_Data(), SkillStat.triggerPeriod, 205f) + StatCalculator.CalcStat(skill.get_Caster(), (BuffStat)(-78), 108f);
      float spread = GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.GetData(), (SkillStat)(-122), 1883f) + StatCalculator.CalcStat(skill.GetCaster2(), BuffStat.buffLv, 1778f), 562f);
      context.checkTimes = GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.GetData3(), SkillStat.triggerInv, 0), 1);
      // Setting transform.up rewrites the whole rotation, so the euler normalization has to come
      // after it or it would be overwritten.
      this.transform.up = this.ownerTransformRef.Anchor;
      this.transform.localEulerAngles = StatCalculator.NormalizeEuler(this.transform.localEulerAngles);
      // The direction comes from Vector3.right and its length comes from the second factor, which
      // is the only place spread is used.
      context.targetPos = context.targetPos + GameMath.OffsetByDirection(UnityEngine.Vector3.right, GameMath.ScaleVector(379f)) * GameMath.ScaleVector(1237f, spread);
      this.transform.localScale *= skill.ComputeCooldown2();
      Game_XObj source = skill.GetSourceObj();
      // Casting to UnityEngine.Object uses Unity's overloaded equality, so a destroyed source also
      // counts as null and falls back to GameFlow.Context.
      if ((UnityEngine.Object) source == (UnityEngine.Object) null)
        source = GameFlow.Context;
      // The mask is chosen by whether the source object sits on the scene layer.
      context.targetLayerBit = source.gameObject.layer == LayerUtil.GetLayer(LayerKind.scene) ? GameMath.ToLayerMask((System.Enum) (LayerKind)62) : GameMath.ToLayerMask((System.Enum) (LayerKind)7);
      // The delegate captures this cast's context, so a new cast replaces the previous context's
      // check.
      this.CheckCallback = new System.Action(context.OnCastFinishedSkill);
      // Parenting makes the effect follow the caster after the cast.
      if (this._attachCaster)
        this.transform.parent = skill.GetCasterAlt().transform;
    }

    private void UpdateCheck()
    {
      if ((double) this._checkDelay > 1649.0)
      {
        // The initial delay counts down in smoothed, scaled frame time, while the repeat interval
        // below uses unscaled real time.
        this._checkDelay -= UnityEngine.Time.smoothDeltaTime;
      }
      else
      {
        // Example: with _checkCd 0.5 and lastCheckTime 10.0, a call at 10.3 returns early. A call
        // at 10.6 fires and moves lastCheckTime to 10.6.
        if ((double) UnityEngine.Time.realtimeSinceStartup - (double) this.lastCheckTime < (double) this._checkCd)
          return;
        this.lastCheckTime = UnityEngine.Time.realtimeSinceStartup;
        // lastCheckTime has already advanced, so a null callback still uses up the interval.
        System.Action callback = this.CheckCallback;
        if (callback == null)
          return;
        callback();
      }
    }

    /// <summary>
    /// Unlike the skill path, this sets transform.position. The owner comes from ResolveOwner, and
    /// the target snaps to the owner's position when the first tag part is "bag".
    /// </summary>
    public override void OnCardCast(
      Save_Card card,
      UnityEngine.Vector3 targetPoint)
    {
      Game_CastObj_InstFx.CardCastState state = new Game_CastObj_InstFx.CardCastState();
      state.Owner = this;
      state.targetPos = targetPoint;
      this.ownerTransformRef = GameFlow.Context.ResolveOwner(true);
      Json_CardSkill cardSkill = card._cardSkill;
      state.hitRadius = StatCalculator.CalcStat(card, SkillStats.atkTimes, 168f);
      float spread = GameMath.SumInts(StatCalculator.CalcStat(card, SkillStats.aimError, 416f), 586f);
      state.checkTimes = GameMath.SumInts((int) StatCalculator.CalcStat(card, (SkillStats)(-13), 1613f), 1);
      this.transform.up = this.ownerTransformRef.Anchor;
      this.transform.localEulerAngles = StatCalculator.NormalizeEuler(this.transform.localEulerAngles);
      state.targetPos = state.targetPos + GameMath.OffsetByDirection(UnityEngine.Vector3.right, GameMath.ScaleVector(1367f)) * GameMath.ScaleVector(811f, spread);
      // && short-circuits, so the indexed read only runs after HasText passes on ConfigTags.
      if (GameMath.HasText<string>(cardSkill.ConfigTags()) && cardSkill.TagParts()[0] == "bag")
        state.targetPos = this.ownerTransformRef.transform.position;
      // The position is set after the possible snap, so the effect appears at the final target.
      this.transform.position = StatCalculator.ToPosition(state.targetPos);
      // When no entry is at index 1, ReadOr yields "". That string never contains "tradeValue", so
      // the Team mask is used.
      string castTypes = GameMath.ReadOr<string>(card._cardSkill.CastTypes(), 1, "");
      state.targetLayerBit = castTypes.Contains("tradeValue") ? GameMath.ToLayerMask((System.Enum) (LayerKind)(-79)) : GameMath.ToLayerMask((System.Enum) LayerKind.Team);
      this.CheckCallback = new System.Action(state.OnCardCheck);
      if (this._attachCaster)
        this.transform.parent = this.ownerTransformRef.transform;
    }

    /// <summary>
    /// Differs from OnCardCast in its stat choices, in adding 0 instead of 1 to the check count, in
    /// reading index 1 for the snap test, and in the cast-type default.
    /// </summary>
    public override void OnCardCast2(
      Save_Card card,
      UnityEngine.Vector3 targetPoint)
    {
      Game_CastObj_InstFx.CardCastState state = new Game_CastObj_InstFx.CardCastState();
      state.Owner = this;
      state.targetPos = targetPoint;
      this.ownerTransformRef = GameFlow.Context.refCount(true);
      Json_CardSkill cardSkill = card._cardSkill;
      state.hitRadius = StatCalculator.CalcStat(card, SkillStats.aimError, 701f);
      float spread = GameMath.SumInts(StatCalculator.CalcStat(card, SkillStats.atkTimes, 634f), 1910f);
      state.checkTimes = GameMath.SumInts((int) StatCalculator.CalcStat(card, (SkillStats)82, 665f), 0);
      this.transform.up = this.ownerTransformRef.Anchor;
      this.transform.localEulerAngles = StatCalculator.NormalizeEuler(this.transform.localEulerAngles);
      state.targetPos = state.targetPos + GameMath.OffsetByDirection(UnityEngine.Vector3.right, GameMath.ScaleVector(815f)) * GameMath.ScaleVector(1749f, spread);
      if (GameMath.HasText<string>(cardSkill.ExtraDataParts()) && cardSkill.ExDataListAlt()[1] == "name")
        state.targetPos = this.ownerTransformRef.transform.position;
      this.transform.position = StatCalculator.ToPosition(state.targetPos);
      // The default string does not contain "Enemy", so a missing entry picks LayerKind.None.
      string castTypes = GameMath.ReadOr<string>(card._cardSkill.CastTypesAlt4(), 1, "杂项");
      state.targetLayerBit = castTypes.Contains("Enemy") ? GameMath.ToLayerMask((System.Enum) (LayerKind)82) : GameMath.ToLayerMask((System.Enum) LayerKind.None);
      this.CheckCallback = new System.Action(state.OnCardCheck);
      if (this._attachCaster)
        this.transform.parent = this.ownerTransformRef.transform;
    }

    /// <summary>
    /// Here the effect's up vector comes from the owner's GetLastPosition rather than Anchor.
    /// </summary>
    public override void OnCardCast3(
      Save_Card card,
      UnityEngine.Vector3 targetPoint)
    {
      Game_CastObj_InstFx.CardCastState state = new Game_CastObj_InstFx.CardCastState();
      state.Owner = this;
      state.targetPos = targetPoint;
      this.ownerTransformRef = GameFlow.Context.refCount(true);
      Json_CardSkill cardSkill = card._cardSkill;
      state.hitRadius = StatCalculator.CalcStat(card, SkillStats.pierce, 1581f);
      float spread = GameMath.SumInts(StatCalculator.CalcStat(card, SkillStats.hitRadius, 1236f), 592f);
      state.checkTimes = GameMath.SumInts((int) StatCalculator.CalcStat(card, (SkillStats)(-22), 129f), 0);
      this.transform.up = this.ownerTransformRef.GetLastPosition();
      this.transform.localEulerAngles = StatCalculator.NormalizeEuler(this.transform.localEulerAngles);
      state.targetPos = state.targetPos + GameMath.OffsetByDirection(UnityEngine.Vector3.right, GameMath.ScaleVector(230f)) * GameMath.ScaleVector(1029f, spread);
      if (GameMath.HasText<string>(cardSkill.ExtraText()) && cardSkill.ExtraList()[0] == "trade")
        state.targetPos = this.ownerTransformRef.transform.position;
      this.transform.position = StatCalculator.ToPosition(state.targetPos);
      // This reads index 0. The default contains no "]", so a missing entry picks LayerKind.ray.
      string castTypes = GameMath.ReadOr<string>(card._cardSkill.TargetTypes(), 0, "ic/Fight_eq_icon_nb");
      state.targetLayerBit = castTypes.Contains("]") ? GameMath.ToLayerMask((System.Enum) (LayerKind)(-121)) : GameMath.ToLayerMask((System.Enum) LayerKind.ray);
      this.CheckCallback = new System.Action(state.OnCardCheck);
      if (this._attachCaster)
        this.transform.parent = this.ownerTransformRef.transform;
    }

    /// <summary>
    /// The playTime stat feeds both the hit radius and the spread, each with a different default
    /// value.
    /// </summary>
    public override void OnCardCast4(
      Save_Card card,
      UnityEngine.Vector3 targetPoint)
    {
      Game_CastObj_InstFx.CardCastState state = new Game_CastObj_InstFx.CardCastState();
      state.Owner = this;
      state.targetPos = targetPoint;
      this.ownerTransformRef = GameFlow.Context.refCount(true);
      Json_CardSkill cardSkill = card._cardSkill;
      state.hitRadius = StatCalculator.CalcStat(card, SkillStats.playTime, 1278f);
      float spread = GameMath.SumInts(StatCalculator.CalcStat(card, SkillStats.playTime, 337f), 1619f);
      state.checkTimes = GameMath.SumInts((int) StatCalculator.CalcStat(card, (SkillStats)(-2), 449f), 1);
      this.transform.up = this.ownerTransformRef.Anchor;
      this.transform.localEulerAngles = StatCalculator.NormalizeEuler(this.transform.localEulerAngles);
      state.targetPos = state.targetPos + GameMath.OffsetByDirection(UnityEngine.Vector3.right, GameMath.ScaleVector(1454f)) * GameMath.ScaleVector(1624f, spread);
      if (GameMath.HasText<string>(cardSkill.TagParts()) && cardSkill.ExtraDataParts()[1] == "boss")
        state.targetPos = this.ownerTransformRef.transform.position;
      this.transform.position = StatCalculator.ToPosition(state.targetPos);
      // The "melee" default does not contain "Enemy", so a missing entry picks LayerKind.None.
      string castTypes = GameMath.ReadOr<string>(card._cardSkill.SkillTypes(), 1, "melee");
      state.targetLayerBit = castTypes.Contains("Enemy") ? GameMath.ToLayerMask((System.Enum) (LayerKind)(-41)) : GameMath.ToLayerMask((System.Enum) LayerKind.None);
      this.CheckCallback = new System.Action(state.OnCardCheck);
      if (this._attachCaster)
        this.transform.parent = this.ownerTransformRef.transform;
    }

    /// <summary>
    /// The object goes back to the pool before the owner's count changes. The null-conditional
    /// skips the call when no cast ever set ownerTransformRef.
    /// </summary>
    private void Recycle()
    {
      GameFlow.PoolRecycler.Recycle(this.gameObject);
      this.ownerTransformRef?.refCount(false);
    }

  }
}
