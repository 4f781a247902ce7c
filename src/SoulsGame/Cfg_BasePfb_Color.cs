/*
 * Serializable holder for one Unity Color and an array of KeyValMat entries.
 */
using System;
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    [Serializable]
    public class Cfg_BasePfb_Color
    {
        public Color _warning;
        public KeyValMat[] _enchant;
    }
}
