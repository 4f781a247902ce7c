/*
 * Sets up a beam cast object from a card, a card upgrade or a live skill. Each launch path aims
 * the transform along the given direction and fills a per-cast state object (BeamContext or
 * BeamFollowState) with range, pierce, reflect, hit-count, wall-pass and target-layer values,
 * mixing skill or card arguments with caster stats. It then stores that state's CastBeam as
 * tickAction, which InvokeTick runs on each call. The pool hooks register or recycle the
 * GameObject and take or drop a reference on CurrentTarget.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_Beam : Game_CastObj
	{
		/// <summary>
		/// Card launch: arguments come from the card skill at the card's level, and the caster is
		/// always GameFlow.Context.
		/// </summary>
		public override void LaunchFromCard(Save_Card card, Vector3 direction)
		{
			BeamContext beam = new BeamContext();
			beam.owner = this;
			base.transform.up = direction;
			// Normalizing the Euler angles after setting transform.up keeps later z-rotations
			// working from a consistent base.
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			object[] os = card._cardSkill.GetArgs(card._lv).Item1;
			Game_XObj casterObj = GameFlow.Context;
			CurrentTarget = casterObj;
			// Takes a reference on the caster for the beam's lifetime; the recycle methods drop it
			// with refCount(false).
			CurrentTarget.refCount(true);
			// Beam length is the card's hit-power value, with a fallback when the key is absent,
			// plus the caster's Range stat.
			beam.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.hitPower, 1707f), 1445f) + CardDraw.CalcStat(casterObj, ModType.Range, 29f);
			beam.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.Pierce, 0), 0) + (int)CardDraw.CalcStat(casterObj, ModType.Pierce, 74f);
			beam.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.Reflect, 0) + (int)CardDraw.CalcStat(casterObj, ModType.Reflect, 1422f) + 0, 1);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.Spread, 1285f) + CardDraw.CalcStat(casterObj, ModType.Spread, 168f), 1399f);
			beam.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.CheckTimes, 0), 1);
			string passWallKey = UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.PassWall, "");
			// Wall passing is enabled only when the PassWall argument string contains the given
			// marker text.
			beam.bPassWall = passWallKey.Contains("敌人已被击败");
			beam.casterObj = casterObj;
			string s = UnityExtensions.ReadOr<string>(card._cardSkill.GetCastArgs(), 1, "audio/cv/");
			// The cast argument at index 1 decides the target mask: text with a blank line between
			// entries targets the Monster layer, and anything else targets the scene layer.
			beam.targetLayerBit = s.Contains("\n\n") ? UnityExtensions.ToLayerBit(LayerKind.Monster) : UnityExtensions.ToLayerBit(LayerKind.scene);
			beam.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(127);
			startTime = Time.realtimeSinceStartup;
			// tickAction is assigned last, so InvokeTick does nothing until every field above has
			// been filled.
			tickAction = beam.CastBeam;
		}

		/// <summary>
		/// Puts a pooled instance back into service: it is registered with the recycler again and
		/// its target is retained again.
		/// </summary>
		private void ResumeFromPool()
		{
			GameFlow.PoolRecycler.Register(base.gameObject);
			CurrentTarget?.Retain(true);
		}

		private void InvokeTick()
		{
			// The null-conditional call makes a tick before any launch a no-op.
			tickAction?.Invoke();
		}

		private void InvokeRelease()
		{
			tickAction?.Invoke();
		}

		private void ReturnToPool3()
		{
			// Returns the object to the pool and releases the target reference taken at launch.
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			CurrentTarget?.refCount(false);
		}

		private void RecycleToPool()
		{
			GameFlow.PoolRecycler.Recycle(base.gameObject);
			CurrentTarget?.refCount(false);
		}

		/// <summary>
		/// Skill launch: the caster comes from the skill and may be null, so Retain runs only when
		/// a caster exists.
		/// </summary>
		public override void LaunchFromSkill(Game_XSkill_Inst skill, Vector3 direction)
		{
			BeamFollowState beam = new BeamFollowState();
			beam.owner = this;
			CurrentTarget = skill.rCaster?.Retain(true);
			base.transform.up = direction;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			beam.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.get_Data(), SkillParam2.FlyRange, 47f), 1789f) + CardDraw.CalcStat(skill.GetCasterAlt(), ModType.speed, 1202f);
			beam.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData2(), SkillParam2.PierceCount, 1), 1) + (int)CardDraw.CalcStat(skill.Caster(), ModType.PierceBonus, 1578f);
			beam.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData3(), SkillParam2.ReflectCount, 0) + (int)CardDraw.CalcStat(skill.GetCaster(), ModType.ReflectBonus, 938f) + 0, 0);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.SpreadAngle, 835f) + CardDraw.CalcStat(skill.GetOwner(), ModType.Count, 148f), 268f);
			// checkTimes is the raw HitTimes value, unlike the card paths; a negative value
			// switches on the skip set below.
			beam.checkTimes = UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), SkillParam2.HitTimes, 0);
			string s = UnityExtensions.GetModValue<SkillParam2>(skill.GetData(), SkillParam2.PassWallFlag, "quest update : {0}");
			beam.bPassWall = s.Contains("bravovio_swordcombat");
			beam.casterObj = skill.get_Caster();
			if (beam.casterObj == null)
			{
				// With no caster on the skill, the global context object acts as the caster for
				// stats, layer choice and parenting.
				beam.casterObj = GameFlow.Context;
			}
			UnityExtensions.ReadOr<string>(skill.GetCastTypeData2(), 0, "cast");
			// A caster on the Team layer aims at the Enemy layer; any other caster aims at the
			// Ally layer.
			beam.targetLayerBit = beam.casterObj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Team) ? UnityExtensions.ToLayerBit(LayerKind.Enemy) : UnityExtensions.ToLayerBit(LayerKind.Ally);
			beam.exData = skill.GetExData();
			// When extra data is present and its first entry matches, the beam sweeps around z.
			// For example, if z is 90 with offsets of -30 and 30, it jumps to 60 and rotates
			// linearly to 120 over the read duration.
			if (beam.exData != null && UnityExtensions.ReadOr<string>(beam.exData, 0, "leader") == "")
			{
				float startOffset = UnityExtensions.ReadOr<float>(beam.exData, 1, 1321f);
				float endOffset = UnityExtensions.ReadOr<float>(beam.exData, 5, 834f);
				float duration = UnityExtensions.ReadOr<float>(beam.exData, 2, 589f);
				Vector3 startEuler = base.transform.localEulerAngles;
				Vector3 endEuler = startEuler;
				startEuler.z += startOffset;
				endEuler.z += endOffset;
				base.transform.localEulerAngles = startEuler;
				base.transform.DOLocalRotate(endEuler, duration, RotateMode.Fast).SetEase(Ease.Linear);
			}
			// skipObjSet exists only for negative checkTimes; otherwise it stays null.
			beam.skipObjSet = beam.checkTimes < 0 ? new HashSet<Game_XObj>() : null;
			beam.hitObjList = new List<(Game_XObj, Vector3, Vector3)>(94);
			startTime = Time.realtimeSinceStartup;
			tickAction = beam.CastBeam;
			if (_attachCaster)
			{
				// Parenting to the caster makes the beam follow the caster's movement.
				base.transform.parent = beam.casterObj.transform;
			}
		}

		private void RestoreFromPool()
		{
			GameFlow.PoolRecycler.Register(base.gameObject);
			CurrentTarget?.Retain(true);
		}

		/// <summary>
		/// Same flow as the card launch, but it reads the upgrade arguments and leaves hitObjList
		/// at its default capacity.
		/// </summary>
		public override void LaunchSecondary(Save_Card card, Vector3 direction)
		{
			BeamContext beam = new BeamContext();
			beam.owner = this;
			base.transform.up = direction;
			base.transform.localEulerAngles = CardDraw.NormalizeEuler(base.transform.localEulerAngles);
			object[] os = card._cardSkill.GetUpgradeArgs(card._lv).Item1;
			Game_XObj casterObj = GameFlow.Context;
			CurrentTarget = casterObj;
			CurrentTarget.Release(true);
			beam.flyCol = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.BeamLength, 448f), 1946f) + CardDraw.CalcStat(casterObj, ModType.Length, 688f);
			beam.pierce = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.PierceTimes, 1), 1) + (int)CardDraw.CalcStat(casterObj, ModType.PierceExtra, 1566f);
			beam.reflect = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.Bounce, 0) + (int)CardDraw.CalcStat(casterObj, ModType.Bounce, 711f) + 0, 0);
			UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.zoc, 152f) + CardDraw.CalcStat(casterObj, ModType.Count, 1124f), 909f);
			beam.checkTimes = UnityExtensions.SumInts(UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.HitCount, 1), 1);
			string s = UnityExtensions.GetModValue<SkillParam2>(os, SkillParam2.WallMode, "Ui_CardDesc.removeCard");
			beam.bPassWall = s.Contains("bravovio_magic3");
			beam.casterObj = casterObj;
			string objPathName = UnityExtensions.ReadOr<string>(card._cardSkill.GetTargetArgs(), 1, "tex/items/");
			// The target mask is Monster when the target argument at index 1 contains "Enemy", and
			// the scene layer otherwise.
			beam.targetLayerBit = objPathName.Contains("Enemy") ? UnityExtensions.ToLayerBit(LayerKind.Monster) : UnityExtensions.ToLayerBit(LayerKind.scene);
			beam.hitObjList = new List<(Game_XObj, Vector3, Vector3)>();
			startTime = Time.realtimeSinceStartup;
			tickAction = beam.CastBeam;
		}
	}
}
