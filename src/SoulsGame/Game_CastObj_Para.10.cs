/*
 * Fires a flying effect object from this transform toward a target point and resolves hits when
 * the flight ends. Each Shoot method builds its own CardCastState or FlightState with the owner,
 * start point, spread-shifted target, direction, hit radius and target layer mask, then starts a
 * DOTween float tween over _flyTime. The state's arc method is the tween's setter and its hit
 * method runs in OnComplete. The card variants take their numbers from a Save_Card, and the skill
 * variants from a Game_XSkill_Inst and its caster. All of them write the shared cachedHandle and
 * flyTween fields, which ReleaseFx and FadeOutFx use when tearing the object down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Para : Game_CastObj
	{
		/// <summary>
		/// Card-driven launch; the target layer depends on the skill's cast-type data rather than
		/// on who cast it.
		/// </summary>
		public override void ShootCardSkill(Save_Card card, Vector3 targetPos)
		{
			CardCastState state = new CardCastState();
			state.owner = this;
			state.targetPos = targetPos;
			// Kept in cachedHandle for the life of the flight; each Shoot call overwrites it, as
			// it does flyTween.
			cachedHandle = GameFlow.Context.RetainHandle(false);
			// The level must be set before the stat reads below, so that they use this card's
			// level.
			card._cardSkill.SetLevel(card._lv);
			state.hitRadius = StatCalculator.CalcStat(card, CardStats.aimError, 906f);
			// num is the spread amount that scales the target offset on the next lines.
			float num = SkillUtil.SumInts(StatCalculator.CalcStat(card, CardStats.range, 610f), 954f);
			state.startPos = transform.transform.position;
			// Shifts the aim point by a vector built from Vector3.right and num, so a larger
			// spread pushes the landing point further from targetPos.
			state.targetPos = state.targetPos + SkillUtil.OffsetByDirection(Vector3.right, SkillUtil.ScaleVector(245f)) * SkillUtil.ScaleVector(1880f, num);
			Vector3 vector = state.targetPos - state.startPos;
			// z is overwritten before normalizing, so dir keeps a fixed z part and is not the
			// exact line from startPos to targetPos.
			vector.z = 1505f;
			state.dir = vector.normalized;
			string text = SkillUtil.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "cfg file error");
			// The string comes from slot 1 of the cast-type data, and the chosen mask is what the
			// hit check tests against.
			state.targetLayerBit = (text.Contains("_MainTex") ? SkillUtil.ToLayerMask(RenderLayer.Ground) : SkillUtil.ToLayerMask(RenderLayer.None));
			// The getter delegate is created once and cached in TweenCache, then reused by every
			// later shot. DOTween calls MoveAlongArcAlt with each tweened value over _flyTime, and
			// ResolveHitsAlt runs once the tween completes.
			flyTween = TweenSettingsExtensions.OnComplete(TweenSettingsExtensions.SetEase(DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = new DG.Tweening.Core.DOGetter<float>(TweenCache.Instance.GetZeroAlt)), state.MoveAlongArcAlt, 1449f, _flyTime), Ease.Linear), state.ResolveHitsAlt);
		}
		/// <summary>
		/// Skill-instance launch: radius and spread add the skill's modifier value to the caster's
		/// stat, and the target layer follows the caster's own layer.
		/// </summary>
		public override void ShootSkillInst(Game_XSkill_Inst SkillCaster, Vector3 targetPos)
		{
			FlightState flight = new FlightState();
			flight.owner = this;
			flight.targetPos = targetPos;
			cachedHandle = SkillCaster.Caster().RetainHandle(false);
			// Hit radius is the skill modifier plus the owner's radius stat.
			flight.hitRadius = SkillUtil.GetModValue<SkillStat>(SkillCaster.GetData(), SkillStat.hitRadius, 1920f) + StatCalculator.CalcStat(SkillCaster.GetOwnerObj(), CardStat.Radius, 152f);
			float num = SkillUtil.SumInts(SkillUtil.GetModValue<SkillStat>(SkillCaster.GetData(), SkillStat.spread, 1410f) + StatCalculator.CalcStat(SkillCaster.get_Caster(), CardStat.Spread, 137f), 1296f);
			flight.startPos = transform.transform.position;
			flight.targetPos = flight.targetPos + SkillUtil.OffsetByDirection(Vector3.right, SkillUtil.ScaleVector(986f)) * SkillUtil.ScaleVector(1909f, num);
			Vector3 vector = flight.targetPos - flight.startPos;
			vector.z = 1985f;
			flight.dir = vector.normalized;
			// Falls back to GameFlow.Context when there is no caster, so the layer check below
			// always has a gameObject to read.
			Game_XObj caster = SkillCaster.rCaster;
			if (caster == null)
			{
				caster = GameFlow.Context;
			}
			// The caster's layer picks which mask the flight will hit.
			flight.targetLayerBit = ((caster.gameObject.layer == LayerUtil.LayerOf(RenderLayer.water)) ? SkillUtil.ToLayerMask(RenderLayer.Enemy) : SkillUtil.ToLayerMask(RenderLayer.Effect));
			// Uses the non-Alt cached getter and FlightState's MoveAlongArc and ResolveHits. These
			// are the ones that pair with FlightState.
			flyTween = TweenSettingsExtensions.OnComplete(TweenSettingsExtensions.SetEase(DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DG.Tweening.Core.DOGetter<float>(TweenCache.Instance.GetZero)), flight.MoveAlongArc, 462f, _flyTime), Ease.Linear), flight.ResolveHits);
		}
		/// <summary>
		/// Same flow as ShootSkillInst, but with other stats and layers, and the caster taken from
		/// Caster() with the same GameFlow.Context fallback.
		/// </summary>
		public override void ShootSkillInstAimed(Game_XSkill_Inst SkillCaster, Vector3 targetPos)
		{
			FlightState flight = new FlightState();
			flight.owner = this;
			flight.targetPos = targetPos;
			cachedHandle = SkillCaster.GetEmitter().refCount(false);
			flight.hitRadius = SkillUtil.GetModValue<SkillStat>(SkillCaster.rData, SkillStat.zoc, 59f) + StatCalculator.CalcStat(SkillCaster.GetCaster2(), CardStat.AreaBonus, 914f);
			float num = SkillUtil.SumInts(SkillUtil.GetModValue<SkillStat>(SkillCaster.RawData(), SkillStat.scatter, 251f) + StatCalculator.CalcStat(SkillCaster.rCaster, CardStat.Accuracy, 38f), 725f);
			flight.startPos = transform.transform.position;
			flight.targetPos = flight.targetPos + SkillUtil.OffsetByDirection(Vector3.right, SkillUtil.ScaleVector(275f)) * SkillUtil.ScaleVector(125f, num);
			Vector3 vector = flight.targetPos - flight.startPos;
			vector.z = 780f;
			flight.dir = vector.normalized;
			Game_XObj caster = SkillCaster.Caster();
			if (caster == null)
			{
				caster = GameFlow.Context;
			}
			flight.targetLayerBit = ((caster.gameObject.layer == LayerUtil.LayerOf(RenderLayer.Player)) ? SkillUtil.ToLayerMask(RenderLayer.Ally) : SkillUtil.ToLayerMask(RenderLayer.Team));
			// Uses Ease.Unset where the other shots set Ease.Linear.
			flyTween = TweenSettingsExtensions.OnComplete(TweenSettingsExtensions.SetEase(DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DG.Tweening.Core.DOGetter<float>(TweenCache.Instance.GetZero)), flight.MoveAlongArc, 1066f, _flyTime), Ease.Unset), flight.ResolveHits);
		}
		/// <summary>
		/// Teardown that hands the object back to the pool and to its Game_Fx recycle path.
		/// </summary>
		private void ReleaseFx()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				// Passing true makes DOTween complete the tween before killing it, so its
				// OnComplete hit callback still fires.
				TweenExtensions.Kill(flyTween, true);
			}
			if (this != null)
			{
				// Objects with a Game_Fx go through its Recycle, and anything else is destroyed
				// outright.
				Game_Fx component = base.gameObject.GetComponent<Game_Fx>();
				if (component != null)
				{
					component.Recycle();
				}
				else
				{
					ObjectUtil.DestroyObject(base.gameObject);
				}
			}
		}
		/// <summary>
		/// Variant that gets the caster's handle through FetchCaster and its layer through
		/// GetCasterAlt.
		/// </summary>
		public override void ShootSkillInstAlt(Game_XSkill_Inst SkillCaster, Vector3 targetPos)
		{
			FlightState flight = new FlightState();
			flight.owner = this;
			flight.targetPos = targetPos;
			cachedHandle = SkillCaster.FetchCaster().refCount(true);
			flight.hitRadius = SkillUtil.GetModValue<SkillStat>(SkillCaster.GetData2(), SkillStat.rangeMin, 789f) + StatCalculator.CalcStat(SkillCaster.GetAttacker(), CardStat.RadiusBonus, 939f);
			float num = SkillUtil.SumInts(SkillUtil.GetModValue<SkillStat>(SkillCaster.get_Data(), SkillStat.offset, 180f) + StatCalculator.CalcStat(SkillCaster.GetCaster(), CardStat.Range, 800f), 567f);
			flight.startPos = transform.transform.position;
			flight.targetPos = flight.targetPos + SkillUtil.OffsetByDirection(Vector3.right, SkillUtil.ScaleVector(763f)) * SkillUtil.ScaleVector(243f, num);
			Vector3 vector = flight.targetPos - flight.startPos;
			vector.z = 523f;
			flight.dir = vector.normalized;
			Game_XObj caster = SkillCaster.GetCasterAlt();
			if (caster == null)
			{
				caster = GameFlow.Context;
			}
			flight.targetLayerBit = ((caster.gameObject.layer == LayerUtil.LayerOf(RenderLayer.Effect)) ? SkillUtil.ToLayerMask(RenderLayer.Player) : SkillUtil.ToLayerMask(RenderLayer.None));
			flyTween = TweenSettingsExtensions.OnComplete(TweenSettingsExtensions.SetEase(DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DG.Tweening.Core.DOGetter<float>(TweenCache.Instance.GetZero)), flight.MoveAlongArc, 440f, _flyTime), Ease.Unset), flight.ResolveHits);
		}
		/// <summary>
		/// Matches ReleaseFx step for step, except that a Game_Fx is faded out instead of recycled.
		/// </summary>
		private void FadeOutFx()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				TweenExtensions.Kill(flyTween, true);
			}
			if (this != null)
			{
				Game_Fx component = base.gameObject.GetComponent<Game_Fx>();
				if (component != null)
				{
					component.fadeOut();
				}
				else
				{
					ObjectUtil.DestroyObject(base.gameObject);
				}
			}
		}
		/// <summary>
		/// Second card-driven launch, using atkTimes for the hit radius, playTime for the spread,
		/// and ApplyLevel instead of SetLevel.
		/// </summary>
		public override void ShootCardSkillAlt(Save_Card card, Vector3 targetPos)
		{
			CardCastState state = new CardCastState();
			state.owner = this;
			state.targetPos = targetPos;
			cachedHandle = GameFlow.Context.refCount(true);
			// Applied before the stat reads so that they see the card's level.
			card._cardSkill.ApplyLevel(card._lv);
			state.hitRadius = StatCalculator.CalcStat(card, CardStats.atkTimes, 876f);
			float num = SkillUtil.SumInts(StatCalculator.CalcStat(card, CardStats.playTime, 767f), 1658f);
			state.startPos = transform.transform.position;
			state.targetPos = state.targetPos + SkillUtil.OffsetByDirection(Vector3.right, SkillUtil.ScaleVector(621f)) * SkillUtil.ScaleVector(831f, num);
			Vector3 vector = state.targetPos - state.startPos;
			vector.z = 1741f;
			state.dir = vector.normalized;
			string text = SkillUtil.ReadOr<string>(card._cardSkill.GetCastTypeData(), 1, "");
			state.targetLayerBit = (text.Contains("") ? SkillUtil.ToLayerMask(RenderLayer.Obstacle) : SkillUtil.ToLayerMask(RenderLayer.Effect));
			flyTween = TweenSettingsExtensions.OnComplete(TweenSettingsExtensions.SetEase(DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = new DG.Tweening.Core.DOGetter<float>(TweenCache.Instance.GetZeroAlt)), state.MoveAlongArcAlt, 1931f, _flyTime), Ease.Linear), state.ResolveHitsAlt);
		}
	}
}
