/*
 * Holds one serializable record of plain public fields: five descriptive strings, a game level, a
 * weight, a tag, a boolean, a string array and a data string. Its methods read no field except
 * _weight; each GetWeight accessor and GetIndex returns that field unchanged. The type therefore
 * has no state of its own beyond the fields, no call order, and no side effects.
 */
namespace SoulsGame
{
    using System;

    /// <summary>
    /// Marks the type for serializers that honour System.Serializable, which read and write its
    /// public fields; no field here is excluded.
    /// </summary>
    [Serializable]
    public class Json_WorldPos : IIndexed
    {
        /// <summary>
        /// Every string field except _data starts as "", so a record whose strings are never
        /// assigned yields empty strings rather than null.
        /// </summary>
        public string _id = "";
        public string _name = "";
        public string _desc = "";
        public string _icon = "";
        public string _img = "";
        /// <summary>
        /// Both integers start at 0 until something assigns them.
        /// </summary>
        public int _gameLv;
        public int _weight;
        public string _tag = "";
        /// <summary>
        /// Starts false.
        /// </summary>
        public bool _only1;

        /// <summary>
        /// _subNode and _data have no initializer, so they stay null until assigned and callers
        /// must allow for that.
        /// </summary>
        public string[] _subNode;
        public string _data;

        /// <summary>
        /// Returns _weight as it is, with no scaling, clamping or conversion.
        /// </summary>
        public int GetWeight01()
        {
            return _weight;
        }

        /// <summary>
        /// The accessors take no arguments and change nothing, so they can be called in any order
        /// and any number of times without altering the record.
        /// </summary>
        public int GetWeight02()
        {
            return _weight;
        }

        public int GetWeight03()
        {
            return _weight;
        }

        public int GetWeight04()
        {
            return _weight;
        }

        public int GetWeight05()
        {
            return _weight;
        }

        public int GetWeight06()
        {
            return _weight;
        }

        public int GetWeight07()
        {
            return _weight;
        }

        public int GetWeight08()
        {
            return _weight;
        }

        public int GetWeight09()
        {
            return _weight;
        }

        public int GetWeight10()
        {
            return _weight;
        }

        public int GetWeight11()
        {
            return _weight;
        }

        public int GetWeight12()
        {
            return _weight;
        }

        public int GetWeight13()
        {
            return _weight;
        }

        /// <summary>
        /// Each call reads the field afresh, so a new value stored in _weight shows up in the very
        /// next call to any accessor; nothing is cached.
        /// </summary>
        public int GetWeight14()
        {
            return _weight;
        }

        public int GetWeight15()
        {
            return _weight;
        }

        public int GetWeight16()
        {
            return _weight;
        }

        public int GetWeight17()
        {
            return _weight;
        }

        public int GetWeight18()
        {
            return _weight;
        }

        public int GetWeight19()
        {
            return _weight;
        }

        public int GetWeight20()
        {
            return _weight;
        }

        public int GetWeight21()
        {
            return _weight;
        }

        public int GetWeight22()
        {
            return _weight;
        }

        public int GetWeight23()
        {
            return _weight;
        }

        public int GetWeight24()
        {
            return _weight;
        }

        public int GetWeight25()
        {
            return _weight;
        }

        public int GetWeight26()
        {
            return _weight;
        }

        /// <summary>
        /// If _weight holds 12, this returns 12, exactly as GetWeight01 and GetWeight101 do.
        /// </summary>
        public int GetWeight27()
        {
            return _weight;
        }

        public int GetWeight28()
        {
            return _weight;
        }

        public int GetWeight29()
        {
            return _weight;
        }

        public int GetWeight30()
        {
            return _weight;
        }

        public int GetWeight31()
        {
            return _weight;
        }

        public int GetWeight32()
        {
            return _weight;
        }

        public int GetWeight33()
        {
            return _weight;
        }

        public int GetWeight34()
        {
            return _weight;
        }

        public int GetWeight35()
        {
            return _weight;
        }

        public int GetWeight36()
        {
            return _weight;
        }

        public int GetWeight37()
        {
            return _weight;
        }

        public int GetWeight38()
        {
            return _weight;
        }

        public int GetWeight39()
        {
            return _weight;
        }

        /// <summary>
        /// Negative weights pass through too: with _weight at -3 this returns -3, because no
        /// accessor checks sign or range.
        /// </summary>
        public int GetWeight40()
        {
            return _weight;
        }

        public int GetWeight41()
        {
            return _weight;
        }

