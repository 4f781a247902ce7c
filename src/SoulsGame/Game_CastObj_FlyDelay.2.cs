/*
 * Delays casts of cards and skill instances behind a short tween of this object. Each public
 * override packs the owner, the card or skill instance and the direction into a small context
 * object, then asks the skill for a string argument array. When no array comes back, the override
 * hands off straight to the matching inherited cast. When arguments exist, an animation helper
 * moves or scales the transform with DOTween and stores a context callback that carries out the
 * launch. The skill path also puts the caster on hold first, keeping the returned reference in
 * pendingRef until the launch.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
	{
		public override void FlyUp(Save_Card card, Vector3 dir)
		{
			// The context captures the card and direction so the deferred callback can act on them
			// after the tween, and Owner ties it back to this instance.
			Game_CastObj_FlyDelay.CardFlyContext context = new Game_CastObj_FlyDelay.CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.dir = dir;
			string[] array = context.card._cardSkill.GetFlyArgs();
			// A null argument array means no fly animation is configured, so the card is cast
			// immediately through the inherited wall-fly path.
			if (array == null)
			{
				base.CastWallFly(context.card, context.dir);
			}
			else
			{
				// LaunchCard is not called here; it is handed to the animation helper, so the card
				// is launched later from the context.
				this.PlayTriggerFly(context.dir, array, new Action(context.LaunchCard));
			}
		}

		public override void CastDelayedFlyAlt(Save_Card card, Vector3 dir)
		{
			Game_CastObj_FlyDelay.CardFlyContext context = new Game_CastObj_FlyDelay.CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.dir = dir;
			// This has the same shape as FlyUp but reads the alternative argument set and falls
			// back to FlyAbyss instead of the wall fly.
			string[] array = context.card._cardSkill.GetAltFlyArgs();
			if (array == null)
			{
				base.FlyAbyss(context.card, context.dir);
			}
			else
			{
				this.PlayAltFlySequence(context.dir, array, new Action(context.LaunchCard));
			}
		}

		public override void CastDelayedFlyCaster(Save_Card card, Vector3 dir)
		{
			Game_CastObj_FlyDelay.CardFlyContext context = new Game_CastObj_FlyDelay.CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.dir = dir;
			// This uses the regular fly arguments like FlyUp, but its fallback is FlyAbyss and its
			// animated path is the gold sequence.
			string[] array = context.card._cardSkill.GetFlyArgs();
			if (array == null)
			{
				base.FlyAbyss(context.card, context.dir);
			}
			else
			{
				this.PlayGoldFlySequence(context.dir, array, new Action(context.LaunchCard));
			}
		}

		public override void CastSkillInstDelayed(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			Game_CastObj_FlyDelay.SkillFlyContext context = new Game_CastObj_FlyDelay.SkillFlyContext();
			context.Owner = this;
			context.skillInst = skillInst;
			context.dir = dir;
			// The caster is put on hold before anything else, and the reference returned by
			// SetHold is kept in the shared pendingRef field so the hold can be lifted later.
			this.pendingRef = context.skillInst.GetCaster().SetHold(true);
			string[] array = context.skillInst.ConfigTags();
			if (array == null)
			{
				// With no tags, the hold is dropped before the immediate Launch so the caster is
				// not left held. The null-conditional skips the release when no reference was
				// stored.
				this.pendingRef?.SetHold(false);
				base.Launch(context.skillInst, context.dir);
			}
			else
			{
				// On the animated path the release is left to ReleaseAndLaunch, the callback
				// stored for the end of the arc.
				this.FlyArcToSelf(context.dir, array, new Action(context.ReleaseAndLaunch));
			}
		}

		/// <summary>
		/// Calls the inherited fire-wall cast directly, bypassing any override of it in this class.
		/// </summary>
		private void ForwardSkillFireWall(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			base.FireWallSkill(skillInst, dir);
		}

		/// <summary>
		/// Calls the inherited LaunchWithEffect non-virtually, skipping overrides here.
		/// </summary>
		private void ForwardSkillLaunch(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			base.LaunchWithEffect(skillInst, dir);
		}

		/// <summary>
		/// Calls the inherited CastCardBase non-virtually.
		/// </summary>
		private void ForwardCardBase(Save_Card card, Vector3 dir)
		{
			base.CastCardBase(card, dir);
		}

		/// <summary>
		/// Calls the inherited CastCardFly non-virtually.
		/// </summary>
		private void ForwardCardBaseAlt(Save_Card card, Vector3 dir)
		{
			base.CastCardFly(card, dir);
		}

		public override void CastDelayedFlyTagged(Save_Card card, Vector3 dir)
		{
			Game_CastObj_FlyDelay.CardFlyContext context = new Game_CastObj_FlyDelay.CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.dir = dir;
			// The tagged variant falls back to the wall fly like FlyUp but animates through
			// StartFlyWave.
			string[] array = context.card._cardSkill.GetTaggedFlyArgs();
			if (array == null)
			{
				base.CastWallFly(context.card, context.dir);
			}
			else
			{
				this.StartFlyWave(context.dir, array, new Action(context.LaunchCard));
			}
		}

		/// <summary>
		/// Calls the inherited CastCardPlay non-virtually.
		/// </summary>
		private void ForwardCardPlay(Save_Card card, Vector3 dir)
		{
			base.CastCardPlay(card, dir);
		}

		/// <summary>
		/// Picks an entry animation from the second argument element. One value tweens the object
		/// to a computed point, another places it at an offset and grows it from zero scale, and
		/// any other value returns without starting a tween.
		/// </summary>
		private void PlayTriggerFly(Vector3 dir, string[] triggerEvents, Action onTriggerEnd)
		{
			Game_CastObj_FlyDelay.AnimationContext context = new Game_CastObj_FlyDelay.AnimationContext();
			context.onEnd = onTriggerEnd;
			string text = triggerEvents[1];
			if (!(text == ""))
			{
				if (!(text == "casterNotFrozen"))
				{
					return;
				}
			}
			else
			{
				// Pointing the local up axis along dir orients the object for flight, and the
				// Euler angles are then normalized through CardDraw.
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 position = base.transform.position;
				string[] array = triggerEvents;
				// Each number comes from ReadOr with an argument index and a fallback number, and
				// ScaleVector combines them in pairs.
				float num = UnityExtensions.ReadOr<float>(array, 8, 1165f);
				float num2 = UnityExtensions.ReadOr<float>(array, 3, 1847f);
				float num3 = UnityExtensions.ReadOr<float>(array, 6, 1418f);
				float num4 = UnityExtensions.ReadOr<float>(array, 2, 678f);
				float dur = UnityExtensions.ReadOr<float>(array, 1, 1103f);
				Vector3 endValue = position + UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(num3, num4)) * UnityExtensions.ScaleVector(num, num2);
				// The move snaps to whole-number positions through DOTween's snapping flag, and
				// OnArrive is hooked to its completion.
				TweenSettingsExtensions.OnComplete<Tweener>(TweenSettingsExtensions.SetEase<Tweener>(base.transform.DOMove(endValue, dur, true), (Ease)80), new TweenCallback(context.OnArrive));
				return;
			}
			base.transform.up = dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			Vector3 position3 = base.transform.position;
			string[] array2 = triggerEvents;
			float num5 = UnityExtensions.ReadOr<float>(array2, 4, 483f);
			float num6 = UnityExtensions.ReadOr<float>(array2, 7, 326f);
			float num7 = UnityExtensions.ReadOr<float>(array2, 6, 1936f);
			float num8 = UnityExtensions.ReadOr<float>(array2, 5, 1630f);
			float dur2 = UnityExtensions.ReadOr<float>(array2, 7, 556f);
			// Cross(back, dir) gives the in-plane perpendicular of dir. For dir = (0,1,0) it is
			// (1,0,0), so the start point lies to the side of and ahead of the current position.
			Vector3 vector = position3 + Vector3.Cross(Vector3.back, dir) * UnityExtensions.ScaleVector(num5, num6) + dir * UnityExtensions.ScaleVector(num7, num8);
			base.transform.position = vector;
			// Starting from zero scale makes the object grow in, and OnScaleComplete fires when
			// DOScale ends.
			base.transform.localScale = Vector3.zero;
			TweenSettingsExtensions.OnComplete<Tweener>(TweenSettingsExtensions.SetEase<Tweener>(base.transform.DOScale(508f, dur2), (Ease)97), new TweenCallback(context.OnScaleComplete));
		}

		/// <summary>
		/// This uses the same two-branch layout as PlayTriggerFly, with different selector strings,
		/// argument indexes, fallbacks and easing.
		/// </summary>
		private void PlayFxTriggerFly(Vector3 dir, string[] triggerEvents, Action onTriggerEnd)
		{
			Game_CastObj_FlyDelay.AnimationContext context = new Game_CastObj_FlyDelay.AnimationContext();
			context.onEnd = onTriggerEnd;
			string text = triggerEvents[1];
			if (!(text == "pfb/fx/"))
			{
				if (!(text == "tk2dUICamera should only be attached to a camera."))
				{
					return;
				}
			}
			else
			{
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 position = base.transform.position;
				string[] array = triggerEvents;
				float num = UnityExtensions.ReadOr<float>(array, 8, 535f);
				float num2 = UnityExtensions.ReadOr<float>(array, 3, 1205f);
				float num3 = UnityExtensions.ReadOr<float>(array, 1, 1208f);
				float num4 = UnityExtensions.ReadOr<float>(array, 2, 1251f);
				float dur = UnityExtensions.ReadOr<float>(array, 1, 180f);
				Vector3 endValue = position + UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(num3, num4)) * UnityExtensions.ScaleVector(num, num2);
				// Unlike PlayTriggerFly, this move does not snap positions.
				TweenSettingsExtensions.OnComplete<Tweener>(TweenSettingsExtensions.SetEase<Tweener>(base.transform.DOMove(endValue, dur, false), (Ease)58), new TweenCallback(context.OnArrive));
				return;
			}
			base.transform.up = dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			Vector3 position3 = base.transform.position;
			string[] array2 = triggerEvents;
			float num5 = UnityExtensions.ReadOr<float>(array2, 7, 1845f);
			float num6 = UnityExtensions.ReadOr<float>(array2, 3, 737f);
			float num7 = UnityExtensions.ReadOr<float>(array2, 3, 1905f);
			float num8 = UnityExtensions.ReadOr<float>(array2, 3, 138f);
			float dur2 = UnityExtensions.ReadOr<float>(array2, 2, 1629f);
			Vector3 vector = position3 + Vector3.Cross(Vector3.back, dir) * UnityExtensions.ScaleVector(num5, num6) + dir * UnityExtensions.ScaleVector(num7, num8);
			base.transform.position = vector;
			base.transform.localScale = Vector3.zero;
			TweenSettingsExtensions.OnComplete<Tweener>(TweenSettingsExtensions.SetEase<Tweener>(base.transform.DOScale(1526f, dur2), (Ease)(-67)), new TweenCallback(context.OnScaleComplete));
		}

		public override void CastDelayedFlyLinked(Save_Card card, Vector3 dir)
		{
			Game_CastObj_FlyDelay.CardFlyContext context = new Game_CastObj_FlyDelay.CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.dir = dir;
			// The linked variant reads the linked argument set and falls back to CastLinkedFly;
			// otherwise it animates through PlayLinkedFlySequence before LaunchCard.
			string[] array = context.card._cardSkill.GetLinkedFlyArgs();
			if (array == null)
			{
				base.CastLinkedFly(context.card, context.dir);
			}
			else
			{
				this.PlayLinkedFlySequence(context.dir, array, new Action(context.LaunchCard));
			}
		}
	}
}
