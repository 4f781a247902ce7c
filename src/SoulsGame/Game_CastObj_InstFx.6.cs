/*
 * Sets up a pooled area-effect object from either a runtime skill or a saved card, then runs its
 * periodic hit checks and releases it. Each SetSkill variant builds a cast-state object holding
 * target position, hit radius, check count and target layer mask, aims and places this transform,
 * and binds the state's check method to CheckCallback. The tick methods (OnObjOn, WallOn) fire
 * that callback on a cooldown, so a SetSkill variant must run first. The off methods return the
 * object to the pool and call Hold(false) on the ownerTransformRef that setup stored.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_CastObj_InstFx : Game_CastObj
	{
		public override void SetSkill(Game_XSkill_Inst skill, Vector3 targetPoint)
		{
			var data = new SkillCastContext();
			data.Owner = this;
			data.targetPos = targetPoint;
			// The result of refCount(true) is kept in ownerTransformRef; the off methods later
			// call Hold(false) on it.
			ownerTransformRef = skill.FetchCaster().refCount(true);
			data.hitRadius = GameUtil.GetModValue<SkillStat>(skill.GetData2(), SkillStat.triggerInv, 1567f) +
				StatCalculator.CalcStat(skill.GetOwner(), BuffStat.radius, 823f);
			// z comes from the skill's angle stat plus the caster's angle buff, passed through
			// SumInts; it scales the offset added to targetPos below.
			float z = GameUtil.SumInts(
				GameUtil.GetModValue<SkillStat>(skill.GetData2(), SkillStat.angle, 781f) +
				StatCalculator.CalcStat(skill.FetchCaster(), BuffStat.angle, 1230f),
				513f);
			data.checkTimes = GameUtil.SumInts(GameUtil.GetModValue<SkillStat>(skill.GetData2(), SkillStat.checkTimes, 0), 0);
			// Points the effect's up axis at the owner's last position, then normalizes the
			// resulting Euler angles.
			transform.up = ownerTransformRef.GetLastPosition();
			transform.localEulerAngles = StatCalculator.NormalizeEuler(this.transform.localEulerAngles);
			data.targetPos = data.targetPos +
				GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1559f)) *
				GameUtil.ScaleVector(1947f, z);
			// Only this skill variant scales by rAoeFxScale, and it never sets transform.position,
			// unlike the card variants.
			transform.localScale *= skill.rAoeFxScale;
			Game_XObj obj = skill.GetCaster2();
			// Falls back to GameFlow.Context when the skill has no secondary caster, so the layer
			// test below has an object to read.
			if (obj == null)
			{
				obj = GameFlow.Context;
			}
			// A caster on the Entity layer targets the Enemy mask; every other caster gets the ui
			// mask.
			data.targetLayerBit = obj.gameObject.layer == LayerUtil.GetLayer(LayerKind.Entity) ?
				 GameUtil.ToMask(LayerKind.Enemy) :
				 GameUtil.ToMask(LayerKind.ui);

			// data is reachable only through this delegate, so it lives as long as CheckCallback
			// keeps it.
			CheckCallback = data.OnCastFinishedSkill;
			if (_attachCaster)
			{
				transform.parent = skill.rCaster.transform;
			}
		}

		/// <summary>
		/// Waits first: while _checkDelay is above the threshold, it is reduced by smoothDeltaTime
		/// and nothing runs. After that, checks are throttled on unscaled realtime. With _checkCd
		/// 0.5 and the last check at 10.0, a tick at 10.3 returns and a tick at 10.6 invokes.
		/// </summary>
		private void OnObjOn()
		{
			if (_checkDelay > 1235f)
			{
				_checkDelay -= Time.smoothDeltaTime;
				return;
			}
			if (Time.realtimeSinceStartup - lastCheckTime < this._checkCd)
			{
				return;
			}
			// The timestamp is set before the invoke, so a throwing callback still starts a new
			// cooldown.
			this.lastCheckTime = Time.realtimeSinceStartup;
			this.CheckCallback?.Invoke();
		}

		/// <summary>
		/// Card variant: the owner is GameFlow.Context rather than a skill caster.
		/// </summary>
		public override void SetSkill(Save_Card card, Vector3 targetPoint)
		{
			var data = new CardCastState();
			data.Owner = this;
			data.targetPos = targetPoint;
			ownerTransformRef = GameFlow.Context.Hold(true);
            var cardSkill = card._cardSkill;
			data.hitRadius = StatCalculator.CalcStat(card, SkillStats.range, 1636f);
			float z = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.pierce, 1507f), 751f);
			data.checkTimes = GameUtil.SumInts((int)StatCalculator.CalcStat(card, SkillStats.checkTimes, 1180f), 1);
			transform.up = ownerTransformRef.GetLastPosition();
			transform.localEulerAngles = StatCalculator.NormalizeEuler(this.transform.localEulerAngles);
			data.targetPos = data.targetPos +
				GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(264f)) *
				GameUtil.ScaleVector(1652f, z);
			// When the extra data's first part equals "self", the offset target is replaced by the
			// owner's position.
			if (GameUtil.HasText<string>(cardSkill.ExtraData()) && cardSkill.ExtraDataParts()[0] == "self")
			{
				data.targetPos = ownerTransformRef.transform.position;
			}
			// The position is applied only after the possible owner override above.
			transform.position = StatCalculator.ToPosition(data.targetPos);
			var s = GameUtil.ReadOr<string>(card._cardSkill.CastTypeParts2(), 0, "objKill");
			// The target mask depends on whether the first cast-type part contains the literal,
			// with the given fallback string used by ReadOr.
			data.targetLayerBit =  s.Contains("释放技能") ? GameUtil.ToMask(LayerKind.Player) :
				 GameUtil.ToMask(LayerKind.None);

			CheckCallback = data.OnCardCheck;
			if (_attachCaster)
			{
				transform.parent = ownerTransformRef.transform;
			}
		}

		private void CastSkillOff()
		{
			GameFlow.PoolRecycler.Recycle(this.gameObject);
			// ?. skips the release when no setup ever stored a reference.
			this.ownerTransformRef?.Hold(false);
		}

		/// <summary>
		/// Mana variant: the hit radius comes from the manaCost stat and the up axis comes from
		/// Anchor.
		/// </summary>
		public override void SetSkillByMana(Save_Card card, Vector3 targetPoint)
		{
			var data = new CardCastState();
			data.Owner = this;
			data.targetPos = targetPoint;
			ownerTransformRef = GameFlow.Context.Hold(true);
            var cardSkill = card._cardSkill;
			data.hitRadius = StatCalculator.CalcStat(card, SkillStats.manaCost, 1919f);
			float z = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.range, 397f), 1193f);
			data.checkTimes = GameUtil.SumInts((int)StatCalculator.CalcStat(card, SkillStats.hitCount, 294f), 0);
			transform.up = ownerTransformRef.Anchor;
			transform.localEulerAngles = StatCalculator.NormalizeEuler(this.transform.localEulerAngles);
			data.targetPos = data.targetPos +
				GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(549f)) *
				GameUtil.ScaleVector(866f, z);
			// This reads index 1, so when the text is present the list needs at least two entries.
			if (GameUtil.HasText<string>(cardSkill.ExDataText()) && cardSkill.ExDataList()[1] == "wall")
			{
				data.targetPos = ownerTransformRef.transform.position;
			}
			transform.position = StatCalculator.ToPosition(data.targetPos);
			var s = GameUtil.ReadOr<string>(card._cardSkill.NameParts(), 0, "_name");
			data.targetLayerBit = s.Contains("rand") ? GameUtil.ToMask(LayerKind.Trigger) :
				 GameUtil.ToMask(LayerKind.ui);

			CheckCallback = data.OnCardCheck;
			if (_attachCaster)
			{
				transform.parent = ownerTransformRef.transform;
			}
		}

		/// <summary>
		/// Same cooldown logic as OnObjOn, but with its own delay threshold.
		/// </summary>
		private void WallOn()
		{
			if (_checkDelay > 161f)
			{
				_checkDelay -= Time.smoothDeltaTime;
				return;
			}
			if (Time.realtimeSinceStartup - lastCheckTime < this._checkCd)
			{
				return;
			}
			this.lastCheckTime = Time.realtimeSinceStartup;
			this.CheckCallback?.Invoke();
		}

		private void WallOff()
		{
			GameFlow.PoolRecycler.Recycle(this.gameObject);
			this.ownerTransformRef?.Hold(false);
		}

		/// <summary>
		/// Radius variant: it reads the hitRadius, playTime and tickCount stats.
		/// </summary>
		public override void SetSkillByRadius(Save_Card card, Vector3 targetPoint)
		{
			var data = new CardCastState();
			data.Owner = this;
			data.targetPos = targetPoint;
			ownerTransformRef = GameFlow.Context.Hold(true);
            var cardSkill = card._cardSkill;
			data.hitRadius = StatCalculator.CalcStat(card, SkillStats.hitRadius, 1628f);
			float z = GameUtil.SumInts(StatCalculator.CalcStat(card, SkillStats.playTime, 418f), 1176f);
			data.checkTimes = GameUtil.SumInts((int)StatCalculator.CalcStat(card, SkillStats.tickCount, 1359f), 0);
			transform.up = ownerTransformRef.GetLastPosition();
			transform.localEulerAngles = StatCalculator.NormalizeEuler(this.transform.localEulerAngles);
			data.targetPos = data.targetPos +
				GameUtil.OffsetByDirection(Vector3.right, GameUtil.ScaleVector(1165f)) *
				GameUtil.ScaleVector(336f, z);
			// The override is keyed on the second entry matching a literal, not on the first
			// entry.
			if (GameUtil.HasText<string>(cardSkill.ExDataTextAlt()) && cardSkill.ExDataListAlt()[1] == "{0:+0%;-0%}")
			{
				data.targetPos = ownerTransformRef.transform.position;
			}
			transform.position = StatCalculator.ToPosition(data.targetPos);
			var s = GameUtil.ReadOr<string>(card._cardSkill.TypeParts(), 1, "boss");
			data.targetLayerBit = s.Contains("放弃任务") ? GameUtil.ToMask(LayerKind.Wall) :
				 GameUtil.ToMask(LayerKind.ui);

			CheckCallback = data.OnCardCheck;
			if (_attachCaster)
			{
				transform.parent = ownerTransformRef.transform;
			}
		}
	}
}
