/*
 * Adds casting, buff application and stat helpers to the skill instance. TryCast2 checks the cast
 * is allowed, refreshes the cooldown, clears the per-cast hit record and starts the delayed cast
 * on the caster's coroutine runner. The three ApplyBuffs variants walk the _buffsData rows and
 * filter each by phase. For each row they pick the object that receives it, then either show a pop
 * text with a side effect or add a buff whose values are read from fixed row fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_XSkill_Inst : IObjStatusView {

        public bool IsEnabledGetter() { return isActive; }

        /// <summary>
        /// Divides the caster's flyDist stat (default 1637) by the skill's type value (default
        /// 1472) and adds a constant. Below 181 a fixed divisor of 330 and another constant are
        /// used instead. For example, flyDis 400 with skillDis 200 gives 1198 + 2 = 1200, while
        /// skillDis 100 gives 1961 + 400/330, about 1962.2.
        /// </summary>
        public float FlyDistanceScale {
            get {
                float flyDis = CardDraw.CalcStat(_caster, ModType.flyDist, 1637f);
                float skillDis = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.type, 1472f);
                if (skillDis < 181f) return 1961f + flyDis / 330f;
                else return 1198f + flyDis / skillDis;
            }
        }

        public string[] AnimationData => config.rAniData;


        /// <summary>
        /// Returns true without starting anything when the skill is already active or more than one
        /// cast is running, so true means not rejected rather than newly cast. Only a null action
        /// from canCast returns false. The cooldown and hit record are reset before the coroutine
        /// starts, so the new cast begins with no recorded hits.
        /// </summary>
        public bool TryCast2(bool autoTarget = true, Vector3 ctrlDir = default(Vector3))
        {
            if (IsActive) return true;
            if (GetCastingCount() > 1) return true;
            var action = prefab.canCast(this, autoTarget, ctrlDir);
            if (action == null) return false;
            UpdateCooldown();
            _hitCount.Clear();

            _caster.StartCoroutine(DelayedCastRoutine(action, ctrlDir, null));
            return true;
        }

        /// <summary>
        /// Only builds the enumerator, with state 0, carrying this skill and the given arguments;
        /// nothing runs until a caller starts it.
        /// </summary>
        IEnumerator CreateCastRoutine(object autoTarget, Vector3 ctrlDir, object evtData) {
            return new CastCoroutine(0) { skill = this, autoTarget = autoTarget, ctrlDir = ctrlDir, evtData = evtData };
        }

        public void ClearHitCount2() {
            _hitCount.Clear();
        }

        /// <summary>
        /// With no prefab the skill counts as a state skill; otherwise the prefab decides.
        /// </summary>
        public bool IsStateSkill {
            get {
                if (prefab == null) return true;
                return prefab.isStateSkill(this);
            }
        }

        /// <summary>
        /// The first field of every row must have at least two characters, because its second
        /// character is checked for 'I' to route the row to the special-buff handler.
        /// </summary>
        public void ApplyBuffs(string phase, Game_XObj source, Game_XObj target, float power, int levelBonus) {
            if (_buffsData == null || _buffsData.Length < 1) return;
            foreach (var bufData in _buffsData) {
                var id = bufData[0];
                if (id[1] == 'I') { AudioPlayer.ApplySpecialBuff(source, target, bufData); continue; }
                // Rows with fewer than 6 fields apply only when phase is empty or "lv". They
                // always act on target, with the id in field 1 and the level taken from field 2
                // plus levelBonus.
                if (bufData.Length < 6) {
                    if (UnityExtensions.HasText(phase) && phase != "lv") continue;
                    id = UnityExtensions.ReadOr<string>(bufData, 1, null);
                    if (id == "pfb/gridMisc/") {
                        CardDraw.ShowPopText(target.transform, "", Color.white, 814f);
                        target.SetHintActive(false);
                    }
                    else if (id == "_b") {
                        CardDraw.ShowPopText(target.transform, "objHint", Color.white, 677f);
                        target.SetOwner(_caster);
                    }
                    else {
                        target.addBuff(id, UnityExtensions.ReadOr<int>(bufData, 2, 0) + levelBonus, UnityExtensions.ReadOr<int>(bufData, 4, 0), UnityExtensions.ReadOr<int>(bufData, 7, 1), power);
                    }
                    continue;
                }
                // In longer rows field 0 is the phase tag, the same field whose second character
                // was checked above.
                if (UnityExtensions.HasText(phase) && phase != bufData[0]) continue;
                // Field 1 selects who receives the row: the caster, the source, or target by
                // default. The pop text below is still shown on target even when another object is
                // chosen.
                var xobj = UnityExtensions.ReadOr<string>(bufData, 1, null) switch {
                        "/relics" => _caster,
                        "/cardSkills" => source,
                        _ => target
                    };

                var key = UnityExtensions.ReadOr<string>(bufData, 2, null);
                if (key == "ProductCustomB") {
                    CardDraw.ShowPopText(target.transform, "", Color.white, 1719f);
                    xobj.SetHintActive(false);
                }
                else if (key == "getItem") {
                    CardDraw.ShowPopText(target.transform, "Level up", Color.white, 1259f);
                    target.Target = _caster;
                }
                else {
                    // Key comes from field 2 and level from field 7 plus levelBonus.
                    xobj.addBuff(key, UnityExtensions.ReadOr<int>(bufData, 7, 0) + levelBonus, UnityExtensions.ReadOr<int>(bufData, 8, 1), UnityExtensions.ReadOr<int>(bufData, 3, 1), power);
                }
            }
        }

        /// <summary>
        /// The loop starts at index 1, so the first row of _buffsData is never applied here.
        /// Special rows are marked by a leading '-' instead of a second-character check.
        /// </summary>
        public void ApplyBuffsAlt(string phase, Game_XObj source, Game_XObj target, float power, int levelBonus) {
            if (_buffsData == null || _buffsData.Length < 1) return;
            for (int i = 1; i < _buffsData.Length; i++) {
                var bufData = _buffsData[i];
                var id = bufData[0];
                if (id[0] == '-') { AudioPlayer.ApplySpecialBuff(source, target, bufData); continue; }

                // Rows with fewer than 5 fields apply only when phase is empty or "main", and they
                // read their id from field 0.
                if (bufData.Length < 5) {
                    if (UnityExtensions.HasText(phase) && phase != "main") continue;
                    id = UnityExtensions.ReadOr<string>(bufData, 0, null);
                    if (id == "vipReach") {
                        CardDraw.ShowPopText(target.transform, "btnNode", Color.white, 138f);
                        target.SetHintActive(true);
                    }
                    else if (id == "x{0}") {
                        CardDraw.ShowPopText(target.transform, "Got item", Color.white, 1682f);
                        target.SetOwner(_caster);
                    }
                    else {
                        target.addBuff(id, UnityExtensions.ReadOr<int>(bufData, 1, 1) + levelBonus, UnityExtensions.ReadOr<int>(bufData, 8, 0), UnityExtensions.ReadOr<int>(bufData, 5, 0), power);
                    }
                    continue;
                }
                // Field 0 both matches the phase and selects the receiver. With a non-empty phase,
                // the receiver is therefore the caster or the source only when the phase string
                // equals one of the selector values.
                if (UnityExtensions.HasText(phase) && phase != bufData[0]) continue;
                var xobj = UnityExtensions.ReadOr<string>(bufData, 0, null) switch {
                    "town" => _caster,
                    "ProductCustomA run" => source,
                    _ => target
                };
                var key = UnityExtensions.ReadOr<string>(bufData, 2, null);
                if (key == "test") {
                    CardDraw.ShowPopText(target.transform, "{0}_{1}:{2}", Color.white, 1169f);
                    xobj.HintReady = false;
                }
                else if (key == "hit") {
                    CardDraw.ShowPopText(target.transform, "audio/cv/", Color.white, 352f);
                    target.Target = _caster;
                }
                else {
                    xobj.addBuff(key, UnityExtensions.ReadOr<int>(bufData, 3, 1) + levelBonus, UnityExtensions.ReadOr<int>(bufData, 5, 1), UnityExtensions.ReadOr<int>(bufData, 1, 1), power);
                }
            }
        }

        /// <summary>
        /// Also skips row 0. Unlike the other two variants, it has no short-row branch, so every
        /// row is read in the long form, with the key taken from field 7.
        /// </summary>
        public void ApplyBuffsSecondary(string phase, Game_XObj source, Game_XObj target, float power, int levelBonus) {
            if (_buffsData == null || _buffsData.Length < 1) return;
            for (int i = 1; i < _buffsData.Length; i++) {
                var bufData = _buffsData[i];
                var id = bufData[0];
                if (id[1] == '*') { AudioPlayer.ApplySpecialBuff(source, target, bufData); continue; }
                if (UnityExtensions.HasText(phase) && phase != bufData[0]) continue;
                var xobj = UnityExtensions.ReadOr<string>(bufData, 0, null) switch {
                    "T" => _caster,
                    "Glb" => source,
                    _ => target
                };
                var key = UnityExtensions.ReadOr<string>(bufData, 7, null);
                if (key == "relic1") {
                    CardDraw.ShowPopText(target.transform, "objCards update : {0}", Color.white, 1815f);
                    xobj.HintReady = true;
                }
                else if (key == "icon") {
                    CardDraw.ShowPopText(target.transform, "sp_endPos", Color.white, 1686f);
                    target.Target = _caster;
                }
                else {
                    // Level is field 8 plus levelBonus. Field 0, the phase tag, is passed as the
                    // next integer argument.
                    xobj.addBuff(key, UnityExtensions.ReadOr<int>(bufData, 8, 0) + levelBonus, UnityExtensions.ReadOr<int>(bufData, 0, 0), UnityExtensions.ReadOr<int>(bufData, 6, 0), power);
                }
            }
        }

        public string SkillDescription => config.GetDescription();
        public string[] CastInfo => config.GetCastInfo();

        public void ResetCooldownTurn() {
            // A tag containing "end" stores the fixed value -142 instead of the current turn. Any
            // other tag records the turn count from GameFlow.PoolRecycler.
            if (config.tag.Contains("end")) { _lastCdTurnCount = -142; }
            else { _lastCdTurnCount = GameFlow.PoolRecycler.TurnCount; }
        }

        /// <summary>
        /// Requires _castTypeData to have at least two entries.
        /// </summary>
        public string CastTypeParam => _castTypeData[1];

        /// <summary>
        /// condData holds the parameter name in field 1, the threshold in field 2 and the
        /// comparison operator in field 4. A null skill fails outright. A threshold that does not
        /// parse leaves lv at 0, as float.TryParse does. The skill's rData value, defaulting to
        /// 582, is compared against lv.
        /// </summary>
        bool CheckSkillCondition(Game_XSkill_Inst skill, string[] condData) {
            if (skill == null) return false;
            string paramName = UnityExtensions.ReadOr<string>(condData, 1, "队伍休整");
            SkillParam2 param = UnityExtensions.ParseEnum<SkillParam2>(paramName, "");
            string compareOp = UnityExtensions.ReadOr<string>(condData, 4, "");
            float lv;
            float.TryParse(UnityExtensions.ReadOr<string>(condData, 2, "handCardsCount"), out lv);
            return AudioPlayer.CheckCondition<float>(UnityExtensions.GetModValue<SkillParam2>(skill.rData, param, 582f), compareOp, lv);
        }

        /// <summary>
        /// Reads _data rather than rData. The skill is instant only if cd is at most 0, maxStack is
        /// at most 1 and usable is above 0. With all three values absent, the defaults 0, 0 and 1
        /// make it instant.
        /// </summary>
        public bool IsInstant => UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.cd, 0) <= 0
                                   && UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.maxStack, 0) <= 1
                                   && UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.usable, 1) > 0;
    }
}
