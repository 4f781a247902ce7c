/*
 * Configures a pooled skill effect object for one of four play modes (cast, parry, UI, period),
 * then returns it to the pool on reset. Each Play method follows the same order. It builds a fresh
 * SkillCastContext and stores a caster-derived handle in ownerTransformRef. It computes radius,
 * height and check count from skill modifiers plus stat lookups, then orients, offsets and scales
 * the transform, picks a layer mask and binds CheckCallback. The modes differ only in which skill
 * accessors, stat keys, constants and layer kinds they read. ResetFx releases the handle that the
 * last Play call stored in the shared ownerTransformRef field.
 */
using System;
using UnityEngine;
namespace SoulsGame{
public partial class Game_CastObj_InstFx:Game_CastObj{
        /// <summary>
        /// The context is a local, so after this method returns it is reachable only through the
        /// CheckCallback delegate bound at the end.
        /// </summary>
        public override void PlayCastFx(Game_XSkill_Inst skill, Vector3 targetPoint) {
            SkillCastContext context=new SkillCastContext();
            context.Owner=this;
            context.targetPos=targetPoint;
            // Must run before the orientation step, which reads Anchor from this handle; each play
            // overwrites whatever handle a previous play stored.
            ownerTransformRef=skill.GetCasterAlt().refCount(false);
            // Radius is a modifier read from the skill's data plus a stat calculated for the focus
            // target; the two sources add rather than override each other.
            context.hitRadius=GameMath.GetModValue<SkillStat>(skill.GetData2(), SkillStat.cd, 818f)+
                StatCalculator.CalcStat(skill.GetFocusTarget(), BuffStat.aimError, 682f);
            // hitHeight stays local and is used only to scale the target-point offset below.
            float hitHeight=GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.GetData3(), SkillStat.hitHeight, 431f)+
                StatCalculator.CalcStat(skill.GetTarget(), BuffStat.heightHit, 271f), 1569f);
            context.checkTimes=GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.GetData(), SkillStat.playTimes, 1), 1);

            // Setting up first and then normalizing the resulting euler angles depends on this
            // order, since the normalization reads the rotation the up assignment produced.
            transform.up=ownerTransformRef.Anchor;
            transform.localEulerAngles=StatCalculator.NormalizeEuler(transform.localEulerAngles);
            // Shifts the target point along a direction derived from Vector3.right, scaled by a
            // factor that depends on hitHeight.
            context.targetPos+=GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(730f))*GameMath.ScaleVector(279f, hitHeight);
            // Multiplies the existing local scale instead of assigning it, so the result depends
            // on the scale the object already had.
            transform.localScale*=skill.CastDelay();
            Game_XObj target=skill.GetCaster();
            // Falls back to GameFlow.Context so the layer comparison below always has an object to
            // read.
            if (target==null) target=GameFlow.Context;
            // Objects on the character layer make the check target the player mask; any other
            // layer selects the Effect mask.
            context.targetLayerBit=target.gameObject.layer==LayerUtil.ToLayer(LayerKind.character)
                ? GameMath.GetLayerMask(LayerKind.player)
                : GameMath.GetLayerMask(LayerKind.Effect);
            // Binding the context's method here is what lets the finish handler see the radius,
            // target point, check count and mask set above.
            CheckCallback=new Action(context.OnCastFinishedSkill);
            if (_attachCaster){
                // Parents under the same GetCasterAlt object that supplied ownerTransformRef, so
                // the effect follows it.
                transform.parent=skill.GetCasterAlt().transform;
            }
        }
        /// <summary>
        /// Same pipeline as PlayCastFx, but the handle comes from Retain(true). The mask choice
        /// keys on the scene layer of GetTarget.
        /// </summary>
        public override void PlayParryFx(Game_XSkill_Inst skill, Vector3 targetPoint) {
            SkillCastContext context=new SkillCastContext();
            context.Owner=this;
            context.targetPos=targetPoint;
            ownerTransformRef=skill.Caster().Retain(true);
            context.hitRadius=GameMath.GetModValue<SkillStat>(skill.rData, SkillStat.triggerInv, 962f)+
                StatCalculator.CalcStat(skill.GetFocusTarget(), BuffStat.parry, 1625f);
            float hitHeight=GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.get_Data(), SkillStat.parryHeight, 472f)+
                StatCalculator.CalcStat(skill.get_Caster(), BuffStat.parryHeightAdd, 1741f), 306f);
            context.checkTimes=GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.rData, SkillStat.parryTimes, 1), 1);

            transform.up=ownerTransformRef.Anchor;
            transform.localEulerAngles=StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos+=GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(1349f))*GameMath.ScaleVector(402f, hitHeight);
            transform.localScale*=skill.GetCastDuration();
            Game_XObj target=skill.GetTarget();
            if (target==null) target=GameFlow.Context;
            context.targetLayerBit=target.gameObject.layer==LayerUtil.ToLayer(LayerKind.scene)
                ? GameMath.GetLayerMask(LayerKind.sceneTarget)
                : GameMath.GetLayerMask(LayerKind.None);
            CheckCallback=new Action(context.OnCastFinishedSkill);
            if (_attachCaster){
                transform.parent=skill.GetCaster().transform;
            }
        }
        /// <summary>
        /// Recycles before releasing; the null-conditional skips the release when no Play method
        /// has stored a handle.
        /// </summary>
        private void ResetFx(){
            GameFlow.PoolRecycler.Recycle(gameObject);
            ownerTransformRef?.Release(false);
        }
        /// <summary>
        /// UI variant: its playback count modifier is read with 0 where the other modes pass 1, and
        /// the mask test uses the UI layer of the focus target.
        /// </summary>
        public override void PlayUiFx(Game_XSkill_Inst skill, Vector3 targetPoint) {
            SkillCastContext context=new SkillCastContext();
            context.Owner=this;
            context.targetPos=targetPoint;
            ownerTransformRef=skill.GetCasterObject().Retain(true);
            context.hitRadius=GameMath.GetModValue<SkillStat>(skill.get_Data(), SkillStat.triggerInv, 1188f)+
                StatCalculator.CalcStat(skill.get_Caster(), BuffStat.uiRadius, 531f);
            float hitHeight=GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.GetData3(), SkillStat.uiHeight, 1035f)+
                StatCalculator.CalcStat(skill.rCaster, BuffStat.uiHeightAdd, 732f), 1290f);
            // Whatever the modifier returns, SumInts is given a second argument of 1.
            context.checkTimes=GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.GetData3(), SkillStat.uiTimes, 0), 1);

            transform.up=ownerTransformRef.Anchor;
            transform.localEulerAngles=StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos+=GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(1373f))*GameMath.ScaleVector(365f, hitHeight);
            transform.localScale*=skill.ComputeCooldown2();
            Game_XObj target=skill.GetFocusTarget();
            if (target==null) target=GameFlow.Context;
            context.targetLayerBit=target.gameObject.layer==LayerUtil.ToLayer(LayerKind.ui)
                ? GameMath.GetLayerMask(LayerKind.uiTarget)
                : GameMath.GetLayerMask(LayerKind.Effect);
            CheckCallback=new Action(context.OnCastFinishedSkill);
            if (_attachCaster){
                transform.parent=skill.rCaster.transform;
            }
        }
        /// <summary>
        /// Period variant: it orients from GetLastPosition rather than Anchor. FetchCaster supplies
        /// the handle, the layer test object and the parent.
        /// </summary>
        public override void PlayPeriodFx(Game_XSkill_Inst skill, Vector3 targetPoint) {
            SkillCastContext context=new SkillCastContext();
            context.Owner=this;
            context.targetPos=targetPoint;
            ownerTransformRef=skill.FetchCaster().refCount(false);
            context.hitRadius=GameMath.GetModValue<SkillStat>(skill.RawData(), SkillStat.triggerPeriod, 394f)+
                StatCalculator.CalcStat(skill.Caster(), BuffStat.periodRadius, 119f);
            float hitHeight=GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.get_Data(), SkillStat.periodHeight, 398f)+
                StatCalculator.CalcStat(skill.GetCaster2(), BuffStat.periodHeightAdd, 388f), 766f);
            context.checkTimes=GameMath.SumInts(GameMath.GetModValue<SkillStat>(skill.GetData2(), SkillStat.periodTimes, 1), 1);

            transform.up=ownerTransformRef.GetLastPosition();
            transform.localEulerAngles=StatCalculator.NormalizeEuler(transform.localEulerAngles);
            context.targetPos+=GameMath.OffsetByDirection(Vector3.right, GameMath.ScaleVector(1989f))*GameMath.ScaleVector(362f, hitHeight);
            transform.localScale*=skill.GetCastRange();
            Game_XObj target=skill.FetchCaster();
            if (target==null) target=GameFlow.Context;
            // Character-layer objects select the characterTarget mask; all others select the
            // trigger mask.
            context.targetLayerBit=target.gameObject.layer==LayerUtil.ToLayer(LayerKind.character)
                ? GameMath.GetLayerMask(LayerKind.characterTarget)
                : GameMath.GetLayerMask(LayerKind.trigger);
            CheckCallback=new Action(context.OnCastFinishedSkill);
            if (_attachCaster){
                transform.parent=skill.FetchCaster().transform;
            }
        }
    }
}
