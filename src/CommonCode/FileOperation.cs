/*
 * Pairs a string key with a typed value: a generic base plus closed, non-generic subclasses for
 * int, float, bool, string, Sprite, Color and Material, each marked serializable.
 */
using System;
using UnityEngine;
namespace CommonCode
{
    [Serializable]
    public class KeyVal<T>
    {
        /// <summary>
        /// Keys are plain strings, and no uniqueness is enforced.
        /// </summary>
        public string _key;
        public T _val;
    }

    [Serializable]
    public class KeyValI:KeyVal<int>
    {

    }

    [Serializable]
    public class KeyValF : KeyVal<float>
    {

    }

    [Serializable]
    public class KeyValBool : KeyVal<bool>
    {

    }

    [Serializable]
    public class KeyValStr : KeyVal<string>
    {

    }
    [Serializable]
    public class KeyValSpr : KeyVal<Sprite>
    {

    }


    [Serializable]
    public class KeyValColor : KeyVal<Color>
    {

    }

    [Serializable]
    public class KeyValMat : KeyVal<Material>
    {

    }
}
