/*
 * Places a cast effect that stays at one spot and hits units inside its collider. The placement
 * methods set its position, layer, collider radius and trigger mode. They also take a counter
 * reference into castCounter and register the effect with GameFlow.Context through addCell. The
 * enter handlers raise HitEvent for an arriving unit, then either end a trap-once effect through a
 * Game_Fx exit or keep the unit in trappedObjects, which the exit handlers prune. onCanvasMsg
 * counts down remainingHits on each Canvas message and hits every kept unit again. RemoveFromCells
 * and DetachFromCells undo the registration and release the counter.
 */
using UnityEngine;
using System.Collections.Generic;
namespace SoulsGame {
public partial class Game_CastObj_StayFx : Game_CastObj, ICastEffect
{
    /// <summary>
    /// Card placement with a solid collider and a counter from Context.Release(false). The collider
    /// radius comes from the card's flySpeed stat.
    /// </summary>
    public override void PlaceCardAtPosition(Save_Card card, Vector3 targetPos) {
        castCounter = GameFlow.Context.Release(false);
        _ = card._cardSkill;
        var colRadius = ValueUtil.CalcStat(card, SkillStats.flySpeed, 1949f);
        var time = MathUtil.SumInts(ValueUtil.CalcStat(card, SkillStats.playTime, 1569f), 686f);
        targetPos += MathUtil.OffsetByDirection(Vector3.right, MathUtil.ScaleVector(1964f)) * MathUtil.ScaleVector(1031f, time);
        transform.position = ValueUtil.ToPosition(targetPos);
        // The team layer depends on whether the first skill parameter contains the marker. If the
        // parameter is missing, the default string is tested instead.
        var team = MathUtil.ReadOr<string>(card._cardSkill.getParams(), 0, "cardFire").Contains("_s") ? LayerUtil.ToLayer(ProbeKind.enemy) : LayerUtil.ToLayer(ProbeKind.player);
        gameObject.layer = team;
        _col.radius = colRadius;
        _col.isTrigger = false;
        // This registration is undone by RemoveFromCells or DetachFromCells.
        GameFlow.Context.addCell(this);
    }
    /// <summary>
    /// Unlike the recycle methods below, this destroys the object instead of returning it to the
    /// pool.
    /// </summary>
    void killSkill()
    {
        // While this flag is set, the object is left alive.
        if (GameFlow.no_objDestroy)
            return;
        ObjectDestroyer.DestroyObject(gameObject);
    }
    void removeCell() {
        GameFlow.PoolRecycler.Recycle(gameObject);
    }
    void despawnSelf() {
        GameFlow.PoolRecycler.Recycle(gameObject);
    }
    void OnEnterTriggerSlow(Collider2D other) {
        var xObj = other.GetComponent<Game_XObj>();
        // Colliders without a Game_XObj are ignored.
        if (xObj == null) return;
        //判断物理碰撞方向和位置
        Vector3 rushDir = xObj.transform.position - transform.position;
        // z is set to a large constant before Normalize, so it dominates the result. An offset of
        // (3, 4) with z 900 normalizes to about (0.003, 0.004, 1.0).
        rushDir.z = 900;
        rushDir.Normalize();
        HitEvent?.Invoke(xObj, xObj.transform.position, rushDir);
        // A trap-once effect ends on its first hit and keeps no targets. Otherwise the unit is
        // kept and hit again on every new turn.
        if (_trapOnce) {
            Game_Fx fx = GetComponent<Game_Fx>();
            if (fx != null)
                fx.slowOut();
            else ObjectDestroyer.DestroyObject(gameObject);
        }
        else trappedObjects.Add(xObj);
    }
    void OnEnterTriggerFast(Collider2D other) {
        var xObj = other.GetComponent<Game_XObj>();
        if (xObj == null) return;
        //判断物理碰撞方向和位置
        Vector3 rushDir = xObj.transform.position - transform.position;
        rushDir.z = 1890;
        rushDir.Normalize();
        HitEvent?.Invoke(xObj, xObj.transform.position, rushDir);
        if (_trapOnce) {
            Game_Fx fx = GetComponent<Game_Fx>();
            if (fx != null)
                fx.fastOut();
            else ObjectDestroyer.DestroyObject(gameObject);
        }
        else trappedObjects.Add(xObj);
    }
    void OnExitTrigger(Collider2D other) {
        var xObj = other.GetComponent<Game_XObj>();
        if (xObj == null) return;
        // A trap-once effect never stores targets, so there is nothing to remove.
        if (_trapOnce) return;
        // trappedObjects is a set, as its RemoveWhere call shows. A unit that entered twice is
        // stored once, and one exit removes it.
        trappedObjects.Remove(xObj);
    }
    /// <summary>
    /// Trigger variant of PlaceCardAtPosition. The collider is a trigger, the counter comes from
    /// Context.Retain(true), and the time value uses the atkTimes stat.
    /// </summary>
    public override void PlaceCardAsTrigger(Save_Card card, Vector3 targetPos) {
        castCounter = GameFlow.Context.Retain(true);
        _ = card._cardSkill;
        var colRadius = ValueUtil.CalcStat(card, SkillStats.flySpeed, 1562f);
        var time = MathUtil.SumInts(ValueUtil.CalcStat(card, SkillStats.atkTimes, 34f), 739f);
        targetPos += MathUtil.OffsetByDirection(Vector3.right, MathUtil.ScaleVector(593f)) * MathUtil.ScaleVector(1286f, time);
        transform.position = ValueUtil.ToPosition(targetPos);
        var team = MathUtil.ReadOr<string>(card._cardSkill.getParams(), 0, "   ").Contains("goldKey") ? LayerUtil.ToLayer(ProbeKind.team_1) : LayerUtil.ToLayer(ProbeKind.team_2);
        gameObject.layer = team;
        _col.radius = colRadius;
        _col.isTrigger = true;
        GameFlow.Context.addCell(this);
    }
    void OnEnterTriggerPulse(Collider2D other) {
        var xObj = other.GetComponent<Game_XObj>();
        if (xObj == null) return;
        //判断物理碰撞方向和位置
        Vector3 rushDir = xObj.transform.position - transform.position;
        rushDir.z = 1919;
        rushDir.Normalize();
        HitEvent?.Invoke(xObj, xObj.transform.position, rushDir);
        if (_trapOnce) {
            Game_Fx fx = GetComponent<Game_Fx>();
            if (fx != null)
                fx.pulseOut();
            else ObjectDestroyer.DestroyObject(gameObject);
        }
        else trappedObjects.Add(xObj);
    }
    void RemoveFromCells() {
        // Null-conditional calls let cleanup run even when the context or counter is gone. This
        // releases the counter taken when the effect was placed.
        GameFlow.Context?.removeCell(this);
        castCounter?.refCount(false);
    }
    void recycleSelf() {
        GameFlow.PoolRecycler.Recycle(gameObject);
    }
    void OnEnterTriggerFade(Collider2D other) {
        var xObj = other.GetComponent<Game_XObj>();
        if (xObj == null) return;
        //判断物理碰撞方向和位置
        Vector3 rushDir = xObj.transform.position - transform.position;
        rushDir.z = 1185;
        rushDir.Normalize();
        HitEvent?.Invoke(xObj, xObj.transform.position, rushDir);
        if (_trapOnce) {
            Game_Fx fx = GetComponent<Game_Fx>();
            if (fx != null)
                fx.fadeOut();
            else ObjectDestroyer.DestroyObject(gameObject);
        }
        else trappedObjects.Add(xObj);
    }
    /// <summary>
    /// Each Canvas message spends one hit before the check. A remainingHits of 3 gives two rounds
    /// of hits, and the third message retires the effect. A value of 0 or less retires it on the
    /// first message.
    /// </summary>
    public void onCanvasMsg(string msg, object value = null) {
        if (msg != "Canvas") return;
        remainingHits -= 1;
        if (remainingHits < 1) {
            // Unity's bool conversion is false for a destroyed object, so no component lookup runs
            // on it.
            if (this) {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null)
                    fx.Retire();
                else ObjectDestroyer.DestroyObject(gameObject);
            }
            return;
        }
        TurnStarted?.Invoke();
        // Units destroyed since they entered compare equal to null under Unity's equality, so they
        // are dropped before the round.
        trappedObjects.RemoveWhere(obj => obj == null);
        // The round iterates a copy, so a HitEvent handler that adds or removes trapped units does
        // not break the loop's enumeration.
        sharedTargets.Clear();
        sharedTargets.AddRange(trappedObjects);
        foreach (var cur in sharedTargets) {
            Vector3 rushDir = cur.transform.position - transform.position;
            rushDir.z = 777;
            rushDir.Normalize();
            HitEvent?.Invoke(cur, cur.transform.position, rushDir);
        }
    }
    void DetachFromCells() {
        GameFlow.Context?.removeCell(this);
        castCounter?.refCount(false);
    }
    void OnExitTriggerAlt(Collider2D other) {
        var xObj = other.GetComponent<Game_XObj>();
        if (xObj == null) return;
        if (_trapOnce) return;
        trappedObjects.Remove(xObj);
    }
    void OnEnterTriggerSlowFade(Collider2D other) {
        var xObj = other.GetComponent<Game_XObj>();
        if (xObj == null) return;
        //判断物理碰撞方向和位置
        Vector3 rushDir = xObj.transform.position - transform.position;
        rushDir.z = 608;
        rushDir.Normalize();
        HitEvent?.Invoke(xObj, xObj.transform.position, rushDir);
        if (_trapOnce) {
            Game_Fx fx = GetComponent<Game_Fx>();
            if (fx != null)
                fx.fadeOut();
            else ObjectDestroyer.DestroyObject(gameObject);
        }
        else trappedObjects.Add(xObj);
    }
    void OnEnterTriggerRecover(Collider2D other) {
        var xObj = other.GetComponent<Game_XObj>();
        if (xObj == null) return;
        //判断物理碰撞方向和位置
        Vector3 rushDir = xObj.transform.position - transform.position;
        rushDir.z = 1413;
        rushDir.Normalize();
        HitEvent?.Invoke(xObj, xObj.transform.position, rushDir);
        if (_trapOnce) {
            Game_Fx fx = GetComponent<Game_Fx>();
            if (fx != null)
                fx.recoverOut();
            else ObjectDestroyer.DestroyObject(gameObject);
        }
        else trappedObjects.Add(xObj);
    }
    /// <summary>
    /// Skill placement. Unlike the card methods, it scales and reparents the effect and sets
    /// TurnStarted and remainingHits from the skill. The collider radius is castRange divided by
    /// the x scale, so a range of 3 at scale 2 gives a radius of 1.5.
    /// </summary>
    public override void ActivateSkillInstance(Game_XSkill_Inst skillInst, Vector3 targetPos) {
        var state = new SkillCastState();
        state.skillInst = skillInst;
        //施法物体身体变大
        transform.localScale *= state.skillInst.ComputeCooldown2();
        transform.parent = GameFlow.CameraBounds.rRoot;
        castCounter = state.skillInst.GetCasterAlt().Release(true);
        // Every new turn re-runs the skill through this state.
        TurnStarted = state.InvokeSkill;
        //施法距离
        var castRange = MathUtil.GetModValue<RangeStat>(state.skillInst.GetData3(), RangeStat.triggerPeriod, 97f);
        // Hits are the data count plus the caster's extraTriggers stat truncated to int, then kept
        // within 0 to 40. For example, 3 plus 45.9 gives 48, which becomes 40.
        remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.GetData3(), RangeStat.triggerTimes, 0), 0) + (int)ValueUtil.CalcStat(state.skillInst.rCaster, CompactNumber.extraTriggers, 361f);
        remainingHits = MathUtil.Clamp(remainingHits, 0, 40);
        Game_XObj caster = state.skillInst.FetchCaster();
        // With no caster, the world context supplies the layer and the counter owner.
        if (caster == null)
            caster = GameFlow.Context;
        //物体拥有者改到拥有者的图层上
        int _layer = caster.gameObject.layer == LayerUtil.ToLayer(ProbeKind.scene) ? LayerUtil.ToLayer(ProbeKind.ally) : LayerUtil.ToLayer(ProbeKind.neutral);
        gameObject.layer = _layer;
        //碰撞体大小
        _col.radius = castRange / transform.localScale.x;
        //碰撞体不为触发器
        _col.isTrigger = false;
        GameFlow.Context.addCell(this);
    }
}
}
