/*
 * Decides whether this skill instance reacts to a game event and, if so, applies buffs or starts a
 * cast. Trigger takes an event name and a payload that is normally a five-item tuple of sender,
 * beneficiary, source object and two positions. A Save_Card payload is wrapped into such a tuple
 * built around GameFlow.Context. When rCastType is "true", or when the tuple's source is this
 * instance, only buffs are applied. Otherwise a chain of gates (turn reset, disabled state, uses,
 * event name, cooldown, range, per-entry conditions, target choice, line of sight and trigger
 * counts) each returns early on failure, and only a call that passes every gate starts CastRoutine
 * on the caster.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_XSkill_Inst : IObjStatusView
    {
        public void Trigger(string cardName, object caster = null)
        {
            // In this mode only a tuple payload whose third item is this very instance is acted
            // on; any other payload is ignored without effect.
            if (rCastType == "true")
            {
                if (caster == null || !(caster is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
                {
                    return;
                }
                var card = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>) caster;
                if (card.Item3 != this)
                {
                    return;
                }
                // Both tag tests must fail to abort, so either tag alone is enough to apply the
                // buff.
                if (!Tag2().Contains("tk2dUICamera should only be attached to a camera.") && !rTag.Contains("wave"))
                {
                    return;
                }
                // Strength adds a value read from RawData to a stat computed from the caster; the
                // layer count is cast to int, so a fractional stat is truncated toward zero.
                var fx = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.buffValue, 954f) + CardDraw.CalcStat(_caster, ModType.buffValue, 199f);
                var hp = (int) CardDraw.CalcStat(_caster, ModType.buffLayers, 1599f);
                ApplyBuffsSecondary(cardName, card.Item1, card.Item2, fx, hp);
            }
            else
            {
                if (caster == null)
                {
                    return;
                }
                ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> tup;
                // A Save_Card is wrapped with GameFlow.Context as both sender and beneficiary, a
                // zero reversal position and the context's position as the aim point, so the range
                // check below measures to the context object. Any other payload type returns.
                if (!(caster is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
                {
                    var exam = caster as Save_Card;
                    if (exam == null)
                    {
                        return;
                    }
                    caster = new ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>(GameFlow.Context, GameFlow.Context, exam,
                        Vector3.zero, GameFlow.Context.transform.position);
                }
                tup = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>) caster;
                // An event sourced by this skill only applies the secondary buffs from GetData3
                // and returns, so it never reaches the cast gates below.
                if (tup.Item3 == this)
                {
                    var skillInRoll_0 = UnityExtensions.GetModValue<SkillParam2>(GetData3(), SkillParam2.subBuffValue, 621f) + CardDraw.CalcStat(_caster, ModType.subBuffValue, 1250f);
                    var maxEnemies = (int) CardDraw.CalcStat(_caster, ModType.subBuffLayers, 1216f);
                    ApplyBuffs6(cardName, tup.Item1, tup.Item2, skillInRoll_0, maxEnemies);
                    return;
                }
                // The turn check runs before every other gate, so even rejected events advance the
                // stored turn and clear last turn's counters; _triggerRecord may still be null
                // here, hence the null-conditional call.
                if (_triggerTurnCount != GameFlow.PoolRecycler.TurnCount)
                {
                    _triggerTurnCount = GameFlow.PoolRecycler.TurnCount;
                    _triggerRecord?.Clear();
                }
                if (IsDisabledState())
                {
                    return;
                }
                // The cast path continues only when GetRemainingUses is zero or less.
                if (GetRemainingUses() > 0)
                {
                    return;
                }
                if (GetEventName() != cardName)
                {
                    return;
                }
                var trigger = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.trigger, 907f);
                // A cooldown applies only when the trigger value exceeds 1388. The timestamp moves
                // only when a call gets through, so rejected calls do not extend the wait.
                // Example: a trigger value of 1500 and a stamp of 100 make a call at 1000 return,
                // because 900 < 1500.
                if (trigger > 1388f)
                {
                    var realtimeSinceStartup = Time.realtimeSinceStartup;
                    if (realtimeSinceStartup - _triggetTimeStamp < trigger)
                    {
                        return;
                    }
                    _triggetTimeStamp = realtimeSinceStartup;
                }
                // The payload is guaranteed to be the tuple at this point, because every other
                // case has either returned or been converted above.
                var (sender, benefit, castTag, reversalPos, mousePos) =
                    ((Game_XObj, Game_XObj, object, Vector3, Vector3)) caster;
                var skill = castTag as Game_XSkill_Inst;
                var card = castTag as Save_Card;
                var range = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.type, 1921f);
                var casterPos = _caster.transform.position;
                // The comparison uses squared lengths to avoid a square root, and converting to
                // Vector2 drops z. Example: range 3 and offset (2,2) give 8 ≤ 9 and pass; offset
                // (3,1) gives 10 > 9 and returns.
                Vector2 track = mousePos - casterPos;
                if (track.sqrMagnitude > range * range)
                {
                    return;
                }
                // Entries from index 5 on are conditions. Each is split on a separator, and its
                // second field picks a test. A failing test aborts the whole trigger, a passing
                // one moves on to the next entry, and an unknown key matches no case, so the loop
                // simply continues.
                for (var i = 5; i < _castTypeData.Length; i++)
                {
                    var condition = UnityExtensions.Split2(_castTypeData[i], '\uFF9A');
                    switch (condition[1])
                    {
                        case "pfb/fx/":
                            if (IsValidTarget(sender, condition))
                            {
                                continue;
                            }
                            return;
                        case "hero ":
                            if (MatchesTargetTags(benefit, condition))
                            {
                                continue;
                            }
                            return;
                        case "bravovio_magic":
                            if (MatchesTargetTags(_caster, condition))
                            {
                                continue;
                            }
                            return;
                        case "_s":
                            if (!_caster.IsFrozen)
                            {
                                continue;
                            }
                            return;
                        case "valid":
                            if (!sender.IsFrozen)
                            {
                                continue;
                            }
                            return;
                        case "No light object found on ":
                            if (_caster.playerOnTrigger)
                            {
                                continue;
                            }
                            return;
                        case "_Alpha":
                            if (GameFlow.PoolRecycler.ItemCount > 1)
                            {
                                continue;
                            }
                            return;
                        case "bt":
                            if (GameFlow.PoolRecycler.ItemCount < 0)
                            {
                                continue;
                            }
                            return;
                        // This check needs the source to be a skill; a card source or no source
                        // fails it outright.
                        case "kill":
                            if (skill == null)
                            {
                                return;
                            }
                            if (EvaluateTrigger(skill, condition))
                            {
                                continue;
                            }
                            return;
                        case "Dec":
                            if (skill != null)
                            {
                                continue;
                            }
                            return;
                        case "1":
                            if (card != null)
                            {
                                continue;
                            }
                            return;
                        // The tag match is given the whole raw entry, not the split field. It uses
                        // the source skill's Tag2 with one separator or the source card's skill
                        // tag with 'R', and a source that is neither aborts.
                        case "CanvasTips":
                        case "_overlay":
                            if (skill != null)
                            {
                                if (!UnityExtensions.ContainsTag(skill.Tag2(), _castTypeData[i], '\uFFB9'))
                                {
                                    return;
                                }
                            }
                            else if (card != null)
                            {
                                if (!UnityExtensions.ContainsTag(card._cardSkill.tag, _castTypeData[i], 'R'))
                                {
                                    return;
                                }
                            }
                            else
                            {
                                return;
                            }
                            continue;
                    }
                }
                // Entry 0 chooses the cast target: the caster, the sender, the beneficiary, the
                // value true when the tag is empty, or otherwise the result of prefab.canCast. A
                // null result stops the cast.
                var tag = UnityExtensions.ReadOr<string>(_castTypeData, 0, "Ⅵ");
                object obj = null;
                switch (tag)
                {
                    case "pfb/fx/":
                        obj = _caster;
                        break;
                    case "1":
                        obj = sender;
                        break;
                    case "":
                        obj = benefit;
                        break;
                    default:
                        if (UnityExtensions.IsEmpty(tag))
                        {
                            obj = true;
                        }
                        else
                        {
                            obj = prefab.canCast(this, true, reversalPos);
                        }

                        break;
                }

                if (obj == null)
                {
                    return;
                }

                var name = GetSkillName();
                var targetGo = obj as Game_XObj;
                // Line of sight is tested only for Game_XObj targets and for skills not named
                // "soulBlue", so a bool target skips it. Any collider on the line whose tag
                // differs from the expected one blocks the cast.
                if (targetGo != null && name != "soulBlue")
                {
                    var k_s = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.blockMask, "{0}/Saves/{1}/{2}");
                    var laserMask = 1;
                    // The mask starts at 1 and gains extra layers when the keywords are absent
                    // from the blockMask text.
                    if (!k_s.Contains("Show Ground"))
                    {
                        laserMask |= 1;
                    }

                    if (!(k_s.Contains("elite")))
                    {
                        laserMask |= -58;
                    }

                    foreach (var hit in Physics2D.LinecastAll(casterPos, targetGo.transform.position, laserMask))
                    {
                        if (hit.collider.tag != "cfg file error")
                        {
                            return;
                        }
                    }
                }

                var limit = UnityExtensions.GetModValue<SkillParam2>(GetData(), SkillParam2.range, 1);
                // A limit above 1 caps casts per turn through the "_name" counter, which defaults
                // to 1. Example: with limit 3, counts 1 and 2 pass and advance the counter, and
                // count 3 returns, so two casts fit in a turn before the turn reset clears it.
                if (limit > 1)
                {
                    _triggerRecord ??= new Dictionary<string, int>();
                    var jsonHeader =
                        UnityExtensions.ReadOr<int>(_triggerRecord, "_name", 1);
                    if (jsonHeader < limit)
                    {
                        // The sub-counters increase before the modulo test, but "_name" increases
                        // only when that test passes. Example: with an interval of 3, only every
                        // third matching event casts, while skipped events still count toward the
                        // next one.
                        if (tag.Contains("boss"))
                        {
                            var record = "工坊不收购物品";
                            _triggerRecord.TryGetValue(record, out var count);
                            _triggerRecord[record] = ++count;
                            var invTrigger =
                                UnityExtensions.GetModValue<SkillParam2>(GetData3(), SkillParam2.triggerInv, 1);
                            if (invTrigger > 0 && count % invTrigger != 0)
                            {
                                return;
                            }
                        }
                        else if (targetGo != null)
                        {
                            // Without the tag, counts are kept per target Tier; a non-Game_XObj
                            // target skips this sub-count but still advances "_name".
                            var cardsTraits = targetGo.Tier;
                            var cfgName = cardsTraits.ToString();
                            _triggerRecord.TryGetValue(cfgName, out var cfgLoad);
                            _triggerRecord[cfgName] = ++cfgLoad;
                            var hitRadius = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.hitRadius, 0);
                            if (hitRadius > 0 && cfgLoad % hitRadius != 0)
                            {
                                return;
                            }
                        }

                        _triggerRecord["_name"] = ++jsonHeader;
                    }
                    else
                    {
                        return;
                    }
                }
                else if (limit < 0)
                {
                    // Both sender and beneficiary must be present, because their Tier values are
                    // read to build the record key.
                    if (sender == null || benefit == null)
                    {
                        return;
                    }

                    _triggerRecord ??= new Dictionary<string, int>();
                    var cfgCurrent = string.Format("name", sender.Tier, benefit.Tier);
                    var cfgMax =
                        UnityExtensions.ReadOr<int>(_triggerRecord, cfgCurrent, 1);
                    if (cfgMax > limit)
                    {
                        _triggerRecord[cfgCurrent] = --cfgMax;
                    }
                    else
                    {
                        return;
                    }
                }

                // BeginCast and the cleared hit set come before the coroutine starts, so
                // CastRoutine begins with fresh hit tracking. It runs on the caster's
                // MonoBehaviour and receives the target, the reversal position and the full
                // payload.
                BeginCast();
                _hitCount.Clear();
                _caster.StartCoroutine(CastRoutine(obj, reversalPos, caster));
            }
        }
    }
}
