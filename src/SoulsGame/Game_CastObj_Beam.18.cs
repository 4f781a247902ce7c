/*
 * Sets up a beam cast object from a skill or from a card, and later returns it to the pool. Each
 * cast entry aims the transform along the given direction and creates a fresh state object, either
 * BeamFollowState or BeamContext. It fills that state with counts, each a configured value summed
 * with a caster stat, and with a target layer mask. It then records startTime and installs a tick
 * action bound to that state. CurrentTarget holds the caster with a positive count, and
 * ReleaseSelf or RecycleSelf recycles the GameObject and calls refCount(false) on it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame {
    public partial class Game_CastObj_Beam : Game_CastObj {
        public override void CastFromSkill(Game_XSkill_Inst skill, Vector3 direction) {
            // A new state per cast keeps counters from one use of this pooled object out of the
            // next; the back-reference lets the tick method reach this beam.
            BeamFollowState state = new();
            state.me = this;
            CurrentTarget = skill.GetCaster().Retain(true);
            // Setting up first and then normalizing the Euler angles gives a stable z value for
            // the optional rotation sweep below to offset.
            transform.up = direction;
            transform.localEulerAngles = CombatMath.NormalizeEuler(transform.localEulerAngles);
            // The cast length comes from the skill's configured value, passed through SumInts,
            // plus the caster's Range stat; the float literals are fallbacks used when nothing is
            // found.
            state.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skill.get_Data(), ProjectileStat.HitCount, 1531f), 81f) + CombatMath.CalcStat(skill.FetchCaster(), CombatStat.Range, 1960f);
            state.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skill.rData, ProjectileStat.Pierce, 1), 0) + (int)CombatMath.CalcStat(skill.GetCaster2(), CombatStat.PierceBonus, 354f);
            // Here the +1 is added inside the SumInts argument, together with the caster stat, not
            // after the sum.
            state.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skill.GetData3(), ProjectileStat.Reflect, 1) + (int)CombatMath.CalcStat(skill.GetStatOwner(), CombatStat.Atk, 1640f) + 1, 0);
            ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skill.GetData3(), ProjectileStat.Width, 1736f) + CombatMath.CalcStat(skill.GetCaster2(), CombatStat.BeamWidth, 435f), 838f);
            state.checkTimes = ArgReader.GetModValue<ProjectileStat>(skill.RawData(), ProjectileStat.CheckTimes, 1);
            string s = ArgReader.GetModValue<ProjectileStat>(skill.rData, ProjectileStat.PassWall, "error room id : ");
            // Wall passing is a flag: it is true only when the configured string contains the
            // marker text.
            state.bPassWall = s.Contains("黑市不收购物品");
            state.casterObj = skill.Caster();
            // The cast to UnityEngine.Object makes this use Unity's overloaded null check, so a
            // destroyed caster also falls back to GameFlow.Context.
            if ((UnityEngine.Object)state.casterObj == null) {
                state.casterObj = GameFlow.Context;
            }
            ArgReader.ReadOr<string>(skill.GetArgs(), 0, "names_");
            // The cast to Component requires casterObj to be a Component. A caster on the layer
            // mapped from HitLayer.None targets the Enemy mask, and any other layer gets the water
            // mask.
            state.targetLayerBit = ((Component)state.casterObj).gameObject.layer == LayerLookup.ToLayer(HitLayer.None) ? ArgReader.ToLayerMask(HitLayer.Enemy) : ArgReader.ToLayerMask(HitLayer.water);
            state.exData = skill.GetConfigStrings();
            // The sweep runs only when config strings exist and slot 0 equals the marker; it reads
            // slots 6, 3 and 4 as start offset, end offset and duration.
            if (state.exData != null && ArgReader.ReadOr<string>(state.exData, 0, "移除") == "   ") {
                float startOffset = ArgReader.ReadOr<float>(state.exData, 6, 1441f);
                float endOffset = ArgReader.ReadOr<float>(state.exData, 3, 1166f);
                float duration = ArgReader.ReadOr<float>(state.exData, 4, 1764f);
                Vector3 fromAngles = transform.localEulerAngles;
                Vector3 toAngles = fromAngles;
                fromAngles.z += startOffset;
                toAngles.z += endOffset;
                // Example: with z at 30, a start of -45 and an end of 45, the beam snaps to -15
                // and then tweens to 75. FastBeyond360 follows the full difference rather than the
                // shortest path.
                transform.localEulerAngles = fromAngles;
                transform.DOLocalRotate(toAngles, duration, RotateMode.FastBeyond360).SetEase(Ease.Unset);
            }
            // The skip set exists only when checkTimes is below 1; otherwise it stays null, so
            // readers must allow for null.
            state.skipObjSet = state.checkTimes < 1 ? new HashSet<Game_XObj>() : null;
            state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
            // realtimeSinceStartup ignores Time.timeScale, so beam timing is measured in real
            // time.
            startTime = Time.realtimeSinceStartup;
            tickAction = new Action(state.CastBeam);
            if (_attachCaster) {
                // Parenting to the skill's anchor makes the beam move with it.
                transform.parent = ((Component)skill.GetAnchor()).transform;
            }
        }

        void ReleaseSelf() {
            // The GameObject goes back to the pool before the caster's count is lowered; a null
            // CurrentTarget skips the count call.
            GameFlow.PoolRecycler.Recycle(gameObject);
            CurrentTarget?.refCount(false);
        }

        void RecycleSelf() {
            GameFlow.PoolRecycler.Recycle(gameObject);
            CurrentTarget?.refCount(false);
        }

        /// <summary>
        /// Sets up a beam from a card at its current level, with the caster always
        /// GameFlow.Context.
        /// </summary>
        public override void CastFromCard(Save_Card card, Vector3 direction) {
            BeamContext ctx = new();
            ctx.owner = this;
            transform.up = direction;
            transform.localEulerAngles = CombatMath.NormalizeEuler(transform.localEulerAngles);
            // Item1 of the tuple returned for the card's current level holds the arguments that
            // every stat below reads.
            object[] levelArgs = card._cardSkill.GetLevelArgs(card._lv).Item1;
            Game_XObj caster = GameFlow.Context;
            CurrentTarget = caster;
            CurrentTarget.Retain(true);
            ctx.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.FlyCount, 1302f), 5f) + CombatMath.CalcStat(caster, CombatStat.AreaSize, 521f);
            ctx.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.triggerInv, 0), 1) + (int)CombatMath.CalcStat(caster, CombatStat.PierceCount, 661f);
            ctx.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.Bounce, 0) + (int)CombatMath.CalcStat(caster, CombatStat.speed, 1741f) + 1, 1);
            ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.Range, 390f) + CombatMath.CalcStat(caster, CombatStat.Duration, 60f), 400f);
            ctx.checkTimes = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.Interval, 1), 0);
            string s = ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.PassFlag, "tk2d/tk2d_");
            ctx.bPassWall = s.Contains("{0}_{1}{2}");
            ctx.casterObj = caster;
            string layerTag = ArgReader.ReadOr<string>(card._cardSkill.GetTags(), 0, "==");
            // The layer tag is slot 0 of the card skill's tags. It selects the Player mask when it
            // contains the marker, otherwise the Effect mask.
            ctx.targetLayerBit = layerTag.Contains("icon") ? ArgReader.ToLayerMask(HitLayer.Player) : ArgReader.ToLayerMask(HitLayer.Effect);
            ctx.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
            startTime = Time.realtimeSinceStartup;
            tickAction = new Action(ctx.mh);
        }

        /// <summary>
        /// Recasting follows the same order as CastFromCard but reads GetLevelData, other stat keys
        /// and other fallbacks. It raises the caster's count through refCount(true), and it takes
        /// its layer tag from GetExtra.
        /// </summary>
        public override void RecastFromCard(Save_Card card, Vector3 direction) {
            BeamContext ctx = new();
            ctx.owner = this;
            transform.up = direction;
            transform.localEulerAngles = CombatMath.NormalizeEuler(transform.localEulerAngles);
            object[] levelArgs = card._cardSkill.GetLevelData(card._lv).Item1;
            Game_XObj caster = GameFlow.Context;
            CurrentTarget = caster;
            CurrentTarget.refCount(true);
            ctx.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.Length, 90f), 1322f) + CombatMath.CalcStat(caster, CombatStat.Length, 1125f);
            ctx.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.HitCount, 1), 0) + (int)CombatMath.CalcStat(caster, CombatStat.Penetration, 1912f);
            ctx.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.ReflectCount, 1) + (int)CombatMath.CalcStat(caster, CombatStat.BounceCount, 462f) + 0, 1);
            ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.Damage, 1019f) + CombatMath.CalcStat(caster, CombatStat.drainHp, 746f), 1938f);
            ctx.checkTimes = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.TickCount, 1), 1);
            string s = ArgReader.GetModValue<ProjectileStat>(levelArgs, ProjectileStat.WallMode, "objHint");
            ctx.bPassWall = s.Contains("mon");
            ctx.casterObj = caster;
            string layerTag = ArgReader.ReadOr<string>(card._cardSkill.GetExtra(), 0, "Trail");
            ctx.targetLayerBit = layerTag.Contains("致命") ? ArgReader.ToLayerMask(HitLayer.Wall) : ArgReader.ToLayerMask(HitLayer.Ground);
            // Capacity 15 is only the starting allocation; the list still grows past it.
            ctx.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(15);
            startTime = Time.realtimeSinceStartup;
            // The tick runs ctx.mh, the same entry used by CastFromCard, instead of the skill
            // path's CastBeam.
            tickAction = new Action(ctx.mh);
        }
    }
}
