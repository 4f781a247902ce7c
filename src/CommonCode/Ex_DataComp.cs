/*
 * Hands out entries of a serialized pair array by index as a string, a component, a float or an
 * int, with a caller-given default as the fallback. Each overload looks the pair up through
 * UnityExtensions.ReadOr with null as its fallback, so a null pair means the default is returned.
 */
using UnityEngine;

namespace CommonCode
{
    public class Ex_DataComp : MonoBehaviour
    {
        [SerializeField] private Ex_DataComp_pair[] _data;

        public string getData(int index, string defaultValue = "")
        {
            var inPair = UnityExtensions.ReadOr(_data, index, (Ex_DataComp_pair)null);
            return inPair != null
                ? inPair._dataStr
                : defaultValue;
        }

        public T getData<T>(int index, T defaultValue) where T : Component
        {
            var inPair = UnityExtensions.ReadOr(_data, index, (Ex_DataComp_pair)null);
            // If the pair exists but its component is not a T, the as cast yields null rather than
            // defaultValue.
            return inPair != null
                ? inPair._comp as T
                : defaultValue;
        }

        public float getData(int index,
            float defaultValue)
        {
            var inPair = UnityExtensions.ReadOr(_data, index, (Ex_DataComp_pair)null);
            // Text that fails to parse, such as "abc", also yields defaultValue; parsing uses the
            // current culture.
            return inPair != null &&
                   float.TryParse(inPair._dataStr, out float realData)
                ? realData
                : defaultValue;
        }

        public int getData(int index,
            int defaultValue)
        {
            var inPair = UnityExtensions.ReadOr(_data, index, (Ex_DataComp_pair)null);
            return inPair != null &&
                   int.TryParse(inPair._dataStr, out int realData)
                ? realData
                : defaultValue;
        }
    }
}
