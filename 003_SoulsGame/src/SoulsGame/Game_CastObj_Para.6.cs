using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Para : Game_CastObj
	{
		public override void init(Game_XSkill_Inst skillInst, Vector3 pos)
		{
			Game_CastObj_Para.FlightState state = new Game_CastObj_Para.FlightState();
			state.owner = this;
			state.targetPos = pos;
			// Takes a reference on the caster; ReleaseTweenRef gives it back, so the two calls
			// must stay paired.
			this.cachedHandle = skillInst.rCaster.refCount(true);
			state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.hitRadius, 4f) + CardDraw.CalcStat(skillInst.rCaster, ModType.hitRadius, 0f);
			float num = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.aimError, 10f) + CardDraw.CalcStat(skillInst.rCaster, ModType.aimError, 0f), 0f);
			state.startPos = base.transform.position;
			state.targetPos += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(180f)) * UnityExtensions.ScaleVector(0f, num);
			Vector3 vector = state.targetPos - state.startPos;
			// Dropping z keeps the flight direction in the XY plane.
			vector.z = 0f;
			state.dir = vector.normalized;
			Game_XObj target = skillInst.rCaster;
			// A null caster falls back to GameFlow.Context, so the target choice below still has a
			// layer to read.
			if (target == null)
			{
				target = GameFlow.Context;
			}
			// A caster on the Team layer targets team_1; any other layer targets Team.
			state.targetLayerBit = ((target.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team)) ? UnityExtensions.GetLayerBit(LayerKind.team_1) : UnityExtensions.GetLayerBit(LayerKind.Team));
			// Linear progress up to 1 over _flyTime; hits are resolved only on completion.
			this.flyTween = DOTween.To(Game_CastObj_Para.TweenCache.CachedGetter ?? (Game_CastObj_Para.TweenCache.CachedGetter = new DOGetter<float>(Game_CastObj_Para.TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 1f, this._flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
		}

		private void ReleaseTweenRef()
		{
			if (this.cachedHandle != null)
			{
				this.cachedHandle.refCount(false);
			}
		}

		[SerializeField]
		private float _paraHeight = 540f;

		[SerializeField]
		private float _flyTime = 1f;
	}
}
