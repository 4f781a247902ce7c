/*
 * Randomly scales the attached AudioSource's pitch once, on Start, by up to randomPercent percent
 * either way.
 */
using UnityEngine;

namespace EpicToonFX {
    public class BRAVOVIOPitchRandomizer : MonoBehaviour
    {

        public float randomPercent = 10;

        void Start()
        {
            // With 10, the pitch is multiplied by a factor from 0.9 to 1.1.
            GetComponent<AudioSource>().pitch *= 1 + Random.Range(-randomPercent / 100, randomPercent / 100); }
    }
}
