/*
 * Stat modifiers are parsed from text and applied in place to an object array of stats indexed by
 * ModType. toXObjMods turns each comma-separated entry into a Json_XObjMod tagged with an order.
 * applyMods then applies only the mods of one order and kind, handing each to modValue, which adds
 * to the matching stat slot. Percent mods read baseStats, so that array must be filled before a
 * percent pass.
 */
using DG.Tweening;
using SoulsGame;
using System;
using UnityEngine;
public static class ModApplier
{
    /// <summary>
    /// 执行数值模组
    /// </summary>
    public static void applyMods(this object[] stats, object[] baseStats,
    Json_XObjMod[] mods, int order, char modKind)
    {
        // Null or empty mods leave stats unchanged.
        if (mods == null || mods.Length < 1)
        {
            return;
        }
        foreach (var mod in mods)
        {
            if (mod._modOrder == order)
            {
                // '%' keeps only percent mods, '?' keeps every mod, and any other kind keeps only
                // flat mods, so one order can be applied in separate flat and percent passes.
                switch (modKind)
                {
                    case '%':
                        if (!mod._isRateVal)
                            continue;
                        break;
                    case '?':
                        break;
                    default:
                        if (mod._isRateVal)
                            continue;
                        break;
                }
                stats.modValue(baseStats, mod);
            }
        }
    }
    /// <summary>
    /// 执行数值模组
    /// </summary>
    static void modValue(this object[] stats, object[] baseStats, Json_XObjMod mod)
    {
        // Slots holding strings are not numeric and are left unchanged.
        if (stats[(int)mod._modType] is string)
        {
            return;
        }
        var v = stats.GetModValue(mod._modType, 0f);
        if (!mod._isRateVal)
        {
            stats.SetModValue(mod._modType, v + mod._opVal);
            return;
        }
        var baseVal = baseStats.GetModValue(mod._baseType, 0f);
        // Percent mods scale the matching base slot of baseStats, not the running value, so several
        // percent mods add up rather than compound. Example: v = 10, base = 200, _opVal = 15 gives
        // 10 + 200 * 0.15 = 40.
        stats.SetModValue(mod._modType, v + baseVal * (mod._opVal * 0.01f));
    }
    /// <summary>
    /// 把字符串变换成Mod数组
    /// </summary>
    public static Json_XObjMod[] toXObjMods(this string vStr, int funcIdx = 0)
    {
        string[] modStr = vStr.SplitTrimmed(',');
        Json_XObjMod[] modArrs = new Json_XObjMod[modStr.Length];
        for (int i = 0; i < modStr.Length; i++)
        {
            string[] tStr = modStr[i].Split(' ');
            Json_XObjMod mod = new Json_XObjMod()
            {
                _modOrder = funcIdx,
                _modType = tStr.ReadOr(0, "").ParseEnum<ModType>(""),
            };
            // With funcIdx 1, Hp and parry mods get order 10000, so they apply only in a pass for
            // that order.
            if (funcIdx == 1)
            {
                if (mod._modType == ModType.Hp || mod._modType == ModType.parry)
                {
                    mod._modOrder = 10000;
                }
            }
            // An entry reads "type value [baseType]"; without a third token the percent base is
            // the modified stat itself, so "Hp 20%" gives a rate mod of 20 based on Hp.
            mod._baseType = mod._modType;
            var baseTypeStr = tStr.ReadOr(2, "");
            if (baseTypeStr.HasText())
            {
                mod._baseType = baseTypeStr.ParseEnum<ModType>(vStr);
            }
            var valueStr = tStr.ReadOr(1, "");
            mod._isRateVal = valueStr[valueStr.Length - 1] == '%';
            if (mod._isRateVal)
            {
                valueStr = valueStr.Substring(0, valueStr.Length - 1);
            }
            // A value that fails to parse leaves _opVal at 0, so the mod adds nothing.
            float.TryParse(valueStr, out mod._opVal);
            modArrs[i] = mod;
        }
        return modArrs;

    }
}
