/*
 * Keeps a particle effect moving while the game is paused, and on end() stops emission on the
 * effect and its children, waits until none of them has live particles, then destroys the object;
 * Awake caches the system that Update advances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoulsGame
{
    [RequireComponent(typeof(ParticleSystem))]
    public class Ex_ParPlayAbs : MonoBehaviour
    {
        private ParticleSystem particles;

        private void Awake()
        {
            particles = GetComponent<ParticleSystem>();
        }

        private void Update()
        {
            // Near-zero time scale counts as paused; unscaled time keeps the effect and its
            // children advancing without restarting.
            if (Time.timeScale < 0.001f)
            {
                particles.Simulate(Time.unscaledDeltaTime, true, false);
            }
        }

        public void end()
        {
            StartCoroutine(WaitForParticlesAndDestroy());
        }

        private IEnumerator WaitForParticlesAndDestroy()
        {
            // Includes this object's own system; collected once, before stopping.
            ParticleSystem[] childSystems = GetComponentsInChildren<ParticleSystem>();
            GetComponent<ParticleSystem>().Stop(true);

            while (true)
            {
                bool hasParticles = false;
                for (int i = 0; i < childSystems.Length; i++)
                {
                    if (childSystems[i].particleCount > 0)
                    {
                        hasParticles = true;
                        break;
                    }
                }

                if (!hasParticles)
                {
                    break;
                }

                // Checks again each frame until every system is empty.
                yield return null;
            }

            // Unity's null check catches this object being destroyed elsewhere while waiting.
            if (this != null)
            {
                ObjectUtil.SafeDestroy(gameObject);
            }
        }
    }
}
