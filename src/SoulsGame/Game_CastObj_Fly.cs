/*
 * Launches a projectile object along a direction and cleans it up afterwards. Each Fire method
 * builds a fresh FlyContext2, orients and scales the transform, fills the context from skill stats
 * and buff stats, and starts a DOTween tween. The tween drives context.MoveStep each frame and
 * calls context.OnTweenComplete at the end. The tween is kept in flyTween so that RecycleFlyFx can
 * kill it.
 */
using UnityEngine;
using System.Collections.Generic;
using Config;
using DG.Tweening;
using UnityExtend;
using System;
using System.Linq;
using Framework.EC;
using Sirenix.OdinInspector;

namespace SoulsGame
{
    public partial class Game_CastObj_Fly : Game_CastObj
    {
        /// <summary>
        /// Holds the running flight tween from the last Fire call, so RecycleFlyFx can stop it; it
        /// stays null until a Fire method has run.
        /// </summary>
        protected Tweener flyTween;

        #region 特效bullet子类特有
        /// <summary>
        /// Hands the object back to the pool and kills the flight tween. It then retires the
        /// attached Game_Fx if there is one, and otherwise destroys the GameObject.
        /// </summary>
        private void RecycleFlyFx()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                // With DOTween, Kill(true) completes the tween before killing it, so the context's
                // OnTweenComplete runs here.
                flyTween.Kill(true);
            }

