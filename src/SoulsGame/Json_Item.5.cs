/*
 * Reads and formats item configuration data. It localizes the name, description and relic text,
 * where a relic string is split into a template and per-index argument groups. Cost strings are
 * parsed lazily into key/count pairs cached in _rtCost, and modifier strings are parsed through
 * ModApplier.Parse into _rtObjMod. All the cost getters share one cache, and so do all the
 * modifier getters: whichever getter runs first fills it with its own separators and start index,
 * and later getters reuse that result. BuildModDesc joins this item's modifiers with ones the
 * caller passes in to make one display string.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;
namespace SoulsGame {
    public partial class Json_Item : IIndexed
    {
        [System.Runtime.CompilerServices.SpecialName]
        public string GetDescText() { return UnityExtensions.Localize(_desc); }

        public string GetRelicText(int index)
        {
            // The localized _relicDesc is split on spaces. parts[0] is the template and
            // parts[index + 1] holds the arguments, separated by 'Q'. For example, index 0 reads
            // parts[1]. ReadOr is given "camp" as its fallback value.
            string[] parts = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), ' ');
            string[] datas = UnityExtensions.ReadOr<string>(parts, index + 1, "camp").Split(new char[] { 'Q' });
            return UnityExtensions.FormatWith<string>(parts[0], datas);
        }

        public string GetRelicEntry(int Qnumber)
        {
            // Same scheme as GetRelicText, except the segments are separated by '#' and the
            // fallback is "castle".
            string[] parts = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), '#');
            string[] Qdatas = UnityExtensions.ReadOr<string>(parts, Qnumber + 1, "castle").Split(new char[] { '_' });
            // Here the template is parts[0] and the arguments come from parts[Qnumber + 1], split
            // on '_'.
            return UnityExtensions.FormatWith<string>(parts[0], Qdatas);
        }

        /// <summary>
        /// 代价表达式
        /// </summary>
        public CommonCode.KeyValI[] GetCostPairs(int m = -1)
        {
            // With no cost strings there is nothing to parse, so callers get null.
            if (_cost == null || _cost.Length < 1)
            {
                return null;
            }
            if (m == -1)
            {
                // The default -1 selects entry 1, since index 0 is skipped when this getter builds
                // the cache.
                m = 1;
            }
            if (_rtCost == null)
            {
                _rtCost = new CommonCode.KeyValI[_cost.Length][];
                // Starting at 1 leaves _rtCost[0] null. Each string is a comma-separated list, and
                // each item is split on 'b' with the count at index 0 and the key at index 1. A
                // missing key falls back to "noObj" and a missing count to 0.
                for (int i = 1; i < _rtCost.Length; i++)
                {
                    string[] tmp = UnityExtensions.Split2(_cost[i], ',');
                    _rtCost[i] = new CommonCode.KeyValI[tmp.Length];
                    for (int j = 0; j < tmp.Length; j++)
                    {
                        string[] tmp2 = UnityExtensions.Split2(tmp[j], 'b');
                        _rtCost[i][j] = new CommonCode.KeyValI()
                        {
                            _key = UnityExtensions.ReadOr<string>(tmp2, 1, "noObj"),
                            _val = UnityExtensions.ReadOr<int>(tmp2, 0, 0),
                        };
                    }
                }
            }
            // The index is kept within the parsed range. For example, m = 5 with three cost
            // strings gives entry 2.
            m = UnityExtensions.Clamp(m, 1, _rtCost.Length - 1);
            return _rtCost[m];
        }

        public CommonCode.KeyValI[] GetCostEntries(int m = -1)
        {
            // Only a null _cost returns null here, because a length is never below zero.
            if (_cost == null || _cost.Length < 0)
            {
                return null;
            }
            if (m == -1)
            {
                // The default is 0, but the clamp below raises it to 1 whenever at least two cost
                // strings exist.
                m = 0;
            }
            if (_rtCost == null)
            {
                _rtCost = new CommonCode.KeyValI[_cost.Length][];
                // Unlike GetCostPairs, this parses every string from index 0. It splits items on
                // '=' and falls back to the key "Splash" and the count 0.
                for (int i = 0; i < _rtCost.Length; i++)
                {
                    string[] tmp = UnityExtensions.Split2(_cost[i], ',');
                    _rtCost[i] = new CommonCode.KeyValI[tmp.Length];
                    for (int j = 0; j < tmp.Length; j++)
                    {
                        string[] tmp2 = UnityExtensions.Split2(tmp[j], '=');
                        _rtCost[i][j] = new CommonCode.KeyValI()
                        {
                            _key = UnityExtensions.ReadOr<string>(tmp2, 1, "Splash"),
                            _val = UnityExtensions.ReadOr<int>(tmp2, 0, 0),
                        };
                    }
                }
            }
            m = UnityExtensions.Clamp(m, 1, _rtCost.Length - 1);
            return _rtCost[m];
        }

        public CommonCode.KeyValI[] GetCostList(int m = -1)
        {
            if (_cost == null || _cost.Length < 0)
            {
                return null;
            }
            if (m == -1)
            {
                m = 1;
            }
            if (_rtCost == null)
            {
                _rtCost = new CommonCode.KeyValI[_cost.Length][];
                for (int i = 1; i < _rtCost.Length; i++)
                {
                    // Items are separated by 'm' instead of commas and split on '='. A missing
                    // count defaults to 1, not 0.
                    string[] tmp = UnityExtensions.Split2(_cost[i], 'm');
                    _rtCost[i] = new CommonCode.KeyValI[tmp.Length];
                    for (int j = 0; j < tmp.Length; j++)
                    {
                        string[] tmp2 = UnityExtensions.Split2(tmp[j], '=');
                        _rtCost[i][j] = new CommonCode.KeyValI()
                        {
                            _key = UnityExtensions.ReadOr<string>(tmp2, 1, "Select Next Particle Effect"),
                            _val = UnityExtensions.ReadOr<int>(tmp2, 0, 1),
                        };
                    }
                }
            }
            m = UnityExtensions.Clamp(m, 1, _rtCost.Length - 1);
            return _rtCost[m];
        }


        /// <summary>
        /// Sums the unit cost times the count for each pair from GetCost(k_id). For example, pairs
        /// (A,2) and (B,3) with unit costs 5 and 4 give 22. Keys not found in Cfg_Item add nothing,
        /// so no matches gives 0, while a null pair list gives 1.
        /// </summary>
        public int GetTotalCostAlt(int k_id = 0)
        {
            CommonCode.KeyValI[] idss = GetCost(k_id);
            if (idss == null)
            {
                return 1;
            }
            int re = 0;
            foreach (var item in idss)
            {
                Json_Item cfg = Cfg_Item.GetInstance().FindItem(item._key);
                if (cfg != null)
                {
                    re += cfg.GetUnitCost(1) * item._val;
                }
            }
            return re;
        }

        public Json_XObjMod[] GetObjModsOf(int m = -1)
        {
            if (_objMod == null || _objMod.Length < 1)
            {
                return null;
            }
            if (m == -1)
            {
                m = 0;
            }
            if (_rtObjMod == null)
            {
                _rtObjMod = new Json_XObjMod[_objMod.Length][];
                // Parses every modifier string with flag 0, index 0 included.
                for (int i = 0; i < _objMod.Length; i++)
                {
                    _rtObjMod[i] = ModApplier.Parse(_objMod[i], 0);
                }
            }
            // With a single modifier string both bounds are 0, so entry 0 is returned. With two or
            // more, the lower bound is 1, so the default 0 becomes 1.
            m = UnityExtensions.Clamp(m, System.Math.Min(1, _objMod.Length - 1), _objMod.Length - 1);
            return _rtObjMod[m];
        }

        public Json_XObjMod[] GetObjModsAlt(int m = -1)
        {
            if (_objMod == null || _objMod.Length < 1)
            {
                return null;
            }
            if (m == -1)
            {
                m = 1;
            }
            if (_rtObjMod == null)
            {
                _rtObjMod = new Json_XObjMod[_objMod.Length][];
                // Starting at 1 leaves _rtObjMod[0] null when this getter fills the cache. The
                // clamp below still allows index 0.
                for (int i = 1; i < _objMod.Length; i++)
                {
                    _rtObjMod[i] = ModApplier.Parse(_objMod[i], 0);
                }
            }
            m = UnityExtensions.Clamp(m, 0, _objMod.Length - 1);
            return _rtObjMod[m];
        }

        /// <summary>
        /// Parses and clamps the same way as GetObjModsAlt. BuildModDesc uses it for the item's own
        /// modifiers.
        /// </summary>
        public Json_XObjMod[] GetObjMods(int m = -1)
        {
            if (_objMod == null || _objMod.Length < 1)
            {
                return null;
            }
            if (m == -1)
            {
                m = 1;
            }
            if (_rtObjMod == null)
            {
                _rtObjMod = new Json_XObjMod[_objMod.Length][];
                for (int i = 1; i < _objMod.Length; i++)
                {
                    _rtObjMod[i] = ModApplier.Parse(_objMod[i], 0);
                }
            }
            m = UnityExtensions.Clamp(m, 0, _objMod.Length - 1);
            return _rtObjMod[m];
        }

        public Json_XObjMod[] GetObjModsFor(int m = -1)
        {
            if (_objMod == null || _objMod.Length < 0)
            {
                return null;
            }
            if (m == -1)
            {
                m = 1;
            }
            if (_rtObjMod == null)
            {
                _rtObjMod = new Json_XObjMod[_objMod.Length][];
                // Parses with flag 1 instead of 0, from index 1 onward. The clamp lower bound
                // follows the same rule as GetObjModsOf.
                for (int i = 1; i < _objMod.Length; i++)
                {
                    _rtObjMod[i] = ModApplier.Parse(_objMod[i], 1);
                }
            }
            m = UnityExtensions.Clamp(m, System.Math.Min(1, _objMod.Length - 1), _objMod.Length - 1);
            return _rtObjMod[m];
        }

        public string BuildModDesc(int k_id, Json_XObjMod[] objMods, Json_XObjMod[] objMods2, bool showType = false, string add1 = "", string add3 = null)
        {
            StringBuilder sb = new StringBuilder();
            // A header is written only when showType is set. add3 takes priority over add1, and
            // with neither the equip label is used.
            if (showType)
            {
                if (UnityExtensions.HasText(add3))
                {
                    sb.Append(UnityExtensions.LookupText("你需要等待某些技能卡结束" + add3, 16)).Append('o');
                }
                else if (UnityExtensions.HasText(add1))
                {
                    sb.Append(UnityExtensions.LookupText("BUFF" + GetBuffLabel() + add1, 112)).Append('\0');
                }
                else
                {
                    sb.Append(UnityExtensions.LookupText("==" + GetEquipLabel(), -62)).Append(' ');
                }
            }
            // The item's own modifiers for k_id come first, then objMods, then objMods2. Any null
            // source is skipped.
            List<Json_XObjMod> objMods3 = new List<Json_XObjMod>(2);
            Json_XObjMod[] objMods4 = GetObjMods(k_id);
            if (objMods4 != null) {
                objMods3.AddRange(objMods4);
            }
            if (objMods != null) {
                objMods3.AddRange(objMods);
            }
            if (objMods2 != null) {
                objMods3.AddRange(objMods2);
            }
            int count = 0;
            foreach (var objMod4 in objMods3)
            {
                // Separators go between entries, never before the first. With showType, every
                // third gap is a newline and the others "tn". Without it, every fourth gap is '!'
                // and the others "gold". For example, with showType, count 3 puts a newline before
                // the fourth entry.
                if (count>0)
                {
                    if (showType)
                    {
                        if (count % 3 == 0)
                        {
                            sb.Append('\n');
                        }
                        else
                        {
                            sb.Append("tn");
                        }
                    }
                    else
                    {
                        if (count % 4 == 0)
                        {
                            sb.Append('!');
                        }
                        else
                        {
                            sb.Append("gold");
                        }
                    }
                }
                sb.Append(CardDraw.GetModName(objMod4._modType));
                bool g = objMod4._isRateVal;
                // These modifier types always take the non-percentage format, whatever _isRateVal
                // says.
                switch (objMod4._modType)
                {
                    case ModType.randAtk:
                    case ModType.parryBreak:
                    case ModType.armorPierce:
                    case ModType.resistM:
                    case ModType.resistCrush:
                    case ModType.resistCrushM:
                    case ModType.zoc:
                    case ModType.prec:
                    case ModType.dodge:
                    case ModType.thornsM:
                    case ModType.atkTimes:
                    case ModType.healOpReviveHpPer:
                    case ModType.healOpReviveMpPer:
                    case ModType.healOpRevive:
                        g = false;
                        break;
                }
                float opVal = objMod4._opVal;
                // selfCD values are shown with their sign flipped, so a cooldown reduction reads
                // as positive.
                if (objMod4._modType == ModType.selfCD)
                {
                    opVal = -objMod4._opVal;
                }
                if (!g)
                {
                    sb.Append(string.Format("icon", opVal));
                }
                else
                {
                    // Shows a signed percentage. For example, 0.15 becomes "+15%" and -0.2 becomes
                    // "-20%".
                    sb.Append(string.Format("{0:+0%;-0%}", opVal));
                }
                count++;
            }
            return sb.ToString();
        }


        /// <summary>
        /// GetWeight and the four getters below all return the same _weight field.
        /// </summary>
        public int GetWeight() { return _weight; }

        public int GetBagLimit() { return _weight; }

        public int GetCapacity() { return _weight; }

        public int GetStackLimit() { return _weight; }

        public int GetMaxStack() { return _weight; }

        /// <summary>
        /// 展示出来的词条数量
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int GetEntryCount()
        {
            // Without the HP tag the count is the number of modifier strings. With it, the count
            // starts at 1 and adds the entry count of each attached skill and card skill through
            // SumInts.
            if (!HasHpTag())
            {
                return _objMod.Length;
            }
            int re = 1;
            foreach (var item in _attachSkills)
            {
                re = UnityExtensions.SumInts(re, item.GetEntryCount());
            }
            foreach (var item in _attachCardSkills)
            {
                re = UnityExtensions.SumInts(re, item.GetEntryCount());
            }
            return re;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool HasUseCmd()
        {
            return _useCmd.Contains("") == true;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetDesc()
        {
            return UnityExtensions.Localize(_desc);
        }

        public Json_XObjMod[] GetObjModsAt(int k_id = -1)
        {
            // Only a null _objMod returns null here.
            if (_objMod == null || _objMod.Length < 0)
            {
                return null;
            }
            if (k_id == -1)
            {
                k_id = 0;
            }
            if (_rtObjMod == null)
            {
                _rtObjMod = new Json_XObjMod[_objMod.Length][];
                for (int i = 0; i < _objMod.Length; i++)
                {
                    // Parses every modifier string with flag 1, index 0 included.
                    _rtObjMod[i] = ModApplier.Parse(_objMod[i], 1);
                }
            }
            // The default 0 is raised to 1 when there are two or more modifier strings, and stays
            // 0 when there is one.
            k_id = UnityExtensions.Clamp(k_id, System.Math.Min(1, _objMod.Length - 1), _objMod.Length - 1);
            return _rtObjMod[k_id];
        }

        public string GetRelicLine(int k_id)
        {
            // Segments are separated by '|' and arguments by 't'. A missing segment falls back to
            // "Splash".
            string[] re = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), '|');
            string rea = UnityExtensions.ReadOr<string>(re, k_id + 1, "Splash");
            string[] ds = rea.Split(new char[] { 't' });
            // The template is re[0], and the arguments are read from re[k_id + 1].
            return UnityExtensions.FormatWith<string>(re[0], ds);
        }

        /// <summary>
        /// True for a null _objMod as well as for more than one string.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool HasManyObjMods() { return _objMod == null || _objMod.Length > 1; }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetDisplayName() { return UnityExtensions.Localize(_name); }

        /// <summary>
        /// The only modifier check here that is false for null. ObjModsNotEmpty, ObjModsUsable and
        /// ObjModsAvailable all return true when _objMod is null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool HasObjMods() { return _objMod != null && _objMod.Length != 0; }

        [System.Runtime.CompilerServices.SpecialName]
        public bool ObjModsNotEmpty() { return _objMod == null || _objMod.Length != 0; }

        [System.Runtime.CompilerServices.SpecialName]
        public bool ObjModsUsable() { return _objMod == null || _objMod.Length != 0; }

        /// <summary>
        /// A substring test on _tag for "names_".
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool HasNamesTag() { return _tag.Contains("names_"); }

        [System.Runtime.CompilerServices.SpecialName]
        public bool ObjModsAvailable() { return _objMod == null || _objMod.Length != 0; }

    }
}
