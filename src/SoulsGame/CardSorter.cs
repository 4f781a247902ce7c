using System;

namespace SoulsGame
{
    /// <summary>
    /// Orders object configs by their _sort value, created once and cached.
    /// </summary>
    public sealed class CardSorter
    {
        public static readonly CardSorter Instance = new CardSorter();
        public static Comparison<Json_XObj> SortComparison;

        internal int CompareBySort(Json_XObj a, Json_XObj b)
        {
            return a._sort.CompareTo(b._sort);
        }
    }
}
