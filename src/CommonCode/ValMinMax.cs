/*
 * Serializable float range that can return random int or float samples between its bounds and its
 * width.
 */
using UnityEngine;


namespace CommonCode
{
    [System.Serializable]
    public class ValMinMax
    {
        public float _min;
        public float _max = 1f;


        public ValMinMax(float min, float max)
        {
            _min = min;
            _max = max;
        }


        /// <summary>
        /// Bounds are rounded, and 1 is added because the int Random.Range excludes its max: 0.4 to
        /// 2.6 gives 0 to 3.
        /// </summary>
        public int RandValI { get { return Random.Range(Mathf.RoundToInt(_min), Mathf.RoundToInt(_max)+1); } }
        public float RandVal { get { return Random.Range(_min, _max); } }

        public float Dis { get { return ((_max - _min)); } }
    }
}
