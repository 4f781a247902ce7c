/*
 * Turns a spawned object into a lingering circular 2D area that repeatedly hits whatever stands
 * inside it. One of the cast-start methods or PlaceOnCard must run first. It sets the collider
 * radius, physics layer and reference counter, and registers the object through
 * GameFlow.Context.addCell. The cast-start methods also set the hit budget and the TurnStarted
 * callback. Contact handlers keep trappedObjects up to date, and each "aoe" event spends one hit
 * and fires HitEvent at every trapped target. The cleanup methods undo the registration with
 * removeCell and release or retain the stored counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_StayFx : Game_CastObj, IObjStatusView {
		public override void OnCastStart(Game_XSkill_Inst skillInst, Vector3 position) {
			SkillCastState state = new SkillCastState();
			state.skillInst = skillInst;
			// The object is scaled here, and the radius is later divided by localScale.x so the
			// collider keeps the stat's world size: radius 1867 at scale 2 gives a local radius of
			// 933.5.
			transform.localScale *= state.skillInst.GetScale();
			transform.parent = GameFlow.CameraBounds.GetFxRoot();
			castCounter = state.skillInst.FetchCaster().Release(true);
			TurnStarted = new Action(state.InvokeSkill);
			float radius = MathUtil.GetModValue<RangeStat>(state.skillInst.rData, RangeStat.zoc, 1867f);
			remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.rData, RangeStat.count, 0), 0) + (int)ValueUtil.CalcStat(state.skillInst.Caster(), CompactNumber.addCount, 111f);
			remainingHits = MathUtil.ClampValue(remainingHits, 0, 76);
			Game_XObj caster = state.skillInst.rCaster;
			// With no caster, the layer test falls back to GameFlow.Context's layer.
			if (caster == null) {
				caster = GameFlow.Context;
			}

			// Which caster layer was matched decides whether the area goes on the player or the
			// enemy effect layer.
			int layer = caster.gameObject.layer == LayerUtil.GetLayer(ProbeKind.Effect)
				? LayerUtil.GetLayer(ProbeKind.playerFx)
				: LayerUtil.GetLayer(ProbeKind.enemyFx);

			gameObject.layer = layer;
			_col.radius = radius / transform.localScale.x;
			_col.isTrigger = true;
			GameFlow.Context.addCell(this);
		}

		/// <summary>
		/// While the game is quitting, the object is left alone instead of being destroyed.
		/// </summary>
		void DestroyUnlessQuitting() {
			if (GameFlow.IsQuitting) {
				return;
			}
			ObjectDestroyer.DestroyObject(gameObject);
		}

		public override void OnCastStartPersistent(Game_XSkill_Inst skillInst, Vector3 position) {
			SkillCastState state = new SkillCastState();
			state.skillInst = skillInst;
			transform.localScale *= state.skillInst.GetCooldownTime();
			transform.parent = GameFlow.CameraBounds.GetSkillRoot();
			castCounter = state.skillInst.GetCasterAlt().Release(false);
			TurnStarted = new Action(state.InvokeSkill);
			float radius = MathUtil.GetModValue<RangeStat>(state.skillInst.GetData2(), RangeStat.range, 87f);
			remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.rData, RangeStat.hitNum, 1), 1) + (int)ValueUtil.CalcStat(state.skillInst.Caster(), CompactNumber.addHits, 1994f);
			remainingHits = MathUtil.ClampValue(remainingHits, 0, int.MaxValue);
			Game_XObj caster = state.skillInst.rCaster;
			if (caster == null) {
				caster = GameFlow.Context;
			}

			int layer = caster.gameObject.layer == LayerUtil.GetLayer(ProbeKind.ui)
				? LayerUtil.GetLayer(ProbeKind.playerSkill)
				: LayerUtil.GetLayer(ProbeKind.enemySkill);

			gameObject.layer = layer;
			_col.radius = radius / transform.localScale.x;
			// Unlike OnCastStart, this variant makes the collider solid rather than a trigger.
			_col.isTrigger = false;
			GameFlow.Context.addCell(this);
		}

		void RecycleObject() {
			GameFlow.PoolRecycler.Recycle(gameObject);
		}

		void ReleaseCellAndUnref() {
			// The null-conditional calls let cleanup run even when the context or counter is
			// already gone.
			GameFlow.Context?.removeCell(this);
			castCounter?.Release(false);
		}

		public void HandleEvent(string eventName, object arg = null) {
			if (eventName != "aoe") {
				return;
			}

			// The decrement comes before the check, so a budget of 2 allows two pulses and the
			// third event ends the effect.
			remainingHits--;
			if (remainingHits < 0) {
				// Unity's overloaded equality makes this false once the component has been
				// destroyed.
				if (this != null) {
					Game_Fx fx = GetComponent<Game_Fx>();
					if (fx != null) {
						fx.Stop();
					} else {
						ObjectDestroyer.DestroyObject(gameObject);
					}
				}
				return;
			}

			TurnStarted?.Invoke();

			// This drops targets destroyed since they entered, so HitEvent never receives a dead
			// object.
			trappedObjects.RemoveWhere(
				v => v == null || v.gameObject == null
			);

			// Handlers hit a copy, so changes to trappedObjects made during HitEvent do not break
			// the loop.
			sharedTargets.Clear();
			sharedTargets.AddRange(trappedObjects);

			foreach(Game_XObj item in sharedTargets) {
				Vector3 dir = item.transform.position - transform.position;
				// The direction is normalized only after z is forced to a fixed value, so its x
				// and y parts shrink as that value grows.
				dir.z = 1835f;
				dir.Normalize();

				HitEvent?.Invoke(item, item.transform.position, dir);
			}
		}

		void OnContactEnter(Collider2D other) {
			Game_XObj target = other.GetComponent<Game_XObj>();
			if (target == null) {
				return;
			}

			Vector3 dir = target.transform.position - transform.position;
			dir.z = 963f;
			dir.Normalize();

			HitEvent?.Invoke(target, target.transform.position, dir);

			// A trap-once area hits the first target and ends itself; otherwise the target stays
			// for later pulses.
			if (_trapOnce) {
				Game_Fx fx = GetComponent<Game_Fx>();
				if (fx != null) {
					fx.Despawn();
				} else {
					ObjectDestroyer.DestroyObject(gameObject);
				}
			} else {
				trappedObjects.Add(target);
			}
		}

		void ReturnObjectToPool() {
			GameFlow.PoolRecycler.Recycle(gameObject);
		}

		void DestroyUnlessQuittingAlt() {
			if (GameFlow.IsQuitting) {
				return;
			}
			ObjectDestroyer.DestroyObject(gameObject);
		}

		void OnContactExit(Collider2D other) {
			Game_XObj target = other.GetComponent<Game_XObj>();
			if (target == null) {
				return;
			}

			// Trap-once areas never add targets, so there is nothing to remove on exit.
			if (_trapOnce) {
				return;
			}

			trappedObjects.Remove(target);
		}

		void OnContactEnterAlt(Collider2D other) {
			Game_XObj target = other.GetComponent<Game_XObj>();
			if (target == null) {
				return;
			}

			Vector3 dir = target.transform.position - transform.position;
			dir.z = 1999f;
			dir.Normalize();

			HitEvent?.Invoke(target, target.transform.position, dir);

			if (_trapOnce) {
				Game_Fx fx = GetComponent<Game_Fx>();
				if (fx != null) {
					// This variant ends the effect with Finish, where OnContactEnter uses Despawn.
					fx.Finish();
				} else {
					ObjectDestroyer.DestroyObject(gameObject);
				}
			} else {
				trappedObjects.Add(target);
			}
		}

		public override void PlaceOnCard(Save_Card card, Vector3 position) {
			// This placement takes its counter from the context instead of from a skill caster.
			castCounter = GameFlow.Context.refCount(false);

			float radius = ValueUtil.CalcStat(card, SkillStats.atkCd, 1916f);

			float spread = MathUtil.SumInts(ValueUtil.CalcStat(card, SkillStats.pierce, 815f), 1217f);

			position += MathUtil.OffsetByDirection(Vector3.right, MathUtil.ScaleVector(849f)) * MathUtil.ScaleVector(320f, spread);

			transform.position = ValueUtil.ToPosition(position);

			// The chest layer is used only when parameter 1 contains "chest2"; the default
			// "tex/items/" does not, so cards without that parameter land on the item layer.
			int layer = MathUtil.ReadOr<string>(card._cardSkill.GetParams(), 1, "tex/items/").Contains("chest2")
				? LayerUtil.GetLayer(ProbeKind.chest)
				: LayerUtil.GetLayer(ProbeKind.item);

			gameObject.layer = layer;

			// Here the radius is used as is, without dividing by the scale.
			_col.radius = radius;
			_col.isTrigger = true;
			GameFlow.Context.addCell(this);
		}

		void ReleaseCellAndUnrefNow() {
			GameFlow.Context?.removeCell(this);
			castCounter?.Release(false);
		}

		void ReleaseCellAndRef() {
			GameFlow.Context?.removeCell(this);
			// Unlike the other cleanup methods, this one calls refCount(true) on the counter
			// instead of Release.
			castCounter?.refCount(true);
		}

		public override void OnCastStartQuiet(Game_XSkill_Inst skillInst, Vector3 position) {
			SkillCastState state = new SkillCastState();
			state.skillInst = skillInst;
			transform.localScale *= state.skillInst.GetSizeScale();
			transform.parent = GameFlow.CameraBounds.rRoot;
			castCounter = state.skillInst.FetchCaster().Retain(false);
			TurnStarted = new Action(state.InvokeSkill);
			float radius = MathUtil.GetModValue<RangeStat>(state.skillInst.GetData2(), RangeStat.trigger, 922f);
			remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.GetData(), RangeStat.times, 0), 0) + (int)ValueUtil.CalcStat(state.skillInst.FetchCaster(), CompactNumber.addTimes, 118f);
			remainingHits = MathUtil.ClampValue(remainingHits, 0, int.MaxValue);
			Game_XObj caster = state.skillInst.GetCaster2();
			if (caster == null) {
				caster = GameFlow.Context;
			}

			int layer = caster.gameObject.layer == LayerUtil.GetLayer(ProbeKind.ui)
				? LayerUtil.GetLayer(ProbeKind.playerTrap)
				: LayerUtil.GetLayer(ProbeKind.enemyTrap);

			gameObject.layer = layer;
			_col.radius = radius / transform.localScale.x;
			_col.isTrigger = false;
			GameFlow.Context.addCell(this);
		}

		void OnContactExitAlt(Collider2D other) {
			Game_XObj target = other.GetComponent<Game_XObj>();
			if (target == null) {
				return;
			}

			if (_trapOnce) {
				return;
			}

			trappedObjects.Remove(target);
		}

		void ReleaseCellAndRefOn() {
			GameFlow.Context?.removeCell(this);
			castCounter?.Retain(true);
		}
	}
}
