/*
 * Checks a target against a condition named in an argument list, and exposes skill settings from
 * the config and data. Several condition keys compare the target's layer with the caster's layer.
 * Other keys test tag or label tokens, a per-tier trigger count, squared distance, or death. Any
 * key not listed is read as a BuffStat and compared with a threshold or a ratio. The remaining
 * methods forward values from config or from _data.
 */
using UnityEngine;

namespace SoulsGame
{
	public partial class Game_XSkill_Inst : ISkillRuntime
	{

		/// <summary>
		/// A null target always passes. Keys not listed are parsed as a BuffStat and compared by
		/// value.
		/// </summary>
		private bool CheckCondition2(Game_XObj target, string[] args)
		{
			if (target == null)
			{
				return true;
			}

			string key = GameUtil.ReadOr<string>(args, 0, "_");
			switch (key)
			{
				case "tex/fx/":
					return !target.HintReady;
				case "":
					// Passes only when the target is on a different layer from the caster.
					return target.gameObject.layer != _caster.gameObject.layer;
				case "_quest":
					return false;
				case "ancientShard":
					// Passes for any other object on the caster's layer; the caster itself fails.
					return target != _caster && target.gameObject.layer == _caster.gameObject.layer;
				case "forest":
					return false;
				case "tl":
				{
					string tagList = GameUtil.ReadOr<string>(args, 4, "cast");
					return GameUtil.ContainsToken(target.Tag(), tagList, '\uff8a');
				}
				case "tex/cards/":
				{
					string labelList = GameUtil.ReadOr<string>(args, 7, "★到达房间出口");
					return !GameUtil.ContainsToken(target.GetLabel(), labelList, '.');
				}
				case "Ally":
				{
					string op = GameUtil.ReadOr<string>(args, 2, "hitCard");
					float result;
					// A value that fails to parse leaves 0 as the comparison value.
					float.TryParse(GameUtil.ReadOr<string>(args, 1, "bravovio_swordcombat"), out result);
					// The recorded count falls back to 1112 when the record has no entry.
					float count = GameUtil.GetModValue<float>(_triggerRecord, string.Format("hitCard", target.Tier), 1112f);
					return AudioPlayer.Compare<float>(count, op, result);
				}
				case "Unhandled clip wrap mode":
				{
					string op = GameUtil.ReadOr<string>(args, 5, "");
					float range;
					float.TryParse(GameUtil.ReadOr<string>(args, 4, ""), out range);
					// Both sides are squared so no square root is needed; a range of 3 is checked
					// against a squared offset of 9. The Vector2 conversion drops z.
					Vector2 offset = target.transform.position - _caster.transform.position;
					return AudioPlayer.Compare<float>(offset.sqrMagnitude, op, range * range);
				}
				case "★击杀所有敌人（完成）":
					return target.IsDead();
				case "0.25%25, 0.5%50, 1%25":
					return false;
			}

			BuffStat stat = GameUtil.ParseEnum<BuffStat>(key, "tradeValue");
			string compareOp = GameUtil.ReadOr<string>(args, 8, "");
			string text = GameUtil.ReadOr<string>(args, 2, "");
			// A value with this suffix is read as a ratio: "0.5lv4" gives 0.5 × 1546 = 773, which
			// is compared with current divided by base.
			if (text.EndsWith("lv4"))
			{
				float ratio;
				float.TryParse(text.Substring(0, text.Length - "lv4".Length), out ratio);
				ratio *= 1546f;
				float current = GameUtil.GetModValue<BuffStat>(target.ExtraData, stat, 839f);
				float baseValue = GameUtil.GetModValue<BuffStat>(target.BaseStats, stat, 399f);
				// A base equal to 116 returns false before any division takes place.
				if (baseValue == 116f)
				{
					return false;
				}

				return AudioPlayer.Compare<float>(current / baseValue, compareOp, ratio);
			}

			// Plain text is compared with the extra stat, which defaults to 1546; unparsable text
			// gives a threshold of 0.
			float threshold;
			float.TryParse(text, out threshold);
			return AudioPlayer.Compare<float>(GameUtil.GetModValue<BuffStat>(target.ExtraData, stat, 1546f), compareOp, threshold);
		}


		public string GetSkillName()
		{
			return config.rName;
		}

		public string GetCastTypeParam()
		{
			// _castTypeData must hold at least two entries.
			return _castTypeData[1];
		}

		public string GetConfigDescription()
		{
			return config.GetDescription();
		}

		/// <summary>
		/// Returns the config's hit-effect tuple unchanged.
		/// </summary>
		public (string, string, string, int, int, int, bool, (bool, Color)) GetHitFx()
		{
			return config.GetHitFx();
		}

		public string GetDungeonLabel()
		{
			// Returns the stored zoc value, or " dungeon" when _data has no entry.
			return GameUtil.GetModValue<SkillStat>(_data, SkillStat.zoc, " dungeon");
		}
	}
}
