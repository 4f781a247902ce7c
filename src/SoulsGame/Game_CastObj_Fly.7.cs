/*
 * Launches this flying cast object along a direction, driven by either a card or a skill instance.
 * Each fire method builds a fresh per-shot context holding direction, speed, collision, pierce,
 * wall and abyss pass flags, a ray layer mask, a skip set and a grid config. It then aims the
 * transform and starts a float tween whose setter is the context's MoveStep and whose completion
 * calls the context's OnTweenComplete. The tween handle and the CastRef taken at fire time are
 * shared with Recycle and the pause and resume helpers.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace SoulsGame;

public partial class Game_CastObj_Fly : Game_CastObj
{
	/// <summary>
	/// Handle of the tween started by the most recent fire call, which overwrites it; Recycle kills
	/// it.
	/// </summary>
	protected Tweener flyTween;

	public override void FireCard(Save_Card card, Vector3 dir)
	{
		// A new context per shot keeps flags and the skip set from one firing apart from the next.
		FlyContext context = new FlyContext();
		context.Owner = this;
		context.dir = dir;
		CastRef = GameFlow.Context.AddRef(false);
		Transform transform = base.transform;
		// Pointing the local up axis along the direction orients the object; the resulting angles
		// then go through NormalizeEuler.
		transform.up = context.dir;
		transform.localEulerAngles = FloatMath.NormalizeEuler(transform.localEulerAngles);
		object[] args = card._cardSkill.GetSkillArgs(card._lv).Item1;
		context.flySpeed = ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.range, 1958f), 317f);
		context.flyCol = ConfigHelper.SumInts(FloatMath.CalcStat(card, (SkillStats)39, 1356f), 698f);
		context.pierce = ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.flySpeed, 1858f), 735f);
		ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.range, 393f), 188f);
		float distance = FloatMath.CalcStat(card, SkillStats.manaCost, 1720f);
		string passFlags = ConfigHelper.GetModValue<SkillStats>(args, (SkillStats)57, "isPlayer");
		context.bPassWall = passFlags.Contains("getItem");
		context.bPassAbyss = passFlags.Contains("确定要现在开始【");
		string layerTag = ConfigHelper.ReadOr<string>(card._cardSkill.GetArgs(), 0, "Mouse ScrollWheel");
		context.targetLayerBit = (layerTag.Contains("getItem") ? ConfigHelper.EnumUtil((Enum)(RayLayers)74) : ConfigHelper.EnumUtil((Enum)RayLayers.ui));
		// Tween length is distance over speed; for example a distance of 10 at speed 5 gives a two
		// second tween.
		float duration = distance / context.flySpeed;
		// The skip set starts empty for every shot.
		context.skipColList = new HashSet<Game_XObj>();
		context.defaultGridCfg = GameFlow.CameraBounds.GetGridConfig();
		// The getter delegate is stored in a static field on first use and reused by later shots.
		// With linear easing the setter receives values moving at a constant rate toward the end
		// value over the duration.
		flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(context.MoveStep), 896f, duration).SetEase(Ease.Linear).OnComplete(context.OnTweenComplete);
	}

	/// <summary>
	/// Releases CastRef with false; the null check makes this a no-op before any fire call has set
	/// it.
	/// </summary>
	protected void PauseMovement()
	{
		CastRef?.Release(false);
	}

	/// <summary>
	/// Same release as PauseMovement but with true.
	/// </summary>
	protected void ResumeMovement()
	{
		CastRef?.Release(true);
	}

	/// <summary>
	/// After the object goes back to the pool, Kill(true) completes the tween before killing it, so
	/// its OnComplete callback can still run. Unity's overloaded equality makes the check false for
	/// a destroyed object. The object then fades out if it has a Game_Fx component, otherwise it is
	/// destroyed.
	/// </summary>
	private void Recycle()
	{
		GameFlow.PoolRecycler.Recycle(base.gameObject);
		if (flyTween != null)
		{
			flyTween.Kill(true);
		}
		if (this != null)
		{
			Game_Fx component = GetComponent<Game_Fx>();
			if (component != null)
			{
				component.fadeOut();
			}
			else
			{
				CrushHandler.DestroyObject(base.gameObject);
			}
		}
	}

	/// <summary>
	/// Skill variant: CastRef comes from the skill's cast owner, scale follows the skill, and stats
	/// merge skill data with caster buff stats.
	/// </summary>
	public override void FireSkill(Game_XSkill_Inst skill, Vector3 dir)
	{
		FlyContext2 context = new FlyContext2();
		context.Owner = this;
		context.dir = dir;
		CastRef = skill.GetCastOwner().refCount(true);
		Transform transform = base.transform;
		transform.up = context.dir;
		transform.localEulerAngles = FloatMath.NormalizeEuler(transform.localEulerAngles);
		// Multiplies the current scale; for example a scale of 1 with a factor of 1.5 becomes 1.5.
		transform.localScale *= skill.GetScale();
		context.flySpeed = ConfigHelper.SumInts(ConfigHelper.GetModValue<DataKey>(skill.RawData(), DataKey.castAngleRot, 473f), 1351f);
		context.flyCol = ConfigHelper.SumInts(ConfigHelper.GetModValue<DataKey>(skill.get_Data(), (DataKey)(-82), 1967f), 145f) + FloatMath.CalcStat(skill.GetCasterAlt(), (BuffStat)88, 1529f);
		// The buff stat is cast to int, which truncates toward zero, so 2.7 adds 2.
		context.pierce = ConfigHelper.SumInts(ConfigHelper.GetModValue<DataKey>(skill.get_Data(), (DataKey)62, 0), 1) + (int)FloatMath.CalcStat(skill.GetCasterAlt(), (BuffStat)76, 585f);
		ConfigHelper.SumInts(ConfigHelper.GetModValue<DataKey>(skill.RawData(), (DataKey)(-70), 1309f) + FloatMath.CalcStat(skill.GetCaster2(), (BuffStat)87, 1764f), 1856f);
		float distance = ConfigHelper.GetModValue<DataKey>(skill.GetData2(), DataKey.trigger, 492f);
		string passFlags = ConfigHelper.GetModValue<DataKey>(skill.GetData3(), (DataKey)(-40), "[CFX_SpawnSystem.GetNextObject()] There are no active instances available in the pool for \"");
		context.bPassWall = passFlags.Contains("' - Upgraded from version ");
		context.bPassAbyss = passFlags.Contains("x2");
		Game_XObj target = skill.GetTarget();
		// With no skill target, the layer test below uses GameFlow.Context.
		if (target == null)
		{
			target = GameFlow.Context;
		}
		ConfigHelper.ReadOr<string>(skill.CastTypeParts(), 1, "bl");
		// The layer mask depends on whether the target sits on the scene ray layer.
		context.targetLayerBit = ((target.gameObject.layer == LayerUtil.GetLayer(RayLayers.scene)) ? ConfigHelper.EnumUtil((Enum)(RayLayers)(-122)) : ConfigHelper.EnumUtil((Enum)(RayLayers)7));
		float duration = distance / context.flySpeed;
		context.skipColList = new HashSet<Game_XObj>();
		context.defaultGridCfg = GameFlow.CameraBounds.GetSkillGridConfig();
		// Unlike the card paths, this uses the skill getter cache and Ease.Unset.
		flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(context.MoveStep), 1518f, duration).SetEase(Ease.Unset).OnComplete(context.OnTweenComplete);
	}

	/// <summary>
	/// Mirrors FireCard, but takes CastRef through refCount(true), reads level args and uses the
	/// skill grid config.
	/// </summary>
	public override void FireCardSecondary(Save_Card card, Vector3 dir)
	{
		FlyContext context = new FlyContext();
		context.Owner = this;
		context.dir = dir;
		CastRef = GameFlow.Context.refCount(true);
		Transform transform = base.transform;
		transform.up = context.dir;
		transform.localEulerAngles = FloatMath.NormalizeEuler(transform.localEulerAngles);
		object[] args = card._cardSkill.GetLevelArgs(card._lv).Item1;
		context.flySpeed = ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.atkCd, 422f), 796f);
		context.flyCol = ConfigHelper.SumInts(FloatMath.CalcStat(card, (SkillStats)(-51), 1687f), 26f);
		context.pierce = ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.manaCost, 783f), 1079f);
		ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.hitRadius, 1979f), 201f);
		float distance = FloatMath.CalcStat(card, SkillStats.manaCost, 1783f);
		string passFlags = ConfigHelper.GetModValue<SkillStats>(args, (SkillStats)89, "/Assets");
		context.bPassWall = passFlags.Contains("' - Upgraded from version ");
		context.bPassAbyss = passFlags.Contains("load town names : {0}");
		string layerTag = ConfigHelper.ReadOr<string>(card._cardSkill.GetArgsAlt(), 0, "bt");
		context.targetLayerBit = (layerTag.Contains("tradeValue") ? ConfigHelper.EnumUtil((Enum)(RayLayers)122) : ConfigHelper.EnumUtil((Enum)RayLayers.Effect));
		float duration = distance / context.flySpeed;
		context.skipColList = new HashSet<Game_XObj>();
		context.defaultGridCfg = GameFlow.CameraBounds.GetSkillGridConfig();
		flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(context.MoveStep), 475f, duration).SetEase(Ease.Linear).OnComplete(context.OnTweenComplete);
	}
}
