using System;
using UnityEngine;

namespace SoulsGame
{
    public partial class Json_CardSkill
    {
        public Game_CardSkill GetSkill2()
        {
            if (UnityExtensions.IsEmpty(GetDataString_2()))
            {
                return null;
            }

            return UnityExtensions.LoadData<Game_CardSkill>(GetSkill2Args()[0], "skill_2", false);
        }

        public string[] GetRtAniData()
        {
            if (_rtAniData == null && UnityExtensions.HasText(ani))
            {
                _rtAniData = UnityExtensions.Split2(ani, '\uFF84');
            }

            return _rtAniData;
        }

        public Game_CardSkill GetBuffAfterOnce()
        {
            if (UnityExtensions.IsEmpty(GetDataString_4()))
            {
                return null;
            }

            return UnityExtensions.LoadData<Game_CardSkill>(CastTypeArray()[1], "buff", false);
        }

        public ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> GetCastFx()
        {
            // _fxData is shared with GetFirstFx and GetMainFx. Whichever of them runs first fills
            // it, and the others then read it unchanged.
            if (_fxData == null)
            {
                CacheFxData();
            }

            return _fxData[0];
        }

        public int DataCount()
        {
            return data.Length;
        }

        public ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> GetFirstFx()
        {
            if (_fxData == null)
            {
                CacheFxDataFirst();
            }

            return _fxData[0];
        }

        /// <summary>
        /// The localized text is split on 'V'. Part 0 is the format template, and the part at
        /// skillIndex, or the last part if that is missing, supplies 'x'-separated values.
        /// </summary>
        public string DescParamType(int skillIndex, Func<string[], string[][], object[]> descParamSetter)
        {
            string[] arrDesc = UnityExtensions.Split2(UnityExtensions.Localize(desc), 'V');
            string fallback = arrDesc[arrDesc.Length - 1];
            string[] p = UnityExtensions.ReadOr(arrDesc, skillIndex, fallback).Split('x');
            ValueTuple<object[], string[][]> ps = GetSkillCmdAndData(skillIndex);

            return UnityExtensions.FormatWith(arrDesc[0], descParamSetter(p, ps.Item2));
        }

        public string[] GetExData()
        {
            if (_exData == null && UnityExtensions.HasText(exData))
            {
                _exData = UnityExtensions.Split2(exData, 'B');
            }

            return _exData;
        }

        /// <summary>
        /// Every data entry is parsed and cached on the first call. The part before the first '|'
        /// is the command list, and each later '|' part is one ','-split argument group. An index
        /// of -1 means the first entry. Other out-of-range indexes are clamped, so index 7 with
        /// three entries returns entry 2.
        /// </summary>
        public ValueTuple<object[], string[][]> GetCmdAndData(int index = -1)
        {
            if (data == null || data.Length < 1)
            {
                // This empty result is not cached, so the check repeats on each call.
                return new ValueTuple<object[], string[][]>(null, null);
            }

            if (index == -1)
            {
                index = 0;
            }

            if (_cmds == null)
            {
                _cmds = new ValueTuple<object[], string[][]>[data.Length];
                for (int i = 0; i < data.Length; i++)
                {
                    string[] arrCmds = UnityExtensions.Split2(data[i], '|');
                    // An entry without '|' yields an empty argument array.
                    string[][] arrArgs = new string[arrCmds.Length - 1][];
                    for (int j = 1; j < arrCmds.Length; j++)
                    {
                        arrArgs[j - 1] = UnityExtensions.Split2(arrCmds[j], ',');
                    }

                    _cmds[i] = new ValueTuple<object[], string[][]>(UnityExtensions.ParseObjects<SkillParam>(arrCmds[0]), arrArgs);
                }
            }

            index = UnityExtensions.Clamp(index, 0, data.Length - 1);

            return _cmds[index];
        }

        public ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> GetMainFx()
        {
            if (_fxData == null)
            {
                CacheFxDataMain();
            }

            return _fxData[1];
        }

        public string[] ParseCastTypes()
        {
            if (_castTypeData == null)
            {
                _castTypeData = UnityExtensions.Split2(castType, '\uFF98');
            }

            return _castTypeData;
        }

        /// <summary>
        /// This is the last valid index, one less than DataCount.
        /// </summary>
        public int DataLength()
        {
            return data.Length - 1;
        }
    }
}
