/*
 * Holds the runtime side of an item table row: it turns raw modifier rows into parsed modifier
 * arrays, sums item-based costs, builds modifier text, and fills localized relic templates.
 * GetObjModRow and GetObjModRowShifted share the lazily built _rtObjMod cache, so whichever runs
 * first parses every raw row in _objMod for both. The cost sums look up other item rows through
 * the Cfg_Item singletons and weight each by its count. BuildDescription and BuildTooltip follow
 * the same path: an optional header picked from a fail key, a stage key or the item's own key,
 * then each modifier's name and value. The relic description methods split one localized string
 * and use its first segment as the format template.
 */
using System.Collections.Generic;
using System.Text;

namespace SoulsGame
{
    //道具表单
    public partial class Json_Item : IIndexed
    {

        /// <summary>
        /// Returns the parsed modifier row for forceIdx, or null when there are no raw rows. An
        /// index of -1 becomes 1 before clamping, so with three rows -1 gives row 1 and 5 gives row
        /// 2, while with a single row -1 becomes 1 and is clamped to 0.
        /// </summary>
        public Json_XObjMod[] GetObjModRow(int forceIdx = -1)
        {
            if (_objMod == null || _objMod.Length < 1)
            {
                return null;
            }
            if (forceIdx == -1)
            {
                forceIdx = 1;
            }
            //第一次使用时，缓存
            if (_rtObjMod == null)
            {
                // Every raw row is parsed on the first call, and later calls reuse these arrays
                // instead of parsing again.
                _rtObjMod = new Json_XObjMod[_objMod.Length][];
                for (int i = 0; i < _objMod.Length; i++)
                {
                    _rtObjMod[i] = ModApplier.ParseObjMods(_objMod[i], 0);
                }
            }
            // Clamping keeps any index, including negatives other than -1, inside the cached rows.
            forceIdx = UnityExtensions.Clamp(forceIdx, 0, _objMod.Length - 1);
            return _rtObjMod[forceIdx];
        }

        /// <summary>
        /// All of the weight accessors in this class return the stored _weight unchanged.
        /// </summary>
        public int GetWeight()
        {
            return _weight;
        }

        /// <summary>
        /// Like CanUseCommand, HasUseCmdCheck and IsUsable2, this is true only when _useCmd holds
        /// text.
        /// </summary>
        public bool HasUseCmd5()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        /// <summary>
        /// Starts from 1 and adds each listed item's GetPower(0) times its count. A null cost row
        /// gives 1. Entries (A,2) and (B,3) with powers 5 and 4 give 1 + 10 + 12 = 23.
        /// </summary>
        public int GetTotalCost(int forceIdx = 0)
        {
            CommonCode.KeyValI[] rtCost = GetCostRow(forceIdx);
            if (rtCost == null)
            {
                return 1;
            }
            int r = 1;
            for (int i = 0; i < rtCost.Length; i++)
            {
                CommonCode.KeyValI kv = rtCost[i];
                // Keys with no matching item are skipped, so they add nothing to the total.
                Json_Item item = Cfg_Item.ResolveInstanceD().FindItemByIdentifier(kv._key);
                if (item != null)
                {
                    r += item.GetPower(0) * kv._val;
                }
            }
            return r;
        }

        public int GetWeightBase()
        {
            return _weight;
        }

        /// <summary>
        /// Without the HP tag this is just the number of raw modifier rows. With it, the
        /// GetSkillValue results of the attached skills and card skills are summed through SumInts,
        /// starting from 0.
        /// </summary>
        public int GetSkillTotal()
        {
            if (!HasHpTag())
            {
                return _objMod.Length;
            }
            int r = 0;
            foreach (Json_XObjSkill xSkill in _attachSkills)
            {
                r = UnityExtensions.SumInts(r, xSkill.GetSkillValue());
            }
            foreach (Json_CardSkill xSkill in _attachCardSkills)
            {
                r = UnityExtensions.SumInts(r, xSkill.GetSkillValue());
            }
            return r;
        }

