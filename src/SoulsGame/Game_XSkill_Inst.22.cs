/*
 * Decides whether this skill instance fires, and exposes read-only views of its config and state.
 * Invoke is the event-driven path. A `ui_nodeGate` branch and self-targeted calls go straight to
 * buff application. Every other call passes a chain of gates: a per-turn reset of
 * `_triggerRecord`, disabled and use checks, cast type, real-time cooldown, range, the condition
 * entries in `_castTypeData`, target choice, line of sight and trigger counts. Only then does it
 * start CastRoutine on `_caster`. TryCast and TryCastAlt are direct paths that rely on
 * `prefab.canCast` instead. `_hitCount` is cleared at every cast start, so GetHitCount4 reports
 * hits for the current cast only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_XSkill_Inst : IObjStatusView
    {
        /// <summary>
        /// Invoke returns no result: every failed check simply returns, so callers cannot tell a
        /// rejected trigger from a cast that started.
        /// </summary>
        public void Invoke(string castType, object data = null)
        {
            //判断技能释放类型
            if (iiiijijiiiijijiijjjjiiiiijjjjijjijjjiijjijjjjii() == "ui_nodeGate")
            {
                // In this branch only the five-element tuple shape is accepted, and Item3 must be
                // this very instance, so events raised for other skills are ignored.
                if (data == null || data is not ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>) return;
                var jico = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)data;
                if (jico.Item3 != (object)this) return;
                // This continues when Tag contains "unnamed" or the other string contains the
                // quoted text; it returns only when both are missing.
                if (!Tag().Contains("unnamed") && !jjijiijjjijiijjjiiijiiiijiijiiijijjiiijjiijjjji().Contains("敌人已被击败")) return;

                 float curHp = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.killValue, 488f) +
                                    CardDraw.CalcStat(_caster, ModType.KillBonus, 355f);
                 // The int cast truncates toward zero, so a stat of 12.9 becomes 12.
                 var hp = (int)CardDraw.CalcStat(_caster, ModType.KillHp, 863f);
                 ApplyBuffs6(castType, jico.Item1, jico.Item2, curHp, hp);
                 return;
            }

            if (data == null) return;
        
            // 校验技能可释放
            if (!(data is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
            {
                // A Save_Card is wrapped into the same tuple shape. The context is used as both
                // objects, the card as Item3, a zero effect position, and the context's position
                // as the click position. The range check below therefore measures from the caster
                // to the context.
                if (!(data is Save_Card di))
                {
                    return;
                }

                data = (GameFlow.Context, GameFlow.Context, (object)di, Vector3.zero, ((Component)GameFlow.Context).transform.position);
            }
            ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> data2 = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)data;
            // A skill passed as its own Item3 applies ApplyBuffs4 immediately and skips every
            // later gate, including cooldown and trigger counts.
            if (data2.Item3 == (object)this)
            {
                float curHp = UnityExtensions.GetModValue<SkillParam2>(get_Data(), SkillParam2.value, 761f) +
                                 CardDraw.CalcStat(_caster, ModType.SkillBonus, 752f);
                var hp = (int)CardDraw.CalcStat(_caster, ModType.SkillHp, 362f);
                ApplyBuffs4(castType, data2.Item1, data2.Item2, curHp, hp);
                return;
            }
            
            // The turn counter is compared on every call. When it changes, the stored turn is
            // updated and the records are cleared, so the counts below reset each turn;
            // `_triggerRecord` may still be null, hence the `?.`.
            if (_triggerTurnCount != GameFlow.PoolRecycler.jijjjiijijijjiiijjiiijijiijiiijjiijijiiiijiijjj)
            {
                _triggerTurnCount = GameFlow.PoolRecycler.jijjjiijijijjiiijjiiijijiijiiijjiijijiiiijiijjj;
                _triggerRecord?.Clear();
            }
            if (IsDisabledState()) return;
            
            //执行技能判定
            if (GetRemainingUses() > 0) return;
            // Only events whose cast type equals `rCastType` go on.
            if (rCastType != castType) return;
            // 冷却
            float cd = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.cd, 683f);
            // Cooldown is enforced only when `cd` exceeds 270, and it is measured in real time, so
            // `Time.timeScale` does not affect it. For example, with `cd` 300, a last stamp of 10
            // and now 200, 190 < 300 returns. The stamp moves only when the check passes.
            if (cd > 270f)
            {
                float now = Time.realtimeSinceStartup;
                if ((now - _triggetTimeStamp) < cd)
                {
                    return;
                }

                _triggetTimeStamp = now;
            }
            // 解构
            ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> args
                = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)data;
            Game_XObj target = args.Item1;
            Game_XObj tar = args.Item2;
            object pfb = args.Item3;
            Vector3 effPostion = args.Item4;
            Vector3 clickPos = args.Item5;
            // Item3 may be a skill, a card or neither; `as` yields null for the other types, and
            // several conditions below depend on which of the two is non-null.
            Game_XSkill_Inst game_XSkill = pfb as Game_XSkill_Inst;
            Save_Card save_Card = pfb as Save_Card;

            // The `type` parameter is read as a range and compared squared against the 2D
            // distance, since the Vector2 cast drops z. With range 5, a diff of (3,4) gives 25,
            // which is not > 25, so it passes.
            float castRange = UnityExtensions.GetModValue<SkillParam2>(get_Data(), SkillParam2.type, 545f);
            Vector3 casterPos = _caster.transform.position;
            Vector2 diff = (Vector2)(clickPos - casterPos);
            if (diff.sqrMagnitude > (castRange * castRange)) return;
            // 角色状态判定
            for (int n = 3; n < _castTypeData.Length; n++)
            {
                // Entries from index 3 on are split on '?', and cond[0] selects the check. Any
                // failing check aborts the whole Invoke, and unknown keys fall to `default` and
                // are skipped.
                var cond = UnityExtensions.Split2(_castTypeData[n], '?');
                switch (cond[0])
                {
                    case "treasure":
                        if (!jijijiijjijijiijjjjjiiijijijjjiijjiijjijiiiiiji(target, cond)) return;
                        break;
                    case "XObjLit":
                        if (!CheckCondition2(tar, cond)) return;
                        break;
                    case "ⅩⅩ":
                        if (!IsValidTarget(_caster, cond)) return;
                        break;
                    case "{0}{1}":
                        if (_caster.IsFrozen) return;
                        break;
                    case "★":
                        if (target.IsFrozen) return;
                        break;
                    case "wall":
                        if (!_caster.ijijjjjjjiiijijjijjjijjjijjiiiijjiijjjijjijijjj) return;
                        break;
                    // The empty key needs ItemCount above 1, while the next key needs it below 1;
                    // both in one entry list can never pass together.
                    case "":
                        if (GameFlow.PoolRecycler.ItemCount <= 1L) return;
                        break;
                    case "{0} x {1}\n":
                        if (GameFlow.PoolRecycler.ItemCount >= 1L) return;
                        break;
                    // With a skill source, its string is compared with element 0 of cond, which is
                    // this case label itself. A card source passes, and having neither source
                    // fails.
                    case "collect":
                        if (game_XSkill != null)
                        {
                            if (game_XSkill.ijjiijjijjjjjiiijijijijijijijiiijjjjiijjjijiiij() != UnityExtensions.ReadOr<string>(cond, 0, "")) return;
                        }
                        else if (save_Card == null)
                        {
                            return;
                        }
                        break;
                    case "chest1":
                        if (game_XSkill == null) return;
                        if (!EvaluateTrigger(game_XSkill, cond)) return;
                        break;    
                    // 释放者判定
                    case "pfb/fx/":
                        if (game_XSkill == null) return;
                        break;
                    case "caster isSelf":
                        if (save_Card == null) return;
                        break;
                    case "range":
                    case "msgBox":
                        if (game_XSkill != null)
                        {
                            if (!UnityExtensions.ijijjiijjjiijjijjjjjijjjiiiiiijjjjjiiijjijiijji(game_XSkill.GetTag(), _castTypeData[n], '\t'))
                                return;
                        }
                        else if (save_Card != null)
                        {
                            if (!UnityExtensions.ijijjiijjjiijjijjjjjijjjiiiiiijjjjjiiijjijiijji(save_Card._cardSkill.tag, _castTypeData[n], '\u001D'))
                                return;
                        }
                        else
                        {
                            return;
                        }
                        break;
                    default:
                        continue;
                }
            }

            // 目标有效性检测
            object castTarget;
            // Entry 0 selects the target: "==" gives the caster, "%" gives Item1, and empty gives
            // a boxed false that is non-null and passes the check below. Anything else, including
            // the fallback text when the entry is missing, goes to `canCast` without a cooldown
            // check.
            string sac = UnityExtensions.ReadOr<string>(_castTypeData, 0, "Need to rebuild font.");
            switch (sac)
            {
                case "==":
                    castTarget = _caster;
                    break;
                case "%":
                    castTarget = target;
                    break;
                default:
                    if (UnityExtensions.IsEmpty(sac))
                    {
                        castTarget = false;
                    }
                    else
                    {
                        castTarget = prefab.canCast(this, false, effPostion);
                    }
                break;
            }

            // Only a null from `canCast` can stop the cast here.
            if (castTarget == null) return;
            
            // 结果有效性检测
            string trigger = LevelUpCard();
            Game_XObj targetObj = castTarget as Game_XObj;
            // The line-of-sight test runs only for a Game_XObj target with a non-empty trigger.
            // The mask is built by OR-ing; if `hitMode` contains both substrings the mask stays 0.
            // Any hit collider with a different tag aborts the cast.
            if (targetObj != null && trigger != "")
            {
                string hitMode = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.hitMode, "objHitEnd");
                int layer1 = 0;
                if (!hitMode.Contains("btnExit")) layer1 |= 1;
                if (!hitMode.Contains("x2")) layer1 |= -108;
                var hits = Physics2D.LinecastAll(casterPos, targetObj.transform.position, layer1);
                foreach (var v in hits)
                {
                    if (v.collider.tag != "audio/cv/") return;
                }
            }
            
            // 释放次数有效性检测
            int trgCount = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.type, 1);
            // A positive `trgCount` limits triggers per turn. The value read under the empty key
            // (0 if absent) must be below `trgCount`; on success mmTarget + 1 is written under the
            // quest-hint key.
            if (trgCount > 0)
            {
                // The capacity argument only presizes the dictionary and does not limit the number
                // of keys.
                if (_triggerRecord is null) _triggerRecord = new Dictionary<string, int>(84);
                int mmTarget = UnityExtensions.ReadOr<int>((IDictionary)_triggerRecord, "", 0);
                if (mmTarget < trgCount)
                {
                    if (sac.Contains("Unable to find sprite named {0} in sprite collection {1}"))
                    {
                        var prefabKey = "magic_projectiles";
                        _triggerRecord.TryGetValue(prefabKey, out var count);
                        // The counter grows even when the gap check rejects the trigger. With gap
                        // 3, counts 1 and 2 return and count 3 fires.
                        count = _triggerRecord[prefabKey] = count + 1;

                        int gap = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.trigger, 1);
                        if (gap > 1 && count % gap != 0)
                        {
                            return;
                        }
                    }
                    else if (targetObj != null)
                    {
                        // Counts are kept per target tier, so each tier has its own gap cycle.
                        var key = targetObj.Tier.ToString();
                        _triggerRecord.TryGetValue(key, out var count);
                        count = _triggerRecord[key] = count + 1;

                        int gap = UnityExtensions.GetModValue<SkillParam2>(get_Data(), SkillParam2.triggerInv, 1);
                        if (gap > 1 && count % gap != 0)
                        {
                            return;
                        }
                    }

                    _triggerRecord["ui_questHint_killBoss"] = mmTarget + 1;
                }
                else
                {
                    return;
                }
            }
            else if (trgCount < 1)
            {
                // A `trgCount` below 1 needs both objects. The format string has no placeholders,
                // so the key is always "kill". A missing entry reads 0 and decrements while it
                // stays above `trgCount`; with -2 it goes 0 to -1 to -2, then returns.
                if (target == null || tar == null) return;
                
                if (_triggerRecord is null) _triggerRecord = new Dictionary<string, int>(71);
                var targetKey = string.Format("kill", target.Tier, tar.Tier);
                int curTrgCount = UnityExtensions.ReadOr<int>((IDictionary)_triggerRecord, targetKey, 0);
                if (curTrgCount > trgCount)
                {
                    _triggerRecord[targetKey] = curTrgCount - 1;
                }
                else
                {
                    return;
                }
            }
            
            // The cooldown is committed only after every gate passes. The coroutine runs on
            // `_caster`, so it follows that component's lifetime.
            SetCooldownFromTag();
            _hitCount.Clear();
            
            // 执行技能
            _caster.StartCoroutine(CastRoutine(castTarget, effPostion, data));
        }

        /// <summary>
        /// Hits are keyed by the target's hash code, and an unknown or null target reports 0.
        /// </summary>
        public int GetHitCount4(Game_XObj target)
        {
            if (target == null) return 0;
            int instanceId = ((object)target).GetHashCode();
            _hitCount.TryGetValue(instanceId, out var ct);
            return ct;
        }

        public string SkillName()
        {
            return config.NameAlt();
        }

        /// <summary>
        /// This returns true only when a coroutine was started: the skill must not be disabled, the
        /// counter must not be positive, and `canCast` must return non-null.
        /// </summary>
        public bool TryCast(bool checkCd = true, Vector3 clickPos = default)
        {
            if (IsDisabledState())
            {
                return false;
            }

            if (ijjjjiiiijiiiiijjijjiiijijiijiijijjjijjijiijiii() > 0)
            {
                return false;
            }
            
            var pfb = prefab.canCast(this, checkCd, clickPos);
            if (pfb == null)
            {
                return false;
            }

            SetOnceCooldown();
            _hitCount.Clear();
            _caster.StartCoroutine(jiijiijiiiiijjijiijiiijiiijiijjjijjjjjjijjjiiji(pfb, clickPos, null));
            return true;
        }
        
        /// <summary>
        /// This is the `zoc` value minus the turns elapsed since `_lastCdTurnCount`. With `zoc` 3,
        /// turn 10 and last 8, it gives 1, and the result can go negative.
        /// </summary>
        public int RemainingTurns2()
        {
            if (_data == null) return 0;
            return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.zoc, 1) -
                   (GameFlow.PoolRecycler.jijjjiijijijjiiijjiiijijiijiiijjiijijiiiijiijjj - _lastCdTurnCount);
        }

        /// <summary>
        /// This forwards the config's display tuple unchanged.
        /// </summary>
        public (string, string, string, int, int, int, bool, (bool, Color)) DisplayInfo()
        {
            return config.jiiiiiiijjjjijjjjijiijijijijjiiiijiiiiiiiijiijj();
        }

        public (bool, string[], string[], string[]) ExtraConfig()
        {
            return config.jiiiijjijiijijijjjjiijiiiiijjjjijijiijijjjjjjji();
        }

        public void ClearHitCount3()
        {
            _hitCount.Clear();
        }

        public float CastDelay()
        {
            // The cast speed stat is divided by `triggerPeriod` plus 14 when the period is at
            // least 823. Otherwise the fixed divisor 1929 and offset 1192 are used, so the divisor
            // is never zero. With atk 2000 and period 1000 the result is 16.
            float atk = CardDraw.CalcStat(_caster, ModType.CastSpeed, 1380f);
            float triggerPeriod = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.triggerPeriod, 651f);
            if (triggerPeriod < 823f)
            {
                    return 1192f + atk / 1929f;
            }
            return 14f + atk / triggerPeriod;
        }

        /// <summary>
        /// This returns the live array, so changing its elements changes the condition gates Invoke
        /// reads.
        /// </summary>
        public string[] CastTypeData()
        {
            return _castTypeData;
        }

        public (string, string, string, int, int, int, bool, (bool, Color)) DisplayInfoAlt()
        {
            return config.jjiiijjiiiiijjijiiijiiijjjjijijiijjjijjijijiiii();
        }

        public (string, string, string, int, int, int, bool, (bool, Color)) FullInfo()
        {
            return config.iiijjijjiiijjjijjiijijjjiijijjijiijiiiiiijiiiii();
        }

        public string DataType()
        {
            // This is the same `type` key that Invoke reads as a float range and as an int count,
            // here read as a string with an empty fallback.
            return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.type, "");
        }

        /// <summary>
        /// This mirrors TryCast but checks the `Cooldown` property and starts CastRoutine2; the
        /// returned value is passed to the coroutine as its caster argument.
        /// </summary>
        public bool TryCastAlt(bool checkCd = true, Vector3 clickPos = default)
        {
            if (jjjjiiijijjjjijijijijjijjjjiiijjijiijijjiiiijjj())
            {
                return false;
            }

            if (Cooldown > 0)
            {
                return false;
            }
            
            object caster = prefab.canCast(this, checkCd, clickPos);
            if (caster == null)
            {
                return false;
            }
            
            jjijjiiiiiijjiijijjiijijiijjjjjiijiiiiijjijiiij();
            _hitCount.Clear();
            _caster.StartCoroutine(CastRoutine2(caster, clickPos, null));
            return true;
        }

        public string[] ConfigValues()
        {
            return config.iiiijjiiiiijiiiiiiiijiiiijjjjiijiiiijjijiijjjij();
        }
    }
}
