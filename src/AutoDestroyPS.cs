/*
 * Destroys this GameObject after its particle system's duration plus start-lifetime multiplier.
 */
using UnityEngine;

public class AutoDestroyPS : MonoBehaviour
{
	void Awake() {
		Destroy(gameObject, gameObject.GetComponent<ParticleSystem>().main.startLifetimeMultiplier+gameObject.GetComponent<ParticleSystem>().main.duration);
	}
}
