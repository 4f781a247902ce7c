/*
 * Decides whether a skill instance may start, either on demand or in response to a game event, and
 * reports its cooldown, state and display data (name, styles and effect data are read from
 * config). TryActivate and the event-driven path of HandleEvent end the same way: they reset
 * cooldown state, clear _hitCount and start a cast coroutine on the caster. HandleEvent turns
 * every payload into a five-item tuple (source, target, origin, cast position, hit position). It
 * then runs a chain of gates and returns early at the first that fails. _triggerRecord holds
 * per-turn trigger counts and is emptied whenever the turn counter on GameFlow.PoolRecycler
 * changes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using JsonFx.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable CS0414
#pragma warning disable CS0219

namespace SoulsGame
{
    public partial class Game_XSkill_Inst : IMessageReceiver
    {
        public (string, string, string, int, int, int, bool, (bool, Color)) GetTitleStyle()
        {
            return config.GetTitleStyle();
        }

        /// <summary>
        /// Returns true only from the two early exits (already active, or more than one cooldown
        /// turn left). It returns false both when canCast finds no target and after a cast has been
        /// started.
        /// </summary>
        public bool TryActivate(bool autoTarget = true, Vector3 ctrlDir = default)
        {
            if (rIsActive)
            {
                return true;
            }
            if (CdTurnsLeft() > 1)
            {
                return true;
            }
            // canCast picks the target from autoTarget and ctrlDir, and a null result means
            // nothing may be cast.
            object target = prefab.canCast(this, autoTarget, ctrlDir);
            if (target == null)
            {
                return false;
            }
            // The cooldown is reset and the hit log is cleared before the coroutine starts, so the
            // new cast counts hits from zero. The coroutine runs on the caster's MonoBehaviour, so
            // it stops if that object is disabled or destroyed.
            ResetCooldown();
            _hitCount.Clear();
            _caster.StartCoroutine(CastRoutine(target, ctrlDir, null));
            return false;
        }

        public Game_XObj GetCaster()
        {
            return _caster;
        }

        public bool IsReadyToTrigger()
        {
            // All three values must be set explicitly for this to pass. With defaults, once is 1
            // (not <= 0) and passive is 0 (not > 1), so it returns false; auto passes with its
            // default of 0.
            return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.once, 1) <= 0
                && UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.auto, 0) <= 1
                && UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.passive, 0) > 1;
        }

        public void HandleEvent(string evtName, object evtData = null)
        {
            // The branch is chosen by CurrentEvent(), not by evtName. evtName is only forwarded to
            // ApplyBuffs.
            if (CurrentEvent() == "create")
            {
                if (!(evtData is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> created))
                {
                    return;
                }
                // Only creations whose origin (Item3) is this very instance apply the creation
                // buffs.
                if (created.Item3 != this)
                {
                    return;
                }
                // Either Tag2 containing "boss" or GetTag2 containing "Level up" is enough to
                // continue.
                if (!Tag2().Contains("boss") && !GetTag2().Contains("Level up"))
                {
                    return;
                }
                float createDmg = UnityExtensions.GetModValue<SkillParam2>(Data, SkillParam2.createDmg, 935f)
                    + CardDraw.CalcStat(_caster, ModType.randAtkM, 447f);
                // The cast to int truncates, so a stat of 2.9 gives 2 hits.
                int createHits = (int)CardDraw.CalcStat(_caster, ModType.reflect, 1015f);
                ApplyBuffs(evtName, created.Item1, created.Item2, createDmg, createHits);
                return;
            }

            if (evtData == null)
            {
                return;
            }
            // 卡牌事件转换为统一的参数格式
            if (!(evtData is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
            {
                // A card payload is wrapped with GameFlow.Context as both source and target and
                // the card as origin. The context position becomes the hit position, which the
                // range check below measures.
                var card = evtData as Save_Card;
                if (card == null)
                {
                    return;
                }
                evtData = new ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>(
                    GameFlow.Context, GameFlow.Context, card, Vector3.zero, GameFlow.Context.transform.position);
            }

            var evt = (ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)evtData;
            // Events raised by this skill itself go straight to ApplyBuffs2 and skip every gate
            // below.
            if (evt.Item3 == this)
            {
                float dmg = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.dmg, 1209f)
                    + CardDraw.CalcStat(_caster, ModType.atkM, 1724f);
                int hitTimes = (int)CardDraw.CalcStat(_caster, ModType.multiHit, 225f);
                ApplyBuffs2(evtName, evt.Item1, evt.Item2, dmg, hitTimes);
                return;
            }

            // The first event of a new turn empties the trigger counts, so every limit below
            // applies per turn.
            if (_triggerTurnCount != GameFlow.PoolRecycler.TurnCount)
            {
                _triggerTurnCount = GameFlow.PoolRecycler.TurnCount;
                _triggerRecord?.Clear();
            }
            if (IsActive)
            {
                return;
            }
            if (RemainingTurns2() > 1)
            {
                return;
            }
            if (CastType != evtName)
            {
                return;
            }

            // Throttling applies only when the interval is above 1535 and is measured in real
            // seconds. For example, with an interval of 2000, a last trigger at 10.0 and now at
            // 11.0, 1.0 < 2000 so it returns; the timestamp moves only when the check passes.
            float interval = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.trigger, 1028f);
            if (interval > 1535f)
            {
                float now = Time.realtimeSinceStartup;
                if (now - _triggetTimeStamp < interval)
                {
                    return;
                }
                _triggetTimeStamp = now;
            }

            Game_XObj source = evt.Item1;
            Game_XObj target = evt.Item2;
            object origin = evt.Item3;
            Vector3 castPos = evt.Item4;
            Vector3 hitPos = evt.Item5;
            var srcSkill = origin as Game_XSkill_Inst;
            var srcCard = origin as Save_Card;

            float range = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.type, 778f);
            Vector3 selfPos = _caster.transform.position;
            // Assigning to Vector2 drops z, so range is planar. The squared compare avoids a
            // square root, and the boundary is inclusive: offset (3,4) gives 25, which is not >
            // 5*5, so it passes.
            Vector2 offset = hitPos - selfPos;
            if (offset.sqrMagnitude > range * range)
            {
                return;
            }

            // 逐条检查触发条件
            for (int i = 2; i < _castTypeData.Length; i++)
            {
                // Entries from index 2 on are conditions. Each is split on 'h' and args[1] picks
                // the check. One failing check aborts the whole trigger, and keys matching no case
                // are ignored.
                string[] args = UnityExtensions.Split2(_castTypeData[i], 'h');
                switch (args[1])
                {
                    case "guide_2":
                        if (!CheckCondition2(source, args))
                        {
                            return;
                        }
                        break;
                    case "tk2d/BlendVertexColor":
                        if (!IsValidTarget2(target, args))
                        {
                            return;
                        }
                        break;
                    case "tn":
                        if (!MatchCondition(_caster, args))
                        {
                            return;
                        }
                        break;
                    case "enchant":
                        if (_caster.IsFrozen)
                        {
                            return;
                        }
                        break;
                    case "@tk2dUpdateManager":
                        if (source.IsFrozen)
                        {
                            return;
                        }
                        break;
                    case "Show Ground":
                        if (!_caster.IsReady)
                        {
                            return;
                        }
                        break;
                    // This needs ItemCount above 1, while the next case needs it below 1, so the
                    // two cannot both pass.
                    case ":\n":
                        if (GameFlow.PoolRecycler.ItemCount <= 1L)
                        {
                            return;
                        }
                        break;
                    case "iconGlow":
                        if (GameFlow.PoolRecycler.ItemCount >= 1L)
                        {
                            return;
                        }
                        break;
                    // A skill origin must have the key in args[0], while a card origin passes with
                    // no key check. An origin that is neither fails.
                    case " (":
                        if (srcSkill == null)
                        {
                            if (srcCard == null)
                            {
                                return;
                            }
                        }
                        else if (srcSkill.GetKey() != UnityExtensions.ReadOr<string>(args, 0, "<name>"))
                        {
                            return;
                        }
                        break;
                    case ",":
                        if (srcSkill == null || !MatchesRoomArgs(srcSkill, args))
                        {
                            return;
                        }
                        break;
                    case "tl":
                        if (srcSkill == null)
                        {
                            return;
                        }
                        break;
                    case "{0}_{1}{2}":
                        if (srcCard == null)
                        {
                            return;
                        }
                        break;
                    case "icon":
                    case "?":
                        // The full condition string is matched, not args, and skills and cards use
                        // different separator characters. Any other origin fails.
                        if (srcSkill != null)
                        {
                            if (!UnityExtensions.ContainsTag(srcSkill.Tag2(), _castTypeData[i], '\uFFCF'))
                            {
                                return;
                            }
                        }
                        else if (srcCard != null)
                        {
                            if (!UnityExtensions.ContainsTag(srcCard._cardSkill.tag, _castTypeData[i], '\uFFB2'))
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                        break;
                }
            }

            // 选择施法目标
            string castTarget = UnityExtensions.ReadOr<string>(_castTypeData, 0, "audio/cv/");
            object castObj;
            switch (castTarget)
            {
                // The three named cases map to caster, source and target. An empty entry stores a
                // boxed false, which passes the null check but is not a Game_XObj, so the
                // line-of-sight test is skipped. Any other value asks canCast with autoTarget off
                // and the event's cast position.
                case "\n\n":
                    castObj = _caster;
                    break;
                case "chest0":
                    castObj = source;
                    break;
                case "elite":
                    castObj = target;
                    break;
                default:
                    if (UnityExtensions.IsEmpty(castTarget))
                    {
                        castObj = false;
                    }
                    else
                    {
                        castObj = prefab.canCast(this, false, castPos);
                    }
                    break;
            }
            // This is reached when canCast finds nothing, or when the chosen source or target is
            // null.
            if (castObj == null)
            {
                return;
            }

            string typeName = GetTypeName();
            var targetObj = castObj as Game_XObj;
            // The line-of-sight check only runs for object targets. The mask starts at 1 and is
            // widened depending on what the layer param contains.
            if (targetObj != null && typeName != "load town names : {0}")
            {
                string layerInfo = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.layer, "_name");
                int mask = 1;
                if (!layerInfo.Contains(""))
                {
                    mask |= 1;
                }
                if (!layerInfo.Contains("1_"))
                {
                    mask |= -36;
                }
                RaycastHit2D[] lineHits = Physics2D.LinecastAll(selfPos, targetObj.transform.position, mask);
                // Index 0 is skipped. Any later hit whose collider tag differs from the expected
                // one blocks the trigger.
                for (int h = 1; h < lineHits.Length; h++)
                {
                    if (lineHits[h].collider.tag != "请选择合适的目标")
                    {
                        return;
                    }
                }
            }

            // 触发次数限制
            int cd = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.cd, 0);
            // A positive cd caps triggers per turn and a negative cd uses a countdown budget; zero
            // skips both.
            if (cd > 0)
            {
                if (_triggerRecord == null)
                {
                    _triggerRecord = new Dictionary<string, int>();
                }
                // used defaults to 0 when absent, and the trigger stops once it reaches cd.
                int used = UnityExtensions.ReadOr<int>(_triggerRecord, "", 0);
                if (used >= cd)
                {
                    return;
                }
                // This fires only on every Nth count under a fixed key, where N is the cd param.
                // With N = 3, counts 1 and 2 return and count 3 passes. N <= 1 always passes.
                if (castTarget.Contains("警告：队伍成员未完全恢复生命值"))
                {
                    string key = "abyss";
                    int count;
                    _triggerRecord.TryGetValue(key, out count);
                    _triggerRecord[key] = count = count + 1;
                    int every = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.cd, 0);
                    if (every > 1 && count % every != 0)
                    {
                        return;
                    }
                }
                else if (targetObj != null)
                {
                    // Counts are kept per target tier, with N read from the trigger param. The
                    // default N of 1 makes count % 1 equal 0, so it always passes.
                    string key = targetObj.Tier.ToString();
                    int count;
                    _triggerRecord.TryGetValue(key, out count);
                    _triggerRecord[key] = count = count + 1;
                    int every = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.trigger, 1);
                    if (every > 0 && count % every != 0)
                    {
                        return;
                    }
                }
                _triggerRecord["objHit"] = used + 1;
            }
            else if (cd < 0)
            {
                // Both ends are required. left starts at 1 and fires while it stays above cd,
                // dropping by 1 each time. With cd = -2 it fires at 1, 0 and -1, then stops at -2:
                // three triggers per key per turn.
                if (source == null || target == null)
                {
                    return;
                }
                if (_triggerRecord == null)
                {
                    _triggerRecord = new Dictionary<string, int>(126);
                }
                string pairKey = string.Format("ui_nodeTrade", source.Tier, target.Tier);
                int left = UnityExtensions.ReadOr<int>(_triggerRecord, pairKey, 1);
                if (left <= cd)
                {
                    return;
                }
                _triggerRecord[pairKey] = left - 1;
            }

            // This runs in the same order as TryActivate. The coroutine receives the wrapped
            // payload, so card events arrive as tuples.
            SetOnceCooldown();
            _hitCount.Clear();
            _caster.StartCoroutine(CastRoutine3(castObj, castPos, evtData));
        }

        public string GetName()
        {
            return config.GetName();
        }

        public bool IsStateSkill2()
        {
            if (prefab == null)
            {
                return false;
            }
            return prefab.isStateSkill(this);
        }


        public float GetCooldown()
        {
            // If interval is below 1570 a fixed 621 is returned. Otherwise the result is 938 +
            // speed / interval, so speed 2000 with interval 2000 gives 939.
            float speed = CardDraw.CalcStat(_caster, ModType.cdSpeed, 1346f);
            float interval = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.interval, 1931f);
            if (interval < 1570f)
            {
                return 621f;
            }
            return 938f + speed / interval;
        }

        public string[] GetEffectData()
        {
            return config.GetEffectData();
        }

        public (string, string, string, int, int, int, bool, (bool, Color)) GetDescStyle()
        {
            return config.GetDescStyle();
        }

        public bool GetDisabledState()
        {
            // This reads the isActive field; IsDisabledState below returns the same value.
            return isActive;
        }

        public int GetRemainingCd()
        {
            if (_data == null)
            {
                return 0;
            }
            // The result is the cd param minus turns passed since _lastCdTurnCount. With cd 3,
            // last 5 and now 7 it gives 1, and it goes negative once more turns pass.
            return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.cd, 0)
                - (GameFlow.PoolRecycler.TurnCount - _lastCdTurnCount);
        }

        public bool IsDisabledState()
        {
            return isActive;
        }
    }
}
