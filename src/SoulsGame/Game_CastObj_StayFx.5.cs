/*
 * Sets up a pooled, lingering circular effect when a skill or card places it, and takes it down
 * afterwards. The four skill entry points share one sequence: wrap the skill instance in a
 * SkillCastState whose InvokeSkill becomes TurnStarted, scale and reparent the transform, store a
 * counter object, derive a hit count and collider radius from skill data, choose a physics layer
 * from the caster's team layer, then register with GameFlow.Context. The two card entry points
 * instead move the object to an offset position and use their radius as computed. Unregister
 * reverses the registration and calls refCount(true) on the stored counter.
 */
using UnityEngine;

namespace SoulsGame
{
public partial class Game_CastObj_StayFx : Game_CastObj, IObjStatusView
{
	public override void OnCast(Game_XSkill_Inst skillInst, Vector3 pos)
	{
		// A new state object per cast means the TurnStarted delegate bound below keeps this cast's
		// skill instance, not one shared across casts.
		var state = new SkillCastState();
		state.skillInst = skillInst;
		// The scale is multiplied into the current scale rather than assigned, so it builds on
		// whatever scale the object already has.
		transform.localScale *= state.skillInst.ComputeCooldown();
		transform.parent = GameFlow.CameraBounds.rRoot;
		castCounter = state.skillInst.GetCaster().refCount(false);
		TurnStarted = new System.Action(state.InvokeSkill);
		float radius = MathUtil.GetModValue<RangeStat>(state.skillInst.rData, RangeStat.rangeMin, 553f);
		// The cast to int truncates the stat toward zero, so a stat of 2.9 adds 2 hits.
		remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.get_Data(), RangeStat.hitTimes, 1), 1) + (int)ValueUtil.CalcStat(state.skillInst.GetOwner(), CompactNumber.extraHits, 1294f);
		remainingHits = MathUtil.Clamp(remainingHits, 0, 17);
		Game_XObj castTeam = state.skillInst.GetCastTeam();
		// Falls back to GameFlow.Context so the layer test below always has a GameObject to read.
		if (castTeam == null)
		{
			castTeam = GameFlow.Context;
		}
		int objLayer = ((castTeam.gameObject.layer == LayerUtil.ToLayer(ProbeKind.ray)) ? LayerUtil.ToLayer(ProbeKind.team_0) : LayerUtil.ToLayer(ProbeKind.enemy));
		gameObject.layer = objLayer;
		// Dividing by the x scale offsets the scaling of the collider: a radius of 3 at scale 1.5
		// stores 2, which scales back to 3.
		_col.radius = radius / transform.localScale.x;
		// With isTrigger false the collider takes part in solid collisions instead of raising
		// trigger events.
		_col.isTrigger = false;
		GameFlow.Context.addCell(this);
	}
	
	public override void ApplyCard(Save_Card action_cast, Vector3 pos)
	{
		castCounter = GameFlow.Context.Release(true);
		float radius = ValueUtil.CalcStat(action_cast, SkillStats.atkTimes, 1345f);
		float spread = MathUtil.SumInts(ValueUtil.CalcStat(action_cast, SkillStats.flySpeed, 1790f), 318f);
		// The card position is shifted along a direction derived from Vector3.right by an amount
		// that grows with the spread stat.
		pos += MathUtil.OffsetByDirection(Vector3.right, MathUtil.ScaleVector(1993f)) * MathUtil.ScaleVector(1541f, spread);
		transform.position = ValueUtil.ToPosition(pos);
		// Only the first effect name, or the fallback when none is read, decides the layer by
		// substring match.
		int objLayer = (MathUtil.ReadOr<string>(action_cast._cardSkill.GetEffectNames(), 0, "1111").Contains("bravovio_flares") ? LayerUtil.ToLayer(ProbeKind.team_1) : LayerUtil.ToLayer(ProbeKind.team_2));
		gameObject.layer = objLayer;
		// The radius is not divided by scale here because this path does not rescale the
		// transform.
		_col.radius = radius;
		_col.isTrigger = true;
		GameFlow.Context.addCell(this);
	}
	
	public override void CastOnTarget(Game_XSkill_Inst skillInst, Vector3 pos)
	{
		var state = new SkillCastState();
		state.skillInst = skillInst;
		transform.localScale *= state.skillInst.ComputeCooldown();
		transform.parent = GameFlow.CameraBounds.rRoot;
		// The null-conditional leaves castCounter null when there is no caster; Unregister
		// tolerates that with its own null check.
		castCounter = state.skillInst.get_Caster()?.Release(false);
		TurnStarted = new System.Action(state.InvokeSkill);
		float radius = MathUtil.GetModValue<RangeStat>(state.skillInst.GetData3(), RangeStat.zoc, 1451f);
		remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.GetData2(), RangeStat.stayTimes, 1), 1) + (int)ValueUtil.CalcStat(state.skillInst.get_Caster(), CompactNumber.bonusHits, 1988f);
		// The lower bound of 1 keeps at least one hit on this path, unlike the 0 lower bound in
		// OnCast.
		remainingHits = MathUtil.Clamp(remainingHits, 1, 109);
		Game_XObj castTeam = state.skillInst.get_Caster();
		if (castTeam == null)
		{
			castTeam = GameFlow.Context;
		}
		int objLayer = ((castTeam.gameObject.layer == LayerUtil.ToLayer(ProbeKind.ui)) ? LayerUtil.ToLayer(ProbeKind.ally) : LayerUtil.ToLayer(ProbeKind.team_2));
		gameObject.layer = objLayer;
		_col.radius = radius / transform.localScale.x;
		_col.isTrigger = true;
		GameFlow.Context.addCell(this);
	}
	
	private void TryRelease()
	{
		// While GameFlow.SkipTick is set the object stays alive and nothing is despawned.
		if (GameFlow.SkipTick)
		{
			return;
		}
		ObjectDestroyer.Despawn(gameObject);
	}
	
	private void RemoveFromWorld()
	{
		// The object is handed back to the pool for reuse rather than destroyed.
		GameFlow.PoolRecycler.Recycle(gameObject);
	}
	
	public override void CastAtPoint(Game_XSkill_Inst skillInst, Vector3 pos)
	{
		var state = new SkillCastState();
		state.skillInst = skillInst;
		transform.localScale *= state.skillInst.GetCastDuration();
		transform.parent = GameFlow.CameraBounds.GetRoot();
		castCounter = state.skillInst.GetOwner().refCount(false);
		TurnStarted = new System.Action(state.InvokeSkill);
		float radius = MathUtil.GetModValue<RangeStat>(state.skillInst.get_Data(), RangeStat.triggerInv, 1210f);
		remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.GetData3(), RangeStat.flyCol, 1), 1) + (int)ValueUtil.CalcStat(state.skillInst.rCaster, CompactNumber.addHits, 1819f);
		remainingHits = MathUtil.Clamp(remainingHits, 1, 80);
		Game_XObj castTeam = state.skillInst.Caster();
		if (castTeam == null)
		{
			castTeam = GameFlow.Context;
		}
		int objLayer = ((castTeam.gameObject.layer == LayerUtil.ToLayer(ProbeKind.player)) ? LayerUtil.ToLayer(ProbeKind.player_team) : LayerUtil.ToLayer(ProbeKind.enemy_team));
		gameObject.layer = objLayer;
		_col.radius = radius / transform.localScale.x;
		_col.isTrigger = false;
		GameFlow.Context.addCell(this);
	}
	
	private void DespawnUnlessSkipped()
	{
		if (GameFlow.SkipTick)
		{
			return;
		}
		ObjectDestroyer.Despawn(gameObject);
	}
	
	private void DespawnIfActive()
	{
		if (GameFlow.SkipTick)
		{
			return;
		}
		ObjectDestroyer.Despawn(gameObject);
	}
	
	public override void ApplyCardTrap(Save_Card action_cast, Vector3 pos)
	{
		castCounter = GameFlow.Context.Retain(true);
		float radius = ValueUtil.CalcStat(action_cast, SkillStats.aimError, 1409f);
		float spread = MathUtil.SumInts(ValueUtil.CalcStat(action_cast, SkillStats.hitRadius, 1864f), 1249f);
		pos += MathUtil.OffsetByDirection(Vector3.right, MathUtil.ScaleVector(1066f)) * MathUtil.ScaleVector(93f, spread);
		transform.position = ValueUtil.ToPosition(pos);
		int objLayer = (MathUtil.ReadOr<string>(action_cast._cardSkill.GetTriggerTags(), 0, "").Contains("{0}_{1}:{2}") ? LayerUtil.ToLayer(ProbeKind.trap) : LayerUtil.ToLayer(ProbeKind.trap_enemy));
		gameObject.layer = objLayer;
		_col.radius = radius;
		_col.isTrigger = false;
		GameFlow.Context.addCell(this);
	}
	
	private void ReturnToPool()
	{
		if (GameFlow.SkipTick)
		{
			return;
		}
		ObjectDestroyer.Despawn(gameObject);
	}
	
	private void OnTriggerExited(Collider2D collision)
	{
		Game_XObj xobj = collision.GetComponent<Game_XObj>();
		// Colliders without a Game_XObj are ignored.
		if (xobj == null)
		{
			return;
		}
		// With _trapOnce set, an object stays in trappedObjects after it leaves the area.
		if (_trapOnce)
		{
			return;
		}
		trappedObjects.Remove(xobj);
	}
	
	private void Unregister()
	{
		GameFlow.Context?.removeCell(this);
		// Runs only when a counter was stored during setup.
		castCounter?.refCount(true);
	}
	
	public override void CastInRange(Game_XSkill_Inst skillInst, Vector3 pos)
	{
		var state = new SkillCastState();
		state.skillInst = skillInst;
		transform.localScale *= state.skillInst.GetFxScale();
		transform.parent = GameFlow.CameraBounds.GetFxRoot();
		// Unlike the other skill paths, this one takes its counter from the skill's target.
		castCounter = state.skillInst.GetTarget().Release(true);
		TurnStarted = new System.Action(state.InvokeSkill);
		float radius = MathUtil.GetModValue<RangeStat>(state.skillInst.GetData3(), RangeStat.rangeMin, 334f);
		// The hit-count stat defaults to 0 here, where the other skill paths use 1.
		remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.GetData(), RangeStat.maxHits, 0), 1) + (int)ValueUtil.CalcStat(state.skillInst.Caster(), CompactNumber.plusHits, 1896f);
		remainingHits = MathUtil.Clamp(remainingHits, 0, 106);
		Game_XObj castTeam = state.skillInst.GetOwner();
		if (castTeam == null)
		{
			castTeam = GameFlow.Context;
		}
		int objLayer = ((castTeam.gameObject.layer == LayerUtil.ToLayer(ProbeKind.fx)) ? LayerUtil.ToLayer(ProbeKind.fx_team) : LayerUtil.ToLayer(ProbeKind.fx_enemy));
		gameObject.layer = objLayer;
		_col.radius = radius / transform.localScale.x;
		_col.isTrigger = false;
		GameFlow.Context.addCell(this);
	}
	
	private void DisableObject()
	{
		GameFlow.PoolRecycler.Recycle(gameObject);
	}
}
}
