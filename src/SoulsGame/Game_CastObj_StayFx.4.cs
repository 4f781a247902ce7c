/*
 * A circular area effect that, once cast, sizes and layers its 2D collider, registers itself with
 * GameFlow.Context and then hits whatever it overlaps. The three skill entry points set the scale,
 * the parent, a hit budget in remainingHits and the collider radius, while the card entry point
 * places the object at an offset position instead. Enter handlers fire HitEvent on contact and
 * then either end the effect (trap-once) or add the target to trappedObjects, and exit handlers
 * remove it again. Each message handler reacts to one exact string: it spends one hit, invokes
 * TurnStarted and re-hits every trapped object, or ends the effect once the budget runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_CastObj_StayFx : Game_CastObj, ICastEffect
    {
        /// <summary>
        /// The decrement comes before the check, so a budget of 2 gives two ticks (1, then 0) and
        /// the third call (-1) ends the effect.
        /// </summary>
        public void HandleNameMessage(string message, object arg = null)
        {
            if (message != "name")
            {
                return;
            }

            remainingHits--;
            if (remainingHits < 0)
            {
                // Unity's overloaded null check is false once this component has been destroyed,
                // so a late message does nothing.
                if (this != null)
                {
                    var fx = GetComponent<Game_Fx>();
                    // An effect with a Game_Fx gets to stop itself through it; only objects
                    // without one are destroyed outright.
                    if (fx != null)
                    {
                        fx.Stop();
                        return;
                    }

                    ObjectDestroyer.DestroyObject(gameObject);
                }

                return;
            }

            TurnStarted?.Invoke();
            // Targets destroyed since the last tick are dropped here, so their transforms are
            // never read below.
            trappedObjects.RemoveWhere(x => x == null);

            // The hits go over a copy, so HitEvent listeners that end up changing trappedObjects
            // do not alter the set while it is being iterated.
            sharedTargets.Clear();
            sharedTargets.AddRange(trappedObjects);
            foreach (var c in sharedTargets)
            {
                // z is set to a fixed value before normalizing, so the x and y parts shrink. For
                // an offset of (3,4) with z 854, the length is about 854.01 and the result is
                // about (0.0035, 0.0047, 1.0).
                var dir = c.transform.position - transform.position;
                dir.z = 854;
                dir.Normalize();
                HitEvent?.Invoke(c, c.transform.position, dir);
            }
        }

        /// <summary>
        /// The scale is multiplied rather than assigned, so casting twice on the same object
        /// compounds the size.
        /// </summary>
        public override void OnCastStart(Game_XSkill_Inst skillInst, Vector3 position)
        {
            SkillCastState MMM = new SkillCastState();
            MMM.skillInst = skillInst;
            transform.localScale *= MMM.skillInst.GetScale();
            transform.parent = GameFlow.CameraBounds.rRoot;
            castCounter = MMM.skillInst.GetOwner().refCount(true);
            TurnStarted = MMM.InvokeSkill;

            // This range value, with a default of 387, becomes the collider radius below.
            var duration = MathUtil.GetModValue<RangeStat>(MMM.skillInst.GetData2(), RangeStat.range, 387f);
            // The hit budget combines the hitCount modifier with 1 and adds the truncated
            // extraHits stat of the source. It is then clamped with bounds 0 and 122.
            remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(MMM.skillInst.GetData3(), RangeStat.hitCount, 0), 1) + (int)ValueUtil.CalcStat(MMM.skillInst.GetSource(), CompactNumber.extraHits, 778f);
            remainingHits = MathUtil.Clamp(remainingHits, 0, 122);

            Game_XObj caster = MMM.skillInst.GetSource();
            // Falling back to GameFlow.Context keeps the layer test from dereferencing a missing
            // source.
            if (caster == null)
            {
                caster = GameFlow.Context;
            }

            // Player casters put the effect on the Team layer and every other caster puts it on
            // the Enemy layer. This decides which colliders it can meet.
            var layer = caster.gameObject.layer == LayerUtil.GetLayer(ProbeKind.Player) ? LayerUtil.GetLayer(ProbeKind.Team) : LayerUtil.GetLayer(ProbeKind.Enemy);
            gameObject.layer = layer;
            // The collider radius is scaled by the transform, so it is divided by localScale.x. A
            // range of 387 at scale 2 gives a local radius of 193.5, which is 387 in the world.
            _col.radius = duration / transform.localScale.x;
            _col.isTrigger = true;

            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Trap-once effects never add to trappedObjects, so they have nothing to remove on exit.
        /// </summary>
        private void OnExitOverlap(Collider2D other)
        {
            var xobj = other.GetComponent<Game_XObj>();
            if (xobj == null)
            {
                return;
            }

            if (_trapOnce)
            {
                return;
            }

            trappedObjects.Remove(xobj);
        }

        private void OnExitOverlapCopy(Collider2D other)
        {
            var xobj = other.GetComponent<Game_XObj>();
            if (xobj == null)
            {
                return;
            }

            if (_trapOnce)
            {
                return;
            }

            trappedObjects.Remove(xobj);
        }

        /// <summary>
        /// Every overlapping object is hit once on entry, whatever the mode.
        /// </summary>
        private void OnEnterOverlap(Collider2D other)
        {
            var xobj = other.GetComponent<Game_XObj>();
            if (xobj == null)
            {
                return;
            }

            var dir = xobj.transform.position - transform.position;
            dir.z = 606;
            dir.Normalize();
            HitEvent?.Invoke(xobj, xobj.transform.position, dir);

            // In trap-once mode the first contact ends the effect (dismissed through Game_Fx when
            // present). Otherwise the target stays trapped and is hit on every tick.
            if (_trapOnce)
            {
                var fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.Dismiss();
                    return;
                }

                ObjectDestroyer.DestroyObject(gameObject);
            }
            else
            {
                trappedObjects.Add(xobj);
            }
        }

        /// <summary>
        /// While the game is quitting, objects are already being torn down, so no destroy is
        /// requested.
        /// </summary>
        private void DestroySelf()
        {
            if (GameFlow.IsQuitting)
            {
                return;
            }

            ObjectDestroyer.DestroyObject(gameObject);
        }

        /// <summary>
        /// This is the charge variant of the start path. Its budget is clamped with bounds 1 and 68
        /// and it uses the hero and projectile layers.
        /// </summary>
        public override void OnCastCharge(Game_XSkill_Inst skillInst, Vector3 position)
        {
            SkillCastState MMM = new SkillCastState();
            MMM.skillInst = skillInst;
            transform.localScale *= MMM.skillInst.GetCooldownTime();
            transform.parent = GameFlow.CameraBounds.GetRoot();
            castCounter = MMM.skillInst.get_Caster().Release(false);
            TurnStarted = MMM.InvokeSkill;

            var rad = MathUtil.GetModValue<RangeStat>(MMM.skillInst.GetData3(), RangeStat.zoc, 561f);
            remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(MMM.skillInst.RawData(), RangeStat.chargeEnd, 1), 0) + (int)ValueUtil.CalcStat(MMM.skillInst.Caster(), CompactNumber.extraCharges, 58f);
            remainingHits = MathUtil.Clamp(remainingHits, 1, 68);

            Game_XObj caster = MMM.skillInst.rCaster;
            if (caster == null)
            {
                caster = GameFlow.Context;
            }

            var layer = caster.gameObject.layer == LayerUtil.GetLayer(ProbeKind.Hero) ? LayerUtil.GetLayer(ProbeKind.HeroProjectile) : LayerUtil.GetLayer(ProbeKind.EnemyProjectile);
            gameObject.layer = layer;
            _col.radius = rad / transform.localScale.x;
            _col.isTrigger = true;

            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// Card casts set no scale, parent or hit budget. The object is placed at an offset
        /// position, and the layer comes from a string read from the card's skill id.
        /// </summary>
        public override void OnCardCast(Save_Card card, Vector3 position)
        {
            castCounter = GameFlow.Context.Release(false);
            var skill = card._cardSkill;
            var rad = ValueUtil.CalcStat(card, SkillStats.flySpeed, 1073f);
            var speed = MathUtil.SumInts(ValueUtil.CalcStat(card, SkillStats.manaCost, 1885f), 256f);
            // The position is shifted along a direction derived from Vector3.right, by an amount
            // that depends on speed.
            position += MathUtil.OffsetByDirection(Vector3.right, MathUtil.ScaleVector(424f)) * MathUtil.ScaleVector(321f, speed);
            transform.position = ValueUtil.ToPosition(position);

            var s = MathUtil.ReadOr<string>(card._cardSkill.GetId(), 1, "{0}_{1}:{2}");
            // The string read from the skill id chooses between the player and enemy bullet layers
            // by whether it contains "_h".
            var layer = s.Contains("_h") ? LayerUtil.GetLayer(ProbeKind.PlayerBullet) : LayerUtil.GetLayer(ProbeKind.EnemyBullet);
            gameObject.layer = layer;
            _col.radius = rad;
            // This path uses a solid collider, not a trigger.
            _col.isTrigger = false;

            GameFlow.Context.addCell(this);
        }

        /// <summary>
        /// The threshold here is below 1, not below 0. A budget of 2 gives one tick (1), and the
        /// second call (0) ends the effect through End.
        /// </summary>
        public void HandleErrorRoomMessage(string message, object arg = null)
        {
            if (message != "error room id : ")
            {
                return;
            }

            remainingHits--;
            if (remainingHits < 1)
            {
                if (this != null)
                {
                    var fx = GetComponent<Game_Fx>();
                    if (fx != null)
                    {
                        fx.End();
                        return;
                    }

                    ObjectDestroyer.DestroyObject(gameObject);
                }

                return;
            }

            TurnStarted?.Invoke();
            trappedObjects.RemoveWhere(x => x == null);

            sharedTargets.Clear();
            sharedTargets.AddRange(trappedObjects);
            foreach (var c in sharedTargets)
            {
                var dir = c.transform.position - transform.position;
                dir.z = 1268;
                dir.Normalize();
                HitEvent?.Invoke(c, c.transform.position, dir);
            }
        }

        /// <summary>
        /// This works like OnEnterOverlap, except that trap-once effects end through fadeOut.
        /// </summary>
        private void OnEnterOverlapDuplicate(Collider2D other)
        {
            var xobj = other.GetComponent<Game_XObj>();
            if (xobj == null)
            {
                return;
            }

            var dir = xobj.transform.position - transform.position;
            dir.z = 692;
            dir.Normalize();
            HitEvent?.Invoke(xobj, xobj.transform.position, dir);

            if (_trapOnce)
            {
                var fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.fadeOut();
                    return;
                }

                ObjectDestroyer.DestroyObject(gameObject);
            }
            else
            {
                trappedObjects.Add(xobj);
            }
        }

        /// <summary>
        /// The object goes back to the pool instead of being destroyed, so it can be reused by a
        /// later cast.
        /// </summary>
        private void DestroySelf2()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
        }

        /// <summary>
        /// This is the release variant. It scales by a cooldown value and gives the effect a solid
        /// collider.
        /// </summary>
        public override void OnCastRelease(Game_XSkill_Inst skillInst, Vector3 position)
        {
            SkillCastState MMM = new SkillCastState();
            MMM.skillInst = skillInst;
            transform.localScale *= MMM.skillInst.ComputeCooldown2();
            transform.parent = GameFlow.CameraBounds.rRoot;
            castCounter = MMM.skillInst.GetOwner().Release(true);
            TurnStarted = MMM.InvokeSkill;

            var rad = MathUtil.GetModValue<RangeStat>(MMM.skillInst.rData, RangeStat.range, 1688f);
            remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(MMM.skillInst.GetData2(), RangeStat.tickCount, 0), 1) + (int)ValueUtil.CalcStat(MMM.skillInst.GetCaster2(), CompactNumber.extraTicks, 400f);
            // Clamping with bounds 0 and 1 leaves this path a budget of at most one.
            remainingHits = MathUtil.Clamp(remainingHits, 0, 1);

            Game_XObj caster = MMM.skillInst.GetOwner();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }

            var layer = caster.gameObject.layer == LayerUtil.GetLayer(ProbeKind.scene) ? LayerUtil.GetLayer(ProbeKind.SkillArea) : LayerUtil.GetLayer(ProbeKind.Neutral);
            gameObject.layer = layer;
            _col.radius = rad / transform.localScale.x;
            _col.isTrigger = false;

            GameFlow.Context.addCell(this);
        }

        public void HandlePairMessage(string message, object arg = null)
        {
            // The comparison is against the literal text "{0}_{1}", not against a formatted
            // string.
            if (message != "{0}_{1}")
            {
                return;
            }

            remainingHits--;
            // The threshold is the same as in HandleNameMessage, and the effect ends through
            // Finish.
            if (remainingHits < 0)
            {
                if (this != null)
                {
                    var fx = GetComponent<Game_Fx>();
                    if (fx != null)
                    {
                        fx.Finish();
                        return;
                    }

                    ObjectDestroyer.DestroyObject(gameObject);
                }

                return;
            }

            TurnStarted?.Invoke();
            trappedObjects.RemoveWhere(x => x == null);

            sharedTargets.Clear();
            sharedTargets.AddRange(trappedObjects);
            foreach (var c in sharedTargets)
            {
                var dir = c.transform.position - transform.position;
                dir.z = 1650;
                dir.Normalize();
                HitEvent?.Invoke(c, c.transform.position, dir);
            }
        }
    }
}
