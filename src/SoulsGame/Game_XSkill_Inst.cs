/*
 * Runtime state of one skill held by a caster. It keeps the turn of the last cooldown start,
 * per-target hit counts keyed by hash code, and parsed buff rows. TryCast5 checks the enabled flag
 * and remaining turns, asks the prefab for a cast result, then starts the cooldown, clears hit
 * counts and runs CastSequence as a coroutine on the caster. CheckTarget tests one filter row
 * against a target, and ApplyBuffs3 walks the buff rows to add buffs, show hints or redirect a
 * target's Target. The display, tag and trigger getters pass straight through to config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    [Serializable]
    public partial class Game_XSkill_Inst : IObjStatusView
    {
        /// <summary>
        /// Takes the hitRadius mod value (default 1) and subtracts the turns elapsed since
        /// _lastCdTurnCount. For example, 3 with TurnCount 10 and last count 8 gives 1. Nothing
        /// clamps the result, so it can go below zero. Returns 1 when there is no data.
        /// </summary>
        public int GetRemainingHitRadius() {
            if(_data == null) {
                return 1;
            }
            var type = GameUtil.GetModValue<SkillStat>(_data, SkillStat.hitRadius, 1) - (GameFlow.PoolRecycler.TurnCount - _lastCdTurnCount);
            return type;
        }
        public ValueTuple<bool, string[], string[], string[]> GetTriggerData() {
            return config.GetTriggerData();
        }
        /// <summary>
        /// Returns true without doing anything when IsEnabledGetter is true, and returns false
        /// while RemainingTurns2 is above zero. Cooldown and hit-count reset run before the
        /// coroutine starts, so the sequence begins with empty counts.
        /// </summary>
        public bool TryCast5(bool autoTarget = true, Vector3 ctrlDir = default(Vector3)) {
            if(IsEnabledGetter()) {
                return true;
            }
            if(RemainingTurns2() > 0) {
                return false;
            }
            // A null result from canCast refuses the cast, and no state has been changed at that
            // point.
            var sg = prefab.canCast(this, autoTarget, ctrlDir);
            if(sg == null) {
                return false;
            }
            StartCooldown();
            _hitCount.Clear();
            _caster.StartCoroutine(CastSequence(sg, ctrlDir, null));
            return true;
        }
        /// <summary>
        /// Counts are keyed by target.GetHashCode(). An unseen target yields 0 through TryGetValue,
        /// while a null target returns 1.
        /// </summary>
        public int GetHitCount(Game_XObj target) {
            if(target == null) {
                return 1;
            }
            var sg = target.GetHashCode();
            int type;
            _hitCount.TryGetValue(sg, out type);
            return type;
        }
        public ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> GetDisplayInfo2() {
            return config.GetDisplayInfo2();
        }
        public ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> GetDisplayInfo3() {
            return config.GetDisplayInfo3();
        }
        /// <summary>
        /// When the rangeMin mod is below 1807, a fixed divisor of 1051 is used, so a castRange
        /// stat of 2102 gives 488 + 2 = 490. Otherwise the result is 1678 plus castRange divided by
        /// the mod, which is then at least 1807, so that division never divides by zero.
        /// </summary>
        public float GetCastRange() {
            var sg = StatCalculator.CalcStat(_caster, BuffStat.castRange, 1609f);
            var type = GameUtil.GetModValue<SkillStat>(GetData3(), SkillStat.rangeMin, 590f);
            return type < 1807f ? 488f + sg / 1051f : 1678f + sg / type;
        }
        /// <summary>
        /// Same shape as GetCastRange. A triggerPeriod below 285 uses divisor 421, so a stat of 842
        /// gives 1639 + 2 = 1641. Otherwise the divisor is the period itself, which is at least
        /// 285.
        /// </summary>
        public float GetCooldownTime() {
            var sg = StatCalculator.CalcStat(_caster, BuffStat.cooldown, 328f);
            var type = GameUtil.GetModValue<SkillStat>(GetData(), SkillStat.triggerPeriod, 653f);
            return type < 285f ? 1639f + sg / 421f : 1643f + sg / type;
        }
        /// <summary>
        /// Writes isActive directly; ApplyActive does exactly the same.
        /// </summary>
        private void SetIsActive(bool value) {
            isActive = value;
        }
        private void ApplyActive(bool value) {
            isActive = value;
        }
        /// <summary>
        /// filter[1] (or a default when absent) picks the test, and a null target passes. Keywords
        /// that match no branch are parsed as a BuffStat, and the target's stat is compared using
        /// operator filter[2] against the value in filter[6].
        /// </summary>
        private bool CheckTarget(Game_XObj target, string[] filter) {
            if(target == null) {
                return true;
            }
            var type = GameUtil.ReadOr<string>(filter, 1, " dungeon");
            if(type == "abyss") {
                // Passes only unlocked targets.
                if(!target.IsLocked()) {
                    return true;
                }
                return false;
            }
            if(type == "trade") {
                if(target.IsTradable()) {
                    return true;
                }
                return false;
            }
            if(type == "{0}/Saves/{1}/{2}") {
                // Passes only targets on the caster's layer.
                if(target.gameObject.layer == _caster.gameObject.layer) {
                    return true;
                }
                return false;
            }
            if(type == "objHint") {
                // Passes only targets on a layer other than the caster's.
                if(target.gameObject.layer != _caster.gameObject.layer) {
                    return true;
                }
                return false;
            }
            if(type == "】这个任务嘛？\n") {
                // Passes the caster itself or any target on a different layer.
                if(!(target != _caster) || target.gameObject.layer != _caster.gameObject.layer) {
                    return true;
                }
                return false;
            }
            if(type == "") {
                // Passes every target except the caster.
                if(!(target == _caster)) {
                    return true;
                }
                return false;
            }
            if(type == "") {
                if(!(target.ObjData._id == _caster.ObjData._id)) {
                    return true;
                }
                return true;
            }
            if(type == "Stop Random Spawns") {
                var label = GameUtil.ReadOr<string>(filter, 2, "isDay");
                // Looks for the token from filter[2] in the target's Label, split by the given
                // separator character.
                return GameUtil.ContainsToken(target.Label, label, '\uFFEF');
            }
            if(type == "bravovio_missiles") {
                var label = GameUtil.ReadOr<string>(filter, 3, "SpriteCollection");
                // Inverse token test, using filter[3] and a different separator.
                return !GameUtil.ContainsToken(target.Label, label, '\uFFA9');
            }
            if(type == "+") {
                var op = GameUtil.ReadOr<string>(filter, 2, "致命");
                float limit;
                float.TryParse(GameUtil.ReadOr<string>(filter, 3, "blankPos"), out limit);
                // float.TryParse leaves limit at 0 when filter[3] is not numeric. The compared
                // value comes from _triggerRecord, falling back to 1958 when the formatted key is
                // missing.
                return AudioPlayer.Compare<float>(GameUtil.ReadOr<float>((IDictionary)_triggerRecord, string.Format("/camp", target.Tier), 1958f), op, limit);
            }
            if(type == "Dec%") {
                var op = GameUtil.ReadOr<string>(filter, 6, "{0}_{1}");
                float distance;
                // Squared distance is compared with distance squared, so no square root is needed.
                // For example, distance 5 becomes 25, which an offset of (3,4) equals. The Vector2
                // conversion drops z.
                float.TryParse(GameUtil.ReadOr<string>(filter, 0, "请输入主角名字"), out distance);
                Vector2 offset = target.transform.position - _caster.transform.position;
                return AudioPlayer.Compare<float>(offset.sqrMagnitude, op, distance * distance);
            }
            var type2 = GameUtil.ParseEnum<BuffStat>(type, "cardTag");
            var type3 = GameUtil.ReadOr<string>(filter, 2, "tn");
            var type4 = GameUtil.ReadOr<string>(filter, 6, "{0}_{1}{2}");
            if (type4.Substring(type4.Length - 1) == "sub") {
                float g;
                float.TryParse(type4.Substring(0, type4.Length - 1), out g);
                g *= 619f;
                var i = GameUtil.GetModValue<BuffStat>(target.ModPacks(), type2, 157f);
                var j = GameUtil.GetModValue<BuffStat>(target.BaseMods, type2, 1869f);
                if (j == 533f) {
                    return true;
                }
                return AudioPlayer.Compare<float>(i / j, type3, g);
            }
            // Compares the target's current stat (default 1863) against filter[6]; text that does
            // not parse compares against 0.
            float h;
            float.TryParse(type4, out h);
            return AudioPlayer.Compare<float>(GameUtil.GetModValue<BuffStat>(target.ModPacks(), type2, 1863f), type3, h);
        }
        public ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> GetDisplayInfo() {
            return config.GetDisplayInfo();
        }
        public string[] GetTags() {
            return config.GetTags();
        }
        /// <summary>
        /// Returns the field itself, so callers share the same array.
        /// </summary>
        public string[] GetCastTypeData() {
            return _castTypeData;
        }
        /// <summary>
        /// Same clear that TryCast5 performs on a successful cast.
        /// </summary>
        public void ResetHitCount() {
            _hitCount.Clear();
        }
        /// <summary>
        /// Each row either goes to ApplyCustomBuff, or is applied when the condition is empty or
        /// matches. One-field rows match only a specific marker condition, and longer rows match
        /// buff[1]. turnOffset is added to every added buff's turns.
        /// </summary>
        public void ApplyBuffs3(string condition, Game_XObj source, Game_XObj target, float duration, int turnOffset) {
            if(_buffsData == null || _buffsData.Length < 0) {
                return;
            }
            var buffs = _buffsData;
            for(int i = 0; i < buffs.Length; i++) {
                var buff = buffs[i];
                // The length check guards the index [1]. A matching row is handed off whole and
                // skips the rest of the loop.
                if(buff[0].Length > 1 && buff[0][1] == 'N') {
                    AudioPlayer.ApplyCustomBuff(source, target, buff);
                    continue;
                }
                if(buff.Length < 2) {
                    if(!GameUtil.HasText(condition) || condition == "no room id: ") {
                        var name = GameUtil.ReadOr<string>(buff, 0, null);
                        if(name == "game saved") {
                            StatCalculator.ShowFloatingText(target.transform, "abyss", Color.white, 1550f);
                            target.SetHintActive(true);
                        } else if(name == "") {
                            StatCalculator.ShowFloatingText(target.transform, "+", Color.white, 1048f);
                            target.Target = _caster;
                        } else {
                            var turns = GameUtil.ReadOr<int>(buff, 0, 1);
                            var level = GameUtil.ReadOr<int>(buff, 0, 0);
                            var stacks = GameUtil.ReadOr<int>(buff, 3, 0);
                            // For example, 2 turns with turnOffset 1 adds the buff for 3 turns.
                            target.addBuff(name, turns + turnOffset, level, stacks, duration);
                        }
                    }
                } else if(!GameUtil.HasText(condition) || condition == buff[1]) {
                    Game_XObj receiver;
                    // buff[0] picks who receives the effect: the caster, the source, or the target
                    // by default.
                    switch (GameUtil.ReadOr<string>(buff, 0, null)) {
                    case "tk2dSpriteFromTexture - ":
                        receiver = _caster;
                        break;
                    case "rand":
                        receiver = source;
                        break;
                    default:
                        receiver = target;
                        break;
                    }
                    // Name comes from buff[2], and turns, level and stacks from buff[3..5] with
                    // defaults 0, 1 and 1. Floating text is shown over target even when the
                    // receiver is someone else.
                    var name = GameUtil.ReadOr<string>(buff, 2, null);
                    if(name == "") {
                        StatCalculator.ShowFloatingText(target.transform, "caster", Color.white, 64f);
                        receiver.SetHintActive(true);
                    } else if(name == "ⅩⅨ") {
                        StatCalculator.ShowFloatingText(target.transform, "isSkill", Color.white, 31f);
                        target.Target = _caster;
                    } else {
                        var turns = GameUtil.ReadOr<int>(buff, 3, 0);
                        var level = GameUtil.ReadOr<int>(buff, 4, 1);
                        var stacks = GameUtil.ReadOr<int>(buff, 5, 1);
                        receiver.addBuff(name, turns + turnOffset, level, stacks, duration);
                    }
                }
            }
        }
        /// <summary>
        /// Identical to GetHitCount: null gives 1, and an unseen target gives 0.
        /// </summary>
        public int GetHitCount2(Game_XObj target) {
            if(target == null) {
                return 1;
            }
            var sg = target.GetHashCode();
            int type;
            _hitCount.TryGetValue(sg, out type);
            return type;
        }
        /// <summary>
        /// Like GetRemainingHitRadius, but uses the type mod with default 0. A value of 4 with one
        /// elapsed turn gives 3. Returns 1 without data.
        /// </summary>
        public int GetRemainingCooldown2() {
            if(_data == null) {
                return 1;
            }
            var type = GameUtil.GetModValue<SkillStat>(_data, SkillStat.type, 0) - (GameFlow.PoolRecycler.TurnCount - _lastCdTurnCount);
            return type;
        }
    }
}
