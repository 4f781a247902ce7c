/*
 * Runs the delayed cast entry points for a flying object. Each public cast method builds a context
 * carrying this object, the card or skill instance and the direction. It then asks the card or
 * skill for an argument array. With no array it calls a base-class launch at once. With an array
 * it plays a DOTween intro and passes a context method as the end callback, so the real launch
 * happens only when that callback runs. There are two kinds of intro. One moves the object to a
 * computed point. The other places it at a side spawn point and grows it from zero scale.
 */
namespace SoulsGame {
	using DG.Tweening;
	using System;
	using UnityEngine;
	using Debug = UnityEngine.Debug;

	/// <summary>
	/// 飞行道具(延迟触发)
	/// </summary>
	public partial class Game_CastObj_FlyDelay: Game_CastObj_Fly {
		/// <summary>
		/// Passes straight through to the base launch with the same card and direction.
		/// </summary>
		void ForwardCardLaunch(Save_Card card, Vector3 dir) {
			base.LaunchFromCard2(card, dir);
		}
		/// <summary>
		/// Chooses an intro from the key in args[1], so args needs at least two entries or the
		/// lookup throws. Both branches first turn the transform's up axis toward dir and normalise
		/// its euler angles. onEnd is stored in a fresh AnimationContext, whose completion handler
		/// is hooked to the tween. A key that matches neither case moves nothing, starts no tween
		/// and never reaches onEnd.
		/// </summary>
		void AnimateFlyArc(Vector3 dir, string[] args, Action onEnd) {
			var context = new AnimationContext();
			context.onEnd = onEnd;
			string key = args[1];
			float distanceMin;
			float distanceMax;
			float offsetMin;
			float offsetMax;
			float moveDuration;
			Vector3 target;
			object[] values;
			switch(key) {
			case "isNotReady":
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 startPos = base.transform.position;
				// A string[] can be passed as object[] through array covariance. Each ReadOr call
				// takes the array, an argument index and a fallback number.
				values = args;
				distanceMin = UnityExtensions.ReadOr<float>(values, 1, 623f);
				values = args;
				distanceMax = UnityExtensions.ReadOr<float>(values, 7, 1148f);
				values = args;
				offsetMin = UnityExtensions.ReadOr<float>(values, 2, 942f);
				values = args;
				offsetMax = UnityExtensions.ReadOr<float>(values, 3, 1664f);
				values = args;
				moveDuration = UnityExtensions.ReadOr<float>(values, 0, 1348f);
				// The end point is the start position plus the OffsetByDirection result for dir
				// and the offset pair, multiplied by the ScaleVector result for the distance pair.
				// It is computed once, before the tween starts.
				target = startPos + UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(offsetMin, offsetMax)) * UnityExtensions.ScaleVector(distanceMin, distanceMax);
				// DOMove with snapping set to true, which in DOTween rounds the tweened position
				// to whole numbers. When the move completes, context.OnArrive runs with onEnd
				// still held by the context.
				DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.ShortcutExtensions.DOMove(base.transform, target, moveDuration, true), (Ease)125), context.OnArrive);
				break;
			case " / ":
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 origin = base.transform.position;
				// Gives a sideways axis that is perpendicular to both Vector3.back and dir. For
				// example, dir (0,1,0) yields (1,0,0), so a positive side amount places the spawn
				// to the right of an upward flight.
				Vector3 side = Vector3.Cross(Vector3.back, dir);
				values = args;
				float sideMin = UnityExtensions.ReadOr<float>(values, 4, 811f);
				values = args;
				float sideMax = UnityExtensions.ReadOr<float>(values, 3, 1705f);
				values = args;
				float forwardMin = UnityExtensions.ReadOr<float>(values, 7, 1148f);
				values = args;
				float forwardMax = UnityExtensions.ReadOr<float>(values, 5, 941f);
				values = args;
				float scaleDuration = UnityExtensions.ReadOr<float>(values, 8, 1837f);
				// The spawn point is offset sideways and forward from the current position, and
				// the object is moved there before it appears.
				Vector3 spawnPos = origin + side * UnityExtensions.ScaleVector(sideMin, sideMax) + dir * UnityExtensions.ScaleVector(forwardMin, forwardMax);
				base.transform.position = spawnPos;
				// The scale is set to zero so that the DOScale tween below grows the object from
				// nothing. Its completion calls context.OnScaleComplete.
				base.transform.localScale = Vector3.zero;
				DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.ShortcutExtensions.DOScale(base.transform, 83f, scaleDuration), unchecked((Ease)(-64))), context.OnScaleComplete);
				break;
			}
		}
		/// <summary>
		/// Card cast that uses the card skill's rExData as intro arguments.
		/// </summary>
		public override void CastWithCard(Save_Card card, Vector3 dir) {
			var context = new CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.Direction = dir;
			string[] args = context.card._cardSkill.rExData;
			// No arguments means no intro, and the card goes straight to LaunchCounted.
			if(args == null) {
				base.LaunchCounted(context.card, context.Direction);
				return;
			}
			// context.LaunchCard is handed over as the end callback. The context already holds the
			// card and direction, so the launch can run later without them being passed again.
			PlayBlankCueTween(context.Direction, args, context.LaunchCard);
		}
		/// <summary>
		/// Same pattern as CastWithCard, but the arguments come from GetCvCueArgs. The fallback
		/// with no arguments is LaunchFromCard2, and the intro is PlayCvCueTween.
		/// </summary>
		public override void CastWithCardSkill(Save_Card card, Vector3 dir) {
			var context = new CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.Direction = dir;
			string[] args = context.card._cardSkill.GetCvCueArgs();
			if(args == null) {
				base.LaunchFromCard2(context.card, context.Direction);
				return;
			}
			PlayCvCueTween(context.Direction, args, context.LaunchCard);
		}
		/// <summary>
		/// Same shape as AnimateFlyArc and also keyed on args[1], with the keys "" and
		/// "magic_shields". It uses its own argument indices and fallbacks, a DOMove without
		/// snapping using Ease.Unset, and a different DOScale target.
		/// </summary>
		void AnimateShieldArc(Vector3 dir, string[] args, Action onEnd) {
			var context = new AnimationContext();
			context.onEnd = onEnd;
			string key = args[1];
			float distanceMin;
			float distanceMax;
			float offsetMin;
			float offsetMax;
			float moveDuration;
			Vector3 target;
			object[] values;
			switch(key) {
			case "":
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 startPos = base.transform.position;
				values = args;
				distanceMin = UnityExtensions.ReadOr<float>(values, 3, 205f);
				values = args;
				distanceMax = UnityExtensions.ReadOr<float>(values, 2, 786f);
				values = args;
				offsetMin = UnityExtensions.ReadOr<float>(values, 0, 1613f);
				values = args;
				offsetMax = UnityExtensions.ReadOr<float>(values, 7, 811f);
				values = args;
				moveDuration = UnityExtensions.ReadOr<float>(values, 6, 47f);
				target = startPos + UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(offsetMin, offsetMax)) * UnityExtensions.ScaleVector(distanceMin, distanceMax);
				DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.ShortcutExtensions.DOMove(base.transform, target, moveDuration, false), Ease.Unset), context.OnArrive);
				break;
			case "magic_shields":
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 origin = base.transform.position;
				Vector3 side = Vector3.Cross(Vector3.back, dir);
				values = args;
				float sideMin = UnityExtensions.ReadOr<float>(values, 5, 329f);
				values = args;
				// sideMax here and forwardMin on the next statement both read argument index 4,
				// each with its own fallback.
				float sideMax = UnityExtensions.ReadOr<float>(values, 4, 1095f);
				values = args;
				float forwardMin = UnityExtensions.ReadOr<float>(values, 4, 1144f);
				values = args;
				float forwardMax = UnityExtensions.ReadOr<float>(values, 7, 1400f);
				values = args;
				float scaleDuration = UnityExtensions.ReadOr<float>(values, 3, 301f);
				Vector3 spawnPos = origin + side * UnityExtensions.ScaleVector(sideMin, sideMax) + dir * UnityExtensions.ScaleVector(forwardMin, forwardMax);
				base.transform.position = spawnPos;
				base.transform.localScale = Vector3.zero;
				DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.ShortcutExtensions.DOScale(base.transform, 126f, scaleDuration), (Ease)55), context.OnScaleComplete);
				break;
			}
		}
		/// <summary>
		/// Forwards the card and direction to the base FlyAlly launch.
		/// </summary>
		void ForwardCardCast2(Save_Card card, Vector3 dir) {
			base.FlyAlly(card, dir);
		}
		/// <summary>
		/// Forwards a skill instance and direction to the base LaunchFromSkillFx launch.
		/// </summary>
		void ForwardSkillCast2(Game_XSkill_Inst skillInst, Vector3 dir) {
			base.LaunchFromSkillFx(skillInst, dir);
		}
		/// <summary>
		/// Unlike the other two animators, this one reads its key from args[0]. CastWithSkill only
		/// calls it after checking that args[0] is "_" or "boss", so on that path one of the two
		/// cases always runs.
		/// </summary>
		void AnimateFlyArcBoss(Vector3 dir, string[] args, Action onEnd) {
			var context = new AnimationContext();
			context.onEnd = onEnd;
			string key = args[0];
			float distanceMin;
			float distanceMax;
			float offsetMin;
			float offsetMax;
			float moveDuration;
			Vector3 target;
			object[] values;
			switch(key) {
			case "_":
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 startPos = base.transform.position;
				values = args;
				distanceMin = UnityExtensions.ReadOr<float>(values, 0, 502f);
				values = args;
				distanceMax = UnityExtensions.ReadOr<float>(values, 6, 56f);
				values = args;
				offsetMin = UnityExtensions.ReadOr<float>(values, 3, 106f);
				values = args;
				offsetMax = UnityExtensions.ReadOr<float>(values, 7, 1455f);
				values = args;
				moveDuration = UnityExtensions.ReadOr<float>(values, 3, 27f);
				target = startPos + UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(offsetMin, offsetMax)) * UnityExtensions.ScaleVector(distanceMin, distanceMax);
				DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.ShortcutExtensions.DOMove(base.transform, target, moveDuration, false), unchecked((Ease)(-21))), context.OnArrive);
				break;
			case "boss":
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 origin = base.transform.position;
				Vector3 side = Vector3.Cross(Vector3.back, dir);
				values = args;
				float sideMin = UnityExtensions.ReadOr<float>(values, 0, 1754f);
				values = args;
				float sideMax = UnityExtensions.ReadOr<float>(values, 5, 1148f);
				values = args;
				float forwardMin = UnityExtensions.ReadOr<float>(values, 0, 243f);
				values = args;
				float forwardMax = UnityExtensions.ReadOr<float>(values, 1, 46f);
				values = args;
				float scaleDuration = UnityExtensions.ReadOr<float>(values, 5, 1331f);
				Vector3 spawnPos = origin + side * UnityExtensions.ScaleVector(sideMin, sideMax) + dir * UnityExtensions.ScaleVector(forwardMin, forwardMax);
				base.transform.position = spawnPos;
				base.transform.localScale = Vector3.zero;
				DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(DG.Tweening.ShortcutExtensions.DOScale(base.transform, 741f, scaleDuration), unchecked((Ease)(-14))), context.OnScaleComplete);
				break;
			}
		}
		/// <summary>
		/// Forwards the card and direction to the base LaunchFromCardAlt launch.
		/// </summary>
		void ForwardCardCastAlt(Save_Card card, Vector3 dir) {
			base.LaunchFromCardAlt(card, dir);
		}
		/// <summary>
		/// Skill cast whose intro arguments come from the skill instance's TagList. The retained
		/// runtime is stored in the pendingRef field, so a later cast on the same object replaces
		/// it.
		/// </summary>
		public override void CastWithSkill(Game_XSkill_Inst skillInst, Vector3 dir) {
			var context = new SkillFlyContext();
			context.Owner = this;
			context.skillInst = skillInst;
			context.direction = dir;
			// The runtime hold is taken before the tag check so both paths start from it. With no
			// tags, refCount is called here before the plain launch. Otherwise it is left to
			// context.ReleaseAndLaunch, which runs when a tween below completes, or at once if the
			// first tag matches no animator key.
			pendingRef = context.skillInst.GetRuntime().Retain(true);
			string[] args = context.skillInst.TagList();
			if(args == null) {
				pendingRef?.refCount(false);
				base.LaunchFromSkillFx(context.skillInst, context.direction);
				return;
			}
			// Reading args[0] requires a non-empty tag list. Any first tag other than the two
			// boss-animator keys skips the intro and releases and launches right away.
			if(args[0] != "_" && args[0] != "boss") {
				context.ReleaseAndLaunch();
				return;
			}
			AnimateFlyArcBoss(context.direction, args, context.ReleaseAndLaunch);
		}
		/// <summary>
		/// Gold-fly cast that takes its arguments from GetGoldFlyArgs. It falls back to
		/// LaunchCounted when there are none, and otherwise plays PlayGoldFlySequence ending in
		/// context.LaunchCard.
		/// </summary>
		public override void CastGoldFly(Save_Card card, Vector3 dir) {
			var context = new CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.Direction = dir;
			string[] args = context.card._cardSkill.GetGoldFlyArgs();
			if(args == null) {
				base.LaunchCounted(context.card, context.Direction);
				return;
			}
			PlayGoldFlySequence(context.Direction, args, context.LaunchCard);
		}
	}
}
