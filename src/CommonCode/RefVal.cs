/*
 * Wraps a value so every holder of the wrapper sees updates.
 */
using UnityEngine;

namespace CommonCode {
    [System.Serializable]
    public class RefVal<T> {
        public T _val;
        public RefVal(T val) { _val = val; }
        /// <summary>
        /// Throws NullReferenceException when _val is null.
        /// </summary>
        public override string ToString() { return _val.ToString(); }
    }
}
