using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using JsonFx.Json;
using Sirenix.OdinInspector;
using System.Linq;
using DG.Tweening;

namespace SoulsGame
{
    public partial class Json_Item : IIndexed
    {
        public string rDesc(int index,
            Json_XObjMod[] objPlus,
            Json_XObjMod[] cardRefObjPlus,
            bool isRelic = false, string ignoreSkillName = "", string forceName = null)
        {
            StringBuilder st = new StringBuilder();

            if (isRelic)
            {
                // forceName takes precedence over ignoreSkillName. Without either, the name is
                // wrapped in dashes.
                if (UnityExtensions.HasText(forceName))
                {
                    string str = UnityExtensions.LookupText("★" + forceName, 28);
                    st.Append(str).Append('\n');
                }
                else if (UnityExtensions.HasText(ignoreSkillName))
                {
                    string str = UnityExtensions.LookupText("★" + rName + " " + ignoreSkillName, 28);
                    st.Append(str).Append('\n');
                }
                else
                {
                    string str = UnityExtensions.LookupText("-" + rName + "-", 28);
                    st.Append(str).Append('\n');
                }
            }

            // Entries are shown in this order: the item's own mods, then objPlus, then
            // cardRefObjPlus. Null extras are skipped.
            List<Json_XObjMod> objModData = new List<Json_XObjMod>(6);
            Json_XObjMod[] objMods = this.GetObjMods2(index);
            objModData.AddRange(objMods);
            if (objPlus != null)
            {
                objModData.AddRange(objPlus);
            }
            if (cardRefObjPlus != null)
            {
                objModData.AddRange(cardRefObjPlus);
            }

            // Entries are separated rather than terminated: relic text starts a new line before
            // every third entry and other items before every second, with three spaces between
            // entries on the same line.
            int __i = 0;
            foreach (var obj in objModData)
            {
                if (__i > 0)
                {
                    if (isRelic)
                    {
                        if (__i % 3 == 0)
                        {
                            st.Append('\n');
                        }
                        else
                        {
                            st.Append("   ");
                        }
                    }
                    else if (__i % 2 == 0)
                    {
                        st.Append('\n');
                    }
                    else
                    {
                        st.Append("   ");
                    }
                }

                st.Append(CardDraw.Desc(obj._modType));
                var isRate = obj._isRateVal;
                // These mod types always print as percentages, whatever _isRateVal says.
                switch (obj._modType)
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
                    case ModType.thorns:
                    case ModType.hate:
                    case ModType.fatalPower:
                        isRate = true;
                        break;
                }

                // The aimError sign is flipped for display, so a stored 2 shows as "-2".
                var val = obj._modType == ModType.aimError ? -obj._opVal : obj._opVal;

                if (!isRate)
                {
                    // Zero matches the first format section and prints as "+0". The percent form
                    // scales, so 0.25 prints as "+25%".
                    st.Append(String.Format("{0:+0;-0}", val));
                }
                else
                {
                    st.Append(String.Format("{0:+0%;-0%}", val));
                }

                __i++;
            }
            return st.ToString();
        }

        public bool isActive()
        {
            return UnityExtensions.HasText(_useCmd);
        }

        public int rWeight()
        {
            return this._weight;
        }

        public int rCostMan(int index = 0)
        {
            var cst = this.GetCostsFromOne(index);

            // No cost list gives 1, but an empty list gives 0.
            if (cst == null)
            {
                return 1;
            }

            Int32 cstVal = 0;

            foreach (var kv in cst)
            {
                var Json_Itemp = Cfg_Item.LoadSharedInstance().FindItemByKey(kv._key);

                if (Json_Itemp != null)
                {
                    // The cost is the ingredient's unit cost times its quantity, so 2 of an
                    // ingredient costing 5 add 10. Unknown keys add nothing.
                    cstVal += Json_Itemp.GetCostTotal2(1) * kv._val;
                }
            }

            return cstVal;
        }

        public string rEffect(int index)
        {
            var ea = UnityExtensions.Split2(UnityExtensions.Localize(this._relicDesc), '#');
            // Segment 0 is the template and segment index+1 holds its space-separated arguments.
            // If that segment is absent, the argument is "none".
            var eb = UnityExtensions.ReadOr<string>(ea, index + 1, "none").Split(' ');

            return UnityExtensions.FormatWith<string>(ea[0], eb);
        }

        public bool isObjMore()
        {
            return _objMod != null && _objMod.Length > 1;
        }
    }
}
