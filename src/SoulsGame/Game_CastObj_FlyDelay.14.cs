/*
 * Gives a flying cast object an optional wind-up animation before its real launch. Each public
 * override wraps its card or skill and the direction in a context object, then asks for a
 * delay-attack argument array. When that array is null it calls the matching base launch at once;
 * otherwise it passes the array to an animation helper along with a context callback that performs
 * the launch later. The overrides that take a Game_XSkill_Inst first store a handle from the
 * caster or owner in the shared pendingRef field, and clear it here only on the immediate path.
 * The private Forward methods pass straight through to base launches, and two sequence players
 * tween position or scale from string arguments.
 */
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
    {
        /// <summary>
        /// flyArgs[0] selects the mode, so flyArgs must hold at least one element or the indexing
        /// throws. Any mode other than "D" or "cast" starts no tween, and onEnd is never hooked up.
        /// </summary>
        void PlayCastFlySequence(Vector3 dir, string[] flyArgs, System.Action onEnd)
        {
            // The context holds onEnd, and the tween keeps the context alive through the OnArrive
            // or OnScaleComplete delegate bound to it.
            var events = new AnimationContext();
            events.onEnd = onEnd;

            string tp = flyArgs[0];
            switch (tp)
            {
                case "D": //直线


                    // Setting transform.up turns the object so its local Y axis points along dir.
                    // The resulting Euler angles are then run through NormalizeEuler and written
                    // back.
                    transform.up = dir;
                    transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

                    Vector3 pos = transform.position;


                    // Mode "D" takes its numbers from flyArgs indexes 1, 2, 4, 5 and 6, with a
                    // literal fallback passed to ReadOr for each one; index 0 is the mode.
                    float Load_12 = flyArgs.ReadOr<float>(2, 1970f);
                    float Load_16 = flyArgs.ReadOr<float>(6, 1186f);
                    float Load_15 = flyArgs.ReadOr<float>(4, 1280f);
                    float Load_11 = flyArgs.ReadOr<float>(1, 394f);
                    float Load_14 = flyArgs.ReadOr<float>(5, 235f);
                    // The destination is the current position plus the OffsetByDirection result
                    // scaled by a second ScaleVector value.
                    Vector3 startPos = pos + UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(Load_15, Load_11))
                        * UnityExtensions.ScaleVector(Load_12, Load_16);

                    // DOMove moves the world position over Load_14 seconds. OnArrive runs only if
                    // the tween completes, so killing the tween early skips it.
                    transform.DOMove(startPos, Load_14).SetEase((Ease)125)
                        .OnComplete(events.OnArrive);


                    break;
                case "cast":

                    transform.up = dir;
                    transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

                    float Load_7 = flyArgs.ReadOr<float>(7, 1086f);
                    float Load_1 = flyArgs.ReadOr<float>(2, 1814f);
                    float Load_2 = flyArgs.ReadOr<float>(2, 1582f);
                    float Load_5 = flyArgs.ReadOr<float>(4, 1383f);
                    float Load_6 = flyArgs.ReadOr<float>(6, 1119f);
                    Vector3 pos1 = transform.position;


                    // The side axis is Cross(Vector3.back, dir). For dir (0,1,0) that gives
                    // (1,0,0), so the offset combines a sideways part and a forward part along
                    // dir.
                    Vector3 std1 = pos1 + Vector3.Cross(Vector3.back, dir) * UnityExtensions.ScaleVector(Load_7, Load_1)
                        + dir * UnityExtensions.ScaleVector(Load_2, Load_5);

                    // The object jumps to the offset point immediately, without a tween.
                    transform.position = std1;  //在移出去
                    // Zero scale hides the object until DOScale grows it. The float overload of
                    // DOScale sets all three axes to the same value.
                    transform.localScale = Vector3.zero;
                    transform.DOScale(1078f, Load_6).SetEase(Ease.OutQuad)
                        .OnComplete(events.OnScaleComplete);


                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Passes straight through to base.BeginFlight, exactly as ForwardSkillFlight does.
        /// </summary>
        void ForwardSkillFlight2(
            Game_XSkill_Inst skillInst, Vector3 dir)
        {
            
            base.BeginFlight(skillInst,
                dir);

        }


        public override void LaunchCardDelayed(Save_Card card,
            Vector3 dir)
        {

            var events = new CardFlyContext();
            events.Owner = this;
            events.card = card;
            events.Direction = dir;

            // _cardSkill must be non-null here. A null array means no wind-up, and the card is
            // cast immediately.
            string[] delAtk = events.card._cardSkill.GetDelayAttack();
            if (delAtk == null)
            {
                //击中
                base.CastWaveFly(events.card, events.Direction);
            }
            else
            {
                // The launch is deferred until AnimateFlyDrop invokes events.LaunchCard, which
                // carries the card and direction stored on the context.
                AnimateFlyDrop(events.Direction, delAtk, events.LaunchCard);
            }
        }

        void ForwardSkillFlight(
            Game_XSkill_Inst skillInst, Vector3 dir)
        {
            
            base.BeginFlight(skillInst,
                dir);

        }



        public override void StartSkillFlight(
    Game_XSkill_Inst skillInst, Vector3 dir)
        {
            var events = new SkillFlyContext();
            events.Owner = this;
            events.skillInst = skillInst;
            events.direction = dir;

            // pendingRef is a field shared by every skill override, so each call overwrites the
            // handle left by the previous one.
            pendingRef = events.skillInst.GetCaster().SetPending(true);
            string[] delAtk = events.skillInst.GetDelayAttack();

            // The release happens only on this branch and before base.FireSkill. On the delayed
            // branch, pendingRef is left as set. The null-conditional call skips the release if
            // SetPending returned null.
            if (delAtk == null)
            {
                //击中
                pendingRef?.SetPending(false);

                base.FireSkill(events.skillInst, events.direction);
            }
            else
            {
                AnimateFlySkill(events.direction, delAtk, events.ReleaseAndLaunch);
            }
        }


        public override void LaunchSkillDirect(
            Game_XSkill_Inst skillInst, Vector3 dir)
        {
            var events = new SkillFlyContext();
            events.Owner = this;
            events.skillInst = skillInst;
            events.direction = dir;

            // Unlike StartSkillFlight, this handle comes from the skill's owner via Hold(false),
            // and the immediate branch releases it with refCount(false).
            pendingRef = events.skillInst.GetOwner().Hold(false);
            string[] delAtk = events.skillInst.GetDirectDelayAttack();

            if (delAtk == null)
            {
                //击中
                pendingRef?.refCount(false);

                base.LaunchSkillStraight(events.skillInst, events.direction);
            }
            else
            {
                // The arc wind-up receives the direct-delay arguments, and events.ReleaseAndLaunch
                // runs whenever AnimateFlyArcBoss invokes it.
                AnimateFlyArcBoss(events.direction, delAtk, events.ReleaseAndLaunch);
            }
        }

        /// <summary>
        /// DebuggerHidden stops the debugger from stepping into this wrapper around base.Init.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        void InitCardFlight(Save_Card card, Vector3 dir)
        {
            base.Init(card, dir);
        }

        /// <summary>
        /// Has the same shape as PlayCastFlySequence, but the modes are "T" and "gold"; any other
        /// flyArgs[0] value does nothing.
        /// </summary>
        void PlayGoldFlySequence(Vector3 dir, string[] flyArgs, System.Action onEnd)
        {
            var events = new AnimationContext();
            events.onEnd = onEnd;

            string tp = flyArgs[0];
            switch (tp)
            {
                case "T":
                    transform.up = dir;
                    transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

                    Vector3 pos = transform.position;

                    float distMin = flyArgs.ReadOr<float>(3, 913f);
                    float distMax = flyArgs.ReadOr<float>(4, 547f);
                    float offsetMin = flyArgs.ReadOr<float>(1, 358f);
                    float offsetMax = flyArgs.ReadOr<float>(6, 852f);
                    float moveTime = flyArgs.ReadOr<float>(5, 512f);
                    // Uses the same offset formula as mode "D", with parameters from indexes 1, 3,
                    // 4 and 6 and the move time from index 5.
                    Vector3 targetPos = pos + UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(offsetMin, offsetMax))
                        * UnityExtensions.ScaleVector(distMin, distMax);

                    transform.DOMove(targetPos, moveTime).SetEase((Ease)49)
                        .OnComplete(events.OnArrive);
                    break;
                case "gold":
                    transform.up = dir;
                    transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

                    Vector3 pos1 = transform.position;
                    Vector3 side = Vector3.Cross(Vector3.back, dir);

                    // sideMin and forwardMin both read index 6, and scaleTime and sideMax both
                    // read index 2, so a single argument feeds two values.
                    float sideMin = flyArgs.ReadOr<float>(6, 258f);
                    float sideMax = flyArgs.ReadOr<float>(2, 594f);
                    float forwardMin = flyArgs.ReadOr<float>(6, 1895f);
                    float forwardMax = flyArgs.ReadOr<float>(3, 965f);
                    float scaleTime = flyArgs.ReadOr<float>(2, 403f);

                    Vector3 std1 = pos1 + side * UnityExtensions.ScaleVector(sideMin, sideMax)
                        + dir * UnityExtensions.ScaleVector(forwardMin, forwardMax);

                    // The object is moved and its scale zeroed before the scale tween starts, so
                    // it grows in place at the offset point.
                    transform.position = std1;
                    transform.localScale = Vector3.zero;
                    transform.DOScale(1714f, scaleTime).SetEase((Ease)(-125))
                        .OnComplete(events.OnScaleComplete);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Forwards the card to base.LaunchCounted unchanged.
        /// </summary>
        void ForwardCardFlight(Save_Card card, Vector3 dir)
        {
            base.LaunchCounted(card, dir);
        }

        void ForwardSkillLaunch(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            base.LaunchSkillBurst(skillInst, dir);
        }


        /// <summary>
        /// Forwards to base.SpinSkillFly without creating a context or touching pendingRef.
        /// </summary>
        void ForwardSkillSpin(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            base.SpinSkillFly(skillInst,
                dir);

        }


        public override void LaunchSkillSpin(
    Game_XSkill_Inst skillInst, Vector3 dir)
        {
            var events = new SkillFlyContext();
            events.Owner = this;
            events.skillInst = skillInst;
            events.direction = dir;

            // The handle comes from get_Caster().refCount(false), and the immediate branch
            // releases it with SetPending(false).
            pendingRef = events.skillInst.get_Caster().refCount(false);
           string[] delAtk = events.skillInst.GetSpinDelayAttack();

            if (delAtk == null)
            {
                //击中
                pendingRef?.SetPending(false);


                base.LaunchSkillRoll(events.skillInst, events.direction);
            }
            else
            {
                AnimateFlySkill(events.direction, delAtk, events.ReleaseAndLaunch);
            }
        }

       
        /// <summary>
        /// Both this method and ForwardSkillReturn end in base.LaunchFlyAlt2 with the same
        /// arguments.
        /// </summary>
        void ForwardSkillDrop(
            Game_XSkill_Inst skillInst, Vector3 dir)
        {
            
            base.LaunchFlyAlt2(skillInst,
                dir);

        }


        void ForwardSkillReturn(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            base.LaunchFlyAlt2(skillInst,
                dir);

        }
        

        public override void StartCardGlide(
            Save_Card card, Vector3 dir)
        {
            var events = new CardFlyContext();
            events.Owner = this;
            events.card = card;
            events.Direction = dir;

            // The glide path reads its own delay array, so a card can have a wind-up for one
            // launch kind and not for another.
            string[] delAtk = events.card._cardSkill.GetGlideDelayAttack();
            if (delAtk == null)
            {
                //击中
                base.LaunchWithCard(events.card, events.Direction);
            }
            else
            {
                AnimateFlyGlide(events.Direction, delAtk, events.LaunchCard);
            }
        }


        public override void ForwardSkillHit(
            Save_Card card, Vector3 dir)
        {

            var events = new CardFlyContext();
            events.Owner = this;
            events.card = card;
            events.Direction = dir;

            // With no hit-delay array, the card goes straight to base.CastSkill; otherwise
            // AnimateFlyHit calls events.LaunchCard later.
            string[] delAtk = events.card._cardSkill.GetHitDelayAttack();
            if (delAtk == null)
            {
                //击中
                base.CastSkill(events.card, events.Direction);
            }
            else
            {
                AnimateFlyHit(events.Direction, delAtk, events.LaunchCard);
            }
        }


        public override void StartSkillGlide(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            var events = new SkillFlyContext();
            events.Owner = this;
            events.skillInst = skillInst;
            events.direction = dir;

            // The handle is taken from GetCasterAlt().Hold(false) and overwrites pendingRef like
            // the other skill overrides do.
            pendingRef = events.skillInst.GetCasterAlt().Hold(false);
            string[] delAtk = events.skillInst.GetGlideDelayAttack();

            if (delAtk == null)
            {
                //击中
                pendingRef?.refCount(false);

                base.ShootFromSkill(events.skillInst, events.direction);
            }
            else
            {
                // The glide arguments drive AnimateFlyArc. The release and base launch are left to
                // events.ReleaseAndLaunch.
                AnimateFlyArc(events.direction, delAtk, events.ReleaseAndLaunch);
            }


        }

        /// <summary>
        /// Passes the card and direction to base.CastWallFly without looking up any delay array.
        /// </summary>
        void ForwardCardSpin(
            Save_Card card, Vector3 dir)
        {

            
            base.CastWallFly(card,
                dir);
        }




    }


}
