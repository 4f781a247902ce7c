/*
 * Part of the item config class: simple accessors for weight, localized name and description, and
 * use-command checks, plus builders that turn an item's stat modifiers into display text. Both
 * description builders gather modifiers in a fixed order: the item's own mods for an index, then
 * optional extra mods, then card mods. They join the modifiers with separators and format each
 * value as flat or percentage. Cost strings are parsed once into the _rtCost cache of key/count
 * pairs, which ParsedCost and ParsedCost2 share. Several level totals sum the attached skills and
 * card skills when a tag check passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;
using System.Text;

namespace SoulsGame
{
    public partial class Json_Item : IIndexed
    {
        /// <summary>
        /// Returns the stored _weight unchanged; UnitWeight, BaseWeight and ItemWeight return the
        /// same field with no scaling.
        /// </summary>
        public int Weight2()
        {
            return _weight;
        }

        /// <summary>
        /// 技能描述
        /// </summary>
        public string LocalizedDesc()
        {
            // Resolves _desc as a localization key at call time; LocalizedDescription and
            // DescriptionText make the same call.
            return UnityExtensions.Localize(_desc);
        }

        public bool HasUseCmd()
        {
            // True when _useCmd has text; CanUseCmd and CanUseCmd2 perform the identical check.
            return UnityExtensions.HasText(_useCmd);
        }

        /// <summary>
        /// 一级属性
        /// </summary>
        /// <returns></returns>
        public string Get1LvModDesc(int modIndex, Json_XObjMod[] extraMods, Json_XObjMod[] cardMods, bool isRefItem = false, string prefix = "", string cardIcon = null)
        {
            // Sets how many mods share one line in reference layout: with 3, the mods at index 3,
            // 6 and 9 are preceded by a line break and all others after the first by the card
            // separator.
            int refLine = 3;

            StringBuilder sb = new StringBuilder();
            // Reference items get a header before the mod list. cardIcon wins over prefix, and
            // with neither the item's display name is used; each branch appends its own trailing
            // marker after the looked-up text.
            if (isRefItem)
            {
                if (UnityExtensions.HasText(cardIcon))
                {
                    string headerStr = UnityExtensions.LookupText(string.Concat("_campSkillDesc", cardIcon), 0x65);
                    sb.Append(headerStr).Append(CmdExecer.cmd_br);
                }
                else if (UnityExtensions.HasText(prefix))
                {
                    string headerStr = UnityExtensions.LookupText(string.Concat("roomBorder", NameText(), "cfg file error", prefix), 0x4B);
                    sb.Append(headerStr).Append(CmdExecer.sprits_icon);
                }
                else
                {
                    string headerStr = UnityExtensions.LookupText(string.Concat("tex/fx/", DisplayName(), ""), 0x26);
                    sb.Append(headerStr).Append(CmdExecer.sprits_state);
                }
            }

            // The output order follows this list: mods from GetXObjMod for modIndex, then
            // extraMods, then cardMods. Null extra or card arrays are skipped, so callers may pass
            // null for either.
            var modList = new List<Json_XObjMod>(1);
            var temModList = GetXObjMod(modIndex);
            modList.AddRange(temModList);
            if (extraMods != null)
            {
                modList.AddRange(extraMods);
            }
            if (cardMods != null)
            {
                modList.AddRange(cardMods);
            }

            int index = 0;
            IEnumerable<Json_XObjMod> e = modList;
            foreach (Json_XObjMod xObjMod in e)
            {
                // The first mod gets no leading separator; every later mod is preceded by exactly
                // one separator or line break.
                if (index > 0)
                {
                    if (isRefItem)
                    {
                        if (index % refLine == 0)
                        {
                            sb.Append(CommonCode.key_huanHang);
                        }
                        else
                        {
                            sb.Append(CfgTextPro.key_cardSperator);
                        }
                    }
                    else if (index % 1 == 0)
                    {
                        sb.Append(CfgTextPro.key_okIuseSperator);
                    }
                    else
                    {
                        sb.Append(CfgTextPro.key_missionSperator);
                    }
                }

                // Each entry is the mod type's description text followed directly by its formatted
                // value.
                sb.Append(StatCalculator.GetModDesc(xObjMod._modType));

                // The mod's own _isRateVal survives only for the stat types listed below; every
                // other type is forced to a flat value. For example, a rate-flagged mod of an
                // unlisted type is still shown with the flat template.
                bool isValRate = xObjMod._isRateVal;
                ModType xObjModType = xObjMod._modType;
                switch (xObjModType)
                {
                    case ModType.atkMin:
                    case ModType.AtkMax:
                    case ModType.parry:
                    case ModType.parryHold:
                    case ModType.parryBreak:
                    case ModType.armor:
                    case ModType.armorPierce:
                    case ModType.atkDecay:
                    case ModType.resist:
                    case ModType.resistM:
                    case ModType.resistCrush:
                    case ModType.resistCrushM:
                    case ModType.zoc:
                    case ModType.prec:
                    case ModType.dodge:
                    case ModType.thorns:
                    case ModType.thornsM:
                    case ModType.atkTimes:
                    case ModType.pierce:
                    case ModType.aimError:
                    case ModType.hp:
                    case ModType.mp:
                        break;
                    default:
                        isValRate = false;
                        break;
                }
                // hp values are shown with their sign flipped, so an _opVal of -20 on hp is
                // formatted as 20; every other type shows _opVal as stored.
                var modVal = xObjMod._modType == ModType.hp ? -xObjMod._opVal : xObjMod._opVal;
                // Flat and percentage values use different templates from descriptionTxts,
                // selected by DescTxtType.mod or DescTxtType.mod_per, with modVal as the single
                // format argument.
                if (!isValRate)
                {
                    sb.Append(string.Format(CfgScriptPro.descriptionTxts[(int)CfgScriptPro.DescTxtType.mod], modVal));
                }
                else
                {
                    sb.Append(string.Format(CfgScriptPro.descriptionTxts[(int)CfgScriptPro.DescTxtType.mod_per], modVal));
                }

                index++;
            };

            return sb.ToString();
        }

        public string BuildRateDescription(int modIndex, Json_XObjMod[] extraMods, Json_XObjMod[] cardMods, bool isRefItem = false, string prefix = "", string cardIcon = null)
        {
            StringBuilder sb = new StringBuilder();
            // Chooses the header the same way as Get1LvModDesc: cardIcon first, then prefix,
            // otherwise the item's display name. Each branch appends a different trailing
            // character after the header.
            if (isRefItem)
            {
                if (UnityExtensions.HasText(cardIcon))
                {
                    string headerStr = UnityExtensions.LookupText(string.Concat(">", cardIcon), -88);
                    sb.Append(headerStr).Append('\uFFFE');
                }
                else if (UnityExtensions.HasText(prefix))
                {
                    string headerStr = UnityExtensions.LookupText(string.Concat("slotNum", ShortName(), "soul", prefix), 74);
                    sb.Append(headerStr).Append('s');
                }
                else
                {
                    string headerStr = UnityExtensions.LookupText(string.Concat(",", DisplayName2(), "再次行动"), -109);
                    sb.Append(headerStr).Append('\uFFA4');
                }
            }

            // Gathers mods from GetObjModsFrom instead of GetXObjMod, then appends extraMods and
            // cardMods in that order, skipping either when null.
            var modList = new List<Json_XObjMod>(4);
            var temModList = GetObjModsFrom(modIndex);
            modList.AddRange(temModList);
            if (extraMods != null)
            {
                modList.AddRange(extraMods);
            }
            if (cardMods != null)
            {
                modList.AddRange(cardMods);
            }

            int index = 0;
            foreach (Json_XObjMod xObjMod in modList)
            {
                if (index > 0)
                {
                    // In reference mode the separator alternates with index parity. Otherwise only
                    // every fifth index gets the other separator: indices 1 to 4 get one string
                    // and index 5 the other.
                    if (isRefItem)
                    {
                        if (index % 2 == 0)
                        {
                            sb.Append('B');
                        }
                        else
                        {
                            sb.Append("Gfx");
                        }
                    }
                    else if (index % 5 == 0)
                    {
                        sb.Append('\uFFFF');
                    }
                    else
                    {
                        sb.Append("vipReach");
                    }
                }

                sb.Append(StatCalculator.GetModDesc(xObjMod._modType));

                // This switch only forces the listed types to rate display, whereas Get1LvModDesc
                // forces unlisted types to flat. Here any unlisted type keeps its own _isRateVal.
                bool isValRate = xObjMod._isRateVal;
                switch (xObjMod._modType)
                {
                    case ModType.atkMin:
                    case ModType.armorPierce:
                    case ModType.resist:
                    case ModType.resistCrushM:
                    case ModType.zoc:
                    case ModType.prec:
                    case ModType.dodge:
                    case ModType.thorns:
                    case ModType.thornsM:
                    case ModType.pierce:
                    case ModType.aimError:
                    case ModType.mp:
                        isValRate = true;
                        break;
                }
                // Negates hp values exactly as in Get1LvModDesc; other types pass _opVal through
                // unchanged.
                var modVal = xObjMod._modType == ModType.hp ? -xObjMod._opVal : xObjMod._opVal;
                if (!isValRate)
                {
                    sb.Append(string.Format("objHint", modVal));
                }
                else
                {
                    sb.Append(string.Format("1", modVal));
                }

                index++;
            }

            return sb.ToString();
        }

        #region 独立属性
        /// <summary>
        /// 花费
        /// </summary>
        /// <param name="costIndex"></param>
        /// <returns></returns>
        public CommonCode.KeyValI[] ParsedCost(int costIndex = -1)
        {
            // Returns null when the item has no cost strings, so callers must handle a null result
            // as well as an array.
            if (_cost == null || _cost.Length < 1)
            {
                return null;
            }

            // -1 is the default and means the first cost entry.
            if(costIndex == -1)
            {
                costIndex = 0;
            }
            // Parsing happens only on the first call. After that _rtCost holds one row per _cost
            // string, and later calls just index into it. ParsedCost2 fills and reads the same
            // cache, so whichever of the two runs first decides how the strings were split.
            if (_rtCost == null)
            {
                _rtCost = new CommonCode.KeyValI[_cost.Length][];
                for (int i = 0; i < _rtCost.Length; i++)
                {
                    // Each cost string is split on commas into entries, and each entry is split on
                    // a space into key and count. ReadOr supplies an empty key and a count of 1 as
                    // fallbacks. For example, "wood 3,stone 2" becomes (wood, 3) and (stone, 2).
                    var costAry = UnityExtensions.Split2(_cost[i], ',');
                    _rtCost[i] = new CommonCode.KeyValI[costAry.Length];
                    for (int j = 0; j < costAry.Length; j++)
                    {
                        var costInfo = UnityExtensions.Split2(costAry[j], ' ');
                        var kv = new CommonCode.KeyValI()
                        {
                            _key = UnityExtensions.ReadOr<string>(costInfo, 0, ""),
                            _val = UnityExtensions.ReadOr<int>(costInfo, 1, 1)
                        };
                        _rtCost[i][j] = kv;
                    }
                }
            }

            // An out-of-range index is clamped rather than throwing. With three parsed entries,
            // index 7 returns the third row and -5 returns the first.
            costIndex = Mathf.Clamp(costIndex, 0, _rtCost.Length - 1);

            return _rtCost[costIndex];
        }

        public CommonCode.KeyValI[] ParsedCost2(int costIndex = -1)
        {
            // Uses the same lazy parse as ParsedCost, but with different separator characters and
            // a different fallback key. Because both methods write _rtCost, its contents depend on
            // which one ran first.
            if (_cost == null || _cost.Length < 1)
            {
                return null;
            }

            if (costIndex == -1)
            {
                costIndex = 0;
            }
            if (_rtCost == null)
            {
                _rtCost = new CommonCode.KeyValI[_cost.Length][];
                for (int i = 0; i < _rtCost.Length; i++)
                {
                    var costAry = UnityExtensions.Split2(_cost[i], '\uFFFF');
                    _rtCost[i] = new CommonCode.KeyValI[costAry.Length];
                    for (int j = 0; j < costAry.Length; j++)
                    {
                        var costInfo = UnityExtensions.Split2(costAry[j], '\uFFF3');
                        var kv = new CommonCode.KeyValI()
                        {
                            _key = UnityExtensions.ReadOr<string>(costInfo, 0, "state B start"),
                            _val = UnityExtensions.ReadOr<int>(costInfo, 1, 1)
                        };
                        _rtCost[i][j] = kv;
                    }
                }
            }

            // Clamps the index just like ParsedCost, so any int maps to an existing row.
            costIndex = Mathf.Clamp(costIndex, 0, _rtCost.Length - 1);

            return _rtCost[costIndex];
        }
        #endregion

        public bool HasObjMods4()
        {
            // True only for a non-null, non-empty _objMod; HasModList is the identical check.
            return _objMod != null && _objMod.Length != 0;
        }

        public bool HasModList()
        {
            return _objMod != null && _objMod.Length != 0;
        }

        public int TotalSkillCount()
        {
            // Without the hp tag the result is the number of object mods. With the tag, it adds
            // each attached skill's SkillCount and each card skill's SkillLevel to a running total
            // that starts at 0.
            if (!HasHpTag())
            {
                return _objMod.Length - 0;
            }
            int costIndex = 0;
            foreach (var skill in _attachSkills)
            {
                costIndex = UnityExtensions.SumInts(costIndex, skill.SkillCount());
            }

            foreach (var cardSkill in _attachCardSkills)
            {
                costIndex = UnityExtensions.SumInts(costIndex, cardSkill.SkillLevel());
            }
            return costIndex;
        }

        public int MinTotalSkillLevel()
        {
            // Gated by HasDangerTag rather than the hp tag, with a fallback of one less than the
            // object mod count: 4 mods give 3. Otherwise it sums skill levels and card skill
            // minimum levels, starting from 0.
            if (!HasDangerTag())
            {
                return _objMod.Length - 1;
            }
            int costIndex = 0;
            for (int i = 0; i < _attachSkills.Length; i++)
            {
                costIndex = UnityExtensions.SumInts(costIndex, _attachSkills[i].SkillLevel());
            }

            for (int i = 0; i < _attachCardSkills.Length; i++)
            {
                costIndex = UnityExtensions.SumInts(costIndex, _attachCardSkills[i].MinLevel());
            }
            return costIndex;
        }

        public int TotalSkillLevel()
        {
            if (!HasHpTag())
            {
                return _objMod.Length - 0;
            }
            // The sum starts at 1, not 0, so an item with the hp tag and no attached skills yields
            // 1. Attached skills add TotalLevel and card skills add DataCount2.
            int costIndex = 1;
            foreach (var skill in _attachSkills)
            {
                costIndex = UnityExtensions.SumInts(costIndex, skill.TotalLevel());
            }

            for (int i = 0; i < _attachCardSkills.Length; i++)
            {
                costIndex = UnityExtensions.SumInts(costIndex, _attachCardSkills[i].DataCount2());
            }
            return costIndex;
        }

        public int CardSkillLevelSum()
        {
            // Gated by HasSkillTag. The sum starts from 1 and adds each attached skill's
            // SkillLevel and each card skill's LevelSum.
            if (!HasSkillTag())
            {
                return _objMod.Length - 0;
            }
            int costIndex = 1;
            foreach (var skill in _attachSkills)
            {
                costIndex = UnityExtensions.SumInts(costIndex, skill.SkillLevel());
            }

            for (int i = 0; i < _attachCardSkills.Length; i++)
            {
                costIndex = UnityExtensions.SumInts(costIndex, _attachCardSkills[i].LevelSum());
            }
            return costIndex;
        }

        public int SkillLevelWithCardBase()
        {
            if (!HasHpTag())
            {
                return _objMod.Length - 0;
            }
            // Also starts at 1 under the hp tag, adding each attached skill's BaseLevel and each
            // card skill's CardBaseLevel.
            int costIndex = 1;
            foreach (var skill in _attachSkills)
            {
                costIndex = UnityExtensions.SumInts(costIndex, skill.BaseLevel());
            }

            foreach (var cardSkill in _attachCardSkills)
            {
                costIndex = UnityExtensions.SumInts(costIndex, cardSkill.CardBaseLevel());
            }
            return costIndex;
        }

        public int ComputeCraftCost(int costIndex = 0)
        {
            // Each ingredient contributes its own GetTotalCost(0) times its count, on top of a
            // base of 1. A null cost list gives 1, and keys with no matching item add nothing. For
            // example, (a, 2) with a totalling 5, plus an unknown key b, give 1 + 10 = 11.
            CommonCode.KeyValI[] costList = GetCostList(costIndex);
            if (costList == null)
            {
                return 1;
            }
            int total = 1;
            foreach (CommonCode.KeyValI kv in costList)
            {
                Json_Item item = Cfg_Item.GetInst().GetItem(kv._key);
                if (item != null)
                {
                    total += item.GetTotalCost(0) * kv._val;
                }
            }
            return total;
        }

        public bool HasTag()
        {
            // Matches when _tag contains key_vipIf; HasItemsTag does the same test against
            // "/items".
            return _tag.Contains(CfgXObjPro.key_vipIf);
        }

        public bool HasItemsTag()
        {
            return _tag.Contains("/items");
        }

        public bool IsDeterministic()
        {
            // Counts as deterministic only when "rand" does not occur in _useCmd.
            return !_useCmd.Contains("rand");
        }

        public bool CanUseCmd()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public bool CanUseCmd2()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public string LocalizedDescription()
        {
            return UnityExtensions.Localize(_desc);
        }

        public string DescriptionText()
        {
            return UnityExtensions.Localize(_desc);
        }

        public string LocalizedName()
        {
            // Resolves _name through localization on every call; LocalizedName2 is the same call.
            return UnityExtensions.Localize(_name);
        }

        public string LocalizedName2()
        {
            return UnityExtensions.Localize(_name);
        }

        public int UnitWeight()
        {
            return _weight;
        }

        public int BaseWeight()
        {
            return _weight;
        }

        public int ItemWeight()
        {
            return _weight;
        }
    }
}
