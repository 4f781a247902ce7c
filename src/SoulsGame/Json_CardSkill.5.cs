/*
 * Lazily splits and caches the string fields of a card skill record (animation, extra data, cast
 * types), builds its effect tuples, and loads linked skill records on demand. Each cached array is
 * filled by the first getter call and reused afterwards. GetCastFx, GetFirstFx and GetMainFx share
 * the single _fxData cache, so whichever runs first decides which Cache method filled it.
 * DescParamType splits the localized description and hands the pieces to a caller-supplied setter
 * to build the format arguments.
 */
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

            // Only the first argument from GetSkill2Args is used as the key, loaded under
            // "skill_2".
            return UnityExtensions.LoadData<Game_CardSkill>(GetSkill2Args()[0], "skill_2", false);
        }

        public string[] GetRtAniData()
        {
            if (_rtAniData == null && UnityExtensions.HasText(ani))
            {
                // The cache is set only when ani has text, so an empty ani keeps _rtAniData null
                // and this null result is returned on every call.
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

            // Index 1 of CastTypeArray is read, so that array needs at least two entries.
            return UnityExtensions.LoadData<Game_CardSkill>(CastTypeArray()[1], "buff", false);
        }

        public ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> GetCastFx()
        {
            if (_fxData == null)
            {
                // If another fx getter ran first, _fxData holds that method's data and CacheFxData
                // is skipped.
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

        public string DescParamType(int skillIndex, Func<string[], string[][], object[]> descParamSetter)
        {
            string[] arrDesc = UnityExtensions.Split2(UnityExtensions.Localize(desc), 'V');
            // The last segment is passed to ReadOr as the fallback value for skillIndex.
            string fallback = arrDesc[arrDesc.Length - 1];
            string[] p = UnityExtensions.ReadOr(arrDesc, skillIndex, fallback).Split('x');
            ValueTuple<object[], string[][]> ps = GetSkillCmdAndData(skillIndex);

            // Segment 0 serves as the format template, and the setter maps p and the skill's data
            // rows to its arguments.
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


        public ValueTuple<string, string, string, int, int, int, bool, ValueTuple<bool, Color>> GetMainFx()
        {
            if (_fxData == null)
            {
                CacheFxDataMain();
            }

            // Unlike the other fx getters, this one reads entry 1, so _fxData needs at least two
            // entries.
            return _fxData[1];
        }

        public string[] ParseCastTypes()
        {
            if (_castTypeData == null)
            {
                // Unlike the other getters, this one has no text check and caches whatever Split2
                // returns for castType.
                _castTypeData = UnityExtensions.Split2(castType, '\uFF98');
            }

            return _castTypeData;
        }

        public int DataLength()
        {
            // This is always one less than DataCount, so an empty data array gives -1.
            return data.Length - 1;
        }
    }
}
