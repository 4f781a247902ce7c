/*
 * Launches a pooled object along a tweened flight toward a target and tears it down afterwards.
 * Each cast entry point builds a fresh per-flight state (CardCastState for cards, FlightState for
 * skill instances). It stores an effect handle in cachedHandle, derives a hit radius and a
 * displaced target from stats, and picks a target layer mask. It then starts a DOTween float tween
 * whose setter is the state's MoveAlongArc method and whose completion callback is its ResolveHits
 * method. The small helpers forward to cachedHandle through null-conditional calls, so they do
 * nothing until a cast has stored a handle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;

namespace SoulsGame
{
	public partial class Game_CastObj_Para : Game_CastObj
	{
		/// <summary>
		/// Passes true to Release, whereas ReleaseEffect and its twins pass false.
		/// </summary>
		private void ReleaseEffectForced()
		{
			cachedHandle?.Release(true);
		}

		private void RetainEffect()
		{
			cachedHandle?.refCount(true);
		}

		private void ReleaseEffect()
		{
			cachedHandle?.Release(false);
		}

		/// <summary>
		/// The state object is created per call and captured by the tween delegates, so each flight
		/// keeps its own positions and mask; cachedHandle, by contrast, is overwritten on every
		/// cast.
		/// </summary>
		public override void CastFromCard(Save_Card card, Vector3 targetPos)
		{
			CardCastState state = new CardCastState();
			state.owner = this;
			state.targetPos = targetPos;
			this.cachedHandle = GameFlow.Context.Release(false);
			// Runs before the stat reads below, which take the same card.
			card._cardSkill.setLevel(card._lv);
			state.hitRadius = StatCalculator.CalcStat(card, SkillStats.manaCost, 33f);
			float d = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.range, 1820f), 1816f);
			state.startPos = base.transform.position;
			// The target is pushed sideways by an amount scaled with d before the direction is
			// computed, so dir points at the displaced target rather than the requested one.
			state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1341f)) * GameUtil.ScaleVector(1221f, d);
			Vector3 offset = state.targetPos - state.startPos;
			// z is overwritten before normalizing, so dir's z comes from this constant rather than
			// from the real difference between start and target.
			offset.z = 935f;
			state.dir = offset.normalized;
			// The resulting string only feeds the Contains test that chooses between the HitAll
			// and None masks.
			string arg = GameUtil.ReadOr<string>(card._cardSkill.className(), 1, "grp ");
			state.targetLayerBit = (arg.Contains("{0} {1} {2}x{3}\n") ? GameUtil.ToMask(LayerKind.HitAll) : GameUtil.ToMask(LayerKind.None));
			// Keeping the tween in flyTween lets the teardown methods kill it later; OnComplete
			// resolves hits only when the tween reaches its end value after _flyTime.
			this.flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 248f, this._flyTime).SetEase(Ease.Unset).OnComplete(new TweenCallback(state.ResolveHitsAlt));
		}

		private void ReleaseEffectTwo()
		{
			cachedHandle?.Release(false);
		}

		private void RetainEffectTwo()
		{
			cachedHandle?.refCount(true);
		}

		private void EnableEffectAlt()
		{
			cachedHandle?.Enable(true);
		}

		private void ReleaseEffectForcedTwo()
		{
			cachedHandle?.Release(true);
		}

		private void RetainEffectThree()
		{
			cachedHandle?.refCount(true);
		}

		private void EnableEffect()
		{
			cachedHandle?.Enable(true);
		}

		private void ReleaseEffectThree()
		{
			cachedHandle?.Release(false);
		}

		/// <summary>
		/// Follows CastFromCard step for step, but gets its handle through Enable(true), calls
		/// applyLevel, reads range and pierce, and chooses between the HitUi and Effect masks.
		/// </summary>
		public override void CastFromCardFx(Save_Card card, Vector3 targetPos)
		{
			CardCastState state = new CardCastState();
			state.owner = this;
			state.targetPos = targetPos;
			this.cachedHandle = GameFlow.Context.Enable(true);
			card._cardSkill.applyLevel(card._lv);
			state.hitRadius = StatCalculator.CalcStat(card, SkillStats.range, 1213f);
			float d = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.pierce, 105f), 1505f);
			state.startPos = base.transform.position;
			state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1889f)) * GameUtil.ScaleVector(1774f, d);
			Vector3 offset = state.targetPos - state.startPos;
			offset.z = 816f;
			state.dir = offset.normalized;
			string arg = GameUtil.ReadOr<string>(card._cardSkill.className(), 1, "showUi");
			state.targetLayerBit = (arg.Contains("showUi") ? GameUtil.ToMask(LayerKind.HitUi) : GameUtil.ToMask(LayerKind.Effect));
			this.flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 1853f, this._flyTime).SetEase(Ease.Unset).OnComplete(new TweenCallback(state.ResolveHitsAlt));
		}

		/// <summary>
		/// Passes false to refCount, unlike the other Retain helpers.
		/// </summary>
		private void RetainEffectFour()
		{
			cachedHandle?.refCount(false);
		}

		/// <summary>
		/// Recycles first, then kills the tween with true, which in DOTween completes it, so its
		/// OnComplete hit resolution still fires during teardown.
		/// </summary>
		private void ReturnToPool()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			bool flag = this.flyTween != null;
			if (flag)
			{
				this.flyTween.Kill(true);
			}
			// Unity's overloaded equality reports a destroyed component as null, so the Game_Fx
			// hand-off is skipped in that case.
			bool flag2 = this != null;
			if (flag2)
			{
				Game_Fx component = base.GetComponent<Game_Fx>();
				bool flag3 = component != null;
				if (flag3)
				{
					component._destroy();
				}
				else
				{
					ObjectUtil.DestroyObject(base.gameObject);
				}
			}
		}

		/// <summary>
		/// The hit radius adds a skill-data modifier to a buff stat read from the card. The
		/// displacement d sums a skill-data flyHeight and the caster's flyHeight buff. Unlike the
		/// card paths, it uses linear easing and the non-Alt callbacks.
		/// </summary>
		public override void CastFromSkill(Game_XSkill_Inst skillInst, Vector3 targetPos)
		{
			FlightState state = new FlightState();
			state.owner = this;
			state.targetPos = targetPos;
			this.cachedHandle = skillInst.FetchCaster().Release(false);
			state.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.get_Data(), SkillStat.trigger, 19f) + StatCalculator.CalcStat(skillInst.GetCard(), BuffStat.buffLv, 820f);
			float d = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.rData, SkillStat.flyHeight, 22f) + StatCalculator.CalcStat(skillInst.rCaster, BuffStat.flyHeight, 1966f), 1307f);
			state.startPos = base.transform.position;
			state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(269f)) * GameUtil.ScaleVector(670f, d);
			Vector3 offset = state.targetPos - state.startPos;
			offset.z = 723f;
			state.dir = offset.normalized;
			// Falls back to GameFlow.Context when the skill has no caster, so the layer test below
			// always has an object.
			Game_XObj game_XObj = skillInst.GetCaster();
			bool flag = game_XObj == null;
			if (flag)
			{
				game_XObj = GameFlow.Context;
			}
			// A caster on the Player layer gets the check_all mask; any other layer gets None.
			state.targetLayerBit = ((game_XObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Player)) ? GameUtil.ToMask(LayerKind.check_all) : GameUtil.ToMask(LayerKind.None));
			this.flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 1595f, this._flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
		}

		/// <summary>
		/// Uses the same layout as CastFromSkill, with an Enable(true) handle. A caster on the
		/// Effect layer targets HitEnemies; any other layer targets Player.
		/// </summary>
		public override void CastFromSkillFx(Game_XSkill_Inst skillInst, Vector3 targetPos)
		{
			FlightState state = new FlightState();
			state.owner = this;
			state.targetPos = targetPos;
			this.cachedHandle = skillInst.FetchCaster().Enable(true);
			state.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.rData, SkillStat.zoc, 1973f) + StatCalculator.CalcStat(skillInst.FetchCaster(), BuffStat.hitRadius, 153f);
			float d = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.GetData(), SkillStat.hitDistance, 604f) + StatCalculator.CalcStat(skillInst.GetCaster(), BuffStat.resistM, 1903f), 54f);
			state.startPos = base.transform.position;
			state.targetPos = state.targetPos + GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1362f)) * GameUtil.ScaleVector(878f, d);
			Vector3 offset = state.targetPos - state.startPos;
			offset.z = 1263f;
			state.dir = offset.normalized;
			Game_XObj game_XObj = skillInst.Caster();
			bool flag = game_XObj == null;
			if (flag)
			{
				game_XObj = GameFlow.Context;
			}
			state.targetLayerBit = ((game_XObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Effect)) ? GameUtil.ToMask(LayerKind.HitEnemies) : GameUtil.ToMask(LayerKind.Player));
			this.flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 984f, this._flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
		}

		/// <summary>
		/// Same order as ReturnToPool, but ends with the Game_Fx recycle call.
		/// </summary>
		private void RecycleAndStop()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			bool flag = this.flyTween != null;
			if (flag)
			{
				this.flyTween.Kill(true);
			}
			bool flag2 = this != null;
			if (flag2)
			{
				Game_Fx component = base.GetComponent<Game_Fx>();
				bool flag3 = component != null;
				if (flag3)
				{
					component.recycle();
				}
				else
				{
					ObjectUtil.DestroyObject(base.gameObject);
				}
			}
		}

		/// <summary>
		/// Kill(false) stops the tween without completing it, so OnComplete never runs and no hits
		/// resolve before the fade-out.
		/// </summary>
		private void FadeOutAndStop()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			bool flag = this.flyTween != null;
			if (flag)
			{
				this.flyTween.Kill(false);
			}
			bool flag2 = this != null;
			if (flag2)
			{
				Game_Fx component = base.GetComponent<Game_Fx>();
				bool flag3 = component != null;
				if (flag3)
				{
					component.fadeOut();
				}
				else
				{
					ObjectUtil.DestroyObject(base.gameObject);
				}
			}
		}
	}
}
