/*
 * Adds an animation step before the flying cast object's skill and card launches. Each public
 * override packs the owner, the skill instance or card, and the direction into a context object,
 * then asks for a string array of parameters. If there is one, an animation helper gets the
 * direction, the array and a context callback as its end action; otherwise the matching base
 * launch runs at once. Skill launches first store a caster reference in pendingRef, which the
 * no-parameter path acts on before delegating. The private helpers switch on the array's first
 * string to either tween the object along the direction or place it at an offset and scale it up
 * from zero.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
	{
		public override void LaunchFireWall(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			Game_CastObj_FlyDelay.SkillFlyContext ctx = new Game_CastObj_FlyDelay.SkillFlyContext();
			ctx.Owner = this;
			ctx.skillInst = skillInst;
			ctx.direction = dir;
			// Kept in a field rather than a local, because on the animation path this method
			// returns before anything else uses it.
			this.pendingRef = ctx.skillInst.FetchCaster().Retain(true);
			string[] array = ctx.skillInst.GetExDataList();
			// A null array means no animation step: the stored reference is handled here and
			// base.FireWallSkill launches at once with the same skill and direction.
			if (array != null)
			{
				// Returns right after starting the animation; ctx.ReleaseAndLaunch runs only when
				// that animation invokes its end action.
				this.PlayColorFlight(ctx.direction, array, new Action(ctx.ReleaseAndLaunch));
				return;
			}
			var caster = this.pendingRef;
			if (caster != null)
			{
				caster.Release(true);
			}
			base.FireWallSkill(ctx.skillInst, ctx.direction);
		}

		/// <summary>
		/// Picks a motion by the tag in args[0] and reports completion through an AnimationContext
		/// holding onEnd, via its OnArrive or OnScaleComplete tween callbacks. A tag matching
		/// neither branch returns without starting a tween, so onEnd is never attached to a
		/// callback.
		/// </summary>
		private void PlayLineFlight(Vector3 dir, string[] args, Action onEnd)
		{
			Game_CastObj_FlyDelay.AnimationContext anim = new Game_CastObj_FlyDelay.AnimationContext();
			anim.onEnd = onEnd;
			string text = args[0];
			object[] array;
			if (text == "-")
			{
				// Pointing the local up axis along dir turns the object toward its travel
				// direction, and the Euler angles go through CardDraw.NormalizeEuler before the
				// start position is read.
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 position = base.transform.position;
				array = args;
				// Each tween value comes from ReadOr with an index into args and a constant
				// fallback.
				float num = UnityExtensions.ReadOr<float>(array, 0, 1706f);
				array = args;
				float num2 = UnityExtensions.ReadOr<float>(array, 5, 1825f);
				array = args;
				float num3 = UnityExtensions.ReadOr<float>(array, 3, 754f);
				array = args;
				float num4 = UnityExtensions.ReadOr<float>(array, 8, 1886f);
				array = args;
				float duration = UnityExtensions.ReadOr<float>(array, 0, 1889f);
				// The displacement is dir offset by one scaled pair and multiplied by another,
				// then added to the current position, so the move is relative to where the object
				// stands.
				Vector3 b = UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(num3, num4)) * UnityExtensions.ScaleVector(num, num2);
				Vector3 endValue = position + b;
				// The third DOMove argument turns on DOTween snapping, which rounds the tweened
				// position to whole units; OnArrive fires when the move completes.
				base.transform.DOMove(endValue, duration, true).SetEase((Ease)69).OnComplete(new TweenCallback(anim.OnArrive));
				return;
			}
			if (!(text == "\n\n"))
			{
				return;
			}
			base.transform.up = dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			Vector3 position2 = base.transform.position;
			// Cross(back, dir) is perpendicular to dir in the XY plane; for dir = (0,1,0) it is
			// (1,0,0), so lhs shifts the start sideways while dir shifts it forward.
			Vector3 lhs = Vector3.Cross(Vector3.back, dir);
			array = args;
			float num5 = UnityExtensions.ReadOr<float>(array, 8, 512f);
			array = args;
			float num6 = UnityExtensions.ReadOr<float>(array, 2, 954f);
			array = args;
			float num7 = UnityExtensions.ReadOr<float>(array, 0, 629f);
			array = args;
			float num8 = UnityExtensions.ReadOr<float>(array, 2, 345f);
			array = args;
			float duration2 = UnityExtensions.ReadOr<float>(array, 4, 685f);
			Vector3 b2 = position2 + lhs * UnityExtensions.ScaleVector(num5, num6) + dir * UnityExtensions.ScaleVector(num7, num8);
			// The object jumps to the offset point with its scale zeroed, so DOScale grows it from
			// nothing to the target uniform scale.
			base.transform.position = b2;
			base.transform.localScale = Vector3.zero;
			base.transform.DOScale(1114f, duration2).SetEase(Ease.InCirc).OnComplete(new TweenCallback(anim.OnScaleComplete));
		}

		/// <summary>
		/// Same two-branch layout as PlayLineFlight; only the tags, argument indices, fallbacks and
		/// ease curves differ.
		/// </summary>
		private void LaunchFlyToSelf(Vector3 dir, string[] args, Action onEnd)
		{
			Game_CastObj_FlyDelay.AnimationContext anim = new Game_CastObj_FlyDelay.AnimationContext();
			anim.onEnd = onEnd;
			string text = args[0];
			object[] array;
			if (text == "self")
			{
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 position = base.transform.position;
				array = args;
				float num = UnityExtensions.ReadOr<float>(array, 6, 856f);
				array = args;
				float num2 = UnityExtensions.ReadOr<float>(array, 3, 1479f);
				array = args;
				float num3 = UnityExtensions.ReadOr<float>(array, 7, 599f);
				array = args;
				float num4 = UnityExtensions.ReadOr<float>(array, 3, 171f);
				array = args;
				float duration = UnityExtensions.ReadOr<float>(array, 3, 966f);
				Vector3 b = UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(num3, num4)) * UnityExtensions.ScaleVector(num, num2);
				Vector3 endValue = position + b;
				base.transform.DOMove(endValue, duration, true).SetEase(Ease.InCubic).OnComplete(new TweenCallback(anim.OnArrive));
				return;
			}
			if (!(text == "abyss"))
			{
				return;
			}
			base.transform.up = dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			Vector3 position2 = base.transform.position;
			Vector3 lhs = Vector3.Cross(Vector3.back, dir);
			array = args;
			float num5 = UnityExtensions.ReadOr<float>(array, 1, 1669f);
			array = args;
			float num6 = UnityExtensions.ReadOr<float>(array, 3, 218f);
			array = args;
			float num7 = UnityExtensions.ReadOr<float>(array, 5, 1586f);
			array = args;
			float num8 = UnityExtensions.ReadOr<float>(array, 5, 1244f);
			array = args;
			float duration2 = UnityExtensions.ReadOr<float>(array, 2, 1319f);
			Vector3 b2 = position2 + lhs * UnityExtensions.ScaleVector(num5, num6) + dir * UnityExtensions.ScaleVector(num7, num8);
			base.transform.position = b2;
			base.transform.localScale = Vector3.zero;
			base.transform.DOScale(116f, duration2).SetEase(unchecked((Ease)(-45))).OnComplete(new TweenCallback(anim.OnScaleComplete));
		}

		/// <summary>
		/// Follows the LaunchFireWall pattern, but takes the reference from rCaster.refCount and
		/// its parameters from GetDelayParams; without parameters it calls Retain on the stored
		/// reference and goes to base.LaunchFlyAlt2.
		/// </summary>
		public override void ApplyFlyDelayRef(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			Game_CastObj_FlyDelay.SkillFlyContext ctx = new Game_CastObj_FlyDelay.SkillFlyContext();
			ctx.Owner = this;
			ctx.skillInst = skillInst;
			ctx.direction = dir;
			this.pendingRef = ctx.skillInst.rCaster.refCount(false);
			string[] array = ctx.skillInst.GetDelayParams();
			if (array != null)
			{
				this.PlayOptionFly(ctx.direction, array, new Action(ctx.ReleaseAndLaunch));
				return;
			}
			var caster = this.pendingRef;
			if (caster != null)
			{
				caster.Retain(false);
			}
			base.LaunchFlyAlt2(ctx.skillInst, ctx.direction);
		}

		/// <summary>
		/// Calling through base binds to the base class's LaunchFlyAlt directly, bypassing any
		/// override on this type.
		/// </summary>
		private void BaseLaunchFlyAlt(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			base.LaunchFlyAlt(skillInst, dir);
		}

		/// <summary>
		/// Card variant: no caster reference is stored, and the context's LaunchCard method is what
		/// the animation gets as its end action.
		/// </summary>
		public override void CastCardFly(Save_Card card, Vector3 dir)
		{
			Game_CastObj_FlyDelay.CardFlyContext ctx = new Game_CastObj_FlyDelay.CardFlyContext();
			ctx.Owner = this;
			ctx.card = card;
			ctx.Direction = dir;
			string[] array = ctx.card._cardSkill.GetFlyParams();
			if (array != null)
			{
				this.PlayCardFlight(ctx.Direction, array, new Action(ctx.LaunchCard));
				return;
			}
			base.LaunchCardFly(ctx.card, ctx.Direction);
		}

		/// <summary>
		/// Reads the card skill's wall parameters instead; a null array falls through to
		/// base.CastWallFly immediately.
		/// </summary>
		public override void CastCardWall(Save_Card card, Vector3 dir)
		{
			Game_CastObj_FlyDelay.CardFlyContext ctx = new Game_CastObj_FlyDelay.CardFlyContext();
			ctx.Owner = this;
			ctx.card = card;
			ctx.Direction = dir;
			string[] array = ctx.card._cardSkill.GetWallParams();
			if (array != null)
			{
				this.FlyArcToHero(ctx.Direction, array, new Action(ctx.LaunchCard));
				return;
			}
			base.CastWallFly(ctx.card, ctx.Direction);
		}

		/// <summary>
		/// Skill path keyed on TagList; with no tags the stored reference gets refCount(true)
		/// before base.BeginFlight runs.
		/// </summary>
		public override void StartFlight(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			Game_CastObj_FlyDelay.SkillFlyContext ctx = new Game_CastObj_FlyDelay.SkillFlyContext();
			ctx.Owner = this;
			ctx.skillInst = skillInst;
			ctx.direction = dir;
			this.pendingRef = ctx.skillInst.Caster.Retain(true);
			string[] array = ctx.skillInst.TagList();
			if (array != null)
			{
				this.PlayCardEffect(ctx.direction, array, new Action(ctx.ReleaseAndLaunch));
				return;
			}
			var caster = this.pendingRef;
			if (caster != null)
			{
				caster.refCount(true);
			}
			base.BeginFlight(ctx.skillInst, ctx.direction);
		}

		/// <summary>
		/// Third variant of the tag switch; its move tween passes snapping false, so positions are
		/// not rounded, and its scale branch eases with OutBack.
		/// </summary>
		private void PlayRangeFlight(Vector3 dir, string[] args, Action onEnd)
		{
			Game_CastObj_FlyDelay.AnimationContext anim = new Game_CastObj_FlyDelay.AnimationContext();
			anim.onEnd = onEnd;
			string text = args[0];
			object[] array;
			if (text == "range")
			{
				base.transform.up = dir;
				base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
				Vector3 position = base.transform.position;
				array = args;
				float num = UnityExtensions.ReadOr<float>(array, 1, 462f);
				array = args;
				float num2 = UnityExtensions.ReadOr<float>(array, 7, 719f);
				array = args;
				float num3 = UnityExtensions.ReadOr<float>(array, 6, 244f);
				array = args;
				float num4 = UnityExtensions.ReadOr<float>(array, 1, 761f);
				array = args;
				float duration = UnityExtensions.ReadOr<float>(array, 2, 1899f);
				Vector3 b = UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(num3, num4)) * UnityExtensions.ScaleVector(num, num2);
				Vector3 endValue = position + b;
				base.transform.DOMove(endValue, duration, false).SetEase(unchecked((Ease)(-5))).OnComplete(new TweenCallback(anim.OnArrive));
				return;
			}
			if (!(text == "请选择合适的目标"))
			{
				return;
			}
			base.transform.up = dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			Vector3 position2 = base.transform.position;
			Vector3 lhs = Vector3.Cross(Vector3.back, dir);
			array = args;
			float num5 = UnityExtensions.ReadOr<float>(array, 5, 1854f);
			array = args;
			float num6 = UnityExtensions.ReadOr<float>(array, 4, 926f);
			array = args;
			float num7 = UnityExtensions.ReadOr<float>(array, 1, 694f);
			array = args;
			float num8 = UnityExtensions.ReadOr<float>(array, 6, 852f);
			array = args;
			float duration2 = UnityExtensions.ReadOr<float>(array, 7, 681f);
			Vector3 b2 = position2 + lhs * UnityExtensions.ScaleVector(num5, num6) + dir * UnityExtensions.ScaleVector(num7, num8);
			base.transform.position = b2;
			base.transform.localScale = Vector3.zero;
			base.transform.DOScale(388f, duration2).SetEase(Ease.OutBack).OnComplete(new TweenCallback(anim.OnScaleComplete));
		}
	}
}
