/*
 * Moves a skill object from an offset onto an aimed point, then applies its hit there. init builds
 * the hit radius and aim point from skill mods plus caster stats and tweens the object linearly
 * from targetPos + _fromPos to that point over _flyTime. On completion it reports each target in
 * range through OnCast and the landing through OnBlock, then recycles itself. The caster taken
 * with Release(true) in init is handed back with Release(false) in OnDestroy.
 */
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
            caster = skillInst.rCaster?.Release(true);
            var hitRadius = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.hitRadius, 4f) +
                CardDraw.CalcStat(skillInst.rCaster, ModType.hitRadius, 0f);
            // Clamped at zero: a base of 10 plus a stat of -12 gives 0, not -2.
            var aimBackDist = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.aimError, 10f) +
                CardDraw.CalcStat(skillInst.rCaster, ModType.aimError, 0f), 0f);
            //目标偏移
            targetPos += UnityExtensions.RotateAroundZ(Vector3.right, UnityExtensions.ScaleVector(180f)) * UnityExtensions.ScaleVector(0f, aimBackDist);
            startPos = targetPos + _fromPos;
            transform.position = startPos;
            //位置矫正layer
            Game_XObj id = skillInst.rCaster;
            if (id == null)
                id = GameFlow.Context;
            // Picks the opposing layer: a Team-layer caster hits team_1, and any other layer hits
            // Team. With no caster, the Context object's layer decides.
            var lb = id.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team)
                ? LayerUtil.ToLayerMask(LayerKind.team_1)
                : LayerUtil.ToLayerMask(LayerKind.Team);
            flyTween = DOTween.To(() => 0f, val =>
            {
                // The tween can outlive this object or the game run, so it skips moving in those
                // cases.
                if (this == null || !GameFlow.IsRunning) return;
                var pos = Vector3.Lerp(startPos, targetPos, val);
                transform.position = pos;
            }, 1f, _flyTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                foreach (var o in CardDraw.FindTargets(targetPos, Vector3.up, 0f, hitRadius, lb, null))
                {
                    var dir = (o.Item1.transform.position - targetPos);
                    // Zeroing z before normalizing keeps the direction passed to OnCast in the XY
                    // plane.
                    dir.z = 0;
                    dir.Normalize();
                    OnCast?.Invoke(o.Item1, o.Item2, dir);
                }
                OnBlock?.Invoke(null, transform.position, Vector3.up);
                KillAndFadeOut();
            });
        }

        private void StopAndRelease()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
            if (flyTween != null)
                flyTween.Kill(true);
            if (this != null)
            {
                var skillFx = GetComponent<Game_Fx>();
                if (skillFx != null)
                {
                    skillFx?.fadeOut();
                    return;
                }

                ObjectUtil.SafeDestroy(gameObject);
            }
        }

		[SerializeField]
		private Vector3 _fromPos;

		private Tweener flyTween;

		[SerializeField]
		private float _flyTime;

		private void KillAndFadeOut()
		{
			GameFlow.PoolRecycler.Recycle(gameObject);
			// Kill(false) stops without completing, so OnComplete, which calls this method, is not
			// run again.
			flyTween?.Kill(false);

			if (this != null)
			{
				var fx = GetComponent<Game_Fx>();
				if (fx != null)
					fx.fadeOut();
				else
					ObjectUtil.SafeDestroy(gameObject);
			}
		}

    private void OnDestroy()
    {
      if (this.caster == null)
        return;
      this.caster.Release(false);
    }
    }
}
