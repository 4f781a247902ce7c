/*
 * Sets up a pooled beam cast object for three launch modes: normal, alternate and spread. Each
 * launch builds a new BeamContext from the card's skill arguments at its level and the caster's
 * combat stats. It marks the caster as CurrentTarget and installs the context's mh method as
 * tickAction, which InvokeFinished later runs. The remaining private methods register the object
 * with, or recycle it to, GameFlow.PoolRecycler. Each then changes the visibility of CurrentTarget
 * or releases it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Beam : Game_CastObj
	{
		public override void Launch(Save_Card uiCard, Vector3 dir)
		{
			Game_CastObj_Beam.BeamContext context = new Game_CastObj_Beam.BeamContext();
			context.owner = this;
			// Setting transform.up first means the Euler angles read on the next line already
			// reflect the new aim direction, so they are normalized after the rotation.
			base.transform.up = dir;
			base.transform.localEulerAngles = CombatMath.NormalizeEuler(base.transform.localEulerAngles);
			object[] args = uiCard._cardSkill.GetSkillArgs(uiCard._lv).Item1;
			// The caster comes from GameFlow.Context rather than from the card. CurrentTarget and
			// casterObj therefore both point at that shared object.
			Game_XObj caster = GameFlow.Context;
			this.CurrentTarget = caster;
			this.CurrentTarget.SetVisible(false);
			// Each context stat combines a value read from the skill arguments, with a fallback if
			// absent, and a stat computed from the caster. Pierce and reflect are truncated to
			// int.
			context.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.flyRange, 934f), 1196f) + CombatMath.CalcStat(caster, CombatStat.atkTimes, 351f);
			context.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.pierceCount, 1), 1) + (int)CombatMath.CalcStat(caster, CombatStat.buffResist, 323f);
			context.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.reflectCount, 0) + (int)CombatMath.CalcStat(caster, CombatStat.reflectRate, 1288f) + 1, 0);
			ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.extraRange, 1066f) + CombatMath.CalcStat(caster, CombatStat.rangeBonus, 1095f), 658f);
			context.checkTimes = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.checkCount, 0), 1);
			string wallTag = ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.passWallTag, "/cfg");
			// bPassWall is true only when the wall tag text contains the marker substring. A
			// missing argument falls back to the default string, which is then tested the same
			// way.
			context.bPassWall = wallTag.Contains("isSelf");
			context.casterObj = caster;
			string layerTag = ArgReader.ReadOr<string>(uiCard._cardSkill.GetSkillTags(), 0, "guide_deck");
			// Only the first skill tag is checked. The beam targets one of two HitLayer bits
			// depending on whether that tag contains the marker text.
			context.targetLayerBit = layerTag.Contains("audio/cv/") ? ArgReader.ToLayerBit(HitLayer.enemy) : ArgReader.ToLayerBit(HitLayer.water);
			// The number passed here is only an initial capacity. The list still grows past it as
			// hits are added.
			context.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>(22);
			// realtimeSinceStartup keeps counting when Time.timeScale is changed, so the beam's
			// start time uses unscaled time.
			this.startTime = Time.realtimeSinceStartup;
			// The bound delegate keeps this context alive for as long as tickAction holds it. A
			// later launch replaces it with a fresh context.
			this.tickAction = context.mh;
		}

		private void DeactivateSelf()
		{
			// The object goes back to the pool before its target is hidden. The early return below
			// exits when no target has been set.
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			Game_XObj target = this.CurrentTarget;
			if (target == null)
			{
				return;
			}
			target.SetVisible(false);
		}

		public override void LaunchAlternate(Save_Card uiCard, Vector3 dir)
		{
			Game_CastObj_Beam.BeamContext context = new Game_CastObj_Beam.BeamContext();
			context.owner = this;
			base.transform.up = dir;
			base.transform.localEulerAngles = CombatMath.NormalizeEuler(base.transform.localEulerAngles);
			// Unlike Launch, this mode reads the alternate argument set and alternate tags. It
			// also releases the caster instead of hiding it.
			object[] args = uiCard._cardSkill.GetAltSkillArgs(uiCard._lv).Item1;
			Game_XObj caster = GameFlow.Context;
			this.CurrentTarget = caster;
			this.CurrentTarget.Release(true);
			context.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.checkCount, 609f), 440f) + CombatMath.CalcStat(caster, CombatStat.zoc, 985f);
			context.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.pierceBonus, 1), 0) + (int)CombatMath.CalcStat(caster, CombatStat.pierceRate, 1505f);
			context.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.reflectBonus, 1) + (int)CombatMath.CalcStat(caster, CombatStat.reflectBonus, 714f) + 1, 1);
			ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.resistCrushM, 1179f) + CombatMath.CalcStat(caster, CombatStat.rangeRate, 379f), 1137f);
			context.checkTimes = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.checkBonus, 1), 0);
			string wallTag = ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.wallTag, "存档版本与当前不一致，可能需要新开游戏，确定继续读取吗？");
			context.bPassWall = wallTag.Contains("boss");
			context.casterObj = caster;
			string layerTag = ArgReader.ReadOr<string>(uiCard._cardSkill.GetAltSkillTags(), 0, "bt");
			context.targetLayerBit = layerTag.Contains("Use and hold the right mouse button for quick shooting!") ? ArgReader.ToLayerBit(HitLayer.ally) : ArgReader.ToLayerBit(HitLayer.ground);
			context.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>();
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = context.mh;
		}

		public override void LaunchSpread(Save_Card uiCard, Vector3 dir)
		{
			Game_CastObj_Beam.BeamContext context = new Game_CastObj_Beam.BeamContext();
			context.owner = this;
			base.transform.up = dir;
			base.transform.localEulerAngles = CombatMath.NormalizeEuler(base.transform.localEulerAngles);
			// Spread mode reads its own argument set. Its layer tag is taken from position 1 of
			// the tag list rather than position 0.
			object[] args = uiCard._cardSkill.GetSpreadSkillArgs(uiCard._lv).Item1;
			Game_XObj caster = GameFlow.Context;
			this.CurrentTarget = caster;
			this.CurrentTarget.Release(true);
			context.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.spreadRange, 529f), 1603f) + CombatMath.CalcStat(caster, CombatStat.flyBonus, 1288f);
			context.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.spreadPierce, 0), 0) + (int)CombatMath.CalcStat(caster, CombatStat.thornsM, 335f);
			context.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.chargeSpeed, 1) + (int)CombatMath.CalcStat(caster, CombatStat.reflectExtra, 1995f) + 0, 0);
			ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.zoc, 115f) + CombatMath.CalcStat(caster, CombatStat.rangeExtra, 185f), 824f);
			context.checkTimes = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.spreadChecks, 0), 0);
			string wallTag = ArgReader.GetModValue<ProjectileStat>(args, ProjectileStat.spreadWallTag, "");
			context.bPassWall = wallTag.Contains("end");
			context.casterObj = caster;
			// Position 1 of the spread tag list is read here. The fallback string is used when no
			// tag exists at that position.
			string layerTag = ArgReader.ReadOr<string>(uiCard._cardSkill.GetSpreadSkillTags(), 1, "SetSprite - Sprite not found in collection: ");
			context.targetLayerBit = layerTag.Contains("hp") ? ArgReader.ToLayerBit(HitLayer.neutral) : ArgReader.ToLayerBit(HitLayer.Team);
			context.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>(77);
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = context.mh;
		}

		private void ShowOnRestore()
		{
			// Register is used here, where ShowOnRefresh uses Recycle. Otherwise the two methods
			// release the target in the same way.
			GameFlow.PoolRecycler.Register(base.gameObject);
			Game_XObj target = this.CurrentTarget;
			if (target == null)
			{
				return;
			}
			target.Release(true);
		}

		private void ShowOnRefresh()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			Game_XObj target = this.CurrentTarget;
			if (target == null)
			{
				return;
			}
			target.Release(true);
		}

		private void InvokeFinished()
		{
			// Copying the field to a local means the null check and the call see the same
			// delegate, even if tickAction is reassigned in between.
			Action action = this.tickAction;
			if (action == null)
			{
				return;
			}
			action();
		}

		private void ShowOnEnable()
		{
			GameFlow.PoolRecycler.Register(base.gameObject);
			Game_XObj target = this.CurrentTarget;
			if (target == null)
			{
				return;
			}
			target.Release(true);
		}

		private void ShowOnReset()
		{
			GameFlow.PoolRecycler.Register(base.gameObject);
			Game_XObj target = this.CurrentTarget;
			if (target == null)
			{
				return;
			}
			// This is the only pool path that makes the target visible again instead of releasing
			// it.
			target.SetVisible(true);
		}
	}
}
