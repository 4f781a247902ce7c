using UnityEngine;

namespace CommonCode
{
    [System.Serializable]
    public class RandRef
    {
        [ObjectRefAttribute]
        public RefGameObject _objType = new RefGameObject();
        /// <summary>
        /// Relative spawn weight against other entries; new entries start at 1.
        /// </summary>
        public int _rate = 1;

        [HideInInspector]
        public int _rateVal = -1;
    }
}
