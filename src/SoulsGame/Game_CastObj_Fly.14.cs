/*
 * Configures a flying cast object from a card or a skill instance and drives its flight with a
 * DOTween float tween. Each start method sets the direction and orientation, fills the shared
 * flight fields (speed, collision size, pierce, pass-wall and pass-abyss flags, target layer mask,
 * skip set, grid config), then builds a tween whose setter feeds progress to MoveStep and whose
 * completion calls OnTweenComplete. PauseFly and ResumeFly act on the CastRef taken at start.
 * idRemove and KillFlyImmediate hand the object back and stop the tween before choosing between a
 * Game_Fx exit and plain recycling.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame {
public partial class Game_CastObj_Fly : Game_CastObj {
    public override void StartCardCast(Save_Card card, Vector3 dir) {
        this.dir = dir;
        CastRef = GameFlow.Context.refCount(true);
        // Rotates the object so its local up axis points along the flight direction; the Euler
        // angles are normalized only after this rotation.
        this.transform.up = dir;
        this.transform.localEulerAngles = CardDraw.NormalizeEuler(this.transform.localEulerAngles);
        var data = card._cardSkill.getData(card._lv).Item1;
        this.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.playTime, 1900f), 1374f);
        this.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkRange, 1840f), 1795f);
        this.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkCd, 1229f), 1043f);
        UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flySpeed, 258f), 1293f);
        float range = CardDraw.CalcStat(card, SkillParam.range, 912f);
        string aimType = UnityExtensions.GetModValue<SkillParam>(data, SkillParam.castType, "melee");
        this.bPassWall = aimType.Contains("audio/cv/");
        this.bPassAbyss = aimType.Contains("gold");
        string castTypes = UnityExtensions.ReadOr<string>(card._cardSkill.getCastTypes(), 0, "tr");
        // The target layer mask depends on whether the cast-type string read here contains a
        // marker substring, picking one of two layer kinds.
        this.targetLayerBit = castTypes.Contains("lv2") ? UnityExtensions.EnumUtil(LayerKind.aim) : UnityExtensions.EnumUtil(LayerKind.scene);
        // Flight duration is distance over speed: a range of 900 at speed 300 gives a 3 second
        // tween. A speed of zero gives an infinite float duration rather than an exception.
        float flyTime = range / this.flySpeed;
        // A new set on every start, so no entries carry over from an earlier flight of this
        // object.
        this.skipColList = new HashSet<Game_XObj>();
        this.defaultGridCfg = GameFlow.CameraBounds.getFlyCfg();
        // The getter always returns 0, so the tween runs from 0 to the fixed end value, and the
        // linear ease keeps progress proportional to elapsed time.
        flyTween = TweenSettingsExtensions.OnComplete<TweenerCore<float, float, FloatOptions>>(TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(() => 0f, Value => this.MoveStep(Value), 1566f, flyTime), Ease.Linear), () => this.OnTweenComplete());
    }
    public override void StartCardFly(Save_Card card, Vector3 dir) {
        this.dir = dir;
        CastRef = GameFlow.Context.Hold(false);
        this.transform.up = dir;
        this.transform.localEulerAngles = CardDraw.NormalizeEuler(this.transform.localEulerAngles);
        var data = card._cardSkill.getLevelData(card._lv).Item1;
        this.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.range, 325f), 60f);
        this.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkInterval, 1071f), 102f);
        this.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flySpeed, 292f), 1634f);
        UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.range, 144f), 524f);
        float range = CardDraw.CalcStat(card, SkillParam.range, 1024f);
        string aimType = UnityExtensions.GetModValue<SkillParam>(data, SkillParam.aimType, "elite");
        this.bPassWall = aimType.Contains("item_gold");
        this.bPassAbyss = aimType.Contains("none");
        string aimTypes = UnityExtensions.ReadOr<string>(card._cardSkill.getAimTypes(), 0, "aimDir");
        this.targetLayerBit = aimTypes.Contains("langRegion") ? UnityExtensions.EnumUtil(LayerKind.enemy) : UnityExtensions.EnumUtil(LayerKind.ray);
        float flyTime = range / this.flySpeed;
        this.skipColList = new HashSet<Game_XObj>();
        this.defaultGridCfg = GameFlow.CameraBounds.getCardFlyCfg();
        flyTween = TweenSettingsExtensions.OnComplete<TweenerCore<float, float, FloatOptions>>(TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(() => 0f, Value => this.MoveStep(Value), 92f, flyTime), Ease.Linear), () => this.OnTweenComplete());
    }
    public override void StartSkillCast(Game_XSkill_Inst skillInst, Vector3 dir) {
        this.dir = dir;
        CastRef = skillInst.get_Caster().Release(false);
        this.transform.up = dir;
        this.transform.localEulerAngles = CardDraw.NormalizeEuler(this.transform.localEulerAngles);
        // Multiplies the current scale, so each call to this method compounds the factor onto
        // whatever scale the transform already has.
        this.transform.localScale *= skillInst.ComputeDelayFactor();
        this.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.speed, 915f), 1356f);
        this.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), SkillParam2.collide, 1726f), 56f) + CardDraw.CalcStat(skillInst.rCaster, ModType.collideAdd, 560f);
        // The caster's pierce bonus is truncated toward zero by the int cast, so a bonus of 2.7
        // adds 2.
        this.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.aimError, 0), 1) + (int)CardDraw.CalcStat(skillInst.rCaster, ModType.pierceAdd, 1650f);
        UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), SkillParam2.pierceExtra, 122f) + CardDraw.CalcStat(skillInst.get_Caster(), ModType.pierceBonus, 756f), 1086f);
        float range = UnityExtensions.GetModValue<SkillParam2>(skillInst.get_Data(), SkillParam2.zoc, 461f);
        string aimType = UnityExtensions.GetModValue<SkillParam2>(skillInst.RawData(), SkillParam2.castType, "dungeon");
        this.bPassWall = aimType.Contains("");
        this.bPassAbyss = aimType.Contains("wave");
        // Falls back to GameFlow.Context when no caster is returned, so the layer check below
        // always has an object to read.
        Game_XObj aimXObj = skillInst.Caster();
        if (aimXObj == null) {
            aimXObj = GameFlow.Context;
        }
        UnityExtensions.ReadOr<string>(skillInst.ReadCastTypes(), 0, "");
        // Casters on the scene layer target the terrain mask, and every other layer targets the
        // Team mask.
        this.targetLayerBit = aimXObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.scene) ? UnityExtensions.EnumUtil(LayerKind.terrain) : UnityExtensions.EnumUtil(LayerKind.Team);
        float flyTime = range / this.flySpeed;
        this.skipColList = new HashSet<Game_XObj>();
        this.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
        // Ease.Unset leaves this tween on DOTween's configured default ease, so progress reaching
        // MoveStep need not be linear in time, unlike the card paths.
        flyTween = TweenSettingsExtensions.OnComplete<TweenerCore<float, float, FloatOptions>>(TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(() => 0f, Value => this.MoveStep(Value), 149f, flyTime), Ease.Unset), () => this.OnTweenComplete());
    }
    protected void PauseFly() {
        // The null-conditional skips the call when no start method has set CastRef.
        CastRef?.Hold(false);
    }
    protected void ResumeFly() {
        CastRef?.Release(true);
    }
    private void idRemove() {
        GameFlow.PoolRecycler.Recycle(this.gameObject);
        if (this.flyTween != null) {
            // Kill without completing, so OnTweenComplete does not run on this path.
            TweenExtensions.Kill(this.flyTween);
        }
        // Unity's overloaded equality treats a destroyed component as null, so this block is
        // skipped once the object has been destroyed.
        if (this != null) {
            Game_Fx fx = this.GetComponent<Game_Fx>();
            if (fx != null) {
                fx.fadeOut();
            } else {
                ObjectUtil.Recycle(this.gameObject);
            }
        }
    }
    private void KillFlyImmediate() {
        GameFlow.PoolRecycler.Recycle(this.gameObject);
        if (this.flyTween != null) {
            // Passing true completes the tween before killing it, which runs the OnComplete
            // callback and so OnTweenComplete before the effect is removed.
            TweenExtensions.Kill(this.flyTween, true);
        }
        if (this != null) {
            Game_Fx fx = this.GetComponent<Game_Fx>();
            if (fx != null) {
                // Objects with a Game_Fx leave through flyCmpxRemove here, while idRemove calls
                // fadeOut instead.
                fx.flyCmpxRemove();
            } else {
                ObjectUtil.Recycle(this.gameObject);
            }
        }
    }
}
}
