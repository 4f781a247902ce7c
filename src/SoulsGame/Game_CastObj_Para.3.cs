/*
 * Launches a projectile from this object's position toward a target, for cards and for skills.
 * Each launch method fills a new state object with the owner, the start position, a shifted
 * target, a direction, a hit radius and a target layer bitmask. It then drives that state with a
 * DOTween float tween over _flyTime: the setter moves the projectile along an arc, and the
 * completion callback resolves hits. Every launch overwrites the shared cachedHandle, and the
 * private helpers show, hide or retain it, doing nothing while it is null.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
namespace SoulsGame
{
    public partial class Game_CastObj_Para : Game_CastObj
    {
		/// <summary>
		/// Duration, set in the Inspector, of every flight tween started by the launch methods.
		/// </summary>
		[SerializeField]
		private float _flyTime;
        /// <summary>
        /// Holds the tween from the most recent launch; each launch replaces the reference, so only
        /// the latest flight is reachable here.
        /// </summary>
        private DG.Tweening.Tweener flyTween;
		public override void LaunchCard(Save_Card card, Vector3 targetPos)
		{
			// A fresh state per launch keeps overlapping flights independent, since the tween's
			// setter and completion callback are bound to this instance.
			CardCastState state = new CardCastState();
			state.owner = this;
			state.targetPos = targetPos;
			cachedHandle = GameFlow.Context.Release(true);
			// Applied before the CalcStat calls below, which read stats from the same card.
			card._cardSkill.SetLevel(card._lv);
			state.hitRadius = CardDraw.CalcStat(card, SkillParam.hitRadius, 1560f);
			float spread = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.playTime, 1603f), 1831f);
			state.startPos = transform.position;
			// Shifts the target by a vector built from Vector3.right, scaled by a factor that
			// takes spread, so the landing point moves with the spread stat.
			state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(459f)) * UnityExtensions.ScaleVector(1913f, spread);
			Vector3 offset = state.targetPos - state.startPos;
			// Overwriting z before normalizing makes dir follow this fixed depth instead of the
			// real z difference between start and target.
			offset.z = 943f;
			state.dir = offset.normalized;
			// ReadOr is given index 1 and a fallback string, and the Contains test below picks the
			// enemy or the player layer bit from its result.
			string castTypes = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastTypes(), 1, "/grids");
			state.targetLayerBit = castTypes.Contains("tex/cards/") ? UnityExtensions.ToLayerBit(LayerKind.Enemy) : UnityExtensions.ToLayerBit(LayerKind.Player);
			// The getter delegate is created on first use and stored in TweenCache, so later
			// launches reuse it. Each tween step goes to MoveAlongArcAlt, and ResolveHitsAlt runs
			// when the tween completes.
			flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 970f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHitsAlt);
		}
		private void HideEffect()
		{
			cachedHandle?.SetVisible(false);
		}
		/// <summary>
		/// Calls refCount(true) on the handle when one is set.
		/// </summary>
		private void RetainEffect()
		{
			cachedHandle?.refCount(true);
		}
		private void HideEffectLater()
		{
			cachedHandle?.SetVisible(false);
		}
		/// <summary>
		/// Same flow as LaunchCard, but uses SetLevel2, fly speed as the hit radius, mana cost for
		/// spread and the burn or team layer, with Ease.Unset.
		/// </summary>
		public override void LaunchFireCard(Save_Card card, Vector3 targetPos)
		{
			CardCastState state = new CardCastState();
			state.owner = this;
			state.targetPos = targetPos;
			// Takes the handle from refCount(true) on the context, where LaunchCard uses
			// Release(true).
			cachedHandle = GameFlow.Context.refCount(true);
			card._cardSkill.SetLevel2(card._lv);
			state.hitRadius = CardDraw.CalcStat(card, SkillParam.flySpeed, 1073f);
			float spread = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.manaCost, 1639f), 1667f);
			state.startPos = transform.position;
			state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1532f)) * UnityExtensions.ScaleVector(362f, spread);
			Vector3 offset = state.targetPos - state.startPos;
			offset.z = 639f;
			state.dir = offset.normalized;
			string castTypes = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastTypes2(), 1, "0.4%25, 0.5%60, 0.6%15");
			state.targetLayerBit = castTypes.Contains("cardFire") ? UnityExtensions.ToLayerBit(LayerKind.Burn) : UnityExtensions.ToLayerBit(LayerKind.Team);
			flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 1441f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHitsAlt);
		}
		/// <summary>
		/// Skill variant: for both hit radius and spread it adds a modifier from the skill's data
		/// to a caster-side stat, then applies the same offset and direction math.
		/// </summary>
		public override void LaunchSkill(Game_XSkill_Inst skill, Vector3 targetPos)
		{
			FlightState state = new FlightState();
			state.owner = this;
			state.targetPos = targetPos;
			// With no caster the handle becomes null, and the helpers then skip it.
			cachedHandle = skill.get_Caster()?.refCount(true);
			state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.hitRadius, 1512f) + CardDraw.CalcStat(skill.FetchCaster(), ModType.RadiusAdd, 655f);
			float spread = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.playTime, 1557f) + CardDraw.CalcStat(skill.GetSource(), ModType.DurationAdd, 618f), 430f);
			state.startPos = transform.position;
			state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(546f)) * UnityExtensions.ScaleVector(1744f, spread);
			Vector3 offset = state.targetPos - state.startPos;
			offset.z = 542f;
			state.dir = offset.normalized;
			Game_XObj caster = skill.Caster();
			// Falls back to the game context so the layer test below always has an object to read.
			if (caster == null)
			{
				caster = GameFlow.Context;
			}
			// A caster on the water layer targets the underwater layer; a caster on any other
			// layer targets the ground layer.
			state.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.water) ? UnityExtensions.ToLayerBit(LayerKind.Underwater) : UnityExtensions.ToLayerBit(LayerKind.Ground);
			flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 861f, _flyTime).SetEase(Ease.Linear).OnComplete(state.ResolveHits);
		}
		/// <summary>
		/// Ray variant of the card flow: uses SetLevel3 and atkTimes as the hit radius, and picks
		/// the beam or ray layer from element 0 of GetCastTypes3.
		/// </summary>
		public override void LaunchRayCard(Save_Card card, Vector3 targetPos)
		{
			CardCastState state = new CardCastState();
			state.owner = this;
			state.targetPos = targetPos;
			cachedHandle = GameFlow.Context.refCount(true);
			card._cardSkill.SetLevel3(card._lv);
			state.hitRadius = CardDraw.CalcStat(card, SkillParam.atkTimes, 34f);
			float spread = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.manaCost, 1773f), 1314f);
			state.startPos = transform.position;
			state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1689f)) * UnityExtensions.ScaleVector(613f, spread);
			Vector3 offset = state.targetPos - state.startPos;
			offset.z = 248f;
			state.dir = offset.normalized;
			string castTypes = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastTypes3(), 0, "");
			state.targetLayerBit = castTypes.Contains("It is no longer necessary to hook up a camera to the tk2dUIManager. You can simply attach a tk2dUICamera script to the cameras that interact with UI.") ? UnityExtensions.ToLayerBit(LayerKind.Beam) : UnityExtensions.ToLayerBit(LayerKind.ray);
			flyTween = DOTween.To(TweenCache.CachedGetterAlt ?? (TweenCache.CachedGetterAlt = TweenCache.Instance.GetZeroAlt), new DOSetter<float>(state.MoveAlongArcAlt), 939f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHitsAlt);
		}
		private void ShowEffect()
		{
			cachedHandle?.SetVisible(true);
		}
		/// <summary>
		/// Like LaunchSkill, but takes the handle from rCaster, uses triggerPeriod plus the period
		/// modifier as the hit radius, and picks the neutral or none layer by the caster's layer.
		/// </summary>
		public override void LaunchWaterSkill(Game_XSkill_Inst skill, Vector3 targetPos)
		{
			FlightState state = new FlightState();
			state.owner = this;
			state.targetPos = targetPos;
			cachedHandle = skill.rCaster?.refCount(true);
			state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.triggerPeriod, 285f) + CardDraw.CalcStat(skill.GetSourceAlt(), ModType.PeriodAdd, 88f);
			float spread = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.playTime, 686f) + CardDraw.CalcStat(skill.GetCasterAlt(), ModType.DurationAddAlt, 1021f), 1923f);
			state.startPos = transform.position;
			state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(866f)) * UnityExtensions.ScaleVector(25f, spread);
			Vector3 offset = state.targetPos - state.startPos;
			offset.z = 636f;
			state.dir = offset.normalized;
			Game_XObj caster = skill.get_Caster();
			if (caster == null)
			{
				caster = GameFlow.Context;
			}
			state.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.None) ? UnityExtensions.ToLayerBit(LayerKind.Neutral) : UnityExtensions.ToLayerBit(LayerKind.None);
			flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = TweenCache.Instance.GetZero), new DOSetter<float>(state.MoveAlongArc), 1306f, _flyTime).SetEase(Ease.Unset).OnComplete(state.ResolveHits);
		}
    }
}
