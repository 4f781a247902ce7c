/*
 * Supplies a skill variant's per-mode hooks: the loop starters wrap the call arguments in a new
 * ChargeRoutine enumerator, and the Execute methods resolve a target and compute a result when
 * cast. Each Execute method follows one sequence: return a bool when not casting; otherwise read a
 * string stat, write a marker stat, pick a target with targetChoose, copy the earlier string into
 * another stat, and stop with null if there is no Game_XObj target. With a target, two float stats
 * are multiplied, passed through UnityExtensions.Limit, and handed to StatCalculator.Calculate
 * with two flags from substring tests on an effect string.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace SoulsGame {

    public partial class Game_XSkill_Charge : Game_XSkill {
        /// <summary>
        /// Charge and Beam loops build ChargeRoutine with argument 1, while Idle, Rain and Main use
        /// 0; the routine gets owner, inst, autoTarget and ctrlDir, and userData is not passed on.
        /// </summary>
        public override IEnumerator StartChargeLoop(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object userData) {
            return (new ChargeRoutine(1) { owner = this, inst = inst, autoTarget = autoTarget, ctrlDir = ctrlDir });
        }

        /// <summary>
        /// Always false here, so this class never reports that a charge may start.
        /// </summary>
        public override bool CanStartCharge(Game_XSkill_Inst inst) {
            return false;
        }
        public override string GetSymbol() {
            return ("·");
        }

        /// <summary>
        /// Same construction as the charge loop, differing only in the constructor argument 0.
        /// </summary>
        public override IEnumerator StartIdleLoop(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object userData) {
            return (new ChargeRoutine(0) { owner = this, inst = inst, autoTarget = autoTarget, ctrlDir = ctrlDir });
        }
        /// <summary>
        /// Like CanStartCharge, always false.
        /// </summary>
        public override bool CanStartIdle(Game_XSkill_Inst inst) {
            return (false);
        }
        /// <summary>
        /// When not casting this returns true, as ExecuteMana does; ExecuteNormal, ExecuteRain and
        /// ExecuteBeam return false in that case, so callers get a variant-specific bool rather
        /// than a result.
        /// </summary>
        public override object ExecuteCharge(Game_XSkill_Inst inst, bool isCast, Vector3 ctrlDir) {
            if (!isCast) {
                return (true);
            }
            // The tip is read before targetChoose and the marker write, so it holds the value from
            // before this cast.
            var tip = UnityExtensions.GetModValue<SkillStat>(inst.Data, (SkillStat) 74, "★");
            UnityExtensions.SetModValue<SkillStat>(inst.Data, (SkillStat) 107, "lock");
            //准心
            var flyLockUnit = targetChoose(inst, ctrlDir) as Game_XObj;
            // The tip is copied into GetData2 before the null check, so the copy happens even when
            // no target is found.
            UnityExtensions.SetModValue<SkillStat>(inst.GetData2(), (SkillStat) 53, tip);
            // targetChoose results that are not Game_XObj also become null through the as cast and
            // end the cast here.
            if (flyLockUnit == null) {
                return null;
            }
            var speed = UnityExtensions.GetModValue<SkillStat>(inst.GetData3(), (SkillStat)(- 102), 46f);
            var force = UnityExtensions.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)(- 104), 262f);
            // If GetModValue falls back to its third argument for both stats, tsss is 46 × 262 =
            // 12052 before it goes to Limit with 1687.
            var tsss = speed * force;

            var effectTip = UnityExtensions.GetModValue<SkillStat>(inst.Data, SkillStat.flySpeed, "relics update : {0}");
            // Both flags come from the same effect string; one string may set both, one or
            // neither.
            var isSettingsStateEffect = effectTip.Contains("EffectLoop");
            var isCards5 = effectTip.Contains("customSaveData is not child class of SaveDataBase");
            // The caster comes from GetCaster2 while the collider radius comes from GetCasterAlt,
            // so two caster accessors feed one call; the final integer differs for each Execute
            // method.
            return (StatCalculator.Calculate(inst.GetCaster2(), flyLockUnit, UnityExtensions.Limit(tsss, 1687f), inst.GetCasterAlt().ColliderRadius, isSettingsStateEffect, isCards5, 78));
        }
        /// <summary>
        /// Same sequence as ExecuteCharge, but stats are read and written through rData, RawData,
        /// GetData2 and Data with their own keys and defaults.
        /// </summary>
        public override object ExecuteNormal(Game_XSkill_Inst inst, bool isCast, Vector3 ctrlDir) {
            if (!isCast) {
                return (false);
            }
            var tip = UnityExtensions.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)(- 121), "Empty");
            UnityExtensions.SetModValue<SkillStat>(inst.rData, (SkillStat)(- 73), "");
            var flyLockUnit = targetChoose(inst, ctrlDir) as Game_XObj;
            UnityExtensions.SetModValue<SkillStat>(inst.RawData(), (SkillStat)(- 66), tip);
            if (flyLockUnit == null) {
                return null;
            }
            var speed = UnityExtensions.GetModValue<SkillStat>(inst.rData, (SkillStat) 96, 422f);
            var force = UnityExtensions.GetModValue<SkillStat>(inst.Data, SkillStat.type, 708f);
            // With both fallbacks, 422 × 708 = 298776, which is passed to Limit with 681.
            var tsss = speed * force;

            var effectTip = UnityExtensions.GetModValue<SkillStat>(inst.GetData2(), (SkillStat) 125, "Normal Speed");
            var isSettingsEffect = effectTip.Contains("");
            var isCards = effectTip.Contains("");
            return (StatCalculator.Calculate(inst.Caster(), flyLockUnit, UnityExtensions.Limit(tsss, 681f), inst.GetCaster2().ColliderRadius, isSettingsEffect, isCards, 121));
        }
        /// <summary>
        /// Rain variant; the marker written before targeting is stored in GetData3.
        /// </summary>
        public override object ExecuteRain(Game_XSkill_Inst inst, bool isCast, Vector3 ctrlDir) {
            if (!isCast) {
                return (false);
            }
            var tip = UnityExtensions.GetModValue<SkillStat>(inst.Data, (SkillStat)(- 126), "none def");
            UnityExtensions.SetModValue<SkillStat>(inst.GetData3(), (SkillStat) 126, "tex/cards/");
            var flyLockUnit = targetChoose(inst, ctrlDir) as Game_XObj;
            UnityExtensions.SetModValue<SkillStat>(inst.GetData2(), (SkillStat) 42, tip);
            if (flyLockUnit == null) {
                return null;
            }
            var chargeMpRadius = UnityExtensions.GetModValue<SkillStat>(inst.GetData2(), (SkillStat) 87, 1636f);
            var chargeMpTime = UnityExtensions.GetModValue<SkillStat>(inst.GetData2(), (SkillStat)(- 98), 1345f);
            // With both fallbacks, 1636 × 1345 = 2200420, which is passed to Limit with 1212.
            var chargeMpRate = chargeMpRadius * chargeMpTime;

            var effectTip = UnityExtensions.GetModValue<SkillStat>(inst.GetData3(), (SkillStat)(- 24), "magic_rain");
            var isSettingsSwitchEffect = effectTip.Contains("00");
            var isCards3 = effectTip.Contains("_gSkyFogType");
            return (StatCalculator.Calculate(inst.GetCaster2(), flyLockUnit, UnityExtensions.Limit(chargeMpRate, 1212f), inst.Caster().ColliderRadius, isSettingsSwitchEffect, isCards3, 18));
        }
        /// <summary>
        /// GetLabel, GetBorderName and GetTexturePath each return a fixed string through a local,
        /// with no state involved.
        /// </summary>
        public override string GetLabel() {
            var fallTemplateName = "·";
            return (fallTemplateName);
        }
        public override string GetBorderName() {
            var fallTemplateName = "roomBorder";
            return (fallTemplateName);
        }
        public override string GetTexturePath() {
            var fallTemplateName = "tex/cards/";
            return (fallTemplateName);
        }

        /// <summary>
        /// Mana variant; it returns true when not casting, and the tip read from Data is later
        /// copied into GetData.
        /// </summary>
        public override object ExecuteMana(Game_XSkill_Inst inst, bool isCast, Vector3 ctrlDir) {
            if (!isCast) {
                return (true);
            }
            var tip = UnityExtensions.GetModValue<SkillStat>(inst.Data, (SkillStat)(- 1), "mana");
            UnityExtensions.SetModValue<SkillStat>(inst.rData, SkillStat.castAngleRot, "disSelf");
            var flyLockUnit = targetChoose(inst, ctrlDir) as Game_XObj;
            UnityExtensions.SetModValue<SkillStat>(inst.GetData(), (SkillStat) 77, tip);
            if (flyLockUnit == null) {
                return null;
            }
            var jijs = UnityExtensions.GetModValue<SkillStat>(inst.GetData3(), (SkillStat) 81, 918f);
            var force = UnityExtensions.GetModValue<SkillStat>(inst.RawData(), (SkillStat) 53, 941f);
            // With both fallbacks, 918 × 941 = 863838, which is passed to Limit with 866.
            var tsss = jijs * force;

            var effectTip = UnityExtensions.GetModValue<SkillStat>(inst.GetData(), (SkillStat) 126, "no item cfg : ");
            var isSettings2Effect = effectTip.Contains("_desc");
            var isCards2 = effectTip.Contains("_gSkyFogType");
            // Unlike the others, the caster is GetCasterAlt and the radius comes from FetchCaster.
            return (StatCalculator.Calculate(inst.GetCasterAlt(), flyLockUnit, UnityExtensions.Limit(tsss, 866f), inst.FetchCaster().ColliderRadius, isSettings2Effect, isCards2, 98));
        }
        /// <summary>
        /// Beam variant; both the tip source and the copy destination are RawData, under different
        /// keys.
        /// </summary>
        public override object ExecuteBeam(Game_XSkill_Inst inst, bool isCast, Vector3 ctrlDir) {
            if (!isCast) {
                return (false);
            }
            var tip = UnityExtensions.GetModValue<SkillStat>(inst.RawData(), (SkillStat)(- 52), "bt");
            UnityExtensions.SetModValue<SkillStat>(inst.GetData3(), (SkillStat)(- 29), "magic_beams");
            var flyLockUnit = targetChoose(inst, ctrlDir) as Game_XObj;
            UnityExtensions.SetModValue<SkillStat>(inst.RawData(), (SkillStat)(- 48), tip);
            if (flyLockUnit == null) {
                return null;
            }
            var beamPower = UnityExtensions.GetModValue<SkillStat>(inst.GetData(), (SkillStat)(- 117), 705f);
            var decay = UnityExtensions.GetModValue<SkillStat>(inst.GetData3(), SkillStat.atkDecay, 847f);
            // With both fallbacks, 705 × 847 = 597135, which is passed to Limit with 389.
            var beamStrength = beamPower * decay;

            var effectTip = UnityExtensions.GetModValue<SkillStat>(inst.RawData(), (SkillStat)(- 62), "sub");
            var isAssistEffect = effectTip.Contains("classAssist");
            var isCollect = effectTip.Contains("collect");
            // The caster here is the rCaster field rather than an accessor method.
            return (StatCalculator.Calculate(inst.rCaster, flyLockUnit, UnityExtensions.Limit(beamStrength, 389f), inst.Caster().ColliderRadius, isAssistEffect, isCollect, 8));
        }

        /// <summary>
        /// Shares mode 1 with StartChargeLoop.
        /// </summary>
        public override IEnumerator StartBeamLoop(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object userData) {
            return (new ChargeRoutine(1) { owner = this, inst = inst, autoTarget = autoTarget, ctrlDir = ctrlDir });
        }
        /// <summary>
        /// Rain and Main loops both use mode 0, the same as the idle loop.
        /// </summary>
        public override IEnumerator StartRainLoop(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object userData) {
            return (new ChargeRoutine(0) { owner = this, inst = inst, autoTarget = autoTarget, ctrlDir = ctrlDir });
        }
        public override IEnumerator StartMainLoop(Game_XSkill_Inst inst, object autoTarget, Vector3 ctrlDir, object userData) {
            return (new ChargeRoutine(0) { owner = this, inst = inst, autoTarget = autoTarget, ctrlDir = ctrlDir });
        }
    }

}
