/*
 * Starts a flying cast object along a direction. Each launch method turns the object to face the
 * direction and builds a fresh context. It fills the context's speed, collision range, pierce
 * count, pass-through flags, target layer bit and grid config from skill or card data plus caster
 * stats. It then starts a DOTween float tween whose setter, the context's MoveStep, is called on
 * every tween update until OnTweenComplete fires. The component itself keeps only CastRef and
 * flyTween, which StopFlight2 and ReleaseFx later use to tear the flight down.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using SoulsGame;

namespace SoulsGame
{
public partial class Game_CastObj_Fly : Game_CastObj
{
	/// <summary>
	/// Skill-driven launch. Every per-flight value is placed on the context before the tween is
	/// created at the end, because the tween's setter and completion callback are methods of that
	/// context.
	/// </summary>
	public override void Launch(Game_XSkill_Inst xData, Vector3 dir)
	{
		// Each launch gets its own context, so speed, flags and the skip set never leak between
		// flights.
		Game_CastObj_Fly.FlyContext2 context = new Game_CastObj_Fly.FlyContext2();
		context.Owner = this;
		context.dir = dir;
		CastRef = xData.Caster().CastMiss(false);
		base.transform.up = context.dir;
		// This must run after setting up, because it rewrites the rotation that assignment
		// produced.
		base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
		// This multiplies instead of assigning, so the result depends on the scale the object
		// already has.
		base.transform.localScale *= xData.ComputeDelayFactor();
		// flySpeed is the divisor of the duration computed below, so a larger value gives a
		// shorter flight.
		context.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.RawData(), SkillParam2.flySpeed, 1556f), 610f);
		// The collision range is the data value plus the caster's castAngle stat, added as floats.
		context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.rData, SkillParam2.flyRange, 1116f), 1393f) + CardDraw.CalcStat(xData.FetchCaster(), ModType.castAngle, 1832f);
		// The caster's pierce stat is cast to int, which truncates toward zero, so a stat of 2.7
		// adds 2 and -0.5 adds 0.
		context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.RawData(), SkillParam2.pierce, 0), 0) + (int)CardDraw.CalcStat(xData.Caster(), ModType.pierce, 699f);
		UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.Data, SkillParam2.aimError, 1254f) + CardDraw.CalcStat(xData.GetCaster(), ModType.aimError, 723f), 755f);
		// num, read under the cd key, is the numerator of the duration computed below.
		float num = UnityExtensions.GetModValue<SkillParam2>(xData.GetData(), SkillParam2.cd, 897f);
		// Both pass flags are substring tests on this one string, so a single value can enable
		// both, either or neither. When the key is absent, the default string is tested instead.
		string s = UnityExtensions.GetModValue<SkillParam2>(xData.GetData(), SkillParam2.passBlock, "_");
		context.bPassWall = s.Contains("前往地城");
		context.bPassAbyss = s.Contains("{0} x {1}\n");
		Game_XObj castInfo = xData.getSkillCaster();
		if (castInfo == null)
		{
			// This fallback guarantees the layer check below has an object to read when the skill
			// has no caster.
			castInfo = GameFlow.Context;
		}
		UnityExtensions.ReadOr<string>(xData.CastTypeParts(), 0, "ui_questHint_killAny");
		// Only a caster on the scene layer gets the atk_2 bit. A caster on any other layer,
		// including the GameFlow.Context fallback, gets atk_1.
		context.targetLayerBit = castInfo.gameObject.layer == LayerUtil.GetLayer(LayerKind.scene) ? UnityExtensions.EnumUtil(LayerKind.atk_2) : UnityExtensions.EnumUtil(LayerKind.atk_1);
		// Duration is distance over speed, so a range of 1600 at speed 3200 gives 0.5 s. Because
		// this is float division, a zero speed yields Infinity or NaN instead of throwing.
		float dur = num / context.flySpeed;
		context.skipColList = new HashSet<Game_XObj>();
		context.defaultGridCfg = GameFlow.CameraBounds.gridCfg();
		// The getter delegate is cached in a static field and reused across launches. Each step is
		// forwarded to this launch's context, and the tween is kept in flyTween so StopFlight2 can
		// kill it.
		this.flyTween = TweenSettingsExtensions.OnComplete<TweenerCore<float, float, FloatOptions>>(TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(context.MoveStep), 1920f, dur), Ease.Unset), new TweenCallback(context.OnTweenComplete));
	}

	/// <summary>
	/// Returns the object to the pool and kills the running tween. It then either hands final
	/// teardown to Game_Fx.killFx or destroys the object outright.
	/// </summary>
	private void StopFlight2()
	{
		GameFlow.PoolRecycler.Recycle(base.gameObject);
		if (this.flyTween != null)
		{
			// Kill(false) stops the tween without completing it, so OnTweenComplete does not fire
			// from this path.
			this.flyTween.Kill(false);
		}
		// Unity's overloaded equality makes this false once the object has been destroyed, so the
		// component lookup below is skipped.
		if (this != null)
		{
			Game_Fx ifExist = base.GetComponent<Game_Fx>();
			if (ifExist != null)
			{
				ifExist.killFx();
				// When a Game_Fx is present, teardown is left to killFx and the object is not
				// destroyed here.
				return;
			}
			ObjectUtil.DestroyC(base.gameObject);
		}
	}

	/// <summary>
	/// Same sequence as Launch, with these differences: it reads the fx-prefixed parameters, scales
	/// by rFlyFxScale, takes its grid from GetFlyGrid and tweens toward 1319. Pierce defaults to 1
	/// instead of 0 when the key is absent.
	/// </summary>
	public override void LaunchWithEffect(Game_XSkill_Inst xData, Vector3 dir)
	{
		Game_CastObj_Fly.FlyContext2 context = new Game_CastObj_Fly.FlyContext2();
		context.Owner = this;
		context.dir = dir;
		CastRef = xData.GetFlyCaster().CastMiss(false);
		base.transform.up = context.dir;
		base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
		base.transform.localScale *= xData.rFlyFxScale;
		context.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.GetData2(), SkillParam2.fxFlySpeed, 608f), 1531f);
		context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.GetData(), SkillParam2.fxFlyRange, 559f), 78f) + CardDraw.CalcStat(xData.Caster(), ModType.flyRange, 257f);
		context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.RawData(), SkillParam2.fxPierce, 1), 1) + (int)CardDraw.CalcStat(xData.Caster(), ModType.fxPierce, 777f);
		UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.Data, SkillParam2.fxAimError, 1756f) + CardDraw.CalcStat(xData.FetchCaster(), ModType.fxAimError, 69f), 232f);
		float num = UnityExtensions.GetModValue<SkillParam2>(xData.rData, SkillParam2.cd, 289f);
		string s = UnityExtensions.GetModValue<SkillParam2>(xData.GetData2(), SkillParam2.fxPassBlock, "清理");
		context.bPassWall = s.Contains("tex/items/");
		context.bPassAbyss = s.Contains("pfb/gridMisc/");
		Game_XObj castInfo = xData.Caster();
		if (castInfo == null)
		{
			castInfo = GameFlow.Context;
		}
		UnityExtensions.ReadOr<string>(xData.GetCastTypeData(), 0, "trade");
		// A caster already on the water layer gets defReso_0. Every other caster, including the
		// fallback context, gets the water bit.
		context.targetLayerBit = castInfo.gameObject.layer == LayerUtil.GetLayer(LayerKind.water) ? UnityExtensions.EnumUtil(LayerKind.defReso_0) : UnityExtensions.EnumUtil(LayerKind.water);
		float dur = num / context.flySpeed;
		context.skipColList = new HashSet<Game_XObj>();
		context.defaultGridCfg = GameFlow.CameraBounds.GetFlyGrid();
		this.flyTween = TweenSettingsExtensions.OnComplete<TweenerCore<float, float, FloatOptions>>(TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(context.MoveStep), 1319f, dur), Ease.Unset), new TweenCallback(context.OnTweenComplete));
	}

		/// <summary>
		/// Card-driven launch. It uses the FlyContext type and takes every value from the card
		/// through CalcStat or the card's level effect. It leaves the scale untouched and picks the
		/// target layer from a skill tag instead of the caster's layer.
		/// </summary>
		public override void LaunchFromCard(Save_Card card, Vector3 dir)
		{
			FlyContext context = new FlyContext();
			context.Owner = this;
			context.dir = dir;
			CastRef = GameFlow.Context.Release(false);
			base.transform.up = context.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			// Level effects are looked up for the card's current level. Only Item1 is used, and
			// only as the source of the pass-block string.
			object[] levelEffect = card._cardSkill.GetLevelEffect(card._lv).Item1;
			context.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 1333f), 205f);
			context.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flyCol, 238f), 579f);
			context.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.hitRadius, 1489f), 693f);
			UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkCd, 1634f), 1376f);
			float range = CardDraw.CalcStat(card, SkillParam.range, 1744f);
			string passBlock = UnityExtensions.GetModValue<SkillParam>(levelEffect, SkillParam.hitPower, "SetSprite - Sprite not found in collection: ");
			context.bPassWall = passBlock.Contains("showUi");
			context.bPassAbyss = passBlock.Contains("{0}\n\n每场战斗使用次数：{1}");
			// The tag is read from index 1 of the skill's tags. When that slot is missing, the
			// default string is tested instead.
			string tag = UnityExtensions.ReadOr<string>(card._cardSkill.GetTags(), 1, "Unable to find tk2dUIManager. Please create a tk2dUIManager in the scene before proceeding.");
			context.targetLayerBit = tag.Contains("==") ? UnityExtensions.EnumUtil(LayerKind.bullet) : UnityExtensions.EnumUtil(LayerKind.ui);
			// Here the numerator is the card's range stat, so a range of 900 at speed 300 gives a
			// 3 s flight.
			float duration = range / context.flySpeed;
			context.skipColList = new HashSet<Game_XObj>();
			context.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
			// This launch uses the separate CachedGetterAlt and ReadZeroAlt pair. It is cached in
			// its own static field, so it never replaces the getter that the skill launches share.
			flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(context.MoveStep), 1270f, duration).SetEase(Ease.Unset).OnComplete(new TweenCallback(context.OnTweenComplete));
		}

		/// <summary>
		/// Skill launch with Ease.Linear, so the setter's value advances at a constant rate instead
		/// of following the default curve. Speed, range and pass flags come from the speed, trigger
		/// and passType keys.
		/// </summary>
		public override void LaunchFromSkill(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			FlyContext2 context = new FlyContext2();
			context.Owner = this;
			context.dir = dir;
			CastRef = skillInst.rCaster.refCount(false);
			base.transform.up = context.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			base.transform.localScale *= skillInst.GetFlyFxScale();
			context.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.speed, 1840f), 1164f);
			context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData3(), SkillParam2.collide, 1972f), 1631f) + CardDraw.CalcStat(skillInst.GetOwner(), ModType.resistCrush, 955f);
			context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData3(), SkillParam2.pierceCount, 0), 0) + (int)CardDraw.CalcStat(skillInst.rCaster, ModType.pierceBonus, 506f);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.pierceCount, 1637f) + CardDraw.CalcStat(skillInst.GetCaster(), ModType.aimBonus, 973f), 834f);
			// With no trigger value the range defaults to 4, which is still divided by flySpeed
			// below.
			float range = UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.trigger, 4f);
			string passBlock = UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.passType, "=");
			context.bPassWall = passBlock.Contains("==");
			context.bPassAbyss = passBlock.Contains("lock");
			Game_XObj caster = skillInst.GetCasterAlt();
			if (caster == null)
			{
				caster = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skillInst.GetCastTypes2(), 0, "objKill");
			context.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? UnityExtensions.EnumUtil(LayerKind.obstacle) : UnityExtensions.EnumUtil(LayerKind.scene);
			float duration = range / context.flySpeed;
			context.skipColList = new HashSet<Game_XObj>();
			context.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
			flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(context.MoveStep), 1525f, duration).SetEase(Ease.Linear).OnComplete(new TweenCallback(context.OnTweenComplete));
		}

		/// <summary>
		/// Does nothing when CastRef was never assigned. Otherwise it calls Stop(true) on it.
		/// </summary>
		protected void ReleaseFx()
		{
			CastRef?.Stop(true);
		}
}
}
