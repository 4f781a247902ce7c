/*
 * Sets up a beam cast. CastSkill fills a BeamFollowState from skill data and caster stats, aims
 * the transform along the cast direction, and installs the state's CastBeam as the tick action.
 * InvokeFrameAction and TriggerFrameAction each run that tick action when one is set.
 * ReleaseCaster2 recycles the object and drops the caster reference taken in CastSkill, so each
 * cast needs one matching release.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Beam : Game_CastObj
	{
		public override void CastSkill(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			// CastBeam reads this per-cast state on each tick, so every field is filled before
			// tickAction is assigned.
			BeamFollowState state = new BeamFollowState();
			state.me = this;
			// This reference is paired with the refCount(false) call in ReleaseCaster2.
			CurrentTarget = skillInst.FetchCaster().refCount(true);
			base.transform.up = dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			// Each tuning value adds a skill-data term to a stat term from the caster.
			state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), (SkillParam2)(-127), 1621f), 1230f) + CardDraw.CalcStat(skillInst.Caster(), (ModType)41, 1352f);
			state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), (SkillParam2)(-125), 1), 0) + (int)CardDraw.CalcStat(skillInst.GetOwner(), (ModType)(-99), 927f);
			state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, (SkillParam2)(-70), 1) + (int)CardDraw.CalcStat(skillInst.GetCaster2(), ModType.prec, 952f) + 0, 0);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), (SkillParam2)110, 1229f) + CardDraw.CalcStat(skillInst.GetSource(), (ModType)(-92), 1261f), 1393f);
			state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), (SkillParam2)(-123), 0);
			string passWallTag = UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), (SkillParam2)(-1), "zzz");
			state.bPassWall = passWallTag.Contains("#FFFFDBFF");
			state.casterObj = skillInst.rCaster;
			// GameFlow.Context stands in when there is no caster, so the layer check below has a
			// gameObject to read.
			if (state.casterObj == null)
			{
				state.casterObj = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skillInst.CastTypes(), 0, "\n\n");
			state.targetLayerBit = (state.casterObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.ui) ? UnityExtensions.ToLayerMask((LayerKind)(-21)) : UnityExtensions.ToLayerMask(LayerKind.water));
			state.exData = skillInst.GetExDataList();
			// Extra-data entries 5, 6 and 8 give the tween duration, start offset and end offset.
			// With z=10, num=156 and num2=1850, the beam jumps to 166 and then turns to 1860;
			// FastBeyond360 turns the full span instead of the shortest path.
			if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 0, "wall") == " (ID:")
			{
				object[] objArray = state.exData;
				float num = UnityExtensions.ReadOr<float>(objArray, 6, 156f);
				objArray = state.exData;
				float num2 = UnityExtensions.ReadOr<float>(objArray, 8, 1850f);
				objArray = state.exData;
				float duration = UnityExtensions.ReadOr<float>(objArray, 5, 284f);
				Vector3 localEulerAngles = base.transform.localEulerAngles;
				Vector3 value = localEulerAngles;
				localEulerAngles.z += num;
				value.z += num2;
				base.transform.localEulerAngles = localEulerAngles;
				base.transform.DOLocalRotate(value, duration, RotateMode.FastBeyond360).SetEase(Ease.Unset);
			}
			// A checkTimes of 1 or more gets no skip set.
			state.skipObjSet = ((state.checkTimes >= 1) ? null : new HashSet<Game_XObj>());
			state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
			// Real time is used, so time scale does not affect it.
			startTime = Time.realtimeSinceStartup;
			tickAction = state.CastBeam;
			if (_attachCaster)
			{
				// Parenting makes the beam move with the caster.
				base.transform.parent = skillInst.FetchCaster().transform;
			}
		}

		private void InvokeFrameAction()
		{
			Action action = tickAction;
			if (action != null)
			{
				action();
			}
		}

		private void TriggerFrameAction()
		{
			Action action = tickAction;
			if (action != null)
			{
				action();
			}
		}

		private void ReleaseCaster2()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			CurrentTarget?.refCount(false);
		}
	}
}
