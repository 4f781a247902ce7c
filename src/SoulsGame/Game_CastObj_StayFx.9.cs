/*
 * Runs a lingering area effect that collects objects touching its collider and strikes them in
 * pulses. A setup method (SetupFromCard, Activate, castTrapFx or ActivateMinRange) places and
 * sizes it, picks its physics layer, sets the collider radius and registers it with
 * GameFlow.Context. Activate and ActivateMinRange also set remainingHits and bind TurnStarted to
 * the skill. Contact callbacks either end a one-shot trap at once or add objects to
 * trappedObjects. Each named command spends one hit, fires TurnStarted and raises HitEvent for
 * every live trapped object, and once the count drops below zero the effect ends through its
 * Game_Fx or is destroyed.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_CastObj_StayFx : Game_CastObj, IMessageReceiver
    {
        #region Event Reactions
        /// <summary>
        /// Each "elite" command spends one hit: with remainingHits at 1, the first command leaves 0
        /// and still pulses, and the second leaves -1 and ends the effect, so a count of N gives N
        /// pulses.
        /// </summary>
        public void HandleEliteCommand(string name, object arg1 = null)
        {
            if (name == "elite")
            {
                remainingHits -= 1;
                if (remainingHits < 0)
                {
                    // Unity's overloaded null check is false once this component is destroyed, so
                    // a late command on a dead effect does not touch its components.
                    if (this != null)
                    {
                        Game_Fx fx = GetComponent<Game_Fx>();
                        if (fx != null) fx.FadeOut();
                        else ObjectUtil.DestroyObject(gameObject);
                    }
                    return;
                }
                TurnStarted?.Invoke();
                // Drops trapped objects destroyed since they entered, which compare equal to null
                // under Unity's operator.
                trappedObjects.RemoveWhere((x) => x == null);
                // Targets are copied into sharedTargets so HitEvent listeners can change
                // trappedObjects without breaking the loop below.
                sharedTargets.Clear();
                sharedTargets.AddRange(trappedObjects);

                foreach (var x in sharedTargets)
                {
                    Vector3 toXObj = x.transform.position - this.transform.position;
                    // The z component is replaced by a fixed value before normalizing, so the
                    // passed direction mixes that value with the planar offset.
                    toXObj.z = 1583f;
                    toXObj.Normalize();
                    HitEvent?.Invoke(x, x.transform.position, toXObj);
                }
            }
        }

        /// <summary>
        /// Same pulse logic as HandleEliteCommand, keyed on "bt" and ending the effect through
        /// Retire.
        /// </summary>
        public void HandleBtCommand(string name, object arg1 = null)
        {
            if (name == "bt")
            {
                remainingHits -= 1;
                if (remainingHits < 0)
                {
                    if (this != null)
                    {
                        Game_Fx fx = GetComponent<Game_Fx>();
                        if (fx != null) fx.Retire();
                        else ObjectUtil.DestroyObject(gameObject);
                    }
                    return;
                }
                TurnStarted?.Invoke();
                trappedObjects.RemoveWhere((x) => x == null);
                sharedTargets.Clear();
                sharedTargets.AddRange(trappedObjects);

                foreach (var x in sharedTargets)
                {
                    Vector3 toXObj = x.transform.position - this.transform.position;
                    toXObj.z = 1779f;
                    toXObj.Normalize();
                    HitEvent?.Invoke(x, x.transform.position, toXObj);
                }
            }
        }

        /// <summary>
        /// A one-shot trap never adds to trappedObjects in OnTouchStay, so there is nothing to
        /// remove when _trapOnce is set.
        /// </summary>
        private void OnTouchExit(Collider2D collision)
        {
            Game_XObj xObj = collision.GetComponent<Game_XObj>();
            if (xObj == null) return;

            if (_trapOnce) return;
            trappedObjects.Remove(xObj);
        }

        /// <summary>
        /// Same pulse logic keyed on the text "true", ending through Vanish.
        /// </summary>
        public void OnCardSkillEffect(string name, object arg1 = null)
        {
            if (name == "true")
            {
                remainingHits -= 1;
                if (remainingHits < 0)
                {
                    if (this != null)
                    {
                        Game_Fx fx = GetComponent<Game_Fx>();
                        if (fx != null) fx.Vanish();
                        else ObjectUtil.DestroyObject(gameObject);
                    }
                    return;
                }
                TurnStarted?.Invoke();
                trappedObjects.RemoveWhere((x) => x == null);
                sharedTargets.Clear();
                sharedTargets.AddRange(trappedObjects);
                foreach (var x in sharedTargets)
                {
                    Vector3 toXObj = x.transform.position - this.transform.position;
                    toXObj.z = 1667f;
                    toXObj.Normalize();
                    HitEvent?.Invoke(x, x.transform.position, toXObj);
                }
            }
        }
        #endregion

        #region Cast Instances
        public override void SetupFromCard(Save_Card card, Vector3 dir)
        {
            // castCounter is held until ReleaseCell releases it.
            castCounter = GameFlow.Context.refCount(true);
            //基础属性计算
            var range = CardDraw.CalcStat(card, SkillParam.aimError, 394f);
            var dmgAmount = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkTimes, 736f), 332f);

            // dir is shifted by an offset from Vector3.right scaled with dmgAmount, then converted
            // to the spawn position.
            dir += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(568f)) * UnityExtensions.ScaleVector(552f, dmgAmount);
            transform.position = CardDraw.ToPosition(dir);

            // The layer depends only on whether the read text contains a space: with one the
            // effect goes on UnitSingleTarget, otherwise UnitFatCircleTarget.
            int layer = UnityExtensions.ReadOr<string>(card._cardSkill.Describe(), 1, "{0:F0} %").Contains(" ") ?
                LayerUtil.ToLayer(LayerKind.UnitSingleTarget) : LayerUtil.ToLayer(LayerKind.UnitFatCircleTarget);
            gameObject.layer = layer;


            //基础组装
            _col.radius = range;
            _col.isTrigger = false;
            // Paired with removeCell in ReleaseCell.
            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Arms the effect from a running skill instance and scales its transform before the
        /// collider radius is derived from that scale.
        /// </summary>
        public override void Activate(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            SkillCastState eft = new SkillCastState();
            eft.skillInst = skillInst;
            //大小
            transform.localScale *= eft.skillInst.CastDelay();
            transform.parent = GameFlow.CameraBounds.GetFxRoot();

            //基础属性计算
            castCounter = eft.skillInst.GetCard().refCount(true);
            // Assigned rather than added to, so each pulse calls only this instance's InvokeSkill.
            TurnStarted = new Action(eft.InvokeSkill);

            var range = UnityExtensions.GetModValue<SkillParam2>(eft.skillInst.RawData(), SkillParam2.range, 1936f);
            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(eft.skillInst.RawData(), SkillParam2.time, 0), 0)
                + (int)CardDraw.CalcStat(eft.skillInst.GetCasterAlt(), ModType.CoolTime, 1627f);
            // Holds the hit count to 1..117: a computed 0 becomes 1, giving one pulse before the
            // next command ends it, and 200 becomes 117.
            remainingHits = UnityExtensions.ClampInt(remainingHits, 1, 117);

            Game_XObj xObj = eft.skillInst.FetchCaster();
            // Falls back to GameFlow.Context so the layer check below has an object to read.
            if (xObj == null) xObj = GameFlow.Context;
            int layer = xObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.ray) ?
                LayerUtil.ToLayer(LayerKind.UnitPhysicsCircleTarget) : LayerUtil.ToLayer(LayerKind.UnitPhysicsSingleTarget);
            gameObject.layer = layer;

            //基础组装
            _col.radius = range / transform.localScale.x;
            _col.isTrigger = false;
            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Skips the destroy while GameFlow.IsQuitting is set, so nothing is destroyed during
        /// shutdown.
        /// </summary>
        private void On_Spear_Fx_FadeOut()
        {
            if (GameFlow.IsQuitting)
                return;

            ObjectUtil.DestroyObject(gameObject);
        }
        #endregion

        #region Game_Fx
        /// <summary>
        /// Every stay callback raises HitEvent for the touching object at once, apart from the
        /// pulse count; a one-shot trap then ends itself through PlayOut, otherwise the object
        /// joins trappedObjects for later pulses.
        /// </summary>
        private void OnTouchStay(Collider2D collision)
        {
            Game_XObj xObj = collision.GetComponent<Game_XObj>();
            if (xObj == null) return;

            Vector3 toXObj = xObj.transform.position - this.transform.position;
            toXObj.z = 526f;
            toXObj.Normalize();
            HitEvent?.Invoke(xObj, xObj.transform.position, toXObj);
            if (_trapOnce)
            {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null) fx.PlayOut();
                else ObjectUtil.DestroyObject(gameObject);
            }
            else
            {
                trappedObjects.Add(xObj);
            }
        }
        #endregion

        #region Cast Instances
        /// <summary>
        /// Card-based setup like SetupFromCard, but castCounter comes from Retain(false), the
        /// radius from the range stat, and the layer is one of the two UnitOpposite layers, chosen
        /// by whether the skill key contains "_gSkyFogColor".
        /// </summary>
        public override void castTrapFx(Save_Card card, Vector3 dir)
        {
            castCounter = GameFlow.Context.Retain(false);

            //基础属性计算
            var range = CardDraw.CalcStat(card, SkillParam.range, 1520f);
            var force = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.aimError, 1222f), 1177f);
            dir += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(826f)) * UnityExtensions.ScaleVector(424f, force);
            transform.position = CardDraw.ToPosition(dir);

            int layer = UnityExtensions.ReadOr<string>(card._cardSkill.GetKey(), 0, "_desc").Contains("_gSkyFogColor") ?
                LayerUtil.ToLayer(LayerKind.UnitOppositeSingleTarget) : LayerUtil.ToLayer(LayerKind.UnitOppositeFatCircleTarget);
            gameObject.layer = layer;
            //基础组装
            _col.radius = range;
            _col.isTrigger = false;
            GameFlow.Context.addCell(this);
        }        

        /// <summary>
        /// Variant of Activate driven by the min-range and min-time parameters: scale comes from
        /// the cooldown, the parent is rRoot, and the hit count is held to 1..55.
        /// </summary>
        public override void ActivateMinRange(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            SkillCastState eft = new SkillCastState();
            eft.skillInst = skillInst;
            //大小
            transform.localScale *= eft.skillInst.GetCooldownTime();
            transform.parent = GameFlow.CameraBounds.rRoot;

            //基础属性计算
            castCounter = eft.skillInst.GetCaster2().Retain(true);
            TurnStarted = new Action(eft.InvokeSkill);

            var range = UnityExtensions.GetModValue<SkillParam2>(eft.skillInst.RawData(), SkillParam2.rangeMin, 227f);
            remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(eft.skillInst.Data, SkillParam2.timeMin, 0), 1)
                + (int)CardDraw.CalcStat(eft.skillInst.GetCard(), ModType.CoolTimeAdd, 1917f);
            remainingHits = UnityExtensions.ClampInt(remainingHits, 1, 55);

            Game_XObj xObj = eft.skillInst.GetCaster2();
            if (xObj == null) xObj = GameFlow.Context;
            //Layer
            int layer = xObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui) ?
                LayerUtil.ToLayer(LayerKind.AttackSingleTarget) : LayerUtil.ToLayer(LayerKind.AttackFatCircleTarget);
            gameObject.layer = layer;

            // Divided by localScale.x because the collider scales with the transform: range 4 at
            // scale 2 gives radius 2, which again covers 4 world units.
            _col.radius = range / transform.localScale.x;
            //基础组装
            _col.isTrigger = false;
            GameFlow.Context.addCell(this);

        }
        #endregion

        #region Utility Method
        /// <summary>
        /// Same guard as On_Spear_Fx_FadeOut: no destroy while the game is quitting.
        /// </summary>
        private void DestroyWhenDone()
        {
            if (GameFlow.IsQuitting) return;

            ObjectUtil.DestroyObject(gameObject);
        }

        /// <summary>
        /// Reverses the addCell registration and releases castCounter; the null-conditional calls
        /// let it run when either was never set.
        /// </summary>
        private void ReleaseCell()
        {
            GameFlow.Context?.removeCell(this);
            castCounter?.Release(false);
        }

        private void DestroyIfDisabled()
        {
            if (GameFlow.IsQuitting) return;

            ObjectUtil.DestroyObject(gameObject);
        }

        /// <summary>
        /// Hands the object to PoolRecycler rather than destroying it.
        /// </summary>
        private void ReturnToPool2()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
        }
        #endregion
    }
}
