/*
 * Launches a flying projectile from a skill in three variants that follow the same steps. Each
 * Fire method builds a fresh FlyContext2, aims and scales the object along the given direction,
 * and fills the context's speed, collision, pierce, pass-through flags and target layer from skill
 * data plus caster stats. It then hands movement to a DOTween tween, which calls ctx.MoveStep as
 * its setter and ctx.OnTweenComplete at the end. The tween is stored in flyTween so that
 * ReleaseFly can kill it when the object is recycled.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Fly : Game_CastObj
	{
		/// <summary>
		/// Standard launch that uses the flySpeed, flyCol and pierce params, the Effect and
		/// UiTarget layers, and the default grid config.
		/// </summary>
		public override void Fire(Game_XSkill_Inst skill, Vector3 direction)
		{
			// Each shot gets its own context, so per-flight state such as skipColList is never
			// carried from one flight into the next.
			Game_CastObj_Fly.FlyContext2 ctx = new Game_CastObj_Fly.FlyContext2();
			ctx.Owner = this;
			ctx.dir = direction;
			CastRef = skill.get_Caster().CreateRef(false);
			// Points the object's local Y axis along the flight direction, then normalizes the
			// resulting Euler angles.
			base.transform.up = ctx.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			// Multiplies the current scale rather than assigning it, so the factor applies on top
			// of whatever scale the object already has.
			base.transform.localScale *= skill.ComputeDelayFactor();
			// Each stat follows the same pattern: a skill param with a fallback default, passed
			// through SumInts, with some stats adding a caster stat from CardDraw.CalcStat.
			ctx.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.flySpeed, 661f), 1808f);
			ctx.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.flyCol, 1448f), 399f) + CardDraw.CalcStat(skill.get_Caster(), ModType.angleOffsetRight, 1780f);
			ctx.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.pierce, 0), 1) + (int)CardDraw.CalcStat(skill.rCaster, ModType.initCount, 59f);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.castHeight, 213f) + CardDraw.CalcStat(skill.GetAttacker(), ModType.angleOffsetShort, 1632f), 1044f);
			float r = UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.zoc, 683f);
			string b = UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.resPath, "金币不够");
			// The pass-through flags come only from substring checks on the resource path string
			// read just above.
			ctx.bPassWall = b.Contains("pfb/gridMisc/");
			ctx.bPassAbyss = b.Contains("tex/items/");
			Game_XObj target = skill.Caster();
			// Falls back to GameFlow.Context when there is no caster, so the layer check below
			// always has an object to inspect.
			if (target == null)
			{
				target = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skill.GetCastTypes3(), 0, "kill");
			// The hit layer depends on whether the caster sits on the ui layer.
			ctx.targetLayerBit = ((target.gameObject.layer == LayerUtil.GetLayer(LayerKind.ui)) ? UnityExtensions.EnumUtil(LayerKind.UiTarget) : UnityExtensions.EnumUtil(LayerKind.Effect));
			// Tween duration is range divided by speed; for example, a range of 600 at a speed of
			// 300 gives a 2 second flight.
			float g = r / ctx.flySpeed;
			ctx.skipColList = new HashSet<Game_XObj>();
			ctx.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGridCfg();
			// The getter delegate is cached in a static field so it is created once and shared by
			// every shot. The tween runs from the getter's value to the end value over g seconds
			// and feeds each step to MoveStep.
			flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = FlyCallbackCache.Instance.ReadZero), ctx.MoveStep, 1685f, g).SetEase(Ease.Unset).OnComplete(ctx.OnTweenComplete);
		}

		/// <summary>
		/// Returns the object to the pool and stops its flight, then either despawns it through
		/// Game_Fx or destroys the GameObject.
		/// </summary>
		private void ReleaseFly()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				// Kill(false) stops the tween without completing it, so OnTweenComplete does not
				// run here.
				flyTween.Kill(false);
			}
			// Uses Unity's overloaded null check, which is false once the object has been
			// destroyed.
			if (this != null)
			{
				Game_Fx game_Fx = base.GetComponent<Game_Fx>();
				if (game_Fx != null)
				{
					game_Fx.Despawn();
					return;
				}
				ObjectUtil.DestroyObject(base.gameObject);
			}
		}

		/// <summary>
		/// Same steps as Fire, but it takes CastRef from the skill's source object, reads the
		/// alternate params, and uses the DefaultTarget and Monster layers.
		/// </summary>
		public override void FireAlt(Game_XSkill_Inst skill, Vector3 direction)
		{
			Game_CastObj_Fly.FlyContext2 ctx = new Game_CastObj_Fly.FlyContext2();
			ctx.Owner = this;
			ctx.dir = direction;
			CastRef = skill.GetSourceObj().CreateRef(false);
			base.transform.up = ctx.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			base.transform.localScale *= skill.GetScaleFactor();
			ctx.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.flySpeedAlt, 1912f), 283f);
			ctx.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.flyColAlt, 655f), 1538f) + CardDraw.CalcStat(skill.GetCaster2(), ModType.halfYfac, 600f);
			ctx.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.pierceBullet, 1), 1) + (int)CardDraw.CalcStat(skill.GetOwner(), ModType.AtkMax, 345f);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.hitPower, 1779f) + CardDraw.CalcStat(skill.GetCasterAlt(), ModType.hitRadiusMod, 22f), 887f);
			float r = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.rangeMin, 1202f);
			string b = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.bulletRes, "_MainTex");
			ctx.bPassWall = b.Contains("");
			ctx.bPassAbyss = b.Contains("objHint");
			Game_XObj target = skill.GetCaster();
			if (target == null)
			{
				target = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skill.CastTypeParts(), 0, "no cmdType : ");
			ctx.targetLayerBit = ((target.gameObject.layer == LayerUtil.GetLayer(LayerKind.None)) ? UnityExtensions.EnumUtil(LayerKind.DefaultTarget) : UnityExtensions.EnumUtil(LayerKind.Monster));
			float g = r / ctx.flySpeed;
			ctx.skipColList = new HashSet<Game_XObj>();
			ctx.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGridCfg();
			flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = FlyCallbackCache.Instance.ReadZero), ctx.MoveStep, 1408f, g).SetEase(Ease.Unset).OnComplete(ctx.OnTweenComplete);
		}

		/// <summary>
		/// Same steps as Fire, but it builds a CastRef with CreateRef(true), reads the jump params,
		/// and reads index 1 of the cast type parts.
		/// </summary>
		public override void FireLinear(Game_XSkill_Inst skill, Vector3 direction)
		{
			Game_CastObj_Fly.FlyContext2 ctx = new Game_CastObj_Fly.FlyContext2();
			ctx.Owner = this;
			ctx.dir = direction;
			CastRef = skill.GetCaster2().CreateRef(true);
			base.transform.up = ctx.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			base.transform.localScale *= skill.GetSizeFactor();
			ctx.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.jumpSpeed, 958f), 322f);
			ctx.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.jumpHeight, 212f), 408f) + CardDraw.CalcStat(skill.GetCaster2(), ModType.halfXfac, 748f);
			ctx.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.jumpPierce, 0), 1) + (int)CardDraw.CalcStat(skill.FetchCaster(), ModType.areaFac, 1232f);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.jumpExtra, 1317f) + CardDraw.CalcStat(skill.get_Caster(), ModType.parryBreak, 149f), 772f);
			float r = UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.hitRadius, 1273f);
			string b = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.jumpRes, "Error no useable town cfg");
			ctx.bPassWall = b.Contains("sin");
			ctx.bPassAbyss = b.Contains("Skim");
			Game_XObj target = skill.FetchCaster();
			if (target == null)
			{
				target = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skill.CastTypeParts(), 1, "Normal Speed");
			ctx.targetLayerBit = ((target.gameObject.layer == LayerUtil.GetLayer(LayerKind.ui)) ? UnityExtensions.EnumUtil(LayerKind.UiEffect) : UnityExtensions.EnumUtil(LayerKind.Player));
			float g = r / ctx.flySpeed;
			ctx.skipColList = new HashSet<Game_XObj>();
			// Uses the alternate grid config in place of the default one used by the other two
			// variants.
			ctx.defaultGridCfg = GameFlow.CameraBounds.GetAltGridCfg();
			// Linear easing keeps the progress rate constant over the whole flight.
			flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = FlyCallbackCache.Instance.ReadZero), ctx.MoveStep, 1502f, g).SetEase(Ease.Linear).OnComplete(ctx.OnTweenComplete);
		}
	}
}
