/*
 * Runs a lingering area effect that a skill sets up, which hits objects that touch it and can keep
 * hitting them on later messages. One of the ApplyStayFx methods scales and parents the effect,
 * stores a pulse callback in TurnStarted, derives a hit budget in remainingHits and a collider
 * radius, and then registers the effect with GameFlow.Context. The OnTrapHit handlers raise
 * HitEvent for a Game_XObj they touch. They then either end the effect at once when _trapOnce is
 * set, or remember the target in trappedObjects. The two message handlers spend remainingHits,
 * re-running TurnStarted and HitEvent on each remembered target until the budget runs out, and
 * then end the effect. Several small methods hand the GameObject back to GameFlow.PoolRecycler.
 */
namespace SoulsGame
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public partial class Game_CastObj_StayFx : Game_CastObj, ICastEffect
    {
        /// <summary>
        /// Handles a contact. Colliders without a Game_XObj are ignored, so only game objects can
        /// be hit or trapped.
        /// </summary>
        private void OnTrapHitMid(Collider2D other)
        {
            Game_XObj component = other.GetComponent<Game_XObj>();
            if (component != null)
            {
                // The direction keeps the planar offset, but z is overwritten with a constant
                // before normalizing. For an offset of (3, 4), the result is about (0.0021,
                // 0.0028, 1.0), so the constant dominates the vector.
                Vector3 position = component.transform.position - base.transform.position;
                position.z = 1426f;
                position.Normalize();
                // The delegate is copied to a local before the null check, so a subscriber removed
                // in between cannot make the call throw.
                Action<Game_XObj, Vector3, Vector3> handler = HitEvent;
                if (handler != null)
                {
                    handler(component, component.transform.position, position);
                }
                // A one-shot effect ends on its first hit: through its Game_Fx when it has one,
                // otherwise by destroying the GameObject. A repeating effect instead remembers the
                // target for later pulses.
                if (this._trapOnce)
                {
                    Game_Fx fx = base.GetComponent<Game_Fx>();
                    if (fx != null)
                    {
                        fx.Finish();
                    }
                    else
                    {
                        ObjectDestroyer.DestroyObject(base.gameObject);
                    }
                }
                else
                {
                    // Targets kept here are hit again by HandleNoEnemiesMessage and
                    // HandleCloneMessage. Destroyed entries are pruned there, not here.
                    this.trappedObjects.Add(component);
                }
            }
        }

        /// <summary>
        /// Leaves the object alive while GameFlow.KeepObjects is set.
        /// </summary>
        private void DestroyIfNotKept()
        {
            if (!GameFlow.KeepObjects)
            {
                ObjectDestroyer.DestroyObject(base.gameObject);
            }
        }

        /// <summary>
        /// Returns the object to the pool recycler instead of destroying it. The other
        /// parameterless cleanup methods below do the same call.
        /// </summary>
        private void DestroyCastObject()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
        }

        /// <summary>
        /// Same flow as OnTrapHitMid, except for the z constant and a one-shot end through
        /// Game_Fx.Stop.
        /// </summary>
        private void OnTrapHitFar(Collider2D other)
        {
            Game_XObj component = other.GetComponent<Game_XObj>();
            if (component != null)
            {
                Vector3 position = component.transform.position - base.transform.position;
                position.z = 92f;
                position.Normalize();
                Action<Game_XObj, Vector3, Vector3> handler = HitEvent;
                if (handler != null)
                {
                    handler(component, component.transform.position, position);
                }
                if (this._trapOnce)
                {
                    Game_Fx fx = base.GetComponent<Game_Fx>();
                    if (fx != null)
                    {
                        fx.Stop();
                    }
                    else
                    {
                        ObjectDestroyer.DestroyObject(base.gameObject);
                    }
                }
                else
                {
                    this.trappedObjects.Add(component);
                }
            }
        }

        private void RemoveFromPool()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
        }

        private void DestroyOnIdle()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
        }

        private void DestroyOnNoEnemies()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
        }

        /// <summary>
        /// Same flow as OnTrapHitMid, except for the z constant and a one-shot end through
        /// Game_Fx.Retire.
        /// </summary>
        private void OnTrapHitNear(Collider2D other)
        {
            Game_XObj component = other.GetComponent<Game_XObj>();
            if (component != null)
            {
                Vector3 position = component.transform.position - base.transform.position;
                position.z = 1774f;
                position.Normalize();
                Action<Game_XObj, Vector3, Vector3> handler = HitEvent;
                if (handler != null)
                {
                    handler(component, component.transform.position, position);
                }
                if (this._trapOnce)
                {
                    Game_Fx fx = base.GetComponent<Game_Fx>();
                    if (fx != null)
                    {
                        fx.Retire();
                    }
                    else
                    {
                        ObjectDestroyer.DestroyObject(base.gameObject);
                    }
                }
                else
                {
                    this.trappedObjects.Add(component);
                }
            }
        }

        /// <summary>
        /// Each matching message spends one hit. While hits remain, it pulses the skill and re-hits
        /// every trapped target. Other messages are ignored.
        /// </summary>
        public void HandleNoEnemiesMessage(string message, object data = null)
        {
            if (message == "已经没有敌人了")
            {
                // The budget ends when it reaches 0. With remainingHits 3, the first two messages
                // pulse, and the third ends the effect. A budget clamped to 0 ends on the first
                // message.
                remainingHits--;
                if (remainingHits < 1)
                {
                    // Unity's overloaded equality makes a destroyed component compare equal to
                    // null, so this check skips ending an object that is already gone.
                    if (this != null)
                    {
                        Game_Fx fx = base.GetComponent<Game_Fx>();
                        if (fx != null)
                        {
                            fx.FadeOut();
                        }
                        else
                        {
                            ObjectDestroyer.DestroyObject(base.gameObject);
                        }
                    }
                }
                else
                {
                    if (this.TurnStarted != null)
                    {
                        // TurnStarted holds the SkillCastState.InvokeSkill callback set by an
                        // ApplyStayFx method, so the skill runs again before the targets are hit.
                        this.TurnStarted();
                    }
                    // Destroyed targets compare equal to null under Unity's equality. Pruning them
                    // first keeps the loop from reading the transform of a dead object.
                    this.trappedObjects.RemoveWhere(delegate (Game_XObj x) {
                        return x == null;
                    });
                    // The targets are copied into a list and that copy is iterated, so a handler
                    // that changes trappedObjects during the loop does not invalidate this
                    // enumerator.
                    sharedTargets.Clear();
                    sharedTargets.AddRange(this.trappedObjects);
                    using (List<Game_XObj>.Enumerator enumerator = sharedTargets.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Game_XObj current = enumerator.Current;
                            Vector3 position = current.transform.position - base.transform.position;
                            position.z = 467f;
                            position.Normalize();
                            Action<Game_XObj, Vector3, Vector3> handler = this.HitEvent;
                            if (handler != null)
                            {
                                handler(current, current.transform.position, position);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sizes, parents and layers the effect from the skill, sets its hit budget, and then
        /// registers it with GameFlow.Context. Registration comes last, so the effect is fully set
        /// up when it is added.
        /// </summary>
        public override void ApplyStayFxSkillTrigger(Game_XSkill_Inst skillInst, Vector3 position)
        {
            SkillCastState state = new SkillCastState {
                skillInst = skillInst
            };
            // The scale is multiplied, not assigned, so any scale the prefab already has is kept
            // and multiplied by the skill's factor.
            base.transform.localScale *= state.skillInst.CalculatePriority();
            base.transform.parent = GameFlow.CameraBounds.GetRoot();
            castCounter = state.skillInst.FetchCaster().refCount(true);
            TurnStarted = new System.Action(state.InvokeSkill);
            // The range comes from the skill data. It falls back to the default given here when
            // the stat is absent, as far as GetModValue uses its third argument that way.
            float range = MathUtil.GetModValue<RangeStat>(state.skillInst.GetData3(), RangeStat.range, 1697f);
            // The hit budget is the summed data stat plus the caster's computed stat, truncated to
            // int.
            remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.rData, (RangeStat)(-55), 0), 0) + (int)ValueUtil.CalcStat(state.skillInst.GetCaster(), (CompactNumber)(-95), 283f);
            // Keeps the budget between 0 and 103. A sum of 150 becomes 103, and a negative sum
            // becomes 0.
            remainingHits = MathUtil.Clamp(remainingHits, 0, 103);
            Game_XObj caster = state.skillInst.GetCasterAlt();
            // With no caster, GameFlow.Context stands in, so the layer choice below still has an
            // object to read.
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            // The effect's layer depends only on whether the caster sits on one particular layer.
            // That picks one of two fixed layers, so what the effect can touch follows from the
            // caster's side.
            int layer = (caster.gameObject.layer == LayerUtil.GetLayer(ProbeKind.ray)) ? LayerUtil.GetLayer((ProbeKind)106) : LayerUtil.GetLayer((ProbeKind)59);
            base.gameObject.layer = layer;
            // Collider radius is in local space. Dividing by the x scale just applied cancels that
            // scale, so the radius tracks range. For example, a range of 1697 at scale 2 gives a
            // local radius of 848.5.
            this._col.radius = range / base.transform.localScale.x;
            // With isTrigger false, the collider acts as a solid collider rather than a trigger.
            this._col.isTrigger = false;
            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Same setup sequence as ApplyStayFxSkillTrigger, with a different scale source, parent,
        /// stats, layers and budget bounds.
        /// </summary>
        public override void ApplyStayFxSkillRay(Game_XSkill_Inst skillInst, Vector3 position)
        {
            SkillCastState state = new SkillCastState {
                skillInst = skillInst
            };
            base.transform.localScale *= state.skillInst.GetCastDuration();
            base.transform.parent = GameFlow.CameraBounds.GetFxRoot();
            castCounter = state.skillInst.GetOwner().Retain(true);
            TurnStarted = new System.Action(state.InvokeSkill);
            float range = MathUtil.GetModValue<RangeStat>(state.skillInst.rData, RangeStat.zoc, 1979f);
            remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.GetData2(), (RangeStat)83, 0), 0) + (int)ValueUtil.CalcStat(state.skillInst.GetCasterAlt(), (CompactNumber)(-85), 685f);
            // The lower bound of 1 keeps this effect from starting with a budget that ends it on
            // the first no-enemies message.
            remainingHits = MathUtil.Clamp(remainingHits, 1, 69);
            Game_XObj caster = state.skillInst.GetCasterAlt();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            int layer = (caster.gameObject.layer == LayerUtil.GetLayer(ProbeKind.Team)) ? LayerUtil.GetLayer((ProbeKind)48) : LayerUtil.GetLayer((ProbeKind)(-30));
            base.gameObject.layer = layer;
            this._col.radius = range / base.transform.localScale.x;
            this._col.isTrigger = false;
            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Same setup sequence, but the budget has only a lower bound and no upper cap.
        /// </summary>
        public override void ApplyStayFxSkill(Game_XSkill_Inst skillInst, Vector3 position)
        {
            SkillCastState state = new SkillCastState {
                skillInst = skillInst
            };
            base.transform.localScale *= state.skillInst.CastDelay();
            base.transform.parent = GameFlow.CameraBounds.rRoot;
            castCounter = state.skillInst.FetchCaster().Release(true);
            TurnStarted = new System.Action(state.InvokeSkill);
            float range = MathUtil.GetModValue<RangeStat>(state.skillInst.GetData3(), RangeStat.cd, 963f);
            // Both the stat default and the added constant are 1 here, unlike the 0 used by the
            // other variants.
            remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.GetData3(), (RangeStat)(-106), 1), 1) + (int)ValueUtil.CalcStat(state.skillInst.get_Caster(), (CompactNumber)90, 238f);
            // A floor of 1 with no ceiling, so large stat sums are kept as they are.
            remainingHits = Math.Max(remainingHits, 1);
            Game_XObj caster = state.skillInst.Caster();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            int layer = (caster.gameObject.layer == LayerUtil.GetLayer((ProbeKind)6)) ? LayerUtil.GetLayer((ProbeKind)(-118)) : LayerUtil.GetLayer((ProbeKind)(-115));
            base.gameObject.layer = layer;
            this._col.radius = range / base.transform.localScale.x;
            this._col.isTrigger = false;
            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Same setup sequence as the other variants, but the collider is made a trigger below.
        /// </summary>
        public override void ApplyStayFxSkillTeam(Game_XSkill_Inst skillInst, Vector3 position)
        {
            SkillCastState state = new SkillCastState {
                skillInst = skillInst
            };
            base.transform.localScale *= state.skillInst.GetCastDuration();
            base.transform.parent = GameFlow.CameraBounds.GetFxRoot();
            castCounter = state.skillInst.get_Caster().Release(true);
            TurnStarted = new System.Action(state.InvokeSkill);
            float range = MathUtil.GetModValue<RangeStat>(state.skillInst.GetData3(), RangeStat.zoc, 724f);
            remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.GetData(), (RangeStat)(-22), 0), 0) + (int)ValueUtil.CalcStat(state.skillInst.GetCasterAlt(), (CompactNumber)(-1), 110f);
            // Keeps the budget between 0 and 32.
            remainingHits = MathUtil.Clamp(remainingHits, 0, 32);
            Game_XObj caster = state.skillInst.GetCasterAlt();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            int layer = (caster.gameObject.layer == LayerUtil.GetLayer(ProbeKind.ui)) ? LayerUtil.GetLayer((ProbeKind)(-37)) : LayerUtil.GetLayer((ProbeKind)(-117));
            base.gameObject.layer = layer;
            this._col.radius = range / base.transform.localScale.x;
            // This is the only variant that makes the collider a trigger, so overlaps are reported
            // as trigger contacts instead of collisions.
            this._col.isTrigger = true;
            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Mirrors HandleNoEnemiesMessage for a different message literal. It differs in the end
        /// threshold, the Game_Fx.Expire call and the z constant.
        /// </summary>
        public void HandleCloneMessage(string message, object data = null)
        {
            if (message == "(Clone)")
            {
                remainingHits--;
                // The budget ends only when it drops below 0, so the call that reaches 0 still
                // pulses. With remainingHits 3, three messages pulse and the fourth ends the
                // effect. A budget of 0 still pulses once.
                if (remainingHits < 0)
                {
                    if (this != null)
                    {
                        Game_Fx fx = base.GetComponent<Game_Fx>();
                        if (fx != null)
                        {
                            fx.Expire();
                        }
                        else
                        {
                            ObjectDestroyer.DestroyObject(base.gameObject);
                        }
                    }
                }
                else
                {
                    if (this.TurnStarted != null)
                    {
                        this.TurnStarted();
                    }
                    // Destroyed targets are pruned before their transforms are read, as in
                    // HandleNoEnemiesMessage.
                    this.trappedObjects.RemoveWhere(delegate (Game_XObj x) {
                        return x == null;
                    });
                    // The set is snapshotted into the list so that handlers changing
                    // trappedObjects cannot disturb the enumeration.
                    sharedTargets.Clear();
                    sharedTargets.AddRange(this.trappedObjects);
                    using (List<Game_XObj>.Enumerator enumerator = sharedTargets.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Game_XObj current = enumerator.Current;
                            Vector3 position = current.transform.position - base.transform.position;
                            position.z = 323f;
                            position.Normalize();
                            Action<Game_XObj, Vector3, Vector3> handler = this.HitEvent;
                            if (handler != null)
                            {
                                handler(current, current.transform.position, position);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pools the object rather than destroying it, like DestroyCastObject.
        /// </summary>
        private void DestroySelf()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
        }
    }
}
