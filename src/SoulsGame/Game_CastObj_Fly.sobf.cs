/*
 * Launches a flying cast object in three variants (wave, def, wall) and tears it down in three
 * ways. Each cast method fills a new FlyContext with speed, collision size, pierce, pass flags and
 * a target layer bit taken from the card's stats and parameters. It then starts a DOTween tween
 * that calls the context's MoveStep each update and OnTweenComplete at the end. The flyTween and
 * CastRef fields link a cast to its teardown: CompleteFly, CancelFly and DestroyFly kill flyTween,
 * and ReleaseCaster releases CastRef.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_CastObj_Fly : Game_CastObj
    {
        /// <summary>
        /// Ends the flight normally: returns the object to the pool, kills the tween, then hands
        /// the object to its Game_Fx to finish, or destroys it when there is none.
        /// </summary>
        private void CompleteFly()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                // Passing true completes the tween before killing it, so it jumps to its end value
                // and its OnComplete callback runs.
                flyTween.Kill(true);
            }

            // Unity's overloaded equality makes this compare equal to null once the object is
            // destroyed, so the component lookup is skipped for an object that is already gone.
            if (this != null)
            {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.FinishFx();
                    // Returning here leaves the object's cleanup to the Game_Fx instead of
                    // destroying it directly.
                    return;
                }
                ObjectUtil.DestroyObject(gameObject);
            }
        }

        protected void ReleaseCaster()
        {
            // CastRef is null until one of the cast methods has run, and the null-conditional call
            // then does nothing.
            CastRef?.Release(true);
        }

        /// <summary>
        /// Builds the flight state for a wave cast and starts its tween; the def and wall methods
        /// follow the same steps with their own stats, parameters and layers.
        /// </summary>
        public override void CastWaveFly(Save_Card hitCard, Vector3 dir)
        {
            var context = new FlyContext();
            context.Owner = this;
            context.dir = dir;
            // CastRef is stored on the object so ReleaseCaster can release it later.
            CastRef = GameFlow.Context.refCount(false);
            // Points the object's local up axis along dir, then passes the resulting local Euler
            // angles through CardDraw.NormalizeEuler.
            transform.up = context.dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            object[] castParams = hitCard._cardSkill.GetWaveParams(hitCard._lv).Item1;
            context.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.hitRadius, 318f), 1598f);
            context.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.waveColSize, 1649f), 1830f);
            context.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.aimError, 1205f), 1774f);
            // Computed the same way as the fields above, but the result is discarded.
            UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.manaCost, 242f), 1654f);
            float range = CardDraw.CalcStat(hitCard, SkillParam.range, 472f);
            string moveTags = UnityExtensions.GetModValue<SkillParam>(castParams, SkillParam.waveMoveTags, "wave");
            // Both pass flags come from substring checks on one tag string, so a single string can
            // switch on either, both or neither.
            context.bPassWall = moveTags.Contains("dungeon");
            context.bPassAbyss = moveTags.Contains("金币不够");
            string targetTag = UnityExtensions.ReadOr<string>(hitCard._cardSkill.GetWaveArgs(), 1, "audio/snd/");
            // Targets every layer when the cast argument contains the checked tag, and only the
            // enemy layer otherwise.
            context.targetLayerBit = targetTag.Contains("clear")
                ? UnityExtensions.EnumUtil(LayerKind.all)
                : UnityExtensions.EnumUtil(LayerKind.enemy);
            // Duration is distance over speed: a range of 10 at speed 5 gives 2 seconds. A speed
            // of zero yields infinity (or NaN when range is also 0) instead of throwing.
            float flyTime = range / context.flySpeed;
            // A new empty set for each cast, so nothing recorded during an earlier flight carries
            // over.
            context.skipColList = new HashSet<Game_XObj>();
            context.defaultGridCfg = GameFlow.CameraBounds.GetWaveGridCfg();
            // The getter delegate is created once and cached on FlyCallbackCache, so later casts
            // reuse it. A linear ease advances the tween at a constant rate, keeping flight speed
            // steady over flyTime.
            flyTween = DOTween.To(
                    FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = FlyCallbackCache.Instance.ReadZeroAlt),
                    context.MoveStep, 1377f, flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(context.OnTweenComplete);
        }

        /// <summary>
        /// Aborts the flight. Kill(false) stops the tween without completing it, so OnTweenComplete
        /// does not run, and the Game_Fx is stopped rather than finished.
        /// </summary>
        private void CancelFly()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(false);
            }

            if (this != null)
            {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.StopFx();
                    return;
                }
                ObjectUtil.DestroyObject(gameObject);
            }
        }

        /// <summary>
        /// Same teardown as CancelFly, except that the Game_Fx is recycled instead of stopped.
        /// </summary>
        private void DestroyFly()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(false);
            }

            if (this != null)
            {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.RecycleFx();
                    return;
                }
                ObjectUtil.DestroyObject(gameObject);
            }
        }

        /// <summary>
        /// Def variant: uses the def parameters and def collision size, and picks between the ally
        /// and player layers.
        /// </summary>
        public override void CastDefFly(Save_Card hitCard, Vector3 dir)
        {
            var context = new FlyContext();
            context.Owner = this;
            context.dir = dir;
            CastRef = GameFlow.Context.GetCasterRef(false);
            transform.up = context.dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            object[] castParams = hitCard._cardSkill.GetDefParams(hitCard._lv).Item1;
            context.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.hitRadius, 1745f), 1052f);
            context.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.defColSize, 1419f), 1962f);
            context.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.flySpeed, 645f), 867f);
            UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.flySpeed, 1656f), 1807f);
            float range = CardDraw.CalcStat(hitCard, SkillParam.range, 107f);
            string moveTags = UnityExtensions.GetModValue<SkillParam>(castParams, SkillParam.defMoveTags, "def");
            context.bPassWall = moveTags.Contains("noBlock");
            context.bPassAbyss = moveTags.Contains("lv");
            string targetTag = UnityExtensions.ReadOr<string>(hitCard._cardSkill.GetCastArgs(), 0, ")");
            context.targetLayerBit = targetTag.Contains("tex/items/")
                ? UnityExtensions.EnumUtil(LayerKind.ally)
                : UnityExtensions.EnumUtil(LayerKind.player);
            float flyTime = range / context.flySpeed;
            context.skipColList = new HashSet<Game_XObj>();
            context.defaultGridCfg = GameFlow.CameraBounds.GetGridCfg();
            flyTween = DOTween.To(
                    FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = FlyCallbackCache.Instance.ReadZeroAlt),
                    context.MoveStep, 501f, flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(context.OnTweenComplete);
        }

        /// <summary>
        /// Wall variant: speed comes from the flySpeed stat, and the target is either the ground or
        /// the water layer.
        /// </summary>
        public override void CastWallFly(Save_Card hitCard, Vector3 dir)
        {
            var context = new FlyContext();
            context.Owner = this;
            context.dir = dir;
            CastRef = GameFlow.Context.GetCasterRef(false);
            transform.up = context.dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            object[] castParams = hitCard._cardSkill.GetWallParams(hitCard._lv).Item1;
            context.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.flySpeed, 942f), 839f);
            context.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.wallColSize, 575f), 1459f);
            context.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.hitRadius, 1464f), 1802f);
            UnityExtensions.SumInts(CardDraw.CalcStat(hitCard, SkillParam.pierce, 1149f), 1984f);
            float range = CardDraw.CalcStat(hitCard, SkillParam.range, 1515f);
            string moveTags = UnityExtensions.GetModValue<SkillParam>(castParams, SkillParam.wallMoveTags, "警告：队伍成员未完全恢复生命值");
            context.bPassWall = moveTags.Contains("_gFogDensity");
            context.bPassAbyss = moveTags.Contains("event");
            string targetTag = UnityExtensions.ReadOr<string>(hitCard._cardSkill.GetCastArgs(), 1, "wall");
            context.targetLayerBit = targetTag.Contains("aimEnemy")
                ? UnityExtensions.EnumUtil(LayerKind.ground)
                : UnityExtensions.EnumUtil(LayerKind.water);
            float flyTime = range / context.flySpeed;
            context.skipColList = new HashSet<Game_XObj>();
            context.defaultGridCfg = GameFlow.CameraBounds.GetGridCfg();
            // Unlike the other two variants, this tween sets Ease.Unset rather than Ease.Linear,
            // so its motion is not forced to a constant rate.
            flyTween = DOTween.To(
                    FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = FlyCallbackCache.Instance.ReadZeroAlt),
                    context.MoveStep, 1905f, flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(context.OnTweenComplete);
        }
    }
}
