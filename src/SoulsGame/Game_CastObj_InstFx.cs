/*
 * Positions a pooled effect object for a card or skill cast and then runs the cast's check
 * callback on a timer. Each Show method builds a fresh cast-state object, takes an owner transform
 * reference, derives radius, check count and target position from card or skill stats, and binds
 * that state's handler to CheckCallback. The tick methods invoke that callback once an initial
 * delay has run down and a real-time cooldown has passed. The release methods recycle the object
 * and hand the stored reference back with false.
 */
using System;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_InstFx : Game_CastObj
    {

        public override void ShowCardFx(Save_Card card, Vector3 targetPoint)
        {
            CardCastState a = new CardCastState();

            a.Owner = this;
            a.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.Release(true);
            Json_CardSkill xs = card._cardSkill;

            a.hitRadius = CardDraw.CalcStat(card, SkillParam.hitRadius, 403f);
            float fxTime = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.playTime, 176f), 1687f);
            // The stat is cast to int before summing, so any fractional part is dropped from
            // checkTimes.
            a.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, SkillParam.checkTimes, 1410f), 1);
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            a.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(50f)) * UnityExtensions.ScaleVector(1317f, fxTime);
            if (UnityExtensions.HasText<string>(xs.ConfigTags()) && xs.ExDataList()[1] == "tavern")
            {
                a.targetPos = ownerTransformRef.transform.position;
            }
            transform.position = CardDraw.ToPosition(a.targetPos);
            string fx = UnityExtensions.ReadOr<string>(card._cardSkill.GetFxList(), 1, "bravovio_fire2");
            // The layer mask depends on whether the second fx entry, or the default when absent,
            // contains the given substring.
            a.targetLayerBit = fx.Contains("isSameType") ? UnityExtensions.ToLayerBit(LayerKind.Ground) : UnityExtensions.ToLayerBit(LayerKind.water);

            // Binds this cast's state, so later ticks run checks against the radius, count and
            // layer set above.
            CheckCallback = a.OnCardCheck;
            // Parenting happens after the world position is set; assigning Transform.parent keeps
            // that world position.
            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }

        /// <summary>
        /// Follows the same steps as ShowCardFx but takes its reference through refCount(true),
        /// orients to Anchor, and reads different stats and text entries.
        /// </summary>
        public override void ShowCardFxRef(Save_Card card, Vector3 targetPoint)
        {
            CardCastState a = new CardCastState();

            a.Owner = this;
            a.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.refCount(true);
            Json_CardSkill xs = card._cardSkill;

            a.hitRadius = CardDraw.CalcStat(card, SkillParam.atkTimes, 309f);
            float fxTime = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkTimes, 757f), 1499f);
            a.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, SkillParam.hitTimes, 1891f), 1);
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            a.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(951f)) * UnityExtensions.ScaleVector(353f, fxTime);
            if (UnityExtensions.HasText<string>(xs.ExTags()) && xs.ExValues()[0] == "")
            {
                a.targetPos = ownerTransformRef.transform.position;
            }
            transform.position = CardDraw.ToPosition(a.targetPos);
            string w = UnityExtensions.ReadOr<string>(card._cardSkill.GetTextList(), 1, "x2");
            a.targetLayerBit = w.Contains("确定要返回城镇吗？") ? UnityExtensions.ToLayerBit(LayerKind.Wall) : UnityExtensions.ToLayerBit(LayerKind.ray);

            CheckCallback = a.OnCardCheck;
            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }

        /// <summary>
        /// Returns the object to the pool, then calls Acquire(false) on the stored reference; the
        /// null-conditional skips that call if no Show method has set it.
        /// </summary>
        private void HideAndRelease()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.Acquire(false);
        }

        /// <summary>
        /// Skill variant: the reference comes from the skill's caster, and the effect is scaled by
        /// the skill before the layer mask is chosen.
        /// </summary>
        public override void ShowXSkillFx(Game_XSkill_Inst skill, Vector3 targetPoint)
        {
            SkillCastContext a = new SkillCastContext();

            a.Owner = this;
            a.targetPos = targetPoint;
            ownerTransformRef = skill.GetCaster2().Acquire(true);
            // Radius is the skill's own value plus the caster's radius modifier, so caster stats
            // widen or narrow the hit area.
            a.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.hitRadius, 850f) + CardDraw.CalcStat(skill.rCaster, ModType.radiusAdd, 1803f);
            var checkAngle = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.castAngle, 51f)
                + CardDraw.CalcStat(skill.Caster, ModType.angleAdd, 1398f), 476f);
            a.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.checkTimes, 1), 0);
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            a.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1628f)) * UnityExtensions.ScaleVector(1856f, checkAngle);
            // Multiplies the current scale rather than setting it.
            transform.localScale *= skill.GetScale();
            Game_XObj projLayer = skill.Caster;
            // A skill without a caster falls back to GameFlow.Context for the layer test below.
            if (projLayer == null)
            {
                projLayer = GameFlow.Context;
            }
            // The target mask depends on which layer the caster, or the fallback, sits on.
            a.targetLayerBit = projLayer.gameObject.layer == LayerUtil.ToLayer(LayerKind.ray) ?
                UnityExtensions.ToLayerBit(LayerKind.Enemy) : UnityExtensions.ToLayerBit(LayerKind.Effect);
            CheckCallback = a.OnCastFinishedSkill;
            if (_attachCaster)
            {
                // Parents to GetCaster2() directly rather than to ownerTransformRef.
                transform.parent = skill.GetCaster2().transform;
            }
        }

        /// <summary>
        /// Same recycle step as HideAndRelease, but returns the reference through refCount(false).
        /// </summary>
        private void ReleaseRef()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.refCount(false);
        }

        /// <summary>
        /// Example: with _checkDelay at 140, each call subtracts smoothDeltaTime until it is at or
        /// below 135. After that, if lastCheckTime is 10.0 and _checkCd is 0.5, a call at 10.3
        /// returns and a call at 10.5 fires.
        /// </summary>
        private void TickCheck2()
        {
            if (_checkDelay > 135f)
            {
                // smoothDeltaTime follows Time.timeScale, so this delay pauses when time is scaled
                // to zero.
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }
            // The cooldown uses realtimeSinceStartup, which ignores timeScale, unlike the delay
            // above.
            if (Time.realtimeSinceStartup - lastCheckTime < _checkCd)
            {
                return;
            }
            lastCheckTime = Time.realtimeSinceStartup;
            // Null-conditional, so ticks before any Show method do nothing.
            CheckCallback?.Invoke();
        }

        /// <summary>
        /// Identical to TickCheck2 except that the delay threshold is 1354.
        /// </summary>
        private void TickCheckLong()
        {
            if (_checkDelay > 1354f)
            {
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }
            if (Time.realtimeSinceStartup - lastCheckTime < _checkCd)
            {
                return;
            }
            lastCheckTime = Time.realtimeSinceStartup;
            CheckCallback?.Invoke();
        }

        /// <summary>
        /// Same steps as ShowXSkillFx, drawing the caster, stats and attach target from other skill
        /// accessors.
        /// </summary>
        public override void ShowXSkillFxRef(Game_XSkill_Inst skill, Vector3 targetPoint)
        {
            SkillCastContext a = new SkillCastContext();

            a.Owner = this;
            a.targetPos = targetPoint;
            ownerTransformRef = skill.Caster.refCount(true);
            a.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.Data, SkillParam2.cd, 1838f) + CardDraw.CalcStat(skill.GetCaster(), ModType.radiusBonus, 13f);
            var checkAngle = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.Data, SkillParam2.offsetAngle, 802f)
                + CardDraw.CalcStat(skill.GetSource(), ModType.angleBonus, 1052f), 556f);
            a.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.Data, SkillParam2.hitTimes, 0), 0);
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            a.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(134f)) * UnityExtensions.ScaleVector(1929f, checkAngle);
            transform.localScale *= skill.ComputeCooldown();
            Game_XObj projLayer = skill.rCaster;
            if (projLayer == null)
            {
                projLayer = GameFlow.Context;
            }
            a.targetLayerBit = projLayer.gameObject.layer == LayerUtil.ToLayer(LayerKind.Effect) ?
                UnityExtensions.ToLayerBit(LayerKind.Player) : UnityExtensions.ToLayerBit(LayerKind.Team);
            CheckCallback = a.OnCastFinishedSkill;
            if (_attachCaster)
            {
                transform.parent = skill.GetAttachTarget().transform;
            }
        }

        /// <summary>
        /// Same as ReleaseRef: recycles, then calls refCount(false) if a reference is held.
        /// </summary>
        private void RecycleAndRetain()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.refCount(false);
        }
    }

}
