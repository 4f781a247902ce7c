/*
 * Sets up a pooled area effect from either a card or a skill instance, then runs its hit check on
 * a throttle. Each cast method builds a fresh state object (CardCastState or SkillCastContext)
 * holding the owner, target point, hit radius, check count and target layer mask. It also orients
 * the transform, moves the target point, and stores that state's check method in CheckCallback.
 * The tick methods invoke CheckCallback only after _checkDelay has counted down and _checkCd real
 * seconds have passed, so a cast method must run first or ticks do nothing. The teardown methods
 * recycle the object and release the ownerTransformRef taken at cast time.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SoulsGame
{
    public partial class Game_CastObj_InstFx : Game_CastObj
    {
        public override void CastFromCard(Save_Card card, Vector3 targetPoint)
        {
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            // ownerTransformRef lives on the instance so OnEntityClear can later pass false to the
            // same Attach call; each cast overwrites it.
            ownerTransformRef = GameFlow.Context.Attach(true);
            var skill = card._cardSkill;

            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.pierce, 1146f);
            var speed = GameMath.SumInts(StatCalculator.CalcStat(card, SkillStats.flySpeed, 77f), 1647f);
            // The stat is cast to int before summing, so a value like 2.7 becomes 2.
            state.checkTimes = GameMath.SumInts((int)StatCalculator.CalcStat(card, SkillStats.flyCol, 1463f), 0);

            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            // The offset is added to the passed target point, so the target moves away from where
            // the caller aimed.
            state.targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(429f)) * GameMath.ScaleVector(1683f, speed);
            // The second element is read only when ExData has text, so that list needs at least
            // two entries then; a match discards the offset above and uses the owner's own
            // position.
            if (GameMath.HasText<string>(skill.ExData()) && skill.ExDataListAlt()[1] == "tn")
                state.targetPos = ownerTransformRef.transform.position;

            // Position is applied only after the optional override, so the transform sits on the
            // final target.
            transform.position = StatCalculator.ToPosition(state.targetPos);

            var trade = GameMath.ReadOr<string>(card._cardSkill.CastTypes(), 0, "trade");
            // The first cast type, or "trade" when it can't be read, picks the mask: any text
            // containing "hero" hits the hero layer, everything else the water layer.
            state.targetLayerBit = trade.Contains("hero") ? GameMath.ToLayerMask(LayerKind.hero) : GameMath.ToLayerMask(LayerKind.water);
            // The callback is assigned only after every state field is filled, so the first check
            // sees the finished state.
            CheckCallback = state.OnCardCheck;
            if (_attachCaster)
            {
                // Unity's parent setter keeps world position, so the position set above survives
                // and the effect then follows the owner.
                transform.parent = ownerTransformRef.transform;
            }
        }

        /// <summary>
        /// Each teardown variant recycles first; the null-conditional skips the release when no
        /// cast ever set ownerTransformRef.
        /// </summary>
        void OnEntityClear()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.Attach(false);
        }

        void OnEntityRefCount()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.refCount(false);
        }

        void OnEntityDead()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.Release(false);
        }

        public override void CastFromSkill(Game_XSkill_Inst inst, Vector3 targetPoint)
        {
            var context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            ownerTransformRef = inst.GetOwner().Attach(true);
            // Radius is the skill's own value plus the caster's radius buff, e.g. 2 + 0.5 gives
            // 2.5.
            context.hitRadius = GameMath.GetModValue<SkillStat>(inst.get_Data(), SkillStat.triggerPeriod, 1030f)
                + StatCalculator.CalcStat(inst.GetCaster(), BuffStat.radiusAdd, 1698f);
            float time = GameMath.SumInts(GameMath.GetModValue<SkillStat>(inst.GetData2(), SkillStat.duration, 1174f)
                + StatCalculator.CalcStat(inst.Caster(), BuffStat.durationAdd, 824f), 696f);
            context.checkTimes = GameMath.SumInts(GameMath.GetModValue<SkillStat>(inst.GetData(), SkillStat.triggerLimit, 1), 1);

            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(426f)) * GameMath.ScaleVector(374f, time);
            // This multiplies the current local scale rather than assigning it.
            transform.localScale *= inst.ComputeCooldown2();
            var rCaster = inst.rCaster;
            // With no caster, the global context decides the layer mask below.
            if (rCaster == null)
                rCaster = GameFlow.Context;

            // A caster on the ui layer makes the effect hit monsters; any other layer gives the
            // water mask.
            context.targetLayerBit = rCaster.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui)
                ? GameMath.ToLayerMask(LayerKind.monster)
                : GameMath.ToLayerMask(LayerKind.water);
            CheckCallback = context.OnCastFinishedSkill;
            if (_attachCaster)
            {
                // Here the parent is the caster, not the object ownerTransformRef came from.
                transform.parent = inst.get_Caster().transform;
            }
        }

        /// <summary>
        /// Does the same work as OnEntityRefCount.
        /// </summary>
        void Deactivate() 
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.refCount(false);
        }

        void TickCheck()
        {
            // While the delay is above the threshold it only counts down, using scaled, smoothed
            // frame time; the cooldown below uses unscaled real time instead.
            if (_checkDelay > 1814f)
            {
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }

            // With _checkCd 0.5 and the last check at 10.0, a call at 10.3 returns, while one at
            // 10.6 runs the check and stores 10.6.
            if (Time.realtimeSinceStartup - lastCheckTime < _checkCd)
            {
                return;
            }

            // The timestamp updates even when CheckCallback is null.
            lastCheckTime = Time.realtimeSinceStartup;
            CheckCallback?.Invoke();
        }

        void TickCheckFast()
        {
            if (_checkDelay > 144f)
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

        void OnFlyCheck()
        {
            if (_checkDelay > 1241f)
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

        public override void Init_Flash(Save_Card card, Vector3 targetPoint)
        {
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            // Unlike CastFromCard, the owner reference comes from refCount(true).
            ownerTransformRef = GameFlow.Context.refCount(true);
            var skill = card._cardSkill;

            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.range, 1620f);
            var playTime = GameMath.SumInts(StatCalculator.CalcStat(card, SkillStats.playTime, 1225f), 1313f);
            state.checkTimes = GameMath.SumInts((int)StatCalculator.CalcStat(card, SkillStats.hitCount, 1338f), 0);

            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            state.targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(407f)) * GameMath.ScaleVector(1425f, playTime);
            // Reads the second config tag under the same guard, and compares it to a fixed tag
            // string.
            if (GameMath.HasText<string>(skill.ConfigTags()) && skill.ConfigTagList()[1] == "金币不够")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            transform.position = StatCalculator.ToPosition(state.targetPos);
            var sub = GameMath.ReadOr<string>(card._cardSkill.CastTypeParts(), 0, "sub");
            // A first part containing that marker targets the ally layer; otherwise the fx layer.
            state.targetLayerBit = sub.Contains("ⅩⅨ") ? GameMath.ToLayerMask(LayerKind.ally) : GameMath.ToLayerMask(LayerKind.fx);
            CheckCallback = state.OnCardCheck;
            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }

        public override void CastSkillSecondary(Game_XSkill_Inst inst, Vector3 targetPoint)
        {
            var context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            ownerTransformRef = inst.GetCasterAlt().Attach(true);
            context.hitRadius = GameMath.GetModValue<SkillStat>(inst.get_Data(), SkillStat.trigger, 1655f)
                + StatCalculator.CalcStat(inst.GetOwner(), BuffStat.rangeAdd, 1216f);
            float time = GameMath.SumInts(GameMath.GetModValue<SkillStat>(inst.GetData2(), SkillStat.lifeTime, 689f)
                + StatCalculator.CalcStat(inst.GetCaster(), BuffStat.timeAdd, 477f), 959f);
            // The hit limit defaults to 0 here, while CastFromSkill's default is 1.
            context.checkTimes = GameMath.SumInts(GameMath.GetModValue<SkillStat>(inst.get_Data(), SkillStat.hitLimit, 0), 1);

            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(1175f)) * GameMath.ScaleVector(1348f, time);
            // Scale comes from the instance's AoE scale field rather than a computed value.
            transform.localScale *= inst.rAoeFxScale;
            var r = inst.GetCaster();
            if (r == null)
                r = GameFlow.Context;

            context.targetLayerBit = r.gameObject.layer == LayerUtil.ToLayer(LayerKind.ray)
                ? GameMath.ToLayerMask(LayerKind.enemy)
                : GameMath.ToLayerMask(LayerKind.scene);
            CheckCallback = context.OnCastFinishedSkill;
            if (_attachCaster)
            {
                // r may be the global context when the instance has no caster, and the effect is
                // then parented to it.
                transform.parent = r.transform;
            }

        }
    }
}
