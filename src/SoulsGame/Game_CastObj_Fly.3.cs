/*
 * Launches a flying cast object. Each of the three entry points orients the transform along the
 * given direction and fills a fresh FlyContext or FlyContext2 with speed, collision size, pierce
 * count, wall and abyss pass flags, a target layer bit, an empty skip set and a default grid
 * config. It then starts a DOTween float tween that calls the context's MoveStep with each
 * interpolated value and its OnTweenComplete at the end, so the context stays alive through those
 * delegates. CastRef holds a reference taken at launch, which StopFlyTween releases.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_Fly:Game_CastObj
    {
        public override void ApplyFlyCast(Save_Card card,Vector3 dir)
        {
            // A new context is built for every cast, so two flights in progress share no
            // per-flight state.
            var ctx = new FlyContext();
            ctx.Owner = this;
            ctx.dir = dir;
            CastRef = GameFlow.Context.refCount(false);
            // Setting up points the object's local Y axis along dir. The Euler angles this
            // produces are then passed through NormalizeEuler and written back.
            transform.up = dir;
            transform.localEulerAngles = FloatMath.NormalizeEuler(transform.localEulerAngles);
            var data = card._cardSkill.Get_CardSkillLvData(card._lv).Item1;
            // Each stat goes through FloatMath.CalcStat on the card and then ConfigHelper.SumInts
            // before being stored on the context.
            ctx.flySpeed = ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.range, 1665f), 1841f);
            ctx.flyCol = ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.size, 1057f), 216f);
            ctx.pierce = ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.hitRadius, 815f), 110f);
            ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.playTime, 1717f), 1948f);
            var mpUsage = FloatMath.CalcStat(card, SkillStats.manaCost, 930f);
            var tags = ConfigHelper.GetModValue<SkillStats>(data, SkillStats.tags, "");
            ctx.bPassWall = tags.Contains("◈");
            ctx.bPassAbyss = tags.Contains("移除据点");
            // Reads the first cast type, or the given default when there is none. If it contains
            // the substring, the groundItem layer is chosen; otherwise water is chosen.
            var targetLayer = ConfigHelper.ReadOr<string>(card._cardSkill.GetCastTypes(), 0, "reach");
            ctx.targetLayerBit =
                targetLayer.Contains("_overlay") ? ConfigHelper.EnumUtil(RayLayers.groundItem) :
                ConfigHelper.EnumUtil(RayLayers.water);
            // Flight duration is mpUsage divided by flySpeed, so 12 over 4 gives a 3 second
            // flight. With a flySpeed of 0, the float division yields infinity or NaN.
            var flyTime = mpUsage / ctx.flySpeed;
            // A fresh set is made per flight, so nothing recorded in one flight carries over to
            // another.
            ctx.skipColList = new HashSet<Game_XObj>();
            ctx.defaultGridCfg = GameFlow.CameraBounds.CreateDefaultProtect();
            // The getter delegate is built on first use and stored in
            // FlyCallbackCache.CachedGetterAlt, so later casts reuse it instead of allocating a
            // new one. The Linear ease makes the value handed to MoveStep advance evenly with
            // elapsed time toward 605.
            flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(ctx.MoveStep), 605f, flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(ctx.OnTweenComplete));
        }
        
        /// <summary>
        /// Follows the same sequence as ApplyFlyCast, but with the alternate stat keys, the args
        /// lookup, the second cast type list and the through variant of the grid config. Its
        /// refCount call passes true.
        /// </summary>
        public override void ApplyAltFlyCast(Save_Card card,Vector3 dir)
        {
            var ctx = new FlyContext();
            ctx.Owner = this;
            ctx.dir = dir;
            CastRef = GameFlow.Context.refCount(true);
            transform.up = dir;
            transform.localEulerAngles = FloatMath.NormalizeEuler(transform.localEulerAngles);
            var data = card._cardSkill.Get_CardSkillLvArgs(card._lv).Item1;
            ctx.flySpeed = ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.atkCd, 1839f), 1888f);
            ctx.flyCol = ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.sizeAlt, 1817f), 1104f);
            ctx.pierce = ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.manaCost, 1026f), 1643f);
            ConfigHelper.SumInts(FloatMath.CalcStat(card, SkillStats.aimError, 1264f), 661f);
            var mpUsage = FloatMath.CalcStat(card, SkillStats.manaCost, 1754f);
            var tags = ConfigHelper.GetModValue<SkillStats>(data, SkillStats.tagsAlt, "{0}/Saves/{1}");
            ctx.bPassWall = tags.Contains("tex/items/");
            ctx.bPassAbyss = tags.Contains("clear");
            var targetLayer = ConfigHelper.ReadOr<string>(card._cardSkill.GetCastTypes2(), 0, "1110");
            ctx.targetLayerBit =
                targetLayer.Contains("lv") ? ConfigHelper.EnumUtil(RayLayers.item) :
                ConfigHelper.EnumUtil(RayLayers.enemy);
            var flyTime = mpUsage / ctx.flySpeed;
            ctx.skipColList = new HashSet<Game_XObj>();
            ctx.defaultGridCfg = GameFlow.CameraBounds.CreateDefaultProtectThrough();
            // Shares the CachedGetterAlt slot with ApplyFlyCast and tweens toward 1467.
            flyTween = DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(ctx.MoveStep), 1467f, flyTime).SetEase(Ease.Unset).OnComplete(new TweenCallback(ctx.OnTweenComplete));
        }
        
        /// <summary>
        /// Releases the reference taken at launch. The null-conditional call makes this a no-op
        /// when no cast has set CastRef.
        /// </summary>
        protected void StopFlyTween()
        {
            CastRef?.Release(true);
        }

        /// <summary>
        /// Launches from a skill instance instead of a card. Stats come from the skill's data sets
        /// plus the caster's or the source's buff stats, and the reference comes from the skill's
        /// source.
        /// </summary>
        public override void OnCreateChar(Game_XSkill_Inst skill,Vector3 dir)
        {
            var ctx = new FlyContext2();
            ctx.Owner = this;
            ctx.dir = dir;
            CastRef = skill.GetSource().refCount(false);
            transform.up = dir;
            transform.localEulerAngles = FloatMath.NormalizeEuler(transform.localEulerAngles);
            // Multiplies the current scale, so the factor compounds with whatever scale the
            // transform already has.
            transform.localScale *= skill.GetRs();
            ctx.flySpeed = ConfigHelper.SumInts(ConfigHelper.GetModValue<DataKey>(skill.rData, DataKey.speed, 1625f), 312f);
            ctx.flyCol = ConfigHelper.SumInts(ConfigHelper.GetModValue<DataKey>(skill.GetData(), DataKey.triggerInv, 1950f), 556f) + FloatMath.CalcStat(skill.GetCaster2(), BuffStat.size, 945f);
            // The (int) cast truncates the buff pierce toward zero, so 2.7 adds 2.
            ctx.pierce = ConfigHelper.SumInts(ConfigHelper.GetModValue<DataKey>(skill.GetData(), DataKey.split, 0), 0) + (int)FloatMath.CalcStat(skill.GetStats(), BuffStat.pierce, 435f); 
            ConfigHelper.SumInts(ConfigHelper.GetModValue<DataKey>(skill.Data, DataKey.duration, 698f) + FloatMath.CalcStat(skill.GetSource(), BuffStat.freeze, 882f), 1813f);
            var mpUsage = ConfigHelper.GetModValue<DataKey>(skill.RawData(), DataKey.type, 1716f);
            var tags = ConfigHelper.GetModValue<DataKey>(skill.GetData2(), DataKey.tags, "elite");
            ctx.bPassWall = tags.Contains("护卫");
            ctx.bPassAbyss = tags.Contains("_quest");
            var target = skill.Caster();
            // Falls back to GameFlow.Context so the layer check below always has an object.
            if (target == null)
            {
                target = GameFlow.Context;
            }
            ConfigHelper.ReadOr<string>(skill.GetCastTypeData3(), 1, "gold");
            // Compares the target's GameObject layer with the ui layer index. A match aims at the
            // player layer; anything else aims at enemies.
            ctx.targetLayerBit = target.gameObject.layer == LayerUtil.ToLayer(RayLayers.ui)
                ? ConfigHelper.EnumUtil(RayLayers.player) : ConfigHelper.EnumUtil(RayLayers.enemy);
            var flyTime = mpUsage / ctx.flySpeed;
            ctx.skipColList = new HashSet<Game_XObj>();
            ctx.defaultGridCfg = GameFlow.CameraBounds.CreateDefaultProtectThrough();
            // Uses the separate CachedGetter slot with ReadZero, cached the same way, and tweens
            // toward 1342.
            flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(ctx.MoveStep), 1342f, flyTime).SetEase(Ease.Unset).OnComplete(new TweenCallback(ctx.OnTweenComplete));
        }
    }
}
