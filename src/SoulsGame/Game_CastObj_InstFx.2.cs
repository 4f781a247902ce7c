/*
 * Sets up a pooled effect object when it is cast from a skill instance or a card, then fires its
 * check callback on a timer. Each Cast method fills a new context object with the owner, target
 * position, hit radius, check count and target layer bit. It also stores a caster reference in
 * ownerTransformRef, orients and optionally parents the object, and binds the context's handler to
 * CheckCallback. The UpdateDelayedFire methods first run down _checkDelay and then invoke
 * CheckCallback at most once per _checkCd of real time. The two recycle methods return the object
 * to the pool and release ownerTransformRef with false.
 */
using UnityEngine;
using System;

namespace SoulsGame
{
    public partial class Game_CastObj_InstFx:Game_CastObj
    {

        #region XSkillData fly type impl
        /// <summary>
        /// Target position, radius, check count and layer come from skill data plus caster stats,
        /// each read with its own fallback argument.
        /// </summary>
        public override void CastFromSkillRange(Game_XSkill_Inst xsInst, Vector3 targetPoint)
        {
            SkillCastContext context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            // Kept on the object, not the context, so the recycle methods can release it with
            // false when the effect ends.
            ownerTransformRef = xsInst.rCaster.Release(true);
            context.hitRadius = UnityExtensions.GetModValue<SkillParam2>(xsInst.GetData(), SkillParam2.rangeMin, 1614f) + CardDraw.CalcStat(xsInst.GetOwner(), ModType.atkRange, 1573f);
            // The offset distance is only used in the targetPos offset below, so it must be
            // computed before that step.
            float offsetDistance = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xsInst.GetData3(), SkillParam2.offRigDis, 1882f) + CardDraw.CalcStat(xsInst.FetchCaster(), ModType.drainHp, 1757f), 645f);
            context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xsInst.GetData(), SkillParam2.summon, 0), 0);

            // Points the object's up axis at the reference's last position, then normalizes the
            // resulting euler angles.
            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            // Adds a direction built from Vector3.right, scaled using offsetDistance, to the
            // incoming target point.
            context.targetPos = context.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(551f)) * UnityExtensions.ScaleVector(1738f, offsetDistance);

            // Multiplies the current local scale instead of assigning it, so the result depends on
            // the scale the object already has.
            transform.localScale *= xsInst.CastDelay();

            // When the skill has no target, the global context object stands in, so the layer test
            // below always has a game object to read.
            Game_XObj tarObj = xsInst.GetTarget();
            if( tarObj == null )
                tarObj = GameFlow.Context;

            // Only an exact match with the compared layer selects the first bit; every other layer
            // gets the second.
            context.targetLayerBit = tarObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Player) ? UnityExtensions.ToLayerBit(LayerKind.Hidden) : UnityExtensions.ToLayerBit(LayerKind.Effect);
            // The delegate holds the context, so the context lives as long as CheckCallback refers
            // to it.
            CheckCallback = new Action(context.OnCastFinishedSkill);
            if( _attachCaster )
                transform.parent = xsInst.Caster().transform;
        }

        /// <summary>
        /// Until _checkDelay falls to the threshold it only counts down, using smoothDeltaTime.
        /// After that it fires at most once per _checkCd, measured with realtimeSinceStartup, so
        /// Time.timeScale does not slow the cooldown.
        /// </summary>
        void UpdateDelayedFireFirst()
        {
            if( _checkDelay > 314 )
            {
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }
            // Example: with _checkCd 0.5 and lastCheckTime 10.0, a call at 10.3 returns, while a
            // call at 10.6 stores 10.6 and fires.
            if( Time.realtimeSinceStartup - lastCheckTime < _checkCd )
                return;
            else lastCheckTime = Time.realtimeSinceStartup;
            // If no Cast method has run, CheckCallback is null and nothing is invoked.
            CheckCallback?.Invoke();
        }

        /// <summary>
        /// Recycles the object first, then releases the caster reference with false; the null check
        /// covers objects never cast.
        /// </summary>
        void DestroySelf2()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.Release(false);
        }

        /// <summary>
        /// Same countdown and cooldown as the first variant, with a different delay threshold.
        /// </summary>
        void UpdateDelayedFireSecond()
        {
            if( _checkDelay > 1029 )
            {
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }
            if( Time.realtimeSinceStartup - lastCheckTime < _checkCd )
                return;
            else lastCheckTime = Time.realtimeSinceStartup;
            CheckCallback?.Invoke();
        }

        /// <summary>
        /// Reads radius, offset and check count from card stats, and takes the caster reference
        /// from GameFlow.Context rather than a skill instance.
        /// </summary>
        public override void CastFromCard2(Save_Card card, Vector3 targetPoint)
        {
            CardCastState state = new CardCastState();
            state.Owner = this;
            state.targetPos = targetPoint;
            ownerTransformRef = GameFlow.Context.AcquireRef(true);
            Json_CardSkill cardSkill = card._cardSkill;
            state.hitRadius = CardDraw.CalcStat(card, SkillParam.flySpeed, 387f);
            float offsetDistance = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkTimes, 123f), 56f);
            // The hit count is truncated to an int before being summed.
            state.checkTimes = UnityExtensions.SumInts((int)CardDraw.CalcStat(card, SkillParam.hitCount, 1780f), 1);

            transform.up = ownerTransformRef.GetLastPosition();
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1705f)) * UnityExtensions.ScaleVector(443f, offsetDistance);

            // When the first extra-data entry equals the literal shown, the target becomes the
            // caster's position and the offset just added is discarded.
            if( UnityExtensions.HasText<string>(cardSkill.ExDataList()) && cardSkill.ExDataArray()[0] == "showUi" )
                state.targetPos = ownerTransformRef.transform.position;
            // Unlike the skill variants, this one moves the object to the target position itself.
            transform.position = CardDraw.ToPosition(state.targetPos);
            // Reads entry 1 of the cast-type data, falling back to the given string when it is
            // absent.
            string tarCamp = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "Fire rate:");

            // Enemy is targeted if that string contains the literal shown, Player otherwise.
            state.targetLayerBit = tarCamp.Contains("name") ? UnityExtensions.ToLayerBit(LayerKind.Enemy) : UnityExtensions.ToLayerBit(LayerKind.Player);
            CheckCallback = new Action(state.OnCardCheck);
            if( _attachCaster )
                transform.parent = ownerTransformRef.transform;
        }

        /// <summary>
        /// Same countdown and cooldown as the other variants, with its own threshold.
        /// </summary>
        void UpdateDelayedFireThird()
        {
            if( _checkDelay > 1767 )
            {
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }
            if( Time.realtimeSinceStartup - lastCheckTime < _checkCd )
                return;
            else lastCheckTime = Time.realtimeSinceStartup;
            CheckCallback?.Invoke();
        }

        /// <summary>
        /// Orients from the reference's Anchor instead of its last position, and picks the layer
        /// from the caster's layer rather than the target's.
        /// </summary>
        public override void CastFromSkillTrigger(Game_XSkill_Inst xsInst, Vector3 targetPoint)
        {
            SkillCastContext context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            ownerTransformRef = xsInst.GetCasterAlt().AcquireRef(true);
            context.hitRadius = UnityExtensions.GetModValue<SkillParam2>(xsInst.GetData3(), SkillParam2.trigger, 1298f) + CardDraw.CalcStat(xsInst.FetchCaster(), ModType.manaCost, 1766f);
            float offsetDistance = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xsInst.get_Data(), SkillParam2.offVerDis, 1919f) + CardDraw.CalcStat(xsInst.GetStatSource(), ModType.atkMin, 1332f), 1872f);
            context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xsInst.GetData(), SkillParam2.hitCount, 0), 1);

            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            context.targetPos = context.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(254f)) * UnityExtensions.ScaleVector(1564f, offsetDistance);

            transform.localScale *= xsInst.GetScaleFactor();

            Game_XObj tarObj = xsInst.FetchCaster();
            if( tarObj == null )
                tarObj = GameFlow.Context;

            context.targetLayerBit = tarObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.ray) ? UnityExtensions.ToLayerBit(LayerKind.Overlay) : UnityExtensions.ToLayerBit(LayerKind.ui);
            CheckCallback = new Action(context.OnCastFinishedSkill);
            if( _attachCaster )
                transform.parent = xsInst.GetOwner().transform;
        }

        /// <summary>
        /// Same countdown and cooldown pattern, with its own threshold.
        /// </summary>
        void UpdateDelayedFireFourth()
        {
            if( _checkDelay > 385 )
            {
                _checkDelay -= Time.smoothDeltaTime;
                return;
            }
            if( Time.realtimeSinceStartup - lastCheckTime < _checkCd )
                return;
            else lastCheckTime = Time.realtimeSinceStartup;
            CheckCallback?.Invoke();
        }

        /// <summary>
        /// Same recycle-then-release order as DestroySelf2.
        /// </summary>
        void DestroyAndActivate()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.Release(false);
        }

        /// <summary>
        /// Follows the trigger variant: it orients from Anchor, scales by CastDelay, and chooses
        /// the layer from the caster.
        /// </summary>
        public override void CastFromSkillZone(Game_XSkill_Inst xsInst, Vector3 targetPoint)
        {
            SkillCastContext context = new SkillCastContext();
            context.Owner = this;
            context.targetPos = targetPoint;
            ownerTransformRef = xsInst.FetchCaster().refCount(true);
            context.hitRadius = UnityExtensions.GetModValue<SkillParam2>(xsInst.GetData3(), SkillParam2.zoc, 204f) + CardDraw.CalcStat(xsInst.rCaster, ModType.hitRange, 553f);
            float offsetDistance = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xsInst.GetData2(), SkillParam2.offRigAgl, 630f) + CardDraw.CalcStat(xsInst.get_Caster(), ModType.moveSpeed, 207f), 1215f);
            context.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xsInst.GetData3(), SkillParam2.aimError, 0), 1);

            transform.up = ownerTransformRef.Anchor;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);

            context.targetPos = context.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1902f)) * UnityExtensions.ScaleVector(641f, offsetDistance);

            transform.localScale *= xsInst.CastDelay();

            Game_XObj tarObj = xsInst.get_Caster();
            if( tarObj == null )
                tarObj = GameFlow.Context;

            // A caster on the compared layer selects the first bit; any other layer selects
            // Player.
            context.targetLayerBit = tarObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.scene) ? UnityExtensions.ToLayerBit(LayerKind.Terrain) : UnityExtensions.ToLayerBit(LayerKind.Player);
            CheckCallback = new Action(context.OnCastFinishedSkill);
            if( _attachCaster )
                transform.parent = xsInst.rCaster.transform;
        }
        #endregion
    }
}
