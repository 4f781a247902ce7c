/*
 * Keeps a skill's area effect as a trigger circle that tracks the objects inside it. On each
 * "newTurn" message it spends one of its remaining hits: it resets the skill's hit count through
 * the nested state's delegate, then fires OnCast at every object still inside, with a flat
 * direction pointing away from the centre. init must run first, because it sets the hit budget,
 * layer and collider radius and registers with GameFlow.Context. OnDestroy undoes that
 * registration and releases the caster.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SoulsGame
{
	public partial class Game_CastObj_StayFx : Game_CastObj, IMessageReceiver
    {
		public override void init(Game_XSkill_Inst skillInst, Vector3 startPos)
		{
			var state = new SkillCastState();
			state.skillInst = skillInst;
			transform.localScale *= state.skillInst.rAoeFxScale;
			transform.parent = GameFlow.CameraBounds.rRoot;
			this.caster = state.skillInst.rCaster.Release(true);
			TurnStarted = new System.Action(state.InvokeSkill);

			float hitRadius = UnityExtensions.GetModValue<SkillParam2>(state.skillInst.rData, SkillParam2.hitRadius, 4f);
			// The budget is max(exDamage param, 1) plus the caster's exDamage stat, so a param of
			// 2 and a stat of 1 give 3, which is then clamped to 1..10.
			remainingHits = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(state.skillInst.rData, SkillParam2.exDamage, 1), 1) + (int)CardDraw.CalcStat(state.skillInst.rCaster, ModType.exDamage, 0f);
			remainingHits = UnityExtensions.Clamp(remainingHits, 1, 10);

			Game_XObj caster = state.skillInst.rCaster;
			if(caster == null)
				caster = GameFlow.Context;

			// The trigger layer depends on whether the caster sits on the Team layer.
			int layerAll = caster.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team) ? LayerUtil.ToLayerIndex(LayerKind.check_0) : LayerUtil.ToLayerIndex(LayerKind.check_1);
			gameObject.layer = layerAll;

			// The radius is divided by the x scale because the collider radius is scaled with the
			// transform, so a hitRadius of 4 at scale 2 gives 2.
			_col.radius = hitRadius / transform.localScale.x;
			_col.isTrigger = true;
			GameFlow.Context.addCell(this);
		}

		void OnTriggerEnter2D(Collider2D p)
		{
			var mobObj = p.GetComponent<Game_XObj>();
			if(mobObj == null)
				return;

			Vector3 dir = mobObj.transform.position - transform.position;
			// The z part is dropped so the direction stays in the 2D plane.
			dir.z = 0;
			dir.Normalize();
			OnCast?.Invoke(mobObj, mobObj.transform.position, dir);

			if(_trapOnce)
			{
				Game_Fx fx = GetComponent<Game_Fx>();
				if(fx != null)
				{
					fx.fadeOut();
				}
				else
				{
					ObjectUtil.SafeDestroy(gameObject);
				}
				
				return;
			}

			// Entrants stay tracked until they leave, and only then are they hit on later turns.
			trappedObjects.Add(mobObj);
		}

		void OnTriggerExit2D(Collider2D p)
		{
			var mobObj = p.GetComponent<Game_XObj>();
			if(mobObj == null)
				return;

			if(_trapOnce)
				return;

			trappedObjects.Remove(mobObj);
		}

        [SerializeField]
        private CircleCollider2D _col;

        ///仅主动触发一次后续不再触发
        [SerializeField]
        private bool _trapOnce = false;

        ///打中目标时的回调
        Action<Game_XObj> _onHitAction;

        ///伤害轮数
        int remainingHits = 0;

        Action TurnStarted;

        private static List<Game_XObj> sharedTargets = new List<Game_XObj>(64);

        private HashSet<Game_XObj> trappedObjects = new HashSet<Game_XObj>();

    public void onMsg(string msg, object value = null) {
        if (msg != "newTurn") return;
        // The decrement comes before the hits, so a budget of 3 yields two turns of hits and the
        // effect ends on the third.
        remainingHits -= 1;
        if (remainingHits < 1) {
            // Unity's bool check skips the fade if the object is already destroyed.
            if (this) {
                Game_Fx fx = GetComponent<Game_Fx>();
                if (fx != null)
                    fx.fadeOut();
                else ObjectUtil.SafeDestroy(gameObject);
            }
            return;
        }
        TurnStarted?.Invoke();
        trappedObjects.RemoveWhere(obj => obj == null);
        sharedTargets.Clear();
        // Copying the set into the shared list means that if OnCast changes trappedObjects, the
        // loop is not disturbed.
        sharedTargets.AddRange(trappedObjects);
        foreach (var cur in sharedTargets) {
            Vector3 rushDir = cur.transform.position - transform.position;
            rushDir.z = 0;
            rushDir.Normalize();
            OnCast?.Invoke(cur, cur.transform.position, rushDir);
        }
    }

		/// <summary> A skill's standing area: each new turn starts the skill's hits over. </summary>
		class SkillCastState
		{
			public Game_XSkill_Inst skillInst;

			public void InvokeSkill()
			{
				skillInst.ClearHitCount();
			}
		}

        private void OnDestroy()
        {
            GameFlow.Context?.removeCell(this);
            caster?.Release(false);
        }
	}
}
