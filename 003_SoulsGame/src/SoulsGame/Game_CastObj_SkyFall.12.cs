using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_CastObj_SkyFall : Game_CastObj
    {
        public override void init(Game_XSkill_Inst skillInst, Vector3 targetPos)
        {
            //计算释放点
            var startPos = targetPos;
            FlyRefHandle = skillInst.rCaster.refCount(true);
            var hitRadius = GameMath.GetTargetValue<ScalarMeasure>(skillInst.rData, ScalarMeasure.hitRadius, 4f) +
                StatCalculator.CalcStat(skillInst.rCaster, ScalarOffset.hitRadius, 0f);
            var aimBackDist = GameMath.GetFloatValue(GameMath.GetTargetValue<ScalarMeasure>(skillInst.rData, ScalarMeasure.aimError, 10f) +
                StatCalculator.CalcStat(skillInst.rCaster, ScalarOffset.aimError, 0f), 0f);
            //目标偏移
            targetPos += GameMath.OffsetByDirection(Vector3.right, GameMath.Scale2(180f)) * GameMath.Scale2(0f, aimBackDist);
            // The drop starts above the offset target, so the landing spot keeps the aim error.
            startPos = targetPos + _fromPos;
            transform.position = startPos;
            //位置矫正layer
            Game_XObj id = skillInst.rCaster;
            // With no caster, the pool context decides the side.
            if (id == null)
                id = EffectPool.Context;
            // Target the opposing side: a caster on Team hits team_1, anything else hits Team.
            var lb = id.gameObject.layer == LayerMask2.GetLayer(LayerKind.Team)
                ? GameMath.ToEnumLayer(LayerKind.team_1)
                : GameMath.ToEnumLayer(LayerKind.Team);
            flyTween = DOTween.To(() => 0f, val =>
            {
                // The tween can outlive this object or the pool; Unity's null check avoids moving
                // a destroyed transform.
                if (this == null || !EffectPool.exist) return;
                var pos = Vector3.Lerp(startPos, targetPos, val);
                transform.position = pos;
            }, 1f, _flyTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                foreach (var o in StatCalculator.range(targetPos, Vector3.up, 0f, hitRadius, lb, null))
                {
                    var dir = (o.Item1.transform.position - targetPos);
                    dir.z = 0;
                    // A unit exactly at targetPos gets a zero direction, since a zero vector
                    // normalizes to zero.
                    dir.Normalize();
                    _onAttach?.Invoke(o.Item1, o.Item2, dir);
                }
                OnBlock?.Invoke(null, transform.position, Vector3.up);
                KillAndFadeOut();
            });
        }

        private void StopAndRelease()
        {
            EffectPool.ObjectPools.DestroyPfx(gameObject);
            // Kill(true) completes the tween, so OnComplete still runs: damage, OnBlock and
            // fade-out happen before release.
            if (flyTween != null)
                flyTween.Kill(true);
            if (this != null)
            {
                var skillFx = GetComponent<Game_Fx>();
                if (skillFx != null)
                {
                    skillFx?.Recover();
                    return;
                }

                ObjectUtil.SafeDestroy(gameObject);
            }
        }

        private void StopAndReleaseFast()
        {
            EffectPool.ObjectPools.ClearPfx(gameObject);
            // Kill(false) skips OnComplete, so a fast release deals no damage and fires no hit
            // events.
            if (flyTween != null)
                flyTween.Kill(false);
            if (this != null)
            {
                var skillFx = GetComponent<Game_Fx>();
                if (skillFx != null)
                {
                    skillFx.RecoverNow();
                    return;
                }

                ObjectUtil.SafeDestroy(gameObject);
            }
        }
    }
}
