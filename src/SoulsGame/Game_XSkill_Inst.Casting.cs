/*
 * Holds the state of one skill instance and the logic that runs it. MatchCondition tests a target
 * against a text command. CastRoutine wraps the prefab's cast with action broadcasts and an active
 * flag. ApplyBuffs applies buffs described by string arrays. Most read-only properties pass
 * through fields of config or values looked up in _data. Cooldown and RemainingZoc both subtract
 * the turns elapsed since _lastCdTurnCount, so they count from the last SetOnceCooldown call.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame {
	public partial class Game_XSkill_Inst : IMessageReceiver {

		private Game_XObj _caster;
		private Json_XObjSkill config;
		private object[] _data;
		private Json_XObjMod[] _objMod;
		private string _showId;
		private Game_XSkill prefab;
		private string[] _castTypeData;
		private string[][] _buffsData;
		private bool isActive;
		/// <summary>
		/// Turn number, from GameFlow.PoolRecycler.TurnCount, at which the cooldown and zoc
		/// countdowns started.
		/// </summary>
		private int _lastCdTurnCount;
		/// <summary>
		/// Counts keyed by a target's Tier written as a string; read by the "trigger" condition,
		/// where a missing key counts as 0.
		/// </summary>
		private Dictionary<string, int> _triggerRecord;
		private int _triggerTurnCount;
		private float _triggetTimeStamp;

		//配置信息
		public string rTag { get { return UnityExtensions.HasText(config.tag) ? config.tag : prefab.defTag(); } }
		//脚本
		bool MatchCondition(Game_XObj target, string[] args) { 
			// args[1] is the command, args[2] the comparison operator (default "==") and args[3]
			// the value (default "1"). Boolean checks that fail break out and reach the final
			// return false.
			if (target == null) return false;
			var cmd = UnityExtensions.ReadOr<string>(args, 1, "");
            switch (cmd) {
                case "isReady"   : if (target.HintReady) return true; break;
                case "isNotReady": if (!target.HintReady) return true; break;
                case "isEnemy"   : if (target.gameObject.layer != _caster.gameObject.layer) return true; break;
                case "isSelfAlly": if (target.gameObject.layer == _caster.gameObject.layer) return true; break;
                case "isAlly"    : if (target != _caster && target.gameObject.layer == _caster.gameObject.layer) return true; break;
                case "isSelf"    : if (target == _caster) return true; break;
                case "isSameType": if (target.ObjData._id == _caster.ObjData._id) return true; break;
                case "tag"       : return UnityExtensions.ContainsAnyToken(target.Label, UnityExtensions.ReadOr<string>(args, 2, ""), ' ');
                case "noTag"     : return !UnityExtensions.ContainsAnyToken(target.Label, UnityExtensions.ReadOr<string>(args, 2, ""), ' ');
                case "trigger"   :
                    var op = UnityExtensions.ReadOr<string>(args, 2, "==");
                    float.TryParse(UnityExtensions.ReadOr<string>(args, 3, "1"), out float value);
                    // Example: args {_, "trigger", ">=", "2"} is true once the record for the
                    // target's tier reaches 2.
                    return AudioPlayer.IsCompareTrue<float>(UnityExtensions.ReadOr<float>((IDictionary)_triggerRecord, (object)string.Format("{0}", target.Tier), 0f), op, value);
                case "disSelf":
                    var opDis = UnityExtensions.ReadOr<string>(args, 2, "==");
                    float.TryParse(UnityExtensions.ReadOr<string>(args, 3, "1"), out float valueDis);
                    // The cast to Vector2 drops z, so only the planar offset counts.
                    var distance = (Vector2)(target.transform.position - _caster.transform.position);
                    // Squared distance is compared with the squared value, which avoids a square
                    // root. With value 3 the limit is 9, so an offset of (2,2), squared length 8,
                    // passes "<".
                    return AudioPlayer.IsCompareTrue<float>(distance.sqrMagnitude, opDis, valueDis * valueDis);
                default:
                    // Any other command is read as a ModType name and compared with the target's
                    // ExtraData value for that stat.
                    var prop = UnityExtensions.ParseEnum<ModType>(cmd, "");
                    var evt  = UnityExtensions.ReadOr<string>(args, 2, "==");
                    var val  = UnityExtensions.ReadOr<string>(args, 3, "1");
                    // A value such as "50%" compares current over max. ExtraData 30 with MaxData
                    // 60 gives 0.5, so ">=" "50%" is true.
                    if (val.EndsWith("%")) { //转换为百分比
                        float.TryParse(val.Substring(0, val.Length-1), out float rateVal);
                        rateVal *= 0.01f;
                        var cv  = UnityExtensions.GetModValue<ModType>(target.ExtraData, prop, 0f);
                        var max = UnityExtensions.GetModValue<ModType>(target.MaxData, prop, 1f);
                        // Guards the division; a zero max always fails the check.
                        if (max == 0) return false;
                        return AudioPlayer.IsCompareTrue<float>(cv / max, evt, rateVal);
                    }
                    float.TryParse(val, out float lateVal);
                    return AudioPlayer.IsCompareTrue<float>(UnityExtensions.GetModValue<ModType>(target.ExtraData, prop, 0f), evt, lateVal);
            }
			return false;
		}

		IEnumerator CastRoutine(object autoTarget, Vector3 ctrlDir, object evtData) {
			// Only the "cast" type broadcasts objAction before and objStop after; other types run
			// the prefab routine silently.
			bool isCast = CastType == "cast";
			if (isCast) {
				CombatUtil.BroadcastEvent("objAction", (_caster, autoTarget as Game_XObj, (object)this, ctrlDir, _caster.transform.position));
			}
			
			// State skills stay flagged active while the prefab routine runs. The reset below only
			// happens if that nested routine finishes.
			if (rIsStateSkill) {
				rIsActive = true;
				GameFlow.PoolRecycler.Add(_caster);
			}
			yield return prefab.coCast(this, autoTarget, ctrlDir, evtData);
			if (rIsStateSkill) rIsActive = false;

			if (isCast) {
				CombatUtil.BroadcastEvent("objStop", (_caster, _caster, (object)this, _caster.Anchor, _caster.transform.position));
			}
		}

		public bool IsActive { get { return isActive; } }

        /// <summary>
        /// Without a prefab the skill is treated as a state skill.
        /// </summary>
        [ShowInInspector][FoldoutGroup("Debug属性")] public bool rIsStateSkill { get { if (prefab == null) return true; return prefab.isStateSkill(this); } }	//是否是状态技能
        [ShowInInspector][FoldoutGroup("Debug属性")] public string CastType { get { return _castTypeData[0]; } }

        public object[] rData => _data;

        public Game_XObj rCaster => _caster;

        public (string, string, string, int, int, int, bool, bool, Color) rCastFx => config.rFxCast;

		public (string, string, string, int, int, int, bool, bool, Color) rHitFx
		{
			get { return config.rFxHit; }
		}

        /// <summary>
        /// 施法类型参数
        /// </summary>
        public string rCastType => _castTypeData[0];

        /// <summary>
        /// 技能显示名
        /// </summary>
        public string rName => config.rName;

        /// <summary>
        /// 音效播放信息
        /// </summary>
        public (bool, string[], string[], string[]) rSndData => config.rSndData;

		public string[] rCamShakeData => config.rCamShakeData;

		public string[] rExData => config.rExData;

		/// <summary>
		/// Remaining turns are cd minus the turns elapsed. cd 3, started at turn 10, now turn 12
		/// gives 1. The value goes to 0 and below once enough turns pass.
		/// </summary>
		public int Cooldown => _data != null ? UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.cd, 0) - (GameFlow.PoolRecycler.TurnCount - _lastCdTurnCount) : 0;

        public void SetOnceCooldown()
        {
            if (config.tag.Contains("once"))
            {
                // Pushing the start turn this far ahead keeps TurnCount minus it hugely negative,
                // so Cooldown and RemainingZoc stay very large for a "once" skill.
                _lastCdTurnCount = 1073741823;
                return;
            }
            _lastCdTurnCount = GameFlow.PoolRecycler.TurnCount;
        }

		/// <summary>
		/// 增加击中次数
		/// </summary>
		public void RecordHit(Game_XObj hitObj)
		{
			if (null == hitObj)
			{
				return;
			}
			// Hits are counted per object hash code, so equal hashes share one count.
			var guid = hitObj.GetHashCode();
			_hitCount.TryGetValue(guid, out var num);
			_hitCount[guid] = ++num;
		}

		public void ApplyBuffs(string trigger, Game_XObj source, Game_XObj target, float duration, int stackBonus)
		{
			if (_buffsData == null || _buffsData.Length < 1)
			{
				return;
			}

			foreach (string[] array in _buffsData)
			{
				// Arrays whose first entry starts with '#' skip this branch and go to
				// AudioPlayer.ApplyBuff.
				if (array[0][0] != '#')
				{
					string text;
					// Short form [name, stack, val, val2] applies to target, and only when no
					// trigger is given or the trigger is "objHit". ["burn","2","5","1"] with
					// stackBonus 1 calls addBuff("burn", 3, 5, 1, duration).
					if (array.Length < 5)
					{
						if (!UnityExtensions.HasText(trigger) || trigger == "objHit")
						{
							text = UnityExtensions.ReadOr<string>(array, 0, null);
							if (text == "ready")
							{
								// "ready" and "taunt" are special names that act directly instead
								// of adding a buff.
								CardDraw.ShowMessageText(target.transform, "再次行动", Color.white, 4f);
								target.HintReady = true;
							}
							else if (text == "taunt")
							{
								CardDraw.ShowMessageText(target.transform, "被嘲讽", Color.white, 4f);
								target.Target = _caster;
							}
							else
							{
								int sourceStack = UnityExtensions.ReadOr<int>(array, 1, 1);
								int val = UnityExtensions.ReadOr<int>(array, 2, 1);
								int val2 = UnityExtensions.ReadOr<int>(array, 3, 1);
								target.addBuff(text, sourceStack + stackBonus, val, val2, duration);
							}
						}
					}
					else if (!UnityExtensions.HasText(trigger) || trigger == array[0])
					{
						Game_XObj game_XObj;
						// "self" picks this skill's caster, "caster" the source argument, and
						// anything else the target.
						switch (UnityExtensions.ReadOr<string>(array, 1, null))
						{
							case "self":
								game_XObj = _caster;
								break;
							case "caster":
								game_XObj = source;
								break;
							default:
								game_XObj = target;
								break;
						}

						text = UnityExtensions.ReadOr<string>(array, 2, null);
						if (text == "ready")
						{
							CardDraw.ShowMessageText(target.transform, "再次行动", Color.white, 4f);
							game_XObj.HintReady = true;
						}
						else if (text == "taunt")
						{
							CardDraw.ShowMessageText(target.transform, "被嘲讽", Color.white, 4f);
							target.Target = _caster;
						}
						else
						{
							// Missing numeric entries default to 1.
							int sourceStack = UnityExtensions.ReadOr<int>(array, 3, 1);
							int val3 = UnityExtensions.ReadOr<int>(array, 4, 1);
							int val4 = UnityExtensions.ReadOr<int>(array, 5, 1);
							game_XObj.addBuff(text, sourceStack + stackBonus, val3, val4, duration);
						}
					}

					continue;
				}

				AudioPlayer.ApplyBuff(source, target, array);
			}
		}

        public string rSkillType {
            get {
                return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.type, "");
            }
        }

        public bool rIsActive {
            get {
                return isActive;
            }
            private set {
                isActive = value;
            }
        }

        public bool rHasAtk {
            get {
                // True when any of atk, atkM or atkMin is positive.
                return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.atk, 0) > 0 ||
                    UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.atkM, 0) > 0 ||
                    UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.atkMin, 0) > 0;
            }
        }

		public (string, string, string, int, int, int, bool, bool, Color) ConfigFx
		{
			get
			{
				return config.rFx;
			}
		}

        public float rFlyFxScale {
            get {
                float flyDis = CardDraw.CalcStat(_caster, ModType.flyCol, 0f);
                float skillDis = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.flyCol, 0f);
                // Skills with a configured fly range below 1 keep scale 1. Otherwise a flyCol stat
                // of 50 on a skill range of 100 gives 1.5.
                if (skillDis < 1f) return 1f; // default scale
                else return 1f + flyDis / skillDis;
            }
        }

        public float rAoeFxScale
        {
            get
            {
                var bonus = CardDraw.CalcStat(_caster, ModType.hitRadius, 0f);
                var radius = UnityExtensions.GetModValue<SkillParam2>(rData, SkillParam2.hitRadius, 0f);
                // Without a usable radius the bonus is divided by a fixed 80 instead. Bonus 40
                // gives 1.5 with radius 0, or 1.2 with radius 200.
                if (radius < 1f)
                    return 1f + bonus / 80f;
                return 1f + bonus / radius;
            }
        }

		public (string Title, string Desc, string Tag, int Goldcost, int cost1, int cost2, bool CDPreview, bool Coloring, Color Overlap) rEndFx
		{
			get
			{
				return this.config.rFxEnd;
			}
		}

        public string[] rAniData
        {
            get
            {
                return config.rAniData;
            }
        }

        public int RemainingZoc()
        {
            if (_data == null)
                return 1;
            // Counts down like Cooldown but from the zoc value (default 1); with no _data it is 1.
            return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.zoc, 1) - (GameFlow.PoolRecycler.TurnCount - _lastCdTurnCount);
        }
	}
}
