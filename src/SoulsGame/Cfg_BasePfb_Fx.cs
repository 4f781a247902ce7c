/*
 * Serializable holder for RefGameObject fields, with one array slot and four single references,
 * stored by Unity with the embedding object.
 */
using System;
using CommonCode;

namespace SoulsGame
{
    [Serializable]
    public class Cfg_BasePfb_Fx
    {
        public RefGameObject[] _randQuality;
        public RefGameObject _roleCast;
        public RefGameObject _roleFly;
        public RefGameObject _roleFallGround;
        public RefGameObject _waveEnter;
    }
}
