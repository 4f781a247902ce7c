/*
 * Configures a beam skill object and then drives it once per frame. initSkillInst and
 * initSkillInst_old each aim the transform, fill a fresh BeamFollowState from skill parameters and
 * caster stats, may start a z-rotation tween, and bind state.CastBeam to tickAction, which Update
 * calls every frame. Until an initializer runs, tickAction is null and Update does nothing.
 * OnEnable and OnDisable register or recycle the GameObject with GameFlow.PoolRecycler and raise
 * or lower CurrentTarget's ref count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace SoulsGame
{
  public partial class Game_CastObj_Beam : Game_CastObj
  {
    public override void initSkillInst(Game_XSkill_Inst skillInst, Vector3 dir)
    {
      // Each call makes its own state object, so no values carry over when a pooled beam is
      // reused.
      BeamFollowState state = new BeamFollowState();
      state.me = this;
      CurrentTarget = skillInst.GetCaster2().refCount(true);
      // Setting transform.up points local up along dir; the euler angles are then normalized so
      // the z offsets below start from a normalized angle.
      base.transform.up = dir;
      base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
      state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData2(), SkillParam2.flyCount, 749f), 1686f) + CardDraw.CalcStat(skillInst.GetCaster(), ModType.fatalPower, 283f);
      state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData2(), SkillParam2.pierceCount, 1), 0) + (int)CardDraw.CalcStat(skillInst.rCaster, ModType.pierceAdd, 911f);
      state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.rangeMin, 1) + (int)CardDraw.CalcStat(skillInst.FetchCaster(), ModType.reflectAdd, 1317f) + 1, 1);
      UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.beamSpeed, 200f) + CardDraw.CalcStat(skillInst.GetCaster(), ModType.speedAdd, 1373f), 1042f);
      state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), SkillParam2.checkTimes, 1);
      string text = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.wallTag, "goblin");
      state.bPassWall = text.Contains("team0Count");
      state.casterObj = skillInst.FetchCaster();
      // Falls back to GameFlow.Context when the skill has no caster, so the layer check below
      // always has an object to read.
      if (state.casterObj == null)
      {
        state.casterObj = GameFlow.Context;
      }
      UnityExtensions.ReadOr<string>(skillInst.GetNameData(), 1, "copy len not match");
      // Targets the side opposite the caster: a caster on the Team layer hits the opponent layer,
      // and any other caster hits the Team layer.
      state.targetLayerBit = ((state.casterObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team)) ? UnityExtensions.GetLayerBit(LayerKind.opponent) : UnityExtensions.GetLayerBit(LayerKind.Team));
      state.exData = skillInst.GetExDataList();
      // The sweep runs only when extra data exists and its index-1 string matches; it reads fromZ,
      // toZ and duration from indexes 8, 3 and 2.
      if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 1, "") == "copycatcopycatcopycatcopycatcopycatcopycat")
      {
        float fromZ = UnityExtensions.ReadOr<float>(state.exData, 8, 1627f);
        float toZ = UnityExtensions.ReadOr<float>(state.exData, 3, 1495f);
        float duration = UnityExtensions.ReadOr<float>(state.exData, 2, 1566f);
        // For example, with z at 10, fromZ 30 and toZ -30, the beam snaps to 40 and then rotates
        // linearly to -20 over duration; FastBeyond360 lets the tween turn past a full circle.
        Vector3 vector = base.transform.localEulerAngles;
        Vector3 target = vector;
        vector.z += fromZ;
        target.z += toZ;
        base.transform.localEulerAngles = vector;
        base.transform.DOLocalRotate(target, duration, RotateMode.FastBeyond360).SetEase(Ease.Linear);
      }
      // A skip set exists only when checkTimes is below 1; for 0 it is created, and for 1 or more
      // it stays null.
      state.skipObjSet = ((state.checkTimes < 1) ? new HashSet<Game_XObj>() : null);
      // Each entry pairs a hit object with two vectors; capacity 96 is preallocated.
      state.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>(96);
      // realtimeSinceStartup ignores Time.timeScale, so beam timing stays the same when the game
      // is slowed or paused.
      this.startTime = Time.realtimeSinceStartup;
      // The delegate captures the state object, which lives as long as tickAction keeps it.
      this.tickAction = new Action(state.CastBeam);
      if (this._attachCaster)
      {
        base.transform.parent = skillInst.GetCasterAlt().transform;
      }
    }

    /// <summary>
    /// Runs the tick bound by the last initializer call, if there was one.
    /// </summary>
    private void Update()
    {
      Action action = this.tickAction;
      if (action == null)
      {
        return;
      }
      action();
    }

    /// <summary>
    /// Same sequence as initSkillInst, but with other parameter keys, target layers voidness and
    /// neutral, RotateMode.Fast, and the caster taken from GetLockTarget.
    /// </summary>
    public override void initSkillInst_old(Game_XSkill_Inst skillInst, Vector3 dir)
    {
      BeamFollowState state = new BeamFollowState();
      state.me = this;
      CurrentTarget = skillInst.rCaster.refCount(true);
      base.transform.up = dir;
      base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
      state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.flyColBase, 800f), 646f) + CardDraw.CalcStat(skillInst.GetOwner(), ModType.atkTimes, 1376f);
      state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.pierceBase, 1), 1) + (int)CardDraw.CalcStat(skillInst.rCaster, ModType.pierceBonus, 1365f);
      state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.playTime, 1) + (int)CardDraw.CalcStat(skillInst.GetCaster(), ModType.reflectBonus, 413f) + 1, 1);
      UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), SkillParam2.beamWidth, 1661f) + CardDraw.CalcStat(skillInst.FetchCaster(), ModType.widthBonus, 949f), 952f);
      state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), SkillParam2.checkCount, 0);
      string text = UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.nameTag, "saveCardData");
      state.bPassWall = text.Contains("wall");
      state.casterObj = skillInst.GetLockTarget();
      if (state.casterObj == null)
      {
        state.casterObj = GameFlow.Context;
      }
      UnityExtensions.ReadOr<string>(skillInst.GetCastTypeData3(), 1, "ParticleEffectsLibrary-ParticleEffectSpawnOffset: Not all arrays match length, double check counts.");
      state.targetLayerBit = ((state.casterObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team)) ? UnityExtensions.GetLayerBit(LayerKind.voidness) : UnityExtensions.GetLayerBit(LayerKind.neutral));
      state.exData = skillInst.GetExData();
      if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 1, "noTag") == "aimSelf")
      {
        float fromZ = UnityExtensions.ReadOr<float>(state.exData, 0, 1875f);
        float toZ = UnityExtensions.ReadOr<float>(state.exData, 4, 712f);
        float duration = UnityExtensions.ReadOr<float>(state.exData, 6, 786f);
        Vector3 vector = base.transform.localEulerAngles;
        Vector3 target = vector;
        vector.z += fromZ;
        target.z += toZ;
        base.transform.localEulerAngles = vector;
        base.transform.DOLocalRotate(target, duration, RotateMode.Fast).SetEase(Ease.Linear);
      }
      // The default checkTimes here is 0, so by default no skip set is made; one is created only
      // for a negative count.
      state.skipObjSet = ((state.checkTimes < 0) ? new HashSet<Game_XObj>() : null);
      state.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>(123);
      this.startTime = Time.realtimeSinceStartup;
      this.tickAction = new Action(state.CastBeam);
      if (this._attachCaster)
      {
        base.transform.parent = skillInst.Caster().transform;
      }
    }

    /// <summary>
    /// Each enable registers the GameObject with the pool and raises CurrentTarget's ref count if a
    /// target is set.
    /// </summary>
    private void OnEnable()
    {
      GameFlow.PoolRecycler.Register(base.gameObject);
      CurrentTarget?.refCount(true);
    }

    /// <summary>
    /// Mirrors OnEnable: recycles the GameObject and lowers CurrentTarget's ref count, so enable
    /// and disable calls stay paired.
    /// </summary>
    private void OnDisable()
    {
      GameFlow.PoolRecycler.Recycle(base.gameObject);
      CurrentTarget?.refCount(false);
    }
  }
}
