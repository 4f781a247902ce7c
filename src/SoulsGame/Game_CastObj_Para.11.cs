/*
 * Launches this pooled cast object on a tweened flight toward a target point and tears it down
 * again. Each Launch method fills a fresh per-flight state object with owner, start and shifted
 * target positions, direction, hit radius and a layer bit. It stores a reference handle in
 * cachedHandle, then starts a DOTween tween over _flyTime whose update callback moves the object
 * and whose completion resolves hits. The three teardown methods recycle the object, kill
 * flyTween, then hand off to Game_Fx or despawn.
 */
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Para : Game_CastObj
	{
		/// <summary>
		/// Kills the tween without completing it, so its OnComplete hit resolution does not fire;
		/// an attached Game_Fx fades out instead of stopping.
		/// </summary>
		private void CancelFlight()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				flyTween.Kill(false);
			}
			// Unity's overloaded equality makes this false once the component is destroyed, so
			// GetComponent is skipped for a dead object.
			if (this != null)
			{
				Game_Fx component = GetComponent<Game_Fx>();
				if (component != null)
				{
					component.fadeOut();
				}
				else
				{
					ObjectUtil.Despawn(base.gameObject);
				}
			}
		}
		
		/// <summary>
		/// Each call builds its own FlightState, so flights started from different objects keep
		/// separate targets and radii inside their tween delegates.
		/// </summary>
		public override void LaunchSkill(Game_XSkill_Inst SkillCaster, Vector3 target)
		{
			FlightState state = new FlightState();
			state.owner = this;
			state.targetPos = target;
			// The handle kept here is the one RetainFlight later bumps.
			cachedHandle = SkillCaster.GetCaster2().AcquireRef(false);
			state.hitRadius = GameUtil.GetModValue<SkillStat>(SkillCaster.GetData(), SkillStat.hitRadius, 1860f) + StatCalculator.CalcStat(SkillCaster.rCaster, BuffStat.RadiusBonus, 539f);
			// This value scales the sideways shift applied to the target below, so a larger offset
			// stat moves the landing point further.
			float a = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(SkillCaster.GetData2(), SkillStat.Offset, 1917f) + StatCalculator.CalcStat(SkillCaster.get_Caster(), BuffStat.OffsetBonus, 1203f), 1595f);
			state.startPos = base.transform.position;
			state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(713f)) * GameUtil.ScaleVector(967f, a);
			Vector3 a2 = state.targetPos - state.startPos;
			// Overwriting z before normalizing makes the direction use this fixed depth component
			// rather than the real depth difference.
			a2.z = 1319f;
			state.dir = a2.normalized;
			Game_XObj obj = SkillCaster.GetCaster2();
			// Falls back to the shared context so the layer check below always has an object to
			// read.
			if (obj == null)
			{
				obj = GameFlow.Context;
			}
			state.targetLayerBit = obj.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui) ? GameUtil.LayerBit(LayerKind.UiFx) : GameUtil.LayerBit(LayerKind.Effect);
			// The tween only drives a number over _flyTime; MoveAlongArc positions the object on
			// each update, and ResolveHits runs when the tween finishes or is killed with
			// completion.
			flyTween = DOTween.To(TweenCache.Instance.GetZero, state.MoveAlongArc, 1246f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHits);
		}
		
		private void CompleteFlight()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				flyTween.Kill(complete: true);
			}
			if (this != null)
			{
				Game_Fx component = GetComponent<Game_Fx>();
				if (component != null)
				{
					component.stop();
				}
				else
				{
					ObjectUtil.Despawn(base.gameObject);
				}
			}
		}
		
		/// <summary>
		/// Card variant: the handle comes from the shared context, and the skill level is set first
		/// so the stats read next reflect the card's level.
		/// </summary>
		public override void LaunchCard2(Save_Card card, Vector3 target)
		{
			CardCastState state = new CardCastState();
			state.owner = this;
			state.targetPos = target;
			cachedHandle = GameFlow.Context.AcquireRef(true);
			card._cardSkill.SetLevel(card._lv);
			// Hit radius and spread are both derived from the playTime stat.
			state.hitRadius = StatCalculator.CalcStat(card, SkillStats.playTime, 438f);
			float a = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.playTime, 261f), 5f);
			state.startPos = base.transform.position;
			state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(777f)) * GameUtil.ScaleVector(775f, a);
			Vector3 a2 = state.targetPos - state.startPos;
			a2.z = 1768f;
			state.dir = a2.normalized;
			// Reads entry 1 of the cast type data, using "bt" when it is absent.
			string text = GameUtil.ReadOr<string>(card._cardSkill.GetCastTypeData2(), 1, "bt");
			state.targetLayerBit = text.Contains("") ? GameUtil.LayerBit(LayerKind.CardFx) : GameUtil.LayerBit(LayerKind.Effect);
			// Uses the Alt getter and callbacks, which work on CardCastState.
			flyTween = DOTween.To(TweenCache.Instance.GetZeroAlt, state.MoveAlongArcAlt, 1878f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHitsAlt);
		}
		
		/// <summary>
		/// Kill with completion fires ResolveHits before Game_Fx is released.
		/// </summary>
		private void ReleaseFlight()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			if (flyTween != null)
			{
				flyTween.Kill(complete: true);
			}
			if (this != null)
			{
				Game_Fx component = GetComponent<Game_Fx>();
				if (component != null)
				{
					component.release();
				}
				else
				{
					ObjectUtil.Despawn(base.gameObject);
				}
			}
		}
		
		public override void LaunchRaySkill(Game_XSkill_Inst SkillCaster, Vector3 target)
		{
			FlightState state = new FlightState();
			state.owner = this;
			state.targetPos = target;
			// Unlike the other launches, the handle is obtained through refCount rather than
			// AcquireRef.
			cachedHandle = SkillCaster.GetCasterAlt().refCount(true);
			state.hitRadius = GameUtil.GetModValue<SkillStat>(SkillCaster.GetData3(), SkillStat.zoc, 180f) + StatCalculator.CalcStat(SkillCaster.GetCaster(), BuffStat.ZoneBonus, 517f);
			float a = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(SkillCaster.GetData3(), SkillStat.armorPierce, 1290f) + StatCalculator.CalcStat(SkillCaster.GetSource(), BuffStat.PierceBonus, 578f), 362f);
			state.startPos = base.transform.position;
			state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1174f)) * GameUtil.ScaleVector(307f, a);
			Vector3 a2 = state.targetPos - state.startPos;
			a2.z = 1346f;
			state.dir = a2.normalized;
			Game_XObj a3 = SkillCaster.Caster();
			if (a3 == null)
			{
				a3 = GameFlow.Context;
			}
			state.targetLayerBit = a3.gameObject.layer == LayerUtil.ToLayer(LayerKind.ray) ? GameUtil.LayerBit(LayerKind.RayFx) : GameUtil.LayerBit(LayerKind.water);
			flyTween = DOTween.To(TweenCache.Instance.GetZero, state.MoveAlongArc, 1473f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHits);
		}
		
		/// <summary>
		/// Does nothing when no launch has cached a handle.
		/// </summary>
		private void RetainFlight()
		{
			cachedHandle?.refCount(true);
		}
		
		/// <summary>
		/// Same flow as LaunchSkill, but reading range and scatter stats and choosing between team
		/// and ui layers.
		/// </summary>
		public override void LaunchUnitSkill(Game_XSkill_Inst SkillCaster, Vector3 target)
		{
			FlightState state = new FlightState();
			state.owner = this;
			state.targetPos = target;
			cachedHandle = SkillCaster.GetCaster2().AcquireRef(true);
			state.hitRadius = GameUtil.GetModValue<SkillStat>(SkillCaster.rData, SkillStat.range, 1635f) + StatCalculator.CalcStat(SkillCaster.GetCasterAlt(), BuffStat.RangeBonus, 467f);
			float a = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(SkillCaster.get_Data(), SkillStat.Scatter, 1140f) + StatCalculator.CalcStat(SkillCaster.get_Caster(), BuffStat.ScatterBonus, 890f), 457f);
			state.startPos = base.transform.position;
			state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(763f)) * GameUtil.ScaleVector(728f, a);
			Vector3 a2 = state.targetPos - state.startPos;
			a2.z = 316f;
			state.dir = a2.normalized;
			Game_XObj obj = SkillCaster.GetCaster();
			if (obj == null)
			{
				obj = GameFlow.Context;
			}
			state.targetLayerBit = obj.gameObject.layer == LayerUtil.ToLayer(LayerKind.Team) ? GameUtil.LayerBit(LayerKind.TeamFx) : GameUtil.LayerBit(LayerKind.ui);
			// This tween sets its ease to Ease.Unset, where the other launches use Ease.Linear.
			flyTween = DOTween.To(TweenCache.Instance.GetZero, state.MoveAlongArc, 468f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHits);
		}
	}
}
