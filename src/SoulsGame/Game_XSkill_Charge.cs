/*
 * A charge-type skill that overrides its base skill with fixed string keys, fixed yes/no answers,
 * four target-resolution methods and seven coroutine factories. Each Resolve method returns a bare
 * boolean when no target search is asked for. Otherwise it reads one stat, writes a marker into
 * the instance data, runs targetChoose, writes the earlier-read value under another stat, and
 * returns null if no Game_XObj came back. With a target, it multiplies two stats, scales the
 * product, tests two substrings of a configuration string, and hands everything to
 * StatCalculator.CastHitBuff. The BeginCharge methods each build a new ChargeRoutine and differ
 * only in the 0 or 1 passed to its constructor.
 */
using System.Collections;
using UnityEngine;


namespace SoulsGame{
    public partial class Game_XSkill_Charge : Game_XSkill {

		public override string UvOffsetSuffix () {
			return "_UvOff";
		}

		public override string FormatPattern () {
			// Joins two format arguments with nothing between them.
			return "{0}{1}";
		}

		public override string SameTypeKey () {
			return "isSameType";
		}

		/// <summary>
		/// When _findTarget is false this returns true at once, and no instance data is read or
		/// written.
		/// </summary>
		public override object ResolveCastHit (Game_XSkill_Inst inst, bool _findTarget, Vector3 atkRotYData) { 
			if(!_findTarget){
				return true;
			}   
			string machine = GameUtil.GetModValue<SkillStat>(inst.GetData3(), (SkillStat)49, "btnRemove");
			// This marker is written before targetChoose runs, and the value read just above is
			// written at the next SetModValue after the search, so that write happens whether or
			// not a target is found.
			GameUtil.SetModValue<SkillStat>(inst.RawData(), (SkillStat)70, "cast");
			Game_XObj obj1 = this.targetChoose (inst, atkRotYData) as Game_XObj;

			GameUtil.SetModValue<SkillStat>(inst.get_Data(), SkillStat.castAngleRot, machine);
			if(obj1 == null){
				// Returning null on no target lets callers tell "searched, nothing found" apart
				// from the boolean returned when no search was done.
				return null;
			}
			// If both reads fall back to their defaults, num3 is 107 × 1543 = 165101, which
			// GameUtil.ScaleValue then combines with 637.
			float num1 = GameUtil.GetModValue<SkillStat>(inst.GetData3(), SkillStat.playTime, 107f);
			float num2 = GameUtil.GetModValue<SkillStat>(inst.get_Data(), (SkillStat)(-67), 1543f);
			float num3 = num1 * num2;   
			string configuration = GameUtil.GetModValue<SkillStat>(inst.rData, (SkillStat)90, "cfg file error");
			// Both flags are plain substring tests, so any configuration text containing these
			// sequences sets them.
			bool num1000 = configuration.Contains("ui_nodeGate");
			bool num2000 = configuration.Contains("tex/fx/");
			// The hit size comes from the caster's ColliderRadius, and the last argument is the
			// fixed value 64.
			return StatCalculator.CastHitBuff (inst.GetCasterOwner(), obj1, GameUtil.ScaleValue(num3, 637f),
				inst.get_Caster().ColliderRadius, num1000, num2000, 64);

		}

		/// <summary>
		/// Fixed answers that ignore inst: this override and the flag overrides below return the
		/// same constant on every call.
		/// </summary>
		public override bool IsChannelBlocked(Game_XSkill_Inst inst){
			return false;
		}

		public override string QuestFailDeadKey () {
			return "ui_questFail_dead";
		}

		public override bool ShouldRelease(Game_XSkill_Inst inst){
			return true;
		}

		public override bool CanChainNext(Game_XSkill_Inst inst){
			return false;
		}

		public override bool IsHoldingCharge(Game_XSkill_Inst inst){
			return false;
		}

		/// <summary>
		/// Returns an empty string, as EmptyAltTag does.
		/// </summary>
		public override string EmptyKey () {
			return "";
		}

		public override string BlockTag () {
			return "block";
		}

		public override string PrefabFxPath () {
			return "pfb/fx/";
		}

		public override string OutOfBoundsMessage () {
			return "超出边界";
		}

