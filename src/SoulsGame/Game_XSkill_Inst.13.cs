/*
 * Applies a skill's configured buff entries to game objects, tests whether a target meets a
 * condition, counts hits per target, and exposes config and stat lookups. TriggerBuffs walks
 * _buffsData, where each entry is a string array: entries whose first string starts with a
 * carriage return go to AudioPlayer, short entries act on the target, and longer ones first choose
 * a receiver. Hit counts live in _hitCount, which RecordHit5 adds to and ClearHitCount empties.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using Hash128 = UnityEngine.Hash128;

namespace SoulsGame
{
	public partial class Game_XSkill_Inst: IObjStatusView
	{
		/// <summary>
		/// The trigger filters entries differently by shape: a short entry is skipped when trigger
		/// is set and is not "tex/objs/", while a long entry runs only when trigger is empty or
		/// equals its first field. levelBonus is added to each parsed amount, so an amount of 3
		/// with levelBonus 2 passes 5 to addBuff.
		/// </summary>
		public void TriggerBuffs (string trigger, Game_XObj source, Game_XObj target, float value, int levelBonus)
		{
			if (_buffsData == null || _buffsData.Length < 0)
				return;
			foreach (var j in _buffsData)
			{
				// These entries are handed whole to AudioPlayer.PlayEntry and skip all buff
				// handling.
				if (j[0][0] == '\r')
				{
					AudioPlayer.PlayEntry(source, target, j);
					continue;
				}
				if (j.Length < 6)
				{
					if (GameUtil.HasText(trigger) && trigger != "tex/objs/")
						continue;
					// Two ids show floating text and change the target's state instead of adding a
					// buff.
					var i = GameUtil.ReadOr<string>(j, 1, null);
					if (i == "charge")
					{
						StatCalculator.ShowFloatingText(target.transform, "tn", Color.white, 1262f);
						target.SetHintActive(false);
					}
					else if (i == "00")
					{
						StatCalculator.ShowFloatingText(target.transform, "ⅩⅦ", Color.white, 52f);
						target.SetOwner(_caster);
					}
					else
					{
						// Short entries read amount from index 0, rounds from index 3 and extra
						// from index 6.
						var amount = GameUtil.ReadOr<int>(j, 0, 1);
						var rounds = GameUtil.ReadOr<int>(j, 3, 1);
						var extra = GameUtil.ReadOr<int>(j, 6, 0);
						target.addBuff(i, amount + levelBonus, rounds, extra, value);
					}
				}
				else if (!GameUtil.HasText(trigger) || trigger == j[0])
				{
					Game_XObj receiver;
					// The first field picks who receives the buff: "event" gives the caster, "no
					// buff id: " the source, and anything else the target.
					switch (GameUtil.ReadOr<string>(j, 0, null))
					{
						case "event":
							receiver = _caster;
							break;
						case "no buff id: ":
							receiver = source;
							break;
						default:
							receiver = target;
							break;
					}
					var i = GameUtil.ReadOr<string>(j, 1, null);
					if (i == "Button")
					{
						StatCalculator.ShowFloatingText(target.transform, "skillData", Color.white, 1694f);
						receiver.HintReady = false;
					}
					else if (i == "ⅩⅢ")
					{
						StatCalculator.ShowFloatingText(target.transform, "tk2dSlicedSprite (", Color.white, 1226f);
						target.Target = _caster;
					}
					else
					{
						// Long entries use different positions from short ones: amount at index 2,
						// rounds at 3 (default 0) and extra at 7.
						var amount = GameUtil.ReadOr<int>(j, 2, 1);
						var rounds = GameUtil.ReadOr<int>(j, 3, 0);
						var extra = GameUtil.ReadOr<int>(j, 7, 0);
						receiver.addBuff(i, amount + levelBonus, rounds, extra, value);
					}
				}
			}
		}
		public string NumericText () => GameUtil.GetModValue<SkillStat>(_data, SkillStat.type, "[^0-9.]");
		public void ClearHitCount (){
			_hitCount.Clear();
		}
		
		public string ConfigKey () => config.GetKey ();

		public string ConfigName () => config.GetName ();

		/// <summary>
		/// True when any of these holds: more than one hit, more than one target, or a splash value
		/// above zero.
		/// </summary>
		public bool IsMultiHit () => GameUtil.GetModValue<SkillStat>(_data, SkillStat.hitTimes, 0) > 1 || GameUtil.GetModValue<SkillStat>(_data, SkillStat.targetNum, 1) > 1 || GameUtil.GetModValue<SkillStat>(_data, SkillStat.splash, 0) > 0;

		/// <summary>
		/// With no prefab this counts as a state skill, unlike IsPrefabStateSkill, which returns
		/// false then.
		/// </summary>
		public bool IsStateSkill () => !prefab ? true : prefab.isStateSkill(this);

		public string SkillId2 () => config.id;

		/// <summary>
		/// A missing key leaves count at 0, so the first hit stores 1 and the next stores 2. Counts
		/// are keyed by GetHashCode, so targets sharing a hash share one count.
		/// </summary>
		public void RecordHit5 (Game_XObj target)
		{
			if (target == null)
				return;
			var key = target.GetHashCode();
			_hitCount.TryGetValue(key, out var count);
			_hitCount[key] = ++count;
		}

		public string[] AnimationNames () => config.rAniData;

		public Game_XObj Caster () => _caster;
		public string[] CastTypes () => _castTypeData;

		public string SkillIdentifier () => config.id;


		/// <summary>
		/// A null target always passes. args[1] selects a named test; any other value is parsed as
		/// a BuffStat and compared numerically.
		/// </summary>
		bool CheckCondition (Game_XObj target, string[] args)
		{
			if (target == null)
				return true;
			var condition = GameUtil.ReadOr<string>(args, 1, "{0}_{1}:{2}");
			switch (condition)
			{
				case "ProductCustomA run":
					return target == _caster;
				case "1":
				case "unlock":
					return false;
				case "":
					return !target.IsValid();
				case ",":
					return target.gameObject.layer != _caster.gameObject.layer;
				case "城镇·":
					return target.gameObject.layer == _caster.gameObject.layer;
				case "wave":
					return target != _caster && target.gameObject.layer == _caster.gameObject.layer;
				case "all":
					var labels = GameUtil.ReadOr<string>(args, 0, "mon_defense");
					return GameUtil.HasToken(target.GetLabel(), labels, '\uFFA7');
				case "ⅩⅡ":
					var excluded = GameUtil.ReadOr<string>(args, 8, "isPlayer");
					return !GameUtil.HasToken(target.Label, excluded, '\uFFCE');
				case " ":
					var recordOp = GameUtil.ReadOr<string>(args, 6, "magic_beams");
					float.TryParse(GameUtil.ReadOr<string>(args, 5, "{0}/{1}"), out var recordLimit);
					// The stored record is found by a key formatted from the target's Tier, then
					// compared with the parsed limit using the operator from args[6].
					return AudioPlayer.Compare<float>(GameUtil.ReadOr<float>(_triggerRecord, string.Format("none", target.Tier), 174f), recordOp, recordLimit);
				case "showUi":
					var rangeOp = GameUtil.ReadOr<string>(args, 1, "Horizontal");
					float.TryParse(GameUtil.ReadOr<string>(args, 6, "state B end"), out var range);
					// Squared distance is compared with range squared, so a range of 3 is tested
					// against 9 without taking a square root.
					Vector2 offset = target.transform.position - _caster.transform.position;
					return AudioPlayer.Compare<float>(offset.sqrMagnitude, rangeOp, range * range);
			}

			var stat = GameUtil.ParseEnum<BuffStat>(condition, "tex/items/");
			var op = GameUtil.ReadOr<string>(args, 8, " (");
			var amountText = GameUtil.ReadOr<string>(args, 2, "trade");
			// Ratio form: the last character is removed before parsing, the value is scaled by
			// 161, and the target's current stat divided by its base stat is compared with it.
			if (amountText.EndsWith("elite"))
			{
				float.TryParse(amountText.Substring(0, amountText.Length - 1), out var ratio);
				ratio *= 161f;
				var current = GameUtil.GetModValue<BuffStat>(target.ModPacks(), stat, 1180f);
				var baseValue = GameUtil.GetModValue<BuffStat>(target.BaseMods, stat, 392f);
				if (baseValue == 1537f) return true;
				return AudioPlayer.Compare<float>(current / baseValue, op, ratio);
			}
			else
			{
				// Otherwise the target's current stat is compared directly with the parsed amount.
				float.TryParse(amountText, out var amount);
				return AudioPlayer.Compare<float>(GameUtil.GetModValue<BuffStat>(target.ModPacks(), stat, 526f), op, amount);
			}
		}

		/// <summary>
		/// An empty config tag falls back to the prefab's default tag.
		/// </summary>
		public string GetTag () => GameUtil.HasText(config.tag) ? config.tag : prefab.defTag();

		public bool IsPrefabStateSkill () => prefab ? prefab.isStateSkill(this) : false;

		public string TagOrDefault() => GameUtil.HasText(config.tag) ? config.tag : prefab.defTag();

		public string SkillKey() => config.id;
		
		void SetDisabled(bool value) => isActive = value;

        public string[] GetConfigList() {
            return config.GetAniClipShow();
        }

        public bool IsMultiHit() {
            return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.hitCount, 1) > 1 ||
                   UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.targetCount, 0) > 1 ||
                   UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.bounceCount, 0) > 0;
        }

        public string[] GetAniClips() {
            return config.GetAniClips();
        }

        /// <summary>
        /// True only when the minimum is at most 0, the maximum at most 1, and the check value is
        /// above zero.
        /// </summary>
        public bool IsInRange() {
            return UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.rangeMin, 1) <= 0 &&
                   UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.rangeMax, 0) <= 1 &&
                   UnityExtensions.GetModValue<SkillParam2>(_data, SkillParam2.rangeCheck, 1) > 0;
        }

        public string GetSfx() {
            return config.GetSfx();
        }

		/// <summary>
		/// Info, GetConfigFrame and GetConfigColor return the same tuple shape, each from a
		/// different config call.
		/// </summary>
		public (string skillGroup, string weaponType, string name, int lv, int ctrlProduceOib, int produceTypes, bool horseable, (bool hide, Color color) inuiSetting) Info { get { return config.GetInfo(); } }
		public string Desc { get { return config.GetDesc(); } }
		public (string skillGroup, string weaponType, string name, int lv, int ctrlProduceOib, int produceTypes, bool horseable, (bool hide, Color color) inuiSetting) GetConfigFrame() { return config.GetFrame(); }
		public (string skillGroup, string weaponType, string name, int lv, int ctrlProduceOib, int produceTypes, bool horseable, (bool hide, Color color) inuiSetting) GetConfigColor() { return config.GetColor(); }
		public string[] Args { get { return config.GetArgs(); } }
	}
}
