/*
 * Picks one entry from a weighted list, with each weight counted as at least 1, and with _randOnce
 * set it returns the first pick again on later calls. Cumulative weight totals are built on first
 * use and stored on the entries.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CommonCode {
    [Serializable]
    public class RandRefPack {
        [HideInInspector]
        public string _tag;
        public RandRef[] _refList;
        public bool      _randOnce;
        
        [NonSerialized]
        private int        _totalRandVal = -1;
        [NonSerialized]
        private RefGameObject _chooseOne;

        public RefGameObject GetLoadedComponent()
        {
            if (_refList.Length == 0)
            {
                return null;
            }

            if (_totalRandVal == -1)
            {
                CalcTotalRandVal();
            }

            if (_randOnce && _chooseOne != null)
            {
                return _chooseOne;
            }

            // Rates 3, 0, 2 give cumulative values 3, 4, 6, so randVal is 0 to 5; randVal 3 fails
            // the first entry and picks the second.
            int randVal = Random.Range(0, _totalRandVal);
            
            foreach (RandRef randRef in _refList)
            {
                if (randVal < randRef._rateVal)
                {
                    _chooseOne = randRef._objType;
                    return randRef._objType;
                }
            }

            return null;
        }

        private void CalcTotalRandVal()
        {
            _totalRandVal = 0;
            foreach (RandRef randRef in _refList)
            {
                // A zero or negative rate still adds 1, so every entry can be picked.
                _totalRandVal += Mathf.Max(randRef._rate, 1);
                randRef._rateVal = _totalRandVal;
            }
        }

        public T GetLoadedComponent<T>() where T : Component
        {
            return GetLoadedComponent().loaded.GetComponent<T>();
        }
    }
}
