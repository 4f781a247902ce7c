/*
 * Sets up a lasting area effect from either a skill instance or a card and then runs its periodic
 * hit check. Each init method builds a fresh SkillCastContext or CardCastState and stores a
 * reference from the caster in ownerTransformRef. It then derives a hit radius, a swing amount and
 * a check count, orients and offsets the effect, picks a target layer mask, and hands that
 * object's callback to CheckCallback. The CheckTick variants later invoke CheckCallback once a
 * start delay and a cooldown have passed. The Release methods return the object to the pool and
 * drop the held reference.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    /// <summary>
    /// 持续性投射物.
    /// </summary>
    public partial class Game_CastObj_InstFx : Game_CastObj
    {
        /// <summary>
        /// Sets up the effect from a skill instance; the context object lives on only through the
        /// delegate assigned to CheckCallback.
        /// </summary>
        public override void init(Game_XSkill_Inst inst, Vector3 targetPoint)
        {
            SkillCastContext context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            // ownerTransformRef must be set here, before transform.up reads GetLastPosition from
            // it a few lines later.
            ownerTransformRef = inst.GetCasterAlt().Retain(true);
            // The hit radius is a skill parameter plus a caster stat, each call being given its
            // own default value.
            context.hitRadius = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.triggerInv, 1787f) + CardDraw.CalcStat(inst.FetchCaster(), ModType.buffResist, 1057f);
            //上下摆范围.
            float swing = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(inst.RawData(), SkillParam2.setRange, 1395f) + CardDraw.CalcStat(inst.GetCasterAlt(), ModType.setDir, 1278f), 436f);
            // The check count comes from the setTime parameter, with 0 passed both as the lookup
            // default and to SumInts.
            context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.setTime, 0), 0);
            // Points the effect's up axis along the reference's last position, then normalizes the
            // resulting Euler angles.
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            // Shifts the target point along a direction built from Vector3.right, scaled by a
            // factor that includes swing.
            context.targetPos = context.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1402f)) * UnityExtensions.ScaleVector(248f, swing);
            transform.localScale *= inst.ComputeCooldown2();
            
            //判断队伍?
            Game_XObj caster = inst.rCaster;
            // A skill with no caster falls back to GameFlow.Context, so the layer test below
            // always has an object to read.
            if(caster == null)
            {
                caster = GameFlow.Context;
            }
            // The caster's own layer decides which layer mask the effect will hit.
            context.targetLayerBit = caster.gameObject.layer == LayerUtil.LayerOf(LayerKind.Effect) ? UnityExtensions.ToMask(LayerKind.Team_2) : UnityExtensions.ToMask(LayerKind.Effect);
            //激活碰撞.
            CheckCallback = context.OnCastFinishedSkill;
            // When _attachCaster is set, the effect is parented to the caster so it follows them.
            if (_attachCaster)
            {
                transform.parent = inst.Caster().transform;
            }
        }
        /// <summary>
        /// Counts _checkDelay down by the frame delta while it is above the threshold, then
        /// throttles by _checkCd in real time. For example, with _checkCd 0.5 and lastCheckTime
        /// 10.0, a call at 10.3 returns early, while a call at 10.6 invokes the callback and sets
        /// lastCheckTime to 10.6.
        /// </summary>
        void CheckTick()
        {
            if (_checkDelay > 983f)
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
        /// Recycles the pooled object first, then calls Retain(false) on the stored reference; the
        /// null-conditional skips the second step if no init ran.
        /// </summary>
        void ReleaseCaster()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.Retain(false);
        }
        /// <summary>
        /// This card variant takes its reference from GameFlow.Context and reads all values through
        /// CardDraw.CalcStat. Unlike the skill paths, it does not rescale the effect and it sets
        /// transform.position itself.
        /// </summary>
        public override void initCard(Save_Card skill, Vector3 targetPoint)
        {
            CardCastState state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.Release(true);
            Json_CardSkill fxData = skill._cardSkill;
            state.hitRadius = CardDraw.CalcStat(skill, SkillParam.flySpeed, 1272f);
            float swing = UnityExtensions.SumInts(CardDraw.CalcStat(skill, SkillParam.atkCd, 546f), 1285f);
            state.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(skill, SkillParam.setTime, 1746f), 1);
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1117f)) * UnityExtensions.ScaleVector(1907f, swing);
            // The args lookup is reached only when the tag has text, because && short-circuits.
            // When args[1] is "kill", the swing offset is discarded and the effect sits on the
            // owner.
            if (UnityExtensions.HasText<string>(fxData.GetTag()) && fxData.GetArgs()[1] == "kill")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            transform.position = CardDraw.ToPosition(state.targetPos);
            // Reads the first label, with "runDate" as the fallback; whether that text contains
            // "num" chooses between the Neutral and Team masks.
            string num = UnityExtensions.ReadOr<string>(skill._cardSkill.GetLabels(), 0, "runDate");
            state.targetLayerBit = num.Contains("num") ? UnityExtensions.ToMask(LayerKind.Neutral) : UnityExtensions.ToMask(LayerKind.Team);
            CheckCallback = state.OnCardCheck;
            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }
        /// <summary>
        /// Mirrors ReleaseCaster but calls refCount(false) on the stored reference.
        /// </summary>
        void ReleaseCard()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.refCount(false);
        }

        /// <summary>
        /// Follows the same sequence as init, but with other parameter keys, scale source and layer
        /// choices, and it uses the swingRange and setCount values.
        /// </summary>
        public override void initSkill(Game_XSkill_Inst inst, Vector3 targetPoint)
        {
            SkillCastContext context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            ownerTransformRef = inst.GetCasterAlt().Retain(true);
            context.hitRadius = UnityExtensions.GetModValue<SkillParam2>(inst.GetData3(), SkillParam2.cd, 273f) + CardDraw.CalcStat(inst.GetCaster(), ModType.hitBonus, 1470f);
            //上下摆范围.
            float swing = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(inst.GetData3(), SkillParam2.swingRange, 1402f) + CardDraw.CalcStat(inst.rCaster, ModType.casterBonus, 1107f), 1696f);
            // Unlike init, this passes 1 to SumInts rather than 0.
            context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(inst.get_Data(), SkillParam2.setCount, 0), 1);
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            context.targetPos = context.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1706f)) * UnityExtensions.ScaleVector(1148f, swing);
            transform.localScale *= inst.GetScale();
            
            //判断队伍?
            Game_XObj caster = inst.Caster();
            if(caster == null)
            {
                caster = GameFlow.Context;
            }
            context.targetLayerBit = caster.gameObject.layer == LayerUtil.LayerOf(LayerKind.water) ? UnityExtensions.ToMask(LayerKind.Player) : UnityExtensions.ToMask(LayerKind.scene);
            //激活碰撞.
            CheckCallback = context.OnCastFinishedSkill;
            if (_attachCaster)
            {
                transform.parent = inst.FetchCaster().transform;
            }
        }
        /// <summary>
        /// Works the same way as CheckTick; only the delay threshold differs.
        /// </summary>
        void CheckTick2()
        {
            if (_checkDelay > 1859f)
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
        /// The same delay-then-cooldown gate as CheckTick, with a smaller delay threshold.
        /// </summary>
        void CheckTick3()
        {
            if (_checkDelay > 93f)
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
        /// The same gate again, differing only in the delay threshold.
        /// </summary>
        void CheckTick4()
        {
            if (_checkDelay > 1879f)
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
        /// Follows the same order as ReleaseCaster: recycle first, then Retain(false).
        /// </summary>
        void ReleaseSkill()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.Retain(false);
        }
        /// <summary>
        /// Follows the init sequence but gets its reference through GetOwner().refCount(true) and
        /// scales the effect by GetCastDuration.
        /// </summary>
        public override void initSkillAlt(Game_XSkill_Inst inst, Vector3 targetPoint)
        {
            SkillCastContext context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            ownerTransformRef = inst.GetOwner().refCount(true);
            context.hitRadius = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.trigger, 1680f) + CardDraw.CalcStat(inst.Caster(), ModType.range, 1162f);
            //上下摆范围.
            float swing = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(inst.RawData(), SkillParam2.setAngle, 336f) + CardDraw.CalcStat(inst.GetCaster2(), ModType.swingDir, 903f), 525f);
            // Here the lookup default is 1 and the value passed to SumInts is 0, the reverse of
            // initSkill.
            context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(inst.GetData2(), SkillParam2.atkMin, 1), 0);
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            context.targetPos = context.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1618f)) * UnityExtensions.ScaleVector(25f, swing);
            transform.localScale *= inst.GetCastDuration();
            
            //判断队伍?
            Game_XObj caster = inst.Caster();
            if(caster == null)
            {
                caster = GameFlow.Context;
            }
            // As in initSkill, the water layer is tested, but the result selects between the Enemy
            // and ground masks.
            context.targetLayerBit = caster.gameObject.layer == LayerUtil.LayerOf(LayerKind.water) ? UnityExtensions.ToMask(LayerKind.Enemy) : UnityExtensions.ToMask(LayerKind.ground);
            //激活碰撞.
            CheckCallback = context.OnCastFinishedSkill;
            if (_attachCaster)
            {
                transform.parent = inst.GetCaster2().transform;
            }
        }
    }
}
