/*
 * Sends card and skill casts either straight to a base launch or through a tween first. Each
 * override packs owner, target and direction into a context object. When the cast's string list
 * exists, a method on that context is passed to the tween to run afterwards.
 */
using UnityEngine;

namespace SoulsGame;

public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
{
	public override void CastCard(Save_Card card, Vector3 dir)
	{
		CardFlyContext context = new CardFlyContext();
		context.Owner = this;
		context.card = card;
		context.dir = dir;
		string[] skillCastWXList = context.card._cardSkill.GetSkillCastWXList();
		// A null list means there is nothing to animate, so the base launch runs at once.
		if (skillCastWXList == null)
		{
			base.FlyUp(context.card, context.dir);
			return;
		}
		PlayBlankCueTween(context.dir, skillCastWXList, context.LaunchCard);
	}

	public override void CastCardDelayed(Save_Card card, Vector3 dir)
	{
		CardFlyContext context = new CardFlyContext();
		context.Owner = this;
		context.card = card;
		context.dir = dir;
		string[] skillCastSXList = context.card._cardSkill.GetSkillCastSXList();
		if (skillCastSXList == null)
		{
			base.LaunchFromCard(context.card, context.dir);
			return;
		}
		AnimateHintClickEffect(context.dir, skillCastSXList, context.LaunchCard);
	}

	public override void CastSkill(Game_XSkill_Inst skillInst, Vector3 dir)
	{
		SkillFlyContext context = new SkillFlyContext();
		context.Owner = this;
		context.skillInst = skillInst;
		context.dir = dir;
		// Hides the caster view and keeps the returned reference in pendingRef so it can be shown
		// again.
		pendingRef = context.skillInst.GetCasterView().SetShown(false);
		string[] rExData = context.skillInst.rExData;
		if (rExData == null)
		{
			// No tween is started on this path, so the caster is shown again here before the
			// immediate launch.
			pendingRef?.SetShown(true);
			base.LaunchFlyAlt2(context.skillInst, context.dir);
			return;
		}
		PlaySkillCastTween(context.dir, rExData, context.ReleaseAndLaunch);
	}
}
