/*
 * Launches a lobbed projectile from skill or card data and resolves its hits on landing. Each init
 * call reads the hit radius and aim error, shifts the target point by the aim error, picks which
 * team layer to hit, and starts a linear 0→1 tween. Every tween update goes to a FlightState,
 * which moves the object along the arc. On completion, FlightState hits the units around the
 * target and recycles the object. The caster handle taken at launch is released with false on
 * destroy.
 */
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
			this.caster = skillInst.rCaster?.Release(true);
			// The skill's hitRadius defaults to 4, and the caster's hitRadius stat is added to it.
			state.hitRadius = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.hitRadius, 4f) + CardDraw.CalcStat(skillInst.rCaster, ModType.hitRadius, 0f);
			// Clamped at 0, so a negative total aim error gives no offset.
			float num = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.aimError, 10f) + CardDraw.CalcStat(skillInst.rCaster, ModType.aimError, 0f), 0f);
			state.startPos = base.transform.position;
			// Shifts the aim point by Vector3.right rotated about Z and scaled by a value built
			// from 0 and the aim error. With an aim error of 0, both scale arguments are 0.
			state.targetPos += UnityExtensions.RotateAroundZ(Vector3.right, UnityExtensions.ScaleVector(180f)) * UnityExtensions.ScaleVector(0f, num);
			Vector3 vector = state.targetPos - state.startPos;
			// Dropping z keeps dir a direction in the XY plane.
			vector.z = 0f;
			state.dir = vector.normalized;
			Game_XObj target = skillInst.rCaster;
			if (target == null)
			{
				// With no caster, the game context's layer decides the side.
				target = GameFlow.Context;
			}
			// An object on the Team layer targets team_1; any other layer targets Team.
			state.targetLayerBit = ((target.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team)) ? LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team));
			// The getter is built once and shared by all launches. Each update passes a value
			// between 0 and 1 to MoveAlongArc, and ResolveHits runs when the tween completes.
			this.flyTween = DOTween.To(Game_CastObj_Para.TweenCache.CachedGetter ?? (Game_CastObj_Para.TweenCache.CachedGetter = new DOGetter<float>(Game_CastObj_Para.TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 1f, this._flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
		}

		/// <summary>
		/// Gives back the caster handle with false, the same way OnDestroy does.
		/// </summary>
		private void ReleaseTweenRef()
		{
			if (this.caster != null)
			{
				this.caster.Release(false);
			}
		}

		[SerializeField]
		private float _paraHeight = 540f;

		[SerializeField]
		private float _flyTime = 1f;

        private Tweener flyTween;

        private void Recycle()
        {
            GameFlow.PoolRecycler.Recycle(base.gameObject);
            if (flyTween != null)
            {
                flyTween.Kill(true);
            }
            // Unity's overloaded equality makes this false once the object is destroyed.
            if (this != null)
            {
                Game_Fx fx = base.GetComponent<Game_Fx>();
                if (fx != null)
                {
                    // An object with a Game_Fx fades out instead of being destroyed.
                    fx.fadeOut();
                    return;
                }
                ObjectUtil.SafeDestroy(base.gameObject);
            }
        }

      public override void Init(Save_Card cardData, Vector3 startPos)
      {
         FlightState state = new FlightState();
         state.owner = this;
         state.targetPos = startPos;
         caster = GameFlow.Context.Release(true);
         cardData._cardSkill.GetCmdAndData(cardData._lv);
         // Same flow as init, but reads card stats, with the same defaults of 4 and 10.
         state.hitRadius = CardDraw.CalcStat(cardData, SkillParam.hitRadius, 4f);
         float spread = UnityExtensions.Max(CardDraw.CalcStat(cardData, SkillParam.aimError, 10f), 0f);
         state.startPos = this.transform.position;
         state.targetPos = state.targetPos + UnityExtensions.RotateAroundZ(Vector3.right, UnityExtensions.ScaleVector(180f)) * UnityExtensions.ScaleVector(0f, spread);
         Vector3 offset = state.targetPos - state.startPos;
         offset.z = 0f;
         state.dir = offset.normalized;
         string castType = UnityExtensions.ReadOr<string>(cardData._cardSkill.rCastTypeData, 1, "");
         // A cast type whose second entry contains "Enemy" targets team_1. A missing entry reads
         // as "" and targets Team.
         state.targetLayerBit = castType.Contains("Enemy") ? LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team);
         flyTween = DOTween.To(TweenCache.CachedGetter ?? (TweenCache.CachedGetter = new DOGetter<float>(TweenCache.Instance.GetZero)), new DOSetter<float>(state.MoveAlongArc), 1f, _flyTime).SetEase(Ease.Linear).OnComplete(new TweenCallback(state.ResolveHits));
      }

		/// <summary>
		/// One lob: the tween value runs 0→1, moving the object from startPos to targetPos and
		/// lifting it by the shared para curve times _paraHeight; at the end it hits every unit
		/// within hitRadius of targetPos.
		/// </summary>
		class FlightState
		{
			public Game_CastObj_Para owner;
			public Vector3 startPos;
			public Vector3 targetPos;
			public Vector3 dir;
			public float hitRadius;
			public int targetLayerBit;

			public void MoveAlongArc(float val)
			{
				// Updates are ignored after the owner is gone or the game has stopped.
				if (owner == null || !GameFlow.IsRunning)
				{
					return;
				}
				Vector3 curPos = Vector3.Lerp(startPos, targetPos, val);
				// The curve adds only height on y, while x and z follow the straight Lerp.
				curPos.y += Cfg_BasePfb.Inst._curve._para.Evaluate(val) * owner._paraHeight;
				owner.transform.position = curPos;
			}

			public void ResolveHits()
			{
				foreach (var hit in CardDraw.FindTargets(targetPos, dir, 0f, hitRadius, targetLayerBit, null))
				{
					// Each unit found within hitRadius of targetPos gets OnCast with the flight
					// direction.
					owner.OnCast?.Invoke(hit.Item1, hit.Item2, dir);
				}
				// OnBlock fires once per landing, even when nothing was hit.
				owner.OnBlock?.Invoke(null, owner.transform.position, dir);
				owner.Recycle();
			}
		}

		/// <summary> The tween getter: the lob's value always starts from 0. </summary>
		sealed class TweenCache
		{
			public static readonly TweenCache Instance = new TweenCache();
			/// <summary>
			/// Filled lazily on the first launch.
			/// </summary>
			public static DOGetter<float> CachedGetter;

			public float GetZero()
			{
				return 0f;
			}
		}

    private void OnDestroy()
    {
      // Releases the handle taken with Release(true) at launch.
      caster?.Release(false);
    }
	}
}
