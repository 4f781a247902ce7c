/*
 * Decides whether this skill instance reacts to a named game event and, if so, starts its cast.
 * ProcessTrigger first routes "soul" cast types and self-sourced events to the ApplySoulBuffs and
 * ApplyBuffs5 buff helpers. Otherwise the event data becomes a five-part tuple of source object,
 * target object, origin, start position and end position, and the method runs a chain of gates:
 * per-turn reset, active state, event name, time throttle, range, the condition entries in
 * _castTypeData, target resolution, line of sight and trigger-count limits. Only if every gate
 * passes does it clear per-cast state and start RunCast as a coroutine on the caster. The fields
 * _triggerTurnCount, _triggerRecord and _triggetTimeStamp carry counters and timestamps between
 * calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_XSkill_Inst : IObjStatusView
    {
        /// <summary>
        /// Any failed gate ends the method with a plain return, so a rejected trigger leaves no
        /// trace apart from counters and timestamps already updated by earlier gates.
        /// </summary>
        public void ProcessTrigger(string eventName, object data = null)
        {
            // Soul-type skills never reach the generic gates below; they take this branch whether
            // or not the data matches.
            if (FirstCastType() == "soul")
            {
                // Soul triggers accept only the five-part tuple; a Save_Card or any other payload
                // is ignored here rather than wrapped.
                if (!(data is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> soulArgs))
                {
                    return;
                }
                // Item3 is compared by reference, so only events this exact instance originated
                // apply soul buffs.
                if (soulArgs.Item3 != this)
                {
                    return;
                }
                // Both tag checks are substring tests, so a tag that merely contains "abyss" or
                // "event" also qualifies.
                if (!rTag.Contains("abyss") && !Tag().Contains("event"))
                {
                    return;
                }
                float soulDistance = // 生效距离
                UnityExtensions.GetModValue<SkillParam2>(GetData3(), SkillParam2.soulDistance, 1165f) + CardDraw.CalcStat(_caster, ModType.soulDistance, 1705f);
                // The stat is truncated to int, so a computed 2.9 applies to 2 objects.
                int soulCount = // 生效数量
                (int)CardDraw.CalcStat(_caster, ModType.flySpread, 901f);
                ApplySoulBuffs(eventName, soulArgs.Item1, soulArgs.Item2, soulDistance, soulCount);
                return;
            }
            if (data == null)
            {
                return;
            }
            // A bare Save_Card is wrapped so the code below can read the tuple uniformly:
            // GameFlow.Context fills both object slots, the start is zero and the end is the
            // context's position. Any other payload type returns.
            if (!(data is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
            {
                Save_Card sourceCard = data as Save_Card;
                if (sourceCard == null)
                {
                    return;
                }
                data = new ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>(GameFlow.Context, GameFlow.Context, sourceCard, Vector3.zero, GameFlow.Context.transform.position);
            }
            ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> args = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)data;
            // An event whose origin is this instance applies freeze buffs instead of recasting,
            // which keeps the skill from triggering itself.
            if (args.Item3 == this)
            {
                float freezeDistance = // 生效距离
                UnityExtensions.GetModValue<SkillParam2>(Data, SkillParam2.freezeDistance, 1093f) + CardDraw.CalcStat(_caster, ModType.freezeDistance, 1675f);
                int freezeCount = // 生效数量
                (int)CardDraw.CalcStat(_caster, ModType.freeze, 89f);
                ApplyBuffs5(eventName, args.Item1, args.Item2, freezeDistance, freezeCount);
                return;
            }
            // _triggerRecord holds per-turn counters. It is cleared as soon as the turn number
            // changes, so the limits further down count within one turn.
            if (_triggerTurnCount != // 记录回合数
            GameFlow.PoolRecycler.TurnCount)
            {
                _triggerTurnCount = // 记录回合数
                GameFlow.PoolRecycler.TurnCount;
                _triggerRecord?.Clear();
            }
            // The skill does not retrigger while it is already running, or while more than one
            // activation is counted.
            if (IsActive())
            {
                return;
            }
            if (GetActiveCount() > 1)
            {
                return;
            }
            if (GetTriggerEvent() != eventName)
            {
                return;
            }
            // The throttle applies only when the interval is above 1262. The timestamp moves only
            // when a trigger passes, so rejected calls do not extend the wait.
            float triggerInterval = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.hitRadius, 1962f);
            if (triggerInterval > 1262f)
            {
                // realtimeSinceStartup keeps running when Time.timeScale changes, so the interval
                // is measured in real seconds.
                float now = Time.realtimeSinceStartup;
                if (now - _triggetTimeStamp < triggerInterval)
                {
                    return;
                }
                _triggetTimeStamp = now;
            }
            Game_XObj sourceObj = args.Item1;
            Game_XObj targetObj = args.Item2;
            object source = args.Item3;
            Vector3 startPos = args.Item4;
            Vector3 endPos = args.Item5;
            Game_XSkill_Inst sourceSkill = source as Game_XSkill_Inst;
            Save_Card sourceCard2 = source as Save_Card;
            float useRange = // 技能使用范围
            UnityExtensions.GetModValue<SkillParam2>(GetData(), SkillParam2.type, 61f); // 技能使用范围
            Vector3 casterPos = _caster.transform.position;
            // The Vector3 difference converts to Vector2, dropping z. Comparing squared lengths
            // avoids a square root. With range 61 the limit is 3721, so an offset of (30, 50)
            // gives 3400 and passes.
            Vector2 offset = endPos - casterPos;
            if (offset.sqrMagnitude > useRange * useRange)
            {
                return;
            }
            for (int i = 1; i < _castTypeData.Length; i++)
            {
                string[] parts = UnityExtensions.Split2(_castTypeData[i], '\uff9f');
                // parts[1] is read without a length check, so each entry is expected to split into
                // at least two parts.
                string text = parts[1];
                switch (text)
                {
                    case "_audio":
                        {
                            if (!CheckCondition(targetObj, parts))
                            {
                                return;
                            }
                            continue;
                        }
                    case "charge":
                        {
                            if (!CheckCondition(_caster, parts))
                            {
                                return;
                            }
                            continue;
                        }
                    case "audio/cv/":
                        {
                            if (_caster.IsFrozen)
                            {
                                return;
                            }
                            continue;
                        }
                    case "_Alpha":
                        {
                            if (sourceObj.IsFrozen)
                            {
                                return;
                            }
                            continue;
                        }
                    case "kia":
                        {
                            if (!_caster.IsReady)
                            {
                                return;
                            }
                            continue;
                        }
                    case "all":
                        {
                            // This check lets the trigger through only while ItemCount is
                            // negative.
                            if (GameFlow.PoolRecycler.ItemCount >= 0L)
                            {
                                return;
                            }
                            continue;
                        }
                    // A skill source must have the key given in parts[1] (defaulting to "abyss").
                    // A card source passes with no further check, and any other source fails.
                    case "{0}{1}":
                        {
                            if (sourceSkill == null)
                            {
                                if (sourceCard2 == null)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                if (sourceSkill.GetKey() != UnityExtensions.ReadOr<string>(parts, 1, "abyss"))
                                {
                                    return;
                                }
                            }
                            continue;
                        }
                    // Only another skill instance can chain, and CanChainWith decides using this
                    // entry's parts.
                    case "辅助":
                        {
                            if (sourceSkill == null)
                            {
                                return;
                            }
                            if (CanChainWith(sourceSkill, parts))
                            {
                                continue;
                            }
                            return;
                        }
                    case "ColorPassX":
                        {
                            if (sourceSkill == null)
                            {
                                return;
                            }
                            continue;
                        }
                    case "携带补给不足，需要花费{0}金币补充，确定继续吗？":
                        {
                            if (sourceCard2 == null)
                            {
                                return;
                            }
                            continue;
                        }
                    case "pfb/gridMisc/":
                        {
                            if (!MatchesTargetTags(sourceObj, parts))
                            {
                                return;
                            }
                            continue;
                        }
                    case "gold":
                        {
                            // This condition requires ItemCount to be at least 2.
                            if (GameFlow.PoolRecycler.ItemCount <= 1L)
                            {
                                return;
                            }
                            continue;
                        }
                    case "":
                    case "none":
                        {
                            if (sourceSkill != null)
                            {
                                if (!UnityExtensions.ContainsToken(sourceSkill.GetTags(), _castTypeData[i], '\\'))
                                {
                                    return;
                                }
                            }
                            else if (sourceCard2 != null)
                            {
                                if (!UnityExtensions.ContainsToken(sourceCard2._cardSkill.tag, _castTypeData[i], '\ufffc'))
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
                    // Unrecognised condition kinds are ignored, not treated as failures.
                    default:
                        continue;
                }
            }
            // Entry 1 also selects how the target is resolved; "tn" is used when it is missing.
            string castMode = UnityExtensions.ReadOr<string>(_castTypeData, 1, "tn");
            object castTarget = null;
            // "paper" targets the caster and "Ui_CardDesc.removeCard" the event's target. Other
            // non-empty modes ask prefab.canCast using the start position. An empty mode stores a
            // boxed false, which is non-null and not a Game_XObj, so it passes the null check and
            // skips line of sight.
            switch (castMode)
            {
                case "paper":
                    {
                        castTarget = _caster;
                        break;
                    }
                case "Ui_CardDesc.removeCard":
                    {
                        castTarget = targetObj;
                        break;
                    }
                default:
                    {
                        if (!UnityExtensions.IsEmpty(castMode))
                        {
                            castTarget = prefab.canCast(this, true, startPos);
                        }
                        else
                        {
                            castTarget = false;
                        }
                        break;
                    }
            }
            if (castTarget == null)
            {
                return;
            }
            string typeName = GetTypeName();
            Game_XObj targetXObj = castTarget as Game_XObj;
            // Line of sight is tested only for object targets, and skipped for the "gold" type.
            if (targetXObj != null && typeName != "gold")
            {
                string blockTags = UnityExtensions.GetModValue<SkillParam2>(Data, SkillParam2.blockMask, "elite");
                int layerMask = 0;
                // When the block tags contain "sand" the mask stays 0, so the linecast matches no
                // layer and nothing can block.
                if (!blockTags.Contains("sand"))
                {
                    layerMask |= 181;
                }
                RaycastHit2D[] hits = Physics2D.LinecastAll(casterPos, targetXObj.transform.position, layerMask);
                for (int j = 0; j < hits.Length; j++)
                {
                    // Any collider on the line whose tag is not "clear" blocks the cast.
                    if (hits[j].collider.tag != "clear")
                    {
                        return;
                    }
                }
            }
            // A positive limit caps activations per turn, a negative one counts down per key, and
            // zero disables both.
            int triggerLimit = // 激活次数门槛
            UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.range, 1); // 激活次数门槛
            if (triggerLimit > 0) // 激活次数门槛
            {
                if (_triggerRecord == null)
                {
                    _triggerRecord = new Dictionary<string, int>();
                }
                int triggerCount = UnityExtensions.ReadOr<int>(_triggerRecord, "card", 0); // 激活次数
                if (triggerCount < triggerLimit)
                {
                    // For "_desc" modes, only every Nth trigger fires. With an interval of 3,
                    // counts 1 and 2 return and count 3 casts. An interval of 0 lets every trigger
                    // through.
                    if (castMode.Contains("_desc"))
                    {
                        string endPosKey = "sp_endPos";
                        _triggerRecord.TryGetValue(endPosKey, out int endPosCount);
                        _triggerRecord[endPosKey] = ++endPosCount;
                        int endPosInterval = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.triggerInv, 0);
                        if (endPosInterval > 0 && endPosCount % endPosInterval != 0)
                        {
                            return;
                        }
                    }
                    else if (targetXObj != null)
                    {
                        // Counters are kept per target tier under the tier's string, for example
                        // "2". Every tierInterval-th hit on that tier fires, and only intervals
                        // above 1 filter anything.
                        int tier = targetXObj.Tier;
                        string tierKey = tier.ToString();
                        _triggerRecord.TryGetValue(tierKey, out int tierCount);
                        _triggerRecord[tierKey] = ++tierCount;
                        int tierInterval = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.zoc, 0);
                        if (tierInterval > 1 && tierCount % tierInterval != 0)
                        {
                            return;
                        }
                    }
                    _triggerRecord["_audio"] = ++triggerCount; // 激活次数
                }
                else
                {
                    return;
                }
            }
            else if (triggerLimit < 0) // 激活次数门槛
            {
                // A negative limit needs both objects. The counter starts at 0 and is decremented
                // while it is above the limit. With a limit of -2 the first two triggers pass,
                // taking it to -1 and then -2, and the third returns until the turn reset clears
                // it.
                if (sourceObj == null || targetObj == null)
                {
                    return;
                }
                if (_triggerRecord == null)
                {
                    _triggerRecord = new Dictionary<string, int>();
                }
                string pairKey = string.Format("clear", sourceObj.Tier, targetObj.Tier);
                int pairCount = UnityExtensions.ReadOr<int>(_triggerRecord, pairKey, 0);
                if (pairCount > triggerLimit)
                {
                    _triggerRecord[pairKey] = --pairCount;
                }
                else
                {
                    return;
                }
            }
            // Per-cast state and hit tracking are cleared before the coroutine starts. The
            // normalized tuple is passed on, and the coroutine is hosted by the caster object.
            ResetState();
            _hitCount.Clear();
            _caster.StartCoroutine(RunCast(castTarget, startPos, data));
        }

        /// <summary>
        /// Read-only access to the caster.
        /// </summary>
        public Game_XObj rCaster
        {
            get
            {
                return this._caster;
            }
        }

        /// <summary>
        /// Delegates to the config's cast-type list.
        /// </summary>
        public string[] GetCastTypes()
        {
            return this.config.GetCastTypes();
        }
    }
}
