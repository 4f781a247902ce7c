/*
 * Serializable holder for two RefGameObject references that Unity stores with the object embedding
 * it.
 */
using System;
using CommonCode;
using UnityEngine;

namespace SoulsGame
{
    [Serializable]
    public class Cfg_BasePfb_Battle
    {
        public RefGameObject _objBase;
        public RefGameObject _objMsg;
    }
}
