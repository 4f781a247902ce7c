/*
 * Each public override delays a skill or card launch behind a tween. It packs the owner, the skill
 * instance or card, and the direction into a context object, then reads a string array of extra
 * data. When that array is null it calls a base-class launch at once. Otherwise it hands the array
 * and a context callback (ReleaseAndLaunch or LaunchCard) to an animation helper, which calls the
 * callback once the motion ends. Skill paths store a caster reference in pendingRef before
 * branching, so it is set up whichever way the method goes; card paths never touch pendingRef.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using DG.Tweening;
using System;


namespace SoulsGame
{
    public partial class Game_CastObj_FlyDelay : Game_CastObj_Fly
    {
        public override void BounceLaunch(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            // The context holds all launch inputs so the callback passed below can start the real
            // launch later with the same skill instance and direction.
            SkillFlyContext tem = new SkillFlyContext();
            tem.Owner = this;
            tem.skillInst = skillInst;
            tem.direction = dir;
            // pendingRef is filled before the null check, so the immediate-launch branch and the
            // delayed branch both see it.
            pendingRef = tem.skillInst.GetCaster2().AcquireRef(false);
            string[] keys = tem.skillInst.ConfigTags();
            if (keys == null)
            {
                // The null-conditional call skips this step when AcquireRef returned null, and the
                // base launch still runs.
                pendingRef?.refCount(false);
                base.Launch(tem.skillInst, tem.direction);
                return;
            }

            // Nothing is launched here; launching happens only when PlayBounceFly invokes
            // ReleaseAndLaunch.
            PlayBounceFly(tem.direction, keys, tem.ReleaseAndLaunch);
        }

        /// <summary>
        /// Exposes a base-class implementation through a private member, since the override cannot
        /// reach it otherwise.
        /// </summary>
        private void ForwardSkillFlight(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            base.LaunchFlyAlt(skillInst, dir);
        }

        public override void CastWaveDelayed(Save_Card card, Vector3 dir)
        {
            CardFlyContext tem = new CardFlyContext();
            tem.Owner = this;
            tem.card = card;
            tem.Direction = dir;
            // Card paths read their extra data from the card's _cardSkill. A null array means no
            // animation is configured, so the card launches immediately.
            string[] keys = tem.card._cardSkill.rExData;
            if (keys == null)
            {
                base.CastWaveFly(tem.card, tem.Direction);
                return;
            }

            // LaunchCard is passed as the completion callback, so the card launches only after
            // RunFlyTween finishes.
            RunFlyTween(tem.Direction, keys, tem.LaunchCard);
        }

        public override void FireCardFlight(Save_Card card, Vector3 dir)
        {
            CardFlyContext tem = new CardFlyContext();
            tem.Owner = this;
            tem.card = card;
            tem.Direction = dir;
            // Same pattern as CastWaveDelayed, but using the arc extra data and AnimateFlyArcBoss.
            string[] keys = tem.card._cardSkill.GetArcExData();
            if (keys == null)
            {
                base.StartCardCast(tem.card, tem.Direction);
                return;
            }

            AnimateFlyArcBoss(tem.Direction, keys, tem.LaunchCard);
        }

        private void ForwardLaunchFromCard2(Save_Card card, Vector3 dir)
        {
            base.LaunchFromCard2(card, dir);
        }

        /// <summary>
        /// args[1] chooses the animation, so args must hold at least two entries. Each tuning value
        /// comes from ReadOr, which takes an index into args and a fallback constant. For any other
        /// key no tween starts and onEnd stored in the context is never reached.
        /// </summary>
        private void PlayDelayedFly(Vector3 dir, string[] args, Action onEnd)
        {
            AnimationContext tem = new AnimationContext();
            tem.onEnd = onEnd;
            var key = args[1];
            switch (key)
            {
                case "json无法解析 ":
                    // Setting transform.up points the object's local up axis along dir. The Euler
                    // angles are then passed through NormalizeEuler before motion starts.
                    base.transform.up = dir;
                    base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
                    Vector3 start = base.transform.position;
                    float scaleMin = UnityExtensions.ReadOr<float>(args, 8, 1152f);
                    float scaleMax = UnityExtensions.ReadOr<float>(args, 3, 715f);
                    float sideMin = UnityExtensions.ReadOr<float>(args, 8, 1227f);
                    float sideMax = UnityExtensions.ReadOr<float>(args, 1, 1731f);
                    float dist = UnityExtensions.ReadOr<float>(args, 7, 1864f);
                    // The end point is the start position plus an offset built from dir and the
                    // side values, multiplied by the scale range result.
                    Vector3 se = start + UnityExtensions.OffsetByDirection(dir, UnityExtensions.ScaleVector(sideMin, sideMax)) * UnityExtensions.ScaleVector(scaleMin, scaleMax);
                    // DOTween's third DOMove argument turns on snapping to whole values. The value
                    // read into dist is passed as the tween duration, and the move eases out along
                    // a circular curve before OnArrive fires.
                    base.transform.DOMove(se, dist, true).SetEase(Ease.OutCirc).OnComplete(tem.OnArrive);
                    break;
                case "isReady":
                    base.transform.up = dir;
                    base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
                    Vector3 origin = base.transform.position;
                    // The cross product with Vector3.back gives a vector perpendicular to dir in
                    // the XY plane. For dir = (0,1,0) it is (1,0,0).
                    Vector3 side = Vector3.Cross(Vector3.back, dir);
                    float sideFrom = UnityExtensions.ReadOr<float>(args, 0, 567f);
                    float sideTo = UnityExtensions.ReadOr<float>(args, 4, 29f);
                    float forwardFrom = UnityExtensions.ReadOr<float>(args, 7, 1780f);
                    float forwardTo = UnityExtensions.ReadOr<float>(args, 8, 1640f);
                    float duration = UnityExtensions.ReadOr<float>(args, 2, 8f);
                    Vector3 target = origin + side * UnityExtensions.ScaleVector(sideFrom, sideTo) + dir * UnityExtensions.ScaleVector(forwardFrom, forwardTo);
                    // The object jumps straight to the offset point with no movement tween.
                    base.transform.position = target;
                    // Zero scale hides the object until the DOScale below grows it to a uniform 62
                    // over duration, then OnScaleComplete runs.
                    base.transform.localScale = Vector3.zero;
                    base.transform.DOScale(62f, duration).SetEase(Ease.InExpo).OnComplete(tem.OnScaleComplete);
                    break;
            }
        }

        public override void CastSkillDelayed(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            SkillFlyContext tem = new SkillFlyContext();
            tem.Owner = this;
            tem.skillInst = skillInst;
            tem.direction = dir;
            // This skill path takes its reference from Caster() and reads GetExDataList instead of
            // ConfigTags.
            pendingRef = tem.skillInst.Caster().AcquireRef(false);
            string[] keys = tem.skillInst.GetExDataList();
            if (keys == null)
            {
                // In the immediate branch this path calls HoldRef(false) on the stored reference
                // before CastSkillDirect.
                pendingRef?.HoldRef(false);
                base.CastSkillDirect(tem.skillInst, tem.direction);
                return;
            }

            PlayBounceFly(tem.direction, keys, tem.ReleaseAndLaunch);
        }

        public override void LaunchCardDelayed(Save_Card card, Vector3 dir)
        {
            CardFlyContext tem = new CardFlyContext();
            tem.Owner = this;
            tem.card = card;
            tem.Direction = dir;
            // Uses the launch extra data. Null falls back to LaunchFromCard, otherwise PlayCardFly
            // runs and LaunchCard fires at its end.
            string[] keys = tem.card._cardSkill.GetLaunchExData();
            if (keys == null)
            {
                base.LaunchFromCard(tem.card, tem.Direction);
                return;
            }

            PlayCardFly(tem.Direction, keys, tem.LaunchCard);
        }

        private void ForwardFlyTagged(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            base.BeginCardFlyTagged(skillInst, dir);
        }

        public override void ShootFromSkill(Save_Card card, Vector3 dir)
        {
            CardFlyContext tem = new CardFlyContext();
            tem.Owner = this;
            tem.card = card;
            tem.Direction = dir;
            // A null effect array sends the card through ApplyAltFlyCast. Otherwise PlayFlyEffect
            // defers the launch to LaunchCard.
            string[] keys = tem.card._cardSkill.GetEffectExData();
            if (keys == null)
            {
                base.ApplyAltFlyCast(tem.card, tem.Direction);
                return;
            }

            PlayFlyEffect(tem.Direction, keys, tem.LaunchCard);
        }

        public override void FireArcDelayed(Save_Card card, Vector3 dir)
        {
            CardFlyContext tem = new CardFlyContext();
            tem.Owner = this;
            tem.card = card;
            tem.Direction = dir;
            // The self-arc data decides between FireCardDirect now and FlyArcToSelf followed by
            // LaunchCard.
            string[] keys = tem.card._cardSkill.GetSelfArcExData();
            if (keys == null)
            {
                base.FireCardDirect(tem.card, tem.Direction);
                return;
            }

            FlyArcToSelf(tem.Direction, keys, tem.LaunchCard);
        }

        private void ForwardFinishSkillCast(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            base.FinishSkillCast(skillInst, dir);
        }

        public override void CastCardFly(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            SkillFlyContext tem = new SkillFlyContext();
            tem.Owner = this;
            tem.skillInst = skillInst;
            tem.direction = dir;
            pendingRef = tem.skillInst.GetCaster2().AcquireRef(false);
            string[] keys = tem.skillInst.GetExDataList();
            if (keys == null)
            {
                pendingRef?.refCount(false);
                base.CastSkillRate(tem.skillInst, tem.direction);
                return;
            }

            // Unlike the other skill paths, the delayed branch here uses PlayFireRateEffect.
            PlayFireRateEffect(tem.direction, keys, tem.ReleaseAndLaunch);
        }

        public override void CastDefDelayed(Save_Card card, Vector3 dir)
        {
            CardFlyContext tem = new CardFlyContext();
            tem.Owner = this;
            tem.card = card;
            tem.Direction = dir;
            // Null defence extra data goes straight to CastDefFly. Otherwise PlayDefFly runs and
            // LaunchCard fires when it ends.
            string[] keys = tem.card._cardSkill.GetDefExData();
            if (keys == null)
            {
                base.CastDefFly(tem.card, tem.Direction);
                return;
            }

            PlayDefFly(tem.Direction, keys, tem.LaunchCard);
        }

        private void ForwardLaunch(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            base.Launch(skillInst, dir);
        }

        private void ForwardFlyFromSkillAlt(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            base.FlyFromSkillAlt(skillInst, dir);
        }

        private void ForwardFlyUp(Save_Card card, Vector3 dir)
        {
            base.FlyUp(card, dir);
        }

        private void ForwardEndSkillFly(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            base.EndSkillFly(skillInst, dir);
        }

        private void ForwardFireCardDirect(Save_Card card, Vector3 dir)
        {
            base.FireCardDirect(card, dir);
        }

        public override void ReleaseSkillFly(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            SkillFlyContext tem = new SkillFlyContext();
            tem.Owner = this;
            tem.skillInst = skillInst;
            tem.direction = dir;
            // The reference here comes from rCaster.HoldRef, and the null branch below passes true
            // rather than false before DropSkillFly.
            pendingRef = tem.skillInst.rCaster.HoldRef(false);
            string[] keys = tem.skillInst.ConfigTags();
            if (keys == null)
            {
                pendingRef?.HoldRef(true);
                base.DropSkillFly(tem.skillInst, tem.direction);
                return;
            }

            PlaySkillFly(tem.direction, keys, tem.ReleaseAndLaunch);
        }

        private void ForwardLaunch2(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            base.Launch(skillInst, dir);
        }

        public override void LaunchCounted(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            SkillFlyContext tem = new SkillFlyContext();
            tem.Owner = this;
            tem.skillInst = skillInst;
            tem.direction = dir;
            // The reference comes from GetOwnerCaster().HoldRef, and extra data from TagList. The
            // null branch calls AcquireRef(false) on it before FinishSkillCast.
            pendingRef = tem.skillInst.GetOwnerCaster().HoldRef(false);
            string[] keys = tem.skillInst.TagList();
            if (keys == null)
            {
                pendingRef?.AcquireRef(false);
                base.FinishSkillCast(tem.skillInst, tem.direction);
                return;
            }

            // Shares PlaySkillFly with ReleaseSkillFly, so both delayed branches play the same
            // flight before ReleaseAndLaunch.
            PlaySkillFly(tem.direction, keys, tem.ReleaseAndLaunch);
        }
    }
}
