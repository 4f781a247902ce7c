/*
 * Holds one item's serialized config and turns its string fields into game data on demand.
 * Level-indexed arrays (_objMod, _cost) are parsed on first access into private caches, and
 * lookups clamp the requested level into range. GetTotalCost walks costs recursively through
 * Cfg_Item. BuildDesc merges the item's mods with caller-supplied extras into a formatted
 * rich-text description. Flag properties read markers inside _useCmd and _tag.
 */
using System.Collections.Generic;
using System.Text;
using System;

namespace SoulsGame
{
	#region Json_Item
	[System.Serializable]
	public partial class Json_Item : IIndexed
	{
		public string _id;
		public string _name;
		public string _desc;
		public string _icon;
		public int _sortOrder;
		public int _weight;
		public string _useCmd;
		/// <summary>
		/// One cost string per level; see GetCost for the format.
		/// </summary>
		public string[] _cost;
		/// <summary>
		/// Parsed form of _cost, one array per level; built by the first GetCost call and reused
		/// afterwards.
		/// </summary>
		CommonCode.KeyValI[][] _rtCost;
		/// <summary>
		/// One mod string per level; index 0 is the level GetObjMod returns by default.
		/// </summary>
		public string[] _objMod;
		/// <summary>
		/// Per-level cache for GetObjMod, kept out of serialization so a loaded item starts with it
		/// empty and rebuilds it from _objMod.
		/// </summary>
		[System.NonSerialized]
		Json_XObjMod[][] _rtObjMod;
		public string _relicDesc;
		public string _attachObjTag;
		public Json_XObjSkill[] _attachSkills;
		public Json_CardSkill[] _attachCardSkills;

		#region Property

		/// <summary>
		/// 物品名
		/// </summary>
		public string rName {
			get { return UnityExtensions.Localize(_name); }
		}
		/// <summary>
		/// 描述
		/// </summary>
		public string rDesc {
			get { return UnityExtensions.Localize(_desc); }
		}
		public bool rHasUseCmd {
			get { return UnityExtensions.HasText(_useCmd); }
		}
		public bool r1Shot
		{
			get { return !_useCmd.Contains( "#inf" ); }
		}
		public bool rNotAbyss {
			get { return !_useCmd.Contains("abyss"); }
		}
		public bool rIsRelic {
			get { return _tag.Contains("relic"); }
		}
		public bool rIsMultiLv {
			// Also true when _objMod is absent, so only an empty array or a single mod entry
			// counts as single-level.
			get { return _objMod == null || _objMod.Length > 1; }
		}
		public bool rHasObjMod {
			get { return _objMod != null && _objMod.Length != 0; }
		}
		public int rMaxLv {
			get {
				// Non-relics take their top level from the mod array, so three mod strings give a
				// max level of 2. Relics use the highest max level among attached skills and card
				// skills, or 0 if they have none.
				if (!rIsRelic)
					return _objMod.Length - 1;
				int maxLv = 0;
				foreach (Json_XObjSkill skill in _attachSkills)
					maxLv = UnityExtensions.Max(maxLv, skill.rMaxLv);
				foreach (Json_CardSkill cardSkill in _attachCardSkills)
					maxLv = UnityExtensions.Max(maxLv, cardSkill.rMaxLv);
				return maxLv;
			}
		}
		#endregion

		#region Func

		/// <summary>
		/// 物品权重
		/// </summary>
		public int GetWeight() {
			return _weight;
		}

		/// <summary>
		/// 物品增益
		/// </summary>
		public Json_XObjMod[] GetObjMod(int lv = -1) {
			if (_objMod == null || _objMod.Length < 1)
				return null;
			// -1 means the first level. Other out-of-range levels are clamped below, so asking for
			// level 9 of a three-level item returns level 2.
			if (lv == -1)
				lv = 0;
			// Parsed mods are built once, on the first request, and cached in _rtObjMod; later
			// calls reuse the cache, so later changes to _objMod are not picked up. An item's mods
			// are base stats (pass 0), as its other copies parse them and a card's stats apply them.
			if (_rtObjMod == null) {
				_rtObjMod = new Json_XObjMod[_objMod.Length][];
				for (int i = 0; i < _objMod.Length; i++)
					_rtObjMod[i] = ModApplier.toXObjMods(_objMod[i], 0);
			}
			lv = UnityExtensions.Clamp(lv, 0, _objMod.Length - 1);
			return _rtObjMod[lv];
		}

		/// <summary>
		/// 所需材料及数量
		/// </summary>
		public CommonCode.KeyValI[] GetCost(int lv = -1) {
			if (_cost == null || _cost.Length < 1)
				return null;
			// Unlike GetObjMod, the default level here is 1; with a single cost string that clamps
			// back to index 0.
			if (lv == -1)
				lv = 1;
			if (_rtCost == null) {
				_rtCost = new CommonCode.KeyValI[_cost.Length][];
				for (int i = 0; i < _rtCost.Length; i++) {
					string[] items = UnityExtensions.SplitTrimmed(_cost[i], ',');
					_rtCost[i] = new CommonCode.KeyValI[items.Length];
					for (int j = 0; j < items.Length; j++) {
						string[] pair = UnityExtensions.SplitTrimmed(items[j], ' ');
						CommonCode.KeyValI cost = new CommonCode.KeyValI();
						// Each comma-separated part is "key count", as the hero data and card
						// costs read: "wood 3,stone" parses to (wood,3),(stone,1).
						cost._key = UnityExtensions.ReadOr<string>(pair, 0, "");
						cost._val = UnityExtensions.ReadOr<int>(pair, 1, 1);
						_rtCost[i][j] = cost;
					}
				}
			}
			lv = UnityExtensions.Clamp(lv, 0, _rtCost.Length - 1);
			return _rtCost[lv];
		}

