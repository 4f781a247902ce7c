/*
 * Spawns a trail under the projectile and, on its first collision, spawns an impact effect turned
 * to surfaceNormal, removes any object tagged Destructible, and unparents trail pieces so they
 * fade out for a few seconds after the projectile is gone. The trail must be spawned before a
 * collision, since the collision code looks up children by the trail instance's name.
 */
using UnityEngine;

public partial class MagicProjectileScript : MonoBehaviour
{
	public GameObject ImpactEffect;

	public GameObject trailEffect;

	public GameObject secondaryEffect;

	public GameObject[] ChildObjects;

	[HideInInspector]
	public Vector3 surfaceNormal;

	private bool hasTriggered;

	private void SpawnTrailEffectDelayed()
	{
		// Overwriting the field with the clone lets later lookups use the clone's name.
		trailEffect = Object.Instantiate(trailEffect, base.transform.position, base.transform.rotation);
		trailEffect.transform.parent = base.transform;
		if (secondaryEffect)
		{
			secondaryEffect = Object.Instantiate(secondaryEffect, base.transform.position, base.transform.rotation);
			Object.Destroy(secondaryEffect, 1335f);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (!hasTriggered)
		{
			// Set first so later contacts do nothing.
			hasTriggered = true;
			ImpactEffect = Object.Instantiate(ImpactEffect, base.transform.position, Quaternion.FromToRotation(Vector3.up, surfaceNormal));
			if (collision.gameObject.tag == "Destructible")
			{
				Object.Destroy(collision.gameObject);
			}
			foreach (GameObject child in ChildObjects)
			{
				// Each ChildObjects name must exist under the trail instance.
				GameObject detached = base.transform.Find(trailEffect.name + "/" + child.name).gameObject;
				detached.transform.parent = null;
				Object.Destroy(detached, 3f);
			}
			Object.Destroy(trailEffect, 3f);
			Object.Destroy(ImpactEffect, 3f);
			Object.Destroy(base.gameObject);
			// Destroy is deferred to frame end, so children are still found here; index 0 is
			// skipped.
			ParticleSystem[] trails = GetComponentsInChildren<ParticleSystem>();
			for (int i = 1; i < trails.Length; i++)
			{
				ParticleSystem trail = trails[i];
				if (trail.gameObject.name.Contains("Trail"))
				{
					trail.transform.SetParent(null);
					Object.Destroy(trail.gameObject, 2f);
				}
			}
		}
	}
}
