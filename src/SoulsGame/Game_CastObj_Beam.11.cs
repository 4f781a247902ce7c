/*
 * Sets up a beam cast for one of four elements and hands the per-cast state to a tick callback.
 * Each Cast method points the object along the given direction and reads the card skill's argument
 * array for the card level. It takes the caster from GameFlow.Context and fills a new BeamContext
 * with range, pierce, reflect, tick count, a wall-pass flag, a target layer mask and an empty hit
 * list. It then records the start time and replaces tickAction with that context's Tick, so these
 * values live in the context rather than on the beam. Cleanup returns the object to the pool and
 * releases the current target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Beam : Game_CastObj
	{
		public override void CastFire(Save_Card card, Vector3 direction)
		{
			// A fresh context per cast keeps its values apart from any earlier cast's, and owner
			// links the context back to this beam.
			Game_CastObj_Beam.BeamContext locals = new Game_CastObj_Beam.BeamContext();
			locals.owner = this;
			// Setting up aims the object's local Y axis along direction, and the resulting local
			// Euler angles are then rewritten through NormalizeEuler.
			base.transform.up = direction;
			base.transform.localEulerAngles = StatCalculator.NormalizeEuler(base.transform.localEulerAngles);
			// Item1 of the tuple returned for this card level is the argument array that every
			// skill stat lookup below reads, each lookup with its own default.
			object[] array = card._cardSkill.GetFireArgs(card._lv).Item1;
			Game_XObj casterObj = GameFlow.Context;
			// The caster becomes CurrentTarget, which Cleanup later passes to refCount(false);
			// fire calls Hold(true) on it here, while ice and thunder call Release(true).
			this.CurrentTarget = casterObj;
			this.CurrentTarget.Hold(true);
			// Each stat combines the skill value with the caster's matching buff stat; flyCol
			// keeps the float sum, while pierce and reflect cast the buff value to int before
			// adding.
			locals.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.fireRange, 434f), 1239f) + StatCalculator.CalcStat(casterObj, BuffStat.rangeBonus, 704f);
			locals.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.firePierce, 1), 0) + (int)StatCalculator.CalcStat(casterObj, BuffStat.pierceBonus, 914f);
			locals.reflect = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.fireReflect, 1) + (int)StatCalculator.CalcStat(casterObj, BuffStat.parry, 1542f), 1);
			GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.fireDelay, 441f) + StatCalculator.CalcStat(casterObj, BuffStat.delayBonus, 422f), 1179f);
			locals.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.fireTicks, 1), 0);
			string passWall = GameUtil.GetModValue<SkillStat>(array, SkillStat.summon, "hero");
			// bPassWall is true only when the looked-up string contains the given substring.
			locals.bPassWall = passWall.Contains("tex/items/");
			locals.casterObj = casterObj;
			string targets = GameUtil.ReadOr<string>(card._cardSkill.GetFireTargets(), 1, "\\n");
			// The target string picks one of two layer masks by a substring test, and that mask is
			// what the context holds as targetLayerBit.
			locals.targetLayerBit = targets.Contains("Enemy") ? GameUtil.ToLayerMask(LayerKind.enemy) : GameUtil.ToLayerMask(LayerKind.water);
			// The capacity only preallocates room; the list starts empty and stores each hit as an
			// object paired with two vectors.
			locals.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>(30);
			// realtimeSinceStartup keeps advancing even when Time.timeScale is zero, so the start
			// time is measured in real time.
			this.startTime = Time.realtimeSinceStartup;
			// Assigning tickAction drops any earlier cast's callback, so only the latest context
			// is reached through this field.
			this.tickAction = new Action(locals.Tick);
		}

		public override void CastIce(Save_Card card, Vector3 direction)
		{
			Game_CastObj_Beam.BeamContext locals = new Game_CastObj_Beam.BeamContext();
			locals.owner = this;
			base.transform.up = direction;
			base.transform.localEulerAngles = StatCalculator.NormalizeEuler(base.transform.localEulerAngles);
			object[] array = card._cardSkill.GetIceArgs(card._lv).Item1;
			Game_XObj casterObj = GameFlow.Context;
			this.CurrentTarget = casterObj;
			// Unlike fire and poison, ice calls Release(true) on the caster rather than
			// Hold(true).
			this.CurrentTarget.Release(true);
			locals.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.iceRange, 928f), 1345f) + StatCalculator.CalcStat(casterObj, BuffStat.iceBonus, 1609f);
			locals.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.icePierce, 1), 0) + (int)StatCalculator.CalcStat(casterObj, BuffStat.icePierceBonus, 1403f);
			locals.reflect = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.reflect, 0) + (int)StatCalculator.CalcStat(casterObj, BuffStat.iceBonus, 1158f), 0);
			GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.atkM, 1271f) + StatCalculator.CalcStat(casterObj, BuffStat.iceDelayBonus, 1306f), 1869f);
			locals.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.iceTicks, 0), 1);
			string passWall = GameUtil.GetModValue<SkillStat>(array, SkillStat.iceWallPass, "RandomSpawnsCoroutine");
			locals.bPassWall = passWall.Contains("   ");
			locals.casterObj = casterObj;
			string targets = GameUtil.ReadOr<string>(card._cardSkill.GetIceTargets(), 1, "isSameType");
			locals.targetLayerBit = targets.Contains("num") ? GameUtil.ToLayerMask(LayerKind.obstacle) : GameUtil.ToLayerMask(LayerKind.None);
			locals.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>(41);
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = new Action(locals.Tick);
		}

		public override void CastThunder(Save_Card card, Vector3 direction)
		{
			Game_CastObj_Beam.BeamContext locals = new Game_CastObj_Beam.BeamContext();
			locals.owner = this;
			base.transform.up = direction;
			base.transform.localEulerAngles = StatCalculator.NormalizeEuler(base.transform.localEulerAngles);
			object[] array = card._cardSkill.GetThunderArgs(card._lv).Item1;
			Game_XObj casterObj = GameFlow.Context;
			this.CurrentTarget = casterObj;
			// Thunder also calls Release(true) on the caster.
			this.CurrentTarget.Release(true);
			locals.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.thunderRange, 348f), 1195f) + StatCalculator.CalcStat(casterObj, BuffStat.thunderRangeBonus, 653f);
			locals.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.thunderPierce, 1), 0) + (int)StatCalculator.CalcStat(casterObj, BuffStat.thunderPierceBonus, 42f);
			locals.reflect = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.thunderReflect, 1) + (int)StatCalculator.CalcStat(casterObj, BuffStat.thunderReflectBonus, 920f), 0);
			GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.hitPower, 363f) + StatCalculator.CalcStat(casterObj, BuffStat.flyCol, 457f), 539f);
			locals.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.thunderTicks, 0), 1);
			string passWall = GameUtil.GetModValue<SkillStat>(array, SkillStat.passBlock, "bravovio_explosions");
			locals.bPassWall = passWall.Contains("{0}{1}");
			locals.casterObj = casterObj;
			string targets = GameUtil.ReadOr<string>(card._cardSkill.GetThunderTargets(), 1, "警告");
			locals.targetLayerBit = targets.Contains("Mouse ScrollWheel") ? GameUtil.ToLayerMask(LayerKind.ground) : GameUtil.ToLayerMask(LayerKind.Team);
			locals.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>(60);
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = new Action(locals.Tick);
		}

		public override void CastPoison(Save_Card card, Vector3 direction)
		{
			Game_CastObj_Beam.BeamContext locals = new Game_CastObj_Beam.BeamContext();
			locals.owner = this;
			base.transform.up = direction;
			base.transform.localEulerAngles = StatCalculator.NormalizeEuler(base.transform.localEulerAngles);
			object[] array = card._cardSkill.GetPoisonArgs(card._lv).Item1;
			Game_XObj casterObj = GameFlow.Context;
			this.CurrentTarget = casterObj;
			// Poison, like fire, calls Hold(true) on the caster.
			this.CurrentTarget.Hold(true);
			locals.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.poisonRange, 582f), 1329f) + StatCalculator.CalcStat(casterObj, BuffStat.poisonRangeBonus, 776f);
			locals.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.poisonPierce, 0), 0) + (int)StatCalculator.CalcStat(casterObj, BuffStat.poisonPierceBonus, 757f);
			// Here an extra 1 is added inside the first argument before SumInts, which the other
			// elements do not do.
			locals.reflect = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.atkDecay, 1) + (int)StatCalculator.CalcStat(casterObj, BuffStat.poisonReflectBonus, 373f) + 1, 0);
			GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.poisonDelay, 258f) + StatCalculator.CalcStat(casterObj, BuffStat.poisonDelayBonus, 593f), 1859f);
			// For poison the tick count is read from the flyCol skill stat.
			locals.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(array, SkillStat.flyCol, 1), 0);
			string passWall = GameUtil.GetModValue<SkillStat>(array, SkillStat.poisonWallPass, "队伍中没有人适合这个装备，确定购买吗？");
			locals.bPassWall = passWall.Contains("tex/ui/");
			locals.casterObj = casterObj;
			string targets = GameUtil.ReadOr<string>(card._cardSkill.GetPoisonTargets(), 1, "aimCaster");
			locals.targetLayerBit = targets.Contains("any") ? GameUtil.ToLayerMask(LayerKind.all) : GameUtil.ToLayerMask(LayerKind.scene);
			locals.hitObjList = new List<ValueTuple<Game_XObj, Vector3, Vector3>>(81);
			this.startTime = Time.realtimeSinceStartup;
			this.tickAction = new Action(locals.Tick);
		}

		private void Cleanup()
		{
			// Recycle hands the game object to the pool rather than destroying it.
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			// The null-conditional skips the refCount call when CurrentTarget is null.
			this.CurrentTarget?.refCount(false);
		}
	}
}
