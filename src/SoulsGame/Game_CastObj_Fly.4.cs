/*
 * Launches a flying cast object from a skill instance or a card and tears it down afterwards. Each
 * launch builds a fresh context holding direction, speed, collision size, pierce count, pass
 * flags, target mask and a hit set. It then turns the object along the direction and starts a
 * DOTween float tween whose setter is the context's MoveStep, with OnTweenComplete on completion.
 * The pause, resume and refresh helpers forward to the caster reference stored at launch, and
 * cleanup returns the object to the pool and kills the tween.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
namespace SoulsGame
{
	public partial class Game_CastObj_Fly : Game_CastObj
	{
		/// <summary>
		/// Skill launch path using FlyContext2. Speed, collision size and pierce come from skill
		/// parameters with defaults, and collision size and pierce also add a caster stat from
		/// CardDraw.CalcStat.
		/// </summary>
		public override void CastSkillFly(Game_XSkill_Inst skill, Vector3 dir)
		{
			Game_CastObj_Fly.FlyContext2 ctx = new Game_CastObj_Fly.FlyContext2();
			ctx.Owner = this;
			ctx.dir = dir;
			CastRef = skill.Caster().Retain(false);
			// Assigning up aligns the local Y axis with dir. The Euler angles are normalized
			// afterwards, so the normalization works on the rotation this assignment just
			// produced.
			base.transform.up = ctx.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			// This multiplies the existing local scale by the skill scale rather than setting it.
			base.transform.localScale *= skill.GetScale();
			ctx.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.flySpeed, 1788f), 238f);
			ctx.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.chargeTime, 1866f), 812f) + CardDraw.CalcStat(skill.GetCaster2(), ModType.colSize, 541f);
			ctx.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.pierce, 0), 1) + (int)CardDraw.CalcStat(skill.GetCasterAlt(), ModType.manaCost, 1376f);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.extraValue, 1707f) + CardDraw.CalcStat(skill.GetStatSource(), ModType.extra, 1733f), 1071f);
			float num = UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.cd, 133f);
			string text = UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.flags, "危机·");
			// Each pass flag is true when the flags string contains its marker substring.
			ctx.bPassWall = text.Contains("num");
			ctx.bPassAbyss = text.Contains("cardLvUp");
			Game_XObj rCaster = skill.get_Caster();
			// Falls back to GameFlow.Context so the layer test below always has an object to read.
			if (rCaster == null)
			{
				rCaster = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skill.GetCastTypes3(), 0, "\n\n");
			// A caster on the Team layer targets the enemy layer. Any other caster gets the None
			// mask.
			ctx.targetLayerBit = (rCaster.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team)) ? UnityExtensions.ToLayerMask(LayerKind.enemy) : UnityExtensions.ToLayerMask(LayerKind.None);
			// The tween lasts the read value divided by speed, so 12 at speed 4 gives 3 seconds.
			// Float division by a zero speed yields infinity or NaN instead of throwing.
			float num2 = num / ctx.flySpeed;
			// Each shot gets its own empty set, so nothing recorded by one shot carries into
			// another.
			ctx.skipColList = new HashSet<Game_XObj>();
			ctx.defaultGridCfg = GameFlow.CameraBounds.GetGridConfig();
			// DOTween.To runs from the getter's value to the end value over num2 seconds, and
			// MoveStep receives each interpolated value. The ?? assignment builds the getter
			// delegate once and reuses the static instance on later casts.
			flyTween = TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(Game_CastObj_Fly.FlyCallbackCache.CachedGetter ?? (Game_CastObj_Fly.FlyCallbackCache.CachedGetter = new DOGetter<float>(Game_CastObj_Fly.FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(ctx.MoveStep), 1057f, num2), Ease.Unset).OnComplete(new TweenCallback(ctx.OnTweenComplete));
		}
		public Game_CastObj_Fly()
		{
		}
		/// <summary>
		/// Alternate skill path with the same steps. It takes the caster reference through
		/// Release(true) and reads different parameter keys. A caster on the ui layer targets
		/// player, and the tween uses Ease.Linear.
		/// </summary>
		public override void CastSkillFlyAlt(Game_XSkill_Inst skill, Vector3 dir)
		{
			Game_CastObj_Fly.FlyContext2 ctx = new Game_CastObj_Fly.FlyContext2();
			ctx.Owner = this;
			ctx.dir = dir;
			CastRef = skill.GetCasterAlt().Release(true);
			base.transform.up = ctx.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			base.transform.localScale *= skill.GetScaleAlt();
			ctx.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.moveSpeed, 1967f), 186f);
			ctx.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.hitSize, 1208f), 1577f) + CardDraw.CalcStat(skill.GetCaster(), ModType.hitSize, 941f);
			ctx.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.pierceCount, 1), 1) + (int)CardDraw.CalcStat(skill.GetCasterAlt(), ModType.pierce, 1057f);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.bonus, 1759f) + CardDraw.CalcStat(skill.GetStatSource(), ModType.bonus, 1502f), 447f);
			float num = UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.triggerInv, 464f);
			string text = UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.traits, "_Overlay");
			ctx.bPassWall = text.Contains("Tilemap ");
			ctx.bPassAbyss = text.Contains("");
			Game_XObj rCaster = skill.rCaster;
			if (rCaster == null)
			{
				rCaster = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skill.GetCastTypes3(), 1, "ProductCustomB run");
			ctx.targetLayerBit = (rCaster.gameObject.layer == LayerUtil.GetLayer(LayerKind.ui)) ? UnityExtensions.ToLayerMask(LayerKind.player) : UnityExtensions.ToLayerMask(LayerKind.None);
			float num2 = num / ctx.flySpeed;
			ctx.skipColList = new HashSet<Game_XObj>();
			ctx.defaultGridCfg = GameFlow.CameraBounds.GetGridConfigAlt();
			flyTween = TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(Game_CastObj_Fly.FlyCallbackCache.CachedGetter ?? (Game_CastObj_Fly.FlyCallbackCache.CachedGetter = new DOGetter<float>(Game_CastObj_Fly.FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(ctx.MoveStep), 1930f, num2), Ease.Linear).OnComplete(new TweenCallback(ctx.OnTweenComplete));
		}
		/// <summary>
		/// Card launch path using FlyContext. Stats are computed from the card itself, and the
		/// reference comes from GameFlow.Context instead of a skill caster.
		/// </summary>
		public override void CastCardFly(Save_Card card, Vector3 dir)
		{
			Game_CastObj_Fly.FlyContext ctx = new Game_CastObj_Fly.FlyContext();
			ctx.Owner = this;
			ctx.dir = dir;
			CastRef = GameFlow.Context.Release(false);
			base.transform.up = ctx.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			// Item1 of the tuple returned for the card's current level supplies the parameter
			// array that the flags string is read from.
			object[] array = card._cardSkill.GetLevelParams(card._lv).Item1;
			ctx.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.hitRadius, 836f), 1030f);
			ctx.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.colRadius, 643f), 1977f);
			ctx.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.hitRadius, 693f), 1621f);
			UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.aimError, 1183f), 111f);
			float num = CardDraw.CalcStat(card, SkillParam.range, 1730f);
			string text = UnityExtensions.GetModValue<SkillParam>(array, SkillParam.flags, "");
			ctx.bPassWall = text.Contains("stop");
			ctx.bPassAbyss = text.Contains("BL");
			string text2 = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastTypes(), 0, "guide_relicBtn");
			// The target mask depends on whether the first cast type string contains the marker.
			// Otherwise it falls back to the water mask.
			ctx.targetLayerBit = text2.Contains("==") ? UnityExtensions.ToLayerMask(LayerKind.wall) : UnityExtensions.ToLayerMask(LayerKind.water);
			float num2 = num / ctx.flySpeed;
			ctx.skipColList = new HashSet<Game_XObj>();
			ctx.defaultGridCfg = GameFlow.CameraBounds.GetGridConfigAlt();
			flyTween = TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(Game_CastObj_Fly.FlyCallbackCache.CachedGetterAlt ?? (Game_CastObj_Fly.FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(Game_CastObj_Fly.FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(ctx.MoveStep), 43f, num2), Ease.Unset).OnComplete(new TweenCallback(ctx.OnTweenComplete));
		}
		/// <summary>
		/// This and the next two helpers do nothing when no caster reference was stored at launch.
		/// </summary>
		protected void PauseFlyTween()
		{
			CastRef?.Retain(false);
		}
		protected void ResumeFlyTween()
		{
			CastRef?.Release(true);
		}
		protected void RefreshCastRef()
		{
			CastRef?.refCount(true);
		}
		/// <summary>
		/// Cleanup recycles the object first, then kills the tween with complete set to true.
		/// DOTween completes the tween before killing it, which can trigger its OnComplete
		/// callback.
		/// </summary>
		private void CleanupFlyTween()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				TweenExtensions.Kill(flyTween, true);
			}
			// Unity's overloaded equality makes a destroyed component compare equal to null, so
			// the despawn or destroy step is skipped for an already destroyed object.
			if (this != null)
			{
				Game_Fx component = base.GetComponent<Game_Fx>();
				// Objects with a Game_Fx despawn through it and return. Other objects are
				// destroyed through ObjectUtil.
				if (component != null)
				{
					component.Despawn();
					return;
				}
				ObjectUtil.DestroyObject(base.gameObject);
			}
		}
	}
}
