/*
 * Holds one skill's configuration as serializable string fields and turns them into parsed runtime
 * values on first access. Each parsed result is cached in a [NonSerialized] field, so the raw
 * strings are read once per instance and later changes to them are not seen. Sounds, five effect
 * slots, animation, camera-shake and extra tokens are parsed by property getters. Per-level values
 * (data, objMod, buffs) come from the Get methods, which treat -1 as level 0 and clamp any other
 * level into the configured range. DescFormat pairs the localized description template with one
 * level's arguments.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    /// <summary>
    /// Json_XObjSkill格式
    /// </summary>
    [Serializable]
    public class Json_XObjSkill
    {
        public string id;

        /// <summary>
        ///  name
        /// </summary>
        public string name;

        /// <summary>
        /// 描述
        /// </summary>
        public string desc;

        public string tag;
        
        /// <summary>
        /// Parsed into slot 1 of _fxData; fx, fxHit, fxKeep and fxEnd fill slots 0, 2, 3 and 4.
        /// </summary>
        public string fxCast;    


        /// <summary>
        /// 特效路径
        /// </summary>
        public string fx;
        
        public string fxHit;
        
        /// <summary>
        /// 持续
        /// </summary>
        public string fxKeep;
        
        public string fxEnd;

        /// <summary>
        /// 音效
        /// </summary>
        public string snd;

        /// <summary>
        /// 数值
        /// </summary>
        public string[] data;

        /// <summary>
        /// Read by rExData, which caches the pieces SplitTrimmed yields on spaces.
        /// </summary>
        public string exData;

        /// <summary>
        /// Read by rAniData, split on spaces and cached the same way.
        /// </summary>
        public string ani;

        /// <summary>
        /// 相机震动的序列集数
        /// </summary>
        public string camShake;

        /// <summary>
        /// 运行时用的数据
        /// </summary>
        [NonSerialized]
        private object[][] _rtData;

        /// <summary>
        /// 对象修改器
        /// </summary>
        public string[] objMod;

        /// <summary>
        /// 运行时用的数据
        /// </summary>
        [NonSerialized]
        private Json_XObjMod[][] _rtObjMod;

        /// <summary>
        /// Buff对象
        /// </summary>
        public string[] buffs;

        /// <summary>
        /// 运行时用的数据
        /// </summary>
        [NonSerialized]
        private string[][] _rtBuffs;

        /// <summary>
        /// 运行时用的数据
        /// </summary>
        [NonSerialized]
        private string[] _rtExData;

        /// <summary>
        /// 运行时用的数据
        /// </summary>
        [NonSerialized]
        private string[] _rtAniData;

        /// <summary>
        /// 运行时用的数据
        /// </summary>
        [NonSerialized]
        private string[] _rtCamShakeData;

        /// <summary>
        /// Defaults to "cast" when the serialized data does not set it.
        /// </summary>
        public string castType = "cast";

        /// <summary>
        /// Five slots filled together by _Fx_process, in the order fx, fxCast, fxHit, fxKeep,
        /// fxEnd; a slot whose string has no text keeps default values (null strings, zeros, false,
        /// default Color).
        /// </summary>
        [NonSerialized]
        private (string fx, string s1, string s2, int subFrame, int subBgFrame, int fxZ, bool finishAddFxKeep, bool mark, Color color
            )[] _fxData
            = null;

        /// <summary>
        /// 音效相关
        /// </summary>
        [NonSerialized] private (bool load, string[] cast, string[] hit, string[] miss) _sndData;

        /// <summary>
        /// 音效相关
        /// </summary>
        /// <returns>
        /// 施法
        /// 命中
        /// 幸免
        /// </returns>
        public (bool, string[], string[], string[]) rSndData
        {
            get
            {
                // load is set even when snd has no text, so parsing runs at most once and an empty
                // config yields null arrays.
                if (!_sndData.load)
                {
                    if (UnityExtensions.HasText(snd))
                    {
                        foreach (string d in UnityExtensions.SplitTrimmed(snd, ','))
                        {
                            // The key is the text before the space and the variant list is the
                            // text after it; for example "cast atk~3" gives key "cast" and variant
                            // text "atk~3".
                            string key = UnityExtensions.SubstringBefore(d, ' ');
                            string[] val;
                            string variantText = UnityExtensions.SubstringAfter(d, ' ');
                            // A '~' means a numbered range: "atk~3" becomes {"atk1", "atk2",
                            // "atk3"}, counting from 1 up to the number after '~'.
                            if (variantText.IndexOf('~') != -1)
                            {
                                var st = UnityExtensions.SubstringBefore(variantText, '~');
                                // If the count does not parse, size stays 0 and the entry becomes
                                // an empty array.
                                int.TryParse(UnityExtensions.SubstringAfter(variantText, '~'), out int size);
                                val = new string[size];
                                for (int i = 1; i <= size; i++)
                                {
                                    val[i - 1] = $"{st}{i}";
                                }
                            }
                            else
                            {
                                // Without '~' the variants are listed explicitly, separated by
                                // '/'.
                                val = UnityExtensions.SubstringAfter(d, ' ').Split('/');
                            }

                            // Keys other than cast, hit and miss are ignored; a repeated key
                            // overwrites the earlier entry.
                            switch (key)
                            {
                                case "cast":
                                    _sndData.cast = val;
                                    break;
                                case "hit":
                                    _sndData.hit = val;
                                    break;
                                case "miss":
                                    _sndData.miss = val;
                                    break;
                            }
                        }
                    }

                    _sndData.load = true;
                }

                // The tuple is a value type and is returned as a copy, but the string arrays
                // inside it are the cached instances.
                return _sndData;
            }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public string rDesc => UnityExtensions.Localize(desc);

        /// <summary>
        /// 名字
        /// </summary>
        public string rName => UnityExtensions.Localize(name);
        
        public (string fx, string s1, string s2, int subFrame, int subBgFrame, int fxZ, bool finishAddFxKeep, bool mark,
            Color color)
            rFxCast
        {
            get
            {
                // The first read of any of the five effect properties parses all of them, so each
                // config string is parsed at most once.
                if (_fxData == null)
                {
                    _Fx_process();
                }

                return _fxData[1];
            }
        }

        public (string fx, string s1, string s2, int subFrame, int subBgFrame, int fxZ, bool finishAddFxKeep, bool mark,
            Color color)
            rFxHit
        {
            get
            {
                if (_fxData == null)
                {
                    _Fx_process();
                }

                return _fxData[2];
            }
        }

        public (string fx, string s1, string s2, int subFrame, int subBgFrame, int fxZ, bool finishAddFxKeep, bool mark,
            Color color)
            rFxKeep
        {
            get
            {
                if (_fxData == null)
                {
                    _Fx_process();
                }

                return _fxData[3];
            }
        }

        public (string fx, string s1, string s2, int subFrame, int subBgFrame, int fxZ, bool finishAddFxKeep, bool mark,
            Color color)
            rFxEnd
        {
            get
            {
                if (_fxData == null)
                {
                    _Fx_process();
                }

                return _fxData[4];
            }
        }

        public (string fx, string s1, string s2, int subFrame, int subBgFrame, int fxZ, bool finishAddFxKeep, bool mark,
            Color color)
            rFx
        {
            get
            {
                if (_fxData == null)
                {
                    _Fx_process();
                }

                return _fxData[0];
            }
        }

        /// <summary>
        /// Builds all five slots at once; the rFx* getters only index into the resulting array.
        /// </summary>
        private void _Fx_process()
        {
            _fxData = new (string fx, string s1, string s2, int subFrame, int subBgFrame, int fxZ, bool
                finishAddFxKeep, bool mark, Color color)[5];
            if (UnityExtensions.HasText(fx))
            {
                _fxData[0] = CardDraw.ParseFxConfig(fx);
            }

            if (UnityExtensions.HasText(fxCast))
            {
                _fxData[1] = CardDraw.ParseFxConfig(fxCast);
            }

            if (UnityExtensions.HasText(fxHit))
            {
                _fxData[2] = CardDraw.ParseFxConfig(fxHit);
            }

            if (UnityExtensions.HasText(fxKeep))
            {
                _fxData[3] = CardDraw.ParseFxConfig(fxKeep);
            }

            if (UnityExtensions.HasText(fxEnd))
            {
                _fxData[4] = CardDraw.ParseFxConfig(fxEnd);
            }
        }

        /// <summary>
        /// 驱动动画序列集
        /// </summary>
        public string[] rAniData
        {
            get
            {
                // The null check makes this a one-time parse; when ani has no text the result
                // stays null on every read.
                if (_rtAniData == null && UnityExtensions.HasText(ani))
                {
                    _rtAniData = UnityExtensions.SplitTrimmed(ani, ' ');
                }

                return _rtAniData;
            }
        }

        /// <summary>
        /// 震动序列集
        /// </summary>
        public string[] rCamShakeData
        {
            get
            {
                if (_rtCamShakeData == null && UnityExtensions.HasText(camShake))
                {
                    _rtCamShakeData = UnityExtensions.SplitTrimmed(camShake, ' ');
                }

                return _rtCamShakeData;
            }
        }

        /// <summary>
        /// 数据
        /// </summary>
        public object[] GetData(int lv = -1)
        {
            // Returns null when there are no levels, before any cache is built.
            if (data == null || data.Length < 1)
            {
                return null;
            }

            if (lv == -1)
            {
                lv = 0;
            }

            // The first call parses every level, not only the requested one, and keeps the results
            // for all later calls.
            if (_rtData == null)
            {
                _rtData = new object[data.Length][];
                for (int i = 0; i < data.Length; i++)
                {
                    _rtData[i] = UnityExtensions.ParseModTable<SkillParam2>(data[i]);
                }
            }

            // Keeps the index in range: with three entries, lv 5 returns entry 2, and a negative
            // lv other than -1 returns entry 0.
            lv = UnityExtensions.Clamp(lv, 0, data.Length - 1);
            return _rtData[lv];
        }

        public string[] rExData
        {
            get
            {
                // Same one-time parse rule as rAniData.
                if (_rtExData == null && UnityExtensions.HasText(exData))
                {
                    _rtExData = UnityExtensions.SplitTrimmed(exData, ' ');
                }

                return _rtExData;
            }
        }

        /// <summary>
        /// 修改器
        /// </summary>
        public Json_XObjMod[] GetObjMod(int lv = -1)
        {
            if (objMod == null || objMod.Length < 1)
            {
                return null;
            }

            if (lv == -1)
            {
                lv = 0;
            }

            // Every level string is converted in one pass on first use, always with 0 as the
            // second argument.
            if (_rtObjMod == null)
            {
                _rtObjMod = new Json_XObjMod[objMod.Length][];
                for (int i = 0; i < objMod.Length; i++)
                {
                    _rtObjMod[i] = ModApplier.toXObjMods(objMod[i], 0);
                }
            }

            // Clamped like GetData, so an out-of-range level yields the nearest defined level's
            // modifiers.
            lv = UnityExtensions.Clamp(lv, 0, objMod.Length - 1);
            return _rtObjMod[lv];
        }

        /// <summary>
        /// Buff
        /// </summary>
        public string[] GetBuffs(int lv = -1)
        {
            if (buffs == null || buffs.Length < 1)
            {
                return null;
            }

            if (lv == -1)
            {
                lv = 0;
            }

            if (_rtBuffs == null)
            {
                // Each level string is split on commas into the buff entries for that level.
                _rtBuffs = new string[buffs.Length][];
                for (int i = 0; i < buffs.Length; i++)
                {
                    _rtBuffs[i] = UnityExtensions.SplitTrimmed(buffs[i], ',');
                }
            }

            lv = UnityExtensions.Clamp(lv, 0, buffs.Length - 1);
            return _rtBuffs[lv];
        }

        /// <summary>
        /// The highest index among the three per-level arrays; for lengths 3, 1 and 2 it is 2.
        /// </summary>
        public int rMaxLv => UnityExtensions.Max(UnityExtensions.Max(data.Length - 1, objMod.Length - 1), buffs.Length - 1);

        public string DescFormat(int lv)
        {
            // After splitting on '#', s[0] is the format template and s[lv + 1] holds that level's
            // arguments, so level 0 reads the second piece.
            var s = UnityExtensions.SplitTrimmed(rDesc, '#');
            // A level with no piece uses "none"; otherwise the piece is split on spaces into the
            // arguments passed with the template.
            var temp = UnityExtensions.ReadOr<string>(s, lv + 1, "none").Split(' ');
            return UnityExtensions.FormatWith<string>(s[0], temp);
        }
    }
}
