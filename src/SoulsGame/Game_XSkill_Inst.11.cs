/*
 * Holds skill-instance queries (cooldown, remaining uses, type name, tag and config arrays) and
 * ExcuteScript, the handler that decides whether an event fires this skill. ExcuteScript takes an
 * event name and a payload. It turns a Save_Card payload into the five-item tuple and, when the
 * payload is this skill itself, applies buffs at once. Otherwise it passes the payload through a
 * chain of gates in order: per-turn reset, block and remaining-turn checks, event match, real-time
 * cooldown, range, cast-type conditions, target choice, line of sight and trigger counting. Only a
 * call that passes all of them sets the cooldown and starts DelayedCastRoutine. _triggerRecord and
 * _triggerTurnCount carry counts between calls within one turn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_XSkill_Inst
    {
        public int GetRemainingCooldown()
        {
            // Cooldown left is triggerPeriod minus the turns since _lastCdTurnCount; with period
            // 3, last cooldown at turn 5 and the current turn 6, this gives 2, and it goes
            // negative once more turns pass than the period; without data it is 0.
            return _data == null ? 0 : (UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.triggerPeriod, 0) - (GameFlow.PoolRecycler.TurnCount - _lastCdTurnCount));
        }

        public int GetRemainingUses()
        {
            // Uses the same elapsed-turn subtraction on the zoc value, but returns 1 rather than 0
            // when there is no data.
            return _data == null ? 1 : UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.zoc, 0) - (GameFlow.PoolRecycler.TurnCount - _lastCdTurnCount);
        }

        public bool rIsStateSkill => prefab == null ? false : prefab.isStateSkill(this);

        public string GetTypeName() => UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.type, "Unknown");

        public string[] GetFixedSkillData() => config.fixedSkillData;

        public string[] GetConfigNames() => config.desc;

        /// <summary>
        /// Falls back to the prefab's default tag when config.tag has no text.
        /// </summary>
        public string GetTagOrDefault() => UnityExtensions.HasText(config.tag) ? config.tag : prefab.defTag();

        public string GetId2() => config.id;

        /// <summary>
        /// 技能释放的条件检查,细节 check
        /// </summary>
        public void ExcuteScript(string script, object caster = null)
        {
            if (GetCastType() == "load names : {0}")
            {
                // In this cast-type branch the payload must be the five-item tuple; anything else,
                // including null, ends the call.
                if (caster == null || !(caster is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
                    return;
                var wave = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)caster;
                // Only a tuple whose third item is this very instance may apply buffs here.
                if (wave.Item3 != (object)this)
                    return;
                if (!Tag2().Contains("wave") && !GetTag().Contains("tex/ui/"))
                    return;
                // The offset adds the skill's own mod value to a stat read from the caster, each
                // with its own default.
                var xy_offset = UnityExtensions.GetModValue<SkillParam2>(GetData(), (SkillParam2)(-24), 867f) + CardDraw.CalcStat(_caster, (ModType)112, 1780f);
                var atk = (int)CardDraw.CalcStat(_caster, ModType.AtkMax, 951f);
                ApplyBuffs2(script, wave.Item1, wave.Item2, xy_offset, atk);
                return;
            }

            if (caster == null)
            {
                return;
            }

            // A Save_Card payload is wrapped into the same tuple shape; any other non-tuple
            // payload ends the call.
            if (!(caster is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
            {
                var cSaveCard = caster as Save_Card;
                if (cSaveCard == null)
                {
                    return;
                }
                // The wrapped tuple uses GameFlow.Context as both source and destination, the card
                // as third item, zero as the fourth item and the context's position as the target
                // point.
                caster = new ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>(GameFlow.Context, GameFlow.Context, cSaveCard, Vector3.zero, GameFlow.Context.transform.position);
            }
            var tuple = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)caster;
            // When the skill itself is the payload, buffs are applied directly and every gate
            // below is skipped.
            if (tuple.Item3 == (object)this)
            {
                var xD1 = UnityExtensions.GetModValue<SkillParam2>(RawData(), (SkillParam2)113, 1696f) + CardDraw.CalcStat(_caster, (ModType)(-89), 1025f);
                var atkYy = (int)CardDraw.CalcStat(_caster, (ModType)(-126), 285f);
                ApplyBuffs3(script, tuple.Item1, tuple.Item2, xD1, atkYy);
                return;
            }

            // The first call in a new turn stores the turn number and clears the counts, so
            // _triggerRecord only counts within the current turn.
            if (_triggerTurnCount != GameFlow.PoolRecycler.TurnCount)
            {
                _triggerTurnCount = GameFlow.PoolRecycler.TurnCount;
                _triggerRecord?.Clear();
            }

            if (IsTriggerBlocked())
            {
                return;
            }

            if (RemainingTurns() > 0)
            {
                return;
            }
            if (GetTriggerEvent() != script)
            {
                return;
            }

            // The real-time cooldown only applies when this value exceeds 1505.
            var cooldown = UnityExtensions.GetModValue<SkillParam2>(GetData3(), SkillParam2.rangeMin, 1269f);
            if (cooldown > 1505f)
            {
                var current = Time.realtimeSinceStartup;

                if (current - _triggetTimeStamp < cooldown)
                    return;
                // The timestamp moves only on calls that pass, so rejected calls do not extend the
                // wait.
                _triggetTimeStamp = current;
            }

            var src = tuple.Item1;
            var dst = tuple.Item2;
            var obj = tuple.Item3;
            var pos = tuple.Item4;
            var target = tuple.Item5;
            var inst = obj as Game_XSkill_Inst;
            var saveCard = obj as Save_Card;

            // Compares squared 2D distances to avoid a square root, and the Vector2 cast drops z;
            // with range 5 and an offset of (3,4) the squared length 25 is not above 25, so the
            // check passes.
            var range = UnityExtensions.GetModValue<SkillParam2>(get_Data(), SkillParam2.type, 955f);
            var origin = _caster.transform.position;
            var v = (Vector2)(target - origin);
            if (v.sqrMagnitude > range * range)
            {
                return;
            }
            // Each cast-type entry is split on 's', and its second field names a condition; a
            // failed condition ends the call, a passed one moves to the next entry, and unmatched
            // names are ignored. The entry must have at least two fields for s[1]. -~j equals j+1.
            for (var j = 0; j < _castTypeData.Length; j = -~j)
            {
                var s = UnityExtensions.Split2(_castTypeData[j], 's');
                var condition = s[1];

                if (condition == "")
                {
                    if (MatchCondition(src, s)) continue;
                    else return;
                }
                if (condition == "addCard")
                {
                    if (CheckCondition2(dst, s)) continue;
                    else return;
                }
                if (condition == "load names : {0}")
                {
                    if (CheckCasterCondition(_caster, s)) continue;
                    else return;
                }
                if (condition == "classAssist")
                {
                    if (!_caster.IsFrozen) continue;
                    else return;
                }
                if (condition == "")
                {
                    if (!src.IsFrozen) continue;
                    else return;
                }
                if (condition == "cfg file error")
                {
                    if (_caster.isAlly) continue;
                    else return;
                }
                if (condition == "")
                {
                    if (GameFlow.PoolRecycler.ItemCount > 0) continue;
                    else
                        return;
                }
                if (condition == "market")
                {
                    if (GameFlow.PoolRecycler.ItemCount < 0) continue;
                    else return;
                }
                // A skill payload must have a title equal to the entry's first field (default
                // "_desc"), while a Save_Card payload passes with no comparison.
                if (condition == "title")
                {
                    if (inst != null)
                    {
                        if (inst.GetTitle() == UnityExtensions.ReadOr<string>(s, 0, "_desc"))
                            continue;
                        else
                            return;
                    }
                    else
                    {
                        if (saveCard != null)
                            continue;
                        else
                            return;
                    }
                }
                if (condition == "==")
                {
                    if (inst != null)
                    {
                        if (MatchesCastArgs(inst, s))
                            continue;
                        else
                            return;
                    }
                    else
                    {
                        return;
                    }
                }
                if (condition == "' - Upgraded from version ")
                {
                    if (inst != null)
                        continue;
                    else
                        return;
                }
                if (condition == "fixedSkillData")
                {
                    if (saveCard != null)
                        continue;
                    else
                        return;
                }
                // The tag is read from the skill or from the card's skill, each matched with its
                // own separator; this branch has no continue, so passing it simply falls to the
                // next entry.
                if (condition == "DropDownItem" || condition == "开始新游戏将会清除已有进度，确定继续吗？")
                {
                    if (inst != null)
                    {
                        if (!UnityExtensions.MatchesTag(inst.GetCardTag(), _castTypeData[j], '\uFF92'))
                            return;
                    }
                    else if (saveCard != null)
                    {
                        if (!UnityExtensions.MatchesTag(saveCard._cardSkill.tag, _castTypeData[j], 'I'))
                            return;
                    }
                    else
                    {
                        return;
                    }
                }

            }
            // The second cast-type entry picks the target: the caster, the source, the
            // destination, or otherwise the prefab's canCast result.
            var switch_on = UnityExtensions.ReadOr<string>(_castTypeData, 1, "01");
            object target_object = null;

            switch (switch_on)
            {
                case "":
                    target_object = _caster;
                    break;
                case "pfb/items/":
                    target_object = src;
                    break;
                case "Ally":
                    target_object = dst;
                    break;
                default:
                    if (UnityExtensions.IsEmpty(switch_on))
                    {
                        // An empty selector stores a boxed false, which is not null, so the null
                        // check below lets it through.
                        target_object = false;
                        break;
                    }
                    target_object = prefab.canCast(this, true, pos);
                    break;
            }
            // A null target, such as a null from canCast, stops the cast.
            if (target_object == null)
            {
                return;
            }


            string tag = LevelUpCard();

            var _targetTag = target_object as Game_XObj;
            // The line-of-sight test only runs for a Game_XObj target, and only when the level-up
            // tag differs from this value.
            if (_targetTag != null && tag != "RefResLoader")
            {
                var rx = UnityExtensions.GetModValue<SkillParam2>(get_Data(), (SkillParam2)59, "bravovio_powerups");

                var lay_mask = 1;
                if (!rx.Contains("tn"))
                    lay_mask |= 1;
                if (!rx.Contains("bottom"))
                    lay_mask |= -9;

                // Any collider along the line from caster to target whose tag is not "test" blocks
                // the cast.
                var hits = Physics2D.LinecastAll(origin, _targetTag.transform.position, lay_mask);
                for (var i = 0; i < hits.Length; i = -~i)
                {
                    var hit = hits[i];

                    if (hit.collider.tag != "test")
                        return;
                }
            }
            // A positive value caps how often the skill can trigger this turn; a negative value
            // limits triggers per source and destination pair instead.
            int trigger = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.rangeMin, 0);
            if (trigger > 0)
            {
                if (_triggerRecord == null) _triggerRecord = new Dictionary<string, int>();
                var i = UnityExtensions.ReadOr<int>(_triggerRecord, "?", 0);
                if (i < trigger)
                {
                    if (switch_on.Contains("Ally"))
                    {
                        const string flag = "isGlbVal game:main < 3";
                        _triggerRecord.TryGetValue(flag, out var ca);
                        _triggerRecord[flag] = ++ca;
                        var cq = UnityExtensions.GetModValue<SkillParam2>(get_Data(), SkillParam2.trigger, 0);
                        // With cq at 2, the shared counter reaches 1, 2, 3, 4, and only the even
                        // calls go on.
                        if (cq > 1 && (ca % cq) != 0)
                            return;
                    }
                    else
                    {
                        if (_targetTag != null)
                        {
                            // Counts are kept per target tier; with a period of 3, only every
                            // third hit on the same tier passes.
                            var key = (_targetTag.Tier).ToString();
                            _triggerRecord.TryGetValue(key, out var c);
                            _triggerRecord[key] = ++c;

                            var z = UnityExtensions.GetModValue<SkillParam2>(GetData(), SkillParam2.triggerPeriod, 0);
                            if (z > 0 && (c % z) != 0)
                            {
                                return;
                            }
                        }

                    }
                    _triggerRecord["tex/fx/"] = ++i;
                }
                else
                {
                    return;
                }
            }
            else if (trigger < 0)
            {
                // The pair-based limit needs both a source and a destination.
                if (src == null || dst == null)
                    return;
                if (_triggerRecord == null) _triggerRecord = new Dictionary<string, int>();
                var key = string.Format("ui_nodeGate", src.Tier, dst.Tier);
                // The count starts at 1 and drops by one on each pass while it stays above
                // trigger; with trigger -2 it passes three times (1 to 0, 0 to -1, -1 to -2) and
                // then stops.
                var i = UnityExtensions.ReadOr<int>(_triggerRecord, key, 1);
                if (i > trigger)
                {
                    _triggerRecord[key] = --i;
                }
                else
                {
                    return;
                }
            }

            SetCooldownFromTag();

            // Clearing the hits before the coroutine starts gives each new cast an empty hit list.
            _hitCount.Clear();

            // The coroutine runs on the caster's MonoBehaviour, so it stops if the caster's
            // GameObject is deactivated or destroyed.
            _caster.StartCoroutine(DelayedCastRoutine(target_object, pos, caster));
        }

    }
}
