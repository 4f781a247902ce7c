/*
 * Holds save data as one serializable map from string keys to arbitrary objects.
 */
using System;
using System.Collections.Generic;

namespace CommonCode
{
    [Serializable]
    public class SaveDataBase
    {
        public Dictionary<string, object> _data;
    }
}
