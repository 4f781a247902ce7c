/*
 * Part of the item definition: it turns an item's modifiers into display text, lazily parses and
 * caches per-level modifier and cost arrays, adds up resource costs through the item config,
 * scores attached skills, and exposes checks on the tag and use-command strings. The three text
 * builders share one pipeline. Each writes an optional localized header chosen by key, then
 * subKey, then a name field. It then merges the level's modifiers with the extra and bonus arrays
 * and writes each modifier's name and value, with a separator picked by its position. GetObjMods3
 * and GetCosts build their caches on the first call and clamp every later index into range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
	public partial class Json_Item : IIndexed
	{
		/// <summary>
		/// Parsed modifiers, one array per _objMod entry, excluded from serialization. It is built
		/// once on the first GetObjMods3 call and is not rebuilt while non-null.
		/// </summary>
		[NonSerialized]
		private Json_XObjMod[][] _rtObjMod;

		/// <summary>
		/// Base modifiers come from GetBaseObjMods(level) and are added unconditionally, then
		/// extraMods and bonusMods in that order. A null extra or bonus array is skipped. The
		/// header is written only when isBOXFocus is set, and a non-empty key wins over subKey,
		/// which wins over the TypeName fallback.
		/// </summary>
		public string BuildObjModDescription(int level, Json_XObjMod[] extraMods, Json_XObjMod[] bonusMods, bool isBOXFocus = false, string subKey = "", string key = null)
		{
			StringBuilder sb = new StringBuilder();
			if (isBOXFocus)
			{
				if (UnityExtensions.HasText(key))
				{
					string header = UnityExtensions.LookupText("Main camera not found." + key, -8);
					sb.Append(header).Append('\uFFBE');
				}
				else if (UnityExtensions.HasText(subKey))
				{
					string header = UnityExtensions.LookupText("cfg vals init" + this.KeyName + "==" + subKey, 84);
					sb.Append(header).Append('\uFFFA');
				}
				else
				{
					string header = UnityExtensions.LookupText("playCard" + this.TypeName + "B", -118);
					sb.Append(header).Append('\uFFCA');
				}
			}

			// The capacity of 3 is only an initial size, and the list grows to hold every merged
			// modifier.
			List<Json_XObjMod> mods = new List<Json_XObjMod>(3);

			Json_XObjMod[] array = this.GetBaseObjMods(level);

			mods.AddRange(array);

			if (extraMods != null)
			{
				mods.AddRange(extraMods);
			}

			if (bonusMods != null)
			{
				mods.AddRange(bonusMods);
			}

			// Starting at 0 means no separator goes before the first modifier. Later positions
			// that are multiples of 5 (focus) or 4 (otherwise) get the single-character separator,
			// and the rest get the string one. For example, in focus mode the modifiers at index 1
			// to 4 get the string and index 5 gets the character.
			int index = 0;

			foreach (Json_XObjMod mod in mods)
			{
				if (index > 0)
				{
					if (isBOXFocus)
					{
						if (index % 5 == 0)
						{
							sb.Append('\uFFCF');
						}
						else
						{
							sb.Append("00");
						}
					}
					else if (index % 4 == 0)
					{
						sb.Append('\uFF8E');
					}
					else
					{
						sb.Append("iconGlow");
					}
				}

				sb.Append(CardDraw.GetModName(mod._modType));

				bool isRate = mod._isRateVal;

				// These modifier types are always formatted as flat values, whatever their
				// _isRateVal flag says.
				switch (mod._modType)
				{
					case ModType.speed:
					case ModType.AtkMax:
					case ModType.parryHold:
					case ModType.armorPierce:
					case ModType.atkDecay:
					case ModType.resist:
					case ModType.resistM:
					case ModType.resistCrush:
					case ModType.resistCrushM:
					case ModType.prec:
					case ModType.dodge:
					case ModType.crit:
						isRate = false;
						break;
				}

				// A cdReduce value is negated before formatting, so an _opVal of 0.2 is written as
				// -0.2. Every other type keeps its sign.
				float value = (mod._modType != ModType.cdReduce) ? mod._opVal : -mod._opVal;

				if (!isRate)
				{
					sb.Append(string.Format("hp", value));
				}
				else
				{
					sb.Append(string.Format("Ⅳ", value));
				}
				index++;
			}
			return sb.ToString();
		}

		public bool IsGoldCommand
		{
			get
			{
				return this._useCmd.Contains("gold");
			}
		}

		/// <summary>
		/// Returns null when there are no modifier entries, and -1 selects the first entry. On the
		/// first call every entry is parsed with ModApplier.ParseMods(…, 1) and cached, and later
		/// calls only index the cache.
		/// </summary>
		public Json_XObjMod[] GetObjMods3(int index = -1)
		{
			bool flag = this._objMod == null || this._objMod.Length == 0;
			Json_XObjMod[] result;
			if (flag)
			{
				result = null;
			}
			else
			{
				bool flag2 = index == -1;
				if (flag2)
				{
					index = 0;
				}
				bool flag3 = this._rtObjMod == null;
				if (flag3)
				{
					this._rtObjMod = new Json_XObjMod[this._objMod.Length][];
					for (int i = 0; i < this._objMod.Length; i++)
					{
						this._rtObjMod[i] = ModApplier.ParseMods(this._objMod[i], 1);
					}
				}
				// Out-of-range indexes are clamped rather than rejected. With 3 entries, index 7
				// returns entry 2 and index -5 returns entry 0.
				index = UnityExtensions.Clamp(index, 0, this._objMod.Length - 1);
				result = this._rtObjMod[index];
			}
			return result;
		}

		public int GetWeight3()
		{
			return this._weight;
		}

		public string LocalDesc
		{
			get
			{
				return UnityExtensions.Localize(this._desc);
			}
		}

		public string GetRelicDesc(int level)
		{
			// The format template is read from the first part. A level with no value entry
			// falls back to the default string.
			string[] array = UnityExtensions.Split2(UnityExtensions.Localize(this._relicDesc), '\uFFEC');
			// Part 0 is the template, so the level's values sit one part further on. Level 0 reads
			// part 1 and level 2 reads part 3.
			string value = UnityExtensions.ReadOr<string>(array, level + 1, "CheckIfAlive");
			string[] array2 = value.Split(new char[]
			{
				'\uFFE4'
			});
			// The chosen part is split into pieces, and those pieces fill the template's
			// placeholders in order.
			return UnityExtensions.FormatWith<string>(array[0], array2);
		}

		public bool HasHpTag
		{
			get
			{
				return this._tag.Contains("hp");
			}
		}

		/// <summary>
		/// Without an item texture the result is the _objMod entry count minus one. Otherwise it
		/// starts at 1 and adds each attached skill's and card skill's level. Two skills at levels
		/// 2 and 3 with no card skills give 6.
		/// </summary>
		public int SkillTotal
		{
			get
			{
				bool flag = !this.HasItemTexture;
				int result;
				if (flag)
				{
					result = this._objMod.Length - 1;
				}
				else
				{
					int num = 1;
					Json_XObjSkill[] attachSkills = this._attachSkills;
					for (int i = 0; i < attachSkills.Length; i++)
					{
						Json_XObjSkill json_XObjSkill = attachSkills[i];
						num = UnityExtensions.SumInts(num, json_XObjSkill.GetLevel());
					}
					foreach (Json_CardSkill json_CardSkill in this._attachCardSkills)
					{
						num = UnityExtensions.SumInts(num, json_CardSkill.GetLevel());
					}
					result = num;
				}
				return result;
			}
		}

		/// <summary>
		/// An item without the items tag reports its modifier level count. Otherwise the result is
		/// the sum of the attached skill scores plus the data lengths of all attached card skills.
		/// </summary>
		public int GetCardSkillScore
		{
			get
			{
				bool flag = !this.HasItemsTag;
				int result;
				if (flag)
				{
					result = this._objMod.Length;
				}
				else
				{
					// This starts at 0, unlike SkillTotal, which starts at 1.
					int num = 0;
					foreach (Json_XObjSkill json_XObjSkill in this._attachSkills)
					{
						num = UnityExtensions.SumInts(num, json_XObjSkill.GetScore());
					}
					Json_CardSkill[] attachCardSkills = this._attachCardSkills;
					for (int i = 0; i < attachCardSkills.Length; i++)
					{
						Json_CardSkill json_CardSkill = attachCardSkills[i];
						num = UnityExtensions.SumInts(num, json_CardSkill.DataLength());
					}
					result = num;
				}
				return result;
			}
		}

		public bool HasUseCmdFlag
		{
			get
			{
				return UnityExtensions.HasText(this._useCmd);
			}
		}

		/// <summary>
		/// Each cost entry key is resolved through Cfg_Item, and keys with no matching item add
		/// nothing. Each found item's CalcCostUnits(0) is multiplied by the entry count. Entries
		/// (A,2) and (B,3) with units 10 and 5 give 35. A null cost array gives 0.
		/// </summary>
		public int GetCostTotal2(int level = 0)
		{
			KeyValI[] array = this.GetCost(level);

			if (array == null)
			{
				return 0;
			}

			int num = 0;
			foreach (KeyValI keyValI in array)
			{
				Json_Item json_Item = Cfg_Item.ResolveInstance().FindItemByKeyH(keyValI._key);
				if (json_Item != null)
				{
					num += json_Item.CalcCostUnits(0) * keyValI._val;
				}
			}
			return num;
		}

		public bool HasUnderscoreTag
		{
			get
			{
				return this._tag.Contains("_");
			}
		}

		public bool HasUseCmd4
		{
			get
			{
				return UnityExtensions.HasText(this._useCmd);
			}
		}

		public bool HasCommand
		{
			get
			{
				return UnityExtensions.HasText(this._useCmd);
			}
		}

		/// <summary>
		/// This follows the same pipeline as BuildObjModDescription, but it takes modifiers from
		/// GetLevelObjMods and uses ShortName and TagName in the headers.
		/// </summary>
		public string BuildModSummary(int level, Json_XObjMod[] extraMods, Json_XObjMod[] bonusMods, bool isBOXFocus = false, string subKey = "", string key = null)
		{
			StringBuilder sb = new StringBuilder();
			if (isBOXFocus)
			{
				if (UnityExtensions.HasText(key))
				{
					string header = UnityExtensions.LookupText("" + key, -30);
					sb.Append(header).Append('s');
				}
				else if (UnityExtensions.HasText(subKey))
				{
					string header = UnityExtensions.LookupText("collect" + this.ShortName + "1" + subKey, -41);
					sb.Append(header).Append('\uFFAD');
				}
				else
				{
					string header = UnityExtensions.LookupText("==" + this.TagName + "debuff", 56);
					sb.Append(header).Append('\t');
				}
			}

			List<Json_XObjMod> mods = new List<Json_XObjMod>(6);

			Json_XObjMod[] array = this.GetLevelObjMods(level);

			mods.AddRange(array);

			if (extraMods != null)
			{
				mods.AddRange(extraMods);
			}

			if (bonusMods != null)
			{
				mods.AddRange(bonusMods);
			}

			// Starting at 1 puts a separator before the first modifier too. Outside focus mode the
			// first modifier gets the string separator and the fourth, at index 4, gets the
			// character.
			int index = 1;

			foreach (Json_XObjMod mod in mods)
			{
				if (index > 0)
				{
					if (isBOXFocus)
					{
						if (index % 5 == 0)
						{
							sb.Append('f');
						}
						else
						{
							sb.Append("melee");
						}
					}
					else if (index % 4 == 0)
					{
						sb.Append('{');
					}
					else
					{
						sb.Append("sin");
					}
				}
				sb.Append(CardDraw.GetModName(mod._modType));

				bool isRate = mod._isRateVal;

				// Here the listed types, plus critDmg, are forced to rate formatting, which is the
				// opposite of the other two builders.
				switch (mod._modType)
				{
					case ModType.speed:
					case ModType.AtkMax:
					case ModType.parryHold:
					case ModType.armorPierce:
					case ModType.atkDecay:
					case ModType.resist:
					case ModType.resistM:
					case ModType.resistCrush:
					case ModType.resistCrushM:
					case ModType.prec:
					case ModType.dodge:
					case ModType.crit:
					case ModType.critDmg:
						isRate = true;
						break;
				}

				float value = (mod._modType != ModType.cdReduce) ? mod._opVal : -mod._opVal;

				if (!isRate)
				{
					sb.Append(string.Format("", value));
				}
				else
				{
					sb.Append(string.Format("tk2d/tk2d_", value));
				}

				index++;
			}
			return sb.ToString();
		}

		/// <summary>
		/// string.Contains with an empty argument is true for any non-null string.
		/// </summary>
		public bool HasAnyCommand
		{
			get
			{
				return this._useCmd.Contains("");
			}
		}

		/// <summary>
		/// This follows the same pipeline with GetLevelObjMods, using GroupName and KeyName in the
		/// headers. The flat-forced list also includes critDmg and blockRate.
		/// </summary>
		public string BuildModTooltip(int level, Json_XObjMod[] extraMods, Json_XObjMod[] bonusMods, bool isBOXFocus = false, string subKey = "", string key = null)
		{
			StringBuilder sb = new StringBuilder();
			if (isBOXFocus)
			{
				if (UnityExtensions.HasText(key))
				{
					string header = UnityExtensions.LookupText("icon" + key, -84);
					sb.Append(header).Append('q');
				}
				else if (UnityExtensions.HasText(subKey))
				{
					string header = UnityExtensions.LookupText("guide_objCtrl" + this.GroupName + "mon" + subKey, -82);
					sb.Append(header).Append('\uFFD0');
				}
				else
				{
					string header = UnityExtensions.LookupText("cardLvUp" + this.KeyName + "Unknown", 1);
					sb.Append(header).Append('\uFF93');
				}
			}

			List<Json_XObjMod> mods = new List<Json_XObjMod>(3);

			Json_XObjMod[] array = this.GetLevelObjMods(level);

			mods.AddRange(array);

			if (extraMods != null)
			{
				mods.AddRange(extraMods);
			}

			if (bonusMods != null)
			{
				mods.AddRange(bonusMods);
			}

			// The index starts at 1, so a separator precedes the first modifier. In focus mode
			// every sixth position gets the single-character separator.
			int index = 1;

			foreach (Json_XObjMod mod in mods)
			{
				if (index > 0)
				{
					if (isBOXFocus)
					{
						if (index % 6 == 0)
						{
							sb.Append('\uFFDF');
						}
						else
						{
							sb.Append("elite");
						}
					}
					else if (index % 1 == 0)
					{
						sb.Append('\uFFA1');
					}
					else
					{
						sb.Append("tex/fx/");
					}
				}
				sb.Append(CardDraw.GetModName(mod._modType));

				bool isRate = mod._isRateVal;

				switch (mod._modType)
				{
					case ModType.speed:
					case ModType.AtkMax:
					case ModType.parryHold:
					case ModType.armorPierce:
					case ModType.atkDecay:
					case ModType.resist:
					case ModType.resistM:
					case ModType.resistCrush:
					case ModType.resistCrushM:
					case ModType.prec:
					case ModType.dodge:
					case ModType.crit:
					case ModType.critDmg:
					case ModType.blockRate:
						isRate = false;
						break;
				}

				float value = (mod._modType != ModType.cdReduce) ? mod._opVal : -mod._opVal;

				if (!isRate)
				{
					sb.Append(string.Format("/cfg", value));
				}
				else
				{
					sb.Append(string.Format("0.25%25, 0.5%50, 1%25", value));
				}

				index++;
			}
			return sb.ToString();
		}

		public string rName
		{
			get
			{
				return UnityExtensions.Localize(this._name);
			}
		}

		/// <summary>
		/// Returns null when there are no cost entries. Note that -1 maps to index 1, the second
		/// entry, unlike GetObjMods3. With a single entry, the clamp brings it back to 0.
		/// </summary>
		public KeyValI[] GetCosts(int index = -1)
		{
			bool flag = this._cost == null || this._cost.Length == 0;
			KeyValI[] result;
			if (flag)
			{
				result = null;
			}
			else
			{
				bool flag2 = index == -1;
				if (flag2)
				{
					index = 1;
				}
				bool flag3 = this._rtCost == null;
				if (flag3)
				{
					this._rtCost = new KeyValI[this._cost.Length][];
					for (int i = 0; i < this._rtCost.Length; i++)
					{
						// Each cost string is split into items, and each item is split into a key
						// and a count. A missing count defaults to 1 and a missing key to a fixed
						// default, so a bare key means one unit of it.
						string[] array = UnityExtensions.Split2(this._cost[i], '5');
						this._rtCost[i] = new KeyValI[array.Length];
						for (int j = 0; j < array.Length; j++)
						{
							string[] array2 = UnityExtensions.Split2(array[j], '\u0002');
							KeyValI curItem = new KeyValI();
							curItem._key = UnityExtensions.ReadOr<string>(array2, 0, "vipReach");
							curItem._val = UnityExtensions.ReadOr<int>(array2, 1, 1);
							this._rtCost[i][j] = curItem;
						}
					}
				}
				// The result is clamped against the cached array length. With 2 entries, index 5
				// yields entry 1.
				index = UnityExtensions.Clamp(index, 0, this._rtCost.Length - 1);
				result = this._rtCost[index];
			}
			return result;
		}
	}
}
