/*
 * Serializable record holding a tag, a chase offset vector and a chase factor.
 */
using UnityEngine;
using DG.Tweening;
namespace SoulsGame
{
    [System.Serializable]
    public class Game_CamState
    {
        public string _tag;
        public Vector3 _chaseOffset;
        public float _chaseFactorTo = 0.04f;
    }
}
