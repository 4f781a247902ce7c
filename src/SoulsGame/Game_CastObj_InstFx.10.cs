/*
 * Sets up a pooled instant effect when it is cast from a skill or from one of three card cast
 * paths, then runs a repeated hit check. Each Cast method builds a new state object and stores a
 * reference taken from the caster in ownerTransformRef. It fills the state's hit radius and check
 * count from skill or card stats, turns the transform, offsets the target point and picks a target
 * layer mask. It then installs the state's callback as CheckCallback. The two Update helpers count
 * _checkDelay down and then call that callback at most once per _checkCd seconds of real time.
 * RecycleEffect returns the object to the pool and releases the stored reference.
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
        /// <summary>
        /// Unlike the three card paths, this one never assigns transform.position, so the offset
        /// target only reaches the state object. It scales the effect by the skill's cast range.
        /// </summary>
        public override void CastBySkill(Game_XSkill_Inst skill, Vector3 targetPoint)
        {
            SkillCastContext state = new SkillCastContext();
            state.Owner = this;
            state.targetPos = targetPoint;
            // RecycleEffect later calls SetReference(false) on whatever reference is stored here.
            ownerTransformRef = skill.get_Caster().refCount(true);
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.hitRadius, 1513f) + CardDraw.CalcStat(skill.GetCaster(), ModType.pierce, 549f);
            float num = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.offset, 425f) + CardDraw.CalcStat(skill.GetCaster(), ModType.offset, 691f), 1686f);
            state.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.checkTimes, 1), 1);
            // Aligns the effect's up axis first; the Euler angles that result are then normalized
            // on the next line.
            base.transform.up = ownerTransformRef.Anchor;
            base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
            // Moves the target along a direction derived from Vector3.right, by an amount scaled
            // with num from the offset stats above.
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1750f)) * UnityExtensions.ScaleVector(1426f, num);
            base.transform.localScale *= skill.GetCastRange();
            Game_XObj caster = skill.FetchCaster();
            // If the skill has no caster, the global context object stands in, so the layer check
            // below always has an object to read.
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            // A caster on the player layer targets the Enemy bit; any other caster gets the None
            // bit.
            state.targetLayerBit = ((caster.gameObject.layer == LayerUtil.ToLayer(LayerKind.Player)) ? UnityExtensions.GetLayerBit(LayerKind.Enemy) : UnityExtensions.GetLayerBit(LayerKind.None));
            // The Update helpers invoke this callback once the delay and cooldown allow it.
            CheckCallback = state.OnCastFinishedSkill;
            if (_attachCaster)
            {
                base.transform.parent = skill.GetOwnerObj().transform;
            }
        }

        /// <summary>
        /// The target point is offset first and then may be snapped to the owner, and only after
        /// that is it written to transform.position.
        /// </summary>
        public override void CastByCardMana(Save_Card card, Vector3 targetPoint)
        {
            CardCastState state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.refCount(true);
            Json_CardSkill cardSkill = card._cardSkill;
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.manaCost, 546f);
            float num = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkCd, 555f), 563f);
            state.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, SkillParam.passBlock, 1978f), 0);
            base.transform.up = ownerTransformRef.GetLastPosition();
            base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(441f)) * UnityExtensions.ScaleVector(550f, num);
            // This indexes element 1 of PositionParts, so the split must have at least two
            // entries. When it matches, the computed offset is thrown away.
            if (UnityExtensions.HasText<string>(cardSkill.ExDataParts2()) && cardSkill.PositionParts()[1] == "")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            base.transform.position = CardDraw.ToPosition(state.targetPos);
            string s = UnityExtensions.ReadOr<string>(card._cardSkill.CastTargetParts(), 0, "disSelf");
            // The layer is chosen by whether the string read at index 0 contains a fixed
            // substring.
            state.targetLayerBit = (s.Contains("再次行动") ? UnityExtensions.GetLayerBit(LayerKind.Ally) : UnityExtensions.GetLayerBit(LayerKind.water));
            CheckCallback = state.OnCardCheck;
            if (_attachCaster)
            {
                // When attached, the effect follows the owner's transform instead of staying at
                // the world position set above.
                base.transform.parent = ownerTransformRef.transform;
            }
        }

        /// <summary>
        /// Recycling happens even if no cast ran; the null-conditional then skips the release
        /// because no reference was ever stored.
        /// </summary>
        private void RecycleEffect()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            ownerTransformRef?.SetReference(false);
        }

        /// <summary>
        /// Same flow as the mana path, except that the owner reference is taken with
        /// SetReference(true) rather than refCount(true), and different stats and strings are read.
        /// </summary>
        public override void CastByCardAttack(Save_Card card, Vector3 targetPoint)
        {
            CardCastState state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.SetReference(true);
            Json_CardSkill cardSkill = card._cardSkill;
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.atkTimes, 949f);
            float num = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkCd, 1172f), 266f);
            state.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, SkillParam.hitCount, 1799f), 0);
            base.transform.up = ownerTransformRef.GetLastPosition();
            base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1315f)) * UnityExtensions.ScaleVector(1455f, num);
            // Index 1 of AttackPosParts must exist for this comparison; a match replaces the
            // offset target with the owner's position.
            if (UnityExtensions.HasText<string>(cardSkill.AttackPosText()) && cardSkill.AttackPosParts()[1] == " = ")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            base.transform.position = CardDraw.ToPosition(state.targetPos);
            string s = UnityExtensions.ReadOr<string>(card._cardSkill.AttackTargetParts(), 1, "pfb/skills/");
            state.targetLayerBit = (s.Contains("Ui_CardDesc.removeCard") ? UnityExtensions.GetLayerBit(LayerKind.Monster) : UnityExtensions.GetLayerBit(LayerKind.Effect));
            CheckCallback = state.OnCardCheck;
            if (_attachCaster)
            {
                base.transform.parent = ownerTransformRef.transform;
            }
        }

        /// <summary>
        /// Like the skill path, this orients up from Anchor rather than GetLastPosition. Its check
        /// count adds 1 where the other card paths add 0.
        /// </summary>
        public override void CastByCardFlight(Save_Card card, Vector3 targetPoint)
        {
            CardCastState state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.refCount(true);
            Json_CardSkill cardSkill = card._cardSkill;
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.range, 1566f);
            float num = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flySpeed, 720f), 1841f);
            state.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, SkillParam.flyHitCount, 1568f), 1);
            base.transform.up = ownerTransformRef.Anchor;
            base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(527f)) * UnityExtensions.ScaleVector(1924f, num);
            // Element 1 of FlightPosParts must exist; on a match the effect spawns at the owner's
            // position.
            if (UnityExtensions.HasText<string>(cardSkill.ExtraDataParts()) && cardSkill.FlightPosParts()[1] == "%")
            {
                state.targetPos = ownerTransformRef.transform.position;
            }
            base.transform.position = CardDraw.ToPosition(state.targetPos);
            string s = UnityExtensions.ReadOr<string>(card._cardSkill.ParseCastTypes(), 1, "确定永久放弃这个据点吗？");
            state.targetLayerBit = (s.Contains("Enemy") ? UnityExtensions.GetLayerBit(LayerKind.Building) : UnityExtensions.GetLayerBit(LayerKind.Unit));
            CheckCallback = state.OnCardCheck;
            if (_attachCaster)
            {
                base.transform.parent = ownerTransformRef.transform;
            }
        }

        /// <summary>
        /// While _checkDelay is above its threshold it only decreases by smoothDeltaTime. After
        /// that, checks are throttled by realtimeSinceStartup. For example, with _checkCd 0.5 and
        /// lastCheckTime 10.0, a frame at 10.3 returns early. A frame at 10.5 fires the callback
        /// and sets lastCheckTime to 10.5.
        /// </summary>
        private void UpdateShortDelayCheck()
        {
            if (_checkDelay > 601f)
            {
                _checkDelay -= Time.smoothDeltaTime;
            }
            else
            {
                // The throttle uses unscaled real time, while the countdown above uses
                // smoothDeltaTime.
                if (Time.realtimeSinceStartup - lastCheckTime < _checkCd)
                {
                    return;
                }
                lastCheckTime = Time.realtimeSinceStartup;
                CheckCallback?.Invoke();
            }
        }

        /// <summary>
        /// Same logic as the short variant; only the threshold where the countdown stops differs.
        /// </summary>
        private void UpdateLongDelayCheck()
        {
            if (_checkDelay > 1204f)
            {
                _checkDelay -= Time.smoothDeltaTime;
            }
            else
            {
                if (Time.realtimeSinceStartup - lastCheckTime < _checkCd)
                {
                    return;
                }
                lastCheckTime = Time.realtimeSinceStartup;
                CheckCallback?.Invoke();
            }
        }
    }
}
