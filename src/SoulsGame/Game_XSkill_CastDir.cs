/*
 * Casts a directional projectile skill as a coroutine. It picks a base direction, which points
 * toward the auto-target when that is a Game_XObj and otherwise follows the control direction. It
 * then reads the shot count, interval, aim error, spread and rotation from the skill data plus the
 * caster's stats. Each shot spawns a cast effect and a fan of flying effects, and their
 * Game_CastObj components call ApplyHit on cast or block. ApplyHit hits the single object struck,
 * or everything within a radius, records the hits, spawns effects and broadcasts "castHit".
 */
using System;
using System.Collections;
using UnityEngine;
namespace SoulsGame;
public class Game_XSkill_CastDir : Game_XSkill
{
	/// <summary>
	/// With no target check the skill can always cast; otherwise targetChoose decides using the
	/// control direction.
	/// </summary>
	public override object canCast(Game_XSkill_Inst inst, bool checkTarget, Vector3 ctrlDir)
	{
		if (!checkTarget)
		{
			return true;
		}
		return targetChoose(inst, ctrlDir);
	}

	public override bool isStateSkill(Game_XSkill_Inst inst)
	{
		return true;
	}

	public override string defTag()
	{
		return TagRange;
	}

	public override IEnumerator coCast(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object evtData)
	{
		Game_XObj caster = inst.rCaster;
		// An auto-target overrides the control direction, so ctrlDir becomes the unnormalized
		// caster-to-target vector.
		if (autoTarget is Game_XObj)
		{
			ctrlDir = (autoTarget as Game_XObj).transform.position - caster.transform.position;
		}
		// Skill data and caster stats are summed and then floored, so atkTimes 1 plus a stat of 2
		// gives 3 shots, and any negative total still gives 1 shot.
		int attackCount = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.atkTimes, 1) + (int)CardDraw.CalcStat(caster, ModType.atkTimes, 0f), 1);
		float interval = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.playTime, 0.15f), 0.01f);
		float aimError = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.aimError, 10f) + CardDraw.CalcStat(caster, ModType.aimError, 0f), 0f);
		float hitRadius = UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.hitRadius, 0f) + CardDraw.CalcStat(caster, ModType.hitRadius, 0f);
		int spreadCount = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.flySpread, 1) + (int)CardDraw.CalcStat(caster, ModType.flySpread, 0f), 1);
		float spreadAngle = UnityExtensions.Clamp(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.castAngle, 0f) + CardDraw.CalcStat(caster, ModType.castAngle, 0f), 0f, 360f);
		float rotStep = UnityExtensions.Max(UnityExtensions.GetModValue<SkillParam2>(inst.rData, SkillParam2.castAngleRot, 0f), 0f);
		Vector3 baseDir = ctrlDir;
		// A zero direction falls back to Vector3.up so normalizing and the later rotations have a
		// usable vector.
		if (baseDir.sqrMagnitude == 0f)
		{
			baseDir = Vector3.up;
		}
		else
		{
			baseDir.Normalize();
		}
		caster.Anchor = ctrlDir;
		if (caster.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team) && inst.rCastType == "cast")
		{
			// The unnormalized ctrlDir is used here, so the look-at distance grows with ctrlDir's
			// length, for example with the distance to an auto-target.
			Game_CamMgr.Ins.NowLookAtObj = caster.transform.position + ctrlDir * 540f;
		}
		// One callback is shared by every projectile and captures inst, caster and hitRadius.
		Action<Game_XObj, Vector3, Vector3> onHit = (hitOne, hitPos, hitDir) => ApplyHit(inst, caster, hitRadius, hitOne, hitPos, hitDir);
		if (inst.rCastType == "cast")
		{
			caster.cvPlay(ActorAnimation.atkL);
		}
		yield return BuildCastRoutine(inst, "start", ctrlDir);
		camShake(inst, "start");
		// For example, a 60° angle split over 3 projectiles gives 20° between them.
		float spreadStep = spreadAngle / spreadCount;
		ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> castFx = inst.rCastFx;
		ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> flyFx = inst.ConfigFx;
		for (int index = 0; index < attackCount; index++)
		{
			// A caster destroyed during an earlier yield ends the remaining shots.
			if (caster == null)
			{
				yield break;
			}
			Vector3 shotDir = UnityExtensions.RotateAroundZ(baseDir, UnityExtensions.ScaleVector(aimError));
			if (spreadCount > 1)
			{
				// Rotates to the first edge of a centered fan. With 3 projectiles and a 20° step,
				// num is 20, giving shots at 20, 0 and -20. With 4 projectiles and a 15° step, num
				// is 30 - 7.5 = 22.5, giving 22.5, 7.5, -7.5 and -22.5.
				float num = spreadStep * (spreadCount >> 1);
				if ((spreadCount & 1) == 0)
				{
					num -= spreadStep * 0.5f;
				}
				shotDir = UnityExtensions.RotateAroundZ(shotDir, num);
			}
			Vector3 spawnPos = caster.transform.position;
			Game_XObj skipObj = null;
			if (UnityExtensions.HasItems<string>(inst.rExData))
			{
				switch (inst.rExData[0])
				{
				case "posTarget":
				{
					// posTarget spawns at the target and skips it; with no target, the spawn stays
					// at the caster and nothing is skipped.
					Game_XObj game_XObj = autoTarget as Game_XObj;
					if (game_XObj != null)
					{
						spawnPos = game_XObj.transform.position;
					}
					skipObj = game_XObj;
					break;
				}
				case "posEvt":
				{
					// evtData is read in the tuple layout ApplyHit broadcasts, so the spawn point
					// is the earlier hit position and the object hit is skipped.
					ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> valueTuple = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)evtData;
					spawnPos = valueTuple.Item5;
					skipObj = valueTuple.Item2;
					break;
				}
				}
				// "rand" offsets the spawn by a distance taken from entries 2 and 3 (defaults 0
				// and 80); "checkBlock" in entry 4 passes the origin, the offset point and a
				// radius of 8 to CardDraw.CircleCastHitPoint.
				if (UnityExtensions.ReadOr<string>(inst.rExData, 1, null) == "rand")
				{
					float minDist = UnityExtensions.ReadOr<float>(inst.rExData, 2, 0f);
					float maxDist = UnityExtensions.ReadOr<float>(inst.rExData, 3, 80f);
					bool check = UnityExtensions.ReadOr<string>(inst.rExData, 4, "") == "checkBlock";
					Vector3 randPos = spawnPos + UnityExtensions.RotateAroundZ(Vector3.up, UnityExtensions.ScaleVector(180f)) * UnityExtensions.ScaleVector(minDist, maxDist);
					if (check)
					{
						spawnPos = CardDraw.CircleCastHitPoint(spawnPos, randPos, 8f);
					}
					else
					{
						spawnPos = randPos;
					}
				}
			}
			Game_Fx game_Fx2 = CardDraw.SpawnFx(castFx, spawnPos);
			if (game_Fx2 != null)
			{
				game_Fx2.Init(castFx);
				game_Fx2.setDir(shotDir);
			}
			yield return BuildCastRoutine(inst, "cast", shotDir);
			camShake(inst, "cast");
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(inst.rSndData.Item2, null), -1f, 1f);
			for (int i = 0; i < spreadCount; i++)
			{
				Game_Fx game_Fx = CardDraw.SpawnFx(flyFx, spawnPos);
				game_Fx?.Init(flyFx);
				Game_CastObj game_CastObj = (game_Fx != null) ? game_Fx.GetComponent<Game_CastObj>() : null;
				if (game_CastObj != null)
				{
					game_CastObj.init(inst, shotDir);
					game_CastObj.addSkipObj(skipObj);
					game_CastObj.OnCast = onHit;
					game_CastObj.OnBlock = onHit;
				}
				if (spreadCount > 1)
				{
					// The next projectile turns by one step the opposite way, walking across the
					// fan.
					shotDir = UnityExtensions.RotateAroundZ(shotDir, -spreadStep);
				}
			}
			// At the 0.01 floor the loop waits only one frame.
			if (interval > 0.01f)
			{
				yield return new WaitForSeconds(interval);
			}
			else
			{
				yield return null;
			}
			// A positive rotStep turns the base direction after each shot, so successive volleys
			// rotate.
			if (rotStep > 0.01f)
			{
				baseDir = UnityExtensions.RotateAroundZ(baseDir, rotStep);
			}
		}
	}

	private void ApplyHit(Game_XSkill_Inst inst, Game_XObj caster, float hitRadius, Game_XObj hitOne, Vector3 hitPos, Vector3 hitDir)
	{
		// A radius below 1 hits only hitOne; larger radii hit everything FindTargets returns on
		// the opposing layer.
		if (hitRadius < 1f)
		{
			CombatUtil.hit(caster, hitOne, inst, hitPos, hitDir, inst.GetHitCount(hitOne));
			inst.RecordHit(hitOne);
			Game_Fx game_Fx = CardDraw.SpawnFx(inst.rHitFx, hitPos);
			if (game_Fx != null)
			{
				game_Fx.Init(inst.rHitFx);
			}
		}
		else
		{
			// A caster on the Team layer targets team_1; any other caster targets Team.
			int team_ = ((caster.gameObject.layer == LayerUtil.ToLayerIndex(LayerKind.Team)) ? LayerUtil.ToLayerMask(LayerKind.team_1) : LayerUtil.ToLayerMask(LayerKind.Team));
			foreach (ValueTuple<Game_XObj, Vector3> item in CardDraw.FindTargets(hitPos, hitDir, 0f, hitRadius, team_, null))
			{
				CombatUtil.hit(caster, item.Item1, inst, item.Item2, hitDir, inst.GetHitCount(item.Item1));
				inst.RecordHit(item.Item1);
			}
			UnityExtensions.PlaySound(UnityExtensions.RandomElement<string>(inst.rSndData.Item3, null), -1f, 1f);
			Game_Fx game_Fx2 = CardDraw.SpawnFx(inst.rHitFx, hitPos);
			if (game_Fx2 != null)
			{
				game_Fx2.Init(inst.rHitFx);
				game_Fx2.transform.localScale *= inst.rAoeFxScale;
			}
		}
		// The event is broadcast in both cases, and a null hitOne also spawns the end effect,
		// scaled like the area effect.
		if (hitOne != null)
		{
			CombatUtil.BroadcastEvent("castHit", new ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>(caster, hitOne, inst, hitDir, hitPos));
		}
		else
		{
			CombatUtil.BroadcastEvent("castHit", new ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>(caster, hitOne, inst, hitDir, hitPos));
			Game_Fx game_Fx3 = CardDraw.SpawnFx(inst.rEndFx, hitPos);
			if (game_Fx3 != null)
			{
				game_Fx3.Init(inst.rEndFx);
				game_Fx3.transform.localScale *= inst.rAoeFxScale;
			}
		}
		camShake(inst, "castHit");
	}
}
