/*
 * Describes one room's tile set, loaded from serialized data, and builds tile names from it. Each
 * getter splits a space-separated entry such as _ground into a resource and a prefix, then picks a
 * side code. It looks up that code's variant count in a lazily built table from _rand and returns
 * the resource with a name of the form prefix_code_number. Parsed _data and the variant table are
 * built on first access and cached for the object's lifetime, so edits made afterwards are not
 * seen.
 */
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using System;

namespace SoulsGame
{
    [Serializable]
    public class Json_RoomGrid
    {
        public string _id = "";
        public string _name = "";
        public string _desc = "";
        public float[] _scaleRotOff;
        public string _ground = "";
        public string _corner = "";
        public string _clif = "";
        public string[] _rand;
        /// <summary>
        /// Key is the first token of each _rand entry, value is its variant count; it is not
        /// serialized, so it starts null and is rebuilt on first use.
        /// </summary>
        [System.NonSerialized]
        Dictionary<string, int> _randNums;

        [Sirenix.OdinInspector.ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 5)]
        public string[] _data;
        /// <summary>
        /// Parsed form of _data, also not serialized and filled on the first read of rRtData.
        /// </summary>
        [System.NonSerialized]
        object[] _rtData;

        public object[] rRtData
        {
            get
            {
                if (_rtData == null)
                {
                    _rtData = UnityExtensions.ParseModTable<EntryKind>(_data);
                }

                return _rtData;
            }
        }

        Dictionary<string, int> rRandNum
        {
            get
            {
                if (_randNums == null)
                {
                    _randNums = new Dictionary<string, int>(64);
                    // Each entry is split on spaces; a later entry with the same first token
                    // overwrites an earlier one.
                    foreach (string s in _rand)
                    {
                        string[] parts = UnityExtensions.SplitTrimmed(s, ' ');
                        // Reads the count from the second token, with 1 passed to ReadOr as the
                        // fallback.
                        _randNums[parts[0]] = UnityExtensions.ReadOr<int>(parts, 1, 1);
                    }
                }

                return _randNums;
            }
        }

        public string rType
        {
            get
            {
                // Looks up the type entry in the parsed table, passing an empty string as the
                // fallback.
                return UnityExtensions.GetModValue<EntryKind>(rRtData, EntryKind.type, "");
            }
        }

        public (string, string) GetGround(int side = 3)
        {
            var f = UnityExtensions.SplitFirst(_ground, ' ');
            string res = f.Item1; string prefix = f.Item2;

            string sideCode;
            // Side 1 maps to "01", 2 to "10" and 3 to "11"; 0, negatives and anything above 3 fall
            // to "00".
            switch (side)
            {
                default: sideCode = "00"; break;
                case 1: sideCode = "01"; break;
                case 2: sideCode = "10"; break;
                case 3: sideCode = "11"; break;
            }

            int num = 0;
            // A code absent from _rand leaves num at 0, so the name ends in _0; a count of 1 stays
            // 1.
            rRandNum.TryGetValue(sideCode, out num);
            if (num > 1)
            {
                // Only counts above 1 are replaced by what ScaleVector returns for 0 and the
                // count; for example, "10 3" in _rand sends 3 here.
                num = UnityExtensions.ScaleVector(0, num);
            }

            string tileName = string.Format("{0}_{1}_{2}", prefix, sideCode, num);

            return (res, tileName);
        }

        /// <summary>
        /// Uses the same side mapping and variant lookup as GetGround, but reads its resource and
        /// prefix from _clif.
        /// </summary>
        public (string, string) GetClif(int side = 3)
        {
            var f = UnityExtensions.SplitFirst(_clif, ' ');
            string res = f.Item1; string prefix = f.Item2;

            string sideCode;
            switch (side)
            {
                default: sideCode = "00"; break;
                case 1: sideCode = "01"; break;
                case 2: sideCode = "10"; break;
                case 3: sideCode = "11"; break;
            }

            int num = 0;
            rRandNum.TryGetValue(sideCode, out num);
            if (num > 1)
            {
                num = UnityExtensions.ScaleVector(0, num);
            }

            string tileName = string.Format("{0}_{1}_{2}", prefix, sideCode, num);

            return (res, tileName);
        }

        public (string, string) GetGroundByMask(int mask = 15)
        {
            var f = UnityExtensions.SplitFirst(_ground, ' ');
            string res = f.Item1; string prefix = f.Item2;

            string sideCode;
            // The code string lists mask bits from lowest to highest, so bit value 1 is the first
            // character and 8 the last; mask 6 gives "0110". Masks outside 0–14 become "1111".
            switch (mask)
            {
                case 0: sideCode = "0000"; break;
                case 1: sideCode = "1000"; break;
                case 2: sideCode = "0100"; break;
                case 4: sideCode = "0010"; break;
                case 8: sideCode = "0001"; break;
                case 3: sideCode = "1100"; break;
                case 6: sideCode = "0110"; break;
                case 12: sideCode = "0011"; break;
                case 9: sideCode = "1001"; break;
                case 5: sideCode = "1010"; break;
                case 10: sideCode = "0101"; break;
                case 7: sideCode = "1110"; break;
                case 14: sideCode = "0111"; break;
                case 13: sideCode = "1011"; break;
                case 11: sideCode = "1101"; break;
                default: sideCode = "1111"; break;
            }

            int num = 0;
            rRandNum.TryGetValue(sideCode, out num);
            if (num > 1)
            {
                num = UnityExtensions.ScaleVector(0, num);
            }

            // Only mask 15 drops the code, giving prefix_number; mask 16 also maps to "1111" but
            // keeps it in the name.
            string tileName = (mask == 15) ? string.Format("{0}_{1}", prefix, num) : string.Format("{0}_{1}_{2}", prefix, sideCode, num);

            return (res, tileName);
        }

        public (string, string) GetCorner(string corner)
        {
            var f = UnityExtensions.SplitFirst(_corner, ' ');
            string res = f.Item1; string prefix = f.Item2;

            int num = 0;
            // The corner string is used directly as both the lookup key and the middle part of the
            // name.
            rRandNum.TryGetValue(corner, out num);

            if (num > 1)
            {
                num = UnityExtensions.ScaleVector(0, num);
            }

            string tileName = string.Format("{0}_{1}_{2}", prefix, corner, num);

            return (res, tileName);
        }
    }
}
