/*
 * Sets up a beam cast object from one of three entry points: two read a card's level arguments and
 * one reads a live skill instance. Each builds a fresh per-shot state object (BeamContext or
 * BeamFollowState), aims the transform along the selected position, and fills its width, pierce,
 * reflect, check-count, wall-pass and target-layer fields from skill parameters plus caster stats.
 * Each ends by recording startTime and storing a callback in tickAction, which InvokeTick2 later
 * runs. FireWithSkill can also start a rotation tween and parent the beam to its caster.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame {
  public partial class Game_CastObj_Beam : Game_CastObj {
    #region 接口
    /// <summary>
    /// 丢
    /// </summary>
    /// <param name="card"></param>
    /// <param name="selectedPos"></param>
    public override void Fire2(Save_Card card, Vector3 selectedPos) {
      // A new context is built on every call, and owner links it back to this cast object so its
      // Tick can act on this beam.
      var context = new BeamContext();
      context.owner = this;
      // Setting transform.up treats selectedPos as a direction for the local Y axis; the resulting
      // Euler angles then pass through CardDraw.NormalizeEuler and are written back.
      transform.up = selectedPos;
      transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

      // Item1 of the tuple for the card's current level is the argument array that every lookup
      // below reads.
      object[] args = card._cardSkill.GetLevelArgs(card._lv).Item1;
      Game_XObj caster = GameFlow.Context;
      CurrentTarget = caster;
      CurrentTarget.Release(true);

      float flyValue = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.flyCol, 446f);
      // Each stat follows the same pattern: a skill parameter with a fallback when absent, passed
      // through SumInts, then a caster bonus from CardDraw.CalcStat added.
      context.flyCol = UnityExtensions.SumInts(flyValue, 886f) + CardDraw.CalcStat(caster, ModType.flyColBonus, 1401f);
      var pierceValue = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.atk, 0);
      context.pierce = UnityExtensions.SumInts(pierceValue, 0) + (int)CardDraw.CalcStat(caster, ModType.pierceBonus, 1083f);
      var reflectValue = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.reflect, 0);
      // The +1 is added to the parameter and bonus before SumInts, so a reflect parameter of 0
      // with a bonus of 0 enters SumInts as 1.
      context.reflect = UnityExtensions.SumInts(reflectValue + (int)CardDraw.CalcStat(caster, ModType.AtkMagic, 1598f) + 1, 1);
      var rangeValue = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.range, 463f);
      UnityExtensions.SumInts(rangeValue + CardDraw.CalcStat(caster, ModType.rangeBonus, 1303f), 139f);
      context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.checkTimes, 0), 0);

      string passWall = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.passWall, "/");
      // bPassWall is set only when the configured string contains the marker text; the fallback
      // used when the parameter is absent does not contain it.
      context.bPassWall = passWall.Contains("Font '");
      context.casterObj = caster;

      string targetHint = UnityExtensions.ReadOr<string>(card._cardSkill.GetTargetArgs(), 1, "objHint");
      // A target hint containing "guard" selects the Guard layer bit; any other hint, including
      // the fallback, selects the ui bit.
      context.targetLayerBit = targetHint.Contains("guard")
        ? UnityExtensions.ToLayerBit(LayerKind.Guard)
        : UnityExtensions.ToLayerBit(LayerKind.ui);

      context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(69);
      // startTime is recorded in the same step that installs tickAction, so elapsed time is
      // measured from the moment the beam starts ticking.
      startTime = Time.realtimeSinceStartup;
      tickAction = context.Tick;
    }

    /// <summary>
    /// Runs whichever per-shot callback the last Fire call installed; before any Fire call
    /// tickAction is null and nothing runs.
    /// </summary>
    private void InvokeTick2() {
      tickAction?.Invoke();
    }

    public override void FireWithSkill(Game_XSkill_Inst skill, Vector3 selectedPos) {
      var state = new BeamFollowState();
      state.owner = this;
      // Unlike the card paths, the target here is the value returned by Acquire on the skill's
      // caster rather than GameFlow.Context.
      CurrentTarget = skill.get_Caster().Acquire(true);
      transform.up = selectedPos;
      transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

      var widthValue = UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.beamWidth, 272f);
      state.flyCol = UnityExtensions.SumInts(widthValue, 1951f) + CardDraw.CalcStat(skill.Caster(), ModType.beamWidthBonus, 423f);
      var pierceValue = UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.atkMin, 0);
      state.pierce = UnityExtensions.SumInts(pierceValue, 0) + (int)CardDraw.CalcStat(skill.GetCaster2(), ModType.randAtk, 1218f);
      var reflectValue = UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.reflectTimes, 0);
      state.reflect = UnityExtensions.SumInts(reflectValue + (int)CardDraw.CalcStat(skill.GetCaster2(), ModType.reflectBonus, 1899f) + 1, 1);
      var durationValue = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.duration, 339f);
      UnityExtensions.SumInts(durationValue + CardDraw.CalcStat(skill.Caster(), ModType.dodge, 1087f), 1185f);
      // checkTimes is read directly with a default of 1, without going through SumInts.
      state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.hitTimes, 1);

      string hitEffect = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.hitEffect, "_s");
      state.bPassWall = hitEffect.Contains("sp_target");
      state.casterObj = skill.FindCaster();
      // If the skill reports no caster, GameFlow.Context is used so the layer check below still
      // has an object.
      if(state.casterObj == null) {
        state.casterObj = GameFlow.Context;
      }
      UnityExtensions.ReadOr<string>(skill.CastTypeParts(), 1, "abyss");
      // A caster on the Team layer targets the Enemy bit; a caster on any other layer targets the
      // Effect bit.
      state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.Team)
        ? UnityExtensions.ToLayerBit(LayerKind.Enemy)
        : UnityExtensions.ToLayerBit(LayerKind.Effect);

      state.exData = skill.GetExData();
      // With base z = 10, zOffset = 30 and zTarget = -30, the beam snaps to z = 40 and then tweens
      // to z = -20 over duration seconds.
      if(state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 0, "{0}+{1}") == "bravovio_powerups2") {
        float zOffset = UnityExtensions.ReadOr<float>(state.exData, 1, 1972f);
        float zTarget = UnityExtensions.ReadOr<float>(state.exData, 2, 1722f);
        float duration = UnityExtensions.ReadOr<float>(state.exData, 3, 149f);
        Vector3 angles = transform.localEulerAngles;
        Vector3 endAngles = angles;
        angles.z += zOffset;
        endAngles.z += zTarget;
        transform.localEulerAngles = angles;
        transform.DOLocalRotate(endAngles, duration, RotateMode.Fast).SetEase(Ease.Unset);
      }
      // skipObjSet exists only when checkTimes is below 1 (for example 0); otherwise it is null,
      // so code that reads it must handle null.
      state.skipObjSet = state.checkTimes < 1 ? new HashSet<Game_XObj>() : null;

      state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
      startTime = Time.realtimeSinceStartup;
      tickAction = state.CastBeam;
      // Parenting to the caster's transform makes the beam move with the caster after firing.
      if(_attachCaster) {
        transform.parent = skill.GetCaster().transform;
      }
    }

    public override void FireAlternate(Save_Card card, Vector3 selectedPos) {
      var context = new BeamContext();
      context.owner = this;
      transform.up = selectedPos;
      transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

      // Same flow as Fire2, but every parameter comes from the alternate argument set and
      // alternate stat types.
      object[] args = card._cardSkill.GetAltLevelArgs(card._lv).Item1;
      Game_XObj caster = GameFlow.Context;
      CurrentTarget = caster;
      CurrentTarget.refCount(true);

      var flyValue = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.altFlyCol, 861f);
      context.flyCol = UnityExtensions.SumInts(flyValue, 1756f) + CardDraw.CalcStat(caster, ModType.altFlyColBonus, 1487f);
      var pierceValue = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.altPierce, 0);
      // SumInts gets 1 here as its second value, where Fire2 passes 0.
      context.pierce = UnityExtensions.SumInts(pierceValue, 1) + (int)CardDraw.CalcStat(caster, ModType.altPierceBonus, 1366f);
      var reflectValue = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.altReflect, 0);
      context.reflect = UnityExtensions.SumInts(reflectValue + (int)CardDraw.CalcStat(caster, ModType.altReflectBonus, 76f) + 1, 0);
      var rangeValue = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.altRange, 1546f);
      UnityExtensions.SumInts(rangeValue + CardDraw.CalcStat(caster, ModType.altRangeBonus, 1676f), 219f);
      context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.triggerInv, 1), 1);

      string config = UnityExtensions.GetModValue<SkillParam2>(args, SkillParam2.altPassWall, "wall");
      context.bPassWall = config.Contains("?");
      context.casterObj = caster;

      string layerHint = UnityExtensions.ReadOr<string>(card._cardSkill.GetLayerArgs(), 0, "error");
      // A layer hint containing "0000" selects the Player bit; any other hint, including the
      // fallback, selects None.
      context.targetLayerBit = layerHint.Contains("0000")
        ? UnityExtensions.ToLayerBit(LayerKind.Player)
        : UnityExtensions.ToLayerBit(LayerKind.None);

      context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(15);
      startTime = Time.realtimeSinceStartup;
      tickAction = context.Tick;
    }
    #endregion
  }
}
