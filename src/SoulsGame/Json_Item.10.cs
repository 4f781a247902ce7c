/*
 * Adds small query helpers to the item: whether a use command is set, its weight, a cost summed
 * through item lookups, a localized effect text built from '#'-separated sections, and whether it
 * has more than one object mod.
 */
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

            // With no cost list the cost is 1; otherwise each entry adds the found item's
            // GetCostTotal2(1) times its _val, unknown keys add nothing, and an empty list gives
            // 0.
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
                    cstVal += Json_Itemp.GetCostTotal2(1) * kv._val;
                }
            }

            return cstVal;
        }

        public string rEffect(int index)
        {
            var ea = UnityExtensions.Split2(UnityExtensions.Localize(this._relicDesc), '#');
            // Section index+1, read with "none" as the fallback given to ReadOr, is split on
            // spaces into the arguments that fill the template in section 0.
            var eb = UnityExtensions.ReadOr<string>(ea, index + 1, "none").Split(' ');

            return UnityExtensions.FormatWith<string>(ea[0], eb);
        }

        public bool isObjMore()
        {
            return _objMod != null && _objMod.Length > 1;
        }
    }
}
