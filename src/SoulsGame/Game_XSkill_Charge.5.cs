/*
 * Supplies a charge-style skill with five effect appliers, four coroutine factories, and several
 * constant keys and folders. Each Apply method follows one sequence. It returns a bool when
 * inactive, then copies a string stat between the instance's data sets around a call to
 * targetChoose, and returns null if no Game_XObj is chosen. Otherwise it multiplies two float
 * stats, passes the product through GameUtil.LimitValue and hands it to StatCalculator.Calculate
 * with two flags taken from a tag string. The routine factories only build a ChargeRoutine bound
 * to this skill and the given instance, target and direction.
 */
using System.Collections;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_XSkill_Charge : Game_XSkill
	{
		/// <summary>
		/// Inactive calls return false here, while ApplyBlock, ApplyDrain and ApplyRandom return
		/// true, so callers receive a bool, null or whatever StatCalculator.Calculate yields.
		/// </summary>
		public override object ApplyCharge(Game_XSkill_Inst inst, bool active, Vector3 ctrlDir)
		{
			if (!active)
			{
				return false;
			}
			// The string is read before any write, so the value copied into the later slot is the
			// one present on entry.
			string modText = GameUtil.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)(-65), "——");
			GameUtil.SetModValue<SkillStat>(inst.GetData3(), SkillStat.atkX, "soulPurple");
			// The as cast yields null both when nothing is chosen and when the choice is not a
			// Game_XObj; either way the method returns null below.
			Game_XObj target = targetChoose(inst, ctrlDir) as Game_XObj;
			// This write comes before the null check, so the data sets change even when no target
			// is found.
			GameUtil.SetModValue<SkillStat>(inst.get_Data(), (SkillStat)69, modText);
			if (target == null)
			{
				return null;
			}
			// Taking the passed defaults 735 and 312, power would be 735 * 312 = 229320 before
			// GameUtil.LimitValue is applied with 51.
			float baseValue = GameUtil.GetModValue<SkillStat>(inst.get_Data(), (SkillStat)(-121), 735f);
			float factor = GameUtil.GetModValue<SkillStat>(inst.RawData(), (SkillStat)(-35), 312f);
			float power = baseValue * factor;
			string tagText = GameUtil.GetModValue<SkillStat>(inst.rData, (SkillStat)(-114), "\n\n");
			// The two Contains results become the boolean arguments of StatCalculator.Calculate.
			bool first = tagText.Contains("_gSkyFogSpd");
			bool second = tagText.Contains("");
			// The final integer argument differs per method (-10 here, 14, -53, 11 and -128 in the
			// others), and the radius comes from the caster's collider.
			return StatCalculator.Calculate(inst.GetCasterObj(), target, GameUtil.LimitValue(power, 51f), inst.get_Caster().ColliderRadius, first, second, -10);
		}

		/// <summary>
		/// Each call builds a fresh ChargeRoutine, so separate casts do not share iterator state;
		/// extra is not passed on.
		/// </summary>
		public override IEnumerator CreateChargeRoutine(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object extra)
		{
			return new Game_XSkill_Charge.ChargeRoutine(0){owner = this, inst = inst, autoTarget = autoTarget, ctrlDir = ctrlDir};
		}

		public override string GetSkillId()
		{
			return "1";
		}


		/// <summary>
		/// Same sequence as ApplyCharge but returns true when inactive; with its defaults, 759 *
		/// 1921 = 1458039 goes to GameUtil.LimitValue with 1471.
		/// </summary>
		public override object ApplyBlock(Game_XSkill_Inst inst, bool active, Vector3 ctrlDir)
		{
			if (!active)
			{
				return true;
			}
			string modText = GameUtil.GetModValue<SkillStat>(inst.GetData(), (SkillStat)(-110), "cmdFalse");
			GameUtil.SetModValue<SkillStat>(inst.rData, (SkillStat)85, "block");
			Game_XObj target = targetChoose(inst, ctrlDir) as Game_XObj;
			GameUtil.SetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-42), modText);
			if (target == null)
			{
				return null;
			}
			float baseValue = GameUtil.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)(-27), 759f);
			float factor = GameUtil.GetModValue<SkillStat>(inst.get_Data(), (SkillStat)(-69), 1921f);
			float power = baseValue * factor;
			string tagText = GameUtil.GetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-16), "supply");
			bool first = tagText.Contains("ui_nodeEvent");
			bool second = tagText.Contains("");
			return StatCalculator.Calculate(inst.rCaster, target, GameUtil.LimitValue(power, 1471f), inst.FetchCaster().ColliderRadius, first, second, 14);
		}

		public override string GetAttackStat()
		{
			return "allAtkBase";
		}

		public override string GetFailKey()
		{
			return "_campSkillFail";
		}

		/// <summary>
		/// Same sequence, returning false when inactive; its defaults give 1788 * 44 = 78672,
		/// limited with 962.
		/// </summary>
		public override object ApplyStrike(Game_XSkill_Inst inst, bool active, Vector3 ctrlDir)
		{
			if (!active)
			{
				return false;
			}
			string modText = GameUtil.GetModValue<SkillStat>(inst.RawData(), (SkillStat)(-5), "");
			GameUtil.SetModValue<SkillStat>(inst.rData, (SkillStat)(-28), "', please remove and try again.");
			Game_XObj target = targetChoose(inst, ctrlDir) as Game_XObj;
			GameUtil.SetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-82), modText);
			if (target == null)
			{
				return null;
			}
			float baseValue = GameUtil.GetModValue<SkillStat>(inst.GetData(), SkillStat.atkX, 1788f);
			float factor = GameUtil.GetModValue<SkillStat>(inst.rData, (SkillStat)(-21), 44f);
			float power = baseValue * factor;
			string tagText = GameUtil.GetModValue<SkillStat>(inst.rData, (SkillStat)(-58), "{0},{1}");
			bool first = tagText.Contains(" of ");
			bool second = tagText.Contains("block");
			return StatCalculator.Calculate(inst.rCaster, target, GameUtil.LimitValue(power, 962f), inst.GetSourceObj().ColliderRadius, first, second, -53);
		}

		public override string GetAudioFolder()
		{
			return "audio/snd/";
		}

		public override string GetTextureFolder()
		{
			return "tex/cards/";
		}

		/// <summary>
		/// Builds the same routine as CreateChargeRoutine, passing 0, while the second and third
		/// factories pass 1.
		/// </summary>
		public override IEnumerator CreateFirstRoutine(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object extra)
		{
			return new Game_XSkill_Charge.ChargeRoutine(0){owner = this, inst = inst, autoTarget = autoTarget, ctrlDir = ctrlDir};
		}

		public override IEnumerator CreateSecondRoutine(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object extra)
		{
			return new Game_XSkill_Charge.ChargeRoutine(1){owner = this, inst = inst, autoTarget = autoTarget, ctrlDir = ctrlDir};
		}

		public override string GetTargetMode()
		{
			return "self";
		}

		/// <summary>
		/// Returns true for every instance; inst is not read.
		/// </summary>
		public override bool IsInstant(Game_XSkill_Inst inst)
		{
			return true;
		}

		public override IEnumerator CreateThirdRoutine(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object extra)
		{
			return new Game_XSkill_Charge.ChargeRoutine(1){owner = this, inst = inst, autoTarget = autoTarget, ctrlDir = ctrlDir};
		}

		/// <summary>
		/// Returns true when inactive; its defaults give 326 * 668 = 217768, limited with 766, and
		/// the caster object comes from GetSourceObj rather than rCaster.
		/// </summary>
		public override object ApplyDrain(Game_XSkill_Inst inst, bool active, Vector3 ctrlDir)
		{
			if (!active)
			{
				return true;
			}
			string modText = GameUtil.GetModValue<SkillStat>(inst.RawData(), (SkillStat)82, " dungeon");
			GameUtil.SetModValue<SkillStat>(inst.GetData2(), (SkillStat)(-80), "");
			Game_XObj target = targetChoose(inst, ctrlDir) as Game_XObj;
			GameUtil.SetModValue<SkillStat>(inst.rData, SkillStat.hitPower, modText);
			if (target == null)
			{
				return null;
			}
			float baseValue = GameUtil.GetModValue<SkillStat>(inst.GetData2(), SkillStat.drainHp, 326f);
			float factor = GameUtil.GetModValue<SkillStat>(inst.rData, (SkillStat)(-65), 668f);
			float power = baseValue * factor;
			string tagText = GameUtil.GetModValue<SkillStat>(inst.GetData(), (SkillStat)120, "1110");
			bool first = tagText.Contains("forest");
			bool second = tagText.Contains("DebugConsole");
			return StatCalculator.Calculate(inst.GetSourceObj(), target, GameUtil.LimitValue(power, 766f), inst.GetCasterAlt().ColliderRadius, first, second, 11);
		}

		/// <summary>
		/// Returns true when inactive; its defaults give 659 * 1220 = 803980, limited with 842, and
		/// the caster argument comes from GetCaster2.
		/// </summary>
		public override object ApplyRandom(Game_XSkill_Inst inst, bool active, Vector3 ctrlDir)
		{
			if (!active)
			{
				return true;
			}
			string modText = GameUtil.GetModValue<SkillStat>(inst.get_Data(), (SkillStat)(-67), "/playerData");
			GameUtil.SetModValue<SkillStat>(inst.GetData(), (SkillStat)38, "{0}{1}");
			Game_XObj target = targetChoose(inst, ctrlDir) as Game_XObj;
			GameUtil.SetModValue<SkillStat>(inst.get_Data(), (SkillStat)(-2), modText);
			if (target == null)
			{
				return null;
			}
			float baseValue = GameUtil.GetModValue<SkillStat>(inst.rData, (SkillStat)38, 659f);
			float factor = GameUtil.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)(-43), 1220f);
			float power = baseValue * factor;
			string tagText = GameUtil.GetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-114), " rand");
			bool first = tagText.Contains("title");
			bool second = tagText.Contains("none");
			return StatCalculator.Calculate(inst.GetCaster2(), target, GameUtil.LimitValue(power, 842f), inst.Caster().ColliderRadius, first, second, -128);
		}

		/// <summary>
		/// Like the other string getters, returns a fixed key independent of any instance.
		/// </summary>
		public override string GetGuideKey()
		{
			return "guide_1";
		}
	}
}
