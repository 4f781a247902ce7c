/*
 * Launches a falling cast object toward a point near a target and tears it down afterward. Each
 * StartSkyFall variant builds a new state object, shifts the target along a right-based offset
 * scaled by skill stats, puts this transform at target plus _fromPos, picks a target layer, then
 * starts a DOTween whose updates go to the state's UpdatePosition and whose end calls
 * OnFlyComplete. The variants differ in which card or skill-instance data, stats, easing and layer
 * test they use. FlyRefHandle and flyTween are fields shared with the show, hide, release and
 * cleanup helpers.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_SkyFall : Game_CastObj
    {
        public override void StartSkyFall(Save_Card card,UnityEngine.Vector3 pos)
        {
            // A fresh state per call gives each launch its own target and start position, while
            // flyTween is simply reassigned to the newest tween.
            var rr = new CastState();
            rr.owner = this;
            rr.targetPos = pos;
            // Only Item1 of the tuple from GetCastArgs for the card's level is used as stat data.
            var cardSkillData = card._cardSkill.GetCastArgs(card._lv).Item1;
            rr.hitRadius = GameUtil.GetModValue<SkillStats>(cardSkillData
            ,                  SkillStats.playTime, 1676f);
            var forwardf = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(cardSkillData
            ,                  SkillStats.pierce, 1093f), 573f);
            // The passed position is moved by the right-based offset, scaled by a factor that
            // takes forwardf, so stronger stat values shift the landing point further.
            rr.targetPos = rr.targetPos + GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.ScaleVector(1818f)) * GameUtil.ScaleVector(145f, forwardf);
            // The start point is derived from the already shifted target, and the transform is
            // moved there before the tween starts so the first update begins from it.
            rr.startPos = rr.targetPos + _fromPos;
            transform.position = rr.startPos;
            // The handle is the shared GameFlow.Context, hidden here and shown again only through
            // ShowEffect.
            this.FlyRefHandle = GameFlow.Context;
            FlyRefHandle.SetVisible(false);
            var resName = GameUtil.ReadOr<string>(card._cardSkill.rCastTypeData,0,"pfb/fx/");
            // Element 0 of rCastTypeData, or the fallback when absent, decides the layer by a
            // substring test.
            rr.targetLayerBit = (resName.Contains("移除"))?GameUtil.ToEnumLayer(LayerKind.voidness) 
            :GameUtil.ToEnumLayer((LayerKind)6);

            // Tweens from the ReadZeroAlt getter's value to the fixed end value over _flyTime,
            // linearly, feeding each value to rr.UpdatePosition.
            flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, rr.UpdatePosition, 1659f, _flyTime).SetEase(Ease.Linear).OnComplete(rr.OnFlyComplete);

        }

        void ShowEffect()
        {
            // The null-conditional makes this a no-op before any StartSkyFall call has set the
            // handle.
            FlyRefHandle?.SetVisible(true);
        }
        void ReleaseRefCount()
        {
            FlyRefHandle?.refCount(false);

        }
        /// <summary>
        /// Same flow as StartSkyFall but reads level args, uses the hitRadius stat, checks element
        /// 1 of the level resource names and uses Ease.Unset.
        /// </summary>
        public override void StartSkyFallLv(Save_Card card,UnityEngine.Vector3 pos)
        {
            {
                var rr = new CastState();
                rr.owner = this;
                rr.targetPos = pos;
                var cardSkillData = card._cardSkill.GetLevelArgs(card._lv).Item1;
                rr.hitRadius = GameUtil.GetModValue<SkillStats>(cardSkillData
                ,                  SkillStats.hitRadius, 1625f);
                var forwardf = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(cardSkillData
                ,                  SkillStats.pierce, 688f), 39f);
                rr.targetPos = rr.targetPos + GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.ScaleVector(235f)) * GameUtil.ScaleVector(80f, forwardf);
                rr.startPos = rr.targetPos + _fromPos;
                transform.position = rr.startPos;
                this.FlyRefHandle = GameFlow.Context;
                FlyRefHandle.SetVisible(false);
                var resName = GameUtil.ReadOr<string>(card._cardSkill.GetLvResNames(),1,"lv");
                rr.targetLayerBit = (resName.Contains("Unhandled clip wrap mode"))?GameUtil.ToEnumLayer((LayerKind)(-109)) 
                :GameUtil.ToEnumLayer(LayerKind.ui);
                flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, rr.UpdatePosition, 1830f, _flyTime).SetEase(Ease.Unset).OnComplete(rr.OnFlyComplete);
            }
        }
        /// <summary>
        /// Collect variant, which calls Release(false) on the context instead of hiding it.
        /// </summary>
        public override void StartSkyFallCollect(Save_Card card,UnityEngine.Vector3 pos)
        {
            var rr = new CastState();
            rr.owner = this;
            rr.targetPos = pos;
            var cardSkillData = card._cardSkill.GetCollectArgs(card._lv).Item1;
            rr.hitRadius = GameUtil.GetModValue<SkillStats>(cardSkillData
            ,                  SkillStats.atkTimes, 2f);
            var forwardf = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(cardSkillData
            ,                  SkillStats.atkCd, 518f), 765f);
            rr.targetPos = rr.targetPos + GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.ScaleVector(79f)) * GameUtil.ScaleVector(1009f, forwardf);
            rr.startPos = rr.targetPos + _fromPos;
            transform.position = rr.startPos;
            this.FlyRefHandle = GameFlow.Context;
            FlyRefHandle.Release(false);
            var resName = GameUtil.ReadOr<string>(card._cardSkill.GetCollectResNames(),0,"collect");
            rr.targetLayerBit = (resName.Contains("1_"))?GameUtil.ToEnumLayer((LayerKind)(-91)) 
            :GameUtil.ToEnumLayer(LayerKind.Effect);
            flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, rr.UpdatePosition, 89f, _flyTime).SetEase(Ease.Unset).OnComplete(rr.OnFlyComplete);
        }

        void HideEffect()
        {
            FlyRefHandle?.SetVisible(false);
        }
        /// <summary>
        /// Recycles first, then kills the tween without running its completion callback, then
        /// despawns or destroys the object.
        /// </summary>
        void CleanupFx()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if(flyTween != null)
            {
                flyTween.Kill(false);
            }
            // Unity's overloaded equality makes this false once the component is destroyed, so the
            // GetComponent call is skipped in that case.
            if(this != null)
            {
                var fx = GetComponent<Game_Fx>();
                if(fx != null)
                {
                    // A Game_Fx component takes priority and its Despawn replaces destruction,
                    // which is why the method returns here.
                    fx.Despawn();
                    return;
                }
                ObjectUtil.DestroyGameObject(gameObject);
            }
        }


        /// <summary>
        /// Skill-instance variant, which takes its data and caster stats from the running skill
        /// instead of a card.
        /// </summary>
        public override void StartSkyFallFromInst(Game_XSkill_Inst skillInst,UnityEngine.Vector3 pos)
        {
            {
                var rr = new FlyStateWithInst();
                rr.owner = this;
                rr.targetPos = pos;
                // The handle comes from the caster's Release(true) result and stays null when
                // GetCasterAlt returns null.
                FlyRefHandle = skillInst.GetCasterAlt()?.Release(true);
                // The hit radius adds a skill data stat to a stat calculated for the caster.
                rr.hitRadius = GameUtil.GetModValue<SkillStat>(skillInst.GetData3()
                ,SkillStat.zoc,788f) + StatCalculator.CalcStat(skillInst.GetCaster(), (BuffStat)(-101), 1664f);
                var forwardf = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skillInst.rData, (SkillStat)(-96), 878f) + StatCalculator.CalcStat(skillInst.Caster(), (BuffStat)(-71), 555f), 1844f);
                rr.targetPos = rr.targetPos + GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.ScaleVector(1745f)) * GameUtil.ScaleVector(1229f, forwardf);
                rr.startPos = rr.targetPos + _fromPos;
                transform.position = rr.startPos;
                var layerSource = skillInst.GetCasterAlt();
                // Without a caster, the shared context's layer decides the target layer instead.
                if(layerSource == null)
                {
                    layerSource = GameFlow.Context;
                }
                rr.targetLayerBit = (layerSource.gameObject.layer == LayerUtil.GetLayerIndex(LayerKind.scene))
                ?GameUtil.ToEnumLayer((LayerKind)32) 
                :GameUtil.ToEnumLayer(LayerKind.ui);
                // Uses the ReadZero getter, unlike the card variants, which use ReadZeroAlt.
                flyTween = DOTween.To(TweenCache.Instance.ReadZero, rr.UpdatePosition, 165f, _flyTime).SetEase(Ease.Linear).OnComplete(rr.OnFlyComplete);
            }
        }


        /// <summary>
        /// Scene variant, which reads level args, uses the flySpeed stat for the offset and falls
        /// back to an empty resource name.
        /// </summary>
        public override void StartSkyFallScene(Save_Card card,UnityEngine.Vector3 pos)
        {
            var rr = new CastState();
            rr.owner = this;
            rr.targetPos = pos;
            var cardSkillData = card._cardSkill.GetLevelArgs(card._lv).Item1;
            rr.hitRadius = GameUtil.GetModValue<SkillStats>(cardSkillData
            ,                  SkillStats.atkTimes, 824f);
            var forwardf = GameUtil.SumInts(GameUtil.GetModValue<SkillStats>(cardSkillData
            ,                  SkillStats.flySpeed, 610f), 1194f);
            rr.targetPos = rr.targetPos + GameUtil.OffsetByDirection(UnityEngine.Vector3.right, GameUtil.ScaleVector(1034f)) * GameUtil.ScaleVector(921f, forwardf);
            rr.startPos = rr.targetPos + _fromPos;
            transform.position = rr.startPos;
            this.FlyRefHandle = GameFlow.Context;
            FlyRefHandle.SetVisible(false);
            var resName = GameUtil.ReadOr<string>(card._cardSkill.GetResNames(),0,"");
            rr.targetLayerBit = (resName.Contains("已经没有敌人了"))?GameUtil.ToEnumLayer((LayerKind)(-61)) 
            :GameUtil.ToEnumLayer(LayerKind.scene);
            flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, rr.UpdatePosition, 653f, _flyTime).SetEase(Ease.Linear).OnComplete(rr.OnFlyComplete);
        }
        /// <summary>
        /// Identical to CleanupFx except that a Game_Fx component is returned through
        /// DespawnPooled.
        /// </summary>
        void CleanupFxPooled()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if(flyTween != null)
            {
                flyTween.Kill(false);
            }
            if(this != null)
            {
                var fx = GetComponent<Game_Fx>();
                if(fx != null)
                {
                    fx.DespawnPooled();
                    return;
                }
                ObjectUtil.DestroyGameObject(gameObject);
            }
        }
        void DisableEffect()
        {
            // Releases with false through the handle, and does nothing when no handle was
            // assigned.
            FlyRefHandle?.Release(false);
        }
    }
}
