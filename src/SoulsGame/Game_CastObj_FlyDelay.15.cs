/*
 * Each of the three overrides follows one pattern. It packs this object, the card and the
 * direction into a fresh context, then asks the card's skill for a delay parameter array. When
 * that array is null, it calls a base-class launch method at once. Otherwise it passes the
 * direction, the array and the context's LaunchCard callback to a delay-animation method.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
	{
		public override void PlayCardFly(Save_Card card, Vector3 dir)
		{
			// A new context per call lets each deferred callback keep its own card and direction,
			// so overlapping casts don't overwrite each other's values.
			Game_CastObj_FlyDelay.CardFlyContext context;
			context = new Game_CastObj_FlyDelay.CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.Direction = dir;
			string[] array = context.card._cardSkill.GetFlyDelayParams();
			// A null array means no delay is configured, so the base launch runs immediately and
			// no callback is created.
			if (array == null)
			{
				base.LaunchCounted(context.card, context.Direction);
				return;
			}
			this.AnimateFlyDelay(context.Direction, array, new Action(context.LaunchCard));
		}

		public override void PlayCardLaunch(Save_Card card, Vector3 dir)
		{
			Game_CastObj_FlyDelay.CardFlyContext context;
			context = new Game_CastObj_FlyDelay.CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.Direction = dir;
			string[] array = context.card._cardSkill.GetLaunchDelayParams();
			if (array == null)
			{
				// Unlike PlayCardFly, the undelayed path here uses LaunchDirect rather than
				// LaunchCounted.
				base.LaunchDirect(context.card, context.Direction);
				return;
			}
			this.AnimateLaunchDelay(context.Direction, array, new Action(context.LaunchCard));
		}

		public override void PlayCardSkillEffect(Save_Card card, Vector3 dir)
		{
			Game_CastObj_FlyDelay.CardFlyContext context;
			context = new Game_CastObj_FlyDelay.CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.Direction = dir;
			string[] array = context.card._cardSkill.GetSkillEffectDelayParams();
			if (array == null)
			{
				// The undelayed skill effect goes through ApplyAltFlyCast instead of either launch
				// method.
				base.ApplyAltFlyCast(context.card, context.Direction);
				return;
			}
			this.AnimateSkillEffectDelay(context.Direction, array, new Action(context.LaunchCard));
		}
	}
}
