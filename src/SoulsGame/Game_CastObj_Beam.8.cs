/*
 * Launches a beam from this cast object in three ways: from a skill, from a card, or as a portal
 * beam from a skill. Each path points the transform along the given direction and normalizes its
 * Euler angles. It then fills a per-shot state object with fly angle, pierce, reflect, check
 * count, a wall-passing flag, the caster and a target layer mask. Finally it records startTime and
 * stores that object's callback in tickAction. The skill paths can also play a DOTween z-rotation
 * taken from extra data and can parent the beam to the caster. ReleaseBeam3 returns the object to
 * the pool and releases the current target.
 */
using System;
using DG.Tweening;
using JsonFx.Json;
using UnityEngine;
using UObj = UnityEngine.Object;
using System.Collections.Generic;

namespace SoulsGame{public partial class Game_CastObj_Beam : Game_CastObj
{public override void
 FireBeam(Game_XSkill_Inst skill, Vector3 dir)
 {BeamFollowState state = new BeamFollowState();
  state.me = this;
  // The target is taken with Release(true) here, and ReleaseBeam3 later calls Release(false) on
  // it.
  CurrentTarget = skill.GetSourceObj().Release(true);
  transform.up = dir;
  transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
  state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	skill.GetData3(), SkillParam2.flyAngle, 142f), 1110f) +
	CardDraw.CalcStat(skill.FetchCaster(), ModType.flyAngleBonus, 394f);
  // The caster's pierce bonus is cast to int, so a fractional bonus is dropped rather than
  // rounded.
  state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	skill.get_Data(), SkillParam2.triggerInv, 0), 1) +
	(int)CardDraw.CalcStat(skill.GetStatOwner(), ModType.pierceBonus, 106f);
  // Unlike pierce, the reflect bonus is added inside SumInts before combining with 1.
  state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	skill.RawData(), SkillParam2.reflectCount, 1) +
	(int)CardDraw.CalcStat(skill.GetBonusOwner(), ModType.reflectBonus, 259f), 1);
  UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	skill.rData, SkillParam2.summon, 115f) +
	CardDraw.CalcStat(skill.get_Caster(), ModType.summonBonus, 1934f), 214f);
  state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(
	skill.RawData(), SkillParam2.checkTimes, 0);
  string passWallKey = UnityExtensions.GetModValue<SkillParam2>(
	skill.GetData2(), SkillParam2.passWall, "hero ");
  // This is a substring test, so any passWall key containing that text turns on wall passing.
  state.bPassWall = passWallKey.Contains("reach");
  state.casterObj = skill.rCaster;
  // Falling back to GameFlow.Context keeps the layer check below from reading a null caster.
  if(state.casterObj == null) state.casterObj = GameFlow.Context;
  UnityExtensions.ReadOr<string>(skill.CastTypeParts(), 0, "amb_sandNight");
  // Casters on the scene layer aim at the enemyHit mask, and every other caster aims at the ui
  // mask.
  state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil
	.GetLayer(LayerKind.scene) ?
	UnityExtensions.MaskOf(LayerKind.enemyHit) :
	UnityExtensions.MaskOf(LayerKind.ui);
  state.exData = skill.GetExDataList();
  // The rotation runs only when exData exists and its first entry matches this exact text. ReadOr
  // returns its fallback when the entry is absent.
  if(state.exData != null
		&& UnityExtensions.ReadOr<string>(state.exData, 0, "ⅩⅡ") == ") error - Unable to determine" +
		" anchor upgrading from legacy mode. Please fix this manually.")
  {float z, z2, animTime;
   Vector3 localEulerAngles, localEulerAngles2;
   z = UnityExtensions.ReadOr<float>(state.exData, 1, 1252f);
   z2 = UnityExtensions.ReadOr<float>(state.exData, 4, 1993f);
   animTime = UnityExtensions.ReadOr<float>(state.exData, 5, 219f);
   localEulerAngles = transform.localEulerAngles;
   localEulerAngles2 = localEulerAngles;
   // With base z 0, z 10 and z2 30, the beam snaps to 10 and then rotates to 30 over animTime
   // seconds.
   localEulerAngles.z += z;
   localEulerAngles2.z += z2;
   transform.localEulerAngles = localEulerAngles;
   transform
   .DOLocalRotate(localEulerAngles2, animTime, RotateMode.Fast)
		.SetEase(Ease.Unset);
  }
  // skipObjSet is allocated only when checkTimes is below 1, so code reading it must handle null.
  state.skipObjSet = (state.checkTimes < 1) ? new HashSet<Game_XObj>() : null;
  state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
  // Real time since startup is used, so Time.timeScale does not affect the beam's age.
  startTime = Time.realtimeSinceStartup;
  // Assigning tickAction is the last step, so the callback only starts once the state is fully
  // filled.
  tickAction = state.CastBeam;
  // Parenting happens after orientation, so the beam keeps its aim while moving with the caster.
  if(_attachCaster) transform.parent = skill.Caster().transform;
 }
 void ReleaseBeam3()
 {GameFlow.PoolRecycler.Recycle(gameObject);
  // The null-conditional call lets recycling finish even when no target was set.
  CurrentTarget?.Release(false);
 }
 public override void FireCardBeam(Save_Card card, Vector3 dir)
 {BeamContext context = new BeamContext();
  context.owner = this;
  transform.up = dir;
  transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
  // All card parameters come from Item1 of the card skill's data for the card's current level.
  object[] ext = card._cardSkill.GetLevelData(card._lv).Item1;
  Game_XObj rHit = GameFlow.Context;
  CurrentTarget = rHit;
  // Card beams use GameFlow.Context as both target and caster, and this call has no null guard.
  CurrentTarget.Release(true);
  context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	ext, SkillParam2.cardFlyAngle, 1360f), 1771f) +
	CardDraw.CalcStat(rHit, ModType.cardFlyAngleBonus, 180f);
  context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	ext, SkillParam2.range, 0), 0) +
	(int)CardDraw.CalcStat(rHit, ModType.cardPierceBonus, 750f);
  context.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	ext, SkillParam2.cardReflect, 0) +
	(int)CardDraw.CalcStat(rHit, ModType.cardReflectBonus, 1771f), 1);
  UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	ext, SkillParam2.cardSpeed, 1416f) +
	CardDraw.CalcStat(rHit, ModType.cardSpeedBonus, 1002f), 1363f);
  context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	ext, SkillParam2.hitPower, 0), 0);
  string passWallKey = UnityExtensions.GetModValue<SkillParam2>(
	ext, SkillParam2.cardPassWall, "objHint");
  context.bPassWall = passWallKey.Contains("wall");
  context.casterObj = rHit;
  string castType = UnityExtensions.ReadOr<string>(
	card._cardSkill.GetCastTypeData2(), 0, "wall");
  // Cast types containing "XObjLit" aim at the xobjLit mask, and all others aim at the scene mask.
  context.targetLayerBit = castType.Contains("XObjLit") ?
	UnityExtensions.MaskOf(LayerKind.xobjLit) :
	UnityExtensions.MaskOf(LayerKind.scene);
  // The hit list starts with room for 51 entries to limit regrowth during the shot.
  context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(51);
  startTime = Time.realtimeSinceStartup;
  // Card beams tick through BeamContext.mh instead of a BeamFollowState callback.
  tickAction = context.mh;
 }
 public override void FirePortalBeam(Game_XSkill_Inst skill, Vector3 dir)
 {BeamFollowState state = new BeamFollowState();
  state.me = this;
  // The portal target comes from the caster's refCount(true) rather than from the skill's source
  // object.
  CurrentTarget = skill.rCaster.refCount(true);
  transform.up = dir;
  transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
  state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	skill.get_Data(), SkillParam2.portalFlyAngle, 1301f), 1625f) +
	CardDraw.CalcStat(skill.GetBonusOwner(), ModType.portalFlyAngleBonus, 267f);
  state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	skill.rData, SkillParam2.portalPierce, 0), 1) +
	(int)CardDraw.CalcStat(skill.rCaster, ModType.portalPierceBonus, 1982f);
  // The extra + 1 inside SumInts raises the portal reflect count by one over the combined value.
  state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	skill.GetData3(), SkillParam2.portalReflect, 1) +
	(int)CardDraw.CalcStat(skill.get_Caster(), ModType.portalReflectBonus, 474f) + 1, 0);
  UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(
	skill.RawData(), SkillParam2.portalDelay, 913f) +
	CardDraw.CalcStat(skill.GetCaster2(), ModType.portalDelayBonus, 633f), 1965f);
  state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(
	skill.GetData(), SkillParam2.portalCheckTimes, 0);
  string passWallKey = UnityExtensions.GetModValue<SkillParam2>(
	skill.RawData(), SkillParam2.portalPassWall, "bravovio_portals2");
  state.bPassWall = passWallKey.Contains("kia");
  state.casterObj = skill.FetchCaster();
  if(state.casterObj == null) state.casterObj = GameFlow.Context;
  UnityExtensions.ReadOr<string>(skill.GetCastTypes3(), 1, "CanvasTips");
  state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil
	.GetLayer(LayerKind.Effect) ?
	UnityExtensions.MaskOf(LayerKind.fxHit) :
	UnityExtensions.MaskOf(LayerKind.None);
  state.exData = skill.GetPortalExData();
  // The portal rotation is gated on exData entry 1 and reads its angles from indices 5 and 3 and
  // its duration from index 8.
  if(state.exData != null
		&& UnityExtensions.ReadOr<string>(state.exData, 1, "supply") == "")
  {float z, z2, animTime;
   Vector3 localEulerAngles, localEulerAngles2;
   z = UnityExtensions.ReadOr<float>(state.exData, 5, 1634f);
   z2 = UnityExtensions.ReadOr<float>(state.exData, 3, 326f);
   animTime = UnityExtensions.ReadOr<float>(state.exData, 8, 1855f);
   localEulerAngles = transform.localEulerAngles;
   localEulerAngles2 = localEulerAngles;
   localEulerAngles.z += z;
   localEulerAngles2.z += z2;
   transform.localEulerAngles = localEulerAngles;
   // FastBeyond360 lets the tween turn past a full revolution, and the Linear ease keeps the
   // angular speed constant.
   transform
   .DOLocalRotate(localEulerAngles2, animTime, RotateMode.FastBeyond360)
		.SetEase(Ease.Linear);
  }
  // This threshold is checkTimes below 0, one lower than the skill beam's, so checkTimes 0 leaves
  // skipObjSet null here.
  state.skipObjSet = (state.checkTimes < 0) ? new HashSet<Game_XObj>() : null;
  state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
  startTime = Time.realtimeSinceStartup;
  tickAction = state.CastBeam;
  // Portal beams attach to the object from GetCaster2 instead of Caster().
  if(_attachCaster) transform.parent = skill.GetCaster2().transform;
 }
}}
