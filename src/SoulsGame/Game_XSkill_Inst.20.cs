/*
 * Lets one skill instance react to trigger events. trigger first turns its parameter into a
 * (sender, receiver, payload, trigger position, receiver position) tuple. It then runs a chain of
 * checks, any of which can abort, picks a target and starts RunSkillCoroutine on the caster.
 * Per-turn counters in _triggerRecord are reset whenever the turn count changes. _hitCount is
 * cleared before each launch and filled through AddHitCount. The ui_nodeCollect trigger skips all
 * of these checks and goes straight to ApplyCollectEffect.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace SoulsGame {
	// 实例级 XSkill —— 常驻内者
	public partial class Game_XSkill_Inst : IObjStatusView {
		/// <summary>
		/// Falls back to prefab.defTag() when config.tag has no text.
		/// </summary>
		public string Tag => !UnityExtensions.HasText(config.tag) ? prefab.defTag() : config.tag;
		public string[] alias => config.alias;
		public (string icon, string trigger, string type, int cd, int cost, int range, bool randomMax, (bool reflectTrigger, Color reflectColor)) skillData =>
			config.styleData;

		/// <summary>
		/// Write-only; assigning it just sets isActive.
		/// </summary>
		private bool IsSuppressed {
			set => isActive = value;
		}

		public void trigger(string triggerTag, object param = null) {
			// This branch only accepts the five-element tuple whose payload is this skill. Its
			// distance is the collectRange mod (default 472) plus the caster's pickupRange stat.
			// It always returns here, so none of the later checks apply.
			if (skillTrigger() == "ui_nodeCollect") {
				if (!(param is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)) {
					return;
				}
				var (s, r, o, _, _) = ((Game_XObj, Game_XObj, object, Vector3, Vector3))param;
				if (o != this) {
					return;
				}
				if (!triggerCondition().Contains("") && !Tag2()
					.Contains("O")) {
					return;
				}
				var dist = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.collectRange, 472f) +
					CardDraw.CalcStat(_caster, ModType.pickupRange, 800f);
				var atk = (int)CardDraw.CalcStat(_caster, ModType.recovery, 1501f);
				ApplyCollectEffect(triggerTag, s, r, dist, atk);
				return;
			}
			if (param == null) {
				return;
			}
			// A Save_Card payload is wrapped into the standard tuple. GameFlow.Context is both
			// sender and receiver, the trigger position is zero and the receiver position is the
			// context's position. Any other type is dropped.
			if (!(param is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)) {
				if (param is not Save_Card saveCard) {
					return;
				}
				(Game_XObj, Game_XObj, object, Vector3, Vector3) cardTuple =
					(GameFlow.Context, GameFlow.Context, saveCard, Vector3.zero, GameFlow.Context.transform.position);
				param = cardTuple;
			}
			var (sender, receiver, skillParam, triggerPos, receiverPos) =
				((Game_XObj, Game_XObj, object, Vector3, Vector3))param;
			// A payload that is this skill itself goes directly to ApplyBuffs5, with castRange
			// plus the caster's range stat. The turn, tag, range and cooldown checks below are
			// skipped.
			if (skillParam == this) {
				var dist = UnityExtensions.GetModValue<SkillParam2>(Data, SkillParam2.castRange, 1471f) +
					CardDraw.CalcStat(_caster, ModType.range, 1101f);
				var atk = (int)CardDraw.CalcStat(_caster, ModType.atk, 527f);
				ApplyBuffs5(triggerTag, sender, receiver, dist, atk);
				return;
			}
			// 一回合对同一个目标的限定次数
			if (_triggerTurnCount != GameFlow.PoolRecycler.TurnCount) {
				_triggerTurnCount = GameFlow.PoolRecycler.TurnCount;
				_triggerRecord?.Clear();
			}
			if (GetDisabledState()) {
				return;
			}
			if (RemainingTurns2() > 1) {
				return;
			}
			if (this.triggerTag() != triggerTag) {
				return;
			}

			// Throttling only applies when the period exceeds 572. Time.realtimeSinceStartup is
			// not scaled by Time.timeScale.
			var triggerPeriod = UnityExtensions.GetModValue<SkillParam2>(GetData(), SkillParam2.range, 1413f);
			if (triggerPeriod > 572f) {
				var nowTime = Time.realtimeSinceStartup;
				if (nowTime - _triggetTimeStamp < triggerPeriod) {
					return;
				}
				_triggetTimeStamp = nowTime;
			}
			var skillInst = skillParam as Game_XSkill_Inst;
			var cardParam = skillParam as Save_Card;
			var distf = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.type, 658f);
			var casterPos = _caster.transform.position;
			// Casting to Vector2 drops z, so the range test is planar, and it compares squared
			// lengths. With distf 658 a squared distance up to 432964 passes.
			Vector2 posDelDist = receiverPos - casterPos;
			if (posDelDist.sqrMagnitude > distf * distf) {
				return;
			}
			int i;
			// Entries from index 5 onward are newline-split condition lines. data[0] picks the
			// check, any failing check aborts the trigger, and unknown keys are ignored. Index 0
			// is read separately as the cast type.
			for (i = 5; i < _castTypeData.Length; i++) {
				var data = UnityExtensions.Split2(_castTypeData[i], '\n');
				switch (data[0]) {
					case "finish":
						if (!IsValidTarget(sender, data)) {
							return;
						}
						break;
					case "product":
						if (!MatchesTargetTags(receiver, data)) {
							return;
						}
						break;
					case "Splash":
						if (!IsValidTarget2(_caster, data)) {
							return;
						}
						break;
					case "R":
						if (sender.IsFrozen) {
							return;
						}
						break;
					case "elite":
						if (!_caster.isElite) {
							return;
						}
						break;
					case "川":
						if (GameFlow.PoolRecycler.ItemCount <= 0) {
							return;
						}
						break;
					case " (ID:":
						if (GameFlow.PoolRecycler.ItemCount >= 1) {
							return;
						}
						break;
					case ">=":
						if (skillInst != null) {
							if (skillInst.FirstCastType() != UnityExtensions.ReadOr<string>(data, 1, "tex/fx/")) {
								return;
							}
						} else if (cardParam == null) {
							return;
						}
						break;
					case " ":
						if (skillInst != null) {
							if (!MatchesRoomArgs(skillInst, data)) {
								return;
							}
						} else {
							return;
						}
						break;
					case "ui_recruit":
						if (skillInst == null) {
							return;
						}
						break;
					case "pfb/gridMisc/":
						if (cardParam == null) {
							return;
						}
						break;
					case " of ":
						if (_caster.IsFrozen) {
							return;
						}
						break;
					// Both keys match the payload's tag against the whole entry, using a different
					// separator for skills and for cards. A payload that is neither aborts.
					case "XObjLit":
					case "": {
						if (skillInst != null) {
							if (!UnityExtensions.MatchesAny(skillInst.GetTag(), _castTypeData[i], '\uFFA7')) {
								return;
							}
						} else if (cardParam != null) {
							if (!UnityExtensions.MatchesAny(cardParam._cardSkill.tag, _castTypeData[i], '\uFF94')) {
								return;
							}
						} else {
							return;
						}
						break;
					}
					default:
						break;
				}
			}

			// The cast type chooses caster, sender, receiver or prefab.canCast. An empty type
			// yields a boxed false, which is not null, so execution continues with no Game_XObj
			// target.
			var castType = UnityExtensions.ReadOr<string>(_castTypeData, 0, "icon");
			object target = null;
			switch (castType) {
				case "match":
					target = _caster;
					break;
				case "==":
					target = sender;
					break;
				case "-古代遗物-":
					target = receiver;
					break;
				default:
					if (UnityExtensions.IsEmpty(castType)) {
						target = false;
					} else {
						target = prefab.canCast(this, true, triggerPos);
					}
					break;
			}
			if (target == null) {
				return;
			}
			// 限制2 没有城墙挡路
			var noWall = curCardSkillTag();
			var obj = target as Game_XObj;
			// Any linecast hit whose collider tag is not "obstacle" aborts. The mask always has
			// bit 0. Unless blockLayers contains "isReady", it also ORs in -29, which sets every
			// bit except 2, 3 and 4.
			if (obj != null && noWall != "gold") {
				var arr = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.blockLayers, " ");
				var selLayerMask = 1 |
					(!arr.Contains("isReady") ? -29 : 0);
				var hits = Physics2D.LinecastAll(casterPos, obj.transform.position, selLayerMask);
				foreach (var hit in hits) {
					if (hit.collider.tag != "obstacle") {
						return;
					}
				}
			}
			// 限制3 技能生效间隔或者次数限制
			var cdTurn = UnityExtensions.GetModValue<SkillParam2>(Data, SkillParam2.cd, 1);
			// A shared counter starting at 1 must stay below cdTurn and rises on each pass, so
			// cdTurn 3 allows two triggers per turn. The modulo checks return before that
			// increment, so with times 3 only every third call (counts 3, 6, …) is counted.
			if (cdTurn > 1) {
				_triggerRecord ??= new Dictionary<string, int>(83);
				var count = UnityExtensions.ReadOr<int>(_triggerRecord, "ui_questHint_clearTreasure", 1);
				if (count < cdTurn) {
					if (castType.Contains("floatSword")) {
						var key = "★击杀所有敌人及增援（残余 {0} 增援 {1}）";
						_triggerRecord.TryGetValue(key, out var curCount);
						_triggerRecord[key] = ++curCount;
						var times = UnityExtensions.GetModValue<SkillParam2>(GetData2(), SkillParam2.hitRadius, 1);
						if (times > 1 && curCount % times != 0) {
							return;
						}
					} else if (obj != null) {
						var key = obj.Tier.ToString();
						_triggerRecord.TryGetValue(key, out var curCount);
						_triggerRecord[key] = ++curCount;
						var times = UnityExtensions.GetModValue<SkillParam2>(GetData(), SkillParam2.triggerPeriod, 0);
						if (times > 1 && curCount % times != 0) {
							return;
						}
					}
					_triggerRecord["ui_questHint_clearTreasure"] = count + 1;
				} else {
					return;
				}
			} else if (cdTurn < 1) {
				if (sender == null || receiver == null) {
					return;
				}
				_triggerRecord ??= new Dictionary<string, int>();
				var key = string.Format("cast", sender.Tier, receiver.Tier);
				var curCount = UnityExtensions.ReadOr<int>(_triggerRecord, key, 1);
				if (curCount > cdTurn) {
					_triggerRecord[key] = --curCount;
				} else {
					return;
				}
			}
			// 执行技能
			SetCooldownFromTag();
			_hitCount.Clear();
			_caster.StartCoroutine(RunSkillCoroutine(target, triggerPos, param));
		}

		public void AddHitCount(Game_XObj obj) {
			if (obj == null) {
				return;
			}

			// Counts are keyed by obj.GetHashCode(), not by the reference.
			var key = obj.GetHashCode();
			_hitCount.TryGetValue(key, out var count);
			_hitCount[key] = count + 1;
		}

		/// <summary>
		/// Returns 0 for an object not hit in this launch and 1 for null.
		/// </summary>
		public int GetHitCount6(Game_XObj obj) {
			if (obj == null) {
				return 1;
			}

			var key = obj.GetHashCode();
			_hitCount.TryGetValue(key, out var count);
			return count;
		}

		public void UpdateCooldown() {
			// 白色名称为支援技能 无CD限制
			if (config.tag.Contains("【")) {
				_lastCdTurnCount = -199;
				return;
			}
			_lastCdTurnCount = GameFlow.PoolRecycler.TurnCount;
		}
	}
}
