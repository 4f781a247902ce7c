/*
 * Launches a pooled flying object from one of three sources (a skill instance, a saved card or a
 * skill effect). Each launch fills a fresh context with direction, speed, collision size, pierce
 * count, pass flags, a target layer mask and a grid config. It then starts a DOTween float tween
 * whose setter is the context's MoveStep and whose completion calls the context's OnTweenComplete.
 * CastRef holds a reference-counted caster handle for the flight, which ReleaseRef or
 * ReleaseRefOnDestroy gives back. The two end routines hand the object to the pool recycler, force
 * the tween to finish, and then finish, recycle or destroy it.
 */
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_CastObj_Fly : Game_CastObj
    {
        /// <summary>
        /// Sets up a fresh FlyContext2 on every call, so no flight state carries over from an
        /// earlier launch of this pooled object.
        /// </summary>
        public override void LaunchFromSkill(Game_XSkill_Inst skill, UnityEngine.Vector3 dir)
        {
            var context = new FlyContext2();
            context.Owner = this;
            context.dir = dir;
            CastRef = skill.get_Caster().Release(true);
            // Setting transform.up aims the object's local up axis along dir; the angles this
            // produces are then passed through CardDraw.NormalizeEuler and written back, so the
            // two lines must stay in this order.
            transform.up = context.dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            // Multiplies the current scale rather than assigning it, so the factor applies on top
            // of whatever scale the object already has.
            transform.localScale *= skill.ComputeDelayFactor();

            context.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.flyCol, 533f), 415f);
            // The collision value is the skill's modded value plus the caster's flyColAdd stat.
            context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.rData, SkillParam2.triggerPeriod, 964f), 1741f) + CardDraw.CalcStat(
                    skill.rCaster,
                    ModType.flyColAdd,
                    114f);

            // The int cast truncates the caster's pierceAdd stat toward zero, e.g. 2.7 becomes 2,
            // before it is added to the skill's pierce value.
            context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.pierce, 1), 0) + (int)CardDraw.CalcStat(
                    skill.GetCaster(),
                    ModType.pierceAdd,
                    1759f);

            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.cd, 330f) + CardDraw.CalcStat(
                    skill.GetCaster2(),
                    ModType.termAdd,
                    1032f), 1002f);

            float rangeMin = UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.rangeMin, 766f);

            string playTime = UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.playTime, "castle");
            // Both flags come from substring tests on the same mode string, so both, either or
            // neither can be set.
            context.bPassWall = playTime.Contains("self");

            context.bPassAbyss = playTime.Contains("hitSkill");


            // Falls back to GameFlow.Context when the skill has no caster, so the layer test below
            // always has an object to read.
            var caster = skill.rCaster;
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            UnityExtensions.ReadOr<string>(skill.GetCastTypeData3(), 0, "Unable to find any tk2dUICameras, and no cameras are connected to the tk2dUIManager. You will not be able to interact with the UI.");
            // The caster's layer picks the mask: a caster on the ui layer targets uiTarget, any
            // other caster targets Team.
            context.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.ui) ?
                UnityExtensions.EnumUtil(LayerKind.uiTarget) :
                UnityExtensions.EnumUtil(LayerKind.Team);
            // Flight time is distance over speed, e.g. rangeMin 10 at flySpeed 5 gives a 2-second
            // tween; under float division a flySpeed of 0 gives infinity, or NaN when rangeMin is
            // also 0.
            var timer = rangeMin / context.flySpeed;
            // Each launch gets its own empty set, so entries added during one flight are never
            // shared with another.
            context.skipColList = new System.Collections.Generic.HashSet<Game_XObj>();
            context.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGrid();
            // The getter delegate is created once and cached in FlyCallbackCache, so later
            // launches reuse it. MoveStep receives the interpolated value each update, and the
            // linear ease makes it change at a constant rate.
            flyTween = DOTween.To(
                        FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DG.Tweening.Core.DOGetter<float>(FlyCallbackCache.Instance.ReadZero)),
                        new DG.Tweening.Core.DOSetter<float>(context.MoveStep),
                        1752f,
                        timer)
                 .SetEase(Ease.Linear).OnComplete(context.OnTweenComplete);
        }

        /// <summary>
        /// The null-conditional makes this a no-op when no launch has assigned CastRef.
        /// </summary>
        protected void ReleaseRef()
        {
            CastRef?.refCount(false);
        }


        public override void LaunchFromCard2(Save_Card card, UnityEngine.Vector3 dir)
        {
            var context = new FlyContext();
            context.Owner = this;
            context.dir = dir;
            // The reference is taken from GameFlow.Context, not from the card, because a card
            // launch has no caster of its own.
            CastRef = GameFlow.Context.refCount(true);
            transform.up = context.dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            // Item1 of the card skill's data for the card's current level supplies the pass-mode
            // string read below.
            object[] levelData = card._cardSkill.GetLevelData(card._lv).Item1;

            context.flySpeed = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.hitRadius, 1997f), 820f);

            context.flyCol = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.flyCol, 1170f), 1241f);


            context.pierce = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.atkTimes, 560f), 38f);


            UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.range, 365f), 1545f);

            float rangeMin = CardDraw.CalcStat(card, SkillParam.manaCost, 188f);
            
            string playTime = UnityExtensions.GetModValue<SkillParam>(levelData, SkillParam.passMode, "magic_charge");
            context.bPassWall = playTime.Contains("kill");
            context.bPassAbyss = playTime.Contains("Pause Camera");


            string castType = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastTypeName(), 0, "必须放置于空地");
            // Unlike the skill paths, the mask depends on the card skill's cast-type name and not
            // on any caster's layer.
            context.targetLayerBit = castType.Contains("Stop Random Spawns") ?
                UnityExtensions.EnumUtil(LayerKind.cardTarget) :
                UnityExtensions.EnumUtil(LayerKind.Team);

            var timer = rangeMin / context.flySpeed;
            context.skipColList = new System.Collections.Generic.HashSet<Game_XObj>();
            context.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGrid();
            // Uses the separately cached ReadZeroAlt getter, so this path and the skill paths each
            // keep their own cached delegate.
            flyTween = DOTween.To(
                            FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DG.Tweening.Core.DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)),
                            new DG.Tweening.Core.DOSetter<float>(context.MoveStep),
                            1264f,
                            timer)
                         .SetEase(Ease.Linear).OnComplete(context.OnTweenComplete);
        }

        public override void LaunchFromSkillFx(Game_XSkill_Inst skill, UnityEngine.Vector3 dir)
        {
            var context = new FlyContext2();
            context.Owner = this;
            context.dir = dir;
            CastRef = skill.FetchCaster().refCount(true);
            transform.up = context.dir;
            transform.localEulerAngles = CardDraw.NormalizeEuler(transform.localEulerAngles);
            // The effect path scales by the skill's rFlyFxScale instead of the delay factor.
            transform.localScale *= skill.rFlyFxScale;

            context.flySpeed = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.fxFlySpeed, 220f), 1212f);
            context.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.fxFlyCol, 485f), 1960f) + CardDraw.CalcStat(skill.GetFlyColSource(), ModType.fxFlyColAdd, 1659f);
            context.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.fxPierce, 0), 0) + (int)CardDraw.CalcStat(skill.GetPierceSource(), ModType.fxPierceAdd, 712f);
            UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.fxTerm, 1758f) + CardDraw.CalcStat(skill.GetCaster2(), ModType.fxTermAdd, 113f), 774f);

            float rangeMin = UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.hitRadius, 25f);
            string playTime = UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.fxPassMode, "no camp id: ");
            context.bPassWall = playTime.Contains("tn");
            context.bPassAbyss = playTime.Contains("ParticleSysDisplayCanvas");


            var caster = skill.Caster();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }

            UnityExtensions.ReadOr<string>(skill.CastTypeParts(), 0, " repeat");
            // A caster on the scene layer targets sceneTarget; any other caster gets
            // LayerKind.None.
            context.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.scene) ?
                UnityExtensions.EnumUtil(LayerKind.sceneTarget) :
                UnityExtensions.EnumUtil(LayerKind.None);

            var timer = rangeMin / context.flySpeed;
            context.skipColList = new System.Collections.Generic.HashSet<Game_XObj>();
            context.defaultGridCfg = GameFlow.CameraBounds.GetDefaultGridAlt();
            flyTween = DOTween.To(
                        FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DG.Tweening.Core.DOGetter<float>(FlyCallbackCache.Instance.ReadZero)),
                        new DG.Tweening.Core.DOSetter<float>(context.MoveStep),
                        1560f,
                        timer)
                 .SetEase(Ease.Unset).OnComplete(context.OnTweenComplete);
        }


        /// <summary>
        /// Ends a flight by finishing its Game_Fx; OnFlyEndedRecycle below differs only in
        /// recycling the effect instead.
        /// </summary>
        private void OnFlyEnded()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                // Kill(true) jumps the tween to its end and fires its OnComplete, the context's
                // OnTweenComplete, before killing it.
                flyTween.Kill(true);
            }
            // Unity's overloaded equality makes this false once the component has been destroyed,
            // which skips the effect lookup.
            if (this != null)
            {
                var fx = this.GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.Finish();
                }
                else
                {
                    // Objects without a Game_Fx component are destroyed outright instead.
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
        }

        private void OnFlyEndedRecycle()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }
            if (this != null)
            {
                var fx = this.GetComponent<Game_Fx>();
                if (fx != null)
                {
                    // Hands the effect back through Recycle rather than Finish, unlike OnFlyEnded.
                    fx.Recycle();
                }
                else
                {
                    ObjectUtil.DestroyObject(gameObject);
                }
            }
        }

        /// <summary>
        /// Gives back the same reference as ReleaseRef and is equally a no-op when CastRef is null.
        /// </summary>
        protected void ReleaseRefOnDestroy()
        {
            CastRef?.refCount(false);
        }
    }
}