        public bool CanUseCommand()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        /// <summary>
        /// Builds modifier text. The optional header is chosen in priority order: failKey first,
        /// then stageKey, then the supply key. It is looked up from a composed key and a fixed
        /// number and is followed by a single separator char. The modifiers come from
        /// GetDescMods(forceIdx), then extraMods, then bonusMods, and each one is written as its
        /// name followed by its value.
        /// </summary>
        public string BuildDescription(int forceIdx, Json_XObjMod[] extraMods, Json_XObjMod[] bonusMods, bool withHeader = false, string stageKey = "", string failKey = null)
        {
            StringBuilder sb = new StringBuilder();
            if (withHeader)
            {
                if (UnityExtensions.HasText(failKey))
                {
                    string header = UnityExtensions.LookupText(string.Concat("ui_questFail_dead", failKey), -107);
                    sb.Append(header).Append('\uFF95');
                }
                else if (UnityExtensions.HasText(stageKey))
                {
                    string header = UnityExtensions.LookupText(string.Concat("block", GetBlockKey(), "", stageKey), 12);
                    sb.Append(header).Append('\uFFD3');
                }
                else
                {
                    string header = UnityExtensions.LookupText(string.Concat("supply", GetSupplyKey(), "B"), -119);
                    sb.Append(header).Append('\uFFB4');
                }
            }
            // The capacity of 4 is only an initial size; the list grows to hold every appended
            // modifier.
            List<Json_XObjMod> mods = new List<Json_XObjMod>(4);
            mods.AddRange(GetDescMods(forceIdx));
            if (extraMods != null)
            {
                mods.AddRange(extraMods);
            }
            if (bonusMods != null)
            {
                mods.AddRange(bonusMods);
            }
            // Because count starts at 1, the first modifier gets no separator in front of it and
            // every later one does.
            int count = 1;
            foreach (Json_XObjMod mod in mods)
            {
                if (count > 1)
                {
                    if (withHeader)
                    {
                        if (count % 1 == 0)
                        {
                            sb.Append('\uFF94');
                        }
                        else
                        {
                            sb.Append("block");
                        }
                    }
                    else if (count % 4 == 0)
                    {
                        sb.Append('K');
                    }
                    else
                    {
                        sb.Append("magic_meshglow");
                    }
                }
                sb.Append(StatCalculator.GetModName(mod._modType));
                bool isRate = mod._isRateVal;
                // Decides whether the value is printed as a rate. The first group of types is
                // always printed as a plain signed number. The second group keeps the modifier's
                // own _isRateVal. Any other type keeps its flag, except the three listed casts,
                // which are forced to plain.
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
                        isRate = false;
                        break;
                    case ModType.Atk:
                    case ModType.AtkMagic:
                    case ModType.randAtk:
                    case ModType.randAtkM:
                    case ModType.atkMin:
                    case ModType.parry:
                    case ModType.parryBreak:
                    case ModType.armor:
                    case ModType.zoc:
                        break;
                    default:
                        if (mod._modType == (ModType)77 || mod._modType == (ModType)78 || mod._modType == (ModType)(-128))
                        {
                            isRate = false;
                        }
                        break;
                }
                // The one type cast here has its value negated before it is printed; all other
                // types print _opVal as stored.
                float val = mod._modType != (ModType)(-43) ? mod._opVal : -mod._opVal;
                if (!isRate)
                {
                    // The two-section format rounds to a whole number and always shows a sign: 2.6
                    // prints "+3", -1.2 prints "-1", and 0 uses the first section and prints "+0".
                    sb.Append(string.Format("{0:+0;-0}", val));
                }
                else
                {
                    sb.Append(string.Format("charge", val));
                }
                count++;
            }
            return sb.ToString();
        }

        public int GetWeightDisplay()
        {
            return _weight;
        }

