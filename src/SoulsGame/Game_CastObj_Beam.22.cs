/*
 * Sets up a pooled beam cast object for three launch sources: a skill instance, a card, or a scene
 * card. Each Fire method points the transform along the given direction and normalizes its Euler
 * angles. It then builds a per-shot state object with reach, pierce, reflect and check counts,
 * taken from the source's modifier arguments plus the caster's stat bonuses, and a target layer
 * mask. That object's tick method is stored as tickAction, so a Fire method must run before
 * InvokeHitTick or InvokeFireTick do anything.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Beam : Game_CastObj
	{

		/// <summary>
		/// Does nothing while tickAction is null, which is the case until a Fire method has stored
		/// a state tick.
		/// </summary>
		private void InvokeHitTick()
		{
			if (tickAction != null)
			{
				tickAction();
			}
		}

		/// <summary>
		/// Runs the same stored action as InvokeHitTick.
		/// </summary>
		private void InvokeFireTick()
		{
			if (tickAction != null)
			{
				tickAction();
			}
		}

		/// <summary>
		/// Returns the gameObject to the pool, then calls refCount(false) on CurrentTarget when one
		/// is set; FireFromSceneCard calls refCount(true) on its target.
		/// </summary>
		private void DeactivateBeam()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			this.CurrentTarget?.refCount(false);
		}

		/// <summary>
		/// Registers the gameObject with the pool and makes the target's effect visible again;
		/// FireFromCard hides it when firing.
		/// </summary>
		private void ActivateBeamEffect()
		{
			GameFlow.PoolRecycler.Register(base.gameObject);
			this.CurrentTarget?.SetEffectVisible(true);
		}

		/// <summary>
		/// Same pool registration as ActivateBeamEffect, but calls Release(true) on the target
		/// instead.
		/// </summary>
		private void ActivateBeam()
		{
			GameFlow.PoolRecycler.Register(base.gameObject);
			this.CurrentTarget?.Release(true);
		}

		/// <summary>
		/// A fresh BeamFollowState is made for each shot, so pierce counts and hit lists are not
		/// shared between beams; me points back to this beam.
		/// </summary>
		public override void FireFromSkill(Game_XSkill_Inst skill, Vector3 direction)
		{
			Game_CastObj_Beam.BeamFollowState state = new Game_CastObj_Beam.BeamFollowState();
			state.me = this;
			CurrentTarget = skill.FetchCaster().Release(true);
			base.transform.up = direction;
			base.transform.localEulerAngles = StatCalculator.NormalizeEuler(base.transform.localEulerAngles);
			// The BeamLength modifier (default 988) goes through SumInts with 1601, then the
			// caster's LengthBonus stat (default 1700) is added.
			state.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.get_Data(), SkillStat.BeamLength, 988f), 1601f) + StatCalculator.CalcStat(skill.rCaster, BuffStat.LengthBonus, 1700f);
			// The cast to int drops any fractional part of the PierceBonus stat before it is
			// added.
			state.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.RawData(), SkillStat.PierceCount, 1), 0) + (int)StatCalculator.CalcStat(skill.rCaster, BuffStat.PierceBonus, 537f);
			state.reflect = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.rData, SkillStat.ReflectCount, 1) + (int)StatCalculator.CalcStat(skill.GetCaster2(), BuffStat.ReflectBonus, 1410f) + 0, 0);
			GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.GetData3(), SkillStat.Duration, 1733f) + StatCalculator.CalcStat(skill.GetSourceObj(), BuffStat.DurationBonus, 1339f), 373f);
			state.checkTimes = GameUtil.GetModValue<SkillStat>(skill.RawData(), SkillStat.CheckTimes, 1);
			string effectText = GameUtil.GetModValue<SkillStat>(skill.RawData(), SkillStat.ScreenEffect, "ScreenEffect_");
			// bPassWall is true only if the screen-effect text contains the substring; the default
			// text does not, so it is false when the modifier is absent.
			state.bPassWall = effectText.Contains("debuff");
			state.casterObj = skill.rCaster;
			// Falls back to GameFlow.Context when the skill has no caster, because the layer
			// test below needs a gameObject.
			if (state.casterObj == null)
			{
				state.casterObj = GameFlow.Context;
			}
			GameUtil.ReadOr<string>(skill.GetCastTypeData3(), 1, " is still in edit mode. Please fix.Building overhead will be significant.");
			// A caster on the LayerKind.None layer targets the enemy mask; any other layer targets
			// the ui mask.
			state.targetLayerBit = (state.casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.None)) ? GameUtil.GetLayerMask(LayerKind.enemy) : GameUtil.GetLayerMask(LayerKind.ui);
			state.exData = skill.GetExData();
			// The null test runs first, so ReadOr never gets a null exData; the rotation sweep
			// runs only when index 1 matches.
			if (state.exData != null && GameUtil.ReadOr<string>(state.exData, 1, "wall") == "handCardsCount")
			{
				float startOffset = GameUtil.ReadOr<float>(state.exData, 2, 848f);
				float endOffset = GameUtil.ReadOr<float>(state.exData, 3, 286f);
				float duration = GameUtil.ReadOr<float>(state.exData, 4, 483f);
				Vector3 localEulerAngles = base.transform.localEulerAngles;
				Vector3 endValue = localEulerAngles;
				// With the defaults and a starting z of 10, the beam snaps to 858 and then tweens
				// to 296 over 483 seconds; FastBeyond360 allows the tween to turn through more
				// than a full revolution.
				localEulerAngles.z += startOffset;
				endValue.z += endOffset;
				base.transform.localEulerAngles = localEulerAngles;
				base.transform.DOLocalRotate(endValue, duration, RotateMode.FastBeyond360).SetEase(Ease.Unset);
			}
			// The skip set exists only when checkTimes is negative; otherwise it stays null, so
			// readers of skipObjSet must allow for null.
			state.skipObjSet = (state.checkTimes < 0) ? new HashSet<Game_XObj>() : null;
			state.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>();
			// realtimeSinceStartup is not affected by Time.timeScale.
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = new Action(state.CastBeam);
			// Setting transform.parent keeps the world pose that was set above, and after that the
			// beam moves with the caster.
			if (this._attachCaster)
			{
				base.transform.parent = skill.get_Caster().transform;
			}
		}

		/// <summary>
		/// Uses BeamContext and its Tick, with GameFlow.Context as the caster and as CurrentTarget.
		/// </summary>
		public override void FireFromCard(Save_Card card, Vector3 direction)
		{
			Game_CastObj_Beam.BeamContext context = new Game_CastObj_Beam.BeamContext();
			context.owner = this;
			base.transform.up = direction;
			base.transform.localEulerAngles = StatCalculator.NormalizeEuler(base.transform.localEulerAngles);
			object[] args = card._cardSkill.GetLevelArgs(card._lv).Item1;
			Game_XObj caster = GameFlow.Context;
			this.CurrentTarget = caster;
			this.CurrentTarget.SetEffectVisible(false);
			context.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.HitWidth, 667f), 1206f) + StatCalculator.CalcStat(caster, BuffStat.WidthBonus, 285f);
			context.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.PierceLimit, 0), 0) + (int)StatCalculator.CalcStat(caster, BuffStat.PierceAdd, 535f);
			// One is added to the modifier and stat sum before SumInts combines it with 1.
			context.reflect = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.ReflectLimit, 1) + (int)StatCalculator.CalcStat(caster, BuffStat.ReflectAdd, 423f) + 1, 1);
			GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.LifeTime, 1883f) + StatCalculator.CalcStat(caster, BuffStat.LifeTimeBonus, 1403f), 643f);
			context.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.TickCount, 0), 0);
			string effectText = GameUtil.GetModValue<SkillStat>(args, SkillStat.playTime, "");
			context.bPassWall = effectText.Contains("携带补给不足，需要花费{0}金币补充，确定继续吗？");
			context.casterObj = caster;
			string castTypes = GameUtil.ReadOr<string>(card._cardSkill.GetCastArgs(), 1, "summon");
			context.targetLayerBit = castTypes.Contains("0.8%35, 0.9%60, 1%10") ? GameUtil.GetLayerMask(LayerKind.hero) : GameUtil.GetLayerMask(LayerKind.ray);
			// Preallocates room for 85 hit entries.
			context.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>(85);
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = new Action(context.Tick);
		}

		/// <summary>
		/// Follows the same steps as FireFromCard, but reads the scene-level args and cast types at
		/// index 0, and calls refCount(true) on the context instead of hiding its effect.
		/// </summary>
		public override void FireFromSceneCard(Save_Card card, Vector3 direction)
		{
			Game_CastObj_Beam.BeamContext context = new Game_CastObj_Beam.BeamContext();
			context.owner = this;
			base.transform.up = direction;
			base.transform.localEulerAngles = StatCalculator.NormalizeEuler(base.transform.localEulerAngles);
			object[] args = card._cardSkill.GetSceneLevelArgs(card._lv).Item1;
			Game_XObj caster = GameFlow.Context;
			this.CurrentTarget = caster;
			this.CurrentTarget.refCount(true);
			context.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.BeamSpeed, 363f), 1887f) + StatCalculator.CalcStat(caster, BuffStat.SpeedBonus, 2f);
			context.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.hitRadius, 1), 0) + (int)StatCalculator.CalcStat(caster, BuffStat.PenetrationBonus, 599f);
			context.reflect = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.BounceCount, 0) + (int)StatCalculator.CalcStat(caster, BuffStat.BounceBonus, 1367f) + 1, 0);
			GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.ChannelTime, 977f) + StatCalculator.CalcStat(caster, BuffStat.ChannelBonus, 154f), 497f);
			context.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(args, SkillStat.BeamLength, 1), 0);
			string text = GameUtil.GetModValue<SkillStat>(args, SkillStat.zoc, "hintFrame");
			context.bPassWall = text.Contains("clear");
			context.casterObj = caster;
			string castTypes = GameUtil.ReadOr<string>(card._cardSkill.GetCastTypes2(), 0, "RefResLoader");
			// Uses the monster mask when castTypes contains the substring, and the scene mask
			// otherwise.
			context.targetLayerBit = castTypes.Contains("Trail") ? GameUtil.GetLayerMask(LayerKind.monster) : GameUtil.GetLayerMask(LayerKind.scene);
			context.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>();
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = new Action(context.Tick);
		}
	}
}
