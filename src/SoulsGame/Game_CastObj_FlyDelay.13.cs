/*
 * Casting a skill either starts the flight at once or first launches a delayed fog effect, handing
 * the packed context's callback along for it to use.
 */
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
	{
		public override void CastSkill(Game_XSkill_Inst skillInst, Vector3 direction)
		{
			SkillFlyContext context = new SkillFlyContext();
			context.Owner = this;
			context.skillInst = skillInst;
			context.direction = direction;
			pendingRef = context.skillInst.rCaster.GetRef(false);
			string[] array = context.skillInst.TagList();
			// With no tags, the caster reference just taken gets refCount(false) before flying
			// straight away.
			if (array == null)
			{
				pendingRef?.refCount(false);
				base.StartFly(context.skillInst, context.direction);
			}
			else
			{
				LaunchFlyDelayFog(context.direction, array, context.ReleaseAndLaunch);
			}
		}

	}
}
