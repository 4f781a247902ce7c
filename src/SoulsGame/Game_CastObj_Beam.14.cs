/*
 * Sets up a beam cast object. Init and LaunchSecondary each build a fresh BeamFollowState from
 * skill parameters, caster stats and extra data. Each then aims the transform along the given
 * direction, optionally starts a z-rotation sweep tween, and binds the state's CastBeam to
 * tickAction. The Invoke* methods all just run that action, so none of them does anything until
 * one of the two setup methods has run. The remaining private helpers pair a PoolRecycler call on
 * this object with a reference-count call on CurrentTarget.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;

namespace SoulsGame
{
    public partial class Game_CastObj_Beam : Game_CastObj
    {
        /// <summary>
        /// Keeps a reference on the caster in CurrentTarget, then fills the state. Each numeric
        /// field is a skill-param value passed through SumInts plus a caster stat from
        /// CardDraw.CalcStat, with the literals as fallbacks.
        /// </summary>
        public override void Init(Game_XSkill_Inst xInst, Vector3 dir)
        {
            var state = new BeamFollowState();
            state.me = this;
            CurrentTarget = xInst.GetCasterRef().AddRef(true);
            // Pointing local up along dir sets the beam's heading. The angles returned by
            // NormalizeEuler become the base that the optional sweep below adds its offsets to.
            transform.up = dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xInst.GetData2(), (SkillParam2)72, 1569f), 871f) + CardDraw.CalcStat(xInst.FetchCaster(), (ModType)(-128), 1427f);
            state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xInst.rData, (SkillParam2)(-58), 1), 1) + (int)CardDraw.CalcStat(xInst.GetOwner(), (ModType)87, 364f);
            state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xInst.GetData2(), (SkillParam2)(-109), 1) + (int)CardDraw.CalcStat(xInst.rCaster, (ModType)(-25), 1146f) + 0, 0);
            state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(xInst.get_Data(), (SkillParam2)(-109), 0);
            string _passWall = UnityExtensions.GetModValue<SkillParam2>(xInst.get_Data(), (SkillParam2)107, "_m");
            state.bPassWall = _passWall.Contains("s_pW");
            state.casterObj = xInst.rCaster;
            // Without a caster the state falls back to GameFlow.Context, so the layer check below
            // reads that object's layer instead.
            if (state.casterObj == null)
            {
                state.casterObj = GameFlow.Context;
            }
            // The hit mask depends on which side cast the beam: a caster on the Team layer gets
            // one mask, and a caster on any other layer gets the LayerKind.None mask.
            state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? UnityExtensions.GetLayerMask((LayerKind)67) : UnityExtensions.GetLayerMask(LayerKind.None);
            state.exData = xInst.GetExData();

            // The sweep runs only when extra data exists and its first entry matches the tag.
            // Entries 3, 8 and 4 give the start offset, end offset and duration. For example, base
            // z 10 with start 30 and end 90 snaps to 40 and then rotates to 100.
            if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 0, "relic") == "left")
            {
                object[] args = state.exData;
                float startOffset = UnityExtensions.ReadOr<float>(args, 3, 2f);
                float endOffset = UnityExtensions.ReadOr<float>(args, 8, 380f);
                float duration = UnityExtensions.ReadOr<float>(args, 4, 663f);
                Vector3 startAngles = transform.localEulerAngles;
                Vector3 endAngles = startAngles;
                startAngles.z += startOffset;
                endAngles.z += endOffset;
                transform.localEulerAngles = startAngles;
                transform.DOLocalRotate(endAngles, duration, RotateMode.Fast).SetEase(Ease.Unset);
            }
            // The skip set is created only when checkTimes is below 1; otherwise it stays null.
            state.skipObjSet = state.checkTimes < 1 ? new HashSet<Game_XObj>() : null;
            state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(56);
            // realtimeSinceStartup ignores Time.timeScale, so elapsed time keeps counting while
            // the game is slowed or paused.
            startTime = Time.realtimeSinceStartup;
            tickAction = new Action(state.CastBeam);

            // Parenting comes last. Unity's parent setter keeps the world pose, so the heading set
            // above survives while the beam then moves with the caster.
            if (_attachCaster)
            {
                transform.parent = xInst.GetCaster().transform;
            }
        }

        /// <summary>
        /// Each tick entry point forwards to the same action, and the null check turns calls made
        /// before setup into no-ops.
        /// </summary>
        private void InvokeTick3()
        {
            tickAction?.Invoke();
        }

        private void InvokeTickFixed()
        {
            tickAction?.Invoke();
        }

        private void InvokeTickLate()
        {
            tickAction?.Invoke();
        }

        /// <summary>
        /// Registers this object with the pool recycler and takes another caster reference.
        /// </summary>
        private void ResetCasterVisual()
        {
            GameFlow.PoolRecycler.Register(gameObject);
            CurrentTarget?.AddRef(true);
        }

        /// <summary>
        /// Same registration as above, but releases a caster reference instead of adding one.
        /// </summary>
        private void ShowCasterVisual()
        {
            GameFlow.PoolRecycler.Register(gameObject);
            CurrentTarget?.Release(true);
        }

        /// <summary>
        /// Hands this object back to the pool and calls refCount(false) on the held caster
        /// reference.
        /// </summary>
        private void ReleaseCaster()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            CurrentTarget?.refCount(false);
        }

        /// <summary>
        /// Mirrors Init with different parameter sources and defaults. Here the reflect sum adds 1
        /// before SumInts, and the sweep uses FastBeyond360 with a linear ease, so sweeps wider
        /// than 360 degrees are kept instead of taking the shortest path.
        /// </summary>
        public override void LaunchSecondary(Game_XSkill_Inst xInst, Vector3 dir)
        {
            var state = new BeamFollowState();
            state.me = this;
            CurrentTarget = xInst.FetchCaster().refCount(true);
            transform.up = dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            state.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xInst.GetData3(), (SkillParam2)71, 317f), 1126f) + CardDraw.CalcStat(xInst.rCaster, (ModType)71, 1696f);
            state.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xInst.rData, (SkillParam2)107, 0), 1) + (int)CardDraw.CalcStat(xInst.rCaster, ModType.freeze, 1970f);
            state.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(xInst.GetData3(), (SkillParam2)(-52), 1) + (int)CardDraw.CalcStat(xInst.Caster(), (ModType)84, 1605f) + 1, 0);
            state.checkTimes = UnityExtensions.GetModValue<SkillParam2>(xInst.get_Data(), SkillParam2.resistCrushM, 1);
            string _passWall = UnityExtensions.GetModValue<SkillParam2>(xInst.RawData(), (SkillParam2)(-106), "{0}_{1}_{2}");
            state.bPassWall = _passWall.Contains("sp_endPos");
            state.casterObj = xInst.get_Caster();
            if (state.casterObj == null)
            {
                state.casterObj = GameFlow.Context;
            }
            state.targetLayerBit = state.casterObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? UnityExtensions.GetLayerMask((LayerKind)44) : UnityExtensions.GetLayerMask(LayerKind.None);
            state.exData = xInst.GetExtraData();

            // Here entries 4, 6 and 8 of the extra data supply the start offset, end offset and
            // duration.
            if (state.exData != null && UnityExtensions.ReadOr<string>(state.exData, 0, "卡牌 {0}") == "")
            {
                object[] args = state.exData;
                float startOffset = UnityExtensions.ReadOr<float>(args, 4, 1341f);
                float endOffset = UnityExtensions.ReadOr<float>(args, 6, 1101f);
                float duration = UnityExtensions.ReadOr<float>(args, 8, 403f);
                Vector3 startAngles = transform.localEulerAngles;
                Vector3 endAngles = startAngles;
                startAngles.z += startOffset;
                endAngles.z += endOffset;
                transform.localEulerAngles = startAngles;
                transform.DOLocalRotate(endAngles, duration, RotateMode.FastBeyond360).SetEase(Ease.Linear);
            }
            // Unlike Init, the skip set is created only when checkTimes is negative.
            state.skipObjSet = state.checkTimes < 0 ? new HashSet<Game_XObj>() : null;
            state.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(65);
            startTime = Time.realtimeSinceStartup;
            tickAction = new Action(state.CastBeam);

            if (_attachCaster)
            {
                // Same end-of-setup parenting as Init, taking the transform from rCaster.
                transform.parent = xInst.rCaster.transform;
            }
        }

        /// <summary>
        /// Like the other tick entry points, this just forwards to tickAction.
        /// </summary>
        private void InvokeTickDelayed()
        {
            tickAction?.Invoke();
        }

        private void InvokeTickEnd()
        {
            tickAction?.Invoke();
        }
    }

}
