/*
 * Three cast entry points each orient the beam along the slot's up direction, read modifier values
 * from the card's level-specific argument table, add stats of the caster taken from
 * GameFlow.Context, and store the results in a fresh BeamContext. Each one then records a start
 * time and installs that context's Tick as tickAction. The four hit-callback methods only forward
 * to tickAction, so all per-tick work runs in the context, and they do nothing until a cast has
 * run. The two pool-return methods recycle the GameObject and then call Release(false) on
 * CurrentTarget, if one was set.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SoulsGame
{
	public partial class Game_CastObj_Beam : Game_CastObj
	{
		/// <summary>
		/// Setting transform.up first fixes the facing; the local Euler angles are then rewritten
		/// through NormalizeEuler, so this order must be kept. The caster is flagged with
		/// SetCasting(true).
		/// </summary>
		public override void CastBeam(Save_Card card, Vector3 slotUpDir)
		{
			Game_CastObj_Beam.BeamContext context = new Game_CastObj_Beam.BeamContext();
			context.owner = this;
			base.transform.up = slotUpDir;
			base.transform.localEulerAngles = CombatMath.NormalizeEuler(base.transform.localEulerAngles);
			// Only Item1 of the returned tuple, the argument array for this card level, is used;
			// the other tuple items are ignored.
			object[] array = card._cardSkill.GetBeamArgs(card._lv).Item1;
			Game_XObj game_XObj = GameFlow.Context;
			// The caster from GameFlow.Context is both the beam's target and the source of
			// every CombatStat read below.
			this.CurrentTarget = game_XObj;
			this.CurrentTarget.SetCasting(true);
			context.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.flyCol, 993f), 830f) + CombatMath.CalcStat(game_XObj, CombatStat.parryHold, 1321f);
			// The (int) cast drops any fractional part of the caster stat, and it is added outside
			// SumInts, unlike in the reflect line below.
			context.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.pierceCount, 0), 1) + (int)CombatMath.CalcStat(game_XObj, CombatStat.dodge, 286f);
			// Here the caster stat and the extra 1 go inside SumInts's first argument rather than
			// being added to its result.
			context.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.reflectCount, 0) + (int)CombatMath.CalcStat(game_XObj, CombatStat.reflectUp, 211f) + 1, 1);
			ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.chainCount, 678f) + CombatMath.CalcStat(game_XObj, CombatStat.chainUp, 1653f), 1525f);
			// checkTimes comes from the card arguments alone, with no caster stat added.
			context.checkTimes = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.checkTimes, 0), 0);
			// When the argument table has no passWall entry, the default passed here is what gets
			// tested in the next line.
			string @string = ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.passWall, "");
			context.bPassWall = @string.Contains("00");
			context.casterObj = game_XObj;
			// Only the first beam tag is read, and the given default is used when it is absent;
			// the target layer depends on whether that tag contains the substring.
			string string2 = ArgReader.ReadOr<string>(card._cardSkill.GetBeamTags(), 0, "bravovio_emojis");
			context.targetLayerBit = (string2.Contains("{0} x{1}") ? ArgReader.ToLayerBit(HitLayer.enemy) : ArgReader.ToLayerBit(HitLayer.None));
			context.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>();
			// realtimeSinceStartup is unaffected by Time.timeScale, so the beam's timing keeps
			// running while the game is slowed or paused.
			this.startTime = Time.realtimeSinceStartup;
			// The delegate keeps this context alive and replaces any earlier tickAction, so a
			// second cast drops the first context's ticking.
			this.tickAction = new Action(context.Tick);
		}

		/// <summary>
		/// Follows CastBeam's steps, but uses the secondary argument table, different stat keys,
		/// and Release(true) on the caster instead of SetCasting.
		/// </summary>
		public override void CastBeamSecondary(Save_Card card, Vector3 slotUpDir)
		{
			Game_CastObj_Beam.BeamContext context = new Game_CastObj_Beam.BeamContext();
			context.owner = this;
			base.transform.up = slotUpDir;
			base.transform.localEulerAngles = CombatMath.NormalizeEuler(base.transform.localEulerAngles);
			object[] array = card._cardSkill.GetSecondaryArgs(card._lv).Item1;
			Game_XObj game_XObj = GameFlow.Context;
			this.CurrentTarget = game_XObj;
			// Takes a reference on the caster, which the pool return gives back.
			this.CurrentTarget.Release(true);
			context.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.reflect, 1787f), 444f) + CombatMath.CalcStat(game_XObj, CombatStat.flyUp, 273f);
			context.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.pierceBonus, 1), 0) + (int)CombatMath.CalcStat(game_XObj, CombatStat.pierce, 1667f);
			context.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.reflectBonus, 0) + (int)CombatMath.CalcStat(game_XObj, CombatStat.reflectPlus, 1266f) + 1, 1);
			ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.chainBonus, 32f) + CombatMath.CalcStat(game_XObj, CombatStat.chainPlus, 820f), 1309f);
			context.checkTimes = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.hitPower, 1), 1);
			string @string = ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.chargeSpeed, "");
			context.bPassWall = @string.Contains("cast");
			context.casterObj = game_XObj;
			string string2 = ArgReader.ReadOr<string>(card._cardSkill.GetSecondaryTags(), 0, "_");
			context.targetLayerBit = (string2.Contains("vipReach") ? ArgReader.ToLayerBit(HitLayer.all) : ArgReader.ToLayerBit(HitLayer.Effect));
			// The hit list is preallocated with a capacity of 52 entries.
			context.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>(52);
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = new Action(context.Tick);
		}

		/// <summary>
		/// The object goes back to the pool before the caster is released; the null-conditional
		/// skips Release when no cast has set CurrentTarget.
		/// </summary>
		private void DespawnBeam()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			this.CurrentTarget?.Release(false);
		}

		/// <summary>
		/// Follows the same steps with the tertiary argument table, and calls refCount(true) on the
		/// caster.
		/// </summary>
		public override void CastBeamTertiary(Save_Card card, Vector3 slotUpDir)
		{
			Game_CastObj_Beam.BeamContext context = new Game_CastObj_Beam.BeamContext();
			context.owner = this;
			base.transform.up = slotUpDir;
			base.transform.localEulerAngles = CombatMath.NormalizeEuler(base.transform.localEulerAngles);
			object[] array = card._cardSkill.GetTertiaryArgs(card._lv).Item1;
			Game_XObj game_XObj = GameFlow.Context;
			this.CurrentTarget = game_XObj;
			this.CurrentTarget.refCount(true);
			context.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.flyColBonus, 1835f), 1466f) + CombatMath.CalcStat(game_XObj, CombatStat.flyPlus, 638f);
			context.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.chargeSpeed, 0), 0) + (int)CombatMath.CalcStat(game_XObj, CombatStat.piercePlus, 1891f);
			// Unlike the other two casts, nothing extra is added to reflect, either inside SumInts
			// or as its second argument.
			context.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.reflect, 0) + (int)CombatMath.CalcStat(game_XObj, CombatStat.reflectExtra, 1534f) + 0, 0);
			ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.chainExtra, 1739f) + CombatMath.CalcStat(game_XObj, CombatStat.chainExtra, 87f), 1722f);
			context.checkTimes = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.checkExtra, 1), 0);
			// The default here is a non-empty string, so a missing entry is still checked for the
			// substring.
			string @string = ArgReader.GetModValue<ProjectileStat>(array, ProjectileStat.passWallExtra, "tavernSlotFlag");
			context.bPassWall = @string.Contains("failed");
			context.casterObj = game_XObj;
			string string2 = ArgReader.ReadOr<string>(card._cardSkill.GetTertiaryTags(), 0, "  ");
			context.targetLayerBit = (string2.Contains("bt") ? ArgReader.ToLayerBit(HitLayer.player) : ArgReader.ToLayerBit(HitLayer.ui));
			context.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>();
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = new Action(context.Tick);
		}

		/// <summary>
		/// These four methods are identical forwards to tickAction; the null-conditional makes them
		/// no-ops before any cast.
		/// </summary>
		private void InvokeHitCallback3()
		{
			this.tickAction?.Invoke();
		}

		private void RaiseHitCallback()
		{
			this.tickAction?.Invoke();
		}

		private void FireHitCallback()
		{
			this.tickAction?.Invoke();
		}

		private void PlayHitCallback()
		{
			this.tickAction?.Invoke();
		}

		/// <summary>
		/// Same sequence as DespawnBeam: recycle first, then release the caster if one was set.
		/// </summary>
		private void ReturnBeamToPool()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			this.CurrentTarget?.Release(false);
		}
	}
}
