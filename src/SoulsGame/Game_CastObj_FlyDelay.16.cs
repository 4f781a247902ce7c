/*
 * Adds a path tween before the alternate skill and card fly casts, and launches from the tween's
 * completion callback through a context object that carries the cast's inputs. Without path
 * arguments it uses the base fly at once.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
	{
		public override void ApplyAltSkillCast(Game_XSkill_Inst skill, Vector3 direction)
		{
			Game_CastObj_FlyDelay.SkillFlyContext context = new Game_CastObj_FlyDelay.SkillFlyContext();
			context.Owner = this;
			context.skillInst = skill;
			context.direction = direction;
			// The lock is taken before path arguments are checked, so the fallback branch releases
			// it first.
			pendingRef = context.skillInst.get_Caster().AcquireCastLock(true);
			string[] pathArgs = context.skillInst.GetFlyPathArgs();
			if (pathArgs == null)
			{
				pendingRef?.Release(true);
				base.FlyFromSkillAlt(context.skillInst, context.direction);
				return;
			}
			PlaySkillPathTween(context.direction, pathArgs, new Action(context.ReleaseAndLaunch));
		}

		public override void ApplyAltFlyCast(Save_Card card, Vector3 direction)
		{
			Game_CastObj_FlyDelay.CardFlyContext context = new Game_CastObj_FlyDelay.CardFlyContext();
			context.Owner = this;
			context.card = card;
			context.Direction = direction;
			string[] pathArgs = context.card._cardSkill.GetCardFlyPathArgs();
			if (pathArgs == null)
			{
				base.FlyFromCardAlt(context.card, context.Direction);
				return;
			}
			// Unlike the skill cast, no cast lock is held here.
			PlayPathTween(context.Direction, pathArgs, new Action(context.LaunchCard));
		}
	}
}
