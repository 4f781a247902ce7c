/*
 * Launches this object from a point offset above a target and moves it there with a DOTween float
 * tween, driven by a per-cast state object. Each Cast method follows the same order. It builds a
 * state, reads a hit radius and an offset scalar, shifts the target sideways and places the object
 * at target plus _fromPos. It then takes a reference handle, picks a target layer bit and starts
 * the tween. The state object receives every tween step and the completion callback. ReleaseEffect
 * tears the effect down, and RetainRef and ReleaseRef adjust the handle's count.
 */
using UnityEngine;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Game_CastObj_SkyFall : Game_CastObj
    {
        /// <summary>
        /// Card-driven variant: parameters come from the card skill's level data at card._lv, and
        /// the reference handle is the global GameFlow.Context rather than a caster.
        /// </summary>
        public override void CastFromCard(Save_Card card, Vector3 fromPos)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = fromPos;

            // Only Item1 of the returned tuple is used, as the parameter array for the lookups
            // below.
            object[] levelData = card._cardSkill.GetLevelData(card._lv).Item1;
            state.hitRadius = UnityExtensions.GetModValue<SkillParam>(levelData, SkillParam.range, 501f);
            float xTarget = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam>(levelData, SkillParam.aimError, 1799f), 1982f);
            // The landing point is shifted along a direction built from Vector3.right, scaled by
            // xTarget, before the start point is derived from it.
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(707f)) * UnityExtensions.ScaleVector(287f, xTarget);
            // startPos depends on the already shifted target, so these two assignments must stay
            // in this order.
            state.startPos = state.targetPos + _fromPos;
            // Moving the transform now keeps the first tween step from starting at the object's
            // previous position.
            this.transform.position = state.startPos;
            FlyRefHandle = GameFlow.Context;
            FlyRefHandle.refCount(true);
            string tag = UnityExtensions.ReadOr<string>(card._cardSkill.GetTags(), 0, "chest1");
            // The layer bit is player when the first tag contains "trade", otherwise ray.
            state.targetLayerBit = tag.Contains("trade")
                ? UnityExtensions.ToEnumLayer(LayerKind.player)
                : UnityExtensions.ToEnumLayer(LayerKind.ray);
            // Tweens a float from the ReadZeroAlt getter to 218f over _flyTime. Each step calls
            // state.UpdatePosition, and the end calls state.OnFlyComplete. Ease.Unset falls back
            // to DOTween's default ease.
            flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, state.UpdatePosition, 218f, this._flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(state.OnFlyComplete);
        }

        /// <summary>
        /// The object is handed to the pool recycler before the tween is stopped and the object
        /// destroyed.
        /// </summary>
        private void ReleaseEffect()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);

            if (flyTween != null)
            {
                // Kill(true) completes the tween before killing it, so OnFlyComplete still runs.
                flyTween.Kill(true);
            }

            // Unity's overloaded equality makes this false once the object has been destroyed,
            // which skips the component lookup.
            if (this != null)
            {
                var fx = GetComponent<Game_Fx>();
                if (fx != null)
                {
                    // A Game_Fx component handles its own destruction, so the direct destroy below
                    // is skipped.
                    fx.DestroyFx();
                    return;
                }
                ObjectUtil.DestroySafe(this.gameObject);
            }
        }

        /// <summary>
        /// Same flow as CastFromCard, but reads GetLevelArgs and uses Acquire(true) on the context.
        /// It chooses hud or Team by whether the second path contains "pfb/fx/", and tweens
        /// linearly to 1868f.
        /// </summary>
        public override void CastWithFx(Save_Card card, Vector3 fromPos)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = fromPos;

            object[] levelData = card._cardSkill.GetLevelArgs(card._lv).Item1;
            state.hitRadius = UnityExtensions.GetModValue<SkillParam>(levelData, SkillParam.atkTimes, 487f);
            float xTarget = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam>(levelData, SkillParam.atkCd, 897f), 171f);
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1531f)) * UnityExtensions.ScaleVector(1639f, xTarget);
            state.startPos = state.targetPos + this._fromPos;
            this.transform.position = state.startPos;
            FlyRefHandle = GameFlow.Context;
            FlyRefHandle.Acquire(true);
            string path = UnityExtensions.ReadOr<string>(card._cardSkill.GetPaths(), 1, "pfb/fx/");
            state.targetLayerBit = path.Contains("pfb/fx/")
                ? UnityExtensions.ToEnumLayer(LayerKind.hud)
                : UnityExtensions.ToEnumLayer(LayerKind.Team);
            flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, state.UpdatePosition, 1868f, this._flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(state.OnFlyComplete);
        }

        /// <summary>
        /// Instance-driven variant. Each value adds the instance's own data and a stat computed by
        /// CardDraw.CalcStat. The handle comes from the caster's Acquire(false) instead of the
        /// context.
        /// </summary>
        public override void CastInstSkyFall(Game_XSkill_Inst skillInst, Vector3 fromPos)
        {
            FlyStateWithInst state = new FlyStateWithInst();
            state.owner = this;
            state.targetPos = fromPos;

            Game_XObj caster = skillInst.FetchCaster();
            if (caster == null)
            {
                // When the skill has no caster, the global context stands in, both for the handle
                // and for the layer check below.
                caster = GameFlow.Context;
            }
            FlyRefHandle = caster.Acquire(false);
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.trigger, 1337f) + CardDraw.CalcStat(skillInst.GetStatSource(), ModType.Hp, 450f);
            float xTarget = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData2(), SkillParam2.fallDistance, 1141f) + CardDraw.CalcStat(skillInst.GetModSource(), ModType.Range, 1690f), 1119f);
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1516f)) * UnityExtensions.ScaleVector(1517f, xTarget);
            state.startPos = state.targetPos + this._fromPos;
            this.transform.position = state.startPos;
            // A second caster lookup, through GetCaster, decides the layer. It uses the same
            // context fallback, so scene is never null here.
            Game_XObj scene = skillInst.GetCaster();
            if (scene == null)
            {
                scene = GameFlow.Context;
            }
            // A caster on the ui layer targets ground, any other layer targets scene.
            state.targetLayerBit = scene.gameObject.layer == LayerUtil.ToLayer(LayerKind.ui)
                ? UnityExtensions.ToEnumLayer(LayerKind.ground)
                : UnityExtensions.ToEnumLayer(LayerKind.scene);
            flyTween = DOTween.To(TweenCache.Instance.ReadZero, state.UpdatePosition, 7f, _flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(state.OnFlyComplete);
        }

        private void RetainRef()
        {
            // The null-conditional makes this a no-op before any Cast method has set the handle.
            FlyRefHandle?.refCount(true);
        }

        private void ReleaseRef()
        {
            // Counterpart of RetainRef, passing false to refCount.
            FlyRefHandle?.refCount(false);
        }

        /// <summary>
        /// Both the hit radius and the offset scalar read SkillParam.hitRadius, differing only in
        /// the third argument. The layer is overlay when the second description contains "desc",
        /// otherwise Effect.
        /// </summary>
        public override void CastUiTarget(Save_Card card, Vector3 fromPos)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = fromPos;

            object[] levelData = card._cardSkill.GetLevelValues(card._lv).Item1;
            state.hitRadius = UnityExtensions.GetModValue<SkillParam>(levelData, SkillParam.hitRadius, 16f);
            float xTarget = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam>(levelData, SkillParam.hitRadius, 1173f), 1617f);
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(509f)) * UnityExtensions.ScaleVector(1138f, xTarget);
            state.startPos = state.targetPos + this._fromPos;
            this.transform.position = state.startPos;
            FlyRefHandle = GameFlow.Context;
            FlyRefHandle.Acquire(true);
            string desc = UnityExtensions.ReadOr<string>(card._cardSkill.GetDescs(), 1, "tex/ui/");
            state.targetLayerBit = desc.Contains("desc")
                ? UnityExtensions.ToEnumLayer(LayerKind.overlay)
                : UnityExtensions.ToEnumLayer(LayerKind.Effect);
            flyTween = DOTween.To(TweenCache.Instance.ReadZeroAlt, state.UpdatePosition, 594f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(state.OnFlyComplete);
        }

        /// <summary>
        /// Like CastInstSkyFall, but the handle, the two stats and the layer check each use a
        /// different caster accessor. A caster on the scene layer targets background, any other
        /// targets ui.
        /// </summary>
        public override void CastInstUi(Game_XSkill_Inst skillInst, Vector3 fromPos)
        {
            FlyStateWithInst state = new FlyStateWithInst();
            state.owner = this;
            state.targetPos = fromPos;

            Game_XObj caster = skillInst.get_Caster();
            if (caster == null)
            {
                caster = GameFlow.Context;
            }
            FlyRefHandle = caster.Acquire(false);
            state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData2(), SkillParam2.zoc, 62f) + CardDraw.CalcStat(skillInst.GetCaster(), ModType.Radius, 534f);
            float xTarget = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.GetData(), SkillParam2.spread, 875f) + CardDraw.CalcStat(skillInst.Caster(), ModType.Distance, 1870f), 512f);
            state.targetPos = state.targetPos + UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(122f)) * UnityExtensions.ScaleVector(1327f, xTarget);
            state.startPos = state.targetPos + this._fromPos;
            this.transform.position = state.startPos;
            Game_XObj scene = skillInst.FetchCaster();
            if (scene == null)
            {
                scene = GameFlow.Context;
            }
            state.targetLayerBit = scene.gameObject.layer == LayerUtil.ToLayer(LayerKind.scene)
                ? UnityExtensions.ToEnumLayer(LayerKind.background)
                : UnityExtensions.ToEnumLayer(LayerKind.ui);
            flyTween = DOTween.To(TweenCache.Instance.ReadZero, state.UpdatePosition, 510f, _flyTime)
                .SetEase(Ease.Unset)
                .OnComplete(state.OnFlyComplete);
        }
    }
}
