/*
 * Each of the three overrides builds a SkillFlyContext holding this object, the skill instance and
 * the direction, stores a reference taken from the skill's caster in pendingRef, then reads string
 * data from the skill. If that data is null, it acts on pendingRef and calls a base launch method
 * at once. Otherwise it passes the direction, the data and the context's ReleaseAndLaunch callback
 * to a fly routine.
 */
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
	{
		public override void CastFly(Game_XSkill_Inst skillInst, UnityEngine.Vector3 direction)
		{
			var context = new SkillFlyContext();
			context.Owner = this;
			context.skillInst = skillInst;
			context.direction = direction;
			// pendingRef is set before the data check so the null branch below can act on it.
			pendingRef = context.skillInst.GetCasterAlt().refCount(true);
			string[] exData = context.skillInst.rExData;
			if(exData == null)
			{
				// The null-conditional call skips this when refCount returned null.
				pendingRef?.Release(true);
				base.LaunchSkill(context.skillInst, context.direction);
			}
			else
			{
				// The launch is not made here; ReleaseAndLaunch is handed over as the callback
				// instead.
				RunFlyTween(context.direction, exData, context.ReleaseAndLaunch);
			}
		}

		public override void CastFlyDelayed(Game_XSkill_Inst skillInst, UnityEngine.Vector3 direction)
		{
			var context = new SkillFlyContext();
			context.Owner = this;
			context.skillInst = skillInst;
			context.direction = direction;
			pendingRef = context.skillInst.FetchCaster().SetHeld(false);
			string[] exData = context.skillInst.GetExData();
			if(exData == null)
			{
				pendingRef?.SetHeld(false);
				base.LaunchFromSkill(context.skillInst, context.direction);
			}
			else
			{
				LaunchFlyToSelf(context.direction, exData, context.ReleaseAndLaunch);
			}
		}

		public override void CastFlyWithHit(Game_XSkill_Inst skillInst, UnityEngine.Vector3 direction)
		{
			var context = new SkillFlyContext();
			context.Owner = this;
			context.skillInst = skillInst;
			context.direction = direction;
			pendingRef = context.skillInst.GetCaster2().SetHeld(false);
			string[] exData = context.skillInst.GetHitExData();
			if(exData == null)
			{
				pendingRef?.SetHeld(true);
				base.BeginFlight(context.skillInst, context.direction);
			}
			else
			{
				StartFlyWave(context.direction, exData, context.ReleaseAndLaunch);
			}
		}
	}
}
