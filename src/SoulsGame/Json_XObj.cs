/*
 * Holds one game object definition as serializable data and turns its raw strings into runtime
 * forms on demand. Per-level strings in _data are parsed once into mod tables cached in _rtData,
 * and GetRtData clamps the requested level to the last entry. The two skill description methods
 * render at most three skills as rich text, always skipping index 0. The _snd string is parsed
 * once into a volume multiplier and per-animation sound variant lists cached in _sndData. Names,
 * descriptions and tag checks read the string fields declared near the end.
 */
using System.Collections;
using System.Collections.Generic;
using System;
namespace SoulsGame
{
    [Serializable]
    public class Json_XObj : IIndexed
    {
        public string _trueName;
        public int _sort;
        public int _weight;
        public int _unique;
        public string _equipType;
        [Sirenix.OdinInspector.ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 5)]
        public string[] _data;
        public string _sndType;
        public string _snd;
        [NonSerialized]
        object[][] _rtData;
        public Json_XObjSkill[] _skills;
        public string _initSkills;
        public string[] _ai;
        public string[] _ai1;
        public string[] _ai2;
        public string _initCardsGrp;
        public string _campSkillDesc;
        public string _campSkillFail;
        public string _campSkillCmd;
        public string[] _cost;
        const string _disableColorStr = "606060";
        [NonSerialized]
        (float rVol, string[][] rData) _sndData;
        public string GetSkListDesc(int lv)
        {
            // Index 0 is never listed, so at least two skills are needed to produce any text.
            if (_skills != null && _skills.Length > 1)
            {
                int cnt = 0;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 1; i < _skills.Length; ++i)
                {
                    var sk = _skills[i];
                    string castType = UnityExtensions.SubstringBefore(sk.castType, ',');
                    // Only the part before the first comma is checked; "cast" and anything
                    // containing "sub" are skipped and do not count toward the limit of three.
                    if (castType != "cast" && !castType.Contains("sub"))
                    {
                        sb.Append(UnityExtensions.ToRichText("◈" + sk.rName + CardDraw.ToRomanNumeral(lv) + "\n", 28));
                        sb.Append(sk.DescFormat(lv));
                        sb.Append("\n\n");
                        cnt++; if (cnt >= 3) { break; }
                    }
                }
                // Drops the blank line appended after the last entry.
                if (sb.Length > 2) { sb.Remove(sb.Length - 2, 2); }
                return sb.ToString();
            }
            return "";
        }
        public object[] GetRtData(int lv = -1)
        {
            if (lv == -1) lv = 0;
            // All levels are parsed on the first call; later calls reuse the cache even if _data
            // changes.
            if (_rtData == null)
            {
                _rtData = new object[_data.Length][];
                for (var i = 0; i < _data.Length; i++)
                {
                    _rtData[i] = UnityExtensions.ParseModTable<ModType>(_data[i]);
                }
            }
            // For example, with three _data entries a request for level 5 returns row 2.
            lv = UnityExtensions.Clamp(lv, 0, rMaxLv);
            return _rtData[lv];
        }
        public string rDesc => UnityExtensions.Localize(_desc);
        public bool rTagMatchHero => _tag.Contains("hero");
        public string GetSkDesc(int lv, System.Collections.Hashtable skillLvs, bool showLocked = false)
        {
            if (_skills != null && _skills.Length > 1)
            {
                int cnt = 0;
                var sb = new System.Text.StringBuilder();
                for (int i = 1; i < _skills.Length; ++i)
                {
                    Json_XObjSkill sk = _skills[i];
                    // A null table or a skill id missing from it gives -1, which is treated as
                    // locked.
                    int curLv = skillLvs == null ? -1 : UnityExtensions.ReadOr<int>(skillLvs, sk.id, -1);
                    if (curLv < 0)
                    {
                        if (!showLocked)
                            continue;

                        // Locked entries are greyed out, show the level 0 description and still
                        // count toward the three shown.
                        var locked = new System.Text.StringBuilder();
                        locked.Append(UnityExtensions.ToRichText("◈" + sk.rName, 28));
                        locked.Append("（未解锁）");
                        locked.Append('\n');
                        locked.Append(sk.DescFormat(0));
                        sb.Append(UnityExtensions.ToRichText(locked.ToString(), _disableColorStr, 0));
                        sb.Append("\n\n");
                        cnt++; if (cnt < 3) continue; else break;
                    }
                    // Unlocked skills show their own level from skillLvs, not a shared level.
                    sb.Append(UnityExtensions.ToRichText("◈" + sk.rName + CardDraw.ToRomanNumeral(curLv) + "\n", 28));
                    sb.Append(sk.DescFormat(curLv));
                    sb.Append("\n\n");
                    cnt++; if (cnt >= 3) break;
                }
                if (sb.Length > 2)
                {
                    sb.Remove(sb.Length - 2, 2);
                }
                return sb.ToString();
            }
            return "";

        }
        public bool rTagMatchMon => _tag.Contains("mon");
        public string rName
        {
            get
            {
                return UnityExtensions.Localize(_name);
            }
        }
        public System.ValueTuple<float, string[][]> rSndData
        {
            get
            {
                // Parses only once; with empty _snd the default tuple is returned, with volume 0
                // and null data.
                if (_sndData.rData == null && UnityExtensions.HasText(_snd))
                {
                    var i = _snd.IndexOf('|');
                    // Text before a '|' is a volume offset; without one the volume is 1.
                    if (i != -1)
                    {
                        if (!(float.TryParse(UnityExtensions.SubstringBefore(_snd, '|'), out var d)))
                        {
                            _sndData.rVol = 1;
                        }
                        else
                        {
                            // The offset is limited to ±0.2, so "0.5|..." gives a volume of 1.2,
                            // and an unparsable prefix gives 1.
                            d = UnityExtensions.Clamp(d, -0.2f, 0.2f);
                            _sndData.rVol = 1.0f + d;
                        }
                    }
                    else _sndData.rVol = 1;
                    // Variant lists are indexed by the integer value of their ActorAnimation. Slots for
                    // events that are not listed stay null.
                    _sndData.rData = new string[UnityExtensions.EnumCount<ActorAnimation>(ActorAnimation.enter)][];

                    var strs = UnityExtensions.SplitTrimmed(i != -1 ? _snd.Substring(i + 1) : _snd, ',');
                    foreach (var str in strs)
                    {
                        // Each comma-separated entry is an event name, a space, then its variants.
                        var n = str.IndexOf(' ');
                        var eventName = str.Substring(0, n);
                        var variantText = str.Substring(n + 1);
                        string[] arr;
                        // "step~3" expands to step1, step2, step3; otherwise variants are a
                        // '/'-separated list.
                        if (variantText.IndexOf('~') != -1)
                        {
                            var first = UnityExtensions.SubstringBefore(variantText, '~');
                            // A count that fails to parse gives 0 and an empty array.
                            int.TryParse(UnityExtensions.SubstringAfter(variantText, '~'), out int cnt);
                            arr = new string[cnt];
                            for (var k = 1; k <= cnt; k++)
                            {
                                arr[k - 1] = $"{first}{k}";
                            }
                        }
                        else
                        {
                            arr = UnityExtensions.SplitTrimmed(variantText, '/');
                        }

                        ActorAnimation x;
                        x = UnityExtensions.ParseEnum<ActorAnimation>(eventName, "");
                        // A repeated event name replaces the earlier list.
                        _sndData.rData[(int)x] = arr;
                    }
                }
                return _sndData;
            }
        }
        public int rMaxLv
        {
            get
            {
                // Highest valid level index, which is zero-based.
                return _data.Length - 1;
            }
        }

        public string _id = "";
        public string _name = "";
        public string _desc = "";
        public string _pfb = "";
        public string _img = "";
        public string _cardImg = "";
        public string _cardBg = "";
        public string _tag = "";
        public float _showSize = 40;
        public float _colSize = 36;

        public Json_XObj() { }

        /// <summary>
        /// Exposes _weight as the index for IIndexed.
        /// </summary>
        public int GetIndex() => _weight;
        /// <summary>
        /// Like the other tag checks, this is a substring test on the whole tag string.
        /// </summary>
        public bool rTagMatchUnit => _tag.Contains("unit");
    }
}