		/// <summary>
		/// Same shape as ResolveCastHit, with different stat slots, defaults and scale. When
		/// _findTarget is false it returns true.
		/// </summary>
		public override object ResolveItemPickup (Game_XSkill_Inst inst, bool _findTarget, Vector3 atkRotYData) { 
			if (!_findTarget) {
				return true;
			}
			string machine = GameUtil.GetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-99), "getItem");
			GameUtil.SetModValue<SkillStat>(inst.rData, (SkillStat)(-25), "==");
			Game_XObj obj1 = this.targetChoose (inst, atkRotYData) as Game_XObj; 
			GameUtil.SetModValue<SkillStat>(inst.GetData2(), (SkillStat)(-117), machine);
			if (obj1 == null) {
				return null;
			}
			float num1 = GameUtil.GetModValue<SkillStat>(inst.get_Data(), (SkillStat)73, 432f);
			float num2 = GameUtil.GetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-59), 431f);
			// With both defaults, 432 × 431 = 186192 before scaling by 1203.
			float num3 = num1 * num2;

			string configuration = GameUtil.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)(-24), "==");

			bool num1000 = configuration.Contains("Missile");
			bool num2000 = configuration.Contains("tk2dSpriteFromTexture - ");

			// Passes the caster unit rather than the caster owner, and uses the fixed value -61.
			return StatCalculator.CastHitBuff (inst.GetCasterUnit(), obj1, GameUtil.ScaleValue(num3, 1203f), inst.rCaster.ColliderRadius, num1000, num2000, -61);
		}

		public override string EmptyAltTag () {
			return "";
		}

		/// <summary>
		/// Each call returns a fresh enumerator, so separate runs share no iteration state. The
		/// costs argument is not passed on. The idle, charged, stance and released variants all use
		/// 0.
		/// </summary>
		public override IEnumerator BeginChargeFromIdle(Game_XSkill_Inst inst, object _uu_castAnimObj3, Vector3 atkRotYData, object costs){
			return new Game_XSkill_Charge.ChargeRoutine (0) {
																																owner = this,
																																inst = inst,
																																autoTarget = _uu_castAnimObj3,
																																ctrlDir = atkRotYData,
			};
		}

		public override bool IsChargeEnabled(Game_XSkill_Inst inst){
			return true;
		}

		public override string TnTag () {
			return "tn";
		}

		/// <summary>
		/// Unlike ResolveCastHit and ResolveItemPickup, this returns false rather than true when
		/// _findTarget is false.
		/// </summary>
		public override object ResolveDayStrike (Game_XSkill_Inst inst, bool _findTarget, Vector3 atkRotYData) {
			if (!_findTarget) {
				return false;
			}
			string machine = GameUtil.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)(-27), "notBlankPos");
			GameUtil.SetModValue<SkillStat>(inst.GetData(), SkillStat.atkTimes, "ui_questHint_killAny");
			Game_XObj obj1 = this.targetChoose (inst, atkRotYData) as Game_XObj; 
			GameUtil.SetModValue<SkillStat>(inst.GetData2(), (SkillStat)(-117), machine);
			if (obj1 == null) {
				return null;
			}
			float num1 = GameUtil.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)75, 284f);
			float num2 = GameUtil.GetModValue<SkillStat>(inst.GetData(), SkillStat.atkMin, 966f);
			// With both defaults, 284 × 966 = 274344 before scaling by 427.
			float num3 = num1 * num2;
			string configuration = GameUtil.GetModValue<SkillStat>(inst.RawData(), (SkillStat)(-77), "isDay");
			bool num1000 = configuration.Contains("tn"); 

			bool num2000 = configuration.Contains("工坊不收购物品");

			// The target value comes from FetchCaster and the radius from GetCaster2. The last
			// argument is 32.
			return StatCalculator.CastHitBuff (inst.FetchCaster(), obj1, GameUtil.ScaleValue(num3, 427f), inst.GetCaster2().ColliderRadius, num1000, num2000, 32);
		}

		public override IEnumerator BeginChargeFromCharged(Game_XSkill_Inst inst, object _uu_castAnimObj3, Vector3 atkRotYData, object costs){
			return new Game_XSkill_Charge.ChargeRoutine (0) {
																																owner = this,
																																inst = inst,
																																autoTarget = _uu_castAnimObj3,
																																ctrlDir = atkRotYData,
			};
		}


		public override string AnyTag () {
			return "any";
		}

		public override IEnumerator BeginChargeFromDrag(Game_XSkill_Inst inst, object _uu_castAnimObj3, Vector3 atkRotYData, object costs){
			// The drag, held and cancelled variants pass 1 to ChargeRoutine instead of 0. Apart
			// from that they are identical to the other factories.
			return new Game_XSkill_Charge.ChargeRoutine (1) {
																																owner = this,
																																inst = inst,
																																autoTarget = _uu_castAnimObj3,
																																ctrlDir = atkRotYData,
			};
		}

		/// <summary>
		/// Returns false when no target search is requested, and null when a search finds nothing.
		/// </summary>
		public override object ResolveDodge (Game_XSkill_Inst inst, bool _findTarget, Vector3 atkRotYData) {	
			if (!_findTarget) {
				return false;
			}
			// The value read here is written after targetChoose under a different stat in a
			// different data set.
			string machine = GameUtil.GetModValue<SkillStat>(inst.RawData(), (SkillStat)109, "闪避"); 
			GameUtil.SetModValue<SkillStat>(inst.get_Data(), (SkillStat)43, "");
			Game_XObj obj1 = this.targetChoose (inst, atkRotYData) as Game_XObj;	
			GameUtil.SetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-7), machine); 
			if (obj1 == null) {
				return null;
			}
			float num1 = GameUtil.GetModValue<SkillStat>(inst.get_Data(), (SkillStat)61, 1693f);
			float num2 = GameUtil.GetModValue<SkillStat>(inst.rData, SkillStat.atkDecay, 953f);
			// With both defaults, 1693 × 953 = 1613429 before scaling by 437.
			float num3 = num1 * num2; 

			string configuration = GameUtil.GetModValue<SkillStat>(inst.get_Data(), SkillStat.hitRadius, "atk");
			bool num1000 = configuration.Contains("ui_hintClick");
			bool num2000 = configuration.Contains("lv2");

			// The radius here comes from the caster owner, while the first argument is the caster
			// unit. The last argument is -45.
			return StatCalculator.CastHitBuff (inst.GetCasterUnit(), obj1, GameUtil.ScaleValue(num3, 437f), inst.GetCasterOwner().ColliderRadius, num1000, num2000, -45);
		}

		public override string Tk2dPrefix () {
			return "tk2d/tk2d_";
		}

		public override IEnumerator BeginChargeFromStance(Game_XSkill_Inst inst, object _uu_castAnimObj3, Vector3 atkRotYData, object costs){
			return new Game_XSkill_Charge.ChargeRoutine (0) {
																																owner = this,
																																inst = inst,
																																autoTarget = _uu_castAnimObj3,
																																ctrlDir = atkRotYData,
			};
		}

		public override string TeamCountKey () {
			return "team0Count";
		}

		public override IEnumerator BeginChargeHeld(Game_XSkill_Inst inst, object _uu_castAnimObj3, Vector3 atkRotYData, object costs){
			return new Game_XSkill_Charge.ChargeRoutine (1) {
																										owner = this,
																										inst = inst,
																										autoTarget = _uu_castAnimObj3,
																										ctrlDir = atkRotYData,
			};
		}

		public override string SceneSelectKey () {
			return "CanvasSceneSelect";
		}

		public override IEnumerator BeginChargeReleased(Game_XSkill_Inst inst, object _uu_castAnimObj3, Vector3 atkRotYData, object costs){
			return new Game_XSkill_Charge.ChargeRoutine (0) {
																																owner = this,
																																inst = inst, 
																																autoTarget = _uu_castAnimObj3,
																																ctrlDir = atkRotYData,
			};
		}

		/// <summary>
		/// Adds nothing beyond the base constructor.
		/// </summary>
		public Game_XSkill_Charge () : 
				base () {
		}

		public override bool IsCastingLocked (Game_XSkill_Inst inst) {
			return false;
		}

		public override bool AllowsMovement (Game_XSkill_Inst inst) {
			return true;
		}

		/// <summary>
		/// Returns a new ChargeRoutine(1) carrying this skill, inst, the auto-target object and the
		/// direction vector. costs is ignored, as in the other factories.
		/// </summary>
		public override System.Collections.IEnumerator BeginChargeCancelled (Game_XSkill_Inst inst, object _uu_castAnimObj3, Vector3 atkRotYData, object costs) {
			return new Game_XSkill_Charge.ChargeRoutine (1) {
																																owner = this, 
																																inst = inst, 
																																autoTarget = _uu_castAnimObj3,
																																ctrlDir = atkRotYData,
			};
		}
	}
}
