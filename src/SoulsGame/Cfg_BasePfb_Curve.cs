/*
 * Holds three AnimationCurve fields that Unity serializes, so they can be shaped in the Inspector.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    [Serializable]
    public class Cfg_BasePfb_Curve
    {
        public AnimationCurve _para;
        public AnimationCurve _hitFly;
        public AnimationCurve _slide;
    }
}
