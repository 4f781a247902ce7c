/*
 * Delays the flight of skills and cards by playing a setup tween before the base class's normal
 * launch. Each Cast or Launch override packs its inputs into a context object and asks the skill
 * or card for an argument list. With no list it calls the Game_CastObj_Fly launch at once; with
 * one it plays a tween and passes a context method as the completion callback. The skill overrides
 * also keep a reference handle in the shared pendingRef field. PlayPathTween and PlayArcTween pick
 * a motion from args[0] and report back through an AnimationContext.
 */
using UnityEngine;
using System;
using Sirenix.OdinInspector;
using DG.Tweening;
namespace SoulsGame
{
    public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
    {
        /// <summary>
        /// Calls the Game_CastObj_Fly implementation non-virtually, so any override of
        /// FlyCardDirect in this class is skipped.
        /// </summary>
        void ForwardCardFlyDirect(Save_Card card,Vector3 dir)
        {
            base.FlyCardDirect(card,dir);
        }
        /// <summary>
        /// The context keeps the skill and direction alive until the tween's completion callback
        /// runs, because the tween ends after this method returns.
        /// </summary>
        public override void CastExFly(Game_XSkill_Inst skill,Vector3 dir)
        {
            var ctx = new SkillFlyContext();
            ctx.Owner = this;
            ctx.skillInst = skill;
            ctx.direction = dir;

            // pendingRef is a field, so it holds the handle from the latest cast and is replaced
            // by each cast.
            pendingRef = ctx.skillInst.rCaster.GetRefHandle(false);
            var args = ctx.skillInst.GetExDataList();
            if (args == null)
            {
                // With no extra data there is no tween to wait for, so the handle is released here
                // before the immediate launch.
                pendingRef?.refCount(true);
                base.FlySkill(ctx.skillInst, ctx.direction);
            }
            else
            {
                // The launch is deferred to ctx.ReleaseAndLaunch, which receives the same context
                // and runs when the tween completes.
                PlayExTween(ctx.direction, args, ctx.ReleaseAndLaunch);
            }
        }

        public override void CastDefFly(Game_XSkill_Inst skill,Vector3 dir)
        {
            var ctx = new SkillFlyContext();
            ctx.Owner = this;
            ctx.skillInst = skill;
            ctx.direction = dir;

            // This path gets its handle through GetCaster() rather than the rCaster field used by
            // CastExFly, and its arguments from ConfigTags().
            pendingRef = ctx.skillInst.GetCaster().GetRefHandle(false);
            var args = ctx.skillInst.ConfigTags();
            if (args == null)
            {
                pendingRef?.refCount(true);
                base.FlySkillConfig(ctx.skillInst, ctx.direction);
            }
            else
            {
                PlayConfigTween(ctx.direction, args, ctx.ReleaseAndLaunch);
            }
        }
        void ForwardSkillFly(Game_XSkill_Inst skill,Vector3 dir)
        {
            base.FlySkill(skill, dir);
        }

        public override void CastTagFly(Game_XSkill_Inst skill,Vector3 dir)
        {
            var ctx = new SkillFlyContext();
            ctx.Owner = this;
            ctx.skillInst = skill;
            ctx.direction = dir;

            // Unlike the other skill casts, this handle comes from the skill's target, and the
            // same ToggleRef(false) call is repeated on the handle when no tween is needed.
            pendingRef = ctx.skillInst.GetTarget().ToggleRef(false);
            var args = ctx.skillInst.TagList();
            if (args == null)
            {
                pendingRef?.ToggleRef(false);
                base.FireSkill(ctx.skillInst, ctx.direction);
            }
            else
            {
                PlayCardEffect(ctx.direction, args, ctx.ReleaseAndLaunch);
            }
        }
        public override void CastGroundFly(Game_XSkill_Inst skill,Vector3 dir)
        {
            var ctx = new SkillFlyContext();
            ctx.Owner = this;
            ctx.skillInst = skill;
            ctx.direction = dir;

            // Here ToggleRef is called with true, both when the handle is taken and again on the
            // immediate path.
            pendingRef = ctx.skillInst.rCaster.ToggleRef(true);
            var args = ctx.skillInst.GetFlyParams();
            if (args == null)
            {
                pendingRef?.ToggleRef(true);
                base.BeginFlight(ctx.skillInst, ctx.direction);
            }
            else
            {
                PlayBlankCueTween(ctx.direction, args, ctx.ReleaseAndLaunch);
            }
        }
        /// <summary>
        /// Launches through the base LaunchFromSkillFx, bypassing any override in this class.
        /// </summary>
        void ForwardSkillFlyGrounded(Game_XSkill_Inst skill,Vector3 dir)
        {
            base.LaunchFromSkillFx(skill, dir);
        }
        /// <summary>
        /// Card launches take no reference handle; only the card's _cardSkill decides whether a
        /// tween comes first.
        /// </summary>
        public override void LaunchCard(Save_Card card,Vector3 dir)
        {
            var ctx = new CardFlyContext();
            ctx.Owner = this;
            ctx.card = card;
            ctx.Direction = dir;

            var args = ctx.card._cardSkill.GetLaunchArgs();
            if (args == null)
            {
                base.FlyCard(ctx.card, ctx.Direction);
            }
            else
            {
                // ctx.LaunchCard runs after the tween with the card and direction stored above.
                PlayCardTween(ctx.Direction, args, ctx.LaunchCard);
            }
        }
        /// <summary>
        /// args[0] selects the motion. An empty args array throws on that read, and a mode matching
        /// neither branch starts no tween, so onEnd is never passed on.
        /// </summary>
        void PlayPathTween(Vector3 dir, string[] args,Action onEnd)
        {
            var ctx = new AnimationContext();
            ctx.onEnd = onEnd;
            var mode = args[0];
            if (mode == "11")
            {
                // Rotates the object so its local up axis points along dir before the angles are
                // normalized through CardDraw.
                transform.up = dir;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                var startPos = transform.position;
                // Each ReadOr call takes an index into args and a literal float. Several calls
                // share an index, so those values come from the same entry.
                var scaleMin = UnityExtensions.ReadOr<float>(args, 6, 751f);
                var scaleMax = UnityExtensions.ReadOr<float>(args, 4, 1137f);
                var offsetMin = UnityExtensions.ReadOr<float>(args, 6, 1945f);
                var offsetMax = UnityExtensions.ReadOr<float>(args, 3, 1848f);
                var duration = UnityExtensions.ReadOr<float>(args, 3, 1639f);
                // The target is the start position plus OffsetByDirection's result for dir, scaled
                // by the ScaleVector value from the min/max pair.
                Vector3 target = startPos + UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(offsetMin, offsetMax)) * UnityExtensions.ScaleVector(scaleMin, scaleMax);
                // The third DOMove argument turns on DOTween snapping, which rounds positions to
                // whole numbers; OnArrive fires at the end.
                transform.DOMove(target, duration, true).SetEase((Ease)123).OnComplete(ctx.OnArrive);
            }
            else if (mode == "{0}_{1}")
            {
                transform.up = dir;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                var startPos = transform.position;
                // Crossing Vector3.back with dir gives a sideways vector at right angles to dir.
                // For dir (0,1,0), Cross((0,0,-1),(0,1,0)) is (1,0,0).
                Vector3 side = Vector3.Cross(Vector3.back, dir);
                var sideMin = UnityExtensions.ReadOr<float>(args, 1, 901f);
                var sideMax = UnityExtensions.ReadOr<float>(args, 2, 539f);
                var forwardMin = UnityExtensions.ReadOr<float>(args, 5, 429f);
                var forwardMax = UnityExtensions.ReadOr<float>(args, 4, 1177f);
                var duration = UnityExtensions.ReadOr<float>(args, 5, 1589f);
                Vector3 target = startPos + side * UnityExtensions.ScaleVector(sideMin, sideMax) + dir * UnityExtensions.ScaleVector(forwardMin, forwardMax);
                // This mode jumps straight to the offset point and then grows from zero scale,
                // rather than moving there.
                transform.position = target;
                transform.localScale = Vector3.zero;
                // DOScale with one float scales all three axes to that value; OnScaleComplete runs
                // when it finishes.
                transform.DOScale(1770f, duration).SetEase((Ease)60).OnComplete(ctx.OnScaleComplete);
            }
        }
        /// <summary>
        /// Has the same two-branch structure as PlayPathTween, with different mode strings,
        /// argument indices, fallbacks and eases.
        /// </summary>
        void PlayArcTween(Vector3 dir, string[] args,Action onEnd)
        {
            var ctx = new AnimationContext();
            ctx.onEnd = onEnd;
            var mode = args[0];
            if (mode == "' - Upgraded from version ")
            {
                transform.up = dir;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                var startPos = transform.position;
                var scaleMin = UnityExtensions.ReadOr<float>(args, 4, 1695f);
                var scaleMax = UnityExtensions.ReadOr<float>(args, 6, 1000f);
                var offsetMin = UnityExtensions.ReadOr<float>(args, 4, 141f);
                var offsetMax = UnityExtensions.ReadOr<float>(args, 2, 985f);
                var duration = UnityExtensions.ReadOr<float>(args, 1, 127f);
                Vector3 target = startPos + UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(offsetMin, offsetMax)) * UnityExtensions.ScaleVector(scaleMin, scaleMax);
                transform.DOMove(target, duration, true).SetEase((Ease)66).OnComplete(ctx.OnArrive);
            }
            else if (mode == "ally")
            {
                transform.up = dir;
                transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
                var startPos = transform.position;
                // The side vector is built as in PlayPathTween, so a dir along +Y again gives a
                // side along +X.
                Vector3 side = Vector3.Cross(Vector3.back, dir);
                var sideMin = UnityExtensions.ReadOr<float>(args, 8, 851f);
                var sideMax = UnityExtensions.ReadOr<float>(args, 2, 1667f);
                var forwardMin = UnityExtensions.ReadOr<float>(args, 2, 389f);
                var forwardMax = UnityExtensions.ReadOr<float>(args, 3, 618f);
                var duration = UnityExtensions.ReadOr<float>(args, 7, 545f);
                Vector3 target = startPos + side * UnityExtensions.ScaleVector(sideMin, sideMax) + dir * UnityExtensions.ScaleVector(forwardMin, forwardMax);
                // The position is set before the scale is zeroed, so the object is placed
                // instantly and then appears by growing in.
                transform.position = target;
                transform.localScale = Vector3.zero;
                transform.DOScale(606f, duration).SetEase((Ease)(-80)).OnComplete(ctx.OnScaleComplete);
            }
        }
        public override void CastCardPath(Save_Card card,Vector3 dir)
        {
            var ctx = new CardFlyContext();
            ctx.Owner = this;
            ctx.card = card;
            ctx.Direction = dir;

            // Path arguments come from GetPathArgs, and the tween used is PlayRepeatCueTween
            // rather than PlayCardTween.
            var args = ctx.card._cardSkill.GetPathArgs();
            if (args == null)
            {
                base.FlyCardPath(ctx.card, ctx.Direction);
            }
            else
            {
                PlayRepeatCueTween(ctx.Direction, args, ctx.LaunchCard);
            }
        }

        public override void CastCardAbyss(Save_Card card,Vector3 dir)
        {
            var ctx = new CardFlyContext();
            ctx.Owner = this;
            ctx.card = card;
            ctx.Direction = dir;

            // With no abyss arguments the card goes straight to the base FlyAbyss; otherwise it
            // shares PlayCardTween with LaunchCard.
            var args = ctx.card._cardSkill.GetAbyssArgs();
            if (args == null)
            {
                base.FlyAbyss(ctx.card, ctx.Direction);
            }
            else
            {
                PlayCardTween(ctx.Direction, args, ctx.LaunchCard);
            }
        }
        /// <summary>
        /// Exposes the base FlySkillDelayed as a plain method with the skill and direction it
        /// needs.
        /// </summary>
        void ForwardSkillFlyDelayed(Game_XSkill_Inst skill,Vector3 dir)
        {
            base.FlySkillDelayed(skill, dir);
        }
        public override void LaunchWithCard(Save_Card card,Vector3 dir)
        {
            var ctx = new CardFlyContext();
            ctx.Owner = this;
            ctx.card = card;
            ctx.Direction = dir;

            // GetDirectArgs decides between the immediate base FlyCardDirect and a PlayDirectTween
            // that hands off to ctx.LaunchCard.
            var args = ctx.card._cardSkill.GetDirectArgs();
            if (args == null)
            {
                base.FlyCardDirect(ctx.card, ctx.Direction);
            }
            else
            {
                PlayDirectTween(ctx.Direction, args, ctx.LaunchCard);
            }
        }
    }
}
