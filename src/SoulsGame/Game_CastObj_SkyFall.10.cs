/*
 * Launches a falling cast object toward a target point for several kinds of card casts. Each
 * Launch method reads the card skill's arguments for the card's level and derives a hit radius and
 * a scaled rightward shift of the target. It then places the object at the shifted target plus
 * _fromPos and picks a layer bit by testing one name or path entry of the skill. Last, it starts a
 * DOTween value tween over _flyTime whose setter is that launch's CastState.UpdatePosition and
 * whose completion runs OnFlyComplete. flyEffect, taken from GameFlow.Context, is shared state
 * that each launch overwrites and that the two private helpers hide.
 */
using System;
using DG.Tweening;
using UnityEngine;
namespace SoulsGame
{
    public partial class Game_CastObj_SkyFall : Game_CastObj
    {
        /// <summary>
        /// Duration in seconds of every fly tween started here; serialized so it can be set per
        /// instance, with 1 as the default.
        /// </summary>
        [SerializeField] private float _flyTime = 1;
        /// <summary>
        /// Each launch builds its own CastState, and the tween's setter and completion callback act
        /// on that state. A later launch therefore leaves an earlier state alone, but it does
        /// replace flyTween and flyEffect on this object.
        /// </summary>
        public override void LaunchSoundTarget(Save_Card card, Vector3 target)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = target;
            object[] args = card._cardSkill.GetSoundTargetArgs(card._lv).Item1;
            // The range stat becomes the hit radius, with the given number passed to GetModValue
            // as its fallback.
            state.hitRadius = GameUtil.GetModValue<SkillStats>(args, SkillStats.range, 1934f);
            float scale = GameUtil.CombineValues(GameUtil.GetModValue<SkillStats>(args, SkillStats.flySpeed, 1027f), 1670f);
            // The target is shifted along Vector3.right by a length that depends on the scale just
            // computed. This has to happen before startPos is set, because startPos is measured
            // from the shifted target.
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(168f)) * GameUtil.ScaleVector(718f, scale);
            state.startPos = state.targetPos + _fromPos;
            // Placing the object at the start point before the tween begins keeps it from showing
            // at its old position for a frame.
            transform.position = state.startPos;
            flyEffect = GameFlow.Context;
            flyEffect.SetVisible(true);
            string path = GameUtil.ReadOr<string>(card._cardSkill.GetSoundPaths(), 0, "");
            // A sound path containing audio/snd/ selects a separate layer. Any other path,
            // including an empty fallback, selects the Team layer.
            state.targetLayerBit = path.Contains("audio/snd/") ? GameUtil.ToEnumLayer((LayerKind)(-119)) : GameUtil.ToEnumLayer(LayerKind.Team);
            // The getter delegate is built once and cached on TweenCache, so later launches reuse
            // it instead of allocating a new one. The linear ease keeps the fall speed constant
            // over _flyTime.
            flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = TweenCache.Instance.ReadZeroAlt), state.UpdatePosition, 460f, _flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }
        /// <summary>
        /// Hides the shared fly effect; the null-conditional call does nothing before any launch
        /// has assigned flyEffect.
        /// </summary>
        private void ResetFlyEffect()
        {
            flyEffect?.SetVisible(false);
        }
        
        /// <summary>
        /// Same sequence as LaunchSoundTarget, except the radius comes from the manaCost stat, the
        /// scale from atkTimes, and the effect is hidden rather than shown.
        /// </summary>
        public override void LaunchUnknownTarget(Save_Card card, Vector3 target)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = target;
            object[] args = card._cardSkill.GetUnknownTargetArgs(card._lv).Item1;
            state.hitRadius = GameUtil.GetModValue<SkillStats>(args, SkillStats.manaCost, 1627f);
            float scale = GameUtil.CombineValues(GameUtil.GetModValue<SkillStats>(args, SkillStats.atkTimes, 335f), 865f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(352f)) * GameUtil.ScaleVector(1210f, scale);
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            flyEffect = GameFlow.Context;
            flyEffect.SetVisible(false);
            string path = GameUtil.ReadOr<string>(card._cardSkill.GetUnknownNames(), 0, "");
            // Names containing Unknown select a separate layer; all others go to the Effect layer.
            state.targetLayerBit = path.Contains("Unknown") ? GameUtil.ToEnumLayer((LayerKind)(-20)) : GameUtil.ToEnumLayer(LayerKind.Effect);
            flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = TweenCache.Instance.ReadZeroAlt), state.UpdatePosition, 1768f, _flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }
        /// <summary>
        /// Same sequence again, but the effect is set through refCount instead of SetVisible, and
        /// the resource path is read from index 1 rather than 0.
        /// </summary>
        public override void LaunchCardTexture(Save_Card card, Vector3 target)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = target;
            object[] args = card._cardSkill.GetCardTextureArgs(card._lv).Item1;
            state.hitRadius = GameUtil.GetModValue<SkillStats>(args, SkillStats.flySpeed, 1621f);
            float scale = GameUtil.CombineValues(GameUtil.GetModValue<SkillStats>(args, SkillStats.playTime, 352f), 822f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(411f)) * GameUtil.ScaleVector(1126f, scale);
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            flyEffect = GameFlow.Context;
            flyEffect.refCount(false);
            // If the fallback "temp" is returned, it lacks tex/cards/ and so selects the Effect
            // layer below.
            string path = GameUtil.ReadOr<string>(card._cardSkill.GetResourcePaths(), 1, "temp");
            state.targetLayerBit = path.Contains("tex/cards/") ? GameUtil.ToEnumLayer((LayerKind)(-95)) : GameUtil.ToEnumLayer(LayerKind.Effect);
            flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = TweenCache.Instance.ReadZeroAlt), state.UpdatePosition, 1694f, _flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }
        /// <summary>
        /// Default launch: the radius comes from the aimError stat, the scale from the hitRadius
        /// stat, and the effect is set through refCount(true).
        /// </summary>
        public override void LaunchDefaultTarget(Save_Card card, Vector3 target)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = target;
            object[] args = card._cardSkill.GetDefaultTargetArgs(card._lv).Item1;
            state.hitRadius = GameUtil.GetModValue<SkillStats>(args, SkillStats.aimError, 1516f);
            float scale = GameUtil.CombineValues(GameUtil.GetModValue<SkillStats>(args, SkillStats.hitRadius, 1138f), 832f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(251f)) * GameUtil.ScaleVector(882f, scale);
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            flyEffect = GameFlow.Context;
            flyEffect.refCount(true);
            string path = GameUtil.ReadOr<string>(card._cardSkill.GetResourcePaths(), 0, "");
            state.targetLayerBit = path.Contains("") ? GameUtil.ToEnumLayer((LayerKind)116) : GameUtil.ToEnumLayer((LayerKind)7);
            flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = TweenCache.Instance.ReadZeroAlt), state.UpdatePosition, 1253f, _flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }
        
        /// <summary>
        /// Behaves the same as ResetFlyEffect: it hides flyEffect only if one has been assigned.
        /// </summary>
        private void StopFlyEffect()
        {
            flyEffect?.SetVisible(false);
        }

        /// <summary>
        /// Crisis launch: the radius comes from the hitRadius stat and the scale from atkCd, and it
        /// reads the crisis name at index 1.
        /// </summary>
        public override void LaunchCrisisTarget(Save_Card card, Vector3 target)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = target;
            object[] args = card._cardSkill.GetCrisisTargetArgs(card._lv).Item1;
            state.hitRadius = GameUtil.GetModValue<SkillStats>(args, SkillStats.hitRadius, 198f);
            float scale = GameUtil.CombineValues(GameUtil.GetModValue<SkillStats>(args, SkillStats.atkCd, 1731f), 1971f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(110f)) * GameUtil.ScaleVector(1141f, scale);
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            flyEffect = GameFlow.Context;
            flyEffect.SetVisible(true);
            string path = GameUtil.ReadOr<string>(card._cardSkill.GetCrisisNames(), 1, "");
            state.targetLayerBit = path.Contains("危机·") ? GameUtil.ToEnumLayer((LayerKind)83) : GameUtil.ToEnumLayer((LayerKind)7);
            // Ease.Unset leaves the curve to DOTween's default ease rather than linear, so this
            // fall need not move at a constant speed.
            flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = TweenCache.Instance.ReadZeroAlt), state.UpdatePosition, 1063f, _flyTime).SetEase(Ease.Unset).OnComplete(state.OnFlyComplete);
        }

        /// <summary>
        /// Money launch: the radius comes from atkTimes, the scale from playTime, and the effect is
        /// hidden.
        /// </summary>
        public override void LaunchMoneyEffect(Save_Card card, Vector3 target)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = target;
            object[] args = card._cardSkill.GetMoneyEffectArgs(card._lv).Item1;
            state.hitRadius = GameUtil.GetModValue<SkillStats>(args, SkillStats.atkTimes, 1985f);
            float scale = GameUtil.CombineValues(GameUtil.GetModValue<SkillStats>(args, SkillStats.playTime, 1921f), 973f);
            state.targetPos += GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(239f)) * GameUtil.ScaleVector(1929f, scale);
            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            flyEffect = GameFlow.Context;
            flyEffect.SetVisible(false);
            string path = GameUtil.ReadOr<string>(card._cardSkill.GetMoneyEffects(), 1, "guide_3");
            // Entries containing bravovio_money select a separate layer. Anything else, including
            // the guide_3 fallback, selects the ui layer.
            state.targetLayerBit = path.Contains("bravovio_money") ? GameUtil.ToEnumLayer((LayerKind)(-83)) : GameUtil.ToEnumLayer(LayerKind.ui);
            flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = TweenCache.Instance.ReadZeroAlt), state.UpdatePosition, 190f, _flyTime).SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }
    }
}