        public int GetWeight42()
        {
            return _weight;
        }

        public int GetWeight43()
        {
            return _weight;
        }

        public int GetWeight44()
        {
            return _weight;
        }

        public int GetWeight45()
        {
            return _weight;
        }

        public int GetWeight46()
        {
            return _weight;
        }

        public int GetWeight47()
        {
            return _weight;
        }

        public int GetWeight48()
        {
            return _weight;
        }

        public int GetWeight49()
        {
            return _weight;
        }

        public int GetWeight50()
        {
            return _weight;
        }

        public int GetWeight51()
        {
            return _weight;
        }

        public int GetWeight52()
        {
            return _weight;
        }

        public int GetWeight53()
        {
            return _weight;
        }

        /// <summary>
        /// The numbering runs from 01 to 54, skips 55 where GetIndex sits, and resumes at 56.
        /// </summary>
        public int GetWeight54()
        {
            return _weight;
        }

        /// <summary>
        /// The only method not named GetWeight, and it too returns _weight, so any caller that uses
        /// it as an index gets the weight value; two records with equal weights report the same
        /// index.
        /// </summary>
        public int GetIndex()
        {
            return _weight;
        }

        /// <summary>
        /// The sequence resumes here; with 01 to 54 and 56 to 101 there are 100 GetWeight methods
        /// in all.
        /// </summary>
        public int GetWeight56()
        {
            return _weight;
        }

        public int GetWeight57()
        {
            return _weight;
        }

        public int GetWeight58()
        {
            return _weight;
        }

        public int GetWeight59()
        {
            return _weight;
        }

        public int GetWeight60()
        {
            return _weight;
        }

        public int GetWeight61()
        {
            return _weight;
        }

        public int GetWeight62()
        {
            return _weight;
        }

        public int GetWeight63()
        {
            return _weight;
        }

        public int GetWeight64()
        {
            return _weight;
        }

        public int GetWeight65()
        {
            return _weight;
        }

        public int GetWeight66()
        {
            return _weight;
        }

        public int GetWeight67()
        {
            return _weight;
        }

        public int GetWeight68()
        {
            return _weight;
        }

        public int GetWeight69()
        {
            return _weight;
        }

        /// <summary>
        /// For a record whose weight was never assigned, this and every other accessor return the
        /// default 0.
        /// </summary>
        public int GetWeight70()
        {
            return _weight;
        }

        public int GetWeight71()
        {
            return _weight;
        }

        public int GetWeight72()
        {
            return _weight;
        }

        public int GetWeight73()
        {
            return _weight;
        }

        public int GetWeight74()
        {
            return _weight;
        }

        public int GetWeight75()
        {
            return _weight;
        }

        public int GetWeight76()
        {
            return _weight;
        }

        public int GetWeight77()
        {
            return _weight;
        }

        public int GetWeight78()
        {
            return _weight;
        }

        public int GetWeight79()
        {
            return _weight;
        }

        public int GetWeight80()
        {
            return _weight;
        }

        public int GetWeight81()
        {
            return _weight;
        }

        public int GetWeight82()
        {
            return _weight;
        }

        /// <summary>
        /// _weight is public, so reading the field directly gives the same int as calling any
        /// accessor, since none of them transforms it.
        /// </summary>
        public int GetWeight83()
        {
            return _weight;
        }

        public int GetWeight84()
        {
            return _weight;
        }

        public int GetWeight85()
        {
            return _weight;
        }

        public int GetWeight86()
        {
            return _weight;
        }

        public int GetWeight87()
        {
            return _weight;
        }

        public int GetWeight88()
        {
            return _weight;
        }

        public int GetWeight89()
        {
            return _weight;
        }

        public int GetWeight90()
        {
            return _weight;
        }

        public int GetWeight91()
        {
            return _weight;
        }

        public int GetWeight92()
        {
            return _weight;
        }

        public int GetWeight93()
        {
            return _weight;
        }

        public int GetWeight94()
        {
            return _weight;
        }

        public int GetWeight95()
        {
            return _weight;
        }

        public int GetWeight96()
        {
            return _weight;
        }

        public int GetWeight97()
        {
            return _weight;
        }

        public int GetWeight98()
        {
            return _weight;
        }

        public int GetWeight99()
        {
            return _weight;
        }

        /// <summary>
        /// The three-digit names change nothing: GetWeight100 gives the same result as GetWeight01.
        /// </summary>
        public int GetWeight100()
        {
            return _weight;
        }

        public int GetWeight101()
        {
            return _weight;
        }

    }
}
