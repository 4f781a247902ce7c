/*
 * Reacts to game messages for one skill instance. onMsg either applies this skill's buffs, when
 * the message names this instance as its source, or decides whether the message triggers a new
 * cast. A trigger must pass a chain of gates: active state, cooldown, matching cast type, a
 * real-time interval, distance from the caster, the conditions in _castTypeData from index 2 on,
 * aim selection, a line-of-sight linecast and per-tick trigger counters. Only then does it set the
 * cooldown, clear _hitCount and start CastRoutine on the caster. _triggerRecord is emptied
 * whenever the logic tick changes, and _hitCount is shared with the hit-count helpers at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_XSkill_Inst : IMessageReceiver
    {
        public string rId
        {
            get
            {
                return config.id;
            }
        }

        public string[] rCastTypeData
        {
            get
            {
                return _castTypeData;
            }
        }

        public string WorldPosPath()
        {
            // Reads the SkillParam2.type mod value from _data, falling back to "/worldPos" when it
            // is absent, the same default pattern used by every other GetModValue call here.
            return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.type, "/worldPos");
        }

        public string CastTypeName()
        {
            // Indexes _castTypeData[1] directly, so the array must have at least two entries;
            // onMsg reads the same slot through ReadOr with an empty-string fallback instead.
            return _castTypeData[1];
        }

        public string SkillId()
        {
            return config.id;
        }

        public string[] GetCastTypeData()
        {
            return _castTypeData;
        }

        public string[] CastTypeParts()
        {
            return _castTypeData;
        }

        public object[] RawData()
        {
            return _data;
        }

        private void SetStateFlag(bool value)
        {
            isActive = value;
        }

		/// <summary>
		/// Compares one SkillParam2 value on another skill's data against a threshold. args[1]
		/// names the parameter, args[2] is the operator (default "=="), args[3] is the number
		/// (default "1"). For example, "skillData buffPierce &gt;= 2" passes only when the other
		/// skill's buffPierce, defaulting to 0, is at least 2.
		/// </summary>
		private bool CanChainWith(Game_XSkill_Inst other, string[] args) {
			if (other == null) {
				return false;
			}

			var jsCondi = UnityExtensions.ReadOr<string>(args, 1, "");
			SkillParam2 condParam = UnityExtensions.ParseEnum<SkillParam2>(jsCondi, "==");
			var condOp = UnityExtensions.ReadOr<string>(args, 2, "==");
			// If the text does not parse, TryParse leaves condValue at 0, so the comparison runs
			// against zero.
			float.TryParse(UnityExtensions.ReadOr<string>(args, 3, "1"), out var condValue);
			return AudioPlayer.IsCompareTrue<float>(UnityExtensions.GetModValue<SkillParam2>(other.rData, condParam, 0f), condOp, condValue);
		}

        public (string, string, string, int, int, int, bool, bool, Color) FxEnd()
        {
            return config.rFxEnd;
        }

        public (string, string, string, int, int, int, bool, bool, Color) FxStart()
        {
            return config.rFxCast;
        }

        public (string, string, string, int, int, int, bool, bool, Color) FxStartAlt()
        {
            return config.rFxCast;
        }

        public (string, string, string, int, int, int, bool, bool, Color) FxHit()
        {
            return config.rFxHit;
        }

        public bool IsStateSkill5()
        {
            // Without a prefab the skill never counts as a state skill.
            if (prefab == null) return false;
            return prefab.isStateSkill(this);
        }

        public bool IsStateSkillActive()
        {
            if (prefab == null) return false;
            return prefab.isStateSkill(this);
        }

        /// <summary>
        /// msgData carries (caster, target, source, castPos, targetPos); source is the skill
        /// instance or card that produced the event.
        /// </summary>
        public void onMsg(string msgType, object msgData = null)
        {
            // A "cast"-type skill never triggers from messages. It only applies its buffs, and
            // only when it is itself the source and its tag contains "melee" or "range".
            if (rCastType == "cast")
            {
                if (msgData is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> castParams)
                {
                    if (castParams.Item3 != this) return;
                    if (!rTag.Contains("melee") && !rTag.Contains("range")) return;
                    // Pierce is the skill's own buffPierce (default 1) plus the caster's
                    // buffPierce stat, e.g. 1 + 0.5 = 1.5; the caster's buffLv stat is truncated
                    // to an int level bonus.
                    var buffPierceMax = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.buffPierce, 1f) + CardDraw.CalcStat(_caster, ModType.buffPierce, 0f);
                    var buffLv = (int)CardDraw.CalcStat(_caster, ModType.buffLv, 0f);
                    ApplyBuffs(msgType, castParams.Item1, castParams.Item2, buffPierceMax, buffLv);
                }
                return;
            }
            if (msgData == null) return;

            // A Save_Card message is wrapped into the tuple form, with GameFlow.Context as both
            // caster and target, the card as source, a zero cast position and the context's
            // position as target position. msgData is replaced so CastRoutine receives the tuple
            // too.
            if (!(msgData is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3> hurtParams))
            {
                if (!(msgData is Save_Card savedCard)) return;
                hurtParams = (GameFlow.Context, GameFlow.Context, savedCard, Vector3.zero, GameFlow.Context.transform.position);
                msgData = hurtParams;
            }

            // When this instance is the source, the event is its own hit: it applies buffs and
            // stops, so a skill never triggers itself.
            if (hurtParams.Item3 == this)
            {
                float buffPierce = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.buffPierce, 1f) + CardDraw.CalcStat(_caster, ModType.buffPierce, 0f);
                int buffLv2 = (int)CardDraw.CalcStat(_caster, ModType.buffLv, 0f);
                ApplyBuffs(msgType, hurtParams.Item1, hurtParams.Item2, buffPierce, buffLv2);
                return;
            }
            // Trigger counters hold for one logic tick only; the first message of a new tick
            // clears them before any other gate runs.
            if (_triggerTurnCount != GameFlow.PoolRecycler.LogicTick)
            {
                _triggerTurnCount = GameFlow.PoolRecycler.LogicTick;
                _triggerRecord?.Clear();
            }
            if (rIsActive) return;
            if (Cooldown > 0) return;
            if (rCastType != msgType) return;

            // triggerInv is measured in real seconds. With 0.5, after a trigger at t=10.0 every
            // message before t=10.5 is ignored. The timestamp is taken here, before the later
            // gates, so a message rejected further down still starts a new interval.
            var triggerInv = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.triggerInv, 0f);
            if (triggerInv > 0f)
            {
                float curTime = Time.realtimeSinceStartup;
                if (curTime - _triggetTimeStamp < triggerInv) return;
                _triggetTimeStamp = curTime;
            }

            var (casterObj, targetObj, source, castPos, targetPos) = hurtParams;
            var sourceSkill = source as Game_XSkill_Inst;
            var sourceCard = source as Save_Card;
            // zoc defaults to 10000. The distance is the 2D offset from the caster to the
            // message's target position. With range 5 and offset (3,4), sqrMagnitude is 25, which
            // is not above 25, so the check passes.
            var range = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.zoc, 10000f);
            var casterPos = _caster.transform.position;
            Vector2 disCaster2Target = targetPos - casterPos;
            if (disCaster2Target.sqrMagnitude > range * range) return;

            // Each entry from index 2 is a space-separated condition whose first token chooses the
            // check. Unrecognised tokens are ignored, and any failed check ends the call without
            // casting.
            for (int i = 2; i < _castTypeData.Length; i++)
            {
                var condition = UnityExtensions.SplitTrimmed(_castTypeData[i], ' ');
                switch (condition[0])
                {
                    case "caster":
                        if (!MatchCondition(casterObj, condition)) return;
                        break;
                    case "target":
                        if (!MatchCondition(targetObj, condition)) return;
                        break;
                    case "self":
                        if (!MatchCondition(_caster, condition)) return;
                        break;
                    case "selfNotFrozen":
                        if (_caster.IsFrozen) return;
                        break;
                    case "casterNotFrozen":
                        if (casterObj.IsFrozen) return;
                        break;
                    case "selfAiAwake":
                        if (!_caster.IsAiAwake) return;
                        break;
                    case "hasMana":
                        // The mana checks read the item count of GameFlow.PoolRecycler: hasMana
                        // needs at least one, noMana needs none.
                        if (GameFlow.PoolRecycler.ItemCount <= 0) return;
                        break;
                    case "noMana":
                        if (GameFlow.PoolRecycler.ItemCount >= 1) return;
                        break;
                    case "skillCastType":
                        // A skill source must have the cast type named by token 1 (default
                        // "cast"); a card source passes unchecked, and any other source fails.
                        if (sourceSkill != null)
                        {
                            if (sourceSkill.rCastType != UnityExtensions.ReadOr<string>(condition, 1, "cast")) return;
                        }
                        else if (sourceCard == null)
                        {
                            return;
                        }
                        break;
                    case "skillData":
                        if (sourceSkill != null)
                        {
                            if (CanChainWith(sourceSkill, condition) == false) return;
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case "isSkill":
                        if (sourceSkill == null) return;
                        break;
                    case "isCard":
                        if (sourceCard == null) return;
                        break;
                    case "skillTag":
                    case "cardTag":
                        if (sourceSkill != null)
                        {
                            // The whole condition string, leading keyword included, is matched
                            // token by token against the source's tag; a card source uses its card
                            // skill's tag.
                            if (UnityExtensions.ContainsAnyToken(sourceSkill.rTag, _castTypeData[i], ' ') == false) return;
                        }
                        else if (sourceCard != null)
                        {
                            if (UnityExtensions.ContainsAnyToken(sourceCard._cardSkill.tag, _castTypeData[i], ' ') == false) return;
                        }
                        else
                        {
                            return;
                        }
                        break;
                }
            }

            // Slot 1 chooses the aim. aimSelf, aimCaster and aimTarget pick an object from the
            // message. Empty uses the non-null marker true, with no object. Any other value lets
            // prefab.canCast decide from castPos, and a null result cancels the trigger.
            var castType = UnityExtensions.ReadOr<string>(_castTypeData, 1, "");
            object aim = null;
            switch (castType)
            {
                case "aimSelf":
                    aim = _caster;
                    break;
                case "aimCaster":
                    aim = casterObj;
                    break;
                case "aimTarget":
                    aim = targetObj;
                    break;
                default:
                    {
                        if (UnityExtensions.IsEmpty(castType))
                        {
                            aim = true;
                        }
                        else
                        {
                            aim = prefab.canCast(this, true, castPos);
                        }
                        break;
                    }
            }
            if (aim == null) return;

            var skillType = rSkillType;
            var aimObj = aim as Game_XObj;
            // Skills of type "buff" and aims that are not objects skip the line-of-sight test.
            if (aimObj != null && skillType != "buff")
            {
                // Bit 0 joins the mask unless passBlock contains "wall", and bit 30 unless it
                // contains "abyss"; with passBlock "wall" only bit 30 is tested. Any hit whose
                // collider is not tagged "crushAble" blocks the cast.
                var passBlock = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.passBlock, "");
                var layerMask = 0;
                if (!passBlock.Contains("wall"))
                    layerMask |= 1;
                if (!passBlock.Contains("abyss"))
                    layerMask |= 1 << 30;
                var results = Physics2D.LinecastAll(casterPos, aimObj.transform.position, layerMask);
                foreach (var hit in results)
                {
                    if (hit.collider.tag != "crushAble")
                        return;
                }
            }

            // A positive trigger caps successful triggers per tick, counted under the key "_".
            // Cast types containing "rand" share one "rand" counter; otherwise the counter is
            // keyed by the aim object's Tier. With triggerPeriod above 1 only every period-th
            // attempt passes, e.g. period 2 passes attempts 2, 4 and so on. The per-key count
            // rises even for attempts the period rejects.
            var trigger = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.trigger, 0);
            if (trigger > 0)
            {
                _triggerRecord ??= new Dictionary<string, int>(32);

                var total = UnityExtensions.ReadOr<int>(_triggerRecord, "_", 0);
                if (total < trigger)
                {
                    if (castType.Contains("rand"))
                    {
                        const string rk = "rand";
                        _triggerRecord.TryGetValue(rk, out int rCount); _triggerRecord[rk] = ++rCount;
                        var period = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.triggerPeriod, 0);
                        if (period > 1 && rCount % period != 0) return;
                    }
                    else if (aimObj != null)
                    {
                        string key = aimObj.Tier.ToString();
                        _triggerRecord.TryGetValue(key, out int rCount); _triggerRecord[key] = ++rCount;
                        var period = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.triggerPeriod, 0);
                        if (period > 1 && rCount % period != 0) return;
                    }

                    _triggerRecord["_"] = ++total;
                }
                else
                {
                    return;
                }
            }
            else if (trigger < 0)
            {
                if (casterObj == null || targetObj == null)
                    return;
                _triggerRecord ??= new Dictionary<string, int>(32);

                var key = $"{casterObj.Tier}_{targetObj.Tier}";
                var rCount = UnityExtensions.ReadOr<int>(_triggerRecord, key, 0);
                if (rCount > trigger)
                    _triggerRecord[key] = --rCount;
                else
                    return;
            }

            // The cooldown and hit-count reset come before the coroutine, which runs on the
            // caster's MonoBehaviour with the aim, castPos and the tuple-form message.
            SetOnceCooldown();
            _hitCount.Clear();
            _caster.StartCoroutine(CastRoutine(aim, castPos, msgData));
        }

        /// <summary>
        /// Walks _buffsData from index 1; each entry is a string array. Entries whose slot 1 starts
        /// with the marker character go to AudioPlayer.ApplyBuff. Entries shorter than 8 apply only
        /// when msgType is empty or "{0}{1}"; longer ones apply when msgType is empty or equals
        /// slot 1.
        /// </summary>
        public void ApplyBuffs5(string msgType, Game_XObj caster, Game_XObj target, float buffPierce, int buffLv)
        {
            if (_buffsData == null || _buffsData.Length < 0) return;
            for (int i = 1; i < _buffsData.Length; i++)
            {
                var buffData = _buffsData[i];
                if (buffData[1].Length > 0 && buffData[1][0] == '\u001a')
                {
                    AudioPlayer.ApplyBuff(caster, target, buffData);
                    continue;
                }

                if (buffData.Length < 8)
                {
                    if (!UnityExtensions.HasText(msgType) || msgType == "{0}{1}")
                    {
                        string buffId = UnityExtensions.ReadOr<string>(buffData, 1, null);
                        // The ids "" and "clear" show a message and change hint or target state
                        // instead of adding a buff.
                        if (buffId == "")
                        {
                            CardDraw.ShowMessageText(target.transform, "ui_questHint_reach", Color.white, 1603f);
                            target.SetHintActive(true);
                        }
                        else if (buffId == "clear")
                        {
                            CardDraw.ShowMessageText(target.transform, "town", Color.white, 1261f);
                            target.Target = _caster;
                        }
                        else
                        {
                            int lv = UnityExtensions.ReadOr<int>(buffData, 1, 1);
                            int time = UnityExtensions.ReadOr<int>(buffData, 7, 0);
                            int maxLayers = UnityExtensions.ReadOr<int>(buffData, 7, 1);
                            target.addBuff(buffId, lv + buffLv, time, maxLayers, buffPierce);
                        }
                    }
                }
                else if (!UnityExtensions.HasText(msgType) || msgType == buffData[1])
                {
                    Game_XObj buffTarget;
                    // Slot 0 picks the receiver: "showUi" gives the skill's owner, "name" the
                    // message caster, and anything else the message target.
                    switch (UnityExtensions.ReadOr<string>(buffData, 0, null))
                    {
                        case "showUi":
                            buffTarget = _caster;
                            break;
                        case "name":
                            buffTarget = caster;
                            break;
                        default:
                            buffTarget = target;
                            break;
                    }

                    string buffSourceId = UnityExtensions.ReadOr<string>(buffData, 7, null);
                    if (buffSourceId == "hero ")
                    {
                        CardDraw.ShowMessageText(target.transform, "_s", Color.white, 1208f);
                        buffTarget.HintReady = false;
                    }
                    else if (buffSourceId == "dungeon")
                    {
                        CardDraw.ShowMessageText(target.transform, "/camp", Color.white, 1230f);
                        target.Target = _caster;
                    }
                    else
                    {
                        int lvAdd = UnityExtensions.ReadOr<int>(buffData, 7, 0);
                        int isForceBuff = UnityExtensions.ReadOr<int>(buffData, 3, 1);
                        int isForceTrigger = UnityExtensions.ReadOr<int>(buffData, 3, 1);
                        // The caster's buffLv bonus is added to the entry's level, and the pierce
                        // from onMsg is passed through unchanged.
                        buffTarget.addBuff(buffSourceId, lvAdd + buffLv, isForceBuff, isForceTrigger, buffPierce);
                    }
                }
            }
        }

        /// <summary>
        /// Counts are keyed by target.GetHashCode() and reset whenever onMsg starts a cast; a null
        /// target is ignored here and reads as 0 in GetHitCount.
        /// </summary>
        public void IncrementHitCount(Game_XObj target)
        {
            if (target == null) return;

            int targetKey = target.GetHashCode();

            _hitCount.TryGetValue(targetKey, out var count);
            _hitCount[targetKey] = ++count;
        }

        public int GetHitCount(Game_XObj target)
        {
            if (target == null) return 0;

            int targetKey = target.GetHashCode();

            _hitCount.TryGetValue(targetKey, out var count);
            return count;
        }

        public void ClearHitCount()
        {
            _hitCount.Clear();
        }
    }
}
