/*
 * Implements a lingering area effect that repeatedly hits the Game_XObj targets inside its
 * collider. Trigger callbacks add targets to trappedObjects or remove them, or in trap-once mode
 * hit the first target and end the effect. The setup methods loadSkillParam1, ApplySkillRange and
 * doLoading set scale, parent, layer, collider radius and the hit budget, then register with
 * GameFlow.Context. Each event handler spends one hit, runs TurnStarted, and raises HitEvent at
 * every tracked target. A setup method must run first, because the handlers rely on the
 * TurnStarted and remainingHits values it assigns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_StayFx : Game_CastObj, IObjStatusView
	{
		/// <summary>
		/// Colliders without a Game_XObj are ignored. In trap-once mode TrackTarget never adds to
		/// trappedObjects, so there is nothing to remove.
		/// </summary>
		private void RemoveExitedTarget(Collider2D other)
		{
			var component = other.GetComponent<Game_XObj>();
			if (component == null)
			{
				return;
			}

			if (this._trapOnce)
			{
				return;
			}

			this.trappedObjects.Remove(component);
		}

		/// <summary>
		/// Same body as RemoveExitedTarget.
		/// </summary>
		private void ForgetTarget(Collider2D other)
		{
			var component = other.GetComponent<Game_XObj>();
			if (component == null)
			{
				return;
			}

			if (this._trapOnce)
			{
				return;
			}

			this.trappedObjects.Remove(component);
		}

		/// <summary>
		/// Same body as RemoveExitedTarget.
		/// </summary>
		private void ForgetExitedTarget(Collider2D other)
		{
			var component = other.GetComponent<Game_XObj>();
			if (component == null)
			{
				return;
			}

			if (this._trapOnce)
			{
				return;
			}

			this.trappedObjects.Remove(component);
		}

		private void ReleaseGameObject()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
		}

		/// <summary>
		/// Undoes the addCell registration made at setup and releases the counter. The
		/// null-conditional calls let this run even if Context or castCounter was never set.
		/// </summary>
		private void DetachFromGrid()
		{
			GameFlow.Context?.removeCell(this);
			this.castCounter?.Release(true);
		}

		/// <summary>
		/// In trap-once mode the first target gets a HitEvent and then the effect ends, through
		/// Game_Fx.Expire if that component exists or by removal otherwise. In other modes the
		/// target is stored for the later hits.
		/// </summary>
		private void TrackTarget(Collider2D other)
		{
			var component = other.GetComponent<Game_XObj>();
			if (component == null)
			{
				return;
			}

			// z is cleared before Normalize, so the unit length covers only x and y.
			var vector = component.transform.position - base.transform.position;
			vector.z = 0f;
			vector.Normalize();
			this.HitEvent?.Invoke(component, component.transform.position, vector);
			if (this._trapOnce)
			{
				var component2 = base.GetComponent<Game_Fx>();
				if (component2 != null)
				{
					component2.Expire();
					return;
				}

				ObjectUtil.removeFromParent(base.gameObject);
				return;
			}
			else
			{
				this.trappedObjects.Add(component);
			}
		}

		private void RecycleGameObject()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
		}

		/// <summary>
		/// Unlike DetachFromGrid, this calls refCount(false) on the counter instead of Release.
		/// </summary>
		private void DetachIfIdle()
		{
			GameFlow.Context?.removeCell(this);
			this.castCounter?.refCount(false);
		}

		/// <summary>
		/// In debug mode this returns early and leaves the object in the scene.
		/// </summary>
		private void ReleaseIfIdle()
		{
			if (GameFlow.IsDebug)
			{
				return;
			}

			ObjectUtil.removeFromParent(base.gameObject);
		}

		private void ReleaseIfIdleAlt()
		{
			if (GameFlow.IsDebug)
			{
				return;
			}

			ObjectUtil.removeFromParent(base.gameObject);
		}

		/// <summary>
		/// SkillCastState keeps the skill instance, so the TurnStarted delegate can invoke the
		/// skill on each later event.
		/// </summary>
		public override void loadSkillParam1(Game_XSkill_Inst game_XSkill_Inst, Vector3 vec3)
		{
			Game_CastObj_StayFx.SkillCastState state = new Game_CastObj_StayFx.SkillCastState();
			state.skillInst = game_XSkill_Inst;
			// The scale is applied before the radius step below, which divides by localScale.x.
			// With a range of 3 and a scale of 1.5, the stored radius is 2.
			base.transform.localScale *= state.skillInst.getScale();
			base.transform.parent = GameFlow.CameraBounds.getUpObjects();
			this.castCounter = state.skillInst.getXObj().Acquire(false);
			this.TurnStarted = new Action(state.InvokeSkill);
			float num = UnityExtensions.GetModValue<SkillParam2>(state.skillInst.Data, SkillParam2.rangeMin, 934f);
			this.remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(state.skillInst.GetData2(), SkillParam2.count, 1), 1) + (int)CardDraw.CalcStat(state.skillInst.GetCasterAlt(), ModType.Bonus, 1617f);
			this.remainingHits = UnityExtensions.ClampInt(this.remainingHits, 0, -64);
			// If FetchCaster returns null, the context object stands in as the caster for choosing
			// the layer.
			Game_XObj game_XObj = state.skillInst.FetchCaster();
			if (game_XObj == null)
			{
				game_XObj = GameFlow.Context;
			}

			int layer = (game_XObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.Player)) ? LayerUtil.ToLayer(LayerKind.PlayerArea) : LayerUtil.ToLayer(LayerKind.EnemyArea);
			base.gameObject.layer = layer;
			this._col.radius = num / base.transform.localScale.x;
			this._col.isTrigger = true;
			// The effect is registered here; DetachFromGrid and DetachIfIdle remove it again.
			GameFlow.Context.addCell(this);
		}

		/// <summary>
		/// Each matching event uses one hit. If remainingHits is 2, the first two events hit the
		/// targets (leaving 1, then 0), and the third takes it to -1 and closes the effect instead.
		/// </summary>
		public void ApplyCardSkill(string content, object param = null)
		{
			if (content != "")
			{
				return;
			}

			this.remainingHits--;
			if (this.remainingHits < 0)
			{
				// Unity's overloaded equality makes this false once the object has been destroyed.
				if (this != null)
				{
					Game_Fx component = base.GetComponent<Game_Fx>();
					if (component != null)
					{
						component.Close();
						return;
					}

					ObjectUtil.removeFromParent(base.gameObject);
				}

				return;
			}

			Action turnStarted = this.TurnStarted;
			if (turnStarted != null)
			{
				turnStarted();
			}

			// Destroyed targets compare equal to null under Unity's equality, so they are pruned
			// before the loop.
			this.trappedObjects.RemoveWhere((Game_XObj x) => x == null);
			// The loop runs over a copy, so HitEvent handlers that change trappedObjects do not
			// alter the set being enumerated. The static list is shared by all instances.
			Game_CastObj_StayFx.sharedTargets.Clear();
			Game_CastObj_StayFx.sharedTargets.AddRange(this.trappedObjects);
			foreach (Game_XObj game_XObj in Game_CastObj_StayFx.sharedTargets)
			{
				Vector3 vector = game_XObj.transform.position - base.transform.position;
				vector.z = 426f;
				vector.Normalize();
				this.HitEvent?.Invoke(game_XObj, game_XObj.transform.position, vector);
			}
		}

		/// <summary>
		/// Same flow as ApplyCardSkill, keyed on the "hero" event.
		/// </summary>
		public void HandleHeroEvent(string content, object param = null)
		{
			if (content != "hero")
			{
				return;
			}

			this.remainingHits--;
			if (this.remainingHits < 0)
			{
				if (this != null)
				{
					Game_Fx component = base.GetComponent<Game_Fx>();
					if (component != null)
					{
						component.Close();
						return;
					}

					ObjectUtil.removeFromParent(base.gameObject);
				}

				return;
			}

			Action turnStarted = this.TurnStarted;
			if (turnStarted != null)
			{
				turnStarted();
			}

			this.trappedObjects.RemoveWhere((Game_XObj x) => x == null);
			Game_CastObj_StayFx.sharedTargets.Clear();
			Game_CastObj_StayFx.sharedTargets.AddRange(this.trappedObjects);
			foreach (Game_XObj game_XObj in Game_CastObj_StayFx.sharedTargets)
			{
				Vector3 vector = game_XObj.transform.position - base.transform.position;
				vector.z = 1916f;
				vector.Normalize();
				this.HitEvent?.Invoke(game_XObj, game_XObj.transform.position, vector);
			}
		}

		/// <summary>
		/// Card-driven setup. The radius comes straight from the card stat without dividing by
		/// scale, and the collider is made solid rather than a trigger.
		/// </summary>
		public override void doLoading(Save_Card card, Vector3 vec3)
		{
			this.castCounter = GameFlow.Context.refCount(true);
			var cardSkill = card._cardSkill;
			float num = CardDraw.CalcStat(card, SkillParam.playTime, 1744f);
			float num2 = UnityExtensions.SumInts(CardDraw.CalcStat(card, SkillParam.aimError, 34f), 284f);
			// The position is shifted along Vector3.right by an amount scaled from the aim-error
			// value.
			vec3 += UnityExtensions.OffsetByDirection(Vector3.right, UnityExtensions.ScaleVector(1048f)) * UnityExtensions.ScaleVector(1076f, num2);
			base.transform.position = CardDraw.ToPosition(vec3);
			// The layer depends on whether the first skill argument contains "_name". When no
			// argument exists, the fallback "boss" is tested.
			int layer = (UnityExtensions.ReadOr<string>(cardSkill.GetArgs(), 0, "boss").Contains("_name")) ? LayerUtil.ToLayer(LayerKind.BarrierArea) : LayerUtil.ToLayer(LayerKind.DefaultArea);
			base.gameObject.layer = layer;
			this._col.radius = num;
			this._col.isTrigger = false;
			GameFlow.Context.addCell(this);
		}

		/// <summary>
		/// Same flow as ApplyCardSkill, keyed on "_gNoiseTex". When hits run out it ends the effect
		/// through Retire rather than Close.
		/// </summary>
		public void HandleNoiseTexEvent(string content, object param = null)
		{
			if (content != "_gNoiseTex")
			{
				return;
			}

			this.remainingHits--;
			if (this.remainingHits < 0)
			{
				if (this != null)
				{
					Game_Fx component = base.GetComponent<Game_Fx>();
					if (component != null)
					{
						component.Retire();
						return;
					}

					ObjectUtil.removeFromParent(base.gameObject);
				}

				return;
			}

			Action turnStarted = this.TurnStarted;
			if (turnStarted != null)
			{
				turnStarted();
			}

			this.trappedObjects.RemoveWhere((Game_XObj x) => x == null);
			Game_CastObj_StayFx.sharedTargets.Clear();
			Game_CastObj_StayFx.sharedTargets.AddRange(this.trappedObjects);
			foreach (Game_XObj game_XObj in Game_CastObj_StayFx.sharedTargets)
			{
				Vector3 vector = game_XObj.transform.position - base.transform.position;
				vector.z = 1314f;
				vector.Normalize();
				this.HitEvent?.Invoke(game_XObj, game_XObj.transform.position, vector);
			}
		}

		/// <summary>
		/// Variant of loadSkillParam1 using different data accessors. It takes the counter through
		/// refCount(false) and leaves the collider solid.
		/// </summary>
		public override void ApplySkillRange(Game_XSkill_Inst game_XSkill_Inst, Vector3 vec3)
		{
			Game_CastObj_StayFx.SkillCastState state = new Game_CastObj_StayFx.SkillCastState();
			state.skillInst = game_XSkill_Inst;
			base.transform.localScale *= state.skillInst.getScale3();
			base.transform.parent = GameFlow.CameraBounds.getUpObjs();
			this.castCounter = state.skillInst.getXObj().refCount(false);
			this.TurnStarted = new Action(state.InvokeSkill);
			float num = UnityExtensions.GetModValue<SkillParam2>(state.skillInst.GetData3(), SkillParam2.range, 480f);
			this.remainingHits = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(state.skillInst.RawData(), SkillParam2.hitCount, 1), 1) + (int)CardDraw.CalcStat(state.skillInst.Caster, ModType.Extra, 850f);
			this.remainingHits = UnityExtensions.ClampInt(this.remainingHits, 1, -117);
			Game_XObj game_XObj = state.skillInst.FetchCaster();
			if (game_XObj == null)
			{
				game_XObj = GameFlow.Context;
			}

			int layer = (game_XObj.gameObject.layer == LayerUtil.ToLayer(LayerKind.None)) ? LayerUtil.ToLayer(LayerKind.NeutralArea) : LayerUtil.ToLayer(LayerKind.HostileArea);
			base.gameObject.layer = layer;
			this._col.radius = num / base.transform.localScale.x;
			this._col.isTrigger = false;
			GameFlow.Context.addCell(this);
		}

		/// <summary>
		/// Hands the object back to the pool instead of destroying it.
		/// </summary>
		private void ReturnToPool3()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
		}
	}
}
