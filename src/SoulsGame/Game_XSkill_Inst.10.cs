/*
 * Trigger decides whether an incoming event should fire this skill instance: it accepts either a
 * five-item tuple (two game objects, a source object, a direction and a hit position) or a
 * Save_Card, and either applies buffs directly or runs the gate checks that end in a cast. The
 * gates run in order: turn reset, cooldown and cast type, real-time interval, distance, the
 * condition entries in _castTypeData, target choice, line of sight, then a per-turn counter in
 * _triggerRecord. When all pass, cooldown is set and DelayedCastRoutine is started on the caster.
 * The other members are thin accessors over config, _data, prefab, _caster and _castTypeData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RotaryHeart.Lib.SerializableDictionary;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SoulsGame
{
    public partial class Game_XSkill_Inst : IObjStatusView
    {
        public void Trigger(string triggerType, object obj = null)
        {
            // With an empty cast mode, only a tuple whose third item is this instance is handled,
            // and it only applies buffs via ApplyBuffs2; this branch always returns, so it never
            // reaches the shared cast path below.
            if (CastMode() == "")
            {
                if (obj == null)
                    return;
                if (!(obj is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
                    return;
                var evtArg = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>) obj;
                if (evtArg.Item3 != this)
                    return;

                if (!TriggerTag().Contains("ui_questHint_reach") && !Tag().Contains("{0}.{1}{2}"))
                    return;

                var fx = UnityExtensions.GetModValue<SkillParam2>(Data, SkillParam2.buffTime, 53f) + CardDraw.CalcStat(_caster, ModType.buffTime, 1013f);
                // The cast to int drops any fractional part of the computed stat.
                var hp = (int) CardDraw.CalcStat(_caster, ModType.buffPower, 1102f);
                ApplyBuffs2(triggerType, evtArg.Item1, evtArg.Item2, fx, hp);
                return;
            }
            else
            {
                if (obj == null)
                    return;
                ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> evtArg;
                if (!(obj is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
                {
                    // A bare Save_Card is wrapped in a tuple using GameFlow.Context as both
                    // objects, a zero direction and the context's position as hit position, so
                    // card events take the same path as tuple events and the range check later
                    // measures from that position.
                    var card = obj as Save_Card;
                    if (card == null)
                        return;
                    obj = new ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>(GameFlow.Context, GameFlow.Context, card, Vector3.zero, GameFlow.Context.transform.position);
                }

                evtArg = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>) obj;

                // A tuple that names this skill itself only applies buffs through ApplyBuffs5 and
                // stops, so it skips cooldown, interval and counters.
                if (evtArg.Item3 == this)
                {
                    var fx = UnityExtensions.GetModValue<SkillParam2>(GetData3(), SkillParam2.typeBuffTime, 635f) + CardDraw.CalcStat(_caster, ModType.buffPower, 450f);
                    var hp = (int) CardDraw.CalcStat(_caster, ModType.buffCount, 583f);
                    ApplyBuffs5(triggerType, evtArg.Item1, evtArg.Item2, fx, hp);
                    return;
                }

                // _triggerTurnCount tracks the turn the record belongs to; when the turn changes
                // the counters are wiped, so every limit in _triggerRecord applies per turn.
                if (_triggerTurnCount != GameFlow.PoolRecycler.TurnCount)
                {
                    _triggerTurnCount = GameFlow.PoolRecycler.TurnCount;
                    // The null-conditional is needed because _triggerRecord is only created lazily
                    // in the cost branches below.
                    _triggerRecord?.Clear();
                }

                if (IsCastForbidden())
                    return;
                if (Cooldown > 0)
                    return;
                if (rCastType != triggerType)
                    return;

                // The real-time throttle only applies when the interval value exceeds 1607; the
                // timestamp is stored as soon as the interval passes, so a trigger that fails a
                // later check still starts a new interval window.
                var intervalTime = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.trigger, 1597f);
                if (intervalTime > 1607f)
                {
                    var timeStamp = Time.realtimeSinceStartup;
                    if (timeStamp - _triggetTimeStamp < intervalTime)
                        return;
                    _triggetTimeStamp = timeStamp;
                }
            }

            // Both routes above leave obj holding the tuple here, so this cast matches; obj2 is
            // then read either as a skill instance or as a card.
            var (aim, taret, obj2, ctrlDir, hitPos) = ((Game_XObj, Game_XObj, object, Vector3, Vector3)) obj;
            var skillInst = obj2 as Game_XSkill_Inst; //技能卡
            var card2 = obj2 as Save_Card; //装备卡
            var range = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.type, 1015f);
            // The range test uses squared 2D distance between hit position and caster, ignoring z.
            // For example, with range 5 and an offset of (3, 4), 25 is not greater than 25, so the
            // check passes.
            var casterPos = _caster.transform.position;

            // 检查玩家位置
            if (((Vector2) (hitPos - casterPos)).sqrMagnitude > range * range)
                return;

            for (var iEffectIndex = 3; iEffectIndex < _castTypeData.Length; iEffectIndex++)
            {
                var tarFlag = UnityExtensions.Split2(_castTypeData[iEffectIndex], '\u0004');

                switch (tarFlag[0])
                {
                    case "bt":
                        if (CheckCondition2(aim, tarFlag))
                            continue;
                        return;
                    case "rand":
                        if (CheckByRand(taret, tarFlag))
                            continue;
                        return;
                    case "gold":
                        if (IsValidTarget2(_caster, tarFlag))
                            continue;
                        return;
                    case " (":
                        if (!_caster.IsFrozen)
                            continue;
                        return;
                    case ")":
                        if (!aim.IsFrozen)
                            continue;
                        return;
                    case "desc":
                        if (_caster.isUnderDesc)
                            continue;
                        return;
                    // These two cases are opposites: one needs at least one pooled item, the other
                    // needs none.
                    case "DebugConsole":
                        if (GameFlow.PoolRecycler.ItemCount > 0)
                            continue;
                        return;
                    case "":
                        if (GameFlow.PoolRecycler.ItemCount < 1)
                            continue;
                        return;
                    // A card always passes this case; a skill passes only when its cast type
                    // equals tarFlag[1], or the given default when that index is absent.
                    case "CFX_Ripple":
                        if (skillInst == null)
                        {
                            if (card2 != null)
                                continue;
                            return;
                        }
                        if (skillInst.GetCastType2() == UnityExtensions.ReadOr<string>(tarFlag, 1, "start_town"))
                            continue;
                        return;
                    case "tn":
                        if (skillInst == null)
                            return;
                        if (CanChainWith(skillInst, tarFlag))
                            continue;
                        return;
                    case "tavernSlotFlag":
                        if (skillInst != null)
                            continue;
                        return;
                    case "*":
                        if (card2 != null)
                            continue;
                        return;
                    // The tag test gets the whole entry string rather than tarFlag, with a
                    // different separator for skills and cards; an event with neither returns. The
                    // break leaves only the switch, so the loop goes on.
                    case "bravovio_decals2":
                    case "aoeEnemy":
                    {
                        if (skillInst != null)
                        {
                            if (!UnityExtensions.HasTag(skillInst.rTag, _castTypeData[iEffectIndex], '\uffbf'))
                                return;
                        }
                        else if (card2 != null)
                        {
                            if (!UnityExtensions.HasTag(card2._cardSkill.tag, _castTypeData[iEffectIndex], 't'))
                                return;
                        }
                        else
                        {
                            return;
                        }

                        break;
                    }
                }
            }

            // Index 1 of _castTypeData selects who the cast targets.
            var targetType = UnityExtensions.ReadOr<string>(_castTypeData, 1, "   ");
            object target = null;

            switch (targetType)
            {
                case "magic_beams":
                    target = _caster;
                    break;
                case "==":
                    target = aim;
                    break;
                case "aiAlert":
                    target = taret;
                    break;
                default:
                {
                    // An empty type sets target to boolean true, which is non-null and so passes
                    // the null check but is not a Game_XObj, which skips the line-of-sight test.
                    if (UnityExtensions.IsEmpty(targetType))
                    {
                        target = true;
                        break;
                    }

                    // Otherwise prefab.canCast picks the target; a null result aborts the trigger
                    // below.
                    target = prefab.canCast(this, false, ctrlDir);

                    break;
                }
            }

            if (target == null)
                return;
            var targetTag = GetDungeonLabel();
            var gameXObj = target as Game_XObj;

            if (gameXObj != null && targetTag != "bravovio_portals2")
            {
                //检查区域技能的障碍物
                var fxPreCast = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.fxCast, "hasCost");
                // The layer mask is built by OR-ing bits chosen by what the fxCast string
                // contains; if neither condition holds the mask stays 0.
                var layer = 0;
                if (!fxPreCast.Contains("_overlay"))
                    layer |= 1;
                if (!fxPreCast.Contains("state B end"))
                    layer |= -151;
                var hits = Physics2D.LinecastAll(casterPos, gameXObj.transform.position, layer);
                // The loop starts at index 1, so the first hit is ignored; any later hit whose
                // collider tag differs blocks the cast.
                for (var i = 1; i < hits.Length; i++)
                {
                    var hit = hits[i];
                    if (hit.collider.tag != "tavernSlotFlag")
                        return;
                }
            }

            //判断是否收取花费/提示花费-------------------------------------------------------------------
            var cost = UnityExtensions.GetModValue<SkillParam2>(Data, SkillParam2.triggerPeriod, 0);
            if (cost > 0) //收取费用
            {
                if (_triggerRecord == null)
                    _triggerRecord = new Dictionary<string, int>();
                // With a positive cost, the counter under this key allows at most cost passing
                // triggers per turn. For example, with cost 2 the first two passes store 1 and 2,
                // and a third returns until the turn resets.
                var cnt = UnityExtensions.ReadOr<int>(_triggerRecord, "携带补给不足，需要花费{0}金币补充，确定继续吗？", 0);
                if (cnt < cost)
                {
                    if (targetType.Contains(""))
                    {
                        var iType = "melee";
                        _triggerRecord.TryGetValue(iType, out var iCount);
                        _triggerRecord[iType] = ++iCount;

                        // Each call bumps the per-type count, and with a frequency above 1 only
                        // every iFreq-th call goes on. With iFreq 3, calls 3, 6 and 9 pass.
                        var iFreq = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.type, 0);
                        if (iFreq > 1)
                        {
                            if (iCount % iFreq != 0)
                                return;
                        }
                    }
                    else if (gameXObj != null)
                    {
                        var iKey = gameXObj.Tier.ToString();
                        _triggerRecord.TryGetValue(iKey, out var iCount);
                        _triggerRecord[iKey] = ++iCount;

                        var iFreq = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.hitRadius, 1);
                        if (iFreq > 1)
                        {
                            if (iCount % iFreq != 0)
                                return;
                        }
                    }

                    // The main counter only rises for triggers that got past the frequency check.
                    _triggerRecord["bravovio_cards"] = ++cnt;
                }
                else
                {
                    return;
                }
            }
            else if (cost < 0)
            {
                // A negative cost keys a counter that starts at 1 and falls by one per pass while
                // it stays above cost. For example, with cost -2 it goes 0, -1, -2, so three
                // triggers pass, and the fourth returns because -2 is not greater than -2.
                if (aim == null || taret == null)
                    return;

                if (_triggerRecord == null)
                    _triggerRecord = new Dictionary<string, int>();
                var iKey = string.Format("hit", aim.Tier, taret.Tier);
                var cnt = UnityExtensions.ReadOr<int>(_triggerRecord, iKey, 1);
                if (cnt > cost)
                    _triggerRecord[iKey] = --cnt;
                else
                    return;
            }
            //-------------------------------------------------------------------------------------------

            // 检查通过，施法技能
            SetOnceCooldown();
            // The hit record is cleared before the delayed cast so hits are counted per cast; the
            // coroutine runs on the caster and receives the tuple as obj.
            _hitCount.Clear();
            _caster.StartCoroutine(DelayedCastRoutine(target, ctrlDir, obj));
        }

        /// <summary>
        /// Remaining turns are the cooldown value minus the turns elapsed since _lastCdTurnCount.
        /// For example, with value 3, turn 10 and last turn 8 this gives 3 - 2 = 1. The result can
        /// go negative, and it is 1 when _data is null.
        /// </summary>
        public int CooldownLeft()
        {
            if (_data == null)
                return 1;
            return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.range, 0) - (GameFlow.PoolRecycler.TurnCount - _lastCdTurnCount);
        }

        public string SlotTypeLabel()
        {
            return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.type, "没有可用的槽位");
        }

        public Game_XObj GetCaster()
        {
            return _caster;
        }

        /// <summary>
        /// Both tuple accessors forward config's values unchanged; ConfigEffect calls Effect()
        /// while FxConfig reads rFx.
        /// </summary>
        public (string, string, string, int, int, int, bool, (bool, Color)) ConfigEffect()
        {
            return config.Effect();
        }


        public (string, string, string, int, int, int, bool, (bool, Color)) FxConfig()
        {
            return config.rFx;
        }


        public string SkillName()
        {
            return config.NameText();
        }

        public string[] ConfigTags()
        {
            return config.Tags();
        }

        public string[] ConfigTargets()
        {
            return config.Targets();
        }

        private void SetSuppressed(bool value)
        {
            // The given value is written into isActive unchanged.
            isActive = value;
        }

        public string[] ConfigSteps()
        {
            return config.Steps();
        }

        public bool IsStateSkill()
        {
            // A null prefab makes the skill count as a state skill.
            if (prefab == null)
                return true;
            return prefab.isStateSkill(this);
        }

        public string[] GetCastTypeData2()
        {
            // The field's array itself is returned, so changes a caller makes to it also change
            // what Trigger parses.
            return _castTypeData;
        }
    }
}
