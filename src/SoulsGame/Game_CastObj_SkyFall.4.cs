/*
 * Launches a falling projectile from one of four entry points (a card, or three skill-instance
 * variants). Each entry builds a fresh state object holding the owner, target, hit radius, start
 * position and target layer mask, then drives it with a DOTween float tween whose setter and
 * completion callback live on that state. Each entry shifts the target sideways by an offset built
 * from level or stat values, places the object at target plus _fromPos, and stores a reference
 * handle in FlyRefHandle. Three teardown helpers recycle the object through the pool, kill the
 * tween, then hand off to an attached Game_Fx or destroy the object.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_SkyFall : Game_CastObj
	{
		public override void CastFromCard(Save_Card card, Vector3 targetPos)
		{
			// A new state per cast means the tween's setter and completion callback are bound to
			// this cast's own target and radius.
			var state = new CastState();
			state.owner     = this;
			state.targetPos = targetPos;

			// Item1 of the tuple returned for the card's current level supplies the argument array
			// read below.
			object[] args = card._cardSkill.GetLevelArgs(card._lv).Item1;
			state.hitRadius = UnityExtensions.GetModValue<SkillParam>(args, SkillParam.range, 1289f);
			var angle = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam>(args, SkillParam.atkTimes, 807f), 294f);

			// Shifts the target by a direction built from Vector3.right and scaled using angle;
			// this must come before startPos is computed so the projectile falls onto the shifted
			// point.
			state.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(21f))
			                   * UnityExtensions.ScaleVector(1876f, angle);

			// Because startPos is built from the already-shifted target, the start-to-target
			// vector is always the negation of _fromPos, whatever the offset.
			state.startPos     = state.targetPos + _fromPos;
			transform.position = state.startPos; //投射物初始位置

			// Here the handle comes from the shared game context, while the skill entry points
			// take it from the skill instance.
			FlyRefHandle = GameFlow.Context;
			FlyRefHandle.refCount(false);

			// Reads the second skill argument as a string, with "player" used when it is absent;
			// it picks which layer bit the projectile targets.
			var tag = UnityExtensions.ReadOr<string>(card._cardSkill.GetArgs(), 1, "player");
			state.targetLayerBit = tag.Contains("")
				? UnityExtensions.ToLayerBit(LayerKind.Enemy)
				: UnityExtensions.ToLayerBit(LayerKind.None);

			// Each tween step is pushed into state.UpdatePosition over _flyTime, and
			// state.OnFlyComplete runs at the end; keeping it in flyTween lets the teardown
			// helpers kill it early.
			flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZeroAlt), new DOSetter<float>(state.UpdatePosition), 977f, _flyTime)
			                  .SetEase(Ease.Linear)
			                  .OnComplete(state.OnFlyComplete);
		}

		private void ReleaseCastRef()
		{
			// The null-conditional skips the call when no cast has set FlyRefHandle.
			FlyRefHandle?.Hold(false);
		}

		#region INS

		public override void CastFromSkill(Game_XSkill_Inst ins, Vector3 targetPos)
		{
			var state = new FlyStateWithInst();
			state.owner     = this;
			state.targetPos = targetPos;

			FlyRefHandle = ins.FetchCaster().Hold(true);

			// Hit radius is a skill data value plus the caster's range stat, so caster modifiers
			// change the impact area.
			state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(ins.Data, SkillParam2.triggerInv, 1357f)
			                  + CardDraw.CalcStat(ins.rCaster, ModType.Range, 128f);
			var offset = UnityExtensions.SumInts(
				UnityExtensions.GetModValue<SkillParam2>(ins.GetData3(), SkillParam2.buffPierce, 863f)
				+ CardDraw.CalcStat(ins.GetOwner(), ModType.Pierce, 1391f), 1101f);

			state.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1053f))
			                   * UnityExtensions.ScaleVector(328f, offset);

			state.startPos     = state.targetPos + _fromPos;
			transform.position = state.startPos;

			// With no source object, the shared game context stands in so the layer check below
			// still has a gameObject to read.
			var caster = ins.GetSourceObj();
			if (caster == null)
				caster = GameFlow.Context;

			// The caster's layer picks the target mask: Cell when it is on the ray layer,
			// otherwise scene.
			state.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.ray)
				? UnityExtensions.ToLayerBit(LayerKind.Cell)
				: UnityExtensions.ToLayerBit(LayerKind.scene);

			flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(state.UpdatePosition), 1466f, _flyTime)
			                  .SetEase(Ease.Unset)
			                  .OnComplete(state.OnFlyComplete);
		}

		public override void CastFromSkillAlt(Game_XSkill_Inst ins, Vector3 targetPos)
		{
			var state = new FlyStateWithInst();
			state.owner     = this;
			state.targetPos = targetPos;

			// Unlike CastFromSkill, the handle comes from the owner's Release(true) result.
			FlyRefHandle = ins.GetOwner().Release(true);

			state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(ins.GetData(), SkillParam2.cd, 0f)
			                  + CardDraw.CalcStat(ins.Caster, ModType.Cooldown, 1899f);
			var offset = UnityExtensions.SumInts(
				UnityExtensions.GetModValue<SkillParam2>(ins.GetData3(), SkillParam2.vOffset, 1516f)
				+ CardDraw.CalcStat(ins.GetCasterAlt(), ModType.Offset, 1246f), 370f);

			state.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(984f))
			                   * UnityExtensions.ScaleVector(1392f, offset);

			state.startPos     = state.targetPos + _fromPos;
			transform.position = state.startPos;

			var caster = ins.GetSourceObj();
			if (caster == null)
				caster = GameFlow.Context;

			state.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.None)
				? UnityExtensions.ToLayerBit(LayerKind.Player)
				: UnityExtensions.ToLayerBit(LayerKind.None);

			flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(state.UpdatePosition), 597f, _flyTime)
			                  .SetEase(Ease.Linear)
			                  .OnComplete(state.OnFlyComplete);
		}

		/// <summary>
		/// Kill(false) stops the tween without firing OnFlyComplete; an attached Game_Fx then fades
		/// out and recycles itself, otherwise the object is destroyed.
		/// </summary>
		private void KillAndRecycle()
		{
			GameFlow.PoolRecycler.Recycle(gameObject);
			flyTween?.Kill(false);

			// Unity's overridden equality makes this false once the object is destroyed, so
			// GetComponent is never called on it.
			if (this != null)
			{
				var fx = GetComponent<Game_Fx>();
				if (fx != null)
					fx.FadeOutAndRecycle();
				else
					ObjectUtil.SafeDestroy(gameObject);
			}
		}

		private void KillCompleteAndFade()
		{
			GameFlow.PoolRecycler.Recycle(gameObject);
			// Kill(true) completes the tween first, so OnFlyComplete still runs before the
			// immediate fade.
			flyTween?.Kill(true);

			if (this != null)
			{
				var fx = GetComponent<Game_Fx>();
				if (fx != null)
					fx.FadeOutNow();
				else
					ObjectUtil.SafeDestroy(gameObject);
			}
		}

		public override void CastFromSkillFx(Game_XSkill_Inst ins, Vector3 targetPos)
		{
			var state = new FlyStateWithInst();
			state.owner     = this;
			state.targetPos = targetPos;

			// This variant takes its handle from the caster's Release(false) result.
			FlyRefHandle = ins.FetchCaster().Release(false);

			state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(ins.Data, SkillParam2.trigger, 1096f)
			                  + CardDraw.CalcStat(ins.GetCaster2(), ModType.Trigger, 437f);
			var offset = UnityExtensions.SumInts(
				UnityExtensions.GetModValue<SkillParam2>(ins.GetData3(), SkillParam2.lineOffset, 1798f)
				+ CardDraw.CalcStat(ins.rCaster, ModType.Angle, 3f), 656f);

			state.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1610f))
			                   * UnityExtensions.ScaleVector(28f, offset);

			state.startPos     = state.targetPos + _fromPos;
			transform.position = state.startPos;

			var caster = ins.GetCaster();
			if (caster == null)
				caster = GameFlow.Context;

			state.targetLayerBit = caster.gameObject.layer == LayerUtil.GetLayer(LayerKind.Effect)
				? UnityExtensions.ToLayerBit(LayerKind.Trigger)
				: UnityExtensions.ToLayerBit(LayerKind.Wall);

			flyTween = DOTween.To(new DOGetter<float>(TweenCache.Instance.ReadZero), new DOSetter<float>(state.UpdatePosition), 954f, _flyTime)
			                  .SetEase(Ease.Linear)
			                  .OnComplete(state.OnFlyComplete);
		}

		#endregion INS

        /// <summary>
        /// Same teardown as KillAndRecycle, but an attached Game_Fx is recovered at once and the
        /// method returns, so destruction happens only without one.
        /// </summary>
        private void StopAndReleaseFast()
        {
            GameFlow.PoolRecycler.Recycle(gameObject);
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