		/// <summary>
		/// 圣物特殊效果
		/// </summary>
		public string GetRelicDesc(int lv) {
			// The localized text is split on a fixed separator character. The first piece is a
			// format template and piece lv+1 holds that level's arguments, with a fixed fallback
			// string when the level has no piece.
			string[] lines = UnityExtensions.SplitTrimmed(UnityExtensions.Localize(_relicDesc), '\uFFCC');
			string line = UnityExtensions.ReadOr<string>(lines, lv + 1, "护卫");
			char[] separators = new char[1];
			separators[0] = 'g';
			// The level's piece is split on the letter 'g' to give the format arguments.
			string[] args = line.Split(separators);
			return UnityExtensions.FormatWith<string>(lines[0], args);
		}
		#endregion

		/// <summary>
		/// Defaults to empty, for which rIsRelic is false.
		/// </summary>
		public string _tag="";

        /// <summary>
        /// True exactly when GetObjMod does not return null.
        /// </summary>
        public bool rIsEquip=> _objMod !=null && _objMod.Length >0;

        public int GetTotalCost(int lv = 0)
        {
            CommonCode.KeyValI[] costs = GetCost(lv);
            if (costs == null)
            {
                // An item with no cost counts as one unit, which makes base materials the leaves
                // of the recursion.
                return 1;
            }
            // For a cost "wood 3,stone" where both are base materials, the total is 1*3 + 1*1 = 4.
            int total = 0;
            foreach (var item in costs)
            {
                Json_Item cfg;
                    // Materials that Cfg_Item cannot find add nothing to the total.
                    cfg = Cfg_Item.Inst.FindItem(item._key);
                if (cfg != null)
                {
                    // Nested items are always costed at level 0, whatever lv the caller passed.
                    total += cfg.GetTotalCost(0) * item._val;
                }
            }
            return total;
        }

        public string BuildDesc(int index,
            Json_XObjMod[] objPlus,
            Json_XObjMod[] cardRefObjPlus,
            bool isRelic = false, string ignoreSkillName = "", string forceName = null)
        {
            StringBuilder st = new StringBuilder();

            // Relic descriptions start with a heading line at size 28. forceName wins, then the
            // item name plus ignoreSkillName, else the bare name between dashes.
            if (isRelic)
            {
                if (UnityExtensions.HasText(forceName))
                {
                    string str = UnityExtensions.ToRichText("★" + forceName, 28);
                    st.Append(str).Append('\n');
                }
                else if (UnityExtensions.HasText(ignoreSkillName))
                {
                    string str = UnityExtensions.ToRichText("★" + rName + " " + ignoreSkillName, 28);
                    st.Append(str).Append('\n');
                }
                else
                {
                    string str = UnityExtensions.ToRichText("-" + rName + "-", 28);
                    st.Append(str).Append('\n');
                }
            }

            // The item's own mods at index come first, then objPlus, then cardRefObjPlus, and
            // entries print in that order.
            List<Json_XObjMod> objModData = new List<Json_XObjMod>(6);
            Json_XObjMod[] objMods = this.GetObjMod(index);
            if (objMods != null)
            {
                objModData.AddRange(objMods);
            }
            if (objPlus != null)
            {
                objModData.AddRange(objPlus);
            }
            if (cardRefObjPlus != null)
            {
                objModData.AddRange(cardRefObjPlus);
            }

            int entryIndex = 0;
            foreach (var obj in objModData)
            {
                // Entries are joined by three spaces, with a line break before every third entry
                // for relics and every second otherwise; five non-relic entries lay out as A B, C
                // D, E.
                if (entryIndex > 0)
                {
                    if (isRelic)
                    {
                        if (entryIndex % 3 == 0)
                        {
                            st.Append('\n');
                        }
                        else
                        {
                            st.Append("   ");
                        }
                    }
                    else if (entryIndex % 2 == 0)
                    {
                        st.Append('\n');
                    }
                    else
                    {
                        st.Append("   ");
                    }
                }

                st.Append(CardDraw.GetLocalizedName(obj._modType));
                var isRate = obj._isRateVal;
                switch (obj._modType)
                {
                    // These mod types are always printed as percentages, whatever _isRateVal says.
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
                    case ModType.thorns:
                    case ModType.fatalPower:
                        isRate = true;
                        break;
                }

                // aimError is shown negated, so a stored 2 that is not a rate prints as -2.
                var val = obj._modType == ModType.aimError ? -obj._opVal : obj._opVal;

                if (!isRate)
                {
                    // The custom format keeps an explicit sign: 5 prints +5, -3 prints -3, and 0
                    // uses the positive section as +0.
                    st.Append(String.Format("{0:+0;-0}", val));
                }
                else
                {
                    // The percent format multiplies by 100, so 0.15 prints +15%.
                    st.Append(String.Format("{0:+0%;-0%}", val));
                }

                entryIndex++;
            }
            return st.ToString();
        }

        /// <summary>
        /// The IIndexed index is the item's weight, the same value GetWeight returns.
        /// </summary>
        public int GetIndex() { return _weight; }
	}
	#endregion
}
