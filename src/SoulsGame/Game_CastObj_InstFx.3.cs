/*
 * Sets up a cast effect for a card or a skill and then runs its periodic hit checks. Each Play
 * method builds a new state object (CardCastState or SkillCastContext) holding the target
 * position, hit radius, check count and target layer mask. It orients the effect along the owner's
 * Anchor, offsets the target, and stores the state's handler in CheckCallback. TickCastCheck later
 * calls that handler, rate-limited by _checkDelay and _checkCd. A Play call must come first, since
 * CheckCallback is invoked null-conditionally, and each later Play call replaces the previous
 * handler.
 */
using System;

using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Game_CastObj_InstFx : Game_CastObj
    {
        public override void PlayCardCast(Save_Card card, Vector3 targetPoint)
        {
            // The state is a local, so within this object it stays reachable only through the
            // CheckCallback delegate assigned below.
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.Release(true);
            var cardSkill = card._cardSkill;
            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.manaCost, 651f);
            // playTimePer comes from the card's playTime stat and scales the sideways offset
            // applied to the target position below.
            var playTimePer = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.playTime, 40f), 1645f);
            state.checkTimes = GameUtil.SumInts((int)StatCalculator.CalcStat(card, SkillStats.checkTimes, 792f), 0);
            // The orientation follows the owner's Anchor, and the resulting euler angles are
            // normalized before any position is set.
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1727f)) * GameUtil.ScaleVector(1595f, playTimePer);
            // When the second part of the skill name equals "volcano", the offset target is
            // discarded and the effect is placed on the owner's own position.
            if (GameUtil.HasText<string>(cardSkill.GetSkillName()) && cardSkill.GetSkillNameParts().ElementAtOrDefault(1) == "volcano")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            transform.position = StatCalculator.ToPosition(state.targetPos);


            var layer = GameUtil.ReadOr<string>(card._cardSkill.GetLayerTags(), 0, "game");
            // Only a tag containing "time" selects the trap mask; any other text, including the
            // "game" fallback, selects floor.
            state.targetLayerBit = layer.Contains("time") ? GameUtil.ToLayerMask(LayerKind.trap) : GameUtil.ToLayerMask(LayerKind.floor);
            CheckCallback = state.OnCardCheck;
            // Unity's parent setter keeps the world position, so attaching after positioning
            // leaves the effect where it was placed.
            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }

        }

        public override void PlaySkillCast(Game_XSkill_Inst skillInst, Vector3 targetPoint)
        {
            // A new context is made per cast, so the check count and radius are never shared
            // between casts on this object.
            var state = new SkillCastContext();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = skillInst.GetCasterAlt().refCount(true);
            // The hit radius adds the skill's modded value to the caster's stat, so both sources
            // widen the check area.
            state.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.rData, SkillStat.zoc, 889f)
                            + StatCalculator.CalcStat(skillInst.GetCaster(), BuffStat.parry, 1358f);

            float castAngle = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.GetData3(), SkillStat.hitPower, 1138f)
                                             + StatCalculator.CalcStat(skillInst.FetchCaster(), BuffStat.castAngle, 453f), 539f);
            state.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.RawData(), SkillStat.castAngleRot, 0), 1);
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            // Unlike the card variants, this method offsets only state.targetPos and does not
            // assign transform.position.
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(242f)) * GameUtil.ScaleVector(1139f, castAngle);
            // The scale is multiplied, not assigned, so playing again on the same object compounds
            // the scaling.
            transform.localScale *= skillInst.GetFxScale();
            Game_XObj casterObj = skillInst.Caster();
            // Falling back to GameFlow.Context guarantees that the layer test below has an object
            // to read.
            if (casterObj == null)
            {
                casterObj = GameFlow.Context;
            }
            // A caster on the floor layer targets the actor mask; any other caster layer targets
            // the water mask.
            state.targetLayerBit = casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.floor) ? GameUtil.ToLayerMask(LayerKind.actor) : GameUtil.ToLayerMask(LayerKind.water);
            CheckCallback = state.OnCastFinishedSkill;
            if (_attachCaster)
            {
                transform.parent = skillInst.FetchCaster().transform;
            }
        }

        public override void PlaySkillCastRelease(Game_XSkill_Inst skillInst, Vector3 targetPoint)
        {
            var state = new SkillCastContext();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = skillInst.rCaster.refCount(true);
            state.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.GetData(), SkillStat.cd, 37f)
                            + StatCalculator.CalcStat(skillInst.Caster(), BuffStat.hitRadius, 1489f);

            float castDisRate = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.GetData3(), SkillStat.castAngle, 1018f)
                                               + StatCalculator.CalcStat(skillInst.GetCaster(), BuffStat.atkTimes, 1867f), 1691f);
            state.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.rData, SkillStat.checkTimes, 1), 1);
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1196f)) * GameUtil.ScaleVector(416f, castDisRate);
            // The multiplication compounds across repeated plays, just as in PlaySkillCast.
            transform.localScale *= skillInst.ComputeCooldown();
            Game_XObj casterObj = skillInst.get_Caster();
            if (casterObj == null)
            {
                casterObj = GameFlow.Context;
            }
            // A caster on the ui layer targets enemies; otherwise the floor mask is used.
            state.targetLayerBit = casterObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui) ? GameUtil.ToLayerMask(LayerKind.enemy) : GameUtil.ToLayerMask(LayerKind.floor);
            CheckCallback = state.OnCastFinishedSkill;
            if (_attachCaster)
            {
                transform.parent = skillInst.GetAttachTarget().transform;
            }
        }

        public override void PlayCardCastClear(Save_Card card, Vector3 targetPoint)
        {
            var state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.Release(true);
            var cardSkill = card._cardSkill;
            state.hitRadius = StatCalculator.CalcStat(card, SkillStats.flySpeed, 175f);
            float castAngleRot = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.atkCd, 1620f), 1636f);
            state.checkTimes = GameUtil.SumInts((int)StatCalculator.CalcStat(card, SkillStats.hitTimes, 1201f), 0);
            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(430f)) * GameUtil.ScaleVector(1990f, castAngleRot);
            // A second config part equal to "==" pins the target to the owner's position,
            // overriding the offset.
            if (GameUtil.HasText<string>(cardSkill.ConfigTags()) && cardSkill.GetConfigParts().ElementAtOrDefault(1) == "==")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            transform.position = StatCalculator.ToPosition(state.targetPos);


            var layer = GameUtil.ReadOr<string>(card._cardSkill.GetClearTags(), 1, "clear");
            // The "clear" fallback never contains the escort tag text, so a missing tag yields the
            // player mask.
            state.targetLayerBit = layer.Contains("★护卫目标到达房间出口") ? GameUtil.ToLayerMask(LayerKind.escort) : GameUtil.ToLayerMask(LayerKind.player);
            CheckCallback = state.OnCardCheck;
            if (_attachCaster)
            {
                transform.parent = ownerTransformRef.transform;
            }
        }

        /// <summary>
        /// The callback does not run while the delay is above its threshold; after that it runs at
        /// most once per _checkCd seconds.
        /// </summary>
        void TickCastCheck()
        {
            if (_checkDelay > 773f)
            {
                // smoothDeltaTime drains the delay in smoothed, timescale-affected frame time.
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }
            // realtimeSinceStartup ignores timeScale. For example, with _checkCd 0.5 and
            // lastCheckTime 10.0, a tick at 10.3 returns early, and a tick at 10.5 fires.
            if (Time.realtimeSinceStartup - lastCheckTime < _checkCd)
            {
                return;
            }
            // The stamp is taken before invoking, so a slow or throwing callback still counts as a
            // check.
            lastCheckTime = Time.realtimeSinceStartup;

            CheckCallback?.Invoke();
        }
    }
}