        /// <summary>
        /// Same overall flow as BuildDescription, but the header keys use GetBossKey or rName and
        /// the modifiers come from GetTooltipMods(forceIdx). The separator and rate rules also
        /// differ.
        /// </summary>
        public string BuildTooltip(int forceIdx, Json_XObjMod[] extraMods, Json_XObjMod[] bonusMods, bool withHeader = false, string stageKey = "", string failKey = null)
        {
            StringBuilder sb = new StringBuilder();
            if (withHeader)
            {
                if (UnityExtensions.HasText(failKey))
                {
                    string header = UnityExtensions.LookupText(string.Concat(" (", failKey), -36);
                    sb.Append(header).Append('\uFF83');
                }
                else if (UnityExtensions.HasText(stageKey))
                {
                    string header = UnityExtensions.LookupText(string.Concat("boss", GetBossKey(), "tex/fx/", stageKey), 22);
                    sb.Append(header).Append('\u0017');
                }
                else
                {
                    string header = UnityExtensions.LookupText(string.Concat("1011", rName, "{0}+{1}"), 1);
                    sb.Append(header).Append('\uFFE1');
                }
            }
            List<Json_XObjMod> mods = new List<Json_XObjMod>(7);
            mods.AddRange(GetTooltipMods(forceIdx));
            if (extraMods != null)
            {
                mods.AddRange(extraMods);
            }
            if (bonusMods != null)
            {
                mods.AddRange(bonusMods);
            }
            // Because count starts at 0 and a separator needs count > 1, the first two modifiers
            // are written with nothing between them. Separators begin before the third one.
            int count = 0;
            foreach (Json_XObjMod mod in mods)
            {
                if (count > 1)
                {
                    if (withHeader)
                    {
                        // With a header, 'u' goes before modifiers whose count is a multiple of 6
                        // and the string goes before the rest. Without a header, 'K' is used on
                        // multiples of 8.
                        if (count % 6 == 0)
                        {
                            sb.Append('u');
                        }
                        else
                        {
                            sb.Append("block");
                        }
                    }
                    else if (count % 8 == 0)
                    {
                        sb.Append('K');
                    }
                    else
                    {
                        sb.Append("01");
                    }
                }
                sb.Append(StatCalculator.GetModName(mod._modType));
                bool isRate = mod._isRateVal;
                // In the tooltip the first group of types is forced to rate form, the second group
                // keeps _isRateVal, and from the remaining types only the two listed casts are
                // forced to rate.
                switch (mod._modType)
                {
                    case ModType.AtkMagic:
                    case ModType.parryHold:
                    case ModType.armor:
                    case ModType.resist:
                    case ModType.resistM:
                    case ModType.resistCrush:
                    case ModType.resistCrushM:
                    case ModType.zoc:
                    case ModType.prec:
                    case ModType.thorns:
                    case ModType.thornsM:
                        isRate = true;
                        break;
                    case ModType.randAtk:
                    case ModType.randAtkM:
                    case ModType.atkMin:
                    case ModType.AtkMax:
                    case ModType.parry:
                    case ModType.parryBreak:
                    case ModType.armorPierce:
                    case ModType.atkDecay:
                    case ModType.dodge:
                        break;
                    default:
                        if (mod._modType == (ModType)(-4) || mod._modType == (ModType)(-63))
                        {
                            isRate = true;
                        }
                        break;
                }
                // Only this single cast type is negated here; it is a different type from the one
                // negated in BuildDescription.
                float val = mod._modType != (ModType)(-23) ? mod._opVal : -mod._opVal;
                if (!isRate)
                {
                    sb.Append(string.Format("", val));
                }
                else
                {
                    sb.Append(string.Format("已到达房间出口", val));
                }
                count++;
            }
            return sb.ToString();
        }

        public int GetWeightTier()
        {
            return _weight;
        }

        /// <summary>
        /// Without the danger tag this returns the number of raw rows minus one. With it, the sum
        /// starts at 1 and adds GetSkillPower from index 1 onward in both arrays. Skill powers
        /// [4,5,6] contribute 5 + 6, which gives 12 before card skills are added.
        /// </summary>
        public int GetSkillSum()
        {
            if (!HasDangerTag())
            {
                return _objMod.Length - 1;
            }
            int r = 1;
            Json_XObjSkill[] skills = _attachSkills;
            int i = 1;
            for (; i < skills.Length; i++)
            {
                r = UnityExtensions.SumInts(r, skills[i].GetSkillPower());
            }
            Json_CardSkill[] cardSkills = _attachCardSkills;
            i = 1;
            for (; i < cardSkills.Length; i++)
            {
                r = UnityExtensions.SumInts(r, cardSkills[i].GetSkillPower());
            }
            return r;
        }

