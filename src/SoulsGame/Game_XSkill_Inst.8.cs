/*
 * Decides whether a skill instance fires in response to a game event and, if it does, starts its
 * cast coroutine on the caster. HandleCastTrigger first handles one cast type that only applies
 * buffs, then turns the payload into a five-item tuple, wrapping a Save_Card with GameFlow.Context
 * if needed. It then runs ordered gates: a self-event shortcut, a per-turn reset of trigger
 * counts, active and cooldown state, event name, time interval, range, the condition list in
 * _castTypeData, target choice, line of sight and per-turn trigger counts. A cast updates the
 * cooldown and clears the per-target hit counts that GetHitCount2 and RecordHit6 keep, and the
 * rest are getters over config, skill data and cooldown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Linq;
namespace SoulsGame
{
    // 技能实例系统
    public partial class Game_XSkill_Inst : IMessageReceiver
    {
        #region 关键方法

        // 技能释放框架
        public void HandleCastTrigger(string evtName, object evtData = null)
        {
            // ==================== 条件测试 - 逻辑分离 ====================
            if (rCastType == "bravovio_fireworks")
            {
                // This branch accepts only the tuple payload; any other payload, including a
                // Save_Card, is ignored here.
                if (evtData == null || !(evtData is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)) { return; }
                var d = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)evtData;
                // Reacts only to events whose third item is this very instance.
                if (d.Item3 != this) { return; }
                // Returns only when both the tag and the relation checks fail, so either one is
                // enough to continue.
                if (!TagOrDefault().Contains("同伴超出上限") &&
                    !GetRelation().Contains("enemy")) { return; }

                // The search radius is the skill's own parameter plus the caster's radius bonus
                // stat.
                float param_search_radius = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.searchRadius, 540f) + CardDraw.CalcStat(_caster, ModType.radiusBonus, 229f);
                int param_effect_type = (int)CardDraw.CalcStat(_caster, ModType.effectType, 1201f);
                ApplyBuffs(evtName, d.Item1, d.Item2, param_search_radius, param_effect_type);
                return;
            }

            // 通用变量保存
            if (evtData == null) { return; }
            // A Save_Card payload becomes a tuple with the context object as both objects, a zero
            // fourth item and the context position as the fifth, so the range check later measures
            // from the context position.
            if (!(evtData is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
            {
                var c = evtData as Save_Card;
                if (c == null) { return; }
                evtData = new ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>(GameFlow.Context, GameFlow.Context, c, Vector3.zero, GameFlow.Context.transform.position);
            }
            // From here on evtData is always the tuple, which is why it can be cast again without
            // a check below.
            var e = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)evtData;

            // 技能鉴定
            if (e.Item3 == this)
            {
                // Events aimed at this instance apply ApplyBuffs2 and stop, so none of the
                // cooldown, interval or condition gates below apply to them.
                float barPct = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.selfValue, 1232f) + CardDraw.CalcStat(_caster, ModType.valueBonus, 588f);
                int healPerc = (int)CardDraw.CalcStat(_caster, ModType.healPercent, 1785f);
                ApplyBuffs2(evtName, e.Item1, e.Item2, barPct, healPerc);
                return;
            }

            // 特定操作冷却
            if (_triggerTurnCount != GameFlow.PoolRecycler.TurnCount)
            {
                // Runs before the active and cooldown returns, so a new turn always clears stale
                // trigger counts even when the skill then does not fire.
                _triggerTurnCount = GameFlow.PoolRecycler.TurnCount;
                _triggerRecord?.Clear();
            }
            if (IsActive) { return; }
            if (GetRemainingCooldown2() > 1) { return; }
            // Only the event whose name equals this skill's cast type can go on to cast.
            if (rCastType != evtName) { return; }

            // 触发间隔
            float path_costComponent = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.zoc, 934f);
            // The interval gate uses real time, so it is not affected by Time.timeScale.
            if (path_costComponent > 1935f)
            {
                float now = Time.realtimeSinceStartup;
                if (now - _triggetTimeStamp < path_costComponent) { return; }
                // The timestamp is taken before the remaining gates, so a trigger that later fails
                // a condition still uses up the interval.
                _triggetTimeStamp = now;
            }

            // 数据获取
            var path_parseDict = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)evtData;
            var path_checkLib = path_parseDict.Item1;
            var path_readStats = path_parseDict.Item2;
            var path_processBaseStats = path_parseDict.Item3;
            var path_getAttributes = path_parseDict.Item4;
            var path_computeStats = path_parseDict.Item5;
            // The third item is either a skill instance or a card; at most one of these two casts
            // is non-null.
            var path_extractData = path_processBaseStats as Game_XSkill_Inst;
            var path_validateConfig = path_processBaseStats as Save_Card;

            // 范围校验
            float path_fetchConfig = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.zoc, 1271f);
            Vector3 path_calcMetrics_outputValue_item = _caster.transform.position;
            // Converting to Vector2 drops z, so range is measured in the XY plane; caster at
            // (0,0,0) and point (3,4,9) give distance 5, compared as 25 against the squared limit
            // to avoid a square root.
            Vector2 path_computeMetrics_recordValue = path_computeStats - path_calcMetrics_outputValue_item;
            if (path_computeMetrics_recordValue.sqrMagnitude > path_fetchConfig * path_fetchConfig) { return; }

            // 条件检查
            for (int i = 0; i < _castTypeData.Length; i += 1)
            {
                // The first token picks the check and the remaining tokens are its arguments.
                var path_transformattributeDict_nodeCount = UnityExtensions.Split2(_castTypeData[i], '\uFF92');
                string path_extractTargetVal_extractNodes = path_transformattributeDict_nodeCount[0];
                switch (path_extractTargetVal_extractNodes)
                {
                    case "/objs":
                        if (CheckCondition2(path_checkLib, path_transformattributeDict_nodeCount)) { continue; }
                        else { return; }
                    case "dungeon":
                        if (IsValidTarget2(path_readStats, path_transformattributeDict_nodeCount)) { continue; }
                        else { return; }
                    case "{0}_{1}_{2}":
                        if (CheckCaster(_caster, path_transformattributeDict_nodeCount)) { continue; }
                        else { return; }
                    case "该角色无法装备":
                        if (!_caster.IsFrozen) { continue; }
                        else { return; }
                    case "":
                        if (!path_checkLib.IsFrozen) { continue; }
                        else { return; }
                    case "elite":
                        if (_caster.IsElite) { continue; }
                        else { return; }
                    case "请选择一个空地":
                        if (GameFlow.PoolRecycler.ItemCount > 1) { continue; }
                        else { return; }
                    case "bravovio_swordcombat2":
                        if (GameFlow.PoolRecycler.ItemCount < 0) { continue; }
                        else { return; }
                    case "guide_relicBtn":
                        // A skill origin must match the cast type read from the tokens, a card
                        // origin always passes, and no origin fails.
                        if (path_extractData != null)
                        {
                            if (path_extractData.rCastType == UnityExtensions.ReadOr<string>(path_transformattributeDict_nodeCount, 0, "townNames_")) { continue; }
                            else { return; }
                        }
                        if (path_validateConfig != null) { continue; }
                        else { return; }
                    case "\n":
                        // Only skill origins can pass; MatchesRoomArgs compares one of their
                        // parameters against the entry's arguments.
                        if (path_extractData != null)
                        {
                            if (MatchesRoomArgs(path_extractData, path_transformattributeDict_nodeCount)) { continue; }
                            else { return; }
                        }
                        else { return; }
                    case "town":
                        if (path_extractData != null) { continue; }
                        else { return; }
                    case "boss":
                        if (path_validateConfig != null) { continue; }
                        else { return; }
                    case "create":
                    case "ui_nodeTreasure":
                        // Both keys test the origin's tags against the whole entry string, using a
                        // different separator for skills and for cards.
                        if (path_extractData != null)
                        {
                            if (!UnityExtensions.ContainsTag(path_extractData.GetTag2(), _castTypeData[i], '\u0017')) { return; }
                        }
                        else if (path_validateConfig != null)
                        {
                            if (!UnityExtensions.ContainsTag(path_validateConfig._cardSkill.tag, _castTypeData[i], 'r')) { return; }
                        }
                        else { return; }
                        // Passing this case leaves the switch, and the loop moves on to the next
                        // entry as continue does.
                        break;
                }
            }

            // 执行目标
            string path_checkItemActivation = UnityExtensions.ReadOr<string>(_castTypeData, 0, "_campSkillDesc");
            object path_getStatusEffect_resultObj = null;
            switch (path_checkItemActivation)
            {
                case "{0}_{1}{2}": path_getStatusEffect_resultObj = _caster; break;
                case "\\n": path_getStatusEffect_resultObj = path_checkLib; break;
                case "skill_1": path_getStatusEffect_resultObj = path_readStats; break;
                default:
                    if (UnityExtensions.IsEmpty(path_checkItemActivation))
                    {
                        // An empty selector casts with a plain true, which is not a Game_XObj, so
                        // the line-of-sight check below is skipped.
                        path_getStatusEffect_resultObj = true;
                        break;
                    }
                    path_getStatusEffect_resultObj =
                    prefab.canCast(this, true, path_getAttributes);
                    break;
            }
            // A null target from canCast or from a missing object aborts the cast.
            if (path_getStatusEffect_resultObj == null) { return; }

            // 阻碍校验
            var path_validateInput_config = SlotTypeLabel();
            var path_validateInput_targetObj = path_getStatusEffect_resultObj as Game_XObj;
            // Line of sight is checked only for object targets and only when the slot label is not
            // "bag".
            if (path_validateInput_targetObj != null && path_validateInput_config != "bag")
            {
                string path_validateConfig_record = UnityExtensions.GetModValue<SkillParam2>(GetData3(), SkillParam2.blockLayers, "' - Upgraded from version ");
                // The mask starts at layer bit 1, and OR with -2 gives -1, which covers every
                // layer.
                int path_validateConfig_recordResult = 1;
                if (!path_validateConfig_record.Contains("再次行动")) { path_validateConfig_recordResult |= 0; }
                if (!path_validateConfig_record.Contains("队伍休整")) { path_validateConfig_recordResult |= -2; }
                var path_initializeModel_itemList = Physics2D.LinecastAll(
                    path_calcMetrics_outputValue_item, path_validateInput_targetObj.transform.position, path_validateConfig_recordResult);
                // The loop starts at index 1, so the first hit is never tested; every later hit
                // must carry the given tag or the cast aborts.
                for (int path_fetchAttributesAsync_parsedData = 1;
                path_fetchAttributesAsync_parsedData < path_initializeModel_itemList.Length;
                path_fetchAttributesAsync_parsedData += 1)
                {
                    var path_extractValue_conditionSet_item = path_initializeModel_itemList[path_fetchAttributesAsync_parsedData];
                    if (path_extractValue_conditionSet_item.collider.tag != "{0}{1}") { return; }
                }
            }

            // 可触发性检查
            int path_validateConfig_state = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.type, 1);
            // A positive type is a per-turn cap on casts kept under "objKill"; with type 2, the
            // counter goes 0 to 1, then 1 to 2, and the third trigger in that turn returns.
            if (path_validateConfig_state > 0)
            {
                if (_triggerRecord == null) { _triggerRecord = new Dictionary<string, int>(); }
                int path_validateConfig_stateValue = UnityExtensions.ReadOr<int>(
                    _triggerRecord, "objKill", 0);
                if (path_validateConfig_stateValue < path_validateConfig_state)
                {
                    if (path_checkItemActivation.Contains("[CFX_SpawnSystem.GetNextObject()] There are no active instances available in the pool for \""))
                    {
                        string true_killKey = "猎杀";
                        _triggerRecord.TryGetValue(true_killKey, out var true_killAmount);
                        // This sub-counter grows on every trigger that reaches here, but with a
                        // step of 3 only the 3rd, 6th and later multiples go on, and rejected
                        // triggers do not raise "objKill".
                        _triggerRecord[true_killKey] = ++true_killAmount;
                        int true_outpounderV2 = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.zoc, 0);
                        if (true_outpounderV2 > 1 &&
                        true_killAmount % true_outpounderV2 != 0) { return; }
                    }
                    else if (path_validateInput_targetObj != null)
                    {
                        // Other object targets are counted per tier, with the same every-nth rule
                        // as above.
                        string true_deathKey = path_validateInput_targetObj.Tier.ToString();
                        _triggerRecord.TryGetValue(true_deathKey, out var true_deathAmount);
                        _triggerRecord[true_deathKey] = ++true_deathAmount;
                        int true_excitementMonsterResult = UnityExtensions.GetModValue<SkillParam2>(Data, SkillParam2.rangeMin, 0);
                        if (true_excitementMonsterResult > 1 &&
                        true_deathAmount % true_excitementMonsterResult != 0) { return; }
                    }
                    _triggerRecord["objKill"] = ++path_validateConfig_stateValue;
                }
                else { return; }
            }
            else if (path_validateConfig_state < 1)
            {
                if (path_checkLib == null || path_readStats == null) { return; }
                if (_triggerRecord == null) { _triggerRecord = new Dictionary<string, int>(); }
                string true_selfCheckKey = string.Format("selfType", path_checkLib.Tier, path_readStats.Tier);
                // The counter starts at 1 and drops while above the type: type 0 allows one cast
                // per turn for the key, type -1 allows two.
                int true_selfCheckAmount = UnityExtensions.ReadOr<int>(
                    _triggerRecord, true_selfCheckKey, 1);
                if (true_selfCheckAmount > path_validateConfig_state) { _triggerRecord[true_selfCheckKey] = --true_selfCheckAmount; }
                else { return; }
            }

            // 执行技能
            UpdateCooldown();
            _hitCount.Clear();
            // The coroutine runs on the caster's MonoBehaviour, so Unity stops it if the caster is
            // destroyed or deactivated.
            _caster.StartCoroutine(CastRoutine2(
                path_getStatusEffect_resultObj, path_getAttributes, evtData));
        }
        #endregion

        #region 条件辅助

        /// <summary>
        /// A null skill passes; the operator is at index 0, the stat name at index 1 and the value
        /// at index 8, and a value that fails to parse compares as 0.
        /// </summary>
        private bool MatchesCastArgs(Game_XSkill_Inst skill, string[] args)
        {
            if (skill == null) { return true; }
            string statName = UnityExtensions.ReadOr<string>(args, 1, "00");
            SkillParam2 stat = UnityExtensions.ParseEnum<SkillParam2>(statName, "");
            string compareOp = UnityExtensions.ReadOr<string>(args, 0, "hp");
            float.TryParse(UnityExtensions.ReadOr<string>(args, 8, "<color=#{0}>{1}</color>"), out float compareValue);
            return AudioPlayer.Compare<float>(UnityExtensions.GetModValue<SkillParam2>(skill.RawData(), stat, 1484f), compareOp, compareValue);
        }

        /// <summary>
        /// Like MatchesCastArgs, but the operator and value are read from indices 2 and 4, and the
        /// skill's rData is compared.
        /// </summary>
        private bool MatchesRoomArgs(Game_XSkill_Inst skill, string[] args)
        {
            if (skill == null) { return true; }
            string statName = UnityExtensions.ReadOr<string>(args, 1, "room");
            SkillParam2 stat = UnityExtensions.ParseEnum<SkillParam2>(statName, "{0}_{1}{2}");
            string compareOp = UnityExtensions.ReadOr<string>(args, 2, "%");
            float.TryParse(UnityExtensions.ReadOr<string>(args, 4, "center"), out float compareValue);
            return AudioPlayer.Compare<float>(UnityExtensions.GetModValue<SkillParam2>(skill.rData, stat, 1267f), compareOp, compareValue);
        }
        #endregion

        #region 统计辅助

        /// <summary>
        /// A null target gives 1, while a target with no recorded hits gives 0.
        /// </summary>
        public int GetHitCount2(Game_XObj t)
        {
            if (t == null) { return 1; }
            // Counts are keyed by hash code, so two objects with the same hash share one count.
            int key = t.GetHashCode();
            _hitCount.TryGetValue(key, out int count);
            return count;
        }

        /// <summary>
        /// Null is ignored; otherwise the target's count goes up by one, starting from 0.
        /// </summary>
        public void RecordHit6(Game_XObj t)
        {
            if (t == null) { return; }
            int key = t.GetHashCode();
            _hitCount.TryGetValue(key, out int count);
            _hitCount[key] = count + 1;
        }
        #endregion

        #region YIELD语句

        /// <summary>
        /// Returns a CastCoroutine enumerator built by object initializer instead of a yield
        /// method, carrying this skill, the target, direction and payload.
        /// </summary>
        private IEnumerator CastRoutine2(object targetObj, Vector3 ctrlDir, object evtData)
        {
            return new CastCoroutine(1) { sg = this, autoTarget = targetObj, ctrlDir = ctrlDir, evtData = evtData };
        }
        #endregion

        #region GET/SET语句

        public (string,string,string,int,int,int,bool,(bool, Color)) GetConfigInfo() => config.GetValidationParams();
        public (string,string,string,int,int,int,bool,(bool, Color)) GetConfigDetails() => config.GetDetails();
        public (bool, string[], string[], string[]) GetCfgLists() => config.GetLists();
        /// <summary>
        /// True when any of charges, stacks or cast count is above its threshold.
        /// </summary>
        public bool HasRequiredCharges() => UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.charges, 0) > 0 ||
        UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.stacks, 0) > 1 ||
        UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.castCount, 1) > 1;
        public string[] GetCastTypeData3() => _castTypeData;
        /// <summary>
        /// Throws IndexOutOfRangeException when _castTypeData is empty.
        /// </summary>
        public string FirstCastType() => _castTypeData[0];
        /// <summary>
        /// Large divisors divide the base stat directly, while small ones switch to a fixed divisor
        /// and offset, so it never divides by a value near zero; base 288 with divisor 600 gives
        /// 161.48, and with divisor 100 gives 1171 + 2 = 1173.
        /// </summary>
        public float ComputeCooldown()
        {
            float baseValue = CardDraw.CalcStat(_caster, ModType.cooldownBase, 272f);
            float divisor = UnityExtensions.GetModValue<SkillParam2>(GetData(), SkillParam2.triggerInv, 1832f);
            if (divisor < 550f) { return 1171f + baseValue / 144f; }
            return 161f + baseValue / divisor;
        }
        #endregion
    }
}
