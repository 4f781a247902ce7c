/*
 * Sets up a pooled cast object that spawns an effect, from one of four sources: a saved card, a
 * skill instance, a caster or a cooldown. Each Init method fills a fresh state object with the
 * owner, target position, hit radius, check count and target layer mask. It then places and turns
 * the transform, and binds that state's handler to CheckCallback. UpdateCheck later fires
 * CheckCallback after a delay and at a throttled rate. ReleaseCast returns the object to the pool
 * and drops its hold on ownerTransformRef.
 */
using System;
using UnityEngine;
//弹道(实例化顿时对象)
namespace SoulsGame
{
    public partial class Game_CastObj_InstFx : Game_CastObj
    {
        /// <summary>
        /// Card path: the position is startPos pushed along an offset scaled by manaCost. When the
        /// card's current ABCD has text and the second extra-data part is exactly " of ", that
        /// offset is thrown away and the object sits on the owner's position instead.
        /// </summary>
        public override void InitFromCard(Save_Card saveCard, Vector3 startPos)
        {
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = startPos;
            ownerTransformRef = GameFlow.Context.GetRoot(true);
            Json_CardSkill cardSkill = saveCard._cardSkill;
            state.hitRadius = StatCalculator.CalcStat(saveCard, SkillStats.atkTimes, 1089f);
            float manaCost = GameUtil.SumInts(StatCalculator.CalcStat(saveCard, SkillStats.manaCost, 1158f), 1549f);
            state.checkTimes = GameUtil.SumInts((int)StatCalculator.CalcStat(saveCard, SkillStats.hitCount, 658f), 0);
            // The facing is set and normalized before the offset is added, so rotation does not
            // depend on the final position.
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1544f)) * GameUtil.ScaleVector(1691f, manaCost);
            // The && short-circuits, so ExtraDataParts is read only when GetCurABCD has text.
            if (GameUtil.HasText<string>(cardSkill.GetCurABCD()) && cardSkill.ExtraDataParts()[1] == " of ")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            // This is written after the possible snap, so the object lands at either the offset
            // point or the owner's position.
            transform.position = StatCalculator.ToPosition(state.targetPos);
            string tag = GameUtil.ReadOr<string>(saveCard._cardSkill.GetSkillTag(), 1, "ready");
            // Contains is case-sensitive, so a tag holding "enemy" in lower case gets the other
            // mask. A missing tag reads as "ready", which selects the second mask.
            state.targetLayerBit = tag.Contains("Enemy") ? GameUtil.GetLayerMask(LayerKind.player) : GameUtil.GetLayerMask(LayerKind.None);
            // The delegate keeps this state object alive and is the only link from the component
            // to it.
            CheckCallback = new Action(state.OnCardCheck);
            // Assigning Transform.parent keeps the world position and rotation computed above;
            // only the local values change.
            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }
        /// <summary>
        /// Skill-instance path: the hit radius adds the skill's own mod value to the caster's range
        /// buff. The mana value both feeds the offset and is combined through SumInts.
        /// </summary>
        public override void InitFromSkillInst(Game_XSkill_Inst skillInst, Vector3 startPos)
        {
            var context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = startPos;
            ownerTransformRef = skillInst.GetCasterAlt().Release(true);
            context.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.RawData(), SkillStat.trigger, 1671f) + StatCalculator.CalcStat(skillInst.rCaster, BuffStat.range, 375f);
            float manaCost = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.RawData(), SkillStat.cost, 811f) + StatCalculator.CalcStat(skillInst.GetStatSource(), BuffStat.cost, 1022f), 192f);
            context.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.RawData(), SkillStat.freq, 0), 1);
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1580f)) * GameUtil.ScaleVector(249f, manaCost);
            // This multiplies whatever localScale the object already has rather than setting a
            // fresh value.
            transform.localScale *= skillInst.GetCastRange();
            Game_XObj xObj = skillInst.Caster();
            // With no caster, GameFlow.Context stands in so the layer read below has an object.
            if (xObj == null)
            {
                xObj = GameFlow.Context;
            }
            // The target mask depends only on whether the caster (or the context fallback) sits on
            // the scene layer.
            context.targetLayerBit = xObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.scene) ? GameUtil.GetLayerMask(LayerKind.team_1) : GameUtil.GetLayerMask(LayerKind.water);
            CheckCallback = new Action(context.OnCastFinishedSkill);
            if (_attachCaster)
            {
                // Here the parent is FetchCaster's transform, not ownerTransformRef, so the two
                // can differ.
                transform.parent = skillInst.FetchCaster().transform;
            }
        }
        /// <summary>
        /// Caster path: same sequence as the skill-instance path. Stats come from GetData2 and
        /// GetData3 plus caster buffs, and the scale factor comes from CalculatePriority.
        /// </summary>
        public override void InitFromCaster(Game_XSkill_Inst skillInst, Vector3 startPos)
        {
            var context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = startPos;
            ownerTransformRef = skillInst.rCaster.GetRoot(true);
            context.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.GetData2(), SkillStat.zoc, 1915f) + StatCalculator.CalcStat(skillInst.GetCasterAlt(), BuffStat.radius, 1478f);
            float manaCost = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.GetData3(), SkillStat.mana, 811f) + StatCalculator.CalcStat(skillInst.GetCaster(), BuffStat.mana, 869f), 935f);
            context.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.GetData2(), SkillStat.count, 1), 0);
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(425f)) * GameUtil.ScaleVector(743f, manaCost);
            transform.localScale *= skillInst.CalculatePriority();
            // With no caster, GameFlow.Context stands in for the layer read.
            Game_XObj xObj = skillInst.rCaster;
            if (xObj == null)
            {
                xObj = GameFlow.Context;
            }
            context.targetLayerBit = xObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.ui) ? GameUtil.GetLayerMask(LayerKind.enemy) : GameUtil.GetLayerMask(LayerKind.team_2);
            CheckCallback = new Action(context.OnCastFinishedSkill);
            if (_attachCaster)
            {
                transform.parent = skillInst.rCaster.transform;
            }
        }
        /// <summary>
        /// Runs in two stages. While _checkDelay is above its threshold it counts down by the
        /// scaled smoothDeltaTime and returns. After that, the callback fires at most once per
        /// _checkCd seconds of unscaled real time. Example: with _checkCd 0.5 and lastCheckTime
        /// 10.0, a call at 10.3 returns early, and one at 10.6 fires and sets lastCheckTime to
        /// 10.6.
        /// </summary>
        private void UpdateCheck()
        {
            if (_checkDelay > 1334f)
            {
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }
            if (Time.realtimeSinceStartup - lastCheckTime < _checkCd)
                return;
            lastCheckTime = Time.realtimeSinceStartup;
            // The null check skips the call when no Init method has bound a callback.
            CheckCallback?.Invoke();
        }
        /// <summary>
        /// Cooldown path: the radius uses the cd mod and the area buff, and the scale factor is the
        /// cast duration. The facing comes from GetLastPosition, as in the card path.
        /// </summary>
        public override void InitFromCooldown(Game_XSkill_Inst skillInst, Vector3 startPos)
        {
            var context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = startPos;
            ownerTransformRef = skillInst.Caster().Release(true);
            context.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.RawData(), SkillStat.cd, 376f) + StatCalculator.CalcStat(skillInst.FetchCaster(), BuffStat.area, 3f);
            float manaCost = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.GetData2(), SkillStat.energy, 108f) + StatCalculator.CalcStat(skillInst.FetchCaster(), BuffStat.consume, 702f), 1447f);
            context.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.get_Data(), SkillStat.times, 1), 0);
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(82f)) * GameUtil.ScaleVector(339f, manaCost);
            transform.localScale *= skillInst.GetCastDuration();
            // With no caster, GameFlow.Context stands in for the layer read.
            Game_XObj xObj = skillInst.get_Caster();
            if (xObj == null)
            {
                xObj = GameFlow.Context;
            }
            context.targetLayerBit = xObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.scene) ? GameUtil.GetLayerMask(LayerKind.monster) : GameUtil.GetLayerMask(LayerKind.Effect);
            CheckCallback = new Action(context.OnCastFinishedSkill);
            if (_attachCaster)
            {
                transform.parent = skillInst.GetOwnerObj().transform;
            }
        }
        /// <summary>
        /// The object goes back to the pool first; then the owner reference count is decremented,
        /// which is skipped if no owner was ever set.
        /// </summary>
        private void ReleaseCast()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.refCount(false);
        }
    }
}