            // Unity's overloaded equality makes this false once the component has been destroyed,
            // so the GetComponent lookup is skipped in that case.
            if (this != null)
            {
                Game_Fx parent = GetComponent<Game_Fx>();

                if (parent != null)
                {
                    parent.Retire();
                }
                else
                {
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
        }

        /// <summary>
        /// Fires the standard projectile. The tween's duration comes from the hit radius divided by
        /// the fly speed, and the target layer depends on the owner's layer.
        /// </summary>
        public override void FireSkill(Game_XSkill_Inst ownerXSkill, Vector3 flyDir)
        {
            FlyContext2 context = new FlyContext2();
            context.Owner = this;
            context.dir = flyDir;
            CastRef = ownerXSkill.get_Caster().refCount(false);
            // Points the transform's local Y axis along the flight direction before the Euler
            // angles are normalised.
            transform.up = context.dir;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            transform.localScale *= ownerXSkill.GetScale();

            context.flySpeed = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(ownerXSkill.RawData(), SkillStat.flySpeed, 1388f), 222f);
            context.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(ownerXSkill.get_Data(), SkillStat.flyCol, 1224f), 737f) + StatCalculator.CalcStat(ownerXSkill.GetSource(), BuffStat.flyColBonus, 1395f);
            context.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(ownerXSkill.rData, SkillStat.pierce, 1), 1) + (int)StatCalculator.CalcStat(ownerXSkill.Caster(), BuffStat.parryHold, 33f);
            GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(ownerXSkill.rData, SkillStat.pierceExtra, 935f) + StatCalculator.CalcStat(ownerXSkill.get_Caster(), BuffStat.parryBreak, 1886f), 1427f);
            float range = GameUtil.GetModValue<SkillStat>(ownerXSkill.GetData3(), SkillStat.hitRadius, 1781f);

            string effectStateStr = GameUtil.GetModValue<SkillStat>(ownerXSkill.RawData(), SkillStat.effectState, Config.Game_XSkillSubsConfig.EffectState_Wall);
            // The pass-wall and pass-abyss flags depend only on whether these markers appear in
            // the effect-state string; neither flag excludes the other.
            context.bPassWall = effectStateStr.Contains("Ⅵ");
            context.bPassAbyss = effectStateStr.Contains("{0}");

            Game_XObj owner = ownerXSkill.GetCasterAlt();

            // When the skill has no caster, GameFlow.Context acts as owner, so the layer check
            // below always has a GameObject to read.
            if (owner == null)
            {
                owner = GameFlow.Context;
            }

            GameUtil.ReadOr<string>(ownerXSkill.GetCastTypeData3(), 0, "{0} x{1}");
            // A player-layer owner gets the monster layer as its target, and any other owner gets
            // the water layer.
            context.targetLayerBit = owner.gameObject.layer == LayerUtil.GetLayer(LayerKind.player) ? GameUtil.EnumUtil((Enum)LayerKind.monster) : GameUtil.EnumUtil((Enum)LayerKind.water);

            // Duration is distance over speed; for example, a range of 10 at a flySpeed of 5 gives
            // a 2-second tween.
            float time = range / context.flySpeed;

            // A new set for each shot, so objects skipped by one projectile never affect another.
            context.skipColList = new HashSet<Game_XObj>();
            context.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGridCfg();

            // The getter delegate is built once and cached in FlyCallbackCache, so later shots
            // reuse it. The setter, context.MoveStep, receives the linearly eased value for each
            // step.
            flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DG.Tweening.Core.DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), context.MoveStep, 374f, time).SetEase(Ease.Linear).OnComplete(context.OnTweenComplete);
        }

        /// <summary>
        /// Does the same as FireSkill but reads the wall stats, uses the wall grid config and sets
        /// Ease.Unset.
        /// </summary>
        public override void FireWallSkill(Game_XSkill_Inst ownerXSkill, Vector3 flyDir)
        {
            FlyContext2 context = new FlyContext2();
            context.Owner = this;
            context.dir = flyDir;
            CastRef = ownerXSkill.GetCaster().AddRef(true);
            transform.up = context.dir;
            transform.localEulerAngles = StatCalculator.NormalizeEuler(transform.localEulerAngles);
            transform.localScale *= ownerXSkill.GetCooldown();

            context.flySpeed = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(ownerXSkill.GetData2(), SkillStat.wallFlySpeed, 1830f), 1852f);
            context.flyCol = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(ownerXSkill.GetData(), SkillStat.wallFlyCol, 89f), 1360f) + StatCalculator.CalcStat(ownerXSkill.GetOwnerObj(), BuffStat.wallFlyColBonus, 1524f);

            context.pierce = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(ownerXSkill.RawData(), SkillStat.wallPierce, 0), 1) + (int)StatCalculator.CalcStat(ownerXSkill.GetCasterAlt(), BuffStat.wallPierceBonus, 1709f);
            GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(ownerXSkill.rData, SkillStat.wallPierceExtra, 1206f) + StatCalculator.CalcStat(ownerXSkill.Caster(), BuffStat.wallParryBonus, 1732f), 337f);
            float range = GameUtil.GetModValue<SkillStat>(ownerXSkill.rData, SkillStat.range, 854f);

            string effectStateStr = GameUtil.GetModValue<SkillStat>(ownerXSkill.GetData3(), SkillStat.wallEffectState, "saveCardData");
            context.bPassWall = effectStateStr.Contains("trade");
            context.bPassAbyss = effectStateStr.Contains("all");

            Game_XObj owner = ownerXSkill.FetchCaster();
            if (owner == null)
            {
                owner = GameFlow.Context;
            }

            GameUtil.ReadOr<string>(ownerXSkill.GetCastTypeData(), 0, "wall");
            // An owner on the water layer gets the wall layer as its target, and any other owner
            // gets the fx layer.
            context.targetLayerBit = owner.gameObject.layer == LayerUtil.GetLayer(LayerKind.water) ? GameUtil.EnumUtil((Enum)LayerKind.wall) : GameUtil.EnumUtil((Enum)LayerKind.fx);

            // Uses the same distance-over-speed rule as FireSkill, here with the range stat.
            float time = range / context.flySpeed;

            context.skipColList = new HashSet<Game_XObj>();
            context.defaultGridCfg = GameFlow.CameraBounds.GetWallGridCfg();

            flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DG.Tweening.Core.DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), context.MoveStep, 1819f, time).SetEase(Ease.Unset).OnComplete(context.OnTweenComplete);
        }
        #endregion
    }
}
