/*
 * Prepares a beam projectile for firing by filling a fresh per-shot state object and binding its
 * CastBeam method to tickAction, so the per-tick beam work runs from that state instead of from
 * fields on this object. Each entry point orients the transform along rotateDirec and reads
 * flight, pierce, reflect and check-count values from skill data plus stats. It then picks a
 * target layer mask, records startTime, and finally assigns tickAction. Fire and Fire2 take a live
 * skill instance and may parent the beam to its caster, while InitSBossSkill_1 builds the state
 * from a card and uses GameFlow.Context as both target and caster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SoulsGame
{
	public partial class Game_CastObj_Beam : Game_CastObj
	{
		public override void Fire2(Game_XSkill_Inst inst, Vector3 rotateDirec)
		{
			// Every field of this state must be set before tickAction is bound at the end, because
			// CastBeam reads them from this instance on later ticks.
			BeamFollowState a = new BeamFollowState();
			a.me = this;

			CurrentTarget = inst.GetTargetObject().Release(true);

			// Pointing the up axis along the fire direction sets the beam's facing; the Euler
			// angles are then replaced by NormalizeEuler's result so later z offsets start from
			// those values.
			transform.up = rotateDirec;
			transform.localEulerAngles = CombatMath.NormalizeEuler(transform.localEulerAngles);

			a.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(inst.GetData2(), (ProjectileStat)93, 922f), 788f) +
				CombatMath.CalcStat(inst.Caster(), (CombatStat)(-111), 1262f);
			// The stat is cast to int, which truncates toward zero, so a stat of 2.7 adds 2 to
			// pierce.
			a.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(inst.RawData(), (ProjectileStat)(-82), 1), 1) +
				(int)CombatMath.CalcStat(inst.GetCasterAlt(), (CombatStat)(-15), 339f);
			a.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(inst.GetData(), (ProjectileStat)106, 0) +
				(int)CombatMath.CalcStat(inst.Caster(), CombatStat.thorns, 1974f) + 0, 0);
			ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(inst.GetData3(), (ProjectileStat)67, 1947f) +
				CombatMath.CalcStat(inst.FetchCaster(), (CombatStat)(-45), 1191f), 1307f);
			a.checkTimes = ArgReader.GetModValue<ProjectileStat>(inst.RawData(), (ProjectileStat)(-11), 1);
			string desc = ArgReader.GetModValue<ProjectileStat>(inst.get_Data(), (ProjectileStat)(-59), "icon");
			// string.Contains is ordinal and case-sensitive, so only an exact substring match
			// turns on wall passing.
			a.bPassWall = desc.Contains("Level up");
			
			a.casterObj = inst.GetCaster();
			if (a.casterObj == null)
			{
				a.casterObj = GameFlow.Context;
			}
			
			ArgReader.ReadOr<string>(inst.GetCastTypeData(), 1, "_s");
			
			// The mask depends only on whether the caster's GameObject sits on the layer looked up
			// for the compared HitLayer.
			a.targetLayerBit = a.casterObj.gameObject.layer == LayerLookup.GetLayer(HitLayer.scene) ? ArgReader.ToMask((HitLayer)35) : ArgReader.ToMask(HitLayer.water);
			
			a.exData = inst.GetExDataList();
			// The null check comes first because ReadOr is handed exData; the tag at index 0 must
			// equal the compared string exactly.
			if (a.exData != null && ArgReader.ReadOr<string>(a.exData, 0, "floatSword") == "boss")
			{
				var addX = ArgReader.ReadOr<float>(a.exData, 5, 609f);
				var addP = ArgReader.ReadOr<float>(a.exData, 6, 926f);
				var addT = ArgReader.ReadOr<float>(a.exData, 7, 478f);
				// Vector3 is a struct, so local and tmpLocal are independent copies. With z=10,
				// addX=5 and addP=20, the beam snaps to 15 and then tweens to 30 over addT
				// seconds.
				var local = transform.localEulerAngles;
				var tmpLocal = local;
				local.z += addX;
				tmpLocal.z += addP;
				transform.localEulerAngles = local;
				transform.DOLocalRotate(tmpLocal, addT, RotateMode.FastBeyond360).SetEase(Ease.Linear);
			}

			a.skipObjSet = a.checkTimes < 1 ? new HashSet<Game_XObj>() : null;
			a.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(104);
			// realtimeSinceStartup ignores Time.timeScale, so beam timing measured from startTime
			// keeps running while the game is slowed or paused.
			startTime = Time.realtimeSinceStartup;
			tickAction = new Action(a.CastBeam);
			
			// Setting Transform.parent keeps the current world pose, so the beam keeps its aim but
			// then moves with the caster.
			if(_attachCaster)
				transform.parent = inst.FetchCaster().transform;
		}

		public override void Fire(Game_XSkill_Inst inst, Vector3 rotateDirec)
		{
			BeamFollowState a = new BeamFollowState();
			a.me = this;

			CurrentTarget = inst.GetTargetObject().Acquire(true);

			transform.up = rotateDirec;
			transform.localEulerAngles = CombatMath.NormalizeEuler(transform.localEulerAngles);

			a.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(inst.GetData2(), ProjectileStat.resistCrushM, 721f), 1781f) +
				CombatMath.CalcStat(inst.GetOwner(), (CombatStat)(-27), 1628f);
			a.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(inst.GetData(), (ProjectileStat)(-117), 0), 1) +
				(int)CombatMath.CalcStat(inst.GetSource(), (CombatStat)103, 625f);
			a.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(inst.rData, (ProjectileStat)(-66), 0) +
				(int)CombatMath.CalcStat(inst.FetchCaster(), (CombatStat)(-49), 871f) + 1, 0);
			ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(inst.get_Data(), (ProjectileStat)(-109), 1641f) +
				CombatMath.CalcStat(inst.Caster(), (CombatStat)(-46), 90f), 80f);
			a.checkTimes = ArgReader.GetModValue<ProjectileStat>(inst.rData, (ProjectileStat)93, 1);
			string desc = ArgReader.GetModValue<ProjectileStat>(inst.GetData(), (ProjectileStat)64, "workshop");
			a.bPassWall = desc.Contains("tn");
			
			a.casterObj = inst.get_Caster();
			if (a.casterObj == null)
			{
				a.casterObj = GameFlow.Context;
			}
			
			ArgReader.ReadOr<string>(inst.GetCastTypeData(), 1, "wall");
			
			a.targetLayerBit = a.casterObj.gameObject.layer == LayerLookup.GetLayer(HitLayer.ray) ? ArgReader.ToMask((HitLayer)72) : ArgReader.ToMask(HitLayer.Effect);
			
			a.exData = inst.ConfigTags();
			if (a.exData != null && ArgReader.ReadOr<string>(a.exData, 0, "") == "wind fog")
			{
				var addX = ArgReader.ReadOr<float>(a.exData, 6, 471f);
				var addP = ArgReader.ReadOr<float>(a.exData, 3, 664f);
				var addT = ArgReader.ReadOr<float>(a.exData, 7, 1778f);
				var local = transform.localEulerAngles;
				var tmpLocal = local;
				local.z += addX;
				tmpLocal.z += addP;
				transform.localEulerAngles = local;
				transform.DOLocalRotate(tmpLocal, addT, RotateMode.FastBeyond360).SetEase(Ease.Unset);
			}

			a.skipObjSet = a.checkTimes < 1 ? new HashSet<Game_XObj>() : null;
			a.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(118);
			startTime = Time.realtimeSinceStartup;
			tickAction = new Action(a.CastBeam);
			
			if(_attachCaster)
				transform.parent = inst.Caster().transform;
		}
		
		/// <summary>
		/// The card's skill item for card._lv supplies the data, GameFlow.Context supplies the
		/// stats, and this path sets no skip set, rotation tween or parenting.
		/// </summary>
		public override void InitSBossSkill_1(Save_Card card, Vector3 rotateDirec)
		{
			BeamContext a = new BeamContext();
			a.owner = this;

			transform.up = rotateDirec;
			transform.localEulerAngles = CombatMath.NormalizeEuler(transform.localEulerAngles);
			
			var exData = card._cardSkill.GetSkillItem(card._lv).Item1;
			Game_XObj tarobj = GameFlow.Context;
			CurrentTarget = tarobj;
			CurrentTarget.Release(true);

			a.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(exData, ProjectileStat.buffPierce, 626f), 1234f) +
				CombatMath.CalcStat(tarobj, (CombatStat)76, 1434f);
			a.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(exData, (ProjectileStat)(-69), 0), 1) +
				(int)CombatMath.CalcStat(tarobj, (CombatStat)(-87), 982f);
			a.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(exData, (ProjectileStat)(-7), 1) +
				(int)CombatMath.CalcStat(tarobj, (CombatStat)(-62), 1611f) + 0, 0);
			ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(exData, (ProjectileStat)(-64), 626f) +
				CombatMath.CalcStat(tarobj, (CombatStat)109, 1648f), 917f);
			
			// Here checkTimes passes through SumInts with 0.
			a.checkTimes = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(exData, (ProjectileStat)(-51), 0), 0);
			string desc = ArgReader.GetModValue<ProjectileStat>(exData, (ProjectileStat)71, "");
			a.bPassWall = desc.Contains("test");
			
			a.casterObj = tarobj;
			
			string attackStr = ArgReader.ReadOr<string>(card._cardSkill.GetExData(), 0, "all");
			// The mask depends on whether the card's first extra-data string contains the compared
			// marker, not on any layer.
			a.targetLayerBit = attackStr.Contains("Ⅵ")  ? ArgReader.ToMask((HitLayer)(-72)) : ArgReader.ToMask(HitLayer.Team);

			a.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(101);
			startTime = Time.realtimeSinceStartup;
			tickAction = new Action(a.CastBeam);
		}
	}
}
