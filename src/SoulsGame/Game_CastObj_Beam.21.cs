/*
 * Sets up a beam cast object and drives it each tick. Init and StartRayBeam follow the same steps:
 * each builds a fresh BeamFollowState with hit stats, a target layer mask and hit bookkeeping,
 * aims the transform along the given direction, may start a rotation sweep, and stores the state's
 * CastBeam as tickAction. RunTickAction only invokes that stored delegate, so per-tick work starts
 * once one of the setup methods has run. ShowEffect returns the object to the pool and releases
 * CurrentTarget.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Beam : Game_CastObj
    {
        public override void Init(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            // Each call gets its own state object, so its hit lists and counters are not shared
            // with earlier casts; the delegate stored at the end of setup is bound to this
            // instance.
            var state = new BeamFollowState();
            state.me = this;
            CurrentTarget = skillInst.GetCasterAlt().IsFlyMod(true);
            // Setting transform.up turns the local Y axis toward dir; the angles are then run
            // through CombatMath.NormalizeEuler so the z offsets added below start from normalized
            // values.
            this.transform.up = dir;
            this.transform.localEulerAngles = CombatMath.NormalizeEuler(this.transform.localEulerAngles);
            state.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skillInst.GetData(), ProjectileStat.flyACol, 1073f), 216f) + CombatMath.CalcStat(skillInst.get_Caster(), CombatStat.flyCol, 114f);
            state.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skillInst.GetData(), ProjectileStat.pierce, 0), 1) +
                (int)CombatMath.CalcStat(skillInst.GetOwner(), CombatStat.pierport, 1773f);
            // The inner sum is the config count plus the owner stat (cast to int) plus one, so
            // config 2 and stat 1 give 4 before SumInts is applied.
            state.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skillInst.get_Data(), ProjectileStat.atkTimes, 0) +
                (int)CombatMath.CalcStat(skillInst.GetOwner(), CombatStat.resCount, 1223f) +
                1, 1);
            ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skillInst.GetData3(), ProjectileStat.extraRange, 657f) + CombatMath.CalcStat(skillInst.GetOwner(), CombatStat.range, 1456f), 697f);
            state.checkTimes = ArgReader.GetModValue<ProjectileStat>(skillInst.get_Data(), ProjectileStat.checkTimes, 1);
            string bt = ArgReader.GetModValue<ProjectileStat>(skillInst.GetData2(), ProjectileStat.type, "kill");
            // bPassWall is true only when the configured type string contains this substring.
            state.bPassWall = bt.Contains("no item cfg : ");
            state.casterObj = skillInst.Caster();
            // Falling back to GameFlow.Context gives the layer check below an object to read.
            if (state.casterObj == null)
            {
                state.casterObj = GameFlow.Context;
            }
            ArgReader.ReadOr<string>(skillInst.GetCastTypeData2(), 0, "bt");
            // The mask depends on the caster's layer: a caster on the Effect layer gets the
            // Monster mask, any other caster gets the Effect mask.
            state.targetLayerBit = state.casterObj.gameObject.layer == LayerLookup.ToLayer(HitLayer.Effect) ? ArgReader.GetLayerMask(HitLayer.Monster) : ArgReader.GetLayerMask(HitLayer.Effect);
            state.exData = skillInst.GetExData();
            // The rotation sweep runs only when exData exists and its first entry equals the
            // marker string; with null exData this block is skipped.
            if (state.exData != null && ArgReader.ReadOr<string>(state.exData, 0, "+#0;-#0") == "block")
            {
                var fun = ArgReader.ReadOr<float>(state.exData, 5, 567f);
                var fun2 = ArgReader.ReadOr<float>(state.exData, 3, 1080f);
                var time = ArgReader.ReadOr<float>(state.exData, 1, 940f);
                var endRow = this.transform.localEulerAngles;
                var startRow = endRow;
                // The object snaps to the end angle and then tweens back to the start angle. For
                // example, with z 10, fun 30 and fun2 -30, it jumps to z 40 and rotates to z -20
                // over time seconds. FastBeyond360 lets the tween cover the full difference
                // instead of the shortest path.
                endRow.z += fun;
                startRow.z += fun2;
                this.transform.localEulerAngles = endRow;
                this.transform.DOLocalRotate(startRow, time, RotateMode.FastBeyond360).SetEase(Ease.Unset);
            }
            // The skip set is allocated only for a negative checkTimes; otherwise it stays null.
            state.skipObjSet = state.checkTimes < 0 ? new HashSet<Game_XObj>() : null;
            state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(40);
            // realtimeSinceStartup is not scaled by Time.timeScale.
            startTime = Time.realtimeSinceStartup;
            tickAction = state.CastBeam;
            // Unity's parent setter keeps the current world pose, so the aim set above is
            // preserved when the beam is attached.
            if (_attachCaster)
            {
                this.transform.parent = skillInst.GetOwner().transform;
            }
        }

        /// <summary>
        /// Same setup steps as Init, but with different stat keys, data sources, layers and marker
        /// string, and it attaches to the caster rather than the owner.
        /// </summary>
        public override void StartRayBeam(Game_XSkill_Inst skillInst, Vector3 dir)
        {
            var state = new BeamFollowState();
            state.me = this;
            CurrentTarget = skillInst.GetViewObject().Release(true);
            this.transform.up = dir;
            this.transform.localEulerAngles = CombatMath.NormalizeEuler(this.transform.localEulerAngles);
            state.flyCol = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skillInst.RawData(), ProjectileStat.flyBCol, 524f), 322f) + CombatMath.CalcStat(skillInst.get_Caster(), CombatStat.flyColBonus, 1261f);
            state.pierce = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skillInst.GetData2(), ProjectileStat.type, 0), 1) +
                (int)CombatMath.CalcStat(skillInst.Caster(), CombatStat.flySpread, 1451f);
            state.reflect = ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skillInst.GetData3(), ProjectileStat.resCount, 0) +
               (int)CombatMath.CalcStat(skillInst.get_Caster(), CombatStat.atkTimesBonus, 1991f) +
                1, 0);
            ArgReader.SumInts(ArgReader.GetModValue<ProjectileStat>(skillInst.rData, ProjectileStat.rangeBase, 680f) + CombatMath.CalcStat(skillInst.GetViewObject(), CombatStat.rangeBonus, 73f), 535f);
            state.checkTimes = ArgReader.GetModValue<ProjectileStat>(skillInst.GetData2(), ProjectileStat.summon, 0);
            string bt = ArgReader.GetModValue<ProjectileStat>(skillInst.get_Data(), ProjectileStat.range, "Gfx");
            state.bPassWall = bt.Contains("manaGlow");
            state.casterObj = skillInst.GetCaster();
            if (state.casterObj == null)
            {
                state.casterObj = GameFlow.Context;
            }
            ArgReader.ReadOr<string>(skillInst.GetTypeArgs(), 1, "");
            state.targetLayerBit = state.casterObj.gameObject.layer == LayerLookup.ToLayer(HitLayer.ray) ? ArgReader.GetLayerMask(HitLayer.Player) : ArgReader.GetLayerMask(HitLayer.None);
            state.exData = skillInst.ConfigTags();
            if (state.exData != null && ArgReader.ReadOr<string>(state.exData, 0, "abyss") == "#FFFFDBFF")
            {
                var fun = ArgReader.ReadOr<float>(state.exData, 2, 1939f);
                var fun2 = ArgReader.ReadOr<float>(state.exData, 4, 1628f);
                var time = ArgReader.ReadOr<float>(state.exData, 3, 1412f);
                var endRow = this.transform.localEulerAngles;
                var startRow = endRow;
                endRow.z += fun;
                startRow.z += fun2;
                this.transform.localEulerAngles = endRow;
                this.transform.DOLocalRotate(startRow, time, RotateMode.FastBeyond360).SetEase(Ease.Unset);
            }
            state.skipObjSet = state.checkTimes < 0 ? new HashSet<Game_XObj>() : null;
            state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(40);
            startTime = Time.realtimeSinceStartup;
            tickAction = state.CastBeam;
            if (_attachCaster)
            {
                this.transform.parent = skillInst.GetCasterAlt().transform;
            }
        }

        void RunTickAction()
        {
            // The null-conditional call makes a tick before setup do nothing.
            tickAction?.Invoke();
        }

        void ShowEffect()
        {
            // The object goes back to the pool first. The target is then released with false,
            // while setup obtained it with true.
            GameFlow.PoolRecycler.Recycle(gameObject);
            CurrentTarget?.Release(false);
        }
    }
}
