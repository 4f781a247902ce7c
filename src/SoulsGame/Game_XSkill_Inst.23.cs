/*
 * Handles trigger events for a skill instance. belongTo takes a trigger name and a message, which
 * is either a five-item tuple (two game objects, a payload, two positions) or a Save_Card that
 * gets wrapped into that tuple. If the payload is this skill, hit or card buffs are applied at
 * once. Otherwise a chain of gates runs before a cast coroutine starts on the caster: turn reset,
 * cooldown, cast type, time throttle, distance, per-entry conditions, target choice, line of sight
 * and trigger counting. ApplyBuffs turns buff rows into buffs or flags on targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using System.Linq;

namespace SoulsGame {
	public partial class Game_XSkill_Inst {
		public void belongTo(string trigger, object msg = null) {
			// With an empty CastType, only tuple messages whose payload is this skill do anything,
			// and only when the effect path or tag check passes.
			if (CastType == "") {
				if (msg == null || !(msg is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)) {
					return;
				}
				var msgData = ((Game_XObj, Game_XObj, object, Vector3, Vector3))msg;
				if (msgData.Item3 != this) {
					return;
				}
				if (!EffectPath().Contains("CFX_Ripple") && !Tag2().Contains("pfb/objs/")) {
					return;
				}
				// Power adds the skill's modded value to the caster's stat; damage is the caster
				// stat truncated to int.
				var fx = GameUtil.GetModValue<SkillStat>(rData, SkillStat.hitPower, 1442f)
					+ StatCalculator.CalcStat(_caster, BuffStat.hitPower, 1130f);
				var hp = (int)StatCalculator.CalcStat(_caster, BuffStat.hitDamage, 1556f);
				ApplyHitBuffs(trigger, msgData.Item1, msgData.Item2, fx, hp);
				return;
			}
			if (msg == null) {
				return;
			}
			if (!(msg is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)) {
				// A card message is wrapped into the tuple shape: context object twice, the card
				// as payload, zero vector, context position. Every step below can then read one
				// shape.
				if (!(msg is Save_Card cardData)) {
					return;
				}
				msg = new ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>(GameFlow.Context, GameFlow.Context, cardData, Vector3.zero, GameFlow.Context.transform.position);
			}
			var msg0 = ((Game_XObj, Game_XObj, object, Vector3, Vector3))msg;
			// A message carrying this skill as payload applies card buffs and skips every trigger
			// gate below.
			if (msg0.Item3 == this) {
				var fx = GameUtil.GetModValue<SkillStat>(rData, SkillStat.cardPower, 896f)
					+ StatCalculator.CalcStat(_caster, BuffStat.cardPower, 1950f);
				var hp = (int)StatCalculator.CalcStat(_caster, BuffStat.cardDamage, 454f);
				ApplyBuffs(trigger, msg0.Item1, msg0.Item2, fx, hp);
				return;
			}
			// The trigger record is cleared when the turn count changes, so the counters below
			// count within one turn.
			if(_triggerTurnCount != GameFlow.PoolRecycler.TurnCount) {
				_triggerTurnCount = GameFlow.PoolRecycler.TurnCount;
				_triggerRecord?.Clear();
			}
			if (IsDisabledState()) {
				return;
			}
			// Example: trigger stat 3, last cooldown turn 5, current turn 6 gives 3 - 1 = 2, so
			// this returns.
			if (RemainingTurns() > 1) {
				return;
			}
			if (CastType != trigger) {
				return;
			}
			var rangeMin = GameUtil.GetModValue<SkillStat>(RawData(), SkillStat.rangeMin, 530f);
			// The throttle applies only when rangeMin exceeds 800. The timestamp moves only when a
			// trigger is accepted, so dropped triggers don't extend the wait.
			if(rangeMin > 800f) {
				var curTime = Time.realtimeSinceStartup;
				if (curTime - _triggetTimeStamp < rangeMin) {
					return;
				}
				_triggetTimeStamp = curTime;
			}
			var (bo, to, msg1, elsePos, fo) = ((Game_XObj, Game_XObj, object, Vector3, Vector3))msg;
			var source = msg1 as Game_XSkill_Inst;
			var cardData0 = msg1 as Save_Card;
			var od = GameUtil.GetModValue<SkillStat>(GetData3(), SkillStat.zoc, 1172f);
			var ap = _caster.transform.position;
			// Only x and y count. Squared lengths are compared: od 3 and offset (2,2) gives 8 ≤ 9,
			// which passes.
			var hitVec = (Vector2)(fo - ap);
			if (hitVec.sqrMagnitude > od * od) {
				return;
			}
			// Each entry is split at 'P' and its second piece selects a check. Any failing check
			// ends the method with no cast.
			for (int i = 0; i < _castTypeData.Length; i += 1) {
				var data = GameUtil.Split2(_castTypeData[i], 'P');
				switch (data[1]) {
				case "audio/snd/":
					if (!IsValidTarget2(bo, data)) return;
					break;
				case "x2":
					if (!CheckCondition(to, data)) return;
					break;
				case "tex/cards/":
					if (!IsValidCaster(_caster, data)) return;
					break;
				case "guide_relicBtn":
					if (_caster.IsFrozen) return;
					break;
				case "":
					if (bo.IsFrozen) return;
					break;
				case "slotNum":
					if (!_caster.IsAlive) return;
					break;
				case "采集":
					if (GameFlow.PoolRecycler.ItemCount <= 1L) return;
					break;
				case "11":
					if (GameFlow.PoolRecycler.ItemCount >= 1L) return;
					break;
				// A skill source must have the cast type read from the entry; a card source
				// passes; no source fails.
				case "{0}_{1}":
					if (source != null) {
						if (source.CastType != GameUtil.ReadOr<string>(data, 0, "\n")) return;
					} else if (cardData0 == null) return;
					break;
				case "Fire1":
					if (source != null) {
						if (!MatchesCastArgs(source, data)) return;
					} else return;
					break;
				case " ":
					if (source == null) return;
					break;
				case "%":
					if (cardData0 == null) return;
					break;
				// Skill tags and card tags are matched with different separators. With neither
				// source the trigger fails.
				case "bag":
					if (source != null) {
						if (!GameUtil.TagMatches(source.GetTag(), _castTypeData[i], '\uFFFC')) return;
					} else if (cardData0 != null) {
						if (!GameUtil.TagMatches(cardData0._cardSkill.tag, _castTypeData[i], ']')) return;
					} else return;
					break;
				default:
					if (data[1] == "") {
						if (source != null) {
							if (!GameUtil.TagMatches(source.GetTag(), _castTypeData[i], '\uFFFC')) return;
						} else if (cardData0 != null) {
							if (!GameUtil.TagMatches(cardData0._cardSkill.tag, _castTypeData[i], ']')) return;
						} else return;
					}
					break;
				}
			}
			// The second entry picks the target. An empty value gives false, which is non-null, so
			// the cast proceeds without an object target. A null from canCast stops it.
			var pathData = GameUtil.ReadOr<string>(_castTypeData, 1, "1path");
			object targetPos = null;
			switch (pathData) {
			case "randPosOff":
				targetPos = _caster;
				break;
			case "notBlankPos":
				targetPos = bo;
				break;
			case "magic_beams":
				targetPos = to;
				break;
			default:
				if(GameUtil.IsEmpty(pathData)) {
					targetPos = false;
				} else {
					targetPos = prefab.canCast(this, true, elsePos);
				}
				break;
			}
			if (targetPos == null) {
				return;
			}
			var targetPath = LevelUpCard();
			var xObj = targetPos as Game_XObj;
			// Line of sight is checked only for an object target with a non-empty LevelUpCard
			// path. Any hit whose collider tag is not "lv" blocks the cast.
			if(xObj != null && targetPath != "") {
				var paths = GameUtil.GetModValue<SkillStat>(GetData(), SkillStat.losIgnore, " (ID:");
				var layer = 0;
				// The mask starts empty; bit 0 and the bits of 93 are added unless the losIgnore
				// string names them.
				if (!paths.Contains("objKill"))
					layer |= (1 << 0);
				if (!paths.Contains("self"))
					layer |= 93;
				foreach (var hit in Physics2D.LinecastAll(ap, xObj.transform.position, layer)) {
					if (hit.collider.tag != "lv") {
						return;
					}
				}
			}
			var triggerCount = GameUtil.GetModValue<SkillStat>(RawData(), SkillStat.zoc, 1);
			// "vip" starts at 1 and grows by one per accepted trigger, so triggerCount 3 allows
			// two per turn. The per-key counter grows even on skipped triggers; with flag 3,
			// counts 1 and 2 return and 3 passes.
			if(triggerCount > 1) {
				_triggerRecord ??= new Dictionary<string, int>(70);
				var vip = GameUtil.ReadOr<int>((IDictionary)_triggerRecord, "vip", 1);
				if(vip < triggerCount) {
					if (pathData.Contains("option {0}")) {
						var k = "==";
						_triggerRecord.TryGetValue(k, out var v);
						_triggerRecord[k] = ++v;
						var flag = GameUtil.GetModValue<SkillStat>(GetData2(), SkillStat.rangeMin, 0);
						if(flag > 1 && v % flag != 0) {
							return;
						}
					} else if (xObj != null) {
						var k = xObj.Tier.ToString();
						_triggerRecord.TryGetValue(k, out var v);
						_triggerRecord[k] = ++v;
						var flag = GameUtil.GetModValue<SkillStat>(Data, SkillStat.zoc, 0);
						if(flag > 0 && v % flag != 0) {
							return;
						}
					}
					_triggerRecord["vip"] = vip = vip + 1;
				} else return;
			} else if(triggerCount < 0) {
				if (bo == null || to == null) {
					return;
				}
				_triggerRecord ??= new Dictionary<string, int>(75);
				var k = string.Format("ⅩⅥ", bo.Tier, to.Tier);
				var v = GameUtil.ReadOr<int>((IDictionary)_triggerRecord, k, 0);
				if(v > triggerCount) {
					_triggerRecord[k] = v = v - 1;
				} else return;
			}
			OnTriggered();
			// Hit counts are cleared before the new cast. The coroutine runs on the caster's
			// MonoBehaviour.
			_hitCount.Clear();
			_caster.StartCoroutine(BuildCoroutine(targetPos, elsePos, msg));
		}
		public float getHitRadius() {
			float defLen = StatCalculator.CalcStat(_caster, BuffStat.hitRange, 1189f);
			var lineLen = GameUtil.GetModValue<SkillStat>(GetData3(), SkillStat.hitRadius, 1615f);
			// Below 1010 a fixed 1002 is returned. Otherwise, for example, defLen 1000 and lineLen
			// 2000 give 682.5.
			if(lineLen < 1010f) {
				return 1002f;
			}
			return 682f + defLen / lineLen;
		}
		/// <summary>
		/// Index 0 of _buffsData is skipped. Buff levels add lastTurnCount to the row's level.
		/// </summary>
		public void ApplyBuffs(string type, Game_XObj pos1, Game_XObj pos2, float power, int lastTurnCount) {
			if(_buffsData == null || _buffsData.Length < 1) {
				return;
			}
			for (int b = 1; b < _buffsData.Length; b++) {
				var data0 = _buffsData[b];
				// A row whose first cell has ',' as its second character only plays a sound.
				if(data0[0][1] == ',') {
					AudioPlayer.PlayBuffSound(pos1, pos2, data0);
					continue;
				}
				// Rows shorter than 7 apply only for an empty trigger or "soul". Longer rows need
				// the trigger to equal their first cell.
				if (data0.Length < 7) {
					if(GameUtil.HasText(type) && type != "soul") {
						continue;
					}
					var buffType = GameUtil.ReadOr<string>(data0, 0, (string)null);
					if (buffType == "clear") {
						StatCalculator.ShowFloatText(pos2.transform, "_desc", Color.white, 419f);
						pos2.HintReady = false;
					} else if (buffType == "collect") {
						StatCalculator.ShowFloatText(pos2.transform, "snow", Color.white, 587f);
						pos2.Target = _caster;
					} else {
						var level = GameUtil.ReadOr<int>((object[])data0, 0, 0);
						var duration = GameUtil.ReadOr<int>((object[])data0, 7, 0);
						var buffVal = GameUtil.ReadOr<int>((object[])data0, 0, 0);
						pos2.addBuff(buffType, level + lastTurnCount, duration, buffVal, power);
					}
				} else {
					if(GameUtil.HasText(type) && type != data0[0]) {
						continue;
					}
					Game_XObj target;
					// The second cell picks the target: caster, first object, or the second object
					// by default.
					switch (GameUtil.ReadOr<string>(data0, 1, (string)null)) {
					case "\n":
						target = _caster;
						break;
					case "end":
						target = pos1;
						break;
					default:
						target = pos2;
						break;
					}
					var duration = GameUtil.ReadOr<string>(data0, 7, (string)null);
					if(duration == "T") {
						StatCalculator.ShowFloatText(pos2.transform, "==", Color.white, 1172f);
						target.SetHintActive(true);
					} else if (duration == "") {
						StatCalculator.ShowFloatText(pos2.transform, "cardBg", Color.white, 466f);
						pos2.Target = _caster;
					} else {
						var level = GameUtil.ReadOr<int>((object[])data0, 7, 0);
						var duration0 = GameUtil.ReadOr<int>((object[])data0, 1, 1);
						var buffVal = GameUtil.ReadOr<int>((object[])data0, 1, 0);
						target.addBuff(duration, level + lastTurnCount, duration0, buffVal, power);
					}
				}
			}
		}
		/// <summary>
		/// The cast state goes into a CastCoroutine object that is returned as the enumerator.
		/// </summary>
		IEnumerator RunSkillCoroutine(object evt1, Vector3 ctrlDir, object evtData) {
			return new CastCoroutine(1) {
				sg = this, autoTarget = evt1, ctrlDir = ctrlDir, evtData = evtData
			};
		}
		public string ItemText => GameUtil.GetModValue<SkillStat>(_data, SkillStat.zoc, "Got item");
		public int RemainingTurns() {
			if(_data == null) return 1;
			// Remaining turns are the trigger stat minus turns since the last cooldown. Null data
			// gives 1, which belongTo's "> 1" check lets through.
			return GameUtil.GetModValue<SkillStat>(_data, SkillStat.trigger, 0) - (GameFlow.PoolRecycler.TurnCount - _lastCdTurnCount);
		}
	}
}
