/*
 * Launches a projectile that flies straight along a direction, driven by a DOTween tween whose
 * value is ignored. Either init (from a skill instance) or Init (from a card) reads the flight
 * stats into a new FlyContext. It then starts a linear tween lasting range / flySpeed seconds. On
 * each tween update, FlyContext.MoveStep advances the object and checks for hits and blocking
 * cells. Every way the flight can end, whether by breakable, shield, spent pierce, a blocked cell
 * or tween completion, goes through ReleaseFlight, which recycles the object, kills the tween and
 * fades or destroys it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
namespace SoulsGame
{
	public partial class Game_CastObj_Fly : Game_CastObj
	{
		/// <summary>
		/// Set by init or Init and killed in ReleaseFlight so a flight that ends early stops
		/// calling MoveStep.
		/// </summary>
		protected Tweener flyTween;

		/// <summary>
		/// Pairs with the Release(true) taken on the caster in init and Init.
		/// </summary>
		protected void OnDestroy()
		{
			// The null check covers objects destroyed before any launch set caster.
			caster?.Release(false);
		}

		public override void init(Game_XSkill_Inst skillInst, Vector3 dir)
		{
			FlyContext context = new FlyContext();
			context.Owner = this;
			context.dir = dir;
			this.caster = skillInst.rCaster.Release(true);
			base.transform.up = context.dir;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			base.transform.localScale *= skillInst.rFlyFxScale;
			// Speed is clamped to at least 0.001 so the duration division below cannot divide by
			// zero.
			context.flySpeed = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.flySpeed, 3200f), 0.001f);
			// Sweep radius is the skill value (default 4, at least 1) plus the caster's flyCol
			// stat, e.g. 4 + 2 = 6.
			context.flyCol = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.flyCol, 4f), 1f) + CardDraw.CalcStat(skillInst.rCaster, ModType.flyCol, 0f);
			context.pierce = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.pierce, 1), 1) + (int)CardDraw.CalcStat(skillInst.rCaster, ModType.pierce, 0f);
			UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.aimError, 10f) + CardDraw.CalcStat(skillInst.rCaster, ModType.aimError, 0f), 0f);
			float range = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.range, 1600f);
			string passBlock = UnityExtensions.GetModValue<SkillParam2>(skillInst.rData, SkillParam2.passBlock, "");
			context.bPassWall = passBlock.Contains("wall");
			context.bPassAbyss = passBlock.Contains("abyss");
			Game_XObj caster = skillInst.rCaster;
			if (caster == null)
			{
				caster = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skillInst.rCastTypeData, 1, "");
			// A caster on the Team layer targets team_1, and any other caster targets Team.
			context.targetLayerBit = caster.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team) ? LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team);
			// The tween length is the time to cover range at flySpeed, e.g. 1600 / 3200 = 0.5
			// seconds.
			float duration = range / context.flySpeed;
			// Shared across every step of one flight, so each target is hit at most once per
			// flight.
			context.skipColList = new HashSet<Game_XObj>();
			context.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
			flyTween = DOTween.To(FlyCallbackCache.CachedGetter ?? (FlyCallbackCache.CachedGetter = new DOGetter<float>(FlyCallbackCache.Instance.ReadZero)), new DOSetter<float>(context.MoveStep), 1f, duration).SetEase(Ease.Linear).OnComplete(new TweenCallback(context.OnTweenComplete));
		}

	public override void Init(Save_Card card, Vector3 dir)
	{
		Game_CastObj_Fly.FlyContext context = new Game_CastObj_Fly.FlyContext();
		context.Owner = this;
		context.dir = dir;
		caster = GameFlow.Context.Release(true);
		base.transform.up = context.dir;
		base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
		object[] magic = card._cardSkill.GetCmdAndData(card._lv).Item1;
		context.flySpeed = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.flySpeed, 3200f), 0.001f);
		context.flyCol = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.flyCol, 4f), 1f);
		context.pierce = UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.pierce, 1f), 1f);
		UnityExtensions.Max(CardDraw.CalcStat(card, SkillParam.aimError, 10f), 0f);
		float num = CardDraw.CalcStat(card, SkillParam.range, 1600f);
		string s = UnityExtensions.GetModValue<SkillParam>(magic, SkillParam.passBlock, "");
		context.bPassWall = s.Contains("wall");
		context.bPassAbyss = s.Contains("abyss");
		string input = UnityExtensions.ReadOr<string>(card._cardSkill.rCastTypeData, 1, "");
		// A cast type entry containing "Enemy" makes the projectile target team_1, otherwise it
		// targets Team.
		context.targetLayerBit = input.Contains("Enemy") ? LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team);
		float dur = num / context.flySpeed;
		context.skipColList = new HashSet<Game_XObj>();
		context.defaultGridCfg = GameFlow.CameraBounds.rDefaultGrid;
		this.flyTween = TweenSettingsExtensions.OnComplete<TweenerCore<float, float, FloatOptions>>(TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(DOTween.To(FlyCallbackCache.CachedGetterAlt ?? (FlyCallbackCache.CachedGetterAlt = new DOGetter<float>(FlyCallbackCache.Instance.ReadZeroAlt)), new DOSetter<float>(context.MoveStep), 1f, dur), Ease.Linear), new TweenCallback(context.OnTweenComplete));
	}

/// <summary>
/// Single exit for a flight: recycles the object, kills the tween, then fades out through Game_Fx
/// if present, else destroys the object.
/// </summary>
private void ReleaseFlight()
{

GameFlow.PoolRecycler.Recycle(gameObject);
if(flyTween!=null)
{
flyTween.Kill(false);
}


if(this!=null)
{
Game_Fx fx=GetComponent<Game_Fx>();
if(fx!=null)
{
fx.fadeOut();
}
else
{
ObjectUtil.SafeDestroy(gameObject);
}
}




}

		/// <summary>
		/// One flight: each tween step moves the projectile flySpeed * smoothDeltaTime along dir,
		/// sweeping that step for targets (each hit once, pierce spent per hit), breakables and
		/// shields, and stopping at the room's edge or at a cell it can't pass.
		/// </summary>
		public class FlyContext
		{
			public Game_CastObj_Fly Owner;
			public Vector3 dir;
			public float flySpeed;
			public float flyCol;
			public float pierce;
			public bool bPassWall;
			public bool bPassAbyss;
			public int targetLayerBit;
			public HashSet<Game_XObj> skipColList;
			public Json_RoomGrid defaultGridCfg;

			/// <summary>
			/// The tween value is ignored; distance comes from flySpeed and smoothDeltaTime, so a
			/// step at 3200 speed and 0.016 s moves 51.2 units.
			/// </summary>
			public void MoveStep(float val)
			{
				if (Owner == null || !GameFlow.IsRunning)
				{
					return;
				}
				Vector3 currentPos = Owner.transform.position;
				float moveDistance = flySpeed * Time.smoothDeltaTime;
				Vector3 newPos = currentPos + dir * moveDistance;
				bool bPierce = false;
				// Sweeps a circle of radius flyCol over this step's path; a breakable or a shield
				// ends the flight at once.
				foreach (var col in CardDraw.CircleCastObjects(currentPos, dir, moveDistance, flyCol, targetLayerBit))
				{
					if (col.Item1.tag == "crushAble")
					{
						col.Item1.tag = "del";
						ObjectUtil.SafeDestroy(col.Item1);
						Owner.OnBlock?.Invoke(null, col.Item2, dir);
						Owner.ReleaseFlight();
						return;
					}
					else if (col.Item1.tag == "shieldBlock")
					{
						CardDraw.PlayHitFeedback(col.Item1);
						Owner.OnBlock?.Invoke(null, col.Item2, dir);
						Owner.ReleaseFlight();
						return;
					}
					// Non-objects, the skip object and already-hit targets are passed over; the
					// first new target is hit and the loop stops, so at most one target per step.
					Game_XObj hitObj = col.Item1.GetComponent<Game_XObj>();
					if (hitObj == null || hitObj == Owner.skipObj || skipColList.Contains(hitObj))
					{
						continue;
					}
					skipColList.Add(hitObj);
					Owner.OnCast?.Invoke(hitObj, col.Item2, dir);
					bPierce = true;
					break;
				}
				if (bPierce)
				{
					// Pierce counts hits left: with pierce 2, the first hit leaves 1 and flight
					// continues, and the second reaches 0 and ends it.
					pierce--;
					if (pierce == 0)
					{
						Owner.ReleaseFlight();
						return;
					}
				}
				var floorCell = GameFlow.CameraBounds.GetGridAt(newPos);
				// Off the grid the projectile continues only if it may pass abyss and the default
				// grid type is abyss.
				if (floorCell == null)
				{
					if (!bPassAbyss || !(defaultGridCfg.rType == "abyss"))
					{
						Owner.OnBlock?.Invoke(null, Owner.transform.position, dir);
						Owner.ReleaseFlight();
						return;
					}
				}
				else if (!CardDraw.IsPassable(newPos, bPassAbyss ? "abyss" : "", bPassWall ? "wall block" : "block"))
				{
					Owner.OnBlock?.Invoke(null, Owner.transform.position, dir);
					Owner.ReleaseFlight();
					return;
				}
				// Position changes only after every check passes, so a blocked step reports
				// OnBlock at the old position.
				Owner.transform.position = newPos;
			}

			/// <summary>
			/// Reached when the full range is flown without being stopped.
			/// </summary>
			public void OnTweenComplete()
			{
				Owner.OnBlock?.Invoke(null, Owner.transform.position, dir);
				Owner.ReleaseFlight();
			}
		}

		/// <summary> The tween getters: the flight's value always starts from 0. </summary>
		sealed class FlyCallbackCache
		{
			public static readonly FlyCallbackCache Instance = new FlyCallbackCache();
			public static DOGetter<float> CachedGetter;
			public static DOGetter<float> CachedGetterAlt;

			public float ReadZero()
			{
				return 0f;
			}

			public float ReadZeroAlt()
			{
				return 0f;
			}
		}
	}
}