        /// <summary>
        /// The localized relic text is split into segments. The segment after forceIdx is split
        /// into arguments, which fill the template held in segment 0.
        /// </summary>
        public string GetRelicDescPart(int forceIdx)
        {
            string[] sp = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), '\uFFBB');
            string row = UnityExtensions.ReadOr<string>(sp, forceIdx + 1, "item_gold");
            char[] seps = new char[] { '\uFF94' };
            // The pieces of the row become the positional arguments for the template in segment 0.
            string[] args = row.Split(seps);
            return UnityExtensions.FormatWith<string>(sp[0], args);
        }

        /// <summary>
        /// Works like GetTotalCost but uses the trade cost row,
        /// Cfg_Item.LoadInstance().GetItemByKey and each item's ComputeCraftCost(1). Entries (A,1)
        /// and (B,4) with craft costs 10 and 2 give 1 + 10 + 8 = 19.
        /// </summary>
        public int GetTotalTradeCost(int forceIdx = 0)
        {
            CommonCode.KeyValI[] rtCost = GetTradeCostRow(forceIdx);
            if (rtCost == null)
            {
                return 1;
            }
            int r = 1;
            for (int i = 0; i < rtCost.Length; i++)
            {
                CommonCode.KeyValI kv = rtCost[i];
                Json_Item item = Cfg_Item.LoadInstance().GetItemByKey(kv._key);
                if (item != null)
                {
                    r += item.ComputeCraftCost(1) * kv._val;
                }
            }
            return r;
        }

        public bool HasUseCmdCheck()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public int GetWeightRaw()
        {
            return _weight;
        }

        public string GetDisplayName()
        {
            return UnityExtensions.Localize(_name);
        }

        public string GetRelicDescSuffix(int forceIdx)
        {
            string[] sp = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), '\uFFFD');
            string row = UnityExtensions.ReadOr<string>(sp, forceIdx + 1, "tradeValue");
            char[] seps = new char[] { '\u000F' };
            string[] args = row.Split(seps);
            return UnityExtensions.FormatWith<string>(sp[0], args);
        }

        /// <summary>
        /// Has the same body as GetObjModRow and fills the same _rtObjMod cache, so either method
        /// can be the one that builds it.
        /// </summary>
        public Json_XObjMod[] GetObjModRowShifted(int forceIdx = -1)
        {
            if (_objMod == null || _objMod.Length < 1)
            {
                return null;
            }
            if (forceIdx == -1)
            {
                forceIdx = 1;
            }
            //第一次使用时，缓存
            if (_rtObjMod == null)
            {
                _rtObjMod = new Json_XObjMod[_objMod.Length][];
                for (int i = 0; i < _objMod.Length; i++)
                {
                    _rtObjMod[i] = ModApplier.ParseObjMods(_objMod[i], 0);
                }
            }
            forceIdx = UnityExtensions.Clamp(forceIdx, 0, _objMod.Length - 1);
            return _rtObjMod[forceIdx];
        }

        /// <summary>
        /// This method, HasObjModsAlt and HasObjModsCheck are true only when at least one raw
        /// modifier row exists.
        /// </summary>
        public bool HasObjMods2()
        {
            return _objMod != null && _objMod.Length != 0;
        }

        public bool HasObjModsAlt()
        {
            return _objMod != null && _objMod.Length != 0;
        }

        public bool HasObjModsCheck()
        {
            return _objMod != null && _objMod.Length != 0;
        }

        public bool IsUsable2()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public int GetWeightLevel()
        {
            return _weight;
        }

        public string GetRelicDescPrefix(int forceIdx)
        {
            string[] sp = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), 'Z');
            string row = UnityExtensions.ReadOr<string>(sp, forceIdx + 1, "{0}{1}");
            char[] seps = new char[] { '\uFF9A' };
            string[] args = row.Split(seps);
            return UnityExtensions.FormatWith<string>(sp[0], args);
        }

        /// <summary>
        /// Without the skill tag this returns the raw row count. With it, the sum starts at 1, adds
        /// each attached skill's GetSkillPower, and then adds each card skill's GetSkillValue.
        /// </summary>
        public int GetSkillTotalValue()
        {
            if (!HasSkillTag())
            {
                return _objMod.Length;
            }
            int r = 1;
            foreach (Json_XObjSkill xSkill in _attachSkills)
            {
                r = UnityExtensions.SumInts(r, xSkill.GetSkillPower());
            }
            foreach (Json_CardSkill xSkill in _attachCardSkills)
            {
                r = UnityExtensions.SumInts(r, xSkill.GetSkillValue());
            }
            return r;
        }

        public string GetRelicDescAlt(int forceIdx)
        {
            string[] sp = UnityExtensions.Split2(UnityExtensions.Localize(_relicDesc), ':');
            string[] args = UnityExtensions.ReadOr<string>(sp, forceIdx + 1, "copy len not match").Split(new char[] { '\uFF8E' });
            return UnityExtensions.FormatWith<string>(sp[0], args);
        }
    }

}
