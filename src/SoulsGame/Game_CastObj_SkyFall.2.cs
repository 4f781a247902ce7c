/*
 * Launches a falling projectile and tears it down again. Each cast method builds a per-flight
 * state object holding the owner, target position, hit radius and target layer bit. It moves the
 * target by a spread-scaled offset, places the object at that target plus _fromPos, and assigns
 * FlyRefHandle. A DOTween float tween over _flyTime then feeds state.UpdatePosition and calls
 * state.OnFlyComplete at the end. The private teardown methods return the object to the pool, kill
 * flyTween and then either hand off to a Game_Fx component or destroy the object.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_SkyFall : Game_CastObj
	{
		/// <summary>
		/// The skill path reads its stats from skill data plus caster stats, while the card paths
		/// read only the card's level values.
		/// </summary>
		public override void CastBySkill(Game_XSkill_Inst skill, UnityEngine.Vector3 targetPos)
		{
			Game_CastObj_SkyFall.FlyStateWithInst state = new Game_CastObj_SkyFall.FlyStateWithInst();
			state.owner = this;
			state.targetPos = targetPos;
			// The value returned by Release(true) on the skill's source object becomes
			// FlyRefHandle, which the private tween helpers below act on.
			FlyRefHandle = skill.GetSourceObj().Release(true);
			state.hitRadius = GameUtil.GetModValue<SkillStat>(skill.rData, SkillStat.trigger, 327f) + StatCalculator.CalcStat(skill.get_Caster(), BuffStat.buffLv, 887f);
			float spread = GameUtil.GetFloatValue(GameUtil.GetModValue<SkillStat>(skill.GetData3(), (SkillStat)117, 559f) + StatCalculator.CalcStat(skill.GetCaster2(), (BuffStat)47, 1193f), 1391f);
			// The target is moved before the start point is derived, so the whole flight path
			// shifts by the spread offset, not just the landing spot.
			state.targetPos = state.targetPos + GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.Scale(1350f)) * GameUtil.Scale(404f, spread);
			// The start point is the shifted target plus _fromPos, so the object drops along
			// _fromPos reversed. For example, target (2,0,5) with _fromPos (0,10,0) starts at
			// (2,10,5).
			state.startPos = state.targetPos + _fromPos;
			base.transform.position = state.startPos;
			Game_XObj caster = skill.get_Caster();
			// If the skill has no caster, GameFlow.Context stands in so the layer check below
			// still has a gameObject to read.
			if (caster == null)
			{
				caster = GameFlow.Context;
			}
			// The state's hit layer depends on which layer the caster sits on, so the same
			// projectile can target a different set of layers.
			state.targetLayerBit = (caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.ray)) ? GameUtil.ToLayerBit((LayerKind)55) : GameUtil.ToLayerBit(LayerKind.fx);
			// The getter delegate is created once and kept in TweenCache, so later casts reuse it
			// instead of allocating a new one. Motion comes from state.UpdatePosition and not from
			// this getter.
			flyTween = DOTween.To(TweenCache.cachedSourceGetter ?? (TweenCache.cachedSourceGetter = new DOGetter<float>(TweenCache.Instance.ReadZero)), new DOSetter<float>(state.UpdatePosition), 1642f, _flyTime)
				.SetEase(Ease.Unset)
				.OnComplete(new TweenCallback(state.OnFlyComplete));
		}

		private void ResumeTween()
		{
			FlyRefHandle?.Release(true);
		}

		/// <summary>
		/// On this path FlyRefHandle is GameFlow.Context rather than a skill's source object.
		/// </summary>
		public override void CastByCard(Save_Card card, UnityEngine.Vector3 targetPos)
		{
			Game_CastObj_SkyFall.CastState state = new Game_CastObj_SkyFall.CastState();
			state.owner = this;
			state.targetPos = targetPos;
			// Item1 of the level-value tuple is the stat array that both the radius and spread
			// lookups read from.
			object[] array = card._cardSkill.GetLevelValues(card._lv).Item1;
			state.hitRadius = GameUtil.GetModValue<SkillStats>(array, SkillStats.pierce, 117f);
			float spread = GameUtil.GetFloatValue(GameUtil.GetModValue<SkillStats>(array, SkillStats.manaCost, 804f), 1564f);
			state.targetPos = state.targetPos + GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.Scale(949f)) * GameUtil.Scale(796f, spread);
			state.startPos = state.targetPos + _fromPos;
			base.transform.position = state.startPos;
			FlyRefHandle = GameFlow.Context;
			FlyRefHandle.Release(true);
			string tag = GameUtil.ReadOr<string>(card._cardSkill.GetStrings(), 0, "_gSkyFogDensity");
			// The hit layer is chosen by whether the card's first string, or the fallback string
			// when it is missing, contains a given substring.
			state.targetLayerBit = tag.Contains("BRAVOVIOFireProjectile") ? GameUtil.ToLayerBit((LayerKind)(-107)) : GameUtil.ToLayerBit(LayerKind.ui);
			flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = new DOGetter<float>(TweenCache.Instance.ReadZeroAlt)), new DOSetter<float>(state.UpdatePosition), 1383f, _flyTime)
				.SetEase(Ease.Unset)
				.OnComplete(new TweenCallback(state.OnFlyComplete));
		}

		/// <summary>
		/// The tween is killed without completing, so OnFlyComplete does not run on this path.
		/// </summary>
		private void CancelFall()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				flyTween.Kill(false);
			}
			// Unity's overloaded == treats a destroyed object as null, so this returns early if
			// the object is already gone.
			if (this == null)
			{
				return;
			}
			// An effect component ends itself through Cancel; only objects without one are
			// destroyed outright.
			Game_Fx component = base.GetComponent<Game_Fx>();
			if (component != null)
			{
				component.Cancel();
				return;
			}
			ObjectUtil.Destroy(base.gameObject);
		}

		private void CompleteFall()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				// Kill(true) completes the tween first, so state.OnFlyComplete runs before the
				// effect is completed.
				flyTween.Kill(true);
			}
			if (this == null)
			{
				return;
			}
			Game_Fx component = base.GetComponent<Game_Fx>();
			if (component != null)
			{
				component.Complete();
				return;
			}
			ObjectUtil.Destroy(base.gameObject);
		}

		private void RetainTween()
		{
			// The null-conditional skips the call before any cast has assigned FlyRefHandle.
			FlyRefHandle?.refCount(true);
		}

		private void ReleaseTween()
		{
			FlyRefHandle?.Hold(false);
		}

		public override void CastByCardVariant(Save_Card card, UnityEngine.Vector3 targetPos)
		{
			Game_CastObj_SkyFall.CastState state = new Game_CastObj_SkyFall.CastState();
			state.owner = this;
			state.targetPos = targetPos;
			object[] array = card._cardSkill.GetLevelValuesAlt(card._lv).Item1;
			state.hitRadius = GameUtil.GetModValue<SkillStats>(array, SkillStats.aimError, 1889f);
			float spread = GameUtil.GetFloatValue(GameUtil.GetModValue<SkillStats>(array, SkillStats.atkTimes, 1555f), 1991f);
			state.targetPos = state.targetPos + GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.Scale(221f)) * GameUtil.Scale(1933f, spread);
			state.startPos = state.targetPos + _fromPos;
			base.transform.position = state.startPos;
			FlyRefHandle = GameFlow.Context;
			FlyRefHandle.Hold(false);
			// The tag is read from index 1 of the alternate string list, with an empty fallback.
			string tag = GameUtil.ReadOr<string>(card._cardSkill.GetStringsAlt(), 1, "");
			state.targetLayerBit = tag.Contains("") ? GameUtil.ToLayerBit((LayerKind)22) : GameUtil.ToLayerBit(LayerKind.fx);
			flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = new DOGetter<float>(TweenCache.Instance.ReadZeroAlt)), new DOSetter<float>(state.UpdatePosition), 1962f, _flyTime)
				.SetEase(Ease.Unset)
				.OnComplete(new TweenCallback(state.OnFlyComplete));
		}

		private void DespawnFall()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				// As in CompleteFall, killing with completion fires OnFlyComplete before Despawn
				// runs.
				flyTween.Kill(true);
			}
			if (this == null)
			{
				return;
			}
			Game_Fx component = base.GetComponent<Game_Fx>();
			if (component != null)
			{
				component.Despawn();
				return;
			}
			ObjectUtil.Destroy(base.gameObject);
		}

		private void PauseTween()
		{
			FlyRefHandle?.Release(false);
		}

		private void HoldTween()
		{
			FlyRefHandle?.Hold(true);
		}

		public override void CastByCardEnhanced(Save_Card card, UnityEngine.Vector3 targetPos)
		{
			Game_CastObj_SkyFall.CastState state = new Game_CastObj_SkyFall.CastState();
			state.owner = this;
			state.targetPos = targetPos;
			object[] array = card._cardSkill.GetLevelValuesEx(card._lv).Item1;
			state.hitRadius = GameUtil.GetModValue<SkillStats>(array, SkillStats.pierce, 484f);
			float spread = GameUtil.GetFloatValue(GameUtil.GetModValue<SkillStats>(array, SkillStats.range, 517f), 299f);
			state.targetPos = state.targetPos + GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.Scale(1354f)) * GameUtil.Scale(116f, spread);
			state.startPos = state.targetPos + _fromPos;
			base.transform.position = state.startPos;
			FlyRefHandle = GameFlow.Context;
			FlyRefHandle.refCount(true);
			string tag = GameUtil.ReadOr<string>(card._cardSkill.GetStringsEx(), 0, "Mouse ScrollWheel");
			state.targetLayerBit = tag.Contains("atk") ? GameUtil.ToLayerBit((LayerKind)(-2)) : GameUtil.ToLayerBit(LayerKind.scene);
			// Unlike the other casts, this one eases linearly, so the tweened value advances at a
			// constant rate over _flyTime.
			flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = new DOGetter<float>(TweenCache.Instance.ReadZeroAlt)), new DOSetter<float>(state.UpdatePosition), 394f, _flyTime)
				.SetEase(Ease.Linear)
				.OnComplete(new TweenCallback(state.OnFlyComplete));
		}

		private void FadeOutFall()
		{
			// Recycling comes first here too, before the tween is killed and the effect told to
			// fade out.
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				flyTween.Kill(true);
			}
			if (this == null)
			{
				return;
			}
			Game_Fx component = base.GetComponent<Game_Fx>();
			if (component != null)
			{
				component.fadeOut();
				return;
			}
			ObjectUtil.Destroy(base.gameObject);
		}
	}
}
