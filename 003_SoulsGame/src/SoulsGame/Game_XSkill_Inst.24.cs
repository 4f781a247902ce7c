using System.Collections;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SoulsGame {
	public partial class Game_XSkill_Inst : IMessageReceiver {

		//配置信息
		public string rTag { get { return UnityExtensions.HasText(config.tag) ? config.tag : prefab.defTag(); } }
		public (string skillGroup, string weaponType, string name, int lv, int ctrlProduceOib, int produceTypes, bool horseable, (bool hide, Color color) inuiSetting) Info { get { return config.GetInfo(); } }
		public string Desc { get { return config.GetDesc(); } }
		public (string skillGroup, string weaponType, string name, int lv, int ctrlProduceOib, int produceTypes, bool horseable, (bool hide, Color color) inuiSetting) GetConfigFrame() { return config.GetFrame(); }
		public (string skillGroup, string weaponType, string name, int lv, int ctrlProduceOib, int produceTypes, bool horseable, (bool hide, Color color) inuiSetting) GetConfigColor() { return config.GetColor(); }
		public string[] Args { get { return config.GetArgs(); } }
		//脚本
		bool MatchCondition(Game_XObj target, string[] args) { 
			// With a null target, every condition fails.
			if (target == null) return false;
			var cmd = UnityExtensions.ReadOr<string>(args, 1, "");
            switch (cmd) {
                case "isReady"   : if (target.HintReady) return true; break;
                case "isNotReady": if (!target.HintReady) return true; break;
                case "isEnemy"   : if (target.gameObject.layer != _caster.gameObject.layer) return true; break;
                case "isSelfAlly": if (target.gameObject.layer == _caster.gameObject.layer) return true; break;
                // isSelfAlly counts the caster itself, while isAlly excludes it. Both compare the
                // caster's and target's layers.
                case "isAlly"    : if (target != _caster && target.gameObject.layer == _caster.gameObject.layer) return true; break;
                case "isSelf"    : if (target == _caster) return true; break;
                case "isSameType": if (target.ObjData._id == _caster.ObjData._id) return true; break;
                // Only whole words in the space-separated Label match.
                case "tag"       : return UnityExtensions.ContainsWord(target.Label, UnityExtensions.ReadOr<string>(args, 2, ""), ' ');
                case "noTag"     : return !UnityExtensions.ContainsWord(target.Label, UnityExtensions.ReadOr<string>(args, 2, ""), ' ');
                case "trigger"   :
                    var op = UnityExtensions.ReadOr<string>(args, 2, "==");
                    // If the value fails to parse, it is left at 0.
                    float.TryParse(UnityExtensions.ReadOr<string>(args, 3, "1"), out float value);
                    // Counts are keyed by the target's Tier as a string. An unrecorded tier counts
                    // as 0.
                    return AudioPlayer.Compare<float>(UnityExtensions.ReadOr<float>((IDictionary)_triggerRecord, (object)string.Format("{0}", target.Tier), 0f), op, value);
                case "disSelf":
                    var opDis = UnityExtensions.ReadOr<string>(args, 2, "==");
                    float.TryParse(UnityExtensions.ReadOr<string>(args, 3, "1"), out float valueDis);
                    var distance = (Vector2)(target.transform.position - _caster.transform.position);
                    // Both sides are squared so no square root is needed. A limit of "3" is tested
                    // against 9. The offset is cast to Vector2, so depth (z) is ignored.
                    return AudioPlayer.Compare<float>(distance.sqrMagnitude, opDis, valueDis * valueDis);
                default:
                    var prop = UnityExtensions.ParseEnum<ModType>(cmd, "");
                    var evt  = UnityExtensions.ReadOr<string>(args, 2, "==");
                    var val  = UnityExtensions.ReadOr<string>(args, 3, "1");
                    // "50%" becomes 0.5 and is compared with current / max. A missing max counts
                    // as 1, and a zero max always fails.
                    if (val.EndsWith("%")) { //转换为百分比
                        float.TryParse(val.Substring(0, val.Length-1), out float rateVal);
                        rateVal *= 0.01f;
                        var cv  = UnityExtensions.GetModValue<ModType>(target.ExtraData, prop, 0f);
                        var max = UnityExtensions.GetModValue<ModType>(target.MaxData, prop, 1f);
                        if (max == 0) return false;
                        return AudioPlayer.Compare<float>(cv / max, evt, rateVal);
                    }
                    float.TryParse(val, out float lateVal);
                    return AudioPlayer.Compare<float>(UnityExtensions.GetModValue<ModType>(target.ExtraData, prop, 0f), evt, lateVal);
            }
			return false;
		}

		IEnumerator CastRoutine(object autoTarget, Vector3 ctrlDir, object evtData) {
			bool isCast = CastType == "cast";
			if (isCast) {
				CombatUtil.BroadcastEvent("objAction", (_caster, autoTarget as Game_XObj, (object)this, ctrlDir, _caster.transform.position));
			}
			
			// The active flag is cleared only after coCast has finished.
			if (rIsStateSkill) {
				rIsActive = true;
				GameFlow.PoolRecycler.Add(_caster);
			}
			yield return prefab.coCast(this, autoTarget, ctrlDir, evtData);
			if (rIsStateSkill) rIsActive = false;

			// objStop is sent only for "cast", pairing the objAction sent before.
			if (isCast) {
				CombatUtil.BroadcastEvent("objStop", (_caster, _caster, (object)this, _caster.Anchor, _caster.transform.position));
			}
		}

		public bool IsActive { get { return isActive; } }

        /// <summary>
        /// A missing prefab is treated as a state skill.
        /// </summary>
        [ShowInInspector][FoldoutGroup("Debug属性")] public bool rIsStateSkill { get { if (prefab == null) return true; return prefab.isStateSkill(this); } }	//是否是状态技能
        [ShowInInspector][FoldoutGroup("Debug属性")] public string CastType { get { return _castTypeData[0]; } }
	}
}
