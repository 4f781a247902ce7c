/*
 * Holds a serializable pair of integer coordinates with equality checks, Manhattan-distance
 * helpers and text output. Equals and GetHashCode fall back to System.ValueType, which compares
 * field values, while the static helpers compare x and y directly; several methods share one body.
 */
namespace CommonCode
{
    //二维向量结构体
    [System.Serializable]
    public struct Vector2I
    {
        public int x;
        public int y;


        public int HashOfBase()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// True only when both coordinates match, so (1,2) and (1,3) give false.
        /// </summary>
        public static bool OpEquality(Vector2I left, Vector2I right)
        {
            return left.x == right.x && left.y == right.y;
        }

        public static bool OpEqualityAlt(Vector2I left, Vector2I right)
        {
            return left.x == right.x && left.y == right.y;
        }

        public static bool OpEqualityTwo(Vector2I left, Vector2I right)
        {
            return left.x == right.x && left.y == right.y;
        }

        public static bool OpInequality(Vector2I left, Vector2I right)
        {
            // The ternary turns y equality into 1 or 0, so this is the negation of OpEquality:
            // (1,2) against (1,3) gives 0 == 0, true.
            return left.x != right.x || (left.y == right.y ? 1 : 0) == 0;
        }

        public int HashOfBaseThree()
        {
            return base.GetHashCode();
        }

        public static bool OpInequalityAlt(Vector2I left, Vector2I right)
        {
            return left.x != right.x || !(left.y == right.y);
        }

        /// <summary>
        /// Calls the Equals override below, which passes to ValueType.Equals.
        /// </summary>
        public bool EqualsBase(object obj)
        {
            return Equals(obj);
        }

        public int ManhattanDistance(Vector2I other)
        {
            // Sums absolute axis differences: (1,2) to (4,0) gives 3 + 2 = 5; Math.Abs throws
            // OverflowException if a difference wraps to int.MinValue.
            return System.Math.Abs(other.x - x) + System.Math.Abs(other.y - y);
        }

        public string SaveText()
        {
            // The format has no placeholders, so x and y are ignored and the fixed text is
            // returned.
            return string.Format("save", x, y);
        }

        public int ManhattanDistanceFour(Vector2I other)
        {
            return System.Math.Abs(other.x - x) + System.Math.Abs(other.y - y);
        }

        public string ToStringStarKill()
        {
            return string.Format("★击杀所有敌人（完成）", x, y);
        }

        public int DistanceToSelf(Vector2I other)
        {
            return System.Math.Abs(other.x - x) + System.Math.Abs(other.y - y);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool EqualsBaseTwo(object obj)
        {
            return Equals(obj);
        }

        public override string ToString()
        {
            // Comma-separated form, e.g. (3,-1) gives "3,-1".
            return string.Format("{0},{1}", x, y);
        }

        public string CollectText()
        {
            return string.Format("collect", x, y);
        }

        public Vector2I(int newX, int newY)
        {
            x = newX;
            y = newY;
        }

        public string EmptyText()
        {
            return string.Format("", x, y);
        }

        public int HashOfBaseFour()
        {
            return base.GetHashCode();
        }

        public int ManhattanDistanceThree(Vector2I other)
        {
            return System.Math.Abs(other.x - x) + System.Math.Abs(other.y - y);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public string ToKey()
        {
            // Underscore form, e.g. (3,-1) gives "3_-1", which keeps the minus sign readable.
            return string.Format("{0}_{1}", x, y);
        }

        public string StopText()
        {
            return string.Format("stop", x, y);
        }

        public int DistanceToOtherTwo(Vector2I other)
        {
            return System.Math.Abs(other.x - x) + System.Math.Abs(other.y - y);
        }

    }
}
