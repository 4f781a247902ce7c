/*
 * Serializable holder for an array of KeyValSpr entries stored by Unity.
 */
using System;
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    [Serializable]
    public class Cfg_BasePfb_Spr
    {
        public KeyValSpr[] _cardBgCfgs;
    }
}
