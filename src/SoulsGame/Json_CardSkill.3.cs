/*
 * Lazily parses a card skill's sound, extra and animation strings into arrays and caches them.
 * Each getter parses on a read that finds nothing cached and returns the cached value on later
 * reads.
 */
namespace SoulsGame
{
    using UnityEngine;

    public partial class Json_CardSkill
    {


        public (bool ok, string[] rowNoObj, string[] rowDestroyed, string[] rowCost) sndData
        {
            get
            {
                // Item1 is the parsed flag. It is set even when snd is blank, so a blank snd is
                // never re-read and the three arrays stay as they were.
                if (!_sndData.Item1)
                {
                    var snd = this.snd;
                    if (snd.IsNotWhiteSpace())
                    {
                        // Rows are separated by '%' and each has the form "type:values".
                        var rows = snd.Split('%');
                        for (int i = 0; i < rows.Length; i++)
                        {
                            var row = rows[i];
                            string type = row.ToBefore(':');
                            string valString = row.ToAfter(':');
                            string[] vals;
                            // A '|' marks a format pattern plus a count, expanded from 1 upward:
                            // "hit_{0}|3" gives hit_1, hit_2, hit_3.
                            if (valString.IndexOf('|') != -1) //CardSkillSnd
                            {
                                var range = valString.ToBefore('|');
                                var count = 0;
                                valString.ToAfter('|').TryParseInt(out count);
                                vals = new string[count];
                                for (int j = 1; j <= count; j++)
                                {
                                    vals[j - 1] = string.Format(range, j);
                                }
                            }
                            else //CardSnd
                            {
                                // Without '|', the values are an explicit comma-separated list.
                                vals = valString.Split(',');
                            }

                            // Unrecognised types are ignored, and a repeated type overwrites the
                            // earlier array.
                            switch (type)
                            {
                                case CardSkill_SndType.NoObj:
                                    _sndData.Item2 = vals;
                                    break;
                                case CardSkill_SndType.Destroyed:
                                    _sndData.Item3 = vals;
                                    break;
                                case CardSkill_SndType.Cost:
                                    _sndData.Item4 = vals;
                                    break;
                            }
                        }
                    }

                    _sndData.Item1 = true;
                }

                return _sndData;
            }
        }

        public string[] exDataArray
        {
            get
            {
                // When exData has no text, the cache stays null, so the check repeats on every
                // read and null is returned.
                if (_exData == null && UnityExtensions.HasText(exData))
                {
                    _exData = UnityExtensions.Split2(exData, '^');
                }

                return _exData;
            }
        }

        public string[] rtAniData
        {
            get
            {
                // The same lazy rule as exDataArray, but the animation string is split on a
                // backtick.
                if (_rtAniData == null && UnityExtensions.HasText(ani))
                {
                    _rtAniData = UnityExtensions.Split2(ani, '`');
                }

                return _rtAniData;
            }
        }
    }
}
