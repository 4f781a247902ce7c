/*
 * Drops a cast object from a start point above its target and applies hits around the landing
 * point. Init reads the card's skill data for its level and fills a CastState with positions,
 * radius and target layer. It then places the object at startPos and starts a linear DOTween that
 * drives CastState from 0 to 1. Each tween step moves the object. On completion, OnCast is invoked
 * for each target found, OnBlock is invoked once, and the object fades out.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
namespace SoulsGame
{
    public partial class Game_CastObj_SkyFall : Game_CastObj
    {
        public override void Init(Save_Card card, Vector3 targetPos)
        {
            CastState state = new CastState();
            state.owner = this;
            state.targetPos = targetPos;
            var v = card._cardSkill.GetCmdAndData(card._lv);
            object[] data = v.Item1;
            state.hitRadius = UnityExtensions.GetModValue<SkillParam>(data, SkillParam.hitRadius, 4f);
            // Negative values are clamped to 0 by the Max with 0.
            float launchHeight = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam>(data, SkillParam.aimError, 10f), 0f);
            // The offset is added to targetPos before startPos is derived from it, so the landing
            // point and the start point shift together.
            state.targetPos += UnityExtensions.RotateAroundZ(Vector3.right, UnityExtensions.ScaleVector(180f)) * UnityExtensions.ScaleVector(0f, launchHeight);//起点偏移

            state.startPos = state.targetPos + _fromPos;
            transform.position = state.startPos;
            caster = GameFlow.Context;
            caster.Release(true);
            string rCastTypeArr = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
            // An empty or missing cast-type entry does not contain "Enemy", so it falls to the
            // Team mask.
            state.targetLayerBit = rCastTypeArr.Contains("Enemy") ? LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team);
            // The getter is built once into a static field and reused. Because it returns 0, the
            // tween always runs from 0 to 1 over _flyTime and feeds each value to UpdatePosition.
            flyTween = DOTween.To(TweenCache.cachedTargetGetter ?? (TweenCache.cachedTargetGetter = TweenCache.Instance.ReadZeroAlt), state.UpdatePosition, 1f, _flyTime)
           .SetEase(Ease.Linear).OnComplete(state.OnFlyComplete);
        }
        private void ResetFlight()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                // Kill(false) stops the tween without completing it, so OnFlyComplete and its hits
                // do not run.
                flyTween.Kill(false);
            }
            // Unity's overloaded equality makes this false once the object has been destroyed.
            if (this != null)
            {
                Game_Fx g_effect = GetComponent<Game_Fx>();
                if (g_effect != null)
                {
                    g_effect.fadeOut();
                }
                else
                {
                    ObjectUtil.SafeDestroy(this.gameObject);
                }
            }
        }
        private void CancelFlight()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
            {
                // Kill(false) stops the tween without completing it, so no landing hits are
                // applied.
                flyTween.Kill(false);
            }
            if (this != null)
            {
                Game_Fx g_effect = GetComponent<Game_Fx>();
                if (g_effect != null)
                {
                    g_effect.fadeOut();
                }
                else
                {
                    ObjectUtil.SafeDestroy(this.gameObject);
                }
            }
        }

        /// <summary>
        /// One fall: the tween value runs 0→1, moving the object from startPos down to targetPos;
        /// on landing it hits every unit within hitRadius, each pushed away from the centre.
        /// </summary>
        class CastState
        {
            public Game_CastObj_SkyFall owner;
            public Vector3 startPos;
            public Vector3 targetPos;
            public float hitRadius;
            public int targetLayerBit;

            public void UpdatePosition(float val)
            {
                // The tween keeps advancing while updates are skipped, so on resume the object
                // jumps to the current point; for example, val 0.5 puts it halfway between
                // startPos and targetPos.
                if (owner == null || !GameFlow.IsRunning) return;
                owner.transform.position = Vector3.Lerp(startPos, targetPos, val);
            }

            public void OnFlyComplete()
            {
                foreach (var o in CardDraw.FindTargets(targetPos, Vector3.up, 0f, hitRadius, targetLayerBit, null))
                {
                    var dir = o.Item1.transform.position - targetPos;
                    // Flattening z before Normalize keeps the push in the XY plane; a unit exactly
                    // at the centre gets a zero direction.
                    dir.z = 0;
                    dir.Normalize();
                    owner.OnCast?.Invoke(o.Item1, o.Item2, dir);
                }
                // This fires once per landing, even when no target was found.
                owner.OnBlock?.Invoke(null, owner.transform.position, Vector3.up);
                owner.KillAndFadeOut();
            }
        }

        /// <summary> The tween getter: the fall's value always starts from 0. </summary>
        sealed class TweenCache
        {
            public static readonly TweenCache Instance = new TweenCache();
            public static DOGetter<float> cachedTargetGetter;

            public float ReadZeroAlt()
            {
                return 0f;
            }
        }
    }
}
