/*
 * Sets up a beam cast object in one of two ways, then runs it from Unity tick callbacks. Init
 * builds a BeamContext from a card's skill data at its level, with GameFlow.Context as caster.
 * ExecuteWithSkill builds a BeamFollowState from a running skill instance. Both aim the transform,
 * fill flyCol, pierce, reflect, checkTimes, the pass-wall flag, caster, target layer mask and hit
 * list, record startTime and store CastBeam as tickAction. Each Run*Action method invokes that one
 * shared delegate, so every tick runs whichever beam was set up last.
 */
using System;

using System.Collections.Generic;


using DG.Tweening;

using UnityEngine;



namespace SoulsGame

{
	public partial class Game_CastObj_Beam : Game_CastObj

	{

		public override void Init(Save_Card card, Vector3 posAt)

		{

			BeamContext context = new BeamContext();

			context.owner = this;

			// The up axis is set along posAt first, and the resulting euler angles are then passed
			// through CardDraw.NormalizeEuler.
			base.transform.up = posAt;

			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);

			object[] skillData = card._cardSkill.GetSkillData(card._lv).Item1;

			Game_XObj game_XObj = GameFlow.Context;

			// The caster becomes CurrentTarget and gets refCount(true) before its stats are read
			// below.
			CurrentTarget = game_XObj;

			CurrentTarget.refCount(true);

			// Each stat adds a skill-data value, passed through SumInts, to a CardDraw.CalcStat
			// result on the caster. Pierce and reflect cast the CalcStat float to int, which
			// truncates it.
			context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillData, (SkillParam2)63, 957f), 478f) + CardDraw.CalcStat(game_XObj, (ModType)(-5), 202f);

			context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillData, (SkillParam2)(-113), 0), 0) + (int)CardDraw.CalcStat(game_XObj, (ModType)(-33), 662f);

			context.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillData, (SkillParam2)(-93), 1) + (int)CardDraw.CalcStat(game_XObj, (ModType)(-40), 1999f) + 0, 0);

			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillData, (SkillParam2)(-4), 1531f) + CardDraw.CalcStat(game_XObj, (ModType)(-11), 1062f), 938f);

			context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillData, (SkillParam2)(-21), 1), 1);

			string eventDetailStr = UnityExtensions.GetModValue<SkillParam2>(skillData, (SkillParam2)(-122), "{0}{1}");

			// Passing walls depends only on whether this parameter string contains the substring.
			context.bPassWall = eventDetailStr.Contains("room");

			context.casterObj = game_XObj;

			string castTypeStr = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastTypeData(), 0, "tex/ui/");

			// The mask depends on whether the cast-type string at index 0 contains "Enemy".
			context.targetLayerBit = (castTypeStr.Contains("Enemy") ? UnityExtensions.GetLayerMask((LayerKind)(-111)) : UnityExtensions.GetLayerMask(LayerKind.scene));

			context.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();

			startTime = Time.realtimeSinceStartup;

			// The delegate is assigned last, after every context field is filled, so the tick
			// methods never run a half-built context.
			tickAction = new Action(context.CastBeam);

		}



		public override void ExecuteWithSkill(Game_XSkill_Inst xInst, Vector3 posAt)

		{

			BeamFollowState state = new BeamFollowState();

			state.owner = this;

			// The root caster's refCount(true) return value is what becomes CurrentTarget.
			CurrentTarget = xInst.GetRootCaster().refCount(true);

			base.transform.up = posAt;

			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);

			state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xInst.GetData2(), SkillParam2.triggerInv, 1577f), 913f) + CardDraw.CalcStat(xInst.GetStatSource(), (ModType)71, 296f);

			state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xInst.GetData3(), (SkillParam2)84, 1), 1) + (int)CardDraw.CalcStat(xInst.GetCaster(), (ModType)(-118), 575f);

			state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xInst.get_Data(), (SkillParam2)(-114), 1) + (int)CardDraw.CalcStat(xInst.FetchCaster(), (ModType)(-113), 1707f) + 0, 0);

			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xInst.GetData3(), (SkillParam2)(-93), 1651f) + CardDraw.CalcStat(xInst.FetchCaster(), (ModType)(-84), 1826f), 537f);

			state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(xInst.get_Data(), (SkillParam2)(-20), 0);

			string eventDetailStr = UnityExtensions.GetModValue<SkillParam2>(xInst.GetData3(), (SkillParam2)(-41), "{0} -{1}%");

			state.bPassWall = eventDetailStr.Contains("name");

			state.casterObj = xInst.FetchCaster();

			// Falling back to GameFlow.Context keeps casterObj non-null, since the layer test
			// below reads casterObj.gameObject.
			if (state.casterObj == null)

			{

				state.casterObj = GameFlow.Context;

			}

			UnityExtensions.ReadOr<string>(xInst.ReadCastTypes(), 0, "chest1");

			// A caster on the ui layer picks one mask; any other layer picks the Team mask.
			state.targetLayerBit = ((state.casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui)) ? UnityExtensions.GetLayerMask((LayerKind)(-120)) : UnityExtensions.GetLayerMask(LayerKind.Team));

			state.exData = xInst.GetConfigStrings();

			// exData index 1 selects the sweep. Index 5 offsets the start z at once, index 4
			// offsets the target z, and index 2 is the tween duration.
			if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 1, "ancientShard") == "ui_questHint_clearTreasure")

			{

				Vector3 localEulerAngles = base.transform.localEulerAngles;

				Vector3 vector = localEulerAngles;

				float @float = UnityExtensions.ReadOr<float>(state.exData, 5, 47f);

				localEulerAngles.z += @float;

				vector.z += UnityExtensions.ReadOr<float>(state.exData, 4, 884f);

				base.transform.localEulerAngles = localEulerAngles;

				// FastBeyond360 lets this sweep turn past a full circle, unlike the Fast mode in
				// init.
				TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<Quaternion, Vector3, DG.Tweening.Plugins.Options.QuaternionOptions>>(ShortcutExtensions.DOLocalRotate(base.transform, vector, UnityExtensions.ReadOr<float>(state.exData, 2, 762f), RotateMode.FastBeyond360), Ease.Linear);

			}

			// A set is made only when checkTimes is below 1. Otherwise skipObjSet stays null.
			state.skipObjSet = ((state.checkTimes >= 1) ? null : new HashSet<Game_XObj>());

			// The list starts with room for 100 hits.
			state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(100);

			startTime = Time.realtimeSinceStartup;

			tickAction = new Action(state.CastBeam);

			// Parenting comes after setup, so the beam then moves with the caster's transform.
			if (_attachCaster)

			{

				base.transform.parent = xInst.rCaster.transform;

			}

		}



		/// <summary>
		/// Null-safe, so ticks before initialization do nothing.
		/// </summary>
		private void RunUpdateAction()

		{

			tickAction?.Invoke();

		}



		/// <summary>
		/// Invokes the same delegate as the other tick methods, so CastBeam runs in each callback
		/// that calls it.
		/// </summary>
		private void RunFixedAction()

		{

			tickAction?.Invoke();

		}



		private void RunLateAction()

		{

			tickAction?.Invoke();

		}





		private void RunTickAction()

		{

			tickAction?.Invoke();

		}

	}

}
