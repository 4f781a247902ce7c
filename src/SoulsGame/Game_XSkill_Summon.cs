/*
 * Runs a summon skill as a coroutine: it settles an aim direction, plays the start phase, then
 * spawns the first configured summon object a set number of times around a target point. canCast
 * supplies the auto target that coCast later receives, and coCast reads counts, timing and radius
 * from the skill's mod values. Each spawn gets a cast effect at the caster's starting position, a
 * sound, a rotation tween and a hit effect, with a wait between spawns. The loop stops early if
 * the caster becomes null.
 */
using System.Collections;
using UnityEngine;

namespace SoulsGame
{
	public class Game_XSkill_Summon : Game_XSkill
	{
		public override string defTag()
		{
			return typeSummon;
		}

		public override bool isStateSkill(Game_XSkill_Inst inst)
		{
			return inst.rCastType == "cast";
		}

		public override object canCast(Game_XSkill_Inst inst, bool isAuto, UnityEngine.Vector3 ctrlDir)
		{
			// Falls back to the caster itself when no target is chosen, so coCast's check against
			// the caster keeps the control direction in that case.
			return targetChoose(inst, ctrlDir) ?? inst.rCaster;
		}

		public override IEnumerator coCast(Game_XSkill_Inst inst, object autoTarget, UnityEngine.Vector3 ctrlDir, object evtData)
		{
			Game_XObj caster = inst.rCaster;
			// When the auto target is an object other than the caster, aim from the caster toward it
			// and ignore the control direction.
			if (autoTarget is Game_XObj target && target != caster)
			{
				ctrlDir = target.transform.position - caster.transform.position;
			}
			string summonIds = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.summon, "");
			if (UnityExtensions.IsEmpty(summonIds))
			{
				yield break;
			}
			// Total spawns are the skill's atkTimes (default 1) plus the caster's atkTimes stat
			// truncated to int, clamped to at least 1; a value of 2 plus a stat of 1.7 gives 3.
			int count = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.atkTimes, 1) + (int)CardDraw.CalcStat(caster, ModType.atkTimes, 0f), 1);
			float interval = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.playTime, 0.15f), 0.01f);
			float radius = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.hitRadius, 320f);
			UnityEngine.Vector3 dir = ctrlDir;
			// A zero direction cannot be normalized, so it defaults to straight up.
			if (dir.sqrMagnitude == 0f)
			{
				dir = UnityEngine.Vector3.up;
			}
			else
			{
				dir.Normalize();
			}
			caster.Anchor = dir;
			if (inst.rCastType == "cast")
			{
				caster.cvPlay(ActorAnimation.atkL);
			}
			yield return BuildCastRoutine(inst, "start", UnityEngine.Vector3.zero);
			camShake(inst, "start");
			var summonList = UnityExtensions.ParseWeighted(summonIds, ' ');
			var castFxData = inst.rCastFx;
			// Captured once, so every cast effect appears where the caster stood when the loop
			// began, even if the caster moves later.
			UnityEngine.Vector3 startPos = caster.transform.position;
			UnityEngine.Vector3 targetPos = startPos;
			if (UnityExtensions.HasItems<string>(inst.rExData))
			{
				switch (inst.rExData[0])
				{
				case "posTarget":
					Game_XObj targetObj = autoTarget as Game_XObj;
					if (targetObj != null)
					{
						targetPos = targetObj.transform.position;
					}
					break;
				case "posEvt":
					// "posEvt" requires evtData to be exactly this five-item tuple; any other type
					// throws an invalid cast exception.
					targetPos = ((System.ValueTuple<Game_XObj, Game_XObj, object, UnityEngine.Vector3, UnityEngine.Vector3>)evtData).Item5;
					break;
				}
			}
			yield return null;
			for (int i = 0; i < count; i++)
			{
				Game_XObj summonObj = null;
				if (caster == null)
				{
					yield break;
				}
				Game_Fx castFx = CardDraw.SpawnFx(castFxData, startPos);
				if (castFx != null)
				{
					castFx.Init(castFxData);
					castFx.setDir(dir);
				}
				// Every iteration reads entry 0 of the parsed list, so each spawn uses the same
				// object id.
				string objId = UnityExtensions.ReadOr(summonList, 0).Item1;
				Json_XObj objCfg = ObjectConfig.Inst.GetObjCfg(objId);
				if (objCfg == null)
				{
					// Skipping here also skips the wait, so the next iteration runs in the same
					// frame.
					continue;
				}
				UnityEngine.Vector3 pos = targetPos + UnityExtensions.RotateAroundZ(dir, UnityExtensions.ScaleVector(60f)) * UnityExtensions.ScaleVector(120f, radius);
				pos = CardDraw.CircleCastHitPoint(targetPos, pos, objCfg._colSize);
				UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(inst.rSndData.Item2, null), -1f, 1f);
				summonObj = CardDraw.SpawnObj(objId, pos, caster.Cost, null, true, "summon", true, false, 0f);
				UnityExtensions.TweenValue(0f, 1f, rate =>
				{
					if (summonObj != null)
					{
						summonObj.ImageRotation = rate;
					}
				}, 0.65f, null, null);
				CardDraw.SpawnFx(inst.rHitFx, summonObj.transform.position)?.Init(inst.rHitFx);
				// At the 0.01 floor set above, only a single frame passes between spawns.
				if (interval > 0.01f)
				{
					yield return new UnityEngine.WaitForSeconds(interval);
				}
				else
				{
					yield return null;
				}
			}
		}
	}
}
