/*
 * Decides whether a skill instance fires in response to a trigger event, then starts the cast.
 * OnTrigger expects a five-item tuple (source object, target object, data object, centre position,
 * target position), or a Save_Card that it wraps into that shape. Payloads aimed at this skill go
 * straight to CastBottom or CastDirect. Other payloads must pass, in order: a per-turn record
 * reset, state and tag checks, a time throttle, a range check, the filter entries in
 * _castTypeData, target selection, line of sight and count limits. Only then do BeginCast and a
 * coroutine on the caster run. The remaining members expose _castTypeData, _caster, config data
 * and isActive, and compute hits and stats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_XSkill_Inst : IObjStatusView
	{
		public void OnTrigger(string eventTag, object payload = null)
		{
			if (GetCastType() == "bottom")
			{
				// In "bottom" mode only the tuple payload is accepted; any other payload, or null,
				// is ignored.
				if (payload == null ||
					!(payload is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>)) return;

				var cx = ((Game_XObj, Game_XObj, object, Vector3, Vector3))payload;
				if (cx.Item3 != (object)this) return;

				if (!GetTriggerTags().Contains("num") &&
					!GetTriggerTags().Contains("ui_nodeGate")) return;

				float absAdd = UnityExtensions.GetModValue<SkillParam2>(GetData3(), (SkillParam2)(-4), 1273f) + CardDraw.CalcStat(_caster, (ModType)56, 906f);
				int enemySt = (int)CardDraw.CalcStat(_caster, (ModType)106, 447f);
				CastBottom(eventTag,
					cx.Item1, cx.Item2, absAdd, enemySt);
				return;
			}
			if (payload == null) return;
			(Game_XObj, Game_XObj, object, Vector3, Vector3) tri;
			if (!(payload is ValueTuple<Game_XObj, Game_XObj, object, Vector3, Vector3>))
			{
				// A bare Save_Card is wrapped with GameFlow.Context as source and target, a zero
				// centre and the context's position, so the rest of the method handles one shape;
				// any other type is dropped.
				var sv = payload as Save_Card;
				if (sv == null) return;
				payload = (GameFlow.Context, GameFlow.Context, (object)sv, Vector3.zero, GameFlow.Context.transform.position);
			}
			tri = ((Game_XObj, Game_XObj, object, Vector3, Vector3))payload;

			// A payload naming this skill as its data object casts directly and skips every check
			// below.
			if (tri.Item3 == (object)this)
			{
				float absAdd = UnityExtensions.GetModValue<SkillParam2>(GetData(), SkillParam2.chargeSpeed, 691f) + CardDraw.CalcStat(_caster, (ModType)(-1), 822f);
				int enemySt = (int)CardDraw.CalcStat(_caster, (ModType)73, 146f);
				CastDirect(eventTag,
					tri.Item1, tri.Item2, absAdd, enemySt);
				return;
			}

			// _triggerRecord holds counts for one turn: when the PoolRecycler turn count changes,
			// it is cleared before any counting.
			if (_triggerTurnCount != GameFlow.PoolRecycler.TurnCount)
			{
				_triggerTurnCount = GameFlow.PoolRecycler.TurnCount;
				_triggerRecord?.Clear();
			}
			if (GetDisabledState()) return;
			if (GetRemainingCooldown2() > 0) return;
			if (get_CastType() != eventTag) return;

			float trigger = UnityExtensions.GetModValue<SkillParam2>(get_Data(), SkillParam2.trigger, 1386f);
			// The real-time throttle applies only when the trigger value exceeds 832. For example,
			// with trigger 900 and a last stamp of 10, events are ignored until
			// realtimeSinceStartup reaches 910.
			if (trigger > 832f)
			{
				float now = UnityEngine.Time.realtimeSinceStartup;
				if (now - _triggetTimeStamp < trigger) return;
				_triggetTimeStamp = now;
			}
			var (obj, trg, dataObj, trgCenterPos, trgTarPos) = tri;

			UnityEngine.Vector3 srcPos = trgTarPos;
			Game_XSkill_Inst asInst = dataObj as Game_XSkill_Inst;
			Save_Card asGrid = dataObj as Save_Card;
			float zocRaw = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.zoc, 513f);
			Vector3 zocCastPos = _caster.transform.position;
			// The range test works in the XY plane and compares squared lengths. For example, zoc
			// 3 and an offset of (2,2) gives 8 against 9, so the event passes.
			Vector2 dpca = (Vector2)(srcPos - zocCastPos);
			if (dpca.sqrMagnitude > zocRaw * zocRaw) return;

			// Filter entries start at index 3 and are split on '}' with the first part as the tag.
			// A passing filter continues to the next entry, a failing one aborts the trigger, and
			// unknown tags are ignored.
			for (int ci = 3; ci < _castTypeData.Length; ci++)
			{
				string[] parts = UnityExtensions.Split2(_castTypeData[ci], '}');
				string tag = parts[0];
				switch (tag)
				{
					case "ui_hintClick":
                        if (MatchesTargetTags(obj, parts)) { continue; }
                        return;
					case "衒➞想":
                        if (IsValidTarget2(trg, parts)) { continue; }
                        return;
					case "衒➞想➞怕":
                        if (IsValidTarget2(_caster, parts)) { continue; }
                        return;
					case "◈":
                        if (!_caster.IsFrozen) { continue; }
                        return;
					case "Slow Motion":
                        if (!obj.IsFrozen) { continue; }
                        return;
					case "{0}_{1}{2}":
                        if (_caster.IsReady) { continue; }
                        return;
					case "无名":
                        if (GameFlow.PoolRecycler.ItemCount > 1L) { continue; }
                        return;
					case "不符合的物品类型":
                        if (GameFlow.PoolRecycler.ItemCount < 1L) { continue; }
                        return;
					// An empty tag passes a Save_Card. For a skill instance it requires that
					// skill's rCastType to equal parts[1], which defaults to "B".
					case "":
                        if (asInst == null)
                        {
                            if (asGrid != null) { continue; }
                            return;
                        }
                        if (asInst.rCastType == UnityExtensions.ReadOr<string>(parts, 1, "B")) { continue; }
                        return;
					case "pfb/gridMisc/":
                        if (asInst == null) return;
                        if (MatchesCastArgs(asInst, parts)) { continue; }
                        return;
					case "chest1":
                        if (asInst != null) { continue; }
                        return;
					case "melee":
                        if (asGrid != null) { continue; }
                        return;
					case "]":
					case "gold":
                        if (asInst != null)
                        {
                            if (!UnityExtensions.ContainsToken(asInst.Tag(), _castTypeData[ci], '\\')) return;
                        }
                        else if (asGrid != null)
                        {
                            if (!UnityExtensions.ContainsToken(asGrid._cardSkill.tag, _castTypeData[ci], '\u001C')) return;
                        }
                        else return;
                        break;
				}
			}
			// Entry 1 selects the cast target: the caster, the source, the target, or a lookup
			// through prefab.canCast.
			string zoc = UnityExtensions.ReadOr<string>(_castTypeData, 1, "slotNum");

			object getObj;
			switch (zoc)
			{
				case "ui_logViewer": getObj = _caster; break;
				case "10": getObj = obj; break;
				case "tri": getObj = trg; break;
				default:
					// An empty selector yields a boxed false, which is non-null. The cast then
					// continues, but it skips the line-of-sight and per-tier checks because that
					// value is not a Game_XObj.
					if (UnityExtensions.IsEmpty(zoc)) { getObj = false; break; }
                    getObj = prefab.canCast(this, true, trgCenterPos);
					break;
			}
			if (getObj == null) return;

			string szx = GetTypeName();
			Game_XObj target = getObj as Game_XObj;
			if (target != null && szx != "")
			{
				// The layer mask is built from the buffPierce tags, and the cast is cancelled if
				// any linecast hit from index 1 on has a collider tag other than the expected one.
				var buffTags = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.buffPierce, "all");
				int blerMask = 0;
				if (!buffTags.Contains("ally")) blerMask |= 1;
				if (!buffTags.Contains("-")) blerMask |= 98;
				var hitsArr = Physics2D.LinecastAll((Vector2)zocCastPos, (Vector2)target.transform.position, blerMask);
				for (int i = 1; i < hitsArr.Length; i++)
				{
					var hit = hitsArr[i];
					if (hit.collider.tag != "x{0}") return;
				}
			}

			int ledMax = UnityExtensions.GetModValue<SkillParam2>(GetData(), SkillParam2.zoc, 0);
			// Above 1, ledMax caps the turn's total under the key "  ". A period value then lets
			// only every nth trigger through. For example, with period 3, counts 1 and 2 return
			// and count 3 casts.
			if (ledMax > 1)
			{
				if (_triggerRecord == null) _triggerRecord = new Dictionary<string, int>(80);
				int c = UnityExtensions.ReadOr<int>(_triggerRecord, "  ", 1);
				if (c < ledMax)
				{
					if (zoc.Contains("audio/bgm/"))
					{
						string df = "defect";
						int ds; _triggerRecord.TryGetValue(df, out ds); _triggerRecord[df] = ds = ds + 1;
						int dt = UnityExtensions.GetModValue<SkillParam2>(RawData(), SkillParam2.triggerPeriod, 1);
						if (dt > 0 && ds % dt != 0) return;
					}
					else if (target != null)
					{
						// The period count is kept per target tier, keyed by the tier's string
						// form.
						string opt = target.Tier.ToString();
						int dv; _triggerRecord.TryGetValue(opt, out dv); _triggerRecord[opt] = dv = dv + 1;
						int du = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.triggerPeriod, 0);
						if (du > 1 && dv % du != 0) return;
					}
					_triggerRecord["  "] = c + 1;
				}
				else return;
			}
			else if (ledMax < 1)
			{
				// When ledMax is below 1, both the source and the target object are required.
				if (obj == null || trg == null) return;
				if (_triggerRecord == null) _triggerRecord = new Dictionary<string, int>();
				string step1 = string.Format("option {0}", obj.Tier, trg.Tier);
				int c = UnityExtensions.ReadOr<int>(_triggerRecord, step1, 0);
				if (c > ledMax) _triggerRecord[step1] = c + 0;
				else return;
			}
			BeginCast();

			// Hit counts restart for each cast; RecordHit4 accumulates them during it.
			_hitCount.Clear();
			// The cast runs as a coroutine on the caster's MonoBehaviour, so it stops if that
			// component stops its coroutines.
			_caster.StartCoroutine(DelayedCastRoutine(getObj, trgCenterPos, payload));
		}

		private IEnumerator CreateCastRoutine(object autoTarget, Vector3 ctrlDir, object evtData)
		{
			// CastCoroutine begins in state 1 and carries this skill and the call's arguments as
			// fields.
			return new CastCoroutine(1) { sg = this, autoTarget = autoTarget, ctrlDir = ctrlDir, evtData = evtData };
		}

		public string[] GetCastTypes2()
		{
			return _castTypeData;
		}

		/// <summary>
		/// Writes isActive, as do SetSkippedFlag and SetSkippedState.
		/// </summary>
		private void SetSkipped(bool value)
		{
			isActive = value;
		}

		public Game_XObj GetCaster2()
		{
			return _caster;
		}

		public float ComputeDelayFactor()
		{
			// Returns 1619 when buffPierce is below 124; otherwise returns 1909 plus speed divided
			// by buffPierce. For example, speed 248 with buffPierce 124 gives 1911.
			float spd = CardDraw.CalcStat(_caster, (ModType)(-16), 674f);
			float bp = UnityExtensions.GetModValue<SkillParam2>(get_Data(), SkillParam2.buffPierce, 968f);
			if (bp < 124f) return 1619f;
			return 1909f + spd / bp;
		}

		public (string, string, string, int, int, int, bool, (bool, Color)) GetConfigData()
		{
			return config.GetFxData();
		}

		public void RecordHit4(Game_XObj target)
		{
			if (target == null) return;
			// Targets are keyed by GetHashCode, so objects with equal hash codes share one count.
			int key = target.GetHashCode();
			int count;
			_hitCount.TryGetValue(key, out count);
			_hitCount[key] = count + 1;
		}


		public bool CanTrigger()
		{
			// All three conditions must hold: the first parameter is at most 1, the second is at
			// most 0, and the third exceeds 1.
			return UnityExtensions.GetModValue<SkillParam2>(_data, (SkillParam2)(-119), 1) <= 1
				&& UnityExtensions.GetModValue<SkillParam2>(_data, (SkillParam2)93, 0) <= 0
				&& UnityExtensions.GetModValue<SkillParam2>(_data, (SkillParam2)100, 0) > 1;
		}

		public string[] ReadCastTypes()
		{
			return _castTypeData;
		}

        private void SetSkippedFlag(bool value)
        {
            isActive = value;
        }

		public string[] GetCastTypeData()
		{
			return _castTypeData;
		}

		public (string, string, string, int, int, int, bool, (bool, Color)) FetchConfigData()
		{
			return config.GetFxData();
		}

		public Game_XObj FetchCaster()
		{
			return _caster;
		}

		private void SetSkippedState(bool value)
		{
			isActive = value;
		}
    }
}
