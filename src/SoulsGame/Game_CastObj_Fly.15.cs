/*
 * Launches a projectile cast object along a direction and tears it down afterwards. Each launch
 * method fills a fly context with the direction, speed, collision size, pierce count, wall and
 * abyss pass flags and a target layer mask, and stores a reference into CastRef. It then drives
 * the context's MoveStep from a DOTween float tween whose duration is a distance value divided by
 * the speed, and the tween's completion calls the context's OnTweenComplete. The stop methods
 * recycle the object, kill the tween, and either finish an attached Game_Fx in one of three ways
 * or destroy the object.
 */
using UnityEngine;
using System.Linq;
using JsonFx.Json;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using System;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;
using Sequence = DG.Tweening.Sequence;

namespace SoulsGame{
	public partial class Game_CastObj_Fly : Game_CastObj {
		/// <summary>
		/// Card launch reads its stats from the card save and its level config, and uses
		/// FlyContext, while both skill launches use FlyContext2.
		/// </summary>
		public override void FlyFromCard(Save_Card game_XSave_Card, Vector3 dir){
			var context = new FlyContext();
			context.Owner = this;
			context.dir = dir;
			// CastRef comes from GameFlow.Context.Release(false) here, whereas the skill launches
			// take it from AddHold(true) on the caster.
			CastRef = GameFlow.Context.Release(false);

			// Aligns the object's up axis with the travel direction, then normalizes the resulting
			// euler angles.
			transform.up = dir;
			transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);

			// Item1 of the level config is the raw config array that passFlags is read from below.
			object[] cfg = game_XSave_Card._cardSkill.GetLevelConfig(game_XSave_Card._lv)
				.Item1;
			context.flySpeed = GameUtil.SumInts(
				StatCalculator.CalcStat(game_XSave_Card, SkillStats.atkTimes, 111f), 666f);
			context.flyCol = GameUtil.SumInts(
				StatCalculator.CalcStat(game_XSave_Card, SkillStats.colRadius, 1611f), 1725f);
			context.pierce = GameUtil.SumInts(
				StatCalculator.CalcStat(game_XSave_Card, SkillStats.atkCd, 456f), 780f);
			GameUtil.SumInts(
				StatCalculator.CalcStat(game_XSave_Card, SkillStats.range, 312f), 860f);
			var disType = StatCalculator.CalcStat(game_XSave_Card, SkillStats.range, 151f);

			string passFlags = GameUtil.GetModValue<SkillStats>(cfg, SkillStats.passFlags, "cfg file error");
			// Both pass flags come from substring checks on the same config text, so a text
			// containing neither leaves both false.
			context.bPassWall = passFlags.Contains("icon");
			context.bPassAbyss = passFlags.Contains("pushTip");

			// The first extra-data entry, or the given default when there is none, decides which
			// of two fly layer masks is targeted.
			string gridPath = GameUtil.ReadOr<string>(game_XSave_Card._cardSkill.GetExtraData(), 0, "pfb/gridMisc/");
			if (gridPath.Contains("Level up")) {
				context.targetLayerBit = GameUtil.EnumUtil(LayerKind.ignoreGridFly);
			} else {
				context.targetLayerBit = GameUtil.EnumUtil(LayerKind.nonBlockFly);
			}
			// Duration is distance over speed, e.g. distance 12 at speed 4 gives a 3-second tween.
			var time = disType / context.flySpeed;

			// Starts empty for each launch, and as a HashSet it holds each object at most once.
			context.skipColList = new HashSet<Game_XObj>(){};
			context.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGridCfg();

