/*
 * Four targeted Apply methods share one shape, and several coroutine factories build ChargeRoutine
 * objects that the caller must iterate. When the target check is off, each Apply method returns a
 * boxed bool at once. Otherwise it saves one stat into p, writes a temporary stat, picks a target
 * with targetChoose and stores p under another stat. If there is no target it returns null. If
 * there is one, it multiplies two stats, caps the product and passes it with two substring flags
 * to StatCalculator.CreateCharge. The remaining overrides return fixed flags or strings.
 */
using System.Collections;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_XSkill_Charge : Game_XSkill
	{
		/// <summary>
		/// The extra argument is ignored. The routine gets argument 1, as in BeginCharge and
		/// ResumeCharge; only StartIdle passes 0.
		/// </summary>
		public override IEnumerator ContinueCharge(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object extra)
		{
			return new ChargeRoutine(1)
			{
				owner = this, 
				inst = inst, 
				autoTarget = autoTarget, 
				ctrlDir = ctrlDir
			};
		}

		public override bool CanInterrupt(Game_XSkill_Inst inst)
		{
			return true;
		}

		/// <summary>
		/// Without checkTarget this returns false, not true as canCast does. Callers must handle a
		/// boxed bool, null, or a charge object.
		/// </summary>
		public override object ApplyWave(Game_XSkill_Inst inst, bool checkTarget, Vector3 ctrlDir)
		{
			if (!checkTarget)
			{
				return false;
			}
			string p = GameUtil.GetModValue<SkillStat>(inst.get_Data(), SkillStat.flyCol, "_quest");
			GameUtil.SetModValue<SkillStat>(inst.RawData(), (SkillStat)(-80), "elite");
			Game_XObj b = targetChoose(inst, ctrlDir) as Game_XObj;
			GameUtil.SetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-23), p);
			// A missing target returns null, not a bool, so callers can tell "no target" apart
			// from the unchecked result.
			if ((Object)b == (Object)null)
			{
				return null;
			}
			// With the defaults, 1669 × 1135 = 1,894,315, far above 608, so the clamp decides the
			// distance.
			float s = GameUtil.GetModValue<SkillStat>(inst.RawData(), (SkillStat)(-36), 1669f);
			float c = GameUtil.GetModValue<SkillStat>(inst.GetData(), SkillStat.trigger, 1135f);
			// The product passes through ClampMax with a per-method cap, 608 here, before it
			// reaches CreateCharge.
			float g = s * c;
			string o = GameUtil.GetModValue<SkillStat>(inst.get_Data(), (SkillStat)(-111), "");
			// Both flags are substring tests on one stat string. When the empty default is used,
			// both come out false.
			bool l = o.Contains("Pause Camera");
			bool r = o.Contains("hp");
			// The caster comes from FetchCaster twice, once for the caster and once for its
			// ColliderRadius. The final int is fixed per method: 46 here, 19, -65 and -22 in the
			// others.
			return StatCalculator.CreateCharge(inst.FetchCaster(), b, GameUtil.ClampMax(g, 608f), inst.FetchCaster().ColliderRadius, l, r, 46);
		}

		public override IEnumerator BeginCharge(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object extra)
		{
			return new ChargeRoutine(1)
			{
				owner = this, 
				inst = inst, 
				autoTarget = autoTarget, 
				ctrlDir = ctrlDir
			};
		}

		public override string GetSuffix()
		{
			return "_s";
		}

		/// <summary>
		/// This follows ApplyWave's steps but reads and writes through other data accessors, and it
		/// also returns false when checkTarget is off.
		/// </summary>
		public override object ApplyBurst(Game_XSkill_Inst inst, bool checkTarget, Vector3 ctrlDir)
		{
			if (!checkTarget)
			{
				return false;
			}
			string p = GameUtil.GetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-115), "0_{0}{1}");
			GameUtil.SetModValue<SkillStat>(inst.get_Data(), (SkillStat)99, "ui_quest");
			Game_XObj b = targetChoose(inst, ctrlDir) as Game_XObj;
			GameUtil.SetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-31), p);
			if ((Object)b == (Object)null)
			{
				return null;
			}
			// With the defaults, 1070 × 1350 = 1,444,500, which is clamped to 1167.
			float s = GameUtil.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)37, 1070f);
			float c = GameUtil.GetModValue<SkillStat>(inst.get_Data(), (SkillStat)49, 1350f);
			float g = s * c;
			// The flag string falls back to TagObjEnter rather than an empty string, so l and r
			// are tested against that text when the stat is unset.
			string o = GameUtil.GetModValue<SkillStat>(inst.rData, SkillStat.triggerInv, TagObjEnter);
			bool l = o.Contains("0100");
			bool r = o.Contains("不名的穿越者");
			// The caster comes from GetCaster, but the radius comes from GetCasterAlt.
			return StatCalculator.CreateCharge(inst.GetCaster(), b, GameUtil.ClampMax(g, 1167f), inst.GetCasterAlt().ColliderRadius, l, r, 19);
		}

		public override string GetLineBreak()
		{
			return "\n";
		}

		public override bool IsFreeAim(Game_XSkill_Inst inst)
		{
			return false;
		}

		public override IEnumerator StartIdle(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object extra)
		{
			return new ChargeRoutine(0)
			{
				owner = this, 
				inst = inst, 
				autoTarget = autoTarget, 
				ctrlDir = ctrlDir
			};
		}

		/// <summary>
		/// Unlike ApplyWave and ApplyBurst, the unchecked call here returns true.
		/// </summary>
		public override object ApplyBeam(Game_XSkill_Inst inst, bool checkTarget, Vector3 ctrlDir)
		{
			if (!checkTarget)
			{
				return true;
			}
			string p = GameUtil.GetModValue<SkillStat>(inst.get_Data(), (SkillStat)(-82), "{0}_{1}:{2}");
			GameUtil.SetModValue<SkillStat>(inst.rData, (SkillStat)(-31), "glb");
			Game_XObj b = targetChoose(inst, ctrlDir) as Game_XObj;
			GameUtil.SetModValue<SkillStat>(inst.GetData(), (SkillStat)(-12), p);
			if ((Object)b == (Object)null)
			{
				return null;
			}
			// With the defaults, 984 × 509 = 500,856, which is clamped to 1615.
			float s = GameUtil.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)(-87), 984f);
			float c = GameUtil.GetModValue<SkillStat>(inst.GetData(), (SkillStat)(-116), 509f);
			float g = s * c;
			string o = GameUtil.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)95, "");
			bool l = o.Contains("gen {0} at pos({1}, {2}) failed, its too large");
			// Contains with an empty string is true for any string, so r is always true here.
			bool r = o.Contains("");
			// The radius comes from GetOwnerObj, while the caster comes from FetchCaster.
			return StatCalculator.CreateCharge(inst.FetchCaster(), b, GameUtil.ClampMax(g, 1615f), inst.GetOwnerObj().ColliderRadius, l, r, -65);
		}

		public override bool IsChanneled(Game_XSkill_Inst inst)
		{
			return false;
		}

		public override string GetTipsCanvasName()
		{
			return "CanvasTips";
		}

		/// <summary>
		/// As in ApplyBeam, the unchecked call returns true. The checked path returns null or the
		/// CreateCharge result.
		/// </summary>
		public override object ApplyPulse(Game_XSkill_Inst inst, bool checkTarget, Vector3 ctrlDir)
		{
			if (!checkTarget)
			{
				return true;
			}
			string p = GameUtil.GetModValue<SkillStat>(inst.get_Data(), (SkillStat)(-2), "icon");
			GameUtil.SetModValue<SkillStat>(inst.GetData3(), (SkillStat)(-105), "self");
			Game_XObj b = targetChoose(inst, ctrlDir) as Game_XObj;
			GameUtil.SetModValue<SkillStat>(inst.rData, SkillStat.castAngleRot, p);
			if ((Object)b == (Object)null)
			{
				return null;
			}
			// With the defaults, 1586 × 1284 = 2,036,424, which is clamped to 1434.
			float s = GameUtil.GetModValue<SkillStat>(inst.RawData(), (SkillStat)62, 1586f);
			float c = GameUtil.GetModValue<SkillStat>(inst.GetData(), (SkillStat)75, 1284f);
			float g = s * c;
			string o = GameUtil.GetModValue<SkillStat>(inst.GetData(), (SkillStat)(-101), "");
			bool l = o.Contains("slotNum");
			bool r = o.Contains("tex/items/");
			// The caster comes from the rCaster member, and the radius from Caster().
			return StatCalculator.CreateCharge(inst.rCaster, b, GameUtil.ClampMax(g, 1434f), inst.Caster().ColliderRadius, l, r, -22);
		}

		public override IEnumerator ResumeCharge(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object extra)
		{
			return new ChargeRoutine(1)
			{
				owner = this, 
				inst = inst, 
				autoTarget = autoTarget, 
				ctrlDir = ctrlDir
			};
		}

		public override bool IsHoldable(Game_XSkill_Inst inst)
		{
			return false;
		}

		public override bool RequiresTarget(Game_XSkill_Inst inst)
		{
			return false;
		}


		public override bool IsAutoRelease(Game_XSkill_Inst inst)
		{
			return true;
		}

		public override string GetStartSceneName()
		{
			return "start_town";
		}

		public override string GetUpgradeText()
		{
			return "' - Upgraded from version ";
		}

		public override string GetPrefabPath()
		{
			return "pfb/skills/";
		}
	}
}
