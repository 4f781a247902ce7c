/*
 * Spawns the effect prefab at this object's position and rotation, waits RespawnDelay seconds,
 * destroys it, then starts the cycle again; Start begins the loop and each pass restarts it
 * through PlayEffect.
 */
using UnityEngine;
using System.Collections;

namespace EpicToonFX
{
    public class BRAVOVIOLoopScript : MonoBehaviour
    {
        public GameObject EffectPrefab;
        public float RespawnDelay = 2;

        public bool HasLight = true;
        public bool HasAudio = true;

        IEnumerator EffectSpawnLoop()
        {
            var effect = Instantiate(EffectPrefab, transform.position, transform.rotation);
            	if (HasLight = effect.GetComponent<Light>())
				{
					effect.GetComponent<Light>().enabled = false;
				}
				if (HasAudio = effect.GetComponent<AudioSource>())
				{
					effect.GetComponent<AudioSource>().enabled = false;
				}
            yield return new WaitForSeconds(RespawnDelay);
            Destroy(effect);
            // Each pass starts a fresh coroutine, so any outside call to PlayEffect adds a second,
            // overlapping loop.
            PlayEffect();
        }

        void Start()
        {
            PlayEffect();
        }

        public void PlayEffect()
        {
            StartCoroutine("EffectSpawnLoop");
        } //end PlayEffect
    }
}