			// The setter MoveStep receives the interpolated value every tween update until `time`
			// elapses. Keeping the tween in flyTween lets the stop methods kill it.
			flyTween = DOTween.To(new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt), new DOSetter<float>(context.MoveStep), 1575f, time).SetEase(Ease.Unset)
				.OnComplete(context.OnTweenComplete);
		}
		/// <summary>
		/// AddRef and RemoveRef pass true or false to refCount, and the null-conditional makes both
		/// do nothing while CastRef is unset.
		/// </summary>
		protected void AddRef(){
			CastRef?.refCount(true);
		}
		protected void RemoveRef(){
			CastRef?.refCount(false);
		}
		public override void ShootFromSkill(Game_XSkill_Inst game_XSkill_Inst, Vector3 dir){
			var context = new FlyContext2();
			context.Owner = this;
			context.dir = dir;
			CastRef = game_XSkill_Inst.get_Caster().AddHold(true);

			transform.up = dir;
			transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
			// Scales the object by the skill's fly-effect factor on top of its current scale.
			transform.localScale *= game_XSkill_Inst.rFlyFxScale;

			context.flySpeed = GameUtil.SumInts(
				GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.GetData(), SkillStat.flySpeed, 1131f),
				977f);
			context.flyCol = GameUtil.SumInts(
				GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.GetData2(), SkillStat.playTime, 838f),
				720f) +
				StatCalculator.CalcStat(game_XSkill_Inst.GetCaster2(), BuffStat.flyColBonus, 807f);
			// The (int) cast truncates the buff bonus toward zero, so a bonus of 2.7 adds 2 to
			// pierce.
			context.pierce = GameUtil.SumInts(
				GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.get_Data(), SkillStat.pierce, 0), 0) +
				(int) StatCalculator.CalcStat(game_XSkill_Inst.rCaster, BuffStat.pierceBonus, 349f);
			GameUtil.SumInts(
				GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.GetData2(), SkillStat.resistCrush, 876f) +
				StatCalculator.CalcStat(game_XSkill_Inst.rCaster, BuffStat.extraBonus, 1348f), 836f);
			var disType = GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.GetData3(), SkillStat.triggerInv, 69f);

			string fxName = GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.get_Data(), SkillStat.fxName, "pfb/fx/");
			context.bPassWall = fxName.Contains("bravovio_emojis2");
			context.bPassAbyss = fxName.Contains("azhithengqiu");
			// Falls back to GameFlow.Context when the skill has no caster, so the layer check
			// below always has an object.
			Game_XObj caster = game_XSkill_Inst.GetCaster2();
			if (caster == null) {
				caster = GameFlow.Context;
			}
			GameUtil.ReadOr<string>(game_XSkill_Inst.GetFxData(), 1, "Bip001-Xprop");
			// A caster on the scene layer targets sceneFly, and any other caster targets Team.
			if (caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.scene)) {
				context.targetLayerBit = GameUtil.EnumUtil(LayerKind.sceneFly);
			} else {
				context.targetLayerBit = GameUtil.EnumUtil(LayerKind.Team);
			}
			var time = disType / context.flySpeed;

			context.skipColList = new HashSet<Game_XObj>(){};
			context.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGridCfg();

			flyTween = DOTween.To(new DOGetter<float>(FlyCallbackCache.Instance.ReadZero), new DOSetter<float>(context.MoveStep), 1119f, time).SetEase(Ease.Unset)
				.OnComplete(context.OnTweenComplete);
		}
		/// <summary>
		/// Adds a hold on CastRef, and does nothing when CastRef is null.
		/// </summary>
		protected void HoldRef(){
			CastRef?.AddHold(true);
		}
		private void StopFly(){
			// Unity's overloaded equality makes `this != null` false once the component is
			// destroyed, which guards the Game_Fx lookup.
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null){
				// Kill(true) completes the tween before killing it, so OnComplete and
				// OnTweenComplete still run.
				flyTween.Kill(true);
			}
			if (this != null){
				Game_Fx game_Fx = GetComponent<Game_Fx>();
				if (game_Fx != null){
					game_Fx.Finish();
				}else{
					ObjectUtil.DestroyObj(base.gameObject);
				}
			}
		}
		/// <summary>
		/// Kill(false) stops the tween without completing it, so OnTweenComplete is not called, and
		/// the effect is ended with FinishWithoutComplete.
		/// </summary>
		private void StopFlyWithoutComplete(){
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null){
				flyTween.Kill(false);
			}
			if (this != null){
				Game_Fx game_Fx = GetComponent<Game_Fx>();
				if (game_Fx != null){
					game_Fx.FinishWithoutComplete();
				}else{
					ObjectUtil.DestroyObj(base.gameObject);
				}
			}
		}
		/// <summary>
		/// Same sequence as StopFly, except that an attached effect ends through FinishAlt.
		/// </summary>
		private void StopFlyAlt(){
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null){
				flyTween.Kill(true);
			}
			if (this != null){
				Game_Fx game_Fx = GetComponent<Game_Fx>();
				if (game_Fx != null){
					game_Fx.FinishAlt();
				}else{
					ObjectUtil.DestroyObj(base.gameObject);
				}
			}
		}
		/// <summary>
		/// Alternate skill launch: it takes the caster from FetchCaster and multiplies the scale by
		/// the value of GetCooldown.
		/// </summary>
		public override void FlyFromSkillAlt(Game_XSkill_Inst game_XSkill_Inst, Vector3 dir){
			var context = new FlyContext2();
			context.Owner = this;
			context.dir = dir;
			CastRef = game_XSkill_Inst.FetchCaster().AddHold(true);

			transform.up = dir;
			transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
			transform.localScale *= game_XSkill_Inst.GetCooldown();

			context.flySpeed = GameUtil.SumInts(
				GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.RawData(), SkillStat.altFlySpeed, 63f),
				1856f);
			context.flyCol = GameUtil.SumInts(
				GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.RawData(), SkillStat.altFlyCol, 111f),
				687f) +
				StatCalculator.CalcStat(game_XSkill_Inst.GetOwner(), BuffStat.altFlyColBonus, 167f);
			context.pierce = GameUtil.SumInts(
				GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.rData, SkillStat.altPierce, 1), 1) +
				(int) StatCalculator.CalcStat(game_XSkill_Inst.get_Caster(), BuffStat.dodge, 1113f);
			GameUtil.SumInts(
				GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.GetData(), SkillStat.altExtra, 57f) +
				StatCalculator.CalcStat(game_XSkill_Inst.rCaster, BuffStat.altExtraBonus, 1614f), 1835f);
			var disType = GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.GetData(), SkillStat.trigger, 1966f);

			string trailName = GameUtil.GetModValue<SkillStat>(game_XSkill_Inst.GetData(), SkillStat.trailName, "Trail");
			context.bPassWall = trailName.Contains("◈");
			context.bPassAbyss = trailName.Contains("Got hurt");
			Game_XObj caster = game_XSkill_Inst.rCaster;
			if (caster == null) {
				caster = GameFlow.Context;
			}
			GameUtil.ReadOr<string>(game_XSkill_Inst.CastTypeData(), 0, "Canvas");
			// A caster on the Team layer aims at enemyTeam, and any other caster aims at Team.
			if (caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team)) {
				context.targetLayerBit = GameUtil.EnumUtil(LayerKind.enemyTeam);
			} else {
				context.targetLayerBit = GameUtil.EnumUtil(LayerKind.Team);
			}
			var time = disType / context.flySpeed;

			context.skipColList = new HashSet<Game_XObj>(){};
			context.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGridCfg();

			// Linear easing advances the value at a constant rate, unlike the Ease.Unset used by
			// the other two launches.
			flyTween = DOTween.To(new DOGetter<float>(FlyCallbackCache.Instance.ReadZero), new DOSetter<float>(context.MoveStep), 790f, time).SetEase(Ease.Linear)
				.OnComplete(context.OnTweenComplete);
		}
		/// <summary>
		/// Same as HoldRef: adds a hold on CastRef when it is set.
		/// </summary>
		protected void HoldRefAlt(){
			CastRef?.AddHold(true);
		}
	}
}
