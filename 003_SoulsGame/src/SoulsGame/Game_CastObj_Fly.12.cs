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
		context.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.RawData(), SkillParam2.flySpeed, 1556f), 610f);
		context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.rData, SkillParam2.flyRange, 1116f), 1393f) + CardDraw.CalcStat(xData.FetchCaster(), ModType.castAngle, 1832f);
		context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.RawData(), SkillParam2.pierce, 0), 0) + (int)CardDraw.CalcStat(xData.Caster(), ModType.pierce, 699f);
		UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.Data, SkillParam2.aimError, 1254f) + CardDraw.CalcStat(xData.GetCaster(), ModType.aimError, 723f), 755f);
		float num = UnityExtensions.GetModValue<SkillParam2>(xData.GetData(), SkillParam2.cd, 897f);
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

	private void StopFlight2()
	{
		GameFlow.PoolRecycler.showHideMat(base.gameObject);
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

	public override void Init(Save_Card card, Vector3 dir)
	{
		Game_CastObj_Fly.FlyContext context = new Game_CastObj_Fly.FlyContext();
		context.Owner = this;
		context.dir = dir;
		CastRef = GameFlow.Context.refCount(true);
		base.transform.up = context.dir;
		base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
		object[] magic = card._cardSkill.GetLevel(card._lv).Item1;
		context.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flySpeed, 3200f), 0.001f);
		context.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flyCol, 4f), 1f);
		context.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.pierce, 1f), 1f);
		UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.aimError, 10f), 0f);
		float num = CardDraw.CalcStat(card, SkillParam.range, 1600f);
		string s = UnityExtensions.GetModValue<SkillParam>(magic, SkillParam.passBlock, "");
		// Both flags are substring tests, so a single passBlock value can enable both of them.
		context.bPassWall = s.Contains("wall");
		context.bPassAbyss = s.Contains("abyss");
		string input = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
		// The second cast-type entry decides the target layer. When it is missing, the default is
		// used and the Team layer is chosen.
		context.targetLayerBit = input.Contains("Enemy") ? UnityExtensions.EnumUtil(LayerKind.team_1) : UnityExtensions.EnumUtil(LayerKind.Team);
		float dur = num / context.flySpeed;
		context.skipColList = new HashSet<Game_XObj>();
		context.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
		this.flyTween = TweenSettingsExtensions.OnComplete<TweenerCore<float, float, FloatOptions>>(TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(context.MoveStep), 1f, dur), Ease.Linear), new TweenCallback(context.OnTweenComplete));
	}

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
		context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xData.GetData(), SkillParam2.fxFlyRange, 559f), 78f) + CardDraw.CalcStat(xData.Caster, ModType.flyRange, 257f);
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
		context.targetLayerBit = castInfo.gameObject.layer == LayerUtil.GetLayer(LayerKind.water) ? UnityExtensions.EnumUtil(LayerKind.defReso_0) : UnityExtensions.EnumUtil(LayerKind.water);
		float dur = num / context.flySpeed;
		context.skipColList = new HashSet<Game_XObj>();
		context.defaultGridCfg = GameFlow.CameraBounds.GetFlyGrid();
		this.flyTween = TweenSettingsExtensions.OnComplete<TweenerCore<float, float, FloatOptions>>(TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(context.MoveStep), 1319f, dur), Ease.Unset), new TweenCallback(context.OnTweenComplete));
	}
}
}
