using UnityEngine;
using System.Collections.Generic;

namespace SoulsGame
{
	public partial class Game_CastObj_StayFx : Game_CastObj, ICastEffect
    {
		public override void init(Game_XSkill_Inst skillInst, Vector3 startPos)
		{
			var state = new SkillCastState();
			state.skillInst = skillInst;
			transform.localScale *= state.skillInst.rAoeFxScale;
			transform.parent = GameWorld.CameraBounds.rRoot;
			castCounter = state.skillInst.rCaster.refCount(true);
			TurnStarted = new System.Action(state.InvokeSkill);

			float hitRadius = MathUtil.GetModValue<RangeStat>(state.skillInst.rData, RangeStat.hitRadius, 4f);
			remainingHits = MathUtil.SumInts(MathUtil.GetModValue<RangeStat>(state.skillInst.rData, RangeStat.exDamage, 1), 1) + (int)ValueUtil.CalcStat(state.skillInst.rCaster, CompactNumber.exDamage, 0f);
			// Hits stay between 1 and 10 whatever the stats sum to.
			remainingHits = MathUtil.ClampInt(remainingHits, 1, 10);

			Game_XObj caster = state.skillInst.rCaster;
			if(caster == null)
				caster = GameWorld.Context;

			int layerAll = caster.gameObject.layer == LayerUtil.GetLayer(ProbeKind.Team) ? LayerUtil.GetLayer(ProbeKind.check_0) : LayerUtil.GetLayer(ProbeKind.check_1);
			gameObject.layer = layerAll;

			// Collider radius is local, so divide by the scale applied above: hitRadius 4 at scale
			// 2 gives radius 2, still 4 world units.
			_col.radius = hitRadius / transform.localScale.x;
			_col.isTrigger = true;
			GameWorld.Context.addCell(this);
		}

		void OnTriggerEnter2D(Collider2D p)
		{
			var mobObj = p.GetComponent<Game_XObj>();
			if(mobObj == null)
				return;

			Vector3 dir = mobObj.transform.position - transform.position;
			// Flatten to the 2D plane; coinciding positions normalize to zero.
			dir.z = 0;
			dir.Normalize();
			HitEvent?.Invoke(mobObj, mobObj.transform.position, dir);

			// One-shot effects end after the first hit without tracking targets.
			if(_trapOnce)
			{
				Game_Fx fx = GetComponent<Game_Fx>();
				if(fx != null)
				{
					fx.fadeOut();
				}
				else
				{
					ObjectDestroyer.DestroyObject(gameObject);
				}
				
				return;
			}

			trappedObjects.Add(mobObj);
		}

		void OnTriggerExit2D(Collider2D p)
		{
			var mobObj = p.GetComponent<Game_XObj>();
			if(mobObj == null)
				return;

			// One-shot effects never add to trappedObjects.
			if(_trapOnce)
				return;

			trappedObjects.Remove(mobObj);
		}
	}
}
