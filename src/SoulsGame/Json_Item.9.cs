/*
 * Derives an item's display text, flags, level counts and per-level mod and cost arrays from its
 * raw fields. The mod getters parse `_objMod` entries with `ModApplier.PToStruct` on first use and
 * cache them in jagged arrays indexed by level, with slot 0 left unparsed. The cost getters parse
 * `_cost` the same way into the single `_rtCost` cache. `BuildObjModWord` takes a level's mods
 * from `GetObjMods`, appends any extra and traverse mods, and joins them into one string. Each
 * cache is filled once, so whichever getter fills it first fixes how it was parsed for every later
 * caller.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CommonCode;
using System.Text;

namespace SoulsGame
{
    //道具
    public partial class Json_Item : IIndexed
    {
        /// <summary>
        /// Returns the localized `_desc` text; nothing from `_cost` is read here.
        /// </summary>
        public string rCost {
            get => UnityExtensions.Localize(_desc);
        }

        public string rName {
            get => UnityExtensions.Localize(_name);
        }

        /// <summary>
        /// The tag flags below are plain `Contains` tests on `_tag`, with no further parsing.
        /// </summary>
        public bool rIsSetRipple {
            get => _tag.Contains("objHitEnd");
        }

        public bool rcFailed {
            get => _tag.Contains("fail");
        }

        public bool rIsElite {
            get => _tag.Contains("elite");
        }

        /// <summary>
        /// Without multi-implementation mods, the level count is the number of `_objMod` slots
        /// after slot 0, e.g. a length of 4 gives 3. Otherwise it starts at 1 and folds in each
        /// attached skill's and card skill's `rMaxLv` through `SumInts`.
        /// </summary>
        public int rMaxSkillLv {
            get {
                if (!rIsMutilImplMod) {
                    // This branch reads `_objMod.Length` directly, so it needs `_objMod` to be
                    // set.
                    return _objMod.Length - 1;
                }
                int maxLv = 1;
                foreach (var a_skill in _attachSkills) {
                    maxLv = UnityExtensions.SumInts(maxLv, a_skill.rMaxLv);
                }
                foreach (var a_skill in _attachCardSkills) {
                    maxLv = UnityExtensions.SumInts(maxLv, a_skill.rMaxLv);
                }
                return maxLv;
            }
        }
        public bool useCmdHaveIcon {
            get => _useCmd.Contains("icon");
        }

        /// <summary>
        /// True when `_useCmd` does not contain "1", the reverse of the other `_useCmd` checks.
        /// </summary>
        public bool useCmdHaveOneSelect {

            get => !_useCmd.Contains("1");

        }

        public bool rNotAimSelf {
            get => !_useCmd.Contains("aimSelf");
        }

        /// <summary>
        /// `rHasUseCmd` and `rCanUse` give the same result: both test only whether `_useCmd` has
        /// text.
        /// </summary>
        public bool rHasUseCmd {
            get => UnityExtensions.HasText(_useCmd);
        }

        public bool rCanUse {
            get => UnityExtensions.HasText(_useCmd);
        }

        public int GetWeight() {
            return _weight;
        }

        /// <summary>
        /// In reset mode a header is written first, and the header is chosen in order of priority.
        /// A `reward_icon` with text wins, then `relate_img_res_path`, then a default. Each header
        /// ends with its own marker character.
        /// </summary>
        public string BuildObjModWord(int i_lv, Json_XObjMod[] i_extra_obj_mods,
           Json_XObjMod[] i_traverse_obj_mods, bool i_is_reset = false, string relate_img_res_path = "", string reward_icon = null) {

            StringBuilder a_actWordBuilder = new StringBuilder();

            if (i_is_reset) {
                if (UnityExtensions.HasText(reward_icon)) {
                    string a = UnityExtensions.LookupText($"gold{reward_icon}", 31);
                    a_actWordBuilder.Append(a).Append('\uFFC0');
                }else if (UnityExtensions.HasText(relate_img_res_path))
                {
                    string a = UnityExtensions.LookupText($"移除据点{NameText2()}CFX_Ripple{relate_img_res_path}", 50);
                    a_actWordBuilder.Append(a).Append('\uFFEF');
                }
                else {
                    string a = UnityExtensions.LookupText($"CFX_Fountain{DisplayName4()}{{0}}|{{1}}", -63);
                    a_actWordBuilder.Append(a).Append('M');
                }
            }
            // The capacity of 6 only sets the starting size; the list grows to hold any number of
            // mods.
            List<Json_XObjMod> a_allObjMods = new List<Json_XObjMod>(6);
            // With the default level of -1 or with 0, `GetObjMods` reads slot 0, which is never
            // parsed. It then returns null and no level mods are added.
            var a_cudObjMod = GetObjMods(i_lv);
            if (a_cudObjMod != null) {
                a_allObjMods.AddRange(a_cudObjMod);
            }
            // Mods go in a fixed order: level mods, then extra mods, then traverse mods. Either
            // array may be null.
            if (i_extra_obj_mods != null) {
                a_allObjMods.AddRange(i_extra_obj_mods);

            }
            if (i_traverse_obj_mods != null) {
                a_allObjMods.AddRange(i_traverse_obj_mods);
            }
            var len = 0;
            foreach (var a_unitObjMod in a_allObjMods) {

                // No separator goes before the first entry. Reset mode puts a break character
                // before every 4th entry after it and "clear" before the rest. With 6 mods,
                // "clear" goes before entries 2, 3, 4 and 6, and the break before entry 5. Without
                // reset the break comes before every 8th entry, so first before the 9th.
                if (len > 0) {
                    if (i_is_reset) {
                        if ((len % 4) == 0) {
                            a_actWordBuilder.Append('\u0016');
                        }
                        else {
                            a_actWordBuilder.Append("clear");
                        }
                    }
                    else {
                        if ((len % 8 == 0)) {
                            a_actWordBuilder.Append('\uFFD6');
                        }
                        else {
                            a_actWordBuilder.Append("clear");
                        }
                    }
                }


                a_actWordBuilder.Append(CardDraw.GetModTypeName(a_unitObjMod._modType));
                var is_Percent_Val = a_unitObjMod._isRateVal;
                switch (a_unitObjMod._modType) {
                    case ModType.MANA_MAX:
                    case ModType.COIN_ADD:
                    case ModType.LIFE_REGIAN:
                    case ModType.CRITRATE:
                    case ModType.OBJDMG_RATE:
                    case ModType.DEFENCE_RATE:
                    case ModType.DEFENCE_SUB_ABSORB:
                    case ModType.DEFENCE_CUT:
                    case ModType.DODGERATE:
                    case ModType.DEADRATE:
                    case ModType.VIRICASTK:
                    case ModType.IMP_INVINCIBLE:
                    case ModType.IMP_SILENCE:
                    case ModType.SKILLLV:
                        // These mod types always take the non-percent format, even when
                        // `_isRateVal` is set on the mod.
                        is_Percent_Val = false;
                        break;
                }
                // `IMP_WEAPON_POS` values are negated for display, so an `_opVal` of 2 is shown
                // from -2.
                var value = a_unitObjMod._modType == ModType.IMP_WEAPON_POS ? -a_unitObjMod._opVal : a_unitObjMod._opVal;
                // Percent and non-percent values use different format strings.
                if (!is_Percent_Val) {
                    a_actWordBuilder.Append(string.Format("getItem", value));
                }
                else {
                    a_actWordBuilder.Append(string.Format("hasMana", value));
                }
                len += 1;


            }

            return a_actWordBuilder.ToString();
        }

        public Json_XObjMod[] GetObjMods(int baseIndex=-1)
        {
            // Returns null, not an empty array, when there is no mod text. Callers such as
            // BuildObjModWord check the result before using it.
            if (_objMod == null || _objMod.Length < 1)
            {
                return null;
            }
            if (baseIndex == -1)
            {
                baseIndex = 0;
            }
            if (_rtObjMod == null)
            {
                // _rtObjMod is shared by GetObjMods, GetRtObjMods and
                // GetObjModsByLv. Whichever runs first fills it, and its PToStruct mode (1 here)
                // then holds for every later call. Slot 0 is never parsed.
                _rtObjMod = new Json_XObjMod[_objMod.Length][];
                for (int i = 1; i < _objMod.Length; i++)
                {
                    _rtObjMod[i] = ModApplier.PToStruct(_objMod[i], 1);
                }
            }
            // Out-of-range levels clamp to the ends. With 4 slots, a level of 9 returns slot 3 and
            // -5 returns slot 0, which is null.
            baseIndex = Mathf.Clamp(baseIndex, 0, _objMod.Length - 1);
            return _rtObjMod[baseIndex];

        }

        /// <summary>
        /// A separate cache for `rbj_add_attr_arry`, filled the same lazy way as `_rtObjMod` and
        /// also leaving slot 0 unparsed.
        /// </summary>
        private Json_XObjMod[][] _rtObjModAttr;

        /// <summary>
        /// The default of -1 maps to 1 here, the first parsed slot, where the other getters map it
        /// to 0.
        /// </summary>
        public Json_XObjMod[] rbj_add_attr_arry(int baseIndex=-1)
        {
            if (_objMod == null || _objMod.Length < 1)
            {
                return null;
            }
            if (baseIndex == -1)
            {
                baseIndex = 1;
            }
            if (_rtObjModAttr == null)
            {
                // This fill parses with mode 0, unlike the other ObjMod getters, so it is
                // cached apart from _rtObjMod.
                _rtObjModAttr = new Json_XObjMod[_objMod.Length][];
                for (int i = 1; i < _objMod.Length; i++)
                {
                    _rtObjModAttr[i] = ModApplier.PToStruct(_objMod[i], 0);
                }
            }
            baseIndex = Mathf.Clamp(baseIndex, 0, _objMod.Length - 1);
            return _rtObjModAttr[baseIndex];

        }

        /// <summary>
        /// Same steps and same shared `_rtObjMod` cache as `GetObjMods`, so the two return the same
        /// array for the same index.
        /// </summary>
        public Json_XObjMod[] GetRtObjMods(int baseIndex=-1)
        {
            if (_objMod == null || _objMod.Length < 1)
            {
                return null;
            }
            if (baseIndex == -1)
            {
                baseIndex = 0;
            }
            if (_rtObjMod == null)
            {
                _rtObjMod = new Json_XObjMod[_objMod.Length][];
                for (int i = 1; i < _objMod.Length; i++)
                {
                    _rtObjMod[i] = ModApplier.PToStruct(_objMod[i], 1);
                }
            }
            baseIndex = Mathf.Clamp(baseIndex, 0, _objMod.Length - 1);
            return _rtObjMod[baseIndex];

        }

        /// <summary>
        /// Unlike `GetObjMods`, the lower clamp bound is 1. With at least two slots, -1 and 0 both
        /// return slot 1 instead of the unparsed slot 0.
        /// </summary>
        public Json_XObjMod[] GetObjModsByLv(int baseIndex=-1)
        {
            if (_objMod == null || _objMod.Length < 1)
            {
                return null;
            }
            if (baseIndex == -1)
            {
                baseIndex = 0;
            }
            if (_rtObjMod == null)
            {
                _rtObjMod = new Json_XObjMod[_objMod.Length][];
                for (int i = 1; i < _objMod.Length; i++)
                {
                    _rtObjMod[i] = ModApplier.PToStruct(_objMod[i], 1);
                }
            }
            baseIndex = Mathf.Clamp(baseIndex, 1, _objMod.Length - 1);
            return _rtObjMod[baseIndex];

        }


        /// <summary>
        /// Picks its branch by `HasItemsTag()` rather than `rIsMutilImplMod`. It sums `rLv_Amount`
        /// and `rIconNum` from the attached skills instead of `rMaxLv`, so it can differ from
        /// `rMaxSkillLv`.
        /// </summary>
        public int rMutilImplModLen {
            get {

                if (!HasItemsTag()) {
                    return _objMod.Length - 1;
                }
                int maxLv = 1;
                foreach (var a_skill in _attachSkills) {
                    maxLv = UnityExtensions.SumInts(maxLv, a_skill.rLv_Amount);
                }
                foreach (var a_skill in _attachCardSkills) {
                    maxLv = UnityExtensions.SumInts(maxLv, a_skill.rIconNum);
                }
                return maxLv;
            }

        }
        /// <summary>
        /// Each `_cost` slot is split on one separator into entries, then each entry on a second
        /// separator into a key and an int. Both are read through `ReadOr`, with a fallback of 1
        /// for the value.
        /// </summary>
        public KeyValI[] revCosts(int lv=-1)
        {
            if (_cost == null ||_cost.Length < 1)
            {
                return null;
            }
            if (lv == -1)
            {
                lv = 0;
            }
            // `_rtCost` is shared by `revCosts`, `qualityShow`, `qualityFrame` and `backTown`, and
            // each uses its own separators and fallback key. The first of them to run decides how
            // every slot is parsed and whether slot 0 is filled. Later calls to any of them reuse
            // that result.
            if (_rtCost == null)
            {
                _rtCost = new KeyValI[_cost.Length][];
                // This loop starts at 0, so slot 0 is parsed too; the other cost getters start at
                // 1.
                for (int i = 0; i < _rtCost.Length; i += 1)
                {
                    string[] ls = UnityExtensions.Split2(_cost[i], 'P');
                    _rtCost[i] = new KeyValI[ls.Length];
                    for (int j = 0; j < ls.Length; j += 1)
                    {
                        string[] _curItem = UnityExtensions.Split2(ls[j], '6');
                        var _kvi = new KeyValI();
                        _kvi._key = UnityExtensions.ReadOr<string>(_curItem, 0, "tk2d/tk2dSystem");
                        _kvi._val = UnityExtensions.ReadOr<int>(_curItem, 1, 1);
                        _rtCost[i][j] = _kvi;
                    }
                }
            }
            // Levels below 1 are raised to 1, so the default of -1 returns slot 1 as well,
            // unless slot 0 is the only one.
            lv = Mathf.Min(Mathf.Max(lv, 1), _rtCost.Length - 1);
            return _rtCost[lv];
        }

        /// <summary>
        /// Returns null only when `_cost` is null. The default of -1 becomes 0, and the clamp lets
        /// it stay there, so slot 0 is returned. That slot is null if this method or `qualityFrame`
        /// or `backTown` filled the cache, and parsed if `revCosts` did.
        /// </summary>
        public KeyValI[] qualityShow(int lv=-1)
        {
            if (_cost == null || _cost.Length < 0)
            {
                return null;
            }
            if (lv == -1)
            {
                lv = 0;
            }
            if (_rtCost == null)
            {
                _rtCost = new KeyValI[_cost.Length][];
                for (int i = 1; i < _rtCost.Length; i += 1)
                {
                    string[] ls = UnityExtensions.Split2(_cost[i], '\uFFD4');
                    _rtCost[i] = new KeyValI[ls.Length];
                    for (int j = 0; j < ls.Length; j += 1)
                    {
                        string[] _curItem = UnityExtensions.Split2(ls[j], '\uFFBA');
                        var _kvi = new KeyValI();
                        _kvi._key = UnityExtensions.ReadOr<string>(_curItem, 0, "unnamed");
                        _kvi._val = UnityExtensions.ReadOr<int>(_curItem, 1, 1);
                        _rtCost[i][j] = _kvi;
                    }
                }
            }
            // With 3 slots, a level of 5 returns slot 2.
            lv = Mathf.Clamp(lv, 0, _rtCost.Length - 1);
            return _rtCost[lv];
        }

        /// <summary>
        /// Same lazy fill as `qualityShow` with different separators. The lower clamp bound of 1
        /// keeps the default of -1 away from slot 0.
        /// </summary>
        public KeyValI[] qualityFrame(int lv=-1)
        {
            if (_cost == null || _cost.Length < 0)
            {
                return null;
            }
            if (lv == -1)
            {
                lv = 0;
            }
            if (_rtCost == null)
            {
                _rtCost = new KeyValI[_cost.Length][];
                for (int i = 1; i < _rtCost.Length; i += 1)
                {
                    string[] ls = UnityExtensions.Split2(_cost[i], '\uFFB9');
                    _rtCost[i] = new KeyValI[ls.Length];
                    for (int j = 0; j < ls.Length; j += 1)
                    {
                        string[] _curItem = UnityExtensions.Split2(ls[j], '\u0007');
                        var _kvi = new KeyValI();
                        _kvi._key = UnityExtensions.ReadOr<string>(_curItem, 0, "ui_nodeCamp");
                        _kvi._val = UnityExtensions.ReadOr<int>(_curItem, 1, 1);
                        _rtCost[i][j] = _kvi;
                    }
                }
            }
            // -1 becomes 0 and is then raised to 1, so the default returns slot 1 when there are
            // at least two slots.
            lv = Mathf.Clamp(lv, 1, _rtCost.Length - 1);
            return _rtCost[lv];
        }

        /// <summary>
        /// The default of -1 maps straight to 1 here, and the clamp also keeps any level at 1 or
        /// above.
        /// </summary>
        public KeyValI[] backTown(int lv=-1)
        {
            if (_cost == null || _cost.Length < 0)
            {
                return null;
            }
            if (lv == -1)
            {
                lv = 1;
            }
            if (_rtCost == null)
            {
                _rtCost = new KeyValI[_cost.Length][];
                for (int i = 1; i < _rtCost.Length; i += 1)
                {
                    string[] ls = UnityExtensions.Split2(_cost[i], '\uFFA0');
                    _rtCost[i] = new KeyValI[ls.Length];
                    for (int j = 0; j < ls.Length; j += 1)
                    {
                        string[] _curItem = UnityExtensions.Split2(ls[j], '\uFFCB');
                        var _kvi = new KeyValI();
                        _kvi._key = UnityExtensions.ReadOr<string>(_curItem, 0, "确定要返回城镇吗？");
                        _kvi._val = UnityExtensions.ReadOr<int>(_curItem, 1, 1);
                        _rtCost[i][j] = _kvi;
                    }
                }
            }
            // With 3 slots, levels 0 and 1 both return slot 1, and 7 returns slot 2.
            lv = Mathf.Clamp(lv, 1, _rtCost.Length - 1);
            return _rtCost[lv];
        }
    }
}
